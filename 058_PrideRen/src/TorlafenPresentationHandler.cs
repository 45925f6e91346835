using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;

using System.Xml;

using AlfaCore;
using QuanoLix;
using System.IO;
using System.Linq;

namespace PrideRen
{
  /// <summary>The Base class for the transaction handlers that represent a view state.</summary>
	public class AlfaPresentationHandler
	{
		#region DataMembers

		//! @cond DOXYGEN_SHOULD_SKIP_THIS

		protected AlfaPresentationManager manager = null;

		protected int id = 0;

		protected AlfaModelSource ms = null;
		protected IPresentationObject presObject = null;
		protected PresentationEvent curEvent = null;
		protected PresentationEvent modalEvent = null;

		

		protected AccessRights savedRights = AccessRights.Edit;
		protected AlfaBFunction curFunction = null;
		protected IPresentationObject sender = null;

		protected int iTrans = 0;

		//! @endcond

    /// <summary>Store the original presentation event.</summary>
    private PresentationEvent continueEvent = null;

    /// <summary>Uploaded files.</summary>
    protected IList<AlfaRequestFile> files = null;

    /// <summary>License validation state.</summary>
    public AlfaLicenseValidationState LicenseState = null;
    #endregion

    #region Construction and initialization

    /// <summary>The files uploaded from a browser form.</summary>
    public IList<AlfaRequestFile> Files
    {
      get { return files; }
      set { files = value; }
    }

		/// <summary>Logical if the handler is the wizard.</summary>
		public virtual bool IsWizardHandler
		{
			get {return false;}
		}

		/// <summary>State of access rights before edit.</summary>
		public AccessRights SavedRights
		{
			get {return savedRights;}
			set {savedRights = value;}
		}

		/// <summary>Currently executed registered function.</summary>
		public AlfaBFunction CurrentFunction
		{
			get {return curFunction;}
			set {curFunction = value;}
		}

		/// <summary>Is used for composition of the unique identifier 
		/// of the dialog</summary>
		public int Id
		{
			get {return id;}
			set {id = value;}
		}

		/// <summary>The dialog for which action is performed</summary>
		public IPresentationObject Sender
		{
			get {return sender;}
			set {sender = value;}
		}

		/// <summary>Model source</summary>
		public AlfaModelSource ModelSource
		{
			get {return ms;}
			set {ms = value;}
		}

		////////////////////////////////////////////////////////////

		/// <summary>The presentation object of the handler.</summary>
		public IPresentationObject PresentationObject
		{
			get {return presObject;}
			set {presObject = value;}
		}


		/// <summary>Constructor.</summary>
		/// <param name="aMngr">Presentation manager.</param>
		/// <param name="anObj">Associated presentation object.</param>
		public AlfaPresentationHandler(AlfaPresentationManager aMngr, IPresentationObject anObj)
		{
			manager = aMngr;
			ms = aMngr.ModelSource; 
			presObject = anObj;

			// Each handler created while another is current gets the next id. For example, a
			// current id of 2 gives 3, and the edit view id becomes "edt3_<RunTimeId>". The first
			// handler keeps 0.
			if (aMngr.CurrentHandler != null) id = aMngr.CurrentHandler.id + 1;
		}

		/// <summary> Release all resources.</summary>
		public void Dispose()
		{
			// Nulling the object after disposing makes repeated Dispose calls do nothing.
			if (presObject != null)
			{
				presObject.Dispose();
				presObject = null;
			}
		}

		#endregion Construction and initialization

		#region Transactions

		/// <summary>Current event. We need to store the event in which an action 
		/// is performed in order to forward it through the transaction sequence
		/// back. Just a reference to the presentation event parameter, which
		/// will be handled en the end of an edit transaction.</summary>
		/// <remarks>Setter is public because in some cases an asynchronous answer
		/// has to be handled. E.g. the codebase answers asynchronously.</remarks>
		public PresentationEvent CurrentEvent
		{
			get {return curEvent;}
			set {curEvent = value;}
		}

		/// <summary>Modal event, which has to be handled after the edit. When
		/// an activity focusses a modal windows we have to wait until the modal
		/// window is closed. </summary>
		public PresentationEvent ModalEvent
		{
			get {return modalEvent;}
		}

		#endregion Transactions

		#region Edit handling

		/// <summary>Finds a control object by its identifier</summary>
		/// <param name="anId">Control identifier</param>
		/// <returns>The presentation control object</returns>
		public IPresentationObject FindObjectByID(string anId)
		{
			// Without a presentation object nothing can be found and null is returned.
			if (presObject == null) return null;
			PresentationObjectArray ar = new PresentationObjectArray(100);
			presObject.GetChildObjects(ar);

			return ar.FindByID(anId);
		}

		/// <summary>Starts transaction when the current event is 'Apply'
		/// or the saving of the current dialog values. In order to distinguish from
		/// other operations the current event type is tested as well.</summary>
		/// <param name="e">Current event</param>
		public virtual void StartTransactionIfAny(PresentationEvent e)
		{
			bool bDoIt = false;

			// Only buttons flagged as transactional open a transaction. ActionInfo must not be
			// null here.
			if (e.ActionInfo.Button != null && e.ActionInfo.Button.Transaction)
			{
				bDoIt = true;
			}

			if (bDoIt) StartTransaction();
		}

		/// <summary>The dialog is modal, so no other event type than event occurs.
		/// Handle the event and determine what needs to be done. Set the event
		/// type and arguments accordingly.</summary>
		/// <param name="e">Event which occured</param>
		public virtual void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			e.CurrentObject = presObject;

		  // Multi drag-drop events are only turned into a request to choose the operation; no
		  // other branch sees them.
		  if (e.IsDragDropMultiEvent())
		  {
		    e.Type = PresentationEventType.SelectDragDropOperation;
		    return;
		  }
		  
