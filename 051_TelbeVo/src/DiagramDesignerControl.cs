/*
 * Builds the server-side markup and the startup script for a browser diagram editor: header with
 * caption and save button, toolbar, toolbox list of creatable items, status bar, scrollbars and
 * stacked canvases. The constructor fixes the element IDs; Create lays out the markup with those
 * IDs and GetScripts emits JavaScript that refers to the same IDs, so both must agree. The editor
 * and diagram given to the constructor feed the caption, toolbox entries, navigation settings and
 * last-update text. FillToolbarPanel is static and takes a visibility callback, so a subclass can
 * pass its own checker to hide menu entries. The nested ToolbarPanel holds a one-row table whose
 * cells hold the button lists.
 */
using System;
using System.Drawing;
using System.Text;
using System.Web;
using System.Xml;

using QuanoLix;
using PrideRen;
using PrideRen.Html;
using AlfaCore;
using TelbeVo.AjaxReflection;

namespace TelbeVo
{

/// <summary>
/// The root element is a div with ID "dd_main"; its children are added by Create.
/// </summary>
public class DiagramDesignerControl : GenericControl
	{
	/// <summary>
	/// Taken from the editor in the constructor; CreateLeftPanelContent returns early when it is
	/// null, while GetScripts and CreateHelpEntries dereference it.
	/// </summary>
	protected AlfaDiagram diagram = null;
	protected AlfaPresentationDiagramEditor poEditor = null;
	
	/// <summary>
	/// Name of the global JavaScript variable that holds the client designer; GetScripts also uses
	/// it as the prefix of the two settings objects.
	/// </summary>
	protected string varName = "";
	protected string imageId = "";
  protected string diagramVar = ""; 
	protected string contentDiv = "";
	
	protected string horzScroll = "";
	protected string horzThumb = "";
	
	protected string vertScroll = "";
  protected string vertThumb = "";

	protected string zoomOut = "";
	protected string zoomIn = "";
	
	/// <summary>
	/// Zoom limits and starting zoom are only written into the scroll-info script object; they are
	/// not checked on the server.
	/// </summary>
	protected double zoomMin = 0.1;
	protected double zoomMax = 10.0;
	protected double zoomFactor = 1.0;
  
  /// <summary>
  /// Both flags go straight into the object-info script literal, so they must be set before
  /// GetScripts runs.
  /// </summary>
  protected bool bPasteAvailable = false;
  protected bool bCheckUnsaved = true;
  
  /// <summary>
  /// Create reads only its StatusMessage, for the status bar text.
  /// </summary>
  protected LoadDiagramInfo loadInfo = new LoadDiagramInfo();
  
  /// <summary>
  /// Public static so other code can find the client-side variable name.
  /// </summary>
  public static string VarName = "_ddesigner";
	
	/// <summary>
	/// Keeps the editor and its diagram, then sets the fixed IDs. Create places these IDs on the
	/// markup and GetScripts passes them to the client, so a change must be made in both places.
	/// </summary>
	public DiagramDesignerControl(AlfaPresentationDiagramEditor anEditor) : base("div")
		{
		poEditor = anEditor;
    diagram = anEditor.Diagram;
		
		ID = "dd_main";
		
		AddClass("dd-main dd-main-pos");
		
		varName = VarName;
		
		imageId = "dd_img";
    contentDiv = "dd_canv_cont";
    diagramVar = "dd_diagram";
    
    horzScroll = "dd_hscroll";
    vertScroll = "dd_vscroll";

    zoomOut = "dd_zoomout";
    zoomIn = "dd_zoomin";
    
    zoomFactor = 1.0;
		}
    
  /// <summary>
  /// Replace before calling Create if the status bar should show a different message.
  /// </summary>
  public LoadDiagramInfo LoadInfo
    {
    get { return loadInfo; }
    set { loadInfo = value; }
    }
    
  public bool PasteAvailable
    {
    get { return bPasteAvailable; }
    set { bPasteAvailable = value; }
    }
    
  public bool CheckUnsaved
    {
    get { return bCheckUnsaved; }
    set { bCheckUnsaved = value; }
    }
        
  /// <summary>
  /// Builds four var declarations and one assignment, in order: an empty object named by the
  /// presentation object ID, the scroll-info object, the object-info object, the DiagramDesigner
  /// built from those two, and window.eventManager. Each declaration must come before the one that
  /// uses it. Doubled braces in the format strings give literal JavaScript braces. With the default
  /// name the settings objects are "_ddesigner_scrollinfo" and "_ddesigner_objinfo".
  /// </summary>
  public virtual string GetScripts()
		{
    StringBuilder sbReturn = new StringBuilder();
		string sScript = "";
    // bParamsOnly stays false here, so the scroll IDs are always quoted below.
    bool bParamsOnly = false;
		
    bool bShowMode = poEditor.IsShowMode; 
    
		// Written without quotes, "null" becomes a JavaScript null literal; a quoted ID replaces
		// it.
		string sHorzScroll = "null";
		string sVertScroll = "null";
    
    if (!bParamsOnly)
			{
      sHorzScroll = "'" + horzScroll + "'";
			sVertScroll = "'" + vertScroll + "'";
			}
    
    string sScrollInfoVarName = varName + "_scrollinfo";
		string sObjInfoVarName = varName + "_objinfo";
			
		AlfaDiagramNetOptions netOptions = ((DiagramBaseEngine)diagram.Engine).GetGenerateNetOptions();
		// Network generation is marked available only when the engine reports at least one
		// available connection; a null list counts as none.
		bool bGenNetAvailable = (netOptions.AvailableConnections != null && netOptions.AvailableConnections.Count > 0);
    
    // The presentation object ID becomes a JavaScript identifier in the next statement and is also
    // passed to the client as pObjectId.
    string sDiagramId = ((AlfaPresentationObject)((DiagramBaseEngine)diagram.Engine).PresentationObject).Id;
    
    sScript = string.Format("var {0} = {{}};", sDiagramId);
		sbReturn.AppendLine(sScript);
    
		// XmlConvert formats doubles without regard to culture, so zoom 0.1 is written as 0.1 and
		// never 0,1, which would break the JavaScript literal.
		sScript = string.Format("var {0} = {{ horzScroll:{1}, vertScroll:{2}, zoomOut:'{3}', zoomIn:'{4}', zoom:{5}, scrollActive:{6}, xScroll:{7}, yScroll:{8}, minZoom:{9}, maxZoom:{10} }};", 
								sScrollInfoVarName,
								sHorzScroll,
								sVertScroll,
								zoomOut, 
								zoomIn, 
                System.Xml.XmlConvert.ToString(zoomFactor),
								"true", 
								"0",
								"0",
                System.Xml.XmlConvert.ToString(zoomMin),
                System.Xml.XmlConvert.ToString(zoomMax));
		sbReturn.AppendLine(sScript);
		
    // The navigation element's indent, size and color go into the nested "ned" object below.
    AlfaDiagramDrawState.NavigationElementDef navElDef = diagram.State.NavigationElement;
    
    // XmlConvert turns bools into lowercase true/false, which are valid JavaScript literals.
    // Translated messages have single quotes escaped because they sit inside single-quoted
    // literals. The root ID is passed as both mainDiv and keyDiv.
    sScript = string.Format("var {0} = {{ objName:'{1}', mainDiv:'{2}', contentDiv:'{3}', keyDiv:'{4}', diagram:'{5}', pObjectId:'{6}', showMode:{7}, " +
    "closeMsg:'{8}', pasteAvailable: {9}, checkUnsaved: {10}, genNetAvailable: {11}, savingMsg: '{12}', " +
    "ned: {{indent:{13}, width: {14}, height: {15}, color: '{16}' }} }};",
								sObjInfoVarName,
                varName,
								ID,
                contentDiv,
								ID,
                diagramVar,
                sDiagramId,
								XmlConvert.ToString(bShowMode),
                Tr.Translate("The diagram has not been saved").Replace("'", "\\'"),
                XmlConvert.ToString(bPasteAvailable),
                XmlConvert.ToString(bCheckUnsaved),
                XmlConvert.ToString(bGenNetAvailable),
                Tr.Translate("Saving work in progress...").Replace("'", "\\'"),
                navElDef.Indent, navElDef.Size.Width, navElDef.Size.Height, AlfaColorTranslator.ToHtmlHex(navElDef.Color)
                );
		sbReturn.AppendLine(sScript);
		
    // Must follow both settings declarations, because the constructor call uses the two variables.
    sScript = string.Format(" var {0} = new DiagramDesigner({1}, {2});", varName, sObjInfoVarName, sScrollInfoVarName);
		sbReturn.AppendLine(sScript);
	
    // Comes last because the creation expression refers to the designer variable declared just
    // above.
    string sScriptCmd = string.Format("window.eventManager = {0};", EventManagerCreationScript);
    sbReturn.AppendLine(sScriptCmd);
		
    return sbReturn.ToString();
		}
    
