/*
 * Describes the dialog that hosts a diagram designer. The constructor tags it "dd-dialog" and sets
 * ContainerId to "ContentDiv", and ContentScript nests a full designer model.
 */
namespace TalleRia.Models.ClientContentModels.Diagram
{
    public class DiagramDesignerDialogClientModel : AlfaControlClientModelBase
    {
        public DiagramDesignerDialogClientModel()
        {
            Type = "dd-dialog";
            ContainerId = "ContentDiv";
        }
        
        public DxPopupClientModel? Options { get; set; }
        public string? ContentHtml { get; set; }
        public DiagramDesignerClientModel? ContentScript { get; set; }
        public string? CrossClickEventName { get; set; }
        public string? ViewId { get; set; }
    }
}
