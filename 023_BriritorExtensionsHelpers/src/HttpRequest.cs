using System.Collections.Generic;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// JSON copy of an HTTP request for logging (see CommonExtensions.ToRawString); header stays
    /// null when the request has no headers.
    /// </summary>
    public class HttpRequest
    {
        public string url { get; set; }
        public string method { get; set; }
        public List<Header> header { get; set; }
    }
}
