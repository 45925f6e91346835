/*
 * Pairs an application id with the list of API ids it consumes, serialized as id and
 * consumingAPIs.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.APIGatewayInterface.Application.Models
{
    public class ApplicationAPI
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "consumingAPIs")]
        public IList<string> ConsumingAPIs { get; set; }
    }
}
