// Stand-in for Owin.AppBuilderSecurityExtensions (Microsoft.Owin.Security, not served by NuGet): the
// authentication type that external sign-ins are signed in as, kept in the builder's properties.
using System;

namespace Owin
{
    public static class AppBuilderSecurityExtensions
    {
        internal const string DefaultSignInAsAuthenticationTypeKey = "Microsoft.Owin.Security.Constants.DefaultSignInAsAuthenticationType";

        public static void SetDefaultSignInAsAuthenticationType(this IAppBuilder app, string authenticationType)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }
            if (authenticationType == null)
            {
                throw new ArgumentNullException(nameof(authenticationType));
            }
            app.Properties[DefaultSignInAsAuthenticationTypeKey] = authenticationType;
        }
    }
}
