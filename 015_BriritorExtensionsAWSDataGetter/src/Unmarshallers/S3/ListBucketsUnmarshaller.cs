/*
 * Turns a parsed ListAllMyBucketsResult dictionary into a ListBucketsResponse. Each bucket goes
 * through BucketUnmarshaller and the owner goes through OwnerUnmarshaller. When a checked level is
 * missing or is not a dictionary, the response built so far is returned.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Response.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class ListBucketsUnmarshaller : IUnmarshaller<ListBucketsResponse, IDictionary<string, object>>
{
    public ListBucketsResponse Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var buckets = new List<Bucket>();
        var response = new ListBucketsResponse();
        var bucketUnmarshaller = new BucketUnmarshaller();
        var ownerUnmarshaller = new OwnerUnmarshaller();

        if (!sourceDictionary.TryGetValue("ListAllMyBucketsResult", out var res))
            return response;

        var responseBody = res as Dictionary<string, object>;
        if (responseBody == null)
            return response;

        if (!responseBody.TryGetValue("Buckets", out res))
            return response;

        var allBuckets = res as Dictionary<string, object>;
        if (allBuckets == null)
            return response;

        // Bucket is an object[] when several buckets are listed and a single dictionary when there
        // is one. An entry that is not a dictionary is cast to null, and BucketUnmarshaller then
        // returns null, which is added as it is.
        if (allBuckets["Bucket"] is object[])
        {
            foreach (var bucket in (object[]) allBuckets["Bucket"])
                buckets.Add(bucketUnmarshaller.Unmarshall(bucket as Dictionary<string, object>));
        }
        else
        {
            var bucket = allBuckets["Bucket"] as Dictionary<string, object>;
            buckets.Add(bucketUnmarshaller.Unmarshall(bucket));
        }

        response.Buckets.AddRange(buckets);

        // Buckets are stored before the Owner check, so a reply without Owner still carries them.
        if (!responseBody.TryGetValue("Owner", out res))
            return response;

        response.Owner = ownerUnmarshaller.Unmarshall(res as Dictionary<string, object>);

        return response;
    }
}
