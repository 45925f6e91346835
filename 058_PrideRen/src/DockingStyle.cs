namespace PrideRen
{
	/// <summary>
	/// Values of a control definition's Dock, written by name (the values AlfaControlDef.DockStyle holds: Top, Bottom, Fill).
	/// </summary>
	internal enum DockingStyle
	{
		Top,
		Bottom,
		Fill
	}
}
