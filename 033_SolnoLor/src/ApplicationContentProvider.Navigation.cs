/*
 * Turns client requests into presentation events and then into navigation, rendering or diagram
 * actions. CreateEventFromRequest builds the event from the request's "event" element and resolves
 * its sender and button into ActionInfo. HandleNavigationEvent rewrites that ActionInfo into Type,
 * SubType, Arg and NewTab, which describe the target: a bookmark, report, pivot table, document or
 * view link. MakeNavigateReferenceEvent and AfterEditEvent feed events into that path. The other
 * methods render explorer, desktop or object-view content through AddContentObject, build DD.aspx
 * diagram links, and choose between a full page rebuild and a sender rescan. They share state
 * through PresentationManager (CurrentEvent, CurrentHandler, PendingEvent, ModalLevel) and App.
 */
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using TelbeVo;
using DevExpress.Data;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using PrideRen.ChatBot;

namespace SolnoLor
{
	/// <summary>
	/// Generates server-side web UI from XML provided by PrideRen
	/// </summary>
	public partial class ApplicationContentProvider : SolnoLor.Common.ContentProvider
	{
		/// <summary>
		/// Perform post-processing after user made some changes.
		/// </summary>
		/// <param name="ev">Event that caused Edit operation.</param>
		protected virtual void AfterEditEvent(PresentationEvent ev)
		{
			// Special buttons bypass the sender's own after-edit handling. If such a button's
			// event has Result "cancel", nothing at all is done.
			if (ev.ActionInfo != null && ev.ActionInfo.Button != null && IsSpecialHandlingButton(ev.ActionInfo.Button))
			{
				if (ev.Result != "cancel")
				{
					if (ev.ActionInfo.Button.Name == "_chat_bot_popup")
					{
						// The chat bot popup clears NeedRescan and becomes a navigation to the
						// object view of ActionInfo.Reference. It then runs through the same
						// pipeline as any other navigation event.
						ev.NeedRescan = false;
						ApplicationContentProvider.MakeNavigateReferenceEvent(this, ev, ev.ActionInfo.Reference);
						HandleNavigationEvent(ev);
						return;
					}
					else
					{
						GuideViewLinkDef linkDef = AlfaCore.GPStartView.CreateObjectConstants.GetLinkDefFromButton(ev.ActionInfo.Button);
						// A link definition with an empty ObjectName has no target, so the method
						// falls through and does nothing.
						if (linkDef != null && linkDef.ObjectName != "")
						{
							NavigateGuideViewCreateObjectLinkTarget(ev, linkDef);
							return;
						}
					}
				}
			}
			else if (ev.Sender is AlfaPresentationObject)
			{
				AlfaPresentationObject pObj = (AlfaPresentationObject)ev.Sender;
				// Only presentation objects that set HandleAfterEditEvent run the event. The
				// object is not rescanned in any case.
				if (pObj.HandleAfterEditEvent)
				{
					pObj.ExecuteEvent(ev);
					// Message display, single-chart and custom-action events skip the generic
					// presentation-manager response after execution.
					if (ev.Type != PresentationEventType.Message_Show && ev.Type != PresentationEventType.OpenChartSingle && ev.Type != PresentationEventType.ExecuteCustomActionMethod)
					{
						HandlePresentationManagerResponse(ev);
					}
				}
				return;
			}
		}

		/// <summary>
		/// AfterEditEvent uses this to route a button into navigation. It is true for a button
		/// carrying a guide-view create-object link definition or for the button named
		/// "_chat_bot_popup".
		/// </summary>
		public static bool IsSpecialHandlingButton(AlfaButton aBtn)
		{
			return AlfaCore.GPStartView.CreateObjectConstants.HasLinkDefInButton(aBtn) ||
				aBtn.Name == "_chat_bot_popup";
		}

