/*
 * Extracts a bucket's tags from a parsed tagging reply. The bucket name given at construction is
 * passed as the resource id to the inherited GetTags helper.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Response.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class GetBucketTaggingUnmarshaller : AmazonServiceResponseUnmarshaller,
    IUnmarshaller<GetBucketTaggingResponse, IDictionary<string, object>>
{
    public GetBucketTaggingUnmarshaller(string bucketName)
    {
        BucketName = bucketName;
    }

    protected string BucketName { get; set; }

    public GetBucketTaggingResponse Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var tags = new List<Tag>();
        var response = new GetBucketTaggingResponse();

        // If the Tagging value is null or is not a dictionary, an empty response is returned.
        if (!(sourceDictionary["Tagging"] is Dictionary<string, object> taggingContent))
            return response;

        var tagSet = taggingContent["TagSet"];
        // This check only returns early for a TagSet key mapped to null; a Tagging dictionary
        // without that key makes the indexer throw KeyNotFoundException.
        if (tagSet == null)
            return response;

        tags = GetTags(tagSet, BucketName, "AWS_S3_BUCKET");
        response.Tags.AddRange(tags);

        return response;
    }
}
