/*
 * Builds an RDS ListTagsForResource query as a GET with an XML response, naming the resource whose
 * tags are read. The name comes from the constructor or the setter. SetupRequest adds the Action,
 * Version and ResourceName parameters, then builds the regional endpoint.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.RDS
{
    public class ListTagsForResourceActionRequest : ServiceActionRequest
    {

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        private string _amazonResourceName;

        public string AmazonResourceName
        {
            get
            {
                return _amazonResourceName;
            }
            set
            {
                _amazonResourceName = value;
            }
        }

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public ListTagsForResourceActionRequest(string amazonResourceName)
        {
            AmazonResourceName = amazonResourceName;
        }


        public override void SetupRequest(string region)
        {
            ServiceName = "rds";
            HttpMethod = HttpVerb.GET;
            // Parameters go first, then the endpoint, which reads the ServiceName assigned just
            // above.
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "ListTagsForResource");
            Parameters.Add("Version", "2014-10-31");
            // Added whatever its value, null included. Nothing here checks it.
            Parameters.Add("ResourceName", AmazonResourceName);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
