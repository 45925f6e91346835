/*
 * Holds the key string itself, read and written as apiAccessKey.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Application.Models
{
    public class ApiAccessKey
    {
        [JsonProperty(PropertyName = "apiAccessKey")]
        public string apiAccessKey { get; set; }
    }
}
