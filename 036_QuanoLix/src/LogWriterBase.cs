/*
 * Sends log messages to up to three sinks: a rotating text-file trace listener, a Seq trace
 * listener and the Windows event log. Constructors or the Init methods create the listeners.
 * Creation and registration in the process-wide Trace.Listeners collection happen under one static
 * lock, and the _traceFileEnabled and _traceSeqEnabled flags record whether each sink came up.
 * TraceInfo, TraceWarning, TraceError and TraceDebug read each LogItem's External, File and Event
 * flags to choose the sinks. They hand each sink a message that FormatMessage builds as a header
 * line with time, thread id and process name, followed by an indented body. Event-log output also
 * needs the static registration flag, which LogSourceName, RegisterLogSource and
 * IsEventSourceRegistered set and every instance shares.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using QuanoLix.Logging;
using QuanoLix.Logging.File;
using QuanoLix.Logging.Seq;

namespace QuanoLix
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Listeners leave Trace.Listeners only in Dispose, so an instance that is never disposed keeps
    /// its listeners registered globally.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LogWriterBase : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares it; it guards listener creation, registration, the
        /// flush in Dispose and removal, but it is not taken while messages are written.
        /// </summary>
        private static readonly object LockObject = new();
        /// <summary>
        /// Prefixed to the header line of every formatted message.
        /// </summary>
        private const string TabulatorStop = "   ";
        /// <summary>
        /// Pad width for body lines: FormatMessage(string) puts 40 spaces in front of each line.
        /// </summary>
        private const int TabSize = 40;
        /// <summary>
        /// Read once per instance and printed on the second header line of every message.
        /// </summary>
        private readonly string processName = Process.GetCurrentProcess().ProcessName;

        private AlfaTextWriterTraceListener _textWriterTraceListener;
        private SeqWriterTraceListener _seqWriterTraceListener;
        private bool _traceFileEnabled;
        private bool _traceSeqEnabled;

        /// <summary>
        /// Static, so setting LogSourceName on one instance or calling RegisterLogSource changes
        /// event-log output for all instances. WriteToWindowsEventLog and WriteFormattedMessage
        /// both return early or skip writing while it is false.
        /// </summary>
        private static bool _eventSourceRegistered;

        public string LogSourceName
        {
            get => _logSourceName;
            // The flag is cleared first, so a failed or negative lookup leaves it false.
            // IsEventSourceRegistered already stores its result in the flag, so the assignment
            // inside the if only repeats it.
            set
            {
                _logSourceName = value;
                _eventSourceRegistered = false;
                if (IsEventSourceRegistered(value))
                {
                    _eventSourceRegistered = true;
                }
            }
        }
        /// <summary>
        /// Source name passed to EventLog.WriteEntry. The shared flag is not checked for this
        /// default until the setter runs or RegisterLogSource is called.
        /// </summary>
        private string _logSourceName = "Briritor";

        public string MetModelVersion
        {
            // Returns an empty string when no Seq listener exists.
            get => _seqWriterTraceListener != null ? _seqWriterTraceListener.MetaModelVersion : "";
            set
            {
                // Ignored when there is no Seq listener or the value is blank, so this property
                // cannot clear the version.
                if (_seqWriterTraceListener != null && !string.IsNullOrWhiteSpace(value))
                {
                    _seqWriterTraceListener.MetaModelVersion = value;
                }
            }
        }

        public string ApplicationName { get; set; } = "Briritor Web Application";
        /// <summary>
        /// Filters only WriteToWindowsEventLog; the file and Seq writes in the Trace methods ignore
        /// it.
        /// </summary>
        public LogLevelDepth LoggingLevelDepth { get; set; } = LogLevelDepth.Information;

        /// <summary>
        /// LogMaxFileSize, LogMaxTime and LogSuffix are passed by value to the text listener when
        /// it is created, so changing them later does not affect an existing listener.
        /// </summary>
        public int LogMaxFileSize = 50;
        public int LogMaxTime = 24;
        /// <summary>
        /// Offset added to the TraceEventType value for file and event-log ids, e.g. 50000 +
        /// Information (8) = 50008. The Seq listener gets the bare type value (8).
        /// </summary>
        public int EventIdBase = 50000;
        public string LogSuffix = "Timestamp";
        public bool EventSourceRegistered => _eventSourceRegistered;
        public bool AnalyzeDllDependenciesOnLoad { get; set; } = false;

        #region Constructors
        /// <summary>
        /// No sink is enabled here; messages that reach WriteFormattedMessage then go to
        /// Trace.Write as the fallback.
        /// </summary>
        public LogWriterBase()
        {
            _traceFileEnabled = false;
        }

        public LogWriterBase(string traceFilePath,
                             string aliasName,
                             string logSuffix = "Timestamp",
                             int logMaxFileSize = 50,
                             int logMaxTime = 24)
        {
            // Assigned before InitFileWriter because the listener is constructed from these
            // values.
            LogSuffix = logSuffix;
            LogMaxFileSize = logMaxFileSize;
            LogMaxTime = logMaxTime;
            InitFileWriter(traceFilePath, aliasName);
        }

        /// <summary>
        /// Seq only: _traceFileEnabled stays false, so WriteFormattedMessage also sends its text
        /// through Trace.Write, which reaches this Seq listener as well.
        /// </summary>
        public LogWriterBase(string serverUrl, string apiKey, string executionEnvironment, string aliasName, string mmVersion)
        {
            InitSeqWriter(serverUrl, apiKey, executionEnvironment, aliasName, mmVersion);
        }

        public LogWriterBase(string traceFilePath, string serverUrl, string apiKey, string executionEnvironment, string aliasName, string mmVersion, string logSuffix = "Timestamp", int logMaxFileSize = 50, int logMaxTime = 24, int eventIdBase = 50000)
        {
            LogSuffix = logSuffix;
            LogMaxFileSize = logMaxFileSize;
            LogMaxTime = logMaxTime;
            EventIdBase = eventIdBase;
            // File listener first, then Seq; each init catches its own failure, so one sink
            // failing does not stop the other.
            InitFileWriter(traceFilePath, aliasName);
            InitSeqWriter(serverUrl, apiKey, executionEnvironment, aliasName, mmVersion);
        }
        #endregion

        #region Inits

        /// <summary>
        /// Initialize the Trace
        /// </summary>
        public void InitFileWriter(string traceFilePath, string aliasName)
        {
            EnsureTextFileTraceListener(traceFilePath, aliasName);
        }

        /// <summary>
        /// Try set the Trace and the LocalTrace if don't exists.
        /// </summary>
        private void EnsureTextFileTraceListener(string traceFilePath, string aliasName)
        {
#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                // A blank path disables file tracing but leaves any listener that already exists
                // in place.
                if (!string.IsNullOrWhiteSpace(traceFilePath))
                {
                    // Only the first successful call creates a listener; a later call with another
                    // path keeps the first listener and just sets the flag to true again.
                    if (_textWriterTraceListener == null)
                    // not yet initialized
                    {
                        lock (LockObject)
                        {
                            _textWriterTraceListener = new(traceFilePath, aliasName, LogSuffix, LogMaxFileSize, LogMaxTime);
                            Trace.Listeners.Add(_textWriterTraceListener);
                            // AutoFlush is global to Trace. The Trace methods below also read it
                            // to decide whether to flush after each write.
                            Trace.AutoFlush = true;
                        }
                    }
                    _traceFileEnabled = true;
                }
                else
                {
                    _traceFileEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is dropped; the only effect of a failure is that file tracing is
                // disabled.
                _ = ex.Message;
                _traceFileEnabled = false;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        public void InitSeqWriter(string serverUrl, string apiKey, string executionEnvironment, string aliasName, string mmVersion)
        {
#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                // Nothing checks for an existing listener here, so each call with a non-blank URL
                // adds another listener to Trace.Listeners, and the field keeps only the newest
                // one.
                if (!string.IsNullOrWhiteSpace(serverUrl))
                {
                    lock (LockObject)
                    {
                        _seqWriterTraceListener = new(serverUrl, apiKey, executionEnvironment, aliasName, mmVersion);
                        Trace.Listeners.Add(_seqWriterTraceListener); //Adds a trace listener to the collection.
                    }

                    _traceSeqEnabled = true;
                }
                else
                {
                    _traceSeqEnabled = false;
                }
            }
            catch
            {
                // Any failure building or adding the listener just disables Seq output.
                _traceSeqEnabled = false;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }




        #endregion

        #region Dispose IDisposable
        /// <summary>
        /// The method is called by:
        /// The public Dispose method (User code called Dispose, so managed and unmanaged resources can be disposed).
        /// The Destructor (Dispose not called, so disposing is false).
        /// Dispose(false):
        /// This flavor of Dispose is called by the garbage collector thread. 
        /// The Dispose method is not called from user code. 
        /// This version of Dispose should not free managed resources because they will be freed by the garbage collector. 
        /// You can safely free unmanaged resources in this version of Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Both listeners are removed from Trace.Listeners and disposed here.
            if (disposing)
            {
                // Flush errors are swallowed so that the removal block below still runs.
                try 
                { 
                    lock (LockObject)
                    {
                        _textWriterTraceListener?.Flush();
                    }
                } 
                catch
                {
                }

                try
                { 
                    lock (LockObject)
                    {
                        if (_textWriterTraceListener != null)
                        {
                            // Removing the listener from the global collection before disposing it
                            // keeps other Trace calls from writing to a disposed listener.
                            Trace.Listeners.Remove(_textWriterTraceListener);
                            _textWriterTraceListener.Dispose();
                        }
                        if (_seqWriterTraceListener != null)
                        {
                            Trace.Listeners.Remove(_seqWriterTraceListener);
                            _seqWriterTraceListener.Dispose();
                        }
                    }
                } 
                catch
                {
                }

            }
        }

        /// <summary>
        /// User or MarshalObject code has called Dispose on the Object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, which would otherwise try to flush a listener this call already
            // disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~LogWriterBase()
        {
            // The finalizer only flushes the text listener. It takes the same per-listener lock as
            // the Trace methods when the listener is not thread-safe, and then Dispose(false) does
            // nothing.
            if (_textWriterTraceListener != null)
            {
                try
                {
                    if (!_textWriterTraceListener.IsThreadSafe)
                    {
                        Monitor.Enter(_textWriterTraceListener);
                    }

                    try
                    {
                        if (Trace.AutoFlush)
                        {
                            _textWriterTraceListener?.Flush();
                        }
                    }
                    finally
                    {
                        if (!_textWriterTraceListener.IsThreadSafe)
                        {
                            Monitor.Exit(_textWriterTraceListener);
                        }
                    }
                } 
                catch
                {
                }
            }
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Must be performed as administrator in order to succeed
        /// </summary>
        /// <param name="aLogSourceName"> </param>
        /// <returns> </returns>
        public static bool RegisterLogSource(string aLogSourceName)
        {
            // A blank name returns false without an exception. A non-admin caller gets an
            // exception instead of false.
            if (string.IsNullOrWhiteSpace(aLogSourceName))
                return false;

            if (IsUserAdministrator())
            {
                try
                {
                    //check if exists
                    if (IsEventSourceRegistered(aLogSourceName))
                    {
                        _eventSourceRegistered = true;
                        return true;
                    }

                    // Create the source, if it does not already exist.
                    EventLog.CreateEventSource(aLogSourceName, "Briritor");
                    _eventSourceRegistered = true;
                    // The source is created.
                    return true;
                }
                catch (System.ArgumentException ex)
                {
                    // Each catch prints the message to the console and rethrows the original
                    // exception to the caller.
                    Console.WriteLine("Exception: " + ex.Message);
                    throw;
                }
                catch (System.InvalidOperationException ex)
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    throw;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    throw;
                }
            }
            else
            {
                throw new System.Exception("Administrator rights are required.\r\n" +
                    "Please run the application as an administrator.");
            }
        }

        private static bool IsUserAdministrator()
        {
            try
            {
                //get the currently logged in user
                using WindowsIdentity user = WindowsIdentity.GetCurrent();
                //construct a new WindowsPrincipal object passing it this user.
                return new WindowsPrincipal(user).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                // Any failure to read the current Windows identity is treated as "not an
                // administrator".
                return false;
            }
        }
        /// <summary>
        /// Besides returning the result, it overwrites the shared static flag. A lookup that throws
        /// counts as not registered.
        /// </summary>
        private static bool IsEventSourceRegistered(string logSourceName)
        {
            try
            {
                _eventSourceRegistered = false;
                _eventSourceRegistered = EventLog.SourceExists(logSourceName);
                return _eventSourceRegistered;
            }
            catch
            {
                _eventSourceRegistered = false;
            }
            return false;
        }

        /// <summary>
        /// Returns false without doing anything while no source is registered. Otherwise it chooses
        /// whether to write from LoggingLevelDepth and the entry type, then delegates to
        /// WriteFormattedMessage.
        /// </summary>
        public bool WriteToWindowsEventLog(string message, EventLogEntryType logEntryType, int eventId, Exception exception = null, bool bCritical = false)
        {
            if (!_eventSourceRegistered)
            {
                return false;
            }

            bool writeLog = false;
            // Error depth keeps Error and FailureAudit; Warning depth also keeps Warning; Debug
            // and Information keep everything; any other depth writes nothing. For example, an
            // Information entry at Warning depth gives writeLog false.
            switch (LoggingLevelDepth)
            {
                case LogLevelDepth.Error:
                    writeLog = logEntryType switch
                    {
                        EventLogEntryType.Error or EventLogEntryType.FailureAudit => true,
                        _ => false
                    };

                    break;

                case LogLevelDepth.Warning:
                    writeLog = logEntryType switch
                    {
                        EventLogEntryType.Error or EventLogEntryType.FailureAudit or EventLogEntryType.Warning => true,
                        _ => false
                    };

                    break;
                case LogLevelDepth.Debug:
                case LogLevelDepth.Information:
                    writeLog = true;
                    break;
                // No reason to use Disable because no WriteEvent method must be called.. everything will be written to fallback file
                default:
                    break;
            }

            string formatted = message;
            // Fill exception details in DEBUG MODE
            if (exception != null && LoggingLevelDepth == LogLevelDepth.Debug)
            {
                formatted = string.IsNullOrWhiteSpace(exception.StackTrace)
                    ? formatted + Environment.NewLine + "Exception: " + exception.Message
                    : $"{formatted}{Environment.NewLine}Exception: {exception.Message}{Environment.NewLine}StackTrace: {exception.StackTrace}";
            }

            // Called even when writeLog is false, so a filtered message can still reach the
            // Trace.Write fallback.
            return WriteFormattedMessage(writeLog, bCritical, formatted, logEntryType, eventId);
        }

        public void TraceInfo(string message, string source, LogItem item)
        {
            // One cache is shared by all sinks of this call, so they report the same time and
            // thread data.
            TraceEventCache traceEventCache = new();
            // The three sinks are independent: each is chosen by its own LogItem flag. A null
            // source skips only the file sink.
            if (_traceSeqEnabled && item.External)
            {
                _seqWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Information, (int)TraceEventType.Information, FormatMessage(false, message));
            }

            if (_traceFileEnabled && item.File && source != null && _textWriterTraceListener != null)
            {
                // The listener object is locked only when it reports it is not thread-safe. The
                // same pattern appears in every Trace method and in the finalizer.
                if (!_textWriterTraceListener.IsThreadSafe)
                {
                    Monitor.Enter(_textWriterTraceListener);
                }

                try
                {
                    _textWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Information, EventIdBase + (int)TraceEventType.Information, FormatMessage(false, message));
                    if (Trace.AutoFlush)
                    {
                        _textWriterTraceListener.Flush();
                    }
                }
                finally
                {
                    if (!_textWriterTraceListener.IsThreadSafe)
                    {
                        Monitor.Exit(_textWriterTraceListener);
                    }
                }
            }

            if (_eventSourceRegistered && item.Event)
            {
                // The event log gets the raw source and message; WriteToWindowsEventLog applies
                // the level filter and the formatting.
                WriteToWindowsEventLog(source + Environment.NewLine + message, EventLogEntryType.Information, EventIdBase + (int)TraceEventType.Information);
            }
        }

        /// <summary>
        /// Same flow as TraceInfo, with Warning as the type and id offset (EventIdBase + 4).
        /// </summary>
        public void TraceWarning(string message, string source, LogItem item)
        {
            TraceEventCache traceEventCache = new();
            if (_traceSeqEnabled && item.External)
            {
                _seqWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Warning, (int)TraceEventType.Warning, FormatMessage(false, message));
            }

            if (_traceFileEnabled && item.File && source != null && _textWriterTraceListener != null)
            {
                if (!_textWriterTraceListener.IsThreadSafe)
                {
                    Monitor.Enter(_textWriterTraceListener);
                }

                try
                {
                    _textWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Warning, EventIdBase + (int)TraceEventType.Warning, FormatMessage(false, message));
                    if (Trace.AutoFlush)
                    {
                        _textWriterTraceListener.Flush();
                    }
                }
                finally
                {
                    if (!_textWriterTraceListener.IsThreadSafe)
                    {
                        Monitor.Exit(_textWriterTraceListener);
                    }
                }
            }

            if (_eventSourceRegistered && item.Event)
            {
                WriteToWindowsEventLog(source + Environment.NewLine + message, EventLogEntryType.Warning, EventIdBase + (int)TraceEventType.Warning);
            }
        }

        /// <summary>
        /// isCritical affects only the Seq and file formatting. The event-log call below does not
        /// pass it, so that entry never carries the CRITICAL marker.
        /// </summary>
        public void TraceError(string message, string source, LogItem item, bool isCritical = false)
        {
            TraceEventCache traceEventCache = new();
            if (_traceSeqEnabled && item.External)
            {
                _seqWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Error, (int)TraceEventType.Error, FormatMessage(isCritical, message));
            }

            if (_traceFileEnabled && item.File && source != null && _textWriterTraceListener != null)
            {
                if (!_textWriterTraceListener.IsThreadSafe)
                {
                    Monitor.Enter(_textWriterTraceListener);
                }

                try
                {
                    _textWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Error, EventIdBase + (int)TraceEventType.Error, FormatMessage(isCritical, message));
                    if (Trace.AutoFlush)
                    {
                        _textWriterTraceListener.Flush();
                    }
                }
                finally
                {
                    if (!_textWriterTraceListener.IsThreadSafe)
                    {
                        Monitor.Exit(_textWriterTraceListener);
                    }
                }
            }

            if (_eventSourceRegistered && item.Event)
            {
                WriteToWindowsEventLog(source + Environment.NewLine + message, EventLogEntryType.Error, EventIdBase + (int)TraceEventType.Error);
            }
        }

        /// <summary>
        /// Seq and file each get the message with a caller-location prefix, computed separately for
        /// each sink. The event log gets a "DEBUG: " prefix, an Information entry type and a
        /// Verbose-based id (EventIdBase + 16).
        /// </summary>
        public void TraceDebug(string message, string source, LogItem item, LogCallerInfo callerInfo)
        {
            TraceEventCache traceEventCache = new();
            if (_traceSeqEnabled && item.External)
            {
                string debugMessage = PrintDebugMessage(message, traceEventCache, callerInfo);
                _seqWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Verbose, (int)TraceEventType.Verbose, FormatMessage(false, debugMessage));
            }

            if (_traceFileEnabled && item.File)
            {
                // Built before the source check, so the prefix is computed even when a null source
                // then skips the write.
                string debugMessage = PrintDebugMessage(message, traceEventCache, callerInfo);
                if (source != null && _textWriterTraceListener != null)
                {
                    if (!_textWriterTraceListener.IsThreadSafe)
                    {
                        Monitor.Enter(_textWriterTraceListener);
                    }

                    try
                    {
                        _textWriterTraceListener?.TraceEvent(traceEventCache, source, TraceEventType.Verbose, EventIdBase + (int)TraceEventType.Verbose, FormatMessage(false, debugMessage));
                        if (Trace.AutoFlush)
                        {
                            _textWriterTraceListener.Flush();
                        }
                    }
                    finally
                    {
                        if (!_textWriterTraceListener.IsThreadSafe)
                        {
                            Monitor.Exit(_textWriterTraceListener);
                        }
                    }
                }
            }

            // Because the entry type is Information, Error or Warning depth filters this debug
            // entry out of the event log.
            if (_eventSourceRegistered && item.Event)
            {
                WriteToWindowsEventLog("DEBUG: " + source + Environment.NewLine + message, EventLogEntryType.Information, EventIdBase + (int)TraceEventType.Verbose);
            }
        }

        /// <summary>
        /// Explicit caller info takes priority; otherwise the location comes from the call stack.
        /// </summary>
        private static string PrintDebugMessage(string message, TraceEventCache traceEventCache, LogCallerInfo callerInfo)
        {
            string fileName = null;
            int lineNumber = 0;
            string method = null;

            if (callerInfo != null)
            {
                // TraceEventCache can't not get the file info
                fileName = callerInfo.FilePath;
                method = callerInfo.ClassName + "." + callerInfo.MemberName;
                lineNumber = callerInfo.LineNumber;
            }
            else
            {
                // [+] 1, to compensate for the TraceDebug method on internal already ...
                StackFrame sf = new(4, true);
                // The frame is counted four levels up from this method, so adding or removing
                // wrapper calls shifts which caller is reported. Without debug symbols the file
                // name is null and the line number is 0.
                fileName = sf.GetFileName();
                lineNumber = sf.GetFileLineNumber();
                method = sf.GetMethod()?.Name;
            }
            if (!string.IsNullOrWhiteSpace(fileName))
            {
#pragma warning disable MA0074
                // Keeps only the file name, e.g. a full path ending in Foo.cs becomes "Foo.cs".
                fileName = new FileInfo(fileName).Name;
#pragma warning restore MA0074
            }

            return $"[{fileName}@{method}:{lineNumber}]{Environment.NewLine}{message}";
        }

        /// <summary>
        /// Result: false when writeLog is false or no source is registered; true after a write;
        /// also true when the write throws, because the exception is swallowed.
        /// </summary>
        private bool WriteFormattedMessage(bool writeLog, bool isCritical, string message, EventLogEntryType logEntryType, int eventId)
        {
            string formattedMessage = FormatMessage(isCritical, message);
#pragma warning disable CA1031 // Do not catch general exception types

            //fallback if no trace is available
            if (!_traceFileEnabled)
            {
                // Trace.Write goes to every listener in Trace.Listeners, including any Seq
                // listener, so with file tracing off the message also reaches Seq this way.
                Trace.Write(formattedMessage);
            }

            if (writeLog)
            {
                try
                {
                    // FormatMessage always returns a string, so in practice only the registration
                    // flag decides this branch.
                    if (_eventSourceRegistered && formattedMessage != null)
                    {
                        // Messages are cut to 31839 characters before writing, which stays within
                        // the maximum length EventLog.WriteEntry accepts for a message.
                        EventLog.WriteEntry(LogSourceName, (formattedMessage.Length < 31839) ? formattedMessage : formattedMessage[..31839], logEntryType, eventId);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                }
                // Reached only when WriteEntry threw; the failure is still reported as success.
                return true;
            }

            return false;
#pragma warning restore CA1031 // Do not catch general exception types

        }

        /// <summary>
        /// Builds the header and indented body used by every sink. Critical messages get a tab and
        /// "CRITICAL" after the header; other messages get an empty line there instead.
        /// </summary>
        private string FormatMessage(bool isCritical, string message)
        {
            // The local time is left-aligned in a 40-character field and followed by the managed
            // thread id. The header ends with a newline, then the process name and another
            // newline.
            string mainInfo = $"{DateTime.Now, -40:MM/dd/yy H:mm:ss.fffffff zzz} ----- ThreadId: {Thread.CurrentThread.ManagedThreadId} {Environment.NewLine}{processName}{Environment.NewLine}";

            string messageInLine = message;

            // If this is critical then print it in the header
            if (!isCritical)
            {
                return TabulatorStop + mainInfo + Environment.NewLine + FormatMessage(messageInLine);
            }

            return $"{TabulatorStop}{mainInfo}\tCRITICAL{Environment.NewLine}{FormatMessage(messageInLine)}";
        }

        /// <summary>
        /// Removes every carriage return, splits on line feeds and writes each line after TabSize
        /// spaces with its own line break. For example, "a\r\nb" becomes two indented lines. A null
        /// message gives an empty string, and a trailing line feed adds one indented empty line.
        /// </summary>
        private static string FormatMessage(string message)
        {
            StringBuilder sb = new();
            char[] separator = ['\n'];

            if (message != null)
            {
#pragma warning disable CS8604 // Possible null reference argument for parameter 'value' in 'string [] string.Split(params char[] separator)'.
                foreach (string line in message.Replace("\r", "").Split(separator))
                {
                    sb.AppendLine($"{"", TabSize}{line}");
                }
#pragma warning restore CS8604 // Possible null reference argument for parameter 'value' in 'string [] string.Split(params char[] separator)'.
            }

            return sb.ToString();
        }
    }
}
