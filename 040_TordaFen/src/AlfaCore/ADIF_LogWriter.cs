using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;


namespace AlfaCore
{
    /// <summary>
    /// Log of one ADIF job. Open starts the session log, which collects tab-separated, timestamped
    /// entries and, in verbose mode, the data that the steps return; GetSessionLog gives its text
    /// for the session's LOG column and Close ends it. The entries (without the data blocks) are
    /// also kept in the local log, which stays readable after Close for the local caller.
    /// Warnings and errors are collected separately, so the job status can be derived from them.
    /// </summary>
    public class ADIF_LogWriter : IAlfaLogWriter, IDisposable
    {
        /// <summary>
        /// Arguments are timestamp, entry type and message, as in AlfaLogWriter.
        /// </summary>
        protected string entryFormat = "{0}\t{1}\t{2}";

        protected AlfaModelSource ms;
        protected RemoteProcedureCall rpc;
        protected ADIF_Arguments args;

        protected StringBuilder sessionLog = null;
        protected StringBuilder localLog = new StringBuilder();
        protected List<string> warnings = new List<string>();
        protected List<string> errors = new List<string>();
        protected bool bVerbose;

        private readonly object lockObject = new object();
        private bool disposedValue = false;

        // Constructor
        public ADIF_LogWriter(AlfaModelSource aMS, RemoteProcedureCall anRPC, ADIF_Arguments anArgs)
        {
            ms = aMS;
            rpc = anRPC;
            args = anArgs;
            if (args != null)
                bVerbose = args.Verbose;
        }

        // Properties
        public bool IsOpen
        {
            get { return sessionLog != null; }
        }

        public bool IsVerboseMode
        {
            get { return bVerbose; }
            set { bVerbose = value; }
        }

        /// <summary>
        /// Messages of every warning written, in order. They stay available after Close.
        /// </summary>
        public List<string> Warnings
        {
            get { return warnings; }
        }

        /// <summary>
        /// Messages of every error written, in order. They stay available after Close.
        /// </summary>
        public List<string> Errors
        {
            get { return errors; }
        }

        // Methods
        /// <summary>
        /// Starts an empty session log. Opening an open writer keeps its session log.
        /// </summary>
        public void Open()
        {
            lock (lockObject)
            {
                if (sessionLog == null)
                    sessionLog = new StringBuilder();
            }
        }

        /// <summary>
        /// Ends the session log. Take its text with GetSessionLog before; the local log, the
        /// warnings and the errors are kept.
        /// </summary>
        public void Close()
        {
            lock (lockObject)
            {
                sessionLog = null;
            }
        }

        /// <summary>
        /// True when the job was started by the ADIF debugger of Expand (see
        /// ADIF_Export.DoExportDebug).
        /// </summary>
        public bool CalledFromAdifDebugger()
        {
            return rpc != null && rpc.ExecutedBy == ADIF_Process.EXECUTEDBY_EXPANDADIFDEBUGGER;
        }

        /// <summary>
        /// Everything written since Open, data blocks included. Empty once the writer is closed.
        /// </summary>
        public string GetSessionLog()
        {
            lock (lockObject)
            {
                return sessionLog != null ? sessionLog.ToString() : "";
            }
        }

        /// <summary>
        /// The entries of the job without the data blocks. Also readable after Close.
        /// </summary>
        public string GetLocalLog()
        {
            lock (lockObject)
            {
                return localLog.ToString();
            }
        }

        /// <summary>
        /// Writes one entry to the session log and the local log. Nothing is written while the
        /// writer is closed. The entry type is free text ("START", "DEBUG_INFO" ...) and does not
        /// add to Warnings or Errors.
        /// </summary>
        public virtual void Write(string anEntryType, string aMessage)
        {
            lock (lockObject)
            {
                if (sessionLog == null)
                    return;
                string entry = string.Format(entryFormat, GetDateTimeString(DateTime.Now), anEntryType, aMessage);
                sessionLog.AppendLine(entry);
                localLog.AppendLine(entry);
            }
        }

        /// <summary>
        /// Warning and error entries are also collected in Warnings and Errors.
        /// </summary>
        public virtual void Write(AlfaLogEntryType anEntryType, string aMessage)
        {
            switch (anEntryType)
            {
                case AlfaLogEntryType.ERROR:
                    WriteError(aMessage);
                    break;
                case AlfaLogEntryType.WARNING:
                    WriteWarning(aMessage);
                    break;
                case AlfaLogEntryType.INFO:
                    WriteInfo(aMessage);
                    break;
                case AlfaLogEntryType.BEGIN:
                    Write(Tr.Translate("BEGIN"), aMessage);
                    break;
                case AlfaLogEntryType.END:
                    Write(Tr.Translate("END"), aMessage);
                    break;
                case AlfaLogEntryType.NONE:
                    Write("", aMessage);
                    break;
                default:
                    Write(anEntryType.ToString().ToUpperInvariant(), aMessage);
                    break;
            }
        }

        public virtual void WriteInfo(string anInfo)
        {
            Write(Tr.Translate("INFORMATION"), anInfo);
        }

        public virtual void WriteWarning(string aWarning)
        {
            lock (lockObject)
            {
                warnings.Add(aWarning);
            }
            Write(Tr.Translate("WARNING"), aWarning);
        }

        public virtual void WriteError(string anError)
        {
            lock (lockObject)
            {
                errors.Add(anError);
            }
            Write(Tr.Translate("ERROR"), anError);
        }

        public virtual void WriteError(Exception ex)
        {
            WriteError(ADIF_SchemeManager.GetExceptionText(ex));
        }

        /// <summary>
        /// Adds a block of text (a statement, a result, an exception text) below the last entry of
        /// the session log. It is not part of the local log.
        /// </summary>
        public virtual void WriteData(string aData)
        {
            lock (lockObject)
            {
                if (sessionLog == null || aData == null)
                    return;
                sessionLog.AppendLine(aData);
            }
        }

        /// <summary>
        /// Adds a data set to the session log as a block of tab-separated lines: the column names,
        /// then one line per row.
        /// </summary>
        public virtual void WriteDataSet(AlfaDataSet aDS)
        {
            if (aDS == null)
                return;

            StringBuilder sb = new StringBuilder();
            AlfaStrArray cols = aDS.Columns;
            for (int c = 0; c < cols.Count; c++)
            {
                if (c > 0)
                    sb.Append('\t');
                sb.Append(cols[c]);
            }
            sb.AppendLine();

            for (int r = 0; r < aDS.Rows.Count; r++)
            {
                AlfaDataSetRow row = aDS.Rows[r];
                for (int c = 0; c < cols.Count; c++)
                {
                    if (c > 0)
                        sb.Append('\t');
                    sb.Append(row.GetString(c));
                }
                sb.AppendLine();
            }

            WriteData(sb.ToString().TrimEnd('\r', '\n'));
        }

        /// <summary>
        /// Written as UTC XML date-time, like the entries of AlfaLogWriter.
        /// </summary>
        protected virtual string GetDateTimeString(DateTime dt)
        {
            return System.Xml.XmlConvert.ToString(dt, System.Xml.XmlDateTimeSerializationMode.Utc);
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
