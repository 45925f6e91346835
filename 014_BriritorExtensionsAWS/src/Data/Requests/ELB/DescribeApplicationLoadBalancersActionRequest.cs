/*
 * Builds an Elastic Load Balancing DescribeLoadBalancers query sent as a GET, using version
 * 2015-12-01. It adds Marker only when one is set, and then points the endpoint at the
 * elasticloadbalancing host for the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.ELB
{
    public class DescribeApplicationLoadBalancersActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public string Marker { get; set; }
        /// <summary>
        /// Null and empty both count as unset, so the request then carries no Marker parameter.
        /// </summary>
        private bool IsMarkerSet => !string.IsNullOrEmpty(Marker);

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "elasticloadbalancing";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeLoadBalancers");
            Parameters.Add("Version", "2015-12-01");

            if (IsMarkerSet)
            {
                Parameters.Add("Marker", Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
