namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF export atribute.
/// </summary>
[TorlafenClass("TorlafenDesignTemplate")]
public class ADIF_ExportAttributeTemplate
{
	#region data members
	/// <summary>
	/// Export column.
	/// </summary>
	[TorlafenDMember("Export Column", "Column", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? column;
	/// <summary>
	/// Range Query data connection templates.
	/// </summary>
	[TorlafenDMember("Range Query", "Range", EditInExpand = ExpandEditModes.NoboldOnly,
		DesignEditorType = TorlafenPropGridEditorTypes.MultiLine)]
	public string? RangeQuery;
	/// <summary>
	/// Property name.
	/// </summary>
	[TorlafenDMember("Property Name", "PropertyName", HasConverter = true, EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? PropertyName;
	/// <summary>
	/// Comments
	/// </summary>
	[TorlafenDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.NoboldOnly,
		DesignEditorType = TorlafenPropGridEditorTypes.MultiLine)]
	public string? comments;
	/// <summary>
	/// Caption for attribute.
	/// </summary>
	[TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? caption;
	/// <summary>
	/// Key "GenerateDoc" differs from the field name; descriptors find members by the key.
	/// </summary>
	[TorlafenDMember("Generate Help for Attribute", "GenerateDoc", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bGenerateHelp;
	/// <summary>
	/// Data type
	/// </summary>
	[TorlafenDMember("Data Type", "DataType", EditInExpand = ExpandEditModes.NoboldOnly)]
	public ADIF_DataType dt;
	/// <summary>
	/// Type of xml.
	/// </summary>
	[TorlafenDMember("XML Type", "XmlType", EditInExpand = ExpandEditModes.NoboldOnly)]
	public ADIF_XmlType xmlType;
	/// <summary>
	/// Xml tag name.
	/// </summary>
	[TorlafenDMember("XML Tag", "XmlTag", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? xmlTag;
	#endregion data members
}
