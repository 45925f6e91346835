using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// The state of a presentation object (its model source, owning view and control, definition,
    /// buttons and runtime lists), its constructors and the IPresentationObject members that the
    /// other partial files of the class use.
    /// </summary>
    public partial class AlfaPresentationObject : IPresentationObject, IDisposable
    {
        #region Fields
        /// <summary>
        /// Class id of the pseudo reference that stands for "a master without selection" (see
        /// MasterReference). No meta-model class has a negative id.
        /// </summary>
        protected const int PseudoClassId = -1;

        /// <summary>
        /// How the object is rendered at the moment (browser or export, format, legend, size);
        /// publishing changes it and restores a copy afterwards.
        /// </summary>
        protected PORenderSettings renderSettings = new PORenderSettings();

        /// <summary>
        /// The object's own render settings; setting null restores the defaults.
        /// </summary>
        public PORenderSettings RenderSettings
        {
            get { return renderSettings; }
            set { renderSettings = value ?? new PORenderSettings(); }
        }

        /// <summary>
        /// The filter summary of this object when it is a view embedded in a cockpit; refilled by
        /// AlfaView.GetFilterSummaryForCockpitEmbeddedView before the filter button is shown.
        /// </summary>
        public CockpitEmbeddedFilteSummaryDef CockpitEmbeddedViewFilterSummary { get; } = new CockpitEmbeddedFilteSummaryDef();

        /// <summary>
        /// The script handler of this object; views and applications create their own, other
        /// objects use the one of their view.
        /// </summary>
        protected AlfaPOCodeHandler codeHandler;

        public AlfaPOCodeHandler CodeHandler
        {
            get { return codeHandler; }
        }

        /// <summary>
        /// Method type of the script handler run after a button's action definitions
        /// (OnExecuteAction).
        /// </summary>
        public const string ONEXECUTEACTION_METHOD_TYPE = "OnExecuteAction";

        /// <summary>
        /// Name of the export menu button that switches the filter summary on and off; the
        /// export handler recognises the action by this name.
        /// </summary>
        public const string IncludeFilterSummaryButtonName = "IncludeFilterSummary";

        /// <summary>
        /// Message of the error raised when a bitmap for an export or a diagram image cannot be
        /// created because it is too large.
        /// </summary>
        public static string TooLargeImageMessage
        {
            get { return Tr.Translate("The image is too large to be created. Reduce its size or zoom factor and try again."); }
        }

        /// <summary>
        /// Operations that carry their own target view and so need no object lookup before they
        /// run.
        /// </summary>
        private static readonly HashSet<ButtonOperation> _nativeNavigationOperations = new HashSet<ButtonOperation>
        {
            ButtonOperation.Navigate,
            ButtonOperation.Zoom,
            ButtonOperation.Edit,
        };

        /// <summary>
        /// Operations that act on exactly one selected item; their buttons are disabled for any
        /// other selection size.
        /// </summary>
        private static readonly HashSet<ButtonOperation> _singleSelectionPresentationObjectButtonOperations = new HashSet<ButtonOperation>
        {
            ButtonOperation.Navigate,
            ButtonOperation.Zoom,
            ButtonOperation.Edit,
            ButtonOperation.NavigateToItemEmbeddedView,
        };

        protected AlfaModelSource ms;
        protected string id = "";
        protected AlfaView view;
        protected AlfaControl control;
        protected AlfaView _creatorView;
        protected AlfaControl _creatorControl;
        protected AlfaPresentationDef objDef;
        protected AlfaReference baseReference = AlfaReference.Empty;
        protected ErrorState errorState = new ErrorState();
        protected AppViewMode viewMode = AppViewMode.Edit;
        protected AlfaGlobalVars globals;
        protected AlfaLocalVars localVars = new AlfaLocalVars();
        protected AlfaInstance contextInstance;
        protected int dataCulture;
        protected string caption;

        protected AlfaButton rootButton = new AlfaButton();
        protected AlfaButton selectedButton;
        protected AlfaButton actionButton;
        protected AlfaButton expBtn;
        protected AlfaButton dataCaptureBtn;
        protected AlfaIconType toolbarIconType;
        protected bool bHasToolBar = true;
        protected bool bHasPreview;
        protected bool bShowMode;
        protected bool bRescaned;
        protected bool bInlineNavigation;
        protected bool bIncludeFilterSummary;
        protected bool bRestoreSettings;
        protected bool isIncludedView;
        protected bool isSecondaryView;

        protected AlfaInplaceSelector inplaceSelector;
        protected IPSRunTimeSettings ipsSettings;
        protected AlfaSelectorInfo selectorInfo;
        protected PORunTimeSettings runTimeSettings;
        protected AlfaViewScheme localViewScheme;
        protected AlfaActionInfo curActionInfo;
        protected EvaluationManager evMngr;
        protected AlfaPOLegend legend;
        protected AlfaCollaborationDesktop clbrPO;
        protected List<ObjectAssociationGroupInfo> currentObjectOperations = new List<ObjectAssociationGroupInfo>();

        protected string viewParameters = "";
        protected string controlParameters = "";
        protected AlfaRefArray newRefs = new AlfaRefArray();
        protected POSelectionArray clipboard = new POSelectionArray();
        protected AlfaStrArray tmpFiles = new AlfaStrArray();
        protected AlfaStrArray runtimeIcons = new AlfaStrArray();
        protected AlfaObjectArray webBitmaps = new AlfaObjectArray();

        private IPresentationObject activator;
        private IPresentationObject parent;
        #endregion

        #region Construction
        public AlfaPresentationObject()
        {
        }

        /// <summary>
        /// An object that is not placed in a view: it takes its model source, globals and id
        /// directly (temporary copies, explorers and diagrams built outside a control).
        /// </summary>
        public AlfaPresentationObject(AlfaModelSource aMS, AlfaGlobalVars aGlobals, string anId)
        {
            ms = aMS;
            globals = aGlobals;
            id = anId ?? "";
        }

        /// <summary>
        /// An object shown by a control of a view. Model source, globals, definition, id and base
        /// reference come from the view and the control.
        /// </summary>
        public AlfaPresentationObject(AlfaView aView, AlfaControl aControl)
        {
            view = aView;
            control = aControl;
            if (aView != null)
            {
                ms = aView.ModelSource;
                globals = aView.Globals;
                viewMode = aView.ViewMode;
            }

            if (aControl != null)
            {
                // The control's source names the presentation definition. Subclasses whose
                // source names something else (an application, an explorer view) find no
                // definition here and set objDef themselves.
                id = aControl.Id ?? "";
                if (ms != null && !string.IsNullOrEmpty(aControl.Source))
                {
                    objDef = ms.ViewManager.GetPresentationDef(aControl.Source);
                    if (objDef != null)
                    {
                        bHasToolBar = objDef.HasToolBar;
                        bHasPreview = objDef.HasDetailsArea;
                    }
                }
                if (!aControl.BaseReference.IsEmpty)
                    baseReference = aControl.BaseReference;
                else if (aView != null)
                    baseReference = aView.BaseReference;
            }
            else if (aView != null)
                baseReference = aView.BaseReference;
        }

        /// <summary>
        /// Sets the object up after construction: view mode from the rights, the script's
        /// OnInitObject, then the button pictures mapped by the view map.
        /// </summary>
        public virtual void Init()
        {
            SetPOViewMode();
            InitObject();
            AfterCreateAllButtons();
        }
        #endregion

        #region Properties
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public virtual string Name
        {
            get { return objDef != null ? objDef.Name : ""; }
        }

        /// <summary>
        /// The runtime caption; empty until set.
        /// </summary>
        public virtual string Caption
        {
            get { return caption ?? ""; }
            set { caption = value; }
        }

        /// <summary>
        /// The object that opened this one (e.g. the explorer of its right view); null for an
        /// object opened directly.
        /// </summary>
        public IPresentationObject Activator
        {
            get { return activator; }
            set { activator = value; }
        }

        public AlfaActionInfo ActivatorAction { get; internal set; }

        public IPresentationObject Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Texts, link buttons and exceptions shown in the caption bar of this object.
        /// </summary>
        public AlfaCaptionBarInfo CaptionBarInfo { get; } = new AlfaCaptionBarInfo();

        /// <summary>
        /// The last exception shown in the caption bar; setting one adds it there and raises the
        /// bar to the Exception severity. Clear removes it with the other caption infos.
        /// </summary>
        public Exception CaptionBarException
        {
            get
            {
                for (int i = CaptionBarInfo.Infos.Count - 1; i >= 0; i--)
                    if (CaptionBarInfo.Infos[i] is Exception ex)
                        return ex;
                return null;
            }
            set
            {
                if (value == null)
                {
                    CaptionBarInfo.Infos.RemoveAll(i => i is Exception);
                    return;
                }
                CaptionBarInfo.BarType = CaptionBarType.Exception;
                CaptionBarInfo.AddInfo(value);
            }
        }

        /// <summary>
        /// While set, the script and handler events of this object are not run.
        /// </summary>
        public bool BlockEventCalls { get; set; }

        public AlfaInplaceSelector InplaceSelector
        {
            get { return inplaceSelector; }
        }

        public AlfaViewScheme LocalViewScheme
        {
            get { return localViewScheme; }
            set { localViewScheme = value; }
        }

        public AlfaPOLegend Legend
        {
            get { return legend; }
            set { legend = value; }
        }

        /// <summary>
        /// An object offers its legend button when it has a legend.
        /// </summary>
        public virtual bool HasLegend
        {
            get { return legend != null; }
        }

        /// <summary>
        /// Client-side event that the export submenu buttons raise; empty for none.
        /// </summary>
        public string ClientEventOnExport { get; set; } = "";

        /// <summary>
        /// The application this object runs in: the first presentation application among this
        /// object and its parents; null outside an application.
        /// </summary>
        public AlfaPresentationApplication Application
        {
            get
            {
                PresentationObjectArray parents = new PresentationObjectArray();
                GetParentObjects(parents);
                for (int i = 0; i < parents.Count; i++)
                {
                    AlfaPresentationApplication app = parents[i] as AlfaPresentationApplication;
                    if (app != null)
                        return app;
                }
                return null;
            }
        }

        public POSelectionArray Clipboard
        {
            get { return clipboard; }
        }

        /// <summary>
        /// Files written for this object; DeleteTmpFiles removes them.
        /// </summary>
        public AlfaStrArray TmpFiles
        {
            get { return tmpFiles; }
        }

        /// <summary>
        /// Storage tokens of uploaded or generated files; DeleteTmpFiles removes them from the
        /// upload/download storage.
        /// </summary>
        public List<string> TempFileTokens { get; } = new List<string>();

        /// <summary>
        /// Per object and button name, the reference a dynamic web link button leads to; filled
        /// while the web links are built.
        /// </summary>
        public Dictionary<AlfaReference, SortedList<string, AlfaReference>> WebLinksRefMapping { get; } = new Dictionary<AlfaReference, SortedList<string, AlfaReference>>();

        public virtual PORunTimeSettings RunTimeSettings
        {
            get { return runTimeSettings; }
            set { runTimeSettings = value; }
        }

        public bool IsRescaned
        {
            get { return bRescaned; }
            set { bRescaned = value; }
        }

        public virtual bool InlineNavigation
        {
            get { return bInlineNavigation; }
            set { bInlineNavigation = value; }
        }

        public bool IncludeFilterSummary
        {
            get { return bIncludeFilterSummary; }
            set { bIncludeFilterSummary = value; }
        }

        /// <summary>
        /// The reference of the context instance; without one, that of the owning view.
        /// </summary>
        public virtual AlfaReference ContextReference
        {
            get
            {
                if (contextInstance != null)
                    return contextInstance.Reference;
                if (view != null && view != this)
                    return view.ContextReference;
                return AlfaReference.Empty;
            }
        }

        public int DataCulture
        {
            get { return dataCulture; }
            set { dataCulture = value; }
        }

        public virtual void SetDataCulture(int aCultureID)
        {
            dataCulture = aCultureID;
        }

        public virtual bool RestoreSettings
        {
            get { return bRestoreSettings; }
            set { bRestoreSettings = value; }
        }

        public virtual bool IsIncludedView
        {
            get { return isIncludedView; }
            set { isIncludedView = value; }
        }

        public virtual bool IsSecondaryView
        {
            get { return isSecondaryView; }
            set { isSecondaryView = value; }
        }
        #endregion

        #region IPresentationObject Tree
        /// <summary>
        /// Adds this object, then the chain above it: its control (which adds its parents and
        /// view) or, for an object without control, its parent.
        /// </summary>
        public virtual void GetParentObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (control != null)
            {
                if (anArray.IndexOfObject(control) == -1)
                    control.GetParentObjects(anArray);
            }
            else if (parent != null && anArray.IndexOfObject(parent) == -1)
                parent.GetParentObjects(anArray);
        }

        /// <summary>
        /// A plain object has no children of its own: it adds itself only.
        /// </summary>
        public virtual void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
        }

        /// <summary>
        /// Yields this object first, in the same order as GetChildObjects.
        /// </summary>
        public virtual IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
        }

        public virtual bool IsEqual(object anObj)
        {
            return ReferenceEquals(this, anObj);
        }

        public virtual void SetId(string anId)
        {
            id = anId;
        }

        /// <summary>
        /// Appends one indented line naming this object and its id (the tree dump of WriteId).
        /// </summary>
        public virtual string WriteId(string aStr, int level)
        {
            return aStr + new string(' ', level * 4) + "Object : " + GetType().Name + " - " + id + "\r\n";
        }

        /// <summary>
        /// A plain object has no list of items, so it is never empty; objects with data override
        /// this.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// A plain object offers no suggestions.
        /// </summary>
        public virtual AutoSuggestList GetSuggestor(PresentationEvent ev)
        {
            return null;
        }

        /// <summary>
        /// A plain object has no navigation of its own; views and explorers override this.
        /// </summary>
        public virtual void ExecuteNavigationEvent(PresentationEvent e)
        {
        }

        /// <summary>
        /// A plain object has no tree; tree objects override this.
        /// </summary>
        public virtual void ExecuteTreeEvent(PresentationEvent e)
        {
        }

        /// <summary>
        /// A plain object has no follow-up after an edit. Subclasses add their own (submit,
        /// designer update).
        /// </summary>
        public virtual void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
        }
        #endregion

        #region Export and query hooks
        /// <summary>
        /// Runs before an export; the result is handed back to OnAfterExport so that state
        /// changed for the export can be restored. A plain object changes nothing and returns
        /// null.
        /// </summary>
        public virtual object OnBeforeExport(PresentationEvent anExportEvent)
        {
            return null;
        }

        /// <summary>
        /// Runs after an export with the result of OnBeforeExport; a plain object has nothing to
        /// restore.
        /// </summary>
        public virtual void OnAfterExport(PresentationEvent anExportEvent, object anOnBeforeExportResult)
        {
        }

        /// <summary>
        /// Lets an object rewrite a query before it runs; a plain object passes it unchanged.
        /// </summary>
        public virtual string PreprocessQuery(string aQuery)
        {
            return aQuery;
        }

        /// <summary>
        /// A plain object has nothing to zoom; graphical objects override this.
        /// </summary>
        public virtual void SetZoomFactor(float aZoomFactor)
        {
        }
        #endregion

        /// <summary>
        /// A key for the stored settings of a presentation object: the prefix, then a hash of the
        /// owning view definition's name, the object definition's name and the object id, so
        /// that the same object in the same view finds its settings again.
        /// </summary>
        public static string CreateHashKey(AlfaPresentationObject aPO, string aPrefix)
        {
            string viewName = aPO.View != null && aPO.View.ObjectDef != null ? aPO.View.ObjectDef.Name : "";
            string source = viewName + "|" + aPO.Name + "|" + aPO.Id;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                StringBuilder sb = new StringBuilder(aPrefix ?? "");
                sb.Append('_');
                for (int i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
