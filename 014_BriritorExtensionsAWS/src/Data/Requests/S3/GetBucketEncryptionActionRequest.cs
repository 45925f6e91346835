/*
 * Builds the GET request for a bucket's encryption sub-resource. The constructor stores the bucket
 * name as ResourcePath. SetupRequest adds an "encryption" parameter with an empty value and sets
 * UseQueryParameters. It then builds the endpoint from the service name, the region and that path.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    public class GetBucketEncryptionActionRequest : ServiceActionRequest
    {
        public String BucketName { get; set; }

        protected override string EndpointTemplate => Constants.REQUEST_ENDPOINT_TEMPLATE_S3_COMMON;

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public GetBucketEncryptionActionRequest(String bucketName)
        {
            BucketName = bucketName;
            ResourcePath = BucketName;
        }

        public override void SetupRequest(string region)
        {
            ServiceName = "s3";

            HttpMethod = HttpVerb.GET;
            UseQueryParameters = true;

            Parameters.Add("encryption", "");

            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(String region)
        {
            string endpoint = string.Empty;

            if (region.Equals(Constants.DEFAULT_REGION))
            {
                endpoint = string.Format(CultureInfo.InvariantCulture

                                         , Constants.REQUEST_ENDPOINT_TEMPLATE_NO_REGION
                                         , ServiceName);
            }
            else
            {
                endpoint = string.Format(CultureInfo.InvariantCulture,
                                         EndpointTemplate,
                                          ServiceName,
                                          region);
            }

            endpoint = endpoint + "/" + ResourcePath;

            Endpoint = new Uri(endpoint);
        }
    }
}
