using System;
using QuanoLix;

namespace TordaFen
{
    /// <summary>
    /// ARISProperty class
    /// </summary>
    public class ArisProperty
    {
        private string name = "";
        /// <summary>
        /// Defaults are a size of 128 and the String value type until set.
        /// </summary>
        private int size = 128;
        private TorlafenValueType propType = TorlafenValueType.String;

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

        public TorlafenValueType PropType
        {
            get { return propType; }
            set { propType = value; }
        }
    }
}
