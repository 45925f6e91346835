using System.Collections.Generic;
using System.Globalization;

namespace AlfaCore
{
    /// <summary>
    /// Generic attributes by key (their name, or their technical name in a dictionary made by
    /// CreateTechDictionary).
    /// </summary>
    public class GenericAttributeDictionary : Dictionary<string, GenericAttribute>
    {
        public GenericAttributeDictionary() : base()
        {
        }

        /// <summary>
        /// Rekeys the attributes as "P_1", "P_2" and so on, in enumeration order, so that each key
        /// is a valid member name for the property grid. TechName is written on the same attribute
        /// objects, so this dictionary sees the new names too.
        /// </summary>
        public GenericAttributeDictionary CreateTechDictionary()
        {
            GenericAttributeDictionary ret = new GenericAttributeDictionary();
            int no = 1;
            foreach (GenericAttribute attr in Values)
            {
                string tech = "P_" + no.ToString(CultureInfo.InvariantCulture);
                attr.TechName = tech;
                no++;
                ret.Add(tech, attr);
            }
            return ret;
        }

        /// <summary>The Base attributes (the class-configuration attributes they were copied from) of the attributes that have one.</summary>
        public AlfaRefArray GetBaseAttrReferences()
        {
            AlfaRefArray ret = new AlfaRefArray();
            foreach (GenericAttribute attr in Values)
            {
                if (!QuanoLix.AlfaReference.IsNullOrEmpty(attr.BaseAttrRef))
                    ret.Add(attr.BaseAttrRef);
            }
            return ret;
        }
    }
}
