namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Texts shown in the filter panel.
    /// </summary>
    public class DxTreeListFilterPanelTextClientModel
    {
        public string CreateFilter { get; set; }
    }
}
