/*
 * Registers the services behind the integrated presentation session manager. It binds
 * BriritorRuntimeOptions from the "BriritorRuntimeConfig" section, with a post-configure step that
 * fills unset values, and adds the presentation services. It then picks NLog-based or
 * LogHelper-based logging and registers the matching logger factory. Last, it registers
 * IntegratedPresentationSessionManager as a singleton. The logging choice is made now, from option
 * copies bound straight from configuration, so the defaults applied in the post-configure step
 * never affect it.
 */
using System;
using System.Runtime.Versioning;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using NLog.Common;
using NLog.Extensions.Logging;

namespace QualeRex.Integrated
{
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using QuanoLix.Cryptography;
    using QuanoLix.Logging;
    using QuanoLix.Logging.NLogBasedLogging;
    using QuanoLix.Utilities;
    using AlfaCore;
    using PrideRen.Infrastructure;
    using MibeNor;
    using MibeNor.Factories;
    using MibeNor.Model.Configuration;
    using MibeNor.Model.Configuration.DataSetConfiguration;
    using LogLevel = Microsoft.Extensions.Logging.LogLevel;

    /// <summary>
    /// Holds no state. Build changes the given service collection and also global state: the NLog
    /// LogManager setup and the AppDomain UnhandledException event.
    /// </summary>
    public class IntegratedPresentationSessionManagerBuilder : IPresentationSessionManagerBuilder
    {
        /// <inheritdoc />
        public void Build(IServiceCollection services, IConfiguration configuration, Action onUseNLogAction)
        {
            // PostConfigure runs after every Configure callback, when the options are first
            // resolved, so the defaults below only fill what configuration left unset.
            services.Configure<BriritorRuntimeOptions>(configuration.GetSection("BriritorRuntimeConfig")).PostConfigure<BriritorRuntimeOptions>(options =>
            {
                options.ApplicationRuntimeMode ??= RuntimeMode.Integrated;
                options.UserEventsMonitoringPollInterval ??= BriritorRuntimeOptions.DefaultEventsMonitoringPollInterval;

                // In Development mode, one generated name is shared, so both segments get the same
                // value when neither is configured.
                if (options.ApplicationRuntimeMode == RuntimeMode.Development)
                {
                    string uniqueStorageName = Base36Utility.CreateBase36Guid();

                    if (string.IsNullOrEmpty(options.LongTermStorageSegmentName))
                    {
                        options.LongTermStorageSegmentName = uniqueStorageName;
                    }

                    if (string.IsNullOrEmpty(options.ShortTermStorageSegmentName))
                    {
                        options.ShortTermStorageSegmentName = uniqueStorageName;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(options.LongTermStorageSegmentName))
                    {
                        // GetEntryAssembly can return null, for example when the process is
                        // started from unmanaged code, so the executing assembly is used as a
                        // fallback.
                        Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                        string longTermStorageName = entryAssembly.GetProductVersion();
                        DateTime buildDate = entryAssembly.GetBuildDate();
                        // MinValue means no build date was found, and the name is then the product
                        // version alone. Otherwise a suffix is appended in the form year, day,
                        // month, "T", then hours, minutes and seconds.
                        if (buildDate != DateTime.MinValue)
                        {
                            longTermStorageName += buildDate.ToString(".yyyyddMMTHHmmss");
                        }

                        options.LongTermStorageSegmentName = longTermStorageName;
                    }

                    if (string.IsNullOrEmpty(options.ShortTermStorageSegmentName))
                    {
                        // Outside Development, the short-term segment gets its own freshly
                        // generated name, unlike the long-term one, which comes from assembly
                        // data.
                        options.ShortTermStorageSegmentName = Base36Utility.CreateBase36Guid();
                    }
                }

                // If the whole dataset section is missing, all five default values are copied. If
                // it is only partly present, the checks below fill each of the four nullable
                // values that is still unset.
                DataSetVisualizationConfigurationOptions defaultDataSetOptions = DataSetVisualizationConfigurationOptions.Default;
                options.DefaultDataSetConfiguration ??= new DataSetVisualizationConfigurationOptions
                {
                    DefaultDataProvidingMode = defaultDataSetOptions.DefaultDataProvidingMode,
                    RenderingModeForRows = defaultDataSetOptions.RenderingModeForRows,
                    ScrollingMode = defaultDataSetOptions.ScrollingMode,
                    ScrollingPageSizeForFlatDataSets = defaultDataSetOptions.ScrollingPageSizeForFlatDataSets,
                    DisableParallelProcessingRows = defaultDataSetOptions.DisableParallelProcessingRows
                };

                if (!options.DefaultDataSetConfiguration.DefaultDataProvidingMode.HasValue)
                {
                    options.DefaultDataSetConfiguration.DefaultDataProvidingMode = defaultDataSetOptions.DefaultDataProvidingMode;
                }

                if (!options.DefaultDataSetConfiguration.RenderingModeForRows.HasValue)
                {
                    options.DefaultDataSetConfiguration.RenderingModeForRows = defaultDataSetOptions.RenderingModeForRows;
                }

                if (!options.DefaultDataSetConfiguration.ScrollingMode.HasValue)
                {
                    options.DefaultDataSetConfiguration.ScrollingMode = defaultDataSetOptions.ScrollingMode;
                }

                if (!options.DefaultDataSetConfiguration.ScrollingPageSizeForFlatDataSets.HasValue)
                {
                    options.DefaultDataSetConfiguration.ScrollingPageSizeForFlatDataSets = defaultDataSetOptions.ScrollingPageSizeForFlatDataSets;
                }

                // Also fills the experimental-features block when it is absent.
                options.ExperimentalFeatures ??= BriritorRuntimeOptionsExperimentalFeatures.Default;
            });
            // Runs after the options registration above, so the presentation services can resolve
            // BriritorRuntimeOptions together with their post-configured defaults.
            PresentationServicesBuilder.BuildPresentationServices(services, configuration);

            // A separate configuration root lets sections be bound right away, before any service
            // provider exists.
            IConfigurationRoot configurationRoot = new ConfigurationManager().AddConfiguration(configuration).Build();

            var presOptions = new BriritorRuntimeOptions();
            configurationRoot.GetSection("BriritorRuntimeConfig").Bind(presOptions);

            var briritorPresentationSessionServiceOptions = new BriritorPresentationSessionServiceOptions();
            configurationRoot.GetSection("BriritorPresentationSessionServiceConfig").Bind(briritorPresentationSessionServiceOptions);

            // Binds the "Logging:LogLevel" section into a map from category name to LogLevel. The
            // options callback below captures this map.
            IConfigurationSection logLevelConfiguration = configurationRoot.GetSection(@"Logging:LogLevel");
            var stdLogLevels = new Dictionary<string, LogLevel>();
            logLevelConfiguration.Bind(stdLogLevels);

            // The two IOptions dependencies are resolved from the container only when
            // BriritorLoggingOptions is first requested. A useNLog set on the session-service
            // options overrides UseNLog from the runtime options.
            services.AddOptions<BriritorLoggingOptions>().Configure<IOptions<BriritorPresentationSessionServiceOptions>, IOptions<BriritorRuntimeOptions>>((options, presOptions, runtimeOptions) =>
            {
                options.AliasName = presOptions.Value.alias;
                options.UseNLog = presOptions.Value.useNLog ?? runtimeOptions.Value.UseNLog;
                options.ConfiguredLogLevels = stdLogLevels;
                options.InitFromRuntimeEnvironment = false;
            });

            // Applies the same precedence as the options callback above, but uses the values bound
            // at build time.
            if (briritorPresentationSessionServiceOptions.useNLog ?? presOptions.UseNLog)
            {
                if (presOptions.Debug)
                {
                    // For example, an entry assembly named "App" gives "App-internal-nlog.txt" in
                    // the application base directory. NLog's internal logger then writes warnings
                    // and above to that file and to the console.
                    string applicationName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name ?? @"unknown";
                    string internalLogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{applicationName}-internal-nlog.txt");
                    LogManager.Setup().SetupInternalLogger(intLogBuillder => intLogBuillder.SetMinimumLogLevel(NLog.LogLevel.Warn).LogToFile(internalLogFilePath).LogToConsole(true));
                }

                // An "NLog" configuration section wins when present. Without it, both alias and
                // msfile must be non-empty for a configuration to be built.
                if (configurationRoot.GetSection("NLog").Exists())
                {
                    LogManager.Setup().LoadConfigurationFromSection(configurationRoot, "NLog");
                    LogConfigurationBuilder.BuildLogHelperConfiguredExternally(briritorPresentationSessionServiceOptions.alias);
                }
                else
                {
                    if (string.IsNullOrEmpty(briritorPresentationSessionServiceOptions.alias) || string.IsNullOrEmpty(briritorPresentationSessionServiceOptions.msfile))
                    {
                        // In this case no NLog configuration is loaded, yet the NLog factories
                        // below are still registered.
                        InternalLogger.Error(@"Neither configuration section nor alias name and alias file path provided. Skipping NLog configuration.");
                    }
                    else
                    {
                        LogConfigurationBuilder.BuildNlogConfig(briritorPresentationSessionServiceOptions.msfile, briritorPresentationSessionServiceOptions.alias);
                    }
                }

                // Build adds this handler on every call, so calling Build twice subscribes the
                // handler twice.
                AppDomain.CurrentDomain.UnhandledException += NLogLoggerHelper.LogNLogUnhandledAppDomainException;
                // Invoked only on the NLog path, after the NLog configuration step.
                onUseNLogAction?.Invoke();

                // A single NLogBasedLoggerFactory instance backs both interfaces, because each
                // interface registration forwards to the concrete singleton.
                services.AddSingleton<NLogBasedLoggerFactory>();
                services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<NLogBasedLoggerFactory>());
                services.AddSingleton<ILoggerFactory>(svc => svc.GetRequiredService<NLogBasedLoggerFactory>());
            }
            else
            {
                // Build LogHelper's configuration
                LogConfigurationBuilder.BuildLogHelperLogConfig(briritorPresentationSessionServiceOptions.msfile, briritorPresentationSessionServiceOptions.alias);

                // Uses the same forwarding pattern, so IBriritorLoggerFactory and ILoggerFactory
                // resolve to one LogHelperLoggerFactoryImpl instance.
                services.AddSingleton<LogHelperLoggerFactoryImpl>();
                services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());
                services.AddSingleton<ILoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());
            }

            // At last, register our implementation of IPresentationSessionManager in Singleton mode
            services.AddSingleton<IPresentationSessionManager, IntegratedPresentationSessionManager>();
        }
    }
}
