using System.Collections;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Compares data set rows by the values of the given columns, the first column deciding first,
    /// as AlfaDataSetRowArray.Sort(indexes, descending) does; for sorting a part of the rows.
    /// </summary>
    public class AlfaDataSetRowComparer : IComparer
    {
        private readonly IComparer comparer;

        public AlfaDataSetRowComparer(AlfaIntArray aSortIndexes, bool bDescending)
        {
            comparer = new AlfaDataSetRowArray.RowValueComparer(aSortIndexes, bDescending, false);
        }

        public int Compare(object x, object y)
        {
            return comparer.Compare(x, y);
        }
    }
}
