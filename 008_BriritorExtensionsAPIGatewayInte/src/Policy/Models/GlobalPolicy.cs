/*
 * Models for policy data in JSON. Policy, PolicyAction and their parts follow a nested form with
 * localized names and descriptions, enforcements per stage and recursive parameters. PolicyTT and
 * PolicyActionTT hold a flat form with single strings on top of ConnectionInfo.
 * GlobalPolicyWrapper holds GlobalPolicy entries, each an id with a list of API responses.
 */
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.APIGatewayInterface.Policy.Models
{
    /// <summary>
    /// These members carry no JsonProperty, so Json.NET matches JSON keys by property name and
    /// ignores case when reading.
    /// </summary>
    public class Policy
    {
        public string id { get; set; }
        public List<Name> names { get; set; }
        public List<Description> descriptions { get; set; }
        public List<PolicyEnforcement> policyEnforcements { get; set; }
        public string policyScope { get; set; }
        public bool systemPolicy { get; set; }
        public bool active { get; set; }
        public bool global { get; set; }
    }

    public class Name
    {
        public string value { get; set; }
        public string locale { get; set; }
    }

    public class Description
    {
        public string value { get; set; }
        public string locale { get; set; }
    }

    public class Enforcement
    {
        public string enforcementObjectId { get; set; }
        /// <summary>
        /// Typed as object, so the order keeps whatever kind of JSON value arrives, number or
        /// string, with no conversion.
        /// </summary>
        public object order { get; set; }
    }

    public class PolicyEnforcement
    {
        public List<Enforcement> enforcements { get; set; }
        public string stageKey { get; set; }
    }
    public class PolicyAction
    {
        public string id { get; set; }
        public List<Name> names { get; set; }
        public List<Description> descriptions { get; set; }
        public string templateKey { get; set; }
        public List<Parameter> parameters { get; set; }
        public bool active { get; set; }
    }

    public class Parameter
    {
        public string templateKey { get; set; }
        public List<string> values { get; set; }
        /// <summary>
        /// Parameters nest to any depth through this self-referencing list.
        /// </summary>
        public List<Parameter> parameters { get; set; }
    }

    /// <summary>
    /// Flat form of one policy action: it carries policy_id and stageKey next to single name and
    /// description strings instead of localized lists.
    /// </summary>
    public class PolicyActionTT : ConnectionInfo
    {
        public string id { get; set; }
        public string policy_id { get; set; }
        public string stageKey { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string templateKey { get; set; }
        public bool active { get; set; }
    }    
    
    public class PolicyTT: ConnectionInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string policyScope { get; set; }
        public bool systemPolicy { get; set; }
        public bool active { get; set; }
        public bool global { get; set; }
    }
    public class GlobalPolicy
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty("apiResponse")]
        public List<ApiResponse> apiResponse { get; set; }
    }

    /// <summary>
    /// Only id is read or written. On the other members Json.NET lets JsonIgnore override
    /// JsonProperty, so they keep their defaults after deserialization.
    /// </summary>
    public class Api
    {
        [JsonIgnore]
        [JsonProperty("apiName")]
        public string apiName { get; set; }
        [JsonIgnore]
        [JsonProperty("apiVersion")]
        public string apiVersion { get; set; }
        [JsonIgnore]
        [JsonProperty("isActive")]
        public bool isActive { get; set; }
        [JsonIgnore]
        [JsonProperty("type")]
        public string type { get; set; }
        [JsonIgnore]
        [JsonProperty("publishedPortals")]
        public IList<object> publishedPortals { get; set; }
        [JsonIgnore]
        [JsonProperty("systemVersion")]
        public int systemVersion { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonIgnore]
        [JsonProperty("apiDescription")]
        public string apiDescription { get; set; }
    }

    public class ApiResponse
    {
        [JsonProperty("api")]
        public Api api { get; set; }
        /// <summary>
        /// Also ignored, so only api is filled from the JSON.
        /// </summary>
        [JsonIgnore]
        [JsonProperty("responseStatus")]
        public string responseStatus { get; set; }
    }

    public class GlobalPolicyWrapper
    {
        /// <summary>
        /// The JSON key is policy, singular, while the list property is named policies.
        /// </summary>
        [JsonProperty(PropertyName = "policy")]
        public List<GlobalPolicy> policies { get; set; }
    }

}
