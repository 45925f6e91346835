// Stand-in for Microsoft.Owin.IOwinRequest (not served by NuGet): the request headers.
using System.Collections.Specialized;

namespace Microsoft.Owin
{
    public interface IOwinRequest
    {
        NameValueCollection Headers { get; }
    }
}
