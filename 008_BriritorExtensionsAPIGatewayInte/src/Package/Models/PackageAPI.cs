/*
 * JSON model pairing a package id with an API id, plus the ConnectionInfo members it inherits.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Package.Models
{
    public class PackageAPI:ConnectionInfo
    {
        [JsonProperty("package_id")]
        public string package_id { get; set; }
        [JsonProperty("api_id")]
        public string api_id { get; set; }
    }   
}
