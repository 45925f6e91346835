using System.Collections.Generic;

namespace Briritor.SCIM.Service.Models.SCIM
{
    /// <summary>The group mappings of the service's settings.</summary>
    public class ScimMappingGroups
    {
        public List<GroupMappingConfig> GroupMappings { get; set; } = new List<GroupMappingConfig>();
    }
}
