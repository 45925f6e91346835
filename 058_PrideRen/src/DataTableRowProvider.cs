/*
 * Delegate that returns the AlfaDataSetRow for a row number, so callers can pass a row lookup as a
 * function.
 */
using AlfaCore;

namespace PrideRen
{
	public delegate AlfaDataSetRow DataTableRowProvider(int rowNum);
}
