/*
 * Builds an IAM ListUsers query sent as a GET, using version 2010-05-08, with an optional Marker.
 * It is sent to a single host whose name contains no region.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;
using System.Xml.Serialization;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS.Data.Requests.IAM
{
    public class ListUsersActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.amazonaws.com";
        public string Marker { get; set; }
        /// <summary>
        /// Null and empty both count as unset, so the request then carries no Marker parameter.
        /// </summary>
        private bool IsMarkerSet => !string.IsNullOrEmpty(Marker);

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "iam";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "ListUsers");
            Parameters.Add("Version", "2010-05-08");

            if (IsMarkerSet)
            {
                Parameters.Add("Marker",Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName);
            Endpoint = new Uri(endpoint);
        }
    }
}
