using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using QuanoLix;

using AlfaCore;
using AlfaCore.DataQuality;
using AlfaCore.UIThemes.Models;
using ObdaLix;

using Microsoft.Extensions.DependencyInjection;

using PrideRen.Model;
using Microsoft.Extensions.DependencyInjection.Extensions;
using PrideRen.SubViews;
using Microsoft.AspNetCore.Hosting;

namespace PrideRen
{
	/// <summary>
	/// A view is used for displaying the information about one instance. It is used in an AlfaViewFrame and a view frame is used by an AlfaWorkbench.
	/// There are several view mode as browse, normal and edit.
	/// </summary>
	public partial class AlfaView : AlfaPresentationObject, IAlfaView
	{
		public XmlDocument XmlDocumentTrToPrimary;
		private bool bInstanceChanged = true;
		private AlfaControlArray controls = new AlfaControlArray();
		private bool bCheckUniqueKey = true;
		private string confirmMessage = "";
		private Stack stack = new Stack();
		private AlfaViewDef viewDef;
		private AlfaControl curControl = null;
		private bool bChanged;
		private bool bViewChanged;
		private AlfaViewType viewType = AlfaViewType.None;
		private string helpFile = "";
		private string customHelpFile = "";
		private string automatedHelpFile = "";
		private bool bHasHeader;
		private string subCaption = "";
		private AlfaButton navigator;
		private string comments = "";
		private string contextArgs = "";
		private int headerHeight = -1;
		private AlfaViewBuildState buildState;
		private int width = 0;
		private int height = 0;
		private string formatStr = "";
		private AlfaNameObjectCollection webData = new AlfaNameObjectCollection();
		private AlfaRefImageArray baseReferences = new AlfaRefImageArray();
		private AlfaDataSet tabDataSet = null;
		private bool bShowTabNavigator = false;
		private bool bCreateErrorView = true;
		private object explorer = null;
		private AlfaWorkflowStep workflowStep = null;
		private AlfaWizardStep wizardStep = null;
		private string staticHeaderHtml = "";
		private AlfaHashTable cntxValueHash = new AlfaHashTable();
		private AlfaHashTable externalValueHash = null;
		private AlfaObjectView objectView = null;
		private AlfaReference originalBaseRef = AlfaReference.Empty;
		private AlfaInstance baseInstance = null;
		private string stereotypeName = "";
		protected int rtTabIndex;
		private bool bShowDeveloperInfo = true;
		private bool bIgnoreUserInput = false;
		private ViewCreationInfo creationInfo = new ViewCreationInfo();
		private List<ChangedAutoTrProps> changedTrProps = new List<ChangedAutoTrProps>();
		private Dictionary<string, string> noAutoTranslatableProps = new Dictionary<string, string>();
		private AlfaView primaryView = null;
		private SolutionOptions solutionOptions = null;
		private List<SecondaryView> secondaryViews = new List<SecondaryView>();
		private bool _bUseCapturedContext;
		private ReportChartViewsSupport chartViewsSupport;
		private readonly Lazy<PrideRen.AlfaViewRelatedClasses.IAssociatedObjectPropertiesService> _associatedObjectPropertiesService;
		public const string LocalVarsCurrentPageKey = "localvarscurrentpagekey";
		public bool checkAutoTrOnClose = true;
		private readonly System.Threading.SemaphoreSlim _finalizerForContentAreaLock = new System.Threading.SemaphoreSlim(1, 1);
        private bool _finalizedViewCreationForContentArea = false;

		private AlfaViewType GetViewTypeFromViewEntry(AlfaViewEntry viewEntry)
		{
			if (viewEntry == null)
				return default(AlfaViewType);

			// Entry types with no mapping give the default view type, just like a null entry.
			if (_viewEntryTypeToViewTypeMap.TryGetValue(viewEntry.Type, out AlfaViewType mappedType))
				return mappedType;

			return default(AlfaViewType);
		}

