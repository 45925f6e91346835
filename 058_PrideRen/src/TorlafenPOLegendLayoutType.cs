namespace PrideRen
{
	/// <summary>
	/// Specifies layout type for legend
	/// </summary>
	public enum AlfaPOLegendLayoutType
	{
		Vertical = 0,	// Use vertical orientation
		Horizontal = 1,	// Use horizontal orientation
	}
}
