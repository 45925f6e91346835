/*
 * Converts one EC2 volume entry into a Volume stamped with the unmarshaller's region, parsing
 * size, IOPS and the encryption flag from strings. Attachments under attachmentSet are mapped by
 * VolumeAttachmentUnmarshaller, and tags go through the inherited GetTags with the volume id and a
 * fixed resource type.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class VolumeUnmarshaller : EC2Unmarshaller, IUnmarshaller<Volume, IDictionary<string, object>>
    {
        public VolumeUnmarshaller(string region) : base(region)
        {
        }

        public Volume Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var volume = new Volume();
            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            volume.Region = Region;
            volume.VolumeId = sourceSearchDictionary["volumeId"] as string;
            // A size of "100" gives 100; a missing size converts from null to 0, and non-numeric
            // text throws FormatException.
            volume.Size = Convert.ToInt32(sourceSearchDictionary["size"] as string, CultureInfo.InvariantCulture);
            volume.SnapshotId = sourceSearchDictionary["snapshotId"] as string;
            volume.AvailabilityZone = sourceSearchDictionary["availabilityZone"] as string;
            volume.Status = sourceSearchDictionary["status"] as string;
            volume.CreateTime = sourceSearchDictionary["createTime"] as string;
            var attachmentSet = sourceSearchDictionary["attachmentSet"];
            if (attachmentSet != null)
            {
                volume.Attachments = GetAttachmentSets(attachmentSet);
            }

            volume.VolumeType = sourceSearchDictionary["volumeType"] as string;
            // A volume with no iops value ends with Iops 0 rather than an empty value, by the same
            // conversion as Size.
            volume.Iops = Convert.ToInt32(sourceSearchDictionary["iops"] as string, CultureInfo.InvariantCulture);
            volume.Encrypted = Convert.ToBoolean(sourceSearchDictionary["encrypted"] as string, CultureInfo.InvariantCulture);
            volume.KmsKeyId = sourceSearchDictionary["kmsKeyId"] as string;
            var tagSet = sourceSearchDictionary["tagSet"];
            if (tagSet != null)
            {
                // Tags are keyed by VolumeId, which is assigned above, so that assignment must
                // come first.
                volume.Tags = GetTags(tagSet, volume.VolumeId, "AWS_EC2_VOLUME");
            }

            return volume;
        }

        /// <summary>
        /// Returns one VolumeAttachment per entry under the attachment set's "item" key.
        /// </summary>
        private List<VolumeAttachment> GetAttachmentSets(object sourceAttachmentSet)
        {
            var sourceAttachmentSetDictionary = sourceAttachmentSet as IDictionary<string, object>;
            // EC2 lists use "item" rather than CloudFormation's "member": one attachment parses to
            // a dictionary, several to an object array.
            var sourceAttachmentSetItems = sourceAttachmentSetDictionary["item"];
            var attachmentUnmarshaller = new VolumeAttachmentUnmarshaller();
            var attachments = new List<VolumeAttachment>();
            // For example, a volume attached to two instances arrives as an array of two
            // dictionaries and yields two VolumeAttachment objects.
            if (sourceAttachmentSetItems as IDictionary<string, object> == null)
            {
                foreach (var resourceTagObject in (sourceAttachmentSetItems as object[]))
                {
                    var resourceTag = resourceTagObject as IDictionary<string, object>;
                    attachments.Add(attachmentUnmarshaller.Unmarshall(resourceTag));
                }

                return attachments;
            }

            var sourceAttachmentSetItemsDictionary = (sourceAttachmentSetItems as IDictionary<string, object>);

            attachments.Add(attachmentUnmarshaller.Unmarshall(sourceAttachmentSetItemsDictionary));

            return attachments;
        }
    }
}
