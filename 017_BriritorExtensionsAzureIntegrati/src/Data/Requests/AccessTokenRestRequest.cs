/*
 * Builds the client credentials token request. The constructor only stores the tenant, client id
 * and secret. PrepareRequest, which the base class Execute calls after clearing Headers and
 * Parameters, fills in the URI, the Accept header and a form-encoded body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Asks the tenant's token endpoint for a bearer token of the management API with the client
    /// id and secret of the connection (client credentials grant).
    /// </summary>
    public class AccessTokenRestRequest : AzureRestRequest
    {
        private const string ManagementResource = "https://management.azure.com/";

        private readonly string _tenantId;
        private readonly string _clientId;
        private readonly string _clientSecret;

        #region implementation BriritorRestRequest

        /// <summary>
        /// Execute empties this before each PrepareRequest. Without that clearing, the Add in
        /// PrepareRequest throws on the repeated Accept key if PrepareRequest is called twice.
        /// </summary>
        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        private HttpContent _content;

        public override HttpContent Content
        {
            get
            {
                return _content;
            }
        }

        public override IDictionary<string, string> Headers
        {
            get
            {
                return _headers;
            }
        }

        public override HttpMethod Method
        {
            get
            {
                return HttpMethod.Post;
            }
        }

        private string _uri;

        public override string Uri
        {
            get
            {
                return _uri;
            }

            set
            {
                _uri = value;
            }
        }

        /// <summary>
        /// Never filled, so BuildUri sends the token endpoint URI unchanged.
        /// </summary>
        private IDictionary<string, string> _parameters = new Dictionary<string, string>();

        public override IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }
        #endregion

        public AccessTokenRestRequest(string tenantId, string clientId, string clientSecret)
        {
            _tenantId = tenantId;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public override void PrepareRequest()
        {
            // The tenant id is put into the endpoint format string, so each tenant gets its own
            // token URL, and any Uri set beforehand is overwritten.
            _uri = string.Format(Constants.RequestUrls.TokenEndpoint, _tenantId);
            _headers.Add(Constants.HttpHeaders.Accept, "application/json");

            // Without this, a repeated Execute would leave the previous body undisposed when it is
            // replaced.
            if (_content != null)
            {
                _content.Dispose();
            }
            // The resource entry asks for a token valid for the management API rather than for
            // another resource.
            _content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", _clientId },
                { "client_secret", _clientSecret },
                { "resource", ManagementResource }
            });
        }
    }
}
