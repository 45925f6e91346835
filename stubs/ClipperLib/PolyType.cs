// Part of the stand-in for ClipperLib (Clipper 1, not served by NuGet): the role of a path given
// to Clipper.AddPath. Stands for Clipper2's PathType.

namespace ClipperLib
{
    /// <summary>
    /// Subject paths are clipped by clip paths. The values are those of Clipper 1.
    /// </summary>
    public enum PolyType
    {
        ptSubject,
        ptClip
    };
}
