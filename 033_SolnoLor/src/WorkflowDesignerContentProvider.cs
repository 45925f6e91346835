/*
 * Serves the workflow designer page. It builds the page for a signed-in user and routes browser
 * events, menu commands, confirmation answers and uploaded files to the AlfaWorkflowDesigner that
 * sent them. A command that needs a file first opens an upload form; the upload comes back through
 * UploadFiles, whose _sender and _cmd headers identify the designer and command again. A command
 * with a confirmation prompt goes out as a yes/no message, and the answer returns as
 * Message_Close. Events with no designer sender go to HandleNonDesignerEvent, and other event
 * types go to the base class.
 */
using SolnoLor.Common;
using SolnoLor.Code;
using PrideRen;
using PrideRen.Expand;
using QuanoLix;
using AlfaCore;
using System.Web;
using TelbeVo;
using System.Web.UI;
using System;
using ZendeLin;
using System.IO;


namespace SolnoLor
{
    public class WorkflowDesignerContentProvider : DesignerContentProvider
    {
        public WorkflowDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
            : base(aContext, aSessionState)
        {

        }

        public WorkflowDesignerContentProvider(ContentProvider aProvider)
            : base(aProvider)
        {

        }
        /// <summary>
        /// Presentation and application state are reset before the login check, and when
        /// LoginRequired returns true nothing else is built. Otherwise the session leaves
        /// first-access mode, and a new workflow designer is created for App. The tech-info fields
        /// are set before CreatePageHtml renders the page.
        /// </summary>
        public override void CreateContent()
        {
            PresentationManager.Clear();
            App.Reset();
            if (LoginRequired(null))
            {
                return;
            }

            subSession.FirstAccess = false;

            designer = AlfaExpandDesktop.CreateWorkflowDesigner(App);

            SetCurrentUserForTechInfo();
            SetCurrentTagForTechInfo();
            CreatePageHtml();
        }

