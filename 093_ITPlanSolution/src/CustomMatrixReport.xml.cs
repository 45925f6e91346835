/*
 * Declares the grid template for a custom matrix report's three reference settings, all in the
 * Common group; CustomMatrixReportDescriptor names this class.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
  [AlfaClassAttribute("AlfaDesignTemplate")]
  public class  CustomMatrixReportTemplate
  {
    [AlfaDMemberAttribute("Cell Reference", "CellReference", Group="Common")]
    public int CellReference;

    [AlfaDMemberAttribute("Column Ref Index", "ColumnRefIndex", Group="Common")]
    public int ColumnRefIndex;

    [AlfaDMemberAttribute("Row Ref Index", "RowRefIndex", Group="Common")]
    public int RowRefIndex;
  }
}
