/*
 * Builds an S3 GET that addresses a bucket by host name, with an XML response and query parameters
 * turned on. The endpoint is formed from the bucket name plus the service name, with ResourcePath
 * appended when set. The region is not used.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    public class GetBucketObjectActionRequest : ServiceActionRequest
    {
        public string BucketName { get; set; }

        protected override string EndpointTemplate => "https://{0}.amazonaws.com";

        #region Constructor
        public GetBucketObjectActionRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        #endregion

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "s3";
            HttpMethod = HttpVerb.GET;
            UseQueryParameters = true;
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Empty;
            endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, BucketName + "."+ ServiceName);

            if (IsResourcePathSet)
            {
                endpoint = endpoint + "/" + ResourcePath;
            }

            Endpoint = new Uri(endpoint);
        }
    }
}
