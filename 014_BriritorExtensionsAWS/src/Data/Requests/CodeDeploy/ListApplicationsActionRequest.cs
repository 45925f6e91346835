/*
 * Prepares a CodeDeploy ListApplications call for one region with an optional page token.
 * SetupRequest sets the service name, the verb and the JSON-protocol headers, then writes the
 * body. It then adds Action, Version and the token as query parameters and formats the endpoint
 * from the service name and region, in that order.
 */
using System;
using System.Globalization;
using System.Text;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS.Data.Requests.CodeDeploy
{
    /// <summary>
    /// Builds a CodeDeploy ListApplications call: a JSON-protocol POST with a JSON object body.
    /// </summary>
    public class ListApplicationsActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate
        {
            get{ return "https://{0}.{1}.amazonaws.com";}
        }

        public override HttpResponseType ResponseType
        {
            get { return HttpResponseType.JSON; }
        }

        public string NextToken
        {
            get; set;
        }

        /// <summary>
        /// True only for a non-empty token. Null and empty are treated alike, so neither reaches
        /// the body or the query.
        /// </summary>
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

        public override void SetupRequest(string region)
        {
            ServiceName = "codedeploy";
            HttpMethod = HttpVerb.POST;
            // This header names the operation for the JSON protocol, and the body holds only its
            // arguments.
            Headers["X-Amz-Target"] = "CodeDeploy_20141006.ListApplications";
            Headers["Content-Type"] = "application/x-amz-json-1.1";
            // The body is an empty JSON object, or carries the page token when one is set.
            Content = IsNextTokenSet
                ? Encoding.UTF8.GetBytes("{\"nextToken\":" + JsonHelper.SerializeObject(NextToken) + "}")
                : Encoding.UTF8.GetBytes("{}");
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "ListApplications");
            this.Parameters.Add("Version", "2014-10-06");
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            // {0} takes ServiceName, set at the start of SetupRequest, and {1} takes the region.
            string url = String.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
