/*
 * Contract for a logger that is set up through Init, reports for each subject whether a severity
 * is enabled, and writes debug, error, info and warning entries; being IDisposable, it is released
 * through Dispose.
 */
using System;

namespace QuanoLix.Logging
{
    /// <summary>
    /// Defines the methods for writing to different log targets
    /// </summary>
    public interface ILogHelper : IDisposable
    {
        void Init(LogConfig aConfig, string logFilePath, string aliasName);

        /// <summary>
        /// Write-only property; the interface declares no getter.
        /// </summary>
        String MetaModelVersion { set; }

        /// <summary>
        /// Takes an exception and a prefix but no subject or severity, unlike the Write methods.
        /// </summary>
        void TraceIgnoredException(Exception ex, String prefix, LogCallerInfo callerInfo = null);

        /// <summary>
        /// Each check takes one subject, so enablement can differ by subject as well as by level.
        /// </summary>
        bool IsDebugLoggingEnabled (LogSubjects aSubj);

        bool IsErrorLoggingEnabled (LogSubjects aSubj);

        bool IsInfoLoggingEnabled(LogSubjects aSubj);

        bool IsWarningLoggingEnabled(LogSubjects aSubj);

        /// <summary>
        /// Only the debug and error writes accept an exception and a critical flag; info and
        /// warning take just a message.
        /// </summary>
        void WriteDebug(LogSubjects subject, string message, Exception error = null, bool bCritical = false, LogCallerInfo callerInfo = null);

        void WriteError(LogSubjects subject, string message, Exception error = null, bool bCritical = false, LogCallerInfo callerInfo = null);
                
        void WriteInfo(LogSubjects subject, string message, LogCallerInfo callerInfo = null);

        void WriteWarning(LogSubjects subject, string message, LogCallerInfo callerInfo = null);
    }
}
