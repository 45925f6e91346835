namespace QuanoLix
{
    /// <summary>
    /// The method types of the meta-model's event handlers, as FindMethodByType looks them up.
    /// </summary>
    public static class AlfaEvents
    {
        /// <summary>
        /// A control's handler that produces the control's data.
        /// </summary>
        public const string aeOnGetControlData = "OnGetControlData";
    }
}
