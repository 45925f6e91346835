/*
 * Builds a POST request for the import/export service's ListJobs action, sent as form-encoded
 * parameters and answered in XML. SetupRequest sets the service name, adds the action parameters,
 * then formats the endpoint from that name.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.ImportExport
{
    public class ListJobsActionRequests : ServiceActionRequest
    {
        protected override string EndpointTemplate => "https://{0}.amazonaws.com";

        public override HttpResponseType ResponseType
        {
            get
            {
                return HttpResponseType.XML;
            }
        }


        #region Constructor
        public ListJobsActionRequests()
        {
        }

        #endregion

        public override void SetupRequest(string region)
        {
            ServiceName = "importexport";
            HttpMethod = HttpVerb.POST;
            SetupRequestParameters();
            SetupRequestEndpoint();
        }

        private void SetupRequestParameters()
        {
            Parameters.Add("Action", "ListJobs");
            Parameters.Add("Version", "2010-06-01");
        }

        private void SetupRequestEndpoint()
        {
            string endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName);
            Headers["Content-Type"] = "application/x-www-form-urlencoded; charset=utf-8";
            Endpoint = new Uri(endpoint);
        }
    }
}
