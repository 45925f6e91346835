/*
 * Maps the JSON of an Apigee API product, and a wrapper holding a list of them, for
 * Newtonsoft.Json. Each JsonProperty attribute fixes the JSON key, so renaming a C# property does
 * not change the key it reads. Keys missing from the JSON leave the property at its default, null
 * or 0.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    public class MAPApiProduct
    {
        [JsonProperty("apiResources")]
        public IList<string> apiResources { get; set; }

        [JsonProperty("approvalType")]
        public string ApprovalType { get; set; }

        [JsonProperty("attributes")]
        public IList<MAAttribute> Attributes { get; set; }

        /// <summary>
        /// Read as a JSON number into a long; a missing key leaves 0.
        /// </summary>
        [JsonProperty("createdAt")]
        public long CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("environments")]
        public IList<string> Environments { get; set; }

        [JsonProperty("lastModifiedAt")]
        public long LastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("proxies")]
        public IList<string> Proxies { get; set; }

        /// <summary>
        /// Quota fields are kept as text and are not parsed into numbers here.
        /// </summary>
        [JsonProperty("quota")]
        public string Quota { get; set; }

        [JsonProperty("quotaInterval")]
        public string QuotaInterval { get; set; }

        [JsonProperty("quotaTimeUnit")]
        public string QuotaTimeUnit { get; set; }

        [JsonProperty("scopes")]
        public IList<string> Scopes { get; set; }
    }

    public class ManagementAPIsProduct
    {
        public ManagementAPIsProduct()
        {
            // Starts with an empty list, so an object whose JSON lacks "apiProduct" holds no
            // products rather than null.
            ApiProduct = new List<MAPApiProduct>();
        }
        [JsonProperty("apiProduct")]
        public List<MAPApiProduct> ApiProduct { get; set; }

    }
}
