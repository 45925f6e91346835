using System;
using QuanoLix;
using QuanoLix.Logging.NLogBasedLogging;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Фабрика ILogger-ов, использующих NLog, позволяющая создавать NLog-based-ILogger      
    /// </summary>
    public class NLogBasedLoggerFactory : BriritorLoggerFactoryBase, IBriritorLoggerFactory
    {
        /// <summary>
        /// By default loggers use subject 'BriritorPresentation'
        /// </summary>
        private static readonly string DefaultSubject = LogSubjects.Presentation.ToString();

        /// <summary>
        /// Create new NLogBasedLoggerFactory instance
        /// </summary>
        /// <param name="options">Options loaded from the config file</param>
        public NLogBasedLoggerFactory(IOptions<BriritorLoggingOptions> options) : base(options.Value.ConfiguredLogLevels)
        {
        }

        /// <summary>
        /// Creates an ILogger-implementing instance for given <paramref name="categoryName"/>
        /// </summary>
        /// <param name="categoryName">Normally a type's name is passed to logger from other code</param>
        /// <returns>NLogBasedILogger instance</returns>
        public ILogger CreateLogger(string categoryName)
        {
            // Without an explicit subject, loggers go to the BriritorPresentation subject.
            return CreateLogger(categoryName, DefaultSubject);
        }

        public ILogger CreateLogger(string categoryName, string subjectName)
        {
            // The subject must name a LogSubjects member, matched case-insensitively; any other
            // name, including an empty one, falls back to the default.
            if (!Enum.TryParse(subjectName, true, out LogSubjects _))
                subjectName = DefaultSubject;

            // Each subject maps to one NLog logger name, so all categories with the same subject
            // share NLog targets and rules, and only the category property tells them apart.
            var nlogLoggerName = NLogLoggerHelper.MakeLoggerName(subjectName);

            var briritorNLogLogger = LogManager.GetLogger(nlogLoggerName);
            // The factory passes itself in so each logger checks filters against the levels this
            // factory was built with.
            var ret = new NLogBasedILogger(briritorNLogLogger, categoryName, this);
            return ret;
        }

        /// <summary>
        /// Extra providers are not supported; the call is accepted and ignored.
        /// </summary>
        public void AddProvider(ILoggerProvider provider)
        {
        }

        /// <summary>
        /// There is nothing to release; NLog loggers are held by LogManager, not by this factory.
        /// </summary>
        public void Dispose()
        {
        }

    }
}
