/*
 * Gantt connection anchor: Start, End or Date, numbered 1 to 3.
 */
namespace PrideRen
{
	public enum GanttConnectionPosition
	{
		Start = 1,
		End = 2,
		Date = 3
	}
}
