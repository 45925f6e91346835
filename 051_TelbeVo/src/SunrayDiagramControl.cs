/*
 * Renders a sunray diagram presentation as SVG inside a toolbar div and queues a client
 * SunrayDiagram object built from JSON parameters. The constructor picks the content size: the
 * fitted render size for web export with size adjustment disabled and fit-to-size on, otherwise
 * the plot's own size. CreateContent writes the fitted size into the plot data only while
 * rendering. A finally block puts the original width and height back, so the graphics object keeps
 * its own size afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    class SunrayDiagramControl : POControl
    {
        private readonly AlfaPresentationBusinessGraphics _bg;
        private readonly SunrayDiagramGraphics _plotData;
        private readonly PortfolioTrendLinesSvg _trendLines;
        /// <summary>
        /// SVG text-anchor value: "end" for right-to-left cultures, "start" otherwise.
        /// </summary>
        private readonly string _textAnchor;

        /// <summary>
        /// Id of the scrolling content div. CreateContent sets it before the converter and the
        /// client script use it.
        /// </summary>
        private string _mainDiv = string.Empty;
        private string _clipPathUrl = string.Empty;

        /// <summary>
        /// True when the fitted export size must be written into the plot data during
        /// CreateContent.
        /// </summary>
        private bool _needResize = false;
        public SunrayDiagramControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics anObject)
            : base(anOwner, anObject)
        {
            _bg = anObject;
            ClassName = "jsobj po";

            bool rtl = anObject.ModelSource.IsRightToLeftCulture;
            _textAnchor = rtl ? "end" : "start";

            // The graphic object may be null. Then no trend lines or content size are set, and
            // CreateContent renders the no-data control.
            _plotData = (SunrayDiagramGraphics)anObject.GraphicObject;

            if (_plotData != null)
            {
                _trendLines = new PortfolioTrendLinesSvg(_plotData.TrendLines, _plotData.CaptionAttr, rtl);
                var settings = presObj.RenderSettings;
                // Both conditions are required: the DisableAdjustingSize export flag and
                // FitToRenderingSize in the render settings.
                if (presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && settings.FitToRenderingSize)
                {
                    var renderSize = settings.GetFittedSize(_plotData.Width, _plotData.Height);
                    contentWidth = renderSize.Width;
                    contentHeight = renderSize.Height;
                    _needResize = true;
                }
                else
                {
                    contentWidth = _plotData.Width;
                    contentHeight = _plotData.Height;
                    _needResize = false;
                }
            }
        }
        
        public override void CreateContent(bool bInsertScript)
        {
            if (_plotData == null || _plotData.IsEmpty)
            {
                CreateNoDataControl(this);
            }
            else
            {
                // The original size is saved so the finally block can restore it even if rendering
                // throws.
                var oldWidth = _plotData.Width;
                var oldHeight = _plotData.Height;

                try
                {
                    if (_needResize)
                    {
                        // webExport: render responsive con riferimento la dimensione della pagina html chiamante
                        _plotData.Width = (int)contentWidth;
                        _plotData.Height = (int)contentHeight;
                    }

                    // PreRender may change the plot size, so the content size is read back from
                    // the plot after it runs.
                    _plotData.PreRender();
                    contentWidth = _plotData.Width;
                    contentHeight = _plotData.Height;
                    

                    var divToolBar = CreateToolBars();
                    // Keyboard navigation is enabled in every view mode except Show.
                    if (viewMode != ObjectViewMode.Show)
                            ClientKeyNavHelper.EnableKeyNavigation(divToolBar, string.Empty, Tr.Translate("Sunray Diagram Presentation"));

                    _mainDiv = this.ID + "_cnt";
                    using (new TemporaryCultureSwitcher())
                    {
                        var mainContentDiv = divToolBar.CreateControl("div");
                        mainContentDiv.ID = _mainDiv;
                        mainContentDiv.Style["position"] = "absolute";
                        mainContentDiv.Style["width"] = contentWidth.ToString() + "px";
                        mainContentDiv.Style["height"] = contentHeight.ToString() + "px";
                        mainContentDiv.Style["overflow"] = "auto";

                        CreateDiagram(mainContentDiv);

                        // The hidden POTool, with print on and paging and zoom off, is added only
                        // when the object is not being rendered for web export.
                        if (PO.RenderForWebExport == WebExportRenderingOptions.None)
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
                            divToolBar.Controls.Add(poTool);                              
                        }
                    }

                    if (bInsertScript)
                        AddEmbeddedScripts();

                    if (presObj.RenderForWebExport != WebExportRenderingOptions.None)
                    {
                        // In any web export mode, the size actually used is recorded on the plot
                        // data. The finally block does not reset this value.
                        _plotData.ActualRenderedSize = new Size((int)contentWidth, (int)contentHeight);
                    }

                }
                finally
                {
                    if (_needResize)
                    {
                        _plotData.Width = oldWidth;
                        _plotData.Height = oldHeight;
                    }
                }
            }
        }

        private bool IsRightToLeftCulture
        { get { return presObj.ModelSource.IsRightToLeftCulture; } }

        private void AddEmbeddedScripts()
        {
            using (new TemporaryCultureSwitcher())
            {
                // isWebExport is true only when the DisableAdjustingSize flag is set, not for
                // every export mode. An empty selection colour is sent as an empty string.
                JObject paramters = new JObject {
                    {"varName", varName },
                    {"poID", _bg != null ? _bg.Id : string.Empty},
                    {"modalLevel", owner.PresentationManager.ModalLevel},
                    {"mainDiv", _mainDiv},
                    {"selectionOutlineColor", _plotData.SelectionOutlineColor != System.Drawing.Color.Empty? AlfaColorTranslator.ToHtml(_plotData.SelectionOutlineColor) : string.Empty},
                    {"selectionOutlineWidth", _plotData.SelectionOutlineWidth},
                    {"isWebExport", presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) ? true : false },
                };

                // Queues a line of the form varName = new SunrayDiagram({...}); with the
                // parameters serialized as a JSON object literal.
                string scr = string.Format("{0} = new SunrayDiagram({1});\n", varName, JsonConvert.SerializeObject(paramters));
                owner.AddContentObject("", null, scr);
            }
        }

        private void CreateDiagram(HtmlGenericControl mainContentDiv)
        {
            var svgDiv = mainContentDiv.CreateAttributedSVGControl();
            var conv = new SunrayDiagramGraphicsConverter(_bg, _mainDiv, null);
            conv.FillSVGContainer(svgDiv);
        }
    }
}
