using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    /// <summary>
    /// S3 bucket listing using a virtual-host style endpoint.
    /// </summary>
    public class GetBucketActionRequest : ServiceActionRequest
    {
        public String BucketName { get; set; }

        protected override string EndpointTemplate => Constants.REQUEST_ENDPOINT_TEMPLATE_NO_REGION;

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public GetBucketActionRequest(String bucketName)
        {
            BucketName = bucketName;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "s3";

            HttpMethod = HttpVerb.GET;
            UseQueryParameters = true;

            // The region is passed but not used; the host carries only the bucket.
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(String region)
        {
            string endpoint = string.Empty;

            endpoint = string.Format(CultureInfo.InvariantCulture,
                                     EndpointTemplate,
                                     BucketName + "." + ServiceName);

            Endpoint = new Uri(endpoint);
        }
    }
}
