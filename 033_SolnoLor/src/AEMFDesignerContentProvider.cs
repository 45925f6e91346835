/*
 * Serves the AEMF designer page. CreateContent clears the presentation manager and the
 * application, stops if a login is required, and then creates the designer and builds the page
 * HTML. Later requests arrive as presentation events. HandleEventInternal sends node, dialog-close
 * and explorer-menu events to the designer found in ev.Sender, and passes every other event to the
 * base provider. A command travels in ev.XmlAttributes["cmd"]. It is run at once, held on a
 * question form's Attributes until the user confirms, or turned into an upload form whose files
 * later reach UploadFiles through the _sender and _cmd request headers. Exceptions raised while
 * handling events or uploads go to HandleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using PrideRen.Html;
using TelbeVo;
using ZendeLin;


namespace SolnoLor
{
    /// <summary>
    /// Each designer lookup here is an as-cast on ev.Sender, so in HandleEventInternal an event
    /// from any other sender goes to HandleNonDesignerEvent instead of throwing.
    /// </summary>
    public class AEMFDesignerContentProvider : DesignerContentProvider
    {
        public AEMFDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
            : base(aContext, aSessionState)
        {
        }

        public AEMFDesignerContentProvider(Common.ContentProvider aProvider)
                : base(aProvider)
        {
        }

        /// <summary>
        /// The presentation manager is cleared and the application reset before the login check.
        /// The designer is created and the page HTML built only when no login is required, so a
        /// request that needs a login gets neither from this method.
        /// </summary>
        public override void CreateContent()
        {
            PresentationManager.Clear();
            App.Reset();
            if (LoginRequired(null)) return;

            subSession.FirstAccess = false;

            designer = AlfaExpandDesktop.CreateAEMFDesigner(App);
            SetCurrentUserForTechInfo();
            SetCurrentTagForTechInfo();
            CreatePageHtml();
        }

        /// <summary>
        /// Dispatches on ev.Type and ignores a null event. Any exception from a designer ends in
        /// HandleException instead of leaving this method, including one rethrown from the
        /// designer's State in HandleExplorerMenuEvent.
        /// </summary>
        protected override void HandleEventInternal(PresentationEvent ev)
        {
            try
            {
                if (ev == null) return;
                switch (ev.Type)
                {
                    // Showing an editor and selecting a node both go to the designer's
                    // ExecuteEvent. The type is set to None only after HandleDesignerResponse, so
                    // that call still sees the original event type.
                    case PresentationEventType.Editor_Show:
                    case PresentationEventType.Explorer_SelectNode:
                        {
                            WebDesignerBase d = GetDesigner(ev);
                            if (d != null)
                            {
                                d.ExecuteEvent(ev);
                                HandleDesignerResponse(d, ev);
                                ev.Type = PresentationEventType.None;
                            }
                            else
                                HandleNonDesignerEvent(ev);
                            break;

                        }
                    // Expand and collapse both pass the unchanged event to ToggleNode, with the
                    // same null-designer fallback as the case above.
                    case PresentationEventType.Explorer_ExpandNode:
                    case PresentationEventType.Explorer_CollapseNode:
                        {
                            WebDesignerBase d = GetDesigner(ev);
                            if (d != null)
                            {
                                d.ToggleNode(ev);
                                HandleDesignerResponse(d, ev);
                                ev.Type = PresentationEventType.None;
                            }
                            else
                                HandleNonDesignerEvent(ev);
                            break;
                        }
                    // Closing a dialog with no cmd attribute does nothing here. When a cmd is
                    // present, the event is marked handled first, so a close whose Result is
                    // anything but exactly "yes" ends without running the command.
                    case PresentationEventType.Message_Close:
                        string cmd = ev.XmlAttributes["cmd"];
                        if (!string.IsNullOrEmpty(cmd))
                        {
                            ev.Type = PresentationEventType.None;
                            if (ev.Result != "yes") return;
                            AlfaButton uploadBtn;
                            switch (cmd)
                            {
                                // Read and single merge don't run yet. They open a single-file
                                // upload form limited to .xml and put the command back on the
                                // event, and UploadFiles processes the chosen file later.
                                case "CmReadFromFile":
                                case "CmMergeFromFile":
                                    uploadBtn = new AlfaButton(ButtonOperation.CreateFromFile);
                                    uploadBtn.MultiSelect = false;
                                    ev.ActionInfo = new AlfaActionInfo(uploadBtn);
                                    ev.FileExt = ".xml";
                                    ev.XmlAttributes["cmd"] = cmd;
                                    CreateUploadFileForm(ev);
                                    break;
                                // These two commands are carried out by the provider itself, not
                                // by the designer.
                                case "ClearChanges":
                                    ClearMMChanges(ev);
                                    break;
                                case "RereadMM":
                                    RereadMM(ev);
                                    break;
                                // Changing the state saves the model before the designer runs the
                                // command. SaveModel runs even when the sender is not a designer.
                                case "CmSetStateToPlan":
                                case "CmSetStateToActive":
                                case "CmSetStateToRetired":
                                    SaveModel(ev);
                                    WebDesignerBase dd1 = GetDesigner(ev);
                                    if (dd1 != null)
                                    {
                                        dd1.ExecuteMenuCommand(cmd, ev);
                                        HandleDesignerResponse(dd1, ev);
                                    }
                                    else
                                        HandleNonDesignerEvent(ev);
                                    break;
                                // Any other confirmed command goes to the designer's
                                // ExecuteMenuCommand.
                                default:
                                    WebDesignerBase dd = GetDesigner(ev);
                                    if (dd != null)
                                    {
                                        dd.ExecuteMenuCommand(cmd, ev);
                                        HandleDesignerResponse(dd, ev);
                                    }
                                    else
                                        HandleNonDesignerEvent(ev);
                                    break;
                            }
                        }
                        break;
                    // Explorer menu commands go to HandleExplorerMenuEvent, which decides for each
                    // command whether to run it, confirm it, open an upload form or offer a
                    // download.
                    case PresentationEventType.Explorer_MenuCmd:
                        WebDesignerBase aDesigner = GetDesigner(ev);
                        if (aDesigner != null)
                            HandleExplorerMenuEvent((AlfaAEMFDesigner)aDesigner, ev);
                        else
                            HandleNonDesignerEvent(ev);
                        break;
                    default:
                        base.HandleEventInternal(ev);
                        break;

                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Yields null when the sender is missing or is not an AlfaAEMFDesigner. The event handlers
        /// above branch on that null, while AfterEditEvent uses the result directly.
        /// </summary>
        private AlfaAEMFDesigner GetDesigner(PresentationEvent ev)
        {
            AlfaAEMFDesigner aDesigner = ev.Sender as AlfaAEMFDesigner;
            return aDesigner;
        }

        /// <summary>
        /// Handles only two commands, and only when a cmd attribute is present and the result is
        /// positive. Every other case goes to the base class unchanged.
        /// </summary>
        protected override void AfterEditEvent(PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmd))
            {
                base.AfterEditEvent(ev);
                return;
            }

            if (!ev.IsResultPositive)
            {
                base.AfterEditEvent(ev);
                return;
            }

            switch (cmd)
            {
                // A failure recorded in the designer's State.Exception is shown as a message form
                // instead of a download. On success, the result file is offered under its file
                // name alone, so a path ending in \out\changes.xml downloads as changes.xml.
                // Without a file, the designer view is redrawn.
                case "CmSaveChangesByDate":
                    AlfaAEMFDesigner designerA = GetDesigner(ev);
                    designerA.ExecuteMenuCommand(cmd, ev);
                    if (designerA.State.Exception != null)
                    {
                        ev.Type = PresentationEventType.Message_Show;
                        ev.EventMessage = new EventMessage(designerA.State.Exception);
                        CreateMessageFormFromEvent(ev);
                        return;
                    }
                    string file = ev.ActionInfo.ResultFile;
                    if (!string.IsNullOrEmpty(file)) PrepareFileDownload(file, Path.GetFileName(file), "");
                    else HandleDesignerResponse(designerA, ev);
                    return;
                case "CmStartAssistant":
                    AlfaAEMFDesigner designerB = GetDesigner(ev);
                    designerB.ExecuteMenuCommand(cmd, ev);
                    HandleDesignerResponse(designerB, ev);
                    return;
                default:
                    base.AfterEditEvent(ev);
                    return;
            }
        }

        /// <summary>
        /// The base handler runs first and its return value is discarded, so this override always
        /// returns null. On a rescan, a changed tree gets a full designer response; otherwise only
        /// the current node is rebuilt, and nothing is rebuilt when there is no current node. The
        /// save button state is refreshed on every call.
        /// </summary>
        protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
        {
            base.HandlePropertyGridEvent(ev);

            if (ev.NeedRescan)
            {
                AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
                WebDesignerBase aDesigner = grid.GridOwner as WebDesignerBase;
                if (aDesigner.State.TreeChanged)
                    HandleDesignerResponse(aDesigner, ev);
                else
                {
                    if (aDesigner.State.Node != null)
                        RebuildTreeNodePartial(aDesigner, aDesigner.State.Node, true);
                }
            }

            SetSaveButtonState();

            return null;

        }

        /// <summary>
        /// A missing or empty cmd is ignored.
        /// </summary>
        private void HandleExplorerMenuEvent(AlfaAEMFDesigner aDesigner, PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmd)) return;
            switch (cmd)
            {
                case "CmFindNode":
                    CreateFindExplorerNodeForm(ev);
                    return;

                // Multi-file merge opens an upload form that accepts several .xml files.
                // UploadFiles checks all of them before it merges any.
                case "CmMergeFromFiles":
                    AlfaButton uploadBtn = new AlfaButton(ButtonOperation.CreateFromFile);
                    uploadBtn.MultiSelect = true;
                    ev.ActionInfo = new AlfaActionInfo(uploadBtn);
                    ev.FileExt = ".xml";
                    ev.XmlAttributes["cmd"] = cmd;
                    CreateUploadFileForm(ev);
                    return;
                // The designer writes the file and returns its path in ev.Result. An empty result
                // leads to no download and no redraw.
                case "CmSaveAs":
                    ev.XmlAttributes["cmd"] = cmd;
                    aDesigner.ExecuteMenuCommand(cmd, ev);
                    string file = ev.Result;
                    if (!string.IsNullOrEmpty(file)) PrepareFileDownload(file, Path.GetFileName(file), "");
                    return;
                // The assistant starts through the presentation manager: the designer prepares the
                // event, the manager handles it, and the provider processes the manager's
                // response.
                case "CmStartAssistant":
                    aDesigner.PreprocessEvent(ev);
                    PresentationManager.HandleEvent(ev);
                    ev = HandlePresentationManagerResponse(ev);
                    return;

                //filecommands and others are executed here
                default:
                    // Asks the designer for a prompt. An exception the designer stored while
                    // building it is rethrown here and reaches HandleException in
                    // HandleEventInternal. An empty prompt runs the command at once; otherwise the
                    // command is confirmed first.
                    string prompt = aDesigner.GetCommandPrompt(cmd);
                    if (aDesigner.State.Exception != null) throw aDesigner.State.Exception;
                    if (string.IsNullOrEmpty(prompt))
                    {
                        // A command may carry a prototype index in the form
                        // __protoIndex__<n>__protoCmd__<command>. For
                        // __protoIndex__2__protoCmd__CmNew, removing the prefix gives
                        // 2__protoCmd__CmNew. Element 0 parses to 2, element 1 (CmNew) becomes the
                        // command, and "2" is added to the event attributes under __protoIndex__.
                        // A non-numeric index is recorded as -1.
                        if (cmd.StartsWith("__protoIndex__") && cmd.Contains("__protoCmd__"))
                        {//extract prototype index if provided
                            string strCmd = cmd.Replace("__protoIndex__", "");
                            AlfaStrArray array = new AlfaStrArray(strCmd, "__protoCmd__");
                            int prototypeIndex = -1;
                            if (!int.TryParse(array[0], out prototypeIndex)) prototypeIndex = -1;
                            cmd = array[1];
                            //insert this index into properties
                            ev.XmlAttributes.Add("__protoIndex__", prototypeIndex.ToString());
                        }
                        
                        aDesigner.ExecuteMenuCommand(cmd, ev);
                        HandleDesignerResponse(aDesigner, ev);
                    }
                    else
                    {
                        // The prompt is shown as an OK/Cancel question. The command is kept both
                        // in ev.Arg and in the form's attributes, for the Message_Close case,
                        // which reads cmd back from the event's attributes.
                        ev.Type = PresentationEventType.Message_Show;
                        ev.Arg = cmd;
                        ev.EventMessage = new EventMessage(prompt, MessageType.Question, MessageBoxButtons.OKCancel);
                        MessageForm df = CreateMessageFormFromEvent(ev);
                        df.Attributes["cmd"] = cmd;
                    }
                    return;
            }

        }

        /// <summary>
        /// Upload counterpart for read and merge: read and single merge use only the first file,
        /// multi-file merge uses every file, and each used file must have a .xml extension. An
        /// unknown designer throws; a missing sender, file or command ends silently.
        /// </summary>
        public override void UploadFiles()
        {
            try
            {
                // The sender id from the _sender header is HTML-encoded before it is used to look
                // up the designer. An empty id ends the request without any response.
                string sender = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
                if (string.IsNullOrEmpty(sender)) return;
                AlfaAEMFDesigner aDesigner = App.FindObjectById(sender) as AlfaAEMFDesigner;
                if (aDesigner == null)
                    throw new Exception(Tr.Translate("System Error: Reusable Element Designer is not found."));
                // A missing designer has already thrown by this point; an empty file list or a
                // missing _cmd header ends silently after that check.
                IList<AlfaRequestFile> files = context.Files;
                if (files.Count < 1) return;
                string cmd = context.Headers["_cmd"];
                if (string.IsNullOrEmpty(cmd)) return;
                // The designer methods receive a new event whose sender is the designer and whose
                // cmd attribute is the uploaded command.
                PresentationEvent ev = new PresentationEvent();
                ev.Sender = aDesigner;
                ev.XmlAttributes["cmd"] = cmd;
                switch (cmd)
                {
                    case "CmReadFromFile":
                        AlfaRequestFile file = files[0];
                        // Path.GetExtension returns an empty string for a name without an
                        // extension, which fails the check. Case is ignored, so .XML passes.
                        string ext = Path.GetExtension(file.FileName);
                        if (!ext.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        aDesigner.CmReadFromFile(ev, file.InputStream);
                        break;

                    case "CmMergeFromFile":
                        AlfaRequestFile file2 = files[0];
                        string ext2 = Path.GetExtension(file2.FileName);
                        if (!ext2.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        aDesigner.CmMergeFromFile(ev, file2.InputStream);
                        break;

                    case "CmMergeFromFiles":
                        // Every file's extension is checked before the first merge, so a single
                        // non-XML file rejects the whole upload and nothing is merged. The merges
                        // then run in upload order against the same event.
                        foreach (AlfaRequestFile mf in files)
                        {
                            string mext = Path.GetExtension(mf.FileName);
                            if (!mext.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        }
                        foreach (AlfaRequestFile mf in files)
                            aDesigner.CmMergeFromFile(ev, mf.InputStream);
                        break;
                }
                // An unrecognised command runs no designer method but still gets a designer
                // response.
                HandleDesignerResponse(aDesigner, ev);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

    }
}
