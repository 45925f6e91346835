/*
 * Runs a server-side job and records its progress. BeginExecute binds the RPC, parses its XML
 * arguments and, for remote calls, registers the job. StartLog then creates a per-job log table,
 * named after the RPC Uid, on a second connection. Write sends each entry either into that table
 * through WriteDB for remote calls, or to the context's log writer for local ones. A timer-driven
 * heartbeat can write repeated INFO entries during long work. EndLog and EndExecute close the log
 * connection, stop the heartbeat and unregister the job, while lockObject serialises writes from
 * the job thread and the timer thread.
 */
using QuanoLix;
using AlfaCore;
using AlfaInterfaceCommon;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace StandardServerJobs
{
    public class AlfaServerExecutable : AlfaExecutable, IAlfaLogWriter
    {
        /// <summary>
        /// Set by BeginExecute. StartLog, Write and EndExecute dereference it, so BeginExecute must
        /// run first.
        /// </summary>
        protected RemoteProcedureCall rpc;
        /// <summary>
        /// Connection used only for the job log table. It is null for local calls or after table
        /// creation failed, and then WriteDB does nothing.
        /// </summary>
        protected AlfaCore.AlfaDatabase logDB;
        protected AlfaCore.AlfaModelSource ms;
        protected QuanoLix.AlfaNameValueCollection arguments = new QuanoLix.AlfaNameValueCollection();
        /// <summary>
        /// Next RECID for the log table. It starts at 0 and goes up once per stored chunk, so one
        /// long message can use several ids.
        /// </summary>
        protected int logCounter;
        /// <summary>
        /// Matters only on the local path: when false, Write drops INFO entries instead of passing
        /// them to the context log writer.
        /// </summary>
        protected bool bLogVerbose;

        protected string logTable = "";
        protected Timer hbTimer;
        protected int hbInterval = 60;
        protected string hbMessage = Tr.Translate("Working...");
        /// <summary>
        /// Serialises Write, the heartbeat callback and EndLog's closing of logDB, because the
        /// timer fires on a thread-pool thread.
        /// </summary>
        private readonly object lockObject = new object();
        public bool IsVerboseMode {
            get { return bLogVerbose; }
            set { bLogVerbose = value; }
        }
        public bool IsOpen
        {
            get
            {
                if (logDB != null)
                    return true;

                return ms.Context.LogWriter != null && ms.Context.LogWriter.IsOpen;
            }
        }

        /// <summary>
        /// Any logverbose argument turns verbose mode on, even with an empty value, because only
        /// its presence is checked. A remote call is registered under its Uid with the name
        /// Assembly.Class.Method, and EndExecute later unregisters it under that Uid.
        /// </summary>
        protected virtual void BeginExecute(AlfaCore.RemoteProcedureCall aRPC)
        {
            LogHelper.WriteDebug(QuanoLix.LogSubjects.General, $"RPCJob.Execute: {aRPC.Assembly}.{aRPC.Class}.{aRPC.Method}");
            ms = Cntx.ModelSource;
            rpc = aRPC;
            // парсинг входных атрибутов RPC
            arguments.ReadFromXml(aRPC.Arg);
            try
            {
                if (ms.DB != null)
                    ms.DB.SetDataFormat();
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }
            if (arguments["logverbose"] != null)
                bLogVerbose = true;
            if (Cntx.ModelSource.DB == null)
                throw new Exception(Tr.Translate("Database object is set to null."));
            if (aRPC.IsRemote)
            {
                RemoteProcedureCallManager rpcManager = new RemoteProcedureCallManager(ms.DB);
                rpcManager.Init();
                // регистрация процесса в базе
                rpcManager.RegisterNewJob(aRPC.Uid, (aRPC.Assembly + "." + aRPC.Class + "." + aRPC.Method));
            }
        }
        /// <summary>
        /// Each step has its own try block, so a failure in one step, such as stopping the
        /// heartbeat, still lets the job be unregistered.
        /// </summary>
        protected virtual void EndExecute()
        {
            try
            {
                // возвращаем формат данных по умолчанию
                if (ms.DB != null)
                    ms.DB.SetDataFormat();
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }

            // остановка hb-таймера
            try { EndHartbeat(); }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }

            // выход из базы
            try
            {
                if (rpc.IsRemote)
                {
                    RemoteProcedureCallManager rpcManager = new RemoteProcedureCallManager(ms.DB);
                    rpcManager.UnregisterJob(rpc.Uid);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
        /// With an empty Uid it returns before anything is created, so logDB stays null and even
        /// the start message is not written. If any creation step fails for a remote call, the job
        /// still runs but its log entries are discarded.
        /// </summary>
        protected void StartLog()
        {
            if (string.IsNullOrEmpty(rpc.Uid))
                return;
            logTable = rpc.Uid;

            if (rpc.IsRemote) // выполнение задания в фоновом режиме
            {
                try
                {
                    string appId = ms.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;
                    // Uses the same driver, sub-type, access mode and connection string as ms.DB,
                    // so log inserts run in their own transactions on a second connection.
                    logDB = AlfaCore.AlfaDatabase.CreateDatabaseObject(ms.DB.DriverType, ms.DB.DriverSubType, ms.DB.AccessMode, appUniqueId: appId);
                    logDB.OpenConnection(ms.DB.LastConnectionString);
                    // Dropping the table first means RECIDs from logCounter, which start at 0,
                    // cannot collide with leftover rows.
                    logDB.DeleteTableIfExists(logTable);
                    // MESSAGE is 1902 characters wide, just above the 1900-character chunks
                    // WriteDB stores. For Uid J1 the statement ends with CONSTRAINT J1_PK PRIMARY
                    // KEY(RECID).
                    string statement = $"CREATE TABLE {logTable}(" +
                        $"\r\nRECID {ms.DB.GetColumnTypeSqlName(AlfaCore.AlfaDbColumnType.Integer, 0, true)}, " +
                        $"\r\nTIME {ms.DB.GetColumnTypeSqlName(AlfaCore.AlfaDbColumnType.Timestamp, 0, true)}, " +
                        $"\r\nJOBSTATUS {ms.DB.GetColumnTypeSqlName(AlfaCore.AlfaDbColumnType.String, 64, true)}, " +
                        $"\r\nMESSAGE {ms.DB.GetColumnTypeSqlName(AlfaCore.AlfaDbColumnType.String, 1902, true)},";
                    string constraint = logTable + "_PK";
                    statement += $"CONSTRAINT {constraint} PRIMARY KEY(RECID)";
                    statement += ")";
                    logDB.ExecuteSql(statement);
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.General, "Exception: " + e.Message);
                    if (logDB != null)
                    {
                        try { logDB.CloseConnection(); }
                        catch (System.Exception ex) { LogHelper.WriteDebug(QuanoLix.LogSubjects.General, "Exception: " + ex.Message); }
                        logDB = null;
                    }
                }
            }

            // пишем в ЛОГ информацию о начале выполнения задачи
            WriteInfo(Tr.Translate("Job has been started."));
        }
        /// <summary>
        /// The finishing entry is written while logDB is still open. The close happens under
        /// lockObject, so a heartbeat that is still running cannot write through logDB while it is
        /// being closed and nulled.
        /// </summary>
        protected void EndLog()
        {
            // пишем в ЛОГ информацию о завершении выполнения задачи
            Write(Tr.Translate("FINISHED"), Tr.Translate("Job has been finished."));

            lock (lockObject)
            if (logDB != null)
            {
                try
                {
                    try { logDB.CloseConnection(); }
                    catch (System.Exception ex)
                    {
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
                    }
                    logDB = null;
                }
                catch (System.Exception ex)
                {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// Example: 5 ms past 09:05:03 gives the short date followed by 09:05:03:005. The date part
        /// follows the current culture.
        /// </summary>
        protected string GetTimeStamp()
        {
            DateTime dt = DateTime.Now;
            return string.Format("{0} {1}:{2}:{3}:{4}",
                dt.ToShortDateString(),
                dt.Hour.ToString("D2"),
                dt.Minute.ToString("D2"),
                dt.Second.ToString("D2"),
                dt.Millisecond.ToString("D3")
            );
        }
        /// <summary>
        /// Maps each entry type to its translated label. NONE passes an empty type, which WriteDB
        /// stores without a JOBSTATUS value. Any type not listed writes nothing.
        /// </summary>
        public void Write(QuanoLix.AlfaLogEntryType anEntryType, string aMessage)
        {
            switch (anEntryType)
            {
                case QuanoLix.AlfaLogEntryType.ERROR: Write(Tr.Translate("ERROR"), aMessage); break;
                case QuanoLix.AlfaLogEntryType.WARNING: Write(Tr.Translate("WARNING"), aMessage); break;
                case QuanoLix.AlfaLogEntryType.INFO: Write(Tr.Translate("INFO"), aMessage); break;
                case QuanoLix.AlfaLogEntryType.NONE: Write("", aMessage); break;
                case QuanoLix.AlfaLogEntryType.BEGIN: Write(Tr.Translate("BEGIN"), aMessage); break;
                case QuanoLix.AlfaLogEntryType.END: Write(Tr.Translate("END"), aMessage); break;
            }
        }
        public void WriteInfo(string aMessage)
        {
            Write(Tr.Translate("INFO"), aMessage);
        }
        public void WriteWarning(string aMessage)
        {
            Write(Tr.Translate("WARNING"), aMessage);
        }
        public void WriteWarning(Exception ex)
        {
            Write(Tr.Translate("WARNING"), GetExceptionText(ex));
        }
        public void WriteError(string aMessage)
        {
            Write(Tr.Translate("ERROR"), aMessage);
        }
        /// <summary>
        /// Uses the EXCEPTION label, not ERROR. GetJobLogFromServer sets exit code 1 when it reads
        /// a row with status EXCEPTION.
        /// </summary>
        public void WriteError(Exception ex)
        {
            Write(Tr.Translate("EXCEPTION"), GetExceptionText(ex));
        }
        /// <summary>
        /// Follows InnerException down to the innermost exception and returns only its message and
        /// stack trace, each followed by CRLF. Outer messages are left out, and a null exception
        /// yields an empty string.
        /// </summary>
        public string GetExceptionText(Exception ex)
        {
            string text = "";
            while (ex != null)
            {
                if (ex.InnerException == null)
                {
                    text += ex.Message + "\r\n" + ex.StackTrace + "\r\n";
                    break;
                }
                ex = ex.InnerException;
            }
            return text;
        }
        /// <summary>
        /// Remote calls always go to the log table, whatever the verbose setting. Local calls skip
        /// INFO entries, heartbeats included, unless verbose mode is on, and are dropped if there
        /// is no log writer. The skip compares against the translated INFO label.
        /// </summary>
        public void Write(string aMsgType, string aMessage)
        {
            lock (lockObject)
            {
                if (rpc.IsRemote)
                {
                    WriteDB(aMsgType, aMessage);
                }
                else
                {
                    if (ms.Context.LogWriter != null)
                    {
                        if (!bLogVerbose && aMsgType.Equals(Tr.Translate("INFO")))
                            return;
                        ms.Context.LogWriter.Write(aMsgType, aMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Stores one message as one or more rows in a single transaction, which is committed only
        /// if ApplyChanges succeeds. Failures are logged and never thrown.
        /// </summary>
        public void WriteDB(string aMsgType, string aMessage)
        { // многопоточное исполнение
            if (logDB == null)
                return;

            // A 4000-character message becomes rows of 1900, 1900 and 200 characters, or eight
            // rows of 500 on Oracle_Odp. An empty message adds no rows.
            int maxmessage = 1900;
            if (logDB.DriverType == AlfaCore.AlfaDbDriverType.Oracle_Odp)
                maxmessage = 500;

            try
            {
                logDB.StartTransactionInternal();
                bool isCommited = false;
                AlfaCore.AlfaDbWriter dsw = null;
                try
                {
                    try
                    {
                        dsw = logDB.CreateWriter(AlfaCore.DbWriteOperation.Insert);
                        dsw.Open(logTable);
                        DateTime dt = DateTime.Now.ToUniversalTime();
                        for (int i = 0; i < aMessage.Length;)
                        {
                            int lmsg = Math.Min(maxmessage, aMessage.Length - i);
                            string message = aMessage.Substring(i, lmsg);
                            dsw.AddRecord();
                            // The counter advances even if the transaction later rolls back, which
                            // leaves RECID gaps. GetJobLogFromServer only asks for RECIDs above
                            // the last one it saw, so it skips such gaps.
                            dsw.PutIntField(0, logCounter++);
                            dsw.PutDateTimeField(1, dt);
                            if (!string.IsNullOrEmpty(aMsgType))// для вывода debug-информации, тип = ""
                                dsw.PutStringField(2, aMsgType);

                            dsw.PutStringField(3, message);
                            i += lmsg;
                        }
                        dsw.ApplyChanges();
                        isCommited = true;
                    }
                    catch (System.Exception ex)
                    {
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
                    }
                }
                finally
                {
                    if (dsw != null)
                        dsw.Close();
                    logDB.EndTransactionInternal(isCommited);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
        /// An existing timer is disposed first, so a second call replaces the heartbeat instead of
        /// adding another. The AutoResetEvent is passed only as timer state, which DoHartbeat does
        /// not read.
        /// </summary>
        protected virtual void StartHartbeat(string aHartbeatMessage)
        {
            lock (lockObject)
            {
                if (hbTimer != null)
                    EndHartbeat();

                hbMessage = aHartbeatMessage;

                // create the TimerCallback delegate
                TimerCallback timerCallback = new TimerCallback(DoHartbeat);
                var autoEvent = new AutoResetEvent(false);
                // start a timer that invokes DoHartbeat every 10 sec, with a 10-sec delay 
                hbTimer = new Timer(timerCallback, autoEvent, 10000, 10000);
            }
        }

        /// <summary>
        /// Returns at once if there is no timer, so EndExecute can call it even when the job has
        /// already stopped the heartbeat.
        /// </summary>
        protected virtual void EndHartbeat()
        {
            lock (lockObject)
            {
                if (hbTimer == null)
                    return;
                hbTimer.Dispose();
                hbTimer = null;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread each period and writes hbMessage as INFO, so Write drops
        /// heartbeats on a local run that is not verbose.
        /// </summary>
        protected void DoHartbeat(object aStateInfo)
        {
            lock (lockObject)
                Write(Tr.Translate("INFO"), hbMessage);
        }

        /// <summary>
        /// These explicit members are reached only through an IAlfaLogWriter reference and write to
        /// LogHelper, not to the job log. This string-typed overload only logs a warning and
        /// discards the message.
        /// </summary>
        void IAlfaLogWriter.Write(string anEntryType, string aMessage)
        {
            LogHelper.WriteWarning(QuanoLix.LogSubjects.General, "Method 'AlfaServerExecutable.Write' Not Implemented");
        }

        void IAlfaLogWriter.Write(QuanoLix.AlfaLogEntryType anEntryType, string aMessage)
        {
            switch (anEntryType)
            {
                case QuanoLix.AlfaLogEntryType.BEGIN: LogHelper.WriteInfo(QuanoLix.LogSubjects.General, aMessage); break;
                case QuanoLix.AlfaLogEntryType.END: LogHelper.WriteInfo(QuanoLix.LogSubjects.General, aMessage); break;
                case QuanoLix.AlfaLogEntryType.INFO: LogHelper.WriteInfo(QuanoLix.LogSubjects.General, aMessage); break;
                case QuanoLix.AlfaLogEntryType.ERROR: LogHelper.WriteError(QuanoLix.LogSubjects.General, aMessage); break;
                case QuanoLix.AlfaLogEntryType.WARNING: LogHelper.WriteWarning(QuanoLix.LogSubjects.General, aMessage); break;
                case QuanoLix.AlfaLogEntryType.NONE: LogHelper.WriteInfo(QuanoLix.LogSubjects.None, aMessage); break;
            }
        }

        void IAlfaLogWriter.WriteInfo(string anInfo)
        {
            LogHelper.WriteInfo(QuanoLix.LogSubjects.General, anInfo);
        }

        void IAlfaLogWriter.WriteWarning(string aWarning)
        {
            LogHelper.WriteWarning(QuanoLix.LogSubjects.General, aWarning);
        }

        void IAlfaLogWriter.WriteError(string anError)
        {
            LogHelper.WriteError(QuanoLix.LogSubjects.General, anError);
        }

        void IAlfaLogWriter.WriteError(Exception ex)
        {
            LogHelper.WriteError(QuanoLix.LogSubjects.General, ex.Message, ex);
        }
    }
}
