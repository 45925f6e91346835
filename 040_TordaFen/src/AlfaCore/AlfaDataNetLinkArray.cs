/*
 * Typed wrapper over AlfaObjectArray for data net links: reads and writes go through the ArrayList
 * view and cast to AlfaDataNetLink.
 */
using QuanoLix;
using System.Collections;

namespace AlfaCore
{
    /// <summary>
    /// An array of data links.
    /// </summary>
    public class AlfaDataNetLinkArray : AlfaObjectArray
    {
        public AlfaDataNetLinkArray() { }

        public AlfaDataNetLinkArray(int aSize) : base(aSize) { }

        public new AlfaDataNetLink this[int index]
        {
            get { return (AlfaDataNetLink)(this as ArrayList)[index]; }
            set { (this as ArrayList)[index] = value; }
        }

        public int Add(AlfaDataNetLink aLink)
        {
            return (this as ArrayList).Add(aLink);
        }

        /// <summary>
        /// Returns the index of the last link added: appending three links to an empty array
        /// returns 2, and an empty input returns 0.
        /// </summary>
        public int Add(AlfaDataNetLinkArray anArray)
        {
            int i = 0;
            for (int j = 0; j < anArray.Count; j++)
            {
                i = Add(anArray[j]);
            }
            return i;
        }
    }
}
