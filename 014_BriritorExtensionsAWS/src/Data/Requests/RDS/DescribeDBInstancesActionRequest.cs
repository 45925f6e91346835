/*
 * Builds an RDS DescribeDBInstances query as a GET with Action and Version parameters and an XML
 * response. A caller may set Marker before SetupRequest to carry a paging marker. SetupRequest
 * fills the parameters and then builds the regional endpoint.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.RDS
{
    public class DescribeDBInstancesActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";


        #region Public Methods

        public string Marker { get; set; }

        #endregion

        #region PrivateProperties

        /// <summary>
        /// True when Marker holds at least one character. Null and empty both count as unset.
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

        public DescribeDBInstancesActionRequest()
        { }

        #endregion


        public override void SetupRequest(string region)
        {
            ServiceName = "rds";
            HttpMethod = HttpVerb.GET;
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "DescribeDBInstances");
            Parameters.Add("Version", "2014-10-31");

            // Marker is added only when set, so a first request carries just Action and Version.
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
