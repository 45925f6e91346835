namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF event entry
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class ADIF_EventEntryTemplate
{
	#region data members

	/// <summary>
	/// Checked against a 128-character limit by ADIF_EventEntryDescriptor when changed.
	/// </summary>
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
	/// Key "EvTemplate" must match the descriptor, which offers event template names as an
	/// exclusive pick list.
	/// </summary>
	[AlfaDMember("Event Template", "EvTemplate", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
	public string? eventTemplate;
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
}
