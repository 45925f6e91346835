namespace QuanoLix
{
	/// <summary>
	/// The places around a diagram element where a decoration text can stand; a decoration is
	/// identified by the value of its place. The values run from 1 in the order below, the range of
	/// the AlfaDecorationPosition stored with a DecorationDescription.
	/// </summary>
	public enum DecorationPosition
	{
		LeftTop = 1,
		MiddleTop = 2,
		RightTop = 3,
		RightMiddle = 4,
		RightBottom = 5,
		LeftMiddle = 6,
	}
}
