/*
 * List item model extended with a list of event notification actions.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaNotificationCenterItemClientModel : DxListItemClientModel
    {
        public IList<DxEventNotificationItemAction> Actions { get; set; }
    }
}
