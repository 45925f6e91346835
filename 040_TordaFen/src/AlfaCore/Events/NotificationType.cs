/*
 * When a notification is sent; each choice carries a Description text.
 */
using System.ComponentModel;

namespace AlfaCore.Events
{
    public enum NotificationType
    {
        [Description("Send")]
        All,
        [Description("Don not send")]
        None,
        [Description("Send only on error")]
        Error,
    }
}
