/*
 * Notification action subclass that adds no members to its base.
 */
namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationDownloadLogActionModel : EventNotificationActionModelBase
    {
    }
}
