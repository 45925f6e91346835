/*
 * Runs a web-based form designer for one view definition at a time. SetDesignView turns a view
 * link into a view definition and wraps it in a DesignViewDef, and every later edit works on that
 * object. Client events come in through PreprocessEvent and ExecuteEvent. Their XML attributes are
 * parsed into control ids, rectangles, move offsets and table row and column sizes, and then
 * routed to the create, move, resize, paste, align, table-layout and tab-order handlers. Most
 * handlers read the selected list of control ids, and UpdateSelection is the only place that list
 * is replaced. After a handler changes the layout, the code calls SetChanges, sets TreeChanged and
 * rebuilds the property grid, and edits made in that grid come back through OnNodeChanged.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZendeLin
{
  /// <summary>
  /// Designer for a single view. CreatePresentationDef builds the toolbar and hidden toolbox, and
  /// Init creates the property grid. SetDesignView must load a view before the editing commands
  /// run, because they read designView directly.
  /// </summary>
  public class AlfaWebViewDesigner : WebDesignerBase
  {
    #region Members

    /// <summary>
    /// Serves both as the expand module name and as the settings key under which SetDesignView
    /// stores the last opened view link.
    /// </summary>
    private const string ModuleName = "ViewDesigner";
    /// <summary>
    /// When the designed view is a widget, IsToolboxItemVisible shows only the toolbox entries
    /// whose names are in this set. The HashSet uses its default comparer, so the names must match
    /// exactly, including case.
    /// </summary>
    private static readonly ICollection<string> WidgetDesignTools = new HashSet<string> {"FlowPanel", "TableLayoutPanel", "Panel",
                                                                                         "WidgetText", "WidgetPicture"};
    
    // Designer
    private object designObject = null;
    /// <summary>
    /// Stays null until SetDesignView loads a view of a type that creates one. Each later load
    /// replaces it with a new DesignViewDef.
    /// </summary>
    private DesignViewDef designView = null;
    /// <summary>
    /// CreateDesignView sets this to true only for widget views. SetDefaultValues then copies it
    /// into UseStyle for every new Panel, FlowPanel and TableLayoutPanel.
    /// </summary>
    private bool _usePanelStyleByDefault = false;

    // Selection
    private AlfaStrArray selected = new AlfaStrArray();
    
    // Size
    private int minSize = 4;
    protected string activatorModule = "";

    /// <summary>
    /// Holds one entry of a move event: the control being dragged and the pixel shift to apply to
    /// it. GetMoveInfoFromEvent builds one per MINFO element.
    /// </summary>
    public class MoveInfo
    {
      public DesignControlDef Control = null;
      /// <summary>
      /// Width is the horizontal shift and Height the vertical shift. Both stay zero when the event
      /// attributes are missing or cannot be parsed.
      /// </summary>
      public Size Offset = Size.Empty;
    }

    #endregion

    #region Initialization
    
    /// <summary>
    /// Sets settingsKey so that SetDesignView and GetLastViewName use the same stored entry. It
    /// also replaces state with a WebViewDesignerState, which the State property's cast depends on.
    /// </summary>
    public AlfaWebViewDesigner(AlfaView aView, AlfaControl aCtrl)
      : base(aView, aCtrl)
    {
      settingsKey = ModuleName;
      state = new WebViewDesignerState();
    }

    public override string GetExpandModuleName()
    {
      return ModuleName;
    }

    /// <summary>
    /// Returns null if state ever holds another type. Every member that uses State relies on the
    /// assignment made in the constructor.
    /// </summary>
    public WebViewDesignerState State
    {
      get { return state as WebViewDesignerState; }
    }


    public string ActivatorModule
    {
      get { return activatorModule; }
      set { activatorModule = value; }
    }

    /// <summary>
    /// True from the first TabOrder click until the second one. While it is true,
    /// IsCustomButtonEnabled enables only the TabOrder button and SetPropertyGridObject leaves the
    /// grid empty.
    /// </summary>
    public bool IsInTabOrderState
    {
      get { return State.ActionType == "taborder"; }
    }

    public DesignViewDef DesignView
    {
      get { return designView; }
    }


    #endregion
    
    #region Base events

    /// <summary>
    /// Resolves a view link string to a view definition and opens it for design. Any failed lookup
    /// throws a translated exception before anything is stored. Names inside the link are split on
    /// ':' into an owner part and a sub-name part.
    /// </summary>
    public void SetDesignView(string aStr)
    {
      string viewName = aStr;

      // ParseViewLink receives viewName by reference and may rewrite it. The switch works only
      // with the value left after the call and trimmed.
      AlfaViewType type = AlfaObjectDef.ParseViewLink(ref viewName);
      viewName = viewName.Trim();

      switch (type)
      {
        case AlfaViewType.Editor:
          {
            AlfaViewDef view = null;
            // A plain name opens an edit view. A name with a colon opens a custom editor by its
            // second part, so "Orders:Custom1" looks up "Custom1".
            AlfaStrArray vals = new AlfaStrArray(viewName, ':');
            if (vals.Count == 1)
            {
              view = ms.ViewManager.GetEditViewDef(viewName);
              if (view == null)
                throw new Exception(string.Format(Tr.Translate("Editor view not found: {0}."), viewName));
            }
            else
            {
              view = ms.ViewManager.GetCustomEditorDef(vals[1]);
              if (view == null)
                throw new Exception(string.Format(Tr.Translate("The view assigned to the custom editor has not been found: {0}."), vals[1]));
            }
            CreateDesignView(view);
            break;
          }
        case AlfaViewType.ObjectCard:
          {
            // Expects "object:cockpit". A link with no colon has no cockpit part, so it throws
            // before any lookup is made.
            AlfaStrArray vals = new AlfaStrArray(viewName, ':');
            string objName = vals[0];
            if (vals.Count == 1)
              throw new Exception(string.Format(Tr.Translate("The object cockpit name was not defined for the object view: {0}."), objName));
            
            string cockpitName = vals[1];
            
            AlfaObjectViewDef ovd = ms.ViewManager.GetObjectViewDef(objName);
            if (ovd == null)
              throw new Exception(string.Format(Tr.Translate("The object view {0} has not been found."), objName));

            AlfaObjectCockpitDef cockpit = ovd.Cockpits.FindByName(cockpitName);
            if (cockpit == null)
              throw new Exception(string.Format(Tr.Translate("The object cockpit for the object view has not been found: {0}."), viewName));
            
            AlfaViewDef view = cockpit.ViewDef;
            if (view == null)
              throw new Exception(string.Format(Tr.Translate("The view assigned to the object cockpit was not found: {0}."), viewName));
            CreateDesignView(view);
            break;
          }
        case AlfaViewType.Report:
          {
            AlfaReport report = ms.ReportManager.GetReport(viewName);
            if (report == null)
              throw new Exception(string.Format(Tr.Translate("Report not found: {0}."), viewName));

            AlfaViewDef view = report.ViewDef;
            if (view == null)
              throw new Exception(string.Format(Tr.Translate("Report view not found: {0}."), viewName));
            
            CreateDesignView(view);
            break;
          }
        case AlfaViewType.GraphicView:
          {
            AlfaViewDef view = ms.ViewManager.GetGraphicViewDef(viewName);
            if (view == null)
              throw new Exception(string.Format(Tr.Translate("Cannot find the view {0}."), viewName));

            CreateDesignView(view);
            break;
          }
        case AlfaViewType.Widget:
        {
          var widget = ms.ViewManager.GetWidgetDef(viewName);
          if (widget == null)
            throw new Exception(string.Format(Tr.Translate("The widget {0} has not been found."), viewName));

          AlfaViewDef view = widget.ViewDef;
          if (view == null)
            throw new Exception(string.Format(Tr.Translate("The view of the widget {0} has not been found."), viewName));

          CreateDesignView(view);
          break;
        }
        case AlfaViewType.InplaceSelector:
        {
          // Expects "selector:view". The first part names the selector definition and the second
          // part names one of its class-entry views.
          AlfaStrArray vals = new AlfaStrArray(viewName, ':');
          string selName = vals[0];
            
          if (vals.Count == 1)
            throw new Exception(string.Format(Tr.Translate("View name not defined in selector: {0}."), selName));
            
          string classViewName = vals[1];
            
          AlfaSelectorDef sel = ms.ViewManager.GetSelectorDef(selName);
          if (sel == null)
            throw new Exception(string.Format(Tr.Translate("Selector definition not found: {0}."), selName));
            
          AlfaViewDef view = null;
          // The loop does not stop at the first match, so when several class entries have views
          // with the same name, the last one wins.
          for (int i = 0; i < sel.ClassEntries.Count; i++)
          {
            var entry = sel.ClassEntries[i];
            if (entry.ViewDef != null && entry.ViewDef.Name == classViewName)
            {
              view = entry.ViewDef;
            }
          }

          if (view == null)
            throw new Exception(string.Format(Tr.Translate("Selector view not found: {0}."), viewName));

          CreateDesignView(view);
          break;
        }
        case AlfaViewType.GuidePage:
        {
          AlfaViewDef view = null;

          // Expects "project:startview". A missing project, a missing second part or an unknown
          // start view all leave view null and end in the same "not found" exception.
          AlfaStrArray vals = new AlfaStrArray(viewName, ':');
          string projName = vals[0];
          var proj = this.ModelSource.GPManager.DesignProjects.FindByName(projName);
          if (proj != null && vals.Count > 1)
          {
            string showName = vals[1];
            var guide = proj.StartViews.FindByName(showName);
            if (guide != null)
            {
              view = guide.ViewDef;
            }
          }

          if (view == null)
            throw new Exception(String.Format(Tr.Translate("Guide view with the path: {0} not found."), "\"" + viewName + "\""));

          CreateDesignView(view);
          break;
        }
        // These three link types create no design view, so designView keeps whatever was loaded
        // before, but the link is still saved below.
        case AlfaViewType.ObjectView:
          break;
        case AlfaViewType.Workflow:
          break;
        case AlfaViewType.None:
          break;
      }

      // This is reached only when no lookup threw, so a failed link never overwrites the last
      // working one stored under settingsKey.
      ms.ExpandManager.SetSettings(settingsKey, aStr);
    }

    /// <summary>
    /// Returns the link last saved by SetDesignView, or null when the stored setting is missing or
    /// not a string.
    /// </summary>
    public string GetLastViewName()
    {
      return ms.ExpandManager.GetSettings(settingsKey) as string;
    }

    /// <summary>
    /// Builds the panel caption from the loaded view. Selector ownership is checked first, then
    /// cockpit ownership, then the view type. A report-owned report view overrides the type-based
    /// text.
    /// </summary>
    public override string GetExpandCaption()
    {
      string s = Tr.Translate("View Designer");
      if (designView != null && designView.ViewDef != null)
      {
        AlfaViewDef view = designView.ViewDef;
        if (view.OwnerTag is AlfaSelectorDef)
        {
          AlfaSelectorDef sel = view.OwnerTag as AlfaSelectorDef;
          // Selector captions join the selector name and the view name, for example "Selector:
          // Sel1 - ViewA".
          s = Tr.Translate("Selector") + ": " + sel.Name + " - " + view.Name;
        }
        else if (view.OwnerTag is AlfaObjectCockpitDef)
        {
          AlfaObjectCockpitDef cockpit = view.OwnerTag as AlfaObjectCockpitDef;
          AlfaObjectViewDef ovd = cockpit.OwnerTag as AlfaObjectViewDef;
          s = Tr.Translate("Cockpit") + ": " + ovd.Name + " - " + cockpit.Name;
        }
        else
        {
          switch (view.Type)
          {
            case AlfaViewDef.Types.GraphicView:
              s = Tr.Translate("Graphic View") + ": " + view.Name;
              break;
            case AlfaViewDef.Types.InstanceEditor:
              s = Tr.Translate("Editor") + ": " + view.Name;
              break;
            case AlfaViewDef.Types.CustomEditor:
              s = Tr.Translate("Custom Editor") + ": " + view.Name;
              break;
            case AlfaViewDef.Types.Widget:
              s = Tr.Translate("Widget") + ": " + view.Name;
              break;
          }

          // Evaluated after the type switch, so a report view owned by an AlfaReport shows the
          // report name even when the switch already set a caption.
          if (view.DesignType == AlfaViewDef.DesignTypes.ReportView && view.OwnerTag is AlfaReport)
          {
            AlfaReport report = view.OwnerTag as AlfaReport;
            s = Tr.Translate("Report View") + ": " + report.Name;
          }
        }
      }
      return s;
    }

    #endregion

    #region Editing

    /// <summary>
    /// Makes aView the design target. The order matters here: designView must be assigned before
    /// SetTollboxItemsVisibility, because the visibility rules read designView.ViewDef.
    /// </summary>
    private void CreateDesignView(AlfaViewDef aView)
    {
      designObject = aView;
      designView = new DesignViewDef(aView);
      // The controls are enumerated on each fresh view, in the same way every structural change in
      // this class is followed by EnumerateControls.
      designView.EnumerateControls();
      
      // Passing a null node lets SetPropertyGridObject choose the grid content from the current
      // selection.
      SetPropertyGridObject(null);
      SetTollboxItemsVisibility();

      // Set after the toolbox update. It only affects panels created from now on through
      // SetDefaultValues.
      _usePanelStyleByDefault = aView.Type == AlfaViewDef.Types.Widget;
    }

    /// <summary>
    /// The toolbox entries are the menu items of the hidden "Toolbox" toolbar button that
    /// CreatePresentationDef adds. If that button is absent, an empty array is returned, so callers
    /// can loop without a null check.
    /// </summary>
    public AlfaButtonArray GetToolboxItems()
    {
      AlfaButton btn = FindButtonByName("Toolbox");
      if (btn == null)
        return new AlfaButtonArray();

      return btn.MenuItems;
    }

    /// <summary>
    /// Recomputes the Visible flag of every toolbox entry for the current view. This overrides the
    /// initial flags set in CreateToolboxItems, such as RoleEditSearch being hidden.
    /// </summary>
    public void SetTollboxItemsVisibility()
    {
      AlfaButtonArray items = GetToolboxItems();

      for (int i = 0; i < items.Count; i++)
      {
        AlfaButton btn = items[i];
        btn.Visible = IsToolboxItemVisible(btn);
      }
      
    }


    /// <summary>
    /// Reports the designer itself first and then its property grid. The grid is added only after
    /// Init has created it.
    /// </summary>
    public override void GetChildObjects(PresentationObjectArray anArray)
    {
      anArray.Add(this);

      if (grid != null)
        anArray.Add(grid);
    }

    /// <summary>
    /// Lazy counterpart of GetChildObjects that yields the same two objects in the same order.
    /// </summary>
    public override IEnumerable<IPresentationObject> TraverseChildObjects()
    {
      yield return this;

      if (grid != null)
        yield return grid;
    }

    public override void Init()
    {
      base.Init();

      // The grid gets an id derived from the designer id with a "_grid" suffix, so the two ids
      // stay distinct and linked. It must exist before SetPropertyGridObject can fill it.
      grid = new AlfaPresentationPropertyGrid(Application.ModelSource, this);
      grid.Id = id + "_grid";
    }

    /// <summary>
    /// Fills the toolbox menu. Each button Name is the control type that ExecuteEvent passes to
    /// CreateControl on a Create action. The same names are the keys of IsToolboxItemVisible,
    /// UpdateCreatedRectangle and SetDefaultValues.
    /// </summary>
    public void CreateToolboxItems(AlfaButton aParent)
    {
      AlfaButton btn = null;

      btn = new AlfaButton();
      btn.Name = "FlowPanel";
      btn.Picture = "Ctrl_FlowPanel";
      btn.Caption = Tr.Translate("Flow Panel");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "TableLayoutPanel";
      btn.Picture = "Ctrl_TableLayoutPanel";
      btn.Caption = Tr.Translate("Table Layout Panel");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Panel";
      btn.Picture = "Ctrl_Panel";
      btn.Caption = Tr.Translate("Panel");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "StaticText";
      btn.Picture = "Ctrl_StaticText";
      btn.Caption = Tr.Translate("Static Text");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      aParent.MenuItems.Add(new AlfaButton
      {
        Name = "WidgetText",
        Picture = "Ctrl_StaticText",
        Caption = Tr.Translate("Widget Text"),
        Operation = ButtonOperation.Create
      });

      btn = new AlfaButton();
      btn.Name = "Button";
      btn.Picture = "Ctrl_Button";
      btn.Caption = Tr.Translate("Button");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Edit";
      btn.Picture = "Ctrl_Edit";
      btn.Caption = Tr.Translate("Edit Field");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Memo";
      btn.Picture = "Ctrl_Memo";
      btn.Caption = Tr.Translate("Memo");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "CheckBox";
      btn.Picture = "Ctrl_CheckBox";
      btn.Caption = Tr.Translate("Check Box");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);
      
      btn = new AlfaButton();
      btn.Name = "ListBox";
      btn.Picture = "Ctrl_ListBox";
      btn.Caption = Tr.Translate("List Box");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "CheckedListBox";
      btn.Picture = "Ctrl_CheckedListBox";
      btn.Caption = Tr.Translate("Checked List Box");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "CheckedComboBox";
      btn.Picture = "Ctrl_CheckedComboBox";
      btn.Caption = Tr.Translate("Checked Combo Box");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "ComboBox";
      btn.Picture = "Ctrl_ComboBox";
      btn.Caption = Tr.Translate("Combo Box");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "RadioButtonGroup";
      btn.Picture = "Ctrl_RadioButtonGroup";
      btn.Caption = Tr.Translate("Radio Button Group");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "EditSearch";
      btn.Picture = "Ctrl_EditSearch";
      btn.Caption = Tr.Translate("Edit Search Field");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "RoleEditSearch";
      btn.Picture = "Ctrl_RoleEditSearch";
      btn.Caption = Tr.Translate("Role Edit Search Field");
      btn.Operation = ButtonOperation.Create;
      // Starts hidden. SetTollboxItemsVisibility shows it only for instance editors and custom
      // editors once a view is loaded.
      btn.Visible = false;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "TimePicker";
      btn.Picture = "Ctrl_TimePicker";
      btn.Caption = Tr.Translate("Time Picker");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "CharacterControl";
      btn.Picture = "Ctrl_CharacterControl";
      btn.Caption = Tr.Translate("Character Control");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "FileSelector";
      btn.Picture = "Ctrl_FileSelector";
      btn.Caption = Tr.Translate("File Selector");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "UrlEditor";
      btn.Picture = "Ctrl_UrlEditor";
      btn.Caption = Tr.Translate("URL Editor");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Picture";
      btn.Picture = "Ctrl_Picture";
      btn.Caption = Tr.Translate("Picture");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Icon";
      btn.Picture = "Ctrl_Icon";
      btn.Caption = Tr.Translate("Icon");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "ReorderControl";
      btn.Picture = "Ctrl_ReorderControl";
      btn.Caption = Tr.Translate("Reorder Control");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "CheckedReorderControl";
      btn.Picture = "Ctrl_CheckedReorderControl";
      btn.Caption = Tr.Translate("Checked Reorder Control");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "ValueControl";
      btn.Picture = "Ctrl_ValueControl";
      btn.Caption = Tr.Translate("Value Control");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "GroupBox";
      btn.Picture = "Ctrl_GroupBox";
      btn.Caption = Tr.Translate("Group Box");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Html";
      btn.Picture = "Ctrl_Html";
      btn.Caption = Tr.Translate("HTML Content");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Presentation";
      btn.Picture = "Ctrl_Presentation";
      btn.Caption = Tr.Translate("Presentation Object");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "LifecycleEditor";
      btn.Picture = "Ctrl_LifecycleEditor";
      btn.Caption = Tr.Translate("Lifecycle Editor");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "SimpleTab";
      btn.Picture = "Ctrl_SimpleTab";
      btn.Caption = Tr.Translate("Simple Tab");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Page";
      btn.Picture = "Ctrl_Page";
      btn.Caption = Tr.Translate("Page");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "ColorLegend";
      btn.Picture = "Ctrl_ColorLegend";
      btn.Caption = Tr.Translate("Color Legend");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Slider";
      btn.Picture = "Ctrl_Slider";
      btn.Caption = Tr.Translate("Slider");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "GVPicture";
      btn.Picture = "Ctrl_Picture";
      btn.Caption = Tr.Translate("Guide View Picture");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "WidgetPicture";
      btn.Picture = "Ctrl_Picture";
      btn.Caption = Tr.Translate("Picture");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "GVText";
      btn.Picture = "Ctrl_StaticText";
      btn.Caption = Tr.Translate("Guide View Text");
      btn.Operation = ButtonOperation.Create;
      aParent.MenuItems.Add(btn);
    }

    /// <summary>
    /// Decides whether a toolbox entry fits the loaded view. Widget views allow only
    /// WidgetDesignTools. For other views, the result depends on whether the view is a guide page,
    /// whether it is a cockpit or guide page, whether the user is a developer, and the view type.
    /// </summary>
    private bool IsToolboxItemVisible(AlfaButton aBtn)
    {
      // Widget views return here, so none of the flags below apply to them.
      if (designView.ViewDef.Type == AlfaViewDef.Types.Widget)
      {
        return WidgetDesignTools.Contains(aBtn.Name);
      }

      bool result = false;

      bool isGuideView = AlfaView.IsGuidePageViewDef(designView.ViewDef);

      // True for views owned by an object cockpit and for guide-page views. Many entries are
      // hidden in both of these cases.
      bool inCockpitOrGuideView = 
        (designView != null && designView.ViewDef.OwnerTag is AlfaObjectCockpitDef) || isGuideView;

      // Counts as false when ms is null, which hides every developer-only entry.
      bool isDeveloper = (ms != null) && ms.ExpandManager.IsDeveloper;
      
      // A name not listed below keeps result false and is hidden. For example, in a cockpit view
      // with a developer user, CharacterControl evaluates to false && true, which is false.
      switch (aBtn.Name)
      {
        case "FlowPanel": result = true; break;
        case "TableLayoutPanel": result = true; break;
        case "Panel": result = true; break;
        case "StaticText": result = !isGuideView; break;
        // Buttons are shown to developers everywhere, and to other users in any view that is not a
        // custom editor.
        case "Button": result = isDeveloper || (designView != null && designView.ViewDef.Type != AlfaViewDef.Types.CustomEditor); break;
        case "Edit": result = true; break;
        case "Memo": result = !inCockpitOrGuideView; break;
        case "CheckBox": result = true; break;
        case "ListBox": result = !inCockpitOrGuideView; break;
        case "CheckedListBox": result = true; break;
        case "CheckedComboBox": result = true; break;
        case "ComboBox": result = true; break;
        case "RadioButtonGroup": result = true; break;
        case "EditSearch": result = true; break;
        case "RoleEditSearch": result =
          (designView.ViewDef.Type == AlfaViewDef.Types.CustomEditor)
          || (designView.ViewDef.Type == AlfaViewDef.Types.InstanceEditor); break;
        case "TimePicker": result = !inCockpitOrGuideView; break;
        case "CharacterControl": result = !inCockpitOrGuideView && isDeveloper; break;
        case "FileSelector": result = !inCockpitOrGuideView && isDeveloper; break;
        case "UrlEditor": result = !inCockpitOrGuideView && isDeveloper; break;
        case "Picture": result = !inCockpitOrGuideView; break;
        case "Icon": result = !isGuideView; break;
        case "ReorderControl": result = !inCockpitOrGuideView && isDeveloper; break;
        case "CheckedReorderControl": result = !inCockpitOrGuideView && isDeveloper; break;
        case "ValueControl": result = !isGuideView; break;
        case "GroupBox": result = !isGuideView; break;
        case "Html": result = !isGuideView; break;
        case "Presentation": result = true; break;
        case "LifecycleEditor": result = !inCockpitOrGuideView && isDeveloper; break;
        case "SimpleTab": result = !inCockpitOrGuideView && isDeveloper; break;
        // A Page is hidden only in cockpit views that are not guide pages. In a guide page both
        // terms are true, so it is shown.
        case "Page": result = !inCockpitOrGuideView || isGuideView; break;
        case "ColorLegend": result = !inCockpitOrGuideView && isDeveloper; break;
        case "Slider": result = true; break;
        // The guide-view picture and text entries appear only in guide-page views, the reverse of
        // StaticText and Icon.
        case "GVPicture": result = isGuideView; break;
        case "GVText": result = isGuideView; break;
      }

      return result;
    }

    /// <summary>
    /// Builds the designer toolbar and assigns it as ObjectDef before the buttons are added, so the
    /// added buttons land on the same definition. Button names here must match the cases in
    /// IsCustomButtonEnabled and ExecuteMenuActionEvent.
    /// </summary>
    public void CreatePresentationDef()
    {
      AlfaPresentationDef pd = new AlfaPresentationDef();
      pd.HasToolBar = true;
      ObjectDef = pd;

      AlfaButton btn = null;

      btn = new AlfaButton();
      btn.Name = "Delete";
      btn.Picture = "Delete";
      btn.Hint = Tr.Translate("Delete");
      btn.Operation = ButtonOperation.Delete;
      pd.Buttons.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Cut";
      btn.Picture = "Cut";
      btn.Hint = Tr.Translate("Cut");
      btn.Operation = ButtonOperation.Cut;
      pd.Buttons.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Copy";
      btn.Picture = "Copy";
      btn.Hint = Tr.Translate("Copy");
      btn.Operation = ButtonOperation.Copy;
      pd.Buttons.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Paste";
      btn.Picture = "Paste";
      btn.Hint = Tr.Translate("Paste");
      btn.Operation = ButtonOperation.Paste;
      pd.Buttons.Add(btn);

      btn = new AlfaButton();
      btn.Name = "TabOrder";
      btn.Picture = "TabOrder";
      btn.Hint = Tr.Translate("Tab Order");
      btn.Operation = ButtonOperation.Action;
      pd.Buttons.Add(btn);

      // Menu parent buttons such as Align, Size, Reorder, TableLayout and Action get no Operation.
      // Only their menu items carry ButtonOperation.Action and a name that ExecuteMenuActionEvent
      // handles.
      AlfaButton menuBtn = new AlfaButton();
      menuBtn.Name = "Align";
      menuBtn.Picture = "Align-left";
      menuBtn.Hint = Tr.Translate("Align");
      pd.Buttons.Add(menuBtn);

      btn = new AlfaButton();
      btn.Name = "Align-Left";
      btn.Picture = "Align-Left";
      btn.Caption = Tr.Translate("Align Left");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Align-Centered";
      btn.Picture = "Align-Centered";
      btn.Caption = Tr.Translate("Centered");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Align-Right";
      btn.Picture = "Align-Right";
      btn.Caption = Tr.Translate("Align Right");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Align-Top";
      btn.Picture = "Align-Top";
      btn.Caption = Tr.Translate("Align Top");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Align-Middle";
      btn.Picture = "Align-Middle";
      btn.Caption = Tr.Translate("Align Middle");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Align-Bottom";
      btn.Picture = "Align-Bottom";
      btn.Caption = Tr.Translate("Align Bottom");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Align-Distr-Hor";
      btn.Picture = "Align-Distr-Hor";
      btn.Caption = Tr.Translate("Distribute Horizontally");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);


      btn = new AlfaButton();
      btn.Name = "Align-Distr-Ver";
      btn.Picture = "Align-Distr-Ver";
      btn.Caption = Tr.Translate("Distribute Vertically");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      menuBtn = new AlfaButton();
      menuBtn.Name = "Size";
      menuBtn.Picture = "Size-wmax";
      menuBtn.Hint = Tr.Translate("Match Size of Items");
      pd.Buttons.Add(menuBtn);

      btn = new AlfaButton();
      btn.Name = "Size-wmax";
      btn.Picture = "Size-wmax";
      btn.Caption = Tr.Translate("Same Width (Maximum)");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Size-wmin";
      btn.Picture = "Size-wmin";
      btn.Caption = Tr.Translate("Same Width (Minimum)");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Size-hmax";
      btn.Picture = "Size-hmax";
      btn.Caption = Tr.Translate("Same Height (Maximum)");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Size-hmin";
      btn.Picture = "Size-hmin";
      btn.Caption = Tr.Translate("Same Height (Minimum)");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      menuBtn = new AlfaButton();
      menuBtn.Name = "Reorder";
      menuBtn.Picture = "reorder-btf";
      menuBtn.Hint = Tr.Translate("Reorder");
      pd.Buttons.Add(menuBtn);

      btn = new AlfaButton();
      btn.Name = "Reorder-btf";
      btn.Picture = "reorder-btf";
      btn.Caption = Tr.Translate("Bring to Front");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Reorder-stb";
      btn.Picture = "reorder-stb";
      btn.Caption = Tr.Translate("Send to Back");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);


      menuBtn = new AlfaButton();
      menuBtn.Name = "TableLayout";
      menuBtn.Picture = "TableLayout";
      menuBtn.Hint = Tr.Translate("Table Layout");
      pd.Buttons.Add(menuBtn);

      btn = new AlfaButton();
      btn.Name = "AddRow";
      btn.Caption = Tr.Translate("Add Row");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "AddColumn";
      btn.Caption = Tr.Translate("Add Column");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      // This entry carries only the caption "-" and no name or operation, so no command switch
      // matches it.
      btn = new AlfaButton();
      btn.Caption = "-";
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "AddRowUp";
      btn.Caption = Tr.Translate("Add Row Up");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "AddRowDown";
      btn.Caption = Tr.Translate("Add Row Down");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "AddColumnLeft";
      btn.Caption = Tr.Translate("Add Column Left");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "AddColumnRight";
      btn.Caption = Tr.Translate("Add Column Right");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Caption = "-";
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "RemoveEmptyColumns";
      btn.Caption = Tr.Translate("Remove Empty Columns");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "RemoveEmptyRows";
      btn.Caption = Tr.Translate("Remove Empty Rows");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);


      menuBtn = new AlfaButton();
      menuBtn.Name = "Action";
      menuBtn.Picture = "";
      menuBtn.Caption = Tr.Translate("Action");
      pd.Buttons.Add(menuBtn);

      btn = new AlfaButton();
      btn.Name = "MoveTabLeft";
      btn.Caption = Tr.Translate("Move Tab Left");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "MoveTabRight";
      btn.Caption = Tr.Translate("Move Tab Right");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Caption = "-";
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "SnapToGrid";
      btn.Caption = Tr.Translate("Snap to Grid");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "SetAllBorders";
      btn.Caption = Tr.Translate("Set All Borders") + "...";
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "RepairLayout";
      btn.Caption = Tr.Translate("Set Default Spacing");
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Caption = "-";
      menuBtn.MenuItems.Add(btn);

      btn = new AlfaButton();
      btn.Name = "Options";
      btn.Caption = Tr.Translate("Options") + "...";
      btn.Operation = ButtonOperation.Action;
      menuBtn.MenuItems.Add(btn);


      // Hidden from the toolbar. It only serves as the holder whose MenuItems GetToolboxItems
      // returns.
      btn = new AlfaButton();
      btn.Name = "Toolbox";
      btn.Picture = "";
      btn.Visible = false;
      pd.Buttons.Add(btn);

      CreateToolboxItems(btn);
    }

    #region Button Enabled

    /// <summary>
    /// Enables or disables toolbar buttons from the current state and selection. An already
    /// disabled button stays disabled. Tab-order mode locks every button except TabOrder. Names not
    /// listed below stay enabled.
    /// </summary>
    protected override bool IsCustomButtonEnabled(AlfaButton aBtn)
    {
      if (aBtn.Enabled == false)
        return false;

      if (IsInTabOrderState)
      {
        if (aBtn.Name == "TabOrder")
          return true;

        return false;
      }

      bool result = true;
      switch (aBtn.Name)
      {
        case "Paste":
          // Only checks that the clipboard is non-empty. Whether it holds a valid view definition
          // is found out only when PasteControls parses it.
          result = !string.IsNullOrEmpty(ms.ExpandManager.Clipboard);
          break;
        case "TabOrder":
          // Tab order needs at least one top-level control in the loaded view.
          result = designView != null && designView.Controls.Count > 0;
          break;
        case "Copy":
        case "Cut":
        case "Delete":
          result = selected.Count > 0;
          break;
        case "Align":
        case "Size":
        case "Size-wmax":
        case "Size-wmin":
        case "Size-hmax":
        case "Size-hmin":
        case "Align-Top":
        case "Align-Left":
        case "Align-Centered":
        case "Align-Right":
        case "Align-Middle":
        case "Align-Bottom":
        case "Align-Distr-Hor":
        case "Align-Distr-Ver":
          // Align and size matching compare the selected controls with each other, so at least two
          // must be selected.
          result = selected.Count > 1;
          break;
        case "Reorder-btf":
        case "Reorder-stb":
        case "Reorder":
          result = selected.Count > 0;
          break;
        case "TableLayout":
          // The menu parent is enabled when either its panel commands or its cell commands would
          // be enabled.
          result = IsSingleSelectedTableLayoutPanel() || IsSingleSelectedTableLayoutPanelChild();
          break;
        case "AddRow":
        case "AddColumn":
          result = IsSingleSelectedTableLayoutPanel();
          break;
        case "AddRowUp":
        case "AddRowDown":
        case "AddColumnRight":
        case "AddColumnLeft":
          result = IsSingleSelectedTableLayoutPanelChild();
          break;
        case "RemoveEmptyRows":
        case "RemoveEmptyColumns":
          result = IsSingleSelectedTableLayoutPanel();
          break;
        case "MoveTabLeft":
          result = false;
          // Needs exactly one selected Page. It compares the current page index, not the position
          // of the selected page, with the first index.
          if (selected.Count == 1)
          {
            DesignControlDef dCtrl = designView.GetControlFromHash(selected[0]);
            if (dCtrl != null && dCtrl.Type == "Page")
            {
              if (designView.GetCurrentPageIndex() > 0)
                result = true;
            }
          }
          break;
        case "MoveTabRight":
          result = false;
          if (selected.Count == 1)
          {
            DesignControlDef dCtrl = designView.GetControlFromHash(selected[0]);
            if (dCtrl != null && dCtrl.Type == "Page")
            {
              // With three pages and current index 1, the check 1 < 2 is true, so Move Tab Right
              // is enabled. At index 2 it is disabled.
              if (designView.GetCurrentPageIndex() < dCtrl.Parent.Controls.Count - 1)
                result = true;
            }
          }
          break;
        case "SnapToGrid":
          result = selected.Count > 1;
          break;
        case "SetAllBorders":
          result = selected.Count > 0;
          break;
      }

      return result;
    }

    /// <summary>
    /// Returns false unless exactly one control is selected and the design view reports that
    /// control as being of type aType.
    /// </summary>
    private bool IsSingleSelectedControl(string aType)
    {
      bool result = false;
      if (selected.Count == 1)
      {
        result = designView.IsControlOfType(selected[0], aType);
      }
      return result;
    }

    /// <summary>
    /// True only when the single selected control is itself a table layout panel. The panel-level
    /// commands AddRow, AddColumn and RemoveEmpty* require this.
    /// </summary>
    private bool IsSingleSelectedTableLayoutPanel()
    {
      bool result = false;
      if (selected.Count == 1)
      {
        result = designView.IsTableLayoutPanel(selected[0]);
      }
      return result;
    }

    /// <summary>
    /// True only when the single selected control sits inside a table layout panel. The
    /// cell-relative insert commands require this.
    /// </summary>
    private bool IsSingleSelectedTableLayoutPanelChild()
    {
      bool result = false;
      if (selected.Count == 1)
      {
        result = designView.IsTableLayoutPanelChild(selected[0]);
      }
      return result;
    }

    #endregion

    #endregion

    #region Event processing

    /// <summary>
    /// Creates a control of type aType at aRect, under the control with id aParentId or at top
    /// level. Pages get their own path that ensures a tab control exists. Controls dropped in a
    /// table layout panel are bound to the cell under aRect's top-left corner. Other controls
    /// receive type defaults and a size from UpdateCreatedRectangle.
    /// </summary>
    public DesignControlDef CreateControl(string aType, Rectangle aRect, string aParentId)
    {
      if (designView == null)
        throw new Exception(Tr.Translate("Design view not found"));

      AlfaControlDef def = new AlfaControlDef();
      def.Type = aType;
      // The name is made unique within the view before any lookup. A Page also reuses this name as
      // its caption.
      def.Name = designView.GetControlUniqueName(aType);
      // In expand mode, new controls are created public.
      if (ms.ExpandManager.IsExpand)
        def.Accessibility = AlfaAccessibility.Public;

      DesignControlDef dCtrl = null;
      DesignControlDef parent = null;
      // A Page always goes under the view's tab control, and aParentId is ignored here.
      if (aType == "Page")
      {
        parent = designView.FindTabControl();
        DesignControlDefArray backupChildren = null;
        // With no tab control yet, the existing top-level controls are copied aside and cleared,
        // and a new Tab becomes the only top-level control. Those controls then move into the
        // first page below.
        if (parent == null)
        {
          AlfaControlDef defTab = new AlfaControlDef();
          defTab.Type = "Tab";
          defTab.Name = designView.GetControlUniqueName(defTab.Type);
          backupChildren = new DesignControlDefArray(designView.Controls);
          designView.Controls.Clear();
          dCtrl = designView.CreateControl(defTab);
          designView.AddControl(null, dCtrl);
          parent = dCtrl;
        }

        def.Caption = def.Name;
        dCtrl = designView.CreateControl(def);
        designView.AddControl(parent, dCtrl);
        dCtrl.SetRectangle(aRect);

        // backupChildren is non-null only when the tab was just created. The former top-level
        // controls then become children of this first page.
        if (backupChildren != null)
        {
          dCtrl.Controls.Set(backupChildren);
          dCtrl.SetChildrenControlDefs();
        }

        // The new page is last among the tab's children, so Count - 1 makes it the visible page.
        designView.SetCurrentPageIndex(parent.Controls.Count - 1);

        return dCtrl;
      }

      if (aType == "Slider")
      {
        // Sliders start with a template XML definition for their data-column mapping.
        def.XmlDef = "<ControlDefinition>" + Environment.NewLine
          + "      <!-- available modes are None, SumLessEqual, SumEqual, Date -->" + Environment.NewLine
          + "   <Slider Mode=\"None\" CompareValue=\"100.0\" NameColumn=\"Name\" ValueColumn=\"Value\"" + Environment.NewLine
          + "      ColorColumn=\"Color\" FromValueColumn=\"FromColumn\" ToValueColumn=\"ToColumn\"" + Environment.NewLine
          + "      UnitColumn=\"Unit\" MinValueColumn=\"MinValue\" MaxValueColumn=\"MaxValue\" StepColumn=\"Step\"" + Environment.NewLine
          + "      EmptyMessage=\"This is the warning message to the user when the slider is empty\">" + Environment.NewLine
          + "      <ItemName NameWidthInPercents=\"30\" />" + Environment.NewLine
          + "   </Slider>" + Environment.NewLine
          + "</ControlDefinition>";
      }

      // An unknown parent id leaves parent null, and the control is then added at top level.
      if (!string.IsNullOrEmpty(aParentId))
      {
        parent = designView.GetControlFromHash(aParentId);
      }
      
      if (parent == null)
      {
        if (designView.ViewDef.OwnerTag is AlfaObjectCockpitDef)
        {
          // Do not allow to add item on cockpit
          DesignControlDef.CheckPlaceControlOnCockpit(null, aType);
        }

        SetDefaultValues(def);
        dCtrl = designView.CreateControl(def);
        designView.AddControl(null, dCtrl);
      }
      else
      {
        // pt.X is the column and pt.Y the row under the drop point. A point outside the grid skips
        // the cell settings, and the control is added without cell binding or type defaults.
        if (parent.IsTableLayoutPanel)
        {
          Point pt = parent.TableDesign.GetRowColIndexByPoint(aRect.Location);
          if (parent.TableDesign.IsValidColumn(pt.X) && parent.TableDesign.IsValidRow(pt.Y))
          {
            AlfaTableCell cell = parent.TableDesign.GetCell(pt.X, pt.Y);
            // Dropping on an occupied cell throws before anything is added, so the view is left
            // unchanged.
            if (cell != null && cell.Item != null)
              throw new AlfaSolutionException(Tr.Translate("Cell is already occupied."));

            def.Dock = "Fill";
            def.Caption = "";
            def.ColIndex = pt.X;
            def.RowIndex = pt.Y;
            def.RowSpan = 1;
            def.ColSpan = 1;
            // Table cells get cell styling from InitTableLayoutCellControl instead of
            // SetDefaultValues.
            InitTableLayoutCellControl(def);
          }
        }
        else
        {
          if (designView.ViewDef.OwnerTag is AlfaObjectCockpitDef && parent.ControlDef != null)
          {
            DesignControlDef.CheckPlaceControlOnCockpit(parent.ControlDef, aType);
          }
          SetDefaultValues(def);
        }

        dCtrl = designView.CreateControl(def);
        designView.AddControl(parent, dCtrl);
      }

      // The size is settled after the control is added, so defaults and grid snapping apply to
      // every path except Page.
      aRect = UpdateCreatedRectangle(def, aRect);
      dCtrl.SetRectangle(aRect);

      // A negative TabIndex is raised to 0.
      def.TabIndex = Math.Max(0, def.TabIndex);

      return dCtrl;
    }

    /// <summary>
    /// Returns the rectangle a new control should take. Each type has a default size, and unknown
    /// types get 0x0. A drawn width or height larger than minSize (4) replaces the default. In grid
    /// mode all four values are snapped. For example, an Edit dropped as a click of width 2 becomes
    /// 100x20, while one drawn 150 wide keeps 150.
    /// </summary>
    public Rectangle UpdateCreatedRectangle(AlfaControlDef aDef, Rectangle aRect)
    {
      Rectangle r = new Rectangle();
      switch (aDef.Type)
      {
        case "Page": r.Width = 100; r.Height = 25; break;
        case "Panel": r.Width = 200; r.Height = 200; break;
        case "FlowPanel": r.Width = 200; r.Height = 200; break;
        case "TableLayoutPanel": r.Width = 200; r.Height = 200; break;
        case "GroupBox": r.Width = 200; r.Height = 200; break;
        case "Edit": r.Width = 100; r.Height = 20; break;
        case "EditSearch":
        case "RoleEditSearch":
          r.Width = 100; r.Height = 20; break;
        case "TimePicker": r.Width = 84; r.Height = 20; break;
        case "FileSelector": r.Width = 100; r.Height = 20; break;
        case "UrlEditor": r.Width = 100; r.Height = 20; break;
        case "CharacterControl": r.Width = 100; r.Height = 20; break;
        case "Memo": r.Width = 100; r.Height = 100; break;
        case "StaticText": r.Width = 100; r.Height = 20; break;
        case "Picture": r.Width = 80; r.Height = 80; break;
        case "ComboBox": r.Width = 100; r.Height = 21; break;
        case "RadioButtonGroup": r.Width = 200; r.Height = 200; break;
        case "CheckedListBox":
        case "ReorderControl":
        case "ListBox":
        case "CheckedReorderControl":
          r.Width = 100; r.Height = 100; break;
        case "CheckedComboBox": r.Width = 100; r.Height = 20; break;
        case "CheckBox": r.Width = 100; r.Height = 25; break;
        case "Button": r.Width = 50; r.Height = 25; break;
        case "Browser": r.Width = 200; r.Height = 200; break;
        case "Tree": r.Width = 200; r.Height = 200; break;
        case "Presentation": r.Width = 200; r.Height = 200; break;
        case "AffinityMatrix": r.Width = 200; r.Height = 200; break;
        case "DataGrid":
        case "GanttDiagram":
        case "DataSet":
        case "Slider":
          r.Width = 200; r.Height = 200; break;
        case "LifecycleEditor": r.Width = 812; r.Height = 360; break;
        case "SimpleTab": r.Width = 812; r.Height = 360; break;
        case "UserItem": r.Width = 200; r.Height = 200; break;
        case "Diagram": r.Width = 200; r.Height = 200; break;
        case "Html": r.Width = 200; r.Height = 200; break;
        case "ColorLegend": r.Width = 200; r.Height = 200; break;
        case "ValueControl": r.Width = 100; r.Height = 18; break;
        case "WidgetPicture": r.Width = 80; r.Height = 80; break;
        case "WidgetText": r.Width = 100; r.Height = 20; break;
        case "GVPicture": r.Width = 80; r.Height = 80; break;
        case "GVText": r.Width = 100; r.Height = 20; break;
      }

      r.X = aRect.X;
      r.Y = aRect.Y;

      if (aRect.Width > minSize) r.Width = aRect.Width;
      if (aRect.Height > minSize) r.Height = aRect.Height;

      // With GridSize 10, a drop at X 14 snaps to 10, and a width of 100 stays 100.
      if (State.GridMode)
      {
        r.X = ConvertToGridValue(r.X);
        r.Y = ConvertToGridValue(r.Y);
        r.Width = ConvertToGridValue(r.Width);
        r.Height = ConvertToGridValue(r.Height);
      }
      return r;
    }

    /// <summary>
    /// Fills type-specific defaults on a new control. Panels take their UseStyle from
    /// _usePanelStyleByDefault. Guide-page panels also get a link hover style.
    /// </summary>
    public void SetDefaultValues(AlfaControlDef aDef)
    {
      bool isGuideView = AlfaView.IsGuidePageViewDef(designView.ViewDef);

      switch (aDef.Type)
      {
        case "Panel": 
          aDef.Caption = "";
          if (isGuideView)
            aDef.LinksMouseHoverStyle = AlfaControlStyle.CreateLinkMouseHoverStyle();

          aDef.UseStyle = _usePanelStyleByDefault;
          break;
        case "FlowPanel":
          aDef.Caption = "";
          aDef.UseStyle = _usePanelStyleByDefault;
          break;
        case "TableLayoutPanel":
          aDef.Caption = "";
          aDef.TableLayout = "3x3";
          aDef.UseStyle = _usePanelStyleByDefault;
          break;
        case "CharacterControl": aDef.Caption = ""; break;
        case "StaticText":
          aDef.AutoSize = true;
          break;
        case "Icon":
          aDef.SubType = "Icon";
          break;
        case "Picture":
          aDef.BgColor = Color.WhiteSmoke;
          aDef.Style.SetAllBorders(1, Color.Black);
          break;
        case "Browser":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.Caption = "";
          break;
        case "Tree":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.Caption = "";
          break;
        case "Presentation":
          // Sets the DataSet subtype only when no subtype was chosen yet.
          if (aDef.SubType == "") aDef.SubType = "DataSet";
          aDef.SetDefaultFrame();
          aDef.Caption = "";
          break;
        case "AffinityMatrix":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.Caption = "";
          break;
        case "DataGrid":
        case "GanttDiagram":
        case "DataSet":
        case "Slider":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.SetDefaultFrame();
          aDef.Caption = "";
          break;
        case "LifecycleEditor":
          aDef.Caption = ""; 
          break;
        case "SimpleTab":
          aDef.Caption = ""; 
          break;
        case "UserItem":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.Caption = "";
          break;
        case "Diagram":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.Caption = "";
          break;
        case "Html":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.SetDefaultFrame();
          aDef.Caption = ""; 
          break;
        case "ColorLegend":
          aDef.BgColor = Color.White;
          aDef.FgColor = Color.Black;
          aDef.Caption = "";
          break;
        case "ValueControl":
          InitValueControl(aDef, false);
          break;
        case "GVText":
          aDef.AutoSize = false;
          aDef.Style.Font.Size = 12f;
          break;
        case "GVPicture":
          aDef.BgColor = Color.WhiteSmoke;
          aDef.Style.SetAllBorders(1, Color.Black);
          break;
        case "WidgetPicture":
          aDef.BgColor = Color.Transparent;
          aDef.Style.SetAllBorders(0, Color.Black);
          break;
        case "WidgetText":
          aDef.AutoSize = false;
          aDef.Style.Font.Size = 16f;
          aDef.Style.Font.Bold = true;
          break;
        
        // No default values for the following controls
        case "Page":
        case "Edit":
        case "Memo":
        case "UrlEditor":
        case "RadioButtonGroup":
        case "GroupBox":
        case "ComboBox":
        case "CheckBox":
        case "EditSearch":
        case "TimePicker":
        case "RoleEditSearch":
        case "CheckedListBox":
        case "ReorderControl":
        case "FileSelector":
        case "ListBox":
        case "CheckedReorderControl":
        case "CheckedComboBox":
        case "Button":
          break;

        // Types not listed are left as they came. Assigning the parameter changes only the local
        // reference, not the caller's definition.
        default: aDef = null; break;
      }
    }
    
    /// <summary>
    /// Styles a control placed into a table cell using the current GUI scheme. Texts and pictures
    /// get caption styling with a fixed height, value controls get property styling, and
    /// presentations get an inline 400-high view. Border trimming is applied last.
    /// </summary>
    public void InitTableLayoutCellControl(AlfaControlDef aDef)
    {
      switch (aDef.Type)
      {
        case "GVText":
        case "WidgetText":
        case "StaticText":
          aDef.Height = 20;
          aDef.AutoSize = true;
          aDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionBackColor;
          aDef.Style.Font.Set(AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont);
          aDef.Style.Font.HorAlign = HorAlignment.Left;
          aDef.Style.Font.VerAlign = VerAlignment.Center;
          aDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
          aDef.Style.Padding = new AlfaPadding(10, 2, 4, 2);
          break;
        case "WidgetPicture":
        case "GVPicture":
        case "Icon":
        case "Picture":
          aDef.Height = 26;
          aDef.AutoSize = false;
          aDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionBackColor;
          aDef.Style.Font.Set(AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont);
          aDef.Style.Font.HorAlign = HorAlignment.Left;
          aDef.Style.Font.VerAlign = VerAlignment.Center;
          aDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
          aDef.Style.Padding = new AlfaPadding(2, 2, 2, 2);
          break;
        case "ValueControl":
          InitValueControl(aDef, true);
          break;
        case "Presentation":
          aDef.SubType = "View";
          aDef.Height = 400;
          aDef.AutoSize = false;
          aDef.InlineNavigation = true;
          aDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileCaptionBackColor;
          aDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
          aDef.Style.BorderTop.Border = 1;
          aDef.Style.Padding = new AlfaPadding(1, 0, 1, 1);
          aDef.ZoomFactor = 1f;
          break;
      }

      // Cells after the first row drop their top border, and cells after the first column drop
      // their left border, so only the first row and column keep those outer edges.
      if (aDef.RowIndex > 0)
        aDef.Style.BorderTop.Border = 0;

      if(aDef.ColIndex > 0)
        aDef.Style.BorderLeft.Border = 0;
    }

    /// <summary>
    /// Turns the definition into an inline property editor with data-set styling. Inside a table it
    /// also loses the top border.
    /// </summary>
    private void InitValueControl(AlfaControlDef aDef, bool aTableLayout)
    {
      aDef.SubType = "Property";
      aDef.Height = 20;
      aDef.InlineNavigation = true;
      aDef.AutoSize = true;
      aDef.ColSpan = 1;

      aDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileDSBackColor;
      aDef.Style.Font.Set(AlfaGuiScheme.CurrentScheme.ProfileDSFont);
      aDef.Style.Font.HorAlign = HorAlignment.Left;
      aDef.Style.Font.VerAlign = VerAlignment.Center;
      aDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);

      if (aTableLayout)
        aDef.Style.BorderTop.Border = 0;

      aDef.Style.Padding = new AlfaPadding(10, 2, 2, 2);
    }

    /// <summary>
    /// Rounds aValue to the nearest multiple of State.GridSize. Halves round upward because of the
    /// floor of (value + grid/2) / grid. With grid 10: 14 becomes 10, 15 becomes 20, and -6 becomes
    /// -10. A grid size of 0 or less returns the value unchanged.
    /// </summary>
    public int ConvertToGridValue(int aValue)
    {
      int grid = State.GridSize;
      if (grid > 0)
        aValue = (int)(Math.Floor((aValue + grid / 2.0) / grid)) * grid;
      return aValue;
    }

    #endregion

    #region Action handling

    /// <summary>
    /// Before the base class handles the Options and Set All Borders actions, it fills the
    /// temporary instance with start values. "Bool", "Bool2" and "Integer" hold the grid settings
    /// that UpdateOptions reads back. "Integer" and "String" hold the border width 1 and an empty
    /// color for SetAllBorders.
    /// </summary>
    public override void PreprocessEvent(PresentationEvent e)
    {
      if (e.Type == PresentationEventType.Action)
      {
        if (e.ActionInfo == null)
          return;

        switch (e.ActionInfo.Name)
        {
          case "Options":
            CreateEditEvent(e, e.ActionInfo.Name, "ViewDesignerOptions");
            tmpInstance.PutValue("Bool", State.GridMode);
            tmpInstance.PutValue("Bool2", State.DrawGrid);
            tmpInstance.PutValue("Integer", State.GridSize);
            break;
          case "SetAllBorders":
            CreateEditEvent(e, e.ActionInfo.Name, "ViewDesignerBorder");
            tmpInstance.PutValue("Integer", 1);
            tmpInstance.PutValue("String", "");
            break;
        }
      }
      
      base.PreprocessEvent(e);
    }

    /// <summary>
    /// Applies client events. Action events are split by button operation. Create, move, resize,
    /// paste, cut and delete mark the view changed and flag the tree. Copy changes nothing. Page
    /// changes only switch the visible page and clear the selection.
    /// </summary>
    public override void ExecuteEvent(PresentationEvent ev)
    {
      switch (ev.Type)
      {
        case PresentationEventType.Action:
          {
            // Table row heights and column widths sent with any action are applied first, so the
            // cell lookups in create, move and resize use the client's current layout.
            UpdateTableLayoutPanelStructureFromEvent(ev);

            switch (ev.SubType)
            {
              case ButtonOperation.Create:
                {
                  // Create needs the toolbox button, because its Name is the control type to
                  // build.
                  if (ev.ActionInfo == null || ev.ActionInfo.Button == null)
                    return;

                  Rectangle r = GetRectangleFromEvent(ev);
                  // The "group" attribute carries the id of the container the control was dropped
                  // on. An empty value puts it at top level.
                  string parentId = ev.XmlAttributes["group"];
                  DesignControlDef dCtrl = CreateControl(ev.ActionInfo.Button.Name, r, parentId);
                  SetChanges(designView.ViewDef);
                  state.TreeChanged = true;
                  // The new control becomes the only selection before the grid is rebuilt, so the
                  // grid shows it.
                  UpdateSelection(new AlfaStrArray(dCtrl.Id));
                  SetPropertyGridObject(null);
                  designView.EnumerateControls();
                  break;
                }
              // A widget canvas resize only updates the selection and the grid.
              case ButtonOperation.ResizeWidgetCanvas:
                {
                  AlfaStrArray selObjs = GetObjectsFromEvent(ev);
                  UpdateSelection(selObjs);
                  SetPropertyGridObject(null);
                  break;
                }
              case ButtonOperation.Move:
                {
                  AlfaStrArray selObjs = GetObjectsFromEvent(ev);
                  UpdateSelection(selObjs);
                  SetPropertyGridObject(null);
                  // An empty group means the objects keep their parents. MoveObjects treats "" as
                  // keeping the current container and "View" as top level.
                  string newParentId = ev.XmlAttributes["group"];
                  if (string.IsNullOrEmpty(newParentId))
                    newParentId = "";
                  List<MoveInfo> movedObjs = GetMoveInfoFromEvent(ev);
                  MoveObjects(movedObjs, newParentId);
                  SetChanges(designView.ViewDef);
                  state.TreeChanged = true;
                  break;
                }
              case ButtonOperation.Resize:
                {
                  AlfaStrArray objs = GetObjectsFromEvent(ev);
                  // Resizing applies to exactly one control. Any other count ends the event
                  // without changes.
                  if (objs.Count != 1)
                    return;

                  Rectangle r = GetRectangleFromEvent(ev);
                  // Shift inside a table layout panel makes ResizeObject also change the cell
                  // span.
                  bool shiftKey = ev.XmlAttributes["shiftKey"] == "true";
                  ResizeObject(objs[0], r, shiftKey);
                  SetChanges(designView.ViewDef);
                  state.TreeChanged = true;
                  SetPropertyGridObject(null);
                  break;
                }
              case ButtonOperation.Paste:
                {
                  string parentId = ev.XmlAttributes["group"];
                  if (string.IsNullOrEmpty(parentId))
                    parentId = "";
                  Rectangle r = GetRectangleFromEvent(ev);
                  // A failed paste returns here, so an empty or unusable clipboard never marks the
                  // view as changed.
                  if (!PasteControls(parentId, r))
                    return;

                  SetChanges(designView.ViewDef);
                  state.TreeChanged = true;
                  designView.EnumerateControls();
                  SetPropertyGridObject(null);
                  break;
                }
              case ButtonOperation.Copy:
                CopySelectedObjectsToClipboard();
                break;
              case ButtonOperation.Cut:
                CopySelectedObjectsToClipboard();
                RemoveSelectedObjects();
                SetChanges(designView.ViewDef);
                state.TreeChanged = true;
                SetPropertyGridObject(null);
                break;
              case ButtonOperation.Delete:
                RemoveSelectedObjects();
                SetChanges(designView.ViewDef);
                state.TreeChanged = true;
                SetPropertyGridObject(null);
                break;
              // Menu and keyboard commands report whether they changed anything, and only then is
              // the view marked changed.
              case ButtonOperation.Action:
                if (ExecuteActionEvent(ev))
                {
                  SetChanges(designView.ViewDef);
                  state.TreeChanged = true;
                }
                break;
            }
            break;
          }
        case PresentationEventType.PageChanged:
          {
            string pageId = ev.XmlAttributes["page_id"];
            int pageIndex = 0;
            try
            {
              // A missing or non-numeric page id is logged and page 0 is used.
              pageIndex = int.Parse(pageId);
            }
            catch (Exception ex)
            {
              LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }

            designView.SetCurrentPageIndex(pageIndex);
            // The selection is cleared because the selected controls may sit on the page just
            // hidden. The tab control's properties are then shown if one exists.
            UpdateSelection(new AlfaStrArray());
            DesignControlDef tabCtrl = designView.FindTabControl();
            if (tabCtrl != null)
              SetControlPropertyGrid(tabCtrl);
            state.TreeChanged = true;
            break;
          }
      }
    }

    /// <summary>
    /// Events with ActionInfo come from toolbar menus. Events without it come from the client's
    /// keyboard handler, which sends cmd "KeyCommand" plus a shortcut.
    /// </summary>
    private bool ExecuteActionEvent(PresentationEvent ev)
    {
      if (ev.ActionInfo != null)
        return ExecuteMenuActionEvent(ev);

      string cmd = ev.XmlAttributes["cmd"];
      return !string.IsNullOrEmpty(cmd) && ExecuteCommandActionEvent(ev, cmd);
    }

    private bool ExecuteCommandActionEvent(PresentationEvent ev, string aCmd)
    {
      bool result = false;
      if (aCmd == "KeyCommand")
      {
        string shortcut = ev.XmlAttributes["shortcut"];
        if (!string.IsNullOrEmpty(shortcut))
          result = ExecuteShortcutCommand(shortcut);
      }
      return result;
    }

    /// <summary>
    /// Runs keyboard shortcuts through the same checks as the toolbar buttons, using
    /// IsButtonEnabled. It returns true only for shortcuts that changed the view: cut, delete and a
    /// successful paste.
    /// </summary>
    private bool ExecuteShortcutCommand(string aShortcut)
    {
      bool result = false;
      switch (aShortcut)
      {
        // Select all changes only the selection, so it returns false and the view is not marked
        // changed.
        case "Ctrl+A":
          SelectAll();
          SetPropertyGridObject(null);
          State.TreeChanged = true;
          break;
        case "Ctrl+C":
          if (IsButtonEnabled("Copy"))
          {
            CopySelectedObjectsToClipboard();
            SetPropertyGridObject(null);
          }
          break;
        case "Ctrl+X":
          if (IsButtonEnabled("Cut"))
          {
            CopySelectedObjectsToClipboard();
            RemoveSelectedObjects();
            SetPropertyGridObject(null);
            result = true;
          }
          break;
        case "Del":
          if (IsButtonEnabled("Delete"))
          {
            RemoveSelectedObjects();
            SetPropertyGridObject(null);
            result = true;
          }
          break;
        case "Ctrl+V":
          if (IsButtonEnabled("Paste"))
          {
            // Keyboard paste has no drop point, so the pasted controls keep their clipboard
            // positions relative to the origin at top level.
            Rectangle r = new Rectangle(0, 0, 1, 1);
            result = PasteControls("", r);
            if (result)
            {
              designView.EnumerateControls();
              SetPropertyGridObject(null);
            }
          }
          break;
      }
      return result;
    }

    /// <summary>
    /// Dispatches menu item names to their handlers and returns whether the view changed. Options
    /// always counts as a change, because it updates the designer state.
    /// </summary>
    private bool ExecuteMenuActionEvent(PresentationEvent ev)
    {
      if (ev.ActionInfo == null)
        return false;

      bool result = false;
      string name = ev.ActionInfo.Name;
      switch (name)
      {
        case "TabOrder":
          result = ExecuteTabOrderCommand(ev);
          break;
        case "Align-Left":
        case "Align-Centered":
        case "Align-Right":
        case "Align-Top":
        case "Align-Middle":
        case "Align-Bottom":
        case "Align-Distr-Hor":
        case "Align-Distr-Ver":
          result = AlignSelectedObjectsPosition(name);
          break;
        case "Size-wmax":
        case "Size-wmin":
        case "Size-hmax":
        case "Size-hmin":
          result = AlignSelectedObjectsSize(name);
          break;
        case "Reorder-btf":
          result = BringToFront();
          break;
        case "Reorder-stb":
          result = SendToBack();
          break;
        case "AddRowUp":
        case "AddRowDown":
        case "AddColumnRight":
        case "AddColumn":
        case "RemoveEmptyRows":
        case "AddRow":
        case "AddColumnLeft":
        case "RemoveEmptyColumns":
          result = ExecuteTableLayoutCommand(name);
          break;
        case "MoveTabLeft":
          result = MoveTabPage(-1);
          break;
        case "MoveTabRight":
          result = MoveTabPage(1);
          break;
        case "SetAllBorders":
          result = SetAllBorders();
          break;
        case "SnapToGrid":
          result = SnapToGrid();
          break;
        case "RepairLayout":
          result = RepairLayout();
          break;
        case "Options":
          UpdateOptions();
          result = true;
          break;
      }
      return result;
    }

    /// <summary>
    /// Selects every control on the visible surface. With a tab control, that means the children of
    /// the current page. If the current page index is out of range, the tab itself is selected.
    /// Without a tab, all top-level controls are selected.
    /// </summary>
    private void SelectAll()
    {
      DesignControlDef tabCtrl = designView.FindTabControl();
      DesignControlDefArray c = null;
      if (tabCtrl != null)
      {
        int idx = designView.GetCurrentPageIndex();
        if (idx < 0 || idx >= tabCtrl.Controls.Count)
        {
          c = new DesignControlDefArray();
          c.Add(tabCtrl);
        }
        else
        {
          c = new DesignControlDefArray(tabCtrl.Controls[idx].Controls);
        }

      }
      else
      {
        c = new DesignControlDefArray(designView.Controls);
      }

      AlfaStrArray ids = c.GetIds();
      UpdateSelection(ids);
    }

    /// <summary>
    /// Moves the selected controls to the start of their parents' child lists. It returns false
    /// when nothing is selected.
    /// </summary>
    private bool SendToBack()
    {
      DesignControlDefArray objs = designView.GetControls(selected);
      if (objs.Count <= 0)
        return false;

      objs.Sort(new DesignControlComparer(DesignControlComparer.Type.Position));

      bool result = true;
      for (int i = objs.Count - 1; i >= 0; i--)
      {
        DesignControlDef curObj = objs[i];
        DesignControlDef parent = curObj.Parent;

        // Each control goes in at index 0, last in sorted order first, so the selected controls
        // keep their sorted order at the very back.
        designView.InsertControl(parent, 0, curObj);
      }

      return result;
    }

    /// <summary>
    /// Moves each selected control to the end of its parent's child list, visiting them in sorted
    /// order so they keep that order at the front.
    /// </summary>
    private bool BringToFront()
    {
      DesignControlDefArray objs = designView.GetControls(selected);
      if (objs.Count <= 0)
        return false;

      objs.Sort(new DesignControlComparer(DesignControlComparer.Type.Position));

      bool result = true;
      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef curObj = objs[i];
        DesignControlDef parent = curObj.Parent;

        // As controls moved to a container are removed from their current container
        // and added at the end of the new container we simply move the first control at the end.
        designView.AddControl(parent, curObj);
      }
      return result;
    }

    /// <summary>
    /// Applies one border width and color, taken from the dialog values, to all four sides of every
    /// selected control.
    /// </summary>
    private bool SetAllBorders()
    {
      if (selected.Count <= 0)
        return false;

      if (tmpInstance == null)
        return false;

      // A width the context reports as int.MinValue, or any negative width, is refused before any
      // control is touched.
      int w = ms.Context.GetIntValue(tmpInstance, "Integer");
      if (w == int.MinValue || w < 0)
        throw new AlfaSolutionException(Tr.Translate("Invalid value for border width"));

      string styleStr = ms.Context.GetStrValue(tmpInstance, "String");
      Color clr = Color.Empty;
      // An empty color string keeps Color.Empty. A string that AlfaColorTranslator cannot parse is
      // logged and reported as an invalid color.
      if (styleStr != "")
      {
        try
        {
          clr = AlfaColorTranslator.FromHtml(styleStr);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
          throw new AlfaSolutionException(Tr.Translate("Invalid value for border color"));
        }
      }

      AlfaBorderStyle border = new AlfaBorderStyle(w, clr);
      DesignControlDefArray objs = designView.GetControls(selected);
      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef curObj = objs[i];
        // Each side receives its own copy of the border, so changing one side later does not
        // change the others.
        curObj.Style.BorderLeft = new AlfaBorderStyle(border);
        curObj.Style.BorderRight = new AlfaBorderStyle(border);
        curObj.Style.BorderTop = new AlfaBorderStyle(border);
        curObj.Style.BorderBottom = new AlfaBorderStyle(border);
      }

      return true;
    }

    /// <summary>
    /// Snaps the top-left corner of each selected, undocked, movable control to the grid, using
    /// State.GridSize even when grid mode is off. Sizes are not touched. With grid 8, X 13 moves to
    /// 16. The method returns true only if some control actually moved.
    /// </summary>
    private bool SnapToGrid()
    {
      DesignControlDefArray objs = designView.GetControls(selected);
      if (objs.Count <= 0)
        return false;

      bool moved = false;
      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef obj = objs[i];

        if (obj.Dock == "None" && (obj.GetAvailableActions() & DesignControlDef.Action.Move) != 0)
        {
          Rectangle r = obj.Rectangle;
          Point aPos = new Point(ConvertToGridValue(r.X), ConvertToGridValue(r.Y));
          if (aPos.X != r.X || aPos.Y != r.Y)
          {
            r.X = aPos.X;
            r.Y = aPos.Y;
            obj.SetRectangle(r);
            moved = true;
          }
        }
      }

      return moved;
    }

    /// <summary>
    /// Normalizes the visible surface: date fields are widened and vertical line spacing is evened
    /// out. It works on the current page of the tab control, or on the top-level controls when
    /// there is no tab.
    /// </summary>
    private bool RepairLayout()
    {
      bool retValue = false;
      DesignControlDefArray children = null;

      DesignControlDef tabCtrl = designView.FindTabControl();
      if (tabCtrl != null)
      {
        // A current page index of -1 is treated as the first page.
        int pageIndex = designView.GetCurrentPageIndex();
        if (pageIndex == -1)
          pageIndex = 0;

        if (pageIndex >= 0 && pageIndex < tabCtrl.Controls.Count)
        {
          children = tabCtrl.Controls[pageIndex].Controls;
        }
      }
      else
      {
        children = designView.Controls;
      }

      DesignControlDefArray allChildren = new DesignControlDefArray();
      // children stays null if the tab has no page at the index, and nothing is repaired then.
      if (children == null)
        return retValue;
      for (int i = 0; i < children.Count; ++i)
      {
        // Nested controls are flattened into one list, so the repairs below compare controls
        // across all depths.
        children[i].GetAllControls(allChildren);
      }

      if (allChildren.Count > 0)
      {
        RepairDateFields(allChildren);
        RepairLayout2(allChildren);
        retValue = true;
      }

      return retValue;
    }

    /// <summary>
    /// Widens every date-valued control narrower than 88 pixels to 88, and shifts the controls to
    /// its right on the same line by the added width. For example, a width of 70 gives dd 18.
    /// </summary>
    private void RepairDateFields(DesignControlDefArray allChildren)
    {
      for (int i = 0; i < allChildren.Count; ++i)
      {
        DesignControlDef ctrl = allChildren[i];
        if (ctrl.ValueType == AlfaValueType.Date || ctrl.ValueType == AlfaValueType.Date)
        {
          if (ctrl.Width < 88)
          {
            int dd = 88 - ctrl.Width;
            ctrl.Width = 88; 
            MoveRightControls(ctrl, allChildren, dd);
          }
        }
      }
    }

    /// <summary>
    /// Starts line spacing from the topmost control and hands the following line to MoveLine, which
    /// sets the gap between lines to 30 pixels.
    /// </summary>
    protected void RepairLayout2(DesignControlDefArray tmp)
    {
      // find first controls
      DesignControlDef dctrl = null;
      // Starts the search at 10000, so a control whose Top is 10000 or more is never chosen as the
      // first line.
      int topPos = 10000;
      for (int i = 0; i < tmp.Count; ++i)
      {
        DesignControlDef ctrl = tmp[i];
        if (ctrl.Top < topPos)
        {
          dctrl = ctrl;
          topPos = ctrl.Top;
        }
      }
      if (dctrl != null)
      {
        DesignControlDef dctrl2 = GetNextLineControl(dctrl, tmp);
        if (dctrl2 != null)
        {
          // If the first line ends at Bottom 30 and the next starts at Top 70, dd is 30 - 40 =
          // -10, so that line and everything below it moves up by 10.
          int dd = 30 - (dctrl2.Top - dctrl.Bottom);
          MoveLine(dctrl2, dd, tmp);
        }
      }
    }

    /// <summary>
    /// Shifts the line starting at aBaseCtrl, and everything at or below its top, by dd. It then
    /// recurses on the next line, measuring against the base control's shifted bottom, so each gap
    /// becomes 30 pixels.
    /// </summary>
    private void MoveLine(DesignControlDef aBaseCtrl, int dd, DesignControlDefArray tmp)
    {
      int topPos = aBaseCtrl.Top;

      for (int i = 0; i < tmp.Count; ++i)
      {
        DesignControlDef ctrl = tmp[i];

        // Every control whose top is at or below the line's top moves, including aBaseCtrl, so the
        // controls below keep their distances to it.
        if (ctrl.Top >= topPos)
        {
          ctrl.Top += dd;
        }
      }

      DesignControlDef dctrl = GetNextLineControl(aBaseCtrl, tmp);
      if (dctrl != null)
      {
        dd = 30 - (dctrl.Top - aBaseCtrl.Bottom);
        MoveLine(dctrl, dd, tmp);
      }
    }

    /// <summary>
    /// Returns the control with the smallest Top that is strictly below aBaseCtrl's bottom, or
    /// null. Tops of 10000 or more are never found, because of the starting value of minPos.
    /// </summary>
    private DesignControlDef GetNextLineControl(DesignControlDef aBaseCtrl, DesignControlDefArray tmp)
    {
      int topPos = aBaseCtrl.Bottom;
      int minPos = 10000;
      DesignControlDef dctrl = null;
      
      for (int i = 0; i < tmp.Count; ++i)
      {
        DesignControlDef ctrl = tmp[i];
        if (ctrl.Top > topPos && ctrl.Top < minPos)
        {
          dctrl = ctrl;
          minPos = ctrl.Top;
        }
      }

      return dctrl;
    }

    /// <summary>
    /// After aBaseCtrl has been widened by dd, this pushes each sibling to its right that
    /// vertically overlaps its line by dd. It then stretches siblings above or below whose right
    /// edge falls inside the rightmost pushed control, so their right edges line up with it.
    /// </summary>
    private void MoveRightControls(DesignControlDef aBaseCtrl, DesignControlDefArray allChildren, int dd)
    {
      int posLeft = aBaseCtrl.Left;
      int posTop = aBaseCtrl.Top;
      int posBottom = posTop + aBaseCtrl.Height;
      DesignControlDef rightCtrl = null;
      int posX = aBaseCtrl.Left;
      for (int i = 0; i < allChildren.Count; ++i)
      {
        DesignControlDef ctrl = allChildren[i];
        // Only siblings of the same parent that start to the right of the widened control are
        // considered.
        if (ctrl.Parent == aBaseCtrl.Parent && ctrl.Left > posLeft)
        {
          // check if controls are on the same line
          if ((ctrl.Top >= posTop && ctrl.Top <= posBottom) 
            || (ctrl.Bottom >= posTop && ctrl.Bottom <= posBottom))
          {
            // For example, a sibling at Left 180 on the same line as a date field widened by 18
            // moves to 198.
            ctrl.Left += dd;
            // posX starts at the base control's left, so the first shifted sibling always becomes
            // rightCtrl, and later ones replace it only if they reach further right.
            if (ctrl.Left + ctrl.Width > posX)
            {
              posX = ctrl.Left + ctrl.Width;
              rightCtrl = ctrl;
            }
          }
        }
      }

      if (rightCtrl != null)
      {
        // change the width of the cell above rightCtrl

        for (int i = 0; i < allChildren.Count; ++i)
        {
          DesignControlDef ctrl = allChildren[i];
          if (ctrl.Parent == aBaseCtrl.Parent)
          {
            // The right edge must lie strictly inside rightCtrl's horizontal span, so controls
            // already flush with it or wider are left alone.
            if (ctrl.Bottom < posTop && ctrl.Right > rightCtrl.Left && ctrl.Right < rightCtrl.Right)
            {
              ctrl.Width = ctrl.Width + (rightCtrl.Right - ctrl.Right);
            }

            if (ctrl.Top > posBottom && ctrl.Right > rightCtrl.Left && ctrl.Right < rightCtrl.Right)
            {
              ctrl.Width = ctrl.Width + (rightCtrl.Right - ctrl.Right);
            }
          }
        }
      }
    }

    /// <summary>
    /// Moves the selected page aPageOffset places within its tab and makes it the current page.
    /// Out-of-range targets do nothing.
    /// </summary>
    private bool MoveTabPage(int aPageOffset)
    {
      if (selected.Count <= 0)
        return false;

      bool success = false;
      DesignControlDef dpage = designView.GetControlFromHash(selected[0]);
      if (dpage != null && dpage.Type == "Page")
      {
        int curIdx = dpage.Parent.Controls.IndexOf(dpage);
        if (curIdx >= 0)
        {
          int destIdx = curIdx + aPageOffset;
          if (destIdx >= 0 && destIdx < dpage.Parent.Controls.Count)
          {
            DesignControlDef tab = dpage.Parent;
            // The target index is computed before the page is removed, and that index is still
            // correct after removal. With pages A, B, C, moving C left gives index 1, and removing
            // C then inserting at 1 yields A, C, B.
            designView.RemoveControl(dpage);
            designView.InsertControl(tab, destIdx, dpage);
            designView.SetCurrentPageIndex(destIdx);
            success = true;
          }
        }
      }
      // The controls are enumerated even when nothing moved.
      designView.EnumerateControls();
      return success;
    }

    /// <summary>
    /// Copies the Options dialog values into the designer state. A grid size of zero or less is
    /// rejected before any setting changes, so the state is never partly updated.
    /// </summary>
    private void UpdateOptions()
    {
      if (tmpInstance == null)
        return;

      int v = ms.Context.GetIntValue(tmpInstance, "Integer");
      if (v == int.MinValue || v <= 0)
        throw new AlfaSolutionException(Tr.Translate("Invalid value for grid size"));

      State.GridSize = v;
      State.GridMode = ms.Context.GetBoolValue(tmpInstance, "Bool");
      State.DrawGrid = ms.Context.GetBoolValue(tmpInstance, "Bool2");
    }

    /// <summary>
    /// Runs a table layout command from the first selected control. If that control is a panel,
    /// dCtrl is cleared. If it is a cell child, dCtrl stays as the reference cell. Panel commands
    /// require dCtrl to be null, and cell-relative commands require it to be set. The wrong kind
    /// throws.
    /// </summary>
    private bool ExecuteTableLayoutCommand(string aCmd)
    {
      bool success = false;
      if (selected.Count > 0)
      {
        DesignControlDef dCtrl = designView.GetControlFromHash(selected[0]);
        if (dCtrl != null)
        {
          DesignControlDef tlp = null;
          if (dCtrl.IsTableLayoutPanel)
          {
            tlp = dCtrl;
            dCtrl = null;
          }
          else if(dCtrl.Parent != null && dCtrl.Parent.IsTableLayoutPanel)
          {
            tlp = dCtrl.Parent;
          }

          if (tlp == null)
          {
            // Thrown when the selected control is neither a table layout panel nor a direct child
            // of one.
            throw new AlfaSolutionException(string.Format(Tr.Translate("The Table Layout Panel parameter was not found for command {0}"), aCmd));
          }

          switch (aCmd)
          {
            case "AddRow": 
              if(dCtrl != null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              tlp.TableDesign.AddRow();
              success = true;
              break;

            case "AddColumn":
              if (dCtrl != null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              tlp.TableDesign.AddColumn();
              success = true;
              break;

            case "AddRowUp":
              if (dCtrl == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              tlp.TableDesign.InsertRow(dCtrl.RowIndex);
              success = true;
              break;

            case "AddRowDown":
              if (dCtrl == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              // Inserts below the whole span. A control at row 1 with RowSpan 2 inserts at row 3.
              tlp.TableDesign.InsertRow(dCtrl.RowIndex + dCtrl.RowSpan);
              success = true;
              break;

            case "AddColumnLeft":
              if (dCtrl == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              tlp.TableDesign.InsertColumn(dCtrl.ColIndex);
              success = true;
              break;

            case "AddColumnRight":
              if (dCtrl == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              // Inserts right of the whole span. A control at column 0 with ColSpan 2 inserts at
              // column 2.
              tlp.TableDesign.InsertColumn(dCtrl.ColIndex + dCtrl.ColSpan);
              success = true;
              break;

            case "RemoveEmptyColumns":
              if (dCtrl != null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              // A table with one column cannot lose its last column, so the command is refused
              // before any removal.
              if (tlp.TableDesign.Size.Width <= 1)
                throw new AlfaSolutionException(Tr.Translate("Cannot remove last column"));

              // Success means at least one column was removed. An unchanged table leaves the view
              // unmarked.
              success = tlp.TableDesign.RemoveEmptyColumns() > 0;
              break;

            case "RemoveEmptyRows":
              if (dCtrl != null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid control for command {0}"), aCmd));

              if (tlp.TableDesign.Size.Height <= 1)
                throw new AlfaSolutionException(Tr.Translate("Cannot remove last row"));

              success = tlp.TableDesign.RemoveEmptyRows() > 0;
              break;
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Toggles tab-order mode. The first click enters it, clears the grid and returns false, so
    /// nothing is marked changed. The second click leaves it, applies the order the client sent,
    /// marks the view changed itself and returns true.
    /// </summary>
    private bool ExecuteTabOrderCommand(PresentationEvent ev)
    {
      if (!IsInTabOrderState)
      {
        State.ActionType = "taborder";
        SetPropertyGridObject(null);
        return false;
      }

      State.ActionType = "";
      AlfaStrArray objs = GetObjectsFromEvent(ev);
      AlfaIntArray indices = GetIndicesFromEvent(ev);
      SetTabIndices(objs, indices);
      SetChanges(designView.ViewDef);
      SetPropertyGridObject(null);
      return true;
    }

    /// <summary>
    /// Assigns indices[i] as the tab index of control objs[i]. If the two lists differ in length,
    /// nothing is applied. Ids that are unknown or have no definition are skipped.
    /// </summary>
    private void SetTabIndices(AlfaStrArray objs, AlfaIntArray indices)
    {
      if (objs.Count != indices.Count)
        return;

      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef dCtrl = designView.GetControlFromHash(objs[i]);
        if (dCtrl != null && dCtrl.ControlDef != null)
        {
          dCtrl.ControlDef.TabIndex = indices[i];
        }
      }
    }

    /// <summary>
    /// Renames pasted controls whose names already exist in the view. Each name, whether new or
    /// kept, is then added to the hash, so two pasted controls with the same name also end up
    /// distinct.
    /// </summary>
    private void UpdateControlNames(AlfaControlDefArray controls)
    {
      Hashtable names = designView.GetControlNamesHash();
      for (int i = 0; i < controls.Count; ++i)
      {
        var obj = controls[i];
        if (names[obj.Name] != null)
        {
          obj.Name = designView.GetControlUniqueName(obj.Type, names);
        }
        names[obj.Name] = obj;
      }
    }

    /// <summary>
    /// Reads the clipboard XML as a view and inserts its controls. A clipboard Tab replaces the
    /// whole view. Pages are added to the existing or a new tab. Other controls go into the chosen
    /// container, and into a table layout panel only the first one is placed, bound to a cell. It
    /// returns false only for an empty clipboard or a view with no controls.
    /// </summary>
    private bool PasteControls(string aParentId, Rectangle aRect)
    {
      if (ms.ExpandManager.Clipboard == "")
        return false;

      AlfaViewDef view = new AlfaViewDef();
      try
      {
        // Any parse failure is turned into a solution exception saying the clipboard holds no view
        // definition.
        XmlSerializableUtils.ReadXml(view, "AlfaView", ms.ExpandManager.Clipboard);
      }
      catch (Exception)
      {
        throw new AlfaSolutionException(Tr.Translate("Clipboard does not contain a view definition."));
      }

      if (view.Controls.Count == 0)
        return false;

      DesignControlDef aParent = null;
      if (!string.IsNullOrEmpty(aParentId))
      {
        aParent = designView.GetControlFromHash(aParentId);
      }

      // All controls, nested ones included, are renamed before insertion, so no pasted name
      // clashes with an existing one.
      AlfaControlDefArray allChildren = view.GetAllControls();
      UpdateControlNames(allChildren);

      // Copy stored positions relative to the copied group's top-left, so this places the group's
      // top-left at the paste point.
      view.Controls.Offset(aRect.X, aRect.Y);
      AlfaControlDef tabDef = null;
      AlfaControlDefArray tmp = new AlfaControlDefArray();
      for (int i = 0; i < allChildren.Count; ++i)
      {
        AlfaControlDef def = allChildren[i];
        if (def.Type == "Tab")
        {
          tabDef = def;
        }
        else if (def.Type == "Page")
        {
          tmp.Add(def);
        }
      }

      if (tabDef != null)
      {
        // A pasted tab control replaces every control in the view. Page 0 is shown if the tab has
        // pages, otherwise -1.
        designView.RemoveAllControls();
        DesignControlDef dCtrl = designView.CreateControl(tabDef);
        designView.AddControl(null, dCtrl);
        if (tabDef.Controls.Count > 0)
          designView.SetCurrentPageIndex(0);
        else
          designView.SetCurrentPageIndex(-1);
      }
      else if (tmp.Count > 0)
      {
        DesignControlDef parent = designView.FindTabControl();
        if (parent == null)
        {
          tabDef = new AlfaControlDef();
          tabDef.Type = "Tab";
          // A tab created for pasted pages always gets the fixed name "Tab1", without the
          // unique-name lookup.
          tabDef.Name = "Tab1";
          parent = designView.CreateControl(tabDef);
          designView.AddControl(null, parent);
        }
        for (int i = 0; i < tmp.Count; ++i)
        {
          DesignControlDef dCtrl = designView.CreateControl(tmp[i]);
          designView.AddControl(parent, dCtrl);
        }
        // The last pasted page becomes the visible page.
        designView.SetCurrentPageIndex(parent.Controls.Count - 1);
      }
      else
      {
        AlfaStrArray ids = new AlfaStrArray();

        if (aParent != null && aParent.IsTableLayoutPanel &&  view.Controls.Count > 0)
        {
          // Sorting by Left, then Top, picks the leftmost and then topmost pasted control. Null
          // entries sort first.
          view.Controls.Sort((ox, oy) =>
          {
            if (ox == null)
              return -1;
            if (oy == null)
              return 1;
  
            var compare = ox.Left.CompareTo(oy.Left);
            if (compare == 0)
              compare = ox.Top.CompareTo(oy.Top);
  
            return compare;
          });
          AlfaControlDef def = view.Controls[0];
          Point targetPos = new Point(def.Left, def.Top);
          // The first control's offset position, meaning the paste point when it sat at the
          // group's top-left, picks the target cell.
          Point cell = aParent.TableDesign.GetRowColIndexByPoint(targetPos);
          if (aParent.TableDesign.IsValidColumn(cell.X) && aParent.TableDesign.IsValidRow(cell.Y))
          {
            AlfaTableCell alfaCell = aParent.TableDesign.GetCell(cell.X, cell.Y);
            if (alfaCell != null && alfaCell.Item != null)
              throw new AlfaSolutionException(Tr.Translate("Cell is already occupied."));

            def.Dock = "Fill";
            // Text controls keep their caption, because in a cell the caption is their content.
            // All other controls lose it.
            if (def.Type != "StaticText" && def.Type != "GVText" && def.Type != "WidgetText") def.Caption = "";
            def.ColIndex = cell.X;
            def.RowIndex = cell.Y;
            aParent.TableDesign.UpdateControlSpan(def);
            DesignControlDef dCtrl = designView.CreateControl(def);
            designView.AddControl(aParent, dCtrl);
            ids.Add(dCtrl.Id);
          }
        }
        else
        {
          // Outside tables, every pasted top-level control keeps its position and is undocked.
          for (int i = 0; i < view.Controls.Count; ++i)
          {
            AlfaControlDef def = view.Controls[i];
            def.Dock = "None";
            DesignControlDef dCtrl = designView.CreateControl(def);
            designView.AddControl(aParent, dCtrl);
            ids.Add(dCtrl.Id);
          }
        }

        // Only this branch changes the selection. Pasted tabs and pages leave the previous
        // selection in place.
        UpdateSelection(ids);
      }

      // Also returns true when the table cell under the paste point is outside the grid and
      // nothing was inserted.
      return true;
    }

    /// <summary>
    /// Serializes the selected controls to the shared clipboard string, with positions made
    /// relative to their common top-left. It does nothing without a view or a selection.
    /// </summary>
    private void CopySelectedObjectsToClipboard()
    {
      if (designView == null)
        return;

      if (selected.Count == 0)
        return;

      DesignControlDefArray objs = designView.GetControls(selected);

      designView.RemoveStructuralChildren(objs);

      // With controls at (40,60) and (100,20), the minimum is (40,20), so they are stored at
      // (0,40) and (60,0).
      Point minPos = objs.GetMinPosition();
      if (minPos.X == int.MinValue)
        minPos.X = 0;
      if (minPos.Y == int.MinValue)
        minPos.Y = 0;

      objs.Offset(-minPos.X, -minPos.Y);
      string v = CreateXml(objs);
      ms.ExpandManager.Clipboard = v;
      // The shift is reversed after serialization, so the designed controls return to their
      // positions.
      objs.Offset(minPos.X, minPos.Y);
    }

    /// <summary>
    /// Deletes the selected controls from the tree and from the id lookup. A tab control left
    /// without pages is removed. Otherwise the current page index is clamped. The selection ends up
    /// empty.
    /// </summary>
    private void RemoveSelectedObjects()
    {
      if (designView == null)
        return;

      if (selected.Count == 0)
        return;

      DesignControlDefArray objs = designView.GetControls(selected);

      designView.RemoveStructuralChildren(objs);

      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef dCtrl = objs[i];
        designView.RemoveControl(dCtrl);
        // Removing the id from the hash as well stops later lookups of the deleted control from
        // finding it.
        designView.RemoveControlFromHash(dCtrl.Id);
      }
      
      // Remove tab control if empty
      DesignControlDef tabCtrl = designView.FindTabControl();
      if (tabCtrl != null)
      {
        if (tabCtrl.Controls.Count == 0)
        {
          designView.RemoveControl(tabCtrl);
          designView.RemoveControlFromHash(tabCtrl.Id);
          designView.SetCurrentPageIndex(-1);
        }
        else
        {
          // If the current page was deleted from the end, the index is pulled back. For example,
          // with 3 pages left and index 3, it becomes 2.
          if (designView.GetCurrentPageIndex() >= tabCtrl.Controls.Count)
            designView.SetCurrentPageIndex(tabCtrl.Controls.Count - 1);
        }
      }

      UpdateSelection(new AlfaStrArray());
    }

    /// <summary>
    /// Applies a resize from the client. Shift inside a table layout panel recomputes the cell span
    /// from the rectangle and refuses it if another control occupies a covered cell. Otherwise only
    /// the rectangle changes.
    /// </summary>
    private void ResizeObject(string anId, Rectangle aRect, bool bShiftKey)
    {
      DesignControlDef dCtrl = designView.GetControlFromHash(anId);
      if (dCtrl != null)
      {
        if (bShiftKey && dCtrl.Parent != null && dCtrl.Parent.IsTableLayoutPanel)
        {
          // With Shift held inside a table, the rectangle is applied only once the covered cells
          // are free, and the cell span is also recomputed from it.
          Rectangle newRect = aRect;
          // The rectangle is shrunk by up to two pixels on each side, so edges lying exactly on a
          // cell boundary do not count the neighboring cell as covered.
          aRect = Rectangle.Inflate(aRect, -1, -1);
          if (aRect.Width > 0 && aRect.Height > 0)
            aRect = Rectangle.Inflate(aRect, -1, -1);
          WebTableLayoutDesign table = dCtrl.Parent.TableDesign;
          // The Point holds the column in X and the row in Y. The corners give the first column,
          // the last column and the last row.
          Point cStart = table.GetRowColIndexByPoint(new Point(aRect.Left, aRect.Top));
          cStart = table.ToValidCellIndex(cStart);

          Point cEnd = table.GetRowColIndexByPoint(new Point(aRect.Right, aRect.Top));
          cEnd = table.ToValidCellIndex(cEnd);

          Point rStart = table.GetRowColIndexByPoint(new Point(aRect.Left, aRect.Bottom));
          rStart = table.ToValidCellIndex(rStart);

          Point rEnd = table.GetRowColIndexByPoint(new Point(aRect.Right, aRect.Bottom));
          rEnd = table.ToValidCellIndex(rEnd);

          // If the top-left is in column 1 row 0, the top-right in column 2 and the bottom-right
          // in row 1, the result is a 2x2 span starting at column 1, row 0.
          Rectangle r = new Rectangle(cStart, 
            new Size(cEnd.X - cStart.X + 1, rEnd.Y - cEnd.Y + 1));

          for (int col = r.Left; col < r.Right; col++)
          {
            for (int row = r.Top; row < r.Bottom; row++)
            {
              var c = table.GetCell(col, row);
              // Every covered cell must be empty or belong to this control. If it does not, an
              // exception is thrown before the rectangle is applied.
              if (c != null && c.Item != null && c.Item != dCtrl)
                throw new AlfaSolutionException(Tr.Translate("Cell is already occupied."));
            }
          }

          // The unshrunk rectangle is applied, together with the span computed from the shrunk
          // one.
          dCtrl.SetRectangle(newRect);
          dCtrl.ColIndex = r.Left;
          dCtrl.RowIndex = r.Top;
          dCtrl.ColSpan = r.Width;
          dCtrl.RowSpan = r.Height;
        }
        else
          dCtrl.SetRectangle(aRect);
      }
    }

    /// <summary>
    /// Applies a drag of one or more controls. When only one is dragged, a table layout panel
    /// target binds it to the cell under its shifted position. When several are dragged, such a
    /// target is refused. Other targets reparent the controls and shift them by their offsets.
    /// </summary>
    private void MoveObjects(List<MoveInfo> movedObjs, string aNewParentId)
    {
      // Remove items that a parent will be moved
      for (int i = movedObjs.Count - 1; i >= 0; i--)
      {
        DesignControlDef curObj = movedObjs[i].Control;
        for (int j = 0; j < movedObjs.Count; j++)
        {
          if (j != i && curObj.HasParent(movedObjs[j].Control))
          {
            // Removing entry i while counting down leaves the indices still to be visited valid. A
            // control whose ancestor is also being moved follows that ancestor instead.
            movedObjs.RemoveAt(i);
            break;
          }
        }
      }

      // An empty parent id means the controls stay in their current containers and are only
      // shifted.
      bool backToCat = string.IsNullOrEmpty(aNewParentId);

      DesignControlDef newParent = null;

      // "View" means the top level, so newParent stays null, which AddControl treats as the root.
      if (!backToCat && aNewParentId != "View")
      {
        newParent = designView.GetControlFromHash(aNewParentId);
      }

      if (movedObjs.Count == 1)
      {
        MoveInfo mi = movedObjs[0];
        DesignControlDef curObj = mi.Control;

        if ((curObj.GetAvailableActions() & DesignControlDef.Action.Move) != 0)
        {
          if (newParent != null && newParent.IsTableLayoutPanel)
          {
            Rectangle r = curObj.Rectangle;
            // A control already in a table uses its cell rectangle, so the offset is measured from
            // the cell it occupies.
            if (curObj.Parent != null && curObj.Parent.IsTableLayoutPanel)
              r = curObj.Parent.TableDesign.GetRectangle(curObj.ControlDef);

            r.Offset(mi.Offset.Width, mi.Offset.Height);
            Point pt = newParent.TableDesign.GetRowColIndexByPoint(r.Location);
            // If the shifted point is outside the target grid, nothing is moved at all.
            if (newParent.TableDesign.IsValidColumn(pt.X) && newParent.TableDesign.IsValidRow(pt.Y))
            {
              AlfaTableCell cell = newParent.TableDesign.GetCell(pt.X, pt.Y);
              // A cell occupied by the dragged control itself is allowed, so moving within its own
              // cell is not refused.
              if (cell != null && cell.Item != null && cell.Item != curObj)
                throw new AlfaSolutionException(Tr.Translate("Cell is already occupied."));

              AlfaControlDef cdef = curObj.ControlDef;
              // Entering a new table docks the control to fill the cell and clears its caption. A
              // move inside the same table only changes the cell indices.
              if (curObj.Parent != newParent)
              {
                cdef.Dock = "Fill";
                cdef.Caption = "";
                designView.AddControl(newParent, curObj);
                designView.EnumerateControls();
              }
              
              cdef.ColIndex = pt.X;
              cdef.RowIndex = pt.Y;
              newParent.TableDesign.UpdateControlSpan(cdef);
              return;
            }
          }
          else
          {
            if (newParent != curObj.Parent && !backToCat)
            {
              if (curObj.Parent != null && curObj.Parent.IsTableLayoutPanel)
              {
                // A control leaving a table layout panel is undocked, so it keeps a free position
                // in its new container.
                curObj.ControlDef.Dock = "None";
              }

              designView.AddControl(newParent, curObj);
              designView.EnumerateControls();
            }
            // The offset is applied even with backToCat, so a drag without a target shifts the
            // control in place.
            curObj.MoveRectangle(mi.Offset);
            return;
          }
        }
      }
      else
      {
        // Don't allow to move multiple objs into table layout 
        if (newParent != null && newParent.IsTableLayoutPanel)
        {
          return;
        }

        for (int i = 0; i < movedObjs.Count; i++)
        {
          MoveInfo mi = movedObjs[i];
          DesignControlDef curObj = mi.Control;
          if ((curObj.GetAvailableActions() & DesignControlDef.Action.Move) != 0)
          {
            if (newParent != curObj.Parent && !backToCat)
            {
              if (curObj.Parent != null && curObj.Parent.IsTableLayoutPanel)
              {
                curObj.ControlDef.Dock = "None";
              }

              designView.AddControl(newParent, curObj);
            }
            curObj.MoveRectangle(mi.Offset);
          }
        }
        // Controls are enumerated once after all the moves, instead of per control as in the
        // single-move branch.
        designView.EnumerateControls();
      }
    }

    /// <summary>
    /// Clears IsSelected on the old selection, sets it on the new ids that exist, and stores newSel
    /// itself as the selection. Ids that no longer exist are kept in the list but flag nothing.
    /// </summary>
    private void UpdateSelection(AlfaStrArray newSel)
    {
      if (designView != null)
      {
        for (int i = 0; i < selected.Count; i++)
        {
          DesignControlDef dCtrl = designView.GetControlFromHash(selected[i]);
          if (dCtrl != null)
          {
            dCtrl.IsSelected = false;
          }
        }

        for (int i = 0; i < newSel.Count; i++)
        {
          DesignControlDef dCtrl = designView.GetControlFromHash(newSel[i]);
          if (dCtrl != null)
          {
            dCtrl.IsSelected = true;
          }
        }
      }

      selected = newSel;
    }

    /// <summary>
    /// Applies row heights and column widths sent with an event. Each TLPanel element must have a
    /// non-empty id, heights and widths, and those values are split on commas. Elements with
    /// missing parts or unknown ids are skipped.
    /// </summary>
    private void UpdateTableLayoutPanelStructureFromEvent(PresentationEvent ev)
    {
      var tlpRows = ev.XmlDocument.GetElementsByTagName("TLPanel");
      if (tlpRows.Count == 0)
        return;

      for (int i = 0; i < tlpRows.Count; i++)
      {
        var node = tlpRows[i] as XmlElement;
        if (node != null)
        {
          string id = node.GetAttribute("id");
          string heights = node.GetAttribute("heights");
          string widths = node.GetAttribute("widths");
          if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(heights) && !string.IsNullOrEmpty(widths))
          {
            DesignControlDef dCtrl = designView.GetControlFromHash(id);
            if (dCtrl != null)
            {
              AlfaStrArray rows = new AlfaStrArray(heights, ',');
              AlfaStrArray cols = new AlfaStrArray(widths, ',');
              // A panel without table design data gets it created and initialized here, before the
              // structure is applied.
              if (dCtrl.TableDesign == null)
              {
                dCtrl.TableDesign = new WebTableLayoutDesign(dCtrl);
                dCtrl.TableDesign.Init();
              }

              dCtrl.TableDesign.UpdateLayoutStructure(rows, cols);
            }
          }
        }
      }

    }

    /// <summary>
    /// Collects one MoveInfo per MINFO element that has a known control id and non-empty "width"
    /// and "height" attributes. An unparsable number leaves that offset part at zero.
    /// </summary>
    private List<MoveInfo> GetMoveInfoFromEvent(PresentationEvent ev)
    {
      List<MoveInfo> res = new List<MoveInfo>();

      var infos = ev.XmlDocument.GetElementsByTagName("MINFO");
      if (infos.Count == 0)
        return res;

      for (int i = 0; i < infos.Count; i++)
      {
        var node = infos[i] as XmlElement;
        if (node != null)
        {
          string id = node.GetAttribute("id");
          // Despite the local names, "width" becomes the horizontal offset and "height" the
          // vertical offset, passed to GetSize in that order.
          string top = node.GetAttribute("height");
          string left = node.GetAttribute("width");
          if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(top) && !string.IsNullOrEmpty(left))
          {
            DesignControlDef dCtrl = designView.GetControlFromHash(id);
            if (dCtrl != null)
            {
              MoveInfo mi = new MoveInfo();
              mi.Offset = GetSize(left, top);
              mi.Control = dCtrl;
              res.Add(mi);
            }
          }
        }
      }

      return res;
    }

    /// <summary>
    /// Splits the comma-separated "objects" attribute into control ids. If the attribute is missing
    /// or empty, it returns an empty list.
    /// </summary>
    private AlfaStrArray GetObjectsFromEvent(PresentationEvent ev)
    {
      AlfaStrArray objs = new AlfaStrArray();
      string s = ev.XmlAttributes["objects"];
      if (!string.IsNullOrEmpty(s))
      {
        objs = new AlfaStrArray(s, ',');
      }
      return objs;
    }

    /// <summary>
    /// Parses the comma-separated "indices" attribute. Each unparsable entry becomes -1 instead of
    /// being dropped, so the list stays the same length as the objects list that SetTabIndices
    /// pairs it with.
    /// </summary>
    private AlfaIntArray GetIndicesFromEvent(PresentationEvent ev)
    {
      AlfaIntArray indices = new AlfaIntArray();
      string s = ev.XmlAttributes["indices"];
      if (!string.IsNullOrEmpty(s))
      {
        AlfaStrArray objs = new AlfaStrArray(s, ',');
        for(int i=0; i < objs.Count; ++i)
        {
          int n = -1;
          try
          {
            n = int.Parse(objs[i]);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
          }
          indices.Add(n);
        }
      }
      return indices;
    }

    /// <summary>
    /// Reads x, y, width and height one at a time. A value that cannot be parsed is logged and
    /// leaves that field at zero, so one bad attribute does not discard the others.
    /// </summary>
    private Rectangle GetRectangleFromEvent(PresentationEvent ev)
    {
      Rectangle r = Rectangle.Empty;
      string s = ev.XmlAttributes["x"];
      try
      {
        if (s != "")
          r.X = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      s = ev.XmlAttributes["y"];
      try
      {
        if (s != "")
          r.Y = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      s = ev.XmlAttributes["width"];
      try
      {
        if (s != "")
          r.Width = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      s = ev.XmlAttributes["height"];
      try
      {
        if (s != "")
          r.Height = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      return r;
    }

    /// <summary>
    /// Reads "width" and "height" the same way as GetRectangleFromEvent, leaving zero for
    /// unparsable values.
    /// </summary>
    private Size GetSizeFromEvent(PresentationEvent ev)
    {
      Size r = Size.Empty;
      string s = ev.XmlAttributes["width"];
      try
      {
        if (s != "")
          r.Width = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      s = ev.XmlAttributes["height"];
      try
      {
        if (s != "")
          r.Height = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      return r;
    }

    /// <summary>
    /// Parses the two strings into a Size. Null, empty or unparsable parts stay zero.
    /// </summary>
    private Size GetSize(string aWidth, string aHeight)
    {
      Size r = Size.Empty;
      string s = aWidth;
      try
      {
        if(!string.IsNullOrEmpty(s))
          r.Width = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      s = aHeight;
      try
      {
        if (!string.IsNullOrEmpty(s))
          r.Height = int.Parse(s);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      return r;
    }

    /// <summary>
    /// Aligns or distributes the selected free controls within their common bounding box. Docked
    /// controls and table cells are excluded. It needs at least two remaining controls and returns
    /// whether any control moved.
    /// </summary>
    private bool AlignSelectedObjectsPosition(string aCmd)
    {
      DesignControlDefArray objs = designView.GetControls(selected);
      designView.RemoveStructuralChildren(objs);
      Rectangle bounds = Rectangle.Empty;
      Size sum = Size.Empty;

      for (int i = objs.Count - 1; i >= 0; i--)
      {
        DesignControlDef curObj = objs[i];
        if (curObj.Dock != "None" || (curObj.Parent != null && curObj.Parent.IsTableLayoutPanel))
        {
          objs.RemoveAt(i);
        }
        else
        {
          Rectangle r = curObj.Rectangle;

          // The first kept control seeds the bounds, and each later one is unioned in. A control
          // with zero width or height in the bounds reseeds them.
          if (bounds.Width == 0 || bounds.Height == 0)
            bounds = r;
          else
            bounds = Rectangle.Union(bounds, r);

          sum.Width += r.Width;
          sum.Height += r.Height;
        }
      }

      if (objs.Count < 2)
        return false;

      // The equal gap is the free space in the bounds divided among count - 1 gaps. For example,
      // x=0 w10, x=30 w10 and x=100 w20 give bounds width 120 and summed width 40, so delta is
      // (120 - 40) / 2 = 40.
      Size delta = new Size((bounds.Width - sum.Width) / (objs.Count - 1), (bounds.Height - sum.Height) / (objs.Count - 1));

      // Distributing needs the controls in position order. Aligning does not sort.
      if (aCmd == "Align-Distr-Hor")
        objs.Sort(new DesignControlComparer(DesignControlComparer.Type.Left));

      if (aCmd == "Align-Distr-Ver")
        objs.Sort(new DesignControlComparer(DesignControlComparer.Type.Top));

      bool movedSomething = false;
      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef curObj = objs[i];
        Size delta2 = new Size(0, 0);
        Rectangle r = curObj.Rectangle;
        switch (aCmd)
        {
          case "Align-Left": delta2.Width = bounds.X - r.X; break;
          // Moves the control's center onto the bounds' center. Bounds X 0 width 120 and r X 30
          // width 10 give floor(60 - 35) = 25.
          case "Align-Centered": delta2.Width = (int)Math.Floor(bounds.X + bounds.Width / 2d - (r.X + r.Width / 2d)); break;
          case "Align-Right": delta2.Width = bounds.X + bounds.Width - (r.X + r.Width); break;
          case "Align-Top": delta2.Height = bounds.Y - r.Y; break;
          case "Align-Middle": delta2.Height = (int)Math.Floor(bounds.Y + bounds.Height / 2d - (r.Y + r.Height / 2d)); break;
          case "Align-Bottom": delta2.Height = bounds.Y + bounds.Height - (r.Y + r.Height); break;
          case "Align-Distr-Hor":
            // The first and last controls stay fixed as the ends. Each middle control is placed
            // one gap after its predecessor's right edge, using the predecessor's already shifted
            // position. In the example, the middle one moves to 10 + 40 = 50, a shift of 20.
            if (i > 0 && i < objs.Count - 1)
            {
              DesignControlDef prev = objs[i - 1];
              Rectangle prevR = prev.Rectangle;
              delta2.Width = prevR.X + prevR.Width + delta.Width - r.X;
            }
            break;
          case "Align-Distr-Ver":
            if (i > 0 && i < objs.Count - 1)
            {
              DesignControlDef prev = objs[i - 1];
              Rectangle prevR = prev.Rectangle;
              delta2.Height = prevR.Y + prevR.Height + delta.Height - r.Y;
            }
            break;
        }

        if (delta2.Width != 0 || delta2.Height != 0)
        {
          curObj.MoveRectangle(delta2);
          movedSomething = true;
        }
      }

      return movedSomething;
    }

    /// <summary>
    /// Sets the width or height of the selected free controls to the smallest or largest found
    /// among them. Docked controls and table cells are excluded. It returns whether any size
    /// changed.
    /// </summary>
    private bool AlignSelectedObjectsSize(string aCmd)
    {
      DesignControlDefArray objs = designView.GetControls(selected);

      // This local minSize hides the field of the same name, which is not used in this method.
      Size minSize = Size.Empty;
      Size maxSize = Size.Empty;

      for (int i = objs.Count - 1; i >= 0; i--)
      {
        DesignControlDef curObj = objs[i];
        if (curObj.Dock != "None" || (curObj.Parent != null && curObj.Parent.IsTableLayoutPanel))
        {
          objs.RemoveAt(i);
        }
        else
        {
          Rectangle r = curObj.Rectangle;
          // The first kept control seeds both minimum and maximum, and later controls widen the
          // range.
          if (minSize.IsEmpty && maxSize.IsEmpty)
          {
            minSize = r.Size;
            maxSize = r.Size;
          }
          else
          {
            minSize.Width = Math.Min(minSize.Width, r.Width);
            minSize.Height = Math.Min(minSize.Height, r.Height);
            maxSize.Width = Math.Max(maxSize.Width, r.Width);
            maxSize.Height = Math.Max(maxSize.Height, r.Height);
          }
        }
      }

      if (objs.Count == 0) return false;

      bool movedSomething = false;
      for (int i = 0; i < objs.Count; i++)
      {
        DesignControlDef curObj = objs[i];
        Size delta = new Size(0, 0);
        Rectangle r = curObj.Rectangle;
        switch (aCmd)
        {
          case "Size-wmin": delta.Width = minSize.Width - r.Width; break;
          case "Size-wmax": delta.Width = maxSize.Width - r.Width; break;
          case "Size-hmin": delta.Height = minSize.Height - r.Height; break;
          case "Size-hmax": delta.Height = maxSize.Height - r.Height; break;
        }

        if (delta.Width != 0 || delta.Height != 0)
        {
          if (delta.Width != 0)
            r.Width += delta.Width;
          if (delta.Height != 0)
            r.Height += delta.Height;

          // Only the size changes. The top-left corner stays where it was.
          curObj.SetRectangle(r);
          movedSomething = true;
        }
      }

      return movedSomething;
    }

    /// <summary>
    /// Wraps the control in an explorer node so SetPropertyGridObject shows that control regardless
    /// of the selection.
    /// </summary>
    private void SetControlPropertyGrid(DesignControlDef aDCtrl)
    {
      AlfaExplNode node = new AlfaExplNode();
      node.Tag = aDCtrl;
      SetPropertyGridObject(node);
    }

    /// <summary>
    /// Rebuilds the property grid. An explicit node showing a control wins. Otherwise, an empty
    /// selection shows the view, a single selection shows that control, and a multiple selection
    /// leaves the grid empty. Tab-order mode always leaves it empty.
    /// </summary>
    public override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      // The grid-changed flag is raised before any early return, so the client refreshes even when
      // there is no grid or the grid is left empty.
      state.GridChanged = true;

      if (grid == null)
        return;

      grid.Caption = "";
      grid.SelectedObject = null;

      if (IsInTabOrderState)
        return;

      if (aNode != null && aNode.Tag != null)
      {
        DesignControlDef dCtrl = aNode.Tag as DesignControlDef;
        if (dCtrl != null)
        {
          AlfaViewControlDescriptor cd = new AlfaViewControlDescriptor(grid, designView.ViewDef, dCtrl.ControlDef, true, null);
          grid.SelectedObject = cd;
          // Both member and method edits route to OnNodeChanged, which marks the right owner
          // object as changed.
          cd.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          cd.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          grid.Caption = dCtrl.Name;
        }
      }
      else
      {
        if (selected.Count == 0)
        {
          AlfaViewDesignerDescriptor vdd = new AlfaViewDesignerDescriptor(grid, designView.ViewDef);
          grid.SelectedObject = vdd;
          vdd.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          vdd.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          grid.Caption = designView.ViewDef.Name;
        }
        else if (selected.Count == 1)
        {
          DesignControlDef dCtrl = designView.GetControlFromHash(selected[0]);
          if (dCtrl != null)
          {
            AlfaViewControlDescriptor descr = new AlfaViewControlDescriptor(grid, designView.ViewDef, dCtrl.ControlDef, true, null);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            grid.Caption = dCtrl.Name;
          }
        }
      }
    }

    /// <summary>
    /// Marks the owner of the edited view as changed. Selector and report views mark their owner.
    /// Cockpit views update the cockpit's tech info and mark its object view. Other views mark
    /// themselves. The tree is flagged only when a view was found.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      AlfaViewDef viewDef = null;

      if (e.Descriptor is AlfaViewDescriptor)
      {
        viewDef = (AlfaViewDef)((AlfaViewDescriptor)e.Descriptor).BaseObject;
      }

      if (e.Descriptor is AlfaViewDesignerDescriptor)
      {
        viewDef = (AlfaViewDef)((AlfaViewDesignerDescriptor)e.Descriptor).BaseObject;
      }

      if (e.Descriptor is AlfaViewControlDescriptor)
      {
        viewDef = ((AlfaViewControlDescriptor)e.Descriptor).ViewDef;
      }

      // When the grid shows a control descriptor, that descriptor's view overrides the one taken
      // from the event's descriptor.
      if (e.Descriptor.Grid.SelectedObject is AlfaViewControlDescriptor)
      {
        AlfaViewDef tmpView = ((AlfaViewControlDescriptor)e.Descriptor.Grid.SelectedObject).ViewDef;
        viewDef = tmpView;

        AlfaControlDef tmpCtrl = ((AlfaViewControlDescriptor)e.Descriptor.Grid.SelectedObject).ControlDef;
      }

      if (viewDef != null)
      {
        if (viewDef.OwnerTag is AlfaSelectorDef)
        {
          SetChanges(viewDef.OwnerTag);
        }
        else if (viewDef.OwnerTag is AlfaObjectCockpitDef)
        {
          AlfaObjectCockpitDef cockpit = (AlfaObjectCockpitDef)viewDef.OwnerTag;
          // The cockpit's tech info is updated before its object view is marked changed.
          cockpit.ChangeTechInfo();
          AlfaObjectViewDef ovd = (AlfaObjectViewDef)cockpit.OwnerTag;
          SetChanges(ovd);
        }
        else if (viewDef.OwnerTag is AlfaReport)
        {
          SetChanges(viewDef.OwnerTag);
        }
        else
        {
          SetChanges(viewDef);
        }
        
        state.TreeChanged = true;
      }
    }

    #region Clipboard Methods

    /// <summary>
    /// Wraps the controls' definitions in a temporary view named "__tmp" and serializes it.
    /// PasteControls later reads this XML back with the root "AlfaView". Controls without a
    /// definition are skipped.
    /// </summary>
    protected string CreateXml(DesignControlDefArray controls)
    {
      AlfaViewDef view = new AlfaViewDef();
      view.Name = "__tmp";
      for (int i = 0; i < controls.Count; i++)
      {
        AlfaControlDef control = controls[i].ControlDef;
        if (control != null)
          view.Controls.Add(control);
      }
      return XmlSerializableUtils.WriteXml(view);
    }

    #endregion

    #endregion

    #region HelpMethods

    /// <summary>
    /// Looks a toolbar button up by name and applies the normal enable rules to it. If the button
    /// does not exist, the answer is false.
    /// </summary>
    protected bool IsButtonEnabled(string aBtnName)
    {
      AlfaButton btn = FindButtonByName(aBtnName);
      return btn != null ? IsButtonEnabled(btn) : false;
    }

    #endregion


  }
}
