/*
 * Kinds of navigation step: guide step, work step or bookmark, numbered from 1.
 */
namespace PrideRen
{
	public enum AlfaNavigationStepType
	{
		GuideStep = 1,
		WorkStep = 2,
		Bookmark = 3
	}
}
