// Stand-in for yFiles' yWorks.Layout.DiscreteNodeLabelPositions (not served by NuGet): the position flags, with the mask names this product uses.
using System;

namespace yWorks.Layout
{
    [Flags]
    public enum DiscreteNodeLabelPositions
    {
        North = 1,
        NorthEast = 2,
        East = 4,
        SouthEast = 8,
        South = 16,
        SouthWest = 32,
        West = 64,
        NorthWest = 128,
        Center = 256,
        SidesMask = North | East | South | West,
        CornerMask = NorthEast | SouthEast | SouthWest | NorthWest,
        EightPosMask = SidesMask | CornerMask,
        EightPositionMask = EightPosMask,
        EightPositionsMask = EightPosMask,
        NinePosMask = EightPosMask | Center
    }
}