		/// <summary>
		/// Expects event XML element in request.
		/// </summary>
		/// <returns></returns>
		public PresentationEvent CreateEventFromRequest()
		{
			// Returns null when there is nothing to process. That covers a missing "event"
			// element, a missing or unresolvable pending event, a None-type event with no current
			// event, and a double-click on the clipboard or bookmark button. Callers must handle
			// null.
			PresentationEvent ev = new PresentationEvent();
			XmlNodeList nl = args.GetElementsByTagName("event");
			if (nl.Count == 0)
				return null;
			// Only the first "event" element in args is read; any others are ignored.
			XmlElement eventEle = (XmlElement)nl[0];
			ev.ReadFromXmlElement(eventEle);
			ev.SubSession = subSession.Uid;

			// The stored pending event gets its Sender re-resolved from SenderId. If that fails,
			// the pending event is discarded. The event returned here is the newly read one, not
			// the pending one.
			if (ev.Type == PresentationEventType.ExecutePendingEvent)
			{
				if (PresentationManager.PendingEvent == null)
					return null;
				PresentationManager.PendingEvent.Sender = FindSenderByID(PresentationManager.PendingEvent.SenderId);
				if (PresentationManager.PendingEvent.Sender == null)
				{
					PresentationManager.PendingEvent = null;
					return null;
				}
				return ev;
			}
			else if (ev.Type == PresentationEventType.NavigateDesign)
			{
				// Design navigation returns early, without resolving a sender or the current
				// object.
				return ev;
			}
			else if (ev.Type == PresentationEventType.NavigateDesign2)
			{
				return ev;
			}
			else if (ev.Type == PresentationEventType.WF_Event)
				AlfaHtmlOperation.GetWorkflowEvent(ev);

			// A None-type event is a reply to the current event. The reply is a copy of
			// PresentationManager.CurrentEvent that takes over the request's Result, Arg, Refs and
			// XML data, so the original event continues with the client's answer.
			if (ev.Type == PresentationEventType.None)
			{
				if (PresentationManager.CurrentEvent != null)
				{
					PresentationEvent ev2 = new PresentationEvent(PresentationManager.CurrentEvent);
					ev2.Result = ev.Result;
					ev2.Arg = ev.Arg;
					ev2.Refs.Set(ev.Refs);
					ev2.XmlAttributes = ev.XmlAttributes;
					ev2.XmlDocument = ev.XmlDocument;
					ev2.CurrentObject = PresentationManager.CurrentHandler.PresentationObject;
					return ev2;
				}
				return null;
			}

			// PresentationManager.CurrentHandler must be set at this point, because its
			// PresentationObject becomes the event's current object.
			ev.CurrentObject = PresentationManager.CurrentHandler.PresentationObject;

			// The sender is resolved in this order: the explicit SenderId, then the current
			// event's sender, then the current presentation object.
			if (!string.IsNullOrEmpty(ev.SenderId))
				ev.Sender = FindSenderByID(ev.SenderId);
			else
			{
				if (PresentationManager.CurrentEvent != null)
					ev.Sender = PresentationManager.CurrentEvent.Sender;
				else
					ev.Sender = PresentationManager.GetCurrentPresentationObject();
			}

			if (ev.Sender != null)
			{
				if (ev.Type == PresentationEventType.Action && ev.ButtonId == "Navigate")
				{
					// Only the first reference is used to build the default navigation button. If
					// the instance or button cannot be resolved, ActionInfo stays as it was read
					// from the XML.
					if (ev.Refs.Count > 0)
					{
						AlfaCore.AlfaInstance instance = App.ModelSource.GetActualInstance(ev.Refs[0]);
						if (instance != null)
						{
							AlfaButton button = AlfaPresentationObject.CreateDefaultNavigationButton(App.ModelSource, instance);
							if (button != null)
							{
								ev.ActionInfo = new AlfaActionInfo(button);
								ev.SubType = ev.ActionInfo.Operation;
								ev.ActionInfo.JavaScriptResult = ev.JSResult;
								ev.ActionInfo.Instance = instance;
								if (ev.Sender is AlfaMatrix)
									((AlfaMatrix)ev.Sender).FillEvent(ev);
							}
						}
					}
				}
				else if (ev.Sender is AlfaPresentationObject)
				{
					AlfaPresentationObject pObj = (AlfaPresentationObject)ev.Sender;
					if (!string.IsNullOrEmpty(ev.ButtonId))
					{
						AlfaButton btn = pObj.FindButtonById(ev.ButtonId);
						if (btn != null)
						{
							// Clipboard doesn't need anything of btn data, server won't open a new tab on doubleclick itself
							if (btn.Name == "_alfaSelectorToolsClipboard"
								|| ev.ActionInfo != null && ev.ActionInfo.Operation == ButtonOperation.OpenBookmark)
							{
								if (ev.Type == PresentationEventType.DoubleClick)
								{
									return null;
								}
							}
							// A disabled button raises a translated error instead of silently
							// returning null.
							if (!pObj.IsButtonEnabled(btn))
								throw new AlfaSolutionException(Tr.Translate("Action disabled"));
							ev.ActionInfo = new AlfaActionInfo(btn);
							ev.SubType = ev.ActionInfo.Operation;
							ev.ActionInfo.JavaScriptResult = ev.JSResult;
						}
					}
				}
			}
			// Matrix senders add their own data to every event they send, whichever button path
			// was taken.
			if (ev.Sender != null && ev.Sender is AlfaMatrix)
				((AlfaMatrix)ev.Sender).FillEvent(ev);					
			return ev;
		}

