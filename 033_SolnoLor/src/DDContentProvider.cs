/*
 * Runs a web diagram designer page. On the first request it loads a diagram, which may be a
 * work-in-progress copy, rescans it, builds the page controls and sends the diagram to the client
 * as JSON. On later requests it handles client diagram events: HandleEvent passes ordinary
 * presentation events to the base handler and sends diagram actions to HandleDiagramEvent, which
 * joins chunked payloads, synchronizes the client copy and branches on the event type. Actions
 * that need a dialog run in two halves: PreparePresentationEvent parks the diagram event on the
 * original event and chains a follow-up, then TryToCompleteDiagramAction and
 * CompletePresentationDiagramAction finish the change inside an undo group once the reply arrives.
 * The diagram and converter fields are shared state that each request reloads from the event
 * sender, and the clipboard lives in the session under "clipinfo".
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using PrideRen.Html;
using TelbeVo;


namespace SolnoLor
{
	/// <summary>
	/// Subclasses can change the behaviour through ToolPage, CreateDesignerControl, IsRescanNeeded,
	/// ValidateAccessRights, CreateDiagramJS and HandleDiagramEventTypes; everything else in this
	/// class works on the diagram and dc fields.
	/// </summary>
	public class DDContentProvider : ApplicationContentProvider, IDiagramDesignProvider
	{
		/// <summary>
		/// Set by CreateContent on the initial page, and reloaded from the sending designer object
		/// in HandleDiagramEvent and TryToCompleteDiagramAction. Most helpers below read it without
		/// a null check.
		/// </summary>
		protected AlfaDiagram diagram = null;
		/// <summary>
		/// Converts between server diagram objects and the client JSON model. It is stored on the
		/// editor's JSConverter so that later requests get the same instance back together with the
		/// diagram.
		/// </summary>
		protected DiagramJSONConverter dc = null;
        /// <summary>
        /// While false, its initial value, CreateContent asks the designer control to check for
        /// unsaved changes.
        /// </summary>
        protected bool bWithoutApp = false;

		public DDContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState)
		{}

		public DDContentProvider(SolnoLor.Common.ContentProvider aProvider) : base(aProvider)
		{}

		public override void InitSubSession()
		{
			base.InitSubSession();
		}

		/// <summary>
		/// Creates the per-session clipboard holder on first use, so a Copy or Cut in one request
		/// and a Paste in a later one share one buffer. It never returns null.
		/// </summary>
		AlfaDiagramClipInfo GetClipInfo()
		{
			AlfaDiagramClipInfo ret = (AlfaDiagramClipInfo)session["clipinfo"];
			if(ret==null) {
				ret = new AlfaDiagramClipInfo();
				session["clipinfo"] = ret;
			}
			return ret;
		}

		/// <summary>
		/// Paste is offered whenever the session buffer is non-null. CreateClipInfo clears the
		/// buffer before it tries a copy, so a failed copy also turns paste off.
		/// </summary>
		bool IsPasteAvailable()
		{
			AlfaDiagramClipInfo info = GetClipInfo();
			return (info.Buffer!=null);
		}

		/// <summary>
		/// The direct cast throws InvalidCastException if the engine has another type, so every
		/// caller assumes the designer engine.
		/// </summary>
		DiagramBaseEngine GetDiagramEngine(AlfaDiagram aDiagram)
		{
			return (DiagramBaseEngine)aDiagram.Engine;
		}

		/// <summary>
		/// A null PresentationObject casts to null, and LoadDiagram checks for that case; an object
		/// of another type makes the cast throw.
		/// </summary>
		AlfaPresentationDiagramEditor GetPresentationObject(AlfaDiagram aDiagram)
		{
			return (AlfaPresentationDiagramEditor)aDiagram.Engine.PresentationObject;
		}

		/// <summary>
		/// When the model source has no user, the check is skipped. Otherwise a user without
		/// designer access stops page creation with a login exception.
		/// </summary>
		protected virtual void ValidateAccessRights()
		{
			if (App.ModelSource.User != null) 
            {
                if (!App.ModelSource.User.HasDiagramDesignerAccess)
				    throw new AlfaLoginException(AlfaError.XSDesigner_NotAllowed);
			}
		}

        /// <summary>
        /// Page name that CreateContent passes to RecreateUrl when it rewrites the request URL.
        /// </summary>
        protected virtual string ToolPage
        {
            get { return "DD.aspx"; }
        }

        /// <summary>
        /// Factory hook for the designer control. This default ignores the diagram argument.
        /// </summary>
        protected virtual DiagramDesignerControl CreateDesignerControl(AlfaPresentationDiagramEditor anEditor, AlfaDiagram aDiagram)
        {
            return new DiagramDesignerControl(anEditor);
        }

        /// <summary>
        /// While true, which is the default, LoadDiagram marks the diagram dirty, rescans it and
        /// looks for a newer work-in-progress version. An override that returns false skips all
        /// three.
        /// </summary>
        protected virtual bool IsRescanNeeded
        {
            get { return true; }
        }

		/// <summary>
		/// Builds the first designer page. The diagram must be loaded and wired to the editor
		/// before the controls are created, and the JSON and scripts are queued only after
		/// AddRootDiv, so the client gets markup first and diagram data after it.
		/// </summary>
		public override void CreateContent()
		{
			// The pending event is saved around Clear and put back, so an action that was waiting
			// on a pending event survives the presentation-manager reset.
			PrideRen.PresentationEvent ev = PresentationManager.PendingEvent;
			PresentationManager.Clear();
			PresentationManager.PendingEvent = ev;

			// When a login page is needed, rendering stops here; ValidateAccessRights then throws
			// if the user lacks designer access.
			if(LoginRequired(null)) return;
			ValidateAccessRights();

			ContentObject obj=null;

			AddUserDependentInfo();
			GenericControl rootControl = CreatePageRootDiv();

			// The root div is absolute, full size, with hidden overflow.
			rootControl.Style["position"] = "absolute";
			rootControl.Style["width"] = "100%";
			rootControl.Style["height"] = "100%";
			rootControl.Style["overflow"] = "hidden";

			// Without a Ref parameter the empty reference goes to LoadRuntimeDiagram as it is.
			AlfaReference anSvcRecRef = AlfaReference.Empty;
			string url = args.GetAttribute("url");
			NameValueCollection vals = TelbeVo.WebUtils.GetUrlParams(url);

			if(vals["Ref"] != null) anSvcRecRef = new AlfaReference(vals["Ref"]);

			AlfaReference aWINPD = AlfaReference.Empty;
			// A WINPD parameter selects a work-in-progress copy to load in place of the runtime
			// diagram.
			if(vals["WINPD"] != null) aWINPD = new AlfaReference(vals["WINPD"]);

			// When either "tab" or "WINPD" is present, the page URL is rebuilt through RecreateUrl
			// with the names "tab,WINPD".
			if (vals["tab"]!=null || vals["WINPD"]!=null)
				RecreateUrl(ToolPage, url, "tab,WINPD");				

            // LoadDiagram throws on a load or rescan failure, so nothing below runs for a diagram
            // that failed to load.
            LoadDiagramInfo info = LoadDiagram(anSvcRecRef, aWINPD);
            diagram = info.Diagram;
			// Several later steps rescan the designer only when LayoutMode is off, so the page
			// starts with it off.
			diagram.LayoutMode = false;

			diagram.Engine.CreateDiagramButtons();
  
            // // activate UndoManager
			diagram.UndoManager.Activate();

			// Create AlfaView, AlfaControl
			AlfaPresentationDiagramEditor ediagram = GetPresentationObject(diagram);
			// The view and control are built only to carry the editor as the current view's
			// presentation object.
			AlfaViewDef def = new AlfaViewDef();
			PrideRen.AlfaView view = new PrideRen.AlfaView(App.ModelSource, def, "V_DD");
			PrideRen.AlfaControl control = new PrideRen.AlfaControl(view, new AlfaControlDef(), "C_DD");
			view.Controls.Add(control);
			// HandleDiagramEvent later reads Diagram, JSConverter and EVChunk back from the event
			// sender; setting them on this editor is how the diagram and converter carry over
			// between requests.
			control.PresentationObject = ediagram;

			App.SetCurrentView(view);

			// initialize diagram converter
			dc = new DiagramJSONConverter(diagram);

			DiagramDesignerControl disigner = null;
			if (ediagram != null) 
			{
				ediagram.Diagram = diagram;
				ediagram.JSConverter = dc;
				// Starts with no partial chunk, so a payload left half sent by an earlier page
				// cannot be merged into new events.
				ediagram.EVChunk = null;

                disigner = CreateDesignerControl(ediagram, diagram);
				rootControl.Controls.Add(disigner);
				// Taken from the session clipboard, so a copy made before the page was reloaded
				// can still be pasted.
				disigner.PasteAvailable = IsPasteAvailable();
                // The designer also gets the load result, which carries the error, status and
                // work-in-progress flags.
                disigner.CheckUnsaved = !bWithoutApp;
                disigner.LoadInfo = info;
				disigner.Create();
			}

			ObjectNavigator navigator = new ObjectNavigator(this);
			rootControl.Controls.Add(navigator);

			ShieldControl shield = new ShieldControl(this);
			rootControl.Controls.Add(shield);

			GenericControl linkControl = new LinkHelper(this);
			rootControl.Controls.Add(linkControl);

			GenericControl scontrol = new StereotypeSelector(this);
			rootControl.Controls.Add(scontrol);

			GenericControl lcontrol = new LeadLanguageSelector(this);
			rootControl.Controls.Add(lcontrol);

            // Each dialog form is created up front and added to the root, so its markup is already
            // on the page when the designer opens it.
            DD_FontPropertiesForm ffdialog = new DD_FontPropertiesForm(this);
            ffdialog.CreateContent(true);
            rootControl.Controls.Add(ffdialog);

            DD_PoolPropertiesForm poolpropsdialog = new DD_PoolPropertiesForm(this);
            poolpropsdialog.CreateContent(true);
            rootControl.Controls.Add(poolpropsdialog);

            DD_PoolLanePropertiesForm lanepropsform = new DD_PoolLanePropertiesForm(this);
            lanepropsform.CreateContent(true);
            rootControl.Controls.Add(lanepropsform);

            DD_ColorPickerForm colordialog = new DD_ColorPickerForm(this);
            colordialog.CreateContent(true);
            rootControl.Controls.Add(colordialog);

			TimeoutWarningOverlay to = new TimeoutWarningOverlay();
			rootControl.Controls.Add(to);
						                     
			AddRootDiv(rootControl, true);

            // Image paths are set on the converter before the diagram is serialized below.
            dc.ImageRenderInfo.SmallIconPath = AlfaRunTimeEnv.SmallIconsPath;
            dc.ImageRenderInfo.DocImagePath = AlfaRunTimeEnv.TmpRelativePath;

			DiagramJS jsd = CreateDiagramJS(diagram);
			// The converter's known-type list goes to the serializer so the derived diagram object
			// types survive in the JSON.
			string varCMS = WebUtils.SerializeJSObject(jsd, DiagramJSONConverter.GetDiagramKnownTypes());
			AlfaStrArray iconList = dc.DownloadIDocImages();

			// The "dd_diagram" content object carries the diagram JSON; the designer's scripts
			// follow in a separate object.
			obj = new ContentObject("dd_diagram");
			obj.Json = varCMS;

			contentObjects.Add(obj);

            if (disigner != null)
            {
		        obj = new ContentObject("");
			    obj.Script = disigner.GetScripts();
			    contentObjects.Add(obj);
            }

			// The caption goes into a JavaScript string literal, so double quotes are removed and
			// backslashes doubled. For example, a"b\c becomes ab\\c.
			string caption = ediagram.GetDiagramCaption();
			caption = caption.Replace("\"", "");
			caption = caption.Replace("\\", "\\\\");
			AddContentObject("", null, string.Format("document.title = \"{0}\";",caption.CleanInvalidXmlChars()));

			// Set by LoadDiagram when a newer work-in-progress version exists; the confirmation
			// form passes the answer to the client designer variable.
			if(info.OpenWorkInProgressForm)
				CreateConfirmOpenWorkInProgressForm(DiagramDesignerControl.VarName);

			// A non-empty message here means the work-in-progress copy failed and the runtime
			// diagram was loaded instead.
			if(info.ErrorMessage!="") CreateErrorMessageForm(info.ErrorMessage);
			if(ediagram.IsShowMode) CreateShowModeMessageForm();
            AddContentObject("", null, ControlRenderingHelper.GetGlobalScripts());
        }

        /// <summary>
        /// Hook for building the client diagram model. The default delegates to the converter
        /// created in CreateContent.
        /// </summary>
        protected virtual DiagramJS CreateDiagramJS(AlfaDiagram aDiagram)
        {
            return dc.CreateDiagramJS(aDiagram);
        }

		void CreateShowModeMessageForm()
		{
            // Shown as an information box when the editor is in show mode.
            string sBody = Tr.Translate("Either you do not have permission to edit this object or the diagram has been locked by another user.");
            PrideRen.EventMessage em = new EventMessage(sBody, MessageType.Info, MessageBoxButtons.OK);
            MessageForm f = MessageForm.Create(this, em, null);
		}

		void CreateErrorMessageForm(string anErrorMessage)
		{
			// Error box with one OK button, used for the fallback message that LoadDiagram
			// returns.
			PrideRen.EventMessage em = new EventMessage(anErrorMessage, MessageType.Error, MessageBoxButtons.OK);
			MessageForm f = MessageForm.Create(this, em, null);
		}

        /// <summary>
        /// Loads the diagram the designer will edit. It tries a work-in-progress copy first, then
        /// falls back to the runtime diagram, prepares the draw state and runs an optional rescan.
        /// Every fatal path disposes the diagram before it throws, so a failed load never leaves a
        /// live diagram behind.
        /// </summary>
        LoadDiagramInfo LoadDiagram(AlfaReference aRef, AlfaReference aWINPDRef)
		{
			string errorMessage = "";
			string statusMessage = "";
			AlfaModelSource model = App.ModelSource;
			AlfaDiagramManager dmanager = model.DiagramManager;
			AlfaDiagram d = null;
			// A failed work-in-progress load is not fatal. The message is kept, the copy is
			// disposed and the runtime diagram is loaded below.
			if (!aWINPDRef.IsEmpty) 
			{
				d = dmanager.LoadWorkInProgressDiagram(aWINPDRef,model);
				if(d.ErrorState.IsError)
				{
					errorMessage = string.Format(Tr.Translate("An error occurred regarding the Work in Progress functionality in the diagram: {0}. The original diagram was loaded."), d.ErrorState.Message);
					d.Dispose();
					d = null;
				}
			}

			// Reached both when no WINPD was given and after a failed work-in-progress load.
			if(d==null) d = dmanager.LoadRuntimeDiagram(aRef,model);
			
			// Errors on the runtime diagram have no fallback, so they are raised as solution
			// exceptions.
			if(d.ErrorState.IsError)
			{
				AlfaSolutionException e = new AlfaSolutionException(d.ErrorState.Message);
				d.Dispose();
				throw e;
			}
						
			AlfaPresentationDiagramEditor pd = GetPresentationObject(d);
			// Any other presentation object type casts to null here and is treated as an invalid
			// diagram.
			if (pd == null) 
			{
				errorMessage = Tr.Translate("Invalid diagram object");
				AlfaSolutionException e = new AlfaSolutionException(errorMessage);
				d.Dispose();
				throw e;
			}

			d.UndoManager.AddEmptyGroup = true;
			// Fresh draw state with origin (0,0) and the standard design render type, assigned to
			// the diagram before any rescan.
			AlfaDiagramDrawState state = new AlfaDiagramDrawState(null, null, App.ModelSource.GuiScheme);
			state.DefWinOrigin = new System.Drawing.Point(0, 0);
			state.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			state.SetInitialState();
			
			d.State = state;
			// An empty format name becomes the default format.
			if(d.Format=="") d.Format = AlfaDiagramFormat.DefaultFormatName;

            bool bOpenWIP = false;

            if (IsRescanNeeded)
			{
				d.Dirty = true;
				// With RescanOnLoad the diagram is brought up to date for real. Otherwise a traced
				// rescan runs, and if it recorded any undoable change the status message notes
				// that the diagram is out of date; UndoTracedRescan is then called.
				if(d.Attributes.RescanOnLoad) 
				{
					d.Rescan();
					if(d.ErrorState.IsError)
					{
						Exception e = d.ErrorState.Exception;
						d.Dispose();
						throw new Exception(Tr.Translate("Error on rescan diagram") , e);
					}
				}
				else
				{
					// Trace-Rescan
					d.TracedRescan();
					if(d.ErrorState.IsError)
					{
						Exception e = d.ErrorState.Exception;
						d.Dispose();
						throw new Exception(Tr.Translate("Error on rescan diagram") , e);
					}
					if(d.UndoManager.CanUndo)
						statusMessage = Tr.Translate("The diagram does not represent completely current information. Automated updating has been disabled by the designer of the diagram.");
					d.UndoTracedRescan();
				}

				// The newer-version check runs only when a runtime diagram was requested. A found
				// version is stored in NewerVersion, which CreateReloadEvent later adds as WINPD,
				// and it sets the flag that makes CreateContent ask the user.
				if(aWINPDRef.IsEmpty) 
				{
					AlfaReference newVer = dmanager.GetNewerVersion(aRef,model);
					if(!newVer.IsEmpty)
					{
						d.NewerVersion = newVer;
						bOpenWIP = true;
					}
				}
			}

			d.Engine.OnStartDesigner();
			// Rebuilds the id lookup that later client events use to find objects by their string
			// ids.
			d.RecreateIdHash();
            return new LoadDiagramInfo() { Diagram=d, ErrorMessage=errorMessage, StatusMessage=statusMessage, OpenWorkInProgressForm=bOpenWIP};			
		}

		/// <summary>
		/// Returns null for a null event, a null sender or a sender that is not a diagram designer.
		/// </summary>
		protected IPresentationDiagramDesigner GetPresentationDiagramDesigner(PresentationEvent ev)
		{
			if (ev == null) return null;
			IPresentationObject po = ev.Sender;
			if (po != null && po is IPresentationDiagramDesigner)
				return po as IPresentationDiagramDesigner;
			return null;
		}

		/// <summary>
		/// After the base handling, a script call is queued that puts the client designer back into
		/// select mode.
		/// </summary>
		protected override void HandleException(System.Exception ex)
		{
			base.HandleException(ex);
			AddContentObject("", null, DiagramDesignerControl.VarName + ".SwitchToSelectMode();");
		}

		/// <summary>
		/// At modal level 0 the base application rescan is skipped for events that are
		/// DiagramAction_Complete, or that wait on one. Those actions send their own changes from
		/// CompletePresentationDiagramAction.
		/// </summary>
		protected override void RescanApplication(PrideRen.PresentationEvent ev)
		{
            if (PresentationManager.ModalLevel == 0 &&
				(ev.BaseType == PresentationEventType.DiagramAction_Complete || 
					(ev.PendingEvent != null && ev.PendingEvent.BaseType == PresentationEventType.DiagramAction_Complete)))
				return;

			base.RescanApplication(ev);
		}

		/// <summary>
		/// Turns a finished file upload into an UploadFile_Completed event for the current
		/// presentation object, handles it like any other event, then lets a waiting diagram action
		/// finish. Any exception goes to HandleException, which also puts the client back into
		/// select mode.
		/// </summary>
		public override void UploadFiles()
		{
			try
			{
				IPresentationObject sender = PresentationManager.GetCurrentPresentationObject();
				PresentationEvent ev = new PresentationEvent(sender, PresentationEventType.UploadFile_Completed);
				// The upload event is chained both ways to the current event (PendingEvent and
				// NextEvent), so the handler can find what the upload answered.
				if (PresentationManager.CurrentEvent != null) 
				{
					ev.PendingEvent = PresentationManager.CurrentEvent;
					PresentationManager.CurrentEvent.NextEvent = ev;
				}

				// The uploaded files are copied into a new list on the current handler before the
				// event is handled.
				PresentationManager.CurrentHandler.Files = new List<Microsoft.Extensions.FileProviders.IFileInfo>(context.Files);
				PresentationManager.HandleEvent(ev);
				HandlePresentationManagerResponse(ev);
				if (ev.NeedRescan) RescanApplication(ev);
				TryToCompleteDiagramAction(ev);
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Entry point for client requests after the first page. Session checks come first, then
		/// ordinary presentation events go to the base handler and DiagramAction events go to
		/// HandleDiagramEvent; exceptions are reported through HandleException.
		/// </summary>
		public override void HandleEvent()
		{
			if(!CheckModelSourceStatus()) return;
			// A new sub-session means the designer's server state is gone, so the request is
			// answered as session expired.
			if (subSession.IsNew)
			{
				HandleSessionExpired();
				return;
			}

			// Noted before handling, so the metamodel warning is shown at the end even when the
			// event fails.
			bool bMMUpdated = EnsureMetamodel();
			bool isSessionKilled = false;
			try
			{
				PresentationEvent ev = CreateEventFromRequest();

				if (ev == null) return;
				if(ev.Type==PresentationEventType.SystemAction_KillSession)
				{
					isSessionKilled = true;
				}
				else
				{
					if(ev.Type!=PresentationEventType.DiagramAction && ev.Type!=PresentationEventType.DiagramAction_Complete)
					{
						PresentationEventType pevt = ev.Type;
						PresentationEvent pendingEvent = null;
						// For UpdateBitmapName and FinishedInput, the event two levels up the
						// pending chain is saved before base handling; if handling stops, that
						// event becomes current again. For a chain X ← Y ← current, X is restored.
						if(pevt==PresentationEventType.UpdateBitmapName && PresentationManager.CurrentEvent != null && PresentationManager.CurrentEvent.PendingEvent!= null)
							pendingEvent = PresentationManager.CurrentEvent.PendingEvent.PendingEvent;

						if(pevt==PresentationEventType.FinishedInput && PresentationManager.CurrentEvent != null && PresentationManager.CurrentEvent.PendingEvent!= null)
							pendingEvent = PresentationManager.CurrentEvent.PendingEvent.PendingEvent;

						base.HandleEventInternal(ev);
						if(pevt==PresentationEventType.UpdateBitmapName && ev.Stop) 
							SetCurrentEvent(pendingEvent);
						if(pevt==PresentationEventType.FinishedInput && ev.Stop) 
							SetCurrentEvent(pendingEvent);

						// A finished presentation event can be the reply that a parked diagram
						// action is waiting for.
						TryToCompleteDiagramAction(ev);
						return;
					}

					// A raw DiagramAction_Complete that arrives here is ignored. Only DiagramAction
					// requests reach HandleDiagramEvent.
					if(ev.Type==PresentationEventType.DiagramAction_Complete) 
						return;

					// Login is checked again before any diagram event changes the diagram.
					if(LoginRequired(null)) return;
					HandleDiagramEvent(ev);
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}

			// The session kill is carried out after the try block; otherwise the model-source
			// status is checked once more.
			if (isSessionKilled)
				HandleKillSession();
			else
				CheckModelSourceStatus();
			if(bMMUpdated) ShowMMRereadWarning();
   		}

		/// <summary>
		/// Handles one client diagram action. Large payloads arrive as several Chunk events: the
		/// first is stored on the designer's EVChunk, the next are appended, and each is answered
		/// with a bare typed event. The final non-chunk event is appended to the collected chunk
		/// and replaces it. The finally block drops a collected chunk that is still held when an
		/// exception leaves this method, so a broken payload is not merged into the next action.
		/// </summary>
		public void HandleDiagramEvent(PrideRen.PresentationEvent ev)
		{
			DDiagramEvent chunk = null;
			IPresentationDiagramDesigner diagramUI = null;
			try
			{
				diagramUI = GetPresentationDiagramDesigner(ev);
				if (diagramUI != null)
				{
					// The fields are reloaded from the sender. If the sender is not a designer,
					// the values from the earlier request stay, and a null diagram fails just
					// below.
					diagram = diagramUI.Diagram;
					dc = diagramUI.JSConverter as DiagramJSONConverter;						
					chunk = diagramUI.EVChunk as DDiagramEvent;
				}
				
				if(diagram==null)
				{
					throw new Exception(Tr.Translate("Diagram server object not found"));
				}

				DiagramActionHelper actionHelper = new DiagramActionHelper(this, GetPresentationObject(diagram), dc);
				actionHelper.SetDesignName = false;
				actionHelper.CheckActionInfo(ev);
				
				DDiagramEvent dev = actionHelper.GetEventObject(ev) as DDiagramEvent;
				if (dev == null)
				{
					throw new Exception(Tr.Translate("Diagram event object not found"));
				}

				// Refreshed on every event, so each reply shows the current clipboard state.
				dev.pasteAvailable = IsPasteAvailable();

				// dev.type must match a DDiagramEventType member name exactly. Otherwise
				// Enum.Parse throws, and HandleEvent's catch reports the error.
				DDiagramEventType devType = (DDiagramEventType)Enum.Parse(typeof(DDiagramEventType), dev.type);

				if (devType == DDiagramEventType.Chunk)
				{
					if(chunk==null) 
					{
						// The first chunk is stored on the designer for the next request. Later
						// chunks are appended to the stored one.
						if(diagramUI!=null) diagramUI.EVChunk = dev;
					}
					else 
					{
						actionHelper.AppendChunk(chunk, dev);
					}
					chunk = null;
					// Only the chunk's type is echoed back, with the argument cleared, so the
					// payload is not returned to the client.
					ev.Arg = "";
					DDiagramEvent devn = new DDiagramEvent();
					devn.type = dev.type;
					ev.Result = DiagramActionHelper.SerializeEvent(devn);
					PutEventIntoResponce(ev);
					return;
				}

				// Final part of a chunked payload: it is joined onto the collected parts, takes
				// the final type, and the designer's buffer is cleared.
				if(chunk!=null)
				{
					actionHelper.AppendChunk(chunk, dev);
					chunk.type = dev.type;
					dev = chunk;
					if(diagramUI!=null) diagramUI.EVChunk = null;
					chunk = null;
				}

				// Synchronize client version of diagram object with Server
				if (actionHelper.SynchronizeDiagram(dev))
				{
					// Put Synchronization event at first position
					PresentationEvent syncEv = actionHelper.CreateClearSyncEvent(ev);
					PutEventIntoResponce(syncEv);
				}

				ev.Result = ""; // empty result	
					
				// AbortHandling means the type handler has already queued its response or started
				// a dialog, so nothing more is sent here.
				HandleEventByTypesResult attr = HandleDiagramEventTypes(devType, dev, ev, actionHelper);
				if(attr==HandleEventByTypesResult.AbortHandling) return;
					
				// A work-in-progress copy is saved only when the diagram has that attribute and
				// the handler changed the diagram directly.
				bool bSaveWIP = (attr==HandleEventByTypesResult.SaveWorkInProgressAndContinue);
				if(diagram.Attributes.SaveWorkInProgress && bSaveWIP)
					actionHelper.SaveWorkInProgress(dev);

				PutEventIntoResponce(ev);
			}
			finally
			{
				if (chunk != null)
				{
					if (diagramUI != null) diagramUI.EVChunk = null;
				}
			}
		}

		/// <summary>
		/// Branches one diagram action on its type. Direct edits run at once, serialize the event
		/// and report a change (SaveWorkInProgressAndContinue). Interactive actions get a follow-up
		/// from PreparePresentationEvent, then either make it current and show a form or run it
		/// through the base handler, and return AbortHandling because the real answer comes from
		/// CompletePresentationDiagramAction. The rest fall through with Continue, and the event is
		/// sent with whatever result was set. Assigning anEv inside a case does not change the
		/// caller's event.
		/// </summary>
		protected virtual HandleEventByTypesResult HandleDiagramEventTypes(DDiagramEventType aDevType, DDiagramEvent aDev, PrideRen.PresentationEvent anEv, DiagramActionHelper aHelper)
		{
			bool bTransaction = false;
			anEv.Result = "";

            switch (aDevType)
			{
				// Answers with a navigation to this page that adds the newer version's WINPD, so
				// the work-in-progress copy is loaded.
				case DDiagramEventType.OpenWorkInProgress:
					anEv = CreateReloadEvent(true);
					PutEventIntoResponce(anEv);
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.SaveWorkInProgress:
					aHelper.SaveWorkInProgress(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					break;
				case DDiagramEventType.SelectSource:
					// Needs a command list that selects at least one object; otherwise nothing is
					// sent.
					if (aDev.cmds == null || aDev.cmds.Count == 0)
						return HandleEventByTypesResult.AbortHandling;
					aHelper.SelectObjectsFromIdCommands(aDev.cmds);
					if (diagram.State.Selected.Count == 0) 
						return HandleEventByTypesResult.AbortHandling;
					PresentationEvent pSelectSourceEevent = PreparePresentationEvent(anEv, aDev);
					if (pSelectSourceEevent != null)
					{
						SetCurrentEvent(pSelectSourceEevent);
						aHelper.CreateConfirmSelectSourceForm(aDev);
					}
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.DiagramSettings:
					PresentationEvent pDiagramSetEvent = PreparePresentationEvent(anEv, aDev);
					if (pDiagramSetEvent != null)
					{
						SetCurrentEvent(pDiagramSetEvent);
						aHelper.CreateConfirmDiagramSettingsForm();
					}
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.PageSplitSettings:
					PresentationEvent pPageSplitSetEvent = PreparePresentationEvent(anEv, aDev);
					if (pPageSplitSetEvent != null)
					{
						SetCurrentEvent(pPageSplitSetEvent);
						aHelper.CreateConfirmPageSplitSettingsForm();
					}
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.StandardReorder:
					aHelper.StandardReorder(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.ViewSettings:
					PresentationEvent pViewEvent = PreparePresentationEvent(anEv, aDev);
					if (pViewEvent != null)
					{
						SetCurrentEvent(pViewEvent);
						aHelper.CreateConfirmViewSettingsForm();
					}
					return HandleEventByTypesResult.AbortHandling;
				// PreparePresentationEvent returns a confirmation when someone else saved the
				// diagram since it was loaded; that event has ShowConfirmation and is executed. It
				// returns a change-comment event, already current with its form shown, when the
				// diagram has a change legend. Either way the save is deferred.
				case DDiagramEventType.Save:
					PresentationEvent pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null)
					{
						if (pEvent.ActionInfo != null && pEvent.ActionInfo.ShowConfirmation) 
							ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
				// Reached only when neither a concurrency confirmation nor a change comment is
				// needed, so the diagram is saved at once.
				SaveDiagram(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					break;
				case DDiagramEventType.GenerateNet:
					if (aDev.cmds == null || aDev.cmds.Count == 0)
						return HandleEventByTypesResult.AbortHandling;
					aHelper.SelectObjectsFromIdCommands(aDev.cmds);
					if (diagram.State.Selected.Count == 0) 
						return HandleEventByTypesResult.AbortHandling;
					PresentationEvent pGenerateEvent = PreparePresentationEvent(anEv, aDev);
					if (pGenerateEvent != null)
					{
						SetCurrentEvent(pGenerateEvent);
						aHelper.CreateConfirmGenerateNetForm(diagram.State.Selected);
					}
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.GenerateDefObjects:
					// Unlike GenerateNet, this works on the current selection without reselecting
					// from the command list.
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null)
					{
						SetCurrentEvent(pEvent);
						aHelper.CreateConfirmGenerateDefObjectsForm(diagram.State.Selected);
					}
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.Substitute:
					// With no commands or no selection this breaks to Continue, so the client gets
					// the event with an empty result.
					if (aDev.cmds == null || aDev.cmds.Count == 0) break;
					aHelper.SelectObjectsFromIdCommands(aDev.cmds);
					if (diagram.State.Selected.Count == 0) break;
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null)
					{
						ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					break;
				case DDiagramEventType.AddSubordinates:
					if (aDev.cmds == null || aDev.cmds.Count == 0) break;
					aHelper.SelectObjectsFromIdCommands(aDev.cmds);
					if (diagram.State.Selected.Count == 0) break;
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null)
					{
						ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					break;
				case DDiagramEventType.Details:
					// Opens the first selected object in a new tab. Without a selection the
					// diagram event comes back unchanged and is sent as it is.
					anEv = CreateDiagramNavigationEvent(aDev, anEv);
					HandleNavigationEvent(anEv);
					PutEventIntoResponce(anEv);
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.UpdateGroup:
					if (aDev.cmds == null || aDev.cmds.Count == 0)
						return HandleEventByTypesResult.AbortHandling;
					aHelper.SelectObjectsFromIdCommands(aDev.cmds);
					if (diagram.State.Selected.Count == 0)
						return HandleEventByTypesResult.AbortHandling;
					PresentationEvent pUpdateGroupEvent = PreparePresentationEvent(anEv, aDev);
					if (pUpdateGroupEvent != null)
					{
						SetCurrentEvent(pUpdateGroupEvent);
						// The update-group form is built for the first selected object only.
						CreateConfirmUpdateGroupForm(diagram.State.Selected[0]);
					}
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.CollapseSimLinks:
					aHelper.CollapseSimilarLinks(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.ExpandSimLinks:
					aHelper.ExpandSimilarLinks(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.HideAssocLinks:
					aHelper.HideAssociatedLinks(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.ShowAssocLinks:
					aHelper.ShowAssociatedLinks(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.UpdateAllGroups:
				case DDiagramEventType.UpdateAllGroupsRec:
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null)
					{
						ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					break;
				case DDiagramEventType.ShowAllHidden:
					aHelper.ShowAllHiddenObjects(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.HideSelected:
					aHelper.HideSelectedObjects(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				// Nothing is sent for an unloading client.
				case DDiagramEventType.Unload:
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.ConfirmDelete:
					// Only shows the delete confirmation; the actual Delete arrives later as a
					// separate event.
					aHelper.CreateConfirmDeleteForm(DiagramDesignerControl.VarName, "Delete");
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.Rescan:
					RescanDiagram(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.Move:
					// When WarnOnSemanticLayoutChanges is off, or the engine reports no semantic
					// effect, no event is prepared and the move is finished right away with
					// EndMove.
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null) 
					{
						if(pEvent.ActionInfo!=null && pEvent.ActionInfo.ShowConfirmation)
							ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					aHelper.EndMove(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.Delete:
					// Needs both the diagram payload and a non-empty command list. The ||
					// short-circuits, so Count is read only when cmds is non-null.
					if (!(aDev.d != null && aDev.cmds != null) || aDev.cmds.Count == 0)
						throw new Exception(string.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), aDev.type));
					RemoveObjects(aDev, false);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.Cut:
					if (!(aDev.d != null && aDev.cmds != null) || aDev.cmds.Count == 0)
						throw new Exception(string.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), aDev.type));
					// The selection is copied to the clipboard first; RemoveObjects with true then
					// skips DeleteDesignerObject and only removes the diagram objects.
					bool bCreated = CreateClipInfo(aDev);
					RemoveObjects(aDev, true);
					aDev.pasteAvailable = IsPasteAvailable();
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.Copy:
					if (!(aDev.d != null && aDev.cmds != null) || aDev.cmds.Count == 0)
						throw new Exception(string.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), aDev.type));
					// Copy does not change the diagram. It replies with a bare
					// DiagramAction_Complete whose result is "ok" or "".
					bCreated = CreateClipInfo(aDev);
					PutDiagramEventIntoResponse(DDiagramEventType.Copy, BoolToOK(bCreated));
					return HandleEventByTypesResult.AbortHandling;
				case DDiagramEventType.Paste:
					if (!IsPasteAvailable()) aDev.result = "";
					// With an empty clipboard CreatePastedObjects returns false, so the result
					// becomes "".
					bool bPastedOk = CreatePastedObjects(aDev);
					aDev.result = BoolToOK(bPastedOk);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
				case DDiagramEventType.Create:
					// Needs at least one object in the payload; the create path later uses only
					// the first one.
					if (!(aDev.d != null && aDev.d.objects != null) || aDev.d.objects.Count == 0) 
						throw new Exception(string.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), aDev.type));
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null) 
					{
						ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					break;
				case DDiagramEventType.Edit:
					if (aDev.cmds == null || aDev.cmds.Count == 0)
						throw new Exception(string.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), aDev.type));
					// Unlike SelectObjectsFromIdCommands, every command is looked up here whatever
					// its type; ids that are not in the diagram are skipped.
					diagram.State.Selected.Clear();
					for (int i = 0; i < aDev.cmds.Count; i++)
					{
						AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[aDev.cmds[i].obj];
						if (obj != null) diagram.State.Selected.Add(obj);
					}
					if (diagram.State.Selected.Count == 0)
						return HandleEventByTypesResult.AbortHandling;
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null) 
					{
						ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					break;
				case DDiagramEventType.AttachNavigationDiagram:
					if (aDev.cmds == null || aDev.cmds.Count == 0) break;
					aHelper.SelectObjectsFromIdCommands(aDev.cmds);
					if (diagram.State.Selected.Count == 0) break;
					pEvent = PreparePresentationEvent(anEv, aDev);
					if (pEvent != null)
					{
						ExecutePresentationLevelEvent(pEvent);
						return HandleEventByTypesResult.AbortHandling;
					}
					break;
				case DDiagramEventType.DetachNavigationDiagram:
					// Detaching needs no dialog, so it runs at once and counts as a diagram
					// change.
					aHelper.DetachNavigationDiagram(aDev);
					anEv.Result = DiagramActionHelper.SerializeEvent(aDev);
					bTransaction = true;
					break;
			}

			return bTransaction ? HandleEventByTypesResult.SaveWorkInProgressAndContinue : HandleEventByTypesResult.Continue;
        }

		/// <summary>
		/// AbortHandling means the response, if any, is already queued. The other two values differ
		/// only in whether HandleDiagramEvent saves a work-in-progress copy.
		/// </summary>
		protected enum HandleEventByTypesResult
		{
			SaveWorkInProgressAndContinue = 0,
			AbortHandling = 1,
			Continue = 2
		}

		/// <summary>
		/// DiagramAction and DiagramAction_Complete events become a content object built from the
		/// event, with HideShield set to false. All other events use the base response.
		/// </summary>
		public override void PutEventIntoResponce(PrideRen.PresentationEvent ev)
		{
            if (ev.Type != PresentationEventType.DiagramAction && ev.Type != PresentationEventType.DiagramAction_Complete)
            {
                base.PutEventIntoResponce(ev); 
            }
            else
            {
		        ContentObject co = new ContentObject(ev); 
                contentObjects.Add(co);
			    co.HideShield = false;
            }
		}

        /// <summary>
        /// Runs a prepared event through the base handler. If the handling sets Stop, the parked
        /// diagram action is tried right away.
        /// </summary>
        protected void ExecutePresentationLevelEvent(PresentationEvent ev)
        {
            base.HandleEventInternal(ev);
            if (ev.Stop) TryToCompleteDiagramAction(ev);
        }

        /// <summary>
        /// Finishes a parked diagram action once its dialog or sub-action is done. Any pending
        /// event runs first. Then, if the current event is a DiagramAction_Complete set up by
        /// PreparePresentationEvent, the fields are reloaded from its sender and the action is
        /// completed, with ev as the reply. A null result means a new confirmation was started or
        /// there is nothing to send.
        /// </summary>
        protected void TryToCompleteDiagramAction(PresentationEvent ev)
        {
            if (PresentationManager.PendingEvent != null)
            {
                ExecutePendingEvent(ev);
            }

            if (PresentationManager.CurrentEvent != null && PresentationManager.CurrentEvent.BaseType == PresentationEventType.DiagramAction_Complete)
            {
                IPresentationDiagramDesigner diagramUI = GetPresentationDiagramDesigner(PresentationManager.CurrentEvent);
                if (diagramUI != null)
                {
                    diagram = diagramUI.Diagram;
                    dc = diagramUI.JSConverter as DiagramJSONConverter;
                }

                ev = CompletePresentationDiagramAction(PresentationManager.CurrentEvent, ev);
                if (ev != null)
                {
                    PutEventIntoResponce(ev);
                }
            }
        }

        /// <summary>
        /// Client protocol for success flags: "ok" for true and an empty string for false.
        /// </summary>
        protected string BoolToOK(bool bVal)
        {
            return (bVal) ? "ok" : "";
        }

		/// <summary>
		/// The pending slot is cleared before handling, so the event cannot run again if handling
		/// reaches this method a second time. The current event's NeedRescan is carried over.
		/// </summary>
		protected void ExecutePendingEvent(PresentationEvent e)
		{
			if (PresentationManager.PendingEvent != null)
			{
				PresentationEvent pe = PresentationManager.PendingEvent;
				pe.NeedRescan = e.NeedRescan;
				PresentationManager.PendingEvent = null;
				PresentationManager.HandleEvent(pe);
				pe = HandlePresentationManagerResponse(pe);
			}
		}

		/// <summary>
		/// Uses only "id" commands to select objects, then builds a Navigate action for the first
		/// selected object's reference in a new tab. With no commands or no match it returns the
		/// original event.
		/// </summary>
		protected PresentationEvent CreateDiagramNavigationEvent(DDiagramEvent dev, PresentationEvent ev)
		{
			if (dev.cmds == null || dev.cmds.Count == 0) return ev;

			SelectObjectsFromIdCommands(dev.cmds);
			if (diagram.State.Selected.Count == 0) return ev;

			AlfaDiagramObject node = diagram.State.Selected[0];

			PresentationEvent newEvent = new PresentationEvent(ev);
			newEvent.Arg = null;
			newEvent.Type = PresentationEventType.Action;
			newEvent.SubType = ButtonOperation.Navigate;
			newEvent.ActionInfo = new AlfaActionInfo("Navigate", ButtonOperation.Navigate);
			newEvent.ActionInfo.Reference = node.ObjRef;
			newEvent.NewTab = 1;
			return newEvent;
		}
		
		/// <summary>
		/// Replaces the first selected node's object reference with the first chosen reference. The
		/// ObjRef change is recorded as an undo command before the engine runs. So when the engine
		/// returns false, CompletePresentationDiagramAction's bOk stays false and its undo group
		/// rolls the change back. The cast throws if the first selected object is not a node.
		/// </summary>
		protected bool SubstituteNodeInternal(DDiagramEvent dev)
		{
			if (diagram.State.Selected.Count == 0) return false;
			if (dev.State.Refs == null || dev.State.Refs.Count == 0) return false;
			
			DiagramBaseEngine engine = GetDiagramEngine(diagram);

			AlfaReference NewReff = dev.State.Refs[0];
			bool flag = false;
			
			try
			{
				AlfaDiagramNode node = (AlfaDiagramNode)diagram.State.Selected[0];
				AlfaDiagramPropertyInfo pi = new AlfaDiagramPropertyInfo(node, "ObjRef");
				pi.SourceValue = node.ObjRef;
				pi.TargetValue = NewReff;
				AlfaDiagramCommandModifyProperty cmd = new AlfaDiagramCommandModifyProperty(diagram, node, pi);
				diagram.UndoManager.AddCommand(cmd);
				
				flag = engine.SubstituteNode(node, NewReff);

				if (flag)
				{
					// RemoveFromGroup is set only by a "yes" or "ok" answer in the ConfirmGroup
					// step.
					if (dev.State.RemoveFromGroup && node.GroupOwner != null)
						node.GroupOwner.RemoveGroupItem(node); 
					diagram.Modified = true;
					diagram.Dirty = true;
					engine.RescanDesignerDiagram();
				}
			}
			finally
			{
			}

			return flag;
		}

		/// <summary>
		/// Adds every chosen reference as a subordinate of the first selected node. A false result
		/// leaves bOk false in the caller, whose undo group then reverts any partial change.
		/// </summary>
		protected bool AddSubordinatesInternal(DDiagramEvent dev)
		{
			if (diagram.State.Selected.Count == 0) return false;
			if (dev.State.Refs == null || dev.State.Refs.Count == 0) return false;

			DiagramBaseEngine engine = GetDiagramEngine(diagram);
			bool flag = false;

			try
			{
				AlfaDiagramNode node = (AlfaDiagramNode)diagram.State.Selected[0];
				
				flag = engine.AddSubordinatesNodes(node, dev.State.Refs);

				if (flag)
				{
					diagram.Modified = true;
					diagram.Dirty = true;
					engine.RescanDesignerDiagram();
				}
			}
			finally
			{
			}

			return flag;
		}

		/// <summary>
		/// Applies the dialog's grid settings to the first selected group and actualizes it with
		/// LayoutMode off; the finally block restores the mode even when an exception occurs. When
		/// "keep" was not ticked, table layout is switched off again after actualizing, so the grid
		/// is applied once and not kept.
		/// </summary>
		protected bool UpdateGroupInternal(DDiagramEvent dev, PrideRen.PresentationEvent ev)
		{
			if (diagram.State.Selected.Count == 0) return false;
			
			DiagramBaseEngine engine = GetDiagramEngine(diagram);
			bool saved = diagram.LayoutMode;
			diagram.LayoutMode = false;
			bool flag = false;
			try
			{
				AlfaDiagramNode node = (AlfaDiagramNode)diagram.State.Selected[0];
				
				bool keep;
				SetGroupLayoutValues(node, ev, out keep);

				if (engine.ActualizeGroup(node)) 
				{
					diagram.Modified = true;
					diagram.Dirty = true;
					engine.RescanDesignerDiagram();
					flag = true;
				}
				if(!keep) node.GroupTableLayout = false;
			}
			finally
			{
				diagram.LayoutMode = saved;
			}

			return flag;
		}
		
		/// <summary>
		/// Reads the update-group dialog into the node and records one undoable property change.
		/// Source values of the four properties are taken before any change and target values
		/// after. A missing or unparsable count (int.Parse throws, which is caught) and any count
		/// up to 0 become 1. For example, count "3" with dlg_ug_group "0" gives 3 rows and columns
		/// -1; any other group value gives rows -1 and 3 columns.
		/// </summary>
		protected void SetGroupLayoutValues(AlfaDiagramNode aNode, PrideRen.PresentationEvent ev, out bool bKeepLayout)
		{
			AlfaDiagramPropertyInfo info1 = new AlfaDiagramPropertyInfo(aNode, "GroupTableLayout");
			info1.FillSourceValue();
			AlfaDiagramPropertyInfo info2 = new AlfaDiagramPropertyInfo(aNode, "GroupRows");
			info2.FillSourceValue();
			AlfaDiagramPropertyInfo info3 = new AlfaDiagramPropertyInfo(aNode, "GroupColumns");
			info3.FillSourceValue();
			AlfaDiagramPropertyInfo info4 = new AlfaDiagramPropertyInfo(aNode, "KeepTableLayout");
			info4.FillSourceValue();
			AlfaDiagramPropertyInfoArray arr = new AlfaDiagramPropertyInfoArray(3);
			arr.Add(info1);
			arr.Add(info2);
			arr.Add(info3);
			arr.Add(info4);

			NameValueCollection vals = DiagramActionHelper.GetControlValues(ev);
			bool flag = vals["dlg_ug_layout"] == "true";
			bKeepLayout = (vals["dlg_ug_keep"] == "true");

			int val = 0;
			try { val = int.Parse(vals["dlg_ug_count"]); } catch { }
			if (val <= 0) val = 1;
			bool row = (vals["dlg_ug_group"] == "0");
			if (row)
			{
				aNode.GroupRows = val;
				aNode.GroupColumns = -1;
			}
			else
			{
				aNode.GroupRows = -1;
				aNode.GroupColumns = val;
			}
            aNode.KeepTableLayout = bKeepLayout;

            // When the layout is requested but not kept, the recorded target value is false,
            // captured while the flag is briefly off. The node is left true for this actualize,
            // and UpdateGroupInternal clears it afterwards, so the undo record matches the final
            // state.
            if (flag && !bKeepLayout)
			{
				aNode.GroupTableLayout = false;
				info1.FillTargetValue();
				aNode.GroupTableLayout = true;
			}
			else
			{
				aNode.GroupTableLayout = flag;
				info1.FillTargetValue();
			}
			info2.FillTargetValue();
			info3.FillTargetValue();
			info4.FillTargetValue();
			
			AlfaDiagramCommandModifyProperty c = new AlfaDiagramCommandModifyProperty(diagram, aNode, arr);
			diagram.UndoManager.AddCommand(c);

		}

		/// <summary>
		/// Actualizes every node's groups recursively with LayoutMode off; the finally block
		/// restores the mode.
		/// </summary>
		protected void UpdateAllGroupsRecursively(DDiagramEvent dev)
		{
			DiagramBaseEngine engine = GetDiagramEngine(diagram);
			DiagramEngineActionExecutor executor = new DiagramEngineActionExecutor(engine);
			bool saved = diagram.LayoutMode;
			diagram.LayoutMode = false;
			try
			{
				executor.ActualizeAllNodesRecursive();
				diagram.Dirty = true;
				engine.RescanDesignerDiagram();
			}
			finally
			{
				diagram.LayoutMode = saved;
			}
		}

		/// <summary>
		/// Same as the recursive version but uses the engine executor's ActualizeAllNodes.
		/// </summary>
		protected void UpdateAllGroups(DDiagramEvent dev)
		{
			DiagramBaseEngine engine = GetDiagramEngine(diagram);
			DiagramEngineActionExecutor executor = new DiagramEngineActionExecutor(engine);
			bool saved = diagram.LayoutMode;
			diagram.LayoutMode = false;
			try
			{
				executor.ActualizeAllNodes();
				diagram.Dirty = true;
				engine.RescanDesignerDiagram();
			}
			finally
			{
				diagram.LayoutMode = saved;
			}
		}

		/// <summary>
		/// Appends the change-comment form to page_root and queues a script that shows it by its
		/// variable name.
		/// </summary>
		private void CreateChangeCommentForm()
		{
			DD_ChangeCommentForm form = new DD_ChangeCommentForm(this, diagram);
			form.CreateContent(true);
            ContentObject obj = AddContentObject("page_root", form, "");
            obj.HtmlInsertType = HtmlInsertType.AddItem;
            AddContentObject("", null, string.Format("{0}.Show()", form.VarName));
        }

        /// <summary>
        /// Appends the update-group form for the given node to page_root and queues its Show call.
        /// </summary>
        private void CreateConfirmUpdateGroupForm(AlfaDiagramObject aNode)
        {
            DD_UpdateGroupForm form = new DD_UpdateGroupForm(this, aNode);
            form.CreateContent(true);
            ContentObject obj = AddContentObject("page_root", form, "");
            obj.HtmlInsertType = HtmlInsertType.AddItem;
            AddContentObject("", null, string.Format("{0}.Show()", form.VarName));
		}

		/// <summary>
		/// Looks only at the direct children of aParent, not deeper. It returns null when no child
		/// has the id.
		/// </summary>
		GenericControl FindById(GenericControl aParent, string anId)
		{
			for (int i = 0; i < aParent.Controls.Count; i++) 
			{
				if(aParent.Controls[i].ID==anId) return (GenericControl)aParent.Controls[i]; 
			}
			return null;
		}

		/// <summary>
		/// Builds a confirmation action chained after ev in both directions and reusing ev's
		/// button. ShowConfirmation and the message make the base handler ask the user; the reply
		/// later comes back to the suspended ev. ev.ActionInfo must be set.
		/// </summary>
		PresentationEvent CreateConfirmationEvent(PresentationEvent ev, string aMsg)
		{
			PresentationEvent newEvent = new PresentationEvent(ev);
            newEvent.ActionInfo = new AlfaActionInfo(ev.ActionInfo.Button);
			newEvent.Type = PresentationEventType.Action;
			newEvent.SubType = ButtonOperation.Action;
			newEvent.PendingEvent = ev;
			ev.NextEvent = newEvent;
			newEvent.ActionInfo.ShowConfirmation = true;
			newEvent.Message = aMsg;
			return newEvent;
		}

		/// <summary>
		/// Sends a completion event that carries only the type, the result and the paste flag, with
		/// no diagram changes.
		/// </summary>
		private void PutDiagramEventIntoResponse(DDiagramEventType aType, string aResult)
		{
			PresentationEvent pev = new PresentationEvent();
			pev.Type = PresentationEventType.DiagramAction_Complete;
			DDiagramEvent dev = new DDiagramEvent();
			dev.type = aType.ToString();
			dev.result = aResult;
			dev.pasteAvailable = IsPasteAvailable();
			pev.Result = DiagramActionHelper.SerializeEvent(dev);
			PutEventIntoResponce(pev);
		}

		/// <summary>
		/// Second half of an interactive action: ev is the suspended original event and pev the
		/// reply. Save is handled first and outside any undo group. Every other type runs inside
		/// one undo group: if it does not finish (bOk false) the group is undone; otherwise the
		/// group's commands become the reply's command list and JSON. A return of null from inside
		/// the try still runs the finally block, which undoes this round's group before the next
		/// confirmation.
		/// </summary>
		private PresentationEvent CompletePresentationDiagramAction(PresentationEvent ev, PresentationEvent pev)
		{
			// The event is marked complete with an empty result before any branch, so an early
			// return still sends a well-formed completion.
			ev.Type = PresentationEventType.DiagramAction_Complete;
			ev.Result = "";
			// The diagram event was parked here by PreparePresentationEvent. The cast throws if
			// the argument has another type.
			DDiagramEvent dev = (DDiagramEvent)ev.ActionInfo.Argument;
			if (dev == null) return ev;

			DiagramActionHelper actionHelper = new DiagramActionHelper(this, GetPresentationObject(diagram), dc);
			actionHelper.SetDesignName = false;
			DiagramBaseEngine engine = GetDiagramEngine(diagram);

			DDiagramEventType devType = (DDiagramEventType)Enum.Parse(typeof(DDiagramEventType), dev.type);

			// Save steps. After ChangeComment the save always happens; the comment is taken only
			// on "ok". After ConfirmSave, "yes" opens the comment dialog and returns null when the
			// diagram has a change legend, and saves at once otherwise; any other answer returns
			// null and saves nothing. Any other step saves at once.
			if (devType == DDiagramEventType.Save)
			{
                bool bNotSaved = true;
				switch (dev.State.Current)
				{
					case "ChangeComment":
                        if (pev != null && pev.Result != null && pev.Result != "")
						{
							bool bAccepted = (pev.Result == "ok");
							if(bAccepted)
							{
								NameValueCollection vals = DiagramActionHelper.GetControlValues(pev);
								string comment = vals["dlg_comment"];
								if (comment == null) comment = "";
								diagram.ChangeComment = comment;
							}
						}
						break;
					case "ConfirmSave":
                        bNotSaved = false;
						if (pev != null && pev.Result != null && pev.Result != "")
						{
							bool bConfirmed = (pev.Result == "yes");
							if (bConfirmed)
							{
                                pev = PrepareChangeCommentEvent(ev, dev);
								if (pev != null) 
								{
									return null;
								}
								bNotSaved = true;
							}
						}
						break;
				}

				if (bNotSaved)
				{
					SaveDiagram(dev);
					ev.Result = DiagramActionHelper.SerializeEvent(dev);
					return ev;	
				}
				else return null;
			}

			bool bSemantic = false;
			// Every change made below lands in this group, so one Undo in the finally block can
			// roll the whole step back.
			diagram.UndoManager.StartGroup();
			bool bOk = false;
			bool bSaveInPlace = false;
			List<DCommand> inplaceChunkCmds = null;

			try
			{
				switch (devType)
				{
					case DDiagramEventType.Move:
						switch (dev.State.Current)
						{
							// "ok" or "yes" confirms. The client's move commands (cmds) are
							// detached, applied, and later put at the front of the result list
							// Cmds so the client gets them back.
							case "ConfirmMove":
								bool bDoMove = (pev != null && pev.Result != null && pev.Result != "") ? 
									((pev.Result == "ok") || (pev.Result == "yes"))
									: false;
								if (bDoMove)
								{	
									inplaceChunkCmds = dev.cmds; dev.cmds = null;
									bSemantic = actionHelper.EndMoveInternal(dev, inplaceChunkCmds);
									bOk = true;
								}
								break;
						}
						break;
					case DDiagramEventType.SelectSource:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = actionHelper.SetSelectSourceInternal(dev, pev);
						}
						break;
					case DDiagramEventType.DiagramSettings:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = actionHelper.SetDiagramSettingsInternal(dev, pev);
						}
						break;
					case DDiagramEventType.PageSplitSettings:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = actionHelper.SetPageSplitSettingsInternal(dev, pev);
						}
						break;
					case DDiagramEventType.ViewSettings:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = actionHelper.SetViewSettingsInternal(dev, pev);
						}
						break;
					case DDiagramEventType.Substitute:
						bool NeedSubst;
						switch (dev.State.Current)
						{
							// Order of checks on the chosen reference: same object is an error;
							// outside the node's group asks ConfirmGroup; already in the diagram
							// asks ConfirmDuplication; otherwise the node is substituted. Each
							// question stores the next step in dev.State.Current, and the reply
							// comes back into this switch.
							case "Select":
								if ((pev != null) && (pev.Result != null) && (pev.Result != "") && (pev.Result == "ok"))
								{
									NeedSubst = (pev.Refs.Count > 0);
								}
								else
								{
									NeedSubst = false;
								}

								if (NeedSubst)
								{
									AlfaRefArray refs = pev.Refs;
									dev.State.Refs = refs;
									AlfaReference newRef = dev.State.Refs[0];

									AlfaDiagramObject obj = diagram.State.Selected[0];
									if (obj.ObjRef.Equals(newRef))
									{
										ShowError(Tr.Translate("The same object selected."));
										return null;
									}

									if (engine.IsOutsideOfNodeGroup(obj, newRef))
									{
										string body = Tr.Translate("The selected object is not part of a group.") + "\r\n" + Tr.Translate("Would you like to substitute it?");
										dev.State.Current = "ConfirmGroup";
										HandleConfirmationEvent(ev, body);
										return null;
									}

									AlfaDiagramNode proot = (AlfaDiagramNode)diagram.FindNode(newRef);
									if (proot != null)
									{
										string body = Tr.Translate("The instance is already included in the diagram") + ".";
										if (!proot.Visible) body = Tr.Translate("The object is already in the diagram but it has been hidden by another user") + ".";
										body = body + "\r\n" + Tr.Translate("Would you like to add it again?");
										dev.State.Current = "ConfirmDuplication";
										HandleConfirmationEvent(ev, body);
										return null;
									}

									bOk = SubstituteNodeInternal(dev);
								}
								break;
							// The answer only decides RemoveFromGroup. The substitution goes ahead
							// either way after the duplication check.
							case "ConfirmGroup":
								dev.State.RemoveFromGroup = false;
								bool bChange = (pev != null && pev.Result != null && pev.Result != "") ? ((pev.Result == "ok") || (pev.Result == "yes")) : false;
								if (bChange)
								{
									dev.State.RemoveFromGroup = true;
								}

								// another check for duplication
								AlfaReference newRef2 = dev.State.Refs[0];
								AlfaDiagramNode proot2 = (AlfaDiagramNode)diagram.FindNode(newRef2);
								if (proot2 != null)
								{
									string body = Tr.Translate("The instance is already included in the diagram") + ".";
									if (!proot2.Visible) body = Tr.Translate("The object is already in the diagram but it has been hidden by another user") + ".";
									body = body + "\r\n" + Tr.Translate("Would you like to add it again?");
									dev.State.Current = "ConfirmDuplication";
									HandleConfirmationEvent(ev, body);
									return null;
								}

								bOk = SubstituteNodeInternal(dev);
								break;
							case "ConfirmDuplication":
								bool bBeSubst = (pev != null && pev.Result != null && pev.Result != "") ? ((pev.Result == "ok") || (pev.Result == "yes")) : false;
								if (bBeSubst)
								{
									bOk = SubstituteNodeInternal(dev);
								}
								break;
						}
						break;
					case DDiagramEventType.AddSubordinates:
						bool needAdd = false;
						switch (dev.State.Current)
						{
							case "Select":
								if ((pev != null) && (pev.Result != null) && (pev.Result != "") && (pev.Result == "ok"))
								{
									needAdd = (pev.Refs.Count > 0);
								}
								else
								{
									needAdd = false;
								}

								if (needAdd)
								{
									AlfaRefArray refs = pev.Refs;
									dev.State.Refs = refs;

									AlfaDiagramObject obj = diagram.State.Selected[0];
									bool isDuplicated = false;
									bool isVisible = true;
									for (int i = 0; i < refs.Count; i++)
									{
										// Duplicates are looked up only in the selected object's
										// own group, unlike Substitute, which searches the whole
										// diagram.
										AlfaDiagramObject proot = obj.Group.FindByObjRef(refs[i]);
										if (proot != null)
										{
											isDuplicated = true;
											if (!proot.Visible) isVisible = false;
										}
									}

									if (isDuplicated)
									{
										string body = Tr.Translate("Some objects are already on diagram") + ".";
										if (!isVisible) body = Tr.Translate("Some objects are already in the diagram but they have been hidden by another user") + ".";
										body = body + "\r\n" + Tr.Translate("Proceed anyway?");
										dev.State.Current = "ConfirmSkip";
										HandleConfirmationEvent(ev, body);
										return null;
									}

									bOk = AddSubordinatesInternal(dev);
								}
								break;
							case "ConfirmSkip":
								bool bBeSubst = (pev != null && pev.Result != null && pev.Result != "") ? ((pev.Result == "ok") || (pev.Result == "yes")) : false;
								if (bBeSubst)
								{
									bOk = AddSubordinatesInternal(dev);
								}
								break;
						}
						break;
					case DDiagramEventType.UpdateGroup:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = UpdateGroupInternal(dev, pev);
						}
						break;
					case DDiagramEventType.GenerateNet:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = actionHelper.GenerateNetInternal(dev, pev);
						}
						break;
					case DDiagramEventType.GenerateDefObjects:
						if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
						{
							bOk = actionHelper.GenerateDefaultObjectsInternal(dev, pev);
							// Generated default objects also have the selection rendered into the
							// returned JSON.
							bSaveInPlace = bOk;
						}
						break;
					case DDiagramEventType.UpdateAllGroupsRec:
						if (pev != null && pev.Result != null && pev.Result != "" && (pev.Result == "ok" || pev.Result == "yes"))
						{
							UpdateAllGroupsRecursively(dev);
							bOk = true;
						}
						break;
					case DDiagramEventType.UpdateAllGroups:
						if (pev != null && pev.Result != null && pev.Result != "" && (pev.Result == "ok" || pev.Result == "yes"))
						{
							UpdateAllGroups(dev);
							bOk = true;
						}
						break;
					case DDiagramEventType.Create:
						// Branches on the button operation that PreparePresentationEvent stored
						// when it chained the create dialog.
						switch (dev.State.CreateOperation)
						{
							case ButtonOperation.Create:
								// Set when the connection has no link class;
								// PreparePresentationEventForCreateLink comes here directly with
								// the connection description as the argument.
								if (dev.State.Current == "CreateRelation")
								{
									AlfaConnectionDescription conDef = pev.ActionInfo.Argument as AlfaConnectionDescription;
									bSemantic = CreateRelation(dev, pev.ActionInfo.Button, conDef);
									bOk = true;
									if (!diagram.LayoutMode) engine.RescanDesignerDiagram();
								}
								else if (pev != null && pev.Arg != null && pev.Arg is bool)
								{
									bool b = (bool)pev.Arg;

									// if referenced instance has not been located and it has been accessed, add it to selected server instance
									AlfaReference aRef = pev.ActionInfo.Reference;
									if (b == false)
									{
										if (pev.Type == PresentationEventType.AccessTypedRef)
										{
											if (engine.ModelSource.GetInstance(aRef) != null)
												b = true;
										}
									}

									if (b)
									{
										string arg = ev.ActionInfo.Button.Parameters;
										DiagramObjectJS obj = dev.d.objects[0];
										AlfaDiagramObject aOriginalObj = null;
										if (pev.ActionInfo != null && pev.ActionInfo.Argument != null)
                                            aOriginalObj = (AlfaDiagramObject)pev.ActionInfo.Argument;

										if (obj.IsLink)
										{
											DiagramLinkJS linkJs = (DiagramLinkJS)obj;
											AlfaDiagramNode fromNode = (AlfaDiagramNode)diagram.IdHash[linkJs.from];
											AlfaDiagramNode toNode = (AlfaDiagramNode)diagram.IdHash[linkJs.to];
											// A link is created when at least one of its ends
											// resolves through IdHash; it copies the prepared
											// link's connection description when one was passed.
											if (fromNode != null || toNode != null)
											{
												AlfaDiagramLink link = diagram.CreateUserLink(fromNode, toNode, aRef, arg, -1);
												if (aOriginalObj != null && aOriginalObj is AlfaDiagramLink) link.ConDef = ((AlfaDiagramLink)aOriginalObj).ConDef;

												AlfaDiagramCommandCreate c = new AlfaDiagramCommandCreate(diagram, link);
												diagram.UndoManager.AddCommand(c);

												dc.UpdateDiagramObject(linkJs, link);
												link.ReconfigureLink();
											}
										}
										else
										{
											CreateClassNode(dev, aRef, arg, pev); 
										}
										bSemantic = true;
                                        bOk = true;
                                    }
								}
								break;
							case ButtonOperation.Bitmap:
								DiagramObjectJS obj2 = dev.d.objects[0];

								AlfaButton aBtn = ev.ActionInfo.Button;
								string objName = aBtn.Parameters;
								switch (dev.State.Current)
								{
									case "SelectBitmap":
										// The image document comes from the dialog's Refs on "ok",
										// or else from the reply's RefBlock; only the first
										// reference is used.
										if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
										{
											AlfaRefArray refBlock = pev.Refs;
											if (refBlock.Count > 0)
											{
												AddBitmapNode(dev, refBlock[0]);
											}
											bOk = true;
										}
										else if (pev != null && pev.ActionInfo != null && pev.ActionInfo.RefBlock != null && pev.ActionInfo.RefBlock.Count > 0)
										{
											AlfaRefArray refBlock = pev.ActionInfo.RefBlock;
											if (refBlock.Count > 0)
											{
												AddBitmapNode(dev, refBlock[0]);
											}
											bOk = true;
										}
										break;
									case "SelectObject":
										// The chosen references are stored on the original event
										// so the ConfirmDuplicate round can read them again. For a
										// link payload the event is returned unchanged, so nothing
										// is kept.
										if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
										{
											AlfaRefArray refBlock = pev.Refs;
											ev.ActionInfo.RefBlock = refBlock;
											if (obj2.IsLink) return ev;

											// Change-legend items skip the duplicate check and are
											// always added.
											if (objName != "SystemItems:ChangeLegend")
											{
												AlfaRefArray dupRefs = engine.GetDuplicatedReferences(refBlock);
												if (dupRefs.Count > 0)
												{
													HandleConfirmDuplicateObjects(dev, ev, dupRefs);
													return null;
												}
												bSemantic = AddClassNodes(dev, aBtn, refBlock, dupRefs, false);
												if (!diagram.LayoutMode) engine.RescanDesignerDiagram();
											}
											else
											{
												bSemantic = AddClassNodes(dev, aBtn, refBlock, new AlfaRefArray(), true);
												if (!diagram.LayoutMode) engine.RescanDesignerDiagram();
											}
											bOk = true;
										}
										break;
									case "ConfirmDuplicate":
										if (pev != null && pev.Arg != null && pev.Arg is bool)
										{
											// The reply's bool decides whether duplicates are
											// added; when false, AddClassNodes removes them from
											// the list.
											bool bAddDuplications = (bool)pev.Arg;
											AlfaRefArray refBlock = ev.ActionInfo.RefBlock;
											if (obj2.IsLink) return ev;

											AlfaRefArray dupRefs = engine.GetDuplicatedReferences(refBlock);
											bSemantic = AddClassNodes(dev, aBtn, refBlock, dupRefs, bAddDuplications);
											if (!diagram.LayoutMode) engine.RescanDesignerDiagram();
											bOk = true;
										}
										break;
								}
								break;
							case ButtonOperation.CreateAsCopy:
								DiagramObjectJS obj3 = dev.d.objects[0];
								AlfaButton aBtn2 = ev.ActionInfo.Button;
								switch (dev.State.Current)
								{
									case "SelectObject":
										if (pev != null && pev.Result != null && pev.Result != "" && pev.Result == "ok")
										{
											AlfaDiagramObject aOriginalObj = pev.ActionInfo.Argument as AlfaDiagramObject;
											AlfaRefArray refBlock = pev.Refs;
											ev.ActionInfo.RefBlock = refBlock;

											// A single copied object whose button asks to edit
											// after creation is routed through
											// HandleCreateAsCopyOneObject; the edit reply comes
											// back as EditAfterDuplicate.
											if (refBlock.Count == 1 && aBtn2.EditAfterCreate == true)
											{
												HandleCreateAsCopyOneObject(dev, ev, aOriginalObj, refBlock[0]);
												return null;
											}

											bSemantic = CreateAsCopyClassNodes(dev, aBtn2, refBlock);
											if (!diagram.LayoutMode) engine.RescanDesignerDiagram();
											bOk = true;
										}
										break;
									case "EditAfterDuplicate":
										if (pev != null && pev.Arg != null && pev.Arg is bool)
										{
											bool bEdit = (bool)pev.Arg;

											// if referenced instance has not been located and it has been accessed, add it to selected server instance
											AlfaReference aRef = pev.ActionInfo.Reference;
											if (bEdit == false)
											{
												if (pev.Type == PresentationEventType.AccessTypedRef)
												{
													if (engine.ModelSource.GetInstance(aRef) != null)
														bEdit = true;
												}
											}
											if (bEdit)
											{
												string arg = ev.ActionInfo.Button.Parameters;
												CreateClassNode(dev, aRef, arg, pev);
											}
											bSemantic = true;
                                            bOk = true;
                                        }
										break;
								}
								break;
						}
						break;
					// Any reply to an edit counts as a semantic change, so the undo history is
					// cleared afterwards. A comment is written through the diagram manager only on
					// an "ok" change-comment reply.
					case DDiagramEventType.Edit:
						switch (dev.State.Current)
						{
							case "ChangeComment":
								if (pev != null && pev.Result != null && pev.Result != "")
								{
									bool bAccepted = (pev.Result == "ok");
									if(bAccepted)
									{
										NameValueCollection vals = DiagramActionHelper.GetControlValues(pev);
										string comment = vals["dlg_comment"];
										if (comment == null) comment = "";
										diagram.DiagramManager.UpdateChangeComment(diagram, comment);
									}
								}
								break;
						}

						if (!diagram.LayoutMode) engine.RescanDesignerDiagram();
						bOk = true;
						bSemantic = true;
						break;
					case DDiagramEventType.AttachNavigationDiagram:
						if (dev.State.Current == "Select")
						{
							if ((pev != null) && (pev.Result != null) && (pev.Result != "") && (pev.Result == "ok"))
							{
								if (pev.Refs.Count > 0)
								{
									AlfaRefArray refs = pev.Refs;
									dev.State.Refs = refs;
									AlfaReference newRef = dev.State.Refs[0];

									AlfaDiagramObject obj = diagram.State.Selected[0];
									// The command is executed first, then recorded. Since
									// bSemantic stays false, the undo history is kept.
									AlfaDiagramCommand cmd = new QuanoLix.AlfaDiagramCommandNavigationDiagram(diagram, obj, newRef);
									cmd.Execute();
									diagram.UndoManager.AddCommand(cmd);
									diagram.Modified = true;
									bOk = true;
								}
							}
						}
						break;
				}
			}
			finally
			{
				diagram.UndoManager.CloseGroup();

				// An unfinished step rolls back everything recorded in this round's group.
				if (!bOk) diagram.UndoManager.Undo();
				else
				{
					// Commands recorded since the group started become the reply list, with any
					// detached move commands first, then shrunk and mapped to ids before the JSON
					// is rebuilt.
					diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
					if (inplaceChunkCmds != null)
						dev.Cmds.InsertRange(0, inplaceChunkCmds);
					diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
					diagram.UpdateIdHash(dev.Cmds);
					dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
					if(bSaveInPlace) dc.RenderSelection(dev.d,diagram);
					dev.dbchanged = bSemantic;
					ev.Result = DiagramActionHelper.SerializeEvent(dev);
					dc.DownloadIDocImages();
					// After a model-level change the undo history is cleared and the id lookup
					// rebuilt.
					if (bSemantic)
					{
						diagram.UndoManager.Clear();
						diagram.RecreateIdHash();
					}

					if (diagram.Attributes.SaveWorkInProgress)
						actionHelper.SaveWorkInProgress(dev);
				}
			}

			return ev;
		}

		/// <summary>
		/// Adds an image node for a document reference. An empty document path returns before
		/// anything is created; the finally block still restores ObjectRescanProperties. The node
		/// is registered in IdHash, recorded for undo and placed from the client geometry. It is
		/// then sized to the image's pixel size divided by DevicePixelRatio, rounded up and passed
		/// through GetLogCeilingValue; for example a 300×150 image with ratio 2 gives 150×75 before
		/// that last step.
		/// </summary>
		private bool AddBitmapNode(DDiagramEvent dev, AlfaReference aDocRef)
		{
			DiagramObjectJS obj = dev.d.objects[0];
			bool saveObjectRescanProperties = diagram.ObjectRescanProperties;
			bool success = false;
			try
			{
				diagram.ObjectRescanProperties = true;
				AlfaDocMan docMan = App.ModelSource.DocManager;
				string sfn = docMan.RefToPath(aDocRef);
				if (sfn == "") return false;
				AlfaDiagramBitmap node = (AlfaDiagramBitmap)diagram.CreateObjectByName("Bitmap");
				node.ImagePath = sfn;

				diagram.SetOwner(node);
				node.State = diagram.State;
				node.Initialized = true;
				node.PostCreate();

				diagram.IdHash[node.UniqueIdStr] = node;
				node.SetShapeImage();

				AlfaDiagramCommandCreate c = new AlfaDiagramCommandCreate(diagram, node);
				diagram.UndoManager.AddCommand(c);
				
				dc.UpdateDiagramObject(obj, node);
				node.ImageScaling = DiagramShapeImageScaling.Scale;
				// resize to image size
				AlfaDiagramNodeShape shape = node.Shape as AlfaDiagramNodeShape;
				if (shape.Image != null)
				{
					System.Drawing.Image im = shape.Image.Image;
					if (im != null && im.Width > 0 && im.Height > 0)
					{
						AlfaDRect r = node.Box;

						r.Width = dc.GetLogCeilingValue( (int)Math.Ceiling(im.Width/DevicePixelRatio) );
                        r.Height = dc.GetLogCeilingValue( (int)Math.Ceiling(im.Height / DevicePixelRatio) );
						node.Box = r;
					}
				}
			}
			finally
			{
				diagram.ObjectRescanProperties = saveObjectRescanProperties;
			}

			return success;
		}

		/// <summary>
		/// Creates a user item for aRef. When the reply carries the prepared node, its node
		/// description and group owner are reused; otherwise the engine finds a group owner from
		/// the occupied rectangle. The node is recorded for undo, placed and rescanned, joined to
		/// its group, and the engine is told about the creation.
		/// </summary>
		private bool CreateClassNode(DDiagramEvent dev, AlfaReference aRef, string aSource, PresentationEvent pev)
		{
			DiagramObjectJS obj = dev.d.objects[0];
            AlfaDiagramObject aOriginalObj = null;
            if (pev.ActionInfo!= null && pev.ActionInfo.Argument!= null)
                aOriginalObj = (AlfaDiagramObject)pev.ActionInfo.Argument;

            bool saveObjectRescanProperties = diagram.ObjectRescanProperties;
			try
			{
				diagram.ObjectRescanProperties = true;
				AlfaDiagramUserItem node = diagram.CreateUserItem(aRef, aSource, new AlfaDRect(), false, -1);
                AlfaDiagramObject aGroupOwner = null;
                if (aOriginalObj != null && aOriginalObj is AlfaDiagramNode)
                {
					node.NodeDef = ((AlfaDiagramNode)aOriginalObj).NodeDef;
                    aGroupOwner = aOriginalObj.GroupOwner;
                }

				AlfaDiagramCommandCreate c = new AlfaDiagramCommandCreate(diagram, node);
				diagram.UndoManager.AddCommand(c);
				
				dc.UpdateDiagramObject(obj, node);
				node.Rescan();

				AlfaDRect rc = node.OccupiedRectangle();
                DiagramBaseEngine engine = GetDiagramEngine(diagram);
                if (aGroupOwner == null) aGroupOwner = engine.FindGroupOwner(node, rc);
                if (aGroupOwner != null)
				{
					aGroupOwner.AddGroupItem(node);
					aGroupOwner.AdjustPositionToGroup();	
				}

				AlfaDiagramObjectActionEventArgs p = new AlfaDiagramObjectActionEventArgs(node, null);
				engine.OnCreated(diagram, p);
			}
			finally
			{
				diagram.ObjectRescanProperties = saveObjectRescanProperties;
			}

			return true;
		}

		/// <summary>
		/// The temporary user item only turns the client geometry into a rectangle; the engine
		/// creates the real nodes there. Unless duplicates are allowed they are removed first, and
		/// when nothing is left the method returns false.
		/// </summary>
		private bool AddClassNodes(DDiagramEvent dev, AlfaButton aBtn, AlfaRefArray selRefs, AlfaRefArray dupRefs, bool bAddDuplications)
		{
			DiagramObjectJS obj = dev.d.objects[0];

			if (!bAddDuplications) selRefs = selRefs.Difference(dupRefs);
			if (selRefs.Count == 0) return false;

			AlfaReference NewReff = selRefs[0];
			AlfaDiagramUserItem node = null;
			
			bool saveObjectRescanProperties = diagram.ObjectRescanProperties;
			bool flag = false;
			try
			{
				diagram.ObjectRescanProperties = true;
				node = diagram.CreateNewUserItemObject();
				dc.UpdateDiagramObject(obj, node);

				AlfaDRect rc = node.OccupiedRectangle();
				flag = GetDiagramEngine(diagram).AddClassNodes(aBtn, rc, selRefs, -1);				
			}
			finally
			{
				diagram.ObjectRescanProperties = saveObjectRescanProperties;
			}

			return flag;
		}

		/// <summary>
		/// Like AddClassNodes, but without duplicate filtering; the engine creates copies of the
		/// selected objects.
		/// </summary>
		private bool CreateAsCopyClassNodes(DDiagramEvent dev, AlfaButton aBtn, AlfaRefArray selRefs)
		{
			DiagramObjectJS obj = dev.d.objects[0];

			if (selRefs.Count == 0) return false;

			AlfaReference NewReff = selRefs[0];
			AlfaDiagramUserItem node = null;
			
			bool flag = false;
			bool saveObjectRescanProperties = diagram.ObjectRescanProperties;
			try
			{
				diagram.ObjectRescanProperties = true;
				node = diagram.CreateNewUserItemObject();
				dc.UpdateDiagramObject(obj, node);

				AlfaDRect rc = node.OccupiedRectangle();
				flag = GetDiagramEngine(diagram).CreateAsCopyClassNodes(aBtn, rc, selRefs, -1);				
			}
			finally
			{
				diagram.ObjectRescanProperties = saveObjectRescanProperties;
			}

			return flag;
		}

		/// <summary>
		/// Used for connections that have no link class. It creates a diagram link with an empty
		/// reference and the given connection description, then asks the engine to create the
		/// relation. It returns the engine's result, or false for non-link payloads or when neither
		/// end resolves.
		/// </summary>
		private bool CreateRelation(DDiagramEvent dev, AlfaButton aBtn, AlfaConnectionDescription aConDef)
		{
			DiagramObjectJS obj = dev.d.objects[0];
			string strcls = aBtn.Parameters;

			if (!obj.IsLink) return false;

			bool flag = false;
			bool saveObjectRescanProperties = diagram.ObjectRescanProperties;
			try
			{
				diagram.ObjectRescanProperties = true;
				DiagramLinkJS linkJs = (DiagramLinkJS)obj;
				AlfaDiagramNode fromNode = (AlfaDiagramNode)diagram.IdHash[linkJs.from];
				AlfaDiagramNode toNode = (AlfaDiagramNode)diagram.IdHash[linkJs.to];
				if (fromNode != null || toNode != null)
				{
					AlfaDiagramLink link = diagram.CreateUserLink(fromNode, toNode, AlfaReference.Empty, strcls, -1);
					link.ConDef = aConDef;
					AlfaDiagramCommandCreate c = new AlfaDiagramCommandCreate(diagram, link);
					diagram.UndoManager.AddCommand(c);

					dc.UpdateDiagramObject(linkJs, link);
					link.ReconfigureLink();

					flag = GetDiagramEngine(diagram).CreateRelationSemantic(aBtn, link);
				}
			}
			finally
			{
				diagram.ObjectRescanProperties = saveObjectRescanProperties;
			}

			return flag;
        }

		/// <summary>
		/// Chains a create-as-copy action for one source object, with the button applied to
		/// "System" and the original diagram object as argument. Its reply comes back in the
		/// EditAfterDuplicate step.
		/// </summary>
		private void HandleCreateAsCopyOneObject(DDiagramEvent dev, PresentationEvent ev, AlfaDiagramObject evObj, AlfaReference aSrcRef)
		{
			dev.State.Current = "EditAfterDuplicate";
			PresentationEvent newEvent = new PresentationEvent(ev);
			AlfaButton aBtn = new AlfaButton(ev.ActionInfo.Button);
			newEvent.ActionInfo = new AlfaActionInfo(aBtn);
			newEvent.Type = PresentationEventType.Action;
			newEvent.SubType = ButtonOperation.CreateAsCopy;
			newEvent.PendingEvent = ev;
			ev.NextEvent = newEvent;
			aBtn.ApplyTo = "System";
			aBtn.Operation = ButtonOperation.CreateAsCopy;
			newEvent.ActionInfo.Reference = aSrcRef;
			newEvent.ActionInfo.Argument = evObj;
			HandleEventInternal(newEvent);
		}

		/// <summary>
		/// One duplicate gets a specific message, with a hidden-object variant when that node is
		/// invisible; several get a general one. The step is set to ConfirmDuplicate before the
		/// question is shown.
		/// </summary>
		private void HandleConfirmDuplicateObjects(DDiagramEvent dev, PresentationEvent ev, AlfaRefArray dupRefs)
		{
			string body = "";
			if (dupRefs.Count == 1)
			{
				body = Tr.Translate("The instance is already included in the diagram") + ".";
				AlfaDiagramNode proot = (AlfaDiagramNode)diagram.FindNode(dupRefs[0]);
				if (proot != null) if (!proot.Visible) body = Tr.Translate("The object is already in the diagram but it has been hidden by another user") + ".";
				body = body + "\r\n" + Tr.Translate("Would you like to add it again?");
			}
			else
				body = Tr.Translate("The instances have already been included in the diagram.") + "\r\n" + Tr.Translate("Would you like to add them again?");
			
            dev.State.Current = "ConfirmDuplicate";
			PresentationEvent newEvent = CreateConfirmationEvent(ev, body);
			HandleEventInternal(newEvent);
        }

		private void HandleConfirmationEvent(PresentationEvent ev, string aMsg)
		{
			PresentationEvent newEvent = CreateConfirmationEvent(ev, aMsg);
			HandleEventInternal(newEvent);
		}

		/// <summary>
		/// Chains a non-transactional Action event after ev. It serves as the current event while a
		/// settings or comment form is open.
		/// </summary>
		private PresentationEvent CreateNextActionEvent(PresentationEvent ev)
		{
			PresentationEvent newEvent = new PresentationEvent(ev);
			newEvent.Type = PresentationEventType.Action;
			newEvent.SubType = ButtonOperation.Action;
			newEvent.PendingEvent = ev;
			ev.NextEvent = newEvent;
			AlfaButton aBtn = new AlfaButton();
			aBtn.Operation = ButtonOperation.Action;
			aBtn.Transaction = false;
			newEvent.ActionInfo = new AlfaActionInfo(aBtn);
			return newEvent;
		}

		/// <summary>
		/// Prepares the follow-up for an interactive action. The usual pattern marks ev as
		/// DiagramAction_Complete, parks dev in ev.ActionInfo.Argument, names the step in
		/// dev.State.Current and returns a chained event. Null means the action can finish now or
		/// was already finished, or that a form was already shown. The cases that park dev need
		/// ev.ActionInfo to be set.
		/// </summary>
		private PresentationEvent PreparePresentationEvent(PresentationEvent ev, DDiagramEvent dev)
		{
			PresentationEvent pev = null;
			DDiagramEventType devType = (DDiagramEventType)Enum.Parse(typeof(DDiagramEventType), dev.type);
			AlfaDiagramObject aSelObj;

			switch (devType)
			{
				case DDiagramEventType.Move:
                    if (diagram.Attributes.WarnOnSemanticLayoutChanges) // optimization
                    {
						// Item1 and Item2 fill the message and Item3 can replace the caption. A
						// null result means the move has no semantic effect, so no confirmation is
						// needed.
						Tuple<string,string,string> dat = GetDiagramEngine(diagram).GetMoveInfoOfSemanticChanges(dev.cmds);
                        if (dat == null) return null;
						// add command Move before ConfirmMove
						ev.BaseType = PresentationEventType.DiagramAction_Complete;
                        ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo.Argument = dev;

                        dev.State.Current = "ConfirmMove";

                        string caption = dat.Item3;
                        if(string.IsNullOrEmpty(caption))
                            caption = Tr.Translate("The change in layout you are about to make will result in the '{0}' for the {1} to change.");
                        string body = string.Format(caption, dat.Item1, dat.Item2) + "\r\n" + Tr.Translate(" Do you want to proceed?");
                        pev = CreateConfirmationEvent(ev, body);
                    }
					break;
				case DDiagramEventType.PageSplitSettings:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;

					dev.State.Current = "ConfirmPageSplitSettings";

					pev = CreateNextActionEvent(ev);
					break;
				case DDiagramEventType.DiagramSettings:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;

					dev.State.Current = "ConfirmDiagramSettings";

					pev = CreateNextActionEvent(ev);
					break;
				case DDiagramEventType.SelectSource:
					// The shapes available for the selected object's source are sorted by caption
					// and stored in dev.State.ContextObject for the dialog.
					AlfaDiagramObject obj = DiagramActionHelper.GetUserItemOrLinkFromSelection(diagram);
					if (obj == null) throw new AlfaSolutionException(Tr.Translate("No objects have been selected in order to change the shape."));

					string dsName = obj.Source;

					IAlfaDiagramManager DiagramManager = diagram.DiagramManager;
					AlfaDiagramArray items = DiagramManager.GetAvailableItems(dsName);
					items.Sort(new AlfaCore.DiagramUICaptionComparer());
					dev.State.ContextObject = items;

					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;

					dev.State.Current = "ConfirmSelectSource";

					pev = CreateNextActionEvent(ev);
					break;

				case DDiagramEventType.ViewSettings:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;

					dev.State.Current = "ConfirmViewSettings";

					pev = CreateNextActionEvent(ev);
					break;
				case DDiagramEventType.Save:
					// A stored timestamp at least one second later than the diagram's
					// LastTimestamp means someone else saved it; a gap of 2 s asks for
					// confirmation, 0.5 s does not. MinValue skips the check.
					DateTime dtm = diagram.DiagramManager.GetDiagramLastTimestamp(diagram);
					if (dtm != DateTime.MinValue)
					{
						TimeSpan ts = dtm - diagram.LastTimestamp;
						if (ts.TotalSeconds >= 1)
						{
							string msg = Tr.Translate("You are attempting to save a diagram that another user has concurrently changed. If you save the diagram, the changes that they have made to the diagram may be overwritten.  Do you want to save the diagram?");
							dev.State.Current = "ConfirmSave";
							ev.BaseType = PresentationEventType.DiagramAction_Complete;
							ev.Type = PresentationEventType.DiagramAction_Complete;
							ev.ActionInfo.Argument = dev;

							return CreateConfirmationEvent(ev, msg);
						}
					}
					return PrepareChangeCommentEvent(ev, dev);
				case DDiagramEventType.GenerateNet:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;

					dev.State.Current = "ConfirmGenerate";

					pev = CreateNextActionEvent(ev);
					break;
				case DDiagramEventType.GenerateDefObjects:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;

					dev.State.Current = "ConfirmGenerate";

					pev = CreateNextActionEvent(ev);
					break;
				case DDiagramEventType.UpdateGroup:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;
					dev.State.Current = "ConfirmUpdate";

					pev = CreateNextActionEvent(ev);
					break;
				case DDiagramEventType.Substitute:
					if (diagram.State.Selected.Count > 0)
					{
						// Opens a single selection of the node's class through its add selector.
						// The cast throws if the first selected object is not a node.
						AlfaDiagramNode node = (AlfaDiagramNode)diagram.State.Selected[0];
						
						ev.BaseType = PresentationEventType.DiagramAction_Complete;
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo.Argument = dev;

						dev.State.Current = "Select";

						pev = new PresentationEvent(ev);
						pev.Type = PresentationEventType.Action;
						pev.SubType = ButtonOperation.SelectObjects;
						pev.PendingEvent = ev;
						ev.NextEvent = pev;
						AlfaButton aBtn = new AlfaButton();
						aBtn.Operation = ButtonOperation.SelectObjects;
						aBtn.Transaction = false;
						aBtn.ClassName = node.NodeDef.ClassName;
						aBtn.ObjectSelector = node.NodeDef.AddSelector;
						aBtn.MultiSelect = false;
						aBtn.ApplyTo = "BaseInstance";
						pev.ActionInfo = new AlfaActionInfo(aBtn);
						pev.ActionInfo.Argument = node;
					}
					break;
				case DDiagramEventType.AddSubordinates:
					if (diagram.State.Selected.Count > 0)
					{
						// Opens a multi-selection of the node's class for the subordinates.
						AlfaDiagramNode node = (AlfaDiagramNode)diagram.State.Selected[0];

						ev.BaseType = PresentationEventType.DiagramAction_Complete;
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo.Argument = dev;
						
						dev.State.Current = "Select";

						pev = new PresentationEvent(ev);
						pev.Type = PresentationEventType.Action;
						pev.SubType = ButtonOperation.SelectObjects;
						pev.PendingEvent = ev;
						ev.NextEvent = pev;
						AlfaButton aBtn = new AlfaButton();
						aBtn.Name = "AddSubordinates";
						aBtn.Operation = ButtonOperation.SelectObjects;
						aBtn.Transaction = false;
						aBtn.ClassName = node.NodeDef.ClassName;
						aBtn.ObjectSelector = "";
						aBtn.MultiSelect = true;
						aBtn.ApplyTo = "SingleSelection";
						pev.ActionInfo = new AlfaActionInfo(aBtn);
						pev.ActionInfo.Argument = node;
					}
					break;
				case DDiagramEventType.UpdateAllGroups:
				case DDiagramEventType.UpdateAllGroupsRec:
					ev.BaseType = PresentationEventType.DiagramAction_Complete;
					ev.Type = PresentationEventType.DiagramAction_Complete;
					ev.ActionInfo.Argument = dev;
					dev.State.Current = "ConfirmUpdate";
					// Both variants ask the same question; the reply is told apart later by the
					// stored event type.
					string msg2 = Tr.Translate("You are about to update the groups for all objects in the diagram.") + "\r\n" + Tr.Translate("Would you like to continue?");
					pev = CreateConfirmationEvent(ev, msg2);
					break;
				case DDiagramEventType.Create:
					// The follow-up is always chained, but it is set up as a create dialog only
					// when the event carries a button.
					pev = new PresentationEvent(ev);
					pev.Type = PresentationEventType.Action;
					pev.SubType = ButtonOperation.Create;
					pev.PendingEvent = ev;
					ev.NextEvent = pev;

					if (ev.ActionInfo != null && ev.ActionInfo.Button != null)
					{
						ev.BaseType = PresentationEventType.DiagramAction_Complete;
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo.Argument = dev;
						dev.State.Current = "AppAction";

						pev.ActionInfo = new AlfaActionInfo(ev.ActionInfo.Button);
						pev.SubType = ev.ActionInfo.Button.Operation;
                        dev.State.CreateOperation = pev.SubType;

                        DiagramObjectJS obj1 = dev.d.objects[0];
						if (obj1.IsLink)
						{
							// False means the helper finished the action itself or the link ends
							// were not usable, so null stops the caller from running the
							// follow-up.
							if(!PreparePresentationEventForCreateLink(pev, dev, (DiagramLinkJS)obj1, ev.ActionInfo.Button)) return null;
						}						
						else 
						{
							if(!PreparePresentationEventForCreateNode(pev, dev, obj1, ev.ActionInfo.Button)) return null;
						}
					}
					break;
				case DDiagramEventType.Edit:
					if (diagram.State.Selected.Count == 0) return null;

					aSelObj = diagram.State.Selected[0];
					if (!aSelObj.ObjRef.IsEmpty)
					{
                        // Editing a change legend opens the comment dialog; a non-null event means
                        // the form is already shown, so null is returned. Without a legend this
                        // falls through to the normal edit.
                        if (aSelObj is AlfaDiagramUserItem && ((AlfaDiagramUserItem)aSelObj).ItemSource == "SystemItems:ChangeLegend")
                        {
						    pev = PrepareChangeCommentEvent(ev, dev);
                            if (pev != null) return null;
                        }

                        // prepare default action
                        AlfaCore.AlfaClass cls = PresentationManager.ModelSource.FindClassById(aSelObj.ObjRef.ClassId);
						// A normal edit is prepared only when the engine allows editing the class
						// and the diagram is in neither show mode nor layout mode.
						if (cls != null && GetDiagramEngine(diagram).CanEditObject(cls))
						{
							if (!diagram.State.ShowMode && !diagram.LayoutMode)
							{
								ev.BaseType = PresentationEventType.DiagramAction_Complete;
								ev.Type = PresentationEventType.DiagramAction_Complete;
								ev.ActionInfo.Argument = dev;
								dev.State.Current = "Edit";

								pev = new PresentationEvent(ev);
								pev.Type = PresentationEventType.Action;
								pev.SubType = ButtonOperation.Edit;
								pev.PendingEvent = ev;
								ev.NextEvent = pev;
								AlfaButton aBtn = new AlfaButton(cls.Name);
								aBtn.Operation = ButtonOperation.Edit;
								pev.ActionInfo = new AlfaActionInfo(aBtn);
								pev.ActionInfo.Argument = aSelObj;
								pev.ActionInfo.Reference = aSelObj.ObjRef;
							}
						}
					}

					break;
				case DDiagramEventType.AttachNavigationDiagram:
					if (diagram.State.Selected.Count > 0)
					{
						// Opens a single selection of a "USERPROJECT" object to attach as the
						// navigation diagram.
						AlfaDiagramNodeBase node = diagram.State.Selected[0] as AlfaDiagramNodeBase;
						
						ev.BaseType = PresentationEventType.DiagramAction_Complete;
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo.Argument = dev;

						dev.State.Current = "Select";

						pev = new PresentationEvent(ev);
						pev.Type = PresentationEventType.Action;
						pev.SubType = ButtonOperation.SelectObjects;
						pev.PendingEvent = ev;
						ev.NextEvent = pev;
						AlfaButton aBtn = new AlfaButton();
						aBtn.Name = "AttachNavigationDiagram";
						aBtn.Operation = ButtonOperation.SelectObjects;
						aBtn.Transaction = false;
						aBtn.ClassName = "USERPROJECT";
						aBtn.ObjectSelector = "";
						aBtn.MultiSelect = false;
						aBtn.ApplyTo = "BaseInstance";
						pev.ActionInfo = new AlfaActionInfo(aBtn);
						pev.ActionInfo.Argument = node;
					}
					break;
			}

			return pev;
		}

		/// <summary>
		/// Prepares the change-comment step only when the diagram has a user item sourced from
		/// "SystemItems:ChangeLegend". It makes a placeholder action current, shows the form and
		/// returns the placeholder. Null means there is no legend, so the caller saves or edits
		/// directly.
		/// </summary>
		private PresentationEvent PrepareChangeCommentEvent(PresentationEvent ev, DDiagramEvent dev)
		{
			PresentationEvent pev = null;
			bool bFound = false;
            for (int k = 0 ; k < diagram.Objects.Count ; k++)
            {
                AlfaDiagramObject obj = diagram.Objects[k];
                if (obj is AlfaDiagramUserItem)
                {
				    if (((AlfaDiagramUserItem)obj).ItemSource == "SystemItems:ChangeLegend")
                    {
					    bFound = true;
					    break;
                    }
                }
            }
			if (!bFound) return null;

			ev.BaseType = PresentationEventType.DiagramAction_Complete;
			ev.Type = PresentationEventType.DiagramAction_Complete;
            ev.ActionInfo.Argument = dev;
            dev.State.Current = "ChangeComment";
			
            pev = CreateNextActionEvent(ev);
            SetCurrentEvent(pev);
            CreateChangeCommentForm();

            return pev;
		}

		/// <summary>
		/// Sets up the create dialog for a node. A button named "Bitmap" becomes a single selection
		/// of an image document. A change legend is completed at once with the diagram's own
		/// reference. Other nodes need a node description, found by button and then by class
		/// string, an existing class and engine permission. A prepared user item is placed in its
		/// group owner, and Bitmap or CreateAsCopy operations become object selections.
		/// </summary>
		private bool PreparePresentationEventForCreateNode(PresentationEvent pev, DDiagramEvent dev, DiagramObjectJS jso, AlfaButton aBtn)
		{
			AlfaCore.AlfaModelSource model = PresentationManager.ModelSource;
			AlfaButton btn = null;
			if (aBtn.Name == "Bitmap")
			{
				// only use first available image document type for image nodes
				btn = new AlfaButton(aBtn);
				btn.ApplyTo = "BaseInstance";
				btn.ClassName = "ALFA_IDOCUMENT";
				btn.MultiSelect = false;
				btn.Operation = ButtonOperation.SelectObjects;
				btn.Transaction = false;
				pev.SubType = ButtonOperation.SelectObjects;
				pev.ActionInfo = new AlfaActionInfo(btn);
				pev.ActionInfo.Argument = diagram.CreateObjectByName("Bitmap");
				dev.State.Current = "SelectBitmap";
				return true;
			}
			else
			{
				string strcls = aBtn.Parameters;
				if (strcls == "SystemItems:ChangeLegend")
				{
					dev.State.Current = "SelectObject";
					pev.Result = "ok";
					pev.Refs = new AlfaRefArray(diagram.Reference);
					// The completion writes its result into the original event; returning false
					// makes PreparePresentationEvent return null, and HandleDiagramEvent then
					// sends that event.
					CompletePresentationDiagramAction(pev.PendingEvent, pev);	// OK, complete action immediately
					return false;
				}

				// prepare instance of node object
                QuanoLix.AlfaNodeDescription nd = diagram.Engine.GetNodeDescription(aBtn);
                if (nd == null)
				{
					nd = diagram.Engine.GetNodeDescription(strcls);
					if (nd == null)
					{
						string body = string.Format(Tr.Translate("A node '{0}' cannot be created."), strcls);
						throw new AlfaSolutionException(body);
					}
				}

				AlfaCore.AlfaClass dstClass = model.FindClassByName(nd.ClassName);
				if (dstClass == null)
				{
					string body = string.Format(Tr.Translate("The node class has not been found '{0}'."), nd.ClassName);
					throw new AlfaSolutionException(body);
				}

				if (!GetDiagramEngine(diagram).CreateNodeEnabled(dstClass.Name))
				{
					string body = string.Format(Tr.Translate("A node '{0}' cannot be created by diagram designer constraints."), nd.ClassName);
					throw new AlfaSolutionException(body);
				}

				AlfaDiagramUserItem it = diagram.CreateNewUserItemObject();
				it.NodeDef = nd;
				it.ItemSource = strcls;
				dc.UpdateDiagramObject(jso, it);
				AlfaDRect rc = it.OccupiedRectangle();
				// The group owner is found from the prepared item's rectangle; group-only node
				// descriptions are then checked against that owner by the engine.
				it.GroupOwner = GetDiagramEngine(diagram).FindGroupOwner(it, rc);
				if(nd.GroupItemOnly) GetDiagramEngine(diagram).CheckGroupItemCreation(dstClass, it.GroupOwner);
                btn = new AlfaButton(aBtn);
                btn.EditAfterCreate = GetDiagramEngine(diagram).GetEditAfterCreateFlag(dstClass.Name, btn.EditAfterCreate);
                
				btn.ApplyTo = "BaseInstance";
				if (btn.Operation == ButtonOperation.Bitmap)
				{
					dev.State.Current = "SelectObject";
					btn.Operation = ButtonOperation.SelectObjects;
					btn.Transaction = false;
					pev.SubType = ButtonOperation.SelectObjects;
					if (btn.ClassName == "" && nd != null) btn.ClassName = nd.ClassName;
				}
				else if (btn.Operation == ButtonOperation.CreateAsCopy)
				{
					dev.State.Current = "SelectObject";
					btn.Operation = ButtonOperation.SelectObjects;
					btn.Transaction = false;
					pev.SubType = ButtonOperation.SelectObjects;
                    if (!string.IsNullOrEmpty(btn.SelectedClass)) btn.ClassName = btn.SelectedClass;
				}
				pev.ActionInfo = new AlfaActionInfo(btn);
				pev.ActionInfo.Argument = it;
				return true;
			}
		}

		/// <summary>
		/// Sets up the create dialog for a connection. Both ends must resolve to nodes with known
		/// classes, otherwise false. The connection description is looked up by button and then by
		/// class string. Self-links must be allowed. A connection with no link class is completed
		/// at once as a relation. Otherwise the link class must exist, neither end may already hold
		/// a reference in its property, and the engine must allow it.
		/// </summary>
		private bool PreparePresentationEventForCreateLink(PresentationEvent pev, DDiagramEvent dev, DiagramLinkJS jso, AlfaButton aBtn)
		{
			string strcls = aBtn.Parameters;
            DiagramBaseEngine engine = (DiagramBaseEngine)diagram.Engine;
            AlfaCore.AlfaModelSource model = PresentationManager.ModelSource;
            AlfaDiagramNode fromNode = (AlfaDiagramNode)diagram.IdHash[jso.from];
            AlfaDiagramNode toNode = (AlfaDiagramNode)diagram.IdHash[jso.to];
            if (fromNode == null || toNode == null) return false;

            AlfaReference source = fromNode.ObjRef;
            AlfaReference target = toNode.ObjRef;

            AlfaCore.AlfaClass fromClass = model.FindClassById(source.ClassId);
            AlfaCore.AlfaClass toClass = model.FindClassById(target.ClassId);
            if (fromClass == null || toClass == null) return false;

			// Class compatibility is checked only when the button names no class.
			bool bCheckClasses = String.IsNullOrEmpty(aBtn.ClassName);
            AlfaConnectionDescription conDef = engine.GetConnectionDescription(aBtn, bCheckClasses, fromClass, toClass);
            if (conDef == null)
            {
                conDef = engine.GetConnectionDescription(strcls, bCheckClasses, null, fromClass, toClass);
                if (conDef == null)
                {
                    string body = string.Format(Tr.Translate("A selected connection from '{0}' to '{1}' is not possible."), fromClass.Name, toClass.Name);
                    throw new AlfaSolutionException(body);
                }
            }

			if (fromNode == toNode && !conDef.AllowSelfConnection)
			{
				string body = Tr.Translate("A connection with object itself is not possible.");
				throw new AlfaSolutionException(body);
			}

			if (conDef.LinkClass == "")
			{
				dev.State.Current = "CreateRelation";

				AlfaButton btn2 = new AlfaButton(aBtn);
				pev.ActionInfo = new AlfaActionInfo(btn2);
				pev.ActionInfo.Argument = conDef;
				CompletePresentationDiagramAction(pev.PendingEvent, pev);	// OK, complete action immediately
				return false;
			}

            AlfaCore.AlfaClass linkCls = model.FindClassByName(conDef.LinkClass);
            if (linkCls == null)
            {
                string body = string.Format(Tr.Translate("The connection class '{0}' has not been found."), conDef.LinkClass);
                throw new AlfaSolutionException(body);
            }

            // A defined reference value on the source's output or the target's input property
            // means that end is already connected.
            AlfaValue value = model.GetValue(source, conDef.OutputProperty);
            if (value != null && value.Defined() && value is AlfaRefValue)
            {
                string body = Tr.Translate("The outgoing connection from the source node already exists.");
                throw new AlfaSolutionException(body);
            }
            value = model.GetValue(target, conDef.InputProperty);
            if (value != null && value.Defined() && value is AlfaRefValue)
            {
                string body = Tr.Translate("The incoming connection to the target node already exists.");
                throw new AlfaSolutionException(body);
            }

			if (!GetDiagramEngine(diagram).CreateConnectionEnabled(linkCls.Name))
			{
				string body = string.Format(Tr.Translate("The connection object '{0}' cannot be created by diagram designer constraints."), linkCls.Name);
				throw new AlfaSolutionException(body);
			}
            
			AlfaDiagramUserLink lnk = diagram.CreateNewUserLinkObject();
			lnk.LinkSource = strcls;
			lnk.From = fromNode;
            lnk.To = toNode;
            lnk.ConDef = conDef;
            AlfaButton btn = new AlfaButton(aBtn);
			btn.EditAfterCreate = GetDiagramEngine(diagram).GetEditAfterCreateFlag(linkCls.Name, btn.EditAfterCreate);
			if (btn.Operation == ButtonOperation.Bitmap)
			{
				dev.State.Current = "SelectObject";
				btn.Operation = ButtonOperation.SelectObjects;
				btn.Transaction = false;
				pev.SubType = ButtonOperation.SelectObjects;
			}
			else if (btn.Operation == ButtonOperation.CreateAsCopy)
			{
				dev.State.Current = "SelectObject";
				btn.Operation = ButtonOperation.SelectObjects;
				btn.Transaction = false;
				pev.SubType = ButtonOperation.SelectObjects;
			}
			pev.ActionInfo = new AlfaActionInfo(btn);
			pev.ActionInfo.Argument = lnk;
			pev.ActionInfo.ClassName = conDef.LinkClass;
            pev.ActionInfo.Values = new AlfaNameValueCollection();
            // The new link object's from and to properties are filled in advance with the end
            // references in string form.
            pev.ActionInfo.Values.Add(conDef.FromProperty, source.ToString());
            pev.ActionInfo.Values.Add(conDef.ToProperty, target.ToString());
			return true;
		}

		/// <summary>
		/// Rescans the designer inside its own undo group. On an exception the group is undone and
		/// the exception goes up; on success the recorded commands are turned into the reply JSON.
		/// </summary>
		private void RescanDiagram(DDiagramEvent dev)
		{
			diagram.UndoManager.StartGroup();
			bool flag = false;
			try
			{
				GetDiagramEngine(diagram).RescanDesignerDiagram();
				flag = true;
			}
			finally
			{
				diagram.UndoManager.CloseGroup();
				if (!flag) diagram.UndoManager.Undo();
				else
				{
					diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
					diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
					diagram.UpdateIdHash(dev.Cmds);
					dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
				}
			}
		}

		/// <summary>
		/// Pastes the session buffer inside one undo group and rescans the diagram. The resulting
		/// commands become the reply; pasted objects that are still registered in IdHash are listed
		/// in RelativeIds. With an empty clipboard nothing changes and false is returned.
		/// </summary>
		private bool CreatePastedObjects(DDiagramEvent dev)
		{
			DiagramJS sjs = new DiagramJS();
			bool bChanged = false;
		
			if (IsPasteAvailable())
			{
				AlfaDiagramObjectArray arr = null;
				diagram.UndoManager.StartGroup();
				try
				{
					arr = ((DiagramBaseEngine)diagram.Engine).PasteNativeObjects(GetClipInfo().Buffer);
					diagram.Dirty = true;
					diagram.Rescan();
					bChanged = true;
				}
				finally
				{
					diagram.UndoManager.CloseGroup();
					if (!bChanged) diagram.UndoManager.Undo();
					else
					{
						diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
						diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
						diagram.UpdateIdHash(dev.Cmds);
						dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
						dc.DownloadIDocImages();
						if (arr != null)
						{
							for (int i = 0; i < arr.Count; i++)
							{
								AlfaDiagramObject obj = arr[i];
								string str = obj.UniqueIdStr;
								if (diagram.IdHash[str] != null) dev.d.RelativeIds.Add(str);
							}
						}						
					}
				}
			}
		
			return bChanged;
		}

		/// <summary>
		/// Replaces the selection with the objects named by "id" commands; other command types and
		/// unknown ids are skipped.
		/// </summary>
		private void SelectObjectsFromIdCommands(List<DCommand> cmds)
		{
			diagram.State.Selected.Clear();
			for (int i = 0; i < cmds.Count; i++)
			{
				if (cmds[i].type == "id")
				{
					AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[cmds[i].obj];
					if (obj != null) diagram.State.Selected.Add(obj);
				}
			}
		}

		/// <summary>
		/// Numbers the selected objects through ClipboardEnumerate, drops those that are no longer
		/// valid for use, then resets every numbered object's ClipNumber to -1. The removal loop
		/// runs backwards so RemoveAt does not skip the element after the removed one.
		/// </summary>
		private void RescanSelectedObjectsBeforeRemove()
		{
			int num = 0;
			AlfaDiagramObjectArray objs = new AlfaDiagramObjectArray();
			for (int j = 0; j < diagram.State.Selected.Count; j++)
			{
				AlfaDiagramObject obj = diagram.State.Selected[j];
				obj.ClipboardEnumerate(ref num);
				objs.Add(obj);
			}

			for (int num2 = diagram.State.Selected.Count - 1 ; num2 >= 0 ; num2--)
			{
				AlfaDiagramObject node = diagram.State.Selected[num2];
				if (!node.IsValid(AlfaDiagramObjectCheck.ForUse))
					diagram.State.Selected.RemoveAt(num2);
			}

			for (int k = 0; k < objs.Count; k++) objs[k].ClipNumber = -1;
		}

		/// <summary>
		/// Removes the selected objects inside one undo group. With bGraphicOnly only the diagram
		/// objects are removed; otherwise the engine also deletes the model objects, and any true
		/// result marks the model as changed. The loop always takes the first selected object; on
		/// an exception it shows the error and stops. Objects still selected then are reported in
		/// RelativeIds and the selection is cleared. A model change clears the undo history.
		/// </summary>
		private void RemoveObjects(DDiagramEvent dev, bool bGraphicOnly)
		{
			if (dev.cmds == null || dev.cmds.Count == 0) return;
			
			SelectObjectsFromIdCommands(dev.cmds);
			if (diagram.State.Selected.Count == 0) return;
			if (bGraphicOnly) RescanSelectedObjectsBeforeRemove();

			bool bChanged = false;
			diagram.UndoManager.StartGroup();
			
			try
			{
				while(diagram.State.Selected.Count > 0)
				{
					AlfaDiagramObject alfaDiagramObject = diagram.State.Selected[0];
					try
					{
						if (!bGraphicOnly)
						{
							bool flag = GetDiagramEngine(diagram).DeleteDesignerObject(alfaDiagramObject);
							if (!bChanged) bChanged = flag;
						}
						alfaDiagramObject.RemoveCascade();
					}
					catch(Exception ex)
					{
						PresentationEvent ev1 = new PresentationEvent();
						ev1.Type = PresentationEventType.Message_Show;
						ev1.EventMessage = new EventMessage(ex);
						CreateMessageFormFromEvent(ev1);
						break;
					}
				}
			}
			finally
			{
				diagram.UndoManager.CloseGroup();
				diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
				diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
				diagram.UpdateIdHash(dev.Cmds);
				dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
				dev.dbchanged = bChanged;
				// Handle selection within diagram renderer only
				dev.d.RelativeIds.Clear();
                for (int i = 0; i < diagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject arrObj = diagram.State.Selected[i];
                    dev.d.RelativeIds.Add(arrObj.UniqueIdStr);
                }
				diagram.State.Selected.Clear();
				// end handle selection
				if (bChanged)
				{
					diagram.UndoManager.Clear();
					diagram.RecreateIdHash();
				}
			}
		
		}

		/// <summary>
		/// The buffer is cleared before anything else, so a failed copy leaves no old content to
		/// paste. The engine serializes the selected objects; the method returns false when no
		/// objects were selected or no buffer was produced.
		/// </summary>
		private bool CreateClipInfo(DDiagramEvent dev)
		{
			AlfaDiagramClipInfo info = GetClipInfo();
			info.Buffer = null;
			if (dev.cmds == null || dev.cmds.Count == 0) return false;
			
			SelectObjectsFromIdCommands(dev.cmds);
			if (diagram.State.Selected.Count == 0) return false;
				
			AlfaDiagramObjectArray arr = new AlfaDiagramObjectArray(diagram.State.Selected.Count);
			for (int j = 0; j < diagram.State.Selected.Count; j++)
			{
				AlfaDiagramObject obj = diagram.State.Selected[j];
				arr.Add(obj);
			}
			AlfaBuffer anObjectArrayBuffer = ((DiagramBaseEngine)diagram.Engine).CreateClipInfo(arr);
			info.Buffer = anObjectArrayBuffer;
			return (anObjectArrayBuffer != null);
		}

		/// <summary>
		/// Applies the client's JSON to the server diagram, saves it and recalculates the modified
		/// state. Every change-legend item is then rescanned and sent back as a "set" command so
		/// the client redraws it; dev.d stays null when there is none. The result becomes "ok" and
		/// arg carries the diagram's last-update text.
		/// </summary>
		protected void SaveDiagram(DDiagramEvent dev)
		{
			UpdateDiagramObjects(dev.d);
			App.ModelSource.DiagramManager.SaveRuntimeDiagram(diagram, App.ModelSource);
			diagram.UndoManager.RecalculateModification();

			// adjust positions for changed legends
			AlfaDiagramUserItemArray array = new AlfaDiagramUserItemArray();
			for (int i = 0; i < diagram.Objects.Count; i++)
			{
				AlfaDiagramObject obj = diagram.Objects[i];
				if (obj is AlfaDiagramUserItem)
				{
					if (((AlfaDiagramUserItem)obj).ItemSource == "SystemItems:ChangeLegend") array.Add(obj);
				}
			}
			dev.d = null;
			dev.Cmds.Clear();
			dev.result = "";
			
			if (array.Count > 0)
			{
				bool saveObjectRescanProperties = diagram.ObjectRescanProperties;
				try
				{
					diagram.ObjectRescanProperties = true;
					for (int i = 0; i < array.Count; i++)
					{
						AlfaDiagramUserItem ui = array[i];
						ui.Rescan();
						DCommand c = new DCommand();
						c.type = "set";
						c.obj = ui.UniqueIdStr;
						c.pObj = ui;
						dev.Cmds.Add(c);
					}
					dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
				}
				finally
				{
					diagram.ObjectRescanProperties = saveObjectRescanProperties;
				}
			}

            dev.result = "ok";
	        dev.arg = DiagramDesignerControl.GetDiagramLastUpdateText(diagram);
		}

		/// <summary>
		/// Besides the objects, the diagram takes its unique id counter from the client JSON.
		/// </summary>
		private void UpdateDiagramObjects(DiagramJS jsd)
		{
			dc.UpdateDiagramObjects(jsd);
			diagram.Modified = true;
			diagram.UniqueIdCounter = jsd.uidCounter;
		}

		/// <summary>
		/// Builds a message event saying the session has expired.
		/// </summary>
		private PresentationEvent CreateErrorEvent(PresentationEvent ev)
		{
			PresentationEvent event1 = new PresentationEvent();
			event1.Type = PresentationEventType.Message_Show;
            event1.EventMessage = new EventMessage(Tr.Translate("The session has expired."), MessageType.Error, MessageBoxButtons.OK);

            return event1;
		}

		/// <summary>
		/// Sets the current event of the presentation manager's current handler.
		/// </summary>
		protected void SetCurrentEvent(PresentationEvent ev)
		{
			PresentationManager.CurrentHandler.CurrentEvent = ev;
		}

		/// <summary>
		/// Builds a navigation back to this page: "DD.aspx?ref=&lt;diagram ref&gt;&lt;profile
		/// param&gt;", plus "&amp;WINPD=&lt;newer version&gt;" when a work-in-progress copy is
		/// wanted. In high URL security mode the whole query string, with its leading '?', is
		/// encrypted.
		/// </summary>
		protected PresentationEvent CreateReloadEvent(bool bWorkInprogress)
		{
			PresentationEvent pev = new PresentationEvent();
			pev.Type = PresentationEventType.Action;
			pev.SubType = ButtonOperation.Navigate;
			AlfaButton aBtn = new AlfaButton();
			aBtn.Operation = ButtonOperation.Navigate;
			aBtn.Transaction = false;
			pev.ActionInfo = new AlfaActionInfo(aBtn);
		    string sRef = "?ref=" + diagram.Reference.ToRefString() + ControlRenderingHelper.GetLinkProfileParam(this);
			// NewerVersion is set by LoadDiagram when it finds a newer work-in-progress version.
			if(bWorkInprogress) sRef = sRef + "&WINPD=" + diagram.NewerVersion.ToRefString();

			if(App.UrlSecurityMode==UrlSecurityMode.High) sRef = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(sRef);
            pev.Arg = "DD.aspx"+sRef;

			return pev;
		}

    	/// <summary>
    	/// Shows a yes/no question and hooks its button click to the client designer's
    	/// OnCloseConfirmOpenWorkInProgress handler on the named variable.
    	/// </summary>
    	public void CreateConfirmOpenWorkInProgressForm(string aVarName)
		{
			string body = Tr.Translate("A more recent work-in-progress version of the diagram exists. Would you like to open this version?");
            EventMessage eventMessage = new EventMessage(body, MessageType.Question, MessageBoxButtons.YesNo);
			MessageForm form = MessageForm.Create(this, eventMessage, null);
		    AddContentObject("",null,string.Format(form.VarName+ ".buttonClickHook = function (aForm, event) {{ {0}.OnCloseConfirmOpenWorkInProgress(aForm, event); }}", aVarName));
        }
	}
}
