// Stand-in for Microsoft.Owin.IOwinResponse (not served by NuGet): status code and redirect.
namespace Microsoft.Owin
{
    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        void Redirect(string location);
    }
}
