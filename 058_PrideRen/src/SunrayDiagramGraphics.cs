/*
 * Lays out a quarter-ellipse diagram. PreRender sizes a plot area inside label strips. It then
 * computes pixel geometry for sector boundaries, concentric shell bands, two termination points
 * and plotted items, and stores the results on the element objects for a later drawing pass. Shell
 * Values form a radial scale that maps the smallest to largest shell onto PlotWidth, with heights
 * scaled by PlotHeight/PlotWidth. Sector Values are shares of a 90-degree sweep centred at the
 * plot's top-right corner, running from the top edge to the right edge. The layout steps share
 * _minDist, _maxDist, _distRange and _yscale from InitLayout and must run in PreRender's order.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using ObdaLix;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using static QuanoLix.TextMeasuring;
using static PrideRen.SunrayDiagramGraphics;

namespace PrideRen
{
    /// <summary>
    /// Every coordinate it produces is in pixels of the whole graphic. A LabelHeight-wide strip
    /// sits left of the plot, and strips of the same height sit above it (shell labels) and below
    /// it (sector labels), so plot coordinates are offset by LabelHeight on both axes.
    /// </summary>
    public class SunrayDiagramGraphics: AlfaPortfolioGraphics
    {
        public const int SectorLineWidth = 1;
        public const int SubsectorLineWidth = 1;
        private const int LabelPadding = 2;
        private const int DefaultItemSize = 16;
        private const float XOffsetIncrement = 5f;
        private const float YOffsetIncrement = 5f;
        /// <summary>
        /// Smallest shell Value after InitLayout sorts the shells; Double.MinValue means layout has
        /// not reached that point.
        /// </summary>
        private double _minDist = Double.MinValue;
        private double _maxDist = Double.MinValue;
        /// <summary>
        /// Stays Double.MinValue when InitLayout returns early, and is zero when all shells share
        /// one value. LayoutShells, LayoutItems and calculatePointSize each return at once when it
        /// is &lt;= 0.
        /// </summary>
        private double _distRange = Double.MinValue;
        /// <summary>
        /// PlotHeight / PlotWidth, used as the ratio of vertical to horizontal semi-axis for every
        /// shell and item ellipse; for example, a 300x150 plot gives 0.5.
        /// </summary>
        private double _yscale = Double.MinValue;
        /// <summary>
        /// Built by CreateSectorsHash from SectorId over sectors at every nesting depth, so an
        /// item's SectorRef can name a subsector as well as a top-level sector.
        /// </summary>
        private IDictionary<string, SunrayDiagramSector> _sectorsHash = new Dictionary<string, SunrayDiagramGraphics.SunrayDiagramSector>();

        /// <summary>
        /// Font used to derive LabelHeight and to measure shell, sector, subsector and termination
        /// point labels.
        /// </summary>
        public TextAttributes CaptionAttr { get; } = new TextAttributes("Arial", 12, FontStyle.Regular, Color.Gray)
        {
            HorAlign = HorAlignment.Center,
            VerAlign = VerAlignment.Center
        };
        public TextAttributes ItemAttr { get; } = new TextAttributes("Arial", 12, FontStyle.Regular, Color.Gray);
        /// <summary>
        /// Replaced in InitLayout by a copy that drops shells whose Value is still Double.MinValue
        /// and sorts the rest ascending.
        /// </summary>
        public List<SunrayDiagramShell> Shells { get; set; } = new List<SunrayDiagramShell>();
        /// <summary>
        /// The shells that got a positive band width in LayoutShells; the first shell and any shell
        /// repeating the previous value are left out.
        /// </summary>
        public List<SunrayDiagramShell> ShellsForRendering { get; set; } = new List<SunrayDiagramShell>();
        /// <summary>
        /// LayoutSectors replaces this with only the sectors whose computed AngleValue is positive.
        /// </summary>
        public List<SunrayDiagramSector> Sectors { get; set; } = new List<SunrayDiagramSector>();
        public List<SunrayDiagramItem> Items { get; set; } = new List<SunrayDiagramItem>();
        /// <summary>
        /// Marker size in pixels; LayoutItems shifts an item's label right by half of it unless the
        /// item uses an icon.
        /// </summary>
        public int ItemSize { get; set; } = DefaultItemSize;
        public float PlotWidth { get; private set; }
        public float PlotHeight { get; private set; }
        public int LabelHeight { get; private set; }
        /// <summary>
        /// Marker at the plot's bottom-left corner; its Value is a radial distance on the shell
        /// scale.
        /// </summary>
        public TerminationPoint StartPoint { get; set; }
        /// <summary>
        /// Marker at the plot's top-right corner. Its computed Size width is a radial offset that
        /// shells and items start after.
        /// </summary>
        public TerminationPoint EndPoint { get; set; }

        /// <summary>
        /// Outline of the label strips around the bottom-left corner for the sector whose boundary
        /// first passes that corner. It is set only in that case and is null otherwise.
        /// </summary>
        public PointF[] SectorsEdgePath { get; private set; }

        /// <summary>
        /// Label boxes along the left edge for sectors whose end boundary meets the left side of
        /// the plot.
        /// </summary>
        public List<SunrayDiagramLabelInfo> VerticalSectorLabels { get; private set; } = new List<SunrayDiagramGraphics.SunrayDiagramLabelInfo>();
        /// <summary>
        /// Label boxes in the bottom strip for sectors whose end boundary meets the bottom of the
        /// plot.
        /// </summary>
        public List<SunrayDiagramLabelInfo> HorizontalSectorLabels { get; private set; } = new List<SunrayDiagramGraphics.SunrayDiagramLabelInfo>();

        

        public SunrayDiagramGraphics()
        {
            bSupportSvgExport = true;
        }
      
        /// <summary>
        /// True when the graphic has no area or lacks shells or sectors; InitLayout returns without
        /// setting up the scale in that case.
        /// </summary>
        public override bool IsEmpty => Width <= 0 || Height <= 0 || !Shells.Any() || !Sectors.Any();

        /// <summary>
        /// Exposes the PlotHeight/PlotWidth ratio; it reads Double.MinValue until InitLayout has
        /// passed its IsEmpty check.
        /// </summary>
        public double ShellRatio => _yscale;

        /// <summary>
        /// Order matters. InitLayout sets sizes and the radial scale. Termination points come next
        /// because their Size feeds LayoutShells and LayoutItems. LayoutSectors sets the angles
        /// that LayoutItems reads.
        /// </summary>
        public override void PreRender()
        {
            string guiFamilyName = presObject.ModelSource.GuiScheme.AppFontFamily;

            CaptionAttr.Name = guiFamilyName;
            ItemAttr.Name = guiFamilyName;

            InitLayout();
            LayoutTerminationPoints();
            LayoutSectors();
            LayoutShells();
            LayoutItems();
        }

        /// <summary>
        /// Fixes the pixel sizes of the label strips and plot, sorts shells into a radial range,
        /// gives sectors default values and indexes sectors by id.
        /// </summary>
        private void InitLayout()
        {
            if (IsEmpty)
            {
                return;
            }

            // Enforces a 30-pixel minimum so the derived plot sizes below stay positive.
            Width = Math.Max(Width, 30);
            Height = Math.Max(Height, 30);

            using (var f = CaptionAttr.CreateFont(GraphicsUnit.Pixel))
            {
                // Room for two caption lines plus padding. For example, a font height of 14 gives
                // 14*2 + 2 + 4 = 34 pixels.
                LabelHeight = (f.Height * 2) + LabelPadding + 4;
                // The plot loses one strip horizontally (the left one). If it would drop below 30,
                // the whole Width grows instead; for example, Width 50 with LabelHeight 34 gives
                // PlotWidth 30 and Width 64.
                PlotWidth = Width - LabelHeight;
                if (PlotWidth < 30)
                {
                    PlotWidth = 30;
                    Width = (int)PlotWidth + LabelHeight;
                }

                // Vertically the plot loses both the top strip and the bottom strip, with the same
                // 30-pixel floor and growth of Height.
                PlotHeight = Height - (LabelHeight * 2);
                if (PlotHeight < 30)
                {
                    PlotHeight = 30;
                    Height = (int)PlotHeight + (LabelHeight * 2);
                }
            }

            _yscale = PlotHeight / PlotWidth;

            Shells = Shells.Where(s => s.Value != Double.MinValue).OrderBy(s => s.Value).ToList();
            if (!Shells.Any())
            {
                return;
            }

            // Because the list is sorted, the first and last shells bound the radial scale that
            // every later distance is mapped through.
            _minDist = Shells.First().Value;
            _maxDist = Shells.Last().Value;
            _distRange = _maxDist - _minDist;

            // When no sector carries a non-negative value (unset ones hold Double.MinValue), each
            // gets an equal share. For example, four sectors get 22.5 each, which LayoutSectors
            // turns into 22.5 degrees apiece.
            if (Sectors.All(s => s.Value < 0))
            {
                double shellsnumber = 90.0 / Sectors.Count();
                shellsnumber = Math.Round(shellsnumber, 8, MidpointRounding.AwayFromZero);

                foreach (var sector in Sectors)
                {
                    sector.Value = shellsnumber;
                }
            }

            // Built before LayoutSectors filters Sectors, so sectors that end up with zero angle
            // are still in the hash; LayoutItems skips them by their values.
            CreateSectorsHash();

            // From here on both attributes use the application font name. LabelHeight above was
            // already measured with the name set in PreRender.
            ItemAttr.Name = CaptionAttr.Name = GuiScheme.AppFont.Name;
        }

        /// <summary>
        /// Walks sectors in order, accumulating angles from 0 at the top edge. Each boundary ray
        /// leaves the top-right corner and ends either on the left edge (depth Hnextsec) or on the
        /// bottom edge (Wnextsec pixels from the right side). The label strip span between
        /// consecutive ends becomes that sector's label box.
        /// </summary>
        private void LayoutSectors()
        {
            using (var tm = CreateTextMeasuring())
            {
                using (var font = CaptionAttr.CreateFont(GraphicsUnit.Pixel))
                {
                    using (var stringFormat = CaptionAttr.CreateStringFormat())
                    {
                        tm.ExtendLastLine = false;
                        // Only positive values share the 90 degrees. If none are positive, no
                        // sector gets an angle and nothing is laid out.
                        var sum = Sectors.Select(s => s.Value).Where(v => v > 0).Sum();
                        if (sum <= 0)
                        {
                            return;
                        }

                        // Running start angle in degrees for the next sector.
                        double xoffset = 0;
                        //Рамка
                        var lheight = LabelHeight;
                        var mh = PlotHeight;
                        var mw = PlotWidth;
                        // Wnextsec is the horizontal distance from the plot's right side to the
                        // last boundary end on the bottom edge; mw means the bottom edge has not
                        // been reached yet. Hnextsec is how far down the left edge the last
                        // boundary ended.
                        double Wnextsec = mw;
                        var Hnextsec = 0.0;

                        // y is the top of the bottom label strip. v walks down the left strip,
                        // measured as an X coordinate, shrinking by each sector's span.
                        var y = Height - LabelHeight;
                        double v = Height - LabelHeight;
                        foreach (var sector in Sectors)
                        {
                            sector.StartAngle = xoffset;
                            // The start boundary is the previous sector's end point; the first
                            // sector starts at the plot's top-left corner.
                            sector.StartBoundaryLineEnd = new PointF((float)(mw - Wnextsec) + LabelHeight, (float)Hnextsec + LabelHeight);

                            // Proportional share of 90 degrees. For example, values 1, 1, 1 give
                            // sum 3 and 30 degrees each; a non-positive value gives 0, and such a
                            // sector is skipped and later filtered out.
                            double angleValue = sector.Value > 0 ? Math.Round(sector.Value * 90.0 / sum, 8, MidpointRounding.AwayFromZero) : 0;
                            sector.AngleValue = angleValue;
                            if (angleValue <= 0)
                            {
                                continue;
                            }

                            double anoffset = xoffset + angleValue;
                            // Depth at which the ray reaches the left edge, mw·tan(angle). At 90
                            // degrees or more it is Double.MaxValue, forcing the bottom-edge
                            // branch. In a 300x200 plot, 30 degrees gives 173.2.
                            double mYedge = anoffset < 90 ? Math.Round(mw * Math.Tan((anoffset / 180) * Math.PI), 8, MidpointRounding.AwayFromZero) : Double.MaxValue;

                            if (mYedge < mh)
                            {

                                // lw is the span this sector covers along the left edge, from the
                                // previous depth to the new one.
                                var lw = (float)(mYedge - Hnextsec);

                                v = v - lw;
                                var labelRectangle2 = new RectangleF((float)v, y - lheight, lw, lheight);

                                var labelcolection2 = new SunrayDiagramLabelInfo()
                                {
                                    LabelRectangle = labelRectangle2,
                                    LabelLayout = QuanoLix.Utilities.StringExtensions.HasContent(sector.Text) ? tm.LayoutStringInsideBox(sector.Text, font, stringFormat, labelRectangle2, LabelPadding) : new List<StringRectangleObject>(),
                                    ParentSector = sector
                                };

                                VerticalSectorLabels.Add(labelcolection2);

                                Hnextsec = mYedge;
                            }
                            else
                            {
                                // Ray meets the bottom edge at mh/tan(angle) from the right side.
                                // Continuing the 300x200 example, 60 degrees gives 200/519.6·300 =
                                // 115.47, so the bottom span is 300 − 115.47 = 184.53. At 90
                                // degrees Xedge is 0, the bottom-right corner.
                                double Xedge = anoffset < 90 ? Math.Round((mh / mYedge) * mw, 8, MidpointRounding.AwayFromZero) : 0;
                                float lwidth = (float)(Wnextsec - Xedge);
                                // By default the sector's text goes into the bottom strip box.
                                var isHorLabelShift = true;

                                var labelRectangle1 = new RectangleF((float)(mw - Wnextsec + LabelHeight), y, lwidth, lheight);
                                // The first sector to pass the bottom-left corner also owns the
                                // rest of the left edge. Its text goes to whichever piece is
                                // longer. In the example, the left remainder is 200 − 173.2 = 26.8
                                // against 184.53 on the bottom, so the bottom piece gets the text.
                                if (Hnextsec != mh)
                                {
                                    float lheight2 = (float)(mh - Hnextsec);
                                    RectangleF labelRectangle11 = new RectangleF((float)LabelHeight, y - lheight, lheight2, lheight);
                                    isHorLabelShift = lheight2 <= lwidth;
                                    var labelcoll1 = new SunrayDiagramLabelInfo()
                                    {
                                        LabelLayout = QuanoLix.Utilities.StringExtensions.HasContent(sector.Text) && !isHorLabelShift ? tm.LayoutStringInsideBox(sector.Text, font, stringFormat, labelRectangle11, LabelPadding) : new List<StringRectangleObject>(),
                                        LabelRectangle = labelRectangle11,
                                        ParentSector = sector,
                                    };
                                    VerticalSectorLabels.Add(labelcoll1);
                                  
                                    // L-shaped outline of the left-strip remainder and this
                                    // sector's bottom-strip span, traced around the bottom-left
                                    // corner of the whole graphic.
                                    SectorsEdgePath = new PointF[]
                                    {
                                        new PointF(0, Height - lheight2 - LabelHeight),
                                        new PointF(0, Height),
                                        new PointF(labelRectangle1.Width + LabelHeight, Height),  
                                        new PointF(labelRectangle1.Width + LabelHeight, y),
                                        new PointF(LabelHeight, y),
                                        new PointF(LabelHeight, Height - lheight2 - LabelHeight),
                                    };
                                    
                                    // Marks the left edge as used up, so this corner block runs at
                                    // most once.
                                    Hnextsec = mh;
                                }

                                var labelcolctn1 = new SunrayDiagramLabelInfo()
                                {
                                    LabelRectangle = labelRectangle1,
                                    LabelLayout = QuanoLix.Utilities.StringExtensions.HasContent(sector.Text) & isHorLabelShift ? tm.LayoutStringInsideBox(sector.Text, font, stringFormat, labelRectangle1, LabelPadding) : new List<StringRectangleObject>(),
                                    ParentSector = sector
                                };

                                HorizontalSectorLabels.Add(labelcolctn1);

                                Wnextsec = Xedge;
                            }

                            // End point in graphic pixels, which the next sector and this sector's
                            // subsectors reuse as a start.
                            sector.EndBoundaryLineEnd = new PointF((float)(mw - Wnextsec) + LabelHeight, (float)Hnextsec + LabelHeight);

                            if (sector.SubSectors.Any())
                            {
                                layoutSubsectors(sector, XOffsetIncrement, YOffsetIncrement);
                                // Subsectors that got no angle are dropped after layout, matching
                                // how top-level sectors are filtered.
                                sector.SubSectors = sector.SubSectors.Where(subs => subs.AngleValue > 0).ToList();
                            }

                            xoffset = anoffset;
                        }
                        Sectors = Sectors.Where(s => s.AngleValue > 0).ToList();
                    }

                    // Splits a sector's angle among its subsectors the way LayoutSectors splits 90
                    // degrees. It also places each labelled subsector's text along its mid-angle
                    // ray, close to the edge where its boundary ends. The offsets grow by 5 pixels
                    // per nesting level, so deeper labels sit further inside the plot.
                    void layoutSubsectors(SunrayDiagramSector aSector, float aLabelXOffset, float aLabelYOffset)
                    {
                        var subsectors = aSector.SubSectors;
                        double angle = aSector.AngleValue;
                        if (angle <= 0)
                        {
                            return;
                        }
                        
                        // Unset subsector values are replaced by equal shares of the parent angle,
                        // in degrees, which the proportional step below reproduces.
                        if (subsectors.All(s => s.Value < 0))
                        {
                            double subsectorAngleValue = angle / subsectors.Count();
                            foreach (var subsector in subsectors)
                            {
                                subsector.Value = subsectorAngleValue;
                            }
                        }

                        // Sum of the positive values; each subsector's share of the parent angle
                        // is taken relative to it.
                        double subValue = subsectors.Select(s => s.Value).Where(v => v > 0).Sum();
                        double subStartAngle = aSector.StartAngle;
                        // Running boundary end in graphic pixels, starting at the parent's start
                        // point and advanced after each subsector.
                        double aspectWidth = aSector.StartBoundaryLineEnd.X;
                        double aspectHeight = aSector.StartBoundaryLineEnd.Y;
                        foreach (var subsector in subsectors)
                        {
                            // Colors left empty are inherited from the parent sector.
                            if (subsector.BackgroundColor == Color.Empty)
                            {
                                subsector.BackgroundColor = aSector.BackgroundColor;
                            }

                            if (subsector.ForegroundColor == Color.Empty)
                            {
                                subsector.ForegroundColor = aSector.ForegroundColor;
                            }

                            if (subsector.BorderColor == Color.Empty)
                            {
                                subsector.BorderColor = aSector.BorderColor;
                            }

                            subsector.StartBoundaryLineEnd = new PointF((float)aspectWidth, (float)aspectHeight);
                            subsector.StartAngle = subStartAngle;

                            double subsectorAngleValue = subsector.Value > 0 ? Math.Round(subsector.Value * angle / subValue, 8,  MidpointRounding.AwayFromZero) : 0;
                            subsector.AngleValue = subsectorAngleValue;


                            double endSubAngle = subStartAngle + subsectorAngleValue;
                            // Depth at which the subsector's end ray reaches the left edge;
                            // Double.MaxValue at 90 degrees or more, like mYedge in the caller.
                            double subY = endSubAngle < 90 ? Math.Round(PlotWidth * Math.Tan(endSubAngle / 180 * Math.PI), 8, MidpointRounding.AwayFromZero) : Double.MaxValue;
                            if (subY < PlotHeight)
                            {
                                // End on the left edge: only the depth changes, and the X stays at
                                // the left side.
                                aspectHeight = subY + LabelHeight;

                                if (QuanoLix.Utilities.StringExtensions.HasContent(subsector.Text))
                                {
                                    double labelAngle = subStartAngle + (subsectorAngleValue / 2.0);
                                    // Depth of the mid-angle ray at aLabelXOffset pixels in from
                                    // the left edge; the label box is centred vertically on it.
                                    double labelWidthSquared = Math.Round((PlotWidth - aLabelXOffset) * Math.Tan(labelAngle / 180 * Math.PI), 8, MidpointRounding.AwayFromZero);
                                    // The text is split into at most two lines by the measuring
                                    // helper. The box takes the widest line and the bottom of the
                                    // last line as its size.
                                    var commentSubSectorLabelLayout = tm.SplitToMinWidthTwoLines(subsector.Text, font);
                                   
                                    float width = commentSubSectorLabelLayout.Max(fp => fp.Rectangle.Width);
                                    RectangleF heightRect = commentSubSectorLabelLayout.Last().Rectangle;
                                    float height = heightRect.Y + heightRect.Height;
                                                           
                                    float labelX2 = aLabelXOffset + LabelHeight;
                                    float labelYSquared = (float)(labelWidthSquared + LabelHeight - height / 2.0);
                                    RectangleF labelRectangle = new RectangleF(labelX2, labelYSquared, width, height);
                                    // The measured line rectangles are relative to the box's
                                    // origin, so they are moved by the box's position into graphic
                                    // pixels.
                                    foreach (var layoutItem in commentSubSectorLabelLayout)
                                    {
                                        layoutItem.Rectangle.X = layoutItem.Rectangle.X + labelX2;
                                        layoutItem.Rectangle.Y = layoutItem.Rectangle.Y + labelYSquared;
                                    }
                                    subsector.LabelInfo = new SunrayDiagramLabelInfo()
                                    {
                                        LabelRectangle = labelRectangle,
                                        LabelLayout = commentSubSectorLabelLayout
                                    };


                                    // Nested subsectors are laid out here only for subsectors that
                                    // have text; their labels move 5 pixels further right.
                                    if (subsector.SubSectors.Any())
                                    {
                                        layoutSubsectors(subsector, aLabelXOffset + XOffsetIncrement, aLabelYOffset);
                                        subsector.SubSectors = subsector.SubSectors.Where(subs => subs.AngleValue > 0).ToList();
                                    }
                                }
                            }
                            else
                            {
                                aspectHeight = PlotHeight + LabelHeight;
                                // End on the bottom edge: X is PlotHeight/tan(end angle) in from
                                // the right side, or the right side itself at 90 degrees.
                                aspectWidth = PlotWidth + LabelHeight - (endSubAngle < 90.0 ? Math.Round((PlotHeight / subY) * PlotWidth, 8, MidpointRounding.AwayFromZero) : 0);

                                if (QuanoLix.Utilities.StringExtensions.HasContent(subsector.Text))
                                {
                                    double labelAngle = subStartAngle + (subsectorAngleValue / 2);
                                    float HeightH = PlotHeight - aLabelYOffset;
                                    // Horizontal distance from the right side at which the
                                    // mid-angle ray reaches aLabelYOffset pixels above the bottom
                                    // edge; the label is centred vertically on that line.
                                    double labelHeightSquared = Math.Round(HeightH * Math.Tan((90 - labelAngle) / 180 * Math.PI), 8, MidpointRounding.AwayFromZero);
                                    var comments = tm.SplitToMinWidthTwoLines(subsector.Text, font);
                                    float width = comments.Max(fr => fr.Rectangle.Width);
                                    RectangleF heightRect = comments.Last().Rectangle;
                                    float height = heightRect.Y + heightRect.Height;
                                 
                                    float labelXSquared = (float)(PlotWidth - labelHeightSquared + LabelHeight);
                                    float labelY = (float)(HeightH + LabelHeight - height / 2.0);
                                    RectangleF labelRectangle = new RectangleF(labelXSquared, labelY, width, height);
                                    foreach (var item4 in comments)
                                    {
                                        item4.Rectangle.X = item4.Rectangle.X + labelXSquared;
                                        item4.Rectangle.Y = item4.Rectangle.Y + labelY;
                                    }
                                    subsector.LabelInfo = new SunrayDiagramLabelInfo()
                                    {
                                        LabelRectangle = labelRectangle,
                                        LabelLayout = comments
                                    };

                                    // Nested labels on the bottom side move 5 pixels further up
                                    // instead.
                                    if (subsector.SubSectors.Any())
                                    {
                                        layoutSubsectors(subsector, aLabelXOffset, aLabelYOffset + YOffsetIncrement);
                                        subsector.SubSectors = subsector.SubSectors.Where(subs => subs.AngleValue > 0).ToList();
                                    }
                                }
                            }

                            subsector.EndBoundaryLineEnd = new PointF((float)aspectWidth, (float)aspectHeight);

                            // The next subsector starts where this one ended.
                            subStartAngle = endSubAngle;
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Turns consecutive shell values into concentric quarter-ellipse bands around the
        /// top-right corner. Each band's width is proportional to the gap from the previous shell.
        /// For example, shells 0, 10 and 30 over 300 pixels skip the first shell, then give bands
        /// 0–100 and 100–300.
        /// </summary>
        private void LayoutShells()
        {
            if (_distRange <= 0)
            {
                return;
            }

            double startOffset = 0;
            double availSpace = PlotWidth;
            // A sized EndPoint takes the innermost pixels, so bands start after its width and
            // share only the remaining space.
            if (EndPoint != null)
            {
                if (!EndPoint.Size.IsEmpty)
                {
                    startOffset = EndPoint.Size.Width;
                    availSpace = PlotWidth - startOffset;
                }
            }

            double xpos = startOffset;
            double d0 = _minDist;
            var shellsToDisplay = new List<SunrayDiagramShell>();
            using (var tm = CreateTextMeasuring())
            {
                using (var font = CaptionAttr.CreateFont(GraphicsUnit.Pixel))
                {
                    using (var stringFormat = CaptionAttr.CreateStringFormat())
                    {
                        foreach (var shell in Shells)
                        {
                            double delta = shell.Value - d0;
                            double size = availSpace * delta / _distRange;

                            // calculate each time, otherwise error gets accumulated
                            d0 = shell.Value;
                            // The first shell always has delta 0, and equal consecutive values
                            // give 0 too, so those get no band or label.
                            if (size <= 0)
                            {
                                continue;
                            }

                            shellsToDisplay.Add(shell);

                            // RX and RY are the semi-axes of the band's inner boundary: the
                            // running offset, and the same scaled by the plot's aspect ratio.
                            shell.RX = (float)xpos;
                            shell.RY = (float)(xpos * _yscale);

                            // XStart is where the inner boundary meets the top edge, measured from
                            // the graphic's left. YEnd is where it meets the right edge, including
                            // the top strip.
                            shell.XStart = Width - (float)xpos;
                            shell.YEnd = (float)((xpos * _yscale) + LabelHeight);

                            if (QuanoLix.Utilities.StringExtensions.HasContent(shell.Text))
                            {
                                // The label fills the band's width in the top strip, ending at
                                // XStart.
                                var labelRectangle = new RectangleF(shell.XStart - (float)size, 0, (float)size, LabelHeight);
                                var strings = tm.LayoutStringInsideBox(shell.Text, font, stringFormat, labelRectangle, LabelPadding);
                                shell.LabelInfo = new SunrayDiagramLabelInfo()
                                {
                                    LabelLayout = strings,
                                    LabelRectangle = labelRectangle
                                };
                            }

                            xpos += size;
                        }
                    }
                }
            }
            ShellsForRendering = shellsToDisplay;
        }
        /// <summary>
        /// Sizes the two corner markers on the shell scale and fits each one's text into a box
        /// inside its quarter ellipse. The measuring tools are created only when a box is needed
        /// and disposed at the end.
        /// </summary>
        private void LayoutTerminationPoints()
        {
            // Stay null until createTextMeasuringTools runs. calculateTextBoxSize calls it, which
            // is why it must run before LayoutStringInsideBox below.
            TextMeasuringInBox tm = null;
            Font font = null;
            StringFormat stringFormat = null;
            try
            {
                // calculate locations 
                if (StartPoint != null)
                {
                    var psize = StartPoint.Size = calculatePointSize(StartPoint);
                    if (!psize.IsEmpty)
                    {
                        // The start marker sits at the plot's bottom-left corner; its label box
                        // extends right and up from there.
                        var loc = StartPoint.Position = new PointF(LabelHeight, PlotHeight + LabelHeight);

                        // create boxes
                        if (QuanoLix.Utilities.StringExtensions.HasContent(StartPoint.Text))
                        {
                            var txtsize = calculateTextBoxSize(psize);
                            if (!txtsize.IsEmpty)
                            {
                                // LabelPadding / 2 is integer division, here a 1-pixel inset from
                                // the corner.
                                var labelRect = new RectangleF(loc.X + LabelPadding / 2, loc.Y - txtsize.Height + LabelPadding / 2, txtsize.Width, txtsize.Height);
                                StartPoint.LabelInfo = new SunrayDiagramLabelInfo()
                                {
                                    LabelRectangle = labelRect,
                                    LabelLayout = tm.LayoutStringInsideBox(StartPoint.Text, font, stringFormat, labelRect, LabelPadding)
                                };
                            }
                        }
                    }
                }
                if (EndPoint != null)
                {
                    var psize = EndPoint.Size = calculatePointSize(EndPoint);
                    if (!psize.IsEmpty)
                    {
                        // The end marker sits at the top-right corner. Its ExtensionBox spans its
                        // width in the top strip, and its label box extends left and down.
                        var loc = EndPoint.Position = new PointF(Width, LabelHeight);

                        // create boxes
                        EndPoint.ExtensionBox = new RectangleF(Width - psize.Width, 0, psize.Width, LabelHeight);
                        if (QuanoLix.Utilities.StringExtensions.HasContent(EndPoint.Text))
                        {
                            var txtsize = calculateTextBoxSize(psize);
                            if (!txtsize.IsEmpty)
                            {
                                var lrect = new RectangleF(loc.X - txtsize.Width + LabelPadding / 2, loc.Y + LabelPadding / 2, txtsize.Width, txtsize.Height);
                                EndPoint.LabelInfo = new SunrayDiagramLabelInfo()
                                {
                                    LabelRectangle = lrect,
                                    LabelLayout = tm.LayoutStringInsideBox(EndPoint.Text, font, stringFormat, lrect, LabelPadding)
                                };
                            }
                        }
                    }
                }
            }
            finally
            {
                // Null-conditional because the tools exist only if some label box was computed.
                tm?.Dispose();
                font?.Dispose();
                stringFormat?.Dispose();
            }

            // Pixel semi-axes of a marker's ellipse on the shell scale; for example, a value a
            // quarter of the way through the range gives a quarter of PlotWidth. Non-positive or
            // out-of-range values give an empty size.
            SizeF calculatePointSize(TerminationPoint aPoint)
            {
                if (_distRange <= 0)
                {
                    return SizeF.Empty;
                }

                if (aPoint == null || aPoint.Value <= 0)
                {
                    return SizeF.Empty;
                }

                double d = aPoint.Value;
                if (d < _minDist || d > _maxDist)
                {
                    return System.Drawing.Size.Empty;
                }

                double delta = Math.Max(d - _minDist, 0);
                double size = PlotWidth * delta / _distRange;
                return new SizeF((float)size, (float)(size * _yscale));
            }

            // A box with sides a/√2 and b/√2 from the corner reaches exactly the ellipse point
            // (a/√2, b/√2), so it fits inside. For example, 100x50 gives about 70.7x35.4, less
            // padding. If either side ends up non-positive, the result is empty.
            SizeF calculateTextBoxSize(SizeF anEllipseSize)
            {
                createTextMeasuringTools();

                double sqrt2 = Math.Sqrt(2);
                float w = (float)(anEllipseSize.Width / sqrt2);
                float h = (float)(anEllipseSize.Height / sqrt2);

                var result = new SizeF(w - LabelPadding, h - LabelPadding);
                if (result.Width <= 0 || result.Height <= 0)
                {
                    return SizeF.Empty;
                }
                return result;
            }

            void createTextMeasuringTools()
            {
                if (tm != null)
                {
                    return;
                }

                tm = CreateTextMeasuring();
                font = this.CaptionAttr.CreateFont();
                stringFormat = CaptionAttr.CreateStringFormat();
            }
        }
      
        /// <summary>
        /// Places each item on the quarter ellipse for its radial distance, at an angle inside its
        /// referenced sector, and attaches a point-anchored label to its right.
        /// </summary>
        private void LayoutItems()
        {
            if (_distRange <= 0)
            {
                return;
            }

            // D is the ratio of the minor to the major semi-axis, and AY the ellipse eccentricity
            // sqrt(1 − D²). For example, a ratio of 0.5 gives an eccentricity of 0.866.
            double D = _yscale < 1 ? _yscale : 1.0 / _yscale;
            double AY = Math.Sqrt(1 - D * D);
            // As in LayoutShells, radii are measured after the EndPoint width, over the remaining
            // width.
            double ic = PlotWidth;
            double jc = 0;
            if (EndPoint != null)
            {
                if (!EndPoint.Size.IsEmpty)
                {
                    jc = EndPoint.Size.Width;
                    ic = PlotWidth - jc;
                }
            }
            foreach (var item in Items)
            {
                SunrayDiagramSector sector;

                // Items that name no known sector id, or a sector without value and angle, get no
                // position.
                if (!_sectorsHash.TryGetValue(item.SectorRef, out sector))
                {
                    continue;
                }

                if (sector.Value <= 0 && sector.AngleValue <= 0)
                {
                    continue;
                }

                // Distance is clamped to the shell range and angle to [0, sector Value], so items
                // never land outside their sector or beyond the outer shell.
                double id = Math.Min(Math.Max(item.RadialDistance, _minDist), _maxDist);
                double ia = Math.Min(Math.Max(item.Angle, 0), sector.Value);

                double x = jc + (ic * (id - _minDist) / _distRange);
                // The item angle is in the sector's value units and is mapped proportionally onto
                // its degree span. For example, value 2 over 30 degrees with angle 1 gives 15
                // degrees.
                double xAngle = (sector.AngleValue * ia) / sector.Value;

                double angle = sector.StartAngle + xAngle;
                double cosAngle = Math.Cos(angle / 180 * Math.PI);

                // Minor semi-axis: the vertical one scaled when the plot is wider than tall, else
                // the horizontal radius itself.
                double x1 = _yscale < 1 ? x * _yscale : x;

                // sr3 is the squared ellipse radius at this angle, taken from r² = b² / (1 −
                // e²cos²θ), or sin²θ when the vertical axis is the major one, with x1 as b and AY
                // as e.
                double sr2 = AY * (_yscale < 1 ? cosAngle : Math.Sin(angle / 180 * Math.PI));
                // With ratio 0.5 and radius 100, angle 0 gives sr3 = 2500 / 0.25 = 10000, a radius
                // of 100 along the top edge. At 90 degrees it gives 2500, a depth of 50.
                double sr3 = x1 * x1 / (1 - sr2 * sr2);
                // xWidth and yHeight are r·cos and r·sin of the angle, measured left and down from
                // the top-right corner; the width is forced to 0 at 90 degrees.
                double xWidth = angle < 90 ? Math.Sqrt(sr3) * cosAngle : 0;
                double yHeight = Math.Sqrt(sr3 - xWidth * xWidth);

                item.Position = new PointF((float)(PlotWidth - xWidth + LabelHeight), (float)(yHeight + LabelHeight));
                if (QuanoLix.Utilities.StringExtensions.HasContent(item.Text))
                {
                    // The label starts just past the marker's right edge, at half the icon width
                    // or half ItemSize, plus padding.
                    float shift = item.Shape == AlfaMilestoneShape.Icon && item.ItemIcon != null ? item.ItemIcon.width / 2f : ItemSize / 2f;

                    shift += LabelPadding;

                    // Zero-size rectangle used only as an anchor, placed half the item font size
                    // below the marker centre.
                    System.Drawing.RectangleF labelRectangle = new System.Drawing.RectangleF(item.Position.X + shift, item.Position.Y + (ItemAttr.Size / 2f), 0, 0);
                    var itemLayout = new List<StringRectangleObject>
                        {
                            new StringRectangleObject(item.Text, labelRectangle)
                        };
                    item.LabelInfo = new SunrayDiagramLabelInfo()
                    {
                        LabelRectangle = System.Drawing.RectangleF.Empty,
                        LabelLayout = itemLayout
                    };
                }
            }
        }
        /// <summary>
        /// Indexes every sector and subsector by id. Sectors with an empty id get the next free
        /// number, which is also written back to SectorId so items can use it.
        /// </summary>
        private void CreateSectorsHash()
        {
            _sectorsHash.Clear();

            int substituteIndex = 1;
            void fillHash(IEnumerable<SunrayDiagramSector> aSectors)
            {
                foreach (var sector in aSectors)
                {
                    string key = sector.SectorId;
                    if (key.IsEmptyOrNull())
                    {
                        // The do-while leaves key set to the first number, from substituteIndex
                        // up, that is not yet used, and moves substituteIndex past it. For
                        // example, with "1" already present it yields "2" and the index becomes 3.
                        do
                        {
                            key = substituteIndex.ToString(CultureInfo.InvariantCulture);
                        }
                        while (_sectorsHash.ContainsKey(key = substituteIndex++.ToString(CultureInfo.InvariantCulture)));

                        sector.SectorId = key;
                    }

                    // A later sector with an id already in the hash replaces the earlier entry.
                    _sectorsHash[key] = sector;

                    if(sector.SubSectors.Any())
                    {
                        fillHash(sector.SubSectors);
                    }
                }
            }

            fillHash(Sectors);
        }

        /// <summary>
        /// Each layout step creates its own measuring instance from this and disposes it;
        /// LayoutSectors turns ExtendLastLine back off on its copy.
        /// </summary>
        private TextMeasuringInBox CreateTextMeasuring()
        {
            return new TextMeasuringInBox
            {
                CenterForSmallOnly = true,
                EllipsisLayout = true,
                BaseLinePosition = true,
                ExtendLastLine = true,
                UseFontHeight = true
            };
        }



        /// <summary>
        /// Common data for every diagram element; layout methods fill in LabelInfo and, for
        /// subsectors, empty colors.
        /// </summary>
        public abstract class SunrayDiagramElement : AlfaPortfolioItem
        {
            /// <summary>
            /// Double.MinValue marks an unset value. InitLayout drops shells that keep it, and
            /// negative sector values trigger equal shares.
            /// </summary>
            public double Value { get; set; } = double.MinValue;
            public SunrayDiagramLabelInfo LabelInfo { get; set; }
            public Color BackgroundColor { get; set; } = Color.Empty;
            public Color ForegroundColor { get; set; } = Color.Empty;
            public System.Drawing.Drawing2D.DashStyle BorderLineStyle { get; set; }
            public string LegendGroup { get; set; } = string.Empty;
            public string LegendText { get; set; } = string.Empty;
            public double BorderWeight { get; set; } = double.MinValue;
        }

        /// <summary>
        /// A concentric band whose pixel geometry LayoutShells fills in.
        /// </summary>
        public class SunrayDiagramShell : SunrayDiagramElement
        {
            public float XStart { get; set; }
            public float YEnd { get; set; }
            public float RX { get; set; }
            public float RY { get; set; }
        }

        /// <summary>
        /// Angular slice of the 90-degree sweep, possibly split into nested subsectors.
        /// </summary>
        public class SunrayDiagramSector : SunrayDiagramElement
        {
            public string SectorId { get; set; } = string.Empty;
            public List<SunrayDiagramSector> SubSectors { get; set; } = new List<SunrayDiagramSector>();
            /// <summary>
            /// Start angle in degrees from the top edge; AngleValue is the span in degrees derived
            /// from Value.
            /// </summary>
            public double StartAngle { get; set; } = Double.MinValue;
            /// <summary>
            /// Boundary ends are in graphic pixels, where each boundary ray from the top-right
            /// corner meets the left or bottom edge.
            /// </summary>
            public PointF StartBoundaryLineEnd { get; set; } = PointF.Empty;
            public PointF EndBoundaryLineEnd {get;set; } = PointF.Empty;
            public double AngleValue { get; set; }
            public Color SectorOutsideBoundaryColor { get; set; } = Color.Empty;
        }

        public class SunrayDiagramItem : SunrayDiagramElement
        {
            /// <summary>
            /// Angle is in the owning sector's value units. RadialDistance is on the shell value
            /// scale, and Position is the computed pixel location.
            /// </summary>
            public double Angle { get; set; }
            public double RadialDistance { get; set; }
            public string SectorRef { get; set; } = string.Empty;
            public PointF Position { get; set; } = PointF.Empty;

        }

        public class TerminationPoint : SunrayDiagramElement
        {
            public PointF Position { get; set; } = PointF.Empty;
            /// <summary>
            /// Size holds the marker's pixel semi-axes from calculatePointSize; it is empty when
            /// the marker has no usable value.
            /// </summary>
            public SizeF Size { get; set; } = SizeF.Empty;
            public RectangleF ExtensionBox { get; set; } = RectangleF.Empty;
        }

        public class SunrayDiagramLabelInfo
        {
            /// <summary>
            /// Set only for sector edge labels, linking a label box back to the sector it names.
            /// </summary>
            public SunrayDiagramSector ParentSector { get; set; }
            public List<StringRectangleObject> LabelLayout { get; set; } = new List<StringRectangleObject>();
            public RectangleF LabelRectangle { get; set; } = RectangleF.Empty;
        }
    }
}
