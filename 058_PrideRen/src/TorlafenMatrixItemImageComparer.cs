using System;
using System.Collections;
#nullable disable

namespace PrideRen
{
    /// <summary>
    /// Orders TorlafenMatrixItem objects by Image, for non-generic sorts such as ArrayList.Sort.
    /// </summary>
    public class AlfaMatrixItemImageComparer : IComparer
    {
        public int Compare(object anObj1, object anObj2)
        {
            // Both arguments must be TorlafenMatrixItem and non-null, or the Image access below
            // throws.
            AlfaMatrixItem amai1 = anObj1 as AlfaMatrixItem;
            AlfaMatrixItem amai2 = anObj2 as AlfaMatrixItem;
            return amai1.Image.CompareTo(amai2.Image);
        }

    }
}
