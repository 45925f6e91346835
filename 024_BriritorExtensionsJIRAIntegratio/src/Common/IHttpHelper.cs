/*
 * Holds the client wrapper as a settable property. It sends an IRestRequest, returns the result as
 * a string, and is disposable.
 */
using System;
using Briritor.Extensions.JIRAIntegration.Interfaces;

namespace Briritor.Extensions.JIRAIntegration.Common
{
    public interface IHttpHelper : IDisposable
    {
        IHttpClientWrapper HttpClientWrapper { get; set; }

        void SetTimeout(int timeoutInSeconds);
        string SendRequest(IRestRequest request);
    }

}
