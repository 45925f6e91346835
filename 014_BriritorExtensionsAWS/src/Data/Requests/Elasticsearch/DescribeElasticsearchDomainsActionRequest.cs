/*
 * Builds an Elasticsearch domain-info call as a POST. SetupRequest sets the resource path and the
 * content type, and serializes the constructor's domain-name list into a JSON body under
 * DomainNames. It then appends the resource path to the regional es host to form the endpoint.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.Elasticsearch
{
    public class DescribeElasticsearchDomainsActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        private List<string> _domainNames = new List<string>();
        public List<string> DomainNames => _domainNames;

        /// <summary>
        /// The constructor keeps the caller's list object itself, so names added to that list
        /// before SetupRequest runs end up in the body.
        /// </summary>
        public DescribeElasticsearchDomainsActionRequest(List<string> domainNames)
        {
            _domainNames = domainNames;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "es";
            HttpMethod = HttpVerb.POST;
            ResourcePath = "2015-01-01/es/domain-info";
            Headers["Content-Type"] = "application/x-amz-json-1.1";

            StringBuilder contentBuilder = new StringBuilder();
            contentBuilder.Append("{\"DomainNames\":");
            // For names [a, b] the body becomes {"DomainNames":["a","b"]}.
            contentBuilder.Append(JsonHelper.SerializeObject(DomainNames));
            contentBuilder.Append("}");
            Content = Encoding.UTF8.GetBytes(contentBuilder.ToString());

            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region) + "/" + ResourcePath;
            Endpoint = new Uri(endpoint);
        }
    }
}
