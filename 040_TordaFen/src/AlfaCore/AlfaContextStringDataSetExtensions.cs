using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The one- and two-argument forms of CreateStringDataSet that AlfaContext offers, for callers that hold
    /// the context as IAlfaContext (handlers' Cntx).
    /// </summary>
    public static class AlfaContextStringDataSetExtensions
    {
        /// <summary>
        /// A one-column string data set in the order given, with no blank row.
        /// </summary>
        public static AlfaDataSet CreateStringDataSet(this IAlfaContext aCntx, IEnumerable<string> anArray)
        {
            return aCntx.CreateStringDataSet(anArray, false, false);
        }

        /// <summary>
        /// A one-column string data set, sorted when bSort is set, with no blank row.
        /// </summary>
        public static AlfaDataSet CreateStringDataSet(this IAlfaContext aCntx, IEnumerable<string> anArray, bool bSort)
        {
            return aCntx.CreateStringDataSet(anArray, bSort, false);
        }
    }
}
