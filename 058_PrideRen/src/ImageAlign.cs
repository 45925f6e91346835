namespace PrideRen
{
	/// <summary>
	/// Where the desktop's logo image sits in its area (AlfaApplicationInfo.LogoImageAlign).
	/// No caller reads a value yet; the horizontal placements are inferred from the name.
	/// </summary>
	public enum ImageAlign
	{
		Left,
		Center,
		Right
	}
}
