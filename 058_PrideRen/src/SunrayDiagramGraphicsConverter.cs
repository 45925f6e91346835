/*
 * Builds the SVG markup for a sunray diagram whose geometry, colours and label layouts are already
 * computed on the SunrayDiagramGraphics object, so this class only turns them into elements.
 * FillSVGContainer drives the build and paints layers in a fixed order: sector fills, shell bands,
 * termination points, sector boundaries, the sectors' outer edge, sector labels, then items. Every
 * shape is drawn relative to Center, the top right corner of the plot. Shapes the presentation
 * lets the user navigate to get drill-down attributes through AddInteractiveAttributes.
 * FillSVGContainer must run first because it creates the defs element that icon items later need.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using QuanoLix;
using static QuanoLix.TextMeasuring;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.BusinessGraphicsConverters;
using PrideRen.Html;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PortfolioElements;

namespace PrideRen
{
    /// <summary>
    /// Renders one sunray diagram as SVG. The layout comes precomputed from
    /// <see cref="SunrayDiagramGraphics.PreRender"/>: the diagram is a quarter ellipse whose centre is the
    /// top right corner of the plot (where the end point sits); sectors fan out from it, shells are
    /// concentric quarter-ellipse bands and items are placed inside them.
    /// Inferred from the layout members of SunrayDiagramGraphics and the sibling converters
    /// (TechnologyAdoptionPhaseDiagramGraphicsConverter).
    /// </summary>
    public class SunrayDiagramGraphicsConverter
    {
        /// <summary>
        /// Supplies the model source for the text direction and decides, per element, whether
        /// drill-down attributes are written.
        /// </summary>
        private readonly AlfaPresentationBusinessGraphics _bg;
        /// <summary>
        /// The same object as the GraphicObject of _bg, cast once in the constructor; every
        /// geometry and colour value is read from it.
        /// </summary>
        private readonly SunrayDiagramGraphics _gr;
        /// <summary>
        /// Prefix for the ids of item images and labels; null is stored as an empty string, so
        /// concatenating it never fails.
        /// </summary>
        private readonly string _mainDivId;
        private readonly BusinessGraphicsLabelsPlacementHelper _labelsPlacementHelper;
        private readonly Action<SVGImageCreatingEventArgs> _onCreatingImage;
        /// <summary>
        /// Either "start" or "end", set once and written on every label line.
        /// </summary>
        private readonly string _textAnchor;
        private readonly PortfolioItemShapeFactory _shapeFactory = new PortfolioItemShapeFactory();
        /// <summary>
        /// Set on each FillSVGContainer call that finds a non-empty diagram; CreateItem hands it to
        /// the image producer, so items must not be built before it exists.
        /// </summary>
        private HtmlGenericControl _defs;
        /// <summary>
        /// Created lazily on the first icon item and then reused, so all images of one converter
        /// share the same id prefix and defs element.
        /// </summary>
        private SVGImageElementProducer _imageProducer;

        public SunrayDiagramGraphicsConverter(AlfaPresentationBusinessGraphics anObject, string aMainDivId, Action<SVGImageCreatingEventArgs> anOnCreatingImage = null)
            : this(anObject, aMainDivId, null, anOnCreatingImage)
        {
        }

        /// <summary>
        /// The labels placement helper is optional: when given, it only names the label elements the
        /// way the other next-generation graphics do (item labels are already laid out by PreRender).
        /// </summary>
        public SunrayDiagramGraphicsConverter(AlfaPresentationBusinessGraphics anObject, string aMainDivId, BusinessGraphicsLabelsPlacementHelper aLabelsPlacementHelper, Action<SVGImageCreatingEventArgs> anOnCreatingImage)
        {
            // The cast below throws InvalidCastException when the graphic object is not a
            // SunrayDiagramGraphics.
            _bg = anObject;
            _gr = (SunrayDiagramGraphics)anObject.GraphicObject;
            _mainDivId = aMainDivId ?? string.Empty;
            _labelsPlacementHelper = aLabelsPlacementHelper;
            _onCreatingImage = anOnCreatingImage;
            // Right-to-left cultures anchor every text run at its end.
            _textAnchor = anObject.ModelSource.IsRightToLeftCulture ? "end" : "start";
        }

        /// <summary>
        /// Returns the whole diagram as an SVG element string, sized to the graphics object.
        /// </summary>
        public string ConvertToSVGString()
        {
            // The namespace attributes are set before filling; FillSVGContainer returns the same
            // element it was given.
            HtmlGenericControl svg = new HtmlGenericControl("svg");
            svg.SetSVGNameSpaceAttributes();
            svg = FillSVGContainer(svg);
            return svg.GetOuterHtmlString();
        }

        /// <summary>
        /// Fills the given svg element with the diagram markup.
        /// </summary>
        public HtmlGenericControl FillSVGContainer(HtmlGenericControl svg)
        {
            // Numbers are written with ToString, so the culture is switched for the whole build.
            using (new TemporaryCultureSwitcher((CultureInfo)null))
            {
                AlfaHtmlAttributesCollection attr = svg.Attributes;
                // The size is written even for an empty diagram, so the empty svg still takes up
                // the diagram's space.
                attr["width"] = _gr.Width.ToString();
                attr["height"] = _gr.Height.ToString();

                if (_gr.IsEmpty)
                {
                    // An empty diagram gets neither defs nor a root group, only its size.
                    return svg;
                }

                _defs = svg.CreateControl("defs");
                HtmlGenericControl root = svg.CreateControl("g");

                // Paint order: sector fills, shell bands, termination points, boundaries, labels, items.
                foreach (var sector in _gr.Sectors)
                {
                    // Fills come first so every later layer is painted over them; a sector without
                    // a background colour adds nothing.
                    CreateSectorFill(root, sector);
                }
                CreateShells(root);
                // The end point is drawn before the start point, so where the two overlap the
                // start point lies on top.
                CreateTerminationPoint(root, _gr.EndPoint, true);
                CreateTerminationPoint(root, _gr.StartPoint, false);
                foreach (var sector in _gr.Sectors)
                {
                    CreateSectorBoundaries(root, sector, SunrayDiagramGraphics.SectorLineWidth);
                }
                CreateSectorsEdge(root);
                CreateSectorLabels(root);
                // Items are the last layer, so their shapes and labels stay above every sector
                // line and caption.
                foreach (var item in _gr.Items)
                {
                    CreateItem(root, item);
                }
            }
            return svg;
        }

        /// <summary>
        /// The plot's left and top edges sit LabelHeight in from the image edge, so the centre is
        /// (Width, LabelHeight).
        /// </summary>
        private PointF Center => new PointF(_gr.Width, _gr.LabelHeight);

        /// <summary>
        /// Fills the wedge between the centre and the two boundary line ends as one polygon, with a
        /// tooltip and optional drill-down on the enclosing group.
        /// </summary>
        private void CreateSectorFill(HtmlGenericControl aParent, SunrayDiagramGraphics.SunrayDiagramSector aSector)
        {
            if (aSector.BackgroundColor == Color.Empty)
            {
                return;
            }

            PointF c = Center;
            PointF start = aSector.StartBoundaryLineEnd;
            PointF end = aSector.EndBoundaryLineEnd;
            var points = new List<PointF> { c, start };
            // A sector starting on the left edge and ending on the bottom edge wraps the bottom left
            // corner of the plot.
            float left = _gr.LabelHeight;
            float bottom = _gr.LabelHeight + _gr.PlotHeight;
            // Example: LabelHeight 20 and PlotHeight 300 give left 20 and bottom 320; a sector
            // from (20, 200) to (150, 320) adds the corner (20, 320), so the polygon is centre,
            // (20, 200), (20, 320), (150, 320).
            if (start.X <= left && start.Y < bottom && end.Y >= bottom && end.X > left)
            {
                points.Add(new PointF(left, bottom));
            }
            points.Add(end);

            HtmlGenericControl g = aParent.CreateControl("g");
            SVGRenderHelper.CreateToolTip(g, aSector.ToolTip);
            AlfaHtmlAttributesCollection a = g.CreateControl("polygon").Attributes;
            a["points"] = string.Join(" ", points.Select(p => p.X.ToString() + "," + p.Y.ToString()));
            a["fill"] = AlfaColorTranslator.ToHtml(aSector.BackgroundColor);
            a["stroke"] = "none";
            AddInteractiveAttributes(g, aSector);
        }

        private void CreateSectorBoundaries(HtmlGenericControl aParent, SunrayDiagramGraphics.SunrayDiagramSector aSector, int aLineWidth)
        {
            // The border colour wins; otherwise the foreground colour is used, and with neither
            // the sector's own lines are skipped, though its subsectors are still visited.
            Color color = aSector.BorderColor != Color.Empty ? aSector.BorderColor : aSector.ForegroundColor;
            if (color != Color.Empty)
            {
                // A positive BorderWeight overrides the width passed in; otherwise the caller's
                // width is used.
                CreateLine(aParent, Center, aSector.StartBoundaryLineEnd, color, aSector.BorderWeight > 0 ? aSector.BorderWeight : aLineWidth, aSector.BorderLineStyle);
                CreateLine(aParent, Center, aSector.EndBoundaryLineEnd, color, aSector.BorderWeight > 0 ? aSector.BorderWeight : aLineWidth, aSector.BorderLineStyle);
            }

            // For each subsector the loop draws its end boundary and its label, then recurses so
            // that nested subsectors are drawn the same way with SubsectorLineWidth as their
            // default width.
            foreach (var subsector in aSector.SubSectors)
            {
                Color subColor = subsector.BorderColor != Color.Empty ? subsector.BorderColor : subsector.ForegroundColor;
                if (subColor != Color.Empty)
                {
                    CreateLine(aParent, Center, subsector.EndBoundaryLineEnd, subColor, subsector.BorderWeight > 0 ? subsector.BorderWeight : SunrayDiagramGraphics.SubsectorLineWidth, subsector.BorderLineStyle);
                }
                CreateLabel(aParent, subsector.LabelInfo, _gr.CaptionAttr, subsector.ForegroundColor, subsector.Id);
                CreateSectorBoundaries(aParent, subsector, SunrayDiagramGraphics.SubsectorLineWidth);
            }
        }

        private void CreateSectorsEdge(HtmlGenericControl aParent)
        {
            // No edge outline is drawn when PreRender produced no edge points.
            if (_gr.SectorsEdgePath == null || _gr.SectorsEdgePath.Length == 0)
            {
                return;
            }
            // The outline takes the caption colour and falls back to gray when that colour is
            // empty.
            Color color = _gr.CaptionAttr.Color != Color.Empty ? _gr.CaptionAttr.Color : Color.Gray;
            AlfaHtmlAttributesCollection a = aParent.CreateControl("polygon").Attributes;
            a["points"] = string.Join(" ", _gr.SectorsEdgePath.Select(p => p.X.ToString() + "," + p.Y.ToString()));
            a["fill"] = "none";
            a["stroke"] = AlfaColorTranslator.ToHtml(color);
            a["stroke-width"] = SunrayDiagramGraphics.SectorLineWidth.ToString();
        }

        private void CreateSectorLabels(HtmlGenericControl aParent)
        {
            // Vertical labels are written before horizontal ones. A label with no parent sector
            // passes Color.Empty and a null id, so CreateLabel uses the caption colour and writes
            // no id.
            foreach (var label in _gr.VerticalSectorLabels.Concat(_gr.HorizontalSectorLabels))
            {
                var sector = label.ParentSector;
                CreateLabel(aParent, label, _gr.CaptionAttr, sector != null ? sector.ForegroundColor : Color.Empty, sector?.Id);
            }
        }

        /// <summary>
        /// Each shell is a band between its own radius and the next shell's (the last one reaches the
        /// plot edge); bands are drawn from the outside in, so inner ones stay visible.
        /// </summary>
        private void CreateShells(HtmlGenericControl aParent)
        {
            var shells = _gr.ShellsForRendering;
            PointF c = Center;
            for (int i = shells.Count - 1; i >= 0; i--)
            {
                var shell = shells[i];
                // Example: shell RX values 0, 100, 200, PlotWidth 300 and ShellRatio 0.5 fill
                // quarter ellipses of 300×150, then 200×100, then 100×50; each later one covers
                // the middle of the one before.
                float outerRX = i + 1 < shells.Count ? shells[i + 1].RX : _gr.PlotWidth;
                float outerRY = (float)(outerRX * _gr.ShellRatio);
                // A band with an outer radius of zero would be an empty path, so it is skipped.
                if (shell.BackgroundColor != Color.Empty && outerRX > 0)
                {
                    HtmlGenericControl g = aParent.CreateControl("g");
                    SVGRenderHelper.CreateToolTip(g, shell.ToolTip);
                    AlfaHtmlAttributesCollection a = g.CreateControl("path").Attributes;
                    a["d"] = QuarterEllipsePath(c, outerRX, outerRY, true);
                    a["fill"] = AlfaColorTranslator.ToHtml(shell.BackgroundColor);
                    a["stroke"] = "none";
                    AddInteractiveAttributes(g, shell);
                }
            }

            // Borders and labels are drawn in a second pass, inside to outside, so no band fill
            // can cover them.
            foreach (var shell in shells)
            {
                Color color = shell.BorderColor != Color.Empty ? shell.BorderColor : shell.ForegroundColor;
                // A shell at radius zero, which is the centre itself, gets no border line but
                // still gets its label.
                if (shell.RX > 0 && color != Color.Empty)
                {
                    AlfaHtmlAttributesCollection a = aParent.CreateControl("path").Attributes;
                    a["d"] = QuarterEllipsePath(c, shell.RX, shell.RY, false);
                    a["fill"] = "none";
                    a["stroke"] = AlfaColorTranslator.ToHtml(color);
                    a["stroke-width"] = (shell.BorderWeight > 0 ? shell.BorderWeight : SunrayDiagramGraphics.SectorLineWidth).ToString();
                    SetDashArray(a, shell.BorderLineStyle);
                }
                CreateLabel(aParent, shell.LabelInfo, _gr.CaptionAttr, shell.ForegroundColor, shell.Id);
            }
        }

        /// <summary>
        /// The end point is a quarter ellipse around the centre; the start point one around the bottom
        /// left corner of the plot, opening up and to the right.
        /// </summary>
        private void CreateTerminationPoint(HtmlGenericControl aParent, SunrayDiagramGraphics.TerminationPoint aPoint, bool anIsEnd)
        {
            // A missing point or one with an empty size produces nothing, not even its label.
            if (aPoint == null || aPoint.Size.IsEmpty)
            {
                return;
            }

            // With neither fill nor border colour no shape is drawn, but the label further down is
            // still written.
            if (aPoint.BackgroundColor != Color.Empty || aPoint.BorderColor != Color.Empty)
            {
                PointF p = aPoint.Position;
                float rx = aPoint.Size.Width;
                float ry = aPoint.Size.Height;
                string d = anIsEnd
                    ? QuarterEllipsePath(p, rx, ry, true)
                    : $"M {p.X} {p.Y} L {p.X} {p.Y - ry} A {rx} {ry} 0 0 1 {p.X + rx} {p.Y} Z";
                HtmlGenericControl g = aParent.CreateControl("g");
                SVGRenderHelper.CreateToolTip(g, aPoint.ToolTip);
                AlfaHtmlAttributesCollection a = g.CreateControl("path").Attributes;
                a["d"] = d;
                a["fill"] = aPoint.BackgroundColor != Color.Empty ? AlfaColorTranslator.ToHtml(aPoint.BackgroundColor) : "none";
                if (aPoint.BorderColor != Color.Empty)
                {
                    a["stroke"] = AlfaColorTranslator.ToHtml(aPoint.BorderColor);
                    // A border weight of zero or less falls back to a 1 pixel stroke.
                    a["stroke-width"] = (aPoint.BorderWeight > 0 ? aPoint.BorderWeight : 1).ToString();
                    SetDashArray(a, aPoint.BorderLineStyle);
                }
                AddInteractiveAttributes(g, aPoint);
            }
            CreateLabel(aParent, aPoint.LabelInfo, _gr.CaptionAttr, aPoint.ForegroundColor, aPoint.Id);
        }

        private void CreateItem(HtmlGenericControl aParent, SunrayDiagramGraphics.SunrayDiagramItem anItem)
        {
            // Items PreRender could not place keep an empty position.
            if (anItem.Position.IsEmpty)
            {
                return;
            }

            // The outer group holds the shape group and the label; tooltip and drill-down go only
            // on the inner group, so they apply to the shape and not to the label text.
            HtmlGenericControl parent = aParent.CreateControl("g");
            HtmlGenericControl ifrm = parent.CreateControl("g");
            SVGRenderHelper.CreateToolTip(ifrm, anItem.ToolTip);

            var center = new AlfaDPoint(anItem.Position.X, anItem.Position.Y);
            // The shape is centred on the item position with half of ItemSize as its size.
            PortfolioItemShape shape = _shapeFactory.CreateShape(anItem.Shape, center, _gr.ItemSize / 2d, anItem.ItemIcon);
            // The image path is taken only for the icon shape when an icon is present; an icon
            // item without an icon falls through to the normal shape markup.
            if (anItem.Shape == AlfaMilestoneShape.Icon && anItem.ItemIcon != null)
            {
                _imageProducer ??= new SVGImageElementProducer(_mainDivId + "_img", _defs, _onCreatingImage);
                _imageProducer.GenerateSVGImageElement(ifrm, shape, anItem.ItemIcon);
            }
            else
            {
                AlfaHtmlAttributesCollection s = shape.GenerateSvgMarkup(ifrm).Attributes;
                // The background colour wins over the item colour; with neither, no fill attribute
                // is written.
                Color fill = anItem.BackgroundColor != Color.Empty ? anItem.BackgroundColor : anItem.Color;
                if (fill != Color.Empty)
                {
                    s["fill"] = AlfaColorTranslator.ToHtml(fill);
                }
                if (anItem.BorderColor != Color.Empty)
                {
                    s["stroke"] = AlfaColorTranslator.ToHtml(anItem.BorderColor);
                    s["stroke-width"] = (anItem.BorderWeight > 0 ? anItem.BorderWeight : 1).ToString();
                }
            }
            AddInteractiveAttributes(ifrm, anItem);

            CreateLabel(parent, anItem.LabelInfo, _gr.ItemAttr, anItem.ForegroundColor, anItem.Id);
        }

        /// <summary>
        /// Writes a laid-out label: one tspan per line, at the line's (baseline) position.
        /// </summary>
        private void CreateLabel(HtmlGenericControl aParent, SunrayDiagramGraphics.SunrayDiagramLabelInfo aLabel, TextAttributes aTextAttr, Color aColor, string anElementId)
        {
            // A null label, a null layout or a layout with no lines writes no text element at all.
            if (aLabel?.LabelLayout == null || !aLabel.LabelLayout.Any())
            {
                return;
            }

            HtmlGenericControl text = aParent.CreateControl("text");
            AlfaHtmlAttributesCollection attributes = text.Attributes;
            // An id is written only when a placement helper was given and the element has an id of
            // its own.
            if (_labelsPlacementHelper != null && anElementId.HasContent())
            {
                attributes["id"] = _labelsPlacementHelper.MakeLabelID(_mainDivId + "_" + anElementId);
            }
            // The element's own colour wins; otherwise the colour of the text attributes is used.
            attributes["fill"] = AlfaColorTranslator.ToHtml(aColor != Color.Empty ? aColor : aTextAttr.Color);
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

            foreach (StringRectangleObject item in aLabel.LabelLayout)
            {
                HtmlGenericControl span = text.CreateControl("tspan");
                AlfaHtmlAttributesCollection runAttr = span.Attributes;
                // Rectangle X and Y are used directly as the anchor point of each line.
                runAttr["x"] = item.Rectangle.X.ToString();
                runAttr["y"] = item.Rectangle.Y.ToString();
                runAttr["text-anchor"] = _textAnchor;
                // Characters not allowed in XML are removed so the markup stays well formed.
                span.InnerText = item.String.CleanInvalidXmlChars();
            }
        }

        /// <summary>
        /// A quarter ellipse from the point left of the centre to the point below it; closed through
        /// the centre when filled.
        /// </summary>
        private static string QuarterEllipsePath(PointF aCenter, float aRX, float aRY, bool aClosed)
        {
            // Sweep flag 0 carries the arc from the left point through the lower left quadrant to
            // the point below. Example: centre (500, 20), radii 100 and 60 give "M 400 20 A 100 60
            // 0 0 0 500 80".
            string arc = $"M {aCenter.X - aRX} {aCenter.Y} A {aRX} {aRY} 0 0 0 {aCenter.X} {aCenter.Y + aRY}";
            // Only the open form is used for shell borders; the closed form is used for filled
            // bands and the end point.
            return aClosed ? arc + $" L {aCenter.X} {aCenter.Y} Z" : arc;
        }

        private static void CreateLine(HtmlGenericControl aParent, PointF aFrom, PointF aTo, Color aColor, double aWidth, DashStyle aStyle)
        {
            AlfaHtmlAttributesCollection a = aParent.CreateControl("line").Attributes;
            a["x1"] = aFrom.X.ToString();
            a["y1"] = aFrom.Y.ToString();
            a["x2"] = aTo.X.ToString();
            a["y2"] = aTo.Y.ToString();
            a["stroke"] = AlfaColorTranslator.ToHtml(aColor);
            // A double width keeps fractional border weights as they are.
            a["stroke-width"] = aWidth.ToString();
            SetDashArray(a, aStyle);
        }

        private static void SetDashArray(AlfaHtmlAttributesCollection anAttributes, DashStyle aStyle)
        {
            // Solid and any style not listed here leave stroke-dasharray unset, which draws a
            // solid line. The dash lengths are fixed pixels and do not grow with the stroke width.
            switch (aStyle)
            {
                case DashStyle.Dash:
                    anAttributes["stroke-dasharray"] = "6,3";
                    break;
                case DashStyle.Dot:
                    anAttributes["stroke-dasharray"] = "1,2";
                    break;
                case DashStyle.DashDot:
                    anAttributes["stroke-dasharray"] = "6,3,1,3";
                    break;
                case DashStyle.DashDotDot:
                    anAttributes["stroke-dasharray"] = "6,3,1,3,1,3";
                    break;
            }
        }

        /// <summary>
        /// Drill-down attributes, written only when the presentation allows navigating to the element.
        /// </summary>
        private void AddInteractiveAttributes(HtmlGenericControl aGroup, AlfaPortfolioItem anItem)
        {
            // Anything the presentation cannot navigate to gets no link attributes at all.
            if (!_bg.CanNavigateToElement(anItem.Reference, anItem.View))
            {
                return;
            }
            // LinkRef is read only after CreateLinkItem has run on the item, so this order must be
            // kept.
            _gr.CreateLinkItem(anItem);
            // Interpolation turns a null LinkRef into an empty string, which HasContent rejects.
            string linkRef = $"{anItem.LinkRef}";
            if (linkRef.HasContent())
            {
                // The class and the reference attribute are written together, only when a link
                // reference is present.
                aGroup.AddClass("torlafen-iactive");
                aGroup.Attributes["alfaref"] = linkRef;
            }
            // The view is written whenever it has content, even when no link reference was set.
            if (anItem.View.HasContent())
            {
                aGroup.Attributes["alfaview"] = anItem.View;
            }
        }
    }
}
