namespace QuanoLix
{
    /// <summary>
    /// What a button acts on; the name of each member is the value written into
    /// AlfaButton.ApplyTo.
    /// </summary>
    public enum ButtonApplyTo
    {
        BaseInstance,
        Selection,
        SingleSelection,
        System,
        DesignTime,
        /// <summary>The button creates a new object (a workflow that starts for a new object).</summary>
        NewObject
    }
}
