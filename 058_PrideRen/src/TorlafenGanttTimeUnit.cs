/*
 * Gantt time scale units from day to year, with Unknown as 0.
 */
namespace PrideRen
{
	public enum AlfaGanttTimeUnit
	{
		Unknown = 0,
		Day = 1,
		Week = 2,
		Month = 3,
		Quarter = 4,
		Year = 5,
	}
};
