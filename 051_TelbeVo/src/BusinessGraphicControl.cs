/*
 * Builds the web control for a business graphic and emits the client script that draws it. The
 * constructor settles two sizes: the outer control size and the drawing size held in objectWidth
 * and objectHeight. CreateContent then builds either a no-data placeholder or the toolbars, a
 * sized content div and a hidden tool. Last, AddEmbededScripts emits a script that constructs a
 * DevExpress or FusionCharts client object bound to that div. contentDivId is empty until
 * CreateContent sets it, so the scripts must be added after that point. CommitSelection applies a
 * popup selection result back to the graphic.
 */
namespace TelbeVo
{
  using QuanoLix;
  using AlfaCore;
  using PrideRen;
  using PrideRen.Excel;
  using PrideRen.Html;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using System;
  using System.Drawing;
  using System.Text;
  using System.Web;
  using static System.Math;

  public class BusinessGraphicControl : POControl
  {
    /// <summary>
    /// Outer size of the control. It is the fitted size when exporting with fitting, otherwise the
    /// size of the presentation object's control; it sets the CSS height in Normal mode and is
    /// passed to both client renderers.
    /// </summary>
    private Size _controlSize;

    AlfaPresentationBusinessGraphics bg = null;

    string contentDivId = ""; //this div will be inserted inside opened  mainDiv (client js object)

    /// <summary>
    /// Set only on the fitted-size path. CreateContent then resizes and pre-renders the graphic
    /// object, and restores its original size in the finally block.
    /// </summary>
    bool _needPreRender = false;

    public BusinessGraphicControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics anObject)
      : base(anOwner, anObject)
    {
      bg = anObject;
      var bgObject = bg.GraphicObject;
      if (bgObject != null)
      {
        var settings = bg.RenderSettings;
      
        // Fitting applies only when export disables size adjustment and the settings ask for it;
        // then drawing size and control size are the same. On the other path the graphic keeps its
        // own size and the container takes the control's size, so the two can differ.
        if (bg.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && settings.FitToRenderingSize)
        {
          _controlSize = settings.GetFittedSize(bgObject.Width, bgObject.Height);
          objectWidth = _controlSize.Width;
          objectHeight = _controlSize.Height;
          _needPreRender = true;
        }
        else
        {
          objectWidth = bgObject.Width;
          objectHeight = bgObject.Height;
          var ctl = presObj.Control;
          _controlSize = new Size(ctl.Width, ctl.Height);
        }

        // Name of the client global that receives the chart object; the var_name attribute exposes
        // it on the element.
        varName = bgObject.ClientObjectVariableName;
        Attributes["var_name"] = varName;
      }

      ClassName = "jsobj po";

      Style["overflow"] = "auto";
      Style["position"] = "relative";
   
      // Only Normal view fixes the height here; other view modes leave it to styles.
      if (viewMode == ObjectViewMode.Normal)
      {
        Style["height"] = _controlSize.Height.ToString() + "px"; //required
      }
    }

    protected void AddEmbededScripts()
    {
      // The cast throws unless the graphic object derives from
      // TorlafenFusionChartsBusinessGraphicBase, and both script paths rely on it.
      if (((AlfaFusionChartsBusinessGraphicBase)bg.GraphicObject).WebClientVendor == SolutionOptions.ChartWebClientVendor.FusionCharts)
        AddEmbeddedScriptsFusionCharts();
      else
        AddEmbeddedScriptsDevExpress();
    }

    private void AddEmbeddedScriptsDevExpress()
    {
      // Sizes come from _controlSize, not objectWidth and objectHeight; the resulting options are
      // nested as-is inside the constructor JSON.
      var jsonOptions = ((AlfaFusionChartsBusinessGraphicBase)bg.GraphicObject).CreateDevExpressChartClientObject(_controlSize.Width, _controlSize.Height, viewMode == ObjectViewMode.Normal);

      JObject ctorObject = new JObject
      {
        {"varName",  varName },
        {"poID", bg.Id},
        {"mainDiv", contentDivId},
        {"modalLevel", owner.PresentationManager.ModalLevel },
        {"renderForExport", presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize)},
        {"needCommitSelection", presObj.Control.IsMaster },
        {"devExpressJsonOptions", jsonOptions }
      };

