/*
 * Base for jobs started through a RemoteProcedureCall that also acts as their log sink.
 * BeginExecute must run before any logging, since it stores the call and model source that Write
 * dereferences. For remote calls, BeginExecute registers the job and StartLog opens a second
 * database connection and creates a log table named after the call's Uid. EndLog and EndExecute
 * close that connection, stop the heartbeat and unregister the job. Write sends remote-call
 * messages to the table through WriteDB and local ones to the context's log writer, while a
 * timer-driven heartbeat repeats a status message under the same lock as ordinary writes.
 */
using System;
using QuanoLix;
using System.Text.RegularExpressions;
using System.Threading;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore
{
    public class AlfaServerExecutable : AlfaExecutable, IAlfaLogWriter
	{
		protected RemoteProcedureCall rpc;
		protected AlfaDatabase logDB;
		protected AlfaModelSource ms;
		/// <summary>
		/// Next RECID for the log table; it grows by one for each row added, including rows whose
		/// transaction is later not committed.
		/// </summary>
		protected int logCounter;
		protected string logTable = "";
		protected bool bLogVerbose;
		/// <summary>
		/// Filled from the call's XML argument in BeginExecute; only the presence of a logverbose
		/// key is checked here.
		/// </summary>
		protected AlfaNameValueCollection arguments = new AlfaNameValueCollection();

		//hartBeat members
		protected Timer hbTimer;
		protected int hbInterval = 60;//sec
		protected string hbMessage = Tr.Translate("Working...");
		/// <summary>
		/// Guards Write and the heartbeat timer, whose callback runs on a thread-pool thread.
		/// </summary>
		readonly private Object lockObject = new Object();

		public AlfaServerExecutable()
		{
		}

		public bool IsVerboseMode
		{
			get { return bLogVerbose; }
			set { bLogVerbose = value; }
		}

		public bool IsOpen
		{
			// True when a log-table connection is open; otherwise reports the context log writer's
			// state, which needs ms set by BeginExecute.
			get {
				if (logDB != null) return true;
				return (ms.Context.LogWriter != null) && ms.Context.LogWriter.IsOpen;
			}
		}

		#region protected methods
		protected virtual void BeginExecute(RemoteProcedureCall aRPC)
		{
            LogHelper.WriteDebug(LogSubjects.Core, $"RPCJob.Execute: {aRPC.Assembly}.{aRPC.Class}.{aRPC.Method}");

			// The model source comes from the ambient context, not from the call.
			ms = Cntx.ModelSource;
			rpc = aRPC;
			arguments.ReadFromXml(aRPC.Arg);
			
			// A failure while applying the data format is logged and does not stop the job.
			try
			{
				if (ms.DB != null)
				{
					ms.DB.SetDataFormat();
				}
			}
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

			// Any logverbose argument, whatever its value, switches on verbose logging.
			if (arguments["logverbose"] != null)
			{
				bLogVerbose = true;
			}

			// Checked after the data-format step, which simply skips a null DB.
			if (Cntx.ModelSource.DB == null)
			{
                throw new AlfaCoreException(Tr.Translate("Database object is set to null."));
			}

			if (aRPC.IsRemote)
			{
                // Remote calls are recorded under their Uid with an Assembly.Class.Method name;
                // EndExecute removes them with UnregisterJob.
                RemoteProcedureCallManager man = new RemoteProcedureCallManager(ms.DB);
				man.Init();
				man.RegisterNewJob(aRPC.Uid, aRPC.Assembly + "." + aRPC.Class + "." + aRPC.Method);
			}

		}

		protected virtual void EndExecute()
		{
			// Each cleanup step has its own try block, so a failure in one is logged and the later
			// steps still run.
			try
			{
				if (ms.DB != null)
				{
					ms.DB.SetDataFormat();
				}
			} 
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

			try
			{
				EndHartbeat();
			}
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

			try
			{
				if (rpc.IsRemote)
				{
                    RemoteProcedureCallManager man = new RemoteProcedureCallManager(ms.DB);
					man.UnregisterJob(rpc.Uid);
				}
			}
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

		}

		protected void StartLog()
		{
			// Without a Uid there is no log table, and not even the start entry is written.
			if (String.IsNullOrEmpty(rpc.Uid)) return;

			logTable = rpc.Uid;
			if (rpc.IsRemote)
			{
				try
				{
					// The Uid is concatenated into the table and constraint names, so only
					// letters, digits, underscore, dollar and hash are accepted.
					if (!Regex.IsMatch(logTable, "^[A-Za-z0-9_$#]+$"))
					{
						throw new AlfaCoreException("Invalid log table name.");
					}

					// open connection
                    string applicationUniqueID = ms.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
                    // Opens a separate connection with the job database's driver, access mode and
                    // last connection string; WriteDB runs its own transactions on it.
                    logDB = AlfaDatabase.CreateDatabaseObject(ms.DB.DriverType, ms.DB.DriverSubType, ms.DB.AccessMode, null, applicationUniqueID);
					logDB.OpenConnection(ms.DB.LastConnectionString);

					// create log table
					logDB.DeleteTableIfExists(logTable);
					string sql = "CREATE TABLE " + logTable + "(";
					sql += "RECID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", ";
					sql += "TIME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ", ";
					sql += "JOBSTATUS " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 64, true) + ", ";
					// MESSAGE is sized 1902, while WriteDB cuts pieces to at most 1900 characters,
					// or 500 on Oracle.
					sql += "MESSAGE " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 1902, true) + ",";

					string constraintName = logTable + "_PK";				
					sql += "CONSTRAINT " + constraintName + " PRIMARY KEY(RECID)";
					sql += ")";
                    logDB.ExecuteSql(sql);
				}
                catch (Exception ex)
				{
                    // On any failure the connection is closed and logDB is set to null, so WriteDB
                    // later drops messages without error and the job itself carries on.
                    LogHelper.WriteDebug(LogSubjects.Core, "Exception: " + ex.Message);
					if (logDB != null)
					{
						try
						{
							logDB.CloseConnection();
						}
                        catch (Exception exc)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, "Exception: " + exc.Message);
                        }
                        logDB = null;
					}
				}
			}
			// Written even when table creation failed; for a remote call without logDB it is then
			// dropped.
			WriteInfo(Tr.Translate("Job has been started."));	
		}

		protected void EndLog()
		{
			// Logged before the connection is closed, because WriteDB needs logDB.
			Write(Tr.Translate("FINISHED"), Tr.Translate("Job has been finished."));

			if (logDB != null)
			{
				try
				{
					try
					{
						logDB.CloseConnection();
					}
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    }
                    logDB = null;
				}
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                }
            }
		}

		/// <summary>
		/// For a time of 14:05:09.042, the result is the culture-dependent short date followed by
		/// 14:05:09:042.
		/// </summary>
		protected string GetTimeStamp()
		{
			DateTime now = DateTime.Now;
			return string.Format("{0} {1}:{2}:{3}:{4}",
									now.ToShortDateString(),
									now.Hour.ToString("D2"),
									now.Minute.ToString("D2"),
									now.Second.ToString("D2"),
									now.Millisecond.ToString("D3"));
		}

        public void Write(AlfaLogEntryType anEntryType, string aMessage)
        {
            switch (anEntryType)
            {
                case AlfaLogEntryType.ERROR:
                    Write(Tr.Translate("ERROR"), aMessage);
                    break;

                case AlfaLogEntryType.WARNING:
                    Write(Tr.Translate("WARNING"), aMessage);
                    break;

                case AlfaLogEntryType.INFO:
                    Write(Tr.Translate("INFO"), aMessage);
                    break;

                case AlfaLogEntryType.NONE:
                    // NONE passes an empty type, which leaves JOBSTATUS unset in the log table.
                    Write("", aMessage);
                    break;

                case AlfaLogEntryType.BEGIN:
                    Write(Tr.Translate("BEGIN"), aMessage);
                    break;

                case AlfaLogEntryType.END:
                    Write(Tr.Translate("END"), aMessage);
                    break;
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
            this.Write(Tr.Translate("WARNING"), this.GetExceptionText(ex));
        }

		public void WriteError(string aMessage)
		{
			Write(Tr.Translate("ERROR"), aMessage);
		}

        public void WriteError(Exception ex)
        {
            // Exceptions are labelled EXCEPTION, not ERROR.
            this.Write(Tr.Translate("EXCEPTION"), this.GetExceptionText(ex));
        }

        /// <summary>
        /// Walks to the innermost exception and returns only its message and stack trace, each
        /// followed by CRLF. Outer messages are not included, and null gives an empty string.
        /// </summary>
        public string GetExceptionText(Exception ex)
        {
            string strException = "";
            while (ex != null)
            {
                if (ex.InnerException == null)
                {
                    strException += ex.Message + "\r\n" + ex.StackTrace + "\r\n";
                    break;
                }
                ex = ex.InnerException;
            }
            return strException;
        }

		public void Write(string aMsgType, string aMessage)
		{
            lock (lockObject)
            { 
                // Remote calls always go to the table, verbose or not; the INFO filter below
                // applies only to the context writer.
                if (rpc.IsRemote)
				{
					WriteDB(aMsgType, aMessage);
					return;
				}
				if ((ms.Context.LogWriter != null))
				{
					// Compared with the translated label, so only entries typed exactly as the
					// translated INFO are dropped when not verbose; with no context writer the
					// message is discarded.
					if (!bLogVerbose && aMsgType.Equals(Tr.Translate("INFO"))) return;
					ms.Context.LogWriter.Write(aMsgType, aMessage);
				}

            }
		}

		public void WriteDB(string aMsgType, string aMessage)
		{
			if (logDB == null) return;
			// Maximum characters per row, below the 1902-character column; Oracle uses 500.
			int length = 1900;
			if (logDB.DriverType == AlfaDbDriverType.Oracle)
			{
				length = 500;
			}

			try
			{
				logDB.StartTransactionInternal();
				bool bIsCommit = false;
				AlfaDbWriter writer = null;
				try
				{
					writer = logDB.CreateWriter(DbWriteOperation.Insert);
					writer.Open(logTable);
					DateTime dt = DateTime.Now.ToUniversalTime();
					// A 4,000-character message gives rows of 1900, 1900 and 200 characters, or
					// eight rows of 500 on Oracle, all with the same UTC time and consecutive
					// RECIDs. An empty message inserts no rows.
					for (int curPos = 0; curPos < aMessage.Length; )
					{
						int curLength = Math.Min(length, aMessage.Length - curPos);
						string pieceOfMsg = aMessage.Substring(curPos, curLength);
						writer.AddRecord();
						writer.PutIntField(0, logCounter++);
						writer.PutDateTimeField(1, dt);
						if (!String.IsNullOrEmpty(aMsgType))
						{
							writer.PutStringField(2, aMsgType);
						}
						writer.PutStringField(3, pieceOfMsg);

						curPos += curLength;
					}

					writer.ApplyChanges();
					// Reached only after every piece was applied; an exception leaves bIsCommit
					// false, so the transaction ends without commit.
					bIsCommit = true;
				}
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                }
                finally
				{
					if (writer != null)
					{
						writer.Close();
					}
					// Runs on every path once the transaction has started, committing or not
					// according to bIsCommit.
					logDB.EndTransactionInternal(bIsCommit);
				}
			}
            catch (Exception ex)
            {
                // Errors, including those from starting the transaction, are logged and never
                // reach the caller.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
		}
		#endregion

		#region HardBeat methods
		protected virtual void StartHartbeat(string aHartbeatMessage)
		{
            lock (lockObject)
            {
                // A running heartbeat is stopped first, so only one timer exists at a time.
                if (hbTimer != null)
                {
                    EndHartbeat();
                }
                hbMessage = aHartbeatMessage;

                TimerCallback timerDelegate = new TimerCallback(DoHartbeat);
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                // First tick after 10 seconds, then every 10 seconds.
                hbTimer = new Timer(timerDelegate, autoEvent, 10000, 10000);
            }
		}

		protected virtual void EndHartbeat()
		{
            lock (lockObject)
            {
                if (hbTimer == null)
                {
                    // Without a timer this returns at once, so a second call has no effect.
                    return;
                }
                hbTimer.Dispose();
                hbTimer = null;
            }
        }

        protected void DoHartbeat(Object aStateInfo)
        {
            lock (lockObject)
            {
                // Write takes the same lock again; a C# lock is re-entrant on one thread, so this
                // nests instead of blocking.
                this.Write(Tr.Translate("INFO"), hbMessage);
            }
        }
		#endregion

		#region ILogWriter
		/// <summary>
		/// Explicit interface members are reached only through an IAlfaLogWriter reference and
		/// write to LogHelper instead of the job log; this overload only logs a warning and
		/// discards the message.
		/// </summary>
		void IAlfaLogWriter.Write(String anEntryType, String aMessage)
		{
            LogHelper.WriteWarning(LogSubjects.Core, "Method 'AlfaServerExecutable.Write' Not Implemented");
		}

		void IAlfaLogWriter.Write(AlfaLogEntryType anEntryType, String aMessage)
		{
			switch (anEntryType)
			{
                case AlfaLogEntryType.BEGIN:
                    LogHelper.WriteInfo(LogSubjects.Core, aMessage);
					break;
                case AlfaLogEntryType.END: 
                    LogHelper.WriteInfo(LogSubjects.Core, aMessage);
					break;
                case AlfaLogEntryType.INFO: 
                    LogHelper.WriteInfo(LogSubjects.Core, aMessage);
					break;
                case AlfaLogEntryType.ERROR: 
                    LogHelper.WriteError(LogSubjects.Core, aMessage);
					break;
                case AlfaLogEntryType.WARNING: 
                    LogHelper.WriteWarning(LogSubjects.Core, aMessage);
					break;
                case AlfaLogEntryType.NONE: 
                    // NONE is logged under the General subject, the other types under Core.
                    LogHelper.WriteInfo(LogSubjects.General, aMessage);
					break;
			}
		}

		void IAlfaLogWriter.WriteInfo(String anInfo)
		{
            LogHelper.WriteInfo(LogSubjects.Core, anInfo);
		}

		void IAlfaLogWriter.WriteWarning(String aWarning)
		{
            LogHelper.WriteWarning(LogSubjects.Core, aWarning);
		}

		void IAlfaLogWriter.WriteError(String anError)
		{
            LogHelper.WriteError(LogSubjects.Core, anError);
		}

		void IAlfaLogWriter.WriteError(Exception ex)
		{
            LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
		}
		#endregion
	};
}
