/*
 * Defines the serializable shapes for the Apptio plugin: the XML configuration under ApptioConfig,
 * the settings stored with an ADIF execution and entry, the parameter bag passed between element
 * reads, the export upload request, and the result objects returned from service calls.
 * Configuration and table definitions rely on XmlSerializer attributes, so the element and
 * attribute names here fix the stored format. Every result class derives from ApptioErrorResponse,
 * whose ErrorResponse starts empty; callers treat a non-blank value as failure.
 * ApptioElementProcessingParams is read and rewritten by the connector methods as a call proceeds.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using QuanoLix;

namespace Briritor.Extensions.Apptio
{
    // Any Custom properties that needs to be stored at the adif level, should be provided via this structure.
    [XmlRoot(ElementName = "AdifExecutionInfo")]
    public class AdifExecutionInfo
    {
        /// <summary>
        /// Serialized as a nested ApptioTableDetails element, so the whole table definition,
        /// including its column list, is stored with the execution info.
        /// </summary>
        [XmlElement(ElementName = "ApptioTableDetails")]
        public ApptioElement anApptioTable { get; set; }

        /// <summary>
        /// SelAlfaReport is the persisted string form; SelectedAlfaReport below is XmlIgnore and
        /// lives only in memory, so it is null after deserialization until code sets it.
        /// </summary>
        [XmlElement(ElementName = "AlfaReport")]
        public string SelAlfaReport { get; set; }
        /// <summary>
        /// Written as an attribute on the AdifExecutionInfo root rather than as a child element; a
        /// null value is left out of the XML.
        /// </summary>
        [XmlAttribute("NetChangeField")]
        public string NetChangeParameter { get; set; }

        [XmlIgnore]
        public AlfaCore.AlfaReport SelectedAlfaReport { get; set; }
    }

    /// <summary>
    /// Runtime view of one entry that holds the same table, report and net-change values
    /// AdifExecutionInfo persists, plus name, status and reference; it has no serialization
    /// attributes.
    /// </summary>
    public class ApptioEntryInfo
    {
        public string sEntryName { get; set; }
        public EntryStatus currentStatus { get; set; }
        public AlfaReference EntryReference { get; set; }
        public ApptioElement EntryApptioTable { get; set; }
        public AlfaCore.AlfaReport SelAlfaReport { get; set; }
        public string NetChangeParam { get; set; }
    }
    /// <summary>
    /// Parameter bag handed through the table connector; its calls set bIsTable and replace
    /// ImportEntries, SReadPeriod, lstTimePeriods and InternalParams on the object they are given.
    /// </summary>
    public class ApptioElementProcessingParams : ICloneable
    {
        public string ElementName { get; set; }
        public AlfaReference SelDbConRef { get; set; }
        public ApptioElementReadSet ReadSection { get; set; }
        /// <summary>
        /// When blank, the versioning call fills SReadPeriod from the project's default time period
        /// before normalizing it.
        /// </summary>
        public string SReadPeriod { get; set; }
        public string SReadPeriod_To { get; set; }
        public List<ImportEntry> ImportEntries { get; set; }

        // Temporary Internal properties
        public ElementProcessingParamsInternal InternalParams { get; set; }

        /// <summary>
        /// Periods in project order; the versioning call searches this list for SReadPeriod and
        /// maps one response column per entry, so it must be set whenever the caller supplies
        /// SReadPeriod.
        /// </summary>
        public List<string> lstTimePeriods { get; set; }

        public string sViewPath { get; set; }

        public bool bIsTable { get; set; }

        public string ComponentID { get; set; }
        public bool IsExport { get; set; }

        /// <summary>
        /// MemberwiseClone gives a shallow copy: the ImportEntries and lstTimePeriods lists and the
        /// InternalParams object are shared with the original, so changing their contents affects
        /// both, while assigning a new list on one copy leaves the other untouched.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    /// <summary>
    /// Filled by the versioning call: StartCount is the index of the read period in lstTimePeriods
    /// and EndCount is derived from it and the list size.
    /// </summary>
    public class ElementProcessingParamsInternal
    {
        public string SEnvName { get; set; }
        public string SAppName { get; set; }
        public int StartCount { get; set; }
        public int EndCount { get; set; }
        public int PageSize { get; set; }
    }
    #region Plugin Config Parameters
    // Entire structure zoomed at a level that the Plugin has been configured with
    // This serves as the Base entry point to access all the diferrent properties required to connect to the extension.
    [XmlRoot("ApptioConfig")]
    public class ApptioConfig
    {
        /// <summary>
        /// Root of the plugin configuration; the proxy settings and the mapping list are both child
        /// elements of ApptioConfig.
        /// </summary>
        [XmlElement("Proxy")]
        public ProxyInfo Proxy { get; set; }
        [XmlElement("DataTransferMappings")]
        public DataTransferMappings DataTransferMappings { get; set; }
    }

    public class DataTransferMappings
    {
        /// <summary>
        /// XmlElement on a list makes each mapping a repeated DataTransferMapping element directly
        /// inside DataTransferMappings, with no extra wrapper per item.
        /// </summary>
        [XmlElement("DataTransferMapping")]
        public List<DataTransferMapping> lstDataTransferMapping { get; set; }
    }
    public class DataTransferMapping
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// Defaults to true, so a mapping whose XML lacks the IsActive attribute reads back as
        /// active.
        /// </summary>
        [XmlAttribute("IsActive")]
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// XmlSerializer finds this method by its ShouldSerialize name; returning !IsActive writes
        /// the attribute only when it is false. Example: IsActive true writes nothing, and reading
        /// that XML back yields true again from the initializer.
        /// </summary>
        public bool ShouldSerializeIsActive()
        {
            return !IsActive;
        }

        [XmlElement("ServiceConnectionInfo")]
        public ServiceConnectionInfo ServiceConnectionDetails { get; set; }

        [XmlElement("ImportSettings")]
        public ImportSettings ImprtSetting { get; set; }

        [XmlElement("ExportSettings")]
        public ExportSettings ExportSetting { get; set; }
    }
    public class ServiceConnectionInfo
    {
        /// <summary>
        /// The table connector uses Serviceurl as the REST base path for every table read.
        /// </summary>
        [XmlAttribute("Serviceurl")]
        public string Serviceurl { get; set; }

        [XmlAttribute("Frontdoorurl")]
        public string Frontdoorurl { get; set; }
        
        [XmlAttribute("Datalinkurl")]
        public string Datalinkurl { get; set; }

        [XmlAttribute("EnvCustomerName")]
        public string EnvCustomerName { get; set; }

        [XmlAttribute("EnvName")]
        public string EnvName { get; set; }
        [XmlAttribute("Apipath")]
        public string Apipath { get; set; }
        [XmlAttribute("UlsApiPath")]
        public string UlsApiPath { get; set; }
        /// <summary>
        /// Enum attribute written and read by member name; a name in the XML that matches no member
        /// makes deserialization fail.
        /// </summary>
        [XmlAttribute("LoginType")]
        public ApptioLoginType LoginType { get; set; }
        [XmlAttribute("UserName")]
        public string UserName { get; set; }

        [XmlAttribute("Password")]
        public string Password { get; set; }
        [XmlAttribute("PublicKey")]
        public string PublicKey { get; set; }
        [XmlAttribute("SecreteKey")]
        public string SecreteKey { get; set; }

        /// <summary>
        /// Unlike its neighbours, useElevatedRights is a child element rather than an attribute,
        /// and it is held as a string.
        /// </summary>
        [XmlElement("useElevatedRights")]
        [System.ComponentModel.DefaultValue(false)]
        public string useElevatedRights { get; set; }

        /// <summary>
        /// DefaultValue(null) keeps XmlSerializer from writing the attribute when Proxy is null.
        /// </summary>
        [XmlAttribute("Proxy")]
        [System.ComponentModel.DefaultValue(null)]
        public string Proxy { get; set; }
    }
    public class ImportSettings
    {
        /// <summary>
        /// Integer attributes missing from the XML stay 0 after deserialization.
        /// </summary>
        [XmlAttribute("PageSize")]
        public int PageSize { get; set; }
        [XmlAttribute("Timeout")]
        public int Timeout { get; set; }
        [XmlAttribute("MaxRecordCount")]
        public int MaxRecordCount { get; set; }
        [XmlAttribute("MaxThreadCount")]
        public int MaxThreadCount { get; set; }
    }
    public class ExportSettings
    {
        [XmlAttribute("Timeout")]
        public int Timeout { get; set; }
        [XmlAttribute("TimeInMinutesToGetStatus")]
        public int TimeInMinutesToGetStatus { get; set; }
    }
    #endregion
    #region Apptio data Return parameters
    /// <summary>
    /// Export request shape; appId starts with a fixed value while the other members stay null
    /// until set.
    /// </summary>
    public class ApptioExportStruct
    {
        public string appId { get; set; } = "Briritor";
        public string name { get; set; }
        public Metadata metadata { get; set; }
        public List<string> uploadIds { get; set; }
        public UploadTargetMappings uploadTargetMapping { get; set; }
    }

    /// <summary>
    /// autoCheckin defaults to true; host, domain and project start null.
    /// </summary>
    public class Metadata
    {
        public string host { get; set; }
        public bool autoCheckin { get; set; } = true;
        public string domain { get; set; }
        public string project { get; set; }
    }

    /// <summary>
    /// Carries a single target mapping under the member name upload_id_multi.
    /// </summary>
    public class UploadTargetMappings
    {
        public UploadTargetMapping upload_id_multi { get; set; }
    }

    /// <summary>
    /// Inherits host, autoCheckin, domain and project from Metadata, so a target mapping carries
    /// those four alongside its own fields; defaults are source NOT_SPECIFIED, format json and
    /// overwrite true.
    /// </summary>
    public class UploadTargetMapping : Metadata
    {
        public string name { get; set; }
        public string table { get; set; }
        public string period { get; set; }
        public string source { get; set; } = "NOT_SPECIFIED";
        public string format { get; set; } = "json";
        public bool overwrite { get; set; } = true;
        public string fileName { get; set; }
        public string uploadId { get; set; }
    }
    #region Response Parameters
    /// <summary>
    /// Each result type in this region adds its payload to the inherited ErrorResponse; string
    /// members start empty and collections start as new empty instances, so a result returned early
    /// on error has no null members.
    /// </summary>
    public class ApptioTokenDetail : ApptioErrorResponse
    {
        public string ApptioToken { get; set; } = string.Empty;
    }
    public class ApptioEnvironmentDetails : ApptioErrorResponse
    {
        public string EnvID { get; set; } = string.Empty;
        public string EnvName { get; set; } = string.Empty;
        public AlfaStrArray AvailableApplications { get; set; } = new AlfaStrArray();
    }
    public class ApptioApplicationBranches : ApptioErrorResponse
    {
        public string ApplicaitionName { get; set; } = string.Empty;
        public AlfaStrArray AvailableBranches { get; set; } = new AlfaStrArray();
    }
    public class ApptioElementDetails : ApptioErrorResponse
    {
        public List<ApptioElement> ApptioTables { get; set; } = new List<ApptioElement>();
    }
    public class ApptioTableVersionedDetails : ApptioErrorResponse
    {
        public List<string> LstVersionedPeriod { get; set; } = new List<string>();
    }
    /// <summary>
    /// Identifiers of the multipart upload, its process and its status session, plus status code,
    /// error code, detail and message strings, all empty until filled.
    /// </summary>
    public class ApptioExportDetails : ApptioErrorResponse
    {
        public string MultipartUploadId { get; set; } = string.Empty;
        public string MultipartUploadProcessId { get; set; } = string.Empty;
        public string MultipartCalcStatusSessionId { get; set; } = string.Empty;
        public string Statuscode { get; set; } = string.Empty;
        public string ErrorCode { get; set; } = string.Empty;
        public string Detail { get; set; } = string.Empty;
        public string SessionId { get; set; } = string.Empty;
        public string devEnvStatus { get; set; } = string.Empty;
        public string stgEnvStatus { get; set; } = string.Empty;
        public string prdEnvStatus { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;

    }
    #endregion Response parameters
    #region Apptio Dataset

    /// <summary>
    /// Table or report definition stored as XML; most settings are attributes, so null strings are
    /// left out and missing bools read back as false.
    /// </summary>
    [XmlRoot(ElementName = "ApptioElementDetail")]
    public class ApptioElement
    {
        [XmlAttribute]
        public string Name { get; set; } = string.Empty;

        [XmlAttribute]
        public bool FetchOnlyOnDataChange { get; set; }

        [XmlAttribute]
        public bool FetchOnlyForUpdatedTimePeriod { get; set; }

        /// <summary>
        /// Enum attribute stored by member name.
        /// </summary>
        [XmlAttribute]
        public ApptioElementDataFetchType FetchType { get; set; }

        [XmlAttribute]
        public string LastUpdated { get; set; }

        [XmlAttribute]
        public bool UpdatedInCurrentMonth { get; set; }

        [XmlAttribute]
        public string SelectedTimePeriod { get; set; }

        /// <summary>
        /// XmlElement on a list writes one ColumnsList element per column directly under
        /// ApptioElementDetail, not a single wrapper; the initializer keeps TableColumns non-null
        /// when no columns are stored.
        /// </summary>
        [XmlElement(ElementName = "ColumnsList")]
        public List<ApptioColumnInfo> TableColumns { get; set; } = new List<ApptioColumnInfo>();

        [XmlAttribute]
        public bool IsReport { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public bool DateBucketised { get; set; }

        /// <summary>
        /// Not persisted, so it reads 0 after loading from XML.
        /// </summary>
        [XmlIgnore]
        public int iRowCount { get; set; }

        /// <summary>
        /// dbConnectionRef is the persisted string; dbConRef below is the typed view over it and is
        /// not serialized.
        /// </summary>
        [XmlAttribute]
        public string dbConnectionRef { get; set; }
        [XmlIgnore]
        public AlfaReference dbConRef
        {
            // Blank or whitespace text yields AlfaReference.Empty; any other text builds a new
            // AlfaReference on each get.
            get
            {
                if (!string.IsNullOrWhiteSpace(dbConnectionRef))
                {
                    return new AlfaReference(dbConnectionRef);
                }
                else return AlfaReference.Empty;
            }
            // Stores the reference as its ref string, which is what the dbConnectionRef attribute
            // then carries.
            set
            {
                dbConnectionRef = value.ToRefString();
            }
        }

        /// <summary>
        /// Not persisted; false after deserialization.
        /// </summary>
        [XmlIgnore]
        public bool bCreateNewTable { get; set; }
    }
    /// <summary>
    /// Column definition keeping two data type attributes, eDefaultColType and eColType, side by
    /// side.
    /// </summary>
    [XmlRoot(ElementName = "ApptioColumnInfo")]
    public class ApptioColumnInfo
    {
        [XmlAttribute]
        public string sColName { get; set; }

        [XmlAttribute]
        public AlfaCore.ADIF_DataType eDefaultColType { get; set; }

        [XmlAttribute]
        public AlfaCore.ADIF_DataType eColType { get; set; }

        [XmlAttribute]
        public bool bColInclude { get; set; }

        [XmlAttribute]
        public string BriritorColumnName { get; set; }
        [XmlAttribute]
        public int ColSize { get; set; }
        [XmlAttribute]
        public string ApptioResponsePath { get; set; }
        [XmlAttribute]
        public ApptioDateFieldType ApptioDateType { get; set; }
    }

    /// <summary>
    /// ErrorResponse is XmlIgnore, so serializing a derived type such as ApptioProjectSettings
    /// never writes the error text.
    /// </summary>
    public class ApptioErrorResponse
    {
        [XmlIgnore]
        public string ErrorResponse { get; set; } = string.Empty;
    }

    /// <summary>
    /// Sorts column names into four type lists; the counting methods add the four list sizes
    /// without checking for overlap, so a name placed in two lists counts twice.
    /// </summary>
    public class ApptioDataTypeIdentifier
    {
        public List<string> RealValueColumns { get; set; }
        public List<string> DateTimeColumns { get; set; }
        public List<string> StringColumns { get; set; }
        public List<string> TextColumns { get; set; }

        public ApptioDataTypeIdentifier()
        {
            this.RealValueColumns = new List<string>();
            this.DateTimeColumns = new List<string>();
            this.StringColumns = new List<string>();
            this.TextColumns = new List<string>();
        }

        /// <summary>
        /// Example: 3 real, 2 date-time, 1 string and 0 text columns sum to 6, so
        /// IsAllIdentified(6) is true and IsAllIdentified(7) is false.
        /// </summary>
        public bool IsAllIdentified(int iColCount)
        {
            return (iColCount == (RealValueColumns.Count + DateTimeColumns.Count + StringColumns.Count + TextColumns.Count));
        }
        public int ColumnsIdentified()
        {
            return (RealValueColumns.Count + DateTimeColumns.Count + StringColumns.Count + TextColumns.Count);
        }
    }

    /// <summary>
    /// The versioning call reads DefaultTimePeriod and AvailableTimePeriods from this when no read
    /// period was given.
    /// </summary>
    [XmlRoot(ElementName = "ApptioProjectSettings")]
    public class ApptioProjectSettings : ApptioErrorResponse
    {
        [XmlAttribute]
        public string IsoLocale { get; set; }

        [XmlAttribute]
        public int WinLocale { get; set; }

        [XmlAttribute]
        public string AvailableStartTimePeriod { get; set; }

        [XmlAttribute]
        public string AvailableEndTimePeriod { get; set; }
        
        [XmlAttribute]
        public string DefaultTimePeriod { get; set; }

        /// <summary>
        /// Serialized as repeated elements, since XmlSerializer cannot write a list as an attribute.
        /// </summary>
        [XmlElement]
        public List<string> AvailableTimePeriods { get; set; }

        [XmlAttribute]
        public string DefiningCalendarMonth { get; set; }

    }

    public class ApptioReportMetainfo : ApptioErrorResponse
    {
        public int iTableRowCount { get; set; }
        public int iRowNumOfTotal { get; set; }
    }
    #endregion Apptio Dataset 
    #endregion Apptio data Return parameters
}
