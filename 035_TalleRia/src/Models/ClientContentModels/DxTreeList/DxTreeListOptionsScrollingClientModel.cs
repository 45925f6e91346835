namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Scrolling settings. A null member leaves that choice to the tree list.
    /// </summary>
    public class DxTreeListOptionsScrollingClientModel
    {
        public DxTreeListScrollMode? Mode { get; set; }
        public bool? PreloadEnabled { get; set; }
        public bool? ScrollByThumb { get; set; }
        public DxTreeListScrollbarMode? ShowScrollbar { get; set; }
        public bool? RenderAsync { get; set; }
        public DxTreeListDataRenderMode? RowRenderingMode { get; set; }
    }
}
