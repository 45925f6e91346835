using System;
using System.IO;
namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Defines options which can be used to control the behavior of <see cref="MibeNor.Factories.IBriritorPresentationSessionServiceFactory">IBriritorPresentationSessionServiceFactory</see> instance.
    /// </summary>
    public class BriritorPresentationSessionServiceOptions
    {
        /// <summary>
        /// Gets the default name for the configuration section. This option is used in checking whether configuration is applicable for this object initialization
        /// </summary>
        public const string DefaultConfigurationSectionName = "BriritorPresentationSessionServiceConfig";

        /// <summary>
        /// Default period of Presentation Session expiration
        /// </summary>
        public static readonly TimeSpan DefaultSessionTimeout = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Default time to preserve cached items
        /// </summary>
        public static readonly TimeSpan DefaultCacheDuration = TimeSpan.FromDays(365);

        /// <summary>
        /// Default Runtime virtual folder
        /// </summary>
        public const string DefaultRuntimeFilesVirtualRoot = "Runtime";

        /// <summary>
        /// Default array of custom Solution resetters
        /// </summary>
        public static readonly string[] DefaultSolutionResetters = ["ITPlanSolution.DependencyInjection.ValueManagerResetImpl, ITPlan"];

        /// <summary>
        /// Gets ot sets physical path to Runtime setting file
        /// </summary>
        public string msfile { get; set; }

        /// <summary>
        /// Alias of this instance. GetDefaultRuntimeFolderPath builds its path from an alias.
        /// </summary>
        public string alias { get; set; }

        public string easyin { get; set; }

        /// <summary>
        /// Gets or sets session timeout to expire the invactive session
        /// </summary>
        public TimeSpan? sessionTimeout { get; set; }

        /// <summary>
        /// Gets or sets custom Solution resetters
        /// </summary>
        public string[] SolutionResetters { get; set; }

        /// <summary>
        /// Gets or sets physical path to local Runtime folder. The forlder should be accessible for reading and writing operations by process, hosting Briritor Presentation Session facility
        /// </summary>
        public string runtimeFolderPhysicalPath { get; set; }

        /// <summary>
        /// Gets or sets virtual web server root of the mapped runtime folder
        /// </summary>
        public string runtimeFilesVirtualRoot { get; set; }

        /// <summary>
        /// Gets or sets a value whether NLog logging framework should be used
        /// </summary>
        public bool? useNLog { get; set; }

        /// <summary>
        /// Gets or sets enabled authentication types, which can be passed to client browsers
        /// </summary>
        public AuthenticationModes authenticationModes { get; set; }

        /// <summary>
        /// Gets or sets cache duration time in seconds
        /// </summary>
        public int? CacheDurationInSeconds { get; set; }

        /// <summary>
        /// Example: with alias "demo" the result is &lt;temp&gt;/Briritor/demo/Runtime. Path.Join
        /// treats a null or empty alias as an empty segment and skips it.
        /// </summary>
        public static string GetDefaultRuntimeFolderPath(string anAlias)
        {
            return Path.Join(Path.GetTempPath(), "Briritor", anAlias, DefaultRuntimeFilesVirtualRoot);
        }

    }

}
