/*
 * Renders a percentage distribution graphic as SVG inside an absolutely positioned div and adds
 * the script that creates its client-side PercentageDistributionGraphics object. The constructor
 * decides the content size once. It uses the graphic's own size, or a fitted size flagged for
 * resizing when web export disables size adjusting and fit-to-size is on. CreateContent applies
 * that size to the graphic only during PreRender and markup generation, then restores the original
 * width and height. The markup and the script share the main div ID built from the control ID.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;

namespace TelbeVo
{
    public class PercentageDistributionGraphicsControl : POControl
    {
        readonly AlfaPresentationBusinessGraphics _bg;
        readonly PercentageDistributionGraphics _gr;
        readonly string _textAnchor;
        string _mainDiv = string.Empty;
        bool _needResize = false;

        public PercentageDistributionGraphicsControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics anObject)
            : base(anOwner, anObject)
        {
            _bg = anObject; ClassName = "jsobj po";
            _textAnchor = _bg.ModelSource.IsRightToLeftCulture ? "end" : "start";
            // The cast throws if GraphicObject is of another type; when it is null the content
            // size is not assigned here and CreateContent shows the no-data control.
            _gr = (PercentageDistributionGraphics)_bg.GraphicObject;
            if (_gr != null)
            {
                PORenderSettings ps = presObj.RenderSettings;
                // For example, a 400x300 graphic whose GetFittedSize returns 200x150 gets content
                // size 200x150 and _needResize true; otherwise the content size is simply 400x300.
                if (presObj.RenderForWebExport.HasFlag(PrideRen.WebExportRenderingOptions.DisableAdjustingSize) && ps.FitToRenderingSize)
                {
                    var size = ps.GetFittedSize(_gr.Width, _gr.Height);
                    this.contentWidth = size.Width;
                    this.contentHeight = size.Height;
                    _needResize = true;
                }
                else
                {
                    this.contentWidth = _gr.Width;
                    this.contentHeight = _gr.Height;
                    _needResize = false;
                }
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            if (bFixedSize == true)
                Style["overflow"] = "auto";

            // A missing or empty graphic gets only the no-data control, with no toolbars or
            // script.
            if (_gr == null || _gr.IsEmpty)
            {
                CreateNoDataControl(this);
                return;
            }

            // The original dimensions are saved before the try so the finally block restores them,
            // keeping the graphic's own size unchanged after rendering even if rendering throws.
            int origW = _gr.Width, origH = _gr.Height;
            try
            {
                if (_needResize)
                {
                    _gr.Width = (int)contentWidth;
                    _gr.Height = (int)contentHeight;
                }
                _gr.PreRender();
                // The content size is read again after PreRender, so the markup and export size
                // use the graphic's size as it stands once prerendered.
                this.contentWidth = _gr.Width;
                this.contentHeight = _gr.Height;
                GenericControl content = CreateToolBars();
                if (viewMode != ObjectViewMode.Design)
                    ClientKeyNavHelper.EnableKeyNavigation(content, String.Empty, Tr.Translate("Percentage Distribution Presentation"));
                // _mainDiv must be set before the markup and script are created, since both use it
                // as the main div ID.
                _mainDiv = ID + "_cnt";
                CreateGraphichsMarkup(content);
                if (bInsertScript)
                {
                    AddEmbeddedScripts();
                }
                if (presObj.RenderForWebExport != PrideRen.WebExportRenderingOptions.None)
                {
                    _gr.ActualRenderedSize = new Size((int)contentWidth, (int)contentHeight);
                }
            }
            finally
            {
                if (_needResize)
                {
                    _gr.Width = origW;
                    _gr.Height = origH;
                }
            }
        }

        void CreateGraphichsMarkup(GenericControl aContainer)
        {
            using (new TemporaryCultureSwitcher(null))
            {
                GenericControl main = aContainer.CreateControl("div");
                main.ID = _mainDiv;
                AlfaCssStylesCollection div_style = main.Style;
                div_style["position"] = "absolute";
                // Width and height are formatted inside the culture switcher's scope, e.g. a width
                // of 200 becomes "200px".
                div_style["width"] = contentWidth.ToString() + "px"; div_style["height"] = contentHeight.ToString() + "px";
                div_style["overflow"] = "hidden";
                div_style["text-align"] = "center";
                if (_gr.BackgroundColor != Color.Empty)
                {
                    div_style["background-color"] = AlfaColorTranslator.ToHtml(_gr.BackgroundColor);
                }
                if (presObj.RenderForWebExport == WebExportRenderingOptions.None)
                {
                    AlfaCssStylesCollection style = main.Style;
                    // Outside web export the div starts at scale(0) with a one-second linear
                    // transform transition.
                    style["transform"] = "scale(0)";
                    style["transition"] = "transform 1s linear";
                }
                HtmlGenericControl svgCnt = main.CreateAttributedSVGControl();
                PercentageDistributionGraphicsConverter cvt = new PercentageDistributionGraphicsConverter(_bg);
                cvt.FillSVGContainer(svgCnt, new SizeF(contentWidth, contentHeight));
            }
        }

        private void AddEmbeddedScripts()
        {
            using (new TemporaryCultureSwitcher(null))
            {
                // Options go to the client constructor as one JSON object; a null business
                // graphics object gives an empty poID, and an empty selection color gives an empty
                // string.
                JObject initArgs = new JObject() {
                    { "varName", varName },
                    { "poID", _bg != null ? _bg.Id : string.Empty },
                    { "modalLevel", owner.PresentationManager.ModalLevel },
                    { "mainDiv", _mainDiv },
                    { "selectionOutlineColor", _gr.SelectionOutlineColor != Color.Empty ? AlfaColorTranslator.ToHtml(_gr.SelectionOutlineColor) : string.Empty },
                    { "selectionOutlineWidth", _gr.SelectionOutlineWidth },
                    { "isWebExport", presObj.RenderForWebExport != WebExportRenderingOptions.None }
				};
                string sCreateScript = string.Format("{0} = new PercentageDistributionGraphics({1});\n",
                                        varName, JsonConvert.SerializeObject(initArgs));
                owner.AddContentObject("", null, sCreateScript);
            }
        }
    }
}
