#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Seq;
using NLog.Targets.Wrappers;

namespace QuanoLix.Logging.NLogBasedLogging;

public class NLogConfigurator
{
    /// <summary>
    /// Filled once in the static constructor; any LogLevelDepth missing from it throws
    /// KeyNotFoundException at lookup.
    /// </summary>
    private static Dictionary<LogLevelDepth, NLog.LogLevel> _depthToLevelsMap;

    /// Fields that are defined in the AssemblyInfo and are set dynamically
    /// according to the enclosing assembly properties
    public record ApplicationIdentification(string AppName, string AppVersionDotted, string AppVersionFlat) {}


    static NLogConfigurator()
    {
        var maps = new Dictionary<LogLevelDepth, NLog.LogLevel>();
        maps.Add(LogLevelDepth.Error, NLog.LogLevel.Error);
        maps.Add(LogLevelDepth.Warning, NLog.LogLevel.Warn);
        maps.Add(LogLevelDepth.Information, NLog.LogLevel.Info);
        maps.Add(LogLevelDepth.Debug, NLog.LogLevel.Debug);
        maps.Add(LogLevelDepth.None, NLog.LogLevel.Off);
        _depthToLevelsMap = maps;
    }

    public static ApplicationIdentification SetApplicationIdentification(string aliasName)
    {
        var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        var verInfo = entryAssembly.GetName().Version;
        var custom = entryAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
        string appVersionFlat;
        string appVersionDotted;
        if (custom != null)
        {
            // the "File Version" dotted schema comes with 4 tokens; strip the last one
            appVersionDotted = custom.Version;
            appVersionFlat = string.Join('_', appVersionDotted.Split('.').Take(3));
        }
        else
        {
            // Falls back to the assembly version without its revision part, e.g. 5.2.1 gives
            // "5.2.1" and "5_2_1".
            appVersionDotted = string.Join('.', verInfo.Major, verInfo.Minor, verInfo.Build);
            appVersionFlat = string.Join('_', verInfo.Major, verInfo.Minor, verInfo.Build);
        }

        var appName = Process.GetCurrentProcess().ProcessName;

        // Layouts read these global context keys by name, so renaming one here breaks them.
        GlobalDiagnosticsContext.Set("appVersion", appVersionDotted);
        GlobalDiagnosticsContext.Set("appVersionFlat", appVersionFlat);
        GlobalDiagnosticsContext.Set("aliasName", aliasName);
        GlobalDiagnosticsContext.Set("appName", appName);
        return new ApplicationIdentification(appName, appVersionDotted, appVersionFlat);
    }

