using System;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Exceptions
{
    /// <summary>
    /// An error of the integration. When it wraps a failed call, ResponseMessage keeps the HTTP
    /// answer so that its body can be shown with the message.
    /// </summary>
    public class IntegrationException : Exception
    {
        public HttpResponseMessage ResponseMessage { get; private set; }

        public IntegrationException(string message)
            : base(message)
        {
        }

        public IntegrationException(HttpHelperException innerException)
            : base(innerException.Message, innerException)
        {
            ResponseMessage = innerException.Response;
        }

        public IntegrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The message followed by the body of the HTTP answer, where there is one.
        /// </summary>
        public string GetErrorMessageIncludingResponse()
        {
            if (ResponseMessage == null || ResponseMessage.Content == null)
                return Message;

            string body = ResponseMessage.Content.ReadAsStringAsync().Result;
            if (string.IsNullOrWhiteSpace(body))
                return Message;

            return Message + Environment.NewLine + body;
        }
    }
}
