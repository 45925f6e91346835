using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// List of meta-model cultures; each LCID is expected once.
    /// </summary>
    public class AlfaMMCultureArray : List<AlfaMMCulture>
    {
        public AlfaMMCultureArray()
        { }

        /// <summary>
        /// The culture whose BaseCulture is anLCID, or null.
        /// </summary>
        public AlfaMMCulture Find(int anLCID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].BaseCulture == anLCID)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the content with copies of aSource's cultures.
        /// </summary>
        public void Set(AlfaMMCultureArray aSource)
        {
            Clear();
            for (int i = 0; i < aSource.Count; i++)
            {
                Add(new AlfaMMCulture(aSource[i]));
            }
        }

        /// <summary>
        /// Equal when both hold equal cultures in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            AlfaMMCultureArray other = obj as AlfaMMCultureArray;
            if (other == null || other.Count != Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (!Equals(this[i], other[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return Count;
        }
    }
}
