// Stand-in for yFiles' yWorks.Algorithms.Geometry.YOrientedRectangle (not served by NuGet): axis-parallel only, as this product creates it.
namespace yWorks.Algorithms.Geometry
{
    public class YOrientedRectangle
    {
        /// <summary>Anchor (x, y) is the lower left corner, as in yFiles.</summary>
        public YOrientedRectangle(double anchorX, double anchorY, double width, double height)
        {
            AnchorX = anchorX;
            AnchorY = anchorY;
            Width = width;
            Height = height;
        }

        public double AnchorX { get; set; }

        public double AnchorY { get; set; }

        public double Width { get; }

        public double Height { get; }

        public YRectangle BoundingBox => new YRectangle(AnchorX, AnchorY - Height, Width, Height);

        public YDimension Size => new YDimension(Width, Height);
    }
}
