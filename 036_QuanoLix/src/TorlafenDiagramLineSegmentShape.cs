/*
 * Models a straight diagram segment between two points and answers geometric questions about it:
 * hit testing, bounding boxes, angle and length, parallel offset and intersection with another
 * segment. The point hit test in Contains is the core check; the intersection routines use it to
 * accept or reject a solved point, and IsBorderPoint reuses it directly. Intersections are solved
 * by writing both segments as linear equations and applying Cramer's rule. When a pen width
 * matters, GetIntersectionPoint first offsets and lengthens a copy of this segment by the pen
 * inflation before solving. Bounding boxes, optionally grown by the pen, serve Touches, Inside and
 * UpdateRectangles, and Draw maps both endpoints through the shared draw state to device
 * coordinates.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace QuanoLix
{
	public class AlfaDiagramLineSegmentShape : AlfaDiagramObjectShape
	{
		// --- Переменные -------------------------------------

		protected AlfaDPoint start = AlfaDPoint.Empty;
		/// <summary>
		/// Both endpoints start as AlfaDPoint.Empty; every measure below reads these fields at call
		/// time, so changes made through Start, End or Shift show up in the next query.
		/// </summary>
		protected AlfaDPoint end   = AlfaDPoint.Empty;

		// --- Конструктор/Деструктор -------------------------

		public AlfaDiagramLineSegmentShape() : base()
		{
		}

		public AlfaDiagramLineSegmentShape(AlfaDiagramDrawState aState) : base(aState)
		{
		}

		/// <summary>
		/// Copies both endpoints after the base part is built; ParallelMove and the end adjustments
		/// in GetIntersectionPoint reassign the copy's fields, so the source segment keeps its own
		/// points.
		/// </summary>
		public AlfaDiagramLineSegmentShape(AlfaDiagramLineSegmentShape aShape) : base(aShape)
		{
			start = aShape.start;
			end = aShape.end;
		}


		// --- Properties ------------------------------------

		public AlfaDPoint Start
		{
			get { return start; }
			set { start = value; }
		}

		public AlfaDPoint End
		{
			get { return end; }
			set { end = value; }
		}

		// --- Virtuals -------------------------

		public override object Clone()
		{
			// The copy constructor carries the endpoints; CloneObjects is then called on the new
			// object, not on this one.
			AlfaDiagramLineSegmentShape anObject = new AlfaDiagramLineSegmentShape(this);
			anObject.CloneObjects();
			return anObject;
		}

		// --- Рассчитать прямоугольник который окружает сегмент
		protected AlfaDRect GetBox()
		{
			// Built from the two endpoints and passed through Normalized, so the box comes from
			// the same corners whichever end is start.
			return new AlfaDRect(start, end).Normalized();
		}

		// --- Значение плюс учет размера пера

		protected AlfaDRect GetInflatedBox()
		{
			AlfaDRect box = GetBox();
			// The box is grown by the pen inflation on each side; the zero check skips the Inflate
			// call when there is nothing to add.
			double delta = PenInflation();
			if (delta != 0.0)
				box.Inflate(delta, delta);
			return box;
		}

		// --- Вертикальная

		public bool IsHorizontal
		{
			// True when both ends share X, so the segment runs parallel to the Y axis; the
			// comparison is exact, without Epsilon.
			get { return start.X == end.X; }
		}

		// --- Горизонтальная

		public bool IsVertical
		{
			// True when both ends share Y, so the segment runs parallel to the X axis; the
			// comparison is exact, without Epsilon.
			get { return start.Y == end.Y; }
		}

		// --- Параллельный перенос

		public void ParallelMove(double distance, bool clockWise)
		{
			// Angle is read once before either endpoint moves, so both ends use the same
			// direction; reading it after start has been reassigned would tilt the direction used
			// for end.
			double Angl = Angle;
			double NewAngl = 0.0;
			// The direction is turned a right angle, by -90 degrees when clockWise and +90
			// otherwise, and both ends move the same distance along it, so the segment keeps its
			// angle and length.
			if (clockWise)
				NewAngl = Angl + DegreesToRadians(-90);
			else
				NewAngl = Angl + DegreesToRadians(90);
			//  --- Расчет координат
			start = GetLinePoint(distance, NewAngl, start);
			end = GetLinePoint(distance, NewAngl, end);
		}

		// --- Угол наклона

		public double Angle
		{
			get { return LineAngle(ref start, ref end); }
		}

		// --- Длина сегмента

		public double Length
		{
			get { return SegmentLength(start, end); }
		}

		// --- Угол относительно точки старта

		public double GetAngleFromStart(ref AlfaDPoint point)
		{
			return LineAngle(ref start, ref point);
		}

		// --- Угол относительно точки End

		public double GetAngleFromEnd(ref AlfaDPoint point)
		{
			return LineAngle(ref end, ref point);
		}

		// --- Координаты точки лежащей на линии

		public AlfaDPoint GetLinePoint(double distance, bool bFromStart)
		{
			// From start the direction is taken toward end; from end it is the angle back toward
			// start, so the distance is measured from whichever end is chosen.
			if (bFromStart)
				return GetLinePoint(distance, LineAngle(ref start, ref end), start);
			return GetLinePoint(distance, LineAngle(ref end, ref start), end);
		}

		// --- Расстояние от указанной точки
		
		public double GetPointDistance(ref AlfaDPoint point, ref bool inSegment)
		{
			return DistanceToLine(ref start, ref end, ref point, ref inSegment);
		}

		// --- Проверка принадлежит ли точка сегменту линии

        public override bool Contains(AlfaDPoint point, bool bUsePen)
        {
            double epsilon = 0;

            // -----
            // --- Если пером пользуемся то нужно учесть его ширину

            if (bUsePen)
            {
                // With a pen the tolerance is the pen inflation plus the value state.ToLogXSize
                // gives for 2.0 when a draw state exists; without a pen it is the class Epsilon.
                epsilon = this.PenInflation();
                if (state != null)
                {
                    epsilon += state.ToLogXSize(2.0);
                }
            }
            else
            {
                epsilon = Epsilon;
            }
            // -----
            // --- Если проверяемый сегмент вертикальный

            if (Math.Abs(start.X - end.X) < Epsilon)
            {
                // --- Если совпадают координаты по оси Х значит возможно
                // --- То что точка лежит на сегменте

                if (Math.Abs(point.X - start.X) <= epsilon)
                {
                    // --- По оси У нужно проверить попадает ли значение точки в диапазон

                    if (end.Y == point.Y ||
                        (double)(point.Y - start.Y) / (double)(end.Y - point.Y) >= 0.0)
                    {
                        // The ratio (point.Y - start.Y)/(end.Y - point.Y) is non-negative exactly
                        // when point.Y lies between the ends: with start.Y 0 and end.Y 10, point.Y
                        // 4 gives 4/6 and passes, 12 gives 12/-2 and fails; the equality test
                        // before it avoids dividing by zero at the end point.
                        return true;
                    }
                }
                // Segments whose X ends differ by less than Epsilon are decided here only; a point
                // outside the X tolerance or the Y range is rejected without reaching the general
                // test.
                return false;
            }
            // -----
            // --- Если проверяемый сегмент горизонтальный

            if (Math.Abs(start.Y - end.Y) < Epsilon)
            {
                // --- Если совпадают координаты по оси У значит возможно
                // --- То что точка лежит на сегменте

                if (Math.Abs(point.Y - start.Y) <= epsilon)
                {
                    // --- По оси Х нужно проверить попадает ли значение точки в диапазон

                    if (end.X == point.X ||
                        (double)(point.X - start.X) / (double)(end.X - point.X) >= 0.0)
                    {
                        return true;
                    }
                }
                // Same rule with the axes swapped for segments whose Y ends differ by less than
                // Epsilon.
                return false;
            }
            // ---
            // Пропорция по оси У

            if (Math.Abs(end.Y - point.Y) < Epsilon ||
                (double)(point.Y - start.Y) / (double)(end.Y - point.Y) >= 0.0)
            {
                // Пропорция по оси Х

                if (Math.Abs(end.X - point.X) < Epsilon ||
                    (double)(point.X - start.X) / (double)(end.X - point.X) >= 0.0)
                {
                    // --- Check for nearance

                    double dx = (((double)point.Y - (double)start.Y) * (double)(end.X - start.X)) /
                        (double)(end.Y - start.Y) + start.X - point.X;
                    // dx is how far the line, taken at point.Y, lies from the point horizontally,
                    // and dy the same vertically at point.X; for start (0,0), end (10,10) and
                    // point (5,5.5) they are 0.5 and -0.5.
                    double dy = (((double)point.X - (double)start.X) * (double)(end.Y - start.Y)) /
                        (double)(end.X - start.X) + start.Y - point.Y;

                    // One axis within tolerance is enough; the range checks above use the
                    // endpoints exactly, so only the distance across the line is widened.
                    if (Math.Abs(dx) <= epsilon || Math.Abs(dy) <= epsilon)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

		// --- Check if shape lies inside specified rectangle

        public override bool Contains(AlfaDRect rect, bool bUsePen)
        {
            return false;
        }

		// --- Check if point lies on the border of a shape
		
        public override bool IsBorderPoint(AlfaDPoint point, bool bUsePen)
        {
            // The point hit test answers border queries as well.
            return Contains(point, bUsePen);
        }

		// --- Check if shape touches or lies inside specified rectangle

		public override bool Touches(AlfaDRect rect, bool bUsePen)
		{
			// The test runs on the bounding box, so for a diagonal segment it reports a touch
			// whenever the box meets rect.
			if (bUsePen)
				return GetInflatedBox().Touches(rect);
			return GetBox().Touches(rect);
		}

		// --- Check if shape lies inside specified rectangle

		public override bool Inside(AlfaDRect rect, bool bUsePen)
		{
			// The segment counts as inside when its box, grown by the pen if asked, fits in rect.
			if (bUsePen)
				return rect.Contains(GetInflatedBox());
			return rect.Contains(GetBox());
		}

		// --- Get intersection with other shape

		public override bool GetConnectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
		{
			// Для линий нет отрисовки со стрелками
			// Поэтому получаем общий метод пересечения
			return GetIntersectionPoint(line, bUsePen, ref point);
		}

		public override bool GetIntersectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
		{
			// The offset path runs only with a positive pen inflation and non-parallel lines;
			// otherwise the plain segment intersection at the end is used.
			if (bUsePen && (this.PenInflation() > 0.0))
			{
				// --- Вычислим угол наклона линий относительно друг друга

				double angl1 = Angle;
				double angl = angl1 - line.Angle;
				double abs = Math.Abs(angl);
				// Линии не параллельны и не совпадают
				if ((abs != 0.0) && (abs != Math.PI) && (abs != Math.PI * 2.0) )
				{
					// --- определяем с какой стороны от начала первой линии лежит вторая
					bool clockWise = true;
					// angl in (0, π) or (-2π, -π) sets clockWise to false, otherwise it stays
					// true; this picks the side toward which the copy is offset.
					if (((angl > 0.0) && (angl < Math.PI))
						||((angl < -Math.PI) && (angl > -Math.PI * 2.0)))
						clockWise = false;

					// --- создаем линию смещенную по паралелли на толщину пера
					// --- с другой стороны от линии второй линии

					AlfaDiagramLineSegmentShape lineN = new AlfaDiagramLineSegmentShape(this);
					// The copy is moved sideways by one pen inflation, keeping its angle.
					lineN.ParallelMove(this.PenInflation(), clockWise);
					// --- ? линии горизонтальные или вертикальные

					if (!this.IsVertical && !this.IsHorizontal)
					{
						// The factor is |cot| of this segment's angle, so each end of the copy is
						// pushed along the line by pen inflation times that factor, e.g. exactly
						// one pen inflation at 45 degrees; axis-aligned segments are excluded,
						// where sin of zero would make the factor infinite.
						double angl3 = Math.Abs(Math.Cos(angl1)/Math.Sin(angl1));

						lineN.end = GetLinePoint(this.PenInflation() * angl3, angl1, lineN.end);
						// Adding π, wrapped by To2PiInterval, reverses the direction so start is
						// pushed the opposite way from end.
						angl1 = To2PiInterval(Math.PI + angl1);
						lineN.start = GetLinePoint(this.PenInflation() * angl3, angl1, lineN.start);
					}
					// The pen width is already built into lineN, so it is intersected without pen
					// and with both segment ranges checked.
					return lineN.GetStraightIntersectionPoint(line, false, true, ref point);
				}
			}
			return GetStraightIntersectionPoint(line, bUsePen, true, ref point);
		}

		// --- Возвращает точку пересечения линий

		public bool GetStraightIntersectionPoint(AlfaDiagramLineSegmentShape line,
		                                         bool bUsePen, bool bCheckSegments, ref AlfaDPoint point)
		{
			// Each segment becomes an equation a·x + b·y = c: horizontal gives y = Y, vertical
			// gives x = X, otherwise a is minus the slope, b is 1 and c is the y-intercept, e.g.
			// (0,0)-(10,10) gives -x + y = 0.
			double a11, a12, b1;
			if (start.Y == end.Y)
			{
				a11 = 0; a12 = 1; b1 = start.Y;
			}
			else if (start.X == end.X)
			{
				a11 = 1; a12 = 0; b1 = start.X;
			}
			else
			{
				a11 = ((double)start.Y - (double)end.Y) / ((double)end.X - (double)start.X);
				a12 = 1;
				b1 = (((double)end.X * start.Y) - ((double)start.X * end.Y)) / ((double)end.X - (double)start.X);
			}

			double a21, a22, b2;
			if (line.Start.Y == line.End.Y)
			{
				a21 = 0; a22 = 1; b2 = line.Start.Y;
			}
			else if (line.Start.X == line.End.X)
			{
				a21 = 1; a22 = 0; b2 = line.Start.X;
			}
			else
			{
				a21 = ((double)line.Start.Y - line.End.Y) / ((double)line.End.X - line.Start.X);
				a22 = 1;
				b2 = (((double)line.End.X * line.Start.Y) - ((double)line.Start.X * line.End.Y)) / ((double)line.End.X - line.Start.X);
			}

			// Cramer's rule: for (0,0)-(10,10) against the horizontal y = 4, delta is -1 and
			// deltaX is -4, so x = 4, while y is taken from the horizontal line, giving (4,4).
			double delta = a11 * a22 - a21 * a12;
			double deltaX = b1 * a22 - b2 * a12;
			double deltaY = a11 * b2 - a21 * b1;
			if (delta == 0.0)
			{
				// A zero determinant means parallel lines; only when both numerators are also zero
				// do the lines coincide, and then an endpoint of the other segment that lies on
				// this one is reported, Start tried first.
				if ((deltaX == 0.0) && (deltaY == 0.0))
				{
					if (this.Contains(line.Start, false))
					{
						point = line.Start;
						return true;
					}
					if (this.Contains(line.End, false))
					{
						point = line.End;
						return true;
					}
					point = AlfaDPoint.Empty;
					return false;
				}
				else
				{
					point = AlfaDPoint.Empty;
					return false;
				}
			}

			AlfaDPoint pt = new AlfaDPoint(0, 0);
			// Axis-aligned lines give their fixed coordinate directly instead of by division; a
			// general line always has a12 or a22 equal to 1, so the pairs (1,0) and (0,1) match
			// only vertical and horizontal lines.
			if ((a11 == 1) && (a12 == 0))
				pt.X = start.X;
			else if ((a21 == 1) && (a22 == 0))
				pt.X = line.Start.X;
			else
				pt.X = deltaX / delta;
			if ((a11 == 0) && (a12 == 1))
				pt.Y = start.Y;
			else if ((a21 == 0) && (a22 == 1))
				pt.Y = line.Start.Y;
			else
				pt.Y = deltaY / delta;
			// With bCheckSegments the point must lie on both segments under the plain Epsilon
			// tolerance; when false the crossing of the infinite lines is returned.
			if (!bCheckSegments || (this.Contains(pt, false) && line.Contains(pt, false)))
			{
				point = pt;
				return true;
			}
			else
			{
				point = AlfaDPoint.Empty;
				return false;
			}
		}
		

		// --- Add edges to array

		public override void UpdateRectangles(AlfaDRectArray rects)
		{
			// Records the pen-grown box, while OccupiedRectangle reports the bare box.
			rects.Add(GetInflatedBox());
		}
        
		// --- Get occupied rectangle

        public override AlfaDRect OccupiedRectangle()
        {
            return GetBox();
        }
		// --- Shift the shape

		public override void Shift(ref AlfaDSize offset)
		{
			// Both ends move by the same offset, so angle and length stay the same.
			this.start += offset;
			this.end += offset;
		}

		// --- Find common point

		public bool GetCommonPoint(AlfaDiagramLineSegmentShape line, ref AlfaDPoint point)
		{
			// Solves the same equations as GetStraightIntersectionPoint but does not check the
			// crossing point against the segments, so it may lie beyond either one; only the
			// coincident case still calls Contains.
			double a11, a12, b1;
			if (start.Y == end.Y)
			{
				a11 = 0; a12 = 1; b1 = start.Y;
			}
			else if (start.X == end.X)
			{
				a11 = 1; a12 = 0; b1 = start.X;
			}
			else
			{
				a11 = ((double)start.Y - (double)end.Y) / ((double)end.X - (double)start.X);
				a12 = 1;
				b1 = (((double)end.X * start.Y) - ((double)start.X * end.Y)) / ((double)end.X - (double)start.X);
			}

			double a21, a22, b2;
			if (line.Start.Y == line.End.Y)
			{
				a21 = 0; a22 = 1; b2 = line.Start.Y;
			}
			else if (line.Start.X == line.End.X)
			{
				a21 = 1; a22 = 0; b2 = line.Start.X;
			}
			else
			{
				a21 = ((double)line.Start.Y - line.End.Y) / ((double)line.End.X - line.Start.X);
				a22 = 1;
				b2 = (((double)line.End.X * line.Start.Y) - ((double)line.Start.X * line.End.Y)) / ((double)line.End.X - line.Start.X);
			}

			double delta = a11 * a22 - a21 * a12;
			double deltaX = b1 * a22 - b2 * a12;
			double deltaY = a11 * b2 - a21 * b1;
			if (delta == 0.0)
			{
				if ((deltaX == 0.0) && (deltaY == 0.0))
				{
					if (this.Contains(line.Start, false))
					{
						point = line.Start; return true;
					}
					if (this.Contains(line.End, false))
					{
						point = line.End;
						return true;
					}
					point = AlfaDPoint.Empty;
					return false;
				}
				else
				{
					point = AlfaDPoint.Empty;
					return false;
				}
			}

			AlfaDPoint pt = new AlfaDPoint(0, 0);
			if ((a11 == 1) && (a12 == 0))
				pt.X = start.X;
			else if ((a21 == 1) && (a22 == 0))
				pt.X = line.Start.X;
			else
				pt.X = deltaX / delta;
			if ((a11 == 0) && (a12 == 1))
				pt.Y = start.Y;
			else if ((a21 == 0) && (a22 == 1))
				pt.Y = line.Start.Y;
			else
				pt.Y = deltaY / delta;
			point = pt;
			return true;
		}

		// --- Draw the shape

		public override void Draw()
		{
			// Endpoints pass through state.ToDevPoint, so a draw state must be set before drawing;
			// the pen is created for each call and disposed after DrawLines.
			Pen pen = CreatePen();
			Point[] points = new Point[2];
			points[0] = state.ToDevPoint(start);
			points[1] = state.ToDevPoint(end);
			state.Graphics.DrawLines(pen, points);
			pen.Dispose();
		}
	}

}
