using System.Collections;

namespace AlfaCore
{
    /// <summary>
    /// An array of object lifecycle phases.
    /// </summary>
    public class ObjectPhaseArray : QuanoLix.AlfaObjectArray
    {
        public ObjectPhaseArray()
        {
        }

        public new ObjectPhase this[int index]
        {
            get { return (ObjectPhase)(this as ArrayList)[index]; }
            set { (this as ArrayList)[index] = value; }
        }

        public int Add(ObjectPhase aPhase)
        {
            return (this as ArrayList).Add(aPhase);
        }
    }
}
