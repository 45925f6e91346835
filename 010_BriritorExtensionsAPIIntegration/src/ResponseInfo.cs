/*
 * Keeps one HTTP response together with its import entry, path and the URL that was requested.
 */
using System.Net.Http;

namespace Briritor.Extensions.APIIntegration
{
    public class ResponseInfo
    {
        public HttpResponseMessage Response { get; set; }
        public ImportEntry importEntry { get; set; }
        public string Path { get; set; }
        public string RequestUrl { get; set; }
    }
}
