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
	[AlfaDMember("Export Column", "Column", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? column;
	/// <summary>
	/// Range Query data connection templates.
	/// </summary>
	[AlfaDMember("Range Query", "Range", EditInExpand = ExpandEditModes.ReadOnly,
		DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
	public string? RangeQuery;
	/// <summary>
	/// Property name.
	/// </summary>
	[AlfaDMember("Property Name", "PropertyName", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
	public string? PropertyName;
	/// <summary>
	/// Comments
	/// </summary>
	[AlfaDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.ReadOnly,
		DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
	public string? comments;
	/// <summary>
	/// Caption for attribute.
	/// </summary>
	[AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? caption;
	/// <summary>
	/// Key "GenerateDoc" differs from the field name; descriptors find members by the key.
	/// </summary>
	[AlfaDMember("Generate Help for Attribute", "GenerateDoc", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bGenerateHelp;
	/// <summary>
	/// Data type
	/// </summary>
	[AlfaDMember("Data Type", "DataType", EditInExpand = ExpandEditModes.ReadOnly)]
	public ADIF_DataType dt;
	/// <summary>
	/// Type of xml.
	/// </summary>
	[AlfaDMember("XML Type", "XmlType", EditInExpand = ExpandEditModes.ReadOnly)]
	public ADIF_XmlType xmlType;
	/// <summary>
	/// Xml tag name.
	/// </summary>
	[AlfaDMember("XML Tag", "XmlTag", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? xmlTag;
	#endregion data members
}
