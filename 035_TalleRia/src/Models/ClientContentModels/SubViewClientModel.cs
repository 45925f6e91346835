namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A view shown in a popup over the current view; the popup is rendered into ContainerId.
    /// </summary>
    public class SubViewClientModel : AlfaControlClientModelBase
    {
        public SubViewClientModel()
        {
            Type = "sub-view";
        }

        public DxPopupClientModel Options { get; set; }

        /// <summary>
        /// ContentHtml and ContentScript give the body of the sub view as markup and as a view model.
        /// </summary>
        public string? ContentHtml { get; set; }

        public AlfaViewClientModel ContentScript { get; set; }

        /// <summary>
        /// Server event raised when the sub view is closed; null means none.
        /// </summary>
        public string? CloseEventTypeName { get; set; }

        public string ViewId { get; set; }
    }
}
