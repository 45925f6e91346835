/*
 * Kinds of data table filter item: a prefilter, a color rule or a picture rule, numbered 0 to 2.
 */
namespace PrideRen
{
	public enum DTFilterItemType
	{
		Prefilter = 0,
		ColorRule = 1,
		PictureRule = 2,
	}
}
