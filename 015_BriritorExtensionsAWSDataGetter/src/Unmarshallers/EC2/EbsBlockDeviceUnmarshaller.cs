/*
 * Turns one EBS block device dictionary into an EbsBlockDevice. Text values are read by key, and
 * the flags and numbers are converted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class EbsBlockDeviceUnmarshaller : IUnmarshaller<EbsBlockDevice, IDictionary<string, object>>
    {
        public EbsBlockDeviceUnmarshaller()
        {
        }

        public EbsBlockDevice Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var item = new EbsBlockDevice();

            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);


            // A null source gives a null device, which BlockDeviceMappingUnmarshaller stores in
            // Ebs.
            if (sourceDictionary == null)
                return null;


            item.DeleteOnTermination =
                Convert.ToBoolean(dictionary["deleteOnTermination"] as string, CultureInfo.InvariantCulture);
            item.Encrypted = Convert.ToBoolean(dictionary["encrypted"] as string, CultureInfo.InvariantCulture);
            // Convert.ToInt32 on a null string gives 0 and Convert.ToBoolean on null gives false,
            // but text such as "abc" throws a FormatException.
            item.Iops = Convert.ToInt32(dictionary["iops"] as string, CultureInfo.InvariantCulture);
            item.SnapshotId = dictionary["snapshotId"] as string;
            item.VolumeSize = Convert.ToInt32(dictionary["volumeSize"] as string, CultureInfo.InvariantCulture);
            item.VolumeType = dictionary["volumeType"] as string;
            return item;
        }
    }
}
