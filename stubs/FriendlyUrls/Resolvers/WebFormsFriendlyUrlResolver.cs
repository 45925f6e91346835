// Stand-in for Microsoft.AspNet.FriendlyUrls.Resolvers.WebFormsFriendlyUrlResolver (not served by
// NuGet): whether a Web Forms request is rendered in the mobile view.
using System;
using System.Web;

namespace Microsoft.AspNet.FriendlyUrls.Resolvers
{
    public class WebFormsFriendlyUrlResolver
    {
        /// <summary>
        /// True when the requesting browser is a mobile device. The library lets the user switch
        /// views through its SwitchView route; without friendly URLs registered (the stand-in
        /// registers no route) the browser's own capabilities decide.
        /// </summary>
        public static bool IsMobileView(HttpContextBase httpContext)
        {
            if (httpContext == null)
            {
                throw new ArgumentNullException(nameof(httpContext));
            }
            HttpBrowserCapabilitiesBase browser = httpContext.Request.Browser;
            return browser != null && browser.IsMobileDevice;
        }
    }
}
