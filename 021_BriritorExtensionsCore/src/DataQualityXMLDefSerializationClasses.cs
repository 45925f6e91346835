/*
 * Object model that XmlSerializer maps the report definition XML onto. DataQualityXMLDef is the
 * root: its settings are XML attributes, and its field list is nested as DataQualityFields
 * containing repeated DataQualityFieldDef elements. Each field extends the generic editable-view
 * field with captions, references and factor-analysis flags. The view handler deserializes this
 * model from the presentation control's XmlDef and reads it directly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.Core
{

    /// <summary>
    /// XmlRoot only applies when a type is serialized as the document root; nested, the element
    /// name comes from the parent's XmlElement.
    /// </summary>
    [XmlRoot(ElementName = "EditableClassViewEnumProviderParameterMap")]
    public class EditableClassViewEnumProviderParameterMap
    {

        [XmlAttribute(AttributeName = "InputControlName")]
        public string InputControlName { get; set; }

        [XmlAttribute(AttributeName = "ProviderParameterName")]
        public string ProviderParameterName { get; set; }
    }

    [XmlRoot(ElementName = "ParametersMapping")]
    public class ParametersMapping
    {

        /// <summary>
        /// Without a wrapper element, each EditableClassViewEnumProviderParameterMap element sits
        /// directly inside ParametersMapping.
        /// </summary>
        [XmlElement(ElementName = "EditableClassViewEnumProviderParameterMap")]
        public List<EditableClassViewEnumProviderParameterMap> EditableClassViewEnumProviderParameterMap { get; set; }
    }

    [XmlRoot(ElementName = "MasterFieldIdDef")]
    public class MasterFieldIdDef
    {

        [XmlAttribute(AttributeName = "FieldType")]
        public string FieldType { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "EditableClassViewEnumProvider")]
    public class EditableClassViewEnumProvider
    {

        [XmlElement(ElementName = "ParametersMapping")]
        public ParametersMapping ParametersMapping { get; set; }

        [XmlElement(ElementName = "MasterFieldIdDef")]
        public MasterFieldIdDef MasterFieldIdDef { get; set; }

        [XmlAttribute(AttributeName = "ProviderName")]
        public string ProviderName { get; set; }

        [XmlAttribute(AttributeName = "ProviderType")]
        public string ProviderType { get; set; }
    }

    /// <summary>
    /// Flags here are kept as text; OnEnterView assigns them as the string "true".
    /// </summary>
    [XmlRoot(ElementName = "EditableClassViewFieldDef")]
    public class EditableClassViewFieldDef
    {

        [XmlAttribute(AttributeName = "FieldType")]
        public string FieldType { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "IsIncludedInDataSet")]
        public string IsIncludedInDataSet { get; set; }

        [XmlAttribute(AttributeName = "IsShownInEditor")]
        public string IsShownInEditor { get; set; }

        [XmlAttribute(AttributeName = "IsViewOnly")]
        public string IsViewOnly { get; set; }

        [XmlElement(ElementName = "EditableClassViewEnumProvider")]
        public EditableClassViewEnumProvider EditableClassViewEnumProvider { get; set; }

    }

    /// <summary>
    /// Re-declares Name and FieldType, hiding the base properties of the same name. Code that holds
    /// the object typed as DataQualityFieldDef reads and writes these copies.
    /// </summary>
    [XmlRoot(ElementName = "DataQualityFieldDef")]
    public class DataQualityFieldDef : EditableClassViewFieldDef
    {

        [XmlAttribute(AttributeName = "Caption")]
        public string Caption { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "FieldType")]
        public string FieldType { get; set; }

        [XmlAttribute(AttributeName = "DisplayFieldType")]
        public string DisplayFieldType { get; set; }

        [XmlAttribute(AttributeName = "Reference")]
        public string Reference { get; set; }

        /// <summary>
        /// Bool attributes accept xs:boolean text ("true", "false", "1", "0"); an absent attribute
        /// leaves false.
        /// </summary>
        [XmlAttribute(AttributeName = "IsExcludedInFactorAnalysis")]
        public bool IsExcludedInFactorAnalysis { get; set; }

        [XmlAttribute(AttributeName = "IsSoftExcludedInFactorAnalysis")]
        public bool IsSoftExcludedInFactorAnalysis { get; set; }

        /// <summary>
        /// GetTranslatableStrings compares this with Caption to decide whether the caption was
        /// edited.
        /// </summary>
        [XmlAttribute(AttributeName = "EditableCaption")]
        public string EditableCaption { get; set; }

        [XmlAttribute(AttributeName = "ResolutionHint")]
        public string ResolutionHint { get; set; }

        [XmlAttribute(AttributeName = "ResolutionView")]
        public string ResolutionView { get; set; }

    }

    [XmlRoot(ElementName = "DataQualityFields")]
    public class DataQualityFields
    {

        /// <summary>
        /// Field definitions appear as repeated DataQualityFieldDef elements directly under
        /// DataQualityFields; OnEnterView inserts an ID field at index 0 of this list.
        /// </summary>
        [XmlElement("DataQualityFieldDef")]
        public List<DataQualityFieldDef> DataQualityFieldDef { get; set; }
    }

    /// <summary>
    /// Root of the definition; OnEnterView copies Threshold, ClusterSize, MaxStringComplex,
    /// ParentGroupRef, Prefix, Stereotype, ClassName, ReportRef and defaultString into the
    /// clustering parameters.
    /// </summary>
    [XmlRoot("DataQualityXMLDef")]
    public class DataQualityXMLDef : EditableClassViewReportDef
    {
        [XmlElement("DataQualityFields")]
        public DataQualityFields DataQualityFields { get; set; }


        /// <summary>
        /// Translatable strings are scanned out of this text; it must be present for that scan to
        /// run.
        /// </summary>
        [XmlAttribute(AttributeName = "Query")]
        public string Query { get; set; }

        /// <summary>
        /// Class whose objects are counted for the estimated run time and matched against the
        /// class-group mapping.
        /// </summary>
        [XmlAttribute(AttributeName = "ClassName")]
        public string ClassName { get; set; }

        [XmlAttribute(AttributeName = "NumberOfViewsVariance")]
        public string NumberOfViewsVariance  { get; set; }

        [XmlAttribute(AttributeName = "NumberOfViewsFactor")]
        public string  NumberOfViewsFactor { get; set; }

        /// <summary>
        /// These counts are kept as text, not as numbers.
        /// </summary>
        [XmlAttribute(AttributeName = "NumberOfBuckets")]
        public string  NumberOfBuckets  { get; set; }

        [XmlAttribute(AttributeName = "defaultInteger")]
        public int  defaultInteger  { get; set; }

        [XmlAttribute(AttributeName = "defaultBool")]
        public int  defaultBool { get; set; }

        [XmlAttribute(AttributeName = "defaultIndicator")]
        public int  defaultIndicator { get; set; }

        /// <summary>
        /// Added to the translatable strings when non-empty, and passed on as the default string
        /// marker.
        /// </summary>
        [XmlAttribute(AttributeName = "defaultString")]
        public string  defaultString { get; set; }

        [XmlAttribute(AttributeName = "displayShowProperty")]
        public bool   displayShowProperty { get; set; }

        /// <summary>
        /// Int attributes left out of the XML deserialize as 0.
        /// </summary>
        [XmlAttribute(AttributeName = "Threshold")]
        public int Threshold { get; set; }

        [XmlAttribute(AttributeName = "ClusterSize")]
        public int ClusterSize { get; set; }

        [XmlAttribute(AttributeName = "MaxStringComplex")]
        public int MaxStringComplex { get; set; }

        [XmlAttribute(AttributeName = "ParentGroupRef")]
        public string ParentGroupRef { get; set; }

        [XmlAttribute(AttributeName = "Stereotype")]
        public string Stereotype { get; set; }

        [XmlAttribute(AttributeName = "Prefix")]
        public string Prefix { get; set; }

        [XmlAttribute(AttributeName = "ForeColor")]
        public string ForeColor { get; set; }

        [XmlAttribute(AttributeName = "BackColor")]
        public string BackColor { get; set; }

        /// <summary>
        /// Column name used in the SQL filter that finds this report's class-group objects.
        /// </summary>
        [XmlAttribute(AttributeName = "ReportRef")]
        public string ReportRef { get; set; }
        
        [XmlAttribute(AttributeName = "MaxColumnHeaderLength")]
        public int MaxColumnHeaderLength { get; set; }

        [XmlAttribute(AttributeName = "rowEliminationPercentage")]
        public int rowEliminationPercentage { get; set; }

        [XmlAttribute(AttributeName = "chartHeight")]
        public int chartHeight { get; set; }

        [XmlAttribute(AttributeName = "chartWidth")]
        public int chartWidth { get; set; }

        [XmlAttribute(AttributeName = "DetailViewCaption")]
        public string DetailViewCaption { get; set; }

        [XmlAttribute(AttributeName = "DetailViewDesc")]
        public string DetailViewDesc { get; set; }

        [XmlAttribute(AttributeName = "ObjectViewCaption")]
        public string ObjectViewCaption { get; set; }

        [XmlAttribute(AttributeName = "ObjectViewDesc")]
        public string ObjectViewDesc { get; set; }

        [XmlAttribute(AttributeName = "topRecords")]
        public int topRecords { get; set; }

    }

}
