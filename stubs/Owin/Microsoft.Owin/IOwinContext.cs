// Stand-in for Microsoft.Owin.IOwinContext (not served by NuGet): the request, response and
// authentication manager of one request.
using System.Collections.Generic;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }

        IOwinRequest Request { get; }

        IOwinResponse Response { get; }

        IAuthenticationManager Authentication { get; }
    }
}
