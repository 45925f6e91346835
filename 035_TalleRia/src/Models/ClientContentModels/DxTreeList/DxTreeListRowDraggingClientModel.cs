using TalleRia.Models.ClientContentModels.DxCommon;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Row drag and drop for manual reordering.
    /// </summary>
    public class DxTreeListRowDraggingClientModel
    {
        public bool? AllowDropInsideItem { get; set; }
        public bool? AllowReordering { get; set; }
        public DxDragDirection? DragDirection { get; set; }
    }
}
