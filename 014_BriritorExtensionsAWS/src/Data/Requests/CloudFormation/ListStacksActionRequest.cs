/*
 * Builds a CloudFormation ListStacks query request, sent as a GET with an XML response and with no
 * filters of its own. SetupRequest sets the service name and verb and adds Action, Version and an
 * optional page token. It then formats the regional endpoint from ServiceName, which must already
 * be set.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.CloudFormation
{
    public class ListStacksActionRequest: ServiceActionRequest
    {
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
            ServiceName = "cloudformation";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "ListStacks");
            this.Parameters.Add("Version", "2010-05-15");
            // A null or empty NextToken leaves the parameter out, so a new request carries only
            // Action and Version.
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            // {0} takes ServiceName and {1} takes the region.
            string url = String.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
