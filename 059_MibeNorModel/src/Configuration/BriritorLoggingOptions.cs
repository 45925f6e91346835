#region Using directives

using Microsoft.Extensions.Logging;

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Specifies the logging options for Platform Interface
    /// </summary>
    public class BriritorLoggingOptions
    {
        /// <summary>
        /// Tells whether to use NLog framework to enable advanced logging features
        /// </summary>
        public bool UseNLog { get; set; }

        /// <summary>
        /// Use platform log level settings from Runtime settings
        /// </summary>
        public bool InitFromRuntimeEnvironment { get; set; }

        /// <summary>
        /// Log levels configured. The list customizes the log level filtering vs the log level in Runtime settings
        /// </summary>
        public Dictionary<string, LogLevel> ConfiguredLogLevels { get; set; }

        /// <summary>
        /// Alias name used for logging.
        /// </summary>
        public string AliasName { get; set; }
    }
}
