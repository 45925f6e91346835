/*
 * Describes a GET request for the environments list on one server: the method, resource path,
 * headers and credentials. Scheme, host and port are read from ServerUrl each time they are
 * accessed.
 */
using System.Net.Http;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Requests
{
    public class ListOfEnvironmentsRestRequest : ICommandCentralRestRequest
    {
        private IDictionary<string, string> _parameters = new Dictionary<string, string>();
        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        public Uri ServerUrl { get; }

        public HttpMethod Method => HttpMethod.Get;

        public string Scheme => ServerUrl.Scheme;

        public string Host => ServerUrl.Host;

        /// <summary>
        /// Uri.Port returns the scheme's default port when the URL names none, for example 443 for
        /// https.
        /// </summary>
        public int Port => ServerUrl.Port;

        public string ResourcePath => "cce/landscape/environments";

        public IDictionary<string, string> Parameters => _parameters;

        public IDictionary<string, string> Headers => _headers;

        public string Content { get; }

        public string Username { get; }

        public string Password { get; }

        /// <summary>
        /// Throws ArgumentNullException for a null URL and for credentials that are null or empty.
        /// </summary>
        public ListOfEnvironmentsRestRequest(Uri serverUrl, string username, string password)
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

            // Every instance asks for JSON. Parameters stays empty, and Content is never assigned,
            // so it is null.
            _headers.Add("Accept", "application/json");
        }
    }
}
