/*
 * Builds the ADIF designer page and handles what the user does in it. CreateContent clears the
 * presentation and the App object, then, when LoginRequired returns false, creates the designer
 * and the page HTML. HandleEventInternal looks up the designer from each event's Sender. Tree
 * events go straight to that designer. Menu commands go to HandleExplorerMenuEvent, which does one
 * of three things: runs the command at once, shows a yes/no message whose answer comes back as a
 * Message_Close event carrying a cmd attribute, or opens an upload form. UploadFiles then reads
 * the "_sender" and "_cmd" request headers, passes the uploaded streams to the designer, and shows
 * the designer's response. Exceptions from event handling and from uploads go to HandleException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using TelbeVo;
using ZendeLin;

namespace SolnoLor
{
    /// <summary>
    /// Declares no members of its own; all its behaviour comes from Common.HtmlPage.
    /// </summary>
    public class ADIFDesigner : Common.HtmlPage
    {
    }

    public class ADIFDesignerContentProvider : DesignerContentProvider
    {

        public ADIFDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
            : base(aContext, aSessionState)
        {
        }

        public ADIFDesignerContentProvider(Common.ContentProvider aProvider)
            : base(aProvider)
        {
        }

        public override void CreateContent()
        {
            // Clearing and resetting first means the content below is built on an empty
            // presentation and a freshly reset App.
            PresentationManager.Clear();
            App.Reset();

            if (LoginRequired(null))                   // must be called even there is no mandatory login to read login settings for private sessions
            {
            }
            else
            {
                // The designer is created before the tech-info setters and CreatePageHtml, so it
                // exists by the time the page is built.
                subSession.FirstAccess = false;
                designer = AlfaExpandDesktop.CreateADIFDesigner(App);

                SetCurrentUserForTechInfo();
                SetCurrentTagForTechInfo();
                CreatePageHtml();
            }
        }

        protected override void HandleEventInternal(PresentationEvent ev)
        {
			try
			{
				// A null event is ignored. Each branch that handles an event sets its Type to None
				// afterwards; unhandled types go to the base class.
				if (ev == null)
					return;
				switch (ev.Type)
				{
					// Selecting a node and asking for a context menu are both run by the
					// designer's ExecuteEvent.
					case PresentationEventType.Explorer_SelectNode:
					case PresentationEventType.Explorer_GetCntxMenu:
					{
						AlfaADIFDesigner aADIFDesigner = GetDesigner(ev);
						aADIFDesigner.ExecuteEvent(ev);
						HandleDesignerResponse(aADIFDesigner, ev);
						ev.Type = PresentationEventType.None;
						break;
					}
					// A double click is treated the same as expanding a node: both toggle the node
					// in the designer.
					case PresentationEventType.DoubleClick:
					case PresentationEventType.Explorer_ExpandNode:
					{
						AlfaADIFDesigner aADIFDesigner = GetDesigner(ev);
						aADIFDesigner.ToggleNode(ev);
						HandleDesignerResponse(aADIFDesigner, ev);
						ev.Type = PresentationEventType.None;
						break;
					}
                    // Handles the answer to a yes/no message. Without a cmd attribute the event
                    // keeps its type and nothing runs. Any answer other than "yes" returns with
                    // Type set to None, so nothing runs. Example: cmd "CmReadFromFile" answered
                    // "yes" opens a single-file .xml upload form.
                    case PresentationEventType.Message_Close:
					{
						string cmd = ev.XmlAttributes["cmd"];
						if (string.IsNullOrEmpty(cmd))
							break;
						ev.Type = PresentationEventType.None;
						if (ev.Result != "yes")
							return;
						switch (cmd)
						{
							case "CmMergeFromFile":
							case "CmReadFromFile":
								PrepareFileUpload(ev, false);
								break;

							case "ClearChanges":
                                ClearMMChanges(ev);
								break;

                            case "RereadMM":
                                RereadMM(ev);
                                break;

                            // Any other confirmed command, such as the prompts raised by the
                            // default branch of HandleExplorerMenuEvent, is executed on the
                            // designer.
                            default:
								AlfaADIFDesigner aADIFDesigner = GetDesigner(ev);
								aADIFDesigner.ExecuteMenuCommand(cmd, ev);
								HandleDesignerResponse(aADIFDesigner, ev);
								break;
						}
						break;
					}
					case PresentationEventType.Explorer_MenuCmd:
					{
						AlfaADIFDesigner aADIFDesigner = GetDesigner(ev);
						HandleExplorerMenuEvent(aADIFDesigner, ev);
						break;
					}
					default:
					{
						base.HandleEventInternal(ev);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// This also catches the exception GetDesigner throws when the sender is not a
				// designer.
				HandleException(ex);
			}
		}

		/// <summary>
		/// Returns the event's sender as an AlfaADIFDesigner. If the sender is anything else, it
		/// throws a translated error instead of returning null.
		/// </summary>
		private AlfaADIFDesigner GetDesigner(PresentationEvent ev)
		{
			AlfaADIFDesigner aADIFDesigner = ev.Sender as AlfaADIFDesigner;
			if (aADIFDesigner == null)
				throw new Exception(Tr.Translate("System Error: Icon Designer is not found."));

			return aADIFDesigner;
		}

		/// <summary>
		/// Runs the base handling first. When the grid asks for a rescan, it rebuilds the edited
		/// node. After a "Group" edit it also searches the tree (root, second level, third level)
		/// for the node that moved and selects it. The save button state is updated on every call,
		/// and the method returns null.
		/// </summary>
		protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
		{
			base.HandlePropertyGridEvent(ev);

			if (ev.NeedRescan)
			{
				var grid = ev.Sender as AlfaPresentationPropertyGrid;
				var designer = grid.GridOwner as WebDesignerBase;

				if (designer.State.Node != null)
					RebuildTreeNodePartial(designer, designer.State.Node, true);

				var root = (AlfaExplNode)designer.Explorer.RootNode;

				switch (ev.XmlAttributes["cmd"])
				{
					case "PropertyGrid_StopEdit":
						// The null-conditional operator keeps a grid with no last-edited property
						// from throwing.
						var isGroupProp = grid.LastEditedProp?.ToString() == "Group";
						if (isGroupProp) 
						{
							// Example: if Group is set to "Sales" and the node is "Orders", the
							// search looks for a second-level node with Text "Sales" and then for
							// its child with Text "Orders". If several nodes match, the last one
							// found stays selected.
							var categoryValue = (string)grid.GetPropertyValue(grid.LastEditedProp);
							for (int i = 0; i < root.Nodes.Count; i++)
							{
								for (int j = 0; j < root.Nodes[i].Nodes.Count; j++)
								{
									if (!string.IsNullOrEmpty(categoryValue))
									{
										if (root.Nodes[i].Nodes[j].Text == categoryValue)
										{
											for (int k = 0; k < root.Nodes[i].Nodes[j].Nodes.Count; k++)
											{
												if (root.Nodes[i].Nodes[j].Nodes[k].Text == designer.State.Node.Text)
												{
													var node = (root.Nodes[i].Nodes[j].Nodes[k] as AlfaExplNode);

													// Collapses the old group and expands the new one,
													// so the tree shows where the node went.
													if (designer.SelectedNode.Parent != null)
														((AlfaExplNode)designer.SelectedNode.Parent).IsExpanded = false;
												
													designer.State.Node = designer.SelectedNode = node;

													((AlfaExplNode)node.Parent).IsExpanded = true;
												}
											}
										}
									}
									else
									{
										// With an empty group, the node sits directly at the
										// second level, so it is matched there by its text.
										if (root.Nodes[i].Nodes[j].Text == designer.State.Node.Text)
										{
											var node = root.Nodes[i].Nodes[j] as AlfaExplNode;
											designer.State.Node = node;
											designer.SelectedNode = node;
										}
									}
								}
							}
							// The whole tree is rebuilt from the root after the selection has been
							// moved.
							RebuildTreeNode(designer, root, true);
						}
						break;
				}
			}

			SetSaveButtonState();
			return null;
		}

		private void HandleExplorerMenuEvent(AlfaADIFDesigner aDesigner, PresentationEvent ev)
		{
			string cmd = ev.XmlAttributes["cmd"];
			// An explorer menu event without a command does nothing.
			if (string.IsNullOrEmpty(cmd))
				return;

			switch (cmd)
			{
				case "CmFindNode":
					CreateFindExplorerNodeForm(ev);
					break;

				case "CmGenerateUserHash":
				case "CmOpenXmlEditor":
				case "CmStartAssistant":
					aDesigner.PreprocessEvent(ev);
					PresentationManager.HandleEvent(ev);
					ev = HandlePresentationManagerResponse(ev);
					break;

				case "CmShowClassNavigator":
					// The class name comes from the selected node's tag: an AlfaClass gives its
					// Name, an import entry gives its ClassName, and any other tag leaves it as an
					// empty string.
					var className = "";
					if (aDesigner.SelectedNode.Tag is AlfaClass)
					{
						var cls = (AlfaClass)aDesigner.SelectedNode.Tag;
						className = cls.Name;
					}
					if (aDesigner.SelectedNode.Tag is ADIF_ImportEntry)
					{
						var entry = (ADIF_ImportEntry)aDesigner.SelectedNode.Tag;
						className = entry.ClassName;
					}
					TestGraphicView("ClassNavigatorView", className);
					ev = null;
					break;

				case "CmShowClassDocumentation":
					aDesigner.PreprocessEvent(ev);

					// The URL opened in a new tab is ev.Arg as it stands after PreprocessEvent.
					var evUrl = new PresentationEvent { Type = PresentationEventType.ShowView_NavigateToUrl, SubType = ButtonOperation.NavigateToExternalUrl, Arg = ev.Arg, NewTab = 1 };
					PutEventIntoResponce(evUrl);
					break;

				case "CmReadFromFile":
				case "CmMergeFromFile":
					// Without a prompt nothing happens. With one, the upload starts only after a
					// "yes" in the Message_Close branch.
					var msg = aDesigner.GetCommandPrompt(cmd);
					if (!string.IsNullOrEmpty(msg))
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(msg, MessageType.Question, MessageBoxButtons.YesNo);
						var message = CreateMessageFormFromEvent(ev);
						// Stores the command on the message form; the Message_Close branch
						// dispatches on a cmd attribute.
						message.Attributes["cmd"] = cmd;
					}

					break;

				case "CmSaveAs":
					ev.XmlAttributes["cmd"] = cmd;
					// The command leaves the saved file path in ev.Result. Example: a Result of
					// "out/set.xml" is offered as a download named "set.xml". An empty Result
					// offers no download.
					aDesigner.ExecuteMenuCommand(cmd, ev);
					var path = ev.Result;
					if (!string.IsNullOrEmpty(path))
						PrepareFileDownload(path, System.IO.Path.GetFileName(path), "");
					break;

				// The four upload cases differ only in the accepted extensions and in MultiSelect.
				// Each one stores cmd on the event, and UploadFiles later dispatches on a "_cmd"
				// header with the same command names.
				case "CmCreateXMLImportSetFromFile":
					var btnXml = new AlfaButton(ButtonOperation.DownloadFile);
					btnXml.MultiSelect = false;
					ev.ActionInfo = new AlfaActionInfo(btnXml);
					ev.FileExt = ".xml";
					ev.XmlAttributes["cmd"] = cmd;

					CreateUploadFileForm(ev);
					break;

				case "CmCreateJSONImportSetFromFile":
					var btnJson = new AlfaButton(ButtonOperation.DownloadFile);
					btnJson.MultiSelect = false;
					ev.ActionInfo = new AlfaActionInfo(btnJson);
					ev.FileExt = ".json";
					ev.XmlAttributes["cmd"] = cmd;

					CreateUploadFileForm(ev);
					break;

				case "CmCreateImportEntryFromFile":
					var btnEntry = new AlfaButton(ButtonOperation.DownloadFile);
					btnEntry.MultiSelect = false;
					ev.ActionInfo = new AlfaActionInfo(btnEntry);
					ev.FileExt = ".txt,.csv,.xls,.xlsx,.xlsm";
					ev.XmlAttributes["cmd"] = cmd;

					CreateUploadFileForm(ev);
					break;

				case "CmCreateFileImportSetFromDirectory":
					var btnMulti = new AlfaButton(ButtonOperation.DownloadFile);
					// This is the only upload case that lets several files be chosen at once.
					btnMulti.MultiSelect = true;
					ev.ActionInfo = new AlfaActionInfo(btnMulti);
					ev.FileExt = ".txt,.csv,.xls,.xlsx,.xlsm";
					ev.XmlAttributes["cmd"] = cmd;

					CreateUploadFileForm(ev);
					break;

				case "CmCreateClassExcelExportEntry":
				case "CmCreateClassXmlExportEntry":
					aDesigner.PreprocessEvent(ev);
					PresentationManager.HandleEvent(ev);
					ev = HandlePresentationManagerResponse(ev);
					break;

				case "CmStartDebugger":
					aDesigner.PreprocessEvent(ev);
					break;

				default:
					// GetCommandPrompt can leave an exception in the designer state. It is
					// rethrown here and reaches HandleException through HandleEventInternal. With
					// no prompt the command runs at once; otherwise a yes/no question is shown
					// with cmd as its Arg.
					string prompt = aDesigner.GetCommandPrompt(cmd);
					if (aDesigner.State.Exception != null)
						throw aDesigner.State.Exception;
					if (string.IsNullOrEmpty(prompt))
					{
						aDesigner.ExecuteMenuCommand(cmd, ev);
						HandleDesignerResponse(aDesigner, ev);
					}
					else
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.Arg = cmd;
						ev.EventMessage = new EventMessage(prompt, MessageType.Question, MessageBoxButtons.YesNo);
						var message = CreateMessageFormFromEvent(ev);
						message.Attributes["cmd"] = cmd;
					}
					break;
			}
		}

		/// <summary>
		/// Registers a new GUID as a design GUID, builds the query for DesignTest.aspx, encrypts it
		/// with AlfaUrlManager and queues an event that opens it in a new tab. The class name is
		/// appended unescaped after "_del_", so an empty name leaves the query ending in "_del_".
		/// </summary>
		protected void TestGraphicView(string aViewName, string className)
		{

			string contextArgs = AlfaGuid.New();
			AlfaWebApplication.AddDesignGuid(contextArgs);
			string newURL = "?Design_CustomizeClassNavigator=" + aViewName +
				"&UserName=" + App.ModelSource.User.Name +
				"&Locale=" + System.Threading.Thread.CurrentThread.CurrentCulture.Name +
				"&ContextArgs=" + contextArgs +
				"&CreatePageHtml=true" +
                "&_externalVars_=ClassNameForClassNavigator_del_" + className;

			newURL = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(newURL);

			PresentationEvent ev4 = new PresentationEvent();
			ev4.Type = PresentationEventType.ShowView_NavigateToUrl;
			ev4.SubType = ButtonOperation.NavigateToExternalUrl;
			ev4.Arg = newURL;
			ev4.NewTab = 1;
			PutEventIntoResponce(ev4);
        }

		/// <summary>
		/// Works the same way as TestGraphicView but for a report view, and without the
		/// CreatePageHtml=true parameter.
		/// </summary>
		protected void TestReport(string aReportName, string className)
		{
            string contextArgs = AlfaGuid.New();
			AlfaWebApplication.AddDesignGuid(contextArgs);
			string newURL = "?Design_CustomizeReport=" + aReportName +
				"&UserName=" + App.ModelSource.User.Name +
				"&Locale=" + System.Threading.Thread.CurrentThread.CurrentCulture.Name +
				"&ContextArgs=" + contextArgs +
                "&_externalVars_=ClassNameForClassNavigator_del_" + className;

			newURL = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(newURL);

			PresentationEvent ev4 = new PresentationEvent();
			ev4.Type = PresentationEventType.ShowView_NavigateToUrl;
			ev4.SubType = ButtonOperation.NavigateToExternalUrl;
			ev4.Arg = newURL;
			ev4.NewTab = 1;
			PutEventIntoResponce(ev4);
        }

		/// <summary>
		/// Opens an upload form that accepts only .xml files; bMultiSelect decides whether more
		/// than one file can be chosen.
		/// </summary>
		private void PrepareFileUpload(PresentationEvent ev, bool bMultiSelect)
		{
			var btnExport = new AlfaButton(ButtonOperation.DownloadFile);
			btnExport.MultiSelect = bMultiSelect;
			ev.ActionInfo = new AlfaActionInfo(btnExport);
			ev.FileExt = ".xml";

			CreateUploadFileForm(ev);
		}

		/// <summary>
		/// With no command, or a result that is not positive, the base handling runs. Four commands
		/// are run again on the designer after a positive edit; all others go to the base.
		/// </summary>
		protected override void AfterEditEvent(PresentationEvent ev)
		{
			string cmd = ev.XmlAttributes["cmd"];
			if (string.IsNullOrEmpty(cmd))
				base.AfterEditEvent(ev);
			else if (!ev.IsResultPositive)
				base.AfterEditEvent(ev);
			else
			{ 
				string sCmd;
				switch (sCmd = cmd)
				{
					case "CmCreateClassExcelExportEntry":
					case "CmCreateClassXmlExportEntry":
					case "CmOpenXmlEditor":
					case "CmStartAssistant":
						AlfaADIFDesigner aADIFDesigner = GetDesigner(ev);
						aADIFDesigner.ExecuteMenuCommand(cmd, ev);
						HandleDesignerResponse(aADIFDesigner, ev);
						break;

					default:
						base.AfterEditEvent(ev);
						break;
				}

			}
		}
		public override void UploadFiles()
		{
			try
			{
				// The sender id from the header is HTML-encoded before the designer is looked up
				// by that id.
				string id = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
				if (string.IsNullOrEmpty(id))
					return;

				AlfaADIFDesigner aADIFDesigner = App.FindObjectById(id) as AlfaADIFDesigner;
				if (aADIFDesigner == null)
					throw new Exception(Tr.Translate("System Error: Admin Designer is not found."));

				IList<AlfaRequestFile> files = context.Files;
				// No files or no command ends the request quietly, without a response. A command
				// that matches no case still reaches HandleDesignerResponse.
				if (files.Count < 1)
					return;

				string cmd = context.Headers["_cmd"];
				if (string.IsNullOrEmpty(cmd))
					return;

				var ev = new PresentationEvent();
				ev.Sender = aADIFDesigner;
				ev.XmlAttributes["cmd"] = cmd;

				switch (cmd)
				{
					case "CmMergeFromFile":
						var lstXml = new List<System.IO.Stream>();
						// Every file must be .xml. One wrong file throws before the designer is
						// called, so nothing is merged; for example, a.xml together with b.txt
						// throws at b.txt.
						foreach (var f in files)
						{
							var fileExt = System.IO.Path.GetExtension(f.FileName);

							if (!fileExt.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
								throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

							lstXml.Add(f.InputStream);
						}
						aADIFDesigner.CmMergeFromFile(ev, lstXml);
						break;

					case "CmReadFromFile":
						var lstShrink = new List<System.IO.Stream>();
						foreach (var f in files)
						{
							var fileExt = System.IO.Path.GetExtension(f.FileName);

							if (!fileExt.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
								throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

							lstShrink.Add(f.InputStream);
						}
						aADIFDesigner.CmReadFromFile(ev, lstShrink);
						break;

					case "CmCreateXMLImportSetFromFile":
					{
						// Only the first uploaded file is used; any others are ignored.
						var aDO = files[0];
						var fileExt = System.IO.Path.GetExtension(aDO.FileName);
						if (!fileExt.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

						var xmlStream = new AlfaFileStream(aDO.FileName, aDO.InputStream);
						aADIFDesigner.CmCreateXMLImportSetFromFile(ev, xmlStream);
						break;
					}

					case "CmCreateJSONImportSetFromFile":
					{
						var aDO = files[0];
						var fileExt = System.IO.Path.GetExtension(aDO.FileName);
						if (!fileExt.Equals(".json", StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("JSON file is expected."));

						var xmlStream = new AlfaFileStream(aDO.FileName, aDO.InputStream);
						aADIFDesigner.CmCreateJSONImportSetFromFile(ev, xmlStream);
						break;
					}

					case "CmCreateImportEntryFromFile":
						var fl = files[0];
						var extensions = new AlfaStrArray(".TXT,.CSV,.XLS,.XLSX,.XLSM", ",");
						// Both sides are compared in upper case, so "data.Csv" gives ".CSV" and
						// matches. A file with no extension gives "" and is rejected.
						var fileExtension = System.IO.Path.GetExtension(fl.FileName).ToUpperInvariant();
						if (!extensions.Contains(fileExtension))
							throw new AlfaSolutionException(string.Format(Tr.Translate("{0} file are expected"), ".txt, .csv, .xls, .xlsx, .xlsm"));

						var fileStream = new AlfaFileStream(fl.FileName, fl.InputStream);
						aADIFDesigner.CmCreateImportEntryFromFile(ev, fileStream);
						break;

					case "CmCreateFileImportSetFromDirectory":
						var extList = new AlfaStrArray(".TXT,.CSV,.XLS,.XLSX,.XLSM", ",");
						var lstFiles = new List<AlfaFileStream>();
						foreach (AlfaRequestFile file in files)
						{
							var fileExt = System.IO.Path.GetExtension(file.FileName).ToUpperInvariant();
							// Files with other extensions are skipped without an error, so the
							// designer can receive an empty list.
							if (!extList.Contains(fileExt))
								continue;

							var aFile = new AlfaFileStream(file.FileName, file.InputStream);
							lstFiles.Add(aFile);
						}

						aADIFDesigner.CmCreateFileImportSetFromDirectory(ev, lstFiles);
						break;
				}

				HandleDesignerResponse(aADIFDesigner, ev);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}
	}
}
