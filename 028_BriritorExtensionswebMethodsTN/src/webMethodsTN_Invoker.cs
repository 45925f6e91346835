/*
 * Declares the XML configuration model for webMethods TN connections, read with XmlSerializer. The
 * root holds a proxy and a list of connections. Each connection carries server settings and a
 * DataImport tree of data connections, imports, filter groups, filter sets and filter values. The
 * import handler reads only connection names and their data connection names from it. String
 * constants name import types and filter kinds, and two classes hold query field names under the
 * same constant names.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;


namespace Briritor.Extensions.webMethodsTN
{
    #region Connection Related Class
    /// <summary>
    /// A plain bag of public fields with no XML mapping attributes.
    /// </summary>
    public class ConnectionInfo
    {
        public string databaseConnection;
        public string databaseConnectionName;
        public string dataConnectionName;
        public string connectionName;
        public AlfaReference usageRef;
    }

    [XmlRoot("webMethodsTNConfig")]
    public class webMethodsTNConfig
    {
        [XmlElement(ElementName = "Proxy")]
        public ProxyInfo Proxy { get; set; }

        [XmlElement("webMethodsTNConnections")]
        public webMethodsTNConnections wMTNConnections { get; set; }

        /// <summary>
        /// It has no XML attribute, so XmlSerializer maps it to an element named
        /// CurrentDataConnection.
        /// </summary>
        public webMethodsTNConnection CurrentDataConnection { get; set; }
    }

    /// <summary>
    /// Attribute names are lower-case apart from Name, so the XML must spell url, user, password
    /// and domain exactly this way.
    /// </summary>
    [XmlRoot(ElementName = "AdditionalProxy")]
    public class AdditionalProxy
    {

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }

        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }

        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }

    }

    [XmlRoot(ElementName = "AdditionalProxies")]
    public class AdditionalProxies
    {
        /// <summary>
        /// Holds a single AdditionalProxy element, not a list.
        /// </summary>
        [XmlElement(ElementName = "AdditionalProxy")]
        public AdditionalProxy AdditionalProxy { get; set; }
    }


    [XmlRoot(ElementName = "webMethodsTNConnections")]
    public class webMethodsTNConnections
    {
        /// <summary>
        /// XmlElement on a list makes each webMethodsTNConnection a direct child of
        /// webMethodsTNConnections, with no extra wrapper element.
        /// </summary>
        [XmlElement("webMethodsTNConnection")]

        public List<webMethodsTNConnection> wMTNConnection { get; set; }
    }


    [XmlRoot(ElementName = "webMethodsTNConnection")]
    public class webMethodsTNConnection
    {
        /// <summary>
        /// These public fields have no XML attributes, so XmlSerializer treats them as child
        /// elements of the same name.
        /// </summary>
        public string databaseConnection;
        public string databaseConnectionName;

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "ServerUrl")]
        public string ServerUrl { get; set; }

        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }

        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// The int attributes stay 0 when absent, and text that is not an integer makes
        /// deserialization throw.
        /// </summary>
        [XmlAttribute(AttributeName = "TransactionHistoryPeriod")]
        public int TransactionHistoryPeriod { get; set; }

        [XmlAttribute(AttributeName = "Timeout")]
        public int Timeout { get; set; }

        [XmlAttribute(AttributeName = "Proxy")]
        public string Proxy { get; set; }

        [XmlAttribute(AttributeName = "PageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// DataImport wraps DataConnectivityInfo, whose DataConnection list supplies the names
        /// shown by GetDataConnectionsNames.
        /// </summary>
        [XmlElement("DataImport")]
        public DataImport dataImport { get; set; }

        public ProxyDetail ActiveProxyInfo;

        [XmlAttribute(AttributeName = "ServiceCertificatePath")]
        public string ServiceCertificatePath { get; set; }
    }
    #endregion

    #region DataImport Related Classes
    [XmlRoot(ElementName = "DataImport")]
    public class DataImport
    {
        [XmlElement("DataConnectivityInfo")]
        public DataConnectivityInfo dataConnectivityInfo { get; set; }
    }

    [XmlRoot(ElementName = "DataConnectivityInfo")]
    public class DataConnectivityInfo
    {
        [XmlElement("DataConnection")]
        public List<DataConnection> dataConnection { get; set; }
    }

    [XmlRoot(ElementName = "DataConnection")]
    public class DataConnection
    {
        [XmlElement(ElementName = "Import")]
        public List<Import> import { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "Import")]
    public class Import
    {
        public const string PARTNERPROFILE = "PARTNERPROFILE";
        public const string DOCTYPE = "DOCTYPE";
        public const string TRANSACTION = "TRANSACTION";

        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }

        [XmlElement("FilterGroup")]
        public FilterGroup FilterGroup { get; set; }
    }

    /// <summary>
    /// Each Filters set names an attribute and lists its values; Condition stays "OR" when the XML
    /// omits it, and FilterGroup has its own Condition that also defaults to "OR".
    /// </summary>
    [XmlRoot(ElementName = "Filters")]
    public class Filters
    {
        [XmlElement(ElementName = "Filter")]
        public List<Filter> filter { get; set; }

        [XmlAttribute(AttributeName = "attributeName")]
        public string attributeName { get; set; }

        [XmlAttribute(AttributeName = "ApplyProfileFilter")]
        public string ApplyProfileFilter { get; set; }

        [XmlAttribute(AttributeName = "Condition")]
        public string Condition { get; set; } = "OR";
    }

    [XmlRoot(ElementName = "Filter")]
    public class Filter
    {
        public const string CORPNAME = "CORPNAME";
        public const string UNITNAME = "UNITNAME";
        public const string STATUS = "STATUS";
        public const string GROUPNAME = "GROUPNAME";
        public const string COUNTRY = "COUNTRY";
        public const string KEYWORD = "KEYWORD";

        public const string DOCTYPE = "DOCTYPE";
        public const string ROUTINGSTATUS = "ROUTINGSTATUS";
        public const string USERSTATUS = "USERSTATUS";
        /// <summary>
        /// SENDER and RECEIVER differ from their values, SENDERPROFILEFILTER and
        /// RECEIVERPROFILEFILTER.
        /// </summary>
        public const string SENDER = "SENDERPROFILEFILTER";
        public const string RECEIVER = "RECEIVERPROFILEFILTER";
        public const string JOBSTATUS = "JOBSTATUS";

        [XmlAttribute(AttributeName = "value")]
        public string value { get; set; }
    }


    [XmlRoot(ElementName = "FilterGroup")]
    public class FilterGroup
    {
        [XmlElement(ElementName = "Filters")]
        public List<Filters> Filters { get; set; }

        [XmlAttribute(AttributeName = "Condition")]
        public string Condition { get; set; } = "OR";
    }

    /// <summary>
    /// Uses the same constant names as the first six Filter constants but different values; for
    /// example, CORPNAME is "CorporationName" here and "CORPNAME" in Filter.
    /// </summary>
    public class ProfileQueryType
    {
        public const string CORPNAME = "CorporationName";
        public const string UNITNAME = "OrgUnitName";
        public const string STATUS = "Status";
        public const string GROUPNAME = "GroupName";
        public const string COUNTRY = "Country";
        public const string KEYWORD = "keywords";
    }

    /// <summary>
    /// Shares names with the transaction-side Filter constants, except for TIMEINTERVAL and the ID
    /// suffix on SENDERID and RECEIVERID.
    /// </summary>
    public class TransactionQueryType
    {
        public const string TIMEINTERVAL = "DocTimestamp";
        public const string DOCTYPE = "DocTypeID";
        public const string ROUTINGSTATUS = "RoutingStatus";
        public const string USERSTATUS = "UserStatus";
        public const string SENDERID = "SenderID";
        public const string RECEIVERID = "ReceiverID";
        public const string JOBSTATUS = "JobStatus";
    }

    #endregion
}
