namespace PrideRen
{
	/// <summary>
	/// Trigger method types of an input control, written into AlfaMethod by name (inferred from EditPageOfContentAreaSubviewFactory, which binds a submit button's OnSubmit).
	/// </summary>
	internal enum InputControlTriggerMethodTypes
	{
		OnSubmit
	}
}
