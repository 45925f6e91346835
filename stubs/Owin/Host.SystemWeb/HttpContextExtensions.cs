// Stand-in for System.Web.HttpContextExtensions (Microsoft.Owin.Host.SystemWeb, not served by NuGet):
// the OWIN context of the current ASP.NET request, made once per request and kept in its Items.
using System.Collections.Generic;
using Microsoft.Owin;

namespace System.Web
{
    public static class HttpContextExtensions
    {
        private const string EnvironmentKey = "owin.Environment";

        public static IOwinContext GetOwinContext(this HttpContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            var environment = context.Items[EnvironmentKey] as IDictionary<string, object>;
            if (environment == null)
            {
                environment = new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    [OwinContext.HttpContextBaseKey] = new HttpContextWrapper(context)
                };
                context.Items[EnvironmentKey] = environment;
            }
            return new OwinContext(environment);
        }
    }
}
