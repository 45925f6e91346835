namespace QuanoLix
{
	/// <summary>
	/// Named anchor combinations of diagram object shapes. Scale anchors a shape to all four sides,
	/// so it stretches with its container in both directions.
	/// </summary>
	public static class DiagramObjectAnchor
	{
		public const AnchorStyles Scale = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
	}
}
