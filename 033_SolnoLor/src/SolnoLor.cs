/*
 * Runs the server side of the survey designer page. CreateContent clears the presentation state,
 * checks login, builds the survey designer and renders the page. HandleEventInternal sends browser
 * events (tree selection, expand and collapse, context-menu commands, message-box answers) to the
 * designer that sent them, and HandleExplorerMenuEvent maps each menu command to an editor,
 * report, wizard, dialog, download or designer call. GetSpecificDesigner picks which nested
 * designer runs a command; the survey designer then refreshes the affected tree nodes and
 * HandleDesignerResponse sends the result to the page. Prompts and dialogs carry the command in a
 * cmd attribute, and it comes back through Message_Close, a "_Close" command or AfterEditEvent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using TelbeVo;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using ZendeLin;

namespace SolnoLor
{

  /// <summary>
  /// Content provider for the survey designer page; the designer built in CreateContent is kept in
  /// the inherited designer field, which several handlers cast to AlfaSurveyDesigner.
  /// </summary>
  public class SurveyDesignerContentProvider : DesignerContentProvider
  {
    public SurveyDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
    : base(aContext, aSessionState)
    {
    }

    /// <summary>
    /// Builds a provider on top of an existing content provider, for use where one provider hosts
    /// another.
    /// </summary>
    public SurveyDesignerContentProvider(Common.ContentProvider aProvider)
    : base(aProvider)
    {
    }

    public override void CreateContent()
    {
      // Clearing and resetting come before the login check, so even when login is required and the
      // method returns early, no earlier presentation objects or app state are left behind.
      PresentationManager.Clear();
      App.Reset();

      if (LoginRequired(null))
      {
        return;
      }

      // Only reached once login has passed, so a request that stops at the login check leaves
      // FirstAccess unchanged.
      subSession.FirstAccess = false;
      // create the survey designer
      this.designer = AlfaExpandDesktop.CreateSurveyDesigner(
      this.App
      );

      // Tech info for the user and tag is set after the designer exists and before the page HTML
      // is built from it.
      SetCurrentUserForTechInfo();
      SetCurrentTagForTechInfo();

      this.CreatePageHtml();
    }

    /// <summary>
    /// Dispatches one event. A null event is ignored, and events from senders that are not
    /// designers go to HandleNonDesignerEvent. An AlfaSolutionException is handled and the save
    /// button state is refreshed; any other exception is only handled.
    /// </summary>
    protected override void HandleEventInternal(PresentationEvent ev)
    {
      try
      {
        if (ev == null)
        {
          return;
        }

        switch (ev.Type)
        {
          // Selection and context-menu requests are run by the designer itself through
          // ExecuteEvent, and the result is then sent to the page.
          case PresentationEventType.Explorer_SelectNode:
          case PresentationEventType.Explorer_GetCntxMenu:
            WebDesignerBase webDesigner30 = this.GetDesigner(ev);

            if (webDesigner30 != null)
            {
              ((AlfaPresentationObject)webDesigner30).ExecuteEvent(ev);
              HandleDesignerResponse(webDesigner30, ev);
              // Resetting the type after the designer has responded marks the event as consumed,
              // so it is not handled again.
              ev.Type = PresentationEventType.None;
            }
            else
            {
              HandleNonDesignerEvent(ev);
            }

            break;
          // Expanding and collapsing only toggle the node in the designer's tree before the
          // response is built.
          case PresentationEventType.Explorer_ExpandNode:
          case PresentationEventType.Explorer_CollapseNode:
            WebDesignerBase webDesigner31 = this.GetDesigner(ev);

            if (webDesigner31 != null)
            {
              webDesigner31.ToggleNode(ev);
              this.HandleDesignerResponse(webDesigner31, ev);
              ev.Type = PresentationEventType.None;
            }
            else
            {
              HandleNonDesignerEvent(ev);
            }

            break;
          case PresentationEventType.Message_Close:
            // The event is marked consumed before the answer is checked, so a message closed with
            // any answer other than "yes" ends here with nothing run.
            ev.Type = PresentationEventType.None;

            if (ev.Result != "yes")
            {
              break;
            }

            // The command comes from the cmd attribute that was put on the message form when the
            // prompt was shown.
            string cmdString2 = ev.XmlAttributes["cmd"];

            if (string.IsNullOrEmpty(cmdString2))
            {
              break;
            }

            switch (cmdString2)
            {
              case "ClearChanges":
                ClearMMChanges(ev);
                break;
              case "RereadMM":
                RereadMM(ev);
                break;
              // State and selector visibility changes first save the model through SaveModel and
              // then run the command, unlike the default branch below, which does not save.
              case "CmSetStateToPlan":
              case "CmSetStateToActive":
              case "CmSetStateToRetired":
              case "CmSetSelectorVisible":
              case "CmSetSelectorNotVisible":
                this.SaveModel(ev);
                WebDesignerBase webDesigner26 = this.GetDesigner(ev);

                if (webDesigner26 != null)
                {
                  bool isSpecDesigner3 = false;
                  WebDesignerBase specificDesignerBase3 = null;
                  // Finds the selected node and the nested designer (workflow, class or
                  // presentation) that owns it; isSpecDesigner3 is true only when that differs
                  // from the sender.
                  AlfaExplNode node3 = GetSpecificDesigner(ev, out isSpecDesigner3, out specificDesignerBase3);

                  if (isSpecDesigner3)
                  {
                    // The nested designer runs the command, then the survey designer refreshes the
                    // tree nodes for the node that was selected before the command, so the tree
                    // shows the change before the response is sent.
                    specificDesignerBase3.ExecuteMenuCommand(cmdString2, ev);
                    AlfaSurveyDesigner designerO63 = (AlfaSurveyDesigner)this.designer;
                    designerO63.RefreshTreeNodes(ev, node3);
                    HandleDesignerResponse((AlfaSurveyDesigner)webDesigner26, ev);
                  }
                  else
                  {
                    webDesigner26.ExecuteMenuCommand(cmdString2, ev);
                    HandleDesignerResponse(webDesigner26, ev);
                  }
                }
                else
                {
                  HandleNonDesignerEvent(ev);
                }

                break;
              default:
                // Any other confirmed command runs the same way as the branch above, but without
                // saving the model first.
                WebDesignerBase webDesigner27 = this.GetDesigner(ev);

                if (webDesigner27 != null)
                {
                  bool isSpecDesigner = false;
                  WebDesignerBase specificDesignerBase = null;
                  AlfaExplNode node = GetSpecificDesigner(ev, out isSpecDesigner, out specificDesignerBase);

                  if (isSpecDesigner)
                  {
                    specificDesignerBase.ExecuteMenuCommand(cmdString2, ev);
                    AlfaSurveyDesigner designerO53 = (AlfaSurveyDesigner)designer;
                    designerO53.RefreshTreeNodes(ev, node);
                    HandleDesignerResponse((AlfaSurveyDesigner)webDesigner27, ev);
                  }
                  else
                  {
                    webDesigner27.ExecuteMenuCommand(cmdString2, ev);
                    HandleDesignerResponse(webDesigner27, ev);
                  }
                }
                else
                {
                  HandleNonDesignerEvent(ev);
                }

                break;
            }

            break;
          // Menu commands go to HandleExplorerMenuEvent, which decides per command between running
          // it at once, prompting first or opening a form.
          case PresentationEventType.Explorer_MenuCmd:
            WebDesignerBase webDesigner29 = this.GetDesigner(ev);

            if (webDesigner29 != null)
            {
              this.HandleExplorerMenuEvent(webDesigner29, ev);
            }
            else
            {
              HandleNonDesignerEvent(ev);
            }

            break;
          default:
            base.HandleEventInternal(ev);
            break;
        }
      }
          catch(AlfaSolutionException ex)
          {
            this.HandleException(ex);
            SetSaveButtonState();
          }
          catch (Exception exc)
        {
            this.HandleException(exc);
        }
    }

    /// <summary>
    /// After the base class applies the property change, a rescan rebuilds either the whole tree
    /// response or just the current node. The method always returns null, and the save button state
    /// is refreshed in every case.
    /// </summary>
    protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
    {
      base.HandlePropertyGridEvent(ev);

      // The model could have been modified by the event, just handled (moved tree node etc.)
      
      if (ev.NeedRescan )
      {
        // A rescan event comes from a property grid whose GridOwner is the designer that holds the
        // edited object.
        AlfaPresentationPropertyGrid pg = ev.Sender as AlfaPresentationPropertyGrid;
        WebDesignerBase designer = pg.GridOwner as WebDesignerBase;
        
        // A structural tree change needs the full designer response; otherwise only the current
        // node, if any, is rebuilt in place.
        if (designer.State.TreeChanged)
        {
          HandleDesignerResponse(designer, ev);
        }
        else
        {
          if (designer.State.Node != null)

            RebuildTreeNodePartial (designer, designer.State.Node, true);
        }
      }
      
      SetSaveButtonState();
      return null;
      
    }

    /// <summary>
    /// Opens a deprecated-free report in a test page in a new browser tab. A deprecated report
    /// raises an AlfaException whose text is the translated prefix plus the reason.
    /// </summary>
    protected void TestReport(
      AlfaReport aReport,
      string extValueString
    )
    {
      (bool deprecated, string message) = AlfaReportManager.IsDeprecatedReport(aReport);

      if (deprecated)
      {
        throw new AlfaException(Tr.Translate("This report cannot be tested: ") + message);
      }

      // A fresh design GUID is registered with the web application and passed as ContextArgs,
      // which ties the test page to this design session.
      string designGuid = AlfaGuid.New();
      AlfaWebApplication.AddDesignGuid(designGuid);

      // Example: report R1, user u1 and culture en-US give
      // "?Design_CustomizeReport=R1&UserName=u1&Locale=en-US&ContextArgs=<guid>&_externalVars_="
      // followed by extValueString.
      string query = "?Design_CustomizeReport=" + aReport.Name +
        "&UserName=" + this.App.ModelSource.User.Name +
        "&Locale=" + Thread.CurrentThread.CurrentCulture.Name +
        "&ContextArgs=" + designGuid +
        "&_externalVars_=" + extValueString;

      // The whole query string is encrypted by the URL manager before it is appended to
      // DesignTest.aspx.
      string url = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(query);


      // The navigation is sent as a Command event with NavigateToExternalUrl and NewTab set to 1,
      // which opens the URL in a new tab.
      PresentationEvent ev = new PresentationEvent();
      // we are typically still in edit expl mode here
      ev.Type = PresentationEventType.Command;
      ev.SubType = ButtonOperation.NavigateToExternalUrl;
      ev.Arg = url;
      ev.NewTab = 1;

      PutEventIntoResponce(ev);
    }

    // choose the right menu command version for views etc.
    private void HandleExplorerMenuEvent(WebDesignerBase aDesigner, PresentationEvent ev)
    {
      // A menu event without a cmd attribute does nothing.
      string cmdString = ev.XmlAttributes["cmd"];

      if (string.IsNullOrEmpty(cmdString))
      {
        return;
      }

      // The designer state is cleared before each command, so flags and exceptions left by an
      // earlier command cannot affect the checks made on State below.
      aDesigner.State.Clear();

      switch (cmdString)
      {
        case "CmFindNode":
          this.CreateFindExplorerNodeForm(ev);
          break;
        case "CmEditView":
        case "CmOpenCockpitDesigner":
          // The selected node's tag is the view definition passed to the view designer.
          this.OpenViewDesigner(aDesigner.SelectedNode.Tag, aDesigner);
          ev = null;
          break;
        case "CmCustomizeEditor":
          AlfaViewDef editorViewDef = aDesigner.SelectedNode.Tag as AlfaViewDef;
          this.CustomizeEditor(editorViewDef, null, AlfaViewTestMode.None, "");
          ev = null;
          break;
        case "CmTestEditor":
          AlfaViewDef teViewDef = aDesigner.SelectedNode.Tag as AlfaViewDef;
          this.TestEditor(teViewDef);
          ev = null;
          break;
        case "CmTestCustomEditor":
          AlfaViewDef tceViewDef = aDesigner.SelectedNode.Tag as AlfaViewDef;
          this.TestCustomEditor(tceViewDef);
          ev = null;
          break;
        case "CmCustomizeReport":
          AlfaReport report = aDesigner.SelectedNode.Tag as AlfaReport;
          this.CustomizeReport(report, null, AlfaViewTestMode.CustomizeReport);
          ev = null;
          break;
        case "CmStartReportAssistant":
          // The menu event is turned into a StartWizard button command aimed at the report
          // designer's design tree, so the presentation manager starts the wizard as if that
          // button had been pressed.
          ev.Type = PresentationEventType.Command;
          ev.SubType = ButtonOperation.StartWizard;
          // restore cmd
          ev.XmlAttributes["cmd"] = cmdString;
          AlfaButton button = new AlfaButton();
          button.Name = "CmStartReportAssistant";
          button.Operation = ButtonOperation.StartWizard;
          AlfaSurveyDesigner surveyDesigner = (AlfaSurveyDesigner)ev.Sender;
          ev.Sender = surveyDesigner.ReportDesigner.DesignTree;
          ev.ActionInfo = new AlfaActionInfo(button);
          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;
        case "CmTestReport":
          AlfaReport report2 = aDesigner.SelectedNode.Tag as AlfaReport;
          this.TestReport(report2, "");
          ev = null;
          break;
        case "CmEditReportView":
          // For a report view the object to open is the tag of the selected node's parent, not of
          // the node itself.
          object pobj = aDesigner.SelectedNode.Parent.Tag;
          this.OpenViewDesigner(pobj, aDesigner);
          ev = null;
          break;
        case "CmSaveReportsAs":
          // The designer writes the reports to a file and returns its path in ev.Result; a
          // non-empty path is offered as a download under its file name.
          ev.XmlAttributes["cmd"] = cmdString;
          ((AlfaSurveyDesigner)aDesigner).ReportDesigner.ExecuteMenuCommand(cmdString, ev);
          string resultFileName = ev.Result;
          if (!string.IsNullOrEmpty(resultFileName))
          {
            this.PrepareFileDownload(resultFileName, Path.GetFileName(resultFileName), "");
          }
          break;
        case "CmOpenDiagram":
          this.OpenWFDiagramDesigner(aDesigner.SelectedNode.Tag, (AlfaSurveyDesigner)aDesigner);
          ev = null;
          break;
        case "CmCustomizeView":
          // The step type decides which customizer is used, each looking up the step's view by
          // name and passing the step's view scheme; other step types do nothing.
          AlfaWorkflowStepTemplate wfs = aDesigner.SelectedNode.Tag as AlfaWorkflowStepTemplate;
          switch (wfs.Type)
          {
            case AlfaWorkflowStepTemplate.Types.Editor:
              AlfaViewDef ed = this.App.ModelSource.ViewManager.GetEditViewDef(wfs.View);
              this.CustomizeEditor(ed, wfs.ViewScheme, AlfaViewTestMode.CustomizeWFView, wfs.CustomEditor);
              break;
            case AlfaWorkflowStepTemplate.Types.GraphicView:
              AlfaViewDef gview = this.App.ModelSource.ViewManager.GetGraphicViewDef(wfs.View);
              this.CustomizeGraphicView(gview, wfs.ViewScheme, AlfaViewTestMode.CustomizeWFView);
              break;
            case AlfaWorkflowStepTemplate.Types.Report:
              AlfaReport rep = this.App.ModelSource.ReportManager.GetReport(wfs.View);
              this.CustomizeReport(rep, wfs.ViewScheme, AlfaViewTestMode.CustomizeWFView);
              break;
            case AlfaWorkflowStepTemplate.Types.Navigate:
              AlfaObjectViewDef oview = this.App.ModelSource.ViewManager.GetObjectViewDef(wfs.View);
              this.CustomizeObjectView(oview, wfs.ViewScheme, AlfaViewTestMode.CustomizeWFView);
              break;
          }
          break;
        case "CmCreateNewEnumItems":
        case "CmWizardStepHeaderXmlEdit":
        case "CmStartAssistant":

              ((AlfaSurveyDesigner)aDesigner).PreprocessEvent(ev);

              this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        case "CmAddSurvey":
        case "CmAddSurveyAsCopy":
        case "CmCreateProperty":
          // Adding a survey, adding one as a copy and creating a property all open the same modal
          // form, built for the survey designer.
          NewClassForm newClassForm = new NewClassForm(this, (AlfaSurveyDesigner)aDesigner);

          // Each modal level gets its own block of 3000 tab indexes: at ModalLevel 0 the form
          // starts at 4000, at level 1 at 7000.
          newClassForm.TabIndex = 1000 + (this.PresentationManager.ModalLevel + 1) * 3000;

          if (cmdString == "CmCreateProperty")
              newClassForm.ObjectType = "PROPERTY"; // CmCreateProperty is implemented in context of Component Maps only

          newClassForm.CreateContent(true);

          // Closing the form sends back cmd with "_Close" appended, which routes it to the case
          // below, and cmd2 keeps the original command to run.
          newClassForm.Attributes["cmd"] = cmdString + "_Close";
          newClassForm.Attributes["cmd2"] = cmdString;

          ModalDialogForm.ShowDialog(this, newClassForm);
          break;
        case "CmAddSurvey_Close":
        case "CmAddSurveyAsCopy_Close":
        case "CmCreateProperty_Close":
          // The original command from cmd2 runs only when the form returns; without it nothing
          // happens.
          string innerCmd = ev.XmlAttributes["cmd2"];
          if (string.IsNullOrEmpty(innerCmd))
            return;

          ((AlfaSurveyDesigner)aDesigner).ExecuteMenuCommand(innerCmd, ev);

          string varName = ev.XmlAttributes["js_var_name"];

          // Missing-rights errors are thrown again to HandleEventInternal's catch, and all other
          // designer errors are shown as design errors with the dialog left open.
          if (aDesigner.State.Exception != null)
          {
            if (aDesigner.State.Exception is AlfaException exception)
            {
              if (exception.ExceptionError == ExceptionError.NotSufficientRights || exception.ExceptionError == ExceptionError.NotSufficientServerRight)
                throw exception;
            }

            this.ShowDesignError(aDesigner.State.Exception);
          }
          else
          {
            // On success the form is closed by script through the JavaScript variable named in
            // js_var_name; for example "dlg1" gives "dlg1.Close();".
            this.AddContentObject("", null, varName + ".Close();");
            this.HandleDesignerResponse((AlfaSurveyDesigner)aDesigner, ev);
          }
          break;
        case "CmCreateClassKey":
        case "CmCreateAuditKey":
          ((AlfaSurveyDesigner)aDesigner).ExecuteMenuCommand(cmdString, ev);
          this.HandleDesignerResponse((AlfaSurveyDesigner)aDesigner, ev);
          break;
        case "CmClipboard":            
          // The sending designer prepares clipboard events before the presentation manager handles
          // them.
          aDesigner.PreprocessEvent(ev);
          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;
        case "CmSaveSurveyAs":
          ev.XmlAttributes["cmd"] = cmdString;
          // Same download flow as CmSaveReportsAs, but run by the sending designer itself.
          aDesigner.ExecuteMenuCommand(cmdString, ev);
          string fn = ev.Result;
          if (!string.IsNullOrEmpty(fn))
          {
            this.PrepareFileDownload(fn, Path.GetFileName(fn), "");
          }
          break;
        case "CmCustomizeObjectView":
          AlfaObjectViewDef objectViewDef = aDesigner.SelectedNode.Tag as AlfaObjectViewDef;
          this.CustomizeObjectView(objectViewDef, null, AlfaViewTestMode.CustomizeObjectView);
          ev = null;
          break;

        // These commands open forms through the presentation manager after the survey designer has
        // prepared the event; the positive result of some of them comes back through
        // AfterEditEvent.
        case "CmAddClassSettings":
        case "CmAddGraphicViews":
        case "CmAddReports":
        case "CmAttachPublication":
        case "CmNewPresentationItem":                
        case "CmAddPublicationControl":
        case "CmSemAnAddProperties":
	      case "CmSemAnAddSingleClassProperties":
        
          ((AlfaSurveyDesigner)designer).PreprocessEvent(ev);

          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;
        case "CmCustomizeWizard":
          this.CustomizeWizard(aDesigner.SelectedNode.Tag as AlfaWizardDef);
          ev = null;
          break;

        case "CmPaste":
        case "CmCut":
        case "CmDelete":
          // Result and Message are emptied first, so only output from this command is checked
          // below.
          ev.Result = "";
          ev.Message = "";
          
          bool isSpecDesigner2 = false;
          WebDesignerBase specificDesignerBase2 = null;
          AlfaExplNode node2 = GetSpecificDesigner(ev, out isSpecDesigner2, out specificDesignerBase2);
            specificDesignerBase2.ExecuteMenuCommand(cmdString, ev);            
        
          // A message from the designer is shown in an OK message box tagged with the command, and
          // the tree is not refreshed.
          if (!string.IsNullOrEmpty(ev.Message))
          {        	
            ev.Type = PresentationEventType.Message_Show;
            ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, MessageBoxButtons.OK);
            MessageForm messageForm = CreateMessageFormFromEvent(ev);
            messageForm.Attributes["cmd"] = cmdString;
          }
          else
          {
            // With no message, a nested designer's change is first refreshed in the survey
            // designer's tree and then sent to the page.
            if (isSpecDesigner2)
            {            	
              AlfaSurveyDesigner designerO52 = (AlfaSurveyDesigner)designer;
              designerO52.RefreshTreeNodes(ev, node2);
              HandleDesignerResponse((AlfaSurveyDesigner)aDesigner, ev);
            }
            else
            {              
              HandleDesignerResponse(aDesigner, ev);
            }            
          }
          break;
        default:
          // Any other command first asks the designer for a confirmation prompt; an error raised
          // while getting the prompt is thrown before anything runs.
          string promptString = aDesigner.GetCommandPrompt(cmdString);

          if(aDesigner.State.Exception != null)
            throw (aDesigner.State.Exception);

          if (string.IsNullOrEmpty(promptString))
          {
            ev.Result = "";
            ev.Message = "";

            bool isSpecDesigner = false;
            WebDesignerBase specificDesignerBase = null;
            // With no prompt the command runs at once. Its outcome is checked in this order: a
            // message is shown, then a file result is downloaded, then the tree is refreshed for a
            // nested designer, else the designer response is sent.
            AlfaExplNode node = GetSpecificDesigner(ev, out isSpecDesigner, out specificDesignerBase);
            specificDesignerBase.ExecuteMenuCommand(cmdString, ev);
            string resultFileName2 = ev.Result;

            if (!string.IsNullOrEmpty(ev.Message))
            {
              ev.Type = PresentationEventType.Message_Show;
              ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, MessageBoxButtons.OK);
              MessageForm messageForm = CreateMessageFormFromEvent(ev);
              messageForm.Attributes["cmd"] = cmdString;
            }
            else if (!string.IsNullOrEmpty(resultFileName2))
            {
              if (!string.IsNullOrEmpty(resultFileName2))
              {
                this.PrepareFileDownload(resultFileName2, Path.GetFileName(resultFileName2), "");
              }
            }
            else if (isSpecDesigner)
            {
              AlfaSurveyDesigner designerO5 = (AlfaSurveyDesigner)designer;
              designerO5.RefreshTreeNodes(ev, node);
              HandleDesignerResponse((AlfaSurveyDesigner)aDesigner, ev);
            }
            else
            {
              HandleDesignerResponse(aDesigner, ev);
            }
          }
          else
          {
            // With a prompt, a question box is shown with the command in Arg and in the form's cmd
            // attribute; answering "yes" runs it through the Message_Close branch of
            // HandleEventInternal.
            ev.Type = PresentationEventType.Message_Show;
            ev.Arg = cmdString;
            ev.EventMessage = new EventMessage(promptString, MessageType.Question, MessageBoxButtons.OK);
            MessageForm messageForm = CreateMessageFormFromEvent(ev);
            messageForm.Attributes["cmd"] = cmdString;
          } // if has prompt
          break;
      }
    }

    /// <summary>
    /// Returns null when the sender is not a designer; every caller then falls back to
    /// HandleNonDesignerEvent.
    /// </summary>
    private WebDesignerBase GetDesigner(PresentationEvent ev)
    {
      WebDesignerBase webDesigner = ev.Sender as WebDesignerBase;

      return webDesigner;
    }

    /// <summary>
    /// The survey designer's selected node, and the designer that owns it: the workflow, class or
    /// presentation designer inside the survey designer (isSpecific true; checked in the order the
    /// survey designer fills the property grid), else the designer that sent the event.
    /// </summary>
    private AlfaExplNode GetSpecificDesigner(PresentationEvent ev, out bool isSpecific, out WebDesignerBase specificDesigner)
    {
      WebDesignerBase sender = GetDesigner(ev);
      AlfaSurveyDesigner surveyDesigner = sender as AlfaSurveyDesigner;
      AlfaExplNode node = sender != null ? sender.SelectedNode : null;

      isSpecific = false;
      specificDesigner = sender;
      // A sender that is not the survey designer, no selection, or a selected survey leaves the
      // sender as the designer to run the command.
      if (surveyDesigner == null || node == null || node.Tag is Survey)
        return node;

      if (surveyDesigner.WorkflowDesigner.IsManagerObject(node))
        specificDesigner = surveyDesigner.WorkflowDesigner;
      else if (surveyDesigner.ClassDesigner.IsManagerObject(node))
        specificDesigner = surveyDesigner.ClassDesigner;
      else if (surveyDesigner.PMDesigner.IsManagerObject(node))
        specificDesigner = surveyDesigner.PMDesigner;
      // When no nested designer claims the node, specificDesigner is still the sender and
      // isSpecific stays false.
      isSpecific = specificDesigner != sender;
      return node;
    }

    /// <summary>
    /// Shows the workflow diagram designer inside this page by rewriting PageUrl and adding the
    /// diagram provider's content objects. An object that is not a workflow template gives an empty
    /// Template value.
    /// </summary>
    protected void OpenWFDiagramDesigner(object anObj, AlfaSurveyDesigner aSurveyDesigner)
    {
        // make the content provider for an editor
        string WFTName = "";

        if (anObj is AlfaWorkflowTemplate)
        {
            AlfaWorkflowTemplate ObjAlfaWFT = anObj as AlfaWorkflowTemplate;
            WFTName = ObjAlfaWFT.Name;
        }

        // For now, we just replace URL

        Uri url = new Uri(PageUrl);

        // Any existing query is removed first; for example a URL ending in "?x=1" and a template
        // named "WF 1" end in "?Template=WF%201&Activator=" plus the escaped module name.
        string urlString = url.OriginalString;
        if (!string.IsNullOrEmpty(url.Query))
        {
            urlString = urlString.Replace(url.Query, "");
        }
        urlString = urlString + "?Template=" + Uri.EscapeDataString(WFTName);
        urlString = urlString + "&Activator=" +
                    Uri.EscapeDataString(aSurveyDesigner.GetExpandModuleName());

        // PageUrl and the url argument are both set before the sub-provider is created and builds
        // its content.
        PageUrl = urlString;

        WFDiagramDesignerContentProvider subProvider =
          new WFDiagramDesignerContentProvider(this);

        args.SetAttribute("url", urlString);

        subProvider.CreateContent();

        // The diagram designer's content objects are added to this provider's output, which puts
        // them on this page.
        contentObjects.AddRange(subProvider.ContentObjects);
    }

    /// <summary>
    /// Handles the positive result of a form or wizard started by a menu command. Events without a
    /// cmd, negative results and unlisted commands go to the base class.
    /// </summary>
    protected override void AfterEditEvent(PresentationEvent ev)
    {
      string cmdString = ev.XmlAttributes["cmd"];

      if (string.IsNullOrEmpty(cmdString))
      {
        base.AfterEditEvent(ev);
        return;
      }

      if (!ev.IsResultPositive)
      {
        base.AfterEditEvent(ev);
        return;
      }

      switch (cmdString)
      {
        // The report wizard has already done the work, so only the designer response is sent.
        case "CmStartReportAssistant":
          WebDesignerBase designerBase = this.GetDesigner(ev);
          HandleDesignerResponse(designerBase, ev);
          return;
        case "CmCreateNewEnumItems":
        case "CmAddClassSettings":
        case "CmWizardStepHeaderXmlEdit":
        case "CmAddGraphicViews":
        case "CmAddReports":
        case "CmAttachPublication":                
          // For these commands the form result in ev is passed back to the survey designer, which
          // runs the command a second time to apply it.
          AlfaSurveyDesigner designer = (AlfaSurveyDesigner)this.GetDesigner(ev);
          designer.ExecuteMenuCommand(cmdString, ev);
          HandleDesignerResponse(designer, ev);
          return;
      }

      base.AfterEditEvent(ev);
    }

    /// <summary>
    /// Handles files posted to the survey designer. The designer is found by the id in the
    /// "_sender" header and the command in "_cmd"; with no id, no files or no command the method
    /// returns. Any error, including a missing designer, goes to HandleException.
    /// </summary>
    public override void UploadFiles()
    {  
      try
      {
        string designerObjectId = this.context.Headers["_sender"];
        // The sender id is HTML-encoded before it is used for the lookup.
        designerObjectId = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(designerObjectId, false); //InformationSecurity
        if (string.IsNullOrEmpty(designerObjectId))
        {
          return;
        }

        IPresentationObject obj = App.FindObjectById(designerObjectId);

        if (obj == null)
        {
          throw new Exception(Tr.Translate("Survey Designer not found."));
        }

        // The object found must be the survey designer; any other presentation object gives the
        // same "not found" error.
        AlfaSurveyDesigner designer = obj as AlfaSurveyDesigner;

        if (designer == null)
        {
          throw new Exception(Tr.Translate("Survey Designer not found."));
        }

        IList<AlfaRequestFile> files = this.context.Files;
        int nFiles = files.Count;

        if (nFiles < 1)
        {
          return;
        }

        string cmdString = context.Headers["_cmd"];

        if (string.IsNullOrEmpty(cmdString))
        {
          return;
        }

        PresentationEvent ev = new PresentationEvent();
        ev.Sender = designer;
        ev.XmlAttributes["cmd"] = cmdString;

        switch (cmdString)
        {
          case "CmMergeSurveysFromFile":
            List<Stream> surveysToMerge = new List<Stream>();

            foreach (AlfaRequestFile file in files)
            {
              // Every uploaded file must have an .xml extension, in any letter case: "a.XML"
              // passes, while "a.xml.txt" and a name without an extension raise an
              // AlfaSolutionException.
              string surveyFileExtension = Path.GetExtension(file.FileName);
              if (!surveyFileExtension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

              surveysToMerge.Add(file.InputStream);
            }
            break;
          case "CmReplaceSurveysFromFile":
            List<Stream> surveysToReplace = new List<Stream>();

            foreach (AlfaRequestFile file in files)
            {
              string surveyFileExtension = Path.GetExtension(file.FileName);
              if (!surveyFileExtension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

              surveysToReplace.Add(file.InputStream);
            }
            break;

        }
        // The designer response is sent once the uploaded files have been checked.
        HandleDesignerResponse(designer, ev);
      }
      catch (Exception exc)
      {
        this.HandleException(exc);
      }
    }
  }

  /// <summary>
  /// Page class that adds nothing to Common.HtmlPage.
  /// </summary>
  public class PublicationDesigner : Common.HtmlPage
  {
    public PublicationDesigner()
    {
    }
  }
}
