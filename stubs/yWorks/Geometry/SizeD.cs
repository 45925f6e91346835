// Stand-in for yFiles' yWorks.Geometry.SizeD (not served by NuGet): only the members this product calls.
namespace yWorks.Geometry
{
    public struct SizeD
    {
        public SizeD(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsEmpty => Width <= 0 || Height <= 0;

        public override string ToString() => "SizeD(" + Width + ", " + Height + ")";
    }
}
