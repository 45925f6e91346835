/*
 * Reads and writes long values for an Access database cursor through 32-bit integer columns,
 * matching the Long-to-Int32 mapping of the database class.
 */
using System;
using System.Data;

using QuanoLix;
using AlfaCore;

namespace SyleNix
{
    /// <summary>
    /// Summary description for TorlafenAccessDbCursor.
    /// </summary>
    public class AlfaAccessDbCursor : AlfaDbCursor
    {

        public AlfaAccessDbCursor(AlfaAccessDatabase aDb)
            : base((AlfaDatabase)aDb)
        {
        }

        /// <summary>
        /// Only Int32 columns are accepted. DBNull sets isBlank and returns Int64.MinValue as the
        /// blank marker, any other column type falls through to the errReadMessage exception, and a
        /// bad index is rethrown as a plain Exception with the same message.
        /// </summary>
        public override Int64 GetLongField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                DataColumn col = table.Columns[iField];
                if (col.DataType == Type.GetType("System.Int32"))
                {
                    Object val = curRow[iField];
                    if (Object.ReferenceEquals(val, System.DBNull.Value))
                    {
                        isBlank = true;
                        return Int64.MinValue;
                    }
                    else return Convert.ToInt64(val);
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new Exception(ex.Message);
            }
            throw new Exception(errReadMessage);
        }

        /// <summary>
        /// Stores the value with Int32 as the target column type.
        /// </summary>
        public override void PutLongField(int iField, Int64 val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Int32"));
        }


    }

}
