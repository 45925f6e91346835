namespace AlfaCore
{
    /// <summary>
    /// A class whose code the platform runs (event code handlers, import processes, class
    /// handlers ...). The platform hands it the running context before calling any of its methods.
    /// </summary>
    public interface IAlfaExecutable
    {
        /// <summary>
        /// Sets the context the executable runs in; called before any other method.
        /// </summary>
        void SetContext(IAlfaContext aCntx);

        /// <summary>
        /// Shows the messages the executable has collected.
        /// </summary>
        void ShowMessage();
    }
}
