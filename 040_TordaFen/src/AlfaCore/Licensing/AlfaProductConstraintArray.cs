using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    public class AlfaProductConstraintArray : List<AlfaProductConstraint>
    {
        /// <summary>
        /// The constraint named aName; null when there is none.
        /// </summary>
        public AlfaProductConstraint this[string aName]
        {
            get { return Find(c => c.Name == aName); }
        }
    }
}
