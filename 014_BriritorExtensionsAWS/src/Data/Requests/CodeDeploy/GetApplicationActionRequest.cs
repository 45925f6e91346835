/*
 * Builds a CodeDeploy GetApplication request for one application, sent as a JSON-protocol POST
 * with a JSON response. SetupRequest sets the service name, the verb, and the target and
 * content-type headers, and writes the JSON body that names the application. It then adds query
 * parameters and formats the regional endpoint.
 */
using System;
using System.Globalization;
using System.Text;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS.Data.Requests.CodeDeploy
{
    public class GetApplicationActionRequest : ServiceActionRequest
    {
        /// <summary>
        /// The application name can be set only here, because its property is private.
        /// </summary>
        public GetApplicationActionRequest(string appName)
        {
            ApplicationName = appName;
        }

        public override HttpResponseType ResponseType
        {
            get { return HttpResponseType.JSON; }
        }

        protected override string EndpointTemplate
        {
            get { return "https://{0}.{1}.amazonaws.com"; }
        }

        public string NextToken
        {
            get; set;
        }

        /// <summary>
        /// Read only by SetupRequest, which writes it into the body.
        /// </summary>
        private string ApplicationName
        {
            get; set;
        }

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

        public override void SetupRequest(string region)
        {
            ServiceName = "codedeploy";
            HttpMethod = HttpVerb.POST;
            // In the JSON protocol, this header names the operation the service runs, rather than
            // a query Action.
            Headers["X-Amz-Target"] = "CodeDeploy_20141006.GetApplication";
            Headers["Content-Type"] = "application/x-amz-json-1.1";
            // The name is JSON escaped, so a quote or backslash in it stays inside the string
            // value. A null name gives an empty string value.
            string content = String.Format(CultureInfo.InvariantCulture, "{{\"applicationName\": {0}}}", JsonHelper.SerializeObject(ApplicationName ?? String.Empty));
            // Content holds UTF-8 bytes, so non-ASCII characters in the name are encoded as
            // multi-byte sequences.
            Content = Encoding.UTF8.GetBytes(content);
            SetupRequestParameters();
            SetupRequestEndpoint(region);
        }

        private void SetupRequestParameters()
        {
            this.Parameters.Add("Action", "ListApplications");
            this.Parameters.Add("Version", "2014-10-06");
            // The page token becomes a query parameter only when it is non-empty.
            if (IsNextTokenSet)
            {
                this.Parameters.Add("NextToken", NextToken);
            }
        }

        private void SetupRequestEndpoint(string region)
        {
            string url = String.Format(
                CultureInfo.InvariantCulture,
                this.EndpointTemplate, ServiceName, region);
            this.Endpoint = new Uri(url);
        }
    }
}
