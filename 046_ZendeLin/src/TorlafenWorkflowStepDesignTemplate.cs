/*
 * Lays out every setting of a workflow step for a design-time property grid. String constants
 * serve as Group names, so confirmation, view type, follow-up steps, duration, responsibility,
 * email, action, condition and sub-workflow entries cluster together. Several settings appear
 * twice under the same second attribute argument, once as an editable query editor and once as
 * plain text. Two empty methods stand for handler events. Nothing in the class reads or writes its
 * fields, so its effect rests on how the attributes are read.
 */
using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// Design-time template for a workflow step. Each field, by its TorlafenDMember attribute, defines
/// one property-grid entry whose second argument is the runtime member it edits, so field names
/// need not match that member.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaWorkflowStepDesignTemplate
{
    /// <summary>
    /// Members refer to these constants rather than repeating literals, so changing a constant's
    /// text regroups every member that uses it in one place.
    /// </summary>
    const string CONFIRM = "Confirmation";
    const string TYPE = "Type";
    const string STEPS = "Steps";
    /// <summary>
    /// PERF has the same text as the display name of the duration member, but the two are separate
    /// strings. Editing one does not change the other.
    /// </summary>
    const string PERF = "Performance Duration";
    const string RESP = "Responsibility";
    const string BTNS = "Buttons";
    const string EMAIL = "Email Notification";
    const string CHECKS = "Conditions";
    const string ACTIONS = "Actions";
    const string SUBWORKFLOWS = "Sub-Workflows";

    /// <summary>
    /// The 64-character limit, the leading-space rule and the forbidden characters are stated only
    /// in the description. This class validates nothing.
    /// </summary>
    [AlfaDMember("(Name)", "Name", Description = "The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
	public string name;
    /// <summary>
    /// Its second argument is CaptionRealValue, not Caption, although the display name is Caption.
    /// </summary>
    [AlfaDMember("Caption", "CaptionRealValue", Description = "Enter a caption for the workflow step to be displayed in the solution interface. The caption may not have more than 64 characters.")]
	public string caption;
    /// <summary>
    /// Only the description states the 600-character limit. DesignEditorType None keeps this a
    /// plain entry.
    /// </summary>
    [AlfaDMember("Description", "Comment", Description = "Specifies a description of the workflow step that is displayed in the solution interface. A maximum of 600 characters is allowed.", DesignEditorType = AlfaPropGridEditorTypes.None)]
	public string comment;
    [AlfaDMember("Technical Comment", "TechComment", Description = "Specifies technical information regarding the configuration of the workflow step.", DesignEditorType = AlfaPropGridEditorTypes.None)]
	public string techComment;
    /// <summary>
    /// This member and the next three share the CONFIRM group. confirmationType and complType use
    /// nested enums of AlfaWorkflowStepTemplate.
    /// </summary>
    [AlfaDMember("Confirmation Type", "ConfirmationType", Group = CONFIRM, Description = "Specifies the set of users that must confirm the workflow step in order for it to be completed.")]
	public AlfaWorkflowStepTemplate.ConfirmTypes confirmationType;
    /// <summary>
    /// The description names three values: NotSpecified, AutoConfirm and ConfirmPrompt. It is a
    /// plain string, so if the enum changes, this text must be edited by hand.
    /// </summary>
    [AlfaDMember("Completion Type", "CompletionType", Group = CONFIRM, Description = "Defines if an explicit activity by the user is necessary to complete the workflow step. NotSpecified: The user must manually confirm the step. AutoConfirm: The step is automatically confirmed once all post-conditions are met. ConfirmPrompt: The user is asked to confirm and provide a comment via a prompt window.")]
	public AlfaWorkflowStepTemplate.CompletionTypes complType;
    /// <summary>
    /// A bool field defaults to false, so a new template neither requires a completion comment nor
    /// allows automatic closure until one is set.
    /// </summary>
    [AlfaDMember("Completion Comment Required", "CompletionCommentRequired", Group = CONFIRM, Description = "Specifies whether a mandatory comment is required before the workflow step can be completed.")]
	public bool bCompletionCommentRequired;
    [AlfaDMember("Allow Automatic Closure", "AllowAutomaticClosure", Group = CONFIRM, Description = "Specifies whether the workflow step should be automatically closed and advanced to the next workflow step via a batch process if all post-conditions are satisfied.")]
	public bool bAllowAutoClosure;
    /// <summary>
    /// The only member with a DesignTemplate. It names WorkflowVisualizationInfoTemplate in the
    /// ZendeLin assembly as a string, so renaming or moving that type breaks the link without a
    /// compile error. In expand mode it is read-only.
    /// </summary>
    [AlfaDMember("Visualization", "Visualization", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.WorkflowVisualizationInfoTemplate,ZendeLin", Description = "Specifies the button definitions for the workflow step.")]
	public WorkflowVisualizationInfo visual;
    /// <summary>
    /// The four email template entries share the EMAIL group and HasConverter = true. Each one
    /// holds a template name as a string.
    /// </summary>
    [AlfaDMember("Email Template by Enter Step", "EMailTemplateByEnterStep", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send when the workflow advances to the workflow steps.")]
	public string eMailTemplate;
    [AlfaDMember("Email Template by Enter Step from Refuse", "EMailTemplateByEnterStepFromRefuse", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send when the workflow step is started because the previous workflow step was refused.")]
	public string eMailTemplateFromRefuse;
    [AlfaDMember("Email Template by Reminder", "EMailTemplateByReminder", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send to the responsible user(s) as a reminder of the impending deadline for the workflow step.")]
	public string eMailTemplByReminder;
    [AlfaDMember("Email Template by Reminder Alert", "EMailTemplateByReminderAlert", HasConverter = true, Group = EMAIL, Description = "Specifies the email template to send to the workflow owner if a reminder email is sent to the user responsible for the workflow step.")]
	public string eMailTemplByReminderAlert;
    /// <summary>
    /// Named aType. It uses the step Types enum and opens the TYPE group, which the following
    /// query, view and target members also join.
    /// </summary>
    [AlfaDMember("Type", "Type", Group = TYPE, Description = "Specifies the type of view that will open so that users can perform the workflow step.")]
	public AlfaWorkflowStepTemplate.Types aType;
    /// <summary>
    /// typeQueryAsText and typeQuery both use TypeQuery as their second argument. This one is the
    /// plain text entry; the next sets IsEditable = true with the SQL editor. Both descriptions
    /// limit them to Dynamic steps.
    /// </summary>
    [AlfaDMember("View Query as Text", "TypeQuery", Group = TYPE, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specify a query as text to return a workflow step type and view name (for instance Wizard:{wizard name}). This is only relevant for workflow steps of type Dynamic.“")]
	public string typeQueryAsText;
    [AlfaDMember("View Query", "TypeQuery", IsEditable=true, Group = TYPE, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specify a query to return a workflow step type and view name (for instance Wizard:{wizard name}). This is only relevant for workflow steps of type Dynamic.“")]
	public string typeQuery;
    /// <summary>
    /// The three base-object entries use three different second arguments: BaseObjectAlfaSql_Design
    /// with the AQL editor, BaseObjectNativeSql_Design with the SQL editor, and BaseObjectQuery as
    /// plain text. All three share one description.
    /// </summary>
    [AlfaDMember("Base Object via Briritor Query", "BaseObjectAlfaSql_Design", IsEditable = true, Group = TYPE, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Specifies the query to change the target object for the workflow step. The object class in the query must have an ID property. The query must be entered for each workflow step for which it is relevant. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
    public string baseObjectAlfaQuery;

    [AlfaDMember("Base Object via Native Query", "BaseObjectNativeSql_Design", IsEditable = true, Group = TYPE, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specifies the query to change the target object for the workflow step. The object class in the query must have an ID property. The query must be entered for each workflow step for which it is relevant. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
    public string baseObjectNativeQuery;

    [AlfaDMember("Base Object via Query as Text", "BaseObjectQuery", Group = TYPE, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies the query to change the target object for the workflow step. The object class in the query must have an ID property. The query must be entered for each workflow step for which it is relevant. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
    public string baseObjectQueryAsText;

    /// <summary>
    /// A plain string with a converter. Its description says that what it names depends on the
    /// value chosen for aType.
    /// </summary>
    [AlfaDMember("View", "View", HasConverter = true, Group = TYPE, Description = "Depending on the specification of the Type attribute, specifies the view/editor/wizard/report that will be displayed so that users can perform the workflow step.")]
	public string view;
    /// <summary>
    /// TargetContentArea and TargetGDV are the only capitalised field names here. Their
    /// descriptions tie them to the GuidedDataView and Editor types respectively.
    /// </summary>
    [AlfaDMember("Target Content Area", "TargetContentArea", HasConverter = true, Group = TYPE, Description = "For type 'GuidedDataView' specifies the content are that will be displayed with workflow step.")]
	public string TargetContentArea;
    [AlfaDMember("Target Guided Data View", "TargetGDV", HasConverter = true, Group = TYPE, Description = "For type 'Editor' specifies the guided data entry view that will be displayed with workflow step.")]
	public string TargetGDV;
    /// <summary>
    /// The only member with ShowInExpand = false. It defaults to false, which the description reads
    /// as read/write access.
    /// </summary>
    [AlfaDMember("Is Read-Only", "IsReadOnly", Group = TYPE, ShowInExpand = false, Description = "Specifies whether the view opened via the workflow step has ReadOnly (True) or Read/Write (False) access permissions.")]
	public bool bReadOnly;
    [AlfaDMember("Custom Editor", "CustomEditor", Group = TYPE, Description = "Specifies the custom editor to be implemented for the workflow step.", HasConverter = true)]
	public string customEditor;
    /// <summary>
    /// Typed AlfaStrArray with IsEditable = false and the AlfaStrArray editor, a setup roleTypes
    /// and userGroups share. The step names are kept as strings.
    /// </summary>
    [AlfaDMember("Next Steps", "NextStepNames", Group = STEPS, IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specifies all potential workflow steps that may follow the workflow step.")]
	public AlfaStrArray nextStepNames;
    /// <summary>
    /// refuseStep and expireStep each hold a single step name as a string with HasConverter = true.
    /// nextStepNames, by contrast, holds a list.
    /// </summary>
    [AlfaDMember("Refuse Step", "RefuseStepName", HasConverter = true, Group = STEPS, Description = "Specifies the workflow step that is to be started if the workflow step is refused by the user.")]
	public string refuseStep;
    [AlfaDMember("Expiration Step", "ExpireStepName", HasConverter = true, Group = STEPS, Description = "Specifies the workflow step that is to be started if the workflow step is not performed within the deadline.")]
	public string expireStep;
    /// <summary>
    /// An int that defaults to 0, which per the description means no deadline, so a new template
    /// has none until set. For example, 5 would mean five days after the step starts.
    /// </summary>
    [AlfaDMember("Performance Duration", "Duration", Group = PERF, Description = "Specifies an integer indicating the number of days in which the workflow step must be completed after it has been started. The integer 0 specifies that no deadline exists.")]
	public int duration;
    /// <summary>
    /// Per the description, day 1 is the day the step starts. Nothing here checks reminderStart or
    /// reminderFrequence against duration, so a reminder start later than the deadline is accepted.
    /// </summary>
    [AlfaDMember("Performance Reminder Start", "ReminderStart", Group = PERF, Description = "Specifies an integer indicating on which day (day 1 = initiation of workflow step) that the first email reminder should be sent to the responsible users.")]
	public int reminderStart;
    [AlfaDMember("Performance Reminder Frequency", "ReminderFrequence", Group = PERF, Description = "Specifies an integer indicating the frequency in number of days an email reminder should be sent to the responsible users.")]
	public int reminderFrequence;
    /// <summary>
    /// This flag, bHasExclusiveEditRights, the two role and group arrays and both person queries
    /// make up the RESP group. Both booleans default to false.
    /// </summary>
    [AlfaDMember("Responsible User", "ResponsibleUser", Group = RESP, Description = "Specifies whether the authorized user of the object targeted by the workflow step is the user that is responsible for performing the workflow step.")]
	public bool bResponsibleUser;
    [AlfaDMember("Has Exclusive Edit Permissions", "HasExclusiveEditRights", Group = RESP, Description = "Specifies whether the user has exclusive access permissions to the object targeted by the workflow step.")]
	public bool bHasExclusiveEditRights;
    [AlfaDMember("Responsibles by Roles", "RoleTypes", IsEditable=false, Group = RESP, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specifies one or more role types to identify the users associated with an object targeted by the workflow step as the users responsible for performing the workflow step.")]
	public AlfaStrArray roleTypes;
    [AlfaDMember("Responsibles by User Groups", "UserGroups", IsEditable=false, Group = RESP, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specifies one or more user groups to identify the users associated with an object targeted by the workflow step as the users responsible for performing the workflow step.")]
	public AlfaStrArray userGroups;
    /// <summary>
    /// sql and sqlAsText both use PersonSql as their second argument. Like the view query pair, one
    /// is editable with the SQL editor and the other is a plain text entry.
    /// </summary>
    [AlfaDMember("Responsibles by Query", "PersonSql", IsEditable=true, Group=RESP, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specifies the query to find the user(s) to perform the workflow step. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sql;
    [AlfaDMember("Responsibles by Query as Text", "PersonSql", Group = RESP, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies the query to find the user(s) to perform the workflow step. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sqlAsText;
    /// <summary>
    /// Both sub-workflow members set IsEditable = false together with EditInExpand =
    /// ExpandEditModes.All, and both use nested enums of AlfaWorkflowStepTemplate.
    /// </summary>
    [AlfaDMember("Synchronize Triggered Workflows ", "SubworkflowSynchType", IsEditable=false, Group = SUBWORKFLOWS, EditInExpand = ExpandEditModes.All, Description = "Specify the conditions that must be fulfilled before a subsequent workflow step can begin when multiple sub-workflows are triggered.")]
	public AlfaWorkflowStepTemplate.SubworkflowSynchTypes subWFSynchType;
    [AlfaDMember("Sub-Workflow Stop Propagation", "SubworkflowStopType", IsEditable=false, Group = SUBWORKFLOWS, EditInExpand = ExpandEditModes.All, Description = "Specifies whether running sub-workflows should be cancelled if the current workflow step is cancelled.")]
	public AlfaWorkflowStepTemplate.SubworkflowStopTypes subWFStopType;
	/// <summary>
	/// Has the same enum type as subWFSynchType but carries no attribute, unlike every other field
	/// in the class.
	/// </summary>
	public AlfaWorkflowStepTemplate.SubworkflowSynchTypes subWFSynchTypes;


    /// <summary>
    /// Empty body on purpose: the TorlafenDMethod attribute exposes a handler slot under "Methods",
    /// and the runtime supplies the behaviour, not this method.
    /// </summary>
    [AlfaDMethod("WorkflowHandler", "OnGetStepObject", "Methods", Description = "Event fired to get Step Base Object.")]
	public void OnGetStepObject()
	{
	}

	/// <summary>
	/// The body is empty, like OnGetStepObject. Its description links it to steps of type Dynamic,
	/// the same case the view query descriptions name.
	/// </summary>
	[AlfaDMethod("WorkflowHandler", "OnGetStepType", "Methods", Description = "Event fired to get runtime Type for Dynamic Step.")]
	public void OnGetStepType()
	{
	}

    /// <summary>
    /// The four action arrays are edited only through the array editor; each element is described
    /// by TorlafenWorkflowStepActionDesignTemplate, and the order of elements is the order in which
    /// they run.
    /// </summary>
    [AlfaDMember("On Enter Actions", "ActionsOnEnter", Group=ACTIONS, IsEditable=false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on entering the step.")]
	public AlfaWorkflowStepActionArray actions1;
    /// <summary>
    /// The exit, refuse and expire lists differ from the enter list only in their second argument
    /// and description. All four are typed AlfaWorkflowStepActionArray.
    /// </summary>
    [AlfaDMember("On Exit Actions", "ActionsOnExit", Group = ACTIONS, IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on exiting the step.")]
	public AlfaWorkflowStepActionArray actions2;
    [AlfaDMember("On Refuse Actions", "ActionsOnRefuse", Group = ACTIONS, IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on refusing the step.")]
	public AlfaWorkflowStepActionArray actions3;
    [AlfaDMember("On Expire Actions", "ActionsOnExpire", Group = ACTIONS, IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on expiring the step.")]
	public AlfaWorkflowStepActionArray actions4;
    /// <summary>
    /// Elements are described by TorlafenWorkflowCheckDesignTemplate; pre-conditions gate entry to
    /// the step and post-conditions gate its completion.
    /// </summary>
    [AlfaDMember("Pre-Conditions", "PreConditions", Group = CHECKS, IsEditable=false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence that the pre-conditions defined for workflow step should be executed.")]
	public AlfaWorkflowCheckArray checks1;
    /// <summary>
    /// Holds the post-conditions. It has the same settings as checks1 apart from the second
    /// argument and the description.
    /// </summary>
    [AlfaDMember("Post-Conditions", "PostConditions", Group = CHECKS, IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence that the post-conditions defined for workflow step should be executed.")]
	public AlfaWorkflowCheckArray checks2;

    /// <summary>
    /// Named group but typed AlfaStrArray. It is read-only in expand mode, has no design editor and
    /// has an empty description.
    /// </summary>
    [AlfaDMember("Preview Property Group", "PreviewPropertyGroup", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "")]
	public AlfaStrArray group;
}
