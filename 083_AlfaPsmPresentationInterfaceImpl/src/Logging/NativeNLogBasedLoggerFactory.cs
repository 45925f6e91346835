using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

#nullable enable

namespace AlfaPsmPresentationInterfaceImpl.Logging
{
    /// <summary>
    ///  Class implements our own logger factory based on NLog loggers
    ///  filtered by the configured log levels
    /// </summary>
    public class NativeNLogBasedLoggerFactory : NativeBriritorLoggerFactoryBase , IBriritorLoggerFactory
    {
        /// <summary>
        /// Every logger from the single-argument CreateLogger shares the NLog logger
        /// "briritorlogger.System".
        /// </summary>
        private static readonly string DefaultSubject = "System";

        private readonly Dictionary<string, ILogger> _loggers = new Dictionary<string, ILogger>();

        /// <summary>
        /// With no ConfiguredLogLevels there are no filters and the fallback stays None, so these
        /// loggers drop all messages.
        /// </summary>
        public NativeNLogBasedLoggerFactory(IOptions<BriritorLoggingOptions> options): base(options.Value.ConfiguredLogLevels)
        {
            
        }

        public ILogger CreateLogger(string categoryName)
        {
            // At the moment we are interested only in a default logger suitable for use
            // from all the places in the presentation
            return CreateLogger(categoryName, DefaultSubject);
        }


        public ILogger CreateLogger(string categoryName, string subjectName)
        {
                var loggerName = NativeNLogLoggerHelper.MakeLoggerName(subjectName);

                var nlogLogger = LogManager.GetLogger(loggerName);
                // Each call builds a new wrapper. Passing this makes it filter with this factory's
                // table.
                return new NativeNLogBasedILogger(nlogLogger, categoryName, this);
        }

        /// <summary>
        /// Added providers are ignored; output goes only through the NLog configuration.
        /// </summary>
        public void AddProvider(ILoggerProvider provider)
        {
        }

        public void Dispose()
        {
        }

    }
}
