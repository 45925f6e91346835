/*
 * Builds the view definition that hosts an expand designer. It is a captioned graphic view filled
 * by a design tree, plus a detail view holding a property grid and a Save button. The definition
 * carries the designer object itself. When the view is entered, the handler class named in
 * AssemblyClass takes the model source from Cntx and links the designer to the live view.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin.Expand
{
  public class Designer_ExplorerBased
  {
    protected AlfaModelSource ms;

    public Designer_ExplorerBased(AlfaModelSource ms)
    {
      this.ms = ms;
    }

    /// <summary>
    /// The base returns null unless a subclass overrides it.
    /// </summary>
    public virtual AlfaViewDef CreateViewDef()
    {
      return null;
    }
  }

  [AlfaClass("ViewHandler")]
  public class Designer_ExplorerBased_ViewHandler : AlfaExecutable
  {
    protected AlfaModelSource _ms;
    protected ExpandDesigner _designer;
    protected AlfaPresentationDesignTree _dTree;
    protected AlfaStrArray errors { get; set; } = new AlfaStrArray();

    /// <summary>
    /// The view's Tag and Name are both the designer type's text, and both views are marked
    /// System_Admin graphic views.
    /// </summary>
    public static ExpandDesignerViewDef CreateViewDef(AlfaModelSource ms, ExpandDesigner _designer)
    {
      ExpandDesignerViewDef viewDef = new ExpandDesignerViewDef
      {
        Designer = _designer,
        CanCreateBookmark = true
      };

      viewDef.Tag = _designer.DesignerType.ToString();
      viewDef.Name = _designer.DesignerType.ToString();
      viewDef.Caption = _designer.Caption;
      viewDef.HasCaptionBar = true;
      viewDef.Comment = "";
      viewDef.Accessibility = AlfaAccessibility.ReadOnly;
      viewDef.SaveContext = true;
      viewDef.Type = AlfaViewDef.Types.GraphicView;
      viewDef.DesignType = AlfaViewDef.DesignTypes.System_Admin;
      // AssemblyClass is the full name of this handler class, and the OnEnterView method entry
      // matches the AlfaMethod attribute on OnEnterView below.
      viewDef.AssemblyName = "ZendeLin";
      viewDef.AssemblyClass = "ZendeLin.Expand.Designer_ExplorerBased_ViewHandler";
      viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

      //DesignTree
      AlfaControlDef treeDef = new AlfaControlDef();
      viewDef.Controls.Add(treeDef);
      treeDef.Name = "exp_tree_ctrl";
      treeDef.Type = "Presentation";
      treeDef.SubType = "DesignTree";
      treeDef.Dock = "Fill";
      treeDef.Caption = _designer.Caption;
      AlfaViewDef detailViewDef = new AlfaViewDef
      {
        CanCreateBookmark = true,
        HasCaptionBar = false,
        SaveContext = true,
        Type = AlfaViewDef.Types.GraphicView,
        DesignType = AlfaViewDef.DesignTypes.System_Admin
      };
      detailViewDef.Buttons.Add(new AlfaButton()
      {
        Name = "Save",
        Caption = Tr.Translate("Save Changes"),
        Operation = ButtonOperation.Rename
      });
      viewDef.DetailViewDefinition = detailViewDef;

      //PropertyGrid
      treeDef = new AlfaControlDef();
      detailViewDef.Controls.Add(treeDef);
      treeDef.Name = "exp_grid_ctrl";
      treeDef.Type = "Presentation";
      treeDef.SubType = "PropertyGrid";
      treeDef.Dock = "Fill";
      treeDef.Caption = _designer.Caption;

      return viewDef;
    }
    private static AlfaButtonArray CreateButtons()
    {
      AlfaButtonArray buttons = new AlfaButtonArray();
      buttons.Add( new AlfaButton() { Name = "Save", Operation = ButtonOperation.Rename });
      return buttons;
    }
    [AlfaMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      _ms = Cntx.ModelSource;
      _designer = (aView.ViewDef as ExpandDesignerViewDef).Designer;
      _designer.View = (object)aView as AlfaView;
    }
  }

  [AlfaClass("ViewHandler")]
  public abstract class Designer_ViewBased_ViewHandler : AlfaExecutable
  {
    protected Designer_ViewBased_ViewHandler()
    {
    }
  }
}
