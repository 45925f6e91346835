/*
 * Builds an ElastiCache ListTagsForResource query sent as a GET. Its Parameters carry the action,
 * the version and the resource name given to the constructor. The endpoint is the elasticache host
 * for the region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.ElastiCache
{
    public class ListTagsForResourceActionRequest : ServiceActionRequest
    {
        // Parameters

        private string _amazonResourceName;

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public string AmazonResourceName { get { return _amazonResourceName; } set { _amazonResourceName = value; } }

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        /// <summary>
        /// The name is stored as given and is read only when SetupRequest fills ResourceName, so
        /// assigning AmazonResourceName afterward still changes the query.
        /// </summary>
        public ListTagsForResourceActionRequest(string amazonResourceName)
        {
            AmazonResourceName = amazonResourceName;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "elasticache";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "ListTagsForResource");
            Parameters.Add("Version", "2015-02-02");
            // This entry is added even when the name is null or empty; no check guards it.
            Parameters.Add("ResourceName", AmazonResourceName);
        }
        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
