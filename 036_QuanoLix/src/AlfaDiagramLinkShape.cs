using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Microsoft.Win32;
using ObveVo;
using ClipperLib;
using System.Collections.Generic;
using System.Linq;

namespace QuanoLix
{
    /// <summary>
    /// Линия, несущая свойства связи.
    /// Для связи может быть определена стрелка в начале и/или в конце.
    /// </summary>
    [Serializable]
    public class AlfaDiagramLinkShape : AlfaDiagramLineShape, IAlfaDiagramLink
    {
        /// <summary>
        /// Chooses how GetStartPoint and GetEndPoint place an end that has a node: Center returns
        /// the node box center as it is, and Border asks the node for the point where the last
        /// segment meets its outline. The Border case falls back to the stored point when the node
        /// finds no crossing.
        /// </summary>
        public enum ConnectionStyle
        {
            /// <summary>
            /// Center is explicitly 0, so default(ConnectionStyle) is Center, while the
            /// LinkConnectionStyle property starts out as Border through its initializer.
            /// </summary>
            Center = 0, Border
        }

        /// <summary>
        /// Стиль присоединения связи к центру присоединяемого узла или на его границе
        /// </summary>
        public ConnectionStyle LinkConnectionStyle { get; set; } = ConnectionStyle.Border;

        /// <summary>
        /// начальный узел линии.
        /// </summary>
        protected AlfaDiagramNodeShape from;
        /// <summary>
        /// конечный узел линии.
        /// </summary>
        protected AlfaDiagramNodeShape to;

        /// <summary>
        /// стрелка на начальном конце линии.
        /// </summary>
        protected AlfaLinkArrow startArrow = new AlfaLinkArrow();
        /// <summary>
        /// стрелка на конечном конце линии.
        /// </summary>
        protected AlfaLinkArrow endArrow = new AlfaLinkArrow();

        /// <summary>
        /// Флаг активности начала линии.
        /// </summary>
        protected bool bStartAreaActive = true;

        /// <summary>
        /// Clipper works on integer coordinates. Device coordinates are multiplied by this factor
        /// on the way in and integer-divided by it on the way out, so device point (12, 7) becomes
        /// IntPoint(12000, 7000) and comes back as (12, 7).
        /// </summary>
        private const long clipLibScale = 1000; // Масштаб для перевода точек из логических координат в координаты библиотеки Clipper

        /// <summary>
        /// A directed segment between two logical points, built only to intersect neighbouring
        /// edges of the offset contours that form a line's outline polygon.
        /// </summary>
        private class AlfaDVector
        {
            internal AlfaDPoint Start { get; set; }
            internal AlfaDPoint End { get; set; }

            /// <summary>
            /// Возвращает точку пересечения векторов
            /// </summary>
            internal bool GetIntersection(AlfaDVector other, out AlfaDPoint intersectionPoint)
            {
                // Each segment is written as the line a·x + b·y = c, with a = ΔY and b = −ΔX of
                // that segment. Ds is the determinant of the resulting 2×2 system, and it is
                // nonzero exactly when the two infinite lines cross at one point.
                double d1a = End.Y - Start.Y;
                double d1b = Start.X - End.X;
                double d2a = other.End.Y - other.Start.Y;
                double d2b = other.Start.X - other.End.X;
                double Ds = d1a * d2b - d2a * d1b;

                // Only an exact zero determinant counts as parallel. Nearly parallel segments
                // still go through the division and can produce a distant crossing, which must
                // then pass the on-both-segments check below.
                if (Math.Abs(Ds) > 0)
                {
                    // c for each line comes from plugging that segment's start point into a·x +
                    // b·y, so the start point is guaranteed to satisfy its own equation.
                    double d1c = d1a * Start.X + d1b * Start.Y;
                    double d2c = d2a * other.Start.X + d2b * other.Start.Y;

                    // Cramer's rule. For (0,0)→(2,2) against (0,2)→(2,0): d1a = 2, d1b = −2, d2a =
                    // −2, d2b = −2, Ds = −8, d1c = 0, d2c = −4. That gives x = (0 − 8)/−8 = 1 and
                    // y = (−8 − 0)/−8 = 1, so the crossing is (1,1).
                    AlfaDPoint ipoint = new AlfaDPoint((d2b * d1c - d1b * d2c) / Ds, (d1a * d2c - d2a * d1c) / Ds);

                    // The crossing of the infinite lines counts only if IsSameOrBetween places it
                    // within both segments. Otherwise the method reports false and returns a
                    // default point, so the caller can fall back to using the segment ends.
                    if (AlfaMath.IsSameOrBetween(ipoint, Start, End) && AlfaMath.IsSameOrBetween(ipoint, other.Start, other.End))
                    {
                        intersectionPoint = ipoint;
                        return true;
                    }
                    else
                    {
                        intersectionPoint = default(AlfaDPoint);
                        return false;
                    }
                }
                else //линии параллельны или совпадают
                {
                    // Нужно выбрать только точку пересечения отрезков. Если их нет, то только одну из них выбрать нельзя.

                    if (AlfaMath.IsSameOrBetween(other.Start, Start, End))
                    {
                        // For parallel or coincident lines there is no single crossing. The
                        // endpoints are tested in the fixed order other.Start, Start, other.End,
                        // End, and the first endpoint lying within the opposite segment is
                        // returned, so overlapping collinear segments yield one end of their
                        // overlap.
                        intersectionPoint = other.Start;
                        return true;
                    }
                    if (AlfaMath.IsSameOrBetween(Start, other.Start, other.End))
                    {
                        intersectionPoint = Start;
                        return true;
                    }
                    if (AlfaMath.IsSameOrBetween(other.End, Start, End))
                    {
                        intersectionPoint = other.End;
                        return true;
                    }
                    if (AlfaMath.IsSameOrBetween(End, other.Start, other.End))
                    {
                        intersectionPoint = End;
                        return true;
                    }

                    // No endpoint of either segment lies within the other, so the parallel
                    // segments share no point and the result is false with a default point.
                    intersectionPoint = default(AlfaDPoint);
                    return false;
                }
            }
        }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public AlfaDiagramLinkShape()
        {
            // New links end with a ColoredTriangle head, which DrawArrow fills in the pen colour.
            // The start arrow keeps whatever style a new AlfaLinkArrow has.
            endArrow.Style = AlfaLinkArrowStyle.ColoredTriangle;
        }

        /// <summary>
        /// Конструктор, создающий объект в привязке к
        /// графическому состоянию.
        /// </summary>
        /// <param name="aState">графическое состояние, в котором рисуется линия.</param>
        public AlfaDiagramLinkShape(AlfaDiagramDrawState aState)
            : base(aState)
        {
            // Same end-arrow default as the parameterless constructor. The state handed to the
            // base class is what every coordinate conversion and drawing call in the class goes
            // through.
            endArrow.Style = AlfaLinkArrowStyle.ColoredTriangle;
        }

        /// <summary>
        /// Конструктор для копирования объекта
        /// </summary>
        /// <param name="aShape">объект диаграммы.</param>
        public AlfaDiagramLinkShape(AlfaDiagramLinkShape aShape)
            : base(aShape as AlfaDiagramLineShape)
        {
            // Arrow settings are copied with Set into this object's own two AlfaLinkArrow
            // instances, so changing an arrow on the copy leaves the source untouched. The node
            // fields below are plain reference assignments, so the copy connects to the very same
            // node objects as the source.
            startArrow.Set(aShape.startArrow);
            endArrow.Set(aShape.endArrow);
            from = aShape.from;
            to = aShape.to;
        }

        /// <summary>
        /// Длины стрелок
        /// </summary>
        public static int[] ArrowLengths => AlfaDiagramLineShape.arrowLengths;

        /// <summary>
        /// Метод возвращает атрибуты пера линии связи.
        /// Как правило, метод используется при приближении диаграммы.
        /// </summary>
        /// <returns> атрибуты пера линии.</returns>
        public virtual PenAttributes GetLinkPenAttr()
        {
            // Virtual hook for the link pen. Hit testing, the border connection points, ArrowAngle
            // and the arrow fills all read the pen through this method, so an override changes
            // their geometry as well as the look.
            return PenAttr;
        }

        /// <summary>
        /// Метод возвращает вид стрелки в начале линии.
        /// Как правило, метод используется при приближении диаграммы.
        /// </summary>
        /// <returns>вид стрелки в начале линии.</returns>
        public virtual AlfaLinkArrow GetLinkStartArrow()
        {
            return startArrow;
        }

        /// <summary>
        /// Метод возвращает вид стрелки в конце линии.
        /// Как правило, метод используется при приближении диаграммы.
        /// </summary>
        /// <returns> вид стрелки в конце линии.</returns>
        public virtual AlfaLinkArrow GetLinkEndArrow()
        {
            return endArrow;
        }

        /// <summary>
        /// Метод возвращает величину утолщения линии в связи
        /// с видом ее атрибутов пера.
        /// Как правило, метод используется при приближении диаграммы.
        /// </summary>
        /// <returns> величина утолщения линии.</returns>
        public virtual double GetLinkPenInflation()
        {
            // The inflation is taken from the penAttr field. It feeds the arrow trim distances,
            // the padding of the covering rectangles, the arrowhead lengths and, doubled, the
            // outline half-width used for the polygon outline.
            return PenInflation(penAttr);
        }

        //- interface IAlfaDiagramLink ---------------------------------------

        /// <summary>
        /// Возвращает стиль стрелки в начале линии
        /// </summary>
        IAlfaLinkArrow IAlfaDiagramLink.StartArrow => startArrow;

        /// <summary>
        /// Возвращает стиль стрелки в конце линии
        /// </summary>
        IAlfaLinkArrow IAlfaDiagramLink.EndArrow => endArrow;

        /// <summary>
        /// Возвращает начальный узел линии
        /// </summary>
        IAlfaDiagramNode IAlfaDiagramLink.From => null;

        /// <summary>
        /// Возвращает конечный узел линии
        /// </summary>
        IAlfaDiagramNode IAlfaDiagramLink.To => null;

        bool IAlfaDiagramLink.ExistsSameConnection()
        {
            return false;
        }

        LinkDecorationArray IAlfaDiagramLink.Decorations { get => null; set { } }


        void IAlfaDiagramLink.SetDecoration(AlfaDecorationPosition aPosition, string aText)
        {

        }
        //- interface IAlfaDiagramLink ---------------------------------------

        /// <summary>
        /// Возвращает вид стрелки в начале линии
        /// </summary>
        public AlfaLinkArrow StartArrow => startArrow;

        /// <summary>
        /// Возвращает вид стрелки в конце линии
        /// </summary>
        public AlfaLinkArrow EndArrow => endArrow;

        /// <summary>
        /// Возвращает или задает начальный узел линии
        /// </summary>
        public AlfaDiagramNodeShape From
        {
            // Assigning a node only stores the reference. Nothing here recomputes points;
            // SetInitialPoints, CalculateConnectionPoints or a CreateLink builder has to be called
            // to rebuild the route.
            get { return from; }
            set { from = value; }
        }

        /// <summary>
        /// Возвращает или задает конечный узел линии
        /// </summary>
        public AlfaDiagramNodeShape To
        {
            // Same as From: the end node is stored without touching points, so the last stored
            // point can lie anywhere relative to the new node until the route is rebuilt.
            get { return to; }
            set { to = value; }
        }

        /// <summary>
        /// Устанавливает активность начала линии
        /// </summary>
        public bool StartAreaActive
        {
            get { return bStartAreaActive; }
            set { bStartAreaActive = value; }
        }

        /// <summary>
        /// Устанавливает начальные точки объекта связи
        /// </summary>
        public void SetInitialPoints()
        {
            // Builds a fresh route from the node centers, each rounded by Round. For example, a
            // from node centered at (50,30) with no to node gives the two points (50,30) and
            // (60,30). When both nodes are null, both points are derived from AlfaDPoint.Empty.
            AlfaDPoint fromPoint = AlfaDPoint.Empty;
            AlfaDPoint toPoint = AlfaDPoint.Empty;

            if (from != null)
            {
                fromPoint = from.Box.Center;
                fromPoint.Round();
            }

            if (to != null)
            {
                toPoint = to.Box.Center;
                toPoint.Round();
            }

            // A missing start node puts the start 10 units left of the end point, and a missing
            // end node puts the end 10 units right of the start point. The order of the two checks
            // means a lone node always yields a horizontal 10-unit stub.
            if (from == null)
            {
                fromPoint = new AlfaDPoint(toPoint.X - 10, toPoint.Y);
            }

            if (to == null)
            {
                toPoint = new AlfaDPoint(fromPoint.X + 10, fromPoint.Y);
            }

            // Any previous route, including user-added bends, is discarded, and the list is
            // refilled in order from the start point to the end point.
            points.Clear();
            points.Add(fromPoint);

            // A link from a node to itself gets a loop over its top-right corner. For a box
            // centered at (50,30) with Top 10 and Right 80, the route is (50,30) → (50,0) → (90,0)
            // → (90,30) → (50,30).
            if (from != null && to != null && (Object)from == (Object)to)
            {
                AlfaDPoint point = new AlfaDPoint(fromPoint.X, from.Box.Top - 10);
                points.Add(point);
                point = new AlfaDPoint(from.Box.Right + 10, point.Y);
                points.Add(point);
                point = new AlfaDPoint(point.X, toPoint.Y);
                points.Add(point);
            }

            points.Add(toPoint);
        }

