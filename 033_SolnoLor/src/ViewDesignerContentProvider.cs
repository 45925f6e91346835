/*
 * Serves the view designer page. CreateContent creates the view designer and picks the view to
 * edit from the URL, or from the last view used. If neither exists, it shows an info message
 * instead of the page. HandleEventInternal routes each event by its sender and type: query-builder
 * and property-selector events, designer actions, dialog results and the close command. Most
 * designer events end in HandleDesignerResponse, which queues JavaScript calls to the client-side
 * designer and refreshes the grid, save button and toolbar. The Options and SetAllBorders actions
 * make a round trip: they pass through PresentationManager with a "cmd" attribute and are executed
 * by the designer in AfterEditEvent.
 */
using System;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;
using AlfaCore.Authentication;
using TelbeVo;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using SolnoLor.Common;
using ZendeLin;

namespace SolnoLor
{
	/// <summary>
	/// Designer Provider
	/// </summary>
	public class ViewDesignerContentProvider : DesignerContentProvider
	{
		public ViewDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState):
			base(aContext, aSessionState)
		{}
		public ViewDesignerContentProvider(ContentProvider aProvider):
			base(aProvider)
		{}
		public override void CreateContent()
		{
			// The presentation state and application are reset before the login check, so a login
			// redirect starts from a clean state.
			PresentationManager.Clear();
			App.Reset();
			if (LoginRequired(null))
				return;

			subSession.FirstAccess = false;
			designer = AlfaExpandDesktop.CreateViewDesigner(App);
			AlfaWebViewDesigner	aDesigner = designer as AlfaWebViewDesigner;
			//It is designer so we can't count on version manager
			SetCurrentUserForTechInfo();
			SetCurrentTagForTechInfo();
			//views and menus can be switched by menu request from url
			string url = args.GetAttribute("url");
			NameValueCollection urlParams = TelbeVo.WebUtils.GetUrlParams(url);
			// The Activator value is stored on the designer and later chosen as the module to
			// return to on CloseModule.
			if (urlParams["Activator"] != null)
				aDesigner.ActivatorModule = urlParams["Activator"];
            // The URL "View" takes precedence, then the last view used. With neither, only an info
            // message is created and no page HTML is rendered.
            if (urlParams["View"] != null)
            {
                aDesigner.SetDesignView(urlParams["View"]);
            }
            else //BSTP-12188
            {
                string lastViewName = aDesigner.GetLastViewName();
                if (!string.IsNullOrEmpty(lastViewName))
                    aDesigner.SetDesignView(lastViewName);
                else
                {
                    string msg = Tr.Translate("The View Designer is currently not active. You must select a view - editor, cockpit or graphic view - in the Presentation Designer for the View Designer to be activated.");
                    EventMessage msgEv = new EventMessage(msg, MessageType.Info, MessageBoxButtons.OK);
                    CreateMessageForm(msgEv, PresentationEventType.DialogResult);
                    return;
                }
            }
			CreatePageHtml();			
		}
		protected override void CreateCloseButton(GenericControl aDiv2)
		{
			// This adds an anchor with the id "expand-closemodule" and an href of "javascript:;",
			// so clicking it does not navigate. Its label is the translated "Close".
			GenericControl aBtn = (GenericControl)aDiv2.CreateControl("a");
			aBtn.ID = "expand-closemodule";
			aBtn.ClassName = "btn btn-blue fright";
			aBtn.SetTabIndexAttribute(0);
			aBtn.Attributes["href"] = "javascript:;";
			GenericControl aSpan = (GenericControl)aBtn.CreateControl("span");
			aSpan.InnerText = Tr.Translate("Close");
		}

