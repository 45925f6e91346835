/*
 * Holds a workflow template's design-time definition and the operations the designer runs on it.
 * Plain fields hold the settings, step templates and child definitions; the accessors map null to
 * "" or to empty objects, and the design operations set bChanged when they alter something.
 * ReadXml and WriteXml move the whole definition to and from one XML element: simple settings as
 * attributes, and steps, checks, methods, notification, visualization, tech info and dynamic code
 * as child elements. PutIntoInstance stores that XML with the name and state into an instance.
 * Identity is the name alone, through Equals and GetHashCode.
 */
using System;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Definition of a workflow: its steps, how and for which objects it may be started, who may
    /// start it and how its participants are notified. Stored as XML in the workflow template
    /// instance (design time) and copied into runtime templates when activated.
    /// </summary>
    [Serializable]
    public partial class AlfaWorkflowTemplate : IDefAttributes, IIxviDexInfo, IAlfaDynamicCodeOwner, IAlfaDesignLightInfo
    {
        /// <summary>
        /// Name of the element that WriteXml opens and XmlElementTag returns.
        /// </summary>
        public const string XMLTAG = "AlfaWorkflowTemplate";
        /// <summary>Element under which a template is stored in the XMLDEF of its instance.</summary>
        public const string XMLTAG_TEMPLATE_INSTANCE = XMLTAG;

        /// <summary>
        /// The explicit numbers let ParseEnum read a numeric State attribute as well as the name,
        /// for example "1" as Active. IsActive, IsRetired and IsPlan each test for a single value.
        /// </summary>
        public enum States { Plan = 0, Active = 1, Retired = 2, Inactive = 3, DesignTime = 4 };
        /// <summary>Who may start the workflow, based on the rights on the target object.</summary>
        public enum Permissions { UseGeneralPermissions = 0, Allowed = 1, View = 2, WriteAccess = 3, AuthorizedUsersOnly = 4, Anonymous = 5 };
        /// <summary>How the e-mail notifications of the workflow are consolidated.</summary>
        public enum NotificationTypes { NoConsolidation = 0, ConsolidateAllMessages = 1, ConsolidateMessagesByStep = 2, ConsolidateMessagesByTextTemplate = 3 };

        #region properties

        /// <summary>
        /// The template's identity: ToString, Equals and GetHashCode all use it, so renaming a
        /// template that sits in a hashed collection makes it unreachable there under its old hash.
        /// </summary>
        protected string name = "";
        protected string caption = "";
        protected string comment = "";
        protected string techComment = "";
        protected string category = "";
        protected string group = "";
        /// <summary>
        /// A new template starts in Plan. ReadXml keeps the current value when the State attribute
        /// is missing or cannot be parsed.
        /// </summary>
        protected States state = States.Plan;
        /// <summary>
        /// Empty until PutIntoInstance adopts the reference of the instance it writes into.
        /// WriteXml does not write it.
        /// </summary>
        protected AlfaReference reference = AlfaReference.Empty;
        protected AlfaReference owner = AlfaReference.Empty;
        protected AlfaAccessibility accessibility = AlfaAccessibility.Public;
        protected Visibility visibility = Visibility.Visible;
        /// <summary>
        /// Set by CreateNewStep, DeleteStepTemplate, RescanStepName, RenameObject and RenameClass
        /// when they alter the definition. Only the Changed setter clears it.
        /// </summary>
        protected bool bChanged = false;
        protected bool bCachedDef = true;
        /// <summary>
        /// Stays null until ReadXml finds a dynamic code element or a caller assigns one. WriteXml
        /// writes the element only when it is not null.
        /// </summary>
        protected AlfaDynamicCodeInfo dynamicCode;

        protected string startBaseClass = "";
        protected string sourceBaseClass = "";
        protected string selector = "";
        protected bool bAllowMultipleInstances = false;
        protected bool bAutoDelete = false;
        protected bool bAutoStart = false;
        /// <summary>
        /// Manual start is the only start mode on by default. The other flags start false.
        /// </summary>
        protected bool bManualStart = true;
        protected bool bApplicableForApi;
        protected bool bAllowAlfaBotForNew;
        protected bool bAllowAlfaBotForExisting;
        protected string baseObjectsSql = "";
        protected string sourceObjectsSql = "";
        protected string captionForNew = "";
        protected string captionForExisting = "";
        /// <summary>
        /// Names of step templates, not the objects themselves. "" means the workflow cannot start
        /// that way. ReplaceStepName keeps them in step with renames and deletions.
        /// </summary>
        protected string startStepForNew = "";
        protected string startStepForExisting = "";
        protected string messageForStarted = "";
        protected string executingProfile = "";
        /// <summary>
        /// Written to the XML as a single comma-separated attribute and split on ',' when read
        /// back.
        /// </summary>
        protected AlfaStrArray profiles = new AlfaStrArray();
        protected AlfaStrArray userGroups = new AlfaStrArray();
        protected Permissions objectPermission = Permissions.UseGeneralPermissions;
        protected string assemblyName = "";
        protected string assemblyClass = "";

        protected bool bUseEMailNotification = false;
        protected string notificationSubject = "";
        protected string notificationEMail = "";
        protected NotificationTypes notificationType = NotificationTypes.NoConsolidation;

        /// <summary>
        /// The order here is the order WriteXml writes the steps and ReadXml rebuilds them.
        /// </summary>
        protected AlfaWorkflowStepTemplateArray stepTemplates = new AlfaWorkflowStepTemplateArray();
        protected AlfaMethodArray methods = new AlfaMethodArray();
        /// <summary>
        /// ReadXml reads into these three existing objects instead of replacing them, so references
        /// held elsewhere still point to the live objects after a reload.
        /// </summary>
        protected AlfaWorkflowNotification notification = new AlfaWorkflowNotification();
        protected WorkflowVisualizationInfo visualization = new WorkflowVisualizationInfo();
        protected IxviDexInfo techInfo = new IxviDexInfo();

        /// <summary>
        /// ReadXml resets it to an empty array. WriteXml writes it only when it has entries.
        /// </summary>
        public AlfaStrArray PreviewPropertyGroup { get; set; } = new AlfaStrArray();

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        #endregion

        #region construction
        /// <summary>
        /// All defaults come from the field initializers. Steps and the other children are added
        /// later through ReadXml or the design operations.
        /// </summary>
        public AlfaWorkflowTemplate()
        {
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Templates are compared by name only, and a plain string may stand in for a template, so
        /// lookups such as DesignTimeTemplates.Contains can take a template name directly.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The string comparison is ordinal and case-sensitive, so a template named "Order"
            // does not equal "order".
            if (obj is string)
                return name.Equals((string)obj);
            AlfaWorkflowTemplate other = obj as AlfaWorkflowTemplate;
            return other != null && other.name.Equals(name);
        }

        /// <summary>
        /// Hashing the name agrees with both branches of Equals, because a template and its name
        /// string hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }
        #endregion

        #region accessors
        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>An empty caption falls back to the name; CaptionRealValue gives the stored value.</summary>
        public string Caption
        {
            // Reading Caption on a template with no stored caption returns its name.
            // CaptionRealValue shows whether a caption was actually set.
            get { return caption != "" ? caption : name; }
            set { caption = value ?? ""; }
        }

        public string CaptionRealValue
        {
            get { return caption; }
            set { caption = value ?? ""; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value ?? ""; }
        }

        public string TechComment
        {
            get { return techComment; }
            set { techComment = value ?? ""; }
        }

        public string Category
        {
            get { return category; }
            set { category = value ?? ""; }
        }

        /// <summary>The group the workflow designer lists the template under ("" for none).</summary>
        public string Group
        {
            get { return group; }
            set { group = value ?? ""; }
        }

        /// <summary>True when the template is retired (State Retired).</summary>
        public bool IsRetired
        {
            get { return state == States.Retired; }
        }

        public States State
        {
            get { return state; }
            set { state = value; }
        }

        public bool IsActive
        {
            get { return state == States.Active; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            // A null reference becomes AlfaReference.Empty, so callers can test IsEmpty without a
            // null check.
            set { reference = value ?? AlfaReference.Empty; }
        }

        /// <summary>The user owning (responsible for) the template.</summary>
        public AlfaReference Owner
        {
            get { return owner; }
            set { owner = value ?? AlfaReference.Empty; }
        }

        public AlfaAccessibility Accessibility
        {
            get { return accessibility; }
            set { accessibility = value; }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public bool IsPublic
        {
            get { return accessibility == AlfaAccessibility.Public; }
        }

        /// <summary>
        /// Callers read this flag to decide whether the definition needs saving, and reset it
        /// through this setter.
        /// </summary>
        public bool Changed
        {
            get { return bChanged; }
            set { bChanged = value; }
        }

        public bool CachedDef
        {
            get { return bCachedDef; }
            set { bCachedDef = value; }
        }

        public AlfaDynamicCodeInfo DynamicCode
        {
            get { return dynamicCode; }
            set { dynamicCode = value; }
        }

        public string StartBaseClass
        {
            get { return startBaseClass; }
            set { startBaseClass = value ?? ""; }
        }

        public string SourceBaseClass
        {
            get { return sourceBaseClass; }
            set { sourceBaseClass = value ?? ""; }
        }

        public string Selector
        {
            get { return selector; }
            set { selector = value ?? ""; }
        }

        public bool AllowMultipleInstances
        {
            get { return bAllowMultipleInstances; }
            set { bAllowMultipleInstances = value; }
        }

        public bool AutoDelete
        {
            get { return bAutoDelete; }
            set { bAutoDelete = value; }
        }

        public bool AutomaticalStart
        {
            get { return bAutoStart; }
            set { bAutoStart = value; }
        }

        public bool ManualStart
        {
            get { return bManualStart; }
            set { bManualStart = value; }
        }

        /// <summary>
        /// The workflow may be started through the REST API (the designer's "Applicable for REST API").
        /// </summary>
        public bool ApplicableForApi
        {
            get { return bApplicableForApi; }
            set { bApplicableForApi = value; }
        }

        /// <summary>
        /// The chat bot may start the workflow for a new object (the designer's "Allow AlfaBot to
        /// Create New Workflows for New Objects").
        /// </summary>
        public bool AllowAlfaBotForNew
        {
            get { return bAllowAlfaBotForNew; }
            set { bAllowAlfaBotForNew = value; }
        }

        /// <summary>
        /// The chat bot may start the workflow for an existing object (the designer's "Allow
        /// AlfaBot to Create New Workflows for Existing Objects").
        /// </summary>
        public bool AllowAlfaBotForExisting
        {
            get { return bAllowAlfaBotForExisting; }
            set { bAllowAlfaBotForExisting = value; }
        }

        public string BaseObjectsSql
        {
            get { return baseObjectsSql; }
            set { baseObjectsSql = value ?? ""; }
        }

        public string SourceObjectsSql
        {
            get { return sourceObjectsSql; }
            set { sourceObjectsSql = value ?? ""; }
        }

        public string CaptionForNewObject
        {
            // The fallback runs through Caption, so the chain is captionForNew, then caption, then
            // name. For example, with captionForNew "" and caption "", a template named "Invoice"
            // shows "Invoice".
            get { return captionForNew != "" ? captionForNew : Caption; }
            set { captionForNew = value ?? ""; }
        }

        public string CaptionForNewObjectRealValue
        {
            get { return captionForNew; }
            set { captionForNew = value ?? ""; }
        }

        public string CaptionForExistingObject
        {
            get { return captionForExisting != "" ? captionForExisting : Caption; }
            set { captionForExisting = value ?? ""; }
        }

        public string CaptionForExistingObjectRealValue
        {
            get { return captionForExisting; }
            set { captionForExisting = value ?? ""; }
        }

        public string StartStepForNewObject
        {
            get { return startStepForNew; }
            set { startStepForNew = value ?? ""; }
        }

        public string StartStepForExistingObject
        {
            get { return startStepForExisting; }
            set { startStepForExisting = value ?? ""; }
        }

        /// <summary>A workflow can start with a new object when it has a start step for it.</summary>
        public bool CanStartForNewObject
        {
            // Only tests that a name is set. Whether a step of that name exists is checked by
            // Validate.
            get { return startStepForNew != ""; }
        }

        /// <summary>A workflow can start for an existing object when it has a start step for it.</summary>
        public bool CanStartForExistingObject
        {
            get { return startStepForExisting != ""; }
        }

        public string MessageForStartedWorkflow
        {
            get { return messageForStarted; }
            set { messageForStarted = value ?? ""; }
        }

        public string ExecutingProfile
        {
            get { return executingProfile; }
            set { executingProfile = value ?? ""; }
        }

        public AlfaStrArray Profiles
        {
            get { return profiles; }
            set { profiles = value ?? new AlfaStrArray(); }
        }

        public AlfaStrArray UserGroups
        {
            get { return userGroups; }
            set { userGroups = value ?? new AlfaStrArray(); }
        }

        public Permissions ObjectPermission
        {
            get { return objectPermission; }
            set { objectPermission = value; }
        }

        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value ?? ""; }
        }

        public string AssemblyClass
        {
            get { return assemblyClass; }
            set { assemblyClass = value ?? ""; }
        }

        public bool UseEMailNotification
        {
            get { return bUseEMailNotification; }
            set { bUseEMailNotification = value; }
        }

        public string NotificationSubject
        {
            get { return notificationSubject; }
            set { notificationSubject = value ?? ""; }
        }

        /// <summary>Sender address of the notifications; empty uses the default sender.</summary>
        public string NotificationEMail
        {
            get { return notificationEMail; }
            set { notificationEMail = value ?? ""; }
        }

        public NotificationTypes NotificationType
        {
            get { return notificationType; }
            set { notificationType = value; }
        }

        public AlfaWorkflowStepTemplateArray StepTemplates
        {
            // Returns the live collection. Adding or removing through it bypasses bChanged and the
            // name upkeep of CreateNewStep and DeleteStepTemplate.
            get { return stepTemplates; }
        }

        public AlfaMethodArray Methods
        {
            get { return methods; }
        }

        public AlfaWorkflowNotification Notification
        {
            get { return notification; }
        }

        public WorkflowVisualizationInfo Visualization
        {
            get { return visualization; }
        }

        public IxviDexInfo TechInfo
        {
            get { return techInfo; }
        }

        public void ChangeTechInfo()
        {
            // Passes straight to the tech info object that WriteXml writes as a child element.
            techInfo.ChangeTechInfo();
        }
        #endregion

        #region design operations
        /// <summary>
        /// Source of the handler class skeleton with the workflow events that
        /// AlfaWorkflowCodeHandler raises (each takes an AlfaWorkflowEventArg and returns an
        /// ErrorState).
        /// </summary>
        public string GetDynamicCodeTemplate()
        {
            // One handler method is generated for each of these seven event names, in this order.
            string[] events = new string[] { "OnStartWorkflow", "OnFinishWorkflow", "OnError", "OnGetStepObject", "OnGetStepType", "OnCheckStep", "OnExecuteAction" };
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("using System;");
            sb.AppendLine("using QuanoLix;");
            sb.AppendLine("using AlfaCore;");
            sb.AppendLine("");
            // The generated class and each of its methods carry attributes that name
            // "WorkflowHandler", followed by the event name for the methods.
            sb.AppendLine("[AlfaClassAttribute(\"WorkflowHandler\")]");
            sb.AppendLine("public class WorkflowHandler : AlfaExecutable");
            sb.AppendLine("{");
            foreach (string ev in events)
            {
                sb.AppendLine("");
                sb.AppendLine("\t[AlfaMethodAttribute(\"WorkflowHandler\", \"" + ev + "\")]");
                sb.AppendLine("\tpublic ErrorState " + ev + "(AlfaWorkflowEventArg arg)");
                sb.AppendLine("\t{");
                sb.AppendLine("\t\tErrorState err = new ErrorState();");
                // Each generated body is an empty try block whose catch turns any exception into
                // an error state, so the handler returns an ErrorState instead of throwing.
                sb.AppendLine("\t\ttry {");
                sb.AppendLine("\t\t}");
                sb.AppendLine("\t\tcatch ( Exception ex ) {");
                sb.AppendLine("\t\t\terr.Set(ex, AppError.Error);");
                sb.AppendLine("\t\t}");
                sb.AppendLine("\t\treturn err;");
                sb.AppendLine("\t}");
            }
            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// Checks the definition and adds a message for every problem found to errors.
        /// </summary>
        public void Validate(AlfaModelSource ms, AlfaStrArray errors)
        {
            // Trim makes a name of only spaces count as missing.
            if (name.Trim() == "")
                errors.Add(Tr.Translate("The workflow template has no name."));
            // Every check runs even after an earlier one fails, so one call can report several
            // problems. Messages are appended to errors, which is not cleared first.
            if (stepTemplates.Count == 0)
                errors.Add(String.Format(Tr.Translate("The workflow template '{0}' has no steps."), name));
            // At least one of the two start steps must be set.
            if (startStepForNew == "" && startStepForExisting == "")
                errors.Add(String.Format(Tr.Translate("The workflow template '{0}' has no start step."), name));
            // A start step that is set must also name an existing step template.
            if (startStepForNew != "" && stepTemplates.FindByName(startStepForNew) == null)
                errors.Add(String.Format(Tr.Translate("The start step '{0}' for new objects does not exist."), startStepForNew));
            if (startStepForExisting != "" && stepTemplates.FindByName(startStepForExisting) == null)
                errors.Add(String.Format(Tr.Translate("The start step '{0}' for existing objects does not exist."), startStepForExisting));
            // A base class counts as invalid only when it is set and the model source cannot find
            // it.
            if (startBaseClass != "" && ms.FindClassByName(startBaseClass) == null)
                errors.Add(String.Format(Tr.Translate("The start base class '{0}' does not exist."), startBaseClass));
            if (sourceBaseClass != "" && ms.FindClassByName(sourceBaseClass) == null)
                errors.Add(String.Format(Tr.Translate("The source base class '{0}' does not exist."), sourceBaseClass));
            for (int i = 0; i < stepTemplates.Count; i++)
            {
                // Each step adds its own messages to the same list.
                stepTemplates[i].Validate(ms, errors);
            }
        }

        /// <summary>
        /// Adds to usedTemplates the names of the workflow templates that the steps of this
        /// template trigger (each name once).
        /// </summary>
        public void GetAllUsedTemplates(AlfaStrArray usedTemplates)
        {
            for (int i = 0; i < stepTemplates.Count; i++)
            {
                foreach (AlfaWorkflowStepAction action in stepTemplates[i].Actions)
                {
                    // Only TriggerWorkflow actions with a template name count. The Contains test
                    // keeps names already in usedTemplates, so one list can gather names across
                    // several templates without repeats.
                    if (action.Type == AlfaWorkflowStepAction.Types.TriggerWorkflow
                        && !string.IsNullOrEmpty(action.WorkflowTemplate)
                        && !usedTemplates.Contains(action.WorkflowTemplate))
                    {
                        usedTemplates.Add(action.WorkflowTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the renaming of a definition this template refers to by name (user profiles,
        /// selectors, triggered workflow templates).
        /// </summary>
        public void RenameObject(IDefAttributes aDef, string aContName, string anOldName, string aNewName)
        {
            // aContName selects which kind of definition was renamed. A profile name is updated
            // both as the executing profile and inside the profiles list.
            if (aContName == "UserProfiles")
            {
                if (executingProfile == anOldName)
                {
                    executingProfile = aNewName;
                    bChanged = true;
                }
                // IndexOf locates the first profiles entry equal to the old name.
                int idx = profiles.IndexOf(anOldName);
                if (idx >= 0)
                {
                    profiles[idx] = aNewName;
                    bChanged = true;
                }
            }
            else if (aContName == "Selectors" && selector == anOldName)
            {
                selector = aNewName;
                bChanged = true;
            }
            else if (aContName == "WorkflowTemplates")
            {
                // Every TriggerWorkflow action in every step that names the old template is
                // updated.
                for (int i = 0; i < stepTemplates.Count; i++)
                {
                    foreach (AlfaWorkflowStepAction action in stepTemplates[i].Actions)
                    {
                        if (action.Type == AlfaWorkflowStepAction.Types.TriggerWorkflow && action.WorkflowTemplate == anOldName)
                        {
                            action.WorkflowTemplate = aNewName;
                            bChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>Follows the renaming of a class used as start or source base class.</summary>
        public void RenameClass(AlfaModelSource ms, string anOldName, string aNewName)
        {
            // The two base classes are checked separately, so a class used as both gets both
            // renamed.
            if (startBaseClass == anOldName)
            {
                startBaseClass = aNewName;
                bChanged = true;
            }
            if (sourceBaseClass == anOldName)
            {
                sourceBaseClass = aNewName;
                bChanged = true;
            }
        }

        /// <summary>
        /// Stores the template into its design-time instance: name, state and the XML definition.
        /// </summary>
        public void PutIntoInstance(AlfaInstance anInst)
        {
            // The reference is taken from the instance before the XML is written, so the template
            // in memory points at the instance that stores it.
            reference = anInst.Reference;
            anInst.PutValue("NAME", name);
            // The state is stored as its enum name. ParseEnum reads such names back without regard
            // to case.
            anInst.PutValue("STATE", state.ToString());
            anInst.PutValue("XMLDEF", XmlSerializableUtils.WriteXml(this));
        }
        #endregion

        #region xml
        public void ReadXml(XmlReader reader)
        {
            // The collections are emptied first so that reading twice does not append to earlier
            // contents. Scalar fields are not reset: an attribute missing from the XML leaves its
            // field as it was, for example group or DiagramXml.
            stepTemplates.Clear();
            methods.Clear();
            checks.Clear();
            dynamicCode = null;
            profiles = new AlfaStrArray();
            userGroups = new AlfaStrArray();
            PreviewPropertyGroup = new AlfaStrArray();

            // Attributes are matched by exact name. Unknown attributes are ignored.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string val = reader.Value;
                switch (reader.Name)
                {
                    case "Name": name = val; break;
                    case "Caption": caption = val; break;
                    case "Comment": comment = val; break;
                    case "TechComment": techComment = val; break;
                    case "Category": category = val; break;
                    case "Group": group = val; break;
                    // The current value is passed as the default, so an unparseable State leaves
                    // the state as it was.
                    case "State": state = ParseEnum(val, state); break;
                    case "Accessibility": accessibility = ParseEnum(val, accessibility); break;
                    case "Visibility": visibility = ParseEnum(val, visibility); break;
                    case "StartBaseClass": startBaseClass = val; break;
                    case "SourceBaseClass": sourceBaseClass = val; break;
                    case "Selector": selector = val; break;
                    // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws a
                    // FormatException on any other text, which stops the read.
                    case "AllowMultipleInstances": bAllowMultipleInstances = XmlConvert.ToBoolean(val); break;
                    case "AutoDelete": bAutoDelete = XmlConvert.ToBoolean(val); break;
                    case "AutomaticalStart": bAutoStart = XmlConvert.ToBoolean(val); break;
                    case "ManualStart": bManualStart = XmlConvert.ToBoolean(val); break;
                    case "ApplicableForApi": bApplicableForApi = XmlConvert.ToBoolean(val); break;
                    case "AllowAlfaBotForNew": bAllowAlfaBotForNew = XmlConvert.ToBoolean(val); break;
                    case "AllowAlfaBotForExisting": bAllowAlfaBotForExisting = XmlConvert.ToBoolean(val); break;
                    case "BaseObjectsSql": baseObjectsSql = val; break;
                    case "SourceObjectsSql": sourceObjectsSql = val; break;
                    case "CaptionForNewObject": captionForNew = val; break;
                    case "CaptionForExistingObject": captionForExisting = val; break;
                    case "StartStepForNewObject": startStepForNew = val; break;
                    case "StartStepForExistingObject": startStepForExisting = val; break;
                    case "MessageForStartedWorkflow": messageForStarted = val; break;
                    case "ExecutingProfile": executingProfile = val; break;
                    // The comma-separated attribute becomes one entry per part, matching the
                    // ToString(",") in WriteXml.
                    case "Profiles": profiles = new AlfaStrArray(val, ','); break;
                    case "UserGroups": userGroups = new AlfaStrArray(val, ','); break;
                    case "ObjectPermission": objectPermission = ParseEnum(val, objectPermission); break;
                    case "AssemblyName": assemblyName = val; break;
                    case "AssemblyClass": assemblyClass = val; break;
                    case "UseEMailNotification": bUseEMailNotification = XmlConvert.ToBoolean(val); break;
                    case "NotificationSubject": notificationSubject = val; break;
                    case "NotificationEMail": notificationEMail = val; break;
                    case "NotificationType": notificationType = ParseEnum(val, notificationType); break;
                    case "PreviewPropertyGroup": PreviewPropertyGroup = new AlfaStrArray(val, ','); break;
                    // Assigned through the property, which applies the same null to "" rule as the
                    // setter.
                    case "DiagramXml": DiagramXml = val; break;
                }
            }

            // Returns the reader from the last attribute to the element node, where IsEmptyElement
            // can be tested.
            reader.MoveToElement();
            // An empty element has no end tag, so reading on would consume the next sibling.
            if (reader.IsEmptyElement)
                return;

            // Child elements are recognised by tag and not by position, so they may appear in any
            // order.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == AlfaWorkflowStepTemplate.XMLTAG)
                        {
                            // The step is created with this template as its owner before it reads
                            // its own subtree.
                            AlfaWorkflowStepTemplate step = new AlfaWorkflowStepTemplate(this);
                            step.ReadXml(reader);
                            stepTemplates.Add(step);
                        }
                        else if (reader.Name == "AlfaWorkflowCheck")
                        {
                            AlfaWorkflowCheck check = new AlfaWorkflowCheck();
                            check.ReadXml(reader);
                            checks.Add(check);
                        }
                        else if (reader.Name == AlfaMethod.XMLTAG)
                        {
                            AlfaMethod method = new AlfaMethod();
                            method.ReadXml(reader);
                            methods.Add(method);
                        }
                        else if (reader.Name == AlfaWorkflowNotification.XMLTAG)
                        {
                            // Fills the existing notification object in place. A second
                            // notification element would be read into the same object.
                            notification.ReadXml(reader);
                        }
                        else if (reader.Name == WorkflowVisualizationInfo.XMLTAG)
                        {
                            visualization.ReadXml(reader);
                        }
                        else if (reader.Name == IxviDexInfo.XMLTAG)
                        {
                            techInfo.ReadXml(reader);
                        }
                        else if (reader.Name == AlfaDynamicCodeInfo.XMLTAG)
                        {
                            // A fresh object is created here because ReadXml set dynamicCode to
                            // null at the start.
                            dynamicCode = new AlfaDynamicCodeInfo();
                            dynamicCode.ReadXml(reader);
                        }
                        break;
                    // Each child consumes its own subtree, so the first end tag is this element's.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            // The attribute names written here are the same names ReadXml switches on, so a
            // written template reads back into the same settings.
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Caption", caption);
            writer.WriteAttributeString("Comment", comment);
            writer.WriteAttributeString("TechComment", techComment);
            writer.WriteAttributeString("Category", category);
            // Group is written only when set, so an empty group adds no attribute to the XML.
            if (group != "")
                writer.WriteAttributeString("Group", group);
            writer.WriteAttributeString("State", state.ToString());
            writer.WriteAttributeString("Accessibility", accessibility.ToString());
            writer.WriteAttributeString("Visibility", visibility.ToString());
            writer.WriteAttributeString("StartBaseClass", startBaseClass);
            writer.WriteAttributeString("SourceBaseClass", sourceBaseClass);
            writer.WriteAttributeString("Selector", selector);
            writer.WriteAttributeString("AllowMultipleInstances", XmlConvert.ToString(bAllowMultipleInstances));
            writer.WriteAttributeString("AutoDelete", XmlConvert.ToString(bAutoDelete));
            writer.WriteAttributeString("AutomaticalStart", XmlConvert.ToString(bAutoStart));
            writer.WriteAttributeString("ManualStart", XmlConvert.ToString(bManualStart));
            writer.WriteAttributeString("ApplicableForApi", XmlConvert.ToString(bApplicableForApi));
            writer.WriteAttributeString("AllowAlfaBotForNew", XmlConvert.ToString(bAllowAlfaBotForNew));
            writer.WriteAttributeString("AllowAlfaBotForExisting", XmlConvert.ToString(bAllowAlfaBotForExisting));
            writer.WriteAttributeString("BaseObjectsSql", baseObjectsSql);
            writer.WriteAttributeString("SourceObjectsSql", sourceObjectsSql);
            writer.WriteAttributeString("CaptionForNewObject", captionForNew);
            writer.WriteAttributeString("CaptionForExistingObject", captionForExisting);
            writer.WriteAttributeString("StartStepForNewObject", startStepForNew);
            writer.WriteAttributeString("StartStepForExistingObject", startStepForExisting);
            writer.WriteAttributeString("MessageForStartedWorkflow", messageForStarted);
            writer.WriteAttributeString("ExecutingProfile", executingProfile);
            // Joined with ',' so that ReadXml can split the list back on the same character.
            writer.WriteAttributeString("Profiles", profiles.ToString(","));
            writer.WriteAttributeString("UserGroups", userGroups.ToString(","));
            writer.WriteAttributeString("ObjectPermission", objectPermission.ToString());
            writer.WriteAttributeString("AssemblyName", assemblyName);
            writer.WriteAttributeString("AssemblyClass", assemblyClass);
            writer.WriteAttributeString("UseEMailNotification", XmlConvert.ToString(bUseEMailNotification));
            writer.WriteAttributeString("NotificationSubject", notificationSubject);
            writer.WriteAttributeString("NotificationEMail", notificationEMail);
            writer.WriteAttributeString("NotificationType", notificationType.ToString());
            // Left out when empty. ReadXml does not reset DiagramXml, so reading XML without this
            // attribute keeps whatever diagram the object held before.
            if (DiagramXml != "")
                writer.WriteAttributeString("DiagramXml", DiagramXml);
            if (PreviewPropertyGroup.Count > 0)
                writer.WriteAttributeString("PreviewPropertyGroup", PreviewPropertyGroup.ToString(","));

            // Child order on writing: tech info, notification, visualization, methods, checks,
            // steps, then dynamic code.
            techInfo.WriteXml(writer);
            notification.WriteXml(writer);
            visualization.WriteXml(writer);
            for (int i = 0; i < methods.Count; i++)
            {
                methods[i].WriteXml(writer);
            }
            for (int i = 0; i < checks.Count; i++)
            {
                checks[i].WriteXml(writer);
            }
            for (int i = 0; i < stepTemplates.Count; i++)
            {
                stepTemplates[i].WriteXml(writer);
            }
            if (dynamicCode != null)
                dynamicCode.WriteXml(writer);
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Parses without regard to case, so "active" gives Active. An empty or unparseable string
        /// returns aDefault. Enum.TryParse also accepts numeric text, including numbers no member
        /// defines.
        /// </summary>
        private static T ParseEnum<T>(string aStr, T aDefault) where T : struct
        {
            T res;
            if (!string.IsNullOrEmpty(aStr) && Enum.TryParse(aStr, true, out res))
                return res;
            return aDefault;
        }
    }
}
