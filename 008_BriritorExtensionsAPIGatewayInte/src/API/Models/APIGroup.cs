/*
 * Pairs an API id with a group, serialized as api_id and group, on top of inherited ConnectionInfo
 * members.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class APIGroup : ConnectionInfo
    {
        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonProperty(PropertyName = "group")]
        public string Group { get; set; }
    }
}
