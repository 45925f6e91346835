/*
 * Builds an EC2 DescribeVolumes query sent as a GET. SetupRequest sets the service and the method,
 * adds the action and version to Parameters, adds NextToken only when it is non-empty, and then
 * sets the endpoint from ServiceName and the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.EC2
{
    public class DescribeVolumesActionRequest : ServiceActionRequest
    {
        // Parameters
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public string NextToken { get; set; }
        /// <summary>
        /// Null and empty both count as unset, so the request then carries no NextToken parameter.
        /// </summary>
        private bool IsNextTokenSet => !string.IsNullOrEmpty(NextToken);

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
            Parameters.Add("Action", "DescribeVolumes");
            Parameters.Add("Version", "2015-10-01");

            if (IsNextTokenSet)
            {
                Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
