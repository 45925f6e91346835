/*
 * Computes pixel positions for a technology adoption diagram: horizontal and vertical bands
 * (shells), B-spline curves, and points that sit on those curves. Results are written back onto
 * the input objects for later drawing. PreRender sets the fonts, and InitLayout then drops shells
 * with non-positive values and curves that are too short or share an ID, and it reserves bands for
 * axis captions and shell labels. LayoutGraphics then places the vertical axis, the horizontal
 * axis, the curves and the points, in that order, because points read the shells' Boundary and
 * RenderWidth and the curves' transformed control points. CreateCurveLegendSvg separately draws
 * one curve as a small SVG legend sample.
 */
using QuanoLix.Utilities;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using PrideRen.Html;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace PrideRen
{
    /// <summary>
    /// Технологический цикл адаптации. Графическое представление.
    /// </summary>
    public class TechnologyAdoptionPhaseDiagramGraphics : AlfaPortfolioGraphics
    {
        #region Типы данных

        /// <summary>
        /// Only LayoutHorizontalAxe reads this, for vertical shells. OutsidePlotArea and
        /// InsideShell give each shell a label box as wide as the shell. InsidePlotArea gives a
        /// single-line box running from the shell to the right edge. HideLabels matches neither
        /// branch, so no LabelLayout is produced.
        /// </summary>
        public enum LabelsPlacement
        {
            HideLabels,
            InsidePlotArea,
            InsideShell,
            OutsidePlotArea
        }

        /// <summary>
        /// Метрика фрагмента текста.
        /// </summary>
        public class TextLayoutInfo
        {
            /// <summary>
            /// Line-by-line result of text measuring; empty until a layout method fills it.
            /// </summary>
            public List<TextMeasuring.StringRectangleObject> LabelLayout { get; set; } = new List<TextMeasuring.StringRectangleObject>();

            /// <summary>
            /// For shell and point labels this is the box handed to the measurer. For axis captions
            /// it is the bounding rectangle of the measured lines. For in-plot shell labels it is
            /// the first line's rectangle.
            /// </summary>
            public RectangleF LabelBox { get; set; } = RectangleF.Empty;
        }

        /// <summary>
        /// Данные о точке на графике.
        /// </summary>
        public class DiagramPoint : AlfaPortfolioItem
        {
            /// <summary>
            /// Reads and writes the inherited Power. LayoutPoints treats it as a percentage across
            /// the referenced vertical shell and skips values outside 0..100.
            /// </summary>
            public double Value
            {
                get { return Power; }
                set { Power = value; }
            }

            /// <summary>
            /// Must equal the ID of a curve that survives the filtering in InitLayout, or the point
            /// is not placed.
            /// </summary>
            public string CurveID { get; set; } = string.Empty;

            /// <summary>
            /// Looked up by ID among the vertical shells. If nothing matches, or the match has a
            /// non-positive Value, the point is skipped.
            /// </summary>
            public string VerticalShellID { get; set; } = string.Empty;

            /// <summary>
            /// Not read by the layout code shown; carried for legend grouping.
            /// </summary>
            public string LegendGroup { get; set; }

            /// <summary>
            /// Цвет условного знака.
            /// </summary>	
            public Color BackgroundColor { get; set; } = DefaultPointColor;

            /// <summary>
            /// Цвет подписи внутри условного знака.
            /// </summary>	
            public Color TextColor { get; set; } = DefaultTextColor;

            /// <summary>
            /// Цвет рамки подписи внутри условного знака.
            /// </summary>	
            public Color TextBorderColor { get; set; } = Color.Empty;

            /// <summary>
            /// A value of zero or less falls back to DefaultPointDimensionPixels. An icon shape
            /// overrides it with the icon width when the label offset is computed.
            /// </summary>
            public int ShapeMaxDimensionPixels { get; set; } = DefaultPointDimensionPixels;

            public string LegendCaption { get; set; } = string.Empty;

            /// <summary>
            /// Set only when the point lands on a curve segment. Otherwise it keeps its previous
            /// value, which is Empty by default.
            /// </summary>
            public QuanoLix.AlfaDPoint Center { get; set; } = QuanoLix.AlfaDPoint.Empty;

            /// <summary>
            /// Stays null unless the point has text and a Center was found.
            /// </summary>
            public TextLayoutInfo LabelLayout { get; set; }
        }


        /// <summary>
        /// A band of the diagram. Horizontal shells stack upward along the vertical axis and
        /// vertical shells run left to right. Each shell's extent is proportional to its Value
        /// divided by the sum of all kept values.
        /// </summary>
        public class Shell
        {
            /// <summary>
            /// Идентификатор.
            /// </summary>
            public string ID { get; set; } = string.Empty;

            /// <summary>
            /// Значение.
            /// </summary>
            public double Value { get; set; } = double.MinValue;

            /// <summary>
            /// A shell gets a label layout only when this has content. For horizontal shells,
            /// non-empty text also widens the left axis band.
            /// </summary>
            public string Text { get; set; } = string.Empty;

            /// <summary>
            /// Not read by the layout code; carried for drawing.
            /// </summary>
            public Color TextColor { get; set; } = Color.Empty;

            /// <summary>
            /// Толщина границы в пикселях.
            /// </summary>
            public int LineWidth { get; set; } = -1;

            /// <summary>
            /// Not read by the layout code; carried for drawing.
            /// </summary>
            public Color LineColor { get; set; } = Color.Empty;

            /// <summary>
            /// Not read by the layout code; carried for drawing.
            /// </summary>
            public Color BackgroundColor { get; set; } = Color.Empty;

            /// <summary>
            /// Not read by the layout code; carried for drawing.
            /// </summary>
            public DashStyle LineStyle { get; set; }

            /// <summary>
            /// Not read by the layout code; carried for legend grouping.
            /// </summary>
            public string LegendGroup { get; set; } = string.Empty;

            /// <summary>
            /// Not read by the layout code; carried for legend grouping.
            /// </summary>
            public string LegendCaption { get; set; } = string.Empty;

            /// <summary>
            /// Разметка текста.
            /// </summary>
            public TextLayoutInfo LabelLayout { get; set; }

            /// <summary>
            /// Координаты одного из углов границы фагмента; координата по оси лежит на границе между этим фрагментом и предыдущим 
            /// </summary>
            public PointF Boundary { get; set; } = PointF.Empty;

            /// <summary>
            /// Ширина во внутренних координатах графика.
            /// </summary>
            public double RenderWidth { get; set; }
        }


        /// <summary>
        /// Кривая графика.
        /// </summary>
        public class Curve
        {
            /// <summary>
            /// Идентификатор.
            /// </summary>
            public string ID { get; set; } = String.Empty;

            /// <summary>
            /// Точки, описывающие кривизну линии.
            /// </summary>
            public IList<AlfaDPoint> ControlPoints { get; set; } = new List<AlfaDPoint>();

            /// <summary>
            /// Точки, описывающие кривизну линии, трансформированные во внутренние координаты.
            /// </summary>
            public IList<AlfaDPoint> ControlPointsTransposedToRender { get; set; } = new List<AlfaDPoint>();

            /// <summary>
            /// Цвет линии.
            /// </summary>
            public Color LineColor { get; set; } = Color.Empty;

            /// <summary>
            /// Толщина линии в пикселях.
            /// </summary>
            public int LineWidth { get; set; } = DefaultLineWidth;

            /// <summary>
            /// Not read by the layout code; carried for legend grouping.
            /// </summary>
            public string LegendGroup { get; set; } = String.Empty;

            /// <summary>
            /// Not read by the layout code; carried for legend grouping.
            /// </summary>
            public string LegendCaption { get; set; } = String.Empty;
        }

        /// <summary>
        /// Geometry and caption of one axis. LineWidth is clamped at 0 when space is reserved, so
        /// the default of -1 takes no room.
        /// </summary>
        public class Axe
        {
            /// <summary>
            /// Non-empty text reserves a caption band of _captionLabelHeight next to the axis and
            /// produces CaptionLayout.
            /// </summary>
            public string Text { get; set; } = string.Empty;

            /// <summary>
            /// Not read by the layout code; carried for drawing.
            /// </summary>
            public Color TextColor { get; set; } = Color.Empty;

            /// <summary>
            /// Толщина линии в пикселях.
            /// </summary>
            public int LineWidth { get; set; } = -1; // -1 - не рисовать линию осей

            /// <summary>
            /// Not read by the layout code; carried for drawing.
            /// </summary>
            public Color LineColor { get; set; } = Color.Empty;

            /// <summary>
            /// Filled by the layout methods. Both axes start at x = _vertAxeAreaWidth on the same
            /// y, the top of the horizontal axis band plus half the line width.
            /// </summary>
            public PointF AxeLineStart { get; set; } = PointF.Empty;

            /// <summary>
            /// For the horizontal axis the end is _contentWidth further along X. For the vertical
            /// axis it is _contentHeight further along X, so the vertical axis is laid out in an
            /// unrotated frame.
            /// </summary>
            public PointF AxeLineEnd { get; set; } = PointF.Empty;

            /// <summary>
            /// Стиль конечной точки осей графика(направление движения).
            /// </summary>
            public AlfaLinkArrowStyle EndingStyle { get; set; }

            /// <summary>
            /// Подпись оси.
            /// </summary>
            public TextLayoutInfo CaptionLayout { get; set; }
        }


        #endregion



        #region Константы и аттрибуты

        public const int DefaultPointBorderWidth = 1;
        public const int DefaultPointDimensionPixels = 22;
        /// <summary>
        /// Fixed width of the label box placed to the right of each diagram point.
        /// </summary>
        public const int MaxItemLabelWidth = 100;

        public const int DefaultLineWidth = 2;

        public static readonly Color DefaultTextColor = Color.Gray;
        public static readonly Color DefaultPointColor = Color.Black;
        public static readonly Color DefaultLineColor = Color.Red;

        public const PortfolioItemShapeType DefaultPointShapeType = PortfolioItemShapeType.GeometricShape;
        public const AlfaMilestoneShape DefaultPointShape = AlfaMilestoneShape.Circle;

        /// <summary>
        /// Default for LabelPadding. It is also always added to the caption height and used as the
        /// padding of point labels, whatever LabelPadding is set to.
        /// </summary>
        public const int DefaultLabelPadding = 2;

        /// <summary>
        /// Target box for CreateCurveLegendSvg. The sample keeps the diagram's aspect ratio and
        /// fits inside 50 by 22, frame and stroke included.
        /// </summary>
        private static readonly AlfaDSize DefaultLegendSamleSize = new AlfaDSize(50, 22);


        #endregion // Константы



        #region Конструктор и основные свойства

        public TechnologyAdoptionPhaseDiagramGraphics()
            : base()
        {
            bSupportSvgExport = true;
        }

        /// <summary>
        /// Цвет фона всей области графика.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Empty;

        public Color ForegroundColor { get; set; } = DefaultTextColor;

        /// <summary>
        /// Only points whose Value is within 0..100 and whose curve and shell IDs resolve are
        /// positioned.
        /// </summary>
        public IList<DiagramPoint> Points { get; set; } = new List<DiagramPoint>();

        /// <summary>
        /// InitLayout replaces this with a fixed-size array of the shells whose Value is above
        /// zero, so items cannot be added to it after PreRender.
        /// </summary>
        public IList<Shell> HorizontalShells { get; set; } = new List<Shell>();

        /// <summary>
        /// Filtered the same way as HorizontalShells. Their order sets the left-to-right order of
        /// the bands.
        /// </summary>
        public IList<Shell> VerticalShells { get; set; } = new List<Shell>();

        public IList<Curve> Curves { get; set; } = new List<Curve>();

        /// <summary>
        /// Defaults to HideLabels, the first enum member. Label space below the axis is reserved
        /// only for OutsidePlotArea.
        /// </summary>
        public LabelsPlacement VerticalShellsLabelsPlacement { get; set; }

        /// <summary>
        /// Ignored for InsidePlotArea, which always aligns left. Otherwise Left, Right and any
        /// other value map to left, right and centred text.
        /// </summary>
        public HorizontalAlignment VerticalShellsLabelsAlignment { get; set; }

        /// <summary>
        /// Mapped to horizontal text alignment in the unrotated axis frame: Bottom becomes Left,
        /// Top becomes Right, anything else Center.
        /// </summary>
        public VerticalAlignment HorizontalShellsLabelsAlignment { get; set; } = VerticalAlignment.Bottom;

        /// <summary>
        /// Added into every item label height and used as the inner padding of shell label boxes,
        /// so it changes the reserved axis bands as well as the text position.
        /// </summary>
        public int LabelPadding { get; set; } = DefaultLabelPadding;

        /// <summary>
        /// Must be assigned before PreRender, because InitLayout and LayoutVerticalAxe read its
        /// LineWidth and Text directly.
        /// </summary>
        public Axe VerticalAxe { get; set; }

        /// <summary>
        /// Must be assigned before PreRender for the same reason as VerticalAxe.
        /// </summary>
        public Axe HorizontalAxe { get; set; }

        /// <summary>
        /// The Arial family given here is replaced in PreRender by the application font. Only size,
        /// style, colour and alignment survive.
        /// </summary>
        public TextAttributes CaptionAttr { get; set; } = new TextAttributes("Arial", 12F, FontStyle.Bold,
            DefaultTextColor)
        { HorAlign = HorAlignment.Center, VerAlign = VerAlignment.Center };

        /// <summary>
        /// Font for shell labels and point labels. Its family is also overwritten in PreRender.
        /// </summary>
        public TextAttributes ItemAttr { get; set; } = new TextAttributes("Arial", 12F, FontStyle.Regular, DefaultTextColor);

        #endregion



        /// <summary>
        /// Before InitLayout this counts every supplied curve. Afterwards it counts only those
        /// kept: at least four control points, a non-empty ID, and first of their ID.
        /// </summary>
        public override bool IsEmpty => Curves.Count == 0;

        /// <summary>
        /// Sum of the kept vertical shell values. It is zero when none remain, in which case every
        /// vertical shell gets zero width.
        /// </summary>
        double _maxX;
        /// <summary>
        /// Sum of the kept horizontal shell values. A zero sum likewise collapses every horizontal
        /// shell.
        /// </summary>
        double _maxY;
        /// <summary>
        /// Plot area height: the graphics height, at least 30, minus the horizontal axis band.
        /// </summary>
        double _contentHeight;
        /// <summary>
        /// Plot area width: the graphics width, at least 30, minus the vertical axis band.
        /// </summary>
        double _contentWidth;
        /// <summary>
        /// Band below the plot holding the axis line, the caption, and outside vertical-shell
        /// labels.
        /// </summary>
        double _horAxeAreaHeight;
        public double VerticalAxeAreaWidth => _vertAxeAreaWidth;
        public double HorizontalAxeAreaHeight => _horAxeAreaHeight;
        /// <summary>
        /// Band left of the plot holding the axis line, the caption, and horizontal-shell labels.
        /// </summary>
        double _vertAxeAreaWidth;

        public double ContentWidth => _contentWidth;
        public double ContentHeight => _contentHeight;

        /// <summary>
        /// Caption font height plus LabelPadding plus DefaultLabelPadding. With a 14 px font and
        /// padding 2 this gives 18.
        /// </summary>
        double _captionLabelHeight;
        /// <summary>
        /// Room for two label lines. With a 14 px font and padding 2 this is 2 × (14 + 1 + 2) = 34.
        /// </summary>
        double _itemLabelHeight;
        /// <summary>
        /// One line of the same size, 17 in that example. It is used for in-plot vertical shell
        /// labels.
        /// </summary>
        double _inAreaLabelHeight;



        /// <summary>
        /// InitLayout must run before LayoutGraphics, because every layout step reads the sums and
        /// band sizes it computes and relies on its filtered lists.
        /// </summary>
        public override void PreRender()
        {
            // Replaces the font family in both attribute sets before any font is created for
            // measuring.
            string fontName = presObject.ModelSource.GuiScheme.AppFontFamily;
            CaptionAttr.Name = fontName;
            ItemAttr.Name = fontName;

            InitLayout();
            LayoutGraphics();
        }


        /// <summary>
        /// Builds a standalone SVG showing one curve scaled from the whole diagram size into the
        /// legend sample box. It lays the curve out into a Width by Height box with LayoutCurve and
        /// then shrinks it with an SVG transform.
        /// </summary>
        public string CreateCurveLegendSvg(Curve aCurve)
        {
            // In the 'using' clause below we temporarily switch the culture of the current thread in order to avoid invalid format of floating-point values when adding floating-point 
            // attribute values to SVG elements.
            using TemporaryCultureSwitcher cultureSwitcher = new TemporaryCultureSwitcher((CultureInfo)null);

            HtmlGenericControl svg = new HtmlGenericControl("svg");
            AlfaHtmlAttributesCollection svgAttributes = svg.Attributes;
            svgAttributes["xmlns"] = "http://www.w3.org/2000/svg";

            const float frameLineWidth = 1;

            // Space taken by the frame stroke on both sides plus the curve stroke; it is kept out
            // of the scaled area.
            float allAps = frameLineWidth + frameLineWidth + aCurve.LineWidth;

            AlfaDSize svgSampleSize = new AlfaDSize(DefaultLegendSamleSize);
            // A uniform scale that fits both dimensions. For 800 by 400 with LineWidth 2, allAps
            // is 4 and the scale is min(46/800, 18/400) = 0.045.
            double svgAbsoluteWidth = Math.Min((svgSampleSize.Width - allAps) / Width, (svgSampleSize.Height - allAps) / Height);
            // Continuing that example, the SVG becomes 800 × 0.045 + 4 = 40 wide and 22 high.
            double renderWidth = Width * svgAbsoluteWidth + allAps;
            double renderHeight = Height * svgAbsoluteWidth + allAps;
            svgAttributes["width"] = renderWidth.ToString();
            svgAttributes["height"] = renderHeight.ToString();

            //   debug render contour
            float frameLineOffset = frameLineWidth / 2;
            // Stroke is centred on the rectangle edge, so the half-width offset and the width
            // reduction keep the whole frame inside the SVG.
            AlfaHtmlAttributesCollection debugRect = svg.CreateControl("rect").Attributes;
            debugRect["fill"] = "none";
            debugRect["stroke"] = "lightgray";
            debugRect["stroke-width"] = frameLineWidth.ToString();
            debugRect["x"] = frameLineOffset.ToString();
            debugRect["y"] = frameLineOffset.ToString();
            debugRect["width"] = (renderWidth - frameLineWidth).ToString();
            debugRect["height"] = (renderHeight - frameLineWidth).ToString();

            // Uses the raw control points, not ControlPointsTransposedToRender. This keeps the
            // legend independent of the axis bands reserved in the diagram layout.
            IList<AlfaDPoint> curveControlPoints = LayoutCurve(aCurve.ControlPoints, new AlfaDRect(0, 0, Width, Height));

            HtmlGenericControl g = svg.CreateControl("g");
            // Shifts the curve clear of the frame and half its own stroke. LineWidth / 2 is
            // integer division, so a width of 3 shifts by 1.
            g.Attributes["transform"] = $"translate({frameLineWidth + aCurve.LineWidth / 2}, {frameLineWidth + aCurve.LineWidth / 2}) scale({svgAbsoluteWidth})";

            AlfaHtmlAttributesCollection pathAttributes = g.CreateControl("path").Attributes;
            pathAttributes["fill"] = "none";
            pathAttributes["stroke"] = AlfaColorTranslator.ToHtml(aCurve.LineColor);
            // Dividing by the scale cancels the group's scale transform, so the drawn stroke ends
            // up LineWidth pixels wide.
            pathAttributes["stroke-width"] = (aCurve.LineWidth / svgAbsoluteWidth).ToString();
            pathAttributes["d"] = AlfaBSplineManager.CreateCurvePathMarkup(curveControlPoints);

            return svg.GetOuterHtmlString();
        }



        /// <summary>
        /// Подготовка данных для графического отображения
        /// </summary>
        void InitLayout()
        {
            // Drops shells whose Value is zero, negative or left at the double.MinValue default,
            // before their values are summed.
            HorizontalShells = HorizontalShells.Where(s => s.Value > 0).ToArray();
            _maxY = HorizontalShells.Sum(s => s.Value);

            VerticalShells = VerticalShells.Where(s => s.Value > 0).ToArray();
            _maxX = VerticalShells.Sum(s => s.Value);

            // Start from at least 30 px so the later band subtractions begin from a minimum size.
            // The result can still fall below 30, and LayoutGraphics then stops.
            _contentHeight = Math.Max(30, height);
            _contentWidth = Math.Max(30, width);

            _captionLabelHeight = 0;
            // A negative line width, such as the default -1, reserves no space.
            _horAxeAreaHeight = Math.Max(0, HorizontalAxe.LineWidth);

            // Высота подписи
            using (Font attrF = CaptionAttr.CreateFont(GraphicsUnit.Pixel))
            {
                _captionLabelHeight = attrF.Height + LabelPadding + DefaultLabelPadding;
            }

            using (Font attrF = ItemAttr.CreateFont(GraphicsUnit.Pixel))
            {
                _itemLabelHeight = 2 * (attrF.Height + 1 + LabelPadding);
                _inAreaLabelHeight = attrF.Height + 1 + LabelPadding;
            }

            if (HorizontalAxe.Text.HasContent())
            {
                _horAxeAreaHeight += _captionLabelHeight;
            }

            if (VerticalShellsLabelsPlacement == LabelsPlacement.OutsidePlotArea)
            {
                // Space for vertical shell labels is reserved below the axis only when the labels
                // go outside the plot and at least one shell has text.
                if (VerticalShells.Any(s => s.Text.HasContent()))
                {
                    _horAxeAreaHeight += _itemLabelHeight;
                }
            }

            _contentHeight -= _horAxeAreaHeight;


            _vertAxeAreaWidth = Math.Max(0, VerticalAxe.LineWidth);

            if (VerticalAxe.Text.HasContent())
            {
                _vertAxeAreaWidth += _captionLabelHeight;
            }

            // Horizontal shell labels always take room in the left band when any of them has text;
            // no placement option applies to them.
            if (HorizontalShells.Any(s => s.Text.HasContent()))
            {
                _vertAxeAreaWidth += _itemLabelHeight;
            }

            _contentWidth -= _vertAxeAreaWidth;

            // Curves need at least four control points to form one cubic segment. Keeping only the
            // first curve per ID lets LayoutPoints key a dictionary by ID without duplicate-key
            // failures.
            Curves = Curves.Where(c => c.ControlPoints.Count >= 4 && c.ID.HasContent())
                .GroupBy(c => c.ID)
                .Select(g => g.First())
                .ToArray();
        }


        void LayoutGraphics()
        {
            // Nothing is positioned when there are no curves or the plot area has shrunk below 30
            // px. Shells, curves and points then keep any earlier layout values.
            if (IsEmpty || _contentWidth < 30 || _contentHeight < 30)
            {
                return;
            }

            using TextMeasuringInBox tm = new TextMeasuringInBox()
            {
                CenterForSmallOnly = true,
                EllipsisLayout = true,
                BaseLinePosition = true,
                ExtendLastLine = true,
                UseFontHeight = true,
            };
            LayoutVerticalAxe(tm);
            LayoutHorizontalAxe(tm);
            LayoutCurves();
            LayoutPoints(tm);
        }


        /// <summary>
        /// Lays out the vertical axis and horizontal shells in an unrotated frame. The axis runs
        /// along X for _contentHeight, and shell labels advance along X while their boundaries step
        /// upward in Y.
        /// </summary>
        void LayoutVerticalAxe(TextMeasuringInBox aTm)
        {
            float y = (float)(height - _horAxeAreaHeight + VerticalAxe.LineWidth / 2.0);
            double x = _vertAxeAreaWidth;
            VerticalAxe.AxeLineStart = new PointF((float)x, y);
            VerticalAxe.AxeLineEnd = new PointF((float)(x + _contentHeight), y);

            x = _vertAxeAreaWidth;

            float currentY = (float)_contentHeight;
            float labelsY = (float)_vertAxeAreaWidth;
            // Y of the label strip, which sits just above the axis line and is _itemLabelHeight
            // tall.
            float labelsHeight = (float)(y - Math.Max(0, VerticalAxe.LineWidth) - _itemLabelHeight);
            // Pixels per unit of shell value. For _contentHeight 300 and shell values 1 and 2,
            // _maxY is 3 and the scale is 100.
            double sectionRenderHeight = _maxY > 0 ? _contentHeight / _maxY : 0;

            HorAlignment textAlign = HorizontalShellsLabelsAlignment == VerticalAlignment.Bottom ?
                                       HorAlignment.Left :
                                       (HorizontalShellsLabelsAlignment == VerticalAlignment.Top ?
                                           HorAlignment.Right :
                                           HorAlignment.Center);

            TextAttributes attr = new TextAttributes(ItemAttr) { VerAlign = VerAlignment.Top, HorAlign = textAlign };
            bool labelsPresent = false;
            using (Font font = attr.CreateFont(GraphicsUnit.Pixel))
            using (StringFormat format = attr.CreateStringFormat())
            {
                foreach (Shell shell in HorizontalShells)
                {
                    // This local shadows the height field inside the loop and holds this shell's
                    // pixel extent.
                    double height = shell.Value * sectionRenderHeight;

                    int lineWidth = Math.Max(0, shell.LineWidth);
                    // Shells stack upward from the plot bottom. In the 300 px example the first
                    // shell's boundary Y is 300 − 100 = 200 and the second's is 200 − 200 = 0. X
                    // is always the plot's left edge.
                    shell.Boundary = new PointF(labelsY, (float)(currentY - height + lineWidth / 2.0));
                    shell.RenderWidth = height;

                    if (shell.Text.HasContent())
                    {
                        // The box starts where the previous shell's box ended along X and is as
                        // long as this shell's extent.
                        RectangleF labelBox = new RectangleF((float)x, labelsHeight, (float)height, (float)_itemLabelHeight);
                        List<TextMeasuring.StringRectangleObject> layout = aTm.LayoutStringInsideBox(shell.Text,
                            font, format, labelBox, LabelPadding);

                        shell.LabelLayout = new TextLayoutInfo { LabelBox = labelBox, LabelLayout = layout };
                        labelsPresent = true;
                    }

                    x += height;
                    currentY -= (float)height;
                }
            }

            if (VerticalAxe.Text.HasContent())
            {
                // The caption goes directly above the shell labels when any exist. Otherwise it
                // goes directly above the axis line.
                float captionY = labelsPresent ? (float)(labelsHeight - _captionLabelHeight) :
                    (float)(y - Math.Max(0, VerticalAxe.LineWidth)
                    - _captionLabelHeight);

                using Font captionFont = CaptionAttr.CreateFont(GraphicsUnit.Pixel);
                using StringFormat captionFormat = CaptionAttr.CreateStringFormat();
                List<TextMeasuring.StringRectangleObject> captionLayout =
                    aTm.LayoutString(VerticalAxe.Text, captionFont, captionFormat,
                        new RectangleF((float)_vertAxeAreaWidth, captionY, (float)_contentHeight, (float)_captionLabelHeight));

                VerticalAxe.CaptionLayout = new TextLayoutInfo
                {
                    LabelBox = TextMeasuring.GetBoundRectangle(captionLayout),
                    LabelLayout = captionLayout
                };
            }
        }

        /// <summary>
        /// Places the horizontal axis, its caption at the very bottom of the graphics, and the
        /// vertical shells left to right with their labels according to
        /// VerticalShellsLabelsPlacement.
        /// </summary>
        void LayoutHorizontalAxe(TextMeasuringInBox aTm)
        {
            double x = _vertAxeAreaWidth;
            float y = (float)(height - _horAxeAreaHeight + HorizontalAxe.LineWidth / 2.0);
            HorizontalAxe.AxeLineStart = new PointF((float)x, y);
            HorizontalAxe.AxeLineEnd = new PointF((float)(x + _contentWidth), y);


            if (HorizontalAxe.Text.HasContent())
            {
                using Font font = CaptionAttr.CreateFont(GraphicsUnit.Pixel);
                using StringFormat format = CaptionAttr.CreateStringFormat();
                List<TextMeasuring.StringRectangleObject> layout = aTm.LayoutString(HorizontalAxe.Text,
                    font, format, new RectangleF((float)_vertAxeAreaWidth, (float)(height - _captionLabelHeight),
                    (float)_contentWidth, (font.Height + 1)));

                HorizontalAxe.CaptionLayout = new TextLayoutInfo
                {
                    LabelBox = TextMeasuring.GetBoundRectangle(layout),
                    LabelLayout = layout
                };
            }


            x = _vertAxeAreaWidth;
            float currentY = (float)_contentHeight;
            // Outside labels start just below the axis line. Every other placement puts the label
            // strip inside the plot, just above its bottom edge.
            float labelsY = VerticalShellsLabelsPlacement == LabelsPlacement.OutsidePlotArea ?
                (float)(_contentHeight + Math.Max(0, HorizontalAxe.LineWidth) + LabelPadding) :
                (float)(_contentHeight - _itemLabelHeight - LabelPadding);

            // Для размещения подписей внутри столбцов
            RectangleF insidePlotAreaRectangle = new RectangleF((float)x, (float)_contentHeight, 0, 0);

            // Коэффициент масштабирования по X
            double sectionRenderWidth = _maxX > 0 ? _contentWidth / _maxX : 0;
            HorAlignment textAlign = VerticalShellsLabelsPlacement == LabelsPlacement.InsidePlotArea ||
                    VerticalShellsLabelsAlignment == HorizontalAlignment.Left ?
                                       HorAlignment.Left :
                                       (VerticalShellsLabelsAlignment == HorizontalAlignment.Right ?
                                           HorAlignment.Right :
                                           HorAlignment.Center);
            TextAttributes attr = new TextAttributes(ItemAttr) { HorAlign = textAlign };
            using (Font font = attr.CreateFont(GraphicsUnit.Pixel))
            using (StringFormat format = attr.CreateStringFormat())
            {
                foreach (Shell shell in VerticalShells)
                {
                    // This local shadows the width field. That is why the in-plot label box below
                    // uses this.width for the graphics width.
                    double width = shell.Value * sectionRenderWidth;

                    int lineWidth = Math.Max(0, shell.LineWidth);
                    shell.RenderWidth = width;
                    // Boundary is the shell's right edge pulled in by half its line width, at the
                    // plot bottom. LayoutPoints relies on this to find the shell's left edge.
                    shell.Boundary = new PointF((float)(x + width - lineWidth / 2.0), currentY);

                    if (shell.Text.HasContent())
                    {
                        if (VerticalShellsLabelsPlacement == LabelsPlacement.OutsidePlotArea ||
                                VerticalShellsLabelsPlacement == LabelsPlacement.InsideShell)
                        {
                            RectangleF labelBox = new RectangleF((float)x, labelsY, (float)width, (float)_itemLabelHeight);
                            List<TextMeasuring.StringRectangleObject> layout = aTm.LayoutStringInsideBox(shell.Text,
                                font, format, labelBox, LabelPadding);

                            shell.LabelLayout = new TextLayoutInfo { LabelBox = labelBox, LabelLayout = layout };
                        }
                        else if (VerticalShellsLabelsPlacement == LabelsPlacement.InsidePlotArea)
                        {
                            // A single-line box starting just inside the shell and running to the
                            // right edge of the whole graphics, so the text may extend past the
                            // shell.
                            RectangleF labelBox = new RectangleF((float)(x + LabelPadding), (float)(_contentHeight - _inAreaLabelHeight),
                                (float)(this.width - x - LabelPadding), (float)_inAreaLabelHeight);

                            if (insidePlotAreaRectangle.IntersectsWith(labelBox))
                            {
                                // Moves the box to one line below the top of the taken area, so a
                                // label that would overlap earlier ones drops down.
                                labelBox.Y = insidePlotAreaRectangle.Y + (float)_inAreaLabelHeight; // Если метки текста пересекаются, сдвигаем вниз.
                            }

                            List<TextMeasuring.StringRectangleObject> layout = aTm.LayoutString(shell.Text,
                                font, format, labelBox);

                            if (layout.Any())
                            {
                                RectangleF layoutRect = layout.First().Rectangle;
                                shell.LabelLayout = new TextLayoutInfo { LabelBox = layoutRect, LabelLayout = layout };
                                // The left edge stays fixed, the top moves to this label's top,
                                // and width and height grow by this label's size.
                                insidePlotAreaRectangle = new RectangleF(insidePlotAreaRectangle.Left,
                                    layoutRect.Top, insidePlotAreaRectangle.Width + layoutRect.Width,
                                    insidePlotAreaRectangle.Height + layoutRect.Height);
                            }
                        }
                    }

                    x += width;
                }
            }
        }


        /// <summary>
        /// Maps each kept curve into the plot area, which starts right of the vertical axis band
        /// and at y = 0.
        /// </summary>
        void LayoutCurves()
        {
            AlfaDRect renderBox = new AlfaDRect(new AlfaDPoint(_vertAxeAreaWidth, 0), new AlfaDSize(_contentWidth, _contentHeight));

            foreach (Curve curve in Curves)
            {
                curve.ControlPointsTransposedToRender = LayoutCurve(curve.ControlPoints, renderBox);
            }
        }


        /// <summary>
        /// Scales control points from the spline manager's range into aBox, then converts them to
        /// Bezier points. The first range value is the offset, and the second is used as the span
        /// on both axes. With an offset of 0, a span of 100 and a 400 by 300 box at left 50, point
        /// (50, 50) maps to (250, 150). Y is not inverted, so larger values move away from
        /// aBox.Top.
        /// </summary>
        public static IList<AlfaDPoint> LayoutCurve(IList<AlfaDPoint> aCurveControlPoints, AlfaDRect aBox)
        {
            double[] renderRange = AlfaBSplineManager.Range.ToArray();

            double renderRangeOffset = renderRange[0];

            double renderRangeWidth = renderRange[1];
            double scaleX = aBox.Width / renderRangeWidth;
            double scaleY = aBox.Height / renderRangeWidth;

            AlfaDPoint[] transformedRawCurvePoints = aCurveControlPoints.Select(
                p => new AlfaDPoint((p.X - renderRangeOffset) * scaleX + aBox.Left,
                (p.Y - renderRangeOffset) * scaleY + aBox.Top)).ToArray();

            return AlfaBSplineManager.ToBezierPoints(transformedRawCurvePoints);
        }


        void LayoutPoints(TextMeasuringInBox aTm)
        {
            // Copies each curve's rendered points, keyed by curve ID. IDs are unique after
            // InitLayout, so Add does not throw.
            Dictionary<string, IList<AlfaDPoint>> cDict = new Dictionary<string, IList<AlfaDPoint>>();
            foreach (Curve c in Curves)
            {
                AlfaDPoint[] fpts = c.ControlPointsTransposedToRender.Select(p => new AlfaDPoint(p)).ToArray();
                cDict.Add(c.ID, fpts);
            }

            using (Font attrF = ItemAttr.CreateFont(GraphicsUnit.Pixel))
            using (StringFormat attrStrF = ItemAttr.CreateStringFormat())
            {
                foreach (DiagramPoint pt in Points.Where(pt => pt.Value >= 0
                    && pt.Value <= 100
                    && pt.CurveID.HasContent()
                    && cDict.ContainsKey(pt.CurveID)
                    && pt.VerticalShellID.HasContent()))
                {
                    Shell shell = VerticalShells.FirstOrDefault(sh => sh.ID == pt.VerticalShellID);

                    if (shell == null || shell.Value <= 0)
                    {
                        continue;
                    }

                    // Value is a percentage across the shell from its left edge. With RenderWidth
                    // 200 and Boundary.X 350 the left edge is 150, so Value 25 gives x = 200.
                    float ptx = (float)(pt.Value / 100.0 * shell.RenderWidth + shell.Boundary.X - shell.RenderWidth);

                    IList<AlfaDPoint> curvePoints = cDict[pt.CurveID];

                    AlfaDPoint[] cpi = null;
                    // The points form cubic segments that share endpoints, so they are read four
                    // at a time with a stride of three. The first segment whose end X values
                    // enclose ptx is used.
                    for (int index = 0; index <= curvePoints.Count - 4; index += 3)
                    {
                        if (curvePoints[index].X <= ptx)
                        {
                            if (curvePoints[index + 3].X >= ptx)
                            {
                                cpi = curvePoints.Skip(index).Take(4).ToArray();
                                break;
                            }
                        }
                    }
                    // With no enclosing segment, or no valid ordinate, the point keeps its earlier
                    // Center and gets no label.
                    if (cpi != null)
                    {
                        double? yPos = AbscissaToOrdinate(ptx, cpi);
                        if (yPos != null)
                        {
                            pt.Center = new AlfaDPoint(ptx, (double)yPos);

                            float dim = (pt.ShapeMaxDimensionPixels > 0) ? pt.ShapeMaxDimensionPixels : DefaultPointDimensionPixels;
                            if (pt.ShapeSource == AlfaPortfolioItem.ItemShapeSource.Icon && pt.ItemIcon != null)
                            {
                                dim = pt.ItemIcon.width;
                            }

                            if (pt.Text.HasContent())
                            {
                                // The label starts just right of the shape and is vertically
                                // centred on it. With Center (200, 120), a size of 22 and a label
                                // height of 34, the box is (211, 103, 100, 34).
                                RectangleF layoutBox = new RectangleF(
                                    (float)(pt.Center.X + (dim / 2f)),
                                    (float)(pt.Center.Y - _itemLabelHeight / 2f),
                                    MaxItemLabelWidth, (float)_itemLabelHeight);

                                List<TextMeasuring.StringRectangleObject> layout = aTm.LayoutStringInsideBox(
                                    pt.Text, attrF, attrStrF, layoutBox, DefaultLabelPadding);
                                pt.LabelLayout = new TextLayoutInfo { LabelLayout = layout, LabelBox = layoutBox };
                            }
                        }
                    }
                }
            }

            // Вспомогательная функция. Определяем ординату точки, принадлежащей кривой Безье, для заданной абсциссы.
            // Если кривая на заданной абсциссе не определена, возвращаем null.
            double? AbscissaToOrdinate(double anAbscissa, AlfaDPoint[] aControlPoints)
            {
                // Solves x(t) = anAbscissa for this segment and then evaluates y(t) at a matching
                // parameter.
                AlfaDPoint[] cvPts = aControlPoints;
                double x1 = cvPts[0].X;
                double x2 = cvPts[1].X;
                double x3 = cvPts[2].X;
                // The power-basis coefficients of x(t) − anAbscissa, from cubic down to constant,
                // derived from the four Bernstein terms.
                double x4 = cvPts[3].X - (3 * x3) + (3 * x2) - x1;
                double x3t = 3 * (x3 - (2 * x2) + x1);
                double x2t = 3 * (x2 - x1);
                double xdt = x1 - anAbscissa;

                // Only real roots within 0..1 (give or take rounding) are tried; an empty result
                // means the segment never reaches this abscissa and the point gets no position.
                double[] tn = AlfaPolynominalEquations.CubicRoots(x4, x3t, x2t, xdt);
                if (!tn.Any())
                {
                    return null;
                }

                foreach (double ti in tn)
                {
                    // A 1e-6 tolerance keeps roots that rounding has pushed just outside 0..1, so
                    // points exactly at segment ends are not lost.
                    if (ti < -1e-6 || ti > 1 + 1e-6)
                    {
                        continue;
                    }
                    double mti = 1 - ti;
                    // The Bernstein form of the cubic Bezier, applied to the Y coordinates.
                    double y = (cvPts[0].Y * Math.Pow(mti, 3)) + (3 * cvPts[1].Y * Math.Pow(mti, 2) * ti) + (3 * cvPts[2].Y * mti * Math.Pow(ti, 2)) + (cvPts[3].Y * Math.Pow(ti, 3));
                    // The first root whose y lies within the plot's vertical extent wins. Roots
                    // that land outside the plot are passed over.
                    if (y >= 0 && y <= _contentHeight)
                    {
                        return y;
                    }
                }


                return null;
            }
        }

    }
}
