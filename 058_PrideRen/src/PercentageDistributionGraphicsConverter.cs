/*
 * Turns a percentage distribution chart into SVG markup, reading every position and size from
 * layout values already stored on the chart and its items. ConvertToSVGString creates the root svg
 * element and returns its markup. FillSVGContainer sets the size, adds an optional border, then
 * adds the title and subtitle. It then draws either bars or semicircle slices. Each visible item
 * gets a group with a tooltip and a shape, plus a separate legend group; both groups get
 * drill-down attributes when navigation to the item is allowed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using QuanoLix;
using static QuanoLix.TextMeasuring;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.BusinessGraphicsConverters;
using PrideRen.Html;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace PrideRen;

public class PercentageDistributionGraphicsConverter
{
    private readonly AlfaPresentationBusinessGraphics _bg;
    private readonly PercentageDistributionGraphics _gr;
    /// <summary>
    /// Holds "end" for right-to-left cultures and "start" otherwise; it is fixed at construction
    /// and applied to every tspan, so each label's x coordinate marks its right or left edge.
    /// </summary>
    private readonly string _textAnchor;
        
    public PercentageDistributionGraphicsConverter(AlfaPresentationBusinessGraphics aPo)
    {
        _bg = aPo;
        // The cast throws if the business graphic's GraphicObject is not a
        // PercentageDistributionGraphics.
        _gr = (PercentageDistributionGraphics) aPo.GraphicObject;
        _textAnchor = aPo.ModelSource.IsRightToLeftCulture ? "end" : "start";
    }

    public string ConvertToSVGString(SizeF aSize)
    {
        var svgStart = new HtmlGenericControl("svg");
        svgStart.SetSVGNameSpaceAttributes();

        var retSVG = FillSVGContainer(svgStart, aSize);

        return retSVG.GetOuterHtmlString();
    }

    public HtmlGenericControl FillSVGContainer(HtmlGenericControl svg, SizeF aSize)
    {
        float width = aSize.Width;
        float height = aSize.Height;
            
        // All number-to-string conversions below run while the switcher is alive; with using var
        // it is disposed only when the method returns, not at the closing brace.
        using var switcher = new TemporaryCultureSwitcher();
        {
            var svgAttrs = svg.Attributes;
            svgAttrs["width"] = width.ToString();
            svgAttrs["height"] = height.ToString();
        
            if (_gr.BorderColor != Color.Empty)
            {
                double borderThickness = _gr.BorderThickness;
                var borderAttrs = svg.CreateControl("rect").Attributes;
                // An SVG stroke is centred on the rectangle's edge, so the rectangle is inset by
                // half the thickness. With width 200 and thickness 4, x and y are 2 and the width
                // is 196, so the stroke covers 0 to 200.
                string halfBorderThickness = (borderThickness / 2d).ToString();
                borderAttrs["x"] = borderAttrs["y"] = halfBorderThickness;
                borderAttrs["width"] = (width - borderThickness).ToString();
                borderAttrs["height"] = (height - borderThickness).ToString();
                borderAttrs["stroke"] = AlfaColorTranslator.ToHtml(_gr.BorderColor);
                borderAttrs["stroke-width"] = borderThickness.ToString();
                // With no background colour only the border is painted.
                borderAttrs["fill"] = _gr.BackgroundColor != Color.Empty
                        ? AlfaColorTranslator.ToHtml(_gr.BackgroundColor)
                        : "none";
            }

            // Elements paint in document order, so the captions sit under the chart shapes drawn
            // after them.
            CreateCaptionElement(svg, _gr.Title);
            CreateCaptionElement(svg, _gr.Subtitle);
            if (_gr.PresentationMode == PercentageDistributionGraphics.DistributionPresentationMode.Rectangle)
            {
                CreateBarGraphics(svg);
            }
            else
            {
                CreateSemiCircleGraphics(svg);
            }
        }

        return svg;
    }

    private void CreateCaptionElement(HtmlGenericControl aParent, PercentageDistributionGraphics.CaptionInfo aCaption)
    {
        // A caption is skipped entirely when its colour is empty; plain text entries instead fall
        // back to black.
        if ((aCaption.TextColor != Color.Empty)
            && aCaption.LayoutInfo != null && aCaption.TextAttr != null)
        {
            CreateTextEntry(aParent, aCaption.TextAttr, aCaption.LayoutInfo, aCaption.TextColor);
        }
    }

    private void CreateTextEntry(HtmlGenericControl aParent,
        TextAttributes aTextAttr, PercentageDistributionGraphics.TextLayoutInfo aTextLayoutInfo)
    {
        // Uses the chart-wide text colour for legend labels and values.
        CreateTextEntry(aParent, aTextAttr, aTextLayoutInfo, _gr.TextColor);
    }

    private void CreateTextEntry(HtmlGenericControl aParent,
        TextAttributes aTextAttr, PercentageDistributionGraphics.TextLayoutInfo aTextLayoutInfo, Color aColor)
    {
        // Nothing is added when there is no layout information or no laid-out lines.
        if (aTextLayoutInfo?.LabelLayout == null)
        {
            return;
        }
        
        var label = aParent.CreateControl("text");
        var labelAttrs = label.Attributes;
        labelAttrs["fill"] = aColor != Color.Empty
            ? AlfaColorTranslator.ToHtml(aColor)
            : "black";
        labelAttrs["stroke"] = "none";
            
        var labelStyle = label.Style;
        labelStyle["font-size"] = aTextAttr.Size + "px";
        labelStyle["font-family"] = aTextAttr.Name;
        if (aTextAttr.Italic)
        {
            labelStyle["font-style"] = "italic";
        }

        if (aTextAttr.Bold)
        {
            labelStyle["font-weight"] = "bold";
        }

        // Each laid-out string becomes its own tspan placed at its rectangle's X and Y. Wrapping
        // and line positions therefore come entirely from the precomputed layout. Characters that
        // are invalid in XML are removed first.
        foreach (StringRectangleObject oStringRect1 in aTextLayoutInfo.LabelLayout)
        {
            var labelTSpan = label.CreateControl("tspan");
            var tspanAttrs = labelTSpan.Attributes;
            tspanAttrs["x"] = oStringRect1.Rectangle.X.ToString();
            tspanAttrs["y"] = oStringRect1.Rectangle.Y.ToString();
            tspanAttrs["text-anchor"] = _textAnchor;
            labelTSpan.InnerText = oStringRect1.String.CleanInvalidXmlChars();
        }
    }

    private void CreateBarGraphics(HtmlGenericControl aSvg)
    {
        // All bars share one height; only x, y and width vary per item.
        string height = _gr.BarHeight.ToString();
        foreach (PercentageDistributionGraphics.PercentageDistributionGraphicsItem unit in _gr.Items.Where(it => it.Visible))
        {
            var group = aSvg.CreateControl("g");
            CreateToolTip(group, unit.ToolTip);
            var barAttrs = group.CreateControl("rect").Attributes;
            barAttrs["x"] = unit.BarStartX.ToString();
            barAttrs["y"] = unit.BarStartY.ToString();
            barAttrs["width"] = unit.BarWidth.ToString();
            barAttrs["height"] = height;

            barAttrs["fill"] = unit.Color != Color.Empty
                ? AlfaColorTranslator.ToHtml(unit.Color)
                : "none";

            // The legend entry is appended to the svg root, not to the bar's group, so it is a
            // sibling with its own drill-down attributes.
            CreateLegendEntry(aSvg, unit);

            TryAddDrillDownAttributes(group, unit);
        }
    }

    private void CreateSemiCircleGraphics(HtmlGenericControl aSvg)
    {
        var center = _gr.CircleCenter;
        var radius = _gr.Radius.ToString();
        // Each path moves to the centre, draws a line to the arc start, arcs to the arc end and
        // closes, forming a wedge. With centre (100,100) and radius 80, a path begins "M 100 100
        // L …" followed by " A 80 80 ".
        var mstr = $"M {center.X} {center.Y} ";
        var astr = $" A {radius} {radius} ";
        // These fill the large-arc flag (0) and the sweep flag (1) that follow the item's Angle in
        // the SVG arc command.
        const string arcAndSweepParams = " 0 1 ";
            
        foreach (PercentageDistributionGraphics.PercentageDistributionGraphicsItem unit in _gr.Items.Where(it => it.Visible))
        {
            var group = aSvg.CreateControl("g");
            CreateToolTip(group, unit.ToolTip);
            var pathVal = new StringBuilder(mstr);
            pathVal
                .Append($" L {unit.ArcStartX} {unit.ArcStartY}")
                .Append(astr).Append(unit.Angle).Append(arcAndSweepParams).Append($"{unit.ArcEndX} {unit.ArcEndY} Z");
            var arcAttrs = group.CreateControl("path").Attributes;

            arcAttrs["d"] = pathVal.ToString();
                
            arcAttrs["fill"] = unit.Color != Color.Empty
                ? AlfaColorTranslator.ToHtml(unit.Color)
                : "none";

            CreateLegendEntry(aSvg, unit);

            TryAddDrillDownAttributes(group, unit);
        }
    }

    private void CreateToolTip(HtmlGenericControl aParent, string aToolTip)
    {
        SVGRenderHelper.CreateToolTip(aParent, aToolTip);
    }

    private void CreateLegendEntry(HtmlGenericControl aParent, PercentageDistributionGraphics.PercentageDistributionGraphicsItem anItem)
    {
        // The legend swatch uses the same fill colour as the item's shape, so icon and shape stay
        // matched.
        var legend = anItem.LegendIconRect;
        var group = aParent.CreateControl("g");

        var iconAttrs = group.CreateControl("rect").Attributes;
        iconAttrs["x"] = legend.Left.ToString();
        iconAttrs["y"] = legend.Top.ToString();
        iconAttrs["width"] = legend.Width.ToString();
        iconAttrs["height"] = legend.Height.ToString();
        iconAttrs["fill"] = anItem.Color != Color.Empty
            ? AlfaColorTranslator.ToHtml(anItem.Color)
            : "none";

        CreateTextEntry(group, _gr.LabelAttr, anItem.LegendLabelInfo);
        // The value text uses ValueAttr and the item's LevendValueInfo; either entry is skipped
        // when its layout is missing.
        CreateTextEntry(group, _gr.ValueAttr, anItem.LevendValueInfo);

        TryAddDrillDownAttributes(group, anItem);
    }

    private void TryAddDrillDownAttributes(HtmlGenericControl aControl, PercentageDistributionGraphics.PercentageDistributionGraphicsItem anItem)
    {
        // Items that cannot be navigated to get no link or view attributes.
        if (!_bg.CanNavigateToElement(anItem.Reference, anItem.View))
        {
            return;
        }
            
        // The link is created on the item before its LinkRef is read on the next line, so this
        // call must stay first. Because both the shape group and the legend group come here, it
        // runs twice per navigable item.
        _gr.CreateLinkItem(anItem);
        AddInteractiveAttributes(aControl, anItem.LinkRef.ToString(), anItem.View);
    }

    private void AddInteractiveAttributes(HtmlGenericControl aGroup,
        string aLinkRef, string aView, string aRefContext = "")
    {
        // The interactive class and alfaref are added only when there is a link reference;
        // alfaview is set independently of it.
        if (aLinkRef.HasContent())
        {
            aGroup.AddClass("torlafen-iactive");
            aGroup.Attributes["alfaref"] = aLinkRef;
        }

        if (aView.HasContent())
        {
            aGroup.Attributes["alfaview"] = aView;
        }

        if (!aRefContext.HasContent())
        {
            return;
        }
            
        // The context is split on ':'. The first part becomes refcntx and the second part, if
        // there is one, becomes cntxcont.
        var ctxAndCont = new AlfaStrArray(aRefContext, ':');
        if (ctxAndCont.Count > 0)
        {
            aGroup.Attributes["refcntx"] = ctxAndCont[0];
        }

        if (ctxAndCont.Count > 1)
        {
            aGroup.Attributes["cntxcont"] = ctxAndCont[1];
        }
    }
}
