namespace PrideRen
{
	/// <summary>
	/// Specifies gantt chart data item draw type
	/// </summary>
	public enum AlfaGanttItemType
	{
		/// <summary>
		/// Values begin at 1.
		/// </summary>
		Rectangle = 1,
		StartEndLine = 2,
		Milestone = 3,
		IconLine = 4,
	}
}
