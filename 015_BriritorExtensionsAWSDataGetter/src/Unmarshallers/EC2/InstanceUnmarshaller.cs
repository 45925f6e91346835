/*
 * Builds an Instance model from one EC2 instance record held as nested string-keyed dictionaries.
 * Unmarshall copies scalar strings, converts amiLaunchIndex, sourceDestCheck and ebsOptimized, and
 * routes each nested section to a dedicated unmarshaller or list helper. State, state reason,
 * placement, monitoring and the IAM profile go to single-object unmarshallers. Product codes,
 * groups and tags go to the inherited EC2Unmarshaller helpers, and block device mappings and
 * network interfaces go to the two helpers declared here. A nested section is read only when its
 * lookup is non-null, so a missing section leaves its property at the default. Tags are read last
 * because they need the instance id, which is already set by then.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstanceUnmarshaller : EC2Unmarshaller, IUnmarshaller<Instance, IDictionary<string, object>>
    {
        public InstanceUnmarshaller(string region) : base(region)
        {
        }

        public Instance Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new Instance();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var instanceStateUnmarshaller = new InstanceStateUnmarshaller();
            var placementUnmarshaller = new PlacementUnmarshaller();
            var MonitoringUnmarshaller = new MonitoringUnmarshaller();
            var IamInstanceProfileUnmarshaller = new IamInstanceProfileUnmarshaller();
            var stateReasonUnmarshaller = new StateReasonUnmarshaller();

            // Every instance is stamped with the Region the unmarshaller was built for, rather
            // than with a value from the record.
            result.Region = Region;
            result.InstanceId = (dictionary["instanceId"] as string);
            result.ImageId = (dictionary["imageId"] as string);
            result.InstanceLifecycle = (dictionary["instanceLifecycle"] as string);
            var instanceState = dictionary["instanceState"];
            if(instanceState!=null)
            {
                // The as-cast hands null to InstanceStateUnmarshaller if instanceState is not a
                // Dictionary<string, object>.
                result.InstanceState = instanceStateUnmarshaller.Unmarshall(instanceState as Dictionary<string, object>);
            }
            var stateReason = dictionary["stateReason"];
            if (stateReason != null)
            {
                result.StateReason = stateReasonUnmarshaller.Unmarshall(stateReason as Dictionary<string, object>);
            }
            result.PrivateDnsName = (dictionary["privateDnsName"] as string);
            result.DnsName = (dictionary["dnsName"] as string);
            result.Reason = (dictionary["reason"] as string);
            result.KeyName = (dictionary["keyName"] as string);
            // A null amiLaunchIndex string converts to 0, which cannot be told apart from an
            // explicit "0". A value of "2" gives 2, and non-numeric text throws FormatException.
            result.AmiLaunchIndex = Convert.ToInt32((dictionary["amiLaunchIndex"] as string), CultureInfo.InvariantCulture);
            var productCodes = dictionary["productCodes"];
            if (productCodes != null)
            {
                // GetProductCodes, inherited from EC2Unmarshaller, unwraps the item entry and
                // returns a list whether the record holds one code or several.
                result.ProductCodes = GetProductCodes(productCodes);
            }
            result.InstanceType = (dictionary["instanceType"] as string);
            result.KernelId = (dictionary["kernelId"] as string);
            result.LaunchTime = (dictionary["launchTime"] as string);
            var placement = dictionary["placement"];
            if (placement!=null)
            {
                result.Placement = placementUnmarshaller.Unmarshall((placement as Dictionary<string, object>));
            }
            result.Platform = (dictionary["platform"] as string);
            var monitoring = dictionary["monitoring"];
            if (monitoring != null)
            {
                result.Monitoring = MonitoringUnmarshaller.Unmarshall(monitoring as Dictionary<string, object>);
            }
            result.SubnetId = (dictionary["subnetId"] as string);
            result.CalvinoId = (dictionary["calvinoId"] as string);
            result.PrivateIpAddress = (dictionary["privateIpAddress"] as string);
            result.IpAddress = (dictionary["ipAddress"] as string);
            result.RamdiskId = (dictionary["ramdiskId"] as string);
            result.Architecture = (dictionary["architecture"] as string);
            // A null sourceDestCheck string becomes false; the culture argument has no effect on
            // boolean parsing.
            result.SourceDestCheck = Convert.ToBoolean((dictionary["sourceDestCheck"] as string), CultureInfo.InstalledUICulture);
            result.SpotInstanceRequestId = (dictionary["spotInstanceRequestId"] as string);
            result.SriovNetSupport = (dictionary["sriovNetSupport"] as string);
            var groupSet = dictionary["groupSet"];
            if (groupSet != null)
            {
                // Instance records keep their groups under groupSet, which the inherited
                // GetGroupSets handles with the same item unwrapping as product codes.
                result.GroupSet = GetGroupSets(groupSet);
            }
            result.RootDeviceType = (dictionary["rootDeviceType"] as string);
            result.RootDeviceName = (dictionary["rootDeviceName"] as string);
            var blockDeviceMappings = dictionary["blockDeviceMapping"];
            if (blockDeviceMappings != null)
            {
                // Instance block devices go through the local helper to
                // InstanceBlockDeviceMappingUnmarshaller, whereas images use
                // BlockDeviceMappingUnmarshaller.
                result.BlockDeviceMappings= GetInstanceBlockDeviceMappings(blockDeviceMappings);
            }
            result.VirtualizationType = (dictionary["virtualizationType"] as string);
            result.ClientToken = (dictionary["clientToken"] as string);
            result.Hypervisor = (dictionary["hypervisor"] as string);
            var networkInterfaceSet = dictionary["networkInterfaceSet"];
            if (networkInterfaceSet != null)
            {
                // Each interface is built by InstanceNetworkInterfaceUnmarshaller, which in turn
                // unmarshalls its attachment, association, groups and private addresses.
                result.NetworkInterfaces = GetInstanceNetworkInterfaces(networkInterfaceSet);
            }
            var iamInstanceProfile = dictionary["iamInstanceProfile"];
            if (iamInstanceProfile != null)
            {
                result.IamInstanceProfile = IamInstanceProfileUnmarshaller.Unmarshall(iamInstanceProfile as Dictionary<string, object>);
            }
            // A null ebsOptimized string becomes false, so a record without the field reads as not
            // EBS-optimized.
            result.EbsOptimized = Convert.ToBoolean((dictionary["ebsOptimized"] as string), CultureInfo.InstalledUICulture);
            var tags = dictionary["tagSet"];
            if (tags != null)
            {
                // This must stay after instanceId is assigned, because each Tag gets
                // result.InstanceId as ResourceId and AWS_EC2_INSTANCE as ResourceType.
                result.Tags = GetTags(tags, result.InstanceId, "AWS_EC2_INSTANCE");
            }


            return result;
        }

        /// <summary>
        /// Takes the blockDeviceMapping value, a dictionary whose item entry is one mapping
        /// dictionary or an object[] of them, and returns a list in both cases. For example, an
        /// object[] of three mappings yields three entries in the same order.
        /// </summary>
        protected List<InstanceBlockDeviceMapping> GetInstanceBlockDeviceMappings(object sourceInstanceBlockDeviceMapping)
        {
            var instanceBlockDeviceMappings = new List<InstanceBlockDeviceMapping>();
            var item = (sourceInstanceBlockDeviceMapping as Dictionary<string, object>)["item"];
            var itemAsSingleDictionary = item as Dictionary<string, object>;

            var unmarshaller = new InstanceBlockDeviceMappingUnmarshaller();
            // An item that is not a single Dictionary is taken to be an object[]; any element that
            // is not a dictionary reaches the unmarshaller as null.
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceInstanceBlockDeviceMapping2 in (item as object[]))
                {
                    instanceBlockDeviceMappings.Add(unmarshaller.Unmarshall(sourceInstanceBlockDeviceMapping2 as Dictionary<string, object>));
                }
                return instanceBlockDeviceMappings;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            instanceBlockDeviceMappings.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return instanceBlockDeviceMappings;
        }

        /// <summary>
        /// Unwraps networkInterfaceSet the same way: a single interface dictionary under item gives
        /// a one-element list, and an object[] gives one entry per element.
        /// </summary>
        protected List<InstanceNetworkInterface> GetInstanceNetworkInterfaces(object sourceNetworkInterfaceSet)
        {
            var instanceNetworkInterfaces = new List<InstanceNetworkInterface>();
            var item = (sourceNetworkInterfaceSet as Dictionary<string, object>)["item"];
            var itemAsSingleDictionary = item as Dictionary<string, object>;

            var unmarshaller = new InstanceNetworkInterfaceUnmarshaller();
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceInstanceNetworkInterface in (item as object[]))
                {
                    instanceNetworkInterfaces.Add(unmarshaller.Unmarshall(sourceInstanceNetworkInterface as Dictionary<string, object>));
                }
                return instanceNetworkInterfaces;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            instanceNetworkInterfaces.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return instanceNetworkInterfaces;
        }
    }
}
