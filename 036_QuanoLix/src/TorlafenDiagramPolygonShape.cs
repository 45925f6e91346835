/*
 * Draws and hit-tests a closed polygon built on the line shape's point list, with the outline
 * closed from the last vertex back to the first. With fewer than three points the hit tests fall
 * back to the base line-shape behaviour, and otherwise they test against the polygon area or its
 * edges. Drawing, covering rectangles and intersection search all walk the same vertex list,
 * treating each vertex as the start of one edge.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using QuanoLix;

namespace QuanoLix
{
    //*****************************
	public  class AlfaDiagramPolygonShape : AlfaDiagramLineShape
    {
		public AlfaDiagramPolygonShape()
        {
		}

        public AlfaDiagramPolygonShape(AlfaDiagramDrawState aState) :
            base(aState)
        {
		}

        public AlfaDiagramPolygonShape(AlfaDiagramPolygonShape aShape) : base(aShape)
        {
		}

        //----------------------------

        /// <summary>
        /// Создать копию фигуры.
        /// </summary>
        public override Object Clone()
        {
            // The copy constructor builds the new shape first, and CloneObjects is then called on
            // that copy before it is returned.
            AlfaDiagramPolygonShape aShape = new AlfaDiagramPolygonShape(this);
            aShape.CloneObjects();
            return aShape;
        }

        //----------------------------------
        public override bool Contains(AlfaDPoint point, bool bUsePen)
        {
            // Two or fewer points enclose no area, so the shape is tested as a polyline by the
            // base class; otherwise any position other than Out counts as contained.
            if (points.Count < 3)  // PolyLine
                return base.Contains(point, bUsePen);

            // Если принадлежит инутренней часте полигона, то
            if (AlfaDiagramObjectShape.GetPointPosition(points, point) != AlfaPointPosition.Out)
                return true;

            return false;
        }

        public override bool Contains(AlfaDRect rect, bool bUsePen)
        {
            if (points.Count < 3)  // PolyLine
                return base.Contains(rect, bUsePen);

            // Only the four corners are tested, and the rectangle counts as contained only when
            // none of them lies outside the polygon.
            if (AlfaDiagramObjectShape.GetPointPosition(points, rect.TopLeft) == AlfaPointPosition.Out)
                return false;
            
            if (AlfaDiagramObjectShape.GetPointPosition(points, rect.TopRight) == AlfaPointPosition.Out)
                return false;
            
            if (AlfaDiagramObjectShape.GetPointPosition(points, rect.BottomLeft) == AlfaPointPosition.Out)
                return false;

            if (AlfaDiagramObjectShape.GetPointPosition(points, rect.BottomRight) == AlfaPointPosition.Out)
                return false;
    
            return true;
        }

        //-------------------------
        public override bool IsBorderPoint(AlfaDPoint point, bool bUsePen)
        {
            if (points.Count < 3)  // PolyLine
                return base.IsBorderPoint(point, bUsePen);
            
            // GetSegmentIndex returns -1 when no edge is hit, so any other index means the point
            // lies on the border.
            return GetSegmentIndex(point, bUsePen) != -1;
        }

        //------------------
        public override bool Touches(AlfaDRect rect, bool bUsePen)
        {
            if (points.Count < 3)  // PolyLine
                return base.Touches(rect, bUsePen);

            // Uses the occupied bounding rectangle rather than the outline, so a rectangle
            // touching that box outside the polygon's corners still counts as touching.
            return OccupiedRectangle().Touches(rect);
        }

        //-------------------------
        /// <summary>
        /// Нарисовать фигуру.
        /// </summary>
        public override void Draw()
        {
            Pen     pen = null;
            Brush   brush = null;
            AlfaDRect  rect = AlfaDRect.Empty;
            Point[] pt = null;

            // Fewer than two points draws nothing, while two points are still drawn as a polygon.
            if(points.Count < 2)
                return;

            pen = CreatePen();
        
            // Non-solid brushes are built over the occupied rectangle so the fill spans the
            // shape's whole extent.
            if(backBrushType == DiagramShapeBackBrushType.Solid)
                brush = CreateBrush();
            else
            {
                rect = OccupiedRectangle();
                brush = CreateBrush( rect );
            }

            // Each vertex is converted from diagram coordinates to device coordinates by the draw
            // state.
            pt = new Point[points.Count];
            for (int i = 0; i < points.Count; i++)
                pt[i] = state.ToDevPoint((AlfaDPoint)points[i]);

            state.Graphics.DrawPolygon(pen, brush, pt);

            // The pen and brush are created on each call and disposed once the polygon has been
            // drawn.
            pen.Dispose();
            brush.Dispose();
        }

        //--------------------------
        /// <summary>
        /// Нарисовать контур фигуры.
        /// </summary>
        public override void DrawFrame()
        {
            Pen pen = null;

            pen = CreatePen();
            // Unlike Draw there is no point-count check, so an empty point list yields an empty
            // array that is passed straight on.
            Point[] pt = new Point[points.Count];

            for (int i = 0; i < points.Count; i++)
                pt[i] = state.ToDevPoint((AlfaDPoint)points[i]);

            state.Graphics.DrawPolygon(pen, pt);

            pen.Dispose();
        }

        //----------------------- 
        /// <summary>
        /// Обновить массив прямоугольников, покрывающих
        /// область фигуры.
        /// </summary>
        public override void UpdateRectangles(AlfaDRectArray rects)
        {
            double pen = PenInflation();
            AlfaDRect r = AlfaDRect.Empty;

            // One rectangle is added per edge, the last edge joining the final vertex to the
            // first; a triangle therefore adds three rectangles.
            for (int i = 0; i < points.Count; i++)
            {
                if(i != points.Count-1)
                    r = new AlfaDRect((AlfaDPoint) points[i], (AlfaDPoint) points[i+1]);
                else
                    r = new AlfaDRect((AlfaDPoint) points[i], (AlfaDPoint) points[0]);               
                    
                // Normalize runs before Inflate because an edge's endpoints can come in any order.
                r.Normalize();

                // Each rectangle grows by the pen inflation on every side so the drawn outline
                // width is covered.
                r.Inflate(pen, pen);
                rects.Add(r);
            }
        }

        //----------------------------------------
        /// <summary>
        /// Вычислить ближайшую точку пересечения.
        /// </summary>
        /// <param name="bUsePen">Учитывать ли перо при вычислении пересечения?</param>
        public override bool GetIntersectionPoint(
            AlfaDiagramLineSegmentShape line,
            bool bUsePen,
            ref AlfaDPoint point)
        {
            AlfaDPoint findPoint = AlfaDPoint.Empty;
            AlfaDPoint foundPoint = AlfaDPoint.Empty;

            double minDist = double.MaxValue;
            double dist = 0.0;

            int n = points.Count;  // Количество отрезков == количеству вершин

            // A single temporary segment carrying this shape's pen attributes is reused for every
            // edge.
            AlfaDiagramLineSegmentShape segment = new AlfaDiagramLineSegmentShape(state);
            segment.PenAttr = penAttr;

            for (int i = 0; i < n; i++)
            {
                segment.Start = (AlfaDPoint) points[i];

                if(i != n-1)
                    segment.End = (AlfaDPoint) points[i+1];
                else
                    segment.End = (AlfaDPoint) points[0];

                if(segment.GetIntersectionPoint(line, bUsePen, ref findPoint))
                {
                    // Distance is measured from line.Start, so the nearest hit wins; with hits at
                    // distances 5 and 2, the point at 2 is kept.
                    dist = SegmentLength( line.Start, findPoint );
                    if(dist < minDist)
                    {
                        foundPoint = findPoint;
                        minDist = dist;
                    }
                }
            }

            // If minDist is still MaxValue, no edge intersected, so point is left unchanged and
            // false is returned.
            if(minDist < double.MaxValue)
            {
                point = foundPoint;
                return true;
            }

            return false;
        }
    }
}
