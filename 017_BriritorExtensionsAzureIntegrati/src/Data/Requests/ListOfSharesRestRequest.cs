/*
 * Builds a signed GET request that lists the file shares of one storage account with their
 * metadata, sent to that account's file service host. PrepareRequest sets the URI, then the query
 * parameters, then the headers, and calls Sign last, because the signature is computed over the
 * parameters and the x-ms-date and x-ms-version headers; anything added after Sign would not be
 * covered. Every entry is added with Dictionary.Add, so call PrepareRequest once per instance.
 */
using Briritor.Extensions.AzureIntegration.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    public class ListOfSharesRestRequest : StorageRestRequest
    {
        #region implementation BriritorRestRequest

        private IDictionary<string, string> _headers = new Dictionary<string, string>();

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

        private IDictionary<string, string> _parameters = new Dictionary<string, string>();

        public override IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// The root path makes the canonicalized resource the account name, the encoded root path
        /// and the sorted parameters.
        /// </summary>
        public override string UriPath
        {
            get
            {
                return "/";
            }
        }
        #endregion

        public ListOfSharesRestRequest(string storageAccountName, string storageAccountKey) : base(storageAccountName, storageAccountKey)
        {

        }

        public override void PrepareRequest()
        {
            _uri = string.Format("https://{0}.file.core.windows.net/", StorageAccountName);
            AddParameters();
            AddRequestHeaders();
            Sign();
        }

        private void AddParameters()
        {
            _parameters.Add("comp", "list");
            _parameters.Add("include", "metadata");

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
            // x-ms-date is the current UTC time in the RFC 1123 form given by the R specifier;
            // with no Date header set, it is the only timestamp the signature covers.
            _headers.Add("x-ms-date", DateTimeOffset.UtcNow.ToString("R"));
        }
    }
}
