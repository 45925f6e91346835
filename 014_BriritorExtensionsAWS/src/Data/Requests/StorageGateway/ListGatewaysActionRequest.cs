/*
 * Builds a POST request that lists Storage Gateway gateways. The X-Amz-Target header names the
 * operation, Content-Type is the JSON type from Constants, and the body is an empty JSON object
 * because no arguments are sent. Action and Version also go into Parameters, and the endpoint is
 * built from "storagegateway" and the region.
 */
using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.StorageGateway
{
    public class ListGatewaysActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public override void SetupRequest(string region)
        {
            ServiceName = "storagegateway";

            HttpMethod = HttpVerb.POST;

            // Gives "StorageGateway_20120630.ListGateways". Assigning through the indexer replaces
            // any earlier value instead of throwing.
            Headers["X-Amz-Target"] = "StorageGateway_20120630." + Constants.STORAGEGATEWAY_LISTGATEWAYS_ACTION;
            Headers["Content-Type"] = Constants.DEFAULT_CONTENTTYPE_JSON;

            Content = Encoding.UTF8.GetBytes("{}");

            SetupRequestParameters();

            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add(Constants.ACTION, Constants.STORAGEGATEWAY_LISTGATEWAYS_ACTION);
            Parameters.Add(Constants.VERSION, Constants.STORAGEGATEWAY_VERSION);
        }

        private void SetupRequestEndpoint(String region)
        {
            String endpoint = string.Format(CultureInfo.InvariantCulture,
                                            EndpointTemplate,
                                            ServiceName,
                                            region);

            Endpoint = new Uri(endpoint);
        }
    }
}
