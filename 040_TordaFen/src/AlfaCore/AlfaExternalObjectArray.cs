/*
 * Holds mappings between external objects and Alfa classes and looks them up by Alfa class name.
 * The lookups scan in index order. FindMappings and AddMappings copy element references into
 * another array and leave the source unchanged.
 */
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    ///   Class hierarchy implementing mapping functions between Alfa objects and external objects.
    /// </summary>
    public class AlfaExternalObjectArray : AlfaObjectArray
    {
        /// <summary>
        /// Starts with an initial capacity of 4.
        /// </summary>
        public AlfaExternalObjectArray() : base(4) { }

        public AlfaExternalObjectArray(int aSize) : base(aSize) { }

        /// <summary>
        /// Hides the base indexer; the getter casts, so a stored element of another type throws
        /// InvalidCastException.
        /// </summary>
        public new AlfaExternalObject this[int index]
        {
            get
            {
                return (AlfaExternalObject)base[index];
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Returns the lowest-index match, or null when nothing matches or the array is empty.
        /// </summary>
        public AlfaExternalObject FindFirstMapping(string anAlfaClassName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].AlfaClass == anAlfaClassName)
                {
                    return this[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Always returns a new array, which is empty when nothing matches, never null.
        /// </summary>
        public AlfaExternalObjectArray FindMappings(string anAlfaClassName)
        {
            AlfaExternalObjectArray resultArr = new AlfaExternalObjectArray();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].AlfaClass == anAlfaClassName)
                {
                    resultArr.Add(this[i]);
                }
            }

            return resultArr;
        }

        /// <summary>
        /// Appends in source order and does no duplicate check here, so repeated calls add the same
        /// mappings again.
        /// </summary>
        public void AddMappings(AlfaExternalObjectArray aClassMappings)
        {
            for (int i = 0; i < aClassMappings.Count; i++)
            {
                Add(aClassMappings[i]);
            }
        }

        public AlfaStrArray GetClassNames()
        {
            AlfaStrArray arr = new AlfaStrArray();
            for (int i = 0; i < Count; i++)
            {
                arr.Adjoin(this[i].AlfaClass);
            }
            return arr;
        }
    }
}
