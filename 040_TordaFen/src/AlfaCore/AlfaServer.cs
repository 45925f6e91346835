namespace AlfaCore
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Collections;
    using System.Collections.Generic;
    using QuanoLix;
    using AlfaCore.Events;
    using Novell.Directory.Ldap;
    using System.Data.Common;
    using Microsoft.Data.SqlClient;
    using Microsoft.Extensions.DependencyInjection;
    using System.Threading;

    public partial class AlfaServer
    {
        private static int sessionCount = 1;
        private static AlfaMSAlias msAlias = null;
        private static AlfaModelSource mainSource = null;

        /// <summary>
        /// Pooled connections that CloseDbConnections releases and GetDatabaseConnectionsCount
        /// counts; every access to the list in this class happens inside _dbConnectionsLock.
        /// </summary>
        private static List<AlfaDatabase> _dbConnections = new List<AlfaDatabase>(100);
        private static readonly object _dbConnectionsLock = new object();
        /// <summary>
        /// Connections closed one by one and then cleared at the very end of Stop, after the model
        /// source has been cleared.
        /// </summary>
        private static List<AlfaDatabase> transConnections = new List<AlfaDatabase>(32);

        /// <summary>
        /// Set by StopServer and read through MustStop; nothing in this class sets it back to
        /// false.
        /// </summary>
        private static bool bMustStop = false;
        /// <summary>
        /// Set by RestartServer and read through MustRestart; nothing in this class sets it back to
        /// false.
        /// </summary>
        private static bool bMustRestart = false;

        /// <summary>
        /// Request statistics, updated only while AlfaRunTimeEnv.DebugMode is on; BeginRequest and
        /// EndRequest lock on this object itself.
        /// </summary>
        private static AlfaServerStatistic statistic = new AlfaServerStatistic();

        /// <summary>
        /// Count of open sessions, kept between zero and ConcurrentUserLimit by
        /// IncrementConcurrentSession and DecrementConcurrentSession.
        /// </summary>
        static int concurrentSessions = 0;

        private static int sBuffSize = 10240;

        /// <summary>
        /// The three worker references are non-null only between their Start* and Stop* helpers;
        /// RequestServerStop and the Stop* helpers test them for null first.
        /// </summary>
        internal AlfaServer_RuntimePolling rtPolling;
        internal EventManager_Server eventServer;
        internal EMailManager_Server emailServer;
        private static Hashtable operations = new Hashtable();
        /// <summary>
        /// DateTime.MinValue means no shutdown is scheduled; Stop resets it to that value and
        /// SetServerShutDownTime sets a real time.
        /// </summary>
        private static DateTime shutDownTime = DateTime.MinValue;
        /// <summary>
        /// Length in minutes of the window before shutDownTime during which CheckShutDownTime
        /// reports the shutdown; it defaults to 10.
        /// </summary>
        private static int countDownTime = 10;
        /// <summary>
        /// Outgoing chunked transfers keyed by guid; ReadBuffer serves their chunks and removes a
        /// sender once it reports completion.
        /// </summary>
        private static Hashtable sendTable = new Hashtable();
        /// <summary>
        /// Incoming chunked transfers keyed by guid, created by WriteBuffer on the first chunk and
        /// removed by RecieveBuffer once the assembled bytes are taken.
        /// </summary>
        private static Hashtable recieveTable = new Hashtable();
        /// <summary>
        /// Chunk size in bytes for file downloads and new receivers, 4 * 1024 * 1024 = 4194304 by
        /// default; Start replaces it from TransferBufferSize given in megabytes.
        /// </summary>
        private static int transferBufferSize = 4 * 1024 * 1024;
        public static AlfaServerRunMode RunMode = AlfaServerRunMode.Application;
        static DateTime startTime = DateTime.MinValue;
        /// <summary>
        /// Reset to MinValue by Start and copied into every message by GetServerInfo.
        /// </summary>
        static DateTime broadcastStamp = DateTime.MinValue;
        /// <summary>
        /// Readiness flag behind IsServerReady; always read or written through that property's lock
        /// except in IsServerStopping, which takes the same lock itself.
        /// </summary>
        static bool bServerReady = false;
        /// <summary>
        /// A fresh guid is generated on each Start, so a client still holding the stamp of an
        /// earlier run is recognised in GetServerInfo.
        /// </summary>
        static string serverStamp = "";
        /// <summary>
        /// Stays default until Stop records the moment of stopping; Start puts it back to default.
        /// </summary>
        static DateTime _stopServerTime = default;
        static string dbDriver = "";
        int dbWaitTime = 100000;

        static RPCJobArray rpcJobs = new RPCJobArray();
        static string mmGuid = "";

        /// <summary>
        /// Guards the readiness flag, stop and restart flags, system task slot, shutdown time,
        /// countdown and the buffer table lookups.
        /// </summary>
        readonly static object lockObject = new object();
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        ///  tells the server to stop its activities server when the applciation is shut down in 'Application' mode
        /// </summary>
        public void RequestServerStop()
        {
            // A worker is flagged only if it was created, so calling this before Start or after
            // Stop has no effect; nothing here waits for the workers, and Stop follows with the
            // Stop* helpers that actually shut them down.
            if (this.rtPolling != null)
            {
                this.rtPolling.StopRequested = true;
            }

            if (this.eventServer != null)
            {
                this.eventServer.StopRequested = true;
            }
            if (this.emailServer != null)
            {
                this.emailServer.StopRequested = true;
            }
        }

        public string CurrentServerID
        {
            get { return serverStamp; }
        }

        public DateTime StopServerDateTime { get { return _stopServerTime; } }

        /// <summary>
        /// True only in the window after Stop has stamped _stopServerTime and while the server is
        /// not ready; Start resets the stamp to default, so a server that is starting up again
        /// reports false.
        /// </summary>
        public static bool IsServerStopping()
        {
            lock (lockObject)
            {
                return _stopServerTime != default && !bServerReady;
            }
        }
        

        /// <summary>
        /// Creating an instance switches the whole runtime environment into server mode; the
        /// service provider is handed to every model source this class creates and is used for
        /// connection pool id lookups.
        /// </summary>
        public AlfaServer(IServiceProvider serviceProvider)
        {
            AlfaRunTimeEnv.AlfaMode = AlfaMode.Server;

            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Start sets this false on entry and true as its very last step, and Stop sets it false
        /// before anything else, so requests checked through CheckServerState are refused while
        /// either is in progress.
        /// </summary>
        public static bool IsServerReady
        {
            get
            {
                lock (lockObject)
                {
                    return bServerReady;
                }
            }
            
            set
            {
                lock (lockObject)
                {
                    bServerReady = value;
                }
            }
        }

        /// <summary>
        /// Used by most remote entry points before doing any work: when the server is not ready it
        /// writes the translated reason into msg and returns false, and the caller then returns its
        /// empty result such as null or false.
        /// </summary>
        public bool CheckServerState(AlfaServerMessage msg)
        {
            if (!IsServerReady)
            {
                msg.message = Tr.Translate("The server is not ready. It may be currently starting or shutting down.");
                return false;
            }

            return true;
        }

        private AlfaStrArray errors = new AlfaStrArray();

        /// <summary>
        /// contains the model source object.
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get
            {
                // Null until the first Start, because mainSource is assigned only there.
                return AlfaServer.mainSource;
            }
        }

        /// <summary>
        /// Polled from outside this class; StopServer is the only writer shown and it sets the flag
        /// to true only.
        /// </summary>
        public bool MustStop
        {
            get
            {
                lock (lockObject)
                {
                    return bMustStop;
                }
            }
        }

        public bool MustRestart
        {
            get
            {
                lock (lockObject)
                {
                    return bMustRestart;
                }
            }
        }

        /// <summary>
        /// A single pending task slot: ExecuteSystemTask runs what is stored here once and then
        /// sets it back to null in its finally block, whatever the outcome.
        /// </summary>
        static AlfaServerSystemTask _systemTask = null;
        public AlfaServerSystemTask SystemTask
        {
            get
            {
                lock (lockObject)
                {
                    return _systemTask;
                }
            }
            set
            {
                lock (lockObject)
                {
                    _systemTask = value;
                }
            }
        }

        /// <summary>
        /// Entries at least 15 minutes old are purged before the lookup, so a sender abandoned by
        /// its client disappears on the next access; an unknown or purged guid gives null.
        /// </summary>
        private AlfaBufferSender GetBufferSender(string aGuid)
        {
            lock (lockObject)
            {
                DeleteRetiredBuffers(sendTable);
                return (AlfaBufferSender)sendTable[aGuid];
            }
        }

        private void RemoveBufferSender(string aGuid)
        {
            lock (lockObject)
            {
                sendTable.Remove(aGuid);
            }
        }

        /// <summary>
        /// Registers a receiver under its own Guid, passing the expected total size and the current
        /// transferBufferSize; Hashtable.Add throws ArgumentException if that guid is already in
        /// the table.
        /// </summary>
        private AlfaBufferReciever CreateBufferReciever(string aGuid, int aTotalSize)
        {
            AlfaBufferReciever buff = new AlfaBufferReciever(aGuid, aTotalSize, AlfaServer.transferBufferSize);
            AlfaServer.recieveTable.Add(buff.Guid, buff);

            return buff;
        }

        /// <summary>
        /// Purges receivers at least 15 minutes old before looking up aGuid, so a client that
        /// pauses longer than that between chunks finds its receiver gone and gets null.
        /// </summary>
        private AlfaBufferReciever GetBufferReciever(string aGuid)
        {
            lock (lockObject)
            {
                DeleteRetiredBuffers(AlfaServer.recieveTable);
                return (AlfaBufferReciever)AlfaServer.recieveTable[aGuid];
            }
        }

        private void RemoveBufferReciever(string aGuid)
        {
            lock (lockObject)
            {
                AlfaServer.recieveTable.Remove(aGuid);
            }
        }

        /// <summary>
        /// Collects expired entries first and removes them in a second pass, because removing from
        /// a Hashtable while its enumerator is live makes the next MoveNext throw
        /// InvalidOperationException.
        /// </summary>
        private void DeleteRetiredBuffers(Hashtable aTable)
        {
            AlfaObjectArray arr = new AlfaObjectArray();
            DateTime now = DateTime.Now;

            IDictionaryEnumerator it = (IDictionaryEnumerator)aTable.GetEnumerator();
            while (it.MoveNext())
            {
                AlfaBufferObject obj = (AlfaBufferObject)it.Value;
                // Age counts from CreationTime, not from the last chunk: an entry created 15.0
                // minutes ago is removed, one created 14.9 minutes ago stays until the next call.
                if (now.Subtract(obj.CreationTime).TotalMinutes >= 15)
                {
                    arr.Add(obj);
                }
            }
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaBufferObject obj = (AlfaBufferObject)arr[i];
                aTable.Remove(obj.Guid);
            }
        }

        /// <summary>
        /// Open only between StartTrace and StopTrace; GetTraceStatistic treats null as tracing
        /// being off.
        /// </summary>
        private static AlfaDatabase traceDB = null;
        /// <summary>
        /// Cleared on both StartTrace and StopTrace and used as the lock object for every access to
        /// traceDB.
        /// </summary>
        private static Hashtable traceHash = new Hashtable();

        public DateTime ShutDownTime
        {
            get
            {
                lock (lockObject)
                {
                    return shutDownTime;
                }
            }
            set
            {
                lock (lockObject)
                {
                    shutDownTime = value;
                }
            }
        }

        public DateTime ShutDownTimeUTC
        {
            get
            {
                lock (lockObject)
                {
                    return shutDownTime.ToUniversalTime();
                }
            }
        }

        public int CountDownTime
        {
            get
            {
                lock (lockObject)
                {
                    return countDownTime;
                }
            }
            set
            {
                lock (lockObject)
                {
                    countDownTime = value;
                }
            }
        }

        /// <summary>
        /// Statistics are gathered only in DebugMode; outside it BeginRequest and EndRequest return
        /// at once, so the pair around each request costs almost nothing.
        /// </summary>
        static private void BeginRequest(AlfaModelSource aMS)
        {
            if (!AlfaRunTimeEnv.DebugMode)
            {
                return;
            }

            lock (AlfaServer.statistic)
            {
                AlfaServer.statistic.BeginRequest(aMS);
            }
        }

        private static void EndRequest(AlfaModelSource aMS)
        {
            if (!AlfaRunTimeEnv.DebugMode)
            {
                return;
            }

            lock (AlfaServer.statistic)
            {
                AlfaServer.statistic.EndRequest(aMS);
            }
        }

        /// <summary>
        /// Fills the message's exception type, text and stack trace from ex and then logs the text.
        /// With an inner exception the text comes from the inner one and the stored trace lists the
        /// inner trace before the outer; login and solution exceptions keep stack traces out of the
        /// message text, while exceptionStackTrace is filled in every case.
        /// </summary>
        internal void SetError(AlfaServerMessage msg, Exception ex)
        {
            msg.exceptionType = ex.GetType().ToString();

            if (ex.InnerException != null)
            {
                // With bWriteLog true, GetExceptionText also logs its own translated text for
                // recognised SQL errors, before this method logs the full message at the end.
                msg.message = AlfaServer.GetExceptionText(ex.InnerException, true);
                msg.exceptionStackTrace = ex.InnerException.StackTrace + "\r\n" + ex.StackTrace;

                if (!(ex is AlfaLoginException) && !(ex is AlfaSolutionException))
                {
                    msg.message += "\r\n\r\n\r\n";
                    msg.message += ex.InnerException.StackTrace + "\r\n" + ex.StackTrace;

                }
            }
            else
            {
                msg.message = AlfaServer.GetExceptionText(ex, true);
                msg.exceptionStackTrace = ex.StackTrace;
                

                // In this branch the three line breaks are appended in every case, so login and
                // solution errors end with trailing blank lines and no trace text after them.
                msg.message += "\r\n\r\n\r\n";
                if (!(ex is AlfaLoginException) && !(ex is AlfaSolutionException))
                {
                    msg.message += ex.StackTrace;
                }
            }
            QuanoLix.LogHelper.WriteError(LogSubjects.Application, "AlfaServer:" + msg.message, ex);
        }

        /// <summary>
        /// Trims capacity to the written size and resets the buffer before GetBuffer hands out the
        /// array that is sent back to the caller.
        /// </summary>
        internal byte[] ReturnBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.SetCapacityToSize();
            aBuffer.Reset();
            return aBuffer.GetBuffer();
        }

        /// <summary>
        /// Overload for results that are already a byte array; the array is returned unchanged.
        /// </summary>
        internal byte[] ReturnBuffer(byte[] buffer)
        {
            return buffer;
        }

        /// <summary>
        /// tmp is the payload that arrived with the call. With an empty bufferGuid it is the whole
        /// data and is returned as it is; otherwise the client sent the data earlier in WriteBuffer
        /// chunks, and the assembled receiver bytes replace tmp.
        /// </summary>
        internal byte[] RecieveBuffer(AlfaServerMessage msg, byte[] tmp)
        {
            if (msg.bufferGuid == "")
            {
                return tmp;
            }

            QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, string.Format("Recieve Buffer {0}", msg.bufferSize));
            AlfaBufferReciever buff = GetBufferReciever(msg.bufferGuid);

            // Reached when no chunk ever arrived for this guid or when the receiver was purged
            // after 15 minutes.
            if (buff == null)
            {
                throw new AlfaCoreException(Tr.Translate("Cannot find receive buffer"));
            }

            tmp = buff.GetBuffer();
            // Removing the receiver right after reading means the assembled bytes can be fetched
            // only once per guid.
            RemoveBufferReciever(msg.bufferGuid);

            return tmp;
        }

        /// <summary>
        /// Clears bufferGuid and bufferSize on the message before returning the bytes, so the
        /// message no longer names a chunked transfer that RecieveBuffer or ReadBuffer could look
        /// up.
        /// </summary>
        internal byte[] ReturnBufferEx(AlfaServerMessage msg, AlfaBuffer aBuffer)
        {
            msg.bufferGuid = "";
            msg.bufferSize = 0;

            aBuffer.SetCapacityToSize();
            aBuffer.Reset();
            return aBuffer.GetBuffer();
        }

        private void GetServerInfo(AlfaServerMessage aMsg)
        {
            // Start generates a new stamp each time, so a client still carrying the stamp of an
            // earlier run gets AlfaServerRestartException here instead of server info.
            if (aMsg.serverStamp != serverStamp)
            {
                throw new AlfaServerRestartException();
            }

            // Holds MinValue unless the scheduled shutdown is inside the countdown window, so
            // clients see the shutdown only during its final minutes.
            aMsg.serverShutDownTime = CheckShutDownTime();
            aMsg.broadcastMsgStamp = broadcastStamp;
            aMsg.serverLocalTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
            aMsg.dbDriver = dbDriver;
        }

        /// <summary>
        /// Reports the shutdown only once it is near. With CountDownTime 10 and a shutdown
        /// scheduled 15 minutes ahead, ts is 15 and MinValue comes back; 8 minutes before it, ts is
        /// 8 and the shutdown time is returned. After the time has passed ts is negative, which is
        /// also at most 10, so the time keeps being returned.
        /// </summary>
        public DateTime CheckShutDownTime()
        {
            if (ShutDownTime == DateTime.MinValue)
            {
                return DateTime.MinValue;
            }

            TimeSpan ts = ShutDownTime.Subtract(DateTime.Now);
            if (ts.TotalMinutes <= CountDownTime)
            {
                return ShutDownTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Brings the server up in a fixed order: reset readiness and state, build and start the
        /// main model source, validate the license, enable auditing and optional index rebuilding,
        /// then start user tracking and the three workers, and mark the server ready only at the
        /// end. Any exception from the model source start or the license check leaves the server
        /// not ready.
        /// </summary>
        public void Start(AlfaLoginInfo anInfo)
        {
            // Cleared first so that CheckServerState refuses requests while the shared state below
            // is being rebuilt.
            IsServerReady = false;
            msAlias = anInfo.Alias;
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start Entered\r\n");

            errors = new AlfaStrArray();
            // A new stamp invalidates the stamps held by clients of a previous run; GetServerInfo
            // throws AlfaServerRestartException for those.
            AlfaServer.serverStamp = AlfaGuid.New();

            dbDriver = msAlias.DatabaseDriver.ToString();
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\n" + "DatabaseDriver : ");
            // Server variable problems are collected into the fresh errors array, which GetErrors
            // later returns.
            msAlias.ServerOptions.ServerVars.Check(errors, true);

            startTime = DateTime.Now;
            broadcastStamp = DateTime.MinValue;

            // Putting the stop stamp back to default makes IsServerStopping report false again
            // after a restart.
            _stopServerTime = default;
            // The option is given in megabytes: a value of 4 gives 4 * 1024 * 1024 = 4194304
            // bytes, and 0.5 gives 524288.
            transferBufferSize = (int)(msAlias.ServerOptions.TransferBufferSize * 1024.0 * 1024.0);

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\n" + "new AlfaModelSource()");

            // The main model source is created as a server source with the alias's instance
            // caching and is also published as AlfaRunTimeEnv.ModelSource, which other code
            // reaches through the runtime environment.
            mainSource = new AlfaModelSource(true) { ServiceProvider = _serviceProvider };
            mainSource.Alias = msAlias;
            mainSource.IsServer = true;
            mainSource.CacheInstances = msAlias.CacheInstances;
            mainSource.AlfaProduct = AlfaProducts.AlfaServer;
            AlfaRunTimeEnv.ModelSource = mainSource;
            AlfaRunTimeEnv.ReportExecutionTimeout = null;


            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "Server started " + System.DateTime.Now.ToString());

            mainSource.CheckProductVersion = true;

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\n" + " new AlfaLoginInfo()");
            // Logs in with the supplied login info; the current user profile and the license check
            // below both depend on the user this call sets up.
            mainSource.Start(anInfo, true, true, true);

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\nmainSource.Start)");

            mainSource.UserManager.SetUserCurrentProfile(mainSource.User);
           
            // The license is checked after the model source has started, so a license failure
            // throws with mainSource already assigned and IsServerReady still false.
            if (!AlfaRunTimeEnv.LicenseManager.ValidateQuanoLixLicense(mainSource.User, AlfaProducts.AlfaServer.ToString()))
            {
                LogHelper.WriteError(LogSubjects.Application, "Server cannot be started due to license issues.");
                throw new AlfaLicenseException(AlfaError.AlfaLicenseError);

            }

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\n" + "EnableAudit");
            mainSource.EnableAudit(msAlias.Audit);

            // Index rebuilding runs synchronously inside Start, so with this option on the server
            // stays not ready until the rebuild has finished.
            if (msAlias.ServerOptions.RebuildIndicesOnServerStart)
            {
                QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, $"AlfaServer Start: \r\n" + $"Analyze and rebuild fragmented indices - Begin: {DateTime.Now}");

                mainSource.RebuildTableIndices(null);
                QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, $"AlfaServer Start: \r\n" + $"Analyze and rebuild fragmented indices - End: {DateTime.Now}");
            }

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\n" + "mainSource.UserActivityTracking.Start");

            mainSource.UserActivityTracking.Start(true);
            // Polling, event and email workers start in this order; the event and email helpers
            // log and swallow their own start failures, so Start carries on past them.
            StartRTPolling();
            StartEventServer();
            StartEmailServer();

            // Requests a one-time compaction of the large object heap and forces a collection, so
            // memory left over from the startup work is reclaimed before requests arrive.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "Server is ready to work " + System.DateTime.Now.ToString());

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "Alias = " + msAlias.ToString());

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Start: \r\nServer is ready to work" + "\r\n" + "Alias = " + msAlias.ToString());
            // Set last, so HandShake and CheckServerState accept clients only after every step
            // above has completed.
            IsServerReady = true;
        }

        /// <summary>
        /// Builds a property dictionary for a network channel: port, security flag and name, plus
        /// token impersonation and encrypt-and-sign protection when aEnsureSecurity is set, and a
        /// wildcard bind address for IPv6 or IPv4.
        /// </summary>
        private static System.Collections.IDictionary SetChannelProperties(int aServerPort, bool aEnsureSecurity, bool bIpV6, string aName)
        {
            // A local constant true, so the impersonation level chosen below is always
            // Impersonation.
            bool bWindows = true;

            System.Collections.IDictionary chanelProperties = new Hashtable();

            chanelProperties["port"] = aServerPort;
            chanelProperties["secure"] = aEnsureSecurity;
            chanelProperties["name"] = aName;
            if (aEnsureSecurity)
            {
            	chanelProperties["tokenImpersonationLevel"] = bWindows ? System.Security.Principal.TokenImpersonationLevel.Impersonation : System.Security.Principal.TokenImpersonationLevel.Identification;
                chanelProperties["protectionLevel"] = System.Net.Security.ProtectionLevel.EncryptAndSign;
            }
            if (bIpV6)
            {
                chanelProperties["bindTo"] = System.Net.IPAddress.IPv6Any.ToString();
            }
            else
            {
                chanelProperties["bindTo"] = System.Net.IPAddress.Any.ToString();
            }

            return chanelProperties;
        }

        /// <summary>
        /// Shuts down in roughly the reverse order of Start: readiness goes false first, the
        /// workers are flagged and then stopped, pooled connections are released, the model source
        /// is cleared and transaction connections are closed last.
        /// </summary>
        public void Stop()
        {
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Stop enterd\r\n");

            IsServerReady = false;

            RequestServerStop();
            // Clearing the scheduled shutdown means CheckShutDownTime reports none after a
            // restart; the stop stamp makes IsServerStopping true until the next Start.
            AlfaServer.shutDownTime = DateTime.MinValue;
            AlfaServer._stopServerTime = DateTime.Now;
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Stop: \r\n" + "mainSource.UserActivityTracking.Stop()");

            mainSource.UserActivityTracking.Stop();

            StopEventServer();
            StopEmailServer();
            StopRTPolling();
            // Pooled connections are released before mainSource.Clear, after the workers that may
            // still use them have been stopped.
            CloseDbConnections();
            
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Stop: \r\n" + "mainSource.Clear()");
            mainSource.Clear();

            for (int i = 0; i < AlfaServer.transConnections.Count; i++)
            {
                QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Stop: \r\n" + "db.Close()");
                AlfaServer.transConnections[i].Close();
            }

            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Stop: \r\n" + "transConnections.Clear()");
            AlfaServer.transConnections.Clear();
        }

        /// <summary>
        /// Runs the pending system task on a separate model source logged in as system
        /// administrator, so the task does not share the main source's session. Any exception is
        /// logged with the task's message instead of being rethrown, and the finally block clears
        /// the temporary source and empties the task slot, so a task runs at most once.
        /// </summary>
        public void ExecuteSystemTask()
        {
            if (this.SystemTask == null)
            {
                return;
            }

            AlfaModelSource ms = null;
            try
            {
                ms = new AlfaModelSource(true) { ServiceProvider = _serviceProvider };
                ms.Alias = mainSource.Alias;
                AlfaLoginInfo anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(ms.Alias);
                ms.Start(anInfo, true, false, false);
                Tr.InitRuntimeTranslationFromFile(); //refreash memory translation after a config file change


                // A task carrying an RPC is logged and then rejected with
                // NGT_NotImplementedException, which the catch below logs; only event tasks are
                // actually executed.
                if (this.SystemTask.RPC != null)
                {
                    QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, this.SystemTask.Message);
                    throw new NGT_NotImplementedException(".Net Remoting is not supported");
                }
                else
                {
                    if (this.SystemTask.Event != null)
                    {
                        ms.EventManager.ExecuteEvent(this.SystemTask.Event);
                    }
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteError(LogSubjects.Application, this.SystemTask.Message, ex);
            }
            finally
            {
                if (ms != null)
                {
                    ms.Clear();
                }

                this.SystemTask = null;
            }
        }

        /// <summary>
        /// The method returns the text of Database exceptions
        /// </summary>
        public static string GetExceptionText(Exception ex, bool bWriteLog)
        {
            // Only SqlException numbers listed in the switch are replaced with fixed translated
            // advice: 2, 53 and 233 share one message, while 4060 and 10054 have their own. Any
            // other number or exception type falls through to ex.Message, and bWriteLog only
            // controls whether a replaced text is also logged.
            if (ex is SqlException)
            {
                switch (((SqlException)ex).Number)
                {
                    case 2:
                    case 53:
                    case 233:
                        {
                            if (bWriteLog)
                            {
                                LogHelper.WriteError(LogSubjects.Application, AlfaCore.Tr.Translate("Make sure that the database server service is running.\r\nContact your database administrator."));
                            }

                            return AlfaCore.Tr.Translate("Make sure that the database server service is running.\r\nContact your database administrator.");
                        }
                    case 4060:
                        {
                            if (bWriteLog)
                            {
                                LogHelper.WriteError(LogSubjects.Application, AlfaCore.Tr.Translate("Invalid database.\r\nPlease contact your system administrator."));
                            }

                            return AlfaCore.Tr.Translate("Invalid database.\r\nPlease contact your system administrator.");
                        }
                    case 10054:
                        {
                            if (bWriteLog)
                            {
                                LogHelper.WriteError(LogSubjects.Application, AlfaCore.Tr.Translate("Database connection refused\r\nPlease contact your administrator."));
                            }

                            return AlfaCore.Tr.Translate("Database connection refused\r\nPlease contact your administrator.");
                        }
                }
            }
            return ex.Message;
        }

        /// <summary>
        /// Opens a standalone connection for the current alias with conndIdPrefix passed through to
        /// CreateDatabaseObject; a null database object becomes a logged AlfaCoreException. The
        /// connection is not added to _dbConnections, so the caller closes it, as TryDBConnection
        /// does.
        /// </summary>
        internal AlfaDatabase CreateDBConnection(string conndIdPrefix)
        {
            AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(AlfaServer.msAlias, conndIdPrefix);
            if (db == null)
            {
                LogHelper.WriteError(LogSubjects.Application, "AlfaServer CreateDBConnection\r\n" + "Cannot create the connection to database.");
                throw new AlfaCoreException(Tr.Translate("Cannot create the connection to database."));

            }
            db.UsageInfo = "Free";
            db.OpenBriritorConnection(false);

            return db;
        }

        /// <summary>
        /// Releases every tracked connection back to the pool rather than closing it, then empties
        /// the list, all under _dbConnectionsLock so GetDatabaseConnectionsCount never sees a
        /// half-cleared list.
        /// </summary>
        private void CloseDbConnections()
        {
            lock (_dbConnectionsLock)
            {
                for (int i = 0; i < _dbConnections.Count; i++)
                {
                    QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, "AlfaServer Stop: \r\n" + "db.Close()");
                    _dbConnections[i].ReleaseConnectionToPool();
                }
                _dbConnections.Clear();
            }
        }

        /// <summary>
        /// Convenience overload that takes the user name from the message.
        /// </summary>
        internal void GetDatabase(AlfaModelSource ms, AlfaServerMessage aMsg)
        {
            this.GetDatabase(ms, aMsg.userName);
        }
        /// <summary>
        /// Gives a request's model source its own open connection, marked InUse and tagged with the
        /// user name, and starts the DebugMode statistic for that source. Each call is meant to be
        /// paired with FreeDatabase, which releases the connection and ends the statistic begun
        /// here.
        /// </summary>
        internal void GetDatabase(AlfaModelSource ms, string userName)
        {
            AlfaServer.BeginRequest(ms);
            // The application's unique id serves as the connection pool name, so all request
            // connections of this application share one pool.
            string cpool = ms.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;

            ms.DB = AlfaDatabase.CreateDatabaseObject(msAlias, cpool);
            ms.DB.OpenBriritorConnection(false);
            ms.DB.UserName = userName;
            ms.DB.UsageInfo = "InUse";
            
        }

        /// <summary>
        /// Returns without touching the statistics when no connection is attached; otherwise it
        /// releases the connection to the pool, marks it Free and ends the DebugMode statistic
        /// started by GetDatabase.
        /// </summary>
        internal void FreeDatabase(AlfaModelSource ms)
        {
            if (ms.DB == null)
            {
                return;
            }

            lock (_dbConnectionsLock)
            {
                ms.DB.ReleaseConnectionToPool();
                ms.DB.UsageInfo = "Free";
            }

            AlfaServer.EndRequest(ms);
        }

        public int GetDatabaseConnectionsCount()
        {
            lock (_dbConnectionsLock)
            {
                return _dbConnections.Count;
            }
        }

        /// <summary>
        /// Copies the current stamp into the message first, so even a refused client receives it.
        /// It then polls readiness up to 100 times at one-second intervals, about 100 seconds in
        /// all, and checks the version and any pending shutdown; when none of these checks fails,
        /// the message is left as it came in.
        /// </summary>
        public void HandShake(ref AlfaServerMessage aMsg, int aVersion)
        {
            aMsg.serverStamp = AlfaServer.serverStamp;
            bool ready = false;

            for (int i = 0; i < 100; i++)
            {
                if (IsServerReady)
                {
                    ready = true;
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
                
            
            if(!ready)
            {
                aMsg.message = Tr.Translate("The Briritor Server is not ready. Try again in a few minutes.");
                return;

            }

            // The client's version number must equal AlfaRunTimeEnv.version exactly; there is no
            // range of compatible versions.
            if (aVersion != AlfaRunTimeEnv.version)
            {
                aMsg.message = "Incompatible versions of BRIRITOR client and server.\r\n" + 
                    "Client version = " + aVersion.ToString() + "\r\n" + 
                    "Server version = " + AlfaRunTimeEnv.version.ToString() + "\r\n";
                return;
            }
            // New clients are refused only inside the countdown window; a shutdown scheduled
            // further ahead does not block the handshake yet.
            if (CheckShutDownTime() != DateTime.MinValue)
            {
                aMsg.message = Tr.Translate("The server is shutting down. Access is denied.");
            }
        }

        public int GetServerDatabaseDriver()
        {
            return (int)AlfaServer.mainSource.DatabaseDriver;
        }

        /// <summary>
        /// Runs the normal handshake and then probes the database with a fresh controller; a failed
        /// probe overwrites whatever message the handshake left. Exceptions from probing or closing
        /// are logged at debug level only, so the caller sees just the message text.
        /// </summary>
        public void HandShakeTest(ref AlfaServerMessage aMsg, int aVersion)
        {
            this.HandShake(ref aMsg, aVersion);

            DBConnectionController controller =null;
            try
            {
                string cpool = AlfaServer.mainSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;

                controller = new DBConnectionController(AlfaServer.mainSource.Alias, cpool);
                if (!controller.CheckConnection())
                {
                    aMsg.message = "Connection to database has been lost. Server is shutting down.";
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
            finally
            {
                try
                {
                    controller.Close();
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Only the DebugMode switch is reported in the settings object.
        /// </summary>
        public AlfaServerSettings GetServerSettings(ref AlfaServerMessage msg)
        {
            if (!CheckServerState(msg))
            {
                return null;
            }

            try
            {
                AlfaServerSettings settings = new AlfaServerSettings();
                settings.DebugMode = AlfaRunTimeEnv.DebugMode;
                return settings;
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
                return null;
            }
        }

        /// <summary>
        /// Turning DebugMode on or off here also turns statistic collection in BeginRequest and
        /// EndRequest on or off for later requests.
        /// </summary>
        public bool SetServerSettings(ref AlfaServerMessage msg, AlfaServerSettings aSettings)
        {
            if (!CheckServerState(msg))
            {
                return false;
            }

            try
            {
                AlfaRunTimeEnv.DebugMode = aSettings.DebugMode;
                return true;
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
                return false;
            }
        }
        
        /// <summary>
        /// With tracing off GetTraceStatistic returns null and an empty dataset is serialised in
        /// its place, so a ready server answers with bytes rather than null unless an error occurs.
        /// </summary>
        public byte[] GetStatisticRemote(ref AlfaServerMessage msg)
        {
            if (!CheckServerState(msg))
            {
                return null;
            }

            try
            {
                AlfaDataSet ds = GetTraceStatistic();
                if (ds == null)
                {
                    ds = new AlfaDataSet();
                }
                
                using (QuanoLix.AlfaBuffer buff = new QuanoLix.AlfaBuffer())
                {
                    ds.PutIntoBuffer(buff);
                    return ReturnBufferEx(msg, buff);
                }
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }

            return null;
        }

        /// <summary>
        /// Counts a new session only while below the limit. With ConcurrentUserLimit 5 and 5 open
        /// sessions the message is set and the count stays 5; with 4 open it becomes 5. A negative
        /// limit or a missing model source skips the check and the count is not incremented at all.
        /// </summary>
        public int IncrementConcurrentSession(ref AlfaServerMessage aMsg)
        {
            lock (lockObject)
            {
                if (AlfaServer.mainSource != null && AlfaServer.mainSource.EnvOptions.ConcurrentUserLimit > -1)
                {
                    if (AlfaServer.concurrentSessions >= AlfaServer.mainSource.EnvOptions.ConcurrentUserLimit)
                    {
                        aMsg.message = "The maximal count of concurrent sessions has been reached!";
                    }
                    else
                    {
                        AlfaServer.concurrentSessions++;
                    }
                }
            }
            // The same kind of value is returned whether or not the session was counted; a refusal
            // shows up only in aMsg.message.
            return AlfaServer.concurrentSessions;
        }

        /// <summary>
        /// Clamped at zero, so an extra decrement, for example from a session that was refused and
        /// never counted, cannot drive the count negative.
        /// </summary>
        public void DecrementConcurrentSession()
        {
            lock (lockObject)
            {
                AlfaServer.concurrentSessions--;
                if (AlfaServer.concurrentSessions < 0)
                {
                    AlfaServer.concurrentSessions = 0;
                }
            }
        }

        /// <summary>
        /// Both values are stored under lockObject through their properties; CheckShutDownTime
        /// starts reporting aTime once it is within aCountDownTime minutes.
        /// </summary>
        public void SetServerShutDownTime(DateTime aTime, int aCountDownTime)
        {
            this.ShutDownTime = aTime;
            this.CountDownTime = aCountDownTime;
        }

        /// <summary>
        /// The shutdown is set aCountDownTime minutes from now with the same window length, so
        /// CheckShutDownTime reports it at once: with 10, the time left is about 10 minutes, which
        /// is within the 10-minute window.
        /// </summary>
        public void SetServerShutDownTime(int aCountDownTime)
        {
            DateTime aTime = DateTime.Now.AddMinutes(aCountDownTime);
            this.SetServerShutDownTime(aTime, aCountDownTime);
        }

        /// <summary>
        /// The first chunk for a guid creates the receiver sized by msg.bufferSize, and later
        /// chunks find the existing receiver and are added in arrival order. Errors such as a
        /// duplicate guid are written into msg instead of being thrown.
        /// </summary>
        public void WriteBuffer(ref AlfaServerMessage msg, byte[] aBuffer)
        {
            try
            {
                AlfaBufferReciever buff = this.GetBufferReciever(msg.bufferGuid);
                if (buff == null)
                {
                    buff = this.CreateBufferReciever(msg.bufferGuid, msg.bufferSize);
                }

                buff.SetNextChunk(aBuffer);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }
        }

        /// <summary>
        /// Each call hands out the next chunk of the sender named in msg.bufferGuid; once the
        /// sender reports the transfer complete it is removed, so one more call for the same guid
        /// fails with the exception below.
        /// </summary>
        public byte[] ReadBuffer(ref AlfaServerMessage msg)
        {
            if (!CheckServerState(msg))
            {
                return null;
            }

            try
            {
                string guid = msg.bufferGuid;
                AlfaBufferSender sender = this.GetBufferSender(guid);
                if (sender == null)
                {
                    throw new AlfaCoreException(Tr.Translate("Cannot find buffer to transfer."));
                }

                byte[] tmp = sender.GetNextChunk();
                if (sender.IsSendComplete())
                {
                    this.RemoveBufferSender(guid);
                }

                return tmp;
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }

            return null;
        }



        /// <summary>
        /// Holds the problems ServerVars.Check collected during the last Start; each Start replaces
        /// the array.
        /// </summary>
        public AlfaStrArray GetErrors()
        {
            return errors;
        }

        /// <summary>
        /// Only raises the flag under lockObject; the actual stop happens wherever MustStop is
        /// polled.
        /// </summary>
        public void StopServer()
        {
            lock (lockObject)
            {
                bMustStop = true;
            }
        }

        /// <summary>
        /// Only raises the flag under lockObject; the actual restart happens wherever MustRestart
        /// is polled.
        /// </summary>
        public void RestartServer()
        {
            lock (lockObject)
            {
                bMustRestart = true;
            }
        }

        /// <summary>
        /// This and the following lock methods forward to the main model source; any exception is
        /// written into msg and the boolean ones then return false, so false can mean either a
        /// negative answer or a failure.
        /// </summary>
        public bool LockExists(ref AlfaServerMessage msg, string aLockStr, int aSession)
        {
            try
            {
                return AlfaServer.mainSource.__LockExistsMainSource(aLockStr, aSession);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
                return false;
            }
        }

        public void SetLock(ref AlfaServerMessage msg, AlfaLock aLock)
        {
            try
            {
                AlfaServer.mainSource.__SetLockMainSource(aLock);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }
        }

        public bool KillLock(ref AlfaServerMessage msg, string aLockStr)
        {
            try
            {
                return AlfaServer.mainSource.__KillLockMainSource(aLockStr);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
                return false;
            }
        }

        public void ReleaseLock(ref AlfaServerMessage msg, AlfaLock aLock)
        {
            try
            {
                AlfaServer.mainSource.__ReleaseLockMainSource(aLock);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }
        }

        public void SetTrLock(ref AlfaServerMessage msg, AlfaLock aLock)
        {
            try
            {
                AlfaServer.mainSource.__SetTrLockMainSource(aLock);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }
        }

        public bool ReleaseTrLock(ref AlfaServerMessage msg, AlfaLock aLock, bool bCommit)
        {
            try
            {
                return AlfaServer.mainSource.__ReleaseTrLockMainSource(aLock, bCommit);
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
                return false;
            }
        }

        public AlfaServerOptions GetServerOptions(ref AlfaServerMessage msg)
        {
            return mainSource.Alias.ServerOptions;
        }

        /// <summary>
        /// Answers only when the running alias has ControlClientAliases set; otherwise it returns
        /// null without reading anything. The alias list is read from XML on every call, an unknown
        /// name sets a translated message, and other exceptions are logged at debug level and give
        /// null.
        /// </summary>
        public AlfaCore.Authentication.AuthConfiguration GetAuthConfiguration(ref AlfaServerMessage msg, string aliasName)
        {
            try
            {
                if (!this.ModelSource.Alias.ControlClientAliases)
                {
                    return null;
                }
                AlfaMSAliasManager aManager = new AlfaMSAliasManager();
                aManager.ReadXml();
                AlfaMSAlias al = aManager.Aliases.FindByName(aliasName);
                if (al == null)
                {
                    msg.message = string.Format(AlfaCore.Tr.Translate("Alias {0} not found"), aliasName);
                    LogHelper.WriteDebug(LogSubjects.Application, msg.message); 
                    return null;

                }
                return al.AuthConfiguration;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }

            return null;
        }

        /// <summary>
        /// Works on a clone of the main alias, so the database user name and password given here
        /// affect only this local model source, never the shared alias. The local user is marked
        /// anonymous, and the connection is attached to aLocalMS, marked InUse and opened with true
        /// instead of the false used for request connections.
        /// </summary>
        private AlfaDatabase CreateDBConnectionForWebService(AlfaModelSource aLocalMS, string aUserName, string aPassword)
        {
            AlfaMSAlias alias = mainSource.Alias.Clone();
            aLocalMS.Alias = alias;
            aLocalMS.User.Name = aUserName;
            aLocalMS.User.Type = UserType.Anonymous;
            alias.DatabaseUserName = aUserName;
            alias.DatabaseUserPassword = aPassword;

            string cpool = aLocalMS.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;

            AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(alias, cpool);
            if (db == null)
            {
                LogHelper.WriteError(LogSubjects.Application, "AlfaServer CreateDBConnection\r\n" + "Cannot create the connection to database.");
                throw new AlfaCoreException(Tr.Translate("Cannot create the connection to database."));

            }
            aLocalMS.DB = db;
            db.ModelSource = aLocalMS;
            db.UsageInfo = "InUse";
            db.UserName = aUserName;
            db.OpenBriritorConnection(true);

            return db;
        }

        /// <summary>
        /// Writes one chunk of a file into the external document storage. Chunk number 1 deletes
        /// any existing file and creates it anew, and every other number appends to the existing
        /// file, so chunks must arrive in order starting at 1; the first aSize bytes of buffer are
        /// written.
        /// </summary>
        public void UploadFileToExternalStorage(ref AlfaServerMessage msg, string aFileName, byte[] buffer, int aSize, int aChunkNumber)
        {
            if (!CheckServerState(msg))
            {
                return;
            }

            try
            {
                string storagePath = this.ModelSource.DocManager.StoragePath;
                DirectoryInfo dir = new DirectoryInfo(storagePath);
                if (!dir.Exists)
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document storage {0} does not exist."), storagePath));
                }
                // Path.Combine discards the storage folder when aFileName is rooted, so it is the
                // combined path, not the raw name, that IsInsideFolder checks against the storage
                // folder.
                aFileName = System.IO.Path.Combine(dir.FullName, aFileName);
                if (!ADIF_SchemeManager.IsInsideFolder(dir.FullName, aFileName))
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("Invalid file name: {0}"), aFileName));
                }

                FileStream fs = null;
                try
                {
                    FileInfo inf = new FileInfo(aFileName);
                    if (aChunkNumber == 1)
                    {
                        if (inf.Exists)
                        {
                            System.IO.File.Delete(aFileName);
                        }

                        fs = inf.Create();
                    }
                    else
                    {
                        // Append mode fails if the file does not exist yet, which is the case when
                        // a transfer starts with a chunk number other than 1.
                        fs = inf.Open(FileMode.Append, FileAccess.Write, FileShare.None);
                    }

                    BinaryWriter wr = new BinaryWriter(fs);
                    wr.Write(buffer, 0, aSize);
                    wr.Flush();
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(msg, ex);
            }
        }

        /// <summary>
        /// Returns the piece of the file that starts at anOffset, at most transferBufferSize bytes
        /// long, and null once anOffset reaches the end. With a 10 MB file and 4 MB chunks, offsets
        /// 0 and 4 MB return 4 MB each, offset 8 MB returns 2 MB, and offset 10 MB returns null,
        /// which marks the end of the download.
        /// </summary>
        public byte[] DownloadExternalStorageFile(ref AlfaServerMessage msg, string aFileName, int anOffset)
        {
            if (!CheckServerState(msg))
            {
                return null;
            }

            try
            {
                string storagePath = this.ModelSource.DocManager.StoragePath;
                DirectoryInfo dir = new DirectoryInfo(storagePath);
                if (!dir.Exists)
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document storage {0} does not exist."), storagePath));
                }
                aFileName = System.IO.Path.Combine(dir.FullName, aFileName);
                if (!ADIF_SchemeManager.IsInsideFolder(dir.FullName, aFileName))
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document {0} does not exist."), aFileName));
                }

                FileStream fs = null;
                try
                {
                    FileInfo inf = new FileInfo(aFileName);
                    if (!inf.Exists)
                    {
                        throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document {0} does not exist."), aFileName));
                    }

                    // Null here marks the end of the file and is different from the null returned
                    // after an error, which also sets the message.
                    if (anOffset >= inf.Length)
                    {
                        return null;
                    }

                    fs = inf.OpenRead();
                    fs.Seek(anOffset, System.IO.SeekOrigin.Begin);
                    // The remaining length is taken as an int, and the buffer is sized to the
                    // smaller of it and one transfer chunk.
                    int len = Math.Min(transferBufferSize, (int)(inf.Length - anOffset));
                    byte[] ret = new byte[len];
                    fs.Read(ret, 0, len);
                    return ret;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(msg, ex);
                return null;
            }
        }

        /// <summary>
        /// File.Delete does not throw when the file is missing, so deleting a document that is
        /// already gone ends without an error; a missing storage folder or a name outside it is
        /// reported through msg.
        /// </summary>
        public void DeleteFileFromExternalStorage(ref AlfaServerMessage msg, string aFileName)
        {
            if (!CheckServerState(msg))
            {
                return;
            }

            try
            {
                string storagePath = this.ModelSource.DocManager.StoragePath;
                DirectoryInfo dir = new DirectoryInfo(storagePath);
                if (!dir.Exists)
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document storage {0} does not exist."), storagePath));
                }
                aFileName = System.IO.Path.Combine(dir.FullName, aFileName);
                if (!ADIF_SchemeManager.IsInsideFolder(dir.FullName, aFileName))
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("Invalid file name: {0}"), aFileName));
                }

                System.IO.File.Delete(aFileName);
            }
            catch (Exception ex)
            {
                SetError(msg, ex);
            }
        }

        /// <summary>
        /// Same chunked read as DownloadExternalStorageFile, but rooted at the folder of the
        /// executing assembly instead of the document storage folder.
        /// </summary>
        public byte[] DownloadExternalFile(ref AlfaServerMessage msg, string aFileName, int anOffset)
        {
            if (!CheckServerState(msg))
            {
                return null;
            }

            try
            {
                string storagePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                DirectoryInfo dir = new DirectoryInfo(storagePath);
                if (!dir.Exists)
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document storage {0} does not exist."), storagePath));
                }
                aFileName = System.IO.Path.Combine(dir.FullName, aFileName);
                if (!ADIF_SchemeManager.IsInsideFolder(dir.FullName, aFileName))
                {
                    throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document {0} does not exist."), aFileName));
                }

                FileStream fs = null;
                try
                {
                    FileInfo inf = new FileInfo(aFileName);
                    if (!inf.Exists)
                    {
                        throw new System.IO.IOException(string.Format(AlfaCore.Tr.Translate("The external document {0} does not exist."), aFileName));
                    }

                    if (anOffset >= inf.Length)
                    {
                        return null;
                    }

                    fs = inf.OpenRead();
                    fs.Seek(anOffset, System.IO.SeekOrigin.Begin);
                    int len = Math.Min(transferBufferSize, (int)(inf.Length - anOffset));
                    byte[] ret = new byte[len];
                    fs.Read(ret, 0, len);
                    return ret;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(msg, ex);
                return null;
            }
        }

        /// <summary>
        /// Validates a remote procedure call target: the class must resolve through the assembly
        /// manager, the named method must exist, and a freshly created instance must have a
        /// SetContext method, public or not. The instance is used only for this lookup; any failure
        /// throws AlfaCoreException naming the missing part.
        /// </summary>
        private void CheckRPC(RemoteProcedureCall aRPC)
        {
            Type type = mainSource.AssemblyManager.GetClass(aRPC.Assembly, aRPC.Class);
            if (type == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Assembly {0}, Class {1} do not exist."), aRPC.Assembly, aRPC.Class));
            }

            MethodInfo mi = type.GetMethod(aRPC.Method);
            if (mi == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Assembly {0}, Class {1}, Method {2} do not exist."), aRPC.Assembly, aRPC.Class, aRPC.Method));
            }

            // CreateInstance with no arguments requires a parameterless constructor, public or
            // not; a class without one makes InvokeMember throw before the SetContext check.
            object tmp = type.InvokeMember("", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);
            mi = tmp.GetType().GetMethod("SetContext", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (mi == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Assembly {0}, class {1} does not implement the 'SetContext' method."), aRPC.Assembly, aRPC.Class));
            }
        }

        /// <summary>
        /// Only refreshes server info in the message; a stale server stamp makes GetServerInfo
        /// throw AlfaServerRestartException, which is not caught here.
        /// </summary>
        public void SynchronizeMetamodel(ref AlfaServerMessage msg)
        {
            GetServerInfo(msg);

        }

        /// <summary>
        /// Resets the message, then opens and immediately closes a connection under a fixed prefix;
        /// any failure, including a null database object, is written into msg.
        /// </summary>
        public void TryDBConnection(ref AlfaServerMessage msg)
        {
            msg.Clear(AlfaServer.mainSource);
            try
            {
                AlfaDatabase db = this.CreateDBConnection("BriritorServerMonitor");
                db.Close();
            }
            catch (Exception ex)
            {
                this.SetError(msg, ex);
            }
        }

        /// <summary>
        /// Blocks the calling thread for one second and then returns 1.
        /// </summary>
        public int TestServerThreads()
        {
            Thread.Sleep(1000);
            return 1;
        }
        public static AlfaDatabase TraceDB { get { return traceDB; } }

        /// <summary>
        /// Needs a started main model source, because the trace connection copies its driver type,
        /// subtype, access mode and last connection string. An existing ALFA_SERVERTRACE table is
        /// dropped and recreated, so each start begins with an empty trace.
        /// </summary>
        public static void StartTrace()
        {
            lock (traceHash)
            {
                traceHash.Clear();

                string cpool = mainSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;

                traceDB = AlfaDatabase.CreateDatabaseObject(mainSource.DB.DriverType, mainSource.DB.DriverSubType, mainSource.DB.AccessMode, null, cpool);

                traceDB.OpenConnection(mainSource.DB.LastConnectionString);
                traceDB.DeleteTableIfExists("ALFA_SERVERTRACE");

                // Column types are requested from the trace database for its own driver;
                // OPERATIONID is the primary key and the remaining ten columns are nullable.
                string sql = "CREATE TABLE ALFA_SERVERTRACE (\r\n"
                    + "OPERATIONID " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.String, 32, false) + ", \r\n"
                    + "OPERATIONNAME " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 512, true) + ", \r\n"
                    + "BOOKMARKID " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", \r\n"
                    + "USERID " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n"
                    + "START_TIME " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ", \r\n"
                    + "END_TIME " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ", \r\n"
                    + "BOOKMARK_TIME " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true) + ", \r\n"
                    + "WEB_TIME " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true) + ", \r\n"
                    + "CLIENTS_COUNT " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", \r\n"
                    + "SERVER_THREADS " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", \r\n"
                    + "WEBSESSION " + traceDB.GetColumnTypeSqlName(AlfaDbColumnType.String, 128, true) + ", \r\n";
                string pkName = "ALFA_SERVERTRACE_PK";
                sql += "CONSTRAINT " + pkName + " PRIMARY KEY(OPERATIONID)";
                sql += ")";

                traceDB.ExecuteSql(sql);
            }
        }

        /// <summary>
        /// Closes the trace connection and sets traceDB back to null, which makes GetTraceStatistic
        /// return null afterwards; the trace table itself is left in the database.
        /// </summary>
        public static void StopTrace()
        {
            lock (traceHash)
            {
                traceDB.Close();
                traceDB = null;
                traceHash.Clear();
            }
        }

        /// <summary>
        /// Builds one summary row per distinct BOOKMARKID and OPERATIONNAME pair from the trace
        /// table, giving execution count, minimum, maximum and average time, and client and thread
        /// figures. It reads the table once for the distinct list and once more per bookmark, all
        /// while holding the trace lock.
        /// </summary>
        public AlfaDataSet GetTraceStatistic()
        {
            lock (traceHash)
            {
                if (traceDB == null)
                {
                    return null;
                }

                string sql = "SELECT DISTINCT BOOKMARKID, OPERATIONNAME FROM ALFA_SERVERTRACE";
                AlfaDataSet ds = traceDB.GetDataSet(sql);

                AlfaDataSet ret = new AlfaDataSet();

                ret.AddColumn("BookmarkId", AlfaValueType.Integer, false);
                ret.AddColumn("BookmarkName", AlfaValueType.String, false);
                ret.AddColumn("ExecutionCount", AlfaValueType.Integer, false);
                ret.AddColumn("MaxTime", AlfaValueType.Real, false);
                ret.AddColumn("MinTime", AlfaValueType.Real, false);
                ret.AddColumn("AverageTime", AlfaValueType.Real, false);
                ret.AddColumn("MaxWebClients", AlfaValueType.Real, false);
                ret.AddColumn("AverageWebClients", AlfaValueType.Real, false);
                ret.AddColumn("MaxServerThreads", AlfaValueType.Real, false);
                ret.AddColumn("AverageServerThreads", AlfaValueType.Real, false); ;


                for (int i = 0; i < ds.Count; i++)
                {
                    int bookmarkId = ds.GetInt(i, "BOOKMARKID");
                    string bookmarkName = ds.GetString(i, "OPERATIONNAME");

                    sql = "SELECT BOOKMARK_TIME,WEB_TIME,CLIENTS_COUNT,SERVER_THREADS FROM ALFA_SERVERTRACE WHERE BOOKMARKID = "
                        + bookmarkId.ToString() + " ORDER BY BOOKMARK_TIME DESC";

                    AlfaDataSet data = traceDB.GetDataSet(sql);

                    // A bookmark needs at least two rows to appear. Rows come ordered by
                    // BOOKMARK_TIME descending and the loop starts at index 1, so the single
                    // longest run is left out: times 9, 4 and 2 give max 4, min 2, average 3 and
                    // ExecutionCount 2.
                    if (data.Count > 1)
                    {
                        double maxTime = 0;
                        // minTime starts at double.MaxValue so the first row read always replaces
                        // it; maxTime starts at 0, which assumes times are not negative.
                        double minTime = double.MaxValue;
                        double averageTime = 0;

                        int maxClients = 0;
                        int averageClients = 0;

                        int maxServerThreads = 0;
                        int averageServerThreads = 0;

                        for (int j = 1; j < data.Count; j++)
                        {
                            double d = data.GetReal(j, "BOOKMARK_TIME");
                            maxTime = Math.Max(maxTime, d);
                            minTime = Math.Min(minTime, d);
                            averageTime += d;

                            int k = data.GetInt(j, "CLIENTS_COUNT");
                            maxClients = Math.Max(maxClients, k);
                            averageClients += k;

                            k = data.GetInt(j, "SERVER_THREADS");
                            maxServerThreads = Math.Max(maxServerThreads, k);
                            averageServerThreads += k;
                        }

                        ret.AddEmptyRow();
                        ret.PutValue(ret.Count - 1, "BookmarkId", bookmarkId);
                        ret.PutValue(ret.Count - 1, "BookmarkName", bookmarkName);
                        ret.PutValue(ret.Count - 1, "ExecutionCount", data.Count - 1);
                        ret.PutValue(ret.Count - 1, "MaxTime", maxTime);
                        ret.PutValue(ret.Count - 1, "MinTime", minTime);
                        ret.PutValue(ret.Count - 1, "AverageTime", averageTime / (data.Count - 1));
                        ret.PutValue(ret.Count - 1, "MaxWebClients", maxClients);
                        // The client and thread sums are ints, so these averages use integer
                        // division: client counts 3 and 4 give 7 / 2 = 3, not 3.5.
                        ret.PutValue(ret.Count - 1, "AverageWebClients", averageClients / (data.Count - 1));
                        ret.PutValue(ret.Count - 1, "MaxServerThreads", maxServerThreads);
                        ret.PutValue(ret.Count - 1, "AverageServerThreads", averageServerThreads / (data.Count - 1));

                    }
                }
                if (ret != null)
                {
                    ret.Info = new AlfaDataSetInfo();
                    ret.Info.CreateColInfo("BookmarkId", ret.GetColIndex("BookmarkId"), 10);
                    ret.Info.CreateColInfo("BookmarkName", ret.GetColIndex("BookmarkName"), 10);
                    ret.Info.CreateColInfo("ExecutionCount", ret.GetColIndex("ExecutionCount"), 10);
                    ret.Info.CreateColInfo("MaxTime", ret.GetColIndex("MaxTime"), 10);
                    ret.Info.CreateColInfo("MinTime", ret.GetColIndex("MinTime"), 10);
                    ret.Info.CreateColInfo("AverageTime", ret.GetColIndex("AverageTime"), 10);
                    ret.Info.CreateColInfo("MaxWebClients", ret.GetColIndex("MaxWebClients"), 10);
                    ret.Info.CreateColInfo("AverageWebClients", ret.GetColIndex("AverageWebClients"), 10);
                    ret.Info.CreateColInfo("MaxServerThreads", ret.GetColIndex("MaxServerThreads"), 10);
                    ret.Info.CreateColInfo("AverageServerThreads", ret.GetColIndex("AverageServerThreads"), 10);
                }

                return ret;
            }
        }
        /// <summary>
        /// The poller is given this server and the main model source; it exists from here until
        /// StopRTPolling sets rtPolling back to null.
        /// </summary>
        private void StartRTPolling()
        {
            rtPolling = new AlfaServer_RuntimePolling(this, mainSource);
            rtPolling.Start();
        }

        /// <summary>
        /// Stops and disposes the poller if one exists and clears the reference in every case, so
        /// calling it twice does no harm.
        /// </summary>
        private void StopRTPolling()
        {
            if (rtPolling != null)
            {
                rtPolling.Stop();
                rtPolling.Dispose();
            }
            rtPolling = null;
        }

        /// <summary> Start the Email Server
        /// </summary>
        public void StartEmailServer()
        {
            string info = "Briritor Server: Start Email Server";
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, info);

            // Failures are logged and not rethrown, so Start carries on and still marks the server
            // ready.
            try
            {
                emailServer = new EMailManager_Server(this, mainSource);
                emailServer.Start();
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteError(LogSubjects.Application, info, ex);
            }
        }

        /// <summary> Stops the Email Server
        /// </summary>
        public void StopEmailServer()
        {
            string info = "Briritor Server: Stop Email Server";
            // The finally block clears the field even when Stop or Dispose threw, so a second call
            // does nothing.
            if (emailServer != null)
            {
                QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, info);

                try
                {
                    emailServer.Stop();
                    emailServer.Dispose();
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteError(LogSubjects.Application, info + " Exception: " + ex.Message, ex, true);
                }
                finally
                {
                    emailServer = null;
                }
            }
        }

        /// <summary> Start the Event Server
        /// </summary>
        public void StartEventServer()
        {
            string info = "Briritor Server: Start Event Server";
            QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, info);

            // Like the email worker, a start failure is only logged, here under the method name
            // rather than the info text.
            try
            {
                eventServer = new EventManager_Server(this, mainSource);
                eventServer.Start();
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteError(LogSubjects.Application, "StartEventServer", ex);
            }
        }

        /// <summary> Stops the Event Server
        /// </summary>
        public void StopEventServer()
        {
            string info = "Briritor Server: Stop Event Server";
            // The finally block clears the field even when Stop or Dispose threw, so a second call
            // does nothing.
            if (eventServer != null)
            {
                QuanoLix.LogHelper.WriteInfo(LogSubjects.Application, info);

                try
                {
                    eventServer.Stop();
                    eventServer.Dispose();
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteError(LogSubjects.Application, info + " Exception: " + ex.Message, ex, true);
                }
                finally
                {
                    eventServer = null;
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the event worker is not running, so callers never receive
        /// null.
        /// </summary>
        public List<AlfaServerAsyncTask> GetEventAsyncTasks()
        {
            if (eventServer != null)
            {
                return eventServer.GetAsyncTasks();
            }
            return new List<AlfaServerAsyncTask>();
        }

        /// <summary>
        /// Delegates to the poller, which exists only between StartRTPolling and StopRTPolling.
        /// </summary>
        public int GetActiverServers(string sAliasName)
        {
            return rtPolling.GetActiveServers(sAliasName);
        }
    }
}
