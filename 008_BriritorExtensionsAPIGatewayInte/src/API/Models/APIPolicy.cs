/*
 * Pairs an API id with a policy id, serialized as api_id and policy_id, alongside inherited
 * ConnectionInfo members.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class APIPolicy : ConnectionInfo
    {
        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonProperty(PropertyName = "policy_id")]
        public string Policy_Id { get; set; }
    }
}
