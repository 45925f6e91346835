/*
 * Drives a design-time explorer tree whose nodes, selection, context menus and commands come from
 * an ExpandDesigner taken from the view definition, or from script handlers called by name when
 * there is no designer. Init creates the explorer. The first RescanTree builds the designer and a
 * detail view, which selection events then host in the explorer's right part. HandleExplorerEvent
 * maps each explorer event to designer or handler calls and adds response parts to the event. A
 * menu command that needs a prompt takes two events: the first shows the prompt and remembers the
 * command, and the prompt-close event runs it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Expand;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using PrideRen.ContentArea;

namespace PrideRen
{
    public class AlfaPresentationDesignTree : AlfaPresentationObject, IExplorer
    {
        #region Constant
        /// <summary>
        /// Handler names that CallMethod resolves; the event code uses them only when Designer is
        /// null.
        /// </summary>
        public const string METHOD_OnGetExplorerNodes = "OnGetExplorerNodes";
        public const string METHOD_OnSelectExplorerNode = "OnSelectExplorerNode";
        public const string METHOD_OnGetExplorerMenu = "OnGetExplorerMenu";
        public const string METHOD_OnExecuteExplorerMenu = "OnExecuteExplorerMenu";
        public const string METHOD_OnGetCommandPrompt = "OnGetCommandPrompt";
        #endregion //Constant
        #region Fields
        /// <summary>
        /// Created in Init, so SelectedNode and the event handling need Init to have run.
        /// </summary>
        protected AlfaExplorer explorer;

        protected AlfaPresentationPropertyGrid grid;
        protected AlfaExplNode searchNode;
        /// <summary>
        /// GetObjectData rescans the tree while this is false.
        /// </summary>
        protected bool bTreeCreated = false;
        protected int treeWidth = 400;
        /// <summary>
        /// Command whose prompt is open; the prompt-close event executes it.
        /// </summary>
        private string _lastCmd = "";
        #endregion //Fields

        #region Accessor 

        internal AlfaView DetailView { get; set; }


        public WebDesignerState State_OLD { get; set; } = new WebDesignerState();
        public int SavedWidth { get; set; } = 300;

        public ExpandDesigner Designer { get; set; }

        internal AlfaControl GridControl { get; set; }




        public AlfaExplorer Explorer
        {
            get { return explorer; }
        }

        public AlfaPresentationPropertyGrid Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        public int ExplorerWidth
        {
            get { return treeWidth; }
            set { treeWidth = value; }
        }
        public AlfaExplNode SelectedNode
        {
            get { return explorer.SelectedNode; }
            set { explorer.SelectedNode = value; }
        }
        #endregion //Accessor
        /// <summary>
        /// Set by the first RescanTree, so the designer and detail view are built once, even when
        /// the view definition is not a designer definition.
        /// </summary>
        private bool bInit;

        #region Constructors
        public AlfaPresentationDesignTree(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            objDef = new AlfaPresentationDef();
        }
        #endregion //Constructors

        #region Methods
        public override void Init()
        {
            base.Init();
            explorer = new AlfaExplorer(ms);
        }

        public override bool GetObjectData()
        {
            if (!bTreeCreated)
            {
                RescanTree();
            }
            return true;
        }

        public void RescanTree()
        {
            // While event calls are blocked, the tree is left as it is and earlier errors are not
            // cleared.
            if (this.BlockEventCalls == true)
            {
                return;
            }
            // Clearing first means errorState afterwards holds only errors from this rescan's
            // handler call.
            this.errorState.Clear();
            if (!bInit)
            {
                var d = View.ViewDef as ExpandDesignerViewDef;
                if (d != null)
                {
                    // The detail view gets the designer view's run-time id plus _OV and a child of
                    // this view's globals, and it is initialised before the designer receives this
                    // object.
                    AlfaView dw = new AlfaView(ms, d.DetailViewDefinition, d.RunTimeIdStr + "_OV");
                    dw.Globals = View.Globals.CreateNext("View");
                    dw.Init();
                    this.DetailView = dw;
                    Designer = d.Designer;
                    Designer.Init(this);
                }

                bInit = true;
            }


            if (Designer != null)
            {
                Designer.RescanTree(null);
            }
            else
            {
                CallMethod(METHOD_OnGetExplorerNodes, this);
            }
        }

        public void HandleExplorerEvent(PresentationEvent ev, AlfaPresentationManager poManager)
        {
            switch (ev.Type)
            {
                case PresentationEventType.Explorer_ExpandNodeInfo:
                    // The payload's nodes array lists the ids to expand; it is null when the key
                    // is absent.
                    var nodes = ev.EventPayload.ContainsKey("nodes") ? ev.EventPayload["nodes"].ToObject<string[]>() : null;
                    var res = explorer.ExpandNodesByNodeIDs(nodes);
                    var isFullNodeSetUpdateRequired = res.Item1;
                    var expandNodes = res.Item2;
                    var explorerUpdateModelFactory = ms.ServiceProvider.GetService(typeof(PresentationExplorerUpdateModelFactory)) as PresentationExplorerUpdateModelFactory;

                    ResponseModelPart explorerUpdateResponse;

                    // The first tuple item asks for the whole tree to be resent; otherwise only
                    // the expanded nodes are sent, or an empty response when none expanded.
                    if (isFullNodeSetUpdateRequired)
                    {
                        explorerUpdateResponse = explorerUpdateModelFactory.CreateExplorerAllNodesUpdateModel(Id, (AlfaExplNode)explorer.RootNode);
                    }
                    else if (expandNodes.Any())
                    {
                        explorerUpdateResponse = explorerUpdateModelFactory.CreateExplorerUpdateModel(expandNodes, Id);
                    }
                    else
                    {
                        explorerUpdateResponse = EmptyResponseModel.Default;
                    }
                    ev.ResponseParts.Add(explorerUpdateResponse);
                    break;
                case PresentationEventType.Explorer_SelectNode:
                    {

                        // node is null when the event has no id, the id is unknown or the node has
                        // no Tag, and the designer or handler receives that null as it is.
                        var node = GetNodeByEvent(ev);
                        if (Designer != null)
                        {
                            Designer.SelectNode(node);
                        }
                        else
                        {
                            CallMethod(METHOD_OnSelectExplorerNode, this, node);
                        }
                        // The detail view is re-sent into the explorer's right part for every
                        // selection, addressed by a hosting id derived from this object's id.
                        var resp = (ViewHostingModel)ms.ServiceProvider.GetRequiredService<ViewHostingModelFactory>().Create(DetailView, ViewHostingLocation.ExplorerRightPart);
                        resp.HostingElementId = PresentationExplorerModel.GetRightViewHostingId(this.id);
                        ev.ResponseParts.Add(resp);
                        break;
                    }
                case PresentationEventType.Explorer_GetCntxMenu:
                    {
                        // The node id in Result is copied to Arg before the lookup.
                        ev.Arg = ev.Result;
                        var node = GetNodeByEvent(ev);
                        this.SelectedNode = node;
                        // An unknown node also clears the selection and returns without adding a
                        // menu response.
                        if (node == null)
                        {
                            return;
                        }
                        Expand.WebDesignerMenu tree = new Expand.WebDesignerMenu();
                        if (this.Designer != null)
                        {
                            Designer.FillContextMenu(tree, SelectedNode);
                        }
                        else
                        {
                            CallMethod(METHOD_OnGetExplorerMenu, this, node, tree);
                        }
                        var menuModel = ms.ServiceProvider.GetRequiredService<PresentationDesignTreeModelFactory>().CreateDynamicContextMenuContentResponseModel(id, tree);
                        ev.ResponseParts.Add(menuModel);
                        break;
                    }
                case PresentationEventType.Explorer_MenuCmd:
                case PresentationEventType.Explorer_Prompt_Close:
                    {
                        string command = ev.GetEventAttribute("command");
                        object arg;
                        // A menu command first asks for prompt text; non-blank text shows the
                        // prompt, stores the command and returns, so execution waits for the
                        // prompt-close event.
                        if (ev.Type == PresentationEventType.Explorer_MenuCmd)
                        {
                            SelectedNode = GetNodeByEvent(ev);

                            if (Designer != null)
                            {
                                ev.Message = Designer.GetCommandPrompt(command);
                            }
                            else
                            {
                                CallMethod(METHOD_OnGetCommandPrompt, this, command, ev);
                            }
                            if (!string.IsNullOrWhiteSpace(ev.Message))
                            {

                                this.Designer.ShowPrompt(ev);
                                _lastCmd = command;
                                return;
                            }
                        }
                        else if (ev.Type == PresentationEventType.Explorer_Prompt_Close)
                        {
                            arg = ev.Arg;
                            // A bool false in Arg means the prompt was declined and nothing runs;
                            // any other Arg runs the stored command.
                            if (arg is bool && (bool)arg == false)
                            {
                                return;
                            }
                            else
                            {
                                command = this._lastCmd;
                            }
                        }
                        if (Designer != null)
                        {
                            Designer.ExecuteMenuCommand(command, ev);
                        }
                        else
                        {
                            CallMethod(METHOD_OnExecuteExplorerMenu, this, command, ev);
                        }
                        // After execution the response depends on the action: a file download is
                        // prepared and then passed to the manager, an export is passed on
                        // directly, and otherwise, unless another event is pending or the event is
                        // a message, either the content area is refreshed or the whole tree is
                        // resent.
                        if (ev.ActionInfo != null && ev.ActionInfo.Operation == ButtonOperation.DownloadResultFile)
                        {
                            poManager.PrepareFileDownload(
                                ev,
                                ev.ActionInfo.ResultFileInfo.PhysicalFilePath,
                                ev.ActionInfo.ResultFileInfo.TargetName,
                                string.Empty
                            );
                            poManager.HandleEventInternal(ev);
                        }
                        else if (ev.ActionInfo != null && ev.ActionInfo.Operation == ButtonOperation.ExportToFile)
                        {
                            poManager.HandleEventInternal(ev);
                        }
                        else if (ev.PendingEvent == null && ev.Type != PresentationEventType.Message_Show)
                        {
                            if (ev.NeedRescan)
                            {
                                // rescan block started
                                var replaceOrRefreshResponse = ModelSource.ServiceProvider.GetRequiredService<ContentAreaPresentationHelper>().RefreshContentArea(control.View, ViewHostingLocation.ContentArea);
                                // When the refresh yields no response, nothing is added to the
                                // event.
                                if (replaceOrRefreshResponse == null)
                                {
                                    return;
                                }

                                ev.ResponseParts.Add(replaceOrRefreshResponse);

                                // rescan block ended
                            }
                            else
                            {
                                var updateNodesResponse = poManager.BriritorServicesProvider.GetRequiredService<PresentationExplorerUpdateModelFactory>().CreateExplorerAllNodesUpdateModel(Id, (AlfaExplNode)Explorer.RootNode);
                                ev.ResponseParts.Add(updateNodesResponse);
                            }

                        }
                        break;
                    }
                case PresentationEventType.UploadFile_Close:
                    if (Designer != null)
                    {
                        // The upload's action name serves as the command.
                        Designer.ExecuteMenuCommand(ev.ActionInfo.Name, ev);
                    }
                    else
                    {
                        CallMethod(METHOD_OnExecuteExplorerMenu, this, ev.ActionInfo.Name, ev);
                    }
                    break;
                case PresentationEventType.Explorer_Prompt_Show:
                    break;
            }
        }

        public override void PreprocessEvent(PresentationEvent ev)
        {
            base.PreprocessEvent(ev) ;
        }

        public override void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
            base.ExecuteAfterEditEvent(e, bRes);
            // The designer is also given the button name, so ActionInfo.Button has to be set
            // whenever a designer is present.
            this.Designer?.ExecuteAfterEditEvent(e, e.ActionInfo.Button.Name, bRes);
        }
        /// <summary>
        /// Gets the selected tree node from a given event, that will be used (mostly) for setting the control´s Selected node.
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        protected virtual AlfaExplNode GetNodeByEvent(PresentationEvent ev)
        {
            // Result carries the node id for explorer events.
            var nodeResult = ev.Result;
            if (string.IsNullOrEmpty(nodeResult))
            {
                return null;
            }
            var node = GetTreeNodeById(nodeResult);
            // Nodes without a Tag are treated as not found.
            if (node == null || node.Tag == null)
            {
                return null;
            }

            return node;
        }

        public AlfaExplNode GetTreeNodeById(string aNodeId)
        {
            // Returns null before Init or while there is no root node; otherwise searches the tree
            // from the root.
            if (explorer == null || explorer.RootNode == null)
            {
                return null;
            }
            return ((AlfaExplNode)explorer.RootNode).FindNodeById(aNodeId);
        }

        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            // Yields this object first, then the property grid's objects when a grid is set.
            yield return this;
            if (grid != null)
            {
                foreach (var po in grid.TraverseChildObjects())
                {
                    yield return po;
                }
            }
        }
        private void CallMethod(string aMethodType, params object[] args)
        {
            AlfaPOCodeHandler aCodeHandler = null;
            AlfaMethod method = null;

            // Looks up the handler and method for the given name; if the handler, its executor,
            // the method or its MethodInfo is missing, the call does nothing.
            GetCodeHandler(ref aCodeHandler, ref method, aMethodType, "");
            if (aCodeHandler != null && aCodeHandler.CodeExecutor != null && method != null && method.MethodInfo != null)
            {
                // The original context is set before running and removed in finally whether or not
                // the handler throws.
                SetOriginalContext();
                try
                {
                    aCodeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, args, null);
                }
                catch (Exception ex)
                {
                    // The exception is unwrapped by GetException; an ActionEnableException is
                    // rethrown, and any other error's message goes into errorState instead of
                    // propagating.
                    Exception e = GetException(ex);
                    if (e is ActionEnableException)
                    {
                        throw e;
                    }
                    errorState.SetError(e.Message);
                }
                finally
                {
                    RemoveOriginalContext();
                }
            }
        }
        #endregion //Methods

        /// <summary>
        /// Explicit interface member with nothing to save.
        /// </summary>
        void IExplorer.SaveSettings()
        {
        }
    }
}
