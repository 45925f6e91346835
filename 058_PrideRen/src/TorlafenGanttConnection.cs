/*
 * Represents a link drawn between two gantt items as a polyline of screen points, with an optional
 * date at each end, a color, a dash style and a dependency label. The points are set from outside.
 * OffsetToScroll shifts them together with the inherited rectangles. The hit test tries the
 * inherited visual rectangle first, then each segment of the polyline with a one-pixel tolerance.
 * GetAreaPolyPoints turns the polyline into a thin closed outline, and the other geometry methods
 * flatten that outline or box the points.
 */
namespace PrideRen {
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using QuanoLix;
    using System;

    public class AlfaGanttConnection : AlfaGanttItemBase {
        AlfaGanttItemBase fromItem;
        AlfaGanttItemBase toItem;
        /// <summary>
        /// Where each end attaches; the Date value lets Hint show fromDate or toDate.
        /// </summary>
        GanttConnectionPosition fromPosition = GanttConnectionPosition.End;
        GanttConnectionPosition toPosition = GanttConnectionPosition.End;
        /// <summary>
        /// DateTime.MinValue marks a date as unset, and Hint skips an unset date even when its
        /// position is Date.
        /// </summary>
        DateTime fromDate = DateTime.MinValue;
        DateTime toDate = DateTime.MinValue;
        Color color = Color.DarkGray;
        string dependencytype = "";
        /// <summary>
        /// Screen-space vertices of the drawn line; null until assigned, and every method here
        /// treats null as having no line.
        /// </summary>
        Point[] points;

        public AlfaGanttConnection(AlfaGuiScheme aGuiScheme)
            : base(aGuiScheme) {
        }

        /// <summary>
        /// Stores both ends as given, with no null check; both positions stay at End.
        /// </summary>
        public AlfaGanttConnection(AlfaGuiScheme aGuiScheme, AlfaGanttItemBase aFromItem, AlfaGanttItemBase aToItem)
            : this(aGuiScheme) {
            this.fromItem = aFromItem;
            this.toItem = aToItem;
        }

        public AlfaGanttItemBase FromItem { // read-write property
            get {
                return fromItem;
            }
            set {
                fromItem = value;
            }
        }

        public AlfaGanttItemBase ToItem { // read-write property
            get {
                return toItem;
            }
            set {
                toItem = value;
            }
        }

        public GanttConnectionPosition FromPosition { // read-write property
            get {
                return fromPosition;
            }
            set {
                fromPosition = value;
            }
        }

        public GanttConnectionPosition ToPosition { // read-write property
            get {
                return toPosition;
            }
            set {
                toPosition = value;
            }
        }

        public DateTime FromDate { // read-write property
            get {
                return fromDate;
            }
            set {
                fromDate = value;
            }
        }

        public string DependencyType { // read-write property
            get
            {
                return dependencytype;
            }
            set
            {
                dependencytype = value;
            }
        }

        public DateTime ToDate { // read-write property
            get {
                return toDate;
            }
            set {
                toDate = value;
            }
        }

        public Color Color { // read-write property
            get {
                return color;
            }
            set {
                color = value;
            }
        }

        public DashStyle LineStyle { get; set; } 

        /// <summary>
        /// A hint set through the setter wins. Otherwise the result is the image text, a space, and
        /// a date range built from the ends whose position is Date and whose date is set. When both
        /// ends give the same date, it is shown once.
        /// </summary>
        public override string Hint {
            get {
                if (hint != "")
                    return hint;
                string result = "";
                if (this.refImage != null && this.refImage.Image != "")
                    result += this.refImage.Image;
                string dates = "";
                if (fromPosition == GanttConnectionPosition.Date && fromDate != DateTime.MinValue)
                    dates = fromDate.ToShortDateString();
                if (toPosition == GanttConnectionPosition.Date && toDate != DateTime.MinValue) {
                    if (dates != "") {
                        if (toDate != fromDate)
                            dates += " - " + toDate.ToShortDateString();
                    }
                    else
                        dates = toDate.ToShortDateString();
                }
                result += " " + dates;
                return result;
            }
            set {
                hint = value;
            }
        }

        public Point[] Points { // read-write property
            get {
                return points;
            }
            set {
                points = value;
            }
        }

        public override void OffsetToScroll(Size offset) {
            base.OffsetToScroll(offset);
            // Point is a struct, so each element is copied, moved and written back; offsetting
            // only the local copy would leave the array unchanged.
            if (points != null)
                for (int i = 0;i < points.Length;i++) {
                    Point point = points[i];
                    point.Offset(-offset.Width,-offset.Height);
                    points[i] = point;
                }
        }

