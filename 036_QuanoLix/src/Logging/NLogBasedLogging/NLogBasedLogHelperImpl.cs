#nullable enable

using System;
using NLog;

namespace QuanoLix.Logging.NLogBasedLogging;

/// <summary>
/// ILogHelper implementation backed by NLog; loggers are looked up per subject under the shared
/// "briritorlogger." prefix.
/// </summary>
public class NLogBasedLogHelperImpl: ILogHelper, IDisposable {

    public void Init(LogConfig? aConfig, string logFilePath, string aliasName)
    {

        // Identification is set in the global context even with no config, so later layouts can
        // still read appVersion and aliasName.
        var appIdent = NLogConfigurator.SetApplicationIdentification(aliasName);

        if (aConfig != null)
        {
            NLogConfigurator.ConfigureFromAlias(aConfig, aliasName, logFilePath, appIdent);
        }
    }

    public void Dispose()
    {
        // Only flushes pending NLog output; the configuration stays in place.
        LogManager.Flush();
    }

    /// <summary>
    /// Stored in the global diagnostics context, where the external target's mmVersion property
    /// reads it.
    /// </summary>
    public string MetaModelVersion { set => GlobalDiagnosticsContext.Set("mmVersion", value); }

    private NLog.Logger GetLogger(LogSubjects subj)
    {
        var loggerCallerClassName = string.Empty;
        var fullLoggerName = NLogLoggerHelper.MakeLoggerName(subj);
        // The class-name property is always empty here; it feeds the event-properties column in
        // the file layout.
        var retval = LogManager
            .GetLogger(fullLoggerName)
            .WithProperty(NLogLoggerHelper.LoggerClassNamePropName, loggerCallerClassName);
        return retval;
    }

    /// Attempts to use the logger of the subject specified; returns True if logging is enabled for the Debug level
    /// in the logger. Returns False if it couldn't determine that logging is enabled
    /// The point of this method is to allow certain callers of the 'WriteDebug' method to
    /// avoid doing heavy string concatenation or other operations which will be then thrown
    /// away without being logged because the logging is not enabled.
    public bool IsDebugLoggingEnabled(LogSubjects aSubj)
    {
        var bLogManagerIsEnabled = LogManager.IsLoggingEnabled();
        // Checking LogManager first skips the logger lookup when logging is globally suspended.
        return bLogManagerIsEnabled && GetLogger(aSubj).IsDebugEnabled;
    }

    /// Attempts to use the logger of the subject specified; returns True if logging is enabled for the Error level
    /// in the logger. Returns False if it couldn't determine that logging is enabled
    public bool IsErrorLoggingEnabled(LogSubjects aSubj)
    {
        var bLogManagerIsEnabled = LogManager.IsLoggingEnabled();
        return bLogManagerIsEnabled && GetLogger(aSubj).IsErrorEnabled;
    }

    /// Attempts to use the logger of the subject specified; returns True if logging is enabled for the Info level
    /// in the logger. Returns False if it couldn't determine that logging is enabled
    public bool IsInfoLoggingEnabled(LogSubjects aSubj)
    {
        var bLogManagerIsEnabled = LogManager.IsLoggingEnabled();
        return bLogManagerIsEnabled && GetLogger(aSubj).IsInfoEnabled;
    }

    /// Attempts to use the logger of the subject specified; returns True if logging is enabled for the Warning level
    /// in the logger. Returns False if it couldn't determine that logging is enabled
    public bool IsWarningLoggingEnabled(LogSubjects aSubj)
    {
        var bLogManagerIsEnabled = LogManager.IsLoggingEnabled();
        return bLogManagerIsEnabled && GetLogger(aSubj).IsWarnEnabled;
    }

    /// Writes (using the Debug level) a message stating that an exception is being ignored, 
    /// with the prepended prefix.
    /// The purpose of this method is to improve the coding pattern for catching exceptions and eating them in situations
    /// where it doesn't make sense to log anything about exceptions, BUT it would make sense to track what is happening
    /// in the debug log. For example, in the Briritor tool code if someone is trying something optional which they are prepared to fail,
    /// and they shouldn't be informed if it fails, this method allows writing something to the debug log.
    public void TraceIgnoredException(Exception ex, string prefix, LogCallerInfo? callerInfo = null)
    {
        // Always goes to the System subject at Debug level, whatever code calls it.
        var logger = GetLogger(LogSubjects.System);
        if (!logger.IsDebugEnabled)
        {
            return;
        }

        // Only ex.Message is written; the stack trace and inner exceptions are not passed to the
        // event.
        var evinf = LogEventInfo.Create(LogLevel.Debug, logger.Name, $"{prefix}: {ex.Message}");
        if (callerInfo != null)
        {
            evinf.SetCallerInfo(callerInfo.ClassName, callerInfo.MemberName, callerInfo.FilePath, callerInfo.LineNumber);
        }

        // Passing typeof(LogHelper) as the wrapper type lets NLog skip those frames when it works
        // out the callsite.
        logger.Log(typeof(LogHelper), evinf);
    }

    public void WriteDebug(LogSubjects subject, string message, Exception? error = null, bool bCritical = false, LogCallerInfo? callerInfo = null)
    {
        var logger = GetLogger(subject);
        if (!logger.IsDebugEnabled)
        {
            return;
        }

        // The exception is attached to the event so the layout's onexception part can print it in
        // full; bCritical is not used.
        var evinf = LogEventInfo.Create(LogLevel.Debug, logger.Name, error, null, message);
        if (callerInfo != null)
        {
            evinf.SetCallerInfo(callerInfo.ClassName, callerInfo.MemberName, callerInfo.FilePath, callerInfo.LineNumber);
        }

        logger.Log(typeof(LogHelper), evinf);
    }

    public void WriteError(LogSubjects subject, string message, Exception? error = null, bool bCritical = false, LogCallerInfo? callerInfo = null)
    {
        var logger = GetLogger(subject);
        if (!logger.IsErrorEnabled)
        {
            return;
        }

        var evinf = LogEventInfo.Create(LogLevel.Error, logger.Name, error, null, message);
        if (callerInfo != null)
        {
            evinf.SetCallerInfo(callerInfo.ClassName, callerInfo.MemberName, callerInfo.FilePath, callerInfo.LineNumber);
        }

        logger.Log(typeof(LogHelper), evinf);
    }

    public void WriteInfo(LogSubjects subject, string message, LogCallerInfo? callerInfo = null)
    {
        var logger = GetLogger(subject);
        if (!logger.IsInfoEnabled)
        {
            return;
        }

        var evinf = LogEventInfo.Create(LogLevel.Info, logger.Name, message);
        if (callerInfo != null)
        {
            evinf.SetCallerInfo(callerInfo.ClassName, callerInfo.MemberName, callerInfo.FilePath, callerInfo.LineNumber);
        }

        logger.Log(typeof(LogHelper), evinf);
    }

    public void WriteWarning(LogSubjects subject, string message, LogCallerInfo? callerInfo = null)
    {
        var logger = GetLogger(subject);
        if (!logger.IsWarnEnabled)
        {
            return;
        }

        var evinf = LogEventInfo.Create(LogLevel.Warn, logger.Name, message);
        if (callerInfo != null)
        {
            evinf.SetCallerInfo(callerInfo.ClassName, callerInfo.MemberName, callerInfo.FilePath, callerInfo.LineNumber);
        }

        logger.Log(typeof(LogHelper), evinf);
    }
}
