#region Using directives

using Microsoft.Extensions.Logging;

using System;

using QuanoLix;

#endregion Using directives

namespace MibeNor.Factories
{
    /// <summary>
    /// Extension methods of <see cref="IBriritorLoggerFactory"/>
    /// </summary>
    public static class BriritorLoggerFactoryExtensions
    {
        /// <summary>
        /// Creates a subject oriented logger whose category is the full name of the type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The type whose name is used as the log category</typeparam>
        /// <param name="factory">The platform logger factory</param>
        /// <param name="subject">The log subject of the caller; its name is the subject name of the logger</param>
        public static ILogger CreateLogger<T>(this IBriritorLoggerFactory factory, LogSubjects subject)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));
            return factory.CreateLogger(typeof(T).FullName, subject.ToString());
        }
    }
}
