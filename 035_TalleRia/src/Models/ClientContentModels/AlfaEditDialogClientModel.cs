/*
 * Edit dialog model whose constructor sets the type "edit-dialog" and the container id
 * "ContentDiv". It carries popup options, optional HTML content, a nested view model, a
 * cross-click event name and a view id.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaEditDialogClientModel : AlfaControlClientModelBase
    {
        public AlfaEditDialogClientModel()
        {
            Type = "edit-dialog";
            ContainerId = "ContentDiv";
        }

        public DxPopupClientModel Options { get; set; }

        public string? ContentHtml { get; set; } = null;

        public AlfaViewClientModel ContentScript { get; set; } = null;

        public string? CrossClickEventName { get; set; } = null;

        public string ViewId { get; set; }
    }
}
