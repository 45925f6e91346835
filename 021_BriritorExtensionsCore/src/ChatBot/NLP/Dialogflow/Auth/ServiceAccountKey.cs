/*
 * Carries the e-mail, client id and private key fields of a service account key JSON document,
 * mapped by their snake_case names.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Auth
{
    public class ServiceAccountKey
    {
        
        [JsonProperty("client_email")]
        public string ClientEmail { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("private_key")]
        public string PrivateKey { get; set; }
    }
}
