namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF attribute
/// </summary>
[TorlafenClass("TorlafenDesignTemplate")]
public class ADIF_AttributeTemplate
{
	#region data members
	/// <summary>
	/// Source column of the import; "Column" is the key used to find this member.
	/// </summary>
	[TorlafenDMember("Import Column", "Column", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? column;
	[TorlafenDMember("Database Column", "DBColumn", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? DBColumn;
	/// <summary>
	/// HasConverter means a descriptor can supply values for this field.
	/// </summary>
	[TorlafenDMember("Property Name", "PropertyName", HasConverter = true, EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? PropertyName;
	[TorlafenDMember("Language", "Language", HasConverter = true, EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? language;
	[TorlafenDMember("Data Type", "DataType", EditInExpand = ExpandEditModes.NoboldOnly)]
	public ADIF_DataType DataType;
	/// <summary>
	/// Kept as text rather than a number.
	/// </summary>
	[TorlafenDMember("Size", "Size", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? Size;
	[TorlafenDMember("Rescan Back Relations", "RescanBackRelations", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bRescanBackRelations;
	/// <summary>
	/// HasConverter means a descriptor can supply values for this field.
	/// </summary>
	[TorlafenDMember("To Class", "ToClass", HasConverter = true, EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? ToClass;
	[TorlafenDMember("Back Relation", "BackRelation", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? BackRelation;
	/// <summary>
	/// Marks this attribute as a key of its class.
	/// </summary>
	[TorlafenDMember("Is Class Key", "IsKey", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bKey;
	[TorlafenDMember("Truncate to Size", "TruncateToSize", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bTruncateToSize;
	[TorlafenDMember("Trim Start", "TrimStart", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bTrimStart;
	[TorlafenDMember("Trim End", "TrimEnd", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bTrimEnd;
	/// <summary>
	/// Input and output formats are set apart, so text can be converted on import.
	/// </summary>
	[TorlafenDMember("Text Input Format", "InputTextFormat", EditInExpand = ExpandEditModes.NoboldOnly)]
	public TextFormat eInputTextFormat;
	[TorlafenDMember("Text Output Format", "OutputTextFormat", EditInExpand = ExpandEditModes.NoboldOnly)]
	public TextFormat eOutTextFormat;
	#endregion data members
}
