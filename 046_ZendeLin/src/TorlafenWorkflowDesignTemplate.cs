/*
 * Declares a class whose public fields and empty methods carry AlfaDMember and AlfaDMethod
 * attributes describing the settings of a workflow template: its state, start options, base and
 * source object queries, captions, permissions, step sequence and email notification templates.
 * The class holds no logic of its own. Each member's attribute supplies a caption, a second name
 * and options such as Group, IsEditable, EditInExpand, HasConverter and DesignEditorType. Group
 * strings come from four shared constants plus a few literals, so every member using the same
 * constant gets the same group value. The three methods have empty bodies and exist only to carry
 * their AlfaDMethod metadata.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace ZendeLin
{
    #region Types
    /// <summary>
    /// This is design template of the class TorlafenWorkflowTemplate and is automatically generated. Do not change! 
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaWorkflowDesignTemplate
    {
        /// <summary>
        /// Each constant is the Group value for several members below, so editing one text moves
        /// every member that uses it into the renamed group at once. The groups "System" and
        /// "Protection Info" are written as literals on their members instead.
        /// </summary>
        const string ARTIFACT = "Base Artifact",
             START = "Start",
             EMAIL = "Email Notification",
             STEPS = "Steps";



        #region Properties

        /// <summary>
        /// The only member marked IsReadOnly. Its type is the States enum nested in
        /// AlfaWorkflowTemplate, so the allowed values come from that enum.
        /// </summary>
        [AlfaDMember("Workflow State", "State", IsReadOnly = true, Description = "Specifies the state of the workflow.")]
        public AlfaWorkflowTemplate.States state;

        /// <summary>
        /// Plain bool with no Group argument, so it sits outside the four named groups, like the
        /// other ungrouped members.
        /// </summary>
        [AlfaDMember("Auto Delete", "AutoDelete", EditInExpand = ExpandEditModes.All, Description = "Specifies whether the workflow can be automatically deleted via a batch process once the workflow is completed.")]
        public bool bAutoDelete;

        /// <summary>
        /// Holds the class as a string name, not a type reference. HasConverter is set here as on
        /// the other members that name a class, step, profile, group or email template.
        /// </summary>
        [AlfaDMember("Start Base Class", "StartBaseClass", HasConverter = true, Group = ARTIFACT, EditInExpand = ExpandEditModes.All, Description = "Specifies the base class of the workflow template.")]
        public string className;

        /// <summary>
        /// Automatic and manual start are two independent bools in the START group, so a template
        /// can allow both, either or neither.
        /// </summary>
        [AlfaDMember("Automatic Start", "AutomaticalStart", Group = START, EditInExpand = ExpandEditModes.All, Description = "Specifies whether the workflow can be started automatically via a batch process.")]
        public bool bAutoStart;

        [AlfaDMember("Manual Start", "ManualStart", Group = START, EditInExpand = ExpandEditModes.All, Description = "Specifies whether the workflow template may be manually started.")]
        public bool bManualStart;

        /// <summary>
        /// Paired with className: both are converted string class names in the ARTIFACT group, one
        /// for the base object and one for the source object.
        /// </summary>
        [AlfaDMember("Source Base Class", "SourceBaseClass", HasConverter = true, Group = ARTIFACT, EditInExpand = ExpandEditModes.All, Description = "Specifies the source base class for the creation of new objects via the workflow.")]
        public string sourceClassName;

        /// <summary>
        /// The Description allows either a standard or a custom selector, and both kinds are stored
        /// in this one converted string.
        /// </summary>
        [AlfaDMember("Define Base or Source Artifact Selector", "Selector", Group = ARTIFACT, HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "Specifies the standard or custom selector to find the target object of a workflow.")]
        public string selector;

        /// <summary>
        /// Held as a string, unlike the bool flags around it, so code reading it gets text rather
        /// than true or false. bAllowParallelStepsExecution is declared the same way.
        /// </summary>
        [AlfaDMember("Allow Multiple Workflows for Same Object", "AllowMultipleInstances", Group = ARTIFACT, EditInExpand = ExpandEditModes.All, Description = "Specifies whether multiple workflows can be created for the same object in the base object class.")]
        public string bAllowMultipleInstances;

        /// <summary>
        /// This flag and the two AlfaBot flags after it set IsEditable = true and give no
        /// Description or Group.
        /// </summary>
        [AlfaDMember("Applicable for REST API", "ApplicableForApi", IsEditable = true, EditInExpand = ExpandEditModes.All)]
        public bool bApplyApi;

        [AlfaDMember("Allow AlfaBot to Create New Workflows for New Objects", "AllowAlfaBotForNew", IsEditable = true, EditInExpand = ExpandEditModes.All)]
        public bool bAllowAlfaBotForNew;

        [AlfaDMember("Allow AlfaBot to Create New Workflows for Existing Objects", "AllowAlfaBotForExisting", IsEditable = true, EditInExpand = ExpandEditModes.All)]
        public bool bAllowAlfaBotForExisting;

        /// <summary>
        /// The caption shown is "(Name)" while the attribute's second argument is "Name". The field
        /// is a free string, and this class applies no length limit to it.
        /// </summary>
        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All, Description = "Specifies the message to display if a workflow is automatically started via batch process. A maximum of 600 characters is allowed.")]
        public string name;

        /// <summary>
        /// Stored as raw query text. Nothing in this class parses it or checks for the WHERE clause
        /// that the Description asks for.
        /// </summary>
        [AlfaDMember("Workflow Step Delegation Rule", "StepDelegationRule", EditInExpand = ExpandEditModes.All, Description = "Specifies the query to find users to which workflow steps may be delegated. The query must include a WHERE clause to find the set of users. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string stepDelegationRule;

        /// <summary>
        /// Edited with the plain TextEditor, so the XML is kept as an unchecked string.
        /// </summary>
        [AlfaDMember("XML Design Definition", "XmlDesignDef", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDesignDef;

        /// <summary>
        /// Base objects can be given three ways: this field uses the AQLEditor, the next one the
        /// SQLEditor, and baseSqlAsText the TextEditor. Only the first two set IsEditable = true.
        /// </summary>
        [AlfaDMember("Base Objects via Briritor Query", "BaseObjectsAlfaSql_Design", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = START, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Specifies the query to find the base objects if the workflow is to be initiated via a batch process. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string baseAlfaSql;

        [AlfaDMember("Base Objects via Native Query", "BaseObjectsNativeSql_Design", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = START, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specifies the query to find the base objects if the workflow is to be initiated via a batch process. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string baseNativeSql;

        [AlfaDMember("Base Objects via Query as Text", "BaseObjectsSql", EditInExpand = ExpandEditModes.All, Group = START, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the query to find the base objects if the workflow is to be initiated via a batch process. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string baseSqlAsText;

        /// <summary>
        /// The three source-object queries mirror the three base-object queries field by field,
        /// with the same editors, the same START group and the same IsEditable pattern.
        /// </summary>
        [AlfaDMember("Source Objects via Briritor Query", "SourceObjectAlfaSql_Design", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = START, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor,  Description = "Specifies the query to find the objects which are used as the source to start the workflow. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string sourceAlfaSql;

        [AlfaDMember("Source Objects via Query", "SourceObjectNativeSql_Design", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = START, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specifies the query to find the objects which are used as the source to start the workflow. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string sourceNativeSql;

        [AlfaDMember("Source Objects via Query as Text", "SourceObjectsSql", EditInExpand = ExpandEditModes.All, Group = START, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the query to find the objects which are used as the source to start the workflow. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
        public string sourceSqlAsText;

        /// <summary>
        /// caption and comment both use the TextEditor. Their length limits appear only in the
        /// Descriptions and are not enforced by this class.
        /// </summary>
        [AlfaDMember("Caption", "CaptionRealValue", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All, Description = "Specifies a caption for the workflow template. The caption should not exceed 64 characters.")]
        public string caption;

        [AlfaDMember("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All, Description = "Specifies a description of the workflow template that is displayed in the solution interface. A maximum of 600 characters is allowed.")]
        public string comment;

        /// <summary>
        /// DesignTemplate names another design template in the "Namespace.Type,Assembly" form, the
        /// usual .NET assembly-qualified name, so this nested value gets its own member layout.
        /// </summary>
        [AlfaDMember("Visualization", "Visualization", EditInExpand = ExpandEditModes.All, DesignTemplate="ZendeLin.WorkflowVisualizationInfoTemplate,ZendeLin", Description = "Specifies the button definition for the workflow template.")]
        public WorkflowVisualizationInfo visual;

        [AlfaDMember("Technical Comment", "TechComment", EditInExpand = ExpandEditModes.All, Description = "Specifies technical information about the workflow template.")]
        public string techComment;

        /// <summary>
        /// The captions for new and existing objects pair with the two start-step fields further
        /// down, which hold the first step for each of the same two cases.
        /// </summary>
        [AlfaDMember("Caption for New Object", "CaptionForNewObjectRealValue", EditInExpand = ExpandEditModes.All, Description = "Enter a caption for menu items starting the workflow for new objects.")]
        public string captionForNew;

        [AlfaDMember("Caption for Existing Object", "CaptionForExistingObjectRealValue", EditInExpand = ExpandEditModes.All, Description = "Specifies a descriptive caption use when starting workflows for existing objects. The caption may not exceed 64 characters.")]
        public string captionForExisting;

        /// <summary>
        /// Group "System" is a literal, not one of the shared constants.
        /// </summary>
        [AlfaDMember("Category", "Category", Group = "System", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "For Briritor only. This attribute should not be edited.")]
        public string category;

        /// <summary>
        /// Profiles and user groups are string arrays edited with the AlfaStrArray editor. Both are
        /// marked IsEditable = false, as is permission below.
        /// </summary>
        [AlfaDMember("Permitted User Profiles", "Profiles", IsEditable = false, Group = START, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specifies the user profiles that may start workflows for the workflow template.")]
        public AlfaStrArray profiles;

        [AlfaDMember("Permitted User Groups", "UserGroups", IsEditable = false, Group = START, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specifies the user groups that may start workflows for the workflow template.")]
        public AlfaStrArray userGroups;

        /// <summary>
        /// Allowed values come from the Permissions enum nested in AlfaWorkflowTemplate.
        /// </summary>
        [AlfaDMember("Object Permission", "ObjectPermission", IsEditable = false, Group = START, EditInExpand = ExpandEditModes.All, Description = "Specifies who may start the workflow template based on access permissions to the object(s) targeted by the workflow(s).")]
        public AlfaWorkflowTemplate.Permissions permission;

        [AlfaDMember("Assembly", "AssemblyName", IsEditable = false, EditInExpand = ExpandEditModes.All, Description = "For Briritor only. This attribute should not be edited.")]
        public string assembly;

        /// <summary>
        /// CodeClassType "WorkflowHandler" matches the first argument of each AlfaDMethod below,
        /// tying this class-name field to the handler methods declared there.
        /// </summary>
        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "WorkflowHandler", EditInExpand = ExpandEditModes.All, Description = "For Briritor only. This attribute should not be edited.")]
        public string assemblyClass;

        /// <summary>
        /// Sets no EditInExpand, unlike most members, and uses no Group.
        /// </summary>
        [AlfaDMember("Group", "Group", HasConverter = true, Description = "Specifies the workflow template group that this workflow template is assigned to.")]
        public string group;

        [AlfaDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.All, Description = "For Briritor only. This attribute should not be edited.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string param;

        /// <summary>
        /// Part of the START group, next to the start flags and queries, although it uses the
        /// TextEditor like the caption fields.
        /// </summary>
        [AlfaDMember("Message for Started Workflow", "MessageForStartedWorkflow", Group = START, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Specifies the message to display if a workflow is automatically started via batch process. A maximum of 600 characters is allowed.")]
        public string msgForStarted;

        /// <summary>
        /// Although it sits in the EMAIL group, this is a converted string naming a user profile,
        /// and it is not editable.
        /// </summary>
        [AlfaDMember("Executing User Profile", "ExecutingProfile", Group = EMAIL, EditInExpand = ExpandEditModes.All, IsEditable = false, HasConverter = true, Description = "Specifies the user profile used to access the workflow or workflow step via an email notification.")]
        public string execProfile;

        /// <summary>
        /// Both start-step fields are converted strings in the STEPS group with IsEditable = false.
        /// They hold step names as text, next to the views array that lists the step sequence.
        /// </summary>
        [AlfaDMember("Start Step for New Object", "StartStepForNewObject", HasConverter = true, IsEditable = false, Group = STEPS, EditInExpand = ExpandEditModes.All, Description = "Specifies the first workflow step for workflows starting with new objects (or source objects for copy).")]
        public string startStepWithNewObject;

        [AlfaDMember("Start Step for Existing Object", "StartStepForExistingObject", HasConverter = true, IsEditable = false, Group = STEPS, EditInExpand = ExpandEditModes.All, Description = "Specifies the first workflow step for workflows starting with existing objects.")]
        public string startStepWithExistingObject;

        /// <summary>
        /// Holds the step sequence as a string array. Its attribute name is "StepTemplates" and it
        /// uses the ViewSchemeEditor.
        /// </summary>
        [AlfaDMember("Steps", "StepTemplates", Group = STEPS, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.ViewSchemeEditor, Description = "Specifies the sequence of the workflow steps.")]
        public AlfaStrArray views;

        [AlfaDMember("Allow Simultaneous Execution of Steps", "AllowParallelStepsExecution", Group = STEPS, EditInExpand = ExpandEditModes.All, Description = "Specifies whether multiple workflow steps can be executed at the same time in parallel to one another.")]
        public string bAllowParallelStepsExecution;

        /// <summary>
        /// The ten email template fields that follow each hold one template name, as a converted
        /// string in the EMAIL group, for a single workflow event.
        /// </summary>
        [AlfaDMember("Use Email Notification", "UseEMailNotification", Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies whether the email capability is activated in the context of the workflow template.")]
        public bool bUseEMailNotification;

        [AlfaDMember("Email Template by Pause", "EMailTemplateByPause", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send if the workflow is paused by the workflow owner or workflow administrator.")]
        public string eMailTemplByPause;

        [AlfaDMember("Email Template by Withdraw", "EMailTemplateByWithdraw", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send if the workflow is withdrawn by the workflow owner or workflow administrator.")]
        public string eMailTemplByWithdraw;

        [AlfaDMember("Email Template by Resume", "EMailTemplateByResume", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send to the responsible user if the workflow step is resumed by the workflow owner or workflow administrator after a pause.")]
        public string eMailTemplByResume;

        [AlfaDMember("Email Template by Refuse", "EMailTemplateByRefuse", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send if the workflow step is refused.")]
        public string eMailTemplByRefuse;

        /// <summary>
        /// The field is spelled eMailTemplByDelege while the attribute name is
        /// "EMailTemplateByDelegate". Code must use each spelling exactly where it refers to it.
        /// </summary>
        [AlfaDMember("Email Template by Delegate", "EMailTemplateByDelegate", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send to the user to whom the workflow step is delegated.")]
        public string eMailTemplByDelege;

        [AlfaDMember("Email Template by Escalate", "EMailTemplateByEscalate", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send if an error has occurred in the workflow step.")]
        public string eMailTemplByEscalate;

        [AlfaDMember("Email Template by Reminder", "EMailTemplateByReminder", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send to responsible user(s) reminding them of the impending deadline for the workflow step.")]
        public string eMailTemplByReminder;

        [AlfaDMember("Email Template by Reminder Alert", "EMailTemplateByReminderAlert", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send to the workflow owner if a reminder email is sent to the responsible user(s) for the workflow step.")]
        public string eMailTemplByReminderAlert;

        [AlfaDMember("Email Template by Finish", "EMailTemplateByFinish", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send if the workflow is completed.")]
        public string eMailTemplByFinish;

        [AlfaDMember("Email Template by Change Owner", "EMailTemplateByChangeOwner", HasConverter = true, Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the email template to send if the workflow owner is changed.")]
        public string eMailTemplByChangeOwner;

        /// <summary>
        /// Declared as an int, yet it carries a DesignTemplate naming IxviDexInfoTemplate, in the
        /// same assembly-qualified form as visual.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.All, DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains technical information about the implementation.")]
        public int techInfo;
        #endregion
        #region New Properties
        /// <summary>
        /// These three notification members share the EMAIL constant with the older email fields,
        /// even though they sit in the New Properties region.
        /// </summary>
        [AlfaDMember("Notification Subject", "NotificationSubject", Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the subject line for multiple emails that are consolidated in an email.")]
        public string notificationSubject;

        [AlfaDMember("Notification Sender Address", "NotificationEMail", Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies the sender address for email notifications.")]
        public string notificationEMail;

        /// <summary>
        /// Enum values come from AlfaWorkflowTemplate.NotificationTypes.
        /// </summary>
        [AlfaDMember("Notification Type", "NotificationType", Group = EMAIL, EditInExpand = ExpandEditModes.All, Description = "Specifies if multiple emails generated via a batch process should be consolidated in an email.")]
        public AlfaWorkflowTemplate.NotificationTypes notificationType;

        /// <summary>
        /// Accessibilities.All limits the value to the predefined types.
        /// </summary>
        [AlfaDMember("Accessibility", "Accessibility", Group = "Protection Info", Accessibilities = Accessibilities.All, Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;

        /// <summary>
        /// Like accessibility, it uses the literal group "Protection Info" and sets no
        /// EditInExpand.
        /// </summary>
        [AlfaDMember("Visibility", "Visibility", Group = "Protection Info", Description = "Specifies whether the configuration object is visible in Briritor Expand.")]
        public Visibility visibility;

        /// <summary>
        /// The only member with EditInExpand = ExpandEditModes.ReadOnly. It is edited through the
        /// CollectionEditor.
        /// </summary>
        [AlfaDMember("Preview Property Group", "PreviewPropertyGroup", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "")]
        public AlfaStrArray previewPropertyGroup;

        #endregion

        #region Methods

        /// <summary>
        /// The attribute registers the name "OnStartWorkflow" while the method is named
        /// OnEnterWorkflow. The body is empty, so the method carries only its metadata.
        /// </summary>
        [AlfaDMethod("WorkflowHandler", "OnStartWorkflow", "Methods", Description = "Event fired before start Workflow.")]
        public void OnEnterWorkflow()
        {
        }

        /// <summary>
        /// Registered as "OnFinishWorkflow". Like the other two handlers, it takes no parameters,
        /// has an empty body and passes "Methods" as the attribute's third argument.
        /// </summary>
        [AlfaDMethod("WorkflowHandler", "OnFinishWorkflow", "Methods", Description = "Event fired before finish Workflow.")]
        public void OnExitWorkflow()
        {
        }

        /// <summary>
        /// Here the registered name and the method name are both OnError, the only handler where
        /// they match.
        /// </summary>
        [AlfaDMethod("WorkflowHandler", "OnError", "Methods", Description = "Event fired if error occurs.")]
        public void OnError()
        {
        }


        
        #endregion
    }
    #endregion
}
