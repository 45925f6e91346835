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
        /// <summary>Names that the callers use for ExternalSource and None (internal: no actualization from outside).</summary>
        External = ExternalSource, Internal = None,
    }

    public enum ExecutionSites
    {
        Client, 
        Server,
        /// <summary>New member: no execution site (the step is not run at all); the callers mean neither Client nor Server.</summary>
        None = 2,
    }
}
