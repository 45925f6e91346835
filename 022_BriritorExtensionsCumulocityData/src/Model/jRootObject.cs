using System.Collections.Generic;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// A page of the inventory API (JSON).
    /// </summary>
    public class jRootObject
    {
        public List<JManagedObject> managedObjects { get; set; }
    }
}
