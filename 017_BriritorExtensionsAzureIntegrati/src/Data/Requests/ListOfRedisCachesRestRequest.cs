using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    /// <summary>
    /// Lists the Redis caches of a subscription through the management API. A page link set into Uri (the NextPageLink of the previous answer) is kept, so
    /// the same request asks for the next page.
    /// </summary>
    public class ListOfRedisCachesRestRequest : AzureRestRequest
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

        public ListOfRedisCachesRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {

        }

        public override void PrepareRequest()
        {
            // The api-version is fixed in the URI, and Parameters is never filled.
            if (string.IsNullOrEmpty(_uri))
            {
                _uri = string.Format(Constants.RequestUrls.ListOfRedisCaches, SubscriptionId);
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
