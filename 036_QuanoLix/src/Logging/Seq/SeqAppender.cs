/*
 * Posts event batches as JSON to a log server's raw events resource through one HttpClient,
 * blocking on each request. Send does nothing until CheckConnection has succeeded, and a request
 * that throws switches sending off again until the next successful check. A non-success status is
 * only printed to the console and leaves sending enabled.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace QuanoLix.Logging.Seq
{
    internal class SeqAppender
    {
        private const string BulkUploadResource = "api/events/raw";
        private const string ApiKeyHeaderName = "X-Seq-ApiKey";

        private readonly HttpClient httpClient = new HttpClient();

        private bool connectionWorking;

        public string ServerUrl
        {
            get
            {
                if (httpClient.BaseAddress != null)
                {
                    return httpClient.BaseAddress.OriginalString;
                }
                return null;
            }
            set
            {
                // The trailing slash makes relative resources resolve below the base path: a base
                // ending in /logs gains a slash, so api/events/raw lands under /logs instead of
                // replacing that last segment. HttpClient rejects a BaseAddress change once it has
                // sent a request.
                if (!value.EndsWith("/"))
                {
                    value += "/";
                }
                httpClient.BaseAddress = new Uri(value);
            }
        }

        public string ApiKey { get; set; }

        public string Timeout
        {
            get
            {
                return httpClient.Timeout.ToString();
            }
            set
            {
                // A TimeSpan string such as 00:00:30 gives 30 seconds; anything unparseable falls
                // back to 15 seconds.
                httpClient.Timeout = TimeSpan.TryParse(value, out var timeout) ? timeout : new TimeSpan(0, 0, 15);
            }
        }

        public bool CheckConnection()
        {
            try
            {
                using (var response = httpClient.GetAsync("api/events").Result)
                {
                    connectionWorking = response.IsSuccessStatusCode;
                }
            }
            catch
            {
                connectionWorking = false;
            }
            return connectionWorking;
        }

        public void Send(RawEvents events)
        {
            if (!connectionWorking)
                return;

            if (ServerUrl == null)
                return;

            if (events.Events.Length == 0)
                return;

            var content = new StringContent(JsonConvert.SerializeObject(events), Encoding.UTF8, "application/json");
            if (!string.IsNullOrWhiteSpace(ApiKey))
            {
                // The key goes on the content headers of each request.
                content.Headers.Add(ApiKeyHeaderName, ApiKey);
            }

            try
            {
                using (var response = httpClient.PostAsync(BulkUploadResource, content).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine($"Received failed result {response.StatusCode}: {response.Content.ReadAsStringAsync().Result}");
                    }
                }
            }
            catch
            {
                connectionWorking = false;
            }
        }
    }
}
