/*
 * Builds a machine learning DescribeTags call as a POST whose JSON body names a resource id and
 * resource type, with a JSON response. Both values come only from the constructor. SetupRequest
 * writes the headers and body, then formats the regional endpoint.
 */
using System;
using System.Globalization;
using System.Text;

namespace Briritor.Extensions.AWS.Data.Requests.MachineLearning
{
    public class DescribeTagsActionRequest : ServiceActionRequest
    {
        private string _resourceId;
        private string _resourceType;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.JSON;


        public DescribeTagsActionRequest(string resourceId, string resourceType)
        {
            _resourceId = resourceId;
            _resourceType = resourceType;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "machinelearning";
            HttpMethod = HttpVerb.POST;
            Headers["X-Amz-Target"] = "AmazonML_20141212.DescribeTags";
            Headers["Content-Type"] = "application/x-amz-json-1.1";

            // Both keys are always written, whatever their values. Id m1 with type MLModel gives
            // {"ResourceId":"m1","ResourceType":"MLModel"}.
            StringBuilder content = new StringBuilder();
            content.Append("{");
            content.Append("\"ResourceId\":").Append("\"").Append(_resourceId).Append("\"");
            content.Append(",\"ResourceType\":").Append("\"").Append(_resourceType).Append("\"");
            content.Append("}");

            Content = Encoding.UTF8.GetBytes(content.ToString());

            // This is the last step because the endpoint is formatted from the ServiceName set
            // above.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
