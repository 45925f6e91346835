// Stand-in for yFiles' yWorks.Algorithms.Geometry.Rectangle2D (not served by NuGet): only the members this product calls.
namespace yWorks.Algorithms.Geometry
{
    public class Rectangle2D
    {
        public Rectangle2D()
        {
        }

        public Rectangle2D(double x, double y, double width, double height)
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

        public override string ToString() => "Rectangle2D(" + X + ", " + Y + ", " + Width + ", " + Height + ")";
    }
}
