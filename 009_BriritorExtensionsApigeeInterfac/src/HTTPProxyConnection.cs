using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// The base path and virtual hosts a proxy endpoint listens on.
    /// </summary>
    public class HTTPProxyConnection
    {
        public string BasePath { get; set; }
        public List<string> VirtualHost { get; set; }
    }
}
