namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// State update for the items of an existing presentation toolbar.
    /// </summary>
    public class AlfaPresentationToolbarStateClientModel : AlfaControlClientModelBase
    {
        public AlfaPresentationToolbarStateClientModel()
        {
            Type = "presentation-toolbar-state";
        }

        /// <summary>
        /// Client toolbars id from the presentation object container.
        /// </summary>
        public string? PresentationToolbarId { get; set; }

        /// <summary>
        /// ParentViewId and PresentationObjectId identify the toolbar's owner.
        /// </summary>
        public string? ParentViewId { get; set; }

        public string? PresentationObjectId { get; set; }

        /// <summary>
        /// stateless client object definitions of toolbar menuitems
        /// </summary>
        public IList<MenuItemStateClientModel>? Items { get; set; }
    }
}
