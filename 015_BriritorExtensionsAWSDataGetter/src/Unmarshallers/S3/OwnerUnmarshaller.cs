/*
 * Maps an owner dictionary to an Owner with its ID and DisplayName; a null dictionary yields null,
 * and non-string values become null through the as-casts.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class OwnerUnmarshaller : IUnmarshaller<Owner, IDictionary<string, object>>
{
    public Owner Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var result = new Owner();
        var source = new SafeSearchDictionary<string, object>(sourceDictionary);

        if (sourceDictionary == null)
            return null;

        result.ID = source["ID"] as string;
        result.DisplayName = source["DisplayName"] as string;

        return result;
    }
}
