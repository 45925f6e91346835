/*
 * Builds the page for a workflow diagram designer and, when asked, the script that starts it on
 * the client. The diagram is serialized to JSON inside a script element. Around it sit a toolbar,
 * a toolbox of shapes, and a canvas area with custom scrollbars, followed by several property
 * forms. The element ids fixed in the constructor are written both into the markup and into the
 * generated script configuration, which is how the two find each other. PasteAvailable and
 * CheckUnsaved only take effect if they are set before the script is generated.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Xml;
using System.Text;
using Newtonsoft.Json;

using PrideRen ;
using ZendeLin;
using QuanoLix;
using AlfaCore;
using TelbeVo.AjaxReflection;
using PrideRen.Html;

namespace TelbeVo
{
public class WFDiagramDesignerControl: POControl
  {
    protected AlfaWFDiagramDesigner designer = null;
    private AlfaDiagram diagram = null;
    private string imageId = "";
    private string diagramVar = "";
    private string contentDiv = "";
    /// <summary>
    /// zoomMin, zoomMax and zoomFactor are written into the scroll-info object as minZoom, maxZoom
    /// and zoom.
    /// </summary>
    protected double zoomMin = 0.1;
    protected double zoomMax = 10;
    protected double zoomFactor = 1;
    protected bool bPasteAvailable = false;
    protected bool bCheckUnsaved = true;
    #region Constructors
    public WFDiagramDesignerControl(IContentProvider anOwner, AlfaWFDiagramDesigner anObj): base(anOwner, anObj)
    {
      designer = anObj;
      Style["overflow"] = "auto";
      ID = designer.Id;
      varName = DShapeDesignerControl.GetJsVarName(designer.Id);
      ClassName = "po jsobj dd-main";
      diagram = designer.Diagram;

      // ID is overwritten with a fixed value, replacing the designer id set above. This is the id
      // that GetScripts passes as mainDiv.
      ID = "dd_main";
      imageId = "dd_img";
      contentDiv = "dd_canv_cont";
      // diagramVar matches the id of the JSON script element created in CreateContent, so the
      // client can find the diagram data.
      diagramVar = "dd_diagram";
      // These ids are reused as element ids in CreateContent and as the horzScroll, vertScroll,
      // zoomOut and zoomIn values in the scroll-info script.
      horzScroll = "dd_hscroll";
      vertScroll = "dd_vscroll";
      zoomOut = "dd_zoomout";
      zoomIn = "dd_zoomin";
      zoomFactor = 1;
    }
    #endregion

    public static string GetJsVarName(string aPOId)
    {
      // For example, "d1" gives "d1_app".
      return aPOId+"_app";
    }

    public bool PasteAvailable {get{return bPasteAvailable;} set {bPasteAvailable = value;}}
    public bool CheckUnsaved {get{return bCheckUnsaved;} set {bCheckUnsaved = value;}}

    protected void AddEmbededScripts()
    {
      // The current culture is cloned so that the finally block restores it even if GetScripts or
      // AddContentObject throws.
      curCulture = (CultureInfo) Thread.CurrentThread.CurrentCulture.Clone();
      try
      {
        Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
        string s = this.GetScripts();
        owner.AddContentObject("",null, s);
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = curCulture;
      }
    }
    public string GetScripts()
    {
      StringBuilder sb = new StringBuilder();
      string sScript = "";
      bool bHorzScroll = false;
      bool bIsModalDlg = false;
      string sH = "null";
      string sV = "null";
      // The scrollbar ids are quoted as JavaScript strings; with bHorzScroll set to false just
      // above, this branch runs.
      if (!bHorzScroll)
      {
        sH = "'" + horzScroll + "'";
        sV = "'" + vertScroll + "'";
      }
      string scrId = varName + "_scrollinfo";
      string objId = varName + "_objinfo";
      bool bPaste = false;
      string sId = designer.Id;
      // Declares an empty object named after the designer id, so that id must be usable as a
      // JavaScript identifier.
      sScript = string.Format("var {0} = {{}};", sId);
      sb.AppendLine(sScript);
      // Doubled braces produce literal braces in string.Format. XmlConvert writes numbers
      // independently of culture, so zoomMin 0.1 becomes "0.1" and never "0,1".
      sScript = string.Format("var {0} = {{ horzScroll:{1}, vertScroll:{2}, zoomOut:'{3}', zoomIn:'{4}', zoom:{5}, scrollActive:{6}, xScroll:{7}, yScroll:{8}, minZoom:{9}, maxZoom:{10} }};", scrId, sH, sV, zoomOut, zoomIn, XmlConvert.ToString(zoomFactor), "true", "0", "0", XmlConvert.ToString(zoomMin), XmlConvert.ToString(zoomMax));
      sb.AppendLine(sScript);
      // The translated message has its single quotes backslash-escaped because it sits inside a
      // single-quoted JavaScript literal. XmlConvert writes the flags as lowercase true or false,
      // which are valid JavaScript.
      sScript = string.Format("var {0} = {{ objName:'{1}', mainDiv:'{2}', contentDiv:'{3}', keyDiv:'{4}', diagram:'{5}', pObjectId:'{6}', showMode:{7}, closeMsg:'{8}', pasteAvailable: {9}, checkUnsaved: {10}, genNetAvailable: {11} }};", objId, varName, ID, contentDiv, contentDiv, diagramVar, sId, XmlConvert.ToString(bIsModalDlg), Tr.Translate("The diagram has not been saved").Replace("'","\\'") , XmlConvert.ToString(bPasteAvailable), XmlConvert.ToString(bCheckUnsaved), XmlConvert.ToString(bPaste));
      sb.AppendLine(sScript);
      // The designer is constructed from the two objects declared just above, so those lines must
      // be appended first.
      sScript = string.Format(" var {0} = new WFDiagramDesigner({1}, {2});", varName, objId, scrId);
      sb.AppendLine(sScript);

      string prov = AjaxReflectionMap.GetProviderCode(ContentProvidersEnum.WFDiagramDesignerContentProvider);
      // The event manager receives the designer variable together with the provider code used for
      // callbacks to the WFDiagramDesignerContentProvider.
      sb.AppendLine(string.Format("window.eventManager = new DDEventManager({0}, '{1}');", varName, prov));
      return sb.ToString();
    }
    public override void CreateContent(bool bInsertScript)
    {
      GenericControl image_data = new GenericControl("script");
      this.Controls.Add(image_data);
      image_data.Attributes["language"] = "application/json";
      // This id equals diagramVar, which the objinfo script passes to the client as "diagram".
      image_data.ID = "dd_diagram";

      DiagramJSONConverter conv = designer.JSConverter as DiagramJSONConverter;
      DiagramJS diag = conv.CreateDiagramJS(designer.Diagram);
      string s = WebUtils.SerializeJSObject(diag, DiagramJSONConverter.GetDiagramKnownTypes());
      AlfaStrArray imgNames = conv.DownloadIDocImages();
      image_data.InnerHtml = s;

      // The toolbar goes into this control directly; the container below starts 40px from the top,
      // leaving room for it.
      CreateToolbarPanel(this);

      GenericControl cont = CreateControl("div");
      cont.ClassName = "po_container";
      cont.Style["position"] = "absolute";
      cont.Style["left"] = "0px";
      cont.Style["top"] = "40px";
      cont.Style["right"] = "0px";
      cont.Style["bottom"] = "0px";
      cont.Style["overflow"] = "hidden";
      cont.Style["box-sizing"] = "content-box";

      ToolboxPanelControl left = new ToolboxPanelControl(owner);
      cont.Controls.Add(left);
      left.ID = "dd_left";
      left.AddClass("dd-left0");

      CreateLeftPanelContent(left);

      GenericControl right = new GenericControl("div");
      right.ID = "dd_cont";
      right.ClassName = "dd-cont dd-cont-0-pos";
      cont.Controls.Add(right);

      GenericControl scrollCorner = new GenericControl("div");
      right.Controls.Add(scrollCorner);
      scrollCorner.ID = "dd_scrollcorner";
      scrollCorner.ClassName = "scrollCorner dd-scrollcorner";

      GenericControl vert = new GenericControl("div");
      right.Controls.Add(vert);
      vert.ID = this.vertScroll;
      vert.ClassName = "vScrollRect dd-vScrollRect";
      // The thumb attribute names the child element that acts as the scrollbar thumb.
      vert.Attributes["thumb"] = "dd_vscrollthumb";
      GenericControl vertThumb = new GenericControl("div");
      vert.Controls.Add(vertThumb);
      vertThumb.ID = "dd_vscrollthumb";
      vertThumb.ClassName = "vScrollThumb dd-vscrollthumb";

      GenericControl horz = new GenericControl("div");
      right.Controls.Add(horz);
      horz.ID = this.horzScroll;
      horz.ClassName = "hScrollRect dd-hScrollRect";
      horz.Attributes["thumb"] = "dd_hscrollthumb";
      GenericControl horzThumb = new GenericControl("div");
      horz.Controls.Add(horzThumb);
      horzThumb.ID = "dd_hscrollthumb";
      horzThumb.ClassName = "hScrollThumb dd-hscrollthumb";

      GenericControl contDiv = new GenericControl("div");
      right.Controls.Add(contDiv);
      contDiv.ID = this.contentDiv;
      contDiv.ClassName = "dd-canvas-cont dd-canvas-cont-pos";
      // A tabIndex of 0 makes the canvas container focusable, so it can receive keyboard events.
      contDiv.Attributes["tabIndex"] = "0";
      GenericControl img = new GenericControl("canvas");
      contDiv.Controls.Add(img);
      img.ID = imageId;
      img.ClassName = "dd-canvas";
      // A second canvas, dd_img_op, is added to the same container after the main canvas dd_img.
      img = new GenericControl("canvas");
      contDiv.Controls.Add(img);
      img.ID = "dd_img_op";
      img.ClassName = "dd-canvas-op";
      DDTool tool = new DDTool();
      contDiv.Controls.Add(tool);

      // Each property form renders its own content before being added to this control.
      DD_FontPropertiesForm fontProp = new DD_FontPropertiesForm(owner);
      fontProp.CreateContent(true);
      this.Controls.Add(fontProp);

      DD_PoolPropertiesForm poolProp = new DD_PoolPropertiesForm(owner);
      poolProp.CreateContent(true);
      this.Controls.Add(poolProp);

      DD_PoolLanePropertiesForm laneProp = new DD_PoolLanePropertiesForm(owner);
      laneProp.CreateContent(true);
      this.Controls.Add(laneProp);

      DD_ColorPickerForm colr = new DD_ColorPickerForm(owner);
      colr.CreateContent(true);
      this.Controls.Add(colr);

      if (bInsertScript)
        this.AddEmbededScripts();
    }
    #region Toolbox
    /// <summary>
    /// Fills the toolbox in two groups. The first holds menu items of engine buttons, skipping
    /// buttons with no menu items, the one named "__std__", and invisible items. The second holds
    /// standard buttons, separated from the first group only when the first array exists.
    /// </summary>
    public void CreateLeftPanelContent(ToolboxPanelControl aLeft)
    {
      if (diagram == null)
        return;
      aLeft.CreateHeader(Tr.Translate("Toolbox items"), "ddc-tb_close");

      GenericControl tbox = aLeft.CreateItemContainer();
      tbox.ID = "dd_tbox";
      AlfaEmptySemanticEngine engine = diagram.Engine;
      AlfaButtonArray arr = engine.GetAvailableButtons();
      if (arr != null)
      {
        for (int i = 0; i < arr.Count; i++)
        {
          AlfaButton but = arr[i];
          if (but.MenuItems.Count == 0)
            continue;
          if (but.Name == "__std__")
            continue;
          for (int j = 0; j < but.MenuItems.Count; j++)
          {
            AlfaButton mit = but.MenuItems[j];
            if (!mit.Visible)
              continue;
            string img = "img/WFD/" + mit.Picture + ".png";
            Color backColor = Color.Empty;
            GenericControl t = aLeft.CreateItem(tbox, mit.Caption, img, backColor);
            t.ID = mit.Id;
            // Items whose tag is a user-link create action are marked multiclick.
            if (mit.Tag != null && mit.Tag is AlfaDiagramUserLinkCreateAction)
              t.Attributes["multiclick"] = "";
            // The hint is stripped of characters invalid in XML before it becomes the tooltip.
            if (!String.IsNullOrEmpty(mit.Hint))
              t.Attributes["title"] = mit.Hint.CleanInvalidXmlChars();
          }
        }
      }
      AlfaButtonArray arr2 = engine.GetAvailableStandardButtons();
      if (arr2 != null)
      {
        if (arr != null)
          aLeft.CreateSeparator(tbox);
        for (int i = 0; i < arr2.Count; i++)
        {
          AlfaButton but = arr2[i];
          // The bitmap button is left out of the standard group, while line, polygon and generic
          // link get the multiclick attribute.
          if (but.Name == AlfaDiagramBitmap.Name)
            continue;
          string img = "img/dd/" + but.Picture + ".png";
          Color backColor = Color.Empty;
          GenericControl t = aLeft.CreateItem(tbox, but.Caption, img, backColor);
          t.ID = but.Id;
          if (but.Name == AlfaDiagramLine.Name || but.Name == AlfaDiagramPolygon.Name || but.Name == AlfaDiagramGenericLink.Name)
            t.Attributes["multiclick"] = "";
        }
      }
    }
    #endregion
    #region Top Panel (Diagram designer specific)
    /// <summary>
    /// Builds a row with the diagram caption, a Save link and the last-update text, then appends
    /// the toolbar to the same parent.
    /// </summary>
    public void CreateTopPanelContent(GenericControl aTop)
    {
      GenericControl c = null, p = null, a = null;
      GenericControl row = aTop.CreateControl("div");
      row.AddClass("h-row");
      row.Style["width"] = "100%";
      c = row.CreateControl("div");
      p = c.CreateControl("span");
      p.AddClass("dd-cap");
      p.InnerText = GetDiagramCaption();
      a = c.CreateControl("a");
      a.ID = "ddc-save";
      a.ClassName = "btn btn-blue";
      a.AddClass("fright");
      a.Attributes["tabindex"] = "0";
      // An href of "javascript:;" keeps the link focusable and clickable without navigating.
      a.Attributes["href"] = "javascript:;";
      p = a.CreateControl("span");
      p.InnerText = Tr.Translate("Save");
      //// last update text
      c = row.CreateControl("div");
      p = c.CreateControl("span");
      p.AddClass("lastUpdate");
      p.ID = "dd-lastupdate";
      p.InnerText = DiagramDesignerControl.GetDiagramLastUpdateText(diagram);
      CreateToolbarPanel(aTop);

    }
    #region Toolbar
    public void CreateToolbarPanel(GenericControl aTop)
    {
      DiagramDesignerControl.ToolbarPanel toolbar = new DiagramDesignerControl.ToolbarPanel(owner);
      toolbar.ID = "dd_toolbar";
      aTop.Controls.Add(toolbar);
      // The delegate lets FillToolbarPanel ask this designer which items to show.
      DiagramToolbarItemVisibilityChecker del = new DiagramToolbarItemVisibilityChecker(OnCheckItemVisibility);
      DiagramDesignerControl.FillToolbarPanel(toolbar, diagram, del);

    }
    private bool OnCheckItemVisibility(string anItem)
    {
      // The listed item ids are hidden in this designer; every other item stays visible.
      switch (anItem)
      {
        case "ddc-helpmenu":
        case "ddc-act-rescan":
        case "ddc-act-gennet":
        case "ddc-act-details":
        case "ddc-act-subst":
        case "ddc-act-group":
        case "ddc-act-attachdb":
        case "ddc-act-col_s_links":
        case "ddc-act-reset_shape":
        case "ddc-act-viewset": return false;
        default: return true;
      }
    }

    private string GetDiagramCaption()
    {
      // An empty name falls back to "Diagram".
      if (diagram != null && diagram.Name != "")
        return diagram.Name;
      return "Diagram";
    }
    #endregion

    // formats last update info for diagram
    public static string GetDiagramLastUpdateText(QuanoLix.AlfaDiagram aDiagram)
    {
      if (aDiagram != null && aDiagram.TechInfo != null)
        return String.Format(Tr.Translate("Last update by {0}, on {1}"), aDiagram.TechInfo.TechAuthor, aDiagram.TechInfo.TechLastUpdate.ToShortDateString());
      return "";
    }
    #endregion
}
}
