using QuanoLix;
using AlfaCore;
using System;
using System.Data;
using System.Data.Common;

namespace AlfaODBCDriver
{
    /// <summary>
    /// Class for manipulating data from AlfaODBC Database.
    /// </summary>
    public class AlfaODBCReader : AlfaDbReader
    {
        //constructor
        public AlfaODBCReader(AlfaDatabase aDb) : base(aDb)
        {

        }

        //constructor
        protected AlfaODBCReader()
        {

        }

        /// <summary>
        /// Reads every column of the table. The table name is concatenated into the SQL as given.
        /// </summary>
        public override void Open(string aTableName)
        {
            // Start transaction first.
            StartReadTransaction();

            string sql = "SELECT * FROM " + aTableName;
            cmd = db.CreateCommandObject(sql);

            // With SequentialAccess, columns must be read in increasing index order.
            reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

            base.ReadTableSchema();
        }
        public override void OpenAuditOrderBy(string aTableName)
        {
            // Start transaction first.
            StartReadTransaction();
            // Rows are grouped by REFSTR, with the newest audit times first within each group.
            string sql = "SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC " ;

            cmd = db.CreateCommandObject(sql);

            reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

            base.ReadTableSchema();
        }


        protected override void StartReadTransaction()
        {
            // nop   
        }

        public override long GetLongField(int iField, out bool isBlank)
        {
            try
            {
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    // long.MinValue is returned as the value for NULL; callers must check isBlank
                    // instead.
                    return long.MinValue;
                }

                isBlank = false;
                // Only integer columns are converted; any other field type falls through to the
                // error below.
                Type fieldType = reader.GetFieldType(iField);
                if (fieldType == Type.GetType("System.Int32"))
                {
                    return reader.GetInt32(iField);
                }
                if (fieldType == typeof(Int64) || fieldType == typeof(Int16) || fieldType == typeof(Byte)
                    || fieldType == typeof(SByte) || fieldType == typeof(UInt16) || fieldType == typeof(UInt32)
                    || fieldType == typeof(UInt64))
                {
                    return Convert.ToInt64(reader.GetValue(iField));
                }
            }
            // Check for index error
            catch (IndexOutOfRangeException e)
            {
                throw e;
            }

            // This is reached for every non-null column that is not an integer type.
            throw new Exception(errMessage);
        }
    }
}
