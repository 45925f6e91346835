using System.Collections.Generic;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// The property-bound elements of a diagram user item, in the order they are filled.
    /// </summary>
    public class UserItemPropDefArray : List<UserItemPropDef>
    {
        public UserItemPropDefArray()
        {
        }

        public UserItemPropDefArray(int capacity)
            : base(capacity)
        {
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
    }
}
