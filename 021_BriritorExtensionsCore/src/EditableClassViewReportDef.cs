using System.Xml.Serialization;

namespace Briritor.Extensions.Core
{
	/// <summary>
	/// Maps the EditableClassViewReportDef element. Every attribute is kept as a string, so values
	/// such as flags and counts are written and read as raw text and any parsing happens where they
	/// are used. An attribute missing from the XML leaves its property null, and a null property is
	/// omitted when serializing. OrderedFields is the only child element; it holds the field
	/// definitions in document order.
	/// </summary>
	[XmlRoot(ElementName="EditableClassViewReportDef")]
	public class EditableClassViewReportDef
	{
		#region Report properties
		/// <summary>
		/// This property corresponds to element OrderedFields with respect to Briritor model.
		/// </summary>
		[XmlElement(ElementName="OrderedFields")]
		public OrderedFieldsDef OrderedFields { get; set; }
			
		/// <summary>
		/// This property corresponds to attribute ShouldValidateEditPermissions with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="ShouldValidateEditPermissions")]
		public string ShouldValidateEditPermissions { get; set; }	
		
		/// <summary>
		/// This property corresponds to attribute AreNewPropertiesEditable with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="AreNewPropertiesEditable")]
		public string AreNewPropertiesEditable { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute AreNewRoleTypesEditable with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="AreNewRoleTypesEditable")]
		public string AreNewRoleTypesEditable { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute AreNewIndicatorsEditable with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="AreNewIndicatorsEditable")]
		public string AreNewIndicatorsEditable { get; set; }
		
		
		/// <summary>
		/// This property corresponds to attribute EnableSetAllProperties with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="EnableSetAllProperties")]
		public string EnableSetAllProperties { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute EnableSetAllRoleTypes with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="EnableSetAllRoleTypes")]
		public string EnableSetAllRoleTypes { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute EnableSetAllIndicators with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="EnableSetAllIndicators")]
		public string EnableSetAllIndicators { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute EnforceClassEditingRules with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="EnforceClassEditingRules")]
		public string EnforceClassEditingRules { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute MaximumNumberRecordsInEditor with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="MaximumNumberRecordsInEditor")]
		public string MaximumNumberRecordsInEditor { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute RestrictPropertiesEditabilityByEditorDefinition with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="RestrictPropertiesEditabilityByEditorDefinition")]
		public string RestrictPropertiesEditabilityByEditorDefinition { get; set; }		
		
		/// <summary>
		/// This property corresponds to attribute Query with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="Query")]
		public string Query { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute ClassName with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="ClassName")]
		public string ClassName { get; set; }
		
		/// <summary>
		/// This property corresponds to attribute NumberOfFrozenColumns  with respect to Briritor model.
		/// </summary>
		[XmlAttribute(AttributeName="NumberOfFrozenColumns")]
		public string NumberOfFrozenColumns { get; set; }
		
		#endregion Report properties
	}
}
