/*
 * Holds one API portal connection as read from XML, plus runtime fields that APIPortalConfig fills
 * after loading: the active proxy, the linked database connection and Attributes. FullBasePath
 * joins ServerUrl with a normalized base path and falls back to "/abs/apirepository" when BasePath
 * is blank.
 */
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "APIPortalConnection")]
    public class APIPortalConnection
    {
        /// <summary>
        /// Either the global proxy or a named additional proxy, depending on the Proxy attribute.
        /// It is left unchanged when Proxy is "None".
        /// </summary>
        public ProxyDetail ActiveProxyInfo;
        /// <summary>
        /// The matched database connection's REFSTR and Name. They stay null when no database
        /// connection matches this connection's Name.
        /// </summary>
        public string databaseConnection;
        public string databaseConnectionName;

        public APIPortalDBConnection aPIPortalDBConnection;

        [XmlAttribute(AttributeName = "ServiceViewURL")]
        public string ServiceViewURL { get; set; }
        [XmlElement(ElementName = "DataImport")]
        public DataImport DataImport { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "ServerUrl")]
        public string ServerUrl { get; set; }
        [XmlAttribute(AttributeName = "BasePath")]
        public string BasePath { get; set; }
        [XmlAttribute(AttributeName = "Tenant")]
        public string Tenant { get; set; }
        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }
        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }
        [XmlAttribute(AttributeName = "TransactionHistoryPeriod")]
        public int TransactionHistoryPeriod { get; set; }
        [XmlAttribute(AttributeName = "Timeout")]
        public int Timeout { get; set; }
        /// <summary>
        /// A blank value selects the global proxy, "None" selects no proxy, and any other value
        /// names an additional proxy.
        /// </summary>
        [XmlAttribute(AttributeName = "Proxy")]
        public string Proxy { get; set; }
        [XmlAttribute(AttributeName = "PageSize")]
        public int PageSize { get; set; }

        [XmlElement(ElementName = "AssetTypeMappings")]
        public AssetTypeMappings AssetTypeMappings { get; set; }

        [XmlIgnore]
        public ConnectionAttributes Attributes { get; set; }

        [XmlIgnore]
        public string FullBasePath
        {
            get
            {
                // Both this branch and BuildBasePath produce the same default path, so a blank
                // BasePath yields ServerUrl followed by "/abs/apirepository".
                if (string.IsNullOrWhiteSpace(BasePath))
                {
                    return $"{ServerUrl}/abs/apirepository";
                }
                else
                {
                    return ServerUrl + BuildBasePath(BasePath);
                }
            }
        }
        [XmlAttribute(AttributeName = "ServiceCertificatePath")]
        public string ServiceCertificatePath { get; set; }




        /// <summary>
        /// Removes at most one leading and one trailing slash and then prefixes a single slash.
        /// "api/v1/" becomes "/api/v1", but "//x//" becomes "//x/".
        /// </summary>
        private static string BuildBasePath(string basePath)
        {
            if (!string.IsNullOrWhiteSpace(basePath))
            {
                if (basePath.StartsWith("/"))
                {
                    basePath = basePath.Substring(1);
                }
                if (basePath.EndsWith("/"))
                {
                    basePath = basePath.Remove(basePath.Length - 1, 1);
                }
                basePath = "/" + basePath;
            }
            else
            {
                basePath = "/abs/apirepository";
            }
            return basePath;
        }
    }
}
