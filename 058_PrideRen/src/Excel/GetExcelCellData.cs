/*
 * Delegate that returns the value of one Excel cell, given its row and column numbers.
 */
namespace PrideRen.Excel
{
  public delegate object GetExcelCellData(int  rowNum, int colNum);
}
