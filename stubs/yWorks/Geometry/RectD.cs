// Stand-in for yFiles' yWorks.Geometry.RectD (not served by NuGet): only the members this product calls.
namespace yWorks.Geometry
{
    public struct RectD
    {
        public RectD(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double MinX => X;

        public double MinY => Y;

        public double MaxX => X + Width;

        public double MaxY => Y + Height;

        public double CenterX => X + Width / 2;

        public double CenterY => Y + Height / 2;

        public PointD Center => new PointD(CenterX, CenterY);

        public override string ToString() => "RectD(" + X + ", " + Y + ", " + Width + ", " + Height + ")";
    }
}
