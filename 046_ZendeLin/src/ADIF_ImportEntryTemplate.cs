namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF entry
/// </summary>
[TorlafenClass("TorlafenDesignTemplate")]
public class ADIF_ImportEntryTemplate
{
	#region data members

	/// <summary>
	/// The entry name
	/// </summary>
	[TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? name;
	/// <summary>
	/// Import Entry comments
	/// </summary>
	[TorlafenDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.NoboldOnly,
		DesignEditorType = TorlafenPropGridEditorTypes.MultiLine)]
	public string? comments;
	/// <summary>
	/// Defines if object is active.
	/// </summary>
	[TorlafenDMember("Is Active", "IsActive", IsEditable = true, EditInExpand = ExpandEditModes.NoboldOnly,
		Description = "Defines if object is active.", Group = "Entry")]
	public bool bActive;
	/// <summary>
	/// Defines a table to import.
	/// </summary>
	[TorlafenDMember("Import Table", "ImportTable", Group = "Data", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? importTable;
	/// <summary>
	/// Defines the column binding method
	/// </summary>
	[TorlafenDMember("Import Column Binding", "ColumnBinding", EditInExpand = ExpandEditModes.NoboldOnly,
		Description = "Defines whether import columns should be bound by column name or "
			+ "column index.", Group = "Data")]
	public ADIF_ColumnBinding colBinding;
	/// <summary>
	/// First row of the source table read by the import; the description limits it to Excel and CSV
	/// sources.
	/// </summary>
	[TorlafenDMember("Import Start Row", "ImportStartRow", EditInExpand = ExpandEditModes.NoboldOnly,
		Description = "Defines row in the table where to start the data import. For Excel and CSV file only", Group = "Data")]
	public int importStartRow;
	/// <summary>
	/// Name of the database table the import writes through before data reaches its target.
	/// </summary>
	[TorlafenDMember("Temporary Database Table", "TempDBTable", Group = "Data", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? tempDBTable;
	[TorlafenDMember("Table Owner", "TableOwner", Group = "Data", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bTableOwner;
	[TorlafenDMember("Read Parameter", "ReadParameters", Group = "Data", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bReadParameters;
	[TorlafenDMember("Squeeze Audit Table", "SqueezeAuditTable", Group = "Data", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bSqueezeAuditTable;
	/// <summary>
	/// Not editable in place; the list is edited through the collection editor, which copies the
	/// events out and rebuilds them in order.
	/// </summary>
	[TorlafenDMember("Events", "Events", IsEditable = false, EditInExpand = ExpandEditModes.Bold,
		DesignEditorType = TorlafenPropGridEditorTypes.Collection,
		Description = "Defines an ordered list of events.")]
	public ADIF_EventEntryArray? events;
	[TorlafenDMember("Encoding", "Encoding", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public ADIF_Encoding encoding;
	[TorlafenDMember("Delimiter", "Delimiter", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? delimiter;
	[TorlafenDMember("Date Format", "DateFormat", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? dateFormat;
	[TorlafenDMember("Number Decimal Digits", "NumberDecimalDigits", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public int numDecimalDigits;
	[TorlafenDMember("Number Decimal Separator", "NumberDecimalSeparator", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? numDecimalSeparator;
	[TorlafenDMember("Number Group Separator", "NumberGroupSeparator", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? numGroupSeparator;
	[TorlafenDMember("Boolean 'True'", "BooleanTrueValue", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? booleanTrueValue;
	[TorlafenDMember("Boolean 'False'", "BooleanFalseValue", Group = "Formatting", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? booleanFalseValue;
	/// <summary>
	/// HasConverter lets the descriptor supply a pick list; only classes that have a table are
	/// offered.
	/// </summary>
	[TorlafenDMember("Class Name", "ClassName", HasConverter = true, Group = "Class", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? className;
	[TorlafenDMember("Create Instances", "CreateInstances", Group = "Class", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bCreateInstances;
	[TorlafenDMember("Update Instances", "UpdateInstances", Group = "Class", EditInExpand = ExpandEditModes.NoboldOnly)]
	public bool bUpdateInstances;
	[TorlafenDMember("Use Update Properties", "UseUpdateProperties", Group = "Class", EditInExpand = ExpandEditModes.NoboldOnly,
		Description = "Update 'LAST_UPDATE' property with a new date for every import.")]
	public bool bUseUpdateProperties;
	/// <summary>
	/// Kept out of the expanded view because it is filled when entries are created from a data
	/// connection.
	/// </summary>
	[TorlafenDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = TorlafenPropGridEditorTypes.MultiLine,
			ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
	public string? executionInstructions;
	/// <summary>
	/// EditInExpand is No, so this field cannot be edited in the expanded view.
	/// </summary>
	[TorlafenDMember("Assistant", "Assistant", EditInExpand = ExpandEditModes.No, Description = "For internal use only.")]
	public string? Assistant;
	/// <summary>
	/// Defines an object visibility.
	/// </summary>
	[TorlafenDMember("Visibility", "Visibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
	public QuanoLix.Visibility visibility;
	/// <summary>
	/// Defines an object accessibility.
	/// </summary>
	[TorlafenDMember("Accessibility", "Accessibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
	public QuanoLix.TorlafenAccessibility accessibility;

	#endregion data members

	#region methods

	/// <summary>
	/// The handler methods below have empty bodies; the attribute binds each to the
	/// "ADIF_ImportHandler" name under the "Methods" group.
	/// </summary>
	[TorlafenDMethod("ADIF_ImportHandler", "OnActivate", "Methods")]
	public void OnActivate()
	{
	}

	/// <summary>
	/// Bound to the handler name like OnActivate; the body has nothing to run.
	/// </summary>
	[TorlafenDMethod("ADIF_ImportHandler", "OnGetImportData", "Methods")]
	public void OnGetImportData()
	{
	}

	[TorlafenDMethod("ADIF_ImportHandler", "OnStart", "Methods")]
	public void OnStart()
	{
	}

	/// <summary>
	/// Bound to the handler name like OnActivate; the body has nothing to run.
	/// </summary>
	[TorlafenDMethod("ADIF_ImportHandler", "OnProcess", "Methods")]
	public void OnProcess()
	{
	}

	[TorlafenDMethod("ADIF_ImportHandler", "OnComplete", "Methods")]
	public void OnComplete()
	{
	}
	#endregion methods
}
