/*
 * Options for user-name migration: it is off by default, and CompareWith names the field to match
 * on, Email unless configured otherwise.
 */
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SolnoLor.Code.SCIM
{
    public class UserNameMigration
    {
        [JsonProperty("Enabled")]
        public bool Enabled { get; set; } = false;

        [JsonProperty("CompareWith")]
        public string CompareWith { get; set; } = "Email";
    }
}
