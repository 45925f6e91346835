/*
 * Lists text directions with explicit values, and NotSet is zero, the default.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
	public enum TextOrientationStyle
	{
		NotSet		= 0,
		LeftToRight	= 1,
		TopToBottom	= 2,
		RightToLeft	= 3,
		BottomToTop	= 4
	}
}
