/*
 * Builds a Redshift DescribeTags query as a GET with an XML response. The only input is an
 * optional Marker set before SetupRequest. That method adds Action and Version, adds Marker when
 * it is set, then formats the regional endpoint.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Redshift
{
    public class DescribeTagsActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        #region Public Methods

        public string Marker { get; set; }

        #endregion

        #region PrivateProperties

        /// <summary>
        /// False for a null or empty Marker, which keeps the parameter out of the query.
        /// </summary>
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

        public DescribeTagsActionRequest()
        { }

        #endregion


        public override void SetupRequest(string region)
        {
            ServiceName = "redshift";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            // Runs after ServiceName is assigned, because the endpoint format reads it.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeTags");
            Parameters.Add("Version", "2012-12-01");

            if (IsMarkerSet)
            {
                Parameters.Add("Marker", Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            Endpoint = new Uri(endpoint);
        }
    }
}
