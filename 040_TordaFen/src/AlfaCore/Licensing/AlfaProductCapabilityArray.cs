using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    public class AlfaProductCapabilityArray : List<AlfaProductCapability>
    {
        /// <summary>
        /// The capability named aName; null when there is none.
        /// </summary>
        public AlfaProductCapability this[string aName]
        {
            get { return Find(c => c.Name == aName); }
        }
    }
}
