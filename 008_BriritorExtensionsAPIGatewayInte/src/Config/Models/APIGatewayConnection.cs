/*
 * Describes the XML form of API gateway connection settings for XmlSerializer. An
 * APIGatewayConnections root holds repeated APIGatewayConnection elements. Each element carries
 * its endpoint, credential, timeout, paging and proxy settings as attributes, and nests DataImport
 * and AssetTypeMappings elements. ConnectionAttributes repeats the Timeout and PageSize pair in a
 * form that is not read from the XML.
 */
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIGatewayInterface.DBConnection;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "APIGatewayConnection")]
    public class APIGatewayConnection
    {
        public ProxyDetail ActiveProxyInfo;
        /// <summary>
        /// Public fields without Xml attributes are still handled by XmlSerializer as child
        /// elements named after the field.
        /// </summary>
        public string databaseConnection;

        public string databaseConnectionName;

        public APIGatewayDBConnection APIGatewayDBConnection;

        [XmlElement(ElementName = "DataImport")]
        public DataImport DataImport { get; set; }

        [XmlElement(ElementName = "AssetTypeMappings")]
        public AssetTypeMappings AssetTypeMappings { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "ServerUrl")]
        public string ServerUrl { get; set; }

        [XmlAttribute(AttributeName = "BasePath")]
        public string BasePath { get; set; }

        [XmlAttribute(AttributeName = "ServiceViewURL")]
        public string ServiceViewURL { get; set; }

        [XmlAttribute(AttributeName = "ServiceCertificatePath")]
        public string ServiceCertificatePath { get; set; }

        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }

        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// An int attribute that is absent stays 0, and non-numeric text makes deserialization
        /// fail.
        /// </summary>
        [XmlAttribute(AttributeName = "TransactionHistoryPeriod")]
        public int TransactionHistoryPeriod { get; set; }
        [XmlAttribute(AttributeName = "Timeout")]
        public int Timeout { get; set; }
        [XmlAttribute(AttributeName = "Proxy")]
        public string Proxy { get; set; }

        /// <summary>
        /// Attributes is excluded from the XML, so it stays null after deserialization until code
        /// assigns it.
        /// </summary>
        [XmlIgnore]
        public ConnectionAttributes Attributes { get; set; }

        [XmlAttribute(AttributeName = "PageSize")]
        public int PageSize { get; set; }
    }

    public class ConnectionAttributes
    {
        public int Timeout;
        public int PageSize;

        public ConnectionAttributes() { }

        public ConnectionAttributes(int iTimeOut, int iPageSize)
        {
            Timeout=iTimeOut;
            PageSize=iPageSize;
        }
    }

    [XmlRoot(ElementName = "APIGatewayConnections")]
    public class APIGatewayConnections
    {

        /// <summary>
        /// XmlElement on the list means each APIGatewayConnection child sits directly under the
        /// root, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "APIGatewayConnection")]
        public List<APIGatewayConnection> APIGatewayConnection { get; set; }
    }

}
