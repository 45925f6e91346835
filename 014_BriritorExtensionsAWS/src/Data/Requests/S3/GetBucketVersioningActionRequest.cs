/*
 * Builds an S3 GET for a bucket's versioning sub-resource with an XML response. The bucket name
 * becomes ResourcePath at construction. SetupRequest adds the versioning key and joins a host
 * chosen by region with that path.
 */
using System;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.S3
{
    public class GetBucketVersioningActionRequest : ServiceActionRequest
    {
        public string BucketName { get; set; }

        protected override string EndpointTemplate => "https://{0}-{1}.amazonaws.com";

        #region Constructor
        public GetBucketVersioningActionRequest(string bucketName)
        {
            BucketName = bucketName;
            // Set only here, so setting BucketName afterwards leaves the path unchanged.
            ResourcePath = BucketName;
        }

        #endregion

        public override HttpResponseType ResponseType => HttpResponseType.XML;

        public override void SetupRequest(string region)
        {
            ServiceName = "s3";
            HttpMethod = HttpVerb.GET;
            UseQueryParameters = true;
            Parameters.Add("versioning", "");
            SetupRequestEndpoint(region);
        }

        private void SetupRequestEndpoint(string region)
        {
            string endpoint = string.Empty;
            
            if (region.Equals("us-east-1"))
            {
                endpoint = string.Format(CultureInfo.InvariantCulture, "https://{0}.amazonaws.com",ServiceName);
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
