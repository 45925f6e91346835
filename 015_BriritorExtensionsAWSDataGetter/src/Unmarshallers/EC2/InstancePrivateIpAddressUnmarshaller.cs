/*
 * Turns one private IP entry of a network interface into an InstancePrivateIpAddress, parsing the
 * primary flag and delegating an optional association to
 * InstanceNetworkInterfaceAssociationUnmarshaller; GetPrivateIpAddresses calls it for each entry.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstancePrivateIpAddressUnmarshaller : IUnmarshaller<InstancePrivateIpAddress, IDictionary<string, object>>
    {
        public InstancePrivateIpAddress Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new InstancePrivateIpAddress();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            var instanceNetworkInterfaceAssociationUnmarshaller = new InstanceNetworkInterfaceAssociationUnmarshaller();

            if (sourceDictionary == null)
            {
                return default(InstancePrivateIpAddress);
            }

            // Only a Dictionary<string, object> association is unmarshalled; anything else leaves
            // Association unset.
            var association = dictionary["association"] as Dictionary<string,object>;
            if (association != null)
            {
                result.Association = instanceNetworkInterfaceAssociationUnmarshaller.Unmarshall(association);
            }
            // A null primary string parses to false, so an address without the flag counts as not
            // primary.
            result.Primary = Convert.ToBoolean((dictionary["primary"] as string), CultureInfo.InvariantCulture);
            result.PrivateDnsName = (dictionary["privateDnsName"] as string);
            result.PrivateIpAddress = (dictionary["privateIpAddress"] as string);
            return result;
        }
    }
}