		/// <summary>
		/// Creates actual HTML representation of desktop explorer
		/// </summary>
		/// <param name="ev">Event that contains the explorer</param>
		protected void HandleExplorerEvent(PresentationEvent ev)
		{
			// Only the four sender types below are handled; any other sender leaves the event
			// untouched.
			if (ev.Sender is AlfaPresentationExplorer)
			{
				ExplorerControlBase explorer = ExplorerControlBase.CreateExplorer(this, (AlfaPresentationExplorer)ev.Sender);
				explorer.HandleTreeEvent(ev);
				// The tree handler may set Type to None to mark the event as fully handled, and
				// then no response is generated.
				if (ev.Type != PresentationEventType.None)
					HandlePresentationManagerResponse(ev);
				// Errors while refreshing help, secondary views, feedback or the help bot are
				// swallowed, so the explorer response already queued still stands.
				try
				{
					AlfaView view = explorer.RightView() as AlfaView;
					if (view != null)
					{
						Tuple<string, string, AutomatedHelpOwner> help = new Tuple<string, string, AutomatedHelpOwner>("", "", AutomatedHelpOwner.Default);
						string scr = "";
						string cfg = "";
						AutomatedHelpOwner owner;
						view.GetAutomatedContentUrl(out scr, out cfg, out owner);
						// Automated help is registered and sent to the client only when the view
						// reports a non-empty configuration.
						if (!string.IsNullOrEmpty(cfg))
						{
							help = new Tuple<string, string, AutomatedHelpOwner>(scr, cfg, owner);
							PresentationManager.SetAutomatedHelpUrl(scr, cfg, owner);
							AddAutomatedHelpToClent();
						}
						CheckForSecondaryViews(int.MinValue, int.MinValue);
						CheckFeedbackForSameObject(true);
						CheckHelpBot(true);
	
					}
				}
				catch (Exception)
				{
				}
			}
			else if (ev.Sender is AlfaBookmarkDesktop)
			{
				BookmarkDesktop desk = new BookmarkDesktop(this, (AlfaBookmarkDesktop)ev.Sender);
				desk.TabIndex = 1000;
				desk.HandleTreeEvent(ev);
			}
			else if (ev.Sender is AlfaDocumentDesktop)
			{
				DocumentDesktop desk = new DocumentDesktop(this, (AlfaDocumentDesktop)ev.Sender);
				// The document desktop's tab index grows with the modal level. For example,
				// ModalLevel 0 gives 3000 + 0 + 1 + 1 + 1000 = 4002.
				desk.TabIndex = 3000 + PresentationManager.ModalLevel + 1 + 1000;
				desk.HandleTreeEvent(ev);
			}
			else if (ev.Sender is AlfaPresentationDataSet)
			{
				DataSetControl dList = new DataSetControl(this, (AlfaPresentationDataSet)ev.Sender);
				dList.HandleTreeEvent(ev);
				// Data set events are marked None after handling so later processing treats them
				// as consumed.
				ev.Type = PresentationEventType.None;
			}
		}

