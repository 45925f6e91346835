namespace QuanoLix.Logging.NLogBasedLogging
{
    using System;

    using NLog;
    using NLog.Common;
    
    public static class NLogLoggerHelper
    {
        /// <summary>
        /// Static but not readonly, so reassigning either name at runtime changes the property name
        /// that loggers and layouts use.
        /// </summary>
        public static string LoggerClassNamePropName = "loggerclass";
        public static string LoggerAlfaTraceIdPropName = "briritortraceid"; // name the property as the logger method would accept it is the correct casing

        /// Makes a 'full' logger name (with the prefix) for the given subject
        public static string MakeLoggerName(LogSubjects aSubject)
        {
            return MakeLoggerName(aSubject.ToString());
        }

        public static string MakeLoggerName(string aSubjectName)
        {
            // Every rule and lookup uses this prefix; loggers created without it match no rule.
            String fullLoggerName = "briritorlogger." + aSubjectName;
            return fullLoggerName;
        }


        /// <summary>
        /// This event should never be triggered by the Briritor applications - the crash is terminal, so any info for log wouldn't be recorded.
        /// This might fire on critical operations by other applications using NLog
        /// </summary>
        public static void LogNLogUnhandledAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            var logMessage = "Unhandled application domain exception occurred.";
            // A non-Exception object is appended to the message as text because there is no
            // exception to attach.
            if (e.ExceptionObject is Exception exception)
            {
                LogManager.GetLogger(MakeLoggerName(LogSubjects.System)).Fatal(exception, logMessage);
                // Also written to NLog's internal log in case the configured targets can't write
                // during the crash.
                InternalLogger.Fatal(exception, logMessage);
            }
            else
            {
                logMessage += e.ExceptionObject;
                LogManager.GetLogger(MakeLoggerName(LogSubjects.System)).Fatal(logMessage);
                InternalLogger.Fatal(logMessage);
            }
        }
    }
}
