/*
 * Runs one job defined by an ADIF scheme and keeps the bookkeeping around it: a session row, a job
 * log, optional remote-job registration, a temporary folder and an optional step debugger.
 * EnterProcess prepares the database connection, opens the log writer, registers remote jobs and
 * inserts an ALFA_ADIF_SESSION row with status STARTED. ExitProcess undoes that and stamps the row
 * with the end time, final status and collected log. In between, derived classes normalize
 * arguments with ReadArguments and ValidateArgumentsAndGetDefaultValues, substitute them into
 * scheme SQL through GetSqlParams and GetParametrizedSql, and run commands through
 * ExecuteCommands, ExecuteDMLCommand and ExecuteSql. DebugProcess logs every step and, in debug
 * mode, blocks the worker thread until another thread answers through ContinueProcess, with
 * lockObject shared by that handshake and the in-use flag.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;

using QuanoLix;
using MibeNor;

using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Diagnostics;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore
{
	/// <summary>
	/// ADIF base process
	/// </summary>
	public abstract partial class ADIF_Process : AlfaExecutable, IDisposable
	{
        /// <summary>
        /// Values written to the session row's STATUS column: EnterProcess writes STARTED, and
        /// ExitProcess picks one of the other four from bHasErrors, the server-stopping check and
        /// the log writer's warning count.
        /// </summary>
        public const string STATUS_SUCCESS = "SUCCESS";
        public const string STATUS_WARNING = "WARNING";
        public const string STATUS_FAILED = "FAILED";
        public const string STATUS_EXECUTION_FORCEFULLY_TERMINATED = "EXECUTION_FORCEFULLY_TERMINATED";
        public const string STATUS_STARTED = "STARTED";

        /// <summary>
        /// Argument keys that belong to the console runner rather than to scheme parameters;
        /// ValidateArgumentsAndGetDefaultValues leaves these keys unprefixed. List.Contains
        /// compares them case-sensitively.
        /// </summary>
        internal static List<string> ConsoleParams = new List<string>() { "msalias", "alfaLoginName", "alfaLoginPassword",
            "logfile", "logverbose", "nologappend", "logpath", "logclear", "scheme", "schemefile", "heartbeat", "sendermail", "recipientmail",
            "waittime", "exportfile", "unzip", "importdir", "importfile" };

        /// <summary>
        /// Class names are resolved at run time with Cntx.FindClassByName; if the session class is
        /// not found, no session row is written and sessionRef stays Empty.
        /// </summary>
        public const string SESSION_CLASS = "ALFA_ADIF_SESSION";
        public const string SESSION_DETAIL_CLASS = "ALFA_ADIF_SESSION_DETAIL";
        public const string SESSION_CLASS_PROPNAME_USER = "USER";
        public const string SESSION_CLASS_PROPNAME_IDOC_FOLDER = "IDOC_FOLDER";
        public const string SESSION_CLASS_PROPNAME_IDOC_FILE = "IDOC_FILE";

        /// <summary>
        /// FOLDER_NAME is the root document folder GetAdifIDocFolder falls back to or creates;
        /// FOLDER_PATH is the prefix the upload methods use to find an earlier document with the
        /// same name and delete it first.
        /// </summary>
        public const string FOLDER_NAME = "ADIF_SYS";
        public const string FOLDER_PATH = "IDOC:\\ADIF_SYS\\";

        public const string EXECUTEDBY_ADIFCONSOLE = "ADIF Console";
        public const string EXECUTEDBY_EXPANDADIFDEBUGGER = "Expand ADIF Debugger";
        public const string EXECUTEDBY_MMUPDATE = "Meta-Model Update";
        public const string EXECUTEDBY_DBRESTORE = "Database Restore";
        public const string EXECUTEDBY_UI = "User Interface";
        public const string EXECUTEDBY_REST = "Rest API";
        public const string EXECUTEDBY_EVENTBUS = "Event Bus"; 
        public const string EXECUTEDBY_USERANONYMIZATION = "User Anonymization";
        public const string EXECUTEDBY_DATAANONYMIZATION = "Data Anonymization";

        /// <summary>
        /// Job handle: EnterProcess and ExitProcess read its Uid, start user, executing server and
        /// return value, and EndEvent writes the session log and exit code back into it.
        /// </summary>
        protected RemoteProcedureCall rpc = null;
        protected AlfaDbDriverType dbDriver;

        protected bool bDebugMode;
        protected AlfaDatabase db = null;
        /// <summary>
        /// Stays null if its constructor or Open fails in EnterProcess, so code that writes to it
        /// checks for null first.
        /// </summary>
        protected ADIF_LogWriter logWriter = null;

        protected ADIF_DebugInfo debugInfo = null;
        /// <summary>
        /// When set, DebugProcess pauses only for a call whose debug object is this same reference;
        /// it is cleared each time a pause begins.
        /// </summary>
        protected object breakPoint = null;

        /// <summary>
        /// Drives the final session status and the exit code EndEvent reports (1 with errors, 0
        /// without).
        /// </summary>
        protected bool bHasErrors = false;

        public abstract ADIF_Scheme BaseScheme { get; }

        protected string name = "";
        protected string iDocFile = "";
        protected string iDocFolder = "";

        protected bool bDeleteTempDir = true;

        protected ADIF_Arguments args = new ADIF_Arguments();
        /// <summary>
        /// Remains Empty until EnterProcess creates the session instance; ExitProcess issues its
        /// UPDATE only when this is non-empty.
        /// </summary>
        protected AlfaReference sessionRef = AlfaReference.Empty;

        protected string tempDir = "";

        protected bool bDebugException = true;
        /// <summary>
        /// Scheme name of the run that holds the lock, used only in the message LockProcess throws
        /// when it gives up waiting.
        /// </summary>
        private string RunningProcess = "";
        /// <summary>
        /// Guards InUse and RunningProcess in LockProcess and UnlockProcess, and the
        /// debugInfo/breakPoint handshake between the worker thread in DebugProcess and the caller
        /// of ContinueProcess.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Starts as true and is overwritten from the server options in SetContext;
        /// GetParametrizedSql applies it only when the scheme is in parameter
        /// backward-compatibility mode.
        /// </summary>
        public bool ValidateSqlInjection = true;

        /// <summary>
        /// Instance field, so LockProcess only serializes runs that share this same process object.
        /// </summary>
        private bool InUse = false;
        private bool disposedValue = false;

        public ADIF_Process()
		{
		}
        /// <summary>
        /// The base call must come first, because the next line reads the server options through
        /// Cntx.
        /// </summary>
        public override void SetContext(IAlfaContext aCntx)
        {
            base.SetContext(aCntx);

            ValidateSqlInjection = Cntx.ModelSource.Alias.ServerOptions.ValidateADIFParametersForSQLInjection;
        }

        public AlfaReference SessionRef
        {
            get
            {
                return sessionRef;
            }
            set
            {
                sessionRef = value;
            }
        }

        public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

        public bool DebugMode
        {
            get
            {
                return bDebugMode;
            }
            set
            {
                bDebugMode = value;
            }
        }

        public ADIF_LogWriter LogWriter
        {
            get
            {
                return logWriter;
            }
        }

        public bool ShouldDeleteTempDir
        {
            get
            {
                return bDeleteTempDir;
            }
            set
            {
                bDeleteTempDir = value;
            }
        }

        public ADIF_Arguments Arguments
        {
            get
            {
                return args;
            }
            set
            {
                args = value;
            }
        }

        public ADIF_DebugInfo DebugInfo { get => debugInfo; }
        public AlfaDatabase Database { get => db; }
        public string TempDir { get => tempDir; set => tempDir = value; }
        public bool HasErrors { get => bHasErrors; }

        /// <summary>
        /// Walks InnerException links down to the innermost exception; for A wrapping B wrapping C
        /// it returns C, and an exception with no inner one is returned as is.
        /// </summary>
        public static Exception GetException(Exception ex)
        {
            while (true)
            {
                if (ex.InnerException == null)
                {
                    return ex;
                }
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Makes the caller wait for up to WaitTime one-minute retries while another run holds this
        /// instance. With WaitTime 3 and the lock held, it sleeps three times (t goes 3, 2, 1, 0)
        /// and throws on the fourth check; with WaitTime 0 it throws at once. On success it marks
        /// the instance in use and records args.Scheme for the error message.
        /// </summary>
        protected void LockProcess(ADIF_Arguments args)
        {
            int t = args.WaitTime;
            while (true)
            {
                lock (lockObject)
                {
                    if (InUse)
                    {
                        if (t <= 0)
                        {
                            throw new ADIF_LockProcessException(String.Format(Tr.Translate("ADIF process '{0}' is already running"), RunningProcess));
                        }
                        Thread.Sleep((int)(60 * 1000));
                        t--;
                    }
                    else
                    {
                        InUse = true;
                        RunningProcess = args.Scheme;
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Must follow a successful LockProcess; otherwise every later LockProcess on this instance
        /// waits out its retries and then throws.
        /// </summary>
        protected void UnlockProcess()
        {
            lock (lockObject)
            {
                InUse = false;
                RunningProcess = "";
            }
        }

        /// <summary>
        /// Each stage sits in its own try block, so a failure in database setup, log opening or
        /// remote registration is only written to the debug log and does not prevent the session
        /// row from being created. The order is: database setup, log writer, remote registration,
        /// scheme name lookup, session row.
        /// </summary>
        protected void EnterProcess()
        {
            try
            {
                try
                {
                    if (db != null)
                    {
                        db.SetDataFormat();
                        // The command timeout is replaced only when the ADIFExecutionTimeout
                        // option has a value; ExitProcess calls RestoreCommandTimeout to undo
                        // this.
                        if (db.Alias.ServerOptions.ADIFExecutionTimeout.HasValue)
                        {
                            db.ReplaceCommandTimeout(TimeSpan.FromSeconds(db.Alias.ServerOptions.ADIFExecutionTimeout.Value));
                        }
                        // Opens the named system connection that ExitProcess later closes with
                        // CloseSystemConnection.
                        db.CreateSystemConnection(db.Alias.ServerOptions.ADIFExecutionTimeout, "adifConn");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
                }

                try
                {
                    logWriter = new ADIF_LogWriter(Cntx.ModelSource, rpc, args);
                    logWriter.IsVerboseMode = args.Verbose;
                    logWriter.Open();
                    logWriter.Write("START", String.Format(Tr.Translate("The ADIF scheme {0} with the job {1} has been started."), args.Scheme, rpc.Uid));
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
                }

                // Remote jobs are registered under rpc.Uid with an "Assembly.Class.Method" label;
                // ExitProcess unregisters the same Uid.
                if (rpc != null && rpc.IsRemote)
                {
                    RemoteProcedureCallManager rpcm = new RemoteProcedureCallManager(db);
                    rpcm.Init();
                    rpcm.RegisterNewJob(rpc.Uid, rpc.Assembly + "." + rpc.Class + "." + rpc.Method);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
            }

            // get the name of the scheme
            string schemeName = args.Scheme;
            // The scheme's display name replaces the identifier when the scheme can be read; any
            // read failure is ignored and the raw args.Scheme value is kept.
            try
            {
                ADIF_Scheme s = ADIF_SchemeManager.ReadScheme(this.Cntx, args.Scheme);
                if (s != null)
                {
                    schemeName = s.Name;
                }
            }
            catch (Exception)
            {
                // do nothing, we already have the scheme name
            }

            try
            {
                // Start time is captured before the transaction so it reflects the moment the
                // session begins.
                DateTime ds = DateTime.Now;

                AlfaClass c = Cntx.FindClassByName(SESSION_CLASS);
                if (c != null)
                {
                    // The insert runs in its own internal transaction; bOk turns true only after
                    // InsertInstances, so any exception ends the transaction with false.
                    db.StartTransactionInternal();

                    bool bOk = false;
                    try
                    {
                        // Reserves exactly one instance id for the new session row.
                        int aStartId = db.ReserveInstanceId(c.Id, 1);
                        AlfaInstance inst = c.CreateInstance(aStartId);
                        if (inst == null)
                        {
                            throw new AlfaSystemException(String.Format(Tr.Translate("Cannot create the instance '{0}'."), SESSION_CLASS));
                        }

                        // sessionRef is set before the insert, so ExitProcess will still try to
                        // update this reference even if the insert below fails.
                        sessionRef = inst.Reference;
                        inst.PutValue("SESSION_ID", rpc.Uid);
                        inst.PutValue("SESSION_TOKEN", args.SessionToken);
                        inst.PutValue("SCHEME_NAME", schemeName);
                        inst.PutValue("START_TIME", ds);
                        inst.PutValue("STATUS", STATUS_STARTED);
                        inst.PutValue("ARGUMENTS", args.GetUserArgsAsString(true));
                        inst.PutValue(SESSION_CLASS_PROPNAME_IDOC_FOLDER, args.IDocFolder);
                        inst.PutValue(SESSION_CLASS_PROPNAME_IDOC_FILE, args.IDocFile);
                        // EVENT is written only when a callback id was supplied; otherwise that
                        // column is left unset.
                        if (!AlfaReference.IsNullOrEmpty(args.EventCallbackID))
                        {
                            inst.PutValue("EVENT", args.EventCallbackID);
                        }

                        // User resolution falls back in three steps: the job's start user, then
                        // the current user's reference, then a lookup by the current user's name.
                        // Errors in the last step are ignored, so the USER column can end up
                        // empty.
                        AlfaReference userRef = rpc.StartUser;
                        if (AlfaReference.IsNullOrEmpty(userRef))
                        {
                            userRef = Cntx.GetCurrentUser().Reference;
                        }
                        if (AlfaReference.IsNullOrEmpty(userRef))
                        {
                            // try by full name
                            try
                            {
                                var user = Cntx.ModelSource.UserManager.ReadUser(Cntx.GetCurrentUser().Name);
                                if (user != null)
                                {
                                    userRef = user.Reference;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        inst.PutValue(SESSION_CLASS_PROPNAME_USER, userRef);

                        inst.PutValue("EXECUTEDBY", rpc.ExecutedBy);
                        inst.PutValue("EXECUTING_SERVER", rpc.ExecutingServer);
                        AlfaInstArray insts = new AlfaInstArray();
                        insts.Add(inst);
                        // The instance is stored through InsertInstances inside the transaction
                        // opened above; bOk is set only after this call succeeds.
                        db.InsertInstances(c, insts);

                        bOk = true;
                    }
                    finally 
                    {
                        db.EndTransactionInternal(bOk);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
            }
        }

        /// <summary>
        /// True only when the job has recorded an exception, runs on a named executing server, and
        /// that server reports it is stopping. Any error during the check is logged and treated as
        /// false.
        /// </summary>
        private bool IsExecutingServerStopping() 
        {
            try
            {
                return rpc != null && rpc.Exception != null && !String.IsNullOrEmpty(rpc.ExecutingServer) && AlfaServer.IsServerStopping();
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.ADIF, "IsExecutingServerStopping: " + e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// Ends the job in a fixed order: restore the connection settings, write the FINISHED line
        /// and capture the session log, unregister the remote job, rebuild indexes, send the end
        /// event, then update the session row. The row update has its own try block so failures
        /// earlier still leave a final status; alfaTR is stored in ALFA_TR, with null turned into
        /// an empty string.
        /// </summary>
        protected void ExitProcess(string alfaTR = "")
		{
            string sLog = "";
            try
            {
			    try
			    {
                    // Connection settings are reset only when a connection exists, mirroring the
                    // setup done in EnterProcess.
                    if (db != null && db.Connection != null)
				    {
                        db.SetDataFormat();
                        db.RestoreCommandTimeout();
                        db.CloseSystemConnection();
                    }
                } 
                catch (Exception e)
			    {
                    LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
			    }

			    if (logWriter != null)
			    {
                    // The shutdown message is written before FINISHED so that it ends up in the
                    // captured session log.
                    if (bHasErrors)
                    {
                        if (IsExecutingServerStopping())
                        {
                            logWriter.WriteError(Tr.Translate("The job has been terminated in the context of a server shutdown."));
                        }
                    }
                    logWriter.Write("FINISHED", String.Format(Tr.Translate("The job for the ADIF scheme {0} has been finished."), args.Scheme));
                    // The log text is taken before Close, because it is what the session row's LOG
                    // column and EndEvent receive.
                    sLog = logWriter.GetSessionLog();
				    logWriter.Close();
			    }

                if (rpc != null && rpc.IsRemote)
                {
                    RemoteProcedureCallManager rpcm = new RemoteProcedureCallManager(db);
                    rpcm.UnregisterJob(rpc.Uid);
                }

                // Runs even after a failed job, since it only depends on the scheme's table usage
                // and the arguments.
                RebuildIndices();

                // EndEvent is called only when no event callback id was given; with a callback id
                // set, this step is skipped.
                if (string.IsNullOrWhiteSpace(args.EventCallbackID))
                {
                    EndEvent(sLog);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
            }

            try
            {
                // End time is formatted as a driver-specific SQL literal and inserted into the
                // statement text unquoted.
                string sDT = AlfaSql.GetDateTimeSql(DateTime.Now, this.Cntx.ModelSource.DB.DriverType);

                // Precedence: errors during a server shutdown give
                // EXECUTION_FORCEFULLY_TERMINATED, other errors give FAILED, no errors but at
                // least one logged warning give WARNING, and otherwise the status is SUCCESS.
                string sStatus = STATUS_SUCCESS;
                if (bHasErrors && IsExecutingServerStopping())
                {
                    sStatus = STATUS_EXECUTION_FORCEFULLY_TERMINATED;
                }
                else if (bHasErrors)
                {
                    sStatus = STATUS_FAILED;
                }
                else if (logWriter.Warnings.Count > 0)
                {
                    sStatus = STATUS_WARNING;
                }

                bool bOk = false;
                AlfaClass sessionClass = Cntx.FindClassByName(SESSION_CLASS);
                if (sessionClass != null && !sessionRef.IsEmpty)
                {
                    db.StartTransactionInternal();

                    bOk = false;
                    try
                    {
                        try
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine($"UPDATE {sessionClass.DBTableName} SET");
                            sb.AppendLine($"END_TIME = {sDT},");
                            sb.AppendLine($"STATUS = '{sStatus}',");
                            // Log and ALFA_TR text pass through AlfaSql.GetSqlString before being
                            // quoted; the status comes only from the constants above.
                            sb.AppendLine($"LOG = '{AlfaSql.GetSqlString(sLog)}',");
                            sb.AppendLine($"ALFA_TR = '{AlfaSql.GetSqlString(alfaTR ?? "")}'");
                            // IDOC_FILE is rewritten only for a successful local run with default
                            // document storage. An empty iDocFile becomes "-" because EndsWith("")
                            // is true for any string and would suppress the update. Example:
                            // iDocFile "" and ReturnValue "C:\tmp\out.zip" do not match, so
                            // IDOC_FILE is set to 'out.zip'.
                            if (sStatus == STATUS_SUCCESS && rpc != null && !rpc.IsRemote)
                            {
                                try
                                {
                                    if (Cntx.ModelSource.Alias.DocStorageType == DocStorageType.DefaultIDocFolder)
                                    {
                                        string fileName = this.iDocFile;
                                        if (String.IsNullOrEmpty(fileName))
                                        {
                                            fileName = "-";
                                        }

                                        if (!String.IsNullOrEmpty(rpc.ReturnValue) && !rpc.ReturnValue.EndsWith(fileName))
                                        {
                                            FileInfo fInfo = new FileInfo(rpc.ReturnValue);
                                            if (fInfo != null)
                                            {
                                                // Only the bare file name is stored, with single
                                                // quotes doubled for the SQL literal.
                                                string fName = fInfo.Name.Replace("'", "''");
                                                sb.AppendLine($", IDOC_FILE = '{fName}' ");
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogHelper.WriteDebug(LogSubjects.Data, e.Message, e);
                                }
                            }

                            sb.AppendLine($"WHERE REFSTR = {sessionRef.ToSqlString()}");
                            // A row already marked EXECUTION_FORCEFULLY_TERMINATED keeps that
                            // status; the UPDATE does not match it.
                            sb.AppendLine($" AND STATUS != '{ADIF_Process.STATUS_EXECUTION_FORCEFULLY_TERMINATED}'");
                            string sql = sb.ToString();
                            db.ExecuteSql(sql);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteError(LogSubjects.ADIF, "ADIF.ExitProcess", e);
                        }
                        // Set even when the UPDATE itself failed and was logged above, so the
                        // transaction is ended with true in both cases.
                        bOk = true;
                    }
                    finally 
                    {
                        db.EndTransactionInternal(bOk);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
            }

        }

        /// <summary>
        /// Index rebuild covers the scheme's own table usage plus the read, write and index tables
        /// named in the arguments, with the user arguments passed along as parameters.
        /// </summary>
        protected void RebuildIndices()
        {
            var indexTablesUsage = new DatabaseTablesUsage();
            indexTablesUsage.Add(this.BaseScheme.TablesUsage);
            indexTablesUsage.Add(args.ReadTables, args.WriteTables, args.IndexTables);
            Dictionary<string, string> parameters = args.UserArgs.ToDictionary();
            this.Cntx.ModelSource.RebuildTableIndices(indexTablesUsage, parameters);
        }

        /// <summary>
        /// With a REST service configured, the end of the job is reported as a callback carrying
        /// the credentials, error flag and log. Otherwise the log and exit code (1 for errors, 0
        /// otherwise) are stored on the job handle for the caller to read.
        /// </summary>
        protected void EndEvent(string sessionLog)
        {
            if (!String.IsNullOrWhiteSpace(args.EventRestService))
            {
                Cntx.ModelSource.EventManager.SendEventCallback(args.EventCallbackID, args.EventRestService, args.EventRestUserName, args.EventRestPassword, bHasErrors, sessionLog);
            }
            else
            {
                rpc.Log = sessionLog;
                rpc.ExitCode = bHasErrors ? 1 : 0;
            }
        }

        /// <summary>
        /// Parses the XML argument string and, as a side effect, sets the iDocFile and iDocFolder
        /// fields used for uploads and the session row. A non-blank folder gets a trailing
        /// backslash, so "IDOC:\X" becomes "IDOC:\X\". The caller is responsible for storing the
        /// returned object in args.
        /// </summary>
        protected virtual ADIF_Arguments ReadArguments(string anArg)
        {
            ADIF_Arguments a = new ADIF_Arguments();
            a.ReadFromXml(anArg);
            iDocFile = a.IDocFile.Trim();
            iDocFolder = a.IDocFolder.Trim();
            if (!String.IsNullOrWhiteSpace(iDocFolder) && !iDocFolder.EndsWith("\\"))
            {
                iDocFolder += "\\";
            }

            return a;
        }

        protected virtual AlfaStrArray ValidateArgumentsAndGetDefaultValues(ADIF_Arguments args, ADIF_Scheme aScheme)
        {
            AlfaStrArray msgs = new AlfaStrArray();
            AlfaParameterDefArray aParams = aScheme.Parameters;

            // AllKeys is taken once before the loop, so keys added or removed inside it do not
            // change which keys are visited.
            foreach (string key in args.UserArgs.AllKeys)
            {
                string aParamName = key;
                string aParamValue = args.UserArgs[aParamName];

                // The report base-artifact selector key is treated as the parameter BASE from here
                // on.
                if (aParamName == AlfaReport.BASEARTIFACTSELECTOR)
                {
                    aParamName = "BASE";
                }

                // Keys already in "@" form and console options are left exactly as they are.
                if (aParamName.StartsWith("@") || ConsoleParams.Contains(aParamName))
                {
                    continue;
                }

                // For BASE, an existing "@BASE" wins while the plain BASE value is empty (the
                // plain key is then left in place); a non-empty BASE replaces it. Example: BASE=""
                // with @BASE="X" keeps @BASE="X"; BASE="Y" removes @BASE and then adds @BASE="Y".
                if (aParamName == "BASE" && args.UserArgs.ContainsKey("@" + aParamName))
                {
                    if (String.IsNullOrEmpty(aParamValue))
                    {
                        continue;
                    }
                    else
                    {
                        args.UserArgs.Remove("@" + aParamName);
                    }
                }

                // NameValueCollection.Add appends to an existing key, so for a non-BASE key whose
                // "@" form already exists the two values end up comma-joined, e.g. "a" and "b"
                // give "a,b". The plain key is removed afterwards.
                args.UserArgs.Add("@" + aParamName, aParamValue);
                args.UserArgs.Remove(aParamName);
            }

            // Key matching against parameter names ignores case but uses the key as stored,
            // including its "@" prefix; keys with no matching parameter and blank values are not
            // checked.
            int i1 = 0;
            while (i1 < args.UserArgs.Count)
            {
                string aParamName = args.UserArgs.GetKey(i1);
                AlfaParameterDef aParam = aParams.Find(p => {
                    return p.Name.Equals(aParamName, StringComparison.InvariantCultureIgnoreCase);
                });

                if (aParam != null)
                {
                    string argValue = args.UserArgs[aParamName];
                    if (! String.IsNullOrWhiteSpace(argValue))
                    {
                        AlfaValue v = AlfaValue.MakeValue(aParam.Type);
                        // Boolean arguments accept "0" and "1" as false and true; text arguments
                        // turn the two-character sequence \r\n into a real line break before
                        // parsing.
                        if (aParam.Type == AlfaValueType.Boolean)
                        {
                            if (argValue == "0")
                            {
                                argValue = "false";
                            }
                            else if (argValue == "1")
                            {
                                argValue = "true";
                            }
                        }
                        else if (aParam.Type == AlfaValueType.Text)
                        {
                            argValue = argValue.Replace("\\r\\n", "\r\n");
                        }
                        // Only the parse result is used: an unparseable value adds a message, and
                        // the argument itself is left unchanged.
                        v.Set(argValue);
                        if (!v.Defined())
                        {
                            msgs.Add(String.Format(Tr.Translate("Wrong parameter '{0}' value type"), aParamName));
                        }
                    }
                }

                i1++;
            }

            // argValue is read before the default is written, so a mandatory parameter left blank
            // is reported as missing even when a default was filled in just before.
            for (int i = 0; i < aParams.Count; i++)
            {
                AlfaParameterDef aParam = aParams[i];
                string argValue = args.UserArgs[aParam.Name];
                if (String.IsNullOrWhiteSpace(argValue) && aParam.DefaultValue.Defined())
                {
                    string str = aParam.DefaultValue.Datum.ToString();
                    args.UserArgs[aParam.Name] = str;
                }
                if (String.IsNullOrWhiteSpace(argValue) && aParam.Mandatory)
                {
                    msgs.Add(String.Format(Tr.Translate("Parameter '{0}' value not defined"), aParam.Name));
                }
            }

            return msgs;
        }

        public NameValueCollection GetSqlParams()
        {
            // This local is the same collection as this.args.UserArgs, so the "NULL" values filled
            // in by the next loop are both kept in the arguments and read by the second loop.
            NameValueCollection args = this.args.UserArgs;
            AlfaParameterDefArray aParams = BaseScheme.Parameters;
            for (int i = 0; i < aParams.Count; i++)
            {
                AlfaParameterDef aParam = aParams[i];
                // Every declared parameter left blank is set to the literal NULL, so placeholders
                // for it are replaced by SQL NULL rather than left unreplaced.
                if (String.IsNullOrWhiteSpace(this.args.UserArgs[aParam.Name]))
                {
                    this.args.UserArgs[aParam.Name] = "NULL";
                }
            }

            NameValueCollection args2 = new NameValueCollection();
            for (int i = 0; i < args.Count; i++)
            {
                string aParamName = args.GetKey(i);
                string aParamValue = args[aParamName];
                // Empty values are dropped from the result, so their placeholders receive no
                // substitution.
                if (String.IsNullOrEmpty(aParamValue))
                {
                    continue;
                }

                if (!aParamName.StartsWith("@"))
                {
                    aParamName = "@" + aParamName;
                }
                if (BaseScheme.ParamBackwardCompatibilityMode)
                {
                    args2[aParamName] = AlfaSql.GetSqlString(aParamValue);
                }
                else
                {
                    if (aParamValue != "NULL")
                    {
                        // Lookup uses the "@"-prefixed name; a key without a parameter definition
                        // is skipped entirely in this mode.
                        AlfaParameterDef p = BaseScheme.Parameters[aParamName];
                        if (p == null)
                        {
                            continue;
                        }
                        switch (p.Type)
                        {
                            case AlfaValueType.String:
                            case AlfaValueType.Date:
                                {
                                    aParamValue = "'" + AlfaSql.GetSqlString(aParamValue) + "'";
                                    break;
                                }
                            case AlfaValueType.Text:
                                {
                                    AlfaStrArray arr = new AlfaStrArray();
                                    aParamValue = aParamValue.Replace("\\r\\n", "\r\n");
                                    arr.SetFromText(aParamValue);
                                    aParamValue = "";
                                    for (int j = 0; j < arr.Count; j++)
                                    {
                                        if (j > 0)
                                        {
                                            aParamValue += ",";
                                        }
                                        aParamValue += "'" + AlfaSql.GetSqlString(arr[j]) + "'";
                                    }
                                    break;
                                }
                        }
                    }
                    args2[aParamName] = aParamValue;
                }
            }

            return args2;
        }
        /// <summary>
        /// Injection validation runs only when the server option is on and the scheme uses
        /// backward-compatibility parameters, the only mode where values are not quoted by type.
        /// Each call rebuilds the parameter list, which again fills blank parameters with NULL.
        /// </summary>
        public string GetParametrizedSql(string aSql)
        {
            bool validateSqlInjection = ValidateSqlInjection && BaseScheme.ParamBackwardCompatibilityMode;
            var parameters = GetSqlParams();
            
            return AlfaSql.GetParametrizedSql(this.Cntx.ModelSource, aSql, new AlfaRefArray() { AlfaReference.Empty }, AlfaReference.Empty, parameters, validateSqlInjection);
        }

        /// <summary>
        /// Creates a fresh GUID-named folder under the runtime temp path, first deleting any folder
        /// that already has that name, and returns its full path. It does not set tempDir, so the
        /// caller must store the result for DeleteTempDirectory to find it.
        /// </summary>
        protected virtual string CreateTmpDir()
        {
            string tmpGuid = AlfaGuid.New() + "\\";
            DirectoryInfo fInfo = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath + tmpGuid);
            if (fInfo.Exists)
            {
                FileInfo[] fInfos = fInfo.GetFiles();
                foreach (FileInfo f in fInfos)
                {
                    f.Delete();
                }
                fInfo.Delete(true);
            }
            fInfo = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath);
            fInfo = fInfo.CreateSubdirectory(tmpGuid);

            LogHelper.WriteDebug(LogSubjects.ADIF, "Full temporary folder path " + fInfo.FullName);

            return fInfo.FullName;
        }

        /// <summary>
        /// Does nothing when tempDir is empty or the folder is missing; errors while deleting are
        /// only written to the debug log.
        /// </summary>
        public virtual void DeleteTempDirectory()
        {
            try
            {
                if (String.IsNullOrEmpty(tempDir))
                {
                    return;
                }
                DirectoryInfo fInfo = new DirectoryInfo(tempDir);
                if (!fInfo.Exists)
                {
                    return;
                }
                FileInfo[] fInfos = fInfo.GetFiles();
                foreach (FileInfo f in fInfos)
                {
                    f.Delete();
                }
                fInfo.Delete(true);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
            }
        }

        /// <summary>
        /// Logs one step and may pause there. The job log receives the text, data sets and strings
        /// only in verbose mode, while exceptions are always written. The system log receives
        /// exceptions as errors and other messages at the given level. Only in debug mode does the
        /// method then publish debugInfo and wait until ContinueProcess supplies a return code.
        /// </summary>
        public virtual void DebugProcess(object aDebugObject, string anInfo, object aRes, LogLevelDepth logLevel = LogLevelDepth.Debug)
        {
            if (logWriter != null && logWriter.IsOpen)
            {
                try
                {
                    if (this.logWriter.IsVerboseMode)
                    {
                        logWriter.Write("DEBUG_INFO", anInfo);
                    }
                    if (this.logWriter.IsVerboseMode && aRes != null && aRes is AlfaDataSet)
                    {
                        logWriter.WriteDataSet((AlfaDataSet)aRes);
                    }
                    if (this.logWriter.IsVerboseMode && aRes != null && aRes is string)
                    {
                        logWriter.WriteData((string)aRes);
                    }
                    if (aRes != null && aRes is Exception)
                    {
                        Exception e = (Exception)aRes;
                        logWriter.WriteData(ADIF_SchemeManager.GetExceptionText(e));
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
                }
            }

            // An exception result is always logged as an error, regardless of the logLevel
            // argument.
            if (aRes != null && aRes is Exception)
            {
                Exception e = (Exception)aRes;
                LogHelper.WriteError(LogSubjects.ADIF, ADIF_SchemeManager.GetExceptionText(e));
            }
            else
            {
                switch (logLevel)
                {
                    case LogLevelDepth.Debug:
                        LogHelper.WriteDebug(LogSubjects.ADIF, anInfo);
                        break;
                    case LogLevelDepth.Error:
                        LogHelper.WriteError(LogSubjects.ADIF, anInfo);
                        break;
                    case LogLevelDepth.Warning:
                        LogHelper.WriteWarning(LogSubjects.ADIF, anInfo);
                        break;
                    default:
                        LogHelper.WriteInfo(LogSubjects.ADIF, anInfo);
                        break;
                }
            }

            if (!bDebugMode)
            {
                return;
            }

            // With a breakpoint object set, calls for any other debug object run straight through;
            // a null breakpoint pauses at the next call.
            if (breakPoint != null && breakPoint != aDebugObject)
            {
                return;
            }
            breakPoint = null;
            lock (lockObject)
            {
                // Publishing debugInfo under the lock is what HasDebugInfo detects; the worker
                // then polls every 100 ms for a return code.
                debugInfo = new ADIF_DebugInfo(aDebugObject, anInfo, aRes);
            }
            while (true)
            {
                lock (lockObject)
                {
                    // Continue resumes, DetachDebugger resumes with debug mode switched off, and
                    // Abort also switches debug mode off and throws when bDebugException is set.
                    // Any other return code keeps the loop waiting.
                    switch (debugInfo.ReturnCode)
                    {
                        case ADIF_DebugReturnCode.Continue:
                            debugInfo = null;
                            return;
                        case ADIF_DebugReturnCode.Abort:
                            debugInfo = null;
                            bDebugMode = false;
                            if (this.bDebugException)
                            {
                                throw new AlfaCoreException(Tr.Translate("Import has been terminated."));
                            }
                            return;
                        case ADIF_DebugReturnCode.DetachDebugger:
                            debugInfo = null;
                            bDebugMode = false;
                            return;
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Has an effect only while DebugProcess is waiting; the breakpoint given here decides
        /// where the next pause happens.
        /// </summary>
        public void ContinueProcess(ADIF_DebugReturnCode aRetCode, object aBreakPoint)
        {
            lock (lockObject)
            {
                if (debugInfo != null)
                {
                    debugInfo.ReturnCode = aRetCode;
                    breakPoint = aBreakPoint;
                }
            }
        }

        /// <summary>
        /// Lets the debugger side poll whether the worker is currently paused in DebugProcess.
        /// </summary>
        public bool HasDebugInfo()
        {
            lock (lockObject)
            {
                if (debugInfo != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An explicit iDocFolder must already exist, or an exception is thrown. Without one, the
        /// root ADIF_SYS folder is used and created on first use.
        /// </summary>
        public AlfaReference GetAdifIDocFolder()
        {
            DocNodeInfo folder = null;

            if (!String.IsNullOrWhiteSpace(iDocFolder))
            {
                folder = this.Cntx.ModelSource.DocManager.FindFolderByPath(iDocFolder);
                if (folder == null)
                {
                    throw new AlfaCoreException(String.Format(Tr.Translate("The document folder '{0}' does not exist."), iDocFolder));
                }
            }
            else
            {
                folder = this.Cntx.ModelSource.DocManager.FindFolderByName(null, FOLDER_NAME);
                if (folder == null)
                {
                    folder = this.Cntx.ModelSource.DocManager.CreateFolder(null, FOLDER_NAME);
                    if (folder == null)
                    {
                        throw new AlfaCoreException(String.Format(Tr.Translate("The document folder '{0}' does not exist."), FOLDER_NAME));
                    }
                }
            }

            return folder.Reference;
        }

        /// <summary>
        /// The local path is upper-cased and used both to read the file and to name the document,
        /// so "c:\t\out.zip" is looked up as IDOC:\ADIF_SYS\OUT.ZIP. A document already there is
        /// deleted before the upload, and the uploaded node is returned.
        /// </summary>
        public DocNodeInfo UploadZipFile(string aFullFileName)
        {
            string aFullFileNameUpper = aFullFileName.ToUpperInvariant();
            var folderRef = GetAdifIDocFolder();

            DocNodeInfo folder = new DocNodeInfo(DocNodeType.Folder, folderRef);

            FileInfo fInfo = new FileInfo(aFullFileNameUpper);
            DocNodeInfo doc = this.Cntx.ModelSource.DocManager.FindDocumentByPath(FOLDER_PATH + fInfo.Name);
            if (doc != null)
            {
                this.Cntx.ModelSource.DocManager.DeleteDocument(doc);
            }
            return this.Cntx.ModelSource.DocManager.UploadDocument(folder, aFullFileNameUpper, (AlfaInstArray)null, default(DateTime?), (string)null, (AlfaReference)null);
        }

        /// <summary>
        /// Same replace-then-upload steps as the overload above, but stores the document under
        /// aDocName and returns nothing.
        /// </summary>
        public void UploadZipFile(string aFullFileName, string aDocName)
        {
            string aFullFileNameUpper = aFullFileName.ToUpperInvariant();
            var folderRef = GetAdifIDocFolder();

            DocNodeInfo folder = new DocNodeInfo(DocNodeType.Folder, folderRef);

            FileInfo fInfo = new FileInfo(aFullFileNameUpper);
            DocNodeInfo doc = this.Cntx.ModelSource.DocManager.FindDocumentByPath(FOLDER_PATH + fInfo.Name);
            if (doc != null)
            {
                this.Cntx.ModelSource.DocManager.DeleteDocument(doc);
            }

            this.Cntx.ModelSource.DocManager.UploadDocument(folder, aFullFileNameUpper, aDocName, default(DateTime?), (AlfaReference)null);
        }

        /// <summary>
        /// Stream variant: aFileName is used without upper-casing to find the document to replace,
        /// and the upload is stored as aDocName.
        /// </summary>
        public void UploadStream(Stream aStream, string aFileName, string aDocName)
        {
            var folderRef = GetAdifIDocFolder();
            DocNodeInfo folder = new DocNodeInfo(DocNodeType.Folder, folderRef);
            DocNodeInfo doc = this.Cntx.ModelSource.DocManager.FindDocumentByPath(FOLDER_PATH + aFileName);
            if (doc != null)
            {
                this.Cntx.ModelSource.DocManager.DeleteDocument(doc);
            }

            this.Cntx.ModelSource.DocManager.UploadDocument(folder, aStream, aDocName);
        }

        /// <summary>
        /// Zips only the files directly inside the folder, without subfolders, with entry paths
        /// relative to it. It throws when the folder is missing or holds no files.
        /// </summary>
        public void ZipDirectory(string aDirName, string aFullZipFileName)
        {
            DirectoryInfo dInfo = new DirectoryInfo(aDirName);
            if (!dInfo.Exists)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Directory '{0}' does not exist."), aDirName));
            }

            AlfaStrArray files = new AlfaStrArray();
            FileInfo[] f = dInfo.GetFiles();
            if (f == null || f.Length == 0)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Directory '{0}' does not contain files."), aDirName));
            }
            for (int i = 0; i < f.Length; i++)
            {
                files.Add(f[i].FullName);
            }

            FileInfo fInfoZip = new FileInfo(aFullZipFileName);

            ZipUtils.UpdateZipFileWithRelativePath(aFullZipFileName, files.GetAsArray(), dInfo.FullName, "", null);
        }

        /// <summary>
        /// Reserves aCount consecutive instance ids for the class through the model source.
        /// </summary>
        public int ReserveInstanceId(AlfaClass aClass, int aCount)
		{
            return this.Cntx.ModelSource.ReserveInstanceId(aClass.Id, aCount);
        }

        /// <summary>
        /// Runs, in order, each entry method whose Type equals the execution type exactly
        /// (case-sensitive).
        /// </summary>
        public virtual void ExecuteMethods(ADIF_Entry anEntry, string anExecutaionType)
		{
            for (int i = 0; i < anEntry.Methods.Count; i++)
			{
                AlfaMethod aMeth = anEntry.Methods[i];
                if (!aMeth.Type.Equals(anExecutaionType))
				{
					continue;
				}

                ExecuteMethod(anEntry, aMeth);
			}
		}

        /// <summary>
        /// Calls the public method of the scheme's executable class that has the same name, passing
        /// this process and the entry, on the scheme's executable object. With no executable class
        /// it returns silently after logging. A missing method throws, and exceptions from the call
        /// arrive wrapped by reflection, which GetException can unwrap.
        /// </summary>
        public virtual void ExecuteMethod(ADIF_Entry anEntry, AlfaMethod aMethod)
		{
            string sMsg = String.Format(Tr.Translate("Try to execute {0} : {1}"), aMethod.Name, aMethod.Type);
            DebugProcess(aMethod, sMsg, null, LogLevelDepth.Debug);

            ADIF_Scheme aScheme = anEntry.Scheme;
            if (aScheme.ExecutableClass == null)
			{
                return;
			}

            MethodInfo mInfo = anEntry.Scheme.ExecutableClass.GetMethod(aMethod.Name);
            if (mInfo == null)
			{
                throw new AlfaCoreException(String.Format(Tr.Translate("The method {0} {1} {2} has not been found."),
                    aScheme.AssemblyName, aScheme.AssemblyClass, aMethod.Name));
			}
            Object[] aParams = new Object[2];
            aParams[0] = this;
            aParams[1] = anEntry;
            mInfo.Invoke(aScheme.Executable, aParams);
		}

        /// <summary>
        /// Runs only DML statements and stored procedures, in list order; DDL commands are handled
        /// by ExecuteEntryDDLCommands.
        /// </summary>
        public virtual void ExecuteCommands(ADIF_SqlCommandArray aCommands)
        {
            ExecuteCommands(aCommands, this.db);
        }

        public virtual void ExecuteCommands(ADIF_SqlCommandArray aCommands, AlfaDatabase aDB)
        {
            for (int i = 0; i < aCommands.Count; i++)
            {
                ADIF_SqlCommand aCmd = aCommands[i];
                if (!aCmd.IsActive) { continue; }

                switch (aCmd.CommandType)
                {
                    case ADIF_SqlCommandType.DMLStatement:
                        ExecuteDMLCommand(aCmd, aDB);
                        break;

                    case ADIF_SqlCommandType.StoredProcedure:
                        ExecuteStoredProcedureCommand(aCmd, aDB);
                        break;
                }
            }
        }

        public virtual void ExecuteDDLCommand(ADIF_SqlCommand aCmd)
        {
            ExecuteDDLCommand(aCmd, this.db);
        }

        /// <summary>
        /// The command text is chosen by this process's database driver, not by aDB's, and is
        /// trimmed and parameterized before it runs. Execution goes through ExecuteSql, so the
        /// command's IgnoreErrors flag applies.
        /// </summary>
        public virtual void ExecuteDDLCommand(ADIF_SqlCommand aCmd, AlfaDatabase aDB)
        {
            if (!aCmd.IsActive) { return; }

            string sqlStr = aCmd.GetDriverSpecificText(db.DriverType).Trim();
            if (String.IsNullOrEmpty(sqlStr)) { return; }

            sqlStr = GetParametrizedSql(sqlStr);

            string sMessage= String.Format(Tr.Translate("Execute DDL Command '{0}'"), aCmd.Name) + ":\r\n" + sqlStr;
            DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

            ExecuteSql(aCmd, sqlStr, aDB);
        }

        public virtual void ExecuteStoredProcedureCommand(ADIF_SqlCommand aCmd)
        {
            ExecuteStoredProcedureCommand(aCmd, this.db);
        }

        /// <summary>
        /// Runs a stored procedure either without parameters, or with one named parameter whose
        /// value must not be blank. The procedure name is not parameterized, and failures are
        /// logged and then rethrown.
        /// </summary>
        public virtual void ExecuteStoredProcedureCommand(ADIF_SqlCommand aCmd, AlfaDatabase aDB)
        {
            if (!aCmd.IsActive) { return; }

            string sqlStr = aCmd.GetDriverSpecificText(db.DriverType).Trim();
            if (String.IsNullOrEmpty(sqlStr)) { return; }

            string sMessage = "";
            string paramName = aCmd.SpParamName.Trim();
            if (String.IsNullOrEmpty(paramName))
            {
                sMessage = String.Format(Tr.Translate("Execute Stored Procedure '{0}': {1}."), aCmd.Name, sqlStr);
                DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

                try
                {
                    aDB.ExecuteStoredProcedure(sqlStr);
                }
                catch (Exception e)
                {
                    sMessage = "\r\n" + String.Format(Tr.Translate("Error caused by execution of stored procedure {0}: {1}. {2}"), aCmd.Name, sqlStr, e.Message);
                    DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);
                    throw;
                }
            }
            else
            {
                string paramValue = aCmd.SpParamValue.Trim();
                if (String.IsNullOrEmpty(paramValue))
                {
                    sMessage = String.Format(Tr.Translate("Execute Stored Procedure {0}. Parameter {1} has no value defined."), aCmd.Name, paramName);
                    DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

                    // A named parameter with a blank value stops the job instead of calling the
                    // procedure.
                    throw new AlfaCoreException(sMessage);
                }

                sMessage = String.Format(Tr.Translate("Execute Stored Procedure {0}: {1} {2} = {3}"), aCmd.Name, sqlStr, paramName, paramValue);
                DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

                try
                {
                    aDB.ExecuteStoredProcedure(sqlStr, paramName, paramValue);
                }
                catch (Exception e)
                {
                    sMessage = "\r\n" + String.Format(Tr.Translate("Error caused by execution of stored procedure {0}: {1}. {2}"), aCmd.Name, sqlStr, e.Message);
                    DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);
                    throw;
                }
            }
        }

        public virtual void ExecuteEntryDDLCommands(ADIF_Entry anEntry)
        {
            ExecuteEntryDDLCommands(anEntry, this.db);
        }

        /// <summary>
        /// Runs only active DDL commands of type "OnStart", in list order, against the given
        /// database.
        /// </summary>
        public virtual void ExecuteEntryDDLCommands(ADIF_Entry anEntry, AlfaDatabase aDB)
        {
            for (int i = 0; i < anEntry.SqlCommands.Count; i++)
            {
                ADIF_SqlCommand aCmd = anEntry.SqlCommands[i];
                if (!aCmd.IsActive) { continue; }

                if (aCmd.CommandType != ADIF_SqlCommandType.DDLStatement) { continue; }

                if (! aCmd.Type.Equals("OnStart")) { continue; }

                ExecuteDDLCommand(aCmd, aDB);
            }
        }

        public virtual void ExecuteDMLCommand(ADIF_SqlCommand aCmd)
        {
            ExecuteDMLCommand(aCmd, this.db);
        }

        /// <summary>
        /// Dispatches on the command's result type: plain execution, a row-count check, a debug
        /// message, or a debug data set. Unknown types are ignored.
        /// </summary>
        public virtual void ExecuteDMLCommand(ADIF_SqlCommand aCmd, AlfaDatabase aDB)
        {
            if (!aCmd.IsActive) { return; }

            switch (aCmd.ResultType)
            {
                default:
                    break;

                case ADIF_SqlCommandRes.Undefined:
                    {
                        string sqlStr = aCmd.GetDriverSpecificText(db.DriverType).Trim();
                        sqlStr = GetParametrizedSql(sqlStr);
                        string sMessage = String.Format(Tr.Translate("Execute SQL Command {0}"), aCmd.Name) + ":\r\n" + sqlStr;
                        DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

                        // The empty check comes after parameterization and logging, so even an
                        // empty command shows up in the debug output.
                        if (String.IsNullOrEmpty(sqlStr)) { return; }
                        int nbr = ExecuteSql(aCmd, sqlStr, aDB);
                        sMessage = String.Format(Tr.Translate("Command returns {0} records."), nbr);
                        DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);
                        break;
                    }

                case ADIF_SqlCommandRes.PositiveCheck:
                case ADIF_SqlCommandRes.NegativeCheck:
                    {
                        string sqlStr = aCmd.GetDriverSpecificText(db.DriverType).Trim();
                        sqlStr = GetParametrizedSql(sqlStr);
                        string sMessage = String.Format(Tr.Translate("Execute SQL Check {0}"), aCmd.Name) + ":\r\n" + sqlStr;
                        DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

                        if (String.IsNullOrEmpty(sqlStr)) { return; }

                        AlfaDataSet aDS = GetDataSet(aCmd, sqlStr);
                        if (aDS != null)
                        {
                            // PositiveCheck passes when the query returns at least one row, and
                            // NegativeCheck when it returns none. A failed check throws
                            // ADIF_CommandCheckException with the command's parameterized message
                            // and passes the rows to the debugger.
                            bool bOk = aDS.Count > 0;
                            if (aDS.Count > 0)
                            {
                                aDS.CreateDefaultInfo();
                            }

                            if (aCmd.ResultType == ADIF_SqlCommandRes.NegativeCheck)
                            {
                                bOk = !bOk;
                            }
                            if (!bOk)
                            {
                                sMessage = GetParametrizedSql(aCmd.Message);
                                sMessage = String.Format(Tr.Translate("Check throws an exception '{0}'."), sMessage);
                                DebugProcess(aCmd, sMessage, aDS, LogLevelDepth.Debug);
                                throw new ADIF_CommandCheckException(sMessage);
                            }
                        }
                    }
                    break;

                case ADIF_SqlCommandRes.DebugMessage:
                    {
                        // Writes the parameterized message text; no SQL is run for this type.
                        string sMessage = aCmd.Name + " - " + GetParametrizedSql(aCmd.Message);
                        DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);
                        break;
                    }

                case ADIF_SqlCommandRes.DebugDataSet:
                    {
                        string sqlStr = aCmd.GetDriverSpecificText(db.DriverType).Trim();
                        sqlStr = GetParametrizedSql(sqlStr);
                        string sMessage = String.Format(Tr.Translate("Get dataset using {0}"), aCmd.Name) + ":\r\n" + sqlStr;
                        DebugProcess(aCmd, sMessage, null, LogLevelDepth.Debug);

                        if (String.IsNullOrEmpty(sqlStr)) { return; }
                        // The data set is only passed to DebugProcess, which writes it to the job
                        // log in verbose mode and offers it to the debugger.
                        AlfaDataSet aDS = GetDataSet(aCmd, sqlStr);
                        if (aDS != null)
                        {
                            aDS.CreateDefaultInfo();
                            sMessage = GetParametrizedSql(aCmd.Message);
                            DebugProcess(aCmd, sMessage, aDS, LogLevelDepth.Debug);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Drops and recreates the entry's temporary table in one internal transaction. It adds one
        /// column per attribute, extra _RT/_PT columns for formatted text, and a 32-character
        /// REFSTR column when the entry maps to a class.
        /// </summary>
        protected virtual void CreateTempDatabaseTable(ADIF_ImportEntry anEntry)
        {
            string tableName = anEntry.TempDBTable;

            bool bOk = false;
            db.StartTransactionInternal();
            try
            {
                db.DeleteTableIfExists(tableName);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("CREATE TABLE " + tableName + "(");

                for (int i = 0; i < anEntry.Attributes.Count; i++)
                {
                    ADIF_Attribute anAttr = anEntry.Attributes[i];

                    if (i > 0)
                    {
                        sb.AppendLine(",");
                    }

                    string r = GetColumnSqlString(anAttr);
                    sb.Append("    " + r);
                    sb.Append(AddRTPTColumns(anAttr));
                }						
                if (anEntry.Class != null)
                {
                    sb.AppendLine(",");
                    sb.Append("    REFSTR " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 32, true));
                }
                sb.AppendLine(")");

                string sString = sb.ToString();
                string sMessage = String.Format(Tr.Translate("Creating temporary database table for {0}."), anEntry.Name) + ":\r\n" + sString;
                DebugProcess(anEntry, sMessage, null, LogLevelDepth.Debug);

                ExecuteSql(anEntry, sString);
                bOk = true;
            }
            finally 
            {
                db.EndTransactionInternal(bOk);
            }
        }

        protected virtual string GetDownloadableResultCaption()
        {
            return String.Empty;
        }

        /// <summary>
        /// Extra columns are added only for Text attributes with an output text format. For
        /// DBColumn DESCR this yields ", DESCR_RT &lt;text type&gt; , DESCR_PT &lt;text type&gt;".
        /// </summary>
        protected string AddRTPTColumns(ADIF_Attribute anAttribute)
        {
            string result = String.Empty;
            if (anAttribute.DataType != ADIF_DataType.Text || anAttribute.OutputTextFormat == TextFormat.None)
            {
                return result;
            }

            result += $", {anAttribute.DBColumn}_RT {db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true)} ";
            result += $", {anAttribute.DBColumn}_PT {db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true)}";

            return result;
        }

        /// <summary>
        /// Maps the attribute type to a driver-specific column type. String columns get one
        /// character more than Size (50 becomes 51), references are 32-character strings, and
        /// unknown types fall back to a 4000-character Unicode string.
        /// </summary>
        protected virtual string GetColumnSqlString(ADIF_Attribute anAttr)
        {
            int nSize = anAttr.Size;
            switch (anAttr.DataType)
            {
                case ADIF_DataType.Reference:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 32, true);
                    }

                case ADIF_DataType.Integer:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true);
                    }

                case ADIF_DataType.Real:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true);
                    }

                case ADIF_DataType.String:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, nSize + 1, true);
                    }

                case ADIF_DataType.Date:
                case ADIF_DataType.DateTime:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true);
                    }

                case ADIF_DataType.Boolean:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true);
                    }

                case ADIF_DataType.Text:
                case ADIF_DataType.StringArray:
                    {
                        return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
                    }
            }

            return anAttr.DBColumn + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 4000, true);
        }

        /// <summary>
        /// Index names combine K_, the table name and a counter from ADIF_Import, which keeps
        /// repeated indexes on the same table distinct. A REFSTR index is created once for
        /// class-mapped entries, and declared indexes on exactly "REFSTR" are skipped.
        /// </summary>
        public virtual void CreateTableIndexes(ADIF_ImportEntry anEntry)
        {
            string sTempTable = anEntry.TempDBTable;

            if (anEntry.Class != null)
            {
                string sKey = "K_" + sTempTable + "_" + ADIF_Import.GetNextKeyCounter().ToString();
                string sql = "CREATE INDEX " + sKey + " ON " + sTempTable + " (REFSTR)";
                string sMessage = String.Format(Tr.Translate("Creating index on temporary table: {0}"), sql);
                DebugProcess(anEntry, sMessage, null, LogLevelDepth.Debug);

                ExecuteSql(anEntry, sql);
            }

            for (int i = 0; i < anEntry.Indexes.Count; i++)
            {
                ADIF_Index anIndex = anEntry.Indexes[i];
                if (!String.IsNullOrEmpty(anIndex.Columns) && !anIndex.Columns.Equals("REFSTR"))
                {
                    string sKey = "K_" + sTempTable + "_" + ADIF_Import.GetNextKeyCounter().ToString();
                    string sql = "CREATE INDEX " + sKey + " ON " + sTempTable + " (" + anIndex.Columns + ")";
                    string sMessage = String.Format(Tr.Translate("Creating index on temporary table: {0}"), sql);
                    DebugProcess(anEntry, sMessage, null, LogLevelDepth.Debug);

                    ExecuteSql(anEntry, sql);
                }
            }
        }

        /// <summary>
        /// Returns null for empty SQL; otherwise runs through the model source rather than this.db,
        /// and logs the failing SQL before rethrowing.
        /// </summary>
        public AlfaDataSet GetDataSet(ADIF_SqlCommand aCmd, string aStr)
        {
            if (String.IsNullOrEmpty(aStr))
            {
                return null;
            }

            try
            {
                return this.Cntx.ModelSource.GetDataSetSql(aStr);
            }
            catch (Exception e)
            {
                this.DebugProcess(aCmd, "\r\n" + e.Message + " in: " + aStr, null, LogLevelDepth.Debug);
                throw;
            }
        }

        /// <summary>
        /// Opens a streaming reader on this.db, optionally on a new connection, using the
        /// application's unique id as pool name; returns null for empty SQL.
        /// </summary>
        public DataSetReader GetDataSetReader(ADIF_SqlCommand aCmd, string aStr, bool bNewConnection)
        {
            if (String.IsNullOrEmpty(aStr))
            {
                return null;
            }

            try
            {
                string poolName = this.Cntx.ModelSource.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
                DataSetReader dscmd = new DataSetReader(this.db, bNewConnection, poolName);
                dscmd.Execute(aStr, -1);
                return dscmd;
            }
            catch (Exception e)
            {
                this.DebugProcess(aCmd, "\r\n" + e.Message + " in: " + aStr, null, LogLevelDepth.Debug);
                throw;
            }
        }

        public AlfaDataSet GetDataSet(ADIF_Entry anEntry, string aStr)
        {
            if (String.IsNullOrEmpty(aStr))
            {
                return null;
            }

            try
            {                
                return this.Cntx.ModelSource.GetDataSetSql(aStr);
            }
            catch (Exception e)
            {
                this.DebugProcess(anEntry, "\r\n" + e.Message + " " + Tr.Translate("in:") + "\r\n" + aStr, null, LogLevelDepth.Debug);
                throw;
            }
        }

        /// <summary>
        /// Runs the report's own query with the report-restricted user type and the given parameter
        /// values.
        /// </summary>
        public AlfaDataSet GetDataSetByReport(AlfaReport aReport, NameValueCollection valParams)
        {
            GeneralQueryExecutor executor = new GeneralQueryExecutor(this.Cntx.ModelSource, AlfaDbRestrictedUserType.Report, aReport);
            return executor.ExecuteQuery(aReport.Query, "", AlfaReference.Empty, AlfaReference.Empty, valParams, null);
        }

        public DataSetReader GetDataSetReader(ADIF_Entry anEntry, string aStr)
        {
            if (String.IsNullOrEmpty(aStr))
            {
                return null;
            }

            try
            {
                string poolName = this.Cntx.ModelSource.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
                DataSetReader dscmd = new DataSetReader(this.db, false, poolName);
                dscmd.Execute(aStr, -1);
                return dscmd;
            }
            catch (Exception e)
            {
                this.DebugProcess(anEntry, "\r\n" + e.Message + " " + Tr.Translate("in:") + "\r\n" + aStr, null, LogLevelDepth.Debug);
                throw;
            }
        }

        public int ExecuteSql(ADIF_Entry anEntry, string aStr)
        {
            return ExecuteSql(anEntry, aStr, this.db);
        }

        /// <summary>
        /// Unlike the command overload below, errors here are not caught and IgnoreErrors does not
        /// apply; empty SQL returns 0 without touching the database.
        /// </summary>
        public int ExecuteSql(ADIF_Entry anEntry, string aStr, AlfaDatabase aDB)
        {
            if (String.IsNullOrEmpty(aStr))
            {
                return 0;
            }

            return aDB.ExecuteSql(aStr);
        }

        public int ExecuteSql(ADIF_SqlCommand aCmd, string aStr)
        {
            return ExecuteSql(aCmd, aStr, this.db);
        }

        /// <summary>
        /// Returns the affected row count; with IgnoreErrors set, a failure is swallowed and
        /// reported as 0, otherwise it is logged and rethrown.
        /// </summary>
        public int ExecuteSql(ADIF_SqlCommand aCmd, string aStr, AlfaDatabase aDB)
        {
            if (String.IsNullOrEmpty(aStr))
            {
                return 0;
            }

            try
            {
                return aDB.ExecuteSql(aStr);
            }
            catch (Exception e)
            {
                if (!aCmd.IgnoreErrors)
                {
                    this.DebugProcess(aCmd, "\r\n" + e.Message + " " + Tr.Translate("in:") + aCmd.Name + "\r\n" + aStr, null, LogLevelDepth.Debug);
                    throw;
                }
                return 0;
            }
        }

        /// <summary>
        /// Loads a scheme file, requires a non-blank name, and replaces any stored scheme with the
        /// same name by deleting it and saving the new one.
        /// </summary>
        public ADIF_ImportScheme CreateNewImportScheme(string aSchemeFile)
        {
            ADIF_ImportScheme scheme = new ADIF_ImportScheme();
            scheme.ReadFromFile(this.Cntx.ModelSource, aSchemeFile);

            if (String.IsNullOrEmpty(scheme.Name.Trim()))
            {
                throw new AlfaCoreException(Tr.Translate("ADIF scheme has no name defined."));
            }

            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "");
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(scheme.Name) + "'";
            var ds = this.Cntx.GetDataSet(sql);
            if (ds.Count > 0)
            {
                ADIF_SchemeManager.DeleteScheme(this.Cntx.ModelSource, ds[0].Reference);
            }

            ADIF_SchemeManager.SaveIntoDatabase(this.Cntx.ModelSource, scheme, true);
            return scheme;
        }

        /// <summary>
        /// Replaces the stored scheme with the same name; a null name is matched as an empty
        /// string.
        /// </summary>
        public void SaveImportScheme(ADIF_ImportScheme aScheme)
        {
            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "");
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(aScheme.Name ?? "") + "'";
            var ds = this.Cntx.GetDataSet(sql);
            if (ds.Count > 0)
            {
                ADIF_SchemeManager.DeleteScheme(this.Cntx.ModelSource, ds[0].Reference);
            }
            ADIF_SchemeManager.SaveIntoDatabase(this.Cntx.ModelSource, aScheme, true);
        }

        /// <summary>
        /// Export counterpart of CreateNewImportScheme: reads the file, requires a name, and
        /// replaces any stored scheme with that name.
        /// </summary>
        public ADIF_ExportScheme CreateNewExportScheme(string aSchemeFile)
        {
            ADIF_ExportScheme scheme = new ADIF_ExportScheme();
            scheme.ReadFromFile(this.Cntx.ModelSource, aSchemeFile);

            if (String.IsNullOrEmpty(scheme.Name.Trim()))
            {
                throw new AlfaCoreException(Tr.Translate("ADIF scheme has no name defined."));
            }

            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "");
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(scheme.Name) + "'";
            var ds = this.Cntx.GetDataSet(sql);
            if (ds.Count > 0)
            {
                ADIF_SchemeManager.DeleteScheme(this.Cntx.ModelSource, ds[0].Reference);
            }

            ADIF_SchemeManager.SaveIntoDatabase(this.Cntx.ModelSource, scheme, true);
            return scheme;
        }

        public void SaveExportScheme(ADIF_ExportScheme aScheme)
        {
            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "");
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(aScheme.Name ?? "") + "'";
            var ds = this.Cntx.GetDataSet(sql);
            if (ds.Count > 0)
            {
                ADIF_SchemeManager.DeleteScheme(this.Cntx.ModelSource, ds[0].Reference);
            }
            ADIF_SchemeManager.SaveIntoDatabase(this.Cntx.ModelSource, aScheme, true);
        }

        /// <summary>
        /// Copies the user arguments into the scheme's argument table as name/value rows. Nothing
        /// happens without a table name or without arguments. The drop runs first, the CREATE TABLE
        /// runs in one transaction and the inserts in a second, and null values are stored as empty
        /// strings.
        /// </summary>
        public void CreateUserArgumentsTable(ADIF_Scheme aScheme, ADIF_Arguments args)
        {
            if (aScheme.ArgTableName == "" || args.UserArgs.Count == 0)
            {
                return;
            }

            db.DeleteTableIfExists(aScheme.ArgTableName);

            db.StartTransactionInternal();
            bool bOk = false;
            try
            {
                string sql = "CREATE TABLE " + aScheme.ArgTableName + "(\r\n" +
                    "ARG_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 1024, true) + ", \r\n" +
                    "ARG_VALUE " + db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 4000, true) + ")";

                db.ExecuteSql(sql);

                bOk = true;
            }
            finally
            {
                db.EndTransactionInternal(bOk);
            }

            db.StartTransactionInternal();

            bOk = false;
            try
            {
                for (int i = 0; i < args.UserArgs.Count; i++)
                {
                    string argName = args.UserArgs.GetKey(i);
                    string argValue = args.UserArgs[argName];
                    if (argValue == null)
                    {
                        argValue = "";
                    }
                    // Names and values are escaped and written as N'' literals so non-ASCII text
                    // is kept.
                    string sql = String.Format("INSERT INTO {0} (ARG_NAME, ARG_VALUE) VALUES(N'{1}', N'{2}')",
                        aScheme.ArgTableName, AlfaSql.GetSqlString(argName), AlfaSql.GetSqlString(argValue));

                    db.ExecuteSql(sql);
                }

                bOk = true;
            }
            finally
            {
                db.EndTransactionInternal(bOk);
            }
        }

        /// <summary>
        /// Drops the table CreateUserArgumentsTable filled; a blank table name means there is
        /// nothing to drop.
        /// </summary>
        protected void DeleteUserArgsTable(ADIF_Scheme aScheme)
        {
            if (aScheme.ArgTableName != "")
            {
                db.DeleteTableIfExists(aScheme.ArgTableName);
            }
        }

        /// <summary>
        /// Writes the exception to the system log; if that fails, one more attempt is made with the
        /// logging failure itself.
        /// </summary>
        protected void WriteError(Exception ex)
        {
            try
            {
                LogHelper.WriteError(LogSubjects.ADIF, ex.Message, ex);
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.ADIF, "Exception: " + e.Message, e);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes the log writer only on an explicit Dispose call; disposedValue makes repeated
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (logWriter != null)
                    {
                        this.logWriter.Dispose();
                    }
                }
                
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