        override public void GetActiveAreas(ref Rectangle devClipRect, AlfaItemActiveAreaArray areas)
        {
            // Without a drawing state there is nothing to draw into, so no active area is
            // produced.
            if (state == null)
            {
                return;
            }
            // activeRef takes precedence over objRef. When both are empty, the link is not
            // interactive and no area is added.
            AlfaReference reference = activeRef;

            if (reference.IsEmpty)
            {
                reference = objRef;
            }

            if (reference.IsEmpty)
            {
                return;
            }

            // The active shape is the line drawn with a pen 2 units wider and transparent, so it
            // follows arrowheads and rounded corners exactly. The current pen and Graphics are
            // saved so they can be put back afterwards.
            PenAttributes savedPenAttr = PenAttr;
            AlfaGraphics savedGraphics = state.Graphics;
            PenAttributes activePenAttr = new PenAttributes(savedPenAttr);
            activePenAttr.Width += 2f;
            activePenAttr.Color = Color.Transparent;

            // PenAttr and state.Graphics are swapped for the duration of one Draw call. Holding
            // the lock on the shared state object keeps any other code that locks the same object
            // from drawing through the temporary SVG Graphics meanwhile.
            lock (state)
            {
                // Линия рисуется утолщенным прозрачным пером в SVG, полученные элементы образуют активную область
                AlfaSvgGraphics svgGraphics = new AlfaSvgGraphics(int.MaxValue, int.MaxValue);
                try
                {
                    PenAttr = activePenAttr;
                    state.Graphics = new AlfaGraphics(svgGraphics);
                    // Draw runs its normal path, arrows included, but the output lands in
                    // svgGraphics as elements instead of pixels.
                    Draw();

                    AlfaSvgElement group = new AlfaSvgElement("g");
                    RectangleF? bounds = null;
                    foreach (AlfaSvgElement element in svgGraphics.Elements)
                    {
                        // Only geometry is kept. Dropping the dash pattern makes a dashed link
                        // clickable along its whole length instead of only on its dashes, and
                        // dropping fill and stroke lets the consumer style the area itself.
                        element.Attributes.Remove("fill");
                        element.Attributes.Remove("stroke");
                        element.Attributes.Remove("stroke-dasharray");
                        group.Children.Add(element);
                        // The bounds of all elements are merged, with the first element seeding
                        // the union, to get one rectangle enclosing the whole shape.
                        bounds = bounds.HasValue ? RectangleF.Union(bounds.Value, element.Bounds) : element.Bounds;
                    }

                    // With no elements the rectangle is empty. The rounding grows outward at the
                    // origin, for example bounds (10.4, 20.6, 30.2, 5.1) become Rectangle(10, 20,
                    // 31, 6).
                    RectangleF boundsRect = bounds ?? RectangleF.Empty;
                    Rectangle areaRect = new Rectangle(
                        (int)Math.Floor(boundsRect.X),
                        (int)Math.Floor(boundsRect.Y),
                        (int)Math.Ceiling(boundsRect.Width),
                        (int)Math.Ceiling(boundsRect.Height));

                    // A single SvgShape area carries the whole group. Rect is only its enclosing
                    // box, while the group holds the precise outline.
                    areas.Add(new AlfaItemActiveArea()
                    {
                        Name = designName,
                        Reference = objRef,
                        Image = toolTip,
                        Submit = bSubmit,
                        Shape = ItemAreaShape.SvgShape,
                        SvgControl = group,
                        Rect = areaRect,
                        NavigationUrl = NavigationUrl,
                    });
                }
                finally
                {
                    // Runs even if Draw throws, so the link never keeps the widened transparent
                    // pen and the state never keeps the SVG Graphics. The SVG surface is disposed
                    // here as well.
                    PenAttr = savedPenAttr;
                    state.Graphics = savedGraphics;
                    svgGraphics.Dispose();
                }
            }
		}

		/// <summary>
		/// Half-width of the outline polygon built around the line, equal to twice the pen
		/// inflation on each side of the centerline.
		/// </summary>
		private double _activeLineShadowWidth => GetLinkPenInflation() * 2;
		
		private IEnumerable<AlfaItemActiveArea> GetLineActiveAreas(Rectangle clipDevRect, AlfaReference aRef)
		{
			// Builds a polygon around the drawn polyline and returns one Polygon area for each
			// piece that lies inside clipDevRect. The ends are first pulled back to the arrow trim
			// points, just as Draw does, so the arrowheads are not part of the polygon.
			var startPoint = GetStartPoint(true);
		    var endPoint = GetEndPoint(true);

		    var startArrow = GetLinkStartArrow();
		    var endArrow = GetLinkEndArrow();
		    var startPoint2 = GetArrowPoint(startArrow, startPoint, points[1]);
		    var endPoint2 = GetArrowPoint(endArrow, endPoint, points[points.Count - 2]);

		    // Drawn polyline: the trimmed start, every interior point, then the trimmed end. Four
		    // stored points p0..p3 become [startPoint2, p1, p2, endPoint2].
		    var dlinePoints = new[] { startPoint2 }.Concat(points.Cast<AlfaDPoint>().Skip(1).Take(points.Count - 2)).Append(endPoint2).ToArray();

			// Контуры по обе стороны линии, смещенные на ширину тени; в изломах берутся пересечения контуров соседних сегментов
			var outerContour = new List<AlfaDPoint>();
			// The inner contour runs at −shadow and the outer one at +shadow from each segment. At
			// each bend the contours of the two adjacent segments are joined where they intersect.
			var innerContour = new List<AlfaDPoint>();

			AlfaDPoint segmentStart = AlfaDPoint.Empty, segmentEnd = AlfaDPoint.Empty;
			AlfaDSize segmentShadow = AlfaDSize.Empty;
			// Finds the first segment of nonzero length, since a zero-length segment has no
			// direction to offset along, and starts both contours at that segment's start.
			var ipoint = 1;
			for (; ipoint < dlinePoints.Length; ipoint++)
			{
                segmentStart = dlinePoints[ipoint - 1];
                segmentEnd = dlinePoints[ipoint];
                if (GetShadowSize(segmentStart, segmentEnd, out segmentShadow)) // Первый сегмент ненулевой длины
				{
					innerContour.Add(segmentStart - segmentShadow);
					outerContour.Add(segmentStart + segmentShadow);
					break;
				}
			}

			// These defaults close the polygon correctly when the line has only one usable
			// segment, because the second loop then does no work.
			var lastPoint = segmentEnd;
			var lastShadowSize = segmentShadow;
			// Moves past the segment just used. If the first loop found no usable segment, the
			// index goes beyond the array and the second loop is skipped.
			ipoint++;

			for (; ipoint < dlinePoints.Length; ipoint++)
			{
				var nextStart = dlinePoints[ipoint - 1];
				lastPoint = dlinePoints[ipoint];

				// Zero-length segments are skipped, so the previous segment stays the one that the
				// next bend is joined to.
				if (!GetShadowSize(nextStart, lastPoint, out lastShadowSize)) continue; // Пропускаем сегменты нулевой длины

                // The inner offset edges of the previous and current segments are intersected to
                // get the bend's corner point, so the contour turns at one vertex instead of
                // overlapping itself.
                var vector1 = new AlfaDVector { Start = segmentStart - segmentShadow, End = segmentEnd - segmentShadow }; // Внутренний контур предыдущего сегмента
                var vector2 = new AlfaDVector { Start = nextStart - lastShadowSize, End = lastPoint - lastShadowSize }; // Внутренний контур текущего сегмента

                if (vector1.GetIntersection(vector2, out var ipoint1))
                {
					innerContour.Add(ipoint1);
				}
				else // Если нет пересечения добавляем концы линий
				{
					// When the inner edges do not meet, for example at a reflex bend, both edge
					// ends are kept, which leaves a bevel instead of a sharp corner.
					innerContour.Add(vector1.End);
					innerContour.Add(vector2.Start);
				}

                var vector3 = new AlfaDVector { Start = segmentStart + segmentShadow, End = segmentEnd + segmentShadow }; // Внешний контур предыдущего сегмента
                var vector4 = new AlfaDVector { Start = nextStart + lastShadowSize, End = lastPoint + lastShadowSize }; // Внешний контур текущего сегмента
                if (vector3.GetIntersection(vector4, out var opoint1))
                {
                    outerContour.Add(opoint1);
                }
                else
                {
                    // Added in reverse order, vector4.Start then vector3.End, because the whole
                    // outer contour is reversed before use. After the reversal they read in travel
                    // order.
                    outerContour.Add(vector4.Start);
                    outerContour.Add(vector3.End);
                }

                // The current segment becomes the previous one for the next bend.
                segmentStart = nextStart;
				segmentEnd = lastPoint;
				segmentShadow = lastShadowSize;
			}

			// Both contours are closed at the last point, offset by the last usable segment's
			// shadow.
			innerContour.Add(lastPoint - lastShadowSize);
			outerContour.Add(lastPoint + lastShadowSize);

			var clipper = new Clipper();

            // The inner contour runs forward and the reversed outer contour runs back, so joining
            // them gives one closed ring around the line.
            outerContour.Reverse();

            // Points go logical → device through state.ToDevPoint, then are scaled for Clipper.
            // The clip rectangle below is already in device coordinates.
            var path = innerContour.Concat(outerContour).Select(p => ToIntPoint(p)).ToList();
			clipper.AddPath(path, PolyType.ptSubject, true);

			// Corners of the device clip rectangle, listed Left-Top, Left-Bottom, Right-Bottom,
			// Right-Top, in the same scaled units as the subject path.
			List<IntPoint> c = new List<IntPoint>
			{
			    FromDevToIntPoint(clipDevRect.Left, clipDevRect.Top),
			    FromDevToIntPoint(clipDevRect.Left, clipDevRect.Bottom),
			    FromDevToIntPoint(clipDevRect.Right, clipDevRect.Bottom),
			    FromDevToIntPoint(clipDevRect.Right, clipDevRect.Top),
			};

			clipper.AddPath(c, PolyType.ptClip, true);
			var solution = new List<List<IntPoint>>();
			// The ring is intersected with the clip rectangle under nonzero fill, so a
			// self-overlapping outline at sharp bends still counts as inside. Each resulting
			// polygon becomes one active area.
			clipper.Execute(ClipType.ctIntersection, solution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
			// Coords is a flat x, y, x, y list of device integers produced by FromIntPointToSeq;
			// for example IntPoint(12000, 7000) contributes 12 and 7.
			return solution.Select(cr => new AlfaItemActiveArea()
			{
				Coords = cr.SelectMany(FromIntPointToSeq).ToArray(),
				Reference = aRef,
				Shape = ItemAreaShape.Polygon,
				Image = toolTip,
				Submit = bSubmit,
				NavigationUrl = NavigationUrl,
				Name = designName,
			});
		}
		
		/// <summary>
		/// Возвращает в оконных координатах размер тени
		/// </summary>
		/// <param name="p1">координаты точки 1</param>
		/// <param name="p2">координаты точки 2</param>
		/// <param name="shadowSize">размер тени</param>
		/// <returns></returns>
		private bool GetShadowSize(AlfaDPoint p1, AlfaDPoint p2, out AlfaDSize shadowSize)
		{
			// Returns the perpendicular offset of length shadowWidth for the segment p1→p2. With
			// Dx = 3, Dy = 4 and shadowWidth w: L = 5 and τ = w/5, giving yShadow = 4w/5 and
			// xShadow = −3w/5. The offset's length is then w.
			var shadowWidth = _activeLineShadowWidth;
			var Dy = p2.Y - p1.Y;
			var Dx = p2.X - p1.X;

			double yShadow, xShadow;
			// For a segment with a horizontal component, the offset is scaled by τ = shadowWidth /
			// L. The epsilon test guards the division against a length that underflows to zero.
			if (Math.Abs(Dx) > 0)
			{
				var L = Math.Sqrt(Dx * Dx + Dy * Dy);
				if(L <= double.Epsilon)
				{
					shadowSize = default(AlfaDSize);
					return false;
				}

				var Tau = shadowWidth / L;
				// Math.Sign(v) * Math.Abs(v) equals v, so these lines reduce to yShadow = Dy·τ and
				// xShadow = −Dx·τ.
				yShadow = Math.Sign(Dy) * Math.Abs(Dy) * Tau;
				xShadow = -Math.Sign(Dx) * Math.Abs(Dx) * Tau;
			}
			else if (Math.Abs(Dy) > 0)
			{
				// For a vertical segment the general formula would give (±shadowWidth, 0), and
				// this branch produces the same result without the square root.
				yShadow = shadowWidth * Math.Sign(Dy);
				xShadow = 0;
			}
			else
			{
				// p1 equals p2. There is no direction, so the caller is told to skip the segment.
				shadowSize = default(AlfaDSize);
				return false;
			}

			// The values are passed in the order (yShadow, xShadow), i.e. (Dy·τ, −Dx·τ), which is
			// orthogonal to (Dx, Dy).
			shadowSize = new AlfaDSize(yShadow, xShadow);
			return true;
		}
		/// <summary>
		/// Переводит из логических координат в координаты библиотеки Clipper
		/// </summary>
		/// <param name="x">Координата точки по оси Ox</param>
		/// <param name="y">Координата точки по оси Oy</param>
		/// <returns></returns>
		private IntPoint ToIntPoint(double x, double y) 
		{
			// Converts a logical point to device coordinates through the drawing state and then
			// scales it for Clipper, so it requires state to be set.
			var p = state.ToDevPoint(new AlfaDPoint(x, y));
			return new IntPoint(p.X * clipLibScale, p.Y * clipLibScale);
		}
		private IntPoint ToIntPoint(AlfaDPoint p)
		{
			return ToIntPoint(p.X, p.Y);
		}

		private static IntPoint FromDevToIntPoint(int x, int y) // Перевод оконных координат в координаты библиотеки Clipper
		{
			// Device coordinates are already integral, so they are only scaled. This keeps the
			// clip rectangle in the same units as the converted line outline.
			return new IntPoint(x * clipLibScale, y * clipLibScale);
		}

		private IEnumerable<int> FromIntPointToSeq(IntPoint p)
		{
			// Integer division truncates toward zero, so 12999 maps back to 12 and −12999 maps
			// back to −12.
			yield return (int)(p.X / clipLibScale);
			yield return (int)(p.Y / clipLibScale);
		}

		/// <summary>
		/// Метод возвращает область для навигации иногда
		/// существенно отличающиеся от интерактивной области
		/// (например, для линии с семантической точки зрения важен 
		/// только конец линии).
		/// </summary>
		/// <returns>область для навигации</returns>
		public override AlfaItemActiveArea GetSemanticArea()
        {
            // Returns an area covering only the end arrowhead, or null when there is no state, no
            // reference, or the arrow covers zero device pixels.
            AlfaItemActiveArea area = null;
            if (state != null)
            {
                AlfaReference reference = activeRef;
                if (reference.IsEmpty)
                {
                    reference = objRef;
                }

                if (!reference.IsEmpty)
                {
                    AlfaDRect dRect;
                    Rectangle devRect;
                    AlfaLinkArrow endArrow = GetLinkEndArrow();
                    AlfaLinkArrowStyle curStyle = endArrow.Style;
                    // GetLinkEndArrow returns the link's own end-arrow object here, so its style
                    // is changed in place to Angle. Without that, LinkArrowRectangle would return
                    // an empty rectangle for a None arrow. The original style is put back right
                    // after the rectangle is computed.
                    if (endArrow.Style == AlfaLinkArrowStyle.None)
                    {
                        endArrow.Style = AlfaLinkArrowStyle.Angle;
                    }
                    dRect = LinkEndRectangle();
                    endArrow.Style = curStyle;
                    devRect = state.ToDevRect(dRect);
                    // A degenerate device rectangle yields no area, and null is returned.
                    if (devRect.Width > 0 && devRect.Height > 0)
                    {
                        area = new AlfaItemActiveArea(devRect, objRef, toolTip, bSubmit);
                        area.Name = designName;
                        area.NavigationUrl = navigationUrl;
                    }
                }
            }
            return area;
        }

        /// <summary>
        /// Метод считывает из потока xml все атрибуты,
        /// соответствующие рассматриваемому объекту диаграммы.
        /// </summary>
        /// <param name="reader">объект, поддерживающий чтение из потока xml.</param>
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);
        }

