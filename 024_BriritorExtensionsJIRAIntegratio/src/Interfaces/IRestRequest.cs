/*
 * Describes one HTTP request through read-only properties: method, URI, string parameter and
 * header dictionaries, and HttpContent. It is disposable.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Interfaces
{
    public interface IRestRequest : IDisposable
    {
        HttpMethod Method { get; }

        string Uri { get; }

        IDictionary<string, string> Parameters { get; }

        IDictionary<string, string> Headers { get; }

        HttpContent Content { get; }
    }
}
