/*
 * Builds a CloudFormation ListStackResources query request for one stack, sent as a GET with an
 * XML response. The stack name comes from the only constructor, so every instance is built with
 * one. SetupRequest sets the service name and verb, adds Action, Version, StackName and an
 * optional page token, then formats the endpoint.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.CloudFormation
{
    public class ListStackResourcesActionRequest: ServiceActionRequest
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

        public string StackName
        {
            get; set;
        }

        public override HttpResponseType ResponseType
        {
            get
            {
                return HttpResponseType.XML;
            }
        }

        public ListStackResourcesActionRequest(string stackName)
        {
            StackName = stackName;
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
            this.Parameters.Add("Action", "ListStackResources");
            this.Parameters.Add("Version", "2010-05-15");
            // Unlike DescribeStacksActionRequest, StackName is added without an emptiness check,
            // so the constructor's value is passed on as given.
            this.Parameters.Add("StackName", StackName);

            // NextToken is added only when it is non-empty, so a new request carries no token.
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string url = String.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
