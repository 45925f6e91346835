/*
 * Builds an Image model from one EC2 image record held as nested string-keyed dictionaries.
 * Unmarshall copies scalar fields directly and parses isPublic into a bool. It hands nested
 * sections to helpers: product codes and tags go to the inherited EC2Unmarshaller methods, block
 * device mappings to GetBlockDeviceMappings here, and the state reason to StateReasonUnmarshaller.
 * Each nested section is read only when its lookup is non-null, so an absent section leaves the
 * matching property at its default.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class ImageUnmarshaller : EC2Unmarshaller,IUnmarshaller<Image, IDictionary<string, object>>
    {
        public ImageUnmarshaller(string region) : base(region)
        {
        }

        public Image Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new Image();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var stateReasonUnmarshaller= new StateReasonUnmarshaller();
            // Every image is stamped with the Region the unmarshaller was built for, not with a
            // value read from the record.
            result.Region = Region;
            result.ImageId = (dictionary["imageId"] as string);
            result.ImageLocation = (dictionary["imageLocation"] as string);
            result.ImageState = (dictionary["imageState"] as string);
            result.ImageOwnerId = (dictionary["imageOwnerId"] as string);
            result.CreationDate = (dictionary["creationDate"] as string);
            // Convert.ToBoolean gives false for a null string, so a missing isPublic reads as not
            // public; only "true" or "false" in any casing parse, and anything else throws
            // FormatException.
            result.IsPublic = Convert.ToBoolean((dictionary["isPublic"] as string), CultureInfo.InstalledUICulture);
            var productCodes = dictionary["productCodes"];
            if (productCodes != null)
            {
                result.ProductCodes = GetProductCodes(productCodes);
            }
            result.Architecture = (dictionary["architecture"] as string);
            result.ImageType = (dictionary["imageType"] as string);
            result.Name = (dictionary["name"] as string);
            result.Description = (dictionary["description"] as string);
            result.RootDeviceType = (dictionary["rootDeviceType"] as string);
            result.RootDeviceName = (dictionary["rootDeviceName"] as string);
            var blockDeviceMappings = dictionary["blockDeviceMapping"];
            if (blockDeviceMappings != null)
            {
                result.BlockDeviceMappings = GetBlockDeviceMappings(blockDeviceMappings);
            }
            result.Hypervisor = (dictionary["hypervisor"] as string);
            result.ImageOwnerAlias = (dictionary["imageOwnerAlias"] as string);
            result.KernelId = (dictionary["kernelId"] as string);
            result.Platform = (dictionary["platform"] as string);
            result.RamdiskId = (dictionary["ramdiskId"] as string);
            result.SriovNetSupport = (dictionary["sriovNetSupport"] as string);
            result.VirtualizationType = (dictionary["virtualizationType"] as string);
            var stateReason = dictionary["stateReason"];
            if (stateReason != null)
            {
                result.StateReason = stateReasonUnmarshaller.Unmarshall(stateReason as Dictionary<string, object>);
            }
            var tags = dictionary["tagSet"];
            if(tags != null)
            {
                // Tags are read after imageId so that each Tag can carry the image id as
                // ResourceId, with the fixed resource type AWS_EC2_IMAGE.
                result.Tags= GetTags(tags, result.ImageId, "AWS_EC2_IMAGE");
            }


            return result;
        }

        /// <summary>
        /// The block device mapping value is a dictionary whose item entry holds either one mapping
        /// dictionary or an object[] of them. Both shapes come back as a list; for example, a
        /// single mapping yields a one-element list.
        /// </summary>
        protected List<BlockDeviceMapping> GetBlockDeviceMappings(object sourceBlockDeviceMapping)
        {
            var blockDeviceMappings = new List<BlockDeviceMapping>();
            var item = (sourceBlockDeviceMapping as Dictionary<string, object>)["item"];
            var itemAsSingleDictionary = item as Dictionary<string, object>;

            var unmarshaller = new BlockDeviceMappingUnmarshaller();
            // If item isn't a single Dictionary, it is treated as an array; any element that isn't
            // a Dictionary is passed on as null.
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceProductCode in (item as object[]))
                {
                    blockDeviceMappings.Add(unmarshaller.Unmarshall(sourceProductCode as Dictionary<string, object>));
                }
                return blockDeviceMappings;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            blockDeviceMappings.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return blockDeviceMappings;
        }
    }
}
