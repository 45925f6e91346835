/*
 * Builds a Route 53 GET request whose path points at the hosted zone list, with an XML response
 * and no Action parameter. SetupRequest sets the service name and path, adds Marker when set, then
 * builds a regional host and appends the path.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Route53
{
    public class ListDomainsActionRequest : ServiceActionRequest
    {

        #region Protected Methods

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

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
        public ListDomainsActionRequest()
        {
        }

        #endregion

        public override void SetupRequest(string region)
        {
            ServiceName = "route53";
            HttpMethod = HttpVerb.GET;
            // This path already starts with a slash, so the endpoint code appends it with no
            // separator.
            ResourcePath = "/2013-04-01/hostedzone";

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
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region); ;

            // Adding a slash here would double it, because ResourcePath already begins with one.
            if (IsResourcePathSet)
            {
                endpoint += ResourcePath;
            }

            Endpoint = new Uri(endpoint);
        }
    }
}
