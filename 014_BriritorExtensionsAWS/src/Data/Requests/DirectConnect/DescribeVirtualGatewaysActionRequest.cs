/*
 * Builds a Direct Connect DescribeVirtualGateways call as a JSON POST. SetupRequest sets the
 * service name, the method, the target and content-type headers and a fixed body, and then derives
 * the endpoint from ServiceName and the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.DirectConnect
{
    public class DescribeVirtualGatewaysActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public override void SetupRequest(string region)
        {
            ServiceName = "directconnect";
            HttpMethod = HttpVerb.POST;
            Headers["X-Amz-Target"] = "OvertureService.DescribeVirtualGateways";
            Headers["Content-Type"] = "application/x-amz-json-1.1";
            // The body is a constant empty JSON object, so no request fields are sent.
            Content = Encoding.UTF8.GetBytes("{}");
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
