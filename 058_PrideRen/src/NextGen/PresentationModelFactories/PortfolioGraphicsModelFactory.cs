/*
 * Turns a portfolio (bubble) chart into an HTML fragment plus client settings. Create checks the
 * control's presentation object, picks an output size, optionally enlarges the SVG coordinate
 * space while the portfolio is temporarily resized, and builds a PortfolioGraphicsModel.
 * CreatePortfolio lays out absolutely positioned axis, caption and corner panels around one SVG
 * panel, choosing among background, standard and quadrant arrangements. RenderSvgPanel then draws,
 * in order, the clip path, the zone grid or designed background, polyline overlays and the
 * bubbles, all in a content space of contentWidth by contentHeight that the viewBox stretches onto
 * the panel. Element ids, sizes, helpers and the id counter live in instance fields that Create
 * rewrites on every call, so the private render methods depend on Create having set them first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Html;
using MibeNor.Model.Response;
using MibeNor;
using PrideRen.Model;
using PrideRen.Infrastructure;
using PrideRen.PortfolioElements;
using System.Linq;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Builds the client model for an AlfaControl whose presentation object is
    /// AlfaPresentationBusinessGraphics holding AlfaPortfolioGraphics; any other combination makes
    /// Create throw.
    /// </summary>
    public class PortfolioGraphicsModelFactory : AlfaPresObjectModelFactory
    {
        /// <summary>
        /// Supplies the whole response when the portfolio reports IsEmpty, replacing the chart
        /// markup.
        /// </summary>
        private readonly NoDataPresentationObjectFactory _noDataFactory;
        /// <summary>
        /// Receives every bubble's center, shape and SVG element during AddBubbles and afterwards
        /// places all item labels in one call, so it needs the full item set before PlaceLabels.
        /// </summary>
        private readonly BusinessGraphicsLabelsPlacementHelper _bgLabelsPlacementHelper;

        /// <summary>
        /// Element ids, all filled in Create from the presentation object id; the render methods
        /// stamp them onto the panels, and MainDiv is handed to the client.
        /// </summary>
        private string mainDiv = "";
        private string yPanel = "";
        private string contentPanel = "";
        private string svgPanel = "";
        private string dummyPanel = "";
        private string xPanel = "";

        /// <summary>
        /// Ids of the corner block and top band used only by the quadrant layouts.
        /// </summary>
        private string dummyTopPanel = "";
        private string qTopPanel = "";

        /// <summary>
        /// Id of the SVG group that AddBubbles fills with items and later hands to the label
        /// helper.
        /// </summary>
        private string bubblesGroup = "";

        /// <summary>
        /// Base height in pixels of the axis bands; CreatePortfolio starts the top, bottom and
        /// legend heights from it, and it is also sent to the client with maxTextHeight and
        /// offMargin.
        /// </summary>
        private int minTextHeight = 40;
        private int maxTextHeight = 100;
        private int offMargin = 20;
        /// <summary>
        /// Header caption padding and font size, written into the header div as pixel values.
        /// </summary>
        private const int captionPadding = 20;
        private const int captionFontSize = 13;
        /// <summary>
        /// Set only when Create takes the fitting branch; it then supplies the temporary portfolio
        /// size and the enlarged content space.
        /// </summary>
        private Size _fittedSize = Size.Empty;


        /// <summary>
        /// Cached by Create and read by every render method; they keep the values from the last
        /// call.
        /// </summary>
        private AlfaPresentationBusinessGraphics bg;
        private AlfaPortfolioGraphics portfolio;
        private AlfaPresentationObject presObj;

        /// <summary>
        /// Recreated per Create; RenderSvgPanel initializes it, AddBubbles registers each item with
        /// it and then asks it for link refs and trend line markup, so that order must hold.
        /// </summary>
        private PortfolioTrendLinesSvg trendLinesSvg;

        /// <summary>
        /// Outer pixel size that CreatePortfolio splits among the panels: the fitted size when
        /// fitting, otherwise the portfolio's own size.
        /// </summary>
        private int objectWidth;
        private int objectHeight;
        /// <summary>
        /// SVG user space in which grid, backgrounds, lines and bubbles are positioned; the viewBox
        /// maps it onto whatever pixel size the SVG panel gets. Both values stay equal, start at
        /// 1000, and are enlarged only for the duration of a fitting Create.
        /// </summary>
        private float contentWidth = 1000;
        private float contentHeight = 1000;
        /// <summary>
        /// Creates the shape object for each item in AddBubble; recreated per Create.
        /// </summary>
        private PortfolioItemShapeFactory itemShapeFactory;
        /// <summary>
        /// Counter behind NextElementId, seeded per Create with a non-negative random int; being a
        /// long, it keeps counting past int.MaxValue instead of wrapping.
        /// </summary>
        private long uniqueElementIdEnumerator;
        /// <summary>
        /// True only when Create resized the portfolio; the finally block uses it to decide whether
        /// to restore sizes.
        /// </summary>
        private bool _needResize = false;
        /// <summary>
        /// True when export disables size adjustment: the content div then gets an explicit pixel
        /// size and scrolling overflow, and no preferred size goes to the client.
        /// </summary>
        private bool bFixedSize = false;

        /// <summary>
        /// Hands the accessor and bar factories to the base class and keeps the no-data factory and
        /// label helper for Create and AddBubbles.
        /// </summary>
        public PortfolioGraphicsModelFactory(
            IAlfaPresentationManagerAccessor aPmAccessor,
            PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory,
            NoDataPresentationObjectFactory noDataFactory,
            BusinessGraphicsLabelsPlacementHelper bgLabelsPlacementHelper)
            : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
            _noDataFactory = noDataFactory;
            _bgLabelsPlacementHelper = bgLabelsPlacementHelper;
        }

        /// <summary>
        /// Validates the control in three steps, each throwing InvalidOperationException on
        /// failure, then produces either the no-data response or a PortfolioGraphicsModel whose
        /// HtmlContent is the generated panel markup. Any temporary portfolio resizing is undone in
        /// finally, whether building succeeds or throws.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            this.presObj = aControl.PresentationObject;
            if (presObj == null)
                throw new InvalidOperationException("Presentation object is null.");

            // The business graphics wrapper supplies the Id, Legend and Control used later; its
            // GraphicObject must be a portfolio.
            this.bg = presObj as AlfaPresentationBusinessGraphics;
            if (bg == null)
                throw new InvalidOperationException("Incorrect type of Presentation object.");

            this.portfolio = bg.GraphicObject as AlfaPortfolioGraphics;
            if (portfolio == null)
                throw new InvalidOperationException("Incorrect type of Graphics object.");

            if (portfolio != null)
            {
                // Fresh helpers per call, so items registered during an earlier rendering are not
                // carried into this one.
                trendLinesSvg = new PortfolioTrendLinesSvg(portfolio.TrendLines, null, false);
                itemShapeFactory = new PortfolioItemShapeFactory();
                // Random.Next returns a value from zero up to int.MaxValue minus one, so ids from
                // separate calls usually start at different numbers.
                uniqueElementIdEnumerator = new Random().Next();

                var settings = presObj.RenderSettings;
                // Fitting applies only when the export disables size adjustment and the settings
                // ask to fit; e.g. if GetFittedSize yields 1600x900, the panels are laid out for
                // 1600x900 and the portfolio is resized to it during rendering.
                if (presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && settings.FitToRenderingSize)
                {
                    _fittedSize = settings.GetFittedSize(portfolio.Width, portfolio.Height);
                    this.objectWidth = _fittedSize.Width;
                    this.objectHeight = _fittedSize.Height;
                    this._needResize = true;
                }
                else
                {
                    this.objectWidth = portfolio.Width;
                    this.objectHeight = portfolio.Height;
                    this._needResize = false;
                }

            }

            // Checked after the size choice but before any portfolio property is changed, so
            // returning here needs no restore.
            if (portfolio.IsEmpty)
                return _noDataFactory.Create(aControl);

            // Saved so the finally block can put the portfolio and content space back after a
            // fitting render.
            var origWidth = portfolio.Width;
            var origHeight = portfolio.Height;
            var originalContentWidth = contentWidth;

            try
            {
                if (this._needResize)
                {
                    portfolio.Width = _fittedSize.Width;
                    portfolio.Height = _fittedSize.Height;
                    // Content space becomes square at the largest of fitted width, fitted height
                    // and the current value: fitted 1600x900 with 1000 gives 1600x1600, while
                    // fitted 800x600 keeps 1000x1000.
                    contentWidth = contentHeight = Math.Max(Math.Max(_fittedSize.Width, _fittedSize.Height), contentWidth);
                }
                // Runs after the temporary size is applied and before any markup is generated.
                portfolio.PreRender();
                // All ids share the prefix presObj.Id + "_cnt"; an Id of "po1" gives
                // "po1_cnt_svg", "po1_cnt_x" and so on.
                mainDiv = presObj.Id + "_cnt";
                contentPanel = mainDiv + "_content";
                yPanel = mainDiv + "_y";
                svgPanel = mainDiv + "_svg";
                dummyPanel = mainDiv + "_dummy";
                xPanel = mainDiv + "_x";
                dummyTopPanel = mainDiv + "_dummytop";
                qTopPanel = mainDiv + "_qtop";

                bubblesGroup = mainDiv + "_bubbles";

                // Must be set before CreatePortfolio, which chooses the div classes and sizing
                // from it.
                bFixedSize = presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize);

                // The whole panel tree is built into one detached div, serialized below into
                // HtmlContent.
                HtmlGenericControl div = new HtmlGenericControl("div");
                CreatePortfolio(div);

                // For any export mode the portfolio records the size it was rendered at, which is
                // the fitted size while resized.
                if (presObj.RenderForWebExport != WebExportRenderingOptions.None)
                {
                    portfolio.ActualRenderedSize = new System.Drawing.Size(portfolio.Width, portfolio.Height);
                }




                // Background portfolios report "square" even when QuadrantLayout is set, since the
                // later check overrides.
                var layoutType = "std";
                if (portfolio.QuadrantLayout)
                    layoutType = "quad";
                if (portfolio is BackgroundPortfolioGraphics)
                    layoutType = "square";

                // Preferred size stays null in fixed-size mode, leaving sizing to the explicit
                // pixel styles on the content div.
                int? preferredWidth = null;
                int? preferredHeight = null;
                if (!this.bFixedSize)
                {
                    preferredWidth = portfolio.Width;
                    preferredHeight = portfolio.Height;
                }

                // SelectionOutlineColor is empty text when no color is set; animation is enabled
                // only for non-export rendering; the two server events are sent as enum names.
                PortfolioGraphicsControlDataModel controlData = new PortfolioGraphicsControlDataModel()
                {
                    PoId = bg.Id,
                    FixedSize = bFixedSize,
                    MainDiv = this.mainDiv,
                    SelectionOutlineColor = portfolio.SelectionOutlineColor != Color.Empty ? AlfaCore.AlfaColorTranslator.ToHtml(portfolio.SelectionOutlineColor) : string.Empty,
                    SelectionOutlineWidth = portfolio.SelectionOutlineWidth,
                    IsWebExport = presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize),
                    IsAnimationEnabled = presObj.IsAnimationEnabled && presObj.RenderForWebExport == WebExportRenderingOptions.None,
                    OffMargin = offMargin,
                    MinTextHeight = minTextHeight,
                    MaxTextHeight = maxTextHeight,
                    LayoutType = layoutType,
                    PreferredWidth = preferredWidth,
                    PreferredHeight = preferredHeight,
                    DrillDownServerEvent = PresentationEventType.DrillDown_Request.ToString(),
                    CommitSelectionServerEvent = PresentationEventType.CommitSelection.ToString()
                };

                // The SVG container is docked to fill with a one-unit inset on each side.
                PortfolioGraphicsModel portfolioModel = new PortfolioGraphicsModel()
                {
                    GraphicsType = "portfolio-graphics",
                    ControlData = controlData,
                    HtmlContent = div.GetOuterHtmlString(),
                    SvgContainerRectangle = new ControlRectangle()
                    {
                        Top = 1,
                        Bottom = 1,
                        Left = 1,
                        Right = 1,
                        Dock = "Fill"
                    }
                };

                // Common properties are applied before overflow is added to the model's Styles.
                SetCommonPresentationObjectProperties(portfolioModel, aControl);
                // Fixed-size content keeps its pixel size and scrolls; otherwise overflow is
                // hidden.
                portfolioModel.Styles.Add("overflow", this.bFixedSize ? "auto" : "hidden");

                return portfolioModel;
            }
            finally
            {
                // Runs once the model is built and also when an exception escapes, so the
                // portfolio and content space are back at their saved values once Create leaves.
                if (_needResize)
                {
                    portfolio.Width = origWidth;
                    portfolio.Height = origHeight;
                    contentWidth = contentHeight = originalContentWidth;
                }
            }

        }

        /// <summary>
        /// Fills the content div with panels placed in pixels inside objectWidth by objectHeight.
        /// Heights of the left strip, top band and bottom band are derived first, then one of the
        /// layouts is emitted; every panel is absolutely positioned, so their coordinates alone
        /// define the arrangement. All of it runs inside a TemporaryCultureSwitcher scope.
        /// </summary>
        private void CreatePortfolio(HtmlGenericControl aDiv)
        {
            using (var PrintGuard = new TemporaryCultureSwitcher(null))
            {
                // All three bands start at minTextHeight (40); a header adds 40 to the top band
                // and bubble legend text adds 40 to the bottom band, e.g. both present gives top
                // 80, bottom 80 and a left strip of 40.
                int bottomHeight = minTextHeight;
                int topHeight = bottomHeight;
                int bubbleSizeHeight = topHeight;

                aDiv.ID = contentPanel;
                aDiv.AddClass("pf-content-for-print");

                if (!bFixedSize)
                    aDiv.AddClass("pf-contentdiv");
                else
                {
                    aDiv.AddClass("pf-fixcontentdiv");
                    // Fixed size: the div takes the portfolio's current size, which is the fitted
                    // size during a fitting render.
                    aDiv.Style["width"] = portfolio.Width + "px";
                    aDiv.Style["height"] = portfolio.Height + "px";
                }

                // Right-to-left cultures get dir="ltr" on the content div, so its content is laid
                // out left to right.
                if (portfolio.PresentationObject.ModelSource.IsRightToLeftCulture)
                    aDiv.Attributes["dir"] = "ltr";

                // Legend arc image widths scale with the smaller side relative to 1000, never
                // below 1: a 500x400 portfolio gives 0.4, turning width 30 into 12.
                var prop = Math.Min(portfolio.Width, portfolio.Height) / 1000d;

                if (bg.Legend != null)
                    foreach (AlfaPOLegendArcItemDescr it in bg.Legend.Groups.SelectMany(g => g.Items).Where(it => it.Type == AlfaPOLegendItemType.ArcImage).Select(it => it.ArcItemDescr))
                        it.Width = Math.Max(1, (int)(it.Width * prop));

                // A non-empty header adds a caption div and grows the top band by 40 pixels.
                if (portfolio.Header.HasContent())
                {
                    HtmlGenericControl div3 = aDiv.CreateControl("div");
                    div3.AddClass("pf-header");
                    div3.Style["padding-bottom"] = captionPadding.ToString() + "px";
                    div3.Style["font-size"] = captionFontSize.ToString() + "px";
                    div3.InnerText = portfolio.Header.CleanInvalidXmlChars();
                    topHeight += 40;
                }

                // Bubble legend text needs an extra row in the bottom panel, so that band grows by
                // 40.
                if (portfolio.BubbleSizeLegendText.Count > 0)
                    bubbleSizeHeight += 40;

                // Background portfolios use the same placement as the standard layout below and
                // stop here.
                if (portfolio is BackgroundPortfolioGraphics)
                {
                    RenderYPanel(aDiv, 0, objectHeight - topHeight, objectHeight - topHeight, bottomHeight, true);
                    RenderXPanel(aDiv, bottomHeight, objectHeight - bubbleSizeHeight, objectWidth - bottomHeight, bubbleSizeHeight);
                    RenderDummyPanel(aDiv, 0, objectHeight - bubbleSizeHeight, bottomHeight, bubbleSizeHeight);
                    RenderSvgPanel(aDiv, bottomHeight, 0, objectWidth - bottomHeight, objectHeight - bubbleSizeHeight);
                    return;
                }
                var qLayout = portfolio.QuadrantLayout;
                if (!qLayout)
                {

                    #region standard layout

                    // Y panel at the bottom-left with the chart height as its width and the strip
                    // width as its height, and the pf-rotate class; for 600x500 with legend text
                    // and no header it sits at top 460, width 460, height 40.
                    RenderYPanel(aDiv, 0, objectHeight - topHeight, objectHeight - topHeight, bottomHeight, true);
                    // Same 600x500 case: X panel at left 40, top 420, 560x80; corner at 0,420,
                    // 40x80; SVG at 40,0, 560x420.
                    RenderXPanel(aDiv, bottomHeight, objectHeight - bubbleSizeHeight, objectWidth - bottomHeight, bubbleSizeHeight);
                    RenderDummyPanel(aDiv, 0, objectHeight - bubbleSizeHeight, bottomHeight, bubbleSizeHeight);
                    RenderSvgPanel(aDiv, bottomHeight, 0, objectWidth - bottomHeight, objectHeight - bubbleSizeHeight);


                    #endregion
                }
                else
                {
                    if (portfolio.YAxisName != "")
                    {
                        #region quadrant + yaxisname

                        // Quadrant layout with a Y axis name: the left strip holds a corner on top
                        // and the Y panel without zone columns below it, top and bottom bands
                        // carry the zone labels, and the SVG fills the middle between them.
                        RenderDummyTopPanel(aDiv, 0, 0, bottomHeight, topHeight);
                        // The Y panel spans from the top band's bottom to the bottom band's top:
                        // for objectHeight 500 with top 40 and bottom 40 it sits at top 460 with
                        // width 420.
                        RenderYPanel(aDiv, 0, objectHeight - bubbleSizeHeight, objectHeight - (topHeight + bubbleSizeHeight), bottomHeight, false);
                        // The top band skips its own caption row here because the left Y panel
                        // already shows the axis name.
                        RenderQTopPanel(aDiv, bottomHeight, 0, objectWidth - bottomHeight, topHeight, false);
                        RenderQBottomPanel(aDiv, bottomHeight, objectHeight - bubbleSizeHeight, objectWidth - bottomHeight, bubbleSizeHeight);
                        RenderDummyPanel(aDiv, 0, objectHeight - bubbleSizeHeight, bottomHeight, bubbleSizeHeight);
                        RenderSvgPanel(aDiv, bottomHeight, topHeight, objectWidth - bottomHeight, objectHeight - (topHeight + bubbleSizeHeight));

                        #endregion
                    }
                    else
                    {
                        #region quadrants without yaxisname

                        // Without a Y axis name the bands span the full width and the top band
                        // adds a caption row.
                        RenderQTopPanel(aDiv, 0, 0, objectWidth, topHeight, true);
                        RenderQBottomPanel(aDiv, 0, objectHeight - bubbleSizeHeight, objectWidth, bubbleSizeHeight);
                        RenderSvgPanel(aDiv, 0, topHeight, objectWidth, objectHeight - (topHeight + bubbleSizeHeight));

                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Builds the left axis panel as a table whose first row holds the axis caption with an
        /// arrow image spanning every zone column, followed by one cell per Y zone in list order.
        /// With bWithZones false or no zones, no column group or colspan is written and an empty
        /// row takes the zone row's place.
        /// </summary>
        private void RenderYPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight, bool bWithZones)
        {
            HtmlGenericControl div = aParent.CreateControl("div");
            div.ID = yPanel;
            div.AddClass("pf-rotate");
            div.Style["overflow"] = "hidden";
            div.Style["position"] = "absolute";
            div.Style["left"] = aLeft + "px";
            div.Style["top"] = aTop + "px";
            div.Style["width"] = aWidth + "px";
            div.Style["height"] = aHeight + "px";

            HtmlGenericControl table = div.CreateControl("table");
            table.AddClass("pf-table");
            table.Attributes["cellspacing"] = "0";
            table.Attributes["cellpadding"] = "0";

            int count = portfolio.YZones.Count;
            if (bWithZones && count > 0)
            {
                HtmlGenericControl group = table.CreateControl("colgroup");
                // Equal column widths through percent formatting, which multiplies by 100: three
                // zones give "33.3%", four give "25%".
                double percentage = 1d / count;
                for (int i = 0; i < count; i++)
                {
                    var s = percentage.ToString("0.#%");
                    group.CreateControl("col").Style["width"] = s;
                }
            }

            HtmlGenericControl tbody = table.CreateControl("tbody");

            HtmlGenericControl tr = tbody.CreateControl("tr");
            tr.AddClass("pf-arrow-row");
            HtmlGenericControl td = tr.CreateControl("td");
            td.AddClass("pf-ycaption");
            if (bWithZones && count > 0)
                td.Attributes["colspan"] = count.ToString();
            HtmlGenericControl div1 = td.CreateControl("div");
            div1.AddClass("pf-arrow-div");
            HtmlGenericControl span = div1.CreateControl("span");
            span.AddClass("pf-arrow-span");
            span.InnerText = portfolio.YAxisName.CleanInvalidXmlChars();
            HtmlGenericControl div2 = td.CreateControl("div");
            div2.AddClass("pf-arrow-image");

            if (bWithZones && count > 0)
            {
                tr = tbody.CreateControl("tr");
                tr.AddClass("pf-row");
                for (int i = 0; i < count; i++)
                {
                    td = tr.CreateControl("td");
                    td.AddClass("pf-ysegment");
                    HtmlGenericControl s = td.CreateControl("small");
                    s.InnerText = portfolio.YZones[i].CleanInvalidXmlChars();
                }

            }
            else
            {
                tr = tbody.CreateControl("tr");
                tr.AddClass("pf-empty-row");
            }
        }

        /// <summary>
        /// Builds the bottom axis panel: zone labels first, then the X axis caption row or an empty
        /// row, then the bubble legend row when legend text exists. Column widths split evenly;
        /// with no X zones the ratio is infinite but no column is written.
        /// </summary>
        private void RenderXPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
        {
            HtmlGenericControl div = aParent.CreateControl("div");
            div.ID = xPanel;
            div.Style["overflow"] = "hidden";
            div.Style["position"] = "absolute";
            div.Style["left"] = aLeft + "px";
            div.Style["top"] = aTop + "px";
            div.Style["width"] = aWidth + "px";
            div.Style["height"] = aHeight + "px";

            HtmlGenericControl table = div.CreateControl("table");
            table.AddClass("pf-table");
            table.Attributes["cellspacing"] = "0";
            table.Attributes["cellpadding"] = "0";

            HtmlGenericControl group = table.CreateControl("colgroup");
            int count = portfolio.XZones.Count;
            double percentage = 1d / count;
            for (int i = 0; i < count; i++)
            {
                var s = percentage.ToString("0.#%");
                group.CreateControl("col").Style["width"] = s;
            }

            HtmlGenericControl tbody = table.CreateControl("tbody");

            HtmlGenericControl tr = tbody.CreateControl("tr");
            tr.AddClass("pf-row");
            for (int i = 0; i < count; i++)
            {
                HtmlGenericControl td = tr.CreateControl("td");
                td.AddClass("pf-xsegment");
                HtmlGenericControl s = td.CreateControl("small");
                s.InnerText = portfolio.XZones[i].CleanInvalidXmlChars();
            }
            // The caption row spans every zone column; an empty X axis name leaves an empty
            // placeholder row instead.
            if (portfolio.XAxisName != "")
            {
                tr = tbody.CreateControl("tr");
                tr.AddClass("pf-arrow-row");
                HtmlGenericControl td = tr.CreateControl("td");
                td.AddClass("pf-ycaption");
                td.Attributes["colspan"] = count.ToString();
                HtmlGenericControl div1 = td.CreateControl("div");
                div1.AddClass("pf-arrow-div");
                HtmlGenericControl span = div1.CreateControl("span");
                span.AddClass("pf-arrow-span");
                span.InnerText = portfolio.XAxisName.CleanInvalidXmlChars();
                HtmlGenericControl div2 = td.CreateControl("div");
                div2.AddClass("pf-arrow-image");
            }
            else
            {
                tr = tbody.CreateControl("tr");
                tr.AddClass("pf-empty-row");
            }
            if (portfolio.BubbleSizeLegendText.Count > 0)
            {
                CreateBubbleLegendRow(tbody, count);
            }
        }

        /// <summary>
        /// Adds one 50px row spanning aCount columns that holds the optional power axis caption
        /// followed by one sample per legend entry, each paired with a pf-bubble size class chosen
        /// by GetBubbleCaptions.
        /// </summary>
        private void CreateBubbleLegendRow(HtmlGenericControl aTBody, int aCount)
        {

            if (portfolio.BubbleSizeLegendText.Count > 0)
            {
                HtmlGenericControl tr = aTBody.CreateControl("tr");
                tr.AddClass("pf-row pf-brow");
                tr.Style["height"] = "50px";
                HtmlGenericControl td = tr.CreateControl("td");
                td.Attributes["colspan"] = aCount.ToString();
                HtmlGenericControl wrapper = td.CreateControl("div");
                wrapper.AddClass("pf-bwrapper");
                // The power axis caption is suffixed with " :" and precedes the samples.
                if (portfolio.PowerAxisName != "")
                {
                    HtmlGenericControl div = wrapper.CreateControl("div");
                    div.AddClass("pf-bitemwrapper");
                    HtmlGenericControl div1 = div.CreateControl("div");
                    div1.AddClass("pf-empty1");
                    HtmlGenericControl span = div.CreateControl("span");
                    span.AddClass("pf-bsl-cap");
                    span.InnerText = portfolio.PowerAxisName.CleanInvalidXmlChars() + " :";
                }

                AlfaStrArray captions = new AlfaStrArray();
                AlfaStrArray bubblesizes = new AlfaStrArray();
                GetBubbleCaptions(portfolio.BubbleSizeLegendText, captions, bubblesizes);

                // bubblesizes is indexed by caption position, so both lists must have the same
                // count.
                for (int i = 0; i < captions.Count; i++)
                {
                    HtmlGenericControl div = wrapper.CreateControl("div");
                    div.AddClass("pf-bitemwrapper");
                    HtmlGenericControl div2 = div.CreateControl("div");
                    // The size suffix becomes part of the class name, e.g. "pf-bubble11".
                    div2.AddClass("pf-bubble" + bubblesizes[i]);
                    HtmlGenericControl span = div.CreateControl("span");
                    span.AddClass("pf-bsl");
                    span.InnerText = captions[i].CleanInvalidXmlChars();
                }
            }
        }

        /// <summary>
        /// Reduces the legend texts to at most five captions and pairs them with growing size
        /// classes: one to five entries keep their text and receive a fixed size list of equal
        /// length, more than five keep the first three and last two, e.g. a..g gives a, b, c, f, g.
        /// Zero entries would fall to the default branch; the only caller checks Count first.
        /// </summary>
        private void GetBubbleCaptions(AlfaStrArray original, AlfaStrArray captions, AlfaStrArray bubbleSizes)
        {

            switch (original.Count)
            {
                case 1:
                    captions.Add(original);
                    bubbleSizes.Add(new AlfaStrArray("11", ','));
                    return;
                case 2:
                    captions.Add(original);
                    bubbleSizes.Add(new AlfaStrArray("5,17", ','));
                    return;
                case 3:
                    captions.Add(original);
                    bubbleSizes.Add(new AlfaStrArray("5,11,17", ','));
                    return;
                case 4:
                    captions.Add(original);
                    bubbleSizes.Add(new AlfaStrArray("5,9,13,17", ','));
                    return;
                case 5:
                    captions.Add(original);
                    bubbleSizes.Add(new AlfaStrArray("5,9,11,13,17", ','));
                    return;
                default:
                    captions.Add(original[0]);
                    captions.Add(original[1]);
                    captions.Add(original[2]);
                    captions.Add(original[original.Count - 2]);
                    captions.Add(original[original.Count - 1]);
                    bubbleSizes.Add(new AlfaStrArray("5,9,11,13,17", ','));
                    return;
            }
        }

        /// <summary>
        /// Empty corner block at the bottom-left where the Y strip meets the X band, styled by
        /// pf-dummy-panel.
        /// </summary>
        private void RenderDummyPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
        {
            HtmlGenericControl div = aParent.CreateControl("div");
            div.ID = dummyPanel;
            div.Style["position"] = "absolute";
            div.Style["left"] = aLeft + "px";
            div.Style["top"] = aTop + "px";
            div.Style["width"] = aWidth + "px";
            div.Style["height"] = aHeight + "px";
            div.AddClass("pf-dummy-panel");
        }

        /// <summary>
        /// Empty top-left corner block in the quadrant layout with a Y axis name; unlike the bottom
        /// corner it gets no class.
        /// </summary>
        private void RenderDummyTopPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
        {
            HtmlGenericControl div = aParent.CreateControl("div");
            div.ID = dummyTopPanel;
            div.Style["position"] = "absolute";
            div.Style["left"] = aLeft + "px";
            div.Style["top"] = aTop + "px";
            div.Style["width"] = aWidth + "px";
            div.Style["height"] = aHeight + "px";
        }

        /// <summary>
        /// Top band for quadrant layouts: columns split evenly over the X zones, an optional
        /// caption row holding the Y axis name across all columns, then one pf-ysegment cell per X
        /// zone.
        /// </summary>
        private void RenderQTopPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight, bool bWithYAxisName)
        {
            HtmlGenericControl div = aParent.CreateControl("div");
            div.ID = qTopPanel;
            div.Style["overflow"] = "hidden";
            div.Style["position"] = "absolute";
            div.Style["left"] = aLeft + "px";
            div.Style["top"] = aTop + "px";
            div.Style["width"] = aWidth + "px";
            div.Style["height"] = aHeight + "px";

            HtmlGenericControl table = div.CreateControl("table");
            table.AddClass("pf-table");
            table.Attributes["cellspacing"] = "0";
            table.Attributes["cellpadding"] = "0";

            HtmlGenericControl group = table.CreateControl("colgroup");
            int count = portfolio.XZones.Count;
            double percentage = 1d / count;
            for (int i = 0; i < count; i++)
            {

                var s = percentage.ToString("0.#%");
                group.CreateControl("col").Style["width"] = s;
            }

            HtmlGenericControl tbody = table.CreateControl("tbody");

            HtmlGenericControl tr = null;
            if (bWithYAxisName)
            {
                tr = tbody.CreateControl("tr");
                tr.AddClass("pf-row");
                HtmlGenericControl td1 = tr.CreateControl("td");
                td1.AddClass("pf-ycaption");
                td1.Attributes["colspan"] = count.ToString();
                td1.CreateControl("span").InnerText = portfolio.YAxisName.CleanInvalidXmlChars();
            }

            tr = tbody.CreateControl("tr");
            tr.AddClass("pf-row");
            for (int i = 0; i < count; i++)
            {
                HtmlGenericControl td = tr.CreateControl("td");
                td.AddClass("pf-ysegment");
                HtmlGenericControl s = td.CreateControl("small");
                s.InnerText = portfolio.XZones[i].CleanInvalidXmlChars();
            }
        }

        /// <summary>
        /// Bottom band for quadrant layouts. It reuses the xPanel id, which stays unique because
        /// the quadrant branches never call RenderXPanel. Columns follow the Y zones, each labelled
        /// in a pf-xsegment cell, then come the X axis caption or an empty row and, when legend
        /// text exists, the bubble legend row.
        /// </summary>
        private void RenderQBottomPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
        {
            HtmlGenericControl div = aParent.CreateControl("div");
            div.ID = xPanel;
            div.Style["overflow"] = "hidden";
            div.Style["position"] = "absolute";
            div.Style["left"] = aLeft + "px";
            div.Style["top"] = aTop + "px";
            div.Style["width"] = aWidth + "px";
            div.Style["height"] = aHeight + "px";

            HtmlGenericControl table = div.CreateControl("table");
            table.AddClass("pf-table");
            table.Attributes["cellspacing"] = "0";
            table.Attributes["cellpadding"] = "0";

            HtmlGenericControl group = table.CreateControl("colgroup");
            int count = portfolio.YZones.Count;
            double percentage = 1d / count;
            for (int i = 0; i < count; i++)
            {

                var s = percentage.ToString("0.#%");
                group.CreateControl("col").Style["width"] = s;
            }

            HtmlGenericControl tbody = table.CreateControl("tbody");

            HtmlGenericControl tr = null;
            {
                tr = tbody.CreateControl("tr");
                tr.AddClass("pf-row");
                for (int i = 0; i < count; i++)
                {
                    HtmlGenericControl td = tr.CreateControl("td");
                    td.AddClass("pf-xsegment");
                    HtmlGenericControl s = td.CreateControl("small");
                    s.InnerText = portfolio.YZones[i].CleanInvalidXmlChars();
                }
                if (portfolio.XAxisName != "")
                {
                    tr = tbody.CreateControl("tr");
                    tr.AddClass("pf-arrow-row");
                    HtmlGenericControl td = tr.CreateControl("td");
                    td.AddClass("pf-ycaption");
                    td.Attributes["colspan"] = count.ToString();
                    HtmlGenericControl div1 = td.CreateControl("div");
                    div1.AddClass("pf-arrow-div");
                    HtmlGenericControl span = div1.CreateControl("span");
                    span.AddClass("pf-arrow-span");
                    span.InnerText = portfolio.XAxisName.CleanInvalidXmlChars();
                    HtmlGenericControl div2 = td.CreateControl("div");
                    div2.AddClass("pf-arrow-image");
                }
                else
                {
                    tr = tbody.CreateControl("tr");
                    tr.AddClass("pf-empty-row");
                }
            }
            if (portfolio.BubbleSizeLegendText.Count > 0)
            {
                CreateBubbleLegendRow(tbody, count);
            }
        }

        /// <summary>
        /// Creates the SVG panel at the given pixel box; the viewBox keeps drawing in content units
        /// and preserveAspectRatio none stretches each axis independently, so a 1000x1000 space
        /// fills a 560x420 panel exactly. Children are appended in painting order: defs, grid,
        /// lines, bubbles, with later elements drawn over earlier ones.
        /// </summary>
        private void RenderSvgPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
        {
            HtmlGenericControl svg = aParent.CreateAttributedSVGControl();
            svg.ID = svgPanel;
            svg.AddClass("pf-svg");
            svg.Style["position"] = "absolute";
            svg.Style["left"] = aLeft + "px";
            svg.Style["top"] = aTop + "px";
            svg.Style["width"] = aWidth + "px";
            svg.Style["height"] = aHeight + "px";
            svg.Attributes["viewbox"] = "0 0 " + contentWidth + " " + contentHeight;
            svg.Attributes["zoomAndPan"] = "disable";
            svg.Attributes["preserveAspectRatio"] = "none";
            // Init precedes AddBubbles, which registers items with the helper and asks it for
            // markup.
            trendLinesSvg.Init();
            this.AddDefs(svg);
            this.AddGrid(svg);
            this.AddLines(svg);
            this.AddBubbles(svg);

        }

        /// <summary>
        /// Clip rectangle covering the whole content space, referenced as url(#gClip) by the grid
        /// group and every bubble group so nothing paints outside it.
        /// </summary>
        private void AddClipPath(HtmlGenericControl aParent)
        {
            HtmlGenericControl clip = aParent.CreateControl("clipPath");
            clip.ID = "gClip";
            HtmlGenericControl rect = clip.CreateControl("rect");
            rect.Attributes["x"] = "0";
            rect.Attributes["y"] = "0";
            rect.Attributes["width"] = contentWidth.ToString();
            rect.Attributes["height"] = contentHeight.ToString();
        }

        /// <summary>
        /// Wraps the clip path in a defs element so it is only referenced, not painted itself.
        /// </summary>
        private void AddDefs(HtmlGenericControl aParent)
        {
            HtmlGenericControl defs = aParent.CreateControl("defs");
            this.AddClipPath(defs);
        }

        /// <summary>
        /// Paints a full-size background rect, with DefaultBackColor when set and the pf-svg-back
        /// class otherwise, then either the designed background or the zone grid into one clipped
        /// group. The rect is always the group's first child, which AddDesignedBackground relies on
        /// when reordering.
        /// </summary>
        private void AddGrid(HtmlGenericControl aParent)
        {
            HtmlGenericControl clipgroup = aParent.CreateControl("g");
            clipgroup.Attributes["clip-path"] = "url(#gClip)";

            HtmlGenericControl backRect = clipgroup.CreateControl("rect");
            backRect.Attributes["x"] = "0";
            backRect.Attributes["y"] = "0";
            backRect.Attributes["width"] = contentWidth.ToString();
            backRect.Attributes["height"] = contentHeight.ToString();
            if (portfolio.DefaultBackColor != Color.Empty)
                backRect.Attributes["fill"] = AlfaCore.AlfaColorTranslator.ToHtml(portfolio.DefaultBackColor);
            else
                backRect.AddClass("pf-svg-back");

            if (portfolio is BackgroundPortfolioGraphics)
                this.AddDesignedBackground(clipgroup);
            else
                this.AddStandardGrid(clipgroup);
        }

        private void AddStandardGrid(HtmlGenericControl aGroup)
        {
            HtmlGenericControl control = null;

            // Integer cell sizes: 1000 units over 3 X zones gives 333 each.
            int xInt = (int)contentWidth / portfolio.XZones.Count;
            int yInt = (int)contentHeight / portfolio.YZones.Count;

            // Row i maps bottom-up, so YZones[0] is the lowest band: with 4 Y zones and yInt 250,
            // i = 0 gives y 750.
            for (int i = 0; i < portfolio.YZones.Count; i++)
                for (int j = 0; j < portfolio.XZones.Count; j++)
                {
                    string zoneColor = "";
                    // ZoneColors is indexed [row][column] and may be null or short; a missing
                    // entry leaves zoneColor empty.
                    if (portfolio.ZoneColors != null && i >= 0 && i < portfolio.ZoneColors.Length)
                    {
                        Color[] rowColors = portfolio.ZoneColors[i];
                        if (rowColors != null && j >= 0 && j < rowColors.Length)
                            zoneColor = AlfaCore.AlfaColorTranslator.ToHtml(rowColors[j]);
                    }

                    // A cell is drawn when it has an explicit color or lies on the even (i + j)
                    // checker; an explicit color is used as fill, otherwise the pf-svg-altzone
                    // class applies, and odd cells without a color show the background rect.
                    if (zoneColor != "" || (i + j) % 2 == 0)
                    {
                        int x = xInt * j;
                        int y = yInt * (portfolio.YZones.Count - 1 - i);
                        control = aGroup.CreateControl("rect");
                        if (zoneColor == "" && (i + j) % 2 == 0)
                            control.AddClass("pf-svg-altzone");
                        else
                            control.Attributes["fill"] = zoneColor;
                        control.Attributes["x"] = x.ToString();
                        control.Attributes["y"] = y.ToString();
                        control.Attributes["width"] = xInt.ToString();
                        control.Attributes["height"] = yInt.ToString();
                    }
                }

            for (int i = 1; i < portfolio.XZones.Count; i++)
            {
                // Interior grid lines only, half a unit past each cell boundary: 333.5 and 666.5
                // for three zones of 333.
                double x = 0.5 + xInt * i;
                HtmlGenericControl line = aGroup.CreateControl("line");
                line.AddClass("pf-svg-gridline");
                line.Attributes["x1"] = x.ToString();
                line.Attributes["y1"] = "0";
                line.Attributes["x2"] = x.ToString();
                line.Attributes["y2"] = contentHeight.ToString();
            }

            for (int i = 1; i < portfolio.YZones.Count; i++)
            {
                double y = 0.5 + yInt * i;
                HtmlGenericControl line = aGroup.CreateControl("line");
                line.AddClass("pf-svg-gridline");
                line.Attributes["x1"] = "0";
                line.Attributes["y1"] = y.ToString();
                line.Attributes["x2"] = contentWidth.ToString();
                line.Attributes["y2"] = y.ToString();
            }

        }

        /// <summary>
        /// Draws fan-shaped color bands anchored at a content corner, one fan per color range. Each
        /// range's MinValue maps to an x position on the X scale, giving a radius from the anchor
        /// corner; the range's colors split the 90 degrees of the fan evenly. Wave draws circular
        /// sectors, NestedSquare draws the same angular sectors cut off by a square whose side is
        /// the radius.
        /// </summary>
        private void AddDesignedBackground(HtmlGenericControl aGroup)
        {
            BackgroundPortfolioGraphics back = (BackgroundPortfolioGraphics)portfolio;
            if (back.BackInfo.Type == BackgroundPortfolioType.CheckerBoard)
            {
                this.AddCheckerBoardBackground(aGroup);
                return;
            }

            BackgroundPortfolioInfo bgInfo = back.BackInfo;
            int rangeCount = bgInfo.Range.Count;

            // Absolute X span used to scale range values onto the content width.
            double dx = Math.Abs(portfolio.MaxX - portfolio.MinX);

            for (int k = 0; k < rangeCount; k++)
            {
                ChartColorRange range = bgInfo.Range[k];
                double value = range.MinValue;

                // With MinX 0, MaxX 100, contentWidth 1000 and MinValue 40, realX is 400 and
                // realY, its mirror on the diagonal, 600.
                double realX = (0 + (value - portfolio.MinX) * ((contentWidth) / dx));
                double realY = (contentHeight - 0 - realX);

                int colorCount = range.Colors.Count;

                // Each color gets an equal angle: three colors give 30 degrees, so Left2Right
                // wedges run 90 to 60, 60 to 30 and 30 to 0.
                double colorStep = 90d / (colorCount);
                AlfaDRect rect = AlfaDRect.Empty;
                AlfaDPoint pt = AlfaDPoint.Empty;
                double radius = 0;
                double angle = 90;
                string arcFlags = "";
                AlfaDPoint connPoint = AlfaDPoint.Empty;
                // Left2Right anchors at the bottom-left corner with radius realX and the square
                // from (0, realY) of side realX, whose top-right corner lies on the 45 degree
                // diagonal; Right2Left anchors at the top-right corner with radius contentWidth
                // minus realX, angles counting down from 270, and its corner at the square's
                // bottom-left. Any other orientation leaves these empty.
                if (bgInfo.Orientation == BackgroundPortfolioOrientation.Left2Right)
                {
                    rect = new AlfaDRect(0, realY, realX, realX);
                    pt = new AlfaDPoint(0, contentHeight);
                    radius = realX;
                    angle = 90;
                    arcFlags = "0,1";
                    connPoint = rect.TopRight;
                }
                if (bgInfo.Orientation == BackgroundPortfolioOrientation.Right2Left)
                {
                    rect = new AlfaDRect(realX, 0, contentWidth - realX, contentWidth - realX);
                    pt = new AlfaDPoint(contentWidth, 0);
                    radius = contentWidth - realX;
                    angle = 270;
                    arcFlags = "0,0";
                    connPoint = rect.BottomLeft;
                }

                for (int ri = 0; ri < range.Colors.Count; ri++)
                {
                    double startAngle = angle - colorStep * ri;
                    double endAngle = angle - colorStep * (ri + 1);

                    string d = "";
                    switch (bgInfo.Type)
                    {
                        case BackgroundPortfolioType.Wave:
                            // Sector path: anchor, line to the start point, arc of the given
                            // radius to the end point, close. For Right2Left the two points swap
                            // so sweep flag 0 still traces the arc between them.
                            AlfaDPoint p1 = pt.GetLinePoint(startAngle, radius);
                            AlfaDPoint p2 = pt.GetLinePoint(endAngle, radius);
                            if (bgInfo.Orientation == BackgroundPortfolioOrientation.Right2Left)
                            {
                                AlfaDPoint t = p1;
                                p1 = p2;
                                p2 = t;
                            }
                            d = "M " + pt.ToXmlString();
                            d += " L " + p1.ToXmlString();
                            d += " A  " + XmlConvert.ToString(radius) + "," + XmlConvert.ToString(radius) + " 0 " + arcFlags + " " + p2.ToXmlString();
                            d += " Z";
                            break;
                        case BackgroundPortfolioType.NestedSquare:
                            // Points where the wedge's two rays cross the square's edges; when the
                            // wedge spans the diagonal (angle minus 45), the path also turns
                            // through the square's corner, e.g. the 60 to 30 wedge in Left2Right.
                            AlfaDPoint p3 = GetConnectionPoint(startAngle, rect, bgInfo.Orientation);
                            AlfaDPoint p4 = GetConnectionPoint(endAngle, rect, bgInfo.Orientation);
                            d = "M " + pt.ToXmlString();
                            d += " L " + p3.ToXmlString();
                            if (startAngle > angle - 45 && endAngle < angle - 45)
                                d += " L " + connPoint.ToXmlString();
                            d += " L " + p4.ToXmlString();
                            d += " Z";
                            break;

                    }



                    HtmlGenericControl item = aGroup.CreateControl("path");
                    item.AddClass("pf-svg-gridline");
                    item.Attributes["d"] = d;
                    // The color falls back to the portfolio's DefaultBackColor and then to white.
                    Color color = range.Colors[ri].Color;
                    if (color == Color.Empty)
                    {
                        color = back.DefaultBackColor;
                    }
                    if (color != Color.Empty)
                    {
                        item.Attributes["fill"] = AlfaCore.AlfaColorTranslator.ToHtml(color);
                    }else
                    {
                        item.Attributes["fill"] = "white";
                    }
                }
            }
            // The group now holds the background rect followed by the paths in creation order. For
            // Left2Right the rect stays first and all paths are reversed, so the last range's
            // wedges are painted first; with ranges in increasing MinValue the largest fans sit
            // underneath and smaller ones remain visible, which Right2Left gets from the original
            // order since its radius shrinks as MinValue grows.
            if (bgInfo.Orientation == BackgroundPortfolioOrientation.Left2Right)
            {
                HtmlGenericControl[] controls = new HtmlGenericControl[aGroup.Controls.Count];
                aGroup.Controls.CopyTo(controls, 0);
                aGroup.Controls.Clear();
                aGroup.Controls.Insert(0, controls[0]);
                int i = controls.Length - 1;
                int j = 1;
                while (i >= 1)
                {
                    aGroup.Controls.Insert(j, controls[i]);
                    i--;
                    j++;
                }
            }
        }

        /// <summary>
        /// Splits the content into a grid whose column and row boundaries are the mapped MinValue
        /// of each range, with rows mirrored about the diagonal, and colors each cell from the
        /// first color of one range chosen by the cell's diagonal position.
        /// </summary>
        private void AddCheckerBoardBackground(HtmlGenericControl aGroup)
        {
            BackgroundPortfolioInfo bgInfo = ((BackgroundPortfolioGraphics)portfolio).BackInfo;
            int rangeCount = bgInfo.Range.Count;

            double dx = Math.Abs(portfolio.MaxX - portfolio.MinX);

            // Boundary arrays padded with the content edges: MinX 0, MaxX 100, content 1000 and
            // MinValues 30 and 60 give x positions 0, 300, 600, 1000 and y positions 1000, 700,
            // 400, 0.
            double[] realXPos = new double[rangeCount + 2];
            double[] realYPos = new double[rangeCount + 2];

            for (int k = 0; k < rangeCount; k++)
            {
                ChartColorRange range = bgInfo.Range[k];
                double value = range.MinValue;

                double realX = (0 + (value - portfolio.MinX) * ((contentWidth) / dx));
                double realY = (contentHeight - 0 - realX);

                realXPos[k + 1] = realX;
                realYPos[k + 1] = realY;
            }

            realXPos[0] = 0;
            realYPos[0] = contentHeight;
            realXPos[rangeCount + 1] = 0 + contentWidth;
            realYPos[rangeCount + 1] = 0;

            // Left2Right: cell (i, j) uses range i + j while that index exists and
            // DefaultBackColor beyond it, so cells on each anti-diagonal share a color; with two
            // ranges, (0,0) uses range 0, (0,1) and (1,0) range 1, and every cell with i + j of 2
            // or more the default color.
            if (bgInfo.Orientation == BackgroundPortfolioOrientation.Left2Right)
            {
                for (int i = 0; i < rangeCount + 1; i++)
                {
                    Color color = Color.Empty;
                    int ynum = i;
                    for (int j = 0; j < rangeCount + 1; j++)
                    {
                        if (ynum < rangeCount)
                        {
                            color = bgInfo.Range[ynum].Colors[0].Color;
                        }
                        else
                        {
                            color = portfolio.DefaultBackColor;
                        }
                        this.CreateCheckerBoardPath(aGroup, realXPos, realYPos, i, j, color);
                        ynum++;
                    }
                }
                return;
            }
            // Right2Left walks columns rangeCount down to 1 and rows rangeCount down to 0, with
            // range index x + j - rangeCount; indices outside the range list use DefaultBackColor.
            if (bgInfo.Orientation == BackgroundPortfolioOrientation.Right2Left)
            {
                for (int x = rangeCount; x >= 1; x--)
                {
                    Color color = Color.Empty;
                    int ynum = x;
                    for (int j = rangeCount; j >= 0; j--)
                    {
                        if (ynum < rangeCount && ynum >= 0)
                        {
                            color = bgInfo.Range[ynum].Colors[0].Color;
                        }
                        else
                        {
                            color = portfolio.DefaultBackColor;
                        }
                        this.CreateCheckerBoardPath(aGroup, realXPos, realYPos, x, j, color);
                        ynum--;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Draws the cell between x boundaries i and i + 1 and y boundaries yIndex + 1 and yIndex,
        /// e.g. cell (0, 0) from the arrays above spans x 0 to 300 and y 700 to 1000. Cells clamped
        /// to zero width or height produce nothing.
        /// </summary>
        private void CreateCheckerBoardPath(HtmlGenericControl aGroup, double[] realXPos, double[] realYPos, int i, int yIndex, Color aColor)
        {
            string path = "";
            AlfaDPoint tlp = new AlfaDPoint(realXPos[i], realYPos[yIndex + 1]);
            AlfaDPoint brp = new AlfaDPoint(realXPos[i + 1], realYPos[yIndex]);
            AlfaDRect rect = NormalizeAndReduce(tlp, brp);
            if (rect.Width == 0 || rect.Height == 0)
            {
                return;
            }
            path = "M " + rect.BottomLeft.ToXmlString();
            path += " L " + rect.TopLeft.ToXmlString();
            path += " L " + rect.TopRight.ToXmlString();
            path += " L " + rect.BottomRight.ToXmlString();
            path += " Z";
            HtmlGenericControl item = aGroup.CreateControl("path");
            item.AddClass("pf-svg-gridline");
            item.Attributes["d"] = path;
            if (aColor != Color.Empty)
            {
                item.Attributes["fill"] = AlfaCore.AlfaColorTranslator.ToHtml(aColor);
            }
            else
            {
                item.Attributes["fill"] = "white";
            }
        }

        /// <summary>
        /// Builds the rectangle from the two corners, normalizes it and clamps each edge into the
        /// content space, e.g. a right edge at 1200 becomes 1000. Range values outside MinX..MaxX
        /// therefore shrink cells, possibly to zero size.
        /// </summary>
        private AlfaDRect NormalizeAndReduce(AlfaDPoint tlp, AlfaDPoint brp)
        {
            AlfaDRect rect = new AlfaDRect(tlp, brp);
            rect.Normalize();
            if (rect.Left < 0)
            {
                rect.Left = 0;
            }
            if (rect.Left > contentWidth)
            {
                rect.Left = contentWidth;
            }
            if (rect.Top < 0)
            {
                rect.Top = 0;
            }
            if (rect.Top > contentHeight)
            {
                rect.Top = contentHeight;
            }
            if (rect.Right < 0)
            {
                rect.Right = 0;
            }
            if (rect.Right > contentWidth)
            {
                rect.Right = contentWidth;
            }
            if (rect.Bottom < 0)
            {
                rect.Bottom = 0;
            }
            if (rect.Bottom > contentHeight)
            {
                rect.Bottom = contentHeight;
            }
            return rect;
        }

        /// <summary>
        /// Draws each portfolio line with at least two points as an unfilled SVG path directly in
        /// aParent, mapping data coordinates to content units with Y flipped so larger values sit
        /// higher. Lines with fewer points are skipped; a null list draws nothing.
        /// </summary>
        private void AddLines(HtmlGenericControl aParent)
        {
            if (portfolio.Lines == null)
            {

                return;
            }
            HtmlGenericControl clipgroup = aParent.CreateControl("g");
            double dx = portfolio.MaxX - portfolio.MinX;
            double dy = portfolio.MaxY - portfolio.MinY;

            // A zero or negative span becomes 1 so the scale factor stays finite.
            if (dx <= 0)
            {
                dx = 1;
            }
            if (dy <= 0)
            {
                dy = 1;
            }

            for (int lp = 0; lp < portfolio.Lines.Count; lp++)
            {
                AlfaPortfolioLine pt = portfolio.Lines[lp];
                if (pt.Points != null && pt.Points.Length >= 2)
                {
                    HtmlGenericControl line = aParent.CreateControl("path");
                    string dString = "";

                    // PointF is a struct, so p is a copy and the portfolio's stored points keep
                    // their data values.
                    PointF p = pt.Points[0];
                    p.X = (float)(0 + (p.X - portfolio.MinX) * ((contentWidth) / dx));
                    // Y inverts against the content height: MinY 0, MaxY 50, Y 10 and height 1000
                    // give 800.
                    p.Y = (float)(contentHeight - 0 - (p.Y - portfolio.MinY) * ((contentHeight) / dy));

                    // XmlConvert writes numbers in invariant form, so path data does not depend on
                    // the current culture.
                    dString = "M " + XmlConvert.ToString(p.X) + " " + XmlConvert.ToString(p.Y);
                    for (int i = 1; i < pt.Points.Length; i++)
                    {
                        p = pt.Points[i];
                        p.X = (float)(0 + (p.X - portfolio.MinX) * ((contentWidth) / dx));
                        p.Y = (float)(contentHeight - 0 - (p.Y - portfolio.MinY) * ((contentHeight) / dy));

                        dString += " L " + XmlConvert.ToString(p.X) + " " + XmlConvert.ToString(p.Y);
                    }
                    line.Attributes["fill"] = "none";
                    line.Attributes["d"] = dString;
                    line.Attributes["stroke"] = AlfaCore.AlfaColorTranslator.ToHtml(pt.Color);
                    line.Attributes["stroke-width"] = XmlConvert.ToString(pt.Width) + "px";
                    SetDashStyle(line, pt.Style);
                }
            }
        }

        /// <summary>
        /// Translates the DashStyle into SVG dash attributes through SvgLineStyleManager.
        /// </summary>
        private void SetDashStyle(HtmlGenericControl aControl, DashStyle aStyle)
        {
            SvgLineStyleManager.SetDashStyle(aControl, aStyle);
        }

        /// <summary>
        /// Draws every portfolio item as a shape inside the bubbles group, then lets the label
        /// helper and trend line helper finish. Positions are clamped to the axis range, radii
        /// scale with power between contentHeight/40 and contentHeight/8 (25 and 125 for 1000), and
        /// centers are kept at least one radius from every content edge.
        /// </summary>
        private void AddBubbles(HtmlGenericControl aParent)
        {
            HtmlGenericControl group = aParent.CreateControl("g");
            group.ID = this.bubblesGroup;

            double minPower = 0;
            double maxPower = 1;

            // Equal configured bounds are treated as unset and replaced by the smallest and
            // largest item power.
            if (portfolio.MinPower == portfolio.MaxPower)
            {
                CalculateMinMaxPower(out minPower, out maxPower);
            }
            else
            {
                minPower = portfolio.MinPower;
                maxPower = portfolio.MaxPower;
            }

            double min = contentHeight / 40;
            double max = contentHeight / 8;

            double dx = portfolio.MaxX - portfolio.MinX;
            double dy = portfolio.MaxY - portfolio.MinY;

            if (dx <= 0)
            {
                dx = 1;
            }
            if (dy <= 0)
            {
                dy = 1;
            }

            // Items are drawn in the order arr has after SortByPower, later items painting over
            // earlier ones.
            AlfaPortfolioItemArray arr = new AlfaPortfolioItemArray(portfolio.PortfolioData);
            arr.SortByPower();

            for (int i = 0; i < arr.Count; i++)
            {
                AlfaPortfolioItem it = arr[i];

                double xValue = it.XValue;
                double yValue = it.YValue;

                // Out-of-range values are pinned to the axis bounds rather than dropped.
                if (it.XValue > portfolio.MaxX)
                {
                    xValue = portfolio.MaxX;
                }
                if (it.XValue < portfolio.MinX)
                {
                    xValue = portfolio.MinX;
                }

                if (it.YValue > portfolio.MaxY)
                {
                    yValue = portfolio.MaxY;
                }
                if (it.YValue < portfolio.MinY)
                {
                    yValue = portfolio.MinY;
                }

                double realX = (0 + (xValue - portfolio.MinX) * ((contentWidth) / dx));
                double realY = (contentHeight - 0 - (yValue - portfolio.MinY) * ((contentHeight) / dy));

                // Icon items use the icon's diagonal, e.g. 30 by 40 gives 50; other items
                // interpolate by power.
                var radius = it.ShapeSource == AlfaPortfolioItem.ItemShapeSource.Icon && it.ItemIcon != null ? Math.Sqrt(it.ItemIcon.height * it.ItemIcon.height + it.ItemIcon.width * it.ItemIcon.width) : CalculateRadius(min, max, minPower, maxPower, it.Power);
                // Keeps the whole shape inside the content: radius 50 and realX 980 give 950. When
                // the radius exceeds half the content size the lower bound applies last, so the
                // center sits at radius.
                realX = Math.Min(realX, contentWidth - radius);
                realY = Math.Min(realY, contentHeight - radius);
                realX = Math.Max(realX, radius);
                realY = Math.Max(realY, radius);
                (PortfolioItemShape shape, HtmlGenericControl circle) = AddBubble(group, realX, realY, radius, it);
                // The helper and trend lines receive the final clamped center and the generated
                // element.
                _bgLabelsPlacementHelper.PrepareForItemLabeling(it, new AlfaDPoint(realX,realY),shape, circle);

                trendLinesSvg.AddPortfolioItem(it, shape);
            }
            // Labels are placed once all items are known; link refs and trend line markup are
            // produced only after every item was registered.
            _bgLabelsPlacementHelper.PlaceLabels(group,contentWidth, contentHeight);
            trendLinesSvg.GenerateLinkRefs(portfolio);
            trendLinesSvg.GenerateTrendLinesMarkup(aParent);
        }

        /// <summary>
        /// Emits one item: an interactive group carrying link data and the clip path, with the
        /// shape's element inside. Returns the shape and that element so the caller can hand them
        /// to the label and trend line helpers.
        /// </summary>
        private (PortfolioItemShape shape, HtmlGenericControl circle) AddBubble(HtmlGenericControl aParent, double x, double y, double r, AlfaPortfolioItem it)
        {
            // Items with a reference or view get a link item before LinkRef is written below.
            if (!it.Reference.IsEmpty || !string.IsNullOrEmpty(it.View))
            {
                portfolio.CreateLinkItem(it);
            }

            // The stroke color takes the fill color's HSL form with luminosity set to half the
            // original but at least 75: 200 becomes 100, 120 becomes 75.
            Color color = it.Color;
            HSLColor c = new HSLColor(color);
            double lum = c.Luminosity;
            c.Luminosity = Math.Min(Math.Max(lum * 2, 200), 240);
            c.Luminosity = Math.Max(lum / 2, 75);
            Color penColor = c;

            string hexColor = ColorTranslator.ToHtml(color);
            string cName = "pf-bubble";

            string sView = bg.Control.GetNavigationView(it.Reference);

            HtmlGenericControl group = aParent.CreateControl("g");
            group.AddClass(cName);
            group.AddClass("torlafen-iactive");
            group.Attributes["clip-path"] = "url(#gClip)";
            group.Attributes["alfaref"] = it.LinkRef.ToString();
            group.Attributes["alfaview"] = sView;

            // RefContext splits on ':' into two optional attributes: "a:b" gives refcntx a and
            // cntxcont b.
            if (it.RefContext != "")
            {
                AlfaStrArray parts = new AlfaStrArray(it.RefContext, ':');
                if (parts.Count > 0)
                {
                    group.Attributes["refcntx"] = parts[0];
                }
                if (parts.Count > 1)
                {
                    group.Attributes["cntxcont"] = parts[1];
                }
            }

            var shape = itemShapeFactory.CreateShape(it, new AlfaDPoint(x, y), r);
            var circle = shape.GenerateSvgMarkup(group);
            // Each element gets a fresh id from the counter, stored both on the element and as the
            // shape's ExternalId.
            shape.ExternalId = circle.Attributes["id"] = NextElementId;
            // A CSS class replaces all inline styling; otherwise fill, opacity as 1 minus
            // Transparency (0.25 gives 0.75), stroke and stroke width are written, with ostroke
            // copies of the stroke values.
            if (it.CssClass != "")
            {
                circle.AddClass(it.CssClass);
            }
            else
            {
                var attribs = circle.Attributes;
                attribs["fill"] = hexColor;
                attribs["opacity"] = (1 - it.Transparency).ToString(CultureInfo.InvariantCulture);
                attribs["stroke"] = attribs["ostroke"] = ColorTranslator.ToHtml(penColor);
                attribs["stroke-width"] = attribs["ostroke-width"] = (it.Boundarywidth).ToString(CultureInfo.InvariantCulture);
            }
            // A non-empty tooltip becomes an SVG title child of the element.
            if (it.ToolTip != "")
            {
                HtmlGenericControl title = circle.CreateControl("title");
                title.InnerText = it.ToolTip.CleanInvalidXmlChars();
            }
            return (shape, circle);
        }

        /// <summary>
        /// Returns the current counter value, then increments it: a seed of 5 yields AGE_5, then
        /// AGE_6.
        /// </summary>
        private string NextElementId => "AGE_" + uniqueElementIdEnumerator++.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Linear interpolation of power onto the radius range, e.g. scale 25 to 125 and power 4
        /// within 0 to 10 gives 65. Equal bounds give minScale; power is not clamped, so values
        /// outside the bounds give radii outside the scale.
        /// </summary>
        private double CalculateRadius(double minScale, double maxScale, double minPower, double maxPower, double power)
        {
            double percentage = 0;
            if (maxPower - minPower != 0)
            {
                percentage = (power - minPower) / (maxPower - minPower);
            }
            return minScale + percentage * (maxScale - minScale);
        }

        /// <summary>
        /// Smallest and largest item power, found by sorting all powers; with no items the defaults
        /// 0 and 1 remain.
        /// </summary>
        private void CalculateMinMaxPower(out double minPower, out double maxPower)
        {
            minPower = 0;
            maxPower = 1;

            List<double> arr = new List<double>();
            for (int i = 0; i < portfolio.PortfolioData.Count; i++)
            {
                AlfaPortfolioItem it = portfolio.PortfolioData[i];
                arr.Add(it.Power);
            }

            arr.Sort();
            if (arr.Count > 0)
            {
                minPower = arr[0];
                maxPower = arr[arr.Count - 1];
            }
        }

        /// <summary>
        /// Finds where a ray from the fan's anchor at anAngle degrees meets the square's edge.
        /// Left2Right: above 45 the ray hits the top edge at Left + Height * tan(90 - angle), below
        /// 45 the right edge at Bottom - Width * tan(angle); e.g. 60 degrees on a 400 square
        /// starting at x 0 hits the top about 231 in. Any angle whose integer part is 45 returns
        /// the top-right corner, overriding the edge point.
        /// </summary>
        private AlfaDPoint GetConnectionPoint(double anAngle, AlfaDRect aRect, BackgroundPortfolioOrientation anOrientation)
        {
            AlfaDPoint p = AlfaDPoint.Empty;
            if (anOrientation == BackgroundPortfolioOrientation.Left2Right)
            {

                if (anAngle > 45)
                {
                    p.Y = aRect.Top;
                    p.X = aRect.Left + (aRect.Height) * Math.Tan((90 - anAngle) * Math.PI / 180);
                }
                if (anAngle < 45)
                {
                    p.X = aRect.Right;
                    p.Y = aRect.Bottom - aRect.Width * Math.Tan((0 + anAngle) * Math.PI / 180);
                }
                if ((int)anAngle == 45)
                {
                    p.Y = aRect.Top;
                    p.X = aRect.Right;
                }
            }
            else if (anOrientation == BackgroundPortfolioOrientation.Right2Left)
            {
                // Right2Left mirrors this around 225: above it the bottom edge at Right - Height *
                // tan(270 - angle), below it the left edge at Top + Width * tan(angle - 180), and
                // an integer part of 225 gives the bottom-left corner. Other orientations return
                // AlfaDPoint.Empty.
                if (anAngle > 225)
                {
                    p.Y = aRect.Bottom;
                    p.X = aRect.Right - (aRect.Height) * Math.Tan((270 - anAngle) * Math.PI / 180);
                }
                if (anAngle < 225)
                {
                    p.X = aRect.Left;
                    p.Y = aRect.Top + aRect.Width * Math.Tan(((anAngle - 180)) * Math.PI / 180);
                }
                if ((int)anAngle == 225)
                {
                    p.Y = aRect.Bottom;
                    p.X = aRect.Left;
                }
            }

            return p;
        }

    }

}
