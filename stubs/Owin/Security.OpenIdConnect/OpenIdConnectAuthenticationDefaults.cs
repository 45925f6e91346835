// Stand-in for Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationDefaults (not served by NuGet).
namespace Microsoft.Owin.Security.OpenIdConnect
{
    public static class OpenIdConnectAuthenticationDefaults
    {
        public const string AuthenticationType = "OpenIdConnect";
    }
}
