/*
 * Turns one block device mapping, given as a string-keyed dictionary, into a BlockDeviceMapping.
 * It reads four fields by key and hands the nested "ebs" dictionary to EbsBlockDeviceUnmarshaller.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class BlockDeviceMappingUnmarshaller : IUnmarshaller<BlockDeviceMapping, IDictionary<string, object>>
    {
        public BlockDeviceMappingUnmarshaller()
        {
        }

        public BlockDeviceMapping Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var item = new BlockDeviceMapping();

            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            var ebsBlockDeviceUnmarshaller = new EbsBlockDeviceUnmarshaller();

            // A null source gives null rather than an empty mapping.
            if (sourceDictionary == null)
                return null;


            item.DeviceName = dictionary["deviceName"] as string;
            // The "ebs" value is cast with as, so a value that is not a Dictionary<string, object>
            // reaches the nested unmarshaller as null.
            item.Ebs = ebsBlockDeviceUnmarshaller.Unmarshall(dictionary["ebs"] as Dictionary<string, object>);
            item.NoDevice = dictionary["noDevice"] as string;
            item.VirtualName = dictionary["virtualName"] as string;
            return item;

        }
    }
}
