/*
 * Builds the PATCH request that updates one entity type, addressed by the project id and the
 * type's Id. The body is the same marshalled JSON used for create.
 */
using System;
using System.Net.Http;
using System.Text;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    public class UpdateEntityTypeRequest : DialogflowRequest
    {
        private const string _uriTemplate = "https://dialogflow.googleapis.com/v2/projects/{0}/agent/entityTypes/{1}";

        /// <summary>
        /// A new HttpMethod instance is created each time Method is read.
        /// </summary>
        public override HttpMethod Method => new HttpMethod("PATCH");

        public override string Uri { get; set; }

        public UpdateEntityTypeRequest(string projectId, NlpEntityType entityType)
        {

            Uri = string.Format(_uriTemplate, projectId, entityType.Id);

            EntityTypeMarshaller marshaller = new EntityTypeMarshaller();
            string content = marshaller.Marshall(entityType);
            Content = new StringContent(content, Encoding.UTF8, "application/json");
        }
    }
}
