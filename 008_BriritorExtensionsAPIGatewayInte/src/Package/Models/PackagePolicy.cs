/*
 * JSON model pairing a package id with a policy id, plus the ConnectionInfo members it inherits.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Package.Models
{
    public class PackagePolicy:ConnectionInfo
    {
        [JsonProperty("package_id")]
        public string package_id { get; set; }
        [JsonProperty("policy_id")]
        public string policy_id { get; set; }
    }   
}
