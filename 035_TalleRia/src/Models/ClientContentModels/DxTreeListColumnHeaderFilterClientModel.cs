/*
 * Sets a tree list column's header filter: grouping interval, height and optional search settings.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxTreeListColumnHeaderFilterClientModel
    {
        public string? GroupInterval { get; set; }
        public int? Height { get; set; }
        public DxTreeListColumnHeaderFilterSearchClientModel? Search { get; set; }
    }
}
