using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using QuanoLix.Logging.NLogBasedLogging;
using MibeNor.Factories;
using Microsoft.Extensions.Logging;
using NLog;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Реализация интерфейса Microsoft.Extensions.Logging.ILogger, использующая NLog для записи сообщений в лог
    /// </summary>
    internal class NLogBasedILogger : ILogger
    {
        /// <summary>
        /// Logger from NLog to which messages will be outputted
        /// </summary>
        private readonly NLog.Logger _nlogLogger;

        /// <summary>
        /// IBriritorLoggerFactory that was created this instance of NLogBasedILogger
        /// </summary>
        private readonly IBriritorLoggerFactory _loggerFactory;

        /// <summary>
        /// Dictionary for convert LogLevel from MS Extensions to NLog
        /// </summary>
        private static readonly Dictionary<Microsoft.Extensions.Logging.LogLevel, NLog.LogLevel> _mapLogLevelToNlogLevel = new()
        {
            {Microsoft.Extensions.Logging.LogLevel.None, NLog.LogLevel.Off},

            {Microsoft.Extensions.Logging.LogLevel.Critical, NLog.LogLevel.Fatal},
            {Microsoft.Extensions.Logging.LogLevel.Error, NLog.LogLevel.Error},

            {Microsoft.Extensions.Logging.LogLevel.Warning, NLog.LogLevel.Warn},

            {Microsoft.Extensions.Logging.LogLevel.Information, NLog.LogLevel.Info},

            {Microsoft.Extensions.Logging.LogLevel.Debug, NLog.LogLevel.Debug},
            {Microsoft.Extensions.Logging.LogLevel.Trace, NLog.LogLevel.Trace}
        };

        /// <summary>
        /// Create new instance
        /// </summary>
        /// <param name="nlogLogger">Log wrapper from NLog</param>
        /// <param name="categoryName">
        /// Category name of the logger, typically specified by the type passed to method <see cref="IBriritorLoggerFactory.CreateLogger(string)"/> 
        /// but may be specified directly to method <see cref="IBriritorLoggerFactory.CreateLogger(string,string)"/></param>
        /// <param name="loggerFactory">
        /// IBriritorLoggerFactory that creating this logger
        /// </param>
        public NLogBasedILogger(NLog.Logger nlogLogger, string categoryName, IBriritorLoggerFactory loggerFactory)
        {
            // The category is stored as a property on the NLog logger, so it reaches layouts and
            // is read back later as the filter key.
            _nlogLogger = nlogLogger.WithProperty(NLogLoggerHelper.LoggerClassNamePropName, categoryName);
            _loggerFactory = loggerFactory;
        }

        
        /// <summary>
        /// Создает ScopeContext для вложенного контекста
        /// </summary>
        /// <typeparam name="TState">node states</typeparam>
        /// <param name="state">if state is IEnumerable&lt;KeyValuePair&lt;string, object&gt;&gt; push that parameter to ScopeContext</param>
        /// <returns>PushProperties as an <see cref="IDisposable"/>,  NullScope otherwise</returns>
        public IDisposable BeginScope<TState>(TState state)
        {
            // Only key/value state becomes NLog scope properties; any other state is ignored and a
            // no-op scope is returned.
            if (state is IEnumerable<KeyValuePair<string, object>> stateProperties)
            {
                // ToArray copies the sequence so a lazy enumerable is read once, at the moment the
                // scope is pushed.
                return ScopeContext.PushProperties(stateProperties.ToArray());
            }

            return NullScope.Instance;
        }

        /// <summary>
        /// Reads back the category stored in the constructor, giving an empty string when it is
        /// absent.
        /// </summary>
        private string? GetClassOrCategoryNameSafe()
        {
            var classNameValue = _nlogLogger.Properties[NLogLoggerHelper.LoggerClassNamePropName];
            return (string?)classNameValue ?? string.Empty;
        }

        /// <summary>
        /// Checks whether log level logger supports
        /// </summary>
        /// <param name="logLevel">Level of a log message</param>
        /// <returns>True if level supporting, false otherwise</returns>
        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            var className = GetClassOrCategoryNameSafe();
            // The dictionary indexer throws KeyNotFoundException for a LogLevel value outside the
            // seven mapped ones.
            return _nlogLogger.IsEnabled(_mapLogLevelToNlogLevel[logLevel])
                && _loggerFactory.IsPassedFilters(className, logLevel);
        }

        /// <summary>
        /// Логирует сообщение через NLog, с дополнительной проверкой условий отфильтровывания сообщений
        /// </summary>
        /// <typeparam name="TState">node states</typeparam>
        /// <param name="logLevel">Уровень сообщения</param>
        /// <param name="eventId">ignored</param>
        /// <param name="state">Состояние, передаваемое в форматтер</param>
        /// <param name="exception">Исключение, связанное с сообщением</param>
        /// <param name="formatter">Функция формирования текста сообщения</param>
        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            var className = GetClassOrCategoryNameSafe();
            // Unlike IsEnabled, NLog's level is not checked here; the NLog logger applies its own
            // rules when writing.
            if (!_loggerFactory.IsPassedFilters(className, logLevel))
                return;

            // Passing null as loggerName lets the NLog logger fill in its own name; the text is
            // already formatted, so NLog gets no parameters to render.
            var eventInfo = LogEventInfo.Create(
                _mapLogLevelToNlogLevel[logLevel], loggerName: null, exception, Thread.CurrentThread.CurrentUICulture, formatter(state, exception));
            // Passing the LoggerExtensions type lets NLog skip that type's frames when it works
            // out the call site.
            _nlogLogger.Log(typeof(Microsoft.Extensions.Logging.LoggerExtensions), eventInfo);
        }
        
        /// <summary>
        /// Реализация шаблона NullObject для области видимости ILogger
        /// </summary>
        private sealed class NullScope : IDisposable
        {
            /// <summary>
            /// Экземпляр объекта-пустышки
            /// </summary>
            public static NullScope Instance { get; } = new();

            /// <summary>
            /// Пустое освобождение объекта-пустышки
            /// </summary>
            public void Dispose()
            {
            }

            private NullScope()
            {
            }
        }
    }
}
