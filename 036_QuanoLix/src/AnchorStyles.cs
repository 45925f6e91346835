/*
 * Combinable edge flags: Top | Left gives 5, and None (0) means no edge.
 */
namespace QuanoLix
{
    using System;

    [Flags]
    public enum AnchorStyles : int
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8
    }
}
