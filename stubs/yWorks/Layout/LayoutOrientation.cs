// Stand-in for yFiles' yWorks.Layout.LayoutOrientation and MirrorModes (not served by NuGet).
using System;

namespace yWorks.Layout
{
    public enum LayoutOrientation
    {
        TopToBottom = 0,
        RightToLeft = 1,
        BottomToTop = 2,
        LeftToRight = 3
    }

    [Flags]
    public enum MirrorModes
    {
        None = 0,
        MirrorXAxis = 1,
        MirrorYAxis = 2
    }
}
