using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// The view's own state that the other partial files of AlfaView and its callers use: show
	/// mode, context instance, translation to the primary culture, the collaboration panel, the
	/// usage record and the rescan mode. The shared state of every presentation object lives in
	/// AlfaPresentationObject.
	/// </summary>
	public partial class AlfaView : AlfaPresentationObject, IAlfaView
	{
		private bool bTranslateToPrimaryCurrent = false;
		private AlfaView testView = null;
		private PresentationUsageInfo presUsageInfo = null;
		private PORescanMode rescanMode = PORescanMode.Normal;
		private AlfaLocalSolution localSolution = null;

		/// <summary>
		/// Set before Init to open the view read-only; Init turns it into the SHOW view mode.
		/// </summary>
		public bool IsShowMode
		{
			get { return bShowMode; }
			set { bShowMode = value; }
		}

		/// <summary>
		/// The instance that holds the view's context variables (null for views without a
		/// context class). Secondary views share the instance of their primary view.
		/// </summary>
		public AlfaInstance ContextInstance
		{
			get { return contextInstance; }
			set { contextInstance = value; }
		}

		/// <summary>
		/// True when the data culture the user works in is a secondary culture whose edits are to be
		/// carried over to the primary culture (see AlfaTranslationManager.CheckTranslateToPrimary).
		/// Without a model source it is false.
		/// </summary>
		public bool TranslateToPrimary
		{
			get
			{
				if (ms == null)
					return false;
				return new AlfaTranslationManager(ms).CheckTranslateToPrimary();
			}
		}

		/// <summary>
		/// The user's answer to the question whether the values changed in the current culture are
		/// also written to the primary culture. False until the user has answered yes.
		/// </summary>
		public bool TranslateToPrimary_Current
		{
			get { return bTranslateToPrimaryCurrent; }
			set { bTranslateToPrimaryCurrent = value; }
		}

		/// <summary>
		/// The view under test when this view runs in a test mode (see TestMode); null otherwise.
		/// </summary>
		public AlfaView TestView
		{
			get { return testView; }
			set { testView = value; }
		}

		/// <summary>
		/// The action that opened this view (the editor or wizard action); it is kept as the
		/// activator action of the presentation object.
		/// </summary>
		public AlfaActionInfo ActivatorInfo
		{
			get { return ((IPresentationObject)this).ActivatorAction; }
			set { ((IPresentationObject)this).ActivatorAction = value; }
		}

		/// <summary>
		/// The usage record registered for this view or report; InitWithoutGetData updates its
		/// prepare time. Null when usage is not tracked.
		/// </summary>
		public PresentationUsageInfo PresUsageInfo
		{
			get { return presUsageInfo; }
			set { presUsageInfo = value; }
		}

		/// <summary>
		/// How the view is rescanned. In Profile mode no tab data set is read; Archive is set for
		/// views built from archived data.
		/// </summary>
		public PORescanMode RescanMode
		{
			get { return rescanMode; }
			set { rescanMode = value; }
		}

		/// <summary>
		/// The local class settings of the view; its base properties are never excluded from the
		/// view's controls. Null when the view has none.
		/// </summary>
		public AlfaLocalSolution LocalSolution
		{
			get { return localSolution; }
			set { localSolution = value; }
		}

		/// <summary>
		/// The collaboration panel shown beside the view, or null when none is open.
		/// </summary>
		public AlfaCollaborationDesktop CollaborationPO
		{
			get { return clbrPO; }
		}

		/// <summary>
		/// Opens the collaboration panel for the view's base object and selects the given
		/// collaboration in it. An empty reference opens the panel with the object's collaborations
		/// and none selected. A panel that is already open is disposed first.
		/// </summary>
		public void CreateCollaborationPO(AlfaReference aCollaborationRef)
		{
			if (clbrPO != null)
			{
				clbrPO.Dispose();
				clbrPO = null;
			}

			AlfaCollaborationDesktop desktop = AlfaCollaborationDesktop.CreateCollaborationDesktop(ms);
			desktop.View = this;
			desktop.Parent = this;
			desktop.Globals = globals;
			desktop.SetId(id + "_clbr");
			desktop.CollaborationType = CollaborationType.ObjectBased;
			desktop.ObjectReference = baseReference;
			desktop.Init();

			if (aCollaborationRef == null || aCollaborationRef.IsEmpty)
				desktop.GetObjectData();
			else
				desktop.SetCollaboration(aCollaborationRef);

			clbrPO = desktop;
		}

		/// <summary>
		/// Makes aParent the parent of this view, so that GetParentObjects walks on from this view
		/// to it (e.g. from a content area item view to the object view's view).
		/// </summary>
		public void SetParent(IPresentationObject aParent)
		{
			Parent = aParent;
		}

		/// <summary>
		/// True when the view's toolbar has more than one top-level button.
		/// </summary>
		public bool HasMoreThanOneButtonRootItem()
		{
			return rootButton != null && rootButton.MenuItems.Count > 1;
		}

		/// <summary>
		/// Takes over the model source's current data culture as the culture the view shows its
		/// data in. Without a model source the view shows the invariant culture.
		/// </summary>
		public void RefreshDataLanguage()
		{
			SetDataCulture(ms != null ? ms.DataCulture : AlfaMultiCultureManager.Invariant);
		}
	}
}
