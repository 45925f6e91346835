/*
 * Builds an Auto Scaling DescribeAutoScalingInstances query request, sent as a GET with an XML
 * response. SetupRequest sets the service name and verb, then adds the action, the API version and
 * an optional page token to Parameters. Last, it formats the regional endpoint from the service
 * name.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.AutoScaling
{
    public class DescribeAutoScalingInstancesActionRequest : ServiceActionRequest
    {
        /// <summary>
        /// {0} is filled with ServiceName and {1} with the region, so both must be set before the
        /// format runs.
        /// </summary>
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

        public override void SetupRequest(string region)
        {
            ServiceName = "autoscaling";
            HttpMethod = HttpVerb.GET;
            // ServiceName must be assigned first, because SetupRequestEndpoint formats it into the
            // host.
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "DescribeAutoScalingInstances");
            this.Parameters.Add("Version", "2011-01-01");
            // A null or empty token adds no NextToken, so a new request carries only Action and
            // Version.
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string url = string.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
