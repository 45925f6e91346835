/*
 * Wraps a script sent to the client as a type tag plus an untyped payload. The ScriptTypes
 * constants list the tags, such as control updates, dialog actions, locale and theme.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaScriptBlockClientModel
    {
        public static class ScriptTypes
        {
            public const string ContolUpdate = "control-update";

            public const string PushContolUpdate = "control-update-push";

            public const string DialogAction = "dialog-action";

            public const string ControlToolbarUpdate = "control-toolbar-update";

            public const string ContentAreaFetchItems = "content-area-fetch-items";

            public const string Locale = "locale";

            public const string Theme = "theme";

            public const string LegacyClientMethodCall = "legacy-method-call";
        }

        public string scriptType { get; set; }

        /// <summary>
        /// Typed as object, so the shape of the payload is not fixed here and goes with the
        /// scriptType tag.
        /// </summary>
        public object content { get; set; }
    }
}
