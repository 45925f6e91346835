/*
 * JSON model pairing a package id with a plan id, plus the ConnectionInfo members it inherits.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Package.Models
{
    public class PackagePlan:ConnectionInfo
    {
        [JsonProperty("package_id")]
        public string package_id { get; set; }
        [JsonProperty("plan_id")]
        public string plan_id { get; set; }
    }   
}
