/*
 * Serves the web page of a workflow diagram designer and routes client events to it. CreateContent
 * builds the designer and picks a template from the request URL or the last one used. It also
 * attaches a JSON converter, which later handlers read back to turn diagram commands into client
 * data. HandleEventInternal sends events whose sender is the designer to the diagram handlers and
 * passes all others to the base provider. Settings changes and step-template edits run in two
 * phases: HandleDiagramActionEvent opens a form and parks the event, and
 * CompleteDiagramActionEvent applies the outcome inside an undo group, undoing it unless the
 * outcome is confirmed. Results reach the client as serialized DDiagramEvent objects via
 * PutEventIntoResponce.
 */
namespace SolnoLor {
	using System;
	using System.CodeDom;
	using System.Collections.Generic;
	using System.Drawing.Drawing2D;
	using System.Linq;
	using System.Web;

	using QuanoLix;
	using AlfaCore;
	using ZendeLin;
	using TelbeVo;
	using PrideRen;
	using PrideRen.Expand;
	using PrideRen.Html;

	public class WFDiagramDesignerContentProvider : DesignerContentProvider, IDiagramDesignProvider {
		/// <summary>
		/// Refreshed from the designer at the start of HandleDiagramActionEvent and
		/// CompleteDiagramActionEvent, so they hold whatever diagram the last diagram event used;
		/// the Create and Edit branches read this field, not a local.
		/// </summary>
		private AlfaDiagram diagram = null;
		/// <summary>
		/// Converter taken from the designer's JSConverter, which CreateContent sets; used to
		/// render only the objects touched by a command list.
		/// </summary>
		private DiagramJSONConverter dc = null;

		public WFDiagramDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
			: base(aContext, aSessionState) {
		}

		public WFDiagramDesignerContentProvider(Common.ContentProvider aProvider)
			: base(aProvider) {
		}

		/// <summary>
		/// Template choice goes in this order: the URL's Template parameter, then the last template
		/// name, then an error message box with no page built.
		/// </summary>
		public override void CreateContent() {
			this.PresentationManager.Clear();
			this.App.Reset();

			if(this.LoginRequired(null) == true)
				return;

			// Also returns before this point when a login is still required, leaving only the
			// cleared presentation.
			this.subSession.FirstAccess = false;
			this.designer = AlfaExpandDesktop.CreateWFDiagramDesigner(this.App);

			AlfaWFDiagramDesigner wfDiagDesigner = this.designer as AlfaWFDiagramDesigner;
			string url = this.args.GetAttribute("url");
			System.Collections.Specialized.NameValueCollection urlParams = WebUtils.GetUrlParams(url);

			if(urlParams["Activator"] != null)
				wfDiagDesigner.ActivatorModule = urlParams["Activator"];

			if(urlParams["Template"] != null)
				wfDiagDesigner.SetTemplate(urlParams["Template"]);
			else {
				string lastTemplateName = wfDiagDesigner.GetLastTemplateName();

				if(!string.IsNullOrEmpty(lastTemplateName))
					wfDiagDesigner.SetTemplate(lastTemplateName);
				else {
					string msgStr = Tr.Translate("The Workflow Diagram Designer is currently not active. You must select a "
						+ "workflow diagram in the Workflow Designer for the Workflow Diagram Designer to be activated.");
					EventMessage message = new EventMessage(msgStr, MessageType.Error, MessageBoxButtons.OK);
					this.CreateMessageForm(message, PresentationEventType.CmOpen);

					return;
				}
			}

			// InitDiagramConverter
			AlfaDiagram diagram = wfDiagDesigner.Diagram;
			// These locals shadow the fields; the converter is stored on the designer so later
			// event handlers can fetch it through JSConverter.
			DiagramJSONConverter dc = new DiagramJSONConverter(diagram);

			wfDiagDesigner.JSConverter = dc;

			// Icon and temporary document image paths that the converter uses when it renders
			// images into the client data.
			dc.ImageRenderInfo.SmallIconPath = AlfaRunTimeEnv.SmallIconsPath;
			dc.ImageRenderInfo.DocImagePath = AlfaRunTimeEnv.TmpRelativePath;

			this.CreatePageHtml();
		}

