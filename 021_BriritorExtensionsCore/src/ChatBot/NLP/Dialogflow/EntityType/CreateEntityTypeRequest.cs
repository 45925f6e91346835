/*
 * Builds the POST request that creates an entity type under a project's agent. The body is the
 * JSON from EntityTypeMarshaller, sent as UTF-8 application/json.
 */
using System;
using System.Net.Http;
using System.Text;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    public class CreateEntityTypeRequest : DialogflowRequest
    {
        private const string _uriTemplate = "https://dialogflow.googleapis.com/v2/projects/{0}/agent/entityTypes";

        public override HttpMethod Method => HttpMethod.Post;

        public override string Uri { get; set; }

        public CreateEntityTypeRequest(string projectId, NlpEntityType entityType)
        {
            Uri = string.Format(_uriTemplate, projectId);

            // The body is fixed at construction, so later changes to entityType are not sent.
            EntityTypeMarshaller marshaller = new EntityTypeMarshaller();
            string content = marshaller.Marshall(entityType);
            Content = new StringContent(content, Encoding.UTF8, "application/json");
        }
    }
}
