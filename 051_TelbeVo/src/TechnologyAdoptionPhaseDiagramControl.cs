/*
 * Renders a technology adoption phase diagram as a container with toolbars, an absolutely
 * positioned div holding SVG markup, and a client-side script object set up from JSON parameters.
 * The constructor decides once whether the graphic must be fitted to the render settings.
 * CreateContent then applies the fitted size to the graphic for the length of one render,
 * prerenders it, scales it by zoom, builds the markup and restores the original size.
 * HandleZoomEvent changes the zoom on the business graphics object and, when that needs a redraw,
 * rebuilds the content, registers this control for inner-HTML replacement and emits the script.
 * The script reads _mainDiv, which CreateContent sets, so content is built before scripts.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TelbeVo
{
public class TechnologyAdoptionPhaseDiagramControl : POControl
{
    private readonly AlfaPresentationBusinessGraphics _bg;
    private readonly TechnologyAdoptionPhaseDiagramGraphics _gr;
    private readonly string _textAnchor;

    /// <summary>
    /// Both IDs are set in CreateContent from the control ID: for example, ID "po1" gives "po1_cnt"
    /// and "po1_clip".
    /// </summary>
    private string _mainDiv = string.Empty;
    private string _clipID = string.Empty;
    /// <summary>
    /// Starts true so the first render hides the web-export toolbar; HandleZoomEvent clears it, so
    /// toolbars rebuilt after a zoom stay visible.
    /// </summary>
    private bool _hidePOTool = true;
    /// <summary>
    /// Set only in the constructor; it tells CreateContent to swap the graphic's size for the
    /// fitted size during each render.
    /// </summary>
    private readonly bool _needResize = false;

    #region Constructors

    public TechnologyAdoptionPhaseDiagramControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics anObject) : base(anOwner, anObject)
    {
        _bg = anObject;
        // With an explicit cast, a null GraphicObject gives null, which is handled below and in
        // CreateContent; any other type throws.
        _gr = (TechnologyAdoptionPhaseDiagramGraphics)anObject.GraphicObject;
        ClassName = "jsobj po";
        _textAnchor = anObject.ModelSource.IsRightToLeftCulture ? "end" : "start";

        if (_gr != null)
        {
            var renderSettings = presObj.RenderSettings;
            // Fitting applies only when the export flags include DisableAdjustingSize and the
            // settings ask to fit; otherwise the graphic's own size is used.
            if (presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && renderSettings.FitToRenderingSize)
            {
                var fittedSize = renderSettings.GetFittedSize(_gr.Width, _gr.Height);

                // These are provisional sizes; CreateContent overwrites them with the zoomed size
                // after prerendering.
                contentWidth = fittedSize.Width;
                contentHeight = fittedSize.Height;
                _needResize = true;
            }
            else
            {
                contentWidth = _gr.Width;
                contentHeight = _gr.Height;
                _needResize = false;
            }
        }
    }

    #endregion

    #region Public methods
    
    public override void CreateContent(bool bInsertScript)
    {
        if (_gr == null || _gr.IsEmpty)
        {
            CreateNoDataControl(this);
        }
        else
        {
            // The original size is saved so the finally block can put it back, and the fitted size
            // does not stay on the graphic after this render.
            int width = _gr.Width;
            int height = _gr.Height;
            try
            {
                if (_needResize)
                {
                    var fittedSize = presObj.RenderSettings.GetFittedSize(width, height);
                    _gr.Width = (int)fittedSize.Width;
                    _gr.Height = (int)fittedSize.Height;
                }

                // PreRender runs after the resize so the layout uses the fitted size.
                _gr.PreRender();
                zoom = _bg.Zoom.Factor;
                // For example, a width of 400 with a zoom factor of 1.5 gives a contentWidth of
                // 600, which becomes the div's pixel width.
                contentWidth = _gr.Width*zoom;
                contentHeight = _gr.Height*zoom;
            
                using (new TemporaryCultureSwitcher(null))
                {
                    GenericControl toolbarContainer = CreateToolBars();

                    toolbarContainer.Style.Remove("overflow");
                    // A fixed-size control clips its content, while a resizable one scrolls.
                    Style["overflow"] = bFixedSize ? "hidden" : "auto";

                    // Keyboard navigation is skipped in print view.
                    if (viewMode != ObjectViewMode.Print)
                        ClientKeyNavHelper.EnableKeyNavigation(toolbarContainer, string.Empty, Tr.Translate(
                            "Technology Adoption Phase Diagram Presentation"));

                    _mainDiv = this.ID + "_cnt";
                    _clipID = _mainDiv + "_clip";
                    CreateGraphichsMarkup(toolbarContainer);

                    // The tool is built only for web export, with the paging buttons off and zoom
                    // and print on.
                    if (PO.RenderForWebExport != WebExportRenderingOptions.None)
                    {
                        var poTool = new POTool(owner, PO, this.ID);
                        poTool.HasLegend = PO.HasLegend;
                        poTool.HasPrint = true;
                        poTool.PageNext = false;
                        poTool.PagePrevious = false;
                        poTool.PageTop = false;
                        poTool.PageBottom = false;
                        poTool.HasZoom = true;
                        poTool.CreateContent(true);

                        if (_hidePOTool)
                        {
                            poTool.Style["display"] = "none";
                        }

                        toolbarContainer.Controls.Add(poTool);
                    }

                    if (bInsertScript)
                    {
                        AddEmbeddedScripts();
                    }
                }
            }
            finally
            {
                // The saved size is restored even when rendering throws.
                if (_needResize)
                {
                    _gr.Width = width;
                    _gr.Height = height;
                }
            }
        }
    }

    #endregion Public methods

    /// <summary>
    /// Returns true only when the zoom really changed and the content was rebuilt; event types not
    /// listed leave needRedraw false.
    /// </summary>
    public bool HandleZoomEvent(PresentationEvent ev)
    {
        bool needRedraw = false;
        switch (ev.Type)
        {
            case PresentationEventType.SystemAction_ZoomIn:
                needRedraw = _bg.Zoom.ZoomIn();
                break;
            case PresentationEventType.SystemAction_ZoomOut:
                needRedraw = _bg.ZoomOut();
                break;
            case PresentationEventType.SystemAction_OriginalSize:
                needRedraw = _bg.ResetZoom();
                break;
            case PresentationEventType.SystemAction_Fit2Window:
            {
                double w, h;
                // Fit2Window requests with unparsable or non-positive sizes, or with a zero-sized
                // graphic, are ignored so the division below cannot divide by zero.
                if (!double.TryParse(ev.XmlAttributes["width"], out w)
                    || !double.TryParse(ev.XmlAttributes["height"], out h)
                    || w <= 0 || h <= 0 || _gr.Width <= 0 || _gr.Height <= 0)
                {
                    return false;
                }

                // The factor is the smaller of the two ratios, so the whole graphic fits: a
                // 400x200 graphic in an 800x300 window gives min(2, 1.5) = 1.5.
                needRedraw = _bg.ZoomTo((float)Math.Min(w / _gr.Width, h / _gr.Height));
                break;
            }
        }

        if (!needRedraw) return false;
        _hidePOTool = false;
        // It passes false so no script is added here; the script is added once, after the control
        // is registered for inner-HTML replacement.
        CreateContent(false);

        Owner.AddContentObject(this.ID, this, "", HtmlInsertType.InnerHtml).HtmlSourceType = HtmlSourceType.InnerHtml;
        AddEmbeddedScripts();

        return true;
    }

    #region Private methods

    /// <summary>
    /// Builds a JSON parameter object and emits a script that assigns a new client
    /// TechnologyAdoptionPhaseDiagramGraphics to varName.
    /// </summary>
    private void AddEmbeddedScripts()
    {
        using (new TemporaryCultureSwitcher(null))
        {
            JObject initParams = new JObject();
            initParams.Add("varName", varName);
            initParams.Add("poID", _bg != null ? _bg.Id : string.Empty);
            initParams.Add("modalLevel", owner.PresentationManager.ModalLevel);
            initParams.Add("mainDiv", _mainDiv);
            initParams.Add("selectionOutlineColor",
                _gr.SelectionOutlineColor != Color.Empty ? AlfaColorTranslator.ToHtml(_gr.SelectionOutlineColor) : string.Empty);
            initParams.Add("selectionOutlineWidth", _gr.SelectionOutlineWidth);
            initParams.Add("isWebExport", presObj.RenderForWebExport != WebExportRenderingOptions.None);
            string script = string.Format(
                "{0} = new TechnologyAdoptionPhaseDiagramGraphics({1});\n", 
                varName,
                JsonConvert.SerializeObject(initParams));

            owner.AddContentObject("", null, script);
        }
    }

    /// <summary>
    /// Creates a div sized to the zoomed content and has the converter fill an SVG element in it,
    /// passing the clip ID.
    /// </summary>
    private void CreateGraphichsMarkup(GenericControl aContainer)
    {
        using (new TemporaryCultureSwitcher(null))
        {
            GenericControl cont = aContainer.CreateControl("div");
            cont.ID = this._mainDiv;
            AlfaCssStylesCollection contSty = cont.Style;
            contSty["position"] = "absolute";
            contSty["width"] = contentWidth + "px";
            contSty["height"] = contentHeight + "px";

            HtmlGenericControl svg = cont.CreateAttributedSVGControl();


            var graphicsConverter = new TechnologyAdoptionPhaseDiagramGraphicsConverter(_bg, this._clipID, (Action<SVGImageCreatingEventArgs>) null);

            graphicsConverter.FillSVGContainer(svg, new SizeF(contentWidth, contentHeight));
        }
    }

    #endregion
}
}
