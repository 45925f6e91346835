/*
 * Gives the JSON shape of developers, listed by DeveloperWrapper under the key developer. Each
 * developer's apps are names only, not App objects. Its attributes, companies and timestamps are
 * kept as untyped values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briritor.Extensions.ApigeeInterface
{

    public class Developer
    {
        /// <summary>
        /// Only the app names are held; the full records come from the App classes.
        /// </summary>
        [JsonProperty("apps")]
        public IList<string> apps { get; set; }

        [JsonProperty("companies")]
        public IList<object> companies { get; set; }

        [JsonProperty("email")]
        public string email { get; set; }

        [JsonProperty("developerId")]
        public string developerId { get; set; }

        [JsonProperty("firstName")]
        public string firstName { get; set; }

        [JsonProperty("lastName")]
        public string lastName { get; set; }

        [JsonProperty("userName")]
        public string userName { get; set; }

        [JsonProperty("organizationName")]
        public string organizationName { get; set; }

        [JsonProperty("status")]
        public string status { get; set; }

        /// <summary>
        /// The attributes are untyped here, while MADDeveloper reads the same key as typed
        /// MAAttribute pairs.
        /// </summary>
        [JsonProperty("attributes")]
        public IList<object> attributes { get; set; }

        /// <summary>
        /// Typed as object, so a numeric or text timestamp is kept as it arrives.
        /// </summary>
        [JsonProperty("createdAt")]
        public object createdAt { get; set; }

        [JsonProperty("createdBy")]
        public string createdBy { get; set; }

        [JsonProperty("lastModifiedAt")]
        public object lastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string lastModifiedBy { get; set; }
    }

    public class DeveloperWrapper
    {
        [JsonProperty("developer")]
        public IList<Developer> developer { get; set; }
    }

}
