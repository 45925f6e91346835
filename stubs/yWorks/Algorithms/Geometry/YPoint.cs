// Stand-in for yFiles' yWorks.Algorithms.Geometry.YPoint (not served by NuGet): only the members this product calls.
using System;

namespace yWorks.Algorithms.Geometry
{
    public struct YPoint : IEquatable<YPoint>
    {
        public YPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static readonly YPoint Origin = new YPoint(0, 0);

        public double X { get; }

        public double Y { get; }

        public static double Distance(YPoint a, YPoint b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        public double DistanceTo(YPoint other) => Distance(this, other);

        public YPoint MoveBy(double dx, double dy) => new YPoint(X + dx, Y + dy);

        public static YPoint operator +(YPoint a, YPoint b) => new YPoint(a.X + b.X, a.Y + b.Y);

        public static YPoint operator -(YPoint a, YPoint b) => new YPoint(a.X - b.X, a.Y - b.Y);

        public static bool operator ==(YPoint a, YPoint b) => a.Equals(b);

        public static bool operator !=(YPoint a, YPoint b) => !a.Equals(b);

        public bool Equals(YPoint other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is YPoint p && Equals(p);

        public override int GetHashCode() => X.GetHashCode() * 31 + Y.GetHashCode();

        public override string ToString() => "YPoint(" + X + ", " + Y + ")";
    }
}
