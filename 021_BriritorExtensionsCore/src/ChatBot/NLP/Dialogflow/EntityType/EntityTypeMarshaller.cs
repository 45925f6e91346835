/*
 * Writes an NlpEntityType as the JSON body for entity type create and update calls, using the map
 * kind and the unspecified auto-expansion mode. The text is built by hand, so every string value
 * passes through Escape.
 */
using System.Text;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.EntityType
{
    public class EntityTypeMarshaller
    {
        public string Marshall(NlpEntityType entityType)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("{");

            // Names, values and synonyms are written between quotes with JSON escaping.
            sb.Append("\"displayName\":").Append("\"").Append(Escape(entityType.Name)).Append("\"").Append(",");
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
                // An entity with value red and synonyms red and crimson is written as
                // {"value":"red","synonyms":["red","crimson"]}. It is followed by a comma that is
                // trimmed afterwards if it is the last one.
                sb.Append("{");

                sb.Append("\"value\":").Append("\"").Append(Escape(entity.Value)).Append("\"").Append(",");

                sb.Append("\"synonyms\":[");

                foreach (string synonym in entity.Synonyms)
                {
                    sb.Append("\"").Append(Escape(synonym)).Append("\",");
                }

                // Drops the trailing comma when there are synonyms; the "[" stays when there are none.
                if (sb[sb.Length - 1] == ',')
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                sb.Append("]},");
            }

            //remove extra comma
            if (entityType.Entities.Count > 0)
            {
                // With no entities, the last character is "[", so this removal must not run or the
                // array bracket would be lost.
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append("]}");

            return sb.ToString();
        }

        private static string Escape(string value)
        {
            // A null value is returned as null, which StringBuilder.Append writes as nothing, so
            // it ends up as an empty string between the quotes.
            if (value == null)
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': escaped.Append("\\\""); break;
                    case '\\': escaped.Append("\\\\"); break;
                    default:
                        if (c < ' ')
                        {
                            escaped.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            escaped.Append(c);
                        }
                        break;
                }
            }
            return escaped.ToString();
        }
    }
}
