namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Search box of a column's header filter.
    /// </summary>
    public class DxTreeListColumnHeaderFilterSearchClientModel
    {
        public bool? Enabled { get; set; }
        public DxTreeListHeaderFilterSearchMode? Mode { get; set; }
    }
}
