/*
 * Describes an isosceles triangle whose apex points to one side of its box (edge), as a
 * three-vertex polygon built on AlfaDiagramPolygonalShape. The edge value travels through an XML
 * attribute and the binary buffer, and it picks the vertex layout in FillPolygonPoints.
 * GetTextRectangle fills the shared points array and, for a double border, swaps the box for the
 * bounds of the outline offset by minus the border width. It then fits text either into the wide
 * half of the triangle or into a strip that stops at a slanted side. The double-border marker and
 * GetMaxDoubleBorder also read the vertices, so they depend on points having been filled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace QuanoLix
{
    public class AlfaDiagramTriangleShape : AlfaDiagramPolygonalShape
    {
        /// <summary>
        /// Each constructor aliases this array as shapePoints. Index 0 is the apex in every layout
        /// FillPolygonPoints writes.
        /// </summary>
        protected AlfaDPoint[] points = new AlfaDPoint[3];

        public AlfaDiagramTriangleShape() : base()
        {
            TextAttr.HorAlign = HorAlignment.Center;

            shapePoints = points;
        }

        public AlfaDiagramTriangleShape(AlfaDiagramDrawState aState) : base(aState)
        {
            TextAttr.HorAlign = HorAlignment.Center;

            shapePoints = points;
        }

        public AlfaDiagramTriangleShape(AlfaDiagramTriangleShape aShape) : base(aShape)
        {
            shapePoints = points;
        }

        /// <summary>
        /// Возвращает строковое значение типа полигональной фигуры
        /// </summary>
        /// <returns>Строковое значение типа полигональной фигуры</returns>
        public override string GetPolygonalType()
        {
            return AlfaDiagramTriangle.ShortName;
        }

        /// <summary>
        /// Сброс всех переменных в начальные значения
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            // Right is the default direction. The constructors here do not set edge themselves.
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
            // A missing attribute keeps the current direction. The enum converter throws on a name
            // it does not know.
            if (s != null)
                edge = (AlfaEdgeDirection)TypeDescriptor.GetConverter(edge).ConvertFrom(s);
        }

        /// <summary>
        /// Запись атрибутов Xml-элемента
        /// </summary>
        /// <param name="writer">Yml-элемент, в который записываются атрибуты</param>
        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("EdgeDirection",
                                         (String)TypeDescriptor.GetConverter(edge).ConvertTo(edge,
                                                                                              typeof(String)));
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
        /// Клонирует треугольник
        /// </summary>
        public override object Clone()
        {
            AlfaDiagramTriangleShape shape = new AlfaDiagramTriangleShape(this);

            shape.CloneObjects();

            return shape;
        }

        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);

            // After the base data the buffer holds an int version 500, then an int edge.
            int ShapeVersion = 500;
            buffer.Put(ShapeVersion);
            buffer.Put((int)edge);
        }

        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);

            // Reads back exactly the two values PutIntoBuffer wrote, in the same order.
            int ShapeVersion = buffer.GetInt();
            edge = (AlfaEdgeDirection)buffer.GetInt();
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
            // The apex comes first, then the two base corners. E.g. Top on rect 0..80 by 0..60
            // gives (40,0), (80,60), (0,60). Edge values other than these four leave the array
            // unchanged.
            switch (edge)
            {
                case AlfaEdgeDirection.Bottom:
                    points[0].X = rect.CenterX; points[0].Y = rect.Bottom;
                    points[1].X = rect.Left; points[1].Y = rect.Top;
                    points[2].X = rect.Right; points[2].Y = rect.Top;
                    break;
                case AlfaEdgeDirection.Top:
                    points[0].X = rect.CenterX; points[0].Y = rect.Top;
                    points[1].X = rect.Right; points[1].Y = rect.Bottom;
                    points[2].X = rect.Left; points[2].Y = rect.Bottom;
                    break;
                case AlfaEdgeDirection.Left:
                    points[0].X = rect.Left; points[0].Y = rect.CenterY;
                    points[1].X = rect.Right; points[1].Y = rect.Top;
                    points[2].X = rect.Right; points[2].Y = rect.Bottom;
                    break;
                case AlfaEdgeDirection.Right:
                    points[0].X = rect.Right; points[0].Y = rect.CenterY;
                    points[1].X = rect.Left; points[1].Y = rect.Bottom;
                    points[2].X = rect.Left; points[2].Y = rect.Top;
                    break;
            }
        }

        /// <summary>
        /// Создает полигональные точки которые находятся во вне полигональной фигуры
        /// </summary>
        /// <param name="rect">Прямоугольник в которые укладываються точки полигона</param>
        public override AlfaDPoint[] CreateExternalPolygonPoints(AlfaDRect rect)
        {
            AlfaDPoint[] points = new AlfaDPoint[3];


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

            if (BoxDoubleBorder)
            {
                double bob = RealDoubleBorder;
                // For a double border, rect becomes the bounding box of the offset outline. A
                // failed offset or an empty box returns false.
                AlfaDPoint[] tp = InflatePolygonPoints(-bob);
                if (tp == null) return false;

                if (!GetBoundedRectangle(tp, ref rect)) return false;
                if ((rect.Height <= 0) || (rect.Width <= 0)) return false;
            }

            /* Вычисляем внутренний прямоугольник */
            if (state != null && state.UsePenWidthForTexts) rect.Inflate(-delt, -delt);
            rect.Normalize();

            /* Вычисляем высоту текста */
            double h = (Convert.ToDouble(TextAttr.Size) * 25.4) / 72 + 0.5;
            // The line height converts points to millimetres (25.4/72), then adds 0.5 and a 2-unit
            // margin. Size 20 gives about 9.56.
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

            /* Пытаемся описать прямоугольник в треугольник */
            if (!bLineHeightLimited)
            {
                // The quick attempt takes the middle half across the apex axis and the half of the
                // box nearest the base, where the triangle is widest. E.g. Top on 0..80 by 0..60
                // gives (20,30)-(60,60), which is 30 high.
                switch (edge)
                {
                    case AlfaEdgeDirection.Top:
                        result.TopLeft = new AlfaDPoint(rect.Left + rect.Width / 4, (rect.Top + rect.Bottom) / 2);
                        result.BottomRight = new AlfaDPoint(rect.Right - rect.Width / 4, rect.Bottom);
                        break;
                    case AlfaEdgeDirection.Right:
                        result.TopLeft = new AlfaDPoint(rect.Left, rect.Top + rect.Height / 4);
                        result.BottomRight = new AlfaDPoint((rect.Left + rect.Right) / 2, rect.Bottom - rect.Height / 4);
                        break;
                    case AlfaEdgeDirection.Left:
                        result.TopLeft = new AlfaDPoint((rect.Left + rect.Right) / 2, rect.Top + rect.Height / 4);
                        result.BottomRight = new AlfaDPoint(rect.Right, rect.Bottom - rect.Height / 4);
                        break;
                    case AlfaEdgeDirection.Bottom:
                        result.TopLeft = new AlfaDPoint(rect.Left + rect.Width / 4, rect.Top);
                        result.BottomRight = new AlfaDPoint(rect.Right - rect.Width / 4, (rect.Top + rect.Bottom) / 2);
                        break;
                }

                if ((result.Width < 1) || (result.Height < 1)) return false;
                if (result.Height >= h) return true;
            }

            /* Вписываем в треугольник горизонтальную полосу */
            AlfaDiagramLineSegmentShape line = new AlfaDiagramLineSegmentShape(state);
            AlfaDPoint point = AlfaDPoint.Empty;
            // The fallback uses a strip h high centred on the box. The line lies on the strip edge
            // nearer the apex, where the triangle is narrowest, so its crossing with a slanted
            // side bounds the whole strip. That is the upper edge for Top and Right and the lower
            // edge for Left and Bottom.
            switch (edge)
            {
                case AlfaEdgeDirection.Top:
                case AlfaEdgeDirection.Right:
                    point.Y = (rect.Top + rect.Bottom - h) / 2;
                    break;
                case AlfaEdgeDirection.Left:
                case AlfaEdgeDirection.Bottom:
                    point.Y = (rect.Top + rect.Bottom + h) / 2;
                    break;
                default:
                    return false;
            }
            point.X = rect.Left;
            line.Start = point;
            point.X = rect.Right;
            line.End = point;
            CreatePolygonPoints(rect);

            AlfaDiagramLineSegmentShape line2 = new AlfaDiagramLineSegmentShape(state);
            // This side runs from vertex 2 to the apex. It is the left slant for Top, the upper
            // slant for Right, the lower slant for Left and the right slant for Bottom.
            line2.Start = points[2];
            line2.End = points[0];

            /* Ищем край резублтирующего прямоугольника */
            if (!line2.GetIntersectionPoint(line, false, ref point)) return false;
            // Top and Bottom mirror the crossing x around the centre to get the other side. E.g.
            // Top, rect 0..80 by 0..16, size 20: h ≈ 9.56 exceeds the quick result's height of 8,
            // so the line is at y ≈ 3.22. The left side crosses it at x ≈ 31.94, giving
            // (31.94,3.22)-(48.06,12.78).
            switch (edge)
            {
                case AlfaEdgeDirection.Top:
                    result.TopLeft = point;
                    result.BottomRight = new AlfaDPoint(rect.Left + rect.Right - point.X, line.Start.Y + h);
                    break;
                case AlfaEdgeDirection.Right:
                    result.TopLeft = line.Start;
                    result.BottomRight = new AlfaDPoint(point.X, line.Start.Y + h);
                    break;
                case AlfaEdgeDirection.Left:
                    result.TopLeft = new AlfaDPoint(point.X, line.Start.Y - h);
                    result.BottomRight = line.End;
                    break;
                case AlfaEdgeDirection.Bottom:
                    result.TopLeft = new AlfaDPoint(rect.Left + rect.Right - point.X, line.Start.Y - h);
                    result.BottomRight = point;
                    break;
            }

            return true;
        }

        public override AlfaDPoint DoubleBorderMarkerPoint
        {
            get
            {
                // The marker lies on the outline offset by minus the border width. For Top and
                // Bottom it is the midpoint of the offset side from the apex to one base corner.
                // For Left it is the offset apex, and for Right the midpoint of the offset base.
                // If the offset fails, the current apex is returned.
                AlfaDPoint[] p = InflatePolygonPoints(-RealDoubleBorder);
                if (p == null) return points[0];
                switch (edge)
                {
                    case AlfaEdgeDirection.Top:
                        return new AlfaDPoint((p[2].X + p[0].X) / 2, (p[2].Y + p[0].Y) / 2);
                    case AlfaEdgeDirection.Bottom:
                        return new AlfaDPoint((p[1].X + p[0].X) / 2, (p[1].Y + p[0].Y) / 2);
                    case AlfaEdgeDirection.Left:
                        return p[0];
                    case AlfaEdgeDirection.Right:
                        return new AlfaDPoint((p[2].X + p[1].X) / 2, (p[2].Y + p[1].Y) / 2);
                }
                return points[0];
            }
        }

        /// <summary>
        /// Returns the inradius minus 1, where the inradius is Heron's area divided by the
        /// semiperimeter p. E.g. a 3-4-5 triangle gives p = 6, area 6, radius 1, result 0. An
        /// absent or empty vertex array, or a zero perimeter, gives 1. shapePoints is checked but
        /// points is read; the constructors make them the same array.
        /// </summary>
        public override double GetMaxDoubleBorder()
        {
            if (shapePoints == null) return 1;
            if (shapePoints.Length == 0) return 1;

            double d1 = SegmentLength(points[0], points[1]);
            double d2 = SegmentLength(points[1], points[2]);
            double d3 = SegmentLength(points[2], points[0]);

            double p = (d1 + d2 + d3) / 2;
            if (p == 0) return 1;

            return Math.Sqrt(p * (p - d1) * (p - d2) * (p - d3)) / p - 1;
        }
    }
}
