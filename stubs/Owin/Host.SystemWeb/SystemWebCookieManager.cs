// Stand-in for Microsoft.Owin.Host.SystemWeb.SystemWebCookieManager (not served by NuGet): reads and
// writes cookies through System.Web's HttpRequest/HttpResponse cookie collections.
using System;
using System.Web;
using Microsoft.Owin.Infrastructure;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class SystemWebCookieManager : ICookieManager
    {
        public string GetRequestCookie(IOwinContext context, string key)
        {
            HttpCookie cookie = GetHttpContext(context).Request.Cookies[key];
            return cookie?.Value;
        }

        public void AppendResponseCookie(IOwinContext context, string key, string value, CookieOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            var cookie = new HttpCookie(key, value)
            {
                Path = options.Path,
                Secure = options.Secure,
                HttpOnly = options.HttpOnly
            };
            if (!string.IsNullOrEmpty(options.Domain))
            {
                cookie.Domain = options.Domain;
            }
            if (options.Expires.HasValue)
            {
                cookie.Expires = options.Expires.Value;
            }
            if (options.SameSite.HasValue)
            {
                cookie.SameSite = (System.Web.SameSiteMode)(int)options.SameSite.Value;
            }
            GetHttpContext(context).Response.AppendCookie(cookie);
        }

        public void DeleteCookie(IOwinContext context, string key, CookieOptions options)
        {
            // A null options is accepted here and deletes with no path or domain set, where
            // Katana's cookie manager throws ArgumentNullException.
            AppendResponseCookie(context, key, string.Empty, new CookieOptions
            {
                Path = options?.Path,
                Domain = options?.Domain,
                Secure = options?.Secure ?? false,
                HttpOnly = options?.HttpOnly ?? false,
                SameSite = options?.SameSite,
                Expires = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
            });
        }

        private static HttpContextBase GetHttpContext(IOwinContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            return context.Environment[OwinContext.HttpContextBaseKey] as HttpContextBase
                ?? throw new InvalidOperationException("The OWIN context carries no System.Web request.");
        }
    }
}
