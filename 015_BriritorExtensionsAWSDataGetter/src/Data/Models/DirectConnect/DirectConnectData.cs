/*
 * Groups Direct Connect connections, virtual interfaces and virtual gateways for XML output. Each
 * list is a fixed instance exposed by a getter and marked with XmlElement. XmlSerializer therefore
 * writes each list's entries as a flat run of elements named by the attribute, with no wrapper
 * element.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Briritor.Extensions.AWSDataGetter.Factories;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect
{
    public class DirectConnectData
    {
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly List<VirtualGateway> _virtualGateways = new List<VirtualGateway>();
        private readonly List<VirtualInterface> _virtualInterfaces = new List<VirtualInterface>();

        [XmlElement("AWS_DIRECTCONNECT_CONNECTIONS")]
        public List<Connection> Connections => _connections;

        [XmlElement("AWS_DIRECTCONNECT_VIRTUAL_INTERFACES")]
        public List<VirtualInterface> VirtualInterfaces => _virtualInterfaces;

        [XmlElement("AWS_DIRECTCONNECT_VIRTUAL_GATEWAYS")]
        public List<VirtualGateway> VirtualGateways => _virtualGateways;
    }
}
