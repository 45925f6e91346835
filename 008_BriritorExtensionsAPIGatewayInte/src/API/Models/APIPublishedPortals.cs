/*
 * Pairs an API id with a portal id, serialized as api_id and portal_id, alongside inherited
 * ConnectionInfo members.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class APIPublishedPortals : ConnectionInfo
    {
        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonProperty(PropertyName = "portal_id")]
        public string Portal_Id { get; set; }
    }
}
