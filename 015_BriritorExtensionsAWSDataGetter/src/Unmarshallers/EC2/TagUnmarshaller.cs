/*
 * Builds Tag models for one resource: the constructor fixes the resource id and type, and each
 * Unmarshall call copies a key/value pair and stamps those two values onto the tag.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class TagUnmarshaller : IUnmarshaller<Data.Models.Tag, IDictionary<string, object>>
    {
        string _resourceId;
        string _resourceType;

        public TagUnmarshaller(string resourceId, string resourceType)
        {
            _resourceId = resourceId;
            _resourceType = resourceType;
        }

        public Data.Models.Tag Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new Data.Models.Tag();
            if(sourceDictionary == null)
            {
                return default(Data.Models.Tag);
            }
            // This reads the raw dictionary, so both the key and value entries must exist; an
            // IDictionary indexer throws KeyNotFoundException for a missing key.
            result.Key = sourceDictionary["key"] as string;
            result.Value = sourceDictionary["value"] as string;

            result.ResourceId = _resourceId;
            result.ResourceType = _resourceType;

            return result;
        }
    }
}
