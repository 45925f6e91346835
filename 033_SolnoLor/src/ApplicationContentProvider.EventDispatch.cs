/*
 * Takes one client presentation event and handles it. Ignored event types are dropped, pre-login
 * events get their own handlers, and login is enforced before anything else runs. The remaining
 * events are routed by type, and Action events also by button subtype, either to a dedicated
 * handler or to the PresentationManager pipeline. Many branches replace the event or set it to
 * null. Whatever event is left at the end is either echoed into the response or triggers a full
 * application rescan, depending on its rescan flags. A local flag, set just after the login check,
 * makes the finally block run CheckWidespreadChanges for non-polling events, even when later
 * handling throws.
 */
using System;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

using System.Web;
using QuanoLix;
using Newtonsoft.Json;
using AlfaCore;
using PrideRen;
using TelbeVo;
using PrideRen.Html;
using Microsoft.Identity.Client;

namespace SolnoLor
{
	public partial class ApplicationContentProvider : Common.ContentProvider
	{

		/// <summary>
		/// Central dispatcher for one client event. Pre-login events (password change, login, usage
		/// terms, password completion, checkbox confirm) are handled before the login check and
		/// return early. Every other event only runs once LoginRequired has passed. The
		/// finally block runs CheckWidespreadChanges only when the flag was set after that check.
		/// </summary>
		protected virtual void HandleEventInternal(PresentationEvent ev)
		{
			// Starts false so that the early returns before it is assigned skip
			// CheckWidespreadChanges in the finally block. Those returns cover dropped events,
			// pre-login handlers, a failed login check and bookmark adds.
			bool bCheckWidespreadChanges = false;
			try
			{
				// Unhandled events from the old GUI
				if (ev == null) return;
				// These returns send nothing back for the event. A Refresh action with no sender
				// is dropped the same way, so the Refresh subtype handled further down always has
				// a sender.
				if (ev.Type == PresentationEventType.DropExternalObject) { return; }
				else if (ev.Type == PresentationEventType.DataDropOnNonJavaEnabledBrowser) { return; }
				else if (ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.Refresh && ev.Sender == null) return;

				// Handle login and password change
				else if (ev.Type == PresentationEventType.ChangePassword)
				{
					// Set data source status from AppContext
					CheckModelSourceStatus();

					DoChangePassword(ev);

					// Each pre-login branch echoes the event into the response and returns. No
					// rescan and no widespread-change check happen for these events.
					PutEventIntoResponce(ev);
					return;
				}
				else if (ev.Type == PresentationEventType.Login)
				{
					// First, we need to set data source status from AppContext
					CheckModelSourceStatus();

					DoLogin(ev);

					PutEventIntoResponce(ev);
					return;
				}
				else if (ev.Type == PresentationEventType.UsageTermsAknowledged)
				{
					// First, we need to set data source status from AppContext
					CheckModelSourceStatus();

					UsageTermsAknowledged(ev);

					PutEventIntoResponce(ev);
					return;
				} 
				// Events in this switch also bypass LoginRequired and are echoed to the response.
				// Any type not listed here falls through to the login check below.
				switch (ev.Type) {
					// set the password. The logic differs from the above one, but at least it replaces the old logic
					// used in AlfaWebPart when the scripts of "password expired" or "temporary password" are used in AlfaWeb or
					// AlfaSCM. This event was added in version 4.2 to simplify the integration.
					case PresentationEventType.ChangePassword: ChangePassword(ev); PutEventIntoResponce(ev); return;
					
					//Checkbox confirm message form event handler
					case PresentationEventType.CheckboxMessageFormEvent: HandleCheckboxMessageFormEvent(ev); PutEventIntoResponce(ev); return;
				}
				// All other events need to check for login
				if (LoginRequired(null)) return;

				// Adding a bookmark returns before the rescan flag is set. The main toolbar is rebuilt
				// and replaces the existing one, so the new bookmark shows without a full rescan.
				if (ev.Type == PresentationEventType.Add) {
					// When Bookmarks are added, location is set in method BkmLocation
					CreateBookmark(ev);

					MainToolbar main = MainToolbar.CreateMainToolbar(this, true);
					// The empty third argument attaches no script to this content. The
					// OfflineExecution branch does the reverse, passing a null object and only
					// script text.
					ContentObject content = AddContentObject(main.ID, main, "");
					content.HtmlSourceType = HtmlSourceType.OuterHtml;
					content.HtmlInsertType = HtmlInsertType.OuterHtml;

					// Returning here happens before bCheckWidespreadChanges is assigned, so adding
					// a bookmark never triggers CheckWidespreadChanges.
					return;
				}

				// No rescan for polling requests
				bCheckWidespreadChanges = ev.Type != PresentationEventType.WebPolling;

				// On logout, the event being processed is replaced by the queued pending event,
				// if there is one. Clearing PendingEvent stops it from running twice.
				if (ev.Type == PresentationEventType.Logout) {
					// If one of the events from the queue is logout don't execute the rest
					if (PresentationManager.PendingEvent != null)
						ev = PresentationManager.PendingEvent;
					// PendingEvent is cleared even when it was already null. With no queued event,
					// ev stays a Logout and reaches the Logout case below.
					PresentationManager.PendingEvent = null;
				}

				// Check if some other events are executed, and if so cancel pending events
				CheckEventConflict(ev);

				// Each case does one of four things: it leaves ev for the response/rescan step
				// after the switch, replaces ev with a handler's returned event, sets ev to null
				// so nothing is sent back, or returns directly. A direct return skips that step
				// but still runs the finally block.
				switch (ev.Type) {
					// The usual pipeline is PreprocessManagerEvent, then
					// PresentationManager.HandleEvent, then HandlePresentationManagerResponse, and
					// the last call's result replaces ev. Some cases below (RefreshLogfile,
					// Calculate, the UploadFile action) skip the preprocessing step.
					case PresentationEventType.All:
						PreprocessManagerEvent(ev);
						PresentationManager.HandleEvent(ev);
						ev = HandlePresentationManagerResponse(ev);
						break;
				case PresentationEventType.ShowHelp:
					CreateHelpForView(ev);
					break;
				case PresentationEventType.DoNotAutoTranslate:
					DoNotAutoTranslatePropertyFromView(ev);
					break;
				case PresentationEventType.AutomatedPopupWinCommand:
					// Item1 of the returned pair is the window ID and Item2 is the URL. Both are
					// used only by the DontShowAgain command.
					var hp = PresentationManager.GetLastViewedAutomatedHelpEntry();
					var winId = hp.Item1;
					var url = hp.Item2;
					// A cmd value that is not a ClientCommand name makes Enum.Parse throw, and the
					// outer catch passes that exception to HandleException.
					AutomatedPopupWindow.ClientCommand cmd = (AutomatedPopupWindow.ClientCommand)Enum.Parse(typeof(AutomatedPopupWindow.ClientCommand), ev.XmlAttributes["cmd"]);
					switch (cmd)
					{
						case AutomatedPopupWindow.ClientCommand.DontShowAgain:
							// With an empty URL nothing is shown and ev keeps its original type
							// for the response step below.
							if (!String.IsNullOrEmpty(url))
							{
								// The event is turned into a Message_Show Yes/No question, and
								// winId and url are attached as attributes of the event passed to
								// CreateMessageFormFromEvent.
								ev.Type = PresentationEventType.Message_Show;
								EventMessage msg = new EventMessage(Tr.Translate("Are you sure that you do not want to see the Assistant in the future?"),
																	MessageType.Question, MessageBoxButtons.YesNo);
								ev.EventMessage = msg;
								ev.XmlAttributes["winId"] = winId;
								ev.XmlAttributes["url"] = url;
								CreateMessageFormFromEvent(ev);
							}
							break;
						case AutomatedPopupWindow.ClientCommand.SetSize:
							// Four attributes are parsed as integers. For example, left=10,
							// top=20, width=300, height=200 gives a rectangle at (10,20) sized 300
							// by 200. A non-numeric value throws FormatException, which is caught
							// by the outer handler.
							var rct = new System.Drawing.Rectangle(Int32.Parse(ev.XmlAttributes["left"]), Int32.Parse(ev.XmlAttributes["top"]),
										Int32.Parse(ev.XmlAttributes["width"]), Int32.Parse(ev.XmlAttributes["height"]));
							App.MainSlideIn.SetPopupWindowRect(ev.XmlAttributes["winId"], rct);
							break;
					}

					break;
				case PresentationEventType.SaveSubsessionForNewWindowOrTab:
					SaveSubsessionForNewWindowOrTab(ev);
					break;
				// guide page rounds
				case PresentationEventType.GP_AppLinkNavigate:
					// The navigation handler returns the event that continues through the response
					// step, which may differ from the one passed in.
					ev = NavigateGPAppLink(ev);
					break;
				case PresentationEventType.GP_GetTopicsMarkup:
					GPGetTopicsPageMarkup(ev, (GPStartPage)App.StartGuidePage);
					break;

				// openning documents has been taken out from ObjectView handling
				case PresentationEventType.Navigate_OpenDocument:
					OpenDocument(ev);
					break;
				
				// Set valid dropdown data for get/set roles in edit search controls
				case PresentationEventType.Control_EditSearchGetDDData:
					EditSearchGetDDData(ev);
					break;
				case PresentationEventType.Control_RoleEditSearchSetDDData:
					Control_RoleEditSearchSetDDData(ev);
					break;
				// change class selector event
				case PresentationEventType.Selector_ChangeClass:
					ChangeSelectorClass(ev);
					break;
			    
				case PresentationEventType.MainAppToolbarClick:
			           var source = ev.XmlAttributes["source"];
                       // Only the exact value "logo" sends the user home with the ApplicationLogo
                       // source. The break skips MainAppToolbarClicked for that click.
                       if(!String.IsNullOrEmpty(source) && source == "logo")
                       {
                           GoHome(AlfaPresentationApp.HomePageSource.SourceType.ApplicationLogo);
                           break;
                       }
                       MainAppToolbarClicked(ev);
					break;
				case PresentationEventType.MainSlideInToolbarCommand:
					MainSlideInToolbarCommand(ev);
					break;

				case PresentationEventType.ChatBotCommand:
					ChatBotCommand(ev);
					break;

				case PresentationEventType.HelpBotCommand:
					HelpBotCommand(ev);
					break;

				case PresentationEventType.FeedbackBotCommand:
					FeedbackBotCommand(ev);
					// This passes true to the feedback check, while the rescan path at the end of
					// the method calls it with false.
					CheckFeedbackForSameObject(true);
					break;

				case PresentationEventType.HelpBotFilter:
					HelpBotFilter(ev);
					break;

				case PresentationEventType.OpenChatBot:
					HandleOpenChatBotFromFAQBot(ev);
					break;

				case PresentationEventType.OpenFeedbackBot:
					HandleOpenFeedbackBotFromFAQBot(ev);
					break;

				case PresentationEventType.ClientGetStatusCommand:
					var clientType = ev.XmlAttributes["sender"];
					// Only the sender value "TeamsClient" selects the Teams handler. Any other
					// value, including an empty or missing one, goes to the Skype handler.
					if (!String.IsNullOrEmpty(clientType) && clientType == "TeamsClient")
						TeamsClientGetStatus(ev);
					else
						SkypeClientGetStatus(ev);
					break;

				case PresentationEventType.ClientRefreshStatusCommand:
					var clType = ev.XmlAttributes["sender"];
					// Same selection as the get-status case: "TeamsClient" goes to Teams and
					// everything else goes to Skype.
					if (!String.IsNullOrEmpty(clType) && clType == "TeamsClient")
						TeamsClientRefreshStatus(ev);
					else
						SkypeClientRefreshStatus(ev);
					break;

				case PresentationEventType.GuidedNavCommand:
					// The sender sent by the client is replaced with the application's guided
					// navigation client before the command runs.
					ev.Sender = App.GuidedNavClient;
					GuidedNavCommand(ev);
					break;

				case PresentationEventType.WindowPosForWizardSecondaryViews:
					WindowPosForWizardSecondaryViews(ev);
					break;

				case PresentationEventType.SkypeClientAddUserStatusCommand:
					SkypeClientAddUserStatus(ev);
					break;

				case PresentationEventType.FlowPanelPresObjToggleExpand:
					FlowPanelPresObjToggleExpand(ev);
					break;
				case PresentationEventType.VisibleResponseBotCmd:
					VisibleResponseBotCmd(ev);
					break;
				// Create a floating help search form
				case PresentationEventType.ShowSearchHelpDialog: CreateHelpSearchForm(); break;
				// What is typed in the search field
				case PresentationEventType.SearchHelp: Common.ApplicationEventHandlingHelper.HandleSearchHelpEvent(this, ev); break;
				// Reposition Bookmark on Desktop
				case PresentationEventType.BkmDesktop_ItemMoved:
					BkmDesktopItemMoved(ev);
					break;
				case PresentationEventType.TCLBR_PostSnapshot:
				case PresentationEventType.CLBR_SendPost:
				case PresentationEventType.TCLBR_GetMessageReplies:
				case PresentationEventType.CLBR_RemoveBookmark:
				case PresentationEventType.CLBR_RemoveDocument:
				case PresentationEventType.CLBR_RemoveUser:
				case PresentationEventType.CLBR_Download:
				case PresentationEventType.CLBR_CloseObjectPanel:
				case PresentationEventType.CLBR_SelectCollaboration:
					// Collaboration events from a Teams collaboration desktop go to
					// TeamsCollaborationPane. All others, including events with a null sender, go
					// to CollaborationPane. The pane's returned event replaces ev.
					if (ev.Sender != null && ev.Sender is AlfaTeamsCollaborationDesktop)
						ev = TeamsCollaborationPane.HandleCollaborationMessage(ev, this);
					else
						ev = CollaborationPane.HandleCollaborationMessage(ev, this);
					break;
				case PresentationEventType.CommitSelection:
					CommitSelection(ev);
					break;
				case PresentationEventType.SortDataSet: SortDataSet(ev); break;
				case PresentationEventType.ReorderDataCols: ev = ReorderDsCols(ev); break;
				case PresentationEventType.OnDataSetResizeColumn: ResizeDsCols(ev); break;
				case PresentationEventType.DsColHeaderInplaceFilterCommand:
					DataSetControl.ColHeaderInplaceFilterCommand(this, ev);
					break;
				// The returned event from the cell navigation handler replaces ev. The same
				// applies to the value-changed and submitted cases below.
				case PresentationEventType.DS_CellNavigation: ev = HandleDataSetCellNavigation(ev); break;

				case PresentationEventType.DS_ValueChanged:
				case PresentationEventType.DS_Submitted: ev = HandleDataSetValueChangedEvent(ev); break;

				case PresentationEventType.Explorer_SelectNode:
				case PresentationEventType.Explorer_ExpandNode:
				case PresentationEventType.ExplorerMouseover:
				case PresentationEventType.ExplorerNodePushed:
				case PresentationEventType.ExplorerCluster:
				case PresentationEventType.ExplorerStaticFilter:
				case PresentationEventType.ExplorerDynamicFilter:
				case PresentationEventType.ExplorerRequestBi:
				case PresentationEventType.ExplorerLinkButton:
				case PresentationEventType.ExplorerPendingSelectionChange:
				case PresentationEventType.ExplorerSimpleChange:
					// An explorer event without a sender returns immediately, so there is no
					// response or rescan step for it.
					if (ev.Sender == null) return;
					HandleExplorerEvent(ev);
					break;

				// ****************************** Diagram ****************************
				case PresentationEventType.Matrix_LoadPage:
					// Load-page requests pick a loader by sender type. A sender of any other type
					// does nothing. Because the case returns, the response/rescan step is always
					// skipped.
					if (ev.Sender == null) return;
					if (ev.Sender is AlfaMatrix) Matrix_LoadPage(ev);
					else if (ev.Sender is AlfaPresentationDiagram) Diagram_LoadPage(ev);
					else if (ev.Sender is AlfaPresentationGanttDiagram) Gantt_LoadPage(ev);
					return;
				// Gantt
				case PresentationEventType.Gantt_ToggleNode:
					if (ev.Sender == null) return;
					// Only a Gantt diagram sender is handled, and the return again skips the
					// response/rescan step.
					if (ev.Sender is AlfaPresentationGanttDiagram) Gantt_TreeEvent(ev);
					return;
				// Object View
				case PresentationEventType.ObjectView_OpenItem:
					if (ev.Sender == null) return;
					ObjectView_OpenItem(ev);
					break;
				case PresentationEventType.CustomizeView_Show:
					if (ev.Sender == null) return;
					PreprocessManagerEvent(ev);
					PresentationManager.HandleEvent(ev);
					HandlePresentationManagerResponse(ev);
					break;
				case PresentationEventType.StartGenericInplaceEdit:
					// The src attribute is parsed into an inplace-editing source. Only the
					// ObjectView source is handled, other sources do nothing, and an unknown name
					// throws from Enum.Parse.
					var src = (GenericControl.InplaceEditing.Source)Enum.Parse(typeof(GenericControl.InplaceEditing.Source), ev.XmlAttributes["src"]);
					switch (src)
					{
						case GenericControl.InplaceEditing.Source.ObjectView:
							StartGenericInplaceEditObjectView(ev); break;
					}
					break;
				case PresentationEventType.EndGenericInplaceEdit:
					var srcEnd = (GenericControl.InplaceEditing.Source)Enum.Parse(typeof(GenericControl.InplaceEditing.Source), ev.XmlAttributes["src"]);
					switch (srcEnd)
					{
						case GenericControl.InplaceEditing.Source.ObjectView:
							EndGenericInplaceEditObjectView(ev); break;
					}
					break;
			    case PresentationEventType.PropertyGrid_Cmd:
				case PresentationEventType.TextInput_Dialog_Closed:
				case PresentationEventType.Reorder_Dialog_Closed:
					// The property grid command and the closing of the text input and reorder
					// dialogs all go through the same handler, whose result replaces ev.
					ev = HandlePropertyGridEvent(ev);
					break;
				case PresentationEventType.CardsViewCommand:
					ev = HandleCardsViewCommand(ev);
					break;
				case PresentationEventType.AQLBulder_Cmd:
					ev = HandleAQLBuiderEvent(ev);
					break;
				case PresentationEventType.ClassPropSelector_Cmd:
					ev = HandleClassPropSelectorEvent(ev);
					break;
				case PresentationEventType.SplashScreenBulder_Cmd: 
					ev = HandleSplashScreenBuiderEvent(ev);
					break;
				// Zoom
				case PresentationEventType.SystemAction_ZoomIn:
				case PresentationEventType.SystemAction_ZoomOut:
				case PresentationEventType.SystemAction_OriginalSize:
				case PresentationEventType.SystemAction_Fit2Window:
					// A false result from the zoom handler ends processing without the
					// response/rescan step. A true result continues to that step.
					if (!SystemAction_Zoom(ev)) return;
					break;
				case PresentationEventType.RefreshLogfile:
					PresentationManager.HandleEvent(ev);
					ev = HandlePresentationManagerResponse(ev);
					break;
				case PresentationEventType.Export:
					SystemAction_Print(ev);
					break;
				case PresentationEventType.SystemAction_ExportShow:
				case PresentationEventType.SystemAction_ExportClose:
					SystemAction_Export(ev);
					break;
				case PresentationEventType.SystemAction_ShowLegend:
					SystemAction_ShowLegend(ev);
					// Returns rather than breaks, so showing the legend never reaches the
					// response/rescan step.
					return;
				// Pagination
				case PresentationEventType.SystemAction_PageTop:
				case PresentationEventType.SystemAction_PageBottom:
				case PresentationEventType.SystemAction_PageNext:
				case PresentationEventType.SystemAction_PagePrevious:
					// Same as zoom: false ends processing here, true continues to the
					// response/rescan step.
					if (!SystemAction_Page(ev)) return;
					break;
				case PresentationEventType.SystemAction_BroadcastMessageDisable:
					// ev.Arg is cast to a string holding the message reference. The steps run in
					// order: disable the message, clear the cached message, fetch the next one,
					// reload it, then update its visibility.
					AlfaReference bcMessageReference = new AlfaReference((String)ev.Arg);
					App.DisableBroadcastMessage(bcMessageReference);
					App.BroadcastMessage = null;
					BroadcastMsg bc = App.GetBroadcastMessage();
					App.ReloadBroadcastMessage(bcMessageReference, bc);
					ShowHideBroadcastMessage();
					// A null ev means nothing is echoed or rescanned for this event.
					ev = null;
					break;
				case PresentationEventType.MarkInternalMessageAsRead:
					AlfaReference internalMessageReference = new AlfaReference((String)ev.Arg);
					ev = null;
					break;
				case PresentationEventType.Calculate:
					PresentationManager.HandleEvent(ev);
					ev = HandlePresentationManagerResponse(ev);
					break;
				case PresentationEventType.CTRL_Tab_SelectPage:
				case PresentationEventType.Control_Submit:
				case PresentationEventType.CancelComment:
				case PresentationEventType.RemoveComment:
				case PresentationEventType.ApproveComments:
				case PresentationEventType.HideComments:
				case PresentationEventType.SimpleTab_SetSelectedIndex:
					ev = HandleViewControlEvents(ev);
					break;
				case PresentationEventType.Control_EditSearch:
					MultiEditSearch.HandleClientEvent(this, ev);
					break;
				case PresentationEventType.UploadFile_Completed:
					// After an upload completes, the control picture is removed and the event is
					// dropped, so nothing is sent back.
					RemoveControlPicture(ev);
					ev = null;
					break;
				case PresentationEventType.CTRL_FilePickerClearSelection:
					FilePickerClearSelection(ev);
					ev = null;
					break;
				case PresentationEventType.ChangeDataCulture:
					HandleChangeDataCulture(ev); 
					// Returns, so a data culture change skips the response/rescan step here.
					return;
					
				case PresentationEventType.DoubleClick:
					HandleDoubleClickEvent(ev);
					break;
				case PresentationEventType.NavigateToBookmark:
					this.HandleNavigateToBookmark(ev);
					break;
				case PresentationEventType.GetTeamsMeInfo:
					HandleGetTeamsMeInfo(ev);
					break;
				case PresentationEventType.GetTeamsRefreshToken:
					HandleGetTeamsRefreshToken(ev);
					break;
				case PresentationEventType.UploadFile_Check:
					this.HandleUploadFileCheckEvent(ev);
					break;

                case PresentationEventType.ADIF_StandardExport:
					ev = HandleADIFImportExportEvent(ev);
					// The ADIF handler's result is passed to HandlePresentationManagerResponse
					// only when it is non-null and not None. That call's return value is not kept,
					// so ev stays the handler's result. The import case below does not call the
					// response handler.
					if (ev != null && ev.Type != PresentationEventType.None)
						HandlePresentationManagerResponse(ev);
					break;
				case PresentationEventType.ADIF_StandardImport:
					ev = HandleADIFImportExportEvent(ev);
					break;
				case PresentationEventType.DT_ReloadContent:
				case PresentationEventType.DT_GetContentPage:
				case PresentationEventType.DT_GetColHeaderPage:
				case PresentationEventType.DT_Scroll:
				case PresentationEventType.DT_TreeEvent:
				case PresentationEventType.DT_ResizeCol:
				case PresentationEventType.DT_ShowConfigForm:
				case PresentationEventType.DT_CloseConfigForm:
				case PresentationEventType.DT_ShowFieldForm:
				case PresentationEventType.DT_CloseFieldForm:
				case PresentationEventType.DT_ShowPreFilterForm:
				case PresentationEventType.DT_ShowColorRuleForm:
				case PresentationEventType.DT_ShowPictureRuleForm:
				case PresentationEventType.DT_Sort:
					ev = HandleDataTableEvent(ev);
					break;
				case PresentationEventType.SolutionHtmlEvent:
					ev = NavigateSolutionHtmlLink(ev);
					break;
				case PresentationEventType.Logout:
					// Reached only when no pending event replaced the logout earlier. When a
					// pending event was queued, the switch dispatches that event instead and this
					// call is not made.
					LogoutUser("", true, "");
					break;
				case PresentationEventType.ResumeSession:
					// No handler runs, so the outcome depends only on the flags checked after the
					// switch.
					break;
				case PresentationEventType.Editor_Message_Close:
					// Stays true unless the message comes from an inplace ObjectView editor. In
					// that case the inplace handler consumes the message and the
					// PresentationManager pipeline is not used.
					bool callPm = true;
					if( PrideRen.ObjectViewInplaceEditHelper.IsInplaceMessageEvent(ev))
					{
						var srcMsg = (GenericControl.InplaceEditing.Source)Enum.Parse(typeof(GenericControl.InplaceEditing.Source), ev.XmlAttributes["src"]);
						switch (srcMsg)
						{
							case TelbeVo.GenericControl.InplaceEditing.Source.ObjectView:
								callPm = false;
								HandleGenericInplaceEditObjectViewEditorMessage(ev);
								break;
						}
					}
					if (callPm) { 
						PreprocessManagerEvent(ev);
						PresentationManager.HandleEvent(ev);
						ev = HandlePresentationManagerResponse(ev);
					}
					break;
				case PresentationEventType.AdvancedFilterPanelStateToggle:
					if (ev.Sender != null && ev.Sender is AlfaControl && ev.Arg != null && ev.Arg is string)
					{
						// The argument is lowercased before Boolean.Parse. For example, "TRUE"
						// becomes "true", which gives true. A value such as "yes" throws
						// FormatException, which is caught by the outer handler.
						var state = ((string)ev.Arg).ToLowerInvariant();
						PanelControl.SaveAdvancedDetailsStateToDB(ev.Sender as AlfaControl, Boolean.Parse(state));
						
					}
					break;
				// Polling for messages
				case PresentationEventType.WebPolling: HandlePollingRequest(); break;
				case PresentationEventType.DevExpressDashboard_Cmd: HandleDevExpressDashboardInteraction(ev); break;
				case PresentationEventType.OfflineExecution_SetName:
					if (!ev.IsResultPositive)
					{
						string js_var_name = ev.XmlAttributes["js_var_name"];
						// The close call is built only when the name is a dotted identifier path.
						// For example, "app.offlineDlg" adds the script "app.offlineDlgClose();".
						// A name that fails the check adds no script, and ev is nulled either way.
						if (IsScriptIdentifierPath(js_var_name))
						{
							string jsString = js_var_name + "Close();";
							AddContentObject(String.Empty, null, jsString);
						}
						ev = null;
					}
					else
					{
						// The current view is queued for offline execution under the name given in
						// the value attribute.
						OfflineExecutionStateManager.QueueForOfflineExecution(App.CurrentView, ev.XmlAttributes["value"]);
						// next, we need to rescan...
						ev.NeedRescan = true;
						// Setting the type to None while NeedRescan is true sends this event into
						// the rescan branch after the switch.
						ev.Type = PresentationEventType.None;
					}
					break;
				case PresentationEventType.OfflineExecution_Confirm:
					OfflineExecutionStateManager.ProcessOfflineResultsConfirmationResponse(ev, App.CurrentView);
					// The confirmation response is processed first, and then the event goes
					// through the usual response handling, whose result replaces ev.
					ev = HandlePresentationManagerResponse(ev);
					break;
				// ****************************** Navigation ****************************
				case PresentationEventType.Action:
					switch (ev.SubType) {
						// Dragging a matrix column
                        case ButtonOperation.Move:
							// HandleMoveEvent may return null, which ends processing for the move
							// with nothing sent back.
							ev = HandleMoveEvent(ev);
							if (ev != null) {
								// For a matrix sender, its control is captured before HandleEvent
								// and submitted on the matrix view afterwards. Senders that are
								// not matrices skip the submit.
								var afc = default(AlfaControl);
								var am = ev.Sender as AlfaMatrix;
								if (am != null && am.Control != null) afc = am.Control;
								PresentationManager.HandleEvent(ev);
								if (afc != null) (ev.Sender as AlfaMatrix).View.SubmitControl(afc);
								ev = HandlePresentationManagerResponse(ev);
							}
							break;
                        case ButtonOperation.MoveLeft:
                        case ButtonOperation.ShowFilterControls:
                        case ButtonOperation.NoOperation:
                        case ButtonOperation.BreadCrumb:
                        case ButtonOperation.ClassDefinition:
                        case ButtonOperation.ClassTree:
							// For an AQL builder sender, the button name picks either the class
							// navigator or the class documentation, and any other name does
							// nothing. All other senders go to HandleNavigationEvent.
							if (ev.Sender is AlfaPresentationAQLBuilder) {
								if (ev.ActionInfo.Button.Name == "OnClassNavigation")
								{
									OpenClassNavigator(ev);
								}
								else if (ev.ActionInfo.Button.Name == "OnClassDocumentation")
								{
									OpenClassDocumentation(ev);
								}
							} else HandleNavigationEvent(ev);
							break;
                        case ButtonOperation.DiagramHorizontal:
							OpenDiagram(ev);
							break;
                        case ButtonOperation.Cancel:
							CloseDesign(ev);
							break;
                        case ButtonOperation.Export:
							HandleExportEvent(ev);
							break;

						case ButtonOperation.Refresh:
							// This Refresh always has a sender, because Refresh actions without
							// one were dropped at the top of the method.
							HandleDevExpressEvent(ev); 
							break;

						case ButtonOperation.UploadFile:
							PresentationManager.HandleEvent(ev);
							ev = HandlePresentationManagerResponse(ev);
							break;
                        case ButtonOperation.ShowCollaboration:
							ev = ShowCollaborationPanel(ev);
							break;
                        case ButtonOperation.ADIF_Operation:
							ev = HandleADIFOperation(ev);
							// Same rule as the ADIF export case: the response handler runs only
							// for a non-null event that is not None, and its return value is not
							// kept.
							if (ev != null && ev.Type != PresentationEventType.None)
								HandlePresentationManagerResponse(ev);
							break;
                        case ButtonOperation.ADIF_Log:
							ShowADIFLog(ev);
							break;
						// Importing
						case ButtonOperation.DataCapture_GenerateTemplate:
						case ButtonOperation.DataCapture_DownloadTemplate:
						case ButtonOperation.DataCapture_UploadTemplate:
							ev = HandleDataCaptureOperation(ev);
							if (ev != null && ev.Type != PresentationEventType.None)
								HandlePresentationManagerResponse(ev);
							break;

						default:
							// Action subtypes not listed above go through the full pipeline,
							// including preprocessing.
							PreprocessManagerEvent(ev);
							PresentationManager.HandleEvent(ev);
							ev = HandlePresentationManagerResponse(ev);
							break;
					}
					break;

				default:
					PreprocessManagerEvent(ev);
					PresentationManager.HandleEvent(ev);

					// Set for a positive, stopped Update of an ALFA_USER_SETTINGS object. The flag
					// triggers the reload below once the response has been handled.
					bool removePendingChangesAfterRename = false;
					try
					{
						if (ev.Type == PresentationEventType.Update &&
							ev.IsResultPositive && ev.Stop)
						{
							var userSettingsClass = App.ModelSource.FindClassByName("ALFA_USER_SETTINGS");
							if (ev.CurrentObject.BaseReference.ClassId == userSettingsClass.Id)
							{
								removePendingChangesAfterRename = true;
							}

							// When the update forces a logout, the event is echoed and the method
							// returns before HandlePresentationManagerResponse runs.
							if (ValidateLogoutUser(ev))
							{
								PutEventIntoResponce(ev);
								return;
							}
						}
					}
					catch (Exception)
					{ }

					ev = HandlePresentationManagerResponse(ev);

					if (removePendingChangesAfterRename)
					{
						// Runs after the response is handled. The content returned by Reload gets
						// HideShield set to false, and the help and feedback bots have their
						// visibility updated.
						var reloadedContent = Reload(String.Empty);
						App.ShowHideHelpBot();
						App.ShowHideFeedbackBot();
						ShowHideFeedbackSameObjectBot();
						reloadedContent.HideShield = false;
					}

					break;
				}

				if (ev != null)
				{
					// The event is echoed without a rescan unless one of three conditions holds:
					// NeedRescan is set, the action asks for a rescan after execution, or the
					// sender is an action bar whose control definition submits. The cast to the
					// action bar only runs after the is check succeeds. For example, an event with
					// NeedRescan false, no ActionInfo and a non-action-bar sender is simply
					// echoed.
					if (!ev.NeedRescan && !(ev.ActionInfo != null && ev.ActionInfo.RescanGUIAfterExecution) && !(ev.Sender is AlfaPresentationActionBar && ((AlfaPresentationActionBar)ev.Sender).Control.ControlDef.Submit))
					{
						PutEventIntoResponce(ev);
					}
					else
					{
						try
						{
							// This is done because AQL builder can edit the model during execution
							CheckFeedbackForSameObject(false);
						}
						catch (Exception e)
						{
							// A failing feedback check is only logged at debug level, and the
							// rescan still runs.
							LogHelper.WriteDebug(LogSubjects.General, e.Message);
						}
						RescanApplication(ev);
					}
				}

			}
			catch (Exception e)
			{
				// Any exception from the dispatch goes to HandleException. The finally block still
				// runs afterwards.
				HandleException(e);
			}
			finally
			{
				// True only once the login check has passed, the event is not a bookmark add, and
				// the event type was not WebPolling.
				if( bCheckWidespreadChanges)
					CheckWidespreadChanges();
			}
		}