		protected void ObjectView_OpenItem(PresentationEvent ev)
		{
			// Sender must be an AlfaView, or the cast throws; Arg holds the HTML operation string.
			// A null view or a view without ObjectView returns silently.
			AlfaView view = (AlfaView)ev.Sender;
			string aData = (string)ev.Arg;
			if (view == null || view.ObjectView == null)
				return;

			ev.HtmlOperation = new AlfaHtmlOperation();
			ev.HtmlOperation.Parse(aData, App.ModelSource);
			view.ObjectView.OpenItem(ev.HtmlOperation);
			ViewPanel panel = new ViewPanel(this, view);
			panel.TabIndex = view.RuntimeTabIndex;
			panel.CreateContent(true);
			// The panel is re-rendered completely, and focus_ctrl tells the client which control
			// to focus.
			panel.Attributes["focus_ctrl"] = ev.HtmlOperation.ButtonID;
			if (view.Explorer != null)
			{
				// How the panel is inserted depends on its host. A selector-based explorer gets
				// the panel's outer HTML as its inner HTML. Another explorer has its element
				// replaced, offset 10px from the top. Without an explorer the panel is placed
				// absolutely below the toolbar and menu; for example, 40 + 30 + 10 gives "80px".
				if (view.Explorer is SelectorBasedObjectView)
				{
					ContentObject content = AddContentObject(panel.ID, panel, "");
					content.HtmlSourceType = HtmlSourceType.OuterHtml;
					content.HtmlInsertType = HtmlInsertType.InnerHtml;
				}
				else
				{
					AlfaPresentationExplorer explorer = (AlfaPresentationExplorer)view.Explorer;
					panel.Style["left"] = "0px";
					panel.Style["top"] = "10px";
					ContentObject content = AddContentObject(panel.ID, panel, "");
					content.HtmlInsertType = HtmlInsertType.OuterHtml;
				}
			}
			else
			{
				panel.Style["position"] = "absolute";
				panel.Style["top"] = (MainToolbar.GetHeight(this) + GetTopMenuHeight() + 10).ToString(CultureInfo.InvariantCulture) + "px";
				panel.Style["left"] = "0px";
				panel.Style["right"] = "0px";
				panel.Style["bottom"] = "0px";
				ContentObject content = AddContentObject(panel.ID, panel, "");
				content.HtmlInsertType = HtmlInsertType.OuterHtml;
			}

			// The refresh steps mirror those in HandleExplorerEvent. The main toolbar is updated
			// only when the GUI scheme shows the current view's bookmark tree.
			FocusSender(ev);
			AddAutomatedHelpToClent();
			CheckForSecondaryViews(int.MinValue, int.MinValue);
			CheckFeedbackForSameObject(true);
			CheckHelpBot(true);
			if (App.ModelSource.GuiScheme.ShowCurrentViewBmkTreeInMenu)
				MainToolbar.UpdateMainToolbarAjax(this);
		}

