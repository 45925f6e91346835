using System;

namespace QuanoLix
{
    /// <summary>
    /// Marks a [Flags] enum whose zero member (e.g. "Normal") is not offered as a choice of its own
    /// in the property grids: the editors build the flag list from the non-zero members only, and
    /// zero stands for "no flag checked".
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, Inherited = true, AllowMultiple = false)]
    public class FlagsIgnorZeroValInPropGrid : Attribute
    {
    }
}
