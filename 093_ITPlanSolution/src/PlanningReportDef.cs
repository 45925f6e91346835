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
  /// Only CollapseNodes, ExpandNodes and NodeToLeafs count as tree layouts; NodesToLeaf does not,
  /// and any unlisted layout value also gives false.
  /// </summary>
  public bool IsTreeLayout()
  {
    switch (CellDef.LayoutType)
    {
      case CellLayoutType.CollapseNodes: 
      case CellLayoutType.ExpandNodes: 
      case CellLayoutType.NodeToLeafs: 
        return true;

      case CellLayoutType.FirstVisibleNode: 
      case CellLayoutType.MaxHiddenMinVisibleNode: 
      case CellLayoutType.MaxVisibleMinHiddenNode: 
      case CellLayoutType.NodesToLeaf: 
            return false;
      }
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
  // Throws InvalidCastException if an element of another type was stored through the base list.
  get	{ return (GridReportCell) ((ArrayList) this)[index];  }
  set	{ ((ArrayList) this)[index] = value; }
}
}
}
