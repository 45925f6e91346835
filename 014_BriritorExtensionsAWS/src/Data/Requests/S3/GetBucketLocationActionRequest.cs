using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    public class GetBucketLocationActionRequest : ServiceActionRequest
    {
        protected override string EndpointTemplate => Constants.REQUEST_ENDPOINT_TEMPLATE_S3_COMMON;

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public GetBucketLocationActionRequest(String bucketName)
        {
            ResourcePath = bucketName;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "s3";

            HttpMethod = HttpVerb.GET;

            Parameters.Add("location", "");

            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(String region)
        {
            string endpoint = string.Empty;

            endpoint = string.Format(CultureInfo.InvariantCulture,
                                     EndpointTemplate,
                                     ServiceName,
                                     region);

            // A null or empty bucket name leaves the path off, so the endpoint is the bare host.
            if(IsResourcePathSet)
            {
                endpoint = endpoint + "/" + ResourcePath;
            }

            Endpoint = new Uri(endpoint);
        }
    }
}
