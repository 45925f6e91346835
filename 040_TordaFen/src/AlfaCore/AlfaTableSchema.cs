/*
 * Reads column metadata from a schema DataTable in which each row describes one column, so the
 * index i picks a row and ColCount is the row count. Only NumericScale guards against a missing
 * column or a bad cell; the other accessors cast cells directly and throw on those.
 */
using System;
using System.Data;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaTableSchema
    {
        protected DataTable table;
        public AlfaTableSchema(DataTable aTable)
            : base()
        {
            table = aTable;
        }

        public DataTable DataTable { get { return table; } }

        public virtual string ColumnName(int i)
        {
            return table.Rows[i]["ColumnName"].ToString();
        }

        public virtual int ColumnSize(int i)
        {
            return (int)table.Rows[i]["ColumnSize"];
        }

        public virtual bool AllowDBNull(int i)
        {
            return (bool)table.Rows[i]["AllowDBNull"];
        }

        public virtual int ProviderType(int i)
        {
            return (int)table.Rows[i]["ProviderType"];
        }

        public virtual Type SystemType(int i)
        {
            return (Type)table.Rows[i]["DataType"];
        }

        /// <summary>
        /// Returns 0 when the table has no NumericScale column or when the cell cannot be unboxed
        /// as a short, as with DBNull. That failure is only logged at debug level.
        /// </summary>
        public virtual int NumericScale(int i)
        {
            if (table.Columns.IndexOf("NumericScale") != -1)
            {
                try
                {
                    return (short)table.Rows[i]["NumericScale"];
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
            return 0;
        }

        /// <summary>
        /// A null table counts as zero columns.
        /// </summary>
        public virtual int ColCount
        {
            get
            {
                if (table == null)
                    return 0;
                else
                    return table.Rows.Count;
            }
        }

    }
}
