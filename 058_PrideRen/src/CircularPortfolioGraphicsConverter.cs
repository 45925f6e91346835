/*
 * Renders a circular portfolio diagram as a GDI+ bitmap, an EMF metafile or SVG markup. The
 * diagram has concentric shells, angular sectors, a captioned shell axis and markers sized by item
 * power. GetImage picks the output from the file extension. Both raster outputs run one Draw
 * sequence, while RenderSvgPanel builds an HtmlGenericControl tree with Add* methods in the same
 * layering order: plot area, shells, sectors, axis, items. Layout values such as the center,
 * radii, caption rectangles and item offsets are read from the CircularPortfolioGraphics instance.
 * Both paths shift the origin by PlotMargins, so those values are relative to the plot area's
 * top-left corner.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using QuanoLix;
using static QuanoLix.TextMeasuring;
using AlfaCore;
using PrideRen.Html;
using PrideRen.PortfolioElements;

namespace PrideRen
{
    /// <summary>
    /// Turns one CircularPortfolioGraphics into an image; every output path reads its layout from
    /// the portfolio passed to the constructor.
    /// </summary>
    public class CircularPortfolioGraphicsConverter : ImageConverterBase
    {
        /// <summary>
        /// Source of all layout values (center, PlotRadius, shells, sectors, items, colors, font
        /// attributes) used by every drawing and SVG method.
        /// </summary>
        private readonly CircularPortfolioGraphics portfolio;
        /// <summary>
        /// Shared by the raster text calls; DrawItems, DrawShellAxis and DrawSectors each set
        /// Alignment before drawing, because DrawItems may leave it at Far after a left-side label.
        /// </summary>
        private readonly StringFormat stringFormat;
        /// <summary>
        /// Collects item shapes during AddItems and emits trend-line markup after all items, so its
        /// lines end up on top of the markers.
        /// </summary>
        private readonly PortfolioTrendLinesSvg trendLinesSvg;
        /// <summary>
        /// Builds the SVG marker shape for each item from its shape setting, center point and
        /// half-size.
        /// </summary>
        private readonly PortfolioItemShapeFactory itemShapeFactory;
        /// <summary>
        /// Raised once per icon-shaped item in AddItems; a handler can replace the image's
        /// xlink:href by setting ImageSrc on the event args.
        /// </summary>
        public event System.EventHandler<SvgImageElementCreatedEventArgs> SvgImageElementCreated;

        /// <summary>
        /// Reads aPortfolio.TrendLines immediately, so the portfolio must be non-null when the
        /// converter is created.
        /// </summary>
        public CircularPortfolioGraphicsConverter(CircularPortfolioGraphics aPortfolio)
        {
            portfolio = aPortfolio;
            // The typographic format avoids the extra padding that the default StringFormat adds
            // around text, so drawn captions line up with the rectangles measured for them.
            stringFormat = StringFormat.GenericTypographic;
            trendLinesSvg = new PortfolioTrendLinesSvg(portfolio.TrendLines, null, false);
            itemShapeFactory = new PortfolioItemShapeFactory();
        }

        #region GetImage methods
        /// <summary>
        /// Returns Torlafen image object
        /// </summary>
        /// <param name="fileExt">Image extension</param>
        /// <returns>Returns Torlafen image object</returns>
        public AlfaPOImage GetImage(System.String fileExt)
        {
            // Get the size of the whole portfolio diagram (extended plot area with plot margins)
            Size extendedSize = portfolio.GetExtendedPlotArea();

            // Get image depending on the extension specified
            switch (fileExt.ToLowerInvariant())
            {
                // SVG output wraps the rendered markup string together with the pixel size.
                case ".svg" :
                    return new AlfaPOImage(GetSvgContent(), extendedSize);
                // Any extension other than ".svg" and ".emf" (for example ".png" or ".bmp") falls
                // through to a bitmap of the same size.
                case ".emf" :
                    return GetMetafile(extendedSize);
                default :
                    return GetBitmap(extendedSize);
            }
        }

        /// <summary>
        /// Returns metafile image.
        /// </summary>
        /// <param name="aSize">Desired size of metafile</param>
        /// <returns>Torlafen image</returns>
        ///   
        public AlfaPOImage GetMetafile(Size aSize)
        {
            // Stays null only if the screen Graphics cannot be created; otherwise it holds the
            // metafile once it is constructed.
            AlfaPOImage image = null;
            // A screen Graphics supplies the reference device context that a new Metafile needs
            // for resolution and format.
            Graphics hdcGraphics = Graphics.FromHwnd(IntPtr.Zero);
            if (hdcGraphics == null)
                return null;

            AlfaGraphics graphics = null;
            IntPtr hdc = new IntPtr(0);
            try
            {
                // The HDC must be released through the same Graphics that handed it out, which the
                // finally block does.
                hdc = hdcGraphics.GetHdc();
                Rectangle rectDimensions = new Rectangle(0, 0, aSize.Width, aSize.Height);
                // The frame rectangle passed to the Metafile comes from the inherited
                // GetMetafileScaledRectangle, while drawing itself uses the unscaled pixel
                // rectangle.
                RectangleF rectDimensionsF = GetMetafileScaledRectangle(rectDimensions);

				// EmfPlusDual records both EMF+ and plain GDI records, so readers without EMF+
				// support can still play the picture.
				Metafile metafile = new Metafile(hdc, rectDimensionsF, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
                image = new AlfaPOImage(metafile);
                graphics = new AlfaGraphics(Graphics.FromImage(metafile));

                //Draw background
                SolidBrush whiteBrush = new SolidBrush(Color.White);
                // The metafile has no background of its own, so the whole frame is filled white
                // before any diagram content.
                graphics.FillRectangle(whiteBrush, rectDimensions);
                whiteBrush.Dispose();

                // Same drawing sequence as the bitmap path; only the outer black frame drawn next
                // is specific to the metafile.
                Draw(graphics, aSize, rectDimensions);

                //Draw outling rectangle
                Pen borderPen = new Pen(System.Drawing.Color.Black);
                // A rectangle of width W drawn with a 1-pixel pen covers W+1 pixel columns; Draw's
                // clip region is also one pixel larger than aSize, so the right and bottom edges
                // stay visible.
                graphics.DrawRectangle(borderPen, rectDimensions);
                borderPen.Dispose();
            }
            finally
            {
                // Disposing the metafile Graphics in this block ends the recording, so the
                // returned image only holds complete content once this block has run.
                hdcGraphics.ReleaseHdc(hdc);
                hdcGraphics.Dispose();
                if (graphics != null)
                    graphics.Dispose();
            }
            return image;
        }

        /// <summary>
        /// Returns bitmap image.
        /// </summary>
        /// <param name="aSize">Desired size of bitmap</param>
        /// <returns>Torlafen image</returns>
        public AlfaPOImage GetBitmap(Size aSize)
        {
            // Created only after the Bitmap constructor succeeds; any later failure still reaches
            // the finally block.
            AlfaPOImage anImage = null;
            AlfaGraphics aGraphics = null;

            try
            {
                // One extra pixel in each direction leaves room for outlines drawn on the right
                // and bottom edges of aSize, matching the enlarged clip region in Draw.
                Rectangle rect = new Rectangle(0, 0, aSize.Width + 1, aSize.Height + 1);

                // create a bitmap object
                Bitmap aBitMap = null;
                // The Bitmap constructor fails when the requested size cannot be allocated (for
                // example very large dimensions); the cause is logged and replaced with a
                // user-facing PrideRenException.
                try
                {
                    aBitMap = new Bitmap(rect.Width, rect.Height);
                }
                catch (System.Exception theExc)
                {
                    LogHelper.WriteDebug(LogSubjects.Debug, theExc.Message, theExc);
                    throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
                }
                anImage = new AlfaPOImage(aBitMap);

                // create a graphics object and load the bitmap object
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(aBitMap);
                // High-quality smoothing anti-aliases the circles and item shapes; ClearType grid
                // fitting applies to the captions.
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                aGraphics = new AlfaGraphics(graphics);

                //Draw background
                SolidBrush backBrush = new SolidBrush(Color.White);
                // Fills the full enlarged rectangle white, so the extra pixel row and column match
                // the background.
                aGraphics.FillRectangle(backBrush, rect);
                backBrush.Dispose();

                // Unlike the metafile path, no outer frame is added here; the plot area border
                // drawn inside Draw is the outermost line.
                Draw(aGraphics, aSize, rect);
            }
            finally // cleanup
            {
                if (aGraphics != null)
                    aGraphics.Dispose();
            }
            return anImage;
        }

        #endregion
  
        #region Draw methods

        /// <summary>
        /// Fixed layering: later steps paint over earlier ones, so items always sit above sectors,
        /// shells and the plot background. aDrawRect is not read here.
        /// </summary>
        private void Draw(AlfaGraphics aGraphics, System.Drawing.Size aSize, System.Drawing.Rectangle aDrawRect)
        {
            // adjusting area rect
            System.Drawing.Rectangle aClipRegionRect = new System.Drawing.Rectangle(new System.Drawing.Point(0), aSize);
            // Widens the clip by one pixel, e.g. aSize 400x300 gives a 401x301 clip, so outlines
            // exactly on the right or bottom edge are kept.
            ++aClipRegionRect.Width; ++aClipRegionRect.Height;
            aGraphics.Clip = new System.Drawing.Region(aClipRegionRect);

            // From here on, (0,0) is the plot area's top-left corner, so the portfolio's Center
            // and caption rectangles are used without adding margins.
            aGraphics.TranslateTransform(portfolio.PlotMargins, portfolio.PlotMargins);

            DrawPlotArea(aGraphics);
            DrawShells(aGraphics);
            DrawSectors(aGraphics);
            DrawShellAxis(aGraphics);
            DrawItems(aGraphics);
        }

        /// <summary>
        /// Draws each visible item as a filled marker with an optional border and label, in the
        /// order SortByPower leaves them, so later items cover earlier ones where they overlap.
        /// </summary>
        private void DrawItems(AlfaGraphics aGraphics)
        {
            AlfaDPoint center = portfolio.Center;

            // Sorts a copy built from PortfolioData and leaves the portfolio's own list as it is.
            AlfaPortfolioItemArray sortedData = new AlfaPortfolioItemArray(portfolio.PortfolioData);
            sortedData.SortByPower();

            GraphicsPath path = null;

            // Pixel units make the font size match the px font-size that AddItems writes for the
            // same items.
            Font itemFont = new Font(portfolio.GuiScheme.AppFont.Name, (float)portfolio.ItemAttr.Size, FontStyle.Regular, GraphicsUnit.Pixel);
            Brush itemFontBrush = new SolidBrush(portfolio.ItemAttr.Color);
            foreach (AlfaPortfolioItem aPortfolioItem in sortedData)
            {
                if (!aPortfolioItem.Visible)
                    continue;

                // Items with Color.Empty fall back to red, the same default AddItems writes as
                // "red".
                Color aColorToDraw = Color.Red;
                if (aPortfolioItem.Color != Color.Empty)
                    aColorToDraw = aPortfolioItem.Color;

                Brush aBrushToDraw = new SolidBrush(aColorToDraw);
                // Item render values are offsets from the diagram center, so the marker center is
                // Center plus those offsets.
                PointF aCentralPoint = new PointF(Convert.ToSingle(center.X + aPortfolioItem.XRenderValue),
                                                  Convert.ToSingle(center.Y + aPortfolioItem.YRenderValue));
                // halfPower is the marker radius; rounding to 8 decimals matches AddItems.
                // Example: PowerRenderValue 12 gives halfPower 6.
                float halfPower = (float)Math.Round(aPortfolioItem.PowerRenderValue / 2.0, 8, MidpointRounding.AwayFromZero);
                // This is 0.4 × PowerRenderValue, the horizontal half-width of the diamond and
                // triangles; PowerRenderValue 12 gives 4.8, so these shapes are narrower than they
                // are tall.
                float oneFifthPower = (float)Math.Round((aPortfolioItem.PowerRenderValue * 0.8) / 2.0, 8, MidpointRounding.AwayFromZero);

                path = new GraphicsPath();

                AlfaMilestoneShape markerShape = aPortfolioItem.Shape;
                // Any shape value not handled below leaves the path empty, so FillPath and
                // DrawPath paint nothing for that item, though its label is still drawn.
                switch (markerShape)
                {
                    case AlfaMilestoneShape.Circle:
                    {
                        float anAxisLength = halfPower;
                        // A zero-size rectangle at the center inflated by halfPower in both
                        // directions gives a square of side 2·halfPower, e.g. 12x12 for halfPower
                        // 6.
                        RectangleF anEllipseRect = new RectangleF(aCentralPoint, new SizeF(0, 0));
                        anEllipseRect.Inflate(anAxisLength, anAxisLength);
                        path.AddEllipse(anEllipseRect);
                        break;
                    }
                    case AlfaMilestoneShape.Rectangle:
                    {
                        RectangleF aRectangle = new RectangleF(aCentralPoint, new SizeF(0, 0));
                        aRectangle.Inflate(halfPower, halfPower);
                        path.AddRectangle(aRectangle);
                        break;
                    }
                    case AlfaMilestoneShape.Diamond:
                    {
                        // Points go right, top, left, bottom around the center; with halfPower 6
                        // and oneFifthPower 4.8 at (100,100) they are (104.8,100), (100,94),
                        // (95.2,100), (100,106).
                        var points = new PointF[4];
                        PointF plottingPoint = new PointF(aCentralPoint.X + oneFifthPower,
                                                          aCentralPoint.Y);
                        points[0] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X;
                        plottingPoint.Y = aCentralPoint.Y - halfPower;
                        points[1] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X - oneFifthPower;
                        plottingPoint.Y = aCentralPoint.Y;
                        points[2] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X;
                        plottingPoint.Y = aCentralPoint.Y + halfPower;
                        points[3] = plottingPoint;

                        path.AddLines(points);
                        path.CloseFigure();
                        break;
                    }
                    case AlfaMilestoneShape.Triangle:
                    {
                        // Apex points up: the base corners are at Y + halfPower and the apex at Y
                        // − halfPower.
                        var points = new PointF[3];
                        PointF plottingPoint = new PointF(aCentralPoint.X + oneFifthPower,
                                                          aCentralPoint.Y + halfPower);
                        points[0] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X;
                        plottingPoint.Y = aCentralPoint.Y - halfPower;
                        points[1] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X - oneFifthPower;
                        plottingPoint.Y = aCentralPoint.Y + halfPower;
                        points[2] = plottingPoint;

                        path.AddLines(points);
                        path.CloseFigure();
                        break;
                    }
                    case AlfaMilestoneShape.FlippedTriangle:
                    {
                        // Apex points down at Y + halfPower, and the base runs along Y −
                        // halfPower.
                        var points = new PointF[3];
                        PointF plottingPoint = new PointF(aCentralPoint.X,
                                                          aCentralPoint.Y + halfPower);
                        points[0] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X + oneFifthPower;
                        plottingPoint.Y = aCentralPoint.Y - halfPower;
                        points[1] = plottingPoint;
                        plottingPoint.X = aCentralPoint.X - oneFifthPower;
                        plottingPoint.Y = aCentralPoint.Y - halfPower;
                        points[2] = plottingPoint;

                        path.AddLines(points);
                        path.CloseFigure();
                        break;
                    }
                }

                // The fill brush is disposed right after use because a new brush is created for
                // every item's color.
                aGraphics.FillPath(aBrushToDraw, path);
                aBrushToDraw.Dispose();

                // A border is drawn only when the item has a BorderColor; otherwise the marker is
                // fill-only.
                if (aPortfolioItem.BorderColor != Color.Empty)
                {
                    Pen borderPen = new Pen(aPortfolioItem.BorderColor);
                    aGraphics.DrawPath(borderPen, path);
                    borderPen.Dispose();
                }
                path.Dispose();

                // Labels need both the portfolio switch and non-blank text; whitespace-only text
                // is skipped.
                if(portfolio.ShowItemLabel && !String.IsNullOrWhiteSpace(aPortfolioItem.Text))
                {
                    // Reset for every label because the left-label branch below leaves the shared
                    // format at Far.
                    stringFormat.Alignment = StringAlignment.Near;
                    // Default label sits 2 px right of the marker and is shifted up by half the
                    // font size and one more pixel so it lines up with the center. Example: center
                    // (100,50), halfPower 6, size 10 gives location (108,44).
                    PointF labelLocation = new PointF(aCentralPoint.X + halfPower + 2.0f, aCentralPoint.Y - itemFont.Size / 2.0f - 1.0f);
                    // Width is the whole portfolio width, so the label is not wrapped within the
                    // diagram.
                    RectangleF labelRect = new RectangleF(labelLocation, new SizeF(portfolio.Width, itemFont.Height));
                    if (portfolio.LeftItemLeftLabel && aCentralPoint.X < center.X)
                    {
                        // Reuses halfPower as a signed offset: for halfPower 6 it becomes −10. The
                        // marker geometry is already built, so changing it here does not affect
                        // the shape.
                        halfPower = -(halfPower + 2.0f + 2.0f);
                        // With X 100 and halfPower now −10, anOwnerRightX is 92, which is 2 px
                        // left of the marker's left edge at 94.
                        float anOwnerRightX = aCentralPoint.X + halfPower + 2.0f;
                        labelRect.X = anOwnerRightX - labelRect.Width;
                        // Far alignment inside a rectangle ending at anOwnerRightX makes the text
                        // end there and grow leftward.
                        stringFormat.Alignment = StringAlignment.Far;
                    }
                    aGraphics.DrawString(aPortfolioItem.Text, itemFont, itemFontBrush, labelRect, stringFormat);
                }
            }
            itemFont.Dispose();
            itemFontBrush.Dispose();
        }

        /// <summary>
        /// Draws a horizontal axis from the center to the plot radius, then stacks each shell's
        /// caption lines on it at the shell's inner radius, over a background in the shell color.
        /// </summary>
        private void DrawShellAxis(AlfaGraphics aGraphics)
        {
            Color axisColor = portfolio.GridColor;
            AlfaDPoint center = portfolio.Center;
            AlfaDPoint right = new AlfaDPoint(center.X + portfolio.PlotRadius, center.Y);

            Pen axisPen = new Pen(axisColor);
            GraphicsPath path = new GraphicsPath();
            path.AddLine(center, right);
            aGraphics.DrawPath(axisPen, path);
            axisPen.Dispose();
            path.Dispose();

            // Without shells only the axis line is drawn; the Max calls below would throw on an
            // empty sequence.
            if (portfolio.Shells.Count == 0)
                return;

            int maxCaptionRectsNumber = portfolio.Shells.Max(sh => sh.Info.Rects.Count);
            // All shells use the tallest caption block, so every caption starts at the same height
            // and their lines line up across shells.
            double capRectHeight = portfolio.Shells.Max(sh => sh.Info.CapRect.Height);
            // Caption backgrounds extend 2 px left and right beyond the text so the axis line does
            // not touch the glyphs.
            int horPadding = 2;

            Font font = new Font(portfolio.GuiScheme.AppFont.Name, (float)portfolio.AxisAttr.Size, FontStyle.Regular, GraphicsUnit.Pixel);
            Brush fontBrush = new SolidBrush(portfolio.AxisAttr.Color);

            stringFormat.Alignment = StringAlignment.Near;

            foreach (CircularPortfolioGraphics.Shell aShell in portfolio.Shells)
            {
                // Zero-width shells and shells without a caption get no axis label.
                if (aShell.Width == 0 || String.IsNullOrEmpty(aShell.Caption))
                    continue;

                RectangleF aRect = aShell.Info.CapRect;

                // The caption background uses the shell's own color, or DefaultShellColor, so it
                // blends into the ring behind it.
                Color aColorToDraw = portfolio.DefaultShellColor;
                if (aShell.Color != Color.Empty)
                    aColorToDraw = aShell.Color;

                Brush backgroundBrush = new SolidBrush(aColorToDraw);

                // Vertically centers the caption block on the axis: with Center.Y 200 and
                // capRectHeight 30 the first line starts at 185.
                double axisYBegin = center.Y;
                axisYBegin -= capRectHeight / 2.0;

                foreach (StringRectangleObject so in aShell.Info.Rects)
                {
                    RectangleF aRectToRender = so.Rectangle;
                    // Caption rectangles hold X relative to the shell start, so adding Center.X
                    // plus StartPosition puts the text at the shell's inner edge on the axis.
                    aRectToRender.X += Convert.ToSingle(center.X + aShell.StartPosition);
                    aRectToRender.Y = Convert.ToSingle(axisYBegin);

                    RectangleF aRectToFill = new RectangleF(aRectToRender.Location, aRectToRender.Size);
                    aRectToFill.Inflate(horPadding, 0);
                    aGraphics.FillRectangle(backgroundBrush, aRectToFill);
                    aGraphics.DrawString(so.String, font, fontBrush, aRectToRender, stringFormat);
                    // Each further line of the caption goes directly below the previous one.
                    axisYBegin += aRectToRender.Height;
                }
                backgroundBrush.Dispose();
            }
            font.Dispose();
            fontBrush.Dispose();
        }

        /// <summary>
        /// Draws the outer circle and sector boundary lines as one path, then draws every sector's
        /// caption lines at their precomputed rectangles.
        /// </summary>
        private void DrawSectors(AlfaGraphics aGraphics)
        {
            Pen gridPen = new Pen(portfolio.GridColor);
            AlfaDPoint center = portfolio.Center;

            float circleRadius = (float)portfolio.PlotRadius;
            RectangleF plotArea = new RectangleF(center, new SizeF(0, 0));
            // Inflating a zero-size rectangle at the center by the radius gives the bounding box
            // of the plot circle.
            plotArea.Inflate(circleRadius, circleRadius);
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(plotArea);

            double sectorLineEndRadius = circleRadius + portfolio.PlotSectorLineExtension;

            foreach (CircularPortfolioGraphics.Sector aSector in portfolio.Sectors)
            {
                // The circle is already in the path, so it is still drawn when the sector grid is
                // off or every sector has zero angle.
                if (aSector.AngleSize == 0 || (portfolio.DrawSectorGrid != true))
                    continue;
                
                AlfaDPoint wedgeVertex = new AlfaDPoint(center);
                // One line per sector at its end angle is enough, since each sector's end is the
                // next sector's start.
                AlfaDPoint lineEnd = wedgeVertex.GetLinePoint(aSector.EndAngle, sectorLineEndRadius);
                path.AddLine(wedgeVertex, lineEnd);
            }
            // One DrawPath call strokes the circle and all boundary lines with the grid pen.
            aGraphics.DrawPath(gridPen, path);
            gridPen.Dispose();
            path.Dispose();

            Font font = new Font(portfolio.GuiScheme.AppFont.Name, (float)portfolio.CaptionAttr.Size, FontStyle.Regular, GraphicsUnit.Pixel);
            Brush fontBrush = new SolidBrush(portfolio.CaptionAttr.Color);

            stringFormat.Alignment = StringAlignment.Near;

            // Captions are drawn for every sector, including zero-angle ones, using the rectangles
            // in SelectedInfo as they are, with no offset added.
            foreach (CircularPortfolioGraphics.Sector aSector in portfolio.Sectors)
            {
                foreach (StringRectangleObject s in aSector.SelectedInfo.Rects)
                {
                    RectangleF aRectToRender = s.Rectangle;
                    aGraphics.DrawString(s.String, font, fontBrush, aRectToRender, stringFormat);
                }
            }
            font.Dispose();
            fontBrush.Dispose();
        }

        /// <summary>
        /// Draws each nonzero-width shell as a filled disk or ring in list order, so a later shell
        /// paints over an earlier one where they overlap.
        /// </summary>
        private void DrawShells(AlfaGraphics aGraphics)
        {
            AlfaDPoint center = portfolio.Center;

            foreach (CircularPortfolioGraphics.Shell aShell in portfolio.Shells)
            {
                if (aShell.Width == 0)
                    continue;

                Color aColorToFill = portfolio.DefaultShellColor;
                if (aShell.Color != Color.Empty)
                    aColorToFill = aShell.Color;

                SolidBrush fillBrush = new SolidBrush(aColorToFill);
                Pen outlinePen = new Pen(portfolio.GridColor, 1);
                GraphicsPath ringPath = new GraphicsPath();

                // The name "matrix" holds a radius here: the shell's outer radius, StartPosition
                // plus Width.
                float matrix = (float)(aShell.StartPosition + aShell.Width);
                RectangleF anEllipseRect = new RectangleF(center, new SizeF(0, 0));
                anEllipseRect.Inflate(matrix, matrix);
                ringPath.AddEllipse(anEllipseRect);
                // A shell starting at 0 is a full disk; otherwise the inner circle is added to the
                // same path.
                if (aShell.StartPosition > 0)
                {
                    matrix = (float)aShell.StartPosition;
                    anEllipseRect = new RectangleF(center, new SizeF(0, 0));
                    anEllipseRect.Inflate(matrix, matrix);
                    ringPath.AddEllipse(anEllipseRect);
                }

                // GraphicsPath uses the Alternate fill mode by default, so with two circles only
                // the band between them is filled, e.g. StartPosition 50 and Width 30 fill radii
                // 50 to 80.
                aGraphics.FillPath(fillBrush, ringPath);
                // With DrawShellGrid both the outer and inner circles are outlined in the grid
                // color.
                if (portfolio.DrawShellGrid)
                    aGraphics.DrawPath(outlinePen, ringPath);

                outlinePen.Dispose();
                fillBrush.Dispose();
                ringPath.Dispose();
            }
        }

        /// <summary>
        /// Paints the plot background and border; Draw has moved the origin by PlotMargins, so
        /// inflating by the margin makes the rectangle start at the image origin.
        /// </summary>
        private void DrawPlotArea(AlfaGraphics aGraphics)
        {
            Pen plotPen = new Pen(portfolio.PlotAreaBorderColor, 1);
            SolidBrush plotBrush = new SolidBrush(portfolio.PlotAreaBackColor);
            int margin = portfolio.PlotMargins;
            Rectangle plotArea = new Rectangle(new Point(0, 0), portfolio.PlotArea);
            // Example: PlotArea 400x300 with margin 10 gives (−10,−10,420,320), which is (0,0) to
            // (420,320) in image pixels.
            plotArea.Inflate(margin, margin);
            aGraphics.FillRectangle(plotBrush, plotArea);
            aGraphics.DrawRectangle(plotPen, plotArea);

            plotPen.Dispose();
            plotBrush.Dispose();
        }

        #endregion

        #region OLD code for generate SVG 
        /// <summary>
        /// Builds the svg element, fills it through RenderSvgPanel and returns its rendered markup
        /// as a string.
        /// </summary>
        private string GetSvgContent()
        {
            var svg = new HtmlGenericControl("svg");

            RenderSvgPanel(svg);

            StringWriter swriter = new StringWriter();
            TextWriter writer = swriter;
            // Rendering goes through a StringWriter, so the result is held in memory rather than
            // written to a stream.
            svg.RenderHtml(writer);
            writer.Flush();
            string str = swriter.ToString();
            writer.Close();
            return str;
        }

        /// <summary>
        /// render title panel to SVG container
        /// </summary>
        /// <param name="aSvg">HtmlGenericControl</param>
        public void RenderSvgPanel(HtmlGenericControl aSvg)
        {
            // The string representation of xml data is correct only for the invariant culture.
            var savedCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            // The try/finally restores the caller's culture even if building any part of the SVG
            // throws.
            try
            {
                // LCID 127 selects the invariant culture, so numbers converted with ToString below
                // use '.' as the decimal separator in coordinates.
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    new System.Globalization.CultureInfo(127); // see https://learn.microsoft.com/en-us/dotnet/api/system.globalization.cultureinfo.lcid?view=net-6.0#:~:text=LOCALE_INVARIANT
                var plotArea = portfolio.GetExtendedPlotArea();
                aSvg.Style["position"] = "absolute";
                aSvg.Style["overflow"] = "hidden";
                aSvg.Style["left"] = "0px";
                aSvg.Style["top"] = "0px";
                // Width, height and viewBox use the same numbers, so one SVG user unit is one CSS
                // pixel; with preserveAspectRatio none the content stretches if the element is
                // resized.
                aSvg.Style["width"] = plotArea.Width + "px";
                aSvg.Style["height"] = plotArea.Height + "px";
                aSvg.Style["margin"] = portfolio.PlotMargins + "px";

                aSvg.Attributes["viewBox"] = "0 0 " + plotArea.Width + " " + plotArea.Height;
                aSvg.Attributes["zoomAndPan"] = "disable";
                aSvg.Attributes["preserveAspectRatio"] = "none";
                aSvg.Attributes["xmlns"] = "http://www.w3.org/2000/svg";
                aSvg.Attributes["xmlns:xlink"] = "http://www.w3.org/1999/xlink";
                // Initialised before AddItems registers item shapes with it, and before AddItems
                // asks it for trend-line markup.
                trendLinesSvg.Init();

                // The defs with the gClip clip path come first so later url(#gClip) references
                // point to an existing element.
                AddDefs(aSvg);

                var group = aSvg.CreateControl("g");
                // Mirrors the raster TranslateTransform: content in this group uses plot-area
                // coordinates.
                group.Attributes["transform"] = $"translate({portfolio.PlotMargins},{portfolio.PlotMargins})";
                if (portfolio.PresentationObject.ModelSource.IsRightToLeftCulture)
                {
                    group.Attributes["writing-mode"] = "rl";
                }

                // Same layering as the raster Draw method: later children paint over earlier ones.
                AddPlotArea(group);
                AddShells(group);
                AddSectors(group);
                AddShellAxis(group);
                AddItems(group);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
            }
        }

        /// <summary>
        /// Defines the "gClip" clip region as the plot area from (0,0), without margins. It is
        /// applied inside the translated group, so clipped content stays inside the plot area.
        /// </summary>
        private void AddClipPath(HtmlGenericControl aParent)
        {
            var path = aParent.CreateControl("clipPath");
            path.ID = "gClip";
            var rect = path.CreateControl("rect");
            rect.Attributes["x"] = "0";
            rect.Attributes["y"] = "0";
            var plotarea = portfolio.PlotArea;
            rect.Attributes["width"] = plotarea.Width.ToString();
            rect.Attributes["height"] = plotarea.Height.ToString();
        }

        private void AddDefs(HtmlGenericControl aParent)
        {
            var defs = aParent.CreateControl("defs");
            AddClipPath(defs);
        }

        /// <summary>
        /// Marks an SVG group as interactive by adding a class and reference attributes. Each value
        /// is skipped only when it equals String.Empty, so a null argument is not skipped by these
        /// checks.
        /// </summary>
        private void AddInteractiveAttributes(HtmlGenericControl aGroup, string aLinkRef, string aView, string aRefContext)
        {
            if (aLinkRef != String.Empty)
            {
                aGroup.AddClass("torlafen-iactive");
                aGroup.Attributes["alfaref"] = aLinkRef;
            }
            if (aView != String.Empty)
                aGroup.Attributes["alfaview"] = aView;

            if (aRefContext != String.Empty)
            {
                // The context is split on ':'; for "a:b" the first part goes to refcntx and the
                // second to cntxcont, and any further parts are ignored.
                var splitedCntx = new AlfaStrArray(aRefContext, ':');
                if (splitedCntx.Count > 0)
                    aGroup.Attributes["refcntx"] = splitedCntx[0];
                if (splitedCntx.Count > 1)
                    aGroup.Attributes["cntxcont"] = splitedCntx[1];
            }
        }

        /// <summary>
        /// Emits one group per visible item with fill, stroke, tooltip and marker markup, then a
        /// separate text label, and finally the trend lines for all items.
        /// </summary>
        private void AddItems(HtmlGenericControl aParent)
        {
            AlfaDPoint center = portfolio.Center;
            float fontsize = (float)portfolio.ItemAttr.Size;
            // Despite its name, fontsz holds the label color as an HTML color string.
            string fontsz = AlfaColorTranslator.ToHtml(portfolio.ItemAttr.Color);

            AlfaPortfolioItemArray sortedData = new AlfaPortfolioItemArray(portfolio.PortfolioData);
            sortedData.SortByPower();

            foreach (AlfaPortfolioItem aPortfolioItem in sortedData)
            {
                if (!aPortfolioItem.Visible)
                    continue;

                var linkRef = aPortfolioItem.View;
                var group = aParent.CreateControl("g");
                // Each item group is clipped to the plot area, so markers near the edge are cut
                // off in the SVG.
                group.Attributes["clip-path"] = "url(#gClip)";
                if (portfolio.PresentationObject.CanNavigateToElement(aPortfolioItem.Reference, aPortfolioItem.View))
                {
                    // Called before LinkRef is read in the next line, so the link reference exists
                    // when the attributes are written.
                    portfolio.CreateLinkItem(aPortfolioItem);
                    AddInteractiveAttributes(group, aPortfolioItem.LinkRef.ToString(), linkRef, aPortfolioItem.RefContext);
                }

                string aColorToDraw = "red";
                if (aPortfolioItem.Color != Color.Empty)
                    aColorToDraw = AlfaColorTranslator.ToHtml(aPortfolioItem.Color);

                AlfaDPoint aCentralPoint = new AlfaDPoint(center.X + aPortfolioItem.XRenderValue,
                                                          center.Y + aPortfolioItem.YRenderValue);

                // Fill and stroke are set on the group so the marker element created inside it
                // inherits them.
                group.Attributes["fill"] = aColorToDraw;

                if (aPortfolioItem.BorderColor != Color.Empty)
                {
                    string aColorBorderToDraw = AlfaColorTranslator.ToHtml(aPortfolioItem.BorderColor);
                    group.Attributes["stroke"] = aColorBorderToDraw;
                    group.Attributes["stroke-width"] = "1";
                }

                CreateTitleControl(group, aPortfolioItem.ToolTip);

                // Half the power, rounded like halfPower in DrawItems, so SVG and raster markers
                // have the same size.
                double markerSize = Math.Round(aPortfolioItem.PowerRenderValue / 2, 8, MidpointRounding.AwayFromZero);

                PortfolioItemShape theShape = itemShapeFactory.CreateShape(aPortfolioItem, aCentralPoint, markerSize);
                HtmlGenericControl theShapeControl = theShape.GenerateSvgMarkup(group);
                // Each item's shape is registered with the trend-line helper, which uses it once
                // the loop ends.
                trendLinesSvg.AddPortfolioItem(aPortfolioItem, theShape);

                if (aPortfolioItem.ShapeSource == AlfaPortfolioItem.ItemShapeSource.Icon && aPortfolioItem.ItemIcon != null)
                {
                    // The event args start with the href the shape already has, so with no handler
                    // attached the assignment below writes back the same value.
                    SvgImageElementCreatedEventArgs e = new SvgImageElementCreatedEventArgs() { IconInfo = aPortfolioItem.ItemIcon, ImageSrc = theShapeControl.Attributes["xlink:href"] };
                    SvgImageElementCreated?.Invoke(this, e);
                    theShapeControl.Attributes["xlink:href"] = e.ImageSrc;
                }

				// The label is added to aParent, not the item group, so it is not clipped by gClip
				// and carries none of the item's interactive attributes.
				if (portfolio.ShowItemLabel)
				{
					// In right-to-left cultures the anchors swap, so text still extends away from
					// the marker.
					string aLabelAlignment = portfolio.PresentationObject.ModelSource.IsRightToLeftCulture ? "end" : "start";
					if (portfolio.LeftItemLeftLabel && aCentralPoint.X < center.X)
					{
						aLabelAlignment = portfolio.PresentationObject.ModelSource.IsRightToLeftCulture ? "start" : "end";
						// Same offset as DrawItems: with markerSize 6 and X 100 the label anchor
						// is 100 − 10 + 2 = 92, 2 px left of the marker edge at 94.
						markerSize = -(markerSize + 2.0 + 2.0);
					}

					var  aLabelCtrl = aParent.CreateControl("text");
					aLabelCtrl.Attributes["font-size"] = fontsize + "px";
					aLabelCtrl.Attributes["font-family"] = portfolio.GuiScheme.AppFont.Name;
					var span = aLabelCtrl.CreateControl("tspan");
					span.Attributes["x"] = (aCentralPoint.X + markerSize + 2.0).ToString();
					// The y value is the text baseline, half the font size below the center minus
					// one pixel; the raster code instead positions the top of the label box.
					span.Attributes["y"] = (aCentralPoint.Y + fontsize / 2 - 1).ToString();
					span.Attributes["fill"] = fontsz;
					span.Attributes["text-anchor"] = aLabelAlignment;
					span.InnerText = aPortfolioItem.Text;
				}
            }
            // Runs after every item is registered, and the markup goes into aParent after all item
            // groups, so trend lines are drawn on top of the markers.
            trendLinesSvg.GenerateLinkRefs(portfolio);
            trendLinesSvg.GenerateTrendLinesMarkup(aParent);
        }

        private void AddPlotArea(HtmlGenericControl aParent)
        {
            // The rectangle sits in its own group; like DrawPlotArea, inflating by the margin
            // makes it start at the SVG origin.
            var plotArea = aParent.CreateControl("g").CreateControl("rect");
            int margin = portfolio.PlotMargins;
            Rectangle aRect = new Rectangle(new Point(0, 0), portfolio.PlotArea);
            aRect.Inflate(margin, margin);
            plotArea.Attributes["stroke"] = AlfaColorTranslator.ToHtml(portfolio.PlotAreaBorderColor);
            plotArea.Attributes["fill"] = AlfaColorTranslator.ToHtml(portfolio.PlotAreaBackColor);
            // The half-pixel shift and 1-pixel smaller size put the 1-px stroke on pixel centers
            // inside the area. Example: margin 10, PlotArea 400x300 gives x −9.5, width 419.
            plotArea.Attributes["x"] = (aRect.X + 0.5).ToString();
            plotArea.Attributes["y"] = (aRect.Y + 0.5).ToString();
            plotArea.Attributes["width"] = (aRect.Width - 1).ToString();
            plotArea.Attributes["height"] = (aRect.Height - 1).ToString();
        }

        /// <summary>
        /// Emits one group per nonzero-width shell with fill, optional grid stroke, tooltip and
        /// optional interactivity, drawn as a disk or as a ring path.
        /// </summary>
        private void AddShells(HtmlGenericControl aParent)
        {
            AlfaDPoint center = portfolio.Center;
            foreach (CircularPortfolioGraphics.Shell aShell in portfolio.Shells)
            {
                if (aShell.Width == 0)
                    continue;

                var group = aParent.CreateControl("g");
                if (portfolio.PresentationObject.CanNavigateToElement(aShell.Reference, aShell.View))
                    AddInteractiveAttributes(group, aShell.Reference.ToString(), aShell.View, string.Empty);

                Color aColorToFill = portfolio.DefaultShellColor;
                if (aShell.Color != Color.Empty)
                    aColorToFill = aShell.Color;

                group.Attributes["fill"] = AlfaColorTranslator.ToHtml(aColorToFill);

                CreateTitleControl(group, aShell.Tooltip);
                Color gridcolor = portfolio.GridColor;
                if (portfolio.DrawShellGrid)
                    group.Attributes["stroke"] = AlfaColorTranslator.ToHtml(gridcolor);

                // A shell starting at the center is a plain circle of radius Width, with no hole
                // to cut out.
                if (aShell.StartPosition == 0)
                {
                    var ellipse = group.CreateControl("ellipse");
                    ellipse.Attributes["cx"] = center.X.ToString();
                    ellipse.Attributes["cy"] = center.Y.ToString();
                    ellipse.Attributes["rx"] = aShell.Width.ToString();
                    ellipse.Attributes["ry"] = aShell.Width.ToString();
                }
                else
                {
                    string pathstr = "";
                    double radius = aShell.StartPosition + aShell.Width;
                    // The outer circle uses sweep flag 1 and the inner circle sweep flag 0. The
                    // two run in opposite directions, so under SVG's default nonzero fill rule the
                    // inner disk stays unfilled.
                    string anArcFlag = "0 1";
                    pathstr += AddCircleToPath(center, radius, anArcFlag);
                    radius = aShell.StartPosition;
                    anArcFlag = "0 0";
                    pathstr += AddCircleToPath(center, radius, anArcFlag);
                    group.CreateControl("path").Attributes["d"] = pathstr;
                }
            }
        }

        /// <summary>
        /// Mirrors DrawShellAxis in SVG: an axis line, then per shell a background group of
        /// rectangles and a text element with one tspan per caption line.
        /// </summary>
        private void AddShellAxis(HtmlGenericControl aParent)
        {
            Color axisColor = portfolio.GridColor;
            AlfaDPoint center = portfolio.Center;
            AlfaDPoint right = new AlfaDPoint(center.X + portfolio.PlotRadius, center.Y);

            var line = aParent.CreateControl("line");
            line.Attributes["x1"] = center.X.ToString();
            // The half-pixel offset centers the 1-px horizontal line on a pixel row so it renders
            // sharp.
            line.Attributes["y1"] = (center.Y + 0.5).ToString();
            line.Attributes["x2"] = right.X.ToString();
            line.Attributes["y2"] = (right.Y + 0.5).ToString();
            line.Attributes["stroke"] = AlfaColorTranslator.ToHtml(axisColor);

            if (portfolio.Shells.Count == 0)
                return;

            int maxCaptionRectsNumber = portfolio.Shells.Max(sh => sh.Info.Rects.Count);
            double capRectHeight = portfolio.Shells.Max(sh => sh.Info.CapRect.Height);
            float fontsize = (float)portfolio.AxisAttr.Size;
            string fontsz = AlfaColorTranslator.ToHtml(portfolio.AxisAttr.Color);
            int horPadding = 2;
            foreach (CircularPortfolioGraphics.Shell aShell in portfolio.Shells)
            {
                if (aShell.Width == 0 || String.IsNullOrEmpty(aShell.Caption))
                    continue;

                RectangleF aRect = aShell.Info.CapRect;

                Color aColorToDraw = portfolio.DefaultShellColor;
                if (aShell.Color != Color.Empty)
                    aColorToDraw = aShell.Color;

                // Backgrounds and text are separate sibling elements, the rectangles first, so the
                // caption text paints over its background.
                var backGroup = aParent.CreateControl("g");
                var textGroup = aParent.CreateControl("text");
                textGroup.Attributes["font-size"] = fontsize + "px";
                textGroup.Attributes["font-family"] = portfolio.GuiScheme.AppFont.Name;
                double axisYBegin = center.Y;
                axisYBegin -= capRectHeight / 2.0;

                foreach (StringRectangleObject so in aShell.Info.Rects)
                {
                    RectangleF aRectToRender = so.Rectangle;
                    aRectToRender.X += Convert.ToSingle(center.X + aShell.StartPosition);
                    aRectToRender.Y = Convert.ToSingle(axisYBegin);

                    var rect = backGroup.CreateControl("rect");
                    rect.Attributes["fill"] = AlfaColorTranslator.ToHtml(aColorToDraw);
                    // Padding is applied on both sides: x moves left by 2 and width grows by 4,
                    // matching the Inflate(2, 0) in the raster path.
                    rect.Attributes["x"] = (aRectToRender.X - horPadding).ToString();
                    rect.Attributes["y"] = (aRectToRender.Y).ToString();
                    rect.Attributes["width"] = (aRectToRender.Width + horPadding * 2).ToString();
                    rect.Attributes["height"] = (aRectToRender.Height).ToString();

                    var span = textGroup.CreateControl("tspan");
                    span.Attributes["x"] = aRectToRender.X.ToString();
                    // tspan y is a baseline, so the font size is added to the rectangle's top to
                    // place the text inside its box.
                    span.Attributes["y"] = (aRectToRender.Y + fontsize).ToString();
                    span.Attributes["fill"] = fontsz;
                    span.InnerText = so.String;
                    if (portfolio.PresentationObject.ModelSource.IsRightToLeftCulture)
                    {
                        span.Attributes["text-anchor"] = "end";
                    }

                    // The next caption line starts directly below this one, as in the raster
                    // version.
                    axisYBegin += aRectToRender.Height;
                }
            }
        }

        /// <summary>
        /// Returns SVG path commands for a full circle made of two half-circle arcs, since a single
        /// arc whose start and end coincide draws nothing. Example: center (100,100), radius 50
        /// starts at (150,100), arcs to (50,100) and back.
        /// </summary>
        private string AddCircleToPath(AlfaDPoint aCenter, double aRadius, string anArcFlags)
        {
            string path = "";
            AlfaDPoint startPoint = new AlfaDPoint(aCenter);
            AlfaDPoint endPoint = new AlfaDPoint(aCenter);

            startPoint.X = aCenter.X + aRadius;
            endPoint.X = aCenter.X - aRadius;
            // Rounding to 8 decimals keeps the start and end points identical in both arcs and
            // short in the markup.
            startPoint.Round8(); endPoint.Round8();

            aRadius = Math.Round(aRadius, 8, MidpointRounding.AwayFromZero);

            // Move to start point
            path += " M " + startPoint.ToXmlString();
            // Arc to end point
            path += " A  " + XmlConvert.ToString(aRadius) + "," + XmlConvert.ToString(aRadius) + " 0 " + anArcFlags + " " + endPoint.ToXmlString();
            // Arc to start point
            path += " A  " + XmlConvert.ToString(aRadius) + "," + XmlConvert.ToString(aRadius) + " 0 " + anArcFlags + " " + startPoint.ToXmlString();

            // Z closes the subpath, so several circles appended into one d attribute stay separate
            // subpaths for the fill rule.
            path += " Z ";
            return path;
        }

        /// <summary>
        /// Emits the outer circle, optional boundary lines, a transparent wedge per sector for
        /// tooltips and links, and the sector captions.
        /// </summary>
        private void AddSectors(HtmlGenericControl aParent)
        {
            HtmlGenericControl group = aParent;
            var backEllipse = group.CreateControl("ellipse");
            Color aColorBackEllipseToFill = Color.Transparent;
            Color aGridColor = portfolio.GridColor;
            backEllipse.Attributes["fill"] = AlfaColorTranslator.ToHtml(aColorBackEllipseToFill);
            backEllipse.Attributes["stroke"] = AlfaColorTranslator.ToHtml(aGridColor);
            backEllipse.Attributes["stroke-width"] = "0.25";
            // The thin transparent circle ignores the pointer, so it does not block events meant
            // for the wedges and items under it.
            backEllipse.Attributes["pointer-events"] = "none";

            AlfaDPoint center = portfolio.Center;
            double circleRadius = portfolio.PlotRadius;
            backEllipse.Attributes["cx"] = center.X.ToString();
            backEllipse.Attributes["cy"] = center.Y.ToString();
            backEllipse.Attributes["rx"] = circleRadius.ToString();
            backEllipse.Attributes["ry"] = circleRadius.ToString();
            var fontsize = (float)portfolio.CaptionAttr.Size;
            var fontsz = AlfaColorTranslator.ToHtml(portfolio.CaptionAttr.Color);
            double sectorLineEndRadius = circleRadius + portfolio.PlotSectorLineExtension;

            foreach (CircularPortfolioGraphics.Sector aSector in portfolio.Sectors)
            {
                // Zero-angle sectors get neither a boundary line nor a wedge, but their captions
                // are still emitted in the loop below.
                if (aSector.AngleSize == 0 )
                    continue;
                if (portfolio.DrawSectorGrid)
                {
                    var line = aParent.CreateControl("line");
                    AlfaDPoint wedgeVertex = new AlfaDPoint(center);
                    AlfaDPoint lineEnd = wedgeVertex.GetLinePoint(aSector.EndAngle, sectorLineEndRadius);
                    // For a vertical or horizontal line the half-pixel shift centers the 1-px
                    // stroke on a pixel column or row; diagonal lines are left as they are.
                    if (wedgeVertex.X == lineEnd.X)
                    {
                        wedgeVertex.X += 0.5;
                        lineEnd.X += 0.5;
                    }

                    if (wedgeVertex.Y == lineEnd.Y)
                    {
                        wedgeVertex.Y += 0.5;
                        lineEnd.Y += 0.5;
                    }

                    line.Attributes["x1"] = wedgeVertex.X.ToString();
                    line.Attributes["y1"] = wedgeVertex.Y.ToString();
                    line.Attributes["x2"] = lineEnd.X.ToString();
                    line.Attributes["y2"] = lineEnd.Y.ToString();
                    line.Attributes["stroke"] = AlfaColorTranslator.ToHtml(aGridColor);
                }

                var pathGroup = aParent.CreateControl("g");
                CreateTitleControl(pathGroup, aSector.Tooltip);

                // Navigable sectors become interactive; others without a tooltip let pointer
                // events pass through so they do not capture clicks meant for elements beneath.
                if (portfolio.PresentationObject.CanNavigateToElement(aSector.Reference, aSector.View))
                    AddInteractiveAttributes(pathGroup, aSector.Reference.ToString(), aSector.View, string.Empty);
                else
                {
                    if (string.IsNullOrWhiteSpace(aSector.Tooltip))
                        pathGroup.Attributes["pointer-events"] = "none";
                }

                string aPathToRender = "";
                // Arc flags: large-arc 0 and sweep 0, used for every wedge regardless of its
                // angle.
                string arcFlags = "0,0";

                AlfaDPoint arcStart = center.GetLinePoint(aSector.StartAngle, circleRadius);
                AlfaDPoint arcEnd = center.GetLinePoint(aSector.EndAngle, circleRadius);
                // The wedge goes from the center out to the start angle on the circle, along the
                // arc to the end angle, and closes back to the center.
                aPathToRender = "M " + center.ToXmlString();
                aPathToRender += " L " + arcStart.ToXmlString();
                aPathToRender += " A  " + XmlConvert.ToString(circleRadius) + "," + XmlConvert.ToString(circleRadius) + " 0 " + arcFlags + " " + arcEnd.ToXmlString();
                aPathToRender += " Z";

                var path = pathGroup.CreateControl("path");
                path.Attributes["d"] = aPathToRender;
                // The transparent fill and stroke are paint values rather than "none", so the
                // wedge stays invisible but can still receive pointer events for its tooltip or
                // link.
                path.Attributes["fill"] = "transparent";
                path.Attributes["stroke"] = "transparent";
            }

            foreach (CircularPortfolioGraphics.Sector aSector in portfolio.Sectors)
            {
                var textGroup = aParent.CreateControl("text");
                // Sector captions are clipped to the plot area, so text placed in the margins does
                // not show.
                textGroup.Attributes["clip-path"] = "url(#gClip)";
                textGroup.Attributes["font-size"] = fontsize + "px";
                textGroup.Attributes["font-family"] = portfolio.GuiScheme.AppFont.Name;
                foreach (StringRectangleObject so in aSector.SelectedInfo.Rects)
                {
                    RectangleF aRectToRender = so.Rectangle;
                    var span = textGroup.CreateControl("tspan");
                    span.Attributes["x"] = aRectToRender.X.ToString();
                    // Caption rectangles hold the top edge, so the font size is added to get a
                    // baseline, as in AddShellAxis.
                    span.Attributes["y"] = (aRectToRender.Y + fontsize).ToString();
                    span.Attributes["fill"] = fontsz;
                    span.Attributes["text-anchor"] = portfolio.PresentationObject.ModelSource.IsRightToLeftCulture ? "end" : "start";
                    span.InnerText = so.String;
                }
            }
        }

        /// <summary>
        /// Adds an SVG title child, which browsers show as a hover tooltip; blank tooltips add
        /// nothing, and characters not allowed in XML are stripped first.
        /// </summary>
        private void CreateTitleControl(HtmlGenericControl aCtrl, string aTooltip)
        {
            if (!string.IsNullOrWhiteSpace(aTooltip))
                aCtrl.CreateControl("title").InnerText = aTooltip.CleanInvalidXmlChars();
        }
        #endregion

        /// <summary>
        /// Carries the icon being placed and the image source, which a handler can overwrite.
        /// </summary>
        public class SvgImageElementCreatedEventArgs : EventArgs
        {
            /// <summary>
            /// Read back after the event is raised and written into the image element's xlink:href.
            /// </summary>
            public string ImageSrc { get; set; }
            public DSIconInfo IconInfo { get; set; }
        }
    }
}
