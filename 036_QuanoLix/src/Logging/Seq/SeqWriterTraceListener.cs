/*
 * Adapts System.Diagnostics tracing to Seq. Each Write, WriteLine or TraceEvent call becomes a
 * RawEvent carrying machine, source, environment, version, alias, meta-model version and message
 * properties, and the event is handed to a SeqMessageCache for batched delivery. The cache is
 * created only when both the server URL and the API key are non-blank and its construction does
 * not throw; otherwise every write returns immediately. Disposing the listener disposes the cache,
 * which flushes pending events.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using QuanoLix.Utilities;

namespace QuanoLix.Logging.Seq;

public class SeqWriterTraceListener : TraceListener
{
    private static readonly string MachineName = Environment.MachineName;
    private readonly SeqMessageCache messageCache;
    private readonly string _version;
    private readonly string _alias;
    private string _mmVersion;
    private readonly string _environment;
    private readonly bool _canTrace;

    public string MetaModelVersion
    {
        get => _mmVersion;
        // Blank values are ignored, so once a version is set it cannot be cleared back to empty.
        set
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                _mmVersion = value;
            }
        }
    }

    public SeqWriterTraceListener(string serverUrl, string apiKey, string environment, string aliasName) : this(serverUrl, apiKey, environment, aliasName, "")
    {
    }

    public SeqWriterTraceListener(string serverUrl, string apiKey, string environment, string aliasName, string mmVersion)
    {
        var entryAssembly = Assembly.GetExecutingAssembly();
        _version = entryAssembly.GetProductVersion();
        // A blank environment is stored as "Undefined" so the environment property always carries
        // a value.
        _environment = string.IsNullOrWhiteSpace(environment) ? "Undefined" : environment;
        _alias = aliasName;
        _mmVersion = !string.IsNullOrWhiteSpace(mmVersion) ? mmVersion : "";

        // When either setting is blank, messageCache stays null and _canTrace stays false. The
        // write path relies on this flag to avoid touching the cache.
        if (!string.IsNullOrWhiteSpace(apiKey) && !string.IsNullOrWhiteSpace(serverUrl))
        {
            try
            {
                messageCache = new SeqMessageCache(serverUrl, apiKey);
                _canTrace = true;
            }
            catch
            {
                _canTrace = false;
            }
        }
    }

    /// <summary>
    /// Write and WriteLine behave identically: source "System", level Information, and WriteLine
    /// adds no line break of its own.
    /// </summary>
    public override void Write(string message)
    {
        WriteMessage(message, "System", _environment, TraceEventType.Information);
    }

    public override void WriteLine(string message)
    {
        WriteMessage(message, "System", _environment, TraceEventType.Information);
    }

    public override void Write(string message, string category)
    {
        WriteMessage(message, category, _environment, TraceEventType.Information);
    }

    private void WriteMessage(string message, string source, string environment, TraceEventType level)
    {
        // If the level name cannot be obtained, the event is still sent, with the level
        // "Undefined".
        var logLevel = "Undefined";
        try
        {
            logLevel = level.GetEnumName();
        }
        catch
        {
            // ignored
        }

        WriteMessage(message, source, environment, logLevel);
    }

    private void WriteMessage(string message, string source, string environment, string level)
    {
        if (!_canTrace)
        {
            return;
        }

        // Any failure while building or caching the event is swallowed, so tracing never throws
        // into the caller.
        try
        {
            var rawEvent = new RawEvent
            {
                Level = level,
                Timestamp = DateTimeOffset.UtcNow,
                MessageTemplate = "{machine}, {source}, {environment}, {version}, {alias}, {mmVersion}, {message}"
            };
            rawEvent.Properties.Add("machine", MachineName);
            rawEvent.Properties.Add("source", source);
            rawEvent.Properties.Add("environment", environment);
            rawEvent.Properties.Add("version", _version);
            rawEvent.Properties.Add("mmVersion", _mmVersion);
            rawEvent.Properties.Add("alias", _alias);
            rawEvent.Properties.Add("message", FormatSeqMessage(message));

            messageCache.AddToCache(rawEvent);
        }
        catch
        {
            // ignored - cannot trace now!
        }
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        // Unlike Write, this overload passes through the caller's source and event type; the id
        // and eventCache arguments are not used.
        WriteMessage(message, source, _environment, eventType);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The null-conditional covers listeners whose cache was never created because settings
            // were blank or construction failed.
            messageCache?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Strips carriage returns, splits on line feeds and re-joins each line with AppendLine, so the
    /// result uses Environment.NewLine and always ends with one. For example, "a\r\nb" becomes "a",
    /// newline, "b", newline. A null message yields an empty string.
    /// </summary>
    private static string FormatSeqMessage(string message)
    {
        var stringBuilder = new StringBuilder();
        var trimLineBreakage = new[] { '\n' };

        if (message != null)
        {
            foreach (var line in message.Replace("\r", "").Split(trimLineBreakage))
            {
                stringBuilder.AppendLine($"{line}");
            }
        }

        return stringBuilder.ToString();
    }
}
