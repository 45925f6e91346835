// Stand-in for NLog.WindowsEventLog (the package that carries NLog's EventLogTarget on .NET Core and
// .NET 5+; no registry serves it here). On net48 NLog itself holds the target, so this project builds
// for net10.0 only. It writes each event to the Windows event log through System.Diagnostics.EventLog;
// where no event log exists (not Windows) the write fails and NLog reports it like any target error.
using System.Diagnostics;
using NLog.Layouts;

namespace NLog.Targets
{
    /// <summary>Writes log events to a Windows event log (the members the core sets).</summary>
    [Target("EventLog")]
    public class EventLogTarget : TargetWithLayout
    {
        /// <summary>Event source name; created in the log on first use when it is missing.</summary>
        public Layout Source { get; set; }

        /// <summary>Entry type as its number or name (1/Error, 2/Warning, 4/Information ...).</summary>
        public Layout EntryType { get; set; }

        public Layout Category { get; set; }

        public Layout EventId { get; set; }

        /// <summary>Name of the log, "Application" unless set.</summary>
        public string Log { get; set; } = "Application";

        /// <summary>Machine whose log is written, "." for this one.</summary>
        public string MachineName { get; set; } = ".";

        protected override void Write(LogEventInfo logEvent)
        {
            string source = RenderLogEvent(Source, logEvent);
            if (!EventLog.SourceExists(source, MachineName))
                EventLog.CreateEventSource(new EventSourceCreationData(source, Log) { MachineName = MachineName });

            using var eventLog = new EventLog(Log, MachineName, source);
            eventLog.WriteEntry(RenderLogEvent(Layout, logEvent), ParseEntryType(RenderLogEvent(EntryType, logEvent), logEvent.Level),
                ParseNumber(RenderLogEvent(EventId, logEvent)), (short)ParseNumber(RenderLogEvent(Category, logEvent)));
        }

        private static EventLogEntryType ParseEntryType(string text, LogLevel level)
        {
            if (System.Enum.TryParse(text, true, out EventLogEntryType entryType))
                return entryType;
            // Without a usable entry type the level decides, as the target does by default.
            return level >= LogLevel.Error ? EventLogEntryType.Error
                : level == LogLevel.Warn ? EventLogEntryType.Warning : EventLogEntryType.Information;
        }

        private static int ParseNumber(string text)
        {
            return int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int number) ? number : 0;
        }
    }
}
