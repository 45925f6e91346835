using System.Collections.Generic;
namespace AlfaCore.DataWorkbench;

/// <summary>
/// Список рабочих сред данных
/// </summary>
public class DataWorkbenchArray : List<DataWorkbenchDef>
{
	/// <summary>
	/// Holds the same item type as DataWorkbenchDefArray but none of its lookups.
	/// </summary>
	public DataWorkbenchArray()
	{ }
}