		protected PresentationEvent OpenDiagram(PresentationEvent ev)
		{
			// Returns null on mobile, when the control reports an error (after showing a message
			// form), or when the control produced no data. Otherwise it returns the event with Arg
			// set to a DD.aspx URL and NewTab 1.
			if (MobileApp)
			{
				ShowMobileAppMessage(ev, Tr.Translate("The Diagram Designer cannot be run in mobile apps."));
				ev = null;
			}
			else
			{
				AlfaView view = null;
				AlfaControl ctrl = null;

				// A view sender locates its control by ButtonId. Any other sender must be an
				// AlfaPresentationObject, or the cast throws.
				if (ev.Sender is AlfaView)
				{
					view = (AlfaView)ev.Sender;
					string controlId = ev.ButtonId;
					ctrl = view.FindControlById(controlId);
				}
				else
				{
					view = ((AlfaPresentationObject)ev.Sender).View;
					ctrl = ((AlfaPresentationObject)ev.Sender).Control;
				}

				// The outcome of OnOpenDiagram is read back only through view.ErrorState and
				// ctrl.Data, which is parsed as operation XML.
				view.ExecuteControlMethod(ctrl, "OnOpenDiagram");
				if (view.ErrorState.IsError)
				{
					ev.Type = PresentationEventType.Message_Show;
					ev.EventMessage = new EventMessage(view.ErrorState.Message, PrideRen.MessageType.Error, MessageBoxButtons.OK);
					CreateMessageFormFromEvent(ev);
					return null;
				}
				if (string.IsNullOrEmpty(ctrl.Data))
					return null;
				QuanoLix.AlfaDiagramOperationInfo opInfo = new QuanoLix.AlfaDiagramOperationInfo();
				opInfo.SetXmlString(ctrl.Data);

				if (opInfo.IsCreateOperation)
				{
					// A new diagram reference is created relative to the view's base reference; an
					// empty reference throws.
					AlfaDiagramCreateInfo createInfo = opInfo.CreateInfo;
					createInfo.BaseReference = view.BaseReference;
					AlfaReference newDiagramRef = view.ModelSource.DiagramManager.CreateNewDiagramReference(createInfo, view.ModelSource);
					if (newDiagramRef.IsEmpty)
						throw new Exception(Tr.Translate("Cannot create new diagram"));
					ev.NewTab = 1;
					// The query string carries the reference, the profile parameter and tab=1. It
					// is encrypted by AlfaUrlManager when UrlSecurityMode is None.
					string param = "?ref=" + newDiagramRef + ControlRenderingHelper.GetLinkProfileParam(this) + "&tab=1&";
					if (App.UrlSecurityMode == UrlSecurityMode.None)
						param = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(param);
					ev.Arg = "DD.aspx" + param;
				}

				// The create and open flags are checked independently, so if both are set, the
				// open link overwrites Arg.
				if (opInfo.IsOpenOperation)
				{
					ev.NewTab = 1;
					AlfaReference diagramRef = opInfo.OpenInfo.DiagramRef;
					string param = "?ref=" + diagramRef + ControlRenderingHelper.GetLinkProfileParam(this) + "&tab=1";
					if (App.UrlSecurityMode == UrlSecurityMode.None)
						param = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(param);
					ev.Arg = "DD.aspx" + param;
				}
			}
			return ev;
		}

		private PresentationEvent HandleOpenDiagramResponse(PresentationEvent ev)
		{
			// Mobile apps get a message and null; otherwise the event is prepared by the diagram
			// layout editor.
			if (MobileApp)
			{
				ShowMobileAppMessage(ev, Tr.Translate("The Diagram Designer cannot be run in mobile apps."));
				return null;
			}
			else
				return DiagramLayoutEditorControl.PrepareOpenDiagramEvent(ev, this);
		}

		private void CloseDesign(PresentationEvent ev)
		{
			// The message comes from the DESIGN_MESSAGE global and is null when that global is
			// absent or not a string.
			string message = App.Globals["DESIGN_MESSAGE"] as string;
			LogoutUser(message, false, "");
		}
		
