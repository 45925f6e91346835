/*
 * Builds an ElastiCache DescribeCacheClusters query sent as a GET, using version 2015-02-02. It
 * adds Marker only when one is set, and then points the endpoint at the elasticache host for the
 * region passed to SetupRequest.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWS.Data.Requests.ElastiCache
{
    public class DescribeCacheClustersActionRequest : ServiceActionRequest
    {
        // Parameters

        public string Marker { get; set; }
        /// <summary>
        /// Null and empty both count as unset, so the request then carries no Marker parameter.
        /// </summary>
        private bool IsMarkerSet => !string.IsNullOrEmpty(Marker);

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "elasticache";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeCacheClusters");
            Parameters.Add("Version", "2015-02-02");

            if (IsMarkerSet)
            {
                Parameters.Add("Marker", Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