  /// <summary>
  /// Gives a JavaScript expression, not a statement; the DD content provider's code string is
  /// placed in a single-quoted literal as the second constructor argument. Subclasses can override
  /// it to create another event manager.
  /// </summary>
  protected virtual string EventManagerCreationScript
    {
    get 
      {
      string sEventManagerCode = AjaxReflectionMap.GetProviderCode(ContentProvidersEnum.DDContentProvider);
      return "new DDEventManager(" + varName + ", '" + sEventManagerCode + "')";
      }
    }

	/// <summary>
	/// Adds the top panel, left toolbox, bottom status bar and canvas container as children in that
	/// order. Within the container come the scroll corner, vertical and horizontal scrollbars, and
	/// the canvas holder. The scrollbar and canvas IDs come from the fields set in the constructor,
	/// so GetScripts can find them.
	/// </summary>
	public void Create()
		{
    GenericControl poDDTop = new GenericControl("div");
	  Controls.Add(poDDTop);
	  
		poDDTop.ID = "dd_top";
		poDDTop.ClassName = "dd-top";
    
    CreateTopPanelContent(poDDTop);
		 
    // left panel
		ToolboxPanelControl poDDLeft = new ToolboxPanelControl(owner);
	  Controls.Add(poDDLeft);

    poDDLeft.ID = "dd_left";
		poDDLeft.AddClass("dd-left");
    
    CreateLeftPanelContent(poDDLeft);
		 
    // bottom part
		GenericControl poDDBottom = new GenericControl("div");
		poDDBottom.ID = "dd_bottom";
		Controls.Add(poDDBottom);
		 
		poDDBottom.ClassName = "dd-bottom";
    
		GenericControl poDDStatusText = new GenericControl("span");
		poDDStatusText.ClassName = "dd-status-text";
		
		poDDBottom.Controls.Add(poDDStatusText);
    
    // Shows the load status message as plain text in the status span.
    poDDStatusText.InnerText = loadInfo.StatusMessage;

    GenericControl poDDCont = new GenericControl("div");
	  Controls.Add(poDDCont);
    
		poDDCont.ID = "dd_cont";
		poDDCont.ClassName = "dd-cont dd-cont-pos";
		 
    GenericControl poScrollCorner = new GenericControl("div");
		poDDCont.Controls.Add(poScrollCorner);
		 
		poScrollCorner.ID = "dd_scrollcorner";
		poScrollCorner.ClassName = "scrollCorner dd-scrollcorner";
		 
		GenericControl poHiddenDiv = new GenericControl("div");
		poDDCont.Controls.Add(poHiddenDiv);
		 
		// The "thumb" attribute names the ID of the thumb div nested inside, which joins the
		// scrollbar and its thumb by ID.
		poHiddenDiv.ID = vertScroll;
		poHiddenDiv.ClassName = "vScrollRect dd-vScrollRect";
		poHiddenDiv.Attributes["thumb"] = "dd_vscrollthumb";
		 
		GenericControl poHiddenThumb = new GenericControl("div");
		poHiddenDiv.Controls.Add(poHiddenThumb);
		 
		poHiddenThumb.ID = "dd_vscrollthumb";
		poHiddenThumb.ClassName = "vScrollThumb dd-vscrollthumb";
		 
		poHiddenDiv = new GenericControl("div");
		poDDCont.Controls.Add(poHiddenDiv);
		 
		poHiddenDiv.ID = horzScroll;
		poHiddenDiv.ClassName = "hScrollRect dd-hScrollRect";
		poHiddenDiv.Attributes["thumb"] = "dd_hscrollthumb";
		 
		poHiddenThumb = new GenericControl("div");
		poHiddenDiv.Controls.Add(poHiddenThumb);
		 
		poHiddenThumb.ID = "dd_hscrollthumb";
		poHiddenThumb.ClassName = "hScrollThumb dd-hscrollthumb";
		 
    GenericControl poDDCanvContControl = new GenericControl("div");
		poDDCont.Controls.Add(poDDCanvContControl);
		 
		poDDCanvContControl.ID = contentDiv;
		poDDCanvContControl.ClassName = "dd-canvas-cont dd-canvas-cont-pos";
		// tabIndex 0 lets the canvas container take keyboard focus.
		poDDCanvContControl.Attributes["tabIndex"] = "0";

    // The two canvases and the tool layer go into the same holder in this order, so the data
    // canvas comes first in the markup and the tool control last.
    GenericControl poImg;
    
		// image (data layer)
		poImg = new GenericControl("canvas");
		poDDCanvContControl.Controls.Add(poImg);
		
		poImg.ID = imageId;
    poImg.ClassName = "dd-canvas";
		
		// top-level data layer
		poImg = new GenericControl("canvas");
		poDDCanvContControl.Controls.Add(poImg);
		
		poImg.ID = "dd_img_op";
    poImg.ClassName = "dd-canvas-op";
		
		// tools (top layer)
		DDTool poDDT = new DDTool();
		poDDCanvContControl.Controls.Add(poDDT);
		}

