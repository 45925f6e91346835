/*
 * Builds a CloudFormation DescribeStacks query request, sent as a GET with an XML response. It
 * covers one named stack or, when no name is given, sends no StackName parameter. SetupRequest
 * sets the service name and verb first, then the parameters, then the endpoint, which is formatted
 * from the service name and region.
 */
using System;

namespace Briritor.Extensions.AWS.Data.Requests.CloudFormation
{
    public class DescribeStacksActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate
        {
            get { return "https://{0}.{1}.amazonaws.com"; }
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

        /// <summary>
        /// Leaves StackName unset, so no StackName parameter is sent.
        /// </summary>
        public DescribeStacksActionRequest() { }

        public DescribeStacksActionRequest(string stackName)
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
            this.Parameters.Add("Action", "DescribeStacks");
            this.Parameters.Add("Version", "2010-05-15");
            // A null or empty StackName is left out rather than sent as an empty value.
            if (!String.IsNullOrEmpty(StackName))
                this.Parameters.Add("StackName", StackName);
            // The page token is added only when it is non-empty, and it comes after the stack
            // name.
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            // The template's {0} and {1} take ServiceName and the region, formatted the same way
            // under any culture.
            string url = String.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