		protected override void HandleEventInternal(PresentationEvent ev)
		{
			try
			{
				if (ev == null)
					return;
				AlfaWebViewDesigner aDesigner = ev.Sender as AlfaWebViewDesigner;
				// Events not sent by a view designer go to the query builder or property selector
				// handling when they belong to them, and to the base handler otherwise.
				if (aDesigner == null)			
				{
					if (AlfaPresentationAQLBuilder.IsBuilderEvent(ev) || ClassPropertySelector.IsSelectorEvent(ev))
					{
						HandleNonDesignerEvent(ev);
					}
					else
					{
						base.HandleEventInternal (ev);
					}
					return;
				}
				//View Designer event handling
				AlfaWebViewDesigner designer = GetDesigner(ev);
				switch (ev.Type)
				{
					case PresentationEventType.InfoEvent:
						string cmd = ev.XmlAttributes["cmd"];
						switch (cmd)
						{
							case "CloseModule":
								// The module to reopen is the designer's Activator module, or
								// "Expand" when none was set.
								string modName = designer.ActivatorModule;
								if (String.IsNullOrEmpty(modName))
									modName = "Expand";
								ev.XmlAttributes["module"] = modName;
								OpenDeveloperModule(ev);
								break;
							default:
								base.HandleEventInternal(ev);
								return;
						}
						break;
					case PresentationEventType.BuilderDialogResult :
						designer.ExecuteEvent(ev);
						HandleDesignerResponse(designer, ev);
						// Setting the type to None marks the event as fully handled by the
						// designer.
						ev.Type = PresentationEventType.None;
						break;
					case PresentationEventType.Action :
						HandleActionEvent(designer, ev);
						break;
					default:
						base.HandleEventInternal(ev);
						break;
				}
			}
			catch (AlfaSolutionException alfaEx)
			{				
				// A designer action that throws a solution exception is reported, the client
				// designer is told the action was aborted, and the save button state is refreshed.
				HandleException(alfaEx);

				AlfaWebViewDesigner designer = ev.Sender as AlfaWebViewDesigner;
				if (designer != null)
				{
					string js = ViewDesignerControl.GetJsVarName(designer.Id) + ".ActionAborted();";
					AddContentObject("", null, js);
				}
				SetSaveButtonState();
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		protected override PresentationEvent  HandlePropertyGridEvent(PresentationEvent ev)
		{
			base.HandlePropertyGridEvent(ev);
			AlfaPresentationPropertyGrid aGrid = ev.Sender as AlfaPresentationPropertyGrid;
			// The grid's owner is taken as the designer whose response is sent. The method returns
			// null after the base handling.
			WebDesignerBase designer = aGrid.GridOwner as WebDesignerBase;
			HandleDesignerResponse(designer, ev);
			return null;
		}
		protected void HandleActionEvent(WebDesignerBase aDesigner, PresentationEvent ev)
		{
			// Only Options and SetAllBorders actions go through PresentationManager. All other
			// actions, and actions without ActionInfo, are executed by the designer at once and
			// marked None.
			switch (ev.SubType)
			{
				case ButtonOperation.Action :
					if (ev.ActionInfo != null)
					{
						switch (ev.ActionInfo.Name)
						{
							case "Options" :
							case "SetAllBorders" :
								aDesigner.PreprocessEvent(ev);
								ev.XmlAttributes["cmd"] = ev.ActionInfo.Name;
								// The "cmd" attribute set just before lets AfterEditEvent
								// recognise the event when PresentationManager calls back.
								PresentationManager.HandleEvent(ev);	//in order to let it to be called by HandleEvent and by AfterEditEvent callback
								ev = HandlePresentationManagerResponse(ev);
								break;
							default:
								aDesigner.ExecuteEvent(ev);
								HandleDesignerResponse(aDesigner, ev);
								ev.Type = PresentationEventType.None;
								break;
						}
					}
					else
					{
						aDesigner.ExecuteEvent(ev);
						HandleDesignerResponse(aDesigner, ev);
						ev.Type = PresentationEventType.None;
					}
					break;
				default :
					aDesigner.ExecuteEvent(ev);
					HandleDesignerResponse(aDesigner, ev);
					ev.Type = PresentationEventType.None;
					break;
			}
		}

		protected override void AfterEditEvent(PresentationEvent ev)
		{
			string cmd = ev.XmlAttributes["cmd"];
			if (String.IsNullOrEmpty(cmd))
				base.AfterEditEvent (ev);
			else
			{
				// A negative result falls back to the base handling, even when a command is set.
				if (ev.IsResultPositive == false)	//can happen when Forward&Backward command is used in Editor command (i.e. A.Remove)
				{
					base.AfterEditEvent (ev);
					return;
				}
				switch (cmd)
				{
					case "Options" :
					case "SetAllBorders" :
						// The event is rebuilt as an Action named after the command, creating
						// ActionInfo if it is missing, so the designer executes it like a direct
						// button action.
						WebDesignerBase aDesigner = GetDesigner(ev);
						if (ev.ActionInfo == null)
							ev.ActionInfo = new AlfaActionInfo();
						ev.Type = PresentationEventType.Action;
						ev.SubType = ButtonOperation.Action;
						ev.ActionInfo.Name = cmd;
						aDesigner.ExecuteEvent(ev);
						HandleDesignerResponse(aDesigner, ev);
						break;
					default :
						base.AfterEditEvent (ev);
						break;
				}
			}
		}
		protected override void HandleDesignerResponse(WebDesignerBase aDesigner, PresentationEvent ev)
		{
			// "cmd" is removed first so a later pass does not treat the event as a pending round
			// trip. A designer exception is rethrown to the caller's catch.
			ev.XmlAttributes.Remove("cmd");
			if (aDesigner.State.Exception != null)
				throw aDesigner.State.Exception;
			string report = "";
			// A changed tree redraws the design content div as inner HTML and reports
			// ActionComplete. Otherwise a "taborder" action starts tab-order editing with the
			// TabOrder button's id, or '' if that button is missing. Any other action reports
			// EmptyDesignerResponse.
			if (aDesigner.State.TreeChanged)	//this is signalized only by layout event
			{
				AlfaWebViewDesigner wDesigner = aDesigner as AlfaWebViewDesigner;
				GenericControl divCntrl = ViewDesignerControl.CreateDesignContentDiv(this, wDesigner, wDesigner.DesignView, true);
				ContentObject ctObj = AddContentObject(divCntrl.ID, divCntrl, "");
				ctObj.HtmlInsertType = HtmlInsertType.InnerHtml;
				ctObj.HtmlSourceType = HtmlSourceType.InnerHtml;
				report = string.Format("{0}.ActionComplete()",ViewDesignerControl.GetJsVarName(aDesigner.Id));
			}
			else
			{
				WebViewDesignerState desState = aDesigner.State as WebViewDesignerState;
				if (desState.ActionType == "taborder")	//starts the edit mode  
				{
					string bId = "";
					AlfaButton aBtn = aDesigner.FindButtonByName("TabOrder");
					if (aBtn != null)
						bId = aBtn.Id;
					report = string.Format("{0}.StartTabOrder('{1}')",ViewDesignerControl.GetJsVarName(aDesigner.Id), bId);
				}
				else
					report = string.Format("{0}.EmptyDesignerResponse()",ViewDesignerControl.GetJsVarName(aDesigner.Id));
			}
			if (report != "")
				AddContentObject ("", null, report);
			// The grid, save button and toolbar enabler script are refreshed after every designer
			// response.
			RebuildGrid(aDesigner);
			SetSaveButtonState();
			report = POToolBar.GetEnablerScript(this, aDesigner);
			AddContentObject ("", null, report);
			// A non-blank info message turns the event into Message_Show and displays that
			// message.
			if(!String.IsNullOrWhiteSpace(aDesigner.State.InfoMessage))
			{
				ev.Type = PresentationEventType.Message_Show;
				ev.EventMessage = new EventMessage(aDesigner.State.InfoMessage, MessageType.Info, MessageBoxButtons.OK);
                CreateMessageFormFromEvent(ev);
            }
            //BSTP-12284 - activate the keyboard again after presentation event execution
            report = ViewDesignerControl.GetJsVarName(aDesigner.Id) + ".EnableKeyboard()";
            AddContentObject("", null, report);
        }

		private AlfaWebViewDesigner GetDesigner(PresentationEvent ev)
		{
			// Throws a translated system error when the event's sender is not a view designer.
			AlfaWebViewDesigner designer = ev.Sender as AlfaWebViewDesigner;
			if (designer == null)
				throw new Exception(Tr.Translate("System Error: View Designer not found."));
			return designer;
		}


	}
}
