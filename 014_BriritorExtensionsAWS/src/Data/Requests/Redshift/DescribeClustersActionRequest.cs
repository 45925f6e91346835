/*
 * Builds a Redshift DescribeClusters query as a GET with Action and Version parameters and an XML
 * response. If a caller sets Marker before SetupRequest, it adds a paging parameter. The endpoint
 * is then formatted from the service name and region.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Redshift
{
    public class DescribeClustersActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";

        #region Public Methods

        public string Marker { get; set; }

        #endregion

        #region PrivateProperties

        /// <summary>
        /// A null or empty Marker counts as unset.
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
        public override HttpResponseType ResponseType => HttpResponseType.XML;

        #region Constructor
        public DescribeClustersActionRequest()
        { }

        #endregion


        public override void SetupRequest(string region)
        {
            ServiceName = "redshift";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            // The endpoint comes last because it is formatted from the ServiceName set at the top.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeClusters");
            Parameters.Add("Version", "2012-12-01");

            // Without a marker, the query carries only Action and Version.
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
