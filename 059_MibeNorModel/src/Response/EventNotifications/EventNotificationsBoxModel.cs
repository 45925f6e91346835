/*
 * Control model tagged EventNotificationsBox showing notification groups, the selected group index
 * and server event names for marking read, selecting a group and configuring.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationsBoxModel : AlfaControlModelBase
    {
        public IList<EventNotificationGroupModel> Groups { get; set; } = new List<EventNotificationGroupModel>();

        public EventNotificationsBoxModel()
        {
            controlModelType = "EventNotificationsBox";
        }

        public string MarkItemAsReadServerEventName { set; get; }
        public string MarkItemAsReadCaption { get; set; }
        /// <summary>
        /// Defaults to 0, the first entry in Groups; when Groups is empty there is no such entry.
        /// </summary>
        public int SelectedGroupIndex { set;  get; }
        public string SelectGroupServerEventName { set; get; }
        public IconModel ConfigureIcon { set; get; }
        public string ConfigureServerEventName { set; get; }
    }
}
