/*
 * Holds the shared names for the design flow: the query-string keys written when design URLs are
 * built and read when they are parsed, and the temporary class and property that hold the context
 * token.
 */
namespace PrideRen.DesignSupport
{
    public static class DesignContextDefinitions
    {
        internal static readonly string IsDesignPageParamName = "IsDesignPage";
        internal static readonly string ParamContextArgs = "ContextArgs";
        internal static readonly string DesignTMPClassName = "ALFA_DESIGN_TMP";
        public static readonly string ParamUserName = "UserName";
        public static readonly string Runtime_ApplicationParamName = "Design_RunApplication";
        public static readonly string UserprofileParamName = "UserProfile";
        public static readonly string ParamObjectReference = "ObjectRefStr";
        /// <summary>
        /// Assigned to a presentation event's Tag when the URL carries a non-empty
        /// customize-object-view value.
        /// </summary>
        internal static readonly string InitialDesignContentAreaRequest = "RestartedSharedMS";
        internal static readonly string ContextTokenClassPropName = "CONTEXTARGS";
        public static readonly string StartAssistantButtonName = "btnStartAssistant";
    }
}