  /// <summary>
  /// Fills the toolbox in two groups split by a separator. Items of every non-empty button except
  /// "__std__" come first, with gallery icons. The "__std__" items come after the separator, with
  /// images from img/dd. With no diagram nothing is added, not even the header.
  /// </summary>
  public void CreateLeftPanelContent(ToolboxPanelControl aLeft)
    {
    if (diagram == null) return;
    
    aLeft.CreateHeader(Tr.Translate("Toolbox items"), "ddc-tb_close");
    GenericControl section = aLeft.CreateItemContainer();
    section.ID = "dd_tbox";

    DiagramBaseEngine engine = (DiagramBaseEngine)diagram.Engine;
    
    AlfaButtonArray availablemenu = null;

    AlfaButtonArray menu = (AlfaButtonArray)engine.GetAvailableButtons();
    if (menu != null)
      {
      for (int i = 0; i < menu.Count; i++)
        {
        AlfaButton alfabutton = menu[i];
        // Buttons without sub-items add nothing. An empty "__std__" button is skipped here too, so
        // availablemenu stays null.
        if (alfabutton.MenuItems.Count == 0) continue;

        // The standard group is kept for the second pass. If more than one non-empty "__std__"
        // button exists, the last one is used.
        if (alfabutton.Name == "__std__")
          {
          availablemenu = alfabutton.MenuItems;
          continue;
          }
          
        for (int j = 0; j < alfabutton.MenuItems.Count; j++)
          {
          AlfaButton mitem = alfabutton.MenuItems[j];
          if (!mitem.Visible) continue;
           
          // Fallback icon when the item has no picture; otherwise the picture name is resolved to
          // a gallery path.
          string image = "img/dd/rect.gif";
          Color bkColor = Color.Empty;
          if (mitem.Picture != "") image = AlfaRunTimeEnv.GetGalleryIconFullPath(mitem.Picture, AlfaIconType.Unknown);

          if (mitem.Tag != null && mitem.Tag is AlfaDiagramObjectImageAction)
            {
            AlfaDiagramObjectImageAction diagraction = (AlfaDiagramObjectImageAction)mitem.Tag;
            bkColor = diagraction.ImageBackColor;
            }
          
          // Add and AddObjects operations are passed as multi-click to CreateItem; user-link
          // actions also get the "multiclick" attribute below.
          bool multiClick = (mitem.Operation == ButtonOperation.Add || mitem.Operation == ButtonOperation.AddObjects);
          
          GenericControl item = aLeft.CreateItem(section, mitem.Caption, image, bkColor, multiClick);
          item.ID = mitem.Id;

          if (mitem.Tag != null && mitem.Tag is AlfaDiagramUserLinkCreateAction)
            item.Attributes["multiclick"] = "";

          // The hint becomes the title attribute only after characters invalid in XML are removed.
          if (!string.IsNullOrEmpty(mitem.Hint))
            item.Attributes["title"] = mitem.Hint.CleanInvalidXmlChars();
          }
        }
      }
    
    // The separator is added even when there are no items on either side of it.
    aLeft.CreateSeparator(section);

    if (availablemenu != null)
      {
      for (int i = 0; i < availablemenu.Count; i++)
        {
        AlfaButton mitem = availablemenu[i];
        // The diagram-icon item is never listed.
        if (mitem.Name == AlfaDiagramIcon.Name) continue;
        
        string image;
        // By default a standard item's picture is a name under img/dd with a .png suffix; a
        // designed shape uses the gallery path instead.
        image = "img/dd/" + mitem.Picture + ".png";
        if (mitem.Tag1 != null && mitem.Tag1 is AlfaButtonDescription && ((AlfaButtonDescription)mitem.Tag1).IsDesignedShape)
          image = AlfaRunTimeEnv.GetGalleryIconFullPath(mitem.Picture, AlfaIconType.Unknown);

        Color bkColor = Color.Empty;
        GenericControl item = aLeft.CreateItem(section, mitem.Caption, image, bkColor);
        item.ID = mitem.Id;
        
        // Lines and polygons are marked multi-click, and so are image actions created in multiple
        // steps.
        if (mitem.Name == AlfaDiagramLine.Name || mitem.Name == AlfaDiagramPolygon.Name)
          item.Attributes["multiclick"] = "";

        if (mitem.Tag != null && mitem.Tag is AlfaDiagramObjectImageAction)
          {
          AlfaDiagramObjectImageAction diagraction = (AlfaDiagramObjectImageAction)mitem.Tag;
          if (diagraction.Steps == AlfaDiagramObjectCreationSteps.Multiple)
            item.Attributes["multiclick"] = "";
          }

        if (!string.IsNullOrEmpty(mitem.Hint))
          item.Attributes["title"] = mitem.Hint.CleanInvalidXmlChars();
        }
      }
    }
  
  /// <summary>
  /// Builds one full-width row: caption and command buttons in the left div, last-update text in
  /// the right div. Then appends the toolbar panel to aTop, below that row.
  /// </summary>
  public void CreateTopPanelContent(GenericControl aTop)
    {
    GenericControl poLink = null;
    
    GenericControl tb = aTop.CreateControl("div");
    tb.AddClass("h-row");
    tb.Style["width"] = "100%";
    
    // show caption and last update text
    GenericControl leftcont2 = tb.CreateControl("div");

    poLink = leftcont2.CreateControl("span");
    poLink.AddClass("dd-cap");
    poLink.InnerText = GetCaption();
    
    CreateTopPanelCommandButtons(leftcont2);
    
    GenericControl rightcont2 = tb.CreateControl("div");
    // last update
    poLink = rightcont2.CreateControl("span");
    poLink.AddClass("lastUpdate");
    // The fixed ID lets the client find and update the last-update span.
    poLink.ID = "dd-lastupdate";
    poLink.InnerText = GetDiagramLastUpdateText(diagram);

    // toolbar panel
    CreateToolbarPanel(aTop);
    }
    
  /// <summary>
  /// Overridable so a subclass can show another caption.
  /// </summary>
  protected virtual string GetCaption() { return poEditor.GetDiagramCaption(); }
  
