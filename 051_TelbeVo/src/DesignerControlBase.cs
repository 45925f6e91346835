using System.Configuration.Assemblies;
using System.Linq;
using System.Security;
using System.Security.Permissions;

using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;
using PrideRen.Html;
using PrideRen.Expand;

namespace TelbeVo
{
  public abstract class DesignerControlBase : POControl
  {
    protected int treeWidth = 500;
    protected WebDesignerBase designer = null;
    // A design tree shows its explorer and property grid like a designer (designer stays null).
    AlfaPresentationDesignTree designTree = null;
    /// <summary>
    /// The JavaScript variable name is the designer id plus "_app", the same pattern as
    /// WFDiagramDesignerControl.GetJsVarName.
    /// </summary>
    public DesignerControlBase(IContentProvider anOwner, WebDesignerBase anObj)
      : base(anOwner, anObj)
    {
      designer = anObj;
      Style["overflow"] = "auto";
      ID = designer.Id;
      varName = designer.Id + "_app";
      ClassName = "po jsobj";
    }

    /// <summary>
    /// A design tree (explorer and property grid without a designer) laid out the same way; its tree
    /// id follows the designer's pattern (id + "_tree").
    /// </summary>
    public DesignerControlBase(IContentProvider anOwner, AlfaPresentationDesignTree anObj)
      : base(anOwner, anObj)
    {
      designTree = anObj;
      Style["overflow"] = "auto";
      ID = anObj.Id;
      varName = anObj.Id + "_app";
      ClassName = "po jsobj";
    }

    protected abstract void AddEmbededScripts();

    public override void CreateContent(bool bInsertScript)
    {
      AlfaExplorer explorer = designer != null ? designer.Explorer : designTree.Explorer;
      AlfaPresentationPropertyGrid grid = designer != null ? designer.Grid : designTree.Grid;
      DesignTreeControl tree = new DesignTreeControl(owner, explorer, presObj.Id);
      tree.ID = designer != null ? designer.ExplorerId : designTree.Id + "_tree";
      tree.Style["position"] = "absolute";
      tree.Style["top"] = "0px";
      tree.Style["bottom"] = "0px";
      this.Controls.Add(tree);
      // Both children are created before docking, because docking arranges controls that already
      // exist.
      tree.CreateContent(true);

      PropertyGridControl grd = new PropertyGridControl(owner, grid);
      this.Controls.Add(grd);
      grd.ID = grid.Id;
      grd.Style["position"] = "absolute";
      grd.Style["top"] = "0px";
      grd.Style["bottom"] = "0px";
      // The grid's tab indices start at 3000, so they come after the tree's in tab order.
      grd.SetTabIndexAttribute(3000); // magic number from right reference to topmost row
      grd.CreateContent(true);

      DockedControlsArry dc = new DockedControlsArry(owner);
      // The explorer tree is docked on the left at treeWidth pixels, 500 by default, and the
      // property grid fills the rest of the space.
      dc.AddDockedControl(tree, VSPanelDocking.Left, this.treeWidth, "");
      dc.AddFillControl(grd, true, false);
      DockingSupport.DockControls(this, dc);

      if (bInsertScript)
        this.AddEmbededScripts();
    }
  }
}
