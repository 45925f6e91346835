/*
 * Declares the members the design property grid shows for an ADIF workflow entry, and
 * ADIF_WorkflowEntryDescriptor uses it as its template. Each AlfaDMember pairs a caption with the
 * member name the descriptor matches on.
 */
namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF workflow entry
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class ADIF_WorkflowEntryTemplate
{
	#region data members

	[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? name;
	[AlfaDMember("Comments", "Comments", Group = "Entry", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
	public string? comments;
	/// <summary>
	/// Defines if object is active.
	/// </summary>
	[AlfaDMember("Is Active", "IsActive", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines if object is active.", Group = "Entry")]
	public bool bActive;
	/// <summary>
	/// The descriptor checks for the WFTemplate member name when it offers design-time workflow
	/// template names through the converter.
	/// </summary>
	[AlfaDMember("Workflow Template", "WFTemplate", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
	public string? workflow;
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
	/// <summary>
	/// Hidden from the expanded view, like Visibility and Accessibility; its description says it is
	/// updated when entries are created from a data connection.
	/// </summary>
	[AlfaDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, 
		ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
	public string? executionInstructions;
	[AlfaDMember("Assistant", "Assistant", EditInExpand = ExpandEditModes.ReadOnly, Description = "For internal use only.")]
	public string? Assistant;
	#endregion data members
}
