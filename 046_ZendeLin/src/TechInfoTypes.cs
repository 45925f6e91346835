namespace ZendeLin
{
	/// <summary>The technical information a presentation object's template shows (the template's default: none).</summary>
	public enum TechInfoTypes
	{
		None = 0
	}
}
