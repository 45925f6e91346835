namespace ZendeLin
{
	/// <summary>The runtime-complexity category of a presentation object (the template's default: leafs, the def's unset 0).</summary>
	public enum AlfaPresentationObjectCategory
	{
		Leafs = 0
	}
}
