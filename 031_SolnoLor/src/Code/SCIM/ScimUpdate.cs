/*
 * Request bodies for SCIM synchronization. ScimUpdate carries groups and users together, while
 * ScimUpdateUsers and ScimUpdateGroups carry one list each under the JSON keys users and groups.
 * Each list starts empty, so a body without the key still yields an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolnoLor.Code.SCIM
{
    public class ScimUpdate
    {
        [JsonProperty(PropertyName = "groups")]
        public List<ScimGroup> Groups { get; set; } = new List<ScimGroup>();

        [JsonProperty(PropertyName = "users")]
        public List<ScimUser> Users { get; set; } = new List<ScimUser>();
    }

    public class ScimUpdateUsers
    {

        [JsonProperty(PropertyName = "users")]
        public List<ScimUser> Users { get; set; } = new List<ScimUser>();
    }
    public class ScimUpdateGroups
    {
        [JsonProperty(PropertyName = "groups")]
        public List<ScimGroup> Groups { get; set; } = new List<ScimGroup>();
    }
}