      // Registration is emitted before the constructor in one script block, joined by newlines.
      var regScript = "alfapublicationservices.registerRenderingObject();";
      var ctorScript = $"{varName} = new AlfaDevExpressChart({JsonConvert.SerializeObject(ctorObject)});";
      owner.AddContentObject("", null, String.Join(
            Environment.NewLine, 
            regScript,
            ctorScript
            ));
    }


    private void AddEmbeddedScriptsFusionCharts()
    {
      using (new TemporaryCultureSwitcher(null))
      {
        StringBuilder sb = new StringBuilder();
        string sbody = ((AlfaFusionChartsBusinessGraphicBase)bg.GraphicObject).CreateFusionChartsClientScript(contentDivId, _controlSize.Width, _controlSize.Height, viewMode == ObjectViewMode.Normal);
       
        sb.AppendLine(sbody);

        
        JObject ctorObject = new JObject
        {
          {"varName",  varName },
          {"poID", bg.Id},
          {"mainDiv", contentDivId},
          {"modalLevel", owner.PresentationManager.ModalLevel },
          {"renderForExport", presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize)},
          {"needCommitSelection", presObj.Control.IsMaster }
        };

        // Appended after the chart script from sbody, so the FusionCharts setup runs before the
        // wrapper object is built.
        sbody = $"  {varName} = new FusionChartsDiagram({JsonConvert.SerializeObject(ctorObject)});";

        sb.AppendLine(sbody);

        owner.AddContentObject("", null, sb.ToString());
      }
    }

    /// <summary>See base class.</summary>
    public override void CreateContent(bool bInsertScript)
    {
      base.CreateContent(bInsertScript);
      GenericControl container = null;

      // No graphic, or an empty one, gets toolbars and a no-data placeholder only, and no client
      // script.
      if (bg == null || bg.GraphicObject == null || bg.GraphicObject.IsEmpty)
      {
        container = CreateToolBars();
        CreateNoDataControl(container);
      }
      else
      {
        var bgObject = bg.GraphicObject;
        // Saved so the finally block can restore the object's size even if rendering throws.
        int originalWidth = bgObject.Width;
        int originalHeight = bgObject.Height;

        try
        {

          if (viewMode == ObjectViewMode.Normal)
          {
            // Example: objectHeight 500 and control height 400 give 390, keeping the drawing 10px
            // inside the control.
            objectHeight = Min(objectHeight, _controlSize.Height -10); //the 10px is for spare space for the scrollbar
          }

          if (_needPreRender)
          {
            bgObject.Width = objectWidth;
            bgObject.Height = objectHeight;
            bgObject.PreRender();
          }


          container = CreateToolBars();
          if (viewMode != ObjectViewMode.Normal)
            ClientKeyNavHelper.EnableKeyNavigation(container, "", Tr.Translate("Business Graphics"));

          // Must be set before AddEmbededScripts, since both script builders read it.
          contentDivId = bg.Id + "_cnt";
          GenericControl contentDiv = container.CreateControl("div");

          //2023.05.16 - added devexpress renderer option and moved the size style definition outside the renderer class
          contentDiv.Style["position"] = "absolute";
          contentDiv.Style["width"] = objectWidth.ToString() + "px";
          contentDiv.Style["height"] = objectHeight.ToString() + "px";
          contentDiv.ID = contentDivId;

          // The hidden POTool is built only for interactive rendering, not for any export mode.
          if (presObj.RenderForWebExport == WebExportRenderingOptions.None)
          {
            POTool poTool = new POTool(owner, PO, ID);
            poTool.HasLegend = PO.HasLegend;
            poTool.HasPrint = true;
            poTool.PageNext = false;
            poTool.PagePrevious = false;
            poTool.PageTop = false;
            poTool.PageBottom = false;
            poTool.HasZoom = false;
            poTool.CreateContent(true);
            poTool.Style["display"] = "none";
            container.Controls.Add(poTool);
          }

          Attributes["contdivid"] = contentDivId;

          //Add client-side Rendering engine
          if (bInsertScript)
            AddEmbededScripts();

          //2023.06.20 - ccstatistical charts cannot fit inside the client screen area and require a SVG generated inside owner
          //The sizes must be retrieved after the SVG generation.
          if (presObj.RenderForWebExport != WebExportRenderingOptions.None)
          {
            // The size recorded for export is the drawing size after the Normal-view clamp above.
            bg.GraphicObject.ActualRenderedSize = new Size(objectWidth, objectHeight);
          }
        }
        finally
        {
          if (_needPreRender)
          {
            bgObject.Width = originalWidth;
            bgObject.Height = originalHeight;
          }
        }
      }
    }
  


    #region static actions
    /// <summary>
    /// process the the result of a previously performed popup selection
    /// </summary>
    public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
    {
      // Events from any other sender type are ignored.
      var bg = ev.Sender as AlfaPresentationBusinessGraphics;
      if (bg == null)
        return;

      // A null or empty result clears the selection instead of selecting a reference.
      if (!String.IsNullOrEmpty(ev.Result))
      {
        AlfaReference selectedRef = new AlfaReference(ev.Result);
        bg.SetSelection(new AlfaRefArray(selectedRef));
      }
      else
      {
        bg.SetSelection(new AlfaRefArray());
      }
    }


    #endregion
  }
}
