namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Paging settings. A null member leaves that choice to the tree list rather than forcing a value.
    /// </summary>
    public class DxTreeListPagingClientModel
    {
        public bool? Enabled { get; set; }
        public int? PageIndex { get; set; }
        public int? PageSize { get; set; }
    }
}
