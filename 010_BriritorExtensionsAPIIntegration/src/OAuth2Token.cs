/*
 * Json.NET target for an OAuth2 token response, mapping access_token, token_type, expires_in and
 * refresh_token onto the properties; ExpiresIn is read as an integer.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.APIIntegration
{
    public class OAuth2Token
    {
        [JsonProperty("access_token")] 
        public string AccessToken { get; set; }
        [JsonProperty("token_type")] 
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("refresh_token")] 
        public string RefreshToken { get; set; }
    }
}
