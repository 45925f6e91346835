/*
 * Builds a POST request to the Azure Resource Manager listKeys operation for one storage account,
 * authenticated with a bearer token rather than a shared-key signature. The subscription ID,
 * resource group and token go to the AzureRestRequest base, and PrepareRequest combines them with
 * the stored account name into the URI and adds the headers, signing nothing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    public class ListOfStorageAccountKeysRestRequest : AzureRestRequest
    {
        #region implementation BriritorRestRequest

        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        /// <summary>
        /// Content is never assigned, so this POST carries no body.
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

        private IDictionary<string, string> _parameters = new Dictionary<string, string>();

        public override IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }
        #endregion

        private string _storageAccName;

        public ListOfStorageAccountKeysRestRequest(string storageAccountName, string storageAccountResourceGroup, string subscriptionId, string accessToken) : base(subscriptionId, storageAccountResourceGroup, accessToken)
        {
            _storageAccName = storageAccountName;
        }

        public override void PrepareRequest()
        {
            // The api-version is written straight into the URI, so Parameters stays empty; for
            // group g and account a the path ends in
            // /resourceGroups/g/providers/Microsoft.Storage/storageAccounts/a/listKeys.
            _uri = string.Format("https://management.azure.com/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Storage/storageAccounts/{2}/listKeys?api-version=2016-12-01", SubscriptionId, ResourceGroup, _storageAccName);
            AddRequestHeaders();
        }

        private void AddRequestHeaders()
        {
            _headers.Add("Accept", "application/json");
            _headers.Add("Authorization", "Bearer " + AccessToken);
        }
    }
}
