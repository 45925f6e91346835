/*
 * Exposes an HttpClient as a settable property. It adds a timeout setter in seconds and a
 * synchronous send, and it is disposable.
 */
using System;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Common
{
    public interface IHttpClientWrapper : IDisposable
    {
        HttpClient HttpClient { get; set; }

        void SetTimeout(int timeoutInSeconds);
        HttpResponseMessage Send(HttpRequestMessage request);
    }
}
