/*
 * Maps a network interface's attachment record onto an InstanceNetworkInterfaceAttachment, turning
 * the deleteOnTermination and deviceIndex strings into a bool and an int.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstanceNetworkInterfaceAttachmentUnmarshaller : IUnmarshaller<InstanceNetworkInterfaceAttachment, IDictionary<string, object>>
    {
        public InstanceNetworkInterfaceAttachment Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new InstanceNetworkInterfaceAttachment();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            if (sourceDictionary == null)
            {
                return default(InstanceNetworkInterfaceAttachment);
            }

            result.AttachmentId = (dictionary["attachmentId"] as string);
            result.AttachTime = (dictionary["attachTime"] as string);
            // Convert gives false and 0 for null strings, so a missing flag or index reads as
            // false and device 0. A deviceIndex of "1" gives 1, while non-numeric text throws
            // FormatException.
            result.DeleteOnTermination = Convert.ToBoolean((dictionary["deleteOnTermination"] as string), CultureInfo.InvariantCulture);
            result.DeviceIndex = Convert.ToInt32((dictionary["deviceIndex"] as string), CultureInfo.InvariantCulture);
            result.Status = (dictionary["status"] as string);
            return result;
        }
    }
}
