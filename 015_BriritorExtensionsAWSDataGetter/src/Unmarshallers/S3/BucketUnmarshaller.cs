/*
 * Maps one bucket dictionary to a Bucket with its Name and CreationDate; a null dictionary yields
 * null.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class BucketUnmarshaller : IUnmarshaller<Bucket, IDictionary<string, object>>
{
    public Bucket Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var result = new Bucket();
        var source = new SafeSearchDictionary<string, object>(sourceDictionary);

        if (sourceDictionary == null)
            return null;

        result.Name = source["Name"] as string;
        // CreationDate is kept as the raw string and not parsed into a date.
        result.CreationDate = source["CreationDate"] as string;

        return result;
    }
}
