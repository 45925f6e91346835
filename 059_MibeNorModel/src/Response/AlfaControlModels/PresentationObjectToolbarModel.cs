
/*
 * Response part describing a presentation object's toolbar. It holds left, right and hamburger
 * menus, a caption, and ids tying the toolbar to its view and object.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectToolbarModel : ResponseModelPart
    {
        /// <summary>
        /// By default markup creation is on and ButtonsToShow is 3, unless a caller changes them.
        /// </summary>
        public bool CreateMarkup { get; set; } = true;
        public int ButtonsToShow { get; set; } = 3;
        public MenuModel LeftSideMenu { get; set; }
        public MenuModel RightSideMenu { get; set; }
        public MenuModel HamburgerMenu { get; set; }
        public string Caption { get; set; }

        public string PresentationObjectDesignId { get; set; }
        public int TabIndex { get; set; }

        public string ParentViewId { get; set; }
        public string PresentationObjectId { get; set; }
        public bool WithoutView { get; set; }
    }
}
