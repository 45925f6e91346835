// Stand-in for ComponentSpace.Saml2.Middleware's options (not served by NuGet): which partner a request
// uses and the handler for SAML errors that reach the middleware.
using System;
using Microsoft.AspNetCore.Http;

namespace ComponentSpace.Saml2.Middleware
{
    public class SamlMiddlewareOptions
    {
        public Func<HttpContext, string> PartnerName { get; set; }

        public SamlMiddlewareEvents Events { get; } = new SamlMiddlewareEvents();
    }

    public class SamlMiddlewareEvents
    {
        /// <summary>Returns true when the error has been handled.</summary>
        public Func<HttpContext, Exception, bool> OnError { get; set; }
    }
}
