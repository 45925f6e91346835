/*
 * Non-abstract base for notification actions with caption, action ID, server event type name and
 * icon; the download and navigate actions extend it.
 */
using MibeNor.Model.Response.EventNotifications;

namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationActionModelBase
    {
        public string Caption { set; get; }
        public string ActionID { set; get; }
        public string ServerEventTypeName { set; get; }
        public IconModel Icon { set; get; }
    }
}
