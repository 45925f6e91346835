/*
 * Maps one EC2 volume attachment entry into a VolumeAttachment, reading each field as a string and
 * parsing the delete-on-termination flag; null input returns null.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class VolumeAttachmentUnmarshaller : IUnmarshaller<VolumeAttachment, IDictionary<string, object>>
    {
        public VolumeAttachment Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var volumeAttachment = new VolumeAttachment();
            if (sourceDictionary == null)
            {
                return null;
            }

            volumeAttachment.AttachTime = sourceSearchDictionary["attachTime"] as string;
            // "true" or "False" text converts case-insensitively; a missing value converts from
            // null to false, and any other text throws FormatException.
            volumeAttachment.DeleteOnTermination = Convert.ToBoolean(sourceSearchDictionary["deleteOnTermination"] as string, CultureInfo.InvariantCulture);
            volumeAttachment.Device = sourceSearchDictionary["device"] as string;
            volumeAttachment.InstanceId = sourceSearchDictionary["instanceId"] as string;
            volumeAttachment.Status = sourceSearchDictionary["status"] as string;
            volumeAttachment.VolumeId = sourceSearchDictionary["volumeId"] as string;
            return volumeAttachment;
        }
    }
}
