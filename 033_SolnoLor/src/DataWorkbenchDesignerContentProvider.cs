/*
 * Serves the data workbench designer page. CreateContent resets the presentation and application,
 * stops if a login is required, and builds the designer. HandleEventInternal sends explorer events
 * to the designer that sent them and falls back to HandleNonDesignerEvent when the sender is
 * something else. Commands that need confirmation show a Yes/No message, and its close event
 * carries the command back. File commands open an upload form, and UploadFiles later reads the
 * files together with the _sender and _cmd headers. Exceptions from event handling and uploads are
 * passed to HandleException.
 */
using System.Web;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using TelbeVo;
using PrideRen;
using PrideRen.Expand;

namespace SolnoLor
{
	public class DataWorkbenchDesignerContentProvider : DesignerContentProvider
	{
		public DataWorkbenchDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
			: base(aContext, aSessionState)
		{
		}

		public DataWorkbenchDesignerContentProvider(SolnoLor.Common.ContentProvider aProvider)
			: base(aProvider)
		{
		}

		public override void CreateContent()
		{
			// Clearing both before building means each call starts from an empty page and a reset
			// application.
			PresentationManager.Clear();
			App.Reset();

			// FirstAccess is cleared and the designer is created only after this check passes.
			if (LoginRequired(null)) return;
			subSession.FirstAccess = false;

			designer = AlfaExpandDesktop.CreateDataWorkbenchDesigner(App);

			SetCurrentUserForTechInfo();
			SetCurrentTagForTechInfo();
			CreatePageHtml();
		}

