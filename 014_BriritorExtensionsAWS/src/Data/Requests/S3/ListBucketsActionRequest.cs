/*
 * Builds an S3 GET that lists buckets, with an XML response and query parameters turned on.
 * SetupRequest sets the service name, adds a lower-case marker parameter when Marker is set, then
 * builds the global S3 endpoint.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    public class ListBucketsActionRequest : ServiceActionRequest
    {
        #region Protected Methods

        protected override string EndpointTemplate => "https://{0}.amazonaws.com";

        #endregion

        #region Public Methods

        public string Marker { get; set; }

        #endregion

        #region PrivateProperties

        private bool IsMarkerSet
        {
            get
            {
                // Null or empty counts as no marker.
                if (string.IsNullOrEmpty(Marker))
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        public override HttpResponseType ResponseType => HttpResponseType.XML;


        #region Constructor

        public ListBucketsActionRequest()
        { }

        #endregion


        public override void SetupRequest(string region)
        {
            ServiceName = "s3";
            HttpMethod = HttpVerb.GET;
            UseQueryParameters = true;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            if (IsMarkerSet)
            {
                // The key here is the lower-case marker, unlike the RDS and Redshift requests.
                Parameters.Add("marker", Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
