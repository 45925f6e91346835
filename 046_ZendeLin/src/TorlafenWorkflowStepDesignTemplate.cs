using QuanoLix;
using TorlafenCore;

namespace ZendeLin;

/// <summary>
/// Design-time template for a workflow step. Each field, by its TorlafenDMember attribute, defines
/// one property-grid entry whose second argument is the runtime member it edits, so field names
/// need not match that member.
/// </summary>
[TorlafenClass("TorlafenDesignTemplate")]
public class TorlafenWorkflowStepDesignTemplate
{
    /// <summary>
    /// Group captions shared by the attributes below; renaming one moves every property that uses
    /// it into a new grid category.
    /// </summary>
    const string CONFIRM = "Confirmation";
    const string TYPE = "Type";
    const string STEPS = "Steps";
    const string PERF = "Performance Duration";
    const string RESP = "Responsibility";
    const string BTNS = "Buttons";
    const string EMAIL = "Email Notification";
    const string CHECKS = "Conditions";
    const string ACTIONS = "Actions";
    const string SUBWORKFLOWS = "Sub-Workflows";

    /// <summary>
    /// Only the description states the 64-character and forbidden-character rules; nothing in this
    /// class checks them.
    /// </summary>
    [TorlafenDMember("(Name)", "Name", Description = "The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
	public string name;
    [TorlafenDMember("Caption", "CaptionRealValue", Description = "Enter a caption for the workflow step to be displayed in the solution interface. The caption may not have more than 64 characters.")]
	public string caption;
    [TorlafenDMember("Description", "Comment", Description = "Specifies a description of the workflow step that is displayed in the solution interface. A maximum of 600 characters is allowed.", DesignEditorType = TorlafenPropGridEditorTypes.SingleLineText)]
	public string comment;
    [TorlafenDMember("Technical Comment", "TechComment", Description = "Specifies technical information regarding the configuration of the workflow step.", DesignEditorType = TorlafenPropGridEditorTypes.SingleLineText)]
	public string techComment;
    [TorlafenDMember("Confirmation Type", "ConfirmationType", Group = CONFIRM, Description = "Specifies the set of users that must confirm the workflow step in order for it to be completed.")]
	public TorlafenWorkflowStepTemplate.ConfirmTypes confirmationType;
    [TorlafenDMember("Completion Type", "CompletionType", Group = CONFIRM, Description = "Defines if an explicit activity by the user is necessary to complete the workflow step. NotSpecified: The user must manually confirm the step. AutoConfirm: The step is automatically confirmed once all post-conditions are met. ConfirmPrompt: The user is asked to confirm and provide a comment via a prompt window.")]
	public TorlafenWorkflowStepTemplate.CompletionTypes complType;
    [TorlafenDMember("Completion Comment Required", "CompletionCommentRequired", Group = CONFIRM, Description = "Specifies whether a mandatory comment is required before the workflow step can be completed.")]
	public bool bCompletionCommentRequired;
    [TorlafenDMember("Allow Automatic Closure", "AllowAutomaticClosure", Group = CONFIRM, Description = "Specifies whether the workflow step should be automatically closed and advanced to the next workflow step via a batch process if all post-conditions are satisfied.")]
	public bool bAllowAutoClosure;
    /// <summary>
    /// Expanded per member and described by a separate template named as a type and assembly
    /// string, so renaming that template breaks this link without a compile error.
    /// </summary>
    [TorlafenDMember("Visualization", "Visualization", EditInExpand = ExpandEditModes.Member, DesignTemplate = "ZendeLin.WorkflowVisualizationInfoTemplate,ZendeLin", Description = "Specifies the button definitions for the workflow step.")]
	public WorkflowVisualizationInfo visual;
    /// <summary>
    /// HasConverter marks the four email template names as values offered through a converter
    /// rather than typed freely.
    /// </summary>
    [TorlafenDMember("Email Template by Enter Step", "EMailTemplateByEnterStep", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send when the workflow advances to the workflow steps.")]
	public string eMailTemplate;
    [TorlafenDMember("Email Template by Enter Step from Refuse", "EMailTemplateByEnterStepFromRefuse", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send when the workflow step is started because the previous workflow step was refused.")]
	public string eMailTemplateFromRefuse;
    [TorlafenDMember("Email Template by Reminder", "EMailTemplateByReminder", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send to the responsible user(s) as a reminder of the impending deadline for the workflow step.")]
	public string eMailTemplByReminder;
    [TorlafenDMember("Email Template by Reminder Alert", "EMailTemplateByReminderAlert", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send to the workflow owner if a reminder email is sent to the user responsible for the workflow step.")]
	public string eMailTemplByReminderAlert;
    [TorlafenDMember("Type", "Type", Group = TYPE, Description = "Specifies the type of view that will open so that users can perform the workflow step.")]
	public TorlafenWorkflowStepTemplate.Types aType;
    /// <summary>
    /// This entry and the next both target TypeQuery, one as plain text and one through the SQL
    /// editor, so both edit the same runtime value.
    /// </summary>
    [TorlafenDMember("View Query as Text", "TypeQuery", Group = TYPE, DesignEditorType = TorlafenPropGridEditorTypes.SingleLineText, Description = "Specify a query as text to return a workflow step type and view name (for instance Wizard:{wizard name}). This is only relevant for workflow steps of type Dynamic.“")]
	public string typeQueryAsText;
    [TorlafenDMember("View Query", "TypeQuery", IsEditable=true, Group = TYPE, DesignEditorType = TorlafenPropGridEditorTypes.SQLQuery, Description = "Specify a query to return a workflow step type and view name (for instance Wizard:{wizard name}). This is only relevant for workflow steps of type Dynamic.“")]
	public string typeQuery;
    /// <summary>
    /// The three base-object entries are alternative ways to set the target object. The first two
    /// target separate design members, while the text entry targets BaseObjectQuery.
    /// </summary>
    [TorlafenDMember("Base Object via Briritor Query", "BaseObjectTorlafenSql_Design", IsEditable = true, Group = TYPE, DesignEditorType = TorlafenPropGridEditorTypes.TorlafenSQLQuery, Description = "Specifies the query to change the target object for the workflow step. The object class in the query must have an ID property. The query must be entered for each workflow step for which it is relevant. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
    public string baseObjectTorlafenQuery;

    [TorlafenDMember("Base Object via Native Query", "BaseObjectNativeSql_Design", IsEditable = true, Group = TYPE, DesignEditorType = TorlafenPropGridEditorTypes.SQLQuery, Description = "Specifies the query to change the target object for the workflow step. The object class in the query must have an ID property. The query must be entered for each workflow step for which it is relevant. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
    public string baseObjectNativeQuery;

    [TorlafenDMember("Base Object via Query as Text", "BaseObjectQuery", Group = TYPE, DesignEditorType = TorlafenPropGridEditorTypes.SingleLineText, Description = "Specifies the query to change the target object for the workflow step. The object class in the query must have an ID property. The query must be entered for each workflow step for which it is relevant. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
    public string baseObjectQueryAsText;

    [TorlafenDMember("View", "View", HasConverter = true, Group = TYPE, Description = "Depending on the specification of the Type attribute, specifies the view/editor/wizard/report that will be displayed so that users can perform the workflow step.")]
	public string view;
    [TorlafenDMember("Target Content Area", "TargetContentArea", HasConverter = true, Group = TYPE, Description = "For type 'GuidedDataView' specifies the content are that will be displayed with workflow step.")]
	public string TargetContentArea;
    [TorlafenDMember("Target Guided Data View", "TargetGDV", HasConverter = true, Group = TYPE, Description = "For type 'Editor' specifies the guided data entry view that will be displayed with workflow step.")]
	public string TargetGDV;
    [TorlafenDMember("Is Read-Only", "IsReadOnly", Group = TYPE, ShowInExpand = false, Description = "Specifies whether the view opened via the workflow step has ReadOnly (True) or Read/Write (False) access permissions.")]
	public bool bReadOnly;
    [TorlafenDMember("Custom Editor", "CustomEditor", Group = TYPE, Description = "Specifies the custom editor to be implemented for the workflow step.", HasConverter = true)]
	public string customEditor;
    /// <summary>
    /// Not editable inline; the list of step names is changed only through the string-array editor.
    /// </summary>
    [TorlafenDMember("Next Steps", "NextStepNames", Group = STEPS, IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.StrArrayEditor, Description = "Specifies all potential workflow steps that may follow the workflow step.")]
	public TorlafenStrArray nextStepNames;
    [TorlafenDMember("Refuse Step", "RefuseStepName", HasConverter = true, Group = STEPS, Description = "Specifies the workflow step that is to be started if the workflow step is refused by the user.")]
	public string refuseStep;
    [TorlafenDMember("Expiration Step", "ExpireStepName", HasConverter = true, Group = STEPS, Description = "Specifies the workflow step that is to be started if the workflow step is not performed within the deadline.")]
	public string expireStep;
    /// <summary>
    /// Whole days; 0 means no deadline, so the reminder and expiration settings apply only when
    /// this is above 0.
    /// </summary>
    [TorlafenDMember("Performance Duration", "Duration", Group = PERF, Description = "Specifies an integer indicating the number of days in which the workflow step must be completed after it has been started. The integer 0 specifies that no deadline exists.")]
	public int duration;
    /// <summary>
    /// Day numbering starts at 1 for the day the step begins; for example, 3 sends the first
    /// reminder on the third day.
    /// </summary>
    [TorlafenDMember("Performance Reminder Start", "ReminderStart", Group = PERF, Description = "Specifies an integer indicating on which day (day 1 = initiation of workflow step) that the first email reminder should be sent to the responsible users.")]
	public int reminderStart;
    [TorlafenDMember("Performance Reminder Frequency", "ReminderFrequence", Group = PERF, Description = "Specifies an integer indicating the frequency in number of days an email reminder should be sent to the responsible users.")]
	public int reminderFrequence;
    [TorlafenDMember("Responsible User", "ResponsibleUser", Group = RESP, Description = "Specifies whether the authorized user of the object targeted by the workflow step is the user that is responsible for performing the workflow step.")]
	public bool bResponsibleUser;
    [TorlafenDMember("Has Exclusive Edit Permissions", "HasExclusiveEditRights", Group = RESP, Description = "Specifies whether the user has exclusive access permissions to the object targeted by the workflow step.")]
	public bool bHasExclusiveEditRights;
    [TorlafenDMember("Responsibles by Roles", "RoleTypes", IsEditable=false, Group = RESP, DesignEditorType = TorlafenPropGridEditorTypes.StrArrayEditor, Description = "Specifies one or more role types to identify the users associated with an object targeted by the workflow step as the users responsible for performing the workflow step.")]
	public TorlafenStrArray roleTypes;
    [TorlafenDMember("Responsibles by User Groups", "UserGroups", IsEditable=false, Group = RESP, DesignEditorType = TorlafenPropGridEditorTypes.StrArrayEditor, Description = "Specifies one or more user groups to identify the users associated with an object targeted by the workflow step as the users responsible for performing the workflow step.")]
	public TorlafenStrArray userGroups;
    /// <summary>
    /// Like the view query, this entry and the next both edit PersonSql, once with the SQL editor
    /// and once as plain text.
    /// </summary>
    [TorlafenDMember("Responsibles by Query", "PersonSql", IsEditable=true, Group=RESP, DesignEditorType = TorlafenPropGridEditorTypes.SQLQuery, Description = "Specifies the query to find the user(s) to perform the workflow step. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sql;
    [TorlafenDMember("Responsibles by Query as Text", "PersonSql", Group = RESP, DesignEditorType = TorlafenPropGridEditorTypes.SingleLineText, Description = "Specifies the query to find the user(s) to perform the workflow step. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sqlAsText;
    [TorlafenDMember("Synchronize Triggered Workflows ", "SubworkflowSynchType", IsEditable=false, Group = SUBWORKFLOWS, EditInExpand = ExpandEditModes.All, Description = "Specify the conditions that must be fulfilled before a subsequent workflow step can begin when multiple sub-workflows are triggered.")]
	public TorlafenWorkflowStepTemplate.SubworkflowSynchTypes subWFSynchType;
    [TorlafenDMember("Sub-Workflow Stop Propagation", "SubworkflowStopType", IsEditable=false, Group = SUBWORKFLOWS, EditInExpand = ExpandEditModes.All, Description = "Specifies whether running sub-workflows should be cancelled if the current workflow step is cancelled.")]
	public TorlafenWorkflowStepTemplate.SubworkflowStopTypes subWFStopType;
	/// <summary>
	/// Has no attribute, so it never appears in the grid; the synchronization setting shown there
	/// is subWFSynchType above.
	/// </summary>
	public TorlafenWorkflowStepTemplate.SubworkflowSynchTypes subWFSynchTypes;


    /// <summary>
    /// Empty body on purpose: the TorlafenDMethod attribute exposes a handler slot under "Methods",
    /// and the runtime supplies the behaviour, not this method.
    /// </summary>
    [TorlafenDMethod("WorkflowHandler", "OnGetStepObject", "Methods", Description = "Event fired to get Step Base Object.")]
	public void OnGetStepObject()
	{
	}

	/// <summary>
	/// Handler slot used only for steps of type Dynamic, as the counterpart to the view query
	/// entries.
	/// </summary>
	[TorlafenDMethod("WorkflowHandler", "OnGetStepType", "Methods", Description = "Event fired to get runtime Type for Dynamic Step.")]
	public void OnGetStepType()
	{
	}

    /// <summary>
    /// The four action arrays are edited only through the array editor; each element is described
    /// by TorlafenWorkflowStepActionDesignTemplate, and the order of elements is the order in which
    /// they run.
    /// </summary>
    [TorlafenDMember("On Enter Actions", "ActionsOnEnter", Group=ACTIONS, IsEditable=false, DesignEditorType = TorlafenPropGridEditorTypes.ArrayEditor, Description = "Specifies the sequence of actions to be executed on entering the step.")]
	public TorlafenWorkflowStepActionArray actions1;
    [TorlafenDMember("On Exit Actions", "ActionsOnExit", Group = ACTIONS, IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.ArrayEditor, Description = "Specifies the sequence of actions to be executed on exiting the step.")]
	public TorlafenWorkflowStepActionArray actions2;
    [TorlafenDMember("On Refuse Actions", "ActionsOnRefuse", Group = ACTIONS, IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.ArrayEditor, Description = "Specifies the sequence of actions to be executed on refusing the step.")]
	public TorlafenWorkflowStepActionArray actions3;
    [TorlafenDMember("On Expire Actions", "ActionsOnExpire", Group = ACTIONS, IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.ArrayEditor, Description = "Specifies the sequence of actions to be executed on expiring the step.")]
	public TorlafenWorkflowStepActionArray actions4;
    /// <summary>
    /// Elements are described by TorlafenWorkflowCheckDesignTemplate; pre-conditions gate entry to
    /// the step and post-conditions gate its completion.
    /// </summary>
    [TorlafenDMember("Pre-Conditions", "PreConditions", Group = CHECKS, IsEditable=false, DesignEditorType = TorlafenPropGridEditorTypes.ArrayEditor, Description = "Specifies the sequence that the pre-conditions defined for workflow step should be executed.")]
	public TorlafenWorkflowCheckArray checks1;
    [TorlafenDMember("Post-Conditions", "PostConditions", Group = CHECKS, IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.ArrayEditor, Description = "Specifies the sequence that the post-conditions defined for workflow step should be executed.")]
	public TorlafenWorkflowCheckArray checks2;

    /// <summary>
    /// Empty description, so the grid shows no help text for this preview entry.
    /// </summary>
    [TorlafenDMember("Preview Property Group", "PreviewPropertyGroup", EditInExpand = ExpandEditModes.Group, DesignEditorType = TorlafenPropGridEditorTypes.GroupPreview, Description = "")]
	public TorlafenStrArray group;
}
