/*
 * Places the explorer tree's search toolbar in a container and stores the indices of its input and
 * text components.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class ExplorerTreeSearchBoxClientModel
    {
        public string? ContainerId { get; set; }
        public DxToolbar.ToolbarClientModel? SearchToolbar { get; set; }

        public int? InputComponentIndex { get; set; }
        public int? TextComponentIndex  { get; set; }
    }
}
