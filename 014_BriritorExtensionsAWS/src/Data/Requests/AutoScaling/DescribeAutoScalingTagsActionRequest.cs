/*
 * Builds an Auto Scaling DescribeTags query request, sent as a GET with an XML response, that can
 * be limited to one group. SetupRequest sets the service name and verb and adds Action and
 * Version. It adds the group filter when a name is set and the page token when one is set, and
 * then formats the regional endpoint.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.AutoScaling
{
    public class DescribeAutoScalingTagsActionRequest : ServiceActionRequest
    {
        public string AutoScalingGroupName
        {
            get; set;
        }

        /// <summary>
        /// True for any non-empty name. A null or empty name turns the group filter off.
        /// </summary>
        public bool IsAutoScalingGroupNameSet
        {
            get
            {
                if (string.IsNullOrEmpty(AutoScalingGroupName))
                    return false;
                else
                    return true;
            }
        }

        protected override string EndpointTemplate
        {
            get
            {
                return "https://{0}.{1}.amazonaws.com";
            }
        }

        public string NextToken
        {
            get; set;
        }

        private bool IsNextTokenSet
        {
            get
            {
                if (String.IsNullOrEmpty(NextToken))
                    return false;
                else
                    return true;
            }
        }

        public override HttpResponseType ResponseType
        {
            get
            {
                return HttpResponseType.XML;
            }
        }

        /// <summary>
        /// Without a group name, the request is sent with no filter.
        /// </summary>
        public DescribeAutoScalingTagsActionRequest()
        {

        }

        public DescribeAutoScalingTagsActionRequest(string autoScalingGroupName)
        {
            AutoScalingGroupName = autoScalingGroupName;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "autoscaling";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "DescribeTags");
            this.Parameters.Add("Version", "2011-01-01");

            // The filter uses the query protocol's indexed form: member.1 is the first filter and
            // its Values.member.1 is the first value. So exactly one filter with one value is
            // added.
            if (IsAutoScalingGroupNameSet)
            {
                this.Parameters.Add("Filters.member.1.Name", "auto-scaling-group");
                this.Parameters.Add("Filters.member.1.Values.member.1", AutoScalingGroupName);
            }
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        /// <summary>
        /// {0} takes ServiceName, which SetupRequest sets just before this runs, and {1} takes the
        /// region.
        /// </summary>
        private void SetupRequestEndpoint(string region)
        {
            string url = string.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
