/*
 * Sets up a process that talks to an external presentation session manager. It registers runtime
 * options with defaults that depend on client or server mode, and then the shared presentation
 * services. It then reads configuration at once to set up NLog and the logging options. The NLog
 * logger factory is registered under both logger interfaces, and
 * ExternalPresentationSessionManagerService becomes the IPresentationSessionManager. NLog is
 * configured and the unhandled-exception hook is attached before onUseNLogAction runs.
 */
using QuanoLix.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AlfaCore;
using QuanoLix.Utilities;
using AlfaPsmPresentationInterfaceImpl.Helpers;
using MibeNor.Model.Configuration;
using MibeNor.Model.Configuration.DataSetConfiguration;
using AlfaPsmPresentationInterfaceImpl.Services.Builder.Presentation;
using MibeNor;
using AlfaPsmPresentationInterfaceImpl.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using LogManager = NLog.LogManager;
using MibeNor.Factories;


namespace AlfaPsmPresentationInterfaceImpl.Services
{
    public class ExternalPresentationSessionManagerServiceBuilder : IPresentationSessionManagerBuilder
    {
        public void Build(IServiceCollection services, IConfiguration configuration, Action onUseNLogAction)
        {
            services.Configure<BriritorRuntimeOptions>(configuration.GetSection("BriritorRuntimeConfig")).PostConfigure<BriritorRuntimeOptions>(options =>
            {
                // Client mode is the default when configuration sets no mode.
                options.ApplicationRuntimeMode ??= RuntimeMode.Client;

                if (options.UserEventsMonitoringPollInterval == null)
                    options.UserEventsMonitoringPollInterval = BriritorRuntimeOptions.DefaultEventsMonitoringPollInterval;

                if (options.ApplicationRuntimeMode == RuntimeMode.Server)
                {
                    // In server mode, segments that configuration left empty share one new GUID.
                    // If only one segment is configured, the other gets that GUID.
                    string guid = Base36Utility.CreateBase36Guid();

                    if (string.IsNullOrEmpty(options.LongTermStorageSegmentName))
                        options.LongTermStorageSegmentName = guid;

                    if (string.IsNullOrEmpty(options.ShortTermStorageSegmentName))
                        options.ShortTermStorageSegmentName = guid;
                }
                else
                {
                    if (string.IsNullOrEmpty(options.LongTermStorageSegmentName))
                    {
                        // In client mode the long-term name is the product version, plus the build
                        // time when it is known. The format puts the day before the month. With a
                        // build date of DateTime.MinValue, the name is the version alone.
                        Assembly currentAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                        string productPart = currentAssembly.GetProductVersion();
                        DateTime buildTime = currentAssembly.GetBuildDate();
                        if (buildTime != DateTime.MinValue)
                            productPart += buildTime.ToString(".yyyyddMMTHHmmss");

                        options.LongTermStorageSegmentName = productPart;
                    }

                    if (string.IsNullOrEmpty(options.ShortTermStorageSegmentName))
                        options.ShortTermStorageSegmentName = Base36Utility.CreateBase36Guid();
                }

                var defaultOptions = DataSetVisualizationConfigurationOptions.Default;
                // This applies only when configuration gives no data set section at all. The lines
                // below fill single null values in a partly configured section.
                options.DefaultDataSetConfiguration ??= new DataSetVisualizationConfigurationOptions
                {
                    DefaultDataProvidingMode = defaultOptions.DefaultDataProvidingMode,
                    RenderingModeForRows = defaultOptions.RenderingModeForRows,
                    ScrollingMode = defaultOptions.ScrollingMode,
                    ScrollingPageSizeForFlatDataSets = defaultOptions.ScrollingPageSizeForFlatDataSets
                };

                options.DefaultDataSetConfiguration.DefaultDataProvidingMode ??= defaultOptions.DefaultDataProvidingMode;
                options.DefaultDataSetConfiguration.RenderingModeForRows ??= defaultOptions.RenderingModeForRows;
                options.DefaultDataSetConfiguration.ScrollingMode ??= defaultOptions.ScrollingMode;
                options.DefaultDataSetConfiguration.ScrollingPageSizeForFlatDataSets ??= defaultOptions.ScrollingPageSizeForFlatDataSets;
            });

            CorePresentationServicesBuilder.BuildPresentationServices(services, configuration); 

            // This copy is read now, before the container exists, so the plain bindings below get
            // raw configuration values without the PostConfigure defaults.
            var tempConfig = new ConfigurationManager()
                             .AddConfiguration(configuration).Build();

            var runtimeConf = new BriritorRuntimeOptions();
            tempConfig.GetSection("BriritorRuntimeConfig").Bind(runtimeConf);

            var presSvcConf = new BriritorPresentationSessionServiceOptions();
            tempConfig.GetSection("BriritorPresentationSessionServiceConfig").Bind(presSvcConf);

            var loggingStdSection = tempConfig.GetSection("Logging:LogLevel");
            var stdLogLevels = new Dictionary<string, Microsoft.Extensions.Logging.LogLevel>();
            // Maps category names to levels from "Logging:LogLevel". The dictionary is captured by
            // the logging options closure below.
            loggingStdSection.Bind(stdLogLevels);

            // This runs when the logging options are first resolved. A useNLog value in the
            // presentation config takes precedence over the runtime config's UseNLog.
            services.AddOptions<BriritorLoggingOptions>().Configure<Microsoft.Extensions.Options.IOptions<BriritorPresentationSessionServiceOptions>, Microsoft.Extensions.Options.IOptions<BriritorRuntimeOptions>>((options, presOptions, runtimeOptions) =>
            {
                options.AliasName = presOptions.Value.alias;
                options.UseNLog = presOptions.Value.useNLog ?? runtimeOptions.Value.UseNLog;
                options.ConfiguredLogLevels = stdLogLevels;
                options.InitFromRuntimeEnvironment = false;
            });

            // Debug is read from the raw binding. The internal NLog log file is named after the
            // entry assembly, sits in the base directory, records Warn and above, and is mirrored
            // to the console.
            if (runtimeConf.Debug)
            {
                var AssemblyName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name ?? "unknown";
                var internalLogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{AssemblyName}-internal-nlog.txt");
                LogManager.Setup().SetupInternalLogger(intLogBuillder => intLogBuillder.SetMinimumLogLevel(NLog.LogLevel.Warn).LogToFile(internalLogFilePath).LogToConsole(true));
            }

            // NLog is configured only when an "NLog" section exists. Otherwise the skip is
            // recorded in NLog's internal log.
            if (tempConfig.GetSection("NLog").Exists())
                LogManager.Setup().LoadConfigurationFromSection(tempConfig);
            else
                InternalLogger.Error("Neither configuration section nor alias name and alias file path provided. Skipping NLog configuration.");


            // The handler is attached each time Build runs.
            AppDomain.CurrentDomain.UnhandledException += NativeNLogLoggerHelper.LogNLogUnhandledAppDomainException;

            onUseNLogAction?.Invoke();

            services.AddSingleton<NativeNLogBasedLoggerFactory>();

            // Both logger interfaces resolve to the one NativeNLogBasedLoggerFactory instance, so
            // every logger shares one NLog setup.
            services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<NativeNLogBasedLoggerFactory>());

            services.AddSingleton<ILoggerFactory>
                (
                    svc => svc.GetRequiredService<NativeNLogBasedLoggerFactory>()
                );

            // This service's constructor takes the IBriritorLoggerFactory registered above,
            // IHttpClientFactory, and the session manager options.
            services.AddSingleton<IPresentationSessionManager, ExternalPresentationSessionManagerService>();
        }
    }
}
