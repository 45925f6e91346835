using System.Net.Http;

namespace Briritor.Extensions.CommandCentralDataImport.Interfaces
{
    /// <summary>
    /// A REST request to the Command Central server: address parts, query parameters, headers,
    /// body and the credentials for basic authentication.
    /// </summary>
    public interface ICommandCentralRestRequest
    {
        Uri ServerUrl { get; }

        HttpMethod Method { get; }

        string Scheme { get; }

        string Host { get; }

        int Port { get; }

        string ResourcePath { get; }

        IDictionary<string, string> Parameters { get; }

        IDictionary<string, string> Headers { get; }

        string Content { get; }

        string Username { get; }

        string Password { get; }
    }
}
