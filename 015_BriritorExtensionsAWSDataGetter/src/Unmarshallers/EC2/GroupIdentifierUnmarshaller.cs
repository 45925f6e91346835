/*
 * Turns one security-group entry, held as a string-keyed dictionary, into a GroupIdentifier with
 * its id and name; the group-set helpers call it once per element.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class GroupIdentifierUnmarshaller : IUnmarshaller<GroupIdentifier, IDictionary<string, object>>
    {
        public GroupIdentifier Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new GroupIdentifier();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            // A null source yields null rather than an empty GroupIdentifier.
            if (sourceDictionary == null)
            {
                return default(GroupIdentifier);
            }

            result.GroupId = (dictionary["groupId"] as string);
            result.GroupName = (dictionary["groupName"] as string);
            return result;
        }
    }
}
