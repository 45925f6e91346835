using System;
using System.Drawing;
using System.Xml;

namespace QuanoLix
{
    public class AlfaDiagramRhombShape : AlfaDiagramPolygonalShape
    {
        protected AlfaDPoint[] points = new AlfaDPoint[4];

        public AlfaDiagramRhombShape() : base()
        {
            TextAttr.HorAlign = HorAlignment.Center;

            // The base class works on shapePoints, so it is aimed at this class's own array and
            // every later rebuild of points is seen through it.
            shapePoints = points;
        }

        public AlfaDiagramRhombShape(AlfaDiagramDrawState aState) : base(aState)
        {
            TextAttr.HorAlign = HorAlignment.Center;

            shapePoints = points;
        }

        /// <summary>
        /// The copy constructor leaves the horizontal alignment as the base copy left it and does
        /// not set it to Center.
        /// </summary>
        public AlfaDiagramRhombShape(AlfaDiagramRhombShape aShape) : base(aShape)
        {
            shapePoints = points;
        }

        /// <summary>
        /// Возвращает строковое значение типа полигональной фигуры
        /// </summary>
        /// <returns>Строковое значение типа полигональной фигуры</returns>
        public override string GetPolygonalType()
        {
            return AlfaDiagramRhomb.ShortName;
        }

        /// <summary>
        /// Сброс всех переменных в начальные значения
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Чтение атрибутов Xml-элемента
        /// </summary>
        /// <param name="reader">Yml-элемент, из которого читаются атрибуты</param>
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);
        }

        /// <summary>
        /// Запись атрибутов Xml-элемента
        /// </summary>
        /// <param name="writer">Yml-элемент, в который записываются атрибуты</param>
        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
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
        /// Клонирует ромб
        /// </summary>
        public override object Clone()
        {
            AlfaDiagramRhombShape shape = new AlfaDiagramRhombShape(this);

            shape.CloneObjects();

            return shape;
        }

        /// <summary>
        /// Создает полигональные точки
        /// </summary>
        /// <param name="rect">Прямоугольник по которому строятся точки</param>
        protected override void CreatePolygonPoints(AlfaDRect rect)
        {
            FillPolygonPoints(points, rect);
        }

        /// <summary>
        /// Vertex order is left-middle, top-middle, right-middle, bottom-middle. GetTextRectangle
        /// and DoubleBorderMarkerPoint read points[0]..points[3] in this order.
        /// </summary>
        protected override void FillPolygonPoints(AlfaDPoint[] points, AlfaDRect rect)
        {
            points[0].X = rect.Left; points[0].Y = rect.CenterY;
            points[1].X = rect.CenterX; points[1].Y = rect.Top;
            points[2].X = rect.Right; points[2].Y = rect.CenterY;
            points[3].X = rect.CenterX; points[3].Y = rect.Bottom;
        }

        /// <summary>
        /// Создает полигональные точки которые находятся во вне полигональной фигуры
        /// </summary>
        /// <param name="rect">Прямоугольник в которые укладываються точки полигона</param>
        public override AlfaDPoint[] CreateExternalPolygonPoints(AlfaDRect rect)
        {
            AlfaDPoint[] points = new AlfaDPoint[4];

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

            double h;

            bool bLineHeightLimited;
            AlfaDiagramLineSegmentShape line, line2;
            AlfaDPoint point;

            if (state != null && state.UsePenWidthForTexts)
            {
                // The caption rectangle is shrunk by the pen inflation before the size checks, so
                // a thick pen can make a small box fail the zero-size test.
                double delt = PenInflation();
                rect.Inflate(-delt, -delt);
            }

            if ((rect.Height == 0) || (rect.Width == 0)) return false;

            CreatePolygonPoints(rect);

            if (BoxDoubleBorder)
            {
                double bob = RealDoubleBorder;
                AlfaDSize deltS = AlfaDSize.Empty;

                // The angle of the upper-left edge gives how far a border of given thickness
                // reaches along each axis. For a square box the angle is 45 degrees, so a border
                // of 2 moves the edges in by 2/sin(45°), about 2.83, on both axes.
                double angle = LineAngle(ref points[0], ref points[1]);

                // A zero angle would put zero in the divisor.
                if (angle == 0) return false;

                deltS.Width = RealDoubleBorder / Math.Sin(angle);
                deltS.Height = RealDoubleBorder / Math.Sin(Math.PI / 2 - angle);

                rect.Inflate((-deltS.Width), (-deltS.Height));
                if ((rect.Height <= 0) || (rect.Width <= 0)) return false;
            }

            // Converts the font size from points to millimetres, adds a half unit, then adds 2
            // more. At 12 pt, h = 12*25.4/72 + 0.5 + 2, about 6.73.
            h = (Convert.ToDouble(TextAttr.Size) * 25.4) / 72 + 0.5;
            h += 2;

            /* Прямоугольник заведомо не вмещает текст по высоте */
            bLineHeightLimited = false;
            if (rect.Height < h)
            {
                h = rect.Height - 1;
                bLineHeightLimited = true;
            }
            if (h < 1) return false;

            /* Пытаемся описать в прямоугольник, описанный в ромб */
            if (!bLineHeightLimited)
            {
                // The first try is the central half of the box in each direction. For a 100 by 40
                // box it is 50 by 20, and that is accepted when 20 is at least h.
                result.TopLeft = new AlfaDPoint(rect.Left + rect.Width / 4,
                                                   rect.Top + rect.Height / 4);
                result.BottomRight = new AlfaDPoint(rect.Right - rect.Width / 4,
                                                        rect.Bottom - rect.Height / 4);
                if ((result.Height < 1) || (result.Width < 1)) return false;
                if (result.Height >= h) return true;
            }

            /* Вписываем в ромб горизонтальные полосу */
            line = new AlfaDiagramLineSegmentShape(state);
            // Otherwise a band of height h is centred vertically. Its top edge meets the
            // upper-left edge of the rhombus to give the top-left corner, and its bottom edge
            // meets the lower-right edge to give the bottom-right corner.
            line.Start = new AlfaDPoint(rect.Left, (rect.Top + rect.Bottom - h) / 2);
            line.End = new AlfaDPoint(rect.Right, (rect.Top + rect.Bottom - h) / 2);
            // The points are rebuilt from the rectangle shrunk by the double border, so the band
            // meets the inner outline.
            CreatePolygonPoints(rect);
            line2 = new AlfaDiagramLineSegmentShape(state);
            point = AlfaDPoint.Empty;
            line2.Start = points[0];
            line2.End = points[1];

            /* Ищем верхнию точку резублтирующего прямоугольника */
            if (!line2.GetIntersectionPoint(line, false, ref point)) return false;
            result.TopLeft = point;

            line.Start = new AlfaDPoint(rect.Left, (rect.Top + rect.Bottom + h) / 2);
            line.End = new AlfaDPoint(rect.Right, (rect.Top + rect.Bottom + h) / 2);
            line2.Start = points[2];
            line2.End = points[3];

            /* Ищем нижнию точку резублтирующего прямоугольника */
            if (!line2.GetIntersectionPoint(line, false, ref point)) return false;
            result.BottomRight = point;

            return true;
        }

        public override AlfaDPoint DoubleBorderMarkerPoint
        {
            get
            {
                double angle = LineAngle(ref points[0], ref points[1]);
                // A flat edge would divide by zero, so the marker stays on the left edge of the
                // box.
                if (angle == 0) return new AlfaDPoint(box.Left, box.CenterY);
                return new AlfaDPoint(box.Left + RealDoubleBorder / Math.Sin(angle), box.CenterY);
            }
        }

    }
}
