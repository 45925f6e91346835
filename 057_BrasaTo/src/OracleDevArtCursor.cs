using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using Devart.Data.Oracle;

namespace BrasaTo
{
    /// <summary>
    /// Cursor over a loaded DataTable for Oracle; edits are written back through a key-based UPDATE
    /// built from the columns marked as changed.
    /// </summary>
    public class OracleDevArtCursor : AlfaDbCursor
    {
        public OracleDevArtCursor(AlfaOraDevArtDatabase aDb)
            : base(aDb)
        {
        }

        /// <summary>
        /// Returns null, meaning nothing to send, when no row is Modified or no writable column
        /// carries the "changed" mark; throws when the table has no primary key.
        /// </summary>
        protected override IDbCommand CreateUpdateCommand()
        {
            bool anyModifiedRows = false;
            // A single Modified row is enough; added or deleted rows alone do not produce an
            // UPDATE from this method.
            for(int i =0; i < table.Rows.Count; i++)
            {
                if (table.Rows[i].RowState == DataRowState.Modified)
                {
                    anyModifiedRows = true;
                    break;
                }
            }
            
            if (!anyModifiedRows)
            {
                return null;
            }

            // Find primary key of data table
            DataColumn[] primaryKey = table.PrimaryKey;

            // No primary key defined?
            if (primaryKey.Length == 0)
            {
                throw new Exception(Tr.Translate("Cannot update records in the table where no primary key is defined."));
            }

            // Parameters are bound by name, so the order of SET and WHERE parameters in the text
            // need not match their order in the collection.
            IDbCommand cmd = db.CreateCommandObject("");
            // PassParametersByName property is true
            // It allows to pass SQL parameters to query in arbitrary order
            ((OracleCommand)cmd).PassParametersByName = true;

            // Create SQL query
            string query = "UPDATE " + tableName + " SET ";

            // This flag shows that we actually make an update of some fields changes.
            // If application did not made any changes but just loaded rows then we cannot generate "SET" statement as SQL query
            // because SQL server does not know what to do with empty update operation
            bool columnsChanged = false;

            // Iterate throw all columns of data table
            for (int iCol = 0; iCol < table.Columns.Count; iCol++)
            {
                DataColumn col = table.Columns[iCol];
                string colName = col.ColumnName;

                // Construct set statement like X1 = :pX1
                if (col.ReadOnly)
                {
                    // Read-only columns never go into SET, even if marked as changed.
                    continue;
                }

                // Only columns flagged with the "changed" extended property are updated; other
                // columns keep their database values.
                if (col.ExtendedProperties.ContainsKey("changed"))
                {
                    if (columnsChanged)
                    {
                        query += ",";
                    }
                    else
                    {
                        columnsChanged = true;
                    }

                    query += colName + " = ";

                    // Parameter names are the column name with a ":p" prefix, for example column
                    // QTY gives ":pQTY", and SourceColumn maps each row's value into it.
                    string paramName = ":p" + colName;

                    query += paramName;

                    OracleParameter np = new OracleParameter
                    {
                        ParameterName = paramName,
                        SourceColumn = colName,
                        IsNullable = true,
                        DbType = db.ToDbType(col.DataType)
                    };
                    cmd.Parameters.Add(np);
                }
            }

            // If no columns were changed then do not update them
            if (!columnsChanged)
                return null;

            // The WHERE clause ANDs every key column against its original value, for example keys
            // A and B give "WHERE A = :oA AND B = :oB".
            query += " WHERE ";

            // Create Where clause as AND of primary key columns
            for (int iCol = 0; iCol < primaryKey.Length; iCol++)
            {
                if (iCol > 0)
                    query += " AND ";

                string colName = primaryKey[iCol].ColumnName;

                query += colName + " = ";
                string originalParamName = ":o" + colName;
                query += originalParamName;
                
                // Create PK parameters only once (because PK may participate in integrity constraints in other tables)
                if (!cmd.Parameters.Contains(originalParamName))
                {
                    OracleParameter np = new OracleParameter
                    {
                        ParameterName = originalParamName,
                        SourceColumn = colName,
                        SourceVersion = DataRowVersion.Original,
                        DbType = db.ToDbType(primaryKey[iCol].DataType)
                    };
                    cmd.Parameters.Add(np);

                }
            }

            cmd.CommandText = query;

            return cmd;
        }

