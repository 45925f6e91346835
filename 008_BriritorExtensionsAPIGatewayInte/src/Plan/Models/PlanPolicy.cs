/*
 * JSON model pairing a plan id with a policy id, on top of inherited ConnectionInfo members.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.Plan.Models
{
    public class PlanPolicy:ConnectionInfo
    {
        [JsonProperty("plan_id")]
        public string plan_id { get; set; }
        [JsonProperty("policy_id")]
        public string policy_id { get; set; }
    }   
}
