/*
 * Builds a signed GET request that lists the queues of one storage account together with their
 * metadata. PrepareRequest must run before the request is used: it sets the queue-service URI from
 * the account name, fills the query parameters, adds the headers, and signs only at the end,
 * because the SharedKey signature built in StorageRestRequest covers the parameters and the x-ms
 * headers. Entries are added with Dictionary.Add, so a second PrepareRequest on the same instance
 * throws on the duplicate keys.
 */
using Briritor.Extensions.AzureIntegration.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    public class ListOfQueuesRestRequest : StorageRestRequest
    {
        #region implementation BriritorRestRequest

        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        /// <summary>
        /// Content has no setter and is never assigned, so it stays null and the request has no
        /// body.
        /// </summary>
        public override HttpContent Content
        {
            get;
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
                return HttpMethod.Get;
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
        #endregion

        #region implementation StorageRestRequest

        /// <summary>
        /// Query parameters live here, apart from the Uri string, which holds only the scheme, host
        /// and root path.
        /// </summary>
        private IDictionary<string, string> _parameters = new Dictionary<string, string>();

        public override IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public override string UriPath
        {
            get
            {
                return "/";
            }
        }
        #endregion

        public ListOfQueuesRestRequest(string storageAccountName, string storageAccountKey) : base(storageAccountName, storageAccountKey)
        {

        }

        public override void PrepareRequest()
        {
            _uri = string.Format("https://{0}.queue.core.windows.net/", StorageAccountName);
            AddParameters();
            AddRequestHeaders();
            Sign();
        }

        private void AddParameters()
        {
            _parameters.Add("comp", "list");
            _parameters.Add("include", "metadata");

            // With maxresults=10 and a marker set, the canonicalized resource lists comp, include,
            // marker and then maxresults, because marker sorts before maxresults.
            if (IsMaxResultsDefined)
            {
                _parameters.Add("maxresults", MaxResults.ToString());
            }

            if (IsMarkerDefined)
            {
                _parameters.Add("marker", NextPageMarker);
            }
        }

        private void AddRequestHeaders()
        {
            _headers.Add("Accept", "application/xml");
            _headers.Add("x-ms-version", "2016-05-31");
            _headers.Add("x-ms-date", DateTimeOffset.UtcNow.ToString("R"));
        }

    }
}
