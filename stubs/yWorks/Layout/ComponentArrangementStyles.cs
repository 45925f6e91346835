// Stand-in for yFiles' yWorks.Layout.ComponentArrangementStyles (not served by NuGet).
using System;

namespace yWorks.Layout
{
    [Flags]
    public enum ComponentArrangementStyles
    {
        None = 0,
        Rows = 1,
        SingleRow = 2,
        SingleColumn = 3,
        PackedRectangle = 4,
        PackedCompactRectangle = 5,
        PackedCircle = 6,
        PackedCompactCircle = 7,
        MultiRows = 8,
        MultiRowsCompact = 9,
        MultiRowsHeightConstrained = 10,
        MultiRowsHeightConstrainedCompact = 11,
        MultiRowsWidthConstrained = 12,
        MultiRowsWidthConstrainedCompact = 13,
        Mask = 15,
        ModifierNoOverlap = 16,
        ModifierAsIs = 32
    }
}