			switch(e.Type)
			{
				case PresentationEventType.Explorer_NavigateToNode:
					e.Sender.PreprocessEvent(e);
					e.Sender.ExecuteEvent(e);
					break;

				case PresentationEventType.Explorer_PrepareSearch:
					((AlfaPresentationExplorer)e.Sender).PrepareSearch(e);
					break;

				case PresentationEventType.Explorer_FindNextNode:
					AlfaPresentationExplorer expl = e.Sender as AlfaPresentationExplorer;
					// With no previous results the search is executed; later calls step to the
					// next hit.
					if (expl.SearchResultCount == 0) expl.ExecuteSearch(e);
					else expl.FindNextNode(e);
					break;

				case PresentationEventType.SimpleTab_SetSelectedIndex:
				case PresentationEventType.Control_Submit:
					try
					{
						if (e.Type == PresentationEventType.SimpleTab_SetSelectedIndex)
							SimpleTabSetSelectedIndex(e);

						SubmitControl(e);

						if (e.Sender is AlfaView) {
							AlfaView cview = e.Sender as AlfaView;
							// A pending Ok or Warning error state takes precedence over collected
							// submit messages. Each is cleared after copying so it is not shown
							// again on the next submit.
							if (cview.ErrorState.IsOk || cview.ErrorState.IsWarning) {
								e.Type = PresentationEventType.Message_Show;
								e.EventMessage = new EventMessage(cview.ErrorState.Message);
								e.EventMessage.MessageType = cview.ErrorState.IsOk ? 
									MessageType.Info : MessageType.Warning;
								cview.ErrorState.Clear();
							}
							else if (!cview.CurrentSubmitMessage.IsEmpty) {
								e.Type = PresentationEventType.Message_Show;
								e.EventMessages = cview.CurrentSubmitMessage.ToEventMessages();
								cview.CurrentSubmitMessage.Clear();
							} 
						}
					} 
					catch (Exception ex) 
					{
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(ex);
					}
					break;

				case PresentationEventType.Action:
					switch(e.SubType)
					{
						case ButtonOperation.Copy:
							((AlfaPresentationObject)e.Sender).AddSelectedItemToClipboard(e);
							break;

						// Cut puts the selection on the clipboard like Copy, but also requests a
						// rescan of the sender.
						case ButtonOperation.Cut:
							((AlfaPresentationObject)e.Sender).AddSelectedItemToClipboard(e);
							e.NeedRescan = true;
							break;

						case ButtonOperation.Edit:
							PreprocessEvent(e);
							break;

						case ButtonOperation.DownloadFile:
							e.Sender.PreprocessEvent(e);
							// The sender preprocesses the event before its type is switched to a
							// file download.
							e.Type = PresentationEventType.Download_File;
						  AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
							manager.PrepareDocumentEvent(e, cls);
							break;

						case ButtonOperation.Paste:
							try
							{
								ExecuteClipboardOperation(e);
							}
							catch(Exception ex)
							{
								e.Type = PresentationEventType.Message_Show;
								e.EventMessage = new EventMessage(ex);
							}

							break;
					}
					break;

				case PresentationEventType.ChangeMMCulture:
					try
					{
						ChangeMMCulture(e);
					}
					catch(Exception ex)
					{
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(ex);
					}

					break;

				case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close:
				  // skip operation
				  AlfaView viewChangeCultureTr;
          if (presObject is AlfaWizard)
          {
            AlfaWizard wizChangeCultureTr = (AlfaWizard)presObject;
            viewChangeCultureTr = wizChangeCultureTr.CurrentView;
          }
          else viewChangeCultureTr = (AlfaView)presObject;

          // e.Arg must hold a boxed bool with the user's answer. This branch needs continueEvent
          // from a preceding ChangeDataCultureCheckTrToPrimary. It restores that stored event into
          // e so the original change continues, then resets continueEvent to null.
          bool skip = (bool) e.Arg;
          viewChangeCultureTr.TranslateToPrimary_Current = skip;
          e.Set(continueEvent, true);
          e.Result = continueEvent.Result;
          continueEvent = null;
				  break;
        case PresentationEventType.ChangeDataCultureCheckTrToPrimary:
				  // check tr to primary
				  try
				  {
            AlfaView viewChangeCultureTrVal;
				    if (presObject is AlfaWizard)
				    {
				      AlfaWizard wizChangeCultureTrVal = (AlfaWizard)presObject;
				      viewChangeCultureTrVal = wizChangeCultureTrVal.CurrentView;
				    }
				    else viewChangeCultureTrVal = (AlfaView)presObject;

            // The original event, with its XML attributes and result, is copied before e is turned
            // into a question. The close branch resumes from this copy.
            continueEvent = new PresentationEvent(e);
				    continueEvent.CopyXmlAttributesFrom(e);
				    continueEvent.Result = e.Result;

            EventMessageArray msgArray = new EventMessageArray();
				    string msg = Tr.Translate("You have changed strings that have been automatically translated.\r\n Do you want to propagate these changes and trigger the automated translation for all other languages? This is recommended only if the change was not a minor correction to the translation.");
				    msgArray.Add(new EventMessage(msg, MessageType.Question, MessageBoxButtons.YesNo));
  
				    if (msgArray != null && msgArray.Count > 0)
				    {
				      // The event is answered with a yes/no question instead of the culture
				      // change. The change itself continues only through the close branch.
				      e.Type = PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Show;
				      e.EventMessages = msgArray;
				    }
				  }
				  catch(Exception ex)
				  {
				    e.Type = PresentationEventType.Message_Show;
				    e.EventMessage = new EventMessage(ex);
          }
				  break;

				case PresentationEventType.ChangeDataCulture:
					try
					{
						ChangeDataCulture(e);
					}
					catch(Exception ex)
					{
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(ex);
					}

					break;
			}
		}

    /// <summary>
    /// Returns true as soon as one changed multi-culture Edit or Memo value needs the
    /// translate-to-primary prompt. It returns false when translation to primary is off for the
    /// manager or the view, in show mode, for data culture 127 or the default base culture, or when
    /// the event has no "data" XML.
    /// </summary>
    public static bool ValidateControlDataTranslationToPrimaryValues(AlfaView aView, PresentationEvent ev)
    {
      bool isShowTranslationDialog = false;
      AlfaTranslationManager trMan = new AlfaTranslationManager(aView.ModelSource);
      if (!trMan.CheckTranslateToPrimary()) return isShowTranslationDialog;
      if (!aView.TranslateToPrimary) return isShowTranslationDialog;
      if (aView.IsShowMode) return isShowTranslationDialog;
      int dataCulture = aView.DataCulture;
      if (dataCulture == 127 || dataCulture == aView.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture) return isShowTranslationDialog;

      if (ev.XmlDocument == null || ev.XmlDocument.DocumentElement == null) return isShowTranslationDialog;
      // Only the first "data" element is read. Its direct "CtrlVal" children carry the control id
      // and the new value.
      XmlNodeList nl = ev.XmlDocument.GetElementsByTagName("data");
      if (nl.Count == 0) return isShowTranslationDialog;

      XmlElement root = nl[0] as XmlElement;
      for (int i = 0; i < root.ChildNodes.Count; i++)
      {
        XmlElement changedValue = root.ChildNodes[i] as XmlElement;
        if (changedValue == null || !changedValue.Name.Equals("CtrlVal")) continue;

        AlfaControl ctrl = aView.FindControlById(changedValue.GetAttribute("id"));
        // Hidden or disabled controls and non multi-culture value types never trigger the prompt.
        if (ctrl == null || !ctrl.Visible || !ctrl.Enabled) continue;
        if (ctrl.ControlDef.ValueType != AlfaValueType.String &&
          ctrl.ControlDef.ValueType != AlfaValueType.Text) continue;

        switch(ctrl.Type)
        {
          case "Edit":
          case "Memo":
            string val = changedValue.GetAttribute("value");
            // A missing or empty value is validated as "" rather than null. Invalid XML characters
            // are stripped first.
            string cleanval = "";
            if (!string.IsNullOrEmpty(val))
            {
              cleanval = StringExtensions.CleanInvalidXmlChars(val);
            }
            isShowTranslationDialog = aView.ValidateControlDataTranslationToPrimary(ctrl, cleanval);
            break;
        }

        if (isShowTranslationDialog) break;
      }
      return isShowTranslationDialog;
    }

