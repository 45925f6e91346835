// Stand-in for yFiles' yWorks.Algorithms.Geometry.YDimension (not served by NuGet): only the members this product calls.
namespace yWorks.Algorithms.Geometry
{
    public class YDimension
    {
        public YDimension(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }

        public override string ToString() => "YDimension(" + Width + ", " + Height + ")";
    }
}
