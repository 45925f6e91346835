// Stand-in for FlexCel's format enumerations (not served by NuGet): only the values this product uses.
using System;

namespace FlexCel.Core
{
    [Flags]
    public enum TFlxFontStyles
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        StrikeOut = 4
    }

    public enum TFlxUnderline
    {
        None,
        Single
    }

    public enum THFlxAlignment
    {
        general,
        left,
        center,
        right
    }

    public enum TVFlxAlignment
    {
        top,
        center,
        bottom
    }

    public enum TFlxBorderStyle
    {
        None,
        Thin,
        Hair
    }

    public enum TFlxPatternStyle
    {
        None,
        Solid
    }
}
