namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// The panel shown while data loads.
    /// </summary>
    public class DxTreeListLoadPanelClientModel
    {
        public bool? Enabled { get; set; }
        public bool? Shading { get; set; }
        public string Text { get; set; }
    }
}
