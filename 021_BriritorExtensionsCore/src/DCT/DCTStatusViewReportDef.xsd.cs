/*
 * Maps the report definition to XML through XmlSerializer attributes. Scalar settings become
 * attributes of the root element, and OrderedFields becomes a child element holding repeated
 * FieldDef elements. Most settings are kept as raw strings with no parsing here.
 * AreNewPropertiesEditable and topRecords are typed, so XmlSerializer converts their attribute
 * text. Query, ClassName and OrderedFields start non-null on a new instance.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

#nullable enable

namespace Briritor.Extensions.Core.DCT
{
    [XmlRoot(ElementName="DCTStatusViewReportXMLDef")]
    public class DCTStatusViewReportXMLDef
    {

        [XmlAttribute(AttributeName="ShouldValidateEditPermissions")]
        public string ShouldValidateEditPermissions { get; set; }

        /// <summary>
        /// As an xs:boolean attribute, XmlSerializer reads true, false, 1 or 0 and fails on other
        /// text.
        /// </summary>
        [XmlAttribute(AttributeName = "AreNewPropertiesEditable")]
        public bool AreNewPropertiesEditable { get; set; }

        [XmlAttribute(AttributeName="AreNewRoleTypesEditable")]
        public string AreNewRoleTypesEditable { get; set; }

        [XmlAttribute(AttributeName="AreNewIndicatorsEditable")]
        public string AreNewIndicatorsEditable { get; set; }

        [XmlAttribute(AttributeName="EnableSetAllProperties")]
        public string EnableSetAllProperties { get; set; }

        [XmlAttribute(AttributeName="EnableSetAllRoleTypes")]
        public string EnableSetAllRoleTypes { get; set; }

        [XmlAttribute(AttributeName="EnableSetAllIndicators")]
        public string EnableSetAllIndicators { get; set; }

        [XmlAttribute(AttributeName="EnforceClassEditingRules")]
        public string EnforceClassEditingRules { get; set; }

        [XmlAttribute(AttributeName="Query")]
        public string Query { get; set; } = "";

        [XmlAttribute(AttributeName="ClassName")]
        public string ClassName { get; set; } = "";

        [XmlAttribute(AttributeName="MaximumNumberRecordsInEditor")]
        public string MaximumNumberRecordsInEditor { get; set; }

        [XmlAttribute(AttributeName="RestrictPropertiesEditabilityByEditorDefinition")]
        public string RestrictPropertiesEditabilityByEditorDefinition { get; set; }

        [XmlAttribute(AttributeName="DetailViewCaption")]
        public string DetailViewCaption { get; set; }

        [XmlAttribute(AttributeName="DetailViewDesc")]
        public string DetailViewDesc { get; set; }

        [XmlAttribute(AttributeName="ObjectViewCaption")] 
        public string ObjectViewCaption { get; set; }

        [XmlAttribute(AttributeName="ObjectViewDesc")] 
        public string ObjectViewDesc { get; set; }

        /// <summary>
        /// Parsed as an int; a missing attribute leaves 0.
        /// </summary>
        [XmlAttribute(AttributeName="topRecords")] 
        public int topRecords { get; set; }

        [XmlElement(ElementName="OrderedFields")] 
        public OrderedFields OrderedFields { get; set; } = new OrderedFields();
    }

    [XmlRoot(ElementName="OrderedFields")]
    public class OrderedFields {
        /// <summary>
        /// XmlElement on a list writes each item as its own FieldDef element directly under
        /// OrderedFields, with no extra wrapper; the list itself may be null.
        /// </summary>
        [XmlElement(ElementName="FieldDef")] 
        public List<FieldDef>? FieldDef { get; set; }
    }

    [XmlRoot(ElementName="FieldDef")]
    public class FieldDef {
        [XmlAttribute(AttributeName="FieldType")]
        public FieldType FieldType { get; set; }

        [XmlAttribute(AttributeName="Name")]
        public string Name { get; set; }

        /// <summary>
        /// DCTStatusViewReportDef sets this from the inverted Selected grid mark; that class does
        /// not set IsShownInEditor or IsViewOnly.
        /// </summary>
        [XmlAttribute(AttributeName="IsIncludedInDataSet")]
        public bool IsIncludedInDataSet { get; set; }

        [XmlAttribute(AttributeName="IsShownInEditor")]
        public bool IsShownInEditor { get; set; }

        [XmlAttribute(AttributeName="IsViewOnly")]
        public bool IsViewOnly { get; set; }
    }
}
