// Part of the stand-in for ClipperLib (Angus Johnson's Clipper 1, not served by NuGet): a point
// in Clipper's integer coordinates. The clipping itself is handed on to Clipper2 (Clipper2Lib).

namespace ClipperLib
{
    /// <summary>
    /// A point in integer coordinates. Callers scale their coordinates up before building the
    /// point, so that fractions survive the clipping.
    /// </summary>
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long X, long Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }
}
