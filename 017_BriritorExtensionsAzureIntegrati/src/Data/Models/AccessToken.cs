/*
 * Deserialization target for a JSON token response. Newtonsoft.Json maps each snake_case key named
 * in a JsonProperty attribute onto its property, and every value stays a string, including the
 * expiry counts and times.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    public class AccessToken
    {
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public string ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "ext_expires_in")]
        public string ExtExpiresIn { get; set; }

        [JsonProperty(PropertyName = "expires_on")]
        public string ExpiresOn { get; set; }

        [JsonProperty(PropertyName = "not_before")]
        public string NotBefore { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        /// <summary>
        /// The token text arrives under access_token and is exposed here as Value.
        /// </summary>
        [JsonProperty(PropertyName = "access_token")]
        public string Value { get; set; }
    }
}
