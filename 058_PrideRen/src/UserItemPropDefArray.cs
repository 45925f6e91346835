using System.Collections;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// The property-bound elements of a diagram user item, in the order they are filled: a typed
    /// ArrayList, as the diagram engine's other arrays.
    /// </summary>
    public class UserItemPropDefArray : ArrayList
    {
        public UserItemPropDefArray()
        {
        }

        public UserItemPropDefArray(int capacity)
            : base(capacity)
        {
        }

        public new UserItemPropDef this[int index]
        {
            get { return (UserItemPropDef)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>Adds the properties of every element to aProps, each once.</summary>
        public void GetShowProperties(AlfaStrArray aProps)
        {
            for (int i = 0; i < Count; i++)
                this[i].GetShowProperties(aProps);
        }

        /// <summary>The properties of every element, each once, separated by commas.</summary>
        public string GetShowProperties()
        {
            AlfaStrArray props = new AlfaStrArray();
            GetShowProperties(props);
            return props.ToCommaString();
        }

        /// <summary>The elements for instances of aClass: those of its class or of an ancestor, and those bound to no class.</summary>
        public UserItemPropDefArray GetFilteredList(AlfaCore.AlfaClass aClass)
        {
            UserItemPropDefArray ret = new UserItemPropDefArray();
            foreach (UserItemPropDef def in this)
            {
                if (def.Class == null || (aClass != null && aClass.HasParent(def.Class.Name)))
                    ret.Add(def);
            }
            return ret;
        }

        /// <summary>Adds the properties of the elements for instances of aClass to aProps, each once.</summary>
        public void GetShowProperties(AlfaCore.AlfaClass aClass, AlfaStrArray aProps)
        {
            GetFilteredList(aClass).GetShowProperties(aProps);
        }

        /// <summary>The texts of the elements for the row aRow of aSet, separated by a blank.</summary>
        public string GetImage(AlfaCore.AlfaDataSet aSet, int aRow)
        {
            string result = "";
            foreach (UserItemPropDef def in this)
            {
                string text = def.GetImage(def.GetImageValues(aSet, aRow));
                if (text.Length > 0)
                    result = result.Length == 0 ? text : result + " " + text;
            }
            return result;
        }
    }
}
