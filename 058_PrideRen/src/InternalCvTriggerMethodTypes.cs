namespace PrideRen
{
	/// <summary>
	/// Trigger method types of a view built in code, written into AlfaMethod by name (inferred from EditPageOfContentAreaSubviewFactory, which binds OnEnterView).
	/// </summary>
	internal enum InternalCvTriggerMethodTypes
	{
		OnEnterView
	}
}
