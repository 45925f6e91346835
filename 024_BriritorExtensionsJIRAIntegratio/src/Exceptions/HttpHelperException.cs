using System;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Exceptions
{
    /// <summary>
    /// A call that failed; Response holds the HTTP answer when one came back.
    /// </summary>
    public class HttpHelperException : Exception
    {
        public HttpResponseMessage Response { get; private set; }

        public HttpHelperException(string message)
            : base(message)
        {
        }

        public HttpHelperException(string message, HttpResponseMessage response)
            : base(message)
        {
            Response = response;
        }

        public HttpHelperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
