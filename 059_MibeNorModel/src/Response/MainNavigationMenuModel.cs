
/*
 * Describes the main navigation menu as a response part, together with client state event names,
 * search texts, icon paths and the product logo.
 */
namespace MibeNor.Model.Response
{
    public class MainNavigationMenuModel : ResponseModelPart
    {
        #region Properties

        /// <summary>
        /// Created with the model and exposed without a setter; derived classes can replace this
        /// protected field, while other callers change the menu in place.
        /// </summary>
        protected MenuModel _menu = new MenuModel();

        public MenuModel Menu
        {
            get
            {
                return _menu;
            }
        }

        public string SaveClientStateEventName { get; set; }

        public string GetClientStateEventName { get; set; }

        public string SearchPlaceholder { get; set; }

        public string ResizableHandleLocation { get; set; }

        public string NoDataText { get; set; }

        public string LeftNavCollapseIconPath { get; set; }

        public string SearchIconPath { get; set; }

        public ProductLogoModel ProductLogo { get; set; }

        #endregion
        #region Constructors
        /// <summary>
        /// Calls only the base constructor; the menu is already set by the field initializer.
        /// </summary>
        public MainNavigationMenuModel() : base()
        {

        }
        #endregion
    }
}
