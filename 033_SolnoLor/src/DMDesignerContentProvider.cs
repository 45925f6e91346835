/*
 * Serves the Diagram Model Designer page: CreateContent builds a fresh DM designer and its page,
 * and HandleEventInternal routes explorer clicks, menu commands and closed message boxes to the
 * designer found as the event's sender. A menu command runs at once, opens a Yes/No prompt whose
 * "yes" answer returns through the Message_Close branch, opens an edit dialog that AfterEditEvent
 * completes, or opens an upload form whose files arrive in UploadFiles. After each command the
 * inherited HandleDesignerResponse renders the designer's state. Editing an item template switches
 * the page to the shape designer through OpenShapeDesigner.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using TelbeVo;
using PrideRen;
using PrideRen.Html;

namespace SolnoLor
{
    public class DMDesignerContentProvider : DesignerContentProvider
    {

        public DMDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState) { }
        public DMDesignerContentProvider(Common.ContentProvider aProvider) : base(aProvider) { }

        /// <summary>
        /// Presentation and application state are cleared first, then the method stops if
        /// LoginRequired reports that a login is needed; only a logged-in session gets a new DM
        /// designer and page HTML.
        /// </summary>
        public override void CreateContent()
        {
            PresentationManager.Clear();
            App.Reset();

            if (LoginRequired(null)) return;

            subSession.FirstAccess = false;
            designer = ZendeLin.AlfaExpandDesktop.CreateDMDesigner(App);
            CreatePageHtml();
        }

        protected override void HandleEventInternal(PresentationEvent ev)
        {
            try
            {
                if (ev == null) return;

                switch (ev.Type)
                {
                    // The designer itself executes node selection and context-menu requests; after
                    // the page is updated the type is reset to None, marking the event as
                    // consumed.
                    case PresentationEventType.Explorer_SelectNode:
                    case PresentationEventType.Explorer_GetCntxMenu:
                        {
                            ZendeLin.AlfaDMDesigner dm = GetDesigner(ev);
                            dm.ExecuteEvent(ev);
                            HandleDesignerResponse(dm, ev);
                            ev.Type = PresentationEventType.None;
                            break;
                        }
                    // Expand and collapse only toggle the node in the designer before the same
                    // refresh and reset.
                    case PresentationEventType.Explorer_ExpandNode:
                    case PresentationEventType.Explorer_CollapseNode:
                        {
                            ZendeLin.AlfaDMDesigner dm = GetDesigner(ev);
                            dm.ToggleNode(ev);
                            HandleDesignerResponse(dm, ev);
                            ev.Type = PresentationEventType.None;
                            break;
                        }
                    case PresentationEventType.Message_Close:
                        {
                            // A closed message box without a "cmd" attribute is left as it is,
                            // Type included, so it is not treated as a designer prompt.
                            string cmd = ev.XmlAttributes["cmd"];
                            if (string.IsNullOrEmpty(cmd)) return;

                            ev.Type = PresentationEventType.None;
                            // Type is cleared before the answer is checked, so "no" or any answer
                            // other than exactly "yes" just dismisses the box without running the
                            // command.
                            if (ev.Result != "yes") return;

                            switch (cmd)
                            {
                                case "CmReadFromFile":
                                    {
                                        // Reading a model from file opens a single-select upload
                                        // form limited to .xml; UploadFiles later handles the same
                                        // command name, which it reads from the "_cmd" request
                                        // header.
                                        AlfaButton btn = new AlfaButton(ButtonOperation.Export);
                                        btn.MultiSelect = false;
                                        ev.ActionInfo = new AlfaActionInfo(btn);
                                        ev.FileExt = ".xml";
                                        ev.XmlAttributes["cmd"] = cmd;
                                        CreateUploadFileForm(ev);
                                        break;
                                    }
                                case "ClearChanges":
                                    {
                                        ClearMMChanges(ev);
                                        break;
                                    }
                                case "RereadMM":
                                    {
                                        RereadMM(ev);
                                        break;
                                    }
                                // Any other confirmed command, such as one prompted for by the
                                // default branch of HandleExplorerMenuEvent, is now run on the
                                // designer and the page refreshed.
                                default:
                                    {
                                        ZendeLin.AlfaDMDesigner designer = GetDesigner(ev);
                                        designer.ExecuteMenuCommand(cmd, ev);
                                        HandleDesignerResponse(designer, ev);
                                        break;
                                    }
                            }
                            break;
                        }
                    case PresentationEventType.Explorer_MenuCmd:
                        {
                            ZendeLin.AlfaDMDesigner designer = GetDesigner(ev);
                            HandleExplorerMenuEvent(designer, ev);
                            break;
                        }
                    default:
                        {
                            base.HandleEventInternal(ev);
                            break;
                        }
                }
            }
            catch (AlfaSolutionException ex)
            {
                // The AlfaSolutionException handler must come before the general one; only this
                // case also refreshes the save button state, and other exceptions are only
                // reported.
                HandleException(ex);
                SetSaveButtonState();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        /// <summary>
        /// Resolves the DM designer from the event's Sender; any other sender, null included,
        /// raises a translated system error that the callers' catch blocks report.
        /// </summary>
        private ZendeLin.AlfaDMDesigner GetDesigner(PresentationEvent ev)
        {
            ZendeLin.AlfaDMDesigner designer = ev.Sender as ZendeLin.AlfaDMDesigner;
            if (designer == null)
                throw new Exception(Tr.Translate("System Error: DM Designer is not found."));

            return designer;
        }

        /// <summary>
        /// Finishes commands whose edit dialog has closed; an event without a "cmd" attribute gets
        /// the base handling.
        /// </summary>
        protected override void AfterEditEvent(PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmd))
            {
                base.AfterEditEvent(ev);
                return;
            }

            // A non-positive result normally falls back to the base handling, but
            // CmNewCustomButton is run on the designer whatever the result.
            if (!ev.IsResultPositive && cmd != "CmNewCustomButton")
            {
                base.AfterEditEvent(ev);
                return;
            }

            switch (cmd)
            {
                case "CmSaveChangesByDate":
                    {
                        ZendeLin.AlfaDMDesigner designer = GetDesigner(ev);
                        designer.ExecuteMenuCommand(cmd, ev);
                        // A failure reported by the designer is shown as a message box, and the
                        // page is not refreshed.
                        if (designer.State.Exception != null)
                        {
                            ev.Type = PresentationEventType.Message_Show;
                            ev.EventMessage = new EventMessage(designer.State.Exception);
                            CreateMessageFormFromEvent(ev);
                            return;
                        }

                        // If the command produced a result file, the client is offered it for
                        // download under its bare file name; otherwise the designer's changes are
                        // rendered.
                        string docFile = ev.ActionInfo.ResultFile;
                        if (!string.IsNullOrEmpty(docFile))
                            PrepareFileDownload(docFile, System.IO.Path.GetFileName(docFile), "");
                        else
                            HandleDesignerResponse(designer, ev);
                        break;
                    }
                // Most of these are the commands that HandleExplorerMenuEvent opens as edit
                // dialogs through the PresentationManager; here the finished dialog is applied to
                // the designer.
                case "CmNewStandardButton":
                case "CmNewCustomButton":
                case "CmNewConnection":
                case "CmNewConFromClass":
                case "CmNewNode":
                case "CmNewCustomDescription":
                case "CmNewCustomItem":
                    {
                        ZendeLin.AlfaDMDesigner designer = GetDesigner(ev);
                        designer.ExecuteMenuCommand(cmd, ev);
                        HandleDesignerResponse(designer, ev);
                        break;
                    }
                default:
                    {
                        base.AfterEditEvent(ev);
                        break;
                    }
            }
        }

        /// <summary>
        /// After the base grid handling, a rescan request redraws the whole tree when the designer
        /// reports a tree change, else rebuilds only its current node if one is set; the save
        /// button is refreshed in every case and null is always returned.
        /// </summary>
        protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
        {
            base.HandlePropertyGridEvent(ev);

            if (ev.NeedRescan)
            {
                AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
                PrideRen.Expand.WebDesignerBase dm = (grid.GridOwner as PrideRen.Expand.WebDesignerBase);
                if (dm.State.TreeChanged)
                    HandleDesignerResponse(dm, ev);
                else if (dm.State.Node != null)
                    RebuildTreeNodePartial(dm, dm.State.Node, true);

            }
            SetSaveButtonState();
            return null;
        }
 
        /// <summary>
        /// CmFindNode - Name based search
        /// CmEditItem - open diagram shape designer
        /// CmMergeFromFiles - load from file= for import desktop diagram
        /// </summary>
        private void HandleExplorerMenuEvent(ZendeLin.AlfaDMDesigner aDesigner, PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmd)) return;

            // An event without a "cmd" attribute was dropped above. Commands here either run at
            // once, wait for a Yes/No prompt tagged with the command, open an edit dialog that
            // AfterEditEvent completes, or open an upload form that UploadFiles completes.
            switch (cmd)
            {
                case "CmFindNode":
                    CreateFindExplorerNodeForm(ev);
                    break;
                case "CmEditItem":
                    // The selected node's Tag is passed on; OpenShapeDesigner uses its qualified
                    // name only when it is an AlfaDiagram, otherwise the Shape parameter is empty.
                    // Setting ev to null only affects this local variable.
                    OpenShapeDesigner(aDesigner.SelectedNode.Tag, aDesigner);
                    ev = null;
                    break;
                case "CmMergeFromFiles":
                    AlfaButton b = new AlfaButton(ButtonOperation.Export);
                    // Merging accepts several files in one upload, unlike CmReadFromFile, whose
                    // form is single-select.
                    b.MultiSelect = true;
                    ev.ActionInfo = new AlfaActionInfo(b);
                    ev.FileExt = ".xml";
                    ev.XmlAttributes["cmd"] = cmd;
                    CreateUploadFileForm(ev);
                    break;
                case "CmSaveAs":
                    ev.XmlAttributes["cmd"] = cmd;
                    aDesigner.ExecuteMenuCommand(cmd, ev);
                    // CmSaveAs returns the path of the written file in ev.Result; an empty result
                    // means nothing is offered for download.
                    string file = ev.Result;
                    if (!string.IsNullOrEmpty(file))
                        PrepareFileDownload(file, System.IO.Path.GetFileName(file), "");
                    break;
                case "CmNewStandardButton":
                case "CmNewCustomButton":
                case "CmNewConFromClass":
                case "CmNewNode":
                case "CmNewCustomDescription":
                case "CmNewCustomItem":
                    // The designer prepares the event before the PresentationManager turns it into
                    // an edit dialog, whose outcome is applied by the matching case in
                    // AfterEditEvent.
                    aDesigner.PreprocessEvent(ev);
                    PresentationManager.HandleEvent(ev);
                    ev = HandlePresentationManagerResponse(ev);
                    break;
                case "CmPaste":
                    // Result and Message are cleared so that only a message set by this paste
                    // counts; a non-empty message becomes a Yes/No question tagged with CmPaste,
                    // and the page is not refreshed until it is answered.
                    ev.Result = "";
                    ev.Message = "";
                    aDesigner.ExecuteMenuCommand(cmd, ev);
                    if (!string.IsNullOrEmpty(ev.Message))
                    {
                        ev.Type = PresentationEventType.Message_Show;
                        ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, MessageBoxButtons.YesNo);
                        TelbeVo.MessageForm mf = CreateMessageFormFromEvent(ev);
                        mf.Attributes["cmd"] = cmd;
                        return;
                    }
                    HandleDesignerResponse(aDesigner, ev);
                    break;
                default:
                    {
                        // Asking for the prompt can itself fail, so the designer's stored
                        // exception is rethrown for HandleEventInternal to report. A command
                        // without a prompt runs at once; one with a prompt waits for "yes" in the
                        // Message_Close branch.
                        string prompt = aDesigner.GetCommandPrompt(cmd);
                        if (aDesigner.State.Exception != null)
                            throw aDesigner.State.Exception;

                        if (string.IsNullOrEmpty(prompt))
                        {
                            aDesigner.ExecuteMenuCommand(cmd, ev);
                            HandleDesignerResponse(aDesigner, ev);
                        }
                        else
                        {
                            ev.Type = PresentationEventType.Message_Show;
                            ev.EventMessage = new EventMessage(prompt, MessageType.Question, MessageBoxButtons.YesNo);
                            TelbeVo.MessageForm mf = CreateMessageFormFromEvent(ev);
                            mf.Attributes["cmd"] = cmd;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Receives files posted by the upload forms. A missing "_sender" header, no files or no
        /// "_cmd" header ends the request without a response, while a sender id that matches no DM
        /// designer raises an error that HandleException reports.
        /// </summary>
        public override void UploadFiles()
        {
            try
            {
                string aSrc = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
                if (string.IsNullOrEmpty(aSrc)) return;

                ZendeLin.AlfaDMDesigner designer = App.FindObjectById(aSrc) as ZendeLin.AlfaDMDesigner;
                if (designer == null)
                    throw new Exception(Tr.Translate("System Error: DM Designer is not found."));

                IList<AlfaRequestFile> files = context.Files;
                if (files.Count < 1) return;

                string cmd = context.Headers["_cmd"];
                if (string.IsNullOrEmpty(cmd)) return;

                PresentationEvent ev = new PresentationEvent();
                ev.Sender = designer;
                ev.XmlAttributes["cmd"] = cmd;

                switch (cmd)
                {
                    case "CmReadFromFile":
                        {
                            // Only the first file is read; its extension must be .xml in any
                            // letter case, so "Model.XML" passes while "Model.txt" or a name
                            // without extension raises an AlfaSolutionException.
                            AlfaRequestFile f0 = files[0];
                            string f0Ext = System.IO.Path.GetExtension(f0.FileName);
                            if (!f0Ext.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

                            designer.CmReadFromFile(ev, f0.InputStream);
                            break;
                        }
                    case "CmMergeFromFiles":
                        {
                            List<System.IO.Stream> lst = new List<System.IO.Stream>();
                            // Every file must be .xml; one wrong file aborts the whole merge
                            // before CmMergeFromFiles is called, so no file is merged.
                            foreach (AlfaRequestFile f in files)
                            {
                                string fExt = System.IO.Path.GetExtension(f.FileName);
                                if (!fExt.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                                    throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

                                lst.Add(f.InputStream);
                            }
                            designer.CmMergeFromFiles(ev, lst);
                            break;
                        }
                }

                // Commands other than these two still reach this refresh, with an event that only
                // names the command.
                HandleDesignerResponse(designer, ev);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Switches the page to the shape designer for an item template, building its URL from the
        /// current page address and handing the result to a DShapeDesignerContentProvider.
        /// </summary>
        protected void OpenShapeDesigner(object anObj, ZendeLin.AlfaDMDesigner aDesigner)
        {
            string qualifiedName = "";

            if (anObj is AlfaDiagram)
            {
                AlfaDiagram dd = anObj as AlfaDiagram;
                qualifiedName = dd.GetQualifiedName();
            }

            // PageUrl must be an absolute URI, otherwise the Uri constructor throws. For example,
            // an address ending in "?id=5" keeps its path, loses that query and gains "?Shape="
            // with the escaped qualified name and "&Activator=" with the escaped module name; the
            // dots in "Standard.A_DiagramFolder" are left unescaped by Uri.EscapeDataString.
            Uri tempUri = new Uri(PageUrl);
            string url = tempUri.OriginalString;
            if (!String.IsNullOrEmpty(tempUri.Query)) url = url.Replace(tempUri.Query, "");
            url = url + "?Shape=" + Uri.EscapeDataString(qualifiedName);

            url = url + "&Activator=" + Uri.EscapeDataString(aDesigner.GetExpandModuleName());
            PageUrl = url;

            // ?Shape=Standard.A_DiagramFolder
            DShapeDesignerContentProvider provider = new DShapeDesignerContentProvider(this);
            // The shape provider is built on this provider, and its CreateContent reads this "url"
            // attribute from args to choose the shape and activator module; its content objects
            // are then appended to this response.
            args.SetAttribute("url", url);

            provider.CreateContent();
            contentObjects.AddRange(provider.ContentObjects);
        }
    }
}
