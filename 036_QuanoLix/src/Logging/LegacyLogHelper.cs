/*
 * Routes log calls by subject and level to a single LogWriterBase, which each Init rebuilds and
 * Dispose releases. Init swaps the writer under a lock and sets up its file and remote sinks from
 * LogConfig. It resets the enabled subjects to System and, when the config is active, registers
 * one trace switch and one LogItem per configured subject. Each Write method passes a message on
 * only if the subject's bit is set in _subjects, a switch with the subject's name exists and a
 * matching LogItem is found; it then compares the switch level with the message severity. Init can
 * also hook first-chance exceptions to log type loading failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using QuanoLix.Logging.Seq;
using NLog;

namespace QuanoLix.Logging
{
    public class LegacyLogHelper : ILogHelper, IDisposable
    {
        public void Dispose()
        {
            DisposeCurrentWriter();
        }

        /// <summary>
        /// Shared by Dispose and Init; setting the field to null stops a second call from disposing
        /// the same writer again.
        /// </summary>
        private void DisposeCurrentWriter()
        {
            if (_logWriter != null)
            {
                _logWriter.Dispose();
                _logWriter = null;
            }
        }

        #region ILogHelper members

        public string MetaModelVersion
        {
            get
            {
                // The field starts with a default writer and Init replaces it, so null here means
                // the helper was disposed.
                if (_logWriter == null)
                {
                    return "";
                }
                else
                {
                    return _logWriter.MetModelVersion;
                }
            }
            set
            {
                // Blank or whitespace values are ignored and any version already set is kept; with
                // no writer the value is dropped.
                if (_logWriter != null && !string.IsNullOrWhiteSpace(value))
                {
                    _logWriter.MetModelVersion = value;
                }
            }
        }

        /// <summary>
        /// Can be called again to reconfigure. The old writer is replaced, but switches and items
        /// already registered stay, because TraceSwitches.Add skips names it already holds and
        /// LogItems.Find returns the earliest match, so levels from the first active Init keep
        /// applying.
        /// </summary>
        public void Init(LogConfig aConfig, string logFilePath, string aliasName)
        {
            // The new writer is created before the lock is taken; the old one is disposed inside
            // the lock, just before the swap.
            var newLogWriter = new LogWriterBase
                                             {
                                                 ApplicationName = aConfig.ApplicationName 
                                             };

            var currentJobDefinitionExecutionId = "";

            lock (Lockobj)
            {
                DisposeCurrentWriter();

                _logWriter = newLogWriter;
                _logWriter.ApplicationName = aConfig.ApplicationName;
                _logWriter.LoggingLevelDepth = aConfig.LoggingLevelDepth;
                _logWriter.LogSourceName = aConfig.LogSourceName;
                _logWriter.EventIdBase = aConfig.LogEventId;
                _logWriter.LogSuffix = aConfig.LogSuffix;
                _logWriter.LogMaxFileSize = aConfig.LogMaxSize;
                _logWriter.LogMaxTime = aConfig.LogMaxTime;
                _logWriter.AnalyzeDllDependenciesOnLoad = aConfig.AnalyzeDllDependenciesOnLoad;

                // A blank path skips file output, while the remote writer is set up in every case
                // with whatever URL and key the config holds.
                if (!string.IsNullOrWhiteSpace(logFilePath))
                {
                    _logWriter.InitFileWriter(logFilePath, aliasName);
                }
                _logWriter.InitSeqWriter(aConfig.SeqServerUrl, aConfig.SeqApiKey, aConfig.RunningEnvironment, aliasName, currentJobDefinitionExecutionId);

                // Reset to System before items are applied, so subject bits from an earlier Init
                // do not carry over; with an inactive config System stays the only bit set.
                _subjects = LogSubjects.System;

                if (aConfig.Active)
                {
                    InitItems(aConfig);
                }

            }

            // The version line goes through WriteInfo, so it appears only if System has a switch
            // at Info or Verbose and an item; any exception here is swallowed so this line cannot
            // make Init throw.
            try
            {
                var assemblyName = Assembly.GetExecutingAssembly().GetName();
                WriteInfo(LogSubjects.System, $"Running Briritor Version {assemblyName.Version}");
            }
            catch
            {
            }

            try
            {
                // The handler would run for every exception thrown in the application domain,
                // including ones caught later, so it is attached only when the config asks for
                // dependency analysis.
                if (_logWriter.AnalyzeDllDependenciesOnLoad)
                {
                    AppDomain.CurrentDomain.FirstChanceException += CurrentDomainOnFirstChanceException;
                }
            }
            catch
            {

            }


        }

        /// <summary>
        /// Reacts only to type loading failures; output goes through WriteDebug with the System
        /// subject, so nothing is written unless System is switched to Verbose.
        /// </summary>
        private void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (e.Exception is TypeLoadException typeLoadException)
            {
                WriteDebug(LogSubjects.System, "TypeLoadException with message " + typeLoadException.Message, typeLoadException, true);
            }

            if (e.Exception is ReflectionTypeLoadException reflectionTypeLoadException)
            {
                foreach (var loaderException in reflectionTypeLoadException.LoaderExceptions)
                {
                    // One report per loader exception: its message, any fusion log a
                    // FileLoadException carries, the current stack with file and line info, then
                    // every loaded assembly with its indented references and a dashed separator,
                    // built even when WriteDebug then drops it.
                    var builder = new StringBuilder("ReflectionTypeLoadException with message " + loaderException.Message);
                    if (loaderException is FileLoadException fileLoadException && !string.IsNullOrEmpty(fileLoadException.FusionLog))
                    {
                        builder.AppendLine($"{Environment.NewLine}Fusion Log:");
                        builder.AppendLine(fileLoadException.FusionLog);
                    }

                    var stackTrace = new StackTrace(true);
                    builder.AppendLine(stackTrace.ToString());
                    builder.AppendLine("");
                    builder.AppendLine("Assemblies and their References");

                    var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (var assembly in loadedAssemblies)
                    {
                        var assemblyLine = assembly.GetName().FullName;
                        builder.AppendLine(assemblyLine);

                        var referencedAssemblies = assembly.GetReferencedAssemblies();
                        foreach (var reference in referencedAssemblies)
                        {
                            var assemblyReferenceLine = reference.FullName;
                            builder.AppendLine($"                {assemblyReferenceLine}");
                        }
                        builder.AppendLine("-----------");
                    }
                    WriteDebug(LogSubjects.System, builder.ToString(), loaderException, true);
                }

            }
        }

        /// <summary>
        /// Runs only from Init, under its lock, when the config is active. For each LogSubjects
        /// value it asks the config for an item; items whose subject is None are skipped, others
        /// get a switch named after the subject and are appended to LogItems.
        /// </summary>
        private void InitItems(LogConfig aConfig)
        {
            foreach (var subject in EnumCommonExtensions.ToEnumerable<LogSubjects>())
            {
                var item = aConfig.GetItemOrDefault(subject);
                if (item.Subject != LogSubjects.None)
                {
                    Switches.Add(item.Subject.ToString(), $"{item.Subject} messages", LogHelper.ToTraceLevel(item.Level));
                    LogItems.Add(item);

                    // All is every subject at once: its level can switch them all on, but an All
                    // that is not configured (None) clears none of the subjects configured.
                    if (item.Level != LogLevelDepth.None)
                    {
                        // Example: _subjects starts as System; a configured System item at any
                        // level other than None keeps its bit, while one at None clears it and
                        // turns System logging off.
                        _subjects |= subject;
                    }
                    else if (subject != LogSubjects.All)
                    {
                        _subjects &= ~subject;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the given bits when bVal is true and clears them otherwise; a combined value such
        /// as All changes every bit it contains at once.
        /// </summary>
        private void SetSubjectFlag(LogSubjects aSubject, bool bVal)
        {
            if (bVal)
            {
                _subjects |= aSubject;
            }
            else
            {
                _subjects &= ~aSubject;
            }
        }

        public void WriteInfo(LogSubjects subject, string message, LogCallerInfo callerInfo = null)
        {
            // HasFlag with a value holding several bits is true only when all of them are set.
            if (!_subjects.HasFlag(subject))
                return;

            var subjectName = subject.GetEnumName();

            var traceSwitch = Switches.GetByName(subjectName);
            if (traceSwitch == null)
                return;

            var item = LogItems.Find(l => l.Subject == subject);
            if (item == null)
                return;

            // TraceVerbose and TraceInfo hold when Level is at least Verbose or Info, so the
            // message is written at Info or Verbose and dropped at Warning, Error or Off.
            if (traceSwitch.TraceVerbose)
            {
                _logWriter.TraceInfo(message, subjectName, item);
            }
            else if (traceSwitch.TraceInfo)
            {
                _logWriter.TraceInfo(message, subjectName, item);
            }
        }

        public void WriteWarning(LogSubjects subject, string message, LogCallerInfo callerInfo = null)
        {
            if (!_subjects.HasFlag(subject))
                return;

            var subjectName = subject.GetEnumName();

            var traceSwitch = Switches.GetByName(subjectName);
            if (traceSwitch == null)
                return;

            var item = LogItems.Find(l => l.Subject == subject);
            if (item == null)
                return;

            // Written when the switch is at Warning, Info or Verbose; a switch at Error or Off
            // drops it.
            if (traceSwitch.TraceVerbose)
            {
                _logWriter.TraceWarning(message, subjectName, item);
            }
            else if (traceSwitch.TraceInfo)
            {
                _logWriter.TraceWarning(message, subjectName, item);
            }
            else if (traceSwitch.TraceWarning)
            {
                _logWriter.TraceWarning(message, subjectName, item);
            }
        }

        public void WriteError(LogSubjects subject, string message, Exception error = null, bool bCritical = false, LogCallerInfo callerInfo = null)
        {
            if (!_subjects.HasFlag(subject))
                return;

            // Exception text is appended straight after the message with no separator, and only
            // one level of inner exception is reported; {"",10} pads an empty string to ten spaces
            // for indentation. Example: message Save failed with error message x gives Save
            // failedException Message : x and a line break.
            var sb = new StringBuilder(message);
            if (error != null)
            {
                sb.AppendLine($"Exception Message : {error.Message}");

                if (!string.IsNullOrWhiteSpace(error.StackTrace))
                {
                    sb.AppendLine($"Exception StackTrace : {error.StackTrace}");
                }

                if (error.InnerException != null)
                {
                    var innerException = error.InnerException;
                    sb.AppendLine($"{"",10}InnerException Message : {innerException.Message}");

                    if (!string.IsNullOrWhiteSpace(innerException.StackTrace))
                    {
                        sb.AppendLine($"{"",10}InnerException StackTrace : {innerException.StackTrace}");
                    }
                }

                // The loader exceptions carry the individual load failures, so their messages are
                // listed as well.
                if (error is ReflectionTypeLoadException reflectionTypeLoadException)
                {
                    foreach (var loaderException in reflectionTypeLoadException.LoaderExceptions)
                    {
                        sb.AppendLine($"{"",10}LoaderExceptions Message : {loaderException.Message}");
                    }
                }
            }

            var subjectName = subject.GetEnumName();

            var traceSwitch = Switches.GetByName(subjectName);
            if (traceSwitch == null)
                return;

            var item = LogItems.Find(l => l.Subject == subject);
            if (item == null)
                return;

            // Every level from Error up to Verbose writes the same text; only a switch at Off
            // drops it.
            if (traceSwitch.TraceVerbose)
            {
                _logWriter.TraceError(sb.ToString(), subjectName, item);
            }
            else if (traceSwitch.TraceInfo)
            {
                _logWriter.TraceError(sb.ToString(), subjectName, item);
            }
            else if (traceSwitch.TraceWarning)
            {
                _logWriter.TraceError(sb.ToString(), subjectName, item);
            }
            else if (traceSwitch.TraceError)
            {
                _logWriter.TraceError(sb.ToString(), subjectName, item);
            }
        }

        public void WriteDebug(LogSubjects subject, string message, Exception error = null, bool bCritical = false, LogCallerInfo callerInfo = null)
        {
            if (!_subjects.HasFlag(subject))
                return;

            // Same layout as WriteError, except that the outer exception's stack trace is left
            // out.
            var sb = new StringBuilder(message);
            if (error != null)
            {
                sb.AppendLine($"Exception Message : {error.Message}");

                if (error.InnerException != null)
                {
                    var innerException = error.InnerException;
                    sb.AppendLine($"{"",10}InnerException Message : {innerException.Message}");

                    if (!string.IsNullOrWhiteSpace(innerException.StackTrace))
                    {
                        sb.AppendLine($"{"",10}InnerException StackTrace : {innerException.StackTrace}");
                    }
                }

                if (error is ReflectionTypeLoadException reflectionTypeLoadException)
                {
                    foreach (var loaderException in reflectionTypeLoadException.LoaderExceptions)
                    {
                        sb.AppendLine($"{"",10}LoaderExceptions Message : {loaderException.Message}");
                    }
                }
            }

            var subjectName = subject.GetEnumName();

            var traceSwitch = Switches.GetByName(subjectName);
            if (traceSwitch == null)
                return;

            var item = LogItems.Find(l => l.Subject == subject);
            if (item == null)
                return;

            // Debug text is written only when the switch is at Verbose, and only this method hands
            // callerInfo on to the writer.
            if (traceSwitch.TraceVerbose)
            {
                _logWriter.TraceDebug(sb.ToString(), subjectName, item, callerInfo);
            }
        }

        [Obsolete("Please use LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);")]
        public void TraceIgnoredException(Exception ex, bool bWriteStackTrace = false)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Briritor exception: {ex.Message}");
            // With bWriteStackTrace false, only the declaring type and method name from TargetSite
            // are added; the text goes to WriteDebug with no exception, so no exception details
            // are appended again.
            if (bWriteStackTrace)
                sb.AppendLine(ex.StackTrace);
            else
            {
                var targetSite = ex.TargetSite;
                if (targetSite.DeclaringType != null)
                {
                    var methodName = $"{targetSite.DeclaringType.FullName}.{targetSite.Name}";
                    sb.AppendLine($"Method: {methodName}");
                }
            }
            var message = sb.ToString();

            WriteDebug(LogSubjects.System, message);
        }

        public void TraceIgnoredException(Exception ex, string prefix, LogCallerInfo callerInfo = null)
        {
            // Only prefix, a colon and space, and the message are logged; the exception is not
            // passed, so its stack and inner exceptions are not written.
            WriteDebug(LogSubjects.System, prefix + ": " + ex.Message, callerInfo: callerInfo);
        }

        public static string CreateLogMessagePrefix(params string[] aPieces)
        {
            // Example: pieces Db and Save give "Db:Save: "; with no pieces the result is ": ".
            return string.Join(":", aPieces) + ": ";
        }

        /// <summary>
        /// Answers from the switch level alone: unlike the Write methods it ignores _subjects and
        /// LogItems, so it can report true for a subject whose bit is cleared.
        /// </summary>
        private bool IsLogEnabled(LogSubjects aSubj, TraceLevel aLevel)
        {
            if (_logWriter == null)
            {
                return false;
            }

            var subjectName = aSubj.GetEnumName();
            var traceSwitch = Switches.GetByName(subjectName);
            if (traceSwitch == null)
            {
                return false;
            }
            // TraceLevel runs Off 0, Error 1, Warning 2, Info 3, Verbose 4; a switch at Info gives
            // true for Info, Warning and Error and false for Verbose.
            return traceSwitch.Level >= aLevel;
        }

        public bool IsDebugLoggingEnabled(LogSubjects aSubj)
        {
            return IsLogEnabled(aSubj, TraceLevel.Verbose);
        }

        public bool IsInfoLoggingEnabled(LogSubjects aSubj)
        {
            return IsLogEnabled(aSubj, TraceLevel.Info);
        }

        public bool IsWarningLoggingEnabled(LogSubjects aSubj)
        {
            return IsLogEnabled(aSubj, TraceLevel.Warning);
        }

        public bool IsErrorLoggingEnabled(LogSubjects aSubj)
        {
            return IsLogEnabled(aSubj, TraceLevel.Error);
        }

        #endregion

        /// <summary>
        /// Guards only Init's writer swap and item setup; the Write and IsEnabled methods read the
        /// fields without it.
        /// </summary>
        readonly object Lockobj = new object();

        LogSubjects _subjects = LogSubjects.System;
        /// <summary>
        /// Starts with a default writer, so MetaModelVersion works before Init; Init replaces it
        /// and Dispose sets it to null.
        /// </summary>
        LogWriterBase _logWriter = new LogWriterBase();

        /// <summary>
        /// Filled by InitItems under the subject's ToString text and looked up by GetEnumName in
        /// the Write and IsEnabled methods.
        /// </summary>
        readonly TraceSwitches Switches = new TraceSwitches();

        /// <summary>
        /// Appended to on each active Init and searched with Find, so the first item for a subject
        /// wins.
        /// </summary>
        readonly List<LogItem> LogItems = new List<LogItem>();
    }
}
