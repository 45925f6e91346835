/*
 * Keeps one row per remote job, keyed by RPCUID, with start and end times, and uses these rows to
 * mark ADIF sessions cut off when a server stops. Init creates the table on first use; on later
 * runs it drops the tables named by jobs started on or before yesterday midnight and then deletes
 * those rows. RegisterNewJob and UnregisterJob write a job's start and end times.
 * CheckTerminatedJobs copies the affected session ids into a temporary table, then in a
 * transaction sets those sessions to EXECUTION_FORCEFULLY_TERMINATED with a log line and closes
 * their job rows. A second pass does the same for sessions linked to the event bus. Writes are
 * wrapped in StartTransactionInternal/EndTransactionInternal with a success flag.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Keeps one row per remote job in TORLAFEN_RPC_MANAGER, purges old rows, and marks sessions
	/// cut off by a server stop. Table work is serialized on lockObject.
	/// </summary>
	public class RemoteProcedureCallManager
    {
        private readonly AlfaDatabase _db;
        public const string RpcManagerTable = "ALFA_RPC_MANAGER";
        public const string CLASS_NAME = "ALFA_RPC";
        /// <summary>
        /// Init holds this lock while it calls CheckRetiredJobs and DeleteRetiredJobTables, which
        /// take it again. C# Monitor locks are reentrant, so the same thread does not block itself.
        /// </summary>
        private readonly object lockObject = new();

        public RemoteProcedureCallManager(AlfaDatabase aDb)
        {
            _db = aDb;
        }

        /// <summary>
        /// If the table already exists, this purges retired jobs. Otherwise it creates the table,
        /// and a failure there raises TordaFenException.
        /// </summary>
        public void Init()
        {
            lock (lockObject)
            {
                if (_db.IsTableInDatabase(RpcManagerTable))
                {
                    //check retired jobs
                    CheckRetiredJobs();
                    return;
                }

                // Column types come from the database object for its driver. RPCUID is the primary
                // key, so registering the same id twice fails the insert.
                string sqlCmd = "CREATE TABLE ALFA_RPC_MANAGER(\r\n";
                sqlCmd += " RPCUID " + _db.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true) + ", \r\n";
                sqlCmd += " NAME " + _db.GetColumnTypeSqlName(AlfaDbColumnType.String, 1024, true) + ", \r\n";
                sqlCmd += " STARTTIME " + _db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ", \r\n";
                sqlCmd += " ENDTIME " + _db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ", \r\n";
                string constraint = " ALFA_RPC_MANAGER_PK";
                sqlCmd += " CONSTRAINT " + constraint + " PRIMARY KEY(RPCUID)";
                sqlCmd += " )";

                try
                {
                    _db.ExecuteSql(sqlCmd);
                }
                catch (System.Exception e)
                {
                    // The exception leaves the lock block, so the lock is released, and the caller
                    // gets the translated prefix followed by the driver's message.
                    throw new AlfaCoreException(Tr.Translate("Cannot create RPC Manager table. ") + e.Message);
                }
            }
        }

        private void CheckRetiredJobs()
        {
            lock (lockObject)
            {
                // The job tables are dropped first because their names are read from the very rows
                // that the DELETE below removes; in the other order, those names would be lost.
                DeleteRetiredJobTables();

                // DateTime.Today is midnight, so the cutoff is yesterday at 00:00. Run on day D, a
                // job started on D-1 at 10:00 is kept, and one started on D-2 is purged.
                string sqlCmd = $"DELETE FROM ALFA_RPC_MANAGER WHERE STARTTIME <= {AlfaSql.GetDateSql(System.DateTime.Today.AddDays(-1), _db.DriverType)}";
                // t stays false unless ExecuteSql succeeds, and EndTransactionInternal receives
                // it. A failure is only logged, so Init still completes.
                bool t = false;
                try
                {
                    _db.StartTransactionInternal();
                    _db.ExecuteSql(sqlCmd);
                    t = true;
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
                finally
                {
                    _db.EndTransactionInternal(t);
                }
            }
        }

        private void DeleteRetiredJobTables()
        {
            lock (lockObject)
            {
                // This uses the same cutoff as CheckRetiredJobs, so it reads exactly the rows that
                // are about to be deleted.
                string sSQL = $"SELECT RPCUID FROM ALFA_RPC_MANAGER WHERE STARTTIME <= {AlfaSql.GetDateSql(System.DateTime.Today.AddDays(-1), _db.DriverType)}";

                AlfaDbReader dq = null;
                AlfaStrArray jobs = new();
                try
                {
                    dq = _db.CreateReader();
                    dq.Execute(sSQL);
                    while (dq.NextRecord())
                    {
                        // Null RPCUIDs are skipped. Each remaining id is used directly as a table
                        // name to drop.
                        string rpcUid = dq.GetStringField(0, out bool isNoll);
                        if (!isNoll)
                            jobs.Adjoin(rpcUid);
                    }
                }
                finally
                {
                    // There is no catch here, so a query error still disposes the reader and then
                    // propagates to CheckRetiredJobs and Init.
                    dq?.Dispose();
                }

                try
                {
                    // The first failing drop ends the loop. The error is only logged, and the
                    // remaining tables are left in place.
                    for (int j = 0; j < jobs.Count; j++)
                    {
                        string jobTable = jobs[j];
                        _db.DeleteTableIfExists(jobTable);
                    }
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
            }
        }

        /// <summary>
        /// STARTTIME is set to now and ENDTIME stays null until UnregisterJob runs. A failure
        /// throws TordaFenException with the job name.
        /// </summary>
        public void RegisterNewJob(string aJobGuid, string aJobName)
        {
            lock (lockObject)
            {
                // Single quotes are doubled to fit inside the SQL literals; for example, a'b
                // becomes a''b.
                string sqlCmd = $"INSERT INTO {RpcManagerTable} (RPCUID, NAME, STARTTIME) VALUES( '{aJobGuid?.Replace("'", "''")}', '{aJobName?.Replace("'", "''")}', {AlfaSql.GetDateTimeSql(System.DateTime.Now, _db.DriverType)} )";

                bool t = false;
                try
                {
                    _db.StartTransactionInternal();
                    _db.ExecuteSql(sqlCmd);
                    t = true;
                }
                catch (System.Exception e)
                {
                    // This is thrown from inside the catch, and the finally still runs with t
                    // false.
                    throw new AlfaCoreException("Cannot register new remote job '" + aJobName + "' " + e.Message);
                }
                finally
                {
                    _db.EndTransactionInternal(t);
                }
            }
        }

        public void UnregisterJob(string aJobGuid)
        {
            lock (lockObject)
            {
                // An unknown id updates no rows and raises nothing. Unlike registration, a failure
                // here is only logged.
                string sqlCmd = $"UPDATE {RpcManagerTable} SET ENDTIME = {AlfaSql.GetDateTimeSql(System.DateTime.Now, _db.DriverType)} WHERE RPCUID = '{aJobGuid?.Replace("'", "''")}'";

                bool t = false;
                try
                {
                    _db.StartTransactionInternal();
                    _db.ExecuteSql(sqlCmd);
                    t = true;
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
                finally
                {
                    _db.EndTransactionInternal(t);
                }
            }
        }


        /// <summary>
        /// Check Status of the server. In non-terminated states set the ADIF Session to Terminate untill RPC Jobs are not cancellable.
        /// RPC Tables will be cleaned in middle. To keep session view update in sync with execution status we need to set Session status
        /// according to RPC Jobs.
        /// </summary>
        /// <param name="executingServer"></param>
        /// <param name="bOnStart"></param>
        public void CheckTerminatedJobs(string executingServer, bool bOnStart, DateTime stopServerTime = default)
        {
            // Every error in this method is caught at the end and logged as an error, so callers
            // never see an exception.
            try
            {
                // The server name is quoted once here and reused in every query below.
                executingServer = executingServer?.Replace("'", "''");

                if (_db != null && _db.IsTableInDatabase(RpcManagerTable))
                {
                    string message = Tr.Translate("The job has been terminated in the context of a server shutdown.");
                    DateTime now = DateTime.Now;
                    
                    // The temporary table name is "TMP_" plus the first 25 characters of a new
                    // guid, so each call gets its own name.
                    string tmpTable = "TMP_" + AlfaGuid.New()[..25];
                    
                    _db.DeleteTableIfExists(tmpTable);

                    string sSQL = "";
                    // SQL Server fills the temporary table with SELECT ... INTO, and other drivers
                    // use CREATE TABLE ... AS SELECT; both copy the matching RPCUIDs.
                    if (_db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sSQL += $"SELECT RPCUID INTO {tmpTable} ";
                    else
                        sSQL += $"CREATE TABLE {tmpTable} AS SELECT RPCUID ";

                    sSQL += $" FROM {RpcManagerTable} R, ALFA_ADIF_SESSION A WHERE A.EXECUTING_SERVER = '{executingServer}' AND R.RPCUID = A.SESSION_ID  ";

                    // For example, with stopServerTime at 12:00, a job that ended at 11:59 is left
                    // alone, while one that ended at 12:05 or is still open is picked. The default
                    // stopServerTime is DateTime.MinValue, so then every row of this server's
                    // sessions matches.
                    if (!bOnStart)
                    {
                        // Consider cancellable RPC in case of service failure or debugging close
                        // Activities in progress are never recoverable -> we need to set the status of the session 
                        sSQL += " AND ( R.ENDTIME IS NULL OR R.ENDTIME > " + AlfaSql.GetDateTimeSql(stopServerTime, _db.DriverType) + " ) ";
                    }
                    else
                    {
                        // Look at incomplete sessions without considering activities launched into the session
                        sSQL += " AND R.ENDTIME IS NULL ";
                    }

                    // SQLServer 2008 R2 prodotto: Altering a table while a query runs cause a deadlock
                    // Mysql prodotto: Explict releasing of db locks into a MyIsam Transaction does not work
                    // We need to execute first the select into table to be sure session table lock is released

                    string sSQL2 = "";
                    // A null LOG gets the message alone; otherwise the message is appended after a
                    // line break. SQL Server uses CONCAT, and other drivers use || with TO_NCLOB.
                    if (_db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sSQL2 = $" CASE WHEN LOG IS NULL THEN '{AlfaSql.GetSqlString(message)}' ELSE CONCAT(LOG, '\r\n{AlfaSql.GetSqlString(message)}') END ";
                    else
                        sSQL2 = $" CASE WHEN LOG IS NULL THEN TO_NCLOB('{AlfaSql.GetSqlString(message)}') ELSE LOG || TO_NCLOB('\r\n{AlfaSql.GetSqlString(message)}') END ";

                    // Only this server's sessions that appear in the temporary table and are not
                    // in SUCCESS are changed, and each gets the same end time, now.
                    string sSQL3 = $"UPDATE ALFA_ADIF_SESSION \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tSET STATUS = 'EXECUTION_FORCEFULLY_TERMINATED', \r\n\t\t\t\t\t\t\t\t\t\t \t\t\t\tLOG = {sSQL2},\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tEND_TIME = {AlfaSql.GetDateTimeSql(now, _db.DriverType)}\r\n\t\t\t\t\t\t\t\t\t\t\t\tWHERE STATUS != 'SUCCESS' AND EXECUTING_SERVER = '{executingServer}'\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tAND EXISTS (SELECT 1 \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM {tmpTable} \r\n\t\t\t\t\t\t\t\t\t\t  \t\t\t\t\t\t\tWHERE RPCUID = ALFA_ADIF_SESSION.SESSION_ID\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t)";

                    // The matched job rows get the same now as their ENDTIME, so a later start-up
                    // check, which looks only for a null ENDTIME, skips them.
                    string sSQL4 = $"UPDATE {RpcManagerTable} \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tSET ENDTIME = {AlfaSql.GetDateTimeSql(now, _db.DriverType)}\r\n\t\t\t\t\t\t\t\t\t\t\t\t    WHERE EXISTS (SELECT 1 \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t  \t          FROM {tmpTable} \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t   WHERE RPCUID = {RpcManagerTable}.RPCUID\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t)";

                    bool t = false;

                    _db.DeleteTableIfExists(tmpTable);
                    // The select into the temporary table runs before the transaction and outside
                    // the lock, as the comment above explains.
                    _db.ExecuteSql(sSQL);
                    lock (lockObject)
                    {
                        try
                        {
                            _db.StartTransactionInternal();
                            _db.ExecuteSql(sSQL3);
                            _db.ExecuteSql(sSQL4);
                            t = true;
                        }
                        catch (System.Exception)
                        {
                            // After the rethrow, the finally ends the transaction with t false and
                            // drops the temporary table. The outer catch then logs the error,
                            // which also skips the event-bus pass below.
                            throw;
                        }
                        finally
                        {
                            _db.EndTransactionInternal(t);
                            _db.DeleteTableIfExists(tmpTable);
                        }
                    }
                }
                else
                {
                    // With a null database nothing is logged, and the event-bus pass below is
                    // skipped as well.
                    if (_db != null)
                        LogHelper.WriteDebug(LogSubjects.Server, string.Format(Tr.Translate("No jobs to terminate: table '{0}' does not exist in the database."), RpcManagerTable));
                }

                #region new code
                /// This is the new code because now all activities are inside TORLAFEN_EVENT_BUS and then we need to force also the event bus.

                if (_db != null)
                {
                    // This pass runs whether or not the job table exists. It picks this server's
                    // sessions that are linked to an event-bus row through REFSTR = EVENT.
                    string message = Tr.Translate("The job has been terminated in the context of a server shutdown.");
                    DateTime now = DateTime.Now;

                    string tmpTable = "TMP_" + AlfaGuid.New()[..25];

                    _db.DeleteTableIfExists(tmpTable);

                    string sSQL = "";
                    if (_db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sSQL += $"SELECT SESSION_ID INTO {tmpTable} ";
                    else
                        sSQL += $"CREATE TABLE {tmpTable} AS SELECT SESSION_ID ";

                    sSQL += $" FROM ALFA_EVENT_BUS E, ALFA_ADIF_SESSION S ";
                    sSQL += $" WHERE E.REFSTR = S.EVENT ";
                    sSQL += $"  AND S.EXECUTING_SERVER = '{executingServer}' ";
                    // The first pass set END_TIME on the sessions it closed, so this filter keeps
                    // those sessions from being picked twice.
                    sSQL += $"  AND S.END_TIME IS NULL ";

                    string sSQL2 = "";
                    if (_db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sSQL2 = $" CASE WHEN LOG IS NULL THEN '{AlfaSql.GetSqlString(message)}' ELSE CONCAT(LOG, '\r\n{AlfaSql.GetSqlString(message)}') END ";
                    else
                        sSQL2 = $" CASE WHEN LOG IS NULL THEN TO_NCLOB('{AlfaSql.GetSqlString(message)}') ELSE LOG || TO_NCLOB('\r\n{AlfaSql.GetSqlString(message)}') END ";

                    // This applies the same status, log and end-time update as above, matched on
                    // SESSION_ID; job rows are not touched in this pass.
                    string sSQL3 = $"UPDATE ALFA_ADIF_SESSION \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tSET STATUS = 'EXECUTION_FORCEFULLY_TERMINATED', \r\n\t\t\t\t\t\t\t\t\t\t \t\t\t\tLOG = {sSQL2},\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tEND_TIME = {AlfaSql.GetDateTimeSql(now, _db.DriverType)}\r\n\t\t\t\t\t\t\t\t\t\t\t\tWHERE STATUS != 'SUCCESS' AND EXECUTING_SERVER = '{executingServer}'\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tAND EXISTS (SELECT 1 \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM {tmpTable} \r\n\t\t\t\t\t\t\t\t\t\t  \t\t\t\t\t\t\tWHERE SESSION_ID = ALFA_ADIF_SESSION.SESSION_ID\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t)";

                    bool t = false;

                    _db.DeleteTableIfExists(tmpTable);
                    _db.ExecuteSql(sSQL);
                    lock (lockObject)
                    {
                        try
                        {
                            _db.StartTransactionInternal();
                            _db.ExecuteSql(sSQL3);
                            t = true;
                        }
                        catch (System.Exception)
                        {
                            throw;
                        }
                        finally
                        {
                            _db.EndTransactionInternal(t);
                            _db.DeleteTableIfExists(tmpTable);
                        }
                    }
                }
                #endregion
            }
            catch (System.Exception e)
            {
                // The method name is logged with the exception so the shutdown failure can be
                // traced.
                LogHelper.WriteError(LogSubjects.Server, "RPCManager.CheckTerminatedJobs", e);
            }
        }
    }
}
