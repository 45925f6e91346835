/*
 * Carries the request and response of an HTTP call with its body, either as one string or as a
 * list of strings; the list starts empty, not null.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.webMethodsTN
{
    public class HttpOperationResponse
    {
        public HttpRequestMessage Request { get; set; }

        public HttpResponseMessage Response { get; set; }

        public List<string> ResponseContentList { get; set; }

        public string ResponseContent { get; set; }

        public HttpOperationResponse() => this.ResponseContentList = new List<string>();
    }
}
