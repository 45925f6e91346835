/*
 * Buffers rows for an Oracle table and writes them through the Devart provider. For insert-mode
 * writers, Open switches the table to NOLOGGING and Close restores LOGGING; both steps only log a
 * failure and carry on. The Put methods store values in currRow, taking numbers only for columns
 * whose field type is Decimal and storing booleans as 1 or 0. ApplyBulk builds one INSERT
 * statement with a named parameter per column. It fills each parameter with an array holding that
 * column's value from every buffered row, runs the statement once through ExecuteArray, and then
 * clears the buffer.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using QuanoLix;
using AlfaCore;
using Devart.Data.Oracle;

namespace BrasaTo
{
    /// <summary>
    /// Writer class
    /// 
    /// Note: on driver disposing we need to flush all unsaved inserted data
    /// </summary>
    public class OracleDevArtWriter : AlfaDbWriter
    {
        public OracleDevArtWriter(AlfaOraDevArtDatabase aDb, DbWriteOperation anOperation)
            : base(aDb, anOperation)
        {
        }

        /// <summary>
        /// With PassParametersByName, Oracle matches parameters to placeholders by name, so the
        /// order in which ApplyBulk adds them need not follow the statement text.
        /// </summary>
        protected override void PrepareCommandForWrite()
        {
            ((OracleCommand)cmd).PassParametersByName = true;
        }

        public override void Open(string aTableName)
        {
            base.Open(aTableName);
            // Only insert writers change the table's logging mode; writers for other operations
            // open with no ALTER TABLE.
            if (operation == DbWriteOperation.Insert)
            {
                // A failed ALTER is logged at debug level and does not stop Open, so writing goes
                // on under the table's current logging mode.
                try
                {
                    // This is an oracle direct insert method, it doesnt do any logging
                    string query = "ALTER TABLE " + aTableName + " NOLOGGING";
                    cmd = db.CreateCommandObject(query);
                    cmd.CommandText = query;
                    db.ExecuteNonQuery(cmd);
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
                finally
                {
                    // The shared cmd field is disposed here, so every later statement must create
                    // its own command object, as ApplyBulk does.
                    cmd.Dispose();
                }
            }

        }

        public override void Close()
        {
            // Mirrors Open and uses the tableName field instead of a parameter; the LOGGING
            // restore runs before base.Close.
            if (operation == DbWriteOperation.Insert)
            {
                try
                {
                    string query = "ALTER TABLE " + tableName + " LOGGING";
                    cmd = db.CreateCommandObject(query);
                    db.ExecuteNonQuery(cmd);
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            // Because the ALTER's exceptions are caught above, base.Close is reached even when
            // restoring LOGGING fails.
            base.Close();
        }

        /// <summary>
        /// Set 32-bit int field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New int value for field</param>
        public override void PutIntField(int iField, int val)
        {
            try
            {
                // Only Decimal columns accept an int; a column of any other type falls through to
                // the errMessage exception below.
                if (GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    currRow[iField] = val;
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
        }

        /// <summary>
        /// Set 64-bit long field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New long value for field</param>
        public override void PutLongField(int iField, long val)
        {
            try
            {
                // Same rule as PutIntField: the long is stored boxed as long, and ApplyBulk later
                // converts it through Convert.ToDecimal for Number columns.
                if (GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    currRow[iField] = val;
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
        }

        /// <summary>
        /// Set 32-bit float field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New float value for field</param>
        /// <param name="prec">Float precision</param>
        public override void PutFloatField(int iField, float val, int prec)
        {
            try
            {
                // The value stays a boxed float, which ApplyBulk's Number and Float branches both
                // handle directly.
                if (GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    currRow[iField] = val;
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
        }

        /// <summary>
        /// Set 64-bit double field at current row
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <param name="val">New double value for field</param>
        public override void PutDoubleField(int iField, double val)
        {
            try
            {
                // Stored as a boxed double; only Decimal columns accept it.
                if (GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    currRow[iField] = val;
                    return;
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
        }

        public override void PutBoolField(int iField, bool val)
        {
            // Unlike the numeric setters there is no type check; the bool becomes the int 1 or 0,
            // so a Number column later takes the int branch in ApplyBulk.
            if (val)
                currRow[iField] = 1;
            else
                currRow[iField] = 0;
        }

        protected override string GetInsertStatement()
        {
            bool firstCol = true;
            string query = operation == DbWriteOperation.Insert ? "INSERT /*+ APPEND */ INTO " + tableName + " (" : "INSERT INTO " + tableName + " (";
            
            string valQuery = " VALUES (";

            // Iterate throw all columns
            for (int iCol = 0; iCol < schemaTbl.ColCount; iCol++)
            {
                string colName = GetFieldName(iCol);

                // The flag keeps a comma from coming before the first column in both the column
                // list and the VALUES list.
                if (firstCol == true)
                {
                    query += colName;
                    valQuery += String.Format("{0}{1}",db.ParamPrefix,colName);
                    firstCol = false;
                }
                else
                {
                    query += ", " + colName;
                    valQuery += String.Format(", {0}{1}", db.ParamPrefix, colName);
                }
            }
            query += ")";
            valQuery += ")";

            query += valQuery;
            return query;
        }

        public override int ApplyBulk()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Forcing Insert makes GetInsertStatement add the APPEND hint, and it makes Close
            // restore LOGGING later.
            operation = DbWriteOperation.Insert;
            int rowCount = rows.Count;
            // An empty buffer returns 0 before any command is created, so the finally block below
            // is never reached.
            if (rowCount == 0)
            {
                return 0;
            }
            
            string query = GetInsertStatement();
            if (String.IsNullOrEmpty(query))
                return 0;

            cmd = db.CreateCommandObject(query);
            
            try
            {
                cmd.Parameters.Clear();
                PrepareCommandForWrite();
                // Iterate throw all columns
                for (int iCol = 0; iCol < schemaTbl.ColCount; iCol++)
                {
                    string colName = GetFieldName(iCol);
                    OracleDbType providerType = (OracleDbType)GetProviderType(iCol);
                    // The name matches the placeholder that GetInsertStatement built for the same
                    // column, so by-name binding pairs them.
                    OracleParameter col = new OracleParameter($"{db.ParamPrefix}{colName}", providerType);
                    col.Direction = ParameterDirection.Input;
                    // A size is set only when it is positive; otherwise the parameter keeps the
                    // provider's default.
                    int size = GetFieldSize(iCol);
                    if (size > 0)
                        col.Size = size;
                    col.SourceColumn = colName;
                    cmd.Parameters.Add(col);

                    // Each branch builds an array of rowCount elements, one per buffered row in
                    // buffer order; elements left null insert SQL NULL.
                    switch (providerType)
                    {
                        case OracleDbType.Blob:
                        case OracleDbType.Clob:
                        case OracleDbType.NClob:
                            {
                                // LOB columns are bound as string arrays, so each non-null
                                // buffered value must be a string or the cast throws.
                                string[] param2 = new string[rowCount];
                                for (int iRow = 0; iRow < rows.Count; iRow++)
                                {
                                    ArrayList row = (ArrayList)rows[iRow];
                                    if (row[iCol] != DBNull.Value)
                                        param2[iRow] = (string)row[iCol];
                                    else
                                        param2[iRow] = null;
                                }
                                col.Value = param2;
                                break;
                            }
                        // For buffered values 5 (int), 2.5 (double) and DBNull, the array becomes
                        // OracleNumber(5), OracleNumber(2.5), null.
                        case OracleDbType.Number:
                            {
                                OracleNumber[] param2 = new OracleNumber[rowCount];
                                for (int iRow = 0; iRow < rows.Count; iRow++)
                                {
                                    ArrayList row = (ArrayList)rows[iRow];
                                    if (row[iCol] != DBNull.Value)
                                    {
                                        // Values of any other type stay null in the
                                        // array and are inserted as null.
                                        if (row[iCol] is int)
                                            param2[iRow] = new OracleNumber((int)row[iCol]);
                                        else if (row[iCol] is double)
                                            param2[iRow] = new OracleNumber((double)row[iCol]);
                                        else if (row[iCol] is float)
                                            param2[iRow] = new OracleNumber((float)row[iCol]);
                                        else if (row[iCol] is long || row[iCol] is decimal)
                                            param2[iRow] = new OracleNumber(Convert.ToDecimal(row[iCol]));
                                    }
                                }
                                col.Value = param2;
                                break;
                            }
                        case OracleDbType.Float:
                            {
                                OracleNumber[] param2 = new OracleNumber[rowCount];
                                for (int iRow = 0; iRow < rows.Count; iRow++)
                                {
                                    ArrayList row = (ArrayList)rows[iRow];
                                    // Float columns accept any buffered numeric value; a float
                                    // is taken as is, any other is converted to double.
                                    if (row[iCol] != DBNull.Value)
                                        param2[iRow] = row[iCol] is float ? new OracleNumber((float)row[iCol])
                                            : new OracleNumber(Convert.ToDouble(row[iCol]));
                                }
                                col.Value = param2;
                                break;
                            }
                        // A non-null buffered value must be a DateTime, or the unboxing cast
                        // throws.
                        case OracleDbType.TimeStamp:
                            {
                                OracleTimeStamp[] param2 = new OracleTimeStamp[rowCount];
                                for (int iRow = 0; iRow < rows.Count; iRow++)
                                {
                                    ArrayList row = (ArrayList)rows[iRow];
                                    if (row[iCol] != DBNull.Value)
                                        param2[iRow] = new OracleTimeStamp((DateTime)row[iCol]);
                                }
                                col.Value = param2;
                                break;
                            }
                        // A non-null buffered value must be a byte array, or the cast throws.
                        case OracleDbType.Raw:
                            {
                                byte[][] param2 = new byte[rowCount][];
                                for (int iRow = 0; iRow < rows.Count; iRow++)
                                {
                                    ArrayList row = (ArrayList)rows[iRow];
                                    if (row[iCol] != DBNull.Value)
                                        param2[iRow] = (byte[])row[iCol];
                                    else
                                        param2[iRow] = null;
                                }
                                col.Value = param2;
                                break;
                            }
                        // Any other provider type aborts the whole batch before execution; the
                        // finally block still disposes the command.
                        default:
                            throw new Exception(string.Format(Tr.Translate("DevArtDriver:BulkInsert - The variable type {0} is unknown."), providerType));
                    }
                }
                LogHelper.WriteInfo(LogSubjects.Database, "Executing SQL : " + cmd.CommandText);
                LogHelper.WriteInfo(LogSubjects.Database, $"Execution prepared in : {stopwatch.ElapsedMilliseconds} milliseconds");
                // The stopwatch is reset here so that the next timing counts only the ExecuteArray
                // call and not the parameter building.
                stopwatch.Stop();
                stopwatch.Reset();
                stopwatch.Start();
                // This execution method is very fast
                int recordsAffected = db.ExecuteArray(cmd, rowCount);
                // ExecuteArray sends all rowCount rows in one call; its result is the affected-row
                // count returned to the caller.
                LogHelper.WriteInfo(LogSubjects.Database, $"Execution run in : {stopwatch.ElapsedMilliseconds} milliseconds");
                stopwatch.Stop();
                // The buffer is cleared only after a successful execution; if ExecuteArray throws,
                // the rows stay buffered.
                base.Clear();
                return recordsAffected;
            }
            finally
            {
                // The command is disposed whether execution succeeds or throws.
                cmd.Dispose();
            }
        }
    }
}
