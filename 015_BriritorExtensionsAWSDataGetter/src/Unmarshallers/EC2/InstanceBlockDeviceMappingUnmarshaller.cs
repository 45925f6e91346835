/*
 * Converts one block-device entry of a running instance into an InstanceBlockDeviceMapping,
 * copying the device name and delegating the nested ebs section to
 * EbsInstanceBlockDeviceUnmarshaller; GetInstanceBlockDeviceMappings calls it for each item.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstanceBlockDeviceMappingUnmarshaller : IUnmarshaller<InstanceBlockDeviceMapping, IDictionary<string, object>>
    {
        public InstanceBlockDeviceMapping Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new InstanceBlockDeviceMapping();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var ebsInstanceBlockDeviceUnmarshaller = new EbsInstanceBlockDeviceUnmarshaller();

            if (sourceDictionary == null)
            {
                return default(InstanceBlockDeviceMapping);
            }

            result.DeviceName = (dictionary["deviceName"] as string);
            // The ebs entry is handed over without a presence check; the as-cast yields null when
            // the entry is not a Dictionary<string, object>.
            result.Ebs = ebsInstanceBlockDeviceUnmarshaller.Unmarshall((dictionary["ebs"] as Dictionary<string, object>));
            return result;
        }
    }
}
