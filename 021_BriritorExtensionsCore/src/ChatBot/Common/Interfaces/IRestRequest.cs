/*
 * Describes an outgoing HTTP request as method, target URI, parameter and header maps and a body;
 * implementers must be disposable, so callers should dispose each request after use.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.Core.ChatBot.Common.Interfaces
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
