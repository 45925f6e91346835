/*
 * Notification center view model that combines a toolbar, list content and three optional server
 * event type names, all null by default. Its mark-as-read selector and item id attribute name come
 * from the shared definitions that the notification box also uses.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Models.ClientContentModels
{
    public class AlfaNotificationCenterViewControlClientModel : AlfaControlClientModelBase
    {
        public ToolbarClientModel Toolbar { get; set; }


        public DxListClientModel ContentClientModel { get; set; }

        public string MarkAsReadElementCssSelector => AlfaEventNotificationBoxControlClientDefinitions.MarkAsReadElementCssSelector;

        public string ItemIdAttributeName => AlfaEventNotificationBoxControlClientDefinitions.ItemIdAttributeName;

        public string? MarkItemAsReadServerEventName { get; set; } = null;

        public string? SelectItemsServerEventTypeName { get; set; } = null;

        public string? SelectAllItemsServerEventTypeName { get; set; } = null;
    }
}
