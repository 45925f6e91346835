/*
 * Serves the icon designer page: the page class adds nothing, and the content provider builds the
 * designer and routes its browser events. HandleEventInternal takes the designer from the event
 * sender for tree, message and explorer-menu events, runs the matching designer call and passes
 * the outcome to HandleDesignerResponse; other events go to the base provider. Menu commands that
 * return a message become a yes/no question that comes back as Message_Close. The upload command
 * opens a file selector, and UploadFiles handles the files it sends.
 */
using System;
using System.Web;
using SolnoLor.Common;
namespace SolnoLor
{
    public class IconDesigner : HtmlPage
    {

    }
    public class IconDesignerContentProvider : DesignerContentProvider
    {
        #region Constructors
        public IconDesignerContentProvider(QuanoLix.IAlfaRequestContext aContext, QuanoLix.IAlfaSessionState aSessionState) : base(aContext, aSessionState) { }
        public IconDesignerContentProvider(ContentProvider aProvider) : base(aProvider) { }

        #endregion

        /// <summary>
        /// Presentation state and the app are reset before the login check, so a request that needs
        /// login still leaves them empty; the designer is created only after login, before the tech
        /// info and page HTML are set up.
        /// </summary>
        public override void CreateContent()
        {
            PresentationManager.Clear();
            App.Reset();
            if (LoginRequired(null))
                return;
            subSession.FirstAccess = false;
            designer = ZendeLin.AlfaExpandDesktop.CreateIconDesigner(this.App);
            SetCurrentUserForTechInfo();
            SetCurrentTagForTechInfo();
            CreatePageHtml();
        }

