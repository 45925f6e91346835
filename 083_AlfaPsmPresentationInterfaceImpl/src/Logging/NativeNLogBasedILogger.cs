/*
 * Adapts Microsoft.Extensions.Logging calls to an NLog Logger. The category name is stored as an
 * NLog logger property at construction and read back on each call to check the factory's prefix
 * filters. Levels are translated to NLog levels through a fixed table. Log formats the message
 * with the caller's formatter and writes one NLog event, and BeginScope pushes key-value state
 * into NLog's ScopeContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MibeNor.Factories;
using Microsoft.Extensions.Logging;
using NLog;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

#nullable enable

namespace AlfaPsmPresentationInterfaceImpl.Logging
{
    public class NativeNLogBasedILogger : ILogger
    {
        private static readonly Dictionary<LogLevel, NLog.LogLevel> _mapLogLevelToNlogLevel = new Dictionary<LogLevel, NLog.LogLevel>
        {
            {LogLevel.None, NLog.LogLevel.Off },
            {LogLevel.Critical, NLog.LogLevel.Fatal },
            {LogLevel.Error, NLog.LogLevel.Error},
            {LogLevel.Warning, NLog.LogLevel.Warn},
            {LogLevel.Information, NLog.LogLevel.Info},
            {LogLevel.Debug, NLog.LogLevel.Debug},
            {LogLevel.Trace, NLog.LogLevel.Trace}
        };

        private readonly Logger _nlogLogger;
        private readonly IBriritorLoggerFactory _loggerFactory;



        public NativeNLogBasedILogger(Logger nlogLogger, string categoryName, IBriritorLoggerFactory loggerFactory)
        {
            // The category travels as an event property on the returned logger, and
            // GetClassOrCategoryNameSafe reads it back from there.
            _nlogLogger = nlogLogger.WithProperty(NativeNLogLoggerHelper.LoggerClassNamePropName, categoryName);
            _loggerFactory = loggerFactory;

        }


        private sealed class NullScope : IDisposable
        {
            public static NullScope Instance { get; } = new NullScope();

            public void Dispose()
            {
            }


            private NullScope()
            {

            }
        }

        public IDisposable? BeginScope<TState>(TState state)
        {
            // Only key-value state becomes scope properties, and disposing the returned handle
            // removes them again. Any other state, such as a plain string, gets the shared no-op
            // scope.
            if (state is IEnumerable<KeyValuePair<string, object>> stateProps)
            {
                return NLog.ScopeContext.PushProperties(stateProps.ToArray());
            }
            
            return NullScope.Instance;

        }

        private string GetClassOrCategoryNameSafe()
        {
            // Falls back to an empty name when the property is missing or is not a string. An
            // empty name matches only filters with an empty prefix; otherwise the default level
            // applies.
            return _nlogLogger.Properties[NativeNLogLoggerHelper.LoggerClassNamePropName] as string ?? String.Empty;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return _nlogLogger.IsEnabled(_mapLogLevelToNlogLevel[logLevel]) &&
                   _loggerFactory.IsPassedFilters(GetClassOrCategoryNameSafe(), logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
                // Unlike IsEnabled, this checks only the factory filters and not the NLog level.
                if (_loggerFactory.IsPassedFilters(GetClassOrCategoryNameSafe(), logLevel))
                {
                    var nlogLevel = _mapLogLevelToNlogLevel[logLevel];

                    // The message is formatted before NLog is called, using the current UI
                    // culture. Passing typeof(LoggerExtensions) as the wrapper type lets NLog skip
                    // those extension frames when it finds the call site.
                    var logEvent = NLog.LogEventInfo.Create(nlogLevel, loggerName: null, exception,
                        Thread.CurrentThread.CurrentUICulture,
                        formatter(state, exception));

                    _nlogLogger.Log(typeof(LoggerExtensions), logEvent);
                }
        }
    }
}
