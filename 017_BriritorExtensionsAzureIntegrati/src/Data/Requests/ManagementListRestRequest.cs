using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// A GET of a list through the management API, with the bearer token. A page link set into Uri
    /// (the NextPageLink of the previous answer) is kept, so the same request asks for the next page;
    /// otherwise the request asks for the first page, FirstPageUri.
    /// </summary>
    public abstract class ManagementListRestRequest : AzureRestRequest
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

        private IDictionary<string, string> _parameters = new Dictionary<string, string>();

        public override IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }
        #endregion

        protected ManagementListRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {
        }

        protected ManagementListRestRequest(string subscriptionId, string resourceGroup, string accessToken) : base(subscriptionId, resourceGroup, accessToken)
        {
        }

        /// <summary>
        /// The address of the first page of the list.
        /// </summary>
        protected abstract string FirstPageUri { get; }

        public override void PrepareRequest()
        {
            // The api-version is fixed in the URI, and Parameters is never filled.
            if (string.IsNullOrEmpty(_uri))
            {
                _uri = FirstPageUri;
            }
            AddRequestHeaders();
        }

        private void AddRequestHeaders()
        {
            _headers.Add(Constants.HttpHeaders.Accept, "application/json");
            _headers.Add(Constants.HttpHeaders.Authorization, "Bearer " + AccessToken);
        }
    }
}
