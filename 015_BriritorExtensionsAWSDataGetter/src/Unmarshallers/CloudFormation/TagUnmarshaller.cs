using Briritor.Extensions.AWSDataGetter.Data.Models;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.CloudFormation
{
    /// <summary>
    /// Maps one CloudFormation tag entry (Key and Value) and adds the owning resource's id and
    /// type, which are fixed when this unmarshaller is constructed. A null source gives null.
    /// </summary>
    public class TagUnmarshaller : IUnmarshaller<Tag, IDictionary<string, object>>
    {
        private readonly string _resourceId;
        private readonly string _resourceType;

        public TagUnmarshaller(string resourceId, string resourceType)
        {
            _resourceId = resourceId;
            _resourceType = resourceType;
        }

        public Tag Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            if (sourceDictionary == null) return null;

            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var tag = new Tag(_resourceId, _resourceType);
            tag.Key = sourceSearchDictionary["Key"] as string;
            tag.Value = sourceSearchDictionary["Value"] as string;

            return tag;
        }
    }
}
