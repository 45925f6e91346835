using System;
using System.Collections;

namespace AlfaCore
{
    /// <summary>
    /// The underlying ArrayList is untyped. An item added through the base Add that is not a
    /// PersonInfo fails with InvalidCastException when read through this indexer.
    /// </summary>
    [Serializable]
    public class PersonInfoArray : ArrayList
    {
        public PersonInfoArray() : base(4)
        {
        }
        public PersonInfoArray(int aSize)
            : base(aSize)
        {
        }
        public new PersonInfo this[int index]
        {
            get
            {
                return (PersonInfo)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        public PersonInfo Find(QuanoLix.AlfaReference aRef)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Reference.Equals(aRef)) return this[i];
            }
            return null;
        }
        /// <summary>
        /// Adds only when no entry has an equal Reference, using a linear scan. Two infos that both
        /// carry TorlafenReference.Empty count as duplicates, so the second is dropped.
        /// </summary>
        public void Adjoin(PersonInfo anInfo)
        {
            if (Find(anInfo.Reference) == null) Add(anInfo);
        }
    }
}
