/*
 * Declares the members and handler methods the design property grid shows for an ADIF import
 * entry. ADIF_ImportEntryDescriptor uses it as its template and addresses members by the second
 * AlfaDMember argument. Members fall into the Entry, Data, Formatting and Class groups, plus
 * ungrouped ones such as Events, Visibility and Accessibility. The five handler methods carry
 * AlfaDMethod attributes naming ADIF_ImportHandler and the Methods group, and their bodies are
 * empty.
 */
namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF entry
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class ADIF_ImportEntryTemplate
{
	#region data members

	/// <summary>
	/// The entry name
	/// </summary>
	[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? name;
	/// <summary>
	/// Import Entry comments
	/// </summary>
	[AlfaDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.ReadOnly,
		DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
	public string? comments;
	/// <summary>
	/// Defines if object is active.
	/// </summary>
	[AlfaDMember("Is Active", "IsActive", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly,
		Description = "Defines if object is active.", Group = "Entry")]
	public bool bActive;
	/// <summary>
	/// Defines a table to import.
	/// </summary>
	[AlfaDMember("Import Table", "ImportTable", Group = "Data", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? importTable;
	/// <summary>
	/// Defines the column binding method
	/// </summary>
	[AlfaDMember("Import Column Binding", "ColumnBinding", EditInExpand = ExpandEditModes.ReadOnly,
		Description = "Defines whether import columns should be bound by column name or "
			+ "column index.", Group = "Data")]
	public ADIF_ColumnBinding colBinding;
	/// <summary>
	/// Its description limits it to Excel and CSV sources, and the descriptor hides it for the
	/// Access subtype.
	/// </summary>
	[AlfaDMember("Import Start Row", "ImportStartRow", EditInExpand = ExpandEditModes.ReadOnly,
		Description = "Defines row in the table where to start the data import. For Excel and CSV file only", Group = "Data")]
	public int importStartRow;
	/// <summary>
	/// Of the Data members after Import Table, this is the only one that stays visible for the
	/// Access subtype.
	/// </summary>
	[AlfaDMember("Temporary Database Table", "TempDBTable", Group = "Data", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? tempDBTable;
	[AlfaDMember("Table Owner", "TableOwner", Group = "Data", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bTableOwner;
	/// <summary>
	/// Read Parameter and Squeeze Audit Table, like Table Owner above, are hidden for the Access
	/// subtype.
	/// </summary>
	[AlfaDMember("Read Parameter", "ReadParameters", Group = "Data", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bReadParameters;
	[AlfaDMember("Squeeze Audit Table", "SqueezeAuditTable", Group = "Data", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bSqueezeAuditTable;
	/// <summary>
	/// Not editable inline; the descriptor hands the events to the collection editor as an
	/// ArrayList and builds a new ADIF_EventEntryArray from the edited list, keeping its order.
	/// </summary>
	[AlfaDMember("Events", "Events", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly,
		DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
		Description = "Defines an ordered list of events.")]
	public ADIF_EventEntryArray? events;
	/// <summary>
	/// Every Formatting member from here to Boolean 'False' is hidden by the descriptor for the
	/// Access subtype.
	/// </summary>
	[AlfaDMember("Encoding", "Encoding", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public ADIF_Encoding encoding;
	[AlfaDMember("Delimiter", "Delimiter", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? delimiter;
	[AlfaDMember("Date Format", "DateFormat", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? dateFormat;
	[AlfaDMember("Number Decimal Digits", "NumberDecimalDigits", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public int numDecimalDigits;
	[AlfaDMember("Number Decimal Separator", "NumberDecimalSeparator", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? numDecimalSeparator;
	[AlfaDMember("Number Group Separator", "NumberGroupSeparator", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? numGroupSeparator;
	[AlfaDMember("Boolean 'True'", "BooleanTrueValue", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? booleanTrueValue;
	[AlfaDMember("Boolean 'False'", "BooleanFalseValue", Group = "Formatting", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? booleanFalseValue;
	/// <summary>
	/// HasConverter pairs with the descriptor, which offers the sorted names of classes that have a
	/// table and reports that list as exclusive.
	/// </summary>
	[AlfaDMember("Class Name", "ClassName", HasConverter = true, Group = "Class", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? className;
	/// <summary>
	/// Create Instances, Update Instances and Use Update Properties are independent booleans; all
	/// three, along with Class Name, are hidden for the Access subtype.
	/// </summary>
	[AlfaDMember("Create Instances", "CreateInstances", Group = "Class", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bCreateInstances;
	[AlfaDMember("Update Instances", "UpdateInstances", Group = "Class", EditInExpand = ExpandEditModes.ReadOnly)]
	public bool bUpdateInstances;
	[AlfaDMember("Use Update Properties", "UseUpdateProperties", Group = "Class", EditInExpand = ExpandEditModes.ReadOnly,
		Description = "Update 'LAST_UPDATE' property with a new date for every import.")]
	public bool bUseUpdateProperties;
	/// <summary>
	/// Hidden from the expanded view, and also hidden for the Access subtype together with
	/// Assistant.
	/// </summary>
	[AlfaDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
			ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
	public string? executionInstructions;
	[AlfaDMember("Assistant", "Assistant", EditInExpand = ExpandEditModes.ReadOnly, Description = "For internal use only.")]
	public string? Assistant;
	/// <summary>
	/// Defines an object visibility.
	/// </summary>
	[AlfaDMember("Visibility", "Visibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
	public QuanoLix.Visibility visibility;
	/// <summary>
	/// Defines an object accessibility.
	/// </summary>
	[AlfaDMember("Accessibility", "Accessibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
	public QuanoLix.AlfaAccessibility accessibility;

	#endregion data members

	#region methods

	[AlfaDMethod("ADIF_ImportHandler", "OnActivate", "Methods")]
	public void OnActivate()
	{
	}

	[AlfaDMethod("ADIF_ImportHandler", "OnGetImportData", "Methods")]
	public void OnGetImportData()
	{
	}

	[AlfaDMethod("ADIF_ImportHandler", "OnStart", "Methods")]
	public void OnStart()
	{
	}

	[AlfaDMethod("ADIF_ImportHandler", "OnProcess", "Methods")]
	public void OnProcess()
	{
	}

	[AlfaDMethod("ADIF_ImportHandler", "OnComplete", "Methods")]
	public void OnComplete()
	{
	}
	#endregion methods
}
