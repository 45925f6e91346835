using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.SQS
{
    /// <summary>
    /// SQS ListQueues call as a query-style GET with an XML response.
    /// </summary>
    public class ListQueuesActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "sqs";

            HttpMethod = HttpVerb.GET;

            // Action and Version are added with Add, so a second SetupRequest on the same instance
            // throws.
            SetupRequestParameters();

            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add(Constants.ACTION, Constants.SQS_LIST_QUEUES_ACTION);
            Parameters.Add(Constants.VERSION, Constants.SQS_LIST_QUEUES_VERSION);
        }

        private void SetupRequestEndpoint(String region)
        {
            String endpoint = string.Format(CultureInfo.InvariantCulture,
                                            EndpointTemplate,
                                            ServiceName,
                                            region);

            Endpoint = new Uri(endpoint);
        }
    }
}
