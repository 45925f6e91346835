// Part of the stand-in for ClipperLib (Clipper 1, not served by NuGet): the boolean operation of
// Clipper.Execute. Stands for Clipper2's ClipType.

namespace ClipperLib
{
    /// <summary>
    /// Members carry implicit values from zero in declared order, as in Clipper 1, so reordering
    /// changes any stored or compared value.
    /// </summary>
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    };
}
