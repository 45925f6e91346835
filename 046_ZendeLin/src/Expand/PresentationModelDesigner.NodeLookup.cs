/*
 * Drives parts of the designer's explorer tree: the context-menu commands that set definition
 * states, rebuilding tree branches from the view manager's collections, and lookups that walk from
 * a node up to an ancestor whose Tag has a given type. The state commands read SelectedNode,
 * change objects held by ms.ViewManager, save them, and then refresh the node pictures, the
 * property grid and the tree. Most rescan methods clear a root node, sort the matching view
 * manager collection in place, rebuild the children, expand the root, and select the root only
 * when nothing is selected. The lookup helpers use node Tags as the only link between tree nodes
 * and definitions, comparing them by reference or by name.
 */
using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;

using PrideRen;
using PrideRen.Expand;

using PrideRen.Helpers;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        // context menu 
        private void CmSetStateToRetired(PresentationEvent ev)
        {
            // Any exception from saving or refreshing is recorded through state.SetError and not
            // passed to the caller; states already assigned before the throw remain set on the
            // in-memory objects.
            try
            {
                // A node whose Tag is not a TorlafenExecObjectDef only gets the retired state
                // through the condition root branch. Every other node just has its property grid
                // and tree refreshed.
                AlfaExecObjectDef obj = SelectedNode.Tag as AlfaExecObjectDef;

                if (obj != null)
                {
                    obj.State = DefStates.Retired;
                    obj.Changed = true;
                    // The object is saved before its picture is redrawn, so SetNodeImage sees the
                    // new Retired state.
                    ms.ViewManager.SaveIntoDatabase();
                    SetNodeImage(SelectedNode);
                }
                else if (SelectedNode == conditionRoot)
                {
                    for (int n = 0; n < ms.ViewManager.Conditions.Count; n++)
                    {
                        // In design-light mode, private conditions are skipped and keep their
                        // current state; outside that mode, every condition in the collection is
                        // retired.
                        if (!(ms.ViewManager.Conditions[n].IsPrivate() && IsDesignLightMode))
                        {
                            ms.ViewManager.Conditions[n].State = DefStates.Retired;
                            ms.ViewManager.Conditions[n].Changed = true;
                        }
                    }

                    ms.ViewManager.SaveIntoDatabase();

                    // Every child picture is refreshed, including the skipped private conditions,
                    // whose state did not change, and the conditions inside group nodes.
                    SetConditionNodeImages(SelectedNode);
                }

                SetPropertyGridObject(SelectedNode);
                // Change tracking is saved and the tree update is queued on every path, including
                // the case where nothing was changed.
                AlfaMMChangesTracker.SaveMMChangesTracking();
                PrepareTreeUpdate(SelectedNode, SelectedNode);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        private void CeSetToActive(WebDesignerMenuItem anItem)
        {
            // On the condition root the item is always enabled, whatever states its conditions
            // have.
            if (SelectedNode == conditionRoot)
            {
                anItem.Enabled = true;
                return;
            }

            // The default equals the target state, so a node without a TorlafenExecObjectDef tag
            // disables the item. For example, a folder node gives active != active, which is
            // false.
            DefStates objState = DefStates.Active;
            AlfaExecObjectDef obj = SelectedNode.Tag as AlfaExecObjectDef;

            if (obj != null)
            {
                objState = obj.State;
            }

            // The item is enabled only when the object is not already active. For example, a
            // Retired object gives Retired != Active, which is true, so the item is enabled.
            anItem.Enabled = objState != DefStates.Active;
        }

        private void CeSetToPlan(WebDesignerMenuItem anItem)
        {
            // Same rule as the active item: the condition root always enables this item.
            if (SelectedNode == conditionRoot)
            {
                anItem.Enabled = true;
                return;
            }

            // The default equals the target state, so a node without an exec object tag gives Plan
            // != Plan, which is false, and the item is disabled.
            DefStates objState = DefStates.Plan;
            AlfaExecObjectDef obj = SelectedNode.Tag as AlfaExecObjectDef;

            if (obj != null)
            {
                objState = obj.State;
            }

            // For example, an Active object enables the item, while one already in Plan disables
            // it.
            anItem.Enabled = objState != DefStates.Plan;
        }

        private void CeSetToRetired(WebDesignerMenuItem anItem)
        {
            // The condition root always enables this item, regardless of its conditions' states.
            if (SelectedNode == conditionRoot)
            {
                anItem.Enabled = true;
                return;
            }

            // Defaulting to Retired disables the item for nodes whose Tag is not an exec object
            // definition.
            DefStates objState = DefStates.Retired;
            AlfaExecObjectDef obj = SelectedNode.Tag as AlfaExecObjectDef;

            if (obj != null)
            {
                objState = obj.State;
            }

            anItem.Enabled = objState != DefStates.Retired;
        }

        private void CmTestCondition(PresentationEvent ev)
        {
        }

        #region rescan trees

        /// <summary>
        /// Rebuilds the selector branch from vm.Selectors in collection order, without sorting;
        /// aSelNode is passed on to CreateSelectorNode for each node it creates.
        /// </summary>
        private void RescanSelectors(object aSelNode)
        {
            selectorRoot.ClearNodes();
            AlfaViewManager vm = ms.ViewManager;

            for (int i = 0; i < vm.Selectors.Count; i++)
            {
                AlfaSelectorDef def = vm.Selectors[i];

                // Design mode lists every selector; otherwise only selectors whose Visibility is
                // Visible get a node.
                if (IsDesignMode || def.Visibility == Visibility.Visible)
                {
                    CreateSelectorNode(selectorRoot, def, aSelNode);
                }
            }
        }

        /// <summary>
        /// Rebuilds the solution manager branch and selects the node whose Tag is the same instance
        /// as anObj, if there is one.
        /// </summary>
        public void RescanSolutionManagers(object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            objManagerRoot.ClearNodes();

            // Sort reorders the view manager's own list, so the new order persists beyond this
            // tree.
            vm.SolutionManagers.Sort();

            for (int i = 0; i < vm.SolutionManagers.Count; i++)
            {
                AlfaSolutionManagerDef def = vm.SolutionManagers[i];

                // only active 
                if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
                    continue;

                AlfaExplNode node = objManagerRoot.CreateNode(def.Name) as AlfaExplNode;
                node.Tag = def;
                node.Picture = "SolutionManager";
                node.HasMenu = true;

                // Reference comparison: an equal but different instance of the definition is not
                // selected.
                if (def == anObj)
                {
                    SelectNode(node);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that rebuilds every node tagged with a workspace definition, starting
        /// at aNode.
        /// </summary>
        public void RescanWorkSpaces(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaWorkSpaceDef)
            {
                RescanWorkSpaceNode(aNode, false);
            }

            // Children are read after the rescan, so the walk descends into whatever nodes
            // RescanWorkSpaceNode has left under a workspace node.
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    RescanWorkSpaces(aNode.Nodes[i]);
                }
            }
        }

        #endregion

        #region rescan trees

        /// <summary>
        /// Recursively finds every application node under aNode and rebuilds its children as
        /// explorer nodes, each filled by RescanExplorers.
        /// </summary>
        public void RescanApplications(AlfaExplNode aNode)
        {
            AlfaViewManager vm = ms.ViewManager;

            if (aNode.Tag is AlfaAppDef)
            {
                AlfaAppDef appDef = (AlfaAppDef)aNode.Tag;

                aNode.ClearNodes();

                // The application stores explorer names; they are sorted in place and each is
                // resolved by name against vm.Explorers.
                appDef.Explorers.Sort();
                for (int n = 0; n < appDef.Explorers.Count; n++)
                {
                    AlfaExplorerDef explDef = vm.Explorers.FindByName(appDef.Explorers[n]);

                    // Names with no matching explorer definition are skipped without a node.
                    if (explDef != null)
                    {
                        AlfaExplNode pnlNode = aNode.CreateNode(explDef.Name) as AlfaExplNode;

                        pnlNode.Tag = explDef;
                        pnlNode.Picture = "Explorer";
                        pnlNode.HasMenu = true;

                        RescanExplorers(pnlNode, explDef);
                    }
                }
            }

            // After an application node is rebuilt, the recursion also walks its new explorer
            // nodes and their subtrees, where no application Tag is expected.
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    RescanApplications(aNode.Nodes[i]);
                }
            }
        }

        /// <summary>
        /// Rebuilds every node whose Tag is the same explorer definition instance; the return only
        /// ends the search inside that node's subtree, and the caller's loop continues with its
        /// siblings.
        /// </summary>
        public void RescanExplorers(AlfaExplNode aNode, AlfaExplorerDef anExpl)
        {
            if (aNode.Tag == anExpl)
            {
                aNode.ClearNodes();
                anExpl.Nodes.Sort();

                for (int i = 0; i < anExpl.Nodes.Count; i++)
                {
                    // The cast throws if an entry in anExpl.Nodes is not a TorlafenExplNodeDef.
                    AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef)anExpl.Nodes[i];
                    // Each explorer node definition gets a child node, in the order left by the
                    // in-place sort.
                    CreateExplorerClassNode(aNode, explNodeDef);
                }
                return;
            }

            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    RescanExplorers(aNode.Nodes[i], anExpl);
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds the presentation branch; anObj is passed on to
        /// CreatePresentationTree.
        /// </summary>
        public void RescanPresentationObjects(Object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;
            presentationRoot.ClearNodes();

            vm.Presentations.Sort();
            CreatePresentationTree(anObj);
            presentationRoot.IsExpanded = true;

            // The root is selected only when there is no selection, so an existing selection is
            // not replaced.
            if (SelectedNode == null)
                SelectNode(presentationRoot);
        }

        /// <summary>
        /// Same sequence as the presentation branch, applied to the XML object collection.
        /// </summary>
        public void RescanXmlObjects(Object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;
            xmlObjectRoot.ClearNodes();

            vm.XmlObjects.Sort();
            CreateXmlObjectsTree(anObj);
            xmlObjectRoot.IsExpanded = true;

            if (SelectedNode == null)
                SelectNode(xmlObjectRoot);
        }

        public void RescanObjectViews(Object anObj)
        {
            // The content area branch may not exist; without its root there is nothing to rebuild
            // and the collection is not sorted either.
            if (_contentAreaRoot == null)
                return;

            AlfaViewManager vm = ms.ViewManager;

            _contentAreaRoot.ClearNodes();

            vm.ObjectViews.Sort();

            // The tree is filled by the helper class, which receives this designer and anObj.
            PresentationModelDesignerHelpers.RescanContentAreaTree(this, anObj);

            _contentAreaRoot.IsExpanded = true;

            if (SelectedNode == null)
                SelectNode(_contentAreaRoot);
        }

        /// <summary>
        /// Returns early when the wizard branch is absent, as with the content area branch.
        /// </summary>
        public void RescanWizards(Object anObj)
        {
            if (wizardRoot == null)
                return;

            AlfaViewManager vm = ms.ViewManager;

            wizardRoot.ClearNodes();

            vm.Wizards.Sort();
            CreateWizardTree(anObj);
            wizardRoot.IsExpanded = true;

            if (SelectedNode == null)
                SelectNode(wizardRoot);
        }

        /// <summary>
        /// Same clear, sort, rebuild, expand sequence for text templates.
        /// </summary>
        public void RescanTextTemplates(Object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            textTemplateRoot.ClearNodes();

            vm.TextTemplates.Sort();
            CreateTextTemplateTree(anObj);
            textTemplateRoot.IsExpanded = true;

            if (SelectedNode == null)
                SelectNode(textTemplateRoot);
        }

        /// <summary>
        /// Same clear, sort, rebuild, expand sequence for monitors.
        /// </summary>
        public void RescanMonitors(Object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;
            monitorRoot.ClearNodes();

            vm.Monitors.Sort();
            CreateMonitorsTree(anObj);
            monitorRoot.IsExpanded = true;

            if (SelectedNode == null)
                SelectNode(monitorRoot);
        }

        #endregion

        #region aux functions

        /// <summary>
        /// Returns the workspace definition directly from the Tag, or resolves a workspace view
        /// entry by its name; any other node gives null.
        /// </summary>
        public AlfaWorkSpaceDef GetWorkspace(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaWorkSpaceDef)
            {
                return (AlfaWorkSpaceDef)aNode.Tag;
            }
            else if (aNode.Tag is AlfaViewEntry)
            {
                AlfaViewEntry info = (AlfaViewEntry)aNode.Tag;

                if (info.IsWorkspace)
                {
                    return ms.ViewManager.GetWorkSpaceDef(info.Name);
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a graphic view from three kinds of Tag: the view definition itself, a graphic
        /// view entry looked up by name, or an object cockpit's ViewDef. All other nodes give null.
        /// </summary>
        public AlfaViewDef GetGraphicView(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaViewDef)
            {
                return (AlfaViewDef)aNode.Tag;
            }
            else if (aNode.Tag is AlfaViewEntry)
            {
                AlfaViewEntry info = (AlfaViewEntry)aNode.Tag;

                if (info.IsGraphicView)
                {
                    return ms.ViewManager.GetGraphicViewDef(info.Name);
                }
            }
            else if (aNode.Tag is AlfaObjectCockpitDef)
            {
                AlfaObjectCockpitDef info = (AlfaObjectCockpitDef)aNode.Tag;

                if (info.ViewDef != null)
                    return info.ViewDef;
            }
            return null;
        }

        /// <summary>
        /// Walks up from aNode, checking aNode first, to the nearest node holding a view definition
        /// or a graphic view entry. The walk ends with null at the top or at a parent that is not
        /// an explorer node.
        /// </summary>
        private AlfaExplNode GetViewNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if ((aNode.Tag is AlfaViewDef) ||
                    ((aNode.Tag is AlfaViewEntry) && (((AlfaViewEntry)aNode.Tag).IsGraphicView)))
                {
                    return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// Nearest node, aNode included, whose Tag is a presentation definition.
        /// </summary>
        private AlfaExplNode GetPresentationObjectNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaPresentationDef)
                {
                    return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetGraphicView, a view entry of any kind is looked up by name among graphic view
        /// definitions, without checking IsGraphicView.
        /// </summary>
        private AlfaViewDef GetViewDefFromNode(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaViewDef)
            {
                return (AlfaViewDef)aNode.Tag;
            }
            if (aNode.Tag is AlfaViewEntry)
            {
                AlfaViewEntry info = (AlfaViewEntry)aNode.Tag;
                return ms.ViewManager.GetGraphicViewDef(info.Name);
            }
            return null;
        }

        /// <summary>
        /// Compares runtime types exactly, so a Tag of a subclass of aType does not match;
        /// GetCurrentTypeNode also accepts subclasses.
        /// </summary>
        private AlfaExplNode FindParentNodeByType(AlfaExplNode aNode, Object aType)
        {
            while (aNode != null)
            {
                if (aNode.Tag != null)
                {
                    if (aNode.Tag.GetType().Equals(aType))
                        return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }


        /// <summary>
        /// Nearest node, aNode included, whose Tag is an object view definition.
        /// </summary>
        public AlfaExplNode GetContentAreaNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaObjectViewDef)
                {
                    return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        public AlfaObjectViewDef GetContentArea(AlfaExplNode aNode)
        {
            AlfaExplNode node = GetContentAreaNode(aNode);
            // The cast cannot fail, because GetContentAreaNode only returns nodes with an object
            // view definition Tag.
            if (node != null)
                return (AlfaObjectViewDef)node.Tag;
            else
                return null;
        }

        /// <summary>
        /// Finds the presentation for a presentation node or for a button at most two levels below
        /// one. A button whose parent is a button takes its presentation from the grandparent.
        /// </summary>
        private AlfaPresentationDef GetPresentationObjectFromNode(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
            {
                return null;
            }

            if (aNode.Tag is AlfaPresentationDef)
            {
                return (AlfaPresentationDef)aNode.Tag;
            }
            else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaPresentationDef)
            {
                return (AlfaPresentationDef)aNode.Parent.Tag;
            }
            else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaButton)
            {
                return (AlfaPresentationDef)aNode.Parent.Parent.Tag;
            }

            return null;
        }

        /// <summary>
        /// Same cases as GetPresentationObjectFromNode, but returns the tree node instead of the
        /// definition.
        /// </summary>
        private AlfaExplNode GetPresentationNodeFromNode(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
            {
                return null;
            }

            if (aNode.Tag is AlfaPresentationDef)
            {
                return aNode;
            }
            else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaPresentationDef)
            {
                return aNode.Parent as AlfaExplNode;
            }
            else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaButton)
            {
                return aNode.Parent.Parent as AlfaExplNode;
            }

            return null;
        }

        /// <summary>
        /// Climbs the chain selector, class entry, view, presentation, item or button one step per
        /// recursive call. For example, a button under a presentation under a view under a class
        /// entry under a selector takes four recursive calls to reach the selector. Any node
        /// outside this chain gives null.
        /// </summary>
        private AlfaSelectorDef GetSelectorDefFromNode(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
            {
                return null;
            }

            if (aNode.Tag is AlfaSelectorDef)
            {
                return (AlfaSelectorDef)aNode.Tag;
            }
            else if (aNode.Tag is AlfaSelectorClassEntry && aNode.Parent.Tag is AlfaSelectorDef)
            {
                return (AlfaSelectorDef)aNode.Parent.Tag;
            }
            else if (aNode.Tag is AlfaViewDef && aNode.Parent != null && aNode.Parent.Tag is AlfaSelectorClassEntry)
            {
                return GetSelectorDefFromNode(aNode.Parent as AlfaExplNode);
            }
            else if (aNode.Tag is AlfaPresentationDef && aNode.Parent != null && aNode.Parent.Tag is AlfaViewDef)
            {
                return GetSelectorDefFromNode(aNode.Parent as AlfaExplNode);
            }
            else if (aNode.Tag is AlfaPresentationItemDef && aNode.Parent != null && aNode.Parent.Tag is AlfaPresentationDef)
            {
                return GetSelectorDefFromNode(aNode.Parent as AlfaExplNode);
            }
            else if (aNode.Tag is AlfaButton && aNode.Parent != null && aNode.Parent.Tag is AlfaPresentationDef)
            {
                return GetSelectorDefFromNode(aNode.Parent as AlfaExplNode);
            }

            return null;
        }

        /// <summary>
        /// The interface check matches any Tag type that implements IButtonContainer, so the
        /// nearest such ancestor, aNode included, wins.
        /// </summary>
        private IButtonContainer GetButtonContainerFromNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is IButtonContainer)
                {
                    return (IButtonContainer)aNode.Tag;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// Nearest node, aNode included, whose Tag is a data workbench definition.
        /// </summary>
        private AlfaExplNode GetDataWorkbenchNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is DataWorkbenchDef)
                {
                    return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// Nearest node, aNode included, whose Tag is a wizard definition.
        /// </summary>
        private AlfaExplNode GetWizardNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaWizardDef)
                {
                    return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// Uses GetCurrentTypeNode, so a Tag of a DecisionTreeDef subclass also counts as a
        /// decision tree.
        /// </summary>
        private DecisionTreeDef GetCurrentDecisionTree(AlfaExplNode aNode)
        {
            AlfaExplNode treeNode = GetCurrentTypeNode(aNode, typeof(DecisionTreeDef));
            if (treeNode != null)
                return (DecisionTreeDef)(treeNode.Tag);
            else
                return null;
        }
        /// <summary>
        /// Checks aNode and then each parent in turn for a Tag of aType or a subclass, and returns
        /// null once a node without a parent has failed the check.
        /// </summary>
        private AlfaExplNode GetCurrentTypeNode(AlfaExplNode aNode, Type aType)
        {
            while (true)
            {
                if (aNode.Tag != null)
                {
                    Type typ = aNode.Tag.GetType();
                    if (typ.Equals(aType) || typ.IsSubclassOf(aType))
                    {
                        return aNode;
                    }
                }

                if (aNode.Parent == null)
                {
                    return null;
                }

                aNode = aNode.Parent as AlfaExplNode;
            }
        }

        public bool IsViewEntryWorkspace(AlfaExplNode aNode)
        {
            return (aNode.Tag is AlfaViewEntry) && ((AlfaViewEntry)aNode.Tag).IsWorkspace;
        }

        private bool IsViewEntryContentPage(AlfaExplNode aNode)
        {
            return (aNode.Tag is AlfaViewEntry) && (((AlfaViewEntry)aNode.Tag).IsPage);
        }

        /// <summary>
        /// True only for a view entry exactly two levels below a content area: its parent is a view
        /// entry and its grandparent an object view definition.
        /// </summary>
        private bool IsContentAreaSubEntry(AlfaExplNode aNode)
        {
            if ((aNode.Tag is AlfaViewEntry)
                && (aNode.Parent != null && aNode.Parent.Tag is AlfaViewEntry)
                    && (aNode.Parent.Parent != null && aNode.Parent.Parent.Tag is AlfaObjectViewDef))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for view entries flagged as system repository items.
        /// </summary>
        private bool IsContentRepositoryEntry(AlfaExplNode aNode)
        {
            AlfaViewEntry viewEntry = (aNode.Tag as AlfaViewEntry);
            if ((viewEntry != null) && viewEntry.IsSystemRepoItem)
                return true;

            return false;
        }

        /// <summary>
        /// False for any node whose Tag is not a GUI scheme; otherwise returns that scheme's
        /// Default flag.
        /// </summary>
        private bool IsDefaultGuiScheme(AlfaExplNode aNode)
        {
            bool result = false;
            if (aNode.Tag is AlfaGuiScheme)
            {
                result = ((AlfaGuiScheme)aNode.Tag).Default;
            }

            return result;
        }

        private bool IsViewEntryGraphicView(AlfaExplNode aNode)
        {
            return (aNode.Tag is AlfaViewEntry) && (((AlfaViewEntry)aNode.Tag).IsGraphicView);
        }
        #endregion

        private bool IsViewEntryReport(AlfaExplNode aNode)
        {
            return (aNode.Tag is AlfaViewEntry) && (((AlfaViewEntry)aNode.Tag).IsReport);
        }

        private bool IsViewEntryProfile(AlfaExplNode aNode)
        {
            return (aNode.Tag is AlfaViewEntry) && (((AlfaViewEntry)aNode.Tag).IsProfile);
        }

        /// <summary>
        /// Depth-first, pre-order search from aNode that returns the first match. A node matches
        /// when its Tag is anObj itself, or, when anObj is a view definition, when its Tag is a
        /// graphic view entry with the same name. Searching for a view definition can therefore
        /// return a named entry that comes before the definition's own node.
        /// </summary>
        private AlfaExplNode FindViewNode(AlfaExplNode aNode, Object anObj)
        {
            if (aNode.Tag == anObj)
            {
                return aNode;
            }
            else if (aNode.Tag is AlfaViewEntry)
            {
                AlfaViewEntry vEntry = (AlfaViewEntry)aNode.Tag;
                if (anObj is AlfaViewDef && vEntry.Type == AlfaViewEntry.Types.GraphicView && vEntry.Name.Equals(((AlfaViewDef)anObj).Name))
                {
                    return aNode;
                }
            }
            else if (aNode.Tag is AlfaViewEntry && anObj is AlfaViewDef)
            {
                AlfaViewEntry vEntry = (AlfaViewEntry)aNode.Tag;
                if (vEntry.Type == AlfaViewEntry.Types.GraphicView && vEntry.Name.Equals(((AlfaViewDef)anObj).Name))
                {
                    return aNode;
                }
            }

            // Children are searched in list order, and the first subtree that yields a match ends
            // the search.
            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    AlfaExplNode retNode = FindViewNode(aNode.Nodes[i], anObj);
                    if (retNode != null)
                        return retNode;
                }
            }
            return null;
        }
    }
}
