namespace QuanoLix
{
    /// <summary>
    /// The method types a control definition binds its handler methods under (the second argument
    /// of AlfaMethod(name, type)). Inferred from the calls: the subview factories bind combo and
    /// radio group loaders to OnGetControlDataMethodName and submit buttons to
    /// OnButtonClickMethodName, where the report builders write "OnGetControlData" and
    /// "OnButtonClick" for the same bindings.
    /// </summary>
    public static class AlfaControlHandler
    {
        /// <summary>
        /// The method type of a control's handler that produces the control's data.
        /// </summary>
        public const string OnGetControlDataMethodName = AlfaEvents.aeOnGetControlData;

        /// <summary>
        /// The method type of a button's click handler.
        /// </summary>
        public const string OnButtonClickMethodName = "OnButtonClick";
    }
}
