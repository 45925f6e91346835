using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    [Serializable]
    public class EntryExecutionInstruction
    {
        /// <summary>
        /// Datconnection name under which entry is present - Unique identifer of Entry configuration
        /// </summary>
        [XmlAttribute]
        public string DataConnectionName { get; set; }


        /// <summary>
        /// Entry in ServiceNow table need to get executed - Unique identifer of Entry configuration
        /// </summary>
        [XmlAttribute]
        public string DataConnectionEntryName { get; set; }

        /// <summary>
        /// listed table netchange fields 
        /// </summary>
        [XmlIgnore]
        public List<string> NetChangeFields { get; set; }

        /// <summary>
        /// Listed table netchange field
        /// </summary>
        [XmlAttribute]
        public string NetChangeFiled { get; set; }

        /// <summary>
        /// Determine whether Entry need to update or create newly
        /// </summary>
        [XmlAttribute]
        public bool EntryExists { get; set; }

        /// <summary>
        /// List of transform map need to get executed
        /// </summary>
        [XmlElement]
        public WebServiceDetails EntryWebServiceInfo { get; set; }

        /// <summary>
        /// List of attributes need to imported and their mapping definition of entry
        /// </summary>
        [XmlElement]
        public EntryAttributeDetails EntrylstAttributes { get; set; }

        /// <summary>
        /// Briritor class in which entry need to imported
        /// </summary>
        [XmlElement]
        public AlfaClassDetails AlfaClasslst { get; set; }

        /// <summary>
        /// Selected Alfareport name in which imported entry or at least given source table will imported on briritor 
        /// </summary>
        [XmlIgnore]
        public AlfaCore.AlfaReport SelectedReport { get; set; }


        /// <summary>
        /// Selected Alfareport name in which imported entry or at least given source table will imported on briritor 
        /// </summary>
        [XmlElement]
        public string sAlfaReport { get; set; }

        /// <summary>
        ///  Selected Alfareport Category name in which imported entry or at least given source table will imported on briritor 
        /// </summary>
        [XmlAttribute]
        public string sAlfaReportCategory { get; set; }

        /// <summary>
        /// Entry configuration is active for importing or not
        /// </summary>
        [XmlAttribute]
        public bool bIsActive { get; set; }

        /// <summary>
        /// Import All columns with service id as a flag whether its timestamp or not
        /// </summary>
        [XmlAttribute]
        public bool bIncludeAllColumns { get; set; }

        /// <summary>
        /// Entry Dataset for import
        /// </summary>
        [XmlIgnore]
        public AlfaCore.AlfaDataSet oImportDataSet { get; set; }

        /// <summary>
        /// Fetch Type for importing 
        /// </summary>
        [XmlAttribute]
        public ServiceNowFetchType oFetchType { get; set; }

        /// <summary>
        /// cretae copy of current entry execution from configuration for importing Asynchrounoulsy
        /// </summary>
        /// <returns></returns>
        public EntryExecutionInstruction CreateCopy()
        {
            // Builds an independent instruction so parallel imports can change their own lists
            // without touching the configuration; lists are new containers, but the items in them
            // are shared with the source.
            EntryExecutionInstruction oCopyInst = new EntryExecutionInstruction();

            //SimpleInformation
            oCopyInst.DataConnectionName = this.DataConnectionName;
            oCopyInst.DataConnectionEntryName = this.DataConnectionEntryName;

            // The copy always gets a non-null list, even when the source list is null or empty, so
            // callers can add to it without a null check.
            oCopyInst.NetChangeFields = new List<string>();
            if (this.NetChangeFields != null && this.NetChangeFields.Count > 0)
            {
                oCopyInst.NetChangeFields.AddRange(this.NetChangeFields);
            }

            // NetChangeFiled is the serialized single field, while NetChangeFields is XmlIgnore,
            // so both must be carried over.
            oCopyInst.NetChangeFiled = this.NetChangeFiled;
            oCopyInst.EntryExists = this.EntryExists;

            //SimpleCopyDetails
            oCopyInst.EntryWebServiceInfo = new WebServiceDetails
            {

                lstTransformMaps = new List<TransformMapDetails>(),
                WebServiceID = this.EntryWebServiceInfo?.WebServiceID
            };

            // A missing EntryWebServiceInfo still produces a WebServiceDetails with a null
            // WebServiceID and an empty transform map list.
            if (this.EntryWebServiceInfo?.lstTransformMaps != null)
            {
                oCopyInst.EntryWebServiceInfo.lstTransformMaps.AddRange(this.EntryWebServiceInfo.lstTransformMaps);
            }

            //Entry Attribute 
            oCopyInst.EntrylstAttributes = new EntryAttributeDetails
            {
                AlfaReportDisplayOption = this.EntrylstAttributes?.AlfaReportDisplayOption,
                EntryAttributesDetail = new List<AttributeMapping>()
            };

            // A missing EntrylstAttributes still gives a copy with a null display option and an
            // empty attribute list.
            if (this.EntrylstAttributes?.EntryAttributesDetail != null)
            {
                oCopyInst.EntrylstAttributes.EntryAttributesDetail.AddRange(this.EntrylstAttributes?.EntryAttributesDetail);
            }

            //Alfa Class 
            oCopyInst.AlfaClasslst = new AlfaClassDetails
            {
                AlfaClassInfo = new List<BriritorClassPropertyDetail>()
            };

            // The copy always has an AlfaClassDetails with a non-null AlfaClassInfo list, empty
            // when the source has none.
            if (this.AlfaClasslst?.AlfaClassInfo != null)
            {
                oCopyInst.AlfaClasslst.AlfaClassInfo.AddRange(this.AlfaClasslst.AlfaClassInfo);
            }

            // SelectedReport and oImportDataSet are reference assignments, so every copy points at
            // the same report and dataset objects as the source.
            oCopyInst.SelectedReport = this.SelectedReport;
            oCopyInst.sAlfaReport = this.sAlfaReport;
            oCopyInst.sAlfaReportCategory = this.sAlfaReportCategory;

            oCopyInst.bIsActive = this.bIsActive;
            oCopyInst.oImportDataSet = this.oImportDataSet;
            oCopyInst.bIncludeAllColumns = this.bIncludeAllColumns;
            oCopyInst.oFetchType = this.oFetchType;

            return oCopyInst;

        }


    }

    /// <summary>
    /// Holds the attribute mappings of one entry and the display option for the report.
    /// </summary>
    public class EntryAttributeDetails
    {

        [XmlAttribute]
        public string AlfaReportDisplayOption { get; set; }

        /// <summary>
        /// With no XmlElement attribute this list is written as a wrapper element with one child
        /// per mapping.
        /// </summary>
        public List<AttributeMapping> EntryAttributesDetail { get; set; }
    }

    /// <summary>
    /// Alfa class details to hold information of class name , property name , targettype , input output type 
    /// </summary>
    public class AlfaClassDetails
    {
        public List<BriritorClassPropertyDetail> AlfaClassInfo { get; set; }
    }

    /// <summary>
    /// Web service details 
    /// </summary>
    public class WebServiceDetails
    {
        [XmlAttribute]
        public string WebServiceID { get; set; }

        [XmlElement]
        public List<TransformMapDetails> lstTransformMaps { get; set; }
    }

    /// <summary>
    /// Transformation map detail to hold information about tranformaion - ExecutionOder
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("TransformMap : {TransformMapName, TransformMapID}")]
    public class TransformMapDetails
    {
        [XmlAttribute]
        public string TransformMapName { get; set; }

        [XmlAttribute]
        public string TransformMapID { get; set; }
    }

    /// <summary>
    /// Tranformation attribute mapping defination have information about source and target field means- SeriveNow and Briritor attributes name with Datatype and size of field and class name to hold 
    /// </summary>
    public class AttributeMapping
    {
        /// <summary>
        /// The XmlAttribute stands before the summary, so the doc comment is not attached to the
        /// property.
        /// </summary>
        [XmlAttribute]
        /// <summary>
        /// ServiceNow Filed Name 
        /// </summary>
        public string WSFieldName { get; set; }

        [XmlAttribute]
        /// <summary>
        /// Briritor class name 
        /// </summary>
        public string BriritorClassName { get; set; }

        [XmlAttribute]
        /// <summary>
        /// Briritor class Property name
        /// </summary>
        public string BriritorPropertyName { get; set; }

        [XmlAttribute]
        /// <summary>
        /// Value retrives by this field will update at the same class for multi transformationmap
        /// </summary>
        public bool WSFieldCoalesce { get; set; }

        [XmlAttribute]
        /// <summary>
        ///Property value will display on reort - value will be out cloumn no will increase
        /// </summary>
        public bool WSFieldDisplay { get; set; }

        /// <summary>
        /// These list properties are marked XmlAttribute, so XmlSerializer writes each one as a
        /// single attribute holding its items joined by spaces; items that contain spaces come back
        /// split apart.
        /// </summary>
        [XmlAttribute]
        public List<string> WSFieldTargetColumnName { get; set; }

        [XmlAttribute]
        public List<string> WSFieldTargetTableName { get; set; }

        [XmlAttribute]
        public List<string> WSFieldTransformMapName { get; set; }

        [XmlAttribute]
        public List<string> WSFieldInternalType { get; set; }

        [XmlAttribute]
        public List<string> WSFieldSize { get; set; }

        /// <summary>
        /// Status of each part of the mapping while it is edited; it is XmlIgnore, so it is never
        /// saved and is null after loading.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [XmlIgnore]
        public AttributeStatus oAttributeStatus { get; set; }

        [XmlAttribute]
        /// <summary>
        /// Recommended property name to match backe with target 
        /// </summary>
        public string ReportProperty { get; set; }
    }

    public class AttributeStatus
    {
        public Helpers.AlfaUtils.FieldStatus WsFieldName { get; set; }
        public Helpers.AlfaUtils.FieldStatus BriritorField { get; set; }
        public Helpers.AlfaUtils.FieldStatus WsFieldTargetColumn { get; set; }
        public Helpers.AlfaUtils.FieldStatus WsFieldInternalType { get; set; }
        public Helpers.AlfaUtils.FieldStatus WsFieldTargetTable { get; set; }

        public Helpers.AlfaUtils.FieldStatus WsFieldTransformMap { get; set; }
    }

    /// <summary>
    /// Briritor class and property information 
    /// </summary>
    public class BriritorClassPropertyDetail
    {
        [XmlAttribute]
        public string ClassName { get; set; }

        [XmlAttribute]
        public string ClassAliasName { get; set; }

        [XmlAttribute]
        public string PropertyName { get; set; }

        [XmlAttribute]
        public string PropertyShowName { get; set; }

        [XmlAttribute]
        public AlfaValueType PropertyType { get; set; }

        [XmlAttribute]
        public int PropertySize { get; set; }
    }

    /// <summary>
    /// Keeps one request and response pair along with the page set id and node name that the
    /// response belongs to.
    /// </summary>
    public class SNOWResponseDetails
    {
        public string sRequestContent { get; set; }
        public string sResponseContent { get; set; }
        public string sPageSetID { get; set; }
        public string sNodeName { get; set; }
    }
}
