using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;

using QuanoLix.Logging;

namespace QuanoLix
{
	/// <summary>
    /// Helper class for logging.
    /// </summary>
	public static class LogHelper
	{
		/// <summary>
		/// Checks if debug logging is enabled for a specific log subject
		/// </summary>
		/// <param name="aSubj">log subject</param>
		/// <returns>true/false</returns>
		public static bool IsDebugLoggingEnabled(LogSubjects aSubj)
		{
			// Before Init has run the backend is null, the comparison with true yields false, and
			// every level check reports disabled instead of throwing.
			return _logHelper?.IsDebugLoggingEnabled(aSubj) == true;
		}

		/// <summary>
		/// Checks if info logging is enabled for a specific log subject
		/// </summary>
		/// <param name="aSubj">log subject</param>
		/// <returns>true/false</returns>
		public static bool IsInfoLoggingEnabled(LogSubjects aSubj)
		{
			return _logHelper?.IsInfoLoggingEnabled(aSubj) == true;
		}
		
		/// <summary>
		/// Checks if warning logging is enabled for a specific log subject
		/// </summary>
		/// <param name="aSubj">log subject</param>
		/// <returns>true/false</returns>
		public static bool IsWarningLoggingEnabled(LogSubjects aSubj)
		{
			return _logHelper?.IsWarningLoggingEnabled(aSubj) == true;
		}

		/// <summary>
        /// Checks if error logging is enabled for a specific log subject
		/// </summary>
		/// <param name="aSubj">log subject</param>
		/// <returns>true/false</returns>
		public static bool IsErrorLoggingEnabled(LogSubjects aSubj)
		{
			return _logHelper?.IsErrorLoggingEnabled(aSubj) == true;
		}

		/// <summary>
		/// Initializes the log helper. Must be called before any method of this class is called.
		/// </summary>
		/// <param name="useNLog">True if NLog should be used, false for trace listener/TEXTWRITER based logging</param>
		/// <param name="aConfig">Log configuration.</param>
		/// <param name="logFilePath">Path to the log file.</param>
		/// <param name="aliasName">Alias name used in some log messages to indicate which application is logging the messages.</param>
		public static void Init(bool useNLog, LogConfig aConfig, string logFilePath, string aliasName)
		{
			// The lock serialises only concurrent Init calls; readers use _logHelper without the
			// lock and may still hold the old instance after it has been disposed.
			lock(lockObject)//only a single thread to change _logHelper
			{
				// The backend is chosen anew on each call, so Init may switch between the NLog and
				// the legacy backend at runtime.
				ILogHelper? newLogHelper = useNLog ? 
					(ILogHelper)new Logging.NLogBasedLogging.NLogBasedLogHelperImpl() : (ILogHelper)new LegacyLogHelper();
				
				var oldLogHelper = _logHelper;
				// The old backend is disposed before the new one is initialised and published, so
				// during this window callers still see and use the disposed instance.
				oldLogHelper?.Dispose();//attention: in multi threaded scenarios this can lead to strange behaviours...

				// If Init throws, _logHelper keeps the disposed old backend because the assignment
				// below is skipped.
				newLogHelper.Init(aConfig, logFilePath, aliasName);
				_logHelper = newLogHelper;
			}
		}

		/// <summary>
		/// Meta model version to be logged with each log message. Empty if no meta model is opened.
		/// </summary>
		public static string MetaModelVersion
		{
			set
			{
				// The field is copied to a local so the null check and the assignment use the same
				// instance even if Init swaps it meanwhile.
				var logHelper = _logHelper;
				if (logHelper != null)
				{
					// The value is set only on the current backend; a backend created by a later
					// Init does not receive it.
					logHelper.MetaModelVersion = value;
				}
			}
		}

        /// <summary>
        /// Convert the log level depth to a trace level
        /// </summary>
        /// <param name="level">log level depth</param>
        /// <returns>converted TraceLevel</returns>
        public static TraceLevel ToTraceLevel(this LogLevelDepth level)
        {
            switch (level)
            {
                case LogLevelDepth.Error:
                    {
                        return TraceLevel.Error;
                    }

                case LogLevelDepth.Warning:
                    {
                        return TraceLevel.Warning;
                    }
                case LogLevelDepth.Information:
                    {
                        return TraceLevel.Info;
                    }
                case LogLevelDepth.Debug:
                    {
                        return TraceLevel.Verbose;
                    }
            }
            // Any other value, including None, maps to Off, so ToLevel(ToTraceLevel(x)) returns x
            // for the five known depths.
            return TraceLevel.Off;
        }

        /// <summary>
        /// Convert the trace level to a log level depth
        /// </summary>
        /// <param name="level">trace level</param>
        /// <returns>converted LogLevelDepth</returns>
        public static LogLevelDepth ToLevel(this TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Error:
                    {
                        return LogLevelDepth.Error;
                    }

                case TraceLevel.Warning:
                    {
                        return LogLevelDepth.Warning;
                    }

                case TraceLevel.Info:
                    {
                        return LogLevelDepth.Information;
                    }

                case TraceLevel.Verbose:
                    {
                        return LogLevelDepth.Debug;
                    }

                // Undefined TraceLevel values cast from integers share the Off branch and become
                // None.
                default:
                case TraceLevel.Off:
                    {
                        return LogLevelDepth.None;
                    }
            }
        }

		static ILogHelper? _logHelper = null;
		
		static object lockObject = new object();

