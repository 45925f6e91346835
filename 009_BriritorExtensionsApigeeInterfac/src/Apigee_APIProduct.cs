/*
 * Gives the JSON shape of API products. APIProductWrapper holds the list under the key apiProduct,
 * and each ApiProduct carries its custom data as Attribute name and value pairs. Inside this
 * namespace the name Attribute resolves to the class declared here, not to System.Attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{
    public class Attribute
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }
    }

    public class ApiProduct
    {
        /// <summary>
        /// Each resource is kept as a raw deserialized value, with no fixed element type.
        /// </summary>
        [JsonProperty("apiResources")]
        public IList<object> apiResources { get; set; }

        [JsonProperty("approvalType")]
        public string approvalType { get; set; }

        [JsonProperty("attributes")]
        public IList<Attribute> attributes { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft stores the JSON value as it finds it, either a number or
        /// a string, and callers must check the type before they use it.
        /// </summary>
        [JsonProperty("createdAt")]
        public object createdAt { get; set; }

        [JsonProperty("createdBy")]
        public string createdBy { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("displayName")]
        public string displayName { get; set; }

        [JsonProperty("environments")]
        public IList<string> environments { get; set; }

        [JsonProperty("lastModifiedAt")]
        public object lastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string lastModifiedBy { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("proxies")]
        public IList<string> proxies { get; set; }

        /// <summary>
        /// The quota fields are held as text, so any arithmetic on quota, quotaInterval or
        /// quotaTimeUnit first needs the value parsed.
        /// </summary>
        [JsonProperty("quota")]
        public string quota { get; set; }

        [JsonProperty("quotaInterval")]
        public string quotaInterval { get; set; }

        [JsonProperty("quotaTimeUnit")]
        public string quotaTimeUnit { get; set; }

        [JsonProperty("scopes")]
        public IList<string> scopes { get; set; }
    }

    public class APIProductWrapper
    {
        [JsonProperty("apiProduct")]
        public IList<ApiProduct> apiProduct { get; set; }
    }
}
