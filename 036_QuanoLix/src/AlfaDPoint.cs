using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// A point with double coordinates, used for logical (document) coordinates of diagrams and
    /// graphics. It is a value type: copies are independent.
    /// </summary>
    public struct AlfaDPoint : IEquatable<AlfaDPoint>
    {
        /// <summary>
        /// The point (0, 0).
        /// </summary>
        public static readonly AlfaDPoint Empty = new AlfaDPoint(0, 0);

        private double x;
        private double y;

        public AlfaDPoint(double aX, double aY)
        {
            x = aX;
            y = aY;
        }

        public AlfaDPoint(AlfaDPoint aPoint)
        {
            x = aPoint.x;
            y = aPoint.y;
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Moves this point by the given distances.
        /// </summary>
        public void Offset(double dx, double dy)
        {
            x += dx;
            y += dy;
        }

        /// <summary>
        /// Returns a copy of this point moved by the given distances; this point is not changed.
        /// </summary>
        public AlfaDPoint OffsetBy(double dx, double dy)
        {
            return new AlfaDPoint(x + dx, y + dy);
        }

        /// <summary>
        /// Rounds both coordinates to whole numbers (halves away from zero).
        /// </summary>
        public void Round()
        {
            x = Math.Round(x, MidpointRounding.AwayFromZero);
            y = Math.Round(y, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds both coordinates to 8 decimals (halves away from zero), so that values computed
        /// along different paths compare equal.
        /// </summary>
        public void Round8()
        {
            x = Math.Round(x, 8, MidpointRounding.AwayFromZero);
            y = Math.Round(y, 8, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The point at the given distance from this one in the given direction. The angle is in
        /// degrees, counted counter-clockwise from the positive X axis as seen on the screen
        /// (Y grows downwards), so 90 degrees points up.
        /// </summary>
        public AlfaDPoint GetLinePoint(double anAngle, double aDistance)
        {
            double rad = anAngle * Math.PI / 180.0;
            return new AlfaDPoint(x + aDistance * Math.Cos(rad), y - aDistance * Math.Sin(rad));
        }

        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        public static double Distance(AlfaDPoint aPoint1, AlfaDPoint aPoint2)
        {
            double dx = aPoint2.x - aPoint1.x;
            double dy = aPoint2.y - aPoint1.y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// "X,Y" with invariant XML number formatting, as used in SVG path data.
        /// </summary>
        public string ToXmlString()
        {
            return XmlConvert.ToString(x) + "," + XmlConvert.ToString(y);
        }

        public void PutIntoBuffer(AlfaBuffer buffer)
        {
            buffer.Put(x);
            buffer.Put(y);
        }

        public void GetFromBuffer(AlfaBuffer buffer)
        {
            x = buffer.GetDouble();
            y = buffer.GetDouble();
        }

        public bool Equals(AlfaDPoint other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is AlfaDPoint && Equals((AlfaDPoint)obj);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}}}", x, y);
        }

        public static bool operator ==(AlfaDPoint aPoint1, AlfaDPoint aPoint2)
        {
            return aPoint1.Equals(aPoint2);
        }

        public static bool operator !=(AlfaDPoint aPoint1, AlfaDPoint aPoint2)
        {
            return !aPoint1.Equals(aPoint2);
        }

        public static AlfaDPoint operator +(AlfaDPoint aPoint, AlfaDSize aSize)
        {
            return new AlfaDPoint(aPoint.x + aSize.Width, aPoint.y + aSize.Height);
        }

        public static AlfaDPoint operator -(AlfaDPoint aPoint, AlfaDSize aSize)
        {
            return new AlfaDPoint(aPoint.x - aSize.Width, aPoint.y - aSize.Height);
        }

        /// <summary>
        /// The offset from the second point to the first one.
        /// </summary>
        public static AlfaDSize operator -(AlfaDPoint aPoint1, AlfaDPoint aPoint2)
        {
            return new AlfaDSize(aPoint1.x - aPoint2.x, aPoint1.y - aPoint2.y);
        }

        public static implicit operator AlfaDPoint(Point aPoint)
        {
            return new AlfaDPoint(aPoint.X, aPoint.Y);
        }

        public static implicit operator AlfaDPoint(PointF aPoint)
        {
            return new AlfaDPoint(aPoint.X, aPoint.Y);
        }

        public static implicit operator PointF(AlfaDPoint aPoint)
        {
            return new PointF((float)aPoint.x, (float)aPoint.y);
        }

        /// <summary>
        /// Rounds the coordinates to the nearest whole numbers (halves away from zero).
        /// </summary>
        public static explicit operator Point(AlfaDPoint aPoint)
        {
            return new Point((int)Math.Round(aPoint.x, MidpointRounding.AwayFromZero),
                (int)Math.Round(aPoint.y, MidpointRounding.AwayFromZero));
        }
    }
}
