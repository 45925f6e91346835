/*
 * Wraps one HttpClient for synchronous use: Send blocks on SendAsync, SetTimeout sets the client's
 * Timeout, and disposing the wrapper disposes the client.
 */
using System;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Common
{
    /// <summary>
    /// The plain IHttpClientWrapper: sends through its HttpClient and waits for the answer.
    /// </summary>
    public class HttpClientWrapper : IHttpClientWrapper
    {
        private bool _disposed;

        public HttpClient HttpClient { get; set; }

        public HttpClientWrapper(HttpClient httpClient)
        {
            HttpClient = httpClient;
        }

        public void SetTimeout(int timeoutInSeconds)
        {
            HttpClient.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
        }

        public HttpResponseMessage Send(HttpRequestMessage request)
        {
            // GetResult blocks the caller and rethrows the task's own exception rather than an
            // AggregateException.
            return HttpClient.SendAsync(request).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns later calls into no-ops, so the client is disposed at most once.
            if (_disposed)
                return;

            if (disposing && HttpClient != null)
                HttpClient.Dispose();

            _disposed = true;
        }
    }
}
