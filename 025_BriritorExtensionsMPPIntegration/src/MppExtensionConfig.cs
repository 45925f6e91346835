/*
 * Defines the XmlSerializer shape of the MicrosoftProjectPlanConfig XML object that
 * MPPConfigurationHelper deserializes: proxy settings, data connections, MPP-to-ADIF data type
 * pairs, property match filters and resource match options. The root name equals
 * MPPIntegrationConstants.MppConfigXml, so both must change together. Lists marked XmlElement have
 * no wrapper element of their own, so repeated children sit directly inside their parent, for
 * example several DataConnection elements inside DataConnections.
 */
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.MPPIntegration
{
    [XmlRoot("MicrosoftProjectPlanConfig")]
    public class MppExtensionConfig
    {
        [XmlElement("Proxy")]
        public ProxyInfo Proxy { get; set; }

        [XmlElement("DataConnections")]
        public DataConnections DataConnectionMappings { get; set; }

        [XmlElement("DataTypeMappings")]
        public DataTypeMappings DataTypeMappinglst { get; set; }

        [XmlElement("PropertyMatchFilters")]
        public PropertyMatchFilters PropertyMatchFilterLst { get; set; }

        [XmlElement("ResourceMatchOptions")]
        public ResourceMatchOptions ResourceMatchOptions { get; set; }
    }

    public class DataConnections
    {
        [XmlElement("DataConnection")]
        public List<DataConnection> LstDataConnection { get; set; }
    }

    public class DataConnection
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Defaults to true, so an element without the attribute counts as active. By the
        /// XmlSerializer ShouldSerialize convention, the next method causes the attribute to be
        /// written only when it is false.
        /// </summary>
        [XmlAttribute("IsActive")] 
        public bool IsActive { get; set; } = true;
        public bool ShouldSerializeIsActive() => !IsActive;

        [XmlAttribute("Proxy")]
        public string Proxy { get; set; }

        [XmlAttribute("ServiceURL")]
        public string ServiceUrl { get; set; }

        [XmlAttribute("ServiceUserName")]
        public string ServiceUserName { get; set; }

        [XmlAttribute("ServiceUserDomain")]
        public string ServiceUserDomain { get; set; }

        [XmlAttribute("ServicePassword")]
        public string ServicePassword { get; set; }

        /// <summary>
        /// DBDataSource, DBSchema, DBInitialCatalog, DBUsername and DBPassword feed the SQL
        /// connection that MPPServerProjectProcessor opens to read plans from the Project Server
        /// database.
        /// </summary>
        [XmlAttribute("DBDataSource")]
        public string DbDataSource { get; set; }

        [XmlAttribute("DBSchema")]
        public string DbSchema { get; set; }

        [XmlAttribute("DBInitialCatalog")]
        public string DbInitialCatalog { get; set; }

        [XmlAttribute("DBUsername")]
        public string DbUsername { get; set; }

        [XmlAttribute("DBPassword")]
        public string DbPassword { get; set; }
    }
    
    public class DataTypeMappings
    {
        [XmlElement("DataType")]
        public List<ExtensionDataType> DataType { get; set; }

        /// <summary>
        /// An absent attribute deserializes as false.
        /// </summary>
        [XmlAttribute("UnknownMPPTypeAsString")]
        public bool UnknownTypeAsString { get; set; }
    }

    public class ExtensionDataType
    {
        /// <summary>
        /// Each DataType element pairs one MPPType value with one ADIFType value as raw text.
        /// </summary>
        [XmlAttribute("MPPType")]
        public string MppDataType { get; set; }

        [XmlAttribute("ADIFType")]
        public string AdifDataType { get; set; }
    }
    
    public class PropertyMatchFilters
    {
        [XmlElement("Filter")]
        public List<PropertyMatchFilter> LstPropertyMatchFilter { get; set; }
    }

    public class PropertyMatchFilter
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Conditions are repeated Condition elements directly inside Filter, each naming a
        /// Briritor class and property.
        /// </summary>
        [XmlElement("Condition")]
        public List<Condition> Conditions { get; set; }
    }
    
    public class Condition
    {
        [XmlAttribute("Class")]
        public string BriritorClass { get; set; }

        [XmlAttribute("Property")]
        public string BriritorProperty { get; set; }
    }
    
    /// <summary>
    /// Nesting runs from ResourceMatchOptions to Class elements, then one MatchPatterns element,
    /// then Pattern elements. MPPConfigTranslations walks this path to collect pattern names.
    /// </summary>
    public class ResourceMatchOptions
    {
        [XmlElement("Class")]
        public List<MicrosoftProjectPlanConfigClass> MatchPatterns { get; set; }
    }

    public class MicrosoftProjectPlanConfigClass
    {
        [XmlElement("MatchPatterns")]
        public MatchPatterns Patterns { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Properties")]
        public string Properties { get; set; }
    }

    public class MatchPatterns
    {
        [XmlElement("Pattern")]
        public List<MatchPattern> MatchPattern { get; set; }
    }

    public class MatchPattern
    {
        /// <summary>
        /// This value is registered as a translatable string by MPPConfigTranslations.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
       
        /// <summary>
        /// Properties and Delimiter are kept as raw attribute text, and no splitting happens here.
        /// </summary>
        [XmlAttribute("Properties")]
        public string Properties { get; set; }
        
        [XmlAttribute("Delimiter")]
        public string Delimiter { get; set; }
    }
}
