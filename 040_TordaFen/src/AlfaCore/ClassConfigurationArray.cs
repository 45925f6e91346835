/*
 * Keeps ClassConfiguration entries in an AlfaObjectArray, adding a typed indexer and linear
 * searches by name or by name and stereotype. The parameterless constructor passes 4 to the base
 * constructor.
 */
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Summary description for ClassConfigurationArray.
    /// </summary>
    public class ClassConfigurationArray  : AlfaObjectArray
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ClassConfigurationArray() : base(4)
        {
        }
    
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aSize"></param>
        public ClassConfigurationArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// this[] property
        /// </summary>
        public ClassConfiguration this[int index]
        {
            // The cast throws InvalidCastException if an element of another type was stored
            // through the base array.
            get {return (ClassConfiguration) base[index];}
            set {base[index] = value;}
        }
    
        /// <summary>
        /// FindByName method
        /// </summary>
        public ClassConfiguration FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                // The comparison is exact and case-sensitive, and the first match wins, so later
                // duplicates are never returned; null is returned when nothing matches.
                if (this[i].Name == aName)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// FindByNameAndStereotype method
        /// </summary>
        public ClassConfiguration FindByNameAndStereotype(string aName, string aStereotype)
        {
            for (int i = 0; i < Count; i++)
            {
                // Both values must match exactly, so an entry whose stereotype was never set
                // matches only an empty-string stereotype.
                if (this[i].Name == aName && this[i].Stereotype == aStereotype)
                {
                    return this[i];
                }
            }
            return null;
        }
    }
}
