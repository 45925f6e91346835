using System;
using System.Data;
using System.Text;
using QuanoLix;
using AlfaCore;
using Devart.Data.Oracle;

namespace BrasaTo
{
    /// <summary>
    /// Forward-only reader that runs table selects, free SELECT text or stored procedures, with its
    /// own connection built from the database's last connection string.
    /// </summary>
    public class OracleDevArtReader : AlfaDbReader
    {
        public OracleDevArtReader(AlfaOraDevArtDatabase aDb)
            : base(aDb)
        {
            db = aDb;
            conn = new OracleConnection(db.LastConnectionString);
        }

        /// <summary>
        /// Open reader cursor
        /// </summary>
        /// <param name="aTableName"></param>
        public override void Open(string aTableName)
        {
            // Empty for this driver, so no read transaction is started.
            StartReadTransaction();
            // Create SQL query with cursor
            string query = "SELECT * FROM " + aTableName + " ";
            cmd = db.CreateCommandObject(query);

            LogHelper.WriteInfo(LogSubjects.Database, "DevArtReader Open Executing SQL : " + cmd.CommandText);
            // Sequential access is faster and it is good for big selects and reading blob data
            reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
            ReadTableSchema();
        }

        /// <summary>
        /// Close cursor
        /// </summary>
        public override void Close()
        {
            LogHelper.WriteInfo(LogSubjects.Database, "Reader.Close()");
            StringBuilder stc = new StringBuilder();
            try
            {
                // Close can run from another thread while a read is pending, so cancel, close and
                // dispose are done under the lock in that order; cancelling first unblocks a fetch
                // before the reader closes.
                lock (LockObject)
                {
                    if (cmd != null)
                        cmd.Cancel();

                    if (reader != null)
                        reader.Close();

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        stc.AppendLine("Reader connection close");
                        conn.Close();
                    }
                }                
            }
            catch (Exception e)
            {
                // Errors during close are only logged, so Close never throws to the caller.
                LogHelper.WriteDebug(LogSubjects.Database, "DbReader.Close internal exception: " + e.Message, e);
            }
            finally
            {
                string loginfo = stc.ToString();
                if (!string.IsNullOrWhiteSpace(loginfo))
                {
                    LogHelper.WriteInfo(LogSubjects.Database, stc.ToString());
                }
            }
        }

        /// <summary>
        /// Open reader cursor using ORDER BY statement
        /// </summary>
        /// <param name="aTableName"></param>
        public override void OpenAuditOrderBy(string aTableName)
        {
            StartReadTransaction();
            // Create SQL query with cursor
            string query = "SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC ";
            cmd = db.CreateCommandObject(query);

            LogHelper.WriteInfo(LogSubjects.Database, "OpenAuditOrderBy Executing SQL : " + cmd.CommandText);
            // Sequential access is faster and it is good for big selects and reading blob data
            reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
            ReadTableSchema();
        }

        protected override void StartReadTransaction()
        {
        }

        /// <summary>
        /// Execute any specified SELECT query 
        /// </summary>
        /// <param name="aSelectSql">Any SELECT SQL query</param>
        public override void Execute(string aSelectSql)
        {
            aSelectSql = db.GetDriverSpecificSql(aSelectSql);
            cmd = db.CreateCommandObject(aSelectSql);
            LogHelper.WriteInfo(LogSubjects.Database, "Execute Executing SQL : " + cmd.CommandText);
            
            ((OracleCommand)cmd).FetchSize = 0;

            //we need to cancel the pending request if the view is closed
            using (DbCommandCancellationSource reg = new DbCommandCancellationSource(cmd, db))
            {           
                reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
                schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
            }
        }

