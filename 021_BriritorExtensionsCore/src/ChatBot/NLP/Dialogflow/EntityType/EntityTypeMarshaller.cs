using System.Text;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    /// <summary>
    /// Builds the entity type body by hand as a KIND_MAP type, where each entity's value maps to
    /// its synonyms.
    /// </summary>
    public class EntityTypeMarshaller
    {
        public string Marshall(NlpEntityType entityType)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("{");

            // Names, values and synonyms are written between quotes without escaping.
            sb.Append("\"displayName\":").Append("\"").Append(entityType.Name).Append("\"").Append(",");
            sb.Append("\"kind\":\"KIND_MAP\",");
            sb.Append("\"autoExpansionMode\":\"AUTO_EXPANSION_MODE_UNSPECIFIED\",");

            sb.Append("\"entities\": [");

            /*
            {
              "value": "Sun Aug 28 2022 11:27:27 GMT+0300 (Eastern European Summer Time)",
              "synonyms": [
                "Sun Aug 28 2022 11:27:27 GMT+0300 (Eastern European Summer Time)"
              ]
            }
            */

            foreach (NlpEntity entity in entityType.Entities)
            {
                sb.Append("{");

                sb.Append("\"value\":").Append("\"").Append(entity.Value).Append("\"").Append(",");

                sb.Append("\"synonyms\":[");

                foreach (string synonym in entity.Synonyms)
                {
                    sb.Append("\"").Append(synonym).Append("\",");
                }

                // Drops the last character, which is the trailing comma when there are synonyms
                // and the "[" when there are none.
                sb.Remove(sb.Length - 1, 1);

                sb.Append("]},");
            }

            //remove extra comma
            if (entityType.Entities.Count > 0)
            {
                // Needed only when at least one entity was written; with none, the "[" of the
                // entities array must stay.
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append("]}");

            return sb.ToString();
        }
    }
}
