/*
 * Builds a Glacier vault listing as a GET. It takes the account from the constructor, adds the
 * version header, uses the resource path AccountNo/vaults, and adds a lowercase marker parameter
 * when a Marker is set. The endpoint is the glacier host plus that path.
 */
using Briritor.Extensions.AWS.Data;
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Glacier
{
    public class ListVaultsActionRequest : ServiceActionRequest
    {
        // Parameters

        protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
        public string AccountNo { get; set; }
        public string Marker { get; set; }
        /// <summary>
        /// Null and empty both count as unset, so no marker parameter is added in that case.
        /// </summary>
        private bool IsMarkerSet => !string.IsNullOrEmpty(Marker);

        public override HttpResponseType ResponseType => HttpResponseType.JSON;

        public ListVaultsActionRequest(string accountNo)
        {
            AccountNo = accountNo;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "glacier";
            HttpMethod = HttpVerb.GET;
            Headers["x-amz-glacier-version"] = "2012-06-01";
            ResourcePath = AccountNo+ "/vaults";
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            if (IsMarkerSet)
            {
                // The key is lowercase here, unlike the Marker key used by the query-style
                // requests.
                Parameters.Add("marker", Marker);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = String.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            if(IsResourcePathSet)
            {
                endpoint = endpoint + "/" + this.ResourcePath;
            }
            Endpoint = new Uri(endpoint);
        }
    }
}
