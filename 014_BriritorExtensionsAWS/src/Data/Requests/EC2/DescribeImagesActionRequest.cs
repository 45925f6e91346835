/*
 * Builds an EC2 DescribeImages query sent as a GET. SetupRequest fixes the service and the method,
 * then fills Parameters with the action, the version, numbered owner entries and numbered filter
 * entries, and last derives the endpoint. The caller must fill Owners and Filters before
 * SetupRequest runs, because the lists are read only at that point.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.EC2
{
    public class DescribeImagesActionRequest : ServiceActionRequest
    {
        // Parameters

        private List<string> _owners = new List<string>();

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public List<string> Owners => _owners;

        /// <summary>
        /// This is also false for an empty list, so no Owner entries are added in that case.
        /// </summary>
        private bool IsOwnersSet => _owners != null && _owners.Count > 0;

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
            Parameters.Add("Action", "DescribeImages");
            Parameters.Add("Version", "2015-10-01");

            if (IsOwnersSet)
            {
                // Numbering starts at 1. Owners [self, amazon] gives Owner.1=self and
                // Owner.2=amazon.
                int i = 1;
                foreach (string p in Owners)
                {
                    Parameters.Add("Owner." + i, p);
                    i++;
                }
            }
            // Filters and IsFiltersSet are inherited from ServiceActionRequest.
            if (IsFiltersSet)
            {
                int i = 1;
                foreach (Filter f in Filters)
                {
                    // Each filter gets index i, and its values get index j, which restarts at 1
                    // for every filter. A first filter with two values yields Filter.1.Name,
                    // Filter.1.Value.1 and Filter.1.Value.2.
                    Parameters.Add("Filter."+ i +".Name", f.Name);

                    int j = 1;
                    foreach(string v in f.Values)
                    {
                        Parameters.Add("Filter." + i + ".Value." + j, v);
                        j++;
                    }

                    i++;
                }
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