    /// <summary>The post operation of some sematic actions should be
    /// cleared before the files are saved.</summary>
    /// <param name="e">Current event</param>
    protected virtual void ClearPostOperation(PresentationEvent e)
		{
			if (e.ActionInfo == null) return;
			e.ActionInfo.NextOperation = ButtonOperation.None;
			e.ActionInfo.PostNavigation = false;
		}

		/// <summary>Sets the modal event.</summary>
		/// <param name="e">Event.</param>
		protected void SetModalEvent(PresentationEvent e)
		{
			modalEvent = new PresentationEvent(e);
		}

    #endregion Edit handling

    #region Private and protected methods

    /// <summary>
    /// iTrans counts the in-memory transactions this handler opened. Every start must be matched by
    /// EndTransaction or EndAllHandlerTransactions.
    /// </summary>
    internal void StartTransaction()
		{
			ms.StartInMemoryTransaction(true);
			iTrans++;
		}

		internal void EndTransaction(bool bRes)
		{
			// An end with nothing counted is ignored. The counter drops even when the model source
			// has no active transaction.
			if (iTrans == 0) return;
			iTrans--;

			AlfaMemTransaction ta = ms.GetActiveTransaction();
			if (ta != null) 
				ms.EndInMemoryTransaction(bRes);
		}

		internal void EndAllHandlerTransactions(bool bRes)
		{
			// Ends one model transaction per counted start with the same result. For example,
			// iTrans 3 gives three ends and leaves 0.
			while(iTrans > 0) 
			{
				iTrans--;
				AlfaMemTransaction ta = ms.GetActiveTransaction();
				if (ta != null) 
					ms.EndInMemoryTransaction(bRes);
			}
		}

		/// <summary>Get the view mode from the passed action info.</summary>
		/// <param name="e">Event which is handled.</param>
		/// <returns>The view mode</returns>
		protected AppViewMode GetViewMode(PresentationEvent e)
		{
			IPresentationObject obj = e.Sender;
			// A sender in show mode, or an event without action info, always yields Show.
			if (obj.ViewMode == AppViewMode.ReadOnly) return AppViewMode.ReadOnly;
			if (e.ActionInfo == null) return AppViewMode.ReadOnly;
			return e.ActionInfo.ViewMode;
		}

		private AlfaView GetViewForNavigateEvent(IPresentationObject anObj)
		{
			if (anObj is AlfaControl) return ((AlfaControl)anObj).View;
			// Anything other than a control must have a TorlafenView as activator, or the cast
			// throws.
			return (AlfaView)anObj.Activator;
		}

		#endregion Private and protected methods

		#region Transaction event handling

		/// <summary>Create a presentation object for editing an object.</summary>
		/// <param name="e">Event which generated the edit</param>
		protected void CreateEditView(PresentationEvent e)
		{
			// Clear paramter in
			ms.RightsManager.ClearShortTermHash();

			IPresentationObject parent = e.Sender;
			// With a reference block, its first reference becomes the edited reference.
			if(e.ActionInfo.RefImageBlock.Count != 0)
				e.ActionInfo.Reference = e.ActionInfo.RefImageBlock[0].Reference;

			if (e.ActionInfo.Reference.IsEmpty)
				throw new PrideRenException(
					Tr.Translate("No instance to be edited."));

			e.EditorType = EditorType.Instance;

      AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
			if (cls == null)
				throw new PrideRenException(
					string.Format(Tr.Translate("Class for {0} does not exists"), e.ActionInfo.Reference));

			AlfaInstance inst = null;
			// RTF and HTML documents are locked for update and handed to the document editor. No
			// view is created and presObject is not replaced.
			if (cls.HasParent("ALFA_RTFDOCUMENT") || cls.HasParent("ALFA_HTMLDOCUMENT"))
			{
				inst = ms.GetInstanceForUpdate(e.ActionInfo.Reference);
				if (inst == null)
					throw new AlfaSolutionException(Tr.Translate("The instance has not been found."));

				e.ActionInfo.Instance = inst;
				e.EditorType = EditorType.WordDocument;
			}
			else if (e.SubType == ButtonOperation.EditFromDesktop && cls.HasParent("ALFA_IDOCUMENT"))
			{
				// Editing an iDocument from the desktop loads no instance and creates no view.
				e.EditorType = EditorType.IDocument;
			}
			else
			{
				// Only transactional buttons load the instance for update; others only read it.
				if (!e.ActionInfo.Button.Transaction) inst = ms.GetInstance(e.ActionInfo.Reference);
        else inst = ms.GetInstanceForUpdate(e.ActionInfo.Reference);
        
        if (inst == null)
          throw new AlfaSolutionException(Tr.Translate("Cannot find the object."));

				e.ActionInfo.Instance = inst;

        // determine the edit view
        GetEditInfo(e.ActionInfo);

        // GetEditInfo fills View only when it was empty, so an empty value here means the class
        // has no edit view.
        if (e.ActionInfo.View == "")
					throw new AlfaSolutionException(Tr.Translate("The Edit view has not been defined."));

				AlfaViewDef vdef = null;
				// get the view definition from the test view or from normal view scheme
				if (e.TestMode == AlfaViewTestMode.None || e.TestView != null)
					vdef = ms.ViewManager.GetEditViewDef(e.ActionInfo.View);
				else
				{
					if (e.TestMode  == AlfaViewTestMode.CustomizeReport)
					{
						AlfaReport rep = ms.ReportManager.GetReport(e.ActionInfo.View);
						if (rep == null) throw new AlfaSolutionException(
								 string.Format(Tr.Translate("The report {0} does not exist."), e.ActionInfo.View));
						vdef = rep.ViewDef;
					}
					else if (e.TestMode == AlfaViewTestMode.CustomizeCustomEditor)
						vdef = ms.ViewManager.GetCustomEditorDef(e.ActionInfo.View);
					else vdef = ms.ViewManager.GetEditViewDef(e.ActionInfo.View);
				}

				if (vdef == null) throw new AlfaSolutionException(
						string.Format(Tr.Translate("The Edit view {0} does not exist."), e.ActionInfo.View));

				// Rights are checked only for transactional edits of views that ask for it.
				if (e.ActionInfo.Button.Transaction && vdef.CheckRights)
				{
					AlfaInstanceAccessor ia = new AlfaInstanceAccessor(ms);
					if (!ia.CanEditInstance(inst.Reference))
						throw new AlfaSolutionException(ia.Error);
				}

        AlfaViewDef custEditor = null;

				// With workflow info, only the workflow's custom editor is merged; the class
				// custom editor is ignored even when AddCustomEditor is set.
				if (e.ActionInfo.WorkflowInfo != null)
				{
					if (e.ActionInfo.WorkflowInfo.CustomEditor != "")
						custEditor = ms.ViewManager.GetCustomEditorDef(e.ActionInfo.WorkflowInfo.CustomEditor);
				}
				else
				{
          if (vdef.AddCustomEditor)
          {
            string customEditName = inst.ClassAndStereotypeName;
            custEditor = ms.Solution.GetClassCustomEditor(customEditName);
          }
				}

				if (custEditor != null)
					vdef = ms.ViewManager.MergeViewDefs(vdef, custEditor);

				AlfaGlobalVars glob = parent.Globals;
				string viewID = "edt" + id.ToString() + "_" + vdef.RunTimeId;

				AlfaView view = new AlfaView(ms, vdef, viewID);
				view.TestMode = e.TestMode;
				view.TestView = e.TestView;

				// Determine LocalViewScheme
				view.LocalViewScheme = e.ViewScheme;
				if (e.ActionInfo.WorkflowInfo != null)
				{
					view.WorkflowStep = e.ActionInfo.WorkflowInfo.Step;
					// The workflow's view scheme overrides the event's scheme.
					view.LocalViewScheme = e.ActionInfo.WorkflowInfo.ViewScheme;
					if (e.ActionInfo.WorkflowInfo.StepHeader != "")
					{
						view.StaticHeaderHtml = e.ActionInfo.WorkflowInfo.StepHeader;
						view.HeaderHeight = 100;
					}
				}

				view.BaseReferences = e.ActionInfo.RefImageBlock;
				view.SetBaseReference(e.ActionInfo.Reference);
				if (e.ActionInfo.ViewMode == AppViewMode.ReadOnly)
				{
					view.IsShowMode = true;
				}

				// Globals and Activator are set before Init.
				view.Globals = glob.CreateNext("Editor");
				view.Activator = parent;
				view.Init();

				// The new view becomes the handler's presentation object and the event's current
				// object.
				presObject = view;
				e.CurrentObject = presObject;
			}
		}

