/*
 * Provides the shared behaviour of polygon-outlined diagram nodes: arrow side and depth, hit
 * testing, connection and intersection points, drawing and the double border. Subclasses supply
 * the outline by overriding CreatePolygonPoints to fill shapePoints for a given rectangle. The
 * base version does nothing, so shapePoints stays null and the null checks make the hit tests
 * return false. Hit tests and drawing rebuild shapePoints for the rectangle they need, such as the
 * box, a pen-inflated box or a shadow box, before using it. IsBorderPoint, GetConnectionPoint,
 * GetIntersectionPoint and GetMaxDoubleBorder read the cached points without rebuilding them, so
 * they answer for the last rectangle built.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Xml;

using Newtonsoft.Json;
using HtmlAgilityPack;
using Aspose.Html;
using Aspose.Svg;

namespace QuanoLix
{
    public class AlfaDiagramPolygonalShape : AlfaDiagramNodeShape
    {
        /// <summary>
        /// Arrow side, Left by default, exposed through Edge.
        /// </summary>
        protected AlfaEdgeDirection
            edge = AlfaEdgeDirection.Left;
        /// <summary>
        /// Arrow depth in box units, 0 until set through ArrowLength.
        /// </summary>
        protected double
            arrowLen = 0;
        /// <summary>
        /// Outline cache. It stays null until an override of CreatePolygonPoints fills it, it is
        /// replaced for whichever rectangle is passed on each rebuild, and the copy constructor
        /// does not copy it.
        /// </summary>
        protected AlfaDPoint[]
            shapePoints = null;

        public AlfaDiagramPolygonalShape ()
        {
        }

        public AlfaDiagramPolygonalShape ( AlfaDiagramDrawState aState ) : base( aState )
        {
        }

        /// <summary>
        /// Copies the arrow side and depth after the base copy; the copy's shapePoints stays null
        /// until its next CreatePolygonPoints call.
        /// </summary>
        public AlfaDiagramPolygonalShape ( AlfaDiagramPolygonalShape aShape ) : base ( aShape )
        {
            edge = aShape.edge;
            arrowLen = aShape.arrowLen;
        }

        public AlfaEdgeDirection Edge
        {
            get { return edge; }
            set { edge = value; }
        }

        public double ArrowLength
        {
            get { return arrowLen; }
            set { arrowLen = value; }
        }
        /// <summary>
        /// Returns the cached array reference, so it reflects the last rectangle the points were
        /// built for.
        /// </summary>
        public AlfaDPoint[] ShapePoints
        {
            get { return shapePoints; }
        }
        /// <summary>
        /// The stored double border size, clipped to what fits inside the outline: a size of 12
        /// with a maximum of 7.5 gives 7.5.
        /// </summary>
        public double RealDoubleBorder
        {
            get { return Math.Min ((double)doubleBorderSize, GetMaxDoubleBorder () );}
        }
        /// <summary>
        /// The marker sits on the box's vertical centre, the clipped border width in from the left
        /// edge.
        /// </summary>
        public virtual AlfaDPoint DoubleBorderMarkerPoint
        {
            get
            {
                return new AlfaDPoint (box.Left + RealDoubleBorder, box.CenterY);
            }
        }
        /// <summary>
        /// Virtual default that reports the rectangle object's short name; subclasses can override
        /// it.
        /// </summary>
        public virtual string GetPolygonalType ()
        {
            return AlfaDiagramRectObj.ShortName;
        }
        protected override void Reset ( )
        {
            base.Reset ();
        }
        protected override void ReadXmlAttributes ( XmlReader reader )
        {
            base.ReadXmlAttributes ( reader );
        }
        protected override void WriteXmlAttributes ( AlfaXmlWriter writer )
        {
            base.WriteXmlAttributes ( writer );
        }
        protected override void ReadXmlElement ( XmlReader reader )
        {
            base.ReadXmlElement ( reader );
        }
        protected override void WriteXmlElements ( AlfaXmlWriter writer )
        {
            base.WriteXmlElements ( writer );
        }
        /// <summary>
        /// The copy constructor carries edge and arrowLen, and CloneObjects then runs on the new
        /// shape.
        /// </summary>
        public override object Clone ()
        {
            AlfaDiagramPolygonalShape shape = new AlfaDiagramPolygonalShape (this);
            shape.CloneObjects ();
            return shape;
        }
        /// <summary>
        /// Rebuilds the outline for rect and returns the cached array, which the next rebuild for
        /// any rectangle overwrites.
        /// </summary>
        public AlfaDPoint[] GetPolygonPoints ( AlfaDRect rect )
        {
            CreatePolygonPoints (rect);
            return shapePoints;
        }
        /// <summary>
        /// Hook for subclasses; the base does nothing, so shapePoints keeps whatever it held
        /// before.
        /// </summary>
        protected virtual void CreatePolygonPoints ( AlfaDRect rect )
        {
        }
        /// <summary>
        /// Returns null in this class; overrides may supply an outer outline for the rectangle.
        /// </summary>
        public virtual AlfaDPoint[] CreateExternalPolygonPoints ( AlfaDRect rect )
        {
            return null;
        }
        protected virtual void FillPolygonPoints ( AlfaDPoint[] points, AlfaDRect rect )
        {
        }
        protected override void CloneObjects ()
        {
            base.CloneObjects ();
        }
        /// <summary>
        /// The int written after the base data must be read back in the same order by
        /// GetFromBuffer.
        /// </summary>
        public override void PutIntoBuffer ( AlfaBuffer buffer )
        {
            base.PutIntoBuffer ( buffer );

            int version = 500;

            buffer.Put ( version );
        }
        public override void GetFromBuffer ( AlfaBuffer buffer )
        {
            base.GetFromBuffer ( buffer );

            // Consumes the int written by PutIntoBuffer so the buffer position matches what was
            // written.
            int version = buffer.GetInt ();

        }
        public override bool Contains ( AlfaDPoint point, bool bUsePen )
        {
            // A null cache means no outline has been built yet, so nothing is inside.
            if (shapePoints == null)
            {
                return false;
            }

            AlfaDRect rc = box;

            // When the pen is counted, the outline is built for the inflated box so that points on
            // a thick stroke hit the shape; shapePoints stays built for that rectangle afterwards.
            if (bUsePen)
            {
                rc = GetInflatedBox ();
            }

            CreatePolygonPoints ( rc );
            // Only a point found Out fails, so points on the border count as contained.
            if (AlfaDiagramObjectShape.GetPointPosition(shapePoints, point) == AlfaPointPosition.Out)
            {
                return false;
            }
            return true;

        }
        public override bool Contains ( AlfaDRect rect, bool bUsePen )
        {
            if (shapePoints == null)
            {
                return false;
            }

            AlfaDRect rc = box;

            if (bUsePen)
            {
                rc = GetInflatedBox ();
            }

            CreatePolygonPoints ( rc );
            // The rectangle counts as contained when none of its four corners lies outside the
            // outline.
            if (AlfaDiagramObjectShape.GetPointPosition(shapePoints, rect.TopLeft) != AlfaPointPosition.Out &&
                    AlfaDiagramObjectShape.GetPointPosition(shapePoints, rect.TopRight) != AlfaPointPosition.Out &&
                    AlfaDiagramObjectShape.GetPointPosition(shapePoints, rect.BottomRight) != AlfaPointPosition.Out &&
                    AlfaDiagramObjectShape.GetPointPosition(shapePoints, rect.BottomLeft) != AlfaPointPosition.Out)
            {
                return true;
            }
            return false;

        }
        public override bool IsBorderPoint ( AlfaDPoint point, bool bUsePen )
        {
            if (shapePoints == null)
            {
                return false;
            }

            AlfaDiagramLineSegmentShape lineSegment = new AlfaDiagramLineSegmentShape (state);
            lineSegment.PenAttr = penAttr;

            // Each edge is tested as a segment drawn with the shape's pen, and the last edge
            // closes the polygon from the final point back to point 0. The first segment that
            // contains the point ends the search.
            for (int pointIndex = 0; pointIndex < shapePoints.Length; pointIndex++)
            {
                lineSegment.Start = shapePoints[pointIndex];
                if (pointIndex != shapePoints.Length - 1)
                {
                    lineSegment.End = shapePoints[pointIndex + 1];
                }
                else
                {
                    lineSegment.End = shapePoints[0];
                }
                if ( lineSegment.Contains ( point, bUsePen ) )
                {
                    return true;
                }
            }
            return false;
        }
        public override bool Touches ( AlfaDRect rect, bool bUsePen )
        {
            if (shapePoints == null)
            {
                return false;
            }

            // Whole-shape tests run first. If neither holds, each of the four rectangle sides is
            // tested for a crossing with the outline, and the crossing point itself is discarded.
            if (Contains (rect, bUsePen))
            {
                return true;
            }

            if (Inside (rect, bUsePen))
            {
                return true;
            }

            AlfaDPoint pointBorder = AlfaDPoint.Empty;

            AlfaDiagramLineSegmentShape lineSegment = new AlfaDiagramLineSegmentShape (state);
            lineSegment.Start = rect.TopLeft;
            lineSegment.End = rect.TopRight;

            if (GetConnectionPoint (lineSegment, bUsePen, ref pointBorder))
            {
                return true;
            }

            lineSegment.Start = rect.TopRight;
            lineSegment.End = rect.BottomRight;

            if (GetConnectionPoint (lineSegment, bUsePen, ref pointBorder))
            {
                return true;
            }

            lineSegment.Start = rect.BottomRight;
            lineSegment.End = rect.BottomLeft;

            if (GetConnectionPoint (lineSegment, bUsePen, ref pointBorder))
            {
                return true;
            }

            lineSegment.Start = rect.BottomLeft;
            lineSegment.End = rect.TopLeft;

            if (GetConnectionPoint (lineSegment, bUsePen, ref pointBorder))
            {
                return true;
            }

            return false;
        }
        public override bool Inside ( AlfaDRect rect, bool bUsePen )
        {
            return base.Inside ( rect, bUsePen );
        }
        public override bool GetConnectionPoint (AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            if (shapePoints == null)
            {
                return false;
            }

            AlfaDiagramLineSegmentShape lineSegment = new AlfaDiagramLineSegmentShape (state);
            lineSegment.PenAttr = penAttr;

            // The first edge, in point order, that yields a connection point for line wins, and
            // that segment's test sets point.
            for (int pointIndex = 0; pointIndex < shapePoints.Length; pointIndex++)
            {
                lineSegment.Start = shapePoints[pointIndex];
                if (pointIndex != shapePoints.Length - 1)
                {
                    lineSegment.End = shapePoints[pointIndex + 1];
                }
                else
                {
                    lineSegment.End = shapePoints[0];
                }
                if (lineSegment.GetConnectionPoint (line, bUsePen, ref point))
                {
                    return true;
                }
            }
            return false;
        }
        public override bool GetIntersectionPoint (AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            if (shapePoints == null)
            {
                return false;
            }

            AlfaDPoint intersection = AlfaDPoint.Empty;
            AlfaDPoint pointIntersection = AlfaDPoint.Empty;

            double lenMin = double.MaxValue;
            double lenIntersection = 0;

            AlfaDiagramLineSegmentShape lineSegment = new AlfaDiagramLineSegmentShape (state);
            lineSegment.PenAttr = penAttr;

            // Unlike GetConnectionPoint, every edge is checked and the crossing nearest to
            // line.Start is kept. A line from x 0 that crosses edges at x 10 and x 40 returns the
            // point at x 10.
            for (int pointIndex = 0; pointIndex < shapePoints.Length; pointIndex++)
            {
                lineSegment.Start = shapePoints[pointIndex];
                if (pointIndex != shapePoints.Length - 1)
                {
                    lineSegment.End = shapePoints[pointIndex + 1];
                }
                else
                {
                    lineSegment.End = shapePoints[0];
                }
                if (lineSegment.GetIntersectionPoint (line, bUsePen, ref intersection))
                {
                    lenIntersection = SegmentLength (line.Start, intersection);
                    if (lenIntersection < lenMin)
                    {
                        pointIntersection = intersection;
                        lenMin = lenIntersection;
                    }
                }
            }
            // lenMin stays at MaxValue only when no edge crossed the line, and in that case point
            // is left unchanged.
            if (lenMin < double.MaxValue)
            {
                point = pointIntersection;
                return true;
            }
            return false;
        }
        public override void RenderHtml5Svg ()
        {
            // Nothing is emitted without a draw state, an HTML5 SVG graphics object, or a box that
            // maps to a positive device size.
            if (state == null)
            {
                return;
            }
            Html5SvgGraphics html5Graphics = state.GetHtml5SvgGraphics ();
            if (html5Graphics == null)
            {
                return;
            }

            AlfaDRect deviceRect = state.ToDevDoubleRect(box);
            if (deviceRect.Width <= 0 || deviceRect.Height <= 0)
            {
                return;
            }
            AlfaDRect rcCommon = new AlfaDRect (box);

            GraphicsPath path = new GraphicsPath ();

            Brush aBrush = null;
            Pen aPen = null;

            // устанавливаем параметры пера и кисти
            if (shadow)
            {
                // The shadow outline is drawn first in the shadow rectangle. The path is then
                // reset, and the body rectangle shrinks by the shadow size so the body leaves room
                // for the shadow.
                AlfaDRect rcShadow = html5Graphics.GetShadowRectangle(rcCommon);
                CreatePolygonPoints (rcShadow);
                AddPathPolygon (path, shapePoints);
                html5Graphics.DrawShadowPath (path);
                path.Reset ();

                rcCommon.Width -= state.ShadowSize;
                rcCommon.Height -= state.ShadowSize;
            }
            aPen = CreatePen ();
            aBrush = CreateBrush (rcCommon);

            // The pen decides whether outline points get a half-pixel offset, and the same flag is
            // used for the inner outline so both line up.
            bool bHalfPixelOffset = html5Graphics.CheckHalfPixelOffset ( aPen );

            CreatePolygonPoints ( rcCommon );
            AddPathPolygon ( path, shapePoints, bHalfPixelOffset );
            state.Graphics.FillPath (aBrush, path);

            //
            // вычисляем многоугольник с двойной границей и рисуем его
            //
            if (BoxDoubleBorder && doubleBorderSize > 0)
            {
                // The inner outline is added to the same path after the fill, so the single
                // DrawPath call strokes both outlines.
                double realBorder = RealDoubleBorder;
                if (realBorder > 0)
                {
                    // A negative delta offsets every edge by the clipped border width; when
                    // InflatePolygonPoints returns null, the inner outline is skipped.
                    AlfaDPoint[] points = InflatePolygonPoints (-realBorder);

                    if (points != null)
                    {
                        AddPathPolygon ( path, points, bHalfPixelOffset);
                    }
                }
            }

            state.Graphics.DrawPath (aPen, path);

            // вычисляем прямоугольник для текста и рисуем текст
            AlfaDRect rcText = AlfaDRect.Empty;
            if (GetTextRectangle(rcCommon, ref rcText))
            {
                DrawText(TextAttr, rcText, text);
            }

            aPen.Dispose ();
            aBrush.Dispose ();
            path.Dispose ();
        }
        public override void Draw ()
        {
            if (state == null)
            {
                return;
            }

            // Drawing relies on an outline already built by an earlier call; without one, nothing
            // is drawn.
            if (shapePoints == null)
            {
                return;
            }

            AlfaDRect rcCommon = new AlfaDRect (box);

            int shadowSize = state.ShadowSize;

            GraphicsPath path = new GraphicsPath ();

            Brush aBrush = null;
            Pen aPen = null;

            if (shadow)
            {
                // For the shadow, the rectangle's Left and Top are raised by the shadow size and
                // the polygon is built there. Afterwards they are restored, and Width and Height
                // shrink by the same amount so the body leaves room for the shadow.
                rcCommon.Left += shadowSize;
                rcCommon.Top += shadowSize;

                CreatePolygonPoints (rcCommon);
                AddPathPolygon (path, shapePoints);

                aBrush = CreateShadowBrush (path);
                aPen = CreateShadowPen ();

                state.Graphics.DrawPath (aPen, aBrush, path  );

                path.Reset ();

                aPen.Dispose();
                aBrush.Dispose (); 

                rcCommon.Left -= shadowSize;
                rcCommon.Top -= shadowSize;
                rcCommon.Width -= shadowSize;
                rcCommon.Height -= shadowSize;
            }

            // The body is filled using the rectangle left after the shadow adjustment.
            aPen = CreatePen ();
            aBrush = CreateBrush (rcCommon);

            CreatePolygonPoints ( rcCommon );
            AddPathPolygon ( path, shapePoints );
            state.Graphics.FillPath ( aBrush, path );

            // Same double border step as in the SVG path: the inner outline joins the path before
            // stroking.
            if (BoxDoubleBorder && doubleBorderSize > 0)
            {
                double realBorder = RealDoubleBorder;
                if (realBorder > 0)
                {
                    AlfaDPoint [] points = InflatePolygonPoints (-realBorder);

                    if (points != null)
                    {
                        AddPathPolygon (path, points);
                    }
                }
            }

            state.Graphics.DrawPath (aPen, path);

            // вычисляем прямоугольник для текста и рисуем текст
            AlfaDRect rcText = AlfaDRect.Empty;
            // Text is placed within the body rectangle left after the shadow adjustment.
            if (GetTextRectangle(rcCommon, ref rcText))
            {
                DrawText(TextAttr, rcText, text);
            }

            aPen.Dispose();
            aBrush.Dispose();
            path.Dispose();
        }
        public override void DrawFrame ()
        {
            // Strokes the outline and the optional inner outline with no fill, shadow or text; the
            // shadow only shrinks the frame rectangle.
            GraphicsPath path = new GraphicsPath ();
            Pen aPen = null;

            int shadowSize = state.ShadowSize;

            AlfaDRect rcCommon = new AlfaDRect (box);

            if (shadow)
            {
                rcCommon.Width -= shadowSize;
                rcCommon.Height -= shadowSize;
            }

            aPen = CreatePen ();
            Brush aBrush = CreateBrush ();

            CreatePolygonPoints (rcCommon);
            AddPathPolygon (path, shapePoints);
            // CloseFigure ends the outer figure, so the inner outline starts a separate one.
            path.CloseFigure ();

            if (BoxDoubleBorder && doubleBorderSize > 0)
            {
                double realBorder = RealDoubleBorder;

                if (realBorder > 0)
                {
                    AlfaDPoint[] points = InflatePolygonPoints (-realBorder);

                    if (points != null)
                    {
                        AddPathPolygon (path, points);
                    }
                }
            }

            state.Graphics.DrawPath (aPen, path);
            aPen.Dispose ();
            aBrush.Dispose ();
            path.Dispose ();
        }
        public override bool GetTextRectangle(AlfaDRect rect, ref AlfaDRect result)
        {
            return base.GetTextRectangle(rect, ref result);
        }
        public override bool SetPointIntoObject ( ref AlfaDPoint point )
        {
            // The box is shrunk by half a unit per side and normalised only for the test, then
            // restored; shapePoints is left built for the shrunk box.
            AlfaDRect rectSave = box;

            box.Inflate (-0.5, -0.5);
            box.Normalize ();
            bool bInside = Contains (point, false);
            box = rectSave;

            // A point outside is replaced by the box centre rounded to whole units, and true
            // reports that the point was moved. A point already inside is left alone and false is
            // returned.
            if (!bInside)
            {
                AlfaDPoint centerPoint = box.Center;
                centerPoint.Round ();
                point = centerPoint;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the cached outline, so the caller must build it for the intended rectangle first.
        /// </summary>
        public virtual AlfaDPoint[] InflatePolygonPoints ( double delta )
        {
            return InflatePolygonPoints ( shapePoints, delta );
        }
        /// <summary>
        /// Each edge is moved parallel by delta, and each new vertex is the common point of the
        /// moved previous edge and the moved current edge. The loop starts with the closing edge
        /// (last point to point 0) as the previous one, so vertex 0 joins that edge with edge 0 to
        /// 1. The two segment objects swap roles on each pass.
        /// </summary>
        public virtual AlfaDPoint[] InflatePolygonPoints ( AlfaDPoint[] fromPoints, double delta )
        {
            if (fromPoints == null)
            {
                return null;
            }

            AlfaDPoint[] points = new AlfaDPoint[fromPoints.Length];

            AlfaDiagramLineSegmentShape curLine = new AlfaDiagramLineSegmentShape (state);
            AlfaDiagramLineSegmentShape prevLine = new AlfaDiagramLineSegmentShape (state);

            prevLine.Start = fromPoints[fromPoints.Length-1];
            prevLine.End = fromPoints[0];

            prevLine.ParallelMove ( delta, false );

            for (int pointIndex = 0; pointIndex < fromPoints.Length; pointIndex++)
            {
                curLine.Start = fromPoints[pointIndex];
                if (pointIndex == fromPoints.Length - 1)
                {
                    curLine.End = fromPoints[0];
                }
                else
                {
                    curLine.End = fromPoints[pointIndex + 1];
                }
                curLine.ParallelMove (delta, false );
                // If any pair of neighbouring moved edges has no common point, the whole result is
                // null.
                if (!prevLine.GetCommonPoint (curLine, ref points[pointIndex]))
                {
                    return null;
                }
                AlfaDiagramLineSegmentShape aLine = prevLine;
                prevLine = curLine;
                curLine = aLine;
            }
            return points;
        }

        /// <summary>
        /// The largest usable double border is one unit less than the shortest distance from the
        /// vertex average to any edge line. For a 100 by 40 rectangle the average is its centre,
        /// the nearest edges are 20 away, and the result is 19. It reads the cached points, so it
        /// answers for the last rectangle built.
        /// </summary>
        public virtual double GetMaxDoubleBorder ()
        {
            if (shapePoints == null)
            {
                return 0;
            }

            if (shapePoints.Length == 0)
            {
                return 0;
            }

            AlfaDPoint center = AlfaDPoint.Empty;
            int pointIndex;

            for (pointIndex = 0; pointIndex < shapePoints.Length; pointIndex++)
            {
                center.X += shapePoints[pointIndex].X;
                center.Y += shapePoints[pointIndex].Y;
            }
            // The centre is the plain average of the vertices, not the area centroid.
            center.X /= shapePoints.Length;
            center.Y /= shapePoints.Length;

            double lenMin = double.MaxValue;
            double dist = 0;
            for (pointIndex = 0; pointIndex < shapePoints.Length; pointIndex++)
            {
                if (pointIndex == shapePoints.Length - 1)
                {
                    dist = DistanceToLine(ref shapePoints[pointIndex], ref shapePoints[0], ref center);
                }
                else
                {
                    dist = DistanceToLine(ref shapePoints[pointIndex], ref shapePoints[pointIndex + 1], ref center);
                }
                if (dist < lenMin)
                {
                    lenMin = dist;
                }
            }
            if (lenMin < double.MaxValue)
            {
                return lenMin - 1;
            }
            return 1;
        }

        /// <summary>
        /// Returns the axis-aligned bounds of inPoints, starting from the first point and widening
        /// for each point; with no points it returns false and leaves rc as it was.
        /// </summary>
        protected bool GetBoundedRectangle ( AlfaDPoint[] inPoints, ref AlfaDRect rc )
        {
            if (inPoints.Length == 0)
            {
                return false;
            }

            rc = new AlfaDRect (inPoints[0], inPoints[0]);
            
            for (int pointIndex = 0; pointIndex < inPoints.Length; pointIndex++ )
            {
                if (inPoints[pointIndex].X < rc.Left)
                {
                    rc.Left = inPoints[pointIndex].X;
                }
                if (inPoints[pointIndex].X > rc.Right)
                {
                    rc.Right = inPoints[pointIndex].X;
                }
                if (inPoints[pointIndex].Y < rc.Top)
                {
                    rc.Top = inPoints[pointIndex].Y;
                }
                if (inPoints[pointIndex].Y > rc.Bottom)
                {
                    rc.Bottom = inPoints[pointIndex].Y;
                }
            }
            return true;
        }

        /// <summary>
        /// Получение возможного значения двойной границы - это длина перпендикуляра,
        /// опущенного из переданной точки на прямую, образованную точками с индексами startIndex и endIndex,
        /// но не больше максимальной двойной границы
        /// </summary>
        public int GetPossibleDoubleBorder(int startIndex, int endIndex, AlfaDPoint point)
        {
            if (shapePoints == null)
            {
                return 0;
            }

            // The indexes must be valid in shapePoints, and the cast truncates, so a distance of
            // 7.8 under a maximum of 19 gives 7.
            return (int)Math.Min(DistanceToLine(ref shapePoints[startIndex], ref shapePoints[endIndex], ref point), GetMaxDoubleBorder());
        }
    }
}
