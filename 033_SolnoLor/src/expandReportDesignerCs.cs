/*
 * Serves the report designer page along the same lines as the publication designer. CreateContent
 * builds a new report designer and page, and HandleEventInternal sends tree, drag-drop,
 * confirmation and menu events to the WebDesignerBase in the event's Sender. Several menu commands
 * take two steps: HandleExplorerMenuEvent lets the designer preprocess the event and passes it to
 * the presentation manager, and AfterEditEvent runs the menu command once that edit ends
 * positively. UploadFiles merges or replaces reports from posted XML files. TestReport opens a
 * design-test page in a new tab with an encrypted query string.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using ZendeLin;
using TelbeVo;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OpenIdConnect;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace SolnoLor 
{
  public class ReportDesigner : Common.HtmlPage
  {
    public ReportDesigner() { }
  }

  public class ReportDesignerContentProvider : DesignerContentProvider
  {
    public ReportDesignerContentProvider(QuanoLix.IAlfaRequestContext aContext, QuanoLix.IAlfaSessionState aSessionState) : base(aContext, aSessionState) { }
    public ReportDesignerContentProvider(Common.ContentProvider aProvider) : base(aProvider) { }
    /// <summary>
    /// Clears the presentation manager and resets the application, then stops if a login is
    /// required. Otherwise it creates the report designer before building the page HTML.
    /// </summary>
    public override void CreateContent() 
    {
      PresentationManager.Clear();
      App.Reset();
      if (LoginRequired(null)) return;
      this.subSession.FirstAccess = false;
      this.designer = ZendeLin.AlfaExpandDesktop.CreateReportDesigner(this.App);
      SetCurrentUserForTechInfo();
      SetCurrentTagForTechInfo();
      this.CreatePageHtml();
    }
    
    protected override void HandleEventInternal(PrideRen.PresentationEvent ev) 
    {
      try
      {
        if (ev == null) return;
        switch (ev.Type)
        {
          case PresentationEventType.Explorer_SelectNode:
          case PresentationEventType.Explorer_GetCntxMenu:
            PrideRen.Expand.WebDesignerBase designer = GetDesigner(ev);
            if (designer != null)
            {
              designer.ExecuteEvent(ev);
              this.HandleDesignerResponse(designer, ev);
              ev.Type = PresentationEventType.None;
            }
            else this.HandleNonDesignerEvent(ev);
            break;

          case PresentationEventType.Explorer_ExpandNode:
          case PresentationEventType.Explorer_CollapseNode:
            designer = GetDesigner(ev);
            if (designer != null)
            {
              designer.ToggleNode(ev);
              HandleDesignerResponse(designer, ev);
              ev.Type = PresentationEventType.None;
            }
            else this.HandleNonDesignerEvent(ev);
            break;

          // Node drag-and-drop follows the same pattern as the other tree events: the designer
          // handles it, or it goes to HandleNonDesignerEvent.
          case PresentationEventType.NodeDragDrop:
            designer = GetDesigner(ev);
            if (designer != null)
            {
              designer.DragDropNode(ev);
              HandleDesignerResponse(designer, ev);
              ev.Type = PresentationEventType.None;
            }
            else this.HandleNonDesignerEvent(ev);
            break;

          case PresentationEventType.Message_Close:
            // The type is cleared before the check, so any result other than exactly "yes" returns
            // with nothing executed.
            ev.Type = PresentationEventType.None;
            if (ev.Result != "yes") return;
            string cmd = ev.XmlAttributes["cmd"];
            if (!string.IsNullOrEmpty(cmd))
            {
              switch (cmd)
              {
                case "ClearChanges":
                  this.ClearMMChanges(ev);
                  break;
                case "RereadMM":
                  this.RereadMM(ev);
                  break;
                // These state and selector-visibility commands save the model before the designer
                // executes them.
                case "CmSetStateToPlan":
                case "CmSetStateToActive":
                case "CmSetStateToRetired":
                case "CmSetSelectorVisible":
                case "CmSetSelectorNotVisible":
                  SaveModel(ev);
                  designer = GetDesigner(ev);
                  if (designer != null)
                  {
                    designer.ExecuteMenuCommand(cmd, ev);
                    HandleDesignerResponse(designer, ev);
                  }
                  else HandleNonDesignerEvent(ev);
                  break;
                default:
                  designer = GetDesigner(ev);
                  if (designer != null)
                  {
                    designer.ExecuteMenuCommand(cmd, ev);
                    HandleDesignerResponse(designer, ev);
                  }
                  else HandleNonDesignerEvent(ev);
                  break;
              }
            }
            break;

          case PresentationEventType.Explorer_MenuCmd:
            designer = GetDesigner(ev);
            if (designer != null) HandleExplorerMenuEvent(designer, ev);
            else this.HandleNonDesignerEvent(ev);
            break;

          default: base.HandleEventInternal(ev); break;
        }
      }
      catch (Exception ex) { this.HandleException(ex); }
    }

    /// <summary>
    /// After the base class handles the edit, a rescan request rebuilds only the current node. This
    /// happens only when the grid's owner is a designer with a node set; there is no full tree
    /// response here. The save button state is refreshed regardless, and null is returned.
    /// </summary>
    protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
    {
      base.HandlePropertyGridEvent(ev);

      if (ev.NeedRescan)
      {
        PrideRen.AlfaPresentationPropertyGrid pg = ev.Sender as PrideRen.AlfaPresentationPropertyGrid;
        PrideRen.Expand.WebDesignerBase designer = pg.GridOwner as PrideRen.Expand.WebDesignerBase;

        if (designer != null && designer.State.Node != null)
          this.RebuildTreeNodePartial(designer, designer.State.Node, true);
      }

      this.SetSaveButtonState();
      return null;
    }

    /// <summary>
    /// Clears the designer's State, then dispatches on the cmd attribute; an empty cmd does
    /// nothing.
    /// </summary>
    void HandleExplorerMenuEvent(WebDesignerBase aDesigner, PresentationEvent ev)
    {
      string cmd = ev.XmlAttributes["cmd"];
      if (string.IsNullOrEmpty(cmd)) return;
      aDesigner.State.Clear();
      QuanoLix.AlfaButton buttonMerge;
      switch (cmd)
      {
        case "CmClipboard":
          aDesigner.PreprocessEvent(ev);
          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        // The designer writes the saved file's path into ev.Result. A non-empty path is offered
        // for download under its file name only; for example, /tmp/reports.xml downloads as
        // reports.xml.
        case "CmSaveReportsAs":
          ev.XmlAttributes["cmd"] = cmd;
          aDesigner.ExecuteMenuCommand(cmd, ev);
          string fileName = ev.Result;
          if (!string.IsNullOrEmpty(fileName)) this.PrepareFileDownload(fileName, System.IO.Path.GetFileName(fileName), "");
          break;

        case "CmFindNode":
          this.CreateFindExplorerNodeForm(ev);
          break;

        case "CmCustomizeReport":
          // Both test commands take the report from the selected node's Tag. CmTestReport passes
          // an empty string for the external variables.
          this.CustomizeReport(aDesigner.SelectedNode.Tag as AlfaCore.AlfaReport, null, PrideRen.AlfaViewTestMode.CustomizeReport);
          ev = null;
          break;

        case "CmTestReport":
          this.TestReport(aDesigner.SelectedNode.Tag as AlfaCore.AlfaReport, "");
          ev = null;
          break;

        case "CmTestAssistantReport":
          ZendeLin.AlfaReportDesigner designerReport = null;
          // The report designer is reached through a chain: the sender is a design tree, whose
          // Activator is a view, whose Activator is the designer. Unless that designer has a
          // selected node tagged with a report, a translated error is thrown instead.
          if (ev.Sender is AlfaPresentationDesignTree)
          {
            AlfaView view = ((AlfaPresentationDesignTree)ev.Sender).Activator as AlfaView;
            if (view != null) designerReport = view.Activator as ZendeLin.AlfaReportDesigner;
          }
          if (designerReport != null && designerReport.SelectedNode != null && designerReport.SelectedNode.Tag != null && designerReport.SelectedNode.Tag is AlfaCore.AlfaReport)
          {
            designerReport.PreprocessEvent(ev);
            PresentationManager.HandleEvent(ev);
            ev = HandlePresentationManagerResponse(ev);
          }
          else throw new QuanoLix.AlfaSolutionException(Tr.Translate("Unable to launch report from the assistant"));
          ev = null;
          break;

        case "CmStartAssistant":
          aDesigner.PreprocessEvent(ev);
          PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        // Recast as an Action from a synthetic button with no operation. A positive result returns
        // through AfterEditEvent, which sends the designer's response.
        case "CmStartReportAssistant":
          ev.Type = PresentationEventType.Action;
          ev.SubType = QuanoLix.ButtonOperation.None;
          ev.XmlAttributes["cmd"] = cmd;
          QuanoLix.AlfaButton button = new AlfaButton();
          button.Name = "CmStartReportAssistant";
          button.Operation = ButtonOperation.None;
          ev.ActionInfo = new PrideRen.AlfaActionInfo(button);
          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        case "CmEditReportView":
          // Uses the Tag of the selected node's parent, not of the node itself.
          this.OpenViewDesigner(aDesigner.SelectedNode.Parent.Tag, aDesigner);
          ev = null;
          break;

        case "CmReplaceReportsFromFile":
        case "CmMergeReportsFromFile":
          buttonMerge = new AlfaButton(ButtonOperation.FileOperation_ShowFileSelector);
          buttonMerge.MultiSelect = false;
          ev.ActionInfo = new PrideRen.AlfaActionInfo(buttonMerge);
          ev.FileExt = ".xml";
          ev.XmlAttributes["cmd"] = cmd;
          this.CreateUploadFileForm(ev);
          break;

        // This is the first step of a two-step command. AfterEditEvent executes every command
        // listed here except CmAddPublicationControl after a positive result;
        // CmAddPublicationControl has no case there and falls to the base class.
        case "CmAttachPublication":
        case "CmNewPresentationItem":
        case "CmAddPublicationControl":
        case "CmSemAnAddProperties":
        case "CmSemAnAddSingleClassProperties":
          aDesigner.PreprocessEvent(ev);
          PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        // An exception left in State by GetCommandPrompt is rethrown first. Without a prompt the
        // command runs at once. With one, a yes/no message carrying the command is shown, and
        // Message_Close runs the command only on "yes".
        default:
          string prompt = aDesigner.GetCommandPrompt(cmd);
          if (aDesigner.State.Exception != null) throw aDesigner.State.Exception;

          if (string.IsNullOrEmpty(prompt))
          {
            aDesigner.ExecuteMenuCommand(cmd, ev);
            this.HandleDesignerResponse(aDesigner, ev);
          }
          else
          {
            ev.Type = PresentationEventType.Message_Show;
            ev.Arg = cmd;
            ev.EventMessage = new EventMessage(prompt, MessageType.Question, MessageBoxButtons.YesNo);
            TelbeVo.MessageForm msg = CreateMessageFormFromEvent(ev);
            msg.Attributes["cmd"] = cmd;
          }
          break;
      }
    }

    private WebDesignerBase GetDesigner(PresentationEvent ev)
    {
      PrideRen.Expand.WebDesignerBase designer = ev.Sender as PrideRen.Expand.WebDesignerBase;
      return designer;
    }

    /// <summary>
    /// Special handling applies only when cmd is set and the result is positive. The assistant
    /// command returns the designer's response, and the listed commands complete their two-step
    /// flow by executing the menu command.
    /// </summary>
    protected override void AfterEditEvent(PresentationEvent ev)
    {
      string cmd = ev.XmlAttributes["cmd"];
      if (string.IsNullOrEmpty(cmd)) base.AfterEditEvent(ev);
      else if (!ev.IsResultPositive) base.AfterEditEvent(ev);
      else
      {
        switch (cmd)
        {
          case "CmStartReportAssistant":
            PrideRen.Expand.WebDesignerBase designer = GetDesigner(ev);
            this.HandleDesignerResponse(designer, ev);
            break;

          case "CmAttachPublication":
          case "CmNewPresentationItem":
          case "CmSemAnAddProperties":
          case "CmSemAnAddSingleClassProperties":
            PrideRen.Expand.WebDesignerBase designerPub = GetDesigner(ev);
            designerPub.ExecuteMenuCommand(cmd, ev);
            this.HandleDesignerResponse(designerPub, ev);
            break;

          default: base.AfterEditEvent(ev); break;
        }
      }
    }

    public override void UploadFiles()
    {
      try
      {
        // The HTML-encoded _sender header is the object id used to find the report designer. An
        // empty id, no files or an empty _cmd header end silently, and an id that is not a report
        // designer raises an error reported by HandleException.
        string id = AlfaCore.AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
        if (string.IsNullOrEmpty(id)) return;
        ZendeLin.AlfaReportDesigner designer = this.App.FindObjectById(id) as ZendeLin.AlfaReportDesigner;
        if (designer == null) throw new Exception(Tr.Translate("System Error: Report Designer not found."));
        IList<AlfaRequestFile> files = context.Files;
        if (files.Count < 1) return;
        string cmd = context.Headers["_cmd"];
        if (string.IsNullOrEmpty(cmd)) return;
        PrideRen.PresentationEvent ev = new PresentationEvent();
        ev.Sender = designer;
        ev.XmlAttributes["cmd"] = cmd;

        switch (cmd)
        {
          case "CmMergeReportsFromFile":
            List<Stream> xmlStreams = new List<Stream>();
            foreach (AlfaRequestFile file in files)
            {
              // REPORTS.XML is accepted because the comparison ignores case, while a name with no
              // extension is rejected. One wrong file stops the upload before the designer gets
              // any stream.
              string extension = Path.GetExtension(file.FileName);
              if (!extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase)) throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
              xmlStreams.Add(file.InputStream);
            }
            designer.CmMergeReportsFromFile(ev, xmlStreams);
            break;

          case "CmReplaceReportsFromFile":
            List<Stream> xmlStreams2 = new List<Stream>();
            foreach (AlfaRequestFile file in files)
            {
              string extension = Path.GetExtension(file.FileName);
              if (!extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase)) throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
              xmlStreams2.Add(file.InputStream);
            }
            designer.CmReplaceReportsFromFile(ev, xmlStreams2);
            break;
        }

        // Reached for any cmd, so a command matching neither case still sends the designer's
        // response without reading the files.
        this.HandleDesignerResponse(designer, ev);
      }
      catch (Exception ex) { this.HandleException(ex); }
    }

    protected void TestReport(AlfaCore.AlfaReport aReport, string extValueString)
    {
      (bool isDeprecated, string errorMessage) = AlfaReportManager.IsDeprecatedReport(aReport);
      // Deprecated reports are refused with the checker's message appended.
      if (isDeprecated) throw new AlfaCore.AlfaException(Tr.Translate("This report cannot be tested: ") + errorMessage);
      string requestTestGuid = QuanoLix.AlfaGuid.New();
      // The new GUID is registered as a design GUID and passed as ContextArgs.
      AlfaWebApplication.AddDesignGuid(requestTestGuid);

      // For a report named Sales in culture en-US tested with empty external variables, this
      // yields
      // ?Design_CustomizeReport=Sales&UserName=<user>&Locale=en-US&ContextArgs=<guid>&_externalVars_=
      // before encryption.
      string url = "?Design_CustomizeReport=" + aReport.Name + "&UserName=" + this.App.ModelSource.User.Name +
                      "&Locale=" + Thread.CurrentThread.CurrentCulture.Name + "&ContextArgs=" + requestTestGuid + "&_externalVars_=" + extValueString;
      // The whole query string is encrypted by AlfaUrlManager, and the result is appended to
      // ./DesignTest.aspx.
      url = "./DesignTest.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(url);
      PresentationEvent ev = new PresentationEvent();
      ev.Type = PresentationEventType.Action;
      ev.SubType = ButtonOperation.NavigateToExternalUrl;
      ev.Arg = url;
      // NewTab = 1 makes the navigation open in a new tab; the event is queued into the response
      // rather than handled here.
      ev.NewTab = 1;
      this.PutEventIntoResponce(ev);
    }
  }
}
