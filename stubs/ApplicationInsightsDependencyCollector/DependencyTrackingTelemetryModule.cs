// Stand-in for Microsoft.ApplicationInsights.DependencyCollector's DependencyTrackingTelemetryModule
// (the package cannot be restored for .NET Framework: it needs Microsoft.ApplicationInsights.Agent.Intercept,
// which NuGet does not serve): only the members this product calls. It listens to the
// DiagnosticSource events of outgoing HTTP calls, SQL commands and the activity sources named in
// IncludeDiagnosticSourceActivities, and sends each finished call to Application Insights as
// dependency telemetry. It adds no correlation headers to outgoing requests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Microsoft.ApplicationInsights.DependencyCollector
{
    /// <summary>
    /// Builds dependency telemetry only from DiagnosticListener events, picking listeners by name
    /// and reading payload fields by reflection. Telemetry gets its timing only from
    /// Activity.Current, so an event without a current activity leaves the timestamp and duration
    /// at their defaults. A second Initialize, or one after Dispose, does nothing.
    /// </summary>
    public class DependencyTrackingTelemetryModule : ITelemetryModule, IDisposable
    {
        private const string DesktopHttpListener = "System.Net.Http.Desktop";
        private const string CoreHttpListener = "HttpHandlerDiagnosticListener";
        private const string SqlClientListener = "SqlClientDiagnosticListener";

        private readonly List<IDisposable> subscriptions = new List<IDisposable>();
        private readonly object sync = new object();
        private TelemetryClient client;
        private bool disposed;

        /// <summary>
        /// Domains to which correlation headers would not be sent. Kept for the caller; this
        /// module sends no correlation headers at all.
        /// </summary>
        public ICollection<string> ExcludeComponentCorrelationHttpHeadersOnDomains { get; } = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Names of further DiagnosticSource listeners whose activities are sent as dependencies.
        /// </summary>
        public ICollection<string> IncludeDiagnosticSourceActivities { get; } = new List<string>();

        /// <summary>
        /// Whether the SQL text of a command is sent with its dependency.
        /// </summary>
        public bool EnableSqlCommandTextInstrumentation { get; set; }

        /// <summary>
        /// Kept for the caller; this module sends no Request-Id headers.
        /// </summary>
        public bool EnableRequestIdHeaderInjectionInW3CMode { get; set; }

        /// <summary>
        /// Whether activities of the Azure SDK (listeners named Azure.*) are sent as dependencies.
        /// </summary>
        public bool EnableAzureSdkTelemetryListener { get; set; }

        public void Initialize(TelemetryConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            lock (sync)
            {
                if (client != null || disposed)
                {
                    return;
                }
                client = new TelemetryClient(configuration);
                subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(new ListenerObserver(this)));
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                foreach (var subscription in subscriptions)
                {
                    subscription.Dispose();
                }
                subscriptions.Clear();
            }
        }

        private bool IsTracked(string listenerName)
        {
            if (listenerName == DesktopHttpListener || listenerName == CoreHttpListener || listenerName == SqlClientListener)
            {
                return true;
            }
            if (EnableAzureSdkTelemetryListener && listenerName.StartsWith("Azure.", StringComparison.Ordinal))
            {
                return true;
            }
            foreach (string name in IncludeDiagnosticSourceActivities)
            {
                if (string.Equals(name, listenerName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnEvent(string listenerName, KeyValuePair<string, object> evt)
        {
            string name = evt.Key ?? string.Empty;
            bool isSqlEnd = listenerName == SqlClientListener && (name.EndsWith("WriteCommandAfter", StringComparison.Ordinal) || name.EndsWith("WriteCommandError", StringComparison.Ordinal));
            if (!isSqlEnd && !name.EndsWith(".Stop", StringComparison.Ordinal))
            {
                return;
            }

            var activity = Activity.Current;
            var telemetry = new DependencyTelemetry
            {
                Type = listenerName,
                Name = activity?.OperationName ?? name,
                Success = true,
            };
            if (activity != null)
            {
                telemetry.Timestamp = activity.StartTimeUtc;
                telemetry.Duration = activity.Duration;
            }

            object payload = evt.Value;
            if (listenerName == DesktopHttpListener || listenerName == CoreHttpListener)
            {
                FillHttp(telemetry, payload);
            }
            else if (listenerName == SqlClientListener)
            {
                FillSql(telemetry, payload, name.EndsWith("Error", StringComparison.Ordinal));
            }

            TelemetryClient current;
            lock (sync)
            {
                current = disposed ? null : client;
            }
            current?.TrackDependency(telemetry);
        }

        private static void FillHttp(DependencyTelemetry telemetry, object payload)
        {
            telemetry.Type = "Http";
            object request = Property(payload, "Request");
            var uri = Property(request, "RequestUri") as Uri ?? Property(request, "Address") as Uri;
            string method = Property(request, "Method")?.ToString();
            if (uri != null)
            {
                telemetry.Target = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
                telemetry.Data = uri.OriginalString;
                telemetry.Name = (method != null ? method + " " : string.Empty) + uri.AbsolutePath;
            }

            object response = Property(payload, "Response");
            object status = Property(response, "StatusCode");
            if (status != null)
            {
                int code = Convert.ToInt32(status);
                telemetry.ResultCode = code.ToString();
                telemetry.Success = code < 400;
            }
            else if (Property(payload, "RequestTaskStatus")?.ToString() is string taskStatus && taskStatus != "RanToCompletion")
            {
                telemetry.ResultCode = taskStatus;
                telemetry.Success = false;
            }
        }

        private void FillSql(DependencyTelemetry telemetry, object payload, bool failed)
        {
            telemetry.Type = "SQL";
            object command = Property(payload, "Command");
            object connection = Property(command, "Connection");
            string dataSource = Property(connection, "DataSource")?.ToString();
            string database = Property(connection, "Database")?.ToString();
            telemetry.Target = string.IsNullOrEmpty(database) ? dataSource : dataSource + " | " + database;
            telemetry.Name = telemetry.Target;
            if (EnableSqlCommandTextInstrumentation)
            {
                telemetry.Data = Property(command, "CommandText")?.ToString();
            }
            if (failed)
            {
                telemetry.Success = false;
                telemetry.ResultCode = (Property(payload, "Exception") as Exception)?.GetType().Name;
            }
        }

        private static object Property(object source, string name)
        {
            return source?.GetType().GetProperty(name)?.GetValue(source);
        }

        private sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            private readonly DependencyTrackingTelemetryModule owner;

            public ListenerObserver(DependencyTrackingTelemetryModule owner)
            {
                this.owner = owner;
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (!owner.IsTracked(listener.Name))
                {
                    return;
                }
                var subscription = listener.Subscribe(new EventObserver(owner, listener.Name));
                lock (owner.sync)
                {
                    if (owner.disposed)
                    {
                        subscription.Dispose();
                        return;
                    }
                    owner.subscriptions.Add(subscription);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        private sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            private readonly DependencyTrackingTelemetryModule owner;
            private readonly string listenerName;

            public EventObserver(DependencyTrackingTelemetryModule owner, string listenerName)
            {
                this.owner = owner;
                this.listenerName = listenerName;
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                try
                {
                    owner.OnEvent(listenerName, value);
                }
                catch (Exception)
                {
                    // Telemetry must never break the call it observes.
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
