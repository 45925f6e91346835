/*
 * Wraps a settable HttpClient behind a synchronous Send and is disposable.
 */
using System;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Common
{
    public interface IHttpClientWrapper: IDisposable
    {
        HttpClient HttpClient { get; set; }
        HttpResponseMessage Send(HttpRequestMessage request);
    }
}