        /// <summary>
        /// Get 32-bit int value
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <returns>Integer value or int.MinValue if null</returns>
        public override int GetIntField(int iField, out bool isBlank)
        {
            // Only Decimal columns are readable; any other column type falls through to the
            // generic read error.
            try
            {
                isBlank = false;
                DataColumn col = table.Columns[iField];
                if (col.DataType == Type.GetType("System.Decimal"))
                {
                    object val = curRow[iField];
                    // A database null sets isBlank and returns int.MinValue; callers must check
                    // isBlank because a stored int.MinValue looks the same.
                    if (val == DBNull.Value)
                    {
                        isBlank = true;
                        return int.MinValue;
                    }
                    // Convert.ToInt32 rounds a fractional decimal and throws OverflowException for
                    // values outside the int range.
                    return Convert.ToInt32(val);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errReadMessage);
        }

        /// <summary>
        /// Get 64-bit long value
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <returns>Long value or long.MinValue if null</returns>
        public override long GetLongField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                DataColumn col = table.Columns[iField];
                if (col.DataType == Type.GetType("System.Decimal"))
                {
                    object val = curRow[iField];
                    if (val == DBNull.Value)
                    {
                        isBlank = true;
                        return long.MinValue;
                    }
                    // Out-of-range decimals throw OverflowException instead of being truncated.
                    return Convert.ToInt64(val);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errReadMessage);
        }

        /// <summary>
        /// Get float value
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <returns>Float value or float.MinValue if null</returns>
        public override float GetFloatField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                DataColumn col = table.Columns[iField];
                if (col.DataType == Type.GetType("System.Decimal"))
                {
                    object val = curRow[iField];
                    if (val == DBNull.Value)
                    {
                        isBlank = true;
                        return float.MinValue;
                    }
                    // Conversion to float can lose precision for decimals with more than about
                    // seven significant digits.
                    return Convert.ToSingle(val);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errReadMessage);
        }

        /// <summary>
        /// Get double value
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <returns>Double value or double.MinValue if null</returns>
        public override double GetDoubleField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                DataColumn col = table.Columns[iField];
                if (col.DataType == Type.GetType("System.Decimal"))
                {
                    object val = curRow[iField];
                    if (val == DBNull.Value)
                    {
                        isBlank = true;
                        return double.MinValue;
                    }
                    return Convert.ToDouble(val);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errReadMessage);
        }

        /// <summary>
        /// Get bool value
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <returns>Bool value or false if null</returns>
        public override bool GetBoolField(int iField, out bool isBlank)
        {
            try
            {
                isBlank = false;
                DataColumn col = table.Columns[iField];
                if (col.DataType == Type.GetType("System.Decimal"))
                {
                    object val = curRow[iField];
                    if (val == DBNull.Value)
                    {
                        isBlank = true;
                        return false;
                    }
                    // Any non-zero decimal reads as true, zero as false.
                    return Convert.ToBoolean(val);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errReadMessage);
        }

        // Setter methods

        /// <summary>
        /// Set 32-bit int field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New int value for field</param>
        public override void PutIntField(int iField, int val)
        {
            // All numeric and bool setters target Decimal columns, matching the getters that only
            // read Decimal.
            PutFieldValue(iField, val, Type.GetType("System.Decimal"));
        }

        /// <summary>
        /// Set 64-bit long field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New long value for field</param>
        public override void PutLongField(int iField, long val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Decimal"));
        }

        /// <summary>
        /// Set 32-bit float field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New float value for field</param>
        /// <param name="prec">Float precision</param>
        public override void PutFloatField(int iField, float val, int prec)
        {
            PutFieldValue(iField, val, Type.GetType("System.Decimal"));
        }

        /// <summary>
        /// Set 64-bit double field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New double value for field</param>
        public override void PutDoubleField(int iField, double val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Decimal"));
        }

        public override void PutBoolField(int iField, bool val)
        {
            PutFieldValue(iField, val, Type.GetType("System.Decimal"));
        }
    }
}
