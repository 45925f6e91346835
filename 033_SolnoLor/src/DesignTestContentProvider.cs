/*
 * Builds the design-test page for one request: it parses an operation from the request URL's
 * query, chooses a client type for the subsession, and sends the operation's type to a matching
 * handler that builds a view on App and renders the page HTML. CreateContent first resets App and
 * PresentationManager and emits client scripts. It then does the design-test login and runs the
 * handler, and finally adds the global scripts and context-menu setup; CheckModelSourceStatus
 * always runs in its finally block. All handlers share state on App (current view, WebAppMode,
 * TestMode, Globals) and on PresentationManager. Most handlers catch their own exceptions, render
 * the page and show the error through HandleException.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;

using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;
using PrideRen.Html;
using TelbeVo.AjaxReflection;
using SolnoLor.Common;

namespace SolnoLor
{
	public class DesignTestContentProvider : ApplicationContentProvider
	{
		/// <summary>
		/// Passes the request context and session state unchanged to the base content provider.
		/// </summary>
		public DesignTestContentProvider(QuanoLix.IAlfaRequestContext aContext, QuanoLix.IAlfaSessionState aSessionState)
			: base(aContext, aSessionState)
		{
		}

		/// <summary>
		/// Initializes a subsession.
		/// </summary>
		/// <param name="aSubSessionId">
		/// The subsession identifier.
		/// </param>
		/// <param name="aNewTab">
		/// New tab.
		/// </param>
		/// <param name="aNewGuid">
		/// New GUID.
		/// </param>
		/// <param name="anUrl">
		/// An URL.
		/// </param>
		protected override void InitSubsessionInternal(string aSubSessionId, int aNewTab, string aNewGuid, string anUrl)
		{
			// The client type is only chosen when the session holds a subsession manager;
			// otherwise the base initialization runs with the current appClientType.
			SubSessionManager subsessionManager = SubSessionManager.GetFromSession(session);
			if (subsessionManager != null)
			{
				// Locks on the shared manager so concurrent requests for the same session can't
				// interleave the subsession lookup with the client-type choice.
				lock (subsessionManager)
				{
					// GetOperation runs before the id check, so a non-empty URL whose query lacks
					// the expected prefix throws even when aSubSessionId is empty.
					AlfaHtmlOperation oper = GetOperation(anUrl);

					// An empty subsession id leaves appClientType unchanged.
					if (!string.IsNullOrEmpty(aSubSessionId))
					{
						SubSession subsession = subsessionManager.FindSubSession(aSubSessionId);
						// An unknown id with a non-blank URL is treated as a new subsession: a
						// Design_RunApplication operation gets Standard, any other operation gets
						// Design. An unknown id with a blank URL sets nothing.
						if (subsession == null && !string.IsNullOrWhiteSpace(anUrl))
						{
							//New session
							if (oper.Type == PresentationEventType.Design_RunApplication)
								this.appClientType = AppClientType.Standard;
							else
								this.appClientType = AppClientType.Design;
						}
						else if (subsession != null)
						{
							// An existing subsession keeps its stored client type unless the
							// operation is Design_RunApplication. For example, a stored Design
							// type combined with a Design_RunApplication URL becomes Standard.
							if (oper.Type == PresentationEventType.Design_RunApplication)
								this.appClientType = AppClientType.Standard;
							else
								this.appClientType = subsession.AppClientType;
						}
					}
				}
			}

            // Runs after the choice above, so any use of appClientType during base initialization
            // sees the value picked here.
            base.InitSubsessionInternal(aSubSessionId, aNewTab, aNewGuid, anUrl);
        }
        /// <summary>
        /// Get an operation.
        /// </summary>
        /// <param name="anUrl">
        /// An URL.
        /// </param>
        /// <returns>
        /// The operation.
        /// </returns>
        private AlfaHtmlOperation GetOperation(string anUrl)
		{
			AlfaHtmlOperation oper = new AlfaHtmlOperation();
			// new Uri needs an absolute URL; a relative or malformed one throws UriFormatException
			// before the prefix check is reached.
			if (!string.IsNullOrEmpty(anUrl))
			{
				//Parse current url(requested via ajax because of the different domains)
				Uri uri = new Uri(anUrl);
				// Uri.Query includes the leading '?', so the parameter must come first in the
				// query; a query such as '?x=1&alfa_param=...' is rejected with the translated
				// message.
				string prefix = "?alfa_param=";
				if (!uri.Query.StartsWith(prefix))
					throw new AlfaException(Tr.Translate("Close all Design Pages and try again to open Page from Expand"));
				// The whole query, prefix included, is handed to Parse together with the model
				// source.
				oper.Parse(uri.Query, App.ModelSource);
			}
			// An empty URL returns a fresh operation that was never parsed. Callers then compare
			// its Type against Design_RunApplication and fall through to the Design or stored
			// client type.
			return oper;
		}
		
		/// <summary>
		/// Determines whether [login required] [the specified bm].
		/// </summary>
		/// <param name="bm">The bm.</param>
		/// <returns>
		///   <c>true</c> if [login required] [the specified bm]; otherwise, <c>false</c>.
		/// </returns>
		public override bool LoginRequired(AppBookMark bm)
		{
			// Always false for design tests; the user is instead logged in by
			// LoginUserForDesignTest inside CreateContent.
			return false;
		}

        /// <summary>
        /// The order of steps matters here. State is reset before any handler runs, so each handler
        /// starts with no current view. The AJAX mapping and test-mode scripts are emitted before
        /// the handler's output. Global scripts are added after the handler and then moved to the
        /// top.
        /// </summary>
        public override void CreateContent()
        {
			try
			{
				// Cleared first, so the flag is false even if a later step throws.
				subSession.FirstAccess = false;

				//Clear all current objects
				App.Reset();
				PresentationManager.Clear();

				//Client-Server
				string js = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(DesignTestContentProvider));
				// Emits the client script that maps this provider type for AJAX calls, ahead of
				// any handler content.
				AddContentObject("", null, js);

				//Test for TEST mode
				js = "window.testMode = 'true'";
				// The client-side flag is the string 'true', not a boolean.
				AddContentObject("", null, js);

				//Name of page
				string url = args.GetAttribute("url");

				//Parse current url(requested via ajax because of the different domains)
				Uri uri = new Uri(url);
				// Same prefix check as GetOperation, but the URL comes from the request's "url"
				// attribute. There is no catch here, so a missing, relative or badly prefixed URL
				// leaves CreateContent after the finally block has run.
				string prefix = "?alfa_param=";
				if (!uri.Query.StartsWith(prefix))
					throw new AlfaException(Tr.Translate("Close all Design Pages and try again to open Page from Expand"));
				AlfaHtmlOperation oper = new AlfaHtmlOperation();
				oper.Parse(uri.Query, App.ModelSource);
				// The login happens before dispatch, since LoginRequired returns false for this
				// provider.
				LoginUserForDesignTest(oper);
				// Expand test mode is switched on only for the Design client type. The Standard
				// type, which InitSubsessionInternal sets for Design_RunApplication, leaves it as
				// it was.
				if (subSession.AppClientType == AppClientType.Design)
					App.ModelSource.ExpandManager.TestMode = true;

				// Uses App as the sender when the operation has no SenderID or when no object
				// matches that id.
				IPresentationObject sender = null;
				if (!string.IsNullOrEmpty(oper.SenderID))
					sender = FindSenderByID(oper.SenderID);
				if (sender == null)
					sender = App;

				// Most cases set WebAppMode before calling the handler, so rendering uses the
				// mode, and set App.TestMode afterwards. Design_RunExpand and
				// Design_StartAssistant leave WebAppMode as it is after App.Reset.
				// Design_CustomizeWFView does nothing.
				switch (oper.Type)
				{
					case PresentationEventType.Design_CustomizeEditor:
						App.WebAppMode = AlfaWebAppMode.Full; //Always Web mode in Editors
						CustomizeEditor(oper, null, AlfaViewTestMode.CustomizeEditor, "");
						App.TestMode = AlfaViewTestMode.CustomizeEditor;
						break;
					case PresentationEventType.Design_CustomizeCustomEditor:
						App.WebAppMode = AlfaWebAppMode.Full; //Always Web mode in Editors
						CustomizeEditor(oper, null, AlfaViewTestMode.CustomizeCustomEditor, "");
						App.TestMode = AlfaViewTestMode.CustomizeCustomEditor;
						break;
					case PresentationEventType.Design_CustomizeGraphicView:
						App.WebAppMode = AlfaWebAppMode.Full;  //Always Web mode in Graphic/Class navigators
						CustomizeGraphicView(oper, null, AlfaViewTestMode.CustomizeGraphicView);
						App.TestMode = AlfaViewTestMode.CustomizeGraphicView;
						break;
					case PresentationEventType.Design_CustomizeClassNavigator:
						App.WebAppMode = AlfaWebAppMode.Full;  //Always Web mode in Graphic/Class navigators
						// Unlike the other customize cases, the class navigator runs with test
						// mode None, both in the call and on App.
						CustomizeClassNavigator(oper, null, AlfaViewTestMode.None);
						App.TestMode = AlfaViewTestMode.None;
						break;
					case PresentationEventType.Design_CustomizeObjectView:
						App.WebAppMode = AlfaWebAppMode.Full;
						CustomizeObjectView(oper, null, AlfaViewTestMode.CustomizeObjectView);
						App.TestMode = AlfaViewTestMode.CustomizeObjectView;
						break;
					case PresentationEventType.Design_CustomizeSelector:
						// Selector and wizard tests use Design mode, while editors, views and
						// reports use Full.
						App.WebAppMode = AlfaWebAppMode.Design; //Always Design mode in Selector test
						CustomizeSelector(oper);
						App.TestMode = AlfaViewTestMode.CustomizeSelector;
						break;
					case PresentationEventType.Design_CustomizeReport:
						App.WebAppMode = AlfaWebAppMode.Full;    //Always Web mode in Reports
						CustomizeReport(oper, null, AlfaViewTestMode.CustomizeReport);
						App.TestMode = AlfaViewTestMode.CustomizeReport;
						break;
					case PresentationEventType.Design_CustomizeWizard:
						App.WebAppMode = AlfaWebAppMode.Design; // Always Design mode in wizards test
						CustomizeWizard(oper, null, AlfaViewTestMode.CustomizeWizard);
						App.TestMode = AlfaViewTestMode.CustomizeWizard;
						break;
					case PresentationEventType.Design_RunApplication:
						// The exact, case-sensitive target "Runtime" selects Full; any other
						// target, null included, selects Design.
						if(oper.Target == "Runtime")
							App.WebAppMode = AlfaWebAppMode.Full;    // Web mode in Run
						else
							App.WebAppMode =AlfaWebAppMode.Design;    // Design mode in Design
						RunApplication(oper);
						break;
					case PresentationEventType.Design_TestPublication:
						App.WebAppMode = AlfaWebAppMode.Full;
						// The operation's Target is used as the publication name.
						TestPublication(oper.Target);
						break;
					case PresentationEventType.Design_RunExpand:
						RunExpand(oper);
						break;
					case PresentationEventType.Design_StartAssistant:
						StartAssistant(oper);
						break;
					case PresentationEventType.Design_CustomizeWFView:
						break;
				}
				//Add global javascript
				ContentObject glbObject = AddContentObject("", null, ControlRenderingHelper.GetGlobalScripts());

				// Global scripts are created after the handler's content, then moved to the front
				// so they come before it.
				MoveContentObjectTop(glbObject);

				AddGlobalInitScript();

				// bug 26604
				string content = "window._ctxmnhnd = new ContextMenuHandler(\"_ctxmnhnd\");" + Environment.NewLine;
				// Builds three script lines: the handler object is created first, then its two
				// menu captions are assigned from translated text.
				content += "window._ctxmnhnd.ntMenu = \"" + Tr.Translate("Open Link in New Tab...\"") + Environment.NewLine;
				content += "window._ctxmnhnd.nwMenu = \"" + Tr.Translate("Open Link in New Window...\"") + Environment.NewLine;

				AddContentObject("", null, content);
			}
			finally
			{
				//Check is modelsource have any message to user
				CheckModelSourceStatus();
			}
		}

		/// <summary>
		/// Creates the single page html.
		/// </summary>
		public override void CreatePageHtml()
		{
			// Rebuilds the whole page from App.CurrentView. Handlers call this after setting a
			// view, and error paths call it before HandleException so that a page is rendered even
			// when the handler fails.
			AddUserDependentInfo();
			GenericControl root = CreatePageRootDiv();
			root.Style["position"] = "absolute";
			root.Style["width"] = "100%";
			root.Style["height"] = "100%";
			// fixes the issue with firefox and height 100% of base containers
			root.Style["overflow"] = "hidden";

			ContentProvider.AddAriaControlDescriptions(root);

			// The toolbar is built first, because its height positions the view panel below.
			CreateMainToolBar(root, false);

			ViewPanel tabCont;

			// With no current view, as after RunApplication or a failed lookup, the page holds
			// only the toolbar and the helper controls below.
			if (App.CurrentView != null)
			{
				//Create Tab/View
				tabCont = new ViewPanel(this, App.CurrentView);
				root.Controls.Add(tabCont);
				tabCont.CreateContent(true);
				tabCont.Style["position"] = "absolute";
				// Places the panel 10px below the toolbar; for example, a toolbar height of 40
				// gives top "50px". The invariant culture keeps the number in plain digits for
				// CSS.
				int topHeight = MainToolbar.GetHeight(this) + 10;
				tabCont.Style["top"] = topHeight.ToString(CultureInfo.InvariantCulture) + "px";
				tabCont.Style["left"] = "0px";
				tabCont.Style["right"] = "0px";
				tabCont.Style["bottom"] = "0px";
			}

			//Place hidden Object Navigator on the page
			ObjectNavigator objNav = new ObjectNavigator(this);
			// The navigator and the helper controls below are always added, whether or not a view
			// panel exists.
			root.Controls.Add(objNav);

			//place StereotypeSelector
			StereotypeSelector sSel = new StereotypeSelector(this);
			root.Controls.Add(sSel);

			LeadLanguageSelector sLangSel = new LeadLanguageSelector(this);
			root.Controls.Add(sLangSel);

			ShieldControl sc = new ShieldControl(this);
			root.Controls.Add(sc);

			GenericControl linkHelperControl = new LinkHelper(this);
			root.Controls.Add(linkHelperControl);

			TimeoutWarningOverlay toOverlay = new TimeoutWarningOverlay();
			root.Controls.Add(toOverlay);

			// Attached last, after every child control has been added to the root.
			AddRootDiv(root, true);
		}

        protected override void HandleException(Exception ex)
        {
            // The error is logged before any message is built. If logging gave the error state a
            // Guid, the error manager's text is shown; otherwise the message is built from the
            // exception itself.
            ErrorState errorState = new ErrorState(ex);
            AlfaErrorManager.LogError(errorState);
            EventMessage mes = null;
            if (!String.IsNullOrEmpty(errorState.Guid))
            {
                string errorTxt = AlfaErrorManager.GetErrorText(errorState);
                mes = new EventMessage(errorTxt, MessageType.Error, MessageBoxButtons.OK);
            }
            else
            {
                mes = new EventMessage(ex);

            }
            MessageForm form = MessageForm.Create(this, mes, null);

            // An AlfaSolutionException closes only the message, while any other exception closes
            // all pages. For example, StartAssistant's "Assistant is not defined" keeps the page
            // open, but its "Class {0} has not been found" (an AlfaException) closes everything.
            if (ex is AlfaSolutionException)
                form.CloseEvent =PresentationEventType.Message_Close;
            else
                form.CloseEvent = PresentationEventType.ClosePageAll;
        }

		/// <summary>
		/// Customizes the editor.
		/// </summary>
		/// <param name="anOper">Oper object</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">Editor mode</param>
		/// <param name="aCustomEditor">Custom editor</param>
		protected void CustomizeEditor(AlfaHtmlOperation anOper, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode,string aCustomEditor)
		{
			//Refresh page (display activation message)
			CreatePageHtml();

			// The page render above sits outside this try, so an exception from it does not reach
			// HandleException.
			try
			{
				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No editor name has been provided."));
				}
				AlfaViewManager viewManager = App.ModelSource.ViewManager;
				AlfaViewDef viewDef = null;
				// CustomizeEditor and CustomizeWFView look up edit view definitions.
				// CustomizeCustomEditor looks up custom editor definitions and forces Full mode.
				// Any other mode leaves viewDef null and ends in the "not found" error.
				if (aMode == AlfaViewTestMode.CustomizeEditor || aMode== AlfaViewTestMode.CustomizeWFView)
					viewDef = viewManager.GetEditViewDef(anOper.Target);
				else if (aMode == AlfaViewTestMode.CustomizeCustomEditor)
				{
					viewDef = viewManager.GetCustomEditorDef(anOper.Target);
					App.WebAppMode = AlfaWebAppMode.Full;
				}

				if (viewDef == null)
					throw new Exception(string.Format(Tr.Translate("Editor '{0}' has not been found."), anOper.Target));

				// determine object class from the view
				AlfaClass objClass = App.ModelSource.FindClassByName(viewDef.ClassName);

				if (objClass == null)
				{
					throw new Exception(string.Format(Tr.Translate("Class '{0}' defined in editor has not been found."),
												viewDef.ClassName));
				}

				// A non-transactional Edit button applied to "System" with the found view, run
				// below on a temporary instance of the view's class.
				AlfaButton btn = new AlfaButton(objClass.Name)
				{
					Operation = ButtonOperation.Edit,
					ApplyTo = "System",
					View = viewDef.Name,
					Transaction = false
				};

				PresentationEvent evnt = new PresentationEvent(App, btn)
				{
					ViewScheme = aViewScheme,
					TestMode = aMode
				};
				evnt.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(objClass);
				// Workflow info is attached only in workflow-step mode, carrying the step's custom
				// editor and view scheme.
				if (aMode == AlfaViewTestMode.CustomizeWFView)
				{
					evnt.ActionInfo.WorkflowInfo = new AlfaWorkflowInfo();
					evnt.ActionInfo.WorkflowInfo.CustomEditor = aCustomEditor;
					evnt.ActionInfo.WorkflowInfo.ViewScheme = aViewScheme;
				}

				PresentationManager.HandleEvent(evnt);

				// Handling the event must leave an AlfaView as the current presentation object;
				// otherwise the response is not processed and an error is raised.
				IPresentationObject currentPO = PresentationManager.GetCurrentPresentationObject();
				if (currentPO == null || !(currentPO is AlfaView))
					throw new Exception(Tr.Translate("Cannot create test editor"));

				HandlePresentationManagerResponse(evnt);
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the wizard.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">Wizard mode.</param>
		protected void CustomizeWizard(AlfaHtmlOperation anOper, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			//Refresh page (display activation message)
			CreatePageHtml();

			try
			{
				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No wizard name has been provided."));
				}
				AlfaViewManager viewManager = App.ModelSource.ViewManager;
				AlfaWizardDef wizardDef = viewManager.GetWizardDef(anOper.Target);

				if (wizardDef == null)
					throw new Exception(string.Format(Tr.Translate("Wizard '{0}' has not been found."), anOper.Target));

				// determine object class from the view
				AlfaClass objClass = App.ModelSource.FindClassByName(wizardDef.ClassName);

				if (objClass == null)
					throw new Exception(string.Format(Tr.Translate("Class '{0}' defined in wizard has not been found."), wizardDef.ClassName));
				// Every step must name a view; only an empty-string View is rejected.
				for (int i = 0; i < wizardDef.Steps.Count; i++)
				{
					AlfaWizardStep step = wizardDef.Steps[i];
					if (step.View == "")
						throw new Exception(string.Format(Tr.Translate("View not defined for Step {0}"), step.Name));
				}
				AlfaButton btn = new AlfaButton(objClass.Name);
				btn.Operation = ButtonOperation.WizardShow;
				btn.ApplyTo = "System";
				// The "Wizard:" prefix marks the view string as a wizard definition name.
				btn.View = "Wizard:" + wizardDef.Name;
				btn.Transaction = false;

				PresentationEvent evnt = new PresentationEvent(App, btn);
				evnt.TestMode = AlfaViewTestMode.CustomizeWizard;
				evnt.ViewScheme = null;
				evnt.ActionInfo.Instance = App.ModelSource.CreateTmpInstance(objClass);
				// The wizard is opened in Edit view mode on a temporary instance of the wizard's
				// class.
				evnt.ActionInfo.ViewMode = AppViewMode.Edit;
				PresentationManager.HandleEvent(evnt);

				IPresentationObject currentPO = PresentationManager.GetCurrentPresentationObject();
				// Success requires the current presentation object to be an AlfaWizard.
				if (currentPO == null || !(currentPO is AlfaWizard))
					throw new Exception(Tr.Translate("Cannot create wizard"));
				HandlePresentationManagerResponse(evnt);
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the report.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeReport(AlfaHtmlOperation anOper, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			try
			{
				//Clear all presentation mgr containers
				App.Reset();
				PresentationManager.Clear();

				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No report name has been provided."));
				}

				AlfaReport obj = App.ModelSource.ReportManager.GetReport(anOper.Target);
				if (obj == null)
					throw new Exception(string.Format(Tr.Translate("Report '{0}' has not been found."), anOper.Target));

				// The report is prepared for customization before the view is built from it.
				obj.PrepareForCustomization();

				AlfaView objView = new AlfaView(App.ModelSource, "objView");
				objView.TestMode = aMode;
				objView.Parent = App;
				objView.Activator = App;
				objView.LocalViewScheme = aViewScheme;
				objView.ExternalValueHash = anOper.ExternalValueHash;//CR92170
				// The view is built from the "Report:" prefix plus the report name and then made
				// the current view, so the CreatePageHtml call below renders it.
				objView.CreateFromString("Report:" + obj.Name);
				App.SetCurrentView(objView);

				CreatePageHtml();
			}
			catch (Exception e)
			{
				// On failure the page is rendered first and the error shown after it.
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the class navigator.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeClassNavigator(AlfaHtmlOperation anOper, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			try
			{
				//Clear all presentation mgr containers
				App.Reset();
				PresentationManager.Clear();

				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No view name has been provided."));
				}
				AlfaViewManager viewManager = App.ModelSource.ViewManager;
				AlfaViewDef viewDef = viewManager.GetGraphicViewDef(anOper.Target);

				if (viewDef == null)
					throw new Exception(string.Format(Tr.Translate("View '{0}' has not been found."), anOper.Target));
				
				// Passes the operation's external value hash on to the view; then renders the
				// page.
				CustomizeClassNavigator(viewDef, aViewScheme, aMode, anOper.ExternalValueHash);//CR92170
				CreatePageHtml();
			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the graphic view.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeGraphicView(AlfaHtmlOperation anOper, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			try
			{
				//Clear all presentation mgr containers
				App.Reset();
				PresentationManager.Clear();

				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No view name has been provided."));
				}
				AlfaViewManager viewManager = App.ModelSource.ViewManager;
				AlfaViewDef viewDef = viewManager.GetGraphicViewDef(anOper.Target);

				if (viewDef == null)
					throw new Exception(string.Format(Tr.Translate("View '{0}' has not been found."), anOper.Target));


				// Both this graphic view and the class navigator look up their definitions with
				// GetGraphicViewDef.
				CustomizeGraphicView(viewDef, aViewScheme, aMode);


			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the object view.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeObjectView(AlfaHtmlOperation anOper, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			try
			{
				//Clear all presentation mgr containers
				App.Reset();
				PresentationManager.Clear();

				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No object view name has been provided."));
				}
				AlfaViewManager viewManager = App.ModelSource.ViewManager;
				AlfaObjectViewDef viewDef = viewManager.GetObjectViewDef(anOper.Target);

				if (viewDef == null)
					throw new Exception(string.Format(Tr.Translate("Object view '{0}' has not been found."), anOper.Target));

				CustomizeObjectView(viewDef, aViewScheme, aMode);
			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the selector.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		protected void CustomizeSelector(AlfaHtmlOperation anOper)
		{
			try
			{
				if (string.IsNullOrEmpty(anOper.Target))
				{
					throw new Exception(Tr.Translate("No selector name has been provided."));
				}
				AlfaViewManager viewManager = App.ModelSource.ViewManager;
				AlfaSelectorDef selDef = viewManager.GetSelectorDef(anOper.Target);

				if (selDef == null)
					throw new Exception(string.Format(Tr.Translate("Selector '{0}' has not been found."), anOper.Target));

				// Starts from the default selector view definition and gives it a fresh GUID name;
				// context saving is on and rights checking is off.
				AlfaViewDef viewDef = AlfaSelectorDef.CreateDefaultSelectorViewDef();
				viewDef.Name = AlfaGuid.New();
				viewDef.SaveContext = true;
				viewDef.CheckRights = false;

				AlfaView selectorView = new AlfaView(App.ModelSource, viewDef, "Selector");
				selectorView.TestMode = AlfaViewTestMode.CustomizeSelector;
				selectorView.ShowDeveloperInfo = false;
				selectorView.SelectorInfo = new AlfaSelectorInfo();
				selectorView.SelectorInfo.SelectorDef = selDef;
				selectorView.SelectorInfo.Caption = selDef.Caption;
				// The classes offered for selection come from the selector definition.
				selectorView.SelectorInfo.SelectableClasses.Set(selDef.ClassNames);
				// Unlike the other test views, the selector has no activator; Init runs before it
				// becomes the current view.
				selectorView.Activator = null;
				selectorView.Init();
				App.SetCurrentView(selectorView);
				CreatePageHtml();
				
			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}
		
		/// <summary>
		/// Customizes the WF view.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		protected void CustomizeWFView(AlfaHtmlOperation anOper)
		{
			if (string.IsNullOrEmpty(anOper.Target))
			{
				throw new Exception(Tr.Translate("No workflow name has been provided."));
			}
			AlfaViewManager viewManager = App.ModelSource.ViewManager;
			// The target must be "workflow|step", for example "Flow1|Step1" gives tok[0]="Flow1"
			// and tok[1]="Step1"; any other piece count returns without rendering or error.
			AlfaStrArray tok = new AlfaStrArray(anOper.Target, '|');
			if (tok.Count != 2) return;

			// These lookups sit outside the try, so their exceptions propagate to the caller.
			AlfaWorkflowTemplate wTemplate = App.ModelSource.WorkflowManager.GetWorkflowTemplate(tok[0]);
			AlfaWorkflowStepTemplate sTemplate = wTemplate.StepTemplates.FindByName(tok[1]);
			try
			{
				// Each step type is turned into a parsed operation for the matching handler, which
				// then receives the step's view scheme; step types not listed do nothing.
				switch (sTemplate.Type)
				{
					case AlfaWorkflowStepTemplate.Types.Editor:
						AlfaHtmlOperation oper = new AlfaHtmlOperation();
						// Built as a query string naming the design event and the step's view,
						// then parsed like a request query; there is no "?alfa_param=" prefix on
						// this path.
						oper.Parse("?Design_CustomizeEditor=" + sTemplate.View, App.ModelSource);
						// Workflow mode makes CustomizeEditor use the edit view definition and
						// attach the step's custom editor.
						CustomizeEditor(oper, sTemplate.ViewScheme, AlfaViewTestMode.CustomizeWFView, sTemplate.CustomEditor);
						break;
					case AlfaWorkflowStepTemplate.Types.GraphicView:
						AlfaHtmlOperation gOper = new AlfaHtmlOperation();
						gOper.Parse("?Design_CustomizeGraphicView=" + sTemplate.View, App.ModelSource);
						CustomizeGraphicView(gOper, sTemplate.ViewScheme,AlfaViewTestMode.CustomizeWFView);
						break;
					case AlfaWorkflowStepTemplate.Types.Report:
						AlfaHtmlOperation rOper = new AlfaHtmlOperation();
						rOper.Parse("?Design_CustomizeReport=" + sTemplate.View, App.ModelSource);
						CustomizeReport(rOper, sTemplate.ViewScheme, AlfaViewTestMode.CustomizeWFView);
						break;
					case AlfaWorkflowStepTemplate.Types.Navigate:
						AlfaHtmlOperation oOper = new AlfaHtmlOperation();
						oOper.Parse("?Design_CustomizeObjectView=" + sTemplate.View, App.ModelSource);
						CustomizeObjectView(oOper, sTemplate.ViewScheme, AlfaViewTestMode.CustomizeWFView);
						break;
				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}
		/// <summary>
		/// Runs the application.
		/// </summary>
		/// <param name="anOper">The an oper.</param>
		protected void RunApplication(AlfaHtmlOperation anOper)
		{
			try
			{
				// No view is built here; an Action/Run event that points at "Home.aspx" is placed
				// in the response for the client to act on.
				PresentationEvent evnt = new PresentationEvent();
				evnt.Type = PresentationEventType.Action;
				evnt.SubType = ButtonOperation.Run;
				evnt.Arg = "Home.aspx";
				PutEventIntoResponce(evnt);

			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Runs the expand.
		/// </summary>
		/// <param name="anOper">The an oper.</param>
		protected void RunExpand(AlfaHtmlOperation anOper)
		{
			try
			{
				// Same as RunApplication but points at "Expand.aspx".
				PresentationEvent evnt = new PresentationEvent();
				evnt.Type = PresentationEventType.Action;
				evnt.SubType = ButtonOperation.Run;
				evnt.Arg = "Expand.aspx";
				PutEventIntoResponce(evnt);

			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Customizes the graphic view.
		/// </summary>
		/// <param name="aViewDef">The view def.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeGraphicView(AlfaViewDef aViewDef, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			// Uses the same steps as the class navigator overload, except that no external value
			// hash is set.
			AlfaView graphicView = new AlfaView(App.ModelSource, "objView");
			graphicView.TestMode =aMode;
			graphicView.Parent = App;
			graphicView.Activator = App;
			graphicView.LocalViewScheme = aViewScheme;
			// Both overloads build the view from the "GraphicView:" prefix plus the definition
			// name.
			graphicView.CreateFromString("GraphicView:" + aViewDef.Name);
			App.SetCurrentView(graphicView);
		}

		/// <summary>
		/// Customizes the class navigator.
		/// </summary>
		/// <param name="aViewDef">The view def.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeClassNavigator(AlfaViewDef aViewDef, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode,AlfaHashTable extValueHash=null)
        {
			AlfaView graphicView = new AlfaView(App.ModelSource, "objView");
			graphicView.TestMode = aMode;
			graphicView.Parent = App;
			graphicView.Activator = App;
			graphicView.LocalViewScheme = aViewScheme;
			graphicView.ExternalValueHash = extValueHash; //CR92170
			graphicView.CreateFromString("GraphicView:" + aViewDef.Name);
			App.SetCurrentView(graphicView);
		}

		/// <summary>
		/// Customizes the object view.
		/// </summary>
		/// <param name="aViewDef">The view def.</param>
		/// <param name="aViewScheme">The view scheme.</param>
		/// <param name="aMode">The mode.</param>
		protected void CustomizeObjectView(AlfaObjectViewDef aViewDef, AlfaViewScheme aViewScheme, AlfaViewTestMode aMode)
		{
			// The base reference stays Empty when the view's class is unknown or has no records.
			AlfaReference aRef = AlfaReference.Empty;

			// determine object class from the view
			AlfaClass objClass = App.ModelSource.FindClassByName(aViewDef.ClassName);

			if (objClass != null)
			{
				// Queries the class's REFSTR column capped at one record; the first row's
				// reference becomes the object the view shows.
				AlfaSql sql = new AlfaSql(objClass.Name, "REFSTR");
				sql.MaxRecCount = 1;

				AlfaDataSet aDs = App.ModelSource.GetDataSet(sql);
				if (!AlfaDataSet.IsNullOrEmpty(aDs))
				{
					aRef = aDs[0].Reference;
				}
			}

			AlfaView objView = new AlfaView(App.ModelSource, "objView");
			objView.TestMode = aMode;
			objView.Parent = App;
			objView.Activator = App;
			objView.SetBaseReference(aRef);
			objView.LocalViewScheme = aViewScheme;
			objView.CreateFromString("ObjectView:" + aViewDef.Name);
			App.SetCurrentView(objView);
		}
		
		/// <summary>
		/// Tests the publication.
		/// </summary>
		/// <param name="aPubName">Name of a pub.</param>
		protected void TestPublication(string aPubName)
		{
			try
			{
				//Clear all presentation mgr containers
				App.Reset();
				PresentationManager.Clear();

				AlfaView graphicView = new AlfaView(App.ModelSource, "graphicView");
				graphicView.Parent = App;
				graphicView.Activator = App;
				// The publication name reaches the system graphic view through the view's Globals
				// under "Publication".
				graphicView.Globals["Publication"] = aPubName;
				graphicView.CreateFromString("GraphicView:SYS_TestPublication");
				App.SetCurrentView(graphicView);
				CreatePageHtml();
			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}

		/// <summary>
		/// Starts the assistant.
		/// </summary>
		/// <param name="anOper">The oper.</param>
		protected void StartAssistant(AlfaHtmlOperation anOper)
		{
			try
			{
				// The page is rendered first, so an early return on a malformed target still
				// leaves a page with no error message.
				CreatePageHtml();
				// The target must be "kind|name"; the kind selects the manager that supplies the
				// assistant owner.
				AlfaStrArray strArray = new AlfaStrArray(anOper.Target, '|');
				if (strArray.Count != 2)
					return;
				string objKind = strArray[0];
				string objName = strArray[1];
				IAssistantOwner owner = null;
				
				switch (objKind)
				{
					case "XmlObject":
						owner = this.App.ModelSource.ViewManager.GetXmlObjectDef(objName);
						break;
					case "ADIFScheme":
						owner = ADIF_SchemeManager.ReadScheme(App.ModelSource.Context, objName);
						break;
					case "Report":
						owner = this.App.ModelSource.ReportManager.GetReport(objName);
						break;
					case "OASResourceBundleSet":
					// Both kinds are looked up as resource bundle info.
					case "ResourceBundleSetGrid":
						owner = this.App.ModelSource.ResourceBundleManager.GetResourceBundleInfo(objName);
						break;
				}

				// An unknown kind leaves owner null and ends here.
				if (owner == null)
					throw new AlfaSolutionException(String.Format(Tr.Translate("The assistant owner {0} is not defined."), objName));
				if (string.IsNullOrWhiteSpace(owner.Assistant))
					throw new AlfaSolutionException(Tr.Translate("Assistant is not defined"));

				AlfaAssistantManager assistantManager = new AlfaAssistantManager(this.App.ModelSource);
				// Assistants are read from the database on every call, then found by the owner's
				// assistant name.
				assistantManager.ReadFromDatabase();
				AlfaAssistant assistant = assistantManager.Assistans.FindByName(owner.Assistant);
				if (assistant == null)
					throw new AlfaSolutionException(String.Format(Tr.Translate("The {0} assistant has not been found."), owner.Assistant));

				switch (assistant.ViewType)
				{
					// Editor assistants start a non-transactional Edit on a temporary instance of
					// the view's class.
					case AlfaAssistant.ViewTypes.Editor:
						AlfaViewDef viewDef = this.App.ModelSource.ViewManager.GetEditViewDef(assistant.View);
						if (viewDef == null)
							throw new AlfaSolutionException(String.Format(Tr.Translate("Assistant {0} with the view {1} has not been found."), 
							assistant.Name, assistant.ViewType.ToString() + ":" + assistant.View));
						
						AlfaClass objClass = App.ModelSource.FindClassByName(viewDef.ClassName);
						if (objClass == null)
							throw new AlfaCore.AlfaException(String.Format(Tr.Translate("Class {0} has not been found."), viewDef.ClassName));

						AlfaButton btn = new AlfaButton();
						btn.Name = "btnStartAssistant";
						btn.Operation = ButtonOperation.Edit;
						btn.Transaction = false;

						PresentationEvent evnt = new PresentationEvent(this.App, btn);
						evnt.Type = PresentationEventType.Action;
						evnt.SubType = ButtonOperation.Edit;
						AlfaInstance instance = this.App.ModelSource.CreateTmpInstance(objClass);
						evnt.ActionInfo.Instance = instance;
						evnt.ActionInfo.View = assistant.View;
						// NextOperation tells the presentation manager to start the assistant
						// after the edit opens.
						evnt.ActionInfo.NextOperation = ButtonOperation.StartAssistant;
						// The owner is stored in App.Globals under "ASSISTANT_OWNER" before the
						// event is handled, so it is available while the event is handled.
						App.Globals["ASSISTANT_OWNER"] = owner;
						PresentationManager.HandleEvent(evnt);
						HandlePresentationManagerResponse(evnt);
						break;
					case AlfaAssistant.ViewTypes.Wizard:
						AlfaWizardDef wizardDef = this.App.ModelSource.ViewManager.GetWizardDef(assistant.View);
						if (wizardDef == null)
							throw new AlfaSolutionException(String.Format(Tr.Translate("Assistant {0} with the view {1} has not been found."),
								assistant.Name, assistant.ViewType.ToString() + ":" + assistant.View));
						AlfaClass wObjClass = App.ModelSource.FindClassByName(wizardDef.ClassName);
						if (wObjClass == null)
							throw new AlfaCore.AlfaException(String.Format(Tr.Translate("Class {0} has not been found."), wizardDef.ClassName));

						AlfaButton wBtn = new AlfaButton();
						wBtn.Name = "btnStartAssistant";
						wBtn.Operation = ButtonOperation.WizardShow;
						// Unlike the editor path, the wizard assistant runs with a transaction.
						wBtn.Transaction = true;

						PresentationEvent wEvnt = new PresentationEvent(this.App, wBtn);
						wEvnt.Type = PresentationEventType.Action;
						wEvnt.SubType = ButtonOperation.WizardShow;
						AlfaInstance wInstance = this.App.ModelSource.CreateTmpInstance(wObjClass);
						wEvnt.ActionInfo.Instance = wInstance;
						wEvnt.ActionInfo.View = "Wizard:" + assistant.View;
						wEvnt.ActionInfo.NextOperation = ButtonOperation.StartAssistant;
						App.Globals["ASSISTANT_OWNER"] = owner;
						PresentationManager.HandleEvent(wEvnt);
						HandlePresentationManagerResponse(wEvnt);
						break;
					// Any other view type is rejected with an AlfaSolutionException, so only the
					// message closes.
					default:
						throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot create Assistant {0} View {1}."),
								assistant.Name, assistant.ViewType.ToString() + ":" + assistant.View));
				}

			}
			catch (Exception e)
			{
				CreatePageHtml();
				HandleException(e);
			}
		}
	}
}
