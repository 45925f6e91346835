/*
 * JSON shape of an issued access token with snake_case OAuth names; token_type is always the fixed
 * string "bearer".
 */
namespace TalriVio.Code.Authentication;

using Newtonsoft.Json;

public class AuthJwtToken
{
    [JsonProperty(PropertyName = "token_type")] public string TokenType => "bearer";

    [JsonProperty(PropertyName = "access_token")]
    public string Token { get; set; }

    [JsonProperty(PropertyName = "expires_in")]
    public int ExpiresIn { get; set; }
}
