// Part of the stand-in for ClipperLib (Clipper 1, not served by NuGet): the fill rule of
// Clipper.Execute. Stands for Clipper2's FillRule.

namespace ClipperLib
{
    /// <summary>
    /// Fill rules decide which regions count as inside a polygon. The values are those of
    /// Clipper 1.
    /// </summary>
    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    };
}
