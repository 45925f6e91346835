using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.StorageGateway
{
    public class DescribeGatewayInformationActionRequest : ServiceActionRequest
    {
        public DescribeGatewayInformationActionRequest(string GatewayARN)
        {
            _GatewayARN = GatewayARN;
        }

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        private string _GatewayARN { get; set; }

        public override void SetupRequest(string region)
        {
            ServiceName = "storagegateway";

            HttpMethod = HttpVerb.POST;

            Headers["X-Amz-Target"] = "StorageGateway_20120630." + Constants.STORAGEGATEWAY_DESCRIBEGATEWAYINFORMATION_ACTION;
            Headers["Content-Type"] = Constants.DEFAULT_CONTENTTYPE_JSON;


            // The doubled braces are format escapes that produce literal braces, so ARN "abc"
            // gives {"GatewayARN": "abc"}. A null ARN becomes an empty string value.
            var rtrn = string.Format(CultureInfo.InvariantCulture,
                                     "{{\"GatewayARN\": \"{0}\"}}" ,
                                     _GatewayARN);

            Content = Encoding.UTF8.GetBytes(rtrn);

            SetupRequestParameters();

            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add(Constants.ACTION, Constants.STORAGEGATEWAY_DESCRIBEGATEWAYINFORMATION_ACTION);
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
