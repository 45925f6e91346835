/*
 * Turns the precomputed layout of a technology adoption phase diagram into SVG markup. The
 * constructor captures the graphics object, the clip id and an optional image callback, and picks
 * the text anchor from the model's right-to-left setting. FillSVGContainer sets the size, builds
 * the defs first (a clip path and arrow markers, kept in _defs and _markers) and then one
 * zoom-scaled group. It draws into that group in a fixed order: background, shell fills, axis
 * areas, shell lines, then the plot area. SVG paints in document order, so later elements cover
 * earlier ones. CreateDefs must run before the drawing methods, because the axis lines read
 * _markers and icon points write into _defs.
 */
using QuanoLix;
using static QuanoLix.TextMeasuring;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.BusinessGraphicsConverters;
using PrideRen.Html;
using PrideRen.PortfolioElements;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace PrideRen;

public class TechnologyAdoptionPhaseDiagramGraphicsConverter
{
	private readonly AlfaPresentationBusinessGraphics _bg;
	private readonly TechnologyAdoptionPhaseDiagramGraphics _gr;
	private readonly string _clipID;
	private readonly string _textAnchor;
	private HtmlGenericControl _defs;
	/// <summary>
	/// Maps an (ending style, colour) pair to a marker id and that marker's size ratio. CreateDefs
	/// fills it and CreateAxeLineMarkup reads it, so it stays null until FillSVGContainer has run.
	/// </summary>
	private IDictionary<Tuple<AlfaLinkArrowStyle, Color>, Tuple<string, double>> _markers;
	private Action<SVGImageCreatingEventArgs> _onCreatingImage;
	/// <summary>
	/// Created on the first icon point and then reused for every later icon drawn by this
	/// converter.
	/// </summary>
	private SVGImageElementProducer _imageProducer;

	public TechnologyAdoptionPhaseDiagramGraphicsConverter(AlfaPresentationBusinessGraphics anObject, string aClipID, Action<SVGImageCreatingEventArgs> anOnCreatingImage = null)
	{
		_bg = anObject;
		_clipID = aClipID;
		_onCreatingImage = anOnCreatingImage;
		// The explicit cast throws if GraphicObject is of any other non-null type.
		_gr = (TechnologyAdoptionPhaseDiagramGraphics)anObject.GraphicObject;
		// For right-to-left cultures each tspan ends at its x coordinate rather than starting
		// there.
		_textAnchor = anObject.ModelSource.IsRightToLeftCulture ? "end" : "start";
	}

    public HtmlGenericControl FillSVGContainer(HtmlGenericControl svg, SizeF aSize)
    {
        // Every float and double ToString() call that writes an attribute runs inside this block,
        // so the culture the switcher sets decides the number format. The switcher is disposed on
        // return.
        using (new TemporaryCultureSwitcher((CultureInfo)null))
        {
            float width = aSize.Width;
            float height = aSize.Height;

            AlfaHtmlAttributesCollection attr = svg.Attributes;
            // Width and height come from aSize unscaled, while the content group below is scaled.
            // With a zoom factor of 2, content laid out 100 units wide fills 200 units of this
            // box.
            attr["width"] = width.ToString();
            attr["height"] = height.ToString();

            // The defs go into the svg before the content group. The drawing steps need the
            // markers and defs that CreateDefs stores.
            CreateDefs(svg);
            HtmlGenericControl root = svg.CreateControl("g");
            root.Attributes["transform"] = $"scale({_bg.Zoom.Factor})";
            CreateSvgRepresentation(root);

            return svg;
        }
    }

    public string ConvertToSVGString(SizeF aSize)
    {
        HtmlGenericControl svg = new("svg");
        svg.SetSVGNameSpaceAttributes();

        // FillSVGContainer fills and returns the same element it was given.
        svg = FillSVGContainer(svg, aSize);
        return svg.GetOuterHtmlString();
    }