		/// <summary>
		/// The result is returned by mutating ev. Type None means nothing happens; otherwise
		/// SubType, Arg and NewTab describe the target.
		/// </summary>
		protected void HandleNavigationEvent(PresentationEvent ev)
		{
			bool navigate = false;
			// In a global search event, Arg holds a reference string. Reports, bookmarks and
			// bookmark diagrams are set up here; any other reference navigates to its object view.
			if (GlobalSearch.IsGlobalSearchEvent(ev))
			{
				AlfaModelSource ms = App.ModelSource;
				AlfaReference aRef = new AlfaReference((string)ev.Arg);

				if (AlfaReportBase.IsReportReference(App.ModelSource, aRef))
				{
					AlfaPresentationObject os = DefaultPresentationObject.Create(ms, "");
					CustomReportExecutor.SetupNavigateReportEvent(ev, os, "g_search", aRef, AlfaReference.Empty);
				}
				else if (AppBookMarkManager.IsBookmarkReference(ms, aRef))
				{
					AlfaBookmarkDesktop.SetupNavigateBookmarkEvent(ev, App, aRef);
					navigate = false;
				}
				else if (DashboardStartView.IsBookmarkDiagramReference(ms, aRef))
				{
					AlfaActionInfo actionInfo = new AlfaActionInfo("", ButtonOperation.Navigate);
					actionInfo.Reference = aRef;
					actionInfo.View = "GraphicView:BMK_DGRM_Navigation";

					ev.ActionInfo = actionInfo;
					ev.Sender = App;
					ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", actionInfo, 0, "");
					ev.SubType = ButtonOperation.Navigate;
					navigate = false;
				}
				else
				{
					navigate = true;
				}
			}

			// Without direct navigation, the sender must exist and fill ActionInfo through
			// PreprocessEvent; a missing sender ends as None.
			if (!navigate)
			{
				IPresentationObject po = ev.Sender;
				if (po == null)
				{
					ev.Type = PresentationEventType.None;
					return;
				}
				po.PreprocessEvent(ev);
			}
			else
			{
				MakeNavigateReferenceEvent(this, ev, new AlfaReference((string)ev.Arg));
			}
			AlfaActionInfo info = ev.ActionInfo;
			// A NoOperation action is turned into a None event so callers skip it.
			if (ev.Type == PresentationEventType.None || info.Operation == ButtonOperation.NoOperation)
			{
				ev.Type = PresentationEventType.None;
				return;
			}

			if (info.Operation == ButtonOperation.OpenBookmark)
			{
				// Opening a bookmark forces at least a new tab but keeps an existing nonzero
				// NewTab; for example, 2 stays 2.
				if (!string.IsNullOrEmpty(info.View))
				{
					ev.Arg = info.View;
					ev.SubType = ButtonOperation.OpenBookmark;
					if (ev.NewTab == 0)
						ev.NewTab = 1;
				}
			}
			else if (info.Operation == ButtonOperation.BookmarkView && info.View.HasContent())
			{
				// Unlike OpenBookmark, BookmarkView always sets NewTab to 1 and passes the action
				// parameters as context.
				ev.Arg = info.View;
				ev.SubType = ButtonOperation.OpenBookmark;
				ev.NewTab = 1;
				ev.Context = info.Parameters;
			}
			else if (ev.ActionInfo.Operation == ButtonOperation.OpenReport)
			{
				if (!string.IsNullOrEmpty(ev.ActionInfo.View))
				{
					// The "keys" attribute lets the client's modifier keys pick the tab before the
					// report link is built.
					ev.SetEventTab(ev.XmlAttributes["keys"]);
					ev.Arg = ControlRenderingHelper.CreateReportNavigationLink(this, "Application.aspx", ev.ActionInfo, ev.NewTab);
				}
			}
			else
			{
				if (ev.ActionInfo.Operation == ButtonOperation.IntegratedPivotTable)
				{
					// Execution continues after this block, so on mobile the later branches still
					// set SubType even though Type is None.
					if (MobileApp)
					{
						ShowMobileAppMessage(ev, Tr.Translate("Pivot table is not supported on mobile devices."));
						ev.Type = PresentationEventType.None;
					}
					else
					{
						AlfaView av = App.CurrentView;
						AlfaReport report = av?.ViewDef?.OwnerTag as AlfaReport;
						if (report != null)
						{
							// The parameters become JSON with the current view's report id and,
							// when the view has one, its base artifact reference.
							JObject jo = new JObject(
								new JProperty("reportId", report.InstanceId));
							AlfaReference aRef = av.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
							if (!aRef.IsEmpty)
							{
								jo["artifactRef"] = aRef.ToRefString();
							}
							ev.ActionInfo.Parameters = Newtonsoft.Json.JsonConvert.SerializeObject(jo);
						}
					}
				}

				// Reports navigation
				// Reports part of the AlfaBookmarkDesktop and use different renderer (with buttons and with Close if necessary)
				// There is sub-case of the generic NavigateObject operation at the beginning of this method where reports and bookmarks are handled
				if (ev.Type == PresentationEventType.ExecuteReport)
				{
					ev.SubType = ButtonOperation.OpenBookmark;
					ev.NewTab = 1;
				}
				else if (ev.ActionInfo.Operation == ButtonOperation.IntegratedPivotTable || ev.ActionInfo.NextOperation == ButtonOperation.IntegratedPivotTable)
				{
					ev.ActionInfo.NextOperation = ButtonOperation.NoOperation;
					ev.SubType = ButtonOperation.IntegratedPivotTable;
					ev.NeedRescan = true;
				}
				else
				{
					if (ev.ActionInfo.Operation == ButtonOperation.NavigateToDataWorkbench && ev.ActionInfo.Button != null)
					{
						// If the data workbench name cannot be read, the exception is swallowed,
						// and SubType may already be Navigate.
						try
						{
							ev.SubType = ButtonOperation.Navigate;
							ev.ActionInfo.View = AlfaViewType.DataWorkbench.ToString() + ":" + ev.ActionInfo.Button.DataWorkbenchName;
						}
						catch (Exception)
						{
						}
					}
					// The new-tab wish is captured here. The fallback branch below then reduces
					// NewTab to 0 or 1; for example, 2 becomes 1.
					bool isSet = false;
					if (PresentationManager.InEditMode || ev.NewTab != 0)
						isSet = true;
					if (PresentationManager.CheckOpenDocumentEvent(ev))
					{
						// A document event carrying a message raises that message as an error
						// instead of opening anything.
						if (ev.EventMessage != null)
							throw new AlfaSolutionException(ev.EventMessage.Message);
						ev.NewTab = 1;
						if (ev.ShowViewerType != ShowViewerType.IDocument && ev.ShowViewerType != ShowViewerType.File)
						{
							// Viewers other than IDocument and File get a stream file path built
							// from the file name alone.
							string fileName = Path.GetFileName(ev.ActionInfo.ResultFile);
							ev.ActionInfo.ResultFile = Common.FileExportHandler.CreateStreamFilePath(this, fileName, "", true);
						}
						ev.Arg = ev.ActionInfo.ResultFile;
						if (ev.ShowViewerType == ShowViewerType.IDocument)
						{
							string url = (string)ev.Arg;
							if (IsFirefox) // Hack for DocViewer in FF - does not work via dataprovider.aspx?dataorder= path.split by / makes three (file:, null and filename) that fails
							{
								url = "file:///" + url.Replace('\\', '/');
								ev.Arg = url;
							}
						}
					}
					else
					{
						ev.NewTab = isSet ? 1 : 0;
						ev.SetEventTab(ev.XmlAttributes["keys"]);
						if (!AlfaDataSet.IsNullOrEmpty(ev.ActionInfo.DataSet))
						{
							// A data set on the action shows a selector form instead of
							// navigating, and the event itself is consumed.
							CreateNavigationSelectorForm(ev);
							ev.Type = PresentationEventType.None;
						}
						else
						{
							AlfaClass aClass = App.ModelSource.FindClassById(ev.ActionInfo.Reference.ClassId);
							if (aClass != null)
							{
								// Shortcut objects navigate to their bookmark. The return skips
								// both the globals and the Navigate SubType set below.
								if (aClass.Name.Equals("ALFA_SHORTCUT"))
								{
									App.CheckBookmark(ev.ActionInfo.Reference);
									ev.ActionInfo.View = "Bookmark:" + ev.ActionInfo.Reference;
									ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", ev.ActionInfo, ev.NewTab, null);
									return;
								}
							}
							if (!string.IsNullOrEmpty(ev.ActionInfo.View))
							{
								// The chat bot's favorite navigation takes the report base
								// reference from the event. Report objects opened outside an
								// object view use the current view's base reference, or Empty when
								// it equals the action reference.
								AlfaReference bRef = ev.ActionInfo.Reference;
								if (ev.ActionInfo?.Operation == ButtonOperation.NavigateToFavorite
									&& ev.Sender is PrideRen.ChatBot.ChatBotClient)
								{
									bRef = ChatBotClient.GetReportBaseReference(ev);
								}
								else
									if (aClass != null && aClass.Name.Equals("ALFA_REPORT") && App.CurrentView != null && !ev.ActionInfo.View.StartsWith("ObjectView:"))
								{
									AlfaReference curRef = ((PrideRen.AlfaPresentationObject)App.CurrentView).BaseReference;
									if (!bRef.Equals(curRef))
										bRef = curRef;
									else
										bRef = AlfaReference.Empty;
								}
								// Global search clears report references and keeps all others
								// unchanged; other events use the chosen bRef.
								if (GlobalSearch.IsGlobalSearchEvent(ev))
								{
									if (AlfaReportBase.IsReportReference(App.ModelSource, ev.ActionInfo.Reference))
									{
										ev.ActionInfo.Reference = AlfaReference.Empty;
									}
								}
								else
									ev.ActionInfo.Reference = bRef;
								// The application globals are serialized into the link so the
								// target page can restore them.
								string globals = App.SaveGlobals();
								ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", ev.ActionInfo, ev.NewTab, globals);
							}
							ev.SubType = ButtonOperation.Navigate;
						}
					}
				}
			}
		}

