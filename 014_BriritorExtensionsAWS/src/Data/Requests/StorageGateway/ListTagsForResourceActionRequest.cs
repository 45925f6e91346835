using System;
using System.Globalization;
using System.Text;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS.Data.Requests.StorageGateway
{
    public class ListTagsForResourceActionRequest : ServiceActionRequest
    {
        private string _amazonResourceName;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public string AmazonResourceName
        {
            get { return _amazonResourceName; }
            set { _amazonResourceName = value; }
        }

        /// <summary>
        /// Null and empty both count as unset, so an empty name produces the "{}" body rather than
        /// an empty ResourceARN.
        /// </summary>
        private bool IsAmazonResourceNameSet
        {
            get
            {
                if (String.IsNullOrEmpty(_amazonResourceName))
                {
                    return false;
                }
                return true;
            }
        }

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public override void SetupRequest(string region)
        {
            ServiceName = "storagegateway";

            HttpMethod = HttpVerb.POST;

            // Header values are assigned through the indexer, so unlike the Parameters.Add calls
            // below, these lines do not throw if SetupRequest runs twice.
            Headers["X-Amz-Target"] = "StorageGateway_20120630." + Constants.STORAGEGATEWAY_LISTTAGSFORRESOURCE_ACTION;
            Headers["Content-Type"] = Constants.DEFAULT_CONTENTTYPE_JSON;

            // The body carries AmazonResourceName as ResourceARN when it is set, else "{}".
            Content = Encoding.UTF8.GetBytes(IsAmazonResourceNameSet
                ? "{\"ResourceARN\":" + JsonHelper.SerializeObject(_amazonResourceName) + "}"
                : "{}");

            SetupRequestParameters();

            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add(Constants.ACTION, Constants.STORAGEGATEWAY_LISTTAGSFORRESOURCE_ACTION);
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
