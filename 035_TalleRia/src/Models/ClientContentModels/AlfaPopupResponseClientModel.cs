/*
 * Popup response whose script type is always "generic-popup", carrying popup options.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaPopupResponseClientModel
        {
            public string ScriptType => "generic-popup";

            public DxPopupClientModel Options { get; set; }
        }
}
