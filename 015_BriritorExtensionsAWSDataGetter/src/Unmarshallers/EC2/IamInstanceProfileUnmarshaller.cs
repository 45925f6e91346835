/*
 * Maps an instance's IAM profile dictionary onto an IamInstanceProfile, copying its arn and id
 * strings; InstanceUnmarshaller calls it only when the iamInstanceProfile entry is present.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class IamInstanceProfileUnmarshaller : IUnmarshaller<IamInstanceProfile, IDictionary<string, object>>
    {
        public IamInstanceProfile Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new IamInstanceProfile();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            // A null source gives null instead of an empty profile.
            if (sourceDictionary == null)
            {
                return default(IamInstanceProfile);
            }

            result.Arn = (dictionary["arn"] as string);
            result.Id = (dictionary["id"] as string);
            return result;
        }
    }
}
