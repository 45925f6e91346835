namespace QuanoLix
{
    /// <summary>
    /// Names of the handler methods a view definition built in code binds (the first argument of
    /// AlfaMethod(name, type)). Inferred from the sub-view handlers, whose methods are called
    /// OnEnterView, OnSubmit and OnGetListData, and from the factories that name them the same way.
    /// </summary>
    public static class AlfaObjectHandler
    {
        /// <summary>The handler method run when the view is entered.</summary>
        public const string ONENTERVIEW = "OnEnterView";

        /// <summary>The handler method a submit button calls.</summary>
        public const string ONSUBMIT = "OnSubmit";

        /// <summary>The handler method that fills a list control.</summary>
        public const string ONGETLISTDATA = "OnGetListData";
    }
}