		protected override void HandleEventInternal(PresentationEvent ev)
		{
			try
			{
				if (ev == null) return;
				switch (ev.Type)
				{
					case PresentationEventType.Explorer_GetCntxMenu:
					case PresentationEventType.Explorer_SelectNode:
						var designer = GetDesigner(ev);
						if (designer != null)
						{
							designer.ExecuteEvent(ev);
							HandleDesignerResponse(designer, ev);
							ev.Type = PresentationEventType.None;
						}
						else
							HandleNonDesignerEvent(ev);
						break;
					case PresentationEventType.Explorer_ExpandNode:
					case PresentationEventType.Explorer_CollapseNode:
						var designer2 = GetDesigner(ev);
						if (designer2 != null)
						{
							designer2.ToggleNode(ev);
							HandleDesignerResponse(designer2, ev);
							ev.Type = PresentationEventType.None;
						}
						else
							HandleNonDesignerEvent(ev);
						break;
					case PresentationEventType.Message_Close:
						var aCommand = ev.XmlAttributes["cmd"];
						if (!string.IsNullOrEmpty(aCommand))
						{
							// The type is reset before the answer is checked, so a "no" answer
							// also leaves the event with type None and runs nothing.
							ev.Type = PresentationEventType.None;
							if (ev.Result != "yes") return;
							switch (aCommand)
							{
								// Both open a single-file XML upload form; the command stays on
								// the event, and UploadFiles switches on the _cmd header for these
								// same two names.
								case "CmReadFromFile":
								case "CmMergeFromFile":
									var button = new AlfaButton(ButtonOperation.Open);
									button.MultiSelect = false;
									ev.ActionInfo = new AlfaActionInfo(button);
									ev.FileExt = ".xml";
									ev.XmlAttributes["cmd"] = aCommand;
									CreateUploadFileForm(ev);
									break;
								case "ClearChanges":
									ClearMMChanges(ev);
									break;
								case "RereadMM":
									RereadMM(ev);
									break;
								// Any other confirmed command runs on the sending designer.
								default:
									var aDesigner = GetDesigner(ev);
									if (aDesigner != null)
									{
										aDesigner.ExecuteMenuCommand(aCommand, ev);
										HandleDesignerResponse(aDesigner, ev);
									}
									else
										HandleNonDesignerEvent(ev);
									break;
							}
						}
						break;
					case PresentationEventType.Explorer_MenuCmd:
						var designer3 = GetDesigner(ev);
						if (designer3 != null)
							HandleExplorerMenuEvent((AlfaDataWorkbenchDesigner)designer3, ev);
						else
							HandleNonDesignerEvent(ev);
						break;
					default:
						base.HandleEventInternal(ev);
						break;
				}
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Yields null for any other sender, which routes the event to HandleNonDesignerEvent.
		/// </summary>
		private AlfaDataWorkbenchDesigner GetDesigner(PresentationEvent ev)
		{
			return ev.Sender as AlfaDataWorkbenchDesigner;
		}

		/// <summary>
		/// Only CmSaveChangesByDate with a positive result is handled here; a missing command, a
		/// negative result or any other command goes to the base class.
		/// </summary>
		protected override void AfterEditEvent(PresentationEvent ev)
		{
			var aCommand = ev.XmlAttributes["cmd"];
			if (string.IsNullOrEmpty(aCommand))
			{
				base.AfterEditEvent(ev);
				return;
			}

			if (!ev.IsResultPositive)
			{
				base.AfterEditEvent(ev);
				return;
			}

			switch (aCommand)
			{
					case "CmSaveChangesByDate":
						var designer = GetDesigner(ev);

						designer.ExecuteMenuCommand(aCommand, ev);

						// A designer error is shown as a message form, and neither the download
						// nor the designer refresh happens.
						if (designer.State.Exception != null)
						{
							ev.Type = PresentationEventType.Message_Show;
							ev.EventMessage = new EventMessage(designer.State.Exception);
							CreateMessageFormFromEvent(ev);
							break;
						}

						// When the command produced a file it is offered for download under its
						// own file name; otherwise the designer view is refreshed.
						string resultFile = ev.ActionInfo.ResultFile;
						if (!string.IsNullOrEmpty(resultFile))
						{
							PrepareFileDownload(resultFile, System.IO.Path.GetFileName(resultFile), string.Empty);
							break;
						}

						HandleDesignerResponse(designer, ev);
					break;
				default:
					base.AfterEditEvent(ev);
					break;
			}
		}

		protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
		{
			base.HandlePropertyGridEvent(ev);

			// A changed tree gets a full designer response; otherwise only the current node is
			// rebuilt. The save button state is updated in every case.
			if (ev.NeedRescan)
			{
				var propertyGrid = ev.Sender as AlfaPresentationPropertyGrid;
				var designer = propertyGrid.GridOwner as WebDesignerBase;

				if (designer.State.TreeChanged)
					HandleDesignerResponse(designer, ev);
				else if (designer.State.Node != null)
					RebuildTreeNodePartial(designer, designer.State.Node, true);
			}

			SetSaveButtonState();
			
			return null;
		}
		
		/// <summary>
		/// CmSaveAs reads the saved file path from ev.Result after execution. Other commands run at
		/// once when they have no prompt; an error left by GetCommandPrompt is rethrown and reaches
		/// HandleException through HandleEventInternal.
		/// </summary>
		private void HandleExplorerMenuEvent(AlfaDataWorkbenchDesigner aDesigner, PresentationEvent ev)
		{
			var aCommand = ev.XmlAttributes["cmd"];
			if (string.IsNullOrEmpty(aCommand)) return;

			switch (aCommand)
			{
				case "CmFindNode":
					CreateFindExplorerNodeForm(ev);
					break;
				case "CmMergeFromFiles":
					var button = new AlfaButton(ButtonOperation.Open);
					// Unlike the single-file commands confirmed through Message_Close, this one
					// allows several files, and UploadFiles merges each of them.
					button.MultiSelect = true;
					ev.ActionInfo = new AlfaActionInfo(button);
					ev.FileExt = ".xml";
					ev.XmlAttributes["cmd"] = aCommand;
					CreateUploadFileForm(ev);
					break;
				case "CmSaveAs":
					ev.XmlAttributes["cmd"] = aCommand;
					aDesigner.ExecuteMenuCommand(aCommand, ev);
					string resultFile = ev.Result;
					if (!string.IsNullOrEmpty(resultFile))
						PrepareFileDownload(resultFile, System.IO.Path.GetFileName(resultFile), string.Empty);
					break;
				default:
					string aPrompt = aDesigner.GetCommandPrompt(aCommand);

					if (aDesigner.State.Exception != null)
						throw aDesigner.State.Exception;

					if (string.IsNullOrEmpty(aPrompt))
					{
						aDesigner.ExecuteMenuCommand(aCommand, ev);
						HandleDesignerResponse(aDesigner, ev);
					}
					else
					{
						// Commands that have a prompt first ask a Yes/No question; the command
						// name stored on the form comes back in the Message_Close event on "yes".
						ev.Type = PresentationEventType.Message_Show;
						ev.Arg = aCommand;
						ev.EventMessage = new EventMessage(aPrompt, MessageType.Warning, MessageBoxButtons.YesNo);
						var messageForm = CreateMessageFormFromEvent(ev);
						messageForm.Attributes["cmd"] = aCommand;
					}
					break;
			}
		}

		public override void UploadFiles()
		{
			try
			{
				// The sender id is HTML-encoded before the lookup. A missing sender, no files or
				// no command returns silently, while an unknown designer throws.
				var aSender = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
				if (string.IsNullOrEmpty(aSender)) return;
				var aDesigner = App.FindObjectById(aSender) as AlfaDataWorkbenchDesigner;
				if (aDesigner == null)
					throw new System.Exception(AlfaCore.Tr.Translate("System Error: Data Workbenches Designer is not found."));

				var aFiles = context.Files;
				if (aFiles.Count < 1) return;

				string aCommand = context.Headers["_cmd"];
				if (string.IsNullOrEmpty(aCommand)) return;

				var ev = new PresentationEvent();
				ev.Sender = aDesigner;
				ev.XmlAttributes["cmd"] = aCommand;

				switch (aCommand)
				{
					case "CmReadFromFile":
						// Single-file commands use only the first file, and any further files are
						// not read.
						AlfaRequestFile aFile = aFiles[0];
						string fileExt = System.IO.Path.GetExtension(aFile.FileName);
						// Compared without regard to case, so ".XML" passes; a name without an
						// extension gives an empty string and throws.
						if (!fileExt.Equals(".xml", System.StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
						aDesigner.CmReadFromFile(ev, aFile.InputStream);
						break;
					case "CmMergeFromFile":
						AlfaRequestFile aFile2 = aFiles[0];
						string fileExt2 = System.IO.Path.GetExtension(aFile2.FileName);  
						if (!fileExt2.Equals(".xml", System.StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
						aDesigner.CmMergeFromFile(ev, aFile2.InputStream);
						break;
					case "CmMergeFromFiles":
						// Files are merged in order; if a later file is not XML, the exception is
						// raised after the earlier files have already been merged.
						for (int i = 0; i < aFiles.Count; i++)
						{
							AlfaRequestFile aFile3 = aFiles[i];
							string fileExt3 = System.IO.Path.GetExtension(aFile3.FileName);
							if (!fileExt3.Equals(".xml", System.StringComparison.InvariantCultureIgnoreCase))
								throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
							aDesigner.CmMergeFromFile(ev, aFile3.InputStream);
						}
						break;
				}

				// Also reached for a command not listed above, which then refreshes the designer
				// without reading any file.
				HandleDesignerResponse(aDesigner, ev);
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
			}
		}
	}
}
