using System.Collections.Generic;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The columns of a runtime template by name.
    /// </summary>
    public class RDCTPropertyInfoList
    {
        public Dictionary<string, RDCTPropertyInfo> PropertyInfo { get; set; } = new Dictionary<string, RDCTPropertyInfo>();
    }
}
