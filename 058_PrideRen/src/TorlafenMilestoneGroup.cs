namespace PrideRen
{
	/// <summary>
	/// Kind of milestone entry.
	/// </summary>
	public enum TorlafenMilestoneGroup
	{
		Milestone = 0,
		Earmark = 1,
		Footnote = 2
	}
}
