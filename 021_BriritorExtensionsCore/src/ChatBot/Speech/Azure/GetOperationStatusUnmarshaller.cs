/*
 * Reads a JSON object and returns the value of its "status" property, matched case-insensitively;
 * other properties are skipped, and a fresh instance returns null if none is found.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure
{
    public class GetOperationStatusUnmarshaller
    {
        private String _status;

        public String Unmarshall(String json)
        {
            using (var sr = new System.IO.StringReader(json))
            using (var reader = new AlfaJsonReader(sr))
            {
                Unmarshall(reader);
            }
            return _status;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int depth = reader.Depth;

            while (reader.Read())
            {
                // Only the end of the object at the starting depth stops the loop, so the ends of
                // nested objects do not.
                if (reader.IsObjectEnd && reader.Depth == depth) break;

                if (reader.IsProperty)
                {
                    if (reader.Value.ToString().ToLowerInvariant() == "status")
                        _status = reader.ReadAsString();
                    else
                        reader.Skip();
                }
            }
        }
    }
}
