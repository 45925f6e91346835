using System.Collections.Generic;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// The objects a data connection reads: the object types (comma-separated ARIS API names) whose
    /// parent group is one of the named groups or lies below one of them.
    /// </summary>
    public class ARISObjectFilter
    {
        public string Type { get; set; }
        public List<GroupsInfo> ObjectGroupNames { get; set; } = new List<GroupsInfo>();
    }
}
