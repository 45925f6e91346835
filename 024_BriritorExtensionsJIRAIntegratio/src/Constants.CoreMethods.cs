using QuanoLix;


namespace Briritor.Extensions.JIRAIntegration
{
    internal partial class Constants
    {
        /// <summary>
        /// Names the core uses to find the handlers' classes, methods, buttons, attributes and the
        /// activator globals that the assistant and its selectors share.
        /// </summary>
        internal class AlfaCoreMethods
        {
            internal class Classes
            {
                internal const string ViewHandler = "ViewHandler";
                internal const string EditorHandler = "EditorHandler";
            }

            internal class Methods
            {
                internal const string OnEnterView = "OnEnterView";
                internal const string OnExitView = "OnExitView";
                internal const string OnGetControlData = "OnGetControlData";
                internal const string OnButtonClick = "OnButtonClick";
                internal const string OnGetPresentationData = "OnGetPresentationData";
            }

            /// <summary>
            /// Keys of the activator globals; the export assistant writes them before it opens the
            /// fields selector and reads them back when the selector closes.
            /// </summary>
            internal class GlobalsKeys
            {
                internal const string JIRAIssueFieldsMeta = "jiraIssueFieldsMeta";
                internal const string MappingTable = "mappingTable";
                internal const string AddMoreFields = "addMoreFields";
                internal const string AdditionalFieldsDataSet = "additionalFieldsDataSet";
            }

            internal class AttributeNames
            {
                internal const string DataConnection = "DataConnection";
                internal const string SearchFieldTypes = "SearchFieldTypes";
            }

            internal class PatternClasses
            {
                internal const string Project = "Project";
            }

            internal class Buttons
            {
                internal const string LinkToJIRAProjectVersion = "LinkToJIRAProjectVersion";
                internal const string SyncWithJIRAStructure = "SyncWithJIRAStructure";
                internal const string SyncWithJIRAData = "SyncWithJIRAData";
            }

            internal class ButtonOperations
            {
                internal const ButtonOperation View = ButtonOperation.View;
            }
        }
    }
}
