/*
 * Builds an EC2 DescribeSubnets query sent as a GET, using version 2016-11-15. Its Parameters
 * carry only the action and the version, and the endpoint is the ec2 host for the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.EC2
{
    public class DescribeSubnetsActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.XML;
        public string NextToken { get; set; }

        public override void SetupRequest(string region)
        {
            ServiceName = "ec2";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeSubnets");
            Parameters.Add("Version", "2016-11-15");
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
