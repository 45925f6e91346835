// Stand-in for yFiles' insets (not served by NuGet): top, left, bottom, right.
namespace yWorks.Algorithms.Geometry
{
    public class Insets
    {
        public Insets(double top, double left, double bottom, double right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public double Top { get; }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }

        public double top => Top;

        public double left => Left;

        public double bottom => Bottom;

        public double right => Right;
    }
}
