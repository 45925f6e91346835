/*
 * Builds an Elastic Load Balancing DescribeTags query sent as a GET, using version 2012-06-01. It
 * adds one numbered LoadBalancerNames.member entry for each name in the list given to the
 * constructor. The endpoint is the elasticloadbalancing host for the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.ELB
{
    public class DescribeClassicElbTagsActionRequest : ServiceActionRequest
    {
        // Parameters

        private List<string> _loadBalancerNames = new List<string>();

        public List<string> LoadBalancerNames
        {
            get
            {
                return _loadBalancerNames;
            }
        }

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.XML;

        /// <summary>
        /// The constructor keeps the caller's list object itself, so any changes made to that list
        /// before SetupRequest runs appear in the parameters.
        /// </summary>
        public DescribeClassicElbTagsActionRequest(List<string> loadBalancerNames)
        {
            _loadBalancerNames = loadBalancerNames;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "elasticloadbalancing";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeTags");
            Parameters.Add("Version", "2012-06-01");
            int i = 1;
            foreach (string a in _loadBalancerNames)
            {
                // Post-increment uses i and then advances it. Names [x, y] give
                // LoadBalancerNames.member.1=x and LoadBalancerNames.member.2=y, and an empty list
                // adds no entries.
                Parameters.Add("LoadBalancerNames.member."+ (i++), a);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
