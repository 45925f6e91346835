/*
 * Prepares a Device Farm ListDevices call as a JSON-protocol POST with a JSON response.
 * SetupRequest first sets the service name, the verb and the headers, then writes a JSON body that
 * holds the page token when one is set. Finally it adds query parameters and formats the endpoint
 * from ServiceName and the region.
 */
using System;
using System.Globalization;
using System.Text;
using Briritor.Extensions.Helpers;


namespace Briritor.Extensions.AWS.Data.Requests.DeviceFarm
{
    public class ListDevicesActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate
        {
            get
            {
                return "https://{0}.{1}.amazonaws.com";
            }
        }

        public string NextToken
        {
            get; set;
        }

        /// <summary>
        /// Null and empty tokens are treated alike, so neither is written to the body or added as a
        /// query parameter.
        /// </summary>
        private bool IsNextTokenSet
        {
            get
            {
                if (String.IsNullOrEmpty(NextToken))
                    return false;
                else
                    return true;
            }
        }

        public override HttpResponseType ResponseType
        {
            get { return HttpResponseType.JSON; }
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "devicefarm";
            HttpMethod = HttpVerb.POST;
            // The target header picks the ListDevices operation, and the Content-Type on the next
            // line marks the body as JSON protocol 1.1.
            Headers["X-Amz-Target"] = "DeviceFarm_20150623.ListDevices";
            Headers["Content-Type"] = "application/x-amz-json-1.1";
            // The body is an empty JSON object, or carries the page token when one is set; the
            // token is also added as a query parameter.
            Content = Encoding.UTF8.GetBytes(IsNextTokenSet ? "{\"nextToken\":" + JsonHelper.SerializeObject(NextToken) + "}" : "{}");
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "ListDevices");
            this.Parameters.Add("Version", "2015-06-23");
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            // {0} takes ServiceName and {1} takes the region, formatted the same way under any
            // culture.
            string url = String.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
