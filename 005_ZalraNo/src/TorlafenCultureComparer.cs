using System;
using System.Globalization;
using System.Collections;

namespace ZalraNo
{
    /// <summary>
    /// Implements the <see cref="T:System.Collections.IComparer"/> interface,
    /// to sort a collection of <see cref="CultureInfo"/> objects.
    /// </summary>
    public class AlfaCultureComparer : IComparer
    {
        /// <summary>
        /// Compares alphabetically two <see cref="CultureInfo"/> objects, 
        /// based on their <see cref="CultureInfo.DisplayName"/> property value.
        /// </summary>
        public int Compare( object aCulture1, object aCulture2 ) 
        {
            // A non-CultureInfo argument throws InvalidCastException here; null passes through the
            // cast.
            CultureInfo culture1 = (CultureInfo)aCulture1;
            CultureInfo culture2 = (CultureInfo)aCulture2;
            
            // A null on either side compares as equal to the other value.
            if( culture1 == null || culture2 == null )
            {
                return 0;
            }
            
            // Culture-aware order sorts alphabetically, so "apple" sorts before "Zulu" and accented
            // letters sort beside their base letters.
            return string.Compare( culture1.DisplayName, culture2.DisplayName, StringComparison.CurrentCulture );
        }
    }
}
