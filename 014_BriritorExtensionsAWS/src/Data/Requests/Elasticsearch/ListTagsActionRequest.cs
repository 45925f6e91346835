/*
 * Builds an Elasticsearch tags lookup as a GET on the 2015-01-01/tags path. It adds the domain ARN
 * from the constructor to Parameters under the key arn.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.Elasticsearch
{
    public class ListTagsActionRequest : ServiceActionRequest
    {
        // Parameters

        private string _esDomainArn;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public ListTagsActionRequest(string esDomainArn)
        {
            _esDomainArn = esDomainArn;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "es";
            HttpMethod = HttpVerb.GET;
            ResourcePath = "2015-01-01/tags";
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            // The ARN is added here, inside the endpoint step, so Parameters holds it only after
            // SetupRequest has reached this method.
            Parameters.Add("arn", _esDomainArn);
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region) + "/" + ResourcePath;
            Endpoint = new Uri(endpoint);
        }
    }
}
