using System;
using System.Drawing;
using System.Globalization;

namespace QuanoLix
{
    /// <summary>
    /// A rectangle with double coordinates, used for logical (document) boxes of diagrams and
    /// graphics. It is kept as its four edges: setting Left, Top, Right, Bottom or a corner moves
    /// that edge only (the opposite edge stays), while setting X, Y or Location moves the whole
    /// rectangle and setting Width, Height or Size moves the right and bottom edges. It is a
    /// value type: copies are independent.
    /// </summary>
    public struct AlfaDRect : IEquatable<AlfaDRect>
    {
        /// <summary>
        /// The rectangle with all edges at 0.
        /// </summary>
        public static readonly AlfaDRect Empty = new AlfaDRect(0, 0, 0, 0);

        private double left;
        private double top;
        private double right;
        private double bottom;

        public AlfaDRect(double aX, double aY, double aWidth, double aHeight)
        {
            left = aX;
            top = aY;
            right = aX + aWidth;
            bottom = aY + aHeight;
        }

        public AlfaDRect(AlfaDRect aRect)
        {
            left = aRect.left;
            top = aRect.top;
            right = aRect.right;
            bottom = aRect.bottom;
        }

        public AlfaDRect(AlfaDPoint aLocation, AlfaDSize aSize)
            : this(aLocation.X, aLocation.Y, aSize.Width, aSize.Height)
        {
        }

        /// <summary>
        /// The rectangle from the first corner to the second one. When the second corner lies
        /// left of or above the first, the width or height is negative: use Normalize.
        /// </summary>
        public AlfaDRect(AlfaDPoint aTopLeft, AlfaDPoint aBottomRight)
        {
            left = aTopLeft.X;
            top = aTopLeft.Y;
            right = aBottomRight.X;
            bottom = aBottomRight.Y;
        }

        public static AlfaDRect FromLTRB(double aLeft, double aTop, double aRight, double aBottom)
        {
            AlfaDRect rect = new AlfaDRect();
            rect.left = aLeft;
            rect.top = aTop;
            rect.right = aRight;
            rect.bottom = aBottom;
            return rect;
        }

        #region Edges and position

        /// <summary>
        /// The left edge; setting it moves the whole rectangle.
        /// </summary>
        public double X
        {
            get { return left; }
            set { right += value - left; left = value; }
        }

        /// <summary>
        /// The top edge; setting it moves the whole rectangle.
        /// </summary>
        public double Y
        {
            get { return top; }
            set { bottom += value - top; top = value; }
        }

        public double Left
        {
            get { return left; }
            set { left = value; }
        }

        public double Top
        {
            get { return top; }
            set { top = value; }
        }

        public double Right
        {
            get { return right; }
            set { right = value; }
        }

        public double Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        public double Width
        {
            get { return right - left; }
            set { right = left + value; }
        }

        public double Height
        {
            get { return bottom - top; }
            set { bottom = top + value; }
        }

        /// <summary>
        /// The top-left corner; setting it moves the whole rectangle.
        /// </summary>
        public AlfaDPoint Location
        {
            get { return new AlfaDPoint(left, top); }
            set { X = value.X; Y = value.Y; }
        }

        /// <summary>
        /// Width and height; setting it keeps the top-left corner.
        /// </summary>
        public AlfaDSize Size
        {
            get { return new AlfaDSize(Width, Height); }
            set { Width = value.Width; Height = value.Height; }
        }

        public AlfaDPoint TopLeft
        {
            get { return new AlfaDPoint(left, top); }
            set { left = value.X; top = value.Y; }
        }

        public AlfaDPoint TopRight
        {
            get { return new AlfaDPoint(right, top); }
            set { right = value.X; top = value.Y; }
        }

        public AlfaDPoint BottomLeft
        {
            get { return new AlfaDPoint(left, bottom); }
            set { left = value.X; bottom = value.Y; }
        }

        public AlfaDPoint BottomRight
        {
            get { return new AlfaDPoint(right, bottom); }
            set { right = value.X; bottom = value.Y; }
        }

        public double CenterX
        {
            get { return (left + right) / 2.0; }
        }

        public double CenterY
        {
            get { return (top + bottom) / 2.0; }
        }

        public AlfaDPoint Center
        {
            get { return new AlfaDPoint(CenterX, CenterY); }
        }

