using System;
using System.Collections;
#nullable disable

namespace PrideRen
{
    /// <summary>
    /// Orders TorlafenMatrixItem objects by Image, for non-generic sorts such as ArrayList.Sort.
    /// </summary>
    public class TorlafenMatrixItemImageComparer : IComparer
    {
        public int Compare(object anObj1, object anObj2)
        {
            // Both arguments must be TorlafenMatrixItem and non-null, or the Image access below
            // throws.
            TorlafenMatrixItem amai1 = anObj1 as TorlafenMatrixItem;
            TorlafenMatrixItem amai2 = anObj2 as TorlafenMatrixItem;
            return amai1.Image.CompareTo(amai2.Image);
        }

    }
}
