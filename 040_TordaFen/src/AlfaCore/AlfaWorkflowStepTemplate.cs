/*
 * Holds the design-time definition of one workflow step: its name and caption, who is responsible,
 * how completion and confirmation work, which steps follow, and the checks, actions, methods,
 * notification texts and view settings attached to it. ReadXml fills the object from an
 * AlfaWorkflowStep element, first from its attributes, including several that WriteXml never
 * writes and that it maps onto current fields, and then from its child elements. WriteXml writes
 * the same data back using only the current attributes. Validate checks the loaded step against
 * the model source and the owning workflow template and appends readable messages to a shared
 * error list, together with problems noted while reading. ScanForQueries gathers the step's query
 * texts into a tree.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Identity is the step name. Equals, GetHashCode, CompareTo and ToString all use only name,
    /// and Equals and CompareTo also accept a plain string, so a step counts as equal to its own
    /// name.
    /// </summary>
    [Serializable]
    public class AlfaWorkflowStepTemplate: IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that WriteXml opens and that ReadXml watches for as the closing tag that
        /// ends its loop, so stored XML must use exactly this spelling.
        /// </summary>
        public const string XMLTAG = "AlfaWorkflowStep";

        /// <summary>
        /// One bit per button, so several can be combined: BTN_PERFORM | BTN_CONFIRM gives 0x03,
        /// and testing a button means masking with its value.
        /// </summary>
        [Flags] public enum Buttons { BTN_PERFORM = 0x01, BTN_CONFIRM = 0x02, BTN_REFUSE = 0x04, BTN_DELEGATE = 0x08, BTN_COMPLETE = 0x10 };
        /// <summary>
        /// CompletionTypes and ConfirmTypes are written by member name and read back with
        /// Enum.Parse, which throws on a name it does not know, so renaming a member stops stored
        /// steps from loading.
        /// </summary>
        public enum CompletionTypes { AutoConfirm = 0, ConfirmPrompt = 1, NotSpecified = 2 };
        public enum ConfirmTypes { AllUsers = 0, SingleUser = 1, SingleUserOfEachUserGroup = 2 };
        /// <summary>
        /// The two subworkflow enums are also stored by name, but ReadXml falls back to NoWait and
        /// NoStop when a stored name does not parse.
        /// </summary>
        public enum SubworkflowStopTypes { NoStop = 0, StopAll = 1 };
        public enum SubworkflowSynchTypes { NoWait = 0, WaitForFirstFinished = 1, WaitForAllCompleted = 2, WaitForUserConfirmation = 3 };
        /// <summary>
        /// Stored by name. ReadXml turns an unknown name into System and records a design error,
        /// except NavigateReadOnly, which becomes Navigate plus the read-only flag. Enum.TryParse
        /// also accepts digits, so "3" reads as System.
        /// </summary>
        public enum Types {
            Unknown = 0, Editor = 1, Wizard = 2, System = 3, Navigate = 4, GraphicView = 5, Report = 6, Dynamic = 7, GuidedDataView = 8, ContentArea = 9, WorkflowStepType = 10, TaskList = 11, HumanActor = 12,
            /// <summary>New kinds that the callers keep apart from the others in one switch: a visualization in a content area,
            /// and the start step.</summary>
            VisualizationContentArea = 14, Start = 15,
        };

        #region properties

        /// <summary>
        /// Owning workflow, set once by the constructor. Validate reads its start step names for
        /// Dynamic steps and its step list when next steps are named.
        /// </summary>
        protected AlfaWorkflowTemplate workflowTempl;
        /// <summary>
        /// Identity of the step for Equals, GetHashCode and CompareTo. It is also copied into the
        /// view scheme's name when reading and writing.
        /// </summary>
        protected string name = "";
        /// <summary>
        /// Empty means not set: Caption then falls back to name, while WriteXml stores only this
        /// raw value, so the fallback is never written out.
        /// </summary>
        protected string caption = "";
        protected string comment = "";
        protected string techComment = "";
        /// <summary>
        /// NotSpecified is also the value an AutoConfirm="false" attribute maps to in ReadXml.
        /// </summary>
        protected CompletionTypes complType = CompletionTypes.NotSpecified;
        protected ConfirmTypes confirmType = ConfirmTypes.AllUsers;
        protected bool bComplCommentRequired = false;
        /// <summary>
        /// A new step starts as Editor, so when the Type attribute is absent Validate requires View
        /// to name an existing edit view.
        /// </summary>
        protected Types type = Types.Editor;
        protected string typeQuery = "";
        protected string view = "";
        protected string customEditor = "";
        protected bool bReadOnly = false;
        /// <summary>
        /// Replaced by a new scheme whenever ReadXml meets an AlfaViewScheme child element.
        /// </summary>
        protected AlfaViewScheme viewScheme = new AlfaViewScheme();
        /// <summary>
        /// roleTypes, userGroups and personSql together form the responsible party that Validate
        /// requires for non-System steps.
        /// </summary>
        protected AlfaStrArray roleTypes = new AlfaStrArray();
        protected AlfaStrArray userGroups = new AlfaStrArray();
        protected string personSql = "";
        /// <summary>
        /// When true, Validate does not require roles, user groups or a person query.
        /// </summary>
        protected bool bResponsibility = false;
        protected bool bHasExclusiveEditRights = false;
        protected bool bAllowAutoClosure = false;
        /// <summary>
        /// The duration and the two reminder values are stored as XML integers. XmlConvert.ToInt32
        /// throws on text that is not an integer.
        /// </summary>
        protected int duration = 0;
        protected int reminderStart = 0;
        protected int reminderFreq = 0;
        /// <summary>
        /// Reset to NoWait by Clear and again during ReadXml. A child action with
        /// WaitForTrigerredWorkflows="true" raises it to WaitForAllCompleted.
        /// </summary>
        protected SubworkflowSynchTypes subWFSync = SubworkflowSynchTypes.NoWait;
        protected SubworkflowStopTypes subWFStop = SubworkflowStopTypes.NoStop;


        /// <summary>
        /// Backs all the EMailTemplate properties. Replacing this object, through the setter or
        /// when ReadXml reads a notification element, changes what those properties return.
        /// </summary>
        protected AlfaWorkflowNotification notification = new AlfaWorkflowNotification();
        protected AlfaMethodArray methods = new AlfaMethodArray();

        /// <summary>
        /// Holds pre and post checks in one list. PreConditions and PostConditions are filtered
        /// views over it.
        /// </summary>
        protected AlfaWorkflowCheckArray checks = new AlfaWorkflowCheckArray();
        /// <summary>
        /// Holds actions for every step event in one list. The ActionsOn properties filter and
        /// replace them by event.
        /// </summary>
        protected AlfaWorkflowStepActionArray actions = new AlfaWorkflowStepActionArray();
        /// <summary>
        /// Validate requires each name here to match a step in the owning template.
        /// </summary>
        protected AlfaStrArray nextStepNames = new AlfaStrArray();
        protected string refuseStepName = "";
        protected string expireStepName = "";

        /// <summary>
        /// Holds button visibility among other display settings. WriteXml leaves it out when
        /// IsEmpty is true.
        /// </summary>
        protected WorkflowVisualizationInfo visualInfo = new WorkflowVisualizationInfo();

        /// <summary>
        /// Exposed under three property names, and written only when it is not empty.
        /// </summary>
        protected string baseObjectQuery = "";

        /// <summary>
        /// Filled by ReadXml and reported by Validate. Neither Clear nor ReadXml empties it, so
        /// reading twice into one object can repeat messages.
        /// </summary>
        protected AlfaStrArray designErrors = new AlfaStrArray();

        /// <summary>
        /// Not reset by Clear, so it keeps its current value when ReadXml finds no
        /// PreviewPropertyGroup attribute.
        /// </summary>
        public AlfaStrArray PreviewPropertyGroup { get; set; } = new AlfaStrArray();

        /// <summary>
        /// TargetContentArea and TargetGDV are written only when non-empty and are not reset by
        /// Clear.
        /// </summary>
        public string TargetContentArea { get; set; } = "";

        public string TargetGDV { get; set; } = "";

        /// <summary>
        /// Instance access to XMLTAG.
        /// </summary>
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        #endregion
        #region construction
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepTemplate(AlfaWorkflowTemplate aWorkflowTempl)
        {
            // Kept for Validate. WorkflowTemplate has only a getter, so the owner stays the one
            // given here.
            this.workflowTempl = aWorkflowTempl;
        }
        /// <summary>
        /// Orders by name with string.CompareTo, which is culture-sensitive. A string argument is
        /// compared directly; any other object is cast to a step, and the cast throws
        /// InvalidCastException if it is not one.
        /// </summary>
        public int CompareTo(object anObj)
        {
            if (anObj is string)
                return name.CompareTo((string)anObj);
            else
            {
                AlfaWorkflowStepTemplate awt = (AlfaWorkflowStepTemplate)anObj;
                return name.CompareTo(awt.name);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public override bool Equals(object obj)
        {
            // A string is matched against name with ordinal equality. The relation runs one way,
            // because a string's own Equals does not know about steps. Any object that is neither
            // a string nor a step throws on the cast, and null ends in NullReferenceException.
            if (obj is string)
                return name.Equals((string)obj);
            else
                return ((AlfaWorkflowStepTemplate)obj).name.Equals(name);
        }
        ////////////////////////////////////////////////////////////////////
        public override int GetHashCode()
        {
            // Hash comes from name only, which keeps it consistent with Equals. Renaming a step
            // that is already a key in a hashed collection leaves it filed under the old hash.
            return name.GetHashCode();
        }
        ////////////////////////////////////////////////////////////////////
        public override string ToString() { return this.name; }
        ////////////////////////////////////////////////////////////////////
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string Caption
        {
            get
            {
                // Example: with caption "" and name "Review", the getter returns "Review".
                // CaptionRealValue returns the empty string instead.
                if (caption != "")
                    return caption;
                else
                    return name;
            }
            set { caption = value; }
        }

        ////////////////////////////////////////////////////////////////////
        public string CaptionRealValue
        {
            // Raw caption without the name fallback. This is the value WriteXml stores.
            get { return caption; }
            set { caption = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public bool IsReadOnly
        {
            get { return bReadOnly; }
            set { bReadOnly = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        public string TechComment
        {
            get { return techComment; }
            set { techComment = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaStrArray NextStepNames
        {
            // The setter swaps the whole list. ReadXml also builds a new list, so a list obtained
            // earlier stops being the one in use.
            get { return nextStepNames; }
            set { nextStepNames = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string RefuseStepName
        {
            get { return refuseStepName; }
            set { refuseStepName = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string ExpireStepName
        {
            get { return expireStepName; }
            set { expireStepName = value; }
        }

        ////////////////////////////////////////////////////////////////////
        public ConfirmTypes ConfirmationType
        {
            get { return confirmType; }
            set { confirmType = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public CompletionTypes CompletionType
        {
            get { return complType; }
            set { complType = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public bool CompletionCommentRequired
        {
            get { return bComplCommentRequired; }
            set { bComplCommentRequired = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public bool AllowAutomaticClosure
        {
            get { return bAllowAutoClosure; }
            set { bAllowAutoClosure = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public Types Type
        {
            get { return type; }
            set { type = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string TypeQuery
        {
            get { return typeQuery; }
            set { typeQuery = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string View
        {
            get { return view; }
            set { view = value; }
        }

        public string CustomEditor
        {
            get { return customEditor; }
            set { customEditor = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaViewScheme ViewScheme
        {
            get { return viewScheme; }
            set { viewScheme = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaStrArray RoleTypes
        {
            get { return roleTypes; }
            set { roleTypes = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaStrArray UserGroups
        {
            get { return userGroups; }
            set { userGroups = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public string PersonSql
        {
            get { return personSql; }
            set { personSql = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public bool ResponsibleUser
        {
            get { return bResponsibility; }
            set { bResponsibility = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public bool HasExclusiveEditRights
        {
            get { return bHasExclusiveEditRights; }
            set { bHasExclusiveEditRights = value; }
        }


        ////////////////////////////////////////////////////////////////////
        public SubworkflowSynchTypes SubworkflowSynchType
        {
            get { return subWFSync; }
            set { subWFSync = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public SubworkflowStopTypes SubworkflowStopType
        {
            get { return subWFStop; }
            set { subWFStop = value; }
        }


        ////////////////////////////////////////////////////////////////////
        public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public int ReminderStart
        {
            get { return reminderStart; }
            set { reminderStart = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public int ReminderFrequence
        {
            get { return reminderFreq; }
            set { reminderFreq = value; }
        }
        public WorkflowVisualizationInfo Visualization
        {
            get { return visualInfo; }
            set { visualInfo = value; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowCheckArray Checks
        {
            // Getter only. Pre and post checks are changed through this list or through
            // PreConditions and PostConditions.
            get { return checks; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowCheckArray PreConditions
        {
            // Getter returns the PRE checks found by FindByType. The setter removes every PRE
            // check, then appends the given items at the end of checks as they are, whatever their
            // own type.
            get { return checks.FindByType(AlfaWorkflowCheck.Types.PRE); }
            set
            {
                checks.RemoveByType(AlfaWorkflowCheck.Types.PRE);
                checks.AddRange(value);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowCheckArray PostConditions
        {
            // Same pattern as PreConditions, for POST checks.
            get { return checks.FindByType(AlfaWorkflowCheck.Types.POST); }
            set
            {
                checks.RemoveByType(AlfaWorkflowCheck.Types.POST);
                checks.AddRange(value);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepActionArray Actions
        {
            get { return actions; }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepActionArray ActionsOnEnter
        {
            // Same filter-and-replace pattern as PreConditions, keyed on the StepEntered event.
            // After a set, the new actions sit after all remaining actions of other events.
            get { return actions.FindByEvent(AlfaWorkflowEvent.Types.StepEntered); }
            set
            {
                actions.RemoveByEvent(AlfaWorkflowEvent.Types.StepEntered);
                actions.AddRange(value);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepActionArray ActionsOnExit
        {
            // Exit, refuse, expire and delegate actions repeat the pattern, each with its own
            // event.
            get { return actions.FindByEvent(AlfaWorkflowEvent.Types.StepExited); }
            set
            {
                actions.RemoveByEvent(AlfaWorkflowEvent.Types.StepExited);
                actions.AddRange(value);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepActionArray ActionsOnRefuse
        {
            get { return actions.FindByEvent(AlfaWorkflowEvent.Types.StepRefused); }
            set
            {
                actions.RemoveByEvent(AlfaWorkflowEvent.Types.StepRefused);
                actions.AddRange(value);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepActionArray ActionsOnExpire
        {
            get { return actions.FindByEvent(AlfaWorkflowEvent.Types.StepExpired); }
            set
            {
                actions.RemoveByEvent(AlfaWorkflowEvent.Types.StepExpired);
                actions.AddRange(value);
            }
        }
        ////////////////////////////////////////////////////////////////////
        public AlfaWorkflowStepActionArray ActionsOnDelegate
        {
            get { return actions.FindByEvent(AlfaWorkflowEvent.Types.StepDelegated); }
            set
            {
                actions.RemoveByEvent(AlfaWorkflowEvent.Types.StepDelegated);
                actions.AddRange(value);
            }
        }

        public string BaseObjectQuery
        {
            get { return baseObjectQuery; }
            set { baseObjectQuery = value; }
        }
        /// <summary>
        /// Three names over one field, so setting any of them changes all three.
        /// </summary>
        public string BaseObjectAlfaSql_Design
        {
            get { return baseObjectQuery; }
            set { baseObjectQuery = value; }
        }
        public string BaseObjectNativeSql_Design
        {
            get { return baseObjectQuery; }
            set { baseObjectQuery = value; }
        }
        public AlfaWorkflowTemplate WorkflowTemplate
        {
            get { return workflowTempl; }
        }
        public AlfaStrArray DesignErrors
        {
            get { return designErrors; }
        }
        public AlfaMethodArray Methods
        {
            get { return methods; }
            set { methods = value; }
        }

        public AlfaWorkflowNotification Notification
        {
            get { return notification; }
            set { notification = value; }
        }
        /// <summary>
        /// Each EMailTemplate property reads and writes the matching value on the current
        /// notification object.
        /// </summary>
        public string EMailTemplateByEnterStep
        {
            get { return notification.EMailTemplateByEnterStep; }
            set { notification.EMailTemplateByEnterStep = value; }
        }
        public string EMailTemplateByEnterStepFromRefuse
        {
            get { return notification.EMailTemplateByEnterStepFromRefuse; }
            set { notification.EMailTemplateByEnterStepFromRefuse = value; }
        }
        public string EMailTemplateByResume
        {
            get { return notification.EMailTemplateByResume; }
            set { notification.EMailTemplateByResume = value; }
        }
        public string EMailTemplateByPause
        {
            get { return notification.EMailTemplateByPause; }
            set { notification.EMailTemplateByPause = value; }
        }
        public string EMailTemplateByWithdraw
        {
            get { return notification.EMailTemplateByWithdraw; }
            set { notification.EMailTemplateByWithdraw = value; }
        }
        public string EMailTemplateByRefuse
        {
            get { return notification.EMailTemplateByRefuse; }
            set { notification.EMailTemplateByRefuse = value; }
        }
        public string EMailTemplateByDelegate
        {
            get { return notification.EMailTemplateByDelegate; }
            set { notification.EMailTemplateByDelegate = value; }
        }
        public string EMailTemplateByEscalate
        {
            get { return notification.EMailTemplateByEscalate; }
            set { notification.EMailTemplateByEscalate = value; }
        }
        public string EMailTemplateByFinish
        {
            get { return notification.EMailTemplateByFinish; }
            set { notification.EMailTemplateByFinish = value; }
        }
        public string EMailTemplateByChangeOwner
        {
            get { return notification.EMailTemplateByChangeOwner; }
            set { notification.EMailTemplateByChangeOwner = value; }
        }

        public string EMailTemplateByReminder
        {
            get { return notification.EMailTemplateByReminder; }
            set { notification.EMailTemplateByReminder = value; }
        }
        public string EMailTemplateByReminderAlert
        {
            get { return notification.EMailTemplateByReminderAlert; }
            set { notification.EMailTemplateByReminderAlert = value; }
        }

        #endregion


        #region Methods
        /// <summary>
        /// Prepares for ReadXml by resetting the base query, the subworkflow settings and the five
        /// collections. Name, caption, comments, flags, type, view, timings, targets, preview
        /// group, visualInfo, notification and designErrors keep their values.
        /// </summary>
        public void Clear()
        {
            baseObjectQuery = "";

            subWFSync = SubworkflowSynchTypes.NoWait;
            subWFStop = SubworkflowStopTypes.NoStop;

            roleTypes.Clear();
            userGroups.Clear();
            checks.Clear();
            actions.Clear();
            methods.Clear();
        }
        ////////////////////////////////////////////////////////////////////
        #region Load and Save
        ////////////////////////////////////////////////////////////////////
        public void ReadXml(XmlReader reader)
        {
            // Clearing first means child elements are not added to lists left over from an earlier
            // read. Fields that Clear skips keep their value when their attribute is absent.
            Clear();
            // Name is read first, so the design error message for an unknown Type below can
            // already include it.
            string sVal = reader.GetAttribute("Name");
            if (sVal != null)
                name = sVal;
            sVal = reader.GetAttribute("Caption");
            if (sVal != null)
                caption = sVal;
            sVal = reader.GetAttribute("Comment");
            if (sVal != null)
                comment = sVal;
            sVal = reader.GetAttribute("TechComment");
            if (sVal != null)
                techComment = sVal;
            // Builds a new list from the ',' separated text; WriteXml joins it back with
            // ToCommaString.
            sVal = reader.GetAttribute("NextSteps");
            if (sVal != null)
                nextStepNames = new AlfaStrArray(sVal, ',');
            sVal = reader.GetAttribute("RefuseStep");
            if (sVal != null)
                refuseStepName = sVal;
            sVal = reader.GetAttribute("ExpireStep");
            if (sVal != null)
                expireStepName = sVal;

            // These two go through Enum.Parse, which throws ArgumentException on an unknown name.
            // Type and the subworkflow values below use TryParse and fall back instead.
            sVal = reader.GetAttribute("ConfirmationType"); if (sVal != null) confirmType =(ConfirmTypes)(Enum.Parse(typeof(ConfirmTypes), sVal));
            sVal = reader.GetAttribute("CompletionType"); if (sVal != null) complType = (CompletionTypes)(Enum.Parse(typeof(CompletionTypes), sVal));
            // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0", and throws
            // FormatException on anything else; this applies to every boolean attribute here.
            sVal = reader.GetAttribute("CompletionCommentRequired"); if (sVal != null) bComplCommentRequired = XmlConvert.ToBoolean(sVal);

            sVal = reader.GetAttribute("PreviewPropertyGroup");
            if (sVal != null)
                this.PreviewPropertyGroup = new AlfaStrArray(sVal, ",");

            sVal = reader.GetAttribute("AllowAutomaticClosure"); if (sVal != null) bAllowAutoClosure = XmlConvert.ToBoolean(sVal);


            // IsReadOnly is read before Type, so the NavigateReadOnly case below can set the flag
            // afterwards and win over it.
            sVal = reader.GetAttribute("IsReadOnly"); if (sVal != null) bReadOnly = XmlConvert.ToBoolean(sVal);
            sVal = reader.GetAttribute("Type");
            if (sVal != null)
            {
                // When parsing fails, TryParse leaves type at its default, Unknown, so both
                // branches below must assign it.
                if (!Enum.TryParse<Types>(sVal, out type))
                {
                    if (sVal == "NavigateReadOnly")
                    {
                        type = Types.Navigate;
                        bReadOnly = true;
                    }
                    else
                    {
                        // The step stays loadable as a System step, and the message surfaces later
                        // through Validate.
                        designErrors.Add(string.Format("Deprecated Type '{0}' of Step '{1}'", sVal, this.name));
                        type = Types.System;
                    }
                }
            }
            sVal = reader.GetAttribute("TypeQuery"); if (sVal != null) typeQuery = sVal;
            sVal = reader.GetAttribute("View"); if (sVal != null) view = sVal;
            sVal = reader.GetAttribute("CustomEditor"); if (sVal != null) customEditor = sVal;
            // Role types and user groups are replaced with new lists, not merged into the ones
            // Clear emptied.
            sVal = reader.GetAttribute("RoleTypes"); if (sVal != null) roleTypes = new AlfaStrArray(sVal, ',');
            sVal = reader.GetAttribute("UserGroups"); if (sVal != null) userGroups = new AlfaStrArray(sVal, ',');

            sVal = reader.GetAttribute("PersonSql"); if (sVal != null) personSql = sVal;
            sVal = reader.GetAttribute("ResponsibleUser"); if (sVal != null) bResponsibility = XmlConvert.ToBoolean(sVal);
            sVal = reader.GetAttribute("HasExclusiveEditRights"); if (sVal != null) bHasExclusiveEditRights = XmlConvert.ToBoolean(sVal);

            sVal = reader.GetAttribute("Duration"); if (sVal != null) duration = XmlConvert.ToInt32(sVal);
            sVal = reader.GetAttribute("ReminderStart"); if (sVal != null) reminderStart = XmlConvert.ToInt32(sVal);
            sVal = reader.GetAttribute("ReminderFrequence"); if (sVal != null) reminderFreq = XmlConvert.ToInt32(sVal);

            // Each of these attributes sets its button to Visible or Hidden on visualInfo.
            // WriteXml never writes them, and a VisualizationInfo child element read later can
            // override them.
            sVal = reader.GetAttribute("HasPerformButton"); if (sVal != null) { bool b = XmlConvert.ToBoolean(sVal); visualInfo.PerformButton.Visibility = (b ? WorkflowButtonInfo.Visibilities.Visible : WorkflowButtonInfo.Visibilities.Hidden); }
            sVal = reader.GetAttribute("HasConfirmButton"); if (sVal != null) { bool b = XmlConvert.ToBoolean(sVal); visualInfo.ConfirmButton.Visibility = (b ? WorkflowButtonInfo.Visibilities.Visible : WorkflowButtonInfo.Visibilities.Hidden); }
            sVal = reader.GetAttribute("HasRefuseButton"); if (sVal != null) { bool b = XmlConvert.ToBoolean(sVal); visualInfo.RefuseButton.Visibility = (b ? WorkflowButtonInfo.Visibilities.Visible : WorkflowButtonInfo.Visibilities.Hidden); }
            sVal = reader.GetAttribute("HasDelegateButton"); if (sVal != null) { bool b = XmlConvert.ToBoolean(sVal); visualInfo.DelegateButton.Visibility = (b ? WorkflowButtonInfo.Visibilities.Visible : WorkflowButtonInfo.Visibilities.Hidden); }
            sVal = reader.GetAttribute("HasCompleteButton"); if (sVal != null) { bool b = XmlConvert.ToBoolean(sVal); visualInfo.CompleteButton.Visibility = (b ? WorkflowButtonInfo.Visibilities.Visible : WorkflowButtonInfo.Visibilities.Hidden); }

            sVal = reader.GetAttribute("BaseObjectQuery"); if (sVal != null) baseObjectQuery = sVal;

            // SingleSignConfirmation, AutoConfirm and ConfirmEditor are never written by WriteXml,
            // and they are read after ConfirmationType, CompletionType and
            // CompletionCommentRequired, so they win when both are present. Example:
            // ConfirmationType="AllUsers" with SingleSignConfirmation="true" ends as SingleUser.
            sVal = reader.GetAttribute("SingleSignConfirmation");
            if (sVal != null)
            {
                if (XmlConvert.ToBoolean(sVal))
                {
                    confirmType = ConfirmTypes.SingleUser;
                }
                else
                {
                    confirmType = ConfirmTypes.AllUsers;
                }
            }
            // "false" maps to NotSpecified, not ConfirmPrompt.
            sVal = reader.GetAttribute("AutoConfirm");
            if (sVal != null)
            {
                if (XmlConvert.ToBoolean(sVal))
                {
                    complType = CompletionTypes.AutoConfirm;
                }
                else
                {
                    complType = CompletionTypes.NotSpecified;
                }
            }
            // Any non-empty value only switches the completion comment on. An empty or absent
            // value leaves the flag as read above.
            sVal = reader.GetAttribute("ConfirmEditor");
            if (sVal != null)
            {
                if (sVal != "")
                {
                    bComplCommentRequired = true;
                }
            }
            sVal = reader.GetAttribute("SubworkflowSynchType");

            // Reset before parsing, so an absent attribute gives NoWait. A failed TryParse leaves
            // the default value 0, NoWait, which the extra assignment restates.
            subWFSync = SubworkflowSynchTypes.NoWait;

            if (sVal != null)
            {
                if (Enum.TryParse<SubworkflowSynchTypes>(sVal, out subWFSync) == false)
                {
                    subWFSync = SubworkflowSynchTypes.NoWait;
                }
            }

            // Same pattern for the stop type, defaulting to NoStop.
            sVal = reader.GetAttribute("SubworkflowStopType");

            subWFStop = SubworkflowStopTypes.NoStop;

            if (sVal != null)
            {
                if (Enum.TryParse<SubworkflowStopTypes>(sVal, out subWFStop) == false)
                {
                    subWFStop = SubworkflowStopTypes.NoStop;
                }
            }

            sVal = reader.GetAttribute("TargetContentArea");
            if (sVal != null)
                TargetContentArea = sVal;

            sVal = reader.GetAttribute("TargetGDV");
            if (sVal != null)
                TargetGDV = sVal;

            // An empty element has no children and no end tag node, so reading stops after the
            // attributes. Otherwise the loop runs until this step's end tag.
            if (reader.IsEmptyElement == false)
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Checks, action, scheme, notification and method elements are matched
                            // case-insensitively, while AlfaWorkflowStepAction and
                            // VisualizationInfo must match exactly. Other elements are passed
                            // over.
                            if (reader.Name.Equals("AlfaWorkflowCheck", StringComparison.OrdinalIgnoreCase))
                            {
                                AlfaWorkflowCheck c = new AlfaWorkflowCheck();
                                c.ReadXml(reader);
                                checks.Add(c);
                            }
                            else if (reader.Name == "AlfaWorkflowStepAction" || reader.Name.Equals("AlfaWorkflowPropUpdate", StringComparison.OrdinalIgnoreCase))
                            {
                                AlfaWorkflowStepAction a = new AlfaWorkflowStepAction();

                                // Fetched while the reader still sits on the action element,
                                // before the reader is handed to a.ReadXml.
                                sVal = reader.GetAttribute("WaitForTrigerredWorkflows");

                                a.ReadXml(reader);

                                actions.Add(a);

                                // "true" makes the step wait for all triggered subworkflows.
                                // Children are read after the attributes, so this overrides a
                                // SubworkflowSynchType attribute. "false" changes nothing.
                                if (sVal != null)
                                {
                                    if (XmlConvert.ToBoolean(sVal))
                                    {
                                        subWFSync = SubworkflowSynchTypes.WaitForAllCompleted;
                                        subWFStop = SubworkflowStopTypes.NoStop;
                                    }
                                }
                            }
                            else if (reader.Name.Equals("AlfaViewScheme", StringComparison.OrdinalIgnoreCase))
                            {
                                // A new scheme replaces the current one. It is set to
                                // BackwardCompatibiltyMode and given this step as OwnerTag before
                                // it reads itself.
                                viewScheme = new AlfaViewScheme();
                                viewScheme.BackwardCompatibiltyMode = true;
                                viewScheme.OwnerTag = this;
                                viewScheme.ReadXml(reader);
                            }
                            else if (reader.Name.Equals("AlfaWorkflowNotification", StringComparison.OrdinalIgnoreCase))
                            {
                                // New object, so the EMailTemplate properties now read from what
                                // this element holds.
                                notification = new AlfaWorkflowNotification();
                                notification.ReadXml(reader);
                            }
                            else if (reader.Name.Equals("AlfaMethod", StringComparison.OrdinalIgnoreCase))
                            {
                                AlfaMethod m = new AlfaMethod();
                                m.ReadXml(reader);
                                this.methods.Add(m);
                            }
                            else if (reader.Name.Equals("VisualizationInfo"))
                            {
                                // The existing object reads the element rather than a new one, so
                                // it starts from any button visibility set by the attributes
                                // above.
                                this.visualInfo.ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // This step's closing tag ends the method here. The name copy below is
                            // skipped, so it runs only for an empty element or when the reader
                            // runs out.
                            if (reader.Name == XMLTAG)
                            {
                                return;
                            }
                            break;
                    }
                }

            }

            // Gives the view scheme the step's name. WriteXml does the same when the scheme's name
            // is empty.
            if (viewScheme != null)
                viewScheme.Name = this.name;
        }
        ////////////////////////////////////////////////////////////////////
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Writes only the current attributes. A step read with SingleSignConfirmation,
            // AutoConfirm or the HasXxxButton flags is saved without them and reads back through
            // ConfirmationType, CompletionType and VisualizationInfo.
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Caption", caption);
            writer.WriteAttributeString("Comment", comment);
            writer.WriteAttributeString("TechComment", techComment);
            // Lists are joined with commas, matching the ',' used when ReadXml builds them.
            writer.WriteAttributeString("NextSteps", nextStepNames.ToCommaString());
            writer.WriteAttributeString("RefuseStep", this.refuseStepName);
            writer.WriteAttributeString("ExpireStep", this.expireStepName);

            writer.WriteAttributeString("ConfirmationType", confirmType.ToString());
            writer.WriteAttributeString("CompletionType", complType.ToString());
            writer.WriteAttributeString("CompletionCommentRequired", XmlConvert.ToString(bComplCommentRequired));

            writer.WriteAttributeString("AllowAutomaticClosure", XmlConvert.ToString(bAllowAutoClosure));


            writer.WriteAttributeString("Type", type.ToString());
            writer.WriteAttributeString("TypeQuery", typeQuery);
            writer.WriteAttributeString("IsReadOnly", XmlConvert.ToString(bReadOnly));
            writer.WriteAttributeString("View", view);
            writer.WriteAttributeString("CustomEditor", customEditor);
            writer.WriteAttributeString("RoleTypes", roleTypes.ToCommaString());
            writer.WriteAttributeString("UserGroups", userGroups.ToCommaString());
            writer.WriteAttributeString("PersonSql", personSql);
            writer.WriteAttributeString("ResponsibleUser", XmlConvert.ToString(bResponsibility));
            writer.WriteAttributeString("HasExclusiveEditRights", XmlConvert.ToString(bHasExclusiveEditRights));

            writer.WriteAttributeString("Duration", XmlConvert.ToString(duration));
            writer.WriteAttributeString("ReminderStart", XmlConvert.ToString(reminderStart));
            writer.WriteAttributeString("ReminderFrequence", XmlConvert.ToString(reminderFreq));
            writer.WriteAttributeString("SubworkflowSynchType", subWFSync.ToString());
            writer.WriteAttributeString("SubworkflowStopType", subWFStop.ToString());

            writer.WriteAttributeString("PreviewPropertyGroup", this.PreviewPropertyGroup.ToString(","));

            // Written only when set. On reading, an absent attribute leaves the current value in
            // place.
            if (TargetContentArea != "")
                writer.WriteAttributeString("TargetContentArea", this.TargetContentArea);
            if (TargetGDV != "")
                writer.WriteAttributeString("TargetGDV", this.TargetGDV);

            if (baseObjectQuery != "") writer.WriteAttributeString("BaseObjectQuery", baseObjectQuery);

            // Changes the scheme object itself, not only the output, by giving a nameless scheme
            // the step's name.
            if (viewScheme.Name == "")
            {
                viewScheme.Name = this.name;
            }
            viewScheme.WriteXml(writer);
            // visualInfo can be replaced through the Visualization setter, hence the null check.
            // An empty one is left out of the XML.
            if (Object.ReferenceEquals(this.visualInfo, null) == false)
            {
                if (this.visualInfo.IsEmpty == false)
                {
                    visualInfo.WriteXml(writer);
                }
            }

            // Child order is view scheme, visualization, checks, actions, methods, notification.
            // ReadXml matches children by name, so it accepts them in any order.
            for (int n = 0; n < checks.Count; n++)
            {
                checks[n].WriteXml(writer);
            }
            for (int n = 0; n < actions.Count; n++)
            {
                actions[n].WriteXml(writer);
            }
            for (int n = 0; n < this.methods.Count; n++)
            {
                this.methods[n].WriteXml(writer);
            }

            this.notification.WriteXml(writer);

            writer.WriteEndElement(); //XMLTAG
        }
        ////////////////////////////////////////////////////////////////////
        public void Validate(AlfaModelSource ms, AlfaStrArray errors)
        {
            try
            {
                // CheckName reports a bad name by throwing. The message becomes one error line,
                // and validation goes on.
                MMDesignUtils.CheckName(this.name, false, 128);
            }
            catch (Exception e)
            {
                errors.Add("Step '" + this.name + "': " + e.Message);
            }
            // Problems noted while reading, such as an unknown Type, are added as they stand.
            if (designErrors.Count > 0)
                errors.Add(designErrors);

            // Editor, GraphicView, Navigate and Wizard steps must name an existing definition of
            // their own kind in View, and Report steps an existing report. Other types are not
            // looked up here.
            if (type == Types.Editor)
            {
                AlfaViewDef viewdef = ms.ViewManager.GetEditViewDef(this.view);
                if (viewdef == null)
                {
                    errors.Add(String.Format(Tr.Translate("The editor referenced by the workflow step '{0}' has not been found."), this.name));
                }
            }
            if (type == Types.GraphicView)
            {
                AlfaViewDef viewdef = ms.ViewManager.GetGraphicViewDef(this.view);
                if (viewdef == null)
                    errors.Add(String.Format(Tr.Translate("The graphic view referenced by the workflow step '{0}' has not been found."), this.name));
            }
            if (type == Types.Navigate)
            {
                AlfaObjectViewDef viewdef = ms.ViewManager.GetObjectViewDef(this.view);
                if (viewdef == null)
                    errors.Add(String.Format(Tr.Translate("The object view referenced by the workflow step '{0}' has not been found."), this.name));
            }
            if (type == Types.Wizard)
            {
                AlfaWizardDef viewdef = ms.ViewManager.GetWizardDef(this.view);
                if (viewdef == null)
                    errors.Add(String.Format(Tr.Translate("The wizard referenced by the workflow step '{0}' has not been found."), this.name));
            }
            if (type == Types.Report)
            {
                AlfaReport ardf = ms.ReportManager.GetReport(this.view);
                if (ardf == null)
                    errors.Add(String.Format(Tr.Translate("The configured report referenced by the workflow step '{0}' has not been found."), this.name));
            }
            string sPrefix = String.Format(Tr.Translate("Workflow Step '{0}'"), this.name);

            // Any type other than System needs a responsible party unless ResponsibleUser is true:
            // a person query, user groups or role types. Example: an Editor step with
            // ResponsibleUser false, empty PersonSql and no groups or roles adds one error.
            if (type != Types.System)
            {
                if (ResponsibleUser == false)
                    if (personSql == "" && userGroups.Count == 0 && roleTypes.Count == 0)
                        errors.Add(sPrefix + ": " + String.Format(Tr.Translate("A responsible party has to be defined."), this.name));
            }
            // A Dynamic step may not be the start step for either new or existing objects.
            if (this.type == Types.Dynamic)
            {
                if (this.workflowTempl.StartStepForNewObject.Equals(this.name) || this.workflowTempl.StartStepForExistingObject.Equals(this.name))
                {
                    errors.Add(sPrefix + " " + String.Format(Tr.Translate("Workflow Step Type 'Dynamic': {0}"), AlfaException.GetMessage(AlfaError.WF_INVALID_START_STEP_TYPE)));
                }
            }
            // Each name in NextSteps must be found among the owning template's step templates.
            for (int i = 0; i < nextStepNames.Count; i++)
            {
                if (workflowTempl.StepTemplates.Contains(nextStepNames[i]) == false)
                    errors.Add(sPrefix + ": " + String.Format(Tr.Translate("The next workflow step '{0}' has not been found."), nextStepNames[i]));
            }

            // Checks and actions validate themselves under the same prefix. Actions also get the
            // model source and this step.
            for (int i = 0; i < checks.Count; i++)
            {
                checks[i].Validate(sPrefix, errors);
            }
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].Validate(ms, sPrefix, errors, this);
            }

            // Without a UserGroups list, SingleUserOfEachUserGroup is still accepted if the person
            // query selects user groups. Line breaks become spaces, one Replace pass halves runs
            // of spaces, and the text is upper-cased. So "from\r\nUserGroup x" becomes "FROM
            // USERGROUP X" and matches.
            if (confirmType == ConfirmTypes.SingleUserOfEachUserGroup && userGroups.Count == 0)
            {
                string SQL = this.personSql.Replace("\r\n", " ");
                SQL = SQL.Replace("  ", " ").ToUpperInvariant();

                if (!SQL.Contains("FIND USERGROUP") && !SQL.Contains("FROM USERGROUP"))
                    errors.Add(sPrefix + ": " + Tr.Translate("The Responsible User Groups attribute must be defined if the Confirmation Type attribute is set to SingleUserOfEachUserGroup."));
            }
        }
        ////////////////////////////////////////////////////////////////////
        #endregion
        ////////////////////////////////////////////////////////////////////
        #region Design
        ////////////////////////////////////////////////////////////////////
        public QueryInfoObject ScanForQueries()
        {
            // Builds one node named after and owned by the step. It gets a child for the person
            // query, one per check with a query, and three per action with a query.
            QueryInfoObject qio = new QueryInfoObject();
            qio.Name = this.name;
            qio.Owner = this;
            if (this.personSql != "")
            {
                QueryInfo sq = new QueryInfo();
                sq.Caption = "Responsibles by Query";
                sq.Query = this.personSql;
                sq.ErrCode = QueryInfo.ErrorCodes.OneForm;
                sq.OwnerType = QueryInfo.OwnerTypes.Unknown;
                // The path starts with the step name, which identifies where the query belongs.
                sq.Path.Add(this.name);
                qio.AddChildInfo(sq);
            }

            for (int i = 0; i < this.checks.Count; i++)
            {
                AlfaWorkflowCheck check = checks[i];
                if (check.Sql != "")
                {
                    QueryInfoObject sq = new QueryInfoObject();
                    sq.Owner = check;
                    sq.Name = check.ToString();
                    sq.Query = check.Sql;
                    sq.ErrCode = QueryInfo.ErrorCodes.OneForm;
                    sq.Path.Add(this.name);
                    // Check entries add the check type after the step name.
                    sq.Path.Add(check.Type.ToString());
                    qio.AddChildInfo(sq);
                }
            }
            for (int i = 0; i < this.actions.Count; i++)
            {
                AlfaWorkflowStepAction act = actions[i];
                // CC and BCC entries are added whenever the action's main query is non-empty, even
                // if CcSql or BccSql is empty. An action without a main query adds none of the
                // three.
                if (act.Sql != "")
                {
                    QueryInfoObject sq = new QueryInfoObject();
                    sq.Owner = act;
                    sq.Name = act.ToString();
                    sq.Query = act.Sql;
                    sq.ErrCode = QueryInfo.ErrorCodes.OneForm;
                    sq.Path.Add(this.name);
                    sq.Path.Add(act.Type.ToString());
                    qio.AddChildInfo(sq);

                    sq = new QueryInfoObject();
                    sq.Owner = act;
                    sq.Name = act.ToString();
                    sq.Query = act.CcSql;
                    sq.ErrCode = QueryInfo.ErrorCodes.OneForm;
                    // The first path element carries a suffix to tell the entries apart: step
                    // "Approve" gives "Approve-CC" here and "Approve-BCC" below.
                    sq.Path.Add(this.name + "-CC");
                    sq.Path.Add(act.Type.ToString());
                    qio.AddChildInfo(sq);


                    sq = new QueryInfoObject();
                    sq.Owner = act;
                    sq.Name = act.ToString();
                    sq.Query = act.BccSql;
                    sq.ErrCode = QueryInfo.ErrorCodes.OneForm;
                    sq.Path.Add(this.name + "-BCC");
                    sq.Path.Add(act.Type.ToString());
                    qio.AddChildInfo(sq);
                }
            }
            // The node is returned even when the step has no queries, and then holds no children.
            return qio;
        }
        #endregion Design
        #endregion
    }
}
