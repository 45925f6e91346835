/*
 * Upgrade settings that bundle the user-name migration options with the SCIM user mapping. Both
 * start at their defaults, so the mapping starts empty rather than with ScimMappingInitDefault's
 * table.
 */
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SolnoLor.Code.SCIM
{
    public class ScimUpgrade
    {
        [JsonProperty("UserNameMigration")]
        public UserNameMigration UserNameMigration { get; set; } = new UserNameMigration();

        [JsonProperty("ScimMappingUser")]
        public ScimMappingUser ScimMappingUser { get; set; } = new ScimMappingUser();
    }
}
