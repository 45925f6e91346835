// Stand-in for Microsoft.Owin.OwinContext (not served by NuGet): an IOwinContext over the ASP.NET
// request that the environment carries under "System.Web.HttpContextBase".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public class OwinContext : IOwinContext
    {
        internal const string HttpContextBaseKey = "System.Web.HttpContextBase";

        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            // Unlike Katana's OwinContext, which reads request and response from the OWIN
            // environment keys and accepts any environment, this stub requires a System.Web
            // context under this key and throws ArgumentException without one.
            HttpContextBase httpContext = environment.TryGetValue(HttpContextBaseKey, out object value) ? value as HttpContextBase : null;
            if (httpContext == null)
            {
                throw new ArgumentException("The OWIN environment carries no " + HttpContextBaseKey + ".", nameof(environment));
            }
            Request = new SystemWebRequest(httpContext);
            Response = new SystemWebResponse(httpContext);
            Authentication = new AuthenticationManager(this);
        }

        public IDictionary<string, object> Environment { get; }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }

        public IAuthenticationManager Authentication { get; }

        internal HttpContextBase HttpContext => (HttpContextBase)Environment[HttpContextBaseKey];

        private sealed class SystemWebRequest : IOwinRequest
        {
            private readonly HttpContextBase _httpContext;

            internal SystemWebRequest(HttpContextBase httpContext)
            {
                _httpContext = httpContext;
            }

            public NameValueCollection Headers => _httpContext.Request.Headers;
        }

        private sealed class SystemWebResponse : IOwinResponse
        {
            private readonly HttpContextBase _httpContext;

            internal SystemWebResponse(HttpContextBase httpContext)
            {
                _httpContext = httpContext;
            }

            public int StatusCode
            {
                get => _httpContext.Response.StatusCode;
                set => _httpContext.Response.StatusCode = value;
            }

            public void Redirect(string location)
            {
                _httpContext.Response.StatusCode = 302;
                _httpContext.Response.RedirectLocation = location;
            }
        }
    }
}