        /// <summary>
        /// Builds a closed outline one pixel to either side of the polyline. The first half of the
        /// array walks forward along one side and the second half walks back along the other, so
        /// index i pairs with length*2-1-i. A segment wider than it is tall is shifted in Y, any
        /// other in X, and each shared vertex takes the shift of the later segment. Example: points
        /// (0,0),(10,0),(10,10) give (0,-1),(9,0),(9,10),(11,10),(11,0),(0,1). Fewer than two
        /// points give null.
        /// </summary>
        public Point[] GetAreaPolyPoints() {
            Point[] polyPoints = null;
            int shift = 1;
            if (points != null && points.Length > 1) {
                polyPoints = new Point[points.Length * 2];
                int halfLength = polyPoints.Length - 1;
                for (int i = 0;i < points.Length - 1;i++) {
                    Point a = points[i];
                    Point b = points[i + 1];
                    if (Math.Abs(b.X - a.X) > Math.Abs(b.Y - a.Y)) {
                        polyPoints[i] = new Point(a.X,a.Y - shift);
                        polyPoints[halfLength - i] = new Point(a.X,a.Y + shift);
                        polyPoints[i + 1] = new Point(b.X,b.Y - shift);
                        polyPoints[halfLength - (i + 1)] = new Point(b.X,b.Y + shift);
                    }
                    else {
                        polyPoints[i] = new Point(a.X - shift,a.Y);
                        polyPoints[halfLength - i] = new Point(a.X + shift,a.Y);
                        polyPoints[i + 1] = new Point(b.X - shift,b.Y);
                        polyPoints[halfLength - (i + 1)] = new Point(b.X + shift,b.Y);
                    }
                }
            }
            return polyPoints;
        }

        /// <summary>
        /// Flattens the outline into x0,y0,x1,y1,..., so the array is twice as long as the outline;
        /// null when there is no outline.
        /// </summary>
        public int[] GetAreaPolyPointsAsInt() {
            Point[] polyPoints = GetAreaPolyPoints();
            int[] polyArray = null;
            if (polyPoints != null) {
                polyArray = new int[polyPoints.Length * 2];
                for (int i = 0;i < polyPoints.Length;i++) {
                    Point item = polyPoints[i];
                    polyArray[i * 2] = item.X;
                    polyArray[i * 2 + 1] = item.Y;
                }
            }
            return polyArray;
        }

        /// <summary>
        /// Grows a box from the first point, moving the corner for points to the left or above and
        /// widening for points to the right or below. Example: (5,5),(2,8),(7,1) give X 2, Y 1,
        /// width 5, height 7. No points give an empty box at the origin.
        /// </summary>
        public Rectangle GetPointsRectangle() {
            Rectangle r = new Rectangle(0,0,0,0);
            if (points != null && points.Length > 0) {
                r.Location = points[0];
                for (int i = 1;i < points.Length;i++) {
                    Point p = points[i];
                    if (p.X < r.X) {
                        r.Width += (r.X - p.X);
                        r.X = p.X;
                    }
                    else
                        if (p.X > r.Right)
                        r.Width += (p.X - r.Right);
                    if (p.Y < r.Y) {
                        r.Height += (r.Y - p.Y);
                        r.Y = p.Y;
                    }
                    else
                        if (p.Y > r.Bottom)
                        r.Height += (p.Y - r.Bottom);
                }
            }
            return r;
        }

        /// <summary>
        /// Each consecutive pair of points is tested as one segment. The break stops before the
        /// last point so points[i + 1] stays in range, and a single point gives no segment and no
        /// hit.
        /// </summary>
        public override bool ContainsVisualPoint(Point aPoint) {
            if (base.ContainsVisualPoint(aPoint))
                return true;
            if (points == null)
                return false;
            else {
                for (int i = 0;i < points.Length;i++) {
                    if (i == points.Length - 1) break;
                    if (ContainsPoint(points[i],points[i + 1],aPoint))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Tests whether point lies on the segment within one pixel. Near-vertical and
        /// near-horizontal segments use a one-pixel band plus a sign test: (point - start)/(end -
        /// point) is not negative only when point lies between the ends on that axis. Example:
        /// start (10,0), end (10,20) and point (11,5) give |11-10| = 1 and 5/15 ≥ 0, so it is a
        /// hit; point (10,30) gives 30/-10 &lt; 0, so it is a miss.
        /// </summary>
        private bool ContainsPoint(Point start,Point end,Point point) {
            double epsilon = 1;
            double delta = epsilon;
            if (Math.Abs(start.X - end.X) < epsilon) {
                if (Math.Abs(point.X - start.X) <= delta) {
                    if ((end.Y == point.Y) || ((double)(point.Y - start.Y) / (double)(end.Y - point.Y) >= 0)) {
                        return true;
                    }
                }
                return false;
            }
            if (Math.Abs(start.Y - end.Y) < epsilon) {
                if (Math.Abs(point.Y - start.Y) <= delta) {
                    if ((end.X == point.X) || ((double)(point.X - start.X) / (double)(end.X - point.X) >= 0)) {
                        return true;
                    }
                }
                return false;
            }
            // For sloped segments, the same between-the-ends check runs on both axes. Then newy is
            // the line's X at point.Y minus point.X, and newx is the line's Y at point.X minus
            // point.Y; either one within a pixel counts as a hit.
            if ((Math.Abs(end.Y - point.Y) < epsilon) || ((double)(point.Y - start.Y) / (double)(end.Y - point.Y) >= 0)) {
                if ((Math.Abs(end.X - point.X) < epsilon) || ((double)(point.X - start.X) / (double)(end.X - point.X) >= 0)) {
                    double newy = ((double)point.Y - (double)start.Y) * (end.X - start.X) / ((double)end.Y - (double)start.Y) + start.X - point.X;
                    double newx = ((double)point.X - (double)start.X) * (end.Y - start.Y) / ((double)end.X - (double)start.X) + start.Y - point.Y;
                    if (Math.Abs(newy) <= delta || Math.Abs(newx) <= delta) {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
