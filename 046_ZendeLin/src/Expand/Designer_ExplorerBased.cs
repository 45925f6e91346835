using Torlafen.Core;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin.Expand
{
  /// <summary>
  /// Base for designers that supply a view definition. Returns none by default.
  /// </summary>
  public class Designer_ExplorerBased
  {
    protected TorlafenModelSource ms;

    public Designer_ExplorerBased(TorlafenModelSource ms)
    {
      this.ms = ms;
    }

    public virtual TorlafenViewDef CreateViewDef()
    {
      return null;
    }
  }

  [TorlafenClass("ViewHandler")]
  public class Designer_ExplorerBased_ViewHandler : TorlafenExecutable
  {
    protected TorlafenModelSource _ms;
    protected ExpandDesigner _designer;
    protected TorlafenPresentationDesignTree _dTree;
    protected TorlafenStrArray errors { get; set; } = new TorlafenStrArray();

    /// <summary>
    /// Builds the designer view: a design tree filling the main view, and a detail view holding a
    /// property grid and a Save button.
    /// </summary>
    public static ExpandDesignerViewDef CreateViewDef(TorlafenModelSource ms, ExpandDesigner _designer)
    {
      ExpandDesignerViewDef viewDef = new ExpandDesignerViewDef
      {
        Designer = _designer,
        CanCreateBookmark = true
      };

      // The designer type gives both the tag and the name, so each designer type has one view
      // definition name.
      viewDef.Tag = _designer.DesignerType.ToString();
      viewDef.Name = _designer.DesignerType.ToString();
      viewDef.Caption = _designer.Caption;
      viewDef.HasCaptionBar = true;
      viewDef.Comment = "";
      viewDef.Accessibility = TorlafenAccessibility.ReadOnly;
      viewDef.SaveContext = true;
      viewDef.Type = TorlafenViewDef.Types.Registrator;
      viewDef.DesignType = TorlafenViewDef.DesignTypes.System_Admin;
      viewDef.AssemblyName = "ZendeLin";
      // Must match this class's full name and the "OnEnterView" method below, because the view
      // loads its handler by these strings.
      viewDef.AssemblyClass = "ZendeLin.Expand.Designer_ExplorerBased_ViewHandler";
      viewDef.Methods.Add(new TorlafenMethod("OnEnterView", "OnEnterView"));

      //DesignTree
      TorlafenControlDef treeDef = new TorlafenControlDef();
      viewDef.Controls.Add(treeDef);
      treeDef.Name = "exp_tree_ctrl";
      treeDef.Type = "Presentation";
      treeDef.SubType = "DesignTree";
      treeDef.Dock = "Fill";
      treeDef.Caption = _designer.Caption;
      TorlafenViewDef detailViewDef = new TorlafenViewDef
      {
        CanCreateBookmark = true,
        HasCaptionBar = false,
        SaveContext = true,
        Type = TorlafenViewDef.Types.Registrator,
        DesignType = TorlafenViewDef.DesignTypes.System_Admin
      };
      detailViewDef.Buttons.Add(new TorlafenButton()
      {
        Name = "Save",
        Caption = Tr.Translate("Save Changes"),
        Operation = ButtonOperation.RenameUnit
      });
      viewDef.DetailViewDefinition = detailViewDef;

      //PropertyGrid
      treeDef = new TorlafenControlDef();
      detailViewDef.Controls.Add(treeDef);
      treeDef.Name = "exp_grid_ctrl";
      treeDef.Type = "Presentation";
      treeDef.SubType = "PropertyGrid";
      treeDef.Dock = "Fill";
      treeDef.Caption = _designer.Caption;

      return viewDef;
    }
    private static TorlafenButtonArray CreateButtons()
    {
      TorlafenButtonArray buttons = new TorlafenButtonArray();
      buttons.Add( new TorlafenButton() { Name = "Save", Operation = ButtonOperation.RenameUnit });
      return buttons;
    }
    [TorlafenMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView(ITorlafenView aView)
    {
      _ms = Cntx.ModelSource;
      // Links the designer to the live view. This assumes the view was built by CreateViewDef,
      // because a different ViewDef type makes the cast null and the next line throws.
      _designer = (aView.ViewDef as ExpandDesignerViewDef).Designer;
      _designer.View = (object)aView as TorlafenView;
    }
  }

  [TorlafenClass("ViewHandler")]
  public abstract class Designer_ViewBased_ViewHandler : TorlafenExecutable
  {
    protected Designer_ViewBased_ViewHandler()
    {
    }
  }
}
