/*
 * Builds a Route 53 request that lists a hosted zone's record sets, as a GET with an XML response.
 * The zone id from the constructor is placed in the path. Marker, NextRecordName and
 * NextRecordType, set by the caller before SetupRequest, become paging query parameters. The host
 * is global, with no region part.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Route53
{
    public class ListResourceRecordSetsActionRequest : ServiceActionRequest
    {

        #region Protected Methods

        protected override string EndpointTemplate => "https://{0}.amazonaws.com";

        #endregion

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        #region Public Methods

        public string HostedZoneId { get; set; }

        public string Marker { get; set; }

        public string NextRecordName { get; set; }

        public string NextRecordType { get; set; }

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

        #region Constructor

        public ListResourceRecordSetsActionRequest(string hostedZoneId)
        {
            HostedZoneId = hostedZoneId;
        }
        #endregion

        public override void SetupRequest(string region)
        {
            ServiceName = "route53";
            HttpMethod = HttpVerb.GET;
            // Zone id Z1 gives a path ending in hostedzone/Z1/rrset. The id is inserted as given.
            ResourcePath = "2013-04-01/hostedzone/" + HostedZoneId + "/rrset";

            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            if (IsMarkerSet)
            {
                // The marker is sent under the key identifier, not Marker.
                Parameters.Add("identifier", Marker);
            }

            // Name and type go as a pair, keyed on the name alone. A type without a name is not
            // sent.
            if (string.IsNullOrEmpty(NextRecordName) == false)
            {
                Parameters.Add("name", NextRecordName);
                Parameters.Add("type", NextRecordType);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName); ;

            if (IsResourcePathSet)
            {
                // A slash joins host and path, because the path has no leading one.
                endpoint = endpoint + "/" + ResourcePath;
            }

            Endpoint = new Uri(endpoint);
        }
    }
}
