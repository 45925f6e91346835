/*
 * JSON model of a package on top of ConnectionInfo: id, name, version, deprecated and active
 * flags, and id lists of its APIs, plans, published portals and policies.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.APIGatewayInterface.Package.Models
{
    public class PackageResponse: ConnectionInfo
    {
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("version")]
        public string version { get; set; }
        [JsonProperty("deprecated")]
        public bool deprecated { get; set; }
        /// <summary>
        /// Json.NET leaves these lists null when their keys are missing from the JSON, so they can
        /// be null after reading.
        /// </summary>
        [JsonProperty("apiIds")]
        public IList<string> apiIds { get; set; }
        [JsonProperty("planIds")]
        public IList<string> planIds { get; set; }
        [JsonProperty("publishedPortals")]
        public IList<string> publishedPortals { get; set; }
        [JsonProperty("policyIds")]
        public IList<string> policyIds { get; set; }
        [JsonProperty("active")]
        public bool active { get; set; }
    }   
}
