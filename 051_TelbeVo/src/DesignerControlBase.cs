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

    protected abstract void AddEmbededScripts();

    public override void CreateContent(bool bInsertScript)
    {
      DesignTreeControl tree = new DesignTreeControl(owner, designer.Explorer, designer.Id);
      tree.ID = designer.ExplorerId;
      tree.Style["position"] = "absolute";
      tree.Style["top"] = "0px";
      tree.Style["bottom"] = "0px";
      this.Controls.Add(tree);
      // Both children are created before docking, because docking arranges controls that already
      // exist.
      tree.CreateContent(true);

      PropertyGridControl grd = new PropertyGridControl(owner, designer.Grid);
      this.Controls.Add(grd);
      grd.ID = designer.Grid.Id;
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
