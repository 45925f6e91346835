// Stand-in for Microsoft.Owin.Security.Notifications.SecurityTokenReceivedNotification (not served by NuGet): the
// protocol message of this step of a sign-in.
using System;

namespace Microsoft.Owin.Security.Notifications
{
    public class SecurityTokenReceivedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public SecurityTokenReceivedNotification(IOwinContext context, TOptions options) : base(context, options)
        {
        }

        public TMessage ProtocolMessage { get; set; }
    }
}
