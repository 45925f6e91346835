/*
 * Builds an ECS ListClusters call as a JSON POST. SetupRequest sets the target and content-type
 * headers, writes the body, copies any NextToken into Parameters and finally sets the endpoint.
 * NextToken must be assigned before SetupRequest runs, because both the body and Parameters are
 * built from it at that point.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS.Data.Requests.ECS
{
    public class ListClustersActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public string NextToken { get; set; }
        /// <summary>
        /// Null and empty both count as unset, which gives the plain empty-object body.
        /// </summary>
        private bool IsNextTokenSet => !string.IsNullOrEmpty(NextToken);

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public override void SetupRequest(string region)
        {
            ServiceName = "ecs";
            HttpMethod = HttpVerb.POST;
            string ListClustersActionRequest = "AmazonEC2ContainerServiceV20141113.ListClusters";
            Headers["X-Amz-Target"] = ListClustersActionRequest;
            Headers["Content-Type"] = "application/x-amz-json-1.1";
            // The body is an empty JSON object unless a NextToken is set, in which case it
            // carries that token.
            Content = Encoding.UTF8.GetBytes(IsNextTokenSet ? "{\"nextToken\":" + JsonHelper.SerializeObject(NextToken) + "}" : "{}");
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            if (IsNextTokenSet)
            {
                // The token also goes into Parameters.
                Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
