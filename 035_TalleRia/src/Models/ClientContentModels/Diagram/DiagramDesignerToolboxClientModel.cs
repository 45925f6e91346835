/*
 * The diagram designer's toolbox list, which adds a container id to the list model.
 */
namespace TalleRia.Models.ClientContentModels.Diagram
{
    public class DiagramDesignerToolboxClientModel : DxListClientModel
    {
        public string? ContainerId { get; set; }
    }
}
