/*
 * Control model wrapping one notification item, a close icon and a banner-closed server event
 * name; it declares no constructor, so it assigns no type tag itself.
 */
using MibeNor.Model.Response.EventNotifications;

namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationBanner : AlfaControlModelBase
    {
        public EventNotificationItemModel Notification { set;  get; }

        public IconModel NotificationBannerCloseIcon { set; get; }

        public string BannerClosedServerEventName { set; get; }
    }
}
