// Stand-in for Owin.CookieAuthenticationExtensions (Microsoft.Owin.Security.Cookies, not served by
// NuGet): registers the cookie options with the builder. This stand-in has no cookie middleware, so
// no request is ever authenticated by it.
using System;
using Microsoft.Owin.Security.Cookies;

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }
            return app.Use(options ?? throw new ArgumentNullException(nameof(options)));
        }
    }
}
