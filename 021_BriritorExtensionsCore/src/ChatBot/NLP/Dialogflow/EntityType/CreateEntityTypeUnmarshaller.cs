/*
 * Reads the reply to an entity type create call and returns the new type's id. Only the top-level
 * name property is used, and every other property's value is skipped whole.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    public class CreateEntityTypeUnmarshaller
    {
        private readonly string _projectId;
        private string _id;

        public CreateEntityTypeUnmarshaller(string projectId)
        {
            _projectId = projectId;
        }

        public string Unmarshall(string json)
        {
            using (TextReader textReader = new StringReader(json))
            using (AlfaJsonReader reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            // Returns null when the JSON has no name property on a fresh instance. On reuse, an
            // earlier call's id remains.
            return _id;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;
        
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    if (key.Equals("name"))
                    {
                        _id = GetEntityTypeId(reader.ReadAsString());
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }
        }

        private string GetEntityTypeId(string entityTypeName)
        {
            // The project prefix is removed wherever it occurs. With project p1,
            // "projects/p1/agent/entityTypes/abc" gives "abc", and a name under another project
            // comes back unchanged.
            string validationPart = $"projects/{_projectId}/agent/entityTypes/";

            return entityTypeName.Replace(validationPart, "");
        }
    }
}