    public static void ConfigureFromAlias(LogConfig config, string aliasName, string filePath, ApplicationIdentification appIdent)
    {
        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        if (string.IsNullOrEmpty(aliasName))
        {
            throw new ArgumentNullException(nameof(aliasName));
        }

        if (!config.Active)
        {
            return;
        }

        var isEventLogConfigured = false;
        var isFileLogConfigured = false;
        var isSeqLogConfigured = false;
        var fileLogLevel = NLog.LogLevel.Off;
        var eventsLogLevel = NLog.LogLevel.Off;
        var seqLogLevel = NLog.LogLevel.Off;
        IList<LogSubjects> fileLogSubjects = new List<LogSubjects>();
        IList<LogSubjects> eventLogSubjects = new List<LogSubjects>();
        IList<LogSubjects> seqLogSubjects = new List<LogSubjects>();


        // Each target's minimum level is the lowest (most verbose) level among its items, and it
        // applies to every subject routed to that target.
        config.Items.ForEach(item =>
        {
            if (item.Level != LogLevelDepth.None)
            {
                var thisItemsLevel = _depthToLevelsMap[item.Level];
                if (item.Event)
                {
                    isEventLogConfigured = true;
                    eventLogSubjects.Add(item.Subject);
                    // so, the top level of all the "true" event logging items will be the minimum level
                    if (thisItemsLevel < eventsLogLevel) eventsLogLevel = thisItemsLevel;
                }

                if (item.File)
                {
                    isFileLogConfigured = true;
                    fileLogSubjects.Add(item.Subject);
                    // so, the top level of all the "true" file logging items will be the minimum level
                    if (thisItemsLevel < fileLogLevel) fileLogLevel = thisItemsLevel;
                }

                if (item.External)
                {
                    isSeqLogConfigured = true;
                    seqLogSubjects.Add(item.Subject);
                    if (thisItemsLevel < seqLogLevel) seqLogLevel = thisItemsLevel;
                }
            }
        });

        // A target is dropped with an internal log error instead of an exception, so the other
        // targets can still be configured.
        if (isFileLogConfigured && string.IsNullOrEmpty(filePath))
        {
            InternalLogger.Error(
                "File logging is requested in the alias configuration, but the path for the logging directory is empty.");
            isFileLogConfigured = false;
        }

        if (isSeqLogConfigured && string.IsNullOrEmpty(config.SeqServerUrl))
        {
            InternalLogger.Error(
                "External logging is requested in the alias configuration, but the URL of the external server is empty.");
            isSeqLogConfigured = false;
        }

        // Without any target the existing NLog configuration is kept rather than being replaced by
        // an empty one.
        if (!isFileLogConfigured && !isEventLogConfigured && !isSeqLogConfigured)
        {
            return;
        }

        // Step 1. Create configuration object 
        var nLogConfiguration = new LoggingConfiguration();

        // Step 2. Create targets and add them to the configuration 
        // layout: shortLoggerName | upper level BIG / lower level small | date | property scope identifier (if available) | loggerClass, calleeInfo | message | ex
        var commonLayout = string.Concat("${logger:shortName=true}|",
            "${when:when=level == LogLevel.Fatal:Inner=${uppercase:${level}}:else=${level}}|",
            "${date:format=MM/dd/yy HH\\:mm\\:ss.fffffff zzz}|",
            $"${{scope-property:{NLogLoggerHelper.LoggerAlfaTraceIdPropName}}}|",
            $"${{event-properties:item={NLogLoggerHelper.LoggerClassNamePropName}}}|",
            $"${{when:when=level <= LogLevel.Debug:Inner=${{callsite:className=true:fileName=true:includeSourcePath=true:methodName=true}}|}}",
            $"${{message}}${{onexception:${{newline}}${{exception:format=tostring}}}}${{newline}}"
        );
        appIdent.Deconstruct(out var appName, out var appVersionDotted, out var appVersionFlat);
        GlobalDiagnosticsContext.Set("runningEnvironment", config.RunningEnvironment);

        // Step 2a. For every configured file (log4net term) / target (NLog term) - to my best understanding at this point
        // it doesn't make sense to have more than one file appender, unless it's a rolling appender)
        // create a file appender
        if (isFileLogConfigured)
        {
            var fileName = $"Briritor_{appName}_{appVersionFlat}_{aliasName}";
            var archiveEvery = FileArchivePeriod.None;
            var archivePolicy = ArchiveNumberingMode.Sequence;
            // Limits are in hours: e.g. 6 gives hourly, 24 daily, 744 (31 days) monthly, above
            // that yearly.
            if (config.LogMaxTime > 0)
            {
                archiveEvery = config.LogMaxTime switch
                {
                    < 12 => FileArchivePeriod.Hour,
                    <= 24 => FileArchivePeriod.Day,
                    <= 744 => FileArchivePeriod.Month,
                    _ => FileArchivePeriod.Year
                };

                archivePolicy = ArchiveNumberingMode.Date;
            }

            var fileTarget = new FileTarget("briritorFile")
            {
                Layout = commonLayout,
                FileName = Path.Combine(filePath, $"{fileName}.log"),
                ArchiveAboveSize = config.LogMaxSize << 20, //'<< 20' = 'x(1024x1024)' - log file rolling 
                ArchiveFileName = Path.Combine(filePath, $"{fileName}{{#}}.archive.log"), // prepare the name of the archive file
                ArchiveNumbering = archivePolicy,
                ArchiveEvery = archiveEvery,
                ArchiveDateFormat = "yyyyMMddHHmm"
            };

            nLogConfiguration.AddTarget(fileTarget);

            // now add subject-base configurations ('rules' in NLog terms - "rules map between inputs and available targets")
            foreach (var subj in fileLogSubjects)
            {
                // Max level Off means no upper bound, so everything from fileLogLevel upward is
                // written.
                nLogConfiguration.AddRule(fileLogLevel,
                    NLog.LogLevel.Off,
                    fileTarget,
                    NLogLoggerHelper.MakeLoggerName(subj));
            }
        }


        // Step 2b. external log
        if (isSeqLogConfigured)
        {
            var seqTarget = new SeqTarget
            {
                // where the messages will be relayed to and logged
                ApiKey = config.SeqApiKey,
                ServerUrl = config.SeqServerUrl,
                Name = "briritorInnerSeq"
            };

            // This is silly, but the property name cannot have a dot in it
            // and since the appender itself flattens the nested elements
            // as the structure go through the indexing, opting to build up the structure here
            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "machine", 
                Value = "${machinename}"
            });
            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "source", 
                Value = "${logger}"
            });
            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "environment", 
                Value = "${gdc:item=runningEnvironment}"
            });
            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "version",
                Value = "${gdc:item=appVersion}"
            });

            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "mmVersion",
                Value = "${gdc:item=mmVersion}"
            });

            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "alias",
                Value = "${gdc:item=aliasName}"
            });

            seqTarget.Properties.Add(new SeqPropertyItem
            {
                Name = "message",
                Value = "${message}${onexception:${newline}${exception:format=tostring}}${newline}"
            });

            // There are two controls over how the logging will buffer its messages and send them elsewhere, 
            // external target: by countSize and then by time.
            var asyncWrapper = new AsyncTargetWrapper
            {
                BatchSize = 100,
                TimeToSleepBetweenBatches = 2000, // for every 100 messages, sleep for... 2 seconds
                OverflowAction = AsyncTargetWrapperOverflowAction.Block,
                WrappedTarget = seqTarget,
                Name = "briritorSeq"
            };
            nLogConfiguration.AddTarget(asyncWrapper);

            foreach (var subj in seqLogSubjects)
            {
                nLogConfiguration.AddRule(seqLogLevel,
                    NLog.LogLevel.Off,
                    asyncWrapper,
                    NLogLoggerHelper.MakeLoggerName(subj));
            }
        }

        // Step 2c. events log
        if (isEventLogConfigured)
        {
            // Maps levels to the event log entry types 1, 2 and 4; Debug and Fatal also fall back
            // to 4.
            var entryTypeString =
                "${when:when=level == LogLevel.Warn:Inner=2:else=${when:when=level == LogLevel.Error:Inner=1:else=4}}"; // "1:Error; 2:Warning; 4:Information"

            var eventIdInt = config.LogEventId;
            // Event id is LogEventId plus an offset by level: e.g. 1000 gives 1002 Error, 1004
            // Warn, 1008 Info and 1016 for anything else.
            var eventIdString = FormattableString.Invariant(
                $"${{when:when=level == LogLevel.Warn:Inner={eventIdInt + 4}:else=${{when:when=level == LogLevel.Error:Inner={eventIdInt + 2}:else=${{when:when=level == LogLevel.Info:Inner={eventIdInt + 8}:else={eventIdInt + 16}}}}}}}");

            var evLogTarget = new EventLogTarget
            {
                Name = "briritorEventLog",
                Source = "Briritor",
                EntryType = entryTypeString,
                Category = "0", // we don't use it (now)
                EventId = eventIdString
            };
            nLogConfiguration.AddTarget(evLogTarget);

            // make a rule for the listed subjects
            foreach (var subj in eventLogSubjects)
            {
                nLogConfiguration.AddRule(eventsLogLevel,
                    NLog.LogLevel.Off,
                    evLogTarget,
                    NLogLoggerHelper.MakeLoggerName(subj));
            }
        }

        // Step 3. Set the global configuration - all future loggers logging with this configured targets will reflect the setup.
        LogManager.Configuration = nLogConfiguration;

        // The startup line goes through the System subject, so it appears only where System is
        // routed at Info or lower.
        LogManager.GetLogger(NLogLoggerHelper.MakeLoggerName(LogSubjects.System))
            .WithProperty(NLogLoggerHelper.LoggerClassNamePropName, typeof(NLogConfigurator).FullName)
            .Info("Running Briritor Version " + appVersionDotted);
    }
}
