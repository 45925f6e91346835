/*
 * Renders a portfolio bubble chart as HTML and SVG inside a positioned div, then registers a
 * client-side Portfolio script object for it. CreateContent drives the work: it may swap in a
 * fitted size, calls CreatePortfolio to lay out the axis strips and the SVG panel, and adds the
 * embedded script; a finally block then restores the original size. The SVG panel is filled in
 * this order: clip-path defs, the zone grid or designed background, polyline overlays, and bubbles
 * with their placed labels and masked connector lines. All drawing uses a viewBox of contentWidth
 * by contentHeight units, and data values are mapped linearly into it from the portfolio's Min/Max
 * ranges.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using PrideRen.Html;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen.PortfolioElements;
using yWorks.Layout.Labeling;
using ObdaLix.LabelLayout;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TelbeVo
{
	/// <summary>
	/// Portfolio-specific control. CreateContent derives the element ids of all sub-panels from ID.
	/// The render methods and the client script object then share those ids.
	/// </summary>
	internal class PortfolioControl : POControl
	{
		/// <summary>
		/// Caches the business graphics and its portfolio. Builds the trend-line, shape and id
		/// helpers only when a portfolio exists. Decides once whether CreateContent must render at
		/// a fitted size.
		/// </summary>
		public PortfolioControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics aBG) : base(anOwner, aBG)
		{
			ClassName = "jsobj po";
			// SVG viewBox size in user units. Data coordinates are scaled into this square
			// whatever the pixel size of the panels, and CreateContent may only enlarge it
			// temporarily.
			this.contentWidth = 1000f;
			this.contentHeight = 1000f;

            bg = aBG;
            // A null result leaves the helpers below unset. CreateContent then returns the no-data
            // control before any method that uses them can run.
            portfolio = (AlfaPortfolioGraphics)bg.GraphicObject;

            if (portfolio != null)
            {
                trendLinesSvg = new PortfolioTrendLinesSvg(portfolio.TrendLines, null, false);
                itemShapeFactory = new PortfolioItemShapeFactory();
                // Seeds the element-id counter from a non-negative random int. NextElementId
                // counts up from it, so a seed of 500 yields AGE_500, AGE_501 and so on.
                unuqueElementIdEnumerator = new System.Random().Next();

                PORenderSettings settings = presObj.RenderSettings;

                // A fitted size is captured only when the export flag DisableAdjustingSize is set
                // and the render settings ask to fit. Otherwise the portfolio renders at its own
                // Width and Height.
                if (this.presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && settings.FitToRenderingSize)
                {
                    _fittedSize = settings.GetFittedSize(portfolio.Width, portfolio.Height);
                    _needResize = true;
                }
                else
                {
                    _needResize = false;
                }
            }            
		}
		/// <summary>
		/// Builds the whole control tree for one render. Returns a no-data control when there is
		/// nothing to draw. Any temporary resize is undone in the finally block even if rendering
		/// throws.
		/// </summary>
		public override void CreateContent(bool bInsertScript)
		{
            if (portfolio == null || portfolio.IsEmpty)
            {
                this.CreateNoDataControl(this);
                return;
            }

            // Original width, height and viewBox width are saved here so the finally block can put
            // them back after the fitted size was applied.
            int w = portfolio.Width, h = portfolio.Height; 
            float oldw = this.contentWidth;

            try
            {
                if (_needResize)
                {
                    portfolio.Width = _fittedSize.Width;
                    portfolio.Height = _fittedSize.Height;
                    // The viewBox becomes a square sized to the larger fitted side, but never
                    // below its current size. A fitted 1200 by 800 gives 1200 by 1200; a fitted
                    // 600 by 400 keeps 1000 by 1000.
                    contentHeight = this.contentWidth = Math.Max(Math.Max(_fittedSize.Width, _fittedSize.Height), this.contentWidth);
                }
                // Called only after the temporary size is in place, and before any panel or SVG
                // markup is generated.
                portfolio.PreRender();

                GenericControl pcntrl = CreateToolBars();

                // Key navigation is attached to the toolbar container only for interactive views,
                // not for print.
                if (viewMode != ObjectViewMode.Print)
                    ClientKeyNavHelper.EnableKeyNavigation(pcntrl, "", Tr.Translate("Portfolio Presentation"));

                // Every sub-panel id is built from this main div id with a fixed suffix. The
                // render methods assign these strings as element ids, and mainDiv is also passed
                // to the script object.
                this.mainDiv = ID + "_cnt";
                GenericControl main = pcntrl.CreateControl("div");
                main.ID = mainDiv;
                main.Style["position"] = "absolute";
                main.Style["top"] = "1px";
                main.Style["bottom"] = "1px";
                main.Style["left"] = "1px";
                main.Style["right"] = "1px";
                main.Style["overflow"] = "hidden";
                this.contentPanel = mainDiv + "_content";
                this.yPanel = mainDiv + "_y";
                this.svgPanel = mainDiv + "_svg";
                this.dummyPanel = mainDiv + "_dummy";
                this.xPanel = mainDiv + "_x";
                this.dummyTopPanel = mainDiv + "_dummytop";
                this.qTopPanel = mainDiv + "_qtop";
                this.bubblesGroup = mainDiv + "_bubbles";

                main.AddClass("pf-div");

                // Layout numbers are written with XmlConvert, so they carry no culture-specific
                // decimal or group separators.
                main.Attributes["offMargin"] = XmlConvert.ToString(offMargin);
                main.Attributes["minTextHeight"] = XmlConvert.ToString(this.minTextHeight);
                main.Attributes["maxTextHeight"] = XmlConvert.ToString(this.maxTextHeight);
                main.Attributes["layoutType"] = "std";

                // The checks run in order and the last match wins. A BackgroundPortfolioGraphics
                // is marked square even when QuadrantLayout is also set.
                if (this.portfolio.QuadrantLayout)
                    main.Attributes["layoutType"] = "quad";

                if (this.portfolio is BackgroundPortfolioGraphics)
                    main.Attributes["layoutType"] = "square";

                // With a fixed size the div scrolls over the content. Otherwise the portfolio's
                // preferred pixel size is published as attributes instead.
                if (bFixedSize)
                 main.Style["overflow"] = "auto";
                else
                {
                    main.Attributes["preferredWidth"] = XmlConvert.ToString(this.portfolio.Width);
                    main.Attributes["preferredHeight"] = XmlConvert.ToString(this.portfolio.Height);
                }
                // Starts the main div at scale zero with a one-second transform transition. This
                // happens only in live rendering with animation on, never in web export.
                if (presObj.RenderForWebExport == WebExportRenderingOptions.None && presObj.IsAnimationEnabled)
                {
                    AlfaCssStylesCollection s = main.Style;
                    s["transform"] = "scale(0)";
                    s["transition"] = "transform 1s linear";
                }

                CreatePortfolio(main);

                // The tool is created with printing enabled, paging and zoom off, and display
                // none. It is added only to live, non-export output.
                if (PO.RenderForWebExport == WebExportRenderingOptions.None)
                {
                    // Prints and exports
                    POTool visControlTool = new POTool(this.owner, this.PO, ID);
                    visControlTool.HasLegend = PO.HasLegend;
                    visControlTool.HasPrint = true;
                    visControlTool.PageNext = false;
                    visControlTool.PagePrevious = false;
                    visControlTool.PageTop = false;
                    visControlTool.PageBottom = false;
                    visControlTool.HasZoom = false;
                    visControlTool.CreateContent(true);
                    visControlTool.Style["display"] = "none";
                    pcntrl.Controls.Add(visControlTool);
                }

                // Callers that assemble scripts themselves pass false, and then no Portfolio
                // object is registered here.
                if (bInsertScript)
                AddEmbeddedScripts();
                if(this.presObj.RenderForWebExport != WebExportRenderingOptions.None)
                {
                    // Runs inside the try block, before the finally restores the size. With a
                    // fitted 1200 by 800 it records 1200 by 800, not the portfolio's stored size.
                    portfolio.ActualRenderedSize = new Size(portfolio.Width, portfolio.Height);
                }
            }
            finally
            {
                // Restores width, height and both viewBox dimensions. contentHeight is set back to
                // the saved width, which holds because both start equal at 1000.
                if (_needResize)
                {
                    portfolio.Width = w;
                    portfolio.Height = h;
                    contentHeight = this.contentWidth = oldw;
                } 
            }
		}

        /// <summary>
        /// Emits the script that registers the render with the publication services and constructs
        /// the client Portfolio object. The options are passed as one JSON object.
        /// </summary>
        protected void AddEmbeddedScripts()
        {
            using (new TemporaryCultureSwitcher(null))
            {
                // With no business graphics object, the poID option is an empty string.
                string id = "";
                if (bg != null)
                    id = bg.Id;
                StringBuilder scr = new StringBuilder();

                // Serialised with Json.NET, so strings are escaped and booleans and numbers keep
                // their JSON types.
                JObject o = new JObject
                {
                    { "varName", varName },
                    { "poID", id },
                    { "fixedSize", bFixedSize },
                    { "modalLevel", owner.PresentationManager.ModalLevel },
                    { "mainDiv", mainDiv},
                    { "selectionOutlineColor", portfolio.SelectionOutlineColor != System.Drawing.Color.Empty ? AlfaColorTranslator.ToHtml(portfolio.SelectionOutlineColor) : string.Empty },
                    { "selectionOutlineWidth", portfolio.SelectionOutlineWidth },
                    { "isWebExport", PO.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) },
                    { "isAnimationEnabled", (PO.IsAnimationEnabled && PO.RenderForWebExport == WebExportRenderingOptions.None) }
                };
                // Registration is written before the constructor call. The onInitialized callback
                // then reports completion through notifyObjectRendered.
                scr.AppendLine("alfapublicationservices.registerRenderingObject();");
                // JRaw makes the serializer emit the function text verbatim instead of a quoted
                // string, so the client receives a callable function.
                o["onInitialized"] = new JRaw("function() { alfapublicationservices.notifyObjectRendered(); }");
                // Produces text such as "name = new Portfolio({...});". The value of varName
                // becomes the global that holds the client object.
                string cObj = string.Format(" {0} = new Portfolio({1});", varName, JsonConvert.SerializeObject(o));
                scr.AppendLine(cObj);
                owner.AddContentObject("", null, scr.ToString());
            }
        }



		/// <summary>
		/// Lays out the content div and places the axis, dummy and SVG panels by absolute pixel
		/// position. The arrangement depends on the portfolio kind and on QuadrantLayout. Reserved
		/// strip sizes grow when a header or a bubble-size legend is present.
		/// </summary>
		protected void CreatePortfolio(GenericControl aParent)
		{
            // The flag is fixed size only for export with DisableAdjustingSize and never for
            // print. AddEmbeddedScripts reads it later as fixedSize.
            this.bFixedSize = PO.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) && viewMode != ObjectViewMode.Print;
		    using (new TemporaryCultureSwitcher(null))
		    {
                // Local copy of the field. Both strip sizes below start at this 40-pixel default
                // before the header and bubble-legend additions.
                int minTextHeight = this.minTextHeight;
                int yPanelWidth = minTextHeight;
                int xPanelHeight = yPanelWidth;

                GenericControl content = aParent.CreateControl("div");
                content.ID = this.contentPanel;
                content.AddClass("pf-content-for-print");

                if (!bFixedSize)
                    content.AddClass("pf-contentdiv");
                else
                {
                    content.AddClass("pf-fixcontentdiv");
                    content.Style["width"] = portfolio.Width.ToString() + "px";
                    content.Style["height"] = portfolio.Height.ToString() + "px";
                }

                // For right-to-left model cultures the content is forced to dir=ltr, so the axis
                // strips and the SVG panel keep their left-to-right placement.
                if(portfolio.PresentationObject.ModelSource.IsRightToLeftCulture)
                {
                    content.Attributes["dir"] = "ltr";
                }

                // Legend arc widths are scaled by the smaller side over 1000 and truncated, with a
                // floor of 1. For 500 by 800 the factor is 0.5, so width 7 becomes 3 and width 1
                // stays 1.
                double factor = Math.Min(portfolio.Width, portfolio.Height) / 1000.0;
                if (this.bg.Legend != null)
                {
                    foreach (AlfaPOLegendArcItemDescr arcItemDescr in this.bg.Legend.Groups.SelectMany(g => g.Items).Where(it => it.Type == AlfaPOLegendItemType.ArcImage).Select(it => it.ArcItemDescr))
                    {
                        arcItemDescr.Width = (float)Math.Max(1, (int)(arcItemDescr.Width * factor));
                    }
                }

                // A header takes 40 extra pixels of the top reserve. In the quadrant layout that
                // reserve is the top strip height.
                if (portfolio.Header.HasContent())
                {
                    GenericControl header = content.CreateControl("div");
                    header.AddClass("pf-header");
                    header.Style["padding-bottom"] = captionPadding.ToString() + "px";
                    header.Style["font-size"] = captionFontSize.ToString() + "px";
                    header.InnerText = portfolio.Header.CleanInvalidXmlChars();
                    yPanelWidth = yPanelWidth + 40;
                }

                // A bubble-size legend adds 40 pixels to the bottom strip so CreateBubbleLegendRow
                // has room.
                if (portfolio.BubbleSizeLegendText.Count > 0)
                {
                    xPanelHeight = xPanelHeight + 40;
                }

                // For 600 by 400 with no header or legend: Y strip at (0,360) sized 360 by 40, X
                // strip at (40,360) sized 560 by 40, corner at (0,360) sized 40 by 40, SVG at
                // (40,0) sized 560 by 360.
                if (this.portfolio is BackgroundPortfolioGraphics)
                {
                    RenderYPanel(content, 0, this.objectHeight - yPanelWidth, this.objectHeight - yPanelWidth, minTextHeight, true);
                    RenderXPanel(content, minTextHeight, this.objectHeight - xPanelHeight, this.objectWidth - minTextHeight, xPanelHeight);
                    RenderDummyPanel(content, 0, this.objectHeight - xPanelHeight, minTextHeight, xPanelHeight);
                    RenderSvgPanel(content, minTextHeight, 0, this.objectWidth - minTextHeight, this.objectHeight - xPanelHeight);
                }
                else if (!this.portfolio.QuadrantLayout)
                {
                    RenderYPanel(content, 0, this.objectHeight - yPanelWidth, this.objectHeight - yPanelWidth, minTextHeight, true);
                    RenderXPanel(content, minTextHeight, this.objectHeight - xPanelHeight, this.objectWidth - minTextHeight, xPanelHeight);
                    RenderDummyPanel(content, 0, this.objectHeight - xPanelHeight, minTextHeight, xPanelHeight);
                    RenderSvgPanel(content, minTextHeight, 0, this.objectWidth - minTextHeight, this.objectHeight - xPanelHeight);
                }
                else
                {
                    // Quadrant layout with a Y axis name: a left Y strip without zones, a top
                    // strip of XZones labels, a bottom strip of YZones labels, and the SVG between
                    // them.
                    if (this.portfolio.YAxisName != "")
                    {
                        RenderDummyTopPanel(content, 0, 0, minTextHeight, yPanelWidth);
                        RenderYPanel(content, 0, this.objectHeight - xPanelHeight, this.objectHeight - (yPanelWidth + xPanelHeight), minTextHeight, false);
                        RenderQTopPanel(content, minTextHeight, 0, this.objectWidth - minTextHeight, yPanelWidth, false);
                        RenderQBottomPanel(content, minTextHeight, this.objectHeight - xPanelHeight, this.objectWidth - minTextHeight, xPanelHeight);
                        RenderDummyPanel(content, 0, this.objectHeight - xPanelHeight, minTextHeight, xPanelHeight);
                        RenderSvgPanel(content, minTextHeight, yPanelWidth, this.objectWidth - minTextHeight, this.objectHeight - (yPanelWidth + xPanelHeight));
                    }
                    else
                    {
                        // Without a Y axis name the top and bottom strips and the SVG span the
                        // full width. The top strip is asked to include its caption row.
                        RenderQTopPanel(content, 0, 0, this.objectWidth, yPanelWidth, true);
                        RenderQBottomPanel(content, 0, this.objectHeight - xPanelHeight, this.objectWidth, xPanelHeight);
                        RenderSvgPanel(content, 0, yPanelWidth, this.objectWidth, this.objectHeight - (yPanelWidth + xPanelHeight));
                    }
                }
            }
		}

		/// <summary>
		/// Builds the Y axis strip. A caption row holds the axis name and an arrow element; a
		/// second row holds one label per Y zone or stays empty. Width is the axis length and
		/// height the strip thickness, and the div carries pf-rotate.
		/// </summary>
		private void RenderYPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight,bool bWithZones)
		{
			GenericControl yPanelDiv = aParent.CreateControl("div");
			yPanelDiv.ID = this.yPanel;
			yPanelDiv.AddClass("pf-rotate");
			yPanelDiv.Style["overflow"] = "hidden";
			yPanelDiv.Style["position"] = "absolute";
			yPanelDiv.Style["left"] = aLeft.ToString()+"px";
			yPanelDiv.Style["top"] = aTop.ToString()+"px";
			yPanelDiv.Style["width"] = aWidth.ToString()+"px";
			yPanelDiv.Style["height"] = aHeight.ToString()+"px";

			GenericControl td = null;
			GenericControl table = yPanelDiv.CreateControl("table");
			table.AddClass("pf-table");
			table.Attributes["cellspacing"] = "0";
			table.Attributes["cellpadding"] = "0";
			int to = this.portfolio.YZones.Count;
			// Zone columns appear only when requested and YZones is non-empty. Otherwise the
			// caption cell spans one column.
			if (bWithZones && to > 0)
			{
				GenericControl colGroupC = table.CreateControl("colgroup");
				// Each column gets an equal share formatted as a percentage. Four zones give 0.25,
				// written as 25%; three give 33.3%.
				double wi = 1.0/to;
				for (int i = 0; i < to;i++)
				{
					string col = wi.ToString("0.#%");
					td = colGroupC.CreateControl("col");
					td.Style["width"] = col;
				}
			}
			
			GenericControl body = table.CreateControl("tbody");
			GenericControl tr = null;
			GenericControl tdOut = null;

			tr = body.CreateControl("tr");
			tr.AddClass("pf-arrow-row");
			tdOut = tr.CreateControl("td");
			tdOut.AddClass("pf-ycaption");
			if (bWithZones && to > 0)
				tdOut.Attributes["colspan"] = to.ToString();
			GenericControl div = tdOut.CreateControl("div");
			div.AddClass("pf-arrow-div");
			GenericControl spn = div.CreateControl("span");
			spn.AddClass("pf-arrow-span");
			spn.InnerText = portfolio.YAxisName.CleanInvalidXmlChars();
			div = tdOut.CreateControl("div");
			div.AddClass("pf-arrow-image");
			// Labels are written in YZones order. Rows of the second kind keep the two-row table
			// shape when there are no zones.
			if (bWithZones && to > 0)
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-row");
				for (int i = 0; i < to; i++)
				{
					tdOut = tr.CreateControl("td");
					tdOut.AddClass("pf-ysegment");
					td = tdOut.CreateControl("small");
					td.InnerText = this.portfolio.YZones[i].CleanInvalidXmlChars();
				}
			}
			else
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-empty-row");
			}
		}

		/// <summary>
		/// Builds the top strip of the quadrant layout. It has one equal-width column per X zone,
		/// an optional caption row with the Y axis name, and then a row of X zone labels.
		/// </summary>
		private void RenderQTopPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight, bool bWithYAxisName)
		{
			GenericControl qTopDiv = aParent.CreateControl("div");
			qTopDiv.ID = this.qTopPanel;
			qTopDiv.Style["overflow"] = "hidden";
			qTopDiv.Style["position"] = "absolute";
			qTopDiv.Style["left"] = aLeft.ToString()+"px";
			qTopDiv.Style["top"] = aTop.ToString()+"px";
			qTopDiv.Style["width"] = aWidth.ToString()+"px";
			qTopDiv.Style["height"] = aHeight.ToString()+"px";

			GenericControl td = null;
			GenericControl table = qTopDiv.CreateControl("table");
			table.AddClass("pf-table");
			table.Attributes["cellspacing"] = "0";
			table.Attributes["cellpadding"] = "0";
			GenericControl colGroupC = table.CreateControl("colgroup");
			int to = this.portfolio.XZones.Count;
			// With no X zones, 1.0/0 is infinity for a double, but no column is emitted, so the
			// value is never formatted.
			double wi = 1.0/to;
			for (int i = 0; i < to;i++)
			{
				string col = wi.ToString("0.#%");
				td = colGroupC.CreateControl("col");
				td.Style["width"] = col;
			}
			GenericControl body = table.CreateControl("tbody");
			GenericControl tr = null;
			GenericControl tdOut = null;
			if (bWithYAxisName)
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-row");
				tdOut = tr.CreateControl("td");
				tdOut.AddClass("pf-ycaption");
				tdOut.Attributes["colspan"] = to.ToString();
				GenericControl spn = tdOut.CreateControl("span");
				spn.InnerText = this.portfolio.YAxisName.CleanInvalidXmlChars();
			}
			tr = body.CreateControl("tr");
			tr.AddClass("pf-row");
			for (int i = 0; i < to; i++)
			{
				tdOut = tr.CreateControl("td");
				tdOut.AddClass("pf-ysegment");
				td = tdOut.CreateControl("small");
				td.InnerText = this.portfolio.XZones[i].CleanInvalidXmlChars();
			}
		}

		/// <summary>
		/// Builds the bottom strip of the quadrant layout: a row of Y zone labels, then the X axis
		/// caption or an empty row, then the optional bubble-size legend. It takes the same xPanel
		/// id as RenderXPanel, and only one of the two runs per layout.
		/// </summary>
		private void RenderQBottomPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
		{
			GenericControl xPanelDiv = aParent.CreateControl("div");
			xPanelDiv.ID = this.xPanel;
			xPanelDiv.Style["overflow"] = "hidden";
			xPanelDiv.Style["position"] = "absolute";
			xPanelDiv.Style["left"] = aLeft.ToString()+"px";
			xPanelDiv.Style["top"] = aTop.ToString()+"px";
			xPanelDiv.Style["width"] = aWidth.ToString()+"px";
			xPanelDiv.Style["height"] = aHeight.ToString()+"px";

			GenericControl td = null;
			GenericControl table = xPanelDiv.CreateControl("table");
			table.AddClass("pf-table");
			table.Attributes["cellspacing"] = "0";
			table.Attributes["cellpadding"] = "0";

			GenericControl colGroupC = table.CreateControl("colgroup");
			// Columns here follow YZones, not XZones. The caption colspan and the legend row below
			// use this same count.
			int to= this.portfolio.YZones.Count;
			double we = 1.0/to;
			for (int i = 0; i < to;i++)
			{
				string col = we.ToString("0.#%");
				td = colGroupC.CreateControl("col");
				td.Style["width"] = col;
			}
			
			GenericControl body = table.CreateControl("tbody");
			GenericControl tr = null;
			GenericControl tdOut = null;
			tr = body.CreateControl("tr");
			tr.AddClass("pf-row");
			for (int i = 0; i < to; i++)
			{
				tdOut = tr.CreateControl("td");
				tdOut.AddClass("pf-xsegment");
				td = tdOut.CreateControl("small");
				td.InnerText = this.portfolio.YZones[i].CleanInvalidXmlChars();
			}

			if (this.portfolio.XAxisName != "")
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-arrow-row");
				tdOut = tr.CreateControl("td");
				tdOut.AddClass("pf-ycaption");
				tdOut.Attributes["colspan"] = to.ToString();
				GenericControl div = tdOut.CreateControl("div");
				div.AddClass("pf-arrow-div");
				GenericControl spn = div.CreateControl("span");
				spn.AddClass("pf-arrow-span");
				spn.InnerText = this.portfolio.XAxisName.CleanInvalidXmlChars();
				div = tdOut.CreateControl("div");
				div.AddClass("pf-arrow-image");
			}
			else
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-empty-row");
			}
			
			if (this.portfolio.BubbleSizeLegendText.Count>0)
				this.CreateBubbleLegendRow(body,to);
		}

		/// <summary>
		/// Builds the bottom X axis strip for the standard and background layouts. It holds a row
		/// of X zone labels, then the axis caption with an arrow or an empty row, then the optional
		/// bubble-size legend spanning all columns.
		/// </summary>
		private void RenderXPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
		{
			GenericControl xPanelDiv = aParent.CreateControl("div");
			xPanelDiv.ID = this.xPanel;
			xPanelDiv.Style["overflow"] = "hidden";
			xPanelDiv.Style["position"] = "absolute";
			xPanelDiv.Style["left"] = aLeft.ToString()+"px";
			xPanelDiv.Style["top"] = aTop.ToString()+"px";
			xPanelDiv.Style["width"] = aWidth.ToString()+"px";
			xPanelDiv.Style["height"] = aHeight.ToString()+"px";

			GenericControl td = null;
			GenericControl table = xPanelDiv.CreateControl("table");
			table.AddClass("pf-table");
			table.Attributes["cellspacing"] = "0";
			table.Attributes["cellpadding"] = "0";

			GenericControl colGroupC = table.CreateControl("colgroup");
			int to = this.portfolio.XZones.Count;
			double wi = 1.0/to;
			for (int i = 0; i < to;i++)
			{
				string col = wi.ToString("0.#%");
				td = colGroupC.CreateControl("col");
				td.Style["width"] = col;
			}
			GenericControl body = table.CreateControl("tbody");
			GenericControl tr = null;
			GenericControl tdOut = null;
			tr = body.CreateControl("tr");
			tr.AddClass("pf-row");
			for (int i = 0; i < to; i++)
			{
				tdOut = tr.CreateControl("td");
				tdOut.AddClass("pf-xsegment");
				td = tdOut.CreateControl("small");
				td.InnerText = this.portfolio.XZones[i].CleanInvalidXmlChars();
			}
			// An empty axis name still adds a row, so the table keeps the same row structure.
			if (this.portfolio.XAxisName != "")
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-arrow-row");
				tdOut = tr.CreateControl("td");
				tdOut.AddClass("pf-ycaption");
				tdOut.Attributes["colspan"] = to.ToString();
				GenericControl div = tdOut.CreateControl("div");
				div.AddClass("pf-arrow-div");
				GenericControl spn = div.CreateControl("span");
				spn.AddClass("pf-arrow-span");
				spn.InnerText = this.portfolio.XAxisName.CleanInvalidXmlChars();
				div = tdOut.CreateControl("div");
				div.AddClass("pf-arrow-image");
			}
			else
			{
				tr = body.CreateControl("tr");
				tr.AddClass("pf-empty-row");
			}

			if (this.portfolio.BubbleSizeLegendText.Count > 0)
				this.CreateBubbleLegendRow(body, to);
		}


		/// <summary>
		/// Appends one 50-pixel table row containing an optional power-axis caption. Each legend
		/// caption follows, next to a sample bubble whose CSS class encodes its size.
		/// </summary>
		private void CreateBubbleLegendRow(GenericControl aTBody, int aCount)
		{
			// Both callers check this already. The method still adds nothing when the legend text
			// list is empty.
			if (this.portfolio.BubbleSizeLegendText.Count>0)
			{
				GenericControl line = aTBody.CreateControl("tr");
				line.AddClass("pf-row pf-brow");
				line.Style["height"] = "50px";
				GenericControl bRowTd = line.CreateControl("td");
				bRowTd.Attributes["colspan"] = aCount.ToString();
				GenericControl bWrapper = bRowTd.CreateControl("div");
				bWrapper.AddClass("pf-bwrapper");
				
				if (this.portfolio.PowerAxisName != "")
				{
					GenericControl bItemWrapper = bWrapper.CreateControl("div");
					bItemWrapper.AddClass("pf-bitemwrapper");
					GenericControl empty = bItemWrapper.CreateControl("div");
					empty.AddClass("pf-empty1");
					GenericControl bListCap = bItemWrapper.CreateControl("span");
					bListCap.AddClass("pf-bsl-cap");
					// The caption is the power-axis name followed by " :".
					bListCap.InnerText = this.portfolio.PowerAxisName.CleanInvalidXmlChars() + " :";
				}
				AlfaStrArray captions = new AlfaStrArray();
				AlfaStrArray bubbleSizes = new AlfaStrArray();
				
				// captions and bubbleSizes are filled in parallel, so index i pairs a label with
				// its size suffix.
				this.GetBubbleCaptions(this.portfolio.BubbleSizeLegendText,captions,bubbleSizes);
				for (int i=0; i<captions.Count; i++)
				{
					GenericControl bItemWrapper = bWrapper.CreateControl("div");
					bItemWrapper.AddClass("pf-bitemwrapper");
					
					GenericControl bItem = bItemWrapper.CreateControl("div");
					// The size string becomes part of the class name, for example pf-bubble5 or
					// pf-bubble17.
					bItem.AddClass("pf-bubble" + bubbleSizes[i]);
					GenericControl bText = bItemWrapper.CreateControl("span");
					bText.AddClass("pf-bsl");
					bText.InnerText = captions[i].CleanInvalidXmlChars();
				}
			}
		}

		/// <summary>
		/// Selects up to five legend captions and matching size steps from the legend text. One to
		/// five entries are used as given. Longer lists keep their first three and last two
		/// entries, so seven entries yield indexes 0, 1, 2, 5 and 6 with sizes 5, 9, 11, 13 and 17.
		/// </summary>
		private void GetBubbleCaptions(AlfaStrArray original, AlfaStrArray captions, AlfaStrArray bubbleSizes)
		{
			int count = original.Count;

			switch (count)
			{
				// A single caption gets the middle size step, 11.
				case 1:
					captions.Add(original);
					bubbleSizes.Add(new AlfaStrArray("11",','));
					break;

				case 2:
					captions.Add(original);
					bubbleSizes.Add(new AlfaStrArray("5,17",','));
					break;

				case 3:
					captions.Add(original);
					bubbleSizes.Add(new AlfaStrArray("5,11,17",','));
					break;

				case 4:
					captions.Add(original);
					bubbleSizes.Add(new AlfaStrArray("5,9,13,17",','));
					break;

				case 5:
					captions.Add(original);
					bubbleSizes.Add(new AlfaStrArray("5,9,11,13,17",','));
					break;

				// Reached for counts above five because the callers exclude an empty list. The
				// size list is then the same as for five entries.
				default:
					captions.Add(original[0]);
					captions.Add(original[1]);
					captions.Add(original[2]);
					captions.Add(original[original.Count-2]);
					captions.Add(original[original.Count-1]);
					bubbleSizes.Add(new AlfaStrArray("5,9,11,13,17",','));
					break;

			}
		}

		/// <summary>
		/// Empty positioned div that fills the corner where the Y strip and the bottom strip meet.
		/// </summary>
		private void RenderDummyPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
		{
			GenericControl dummyDiv = aParent.CreateControl("div");
			dummyDiv.ID = this.dummyPanel;
			dummyDiv.Style["position"] = "absolute";
			dummyDiv.Style["left"] = aLeft.ToString()+"px";
			dummyDiv.Style["top"] = aTop.ToString()+"px";
			dummyDiv.Style["width"] = aWidth.ToString()+"px";
			dummyDiv.Style["height"] = aHeight.ToString()+"px";
		}

		/// <summary>
		/// Empty positioned div at the top-left corner of the quadrant layout, above the Y strip.
		/// </summary>
		private void RenderDummyTopPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
		{
			GenericControl dummyDiv = aParent.CreateControl("div");
			dummyDiv.ID = this.dummyTopPanel;
			dummyDiv.Style["position"] = "absolute";
			dummyDiv.Style["left"] = aLeft.ToString()+"px";
			dummyDiv.Style["top"] = aTop.ToString()+"px";
			dummyDiv.Style["width"] = aWidth.ToString()+"px";
			dummyDiv.Style["height"] = aHeight.ToString()+"px";
		}


		/// <summary>
		/// Creates the SVG element. Its viewBox is the content size and preserveAspectRatio none
		/// stretches it independently in x and y to the panel's pixel box.
		/// </summary>
		private void RenderSvgPanel(GenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
		{
		    HtmlGenericControl svgControl = aParent.CreateAttributedSVGControl();
			svgControl.ID = this.svgPanel;
            svgControl.AddClass("pf-svg");
            svgControl.Style["position"] = "absolute";
            svgControl.Style["left"] = aLeft.ToString()+"px";
            svgControl.Style["top"] = aTop.ToString()+"px";
            svgControl.Style["width"] = aWidth.ToString()+"px";
            svgControl.Style["height"] = aHeight.ToString()+"px";
            svgControl.Attributes["viewbox"] = "0 0 " + this.contentWidth.ToString() + " " + this.contentHeight.ToString();
            svgControl.Attributes["zoomAndPan"] = "disable";
            svgControl.Attributes["preserveAspectRatio"] = "none";

		    // Trend-line state is initialised before AddBubbles feeds items into it and asks it
		    // for markup.
		    trendLinesSvg.Init();		    


			// Order matters: defs first so #gClip exists, then grid, lines and bubbles. Later
			// siblings paint on top in SVG, so bubbles cover the background and lines.
			this.AddDefs(svgControl);
			this.AddGrid(svgControl);
			this.AddLines(svgControl);
			this.AddBubbles(svgControl);

		}
		/// <summary>
		/// Defines the clip path with the fixed id gClip, covering the full viewBox. AddGrid and
		/// every bubble group refer to it by url(#gClip).
		/// </summary>
		private void AddClipPath(HtmlGenericControl aParent)
		{
			int w = (int) this.contentWidth;
			int h = (int) this.contentHeight;
			HtmlGenericControl clp = aParent.CreateControl("clipPath");
			clp.ID = "gClip";
		
			HtmlGenericControl rect = clp.CreateControl("rect");
			rect.Attributes["x"] = "0";
			rect.Attributes["y"] = "0";
			rect.Attributes["width"] = this.contentWidth.ToString();
			rect.Attributes["height"] = this.contentHeight.ToString();
		}

		private void AddDefs(HtmlGenericControl aParent)
		{
			HtmlGenericControl defs = aParent.CreateControl("defs");
			AddClipPath(defs);
		}

		/// <summary>
		/// Wraps the background in a group clipped to the viewBox. A solid back rect comes first,
		/// using DefaultBackColor or the pf-svg-back class. The zone grid or designed background is
		/// then drawn over it.
		/// </summary>
		private void AddGrid(HtmlGenericControl aParent)
		{
			HtmlGenericControl englobing = aParent.CreateControl("g");
			englobing.Attributes["clip-path"] = "url(#gClip)";
			HtmlGenericControl grid = englobing.CreateControl("rect");
			grid.Attributes["x"] = "0";
			grid.Attributes["y"] = "0";
			grid.Attributes["width"] = this.contentWidth.ToString();
			grid.Attributes["height"] = this.contentHeight.ToString();
			if (this.portfolio.DefaultBackColor != Color.Empty)
				grid.Attributes["fill"] = AlfaColorTranslator.ToHtml(this.portfolio.DefaultBackColor);
			else
				grid.AddClass("pf-svg-back");
			
			if (this.portfolio is BackgroundPortfolioGraphics)
			{
				this.AddDesignedBackground(englobing);
			}
			else
				this.AddStandardGrid(englobing);
		}

		/// <summary>
		/// Draws the zone grid. Rows are Y zones counted from the bottom and columns are X zones.
		/// Explicit ZoneColors cells are filled, and other cells alternate between the
		/// pf-svg-altzone class and no rect at all. Separator lines are drawn between zones.
		/// </summary>
		private void AddStandardGrid(HtmlGenericControl aGroup)
		{
			HtmlGenericControl zone = null;
            
            // Integer sizes from a truncated width, so 1000 over 3 zones gives 333 and the last
            // column ends at 999. Both zone lists must be non-empty, as a zero count would throw
            // on division.
            int wi = (int) this.contentWidth / this.portfolio.XZones.Count;
            int he = (int) this.contentHeight / this.portfolio.YZones.Count;
			for (int i = 0;i < portfolio.YZones.Count;i++)
			{	
				for (int j=0;j < this.portfolio.XZones.Count;j++)
				{
					var color = "";
					// ZoneColors is indexed [row][column]. Missing rows, null rows or short rows
					// fall back to the alternating pattern.
					if (portfolio.ZoneColors != null)
					{
						if (i >= 0 && i < portfolio.ZoneColors.Length)
						{
							var vinnerArray = portfolio.ZoneColors[i];
							if (vinnerArray != null)
							{
								if (j >= 0 && j < vinnerArray.Length)
									color = AlfaColorTranslator.ToHtml(vinnerArray[j]);
							}
						}
					}

					// Uncoloured cells with an odd row-plus-column sum are skipped, leaving the
					// back rect visible there and forming the checker pattern.
					if (color == "" && (i + j)%2 != 0)
						continue;

					int xc = wi*j;
					// The row index is flipped because SVG y grows downward. With 4 rows of 250,
					// row 0 starts at y 750 and row 3 at y 0.
					int yc = he*(this.portfolio.YZones.Count - 1 - i);
					
					zone = aGroup.CreateControl("rect");
					if (color ==  "" && (i + j)%2 == 0)
						zone.AddClass("pf-svg-altzone");
					else
						zone.Attributes["fill"] = color;

					zone.Attributes["x"] = xc.ToString();
					zone.Attributes["y"] = yc.ToString();
					zone.Attributes["width"] = wi.ToString();
					zone.Attributes["height"] = he.ToString();
				}
			}

			for (int j=1;j<this.portfolio.XZones.Count;j++)
			{
				// Vertical separators start at the second zone and sit half a unit past each zone
				// boundary, e.g. 333.5 and 666.5 for three zones.
				double value = 0.5 + wi*j;
				
				HtmlGenericControl line = aGroup.CreateControl("line");
				line.AddClass("pf-svg-gridline");
				line.Attributes["x1"] = value.ToString();
				line.Attributes["y1"] = "0";
				line.Attributes["x2"] = value.ToString();
				line.Attributes["y2"] = this.contentHeight.ToString();
			}

			for (int i=1;i < this.portfolio.YZones.Count;i++)
			{
				double value = 0.5 + he*i;

				HtmlGenericControl line = aGroup.CreateControl("line");
				line.AddClass("pf-svg-gridline");
				line.Attributes["x1"] = "0";
				line.Attributes["y1"] = value.ToString();
				line.Attributes["x2"] = this.contentWidth.ToString();
				line.Attributes["y2"] = value.ToString();
			}
		}

		/// <summary>
		/// Draws the designed background. Checkerboard is delegated. Otherwise each colour range is
		/// a band whose outer edge is proportional to its MinValue along X, split into equal
		/// angular slices per colour around a corner of the plot.
		/// </summary>
		private void AddDesignedBackground(HtmlGenericControl aGroup)
		{
			BackgroundPortfolioGraphics back = (BackgroundPortfolioGraphics) this.portfolio;
            
            if (back.BackInfo.Type == BackgroundPortfolioType.CheckerBoard)
            {
                this.AddCheckerBoardBackground(aGroup);
            }
            else
            {
				BackgroundPortfolioInfo info = back.BackInfo;
				int count = info.Range.Count;
                // X span of the data. Each range's MinValue is converted to a distance in viewBox
                // units with the same linear scale as the bubbles.
                double totalAngle = Math.Abs(this.portfolio.MaxX - this.portfolio.MinX);

                for (int j=0;j<count;j++)
                {
                    ChartColorRange range = (ChartColorRange)info.Range[j];

                    double realValue = range.MinValue;
                    double realsValue = realValue;
                    // With MinX 0, MaxX 10 and width 1000, a range starting at 4 gives radius 400
                    // and realYPos 600.
                    double realRadius = 0 + (realValue - portfolio.MinX) * (this.contentWidth / totalAngle);
                    double realYPos = this.contentHeight - 0 - realRadius;
                    int analCount = range.Colors.Count;

                    // Ranges without colours produce no slices.
                    if (analCount == 0)
                        continue;

                    // The quarter circle is divided evenly: three colours give 30 degrees per
                    // slice.
                    double analAngle = 90.0/analCount;

                    AlfaDRect areaRect = AlfaDRect.Empty;
                    AlfaDPoint center = AlfaDPoint.Empty;
                    double radius = 0;
                    double a0 = 90;
                    string sweep = "";
                    AlfaDPoint p0 = AlfaDPoint.Empty;

                    // Left2Right puts the centre at the bottom-left corner and sweeps from 90
                    // degrees downward. Its square area spans realRadius to the right and up, and
                    // its corner point is the top-right.
                    if (info.Orientation == BackgroundPortfolioOrientation.Left2Right)
                    {
                        areaRect = new AlfaDRect(0, realYPos, realRadius, realRadius);
                        center = new AlfaDPoint(0, contentHeight);
                        radius = realRadius;
                        a0 = 90.0;
                        sweep = "0,1";
                        p0 = areaRect.TopRight;
                    }

                    // Right2Left puts the centre at the top-right corner and starts at 270
                    // degrees. The band extends from realRadius to the right edge, and its corner
                    // point is the bottom-left.
                    if (info.Orientation == BackgroundPortfolioOrientation.Right2Left)
                    {
                        areaRect = new AlfaDRect(realRadius,0,contentWidth - realRadius, contentWidth - realRadius);
                        center = new AlfaDPoint(contentWidth, 0);
                        radius = contentWidth - realRadius;
                        a0 = 270.0;
                        sweep = "0,0";
                        p0 = areaRect.BottomLeft;
                    }

                 
                    for (int i=0;i<range.Colors.Count;i++)
                    {
                        // Slice i covers a0 - step*i down to a0 - step*(i+1). For a0 90 with three
                        // colours the slices are 90–60, 60–30 and 30–0.
                        double angle0 = a0 - analAngle * i;
                        double angle1 = a0 - analAngle * (i + 1);                    
                        string data = "";

                        switch(info.Type)
                        {
                            case BackgroundPortfolioType.NestedSquare:
                                AlfaDPoint pA = center.GetLinePoint(angle0, radius);
                                AlfaDPoint pB = center.GetLinePoint(angle1, radius);
                                // For Right2Left the endpoints are swapped so the arc drawn with
                                // sweep flag 0 runs between them in the intended direction.
                                if(info.Orientation==BackgroundPortfolioOrientation.Right2Left){
                                    AlfaDPoint temp = pA;
                                    pA  = pB;
                                    pB = temp;
                                }
                                data = "M " + center.ToXmlString();
                                data = data + " L " + pA.ToXmlString();
                                // Path goes from the centre to pA, along an arc of the band's
                                // radius to pB, and closes. The result is a pie slice of the
                                // quarter circle.
                                data = data + " A  " + XmlConvert.ToString(radius) + "," + XmlConvert.ToString(radius) + " 0 " + sweep + " " + pB.ToXmlString();
                                data += " Z";
                                break;

                            case BackgroundPortfolioType.Wave:
                                // Wave slices end on the edges of the band's square rather than on
                                // an arc. Each angle is projected onto the top or right edge (or
                                // bottom or left for Right2Left).
                                AlfaDPoint pA1 = GetConnectionPoint(angle0, areaRect, info.Orientation);
                                AlfaDPoint pB1 = GetConnectionPoint(angle1, areaRect, info.Orientation);

                                data = "M " + center.ToXmlString();
                                data = data + " L " + pA1.ToXmlString();
                                // A slice that straddles the 45-degree diagonal also passes
                                // through the square's corner. With 30-degree slices the middle
                                // slice 60–30 gets the corner point added.
                                if ((angle0 > a0 - 45) && (angle1 < a0 - 45))
                                {
                                    data = data + " L " + p0.ToXmlString();
                                }
                                data = data + " L " + pB1.ToXmlString();
                                data += " Z";
                        
                                break;

                            case BackgroundPortfolioType.CheckerBoard:
							{
								break;
							}
                        }

                        HtmlGenericControl arc = aGroup.CreateControl("path");
                        arc.AddClass("pf-svg-gridline");
                        arc.Attributes["d"] = data;

                        Color c = ((ChartColorRange)info.Range[j]).Colors[i].Color;

                        // Uncoloured slices use the portfolio's default back colour, and white if
                        // that is empty too.
                        if (c == Color.Empty)
                            c = ((AlfaPortfolioGraphics)(back)).DefaultBackColor;

                        if (c != Color.Empty)
                            arc.Attributes["fill"] = AlfaColorTranslator.ToHtml(c);
                        else
                            arc.Attributes["fill"] = "white"; ;
                    }

                }

                // Left2Right output is reordered: the back rect stays first and the remaining
                // children are reversed. The last range added is painted first, and earlier ranges
                // lie above it.
                if (info.Orientation == BackgroundPortfolioOrientation.Left2Right)
                {
                    HtmlGenericControl[] hControls = new HtmlGenericControl[aGroup.Controls.Count];
                    aGroup.Controls.CopyTo(hControls,0);
                    aGroup.Controls.Clear();
                    aGroup.Controls.Insert(0, hControls[0]);
                    for (int ijk = hControls.Length - 1, le = 1; ijk >= 1; ijk--, le++)
                        aGroup.Controls.Insert(le, hControls[ijk]);
                }
            }
        }

        /// <summary>
        /// Draws the checkerboard background from band boundaries shared by both axes. Boundary
        /// arrays run from the plot edge through each range's scaled MinValue to the opposite edge.
        /// Cells are coloured by range along diagonals, and indexes past the last range fall back
        /// to DefaultBackColor.
        /// </summary>
        private void AddCheckerBoardBackground(HtmlGenericControl aGroup)
        {
            BackgroundPortfolioGraphics back = (BackgroundPortfolioGraphics)this.portfolio;

            BackgroundPortfolioInfo info = back.BackInfo;
			int count = info.Range.Count;
            double totalAngle = Math.Abs(this.portfolio.MaxX - this.portfolio.MinX);

			// count + 2 entries: index 0 is the origin edge, 1..count are range boundaries, and
			// count + 1 is the far edge.
			double[] realXPos = new double[count + 2];
			double[] realYPos = new double[count + 2];

			for (int j=0;j<count;j++)
            {
				ChartColorRange range = (ChartColorRange)info.Range[j];

                double realValue = range.MinValue;
                double realsValue = realValue;
                double realRadius = 0 + (realValue - portfolio.MinX) * (this.contentWidth / totalAngle);
                double realYPos1 = this.contentHeight - 0 - realRadius;

				realXPos[j+1] = realRadius;
				realYPos[j+1] = realYPos1;
			}

			realXPos[0] = 0;
			realYPos[0] = this.contentHeight;
			realXPos[count + 1] = 0 + this.contentWidth;
			realYPos[count + 1] = 0;

			if (info.Orientation == BackgroundPortfolioOrientation.Left2Right)
			{
				// For Left2Right, cell (yIndex, j) takes range yIndex + j. With two ranges, cell
				// (0,0) uses range 0, (0,1) range 1, and (1,1) the default colour.
				for (int yIndex = 0; yIndex < count+1; yIndex++)
				{
					Color col = Color.Empty;

					for (int i = yIndex, j = 0; j < count+1; i++, j++)
					{
						if (i < count)
							col = ((ChartColorRange)info.Range[i]).Colors[0].Color;
						else
							col = this.portfolio.DefaultBackColor;

						this.CreateCheckerBoardPath(aGroup, realXPos, realYPos, yIndex, j, col);
					}
				}
			}
			else
			{
				if (info.Orientation == BackgroundPortfolioOrientation.Right2Left)
				{
					// For Right2Left the walk runs backwards. The range index falls together with
					// j, and indexes outside 0..count-1 use the default colour.
					for (int yIndex = count; yIndex >= 1; yIndex--)
					{
						Color col = Color.Empty;

						for (int i = yIndex, j = count; j  >= 0; i--, j--)
						{
							if (i < count && i >= 0)
								col = ((ChartColorRange)info.Range[i]).Colors[0].Color;
							else
								col = this.portfolio.DefaultBackColor;

							this.CreateCheckerBoardPath(aGroup, realXPos, realYPos, yIndex, j, col);
						}
					}
				}
			}
        }



		/// <summary>
		/// Emits one rectangular cell as a closed path. Despite the names, parameter i selects the
		/// x band and parameter yIndex selects the y band. A cell clamped to zero width or height
		/// is not drawn.
		/// </summary>
		private void CreateCheckerBoardPath(HtmlGenericControl aGroup, double[] realXPos, double[] realYPos, int i, int yIndex, Color aColor)
		{
			string data = "";

			// Y boundaries decrease as the index rises, so band yIndex + 1 gives the top and band
			// yIndex the bottom.
			AlfaDPoint topLeftP = new AlfaDPoint(realXPos[i], realYPos[yIndex + 1]);
			AlfaDPoint bottomRightP = new AlfaDPoint(realXPos[i + 1], realYPos[yIndex]);
			AlfaDRect boundRect = NormalizeAndReduce(topLeftP, bottomRightP);

			if (boundRect.Width == 0 || boundRect.Height == 0)
				return;

			data = "M " + boundRect.BottomLeft.ToXmlString();
			data = data + " L " + boundRect.TopLeft.ToXmlString();
			data = data + " L " + boundRect.TopRight.ToXmlString();
			data = data + " L " + boundRect.BottomRight.ToXmlString();
			data += " Z";
			
			HtmlGenericControl square = aGroup.CreateControl("path");
			square.AddClass("pf-svg-gridline");
			square.Attributes["d"] = data;
			if (aColor != Color.Empty)
				square.Attributes["fill"] = AlfaColorTranslator.ToHtml(aColor);
			else
				square.Attributes["fill"] = "white"; ;
		}

		/// <summary>
		/// Builds a rect from two corners, normalises it, and clamps every edge into
		/// 0..contentWidth and 0..contentHeight. A Right of 1100 becomes 1000, and a band lying
		/// wholly outside collapses to zero size.
		/// </summary>
		private AlfaDRect NormalizeAndReduce(AlfaDPoint tlp, AlfaDPoint brp)
        {
            AlfaDRect rect = new AlfaDRect(tlp, brp);
            rect.Normalize();
            if (rect.Left < 0)
                rect.Left = 0;
            if (rect.Left > this.contentWidth)
                rect.Left = this.contentWidth;
            if (rect.Top < 0)
                rect.Top = 0;
            if (rect.Top > this.contentHeight)
                rect.Top = this.contentHeight;
            if (rect.Right < 0)
                rect.Right = 0;
            if (rect.Right > this.contentWidth)
                rect.Right = this.contentWidth;
            if (rect.Bottom < 0)
                rect.Bottom = 0;
            if (rect.Bottom > this.contentHeight)
                rect.Bottom = this.contentHeight;
            return rect;
        }

        /// <summary>
        /// Projects a ray from the band's corner centre onto the edge of its square for Wave
        /// slices. An orientation other than the two handled returns an empty point.
        /// </summary>
        private AlfaDPoint GetConnectionPoint(double anAngle,AlfaDRect aRect,BackgroundPortfolioOrientation anOrientation)
        {
            AlfaDPoint anRes = AlfaDPoint.Empty;

            if (anOrientation == BackgroundPortfolioOrientation.Left2Right)
            {
                // Steep rays hit the top edge. With side 300 and 60 degrees, x = Left + 300·tan
                // 30° ≈ Left + 173.2.
                if (anAngle > 45)
                {
                    anRes.Y = aRect.Top;
                    anRes.X = aRect.Left + aRect.Height * Math.Tan((90 - anAngle) * Math.PI/180.0);
                }
                // Shallow rays hit the right edge. At 30 degrees with side 300, y = Bottom −
                // 173.2.
                if (anAngle < 45)
                {
                    anRes.X = aRect.Right;
                    anRes.Y = aRect.Bottom - aRect.Width * Math.Tan(anAngle * Math.PI/180.0);
        
                }
                if ((int)anAngle == 45)
                {
                    anRes.Y = aRect.Top;
                    anRes.X = aRect.Right;
                }
            }
            else
            {
                if (anOrientation == BackgroundPortfolioOrientation.Right2Left)
                {
                    // Right2Left mirrors this around 225 degrees. Steeper rays meet the bottom
                    // edge, shallower ones the left edge, and 225 itself meets the bottom-left
                    // corner.
                    if (anAngle > 225)
                    {
                        anRes.Y = aRect.Bottom; 
                        anRes.X = aRect.Right - aRect.Height * Math.Tan((270 - anAngle) * Math.PI/180.0);
                    }
                    if (anAngle < 225)
                    { 
                        anRes.X = aRect.Left; 
                        anRes.Y = aRect.Top + aRect.Width*Math.Tan((anAngle - 180) * Math.PI/180.0);
                    }
                    if ((int)anAngle == 225)
                    { 
                        anRes.Y = aRect.Bottom; 
                        anRes.X = aRect.Left; 
                    }
                }
            }
            return anRes;
        }

		/// <summary>
		/// Draws each portfolio polyline as an unfilled SVG path in viewBox units, with the line's
		/// colour, width and dash style. Lines with fewer than two points are skipped.
		/// </summary>
		private void AddLines(HtmlGenericControl aParent)
		{
            if (this.portfolio.Lines == null)
                return;

            HtmlGenericControl g = aParent.CreateControl("g");

		    // A zero or negative data span is replaced by 1 so the scale factor stays finite.
		    double dWidth = portfolio.MaxX - portfolio.MinX;
            double dHeight = portfolio.MaxY - portfolio.MinY;
            if (dWidth <= 0)
                dWidth = 1.0;
            if (dHeight <= 0)
                dHeight = 1.0;

            for (int i = 0; i < portfolio.Lines.Count; i++)
			{
				AlfaPortfolioLine line = (AlfaPortfolioLine)portfolio.Lines[i];
                if (line.Points == null || line.Points.Length < 2)
                    continue;

				HtmlGenericControl svgLine = aParent.CreateControl("path");
				string sdata = "";
                PointF p0 = line.Points[0];
                // Same mapping as the bubbles: x grows right from MinX, and y is flipped so MinY
                // lies at the bottom edge.
                p0.X = (float)(0 + (p0.X - portfolio.MinX) * (contentWidth / dWidth));
                p0.Y = (float)(contentHeight - 0 - (p0.Y - portfolio.MinY) * (contentHeight / dHeight));
				sdata = "M " + XmlConvert.ToString(p0.X) + " " + XmlConvert.ToString(p0.Y);
                for (int j = 1; j < line.Points.Length; j++)
				{
                    PointF pt = line.Points[j];
                    pt.X = (float)(0 + (pt.X - portfolio.MinX) * (contentWidth / dWidth));
                    pt.Y = (float)(contentHeight - 0 - (pt.Y - portfolio.MinY) * (contentHeight / dHeight));
                    sdata = sdata + " L " + XmlConvert.ToString(pt.X) + " " + XmlConvert.ToString(pt.Y);
				}
				svgLine.Attributes["fill"] = "none";
				svgLine.Attributes["d"] = sdata;
				svgLine.Attributes["stroke"] = AlfaColorTranslator.ToHtml(line.Color);
				svgLine.Attributes["stroke-width"] = XmlConvert.ToString(line.Width)+"px";
				SetDashStyle(svgLine,line.Style);
			}
		}

        /// <summary>
        /// Dash patterns come from the shared SvgLineStyleManager so lines match other SVG
        /// renderers.
        /// </summary>
        private void SetDashStyle(HtmlGenericControl aControl, DashStyle aStyle)
        {
            SvgLineStyleManager.SetDashStyle(aControl, aStyle);
        }

        /// <summary>
        /// Draws one shape group per data item in power order and collects per-item data for
        /// labelling. It then lays out and draws labels and emits the trend lines. The working
        /// lists are cleared at the end so a later render starts empty.
        /// </summary>
        private void AddBubbles(HtmlGenericControl aParent)
		{
			HtmlGenericControl g = aParent.CreateControl("g");
			g.ID = bubblesGroup;

			double minPower = 0;
			double maxPower = 1;

			// Equal configured bounds mean no explicit power range, so the range is taken from the
			// data instead.
			if (portfolio.MinPower == portfolio.MaxPower)
				CalculateMinMaxPower(out minPower, out maxPower);
			else
			{
				minPower = portfolio.MinPower;
				maxPower = portfolio.MaxPower;
			}
            
            // Bubble radii range from 1/40 to 1/8 of the viewBox height: 25 to 125 units at height
            // 1000.
            double minBubbleRadius = this.contentHeight / 40.0;
			double maxBubbleRadius = this.contentHeight / 8.0;
            double dWidth = portfolio.MaxX - portfolio.MinX;
            double dHeight = portfolio.MaxY - portfolio.MinY;
            if (dWidth <= 0)
                dWidth = 1.0;
            if (dHeight <= 0)
                dHeight = 1.0;
			// A copy is sorted so the portfolio's own item order is untouched. Bubbles are
			// appended, and thus painted, in SortByPower order.
			AlfaPortfolioItemArray dataCopy = new AlfaPortfolioItemArray(this.portfolio.PortfolioData);
            dataCopy.SortByPower();
			for (int i=0;i<dataCopy.Count;i++)
			{
				AlfaPortfolioItem item = (AlfaPortfolioItem)dataCopy[i];

                double xValue = item.XValue;
                double yValue = item.YValue;
                // Out-of-range values are pinned to the axis limits, so such items sit on the plot
                // border.
                if (item.XValue > portfolio.MaxX)
                {
                    xValue = portfolio.MaxX; 
                }
                if (item.XValue < portfolio.MinX)
                {
                    xValue = portfolio.MinX;
                }
                if (item.YValue > portfolio.MaxY)
                {
                    yValue = portfolio.MaxY;
                }
                if (item.YValue < portfolio.MinY)
                {
                    yValue = portfolio.MinY;
                }

                double realx = 0 + (xValue - portfolio.MinX) * (this.contentWidth / dWidth);
                double realy = this.contentHeight - 0 - (yValue - portfolio.MinY) * (this.contentHeight / dHeight);

                // Icon items take the icon's diagonal as radius. A 30 by 40 icon gives 50. Others
                // scale with power.
                double radius = (item.ShapeSource == AlfaPortfolioItem.ItemShapeSource.Icon && item.ItemIcon != null) ? Math.Sqrt(item.ItemIcon.height * item.ItemIcon.height + item.ItemIcon.width * item.ItemIcon.width) : CalculateRadius(minBubbleRadius, maxBubbleRadius, minPower, maxPower, item.Power);

                // Centres are kept at least one radius from every edge. A radius-50 bubble at x
                // 990 moves to 950.
                realx = Math.Min(realx, this.contentWidth - radius);
                realy = Math.Min(realy, this.contentHeight - radius);
                realx = Math.Max(realx, radius);
                realy = Math.Max(realy, radius);

				var (shape, bubble) = this.AddBubble(g, realx, realy, radius, item);

                string shapeTypeName = shape.ToString();
                // nodeParametersList, bubbleList and portfolioItemList are appended in the same
                // order. DrawLabelsAndConnectors reads them with one running index, so they must
                // stay in step.
                _portfolioLabelling.nodeParametersList.Add((realx, realy, radius, shapeTypeName, item.LabelText, item.LabelHeight));
                bubbleList.Add(bubble);
                portfolioItemList.Add(item);
                trendLinesSvg.AddPortfolioItem(item, shape);
            }

            int LabelCount = _portfolioLabelling.nodeParametersList.Count();
            // The layout graph is built from the collected node parameters. Its initial node list
            // drives the label loop.
            _portfolioLabelling.layoutGraph = _portfolioLabelling.CreateGraph();
            DrawLabelsAndConnectors(g);

            // Link references are generated after every item has been added, then the trend-line
            // markup is written into the SVG root rather than the bubble group.
            trendLinesSvg.GenerateLinkRefs(portfolio);
            trendLinesSvg.GenerateTrendLinesMarkup(aParent);

            this.bubbleList.Clear();
            this.portfolioItemList.Clear();
		}

        /// <summary>
        /// For each labelled node, reads the placed label box and measures the text with GDI+.
        /// Empty labels and labels overlapping an already drawn label are skipped. Each kept label
        /// gets a mask that hides the connector over its bubble, a connector line, a bounding rect
        /// and a scaled text element.
        /// </summary>
        private void DrawLabelsAndConnectors(HtmlGenericControl aGroup)
        {
            int i = 0;
            Rectangle boundingRect;
            List<Rectangle> boundingRectList = new List<Rectangle>();
            int nodeCount = _portfolioLabelling.layoutGraph.Nodes.Count();
            List<int> idOfLabelsOutsideNodes = new List<int>();

            // The connector start and the bounding rect's bottom are both moved down by this many
            // units.
            int lineDownOffset = 4;
            foreach (var node in _portfolioLabelling.initialNodeList)
            {
                var labelLayouts = _portfolioLabelling.layoutGraph.GetLabelLayout(node);

                double xPosition = (labelLayouts[0].BoundingBox).X;
                double yPosition = (labelLayouts[0].BoundingBox).Y;
                var nodeCenter = _portfolioLabelling.layoutGraph.GetCenter(node);
                var labelCenter = _portfolioLabelling.layoutGraph.GetCenter(node);
                var newLabelCenter = _portfolioLabelling.layoutGraph.GetCenter(node);

                double realxItem = _portfolioLabelling.nodeParametersList[i].Item1;
                double realyItem = _portfolioLabelling.nodeParametersList[i].Item2;
                double radius = _portfolioLabelling.nodeParametersList[i].Item3;

                bool isDrawn = true;

                using Image img = new Bitmap(1, 1);
                using Graphics drawing = Graphics.FromImage(img);

                // Label text is measured with a generic sans-serif font: 7, 9 or 11 points for
                // LabelHeight S, M or L, and 9 otherwise.
                int fontPoints = 9;

                if (portfolioItemList[i].LabelHeight == "S")
                {
                    fontPoints = 7;
                }
                if (portfolioItemList[i].LabelHeight == "M")
                {
                    fontPoints = 9;
                }
                if (portfolioItemList[i].LabelHeight == "L")
                {
                    fontPoints = 11;
                }

                if (string.IsNullOrEmpty(_portfolioLabelling.nodeParametersList[i].Item5))
                {
                    isDrawn = false;
                }

                using Font textFont = new Font(FontFamily.GenericSansSerif, fontPoints);
                // Measuring needs a Graphics, so a 1 by 1 bitmap is created for it. Only the text
                // size is used.
                System.Drawing.SizeF textSize = drawing.MeasureString(_portfolioLabelling.nodeParametersList[i].Item5, textFont);
                boundingRect = new Rectangle((int)xPosition, (int)yPosition, (int)textSize.Width, (int)textSize.Height);

                // Overlap is tested only against labels already kept in this loop, so an earlier
                // label takes priority over a later one that collides with it.
                foreach (Rectangle boundRect in boundingRectList)
                {
                    if (boundingRect.IntersectsWith(boundRect))
                    {
                        idOfLabelsOutsideNodes.Add(i);
                        isDrawn = false;
                    }
                }

                if (isDrawn)
                {
                    string strI = i.ToString();
                    string fwStrI = i.ToString();
                    AlfaHtmlAttributesCollection maskHashAttrs = null;

                    // The mask is white over a 1000 by 1000 area and black where the bubble is. A
                    // line using it is hidden inside the bubble and visible outside.
                    if (_portfolioLabelling.nodeParametersList[i].Item4 == "PrideRen.PortfolioElements.PortfolioItemCircle")
                    {
                        HtmlGenericControl circle_defs = aGroup.CreateControl("defs");
                        HtmlGenericControl circle_mask = circle_defs.CreateControl("mask");
                        AlfaHtmlAttributesCollection Cattrs = circle_mask.Attributes;
                        Cattrs["id"] = "hole" + strI;
                        Cattrs["x"] = "0";
                        Cattrs["y"] = "0";
                        Cattrs["width"] = "1000";
                        Cattrs["height"] = "1000";
                        HtmlGenericControl circle = circle_mask.CreateControl("rect");
                        AlfaHtmlAttributesCollection rectAttr = circle.Attributes;
                        rectAttr["x"] = "0";
                        rectAttr["y"] = "0";
                        rectAttr["width"] = "1000";
                        rectAttr["height"] = "1000";
                        rectAttr["fill"] = "white";
                        HtmlGenericControl circleInnerEll = circle_mask.CreateControl("ellipse");
                        AlfaHtmlAttributesCollection ellAttr = circleInnerEll.Attributes;
                        ellAttr["cx"] = realxItem.ToString();
                        ellAttr["cy"] = realyItem.ToString();
                        ellAttr["rx"] = radius.ToString();
                        ellAttr["ry"] = radius.ToString();
                        ellAttr["fill"] = "black";
                        maskHashAttrs = Cattrs;
                    }
                    // Polygon shapes reuse the bubble's own path data for the black part, so the
                    // hole matches the shape exactly.
                    if (_portfolioLabelling.nodeParametersList[i].Item4 == "PrideRen.PortfolioElements.PortfolioItemFlippedTriangle" ||
                        _portfolioLabelling.nodeParametersList[i].Item4 == "PrideRen.PortfolioElements.PortfolioItemTriangle" ||
                        _portfolioLabelling.nodeParametersList[i].Item4 == "PrideRen.PortfolioElements.PortfolioItemDiamond" ||
                        _portfolioLabelling.nodeParametersList[i].Item4 == "PrideRen.PortfolioElements.PortfolioItemRectangle")
                    {
                        HtmlGenericControl circle_defs = aGroup.CreateControl("defs");
                        HtmlGenericControl circle_mask = circle_defs.CreateControl("mask");
                        AlfaHtmlAttributesCollection Cattrs = circle_mask.Attributes;
                        Cattrs["id"] = "hole" + strI;
                        Cattrs["x"] = "0";
                        Cattrs["y"] = "0";
                        Cattrs["width"] = "1000";
                        Cattrs["height"] = "1000";
                        HtmlGenericControl circle = circle_mask.CreateControl("rect");
                        AlfaHtmlAttributesCollection rectAttr = circle.Attributes;
                        rectAttr["x"] = "0";
                        rectAttr["y"] = "0";
                        rectAttr["width"] = "1000";
                        rectAttr["height"] = "1000";
                        rectAttr["fill"] = "white";
                        HtmlGenericControl circleInnerEll = circle_mask.CreateControl("path");
                        circleInnerEll.Attributes["d"] = bubbleList[i].Attributes["d"];
                        maskHashAttrs = Cattrs;
                    }
                    else
                    {
                        HtmlGenericControl circle_defs = aGroup.CreateControl("defs");
                        HtmlGenericControl circle_mask = circle_defs.CreateControl("mask");
                        AlfaHtmlAttributesCollection Cattrs = circle_mask.Attributes;
                        Cattrs["id"] = "hole" + strI;
                        Cattrs["x"] = "0";
                        Cattrs["y"] = "0";
                        Cattrs["width"] = "1000";
                        Cattrs["height"] = "1000";
                        HtmlGenericControl circle = circle_mask.CreateControl("rect");
                        AlfaHtmlAttributesCollection rectAttr = circle.Attributes;
                        rectAttr["x"] = "0";
                        rectAttr["y"] = "0";
                        rectAttr["width"] = "1000";
                        rectAttr["height"] = "1000";
                        rectAttr["fill"] = "white";
                        HtmlGenericControl circleInnerEll = circle_mask.CreateControl("ellipse");
                        AlfaHtmlAttributesCollection ellAttr = circleInnerEll.Attributes;
                        ellAttr["cx"] = realxItem.ToString();
                        ellAttr["cy"] = realyItem.ToString();
                        ellAttr["rx"] = radius.ToString();
                        ellAttr["ry"] = radius.ToString();
                        ellAttr["fill"] = "black";
                        maskHashAttrs = Cattrs;
                    }

                    double labelX = xPosition;
                    double labelY = yPosition;

                    bool isTopLeft = false;
                    bool isTopRight = false;
                    bool isBottomLeft = false;

                    // SVG y grows downward, so a label centre with Y at or above the node centre's
                    // Y lies below the bubble. The comments on the four branches name the label's
                    // side.
                    PointF labelBoxCenter = _portfolioLabelling.GetRectangleCenter(labelLayouts[0].BoundingBox);

                    if (labelBoxCenter.X >= nodeCenter.X && labelBoxCenter.Y >= nodeCenter.Y)  //Right bottom
                    {
                        // The connector's label-side end is moved by the label's height or width
                        // depending on the side, so the line meets the label box at a corner.
                        labelY = labelY - boundingRect.Height;
                        isBottomLeft = true;
                    }

                    if (labelBoxCenter.X >= nodeCenter.X && labelBoxCenter.Y < nodeCenter.Y)  //Right Top
                    {
                        isTopLeft = true;
                    }

                    if (labelBoxCenter.X < nodeCenter.X && labelBoxCenter.Y >= nodeCenter.Y)  //Left bottom
                    {
                        labelX = labelX + boundingRect.Width;
                        labelY = labelY - boundingRect.Height;
                        isBottomLeft = true;
                    }

                    if (labelBoxCenter.X < nodeCenter.X && labelBoxCenter.Y < nodeCenter.Y)  //Left Top
                    {
                        labelX = labelX + boundingRect.Width;
                        isTopRight = true;
                    }

                    // Connector runs from the adjusted label corner to the bubble centre. Its
                    // colour defaults to #333333 and it is masked by this label's hole.
                    HtmlGenericControl lineSvg = aGroup.CreateControl("line");
                    AlfaHtmlAttributesCollection lineSvgAttrs = lineSvg.Attributes;
                    lineSvgAttrs["x1"] = labelX.ToString();
                    lineSvgAttrs["y1"] = (labelY + lineDownOffset).ToString();
                    lineSvgAttrs["x2"] = realxItem.ToString();
                    lineSvgAttrs["y2"] = realyItem.ToString();
                    if (portfolioItemList[i].LabelConnectionColor == null)
                    {
                        ((HtmlGenericControl)lineSvg).Attributes["stroke"] = "#333333";
                    }
                    else
                    {
                        ((HtmlGenericControl)lineSvg).Attributes["stroke"] = AlfaColorTranslator.ToHtml(portfolioItemList[i].LabelConnectionColor.Value);
                    }
                    lineSvgAttrs["stroke-width"] = "1";
                    lineSvgAttrs["mask"] = "url(#hole" + strI + ")";


                    HtmlGenericControl circleSvg = bubbleList[i];
                    string maskId = "hole" + strI;
                    // The bubble gets lm_id and tx_id attributes naming its mask and text, and the
                    // text element carries the same tx_id.
                    maskHashAttrs["id"] = maskId;
                    ((HtmlGenericControl)circleSvg).Attributes["lm_id"] = maskId;
                    ((HtmlGenericControl)circleSvg).Attributes["tx_id"] = "text" + fwStrI;
                    // Outline box from yPosition minus the text height down to yPosition plus the
                    // line offset. The border defaults to #333333 and the fill to none.
                    HtmlGenericControl boundsRect = aGroup.CreateControl("rect");
                    ((HtmlGenericControl)boundsRect).Attributes["x"] = xPosition.ToString();
                    ((HtmlGenericControl)boundsRect).Attributes["y"] = (yPosition - boundingRect.Height).ToString();
                    ((HtmlGenericControl)boundsRect).Attributes["width"] = boundingRect.Width.ToString();
                    ((HtmlGenericControl)boundsRect).Attributes["height"] = (boundingRect.Height + lineDownOffset).ToString();
                    if (portfolioItemList[i].LabelBorderColor == null)
                    {
                        ((HtmlGenericControl)boundsRect).Attributes["stroke"] = "#333333";
                    }
                    else
                    {
                        ((HtmlGenericControl)boundsRect).Attributes["stroke"] = AlfaColorTranslator.ToHtml(portfolioItemList[i].LabelBorderColor.Value);
                    }
                    ((HtmlGenericControl)boundsRect).Attributes["stroke-width"] = "1";
                    if (portfolioItemList[i].LabelBackgroundColor == null)
                    {
                        ((HtmlGenericControl)boundsRect).Attributes["fill"] = "none";
                    }
                    else
                    {
                        ((HtmlGenericControl)boundsRect).Attributes["fill"] = AlfaColorTranslator.ToHtml(portfolioItemList[i].LabelBackgroundColor.Value);
                    }

                    //Label
                    string sTranslateX = xPosition.ToString();
                    string sTranslateY = yPosition.ToString();
                    string sScaleX = "1.342";
                    string sScaleY = "2";
                    // Translates to the label anchor, scales by 1.342 in x and 2 in y, and
                    // translates back. The text therefore grows about its anchor point instead of
                    // about the SVG origin.
                    string sTransform = "matrix(1,0,0,1," + sTranslateX + "," + sTranslateY + ") matrix(" +
                        sScaleX + ",0,0," + sScaleY + ",0,0) matrix(1,0,0,1,-" + sTranslateX + ",-" + sTranslateY + ")";

                    HtmlGenericControl textPath = aGroup.CreateControl("text");
                    textPath.InnerText = _portfolioLabelling.nodeParametersList[i].Item5;
                    AlfaHtmlAttributesCollection txt_attrs = textPath.Attributes;
                    txt_attrs["transform"] = sTransform;
                    txt_attrs["x"] = sTranslateX.ToString();
                    if (isTopRight)
                    {
                        txt_attrs["y"] = (labelY + 2 * boundingRect.Height).ToString();
                    }
                    if (isBottomLeft)
                    {
                        txt_attrs["y"] = (labelY + boundingRect.Height).ToString();
                    }
                    if (isTopLeft)
                    {
                        txt_attrs["y"] = (labelY + boundingRect.Height).ToString();
                    }
                    txt_attrs["y"] = sTranslateY.ToString();
                    if (portfolioItemList[i].LabelForeColor == null)
                    {
                        txt_attrs["fill"] = "#333333";
                    }
                    else
                    {
                        txt_attrs["fill"] = AlfaColorTranslator.ToHtml(portfolioItemList[i].LabelForeColor.Value);
                    }

                    // Font size follows LabelHeight with the same 7, 9 and 11 steps used for
                    // measuring. Other values leave font-size unset.
                    if (portfolioItemList[i].LabelHeight == "S")
                    {
                        txt_attrs["font-size"] = "7";
                    }
                    if (portfolioItemList[i].LabelHeight == "M")
                    {
                        txt_attrs["font-size"] = "9";
                    }
                    if (portfolioItemList[i].LabelHeight == "L")
                    {
                        txt_attrs["font-size"] = "11";
                    }

                    txt_attrs["tx_id"] = "text" + fwStrI;
                    // The viewBox size is written on every label, under these attribute names, as
                    // it stands at render time.
                    txt_attrs["viebox_width"] = this.contentWidth.ToString();
                    txt_attrs["viebox_height"] = this.contentHeight.ToString();
                    txt_attrs["class"] = "text_label";
                    boundingRectList.Add(boundingRect);
                }

                i += 1;
            }

            // Each rectangle listed by the labelling helper for outside nodes is outlined in
            // orange in the bubble group.
            foreach (var item in _portfolioLabelling.coordListOfOutsideNaodes)
            {
                HtmlGenericControl outsideRect = aGroup.CreateControl("rect");
                ((HtmlGenericControl)outsideRect).Attributes["x"] = (item.Item1).ToString();
                ((HtmlGenericControl)outsideRect).Attributes["y"] = (item.Item2).ToString();
                ((HtmlGenericControl)outsideRect).Attributes["width"] = (item.Item3).ToString();
                ((HtmlGenericControl)outsideRect).Attributes["height"] = (item.Item4).ToString();
                ((HtmlGenericControl)outsideRect).Attributes["stroke"] = "orange";
                ((HtmlGenericControl)outsideRect).Attributes["stroke-width"] = "1";
            }

            // Helper lists are cleared so a later render starts with no stale nodes.
            _portfolioLabelling.nodeParametersList.Clear();
            _portfolioLabelling.initialNodeList.Clear();
            boundingRectList.Clear();
        }

        /// <summary>
        /// Creates one item's group. The group carries the link reference, navigation view,
        /// optional reference context and clip path. Inside it the factory's shape is given a fresh
        /// id and either the item's CSS class or inline fill, opacity and stroke. A tooltip is
        /// added when present.
        /// </summary>
        private (PortfolioItemShape, HtmlGenericControl) AddBubble(HtmlGenericControl aParent, double x, double y, double r, AlfaPortfolioItem it)
		{
            // A reference or view makes the portfolio create a link item before LinkRef is read
            // for the alfaref attribute.
            if (!it.Reference.IsEmpty || !String.IsNullOrEmpty(it.View))
            {
                // we need to create a hotlink to reference content
                this.portfolio.CreateLinkItem(it);
            }

            Color c = it.Color;
            HSLColor hslc = new HSLColor(c);
            double lum = hslc.Luminosity;
            // Darker shade for the stroke: luminosity halved with a floor of 75. Luminosity 120
            // gives 75, and 200 gives 100.
            hslc.Luminosity = Math.Min(Math.Max(lum * 2, 200), 240);
            Color pastel = (Color)hslc;
            hslc.Luminosity = Math.Max(lum / 2, 75);
            Color dark = (Color)hslc;

            string color = ColorTranslator.ToHtml(c);

            string className = "pf-bubble";
            string sView = this.bg.Control.GetNavigationView(it.Reference);
            HtmlGenericControl gBubble = aParent.CreateControl("g");
            gBubble.AddClass(className);
            gBubble.AddClass("torlafen-iactive");
            gBubble.Attributes["clip-path"] = "url(#gClip)";
            gBubble.Attributes["alfaref"] = it.LinkRef.ToString();
            gBubble.Attributes["alfaview"] = sView;

            if (it.RefContext != "")
            {
                // RefContext is split on ':'. "A:B" puts A in refcntx and B in cntxcont, and a
                // value without ':' sets only refcntx.
                AlfaStrArray parts = new AlfaStrArray(it.RefContext, ':');
                if (parts.Count > 0)
                    gBubble.Attributes["refcntx"] = parts[0];
                if (parts.Count > 1)
                    gBubble.Attributes["cntxcont"] = parts[1];
            }

            PortfolioItemShape shapeItem = itemShapeFactory.CreateShape(it, new AlfaDPoint(x, y), r);
            HtmlGenericControl bubble = shapeItem.GenerateSvgMarkup(gBubble);
            // The new id is stored on both the SVG element and the shape object, so trend lines
            // can refer to the element.
            shapeItem.ExternalId = bubble.Attributes["id"] = NextElementId;
            // A CSS class replaces all inline styling. Otherwise stroke values are also copied to
            // ostroke and ostroke-width.
            if (it.CssClass != "")
                bubble.AddClass(it.CssClass);
            else
            {
                AlfaHtmlAttributesCollection attrs = bubble.Attributes;
                attrs["fill"] = color;
                // Opacity is 1 minus transparency in invariant culture, so 0.25 becomes "0.75" in
                // any UI culture.
                attrs["opacity"] = (1-it.Transparency).ToString(CultureInfo.InvariantCulture);
                attrs["stroke"] = attrs["ostroke"] = ColorTranslator.ToHtml(dark);
                attrs["stroke-width"] = attrs["ostroke-width"] = it.Boundarywidth.ToString(CultureInfo.InvariantCulture);
            }
            if (it.ToolTip != "")
            {
                HtmlGenericControl title = bubble.CreateControl("title");
                title.InnerText = it.ToolTip.CleanInvalidXmlChars();
            }


            return (shapeItem, bubble);
        }

        /// <summary>
        /// Each read returns the current counter with an AGE_ prefix and then increments it, giving
        /// unique ids within this control.
        /// </summary>
        private string NextElementId => "AGE_" + unuqueElementIdEnumerator++.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Linear interpolation of radius from power. With scale 25..125 and power 50 in 0..100,
		/// relative is 0.5 and r is 75. Equal power bounds give the minimum radius; powers outside
		/// the bounds extrapolate past either end.
		/// </summary>
		private double CalculateRadius(double minScale,double maxScale, double minPower, double maxPower,double power)
		{
			double r = 0.0;	//result

			double relative = 0.0;
			if (maxPower - minPower != 0.0)
				relative = (power - minPower) / (maxPower - minPower);
			r = minScale + relative * (maxScale - minScale);

			return r;
		}

		/// <summary>
		/// Finds the smallest and largest item power by sorting all powers. Powers 3, 10 and 7 give
		/// 3 and 10. An empty portfolio keeps the defaults 0 and 1.
		/// </summary>
		private void CalculateMinMaxPower(out double minPower, out double maxPower)
		{
			minPower = 0.0;
			maxPower = 1.0;
			List<double> stats = new List<double>();
			for (int i=0;i<this.portfolio.PortfolioData.Count;i++)
			{
				AlfaPortfolioItem item = (AlfaPortfolioItem)portfolio.PortfolioData[i];
				stats.Add(item.Power);
			}
			stats.Sort();
			if (stats.Count > 0)
			{
				minPower = stats[0];
				maxPower = stats[stats.Count - 1];
			}
		}




        private AlfaPortfolioGraphics portfolio;
        private string mainDiv = "";
        private string yPanel = "";
        private string contentPanel = "";
        private string svgPanel = "";
        private string dummyPanel = "";
        private string xPanel = "";
        private string dummyTopPanel = "";
        private string qTopPanel = "";
        private string bubblesGroup = "";
        /// <summary>
        /// Strip thickness in pixels for the axis panels. Also published to the client as
        /// minTextHeight, with maxTextHeight as its upper counterpart.
        /// </summary>
        private int minTextHeight = 40;
        private int maxTextHeight = 100;
        private const int captionPadding = 20;
        private const int captionFontSize = 13;
        /// <summary>
        /// Published to the client as the offMargin attribute of the main div.
        /// </summary>
        private int offMargin = 20;
        private PortfolioTrendLinesSvg trendLinesSvg;
        private PortfolioItemShapeFactory itemShapeFactory;
        /// <summary>
        /// Shape elements and items in bubble order, indexed in step with the labelling node list.
        /// Filled and cleared within each AddBubbles call.
        /// </summary>
        private List<HtmlGenericControl> bubbleList = new List<HtmlGenericControl>();
        private List<AlfaPortfolioItem> portfolioItemList = new List<AlfaPortfolioItem>();
        /// <summary>
        /// Label layout helper that holds node parameters, the layout graph and the outside-node
        /// rectangles between AddBubbles and DrawLabelsAndConnectors.
        /// </summary>
        private ObdaLix.LabelLayout.PortfolioLabeling _portfolioLabelling = new PortfolioLabeling();
        /// <summary>
        /// Running counter behind NextElementId, seeded randomly in the constructor.
        /// </summary>
        private long unuqueElementIdEnumerator;
        private AlfaPresentationBusinessGraphics bg = null;
        /// <summary>
        /// Set once in the constructor. When true, CreateContent temporarily renders at _fittedSize
        /// and restores the portfolio size afterwards.
        /// </summary>
        private bool _needResize = false;
        private System.Drawing.Size _fittedSize = Size.Empty;
    }
}
