// Stand-in for Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationOptions (not served by
// NuGet): the client registration, token validation, notifications and cookie manager of the
// OpenID Connect sign-in.
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin.Infrastructure;

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public class OpenIdConnectAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = OpenIdConnectAuthenticationDefaults.AuthenticationType;

        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string RedirectUri { get; set; }

        public string PostLogoutRedirectUri { get; set; }

        public string Scope { get; set; } = "openid profile";

        public TokenValidationParameters TokenValidationParameters { get; set; } = new TokenValidationParameters();

        public OpenIdConnectAuthenticationNotifications Notifications { get; set; } = new OpenIdConnectAuthenticationNotifications();

        public ICookieManager CookieManager { get; set; }
    }
}
