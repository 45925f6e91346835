/*
 * Builds a GET request that lists every storage account in a subscription through Azure Resource
 * Manager, using a bearer token from the AzureRestRequest base instead of a storage key.
 * PrepareRequest fills the subscription-level URI and adds the Accept and Authorization headers;
 * no resource group appears in this request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    public class ListOfStorageAccountsRestRequest : AzureRestRequest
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

        public ListOfStorageAccountsRestRequest(string subscriptionId, string accessToken) : base(subscriptionId, accessToken)
        {

        }

        public override void PrepareRequest()
        {
            // The api-version is embedded in the URI string itself, which leaves Parameters empty.
            _uri = string.Format("https://management.azure.com/subscriptions/{0}/providers/Microsoft.Storage/storageAccounts?api-version=2016-12-01", SubscriptionId);
            AddRequestHeaders();
        }

        private void AddRequestHeaders()
        {
            _headers.Add("Accept", "application/json");
            // The header value is Bearer, a single space and the token text; Dictionary.Add makes
            // a second PrepareRequest call on this instance throw.
            _headers.Add("Authorization", "Bearer " + AccessToken);
        }
    }
}
