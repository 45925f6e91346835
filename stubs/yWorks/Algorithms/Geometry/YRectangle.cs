// Stand-in for yFiles' yWorks.Algorithms.Geometry.YRectangle (not served by NuGet): only the members this product calls.
using System;

namespace yWorks.Algorithms.Geometry
{
    public class YRectangle : YDimension
    {
        public YRectangle(double x, double y, double width, double height) : base(width, height)
        {
            X = x;
            Y = y;
        }

        public YRectangle(YPoint location, YDimension size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public double X { get; }

        public double Y { get; }

        public YPoint Location => new YPoint(X, Y);

        public YPoint Center => new YPoint(X + Width / 2, Y + Height / 2);

        public double MaxX => X + Width;

        public double MaxY => Y + Height;

        public YRectangle BoundingBox => this;

        public YDimension Size => new YDimension(Width, Height);

        public bool Contains(double x, double y) => x >= X && x <= X + Width && y >= Y && y <= Y + Height;

        public bool Contains(YPoint p) => Contains(p.X, p.Y);

        public static bool Intersects(YRectangle a, YRectangle b) =>
            a != null && b != null && a.X < b.X + b.Width && b.X < a.X + a.Width && a.Y < b.Y + b.Height && b.Y < a.Y + a.Height;

        public static YRectangle Add(YRectangle a, YRectangle b)
        {
            if (a == null)
            {
                return b;
            }
            if (b == null)
            {
                return a;
            }
            double x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
            return new YRectangle(x, y, Math.Max(a.MaxX, b.MaxX) - x, Math.Max(a.MaxY, b.MaxY) - y);
        }

        public override string ToString() => "YRectangle(" + X + ", " + Y + ", " + Width + ", " + Height + ")";
    }
}
