/*
 * Action subclass that adds nothing to the notification action base.
 */
namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationNavigateToResultActionModel : EventNotificationActionModelBase
    {
    }
}
