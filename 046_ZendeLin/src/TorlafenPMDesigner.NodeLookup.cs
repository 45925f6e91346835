/*
 * Handles state-change commands and their menu enablement for explorer tree nodes, rebuilds tree
 * sections from the view manager's collections, and walks the tree to find nodes or definitions
 * related to a given node. The state commands change either the selected definition or the
 * conditions under the condition root. They then save through ms.ViewManager, redraw node images,
 * refresh the property grid, save change tracking and prepare a tree update, in that order. The
 * rescan methods clear a root's children, sort the source collection in place, recreate the nodes
 * and may select one. The lookup helpers either climb Parent links or recurse through child nodes,
 * and return null when nothing matches.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using ZendeLin.ExpandWeb_Old;
using PrideRen;
using PrideRen.Expand;
using System;
using FlexCel.Core;
using PrideRen.DataWorkbench;

namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {
        #region members

        /// <summary>
        /// Moves the selected definition to Plan; on the condition root it moves conditions
        /// instead. If the selected node is neither kind, no state changes, but the grid refresh,
        /// tracking save and tree update still run. An exception anywhere goes to state.SetError,
        /// so the steps after the throwing call are skipped.
        /// </summary>
        private void CmSetStateToPlan(PresentationEvent ev)
        {
            try
            {
                if (SelectedNode.Tag is AlfaExecObjectDef)
                {
                    AlfaExecObjectDef obj = (AlfaExecObjectDef)SelectedNode.Tag;
                    obj.State = DefStates.Plan;
                    // Changed is set before SaveIntoDatabase runs, so the flag is in place when
                    // the view manager saves.
                    obj.Changed = true;

                    ms.ViewManager.SaveIntoDatabase();
                    SetNodeImage(SelectedNode);
                }
                else if (SelectedNode == conditionRoot) // condition root
                {
                    for (int j = 0; j < ms.ViewManager.Conditions.Count; j++)
                    {
                        // In light design mode, private conditions are skipped; outside light mode
                        // every condition is changed. For example, a private condition in light
                        // mode gives true || false negated parts as false || false, which is
                        // false.
                        if (!ms.ViewManager.Conditions[j].IsPrivate() || !IsDesignLightMode)
                        {
                            ms.ViewManager.Conditions[j].State = DefStates.Plan;
                            ms.ViewManager.Conditions[j].Changed = true;
                        }
                    }

                    // Saves once after the loop rather than once per condition, so all flagged
                    // conditions go out in one call.
                    ms.ViewManager.SaveIntoDatabase();

                    // The direct children of the condition root and the conditions inside
                    // group nodes are redrawn.
                    SetConditionNodeImages(SelectedNode);
                }

                // These three steps run for both branches, so the grid shows the new state and
                // change tracking is written after the database save.
                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                PrepareTreeUpdate(SelectedNode, SelectedNode);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Mirrors CmSetStateToPlan with the Retired state. It applies the same private-condition
        /// filter in light mode and the same save, redraw, grid, tracking and tree-update order.
        /// </summary>
        private void CmSetStateToRetired(PresentationEvent ev)
        {
            try
            {
                if (SelectedNode.Tag is AlfaExecObjectDef)
                {
                    AlfaExecObjectDef obj = (AlfaExecObjectDef)SelectedNode.Tag;
                    obj.State = DefStates.Retired;
                    obj.Changed = true;

                    ms.ViewManager.SaveIntoDatabase();
                    SetNodeImage(SelectedNode);
                }
                else if (SelectedNode == conditionRoot) // condition root
                {
                    for (int j = 0; j < ms.ViewManager.Conditions.Count; j++)
                    {
                        if (!ms.ViewManager.Conditions[j].IsPrivate() || !IsDesignLightMode)
                        {
                            ms.ViewManager.Conditions[j].State = DefStates.Retired;
                            ms.ViewManager.Conditions[j].Changed = true;
                        }
                    }

                    ms.ViewManager.SaveIntoDatabase();

                    // Redraws the condition root's children and the conditions inside its group
                    // nodes, because many conditions may have changed at once.
                    SetConditionNodeImages(SelectedNode);
                }

                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                PrepareTreeUpdate(SelectedNode, SelectedNode);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Enables the Active menu item. On the condition root it is always enabled, since that
        /// command spans many conditions in mixed states. Elsewhere it is disabled when the node's
        /// definition is already Active. For example, a definition in Plan enables the item.
        /// </summary>
        private void CeSetToActive(WebDesignerMenuItem anItem)
        {
            if (SelectedNode == conditionRoot) // condition root
            {
                anItem.Enabled = true;
            }
            else
            {
                // The local variable named state hides the field of the same name used for errors.
                // It starts at the target value, so a node whose Tag is not an AlfaExecObjectDef
                // gets a disabled item.
                DefStates state = DefStates.Active;
                if (SelectedNode.Tag is AlfaExecObjectDef)
                {
                    state = ((AlfaExecObjectDef)SelectedNode.Tag).State;
                }

                anItem.Enabled = state != DefStates.Active;
            }
        }

        /// <summary>
        /// Same rule as CeSetToActive for Plan: the item is always enabled on the condition root,
        /// and otherwise enabled only when the definition's state differs from Plan.
        /// </summary>
        private void CeSetToPlan(WebDesignerMenuItem anItem)
        {
            if (SelectedNode == conditionRoot) // condition root
            {
                anItem.Enabled = true;
            }
            else
            {
                DefStates state = DefStates.Plan;
                if (SelectedNode.Tag is AlfaExecObjectDef)
                {
                    state = ((AlfaExecObjectDef)SelectedNode.Tag).State;
                }

                anItem.Enabled = state != DefStates.Plan;
            }
        }

        /// <summary>
        /// Same rule for Retired. A non-definition node falls back to Retired, which makes the
        /// comparison false and disables the item.
        /// </summary>
        private void CeSetToRetired(WebDesignerMenuItem anItem)
        {
            if (SelectedNode == conditionRoot) // condition root
            {
                anItem.Enabled = true;
            }
            else
            {
                DefStates state = DefStates.Retired;
                if (SelectedNode.Tag is AlfaExecObjectDef)
                {
                    state = ((AlfaExecObjectDef)SelectedNode.Tag).State;
                }

                anItem.Enabled = state != DefStates.Retired;
            }
        }

        private void CmTestCondition(PresentationEvent ev)
        {

        }

        /// <summary>
        /// Rebuilds every selector node under selectorRoot. Selectors that are not Visible appear
        /// only in design mode. aSelNode is handed to CreateSelectorNode unchanged for each
        /// selector.
        /// </summary>
        private void RescanSelectors(object aSelNode)
        {
            selectorRoot.ClearNodes();
            AlfaViewManager vm = ms.ViewManager;
            for (int j = 0; j < vm.Selectors.Count; j++)
            {
                AlfaSelectorDef selDef = vm.Selectors[j];
                if (IsDesignMode || selDef.Visibility == Visibility.Visible)
                {
                    CreateSelectorNode(selectorRoot, selDef, aSelNode);
                }
            }
        }

        /// <summary>
        /// Sorts vm.SolutionManagers in place, which changes the order seen by every other user of
        /// that list, then recreates one node per manager. Hidden managers are dropped only in
        /// light design mode.
        /// </summary>
        public void RescanSolutionManagers(object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            objManagerRoot.ClearNodes();
            vm.SolutionManagers.Sort();
            for (int j = 0; j < vm.SolutionManagers.Count; j++)
            {
                AlfaSolutionManagerDef solutionManager = vm.SolutionManagers[j];

                if (!IsDesignLightMode || solutionManager.Visibility != Visibility.Hidden)
                {
                    AlfaExplNode solNode = (AlfaExplNode)objManagerRoot.CreateNode(solutionManager.Name);
                    solNode.Tag = solutionManager;
                    solNode.Picture = "SolutionManager";
                    solNode.HasMenu = true;

                    // Reference comparison: only the manager instance passed as anObj gets its new
                    // node selected.
                    if (solutionManager == anObj)
                        SelectNode(solNode);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over the whole subtree. Every node tagged with an AlfaWorkSpaceDef is
        /// rescanned with false, and after each rescan the walk continues into that node's rebuilt
        /// children.
        /// </summary>
        public void RescanWorkSpaces(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaWorkSpaceDef)
            {
                RescanWorkSpaceNode(aNode, false);
            }

            if (aNode.HasSubNodes)
            {
                for (int j = 0; j < aNode.Nodes.Count; j++)
                {
                    RescanWorkSpaces(aNode.Nodes[j]);
                }
            }
        }

        /// <summary>
        /// For each application node, rebuilds its explorer children from the sorted name list
        /// appDef.Explorers. Each name is resolved through vm.Explorers.FindByName, and names with
        /// no match are skipped without a node.
        /// </summary>
        public void RescanApplications(AlfaExplNode aNode)
        {
            AlfaViewManager vm = ms.ViewManager;

            if (aNode.Tag is AlfaAppDef)
            {
                AlfaAppDef appDef = (AlfaAppDef)aNode.Tag;
                aNode.ClearNodes();
                appDef.Explorers.Sort();
                for (int j = 0; j < appDef.Explorers.Count; j++)
                {
                    AlfaExplorerDef explorer = vm.Explorers.FindByName(appDef.Explorers[j]);
                    if (explorer != null)
                    {
                        AlfaExplNode exNode = (AlfaExplNode)aNode.CreateNode(explorer.Name);
                        exNode.Tag = explorer;
                        exNode.Picture = "Explorer";
                        exNode.HasMenu = true;
                        // Fills the new explorer node right away; RescanExplorers finds it at once
                        // because its Tag is the same explorer instance.
                        RescanExplorers(exNode, explorer);
                    }
                }
            }

            // The recursion also walks the explorer nodes just created. Their Tags are not
            // AlfaAppDef, so they are not rebuilt again, but any deeper application nodes are
            // still visited.
            if (aNode.HasSubNodes)
            {
                for (int j = 0; j < aNode.Nodes.Count; j++)
                {
                    RescanApplications(aNode.Nodes[j]);
                }
            }
        }

        /// <summary>
        /// Searches the subtree for nodes whose Tag is anExpl by reference. Each match has its
        /// children rebuilt from anExpl.Nodes after sorting, and the search does not descend below
        /// a match. Non-matching branches keep searching, so every node tagged with that explorer
        /// is rebuilt.
        /// </summary>
        public void RescanExplorers(AlfaExplNode aNode, AlfaExplorerDef anExpl)
        {
            if (aNode.Tag == anExpl)
            {
                aNode.ClearNodes();
                anExpl.Nodes.Sort();
                for (int j = 0; j < anExpl.Nodes.Count; j++)
                {
                    AlfaExplNodeDef exNode = anExpl.Nodes[j];
                    CreateExplorerClassNode(aNode, exNode);
                }
            }
            else
            {
                if (aNode.HasSubNodes)
                {
                    for (int j = 0; j < aNode.Nodes.Count; j++)
                    {
                        RescanExplorers(aNode.Nodes[j], anExpl);
                    }
                }
            }
        }

        /// <summary>
        /// Clears presentationRoot, sorts vm.Presentations in place and rebuilds the tree through
        /// CreatePresentationTree with anObj. The root is selected only when no node is selected,
        /// so an existing selection is kept.
        /// </summary>
        public void RescanPresentationObjects(object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            presentationRoot.ClearNodes();
            vm.Presentations.Sort();
            CreatePresentationTree(anObj);
            presentationRoot.IsExpanded = true;
            if (SelectedNode == null)
                SelectNode(presentationRoot);
        }

        /// <summary>
        /// Same clear, sort, rebuild, expand sequence for XML objects, selecting xmlObjectRoot only
        /// when nothing is selected.
        /// </summary>
        public void RescanXmlObjects(object anObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            xmlObjectRoot.ClearNodes();
            vm.XmlObjects.Sort();
            CreateXmlObjectsTree(anObj);
            xmlObjectRoot.IsExpanded = true;
            if (SelectedNode == null)
                SelectNode(xmlObjectRoot);
        }

        public void RescanObjectViews(object anObj)
        {
            // This root may be null, so the method returns without touching the view manager.
            if (objectViewRoot == null)
                return;
            AlfaViewManager vm = ms.ViewManager;

            objectViewRoot.ClearNodes();
            vm.ObjectViews.Sort();
            CreateObjectViewTree(anObj);
            objectViewRoot.IsExpanded = true;
            if (SelectedNode == null)
                SelectNode(objectViewRoot);
        }

        public void RescanWizards(object anObj)
        {
            // Same null guard as RescanObjectViews; the wizard collection is neither sorted nor
            // rebuilt when wizardRoot is null.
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
        /// Rebuilds text templates with the same pattern; unlike the object-view and wizard
        /// rescans, it does not check its root for null.
        /// </summary>
        public void RescanTextTemplates(object anObj)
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
        /// Rebuilds monitors with the same clear, sort, build, expand and fallback-select sequence.
        /// </summary>
        public void RescanMonitors(object anObj)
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

        #region helper tree functions

        /// <summary>
        /// Returns the workspace definition held directly by the node. For a view entry flagged as
        /// a workspace, it looks the definition up by entry name through the view manager. Any
        /// other Tag gives null.
        /// </summary>
        public AlfaWorkSpaceDef GetWorkspace(AlfaExplNode aNode)
        {
            //Virtual workspace
            if (aNode.Tag is AlfaWorkSpaceDef)
            {
                return (AlfaWorkSpaceDef)aNode.Tag;
            }

            //Static workspace
            if (aNode.Tag is AlfaViewEntry entry)
            {
                if (entry.IsWorkspace)
                {
                    return ms.ViewManager.GetWorkSpaceDef(entry.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves a graphic view from three kinds of Tag: the definition itself, a graphic-view
        /// entry looked up by name, or a cockpit's ViewDef. A cockpit without a ViewDef gives null.
        /// </summary>
        public AlfaViewDef GetGraphicView(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaViewDef)
            {
                return (AlfaViewDef)aNode.Tag;
            }

            if (aNode.Tag is AlfaViewEntry entry)
            {
                if (entry.IsGraphicView)
                {
                    return ms.ViewManager.GetGraphicViewDef(entry.Name);
                }
            }
            else if (aNode.Tag is AlfaObjectCockpitDef cockpit)
            {
                if (cockpit.ViewDef != null)
                    return cockpit.ViewDef;
            }

            return null;
        }

        /// <summary>
        /// Climbs from aNode itself toward the root and returns the first node holding a view
        /// definition or a graphic-view entry. The do-while reads aNode.Tag before any check, so
        /// aNode must not be null.
        /// </summary>
        AlfaExplNode GetViewNode(AlfaExplNode aNode)
        {
            do
            {
                if (aNode.Tag is AlfaViewDef ||
                     (aNode.Tag is AlfaViewEntry && ((AlfaViewEntry)aNode.Tag).IsGraphicView))
                {
                    return aNode;
                }

                aNode = aNode.Parent as AlfaExplNode;
            } while (aNode != null);

            return null;
        }

        /// <summary>
        /// Returns the nearest node, starting with aNode itself, that holds a presentation
        /// definition. As with the other do-while climbers, aNode must not be null.
        /// </summary>
        AlfaExplNode GetPresentationObjectNode(AlfaExplNode aNode)
        {
            do
            {
                if (aNode.Tag is AlfaPresentationDef)
                {
                    return aNode;
                }
                else
                {
                    aNode = aNode.Parent as AlfaExplNode;
                }
            } while (aNode != null);

            return null;
        }

        /// <summary>
        /// Unlike GetGraphicView, this resolves any AlfaViewEntry by name without checking
        /// IsGraphicView, and it does not handle cockpits.
        /// </summary>
        AlfaViewDef GetViewDefFromNode(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaViewDef)
            {
                return (AlfaViewDef)aNode.Tag;
            }
            else if (aNode.Tag is AlfaViewEntry)
            {
                return ms.ViewManager.GetGraphicViewDef(((AlfaViewEntry)aNode.Tag).Name);
            }

            return null;
        }

        /// <summary>
        /// Matches only the exact runtime type through GetType().Equals, so a subclass instance is
        /// passed over. GetCurrentTypeNode also accepts subclasses. A null aNode gives null.
        /// </summary>
        AlfaExplNode FindParentNodeByType(AlfaExplNode aNode, object aType)
        {
            while (aNode != null)
            {
                if (aNode.Tag != null && aNode.Tag.GetType().Equals(aType))
                {
                    return aNode;
                }

                aNode = aNode.Parent as AlfaExplNode;
            }

            return null;
        }

        /// <summary>
        /// Uses a while loop, so a null aNode simply gives null. GetObjectView casts the Tag of the
        /// node found here.
        /// </summary>
        public AlfaExplNode GetObjectViewNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaObjectViewDef)
                {
                    return aNode;
                }
                else
                {
                    aNode = aNode.Parent as AlfaExplNode;
                }
            }

            return null;
        }

        public AlfaObjectViewDef GetObjectView(AlfaExplNode aNode)
        {
            AlfaExplNode node = GetObjectViewNode(aNode);
            if (node != null)
                return (AlfaObjectViewDef)node.Tag;
            return null;
        }

        /// <summary>
        /// Handles a presentation node, a button directly under a presentation, and a button under
        /// another button, where the presentation is taken from the grandparent. Buttons nested
        /// three or more levels deep give null.
        /// </summary>
        AlfaPresentationDef GetPresentationObjectFromNode(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
                return null;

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
        /// Follows the same three cases as GetPresentationObjectFromNode but returns the node
        /// rather than its definition.
        /// </summary>
        AlfaExplNode GetPresentationNodeFromNode(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
                return null;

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
        /// Climbs recursively through the chain presentation item or button, then presentation,
        /// then view, then selector class entry, then selector. For example, an item node whose
        /// parent holds a presentation recurses to the presentation node. That node, whose parent
        /// holds a view, recurses to the view node, then to the class entry node, which returns its
        /// parent's selector definition.
        /// </summary>
        AlfaSelectorDef GetSelectorDefFromNode(AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null)
                return null;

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
                return GetSelectorDefFromNode((AlfaExplNode)aNode.Parent);
            }
            else if (aNode.Tag is AlfaPresentationDef && aNode.Parent != null && aNode.Parent.Tag is AlfaViewDef)
            {
                return GetSelectorDefFromNode((AlfaExplNode)aNode.Parent);
            }
            else if (aNode.Tag is AlfaPresentationItemDef && aNode.Parent != null && aNode.Parent.Tag is AlfaPresentationDef)
            {
                return GetSelectorDefFromNode((AlfaExplNode)aNode.Parent);
            }
            else if (aNode.Tag is AlfaButton && aNode.Parent != null && aNode.Parent.Tag is AlfaPresentationDef)
            {
                return GetSelectorDefFromNode((AlfaExplNode)aNode.Parent);
            }

            return null;
        }

        /// <summary>
        /// Returns the Tag of the nearest node, starting with aNode itself, whose Tag implements
        /// IButtonContainer, so any container type qualifies.
        /// </summary>
        IButtonContainer GetButtonContainerFromNode(AlfaExplNode aNode)
        {
            do
            {
                if (aNode.Tag is IButtonContainer)
                {
                    return (IButtonContainer)aNode.Tag;
                }
                else
                {
                    aNode = aNode.Parent as AlfaExplNode;
                }
            } while (aNode != null);

            return null;
        }

        /// <summary>
        /// Returns the nearest node, aNode included, tagged with a data workbench definition; aNode
        /// must not be null.
        /// </summary>
        AlfaExplNode GetDataWorkbenchNode(AlfaExplNode aNode)
        {
            do
            {
                if (aNode.Tag is DataWorkbenchDef)
                {
                    return aNode;
                }
                else
                {
                    aNode = aNode.Parent as AlfaExplNode;
                }
            } while (aNode != null);

            return null;
        }

        /// <summary>
        /// Returns the nearest node tagged with a wizard definition, starting from aNode; aNode
        /// must not be null.
        /// </summary>
        AlfaExplNode GetWizardNode(AlfaExplNode aNode)
        {
            do
            {
                if (aNode.Tag is AlfaWizardDef)
                {
                    return aNode;
                }
                else
                {
                    aNode = aNode.Parent as AlfaExplNode;
                }
            } while (aNode != null);

            return null;
        }

        /// <summary>
        /// Finds the nearest node holding a DecisionTreeDef or a subclass of it, and returns that
        /// node's Tag.
        /// </summary>
        DecisionTreeDef GetCurrentDecisionTree(AlfaExplNode aNode)
        {
            AlfaExplNode treeNode = GetCurrentTypeNode(aNode, typeof(DecisionTreeDef));
            if (treeNode != null)
            {
                return (DecisionTreeDef)treeNode.Tag;
            }

            return null;
        }

        /// <summary>
        /// Accepts exact or derived types. For example, with aType set to a base class, a node
        /// whose Tag is of a class derived from it matches. Nodes with a null Tag are passed over.
        /// The do-while reads aNode first, so it must not be null.
        /// </summary>
        AlfaExplNode GetCurrentTypeNode(AlfaExplNode aNode, Type aType)
        {
            do
            {
                if (aNode.Tag != null)
                {
                    Type t = aNode.Tag.GetType();

                    if (t.Equals(aType) || t.IsSubclassOf(aType))
                    {
                        return aNode;
                    }
                }

                aNode = aNode.Parent as AlfaExplNode;
            } while (aNode != null);

            return null;
        }

        public bool IsViewEntryWorkspace(AlfaExplNode aNode) =>
            aNode.Tag is AlfaViewEntry entry && entry.IsWorkspace;

        /// <summary>
        /// Gives false for any node that is not a GUI scheme; otherwise returns that scheme's
        /// Default flag.
        /// </summary>
        bool IsDefaultGuiScheme(AlfaExplNode aNode)
        {
            bool def = false;
            if (aNode.Tag is AlfaGuiScheme)
            {
                def = ((AlfaGuiScheme)aNode.Tag).Default;
            }
            return def;
        }

        bool IsViewEntryGraphicView(AlfaExplNode aNode) =>
            aNode.Tag is AlfaViewEntry entry && entry.IsGraphicView;

        bool IsViewEntryReport(AlfaExplNode aNode) =>
            aNode.Tag is AlfaViewEntry entry && entry.IsReport;

        bool IsViewEntryProfile(AlfaExplNode aNode) =>
            aNode.Tag is AlfaViewEntry entry && entry.IsProfile;

        /// <summary>
        /// Pre-order depth-first search that returns the first node whose Tag is anObj by
        /// reference. When anObj is a view definition, it also accepts a graphic-view entry whose
        /// Name equals the definition's Name, compared with case-sensitive String.Equals.
        /// </summary>
        AlfaExplNode FindViewNode(AlfaExplNode aNode, object anObj)
        {
            if (aNode.Tag == anObj)
                return aNode;
            if (aNode.Tag is AlfaViewEntry && anObj is AlfaViewDef)
            {
                AlfaViewEntry et = (AlfaViewEntry)aNode.Tag;
                if (et.Type == AlfaViewEntry.Types.GraphicView &&
                    et.Name.Equals(((AlfaViewDef)anObj).Name))
                    return aNode;
            }
            if (aNode.Tag is AlfaViewEntry && anObj is AlfaViewDef)
            {
                AlfaViewEntry et = (AlfaViewEntry)aNode.Tag;
                if (et.Type == AlfaViewEntry.Types.GraphicView &&
                    et.Name.Equals(((AlfaViewDef)anObj).Name))
                    return aNode;
            }

            // Children are searched in order, and the first non-null result from any branch ends
            // the search.
            if (aNode.HasSubNodes)
            {
                for (int j = 0; j < aNode.Nodes.Count; j++)
                {
                    AlfaExplNode node = FindViewNode(aNode.Nodes[j], anObj);
                    if (node != null)
                        return node;

                }
            }

            return null;
        }

        #endregion
    }
}
