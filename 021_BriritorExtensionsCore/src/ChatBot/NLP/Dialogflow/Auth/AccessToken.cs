/*
 * Holds a token reply read from JSON. Each property is bound to its snake_case JSON name, and
 * ExpiresIn is an integer.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Auth
{
    public class AccessToken
    {
        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
