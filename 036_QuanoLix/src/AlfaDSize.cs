using System;
using System.Drawing;
using System.Globalization;

namespace QuanoLix
{
    /// <summary>
    /// A size (or an offset) with double width and height, used for logical (document) sizes
    /// of diagrams and graphics. It is a value type: copies are independent.
    /// </summary>
    public struct AlfaDSize : IEquatable<AlfaDSize>
    {
        /// <summary>
        /// The size 0 by 0.
        /// </summary>
        public static readonly AlfaDSize Empty = new AlfaDSize(0, 0);

        private double width;
        private double height;

        public AlfaDSize(double aWidth, double aHeight)
        {
            width = aWidth;
            height = aHeight;
        }

        public AlfaDSize(AlfaDSize aSize)
        {
            width = aSize.width;
            height = aSize.height;
        }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Rounds width and height to whole numbers (halves away from zero).
        /// </summary>
        public void Round()
        {
            width = Math.Round(width, MidpointRounding.AwayFromZero);
            height = Math.Round(height, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds width and height to 8 decimals (halves away from zero).
        /// </summary>
        public void Round8()
        {
            width = Math.Round(width, 8, MidpointRounding.AwayFromZero);
            height = Math.Round(height, 8, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The smallest whole size that holds the given one (each dimension rounded up).
        /// </summary>
        public static Size Ceiling(AlfaDSize aSize)
        {
            return new Size((int)Math.Ceiling(aSize.width), (int)Math.Ceiling(aSize.height));
        }

        /// <summary>
        /// The largest whole size that fits into the given one (each dimension rounded down).
        /// </summary>
        public static Size Floor(AlfaDSize aSize)
        {
            return new Size((int)Math.Floor(aSize.width), (int)Math.Floor(aSize.height));
        }

        public bool Equals(AlfaDSize other)
        {
            return width == other.width && height == other.height;
        }

        public override bool Equals(object obj)
        {
            return obj is AlfaDSize && Equals((AlfaDSize)obj);
        }

        public override int GetHashCode()
        {
            return width.GetHashCode() ^ (height.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{Width={0}, Height={1}}}", width, height);
        }

        public static bool operator ==(AlfaDSize aSize1, AlfaDSize aSize2)
        {
            return aSize1.Equals(aSize2);
        }

        public static bool operator !=(AlfaDSize aSize1, AlfaDSize aSize2)
        {
            return !aSize1.Equals(aSize2);
        }

        public static AlfaDSize operator +(AlfaDSize aSize1, AlfaDSize aSize2)
        {
            return new AlfaDSize(aSize1.width + aSize2.width, aSize1.height + aSize2.height);
        }

        public static AlfaDSize operator -(AlfaDSize aSize1, AlfaDSize aSize2)
        {
            return new AlfaDSize(aSize1.width - aSize2.width, aSize1.height - aSize2.height);
        }

        public static implicit operator AlfaDSize(Size aSize)
        {
            return new AlfaDSize(aSize.Width, aSize.Height);
        }

        public static implicit operator SizeF(AlfaDSize aSize)
        {
            return new SizeF((float)aSize.width, (float)aSize.height);
        }

        /// <summary>
        /// Rounds width and height to the nearest whole numbers (halves away from zero).
        /// </summary>
        public static explicit operator Size(AlfaDSize aSize)
        {
            return new Size((int)Math.Round(aSize.width, MidpointRounding.AwayFromZero),
                (int)Math.Round(aSize.height, MidpointRounding.AwayFromZero));
        }
    }
}