		/// <summary>
		/// Builds the close control as an anchor with a no-op script href, so the click is handled
		/// by client script through the expand-closemodule id rather than by navigation.
		/// </summary>
		protected override void CreateCloseButton(GenericControl aDiv2) {
			GenericControl close = aDiv2.CreateControl("a");
			((AlfaHtmlControlCommonBase)close).ID = "expand-closemodule";
			close.ClassName = "btn btn-blue fright";
			close.SetTabIndexAttribute(0);
			((HtmlGenericControl)close).Attributes["href"] = "javascript:;";
			GenericControl span = close.CreateControl("span");
			((HtmlGenericControl)span).InnerText = Tr.Translate("Close");
		}

		protected override void HandleEventInternal(PresentationEvent ev) {
			try {
				if(ev == null)
					return;

				if(this.LoginRequired(null) == true)
					return;

				// A pending event is swapped in and cleared at once, so it runs only once even if
				// another ExecutePendingEvent arrives.
				if(ev.Type == PresentationEventType.ExecutePendingEvent) {
					ev = this.PresentationManager.PendingEvent;
					this.PresentationManager.PendingEvent = null;
				}

				// Only events whose sender is the workflow diagram designer get diagram handling;
				// everything else keeps the base behaviour.
				if(!(ev.Sender is AlfaWFDiagramDesigner)) {
					base.HandleEventInternal(ev);
					return;
				}

				AlfaWFDiagramDesigner desigWFDiag = this.GetDesigner(ev) as AlfaWFDiagramDesigner;

				switch(ev.Type) {
					case PresentationEventType.CmExternal :
						string cmd = ev.XmlAttributes["cmd"];

						switch(cmd) {
							// Returns to the module that opened the designer, falling back to
							// "Expand" when no activator was passed in the URL.
							case "CloseModule" :
								string module = desigWFDiag.ActivatorModule;

								if(string.IsNullOrEmpty(module))
									module = "Expand";

								ev.XmlAttributes["module"] = module;
								
									this.OpenDeveloperModule(ev);
								break;
							// After saving, the client is told with a Save-type DDiagramEvent sent
							// as a DiagramAction_Complete event.
							case "SaveModel" :
								this.SaveModel(ev);

								DDiagramEvent saveEvent = new DDiagramEvent();
								saveEvent.type = DDiagramEventType.Save.ToString();
								ev.Type = PresentationEventType.DiagramAction_Complete;
								ev.Result = WebUtils.SerializeJSObject(saveEvent, DiagramJSONConverter.GetDiagramKnownTypes());
								PutEventIntoResponce(ev);
								break;
							default :
								base.HandleEventInternal(ev);
								break;
						}

						break;
					case PresentationEventType.DiagramAction:
						HandleDiagramActionEvent(desigWFDiag, ev);
						break;
					case PresentationEventType.DiagramAction_Complete:
						// Returns the completed event with its serialized result, which is queued
						// for the client only when not null.
						ev = CompleteDiagramActionEvent(desigWFDiag, ev);

						if(ev != null)
							this.PutEventIntoResponce(ev);

						break;
					case PresentationEventType.CmActionEvent:
						((AlfaPresentationObject)desigWFDiag).ExecuteEvent(ev);
						HandleDesignerResponse(desigWFDiag, ev);
						ev.Type = PresentationEventType.None;
							
						break;
					case PresentationEventType.Action:
						HandleActionEvent(desigWFDiag, ev);
						break;
					default :
						base.HandleEventInternal(ev);
						break;
				}
			}
			catch(AlfaSolutionException solEx) {
				this.HandleException(solEx);

				WebDesignerBase desigBase = this.GetDesigner(ev);
				string script = ViewDesignerControl.GetJsVarName(((AlfaPresentationObject)desigBase).Id) + ".ActionAborted();";

				this.AddContentObject("", null, script);
				this.SetSaveButtonState();
			}
			catch(Exception ex) {
				this.HandleException(ex);
			}
		}

