using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Interfaces
{
    /// <summary>
    /// Disposable because a request may own HttpContent that must be released after sending.
    /// </summary>
    public interface IRestRequest: IDisposable
    {
        /// <summary>
        /// HttpMethod
        /// </summary>
        HttpMethod Method { get; }
        /// <summary>
        /// Base uri to use to make the request
        /// </summary>
        string Uri { get; }
        /// <summary>
        /// Parameters to pass in the request
        /// </summary>
        IDictionary<string, string> Parameters { get; }
        /// <summary>
        /// Request headers
        /// </summary>
        IDictionary<string, string> Headers { get; }
        /// <summary>
        /// Request content if any
        /// </summary>
        HttpContent Content { get; }
    }
}
