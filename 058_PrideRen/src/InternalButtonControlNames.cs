namespace PrideRen
{
	/// <summary>
	/// Names of the buttons of a view built in code, written into the control name by name (inferred from EditPageOfContentAreaSubviewFactory, whose other copies name the button "btn").
	/// </summary>
	internal enum InternalButtonControlNames
	{
		btn
	}
}