		private static AlfaView CreateViewForPreviewImage(AlfaViewEntry viewEntry, AlfaModelSource ms, string parentViewName, string viewId)
		{
			AlfaViewDef previewViewDef = new AlfaViewDef { Name = "prev_image_" + parentViewName };
			PanelDef panel = new PanelDef { Name = "p", StackedLayout = false, Dock = AlfaDockingType.Fill.ToString() };
			previewViewDef.Controls.Add(panel);

			string picture = viewEntry.PreviewImage;
			AlfaControlDef iconDef = new AlfaControlDef
			{
				Name = "pi",
				Type = "Icon",
				SubType = ms.IconManager.GetControlSubType(picture),
				Picture = picture,
				IconBehaviour =
				{
					BehaviourType = IconControlBehaviour.Type.Relative,
					MainDimention = IconControlBehaviour.Dimention.Width,
					PercentOfContainer = 60
				}
			};

			AlfaReference themeRef = ms.User.GetCurrentUIThemeReference(ms);
			IList<EffectiveUIStyleAttribute> styleAttributes = ms.ThemeManager.GetCurrentStyle(themeRef, viewEntry.StyleGroup, viewEntry.Style);
			if (styleAttributes != null && styleAttributes.Count > 0)
			{
				string colorValue = styleAttributes[0].Value.Trim();
				// The first style attribute is used as the icon background. A value starting with
				// "#" is read as an HTML colour and anything else as a named colour.
				iconDef.BgColor = colorValue.StartsWith("#") ? ColorTranslator.FromHtml(colorValue) : Color.FromName(colorValue);
			}
			panel.Controls.Add(iconDef);

			AlfaView previewView = new AlfaView(ms, previewViewDef, viewId);
			previewView.InitWithoutGetData();
			previewView.CompleteInit();
			return previewView;
		}

		internal PrideRen.AlfaViewRelatedClasses.IAssociatedObjectPropertiesService AssociatedObjectsSupportService => _associatedObjectPropertiesService.Value;

        public HostingContentAreaItemTypes HostingContentAreaItemType { get; set; }
		public AlfaButton HostingContentAreaItemButton { get; set; }
		public AlfaObjectView HostingContentArea { get; set; }
		public bool HostedByWizardOrEditor { get; set; }
		public SubView HostingSubView { get; set; }
		public DataQuality ViolatedDataQualityRules { get; set; }

		public SolutionOptions GetSolutionOptions()
		{
			//
			//	Lazy load solution options, only when needed:
			//
			if (solutionOptions == null)
				solutionOptions = SolutionOptionsManager.GetOptions(ModelSource.Context);

			return solutionOptions;
		}


		/// <summary>
		/// Public visible properties
		/// </summary>

		public bool SplitOffFilter { get; set; } = true;

		public string ConfigName { get; set; } = string.Empty;
		public List<ChangedAutoTrProps> ChangedTrProps
		{
			get { return changedTrProps; }
			set { changedTrProps = value; }
		}

		public Dictionary<string, string> NoAutoTranslatableProps
		{
			get { return noAutoTranslatableProps; }
			set { noAutoTranslatableProps = value; }
		}

		public AlfaControlSubmitMessage CurrentSubmitMessage { get; } = new AlfaControlSubmitMessage();

		/// <summary>
		/// If the name of the view definition is used to create the view, this is the URI-style path to the view definition.
		/// Used for e.g. identifying "Back" targets in the ViewFrame.
		/// </summary>
		public string OptionalGuidedDataView { get; set; } = "";

		public AlfaControl SelectedControl { get; set; }
        public bool PersistWhenAmbianceRefreshed { get; set; }

        public AlfaView(AlfaModelSource aMS, string anId) : base()
		{
			id = anId;
			ms = aMS;
			codeHandler = new AlfaPOCodeHandler(this);

			_associatedObjectPropertiesService = new Lazy<AlfaViewRelatedClasses.IAssociatedObjectPropertiesService>(
				() => aMS.ServiceProvider.GetRequiredService<AlfaViewRelatedClasses.IAssociatedObjectPropertiesService>());

		}

		internal AlfaView(AlfaModelSource aMS, string anId, bool bUseCapturedContext)
			: this(aMS, anId)
		{
            _bUseCapturedContext = bUseCapturedContext;    
		}

