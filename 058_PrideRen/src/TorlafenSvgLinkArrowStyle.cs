namespace PrideRen
{
	/// <summary>
	/// Defines the look and feel of an <see cref="SvgLinkObject"/> arrowhead.
	/// </summary>
	public enum AlfaSvgLinkArrowStyle
	{
		/// <summary>
		/// Values are not contiguous, so store them by number rather than by position.
		/// </summary>
		None = 0,
		Angle = 1,
		Triangle = 2,
		Circle = 6,
		Square = 7,
		Rhomb = 9
	}
}
