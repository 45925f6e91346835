/*
 * Reads a Dialogflow list of entity types into NlpEntityType objects that hold only an id and a
 * display name. Unmarshall finds the top-level entityTypes array, and UnmarshallEntityTypes hands
 * each object in it to UnmarshallEntityType. That method reads until the object closes at its
 * starting depth, then appends one result. Names are compared in lower case.
 */
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using QuanoLix;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    public class ListEntityTypesUnmarshaller
    {
        private readonly string _projectId;
        /// <summary>
        /// A new list is created on each Unmarshall call, so a second call does not
        /// append to the result of the first.
        /// </summary>
        private List<NlpEntityType> _entityTypes = new List<NlpEntityType>();

        public ListEntityTypesUnmarshaller(string projectId)
        {
            _projectId = projectId;
        }

        public List<NlpEntityType> Unmarshall(string json)
        {
            _entityTypes = new List<NlpEntityType>();
            using (TextReader textReader = new StringReader(json))
            using (AlfaJsonReader reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            return _entityTypes;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;
        
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    if (key.Equals("entitytypes"))
                    {
                        UnmarshallEntityTypes(reader);
                    }
                }
            }
        }

        private void UnmarshallEntityTypes(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            // The loop stops at the array end that sits at the depth where the array property was
            // met. Each object start met at that level produces one entity type, because the inner
            // call consumes the rest of the object.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != targetDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallEntityType(reader);
                }
            }
        }

        private void UnmarshallEntityType(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            NlpEntityType entityType = new NlpEntityType();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    switch (key)
                    {
                        case "name":
                            entityType.Id = GetEntityTypeId(reader.ReadAsString());
                            break;

                        case "displayname":
                            entityType.Name = reader.ReadAsString();
                            break;

                        default:
                            // Every other property's value, including any nested objects or
                            // arrays, is skipped whole, so inner names cannot overwrite this
                            // type's name or id.
                            reader.Skip();
                            break;
                    }
                }
            }

            // The type is added even when name or displayName was missing, leaving those fields
            // unset.
            _entityTypes.Add(entityType);
        }

        private string GetEntityTypeId(string entityTypeName)
        {
            // With project p1, "projects/p1/agent/entityTypes/abc" becomes "abc". A name with a
            // different prefix is returned unchanged.
            string validationPart = $"projects/{_projectId}/agent/entityTypes/";

            return entityTypeName.Replace(validationPart, "");
        }
    }
}
