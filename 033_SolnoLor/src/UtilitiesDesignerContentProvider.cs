/*
 * Serves the utilities designer page. CreateContent resets state, checks the login and builds the
 * designer page. HandleEventInternal routes events from the designer, and UploadFiles processes
 * files returned from upload forms. GetDesigner throws when the sender is not an
 * AlfaUtilitiesDesigner, so every designer event path assumes such a sender and lets
 * HandleException report the failure. Menu commands either run and redraw, download a file the
 * designer produced, open an upload form for meta-model, translation or assistant files, pass
 * through the presentation manager, or ask for confirmation first. Meta-model updates and
 * anonymization are confirmed through question messages raised in AfterEditEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using TelbeVo;
using ZendeLin;


namespace SolnoLor
{
	public class UtilitiesDesignerContentProvider : DesignerContentProvider
	{
		public UtilitiesDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
			: base(aContext, aSessionState)
		{
		}

		public UtilitiesDesignerContentProvider(Common.ContentProvider aProvider)
				: base(aProvider)
		{
		}

		/// <summary>
		/// State is cleared before the login check. The utilities designer is created and the page
		/// built only when no login is required.
		/// </summary>
		public override void CreateContent()
		{
			PresentationManager.Clear();
			App.Reset();
			if (LoginRequired(null)) return;

			subSession.FirstAccess = false;

			designer = AlfaExpandDesktop.CreateUtilitiesDesigner(App);
			SetCurrentUserForTechInfo();
			SetCurrentTagForTechInfo();
			CreatePageHtml();
		}

		/// <summary>
		/// Dispatches on ev.Type. Exceptions, including the one GetDesigner throws for a foreign
		/// sender, are passed to HandleException.
		/// </summary>
		protected override void HandleEventInternal(PresentationEvent ev)
		{
			try
			{
				if (ev == null) return;
				switch (ev.Type)
				{
					// Show and select run the designer's ExecuteEvent. The type becomes None only
					// after the response has been built.
					case PresentationEventType.Editor_Show:
					case PresentationEventType.Explorer_SelectNode:
						{
							AlfaUtilitiesDesigner d = GetDesigner(ev);
							d.ExecuteEvent(ev);
							HandleDesignerResponse(d, ev);
							ev.Type = PresentationEventType.None;
							break;

						}
					case PresentationEventType.Explorer_ExpandNode:
					case PresentationEventType.Explorer_CollapseNode:
						{
							AlfaUtilitiesDesigner d = GetDesigner(ev);
							d.ToggleNode(ev);
							HandleDesignerResponse(d, ev);
							ev.Type = PresentationEventType.None;
							break;
						}
					// With a cmd attribute, the close confirms a command. The event is marked
					// handled, and the command runs only when Result is exactly "yes".
					case PresentationEventType.Message_Close:
						string cmd = ev.XmlAttributes["cmd"];
						if (!string.IsNullOrEmpty(cmd))
						{
							ev.Type = PresentationEventType.None;
							if (ev.Result != "yes") return;
							switch (cmd)
							{
								// Clearing changes and rereading the meta-model are carried out by
								// the provider, not the designer.
								case "ClearChanges":
									ClearMMChanges(ev);
									break;
								case "RereadMM":
									RereadMM(ev);
									break;
								default:
                                    AlfaUtilitiesDesigner dd = GetDesigner(ev);
									dd.ExecuteMenuCommand(cmd, ev);
									HandleDesignerResponse(dd, ev);
									break;
							}
						}
						else
						{
							// Without a cmd, a close matters only when the presentation manager
							// holds a queued next event. Any answer other than "yes" drops that
							// event; "yes" lets the base class continue with it.
							if (PresentationManager.NextEvent != null)
							{
								if (ev.Result != "yes") PresentationManager.NextEvent = null;
								else base.HandleEventInternal(ev);
							}
						}
						break;
					// Menu commands need a utilities designer as sender; otherwise GetDesigner
					// throws before HandleExplorerMenuEvent runs.
					case PresentationEventType.Explorer_MenuCmd:
						AlfaUtilitiesDesigner f = GetDesigner(ev);
						HandleExplorerMenuEvent(f, ev);
						break;
					default:
						base.HandleEventInternal(ev);
						break;

				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		/// <summary>
		/// Throws a translated system error for a missing or foreign sender, so callers never
		/// receive null.
		/// </summary>
		private AlfaUtilitiesDesigner GetDesigner(PresentationEvent ev)
		{
			AlfaUtilitiesDesigner aDesigner = ev.Sender as AlfaUtilitiesDesigner;
			if (aDesigner == null)
				throw new Exception(Tr.Translate("System Error: Utilities Designer is not found."));

			return aDesigner;
		}

		/// <summary>
		/// Acts only when a cmd attribute is present and the result is positive. Every other case,
		/// and every command not listed, goes to the base class.
		/// </summary>
		protected override void AfterEditEvent(PresentationEvent ev)
		{
			string cmd = ev.XmlAttributes["cmd"];
			if (string.IsNullOrEmpty(cmd))
			{
				base.AfterEditEvent(ev);
				return;
			}

			if (!ev.IsResultPositive)
			{
				base.AfterEditEvent(ev);
				return;
			}

			switch (cmd)
			{
				// Updating from the master database is not run here. The event is turned into a
				// question message form, so the user confirms once more.
				case "CmUpdateConfigFromMaster":
				case "CmUpdateConfigFromMasterNoCaseSensitivityNoConfigCultureCheck":
				case "CmUpdateConfigFromMasterNoConfigCultureCheck":
				case "CmUpdateConfigFromMasterNoCaseSensitivityCheck":
					ev.Type = PresentationEventType.Message_Show;
					ev.EventMessage = new EventMessage(Tr.Translate("The meta-model will be updated from the master database on the Application Server."));
					ev.EventMessage.MessageType = MessageType.Question;
					CreateMessageFormFromEvent(ev);
					return;
				// The file-based update variants get the same treatment, with a message that names
				// the selected file.
				case "CmUpdateConfig":
				case "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck":
				case "CmUpdateConfigNoConfigCultureCheck":
				case "CmUpdateConfigNoCaseSensitivityCheck":
					ev.Type = PresentationEventType.Message_Show;
					ev.EventMessage = new EventMessage(Tr.Translate("The meta-model will be updated from the selected file on the Application Server."));
					ev.EventMessage.MessageType = MessageType.Question;
					CreateMessageFormFromEvent(ev);
					return;
				// Anonymization is announced with a long warning shown as a question form before
				// anything runs.
				case "CmAnonymizeData":
					ev.Type = PresentationEventType.Message_Show;
					string message = Tr.Translate("Data anonymization is a disruptive operation. You will be disconnected from the Briritor server. You will need to restart the Briritor server and reconnect upon completion. In case your user information is included in the anonymization you might have to reconnect with a REFSTR string of a valid user. Reconnection is only possible upon completion of the data anonymization which will depend on the size of your database and the anonymization policies you have configured.");
					ev.EventMessage = new EventMessage(message);
					ev.EventMessage.MessageType = MessageType.Question;
					CreateMessageFormFromEvent(ev);
					return;
				// A failure recorded in the designer's State.Exception is shown as a message.
				// Otherwise the result file is offered for download under its file name alone, and
				// without a file the designer view is redrawn.
				case "CmSaveChangesByDate":
					AlfaUtilitiesDesigner designerA = GetDesigner(ev);
					designerA.ExecuteMenuCommand(cmd, ev);
					if (designerA.State.Exception != null)
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(designerA.State.Exception);
						CreateMessageFormFromEvent(ev);
						return;
					}
					string file = ev.ActionInfo.ResultFile;
					if (!string.IsNullOrEmpty(file)) PrepareFileDownload(file, Path.GetFileName(file), "");
					else HandleDesignerResponse(designerA, ev);
					return;
				// These creation and management commands run on the designer and then redraw it.
				case "CmManageAppExplorers":
				case "CmNewExplNode":
				case "CmAddWorkSpaces":
				case "CmAddGraphicViews":
				case "CmAddReports":
				case "CmNewCustomEditor":
                case "CmGenerateCustomEditor":
				case "CmNewWizard":
				case "CmNewPresentationItem":
				case "CmNewClassSettings":
				case "CmNewObjectView":
				case "CmNewClassSettingsStereotypeAsCopy":
				case "CmNewStateMonitor":
					AlfaUtilitiesDesigner designerB = GetDesigner(ev);
					designerB.ExecuteMenuCommand(cmd, ev);
					HandleDesignerResponse(designerB, ev);
					return;
				default:
					base.AfterEditEvent(ev);
					return;
			}
		}

		/// <summary>
		/// The base handler runs first and its result is discarded, so this override always returns
		/// null. On a rescan, only the current node is rebuilt, and nothing is rebuilt when there
		/// is none. The save button state is refreshed on every call.
		/// </summary>
		protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
		{
			base.HandlePropertyGridEvent(ev);

			if (ev.NeedRescan)
			{
				AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
				WebDesignerBase aDesigner = grid.GridOwner as WebDesignerBase;
				if (aDesigner.State.Node != null)
					RebuildTreeNodePartial(aDesigner, aDesigner.State.Node, true);
			}

			SetSaveButtonState();

			return null;

		}

		/// <summary>
		/// A missing or empty cmd is ignored.
		/// </summary>
		private void HandleExplorerMenuEvent(AlfaUtilitiesDesigner aDesigner, PresentationEvent ev)
		{
			string cmd = ev.XmlAttributes["cmd"];
			if (string.IsNullOrEmpty(cmd)) return;
			switch (cmd)
			{
				case "CmFindNode":
					CreateFindExplorerNodeForm(ev);
					break;
				// The designer writes a file and returns its path in ev.Result, which is offered
				// for download under its file name. An empty result leads to nothing further, not
				// even a redraw.
				case "CmCreateAMMFile":
				case "CmCreateConfigAMMFile":
					ev.XmlAttributes["cmd"] = cmd;
					aDesigner.ExecuteMenuCommand(cmd, ev);
					string file = ev.Result;
					if (!string.IsNullOrEmpty(file)) PrepareFileDownload(file, Path.GetFileName(file), "");
					return;
				case "CmSaveAsVoc":
				case "CmSaveAs":
                case "CmExportAutomatedAssistans":
				case "CmSaveAs_noAuto":
				case "CmSaveAsVoc_noAuto":
				case "CmSaveWithUniqueIds":
                case "CmExportAllQueriesFromReports":
					ev.XmlAttributes["cmd"] = cmd;
					aDesigner.ExecuteMenuCommand(cmd, ev);
					string file1 = ev.Result;
					if (!string.IsNullOrEmpty(file1)) PrepareFileDownload(file1, Path.GetFileName(file1), "");
					return;
				// Upload commands open an upload form with the allowed extensions and put the
				// command back on the event. The files come back through UploadFiles, which reads
				// only the first file for every command.
				case "CmUpdateTranslation":
					AlfaButton uploadBtn = new AlfaButton(ButtonOperation.CreateFromFile);
					uploadBtn.MultiSelect = true;
					ev.ActionInfo = new AlfaActionInfo(uploadBtn);
					ev.FileExt = ".xlsx,.xls,.voc";
					ev.XmlAttributes["cmd"] = cmd;
					CreateUploadFileForm(ev);
					return;
				// The meta-model update variants accept a single .amm file.
				case "CmUpdateConfig":
				case "CmUpdateConfigNoConfigCultureCheck":
				case "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck":
				case "CmUpdateConfigNoCaseSensitivityCheck":
					AlfaButton uploadBtn1 = new AlfaButton(ButtonOperation.CreateFromFile);
					uploadBtn1.MultiSelect = false;
					ev.ActionInfo = new AlfaActionInfo(uploadBtn1);
					ev.FileExt = ".amm";
					ev.XmlAttributes["cmd"] = cmd;
					CreateUploadFileForm(ev);
					return;
				case "CmUpdateTranslationUniqueIds":

					AlfaButton uploadBtn2 = new AlfaButton(ButtonOperation.CreateFromFile);
					uploadBtn2.MultiSelect = false;
					ev.ActionInfo = new AlfaActionInfo(uploadBtn2);
					ev.FileExt = ".properties";
					ev.XmlAttributes["cmd"] = cmd;
					CreateUploadFileForm(ev);
					return;
                case "CmImportAutomatedAssistans":

                    AlfaButton uploadBtn3 = new AlfaButton(ButtonOperation.CreateFromFile);
                    uploadBtn3.MultiSelect = false;
                    ev.ActionInfo = new AlfaActionInfo(uploadBtn3);
                    ev.FileExt = ".xlsx,.xls";
                    ev.XmlAttributes["cmd"] = cmd;
                    CreateUploadFileForm(ev);
                    return;
				// Result and Message are cleared first, so a value left on the event cannot
				// trigger the confirmation. If the designer sets a message, the paste waits for an
				// OK/Cancel answer; otherwise the view is redrawn at once.
				case "CmPaste":
					ev.Result = "";
					ev.Message = "";
					aDesigner.ExecuteMenuCommand(cmd, ev);
					if (!string.IsNullOrEmpty(ev.Message))
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, MessageBoxButtons.OKCancel);
						MessageForm df = CreateMessageFormFromEvent(ev);
						// The command travels on the form so the Message_Close case can run it once the
						// user confirms.
						df.Attributes["cmd"] = cmd;
					}
					else
						HandleDesignerResponse(aDesigner, ev);
					return;
                // These commands go through the presentation manager after the designer has
                // prepared the event, and the provider processes the manager's response.
                case "CmUpdateConfigFromMaster":
                case "CmUpdateConfigFromMasterNoCaseSensitivityCheck":
                case "CmUpdateConfigFromMasterNoCaseSensitivityNoConfigCultureCheck":
                case "CmUpdateConfigFromMasterNoConfigCultureCheck":
				case "CmShowUpdateHistory":
				case "CmAnonymizeData":
					aDesigner.PreprocessEvent(ev);
					PresentationManager.HandleEvent(ev);
					ev = HandlePresentationManagerResponse(ev);
					return;

				//filecommands and others are executed here
				default:
					// A designer exception stored while building the prompt is rethrown and
					// handled in HandleEventInternal. An empty prompt runs the command at once;
					// otherwise an OK/Cancel question holding the command is shown first.
					string prompt = aDesigner.GetCommandPrompt(cmd);
					if (aDesigner.State.Exception != null) throw aDesigner.State.Exception;
					if (string.IsNullOrEmpty(prompt))
					{
						aDesigner.ExecuteMenuCommand(cmd, ev);
						HandleDesignerResponse(aDesigner, ev);
					}
					else
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(prompt, MessageType.Question, MessageBoxButtons.OKCancel);
						MessageForm df = CreateMessageFormFromEvent(ev);
						df.Attributes["cmd"] = cmd;
					}
					return;
			}

		}

		/// <summary>
		/// Finds the designer through the HTML-encoded _sender header, and throws if it is not a
		/// utilities designer. An empty sender, an empty file list or a missing _cmd ends silently,
		/// and each command uses only the first file.
		/// </summary>
		public override void UploadFiles()
		{
			try
			{
				string sender = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
				if (string.IsNullOrEmpty(sender)) return;
				AlfaUtilitiesDesigner aDesigner = App.FindObjectById(sender) as AlfaUtilitiesDesigner;
				if (aDesigner == null)
					throw new Exception(Tr.Translate("System Error: Utilities Designer is not found."));
				IList<AlfaRequestFile> files = context.Files;
				if (files.Count < 1) return;
				string cmd = context.Headers["_cmd"];
				if (string.IsNullOrEmpty(cmd)) return;
				PresentationEvent ev = new PresentationEvent();
				ev.Sender = aDesigner;
				ev.XmlAttributes["cmd"] = cmd;
				switch (cmd)
				{
					// The four meta-model update variants pass the first file's stream to the
					// designer method of the same name, with no extension check in this method.
					case "CmUpdateConfig":
						AlfaRequestFile file4 = files[0];
						aDesigner.CmUpdateConfig(ev, file4.InputStream);
						break;
					case "CmUpdateConfigNoCaseSensitivityCheck":
						AlfaRequestFile file5 = files[0];
						aDesigner.CmUpdateConfigNoCaseSensitivityCheck(ev, file5.InputStream);
						break;
					case "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck":
						AlfaRequestFile file6 = files[0];
						aDesigner.CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck(ev, file6.InputStream);
						break;
					case "CmUpdateConfigNoConfigCultureCheck":
						AlfaRequestFile file7 = files[0];
						aDesigner.CmUpdateConfigNoConfigCultureCheck(ev, file7.InputStream);
						break;
					// The extension decides which reader is used, ignoring case: .voc goes to the
					// vocabulary method, and .xls or .xlsx to the spreadsheet method. Any other
					// extension, or none, throws before anything is read.
					case "CmUpdateTranslation":
						AlfaRequestFile file = files[0];
						string ext = Path.GetExtension(file.FileName);
						if (!ext.Equals(".xls", StringComparison.InvariantCultureIgnoreCase) &&
							!ext.Equals(".xlsx", StringComparison.InvariantCultureIgnoreCase) &&
							!ext.Equals(".voc", StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("An Excel (.xlsx, .xls) or Vocabulary (.voc) file is required."));
						if (ext.Equals(".voc", StringComparison.InvariantCultureIgnoreCase))
							aDesigner.CmUpdateTranslationVoc(ev, file.InputStream);
						else
							aDesigner.CmUpdateTranslation(ev, file.InputStream);
						break;
					case "CmUpdateTranslationUniqueIds":
						AlfaRequestFile file1 = files[0];
						string ext1 = Path.GetExtension(file1.FileName);
						if (!ext1.Equals(".properties", StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("A Text (.properties) file is required."));
						aDesigner.CmUpdateTranslationUniqueIds(ev, file1.InputStream);
						break;
                    // The import may leave a log path in ev.Result, which is offered for download
                    // with a completion note. The designer response below still runs afterwards.
                    case "CmImportAutomatedAssistans":
                        AlfaRequestFile file3 = files[0];
                        string ext3 = Path.GetExtension(file3.FileName);
                        if (!ext3.Equals(".xls", StringComparison.InvariantCultureIgnoreCase) &&
                            !ext3.Equals(".xlsx", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaSolutionException(Tr.Translate("An Excel (.xlsx, .xls) file is required."));
                        aDesigner.CmImportAutomatedAssistans(ev, file3.InputStream);
                        if (!string.IsNullOrEmpty(ev.Result))
                            PrepareFileDownload(ev.Result, Path.GetFileName(ev.Result), Tr.Translate("Import finished. Download Log File for Details."));
                        break;
                }
				// Runs for every command, including an unrecognised one that called no designer
				// method.
				HandleDesignerResponse(aDesigner, ev);
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}



	}
}
