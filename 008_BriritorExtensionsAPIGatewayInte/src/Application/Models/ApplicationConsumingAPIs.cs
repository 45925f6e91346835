/*
 * Links one API id to one application id, serialized as api_id and application_id, alongside
 * inherited ConnectionInfo members.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Application.Models
{
    public class ApplicationConsumingAPIs : ConnectionInfo
    {
        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonProperty(PropertyName = "application_id")]
        public string Application_Id { get; set; }
    }
}
