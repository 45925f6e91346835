/*
 * JSON model pairing a plan id with a package id, plus the ConnectionInfo members it inherits.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Plan.Models
{
    public class PlanPackage:ConnectionInfo
    {
        [JsonProperty("plan_id")]
        public string plan_id { get; set; }
        [JsonProperty("package_id")]
        public string package_id { get; set; }
    }   
}
