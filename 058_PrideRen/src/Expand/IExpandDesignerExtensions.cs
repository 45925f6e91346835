namespace PrideRen.Expand
{
    /// <summary>
    /// The two version flags of <see cref="IExpandDesigner"/>: the interface gave them as default
    /// interface members, which the .NET Framework runtime (net48) cannot run, so they stand here as
    /// extension properties for both frameworks, read the same way ("designer.IsDeveloper").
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
