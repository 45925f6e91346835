/*
 * Models a report grid cell built from a GridReportCellDef, with caption text, caption height and
 * a tree color as display state, plus a list type for such cells. The cell reads its layout type
 * from its definition to tell tree layouts from flat ones, and the list casts through ArrayList to
 * hand back typed cells.
 */
namespace ITPlanSolution {
    using System.Collections;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;

    using QuanoLix;
    using ZendeLin;


public class GridReportCell : GridReportItemBase
{
  protected Color treeColor = Color.Empty;
  /// <summary>
  /// Defaults to 10, and the setter accepts any value without a range check.
  /// </summary>
  protected int captionHeight = 10;
  protected string caption = "";

  public GridReportCell(GridReportCellDef aCellDef) : base(aCellDef)
  {
  }

  public GridReportCellDef CellDef	{
    // Throws InvalidCastException if baseDef holds anything other than a GridReportCellDef.
    get	{ return (GridReportCellDef) baseDef; }
  }

  public Color TreeColor {
    get { return treeColor; }
    set { treeColor = value; }
  }

  public int CaptionHeight {
    get { return captionHeight; }
    set { captionHeight = value; }
  }

  public string Caption {
    get { return caption; }
    set { caption = value; }
  }

  /// <summary>
  /// Only TreeHorizontal, TreeVertical and TreeExplorer count as tree layouts; Cluster does not,
  /// and any unlisted layout value also gives false.
  /// </summary>
  public bool IsTreeLayout()
  {
    switch (CellDef.LayoutType)
    {
      case CellLayoutType.TreeHorizontal: 
      case CellLayoutType.TreeVertical: 
      case CellLayoutType.TreeExplorer: 
        return true;

      case CellLayoutType.Horizontal: 
      case CellLayoutType.Vertical: 
      case CellLayoutType.Square: 
      case CellLayoutType.Cluster: 
            return false;
      }
    // Reached only for layout values that the switch does not list.
    return false;
  }
}

public class GridReportCellArray : AlfaObjectArray
{
  public GridReportCellArray() : base(4)
  {
  }

  public GridReportCellArray(int aSize) : base(aSize)
  {
  }

public new GridReportCell this[int index]
{
  // Throws InvalidCastException if an element stored through the base class is not a
  // GridReportCell.
  get	{ return (GridReportCell) ((ArrayList) this)[index];  }
  set	{ ((ArrayList) this)[index] = value; }
}
}
}
