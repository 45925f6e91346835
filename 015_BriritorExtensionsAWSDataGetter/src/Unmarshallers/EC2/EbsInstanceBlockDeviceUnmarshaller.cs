/*
 * Turns one instance block device dictionary into an EbsInstanceBlockDevice. Attach time, status
 * and volume id are copied as strings, and the delete-on-termination flag is converted to a
 * boolean.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class EbsInstanceBlockDeviceUnmarshaller : IUnmarshaller<EbsInstanceBlockDevice, IDictionary<string, object>>
    {
        public EbsInstanceBlockDeviceUnmarshaller()
        {

        }

        public EbsInstanceBlockDevice Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var item = new EbsInstanceBlockDevice();

            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source gives null instead of an empty device.
            if (sourceDictionary == null)
                return null;


            item.AttachTime = dictionary["attachTime"] as string;
            // A null flag value converts to false, and text other than "true" or "false" in any
            // casing throws a FormatException.
            item.DeleteOnTermination =
                Convert.ToBoolean(dictionary["deleteOnTermination"] as string, CultureInfo.InvariantCulture);
            item.Status = dictionary["status"] as string;
            item.VolumeId = dictionary["volumeId"] as string;
            return item;
        }
    }
}
