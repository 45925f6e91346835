namespace AlfaCore.DataWorkbench
{
    /// <summary>
    /// Names shared by the data workbench configuration views.
    /// </summary>
    public static class DataWorkbenchConfiguration
    {
        /// <summary>
        /// The class the configuration presentation items show: the root of the model's semantic
        /// classes.
        /// </summary>
        public const string CONFIG_PROP_SEMANTICCLASS = "SEMANTICCLASS";
    }
}
