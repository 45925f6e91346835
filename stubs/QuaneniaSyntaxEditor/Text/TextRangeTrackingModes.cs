// Stand-in for the Quanenia framework's TextRangeTrackingModes (not served by NuGet): how a range
// follows edits when it is moved to a newer snapshot.
using System;

namespace QuaneniaSoftware.Text
{
    [Flags]
    public enum TextRangeTrackingModes
    {
        Default = 0,
        LeftEdge = 1,
        RightEdge = 2,
        DeleteWhenZeroLength = 4
    }
}