		/// <summary>
		/// Writes an info message to the log.
		/// </summary>
		/// <param name="subject">The log subject/component category the log message is about.</param>
		/// <param name="message">The message to be logged. Is written to all log targets (Database, workflow, backup file)</param>
		/// <param name="memberName">Name of the calling method</param>
		/// <param name="sourceFilePath">Name of the file containing the calling method (including path)</param>
		/// <param name="sourceLineNumber">Line number within the source file of the calling method </param>
		public static void WriteInfo( LogSubjects subject, string message,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			// All write methods silently drop the message when Init has not been called.
			_logHelper?.WriteInfo(subject, message, 
				new LogCallerInfo(null, memberName, sourceFilePath, sourceLineNumber));
		}

		/// <summary>
		/// Writes a warning message to the log.
		/// </summary>
		/// <param name="subject">The log subject/component category the log message is about.</param>
		/// <param name="message">The message to be logged. Is written to all log targets (Database, workflow, backup file)</param>
		/// <param name="memberName">Name of the calling method</param>
		/// <param name="sourceFilePath">Name of the file containing the calling method (including path)</param>
		/// <param name="sourceLineNumber">Line number within the source file of the calling method </param>
		public static void WriteWarning( LogSubjects subject, string message,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			_logHelper?.WriteWarning(subject, message,
				new LogCallerInfo(null, memberName, sourceFilePath, sourceLineNumber));
		}

		/// <summary>
		/// Writes an error message to the log.
		/// </summary>
		/// <param name="subject">The log subject/component category the log message is about.</param>
		/// <param name="message">The error message to be logged. Is written to all log targets (Database, workflow, backup file).</param>
		/// <param name="error">exception to be logged.</param>
		/// <param name="bCritical">Yes if error message should be written in event viewer.</param>
		/// <param name="memberName">Name of the calling method</param>
		/// <param name="sourceFilePath">Name of the file containing the calling method (including path)</param>
		/// <param name="sourceLineNumber">Line number within the source file of the calling method </param>
		public static void WriteError( LogSubjects subject, string message, Exception? error = null,
			bool bCritical = false,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			_logHelper?.WriteError(subject, message, error,
				bCritical, new LogCallerInfo(null, memberName, sourceFilePath, sourceLineNumber));
		}

		/// <summary>
		/// Writes a debug message to the log.
		/// </summary>
		/// <param name="subject">The log subject/component category the log message is about.</param>
		/// <param name="message">The message to be logged.</param>
		/// <param name="error">exception to be logged.</param>
		/// <param name="bCritical">Yes if message should be written in event viewer.</param>
		/// <param name="memberName">Name of the calling method</param>
		/// <param name="sourceFilePath">Name of the file containing the calling method (including path)</param>
		/// <param name="sourceLineNumber">Line number within the source file of the calling method </param>
		public static void WriteDebug( LogSubjects subject, string message, Exception? error = null,
			bool bCritical = false,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			_logHelper?.WriteDebug(subject, message, error,
				bCritical, new LogCallerInfo(null, memberName, sourceFilePath, sourceLineNumber));
		}

		/// <summary>
		/// Writes message in an exception to log.
		/// Used for the technique of intentionally ignoring exceptions.
		/// </summary>
		/// <param name="ex">exception thrown in catch clause.</param>
		/// <param name="bWriteStackTrace">optional parameter determines if stack trace should be written to log.</param>
        [Obsolete("Please use LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);")]
        public static void TraceIgnoredException(Exception ex, bool bWriteStackTrace = false)
        {
            var trace = new StringBuilder();
            trace.AppendLine($"Briritor exception: {ex.Message}");
            if (bWriteStackTrace)
            {
                trace.AppendLine(ex.StackTrace);
            }
            else
            {
                // TargetSite is null for an exception that was never thrown, and the property
                // access here would then throw inside the logging call.
                if (ex.TargetSite.DeclaringType != null)
                    trace.AppendLine($"Method: {ex.TargetSite.DeclaringType.FullName}.{ex.TargetSite.Name}");
            }

            string strLongMessage = trace.ToString();
            // This overload passes no caller information, unlike the other write methods.
            _logHelper?.WriteDebug(LogSubjects.System, strLongMessage);
        }

		/// <summary>
		/// Writes message in an exception to log.
		/// Used for the technique of intentionally ignoring exceptions.
		/// </summary>
		/// <param name="ex">exception thrown in catch clause.</param>
		/// <param name="prefix">The prefix for the exception message which may include information about the current method being ignored and/or the current action.</param>
		/// <param name="memberName">Name of the calling method</param>
		/// <param name="sourceFilePath">Name of the file containing the calling method (including path)</param>
		/// <param name="sourceLineNumber">Line number within the source file of the calling method </param>
		public static void TraceIgnoredException(Exception ex, string prefix,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			_logHelper?.TraceIgnoredException(ex, prefix,
				new LogCallerInfo(null, memberName, sourceFilePath, sourceLineNumber));
		}

		/// <summary>
		/// Formats pieces of a log message to one string.
		/// </summary>
		/// <param name="aPieces">To be logged message in pieces.</param>
		/// <returns>Created log message.</returns>
		public static string CreateLogMessagePrefix(params string[] aPieces)
		{
			// Pieces are joined with colons and a trailing ": " is added; for example ("Load",
			// "Model") gives "Load:Model: ", and an empty array gives ": ".
			return string.Join(":", aPieces) + ": ";
        }
	}
	
}
