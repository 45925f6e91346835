/*
 * Notification box model with tab panel options and two optional server event names, plus
 * read-only selector and attribute-name values.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaEventNotificationBoxControlClientModel : AlfaControlClientModelBase
    {
        public DxTabPanelClientModel Options { get; set; }

        public string? TabSelectionChangedServerEventName { get; set; }

        public string? MarkItemAsReadServerEventName { get; set; }

        /// <summary>
        /// These three read-only properties only mirror
        /// AlfaEventNotificationBoxControlClientDefinitions, so change the values there; the
        /// notification center model reads the same definitions.
        /// </summary>
        public string MarkAsReadElementCssSelector => AlfaEventNotificationBoxControlClientDefinitions.MarkAsReadElementCssSelector;

        public string ActionButtonCssSelector => AlfaEventNotificationBoxControlClientDefinitions.ActionButtonCssSelector;

        public string ItemIdAttributeName => AlfaEventNotificationBoxControlClientDefinitions.ItemIdAttributeName;
    }
}
