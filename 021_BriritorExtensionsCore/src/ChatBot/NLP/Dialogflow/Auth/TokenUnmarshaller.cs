/*
 * Pulls the access_token value out of a JSON reply. The reader walks tokens until the object that
 * was open at the start closes at its starting depth. Property names are compared in lower case,
 * so "Access_Token" also matches. If the key is absent, the value from an earlier call on the same
 * instance, or null, is returned.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Auth
{
    public class TokenUnmarshaller
    {
        private string _accessToken;

        public string Unmarshall(string json)
        {
            using (TextReader textReader = new StringReader(json))
            using (AlfaJsonReader reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            return _accessToken;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    if (key.Equals("access_token"))
                    {
                        _accessToken = reader.ReadAsString();
                    }
                }
            }
        }
    }
}
