/*
 * Builds a Route 53 hosted zone listing as a GET with an XML response. SetupRequest sets the
 * service name and a path without a leading slash, and adds Marker when one is set. It then joins
 * the global host and the path with a slash.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Route53
{
    public class ListHostedZonesActionRequest : ServiceActionRequest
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

        public ListHostedZonesActionRequest()
        { }

        #endregion


        public override void SetupRequest(string region)
        {
            ServiceName = "route53";
            HttpMethod = HttpVerb.GET;
            ResourcePath = "2013-04-01/hostedzone";
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            if (IsMarkerSet)
            {
                // Marker goes out only when it holds at least one character.
                Parameters.Add("Marker", Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName);

            if (IsResourcePathSet)
            {
                // The slash is inserted because ResourcePath has none at its start.
                endpoint = endpoint + "/" + ResourcePath;
            }

            Endpoint = new Uri(endpoint);
        }
    }
}
