namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Carries toolbar menu item state for the content area page toolbar.
    /// </summary>
    public class AlfaContentAreaToolbarStateClientModel : AlfaControlClientModelBase
    {
        /// <summary>
        /// Defaults to the fixed element id "content-area-page-toolbar" unless set.
        /// </summary>
        public string ContentAreaPageToolbarId { get; set; } = "content-area-page-toolbar";

        public AlfaContentAreaToolbarStateClientModel()
        {
            // Type key the client uses to tell this apart from the presentation toolbar state.
            this.Type = "contentarea-toolbar-state";
        }


        /// <summary>
        /// Client toolbars id from the presentation object container.
        /// </summary>
        public string? PresentationToolbarId { get; set; }

        /// <summary>
        /// ParentViewId and PresentationObjectId locate the toolbar owner on the client.
        /// </summary>
        public string? ParentViewId { get; set; }

        public string? PresentationObjectId { get; set; }

        /// <summary>
        /// stateless client object definitions of toolbar menuitems
        /// </summary>
        public IList<MenuItemStateClientModel>? Items { get; set; }
    }
}
