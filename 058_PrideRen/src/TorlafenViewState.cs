/*
 * Captures the state of an AlfaView into an AlfaViewState that can be kept after the view itself
 * is gone. The constructor reads the view's identity, definition, references, captions, variables,
 * run-time settings, display flags, current control name, scheme name, wizard and workflow steps,
 * and context. The properties then give read and write access to each captured value. Capturing
 * changes the source view: its run-time settings are replaced once they have been taken. Some
 * fields are never filled from the view and keep their defaults until a caller sets them.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;

namespace PrideRen
{
    /// <summary>
    /// Snapshot of a view's state, taken from a TorlafenView so the screen can be rebuilt later.
    /// Most members are kept as the view's own objects; the context instance and context value hash
    /// are rebuilt.
    /// </summary>
    public class AlfaViewState
    {
        private string id = "";
        private AlfaViewDef viewDef = null;
        private string caption = "";
        private string subCaption = "";
        private string stereotypeName = "";
        private string comments = "";
        /// <summary>
        /// A separate AlfaLocalVars object of its own, filled by Set from the view's variables; the
        /// field does not point at the view's object.
        /// </summary>
        private AlfaLocalVars localVars = new AlfaLocalVars();
        private ArrayList settings = new ArrayList();
        /// <summary>
        /// Not filled from the view; stays empty until ObjectView is set.
        /// </summary>
        private string objectView = "";
        /// <summary>
        /// Holds only the name of the view's current control, not the control itself; empty when
        /// the view had none.
        /// </summary>
        private string curControl = "";
        private string helpFile = "";
        private AlfaReference baseRef = AlfaReference.Empty;
        private AlfaReference originalBaseRef = AlfaReference.Empty;
        private string contextArgs = "";
        /// <summary>
        /// Replaced by the constructor through the ContextValueHash setter, and can end up null.
        /// </summary>
        private AlfaHashTable cntxValueHash = new AlfaHashTable();
        private string formatStr = "";
        private AlfaViewType viewType;
        /// <summary>
        /// Not taken from the view; null until CockpitMenu is set.
        /// </summary>
        private AlfaButton cockpitMenu = null;

        private AlfaGlobalVars globals = null;
        private bool bHasHeader = false;
        private AlfaButton navigator = null;
        private bool bShowTabNavigator = false;
        /// <summary>
        /// Rebuilt by the constructor as a new AlfaInstance; stays null when the view had no
        /// context instance.
        /// </summary>
        private AlfaInstance contextInsance = null;
        private bool bShowMode = false;
        private AlfaViewTestMode testMode = AlfaViewTestMode.None;
        private AlfaViewScheme localViewScheme = null;
        /// <summary>
        /// Not taken from the view; null until Explorer is set.
        /// </summary>
        private object explorer = null;
        private string staticHeaderHtml = "";
        /// <summary>
        /// Name of the solution's current view scheme at capture time, not of the view's local
        /// scheme, which localViewScheme holds. Empty when the solution has no current scheme.
        /// </summary>
        private string viewScheme = "";
        private AlfaWizardStep wizardStep = null;
        private AlfaWorkflowStep workflowStep = null;
        private ViewCreationInfo creationInfo = new ViewCreationInfo();

        /// <summary>
        /// aView must have a ModelSource with a Solution. It also needs a ViewDef whenever its
        /// Caption is empty, since both are dereferenced here.
        /// </summary>
        public AlfaViewState(AlfaView aView)
        {
            id = aView.Id;
            viewDef = aView.ViewDef;
            baseRef = aView.BaseReference;
            originalBaseRef = aView.OriginalBaseReference;
            viewType = aView.ViewType;
            globals = aView.Globals;

            localVars.Set(aView.LocalVars);

            // An empty view caption falls back to the definition's caption. The menu case further
            // down can override both.
            if (aView.Caption != "")
                caption = aView.Caption;
            else
                caption = aView.ViewDef.Caption;

            subCaption = aView.SubCaption;
            comments = aView.Comments;
            // Settings are taken first, and then the view is given a new PORunTimeSettings. This
            // is how the source view itself is changed by being captured.
            settings = aView.GetRunTimeSettings();

            aView.RunTimeSettings = new PORunTimeSettings();

            bHasHeader = aView.HasHeader;
            navigator = aView.Navigator;
            bShowTabNavigator = aView.ShowTabNavigator;
            contextArgs = aView.ContextArgs;
            formatStr = aView.FormatString;

            if (aView.CurrentControl != null)
                curControl = aView.CurrentControl.Name;

            helpFile = aView.HelpFile;
            bShowMode = aView.IsShowMode;
            testMode = aView.TestMode;
            localViewScheme = aView.LocalViewScheme;
            staticHeaderHtml = aView.StaticHeaderHtml;
            stereotypeName = aView.StereotypeName;

            if (aView.ModelSource.Solution.CurrentViewScheme != null)
                viewScheme = aView.ModelSource.Solution.CurrentViewScheme.Name;

            wizardStep = aView.WizardStep;
            workflowStep = aView.WorkflowStep;
            // Wrapped in a new ViewCreationInfo built from the view's one, so the state does not
            // hold the view's own object.
            creationInfo = new ViewCreationInfo(aView.CreationInfo);

            // A menu view with exactly one control takes that item's run-time caption, if it is
            // non-empty, and drops the sub-caption. For example, a menu whose single item reads
            // "Orders" is captured with caption "Orders" and sub-caption "". With zero or several
            // controls, the captions stay as set above.
            if (aView.ViewType == AlfaViewType.Menu &&
                aView.Controls.Count == 1)
            {
                AlfaControl menuItem = aView.Controls[0];

                if (menuItem.PresentationObject != null &&
                    menuItem.PresentationObject.RunTimeCaption != "")
                {
                    caption = menuItem.PresentationObject.RunTimeCaption;
                    subCaption = "";
                }
            }

            if (aView.ContextInstance != null)
            {
                // ClassId, Guid, Class and Id are assigned directly. Each property value goes in
                // through GetCopy, one per property and in the same order.
                contextInsance = new AlfaInstance();
                contextInsance.ClassId = aView.ContextInstance.ClassId;
                contextInsance.Guid = aView.ContextInstance.Guid;
                contextInsance.Class = aView.ContextInstance.Class;
                contextInsance.Id = aView.ContextInstance.Id;

                for (int i = 0; i < aView.ContextInstance.Properties.Count; i++)
                {
                    AlfaValue properyValue = aView.ContextInstance.Properties[i];
                    contextInsance.Properties.Add(properyValue.GetCopy());
                }
            }

            // Goes through the property setter, which stores the result of value.GetCopy(), or
            // null.
            ContextValueHash = aView.ContextValueHash;

        }

        /// <summary>
        /// Reads the stored definition, so it fails if ViewDef has been set to null.
        /// </summary>
        public string Name { get
            {
                return viewDef.Name;
            }
        }

        public string StereotypeName
        {
            get
            {
                return stereotypeName;
            }
            set
            {
                stereotypeName = value;
            }
        }

        public String Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public String FormatString
        {
            get
            {
                return formatStr;
            }
            set
            {
                formatStr = value;
            }
        }

        public Object Explorer
        {
            get
            {
                return explorer;
            }
            set
            {
                explorer = value;
            }
        }

        public String ObjectView
        {
            get
            {
                return objectView;
            }
            set
            {
                objectView = value;
            }
        }

        public AlfaHashTable ContextValueHash
        {
            get
            {
                return cntxValueHash;
            }
            set
            {
                // A null value is kept as null instead of having GetCopy called on it.
                if (value == null)
                {
                    cntxValueHash = null;
                    return;
                }
                // Stores what GetCopy returns, not the passed table itself.
                cntxValueHash = value.GetCopy();
            }
        }

        public String ContextArgs
        {
            get
            {
                return contextArgs;
            }
            set
            {
                contextArgs = value;
            }
        }

        public String Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }


        public String SubCaption
        {
            get
            {
                return subCaption;
            }
            set
            {
                subCaption = value;
            }
        }


        public AlfaButton CockpitMenu
        {
            get
            {
                return cockpitMenu;
            }
            set
            {
                cockpitMenu = value;
            }
        }

        public String Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
            }
        }


        public String CurrentControl
        {
            get
            {
                return curControl;
            }
            set
            {
                curControl = value;
            }
        }

        public AlfaViewDef ViewDef
        {
            get
            {
                return viewDef;
            }
            set
            {
                viewDef = value;
            }
        }

        public AlfaReference BaseReference
        {
            get
            {
                return baseRef;
            }
            set
            {
                baseRef = value;
            }
        }

        public AlfaReference OriginalBaseRef
        {
            get
            {
                return originalBaseRef;
            }
            set
            {
                originalBaseRef = value;
            }
        }


        public AlfaViewType ViewType
        {
            get
            {
                return viewType;
            }
            set
            {
                viewType = value;
            }
        }

        public AlfaGlobalVars Globals { get => globals; set => globals = value; }
        /// <summary>
        /// LocalVars and Settings have no setters, so callers change the captured objects in place.
        /// </summary>
        public AlfaLocalVars LocalVars => localVars;
        public ArrayList Settings => settings;
        public bool HasHeader { get => bHasHeader; set => bHasHeader = value; }
        public bool IsShowMode { get => bShowMode; set => bShowMode = value; }
        public AlfaButton Navigator { get => navigator; set => navigator = value; }
        public bool ShowTabNavigator { get => bShowTabNavigator; set => bShowTabNavigator = value; }
        public string HelpFile { get => helpFile; set => helpFile = value; }
        public AlfaInstance ContextInstance { get => contextInsance; set => contextInsance = value; }
        public AlfaViewScheme LocalViewScheme { get => localViewScheme; set => localViewScheme = value; }
        public AlfaViewTestMode TestMode { get => testMode; set => testMode = value; }
        public string StaticHeaderHtml { get => staticHeaderHtml; set => staticHeaderHtml = value; }
        public string ViewScheme { get => viewScheme; set => viewScheme = value; }
        public AlfaWizardStep WizardStep { get => wizardStep; set => wizardStep = value; }
        public AlfaWorkflowStep WorkflowStep { get => workflowStep; set => workflowStep = value; }
        public ViewCreationInfo CreationInfo { get => creationInfo; set => creationInfo = value; }
    }
}
