/*
 * Holds a class name that can be changed later, plus one Hashtable of its properties that stays
 * the same object for the class's lifetime.
 */
using System.Collections;

namespace AlfaCore
{
    /// <summary>
    /// ARISClass class
    /// </summary>
    public class ArisClass
    {
        private string name = "";
        private Hashtable props = new Hashtable();

        public ArisClass(string aName)
        {
            name = aName;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Hashtable Properties
        {
            get { return props; }
        }
    }
}
