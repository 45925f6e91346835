namespace QuanoLix
{
	/// <summary>
	/// Border pens of a control style (AlfaBorderStyle.Border, SetAllBorders): the width in pixels
	/// of a solid line, 0 for none, as the web controls render it ("{0}px solid").
	/// </summary>
	public static class AlfaBorders
	{
		public const int NOBORDER = 0;
		public const int SOLID = 1;
	}
}
