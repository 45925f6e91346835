/*
 * Enumerations for a clipping library. None sets explicit values, so each member's value is its
 * position counted from zero; for example, ctXor is 3 and etOpenRound is 4.
 */
namespace ClipperLib {
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    };
    /// <summary>
    /// Direction and EdgeSide are internal, so only code in this assembly can name them.
    /// </summary>
    internal enum Direction {
        dRightToLeft,
        dLeftToRight
    };
    internal enum EdgeSide {
        esLeft,
        esRight
    };
    public enum EndType
    {
        etClosedPolygon,
        etClosedLine,
        etOpenButt,
        etOpenSquare,
        etOpenRound
    };
    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    };
    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    };
    public enum PolyType
    {
        ptSubject,
        ptClip
    };
}
