/*
 * Builds an EC2 DescribeVpcs query sent as a GET, using version 2015-10-01. It has no optional
 * parameters. The endpoint is the ec2 host for the region passed to SetupRequest.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.EC2
{
    public class DescribeVpcsActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "ec2";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeVpcs");
            Parameters.Add("Version", "2015-10-01");
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
