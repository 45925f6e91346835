/*
 * Download action that adds a file size, held as a string.
 */
namespace MibeNor.Model.Response.EventNotifications
{
    public class EventNotificationDownloadFileActionModel : EventNotificationActionModelBase
    {
        public string Size { set; get; }
    }
}
