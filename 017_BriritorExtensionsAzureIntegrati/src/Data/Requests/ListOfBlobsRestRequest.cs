/*
 * Builds a signed GET that lists one page of the blobs in one container, with their metadata.
 * Execute empties Headers and Parameters, then calls PrepareRequest, which formats the URI from
 * the account and container, adds the query parameters and headers, and signs last. Setting
 * NextPageMarker and executing again asks for the next page.
 */
using Briritor.Extensions.AzureIntegration.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the blobs of one container through the Blob service, signed with the account's
    /// shared key.
    /// </summary>
    public class ListOfBlobsRestRequest : StorageRestRequest
    {
        #region implementation BriritorRestRequest

        /// <summary>
        /// Execute empties this before each PrepareRequest; otherwise the Add calls would throw on
        /// a repeated key when the request is sent again.
        /// </summary>
        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        /// <summary>
        /// Never assigned, so it stays null: the GET carries no body and Dispose has nothing to
        /// release.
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

            // PrepareRequest overwrites this on every Execute, so a value set from outside does
            // not survive; the marker picks the page.
            set
            {
                _uri = value;
            }
        }
        #endregion

        #region implementation StorageRestRequest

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
                // Signed as part of the canonicalized resource; it must match the path of the URI.
                return "/" + Container;
            }
        }
        #endregion

        public string Container
        {
            get;
        }

        public ListOfBlobsRestRequest(string storageAccountName, string storageAccountKey, string containerName) : base(storageAccountName, storageAccountKey)
        {
            Container = containerName;
        }

        /// <summary>
        /// Sign reads the URI path, Parameters and headers, so everything that gets signed is
        /// added first.
        /// </summary>
        public override void PrepareRequest()
        {
            _uri = string.Format(Constants.RequestUrls.ListOfBlobsInContainer, StorageAccountName, Container);
            AddParameters();
            AddRequestHeaders();
            Sign();
        }

        private void AddParameters()
        {
            _parameters.Add("restype", "container");
            _parameters.Add("comp", "list");
            _parameters.Add("include", "metadata");

            // Example: MaxResults 50 adds maxresults=50; unset adds nothing.
            if (IsMaxResultsDefined)
            {
                _parameters.Add("maxresults", MaxResults.ToString());
            }

            // IsMarkerDefined is false for both null and empty, so either asks for the first page.
            if (IsMarkerDefined)
            {
                _parameters.Add("marker", NextPageMarker);
            }
        }

        private void AddRequestHeaders()
        {
            _headers.Add(Constants.HttpHeaders.Accept, "application/xml");
            _headers.Add(Constants.HttpHeaders.MSVersion, "2016-05-31");
            // Taken afresh on each PrepareRequest, in RFC 1123 form and UTC, so a resent request
            // is signed with a new timestamp.
            _headers.Add(Constants.HttpHeaders.MSDate, DateTimeOffset.UtcNow.ToString("R"));
        }
    }
}
