/*
 * Reads the public-address association of a network interface or private IP into an
 * InstanceNetworkInterfaceAssociation holding the owner id, public DNS name and public IP;
 * InstanceNetworkInterfaceUnmarshaller and InstancePrivateIpAddressUnmarshaller both use it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstanceNetworkInterfaceAssociationUnmarshaller : IUnmarshaller<InstanceNetworkInterfaceAssociation, IDictionary<string, object>>
    {
        public InstanceNetworkInterfaceAssociation Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new InstanceNetworkInterfaceAssociation();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            
            // Both callers check for null before calling, but a null source would still return
            // null here.
            if (sourceDictionary == null)
            {
                return default(InstanceNetworkInterfaceAssociation);
            }

            result.IpOwnerId = (dictionary["ipOwnerId"] as string);
            result.PublicDnsName = (dictionary["publicDnsName"] as string);
            result.PublicIp = (dictionary["publicIp"] as string);
            return result;
        }
    }
}
