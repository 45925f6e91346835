namespace QuanoLix
{
    /// <summary>
    /// Names shared by the diagram and presentation engines: the method types (event names) of
    /// the diagram handler methods, as the handler classes declare them in their AlfaMethod
    /// attributes, and the class that holds the built-in presentation settings.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The class whose settings hold those of presentation objects without a base class.
        /// </summary>
        public const string AlfaBuiltInSettingsClass = "ALFA_BUILTIN_SETTINGS";

        // Instances
        public const string ONADDINSTANCE_METHOD_TYPE = "OnAddInstance";
        public const string ONCREATEINSTANCE_METHOD_TYPE = "OnCreateInstance";
        public const string ONDELETEINSTANCE_METHOD_TYPE = "OnDeleteInstance";
        public const string ONDETACHINSTANCE_METHOD_TYPE = "OnDetachInstance";
        public const string ONDUPLICATEINSTANCE_METHOD_TYPE = "OnDuplicateInstance";

        // Nodes and links
        public const string ONADDNODE_METHOD_TYPE = "OnAddNode";
        public const string ONADDLINK_METHOD_TYPE = "OnAddLink";
        public const string ONCREATENODE_METHOD_TYPE = "OnCreateNode";
        public const string ONCREATELINK_METHOD_TYPE = "OnCreateLink";
        public const string ONDELETENODE_METHOD_TYPE = "OnDeleteNode";
        public const string ONDELETELINK_METHOD_TYPE = "OnDeleteLink";
        public const string ONDUPLICATENODE_METHOD_TYPE = "OnDuplicateNode";
        public const string ONDUPLICATELINK_METHOD_TYPE = "OnDuplicateLink";

        // Selectors
        public const string ONGETSELECTOR_METHOD_TYPE = "OnGetSelector";
        public const string ONGETNODESELECTOR_METHOD_TYPE = "OnGetNodeSelector";
        public const string ONGETLINKSELECTOR_METHOD_TYPE = "OnGetLinkSelector";

        // Editing and navigation
        public const string ONBEFOREEDIT_METHOD_TYPE = "OnBeforeEdit";
        public const string ONAFTEREDIT_METHOD_TYPE = "OnAfterEdit";
        public const string ONAFTERCREATE_METHOD_TYPE = "OnAfterCreate";
        public const string ONBEFORENAVIGATE_METHOD_TYPE = "OnBeforeNavigate";
    }
}
