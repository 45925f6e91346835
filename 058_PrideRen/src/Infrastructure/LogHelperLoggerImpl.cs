/*
 * Sends Microsoft.Extensions.Logging calls to QuanoLix.LogHelper for one fixed subject and
 * category. IsEnabled and Log both ask the factory whether the category and level pass its filters
 * before doing anything else. They then map the level to a channel: Critical and Error go to the
 * error channel, Warning and Information to their own channels, and Debug and Trace to the debug
 * channel. For Debug and Trace only, Log walks the stack to find the first frame outside the
 * logging wrapper types, so the entry can record the calling method, file and line. Scopes are not
 * supported, so BeginScope returns a shared no-op disposable.
 */
using System;
using QuanoLix;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Reflection;

namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Routes Microsoft.Extensions.Logging calls to QuanoLix.LogHelper under a fixed subject,
    /// after the factory's per-category filters.
    /// </summary>
    internal class LogHelperLoggerImpl : ILogger
    {
        private readonly LogSubjects _subject;
        private readonly string _categoryName;
        private readonly IBriritorLoggerFactory _loggerFactory;
        /// <summary>
        /// Full names of the logging wrapper types whose frames GetCustomCodeCallerFrame skips when
        /// it looks for the real caller.
        /// </summary>
        private static string loggerExtensionsTypeName = typeof(LoggerExtensions).FullName;
        private static string loggerGenericTypeName = typeof(Logger<>).FullName;


        public LogHelperLoggerImpl(LogSubjects subject, string categoryName, IBriritorLoggerFactory loggerFactory)
        {
            _subject = subject;
            _categoryName = categoryName;
            _loggerFactory = loggerFactory;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return NullScope.Instance;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // The factory's per-category filter runs first, so a level reports enabled only when
            // both the filter and LogHelper's per-subject switch allow it.
            if (!_loggerFactory.IsPassedFilters(_categoryName, logLevel))
                return false;

            switch (logLevel)
            {
                case LogLevel.Critical:
                case LogLevel.Error:
                    return QuanoLix.LogHelper.IsErrorLoggingEnabled(_subject);
                case LogLevel.Warning:
                    return QuanoLix.LogHelper.IsWarningLoggingEnabled(_subject);
                case LogLevel.Information:
                    return QuanoLix.LogHelper.IsInfoLoggingEnabled(_subject);
                case LogLevel.Trace:
                case LogLevel.Debug:
                    return QuanoLix.LogHelper.IsDebugLoggingEnabled(_subject);
                // None and any value outside the enum always report disabled.
                case LogLevel.None:
                default:
                    return false;
            }
        }
        private StackFrame? GetCustomCodeCallerFrame()
        {
            // Skipping 2 frames drops this method and Log. Passing true requests file information,
            // so the file name and line number can be filled in when it is available.
            var stackTrace = new StackTrace(2, true);
            var methodsCallsStack = stackTrace.GetFrames();
            foreach (var methodsCall in methodsCallsStack)
            {
                var declaringType = methodsCall.GetMethod()?.DeclaringType;
                var declaringTypeName = methodsCall.GetMethod()?.DeclaringType?.FullName;
                // Frames with no method or no declaring type name are skipped. If every remaining
                // frame is skipped, the method returns null.
                if (declaringTypeName is { } && declaringTypeName != loggerExtensionsTypeName && declaringTypeName != loggerGenericTypeName)
                    return methodsCall;
            }

            return null;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // The filter is checked again here because callers may call Log without calling
            // IsEnabled first.
            if (!_loggerFactory.IsPassedFilters(_categoryName, logLevel))
                return;

            // The formatter runs only after the filter passes, so filtered messages are never
            // formatted.
            string message = formatter(state, exception);
            switch (logLevel)
            {
                case LogLevel.Critical:
                    // Critical and Error both call WriteError and differ only in the last flag,
                    // which is true for Critical.
                    QuanoLix.LogHelper.WriteError(_subject, message, exception, true);
                    break;
                case LogLevel.Error:
                    QuanoLix.LogHelper.WriteError(_subject, message, exception, false);
                    break;
                case LogLevel.Warning:
                    QuanoLix.LogHelper.WriteWarning(_subject, message);
                    break;
                case LogLevel.Information:
                    QuanoLix.LogHelper.WriteInfo(_subject, message);
                    break;
                case LogLevel.Debug:
                case LogLevel.Trace:
                    var callerFrame = GetCustomCodeCallerFrame();
                    string? callerMethod = null, callerFile = null;
                    // With no caller frame, the method and file are passed as empty strings and
                    // the line as 0.
                    int callerLineNumber = 0;
                    if (callerFrame is { })
                    {
                        callerFile = callerFrame.GetFileName();
                        callerLineNumber = callerFrame.GetFileLineNumber();
                        var methodInfo = callerFrame.GetMethod();
                        if (methodInfo is not null)
                            callerMethod = methodInfo.DeclaringType?.FullName + "." + methodInfo.Name;
                    }

                    QuanoLix.LogHelper.WriteDebug(_subject, message, exception, false, callerMethod ?? string.Empty, callerFile ?? string.Empty, callerLineNumber);
                    break;
                // None writes nothing, and values outside the enum match no case, so they are
                // silently dropped as well.
                case LogLevel.None:
                    break;
            }
        }

        /// <summary>
        ///     An <see cref="IDisposable" /> that does nothing and is returned by the <see cref="BeginScope{TState}(TState)" />
        ///     method, since no scope support is available.
        /// </summary>
        private sealed class NullScope : IDisposable
        {
            /// <summary>
            ///     Gets a singleton <see cref="NullScope" /> instance.
            /// </summary>
            public static NullScope Instance { get; } = new NullScope();

            /// <summary>
            ///     No-op.
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            ///     Private constructor.
            /// </summary>
            private NullScope()
            {
            }
        }
    }
}