		public AlfaView(AlfaModelSource aMS, AlfaViewDef aViewDef, string anId) : this(aMS, anId)
		{
			objDef = aViewDef;
			viewDef = aViewDef;
			Caption = Tr.TranslateMM(aViewDef.Caption);
			if (aViewDef.StandardHelpVisible)
				helpFile = aViewDef.HelpFile;
			else helpFile = "";
			customHelpFile = aViewDef.CustomHelpIndex;
			automatedHelpFile = aViewDef.AutomatedHelpIndex;
			headerHeight = aViewDef.HeaderHeight;
			width = aViewDef.Width;
			height = aViewDef.Height;
			//Set IsCustomizable to false for GuidePages, so they cannot be edited by the Terminal.
			if (aViewDef.IsGuidePageView)
				ViewDef.IsCustomizable = false;

			// Edit definitions are marked as editors. Every other type keeps None.
			if (aViewDef.Type == AlfaViewDef.Types.InstanceEditor)
				viewType = AlfaViewType.Editor;

			SetHelpFile();
			SetCustomHelpFile();
			SetAutomatedHelpFile();

			CreateControls();
		}

        public bool IsObjectView
		{
			get { return objectView != null; }
		}

		public AlfaObjectView ObjectView
		{
			get { return objectView; }
			set { objectView = value; }
		}

		public ViewCreationInfo CreationInfo
		{
			get { return creationInfo; }
			set { creationInfo = value; }
		}

		public int RuntimeTabIndex
		{
			get { return rtTabIndex; }
			set { rtTabIndex = value; }
		}

		/// <summary>
		/// Used when executing a view as a guided data view to set what infromation was input in offline mode.
		/// </summary>
		public OfflineExecutionStateManager.OfflineExecutionInformation OfflineExecutionInfo { get; set; }

		protected void SetHelpFile()
		{
			string helpFileDefStr = viewDef.HelpFile;
			string helpIndex = viewDef.HelpIndex;

			if (viewDef.StandardHelpVisible)
			{
				// The help file is rebuilt only when a file or an index is set. Otherwise the
				// value from the constructor stays, which is empty when standard help is hidden.
				if (helpFileDefStr.Trim() != "" || helpIndex.Trim() != "")
				{
					helpFile = AlfaHelpManager.GetHelpFile(ms, helpFileDefStr, helpIndex);
				}
			}
		}

		/// <summary>
		/// Used when opening a new window (ex. Popup with close) based on an existing view def (view).
		/// In that case the help inde gets set dynamically - in a separate web tier call, while the view gets created upon
		/// each user input request. Hence we need to refresh the help link upon each user request.
		/// </summary>
		/// <param name="aHelpIndex"></param>
		public void SetDynamicHelpIndex(string aHelpIndex)
		{
			this.viewDef.HelpIndex = aHelpIndex;
			SetHelpFile();
		}

		protected void SetCustomHelpFile()
		{
			string helpIndex = viewDef.CustomHelpIndex;

			helpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, helpIndex);

			// Only absolute, well-formed URLs are kept. Anything else, including an empty result,
			// clears the link so no broken help link is shown.
			if (!string.IsNullOrEmpty(helpIndex) && Uri.IsWellFormedUriString(helpIndex, UriKind.Absolute))
			{
				customHelpFile = helpIndex;
			}
			else
			{
				customHelpFile = "";
			}
		}

		public static string GetPrefixForViewName(AlfaViewType aType)
		{
			return aType.ToString() + ":";
		}

		public static bool IsStartDashboardView(string aViewName)
		{
			return aViewName.ToUpperInvariant() == "BMK_DGRM_START";
		}

		protected void SetAutomatedHelpFile()
		{
			string helpIndex = viewDef.AutomatedHelpIndex;

			helpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, helpIndex);

