using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace QuanoLix
{
    /// <summary>
    /// This class represent a ellipse shape witch is a AlfaDiagramNodeShape descendant.
    /// </summary>
    public class AlfaDiagramEllipseShape : AlfaDiagramNodeShape
    {
        /// <summary>
        /// A constructor without arguments.
        /// </summary>
        public AlfaDiagramEllipseShape()
        {

        }

        /// <summary>
        /// A constructor with arguments.
        /// </summary>
        /// <param name="aState">A new value of the state member.</param>
        public AlfaDiagramEllipseShape(AlfaDiagramDrawState aState)
            : base(aState)
        {

        }

        /// <summary>
        /// A copy constructor.
        /// </summary>
        /// <param name="aShape">A shape to copy.</param>
        public AlfaDiagramEllipseShape(AlfaDiagramEllipseShape aShape)
            : base(aShape)
        {

        }

        /// <summary>
        /// Clones this shape.
        /// </summary>
        /// <returns>A copy of this shape.</returns>
        public override object Clone()
        {
            AlfaDiagramEllipseShape shape;

            shape = new AlfaDiagramEllipseShape(this);
            // The copy constructor alone is not enough here. CloneObjects completes the copy.
            shape.CloneObjects();

            return shape;
        }

        /// <summary>
        /// Determines is the point is in the shape.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="bUsePen">True the pen will be used, otherwise it will be not used.</param>
        /// <returns>True if the point is into the shape, otherwise it return false.</returns>
        public override bool Contains(AlfaDPoint point, bool bUsePen)
        {
            // box is copied by value, so the inflated box is used only for this test.
            AlfaDRect rect = box;

            if (bUsePen)
            {
                rect = GetInflatedBox();
            }

            return (GetPointPosition(ref rect, ref point) != AlfaPointPosition.Out);
        }

        /// <summary>
        /// Determines is the rect is in the shape.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="bUsePen">True the pen will be used, otherwise it will be not used.</param>
        /// <returns>True if the rect is into the shape, otherwise it return false.</returns>
        public override bool Contains(AlfaDRect rect, bool bUsePen)
        {
            AlfaDRect elRec = box;
            AlfaDPoint point;
            AlfaPointPosition pos;

            if (bUsePen)
            {
                elRec = GetInflatedBox();
            }

            // All four corners must be Inside or on the Border. This only approximates full
            // containment by the ellipse.
            point = rect.TopLeft;
            pos = GetPointPosition(ref elRec, ref point);
            if (pos == AlfaPointPosition.Out)
            {
                return false;
            }

            point = rect.TopRight;
            pos = GetPointPosition(ref elRec, ref point);
            if (pos == AlfaPointPosition.Out)
            {
                return false;
            }

            point = rect.BottomRight;
            pos = GetPointPosition(ref elRec, ref point);
            if (pos == AlfaPointPosition.Out)
            {
                return false;
            }

            point = rect.BottomLeft;
            pos = GetPointPosition(ref elRec, ref point);
            if (pos == AlfaPointPosition.Out)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines is the point is a border of the shape.
        /// </summary>
        /// <param name="point">A point.</param>
        /// <param name="bUsePen">True if the pen is used, otherwise false.</param>
        /// <returns>True if the point is a border one, otherwise false.</returns>
        public override bool IsBorderPoint(AlfaDPoint point, bool bUsePen)
        {
            AlfaDRect elRec = box;
            AlfaPointPosition pos = AlfaPointPosition.Inside;

            // The point is tested first against the bare box. A point strictly inside the ellipse
            // is never a border point, even when the pen is used.
            pos = GetPointPosition(ref elRec, ref point);
            if (pos == AlfaPointPosition.Inside)
            {
                return false;
            }

            // With the pen, anything from the ellipse edge out to the inflated edge counts as
            // border.
            if (bUsePen)
            {
                elRec = GetInflatedBox();
                pos = GetPointPosition(ref elRec, ref point);
            }

            if (pos == AlfaPointPosition.Out)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the connection point of the shape with the line given.
        /// </summary>
        /// <param name="line">A connection line.</param>
        /// <param name="bUsePen">True if the pen is used, otherwise false.</param>
        /// <param name="point">Returns the connection point.</param>
        /// <returns>True if connection point exists otherwise return false.</returns>
        public override bool GetConnectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            return GetIntersectionPoint(line, bUsePen, ref point);
        }

        /// <summary>
        /// Get the intersection of this shape and the lineSegment.
        /// </summary>
        /// <param name="line">A line witch intersects the shape.</param>
        /// <param name="bUsePen">True the pen is used, otherwise false.</param>
        /// <param name="point">A returned value - the intersection point.</param>
        /// <returns>True if there is intersection point, otherwise false.</returns>
        public override bool GetIntersectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            AlfaDRect elRec = box;
            double cx;
            double cy;
            double A;
            double B;
            double a2;
            double b2;
            double par;
            double len0;
            AlfaDPoint point1;
            AlfaDPoint point2;
            AlfaDPoint normPoint;
            bool bNorm = false;
            double B24AC;
            double a;
            double b;
            double c;
            double C;

            // A zero-width or zero-height box is treated as the line segment from TopLeft to
            // BottomRight. This avoids dividing by zero in the ellipse formulas below.
            if (elRec.Height == 0.0 || elRec.Width == 0.0)
            {
                // In this case the line intersect the special degenerated rectangle case.
                AlfaDiagramLineSegmentShape l = new AlfaDiagramLineSegmentShape(state);
                l.Start = box.TopLeft;
                l.End = box.BottomRight;
                l.PenAttr = penAttr;

                return l.GetIntersectionPoint(line, bUsePen, ref point);
            }

            if (bUsePen)
            {
                elRec = GetInflatedBox();
            }

            cx = elRec.CenterX;
            cy = elRec.CenterY;
            A = elRec.Width / 2.0;
            B = elRec.Height / 2.0;
            normPoint = AlfaDPoint.Empty;
            point1 = AlfaDPoint.Empty;
            point2 = AlfaDPoint.Empty;

            if (line.Start.X == line.End.X)       //Vertical line
            {
                //Check A
                if (A == 0.0)
                {
                    point = new AlfaDPoint(elRec.TopLeft);
                    if (elRec.Left == line.Start.X)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // From x²/A² + y²/B² = 1 solved for y at the line's X. A negative value means the
                // vertical line passes outside the ellipse.
                par = 1.0 - (line.Start.X - cx) * (line.Start.X - cx) / (A * A);
                if (par < 0)
                {
                    point = AlfaDPoint.Empty;
                    return false;
                }

                normPoint.X = line.Start.X;              //Find intersections
                normPoint.Y = cy + B * Math.Sqrt(par);
                point1 = normPoint;
                normPoint.Y = cy - B * Math.Sqrt(par);
                // The intersection nearer to line.Start is preferred. bNorm records which of the
                // two was taken so that the other one can be tried next.
                if (Math.Abs(line.Start.Y - point1.Y) < Math.Abs(line.Start.Y - normPoint.Y))
                {
                    point2 = point1;
                    bNorm = true;
                }
                else
                {
                    point2 = normPoint;
                }
                //Chek if the first intersection  is into the line
                if (line.Contains(point2, bUsePen))
                {
                    point = point2;
                    return true;
                }

                if (bNorm)
                {
                    point2 = normPoint;
                }
                else
                {
                    point2 = point1;
                }
                //Chek if the second intersection  is into the line
                if (line.Contains(point2, bUsePen))
                {
                    point = point2;
                    return true;
                }
                point = AlfaDPoint.Empty;
                return false;
            }

            if (line.Start.Y == line.End.Y) //Horizontal line
            {
                //check B
                if (B == 0.0)
                {
                    point = new AlfaDPoint(elRec.TopLeft);
                    if (elRec.Top == line.Start.Y)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Mirror of the vertical case: the ellipse is solved for x at the line's Y.
                par = 1.0 - (line.Start.Y - cy) * (line.Start.Y - cy) / (B * B);
                if (par < 0)
                {
                    point = AlfaDPoint.Empty;
                    return false;
                }

                normPoint.Y = line.Start.Y;              //Find intersections
                normPoint.X = cx + A * Math.Sqrt(par);
                point1 = normPoint;
                normPoint.X = cx - A * Math.Sqrt(par);
                if (Math.Abs(line.Start.X - point1.X) < Math.Abs(line.Start.X - normPoint.X))
                {
                    point2 = point1;
                    bNorm = true;
                }
                else
                {
                    point2 = normPoint;
                }
                //Chek if the first intersection  is into the line
                if (line.Contains(point2, bUsePen))
                {
                    point = point2;
                    return true;
                }

                if (bNorm)
                {
                    point2 = normPoint;
                }
                else
                {
                    point2 = point1;
                }
                //Chek if the second intersection  is into the line
                if (line.Contains(point2, bUsePen))
                {
                    point = point2;
                    return true;
                }
                point = AlfaDPoint.Empty;
                return false;
            }

            // General case: the line is y = Start.Y + (x - Start.X)·b/a. Substituting it into the
            // ellipse equation gives a quadratic in x with coefficients a2, b2 and c. The vertical
            // and horizontal cases are handled earlier, so a is never zero here.
            a = line.End.X - line.Start.X;        //Normal case
            b = line.End.Y - line.Start.Y;
            C = line.Start.X * b / a - line.Start.Y + cy;

            a2 = b * b * A * A / (a * a) + B * B;
            b2 = -2 * B * B * cx - 2 * b * C * A * A / a;

            c = C * C * A * A - A * A * B * B + cx * cx * B * B;

            // The discriminant of that quadratic. A negative value means the infinite line misses
            // the ellipse entirely.
            B24AC = b2 * b2 - 4 * a2 * c;
            if (B24AC < 0)
            {
                point = AlfaDPoint.Empty;
                return false;
            }

            normPoint.X = ((-b2) + Math.Sqrt(B24AC)) / (2.0 * a2);
            normPoint.Y = (normPoint.X - line.Start.X) * b / a + line.Start.Y;
            point1 = normPoint;
            len0 = SegmentLength(line.Start, point1);

            normPoint.X = ((-b2) - Math.Sqrt(B24AC)) / (2.0 * a2);
            normPoint.Y = (normPoint.X - line.Start.X) * b / a + line.Start.Y;

            // Of the two roots, the one nearer to line.Start is tried first. That way the
            // connection lands on the side of the ellipse facing the start of the segment.
            if (SegmentLength(line.Start, normPoint) < len0)
            {
                point2 = normPoint;
            }
            else
            {
                point2 = point1;
                bNorm = true;
            }
            //Chek if the first intersection  is into the line
            if (line.Contains(point2, bUsePen))
            {
                point = point2;
                return true;
            }

            if (bNorm)
            {
                point2 = normPoint;
            }
            else
            {
                point2 = point1;
            }
            //Chek if the second intersection  is into the line
            if (line.Contains(point2, bUsePen))
            {
                point = point2;
                return true;
            }
            point = AlfaDPoint.Empty;
            return false;
        }

        /// <summary>
        /// Gets the position of the point against the shape.
        /// </summary>
        /// <param name="elRect">A rectangle witch is the shape.</param>
        /// <param name="point">A point to be tested </param>
        /// <returns>The point position.</returns>
        protected AlfaPointPosition GetPointPosition(ref AlfaDRect elRect, ref AlfaDPoint point)
        {
            double cx;
            double cy;
            double l;

            // Degenerate boxes give only Border or Out, never Inside, because they have no
            // interior.
            if (elRect.Height == 0.0 || elRect.Width == 0.0)
            {
                // In this case the point is compare against the special degenerated rectangle case.
                AlfaDiagramLineSegmentShape l1 = new AlfaDiagramLineSegmentShape(state);
                l1.Start = elRect.TopLeft;
                l1.End = elRect.BottomRight;

                if (l1.Contains(point, false))
                {
                    return AlfaPointPosition.Border;
                }
                else
                {
                    return AlfaPointPosition.Out;
                }
            }

            cx = elRect.CenterX;
            cy = elRect.CenterY;

            if (elRect.Height == 0)
            {
                if (elRect.Left == point.X)
                {
                    return AlfaPointPosition.Border;
                }
                else
                {
                    return AlfaPointPosition.Out;
                }
            }

            if (elRect.Width == 0)
            {
                if (elRect.Top == point.Y)
                {
                    return AlfaPointPosition.Border;
                }
                else
                {
                    return AlfaPointPosition.Out;
                }
            }

            // Normalised ellipse equation: l = dx²/A² + dy²/B² with A, B the half-width and
            // half-height. For example, with a 100x50 box centred at (50,25), the point (75,25)
            // gives 25²/2500 = 0.25, so it is Inside; the point (100,25) gives 1, so it is Border.
            l = (point.X - cx) * (point.X - cx) / (elRect.Width * elRect.Width / 4) + (point.Y - cy) * (point.Y - cy) / (elRect.Height * elRect.Height / 4);
            // The border test must come before the l < 1 test. Otherwise points within Epsilon
            // below 1 would be reported as Inside instead of Border.
            if (Math.Abs(l - 1) < Epsilon)
            {
                return AlfaPointPosition.Border;
            }
            if (l < 1)
            {
                return AlfaPointPosition.Inside;
            }

            return AlfaPointPosition.Out;
        }

        /// <summary>
        /// Gets the text enclosed rectangle.
        /// </summary>
        /// <param name="rect">A rectangle.</param>
        /// <param name="result">The function math result</param>
        /// <returns>True if the function succeeds, other  wise return false.</returns>
        public override bool GetTextRectangle(AlfaDRect rect, ref AlfaDRect result)
        {
            double height;
            bool fullSize;
            double cx;
            double cy;
            double A;
            double B;
            double l;

            AlfaDPoint p;

            double x;
            double y;

            if (state != null)
            {
                if (state.UsePenWidthForTexts)
                {
                    double r = PenInflation();
                    rect.Inflate(-r, -r);
                }
            }

            if (rect.Height == 0.0 || rect.Width == 0.0)
            {
                return false;
            }

            if (BoxDoubleBorder)
            {
                // The inset is capped at half the smaller side minus 1 so that the inner rectangle
                // keeps a positive size.
                double doubleBorderHalfSize = Math.Min((double)doubleBorderSize, Math.Min(rect.Width, rect.Height) / 2.0 - 1.0);
                rect.Inflate(-doubleBorderHalfSize, -doubleBorderHalfSize);
            }

            // Converts the font size in points to millimetres (25.4/72 per point), rounds up, and
            // adds 2 of padding. For example, a 12-point font gives 12·25.4/72 + 0.5 + 2 ≈ 6.73.
            height = TextAttr.Size * 25.4 / 72.0 + 0.5;
            height += 2;
            fullSize = false;
            if (rect.Height < height)
            {
                // If the text does not fit the height, the whole height of the rectangle is used.
                // The first attempt below is then skipped.
                height = rect.Height - 1;   //To avoid rounding
                fullSize = true;
            }

            if (height < 1.0)
            {
                return false;
            }

            cx = rect.CenterX;
            cy = rect.CenterY;
            A = rect.Width / 2.0;
            B = rect.Height / 2.0;

            p = AlfaDPoint.Empty;

            if (fullSize == false)
            {
                // First attempt: the rectangle inscribed at x = cx ± A/2. There √l = √0.75, so its
                // height is about 0.87·2B. It is used only when that height is enough for one text
                // line.
                x = cx - A / 2.0;
                if (A == 0)
                {
                    return false;
                }
                l = 1.0 - (x - cx) * (x - cx) / (A * A);
                if (l < 0)
                {
                    return false;
                }
                p.X = x;
                y = cy - B * Math.Sqrt(l);
                p.Y = y;
                result.TopLeft = p;

                x = cx + A / 2.0;
                p.X = x;
                y = cy + B * Math.Sqrt(l);
                p.Y = y;
                result.BottomRight = p;

                if (result.Height < 1)  //To avoid hits on edges round issue
                {
                    return false;
                }
                if (result.Height >= height)
                {
                    return true;
                }
            }

            // Second attempt: a band exactly one text line high around the centre, made as wide as
            // the ellipse allows at the band's top edge.
            y = cy - height / 2.0;
            if (B == 0)
            {
                return false;
            }
            l = 1.0 - (y - cy) * (y - cy) / (B * B);
            if (l < 0)
            {
                return false;
            }
            p.Y = y;
            x = cx - A * Math.Sqrt(l);
            p.X = x;
            result.TopLeft = p;

            y = cy + height / 2.0;
            p.Y = y;
            x = cx + A * Math.Sqrt(l);
            p.X = x;
            result.BottomRight = p;

            return true;
        }

        //Draw methods

        /// <summary>
        /// Draw this shape
        /// </summary>
        public override void Draw()
        {
            //Check for the state
            if (state == null)
            {
                return;
            }

            GraphicsPath path = new GraphicsPath();
            Brush shBrush = null;
            Pen shPen = null;
            Rectangle r = Rectangle.Empty;

            AlfaDRect elRect = new AlfaDRect(box);

            int shadowSz = state.ShadowSize;

            //Ready the shadow primitives
            if (shadow)
            {
                // The shadow is the ellipse box shifted by ShadowSize down and to the right. The
                // shape itself is later shrunk by the same amount so that the box covers both.
                elRect.Left += shadowSz;
                elRect.Top += shadowSz;
                r = state.ToDevRect(elRect);

                path.AddEllipse(r);

                shBrush = CreateShadowBrush(path);
                shPen = CreateShadowPen();
                //Draw the shadow
                state.Graphics.DrawPath(shPen, shBrush, path);

                // The path is reused for the shape itself, so the shadow ellipse must be cleared
                // first.
                path.Reset();

                shPen.Dispose();
                shBrush.Dispose();

                //Set the back coordinates
                elRect.Left -= shadowSz;
                elRect.Top -= shadowSz;
                // The body is shrunk by ShadowSize. The shifted shadow then stays inside the
                // original box.
                elRect.Width -= shadowSz;
                elRect.Height -= shadowSz;
            }

            //Ready the primitives
            Pen pen = CreatePen();
            Brush brush = CreateBrush(elRect);

            r = state.ToDevRect(elRect);
            path.AddEllipse(r);

            // The fill covers only the outer ellipse. The inner double-border ellipse is added
            // afterwards and is only stroked.
            state.Graphics.FillPath(brush, path);

            AlfaDRect doubleRect = AlfaDRect.Empty;
            if (BoxDoubleBorder)
            {
                if (doubleBorderSize > 0)
                {
                    double doubleBorderHalfSize = Math.Min((double)doubleBorderSize, Math.Min(elRect.Width, elRect.Height) / 2.0 - 1.0);
                    doubleRect = elRect.InflatedBy(-doubleBorderHalfSize, -doubleBorderHalfSize);
                    r = state.ToDevRect(doubleRect);
                    path.AddEllipse(r);
                }
            }

            state.Graphics.DrawPath(pen, path);

            AlfaDRect textRect = AlfaDRect.Empty;
            // The caption is fitted to the body without the shadow, so the text stays centred on
            // the visible ellipse.
            if (GetTextRectangle(elRect, ref textRect))
            {
                DrawText(TextAttr, textRect, text);
            }

            pen.Dispose();
            brush.Dispose();
            path.Dispose();
        }

        /// <summary>
        /// Renders Ellipse Svg.
        /// </summary>
        public override void RenderHtml5Svg()
        {
            //Check for the Graphics object
            if (state == null)
            {
                return;
            }

            Html5SvgGraphics svgGraphics = state.GetHtml5SvgGraphics();
            if (svgGraphics == null)
            {
                return;
            }

            AlfaDRect dbbox = state.ToDevDoubleRect(box);
            // Nothing is emitted when the box has no positive size in device units.
            if (dbbox.Width <= 0.0 || dbbox.Height <= 0.0)
            {
                return;
            }

            AlfaDRect elRect = new AlfaDRect(box);
            Rectangle r = Rectangle.Empty;
            Brush shBrush = null;
            Pen shPen = null;

            //Ready the shadow primitives
            if (shadow)
            {
                AlfaDRect shadowRect = svgGraphics.GetShadowRectangle(elRect);
                r = state.ToDevRect(shadowRect);
                svgGraphics.DrawShadowEllipse(r);

                // Matches Draw: with a shadow, the body is ShadowSize smaller in both width and
                // height.
                elRect.Width -= state.ShadowSize;
                elRect.Height -= state.ShadowSize;
            }

            //Ready the primitives
            shPen = CreatePen();
            shBrush = CreateBrush(elRect);

            r = state.ToDevRect(elRect);
            svgGraphics.DrawEllipse(shPen, shBrush, r);

            AlfaDRect doubleV = AlfaDRect.Empty;
            if (BoxDoubleBorder)
            {
                if (doubleBorderSize > 0)
                {
                    double doubleBorderHalfSize = Math.Min((double)doubleBorderSize, Math.Min(elRect.Width, elRect.Height) / 2.0 - 1.0);
                    doubleV = elRect.InflatedBy(-doubleBorderHalfSize, -doubleBorderHalfSize);
                    r = state.ToDevRect(doubleV);
                    svgGraphics.DrawEllipse(shPen, r);
                }
            }

            AlfaDRect textRect = AlfaDRect.Empty;
            if (GetTextRectangle(elRect, ref textRect))
            {
                DrawText(TextAttr, textRect, text);
            }

            shPen.Dispose();
            shBrush.Dispose();
        }

        /// <summary>
        /// Draw frame of this shape.
        /// </summary>
        public override void DrawFrame()
        {
            GraphicsPath path = new GraphicsPath();
            Pen pen = null;

            int shadowSz = state.ShadowSize;

            AlfaDRect elRect = new AlfaDRect(box);

            // The frame follows the body size used by Draw, excluding the shadow.
            if (shadow)
            {
                elRect.Width -= shadowSz;
                elRect.Height -= shadowSz;
            }

            pen = CreatePen();
            Brush brush = CreateBrush();

            Rectangle r = state.ToDevRect(elRect);

            path.AddEllipse(r);

            if (BoxDoubleBorder)
            {
                if (doubleBorderSize > 0)
                {
                    double doubleBorderHalfSize = Math.Min((double)doubleBorderSize, Math.Min(elRect.Width, elRect.Height) / 2.0 - 1.0);
                    elRect.Inflate(-doubleBorderHalfSize, -doubleBorderHalfSize);
                    r = state.ToDevRect(elRect);
                    path.AddEllipse(r);
                }
            }

            state.Graphics.DrawPath(pen, path);

            pen.Dispose();
            brush.Dispose();
            path.Dispose();
        }

        /// <summary>
        /// Set the point if the point is into the shape.
        /// </summary>
        /// <param name="point">The point</param>
        /// <returns>True if the point is changed, otherwise false.</returns>
        public override bool SetPointIntoObject(ref AlfaDPoint point)
        {
            AlfaDRect elrec = box;
            // The box is shrunk by half a unit and normalised only for the Contains test below. It
            // is restored on the next lines.
            box.Inflate(-0.5, -0.5);
            box.Normalize();

            bool bContains = Contains(point, false);
            box = elrec;

            if (bContains == false)
            {
                // A point that is outside is replaced by the rounded centre of the box, and true
                // reports that it was changed.
                AlfaDPoint p = box.Center;
                p.Round();
                point = p;
                return true;
            }

            return false;

        }
    }
}
