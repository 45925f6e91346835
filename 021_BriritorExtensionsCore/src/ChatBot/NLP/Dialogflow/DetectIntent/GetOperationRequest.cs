/*
 * Builds the GET request for one Dialogflow v2 long-running operation, with the project id and the
 * operation id formatted into the URI.
 */
using System.Net.Http;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.DetectIntent
{
    public class GetOperationRequest : DialogflowRequest
    {
        private const string _uriTemplate =
            "https://dialogflow.googleapis.com/v2/projects/{0}/operations/{1}";

        public override string Uri { get; set; }

        public override HttpMethod Method => HttpMethod.Get;

        public GetOperationRequest(string projectId, string operationId)
        {
            Uri = string.Format(_uriTemplate, projectId, operationId);
        }
    }
}
