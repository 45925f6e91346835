// Stand-in for Microsoft.Owin.Infrastructure.ICookieManager (not served by NuGet): how the
// authentication middleware reads and writes its cookies.
namespace Microsoft.Owin.Infrastructure
{
    public interface ICookieManager
    {
        string GetRequestCookie(IOwinContext context, string key);

        void AppendResponseCookie(IOwinContext context, string key, string value, CookieOptions options);

        void DeleteCookie(IOwinContext context, string key, CookieOptions options);
    }
}
