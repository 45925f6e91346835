/*
 * Builds a machine learning DescribeMLModels call as a POST with a JSON body, expecting JSON back.
 * NextToken, set by the constructor or the property, is the only input. SetupRequest reads it to
 * choose the body and then builds the regional endpoint.
 */
using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.MachineLearning
{
    public class DescribeMLModelsActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        /// <summary>
        /// Can be set after construction. It is read only when SetupRequest runs.
        /// </summary>
        public string NextToken { get; set; }

        #region Constructor
        public DescribeMLModelsActionRequest()
        {
        }

        public DescribeMLModelsActionRequest(string nextToken)
        {
            NextToken = nextToken;
        }
        #endregion

        public override void SetupRequest(string region)
        {
            ServiceName = "machinelearning";
            HttpMethod = HttpVerb.POST;
            Headers["X-Amz-Target"] = "AmazonML_20141212.DescribeMLModels";
            Headers["Content-Type"] = "application/x-amz-json-1.1";

            string content;
            // Null and empty tokens both send an empty JSON object. A token abc sends
            // {"NextToken":"abc"}.
            if (string.IsNullOrEmpty(NextToken))
            {
                content = "{}";
            } 
            else
            {
                content = "{\"NextToken\":\"" + NextToken + "\"}";
            }                     

            Content = Encoding.UTF8.GetBytes(content);

            // This comes after ServiceName is set, because the endpoint format uses it.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
