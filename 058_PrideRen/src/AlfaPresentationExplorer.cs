/*
 * Binds an explorer tree to the presentation layer. The constructor resolves the explorer
 * definition, and RescanInternal calls SetExplorer to build the tree and, when the definition asks
 * for one, a right-hand object view. Client events enter through HandleExplorerEvent. They select,
 * expand, collapse or search nodes, and each appends response models, with settings saved after
 * every event. Selection is kept in step with the right view, any parent selector, the breadcrumb
 * and a stored settings record keyed by a hash of this object. The grouped list view is rendered
 * as HTML through several writer methods. The static hint strings and the static id counter are
 * shared by every instance in the process.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using static PrideRen.Breadcrumb;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace PrideRen
{
    public class AlfaPresentationExplorer : AlfaPresentationObject, IExplorer
    {
        public void InitSearch(ExplorerPathNode aNode)
        {
           
        }

        /// <summary>
        /// Shared by all instances and empty until the first instance is constructed. Each
        /// constructor calls TranslateHints, which overwrites them, so they hold whatever
        /// Tr.Translate returned at the most recent construction.
        /// </summary>
        private static string toolbarSearchButtonHint = "";
        private static string toolbarRefreshButtonHint = "";
        private static string toolbarHideButtonHint = "";
        private static string searchPatternHint = "";
        private static string resultLabelHint = "";
        private static string nextButtonHint = "";
        private static string previousButtonHint = "";
        private static string closeButtonHintHint = "";

        /// <summary>
        /// Explorer definition the tree is built from. Either constructor leaves it non-null: the
        /// first falls back to a synthetic definition, and the second takes the one it is given.
        /// </summary>
        private QuanoLix.AlfaExplorerDef explDef;
        /// <summary>
        /// Reset to empty by SetExplorer and by every SelectNode(AlfaExplNode, bool) call.
        /// </summary>
        private string detailsHtml = "";
        /// <summary>
        /// Stays null until SetExplorer runs, which is why most public members check it before use.
        /// </summary>
        private AlfaExplorer explorer;
        /// <summary>
        /// Object view shown beside the tree. It is created in SetExplorer only when the
        /// definition's HasObjectView is set, and it stays null otherwise.
        /// </summary>
        private AlfaView rightView;
        /// <summary>
        /// Taken from the owning view. SetExplorer reads it as either a reference path or an id URL
        /// parameter to decide which node to select first.
        /// </summary>
        private string contextArgs = "";
        private bool bVisible = true;
        private bool bTreeChanged;
        private bool bCollapsed;
        /// <summary>
        /// Pane width in pixels, defaulting to 300. ReadSettings replaces it and SavedWidth from
        /// the stored settings record when one exists.
        /// </summary>
        private int width = 300;
        private int savedWidth = 300;

        /// <summary>
        /// Resolves the explorer definition in a fixed order. First it uses a definition already
        /// attached to the control definition's TagObject. Failing that, if the control's SubType
        /// is "Explorer", Source is used directly as the explorer name. Otherwise Source names a
        /// presentation definition whose ContentObject names the explorer, and that definition also
        /// supplies the toolbar and preview flags.
        /// </summary>
        public AlfaPresentationExplorer(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            TranslateHints();

            ListViewInitJsVars();

            contextArgs = aView.ContextArgs;
            // The id is set this early because the synthetic fallback definition below builds its
            // name from it.
            id = aControl.Id + "E";
            if ((aControl.ControlDef as AlfaObjectDef).TagObject is QuanoLix.AlfaExplorerDef)
            {
                explDef = (aControl.ControlDef as AlfaObjectDef).TagObject as QuanoLix.AlfaExplorerDef;
            }
            else
            {
                string viewName = "";
                if (aControl.ControlDef.SubType == "Explorer")
                {
                    viewName = aControl.Source;
                }
                else
                {
                    objDef = ms.ViewManager.GetPresentationDef(aControl.Source);
                    if (objDef != null)
                    {
                        viewName = objDef.ContentObject;
                        bHasToolBar = objDef.HasToolBar;
                        HasPreview = objDef.HasDetailsArea;
                    }
                }
                explDef = ms.ViewManager.GetExplorerDef(viewName);
            }

            // With no explorer definition found under the resolved name, a placeholder named
            // "SystemExplorer_" plus the id is used, with no object view, so later code can rely
            // on a definition existing.
            if (explDef == null)
            {
                explDef = new AlfaExplorerDef("SystemExplorer_" + id);
                explDef.Caption = "Explorer";
                explDef.HasObjectView = false;
            }


            // When no presentation definition is present at this point, a placeholder named after
            // the control is created, and toolbar and preview are turned off.
            if (objDef == null)
            {
                objDef = new AlfaPresentationDef();
                objDef.Name = aControl.Name;
                HasToolBar = false;
                HasPreview = false;
            }
        }

        /// <summary>
        /// Builds the object directly from a known explorer definition, using its runtime id as the
        /// base id. Toolbar and preview are always off, and no tree exists until SetExplorer runs.
        /// </summary>
        public AlfaPresentationExplorer(AlfaModelSource aMS, AlfaExplorerDef anExplDef, string anId)
            : base(aMS, null, anExplDef.RunTimeIdStr)
        {
            TranslateHints();

            ListViewInitJsVars();

            explDef = anExplDef;
            objDef.Name = anExplDef.Name;
            HasToolBar = false;
            HasPreview = false;
        }

        /// <summary>
        /// Resource file names. DownloadResources writes them out, and the generated list view HTML
        /// links to them through AlfaRunTimeEnv.GetTmpRelFilePath.
        /// </summary>
        public const string AsListJsFileName = "ExplorerAsList.js";
        public const string AsListCssFileName = "ExplorerAsList.css";
        public const string AsListPlusFileName = "eal_plus.gif";
        public const string AsListMinusFileName = "eal_minus.gif";
        public const string jsRowSelected = "elvrs";
        public const string jsExpandCollapse = "elvec";

        /// <summary>
        /// Writes the list view script, stylesheet and the plus/minus images from the
        /// ExplorerAsList resource namespace. These are the same four names the include tags and
        /// group-row images point at.
        /// </summary>
        public static void DownloadResources()
        {
            const string resListViewNamespace = "PrideRen.Resources.ExplorerAsList";
            AlfaPresentationManager.WriteResourceFile(resListViewNamespace, AsListJsFileName);
            AlfaPresentationManager.WriteResourceFile(resListViewNamespace, AsListCssFileName);
            AlfaPresentationManager.WriteResourceFile(resListViewNamespace, AsListPlusFileName);
            AlfaPresentationManager.WriteResourceFile(resListViewNamespace, AsListMinusFileName);
        }

        private void TranslateHints()
        {
            toolbarSearchButtonHint = Tr.Translate("Click to open the Search functionality to find objects in the explorer.");
            toolbarRefreshButtonHint = Tr.Translate("Click to refresh and update the explorer tree.");
            toolbarHideButtonHint = Tr.Translate("Click to hide/show the explorer pane.");
            // The four sentences are joined with CRLF so the hint displays as separate lines.
            searchPatternHint = Tr.Translate("Enter search criteria to find an object.") + "\r\n" +
                                Tr.Translate("Note that the search pattern is case-sensitive and names must be spelled correctly.") + "\r\n" +
                                Tr.Translate("You can enter * as a wildcard.") + "\r\n" +
                                Tr.Translate("Press Enter to search up to 1000 nodes in explorer.");
            resultLabelHint = Tr.Translate("Current result vs. total number of results found.");
            nextButtonHint = Tr.Translate("Click the Next button to navigate to the next result in the explorer.");
            previousButtonHint = Tr.Translate("Click the Previous button to return to the previous result in the explorer.");
            closeButtonHintHint = Tr.Translate("Click the Close button to hide the explorer search functionality.");
        }

        public bool Visible
        {
            get
            {
                return bVisible;
            }
            set
            {
                bVisible = value;
            }
        }


        /// <summary>
        /// View's dock panel tab
        /// It is used for inner dock explorers in data workbenches
        /// </summary>
        private int viewTabIndex = 0;
        public int ViewTabIndex
        {
            get
            {
                return viewTabIndex;
            }
            set
            {
                viewTabIndex = value;
            }
        }


        /// <summary>
        /// Get SearchManager of explorer object
        /// </summary>
        public AlfaExplorerSearchManager SearchManager
        {
            // Returns null rather than throwing when no tree has been built yet.
            get
            {
                if (explorer == null)
                {
                    return null;
                }

                return explorer.SearchManager;
            }
        }

        /// <summary>
        /// False when no tree exists, otherwise the search manager's own Visible flag.
        /// </summary>
        public bool IsSearchManagerVisible
        {
            get
            {
                if (explorer == null)
                {
                    return false; 
                }

                return explorer.SearchManager.Visible;
            }
        }

        /// <summary>
        /// Set to true by RescanBaseReference after it rebuilds the selected branch. Nothing in
        /// this class resets it.
        /// </summary>
        public bool TreeChanged
        {
            get
            {
                return bTreeChanged;
            }
            set
            {
                bTreeChanged = value;
            }
        }

        public string ContextArgs
        {
            get
            {
                return contextArgs;
            }
            set
            {
                contextArgs = value;
            }
        }

        public bool Collapsed
        {
            get
            {
                return bCollapsed;
            }
            set
            {
                bCollapsed = value;
            }
        }

        public static string ToolbarSearchButtonHint
        {
            get
            {
                return toolbarSearchButtonHint;
            }
        }

        public static string ToolbarRefreshButtonHint
        {
            get
            {
                return toolbarRefreshButtonHint;
            }
        }

        public static string ToolbarHideButtonHint
        {
            get
            {
                return toolbarHideButtonHint;
            }
        }

        public static string SearchPatternHint
        {
            get
            {
                return searchPatternHint;
            }
        }

        public static string ResultLabelHint
        {
            get
            {
                return resultLabelHint;
            }
        }

        public static string NextButtonHint
        {
            get
            {
                return nextButtonHint;
            }
        }

        public static string PreviousButtonHint
        {
            get
            {
                return previousButtonHint;
            }
        }

        public static string CloseButtonHintHint
        {
            get
            {
                return closeButtonHintHint;
            }
        }

        public int ExplorerWidth
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public int SavedWidth
        {
            get
            {
                return savedWidth;
            }
            set
            {
                savedWidth = value;
            }
        }



        /// <summary>
        /// Rebuilds everything from the given definition: a new AlfaExplorer, an optional right
        /// view, a rescan of the tree, and then the initial selection. The rescan must come before
        /// any navigation, because every lookup below searches the freshly built nodes. Selection
        /// is restored only when the solution has no current bookmark.
        /// </summary>
        public void SetExplorer(QuanoLix.AlfaExplorerDef anExplDef)
        {
            detailsHtml = "";
            explDef = anExplDef;
            explorer = new AlfaExplorer(ms, explDef);            
            explorer.Globals = globals;
            explorer.PresentationObject = this;            
            // Keeps an id assigned earlier by a constructor or SetId. The runtime id is used only
            // when none was set.
            if (id == "")
            {
                id = explDef.RunTimeIdStr;
            }
            if (explDef.HasObjectView)
            {
                // The right view is named after the definition's runtime id with an "_OV" suffix.
                // It gets an empty view definition, and this object serves as its parent,
                // activator and explorer. Its content is loaded later by SelectNode through
                // CreateFromExplorerNode.
                rightView = new AlfaView(ms, explDef.RunTimeIdStr + "_OV");
                rightView.Parent = this;
                rightView.Activator = this;
                rightView.Explorer = this;
                AlfaViewDef vwDef = new AlfaViewDef();
                rightView.SetViewDef(vwDef);
            }
            explorer.Rescan();
            if (ms.Solution.CurrentBookMark == null)
            {
                // With bApplySelection false, ReadSettings only restores the widths and always
                // returns false. The flag therefore becomes true only when one of the
                // context-argument branches below navigates.
                bool bContextArgs = ReadSettings(false);

                // A reference-path argument is resolved by walking references. An id URL parameter
                // is first reduced to its node id and then navigated as a level path. Both routes
                // call SelectNode themselves.
                if (ExplorerPathHelper.StartsWithAlfaPathPrefix(contextArgs))
                {
                    NavigateToNodeByRefPath(contextArgs);
                    bContextArgs = true;
                }
                else if(ExplorerPathHelper.StartsWithIdUrlParamPrefix(contextArgs))
                {
                    string nodeid = ExplorerPathHelper.GetIdFromUrlParam(contextArgs);
                    NavigateToNode(nodeid);
                    bContextArgs = true;
                }

                // If neither the rescan nor the navigation left a selection, the root is selected
                // by id. That also loads the right view for the root.
                if (explorer.SelectedNode == null)
                {
                    SelectNode(explorer.rootNode.Id);
                    return;
                }

                // Without a context-argument navigation, whatever selection the rescan kept still
                // needs a SelectNode call so the right view is built for it.
                if (!bContextArgs)
                {
                    SelectNode(explorer.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Adds this object first and then the right view's own tree of objects, in the same order
        /// TraverseChildObjects yields them.
        /// </summary>
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (rightView != null)
            {
                rightView.GetChildObjects(anArray);
            }
        }

        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;

            if (rightView != null)
            {
                foreach (var childObject in rightView.TraverseChildObjects())
                {
                    yield return childObject;
                }
            }
        }

        /// <summary>
        /// Returns false for every argument, including this object itself.
        /// </summary>
        public override bool IsEqual(object anObj)
        {
            return false;
        }

        /// <summary>
        /// The right view always gets the fixed id "OV", whatever id this explorer receives.
        /// </summary>
        public override void SetId(string anId)
        {
            id = anId;
            if (rightView != null)
            {
                rightView.SetId("OV");
            }
        }

        /// <summary>
        /// Appends one line per object, indented four spaces per level, then recurses into the
        /// right view one level deeper. For example, level 1 and id "12E" give four spaces followed
        /// by "Explorer: 12E".
        /// </summary>
        public override string WriteId(string aStr, int level)
        {
            aStr = aStr + new string(' ', level * 4) + "Explorer: " + id + "\r\n";
            if (rightView != null)
            {
                aStr = rightView.WriteId(aStr, level + 1);
            }
            return aStr;
        }

        public QuanoLix.AlfaExplorerDef ExplorerDef
        {
            get
            {
                return explDef;
            }
        }

        public AlfaExplorer Explorer
        {
            get
            {
                return explorer;
            }
        }

        public AlfaView RightView
        {
            get
            {
                return rightView;
            }
        }

        public string DetailsHtml
        {
            get
            {
                return detailsHtml;
            }
            set
            {
                detailsHtml = value;
            }
        }

        /// <summary>
        /// Compares by reference with the root node object. It is false when there is no tree or no
        /// selection.
        /// </summary>
        public bool IsRootSelected
        {
            get
            {
                bool bRoot = false;
                if (explorer != null)
                {
                    bRoot = explorer.SelectedNode == explorer.rootNode;
                }
                return bRoot;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (explorer != null)
            {
                explorer.Dispose();
            }
            if (rightView != null)
            {
                rightView.Dispose();
            }
        }

        /// <summary>
        /// Disposes the same children as Dispose but keeps this object usable. The fields still
        /// refer to the disposed objects until SetExplorer assigns new ones.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            if (explorer != null)
            {
                explorer.Dispose();
            }
            if (rightView != null)
            {
                rightView.Dispose();
            }
        }

        /// <summary>
        /// A rescan re-enables all buttons and then rebuilds the whole tree and right view from the
        /// current definition through SetExplorer.
        /// </summary>
        protected override void RescanInternal()
        {
            bRescaned = true;
            EnableAllButtons(true);
            SetExplorer(explDef);
        }


        /// <summary>
        /// Holds at most one reference, the selected node's. It is empty when there is no tree or
        /// no selection.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray rA = new AlfaRefArray();
            if (explorer == null)
            {
                return rA;
            }
            if (explorer.SelectedNode != null)
            {
                rA.Add(explorer.SelectedNode.Reference);
            }
            return rA;
        }

        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray posArray = new POSelectionArray();
            if (explorer == null)
            {
                return posArray;
            }
            if (explorer.SelectedNode != null)
            {
                // No category for now, no enabling tlbar buttons based on category in explorer
                posArray.Add(new POSelection(explorer.SelectedNode.Reference));
            }
            return posArray;
        }

        /// <summary>
        /// Uses only the first reference and looks it up among the nodes already built. SelectNode
        /// runs only when that node differs from the current one, which avoids reloading the right
        /// view. The parent selector is updated in every case.
        /// </summary>
        public override void SetSelection(AlfaRefArray aSel)
        {
            if (aSel.Count > 0)
            {
                AlfaExplNode nd = explorer.rootNode.FindNode(aSel[0]);
                if (nd != explorer.SelectedNode)
                {
                    SelectNode(nd);
                }
            }
            TrySetParentSelectorSelection();
        }

        /// <summary>
        /// Mirrors this explorer's current selection into the enclosing selector, when there is
        /// one.
        /// </summary>
        private void TrySetParentSelectorSelection()
        {
            var parentSelector = this.GetParentSelector();
            if (parentSelector != null)
            {
                parentSelector.SetSelection(this.GetSelection());
            }
        }

        public override void PreprocessEvent(PresentationEvent e)
        {
            base.PreprocessEvent(e);
        }

        /// <summary>
        /// Looks the id up in the built tree and selects that node. An unknown id leaves everything
        /// unchanged. The temporary instance cache is switched on for the lookup and the selection,
        /// and the finally block switches it off even if selecting throws.
        /// </summary>
        public virtual void SelectNode(string aNodeId)
        {
            ms.CacheInstancesTmp = true;
            try
            {
                AlfaExplNode nd = explorer.rootNode.FindNodeById(aNodeId);
                if (nd == null)
                {
                    return;
                }
                SelectNode(nd);
            }
            finally
            {
                ms.CacheInstancesTmp = false;
            }
        }

        /// <summary>
        /// Produces a link for opening the node's object elsewhere. The link comes from the right
        /// view when one exists. Without a right view, it comes from the class navigation link of
        /// the node's instance, but only for a positive instance id. The result is null for an
        /// unknown node, for an empty link, or for a link that parses to AlfaViewType.None.
        /// </summary>
        public string CreateNodeObjectNavigationLink(string aNodeId)
        {
            AlfaExplNode nd = explorer.rootNode.FindNodeById(aNodeId);
            if (nd == null)
            {
                return null;
            }

            var viewLink = rightView?.CreateViewLinkFromExplorerNode(explDef, nd.Reference);
            AlfaViewType viewType;
            string viewName;
            if (rightView == null && nd.Reference.InstanceId > 0)
            {
                AlfaInstance instObj = ms.GetInstance(nd.Reference);
                if (instObj != null)
                {
                    viewLink = ms.Solution.GetClassNavigationViewLink(instObj.ClassAndStereotypeName);
                }
            }

            if (string.IsNullOrEmpty(viewLink))
            {
                return null;
            }

            (viewType, viewName) = AlfaObjectDef.ParseViewLink(viewLink);
            if (viewType == AlfaViewType.None)
            {
                return null;
            }

            // The parsed view type and name, together with the node's reference, are turned into
            // the final application link.
            return ApplicationLinkFactory.GetLink(ModelSource, viewType, viewName, nd.Reference);
        }

        public void SelectNode(AlfaExplNode aNode)
        {
            SelectNode(aNode, true);
        }

        /// <summary>
        /// The second argument forces a right-view rebuild even when the node is already selected.
        /// For example, CollapseAllNodes passes false, so selecting the root when it is already
        /// selected leaves the right view alone. The selection is stored and pushed to any parent
        /// selector before the right view is touched.
        /// </summary>
        public void SelectNode(AlfaExplNode aNode, bool bRebuildRightViewIfSelectionNotChanged)
        {
            ms.CacheInstancesTmp = true;

            try
            {
                detailsHtml = "";

                if (explorer == null)
                {
                    return;
                }

                // This is computed before SelectedNode is overwritten; afterwards the comparison
                // with the old selection would no longer be possible.
                bool bReload = bRebuildRightViewIfSelectionNotChanged || aNode != explorer.SelectedNode;                

                explorer.SelectedNode = aNode;
                TrySetParentSelectorSelection();


                if (rightView == null)
                {
                    return;
                }
                // The right view saves its settings while it still shows the previous node, before
                // its content is replaced.
                rightView.SaveSettings();
                // Publishes the selected node under the "ExplorerNode" key in Globals.
                Globals["ExplorerNode"] = aNode;

                if (bReload)
                {
                    rightView.CreateFromExplorerNode(explDef, aNode.Reference, aNode.View);
                }
            }
            finally
            {                
                ms.CacheInstancesTmp = false;

                // The right view's back-reference is reassigned after every selection, including
                // failed ones.
                if (rightView != null)
                {
                    rightView.Explorer = this;
                } 
            }            
        }

        /// <summary>
        /// Rebuilds the tree while keeping the selected branch. The selection path is captured
        /// first; with bSelectRoot it is captured after moving to the root, so only the root path
        /// is kept. The search state is then reset, all nodes are cleared and the tree is rescanned
        /// along that path. The final SelectNode reloads the right view.
        /// </summary>
        public void RefreshExplorer(bool bSelectRoot)
        {
            if (explorer == null)
            {
                return;
            }
            if (bSelectRoot)
            {
                SelectRoot();
            }
            AlfaExplNodeArray selectionPath = explorer.GetSelectionPath();

            explorer.SearchManager.Init();
            explorer.rootNode.Clear();
            explorer.RescanByPath(explorer.rootNode, selectionPath);
            SelectNode(explorer.SelectedNode);
        }

        public void SelectRoot()
        {
            if (explorer != null)
            {
                explorer.SelectedNode = explorer.rootNode;
            }
        }

        /// <summary>
        /// A node whose children are already built is only marked expanded. Otherwise the explorer
        /// builds it. Returns null for an unknown id.
        /// </summary>
        public virtual AlfaExplNode ExpandNode(string aNodeId)
        {
            AlfaExplNode nd = explorer.rootNode.FindNodeById(aNodeId);
            if (nd == null)
            {
                return null;
            }

            if (nd.IsBuild)
            {
                nd.IsExpanded = true;
            }
            else
            {
                explorer.ExpandNode(nd);
            }

            return nd;
        }

        /// <summary>
        /// Walks the whole tree depth-first with a stack of enumerators instead of recursion. Nodes
        /// that already have sub-nodes are marked expanded. Any other node goes to
        /// explorer.ExpandNode, which can load its children. For example, root child A without
        /// loaded children is passed to ExpandNode. If A1 and A2 appear, A's enumerator is pushed
        /// and they are visited next, so the entire tree ends up loaded.
        /// </summary>
        public void ExpandAllNodes()
        {
            var stack = new Stack<IEnumerator<AlfaExplNode>>();
            stack.Push(explorer.rootNode.ToEnumerable().GetEnumerator());

            do
            {
                var enumerator = stack.Peek();
                if (enumerator.MoveNext())
                {
                    var node = enumerator.Current;
                    if (node.HasSubNodes)
                    {
                        node.IsExpanded = true;
                    }
                    else
                    {
                        explorer.ExpandNode(node);
                    }

                    // HasSubNodes is read again here because the ExpandNode call just above may
                    // have given the node children.
                    if (node.HasSubNodes)
                    {
                        stack.Push(node.Nodes.GetEnumerator());
                    }
                }
                else
                {
                    stack.Pop();
                }
            }
            while (stack.Count != 0);
        }
        /// <summary>
        /// Uses the same stack walk but only over nodes already present, so nothing is loaded.
        /// Every node, the root included, ends up collapsed.
        /// </summary>
        public void CollapseAllNodes()
        {
            var stack = new Stack<IEnumerator<AlfaExplNode>>();
            stack.Push(explorer.rootNode.ToEnumerable().GetEnumerator());

            do
            {
                var enumerator = stack.Peek();
                if (enumerator.MoveNext())
                {
                    var node = enumerator.Current;
                    node.IsExpanded = false;
                   
                    if (node.HasSubNodes)
                    {
                        stack.Push(node.Nodes.GetEnumerator());
                    }
                }
                else
                {
                    stack.Pop();
                }
            }
            while (stack.Count != 0);

            // The root is selected without forcing a rebuild, so the right view reloads only if
            // the selection actually moves.
            SelectNode(explorer.rootNode, false);
        }

        /// <summary>
        /// Marks the node collapsed. When the current selection lies strictly inside the collapsed
        /// subtree, the selection moves up to the collapsed node, so a hidden node is never left
        /// selected. Returns null for an unknown id.
        /// </summary>
        public virtual AlfaExplNode CollapseNode(string aNodeId)
        {
            AlfaExplNode nd = explorer.rootNode.FindNodeById(aNodeId);
            if (nd == null)
            {
                return null;
            }

            nd.IsExpanded = false;
            

            if (nd != explorer.SelectedNode && nd.FindNodeById(explorer.SelectedNode.Id) != null)
            {
                SelectNode(nd);
            }

            return nd;
        }

        /// <summary>
        /// Decides whether a change reported by aView should rebuild the selected branch, and
        /// returns true when it is rebuilt. It returns false when there is no tree or no selection.
        /// A null aView always leads to a rebuild. A view with an object view for the content area
        /// only needs the selected node to have a node definition. Any other view must be listed in
        /// that definition's comma-separated UpdateViews.
        /// </summary>
        public bool RescanBaseReference(PresentationEvent e, AlfaView aView)
        {
            if (explorer == null)
            {
                return false;
            }

            if (explorer.SelectedNode == null)
            {
                return false;
            }

            if (aView != null)
            {
                if (aView.ObjectViewForContenArea != null)
                {
                    if (explorer.GetNodeDefinition(explorer.SelectedNode) == null)
                    {
                        return false;
                    }
                }
                else
                {
                    var nodeDef = explorer.GetNodeDefinition(explorer.SelectedNode);
                    if (nodeDef == null || nodeDef.UpdateViews == "")
                    {
                        return false;
                    }

                    var viewDef = aView.ViewDef;
                    // For a data workbench, at least one UpdateViews entry must parse to
                    // AlfaViewType.DataWorkbench with the workbench's definition name. It returns
                    // false when the workbench name cannot be found.
                    if (aView.IsDataWorkbench)
                    {
                        var dataWokrbenchName = (viewDef.OwnerTag as AlfaDataWorkbench)?.Def?.Name;
                        if (dataWokrbenchName == null)
                        {
                            return false;
                        }
                        // Entries are trimmed before parsing, so spaces after the commas do not
                        // affect the match.
                        if (!nodeDef.UpdateViews.Split(',').Select(s => AlfaObjectDef.ParseViewLink(s.Trim())).Any(el => el.Item1 == AlfaViewType.DataWorkbench && el.Item2 == dataWokrbenchName))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Outside data workbenches, only the name part of the parsed link is
                        // compared; the view type is ignored.
                        var (_, viewName) = AlfaObjectDef.ParseViewLink(viewDef.Name);
                        if (!nodeDef.UpdateViews.Split(',').Select(s => AlfaObjectDef.ParseViewLink(s.Trim())).Any(el => el.Item2 == viewName))
                        {
                            return false;
                        }
                    }
                }
            }

            // Get the current selection first
            AlfaExplNodeArray path = explorer.GetSelectionPath();

            // Recreate the whole path  up to the root node
            if (path.Count != 0)
            {
                // The branch along the selection path is rescanned, the tree is flagged as
                // changed, and the same node is reselected without forcing a right-view reload.
                // True is returned even when the path was empty and nothing was rescanned.
                explorer.IntelligenceRescan(path);
                bTreeChanged = true;
                SelectNode(explorer.SelectedNode, false);
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no tree or no selection.
        /// </summary>
        public string GetSelectedNodeId()
        {
            if (explorer == null)
            {
                return "";
            }

            if (explorer.SelectedNode == null)
            {
                return "";
            }

            return explorer.SelectedNode.Id;
        }

        public string GetSelectedNodeReferencePath()
        {
            if (explorer == null)
            {
                return "";
            }

            return explorer.GetSelectedNodeReferencePath();
        }

        public string GetSelectedNodeUrlParam()
        {
            if (explorer == null)
            {
                return "";
            }

            return explorer.GetSelectedNodeUrlParam();
        }

        /// <summary>
        /// Always returns true. When the explorer finds no node for the path, the selection is left
        /// unchanged.
        /// </summary>
        public bool NavigateToNodeByRefPath(string aNodeId)
        {
            var node = explorer.NavigateToNodeByRefPath(aNodeId);

            if (node != null)
            {
                SelectNode(node.Id);
            }

            return true;
        }

        /// <summary>
        /// Values with the Alfa path prefix go to reference-path navigation. Any other value is
        /// treated as a level path. A successful level-path navigation is followed by SelectNode so
        /// the right view follows. Returns true when no tree exists, and false only when the level
        /// path cannot be resolved.
        /// </summary>
        public bool NavigateToNode(string aNodeId)
        {
            try
            {
                if (explorer == null)
                {
                    return true;
                }

                if (ExplorerPathHelper.StartsWithAlfaPathPrefix(aNodeId))
                {
                    return NavigateToNodeByRefPath(aNodeId);
                }

                bool result = explorer.NavigateToNodeByLevelPath(aNodeId);
                if (result)
                {
                    SelectNode(explorer.SelectedNode);
                    return true;
                }

                return false;
            }
            finally
            {
                // The right view's back-reference is restored in every case, including the early
                // returns.
                if (rightView != null)
                {
                    rightView.Explorer = this;
                }
            }
        }


        /// <summary>
        /// Builds a two-column data set from the root's direct children. A letter row containing
        /// only NAME is inserted whenever a node's first character differs from the previous named
        /// node's. Nodes with empty text are skipped. For example, "Apple", "Avocado", "Banana"
        /// give rows A, Apple, Avocado, B, Banana. Unsorted input repeats letters.
        /// </summary>
        public AlfaDataSet CreateAlphabetDataSet()
        {
            AlfaDataSet dSet = new AlfaDataSet();
            dSet.AddColumn("NAME", AlfaValueType.String, false);
            dSet.AddColumn("NODEID", AlfaValueType.String, false);
            if (explorer == null || explorer.rootNode == null || explorer.rootNode.Nodes == null)
            {
                return dSet;
            }

            // The loop starts from a space character, but the i == 0 test forces a letter row for
            // the first node even when its text begins with a space.
            char leter = (char)32;
            AlfaReference selRef = AlfaReference.Empty;
            for (int i = 0; i < explorer.rootNode.Nodes.Count; i++)
            {
                string nm = explorer.rootNode.Nodes[i].Text;
                if (nm.Length > 0)
                {
                    if (i == 0 || leter != nm[0])
                    {
                        leter = nm[0];
                        dSet.AddEmptyRow();
                        dSet.PutValue(dSet.Count - 1, "NAME", leter.ToString());
                    }

                    dSet.AddEmptyRow();
                    dSet.PutValue(dSet.Count - 1, "NAME", nm);
                    dSet.PutValue(dSet.Count - 1, "NODEID", explorer.rootNode.Nodes[i].Id);
                    dSet[dSet.Count - 1].Reference = explorer.rootNode.Nodes[i].Reference;
                    if (explorer.SelectedNode == explorer.rootNode.Nodes[i])
                    {
                        selRef = explorer.rootNode.Nodes[i].Reference;
                    }
                }
            }

            // The row of the selected top-level node, if any, is marked selected in the data set.
            if (!selRef.IsEmpty)
            {
                dSet.Select(selRef, true);
            }

            return dSet;
        }

        /// <summary>
        /// Assembles a plain-text design report in sections: the explorer name and code info, the
        /// owning view, the control and its methods, the explorer XML when present, and the root
        /// node's instance.
        /// </summary>
        public override string GetDesignInfo()
        {
            string sRet = explDef.Name + "\r\n";
            sRet += GetExplorerCodeInfo();
            sRet += "============================================" + "\r\n";
            if (view != null)
            {
                sRet = sRet + "View: " + view.ObjectDef.Name + "\r\n";
                sRet += GetDesignCodeInfo(view.ObjectDef);
            }
            if (control != null)
            {
                sRet += "\r\n";
                sRet = sRet + "Control: " + control.ControlDef.Name + "\r\n";
                if (control.ControlDef.Methods != null && control.ControlDef.Methods.Count > 0)
                {
                    sRet += "Methods:" + "\r\n";
                    for (int i = 0; i < control.ControlDef.Methods.Count; i++)
                    {
                        var meth = control.ControlDef.Methods[i];
                        string active = "true";
                        if (meth.MethodInfo == null)
                        {
                            active = "false";
                        }
                        sRet = sRet + "    Name = " + meth.Name + " Type = " + meth.Type + " Active = " + active + "\r\n";
                    }
                }
            }
            if (explDef.XmlDef != "")
            {
                sRet += "============================================" + "\r\n";
                sRet += "\r\n";
                sRet += "Xml:" + "\r\n";
                sRet += explDef.XmlDef;
                sRet += "\r\n";
            }
            sRet += GetDesignContextInfo();

            return sRet;
        }

        /// <summary>
        /// Reports the explorer's assembly and class, the chain of base types one per indented
        /// line, and each method. A method is reported with Active false when it has no resolved
        /// MethodInfo.
        /// </summary>
        protected string GetExplorerCodeInfo()
        {
            var sRet = "";
            if (explDef.AssemblyName != "")
            {
                sRet = sRet + "Assembly = " + explDef.AssemblyName + "\r\n";
            }
            else
            {
                sRet += "Assembly = <undefined>\r\n";
            }

            if (explDef.AssemblyClass != "")
            {
                sRet = sRet + "Class = " + explDef.AssemblyClass;
                var cl = ms.AssemblyManager.GetClass(explDef.AssemblyName, explDef.AssemblyClass);
                if (cl == null)
                {
                    sRet += "<class not found>";
                }
                else
                {
                    // Starts from the base type, so the configured class itself is not repeated in
                    // the chain.
                    cl = cl.BaseType;
                    while (cl != null)
                    {
                        sRet = sRet + "\r\n             " + cl.FullName;
                        cl = cl.BaseType;
                    }
                }
                sRet += "\r\n";
            }
            else
            {
                sRet += "Class = <undefined>\r\n";
            }

            if (explDef.Methods != null && explDef.Methods.Count > 0)
            {
                sRet += "Methods:" + "\r\n";
                for (int i = 0; i < explDef.Methods.Count; i++)
                {
                    var meth = explDef.Methods[i];
                    var active = "true";
                    if (meth.MethodInfo == null)
                    {
                        active = "false";
                    }
                    sRet = sRet + "    Name = " + meth.Name + " Type = " + meth.Type + " Active = " + active + "\r\n";
                }
            }

            return sRet;
        }

        /// <summary>
        /// Shows the debug image of the root node's instance. When that reference is set but no
        /// instance is found, it shows the reference text instead.
        /// </summary>
        protected override string GetDesignContextInfo()
        {
            AlfaReference nodeRef = explorer.rootNode.Reference;
            string sRet = "";
            if (!nodeRef.IsEmpty)
            {
                sRet = "============================================" + "\r\n";
                sRet += "Root Node Instance: ";
                AlfaInstance inst = ms.GetInstance(nodeRef);
                if (inst == null)
                {
                    sRet = sRet + nodeRef.ToString() + " <instance not found>\r\n";
                }
                else
                {
                    sRet = sRet + inst.DebugImage() + "\r\n";
                }
            }
            else
            {
                sRet += "Root Node Instance: <undefined>\r\n";
            }
            return sRet;
        }


        public void CreateSearchPage()
        {
        }

        /// <summary>
        /// Runs the definition's "OnGetSearchResult" method with the explorer and the view, when
        /// both the method and a code executor exist. Any exception is unwrapped with GetException,
        /// its message goes into errorState, and null is returned. Clearing errorState first keeps
        /// an earlier error from being reported again.
        /// </summary>
        public ExplorerSearchResult GetSearchResult(AlfaView aView)
        {
            errorState.Clear();


            var meth = explDef.Methods.FindByType("OnGetSearchResult");
            if (explorer.CodeExecutor != null && meth != null && meth.MethodInfo != null)
            {
                object[] pars = { explorer, aView };
                ExplorerSearchResult res = null;
                try
                {
                    res = (ExplorerSearchResult)explorer.CodeExecutor.Execute(ms.Context, meth.MethodInfo, pars, null);
                }
                catch (Exception exc)
                {
                    res = null;
                    exc = GetException(exc);
                    errorState.SetError(exc.Message);
                }
                return res;
            }
            return null;
        }

        /// <summary>
        /// Clears the previous search results, then runs the "OnStartSearch" method with this
        /// object and the action info. Failures go into errorState the same way as in
        /// GetSearchResult.
        /// </summary>
        public void StartSearch(AlfaActionInfo anInfo)
        {
            SearchManager.ClearResult();

            errorState.Clear();
            var meth = explDef.Methods.FindByType("OnStartSearch");
            if (explorer.CodeExecutor != null && meth != null && meth.MethodInfo != null)
            {
                object[] pars = { this, anInfo };
                try
                {
                    explorer.CodeExecutor.Execute(ms.Context, meth.MethodInfo, pars, null);
                }
                catch (Exception exc)
                {
                    exc = GetException(exc);
                    errorState.SetError(exc.Message);
                }
            }
        }

        /// <summary>
        /// ev.Arg must hold a boxed int: 1 steps forward, and any other value steps back. Callers
        /// that receive a string pattern in Arg overwrite it with 1 before calling here. Reaching
        /// either end of the results returns null, and nothing happens.
        /// </summary>
        public void FindNextNode(PresentationEvent ev)
        {
            int dir = (int)ev.Arg;
            AlfaExplNode node = null;
            if (dir == 1)
            {
                node = explorer.SearchManager.GetNextResult();
            }
            else
            {
                node = explorer.SearchManager.GetPreviousResult();
            }

            if (node == null)
            {
                return;
            }

            // Going through NavigateToNode also reselects the node and reloads the right view.
            NavigateToNode(node.Id);
        }

        public int SearchResultCount
        {
            get
            {
                return explorer.SearchManager.ResultCount;
            }
        }

        /// <summary>
        /// Says the whole subtree was searched when the search manager reports it complete.
        /// Otherwise it explains that only SearchLimit nodes below the selection were searched,
        /// repeating the limit in all three sentences.
        /// </summary>
        public string CreateEmptyResultMessage()
        {
            string msg = "";
            if (explorer.SearchManager.CompleteSubTreeExplored)
            {
                msg = Tr.Translate("The object has not been found under the selected explorer node.");
            }
            else
            {
                msg = string.Format(Tr.Translate("The object has not been found in the first {0} nodes subordinate to the selected node."), explorer.SearchManager.SearchLimit);
                msg = msg + " " + string.Format(Tr.Translate("Please select a more relevant node to search the next {0} subordinate nodes."), explorer.SearchManager.SearchLimit);
                msg = msg + " " + string.Format(Tr.Translate(" For reasons of performance, only {0} nodes can be searched at a time."), explorer.SearchManager.SearchLimit);
            }
            return msg;
        }

        /// <summary>
        /// True when the most recent HandleSearchRequest carried a pattern different from the
        /// previous one.
        /// </summary>
        public bool NewSearchStarted { get; private set; }

        private string _currentSearchPattern { get; set; } = string.Empty;
        /// <summary>
        /// Repeating the same pattern continues the search: with no results yet it searches again,
        /// otherwise it moves to the next hit. A different pattern is remembered and a new search
        /// is prepared. For example, "ab*" twice in a row gives a fresh search and then the second
        /// hit. A null Arg counts as "", which equals the initial pattern, so it takes the repeat
        /// branch.
        /// </summary>
        public void HandleSearchRequest(PresentationEvent ev) 
        {
            string searchPattern = ev.Arg != null ? (string)ev.Arg : "";            
            if (string.Equals(searchPattern, _currentSearchPattern))
            {
                NewSearchStarted = false;
                // Arg held the pattern string. It is replaced with 1 because FindNextNode casts
                // Arg to int and reads 1 as forward.
                ev.Arg = 1;

                if (SearchResultCount == 0)
                {
                    ExecuteSearch(ev);
                }
                else
                {
                    FindNextNode(ev);
                }
            }
            else
            {
                _currentSearchPattern = searchPattern;
                NewSearchStarted = true;

                PrepareSearch(ev);
            }
        }

        /// <summary>
        /// Copies the model-wide AutoWildCard setting into the explorer's search manager and stores
        /// the pattern for the current user. The pattern is then prepared, and the search runs only
        /// if the explorer reports that a pattern is present.
        /// </summary>
        public void PrepareSearch(PresentationEvent ev)
        {
            string pattern = ev.Arg != null ? (string)ev.Arg : "";
                    
            AlfaExplorerSearchManager mgr = explorer.SearchManager;
            mgr.AutoWildCard = ms.SearchManager.AutoWildCard;
            AlfaExplorerSearchManager.SetUserPattern(ms.User.Reference.ToString(), pattern);

            mgr.PrepareSearch(pattern);

            if (!explorer.NoSearchPattern)
            {
                ExecuteSearch(ev);
            }
        }

        /// <summary>
        /// Searches below the selected node, or the whole tree when nothing is selected. When there
        /// are hits, the settings stored under this explorer's hash are set to null. Arg is then
        /// set to 1 so FindNextNode moves forward to the first hit instead of failing to cast a
        /// string pattern.
        /// </summary>
        public void ExecuteSearch(PresentationEvent ev)
        {
            if (explorer.SelectedNode != null)
            {
                explorer.SearchAllNodes(explorer.SelectedNode);
            }
            else
            {
                explorer.SearchAllNodes();
            }
            if (explorer.SearchManager.ResultCount != 0)
            {
                string hash = POExplorerSettings.CreateHashKey(this);
                ms.Solution.SetSettings(hash, null);
                ev.Arg = 1;
                FindNextNode(ev);
            }
        }

        /// <summary>
        /// Reports the current user's stored pattern and a one-based "current:total" status. For
        /// example, CurrentResult 0 of 5 gives "1:5", and no results gives the translated "0:0".
        /// </summary>
        public void GetSearchStatus(ref string aPattern, ref string aStatus)
        {
            AlfaExplorerSearchManager mgr = explorer.SearchManager;
            aPattern = AlfaExplorerSearchManager.GetUserPattern(ms.User.Reference.ToString());
            if (mgr.ResultCount == 0)
            {
                aStatus = Tr.Translate("0:0");
            }
            else
            {
                aStatus = (mgr.CurrentResult + 1).ToString() + ":" + mgr.ResultCount.ToString();
            }
        }

        /// <summary>
        /// Same one-based position through the translated "{0} of {1}" format. For example,
        /// CurrentResult 2 of 7 gives "3 of 7".
        /// </summary>
        public string GetSearchStatus()
        {
            AlfaExplorerSearchManager mgr = explorer.SearchManager;
           
            string txt = Tr.Translate("{0} of {1}");

            if (mgr.ResultCount == 0)
            {
                return string.Format(txt, 0, 0);
            }
            else
            {
                return string.Format(txt, (mgr.CurrentResult + 1), mgr.ResultCount);
            }
        }

        /// <summary>
        /// Counter shared by all instances and used to make generated element ids and file names
        /// distinct.
        /// </summary>
        static int jsCounter = 0;

        private static string GetJsCounterIsString()
        {
            // The lock on the type makes each increment-and-read atomic, so concurrent callers
            // never get the same value. The value is formatted as hex with at least two digits: 10
            // gives "0A", 255 gives "FF" and 256 gives "100".
            lock (typeof(AlfaPresentationExplorer))
            {
                jsCounter++;
                return jsCounter.ToString("X2", CultureInfo.InvariantCulture);
            }
        }

        string listViewJsVarName = "";
        string mainDivId = "";
        string mainTableId = "";

        /// <summary>
        /// Takes one counter value per instance, so several explorers on one page get distinct
        /// script variables and element ids. For example, value 3 gives "elv_03", "elv_md_03" and
        /// "elv_mt_03".
        /// </summary>
        void ListViewInitJsVars()
        {
            string cntIs = GetJsCounterIsString();

            listViewJsVarName = "elv_" + cntIs;
            mainDivId = "elv_md_" + cntIs;
            mainTableId = "elv_mt_" + cntIs;
        }

        string ListViewGetNodeWebId(AlfaExplNode explNode)
        {
            // WebNodeNamePrefix opnly prevents following error:
            // Uncaught TypeError: Cannot read property 'onclick' of undefined
            // It is needed to make first character of DOM element id allways non digit
            const string WebNodeNamePrefix = "en";

            // For example, node id "12" becomes the element id "en12".
            return WebNodeNamePrefix + explNode.Id;
        }

        public string ListViewGetHtmlFile() 
        {
            // The file name draws another counter value, separate from the one used for this
            // instance's element ids.
            string htmFileName = "elv_" + GetJsCounterIsString() + ".html";
            
            // not relative to this web app, but relative to corresponding(main or modal) html page
            string htmFileUrlRelMainPage = AlfaRunTimeEnv.GetTmpRelFilePath(htmFileName);

            // needed for physical file deletion purpose            
            string fn = AlfaRunTimeEnv.GetTmpPhysFileName(htmFileName);
            
            FileInfo fi = new FileInfo(fn);
            // An existing file is made writable and deleted before being recreated.
            if (fi.Exists)
            {
                fi.IsReadOnly = false;
                fi.Delete();
            }
            
            FileStream fs = null;
            try
            {
               fs = System.IO.File.Open(fn, FileMode.Create);
                StreamWriter wr = new StreamWriter(fs, System.Text.Encoding.UTF8);
                ListViewWriteHtml(wr);
                // Only the FileStream is closed in the finally block, so this Flush is what moves
                // the writer's buffered HTML into the file.
                wr.Flush();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            // The physical path is recorded in tmpFiles, and the caller receives the page-relative
            // URL.
            tmpFiles.Add(fn);
            return htmFileUrlRelMainPage;
        }

        /// <summary>
        /// Writes a complete page: the include tags, a BodyOnLoad function holding the list view
        /// start-up code, and the list markup. scroll="no" is added only outside WinClient mode,
        /// and the context menu is suppressed.
        /// </summary>
        public void ListViewWriteHtml(StreamWriter wr)
        {
            wr.WriteLine("<!DOCTYPE html>");
            wr.WriteLine("<html style=\"height:100%;\">");
            wr.WriteLine("<head>");
            wr.WriteLine("<title></title>");

            ListViewGetJsCssIncludes(wr);

            wr.WriteLine("<script type=\"text/javascript\">");
            wr.WriteLine("function BodyOnLoad()");
            wr.WriteLine("{");
            wr.Write("  ");
            ListViewGetCodeForOnload(wr);
            wr.WriteLine("}");
            wr.WriteLine("</script>");
            wr.WriteLine("</head>");
            wr.WriteLine("<body style=\"margin:0px;height:100%;overflow:hidden;\"" +
                (AlfaRunTimeEnv.AlfaMode != AlfaMode.WinClient ? " scroll=\"no\"" : "") +
                " oncontextmenu=\"return false;\" onload=\"BodyOnLoad()\">");
            ListViewGetDivHtml(wr);
            wr.WriteLine("</body>");
            wr.WriteLine("</html>");
        }


        /// <summary>
        /// Renders the same page as ListViewWriteHtml into memory. The writer is flushed and the
        /// stream rewound before reading. The text returned starts with a newline.
        /// </summary>
        public string ListViewGetHtml()
        {
            string sRet = "";
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                StreamWriter wr = new StreamWriter(ms, System.Text.Encoding.UTF8);

                ListViewWriteHtml(wr);

                wr.Flush();
                StreamReader r = new StreamReader(ms, System.Text.Encoding.UTF8);
                ms.Position = 0;
                sRet = Environment.NewLine + r.ReadToEnd();
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return sRet;
        }

        /// <summary>
        /// Returns only the script and stylesheet tags, prefixed with a newline, for insertion into
        /// an existing page header.
        /// </summary>
        public string ListViewGetTextForHeader()
        {
            string sRet = "";
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                StreamWriter wr = new StreamWriter(ms, System.Text.Encoding.UTF8);

                ListViewGetJsCssIncludes(wr);

                wr.Flush();

                ms.Position = 0;
                StreamReader r = new StreamReader(ms, System.Text.Encoding.UTF8);
                sRet = Environment.NewLine + r.ReadToEnd();
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return sRet;
        }

        public void ListViewGetJsCssIncludes(StreamWriter wr)
        {
            // A new GUID query value on every call makes each URL distinct, so browsers cannot
            // reuse a cached copy of the script or stylesheet.
            string ncPar = "?nc=" + AlfaGuid.New();

            wr.WriteLine("<script type=\"text/javascript\" src=\"" + AlfaRunTimeEnv.GetTmpRelFilePath(AsListJsFileName) + ncPar + "\"></script>");
            wr.WriteLine("<link type=\"text/css\" rel=\"stylesheet\" href=\"" + AlfaRunTimeEnv.GetTmpRelFilePath(AsListCssFileName) + ncPar + "\" />");
        }

        public string ListViewGetCodeForOnload()
        {
            string sRet = "";
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                StreamWriter wr = new StreamWriter(ms, System.Text.Encoding.UTF8);
                ListViewGetCodeForOnload(wr);
                wr.Flush();

                ms.Position = 0;
                StreamReader r = new StreamReader(ms, System.Text.Encoding.UTF8);
                sRet = Environment.NewLine + r.ReadToEnd();
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return sRet;
        }

        public void ListViewGetCodeForOnload(StreamWriter wr)
        {
            // Tells the client script whether it runs in WinClient mode, then constructs the list
            // view object from the variable name, div id, table id and this object's id.
            wr.WriteLine("document.winClient = " + (AlfaRunTimeEnv.AlfaMode == AlfaMode.WinClient ? "true" : "false") + ";");

            string s = listViewJsVarName + " = new ExpListView(\"" + listViewJsVarName + "\", \"" + mainDivId + "\", \"" + mainTableId + "\", \"" + this.id + "\"";

            // The selected node's element id is passed as an optional fifth argument. For example,
            // with selection "12" the call ends with "en12".
            if (explorer.SelectedNode != null)
            {
                s += ", \"" + ListViewGetNodeWebId(explorer.SelectedNode) + "\"";
            }

            s += ");";

            wr.WriteLine(s);
        }

        public string ListViewGetDivHtml()
        {
            string sRet = "";
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                StreamWriter wr = new StreamWriter(ms, System.Text.Encoding.UTF8);
                ListViewGetDivHtml(wr);
                wr.Flush();

                ms.Position = 0;
                StreamReader r = new StreamReader(ms, System.Text.Encoding.UTF8);
                sRet = Environment.NewLine + r.ReadToEnd();
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return sRet;
        }

        // Modeled after the JavaScript listing, but it is not a necessity.
        public void ListViewGetDivHtml(StreamWriter wr)
        {
            // Nothing is written when no tree exists or the root has no children, which leaves the
            // page body empty.
            if (explorer != null)
            {
                AlfaExplNode rootNode = (AlfaExplNode)(explorer.RootNode);
                if (rootNode.Nodes != null && rootNode.Nodes.Count > 0)
                {
                    // Main Div of the control
                    wr.WriteLine("<div id=\"" + mainDivId + "\" class=\"explst_md\">");

                    // Main omni-table of the control
                    wr.WriteLine("<table id=\"" + mainTableId + "\" class=\"explst_mt\">");

                    // Three columns of 30px, flexible and 30px. Group rows fill them with an image
                    // cell plus a two-column caption cell. Item rows use three separate cells.
                    wr.WriteLine("<col width=\"30px\" />");
                    wr.WriteLine("<col width=\"*\" />");
                    wr.WriteLine("<col width=\"30px\" />");

                    for (int n = 0; n < rootNode.Nodes.Count; n++)
                    {
                        AlfaExplNode groupNode = rootNode.Nodes[n];
                        ListViewWriteGroupNode(wr, groupNode);
                    }

                    // Closing the main omni-table
                    wr.WriteLine("</table>");

                    // Closing the main Div of the control
                    wr.WriteLine("</div>");
                }
            }
        }

        /// <summary>
        /// Writes a header row for a top-level node. The row and its plus/minus image call the
        /// client RowSelected and ExpandCollapse functions with the node id. Its children are
        /// written as item rows only while it is expanded, and only those two levels are ever
        /// rendered.
        /// </summary>
        public void ListViewWriteGroupNode(StreamWriter wr, AlfaExplNode explNode)
        {
            string seln = ListViewGetNodeWebId(explNode);

            string selClass =
                ((explNode == explorer.SelectedNode) ? " explst_sr" : "");


            // Group Header row with image + caption details area (image area is a table cell also)
            wr.WriteLine("<tr class=\"explst_gih" + selClass + "\" id=\"" + seln +
                "\"  onclick=\"" + listViewJsVarName + ".RowSelected(this, '" + explNode.Id + "');\">");

            // Image is expandable/contractable
            wr.WriteLine("<td class=\"explst_gb explst_gic\">");
            // The minus image marks an expanded group and the plus image a collapsed one.
            string imgURL = explNode.IsExpanded ? AsListMinusFileName : AsListPlusFileName;
            imgURL = AlfaRunTimeEnv.GetTmpRelFilePath(imgURL);
            wr.WriteLine("<img class=\"explst_gimg\" src=\"" + imgURL +
                "\" alt=\"\" onclick=\"" + listViewJsVarName + ".ExpandCollapse('" + explNode.Id + "', '" + seln + "');\" />");
            wr.WriteLine("</td>");

            // Category detailscell with text2
            string groupNodeText = explNode.Text;
            // Text starting with '@' gets one more '@' in front. For example, "@home" is written
            // as "@@home". It is then HTML-encoded.
            if (groupNodeText.Length > 0 && groupNodeText[0] == '@')
            {
                groupNodeText = "@" + groupNodeText;
            }
            
            wr.WriteLine("<td colspan=\"2\" class=\"explst_gic explst_gb\">");
            wr.WriteLine("<div class=\"explst_i explst_it explst_git\">");
            wr.WriteLine(HttpUtility.HtmlEncode(groupNodeText));
            wr.WriteLine("</div>");
            wr.WriteLine("</td>");

            // End of header row
            wr.WriteLine("</tr>");

            if (explNode.IsExpanded)
            {
                for (int i = 0; i < explNode.Nodes.Count; i++)
                {
                    AlfaExplNode itemNode = explNode.Nodes[i];
                    ListViewWriteItemNode(wr, itemNode);
                }
            }
        }

        /// <summary>
        /// Writes one item row: the first picture on the left, then the text with its comment
        /// block, then the second picture on the right. A picture cell stays empty when its name is
        /// empty.
        /// </summary>
        public void ListViewWriteItemNode(StreamWriter wr, AlfaExplNode explNode)
        {
            string selClass =
                (explNode == explorer.SelectedNode) ? " explst_sr" : "";

            // Item row with first image, caption and second image Comment text is in a table (instead of div-s) 
            // for the purpose of keeping the second image always on the right side
            wr.WriteLine("<tr class=\"explst_ih" + selClass + "\" id=\"" + ListViewGetNodeWebId(explNode) + "\" onclick=\"" + listViewJsVarName + ".RowSelected(this, '"
                + explNode.Id + "');\">");

            // First image 2*4px wide
            wr.WriteLine("<td class=\"explst_idb explst_ricl\">");
            if (explNode.Picture != "")
            {
                wr.WriteLine("<img class=\"explst_img\" src=\"" + ListViewGetItemImageSource(explNode.Picture) + "\" alt=\"\" />");
            }
            wr.WriteLine("</td>");

            // Wide cell holding a text (flex) and a clear custom div (both non-collapsable)
            wr.WriteLine("<td class=\"explst_ic explst_idb\">");

            string itemNodeText = explNode.Text;
            if (itemNodeText.Length > 0 && itemNodeText[0] == '@')
            {
                itemNodeText = "@" + itemNodeText;
            }

            wr.WriteLine("<div class=\"explst_i explst_it explst_ict\">");
            wr.WriteLine(HttpUtility.HtmlEncode(itemNodeText));
            wr.WriteLine("</div>");

            wr.WriteLine("<div class=\"explst_idd\">");
            wr.WriteLine("<table class=\" explst_idtbl\">");
            wr.WriteLine("<tr>");

            wr.WriteLine("<td class=\"explst_i explst_idt  explst_idtblc\">");
            if (!string.IsNullOrWhiteSpace(explNode.Comment))
            {
                // Encoding happens before newlines are turned into HTML breaks, so the inserted
                // break tags are not escaped themselves.
                wr.WriteLine(Utils.ReplaceNewLinesWithHtmlBreaks(HttpUtility.HtmlEncode(explNode.Comment)));
            }
            wr.WriteLine("</td>");

            wr.WriteLine("</tr>");
            wr.WriteLine("</table>");

            wr.WriteLine("</div>");

            wr.WriteLine("</td>");

            // Second image 2*4px wide
            wr.WriteLine("<td class=\"explst_idb explst_ricr\">");
            if (explNode.Picture2 != "")
            {
                wr.WriteLine("<img class=\"explst_img\" src=\"" + ListViewGetItemImageSource(explNode.Picture2) + "\" alt=\"\" />");
            }
            wr.WriteLine("</td>");

            // End of row element
            wr.WriteLine("</tr>");
        }

        /// <summary>
        /// Picture names resolve to the small gallery icon path.
        /// </summary>
        private string ListViewGetItemImageSource(string anImgName)
        {
            return AlfaRunTimeEnv.GetGalleryIconFullPath(anImgName, AlfaIconType.Small);
        }

        /// <summary>
        /// Stores a new settings record under its own hash key. HandleExplorerEvent calls this
        /// after every event.
        /// </summary>
        public void SaveSettings()
        {
            POExplorerSettings set = new POExplorerSettings(this);
            ms.Solution.SetSettings(set.HashKey, set);
        }

        /// <summary>
        /// Looks up the record under this object's hash and restores both widths when one exists.
        /// Only with bApplySelection and a non-empty stored path does it navigate, returning
        /// NavigateToNode's result. Navigation errors are logged at debug level and give false, and
        /// so does a missing record.
        /// </summary>
        public bool ReadSettings(bool bApplySelection)
        {
            string hash = POExplorerSettings.CreateHashKey(this);

            POExplorerSettings set = (POExplorerSettings)ms.Solution.GetSettings(hash);            

            if (set != null)
            {
                width = set.Width;
                savedWidth = set.SavedWidth;

                try
                {
                    if (bApplySelection && !string.IsNullOrEmpty(set.SelectionPath))
                    {
                        return NavigateToNode(set.SelectionPath);
                    }
                }
                catch(Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation,ex.Message,ex);
                }
            }

            return false;
        }





        /// <summary>
        /// Does nothing when the selected node's URL parameter is unchanged. Otherwise it puts the
        /// new value into the ContextArgs query parameter and adds a partial navigation, then
        /// updates the last breadcrumb step's URL. A page title model is added only when the title
        /// changed. Every change also sends the rebuilt breadcrumb model.
        /// </summary>
        private void UpdateBreadcrumbIfNeeded(string titleBeforeHandling, string pathBeforeHandling, PresentationEvent e,
            AlfaPresentationManager presManager, Func<string> getUpdatedTitle)
        {
            string pathAfterHandling = GetSelectedNodeUrlParam();
            if(pathAfterHandling == pathBeforeHandling)
            {
                return;
            }

            IServiceProvider sp = presManager.ModelSource.ServiceProvider;
            AlfaUrlManager aum = sp.GetRequiredService<AlfaUrlManager>();
            string navUrl = AlfaHtmlOperation.ReplaceUrlQueryParameters(aum, e.UrlQuery, new KeyValuePair<AlfaHtmlOperation.
                AlfaUrlQueryParameters, object>(AlfaHtmlOperation.AlfaUrlQueryParameters.ContextArgs, pathAfterHandling));

            NavigateUrlModel navUrlModel =
               NavigateUrlModelFactory.Create(navUrl, NavigationTargetOptions.Partial, null);

            e.ResponseParts.Add(navUrlModel);

            Breadcrumb bc = presManager.App.Breadcrumb;
            bc.UpdateLastStepUrl(navUrl);

            // The title delegate is called only now, after the selection has changed, so it
            // reflects the new right view.
            string titleAfterHandling = getUpdatedTitle.Invoke();
            if (titleBeforeHandling != titleAfterHandling)
            {
                e.ResponseParts.Add(PageTitleModelFactory.Create(titleAfterHandling));
                bc.UpdateLastStepTitle(presManager.App);
            }

            MibeNor.Model.Response.BreadcrumbModel breadcrumbModel = sp.GetRequiredService<Breadcrumb.BreadcrumbModelFactory>()
                   .Create(bc, presManager.App.ModelSource.IsRightToLeftCulture);

            e.ResponseParts.Add(breadcrumbModel);
        }

        /// <summary>
        /// Dispatches one client explorer event, appending the response parts it needs to the
        /// event. Event types not listed fall through without a response. Settings are saved after
        /// every event, including unlisted types.
        /// </summary>
        public void HandleExplorerEvent(PresentationEvent e, AlfaPresentationManager presManager)
        {
            var modelFactory = presManager.GetModelFactory<PresentationExplorerModelFactory>();

            switch (e.Type)
            {
                case PresentationEventType.Explorer_SelectNode:
                    {
                        // The URL parameter and the title are captured before selecting, so
                        // UpdateBreadcrumbIfNeeded can detect a change afterwards.
                        string path = GetSelectedNodeUrlParam();

                        string titleBeforeHandling = getTitle();

                        // The parent selection is copied before SelectNode runs, because
                        // SelectNode pushes the single new selection into the parent selector.
                        var parentSelector = GetParentSelector();
                        var uniqueSelection = new AlfaRefArray();
                        if (parentSelector?.SelectorInfo?.Selection != null)
                        {
                            // create a copy of original Selection, since SetSelection actually set the reference and not copy it
                            uniqueSelection = new AlfaRefArray(parentSelector?.SelectorInfo?.Selection);
                        }
                        SelectNode(e.Result);

                        if (parentSelector != null)
                        {
                            // For multi-select, the references of the ids in the payload's "data"
                            // array are appended in payload order to the copied selection. That
                            // combined list then replaces the selector's selection.
                            if (parentSelector.SelectorInfo.MultiSelect)
                            {
                                // in case of multiselect re-create the selection based on current explorer seleciton in order to
                                // maintain the original selection order in the collection
                                foreach (var token in e.EventPayload["data"] as JArray)
                                {
                                    var node = Explorer.rootNode.FindNodeById(token.Value<string>());
                                    uniqueSelection.Add(node?.Reference);
                                }
                                // don't update selection count in toolbar directly,
                                // research AlfaPresentationObject.UpdateSelectorSelectionCount if needed
                                parentSelector.SelectorInfo.Selection.Set(uniqueSelection);
                            }
                        }

                        // Only a stand-alone explorer touches the breadcrumb and URL. Inside a
                        // selector, only the selection is updated.
                        if (parentSelector == null)
                        {
                            UpdateBreadcrumbIfNeeded(titleBeforeHandling, path, e, presManager, getTitle);
                        }


                        if (rightView != null)
                        {
                            var viewHostingModel = modelFactory.CreateRightPartHostingModel(rightView, PresentationExplorerModel.GetRightViewHostingId(Id));
                            e.ResponseParts.Add(viewHostingModel);
                        }
                        else
                        {
                            e.ResponseParts.Add(EmptyResponseModel.Default);
                        }

                        // The toolbar state is resent because the enabled buttons can depend on
                        // the new selection.
                        if (bHasToolBar)
                        {
                            PresentationObjectToolbarStateModel toolbarStateModel = presManager.GetModelFactory<PresentationObjectToolbarModelFactory>().CreateToolbarState(this);

                            e.ResponseParts.Add(toolbarStateModel);
                        }
                    }
                    break;

                case PresentationEventType.Explorer_ExpandNodeInfo:
                    {
                        // A missing "nodes" entry in the payload produces an empty response.
                        string[] nodes = e.EventPayload.ContainsKey("nodes") ? e.EventPayload["nodes"].ToObject<string[]>() : null;

                        if(nodes == null)
                        {
                            e.ResponseParts.Add(EmptyResponseModel.Default);
                        }
                        else
                        {
                            (bool result, IList<AlfaExplNode> expanded) = Explorer.ExpandNodesByNodeIDs(nodes);
                            // The root is marked expanded whatever the expansion outcome.
                            Explorer.rootNode.IsExpanded = true;
                            PresentationExplorerUpdateModelFactory factory = presManager.BriritorServicesProvider.GetRequiredService<PresentationExplorerUpdateModelFactory>();
                            ResponseModelPart responsePart;
                            // When ExpandNodesByNodeIDs reports true, the whole tree is sent.
                            // Otherwise only the nodes it expanded are sent, or nothing when there
                            // are none.
                            if (result)
                            {
                                responsePart =
                                    factory.CreateExplorerAllNodesUpdateModel(Id, (AlfaExplNode)Explorer.RootNode);
                            }
                            else if (expanded.Any())
                            {
                                responsePart =
                                    factory.CreateExplorerUpdateModel(expanded, Id);
                            }
                            else
                            {
                                responsePart = EmptyResponseModel.Default;
                            }

                            e.ResponseParts.Add(responsePart);
                        }
                    }                    
                    break;

                case PresentationEventType.Explorer_CollapseNodeInfo:
                    {
                        // The selection is recorded before collapsing, because CollapseNode moves
                        // it when it lay inside the collapsed subtree.
                        var selectedNode = Explorer.SelectedNode;
                        string path = GetSelectedNodeUrlParam();

                        string titleBeforeHandling = getTitle();

                        // Arg carries the id of the node to collapse.
                        string collapsedNodeId = (string)e.Arg;

                        CollapseNode(collapsedNodeId);

                        //Note: Der Selction-Update sollte lediglich dann durchgeführt werden, wenn der Node neu selektiert wurde.
                        if (selectedNode != Explorer.SelectedNode)
                        {
                            // Rechte Seite muss angepasst werden
                            var viewHostingModel = modelFactory.CreateRightPartHostingModel(RightView, PresentationExplorerModel.GetRightViewHostingId(Id));
                            e.ResponseParts.Add(viewHostingModel);

                             UpdateBreadcrumbIfNeeded(titleBeforeHandling, path, e, presManager, getTitle);
                        }
                        else
                        {
                            // Collapse übermittelt lediglich das Signal, das der entsprechende Node zugeklappt werden soll.
                            e.ResponseParts.Add(EmptyResponseModel.Default);
                        }
                    }
                    break;

                case PresentationEventType.Explorer_OpenNodeObjectInNewTab:
                    string navLink = CreateNodeObjectNavigationLink(e.Result);
                    if (string.IsNullOrEmpty(navLink))
                    {
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                    }
                    else
                    {
                        // The link is passed through the login processor's PassAuthorization, and
                        // the call waits synchronously for the result before the new-tab
                        // navigation is added.
                        string authURL = presManager.BriritorServicesProvider.GetRequiredService<ILoginLogoutProcessor>().PassAuthorization(e.SubSession, navLink).Result;
                        var navUrlModel = NavigateUrlModelFactory.Create(authURL, NavigationTargetOptions.NewTab, null);
                        e.ResponseParts.Add(navUrlModel);
                    }
                    break;

                case PresentationEventType.Explorer_ExpandAllNodes:
                    ExpandAllNodes();
                    // After expanding everything, the complete tree is sent to the client.
                    var expAllNodesUpdateModel = presManager.BriritorServicesProvider.GetRequiredService<PresentationExplorerUpdateModelFactory>()
                                                  .CreateExplorerAllNodesUpdateModel(Id, (AlfaExplNode)Explorer.RootNode);
                    e.ResponseParts.Add(expAllNodesUpdateModel);
                    break;

                case PresentationEventType.Explorer_CollapseAllNodes:
                    string selLocalIdBeforeExpandBefore = GetSelectedNodeId();

                    CollapseAllNodes();
                    // After collapsing everything and selecting the root, the root is expanded
                    // again so its first level stays visible.
                    ExpandNode(Explorer.rootNode.Id);

                    string selLocalIdBeforeExpandAfter = GetSelectedNodeId();

                    // The right view is resent only when the selection moved and a right view
                    // exists.
                    if (string.Equals(selLocalIdBeforeExpandBefore, selLocalIdBeforeExpandAfter) || rightView == null)
                    {
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                    }
                    else
                    {
                        var viewHostingModel = modelFactory.CreateRightPartHostingModel(rightView, PresentationExplorerModel.GetRightViewHostingId(Id));
                        e.ResponseParts.Add(viewHostingModel);
                    }
                    break;

                case PresentationEventType.Explorer_NavigateToNode:
                    // Navigation is handed back to the sending object, which preprocesses and
                    // executes the event itself.
                    e.Sender.PreprocessEvent(e);
                    e.Sender.ExecuteEvent(e);                    
                    break;

                case PresentationEventType.Explorer_PrepareSearch:
                    {
                        string selectedNodeId = GetSelectedNodeId();

                        HandleSearchRequest(e);
                        // With no hits, the event is turned into an informational message whose
                        // text explains how far the search went. The search result model is still
                        // sent.
                        if (SearchManager.ResultCount == 0)
                        {
                            e.EventMessage = new EventMessage(CreateEmptyResultMessage(), MessageType.Info, QuanoLix.MessageBoxButtons.OK, "");
                            e.Type = PresentationEventType.Message_Show;
                        }

                        ResponseModelPart explorerSearchResultModel =
                            modelFactory.CreateExplorerSearchResultModel(this);

                        e.ResponseParts.Add(explorerSearchResultModel);


                        string selectedNodeIdAfterHandling = GetSelectedNodeId();
                        // When the search moved the selection, the right view is resent so it
                        // shows the found node.
                        if (!string.Equals(selectedNodeId, selectedNodeIdAfterHandling) && rightView != null)
                        {
                            var viewHostingModel = modelFactory.CreateRightPartHostingModel(rightView, PresentationExplorerModel.GetRightViewHostingId(Id));
                            e.ResponseParts.Add(viewHostingModel);
                        }
                        break;
                    }

                case PresentationEventType.Explorer_FindNextNode:
                    // With no results yet, the search is run first, and that run already moves to
                    // the first hit.
                    if (SearchResultCount == 0)
                    {
                        ExecuteSearch(e);
                    }
                    else
                    {                        
                        FindNextNode(e);
                    }
                    break;
            }

            SaveSettings();

            // The title comes from the right view when one exists, otherwise from the
            // application's current view.
            string getTitle()
            {
                if (RightView == null)
                {
                    return PageTitleModelFactory.GetTitleFromView(presManager.App?.CurrentView);
                }
                else
                {
                    return PageTitleModelFactory.GetTitleFromView(RightView);
                }
            }
        }

    }
}