    /// <summary>Determines if the class has a custom entry view defintion
		/// and set the determined view as view in the 
		/// instance action info.</summary>
		/// <param name="anInfo">Action info.</param>
    private void GetEditInfo(
			AlfaActionInfo anInfo)
		{
			if (anInfo.View != "") return;
			string name = anInfo.Instance.Class.Name;

			if (anInfo.Instance.Class.HasStereotypes)
			{
				AlfaStrValue v = anInfo.Instance.GetStrValue("Stereotype");

				// A defined stereotype makes the lookup name "Class:Stereotype", e.g.
				// "Order:Urgent". Without one, the plain class name is used.
				if (v != null && v.Defined()) name = name + ":" + v.Datum;
			}
			else name = anInfo.Instance.Class.Name;

			AlfaViewDef viewDef = ms.Solution.GetClassEditView(name);

			if (viewDef != null) anInfo.View = viewDef.Name;
		}

		/// <summary>Create a presentation object for editing the view which is associated
		/// to the view definition.</summary>
		/// <param name="e">Event which generated the edit</param>
		protected void CreateGroupEditView(PresentationEvent e)
		{
			// The modal event is stored before validation, so it is set even when the view
			// definition is missing.
			SetModalEvent(e);
			
			// Clear paramter in
			ms.RightsManager.ClearShortTermHash();

			IPresentationObject parent = e.Sender;

			if (e.ActionInfo.View == "")
				throw new AlfaSolutionException(
					Tr.Translate("The Edit view has not been defined."));

			AlfaViewDef vdef = ms.ViewManager.GetEditViewDef(e.ActionInfo.View);
			if (vdef == null)
				throw new AlfaSolutionException(
					string.Format(Tr.Translate("The Edit view {0} does not exist."), e.ActionInfo.View));

			e.EditorType = EditorType.GroupEditor;

      // Apply group editor
			AlfaGlobalVars glob = parent.Globals;

			// Unlike the single edit view, the group editor's view always has the id "Editor".
			AlfaView view = new AlfaView(ms, vdef, "Editor");
			view.TestMode = e.TestMode;

			view.Globals = glob.CreateNext("Editor");
			view.Activator = parent;
			view.Init();

			AlfaPresentationGroupEditor geditor = new AlfaPresentationGroupEditor(ms, view);

			geditor.SetBaseReference (e.ActionInfo.Reference);
			geditor.References.Set(e.ActionInfo.RefBlock);
			geditor.Init();

			presObject = geditor;
		}

		/// <summary>Create a presentation object for the show button.</summary>
		/// <param name="e">Event which generated the show</param>
		protected void CreateShowView(PresentationEvent e)
		{
			SetModalEvent(e);
			IPresentationObject parent = e.Sender;

			if (e.ActionInfo.Reference.IsEmpty)
				throw new AlfaSolutionException(
					Tr.Translate("No instance to be shown."));

			AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
			if (cls == null)
				throw new PrideRenException(
					Tr.Translate("The class of reference is not known."));

			// The show action creates no view. It only loads the instance and sets the viewer
			// type, or throws for classes that cannot be shown.
			e.ActionInfo.Instance = ms.GetInstance(e.ActionInfo.Reference);
			if (e.ActionInfo.Instance == null)
				throw new AlfaSolutionException(
					Tr.Translate("The object cannot be found."));

			e.ShowViewerType = ShowViewerType.None;
			
			// Is an iDocument
			if (cls.HasParent("ALFA_IDOCUMENT"))
			{
				e.ShowViewerType = ShowViewerType.IDocument;
			}
			else if (cls.HasParent("ALFA_URI"))
			{
				e.ShowViewerType = ShowViewerType.Url;

				// Get the link from the URL
				AlfaValue link = e.ActionInfo.Instance.GetValue("LINK");

				// The URL comes from the LINK value with server variables applied. An empty result
				// is rejected.
				if (link != null && link.Defined())
					e.Message = ms.ApplyServerVarsTo(link.ToString(), false);
				
				if (e.Message == "") throw new AlfaSolutionException(
						Tr.Translate("URL is not defined."));
			}
			else
				throw new AlfaSolutionException(
					Tr.Translate("The object cannot be displayed."));

		}

