/*
 * Named group of notification items with caption, superscript text and group ID; Items stays null
 * until assigned.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationGroupModel
    {
        public string GroupCaption { set; get; }
        public string GroupSuperscript { set; get; }
        public string GroupID { set; get; }
        public IList<EventNotificationItemModel> Items { set; get; }
    }
}
