/*
 * Message dialog model; the constructor sets type "message-dialog" and container "ContentDiv". It
 * carries popup options, content and title HTML, a reload-on-close flag and a close event name,
 * the last four null by default.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaMessageDialogClientModel : AlfaControlClientModelBase
    {
        public AlfaMessageDialogClientModel()
        {
            Type = "message-dialog";
            ContainerId = "ContentDiv";
        }

        public DxPopupClientModel Options { get; set; }

        public string? ContentHtml { get; set; } = null;

        public string? TitleHtml { get; set; } = null;

        public bool? ReloadOnClose { get; set; } = null;

        public string? CloseEventTypeName { get; set; } = null;
    }
}
