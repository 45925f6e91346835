using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021 EntityTypeMarshaller: the entity type body is valid JSON for an entity without synonyms
    /// and for names holding a double quote.
    /// </summary>
    public class EntityTypeMarshallerTests
    {
        [Fact]
        public void TheBodyIsValidJsonForAnEntityWithoutSynonymsAndAQuotedName()
        {
            var entityType = new NlpEntityType { Name = "report" };
            entityType.Entities.Add(new NlpEntity { Value = "Cost \"2024\"", Synonyms = new List<string>() });

            JObject body = JObject.Parse(new EntityTypeMarshaller().Marshall(entityType));

            Assert.Equal("Cost \"2024\"", (string)body["entities"][0]["value"]);
            Assert.Empty((JArray)body["entities"][0]["synonyms"]);
        }
    }
}
