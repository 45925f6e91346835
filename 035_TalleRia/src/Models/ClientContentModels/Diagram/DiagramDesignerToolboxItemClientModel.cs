/*
 * One toolbox entry in the diagram designer: a list item with nullable flags for creating,
 * disabling, dragging and linking, plus strings for a drag image and a shape source.
 */
namespace TalleRia.Models.ClientContentModels.Diagram
{
    public class DiagramDesignerToolboxItemClientModel : DxListItemClientModel
    {
        public bool? IsCreateAction { get; set; }
        public bool? Disabled { get; set; }
        public string? DragImage { get; set; }
        public bool? Semantic { get; set; }
        public string? ShapeSource { get; set; }

        public bool? Draggable { get; set; }
        public bool? UserLink { get; set; }
    }
}
