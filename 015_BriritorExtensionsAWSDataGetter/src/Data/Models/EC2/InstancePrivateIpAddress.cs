/*
 * Holds one private IP address of an interface; XmlSerializer writes Primary as A_Primary and the
 * association under the same element name InstanceNetworkInterface uses.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class InstancePrivateIpAddress
    {
        [XmlElement("AWS_EC2_INSTANCE_NETWORK_INTERFACE_ASSOCIATION")]
        public InstanceNetworkInterfaceAssociation Association { get; set; }

        [XmlElement("A_Primary")]
        public bool? Primary { get; set; }
        public string PrivateDnsName { get; set; }
        public string PrivateIpAddress { get; set; }
    }
}
