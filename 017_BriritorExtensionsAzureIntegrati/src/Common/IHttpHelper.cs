/*
 * Sends an IRestRequest through a settable client wrapper and returns the response body as a
 * stream.
 */
using System;
using System.IO;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Common
{
    public interface IHttpHelper: IDisposable
    {
        IHttpClientWrapper HttpClientWrapper { get; set; }

        Stream SendRequest(IRestRequest request);
    }
}