		/// <summary>Create a wizard object for wizard action.</summary>
		/// <param name="e">Event which generated the wizard</param>
		/// <param name="aWizardDef">A wizard definition that is connected to the class</param>
		/// <param name="bCreateMode">Flag if the wizard</param>
		protected void CreateObjectWizard(PresentationEvent e,
			AlfaWizardDef aWizardDef, bool bCreateMode)
		{
			SetModalEvent(e);

			// Rights are checked only when editing an existing reference with a wizard that asks
			// for it.
			if (e.ActionInfo.ViewMode == AppViewMode.Edit && 
				!e.ActionInfo.Reference.IsEmpty && aWizardDef.CheckRights)
			{
				AlfaInstanceAccessor ia = new AlfaInstanceAccessor(ms);
				if (!ia.CanEditInstance(e.ActionInfo.Reference))
					throw new AlfaSolutionException(ia.Error);
			}

			IPresentationObject parent = e.Sender;

			AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
			AlfaGlobalVars glob = parent.Globals.CreateNext("Wizard");

			// The wizard id is the parent id plus "0", e.g. "edt3_X" gives "edt3_X0".
			string widID = parent.Id + "0";
			AlfaWizard wiz = new AlfaWizard(manager, glob, widID);
			wiz.TestMode = e.TestMode;
			if (e.ActionInfo != null && e.ActionInfo.WorkflowInfo != null)
				wiz.WorkflowStep = e.ActionInfo.WorkflowInfo.Step;

			wiz.IsCreateMode = bCreateMode;
			wiz.BaseReference = e.ActionInfo.Reference;
			if (e.ActionInfo.ViewMode == AppViewMode.ReadOnly) wiz.ViewMode = AppViewMode.ReadOnly;

			wiz.Create(aWizardDef);

			wiz.Activator = parent;
			presObject = wiz;
			// OnEnter runs only after the wizard is created, activated and stored as presObject.
			wiz.OnEnter();
		}

		/// <summary>Create a presentation object for selecting and finding other objects</summary>
		/// <param name="e">Event which generated the select</param>
		protected void CreateSelectorView(PresentationEvent e)
		{
			SetModalEvent(e);

			IPresentationObject parent = e.Sender;
			
			e.SelectorType = SelectorType.None;
			e.ActionInfo.SelectorInfo.Parameters = e.ActionInfo.Parameters;
      // An iDocument selector without a definition uses a file selector when documents are not
      // stored in the database. No view is created in that case.
      if (e.ActionInfo.SelectorInfo.SelectorDef == null && e.ActionInfo.ClassName.Equals("ALFA_IDOCUMENT"))
      {
        e.ActionInfo.SelectorInfo.Activator = parent;
        e.ActionInfo.SelectorInfo.Caption = Tr.Translate("Internal Document Selector");
        e.ActionInfo.SelectorInfo.SelectableClasses.Add("ALFA_IDOCUMENT");
        if (ms.DocManager.StorageType != DocStorageType.InternalStorage)
        {
          e.SelectorType = SelectorType.File;
          return;
        }

        AlfaViewDef vdef = AlfaDocumentDesktop.CreateDefaultSelectroViewDef();
        AlfaView view = new AlfaView(ms, vdef, "Selector");
        view.ShowDeveloperInfo = false;
        view.SetBaseReference(e.ActionInfo.Reference);
        view.SetSelectorInfo(e.ActionInfo.SelectorInfo);

        view.Activator = parent;
        view.Init();
        presObject = view;
      }
      else 
      {
        e.SelectorType = SelectorType.Instance;
        if (e.ActionInfo.SelectorInfo.SelectorDef == null)
        {
          throw new AlfaSolutionException(Tr.Translate("Selector is not defined"));
        }

        // Validation may replace SelectorDef with a narrowed copy before the view reads it.
        ValidateSelectableClasses(e);
        e.ActionInfo.SelectorInfo.Activator = parent;
        AlfaViewDef vdef = AlfaSelectorDef.CreateDefaultSelectroViewDef();
        // if custom view, set viewdef name and save context. This is important for 
        // remembering the width/height of dialog
        if (!string.IsNullOrEmpty(e.ActionInfo.SelectorInfo.SelectorDef.Guid))
        {
          // Naming the view after the selector Guid and saving context lets the dialog size be
          // remembered per selector.
          vdef.Name = e.ActionInfo.SelectorInfo.SelectorDef.Guid;
          vdef.SaveContext = true;
        }
        AlfaView view = new AlfaView(ms, vdef, "Selector");
        view.ViewType = AlfaViewType.InplaceSelector;
        view.ShowDeveloperInfo = false;
        view.SetBaseReference(e.ActionInfo.Reference);
        view.SetSelectorInfo(e.ActionInfo.SelectorInfo);

        view.Activator = parent;
        view.Init();
        presObject = view;

      }
		}


    /// <summary>Remove the class entry from the list of classes, which do not
    /// match the views suggested by the profile toolbar (via the classes 
    /// assigned to the button) or by the edit/edit search control
    /// (via assigned custom selector).
    /// </summary>
    /// <param name="validClasses">array of valid selector classes defined in
    /// button (via custom selector or in object selector attribute in button def</param>
    /// <param name="customSelectorClass">name of class in list of custom selectors</param>
    /// <param name="bIsTypeInfo">flag if TypeInfo is supported (edit search does not (yet) support TypeInfo-Filtering)</param>
    /// <returns>true if control allowes to select custom selector class</returns>
    private bool ValidCustomSelectorClassEntry(List<string> validClasses, string customSelectorClass, bool bIsTypeInfo)
    {
      // Rules in order: an exact name match; then the base name before ':' (e.g.
      // "Employee:Internal" gives "Employee"); then, only with TypeInfo, any parent of that base
      // class matching the base name of a valid class. For example, valid "Person" keeps
      // "Employee:Internal" if Person is a parent of Employee.
      if (validClasses.Contains(customSelectorClass))
        return true;

      string[] list = customSelectorClass.Split(new char[] { ':' });
      string baseSelectorClassName = list[0];
      if (validClasses.Contains(baseSelectorClassName))
        return true;
      // break if TypeInfo is not supported (e.g. in edit search)
      if (bIsTypeInfo && ms != null)
      {
        // check if custom selector class is ubclasss of valid toolbarbutton selector class
        AlfaClassArray parents = new AlfaClassArray();
        AlfaClass customSelectorClass1 = ms.FindClassByName(baseSelectorClassName);
        if (customSelectorClass1 != null)
        {
          customSelectorClass1.GetAllParents(parents);
          if (parents != null && parents.Count > 0)
          {
            for (int i = 0; i < validClasses.Count; i++)
            {
              string customSelectorClass2 = validClasses[i].Split(new char[] { ':' })[0];
              if (parents.Contains(customSelectorClass2))
                return true;
            }
          }
        }
      }
      return false;
    }

