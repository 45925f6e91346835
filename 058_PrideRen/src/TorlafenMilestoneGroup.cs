/*
 * Groups a milestone can belong to: milestone, earmark or footnote, numbered from 0.
 */
namespace PrideRen
{
	public enum AlfaMilestoneGroup
	{
		Milestone = 0,
		Earmark = 1,
		Footnote = 2
	}
}
