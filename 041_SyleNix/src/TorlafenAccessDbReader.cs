/*
 * Opens a whole Access table, optionally in audit order, as a sequential-access data reader and
 * returns long fields from 32-bit integer columns. Each Open variant runs the empty
 * read-transaction step, builds the SELECT, executes it through the database and then loads the
 * table schema.
 */
using System;
using System.Data;

using QuanoLix;
using AlfaCore;

namespace SyleNix
{
    /// <summary>
    /// Summary description for TorlafenAccessDbReader.
    /// </summary>
    public class AlfaAccessDbReader : AlfaDbReader
    {

        public AlfaAccessDbReader(AlfaAccessDatabase aDb)
            : base((AlfaDatabase)aDb)
        {
        }

        /// <summary>
        /// With SequentialAccess, columns have to be read in increasing ordinal order.
        /// </summary>
        public override void Open(String aTableName)
        {
            StartReadTransaction();
            String sql = "SELECT * FROM " + aTableName;
            cmd = db.CreateCommandObject(sql);
            reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
            ReadTableSchema();
        }

        public override void OpenAuditOrderBy(String aTableName)
        {
            StartReadTransaction();
            // Rows are grouped by REFSTR, with the latest AUDIT_TIME1 and then AUDIT_TIME2 first
            // within each group.
            String sql = "SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC ";
            cmd = db.CreateCommandObject(sql);
            reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
            ReadTableSchema();
        }

        /// <summary>
        /// No read transaction is started for this engine.
        /// </summary>
        protected override void StartReadTransaction()
        {
        }

        /// <summary>
        /// Null is checked before the type, so a null in any column reports blank with
        /// Int64.MinValue; a non-null value in a column that is not Int32 ends in the errMessage
        /// exception.
        /// </summary>
        public override Int64 GetLongField(int iField, out bool isBlank)
        {
            try
            {
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    return Int64.MinValue;
                }
                else
                {
                    isBlank = false;
                    if (reader.GetFieldType(iField) == Type.GetType("System.Int32"))
                    {
                        return reader.GetInt32(iField);
                    }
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