        protected override void HandleEventInternal(PrideRen.PresentationEvent ev)
        {
            try
            {
                if (ev == null)
                    return;
                switch (ev.Type)
                {
                    case PrideRen.PresentationEventType.Explorer_SelectNode:
                    case PrideRen.PresentationEventType.Explorer_GetCntxMenu:
                        ZendeLin.AlfaIconDesigner prp_designer = GetDesigner(ev);
                        prp_designer.ExecuteEvent(ev);
                        HandleDesignerResponse(prp_designer, ev);
                        // After the designer has handled it, the event's type is reset to None so
                        // it no longer carries its tree type back to the caller.
                        ev.Type = PrideRen.PresentationEventType.None;
                        break;
                    case PrideRen.PresentationEventType.Explorer_CollapseNode:
                    case PrideRen.PresentationEventType.Explorer_ExpandNode:
                        ZendeLin.AlfaIconDesigner tree_designer = GetDesigner(ev);
                        tree_designer.ToggleNode(ev);
                        HandleDesignerResponse(tree_designer, ev);
                        ev.Type = PrideRen.PresentationEventType.None;
                        break;
                    case PrideRen.PresentationEventType.Message_Close:
                        string cm = ev.XmlAttributes["cmd"];
                        if (!String.IsNullOrEmpty(cm))
                        {
                            // The type is cleared before the answer is checked, so a no answer
                            // also ends as None with nothing run; when cmd is empty the event
                            // keeps its Message_Close type and nothing else happens.
                            ev.Type = PrideRen.PresentationEventType.None;
                            if (ev.Result != "yes")
                                return;
                            switch (cm)
                            {
                                case "ClearChanges":
                                    ClearMMChanges(ev);
                                    break;
                                case "RereadMM":
                                    RereadMM(ev);
                                    break;
                                default:
                                    ZendeLin.AlfaIconDesigner dlg_designer = GetDesigner(ev);
                                    dlg_designer.ExecuteMenuCommand(cm, ev);
                                    HandleDesignerResponse(dlg_designer, ev);
                                    break;
                            }
                        }
                        break;
                    case PrideRen.PresentationEventType.Explorer_MenuCmd:
                        ZendeLin.AlfaIconDesigner explorer_designer = GetDesigner(ev);
                        HandleExplorerMenuEvent(explorer_designer, ev);
                        break;
                    default:
                        base.HandleEventInternal(ev);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from any branch, including the missing-designer error from GetDesigner,
                // go to HandleException instead of leaving this method.
                HandleException(ex);
            }
        }

        /// <summary>
        /// Returns the event sender as the icon designer; a null sender or one of another type
        /// throws a translated system error, which the callers' catch blocks pass to
        /// HandleException.
        /// </summary>
        private ZendeLin.AlfaIconDesigner GetDesigner(PrideRen.PresentationEvent ev)
        {
            ZendeLin.AlfaIconDesigner designer = ev.Sender as ZendeLin.AlfaIconDesigner;
            if (designer == null)
                throw new Exception(AlfaCore.Tr.Translate("System Error: Icon Designer is not found."));
            return designer;
        }

        protected override PrideRen.PresentationEvent HandlePropertyGridEvent(PrideRen.PresentationEvent ev)
        {
            // The base handler runs first. When it sets NeedRescan, the tree node held in the
            // state of the grid owner's designer is rebuilt. The save button state is refreshed
            // either way, and the method always returns null.
            base.HandlePropertyGridEvent(ev);
            if (ev.NeedRescan)
            {
                PrideRen.AlfaPresentationPropertyGrid grid = ev.Sender as PrideRen.AlfaPresentationPropertyGrid;
                PrideRen.Expand.WebDesignerBase designer = grid.GridOwner as PrideRen.Expand.WebDesignerBase;
                if (designer.State.Node != null)
                    RebuildTreeNodePartial(designer, designer.State.Node, true);
            }
            SetSaveButtonState();
            return null;
        }

        private void HandleExplorerMenuEvent(ZendeLin.AlfaIconDesigner aDesigner, PrideRen.PresentationEvent ev)
        {
            string cm = ev.XmlAttributes["cmd"];
            if (String.IsNullOrEmpty(cm))
                return;
            switch (cm)
            {
                case "CmFindNode":
                    CreateFindExplorerNodeForm(ev);
                    return;
                case "CmSaveAllAsBmp":
                case "CmSaveAllAsPng":
                case "CmSaveAllAsGif":
                    aDesigner.ExecuteMenuCommand(cm, ev);
                    // After a save-all command, Result holds the path of the produced file, and
                    // only its file name is offered for download; for example, a path ending in
                    // icons.zip downloads as icons.zip. An empty Result offers nothing.
                    string outputFile = ev.Result;
                    if (!String.IsNullOrEmpty(outputFile))
                        PrepareFileDownload(outputFile, System.IO.Path.GetFileName(outputFile), "");
                    return;
                case "CmUploadIcons":
                    // No designer command runs here: a multi-select file selector opens, filtered
                    // by the designer's upload extensions, and the chosen files are later handled
                    // by UploadFiles.
                    QuanoLix.AlfaButton btn = new QuanoLix.AlfaButton(QuanoLix.ButtonOperation.FileOperation_ShowFileSelector);
                    btn.MultiSelect = true;
                    ev.ActionInfo = new PrideRen.AlfaActionInfo(btn);
                    ev.FileExt = aDesigner.GetUploadIconsDlgFilter();
                    CreateUploadFileForm(ev);
                    return;
                default:
                    // Result and Message are cleared first, so a non-empty Message can only come
                    // from this command. A message turns the event into a yes/no question;
                    // otherwise the designer response is handled at once.
                    ev.Result = "";
                    ev.Message = "";
                    aDesigner.ExecuteMenuCommand(cm, ev);
                    if (!String.IsNullOrEmpty(ev.Message))
                    {
                        ev.Type = PrideRen.PresentationEventType.Message_Show;
                        ev.EventMessage = new PrideRen.EventMessage( ev.Message, PrideRen.MessageType.Question, QuanoLix.MessageBoxButtons.YesNo);
                        var form = CreateMessageFormFromEvent(ev);
                        // The command is stored on the form so the yes answer comes back as
                        // Message_Close and runs the command again.
                        form.Attributes["cmd"] = cm;
                    }
                    else
                        HandleDesignerResponse(aDesigner, ev);
                    return;
            }
        }
        public override void UploadFiles()
        {
            try
            {
                // The designer id comes from the _sender header and is HTML-encoded before it is
                // looked up in App. An empty id, an empty file list or a missing _cmd header ends
                // the call silently, while an id that finds no icon designer throws and goes to
                // HandleException.
                string designerId = AlfaCore.AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"],false);
                if (string.IsNullOrEmpty(designerId))
                    return;
                ZendeLin.AlfaIconDesigner designer = App.FindObjectById(designerId) as ZendeLin.AlfaIconDesigner;
                if (designer == null)
                    throw new Exception(AlfaCore.Tr.Translate("System Error: Icon Designer is not found."));
                System.Collections.Generic.IList<QuanoLix.AlfaRequestFile> files = context.Files;
                if (files.Count < 1)
                    return;
                string cm = context.Headers["_cmd"];
                if (string.IsNullOrEmpty(cm))
                    return;
                PrideRen.PresentationEvent ev = new PrideRen.PresentationEvent();
                ev.Sender = designer;
                ev.XmlAttributes["cmd"] = cm;
                // Only CmUploadIcons does any work; any other command still reaches
                // HandleDesignerResponse with an event that nothing has run on.
                switch (cm)
                {
                    case "CmUploadIcons":
                        designer.CmUploadIcons(ev, files);
                        break;
                }
                HandleDesignerResponse(designer, ev);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

    }
}
