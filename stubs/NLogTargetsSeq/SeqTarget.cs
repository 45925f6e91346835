// Stand-in for NLog.Targets.Seq's SeqTarget (not served by NuGet): only the members this product
// calls. It posts the events to the Seq server's raw events endpoint in Seq's compact JSON format.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog.Common;

namespace NLog.Targets.Seq
{
    /// <summary>
    /// An NLog target that sends log events to a Seq server.
    /// </summary>
    [Target("Seq")]
    public class SeqTarget : Target
    {
        private const string ClefContentType = "application/vnd.serilog.clef";

        private HttpClient httpClient;

        /// <summary>
        /// The address of the Seq server, e.g. http://localhost:5341.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// The API key sent with each request; none when empty.
        /// </summary>
        public string ApiKey { get; set; }

        public IList<SeqPropertyItem> Properties { get; } = new List<SeqPropertyItem>();

        protected override void InitializeTarget()
        {
            base.InitializeTarget();
            httpClient = new HttpClient();
        }

        protected override void CloseTarget()
        {
            httpClient?.Dispose();
            httpClient = null;
            base.CloseTarget();
        }

        protected override void Write(LogEventInfo logEvent)
        {
            Post(ToClef(logEvent) + "\n");
        }

        protected override void Write(IList<AsyncLogEventInfo> logEvents)
        {
            var body = new StringBuilder();
            foreach (var item in logEvents)
            {
                body.Append(ToClef(item.LogEvent)).Append('\n');
            }

            Exception failure = null;
            try
            {
                Post(body.ToString());
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            foreach (var item in logEvents)
            {
                item.Continuation(failure);
            }
        }

        private void Post(string clefLines)
        {
            if (string.IsNullOrWhiteSpace(ServerUrl))
            {
                throw new InvalidOperationException("SeqTarget has no ServerUrl.");
            }

            var client = httpClient ?? (httpClient = new HttpClient());
            using (var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl.TrimEnd('/') + "/api/events/raw"))
            {
                request.Content = new StringContent(clefLines, new UTF8Encoding(false), ClefContentType);
                if (!string.IsNullOrEmpty(ApiKey))
                {
                    request.Headers.Add("X-Seq-ApiKey", ApiKey);
                }

                using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException("Seq answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ".");
                    }
                }
            }
        }

        /// <summary>
        /// This stub writes only the time, rendered message, level, exception and the configured
        /// Properties; the log event's own properties are not sent, whereas NLog's Seq target sends
        /// them as event properties.
        /// </summary>
        private string ToClef(LogEventInfo logEvent)
        {
            var json = new JObject
            {
                ["@t"] = logEvent.TimeStamp.ToUniversalTime().ToString("o"),
                ["@m"] = logEvent.FormattedMessage,
                ["@l"] = logEvent.Level.Name,
            };

            if (logEvent.Exception != null)
            {
                json["@x"] = logEvent.Exception.ToString();
            }

            foreach (var property in Properties)
            {
                if (string.IsNullOrEmpty(property.Name) || property.Name.StartsWith("@", StringComparison.Ordinal))
                {
                    continue;
                }
                json[property.Name] = RenderLogEvent(property.Value, logEvent);
            }

            return json.ToString(Formatting.None);
        }
    }
}
