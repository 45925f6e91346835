// Stand-in for Owin.OpenIdConnectAuthenticationExtensions (Microsoft.Owin.Security.OpenIdConnect, not
// served by NuGet): registers the OpenID Connect options with the builder. This stand-in has no
// OpenID Connect middleware, so its notifications are never raised and no user is signed in by it.
using System;
using Microsoft.Owin.Security.OpenIdConnect;

namespace Owin
{
    public static class OpenIdConnectAuthenticationExtensions
    {
        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }
            return app.Use(options ?? throw new ArgumentNullException(nameof(options)));
        }
    }
}
