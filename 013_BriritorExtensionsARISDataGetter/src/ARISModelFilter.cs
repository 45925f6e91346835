using System.Collections.Generic;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// The models a data connection reads: the model types (comma-separated ARIS API names) in the
    /// named groups, and the filters of the objects read with them.
    /// </summary>
    public class ARISModelFilter
    {
        public string Type { get; set; }
        public List<GroupsInfo> ModelGroupNames { get; set; } = new List<GroupsInfo>();
        public List<ARISObjectFilter> ObjectFilters { get; set; } = new List<ARISObjectFilter>();
    }
}
