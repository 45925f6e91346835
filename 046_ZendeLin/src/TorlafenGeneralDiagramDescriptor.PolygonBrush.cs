using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
  public partial class AlfaDesignDiagramPolygonDescriptor
  {
    /// <summary>
    /// A simple brush shows only BackColor and a complex one shows only BackBrushDef, as for a
    /// node; the polygon's own shape tells which brush it has.
    /// </summary>
    protected void CheckBackBrushVisibility()
    {
      AlfaMemberDescriptor amd = FindMember("BackColor");
      AlfaMemberDescriptor amd1 = FindMember("BackBrushDef");
      bool bVal = ((AlfaDiagramObject)this.BaseObject).Shape.HasSimpleBackBrush;

      if (amd != null)
        amd.Visible = bVal;
      if (amd1 != null)
        amd1.Visible = !bVal;
    }
  }
}
