/*
 * Pairs a group list with a user list, which Newtonsoft.Json maps to the keys "groups" and
 * "users"; both lists start empty, not null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace TalriVio.Models.Scim
{
    public class ScimUpdate
    {
        [JsonProperty(PropertyName = "groups")]
        public List<ScimGroup> Groups { get; set; } = new List<ScimGroup>();
        [JsonProperty(PropertyName = "users")]
        public List<ScimUser> Users { get; set; } = new List<ScimUser>();
    }
}
