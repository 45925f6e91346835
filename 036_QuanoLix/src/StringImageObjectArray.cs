/*
 * Typed list of StringImageObject entries with linear lookups and a set difference. IndexOf relies
 * on StringImageObject.Equals, so it matches by wrapped object or by image text for strings, while
 * IndexOfStringObject compares wrapped objects directly.
 */
using System;

namespace QuanoLix
{
	public class StringImageObjectArray : AlfaObjectArray 
	{
        public StringImageObjectArray()
        {
        }

        public StringImageObjectArray(int capacity)
            :base(capacity)
        {            
        }

        public new StringImageObject this[int index]
        {
            get
            {
                return (StringImageObject)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// A string argument matches an item whose Image equals it, and a StringImageObject
        /// argument matches when the wrapped objects are equal; the first match wins.
        /// </summary>
        public int IndexOf(object obj)
        {
            int count = this.Count;
            for (int i = 0; i < count; i++ )
            {
                if (this[i].Equals(obj))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Keeps this list's order; with this = {a, b, c} and array = {b}, the result is {a, c}.
        /// </summary>
        public StringImageObjectArray Difference(StringImageObjectArray array)
        {
            int count = this.Count;
            StringImageObjectArray ret = new StringImageObjectArray(count);
            for (int i = 0; i < count; i++)
            {
                if (array.IndexOf(this[i]) == -1)
                    ret.Add(this[i]);
            }
            return ret;
        }

        public int IndexOfStringObject(object anObject)
        {
            int count = this.Count;
            for (int i = 0; i < count; i++ )
            {
                if (this[i].Object.Equals(anObject))
                    return i;
            }

            return -1;
        }
	}
}
