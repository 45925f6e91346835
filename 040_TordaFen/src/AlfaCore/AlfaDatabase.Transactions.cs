/*
 * Part of the abstract AlfaDatabase class: it builds and runs schema statements, keeps the
 * per-class instance counters, and drives the transaction held in the shared trans field. Table,
 * index and counter methods assemble SQL text, get column types from GetColumnTypeSqlName, and
 * send each statement through ExecuteSql. ExecuteSql rewrites the text for the driver, runs it,
 * disposes the command and turns errors into database errors. Many virtual members only throw or
 * return a default until a driver subclass overrides them. StartTransaction runs
 * PrepareTransaction before opening trans, and EndTransaction commits or rolls back and then
 * always disposes and clears trans; both record failures in lastException.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Threading;
using System.Resources;
using System.Text;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using QuanoLix;
using AlfaCore.DB;
using AlfaCore.DataWorkbench;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaDatabase.
	/// ALFA_INSTID
	/// SYSTEM_INSTID
	/// SYSTEM_CLASSID
	/// SYSTEM_STATE
	/// </summary>
	public abstract partial class AlfaDatabase : IAlfaDatabaseQueryService, IDisposable
	{
        #region DWB ADIF

        /// <summary>
        /// Creates the three-column reference table with two secondary indexes, all columns
        /// non-null (the third GetColumnTypeSqlName argument is nullability, as the AlfaDbColumn
        /// overload shows). REFSTR's width is FRAGMENTATION_THRESHOLD and A_KEY's is 1024. The
        /// table and each index go out as separate ExecuteSql calls, and the table must exist
        /// first. If the table already exists, the first call throws and neither index is
        /// attempted.
        /// </summary>
        public void CreateDWBMainRefsTable()
        {
            var sql = "CREATE TABLE " + DataWorkbenchDef.MAIN_TABLE_REFS + "(\r\n";
            sql += "REFSTR " + GetColumnTypeSqlName(AlfaDbColumnType.String, FRAGMENTATION_THRESHOLD, false) + ", \r\n";
            sql += "A_KEY " + GetColumnTypeSqlName(AlfaDbColumnType.String, 1024, false) + ", \r\n";
            sql += "CREATED_DATE " + GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, false) + " \r\n";
            sql += ")";

            ExecuteSql(sql);

            // Index names are the table name plus a suffix: a table named X gets X_K1 on REFSTR
            // here and X_K2 on A_KEY below.
            sql = $"CREATE INDEX {DataWorkbenchDef.MAIN_TABLE_REFS}_K1 ON {DataWorkbenchDef.MAIN_TABLE_REFS} (REFSTR)";
            ExecuteSql(sql);

            sql = $"CREATE INDEX {DataWorkbenchDef.MAIN_TABLE_REFS}_K2 ON {DataWorkbenchDef.MAIN_TABLE_REFS} (A_KEY)";
            ExecuteSql(sql);
        }
        #endregion DWB ADIF
        /// <summary>
        /// Creates the import-job table keyed on A_UID through a constraint named after the table
        /// with "_PK" appended. A_COMMENT, FILECONTENT, MESSAGE and RUNTIME are nullable and every
        /// other column is required. Timestamp, Text and Blob columns are requested with size 0.
        /// The table must be created before its index, and an existing table makes the first
        /// ExecuteSql throw.
        /// </summary>
        public void CreateADIFImportJobTable()
        {
            String PK = ADIF_StandardImportManager.ImportJobTable + "_PK";
            var sql = "CREATE TABLE " + ADIF_StandardImportManager.ImportJobTable + "(\r\n";
            sql += "A_UID " + GetColumnTypeSqlName(AlfaDbColumnType.String, 64, false) + ", \r\n";
            sql += "USERNAME " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 128, false) + ", \r\n";
            sql += "UPLOADTIME " + GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, false) + ", \r\n";
            sql += "FILENAME " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 512, false) + ", \r\n";
            sql += "A_COMMENT " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 1902, true) + ", \r\n";
            sql += "WATERSIGN " + GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, false) + ", \r\n";
            sql += "FILECONTENT " + GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true) + ", \r\n"; ;
            sql += "JOBSTATUS " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 64, false) + ", \r\n";
            sql += "MESSAGE " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 1902, true) + ", \r\n";
            sql += "RUNTIME " + GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ", \r\n";
            // The key constraint is the last item inside the parentheses, so the column lines
            // before it end with commas and it does not.
            sql += "CONSTRAINT " + PK + " PRIMARY KEY(A_UID)";
            sql += ")";
            ExecuteSql(sql);
            // A composite index with USERNAME first and UPLOADTIME second, so lookups by user, or
            // by user and time, can use it.
            sql = $"CREATE INDEX {ADIF_StandardImportManager.ImportJobTable}_K1 ON {ADIF_StandardImportManager.ImportJobTable} (USERNAME,UPLOADTIME)";
            ExecuteSql(sql);
        }

        //For Driver-specific SP_ReserveInstanceID calls
        public virtual int RunSP_ReserveInstanceID(int aClassId, int aCount)
        {
            // The base class cannot reserve IDs, so ReserveInstanceId fails with
            // NotSupportedException unless the object it calls overrides this method.
            throw new NotSupportedException();
        }

        //For cross-database SP_ReserveInstanceID calls
        public int ReserveInstanceId(int aClassId, int aCount)
        {
            // When CreateSystemConnection has set _systemDB, the reservation runs on that separate
            // server-level object. Otherwise it runs on this object. After CloseSystemConnection
            // the field is null again, so calls fall back to this object.
            if (_systemDB != null)
                return _systemDB.RunSP_ReserveInstanceID(aClassId, aCount);

            return RunSP_ReserveInstanceID(aClassId, aCount);
        }

		public virtual string UniqueConnectionIdentifierInDatabase
		{
			get
			{
				// Returns the id field unless a driver overrides the property.
				return this.id;
			}
		}

		public bool AtLeastOneTransactionPrepared{ get; set;}
        #region System Database

        /// <summary>
        ///  Create the Connection to the Server Instance, NOT the Database per se.
        /// </summary>
        public void CreateSystemConnection(int? connTimeout, String connName)
        {
            // Builds a second database object with the same driver, subtype and access settings as
            // this alias and stores it in _systemDB. Any earlier object in that field is replaced.
            // ReserveInstanceId uses this object from then on.
            _systemDB = CreateDatabaseObject(this.Alias.DatabaseDriver, this.Alias.DatabaseDriverSubtype, this.Alias.DatabaseAccess, connTimeout, connName);
            _systemDB.Alias = Alias;
            // The connection opens only after Alias has been copied across, so the new object uses
            // the same alias settings as this one.
            _systemDB.OpenBriritorConnection(false);
        }

        public void CloseSystemConnection()
        {
            // Closing is skipped when no system object exists, and the field is cleared either
            // way, so calling this twice or before CreateSystemConnection does nothing harmful.
            if (_systemDB != null)
                _systemDB.Close();
            _systemDB = null;
        }

        public virtual void CreateSP_CheckComputationRules()
        {
            // Each CreateSP_/RunSP_ pair below works the same way: the base throws
            // NotImplementedException naming the driver type and subtype. A driver that supports
            // the feature overrides both the create and the run method.
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support CheckComputationRules");
        }
        public virtual void RunSP_CheckComputationRules(string tableName)
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support CheckComputationRules");
        }

        public virtual void CreateType_TempTableRefs()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support Type_TempTableRefs");
        }

        public virtual void CreateSP_ReadPendingEmails()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadPendingEmails");
        }
        public virtual AlfaDataSet RunSP_ReadPendingEmails(string execServer, string internalServerId, int maxNumEmails)
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadPendingEmails");
        }

        public virtual void CreateSP_ReadVisibleResponseEvents()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadVisibleResponseEvents");
        }
        public virtual AlfaDataSet RunSP_ReadVisibleResponseEvents(AlfaReference aCurrentUser)
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadVisibleResponseEvents");
        }

        public virtual void CreateSP_ReadPendingEvents()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadPendingEvents");
        }
        public virtual AlfaReference RunSP_ReadPendingEvents(string execServer)
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadPendingEvents");
        }

        public virtual void CreateSP_ReadFailedEvents()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadFailedEvents");
        }
        public virtual AlfaReference RunSP_ReadFailedEvents(string checkStatus, string setStatus)
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support ReadFailedEvents");
        }

        public virtual void CreateSP_CancelTimeExceededEvents()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support CancelTimeExceededEvents");
        }
        public virtual void RunSP_CancelTimeExceededEvents()
        {
            throw new NotImplementedException($"{driverType}:{driverSubType} does not support CancelTimeExceededEvents");
        }
        #endregion System Database
        #region Instance ID
        /// <summary>
        /// Remove aClassOrigin row from the DB's ALFAINSTID table.
        /// </summary>
        /// <returns>true if row removed, false otherwise</returns>
        public bool RemoveInstanceId(AlfaClass pClass)
        {
            // Targets the table named by idTableName. The result is true when ExecuteSql reports
            // one or more deleted rows, and false when no row matched, for example a class that
            // never had a counter.
            string sSql = "DELETE FROM " + idTableName + " WHERE CLASSID = " + pClass.Id;
            if (ExecuteSql(sSql) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Inserts instance counter row for aClassOrigin into the DB's ALFAINSTID table if it doesn't
        /// exist.
        /// </summary>
        public virtual void InsertInstanceId(AlfaClass aClass)
        {
            // ExecuteScalar returns null when no row matches, and only then is a counter row
            // inserted. An existing row, whatever its counter value, is left untouched.
            string sSql = "SELECT INSTCOUNTER FROM ALFAINSTID WHERE CLASSID = '" + aClass.Id + "'";

            if (ExecuteScalar(sSql) == null)
            {
                // A newly inserted counter always starts at 1.
                sSql = "INSERT INTO ALFAINSTID (CLASSID, INSTCOUNTER) VALUES(" + aClass.Id + ", " + "1" + ")";
                ExecuteSql(sSql);
            }
        }

        public virtual void SetInstanceCounter(int aClassId, int anId)
        {
            // Overwrites the counter for the class. If no row exists for aClassId the UPDATE
            // affects zero rows, nothing is inserted, and the discarded ExecuteSql result gives no
            // sign of it.
            string sSql = "UPDATE " + idTableName;
            sSql += " SET INSTCOUNTER = " + anId;
            sSql += " WHERE CLASSID = " + aClassId;

            ExecuteSql(sSql);
        }

        /// <summary>
        /// ReGenerate all High ID's
        /// </summary>
        public void InitInstanceIDTable()
        {
            // The whole rebuild runs in one internal transaction at ReadUncommitted. bCommit
            // becomes true only after every class is processed, so an exception anywhere rolls
            // back the DELETE and every insert in the finally block, and the exception still
            // propagates.
            StartTransactionInternal(System.Data.IsolationLevel.ReadUncommitted);
            bool bCommit = false;

            try
            {
                // Clears every counter row first, so each class with a table gets exactly one
                // fresh row from the loop.
                string sSql = "DELETE FROM ALFAINSTID";
                ExecuteSql(sSql);

                int theCount = modelSource.Classes.Count;
                for (int i = 0; i < theCount; i++)
                {
                    AlfaClass classOrigin = modelSource.Classes[i];
                    // Classes without a table get no counter row at all after the rebuild.
                    if (!classOrigin.HasTable)
                        continue;

                    int iNextId = 1;
                    object result;

                    // MAX over an empty table returns DBNull, which leaves iNextId at 1. A null
                    // scalar result is handled the same way.
                    if ((result = ExecuteScalar("SELECT MAX(ALFA_INSTID) FROM " + classOrigin.DBTableName)) != null)
                    {
                        if (!Convert.IsDBNull(result))
                        {
                            iNextId = Convert.ToInt32(result);
                        }
                    }

                    int iNextAuditId = 1;
                    if (classOrigin.Audit)
                    {
                        if ((result = ExecuteScalar("SELECT MAX(ALFA_INSTID) FROM " + classOrigin.AuditTableName)) != null)
                        {
                            if (!Convert.IsDBNull(result))
                            {
                                iNextAuditId = Convert.ToInt32(result);
                            }
                        }

                        // The counter has to clear IDs already used in either the main or the
                        // audit table. Example: main max 41 and audit max 57 give iNextId 57.
                        iNextId = Math.Max(iNextId, iNextAuditId);
                    }

                    sSql = "INSERT INTO ALFAINSTID (CLASSID, INSTCOUNTER) VALUES ('" + classOrigin.Id + "'";
                    // The stored counter is one past the highest existing ID. The example above
                    // stores 58, and a class whose tables are both empty stores 2.
                    sSql += ", '" + (iNextId + 1) + "'";
                    sSql += ")";
                    ExecuteSql(sSql);
                }
                bCommit = true;
            }
            finally
            {
                EndTransactionInternal(bCommit);
            }
        }
        #endregion Instance ID

        /// <summary>
        /// Drops all views and tables of the database. Audit tables are kept unless the schema
        /// requests clearing them.
        /// </summary>
        public virtual void EmptyDatabase(AlfaDbCreationSchema dbSchema)
        {
            // Views are dropped before any table.
            DeleteAllDbViews();
            AlfaStrArray tableList = GetAllTableNames();

            if (tableList == null)
            {
                // A null table list ends the method after the views are already gone, so no tables
                // are touched.
                return;
            }

            // The ALFADBLOCK table is always kept.
            tableList.Remove("ALFADBLOCK");

            if (!dbSchema.ClearAudit)
            {
                string auditPrefix = AlfaAuditManager.AuditTablePrefix;
                string auditSuffix = DBAuditManager.AuditTableSuffix;
                // Walks backwards so RemoveAt does not shift entries that have not been checked
                // yet. A table counts as audit when its name starts with the audit prefix or ends
                // with the audit suffix.
                for (int i = tableList.Count - 1; i >= 0; i--)
                {
                    if (tableList[i].StartsWith(auditPrefix))
                    {
                        tableList.RemoveAt(i);
                        continue;
                    }

                    if (tableList[i].EndsWith(auditSuffix))
                    {
                        tableList.RemoveAt(i);
                        continue;
                    }
                }
            }

            // Each drop goes through DeleteTable, whose errors are not caught here, so one failed
            // drop stops the remaining drops.
            for (int i = 0; i < tableList.Count; i++)
            {
                DeleteTable(tableList[i]);
            }
        }

        #region Transaction

		/// <summary>
		/// Prepares all related tables for a transaction. It locks all tables, and updates
		/// instance counters of Briritor Classes. This method synchronizes database access among
		/// Briritor Servers.
		/// </summary>
		public virtual string PrepareTransaction()
		{
			// Base hook with no locking work. Its string result is what StartTransaction returns
			// to its caller.
			return "";
		}

		public virtual void ClearTransaction()
		{
		}

		public virtual void CompleteTransaction()
		{
		}

		public string StartTransaction()
        {
            LogHelper.WriteInfo(LogSubjects.Database, "-------------------------- BEGIN TRANSACTION --------------------------");
			try
			{
				// PrepareTransaction runs first. If it throws, no transaction is opened and trans
				// is unchanged.
				string result = PrepareTransaction();
				StartTransactionInternal();
                // StartTransactionInternal has set trans by this point, which is why its ID can be
                // logged.
                LogHelper.WriteInfo(LogSubjects.Database, "TRANSACTION START: " + trans.GetTransactionId());
				return result;
			}
			catch(Exception ex)
			{
				// When the connection has dropped, the original exception is replaced by a generic
				// connection error. Otherwise the original is rethrown with its stack. Either way
				// lastException holds what was thrown.
				if(!IsConnectionOpen())
				{
					lastException = new AlfaDBException(AlfaDBErrors.ExceptionDBConnection);
					throw lastException;
				}
				lastException = ex;
				throw;
			}
		}

		/// <summary>
		/// Ends the current transaction.
		/// </summary>
		/// <param name="bCommit"><code>True</code> to commit, <code>false</code> to roll back</param>
		public void EndTransaction(bool bCommit)
		{
			try
			{
				if (trans != null)
				{
					if (bCommit)
                    {
                        LogHelper.WriteInfo(LogSubjects.Database, " Statements executed " + drabeDexCount + ", statements failed " + failedSQLStatements + " ");
                        LogHelper.WriteInfo(LogSubjects.Database, "-------------------------- COMMIT TRANSACTION " + trans.GetTransactionId() + " --------------------------");
						trans.Commit();
					}
					else
                    {
                        LogHelper.WriteInfo(LogSubjects.Database, "-------------------------- ROLLBACK TRANSACTION " + trans.GetTransactionId() + " ------------------------");
						trans.Rollback();
					}
				}
				else
				{
					// Thrown inside the try on purpose, so the catch still records it in
					// lastException or swaps it for a connection error.
					throw new AlfaCoreException(Tr.Translate("Attempt to close non-existent transaction."));
				}
			}
			catch (Exception ex)
			{
				if (!IsConnectionOpen())
				{
					lastException = new AlfaDBException(AlfaDBErrors.ExceptionDBConnection);
					throw lastException;
				}
				lastException = ex;
				throw;
			}
			finally
			{
				// Runs even when Commit or Rollback throws, so IsInTransaction is false afterwards
				// whatever the outcome.
				if (trans != null)
				{
					trans.Dispose();
					trans = null;
				}
			}
		}

		public bool IsInTransaction
		{
			// True from a successful StartTransaction or StartTransactionInternal until either end
			// method clears trans.
			get { return trans != null; }
		}

		public void EndTransaction()
		{
			// The parameterless form always commits.
			EndTransaction(true);
		}

		/// <summary>
		/// Internal counterpart used with StartTransactionInternal, for example by
		/// InitInstanceIDTable. It logs nothing and does nothing when no transaction is open, where
		/// EndTransaction would throw.
		/// </summary>
		public void EndTransactionInternal(bool bCommit)
		{
			try
			{
				if (trans != null)
				{
					if (bCommit)
						trans.Commit();
					else
						trans.Rollback();

					trans.Dispose();
					trans = null;
				}
			}
			catch (Exception ex)
			{
				//	Ensures that the trans object is reset even if the commit or rollback failed
				trans = null;

				if (!IsConnectionOpen())
				{
					lastException = new AlfaDBException(AlfaDBErrors.ExceptionDBConnection);
					throw lastException;
				}
				lastException = ex;
				throw;
			}
		}
        #endregion Transaction

        /// <summary>
        /// Executes an SQL insert, update or delete query.
        /// <returns>The number of records affected.</returns>
        /// </summary>
        public int ExecuteSql(String sql)
        {
            IDbCommand cmd = null;
            int iRet;
            try
            {
                // The text is rewritten by GetDriverSpecificSql before the command is built, so
                // callers can pass generic SQL.
                sql = GetDriverSpecificSql(sql);
                cmd = CreateCommandObject(sql);                
                // Returns the affected-row count from ExecuteNonQuery. RemoveInstanceId and
                // DeleteTableContent rely on this count.
                iRet = ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Database, "A SQL connection error from ExecuteSql(string sql).", e);
                // Errors are logged, then converted by GetDatabaseError. An AggregateException is
                // unwrapped one level so its inner exception is the one converted.
                throw e.GetType() == typeof(AggregateException) ? GetDatabaseError(e.InnerException) : GetDatabaseError(e);
            }
            finally
            {
                if (cmd != null)
                {
                    // The command is disposed in the finally block on success and on failure
                    // alike.
                    cmd.Dispose();
                }
            }
            return iRet;
        }

        /// <summary>
        /// Executes the given stored procedure.
        /// <param name="aCallStr">Stored procedure call string.</param>
        /// </summary>
        public virtual void ExecuteStoredProcedure(string aCallStr)
        {
            IDbCommand cmd = null;
            try
            {
                cmd = CreateCommandObject(aCallStr);
                cmd.CommandType = CommandType.StoredProcedure;

                LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteStoredProcedure Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
                ExecuteNonQueryImpl(cmd);
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Executes the given stored procedure.
        /// <param name="aCallStr">Stored procedure call string.</param>
        /// <param name="aParamName">Parameter name.</param>
        /// <param name="aParamValue">Parameter value.</param>
        /// </summary>
        public virtual void ExecuteStoredProcedure(string aCallStr, string aParamName,
            string aParamValue)
        {
            // The base rejects the single-parameter form. Only drivers that override it support
            // it.
            throw new AlfaCoreException(Tr.Translate("Not implemented for the current database driver."));
        }

        /// <summary>
        /// Executes the given stored procedure.
        /// <param name="aCallStr">Stored procedure call string.</param>
        /// <param name="aParams">Array of name-value pairs of parameters.</param>
        /// </summary>
        public virtual void ExecuteStoredProcedure(string aCallStr, NativeSqlParamArray aParams)
        {
            IDbCommand command = null;
            try
            {
                command = CreateCommandObject(aCallStr);
                command.CommandType = CommandType.StoredProcedure;
                int count = aParams.Count;
                for (int i = 0; i < count; i++)
                {
                    IDbDataParameter param = CreateParameterObject();
                    param.ParameterName = aParams[i].Name;
                    string val = aParams[i].Value;
                    // A null or empty value is sent as DBNull, so "" reaches the procedure as
                    // NULL, not as an empty string.
                    if (val == null || String.IsNullOrEmpty(val))
                    {
                        param.Value = DBNull.Value;
                    }
                    else
                    {
                        param.Value = val;
                    }
                    // Every parameter is typed as a string input parameter, whatever the procedure
                    // declares.
                    param.DbType = DbType.String;
                    param.Direction = ParameterDirection.Input;
                    command.Parameters.Add(param);
                }

                LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteStoredProcedure 2 Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
                ExecuteNonQueryImpl(command);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Executes the given stored procedure.
        /// <param name="aSp">Stored procedure call string.</param>
        /// <param name="aParams">Array of parameters.</param>
        /// </summary>
        public void ExecuteStoredProcedure(string aSp, List<IDbDataParameter> aParams)
        {
            IDbCommand command = null;
            try
            {
                command = CreateCommandObject(aSp);
                command.CommandType = CommandType.StoredProcedure;

                int count = aParams.Count;
                for (int i = 0; i < count; i++)
                {
                    // Parameters are attached exactly as the caller built them, keeping their
                    // types and directions, in list order.
                    command.Parameters.Add(aParams[i]);
                }
                
                LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteStoredProcedure 3 Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
                ExecuteNonQueryImpl(command);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
        }

        public virtual String GetDatabaseSystemInfo()
        {
            // Base default that reports no system information.
            return String.Empty;
        }

        public virtual IDbCommand CreateCommandObject(string sql)
        {
            // Logs the thread, database ID, connection ID and full SQL at debug level. The
            // parameterless overload supplies the command, which receives the text.
            LogHelper.WriteDebug(LogSubjects.Database, $"Create Command Object Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}\n{sql}");
            var command = CreateCommandObject();
            command.CommandText = sql;
            return command;
        }

		public virtual AlfaStrArray GetAllTableNames()
		{
			// The query comes from GetAllTablesSqlQuery and is fetched outside the try. In the
			// base class that method throws, so this fails directly with that exception.
			string sql = GetAllTablesSqlQuery();
			AlfaStrArray tableNames = new AlfaStrArray();
			IDataReader reader = null;
            IDbCommand command = null;
            try
            {
                command = CreateCommandObject(sql);  //  for Simba Data Provider
                reader = ExecuteReader(command, CommandBehavior.SequentialAccess);
                while (reader.Read())
				{
                    // Only the first column of each row is read, as a string, which fits the
                    // SequentialAccess read order.
                    string tableName = reader.GetString(0);
                    tableNames.Add(tableName);
				}
			}
			catch (Exception ex)
			{
				// Any read error becomes an AlfaCoreException carrying only the message, so the
				// original exception type is not kept.
				throw new AlfaCoreException(ex.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (reader != null)
					reader.Dispose();
                if(command != null)
                    command.Dispose();
            }
			return tableNames;
		}
        public virtual void CreateMsalCacheTable()
        {
            // T-SQL guarded by a sysobjects lookup for a user table of that name, so repeated
            // calls leave an existing table alone instead of failing.
            string sql = @"if not exists (select * from sysobjects where name='MsalSessionCache' and xtype='U') 
			CREATE TABLE MsalSessionCache(
			[Id] [nvarchar](900) COLLATE SQL_Latin1_General_CP1_CI_AS NOT NULL, [Value] [varbinary] (max) NOT NULL, [ExpiresAtTime] [datetimeoffset](7) NOT NULL, 
			[SlidingExpirationInSeconds] [bigint] NULL,	[AbsoluteExpiration] [datetimeoffset] (7) NULL, 
			CONSTRAINT [pk_Id] PRIMARY KEY CLUSTERED ([Id] ASC)) ON [PRIMARY] 
			";
            try
            {
                ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                // Errors are rewrapped as AlfaCoreException with only the message.
                throw new AlfaCoreException(ex.Message);
            }
        }

        protected virtual string GetAllTablesSqlQuery()
		{
			// Base class has no catalog query. Drivers must override this before GetAllTableNames,
			// IsTableInDatabase, IsBriritorDatabase or EmptyDatabase can work.
			throw new AlfaCoreException(Tr.Translate("GetAllTablesSqlQuery() is not implemented"));
		}

		public virtual bool IsTableInDatabase(string tableName)
		{
			// Fetches the full table list on each call and compares names with ordinal,
			// case-sensitive string equality, so a name in a different case does not match.
			AlfaStrArray tableNames = GetAllTableNames();
			for (int i = 0; i < tableNames.Count; i++)
			{
				if (tableNames[i] == tableName)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool IsBriritorDatabase()
		{
			// The presence of an ALFACLASS table is the only test used.
			if (IsTableInDatabase("ALFACLASS"))
			{
				return true;
			}
			return false;
		}

		public virtual (string collationName, DatabaseCaseSensitive caseSensitive) GetDatabaseCollation()
		{
			// Base default: an empty collation name and an unspecified case sensitivity.
			return ("", DatabaseCaseSensitive.Unspecified);
		}

		/// <summary>
		/// Creates the given table
		/// </summary>
		/// <exception cref="AlfaCoreException">
		/// If the number of columns is 0.
		/// </exception>
		public virtual void CreateTable(AlfaDbTable aTable)
		{
			if (aTable.ColumnsCount() == 0)
			{
				throw new AlfaCoreException(Tr.Translate("The number of columns must be greater than 0 when you create a table."));
			}

			try  //  SimbaDB doesn't support drop if exists, and the following exception is not a problem if the table doesn't exist, so we ignore
			{
				// An old table of the same name is dropped first. Any drop failure is logged at
				// debug level and ignored, including failures other than a missing table.
				DeleteTable(aTable.Name);
			}
			catch (Exception ex)
			{
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}

			// The CREATE statement already carries primary, unique and foreign constraints built
			// by GetTableIndexCreateSql. Ordinary indexes are added afterwards in the loop below.
			string sql = GetTableCreateSqlQuery(aTable);
			ExecuteSql(sql);

			int iCount = aTable.IndicesCount();
			for (int i = 0; i < iCount; i++)
			{
				AlfaDbIndex anIndex = aTable.GetIndex(i);
				// Only Ordinary indexes with at least one column are created here. Unique indexes
				// appear only as inline constraints in the CREATE statement.
				if (anIndex.ColumnNames.Count > 0 && anIndex.IndexType == AlfaDbIndexType.Ordinary)
				{
					// Each ordinary-index statement is sent in its own ExecuteSql call.
					sql = GetIndexCreateSqlQuery(anIndex, aTable);
					if (sql != "")
						ExecuteSql(sql);
				}
			}
		}

        /// <summary>
        /// Allow the database to match the model regarding an index
        /// </summary>
        public void UpdateIgnoreDuplicateIndex(string aTableName, string keyName, string keyColNames)
        {
            try
            {
                // T-SQL that adds a nonclustered primary key with IGNORE_DUP_KEY, so inserts with
                // a duplicate key are discarded instead of failing the statement.
                string sql = $@"ALTER TABLE {aTableName}
							ADD CONSTRAINT {keyName} PRIMARY KEY NONCLUSTERED({keyColNames})
							WITH(IGNORE_DUP_KEY = ON)";
                this.ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                // Any failure, such as the constraint already existing, is logged at debug level
                // and swallowed.
                LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
            }
        }
        #region PPA
        /// <summary>
        /// Create the PPA table
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>false if the table already exist</returns>
        public virtual bool CreatePpaTable(string tableName)
        {
            // Base default reports that no table was created.
            return false;
        }
        #endregion PPA

        public virtual string GetTableCreateSqlQuery(AlfaDbTable aTable)
		{
			// Example: table T with columns A and B and a primary index PK on A gives "CREATE
			// TABLE T ( A <type>, B <type>, CONSTRAINT PK PRIMARY KEY (A ASC ) ) ". A table with
			// no columns yields just "CREATE TABLE T", which CreateTable rejects before this
			// point.
			string sql = "CREATE TABLE " + aTable.Name;

			int iCount = aTable.ColumnsCount();
			if (iCount > 0)
			{
				sql += " ( ";
				for (int i = 0; i < iCount; i++)
				{
					AlfaDbColumn aCol = aTable.GetColumn(i);
					sql += aCol.Name;
					sql += " " + GetColumnTypeSqlName(aCol);
					if (i < iCount - 1)
						sql += ", ";
				}

				iCount = aTable.IndicesCount();
				for (int i = 0; i < iCount; i++)
				{
					AlfaDbIndex anIndex = aTable.GetIndex(i);

					if (anIndex.ColumnNames.Count > 0)
					{
						string sqlIndex = GetTableIndexCreateSql(anIndex);
						// Index kinds that GetTableIndexCreateSql does not handle, such as
						// Ordinary, return an empty string and are left out.
						if (sqlIndex != "")
							sql += ", " + sqlIndex;
					}
				}

				sql += " ) ";
			}
			return sql;
		}

		/// <summary>
		/// Generates a CREATE INDEX statement for the given table. Returns an empty string if the index type is
		/// not Unique or Ordinary.
		/// </summary>
		protected virtual string GetIndexCreateSqlQuery(AlfaDbIndex anIndex, AlfaDbTable aTable)
		{
			string sql = "";
			AlfaStrArray tableColumns = anIndex.ColumnNames;
			int iCount = tableColumns.Count;
			// Example: a unique index IX on T over A and B with Desc false gives "CREATE UNIQUE
			// INDEX IX ON T (A ASC , B ASC )". Desc is one flag for the whole index, so every
			// column gets the same direction.
			switch (anIndex.IndexType)
			{
				case AlfaDbIndexType.Unique:
					if (iCount > 0)
					{
						sql = "CREATE UNIQUE INDEX " + anIndex.Name + " ON " + aTable.Name + " (";
						for (int i = 0; i < iCount; i++)
						{
							if (i > 0)
								sql += ", " + tableColumns[i];
							else
								sql += tableColumns[i];
							if (anIndex.Desc)
								sql += " DESC ";
							else
								sql += " ASC ";
						}
						sql += ")";
					}
					break;
				case AlfaDbIndexType.Ordinary:
					if (iCount > 0)
					{
						sql = "CREATE INDEX " + anIndex.Name + " ON " + aTable.Name + " (";
						for (int i = 0; i < iCount; i++)
						{
							if (i > 0)
								sql += ", " + tableColumns[i];
							else
								sql += tableColumns[i];
							if (anIndex.Desc)
								sql += " DESC ";
							else
								sql += " ASC ";
						}
						sql += ")";
					}
					break;
			}
			// Any other index type, or an index with no columns, returns an empty string, which
			// CreateTable skips.
			return sql;
		}

		/// <summary>
		/// Generates an Index statement used in table creation. Returns an empty string if the index type is
		/// not Primary, Unique or Foreign.
		/// </summary>
		protected virtual string GetTableIndexCreateSql(AlfaDbIndex anIndex)
		{
			string sql = "";
			AlfaStrArray tableColumns = anIndex.ColumnNames;
			int iCount = tableColumns.Count;
			switch (anIndex.IndexType)
			{
				case AlfaDbIndexType.Primary:
					if (iCount > 0)
					{
						// Without a name the constraint is emitted as "CONSTRAINT PRIMARY KEY ("
						// with no identifier, and the same pattern applies to Unique and Foreign
						// below.
						if (anIndex.Name != "")
							sql = "CONSTRAINT " + anIndex.Name + " PRIMARY KEY (";
						else
							sql = "CONSTRAINT PRIMARY KEY (";
						for (int i = 0; i < iCount; i++)
						{
							if (i > 0)
								sql += ", " + tableColumns[i];
							else
								sql += tableColumns[i];
							if (anIndex.Desc)
								sql += " DESC ";
							else
								sql += " ASC ";
						}
						sql += ")";
					}
					break;
				case AlfaDbIndexType.Unique:
					if (iCount > 0)
					{
						if (anIndex.Name != "")
							sql = "CONSTRAINT " + anIndex.Name + " UNIQUE (";
						else
							sql = "CONSTRAINT UNIQUE (";
						for (int i = 0; i < iCount; i++)
						{
							if (i > 0)
								sql += ", " + tableColumns[i];
							else
								sql += tableColumns[i];

							if (anIndex.Desc)
								sql += " DESC ";
							else
								sql += " ASC ";
						}
						sql += ")";
					}
					break;
				case AlfaDbIndexType.Foreign:
					// A foreign constraint is emitted only when it has columns, a referenced table
					// and as many referenced columns as local ones. Otherwise the result is empty
					// and the index is left out of the CREATE statement.
					if (anIndex.ReferencedColumnNames.Count == iCount && !anIndex.ReferencedTable.Equals("") && iCount > 0)
					{
						if (anIndex.Name != "")
							sql = "CONSTRAINT " + anIndex.Name + " FOREIGN KEY " + anIndex.Name + " (";
						else
							sql = "CONSTRAINT FOREIGN KEY (";
						for (int i = 0; i < iCount; i++)
						{
							if (i > 0)
								sql += ", " + tableColumns[i];
							else
								sql += tableColumns[i];
							if (anIndex.Desc)
								sql += " DESC ";
							else
								sql += " ASC ";
						}
						sql += ") REFERENCES " + anIndex.ReferencedTable + "(";
						// Referenced columns are paired with local columns by position and get no
						// ASC/DESC suffix.
						for (int i = 0; i < iCount; i++)
						{
							if (i > 0)
								sql += ", " + anIndex.ReferencedColumnNames[i];
							else
								sql += anIndex.ReferencedColumnNames[i];
						}
						sql += ")";
					}

					break;
			}
			return sql;
		}

		/// <summary>
		/// Deletes the given table
		/// </summary>
		public virtual int DeleteTable(string aTableName)
		{
			// A plain DROP with no existence check: a missing table makes ExecuteSql throw.
			// CreateTable and DeleteTableIfExists catch that, while EmptyDatabase does not.
			string sql = "DROP TABLE " + aTableName;
			return ExecuteSql(sql);
		}

        /// <summary>
        /// Get the array of view names that are valid for SQL generation. Returns local icludes internal that returns nothing.
        /// </summary>
        /// <param name="viewNames">Concrete view names retrieved from the database</param>
        /// <returns>The given array by default</returns>
        public virtual AlfaStrArray GetValidCalculatedPropertyDbViews(AlfaStrArray viewNames)
        {
            // Base default passes the list through unchanged.
            return viewNames;
        }

        /// <summary>
        /// Delete an entire table, cannot be undone.
        /// </summary>
        /// <param name="tableName">Fragment instancename</param>
        public virtual int DeleteTableContent(string tableName)
        {
            // Removes all rows but keeps the table and returns the affected-row count. Errors
            // propagate, unlike EmptyTable.
            string sql = "Delete FROM " + tableName;
            return ExecuteSql(sql);
        }

        public virtual int DeleteTrigger(string aTriggerName)
		{
			// Returns -1 when the drop fails. The failure is logged and not rethrown. Otherwise it
			// returns whatever ExecuteSql reports.
			int ret = -1;
			try
			{
				ret = ExecuteSql("DROP TRIGGER " + aTriggerName);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			return ret;
		}

		public virtual void DeleteTableIfExists(string aTableName)
		{
			try
			{
				// Every failure is swallowed, not only a missing table, so callers cannot tell
				// whether the table is gone.
				DeleteTable(aTableName);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
		}

		public virtual void EmptyTable(string name)
		{
			try
			{
				// Same DELETE as DeleteTableContent, but errors are logged at debug level and
				// swallowed and no row count is returned.
				string sql = "DELETE FROM " + name;
				ExecuteSql(sql);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
		}

        /// <summary>
        /// Returns the SQL type equivalent of the current AlfaDbColumn column.
        /// </summary>
        public virtual string GetColumnTypeSqlName(AlfaDbColumn aCln)
		{
			// Forwards the column's type, size and nullability to the overload that builds the
			// type text.
			return GetColumnTypeSqlName(aCln.DbType, aCln.Size, aCln.AllowNulls);
		}

        /// <summary>
        /// return the database-specific value for the AlfaDbColumnType. Might return 0 if there is no mapping from AlfaDbColumnType to any database-specific values.
        /// </summary>
        public virtual int GetColumnTypeSqlVal(AlfaDbColumnType  columnType)
        {
            // Base default of 0 means no driver-specific value exists for the type.
            return 0;
        }

        /// <summary>
        /// Gets the sql data type name equivalent of the current AlfaDbColumn column.
        /// </summary>
        public string ConvertColumnTypeToSqlDataTypeName(AlfaDbColumn col)
		{
			// Passes only type and size. Unlike GetColumnTypeSqlName, nullability is not
			// forwarded.
			return ConvertColumnTypeToSqlDataTypeName(col.DbType, col.Size);
		}
	}
}
