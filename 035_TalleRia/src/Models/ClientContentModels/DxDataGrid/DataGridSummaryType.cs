/*
 * Holds the lowercase summary type names for data grid totals: avg, count, custom, max, min and
 * sum.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid;

public static class DataGridSummaryType
{
	public const string Avg = "avg";

	public const string Count = "count";

	public const string Custom = "custom";

	public const string Max = "max";

	public const string Min = "min";

	public const string Sum = "sum";
}