  /// <summary>
  /// Adds only the Save link, floated right. Its ID "ddc-save" is what client code must bind to;
  /// the javascript:; href keeps the anchor from navigating.
  /// </summary>
  protected virtual void CreateTopPanelCommandButtons(GenericControl aParent)
    {
    GenericControl link ;

    link = aParent.CreateControl("a"); //Save
    link.ID = "ddc-save";
    link.ClassName = "btn btn-blue";
    link.AddClass("fright");
    link.Attributes["tabindex"] = "0";
    link.Attributes["href"] = "javascript:;";
    
    GenericControl sp = link.CreateControl("span");
    sp.InnerText = Tr.Translate("Save");
    }
    
	/// <summary>
	/// Creates the toolbar inside aTop and fills it with the shared static layout. This class's
	/// checker decides which optional entries appear.
	/// </summary>
	public virtual void CreateToolbarPanel(GenericControl aTop)
		{
    ToolbarPanel toolbarpanel = new ToolbarPanel(owner);
    toolbarpanel.ID = "dd_toolbar";
	  aTop.Controls.Add(toolbarpanel);

    DiagramToolbarItemVisibilityChecker isvisible = new DiagramToolbarItemVisibilityChecker(OnCheckItemVisibility);

    FillToolbarPanel(toolbarpanel, diagram, isvisible);
    }
    
    /// <summary>
    /// Passed to FillToolbarPanel as the visibility callback. The default-objects entry depends on
    /// the diagram allowing default objects, the shape-editor entry is hidden, and every other ID,
    /// including ones not listed, gives true.
    /// </summary>
    private bool OnCheckItemVisibility(string anItem)
      {
      switch (anItem)
        {
        case "ddc-act-add_defobjs":   // check if enabled
          return diagram != null && diagram.GenerateDefaultObjectsEnabled;
          
        case "ddc-act-shape_edit":    // editshape (isn't functional yet) 
          return false;

        default:
          return true;
        }
      
      return true;
      }
  
  /// <summary>
  /// Lays out the whole toolbar. The left part holds edit buttons and the style, order, align and
  /// size menus. Then come the semantic-actions menu if allowed, an "Other Actions" menu whose
  /// entries mostly depend on IsVisible, and a right part with help and the toolbox toggle. Every
  /// item's ID begins with "ddc-". With a checker that returns true for everything, every entry is
  /// created.
  /// </summary>
  public static void FillToolbarPanel(ToolbarPanel aTB, AlfaDiagram aDiagram, DiagramToolbarItemVisibilityChecker IsVisible)
    {
		GenericControl tb = null;

    // undo/redo/delete
    GenericControl section = aTB.CreateLeftPart();
    aTB.CreateToolbarTopSimpleButton(section, "ddc-undo", "iconlib_undo_16", Tr.Translate("Undo"));
    aTB.CreateToolbarTopSimpleButton(section, "ddc-redo", "iconlib_redo_16", Tr.Translate("Redo"));
    
    aTB.CreateVertSeparator(section);
    
    aTB.CreateToolbarTopSimpleButton(section, "ddc-delete", "iconlib_delete_16", Tr.Translate("Delete"));
    aTB.CreateToolbarTopSimpleButton(section, "ddc-cut", "iconlib_cut_16", Tr.Translate("Cut"));
    aTB.CreateToolbarTopSimpleButton(section, "ddc-copy", "iconlib_copy_16", Tr.Translate("Copy"));
    aTB.CreateToolbarTopSimpleButton(section, "ddc-paste", "iconlib_paste_16", Tr.Translate("Paste"));
    
    aTB.CreateVertSeparator(section);
    
    // fill/line color
    CreateFillColorMenu(aTB, section);
    CreateOutlineColorMenu(aTB, section);
    
    // thick/style
    CreateLineStyleMenu(aTB, section);
    
    // apereance
    CreateAppearanceMenu(aTB, section);
    
    aTB.CreateVertSeparator(section);
    
    CreateReorderMenu(aTB, section);
    CreateAlignMenu(aTB, section);
    CreateMatchSizeOfItemsMenu(aTB, section);
    
    // When "ddc-actmenu" is hidden, none of its entries are created, whatever the checker says
    // about them.
    if (IsVisible("ddc-actmenu"))
      {
      aTB.CreateVertSeparator(section);
      
      tb = aTB.CreateDropdownMenuButton(section, "ddc-actmenu", "iconlib_action_16", Tr.Translate("Semantic Actions"));

      if (IsVisible("ddc-act-rescan"))
        {
        aTB.CreateToolbarButton(tb, "ddc-act-rescan", "", Tr.Translate("Refresh Diagram"));
        aTB.CreateDropdownHorSeparator(tb);
        }

      if (IsVisible("ddc-act-gennet"))
        aTB.CreateToolbarButton(tb, "ddc-act-gennet", "", Tr.Translate("Generate Network") + "...");

      if (IsVisible("ddc-act-edit"))
        aTB.CreateToolbarButton(tb, "ddc-act-edit", "", Tr.Translate("Open Editor") + "...");
          
      if (IsVisible("ddc-act-details"))
        aTB.CreateToolbarButton(tb, "ddc-act-details", "", Tr.Translate("Open Object Profile"));

      if (IsVisible("ddc-act-subst"))
        aTB.CreateToolbarButton(tb, "ddc-act-subst", "", Tr.Translate("Substitute Object") + "...");

      // The default-objects entry is nested inside the group check, so it needs both
      // "ddc-act-group" and its own ID to be visible. The other subordinate and associated-diagram
      // entries need only the group check.
      if (IsVisible("ddc-act-group"))
        {
        if (IsVisible("ddc-act-add_defobjs"))
          aTB.CreateToolbarButton(tb, "ddc-act-add_defobjs", "", Tr.Translate("Add Default Objects") + "...");
        aTB.CreateDropdownHorSeparator(tb);

        aTB.CreateToolbarButton(tb, "ddc-act-add_sub", "", Tr.Translate("Add Subordinates for Object") + "...");
        aTB.CreateToolbarButton(tb, "ddc-act-group", "", Tr.Translate("Update Subordinates for Object") + "...");
        aTB.CreateToolbarButton(tb, "ddc-act-all_groups", "", Tr.Translate("Update Subordinates for All Objects") + "...");
        aTB.CreateToolbarButton(tb, "ddc-act-all_groups_rec", "", Tr.Translate("Update Subordinates for All Objects Recursively") + "...");
        aTB.CreateDropdownHorSeparator(tb);
        
        aTB.CreateToolbarButton(tb, "ddc-act-assoc_def", "", Tr.Translate("Define Associated Diagram") + "...");
        aTB.CreateToolbarButton(tb, "ddc-act-assoc_rem", "", Tr.Translate("Remove Associated Diagram"));
        }
     }
 
    // other buttons
    tb = aTB.CreateDropdownMenuButton(section, "ddc-vactmenu", "iconlib_visact_16", Tr.Translate("Other Actions"));
    
    // text attribute
    aTB.CreateToolbarButton(tb, "ddc-act-font", "", Tr.Translate("Edit Text Attributes") + "...");
    
    // edit shape (isn't functional yet)
    if (IsVisible("ddc-act-shape_edit"))
      aTB.CreateToolbarButton(tb, "ddc-act-shape_edit", "", Tr.Translate("Open Editor") + "...");
      
    // attach text box
    if (IsVisible("ddc-act-attachtb"))
      aTB.CreateToolbarButton(tb, "ddc-act-attachtb", "", Tr.Translate("Attach Text Box") + "...");

    // attach decoration box
    if (IsVisible("ddc-act-attachdb"))
      aTB.CreateToolbarButton(tb, "ddc-act-attachdb", "", Tr.Translate("Attach Decoration Box"));

    // rotate text box
    if (IsVisible("ddc-act-rotatebox"))
      aTB.CreateToolbarButton(tb, "ddc-act-rotatebox", "", Tr.Translate("Rotate Box"));

    // hide
    if (IsVisible("ddc-act-hide"))
      {
      aTB.CreateDropdownHorSeparator(tb);
      
      aTB.CreateToolbarButton(tb, "ddc-act-hide", "", Tr.Translate("Hide Selected Objects"));
      aTB.CreateToolbarButton(tb, "ddc-act-show", "", Tr.Translate("Show All Hidden Objects"));
      }
    
    // hide attached links
    if (IsVisible("ddc-act-hide_a_links"))
      {
      aTB.CreateDropdownHorSeparator(tb);
      
      aTB.CreateToolbarButton(tb, "ddc-act-hide_a_links", "", Tr.Translate("Hide Objects' Connections"));
      aTB.CreateToolbarButton(tb, "ddc-act-show_a_links", "", Tr.Translate("Show Objects' Hidden Connections"));
      }

    // similar links collapse/expand
    if (IsVisible("ddc-act-col_s_links"))
      {
      aTB.CreateDropdownHorSeparator(tb);
      
      aTB.CreateToolbarButton(tb, "ddc-act-col_s_links", "", Tr.Translate("Collapse Similar Connections"));
      aTB.CreateToolbarButton(tb, "ddc-act-exp_s_links", "", Tr.Translate("Expand Similar Connections"));
      }
    
    // reset primary shape
    if (IsVisible("ddc-act-reset_shape"))
      {
      aTB.CreateDropdownHorSeparator(tb);
      
      aTB.CreateToolbarButton(tb, "ddc-act-reset_shape", "", Tr.Translate("Reset Original Shapes"));
      aTB.CreateToolbarButton(tb, "ddc-act-change_shape", "", Tr.Translate("Change Diagram Item Template") + "...");
      }

    // reorder
    if (IsVisible("ddc-act-reorder"))
      aTB.CreateToolbarButton(tb, "ddc-act-reorder", "", Tr.Translate("Standard Reorder"));

    // view settings
    if (IsVisible("ddc-act-viewset"))
      {
      aTB.CreateDropdownHorSeparator(tb);
      
      // show view settings
      aTB.CreateToolbarButton(tb, "ddc-act-viewset", "", Tr.Translate("View Settings") + "...");
      }

    // diagram settings
    if (IsVisible("ddc-act-diagramset"))
      {
      // The view-settings block already adds a separator, so one is added here only when that
      // block was skipped, avoiding two dividers in a row.
      if (!IsVisible("ddc-act-viewset"))
        aTB.CreateDropdownHorSeparator(tb);
        
      // diagram settings
      aTB.CreateToolbarButton(tb, "ddc-act-diagramset", "", Tr.Translate("Diagram Settings") + "...");
      // page split settings
      aTB.CreateToolbarButton(tb, "ddc-act-pagesplitset", "", Tr.Translate("Page Split Settings") + "...");
      }

    // diagram lock
    aTB.CreateToolbarButton(tb, "ddc-act-lock", "iconlib_unchecked_16", Tr.Translate("Lock Toolbox Item"));
    
    // right part of the toolbar
    section = aTB.CreateRightPart();

    // show help button ?
    if (IsVisible("ddc-helpmenu"))
      CreateHelpEntries(section, aTB, aDiagram);
      
    // toolbox toggle
    GenericControl link = aTB.CreateToolbarTopSimpleButton(section, "ddc-tb_toggle", "iconlib_modelelements_symbols_16", Tr.Translate("Toolbox"));
    // The "always-enabled" class is the same one given to the color entries.
    link.AddClass("always-enabled");
    }
    
  
  /// <summary>
  /// CreateDropdownColorMenu returns the color table, so this new row goes below the swatch rows
  /// and holds two always-enabled entries: custom color and no fill. The swatch IDs start with
  /// "ddc-bgc_".
  /// </summary>
  protected static void CreateFillColorMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownColorMenu(aParentControl, "ddc-bgcmenu", "iconlib_fill_16", "ddc-bgc_", Tr.Translate("Fill Color"));