    private void ValidateSelectableClasses(PresentationEvent e)
    {
      bool bControlValid = true;
      string message = "";
      try
      {
        // Only selectors registered as custom selectors are narrowed; all others pass unchanged.
        bool isCustomSelector = ms.ViewManager.Selectors.FindByName(e.ActionInfo.SelectorInfo.SelectorDef.Name) != null;
        if (isCustomSelector)
        {
          AlfaView aView = null;
          AlfaPresentationDataSet aDS = null;
          AlfaProfileToolBar aPT = null;
          if (e.Sender != null)
          {
            if (e.Sender is AlfaView)
            {
              aView = (AlfaView)e.Sender;
            }
            else if (e.Sender is AlfaPresentationDataSet)
            {
              aDS = (AlfaPresentationDataSet)e.Sender;
            }
            else if (e.Sender is AlfaProfileToolBar)
            {
              aPT = (AlfaProfileToolBar)e.Sender;
            }
          }
          if (aView != null && !string.IsNullOrEmpty(e.ButtonId))
          {
            string selectableClasses = "";
            bool bIsTypeInfo = false;
            var ctrl = aView.FindControlById(e.ButtonId);
            if (ctrl != null && ctrl.Type == "EditSearch")
            {
              // get selectable classes
              if (!string.IsNullOrEmpty(ctrl.ControlDef.SelectedClass))
                selectableClasses = ctrl.ControlDef.SelectedClass;
              if (string.IsNullOrEmpty(selectableClasses) && !string.IsNullOrEmpty(ctrl.ControlDef.PropertyName) && aView.BaseInstance != null)
              {
                selectableClasses = aView.BaseInstance.Class.GlobalProperties.Find(ctrl.ControlDef.PropertyName).TypeInfoAsString;
                if (!string.IsNullOrEmpty(selectableClasses))
                  bIsTypeInfo = true;
              }
              if (string.IsNullOrEmpty(selectableClasses))
              {
                string objSelectorName = ctrl.ControlDef.ObjectSelector;
                if (!string.IsNullOrEmpty(objSelectorName))
                {
                  // Object selector names of the form "prefix:name" use the part after the colon.
                  // The standard "EMPTY_SelectorDef" and custom selectors are not read for
                  // classes.
                  if (objSelectorName.Contains(":"))
                    objSelectorName = objSelectorName.Split(new char[] { ':' })[1];
                  bool bIsStandardSelector = objSelectorName == "EMPTY_SelectorDef";
                  bool bIsCustomSelector = ms.ViewManager.Selectors.FindByName(objSelectorName) != null;
                  if (!bIsStandardSelector && !bIsCustomSelector)
                  {
                    try
                    {
                      AlfaXmlObject selector = ms.ViewManager.XmlObjects.FindByName(objSelectorName);
                      if (selector != null)
                      {
                        ObjectSelectorDef selDef = new ObjectSelectorDef();
                        selDef.ReadXml(selector.XmlDef, ms);
                        selectableClasses = selDef.SelectableClasses.ToCommaString();
                      }
                    }
                    catch (Exception ex)
                    {
                      LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
                    }
                  }
                }
              }
            }
            else if (ctrl != null && ctrl.Type == "RoleEditSearch")
            {
              selectableClasses = "Person,OrgaUnit";
            }
            // read valid classes from control
            List<string> classes = new List<string>();
            if (!string.IsNullOrEmpty(selectableClasses))
            {
              classes.AddRange(selectableClasses.Split(new char[] { ',' }));
            }
            if (classes.Count > 0)
            {
              // if custom selector, then remove anything not looked up in the automatic selector
              AlfaSelectorDef selectorDef = new AlfaSelectorDef();
              // The filtering works on a copy. The copy then replaces the event's SelectorDef, and
              // the definition found by name is not edited here.
              e.ActionInfo.SelectorInfo.SelectorDef.CopyTo(selectorDef);

              // Entries are walked backwards so RemoveAt does not shift entries that have not been
              // checked yet.
              for (int i = selectorDef.ClassEntries.Count - 1; i >= 0; i--)
              {
                AlfaSelectorClassEntry customSelectorClass = selectorDef.ClassEntries[i];
                if (!ValidCustomSelectorClassEntry(classes, customSelectorClass.ClassName, bIsTypeInfo))
                  selectorDef.ClassEntries.RemoveAt(i);
              }

              if (selectorDef.ClassEntries.Count == 0)
              {
                bControlValid = false;
                message = Tr.Translate("The classes selectable in the assigned custom selector do not match the selectable classes in the control. Please raise this issue with your solution designer.");
              }
              e.ActionInfo.SelectorInfo.SelectorDef = selectorDef;
            }
          }
          else if ((aDS != null || aPT != null) && e.ActionInfo.Button != null)
          {
            // get selectable classes
            string selectableClasses = e.ActionInfo.Button.SelectedClass;
            if (string.IsNullOrEmpty(selectableClasses))
            {
              string objSelectorName = e.ActionInfo.Button.ObjectSelector;
              if (!string.IsNullOrEmpty(objSelectorName))
              {
                if (objSelectorName.Contains(":"))
                  objSelectorName = objSelectorName.Split(new char[] { ':' })[1];
                bool bIsStandardSelector = objSelectorName == "EMPTY_SelectorDef";
                bool bIsCustomSelector = ms.ViewManager.Selectors.FindByName(objSelectorName) != null;
                if (!bIsStandardSelector && !bIsCustomSelector)
                {
                  try
                  {
                    AlfaXmlObject selector = ms.ViewManager.XmlObjects.FindByName(objSelectorName);
                    if (selector != null)
                    {
                      ObjectSelectorDef selDef = new ObjectSelectorDef();
                      selDef.ReadXml(selector.XmlDef, ms);
                      selectableClasses = selDef.SelectableClasses.ToCommaString();
                    }
                  }
                  catch (Exception ex)
                  {
                    LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
                  }
                }
              }
            }
            if (!string.IsNullOrEmpty(selectableClasses))
            {
              // read valid classes from control
              List<string> classes = new List<string>();
              if (!string.IsNullOrEmpty(selectableClasses))
                classes.AddRange(selectableClasses.Split(new char[] { ',' }));
              // if custom selector, then remove anything not looked up in the automatic selector
              AlfaSelectorDef selectorDef = new AlfaSelectorDef();
              e.ActionInfo.SelectorInfo.SelectorDef.CopyTo(selectorDef);

              for (int i = selectorDef.ClassEntries.Count - 1; i >= 0; i--)
              {
                AlfaSelectorClassEntry customSelectorClass = selectorDef.ClassEntries[i];
                // Button and toolbar paths never use parent-class matching; only exact or
                // base-name matches survive.
                if (!ValidCustomSelectorClassEntry(classes, customSelectorClass.ClassName, false))
                  selectorDef.ClassEntries.RemoveAt(i);
              }

              if (selectorDef.ClassEntries.Count == 0)
              {
                bControlValid = false;
                message = Tr.Translate("The classes selectable in the assigned custom selector do not match the selectable classes in the button. Please raise this issue with your solution designer.");
              }
              e.ActionInfo.SelectorInfo.SelectorDef = selectorDef;
            }
          }
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
      }

      // The throw sits outside the try, so a class mismatch always reaches the caller. Any other
      // exception above is only logged, and the selector definition is then left as it was.
      if (!bControlValid)
        throw new AlfaSolutionException(message);
    }

		/// <summary>Sends an event for preprocessing to the sender. Return always, if
		/// it is not a regular event.</summary>
		/// <param name="e">Event which is preprocessed.</param>
		protected void PreprocessEvent(PresentationEvent e)
		{
			// Non-regular events are never preprocessed.
			if (!e.IsRegularEvent) return;

			IPresentationObject anObj = e.Sender;
			anObj.PreprocessEvent(e);
		}

		/// <summary>Executes the semantic action through the action subtype
		/// in the event passed.</summary>
		/// <param name="e">Presentation event</param>
		protected void ExecuteSemanticAction(PresentationEvent e)
		{
			if (!e.IsRegularEvent) return;

			IPresentationObject anObj = e.Sender;
      // The same ExecuteEvent call runs the action here and only enables it in
      // EnableSemantcAction; EnableAction tells the sender which one is meant.
      e.ActionInfo.EnableAction = false;
			anObj.ExecuteEvent(e);
		}

		/// <summary>Executes the semantic action through the action subtype
		/// in the event passed.</summary>
		/// <param name="e">Presentation event</param>
		protected void EnableSemantcAction(PresentationEvent e)
		{
			IPresentationObject anObj = e.Sender;
			e.ActionInfo.EnableAction = true;
			anObj.ExecuteEvent(e);
		}

		/// <summary>Executes a particular operation after the event for editing
		/// a particular instance. This operation fill the events with the relevant parameters
		/// to outcome the operation. This is not the final outcome. Only the presentation event
		/// handler responds with an event in the responding manner to the 
		/// client.</summary>
		/// <param name="e">Event.</param>
		/// <param name="bRes">Logical if the OK was pressed.</param>
		public void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
		{
			IPresentationObject anObj = e.Sender;
			anObj.ExecuteAfterEditEvent(e, bRes);
		}
    /// <summary>Execute clipboard paste or paste option.</summary>
		/// <param name="e">Event which is executed.</param>
		public void ExecuteClipboardOperation(PresentationEvent e)
		{
			this.PreprocessEvent(e);
			switch (e.SubType)
			{
			  case ButtonOperation.Paste:
					e.Sender.ExecuteEvent(e);
					break;
			}
		}

    /// <summary>Submits the control and triggers the post navigation.</summary>
    /// <param name="e">Current event.</param>
    protected void SubmitControl(PresentationEvent e)
		{
			// This local id shadows the handler's id field.
			string id = e.ButtonId;
			AlfaView anObj = (AlfaView)e.Sender;

			AlfaControl ctrl = anObj.FindControlById(id);
			if (ctrl == null)
				 throw new PrideRenException(
           string.Format(Tr.Translate("Control {0} does not exist."), id));
	
			anObj.SubmitControl(ctrl);
			// An Apply control registers its base instance for save inside its own in-memory
			// transaction. Registration failure ends that transaction with false. Only references
			// with a positive instance id are registered.
			if (ctrl.ControlDef.SubType == "Apply")
			{
				AlfaReference aRef = anObj.GetControlBaseReference(ctrl);
				if (!aRef.IsEmpty && aRef.InstanceId > 0)
				{
					ms.StartInMemoryTransaction(true);

					bool res = false;
					try
					{
            AlfaInstRef ir = new AlfaInstRef(aRef);
            ms.RegisterInstanceForSave(ir);
						if (ir.Instance == null) 
							throw new PrideRenException(
								Tr.Translate("Cannot register the instance for the update."));

						res = true;
					}
					finally
					{
						ms.EndInMemoryTransaction(res);
					}
				}
			}
      //Issue 12712 begin
      if (ctrl.Type == "Button" && ctrl.ControlDef.TreeRescan)
      {
        // Do not rescan if dialog is open
        if (manager.ModalLevel == 0)
        { 
          var list = new PresentationObjectArray();
          anObj.GetParentObjects(list);

          for (int i = 0; i < list.Count; i++)
          {
            var obj = list[i];

            if (obj is AlfaPresentationExplorer)
            {
              var explorer = (AlfaPresentationExplorer)obj;
              explorer.RescanBaseReference(e, explorer.RightView);
              break;
            }
          }
        }
      }
      //Issue 12712 end
		}

    /// <summary>Set the selected tab during a user event.</summary>
    /// <param name="e">Event which is the basis.</param>
		protected void SimpleTabSetSelectedIndex(PresentationEvent e)
		{
			// e.Arg must be a numeric string; int.Parse throws otherwise.
			int newValue = int.Parse((string)e.Arg);

			AlfaView aView = (AlfaView)e.Sender;
			AlfaSimpleTabControl anObj = (AlfaSimpleTabControl)aView.FindControlById(e.ButtonId);

			anObj.SelectedIndex = newValue;

      // Issue 6742
      if (aView.ChartViewsSupport?.Count > 0)
      {
        aView.ChartViewsSupport.SelIndex = newValue;
        aView.ChartViewsSupport.WriteSettingsToDB();
      }
        
		}

		/// <summary>Aded the passed reference to recent object.</summary>
		/// <param name="aRef">Reference to the recent selected object.</param>
		protected void SaveAsRecentObject(AlfaReference aRef)
		{
			if (!ms.Alias.ServerOptions.SaveRecentObjects) return;

			if (ms.User == null || ms.User.Name == "") return;
			string user = AlfaSql.GetSqlString(ms.User.Name);

			AlfaStrArray ar = new AlfaStrArray();
			// Deleting before inserting keeps one row per user, class and instance, carrying the
			// latest access. The date is stored as year and day of year, e.g. day 32 for the first
			// of February.
			string sqlStr = "DELETE FROM ALFA_RECENTOBJECTS WHERE USER_NAME = '" +
				user +
				"' AND CLASSID = " +
				aRef.ClassId.ToString() +
				" AND INSTID = " +
				aRef.InstanceId.ToString();

			ar.Add(sqlStr);

			DateTime dt = DateTime.Now;
			sqlStr = "INSERT INTO ALFA_RECENTOBJECTS (USER_NAME, CLASSID, INSTID, " + 
				"UPDATE_YEAR, UPDATE_DAY) VALUES( '" + user + "', " + aRef.ClassId.ToString() + 
        ", " + aRef.InstanceId.ToString() + ", " + dt.Year.ToString() + 
        ", " + dt.DayOfYear.ToString() + " )";

			ar.Add(sqlStr);

      ms.ExecuteNativeSqlDirect(ar, true);
		}

		///<summary>Sets the selection if any from the presentation objects.</summary>
		///<param name="aSelection">Current selection.</param>
		protected void CompleteSelection(AlfaRefArray aSelection)
		{
			if (!(presObject is AlfaView)) return;

			AlfaView view = (AlfaView)presObject;
			// The selection passes through the view's exit method, which may change it, and is
			// copied back. The view is disposed before any stored error is rethrown.
			view.SelectorInfo.Selection.Set(aSelection);
			view.OnExitMethod(true);

			aSelection.Set(view.SelectorInfo.Selection);

			view.Dispose();

			if (view.ErrorState.Exception != null)
			{
				Exception exc = view.ErrorState.Exception;
				// Solution exceptions are rethrown as a new TorlafenSolutionException; any other
				// exception is rethrown as is.
				if (exc is AlfaSolutionException) throw new AlfaSolutionException(exc);
				throw exc;
			}
		}
    /// <summary>Change the culture.</summary>
    /// <param name="e">Event.</param>
    public void ChangeMMCulture(PresentationEvent e)
		{
		}

		/// <summary>Change the culture for data.</summary>
    /// <param name="e">Event.</param>
    public void ChangeDataCulture(PresentationEvent e)
		{
			// Anything but a boxed int leaves the culture unchanged. The sender is rescanned after
			// the culture is set.
			if (e.Arg == null || !(e.Arg is int)) return;
			int culture = (int)(e.Arg);

			e.Sender.SetDataCulture(culture);
			e.Sender.RescanObject();
		}

    /// <summary>Decision whether rescan after executing action.</summary>
    /// <param name="e">Event.</param>
    protected void SetNeedRescan(PresentationEvent e)
		{
			// Issue 6624 start
			if (e.ActionInfo != null && e.ActionInfo.Name.Equals("PublishObject"))
			{
				e.NeedRescan = false;
				return;
			}
			// Issue 6624 end

			if (e.ActionInfo != null && !e.ActionInfo.RescanAfterExecution)
			{
				e.NeedRescan = false;
				return;
			}
			// An event without action info always rescans.
			e.NeedRescan = true;
		}

    protected void RescanObject(PresentationEvent e)
		{
			SetNeedRescan(e);
      // Issue 6497, in case of an close error while editing, we need to save the current
      // column widths and sort informations so that they will be shown to the user 
      // again when the grid is presented
      if (e.Sender is AlfaPresentationObject)
      {
        ((AlfaPresentationObject)(e.Sender)).SaveRunTimeSettings();
      }
		}

    protected AlfaRefArray UploadFiles(PresentationEvent ev)
    {
      AlfaRefArray doclist = new AlfaRefArray();
      // With no uploaded files, an empty list is returned and no state changes.
      if (files == null || files.Count == 0) return doclist;

      var po = (AlfaPresentationObject)ev.Sender;
      switch (ev.Type)
      {
        case PresentationEventType.UploadFile_Close:
          if (po is AlfaDocumentDesktop)
          {
            FileExtensionLists lists = DownloadManager.GetFileExtensionList(ms);
            ev.NeedRescan = true;
            AlfaDocumentDesktop dt = po as AlfaDocumentDesktop;
            DocNodeInfo folder = dt.GetCurrentDocFolder();
            AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "PATH,EXTERNAL_SOURCE_ID");
            if (!folder.Reference.IsEmpty) sql.Where = string.Format("PARENT = '{0}'", folder.Reference);
            else sql.Where = "PARENT IS NULL";

            AlfaDataSet check = ms.GetDataSet(sql);
            // Existing documents in the folder are indexed by PATH. A matching path reloads the
            // first matching row's document; a new path uploads a new document.
            Hashtable ht = check.CreateHashTableForColumn("PATH");
            foreach (var file in Files)
            {
              string filename = file.FileName;
              // On the document desktop, disallowed extensions are skipped silently.
              if (!lists.IsExtensionAllowed(filename)) continue;

              string path = Path.Combine(folder.Path, filename);
              AlfaIntArray list = ht[path] as AlfaIntArray;
              if (list == null || list.Count == 0)
              {
                ms.DocManager.UploadDocument(folder, filename, file.InputStream, DateTime.Now, DateTime.Now, null, null, null);
              }
              else
              {
                DocNodeInfo info = new DocNodeInfo(DocNodeType.Document);
                info.Name = filename;
                info.Path = path;
                info.Reference = check[list[0]].Reference;
                info.ExternalId = check.GetString(list[0], "EXTERNAL_SOURCE_ID");
                ms.DocManager.ReloadDocument(info, file.InputStream);
              }
            }
            dt.Clear();
          }
          else
          {
            foreach (var file in Files)
            {
              // Other senders keep the files as temporary files and return their paths in
              // ResultFiles.
              string outFileName = SaveTempFile(po, file);
              ev.ActionInfo.ResultFiles.Add(outFileName);
            }
          }
          break;

        case PresentationEventType.Selector_Close:
          // For the selector, uploads happen only when storage is not the database. The target
          // folder is the external or the default storage folder.
          if (ms.DocManager.StorageType != DocStorageType.InternalStorage)
          {
            // Upload new documents into the defined folder
            string folderPath = ms.DocManager.StorageType == DocStorageType.ExternalFileSystem ? AlfaDocMan.ExternalStorageFolderPath : ms.DocManager.DefaultStoragePath;
            DocNodeInfo dni = ms.DocManager.FindFolderByPath(folderPath);
            if (dni != null)
            {
              FileExtensionLists lists = DownloadManager.GetFileExtensionList(ms);
              foreach (var file in Files)
              {
                string filename = file.FileName;
                // In the selector, a disallowed extension stops the whole upload with an error.
                if (!lists.IsExtensionAllowed(filename)) throw new AlfaSolutionException(Tr.Translate(string.Format("File blocked from upload: {0}", filename)));
                try
                {
                  var newDocInfo = ms.DocManager.UploadDocument(dni, file.InputStream, filename);
                  var newDoc = newDocInfo.Reference;
                  if (!newDoc.IsEmpty) doclist.Add(newDoc);
                }
                catch (Exception ex)
                {
                  // A failed single upload is logged and left out of the returned list.
                  LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                }

              }
            }
          }

          break;
      }
      // Uploaded files are consumed once. They stay set only when an exception leaves the method
      // early.
      files = null;
      return doclist;
    }

    private string SaveTempFile(AlfaPresentationObject aPO, AlfaRequestFile file)
    {
      // A Guid between name and extension keeps temp names unique, e.g. "report.pdf" becomes
      // "report_<guid>.pdf". The path is tracked in TmpFiles.
      string toBeWritten = Path.GetFileNameWithoutExtension(file.FileName) + "_" + AlfaGuid.New() + Path.GetExtension(file.FileName);
      string outFileName = AlfaRunTimeEnv.GetTmpPhysFileName(toBeWritten);
      file.SaveAs(outFileName);
      aPO.TmpFiles.Add(outFileName);
      return outFileName;
    }
    /// <summary>Is a valid event.</summary>
		/// <param name="ev">Event.</param>
		public virtual bool IsValidEvent(PresentationEvent ev)
    {
      return true;
    }
    #endregion Private and protected methods
  }
}
