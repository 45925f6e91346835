/*
 * Builds a Glacier vault-tags lookup as a GET. The constructor stores the account and vault names.
 * SetupRequest adds the Glacier version header, builds a resource path from both names, and
 * appends that path to the regional glacier host.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.Glacier
{
    public class ListTagsForVaultActionRequest : ServiceActionRequest
    {
        // Parameters

        private string _vaultName;
        private string _accountNo;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public string VaultName { get { return _vaultName; } set { _vaultName = value; } }
        public string AccountNo { get { return _accountNo; } set { _accountNo = value; } }

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public ListTagsForVaultActionRequest(string vaultName, string accountNo)
        {
            VaultName = vaultName;
            // Both values are read only when SetupRequest builds the path, so changing either
            // property before that call still takes effect.
            AccountNo = accountNo;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "glacier";
            HttpMethod = HttpVerb.GET;
            Headers["x-amz-glacier-version"] = "2012-06-01";
            // With account A and vault V the path is A/vaults/V/tags.
            ResourcePath = AccountNo+ "/vaults/" + VaultName + "/tags";
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            // Like ListVaults, this endpoint appends ResourcePath to the service host.
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region) + "/" + ResourcePath;
            Endpoint = new Uri(endpoint);
        }
    }
}