		/// <summary>
		/// Only the Options and SetAllBorders actions go through the presentation manager, with the
		/// action name copied into the cmd attribute; every other action, including those with no
		/// ActionInfo, is executed directly by the designer and answered via
		/// HandleDesignerResponse.
		/// </summary>
		protected void HandleActionEvent(PrideRen.Expand.WebDesignerBase aDesigner, PresentationEvent ev) {
			switch(ev.SubType) {
				case ButtonOperation.Action :
					if(ev.ActionInfo != null) {
						string aiName = ev.ActionInfo.Name;

						switch(aiName) {
							case "Options":
							case "SetAllBorders":
								((AlfaPresentationObject)aDesigner).PreprocessEvent(ev);
								ev.XmlAttributes["cmd"] = ev.ActionInfo.Name;
								this.PresentationManager.HandleEvent(ev);
								ev = this.HandlePresentationManagerResponse(ev);
								
								break;
							default:
								((AlfaPresentationObject)aDesigner).ExecuteEvent(ev);
								HandleDesignerResponse(aDesigner, ev);
								ev.Type = PresentationEventType.None;

								break;
						}
					}
					else {
						((AlfaPresentationObject)aDesigner).ExecuteEvent(ev);
						HandleDesignerResponse(aDesigner, ev);
						ev.Type = PresentationEventType.None;
					}

					break;
				default :
					((AlfaPresentationObject)aDesigner).ExecuteEvent(ev);
					HandleDesignerResponse(aDesigner, ev);
					ev.Type = PresentationEventType.None;

					break;
			}
		}


		/// <summary>
		/// Only a positive CmEditStepTemplate result is handled here; a missing command or a
		/// negative result keeps the base behaviour.
		/// </summary>
		protected override void AfterEditEvent(PresentationEvent ev) {
			string cmd = ev.XmlAttributes["cmd"];

			if(string.IsNullOrEmpty(cmd)) {
				base.AfterEditEvent(ev);

				return;
			}
				
			if(ev.IsResultPositive == false) {
				base.AfterEditEvent(ev);

				return;
			}

			switch(cmd) {
				case "CmEditStepTemplate" :
					WebDesignerBase desigSTempl = this.GetDesigner(ev);
					HandleDesignerResponse(desigSTempl, ev);

					// The pending event is the parked Edit event from HandleDiagramActionEvent, so
					// copying the result hands the editor's outcome back to it before it
					// completes.
					if(ev.PendingEvent != null && ev.PendingEvent.Type == PresentationEventType.DiagramAction_Complete)
						ev.PendingEvent.Result = ev.Result;

					break;
				default :
					base.AfterEditEvent(ev);

					break;
			}
		}

		/// <summary>
		/// Sends either the changed diagram commands or an empty response to the client, then
		/// refreshes the grid and the save button, shows any info message and re-enables keyboard
		/// input.
		/// </summary>
		protected override void HandleDesignerResponse(WebDesignerBase aDesigner, PresentationEvent ev) {
			ev.XmlAttributes.Remove("cmd");

			// HandleDiagramActionEvent stores failures here and then calls this method, so the
			// rethrow brings them to HandleEventInternal's catch blocks.
			if(aDesigner.State.Exception != null)
				throw aDesigner.State.Exception;

			string script = "";

			// When the tree changed, the client gets the command diff; otherwise it gets
			// EmptyDesignerResponse so it is not left waiting.
			if(aDesigner.State.TreeChanged) {
				AlfaWFDiagramDesigner wfDiagramDesigner = aDesigner as AlfaWFDiagramDesigner;
				PresentationEvent diagramEventResponse = this.CreateDiagramEventResponse(wfDiagramDesigner, ev);
				this.PutEventIntoResponce(diagramEventResponse);
			}
			else {
				script = string.Format("{0}.EmptyDesignerResponse()", ViewDesignerControl.GetJsVarName(aDesigner.Id));
			}

			if(script != "")
				this.AddContentObject(string.Empty, null, script);

			this.RebuildGrid(aDesigner);
			this.SetSaveButtonState();

			if(!string.IsNullOrWhiteSpace(aDesigner.State.InfoMessage)) {
				ev.Type = PresentationEventType.Message_Show;
				ev.EventMessage = new EventMessage(aDesigner.State.InfoMessage, MessageType.Error, MessageBoxButtons.OK);
				this.CreateMessageFormFromEvent(ev);
			}

			// Runs on every non-throwing path, including after a message box, so keyboard input is
			// given back to the designer.
			script = DShapeDesignerControl.GetJsVarName(aDesigner.Id) + ".EnableKeyboard()";
			this.AddContentObject("", null, script);
		}

