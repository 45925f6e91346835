// Stand-in for Microsoft.Owin.Security.Cookies.CookieAuthenticationOptions (not served by NuGet): the
// options of cookie authentication; the callers keep the defaults.
namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = CookieAuthenticationDefaults.AuthenticationType;
    }
}
