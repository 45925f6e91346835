namespace AlfaCore.ModelSource.ModelSourceServices
{
    /// <summary>
    /// Names of the meta-model classes and attributes that the platform itself reads and writes
    /// (workflow tables ...). The values are the names the other files of the core write out as
    /// literals (for example AlfaWorkflow: "Workflow", "State", "Artifact", "SignOnUsers",
    /// "RuntimeTemplate"; AlfaWorkflowManager.ReadCurrentRunTimeTemplate: XMLDEF, TEMPLATE).
    /// </summary>
    public static class ModelSourceConstants
    {
        /// <summary>
        /// Attributes every class has.
        /// </summary>
        public static class Generic
        {
            /// <summary>Reference (REFSTR) column of every instance table.</summary>
            public const string REFSTR_ATTRIBUTE_NAME = "REFSTR";
        }

        /// <summary>
        /// The workflow instance class and the classes around it.
        /// </summary>
        public static class Workflow
        {
            public const string CLASS_NAME = "Workflow";

            /// <summary>Base class of the workflow classes; a model without it has no workflows.</summary>
            public const string CLASS_NAME_WORKFLOWBASE = "WorkflowBase";

            /// <summary>Class of the history entries of the workflow runs.</summary>
            public const string EVENT_TABLE_CLASS_NAME = "WorkflowEventTable";

            /// <summary>
            /// Class of the activated (run-time) copies of a design-time template (the table and
            /// column names AlfaWorkflow.ReadWorkflowTemplates reads).
            /// </summary>
            public const string RUN_TIME_TEMPLATE_CLASS_NAME = "ALFA_WF_RUNTIMETEMPLATE";

            /// <summary>Relation of a run-time template to its design-time template (column TEMPLATE).</summary>
            public const string RUN_TIME_TEMPLATE_TEMPLATE_ATTRIBUTE_NAME = "Template";

            /// <summary>Activation time of a run-time template; the newest one is current.</summary>
            public const string RUN_TIME_TIMESTAMP_ATTRIBUTE_NAME = "TimeStamp";

            public const string NAME_ATTRIBUTE_NAME = "Name";
            public const string CAPTION_ATTRIBUTE_NAME = "Caption";
            public const string COMMENT_ATTRIBUTE_NAME = "Comment";
            public const string TECH_COMMENT_ATTRIBUTE_NAME = "TechComment";
            public const string STATE_ATTRIBUTE_NAME = "State";
            public const string OWNER_ATTRIBUTE_NAME = "Owner";
            public const string ARTIFACT_ATTRIBUTE_NAME = "Artifact";
            public const string SOURCE_ARTIFACT_ATTRIBUTE_NAME = "SourceArtifact";
            public const string START_BASE_CLASS_ATTRIBUTE_NAME = "StartBaseClass";
            public const string TEMPLATE_ATTRIBUTE_NAME = "Template";
            public const string RUNTIME_TEMPLATE_ATTRIBUTE_NAME = "RuntimeTemplate";
            public const string SIGN_ON_USERS_ATTRIBUTE_NAME = "SignOnUsers";
            public const string SIGN_OFF_USERS_ATTRIBUTE_NAME = "SignOffUsers";
            public const string SIGN_ON_USER_GROUPS_ATTRIBUTE_NAME = "SignOnUserGroups";
            public const string SIGN_OFF_USER_GROUPS_ATTRIBUTE_NAME = "SignOffUserGroups";

            /// <summary>Relation of steps and event entries to their workflow.</summary>
            public const string WORKFLOW_ATTRIBUTE_NAME = "Workflow";

            /// <summary>Name of the task event that migrates running workflows to a new template version.</summary>
            public const string BUSINESS_EVENT_UPDATECONFIGURATION_NAME = "Updating Workflow Configuration";

            /// <summary>Method of AlfaWorkflowManager the task event calls.</summary>
            public const string BUSINESS_EVENT_UPDATECONFIGURATION_EXECUTING_METHOD_NAME = "DoUpdateTemplateEvent";

            /// <summary>Event parameter holding the XML content of a task (as in the other task events).</summary>
            public const string BUSINESS_EVENT_CONTENTBODY_NAME = "@Content";
        }

        /// <summary>
        /// The workflow step instance class.
        /// </summary>
        public static class WorkflowStep
        {
            public const string CLASS_NAME = "WorkflowStep";
            public const string NAME_ATTRIBUTE_NAME = "Name";
            public const string CAPTION_ATTRIBUTE_NAME = "Caption";
            public const string STATE_ATTRIBUTE_NAME = "State";
            public const string WORKFLOW_ATTRIBUTE_NAME = "Workflow";
            public const string ARTIFACT_ATTRIBUTE_NAME = "Artifact";
            public const string NEW_ARTIFACT_ATTRIBUTE_NAME = "NewArtifact";
            public const string START_STEP_ATTRIBUTE_NAME = "StartStep";
            public const string PREVIOUS_STEP_ATTRIBUTE_NAME = "PreviousStep";
            public const string LAST_ERROR_ATTRIBUTE_NAME = "LastError";
            public const string DUE_DATE_ATTRIBUTE_NAME = "DueDate";
            public const string REMINDER_FREQUENCE_ATTRIBUTE_NAME = "ReminderFrequence";
            public const string EXCLUSIVE_EDIT_RIGHTS_ATTRIBUTE_NAME = "ExclusiveEditRights";
        }

        /// <summary>
        /// The design-time workflow template class.
        /// </summary>
        public static class WorkflowTemplate
        {
            public const string CLASS_NAME = "WorkflowTemplate";
            public const string NAME_ATTRIBUTE_NAME = "Name";
            public const string STATE_ATTRIBUTE_NAME = "State";
            public const string OWNER_ATTRIBUTE_NAME = "Owner";
            public const string XMLDEF_ATTRIBUTE_NAME = "XmlDef";
        }

        /// <summary>
        /// Placeholders of the event (e-mail) context. No other file names their form; the
        /// ClassName.Attribute form in braces is a choice.
        /// </summary>
        public static class EventContext
        {
            /// <summary>Placeholder replaced by the caption of the workflow in a notification subject.</summary>
            public const string EMAIL_SUBJECT_WORKFLOW_CAPTION = "{Workflow.Caption}";

            /// <summary>Placeholder replaced by the caption of the workflow step in a notification subject.</summary>
            public const string EMAIL_SUBJECT_WORKFLOW_STEP_CAPTION = "{WorkflowStep.Caption}";
        }
    }
}