		/// <summary>
		/// Returns true, after logging the user out, only for an event whose action button is
		/// ChangePassword, whose instance has the same reference string as the current user, and
		/// whose user's failed login count has reached a non-negative MaxFailedLogins. For example,
		/// a maximum of 3 and a count of 3 log the user out, while a maximum of -1 never does.
		/// Exceptions are logged and the method returns false.
		/// </summary>
		private bool ValidateLogoutUser(PresentationEvent ev)
		{
			bool value = false;
			try
			{
				//only has been implemented at the moment for the ChangePassword
				if( ev.ActionInfo != null 
					&& ev.ActionInfo.Button != null 
                    && ev.ActionInfo.Button.Name == "ChangePassword")
				{
					if( App.ModelSource.User.Reference.ToString() == ev.ActionInfo.Instance.Reference.ToString())
					{
						if (App.ModelSource.Alias.ServerOptions.MaxFailedLogins > -1 && App.ModelSource.User.FailedLoginCount >= App.ModelSource.Alias.ServerOptions.MaxFailedLogins)
						{
							value = true;
							LogoutUser("", true, Tr.Translate("The maximum number of failed logins has been reached."));
						}
					}
				}
			}
			catch(Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, e.Message);
			}
			return value;
		}

		/// <summary>
		/// Accepts a dot-separated path whose segments are all non-empty, do not start with a
		/// digit, and contain only letters, digits, underscore or dollar. For example, "a.b_1" and
		/// "$x" pass, while "a..b", "1a" and "a.b()" fail. Char.IsLetterOrDigit also accepts
		/// non-ASCII letters.
		/// </summary>
		private static bool IsScriptIdentifierPath(string name)
		{
			if (String.IsNullOrEmpty(name)) return false;
			foreach (var part in name.Split('.'))
			{
				if (part.Length == 0 || Char.IsDigit(part[0])) return false;
				foreach (char c in part)
				{
					if (!Char.IsLetterOrDigit(c) && c != '_' && c != '$') return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Finds the clicked slide-in button by the event's button ID and dispatches on its name.
		/// An unknown ID or an unlisted name does nothing.
		/// </summary>
		private void MainSlideInToolbarCommand(PresentationEvent ev)
		{
			AlfaButton activeButton = App.MainSlideIn.GetButtonById(ev.ButtonId);
			if (activeButton != null)
			{
				switch (activeButton.Name)
				{
					case "chat_bot":
						HandleShowChatBotCommand(ev);
						break;
					case "ext_v_agent":
						HandleShowExternalVirtualAgentCommand(ev);
						break;
					case "help_bot":
						HandleShowHelpBotCommand(ev);
						break;
					case "feedback_bot":
						HandleShowFeedbackBotCommand(ev);
						break;
					case "my_last_event_feedback":
						HandleShowMyLastEventFeedbackBotCommand(ev);
						break;
					case "help_ass":
						HandleShowHelpAssistantCommand(ev);
						break;
					case "broadcast_msg":
						HandleShowBroadcastMessageCommand(ev);
						break;
					case "sec_view":
						HandleShowSecondaryViewCommand(ev);
						break;
					case "event_feedback":
						HandleShowEventFeedbackCommand(ev);
						break;
					case "check_feedback_object":
						HandleShowFeedbackForObjectCommand(ev);
						break;
					case "record_guidedNavFlow":
						// Recording and playing a guided navigation flow share one handler. The
						// flag is false for recording and true for playing.
						HandleGuidedNavigationFlow(ev, false);
						break;
					case "play_guidedNavFlow":
						HandleGuidedNavigationFlow(ev, true);
						break;
				}
			}
		}
    }
}
