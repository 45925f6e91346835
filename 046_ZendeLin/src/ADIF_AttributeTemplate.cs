/*
 * Declares the members the design-time property grid shows for one ADIF attribute mapping. Each
 * field carries an AlfaDMember attribute that pairs a display caption with a member name, and
 * every member is read-only when edited in the expanded view. The class holds only fields; the
 * grid reads their attributes, and Property Name, Language and To Class are the members whose
 * values go through a converter.
 */
namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF attribute
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class ADIF_AttributeTemplate
{
	#region data members
	[AlfaDMember("Import Column", "Column", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? column;
	[AlfaDMember("Database Column", "DBColumn", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? DBColumn;
	[AlfaDMember("Property Name", "PropertyName", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
	public string? PropertyName;
	[AlfaDMember("Language", "Language", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
	public string? language;
	[AlfaDMember("Data Type", "DataType", EditInExpand = ExpandEditModes.ReadOnly)]
	public ADIF_DataType DataType;
	/// <summary>
	/// Size is kept as a string, not a number; the Truncate to Size flag below refers to it.
	/// </summary>
	[AlfaDMember("Size", "Size", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? Size;
	[AlfaDMember("Rescan Back Relations", "RescanBackRelations", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bRescanBackRelations;
	[AlfaDMember("To Class", "ToClass", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
	public string? ToClass;
	[AlfaDMember("Back Relation", "BackRelation", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? BackRelation;
	[AlfaDMember("Is Class Key", "IsKey", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bKey;
	[AlfaDMember("Truncate to Size", "TruncateToSize", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bTruncateToSize;
	[AlfaDMember("Trim Start", "TrimStart", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bTrimStart;
	[AlfaDMember("Trim End", "TrimEnd", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bTrimEnd;
	/// <summary>
	/// Input and output formats are separate TextFormat values, so the format a value is read in
	/// can differ from the one it is written in.
	/// </summary>
	[AlfaDMember("Text Input Format", "InputTextFormat", EditInExpand = ExpandEditModes.ReadOnly)]
	public TextFormat eInputTextFormat;
	[AlfaDMember("Text Output Format", "OutputTextFormat", EditInExpand = ExpandEditModes.ReadOnly)]
	public TextFormat eOutTextFormat;
	#endregion data members
}
