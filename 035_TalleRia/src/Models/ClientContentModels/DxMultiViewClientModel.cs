namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of the DevExtreme multi view: DataSource holds the views, SelectedIndex the one
    /// shown, ItemTemplate its markup rendered on the server.
    /// </summary>
    public class DxMultiViewClientModel : DxBaseControlClientModel
    {
        public object DataSource { get; set; }

        public string? ItemTemplate { get; set; }

        public int? SelectedIndex { get; set; }
    }
}
