// Stand-in for Microsoft.Owin.Security.Notifications.AuthenticationFailedNotification (not served by NuGet): the
// protocol message of this step of a sign-in.
using System;

namespace Microsoft.Owin.Security.Notifications
{
    public class AuthenticationFailedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public AuthenticationFailedNotification(IOwinContext context, TOptions options) : base(context, options)
        {
        }

        public TMessage ProtocolMessage { get; set; }

        public Exception Exception { get; set; }
    }
}