    private void CreateDefs(HtmlGenericControl aSvg)
    {
        // A new dictionary is built on each call, so markers never carry over between renderings.
        Dictionary<Tuple<AlfaLinkArrowStyle, Color>, Tuple<string, double>> defs = new();
        HtmlGenericControl defsCtrl = aSvg.CreateControl("defs");
        _defs = defsCtrl;

        // The clip rectangle starts right of the vertical axis area and spans the content size.
        // Curves point to it through _clipID, which keeps them out of the axis area.
        HtmlGenericControl clip = defsCtrl.CreateControl("clipPath");
        clip.ID = _clipID;
        AlfaHtmlAttributesCollection clipPath = clip.CreateControl("rect").Attributes;
        clipPath["x"] = _gr.VerticalAxeAreaWidth.ToString();
        clipPath["y"] = "0";
        clipPath["width"] = _gr.ContentWidth.ToString();
        clipPath["height"] = _gr.ContentHeight.ToString();

        int markerIndex = 0;
        void createMarkerDef(TechnologyAdoptionPhaseDiagramGraphics.Axe axe)
        {
            // These skip rules match CreateAxeLineMarkup. An axis that draws no line, or has no
            // arrow, gets no marker.
            if (axe.EndingStyle == AlfaLinkArrowStyle.None || axe.LineWidth <= 0 || axe.LineColor == Color.Empty)
            {
                return;
            }

            Tuple<AlfaLinkArrowStyle, Color> markerKey = Tuple.Create(axe.EndingStyle, axe.LineColor);
            // Both axes share one marker when their ending style and colour match. In that case
            // only the id ending in _1 is created.
            if (defs.ContainsKey(markerKey))
            {
                return;
            }

            // The pre-increment makes the first id end in "_1" and the second in "_2". The clip id
            // prefix keeps the ids apart between diagrams.
            string markerID = _clipID + "_marker_" + ++markerIndex;
            // The returned ratio is later multiplied by the line width to pull the axis line back
            // for the arrowhead.
            double markerRatio = SvgMarkers.AddMarkerDefinition(defsCtrl, axe.EndingStyle, false, markerID, axe.LineColor);
            defs.Add(markerKey, Tuple.Create(markerID, markerRatio));
        }

        createMarkerDef(_gr.HorizontalAxe);
        createMarkerDef(_gr.VerticalAxe);

        _markers = defs;
    }

    private void CreateSvgRepresentation(HtmlGenericControl aParent)
    {
        // The background is drawn only when a colour is set. It covers the whole content area
        // beneath everything else.
        if (_gr.BackgroundColor != Color.Empty)
        {
            HtmlGenericControl bgr = aParent.CreateControl("rect");
            AlfaHtmlAttributesCollection bgrAttr = bgr.Attributes;
            bgrAttr["x"] = "0";
            bgrAttr["y"] = "0";
            bgrAttr["width"] = _gr.ContentWidth.ToString();
            bgrAttr["height"] = _gr.ContentHeight.ToString();
            bgrAttr["fill"] = AlfaColorTranslator.ToHtml(_gr.BackgroundColor);
            bgrAttr["stroke"] = "none";
            bgrAttr["stroke-width"] = "0";
        }

        CreateHorizontalShellsMarkup(aParent);
        CreateVerticalShellsMarkup(aParent);

        CreateVerticalAxeAreaMarkup(aParent);
        CreateHorizontalAxeAreaMarkup(aParent);

        CreateHorizontalShellLinesMarkup(aParent);
        CreateVerticalShellLinesMarkup(aParent);

        CreatePlotAreaMarkup(aParent);
    }

