/*
 * Describes a GET request for the runtime components inventory on one server, with credentials and
 * a JSON Accept header. Its JSON reply is the kind of content parsed by
 * ListOfRuntimeComponentsJsonUnmarshaller, and scheme, host and port are read from ServerUrl.
 */
using System.Net.Http;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Requests
{
    public class ListOfRuntimeComponentsRestRequest : ICommandCentralRestRequest
    {
        private IDictionary<string, string> _parameters = new Dictionary<string, string>();
        private IDictionary<string, string> _headers = new Dictionary<string, string>();
        public Uri ServerUrl { get; }

        public HttpMethod Method => HttpMethod.Get;

        public string Scheme => ServerUrl.Scheme;

        public string Host => ServerUrl.Host;

        /// <summary>
        /// When the URL gives no port, Uri.Port returns the scheme default, for example 80 for
        /// http.
        /// </summary>
        public int Port => ServerUrl.Port;

        public string ResourcePath => "cce/inventory/components";

        public IDictionary<string, string> Parameters => _parameters;

        public IDictionary<string, string> Headers => _headers;

        public string Content { get; }

        public string Username { get; }

        public string Password { get; }

        /// <summary>
        /// Throws ArgumentNullException for a null URL or for an empty or null username or
        /// password.
        /// </summary>
        public ListOfRuntimeComponentsRestRequest(Uri serverUrl, string username, string password)
        {
            if (serverUrl == null)
            {
                throw new ArgumentNullException(nameof(serverUrl));
            }

            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            ServerUrl = serverUrl;
            Username = username;
            Password = password;

            // Always asks for JSON. Parameters stays empty, and Content is never assigned, so it
            // is null.
            _headers.Add("Accept", "application/json");
        }
    }
}
