// Stand-in for Owin.IAppBuilder (not served by NuGet): the application builder that Startup
// configures; middleware is registered in order with its arguments.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);
    }
}
