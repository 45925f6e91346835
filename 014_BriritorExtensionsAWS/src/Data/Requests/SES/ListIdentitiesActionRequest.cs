using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.SES
{
    public class ListIdentitiesActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public String NextToken { get; set; }

        /// <summary>
        /// Null and empty both count as unset, so an empty token is never sent and the first page
        /// is requested.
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
            ServiceName = "email";

            HttpMethod = HttpVerb.GET;

            SetupRequestParameters();

            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add(Constants.ACTION, Constants.SES_LIST_IDENTITIES_ACTION);
            Parameters.Add(Constants.VERSION, Constants.SES_LIST_IDENTITIES_VERSION);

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