        /// <summary>
        /// Execute any specified SELECT query with SQL row limit
        /// </summary>
        /// <param name="selectSql">Any SELECT SQL query</param>
        /// <param name="resMaxCount">Query row limit</param>
        public override void ExecuteWithLimit(string selectSql, int resMaxCount)
        {
            selectSql = db.GetDriverSpecificSql(selectSql);
            string query = db.GetSqlWithLimit(selectSql, resMaxCount);

            cmd = db.CreateCommandObject(query);
            LogHelper.WriteInfo(LogSubjects.Database, "ExecuteWithLimit Executing SQL : " + cmd.CommandText);
            ((OracleCommand)cmd).FetchSize = 0;

            //we need to cancel the pending request if the view is closed
            using(DbCommandCancellationSource reg = new DbCommandCancellationSource(cmd, db))
            {
                reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
                schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
            }
        }

        /// <summary>
        /// Execute any specified SELECT stored procedure with parameters
        /// </summary>
        /// <param name="aStoredProcedure">SELECT stored procedure name</param>
        /// <param name="aParams">SQL stored procedure parameters</param>
        public override void ExecuteSelectStoredProcedure(string aStoredProcedure, NativeSqlParamArray aParams)
        {
            cmd = db.CreateCommandObject(aStoredProcedure);
            cmd.CommandType = CommandType.StoredProcedure;
            
            for (int i = 0; i < aParams.Count; i++)
            {
                OracleParameter p = (OracleParameter)db.CreateParameterObject();
                // "@" is stripped so names written in another dialect's style match Oracle
                // parameter names.
                p.ParameterName = aParams[i].Name.Replace("@", "");

                // check if cursor is defined
                if (p.ParameterName.StartsWith("CURSOR_", StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    p.Direction = ParameterDirection.Output;
                    p.OracleDbType = OracleDbType.Cursor;
                }
                else
                {

                    p.Direction = ParameterDirection.Input;
                    p.DbType = DbType.String;
                    // Other parameters are sent as strings; an empty or null value is sent as
                    // database null.
                    if (String.IsNullOrEmpty(aParams[i].Value))
                        p.Value = DBNull.Value;
                    else
                        p.Value = aParams[i].Value;

                }
                cmd.Parameters.Add(p);
            }

            //we need to cancel the pending request if the view is closed
            using (DbCommandCancellationSource reg = new DbCommandCancellationSource(cmd, db))
            {

                reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

                DataTable schema = reader.GetSchemaTable();
                // A procedure without an output cursor returns no result set, so the schema is
                // null.
                if (schema == null)
                    throw new Exception(string.Format(Tr.Translate("Error in stored procedure: {0}. Stored procedure does not return data set."), aStoredProcedure));


                schemaTbl = new AlfaTableSchema(schema);
            }
        }

        /// <summary>
        /// Get 32-bit int value
        /// </summary>
        /// <param name="iField">Field number in the table</param>
        /// <returns>Integer value or int.MinValue if null</returns>
        public override int GetIntField(int iField, out bool isBlank)
        {
            try
            {
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    return int.MinValue;
                }
                isBlank = false;
                // Only Decimal fields are accepted; a non-null value of any other type raises the
                // generic read error.
                if (reader.GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    return Convert.ToInt32(reader.GetDecimal(iField));
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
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
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    return long.MinValue;
                }
                isBlank = false;
                if (reader.GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    return Convert.ToInt64(reader.GetDecimal(iField));
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
        }

        public override float GetSingleField(int iField, out bool isBlank)
        {
            return this.GetFloatField(iField, out isBlank);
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
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    return float.MinValue;
                }
                isBlank = false;
                if (reader.GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    return Convert.ToSingle(reader.GetDecimal(iField));
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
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
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    return double.MinValue;
                }
                isBlank = false;
                if (reader.GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    return Convert.ToDouble(reader.GetDecimal(iField));
                }
                // Double is accepted here besides Decimal, unlike the other numeric getters.
                if (reader.GetFieldType(iField) == Type.GetType("System.Double"))
                {
                    return reader.GetDouble(iField);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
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
                if (reader.IsDBNull(iField))
                {
                    isBlank = true;
                    return false;
                }
                isBlank = false;
                if (reader.GetFieldType(iField) == Type.GetType("System.Decimal"))
                {
                    // Non-zero reads as true.
                    return Convert.ToBoolean(reader.GetDecimal(iField));
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw e;
            }
            throw new Exception(errMessage);
        }

    }
}
