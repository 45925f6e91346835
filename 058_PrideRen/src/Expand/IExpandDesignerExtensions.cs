#if NETFRAMEWORK
namespace PrideRen.Expand
{
    /// <summary>
    /// The .NET Framework form of the default members of <see cref="IExpandDesigner"/>: that
    /// runtime has no default interface implementations, so the two version flags are extension
    /// properties there, read the same way ("designer.IsDeveloper").
    /// </summary>
    public static class IExpandDesignerExtensions
    {
        extension(IExpandDesigner designer)
        {
            /// <summary>
            /// Returns true if separate developer version
            /// </summary>
            public bool IsDeveloper
            {
                get
                {
                    // Requires MS and its ExpandManager to be non-null, like the default member.
                    return designer.MS.ExpandManager.IsDeveloper;
                }
            }

            /// <summary>
            /// Returns true if desktop developer version
            /// </summary>
            public bool IsExpand
            {
                get
                {
                    return designer.MS.ExpandManager.IsExpand;
                }
            }
        }
    }
}
#endif