			if (!string.IsNullOrEmpty(helpIndex) && Uri.IsWellFormedUriString(helpIndex, UriKind.Absolute))
			{
				automatedHelpFile = helpIndex;
			}
			else
			{
				automatedHelpFile = "";
			}
		}

		public AlfaHashTable ExternalValueHash
		{
			get { return externalValueHash; }
			set
			{
				if (value == null)
					externalValueHash = null;
				else
					externalValueHash = value.GetCopy();
			}
		}

		public static string MandatoryHint
		{
			get
			{
				return Tr.Translate("This field is mandatory.");
			}
		}

		public AlfaViewBuildState BuildState
		{
			get { return buildState; }
		}

		public bool ShowTabNavigator
		{
			get { return bShowTabNavigator; }
			set { bShowTabNavigator = value; }
		}

		public AlfaReference OriginalBaseReference
		{
			get { return originalBaseRef; }
			set { originalBaseRef = value; }
		}

		public string StereotypeName
		{
			get { return stereotypeName; }
		}

		public object Explorer
		{
			get { return explorer; }
			set { explorer = value; }
		}

		public bool ShowDeveloperInfo
		{
			get { return bShowDeveloperInfo; }
			set { bShowDeveloperInfo = value; }
		}

		public AlfaWorkflowStep WorkflowStep
		{
			get { return workflowStep; }
			set { workflowStep = value; }
		}

		public AlfaWizardStep WizardStep
		{
			get { return wizardStep; }
			set { wizardStep = value; }
		}

		/// <summary>
		/// View height in pixels (the exact dimensions depend on Dock property and OpenStyle property of the View Action).
		/// </summary>
		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		/// <summary>
		/// View width in pixels (the exact dimensions depend on Dock property and OpenStyle property of the View Action).
		/// </summary>
		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		/// <summary>
		/// Height of the view header region, as percent of the total view height, if the type of the view is a two-tier 
		/// TabHeader. This property configures the height of the header area in the two-tier view.
		/// </summary>
		public int HeaderHeight
		{
			get { return headerHeight; }
			set { headerHeight = value; }
		}

		public AlfaHashTable ContextValueHash
		{
			get { return cntxValueHash; }
			set
			{
				if (value == null)
					cntxValueHash = null;
				else
					cntxValueHash = value.GetCopy();
			}
		}

		public AlfaDataSet TabDataSet
		{
			get { return tabDataSet; }
			set { tabDataSet = value; }
		}

		/// <summary>
		/// HTML code used for picture or text in the header area. This code is executed every time the view 
		/// is prepared and the code must create the final HTML code.
		/// </summary>
		public string StaticHeaderHtml
		{
			get { return staticHeaderHtml; }
			set { staticHeaderHtml = value; }
		}

		public string FormatString
		{
			get { return formatStr; }
			set { formatStr = value; }
		}

		public string ContextArgs
		{
			get { return contextArgs; }
			set { contextArgs = value; }
		}

		public bool CreateErrorView
		{
			get { return bCreateErrorView; }
			set { bCreateErrorView = value; }
		}

		public bool IsMultiEditor
		{
			get {
				// The view counts as a multi-editor once at least one base reference has been
				// added.
				if (baseReferences.Count > 0)
					return true;
				return false;
			}
		}

		public bool IsEditor 
		{
			get {
				if (ViewDef.Type == AlfaViewDef.Types.InstanceEditor)
					return true;
				return false;
			}
		}

		public bool IsDataWorkbench
		{
			get
			{
				return viewDef != null && viewDef.OwnerTag is PrideRen.DataWorkbench.AlfaDataWorkbench;
			}
		}

		/// <summary>
		/// Is this view based on a Def tagged as Guide Page
		/// </summary>
		public bool IsGuidePageView
		{ 
			get { return IsGuidePageViewDef(viewDef); }
		}

		/// <summary>
		/// Check if the specified ViewDef is a Guide Page
		/// </summary>
		/// <param name="aDef">ViewDef</param>
		/// <returns>True is this is a Guide Page ViewDef, false otherwise</returns>
		public static bool IsGuidePageViewDef(AlfaViewDef aDef)
		{
			return aDef != null && aDef.IsGuidePageView;
		}

        public AlfaNameObjectCollection WebData
		{
			get { return webData; }
		}

		public override void SetBaseReference(AlfaReference aRef)
		{
			this.baseReference = aRef;
			this.originalBaseRef = aRef;
			if (!aRef.IsEmpty)
			{
				// The stereotype name is updated only when the reference resolves to an instance.
				// An empty or unresolved reference leaves the previous name in place. Every
				// control, including nested ones, gets the same reference.
				baseInstance = GetActualInstance(aRef);
				if (baseInstance != null)
					stereotypeName = baseInstance.ClassAndStereotypeName;
			}

			AlfaControlArray ctrls = GetAllControls();
			for (int i = 0; i < ctrls.Count; i++)
			{
				ctrls[i].SetBaseReference(aRef);
			}
		}

		/// <summary>
		/// Used in Customize Mode in Terminal when there is no instance in a view.
		/// We create a transient instance withing the current modelsource.
		/// Stateless client: Called from the Terminal.
		/// </summary>
		/// <param name="aClassName"></param>
		public void CreateBaseInstanceForCustomize(string aClassName)
		{
			if (!String.IsNullOrWhiteSpace(aClassName))
			{
				//
				//	This is needed when we optain the Stereotype from the class name.
				//
				string stereotype = "";
				aClassName = AlfaClass.ParseClassName(aClassName, ref stereotype);

				//
				//	Class name parameter (aClassName) is optional and can be retrieved at this point by the inspector
				//	for this view. We should not assume it to be present:
				//
				AlfaClass cls = ms.FindClassByName(aClassName);
				// An unknown class aborts with an exception. An empty or whitespace name does
				// nothing at all.
				if (cls == null) throw new AlfaModelSourceException(AlfaCoreErrors.TEMPLATE_CLASS_NO_CLASS_DEFINITION);

				var baseInst = ms.CreateTmpInstance(cls);
				//
				//	Parse the stereotype out of the class name, so we can create the instance
				//	using this stereotype, not the original class.
				//
				if (!String.IsNullOrWhiteSpace(stereotype))
				{
					//
					//	Set the type based on the stereotype:
					//
					baseInst.PutValue("Stereotype", stereotype);
				}
				baseReference = baseInst.Reference;
				this.baseInstance = baseInst;
			}
		}

		public AlfaRefImageArray BaseReferences
		{
			get { return baseReferences; }
			set { baseReferences = value; }
		}

		/// <summary>
		/// Base instance of this view
		/// </summary>
		public AlfaInstance BaseInstance {
			get { return baseInstance; }
		}

		public void SetViewDef(AlfaViewDef aViewDef)
		{
			// Only views outside a content area get a fresh runtime id, for example "ViewA_37"
			// built from the definition's runtime id and the next counter value. Hosted views keep
			// their id, because embedded ids are derived from it.
			if (HostingContentAreaItemType == HostingContentAreaItemTypes.NotApplicableType) //if dashboard 
				id = aViewDef.RunTimeIdStr + '_' + AlfaViewManager.GetNextRuntimeID().ToString(CultureInfo.InvariantCulture);
		

			webData.Clear();
			
			curControl = null;
			bInstanceChanged = true;
			bChanged = false;
			bCheckUniqueKey = true;
			tabDataSet = null;
			objDef = aViewDef;
			viewDef = aViewDef;
			headerHeight = aViewDef.HeaderHeight;
			width = aViewDef.Width;
			height = aViewDef.Height;

			SetHelpFile();
			SetCustomHelpFile();
			SetAutomatedHelpFile();

			// Old controls are cleared before the clear button is added and the controls are
			// rebuilt, so no control from the previous definition keeps its id slot.
			controls.Clear();

			AddClearAllButtonIfNeeded(aViewDef);

			CreateControls();
		}

		private void AddClearAllButtonIfNeeded(AlfaViewDef aViewDef)
		{
			// The workspace definition and definitions that already hold the clear panel are
			// skipped. Because the panel is added to the definition itself, a second SetViewDef
			// with the same definition cannot add it twice.
			if (aViewDef.Name == "workspace_view_def")
			{
				return;
			}

			const string panelClearName = "_panelClear_";
			if (aViewDef.FindControl(panelClearName) != null)
			{
				return;
			}

			if (aViewDef.Type == AlfaViewDef.Types.None)
			{
				bool bGlobalFilter = true;

				IEnumerable<AlfaControlDef> tmp = aViewDef.TraverseControlDefs();
				foreach (var item in tmp)
				{
					// A definition in which every control is docked counts as a global filter and
					// gets no button here. One undocked control ("None") is enough to go on.
					if (item.Dock == "None")
					{
						bGlobalFilter = false;
						break;
					}
				}

				if (bGlobalFilter) return;

				bool showClearButton = false;

				foreach (var item in tmp)
				{
					// A button is added only if there is at least one filter control other than
					// static text and at least one control allows its value to be cleared.
					if (AlfaViewDef.IsFilterControl(item.Type) && (item.Type != "StaticText"))
					{
						showClearButton = true;
						break;
					}
				}

				if (!tmp.Any(c=> c.AllowClearValue))
					showClearButton = false;

				if (!showClearButton) return;

				// The service is resolved but not used further here. GetRequiredService throws if
				// it is not registered.
				var subviewFactory = ModelSource.ServiceProvider.GetRequiredService<ContentAreaGlobalFilterSubviewFactory>();

				var addButton = new PanelDef();
				addButton.StackedLayout = true;
				addButton.Type = "Panel";
				addButton.Name = panelClearName;
				addButton.Dock = "Top";

				var btn = CreateClearAllButton();

				addButton.Controls.Add(btn);
				aViewDef.Controls.Add(addButton);
			}
		}

		internal static AlfaControlDef CreateClearAllButton()
		{
			var btn = new AlfaControlDef();
			btn.Type = "Button";
			btn.SubType = "ClearAll";
			btn.Submit = true;
			btn.Caption = Tr.Translate("Clear All");
			btn.AutoSize = true;
			btn.Name = ContentAreaGlobalFilterSubview.ClearFilterButtonName;
			return btn;
		}

		internal void SetView(AlfaView aView)
		{
			id = aView.Id;

			curControl = null;
			bInstanceChanged = true;
			bChanged = false;
			bCheckUniqueKey = true;

			bHasHeader = aView.HasHeader;
			navigator = aView.navigator;
			bShowTabNavigator = aView.ShowTabNavigator;

			helpFile = aView.helpFile;
			formatStr = aView.formatStr;

			Caption = aView.Caption;
			subCaption = aView.subCaption;
			stereotypeName = aView.stereotypeName;

			bShowMode = aView.bShowMode;
			viewMode = aView.viewMode;
			codeHandler = aView.codeHandler;
			headerHeight = aView.headerHeight;
			staticHeaderHtml = aView.staticHeaderHtml;
			tabDataSet = aView.tabDataSet;
			localViewScheme = aView.localViewScheme;

			objDef = aView.ViewDef;
			viewDef = aView.ViewDef;

			this.baseReference = aView.baseReference;
			originalBaseRef = aView.originalBaseRef;

			globals = aView.Globals;
			localVars.Set(aView.LocalVars);

			PersistWhenAmbianceRefreshed = aView.PersistWhenAmbianceRefreshed;

			// Controls are taken over from the other view and reparented to this one. Their ids
			// are renumbered from this view's id, which was copied above, so the ids stay the same
			// as in the source view.
			controls.Clear(); // All controls should be destroyed, to avoid possible reference loops.
			AlfaControlArray tmpControls = aView.controls;

			for (int i = 0; i < tmpControls.Count; i++)
			{
				AlfaControl item = tmpControls[i];
				item.SetView(this);
				item.SetId(id + "_" + i.ToString(CultureInfo.InvariantCulture));
				controls.Add(item);
			}
		}

		/// <summary>
		/// This property sets the rights mode based on the "CheckRights" property from the view def and the user rights this object.
		/// </summary>

		public void SetRightsMode()
		{
			// Without a rights manager the view mode is left unchanged. Show mode always wins.
			// Otherwise, when the definition asks for a rights check, write access on the base
			// reference keeps edit mode and anything less forces show mode.
			if (ms.RightsManager != null)
			{
				viewMode = AppViewMode.Edit;
				if (bShowMode)
					viewMode = AppViewMode.ReadOnly;
				else
				{
					if (viewDef.CheckRights)
					{
						if (ms.RightsManager.GetInstanceRights(baseReference).HasFlag(AccessRights.Edit))
							viewMode = AppViewMode.Edit;
						else
							viewMode = AppViewMode.ReadOnly;
					}
				}
			}
		}

		internal void CreateNextView(AlfaViewDef aViewDef, string aContextArgs, AlfaGlobalVars aGlobals, AlfaLocalVars aLocalVars)
		{
			// The current state is pushed before any field is replaced, so it captures the
			// previous view. Globals and local vars are taken over before Dispose so the new view
			// definition sees them.
			AlfaViewState state = new AlfaViewState(this);
			stack.Push(state);

			if (aGlobals != null)
				globals = aGlobals;
			if (aLocalVars != null)
				localVars.Set(aLocalVars);

			// Dispose runs before SetViewDef clears and rebuilds the controls of the new
			// definition.
			Dispose();

			SetViewDef(aViewDef);
			bViewChanged = true;

			contextArgs = aContextArgs;
			GetTabDataSet();
			InitWithoutGetData();
			CompleteInit();
		}

		public void PrepareForViewMode()
		{
			// The loop goes backwards so RemoveAt does not shift the items still to be visited.
			// Controls holding input are dropped and all others are switched to view mode.
			for (int i = controls.Count-1; i >= 0; i--)
			{
				AlfaControl item = controls[i];
				if (item.HasInputControls())
				{
					controls.RemoveAt(i);
				}
				else
				{
					item.PrepareForViewMode();
				} 
			}
		}

		internal void CreateNextView(AlfaViewDef aViewDef, AlfaReference aBaseRef,
			string aContextArgs, AlfaGlobalVars aGlobals, AlfaLocalVars aLocalVars)
		{
			AlfaViewState state = new AlfaViewState(this);
			stack.Push(state);

			if (aGlobals != null)
				globals = aGlobals;
			if (aLocalVars != null)
				localVars.Set(aLocalVars);

			Dispose();
			SetViewDef(aViewDef);
			bViewChanged = true;
			contextArgs = aContextArgs;
			// The base reference is set after SetViewDef, because SetViewDef does not touch it,
			// and before GetTabDataSet and InitWithoutGetData, which load data for it.
			baseReference = aBaseRef; //set the base reference for the model source too
			originalBaseRef = aBaseRef;
			GetTabDataSet();
			InitWithoutGetData();
			CompleteInit();
		}

		public override void Init()
		{
			RefreshDataLanguage();

			base.Init();
			CreateContextInstance();
			// Cancellation is checked after the context instance exists and before the tab data
			// and the enter method run. A cancelled request then stops before the more costly
			// steps.
			ms?.CancelToken.ThrowIfCancellationRequested();

			GetTabDataSet();
			OnEnterMethod();

			// On error, the view is rebuilt from a generated error definition and Init runs again
			// on it. Base references and the stereotype are cleared first so the error view does
			// not try to load the failed record. If building the error view itself fails, that is
			// only logged, and errorState is always cleared afterwards.
			if (errorState.IsError)
			{
				try
				{
					if (bCreateErrorView)
					{
						if (Application != null)
						{
							AlfaViewDef errorViewDef = CreateErrorViewDef(errorState.Exception, Application.DebugMode);
							stereotypeName = "";
							baseReference = AlfaReference.Empty;
							originalBaseRef = AlfaReference.Empty;
							Dispose();
							SetViewDef(errorViewDef);
							// Recursion is limited because errorState is cleared only after this
							// call returns. A failing error view would recurse again, so the error
							// definition must initialise cleanly.
							Init();
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
				}
				errorState.Clear();
			}
			else
			{
				FilterControls();

				// When a control fails to initialise, CompleteInit and the finalisers are skipped
				// and the error stays in errorState.
				if (!SetViewControlsIds(true))
					return;

				SetTabCurrentPage();
				CompleteInit();
                FinalizeAfterInitCompleted();
                
				var presentationObject = GetFirstPresentationObject();
				if (presentationObject != null)
				{
					presentationObject.FilterButtons(presentationObject.RootButton);
				}
			}
		}

		private void CreateConsoleReportExportButton()
		{
			CreateExportButton();
			int buttonsCount = rootButton.FindButtonCounts(0);
			AlfaButton.CheckButtonCounterSuffix(rootButton, ref buttonsCount);
			RescanButtonId(rootButton, buttonsCount);
			RescanExportMenu();
		}

		protected override AlfaStrArray GetExportFormatTypes()
		{
			if (!IsConsoleReportView)
				return base.GetExportFormatTypes();

			return ConsoleReportExport.GetExportFormatTypes();
		}
		/// <summary>
		/// Initially determined based on the view's presentation Def OwnerTag being set to an instance of AlfaReport
		/// User in the html rtenderer to determine if the is an AlfaReport view
		/// </summary>
		public bool IsReportView => viewDef?.OwnerTag != null && viewDef.OwnerTag is AlfaReport;

        public bool IsConsoleReportView
		{
			get
			{
				var report = viewDef?.OwnerTag as AlfaReport;
				return report != null && report.IsConsoleReport && objDef != null && objDef.HasExportButton;
			}
		}

		private void InitWithoutGetData(AlfaInstance aCntxInst)
		{
			base.Init();
			CreateContextInstance();
			//
			// Now we can try to re-use the already created context instance (aCntxInst):
			//
			if (aCntxInst != null)
			{
				// The freshly created context instance has its properties replaced by copies from
				// the given one, so the two never share value objects. UserGlobalData instances
				// are left untouched and keep their own values.
				if (contextInstance != null && aCntxInst != contextInstance)

					if (!aCntxInst.Class.Name.Equals("UserGlobalData"))
					{
						contextInstance.Properties.Clear();
						for (int i = 0; i < aCntxInst.Properties.Count; i++)
						{
							AlfaValue origValue = aCntxInst.Properties[i];
							contextInstance.Properties.Add(origValue.GetCopy());
						}
					}
			}

			GetTabDataSet();
			OnEnterMethod();

			if (errorState.IsError)
			{
				// Unlike Init, this path never swaps in an error view. Any error from the enter
				// method surfaces as an exception.
				ThrowNewException();
			}

			FilterControls();
			if (!SetViewControlsIds(true))
				return;

			SetTabCurrentPage();
		}

		public void InitWithoutGetData()
		{
			base.Init();
			CreateContextInstance();
			GetTabDataSet();
			OnEnterMethod();
			FilterControls();
			if (!SetViewControlsIds(true))
				return;

			SetTabCurrentPage();
		}

		/// <summary>
		/// This method can only be called from inside AlfaView and we don't make it available to other objects
		/// </summary>
		/// <param name="bInitControls"></param>
		/// <returns>Returns false if an exception occurs</returns>
		private bool SetViewControlsIds(bool bInitControls)
		{
			// A view with no controls counts as success, so the content area id fix-up below is
			// skipped as well.
			if (AlfaControlArray.IsNullOrEmpty(controls))
				return true; //nothing to do - return true

			try
			{
				for (int i = 0; i < controls.Count; i++)
				{
					AlfaControl ctrl = controls[i];
					if (bInitControls)
						ctrl.Init(this);
					// Control ids are the view id plus the control's position, so view "v12" gives
					// "v12_0", "v12_1" and so on. Any removal or reorder of controls must be
					// followed by this renumbering.
					ctrl.SetId(id + "_" + i.ToString(CultureInfo.InvariantCulture));
				}
			}
			catch (Exception ex)
			{
				// Any failure while initialising a control is recorded in errorState and reported
				// through the return value instead of being thrown. Callers stop initialising the
				// view when false comes back.
				errorState.Set(ex, AppError.Error);
				return false;
			}

			AlfaPresentationObject presentationObject = GetFirstPresentationObject();

			if (presentationObject?.View?.HostingContentArea != null)
			{
				// Embedded presentation objects in a content area get an id built from the area's
				// view id, the item button's parent id and the item button's id. A change of the
				// view id would otherwise break the link to the hosting item. This needs
				// HostingContentAreaItemButton and its Parent to be set whenever
				// HostingContentArea is set.
				presentationObject.Id = AlfaObjectView.GetContentItemEmbeddedPresObjId(presentationObject.View.HostingContentArea.View.Id, presentationObject.View.HostingContentAreaItemButton.Parent.Id, presentationObject.View.HostingContentAreaItemButton.Id);
			}

			return true;
		}
	}
}
