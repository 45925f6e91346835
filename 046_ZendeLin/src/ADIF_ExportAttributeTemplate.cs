namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF export atribute.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class ADIF_ExportAttributeTemplate
{
	#region data members
	/// <summary>
	/// Export column.
	/// </summary>
	[AlfaDMember("Export Column", "Column", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? column;
	/// <summary>
	/// Range Query data connection templates.
	/// </summary>
	[AlfaDMember("Range Query", "Range", EditInExpand = ExpandEditModes.NoboldOnly,
		DesignEditorType = AlfaPropGridEditorTypes.MultiLine)]
	public string? RangeQuery;
	/// <summary>
	/// Property name.
	/// </summary>
	[AlfaDMember("Property Name", "PropertyName", HasConverter = true, EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? PropertyName;
	/// <summary>
	/// Comments
	/// </summary>
	[AlfaDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.NoboldOnly,
		DesignEditorType = AlfaPropGridEditorTypes.MultiLine)]
	public string? comments;
	/// <summary>
	/// Caption for attribute.
	/// </summary>
	[AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? caption;
	/// <summary>
	/// Key "GenerateDoc" differs from the field name; descriptors find members by the key.
	/// </summary>
	[AlfaDMember("Generate Help for Attribute", "GenerateDoc", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bGenerateHelp;
	/// <summary>
	/// Data type
	/// </summary>
	[AlfaDMember("Data Type", "DataType", EditInExpand = ExpandEditModes.NoboldOnly)]
	public ADIF_DataType dt;
	/// <summary>
	/// Type of xml.
	/// </summary>
	[AlfaDMember("XML Type", "XmlType", EditInExpand = ExpandEditModes.NoboldOnly)]
	public ADIF_XmlType xmlType;
	/// <summary>
	/// Xml tag name.
	/// </summary>
	[AlfaDMember("XML Tag", "XmlTag", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? xmlTag;
	#endregion data members
}