		/// <summary>
		/// Builds a DiagramAction copy of the event whose result holds the commands since the undo
		/// manager's last command. The list is shrunk and the id hash updated before rendering, so
		/// the JSON covers only the affected objects; the same steps run at the end of
		/// CompleteDiagramActionEvent.
		/// </summary>
		protected PresentationEvent CreateDiagramEventResponse(AlfaWFDiagramDesigner aDesigner, PresentationEvent ev) {
			PresentationEvent diagramEvent = new PresentationEvent(ev);
			diagramEvent.Type = PresentationEventType.DiagramAction;
			DDiagramEvent ddev = new DDiagramEvent();
			ddev.type = DDiagramEventType.None.ToString();

			AlfaDiagram diagram = aDesigner.Diagram;
			DiagramJSONConverter dc = aDesigner.JSConverter as DiagramJSONConverter;

			diagram.UndoManager.CreateCommands(ddev.Cmds, diagram.UndoManager.GetLastCommand());
			diagram.UndoManager.ShrinkResultCommandList(ddev.Cmds);
			diagram.UpdateIdHash(ddev.Cmds);
			ddev.d = dc.CreateDiagramJSForCommands(diagram, ddev.Cmds);

			diagramEvent.Result = WebUtils.SerializeJSObject(ddev, DiagramJSONConverter.GetDiagramKnownTypes());

			return diagramEvent;
		}

		/// <summary>
		/// Throws when the sender is not a WebDesignerBase, so callers always get a designer back.
		/// </summary>
		private WebDesignerBase GetDesigner(PresentationEvent ev) {
			WebDesignerBase desigBase = ev.Sender as WebDesignerBase;
			
			if(desigBase == null)
				throw new Exception(Tr.Translate("System Error: Diagram Shape Designer not found."));

			return desigBase;
		}

		/// <summary>
		/// Skips the rescan while a DiagramAction_Complete is being handled or pending; the Edit
		/// completion rescans the diagram itself.
		/// </summary>
		protected override void RescanApplication(PresentationEvent ev) {
			if(ev.BaseType == PresentationEventType.DiagramAction_Complete
				|| (ev.PendingEvent != null && ev.PendingEvent.BaseType == PresentationEventType.DiagramAction_Complete))
				return;

			base.RescanApplication(ev);
		}
	