    GenericControl tr = poMenu.CreateControl("tr");
    GenericControl td = tr.CreateControl("td");
    GenericControl list = td.CreateControl("ul");
    list.AddClass("color-list-menu-items");


    GenericControl poLink = aTB.CreateToolbarButton(list, "ddc-bgc-own_fill", "", Tr.Translate("More Fill Colors") + "...");
    poLink.AddClass("always-enabled");

    poLink = aTB.CreateToolbarButton(list, "ddc-bgc-no_fill", "iconlib_no_fill_16", Tr.Translate("No Fill"));
    poLink.AddClass("always-enabled");
    }
  
  /// <summary>
  /// Same layout as the fill menu, with "ddc-fgc_" as the swatch ID prefix and outline entries
  /// below.
  /// </summary>
  protected static void CreateOutlineColorMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownColorMenu(aParentControl, "ddc-fgcmenu", "iconlib_pen_16", "ddc-fgc_", Tr.Translate("Outline Color"));

    GenericControl tr = poMenu.CreateControl("tr");
    GenericControl td = tr.CreateControl("td");
    GenericControl list = td.CreateControl("ul");
    list.AddClass("color-list-menu-items");


    GenericControl poLink = aTB.CreateToolbarButton(list, "ddc-fgc-own_line", "", Tr.Translate("More Outline Color") + "...");
    poLink.AddClass("always-enabled");

