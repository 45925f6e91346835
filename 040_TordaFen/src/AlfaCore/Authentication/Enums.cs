namespace AlfaCore.Authentication
{
    /// <summary>
    /// Actualization Modes
    /// </summary>
	public enum ActualizationModes
    {
        /// <summary>
        /// None is 0, so a mode that was never set means no actualization.
        /// </summary>
        None,
        ExternalSource,
    }

    public enum ExecutionSites
    {
        Client, 
        Server,
        /// <summary>New member: no execution site (the step is not run at all); the callers mean neither Client nor Server.</summary>
        None = 2,
    }
}
