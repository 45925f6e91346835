/*
 * Runs the Expand design area of the web client. It builds the landing page: a toolbar, a header
 * row with Save and Clear Changes buttons, and the current view. It then routes client events to
 * the designer modules. CreateContent and HandleEvent are the entry points, and
 * HandleEventInternal dispatches commands. OpenDeveloperModule builds a new content provider for a
 * named module and appends that provider's content objects to this one's output. Pending model
 * edits live in App.ModelSource.ExpandManager. SaveModel writes them over a reopened database
 * connection, while HandleException and CreateContent park them in subSession.ModelChanges and
 * replay them. The Customize and Test methods either build a temporary view, button and event for
 * PresentationManager, or open DesignTest.aspx in a new tab with an encrypted query.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Net;

using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using TelbeVo;
using TelbeVo.AjaxReflection;
using ZendeLin;

using SolnoLor.Common;

namespace SolnoLor
{
	/// <summary>
	/// Content provider for the Expand client type. Subclasses can override GetCaption,
	/// CreateCloseButton and the virtual rebuild and response hooks. CreateExpandHeader adds a
	/// Clipboard button only when the runtime type is a subclass.
	/// </summary>
	public class ExpandContentProvider : ApplicationContentProvider
	{
		/// <summary>
		/// Pixels reserved for the Expand header row. CreatePageHtml adds this to the main toolbar
		/// height to place the view panel. For example, a 30 px toolbar puts the panel top at 30 +
		/// 40 = 70px.
		/// </summary>
		protected int expandHeader = 40;

		/// <summary>
		/// Sets appClientType to Expand after the base constructor has run, so a base value is
		/// overwritten.
		/// </summary>
		public ExpandContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) :
			base(aContext, aSessionState)
		{
			appClientType = AppClientType.Expand;
		}

		/// <summary>
		/// Used by OpenDeveloperModule and its error path, which pass the running provider itself.
		/// </summary>
		public ExpandContentProvider(SolnoLor.Common.ContentProvider aProvider) : base(aProvider)
		{
			appClientType = AppClientType.Expand;
		}

		/// <summary>
		/// Reports true for this provider and for every subclass that does not override it again.
		/// </summary>
		public override bool IsExpandContentProvider
		{
			get { return true; }
		}

		/// <summary>
		/// The steps run in a fixed order. The metamodel is ensured and the presentation state is
		/// reset before the login check. FirstAccess is cleared only after the login check passes,
		/// so the URL check on first access repeats until a user is logged in. With exactly one
		/// module the module page is opened directly; zero or several modules give the desktop
		/// view.
		/// </summary>
		public override void CreateContent()
		{
			EnsureMetamodel();

			//PresentationManager has to be always Cleared on open the design menu.
			PresentationManager.Clear();
			App.Reset();

			CheckModelSourceStatus();

			// OpeGPDesignerOnly can log a user in from parameters in the URL, which is why it must
			// run before LoginRequired is evaluated.
			if (subSession.FirstAccess)
				subSession.ShowGPDOnly = OpeGPDesignerOnly();

			if (LoginRequired(null))
			{
				return;
			}

			// Cleared only here, after login succeeded, so later requests skip the GPD-only URL
			// check.
			subSession.FirstAccess = false;

			// Without an ExpandManager nothing is rendered. CreateExpandHeader relies on it being
			// non-null, so this return also protects that method.
			if (App.ModelSource.ExpandManager == null)
				return;

			List<AlfaExpandModule> lModules = App.ModelSource.ExpandManager.GetExpandModules();
			// A synthetic event carries the single module's name in the "module" attribute, the
			// same attribute a toolbar click or command supplies, so OpenDeveloperModule handles
			// both paths alike.
			if (lModules.Count == 1)
			{
				AlfaExpandModule lModule = lModules[0];
				PresentationEvent lEvent = new PresentationEvent();
				lEvent.XmlAttributes["module"] = lModule.Name;
				OpenDeveloperModule(lEvent);
			}
			else
			{
				AlfaExpandDesktop.CreateExpandView(App);

				// Changes parked by HandleException or a failed SaveModel are replayed into the
				// ExpandManager once, then dropped so a later page build does not add them again.
				if (subSession.ModelChanges != null)
				{
					subSession.ModelSource.ExpandManager.AddChanges(subSession.ModelChanges);
					subSession.ModelChanges = null;
				}

				CreatePageHtml();
				CheckModelSourceStatus();
			}
		}

		/// <summary>
		/// Caption text of the header span, translated through Tr; subclasses override it to name
		/// their module.
		/// </summary>
		protected virtual string GetCaption()
		{
			return Tr.Translate("Briritor Expand");
		}

		/// <summary>
		/// Stores the user name in the named thread data slot "ALFA_CURRENT_USER" of the current
		/// thread. Any exception is swallowed, so this bookkeeping cannot interrupt a request. A
		/// null model source or user leaves the slot unchanged.
		/// </summary>
		protected void SetCurrentUserForTechInfo()
		{
			try
			{
				if ((App.ModelSource != null) && (App.ModelSource.User != null))
					Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_USER"), App.ModelSource.User.Name);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same pattern for the ExpandManager tag in the "ALFA_CURRENT_Tag" slot. A null or empty
		/// tag leaves whatever value the thread already held.
		/// </summary>
		protected void SetCurrentTagForTechInfo()
		{
			try
			{
				if ((App.ModelSource != null) && (App.ModelSource.ExpandManager != null) && !string.IsNullOrEmpty(App.ModelSource.ExpandManager.Tag))
					Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_Tag"), App.ModelSource.ExpandManager.Tag);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns true only when the "url" argument parses as an absolute URI whose query starts
		/// exactly with "?alfa_param=". For example "?alfa_param=abc" qualifies, while
		/// "?x=1&amp;alfa_param=abc" does not. A blank, relative or malformed URL, or a failure
		/// while parsing or logging in, falls into the catch and yields false.
		/// </summary>
		protected bool OpeGPDesignerOnly()
		{	
			try 
			{			
				string lUrl = args.GetAttribute("url");
				if(string.IsNullOrWhiteSpace(lUrl))
					return false;				
				Uri lUri = new Uri(lUrl);
				string lToken = "?alfa_param=";

				if (lUri.Query.StartsWith(lToken))
				{
					AlfaHtmlOperation lOperation = new AlfaHtmlOperation();
					// The whole query, including the token, is handed to the parser together with
					// the session's model source.
					lOperation.Parse(lUri.Query, subSession.ModelSource);
					LoginUserForDesignTest(lOperation);

					// Modules are restricted only after LoginUserForDesignTest returned. If that
					// login throws, the module set is left as it was and false is returned.
					subSession.ModelSource.ExpandManager.Modules = DeveloperModules.GPDesignerOnly;
					return true;
				}
				return false;				
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Builds a full-size absolute root div. The toolbar and Expand header are stacked at the
		/// top, and below them sit the view panel or a placeholder. Helper controls follow, and
		/// scripts come last. The root div is registered with AddRootDiv only after every child is
		/// attached.
		/// </summary>
		public override void CreatePageHtml()
		{
			AddUserDependentInfo();

			GenericControl lPageHtml = CreatePageRootDiv();
			lPageHtml.ClassName = "expand-main";
			lPageHtml.Style["position"] = "absolute";
			lPageHtml.Style["width"] = "100%";
			lPageHtml.Style["height"] = "100%";
			lPageHtml.Style["overflow"] = "hidden";

			AddAriaControlDescriptions(lPageHtml);

			CreateMainToolBar(lPageHtml, true);

			CreateExpandHeader(lPageHtml);

			// A failure while building the view is logged and rendered as an error block instead
			// of ending the page. The helper controls and scripts below are still added.
			try
			{
				if (App.CurrentView == null)
				{
					// Placeholder shown when the application has no current view.
					GenericControl id2 = new GenericControl(this, "div");
					lPageHtml.Controls.Add(id2);
					id2.Style["width"] = "100%";
					id2.Style["overflow-y"] = "auto";
					id2.InnerText = WebUtility.HtmlEncode("No View/ObjectView");
				}
				else
				{
					ViewPanel viewPanel = new ViewPanel(this, App.CurrentView);
					// Tab order starts at 1000 for the view. Modal forms from
					// CreateFindExplorerNodeForm start at 4000 or higher, keeping them after the
					// page.
					viewPanel.TabIndex = 1000;
					lPageHtml.Controls.Add(viewPanel);

					viewPanel.CreateContent(true);
					viewPanel.Style["position"] = "absolute";

					// The panel is absolutely positioned below the toolbar and header and
					// stretched to the other three edges. For example, a 30 px toolbar gives "top:
					// 70px".
					int toolbarHeight = MainToolbar.GetHeight(this) + expandHeader;

					viewPanel.Style["top"] = toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
					viewPanel.Style["left"] = "0px";
					viewPanel.Style["right"] = "0px";
					viewPanel.Style["bottom"] = "0px";

					CreatePageTitle(App.CurrentView);
				}
			}
			catch (Exception ex)
			{
				// The error is logged first. When the error manager assigns a Guid, its error text
				// replaces the raw message and the stack trace is hidden.
				QuanoLix.ErrorState lState = new QuanoLix.ErrorState(ex);
				AlfaErrorManager.LogError(lState);

				string text = ex.Message;
				string stack = ex.StackTrace;

				if (!String.IsNullOrEmpty(lState.Guid))
				{
					text = AlfaErrorManager.GetErrorText(lState);
					stack = "";
				}
				// Discards every content object this provider had queued before the failure, so
				// only the error output and what follows are sent.
				contentObjects.Clear();
				GenericControl lErrorDiv = lPageHtml.CreateControl("div");
				lErrorDiv.ClassName = "sys_error_div";

				GenericControl lMsgSpan = lErrorDiv.CreateControl("span");
				lMsgSpan.ClassName = "sys_error_msg";
				lMsgSpan.InnerText = text;

				lErrorDiv.Controls.Add(GenericControl.CreateClearDiv());

				if (!String.IsNullOrEmpty(stack))
				{
					lMsgSpan = lErrorDiv.CreateControl("span");
					lMsgSpan.ClassName = "sys_error_stack";
					lMsgSpan.InnerText = ex.StackTrace;
				}
			}

			ObjectNavigator lNavigator = new ObjectNavigator(this);
			lPageHtml.Controls.Add(lNavigator);

			ShieldControl lShield = new ShieldControl(this);
			lPageHtml.Controls.Add(lShield);

			LinkHelper lLinkHelper = new LinkHelper(this);
			lPageHtml.Controls.Add(lLinkHelper);

			TimeoutWarningOverlay lOverlay = new TimeoutWarningOverlay();
			lPageHtml.Controls.Add(lOverlay);

			AddRootDiv(lPageHtml, true);

			AddGlobalInitScript();

			string js;

			// Creates a global client context-menu handler and sets its two menu captions from
			// translated text.
			js = "window._ctxmnhnd = new ContextMenuHandler(\"_ctxmnhnd\");" + Environment.NewLine;
			js += "window._ctxmnhnd.ntMenu = \"" + Tr.Translate("Open Link in New Tab...\"") + Environment.NewLine;
			js += "window._ctxmnhnd.nwMenu = \"" + Tr.Translate("Open Link in New Window...\"") + Environment.NewLine;
			AddContentObject("", null, js);

			// MoveContentObjectTop is called after all other objects are queued in this method, so
			// the global scripts end up first.
			ContentObject celm = AddContentObject("", null, ControlRenderingHelper.GetGlobalScripts());
			//Global scripts must be executed before located scripts.Send the global scripts to the top.
			MoveContentObjectTop(celm);
		}

		/// <summary>
		/// Ignores the view and sets the browser title to the fixed, untranslated text "Expand".
		/// </summary>
		protected override void CreatePageTitle(AlfaView aView)
		{
			AddContentObject("", null, String.Format("document.title = \"{0}\";", "Expand"));
		}

		/// <summary>
		/// Builds the header row directly below the main toolbar, with the top offset equal to the
		/// toolbar height, in the navigation menu colors. Save and Clear Changes receive the
		/// "disabled" class when ExpandManager.Changed is false. SetSaveButtonState later toggles
		/// them on the client through SetExpandSaveButtonState.
		/// </summary>
		protected void CreateExpandHeader(GenericControl aParent)
		{
			GenericControl lParent = aParent.CreateControl("div");
			lParent.ClassName = "h-row";
			lParent.Style["position"] = "absolute";
			lParent.Style["left"] = "0px";
			lParent.Style["right"] = "0px";
			lParent.Style["top"] = MainToolbar.GetHeight(this).ToString(CultureInfo.InvariantCulture) + "px";

			lParent.Style["background-color"] = ColorTranslator.ToHtml(GuiScheme.NavigationMenuBackColor);
			lParent.Style["color"] = ColorTranslator.ToHtml(GuiScheme.NavigationMenuForeColor);

			GenericControl lDiv2 = lParent.CreateControl("div");

			GenericControl lCaption = lDiv2.CreateControl("span");
			lCaption.ClassName = "exp-cap";
			lCaption.InnerText = GetCaption();

			// Hook for subclasses. It is called before the right-floated buttons are created; the
			// base version adds nothing.
			CreateCloseButton(lDiv2);

			GenericControl lDown = lDiv2.CreateControl("a");
			lDown.ID = "expand-save";
			if (App.ModelSource.ExpandManager.Changed)
				lDown.ClassName = "btn btn-blue fright";
			else
				lDown.ClassName = "btn btn-blue fright disabled";

			lDown.SetTabIndexAttribute(0);
			lDown.Attributes["href"] = "javascript:;";
			// The unsaved-changes text rides on the Save anchor as the close_msg attribute.
			lDown.Attributes["close_msg"] = Tr.Translate("The changes have not been saved");

			lCaption = lDown.CreateControl("span");
			lCaption.InnerText = Tr.Translate("Save");


			lDown = lDiv2.CreateControl("a");
			lDown.ID = "expand-clearchanges";
			if (App.ModelSource.ExpandManager.Changed)
				lDown.ClassName = "btn btn-blue fright";
			else
				lDown.ClassName = "btn btn-blue fright disabled";

			lDown.SetTabIndexAttribute(1);
			lDown.Attributes["href"] = "javascript:;";

			lCaption = lDown.CreateControl("span");
			lCaption.InnerText = Tr.Translate("Clear Changes");


			// An exact type check, so only derived designer providers get the Clipboard button,
			// and every subclass gets it.
			if (GetType() != typeof(ExpandContentProvider))
			{
				lDown = lDiv2.CreateControl("a");
				lDown.ID = "expand-clipboard";
				lDown.ClassName = "btn btn-blue fright";
				lDown.SetTabIndexAttribute(3);
				lDown.Attributes["href"] = "javascript:;";
				lCaption = lDown.CreateControl("span");
				lCaption.InnerText = Tr.Translate("Clipboard");
			}
		}

		protected virtual void CreateCloseButton(GenericControl aDiv2)
		{
		}

		/// <summary>
		/// A new session is treated as expired and nothing else runs. A kill-session request is
		/// only flagged inside the try and handled after it. The metamodel-refresh warning is sent
		/// last, after normal handling or after the kill.
		/// </summary>
		public override void HandleEvent()
		{
			if (subSession.IsNew)
			{
				HandleSessionExpired();
				return;
			}

			// True when EnsureMetamodel refreshed the model source during this request; it decides
			// whether the warning below is sent.
			Boolean lWasModelSourceRefreshed = EnsureMetamodel();
			Boolean lKillSession = false;

			try
			{
				PresentationEvent ev = CreateEventFromRequest();
				// A null event returns from the whole method, so no refresh warning is sent even
				// when the metamodel was refreshed.
				if (ev == null)
					return;
				if (ev.Type == PresentationEventType.SystemAction_KillSession)
				{
					lKillSession = true;
				}
				else
				{
					HandleEventInternal(ev);
				}
			}
			catch (Exception ex)
			{
				// If HandleException rethrows, as it does for expired or updated passwords, the
				// exception leaves HandleEvent and the kill and warning steps are skipped.
				HandleException(ex);
			}

			if (lKillSession)
			{
				HandleKillSession();
			}

			//Send to the client a warning indicating that the metamodel is refreshed.
			if (lWasModelSourceRefreshed)
				ShowMMRereadWarning();

		}

		/// <summary>
		/// Login, usage-terms and password events are served before the login check because they
		/// are how the user gets logged in. Every other event needs a logged-in user. After that,
		/// ExecutePendingEvent events are swapped for the pending event, and a MessageFormClose is swapped for
		/// the queued next event.
		/// </summary>
		protected override void HandleEventInternal(PresentationEvent ev)
		{
			// Starts false so the early returns for login events and the login check skip
			// CheckWidespreadChanges in the finally block.
			Boolean lIsUserCmd = false;
			try
			{
				if (ev == null) 
					return;

				//If login or usage terms is required then stop processing.
				if (ev.Type == PresentationEventType.LoginRequired)
				{
					return;
				}

				if (ev.Type == PresentationEventType.UsageTermsRequired)
				{
					return;
				}

				// Login, usage-terms and password events each return straight after echoing the
				// event, before any command or user-command handling.
				if (ev.Type == PresentationEventType.Login)
				{
					CheckModelSourceStatus();

					DoLogin(ev);
					PutEventIntoResponce(ev);
					return;
				}

				if (ev.Type == PresentationEventType.UsageTermsAknowledged)
				{
					CheckModelSourceStatus();
					UsageTermsAknowledged(ev);
					PutEventIntoResponce(ev);
					return;
				}

				if (ev.Type == PresentationEventType.ChangePassword)
				{
					CheckModelSourceStatus();

					DoChangePassword(ev);
					PutEventIntoResponce(ev);
					return;
				}

				if (ev.Type == PresentationEventType.PasswordChangeWindowClose)
				{
					ChangePassword(ev);
					PutEventIntoResponce(ev);
					return;
				}

				if (LoginRequired(null))
				{
					return;
				}

				//The MainToolbar tasks are not UserCmd.
				if (ev.Type == PresentationEventType.MainToolbarTask)
				{
					lIsUserCmd = false;
				}
				else
				{
					//All other presentation events are DeignerCommand
					lIsUserCmd = true;
				}

				// An ExecutePendingEvent event only signals that the pending event should run. The pending
				// event is cleared before it runs, so it cannot run twice.
				if (ev.Type == PresentationEventType.ExecutePendingEvent)
				{
					ev = PresentationManager.PendingEvent;
					PresentationManager.PendingEvent = null;
				}

				// A closed message form resumes the queued next event instead of being treated as
				// a plain close.
				if (ev.Type == PresentationEventType.Message_Close && PresentationManager.NextEvent != null)
				{
					ev = PresentationManager.NextEvent;
				}
				switch (ev.Type)
				{
					// Commands are chosen by the "cmd" attribute. A cmd value not listed here
					// falls through with no action.
					case PresentationEventType.Command:

						//OpenModule, SaveModel
						string lCmd = ev.XmlAttributes["cmd"];
						switch (lCmd)
						{
							case "OpenModule":
								OpenDeveloperModule(ev);
								break;
							case "SaveModel":
								SaveModel(ev);
								break;
							case "CmClipboard":
								// Clipboard commands are expected from a WebDesignerBase sender.
								// The designer preprocesses the event before PresentationManager
								// handles it, and the response is then applied.
								var lDesignerOrBaseClick = ev.Sender as WebDesignerBase;
								lDesignerOrBaseClick.PreprocessEvent(ev);
								PresentationManager.HandleEvent(ev);
								ev = HandlePresentationManagerResponse(ev);
								break;
							case "ClearChanges":
								// ClearChanges only asks for confirmation here. The form's cmd
								// attribute is what the Message_Close branch below reads when the
								// user answers.
								ev.Type = PresentationEventType.Message_Show;
								ev.EventMessage = new EventMessage(Tr.Translate("Are you sure that you want to cancel all changes?"), MessageType.Question, MessageBoxButtons.YesNo);
								MessageForm lForm1 = CreateMessageFormFromEvent(ev);
								lForm1.Attributes["cmd"] = lCmd;
								break;
						}
						break;

					case PresentationEventType.MainToolbarCtxBtnClick:					
						// A button id that is not found ends handling. lIsUserCmd is already true,
						// so CheckWidespreadChanges still runs.
						AlfaButton lBtn = App.MainToolBar.FindButtonById(ev.ButtonId);
						if (lBtn == null)
							return;
						// "Home" returns to the Expand landing page. A button tagged with an
						// Expand module opens that module, and any other button goes to the base
						// handler.
						if (lBtn.Name == "Home")
						{
							ev.XmlAttributes["module"] = "Expand";
							OpenDeveloperModule(ev);
							break;
						}
						else if (lBtn.Tag is AlfaExpandModule)
						{
							AlfaExpandModule lTag = lBtn.Tag as AlfaExpandModule;
							ev.XmlAttributes["module"] = lTag.Name;
							OpenDeveloperModule(ev);
							break;
						}
						else
							base.HandleEventInternal(ev);
						break;

					case PresentationEventType.Explorer_FindNextNode:
						HandleFindNextNode(ev);
						break;

					case PresentationEventType.Message_Close:
						// Without a cmd the close is ordinary and goes to the base handler. With
						// one, the event type is reset to None, and only a result of exactly "yes"
						// runs ClearChanges or RereadMM. Other cmd values and answers do nothing.
						string lCommand = ev.XmlAttributes["cmd"];
						if (string.IsNullOrEmpty(lCommand))
						{
							base.HandleEventInternal(ev);
						}
						else
						{
							ev.Type = PresentationEventType.None;
							if (ev.Result != "yes")
								return;
							if (lCommand == "ClearChanges")
							{
								ClearMMChanges(ev);
							}
							else if (lCommand == "RereadMM")
							{
								// RereadMM sees cmd "RereadMM" on this event, so it rereads
								// instead of asking again.
								RereadMM(ev);
							}
						}
						break;

					default:
						base.HandleEventInternal(ev);
						break;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				if(lIsUserCmd)
					CheckWidespreadChanges();
			}
		}

		/// <summary>
		/// An expired or just-updated password is rethrown instead of being reported. From
		/// HandleEventInternal it passes through HandleEvent's catch, which calls this method again
		/// and rethrows once more.
		/// </summary>
		protected override void HandleException(Exception ex)
		{
			//When password is expired then stop the handling.
			if (ex is AlfaLoginException)
			{
				AlfaLoginException lLoginException = ex as AlfaLoginException;
				if (lLoginException.LoginError == LoginError.PASSWORD_HAS_EXPIRED
					|| lLoginException.LoginError == LoginError.PASSWORD_UPDATED)
					throw ex;
			}

			base.HandleException(ex);

			// For errors other than AlfaSolutionException, pending edits are parked in
			// subSession.ModelChanges and the Changed flag is cleared, which disables the Save
			// button. CreateContent replays the parked edits later.
			if (!(ex is QuanoLix.AlfaSolutionException))
			{
				//Add in the expand manager these changes so that will be visible on the first panel.
				//At Save the expand manager changes will be deleted.
				if (subSession.ModelSource.ExpandManager != null)
				{
					if (subSession.ModelSource.ExpandManager.Changed)
					{
						subSession.ModelChanges = subSession.ModelSource.ExpandManager.GetModelChanges();
					}

					App.ModelSource.ExpandManager.Changed = false;
					SetSaveButtonState();
				}
			}
		}

		/// <summary>
		/// Action-bar senders always use the base close. "PropertyGrid_StopEdit" clears the grid
		/// edit and then uses the base close. "CmClipboard" lets the designer execute the event and
		/// continues. Inside a modal level the base close applies; otherwise the client form named
		/// by js_var_name is told to close and null is returned.
		/// </summary>
		protected override PresentationEvent CloseEditForm(PresentationEvent ev)
		{
			//Always when the activator is a MainToolbar then execute the base CloseEditForm(.)
			if (ev.Sender is AlfaPresentationActionBar)
			{
				return base.CloseEditForm(ev);
			}

			string cmd = ev.XmlAttributes["cmd"];
			if (!string.IsNullOrEmpty(cmd))
			{
				switch (cmd)
				{
					case "PropertyGrid_StopEdit":
						AlfaPresentationPropertyGrid lGrid = ev.Sender as AlfaPresentationPropertyGrid;
						lGrid.ClearEdit();
						return base.CloseEditForm(ev);

					case "CmClipboard":
						var lDesignerOrBaseClick = ev.Sender as WebDesignerBase;
						lDesignerOrBaseClick.ExecuteEvent(ev);
						break;
				}
			}


			if (PresentationManager.ModalLevel > 0)
				return base.CloseEditForm(ev);

			//turn closing on form in js.
			string lJSVar = ev.XmlAttributes["js_var_name"];
			AddContentObject("", null, String.Format("{0}.Close('false');", lJSVar));
			return null;
		}

		/// <summary>
		/// Events in any test mode refresh the Save button state first. Every path then ends in
		/// base.AfterEditEvent, because the switch has only a default case.
		/// </summary>
		protected override void AfterEditEvent(PresentationEvent ev)
		{
			if (ev.TestMode != AlfaViewTestMode.None)
			{
				SetSaveButtonState();
			}
			
			string cmd = ev.XmlAttributes["cmd"];
			if (string.IsNullOrEmpty(cmd))
			{
				base.AfterEditEvent(ev);
				return;
			}
				
			switch (cmd)
			{						
				default:
					base.AfterEditEvent(ev);
					break;
			}
		}

		/// <summary>
		/// The two checks are independent, so an event recognized by both the AQL builder and the
		/// class property selector is passed to both handlers.
		/// </summary>
		protected virtual void HandleNonDesignerEvent(PresentationEvent ev)
		{
			if (AlfaPresentationAQLBuilder.IsBuilderEvent(ev))
				HandleAQLBuiderEvent(ev);
			if (ClassPropertySelector.IsSelectorEvent(ev))
				HandleClassPropSelectorEvent(ev);
		}

		/// <summary>
		/// Renders a fresh property grid only when the designer flagged the grid as changed. It is
		/// sent as outer HTML under the grid's own ID.
		/// </summary>
		protected virtual void RebuildGrid(WebDesignerBase aDesigner)
		{
			if (aDesigner.State.GridChanged)
			{
				PropertyGridControl lGridControl = new PropertyGridControl(this, aDesigner.Grid);
				lGridControl.ID = aDesigner.Grid.Id;
				lGridControl.CreateContent(true);
				ContentObject lObj = AddContentObject(lGridControl.ID, lGridControl, "");
				lObj.HtmlSourceType = HtmlSourceType.OuterHtml;
			}
		}

		/// <summary>
		/// A non-root node is re-rendered alone and replaces the element with the same ID, in
		/// outer-HTML mode. The root node causes the whole tree contents to be rebuilt into the
		/// explorer container, in inner-HTML mode. Optionally a script then scrolls the selected
		/// node into view.
		/// </summary>
		protected virtual void RebuildTreeNode(WebDesignerBase aDesigner, AlfaExplNode anExplNode, bool bEnsureSelectionVisible)
		{
			GenericControl lParent = new GenericControl(this, "div");
			if(anExplNode != aDesigner.Explorer.RootNode)
			{
				GenericControl lSelected = DesignTreeControl.CreateNode(lParent, aDesigner.Explorer, anExplNode, aDesigner.Id);
				ContentObject lObj = AddContentObject(lSelected.ID, lSelected, "");
				lObj.HtmlInsertType = HtmlInsertType.OuterHtml;
				lObj.HtmlSourceType = HtmlSourceType.OuterHtml;
			}
			else
			{
				DesignTreeControl.RebuildRootContent(lParent, aDesigner.Explorer, aDesigner.Id, aDesigner.ExplorerId);
				ContentObject lObj = AddContentObject(aDesigner.ExplorerId, lParent, "");
				lObj.HtmlInsertType = HtmlInsertType.InnerHtml;
				lObj.HtmlSourceType = HtmlSourceType.OuterHtml;
			}

			if (bEnsureSelectionVisible)
			{
				string lJSCode = DesignTreeControl.GetJsVarName(aDesigner.ExplorerId) + ".EnsureSelectionVisible()";
				AddContentObject("", null, lJSCode);
			}
		}

		/// <summary>
		/// Replaces only the node's image-and-caption div, so the node's children are left
		/// untouched on the client.
		/// </summary>
		protected virtual void RebuildTreeNodePartial(WebDesignerBase aDesigner, AlfaExplNode anExplNode, bool bEnsureSelectionVisible)
		{
			GenericControl lParent = new GenericControl(this, "div");
			GenericControl lDiv = DesignTreeControl.CreateNodeImageCaptionDiv(lParent, aDesigner.Explorer, anExplNode, aDesigner.Id);
			ContentObject lObj = AddContentObject(lDiv.ID, lDiv, "");
			lObj.HtmlInsertType = HtmlInsertType.OuterHtml;
			lObj.HtmlSourceType = HtmlSourceType.OuterHtml;

			if (bEnsureSelectionVisible)
			{
				string lJSCode = DesignTreeControl.GetJsVarName(aDesigner.ExplorerId) + ".EnsureSelectionVisible()";
				AddContentObject("", null, lJSCode);
			}
		}

		/// <summary>
		/// Pushes the Changed flag to the client and refreshes the main toolbar. bool.ToString
		/// gives "True" or "False", so lower-casing yields a JavaScript literal, for example
		/// "SetExpandSaveButtonState(true);". A missing ExpandManager reports false.
		/// </summary>
		protected void SetSaveButtonState()
		{
			Boolean lChanged = false;
			if (App.ModelSource.ExpandManager != null)
				lChanged = App.ModelSource.ExpandManager.Changed;
			string js = String.Format("SetExpandSaveButtonState({0});", lChanged.ToString().ToLower());
			AddContentObject("", null, js);

			MainToolbar.UpdateMainToolbarAjax(this);
		}

		/// <summary>
		/// Works in two phases. Without cmd "RereadMM" it only shows a Yes/No question and tags the
		/// form with that cmd. When the user answers yes, HandleEventInternal calls back with the
		/// cmd set, and the session model source is reread and the page reloaded.
		/// </summary>
		protected override void RereadMM(PresentationEvent ev)
		{
			string lCmd = ev.XmlAttributes["cmd"];
			if (!string.IsNullOrEmpty(lCmd) && lCmd == "RereadMM")
			{
				AlfaWebApplication.RereadSessionModelSouce(subSession);
				ev.XmlAttributes["module"] = "Expand";
				Reload();
			}
			else
			{
				ev.Type = PresentationEventType.Message_Show;
				ev.EventMessage = new EventMessage(
					Tr.Translate("Are you sure that you want to reread the meta-model?"),
					MessageType.Question, MessageBoxButtons.YesNo);
					
				MessageForm lForm = CreateMessageFormFromEvent(ev);
				lForm.Attributes["cmd"] = "RereadMM";
			}
		}

		/// <summary>
		/// Discards all unsaved edits by rereading the session's model source, then rebuilds the
		/// Expand landing page from the fresh model.
		/// </summary>
		protected void ClearMMChanges(PresentationEvent ev)
		{
			subSession.RereadModelSource();
			ev.XmlAttributes["module"] = "Expand";
			OpenDeveloperModule(ev);
		}

		/// <summary>
		/// Maps a module name to a new provider and to the client script that assigns the same
		/// provider type on the client. The script is queued ahead of the provider's content. An
		/// unknown name does nothing. An AlfaSolutionException falls back to the Expand landing
		/// page: queued output is cleared and rebuilt before the error is reported. Other
		/// exceptions propagate.
		/// </summary>
		protected void OpenDeveloperModule(PresentationEvent ev)
		{
			string lAttr = ev.XmlAttributes["module"];
			ApplicationContentProvider prov = null;
			string js = "";

			try
			{
				switch (lAttr)
				{
					case "Expand":
						prov = new ExpandContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ExpandContentProvider));
						break;
					case "ClassDesigner":
						prov = new ClassDesignerProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ClassDesignerProvider));
						break;
					case "GPDesigner":
						prov = new GPDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(GPDesignerContentProvider));
						break;
					case "PMDesigner":
						prov = new PMDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(PMDesignerContentProvider));
						break;
					case "IconDesigner":
						prov = new IconDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(IconDesignerContentProvider));
						break;
					case "ReportDesigner":
						prov = new ReportDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ReportDesignerContentProvider));
						break;
					case "PublicationDesigner":
						prov = new PublicationDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(PublicationDesignerContentProvider));
						break;
					case "AdminDesigner":
						prov = new AdminDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(AdminDesignerContentProvider));
						break;
					case "ADIFDesigner":
						prov = new ADIFDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ADIFDesignerContentProvider));
						break;
					case "SRVDesigner":
						prov = new SurveyDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(SurveyDesignerContentProvider));
						break;
					case "AEMFDesigner":
						prov = new AEMFDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(AEMFDesignerContentProvider));
						break;
					case "DataWorkbenchDesigner":
						prov = new DataWorkbenchDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(DataWorkbenchDesignerContentProvider));
						break;
					case "ViewDesigner":
						prov = new ViewDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ViewDesignerContentProvider));
						break;
					case "DShapeDesigner":
						prov = new DShapeDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(DShapeDesignerContentProvider));
						break;
					case "DMDesigner":
						prov = new DMDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(DMDesignerContentProvider));
						break;
					case "WFDiagramDesigner":
						prov = new WFDiagramDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(WFDiagramDesignerContentProvider));
						break;
					case "WFDesigner":
						prov = new WorkflowDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(WorkflowDesignerContentProvider));
						break;
					case "UtilDesigner":
						prov = new UtilitiesDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(UtilitiesDesignerContentProvider));
						break;
					case "CustomizeDesigner":
						prov = new CustomizeDesignerContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(CustomizeDesignerContentProvider));
						break;
					case "SystemAdministrator":
						prov = new SysAdminUtilsContentProvider(this);
						js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(SysAdminUtilsContentProvider));
						break;
				}

				if (prov != null)
				{
					AddContentObject("", null, js);
					prov.CreateContent();

					// The new provider builds its own content objects; they are appended after the
					// assignment script queued above.
					contentObjects.AddRange(prov.ContentObjects);
				}
			}
			catch (AlfaSolutionException aex)
			{
				prov = new ExpandContentProvider(this);
				js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ExpandContentProvider));
				contentObjects.Clear();
				AddContentObject("", null, js);
				prov.CreateContent();

				contentObjects.AddRange(prov.ContentObjects);
				HandleException(aex, false);
			}
		}

		/// <summary>
		/// Turns a design object into a view expression: for example "SelectorView:Sel:V",
		/// "Editor:Order", "ObjectView:OV:Cockpit" or "Report:Name". The URL is then rewritten and
		/// the view designer opened. Object types not listed return without action. A graphic view
		/// entry without a matching definition leaves the expression empty.
		/// </summary>
		protected void OpenViewDesigner(object anObj, WebDesignerBase aDesigner)
		{
			string lViewExp = "";
			if (anObj is AlfaViewDef)
			{
				AlfaViewDef lView = anObj as AlfaViewDef;
				if (lView.OwnerTag is AlfaSelectorDef)
				{
					AlfaSelectorDef lSelector = lView.OwnerTag as AlfaSelectorDef;
					lViewExp = "SelectorView:" + lSelector.Name + ':' + lView.Name;
				}
				else
				{
					if (lView.Type == AlfaViewDef.Types.InstanceEditor)
						lViewExp = "Editor:" + lView.Name;
					else if (lView.Type == AlfaViewDef.Types.GraphicView)
						lViewExp = "GraphicView:" + lView.Name;
					else if (lView.Type == AlfaViewDef.Types.CustomEditor)
						lViewExp = "Editor:CustomEditor:" + lView.Name;
					else if (lView.Type == AlfaViewDef.Types.WIZARD)
						lViewExp = AlfaViewType.Wizard.ToString() + ':' + lView.Name;
				}
			}
			else if (anObj is AlfaObjectCockpitDef)
			{
				AlfaObjectCockpitDef lCockpit = anObj as AlfaObjectCockpitDef;
				AlfaObjectViewDef lOView = lCockpit.OwnerTag as AlfaObjectViewDef;
				lViewExp = "ObjectView:" + lOView.Name + ':' + lCockpit.Name;
			}
			else if (anObj is AlfaReport)
			{
				AlfaReport lReport = anObj as AlfaReport;

				if (!lReport.Reference.IsEmpty)
					lViewExp = "Report:" + lReport.Reference?.ToString();
				else
					lViewExp = "Report:" + lReport.Name;
			}
			else if (anObj is AlfaViewEntry)
			{
				AlfaViewEntry lEntry = (AlfaViewEntry)anObj;
				if (lEntry.IsGraphicView)
				{
					AlfaViewDef lView = App.ModelSource.ViewManager.GetGraphicViewDef(lEntry.Name);
					if (lView != null)
						lViewExp = "GraphicView:" + lView.Name;
				}
			}

			else if(anObj is GPStartView)
			{
				GPStartView lStartView = anObj as GPStartView;
				lViewExp = AlfaViewType.Workflow.ToString() + ':' + lStartView.Project.Name + ':' + lStartView.Name;
			}
			else
				return;

			// PageUrl must be absolute for new Uri to succeed. The old query is removed, and the
			// escaped view and activator are appended. For example "...Design.aspx?a=1" with
			// "Editor:Order" becomes "...Design.aspx?View=Editor%3AOrder&Activator=..." because
			// EscapeDataString encodes the colon.
			Uri lBaseUri = new Uri(PageUrl);

			var lUrl = lBaseUri.OriginalString;
			if(!string.IsNullOrEmpty(lBaseUri.Query))
				lUrl = lUrl.Replace(lBaseUri.Query, "");
			lUrl += "?View=" + Uri.EscapeDataString(lViewExp);
			lUrl += "&Activator=" + Uri.EscapeDataString(aDesigner.GetExpandModuleName());
			PageUrl = lUrl;
			ViewDesignerContentProvider prov = new ViewDesignerContentProvider(this);
			// PageUrl and the url argument both carry the new query before the view designer
			// builds its content.
			args.SetAttribute("url", lUrl);
			string js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(ViewDesignerContentProvider));
			AddContentObject("", null, js);
			prov.CreateContent();

			contentObjects.AddRange(prov.ContentObjects);
		}

		/// <summary>
		/// The event type is set to None so no further handling follows. Pending edits are
		/// snapshotted into subSession.ModelChanges before anything can fail. The connection is
		/// reopened, the metamodel is checked for staleness, and the changes are saved. On success
		/// the snapshot is dropped. On failure it stays for CreateContent to replay, and the Save
		/// button is disabled.
		/// </summary>
		protected void SaveModel(PresentationEvent ev)
		{
			try
			{
				ev.Type = PresentationEventType.None;

				Boolean lMMChanged = subSession.ModelSource.ExpandManager.MMChanged;

				if (subSession.ModelSource.ExpandManager.Changed)
				{
					subSession.ModelChanges = subSession.ModelSource.ExpandManager.GetModelChanges();
				}

				String lTMes = Tr.Translate("The class model has been changed.");
				lTMes += "\r\n" + Tr.Translate("The new meta-model will be reloaded into your session.");
				if (lMMChanged)
					lTMes += "\r\n" + Tr.Translate("Your changes of the class model will be discarded.");

				String lTMes2 = Tr.Translate("The access to the database is denied.");
				lTMes2 += "\r\n" + Tr.Translate("The possible reasons are:");
				lTMes2 += "\r\n" + "1. " + Tr.Translate("Other user is changing the class model.");
				lTMes2 += "\r\n" + "2. " + Tr.Translate("The database is not available now.");
				if (lMMChanged)
					lTMes2 += "\r\n" + Tr.Translate("Your changes of the class model will be discarded.");

				// The connection is closed first, ignoring errors, so the open below starts fresh.
				// A failure to open is turned into the access-denied message listing the possible
				// reasons.
				try
				{
					subSession.ModelSource.DB.Close();
				} catch 
				{ }
				
				try 
				{
					subSession.ModelSource.DB.OpenBriritorConnection(false);
				}
				catch
				{
					throw new Exception(lTMes2);						
				}

				//Check wether the class model has been changed					
				if (subSession.ModelSource.DB.MMGuid != AlfaWebApplication.MMGuid & lMMChanged)
				{
					SubSession.RereadModelSource();
					throw new Exception(lTMes);
				}

				AlfaStrArray lLog = new AlfaStrArray();
				App.ModelSource.ExpandManager.SaveChanges(lLog);

				// The shared main model source is reread, keyed by the guid now in the database.
				AlfaWebApplication.RereadMainModelSource(App.ModelSource.DB.MMGuid);

				SetSaveButtonState();
				subSession.ModelChanges = null;
			}
			catch (Exception ex)
			{
				HandleException(ex);

				if (App.ModelSource.ExpandManager != null)
					App.ModelSource.ExpandManager.Changed = false;
				SetSaveButtonState();
			}
		}

		/// <summary>
		/// ShowDialog actions go straight to PresentationManager. Otherwise the designer's state is
		/// applied in priority order: a stored exception is rethrown, then a context menu, then a
		/// report data set, then tree and grid rebuilds. After those come the Save button state, an
		/// opened view designer, info messages or downloads, and finally an error message.
		/// </summary>
		protected virtual void HandleDesignerResponse(WebDesignerBase aDesigner, PresentationEvent ev)
		{
			if (ev.Type == PresentationEventType.Action &&
				ev.SubType == ButtonOperation.ShowDialog)
			{
				PresentationManager.HandleEvent(ev);
				HandlePresentationManagerResponse(ev);
				return;
			}

			ev.XmlAttributes.Remove("cmd");

			if (aDesigner.State.Exception != null)
				RethrowDesinerStateException(aDesigner.State.Exception);

			if (aDesigner.State.Menu != null)
			{
				string lCaption = aDesigner.Explorer.SelectedNode.Id;
				// The menu is cleared after its script is generated, so it is shown only once.
				DesignTreeControl.GetShowNodeMenuScript(this, aDesigner.State.Menu, lCaption, aDesigner.ExplorerId, aDesigner.Id);
				aDesigner.State.Menu = null;
			}
			else if (!AlfaDataSet.IsNullOrEmpty(aDesigner.State.ReportDataSet))
			{
				CreateReportDataSetHtml(aDesigner);
			}
			else
			{
				if (aDesigner.State.Node != null)
				{
					
					// New, delete, drag-end and up/down node events skip this node rebuild here.
					if (ev.Type != PresentationEventType.DesignerNewNode &&
						ev.Type != PresentationEventType.DesignerDeleteNode && 
						ev.Type != PresentationEventType.DesignerEndDrag &&
						ev.Type != PresentationEventType.DesignerUpDwnNode)
					{
						RebuildTreeNode(aDesigner, aDesigner.State.Node, aDesigner.State.FocusSelection);
					}
				}


				// Property-grid commands skip the grid rebuild here.
				if (ev.Type != PresentationEventType.PropertyGrid_Cmd)
					RebuildGrid(aDesigner);

				SetSaveButtonState();

				if (aDesigner.State.ResultObject is AlfaViewDef)
				{
					OpenViewDesigner(aDesigner.State.ResultObject, aDesigner);
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(aDesigner.State.InfoMessage))
					{
						// With no log text and no export path, the info message is shown in a
						// plain OK form.
						if (string.IsNullOrWhiteSpace(aDesigner.State.LogText) &&
							string.IsNullOrWhiteSpace(aDesigner.State.ExportFilePath))
						{
							ev.Type = PresentationEventType.Message_Show;
							ev.EventMessage = new EventMessage(
								aDesigner.State.InfoMessage,
								MessageType.Question,
								MessageBoxButtons.OK);

							CreateMessageFormFromEvent(ev);
						}
						else
						{
							// An export path takes precedence over log text. For example "out.zip"
							// is offered as "ADIF_EXPORT_RESULTS.zip". The three state strings are
							// cleared afterwards so the download is not offered again.
							String lMsg = string.Format(Tr.Translate("Run process finished with state: {0}. "), aDesigner.State.InfoMessage);
							if (!string.IsNullOrWhiteSpace(aDesigner.State.ExportFilePath))
							{
								string lFileName = "ADIF_EXPORT_RESULTS" + Path.GetExtension(aDesigner.State.ExportFilePath);
								PrepareFileDownload(aDesigner.State.ExportFilePath, lFileName, lMsg + " " +
									Tr.Translate("Export files are ready for download."));
							}
							else if (!string.IsNullOrEmpty(aDesigner.State.LogText))
							{
								// The log goes to a temp file named by a new guid without hyphens,
								// plus ".txt". It is registered in the designer's TmpFiles and
								// offered as "ADIF_LOG.txt".
								Guid lGUID = Guid.NewGuid();

								string lfPath = AlfaRunTimeEnv.GetTmpPhysFileName(lGUID.ToString().Replace("-", "") + ".txt");
								if (!File.Exists(lfPath))
								{
									using (File.Create(lfPath)) { }

									TextWriter lWriter = new StreamWriter(lfPath);
									lWriter.WriteLine(aDesigner.State.LogText);
									lWriter.Close();
								}
								else
								{
									TextWriter lWriter = new StreamWriter(lfPath);
									lWriter.WriteLine(aDesigner.State.LogText);
									lWriter.Close();
								}
								aDesigner.TmpFiles.Add(lfPath);
								PrepareFileDownload(lfPath, "ADIF_LOG.txt", lMsg + " " +
											Tr.Translate("Log file is ready for download."));
							}
							aDesigner.State.LogText = "";
							aDesigner.State.InfoMessage = "";
							aDesigner.State.ExportFilePath = "";
						}
					}

					// Runs after the info handling, so a state with both a plain info message and
					// an error creates two message forms, the error one last. Error is cleared so
					// it is shown once.
					if (!string.IsNullOrEmpty(aDesigner.State.Error))
					{
						ev.Type = PresentationEventType.Message_Show;
						ev.EventMessage = new EventMessage(aDesigner.State.Error, MessageType.Error, MessageBoxButtons.OK);
						CreateMessageFormFromEvent(ev);
						aDesigner.State.Error = "";
					}
				}
			}
		}

		/// <summary>
		/// The event type is reset to None. Each modal level gets its own block of 3000 tab
		/// indexes: level 0 gives 1000 + 1 * 3000 = 4000, and level 1 gives 7000.
		/// </summary>
		protected virtual void CreateFindExplorerNodeForm(PresentationEvent ev)
		{
			ev.Type = PresentationEventType.None;
			WebDesignerBase lDesigner = ev.Sender as WebDesignerBase;
			if (lDesigner == null)
				return;
			FindExplorerNodeForm lForm = new FindExplorerNodeForm(this, lDesigner.Id);
			lForm.TabIndex = 1000 + (this.PresentationManager.ModalLevel+1) * 3000;
			lForm.CreateContent(true);
			ModalDialogForm.ShowDialog(this, lForm);
		}

		/// <summary>
		/// The find flags are true only for the text "true" in any letter case; null, empty or any
		/// other text gives false. A search error is reported through the client form's ShowError,
		/// and is dropped when no js_var_name was sent. The node and grid are rebuilt only when the
		/// designer set a state node.
		/// </summary>
		protected virtual void HandleFindNextNode(PresentationEvent ev)
		{
			WebDesignerBase lDesigner = ev.Sender as WebDesignerBase;
			if (lDesigner == null)
				return;
			string lFind = ev.XmlAttributes["find_what"];

			string lMatchCase = ev.XmlAttributes["find_case"];
			Boolean lCaseFlg = false;
			if (!string.IsNullOrEmpty(lMatchCase) && lMatchCase.Equals("true", StringComparison.InvariantCultureIgnoreCase))
				lCaseFlg = true;

			string lWholeWord = ev.XmlAttributes["find_word"];
			Boolean lWordFlg = false;
			if (!string.IsNullOrEmpty(lWholeWord) && lWholeWord.Equals("true", StringComparison.InvariantCultureIgnoreCase))
				lWordFlg = true;

			try
			{
				lDesigner.FindNextNode(lFind, lCaseFlg, lWordFlg);
			}
			catch (Exception ex)
			{
				string lJSVar = ev.XmlAttributes["js_var_name"];
				if (!string.IsNullOrEmpty(lJSVar))
				{
					// HtmlEncode turns a double quote into &quot;, so the message cannot end the
					// JavaScript string literal.
					string lMsg = WebUtility.HtmlEncode(ex.Message);
					AddContentObject("", null, lJSVar + ".ShowError(\"" + lMsg + "\");");
				}
			}

			if (lDesigner.State.Node != null)
			{
				RebuildTreeNode(lDesigner, lDesigner.State.Node, lDesigner.State.FocusSelection);
				RebuildGrid(lDesigner);
			}
		}

		/// <summary>
		/// Writes a standalone HTML page for the report data set to a temp file named by a new
		/// guid. The page references stylesheets and scripts through "../../" relative paths. The
		/// file is registered in the designer's TmpFiles and opened in a new tab. Any failure is
		/// swallowed, so no tab opens, and the writer is closed in the finally block.
		/// </summary>
		protected void CreateReportDataSetHtml(WebDesignerBase aDesigner)
		{
			//Create File
			AlfaDataSet lDataSet = aDesigner.State.ReportDataSet;
			string lFileName = AlfaGuid.New() + ".html";

			string lPath = AlfaRunTimeEnv.GetTmpPhysFileName(lFileName);

			FileInfo lInfo = new FileInfo(lPath);
			StreamWriter lWriter = null;
			try
			{
				lWriter = lInfo.CreateText();

				AlfaPresentationDataSet lPDataSet = new AlfaPresentationDataSet();
				lPDataSet.ModelSource = App.ModelSource;
				lPDataSet.ObjectDef = new AlfaPresentationDef();
				lPDataSet.Id = "dummy";
				// Init runs before the data set is assigned. The control is rendered inactive and
				// with web-export rendering options disabled.
				lPDataSet.Init();
				lPDataSet.DataSet = lDataSet;
				lPDataSet.RenderForWebExport = WebExportRenderingOptions.DisableAll;

				DataSetControl lControl = new DataSetControl(this, lPDataSet);
				lControl.ActiveDS = false;
				lControl.SysImagePath = "../../img";
				lControl.CreateContent(false);

				lWriter.WriteLine("<!DOCTYPE html>");
				lWriter.WriteLine("<html>");
				lWriter.WriteLine("<head>");

				lWriter.WriteLine("<style>");
				lWriter.WriteLine("::-webkit-scrollbar {");
				lWriter.WriteLine("\t\t\t\t\twidth: 12px;");
				lWriter.WriteLine("}");

				lWriter.WriteLine("::-webkit-scrollbar-thumb {");
				lWriter.WriteLine("\t\t\t\t\tbackground-color: #696969");
				lWriter.WriteLine("}");


				lWriter.WriteLine("::-webkit-scrollbar-thumb:hover {");
				lWriter.WriteLine("\t\t\t\t\tbackground-color: #a6a6a6");
				lWriter.WriteLine("}");
				lWriter.WriteLine("</style>");

				lWriter.WriteLine("<link type=\"text/css\" rel=\"stylesheet\" href=\"../../css/common.css\">");
				lWriter.WriteLine("<link type=\"text/css\" rel=\"stylesheet\" href=\"../../css/styles.css\">");
				lWriter.WriteLine("<link type=\"text/css\" rel=\"stylesheet\" href=\"../../css/briritordataset.css\">");

				lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\" src=\"../../js/common.js\"></script>");
				lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\" src=\"../../js/utils.js\"></script>");
				lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\" src=\"../../js/briritorcommon.js\"></script>");
				lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\" src=\"../../js/DatasetBase.js\"></script>");
				lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\" src=\"../../js/briritordataset.js\"></script>");
				lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\" src=\"../../js/AriaDataset.js\"></script>");

				// The control's constructor script is emitted inside BodyOnLoad only when it is
				// non-blank.
				string lBodyOnLoad = lControl.JSConstructor();
				if (!string.IsNullOrWhiteSpace(lBodyOnLoad))
				{
					lWriter.WriteLine("<script type=\"text/javascript\" language=\"javascript\">");
					lWriter.WriteLine("function BodyOnLoad() {");
					lWriter.WriteLine(lBodyOnLoad);
					lWriter.WriteLine("}");
					lWriter.WriteLine("</script>");
				}

				lWriter.WriteLine("</head>");

				// The {0} placeholder is filled with the font family from GuiScheme through the
				// formatting overload of WriteLine.
				lWriter.WriteLine("<body onload=\"BodyOnLoad();\" style=\"font-family:'{0}';font-size:12px;\">", GuiScheme.GetFontFamilyStyleString(false));

				lWriter.Write(lControl.GetOuterHtml());

				lWriter.WriteLine("</body>");
				lWriter.WriteLine("</html>");

				lWriter.Flush();

				aDesigner.TmpFiles.Add(lPath);
				// The client gets the relative temp path, not the physical path written above.
				lFileName = AlfaRunTimeEnv.GetTmpRelFilePath(lFileName);
				AddContentObject("", null, string.Format("OpenUrlInNewTab(\"{0}\");", lFileName));
			}
			catch
			{
			}
			finally
			{
				if (lWriter != null)
					lWriter.Close();
			}
		}

		/// <summary>
		/// Does nothing without files. Only uploads whose "_cmd" header is "prop_grid" are handled.
		/// They are routed to the property grid of the first presentation object of the current
		/// view, when that object is a designer. Only the first file is passed on, and other
		/// headers are ignored.
		/// </summary>
		public override void UploadFiles()
		{
			IList<AlfaRequestFile> lFiles = context.Files;
			if (lFiles.Count < 1)
				return;

			try
			{
				string lCmd = context.Headers["_cmd"];
				if (lCmd == "prop_grid")
				{
					WebDesignerBase lDesigner = App.CurrentView.GetFirstPresentationObject() as WebDesignerBase;
					if (lDesigner == null)
						return;

					PresentationEvent ev = new PresentationEvent(lDesigner.Grid, PresentationEventType.UploadFile_Close);

					//Pass ONLY FILE to the PresentationManager.HandleEvent.
					ev.Arg = context.Files[0];
					ev.Result = "ok";

					HandlePropertyGridEvent(ev);
					return;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Always throws. After-edit and solution exceptions are recreated with their message and
		/// stack trace text, keeping their type for HandleException's checks. Anything else is
		/// wrapped in a plain Exception with the original as the inner exception.
		/// </summary>
		protected void RethrowDesinerStateException(Exception ex)
		{
			if (ex is AlfaAfterEditException)
				throw new AlfaAfterEditException(ex.Message, ex.StackTrace);
			if (ex is AlfaSolutionException)
				throw new AlfaSolutionException(ex.Message, ex.StackTrace);
			throw new Exception(ex.Message, ex);
		}

		/// <summary>
		/// The form raises the given event type when it is closed.
		/// </summary>
		protected void CreateMessageForm(EventMessage em, PresentationEventType aType)
		{
			MessageForm lForm = MessageForm.Create(this, em, null);
			lForm.CloseEvent = aType;
		}

#region Presentation Events
		protected void CustomizeUserProfile(AlfaUserProfile aProfile, Boolean bCustomize)
		{
			// A fresh design guid is registered with the application and passed as ContextArgs.
			// The query is encrypted through AlfaUrlManager before being appended to
			// DesignTest.aspx. The response then asks the client to open it in a new tab.
			String lContextArgs = AlfaGuid.New();
			AlfaWebApplication.AddDesignGuid(lContextArgs);

			String lPath = "";
			// true gives Design_RunApplication=DesignLight, false gives Runtime. For example
			// "?Design_RunApplication=Runtime&UserName=U&UserProfile=P&Locale=en-US&ContextArgs=G"
			// before encryption.
			if (bCustomize)
				lPath = "?Design_RunApplication=DesignLight";
			else
				lPath = "?Design_RunApplication=Runtime";

			lPath += "&UserName=" + App.ModelSource.User.Name;
			lPath += "&UserProfile=" + aProfile.Name;
			lPath += "&Locale=" + Thread.CurrentThread.CurrentCulture.Name;
			lPath += "&ContextArgs=" + lContextArgs;

			lPath = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(lPath);

			PresentationEvent lEvent = new PresentationEvent();
			lEvent.Type = PresentationEventType.Action;
			lEvent.SubType = ButtonOperation.OPEN_IN_NEW_TAB;
			lEvent.Arg = lPath;
			PutEventIntoResponce(lEvent);
		}

		/// <summary>
		/// Follows the same pattern as CustomizeUserProfile, but names the selector and also sets
		/// NewTab to 1 on the response event.
		/// </summary>
		protected void CustomizeSelector(AlfaSelectorDef aSelDef)
		{
			String lContextArgs = AlfaGuid.New();
			AlfaWebApplication.AddDesignGuid(lContextArgs);

			String lPath = "?Design_CustomizeSelector=" + aSelDef.Name;

			lPath += "&UserName=" + App.ModelSource.User.Name;
			lPath += "&Locale=" + Thread.CurrentThread.CurrentCulture.Name;
			lPath += "&ContextArgs=" + lContextArgs;

			lPath = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(lPath);

			PresentationEvent lEvent = new PresentationEvent();
			lEvent.Type = PresentationEventType.Action;
			lEvent.SubType = ButtonOperation.OPEN_IN_NEW_TAB;
			lEvent.Arg = lPath;
			lEvent.NewTab = 1;
			PutEventIntoResponce(lEvent);
		}

		/// <summary>
		/// Fails before any state changes when the wizard's class is missing or a step's View
		/// equals the empty string. Otherwise it switches the application to edit mode and fakes a
		/// WizardShow button for "Wizard:&lt;name&gt;". The event runs on a temporary read-only
		/// instance, and the result must be an AlfaWizard.
		/// </summary>
		protected void CustomizeWizard(AlfaWizardDef aWizardDef)
		{
			AlfaClass lClass = App.ModelSource.FindClassByName(aWizardDef.ClassName);
			if (lClass == null)
				throw new Exception(string.Format(Tr.Translate("Class '{0}' defined in wizard has not been found."), aWizardDef.ClassName));


			for (int i = 0; i < aWizardDef.Steps.Count; i++)
			{
				AlfaWizardStep lStep = aWizardDef.Steps[i];
				if (lStep.View == "")
					throw new Exception(string.Format(Tr.Translate("View not defined for Step {0}"), lStep.Name));
				
			}

			App.WebAppMode = AlfaWebAppMode.Edit;

			AlfaButton lBtn = new AlfaButton(lClass.Name);
			lBtn.Operation = ButtonOperation.WizardShow;
			lBtn.ApplyTo = "System";
			lBtn.View = "Wizard:" + aWizardDef.Name;
			lBtn.Transaction = false;


			PresentationEvent lEvent = new PresentationEvent(App, lBtn);
			lEvent.TestMode = AlfaViewTestMode.CustomizeWizard;
			lEvent.ViewScheme = null;
			lEvent.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(lClass);
			lEvent.ActionInfo.ViewMode = AppViewMode.ReadOnly;

			PresentationManager.HandleEvent(lEvent);

			IPresentationObject lPObject = PresentationManager.GetCurrentPresentationObject();
			if (lPObject == null || !(lPObject is AlfaWizard))
				throw new Exception(Tr.Translate("Cannot create wizard"));

			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// A temporary editor view is passed to the button through its Tag. The workflow mode
		/// attaches workflow info carrying the custom editor name and the view scheme. The editor
		/// and custom-editor modes switch to edit mode and turn the button into a read-only
		/// ShowDialog named "Customize". Other modes keep the Edit operation.
		/// </summary>
		protected void CustomizeEditor(AlfaViewDef aViewDef, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode, String aCustomEditor)
		{
			AlfaClass lClass = App.ModelSource.FindClassByName(aViewDef.ClassName);
			if (lClass == null)
				throw new Exception(string.Format(Tr.Translate("Class '{0}' defined in editor has not been found."), aViewDef.ClassName));

			//Create editor
			AlfaView lView = new AlfaView(App.ModelSource, "edtView");
			lView.TestMode = aMode;
			lView.Parent = App;
			lView.Activator = App;
			lView.LocalViewScheme = aViewScheme;
			lView.SetViewDef(aViewDef);
			lView.Init();

			//Create button to "process" the editor definition.
			AlfaButton lBtn = new AlfaButton(lClass.Name);
			lBtn.Operation = ButtonOperation.Edit;
			lBtn.ApplyTo = "System";
			lBtn.Tag = lView;
			lBtn.Transaction = false;

			//Process the view
			PresentationEvent lEvent = new PresentationEvent(App, lBtn);
			lEvent.ViewScheme = aViewScheme;
			lEvent.TestMode = aMode;
			lEvent.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(lClass);
			if (aMode == AlfaViewTestMode.CustomizeWFView)
			{
				lEvent.ActionInfo.WorkflowInfo = new AlfaWorkflowInfo();
				lEvent.ActionInfo.WorkflowInfo.CustomEditor = aCustomEditor;
				lEvent.ActionInfo.WorkflowInfo.ViewScheme = aViewScheme;
			}
			else if (aMode == AlfaViewTestMode.CustomizeEditor || aMode == AlfaViewTestMode.CustomizeCustomEditor)
			{
				App.WebAppMode = AlfaWebAppMode.Edit;
				lEvent.ActionInfo.ViewMode = AppViewMode.ReadOnly;
				lBtn.Name = "Customize";
				lBtn.Operation = ButtonOperation.ShowDialog;
				lEvent.ActionInfo.View = lView.Name;
			}



			PresentationManager.HandleEvent(lEvent);
			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// Opens the editor read-only in View mode through a ShowDialog button, in the
		/// CustomizeEditor test mode. It throws when the current presentation object afterwards is
		/// not an AlfaView.
		/// </summary>
		protected void TestEditor(AlfaViewDef aViewDef)
		{
			AlfaClass lClass = App.ModelSource.FindClassByName(aViewDef.ClassName);
			if (lClass == null)
			{
				throw new Exception(string.Format(Tr.Translate("Class '{0}' defined in editor has not been found."), aViewDef.ClassName));
			}

			App.WebAppMode = AlfaWebAppMode.View;


			//Create the user command button
			AlfaButton lBtn = new AlfaButton(lClass.Name);
			lBtn.Operation = ButtonOperation.ShowDialog;
			lBtn.ApplyTo = "System";
			lBtn.View = aViewDef.Name;
			lBtn.Transaction = false;

			PresentationEvent lEvent = new PresentationEvent(App, lBtn);
			lEvent.TestMode = AlfaViewTestMode.CustomizeEditor;
			lEvent.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(lClass);
			lEvent.ActionInfo.ViewMode = AppViewMode.ReadOnly;
			lEvent.TestMode = AlfaViewTestMode.CustomizeEditor;
			PresentationManager.HandleEvent(lEvent);

			IPresentationObject lObj = PresentationManager.GetCurrentPresentationObject();
			if (lObj == null || !(lObj is AlfaView))
				throw new Exception(Tr.Translate("Cannot create test editor"));

			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// Same as TestEditor, but uses the CustomizeCustomEditor test mode and its own error
		/// texts.
		/// </summary>
		protected void TestCustomEditor(AlfaViewDef aViewDef)
		{
			AlfaClass lClass = App.ModelSource.FindClassByName(aViewDef.ClassName);
			if (lClass == null)
			{
				throw new Exception(string.Format(Tr.Translate("Class '{0}' defined in custom editor has not been found."), aViewDef.ClassName));
			}

			App.WebAppMode = AlfaWebAppMode.View;


			//Create the user command button
			AlfaButton lBtn = new AlfaButton(lClass.Name);
			lBtn.Operation = ButtonOperation.ShowDialog;
			lBtn.ApplyTo = "System";
			lBtn.View = aViewDef.Name;
			lBtn.Transaction = false;

			PresentationEvent lEvent = new PresentationEvent(App, lBtn);
			lEvent.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(lClass);
			lEvent.ActionInfo.ViewMode = AppViewMode.ReadOnly;
			lEvent.TestMode = AlfaViewTestMode.CustomizeCustomEditor;
			PresentationManager.HandleEvent(lEvent);

			IPresentationObject lObj = PresentationManager.GetCurrentPresentationObject();
			if (lObj == null || !(lObj is AlfaView))
				throw new Exception(Tr.Translate("Cannot create test custom editor"));

			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// The graphic view is built from "GraphicView:&lt;name&gt;" and passed through the
		/// button's Tag. No temporary instance is created for this event.
		/// </summary>
		protected void CustomizeGraphicView(AlfaViewDef aDef, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			//Create editor
			AlfaView lView = new AlfaView(App.ModelSource, "grView");
			lView.TestMode = aMode;
			lView.Parent = App;
			lView.Activator = App;
			lView.LocalViewScheme = aViewScheme;
			lView.CreateFromString("GraphicView:" + aDef.Name);

			//Create button to "process" the editor definition.
			AlfaButton lBtn = new AlfaButton(aDef.ClassName);
			lBtn.Operation = ButtonOperation.Edit;
			lBtn.Type = AlfaButtonType.Action;
			lBtn.ApplyTo = "System";
			lBtn.Tag = lView;
			lBtn.Transaction = false;

			PresentationEvent lEvent = new PresentationEvent(App, lBtn);
			lEvent.ViewScheme = aViewScheme;
			lEvent.TestMode = aMode;
			if (aMode == AlfaViewTestMode.CustomizeWFView)
			{
				lEvent.ActionInfo.WorkflowInfo = new AlfaWorkflowInfo();
				lEvent.ActionInfo.WorkflowInfo.ViewScheme = aViewScheme;
			}

			PresentationManager.HandleEvent(lEvent);
			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// Unlike the graphic view path, the view built from "ObjectView:&lt;name&gt;" reaches the
		/// event through TestView, and the button has no Tag.
		/// </summary>
		public void CustomizeObjectView(AlfaObjectViewDef aDef, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			//Create editor
			AlfaView lView = new AlfaView(App.ModelSource, "objView");
			lView.TestMode = aMode;
			lView.Parent = App;
			lView.Activator = App;
			lView.LocalViewScheme = aViewScheme;
			lView.CreateFromString("ObjectView:" + aDef.Name);

			//Create button to "process" the editor definition.
			AlfaButton lBtn = new AlfaButton(aDef.ClassName);
			lBtn.Operation = ButtonOperation.Edit;
			lBtn.Type = AlfaButtonType.Action;
			lBtn.ApplyTo = "System";
			lBtn.Transaction = false;

			PresentationEvent lEvent = new PresentationEvent(App, lBtn);
			lEvent.ViewScheme = aViewScheme;
			lEvent.TestMode = aMode;
			lEvent.TestView = lView;
			if (aMode == AlfaViewTestMode.CustomizeWFView)
			{
				lEvent.ActionInfo.WorkflowInfo = new AlfaWorkflowInfo();
				lEvent.ActionInfo.WorkflowInfo.ViewScheme = aViewScheme;
			}

			PresentationManager.HandleEvent(lEvent);

			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// Opens DesignTest.aspx in a new tab with Design_CustomizeObjectView, using the same guid
		/// and encryption steps as CustomizeSelector.
		/// </summary>
		protected void TestObjectView(AlfaObjectViewDef aDef)
		{
			String lContextArgs = AlfaGuid.New();
			AlfaWebApplication.AddDesignGuid(lContextArgs);

			String lPath = "?Design_CustomizeObjectView=" + aDef.Name;

			lPath += "&UserName=" + App.ModelSource.User.Name;
			lPath += "&Locale=" + Thread.CurrentThread.CurrentCulture.Name;
			lPath += "&ContextArgs=" + lContextArgs;

			lPath = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(lPath);

			PresentationEvent lEvent = new PresentationEvent();
			lEvent.Type = PresentationEventType.Action;
			lEvent.SubType = ButtonOperation.OPEN_IN_NEW_TAB;
			lEvent.Arg = lPath;
			lEvent.NewTab = 1;
			PutEventIntoResponce(lEvent);
		}

		/// <summary>
		/// Deprecated reports are rejected with the deprecation warning appended to the message.
		/// The report's resource strings are replaced only while its view is built and reset
		/// afterwards. The view then reaches the event through TestView, and the button applies to
		/// the report's class.
		/// </summary>
		protected void CustomizeReport(AlfaReport aReport, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{

			(bool, string) lDeprecation = AlfaReportManager.IsDeprecatedReport(aReport);
			bool bIsDeprecated = lDeprecation.Item1;
			string lWarning = lDeprecation.Item2;

			if (bIsDeprecated)
				throw new AlfaException(Tr.Translate("This report cannot be customized: ") + lWarning);

			//Temporary replace the resource strings with text strings that will be finally used in the presentation.
			aReport.PrepareForCustomization();

			//Create the view of Report			
			AlfaView lView = new AlfaView(App.ModelSource, "objView");
			lView.TestMode = aMode;
			lView.Parent = App;
			lView.Activator = App;
			lView.LocalViewScheme = aViewScheme;
			lView.CreateFromString("Report:" + aReport.Name);

			if (lView.ViewDef.Error != null)
				aReport.ResetAfterCustomization();

			//Reset the string references that are temporary replaced above for the needs of this call.
			aReport.ResetAfterCustomization();

			//Create button to "process" the editor definition.
			AlfaButton lBtn = new AlfaButton(aReport.ApplyToClass);
			lBtn.Operation = ButtonOperation.Edit;
			lBtn.Type = AlfaButtonType.Action;
			lBtn.ApplyTo = "System";
			lBtn.Transaction = false;



			PresentationEvent lEvent = new PresentationEvent(App, lBtn);

			lEvent.ViewScheme = aViewScheme;
			lEvent.TestMode = aMode;
			lEvent.TestView = lView;
			if (aMode == AlfaViewTestMode.CustomizeWFView)
			{
				lEvent.ActionInfo.WorkflowInfo = new AlfaWorkflowInfo();
				lEvent.ActionInfo.WorkflowInfo.ViewScheme = aViewScheme;
			}

			PresentationManager.HandleEvent(lEvent);

			HandlePresentationManagerResponse(lEvent);
		}

		/// <summary>
		/// Opens DesignTest.aspx in a new tab with Design_TestPublication, using the same guid and
		/// encryption steps as CustomizeSelector.
		/// </summary>
		protected void TestPublication(AlfaPublicationDef aPubDef)
		{
			String lContextArgs = AlfaGuid.New();
			AlfaWebApplication.AddDesignGuid(lContextArgs);

			String lPath = "?Design_TestPublication=" + aPubDef.Name;

			lPath += "&UserName=" + App.ModelSource.User.Name;
			lPath += "&Locale=" + Thread.CurrentThread.CurrentCulture.Name;
			lPath += "&ContextArgs=" + lContextArgs;

			lPath = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(lPath);

			PresentationEvent lEvent = new PresentationEvent();
			lEvent.Type = PresentationEventType.Action;
			lEvent.SubType = ButtonOperation.OPEN_IN_NEW_TAB;
			lEvent.Arg = lPath;
			lEvent.NewTab = 1;
			PutEventIntoResponce(lEvent);
		}
		#endregion
	}
}
