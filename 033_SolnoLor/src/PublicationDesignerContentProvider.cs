/*
 * Serves the publication designer page. CreateContent builds a fresh designer and page, and later
 * requests arrive either as presentation events or as file uploads. HandleEventInternal sends
 * explorer tree events, menu commands and confirmation closes to the WebDesignerBase found in the
 * event's Sender, and falls back to HandleNonDesignerEvent or the base class. Commands with a
 * prompt first show a yes/no message and run only when a Message_Close with result "yes" comes
 * back. Upload commands open a file form, and UploadFiles then finds the designer by the _sender
 * header and hands it the uploaded streams.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using TelbeVo;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using Microsoft.Owin.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace SolnoLor 
{
  public class PublicationDesignerContentProvider : DesignerContentProvider 
  {
    public PublicationDesignerContentProvider(QuanoLix.IAlfaRequestContext aContext, QuanoLix.IAlfaSessionState aSessionState) : base(aContext, aSessionState) { }
    public PublicationDesignerContentProvider(Common.ContentProvider aProvider) : base(aProvider) { }
    /// <summary>
    /// Clears the presentation manager and resets the application before anything else. When a
    /// login is required it returns early, leaving FirstAccess unchanged and no designer created.
    /// Otherwise the publication designer is assigned before CreatePageHtml runs.
    /// </summary>
    public override void CreateContent() 
    {
      PresentationManager.Clear();
      App.Reset();
      if (LoginRequired(null)) return;
      this.subSession.FirstAccess = false;
      this.designer = ZendeLin.AlfaExpandDesktop.CreatePublicationDesigner(this.App);
      SetCurrentUserForTechInfo();
      SetCurrentTagForTechInfo();
      this.CreatePageHtml();
    }
    
    /// <summary>
    /// Each branch that finds a designer in ev.Sender handles the event there and then sets ev.Type
    /// to None. When Sender is not a WebDesignerBase, the event goes to HandleNonDesignerEvent
    /// instead. Unlisted event types go to the base class.
    /// </summary>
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

          case PresentationEventType.Message_Close:
            // The type is cleared before the result is checked, so a declined prompt returns with
            // the event already set to None. Only the exact string "yes" runs the stored command.
            ev.Type = PresentationEventType.None;
            if (ev.Result != "yes") return;
            string cmd = ev.XmlAttributes["cmd"];
            if (!string.IsNullOrEmpty(cmd))
            {
              switch (cmd)
              {
                case "ClearChanges":
                  ClearMMChanges(ev);
                  break;
                case "RereadMM":
                  RereadMM(ev);
                  break;
                // These state-change commands save the model before the designer executes them.
                case "CmSetStateToPlan":
                case "CmSetStateToActive":
                case "CmSetStateToRetired":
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
      catch (QuanoLix.AlfaSolutionException ex)
      {
        // Solution errors also refresh the save button state after being reported.
        this.HandleException(ex);
        this.SetSaveButtonState();
      }
      catch (Exception ex) { this.HandleException(ex); }
    }

    /// <summary>
    /// The base class handles the grid edit first. On a rescan request, the designer that owns the
    /// grid sends its full response if its tree changed, and otherwise rebuilds only the changed
    /// node. The save button state is refreshed in every case, and null is returned.
    /// </summary>
    protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
    {
      base.HandlePropertyGridEvent(ev);

      if (ev.NeedRescan)
      {
        PrideRen.AlfaPresentationPropertyGrid pg = ev.Sender as PrideRen.AlfaPresentationPropertyGrid;
        PrideRen.Expand.WebDesignerBase designer = pg.GridOwner as PrideRen.Expand.WebDesignerBase;

        if (designer.State.TreeChanged) this.HandleDesignerResponse(designer, ev);
        else if (designer.State.Node != null) this.RebuildTreeNodePartial(designer, designer.State.Node, true);
      }

      this.SetSaveButtonState();
      return null;
    }

    /// <summary>
    /// An empty cmd does nothing. Clearing the designer's State first means the State.Exception
    /// check in the default branch sees only what GetCommandPrompt left there.
    /// </summary>
    void HandleExplorerMenuEvent(WebDesignerBase aDesigner, PresentationEvent ev)
    {
      string cmd = ev.XmlAttributes["cmd"];
      if (string.IsNullOrEmpty(cmd)) return;
      aDesigner.State.Clear();

      switch (cmd)
      {
        case "CmClipboard":
          aDesigner.PreprocessEvent(ev);
          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        // ExecuteMenuCommand leaves the saved file's path in ev.Result. A non-empty path is
        // offered for download under its file name alone; for example, /tmp/out/pubs.xml downloads
        // as pubs.xml.
        case "CmSaveTemplateToDiskAsDoc":
        case "CmSaveTemplateToDiskAsTemplate":
        case "CmSavePublicationAs":
          ev.XmlAttributes["cmd"] = cmd;
          aDesigner.ExecuteMenuCommand(cmd, ev);
          string fileName = ev.Result;
          if (!string.IsNullOrEmpty(fileName)) this.PrepareFileDownload(fileName, System.IO.Path.GetFileName(fileName), "");
          break;

        case "CmFindNode":
          this.CreateFindExplorerNodeForm(ev);
          break;

        case "CmTestPublication":
          this.TestPublication(aDesigner.SelectedNode.Tag as AlfaCore.AlfaPublicationDef);
          ev = null;
          break;

        // Recasts the menu event as an Action from a synthetic button named CmShowTemplate with no
        // operation, then hands it to the presentation manager. A positive result later reaches
        // AfterEditEvent, which returns the designer's response.
        case "CmShowTemplate":
          ev.Type = PresentationEventType.Action;
          ev.SubType = QuanoLix.ButtonOperation.None;
          ev.XmlAttributes["cmd"] = cmd;
          AlfaButton button = new AlfaButton();
          button.Name = "CmShowTemplate";
          button.Operation = ButtonOperation.None;
          ev.ActionInfo = new PrideRen.AlfaActionInfo(button);
          this.PresentationManager.HandleEvent(ev);
          ev = HandlePresentationManagerResponse(ev);
          break;

        // These commands only open a single-file upload form limited to .xml. UploadFiles reads
        // the command from the _cmd header and performs the merge or replace.
        case "CmReplacePublicationsFromFile":
        case "CmMergePublicationsFromFile":
          AlfaButton buttonUploadFile = new AlfaButton(ButtonOperation.FileOperation_ShowFileSelector);
          buttonUploadFile.MultiSelect = false;
          ev.ActionInfo = new PrideRen.AlfaActionInfo(buttonUploadFile);
          ev.FileExt = ".xml";
          ev.XmlAttributes["cmd"] = cmd;
          this.CreateUploadFileForm(ev);
          break;

        case "CmReloadTemplate":
        case "CmAddTemplate":
          AlfaButton buttonUploadTmpl = new AlfaButton(ButtonOperation.FileOperation_ShowFileSelector);
          buttonUploadTmpl.MultiSelect = false;
          ev.ActionInfo = new PrideRen.AlfaActionInfo(buttonUploadTmpl);
          ev.FileExt = ".doc,.docx,.dot";
          ev.XmlAttributes["cmd"] = cmd;
          this.CreateUploadFileForm(ev);
          break;

        // A command without a prompt runs at once. With a prompt, a yes/no message is shown with
        // the command name stored on the form, and the Message_Close branch reads cmd again,
        // running it only on "yes".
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
    /// Special handling applies only to CmShowTemplate with a positive result. An empty cmd, a
    /// non-positive result or any other command goes to the base class.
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
          case "CmShowTemplate":
            PrideRen.Expand.WebDesignerBase designer = GetDesigner(ev);
            this.HandleDesignerResponse(designer, ev);
            break;

          default: base.AfterEditEvent(ev); break;
        }
      }
    }

    /// <summary>
    /// The _sender header is HTML-encoded and used as the object id to find the publication
    /// designer in App. An empty id, no files or an empty _cmd header end the request silently. An
    /// id that is not a publication designer raises an error that HandleException reports.
    /// </summary>
    public override void UploadFiles()
    {
      try
      {
        string id = AlfaCore.AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
        if (string.IsNullOrEmpty(id)) return;
        ZendeLin.AlfaPublicationDesigner designer = this.App.FindObjectById(id) as ZendeLin.AlfaPublicationDesigner;
        if(designer == null) throw new Exception(Tr.Translate("System Error: Publication Designer not found."));
        IList<AlfaRequestFile> files = context.Files;
        if (files.Count < 1) return;
        string cmd = context.Headers["_cmd"];
        if (string.IsNullOrEmpty(cmd)) return;
        PrideRen.PresentationEvent ev = new PresentationEvent();
        ev.Sender = designer;
        ev.XmlAttributes["cmd"] = cmd;

        switch (cmd)
        {
          case "CmMergePublicationsFromFile":
            List<Stream> xmlStreams = new List<Stream>();
            // Each file needs an .xml extension, compared without regard to case, so pubs.XML
            // passes but a name with no extension yields "" and fails. One bad file aborts the
            // command before the designer sees any stream.
            foreach (AlfaRequestFile file in files)
            {
              string extension = Path.GetExtension(file.FileName);
              if (!extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase)) throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
              xmlStreams.Add(file.InputStream);
            }
            designer.CmMergePublicationsFromFile(ev, xmlStreams);
            break;

          case "CmReplacePublicationsFromFile":
            List<Stream> xmlStreams2 = new List<Stream>();
            foreach (AlfaRequestFile file in files)
            {
              string extension = Path.GetExtension(file.FileName);
              if (!extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase)) throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
              xmlStreams2.Add(file.InputStream);
            }
            designer.CmReplacePublicationsFromFile(ev, xmlStreams2);
            break;

          // Only the first uploaded file is used; any further files are ignored.
          case "CmAddTemplate":
            if (files.Count > 0)
            {
              AlfaRequestFile file = files[0];
              Stream word = file.InputStream;
              designer.CmAddTemplate(ev, file.FileName, word);
            }
            break;

          case "CmReloadTemplate":
            if (files.Count > 0)
            {
              var file = files[0];
              Stream word = file.InputStream;
              designer.CmReloadTemplate(ev, file.FileName, word);
            }
            break;
        }

        // This runs for every cmd, including one that matches no case, so the designer's response
        // is sent even when no file was processed.
        this.HandleDesignerResponse(designer, ev);
      }
      catch (Exception ex) { this.HandleException(ex); }
    }

  }

}