		/// <summary>
		/// Applies one client diagram action to the server diagram and replies with a serialized
		/// DDiagramEvent. Actions that need a form store the event as the handler's current event
		/// and return without a reply.
		/// </summary>
		protected void HandleDiagramActionEvent(AlfaWFDiagramDesigner aDesigner, PresentationEvent ev) {
			aDesigner.State.Clear();
			DDiagramEvent evChunk = null;

			try {
				if(aDesigner != null) {
					this.diagram = aDesigner.Diagram;
					this.dc = aDesigner.JSConverter as DiagramJSONConverter;
					evChunk = aDesigner.EVChunk as DDiagramEvent;
				}

				if(this.diagram == null) {
					throw new Exception(Tr.Translate("Diagram server object not found"));
				}

				DiagramActionHelper diagActionHelper = new DiagramActionHelper(this, aDesigner, this.dc);
				diagActionHelper.CheckActionInfo(ev);
				DDiagramEvent diagEvent = (DDiagramEvent)diagActionHelper.GetEventObject(ev);

				if(diagEvent == null) {
					throw new Exception(Tr.Translate("Diagram event object not found"));
				}

				diagEvent.pasteAvailable = diagActionHelper.IsPasteAvailable();
				
				// An unknown type name makes Enum.Parse throw, which is caught below and reported
				// through HandleDesignerResponse.
				DDiagramEventType type = (DDiagramEventType)Enum.Parse(typeof(DDiagramEventType), diagEvent.type);

				// Large events arrive in pieces: the first Chunk is stored on the designer and
				// later ones are appended to it. Each piece gets a reply with only the type, so
				// the client can send the next one.
				if(type == DDiagramEventType.Chunk) {
					if(evChunk == null) {
						if(aDesigner != null)
							aDesigner.EVChunk = diagEvent;
					}
					else {
						diagActionHelper.AppendChunk(evChunk, diagEvent);
					}

					// Nulled so the finally block does not discard the chunk just stored on the
					// designer.
					evChunk = null;
					ev.Arg = "";
					DDiagramEvent ddev = new DDiagramEvent();
					ddev.type = diagEvent.type;
					ev.Result = WebUtils.SerializeJSObject(ddev, DiagramJSONConverter.GetDiagramKnownTypes());
					this.PutEventIntoResponce(ev);

					return;
				}

				// The final non-chunk piece is merged into the stored chunks, which take its type;
				// the designer's buffer is then emptied.
				if(evChunk != null) {
					diagActionHelper.AppendChunk(evChunk, diagEvent);
					evChunk.type = diagEvent.type;
					diagEvent = evChunk;

					if(aDesigner != null)
						aDesigner.EVChunk = null;

					evChunk = null;
				}

				// When the helper reports that it had to resynchronize the diagram, the client is
				// also sent an event to clear its history.
				if(diagActionHelper.SynchronizeDiagram(diagEvent)) {
					PresentationEvent clearHistory = diagActionHelper.CreateClearSyncEvent(ev);
					this.PutEventIntoResponce(clearHistory);
				}

				// Cases that do not set a result reply with an empty string.
				ev.Result = "";

				switch(type) {
					case DDiagramEventType.Select :
						// The property grid is reset only when the helper reports true for the
						// selection.
						bool sel = diagActionHelper.SelectObjectsFromIdCommands(diagEvent.cmds);
						if(sel) aDesigner.SetPropertyGridObject(null);

						break;
					case DDiagramEventType.SelectWithGrid :
						diagActionHelper.SelectObjectsFromIdCommands(diagEvent.cmds);
						aDesigner.SetPropertyGridObject(null);

						break;
					case DDiagramEventType.Move :
						diagActionHelper.EndMove(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					// Shows the delete confirmation form and parks the event as the current
					// handler's event; nothing is sent yet.
					case DDiagramEventType.ConfirmDelete :
						diagActionHelper.CreateConfirmDeleteForm(DShapeDesignerControl.GetJsVarName(aDesigner.Id), "Delete");
						this.PresentationManager.CurrentHandler.CurrentEvent = ev;
						
						return;
					// Delete, Cut and Copy all require diagram data and at least one command, or
					// they throw.
					case DDiagramEventType.Delete :
						if(diagEvent.d == null || diagEvent.cmds == null || diagEvent.cmds.Count == 0)
							throw new Exception(String.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), diagEvent.type));

						diagActionHelper.RemoveObjects(diagEvent, false);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.Cut :
						if(diagEvent.d == null || diagEvent.cmds == null || diagEvent.cmds.Count == 0)
							throw new Exception(String.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), diagEvent.type));
						// Clip info is captured before removal, and paste availability is read
						// again after it, so the client learns that a paste is now possible.
						bool cutinfo = diagActionHelper.CreateClipInfo(diagEvent);
						diagActionHelper.RemoveObjects(diagEvent, true);
						diagEvent.pasteAvailable = diagActionHelper.IsPasteAvailable();
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					// Copy sends its own reply through the helper and returns, skipping the
					// Modified check and the shared response.
					case DDiagramEventType.Copy :
						if(diagEvent.d == null || diagEvent.cmds == null || diagEvent.cmds.Count == 0)
							throw new Exception(String.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), diagEvent.type));

						bool copyinfo = diagActionHelper.CreateClipInfo(diagEvent);
						diagActionHelper.PutDiagramEventIntoResponse(DDiagramEventType.Copy, diagActionHelper.BoolToOK(copyinfo), copyinfo);

						return;
					// Reports the paste availability from before the paste; when nothing was
					// available, the result is cleared before the attempt.
					case DDiagramEventType.Paste :
						bool prevPasteState = diagActionHelper.IsPasteAvailable();
						if(prevPasteState == false) 
							diagEvent.result = "";

						bool createinfo = diagActionHelper.CreatePastedObjects(diagEvent);
						diagEvent.result = diagActionHelper.BoolToOK(createinfo);
						diagEvent.pasteAvailable = prevPasteState;
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					// Only the first object in the event is created, and only when the action
					// carries a button; a new object becomes the only selection.
					case DDiagramEventType.Create :
						if(diagEvent.d == null || diagEvent.d.objects == null || diagEvent.d.objects.Count == 0)
							throw new Exception(String.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), diagEvent.type));

						if(ev.ActionInfo != null && ev.ActionInfo.Button != null) {
							AlfaDiagramObject newDObj = diagActionHelper.CreateObject(ev, diagEvent, diagEvent.d.objects[0], ev.ActionInfo.Button);

							if(newDObj != null) {
								diagram.State.Selected.Clear();
								diagram.State.Selected.Add(newDObj);
								aDesigner.SetPropertyGridObject(null);
							}

							ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());
						}

						break;
					// The event is turned into a DiagramAction_Complete with the diagram event as
					// its argument, so CompleteDiagramActionEvent can find it once the form
					// returns.
					case DDiagramEventType.DiagramSettings :
						diagActionHelper.CreateConfirmDiagramSettingsForm();
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo = new AlfaActionInfo();
						ev.ActionInfo.Argument = diagEvent;
						this.PresentationManager.CurrentHandler.CurrentEvent = ev;
						
						return;
					case DDiagramEventType.PageSplitSettings :
						diagActionHelper.CreateConfirmPageSplitSettingsForm();
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo = new AlfaActionInfo();
						ev.ActionInfo.Argument = diagEvent;
						this.PresentationManager.CurrentHandler.CurrentEvent = ev;

						return;
					case DDiagramEventType.StandardReorder :
						diagActionHelper.StandardReorder(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.CollapseSimLinks :
						diagActionHelper.CollapseSimilarLinks(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.ExpandSimLinks :
						diagActionHelper.ExpandSimilarLinks(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.HideAssocLinks :
						diagActionHelper.HideAssociatedLinks(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.ShowAssocLinks :
						diagActionHelper.ShowAssociatedLinks(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.ShowAllHidden :
						diagActionHelper.ShowAllHiddenObjects(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					case DDiagramEventType.HideSelected :
						diagActionHelper.HideSelectedObjects(diagEvent);
						ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());

						break;
					// Selects the objects whose ids appear in the commands, skipping ids missing
					// from IdHash; if none are found, it returns with no reply.
					case DDiagramEventType.Edit :
						if(diagEvent.cmds == null || diagEvent.cmds.Count == 0)
							throw new Exception(String.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), diagEvent.type));

						diagram.State.Selected.Clear();

						for(int i = 0; i < diagEvent.cmds.Count; i++) {
							AlfaDiagramObject dobj = (AlfaDiagramObject)diagram.IdHash[diagEvent.cmds[i].obj];

							if(dobj != null)
								diagram.State.Selected.Add(dobj);
						}

						if(diagram.State.Selected.Count == 0) {
							return;
						}

						// Marks the event as a parked Edit completion and chains an Open action
						// for the step template editor. That action's pending event is this one,
						// so AfterEditEvent can copy the editor's result back.
						PrideRen.PresentationEvent secondEvent = null;
						ev.BaseType = PresentationEventType.DiagramAction_Complete;
						ev.Type = PresentationEventType.DiagramAction_Complete;
						ev.ActionInfo.Argument = diagEvent;
						diagEvent.State.Current = "Edit";

						secondEvent = new PresentationEvent(ev);
						secondEvent.Type = PresentationEventType.Action;
						secondEvent.SubType = ButtonOperation.Open;
						secondEvent.PendingEvent = ev;
						ev.NextEvent = secondEvent;
						AlfaButton btn = new AlfaButton("AlfaWorkflowStepTemplate");
						btn.Operation = ButtonOperation.Open;
						secondEvent.ActionInfo = new AlfaActionInfo(btn);
						secondEvent.ActionInfo.Name = "CmEditStepTemplate";
						secondEvent.XmlAttributes["cmd"] = secondEvent.ActionInfo.Name;
						base.HandleEventInternal(secondEvent);

						return;
				}

				// Marks the designer as changed only when the diagram reports a modification.
				if(diagram.Modified)
					aDesigner.SetChanges(diagram);
				
				this.PutEventIntoResponce(ev);

				this.HandleDesignerResponse(aDesigner, ev);
			}
			catch(Exception ex) {
				aDesigner.State.Exception = ex;
				this.HandleDesignerResponse(aDesigner, ev);
			}
			finally { 
				// evChunk is still set only if an exception struck before the merge finished;
				// clearing the designer's buffer keeps a partial chunk from being merged with the
				// next event.
				if(evChunk != null) {
					if(aDesigner != null)
						aDesigner.EVChunk = null;
				}
			}
		}

		/// <summary>
		/// Applies a confirmed settings or Edit result inside one undo group. Settings count only
		/// when the form result is exactly "ok"; Edit always counts, and it rescans the diagram
		/// when the result is positive.
		/// </summary>
		protected PresentationEvent CompleteDiagramActionEvent(AlfaWFDiagramDesigner aDesigner, PresentationEvent ev) {
			aDesigner.State.Clear();

			if(aDesigner != null) {
				this.diagram = aDesigner.Diagram;
				this.dc = aDesigner.JSConverter as DiagramJSONConverter;
			}

			if(this.diagram == null) {
				throw new Exception(Tr.Translate("Diagram server object not found"));
			}

			DiagramActionHelper diagActionHelper = new DiagramActionHelper(this, aDesigner, this.dc);

			DDiagramEvent diagEvent = ev.ActionInfo.Argument as DDiagramEvent;
							
			if(diagEvent == null) {
				throw new Exception(Tr.Translate("Diagram event object not found"));
			}

			DDiagramEventType type = (DDiagramEventType)Enum.Parse(typeof(DDiagramEventType), diagEvent.type);
			bool refresh = false;
			this.diagram.UndoManager.StartGroup();
			bool resultOk = false;

			try {
				switch(type) {
					case DDiagramEventType.DiagramSettings :
						if(ev != null && !string.IsNullOrEmpty(ev.Result) && ev.Result == "ok") {
							resultOk = diagActionHelper.SetDiagramSettingsInternal(diagEvent, ev);
						}
						
						break;
					case DDiagramEventType.PageSplitSettings :
						if(ev != null && !string.IsNullOrEmpty(ev.Result) && ev.Result == "ok") {
							resultOk = diagActionHelper.SetPageSplitSettingsInternal(diagEvent, ev);
						}

						break;
					case DDiagramEventType.Edit :
						if(ev.IsResultPositive) {
							diagActionHelper.Engine.RescanDesignerDiagram();
							refresh = true;
						}

						resultOk = true;

						break;
				}
			}
			finally {
				// Without a confirmed result, everything recorded in the group is undone, and the
				// same happens when the try block throws. Otherwise the group's commands are
				// turned into client JSON, as in CreateDiagramEventResponse.
				this.diagram.UndoManager.CloseGroup();

				if(!resultOk) 
					this.diagram.UndoManager.Undo();
				else { 
					this.diagram.UndoManager.CreateCommands(diagEvent.Cmds, this.diagram.UndoManager.GetLastCommand());
					this.diagram.UndoManager.ShrinkResultCommandList(diagEvent.Cmds);
					this.diagram.UpdateIdHash(diagEvent.Cmds);
					diagEvent.d = dc.CreateDiagramJSForCommands(diagram, diagEvent.Cmds);
					diagEvent.dbchanged = refresh;
					ev.Result = WebUtils.SerializeJSObject(diagEvent, DiagramJSONConverter.GetDiagramKnownTypes());
					dc.DownloadIDocImages();

					// After a rescan the undo history is cleared and the id hash rebuilt from
					// scratch.
					if(refresh) {
						this.diagram.UndoManager.Clear();
						this.diagram.RecreateIdHash();
					}
				}
			}

			return ev;
		}

		/// <summary>
		/// Diagram events are queued as plain content objects with the shield left visible; all
		/// other event types use the base handling.
		/// </summary>
		public override void PutEventIntoResponce(PresentationEvent ev) {
			if(ev.Type != PresentationEventType.DiagramAction && ev.Type != PresentationEventType.DiagramAction_Complete) {
				base.PutEventIntoResponce(ev);
				return;
			}

			ContentObject conObj = new ContentObject(ev);
			this.contentObjects.Add(conObj);
			conObj.HideShield = false;
		}
	}
}
