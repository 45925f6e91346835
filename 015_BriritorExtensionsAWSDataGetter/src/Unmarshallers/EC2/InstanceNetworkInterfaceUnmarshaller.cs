/*
 * Converts one network interface entry of an instance into an InstanceNetworkInterface. Unmarshall
 * copies string fields, parses sourceDestCheck and passes nested parts on, each only when present:
 * association and attachment go to their own unmarshallers, groups to GetGroupSets and
 * privateIpAddresses to GetPrivateIpAddresses. The class does not derive from EC2Unmarshaller, so
 * it keeps its own copy of the group-set helper. InstanceUnmarshaller.GetInstanceNetworkInterfaces
 * drives it once for each item of networkInterfaceSet.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstanceNetworkInterfaceUnmarshaller : IUnmarshaller<InstanceNetworkInterface, IDictionary<string, object>>
    {
        public InstanceNetworkInterface Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new InstanceNetworkInterface();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var instanceNetworkInterfaceAssociationUnmarshaller = new InstanceNetworkInterfaceAssociationUnmarshaller();
            var instanceNetworkInterfaceAttachmentUnmarshaller = new InstanceNetworkInterfaceAttachmentUnmarshaller();

            // The as-cast also drops an association that is not a Dictionary<string, object>,
            // which leaves the property unset.
            var association = dictionary["association"] as Dictionary<string,object>;
            if (association!=null)
            {
                result.Association = instanceNetworkInterfaceAssociationUnmarshaller.Unmarshall(association);
            }
            var attachment = dictionary["attachment"] as Dictionary<string, object>;
            if (attachment != null)
            {
                result.Attachment = instanceNetworkInterfaceAttachmentUnmarshaller.Unmarshall(attachment);
            }
            result.Description = (dictionary["description"] as string);
            // Group membership is read from the groups key here, whereas an instance record keeps
            // it under groupSet.
            var groupSet =  dictionary["groups"];
            if(groupSet != null)
            {
                result.GroupSet = GetGroupSets(groupSet);
            }
            result.MacAddress = (dictionary["macAddress"] as string);
            result.NetworkInterfaceId = (dictionary["networkInterfaceId"] as string);
            result.OwnerId = (dictionary["ownerId"] as string);
            result.PrivateDnsName = (dictionary["privateDnsName"] as string);
            result.PrivateIpAddress = (dictionary["privateIpAddress"] as string);
            var privateIpAddresses = dictionary["privateIpAddresses"];
            if (privateIpAddresses != null)
            {
                result.PrivateIpAddresses  = GetPrivateIpAddresses(privateIpAddresses);
            }
            // A null sourceDestCheck becomes false; any text other than true or false, in any
            // casing, throws FormatException.
            result.SourceDestCheck = Convert.ToBoolean((dictionary["sourceDestCheck"] as string), CultureInfo.InstalledUICulture);
            result.Status = (dictionary["status"] as string);
            result.SubnetId = (dictionary["subnetId"] as string);
            result.CalvinoId = (dictionary["calvinoId"] as string);
            return result;
        }

        /// <summary>
        /// Unlike the other list helpers, this one does not unwrap an item entry: the value passed
        /// in must itself be a single dictionary or an object[] of them. For example, an object[]
        /// of two address dictionaries yields two InstancePrivateIpAddress entries.
        /// </summary>
        protected List<InstancePrivateIpAddress> GetPrivateIpAddresses(object sourcePrivateIpAddresses)
        {
            var privateIpAddresses = new List<InstancePrivateIpAddress>();
            var itemAsSingleDictionary = sourcePrivateIpAddresses as Dictionary<string, object>;

            var unmarshaller = new InstancePrivateIpAddressUnmarshaller();
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourcePrivateIpAddress in (sourcePrivateIpAddresses as object[]))
                {
                    privateIpAddresses.Add(unmarshaller.Unmarshall(sourcePrivateIpAddress as Dictionary<string, object>));
                }
                return privateIpAddresses;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            privateIpAddresses.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return privateIpAddresses;
        }

        /// <summary>
        /// Expects a dictionary whose item entry is one group dictionary or an object[] of them.
        /// Either shape returns a list, so a single group gives a one-element list.
        /// </summary>
        protected List<GroupIdentifier> GetGroupSets(object sourceGroupSet)
        {
            var groupSets = new List<GroupIdentifier>();
            var item = (sourceGroupSet as Dictionary<string, object>)["item"];
            var itemAsSingleDictionary = item as Dictionary<string, object>;

            var unmarshaller = new GroupIdentifierUnmarshaller();
            // Any item that is not a single Dictionary is treated as an array; if it is neither,
            // the as-cast gives null and the foreach throws NullReferenceException.
            if (itemAsSingleDictionary == null)
            {
                //If the source object isnt a dictonary , it means its a collection
                foreach (var sourceGroupSets in (item as object[]))
                {
                    groupSets.Add(unmarshaller.Unmarshall(sourceGroupSets as Dictionary<string, object>));
                }
                return groupSets;
            }

            // This means the source object is just single dictionary, so we need to have it in a list anyways.
            groupSets.Add(unmarshaller.Unmarshall(itemAsSingleDictionary));
            return groupSets;
        }
    }
}
