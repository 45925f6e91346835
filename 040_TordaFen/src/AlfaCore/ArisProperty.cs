/*
 * Describes one property by a name, a size that defaults to 128 and a value type that defaults to
 * String; all three can be changed after construction.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// ARISProperty class
    /// </summary>
    public class ArisProperty
    {
        private string name = "";
        private int size = 128;
        private AlfaValueType propType = AlfaValueType.String;

        public ArisProperty(string aName)
        {
            name = aName;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public AlfaValueType PropType
        {
            get { return propType; }
            set { propType = value; }
        }
    }
}
