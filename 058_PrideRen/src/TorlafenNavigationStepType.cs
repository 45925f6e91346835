namespace PrideRen
{
	/// <summary>
	/// Kind of navigation step.
	/// </summary>
	public enum TorlafenNavigationStepType
	{
		GuideStep = 1,
		WorkStep = 2,
		Bookmark = 3
	}
}
