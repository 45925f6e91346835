// Stand-in for yFiles' yWorks.Geometry.PointD (not served by NuGet): only the members this product calls.
namespace yWorks.Geometry
{
    public struct PointD : IPoint
    {
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString() => "PointD(" + X + ", " + Y + ")";
    }
}
