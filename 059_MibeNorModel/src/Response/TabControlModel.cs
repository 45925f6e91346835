namespace MibeNor.Model.Response
{
    public class TabControlModel : AlfaControlModelBase
    {
        /// <summary>
        /// Selected tab page index (-1 if none selected)
        /// </summary>
        public int? CurrentTabIndex { get; set; }

        /// <summary>
        /// Collection of tab captions
        /// </summary>
        public string[] TabTitles { get; set; }

        /// <summary>
        /// Selected tab page panel view model.
        /// </summary>
        public PanelModel CurrentTabView { get; set; }

        /// <summary>
        /// Id of parent viewhosting view model
        /// </summary>
        public string ParentViewId { get; set; }
    }
}
