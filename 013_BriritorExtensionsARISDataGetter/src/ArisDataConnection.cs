using System.Collections.Generic;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// One named set of ARIS data of the extension's configuration: the model and object filters
    /// it reads and whether only what changed since the last run is taken (net change).
    /// </summary>
    public class ArisDataConnection
    {
        public string DataConnectionName { get; set; }
        public bool bNetChange { get; set; }
        public List<ARISModelFilter> ModelFilters { get; set; } = new List<ARISModelFilter>();
    }
}
