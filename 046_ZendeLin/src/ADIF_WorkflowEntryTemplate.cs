namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF workflow entry
/// </summary>
[TorlafenClass("TorlafenDesignTemplate")]
public class ADIF_WorkflowEntryTemplate
{
	#region data members

	/// <summary>
	/// Checked against a 128-character limit by ADIF_WorkflowEntryDescriptor when changed.
	/// </summary>
	[TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? name;
	[TorlafenDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.NoboldOnly, DesignEditorType = TorlafenPropGridEditorTypes.MultiLine)]
	public string? comments;
	/// <summary>
	/// Defines if object is active.
	/// </summary>
	[TorlafenDMember("Is Active", "IsActive", IsEditable = true, EditInExpand = ExpandEditModes.NoboldOnly, Description = "Defines if object is active.", Group = "Entry")]
	public bool bActive;
	/// <summary>
	/// Key "WFTemplate" must match the descriptor, which offers design-time workflow templates as
	/// an exclusive pick list.
	/// </summary>
	[TorlafenDMember("Workflow Template", "WFTemplate", HasConverter = true, EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? workflow;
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
	/// <summary>
	/// Kept out of the expanded view; filled when entries are created from a data connection.
	/// </summary>
	[TorlafenDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = TorlafenPropGridEditorTypes.MultiLine, 
		ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
	public string? executionInstructions;
	/// <summary>
	/// EditInExpand is No, so this field cannot be edited in the expanded view.
	/// </summary>
	[TorlafenDMember("Assistant", "Assistant", EditInExpand = ExpandEditModes.No, Description = "For internal use only.")]
	public string? Assistant;
	#endregion data members
}
