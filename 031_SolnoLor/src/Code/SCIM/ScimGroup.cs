/*
 * JSON shapes for SCIM groups. ScimGroup carries the display name, linked profile, member list,
 * id, enabled flag and a nested Meta block, all under the camelCase JSON names set by its
 * JsonProperty attributes. ScimGroupRecord is a flat row tying one user to one group and profile;
 * it has no attributes, so Newtonsoft uses its field names unchanged.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolnoLor.Code.SCIM
{
    public class Meta
    {
        [JsonProperty(PropertyName = "resourceType")]
        public string ResourceType = null;

        /// <summary>
        /// new DateTime() is DateTime.MinValue, so Created and LastModified keep that value until
        /// something assigns them.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public System.DateTime Created = new System.DateTime();

        [JsonProperty(PropertyName = "lastModified")]
        public System.DateTime LastModified = new System.DateTime();

        [JsonProperty(PropertyName = "version")]
        public string Version = null;

        [JsonProperty(PropertyName = "location")]
        public string Location = null;
    }

    public class ScimGroup
    {
        [JsonProperty(PropertyName = "meta")]
        public Meta Meta = null;

        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName = "";

        [JsonProperty(PropertyName = "alfaProfile")]
        public string AlfaProfile = string.Empty;

        [JsonProperty(PropertyName = "members")]
        public List<string> Members = new System.Collections.Generic.List<string>();

        [JsonProperty(PropertyName = "id")]
        public string Id = "";

        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled = false;
    }

    public class ScimGroupRecord
    {
        public string GroupName = string.Empty;
        public string ProfileName = string.Empty;
        public string UserId = string.Empty;
        public string GroupId = string.Empty;
        public bool Enabled = false;
    }
}
