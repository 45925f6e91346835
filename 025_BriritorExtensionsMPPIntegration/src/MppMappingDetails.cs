/*
 * Holds the mapping details as XmlSerializer-ready classes: which stereotype maps to which level
 * and status, how Briritor classes and properties map to external ones, which custom fields an MPP
 * file carries, and extra export options. Members marked XmlAttribute serialize as attributes
 * named after the property. List members marked XmlElement become repeated elements without a
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// These members carry no Xml attributes, so XmlSerializer writes each one as a child element
    /// named after its property.
    /// </summary>
    [Serializable]
    public class MPPMappingDetails
    {
        public List<StereoTypeMapping> StereoTypeMappings { get; set; }

        public List<ClassPropertyMapping> ClassPropertyMappings { get; set; }

        public MppCustomFieldDetails MppCustomFieldInfo { get; set; }

        public AdditionalInfo AdditionalExportInfo { get; set; }
    }
    
    [Serializable]
    public class StereoTypeMapping
    {
        [XmlAttribute]
        public string StereoTypeName { get; set; }

        [XmlAttribute]
        public int MappingLevelID { get; set; }

        [XmlAttribute]
        public string StereoTypeStatus { get; set; }
    }

    [Serializable]
    public class PropertyMapping
    {
        [XmlAttribute]
        public string BriritorProperty { get; set; }
        [XmlAttribute]
        public string ExternalProperty { get; set; }
        [XmlAttribute]
        public bool IsVisible { get; set; }

        [XmlAttribute]
        public bool IsReadOnly { get; set; }
    }

    [Serializable]
    public class ClassPropertyMapping
    {
        [XmlAttribute]
        public string BriritorClass { get; set; }

        [XmlAttribute]
        public string ExternalClass { get; set; }

        /// <summary>
        /// Each PropertyMapping is written as a repeated PropertiesMap element inside its
        /// ClassPropertyMapping.
        /// </summary>
        [XmlElement]
        public List<PropertyMapping> PropertiesMap { get; set; }
    }

    [Serializable]
    public class MppCustomFieldDetails
    {
        [XmlElement]
        public List<MppCustomFieldDetail> MppCustomFields { get; set; }

        [XmlAttribute]
        public string SelectedMppFileName { get; set; }
    }

    [Serializable]
    public class MppCustomFieldDetail
    {
        [XmlAttribute]
        public string PropertyFieldId { get; set; }

        [XmlAttribute]
        public string PropertyType { get; set; }

        [XmlAttribute]
        public string PropertyAliasName { get; set; }
    }

    /// <summary>
    /// Pairs a sub-project file name with a stereotype name; unlike its neighbours, it carries no
    /// serialization attributes.
    /// </summary>
    public class SubProjectProperties
    {
        public string FileName { get; set; }

        public string StereoTypeName { get; set; }
    }

    [Serializable]
    public class AdditionalInfo
    {
        [XmlElement]
        public string MppTemplateFileIDocReference { get; set; }

        /// <summary>
        /// Written as a child element; when it is absent on read, it stays false.
        /// </summary>
        [XmlElement]
        public bool MatchProjectAliasWithBriritorAlias { get; set; }

        /// <summary>
        /// Contains the name of the custom field containing the briritor reference of an briritor object instance while sharing the mpp files among projects.
        /// </summary>
        [XmlElement]
        public string MppCustomFieldName { get; set; }
    }
}
