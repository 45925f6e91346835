/*
 * JSON model pairing a package id with a portal id, plus the ConnectionInfo members it inherits.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Package.Models
{
    public class PackagePublishedPortal:ConnectionInfo
    {
        [JsonProperty("package_id")]
        public string package_id { get; set; }
        [JsonProperty("portal_id")]
        public string portal_id { get; set; }
    }   
}
