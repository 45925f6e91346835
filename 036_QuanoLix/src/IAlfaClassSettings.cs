namespace QuanoLix
{
    /// <summary>
    /// Settings of a class of the meta-model (a static class: net48 allows no constants in
    /// interfaces, and nothing implements it). Only the logical names of the handler kinds are
    /// called: LN_UI_ViewHandler is the class type that [AlfaMethod] tags on view handlers, which
    /// the other handlers write as "ViewHandler".
    /// </summary>
    public static class IAlfaClassSettings
    {
        /// <summary>Logical name of the view-handler class type.</summary>
        public const string LN_UI_ViewHandler = "ViewHandler";
    }
}
