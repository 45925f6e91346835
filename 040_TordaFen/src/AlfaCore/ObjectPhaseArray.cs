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

        /// <summary>
        /// The phase named aName; null when there is none.
        /// </summary>
        public ObjectPhase Find(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == aName)
                    return this[i];
            }
            return null;
        }
    }
}