        /// <summary>
        /// True when the rectangle has no area (width or height zero or negative).
        /// </summary>
        public bool IsEmpty
        {
            get { return right <= left || bottom <= top; }
        }

        #endregion

        #region Changes

        /// <summary>
        /// Swaps the edges where the width or height is negative.
        /// </summary>
        public void Normalize()
        {
            if (left > right)
            {
                double t = left;
                left = right;
                right = t;
            }
            if (top > bottom)
            {
                double t = top;
                top = bottom;
                bottom = t;
            }
        }

        /// <summary>
        /// A normalized copy (see Normalize); this rectangle is not changed.
        /// </summary>
        public AlfaDRect Normalized()
        {
            AlfaDRect rect = this;
            rect.Normalize();
            return rect;
        }

        /// <summary>
        /// Moves the left and right edges out by dx and the top and bottom edges out by dy
        /// (negative values shrink the rectangle).
        /// </summary>
        public void Inflate(double dx, double dy)
        {
            left -= dx;
            right += dx;
            top -= dy;
            bottom += dy;
        }

        /// <summary>
        /// An inflated copy (see Inflate); this rectangle is not changed.
        /// </summary>
        public AlfaDRect InflatedBy(double dx, double dy)
        {
            AlfaDRect rect = this;
            rect.Inflate(dx, dy);
            return rect;
        }

        public void Offset(double dx, double dy)
        {
            left += dx;
            right += dx;
            top += dy;
            bottom += dy;
        }

        /// <summary>
        /// A moved copy; this rectangle is not changed.
        /// </summary>
        public AlfaDRect OffsetBy(double dx, double dy)
        {
            AlfaDRect rect = this;
            rect.Offset(dx, dy);
            return rect;
        }

        /// <summary>
        /// Rounds the edges to 8 decimals (halves away from zero).
        /// </summary>
        public void Round8()
        {
            left = Math.Round(left, 8, MidpointRounding.AwayFromZero);
            top = Math.Round(top, 8, MidpointRounding.AwayFromZero);
            right = Math.Round(right, 8, MidpointRounding.AwayFromZero);
            bottom = Math.Round(bottom, 8, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds the edges inwards to whole numbers, so the result lies inside the rectangle.
        /// </summary>
        public void DeflatedRound()
        {
            left = Math.Ceiling(left);
            top = Math.Ceiling(top);
            right = Math.Floor(right);
            bottom = Math.Floor(bottom);
        }

        /// <summary>
        /// Rounds the edges outwards to whole numbers, so the result holds the rectangle.
        /// </summary>
        public void InflatedRound()
        {
            left = Math.Floor(left);
            top = Math.Floor(top);
            right = Math.Ceiling(right);
            bottom = Math.Ceiling(bottom);
        }

        /// <summary>
        /// The parts of aRect (device units) that lie outside aCut, as up to four rectangles: the
        /// bands above and below aCut across aRect's width, then those left and right of it
        /// between them. aRect itself when they do not meet; none when aCut covers it.
        /// </summary>
        public static Rectangle[] SubtractDevRectangles(Rectangle aRect, Rectangle aCut)
        {
            Rectangle common = Rectangle.Intersect(aRect, aCut);
            if (common.IsEmpty)
                return aRect.IsEmpty ? new Rectangle[0] : new Rectangle[] { aRect };
            System.Collections.Generic.List<Rectangle> parts = new System.Collections.Generic.List<Rectangle>(4);
            if (common.Top > aRect.Top)
                parts.Add(Rectangle.FromLTRB(aRect.Left, aRect.Top, aRect.Right, common.Top));
            if (common.Bottom < aRect.Bottom)
                parts.Add(Rectangle.FromLTRB(aRect.Left, common.Bottom, aRect.Right, aRect.Bottom));
            if (common.Left > aRect.Left)
                parts.Add(Rectangle.FromLTRB(aRect.Left, common.Top, common.Left, common.Bottom));
            if (common.Right < aRect.Right)
                parts.Add(Rectangle.FromLTRB(common.Right, common.Top, aRect.Right, common.Bottom));
            return parts.ToArray();
        }

        /// <summary>
        /// The whole-number rectangle with each edge rounded to the nearest whole number
        /// (halves away from zero).
        /// </summary>
        public static Rectangle Round(AlfaDRect aRect)
        {
            int l = (int)Math.Round(aRect.left, MidpointRounding.AwayFromZero);
            int t = (int)Math.Round(aRect.top, MidpointRounding.AwayFromZero);
            int r = (int)Math.Round(aRect.right, MidpointRounding.AwayFromZero);
            int b = (int)Math.Round(aRect.bottom, MidpointRounding.AwayFromZero);
            return Rectangle.FromLTRB(l, t, r, b);
        }

        #endregion

        #region Tests

        /// <summary>
        /// True when the point lies inside the rectangle or on its edge.
        /// </summary>
        public bool Contains(AlfaDPoint aPoint)
        {
            return aPoint.X >= left && aPoint.X <= right && aPoint.Y >= top && aPoint.Y <= bottom;
        }

        /// <summary>
        /// True when the given rectangle lies wholly inside this one (edges may coincide).
        /// </summary>
        public bool Contains(AlfaDRect aRect)
        {
            return aRect.left >= left && aRect.right <= right && aRect.top >= top && aRect.bottom <= bottom;
        }

        /// <summary>
        /// True when the two rectangles overlap or share an edge or corner.
        /// </summary>
        public bool Touches(AlfaDRect aRect)
        {
            return aRect.left <= right && aRect.right >= left && aRect.top <= bottom && aRect.bottom >= top;
        }

        #endregion

        public void PutIntoBuffer(AlfaBuffer buffer)
        {
            buffer.Put(left);
            buffer.Put(top);
            buffer.Put(right);
            buffer.Put(bottom);
        }

        public void GetFromBuffer(AlfaBuffer buffer)
        {
            left = buffer.GetDouble();
            top = buffer.GetDouble();
            right = buffer.GetDouble();
            bottom = buffer.GetDouble();
        }

        public bool Equals(AlfaDRect other)
        {
            return left == other.left && top == other.top && right == other.right && bottom == other.bottom;
        }

        public override bool Equals(object obj)
        {
            return obj is AlfaDRect && Equals((AlfaDRect)obj);
        }

        public override int GetHashCode()
        {
            int hash = left.GetHashCode();
            hash = hash * 397 ^ top.GetHashCode();
            hash = hash * 397 ^ right.GetHashCode();
            return hash * 397 ^ bottom.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}, Width={2}, Height={3}}}", left, top, Width, Height);
        }