        /// <summary>
        /// Every exception raised while handling an event goes to HandleException instead of
        /// propagating. Events handled by a designer get Type None afterwards.
        /// </summary>
        protected override void HandleEventInternal(PresentationEvent ev)
        {
            try
            {
                if (ev == null)
                    return;

                switch (ev.Type)
                {
                    // Double-click and node selection run the designer's own event logic, and
                    // HandleDesignerResponse then refreshes the page from the designer's state.
                    case PresentationEventType.DoubleClick:
                    case PresentationEventType.Explorer_SelectNode:
                        WebDesignerBase designer = GetDesigner(ev);

                        if (designer != null)
                        {
                            designer.ExecuteEvent(ev);

                            HandleDesignerResponse(designer, ev);
                            ev.Type = PresentationEventType.None;
                        }
                        else
                        {
                            HandleNonDesignerEvent(ev);
                        }
                        break;
                    case PresentationEventType.Explorer_ExpandNode:
                    // Expand and collapse only toggle the node in the designer's tree before the
                    // refresh.
                    case PresentationEventType.Explorer_CollapseNode:
                        WebDesignerBase designer2 = GetDesigner(ev);

                        if (designer2 != null)
                        {
                            designer2.ToggleNode(ev);

                            HandleDesignerResponse(designer2, ev);
                            ev.Type = PresentationEventType.None;
                        }
                        else
                        {
                            HandleNonDesignerEvent(ev);
                        }
                        break;
                    // Message_Close carries the answer to an earlier confirmation; the cmd
                    // attribute names the waiting command, which the default branch of
                    // HandleExplorerMenuEvent puts on the message form.
                    case PresentationEventType.Message_Close:
                        AlfaButton button;
                        WebDesignerBase designer3;

                        string cmdName = ev.XmlAttributes["cmd"];
                        if (string.IsNullOrEmpty(cmdName))
                            break;

                        // The event is marked consumed before the answer is checked, so any answer
                        // other than "yes" ends handling with nothing done.
                        ev.Type = PresentationEventType.None;
                        if (ev.Result != "yes")
                            return;
                        switch (cmdName)
                        {
                            // These commands do not run yet. An upload form for a single .xml file
                            // opens, and it keeps cmd so that UploadFiles can finish the command
                            // once the file arrives.
                            case "CmReadFromFile":
                            case "CmMergeFromFile":
                                button = new AlfaButton(ButtonOperation.UploadFile);
                                button.MultiSelect = false;
                                ev.ActionInfo = new AlfaActionInfo(button);
                                ev.FileExt = ".xml";
                                ev.XmlAttributes["cmd"] = cmdName;
                                CreateUploadFileForm(ev);
                                break;
                            case "ClearChanges":
                                ClearMMChanges(ev);

                                break;
                            case "RereadMM":
                                RereadMM(ev);
                                break;
                            // State changes call SaveModel first and only then let the designer
                            // run the command.
                            case "CmSetStateToPlan":
                            case "CmSetStateToActive":
                            case "CmSetStateToRetired":
                                SaveModel(ev);
                                designer3 = GetDesigner(ev);
                                if (designer3 != null)
                                {
                                    designer3.ExecuteMenuCommand(cmdName, ev);
                                    HandleDesignerResponse(designer3, ev);
                                }
                                else
                                {
                                    HandleNonDesignerEvent(ev);
                                }
                                break;
                            // A migration definition is uploaded the same way, as one .xml file,
                            // and read later in UploadFiles.
                            case "CmReadMigrationDef":
                                button = new AlfaButton(ButtonOperation.UploadFile);
                                button.MultiSelect = false;
                                ev.ActionInfo = new AlfaActionInfo(button);
                                ev.FileExt = ".xml";
                                ev.XmlAttributes["cmd"] = cmdName;
                                CreateUploadFileForm(ev);
                                break;
                            // Any other confirmed command runs on the designer like a menu
                            // command, followed by a refresh.
                            default:
                                WebDesignerBase designer4 = GetDesigner(ev);
                                if (designer4 != null)
                                {
                                    designer4.ExecuteMenuCommand(cmdName, ev);
                                    HandleDesignerResponse(designer4, ev);
                                }
                                else
                                {
                                    HandleNonDesignerEvent(ev);
                                }
                                break;
                        }
                        break;
                    // GetDesigner returns only AlfaWorkflowDesigner or null, so the cast holds for
                    // every non-null result.
                    case PresentationEventType.Explorer_MenuCmd:
                        WebDesignerBase explorerDesigner = GetDesigner(ev);
                        if (explorerDesigner != null)
                            HandleExplorerMenuEvent((AlfaWorkflowDesigner)explorerDesigner, ev);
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
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        /// <summary>
        /// Returns the sender when it is an AlfaWorkflowDesigner and null otherwise;
        /// HandleEventInternal sends every null result to HandleNonDesignerEvent.
        /// </summary>
        AlfaWorkflowDesigner GetDesigner(PresentationEvent ev)
        {
            AlfaWorkflowDesigner designer = ev.Sender as AlfaWorkflowDesigner;
            return designer;
        }
        /// <summary>
        /// Runs when an edit form closes. The base handling runs when cmd is missing, when the
        /// result is not positive, or for any command other than CmSaveChangesByDate and
        /// CmOpenMigrationDef.
        /// </summary>
        protected override void AfterEditEvent(PresentationEvent ev)
        {
            string cmdName = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmdName))
            {
                base.AfterEditEvent(ev);
                return;
            }
            if (!ev.IsResultPositive)
            {
                base.AfterEditEvent(ev);
                return;
            }
            switch (cmdName)
            {
                case "CmSaveChangesByDate":
                    // Here the sender is expected to be a workflow designer; the result of
                    // GetDesigner is used directly.
                    AlfaWorkflowDesigner designer = GetDesigner(ev);
                    designer.ExecuteMenuCommand(cmdName, ev);
                    // If the command recorded an exception on the designer's state, the event
                    // becomes a message box showing it, and no download or refresh follows.
                    if (designer.State.Exception != null)
                    {
                        ev.Type = PresentationEventType.Message_Show;
                        ev.EventMessage = new EventMessage(designer.State.Exception);
                        CreateMessageFormFromEvent(ev);
                        break;
                    }
                    // A non-empty result file is offered for download under its own file name;
                    // otherwise the page is refreshed from the designer.
                    string resFile = ev.ActionInfo.ResultFile;
                    if (!string.IsNullOrEmpty(resFile))
                        PrepareFileDownload(resFile, Path.GetFileName(resFile), "");
                    else
                        HandleDesignerResponse(designer, ev);
                    break;
                case "CmOpenMigrationDef":
                    AlfaWorkflowDesigner designer2 = GetDesigner(ev);
                    designer2.ExecuteMenuCommand(cmdName, ev);
                    HandleDesignerResponse(designer2, ev);
                    break;
                default:
                    base.AfterEditEvent(ev);
                    break;
            }


            return;

        }

        /// <summary>
        /// After the base class applies the property change, a rescan refreshes the designer. A
        /// changed tree gets the full response; otherwise only the state's current node is rebuilt,
        /// and nothing is rebuilt when that node is null. The save button state is updated in every
        /// case, and null is always returned.
        /// </summary>
        protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
        {

            base.HandlePropertyGridEvent(ev);
            if (ev.NeedRescan)
            {
                AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
                WebDesignerBase designer = grid.GridOwner as WebDesignerBase;
                if (designer.State.TreeChanged)
                    HandleDesignerResponse(designer, ev);
                else
                {
                    if (designer.State.Node != null)
                    {
                        RebuildTreeNodePartial(designer, designer.State.Node, true);
                    }
                }
            }
            SetSaveButtonState();
            return null;
        }


        /// <summary>
        /// Runs a command from the explorer context menu of the given designer; a missing cmd
        /// attribute ends it silently.
        /// </summary>
        void HandleExplorerMenuEvent(AlfaWorkflowDesigner aDesigner, PresentationEvent ev)
        {
            string cmdName = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmdName))
                return;
            AlfaWorkflowStepTemplate step;
            AlfaViewDef viewDef;
            AlfaViewDef graphicViewDef;
            AlfaReport report;
            AlfaObjectViewDef objectView;
            AlfaButton button;
            string txtFile;
            string autoCmd;
            switch (cmdName)
            {
                case "CmFindNode":
                    CreateFindExplorerNodeForm(ev);
                    break;
                case "CmCustomizeView":
                    // The selected step template's type picks the customization to open, always in
                    // the CustomizeWFView test mode with the step's view and view scheme; any step
                    // type not listed does nothing.
                    step = aDesigner.SelectedNode.Tag as AlfaWorkflowStepTemplate;
                    switch (step.Type)
                    {
                        case AlfaWorkflowStepTemplate.Types.Editor:
                            viewDef = App.ModelSource.ViewManager.GetEditViewDef(step.View);
                            CustomizeEditor(viewDef, step.ViewScheme, AlfaViewTestMode.CustomizeWFView, step.CustomEditor);
                            break;
                        case AlfaWorkflowStepTemplate.Types.GraphicView:
                            graphicViewDef = App.ModelSource.ViewManager.GetGraphicViewDef(step.View);
                            CustomizeGraphicView(graphicViewDef, step.ViewScheme, AlfaViewTestMode.CustomizeWFView);
                            break;
                        case AlfaWorkflowStepTemplate.Types.Report:
                            report = App.ModelSource.ReportManager.GetReport(step.View);
                            CustomizeReport(report, step.ViewScheme, AlfaViewTestMode.CustomizeWFView);
                            break;
                        case AlfaWorkflowStepTemplate.Types.Navigate:
                            objectView = App.ModelSource.ViewManager.GetObjectViewDef(step.View);
                            CustomizeObjectView(objectView, step.ViewScheme, AlfaViewTestMode.CustomizeWFView);
                            break;
                    }
                    break;
                case "CmMergeFromFiles":
                    // Unlike the single-file commands, this one allows several files in one
                    // upload.
                    button = new AlfaButton(ButtonOperation.UploadFile);
                    button.MultiSelect = true;
                    ev.ActionInfo = new AlfaActionInfo(button);
                    ev.FileExt = ".xml";
                    ev.XmlAttributes["cmd"] = cmdName;
                    CreateUploadFileForm(ev);
                    break;
                case "CmSaveAs":
                    // CmSaveAs returns a file path in ev.Result; when it is set, that file is
                    // offered for download under its own name.
                    ev.XmlAttributes["cmd"] = cmdName;
                    aDesigner.ExecuteMenuCommand(cmdName, ev);
                    txtFile = ev.Result;
                    if (!string.IsNullOrEmpty(txtFile))
                        PrepareFileDownload(txtFile, Path.GetFileName(txtFile), "");
                    break;
                case "CmOpenDiagram":
                    // Setting ev to null changes only this method's parameter; the caller's
                    // reference is not affected.
                    this.OpenWFDiagramDesigner(aDesigner.SelectedNode.Tag, aDesigner);
                    ev = null;//end processing
                    break;
                case "CmOpenMigrationDef":
                    // The designer prepares the event, the presentation manager handles it, and
                    // that manager's response is then processed.
                    aDesigner.PreprocessEvent(ev);
                    PresentationManager.HandleEvent(ev);
                    ev = HandlePresentationManagerResponse(ev);
                    break;
                default:
                    // An empty prompt means the command runs at once. An exception the designer
                    // recorded while building the prompt is rethrown, and HandleEventInternal's
                    // catch reports it.
                    autoCmd = aDesigner.GetCommandPrompt(cmdName);
                    if (aDesigner.State.Exception != null)
                    {
                        throw aDesigner.State.Exception;
                    }
                    if (string.IsNullOrEmpty(autoCmd))
                    {
                        aDesigner.ExecuteMenuCommand(cmdName, ev);
                        HandleDesignerResponse(aDesigner, ev);
                    }
                    else
                    {
                        // The question keeps the command name in Arg and in the form's cmd
                        // attribute, so the yes/no answer can be matched to the command.
                        ev.Type = PresentationEventType.Message_Show;
                        ev.Arg = cmdName;
                        ev.EventMessage = new EventMessage(autoCmd, MessageType.Question, MessageBoxButtons.YesNo);
                        MessageForm form = CreateMessageFormFromEvent(ev);
                        form.Attributes["cmd"] = cmdName;
                    }
                    break;
            }

        }

