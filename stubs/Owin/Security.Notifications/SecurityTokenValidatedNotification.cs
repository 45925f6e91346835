// Stand-in for Microsoft.Owin.Security.Notifications.SecurityTokenValidatedNotification (not served by NuGet): the
// protocol message of this step of a sign-in.
using System;

namespace Microsoft.Owin.Security.Notifications
{
    public class SecurityTokenValidatedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public SecurityTokenValidatedNotification(IOwinContext context, TOptions options) : base(context, options)
        {
        }

        public TMessage ProtocolMessage { get; set; }
    }
}