    private void CreateHorizontalShellsMarkup(HtmlGenericControl aParent)
    {
        foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.HorizontalShells.Where(sh => sh.BackgroundColor != Color.Empty))
        {
            HtmlGenericControl g = aParent.CreateControl("g");
            HtmlGenericControl rect = g.CreateControl("rect");
            AlfaHtmlAttributesCollection attributes = rect.Attributes;
            attributes["x"] = item.Boundary.X.ToString();
            attributes["y"] = item.Boundary.Y.ToString();
            attributes["width"] = _gr.ContentWidth.ToString();
            // For a horizontal band, RenderWidth is its thickness along y, and the band runs
            // across the full content width.
            attributes["height"] = item.RenderWidth.ToString();
            attributes["fill"] = AlfaColorTranslator.ToHtml(item.BackgroundColor);
            attributes["stroke"] = "none";
            attributes["stroke-width"] = "0";
        }
    }

    private void CreateVerticalShellsMarkup(HtmlGenericControl aParent)
    {
        foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.VerticalShells.Where(sh => sh.BackgroundColor != Color.Empty))
        {
            HtmlGenericControl g = aParent.CreateControl("g");
            HtmlGenericControl rect = g.CreateControl("rect");
            AlfaHtmlAttributesCollection attributes = rect.Attributes;
            // The band ends at Boundary.X and reaches RenderWidth to the left. For example,
            // Boundary.X 300 and RenderWidth 80 give x=220 and width=80, running from y=0 down the
            // full content height.
            attributes["x"] = (item.Boundary.X - item.RenderWidth).ToString();
            attributes["y"] = "0";
            attributes["width"] = item.RenderWidth.ToString();
            attributes["height"] = _gr.ContentHeight.ToString();
            attributes["fill"] = AlfaColorTranslator.ToHtml(item.BackgroundColor);
            attributes["stroke"] = "none";
            attributes["stroke-width"] = "0";
        }
    }

    private void CreateVerticalAxeAreaMarkup(HtmlGenericControl aParent)
    {
        HtmlGenericControl vert = aParent.CreateControl("g");
        TechnologyAdoptionPhaseDiagramGraphics.Axe axe = _gr.VerticalAxe;
        // The line, the caption and the horizontal-shell labels are placed in group coordinates,
        // then rotated -90 degrees about AxeLineStart. A line that runs to the right is therefore
        // drawn upward.
        vert.Attributes["transform"] = $"rotate(-90,{axe.AxeLineStart.X},{axe.AxeLineStart.Y})";
        CreateAxeLineMarkup(vert, axe);
        CreateTextMarkup(vert, _gr.CaptionAttr, axe.CaptionLayout, axe.TextColor);
        foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.HorizontalShells.Where(sh => sh.LabelLayout != null))
        {
            CreateTextMarkup(vert, _gr.ItemAttr, item.LabelLayout, item.TextColor);
        }
    }

    private void CreateHorizontalAxeAreaMarkup(HtmlGenericControl aParent)
    {
        HtmlGenericControl horz = aParent.CreateControl("g");
        TechnologyAdoptionPhaseDiagramGraphics.Axe axe = _gr.HorizontalAxe;
        CreateAxeLineMarkup(horz, axe);
        CreateTextMarkup(horz, _gr.CaptionAttr, axe.CaptionLayout, axe.TextColor);

        // Labels placed InsidePlotArea are drawn by CreateVerticalShellsInPlotLabelsMarkup
        // instead. This keeps each label from being drawn in both places.
        if (_gr.VerticalShellsLabelsPlacement == TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement.OutsidePlotArea ||
            _gr.VerticalShellsLabelsPlacement == TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement.InsideShell)
        {
            foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.VerticalShells.Where(sh => sh.LabelLayout != null))
            {
                CreateTextMarkup(horz, _gr.ItemAttr, item.LabelLayout, item.TextColor);
            }
        }
    }

    private void CreateAxeLineMarkup(HtmlGenericControl aParent, TechnologyAdoptionPhaseDiagramGraphics.Axe anAxe)
    {
        // No line means no marker either. The same conditions kept this axis out of _markers.
        if (anAxe.LineColor == Color.Empty || anAxe.LineWidth <= 0)
        {
            return;
        }

        AlfaHtmlAttributesCollection lineAttrs = aParent.CreateControl("line").Attributes;
        double markerWidthGap = 0;
        // If no marker is found, the line keeps its full length and has no arrowhead.
        if (anAxe.EndingStyle != AlfaLinkArrowStyle.None &&
            _markers.TryGetValue(Tuple.Create(anAxe.EndingStyle, anAxe.LineColor), out Tuple<string, double> pair))
        {
            // The line is shortened by the marker ratio times the line width, so the arrowhead
            // ends near AxeLineEnd. For example, ratio 3 and width 2 pull x2 back by 6.
            markerWidthGap = pair.Item2 * anAxe.LineWidth;
            lineAttrs["marker-end"] = "url(#" + pair.Item1 + ")";
        }

        lineAttrs["x1"] = anAxe.AxeLineStart.X.ToString();
        lineAttrs["y1"] = anAxe.AxeLineStart.Y.ToString();
        // Only the X end is pulled back. The rotated vertical axis gets the same adjustment in its
        // own coordinates.
        lineAttrs["x2"] = ((anAxe.AxeLineEnd.X) - markerWidthGap).ToString();
        lineAttrs["y2"] = anAxe.AxeLineEnd.Y.ToString();
        lineAttrs["stroke"] = AlfaColorTranslator.ToHtml(anAxe.LineColor);
        lineAttrs["stroke-width"] = anAxe.LineWidth.ToString();
    }

    private void CreateTextMarkup(HtmlGenericControl aParent, TextAttributes aTextAttr, TechnologyAdoptionPhaseDiagramGraphics.TextLayoutInfo aTextLayoutInfo, Color aColor)
    {
        // A missing layout, or a layout without lines, writes no text element at all.
        if (aTextLayoutInfo?.LabelLayout is null)
        {
            return;
        }

        HtmlGenericControl text = aParent.CreateControl("text");
        AlfaHtmlAttributesCollection attributes = text.Attributes;
        // An empty item colour falls back to the diagram's foreground colour.
        attributes["fill"] = (aColor != Color.Empty ? AlfaColorTranslator.ToHtml(aColor) : AlfaColorTranslator.ToHtml(_gr.ForegroundColor));
        attributes["stroke"] = "none";

        AlfaCssStylesCollection style = text.Style;
        style["font-size"] = aTextAttr.Size.ToString() + "px";
        style["font-family"] = aTextAttr.Name;
        if (aTextAttr.Italic)
        {
            style["font-style"] = "italic";
        }
        if (aTextAttr.Bold)
        {
            style["font-weight"] = "bold";
        }

        // Each laid-out line becomes its own tspan at that line's rectangle origin. Line breaking
        // is therefore already decided by the layout.
        foreach (StringRectangleObject item in aTextLayoutInfo.LabelLayout)
        {
            HtmlGenericControl span = text.CreateControl("tspan");
            AlfaHtmlAttributesCollection runAttr = span.Attributes;
            RectangleF runRect = item.Rectangle;
            runAttr["x"] = runRect.X.ToString();
            runAttr["y"] = runRect.Y.ToString();
            runAttr["text-anchor"] = _textAnchor;
            span.InnerText = item.String.CleanInvalidXmlChars();
        }
    }

    private void CreateHorizontalShellLinesMarkup(HtmlGenericControl aParent)
    {
        foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.HorizontalShells.Where(sh => sh.LineWidth > 0 && sh.LineColor != Color.Empty))
        {
            HtmlGenericControl g = aParent.CreateControl("g");
            HtmlGenericControl line = g.CreateControl("line");
            AlfaHtmlAttributesCollection attributes = line.Attributes;
            attributes["x1"] = item.Boundary.X.ToString();
            attributes["y1"] = item.Boundary.Y.ToString();
            // The line runs from the shell boundary to the full diagram width (_gr.Width), not to
            // ContentWidth.
            attributes["x2"] = _gr.Width.ToString();
            attributes["y2"] = item.Boundary.Y.ToString();
            attributes["stroke"] = AlfaColorTranslator.ToHtml(item.LineColor);
            attributes["stroke-width"] = item.LineWidth.ToString();
            // Solid lines get no dash attributes. Only other styles are passed to the dash helper.
            if (item.LineStyle != DashStyle.Solid)
            {
                SvgLineStyleManager.SetDashStyle(line, item.LineStyle);
            }
        }
    }

    private void CreateVerticalShellLinesMarkup(HtmlGenericControl aParent)
    {
        foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.VerticalShells.Where(sh => sh.LineWidth > 0 && sh.LineColor != Color.Empty))
        {
            HtmlGenericControl g = aParent.CreateControl("g");
            HtmlGenericControl line = g.CreateControl("line");
            AlfaHtmlAttributesCollection attributes = line.Attributes;
            attributes["x1"] = item.Boundary.X.ToString();
            attributes["y1"] = item.Boundary.Y.ToString();
            attributes["x2"] = item.Boundary.X.ToString();
            // Each vertical shell line runs from its boundary point up to the top edge, y=0.
            attributes["y2"] = "0";
            attributes["stroke"] = AlfaColorTranslator.ToHtml(item.LineColor);
            attributes["stroke-width"] = item.LineWidth.ToString();
            if (item.LineStyle != DashStyle.Solid)
            {
                SvgLineStyleManager.SetDashStyle(line, item.LineStyle);
            }
        }
    }

    private void CreateVerticalShellsInPlotLabelsMarkup(HtmlGenericControl aParent)
    {
        if (_gr.VerticalShellsLabelsPlacement != TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement.InsidePlotArea)
        {
            return;
        }

        foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell item in _gr.VerticalShells.Where(sh => sh.LabelLayout != null))
        {
            // Each label gets its own group, which is drawn between the curves and the points.
            CreateTextMarkup(aParent.CreateControl("g"), _gr.ItemAttr, item.LabelLayout, item.TextColor);
        }
    }

    private void CreatePlotAreaMarkup(HtmlGenericControl aParent)
    {
        // Curves come first, then the in-plot shell labels, then the points. Points and their
        // labels therefore sit on top.
        CreateCurvesMarkup(aParent);
        CreateVerticalShellsInPlotLabelsMarkup(aParent);
        CreatePointsMarkup(aParent);
    }

    private void CreateCurvesMarkup(HtmlGenericControl aParent)
    {
        foreach (TechnologyAdoptionPhaseDiagramGraphics.Curve item in _gr.Curves.Where(cu => cu.LineWidth > 0 && cu.LineColor != Color.Empty))
        {
            // These transposed control points are turned into SVG path data by the B-spline
            // helper.
            IList<AlfaDPoint> source = item.ControlPointsTransposedToRender;
            HtmlGenericControl curve = aParent.CreateControl("path");
            AlfaHtmlAttributesCollection attributes = curve.Attributes;
            attributes["fill"] = "none";
            attributes["stroke"] = AlfaColorTranslator.ToHtml(item.LineColor);
            attributes["stroke-width"] = item.LineWidth.ToString();
            attributes["d"] = AlfaBSplineManager.CreateCurvePathMarkup(source);
            // The curve is clipped to the rectangle from CreateDefs, so it cannot spill into the
            // axis areas.
            attributes["clip-path"] = "url(#" + _clipID + ")";
        }
    }

    private void CreatePointsMarkup(HtmlGenericControl aParent)
    {
        PortfolioItemShapeFactory shapeFactory = new();
        // Points whose centre is the empty point are skipped entirely.
        foreach (TechnologyAdoptionPhaseDiagramGraphics.DiagramPoint item in _gr.Points.Where(pt => pt.Center != AlfaDPoint.Empty))
        {
            // The outer group holds the shape group, the label box and the text. The tooltip and
            // drill-down attributes go only on the inner shape group.
            HtmlGenericControl parent = aParent.CreateControl("g");
            HtmlGenericControl ifrm = parent.CreateControl("g");
            CreateToolTip(ifrm, item.ToolTip);

            // The shape size is given as half of ShapeMaxDimensionPixels. For example, a 20 pixel
            // point is passed as 10.
            PortfolioItemShape shape = shapeFactory.CreateShape(item.Shape, item.Center, item.ShapeMaxDimensionPixels / 2d, item.ItemIcon);
            if (item.Shape != AlfaMilestoneShape.Icon)
            {
                AlfaHtmlAttributesCollection s = shape.GenerateSvgMarkup(ifrm).Attributes;
                // Fill and stroke are overridden only when a colour is set. Otherwise the
                // attributes GenerateSvgMarkup wrote are kept.
                if (item.BackgroundColor != Color.Empty)
                {
                    s["fill"] = AlfaColorTranslator.ToHtml(item.BackgroundColor);
                }
                if (item.BorderColor != Color.Empty)
                {
                    s["stroke"] = AlfaColorTranslator.ToHtml(item.BorderColor);
                    s["stroke-width"] = 1.ToString();
                }
            }
            else
            {
                // The producer gets the shared defs element and the caller's callback.
                _imageProducer ??= new SVGImageElementProducer(_clipID, _defs, _onCreatingImage);
                _imageProducer.GenerateSVGImageElement(ifrm, shape, item.ItemIcon);
            }

            TryAddDrillDownAttributes(ifrm, item);

            if (item.LabelLayout != null)
            {
                // The border box is drawn before the text so the text stays on top of it.
                if (item.TextBorderColor != Color.Empty)
                {
                    RectangleF labelBox = item.LabelLayout.LabelBox;
                    AlfaHtmlAttributesCollection attributes = parent.CreateControl("rect").Attributes;
                    attributes["x"] = labelBox.X.ToString();
                    attributes["y"] = labelBox.Y.ToString();
                    attributes["width"] = labelBox.Width.ToString();
                    attributes["height"] = labelBox.Height.ToString();
                    attributes["fill"] = "none";
                    attributes["stroke"] = AlfaColorTranslator.ToHtml(item.TextBorderColor);
                    attributes["stroke-width"] = 1.ToString();
                }

                CreateTextMarkup(parent, _gr.ItemAttr, item.LabelLayout, item.TextColor);
            }
        }
    }

    private void CreateToolTip(HtmlGenericControl aParent, string aToolTip)
    {
        SVGRenderHelper.CreateToolTip(aParent, aToolTip);
    }

    private void TryAddDrillDownAttributes(HtmlGenericControl aControl, TechnologyAdoptionPhaseDiagramGraphics.DiagramPoint anItem)
    {
        // Points that cannot be navigated to get no link or view attributes.
        if (!_gr.PresentationObject.CanNavigateToElement(anItem.Reference, anItem.View))
        {
            return;
        }

        // CreateLinkItem runs before LinkRef is read. The interpolated string turns a null LinkRef
        // into an empty string, which the check below rejects.
        _gr.CreateLinkItem(anItem);
        AddInteractiveAttributes(aControl, $"{anItem.LinkRef}", anItem.View);
    }

    private void AddInteractiveAttributes(HtmlGenericControl aGroup, string aLinkRef, string aView, string aRefContext = "")
    {
        // The interactive class and alfaref are set only together, and only when a link reference
        // exists.
        if (aLinkRef.HasContent())
        {
            aGroup.AddClass("torlafen-iactive");
            aGroup.Attributes["alfaref"] = aLinkRef;
        }

        if (aView.HasContent())
        {
            aGroup.Attributes["alfaview"] = aView;
        }

        if (aRefContext.HasContent())
        {
            // The first two ':'-separated parts of the context go into refcntx and cntxcont. Any
            // further parts are ignored.
            AlfaStrArray refContext = new(aRefContext, ':');
            if (refContext.Count > 0)
            {
                aGroup.Attributes["refcntx"] = refContext[0];
            }
            if (refContext.Count > 1)
            {
                aGroup.Attributes["cntxcont"] = refContext[1];
            }
        }
    }
}
