/*
 * Prepares a CodePipeline ListPipelines call as a JSON-protocol POST with a JSON response and an
 * optional page token. SetupRequest sets the service name, the verb and the headers, then writes
 * the body. It then adds query parameters and last formats the regional endpoint, which depends on
 * ServiceName already being set.
 */
using System;
using System.Text;
using Briritor.Extensions.Helpers;


namespace Briritor.Extensions.AWS.Data.Requests.CodePipeline
{
    public class ListPipelinesActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate
        {
            get { return "https://{0}.{1}.amazonaws.com"; }
        }

        public string NextToken
        {
            get; set;
        }

        /// <summary>
        /// Null and empty tokens both count as unset.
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

        public override HttpResponseType ResponseType
        {
            get { return HttpResponseType.JSON; }
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "codepipeline";
            HttpMethod = HttpVerb.POST;
            // The X-Amz-Target header selects the ListPipelines operation, in step with the
            // Version query parameter added below.
            Headers["X-Amz-Target"] = "CodePipeline_20150709.ListPipelines";
            Headers["Content-Type"] = "application/x-amz-json-1.1";
            // The body is a JSON object that carries the page token when one is set.
            Content = Encoding.UTF8.GetBytes(IsNextTokenSet
                ? "{\"nextToken\":" + JsonHelper.SerializeObject(NextToken) + "}"
                : "{}");
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "ListPipelines");
            this.Parameters.Add("Version", "2015-07-09");
            // The token is also sent as a query parameter, so when it is set it appears in both
            // the body and the query.
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string url = String.Format(
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
