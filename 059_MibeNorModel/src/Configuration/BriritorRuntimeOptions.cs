#region Using directives

using MibeNor.Model.Configuration.DataSetConfiguration;

using System;

#endregion Using directives

namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Specifies the options to configure the Briritor Runtime (or remote instance of a PSM service), 
    /// additional to the options set in Briritor Runtime Studio or Runtime Configuration editor.
    /// </summary>
    public class BriritorRuntimeOptions
    {
        /// <summary>
        /// Gets the default name for the configuration section. This option is used in checking whether configuration is applicable for this object initialization
        /// </summary>
        public const string DefaultConfigurationSectionName = "BriritorRuntimeConfig";

        private const string DefaultBriritorWebRoot = "briritorRoot";

        /// <summary>
        /// Default value for Polling interval to pull user-focussed client events for triggering immediate updates in other Browser sessions
        /// </summary>
        public static TimeSpan DefaultEventsMonitoringPollInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Gets or sets a value, whether Debug behavior should be turned on
        /// </summary>
        public bool Debug { get; set; } = false;

        /// <summary>
        /// Gets or sets a value, whether NLog framework should be used for logging
        /// </summary>
        public bool UseNLog { get; set; } = false;

        /// <summary>
        /// Gets or sets a value, whether Application Runtime Model should be switched into Design mode
        /// </summary>
        public RuntimeMode? ApplicationRuntimeMode { get; set; } = null;

        /// <summary>
        /// Gets or sets a name for the long-term web folder. This is a folder, where any static content resources like images or css styles are stored.
        /// This folder is either a mapped existing solutions web folder or stores resources, which are provided as a part of the web server integrated DLLs
        /// Samples:
        /// - "MibeNor" use contents from MibeNor.dll (or MibeNor.pak in case of NuPack deployment)
        /// - "AlfaWebApplication" use contents from RootFolder/AlfaWebApplication
        /// </summary>
        public string LongTermStorageSegmentName { get; set; }

        /// <summary>
        /// Gets or sets a name for the short-term web folder.
        /// This value sets a directory name under which the Briritor Runtime will store temporary files such as
        /// Service Requests
        /// </summary>
        public string ShortTermStorageSegmentName { get; set; }

        /// <summary>
        /// Gets a destination of the virtual folder where all the web resources used by the Briritor Platform reside. This value is pre-calculated based on the configuration
        /// </summary>
        public string LongTermStorageVirtualRoot
        {
            get
            {
                // Example: marker "briritorRoot" and segment "Web" give
                // "briritorRoot/Web/_content/TalleRia". string.Join treats a null segment as
                // empty, which produces a "//".
                return string.Join(
                    '/',
                    this.BriritorRootMarker,
                    this.LongTermStorageSegmentName,
                    "_content/TalleRia"
                    );
            }
        }

        /// <summary>
        /// Gets a path to the virtual folder used to save/read temporary user-specific files in the server file system.
        /// This value is pre-calculated based on the configuration
        /// </summary>
        public string ShortTermStorageVirtualRoot
        {
            get
            {
                // Example: "briritorRoot" plus "Temp" gives "briritorRoot/Temp". A null segment
                // leaves a trailing "/".
                return this.BriritorRootMarker + '/' + ShortTermStorageSegmentName;
            }
        }
        
        /// <summary>
        /// Group all the Development resolving strategies. This flag is used to decide whether the Assmebly root folders should be scanned in addition to the rebuild Assembly referrals rebuilding
        /// </summary>
        public bool IsDevelopmentSolutionAssembliesSearchStrategy
        {
            get
            {
                // The match ignores case, so "development" also counts. A null strategy gives
                // false.
                return string.Equals("Development", this.SolutionAssembliesSearchStrategy, StringComparison.InvariantCultureIgnoreCase);
            }
        }
        
        /// <summary>
        /// Gets or sets a value, whether to add Briritor-PI Assembly version to each HTTP response Headers
        /// </summary>
        public bool? EnableVersionHeader { get; set; }
        /// <summary>
        /// Gets or sets and algorithm name to find the assmebly directories. This setting controls how the multiuser Roots should be addressed. Allowed vlaues are
        /// - FolderName - search the Assembly by name in each folder of the multi-root solution
        /// - Development - each root folder of the multiuser solution is scanned for the assmebly with the given name
        /// - Any other value - Conventional search namespace batch scanning is used
        /// </summary>
        public string? SolutionAssembliesSearchStrategy { get; set; }
        /// <summary>
        /// Gets or polling interval to pull user-focussed client events for triggering immediate updates in other Browser sessions
        /// </summary>
        public TimeSpan? UserEventsMonitoringPollInterval { get; set; }

        /// <summary>
        /// Gets or sets a value, whether to use security checking for the control and datasets loaded into DOM as a consequece of Coarse-grained navigation.
        /// This setting is only applicable to React Based Emulated navigation processing. When it is ON, the server returns DomFragment JSON models 
        /// with various included Controls that are already checked for the translation rights and contents. See Coarse-Grained Navigation Enforcement for details.
        /// When the flag is set OFF, the original DomFragment model is sent to the Browser and applied for rendering after minor "finishing" touch + Emulation of ViewSwitch event 
        /// is processed on the client side of the application.
        /// </summary>
        public bool EnableNavigationEnforcement { get; set; }
        /// <summary>
        /// Gets or sets the Default UI presentation settings of all the Dataset controls. These settings are used as a fallback, when a data view allocated on a page via Briritor Runtime view (or a aids view definition file) does not specify any specific for these settings.
        /// </summary>
        public DataSetVisualizationConfigurationOptions DefaultDataSetConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a list of switches, which allow turning ON various experimental features, which are not goin to be promoted to the stable code base in the current release version. 
        /// Partcular feature instances and their values are described by the sub-members of this property.
        /// </summary>
        public BriritorRuntimeOptionsExperimentalFeatures ExperimentalFeatures { get;set; }

        /// <summary>
        /// Gets or sets custom Briritor url root marker.
        /// </summary>
        public string BriritorRootMarker { get; set; } = "briritorRoot";

        /// <summary>
        /// Gets or sets whether to scan for malware
        /// </summary>
        public bool ScanMalware { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to always encrypt alfaquery parameter
        /// </summary>
        public bool EncryptBriritorUrlParameters { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to show "Back to Application" on logout(SSO only)
        /// </summary>
        public bool ShowBacktoAppLinkonLogout { get; set; } = true;
    }
}
