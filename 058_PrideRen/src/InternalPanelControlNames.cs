namespace PrideRen
{
	/// <summary>
	/// Names of the panels of a view built in code, written into the control name by name (inferred from EditPageOfContentAreaSubviewFactory, whose other copies name the panel "pan").
	/// </summary>
	internal enum InternalPanelControlNames
	{
		pan
	}
}
