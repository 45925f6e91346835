/*
 * Wraps an ApiAccessKey object under the JSON key apiAccessKey.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Application.Models
{
    public class AccessTokens
    {
        [JsonProperty(PropertyName = "apiAccessKey")]
        public ApiAccessKey apiAccessKey { get; set; }
    }
}
