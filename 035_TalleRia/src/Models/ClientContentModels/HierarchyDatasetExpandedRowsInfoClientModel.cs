namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The rows of a dataset that are expanded.
    /// </summary>
    public class HierarchyDatasetExpandedRowsInfoClientModel : ControlDataBaseClientModel
    {
        public string[] ExpandedRowIDs { get; set; }
    }
}
