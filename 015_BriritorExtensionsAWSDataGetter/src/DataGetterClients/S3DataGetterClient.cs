/*
 * Collects S3 data through an IS3Client. It fetches one unpaged bucket list with its owner, and
 * for a single bucket its tagging, location, encryption, public access block and versioning. Each
 * per-bucket method reads "BucketName" from the request parameters into a shared field and returns
 * null when no name is available. Otherwise it sends one request, saves the response through the
 * base class, unmarshals it and copies the result into a data object. Tagging, encryption and
 * public access block turn their not-found exception into an empty result. Location and versioning
 * let every exception propagate.
 */
namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    using System.Collections.Generic;


    using Briritor.Extensions.AWSDataGetter.Data;
    using Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;
    using Briritor.Extensions.AWS.Clients.Interfaces;
    using Briritor.Extensions.AWS.Data;
    using Briritor.Extensions.AWS.Data.Requests.S3;
    using Briritor.Extensions.AWS.Exceptions;
    using Briritor.Extensions.Helpers;
    using AWSDataGetter.Data.Response.S3;
    using AWSDataGetter.Data.Models.S3;

    /// <summary>
    /// The aws data getter client implementation for S3 service
    /// </summary>
    public class S3DataGetterClient : DataGetterClient
    {
        /// <summary>
        /// The S3 client implementation
        /// </summary>
        private IS3Client _client;

        /// <summary>
        /// The bucket name
        /// </summary>
        private string _bucketName;

        /// <summary>
        /// Initializes a new instance of the <see cref="S3DataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        public S3DataGetterClient(IDataGetterRequest request, IS3Client client)
            : base(request)
        {
            this._client = client;
            // Every per-bucket method reads "BucketName" from Parameters, so the copy must happen
            // here.
            this.Parameters = request.Parameters;
        }

        /// <summary>
        /// Lists the buckets.
        /// </summary>
        /// <returns></returns>
        public ListBucketsData ListBuckets()
        {
            // The request is built with no arguments and sent once; no marker or token is carried
            // forward.
            ListBucketsActionRequest req = new ListBucketsActionRequest();
            return ListBuckets(req);
        }

        /// <summary>
        /// Lists the buckets.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private ListBucketsData ListBuckets(ListBucketsActionRequest request)
        {
            IHttpWebResponse resp = null;
            ListBucketsData helper = new ListBucketsData();
            try
            {
                // Only one response is ever open in this method, so there is no
                // close-before-replace step as in paged clients.
                resp = this._client.ListBuckets(request);
                // GetResponseStream is passed as a method group. The unmarshal call below receives
                // no stream, so this save must come first.
                this.SaveResponseDataToFile(resp.GetResponseStream);
                ListBucketsResponse r = this.UnmarshallXmlResponseData<ListBucketsResponse>(new ListBucketsUnmarshaller());
                helper.Buckets.AddRange(r.Buckets);
                // Owner is copied as a single value next to the appended bucket list.
                helper.Owner = r.Owner;

                return helper;
            }
            finally
            {
                // Closes and disposes the response whether unmarshalling succeeded or threw.
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the bucket tags.
        /// </summary>
        /// <returns></returns>
        public GetBucketTaggingData GetBucketTagging()
        {
            // A name found in the parameters overwrites _bucketName. If the key is absent, the
            // name left by an earlier call on this instance is reused.
            if (Parameters.TryGetValue("BucketName", out object bucketName))
            {
                _bucketName = bucketName.ToString();
            }

            // A null or empty name returns null, unlike the empty object returned when a tag set
            // is not found.
            if (string.IsNullOrEmpty(_bucketName))
            {
                return null;
            }

            GetBucketTaggingActionRequest req = new GetBucketTaggingActionRequest(_bucketName);
            return GetBucketTagging(req);
        }

        /// <summary>
        /// Gets the bucket tags.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private GetBucketTaggingData GetBucketTagging(GetBucketTaggingActionRequest request)
        {
            IHttpWebResponse resp = null;
            GetBucketTaggingData helper = new GetBucketTaggingData();
            try
            {
                resp = this._client.GetBucketTagging(request);
                this.SaveResponseDataToFile(resp.GetResponseStream);
                // This is the only unmarshaller in this class that is given a request value, the
                // bucket name.
                GetBucketTaggingResponse r = this.UnmarshallXmlResponseData<GetBucketTaggingResponse>(new GetBucketTaggingUnmarshaller(request.BucketName));
                // Tags are appended. If the exception below is raised before this line runs, the
                // helper's tag list stays empty.
                helper.Tags.AddRange(r.Tags);
            }
            catch (AWSTagsNotFoundException)
            {
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }

            // Also reached after AWSTagsNotFoundException is caught, so the caller gets an empty
            // tag list rather than null. Any other exception propagates once the finally block has
            // run.
            return helper;
        }

        /// <summary>
        /// Gets the bucket location.
        /// </summary>
        /// <returns></returns>
        public GetBucketLocationData GetBucketLocation()
        {
            // Same rule as GetBucketTagging: the parameter overwrites _bucketName when present,
            // and an earlier value is reused when it is absent.
            if (Parameters.TryGetValue("BucketName", out object bucketName))
            {
                _bucketName = bucketName.ToString();
            }

            // A null or empty name returns null before any request is sent.
            if (string.IsNullOrEmpty(_bucketName))
            {
                return null;
            }

            GetBucketLocationActionRequest req = new GetBucketLocationActionRequest(_bucketName);
            return GetBucketLocation(req);
        }

        /// <summary>
        /// Gets the bucket location.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private GetBucketLocationData GetBucketLocation(GetBucketLocationActionRequest request)
        {
            IHttpWebResponse resp = null;
            GetBucketLocationData helper = new GetBucketLocationData();
            try
            {
                // No exception is caught here, so a failed call propagates to the caller after the
                // finally block.
                resp = this._client.GetBucketLocation(request);
                this.SaveResponseDataToFile(resp.GetResponseStream);
                GetBucketLocationResponse r = this.UnmarshallXmlResponseData<GetBucketLocationResponse>(new GetBucketLocationUnmarshaller());
                // Only the location value is copied into the returned object.
                helper.Location = r.Location;

                return helper;
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the bucket encryption.
        /// </summary>
        /// <returns></returns>
        public GetBucketEncryptionData GetBucketEncryption()
        {
            // Reads and stores the bucket name the same way as the other per-bucket methods.
            if (Parameters.TryGetValue("BucketName", out object bucketName))
            {
                _bucketName = bucketName.ToString();
            }

            // A null or empty name returns null before any request is sent.
            if (string.IsNullOrEmpty(_bucketName))
            {
                return null;
            }

            GetBucketEncryptionActionRequest req = new GetBucketEncryptionActionRequest(_bucketName);
            return GetBucketEncryption(req);
        }

        /// <summary>
        /// Gets the bucket encryption.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private GetBucketEncryptionData GetBucketEncryption(GetBucketEncryptionActionRequest request)
        {
            IHttpWebResponse resp = null;
            GetBucketEncryptionData helper = new GetBucketEncryptionData();
            try
            {
                resp = this._client.GetBucketEncryption(request);
                this.SaveResponseDataToFile(resp.GetResponseStream);
                // Uses UnmarshallResponseData rather than UnmarshallXmlResponseData, as the public
                // access block and versioning methods also do.
                GetBucketEncryptionResponse r = this.UnmarshallResponseData<GetBucketEncryptionResponse>(new GetBucketEncryptionUnmarshaller());
                // Rules is assigned, not appended, so it keeps the helper's default when
                // AWSEncryptionNotFoundException is caught.
                helper.Rules = r.Rules;
            }
            catch (AWSEncryptionNotFoundException)
            {
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }

            // When no encryption configuration is found, the caller gets a non-null object with
            // default Rules.
            return helper;
        }

        /// <summary>
        /// Gets the block public access.
        /// </summary>
        /// <returns></returns>
        public GetPublicAccessBlockData GetPublicAccessBlock()
        {
            // Reads and stores the bucket name the same way as the other per-bucket methods.
            if (Parameters.TryGetValue("BucketName", out object bucketName))
            {
                _bucketName = bucketName.ToString();
            }

            // A null or empty name returns null before any request is sent.
            if (string.IsNullOrEmpty(_bucketName))
            {
                return null;
            }

            GetPublicAccessBlockActionRequest req = new GetPublicAccessBlockActionRequest(_bucketName);
            return GetPublicAccessBlock(req);
        }

        /// <summary>
        /// Gets the block public access.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private GetPublicAccessBlockData GetPublicAccessBlock(GetPublicAccessBlockActionRequest request)
        {
            IHttpWebResponse resp = null;
            GetPublicAccessBlockData helper = new GetPublicAccessBlockData();
            try
            {
                resp = this._client.GetPublicAccessBlock(request);
                this.SaveResponseDataToFile(resp.GetResponseStream);
                GetPublicAccessBlockResponse r = this.UnmarshallResponseData<GetPublicAccessBlockResponse>(new GetPublicAccessBlockUnmarshaller());
                // Configuration keeps its default when AWSPubAccessBlockConfigNotFoundException is
                // caught.
                helper.Configuration = r.Configuration;
            }
            catch (AWSPubAccessBlockConfigNotFoundException)
            {
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }

            // Returns a non-null object after a caught not-found exception; other exceptions
            // propagate.
            return helper;
        }

        /// <summary>
        /// Gets the bucket versioning.
        /// </summary>
        /// <returns></returns>
        public GetBucketVersioningData GetBucketVersioning()
        {
            // Reads and stores the bucket name the same way as the other per-bucket methods.
            if (Parameters.TryGetValue("BucketName", out object bucketName))
            {
                _bucketName = bucketName.ToString();
            }

            // A null or empty name returns null before any request is sent.
            if (string.IsNullOrEmpty(_bucketName))
            {
                return null;
            }

            GetBucketVersioningActionRequest req = new GetBucketVersioningActionRequest(_bucketName);
            return GetBucketVersioning(req);
        }

        /// <summary>
        /// Gets the bucket versioning.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private GetBucketVersioningData GetBucketVersioning(GetBucketVersioningActionRequest request)
        {
            IHttpWebResponse resp = null;
            GetBucketVersioningData helper = new GetBucketVersioningData();
            try
            {
                // No exception is caught here, unlike the tagging, encryption and public access
                // block calls.
                resp = this._client.GetBucketVersioning(request);
                this.SaveResponseDataToFile(resp.GetResponseStream);
                GetBucketVersioningResponse r = this.UnmarshallResponseData<GetBucketVersioningResponse>(new GetBucketVersioningUnmarshaller());
                // Only the versioning value is copied into the returned object.
                helper.Versioning = r.Versioning;

                return helper;
            }
            finally
            {
                // Closes and disposes the single response, including when the call or
                // unmarshalling throws.
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }
        }
    }
}
