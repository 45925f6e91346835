using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.SNS
{
    public class ListSubscriptionsActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public String NextToken { get; set; }

        /// <summary>
        /// Treats null and empty the same way, so a blank token leaves the NextToken parameter out
        /// altogether.
        /// </summary>
        private Boolean IsNextTokenSet
        {
            get
            {
                if (string.IsNullOrEmpty(NextToken))
                {
                    return false;
                }
                return true;
            }
        }

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "sns";

            HttpMethod = HttpVerb.GET;

            SetupRequestParameters();

            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add(Constants.ACTION, Constants.SNS_LIST_SUBSCRIPTIONS_ACTION);
            Parameters.Add(Constants.VERSION, Constants.SNS_LIST_SUBSCRIPTIONS_VERSION);

            if (IsNextTokenSet)
            {
                Parameters.Add(Constants.REQUEST_NEXT_TOKEN, NextToken);
            }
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
