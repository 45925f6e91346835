/*
 * Control model tagged EventNotificationItem describing one notification: its ID, type, icons,
 * read and selected state, formatted content, actions and the time it happened.
 */
using System.Collections.Generic;
using MibeNor.Model.Response;
using MibeNor.Model.Response.EventNotifications;
using MibeNor.Model.Response.FormattedText;
using Newtonsoft.Json;

namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationItemModel : AlfaControlModelBase
    {
        public EventNotificationItemModel()
        {
            controlModelType = "EventNotificationItem";
        }
        
        public string EventItemID { set; get; }
        public EventNotificationTypes NotificationType { set; get; }
        public IconModel NotificationIcon { set; get; }
        public IconModel CaptionBadgeIcon { set; get; }
        public bool ShowBadgeIcon { set; get; }
        public bool IsRead { set; get; }
        public FormattedTextModel NotificationContentText { set; get; }
        /// <summary>
        /// Typed as the base action class, so one list can mix download-file, download-log and
        /// navigate-to-result actions.
        /// </summary>
        public IList<EventNotificationActionModelBase> Actions { set; get; }
        public IconModel MarkAsReadIcon { set; get; }
        public IconModel UnReadIcon { set; get; }
        public string MarkAsReadServerEventName { set; get; }
        /// <summary>
        /// The time is held as a string, so any formatting happens before it is assigned.
        /// </summary>
        public string EventHappenedAt { set; get; }
        public bool Selected { set; get; }
    }
}
