namespace AlfaCore
{
    /// <summary>
    /// Alfa script code constants
    /// </summary>
    /// <remarks>March 2, 2023</remarks>
    public class AlfaScriptCodeHandlerConstants
    {
        /// <summary>
        /// Get Values for DMV
        /// </summary>
        /// <remarks>March 7, 2023</remarks>
        public const string GETVALUERANGE_METHOD = "OnGetValueRange";

        /// <summary>
        /// ScriptHandler label
        /// </summary>
        /// <remarks>April 5, 2023</remarks>
        public const string SCRIPTHANDLER = "ScriptHandler";

        /// <summary>
        /// Execute design script
        /// </summary>
        /// <remarks>April 5, 2023</remarks>
        public const string EXECUTEDESIGNSCRIPT_METHODTYPE = "OnExecuteDesignScript";

        /// <summary>
        /// Execute script
        /// </summary>
        /// <remarks>April 5, 2023</remarks>
        public const string EXECUTESCRIPT_METHODTYPE = "OnExecuteScript";

        /// <summary>
        /// Migration subtype
        /// </summary>
        public const string SUBTYPE_MIGRATION = "Migration";

        /// <summary>
        /// Task event subtype
        /// </summary>
        public const string SUBTYPE_TASKEVENT = "TaskEvent";

        /// <summary>
        /// Web init subtype
        /// </summary>
        public const string SUBTYPE_WEBINIT = "WebInit";
    }
}