    poLink = aTB.CreateToolbarButton(list, "ddc-fgc-no_line", "iconlib_no_fill_16", Tr.Translate("No Outline"));
    poLink.AddClass("always-enabled");
    }
  
  /// <summary>
  /// The suffix of each button ID holds the setting: weights 1 to 8 pt and the dash patterns S, DS,
  /// D, DSD, DSDD.
  /// </summary>
  protected static void CreateLineStyleMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownMenuButton(aParentControl, "ddc-linemenu", "iconlib_line_16", Tr.Translate("Line weight"));
    aTB.CreateToolbarButton(poMenu, "ddc-line_1", "", "1 pt");
    aTB.CreateToolbarButton(poMenu, "ddc-line_2", "", "2 pt");
    aTB.CreateToolbarButton(poMenu, "ddc-line_4", "", "4 pt");
    aTB.CreateToolbarButton(poMenu, "ddc-line_6", "", "6 pt");
    aTB.CreateToolbarButton(poMenu, "ddc-line_8", "", "8 pt");

    aTB.CreateDropdownHorSeparator(poMenu);

    aTB.CreateToolbarButton(poMenu, "ddc-line_S", "", Tr.Translate("Solid Line"));
    aTB.CreateToolbarButton(poMenu, "ddc-line_DS", "", Tr.Translate("Dashed Line"));
    aTB.CreateToolbarButton(poMenu, "ddc-line_D", "", Tr.Translate("Dotted Line"));
    aTB.CreateToolbarButton(poMenu, "ddc-line_DSD", "", Tr.Translate("Dash-Dotted Line"));
    aTB.CreateToolbarButton(poMenu, "ddc-line_DSDD", "", Tr.Translate("Dash-Dot-Dotted Line"));
    }
    
  /// <summary>
  /// Both entries start with the unchecked icon, which suggests toggle entries.
  /// </summary>
  protected static void CreateAppearanceMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownMenuButton(aParentControl, "ddc-repmenu", "iconlib_representation_option_16", Tr.Translate("Appearance"));
    
    aTB.CreateToolbarButton(poMenu, "ddc-rep-shadow", "iconlib_unchecked_16", Tr.Translate("Shadow"));
    aTB.CreateToolbarButton(poMenu, "ddc-rep-rborder", "iconlib_unchecked_16", Tr.Translate("Rounded Border"));
    }

  protected static void CreateReorderMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownMenuButton(aParentControl, "ddc-bsmenu", "iconlib_bring_to_front_16", Tr.Translate("Reorder"));
    aTB.CreateToolbarButton(poMenu, "ddc-br_to_f", "iconlib_bring_to_front_16", Tr.Translate("Bring to Front"));
    aTB.CreateToolbarButton(poMenu, "ddc-s_to_b", "iconlib_send_to_back_16", Tr.Translate("Send to Back"));
    }
  
  protected static void CreateAlignMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownMenuButton(aParentControl, "ddc-almenu", "iconlib_align_left_16", Tr.Translate("Align"));
    aTB.CreateToolbarButton(poMenu, "ddc-al_left", "iconlib_align_left_16", Tr.Translate("Align Left"));
    aTB.CreateToolbarButton(poMenu, "ddc-al_center", "iconlib_align_center_16", Tr.Translate("Centered"));
    aTB.CreateToolbarButton(poMenu, "ddc-al_right", "iconlib_align_right_16", Tr.Translate("Align Right"));
    
    aTB.CreateToolbarButton(poMenu, "ddc-al_top", "iconlib_align_top_16", Tr.Translate("Align Top"));
    aTB.CreateToolbarButton(poMenu, "ddc-al_middle", "iconlib_align_middle_16", Tr.Translate("Align Middle"));
    aTB.CreateToolbarButton(poMenu, "ddc-al_bottom", "iconlib_align_bottom_16", Tr.Translate("Align Bottom"));
    
    aTB.CreateToolbarButton(poMenu, "ddc-al_disthor", "iconlib_dist_hor_16", Tr.Translate("Distribute Horizontally"));
    aTB.CreateToolbarButton(poMenu, "ddc-al_distver", "iconlib_dist_ver_16", Tr.Translate("Distribute Vertically"));
    }
  
  protected static void CreateMatchSizeOfItemsMenu(ToolbarPanel aTB, GenericControl aParentControl)
    {
    GenericControl poMenu = aTB.CreateDropdownMenuButton(aParentControl, "ddc-szmenu", "iconlib_sz_wmin_16", Tr.Translate("Match Size of Items"));
    aTB.CreateToolbarButton(poMenu, "ddc-sz_wmax", "iconlib_sz_wmax_16", Tr.Translate("Same Width (Maximum)"));
    aTB.CreateToolbarButton(poMenu, "ddc-sz_wmin", "iconlib_sz_wmin_16", Tr.Translate("Same Width (Minimum)"));
    aTB.CreateToolbarButton(poMenu, "ddc-sz_hmax", "iconlib_sz_hmax_16", Tr.Translate("Same Height (Maximum)"));
    aTB.CreateToolbarButton(poMenu, "ddc-sz_hmin", "iconlib_sz_hmin_16", Tr.Translate("Same Height (Minimum)"));
    }
    
    
  /// <summary>
  /// Builds a right-aligned help dropdown with up to two entries. Solution help is added when the
  /// model source gives a help file; definition help is added when the diagram definition has a
  /// non-blank help file or index. If neither applies, the menu stays empty. The link is stored on
  /// the button's parent li as the "helplink" attribute.
  /// </summary>
  private static void CreateHelpEntries(GenericControl aList, ToolbarPanel aTB, AlfaDiagram aDiagram)
    {
    // The "as" cast gives null when ModelSource is some other type, and that null is passed to
    // GetHelpFile.
    AlfaModelSource ms = aDiagram.ModelSource as AlfaModelSource;
    
    GenericControl poMenu = null, poLink = null;
    // help menu
    poMenu = aTB.CreateDropdownMenuButton(aList, "ddc-helpmenu", "iconlib_help_16", Tr.Translate("Help"), false);
    string link = "";
    
    // define (if present) original SolutionHelp link
    string solLink = AlfaHelpManager.GetHelpFile(ms, "SolutionHelp", "");
    
    if (!string.IsNullOrEmpty(solLink))
      {
      // Solution help is stored as "caption|path", so the attribute holds the display text before
      // the bar; definition help below stores the path alone.
      link = Tr.Translate("Solution Help") + "|" + solLink;
      poLink = aTB.CreateToolbarButton(poMenu, "ddc-help-sol", "", Tr.Translate("Solution Help"));
      
      ((GenericControl)poLink.Parent).Attributes["helplink"] = link;
      }

    // diagram definition help
    if (aDiagram.DiagramDef != null)
      {
      AlfaDiagramDescription ds = aDiagram.DiagramDef;
      
      string file = ds.HelpFile;
      string index = ds.HelpIndex;
      
      // Trim is called on both values, so HelpFile and HelpIndex must not be null.
      if (file.Trim() != "" || index.Trim() != "")
        {
        link = AlfaHelpManager.GetHelpFile(ms, file, index);
        
        string cap = Tr.Translate("Help on ") + Tr.Translate(ds.Caption);
        poLink = aTB.CreateToolbarButton(poMenu, "ddc-help-def", "", cap);
        
        ((GenericControl)poLink.Parent).Attributes["helplink"] = link;
        }
      }
      
		return;
    }  
    
    
      
    
  /// <summary>
  /// Gives an empty string when the diagram or its tech info is missing. Otherwise the author and
  /// date are put into the translated template, with the date in the current culture's short
  /// format.
  /// </summary>
  public static string GetDiagramLastUpdateText(AlfaDiagram aDiagram)
    {
    if (aDiagram != null && aDiagram.TechInfo != null)
      return string.Format(Tr.Translate("Last update by {0}, on {1}"), aDiagram.TechInfo.TechAuthor, aDiagram.TechInfo.TechLastUpdate.ToShortDateString());
     else
      return "";
    }
    
  
  // specific Toolbar control
  //   with static creation methods
  public class ToolbarPanel : GenericControl
    {
    /// <summary>
    /// Builds div &gt; table &gt; tr. GetToolbarRow depends on the table being the first child and
    /// the row being the table's first child, so nothing must be inserted before them.
    /// </summary>
    public ToolbarPanel(IContentProvider anOwner) : base(anOwner, "div")
      {
      this.Style["width"] = "100%";
      this.Style["height"] = "40px";
      this.Style["top"] = "0px"; /// position

      GenericControl tb = this.CreateControl("table");
      tb.Style["width"] = "100%";

      tb.Attributes["cellspacing"] = "0";
      tb.Attributes["cellpadding"] = "0";

      tb.AddClass("tb-table");

      tb.CreateControl("tr");
      }
      
    /// <summary>
    /// Each call adds another cell to the single row. Call it before CreateRightPart so the cells
    /// appear left to right. Returns null if the row is missing.
    /// </summary>
    public GenericControl CreateLeftPart()
      {
      GenericControl tbrow = GetToolbarRow();

      if (tbrow == null)
        return null;

      GenericControl td = tbrow.CreateControl("td");
      td.Attributes["align"] = "left";
      td.Style["vertical-align"] = "top";

      GenericControl list = td.CreateControl("ul");
      list.AddClass("toolbar");

      return list;
      }

    /// <summary>
    /// Walks only first children: the panel's first control is the table, and the table's first
    /// control is the row.
    /// </summary>
    private GenericControl GetToolbarRow()
      {
      if (this.Controls.Count == 0) return null;

      GenericControl tb = (GenericControl)this.Controls[0];
      if (tb.Controls.Count == 0) return null;

      GenericControl tbrow = (GenericControl)tb.Controls[0];
      return tbrow;
      }
      
    /// <summary>
    /// Same as CreateLeftPart, but the list also gets the "fright" class.
    /// </summary>
    public GenericControl CreateRightPart()
      {
      GenericControl tbrow = GetToolbarRow();

      if (tbrow == null)
        return null;

      GenericControl td = tbrow.CreateControl("td");
      td.Attributes["align"] = "left";
      td.Style["vertical-align"] = "top";

      GenericControl list = td.CreateControl("ul");
      list.AddClass("toolbar fright");

      return list;
      }
      
    /// <summary>
    /// Left-aligned by default; the help menu uses the other overload to align right.
    /// </summary>
    public GenericControl CreateDropdownMenuButton(GenericControl aList, string anId, string anImageClass, string aTooltip)
      {
      return CreateDropdownMenuButton(aList, anId, anImageClass, aTooltip, true);
      }
        
    /// <summary>
    /// Builds li &gt; div.btn-group &gt; a.dropdown-toggle with icon and caret spans, plus a
    /// sibling ul.dropdown-menu. Returns the ul, so callers add entries into the menu and not into
    /// the toolbar list.
    /// </summary>
    public GenericControl CreateDropdownMenuButton(GenericControl aList, string anId, string anImageClass, string aTooltip, bool bLeftAligned)
      {
      GenericControl poItem = aList.CreateControl("li");
		  poItem.ID = anId;
		  poItem.AddClass("list-item");
		  poItem.AddClass("top-level");
      // An empty tooltip adds no title attribute at all.
      if (aTooltip != "") poItem.Attributes["title"] = aTooltip;
      
      GenericControl link = poItem.CreateControl("div");
      link.AddClass("btn-group");

      GenericControl btn = link.CreateControl("a");
		  
      btn.Attributes["href"] = "javascript:;";
      btn.Attributes["tabindex"] = "0";
      
      btn.AddClass("dropdown-toggle");
      
      GenericControl span = btn.CreateControl("span");
	    span.AddClass(anImageClass);
	    span = btn.CreateControl("span");
	    span.AddClass("caret");
		  
		  GenericControl poMenu = link.CreateControl("ul");
      poMenu.AddClass("dropdown-menu");
      
      if (bLeftAligned)
        poMenu.AddClass("left-aligned");
      else
        poMenu.AddClass("right-aligned");
      
		  return poMenu;
      }
      
    /// <summary>
    /// Same structure as CreateDropdownMenuButton, but the icon span also gets "color-drop-btn" and
    /// the menu is always left-aligned.
    /// </summary>
    public GenericControl CreateDropdownColorMenuButton(GenericControl aList, string anId, string anImageClass, string aTooltip)
      {
      GenericControl poItem = aList.CreateControl("li");
		  poItem.ID = anId;
		  poItem.AddClass("list-item");
		  poItem.AddClass("top-level");
      if (aTooltip != "") poItem.Attributes["title"] = aTooltip;
      
      GenericControl link = poItem.CreateControl("div");
      link.AddClass("btn-group");

      GenericControl btn = link.CreateControl("a");
		  
      btn.Attributes["href"] = "javascript:;";
      btn.Attributes["tabindex"] = "0";
      
      btn.AddClass("dropdown-toggle");
      
      GenericControl span = btn.CreateControl("span");
	    span.AddClass(anImageClass);
      span.AddClass("color-drop-btn"); 
	    span = btn.CreateControl("span");
	    span.AddClass("caret");
		  
		  GenericControl poMenu = link.CreateControl("ul");
      poMenu.AddClass("dropdown-menu");
      poMenu.AddClass("left-aligned");
      
		  return poMenu;
      }
      
    /// <summary>
    /// Puts a table of swatch rows inside the dropdown ul and returns the table, not the ul. Each
    /// swatch ID is the prefix plus two digits: row 0 for the ten grays, 1 to 7 for the base rows,
    /// 8 for the "used" row. Since i and j+1 stay below 10, the suffix is always two characters,
    /// for example "ddc-bgc_34" for base row j=2, i=4.
    /// </summary>
    public GenericControl CreateDropdownColorMenu(GenericControl aList, string anId, string anImageClass, string aColorPrefix, string aTooltip)
      {
      GenericControl poMenu = CreateDropdownColorMenuButton(aList, anId, anImageClass, aTooltip);
      
		  GenericControl table = poMenu.CreateControl("table");
		  table.Attributes["cellspacing"] = "0";
		  table.Attributes["cellpadding"] = "0";
		  table.Style["border-collapse"] = "collapse";
      
      table.AddClass("color-menu");
		  
		  GenericControl tr = null, td = null, list = null;
		  
		  // gray list
		  ColorCollection poColColl = new ColorCollection();
		  
		  tr = table.CreateControl("tr");
		  td = tr.CreateControl("td");
		  list = td.CreateControl("ul");
		  list.AddClass("color-list");
      
      string[] grays = {"#262626", "#2F2F2F", "#3A3A3A", "#484848", "#595959", "#6E6E6E", "#888888", "#A8A8A8", "#CFCFCF", "#FFFFFF"};
		  // The loop limit of 10 matches the ten entries of grays. Text color and background are
		  // the same value.
		  for (int i = 0; i < 10; i++)
		    {
		    string col = grays[i];
		    string bk = grays[i];
		    GenericControl btn = CreateColorButton(list, aColorPrefix + "0" + i.ToString(), bk, col);
        // Only the last gray (index 9) gets "color-white" on its li.
        if (i == 9) ((GenericControl)btn.Parent).AddClass("color-white");
		    }
		  
		  // base colors
		  tr = table.CreateControl("tr");
		  td = tr.CreateControl("td");
		  list = td.CreateControl("ul");
		  list.AddClass("color-list");
      
      string[] basecolors = {
        "#D52929", "#FF4444", "#FF9E00", "#F5C800", "#82C712", "#72AB16", "#0E78BE", "#00A2CE", "#B71B76", "#8F2EBF",
        "#FF3737", "#FF5C5C", "#FFD700", "#FFFF00", "#B1FF18", "#9BE81D", "#13A3FF", "#00DCFF", "#F924A0", "#C23EFF",
        "#BB2828", "#BB4343", "#BB9D00", "#BBBB00", "#81BB11", "#71AA15", "#0D77BB", "#00A1BB", "#B61A75", "#8E2DBB",
        "#891D1D", "#893131", "#897300", "#898900", "#5E890C", "#527C0F", "#095789", "#007689", "#851355", "#682189",
        "#641515", "#642323", "#645400", "#646400", "#456408", "#3C5B0B", "#063F64", "#005664", "#610D3E", "#4C1864",
        "#490F0F", "#491919", "#493D00", "#494900", "#324905", "#2C4208", "#042E49", "#003F49", "#47092D", "#371149",
        "#350B0B", "#351212", "#352C00", "#353500", "#243503", "#203005", "#022135", "#002E35", "#340621", "#280C35"
      };
      // Reads basecolors row by row: index j*10+i gives 70 entries in 7 rows of 10. The swatch for
      // j=2, i=4 reads index 24 and gets ID suffix "34".
      for (int j = 0; j < 7; j++)
		    for (int i = 0; i < 10; i++)
		      {
		      string col = basecolors[j*10 + i];
		      CreateColorButton(list, aColorPrefix + (j+1).ToString() + i.ToString(), col, col);
		      }
		  
		  // used
		  tr = table.CreateControl("tr");
		  td = tr.CreateControl("td");
		  list = td.CreateControl("ul");
		  list.AddClass("color-list");
		  list.AddClass("color-list-used");
      
		  // The used-color slots start with a white background and this fixed gray as text color.
		  string usedCol = System.Drawing.ColorTranslator.ToHtml(Color.FromArgb(204, 204, 204));
		  for (int i = 0; i < 10; i++)
		    {
		    CreateColorButton(list, aColorPrefix + "8" + i.ToString(), "#FFFFFF", usedCol);
		    }
      
      return table;
      }
            
    public void CreateVertSeparator(GenericControl aList)
      {
      GenericControl poItem = aList.CreateControl("li");
		  poItem.AddClass("sep-vert");
      }
    
    public void CreateDropdownHorSeparator(GenericControl aList)
      {
      GenericControl poItem = aList.CreateControl("li");
		  poItem.AddClass("divider");
      }
      
    /// <summary>
    /// Uses an empty caption and sets tabindex 0, which replaces the -1 set by CreateToolbarButton,
    /// so top-level buttons are in the tab order and dropdown entries are not. The "top-level"
    /// class goes on the parent li.
    /// </summary>
    public GenericControl CreateToolbarTopSimpleButton(GenericControl aList, string anId, string anImageClass, string aTooltip)
      {
      GenericControl link = CreateToolbarButton(aList, anId, anImageClass, "", aTooltip);
      link.Attributes["tabindex"] = "0";
      
      ((GenericControl)link.Parent).AddClass("top-level");
      
      return link;
      }
      
    /// <summary>
    /// With no tooltip, the li gets no title attribute.
    /// </summary>
    public GenericControl CreateToolbarButton(GenericControl aList, string anId, string anImageClass, string aCaption)
      {
      return CreateToolbarButton(aList, anId, anImageClass, aCaption, "");
      }

    /// <summary>
    /// Builds li#anId &gt; a &gt; span.icon, plus a caption span only when a caption is given.
    /// Returns the anchor, so callers reach the li through Parent. With an empty image class the
    /// span's class is just "icon ".
    /// </summary>
    public GenericControl CreateToolbarButton(GenericControl aList, string anId, string anImageClass, string aCaption, string aTooltip)
      {
      GenericControl poItem = aList.CreateControl("li");
		  poItem.ID = anId;
		  poItem.AddClass("list-item");

      if (aTooltip != "") poItem.Attributes["title"] = aTooltip;
		  
		  GenericControl link = poItem.CreateControl("a");
		  
      link.Attributes["href"] = "javascript:;";
      link.Attributes["tabindex"] = "-1";
		  
		  GenericControl span = link.CreateControl("span");
	    span.AddClass("icon " + anImageClass);
      
      if (aCaption != "")
        {
        span = link.CreateControl("span");
        span.InnerText = aCaption;
        }
        
		  return link;
      }
      
    /// <summary>
    /// Each swatch li floats left so the swatches wrap into rows. The anchor's inline
    /// background-color and color show the swatch, and "always-enabled" is set on every swatch.
    /// </summary>
    public GenericControl CreateColorButton(GenericControl aList, string anId, string aBackColor, string aColor)
      {
      GenericControl poItem = aList.CreateControl("li");
		  poItem.ID = anId;
		  
		  poItem.Style["float"] = "left";
		  
		  GenericControl link = poItem.CreateControl("a");
      link.AddClass("always-enabled");
		  
      link.Attributes["href"] = "javascript:;";
      
		  link.Style["background-color"] = aBackColor;
		  link.Style["color"] = aColor;
		  
		  link.Attributes["tabindex"] = "-1"; // focus is never received
		  
		  return link;
      }
      
    }
  
  }

}
