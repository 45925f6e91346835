namespace PrideRen
{
    /// <summary>
    /// Fixed ids of the views that the presentation app creates for an operation; the name of
    /// the member is the id.
    /// </summary>
    public enum OperationIdKey
    {
        /// <summary>The object view opened by a navigation or design-run operation.</summary>
        objView
    }
}
