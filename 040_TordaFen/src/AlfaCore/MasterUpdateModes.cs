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
    }
}
