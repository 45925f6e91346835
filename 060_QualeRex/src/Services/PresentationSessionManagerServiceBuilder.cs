/*
 * Registers the presentation session manager and the logging it depends on in a dependency
 * injection container. Build first registers runtime options with a post-configure step that fills
 * missing values, then hands presentation service registration to PresentationServicesBuilder. It
 * then binds runtime, presentation service and log-level settings immediately from a local
 * configuration root, so the logging back end can be chosen during registration rather than when
 * services are resolved. Depending on the useNLog flag it either configures NLog or the LogHelper
 * back end and registers the matching logger factory. Last, it registers
 * PresentationSessionManagerService as the singleton IPresentationSessionManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using QuanoLix.Cryptography;
using QuanoLix.Logging.NLogBasedLogging;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using MibeNor.Model.Configuration.DataSetConfiguration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using NLog.Extensions.Logging;

#nullable disable

namespace QualeRex.Services
{
    public class PresentationSessionManagerServiceBuilder : IPresentationSessionManagerBuilder
    {
        public void Build(IServiceCollection services, IConfiguration configuration, Action onUseNLogAction)
        {
            // PostConfigure runs after every Configure step for these options, so the defaults
            // below only fill gaps left by the "BriritorRuntimeConfig" section.
            services.Configure<BriritorRuntimeOptions>(
                    configuration.GetSection("BriritorRuntimeConfig"))
                .PostConfigure<BriritorRuntimeOptions>(options =>
                {
                    // An absent runtime mode becomes WindowsService, so the else branch below is
                    // the path taken whenever no mode is configured.
                    options.ApplicationRuntimeMode ??= RuntimeMode.WindowsService;
                    if (!options.UserEventsMonitoringPollInterval.HasValue)
                        options.UserEventsMonitoringPollInterval = BriritorRuntimeOptions.DefaultEventsMonitoringPollInterval;
                    if (options.ApplicationRuntimeMode == RuntimeMode.WebService)
                    {
                        // In web service mode one generated ID fills whichever segment names are
                        // empty, so both can end up with the same value.
                        string runtimeID = Base36Utility.CreateBase36Guid();
                        if (string.IsNullOrEmpty(options.LongTermStorageSegmentName))
                            options.LongTermStorageSegmentName = runtimeID;
                        if (string.IsNullOrEmpty(options.ShortTermStorageSegmentName))
                            options.ShortTermStorageSegmentName = runtimeID;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(options.LongTermStorageSegmentName))
                        {
                            // Falls back to the executing assembly when there is no entry
                            // assembly, as can happen under some hosts.
                            Assembly callingAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                            string version = callingAssembly.GetProductVersion();
                            DateTime buildDate = AssemblyHelper.GetBuildDate(callingAssembly);
                            if (buildDate != DateTime.MinValue)
                                version += buildDate.ToString(".yyyyddMMTHHmmss");
                            options.LongTermStorageSegmentName = version;
                        }

                        if (string.IsNullOrEmpty(options.ShortTermStorageSegmentName))
                            options.ShortTermStorageSegmentName = Base36Utility.CreateBase36Guid();
                    }

                    // A missing section is built from the defaults, and then each nullable field
                    // is checked on its own, so a partly configured section keeps the values it
                    // sets and takes defaults only for the rest.
                    DataSetVisualizationConfigurationOptions defaultDataSetVisualizationConfigurationOptions = DataSetVisualizationConfigurationOptions.Default;

                    if (options.DefaultDataSetConfiguration == null)
                    {
                        options.DefaultDataSetConfiguration = new DataSetVisualizationConfigurationOptions
                        {
                            DefaultDataProvidingMode = defaultDataSetVisualizationConfigurationOptions.DefaultDataProvidingMode,
                            RenderingModeForRows = defaultDataSetVisualizationConfigurationOptions.RenderingModeForRows,
                            ScrollingMode = defaultDataSetVisualizationConfigurationOptions.ScrollingMode,
                            ScrollingPageSizeForFlatDataSets = defaultDataSetVisualizationConfigurationOptions.ScrollingPageSizeForFlatDataSets,
                        };
                    }
                    if (!options.DefaultDataSetConfiguration.DefaultDataProvidingMode.HasValue)
                        options.DefaultDataSetConfiguration.DefaultDataProvidingMode = defaultDataSetVisualizationConfigurationOptions.DefaultDataProvidingMode;
                    if (!options.DefaultDataSetConfiguration.RenderingModeForRows.HasValue)
                        options.DefaultDataSetConfiguration.RenderingModeForRows = defaultDataSetVisualizationConfigurationOptions.RenderingModeForRows;
                    if (!options.DefaultDataSetConfiguration.ScrollingMode.HasValue)
                        options.DefaultDataSetConfiguration.ScrollingMode = defaultDataSetVisualizationConfigurationOptions.ScrollingMode;
                    if (!options.DefaultDataSetConfiguration.ScrollingPageSizeForFlatDataSets.HasValue)
                        options.DefaultDataSetConfiguration.ScrollingPageSizeForFlatDataSets = defaultDataSetVisualizationConfigurationOptions.ScrollingPageSizeForFlatDataSets;
                });

            PresentationServicesBuilder.BuildPresentationServices(services, configuration);

            // Copies the incoming configuration into a root that can be bound right away, before
            // any service provider exists.
            IConfigurationRoot localConfigRoot = new ConfigurationManager().AddConfiguration(configuration).Build();

            BriritorRuntimeOptions runtimeOptions = new BriritorRuntimeOptions();
            localConfigRoot.GetSection("BriritorRuntimeConfig").Bind(runtimeOptions);

            BriritorPresentationSessionServiceOptions loggingOptions = new BriritorPresentationSessionServiceOptions();
            localConfigRoot.GetSection("BriritorPresentationSessionServiceConfig").Bind(loggingOptions);

            IConfigurationSection logLevelConfigSection = localConfigRoot.GetSection("Logging:LogLevel");
            // Filled as category to level, for example a "Default" key with the value Information.
            Dictionary<string, Microsoft.Extensions.Logging.LogLevel> stdLogLevels = [];
            logLevelConfigSection.Bind(stdLogLevels);

            services.AddOptions<BriritorLoggingOptions>()
                .Configure<IOptions<BriritorPresentationSessionServiceOptions>, IOptions<BriritorRuntimeOptions>>((options, presOptions, runtimeOptions) =>
                {
                    options.AliasName = presOptions.Value.alias;
                    options.UseNLog = presOptions.Value.useNLog ?? runtimeOptions.Value.UseNLog;
                    options.ConfiguredLogLevels = stdLogLevels;
                    options.InitFromRuntimeEnvironment = false;
                });

            // Applies the same precedence eagerly, so the back end chosen here agrees with the
            // UseNLog flag the options above will report.
            bool useNlog = loggingOptions.useNLog ?? runtimeOptions.UseNLog;
            if (useNlog)
            {
                if (runtimeOptions.Debug)
                {
                    string processName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name ?? "unknown";
                    string internalLogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{processName}-internal-nlog.txt");
                    // Under Debug, NLog's own internal log records warnings and above to a file
                    // named after the entry assembly in the base directory, and also to the
                    // console.
                    LogManager.Setup().SetupInternalLogger(intLogBuillder =>
                        intLogBuillder.SetMinimumLogLevel(NLog.LogLevel.Warn).LogToFile(internalLogFilePath).LogToConsole(true));
                }

                // An "NLog" configuration section takes precedence over the alias and file pair.
                if (localConfigRoot.GetSection("NLog").Exists())
                {
                    LogManager.Setup().LoadConfigurationFromSection(localConfigRoot, "NLog");
                    LogConfigurationBuilder.BuildLogHelperConfiguredExternally(loggingOptions.alias);
                }
                else
                {
                    if (string.IsNullOrEmpty(loggingOptions.alias) || string.IsNullOrEmpty(loggingOptions.msfile))
                        NLog.Common.InternalLogger.Error("Neither configuration section nor alias name and alias file path provided. Skipping NLog configuration.");
                    else
                        LogConfigurationBuilder.BuildNlogConfig(loggingOptions.msfile, loggingOptions.alias);
                }

                // Attached only on the NLog path, so unhandled AppDomain exceptions go to NLog
                // only when it is the chosen back end.
                AppDomain.CurrentDomain.UnhandledException += NLogLoggerHelper.LogNLogUnhandledAppDomainException;

                // Invoked after NLog is configured, and never on the LogHelper path.
                onUseNLogAction?.Invoke();

                services.AddSingleton<NLogBasedLoggerFactory>();
                // Both interfaces forward to the single NLogBasedLoggerFactory instance rather
                // than each getting its own.
                services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<NLogBasedLoggerFactory>());
                services.AddSingleton<ILoggerFactory>(svc => svc.GetRequiredService<NLogBasedLoggerFactory>());
            }
            else
            {
                // This path takes msfile and alias as given, with none of the emptiness checks
                // used on the NLog path.
                LogConfigurationBuilder.BuildLogHelperLogConfig(loggingOptions.msfile, loggingOptions.alias);

                services.AddSingleton<LogHelperLoggerFactoryImpl>();
                services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());
                services.AddSingleton<ILoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());
            }

            // As a singleton, the service's trace flag, URL and timeout are captured once for the
            // container's lifetime.
            services.AddSingleton<IPresentationSessionManager, PresentationSessionManagerService>();
        }
    }
}
