// Stand-in for Microsoft.Owin.Security.Notifications.RedirectToIdentityProviderNotification (not served by NuGet): the
// protocol message of this step of a sign-in.
using System;

namespace Microsoft.Owin.Security.Notifications
{
    public class RedirectToIdentityProviderNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public RedirectToIdentityProviderNotification(IOwinContext context, TOptions options) : base(context, options)
        {
        }

        public TMessage ProtocolMessage { get; set; }
    }
}
