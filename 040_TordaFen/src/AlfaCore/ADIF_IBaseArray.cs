/*
 * A typed list of ADIF_IBase items that can find an item by name and make up a name no item uses
 * yet.
 */
using System.Globalization;
using System.CodeDom.Compiler;

using QuanoLix;
using static QuanoLix.Constants;
using Newtonsoft.Json.Linq;

namespace AlfaCore
{
    // --- class -------------------------------------------------------------

    public class ADIF_IBaseArray: AlfaObjectArray
    {
        public ADIF_IBaseArray () : base (2)
        { }

        public ADIF_IBaseArray (int aSize) : base (aSize)
        { }

        public new ADIF_IBase this [int index]
        {
            get { return (ADIF_IBase)base [index]; }
            set { base [index] = value; }
        }

        /// <summary>
        /// Tries prefix_1, prefix_2, and so on, scanning the list for each: with Entry_1 and
        /// Entry_2 present, "Entry" gives Entry_3. Names match case-sensitively.
        /// </summary>
        public string GetUniqueName (string aPrefix)
        {
            int res = 1;
            while (true)
            {
                string name = aPrefix + "_" + res.ToString (CultureInfo.InvariantCulture);
                if (FindByName (name) == null)
                    return name;

                ++res;
            }
        }

        /// <summary>
        /// Linear scan with exact comparison; the first match wins, and null means no item has that
        /// name.
        /// </summary>
        public ADIF_IBase FindByName (string aName)
        {
            for (int i=0; i<Count; i++)
            {
                if (this [i].Name == aName)
                    return this [i];
            }
            return null;
        }
    }
}
