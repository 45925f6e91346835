/*
 * Milestone marker shapes numbered 0 to 5, with Rectangle as the default.
 */
namespace PrideRen
{
	public enum AlfaMilestoneShape
	{
		Rectangle = 0,
		Triangle = 1,
		Circle = 2,
		Diamond = 3,
		FlippedTriangle = 4,
		Icon = 5,
	}
}