		private void CreateNavigationSelectorForm(PresentationEvent ev)
		{
			NavigationSelectorForm nsForm = new NavigationSelectorForm(this, ev);
			// The form stacks above the current modal level. ModalLevel 0 gives tab index 4000 and
			// z-index 20000; level 1 gives 7000 and 20001.
			nsForm.TabIndex = 1000 + (PresentationManager.ModalLevel + 1) * 3000;
			ContentObject content = AddContentObject("page_root", nsForm, "");
			content.HtmlInsertType = HtmlInsertType.AddItem;
			nsForm.Style["z-index"] = (20000 + PresentationManager.ModalLevel).ToString();
			// A second content entry runs the script that shows the form after it is inserted into
			// page_root.
			content = AddContentObject("", null, nsForm.VarName + ".Show(true)");
		}

		/// <summary>
		/// Turns the event into a navigation to the object view of the referenced object
		/// </summary>
		/// <param name="anOwner"></param>
		/// <param name="ev"></param>
		/// <param name="aRef"></param>
		public static void MakeNavigateReferenceEvent(SolnoLor.Common.ContentProvider anOwner, PresentationEvent ev, AlfaReference aRef)
		{
			ev.Type = PresentationEventType.Action;
			ev.SubType = ButtonOperation.Navigate;
			AlfaModelSource ms = anOwner.App.ModelSource;
			ev.ActionInfo = new AlfaActionInfo("Navigate", ButtonOperation.Navigate);
			ev.ActionInfo.Reference = aRef;
			string oViewName = "";
			// A missing instance throws. The object view comes from the class settings for the
			// class and stereotype, and otherwise from the class content area.
			AlfaCore.AlfaInstance i = ms.GetInstance(ev.ActionInfo.Reference);
			if (i == null)
				throw new AlfaSolutionException(Tr.Translate("Object not found."));
			AlfaClassSettings cs = ms.Solution.GetClassSettings(i.ClassAndStereotypeName);
			if (cs != null && !string.IsNullOrEmpty(cs.ObjectView))
			{
				oViewName = cs.ObjectView;
			}
			else
			{
				AlfaCore.AlfaClass c = ms.FindClassById(ev.ActionInfo.Reference.ClassId);
				oViewName = ms.Solution.GetClassContentArea(c.Name);
			}
			// No resolvable view throws. Otherwise Sender becomes App and Stop is reset so
			// processing continues.
			if (string.IsNullOrEmpty(oViewName))
				throw new AlfaSolutionException(Tr.Translate("Object view not defined."));
			ev.ActionInfo.View = "ObjectView:" + oViewName;
			ev.Sender = anOwner.App;
			ev.Stop = false;
		}

		/// <summary>
		/// Rescans sender if it has not closed any modal form, else returns modal form html to caller
		/// </summary>
		/// <returns></returns>
		protected virtual void RescanApplication(PresentationEvent ev)
		{
			// With no modal form open, the whole page is regenerated; otherwise only the sender is
			// rescanned.
			if (PresentationManager.ModalLevel == 0)
			{
				CreatePageHtml();
			}
			else
			{
				RescanSender(ev);
			}
		}
	}

}
