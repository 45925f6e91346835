/*
 * Describes a rectangle with an arrow tip on its left or right side as a five-vertex polygon built
 * on AlfaDiagramPolygonalShape. The direction (edge) and the arrow depth (arrowLen) are the state
 * this class handles. Both are saved and restored through XML attributes and the binary buffer,
 * and FillPolygonPoints turns them and a box into vertices. GetTextRectangle fills the shared
 * points array and, for a double border, replaces the box with the bounds of the outline offset by
 * minus the border width. It then fits text either into the rectangular body or into a strip that
 * stops at the slanted tip side. InflatePolygonPoints depends on the exact vertex order
 * FillPolygonPoints writes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace QuanoLix
{
    public class AlfaDiagramArrowRectangleShape : AlfaDiagramPolygonalShape
    {
        /// <summary>
        /// Each constructor aliases this vertex array as shapePoints, so every fill here updates
        /// what the base class sees. Index 0 is the tip.
        /// </summary>
        protected AlfaDPoint[] points = new AlfaDPoint[5];

        public AlfaDiagramArrowRectangleShape() : base()
        {
            TextAttr.HorAlign = HorAlignment.Center;

            edge = AlfaEdgeDirection.Right;
            // A zero depth puts vertices 1 and 4 on the corners beside the tip, so the outline
            // starts as a plain rectangle.
            arrowLen = 0;

            shapePoints = points;
        }

        public AlfaDiagramArrowRectangleShape(AlfaDiagramDrawState aState) : base(aState)
        {
            TextAttr.HorAlign = HorAlignment.Center;

            edge = AlfaEdgeDirection.Right;
            arrowLen = 0;

            shapePoints = points;
        }

        public AlfaDiagramArrowRectangleShape(AlfaDiagramArrowRectangleShape aShape) : base(aShape)
        {
            shapePoints = points;
        }

        /// <summary>
        /// Возвращает строковое значение типа полигональной фигуры
        /// </summary>
        /// <returns>Строковое значение типа полигональной фигуры</returns>
        public override string GetPolygonalType()
        {
            return AlfaDiagramArrowRect.ShortName;
        }

        /// <summary>
        /// Сброс всех переменных в начальные значения
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            arrowLen = 0;
            edge = AlfaEdgeDirection.Right;
        }

        /// <summary>
        /// Чтение атрибутов Xml-элемента
        /// </summary>
        /// <param name="reader">Yml-элемент, из которого читаются атрибуты</param>
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            String s;
            base.ReadXmlAttributes(reader);

            s = reader.GetAttribute("EdgeDirection");
            // A missing attribute keeps the current value. The enum converter throws on a name it
            // does not know.
            if (s != null) edge = (AlfaEdgeDirection)TypeDescriptor.GetConverter(edge).ConvertFrom(s);

            s = reader.GetAttribute("ArrowLength");
            if (s != null) arrowLen = XmlConvert.ToDouble(s);
        }

        /// <summary>
        /// Запись атрибутов Xml-элемента
        /// </summary>
        /// <param name="writer">Yml-элемент, в который записываются атрибуты</param>
        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("EdgeDirection", (String)TypeDescriptor.GetConverter(edge).ConvertTo(edge, typeof(String)));
            writer.WriteAttributeString("ArrowLength", XmlConvert.ToString(arrowLen));
        }

        /// <summary>
        /// Чтение Xml-элемента
        /// </summary>
        /// <param name="reader">Yml-элементе, из которого ведется чтение</param>
        protected override void ReadXmlElement(XmlReader reader)
        {
            base.ReadXmlElement(reader);
        }

        /// <summary>
        /// Запись Xml-элементов
        /// </summary>
        /// <param name="writer">Yml-элемент, в который записываются подэлементы</param>
        protected override void WriteXmlElements(AlfaXmlWriter writer)
        {
            base.WriteXmlElements(writer);
        }

        /// <summary>
        /// Клонирует прямоугольник со стрелкой
        /// </summary>
        public override object Clone()
        {
            AlfaDiagramArrowRectangleShape shape = new AlfaDiagramArrowRectangleShape(this);

            shape.CloneObjects();

            return shape;
        }

        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);

            // After the base data the buffer holds an int version 500, an int edge and a double
            // arrowLen. GetFromBuffer reads them back in this order.
            int ShapeVersion = 500;
            buffer.Put(ShapeVersion);
            buffer.Put((int)edge);
            buffer.Put(arrowLen);
        }

        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);

            int ShapeVersion = buffer.GetInt();
            edge = (AlfaEdgeDirection)buffer.GetInt();
            arrowLen = buffer.GetDouble();
        }

        /// <summary>
        /// Создает полигональные точки
        /// </summary>
        /// <param name="rect">Прямоугольник по которому строятся точки</param>
        protected override void CreatePolygonPoints(AlfaDRect rect)
        {
            FillPolygonPoints(points, rect);
        }

        protected override void FillPolygonPoints(AlfaDPoint[] points, AlfaDRect rect)
        {
            // The tip comes first, then the vertices go round the body. E.g. Right on rect 0..100
            // by 0..40 with arrowLen 20 gives (100,20), (80,40), (0,40), (0,0), (80,0). LeftRight
            // builds the Left outline, and other values leave the array unchanged.
            switch (edge)
            {
                case AlfaEdgeDirection.Right:
                    points[0].X = rect.Right; points[0].Y = rect.CenterY;
                    points[1].X = rect.Right - arrowLen; points[1].Y = rect.Bottom;
                    points[2] = rect.BottomLeft; points[3] = rect.TopLeft;
                    points[4].X = rect.Right - arrowLen; points[4].Y = rect.Top;
                    break;
                case AlfaEdgeDirection.Left:
                case AlfaEdgeDirection.LeftRight:
                    points[0].X = rect.Left; points[0].Y = rect.CenterY;
                    points[1].X = rect.Left + arrowLen; points[1].Y = rect.Top;
                    points[2] = rect.TopRight; points[3] = rect.BottomRight;
                    points[4].X = rect.Left + arrowLen; points[4].Y = rect.Bottom;
                    break;
            }
        }

        /// <summary>
        /// Создает полигональные точки которые находятся во вне полигональной фигуры
        /// </summary>
        /// <param name="rect">Прямоугольник в которые укладываються точки полигона</param>
        public override AlfaDPoint[] CreateExternalPolygonPoints(AlfaDRect rect)
        {
            AlfaDPoint[] points = new AlfaDPoint[5];

            FillPolygonPoints(points, rect);

            return points;
        }

        /// <summary>
        /// Определяет текстовый прямоугольник
        /// </summary>
        /// <param name="rect">Прямоугольник в котором определяется текстовой прямоугольник</param>
        /// <param name="result">Результирующей текстовый прямоугольник</param>
        public override bool GetTextRectangle(AlfaDRect rect, ref AlfaDRect result)
        {

            double delt = PenInflation();

            CreatePolygonPoints(rect);

            double a = arrowLen;

            if (BoxDoubleBorder)
            {
                double j = RealDoubleBorder;
                AlfaDPoint[] tp = InflatePolygonPoints(-j);
                if (tp == null) return false;

                if (!GetBoundedRectangle(tp, ref rect)) return false;
                if ((rect.Height <= 0) || (rect.Width <= 0)) return false;

                // The inner arrow depth is the horizontal gap between moved vertex 1 and the moved
                // tip. It replaces arrowLen for the text layout below.
                a = Math.Abs(tp[1].X - tp[0].X);
            }

            /* Вычисляем внутренний прямоугольник */
            if (state != null && state.UsePenWidthForTexts) rect.Inflate(-delt, -delt);
            rect.Normalize();

            /* Вычисляем высоту текста */
            double h = (Convert.ToDouble(TextAttr.Size) * 25.4) / 72 + 0.5;
            // The line height converts point size to millimetres (25.4/72), then adds 0.5 and a
            // 2-unit margin. Size 10 gives about 6.03.
            h += 2;

            /* Прямоугольник заведомо не вмещает текст по высоте */
            bool bLineHeightLimited = false;
            // A box lower than one line clamps h to its height minus 1 and skips the quick
            // attempt. Under 1, nothing fits.
            if (rect.Height < h)
            {
                h = rect.Height - 1;
                bLineHeightLimited = true;
            }
            if (h < 1) return false;

            /* Пытаемся описать прямоугольник в прямоугольник */
            if (!bLineHeightLimited)
            {
                // The quick attempt takes the middle half of the height, trimmed by half the arrow
                // depth on the tip side. E.g. rect 0..100 by 0..40, a = 20, Right gives
                // (0,10)-(90,30), which is 20 high and enough for h ≈ 6.
                switch (edge)
                {
                    case AlfaEdgeDirection.Right:
                        result.TopLeft = new AlfaDPoint(rect.Left, rect.Top + rect.Height / 4);
                        result.BottomRight = new AlfaDPoint(rect.Right - a / 2, rect.Bottom - rect.Height / 4);
                        break;
                    case AlfaEdgeDirection.Left:
                        result.TopLeft = new AlfaDPoint(rect.Left + a / 2, rect.Top + rect.Height / 4);
                        result.BottomRight = new AlfaDPoint(rect.Right, rect.Bottom - rect.Height / 4);
                        break;
                    case AlfaEdgeDirection.LeftRight:
                        result.TopLeft = new AlfaDPoint(rect.Left + a / 2, rect.Top + rect.Height / 4);
                        result.BottomRight = new AlfaDPoint(rect.Right - a / 2, rect.Bottom - rect.Height / 4);
                        break;
                }

                if ((result.Width < 1) || (result.Height < 1)) return false;
                if ((result.Height) >= h) return true;
            }

            /* Вписываем в треугольник горизонтальную полосу */
            AlfaDiagramLineSegmentShape line = new AlfaDiagramLineSegmentShape(state);
            AlfaDPoint point = AlfaDPoint.Empty;
            // The fallback uses a strip h high centred on the box. It is measured along the strip
            // edge that meets the slanted side from vertex 4 to the tip: the upper edge for Right
            // and the lower edge for Left. LeftRight gets no fallback and returns false.
            switch (edge)
            {
                case AlfaEdgeDirection.Left:
                    point.Y = (rect.Top + rect.Bottom + h) / 2;
                    break;
                case AlfaEdgeDirection.Right:
                    point.Y = (rect.Top + rect.Bottom - h) / 2;
                    break;
                default:
                    return false;
            }
            point.X = rect.Left;
            line.Start = point;
            point.X = rect.Right;
            line.End = point;
            double t = arrowLen;
            // FillPolygonPoints reads the arrowLen field. So the field is set to the inner depth a
            // for this one rebuild on the current rect and then restored at once. Afterwards,
            // points keeps this rebuilt outline.
            arrowLen = a;
            CreatePolygonPoints(rect);
            arrowLen = t;

            AlfaDiagramLineSegmentShape line2 = new AlfaDiagramLineSegmentShape(state);
            line2.Start = points[4];
            line2.End = points[0];

            /* Ищем край резублтирующего прямоугольника */
            if (!line2.GetIntersectionPoint(line, false, ref point)) return false;
            // The crossing x ends the strip on the tip side, and the other side runs to the rect
            // edge.
            switch (edge)
            {
                case AlfaEdgeDirection.Right:
                    result.TopLeft = line.Start;
                    result.BottomRight = new AlfaDPoint(point.X, (rect.Top + rect.Bottom + h) / 2);
                    break;
                case AlfaEdgeDirection.Left:
                    result.TopLeft = new AlfaDPoint(point.X, (rect.Top + rect.Bottom - h) / 2);
                    result.BottomRight = line.End;
                    break;
                case AlfaEdgeDirection.LeftRight:
                    result.TopLeft = new AlfaDPoint(point.X, (rect.Top + rect.Bottom - h) / 2);
                    result.BottomRight = line.End;
                    break;
            }

            return true;
        }

        public override AlfaDPoint DoubleBorderMarkerPoint
        {
            get
            {
                // The point starts at the middle of the box's left side and is read against points
                // as last filled. For Right that side is straight, so the marker moves in by the
                // border width. For Left that side is the tip, so the width is divided by the sine
                // of LineAngle of edge 0-1; the point stays put when that sine is 0. Other edges
                // keep the start point.
                AlfaDPoint p = new AlfaDPoint(box.Left, box.CenterY);
                double d = RealDoubleBorder;
                switch (edge)
                {
                    case AlfaEdgeDirection.Left:
                        double s = Math.Sin(LineAngle(ref points[0], ref points[1]));
                        if (s != 0) p.X += d / s;
                        break;
                    case AlfaEdgeDirection.Right:
                        p.X += d;
                        break;
                }

                return p;
            }
        }
        /// <summary>
        /// Moves every edge of a five-vertex outline, in FillPolygonPoints order, with
        /// ParallelMove(delta, false). Each new vertex is taken where the two moved edges meeting
        /// there cross. Any failed crossing returns null, which GetTextRectangle treats as failure.
        /// </summary>
        public override AlfaDPoint[] InflatePolygonPoints(AlfaDPoint[] fromPoints, double delta)
        {
            if (fromPoints == null) return null;

            AlfaDPoint[] res = new AlfaDPoint[fromPoints.Length];

            AlfaDiagramLineSegmentShape tl1 = new AlfaDiagramLineSegmentShape(state);
            AlfaDiagramLineSegmentShape tl2 = new AlfaDiagramLineSegmentShape(state);

            tl2.Start = fromPoints[fromPoints.Length - 1];
            tl2.End = fromPoints[0];
            tl2.ParallelMove(delta, false);

            AlfaDiagramLineSegmentShape l = null;
            bool sp = false;

            tl1.Start = fromPoints[0];
            tl1.End = fromPoints[1];
            tl1.ParallelMove(delta, false);
            if (!tl2.GetIntersectionPoint(tl1, false, ref res[0])) return null;

            // From here tl2 holds the previous moved edge and tl1 the next one. Each swap shifts
            // that role one edge along.
            AlfaDiagramLineSegmentShape p;
            p = tl2;
            tl2 = tl1;
            tl1 = p;

            // Vertices 1 and 2 coincide when the depth equals the box width; e.g. Right with a =
            // width puts vertex 1 on the bottom-left corner. Then the zero-length edge 1-2 and its
            // mirror edge 3-4 are skipped.
            if (fromPoints[1] == fromPoints[2]) sp = true;
            if (!sp)
            {
                tl1.Start = fromPoints[1];
                tl1.End = fromPoints[2];
                tl1.ParallelMove(delta, false);
                if (!tl2.GetCommonPoint(tl1, ref res[1])) return null;
                l = new AlfaDiagramLineSegmentShape(tl2);
                AlfaDiagramLineSegmentShape pl;
                pl = tl2;
                tl2 = tl1;
                tl1 = pl;
            }

            tl1.Start = fromPoints[2];
            tl1.End = fromPoints[3];
            tl1.ParallelMove(delta, false);
            if (!tl2.GetCommonPoint(tl1, ref res[2])) return null;
            p = tl2;
            tl2 = tl1;
            tl1 = p;

            if (!sp)
            {
                // The moved body edge can come out reversed: moved vertex 1 not right of vertex 2
                // for Right, or not left of it for Left. Then vertex 2 becomes the crossing of
                // moved edges 0-1 and 2-3, and the outline is treated as collapsed.
                if ((res[1].X <= res[2].X && edge == AlfaEdgeDirection.Right) ||
                    (res[1].X >= res[2].X && edge == AlfaEdgeDirection.Left))
                {
                    if (!l.GetCommonPoint(tl2, ref res[2])) return null;
                    sp = true;
                }
            }

            // A collapsed outline keeps five entries by duplicating vertices: 1 equals 2 here and
            // 3 equals 4 at the end, so indexing 0-4 still works.
            if (sp)
                res[1] = res[2];

            if (!sp)
            {
                tl1.Start = fromPoints[3];
                tl1.End = fromPoints[4];
                tl1.ParallelMove(delta, false);
                if (!tl2.GetCommonPoint(tl1, ref res[3])) return null;
                AlfaDiagramLineSegmentShape pl;
                pl = tl2;
                tl2 = tl1;
                tl1 = pl;

            }

            // When the outline is collapsed, tl2 still holds moved edge 2-3, so vertex 4 is its
            // crossing with the moved closing edge.
            tl1.Start = fromPoints[4];
            tl1.End = fromPoints[0];
            tl1.ParallelMove(delta, false);
            if (!tl2.GetCommonPoint(tl1, ref res[4])) return null;

            if (sp)
                res[3] = res[4];

            return res;
        }
    }
}
