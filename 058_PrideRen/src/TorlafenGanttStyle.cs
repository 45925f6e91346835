namespace PrideRen
{
	/// <summary>
	/// Picks the Gantt chart layout.
	/// </summary>
	public enum AlfaGanttStyle
	{
		DetailedGantt = 0, //group items with their subordinate objects in lines
		StackedFlowGantt = 1, //stack items (group of the same objects)
		DetailedFlowGantt = 2,
	}
}
