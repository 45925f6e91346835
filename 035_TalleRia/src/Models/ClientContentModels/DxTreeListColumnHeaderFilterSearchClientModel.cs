/*
 * Switches header-filter search on or off and picks its mode.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxTreeListColumnHeaderFilterSearchClientModel
    {
        public bool? Enabled { get; set; }
        public DxTreeList.DxTreeListHeaderFilterSearchMode? Mode {  get; set; }
    }
}
