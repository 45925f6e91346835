/*
 * Holds the settings of one named CentraSite connection as an XmlSerializer target, from
 * credentials and service URLs to paging and proxy data, plus the asset, organization and user
 * mappings nested under it.
 */
using Briritor.Extensions.CentraSiteInterface.Data;
using Briritor.Extensions.Helpers;
using System.Xml.Serialization;

namespace Briritor.Extensions.CentraSiteInterface
{
    /// <summary>
    /// This class provides the methods to parse the xml object for connections.
    /// </summary>
    public class Connection
    {
        [XmlAttribute]
        public string Name { get; set; }
        
        [XmlAttribute]
        public string CentraSiteUsername = "";

        [XmlAttribute]
        public string CentraSitePassword = "";

        [XmlElement]
        public OrganizationMapping OrganizationMapping { get; set; }

        [XmlElement]
        public UserMapping UserMapping { get; set; }

        [XmlAttribute]
        public string ServiceViewURL = "";
       
        [XmlAttribute("ServiceCertificatePath")]
        public string ServiceCertificatePath { get; set; }

        [XmlElement]
        public AssetTypeMappings AssetTypeMappings;

        [XmlAttribute]
        public string CentraSiteURL = "";

        /// <summary>
        /// Timeout and DefaultPageSize are 0 when their attributes are omitted.
        /// </summary>
        [XmlAttribute]
        public int Timeout;

        [XmlAttribute]
        public int DefaultPageSize;

        [XmlAttribute]
        public string OrganizationDefinition = "";

        [XmlAttribute]
        public string OwnerDefinition = "";

        [XmlAttribute]
        public string ExcludedLifecycles = "";

        [XmlAttribute]
        public string CentraSiteApiMaturityStatus;

        [XmlAttribute]
        public string CentraSiteStage = "";

        [XmlAttribute]
        public string WebServiceURL = "";

        [XmlAttribute]
        public string BridgeWebServiceURL = "";

        [XmlAttribute]
        public string InstanceSeperatingOrgPropertyValue;

        /// <summary>
        /// This string attribute and the proxy field below are separate members that differ only in
        /// case.
        /// </summary>
        [XmlAttribute]
        public string Proxy;
        
        /// <summary>
        /// proxy, aProxy and csDBCon carry no serialization attribute, so XmlSerializer maps each
        /// to a child element named after it.
        /// </summary>
        public ProxyInfo proxy;

        public AdditionalProxyInfo aProxy;

        public CentraSiteDBConnection csDBCon;
        
    }
    
}