        /// <summary>
        /// A missing sender header, no files or a missing _cmd header ends silently. An unknown
        /// designer throws, and HandleException reports it. Only the first file is read, except for
        /// CmMergeFromFiles, which merges every uploaded file. An unknown command still refreshes
        /// the designer without any action.
        /// </summary>
        public override void UploadFiles()
        {
            try
            {
                // The _sender header is encoded before it is used as an object ID, and a missing
                // value ends the request silently.
                string senderId = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
                if (string.IsNullOrEmpty(senderId))
                    return;
                AlfaWorkflowDesigner designer = App.FindObjectById(senderId) as AlfaWorkflowDesigner;
                if (designer == null)
                    throw new Exception(Tr.Translate("System Error: Workflow Designer is not found."));

                var files = context.Files;
                if (files.Count < 1)
                    return;
                string cmdName = context.Headers["_cmd"];
                if (string.IsNullOrEmpty(cmdName))
                    return;

                // A new event is built with the designer as sender and the command in cmd, for the
                // designer calls and the refresh below.
                PresentationEvent ev = new PresentationEvent();
                ev.Sender = designer;
                ev.XmlAttributes["cmd"] = cmdName;
                switch (cmdName)
                {
                    case "CmReadFromFile":
                        AlfaRequestFile file = files[0];
                        string ext = Path.GetExtension(file.FileName);
                        // The comparison ignores case, so ".XML" passes. A file name with no
                        // extension yields an empty string and is rejected.
                        if (!ext.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        designer.CmReadFromFile(ev, file.InputStream);
                        break;
                    case "CmMergeFromFile":
                        AlfaRequestFile file2 = files[0];
                        string ext2 = Path.GetExtension(file2.FileName);
                        if (!ext2.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        designer.CmMergeFromFile(ev, file2.InputStream);
                        break;
                    case "CmMergeFromFiles":
                        // Files are merged in upload order. A non-XML file stops the loop with an
                        // exception after the earlier files have already been merged.
                        for (int i = 0; i < files.Count; i++)
                        {
                            AlfaRequestFile mergeFile = files[i];
                            string mergeExt = Path.GetExtension(mergeFile.FileName);
                            if (!mergeExt.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                            designer.CmMergeFromFile(ev, mergeFile.InputStream);
                        }
                        break;
                    case "CmReadMigrationDef":
                        AlfaRequestFile file3 = files[0];
                        string ext3 = Path.GetExtension(file3.FileName);
                        if (!ext3.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        designer.CmReadMigrationDef(ev, file3.InputStream);
                        break;
                }
                HandleDesignerResponse(designer, ev);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            return;

        }
        /// <summary>
        /// Switches the page to the workflow diagram designer. Template holds the template name,
        /// which stays empty unless the object is an AlfaWorkflowTemplate; Activator holds the
        /// designer's expand module name. Both are URL-escaped. Example: .../Designer.aspx?x=1 for
        /// template Order becomes .../Designer.aspx?Template=Order&amp;Activator= followed by the
        /// escaped module name.
        /// </summary>
        protected void OpenWFDiagramDesigner(Object anObj, AlfaWorkflowDesigner aDesigner)
        {
            string templateName = "";

            if (anObj is AlfaWorkflowTemplate)
            {
                AlfaWorkflowTemplate objApp = anObj as AlfaWorkflowTemplate;

                templateName = objApp.Name;
            }
            Uri uri = new Uri(this.PageUrl);
            string absoluteUri = uri.OriginalString;
            // The emptiness check matters because String.Replace throws on an empty search string;
            // Replace removes every occurrence of the query text.
            if (!String.IsNullOrEmpty(uri.Query)) absoluteUri = absoluteUri.Replace(uri.Query, "");
            absoluteUri = absoluteUri + "?Template=" + Uri.EscapeDataString(templateName);
            absoluteUri = absoluteUri + "&Activator=" + Uri.EscapeDataString(aDesigner.GetExpandModuleName());
            // PageUrl is updated before the diagram provider is created from this provider.
            this.PageUrl = absoluteUri;

            WFDiagramDesignerContentProvider diaDesignerProvider = new WFDiagramDesignerContentProvider(this);
            args.SetAttribute("url", absoluteUri);
            diaDesignerProvider.CreateContent();

            // The diagram provider's content objects are added to this page's content, so its page
            // replaces the designer's in this response.
            contentObjects.AddRange(diaDesignerProvider.ContentObjects);
        }

    }
}
