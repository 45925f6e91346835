using System.Collections.Generic;
using Briritor.SCIM.Service.Models.SCIM;

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>
    /// The SCIM groups with the Briritor profile each gives its members, and the authenticator code
    /// that confirms a change.
    /// </summary>
    public class GroupMappingsViewModel
    {
        public string GroupMfaCode { get; set; } = "";
        public List<GroupMappingConfig> GroupMappings { get; set; } = new List<GroupMappingConfig>();
    }
}
