/*
 * Reads an instance's placement section into a Placement with availability zone, group name,
 * tenancy, affinity and host id, all copied as plain strings without any parsing.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class PlacementUnmarshaller : IUnmarshaller<Placement, IDictionary<string, object>>
    {
        public Placement Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new Placement();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            // Returns null for a null source; InstanceUnmarshaller calls this only after finding a
            // placement entry.
            if (sourceDictionary == null)
            {
                return default(Placement);
            }

            result.AvailabilityZone = (dictionary["availabilityZone"] as string);
            result.GroupName = (dictionary["groupName"] as string);
            result.Tenancy = (dictionary["tenancy"] as string);
            result.Affinity = (dictionary["affinity"] as string);
            result.HostId = (dictionary["hostId"] as string);
            return result;
        }
    }
}
