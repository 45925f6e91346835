/*
 * Masthead update command carrying two flags for the notifications button state.
 */
namespace MibeNor.Model.Response.Masthead.UpdateCommands
{
    public class MastheadCommandUpdateNotificationsButtonState : MastheadUpdateCommandBase
    {
        public bool HasNewNotifications { get; set; }
        public bool HasNewItem { get; set; }
    }
}
