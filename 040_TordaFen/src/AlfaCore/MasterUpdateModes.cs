namespace AlfaCore
{
    /// <summary>
    /// Application has two modes: 
    /// "CompleteUpdates" means that both Catalog and MetaModel will be updated;
    /// "SelectiveUpdates" means that just some aspects of MetaModel will be updated automatically: just those, dealing with enumFiles, UnitOfMeasuresAssignments and Features
    /// </summary>
    public enum MasterUpdateModes
    {
        /// <summary>
        /// CompleteUpdates is 0 and therefore the default for an uninitialized field or property.
        /// </summary>
        CompleteUpdates,
        SelectiveUpdates,
        /// Names that the callers use for CompleteUpdates and SelectiveUpdates.
        CompleteDbUpdates = CompleteUpdates, FullReplace = CompleteUpdates, All = CompleteUpdates,
        SelectiveDbUpdates = SelectiveUpdates, TagsUpdate = SelectiveUpdates,
        /// No meaning readable from the callers: CompleteUpdates (0).
        FileRecord = CompleteUpdates,
    }
}
