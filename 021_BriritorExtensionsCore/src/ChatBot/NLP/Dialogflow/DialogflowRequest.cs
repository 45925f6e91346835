using System.Net.Http;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow
{
    /// <summary>
    /// Base of the requests to the Dialogflow REST API: each request sets its method and address,
    /// and a body where it sends one.
    /// </summary>
    public abstract class DialogflowRequest
    {
        public abstract HttpMethod Method { get; }

        public abstract string Uri { get; set; }

        /// <summary>
        /// Body of the request; stays null for requests without a body (GET).
        /// </summary>
        public HttpContent Content { get; set; }
    }
}
