// Stand-in for Microsoft.Owin.Security.Notifications.AuthorizationCodeReceivedNotification (not served
// by NuGet): the authorization code that the identity provider returned.
using Microsoft.Owin.Security.OpenIdConnect;

namespace Microsoft.Owin.Security.Notifications
{
    public class AuthorizationCodeReceivedNotification : BaseNotification<OpenIdConnectAuthenticationOptions>
    {
        public AuthorizationCodeReceivedNotification(IOwinContext context, OpenIdConnectAuthenticationOptions options) : base(context, options)
        {
        }

        public string Code { get; set; }
    }
}
