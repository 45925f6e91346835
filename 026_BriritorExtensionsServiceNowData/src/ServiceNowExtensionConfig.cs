/*
 * Describes the XML layout of a ServiceNow configuration read and written with XmlSerializer. A
 * ServiceNowConfig root holds an optional proxy, named data transfer mappings and data type
 * mappings. Each mapping pairs service access details (address, paths, credentials, authentication
 * switch) with connectivity settings: default paging, timeout, record and thread limits, plus data
 * connections that each list their entries. The ShouldSerialize methods and DefaultValue
 * attributes only affect writing, keeping unset or default values out of the output. On reading, a
 * missing attribute keeps its property initializer or type default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    #region ServiceNowExtensionConfig 
    // Serialization class to be used in xml deserialization. 
    /// <summary>
    /// Replcaement for service now configuration attributes files for multiple names 
    /// </summary>
    [XmlRoot("ServiceNowConfig")]
    public class ServiceNowExtensionConfig
    {

        [XmlElement("Proxy")]
        public Helpers.ProxyInfo Proxy { get; set; }
        [XmlElement("DataTransferMappings")]
        public DataTransferMappings DataTransferMappings { get; set; }

        [XmlElement("DataTypeMappings")]
        public SNOWDataTypeMappings DataTypeMappings { get; set; }
    }

    public class DataTransferMappings
    {
            /// <summary>
            /// Marked XmlElement on a list, so each DataTransferMapping element sits directly
            /// inside DataTransferMappings with no extra wrapper element.
            /// </summary>
            [XmlElement("DataTransferMapping")]
            public List<DataTransferMapping> lstDataTransferMapping { get; set; }
    }

    public class DataTransferMapping
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Starts as true, so a mapping whose XML has no IsActive attribute reads back as active.
        /// </summary>
        [XmlAttribute("IsActive")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// XmlSerializer calls this to decide whether to write IsActive, so it is written only when
        /// false; an active mapping produces no attribute at all.
        /// </summary>
        public bool ShouldSerializeIsActive()
        {
            return !IsActive;
        }

        [XmlElement("ServiceAccessInfo")]
        public ServiceAccessInfo ServiceAccessDetails { get; set; }

        [XmlElement("DataConnectivityInfo")]
        public ServiceNowGenericConnectivity GenericConnectivity { get; set; }
    }

    public class ServiceAccessInfo
    {
        [XmlElement("service")]
        public string service { get; set; }

        [XmlElement("apipath")]
        public string apipath { get; set; }

        [XmlElement("oauthpath")]
        public string oauthpath { get; set; }

        [XmlElement("username")]
        public string username { get; set; }

        [XmlElement("password")]
        public string password { get; set; }

        [XmlElement("client_id")]
        public string client_id { get; set; }

        [XmlElement("client_secret")]
        public string client_secret { get; set; }

        [XmlElement("useElevatedRights")]
        [DefaultValue(false)]
        public string useElevatedRights { get; set; }

        [XmlAttribute("Proxy")]
        [DefaultValue(null)]
        public string Proxy { get; set; }

        /// <summary>
        /// When true, ServiceNowHttpClient sends Basic authentication on GET requests while no
        /// OAuth token is held, and chooses a retry message when the token request fails;
        /// DefaultValue keeps false out of the written XML.
        /// </summary>
        [XmlAttribute("AutomaticSwitchToBasic")]
        [DefaultValue(false)]
        public bool AutomaticSwitchToBasic { get; set; }
        /// <summary>
        /// Not part of the XML; holds proxy settings only in memory.
        /// </summary>
        [XmlIgnore]
        public Helpers.AdditionalProxyInfo ProxyConnection { get; set; }
    }

    public class ServiceNowGenericConnectivity
    {
        /// <summary>
        /// Each DataConnection element appears directly inside DataConnectivityInfo, with no
        /// wrapper.
        /// </summary>
        [XmlElement("DataConnection")]
        public List<ServiceNowDataConnection> Dataconnections { get; set; }

        [XmlAttribute("DefaultPageSize")]
        public int DefaultPageSize { get; set; }

        [XmlAttribute("DefaultTimeout")]
        public int DefaultTimeout { get; set; }

        [XmlAttribute("DefaultMaxRecordCount")]
        public int DefaultMaxRecordCount { get; set; }

        [XmlAttribute("DefaultMaxThreadCount")]
        public int DefaultMaxThreadCount { get; set; }
    }

    public class ServiceNowDataConnection
    {
        [XmlAttribute("DataConnectionName")]
        public string DataConnectionName { get; set; }

        [XmlAttribute("FetchType")]
        public ServiceNowFetchType Type { get; set; }

        [XmlAttribute("PageSize")]
        public int PageSize { get; set; }
        /// <summary>
        /// PageSize, Timeout and MaxRecordCount are written only when above zero, so 0 or a
        /// negative value is left out and reads back as 0; IncludeDisplayValue is written only when
        /// true.
        /// </summary>
        public bool ShouldSerializePageSize()
        {
            return PageSize > 0;
        }

        [XmlAttribute("Timeout")]
        public int Timeout { get; set; }
        public bool ShouldSerializeTimeout()
        {
            return Timeout > 0;
        }


        [XmlAttribute("MaxRecordCount")]
        public int MaxRecordCount { get; set; }
        public bool ShouldSerializeMaxRecordCount()
        {
            return MaxRecordCount > 0;
        }


        [XmlAttribute("IncludeDisplayValue")]
        public bool IncludeDisplayValue { get; set; }
        public bool ShouldSerializeIncludeDisplayValue()
        {
            return IncludeDisplayValue;
        }

        [XmlAttribute("ReportCategory")]
        public string ReportCategory { get; set; }

        /// <summary>
        /// Each Entry element appears directly inside its DataConnection element.
        /// </summary>
        [XmlElement("Entry")]
        public List<EntryInfo> Entry { get; set; }

        [XmlAttribute("MaxThreadCount")]
        public int MaxThreadCount { get; set; }

        [XmlAttribute("Prefix")]
        public string Prefix { get; set; }

        [XmlAttribute("UseJson")]
        public bool UseJson { get; set; }
    }
    public class EntryInfo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Id")]
        public string ID { get; set; }

        [XmlAttribute("DisplayNameField")]
        public string DisplayNameField { get; set; }
    }

    #endregion
}
