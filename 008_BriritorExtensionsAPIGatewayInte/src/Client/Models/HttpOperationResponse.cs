using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.APIGatewayInterface.Client.Models
{
    /// <summary>
    /// Holds one HTTP exchange: the request sent, the response received and the response body,
    /// either as one string or split across several strings.
    /// </summary>
    public class HttpOperationResponse
    {
        /// <summary>
        /// Create a new instance of the <see cref="HttpOperationResponse"/> class.
        /// </summary>
        public HttpOperationResponse()
        {
            // Starts as an empty list so callers can add content without a null check;
            // ResponseContent is left null.
            ResponseContentList = new List<string>();
        }

        public HttpRequestMessage Request { get; set; }

        /// <summary>
        /// Gets or sets the response object.
        /// </summary>
        public HttpResponseMessage Response { get; set; }

        /// <summary>
        /// Gets or sets the response content of the http request.
        /// </summary>
        public List<string> ResponseContentList { get; set; }

        /// <summary>
        /// Gets or sets the response content of the http request.
        /// </summary>
        public string ResponseContent { get; set; }

    }
}
