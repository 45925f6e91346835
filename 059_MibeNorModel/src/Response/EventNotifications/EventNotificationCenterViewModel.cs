/*
 * Control model tagged EventNotificationCenter listing notification items with a toolbar,
 * selection state and server event names for marking read and selecting some or all items.
 */
using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels.ControlToolbar;

namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationCenterViewModel : AlfaControlModelBase
    {
        public EventNotificationCenterViewModel()
        {
            controlModelType = "EventNotificationCenter";
        }

        public ControlToolbarModel Toolbar { set; get; }
        public ICollection<EventNotificationItemModel> Items { set; get; }

        public bool IsToolbarMarkedInteractive { set; get; }
        public string MarkItemAsReadServerEventName { set; get; }
        /// <summary>
        /// Selection kept as a collection of item IDs; each item model also has its own Selected
        /// flag, and this class does not keep the two in step.
        /// </summary>
        public ICollection<string> SelectedItemIDs { set; get; }
        public string SelectItemsServerEventTypeName { get; set; }
        public string SelectAllItemsServerEventTypeName { get; set; }
    }
}
