/*
 * Wraps S3 bucket calls over the shared ServiceClient pipeline: every method passes Region to the
 * request's SetupRequest and then executes it. GetBucketTagging, GetBucketEncryption and
 * GetPublicAccessBlock rethrow a recognised error code found in the message text as a dedicated
 * exception. Those three and GetBucketVersioning turn any other AWSServiceException into a null
 * result, so callers must both check for null and catch the dedicated exceptions.
 */
using System;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.S3;
using Briritor.Extensions.AWS.Exceptions;

namespace Briritor.Extensions.AWS.Clients;

public class S3Client : ServiceClient, IS3Client
{
    public S3Client(string accessKey, string secretKey, string region) : base(accessKey, secretKey, region)
    {
        
    }
    public S3Client(string accessKey, string secretKey) : base(accessKey, secretKey)
    {
    }
    public IHttpWebResponse ListBuckets(ListBucketsActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse GetBucketTagging(GetBucketTaggingActionRequest request)
    {
        request.SetupRequest(Region);
        // Only AWSServiceException is intercepted; other exceptions from the call propagate
        // unchanged.
        try
        {
            return ExecuteServiceCall(request);
        }
        catch (AWSServiceException x)
        {
            // Matching is a substring test on the message, so a message containing NoSuchTagSet
            // becomes AWSTagsNotFoundException; only the message text is carried over, not the
            // original exception.
            if (x.Message.Contains("NoSuchTagSet"))
            {
                throw new AWSTagsNotFoundException(x.Message);
            }
            // Any other AWSServiceException is swallowed and reported to the caller as null.
            return null;
        }
    }

    public IHttpWebResponse GetBucketObject(GetBucketObjectActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse GetBucket(GetBucketActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse GetBucketLocation(GetBucketLocationActionRequest request)
    {
        request.SetupRequest(Region);
        return ExecuteServiceCall(request);
    }

    public IHttpWebResponse GetBucketEncryption(GetBucketEncryptionActionRequest request)
    {
        request.SetupRequest(Region);
        try
        {
            return ExecuteServiceCall(request);
        }
        catch (AWSServiceException x)
        {
            if (x.Message.Contains("ServerSideEncryptionConfigurationNotFoundError"))
            {
                throw new AWSEncryptionNotFoundException(x.Message);
            }
            return null;
        }
    }

    public IHttpWebResponse GetPublicAccessBlock(GetPublicAccessBlockActionRequest request)
    {
        request.SetupRequest(Region);
        try
        {
            return ExecuteServiceCall(request);
        }
        catch (AWSServiceException x)
        {
            if (x.Message.Contains("NoSuchPublicAccessBlockConfiguration"))
            {
                throw new AWSPubAccessBlockConfigNotFoundException(x.Message);
            }
            return null;
        }
    }

    public IHttpWebResponse GetBucketVersioning(GetBucketVersioningActionRequest request)
    {
        request.SetupRequest(Region);
        try
        {
            return ExecuteServiceCall(request);
        }
        catch (AWSServiceException)
        {
            // Versioning has no not-found translation, so every AWSServiceException becomes null.
            return null;
        }
    }
}
