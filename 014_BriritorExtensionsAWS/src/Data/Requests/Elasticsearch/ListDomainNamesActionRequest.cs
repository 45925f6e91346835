/*
 * Builds an Elasticsearch domain listing as a GET with no body or parameters. The regional es host
 * plus the fixed resource path forms the endpoint.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.Elasticsearch
{
    public class ListDomainNamesActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public override void SetupRequest(string region)
        {
            ServiceName = "es";
            HttpMethod = HttpVerb.GET;
            ResourcePath = "2015-01-01/domain";
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region) + "/" + ResourcePath;
            Endpoint = new Uri(endpoint);
        }
    }
}
