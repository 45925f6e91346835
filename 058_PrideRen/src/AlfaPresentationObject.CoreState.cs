using System;
using System.Collections.Generic;
using System.Drawing;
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
        // a view made by the application (CreateCurrentViewFromString) sets its globals into this
        // scope before it opens its own (SetupViewByViewDef)
        protected AlfaGlobalVars globals = new AlfaGlobalVars("GraphicView");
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
        protected internal IPresentationObject parent;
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
        /// Sets the object up after construction: the script's executor (from the definition's
        /// assembly class), view mode from the rights, the script's OnInitObject, then the button
        /// pictures mapped by the view map.
        /// </summary>
        public virtual void Init()
        {
            if (codeHandler != null)
                codeHandler.InitCodeExecutor(ms.AssemblyManager);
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

        /// <summary>
        /// Rescans the indicators of this object's own base object (no selection changed).
        /// </summary>
        public void RescanIndicatorsFlexBaseObject()
        {
            RescanIndicatorsFlexBaseObject(null);
        }

        /// <summary>
        /// Rescans the data quality rules of this object's own base object (no selection changed).
        /// </summary>
        public void RescanDataQualityRulesBaseObject()
        {
            RescanDataQualityRulesBaseObject(null);
        }

        // The interface's setter is internal, so only an explicit implementation can meet it.
        AlfaActionInfo IPresentationObject.ActivatorAction
        {
            get { return ActivatorAction; }
            set { ActivatorAction = value; }
        }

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
        /// object and its parents (a view opened by the application has it as its parent); without
        /// one in the chain, the application of the model source's session. Null outside an
        /// application.
        /// </summary>
        public AlfaPresentationApp Application
        {
            get
            {
                PresentationObjectArray parents = new PresentationObjectArray();
                GetParentObjects(parents);
                for (int i = 0; i < parents.Count; i++)
                {
                    AlfaPresentationApp app = parents[i] as AlfaPresentationApp;
                    if (app != null)
                        return app;
                }
                return ms != null ? ms.PresentationApp as AlfaPresentationApp : null;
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

        #region Test mode, captions and web export
        /// <summary>
        /// The customize or run mode the object is tested in (None outside a designer).
        /// </summary>
        protected AlfaViewTestMode testMode = AlfaViewTestMode.None;

        /// <summary>
        /// The caption set at run time (e.g. from the title of a loaded page); empty until set.
        /// </summary>
        protected string runTimeCaption = "";

        /// <summary>
        /// The test mode of the object. An object that has none of its own runs in the test mode
        /// of its view.
        /// </summary>
        public AlfaViewTestMode TestMode
        {
            get
            {
                if (testMode == AlfaViewTestMode.None && view != null && view != this)
                    return view.TestMode;
                return testMode;
            }
            set { testMode = value; }
        }

        /// <summary>
        /// The object view mode of the view definition the object is shown in; Undefined for an
        /// object outside a view with a definition.
        /// </summary>
        public virtual ObjectViewMode ObjectViewMode
        {
            get
            {
                AlfaView v = this as AlfaView ?? view;
                AlfaViewDef def = v != null ? v.ViewDef : null;
                return def != null ? def.ObjectViewMode : ObjectViewMode.Undefined;
            }
        }

        public string RunTimeCaption
        {
            get { return runTimeCaption; }
            set { runTimeCaption = value ?? ""; }
        }

        /// <summary>
        /// What is switched off while the object is rendered for a web export (publication or
        /// image); None while it is shown in the browser.
        /// </summary>
        public WebExportRenderingOptions RenderForWebExport { get; set; } = WebExportRenderingOptions.None;

        /// <summary>
        /// Whether charts of this object animate when shown; a web export switches animation off
        /// on its own (see RenderForWebExport).
        /// </summary>
        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>
        /// The settings for exporting the object as an image through the web renderer: the object
        /// itself when it knows its preferred size, otherwise null (no web export image).
        /// </summary>
        public virtual IWebExportAware GetWebExportSettings()
        {
            return this as IWebExportAware;
        }
        #endregion

        #region Script executor
        /// <summary>
        /// The arguments of CodeExecutorInitialized: the executor just built for the object's
        /// script.
        /// </summary>
        public class CodeExecutorInitializedEventArgs : EventArgs
        {
            public CodeExecutorInitializedEventArgs(AlfaCodeExecutor aCodeExecutor)
            {
                CodeExecutor = aCodeExecutor;
            }

            public AlfaCodeExecutor CodeExecutor { get; }
        }

        /// <summary>
        /// Raised each time the script handler of this object has built its code executor, before
        /// any script method runs.
        /// </summary>
        public event EventHandler<CodeExecutorInitializedEventArgs> CodeExecutorInitialized;

        /// <summary>
        /// Called by the object's script handler after it built its executor.
        /// </summary>
        internal void OnCodeExecutorInitialized(AlfaCodeExecutor aCodeExecutor)
        {
            CodeExecutorInitialized?.Invoke(this, new CodeExecutorInitializedEventArgs(aCodeExecutor));
        }
        #endregion

        #region Overridable behaviour
        /// <summary>
        /// Whether the views above this object are rescanned after its events (true by default:
        /// a plain object changes what its parents show). A handler that fills the object sets it.
        /// </summary>
        public bool RescanParent { get; set; } = true;

        /// <summary>
        /// Whether the views above this object are rescanned after an event of it: RescanParent.
        /// </summary>
        public virtual bool MustRescanParentViews(PresentationEvent e)
        {
            return RescanParent;
        }

        /// <summary>
        /// Whether the object can be exported on the given page size; a plain object fits any.
        /// </summary>
        public virtual bool IsExportPageSizeSupported(AlfaExportDocumentPageSizeManager.PageSizeDef aPageSizeDef)
        {
            return true;
        }

        /// <summary>
        /// The buttons of the object's context menu: the top-level buttons of its toolbar.
        /// </summary>
        public virtual AlfaButtonArray GetContextMenu()
        {
            AlfaButtonArray buttons = new AlfaButtonArray();
            if (rootButton != null && rootButton.MenuItems != null)
                buttons.AddRange(rootButton.MenuItems);
            return buttons;
        }

        /// <summary>
        /// The button a click on an item runs when the definition names none; a plain object has
        /// no items and so no such button.
        /// </summary>
        public virtual AlfaButton GetDefaultClickNavigationButton(PresentationEvent ev)
        {
            return null;
        }

        /// <summary>
        /// Prepares an event redirected to a button (a click on an item): selects the item and
        /// returns whether the action goes on and the reference it applies to. A plain object has
        /// no item to select, so the action does not go on.
        /// </summary>
        public virtual (bool success, AlfaReference reference) PreprocessRedirectedToButtonEvent(PresentationEvent ev, AlfaPresentationManager aPm, AlfaButton anAssociatedButton)
        {
            return (false, AlfaReference.Empty);
        }

        /// <summary>
        /// The object drawn as a bitmap (for legends and exports); a plain object draws nothing
        /// and returns null.
        /// </summary>
        public virtual Image GetBitmap()
        {
            return null;
        }
        #endregion

        #region Edit and wizard events
        /// <summary>
        /// Turns ev into an action that opens the editor anEditorName on the event's reference
        /// (button aBtnName, in a transaction when bOpenTransaction). The editor type names how
        /// the caller means the editor to open; the editor's own definition decides that, so
        /// the event is the same for every type.
        /// </summary>
        public static void CreateEditEvent(AlfaModelSource aMS, PresentationEvent ev, string aBtnName, string anEditorName, bool bOpenTransaction, DefaultEditorType anEditorType = DefaultEditorType.Undefined)
        {
            AlfaReference reference = ev.ActionInfo != null && ev.ActionInfo.Reference != null ? ev.ActionInfo.Reference : AlfaReference.Empty;
            SetActionButton(ev, CreateActionButton(aBtnName, ButtonOperation.Edit, anEditorName, bOpenTransaction), reference);
        }

        /// <summary>
        /// Turns ev into an action that opens the editor anEditorName on aSelection.
        /// </summary>
        public static void CreateEditEvent(AlfaModelSource aMS, PresentationEvent ev, string aBtnName, string anEditorName, AlfaReference aSelection, bool bOpenTransaction)
        {
            SetActionButton(ev, CreateActionButton(aBtnName, ButtonOperation.Edit, anEditorName, bOpenTransaction), aSelection ?? AlfaReference.Empty);
        }

        /// <summary>
        /// Turns ev into an action that runs the wizard anWizardName on the existing object
        /// aSelection (wizard views are addressed with the "Wizard:" prefix).
        /// </summary>
        public static void CreateWizardEvent(AlfaModelSource aMS, PresentationEvent ev, string aBtnName, string aWizardName, AlfaReference aSelection, bool bOpenTransaction)
        {
            const string wizardPrefix = "Wizard:";
            string view = aWizardName ?? "";
            if (!view.StartsWith(wizardPrefix, StringComparison.OrdinalIgnoreCase))
                view = wizardPrefix + view;
            SetActionButton(ev, CreateActionButton(aBtnName, ButtonOperation.WizardEdit, view, bOpenTransaction), aSelection ?? AlfaReference.Empty);
        }

        private static AlfaButton CreateActionButton(string aBtnName, ButtonOperation anOperation, string aView, bool bTransaction)
        {
            AlfaButton button = new AlfaButton();
            button.Name = aBtnName;
            button.Id = aBtnName;
            button.Operation = anOperation;
            button.ApplyTo = "BaseInstance";
            button.View = aView;
            button.Transaction = bTransaction;
            return button;
        }

        private static void SetActionButton(PresentationEvent ev, AlfaButton aButton, AlfaReference aReference)
        {
            ev.Type = PresentationEventType.Action;
            ev.SetButton(aButton);
            ev.ActionInfo.Reference = aReference;
            ev.ActionInfo.View = aButton.View;
        }
        #endregion

        #region Toolbar and container
        private AlfaStrArray dragClasses = new AlfaStrArray();

        /// <summary>
        /// The caption shown in the object's toolbar; empty for none.
        /// </summary>
        public string ToolbarCaption { get; set; } = "";

        /// <summary>
        /// Buttons shown on the right side of the toolbar, beside the menu buttons; empty for none.
        /// </summary>
        public AlfaButtonArray ToolbarRightButtos { get; set; } = new AlfaButtonArray();

        /// <summary>
        /// The classes whose objects can be dragged from this object (set by selectors on their
        /// data sets and explorers); never null.
        /// </summary>
        public AlfaStrArray DragClasses
        {
            get { return dragClasses; }
            set { dragClasses = value ?? new AlfaStrArray(); }
        }

        /// <summary>
        /// The buttons of the running object that can be customized: its top-level toolbar
        /// buttons, including those added at run time.
        /// </summary>
        public virtual AlfaButtonArray CustomizedButtons
        {
            get { return rootButton != null && rootButton.MenuItems != null ? rootButton.MenuItems : new AlfaButtonArray(); }
        }

        /// <summary>
        /// Whether the toolbar is rendered: the object has one and it has buttons.
        /// </summary>
        public virtual bool ShowToolbar()
        {
            return HasToolBar;
        }

        /// <summary>
        /// Whether the caption bar is rendered; an object without definition has none.
        /// </summary>
        public virtual bool ShowCaptionBar()
        {
            return objDef != null && HasCaptionBar;
        }

        /// <summary>
        /// The client id of the element that holds the rendered object.
        /// </summary>
        public virtual string GetPresentationObjectContainerId()
        {
            return "cont_" + id;
        }

        /// <summary>
        /// A copy of the top-level toolbar buttons of aPO (the menu the toolbar factory splits into
        /// left and three-dots side); empty when it has none.
        /// </summary>
        public static AlfaButtonArray GetLeftMenuButtons(AlfaPresentationObject aPO)
        {
            AlfaButtonArray buttons = new AlfaButtonArray();
            if (aPO != null && aPO.rootButton != null && aPO.rootButton.MenuItems != null)
                buttons.AddRange(aPO.rootButton.MenuItems);
            return buttons;
        }

        /// <summary>
        /// Whether an element (chart item, diagram point ...) gets a navigation link: it must
        /// stand for an object, and either name its own view or the object must have a visible
        /// navigate button.
        /// </summary>
        public virtual bool CanNavigateToElement(AlfaReference aReference, string aView)
        {
            if (AlfaReference.IsNullOrEmpty(aReference))
                return false;
            if (!string.IsNullOrEmpty(aView))
                return true;
            AlfaButton nav = rootButton != null ? rootButton.FindButtonByName(PresentationEvent.DefaultNavigationButtonId) : null;
            return nav != null && nav.Visible && nav.Enabled;
        }

        /// <summary>
        /// The globals of aView or of one of their parents that hold a value for aKey (the nearest
        /// first); null when none does.
        /// </summary>
        public static AlfaGlobalVars GetGlobalsFromHierarchyByKey(AlfaView aView, string aKey)
        {
            for (AlfaGlobalVars g = aView != null ? aView.Globals : null; g != null; g = g.Parent)
            {
                if (g[aKey] != null)
                    return g;
            }
            return null;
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

        #region ADIF, data capture, instance values and web links
        private IDataCaptureManager dataCaptureManager;

        /// <summary>
        /// The data capture manager of the model source (created on first use through its code handler).
        /// </summary>
        public IDataCaptureManager DataCaptureManager
        {
            get
            {
                if (dataCaptureManager == null)
                    dataCaptureManager = DataCaptureManagerHelper.CreateDataCaptureManager(ms);
                return dataCaptureManager;
            }
        }

        /// <summary>
        /// Passes the object's base and context references to an ADIF run as the @BASE and @CONTEXT
        /// arguments; an empty reference is not passed, and an argument already given is kept.
        /// </summary>
        public virtual void FillADIFParameters(ADIF_Arguments anArguments)
        {
            if (anArguments == null)
                return;
            if (!AlfaReference.IsNullOrEmpty(BaseReference) && anArguments.UserArgs["@BASE"] == null)
                anArguments.UserArgs["@BASE"] = BaseReference.ToString();
            AlfaReference contextRef = ContextReference;
            if (!AlfaReference.IsNullOrEmpty(contextRef) && anArguments.UserArgs["@CONTEXT"] == null)
                anArguments.UserArgs["@CONTEXT"] = contextRef.ToString();
        }

        /// <summary>
        /// Puts every value of aValues (property name -> value text) into the instance; names the
        /// instance does not have are left out.
        /// </summary>
        public virtual void PutInstanceValues(AlfaInstance anInstance, AlfaNameValueCollection aValues)
        {
            if (anInstance == null || aValues == null)
                return;
            foreach (string key in aValues.AllKeys)
            {
                if (string.IsNullOrEmpty(key))
                    continue;
                anInstance.PutValue(key, aValues[key]);
            }
        }

        /// <summary>
        /// Collects the dynamic web links of the rows while the object is rescanned; null outside a rescan.
        /// </summary>
        public AlfaPresesntationWebLinksCollection WebLinksCollection { get; set; }

        /// <summary>
        /// Builds the web link buttons for the dynamic web links of the data set's rows; does nothing
        /// outside a rescan (see RescanObject).
        /// </summary>
        public virtual void ProcessDataSetWebLinks(AlfaDataSet aDataSet)
        {
            WebLinksCollection?.ProcessDataSetWebLinks(this, aDataSet);
        }

        /// <summary>
        /// The button that navigates to an instance: named like the default navigate button, opening
        /// the navigation view the class settings give for the instance's class (guided data view or
        /// object view). Its View is empty when the class names no such view; null without an instance.
        /// </summary>
        public static AlfaButton CreateDefaultNavigationButton(AlfaModelSource aMs, AlfaInstance anInstance)
        {
            if (aMs == null || anInstance == null)
                return null;
            (AlfaViewType viewType, string viewName) = aMs.Solution.GetClassNavigationView(anInstance.ClassAndStereotypeName);
            AlfaButton btn = new AlfaButton();
            btn.Name = PresentationEvent.DefaultNavigationButtonId;
            btn.Operation = ButtonOperation.Navigate;
            btn.View = string.IsNullOrEmpty(viewName) ? "" : AlfaObjectDef.CreateViewLink(viewType, viewName);
            return btn;
        }
        #endregion
            #region Selection, zoom, legend and print
        /// <summary>
        /// True when this object supplies the toolbar of the content-area item that hosts its
        /// view (set by the view handler that embeds it); false by default.
        /// </summary>
        public bool ToolbarProviderForCAItem { get; set; }

        /// <summary>
        /// Zoom state of graphical objects (factor, limits and step); a plain object keeps the
        /// default factor 1.
        /// </summary>
        protected Zoom zoom = new Zoom();

        /// <summary>
        /// The zoom of the object (the diagrams, matrix, Gantt and business graphics zoom it; the web
        /// controls read its Factor on any presentation object).
        /// </summary>
        public Zoom Zoom
        {
            get { return zoom; }
        }

        /// <summary>
        /// Runs the OnSelectionCommited script of the object once its selection has been set; the
        /// script gets the object as its only parameter. A blocked call or a missing script does
        /// nothing; a script failure is kept in the error state.
        /// </summary>
        public virtual void OnSelectionCommited()
        {
            if (BlockEventCalls)
                return;
            AlfaPOCodeHandler methodHandler = null;
            AlfaMethod method = null;
            GetCodeHandler(ref methodHandler, ref method, "OnSelectionCommited", "");

            if (methodHandler == null || methodHandler.CodeExecutor == null || method == null || method.MethodInfo == null)
                return;

            object[] parameters = new object[] { this };
            try
            {
                methodHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
            }
            catch (Exception e)
            {
                e = GetException(e);
                if (e is ActionEnableException)
                    throw e;
                errorState.SetError(e.Message);
            }
        }

        /// <summary>
        /// The script handler and method of aMethodType, looked up as by the four-argument form
        /// with the presentation definition's method of the same type.
        /// </summary>
        protected void GetCodeHandler(ref AlfaPOCodeHandler aCodeHandler, ref AlfaMethod aMethod, string aMethodType)
        {
            GetCodeHandler(ref aCodeHandler, ref aMethod, aMethodType, "");
        }

        /// <summary>
        /// Leaves the ADIF definition of aBtn in its Tag: a button whose XmlDef holds an
        /// ADIF_Button element (export or import by an ADIF scheme) gets that definition read into
        /// a new ADIF_Button. A Tag that already is an ADIF_Button is kept, and any other button
        /// is left unchanged.
        /// </summary>
        protected virtual void PreprocessADIFButton(AlfaButton aBtn)
        {
            if (aBtn == null || aBtn.Tag is ADIF_Button)
                return;
            string xmlDef = aBtn.XmlDef;
            if (string.IsNullOrEmpty(xmlDef) || xmlDef.IndexOf("<" + ADIF_Button.XMLTAG, StringComparison.Ordinal) < 0)
                return;
            ADIF_Button adifButton = new ADIF_Button();
            adifButton.ReadXml(xmlDef);
            aBtn.Tag = adifButton;
        }

        /// <summary>
        /// Replaces the object's legend by a new, empty one and returns it; the earlier legend is
        /// disposed.
        /// </summary>
        public virtual AlfaPOLegend CreateLegend()
        {
            if (legend != null)
                legend.Dispose();
            legend = new AlfaPOLegend(this);
            return legend;
        }

        /// <summary>
        /// Adds to the legend the colour rules of the data set: one rectangle for each distinct
        /// legend text that a cell of ds carries, in the cell's background colour (and its
        /// foreground colour as caption colour). Nothing is added when no cell has a legend text;
        /// the legend is created on the first entry.
        /// </summary>
        protected virtual void AddDefaultDataSetLegend(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            AlfaPOLegendGroup group = null;
            HashSet<string> added = new HashSet<string>();
            foreach (AlfaDataSetRow row in ds.TraverseAllRows())
            {
                if (row.Cells == null)
                    continue;
                foreach (AlfaDataSetCellInfo cell in row.Cells)
                {
                    if (cell == null || string.IsNullOrEmpty(cell.LegendText) || !added.Add(cell.LegendText))
                        continue;
                    if (group == null)
                    {
                        if (legend == null)
                            CreateLegend();
                        group = legend.CreateGroup();
                    }
                    AlfaPOLegendItem item = group.CreateRectangle(cell.LegendText, cell.BgColor, cell.BorderColor);
                    if (!cell.FgColor.IsEmpty)
                        item.CaptionForeColor = cell.FgColor;
                }
            }
        }

        /// <summary>
        /// The export button of the object's toolbar, or null while none has been created.
        /// </summary>
        public AlfaButton ExportButton
        {
            get { return expBtn; }
        }

        /// <summary>
        /// Takes the export button off the toolbar, for objects that cannot be exported.
        /// </summary>
        protected void RemoveExportButton()
        {
            if (expBtn == null)
                return;
            rootButton.RemoveChildButton(expBtn);
            expBtn = null;
        }

        /// <summary>
        /// The customization of the local view scheme for this object: that of its view when the
        /// scheme customizes the view, otherwise that of its presentation definition; null without
        /// a local view scheme or a customization.
        /// </summary>
        protected AlfaViewSchemeItem GetLocalViewSchemeCustomization()
        {
            if (localViewScheme == null)
                return null;
            if (view != null && view.ViewDef != null)
            {
                AlfaViewCstm viewCstm = localViewScheme.GetViewCustomization(view.ViewDef.Name, view.ViewDef.Type, true);
                if (viewCstm != null)
                    return viewCstm;
            }
            if (objDef != null)
                return localViewScheme.GetPresentationObjectCustomization(objDef.Name, true);
            return null;
        }

        /// <summary>
        /// Size of the drawn object in pixels: the size of its bitmap, or Size.Empty when the
        /// object draws none.
        /// </summary>
        public virtual Size PixelSize
        {
            get
            {
                using (Image img = GetBitmap())
                {
                    return img != null ? img.Size : Size.Empty;
                }
            }
        }

        /// <summary>
        /// Writes the object for printing as PNG files into aDirectory and returns their file
        /// names in page order. A plain object prints its bitmap as one page (aSize, aResolution
        /// and aScaling are used by the graphical objects that cut their drawing into pages);
        /// an object without a bitmap gives no file.
        /// </summary>
        public virtual AlfaStrArray GetDataForWebPrint(SizeF aSize, int aResolution, float aScaling, string aDirectory)
        {
            AlfaStrArray images = new AlfaStrArray();
            using (Image img = GetBitmap())
            {
                if (img == null)
                    return images;
                string imageName = AlfaGuid.New() + "_1.PNG";
                img.Save(aDirectory + imageName, System.Drawing.Imaging.ImageFormat.Png);
                images.Add(imageName);
            }
            return images;
        }
        #endregion

        #region Standard buttons
        /// <summary>
        /// Writes the pictures of this object as temp files (see AddPictureFile); created on
        /// first use, released in Dispose.
        /// </summary>
        private TempBinFileHashHelper _binFileHashHelper;

        /// <summary>
        /// Adds the standard Collaborate button to the toolbar (once); it opens the collaboration
        /// of the object's view. Objects that must not offer it override this with an empty body.
        /// </summary>
        protected virtual void AddCollaborationButton()
        {
            if (rootButton.FindButtonByName("Collaborate") != null)
                return;
            var btn = rootButton.CreateChildButton();
            btn.IsStandard = true;
            btn.Operation = ButtonOperation.Collaborate;
            btn.Name = "Collaborate";
            btn.Caption = AlfaCore.Tr.Translate("Collaborate");
            btn.Hint = AlfaCore.Tr.Translate("Open the collaboration on the current view");
            btn.Location = ButtonLocation.MainToolbar;
        }

        /// <summary>
        /// Rebuilds the object-association buttons of the definition: the groups and items made
        /// by an earlier call (named AlfaObjectAssociations...) are removed, then the current
        /// association types are added again, so repeated calls leave one set.
        /// </summary>
        protected void AddObjectAssociationsButton()
        {
            if (objDef == null)
                return;
            objDef.Buttons.RemoveAll(b => b != null && b.Name != null && b.Name.StartsWith("AlfaObjectAssociations", StringComparison.Ordinal));
            CreateObjectAssociationsSubMenu();
        }
        #endregion

        #region Button filter, data quality and client settings
        /// <summary>
        /// True when the object shows the data quality of a data workbench (set by its view
        /// handler); the Excel export then writes the data-quality columns.
        /// </summary>
        public bool IsDataQualityView { get; set; }

        /// <summary>
        /// Hides, below aRoot and at every depth, the buttons this object should not show
        /// (ShouldShowButton); the other buttons keep their visibility.
        /// </summary>
        public void FilterButtons(AlfaButton aRoot)
        {
            if (aRoot == null || aRoot.MenuItems == null)
                return;
            foreach (AlfaButton btn in aRoot.MenuItems)
            {
                if (!ShouldShowButton(btn))
                    btn.Visible = false;
                FilterButtons(btn);
            }
        }

        /// <summary>
        /// Stores a client-side setting of aPO for the current user in the presentation-object
        /// configuration table, under the object's hash key and aKey.
        /// </summary>
        public static void WriteClientSettingsToDb(AlfaPresentationObject aPO, string aKey, string aValue)
        {
            AlfaModelSource aMS = aPO.ModelSource;
            aMS.POConfigurationManager.WriteToDB(aMS.User.Name, CreateHashKey(aPO, "ClientSettings"), aKey, aValue ?? "");
        }

        /// <summary>
        /// The client-side setting of aPO stored under aKey for the current user; "" when there
        /// is none.
        /// </summary>
        public static string ReadClientSettingsFromDb(AlfaPresentationObject aPO, string aKey)
        {
            AlfaModelSource aMS = aPO.ModelSource;
            return aMS.POConfigurationManager.ReadFromDB(aMS.User.Name, CreateHashKey(aPO, "ClientSettings"), aKey);
        }
        #endregion

        #region Button actions
        /// <summary>
        /// Runs the action definitions of the button of anInfo (AlfaButton.ActionDefs) in their
        /// order, on the objects the operation applies to (anInfo.RefBlock, set by the caller).
        /// Each Action element names the script event it runs by its Method attribute (by its
        /// text when it has none); the event gets the action as its extra argument. An action
        /// naming no event is passed over; a failing one stops the operation.
        /// </summary>
        protected virtual void ExecuteButtonAction(AlfaActionInfo anInfo)
        {
            if (anInfo == null || anInfo.Button == null)
                return;
            foreach (ButtonAction action in anInfo.Button.ActionDefs)
            {
                string methodType = action.GetAttribute("Method");
                if (methodType == "")
                    methodType = action.Text.Trim();
                if (methodType == "")
                    continue;
                if (!ExecuteActionEvent(methodType, anInfo, action))
                    ThrowNewException();
            }
        }
        #endregion

        #region ADIF log
        /// <summary>
        /// Puts the log of the selected ADIF session into ev.Message, for the presentation manager
        /// to hand out as a file. A selected event bus entry gives the logs of the sessions it
        /// started, one after the other. Without a selection or a log the message stays empty, and
        /// the manager then shows that there is no log.
        /// </summary>
        protected virtual void ShowADIFLog(PresentationEvent ev)
        {
            ev.Message = "";
            AlfaRefArray selection = GetSelection();
            if (selection == null || selection.Count == 0 || AlfaReference.IsNullOrEmpty(selection[0]))
                return;

            AlfaReference selectedRef = selection[0];
            AlfaClass sessionClass = ms.FindClassByName(ADIF_Process.SESSION_CLASS);
            if (sessionClass == null)
                return;

            string refStr = AlfaSql.GetSqlString(selectedRef.ToString());
            AlfaClass eventBusClass = ms.FindClassByName("ALFA_EVENT_BUS");
            // An event bus entry is linked to its sessions through their EVENT column.
            string where = eventBusClass != null && selectedRef.ClassId == eventBusClass.Id
                ? " WHERE EVENT = '" + refStr + "'"
                : " WHERE REFSTR = '" + refStr + "'";
            AlfaDataSet ds = ms.GetDataSetSql(new AlfaNativeSql("SELECT LOG FROM " + sessionClass.DBTableName + where + " ORDER BY START_TIME"));
            if (ds == null)
                return;

            StringBuilder log = new StringBuilder();
            for (int i = 0; i < ds.Count; i++)
            {
                string sessionLog = ds.GetString(i, "LOG");
                if (string.IsNullOrEmpty(sessionLog))
                    continue;
                if (log.Length > 0)
                    log.AppendLine();
                log.Append(sessionLog);
            }
            ev.Message = log.ToString();
        }
        #endregion

        #region SVG
        /// <summary>
        /// The object drawn as SVG of aSize (a legend that renders as SVG embeds it): the bitmap of
        /// GetBitmap, scaled to fit aSize with its proportions kept and centred. The picture is
        /// registered with anInfo (as a document image), which gives it its URL name; without
        /// render info it is embedded as data. bFullSvg: the whole svg element, else only its
        /// content. An object without a bitmap gives an empty drawing.
        /// </summary>
        public virtual string GetSvgText(Size aSize, NodeImageRenderInfo anInfo, bool bFullSvg)
        {
            Image bitmap = GetBitmap();
            Size size = aSize;
            if (size.Width <= 0 || size.Height <= 0)
                size = bitmap != null ? bitmap.Size : new Size(1, 1);

            using (Html5SvgGraphics g = new Html5SvgGraphics(size.Width, size.Height))
            {
                g.ImageRenderInfo = anInfo;
                g.StartElementContent();
                if (bitmap != null && bitmap.Width > 0 && bitmap.Height > 0)
                {
                    double scale = Math.Min((double)size.Width / bitmap.Width, (double)size.Height / bitmap.Height);
                    int w = Math.Max(1, (int)Math.Round(bitmap.Width * scale));
                    int h = Math.Max(1, (int)Math.Round(bitmap.Height * scale));
                    Rectangle dest = new Rectangle((size.Width - w) / 2, (size.Height - h) / 2, w, h);

                    NodeImage image = new NodeImage(NodeImage.ImageType.DocImage, "po_" + id + "_" + Guid.NewGuid().ToString("N") + ".png");
                    image.Image = bitmap;
                    image.CreateReferenceFileName();
                    g.DrawImage(image, dest, new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                }
                string content = g.EndElementContent();
                return bFullSvg ? g.CreateFullSvgContent(content) : content;
            }
        }
        #endregion

        #region Original context
        /// <summary>
        /// View and control of the host that SetOriginalContext replaced, one entry per nested
        /// call; RemoveOriginalContext puts them back.
        /// </summary>
        private Stack<KeyValuePair<AlfaView, AlfaControl>> hostContexts;

        /// <summary>
        /// Before a script runs: an included view's object (see CreatorView) points View and Control
        /// back to the view and control it was created in, the ones whose script handler
        /// GetCodeHandler finds first, so the script sees the object in the context it was defined
        /// for. Objects without a creator view keep their view and control. Every call must be
        /// matched by RemoveOriginalContext (in a finally block).
        /// </summary>
        protected void SetOriginalContext()
        {
            if (hostContexts == null)
                hostContexts = new Stack<KeyValuePair<AlfaView, AlfaControl>>();
            hostContexts.Push(new KeyValuePair<AlfaView, AlfaControl>(view, control));
            if (_creatorView != null)
            {
                view = _creatorView;
                if (_creatorControl != null)
                    control = _creatorControl;
            }
        }

        /// <summary>
        /// After the script: restores the host view and control that the matching
        /// SetOriginalContext call replaced.
        /// </summary>
        protected void RemoveOriginalContext()
        {
            if (hostContexts == null || hostContexts.Count == 0)
                return;
            KeyValuePair<AlfaView, AlfaControl> host = hostContexts.Pop();
            view = host.Key;
            control = host.Value;
        }
        #endregion

        /// <summary>
        /// Interval the client waits between AsyncOperationPoll events of this object's
        /// asynchronous operations. TimeSpan.Zero lets the caller use its default interval;
        /// objects that run such operations override it.
        /// </summary>
        public virtual TimeSpan GetAsyncOperationWaitTime()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Set by objects that open editor dialogs for their own commands and take up the event
        /// again after the editor closes (ExecuteAfterEditEvent); false for a plain object.
        /// </summary>
        protected bool bHandleAfterEditEvent;

        public bool HandleAfterEditEvent => bHandleAfterEditEvent;

        #region Content-area item buttons
        /// <summary>
        /// The presentation object whose toolbar stands for this one when this one has none
        /// (HasToolBar false); an export bar names its view. Inferred from its callers.
        /// </summary>
        public AlfaPresentationObject DelegatingToolbarOwner { get; set; }

        /// <summary>
        /// Name of the button that stands in the toolbar of a presentation object rendered as a
        /// content-area item for the item itself (its default menu).
        /// </summary>
        public const string CAItemDefaultMenuButtonName = "CAItemDefaultMenu";

        /// <summary>
        /// True when aBtn is the default menu button of a content-area item, or one of its entries.
        /// Inferred from the callers: such a button is always enabled (IsButtonEnabled) and is the
        /// only Link button a business graphic shows (ShouldShowButton).
        /// </summary>
        public bool IsCAItemDefaultMenuButton(AlfaButton aBtn)
        {
            for (AlfaButton btn = aBtn; btn != null; btn = btn.Parent)
            {
                if (btn.Name == CAItemDefaultMenuButtonName && btn.Operation == ButtonOperation.Link)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Prepares the toolbars of the presentation objects of itemView for rendering as the item
        /// caItemButton of the content area contentArea: an earlier default menu is dropped, a new
        /// one (a Link button named after the item, holding copies of the item button's entries) is
        /// added on the right, and the buttons the object should not show are hidden. Inferred from
        /// the callers (dummy and toolbar-providing objects of content-area items), ShouldShowButton
        /// and IsButtonEnabled.
        /// </summary>
        public static void AdjustPresentationButtonsObjectForRenderingInCAItem(AlfaObjectView contentArea, AlfaView itemView, AlfaButton caItemButton)
        {
            if (itemView == null || caItemButton == null)
                return;
            if (itemView.HostingContentArea == null)
                itemView.HostingContentArea = contentArea;
            foreach (AlfaPresentationObject po in GetPresentationObjects(itemView))
            {
                po.RemoveCAItemDefaultMenuButtons();
                AlfaButton menuBtn = po.rootButton.CreateChildButton();
                menuBtn.IsStandard = true;
                menuBtn.DisableInShowMode = false;
                menuBtn.Operation = ButtonOperation.Link;
                menuBtn.Name = CAItemDefaultMenuButtonName;
                menuBtn.Id = po.Id + "_" + CAItemDefaultMenuButtonName;
                menuBtn.Caption = caItemButton.Caption;
                menuBtn.Hint = caItemButton.Hint;
                menuBtn.View = caItemButton.View;
                menuBtn.OperationInfo = caItemButton.Id;
                menuBtn.Location = ButtonLocation.MoreGroup;
                foreach (AlfaButton itemEntry in caItemButton.MenuItems)
                    menuBtn.CreateChildButton(itemEntry);
                po.FilterButtons(po.rootButton);
            }
        }

        /// <summary>
        /// Prepares the toolbars of the presentation objects of aView for rendering in an editor,
        /// where the view is not an item of a content area: the content-area item default menus are
        /// dropped and the buttons each object should not show are hidden. Inferred from the caller
        /// (the editor start, before the dialog model is made) and from the content-area variant.
        /// </summary>
        public static void AdjustPresentationButtonsForRenderingInEditor(AlfaView aView)
        {
            if (aView == null)
                return;
            foreach (AlfaPresentationObject po in GetPresentationObjects(aView))
            {
                po.RemoveCAItemDefaultMenuButtons();
                po.FilterButtons(po.rootButton);
            }
        }

        /// <summary>
        /// The presentation objects of the controls of aView, at every depth, each once.
        /// </summary>
        private static List<AlfaPresentationObject> GetPresentationObjects(AlfaView aView)
        {
            var result = new List<AlfaPresentationObject>();
            foreach (AlfaControl control in aView.TraverseControls())
            {
                AlfaPresentationObject po = control.PresentationObject;
                if (po != null && !result.Contains(po))
                    result.Add(po);
            }
            return result;
        }

        /// <summary>
        /// Removes the content-area item default menu buttons from this object's toolbar.
        /// </summary>
        private void RemoveCAItemDefaultMenuButtons()
        {
            if (rootButton == null || rootButton.MenuItems == null)
                return;
            for (int i = rootButton.MenuItems.Count - 1; i >= 0; i--)
            {
                AlfaButton btn = rootButton.MenuItems[i];
                if (btn.Name == CAItemDefaultMenuButtonName && btn.Operation == ButtonOperation.Link)
                    rootButton.MenuItems.RemoveAt(i);
            }
        }
        #endregion
    }
}
