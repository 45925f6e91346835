using QuanoLix;

namespace AlfaCore.Events
{
    /// <summary>
    /// Design template of the members every AEMF event template shares; the template of each event
    /// type derives from it and adds its own members. The second argument of each attribute is the
    /// member of AEMF_EventTemplate that the grid reads and writes.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class EventDesignTemplate
    {
        [AlfaDMember("Technical Name", "Name", Description = "")]
        public string name;

        [AlfaDMember("Technical Comment", "Comment",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "Enter technical information regarding the event template.")]
        public string comment;

        [AlfaDMember("Group", "Group", HasConverter = true)]
        public string group;

        [AlfaDMember("State", "State", IsEditable = false, IsReadOnly = true, Description = "The object state of the event template.")]
        public DefStates state;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types")]
        public Visibility visibility;

        /// <summary>
        /// The three connection query fields are alternative forms of one query (ConnectionSql);
        /// a descriptor may hide them together.
        /// </summary>
        [AlfaDMember("Connection via Briritor Query", "ConnectionAlfaSql_Design", IsEditable = true, Group = "Connection",
            DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "")]
        public string connectionAlfaSql;

        [AlfaDMember("Connection via Native Query", "ConnectionNativeSql_Design", IsEditable = true, Group = "Connection",
            DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "")]
        public string connectionNativeSql;

        [AlfaDMember("Connection via Query as Text", "ConnectionSql", Group = "Connection",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "")]
        public string connectionSql;

        [AlfaDMember("Execute Immediately", "ExecuteImmediately", Description = "Execute the event as soon as it is registered.")]
        public bool executeImmediately;

        [AlfaDMember("Support Parameters", "SupportParameters", Description = "")]
        public bool supportParameters;

        [AlfaDMember("Exclusive Database Access", "ExclusiveDbAccess", Description = "")]
        public bool exclusiveDbAccess;

        [AlfaDMember("Finishing Mode", "FinishingMode", Description = "Select one of the predefined types")]
        public AEMF_EventTemplate.FinishingModes finishingMode;

        [AlfaDMember("Notification Type", "NotificationType", Description = "Select one of the predefined types")]
        public NotificationType notificationType;
    }
}
