// Stand-in for yFiles' yWorks.Layout.Organic.OutputRestriction (not served by NuGet): a rectangular cage the result is fitted into.
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout.Organic
{
    public class OutputRestriction
    {
        public static readonly OutputRestriction None = new OutputRestriction(null);

        private OutputRestriction(Rectangle2D cage)
        {
            Cage = cage;
        }

        internal Rectangle2D Cage { get; }

        public static OutputRestriction CreateRectangularCageRestriction(double x, double y, double width, double height) =>
            new OutputRestriction(new Rectangle2D(x, y, width, height));
    }
}
