/*
 * JSON models of a plan. PlanResponse adds to ConnectionInfo the plan's id, name, version, flags,
 * policy and package id lists, and its cost as a nested Cost.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Briritor.Extensions.APIGatewayInterface.Plan.Models
{
    /// <summary>
    /// Currency, value and duration are all kept as strings, so no number or period parsing happens
    /// here.
    /// </summary>
    public class Cost
    {
        [JsonProperty("currency")]
        public string currency { get; set; }
        [JsonProperty("value")]
        public string value { get; set; }
        [JsonProperty("duration")]
        public string duration { get; set; }
    }
    
    public class PlanResponse: ConnectionInfo
    {
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("version")]
        public string version { get; set; }
        [JsonProperty("deprecated")]
        public bool deprecated { get; set; }
        [JsonProperty("isProtected")]
        public bool isProtected { get; set; }
        [JsonProperty("policies")]
        public IList<string> policies { get; set; }
        [JsonProperty("cost")]
        public Cost cost { get; set; }
        /// <summary>
        /// Reads the JSON key protected, which is separate from isProtected. The capital P avoids
        /// the C# keyword.
        /// </summary>
        [JsonProperty("protected")]
        public bool Protected { get; set; }
        [JsonProperty("packageIds")]
        public IList<string> packageIds { get; set; }
        /// <summary>
        /// These flat cost fields read their own keys and are not filled from the nested cost
        /// object.
        /// </summary>
        [JsonProperty("cost_currency")]
        public string cost_currency { get; set; }
        [JsonProperty("cost_value")]
        public string cost_value { get; set; }
        [JsonProperty("cost_duration")]
        public string cost_duration { get; set; }
    }   
}
