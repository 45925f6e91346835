/*
 * Holds AlfaSvgElement items in an ArrayList whose indexer casts on read, so other stored objects
 * throw.
 */
using System.Collections;

namespace QuanoLix
{
    public class AlfaSvgElementArray : ArrayList
    {
        internal AlfaSvgElementArray()
        {
        }

        public new AlfaSvgElement this[int index]
        {
            get { return (AlfaSvgElement)(base[index]); }
            set { base[index] = value; }
        }
    }
}
