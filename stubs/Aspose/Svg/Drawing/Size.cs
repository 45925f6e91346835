// Stand-in for Aspose.Svg.Drawing.Size (paid licence, not to use).
namespace Aspose.Svg.Drawing
{
    public class Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }
}