        #region Operators

        public static bool operator ==(AlfaDRect aRect1, AlfaDRect aRect2)
        {
            return aRect1.Equals(aRect2);
        }

        public static bool operator !=(AlfaDRect aRect1, AlfaDRect aRect2)
        {
            return !aRect1.Equals(aRect2);
        }

        /// <summary>
        /// The smallest rectangle that holds both (the rectangles are taken as they are, so a
        /// zero-size rectangle still counts with its position).
        /// </summary>
        public static AlfaDRect operator |(AlfaDRect aRect1, AlfaDRect aRect2)
        {
            return FromLTRB(Math.Min(aRect1.left, aRect2.left), Math.Min(aRect1.top, aRect2.top),
                Math.Max(aRect1.right, aRect2.right), Math.Max(aRect1.bottom, aRect2.bottom));
        }

        /// <summary>
        /// The part both rectangles cover; an empty rectangle (zero size) where they do not meet.
        /// </summary>
        public static AlfaDRect operator &(AlfaDRect aRect1, AlfaDRect aRect2)
        {
            double l = Math.Max(aRect1.left, aRect2.left), t = Math.Max(aRect1.top, aRect2.top);
            double r = Math.Min(aRect1.right, aRect2.right), b = Math.Min(aRect1.bottom, aRect2.bottom);
            if (r < l || b < t)
                return FromLTRB(l, t, l, t);
            return FromLTRB(l, t, r, b);
        }

        /// <summary>
        /// The rectangle moved by the offset.
        /// </summary>
        public static AlfaDRect operator +(AlfaDRect aRect, AlfaDSize anOffset)
        {
            return aRect.OffsetBy(anOffset.Width, anOffset.Height);
        }

        public static implicit operator RectangleF(AlfaDRect aRect)
        {
            return new RectangleF((float)aRect.left, (float)aRect.top, (float)aRect.Width, (float)aRect.Height);
        }

        /// <summary>
        /// Rounds the edges to whole numbers, as Round does.
        /// </summary>
        public static implicit operator Rectangle(AlfaDRect aRect)
        {
            return Round(aRect);
        }

        #endregion
    }
}
