/*
 * Builds the GET request that lists the entity types of a project's agent, with the project id
 * formatted into the URI.
 */
using System.Net.Http;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    public class ListEntityTypesRequest: DialogflowRequest
    {
        private const string _uriTemplate = "https://dialogflow.googleapis.com/v2/projects/{0}/agent/entityTypes";

        public override HttpMethod Method => HttpMethod.Get;

        public override string Uri { get; set; }

        public ListEntityTypesRequest(string projectId)
        {
            Uri = string.Format(_uriTemplate, projectId);
        }
    }
}
