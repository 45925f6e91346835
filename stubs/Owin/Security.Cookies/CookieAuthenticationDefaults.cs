// Stand-in for Microsoft.Owin.Security.Cookies.CookieAuthenticationDefaults (not served by NuGet).
namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults
    {
        public const string AuthenticationType = "Cookies";
    }
}