        /// <summary>
        /// Метод записывает в поток xml все атрибуты,
        /// соответствующие рассматриваемому объекту диаграммы.
        /// </summary>
        /// <param name="writer">объект, поддерживающий запись в поток xml.</param>
        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
        }

        /// <summary>
        /// Метод считывает из потока xml все дочерние xml-элементы,
        /// соответствующие рассматриваемому объекту диаграммы.
        /// </summary>
        /// <param name="reader">объект, поддерживающий чтение из потока xml.</param>
        protected override void ReadXmlElement(XmlReader reader)
        {
            // After the base class reads its own elements, a StartArrow or EndArrow element fills
            // the matching arrow from its attributes. For any other element name, only the
            // skipping below takes place.
            base.ReadXmlElement(reader);
            if (reader.Name == "StartArrow")
            {
                startArrow.ReadXmlAttributes(reader);
            }
            else if (reader.Name == "EndArrow")
            {
                endArrow.ReadXmlAttributes(reader);
            }
            // An empty element has no end tag to look for, so the reader is already positioned
            // past it.
            if (reader.IsEmptyElement)
            {
                return;
            }
            // Skips forward to the closing tag of a StartArrow or EndArrow. Any content inside the
            // arrow element is ignored, because arrows are stored entirely in attributes.
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.EndElement) && (
                    (reader.Name == "StartArrow") ||
                    (reader.Name == "EndArrow")))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Метод записывает в поток xml все дочерние xml-элементы,
        /// соответствующие рассматриваемому объекту диаграммы.
        /// </summary>
        /// <param name="writer">объект, поддерживающий запись в поток xml.</param>
        protected override void WriteXmlElements(AlfaXmlWriter writer)
        {
            base.WriteXmlElements(writer);

            // Element names must stay identical to those tested in ReadXmlElement, otherwise saved
            // arrows read back as defaults.
            writer.WriteStartElement("StartArrow");
            startArrow.WriteXmlAttributes(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("EndArrow");
            endArrow.WriteXmlAttributes(writer);
            writer.WriteEndElement();
        }

        //--------------------------- Работа с буфером -----------------

        /// <summary>
        /// Метод возвращает копию объекта.
        /// </summary>
        /// <returns>копия текущего объекта.</returns>
        public override Object Clone()
        {
            // Copy constructor first, so arrows are copied and the same nodes are shared, then
            // CloneObjects runs on the copy.
            AlfaDiagramLinkShape clon = new AlfaDiagramLinkShape(this);
            clon.CloneObjects();
            return clon;
        }

        /// <summary>
        /// Метод возвращает угол раствора стрелки в зависимости от толщины пера.
        /// </summary>
        /// <returns>угол раствора стрелки в градусах.</returns>
        public double ArrowAngle()
        {
            // Half-opening of the arrowhead in degrees, growing with the pen width. A 1-unit pen
            // gives 13 + 1.5 = 14.5°, a 2-unit pen gives 16°, and a missing pen is treated as
            // width 1.
            double width = 1;
            PenAttributes attr = GetLinkPenAttr();
            if (attr != null)
            {
                width = attr.Width;
            }
            return 13.0 + 3.0 * width / 2.0;
        }


        /// <summary>
        /// Метод записывает данные объекта в буфер.
        /// Используется для реализации механизма буферизации объекта.
        /// </summary>
        /// <param name="buffer">буфер, в который записываются данные объекта.</param>
        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);
            // Marker value written between the base data and the arrows. GetFromBuffer reads and
            // discards one int at this same position, so the start-arrow then end-arrow order has
            // to match on both sides.
            int dataIndex = 500;
            buffer.Put(dataIndex);
            startArrow.PutIntoBuffer(buffer);
            endArrow.PutIntoBuffer(buffer);
        }

        /// <summary>
        /// Метод считывает данные объекта из буфера.
        /// Используется для реализации механизма буферизации объекта.
        /// </summary>
        /// <param name="buffer">буфер, из которого считываются данные объекта.</param>
        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);
            // Consumes the marker written by PutIntoBuffer without checking it, then reads the
            // arrows in the order they were written.
            buffer.GetInt();
            startArrow.GetFromBuffer(buffer);
            endArrow.GetFromBuffer(buffer);
        }
        //----------------------------- Точки пересечения -------------

        /// <summary>
        /// Метод возвращает координаты точки пересечения линии с отрезком.
        /// </summary>
        /// <param name="line">отрезок, пересечение с которым должна определить линия.</param>
        /// <param name="bUsePen">использовать или нет толщину пера при определении пересечения.</param>
        /// <param name="point">координаты точки пересечения.</param>
        /// <returns>
        /// флаг, показывающий есть пересечение или нет.
        /// </returns>
        public override Boolean GetIntersectionPoint(AlfaDiagramLineSegmentShape line,
            Boolean bUsePen, ref AlfaDPoint point)
        {
            // Intersects the given segment with each segment of the link and keeps the crossing
            // closest to line.Start. The first and last segments use the border-adjusted start and
            // end points instead of the stored ones.
            AlfaDPoint intPoint = AlfaDPoint.Empty;
            AlfaDPoint minPoint = AlfaDPoint.Empty;
            Double minDist = Double.MaxValue;
            Double dist = 0;
            Int32 count = points.Count;

            AlfaDPoint startPoint = GetStartPoint(bUsePen);
            AlfaDPoint endPoint = GetEndPoint(bUsePen);

            AlfaDiagramLineSegmentShape shape = new AlfaDiagramLineSegmentShape(state);
            shape.PenAttr = GetLinkPenAttr();
            // Segment i runs from points[i] to points[i + 1], except that the first one starts at
            // startPoint and the last one ends at endPoint. With only two points, both
            // replacements apply to the single segment.
            for (int i = 0; i < (count - 1); i++)
            {
                if (i == 0)
                {
                    if (count == 2)
                    {
                        shape.Start = startPoint;
                        shape.End = endPoint;
                    }
                    else
                    {
                        shape.Start = startPoint;
                        shape.End = points[1];
                    }
                }

                else if (i == (count - 2))
                {
                    shape.Start = points[i];
                    shape.End = endPoint;
                }
                else
                {
                    shape.Start = points[i];
                    shape.End = points[i + 1];
                }

                // Distance is measured from line.Start, so when the segment crosses a bent link
                // several times, the crossing nearest the segment's own start wins.
                if (shape.GetIntersectionPoint(line, bUsePen, ref intPoint))
                {
                    dist = SegmentLength(line.Start, intPoint);
                    if (dist < minDist)
                    {
                        minPoint = intPoint;
                        minDist = dist;
                    }
                }
            }

            // MaxValue is the "none found" sentinel. The ref point is changed only on success.
            if (minDist < Double.MaxValue)
            {
                point = minPoint;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Метод определяет, попадает ли указываемая точка в линию.
        /// </summary>
        /// <param name="point">указываемая точка.</param>
        /// <param name="bUsePen">учитывать до конца границ толщину линии или нет.</param>
        /// <returns>флаг, показывающий, попадает ли точка в линию или нет.</returns>
        public override bool Contains(AlfaDPoint point, Boolean bUsePen)
        {
            // Uses the same segment decomposition as GetIntersectionPoint. The ends here are taken
            // without pen adjustment, while bUsePen still controls how thick each segment counts
            // for the test.
            AlfaDiagramLineSegmentShape shape = new AlfaDiagramLineSegmentShape(state);
            shape.PenAttr = GetLinkPenAttr();
            Int32 count = points.Count;

            AlfaDPoint startPoint = GetStartPoint(false);
            AlfaDPoint endPoint = GetEndPoint(false);

            for (int i = 0; i < (count - 1); i++)
            {
                if (i == 0)
                {
                    if (count == 2)
                    {
                        shape.Start = startPoint;
                        shape.End = endPoint;
                    }
                    else
                    {
                        shape.Start = startPoint;
                        shape.End = points[1];
                    }
                }
                else if (i == (count - 2))
                {
                    shape.Start = points[i];
                    shape.End = endPoint;
                }
                else
                {
                    shape.Start = points[i];
                    shape.End = points[i + 1];
                }

                // Stops at the first segment that contains the point; the arrowheads themselves
                // are not tested.
                if (shape.Contains(point, bUsePen))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Метод обновляет координаты прямоугольников, покрывающих линию связи.
        /// </summary>
        /// <param name="rects">массив обновляемых прямоугольников.</param>
        public override void UpdateRectangles(AlfaDRectArray rects)
        {
            // Толщина объекта
            double inflation = GetLinkPenInflation();

            // One rectangle per stored segment, normalised so Left ≤ Right, and padded by the pen
            // inflation on all sides. These use the raw points, not the border-adjusted ends.
            AlfaDRect rect;

            for (int i = 0; i < points.Count; i++)
            {
                if (i != (points.Count - 1))
                {
                    rect = new AlfaDRect(points[i], points[i + 1]);
                    rect.Normalize();
                    rect.Inflate(inflation, inflation);
                    rects.Add(rect);
                }
            }

            // Для стрелки в начале
            rect = LinkStartRectangle();
            // LinkArrowRectangle returns Empty for a None arrow, so links without arrowheads add
            // only the segment rectangles.
            if (!rect.IsEmpty)
            {
                rects.Add(rect);
            }

            // Для стрелки в конце
            rect = LinkEndRectangle();
            if (!rect.IsEmpty)
            {
                rects.Add(rect);
            }
        }

        /// <summary>
        /// Метод обновляет координаты прямоугольника для начала линии.
        /// </summary>
        /// <param name="rects">массив обновляемых прямоугольников.</param>
        public void StartUpdateRectangles(AlfaDRectArray rects)
        {
            // Толщина объекта
            double inflation = GetLinkPenInflation();

            AlfaDRect rect;
            // Only the first stored segment is covered, which needs at least two points. This is
            // paired with the start arrow's rectangle.
            rect = new AlfaDRect(points[0], points[1]); // Отрезок
            rect.Normalize();
            rect.Inflate(inflation, inflation);
            rects.Add(rect);

            // Для стрелки в начале
            rect = LinkStartRectangle();
            if (!rect.IsEmpty)
            {
                rects.Add(rect);
            }
        }

        /// <summary>
        /// Метод обновляет координаты прямоугольника для конца линии.
        /// </summary>
        /// <param name="rects">массив обновляемых прямоугольников.</param>
        public void EndUpdateRectangles(AlfaDRectArray rects)
        {
            // Толщина объекта
            double inflation = GetLinkPenInflation();

            AlfaDRect rect;
            // Only the last stored segment is covered, plus the end arrow's rectangle.
            rect = new AlfaDRect(points[points.Count - 2], points[points.Count - 1]);
            rect.Normalize();
            rect.Inflate(inflation, inflation);
            rects.Add(rect);

            // Для стрелки в конце
            rect = LinkEndRectangle();
            if (!rect.IsEmpty)
            {
                rects.Add(rect);
            }
        }

        /// <summary>
        /// Позволяет определить исходную точку для линии связи (например, при прорисовке
        /// линии будет использовать эту точку). Если связь определена между узлами, то начальной
        /// точкой линии будет являться центр первого узла.
        /// </summary>
        /// <param name="bUsePen">используется ли перо</param>
        /// <returns>начальная точка</returns>
        public override AlfaDPoint GetStartPoint(Boolean bUsePen)
        {
            // Without a start node, the first stored point is used as it is.
            AlfaDPoint start = AlfaDPoint.Empty;

            if (from != null)
            {
                // In Center style, the box center is returned directly, unrounded and without
                // consulting the node's outline.
                if (LinkConnectionStyle == ConnectionStyle.Center)
                {
                    return from.Box.Center;
                }

                // The probe segment runs from points[1] into points[0], pointing into the node, so
                // GetConnectionPoint can find where the first segment crosses the node's border.
                AlfaDiagramLineSegmentShape shape = new AlfaDiagramLineSegmentShape(state);
                shape.PenAttr = GetLinkPenAttr();
                shape.Start = points[1];
                shape.End = points[0];

                // If the node reports no crossing, for example when points[1] is also inside it,
                // the stored start point is kept.
                if (!from.GetConnectionPoint(shape, bUsePen, ref start))
                {
                    start = points[0];
                }
            }
            else
            {
                start = points[0];
            }
            return start;
        }

        /// <summary>
        /// Позволяет определить конечную точку для линии связи (например, при прорисовке
        /// линии будет использовать эту точку). Если связь определена между узлами, то конечной
        /// точкой линии будет являться центр второго узла.
        /// </summary>
        /// <param name="bUsePen">используется ли перо</param>
        /// <returns>конечная точка</returns>
        public override AlfaDPoint GetEndPoint(Boolean bUsePen)
        {
            // Mirrors GetStartPoint: the probe runs from the second-to-last point to the last one,
            // pointing into the end node.
            AlfaDPoint end = AlfaDPoint.Empty;

            if (to != null)
            {
                if (LinkConnectionStyle == ConnectionStyle.Center)
                {
                    return to.Box.Center;
                }

                AlfaDiagramLineSegmentShape shape = new AlfaDiagramLineSegmentShape(state);
                shape.PenAttr = GetLinkPenAttr();
                shape.Start = points[points.Count - 2];
                shape.End = points[points.Count - 1];

                if (!to.GetConnectionPoint(shape, bUsePen, ref end))
                {
                    end = points[points.Count - 1];
                }
            }
            else
            {
                end = points[points.Count - 1];
            }
            return end;
        }

        /// <summary>
        /// Метод используется в прорисовке линии для определения точек.
        /// </summary>
        /// <param name="bUsePen">используется ли перо</param>
        public void CalculateConnectionPoints(Boolean bUsePen)
        {
            // With fewer than two points there is no segment to clip, so the route is left
            // unchanged.
            if (points.Count < 2)
            {
                return;
            }

            AlfaDPoint startPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];

            Int32 startIndex = 0;
            Int32 endIndex = points.Count - 2;

            if (from != null)
            {
                AlfaDiagramLineSegmentShape shape = new AlfaDiagramLineSegmentShape(state);
                shape.PenAttr = GetLinkPenAttr();
                // Walks forward until a segment, probed from its far end back toward its near end,
                // meets the start node's border. startIndex ends on that segment, and every point
                // before it lies inside or behind the node.
                for (; startIndex < (points.Count - 1); startIndex++)
                {
                    shape.Start = points[startIndex + 1];
                    shape.End = points[startIndex];
                    AlfaDPoint point = AlfaDPoint.Empty;
                    if (from.GetConnectionPoint(shape, bUsePen, ref point))
                    {
                        startPoint = point;
                        break;
                    }
                }
            }

            if (to != null)
            {
                AlfaDiagramLineSegmentShape shape = new AlfaDiagramLineSegmentShape(state);
                shape.PenAttr = GetLinkPenAttr();
                // Walks backward from the last segment but never below startIndex, so the end clip
                // cannot land before the start clip.
                for (; endIndex >= startIndex; endIndex--)
                {
                    shape.Start = points[endIndex];
                    shape.End = points[endIndex + 1];
                    AlfaDPoint point = AlfaDPoint.Empty;
                    if (to.GetConnectionPoint(shape, bUsePen, ref point))
                    {
                        endPoint = point;
                        break;
                    }
                }
            }

            // Rebuilds the route. With five points, start clipped on segment 1 and end clipped on
            // segment 3, count = 2 and the result is [startPoint, p2, p3, endPoint], dropping p0,
            // p1 and p4.
            Int32 count = endIndex - startIndex;
            AlfaDPointArray newPoints = new AlfaDPointArray(count + 2);
            newPoints.Add(startPoint);
            if (count > 0)
            {
                newPoints.AddRange(points.GetRange(startIndex + 1, endIndex - startIndex));
            }
            newPoints.Add(endPoint);
            // points now refers to a new array. Any code holding the old list reference keeps the
            // unclipped route.
            points = newPoints;
        }

        /// <summary>
        /// Возвращает координату точки стрелки
        /// </summary>
        /// <param name="arrow">стрелка</param>
        /// <param name="fromPoint">координаты начальной точки стрелки</param>
        /// <param name="toPoint">координаты конечной точки стрелки</param>
        /// <param name="anArrowLen">длина стрелки</param>
        /// <param name="aPenInflation">определяет смещение линии</param>
        /// <returns>
        /// координата начальной точки стрелки
        /// </returns>
        public AlfaDPoint GetArrowPoint(
            AlfaLinkArrow arrow,
            AlfaDPoint fromPoint,
            AlfaDPoint toPoint,
            int anArrowLen,
            double aPenInflation)
        {
            // Returns where the stroke should stop so that it does not show past the arrowhead at
            // fromPoint. toPoint only supplies the direction. This overload takes the arrow length
            // and pen inflation from the caller.
            AlfaDPoint arrowPoint = new AlfaDPoint(0, 0);

            // Длины в оконных координатах
            // Вычисляем длину линии  и определяем основные переменные
            double ang = LineAngle(ref fromPoint, ref toPoint);
            double len;
            switch (arrow.Style)
            {
                // With no arrow, the stroke runs all the way to the end point.
                case AlfaLinkArrowStyle.None:
                    {
                        arrowPoint = fromPoint;
                        break;
                    }
                case AlfaLinkArrowStyle.Angle:
                    {
                        // For an open arrowhead, the stroke stops inflation / sin(ArrowAngle) back
                        // from the tip, roughly where the two wing strokes separate. With
                        // inflation 1 and a 14.5° angle, that is about 1 / 0.25 ≈ 4 units.
                        arrowPoint = GetLinePoint(aPenInflation / Math.Sin(DegreesToRadians(ArrowAngle())),
                            ang, fromPoint);
                        break;
                    }
                case AlfaLinkArrowStyle.LeftAngle:
                case AlfaLinkArrowStyle.RightAngle:
                    {
                        // Half arrows have only one wing, so the line itself forms the other edge;
                        // the trim distance is doubled.
                        arrowPoint = GetLinePoint(aPenInflation * 2 / Math.Sin(DegreesToRadians(ArrowAngle())),
                            ang, fromPoint);
                        break;
                    }
                case AlfaLinkArrowStyle.Circle:
                case AlfaLinkArrowStyle.Square:
                case AlfaLinkArrowStyle.RelationOneToN:
                    {
                        // Circles, squares and the one-to-N bar are drawn over the end point, so
                        // the stroke keeps its full length.
                        arrowPoint = fromPoint;
                        break;
                    }
                case AlfaLinkArrowStyle.Rhomb:
                case AlfaLinkArrowStyle.ColoredRhomb:
                    {
                        // A diamond reaches 2·len back from the tip, so the stroke stops at its
                        // far corner.
                        len = aPenInflation + anArrowLen * 2;   // отклонение плюс длина стрелки
                        AlfaDPoint tmpPoint0 = GetLinePoint(len, ang, fromPoint);
                        // On an axis-aligned line, the off-axis coordinate is snapped back to
                        // fromPoint's value, so rounding in the angle calculation cannot leave the
                        // trim point slightly off the line.
                        if (fromPoint.X == toPoint.X)
                        {
                            tmpPoint0.X = fromPoint.X;
                        }
                        if (fromPoint.Y == toPoint.Y)
                        {
                            tmpPoint0.Y = fromPoint.Y;
                        }
                        arrowPoint = tmpPoint0;
                        break;
                    }
                default:
                    {
                        // Triangles stop at their base: inflation plus arrow length back from the
                        // tip.
                        len = aPenInflation + anArrowLen;    // отклонение плюс длина стрелки
                        if (arrow.Style == AlfaLinkArrowStyle.ArrowedTriangle || arrow.Style == AlfaLinkArrowStyle.ColoredArrowedTriangle)
                        {
                            // ArrowedTriangle variants stop one unit shorter, matching the notch
                            // vertex that DrawArrow places at len − 1.
                            len--;  // необходимо для корректного вывода внешней стрелки;    
                        }
                        AlfaDPoint tmpPoint1 = GetLinePoint(len, ang, fromPoint);
                        if (fromPoint.X == toPoint.X)
                        {
                            tmpPoint1.X = fromPoint.X;
                        }
                        if (fromPoint.Y == toPoint.Y)
                        {
                            tmpPoint1.Y = fromPoint.Y;
                        }
                        arrowPoint = tmpPoint1;
                        break;
                    }
            }
            return arrowPoint;
        }

        /// <summary>
        /// Возвращает координату точки стрелки
        /// </summary>
        /// <param name="arrow">стрелка</param>
        /// <param name="fromPoint">координаты начальной точки стрелки</param>
        /// <param name="toPoint">координаты конечной точки стрелки</param>
        /// <returns>координата начальной точки стрелки</returns>
        public AlfaDPoint GetArrowPoint(
            AlfaLinkArrow arrow,
            AlfaDPoint fromPoint,
            AlfaDPoint toPoint)
        {
            // Same trimming as the overload above, but the length comes from
            // arrowLengths[(int)arrow.Size] and the inflation from GetLinkPenInflation. If the
            // looked-up length is 8 and the inflation 0.5, a triangle trims 8.5, an
            // ArrowedTriangle 7.5 and a rhomb 16.5.
            AlfaDPoint arrowPoint = new AlfaDPoint(0, 0);

            // Длины в оконных координатах
            // Вычисляем длину линии  и определяем основные переменные
            double ang = LineAngle(ref fromPoint, ref toPoint);
            double len;
            switch (arrow.Style)
            {
                case AlfaLinkArrowStyle.None:
                    {
                        arrowPoint = fromPoint;
                        break;
                    }
                case AlfaLinkArrowStyle.Angle:
                    {
                        arrowPoint = GetLinePoint(GetLinkPenInflation() / Math.Sin(DegreesToRadians(ArrowAngle())),
                            ang, fromPoint);
                        break;
                    }
                case AlfaLinkArrowStyle.LeftAngle:
                case AlfaLinkArrowStyle.RightAngle:
                    {
                        arrowPoint = GetLinePoint(GetLinkPenInflation() * 2 / Math.Sin(DegreesToRadians(ArrowAngle())),
                            ang, fromPoint);
                        break;
                    }
                case AlfaLinkArrowStyle.Circle:
                case AlfaLinkArrowStyle.Square:
                case AlfaLinkArrowStyle.RelationOneToN:
                    {
                        arrowPoint = fromPoint;
                        break;
                    }
                case AlfaLinkArrowStyle.Rhomb:
                case AlfaLinkArrowStyle.ColoredRhomb:
                    {
                        // Rhomb trim: inflation plus twice the size-indexed arrow length.
                        len = GetLinkPenInflation() + arrowLengths[(int)arrow.Size] * 2;   // отклонение плюс длина стрелки
                        AlfaDPoint tmpPoint0 = GetLinePoint(len, ang, fromPoint);
                        if (fromPoint.X == toPoint.X)
                        {
                            tmpPoint0.X = fromPoint.X;
                        }
                        if (fromPoint.Y == toPoint.Y)
                        {
                            tmpPoint0.Y = fromPoint.Y;
                        }
                        arrowPoint = tmpPoint0;
                        break;
                    }
                default:
                    {
                        // The arrow length is looked up by the arrow's Size value, so Size must be
                        // a valid index into arrowLengths.
                        len = GetLinkPenInflation() + arrowLengths[(int)arrow.Size];    // отклонение плюс длина стрелки
                        if (arrow.Style == AlfaLinkArrowStyle.ArrowedTriangle || arrow.Style == AlfaLinkArrowStyle.ColoredArrowedTriangle)
                        {
                            len--;  // необходимо для корректного вывода внешней стрелки;    
                        }
                        AlfaDPoint tmpPoint1 = GetLinePoint(len, ang, fromPoint);
                        if (fromPoint.X == toPoint.X)
                        {
                            tmpPoint1.X = fromPoint.X;
                        }
                        if (fromPoint.Y == toPoint.Y)
                        {
                            tmpPoint1.Y = fromPoint.Y;
                        }
                        arrowPoint = tmpPoint1;
                        break;
                    }
            }
            return arrowPoint;
        }

        /// <summary>
        /// Метод возвращает прямоугольник, покрывающий стрелку в начале линии.
        /// </summary>
        /// <returns>прямоугольник, покрывающий стрелку.</returns>
        public AlfaDRect LinkStartRectangle()
        {
            // The start arrow's tip is the border-adjusted start point, and its direction comes
            // from points[1].
            AlfaDPoint beginPoint = GetStartPoint(true);
            AlfaLinkArrow sArrow = GetLinkStartArrow();
            AlfaDPoint endPoint = GetArrowPoint(sArrow, beginPoint, points[1]);

            return LinkArrowRectangle(sArrow, beginPoint, endPoint);
        }

        /// <summary>
        /// Метод возвращает прямоугольник, покрывающий стрелку в конце линии.
        /// </summary>
        /// <returns>прямоугольник, покрывающий стрелку.</returns>
        public AlfaDRect LinkEndRectangle()
        {
            // Mirrors LinkStartRectangle, taking the direction from the second-to-last point.
            AlfaDPoint fromPoint = GetEndPoint(true);
            AlfaLinkArrow eArrow = GetLinkEndArrow();
            AlfaDPoint toPoint = GetArrowPoint(eArrow, fromPoint, points[points.Count - 2]);

            return LinkArrowRectangle(eArrow, fromPoint, toPoint);
        }

        /// <summary>
        /// Метод возвращает прямоугольник, покрывающий стрелку.
        /// </summary>
        /// <param name="arrow">стрелка, для которой вычисляется прямоугольник.</param>
        /// <param name="fromPoint">начало стрелки.</param>
        /// <param name="arrowPoint">окончание стрелки.</param>
        /// <returns>прямоугольник, покрывающий стрелку.</returns>
        protected AlfaDRect LinkArrowRectangle(AlfaLinkArrow arrow, AlfaDPoint fromPoint,
            AlfaDPoint arrowPoint)
        {
            // Empty tells callers there is nothing to cover, and they skip adding it.
            if (arrow.Style == AlfaLinkArrowStyle.None)
            {
                return AlfaDRect.Empty;
            }
            // Starts as a zero-size rectangle at the trim point, then grows by union with the
            // arrowhead's corners.
            AlfaDRect rect = new AlfaDRect(arrowPoint, arrowPoint);

            // The inflation is doubled here, unlike in DrawArrow, so the rectangle is generous
            // enough to cover the widened stroke around the corners.
            double inflation = GetLinkPenInflation() * 2;
            double len = inflation + arrowLengths[(int)arrow.Size];
            double ang = LineAngle(ref arrowPoint, ref fromPoint);

            AlfaDPoint point;
            switch (arrow.Style)
            {
                case AlfaLinkArrowStyle.Circle:
                case AlfaLinkArrowStyle.Square:
                    {
                        // DrawArrow draws these around the tip with half-size len / 2. One extra
                        // unit of margin is added on each side.
                        rect.Inflate(len / 2 + 1, len / 2 + 1);
                        break;
                    }
                case AlfaLinkArrowStyle.RelationOneToN:
                    {
                        // The one-to-N bar crosses the line len back from the reference point and
                        // spans len / 2 to each side.
                        AlfaDPoint tmpPoint = GetLinePoint(len, ang, arrowPoint);
                        AlfaDPoint lPoint = GetLinePoint(len / 2, ang + DegreesToRadians(90), tmpPoint);
                        AlfaDPoint rPoint = GetLinePoint(len / 2, ang + DegreesToRadians(-90), tmpPoint);
                        rect |= new AlfaDRect(lPoint, rPoint);
                        rect.Inflate(inflation + 1, inflation + 1);
                        break;
                    }
                case AlfaLinkArrowStyle.Rhomb:
                case AlfaLinkArrowStyle.ColoredRhomb:
                    {
                        // A diamond has its side corners at len and its far corner at 2·len, all
                        // three of which are merged into the rectangle.
                        AlfaDPoint tmpPoint = GetLinePoint(len, ang, arrowPoint);
                        AlfaDPoint lPoint = GetLinePoint(len / 2, ang + DegreesToRadians(90), tmpPoint);
                        AlfaDPoint rPoint = GetLinePoint(len / 2, ang + DegreesToRadians(-90), tmpPoint);
                        rect |= new AlfaDRect(lPoint, rPoint).Normalized();
                        tmpPoint = GetLinePoint(len * 2, ang, arrowPoint);
                        rect |= new AlfaDRect(tmpPoint, tmpPoint);
                        rect.Inflate(inflation + 1, inflation + 1);
                        break;
                    }
                default:
                    {
                        // Triangle and angle heads: the two wing tips, at ±ArrowAngle from the
                        // line and len long, bound the shape.
                        point = GetLinePoint(len, ang + DegreesToRadians(ArrowAngle()), arrowPoint);
                        AlfaDPoint apoint = GetLinePoint(len, ang + DegreesToRadians(-ArrowAngle()), arrowPoint);
                        rect |= new AlfaDRect(point, point);
                        rect |= new AlfaDRect(apoint, apoint);
                        rect.Inflate(inflation + 1, inflation + 1);
                        break;
                    }
            }
            return rect;
        }

		private IEnumerable<Point> GetLineDevPoints()
		{
			// Returns the same trimmed polyline that Draw strokes, converted to device points.
			var startPoint = GetStartPoint(true);
			var endPoint = GetEndPoint(true);

			var startArrow = GetLinkStartArrow();
			var endArrow = GetLinkEndArrow();
			var startPoint2 = GetArrowPoint(startArrow, startPoint, points[1]);
			var endPoint2 = GetArrowPoint(endArrow, endPoint, points[points.Count - 2]);

			return new[] { startPoint2 }.Concat(points.Cast<AlfaDPoint>().Skip(1).Take(points.Count - 2)).Append(endPoint2).Select(state.ToDevPoint).ToArray();
		}

		//------------------- Методы рисования ----------------

		/// <summary>
		/// Метод, используемый для рисования линии.
		/// </summary>
		public override void Draw()
        {
            // The trimmed ends are used for the stroke and the untrimmed ends for the arrowheads,
            // so each head's tip sits on the node border while the line stops at the head's base.
            Pen pen = CreatePen();

            AlfaDPoint startPoint = GetStartPoint(true);
            AlfaDPoint endPoint = GetEndPoint(true);

            AlfaLinkArrow startArrow = GetLinkStartArrow();
            AlfaLinkArrow endArrow = GetLinkEndArrow();
            AlfaDPoint sArrowPoint = GetArrowPoint(startArrow, startPoint, points[1]);
            AlfaDPoint eArrowPoint = GetArrowPoint(endArrow, endPoint, points[points.Count - 2]);

            // A plain polyline is drawn when smoothing is off, or when there is no interior corner
            // to round.
            if (state.SmoothingLength == 0 || points.Count <= 2)
            {
                Point[] devPoints = new Point[points.Count];
                devPoints[0] = state.ToDevPoint(sArrowPoint);
                for (Int32 i = 1; i < (points.Count - 1); i++)
                {
                    devPoints[i] = state.ToDevPoint(points[i]);
                }
                devPoints[points.Count - 1] = state.ToDevPoint(eArrowPoint);
                state.Graphics.DrawLines(pen, devPoints);
            }
            else
            {
                DrawSmoothingLines(pen, sArrowPoint, eArrowPoint);
            }
            // The line pen is released before the arrows are drawn, because each arrow creates and
            // releases its own pens and brushes.
            pen.Dispose();

            // рисуем стрелки
            if (startArrow.Style != AlfaLinkArrowStyle.None)
            {
                // The arrow points from points[1] to the border-adjusted start, so its tip lands
                // on the node.
                DrawArrow(startArrow, points[1], startPoint);
            }
            if (endArrow.Style != AlfaLinkArrowStyle.None)
            {
                DrawArrow(endArrow, points[points.Count - 2], endPoint);
            }
        }

        /// <summary>
        /// Метод для рисования рамки вокруг линии.
        /// </summary>
        public override void DrawFrame()
        {
            // A link has no separate frame, so drawing the frame is the same as drawing the link
            // itself.
            Draw();
        }

        /// <summary>
        /// Метод рисования достаточно плавных линий.
        /// </summary>
        /// <param name="aPen">атрибуты пера.</param>
        /// <param name="sArrowPoint">точка начала стрелки.</param>
        /// <param name="eArrowPoint">точка окончания стрелки.</param>
        protected void DrawSmoothingLines(Pen aPen, AlfaDPoint sArrowPoint, AlfaDPoint eArrowPoint)
        {
            // Consecutive duplicate points are dropped first, because a zero-length segment would
            // give the corner rounding no direction.
            AlfaDPointArray pts = new AlfaDPointArray(points.Count);
            // первоначально выводим все вершины линии
            AlfaDPoint p0 = AlfaDPoint.Empty;
            for (Int32 i = 0; i < points.Count; i++)
            {
                AlfaDPoint p1 = points[i];
                if (i == 0)
                {
                    pts.Add(p1);
                    p0 = p1;
                }
                else if (!(p1.Equals(p0)))
                {
                    pts.Add(p1);
                    p0 = p1;
                }
            }
            // With fewer than three distinct points there is no corner to round, so a single
            // straight line is drawn between the two trim points.
            if (pts.Count < 3) // отрезка или два - прямая
            {
                Point dp1 = state.ToDevPoint(sArrowPoint);
                Point dp2 = state.ToDevPoint(eArrowPoint);
                state.Graphics.DrawLine(aPen, dp1, dp2);
                return;
            }

            // экранные координаты соединительной линии
            GraphicsPath path = new GraphicsPath();
            // текущий размер округления углов линии
            Double curLength = state.SmoothingLength;
            // first marks that an arc has already been added, so the next straight run starts at
            // that arc's end. flag turns false on the last corner, so the final straight run is
            // added.
            bool first = false;           // флаг первой дуги
            bool flag = true;
            Point previousPoint = Point.Empty;
            AlfaDiagramLineSegmentShape seg1 = new AlfaDiagramLineSegmentShape(state);
            AlfaDiagramLineSegmentShape seg2 = new AlfaDiagramLineSegmentShape(state);
            path.StartFigure();
            for (int i = 0; i < pts.Count - 2; i++)
            {
                seg1.Start = pts[i];
                seg1.End = pts[i + 1];
                seg2.Start = pts[i + 1];
                seg2.End = pts[i + 2];
                // The outer ends use the trim points instead of the stored ones, so rounded lines
                // stop at the arrowheads just like straight ones.
                if (i == 0)
                {
                    seg1.Start = sArrowPoint;
                }
                if (i == (pts.Count - 3))
                {
                    flag = false;
                    seg2.End = eArrowPoint;
                }
                Point lpoint1;
                if (first)
                {
                    lpoint1 = previousPoint;
                }
                else
                {
                    lpoint1 = state.ToDevPoint(seg1.Start);
                }
                Double l1 = seg1.Length;
                Double l2 = seg2.Length;
                // The rounding length is capped at half of each neighbouring segment, so adjacent
                // arcs never overlap. With SmoothingLength 10 and segments of 12 and 40, the
                // length is min(10, 6, 20) = 6.
                l1 = Math.Min(curLength, Math.Min(l1 / 2.0, l2 / 2.0));
                AlfaDPoint lpoint2 = seg1.GetLinePoint(l1, false);
                AlfaDPoint lpoint3 = seg2.GetLinePoint(l1, true);
                Point point2 = state.ToDevPoint(lpoint2);
                Point point3 = state.ToDevPoint(lpoint3);
                Point point4 = state.ToDevPoint(seg1.End);
                path.AddLine(lpoint1, point2);
                // Both Bezier control points sit on the corner itself, so the curve bends toward
                // the corner and joins the straight parts on either side without a kink.
                path.AddBezier(point2, point4, point4, point3);
                previousPoint = point3;
                first = true;
                if (!flag)
                {
                    // After the last corner, the straight run to the trimmed end point is added.
                    Point point5 = state.ToDevPoint(seg2.End);
                    path.AddLine(previousPoint, point5);
                }
            }
            // The whole path is stroked once, so dashes continue across the arcs.
            state.Graphics.DrawPath(aPen, path);
            path.Dispose();
        }

        /// <summary>
        /// Ф-ия рисования стрелки.
        /// </summary>
        /// <param name="arrow">стрелка, которую следует нарисовать.</param>
        /// <param name="fromPoint">начало линии.</param>
        /// <param name="toPoint">конец линии.</param>
        protected void DrawArrow(AlfaLinkArrow arrow, AlfaDPoint fromPoint, AlfaDPoint toPoint)
        {
            // Arrows are drawn point-first: toPoint is the tip and fromPoint gives the direction
            // of the line behind it.
            if (arrow.Style == AlfaLinkArrowStyle.None)
            {
                return;
            }

            double inflation = GetLinkPenInflation();
			PenAttributes penAttributes = GetLinkPenAttr();

            // The arrowhead length grows with the pen, so thick lines get proportionally larger
            // heads.
            double len = inflation + arrowLengths[(int)arrow.Size];

            Point fDevPoint = state.ToDevPoint(fromPoint);
            Point tDevPoint = state.ToDevPoint(toPoint);

            Pen painter = null;
            Brush filler = null;

            // для режимов квадрата и круглой точки
            if (arrow.Style == AlfaLinkArrowStyle.Square || arrow.Style == AlfaLinkArrowStyle.Circle)
            {
                // A square or circle of side len is centered on the tip, outlined with a solid pen
                // and filled with the link's brush.
                AlfaDRect rect = new AlfaDRect(toPoint, new AlfaDSize(0, 0));
                rect.Inflate(len / 2, len / 2);
                painter = CreateSolidPen();
                filler = CreateBrush();
                Rectangle devRect = state.ToDevRect(rect);
                if (arrow.Style == AlfaLinkArrowStyle.Square)
                {
                    state.Graphics.DrawRectangle(painter, filler, devRect);
                }
                else
                {
                    state.Graphics.DrawEllipse(painter, filler, devRect);
                }
                painter.Dispose();
                filler.Dispose();
                return;
            }

            // When the two points map to the same device pixel there is no direction, so only a
            // dot-length line is drawn.
            if (fDevPoint == tDevPoint)
            {
                painter = CreatePen();
                state.Graphics.DrawLine(painter, fDevPoint, tDevPoint);
                painter.Dispose();
                return;
            }

            // Вычисляем угол   и определяем основные переменные
            double ang = LineAngle(ref toPoint, ref fromPoint);

            // Длины в оконных координатах
            painter = CreateSolidPen();

            // The head is first laid out around the origin to measure how far the widened pen
            // pushes past the tip. The tip is then moved back by that amount, so a thick stroke
            // does not poke through the node border.
            AlfaDPoint tPoint0 = new AlfaDPoint(0, 0);
            AlfaDPoint aPoint1 = AlfaDPoint.Empty;
            AlfaDPoint aPoint2 = AlfaDPoint.Empty;

            if (arrow.Style != AlfaLinkArrowStyle.RelationOneToN)
            {
                double offset = 0;

                // Вычисляем координаты точек стрелки относительно начала координат
                switch (arrow.Style)
                {
                    case AlfaLinkArrowStyle.LeftAngle:
                    case AlfaLinkArrowStyle.RightAngle:
                        // For a 1-unit pen, half arrows use a fixed tiny offset of 0.1 instead of
                        // the measured one.
                        if (penAttr.Width == 1f)
                        {
                            offset = 0.1;
                        }
                        else
                        {
                            aPoint1 = new AlfaDPoint(len, 0);
                            aPoint2 = GetLinePoint(len, DegreesToRadians(ArrowAngle()), tPoint0);
                        }
                        break;

                    default:
                        // Wing points lie at ±ArrowAngle from the origin tip, at distance len,
                        // matching the final geometry built below.
                        aPoint1 = GetLinePoint(len, DegreesToRadians(ArrowAngle()), tPoint0);
                        aPoint2 = GetLinePoint(len, DegreesToRadians(-ArrowAngle()), tPoint0);
                        break;
                }

                // Смещение острия стрелки на выступ контура, обведенного пером
                if (offset == 0)
                {
                    // The head outline is widened with the actual pen and flattened to line
                    // segments. The most negative X of the result is how far the stroke extends
                    // beyond the tip.
                    Point[] outlinePoints = new Point[3];
                    outlinePoints[0] = (Point)aPoint1;
                    outlinePoints[1] = (Point)tPoint0;
                    outlinePoints[2] = (Point)aPoint2;
                    GraphicsPath outline = new GraphicsPath();
                    outline.AddLines(outlinePoints);
                    outline.Widen(painter);
                    outline.Flatten();
                    float minX = 0f;
                    for (int i = 0; i < outline.PointCount; i++)
                    {
                        if (outline.PathPoints[i].X < minX)
                        {
                            minX = outline.PathPoints[i].X;
                        }
                    }
                    // The offset is truncated to whole units: a minimum X of −2.7 gives an offset
                    // of 2, and a stroke that never crosses X = 0 gives 0.
                    offset = (int)(-minX);
                    outline.Dispose();
                }

                // ang points from the tip back toward fromPoint, so this moves the tip back along
                // the line by the device offset converted to logical units.
                toPoint = GetLinePoint(state.ToLogXSize(offset), ang, toPoint);
            }

            AlfaDPoint arrowLeft, arrowRight;
            switch (arrow.Style)
            {
                case AlfaLinkArrowStyle.RelationOneToN:
                case AlfaLinkArrowStyle.Rhomb:
                case AlfaLinkArrowStyle.ColoredRhomb:
                    {
                        // The bar and diamond use a point len back from the tip and then step len
                        // / 2 to each side at right angles. Those two side points are the bar ends
                        // or the diamond's side corners.
                        arrowLeft = GetLinePoint(len, ang, toPoint);
                        arrowRight = GetLinePoint(len / 2, ang + DegreesToRadians(90), arrowLeft);
                        arrowLeft = GetLinePoint(len / 2, ang + DegreesToRadians(-90), arrowLeft);
                        break;
                    }
                case AlfaLinkArrowStyle.LeftAngle:
                    {
                        // A half arrow keeps one edge on the line, starting where the pen-width
                        // stroke would leave it, and draws one wing at −ArrowAngle. RightAngle
                        // below uses +ArrowAngle for the wing.
                        arrowLeft = GetLinePoint(state.ToLogXSize(penAttr.Width) / Math.Sin(DegreesToRadians(ArrowAngle())), 
                            ang, toPoint);
                        arrowRight = GetLinePoint(len, ang + DegreesToRadians(-ArrowAngle()), toPoint);
                        break;
                    }
                case AlfaLinkArrowStyle.RightAngle:
                    {
                        arrowLeft = GetLinePoint(state.ToLogXSize(penAttr.Width) / Math.Sin(DegreesToRadians(ArrowAngle())), 
                            ang, toPoint);
                        arrowRight = GetLinePoint(len, ang + DegreesToRadians(ArrowAngle()), toPoint);
                        break;
                    }
                default:
                    {
                        // Triangles and open angles: one wing at each side of the line, both len
                        // long.
                        arrowLeft = GetLinePoint(len, ang + DegreesToRadians(ArrowAngle()), toPoint);
                        arrowRight = GetLinePoint(len, ang + DegreesToRadians(-ArrowAngle()), toPoint);
                        break;
                    }
            }

            // Order is left corner, tip, right corner. The open angle strokes exactly these three
            // points, and the polygons add further vertices after them.
            Point[] devPoints = new Point[3];
            devPoints[0] = state.ToDevPoint(arrowLeft);
            devPoints[1] = state.ToDevPoint(toPoint);
            devPoints[2] = state.ToDevPoint(arrowRight);

            switch (arrow.Style)
            {
                case AlfaLinkArrowStyle.Angle:
                case AlfaLinkArrowStyle.LeftAngle:
                case AlfaLinkArrowStyle.RightAngle:
                    state.Graphics.DrawLines(painter, devPoints);
                    break;
                case AlfaLinkArrowStyle.Triangle:
                    filler = CreateBrush();
                    state.Graphics.DrawPolygon(painter, filler, devPoints);
                    break;

                case AlfaLinkArrowStyle.ColoredTriangle:
                    // For the Colored styles the fill takes the pen's colour, and a transparent
                    // pen yields a transparent fill, so an invisible link does not show a solid
                    // head.
                    if (penAttributes.IsTransparent)
                    {
                        filler = CreateTransparentBrush();
                    }
                    else
                    {
                        filler = CreateBrush(penAttributes.Color);
                    }

                    state.Graphics.DrawPolygon(painter, filler, devPoints);
                    break;

                case AlfaLinkArrowStyle.ArrowedTriangle:
                    {
                        filler = CreateBrush();
                        Point[] extPoints = new Point[4];
                        devPoints.CopyTo(extPoints, 0);

                        // The fourth vertex sits on the line's axis len − 1 behind the tip, so the
                        // triangle's base becomes two edges meeting on the axis, which gives the
                        // notched shape.
                        AlfaDPoint fromPoint2 = GetLinePoint(len - 1, ang + DegreesToRadians(0), toPoint);
                        extPoints[3] = state.ToDevPoint(fromPoint2);

                        state.Graphics.DrawPolygon(painter, filler, extPoints);
                    }
                    break;

                case AlfaLinkArrowStyle.ColoredArrowedTriangle:
                    {
                        if (penAttributes.IsTransparent)
                        {
                            filler = CreateTransparentBrush();
                        }
                        else
                        {
                            filler = CreateBrush(penAttributes.Color);
                        }

                        Point[] extPoints = new Point[4];
                        devPoints.CopyTo(extPoints, 0);

                        AlfaDPoint fromPoint2 = GetLinePoint(len - 1, ang + DegreesToRadians(0), toPoint);
                        extPoints[3] = state.ToDevPoint(fromPoint2);

                        state.Graphics.DrawPolygon(painter, filler, extPoints);
                    }
                    break;

                case AlfaLinkArrowStyle.Rhomb:
                    {
                        filler = CreateBrush();
                        Point[] rPoints = new Point[4];
                        devPoints.CopyTo(rPoints, 0);

                        // The far corner of the diamond is on the axis, 2·len behind the tip, and
                        // closes the four-sided polygon.
                        AlfaDPoint fromPoint2 = GetLinePoint(len * 2, ang + DegreesToRadians(0), toPoint);
                        rPoints[3] = state.ToDevPoint(fromPoint2);

                        state.Graphics.DrawPolygon(painter, filler, rPoints);
                        break;
                    }
                case AlfaLinkArrowStyle.ColoredRhomb:
                    {
                        if (penAttributes.IsTransparent)
                        {
                            filler = CreateTransparentBrush();
                        }
                        else
                        {
                            filler = CreateBrush(penAttributes.Color);
                        }

                        Point[] rPoints = new Point[4];
                        devPoints.CopyTo(rPoints, 0);

                        AlfaDPoint fromPoint2 = GetLinePoint(len * 2, ang + DegreesToRadians(0), toPoint);
                        rPoints[3] = state.ToDevPoint(fromPoint2);

                        state.Graphics.DrawPolygon(painter, filler, rPoints);
                        break;
                    }
                case AlfaLinkArrowStyle.RelationOneToN:
                    {
                        int pointIndex1 = 2, pointIndex2 = 0;

                        // Only the crossbar is drawn. When the bar is axis-aligned, it is drawn
                        // starting from the end closer to the tip along that axis; otherwise it
                        // runs from the right end to the left end.
                        if (devPoints[0].X == devPoints[2].X && Math.Abs(devPoints[0].Y - devPoints[1].Y) < Math.Abs(devPoints[2].Y - devPoints[1].Y))
                        {
                            pointIndex1 = 0;
                            pointIndex2 = 2;
                        }
                        if (devPoints[0].Y == devPoints[2].Y && Math.Abs(devPoints[0].X - devPoints[1].X) < Math.Abs(devPoints[2].X - devPoints[1].X))
                        {
                            pointIndex1 = 0;
                            pointIndex2 = 2;
                        }

                        state.Graphics.DrawLine(painter, devPoints[pointIndex1], devPoints[pointIndex2]);
                    }
                    break;
            }
            // Only some styles create a brush, hence the null check. The pen is always created by
            // this point and is disposed.
            if (filler != null)
            {
                filler.Dispose();
            }
            painter.Dispose();
        }

        /// <summary>
        /// Возвращает набор точек для рисования стрелки со скорректированными точками края на геометрический примитив
        /// </summary>
        /// <param name="arrow">стрелка</param>
        /// <param name="fromPoint">координаты начальной точки стрелки</param>
        /// <param name="toPoint">координаты конечной точки стрелки</param>
        /// <param name="anArrowLen">длина стрелки</param>
        /// <param name="aPenInflation">определяет смещение линии</param>
        public AlfaDPointArray GetArrowPoints(
            AlfaLinkArrow arrow,
            AlfaDPoint fromPoint,
            AlfaDPoint toPoint,
            double anArrowLen,
            double aPenInflation)
        {
            // Returns the arrowhead's vertices in logical coordinates, laid out the same way as
            // DrawArrow but without the pen-width tip shift. Null means there is no polygon: no
            // arrow, a square or circle, or coincident points.
            if (arrow.Style == AlfaLinkArrowStyle.None)
            {
                return null;
            }
            // The caller supplies the length and inflation directly, so there is no size lookup
            // here.
            double len = aPenInflation + anArrowLen;

            AlfaDPoint fDevPoint = fromPoint;
            AlfaDPoint tDevPoint = toPoint;

            if (arrow.Style == AlfaLinkArrowStyle.Square || arrow.Style == AlfaLinkArrowStyle.Circle) // для режимов квадрата и круглой точки
            {
                return null;
            }

            if (fDevPoint == tDevPoint)
            {
                return null;
            }

            // Вычисляем угол   и определяем основные переменные
            double ang = LineAngle(ref toPoint, ref fromPoint);

            AlfaDPoint tPoint0 = new AlfaDPoint(0, 0);
            AlfaDPoint aPoint1 = AlfaDPoint.Empty;
            AlfaDPoint aPoint2 = AlfaDPoint.Empty;

            // Вычисляем координаты точек для треугольника
            switch (arrow.Style)
            {
                case AlfaLinkArrowStyle.RelationOneToN:
                case AlfaLinkArrowStyle.Rhomb:
                case AlfaLinkArrowStyle.ColoredRhomb:
                    // The bar and diamond base points lie len back from the tip, spread len / 2 to
                    // each side at right angles.
                    aPoint1 = GetLinePoint(len, ang, toPoint);
                    aPoint2 = GetLinePoint(len / 2, ang + DegreesToRadians(90), aPoint1);
                    aPoint1 = GetLinePoint(len / 2, ang + DegreesToRadians(-90), aPoint1);
                    break;
                case AlfaLinkArrowStyle.LeftAngle:
                    aPoint1 = GetLinePoint(state.ToLogXSize(penAttr.Width) / Math.Sin(DegreesToRadians(ArrowAngle())), ang, toPoint);
                    aPoint2 = GetLinePoint(len, ang + DegreesToRadians(-ArrowAngle()), toPoint);
                    break;
                case AlfaLinkArrowStyle.RightAngle:
                    aPoint1 = GetLinePoint(state.ToLogXSize(penAttr.Width) / Math.Sin(DegreesToRadians(ArrowAngle())), ang, toPoint);
                    aPoint2 = GetLinePoint(len, ang + DegreesToRadians(ArrowAngle()), toPoint);
                    break;
                default:
                    aPoint1 = GetLinePoint(len, ang + DegreesToRadians(ArrowAngle()), toPoint);
                    aPoint2 = GetLinePoint(len, ang + DegreesToRadians(-ArrowAngle()), toPoint);
                    break;
            }

            // This local list shadows the points field, so the link's route is never touched here.
            AlfaDPointArray points = new AlfaDPointArray(3);
            points.Add(aPoint1);
            points.Add(toPoint);
            points.Add(aPoint2);

            switch (arrow.Style)
            {
                case AlfaLinkArrowStyle.ArrowedTriangle:
                    {
                        // Notch vertex for arrowed triangles, the same len − 1 used by DrawArrow.
                        AlfaDPoint fromPoint2 = GetLinePoint(len - 1, ang + DegreesToRadians(0), toPoint);
                        points.Add(fromPoint2);
                    }
                    break;

                case AlfaLinkArrowStyle.ColoredArrowedTriangle:
                    {
                        AlfaDPoint fromPoint2 = GetLinePoint(len - 1, ang + DegreesToRadians(0), toPoint);
                        points.Add(fromPoint2);

                    }
                    break;

                case AlfaLinkArrowStyle.Rhomb:
                    {
                        // The diamond's far corner is on the axis at 2·len.
                        AlfaDPoint fromPoint2 = GetLinePoint(len * 2, ang + DegreesToRadians(0), toPoint);
                        points.Add(fromPoint2);
                        break;
                    }
                case AlfaLinkArrowStyle.ColoredRhomb:
                    {
                        AlfaDPoint fromPoint2 = GetLinePoint(len * 2, ang + DegreesToRadians(0), toPoint);
                        points.Add(fromPoint2);

                        break;
                    }
                case AlfaLinkArrowStyle.RelationOneToN:
                    {
                        int pointIndex1 = 2, pointIndex2 = 0;

                        // For the one-to-N bar, the result shrinks to the two bar ends. They are
                        // ordered the same way DrawArrow orders them when the bar is axis-aligned.
                        if (points[0].X == points[2].X)
                        {
                            if (Math.Abs(points[0].Y - points[1].Y) < Math.Abs(points[2].Y - points[1].Y))
                            {
                                pointIndex1 = 0;
                                pointIndex2 = 2;
                            }
                        }
                        if (points[0].Y == points[2].Y)
                        {
                            if (Math.Abs(points[0].X - points[1].X) < Math.Abs(points[2].X - points[1].X))
                            {
                                pointIndex1 = 0;
                                pointIndex2 = 2;
                            }
                        }
                        fromPoint = points[pointIndex1];
                        aPoint1 = points[pointIndex2];
                        points.Clear();
                        points.Add(fromPoint);
                        points.Add(aPoint1);
                    }
                    break;
                // Open angles, half arrows and plain triangles keep the three points [wing, tip,
                // wing].
                case AlfaLinkArrowStyle.Angle:
                    break;
                case AlfaLinkArrowStyle.Triangle:
                    break;
                case AlfaLinkArrowStyle.ColoredTriangle:
                    break;
                case AlfaLinkArrowStyle.LeftAngle:
                    break;
                case AlfaLinkArrowStyle.RightAngle:
                    break;
            }
            return points;
        }

        /// <summary>
        /// Метод, позволяющий получить порты связи.
        /// </summary>
        /// <param name="aFromPort">порт начала связи.</param>
        /// <param name="aToPort">порт окончания связи.</param>
        public void GetConnectionPorts(ref AlfaRectanglePort aFromPort, ref AlfaRectanglePort aToPort)
        {
            // Both ports stay None unless the link connects two nodes.
            aFromPort = AlfaRectanglePort.None;
            aToPort = AlfaRectanglePort.None;

            if ((from == null) || (to == null))
            {
                return;
            }

            AlfaLinkArrow startArrow = GetLinkStartArrow();
            AlfaLinkArrow endArrow = GetLinkEndArrow();

            // The clearance step is the largest arrow length in use, with a minimum of 3,
            // multiplied by 4. A length-8 arrow at either end gives 32, and no arrows give 12.
            double bStep = 3;
            if (startArrow.Style != AlfaLinkArrowStyle.None)
            {
                bStep = Math.Max(bStep, AlfaDiagramLineShape.arrowLengths[(int)startArrow.Size]);
            }

            if (endArrow.Style != AlfaLinkArrowStyle.None)
            {
                bStep = Math.Max(bStep, AlfaDiagramLineShape.arrowLengths[(int)endArrow.Size]);
            }

            bStep *= 4;
            AlfaDRect f0Rect = from.OccupiedRectangle();
            AlfaDRect fRect = to.OccupiedRectangle();

            AlfaDiagramNodeShape rectFrom = from;
            AlfaDRect rect1 = f0Rect;
            AlfaDRect rect2 = fRect;
            // The decision is made left to right: rect1 is whichever box starts further left, and
            // rectFrom remembers which node that was, so the ports can be mapped back afterwards.
            if (rect1.Left > rect2.Left)
            {
                rectFrom = to;
                AlfaDRect tmpRect = rect1;
                rect1 = rect2;
                rect2 = tmpRect;
            }

            AlfaDPoint rectFromCenter = rect1.Center;
            AlfaDPoint rectToCenter = rect2.Center;

            AlfaRectanglePort fromPort = AlfaRectanglePort.Right;
            AlfaRectanglePort toPort = AlfaRectanglePort.Left;

            // When the right box starts beyond the left box's right edge plus the step, the link
            // leaves the left box from its Right side. Example: left box (0,0)–(100,50), right box
            // with Left 200 and Top/Bottom 10/40, step 32: 200 > 132, and the right box lies
            // within ±32 of center Y 25, so the ports are Right→Left.
            if (rect2.Left > (rect1.Right + bStep))
            {
                fromPort = AlfaRectanglePort.Right;
                if (rect2.Bottom < (rectFromCenter.Y - bStep))
                {
                    toPort = AlfaRectanglePort.Bottom;
                }
                else if (rect2.Top > (rectFromCenter.Y + bStep))
                {
                    toPort = AlfaRectanglePort.Top;
                }
                else
                {
                    toPort = AlfaRectanglePort.Left;
                }
            }
            else if (rect2.Left > (rectFromCenter.X + bStep))
            {
                // When the right box starts past the left box's center but within the step of its
                // right edge, the link goes up or down out of the left box toward the side where
                // the other box's center lies.
                if (rectToCenter.Y < rectFromCenter.Y)
                {
                    fromPort = AlfaRectanglePort.Top;
                    if (rectToCenter.Y < rect1.Top)
                    {
                        toPort = AlfaRectanglePort.Left;
                    }
                    else
                    {
                        toPort = AlfaRectanglePort.Top;
                    }
                }
                else
                {
                    fromPort = AlfaRectanglePort.Bottom;
                    if (rectToCenter.Y > rect1.Bottom)
                    {
                        toPort = AlfaRectanglePort.Left;
                    }
                    else
                    {
                        toPort = AlfaRectanglePort.Bottom;
                    }
                }
            }
            else
            {
                // When the boxes overlap horizontally, vertically separated boxes are joined
                // Top/Bottom. Otherwise the link leaves the left box on its Left side.
                fromPort = AlfaRectanglePort.Left;
                if (rect2.Bottom < (rect1.Top - bStep))
                {
                    fromPort = AlfaRectanglePort.Top;
                    toPort = AlfaRectanglePort.Bottom;
                }
                else if (rect2.Top > (rect1.Bottom + bStep))
                {
                    fromPort = AlfaRectanglePort.Bottom;
                    toPort = AlfaRectanglePort.Top;
                }
                else if (rectToCenter.Y < rectFromCenter.Y)
                {
                    if (rectToCenter.Y < rect1.Top)
                    {
                        toPort = AlfaRectanglePort.Left;
                    }
                    else
                    {
                        toPort = AlfaRectanglePort.Top;
                    }
                }
                else if (rectToCenter.Y > rect1.Bottom)
                {
                    toPort = AlfaRectanglePort.Left;
                }
                else
                {
                    toPort = AlfaRectanglePort.Bottom;
                }
            }

            // The ports were chosen for rect1→rect2. They are swapped when the from node is not
            // the left one, so aFromPort always belongs to the from node.
            if ((Object)from == (Object)rectFrom)
            {
                aFromPort = fromPort;
                aToPort = toPort;
            }
            else
            {
                aFromPort = toPort;
                aToPort = fromPort;
            }
        }

        /// <summary>
        /// Метод пересчета точек после перемещения привязанных блоков.
        /// </summary>
        /// <param name="fromBox">координаты блока, к которому присоединяется
        /// начало линии связи.</param>
        /// <param name="fromPort">порт предыдущего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="toBox">координаты блока, к которому присоединяется
        /// конец линии связи.</param>
        /// <param name="toPort">порт следующего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void ExecuteReconfiguration(ref AlfaDRect fromBox, AlfaRectanglePort fromPort,
            ref AlfaDRect toBox, AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Dispatches on the pair of ports to the builder that handles that combination.
            // Mirrored pairs share a builder, which normalises the direction itself. A pair
            // matching no condition leaves points unchanged.
            if ((fromPort == AlfaRectanglePort.Right && toPort == AlfaRectanglePort.Top) ||
                (fromPort == AlfaRectanglePort.Left && toPort == AlfaRectanglePort.Top) ||
                (fromPort == AlfaRectanglePort.Top && toPort == AlfaRectanglePort.Left) ||
                (fromPort == AlfaRectanglePort.Top && toPort == AlfaRectanglePort.Right))
            {
                CreateLinkSideTop(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
            else if ((fromPort == AlfaRectanglePort.Right && toPort == AlfaRectanglePort.Left) ||
                (fromPort == AlfaRectanglePort.Left && toPort == AlfaRectanglePort.Right))
            {
                CreateLinkRightLeft(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
            else if ((fromPort == AlfaRectanglePort.Right && toPort == AlfaRectanglePort.Right) ||
                (fromPort == AlfaRectanglePort.Left && toPort == AlfaRectanglePort.Left))
            {
                CreateLinkRightRight(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
            else if ((fromPort == AlfaRectanglePort.Right && toPort == AlfaRectanglePort.Bottom) ||
                (fromPort == AlfaRectanglePort.Left && toPort == AlfaRectanglePort.Bottom) ||
                (fromPort == AlfaRectanglePort.Bottom && toPort == AlfaRectanglePort.Right) ||
                (fromPort == AlfaRectanglePort.Bottom && toPort == AlfaRectanglePort.Left))
            {
                CreateLinkSideBottom(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
            else if ((fromPort == AlfaRectanglePort.Top && toPort == AlfaRectanglePort.Bottom) ||
                (fromPort == AlfaRectanglePort.Bottom && toPort == AlfaRectanglePort.Top))
            {
                CreateLinkBottomTop(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
            else if (fromPort == AlfaRectanglePort.Top && toPort == AlfaRectanglePort.Top)
            {
                CreateLinkTopTop(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
            else if (fromPort == AlfaRectanglePort.Bottom && toPort == AlfaRectanglePort.Bottom)
            {
                CreateLinkBottomBottom(ref fromBox, fromPort, ref toBox, toPort, bCenterConnection);
            }
        }

        /// <summary>
        /// Формирует линию от стороны узла к верхней стороне другого узла с учетом
        /// расположения узлов
        /// </summary>
        /// <param name="fromBox">координаты блока, к которому присоединяется
        /// начало линии связи</param>
        /// <param name="fromPort">порт, начиная с которого нужно вести линию</param>
        /// <param name="toBox">координаты блока, к которому присоединяется
        /// конец линии связи</param>
        /// <param name="toPort">порт, начиная с которого нужно вести линию</param>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkSideTop(ref AlfaDRect fromBox, AlfaRectanglePort fromPort,
            ref AlfaDRect toBox, AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Handles Side→Top. When the link starts at a Top port, the boxes are swapped and the
            // points reversed, so the builder always runs from a side to a top, and the points are
            // reversed back before returning. fromBox and toBox are ref parameters, so the swap is
            // visible to the caller.
            Int32 count = points.Count;
            bool bReverse = false;
            if (fromPort == AlfaRectanglePort.Top)
            {
                AlfaDRect tmp = fromBox;
                fromBox = toBox;
                toBox = tmp;
                fromPort = toPort;
                bReverse = true;
                ReverseLinkPoints();
            }
            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[count - 1];
            points.Clear();
            AlfaDPoint newPoint = AlfaDPoint.Empty;
            // With center connection, the ends sit one unit inside the box edge, level with the
            // center. Otherwise the current first and last points are kept as the ends.
            if (bCenterConnection)
            {
                if (fromPort == AlfaRectanglePort.Right)
                {
                    beginPoint = new AlfaDPoint(fromBox.Right - 1, fromCenter.Y);
                }
                else
                {
                    beginPoint = new AlfaDPoint(fromBox.Left + 1, fromCenter.Y);
                }
                endPoint = new AlfaDPoint(toCenter.X, toBox.Top + 1);
            }
            points.Add(beginPoint);
            if (fromPort == AlfaRectanglePort.Right)
            {
                if (toBox.Top > fromCenter.Y)
                {
                    if (endPoint.X > fromBox.Right)
                    {
                        // The target lies below and to the right, so an L-shape is enough. For
                        // example, begin (100,25) and end (150,80) give the route (100,25) →
                        // (150,25) → (150,80).
                        points.Add(new AlfaDPoint(endPoint.X, beginPoint.Y));
                        points.Add(endPoint);
                        if (bReverse)
                        {
                            ReverseLinkPoints();
                        }
                        return;
                    }
                    // The target's top is lower but its column is not to the right of the start
                    // box, so the route steps out 10 units right, drops to my1, crosses and goes
                    // down. With fromBox.Bottom 50 and toBox.Top 81, my1 = 81 + floor(−15.5) = 65.
                    double my1 = toBox.Top + Math.Floor((fromBox.Bottom - toBox.Top) / 2.0);
                    newPoint = new AlfaDPoint(fromBox.Right + 10, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(fromBox.Right + 10, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, my1);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                    return;
                }
                else
                {
                    if (toBox.Left > fromBox.Right)
                    {
                        // The target is higher and to the right, so the route turns at the middle
                        // of the horizontal gap. With fromBox.Right 100 and toBox.Left 161, mx =
                        // 100 + floor(30.5) = 130. It then rises to 10 above the target and comes
                        // down into its top.
                        double mx1 = fromBox.Right + Math.Floor((toBox.Left - fromBox.Right) / 2.0);
                        newPoint = new AlfaDPoint(mx1, beginPoint.Y);
                        points.Add(newPoint);
                        newPoint = new AlfaDPoint(mx1, toBox.Top - 10);
                        points.Add(newPoint);
                        newPoint = new AlfaDPoint(endPoint.X, toBox.Top - 10);
                        points.Add(newPoint);
                        points.Add(endPoint);
                        if (bReverse)
                        {
                            ReverseLinkPoints();
                        }
                        return;
                    }
                    // The boxes overlap horizontally, so the route goes 10 units past the
                    // rightmost right edge of the two boxes before coming over the target's top.
                    double nx = Math.Max(fromBox.Right, toBox.Right);
                    newPoint = new AlfaDPoint(nx + 10, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(nx + 10, toBox.Top - 10);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, toBox.Top - 10);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                    return;
                }
            }
            else
            {
                if (toBox.Top > fromCenter.Y)
                {
                    // Mirror for a Left port: when the target lies below and to the left, an
                    // L-shape reaches its top directly.
                    if (endPoint.X < fromBox.Left)
                    {
                        newPoint = new AlfaDPoint(endPoint.X, beginPoint.Y);
                        points.Add(newPoint);
                        points.Add(endPoint);
                        if (bReverse)
                        {
                            ReverseLinkPoints();
                        }
                        return;
                    }
                    // Target below but not fully to the left: the route steps 10 units left, then
                    // drops to the middle of the vertical gap before crossing to the target
                    // column.
                    double my2 = fromBox.Bottom + Math.Floor((toBox.Top - fromBox.Bottom) / 2.0);
                    newPoint = new AlfaDPoint(fromBox.Left - 10, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(fromBox.Left - 10, my2);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, my2);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                    return;
                }
                if (toBox.Right < fromBox.Left)
                {
                    // Target higher and fully to the left: the route turns at the middle of the
                    // horizontal gap, then rises to 10 above the target.
                    double mx2 = toBox.Right + Math.Floor((fromBox.Left - toBox.Right) / 2.0);
                    newPoint = new AlfaDPoint(mx2, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx2, toBox.Top - 10);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, toBox.Top - 10);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                    return;
                }
                // The boxes overlap horizontally, so the route goes 10 units left of the leftmost
                // left edge.
                double nx = Math.Min(fromBox.Left, toBox.Left);
                newPoint = new AlfaDPoint(nx - 10, beginPoint.Y);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(nx - 10, toBox.Top - 10);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, toBox.Top - 10);
                points.Add(newPoint);
                points.Add(endPoint);
                if (bReverse)
                {
                    ReverseLinkPoints();
                }
                return;
            }
        }

        /// <summary>
        /// Формирует линию от правой стороны одного узла к левой стороне другого узла в 
        /// соответствии с их расположением.
        /// </summary>
        /// <param name="fromBox">координаты блока, к которому присоединяется
        /// начало линии связи.</param>
        /// <param name="fromPort">порт предыдущего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="toBox">координаты блока, к которому присоединяется
        /// конец линии связи.</param>
        /// <param name="toPort">порт следующего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkRightLeft(ref AlfaDRect fromBox,
            AlfaRectanglePort fromPort,
            ref AlfaDRect toBox,
            AlfaRectanglePort toPort, bool bCenterConnection)
        {
            bool bReverse = false;
            // A Left→Right link is built as Right→Left between the swapped boxes on the reversed
            // points, then reversed back. The swapped ref boxes reach the caller.
            if (fromPort == AlfaRectanglePort.Left)
            {
                AlfaDRect r = fromBox;
                fromBox = toBox;
                toBox = r;
                bReverse = true;
                ReverseLinkPoints();
            }

            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];

            AlfaDPoint newPoint = AlfaDPoint.Empty;
            if (bCenterConnection)
            {
                beginPoint = new AlfaDPoint(fromBox.Right - 1, fromCenter.Y);
                endPoint = new AlfaDPoint(toBox.Left + 1, toCenter.Y);
            }
            points.Clear();
            points.Add(beginPoint);
            // A clear horizontal gap between the boxes permits a direct or Z-shaped route.
            if (toBox.Left > fromBox.Right)
            {
                // The ends are level, so a single straight segment is used.
                if (beginPoint.Y == endPoint.Y)
                {
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                    return;
                }
                // A Z-shape turning at the middle of the gap: fromBox.Right 100 and toBox.Left 161
                // give mx = 130.
                double mx = fromBox.Right + Math.Floor((toBox.Left - fromBox.Right) / 2.0);
                newPoint = new AlfaDPoint(mx, beginPoint.Y);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, endPoint.Y);
                points.Add(newPoint);
                points.Add(endPoint);
                if (bReverse)
                {
                    ReverseLinkPoints();
                }
                return;
            }
            else
            {
                // The target is to the left and lower: the route leaves 10 units right, drops to
                // the middle of the vertical gap, crosses to 10 units left of the target and
                // enters it from the left.
                if (toBox.Top > fromBox.Bottom)
                {
                    double my = fromBox.Bottom + Math.Floor((toBox.Top - fromBox.Bottom) / 2.0);
                    newPoint = new AlfaDPoint(fromBox.Right + 10, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(fromBox.Right + 10, my);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(toBox.Left - 10, my);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(toBox.Left - 10, endPoint.Y);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                    return;
                }
                double my2;
                // The target is to the left and either higher (then the middle of the gap above is
                // used) or overlapping vertically (then the route goes 10 above the higher top).
                if (toBox.Bottom < fromBox.Top)
                {
                    my2 = toBox.Bottom + Math.Floor((fromBox.Top - toBox.Bottom) / 2.0);
                }
                else
                {
                    my2 = Math.Min(toBox.Top, fromBox.Top) - 10;
                }

                newPoint = new AlfaDPoint(fromBox.Right + 10, beginPoint.Y);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(fromBox.Right + 10, my2);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(toBox.Left - 10, my2);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(toBox.Left - 10, endPoint.Y);
                points.Add(newPoint);
                points.Add(endPoint);
                if (bReverse)
                {
                    ReverseLinkPoints();
                }
                return;
            }
        }

        /// <summary>
        /// Формирует линию от правой стороны одного узла к правой стороне другого узла в 
        /// соответствии с их расположением.
        /// </summary>
        /// <param name="fromBox">координаты блока, к которому присоединяется
        /// начало линии связи.</param>
        /// <param name="fromPort">порт предыдущего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="toBox">координаты блока, к которому присоединяется
        /// конец линии связи.</param>
        /// <param name="toPort">порт следующего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkRightRight(ref AlfaDRect fromBox,
            AlfaRectanglePort fromPort,
            ref AlfaDRect toBox,
            AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Handles Right→Right and Left→Left without swapping. Every x offset flips sign and
            // the min/max choices invert when fromPort is Left.
            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];
            AlfaDPoint newPoint = AlfaDPoint.Empty;
            if (bCenterConnection)
            {
                beginPoint = new AlfaDPoint(fromBox.Right - 1, fromCenter.Y);
                if (fromPort == AlfaRectanglePort.Left)
                {
                    beginPoint = new AlfaDPoint(fromBox.Left + 1, fromCenter.Y);
                }
                endPoint = new AlfaDPoint(toBox.Right - 1, toCenter.Y);
                if (fromPort == AlfaRectanglePort.Left)
                {
                    endPoint = new AlfaDPoint(toBox.Left + 1, toCenter.Y);
                }
            }

            points.Clear();
            points.Add(beginPoint);
            // The start is above or below the target box, so a C-shape 10 units beyond both boxes'
            // outer edges reaches the target's side without crossing either box.
            if (beginPoint.Y < toBox.Top)
            {
                double mx = Math.Max(fromBox.Right, toBox.Right) + 10;
                if (fromPort == AlfaRectanglePort.Left)
                {
                    mx = Math.Min(fromBox.Left, toBox.Left) - 10;
                }

                newPoint = new AlfaDPoint(mx, beginPoint.Y);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, endPoint.Y);
                points.Add(newPoint);
                points.Add(endPoint);
                return;
            }

            if (beginPoint.Y > toBox.Bottom)
            {
                double mx = Math.Max(fromBox.Right, toBox.Right) + 10;
                if (fromPort == AlfaRectanglePort.Left)
                {
                    mx = Math.Min(fromBox.Left, toBox.Left) - 10;
                }
                newPoint = new AlfaDPoint(mx, beginPoint.Y);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, endPoint.Y);
                points.Add(newPoint);
                points.Add(endPoint);
                return;
            }

            if (fromPort == AlfaRectanglePort.Right)
            {
                // A link from a node to its own side gets a tight loop 10 units outside that side.
                if ((Object)from == (Object)to)
                {
                    points.Add(new AlfaDPoint(fromBox.Right + 10, beginPoint.Y));
                    points.Add(new AlfaDPoint(fromBox.Right + 10, endPoint.Y));
                    points.Add(endPoint);
                    return;
                }

                // The start box is further right than the target and they overlap vertically. The
                // route goes out and up to 10 above the target, back to the gap's middle, then
                // down to the end level and in.
                if (beginPoint.X > endPoint.X)
                {
                    double mx = toBox.Right + Math.Floor((fromBox.Left - toBox.Right) / 2.0);
                    double my1 = toBox.Top - 10;
                    newPoint = new AlfaDPoint(fromBox.Right + 10, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(fromBox.Right + 10, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, endPoint.Y);
                    points.Add(newPoint);
                    points.Add(endPoint);
                }
                else
                {
                    double mx = fromBox.Right + Math.Floor((toBox.Left - fromBox.Right) / 2.0);
                    double my1 = toBox.Top - 10;
                    newPoint = new AlfaDPoint(mx, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(toBox.Right + 10, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(toBox.Right + 10, endPoint.Y);
                    points.Add(newPoint);
                    points.Add(endPoint);
                }
                return;
            }
            else
            {
                // Left→Left mirror: the same shapes, built on the boxes' left edges.
                double mx;

                if ((Object)from == (Object)to)
                {
                    points.Add(new AlfaDPoint(fromBox.Left - 10, beginPoint.Y));
                    points.Add(new AlfaDPoint(fromBox.Left - 10, endPoint.Y));
                    points.Add(endPoint);
                    return;
                }
                if (beginPoint.X < endPoint.X)
                {
                    mx = fromBox.Right + Math.Floor((toBox.Left - fromBox.Right) / 2.0);
                    double my1 = toBox.Top - 10;
                    newPoint = new AlfaDPoint(fromBox.Left - 10, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(fromBox.Left - 10, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, endPoint.Y);
                    points.Add(newPoint);
                    points.Add(endPoint);
                }
                else
                {
                    mx = toBox.Right + Math.Floor((fromBox.Left - toBox.Right) / 2.0);
                    double my1 = toBox.Top - 10;
                    newPoint = new AlfaDPoint(mx, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(toBox.Left - 10, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(toBox.Left - 10, endPoint.Y);
                    points.Add(newPoint);
                    points.Add(endPoint);
                }
                return;
            }
        }

        /// <summary>
        /// Формирует линию от боковой стороны одного узла к нижней стороне
        /// другого узла в соответствии с их расположением.
        /// </summary>
        /// <param name="fromBox">координаты блока, к которому присоединяется
        /// начало линии связи.</param>
        /// <param name="fromPort">порт предыдущего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="toBox">координаты блока, к которому присоединяется
        /// конец линии связи.</param>
        /// <param name="toPort">порт следующего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkSideBottom(ref AlfaDRect fromBox,
            AlfaRectanglePort fromPort,
            ref AlfaDRect toBox,
            AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Handles Side→Bottom. A Bottom start is normalised by swapping the boxes, adopting
            // the other port and reversing the points, and the points are reversed back before
            // returning.
            bool bReverse = false;
            if (fromPort == AlfaRectanglePort.Bottom)
            {
                AlfaDRect r = fromBox;
                fromBox = toBox;
                toBox = r;
                fromPort = toPort;
                bReverse = true;
                ReverseLinkPoints();
            }

            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];
            AlfaDPoint newPoint = AlfaDPoint.Empty;
            if (bCenterConnection)
            {
                // With center connection, the end sits one unit inside the target's bottom edge at
                // its center X.
                endPoint = new AlfaDPoint(toCenter.X, toBox.Bottom - 1);
            }

            points.Clear();
            if (fromPort == AlfaRectanglePort.Right)
            {
                if (bCenterConnection)
                {
                    beginPoint = new AlfaDPoint(fromBox.Right - 1, fromCenter.Y);
                }
                points.Add(beginPoint);

                // The target's bottom is below the start box's top, so the route has to come up
                // from underneath. It passes either beyond both boxes or through the middle of the
                // horizontal gap between them, before running 10 units below the target.
                if (toBox.Bottom > fromBox.Top)
                {
                    double mx, my1;
                    if (toBox.Left < fromBox.Right)
                    {
                        mx = Math.Max(fromBox.Right, toBox.Right) + 10;
                        my1 = Math.Max(fromBox.Bottom, toBox.Bottom) + 10;
                    }
                    else
                    {
                        mx = fromBox.Right + Math.Floor((toBox.Left - fromBox.Right) / 2.0);
                        my1 = toBox.Bottom + 10;
                    }
                    newPoint = new AlfaDPoint(mx, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, my1);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                }
                else
                {
                    // The target is entirely above. If its column is more than 10 units to the
                    // right, an L-shape reaches its bottom directly.
                    if (endPoint.X > fromBox.Right + 10)
                    {
                        newPoint = new AlfaDPoint(endPoint.X, beginPoint.Y);
                        points.Add(newPoint);
                        points.Add(endPoint);
                        if (bReverse)
                        {
                            ReverseLinkPoints();
                        }
                        return;
                    }

                    double mx = fromBox.Right + 10;

                    // Otherwise the route steps 10 right and rises to the middle of the vertical
                    // gap before crossing under the target.
                    double my1 = toBox.Bottom + Math.Floor((fromBox.Top - toBox.Bottom) / 2.0);
                    newPoint = new AlfaDPoint(mx, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, my1);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                }
                return;
            }
            else
            {
                // Left port mirror of the branch above, with all horizontal offsets going left.
                if (bCenterConnection)
                {
                    beginPoint = new AlfaDPoint(fromBox.Left + 1, fromCenter.Y);
                }
                points.Add(beginPoint);
                if (toBox.Bottom > fromBox.Top)
                {
                    double mx, my1;
                    if (toBox.Right < fromBox.Left)
                    {
                        mx = toBox.Right + Math.Floor((fromBox.Left - toBox.Right) / 2.0);
                        my1 = toBox.Bottom + 10;
                    }
                    else
                    {
                        mx = Math.Min(fromBox.Left, toBox.Left) - 10;
                        my1 = Math.Max(fromBox.Bottom, toBox.Bottom) + 10;
                    }
                    newPoint = new AlfaDPoint(mx, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, my1);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                }
                else
                {
                    if (endPoint.X < fromBox.Left - 10)
                    {
                        newPoint = new AlfaDPoint(endPoint.X, beginPoint.Y);
                        points.Add(newPoint);
                        points.Add(endPoint);
                        if (bReverse)
                        {
                            ReverseLinkPoints();
                        }

                        return;
                    }

                    double mx = fromBox.Left - 10;

                    double my1 = toBox.Bottom + Math.Floor((fromBox.Top - toBox.Bottom) / 2.0);
                    newPoint = new AlfaDPoint(mx, beginPoint.Y);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(endPoint.X, my1);
                    points.Add(newPoint);
                    points.Add(endPoint);
                    if (bReverse)
                    {
                        ReverseLinkPoints();
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Формирует линию от нижней стороны одного узла к верхней стороне другого узла с
        /// учетом их расположения.
        /// </summary>
        /// <param name="fromBox">координаты блока, к которому присоединяется
        /// начало линии связи.</param>
        /// <param name="fromPort">порт предыдущего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="toBox">координаты блока, к которому присоединяется
        /// конец линии связи.</param>
        /// <param name="toPort">порт следующего блока, начиная с которого
        /// нужно вести линию</param>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkBottomTop(ref AlfaDRect fromBox,
            AlfaRectanglePort fromPort,
            ref AlfaDRect toBox,
            AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Handles Bottom→Top. A Top start swaps the boxes, adopts the other port and reverses
            // the points, and the points are reversed back before returning.
            bool bReverse = false;
            if (fromPort == AlfaRectanglePort.Top)
            {
                AlfaDRect r = fromBox;
                fromBox = toBox;
                toBox = r;
                fromPort = toPort;
                bReverse = true;
                ReverseLinkPoints();
            }
            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];
            AlfaDPoint newPoint = AlfaDPoint.Empty;
            if (bCenterConnection)
            {
                beginPoint = new AlfaDPoint(fromCenter.X, fromBox.Bottom - 1);
                endPoint = new AlfaDPoint(toCenter.X, toBox.Top + 1);
            }
            points.Clear();
            points.Add(beginPoint);
            // Vertically aligned ends with a gap between the boxes are joined by one straight
            // segment.
            if ((endPoint.X == beginPoint.X) && (fromBox.Bottom < toBox.Top))
            {
                points.Add(endPoint);
                if (bReverse)
                {
                    ReverseLinkPoints();
                }
                return;
            }
            // my is a 4-unit step below the start box. When that step is still above the target, a
            // Z-shape through the middle of the gap is used: Bottom 50 and Top 90 give a crossing
            // at y = 70.
            double my = fromBox.Bottom + 4;
            if (my < toBox.Top)
            {
                double my1 = fromBox.Bottom +
                    Math.Floor((toBox.Top - fromBox.Bottom) / 2.0);
                newPoint = new AlfaDPoint(beginPoint.X, my1);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, my1);
                points.Add(newPoint);
                points.Add(endPoint);
                if (bReverse)
                {
                    ReverseLinkPoints();
                }
                return;
            }

            // The boxes are side by side without room below: the route drops 4, crosses to the
            // middle of the horizontal gap, climbs to 4 above the target and comes down into its
            // top.
            if ((toBox.Right < fromBox.Left) || (toBox.Left > fromBox.Right))
            {
                double my1 = toBox.Top - 4;
                double mx;
                if (fromBox.Left > toBox.Right)
                {
                    mx = toBox.Right +
                        Math.Floor((fromBox.Left - toBox.Right) / 2.0);
                }
                else
                {
                    mx = fromBox.Right + Math.Floor((toBox.Left - fromBox.Right) / 2.0);
                }

                newPoint = new AlfaDPoint(beginPoint.X, my);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, my);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, my1);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, my1);
                points.Add(newPoint);
                points.Add(endPoint);
                if (bReverse)
                {
                    ReverseLinkPoints();
                }

                return;
            }
            // The boxes overlap in both directions, so the route goes around 10 units past the
            // rightmost right edge of the two boxes.
            double my2 = toBox.Top - 4;
            double mx2 = Math.Max(fromBox.Right, toBox.Right) + 10;
            newPoint = new AlfaDPoint(beginPoint.X, my);
            points.Add(newPoint);
            newPoint = new AlfaDPoint(mx2, my);
            points.Add(newPoint);
            newPoint = new AlfaDPoint(mx2, my2);
            points.Add(newPoint);
            newPoint = new AlfaDPoint(endPoint.X, my2);
            points.Add(newPoint);
            points.Add(endPoint);
            if (bReverse)
            {
                ReverseLinkPoints();
            }
        }

        /// <summary>
        /// Формирует линию от верхней стороны одного узла к верхней стороне другого узла
        /// с учетом их расположения.
        /// </summary>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkTopTop(ref AlfaDRect fromBox,
            AlfaRectanglePort fromPort,
            ref AlfaDRect toBox,
            AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Top→Top needs no normalisation, because the case is symmetric.
            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];
            AlfaDPoint newPoint = AlfaDPoint.Empty;
            if (bCenterConnection)
            {
                beginPoint = new AlfaDPoint(fromCenter.X, fromBox.Top + 1);
                endPoint = new AlfaDPoint(toCenter.X, toBox.Top + 1);
            }
            points.Clear();
            points.Add(beginPoint);
            // Horizontally separate boxes get a U-turn 10 above the higher top.
            if ((fromBox.Right < toBox.Left) || (fromBox.Left > toBox.Right))
            {
                double my = Math.Min(fromBox.Top - 10, toBox.Top - 10);

                newPoint = new AlfaDPoint(beginPoint.X, my);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, my);
                points.Add(newPoint);
                points.Add(endPoint);
                return;
            }
            // The start box is above the target: the route goes up, passes right of both boxes,
            // comes down to the middle of the gap and drops into the target's top.
            if (fromBox.Bottom < toBox.Top)
            {
                double my1 = fromBox.Top - 10;
                double my2 = fromBox.Bottom +
                    Math.Floor((toBox.Top - fromBox.Bottom) / 2.0);
                double mx = Math.Max(fromBox.Right, toBox.Right) + 10;
                newPoint = new AlfaDPoint(beginPoint.X, my1);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, my1);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, my2);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, my2);
                points.Add(newPoint);
                points.Add(endPoint);

                return;
            }
            else
            {
                double my1 = toBox.Top - 10;
                double my2 = toBox.Bottom +
                    Math.Floor((fromBox.Top - toBox.Bottom) / 2.0);
                double mx = Math.Max(fromBox.Right, toBox.Right) + 10;
                newPoint = new AlfaDPoint(beginPoint.X, my2);
                // For a self-link, both ends are on the same top, so a single hop 10 above the box
                // joins them.
                if ((Object)from == (Object)to)
                {
                    points.Add(new AlfaDPoint(beginPoint.X, my1));
                }
                else
                {
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my2);
                    points.Add(newPoint);
                    newPoint = new AlfaDPoint(mx, my1);
                    points.Add(newPoint);
                }
                newPoint = new AlfaDPoint(endPoint.X, my1);
                points.Add(newPoint);
                points.Add(endPoint);
            }
        }

        /// <summary>
        /// Формирует линию от нижней стороны одного узла к нижней стороне другого узла
        /// с учетом их расположения.
        /// </summary>
        /// <param name="bCenterConnection">Признак присоединения к центру присоединяемых узлов</param>
        public void CreateLinkBottomBottom(ref AlfaDRect fromBox,
            AlfaRectanglePort fromPort,
            ref AlfaDRect toBox,
            AlfaRectanglePort toPort, bool bCenterConnection)
        {
            // Bottom→Bottom mirrors CreateLinkTopTop, with all detours passing below the boxes.
            AlfaDPoint toCenter = toBox.Center;
            toCenter.Round();
            AlfaDPoint fromCenter = fromBox.Center;
            fromCenter.Round();
            AlfaDPoint beginPoint = points[0];
            AlfaDPoint endPoint = points[points.Count - 1];
            AlfaDPoint newPoint = AlfaDPoint.Empty;
            if (bCenterConnection)
            {
                beginPoint = new AlfaDPoint(fromCenter.X, fromBox.Bottom - 1);
                endPoint = new AlfaDPoint(toCenter.X, toBox.Bottom - 1);
            }
            points.Clear();
            points.Add(beginPoint);
            // Horizontally separate boxes get a U-turn 10 below the lower bottom.
            if ((fromBox.Right < toBox.Left) || (fromBox.Left > toBox.Right))
            {
                double my = Math.Max(fromBox.Bottom + 10, toBox.Bottom + 10);

                newPoint = new AlfaDPoint(beginPoint.X, my);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, my);
                points.Add(newPoint);
                points.Add(endPoint);
                return;
            }
            // The start box is below the target: the route drops 10, passes right of both, climbs
            // to the middle of the gap and comes down onto the target's bottom.
            if (fromBox.Top > toBox.Bottom)
            {
                double my1 = fromBox.Bottom + 10;
                double my = toBox.Bottom +
                    Math.Floor((fromBox.Top - toBox.Bottom) / 2.0);
                double mx = Math.Max(fromBox.Right, toBox.Right) + 10;
                newPoint = new AlfaDPoint(beginPoint.X, my1);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, my1);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx, my);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(endPoint.X, my);
                points.Add(newPoint);
                points.Add(endPoint);
                return;
            }

            double my2 = toBox.Bottom + 10;
            double my3 = fromBox.Bottom +
                Math.Floor((toBox.Top - fromBox.Bottom) / 2.0);
            double mx2 = Math.Max(fromBox.Right, toBox.Right) + 10;
            newPoint = new AlfaDPoint(beginPoint.X, my3);
            // For a self-link, a single hop 10 below the box joins the two bottom ends.
            if ((Object)from == (Object)to)
            {
                points.Add(new AlfaDPoint(beginPoint.X, my2));
            }
            else
            {
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx2, my3);
                points.Add(newPoint);
                newPoint = new AlfaDPoint(mx2, my2);
                points.Add(newPoint);
            }
            newPoint = new AlfaDPoint(endPoint.X, my2);
            points.Add(newPoint);
            points.Add(endPoint);
        }

        /// <summary>
        /// Метод, переворачивающий точки линии связи.
        /// </summary>
        protected void ReverseLinkPoints()
        {
            // Reverses the route in place. The CreateLink builders call this in pairs, before and
            // after building, so a reversed case ends with the points back in start-to-end order.
            points.Reverse();
        }
    }
}
