/*
 * Renders a circular portfolio graphic as SVG inside a sized, optionally animated div, with
 * toolbars, a hidden tool panel and a client script that creates the CircularPortfolio object. The
 * constructor decides the content size and whether the graphic needs resizing. CreateContent
 * applies that size to the graphic only while rendering and restores it in a finally block.
 * CreateContent sets mainDiv before AddEmbeddedScripts reads it, so the script has to be emitted
 * from CreateContent or after it.
 */
using System;
using System.Text;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using System.Globalization;
using System.Threading;

namespace TelbeVo {
  class CircularPortfolioControl: POControl {
    private CircularPortfolioGraphics portfolio = null;

    private readonly bool _bAnimate;

    private AlfaPresentationBusinessGraphics bg = null;

    public CircularPortfolioControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics aBG) : base(anOwner, aBG) {
       ClassName = "jsobj po";
       bg = aBG;
       portfolio = (CircularPortfolioGraphics)bg.GraphicObject;
       // Animation is off for every web export mode, so exported output is static even when the
       // graphic enables animation.
       _bAnimate = aBG.IsAnimationEnabled && aBG.RenderForWebExport == WebExportRenderingOptions.None;
       var renderSettings = presObj.RenderSettings;

       // Only a web export with DisableAdjustingSize and FitToRenderingSize takes the fitted size.
       // For example, an 800x600 graphic fitted to 400x300 yields a 400x300 div, and _needResize
       // makes CreateContent resize the graphic to match for the duration of rendering.
       if (presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && renderSettings.FitToRenderingSize) {
            Size matrixSize = renderSettings.GetFittedSize(this.portfolio.Width, this.portfolio.Height);
            this.contentWidth = matrixSize.Width;
            this.contentHeight = matrixSize.Height;
            this._needResize = true;
       }
       else {
          contentWidth = portfolio.Width;
          contentHeight = portfolio.Height;
          this._needResize = false;

       }

    }
    string mainDiv = "";

    private bool _needResize = false;

    public override void CreateContent(bool bInsertScript){
      if (portfolio == null || portfolio.IsEmpty) {
        CreateNoDataControl(this);
        return;
      }
       // The original size is saved so the finally block can restore it even if rendering throws.
       // Otherwise the graphic object would keep the fitted size after this render.
       var actW = this.portfolio.Width;
       var actH = this.portfolio.Height;
      try {
        if (this._needResize){
           this.portfolio.Width = (int)this.contentWidth;
           this.portfolio.Height = (int)this.contentHeight;
        }
        // Width and height are read back after PreRender, so the div is sized to whatever the
        // graphic ends up with, not to the requested size.
        this.portfolio.PreRender();
        this.contentWidth = this.portfolio.Width;
        this.contentHeight = this.portfolio.Height;
        var toolsDiv = CreateToolBars();

        if (viewMode != ObjectViewMode.Data)
          ClientKeyNavHelper.EnableKeyNavigation(toolsDiv, "", Tr.Translate("Circular Portfolio Presentation"));

        mainDiv = ID + "_cnt";
        GenericControl ctrl = toolsDiv.CreateControl("div");
        ctrl.ID = mainDiv;
        ctrl.Style["position"] = "absolute";
        ctrl.Style["width"] = contentWidth.ToString() + "px";
        ctrl.Style["height"] = contentHeight.ToString() + "px";

        ctrl.ID = mainDiv;
        ctrl.Style["overflow"] = "auto";
        // The div starts rotated and scaled to zero with a one-second transition on transform. Any
        // later change of transform therefore animates rather than jumping.
        if (_bAnimate) {
          var style = ctrl.Style;
          style["transform"] = "rotate(360deg) scale(0)";
          style["transition"] = "transform 1s linear";
        }

        CreatePortfolio(ctrl);

        // The hidden tool panel (legend, print, no paging or zoom) is added only for interactive
        // rendering, never in web export.
        if (PO.RenderForWebExport == WebExportRenderingOptions.None) {
          POTool poTool = new POTool(owner, this.PO, ID);
          poTool.HasLegend = PO.HasLegend;
          poTool.HasPrint = true;
          poTool.PageNext = false;
          poTool.PagePrevious = false;
          poTool.PageTop = false;
          poTool.PageBottom = false;
          poTool.HasZoom = false;
          poTool.CreateContent(true);
          poTool.Style["display"] = "none";
          toolsDiv.Controls.Add(poTool);
        }

        if (bInsertScript) {
          AddEmbeddedScripts();
        }

        // In web export, the size actually rendered is recorded on the graphic before the finally
        // block restores its width and height.
        if (presObj.RenderForWebExport != WebExportRenderingOptions.None) {
          this.portfolio.ActualRenderedSize = new Size((int)contentWidth, (int)contentHeight);
        }
      }
      finally{
        if (this._needResize){
           this.portfolio.Width = actW;
           this.portfolio.Height = actH;
        }
      }

    }

    protected void AddEmbeddedScripts() {
        // The invariant culture is used while the script text is built, and the previous culture
        // is restored in finally even if serialization throws.
        curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        try {
          Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);

          StringBuilder stateScript = new StringBuilder();
          String varScriptMain;

          stateScript.AppendLine("alfapublicationservices.registerRenderingObject();");

          var obj = new Newtonsoft.Json.Linq.JObject {
              { "varName",              varName},
              { "poID",                 this.bg != null ? this.bg.Id : string.Empty},
              { "modalLevel",           this.owner.PresentationManager.ModalLevel},
              { "mainDiv",              mainDiv},
              { "selectionOutlineColor",   this.portfolio.SelectionOutlineColor != Color.Empty ?
                                           AlfaColorTranslator.ToHtml(this.portfolio.SelectionOutlineColor) : string.Empty},
              { "selectionOutlineWidth",   this.portfolio.SelectionOutlineWidth},
              { "isWebExport",             presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize)},
              { "isAnimation",             _bAnimate },
          };

          // JRaw makes the serializer write the function as-is instead of as a quoted string, so
          // the client receives a callable callback.
          obj["onInitialized"] = new Newtonsoft.Json.Linq.JRaw("function() { alfapublicationservices.notifyObjectRendered(); }");
      
          varScriptMain=string.Format("{0} = new CircularPortfolio({1});\n", varName, JsonConvert.SerializeObject(obj));
 
          stateScript.AppendLine(varScriptMain);

          owner.AddContentObject("", null, stateScript.ToString());
        }
        finally {
          Thread.CurrentThread.CurrentCulture = curCulture;
        }
      }



    protected void CreatePortfolio(GenericControl aParent) {
        RenderCoreSvgPanel(aParent);
    }

    private void RenderCoreSvgPanel(GenericControl aParent) {
      CircularPortfolioGraphicsConverter renderer = new CircularPortfolioGraphicsConverter(this.portfolio);
      HtmlGenericControl svg = aParent.CreateAttributedSVGControl();
      CreateSvgContentHandle(svg, aParent);
      renderer.RenderSvgPanel(svg);
    }
      }
}
