namespace QuanoLix
{
    /// <summary>
    /// The type names of the handler methods a view or control definition can bind (the second
    /// argument of AlfaMethod(name, type)). Each value is the event name the view handler's
    /// [AlfaMethod("ViewHandler", ...)] methods are registered under.
    /// </summary>
    public static class MethodTypes
    {
        public const string OnGetPresentationData = "OnGetPresentationData";
        public const string OnGetControlData = "OnGetControlData";
        public const string OnExecuteAction = "OnExecuteAction";
        public const string OnBeforeNavigate = "OnBeforeNavigate";
        public const string OnCreateInstance = "OnCreateInstance";
        public const string OnAfterEdit = "OnAfterEdit";
        public const string OnGetConformationMessage = "OnGetConformationMessage";
        public const string OnMasterPropertyValueChanged = "OnMasterPropertyValueChanged";
    }
}
