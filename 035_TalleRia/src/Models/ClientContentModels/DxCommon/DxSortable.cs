/*
 * Drag-reordering settings: flags for reordering and auto scroll, plus filter, item orientation,
 * group, height and width given as strings, all nullable.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
    public class DxSortable
    {
        public bool? AllowReordering { get; set; }
        public bool? AutoScroll { get; set; }
        public string? Filter { get; set; }
        public string? ItemOrientation { get; set; }
        public string? Group { get; set; }
        public string? Height { get; set; }
        public string? Width { get; set; }
    }
}
