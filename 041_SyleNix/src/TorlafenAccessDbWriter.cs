/*
 * Writes rows for an Access database the way the OLE DB writer does, but accepts long values only
 * for columns whose field type is Int32.
 */
using System;

using QuanoLix;
using AlfaCore;

namespace SyleNix
{
    /// <summary>
    /// Summary description for TorlafenAccessDbWriter.
    /// </summary>
    public class AlfaAccessDbWriter : AlfaOleDbWriter
    {

        public AlfaAccessDbWriter(AlfaAccessDatabase aDb, DbWriteOperation anOperation)
            : base(aDb, anOperation)
        {
        }

        /// <summary>
        /// Stores the Int64 into the current row only when the column is Int32. Any other type
        /// throws the errMessage exception, and a bad index rethrows the IndexOutOfRangeException.
        /// </summary>
        public override void PutLongField(int iField, Int64 val)
        {
            try
            {
                if (GetFieldType(iField) == Type.GetType("System.Int32"))
                {
                    currRow[iField] = val;
                    return;
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                throw ex;
            }
            throw new Exception(errMessage);
        }
    }
}
