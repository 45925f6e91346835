namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Operations the server performs instead of the client. Null leaves the tree list default.
    /// </summary>
    public class DxTreeListRemoteOperationsClientModel
    {
        public bool? Filtering { get; set; }
        public bool? Grouping { get; set; }
        public bool? Sorting { get; set; }
        public bool? Paging { get; set; }
        public bool? Summary { get; set; }
    }
}
