/*
 * Builds an S3 GET for a bucket's public access block settings, answered in XML. The constructor
 * sets ResourcePath to the bucket name. SetupRequest adds the publicAccessBlock key, then builds a
 * region-dependent host and appends that path.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    public class GetPublicAccessBlockActionRequest : ServiceActionRequest
    {
        public string BucketName { get; set; }

        protected override string EndpointTemplate => "https://{0}-{1}.amazonaws.com";

        #region Constructor
        public GetPublicAccessBlockActionRequest(string bucketName)
        {
            BucketName = bucketName;
            // Later changes to BucketName do not update this path.
            ResourcePath = BucketName;
        }

        #endregion

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "s3";
            HttpMethod = HttpVerb.GET;
            UseQueryParameters = true;
            Parameters.Add("publicAccessBlock", "");
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Empty;

            if (region.Equals("us-east-1"))
            {
                endpoint = string.Format(CultureInfo.InvariantCulture, "https://{0}.amazonaws.com", ServiceName);
            }
            else
            {
                endpoint = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
            }

            endpoint = endpoint + "/" + ResourcePath;
            Endpoint = new Uri(endpoint);
        }
    }
}
