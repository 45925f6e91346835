using System.Collections.Generic;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// A page of device groups from the inventory API (JSON).
    /// </summary>
    public class jGroupObject
    {
        public List<JGroup> managedObjects { get; set; }
    }
}
