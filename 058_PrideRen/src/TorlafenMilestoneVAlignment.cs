/*
 * Vertical place of a milestone: centered by default, or top or bottom.
 */
namespace PrideRen
{
	public enum AlfaMilestoneVAlignment
	{
		Centered = 0,
		Top = 1,
		Bottom = 2
	}
}
