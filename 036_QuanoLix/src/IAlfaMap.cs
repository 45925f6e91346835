namespace QuanoLix
{
    /// <summary>
    /// One mapping of a map: a name of a given kind of object and the name it is mapped to.
    /// </summary>
    public interface IAlfaMap
    {
        /// <summary>The kind of the mapped object ("View", "Selector", "Picture" ...).</summary>
        string Type { get; }

        /// <summary>The name that is mapped.</summary>
        string Name { get; }

        /// <summary>The name it is mapped to.</summary>
        string Target { get; }
    }
}
