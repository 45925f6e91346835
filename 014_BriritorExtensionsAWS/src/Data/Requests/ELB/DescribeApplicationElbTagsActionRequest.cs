/*
 * Builds an Elastic Load Balancing DescribeTags query sent as a GET, using version 2015-12-01. It
 * adds one numbered ResourceArns.member entry for each ARN in the list given to the constructor.
 * The endpoint is the elasticloadbalancing host for the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.ELB
{
    public class DescribeApplicationElbTagsActionRequest : ServiceActionRequest
    {
        // Parameters

        private List<string> _resourceArns = new List<string>();

        public List<string> ResourceArns
        {
            get
            {
                return _resourceArns;
            }
        }

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.XML;

        /// <summary>
        /// The constructor keeps the caller's list object itself, so any changes made to that list
        /// before SetupRequest runs appear in the parameters.
        /// </summary>
        public DescribeApplicationElbTagsActionRequest(List<string> resourceArns)
        {
            _resourceArns = resourceArns;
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
            Parameters.Add("Version", "2015-12-01");
            int i = 1;
            foreach (string a in _resourceArns)
            {
                // Post-increment uses i and then advances it. ARNs [a, b] give
                // ResourceArns.member.1=a and ResourceArns.member.2=b, and an empty list adds no
                // entries.
                Parameters.Add("ResourceArns.member." + (i++), a);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
