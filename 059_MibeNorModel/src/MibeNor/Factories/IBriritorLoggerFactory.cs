#region Using directives

using Microsoft.Extensions.Logging;

using System;

#endregion Using directives

namespace MibeNor.Factories
{
    /// <summary>
    /// Interface definition of a platform logging provider, using <see href="https://learn.microsoft.com/en-us/dotnet/core/extensions/logging-providers">Logging providers in .NET</see>
    /// </summary>
    public interface IBriritorLoggerFactory : ILoggerFactory, IDisposable
    {
        /// <summary>
        /// Creates a subjec oriented logger instance as entries of the categoryName category logger
        /// </summary>
        /// <param name="categotyName">Well-defined log category name</param>
        /// <param name="subjectName">Subject defined by a caller domain object</param>
        public ILogger CreateLogger(string categotyName, string subjectName);
        /// <summary>
        /// Returns a value whether the intended level of loggine should be passed as described by the log category and log level filters
        /// </summary>
        /// <param name="categotyName">Well-defined log category name</param>
        /// <param name="logLevel">Log level of the entry</param>
        /// <returns></returns>
        public bool IsPassedFilters(string categotyName, LogLevel logLevel);
    }
}
