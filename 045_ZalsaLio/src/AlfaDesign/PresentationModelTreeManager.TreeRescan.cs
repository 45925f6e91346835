/*
 * Finds, renames and rebuilds nodes in the presentation-model design tree. Recursive helpers
 * locate nodes by their Tag or refresh captions after an object is renamed. The Rescan and Create
 * methods each clear one shared root node, sort the matching model collection in place and refill
 * the root from it; most wrap this in BeginUpdate/EndUpdate and then expand the root and scroll
 * the selected node into view. The anObj argument travels through these rebuilds to the
 * node-creation helpers, so the object being edited can be matched again in the new nodes.
 * IsManagerObject classifies a node by its tag's type, marker string or root identity, and
 * FillContextMenu builds the node's menu in a fixed order of entry groups.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Depth-first, pre-order search that compares each Tag to anObj by reference, checking the
        /// start node before its children. It returns the first match, or null when no node in the
        /// subtree carries that exact object.
        /// </summary>
        private TreeNode FindNode(TreeNode aStartNode, object anObj)
        {
            if (aStartNode.Tag == anObj)
                return aStartNode;

            for (int i = 0; i < aStartNode.Nodes.Count; i++)
            {
                TreeNode node = FindNode(aStartNode.Nodes[i], anObj);
                if (node != null)
                    return node;
            }

            return null;
        }

        /// <summary>
        /// Works like FindNode, but a node also matches when its tag is a Graphic AlfaViewEntry
        /// whose Name equals the Name of the AlfaViewDef being sought. A view can therefore be
        /// found through an entry that names it. At each node a reference match is tested first,
        /// and the search stays pre-order, so the first qualifying node wins.
        /// </summary>
        private TreeNode FindViewNode(TreeNode aNode, object anObj)
        {
            if (aNode.Tag == anObj)
                return aNode;

            if (aNode.Tag is AlfaViewEntry && anObj is AlfaViewDef)
            {
                AlfaViewEntry ve = (AlfaViewEntry)aNode.Tag;
                if (ve.Type == AlfaViewEntry.Types.Graphic && ve.Name.Equals(((AlfaViewDef)anObj).Name))
                    return aNode;
            }

            if (aNode.Tag is AlfaViewEntry && anObj is AlfaViewDef)
            {
                AlfaViewEntry ve = (AlfaViewEntry)aNode.Tag;
                if (ve.Type == AlfaViewEntry.Types.Graphic && ve.Name.Equals(((AlfaViewDef)anObj).Name))
                    return aNode;
            }

            for (int i = 0; i < aNode.Nodes.Count; i++)
            {
                TreeNode node = FindViewNode(aNode.Nodes[i], anObj);
                if (node != null)
                    return node;
            }

            return null;
        }

        /// <summary>
        /// Visits every node under aNode and refreshes the caption of each node tagged with anObj
        /// from that object's current name. The recursion goes on into children even after a match,
        /// so every node tagged with anObj is updated. How the caption is built depends on the tag
        /// type.
        /// </summary>
        private void RescanNodeNames(TreeNode aNode, object anObj)
        {
            if (aNode.Tag != null)
            {
                // The parent is read before the node is detached, because removing a node from its
                // collection clears its Parent; pNode is what lets it be added back.
                TreeNode pNode = aNode.Parent;
                // Detaching and re-adding moves the renamed application node to the end of its
                // parent's collection, or to its sorted place when the TreeView sorts. The Text
                // check skips this when the name has not changed.
                if (anObj is AlfaAppDef && anObj == aNode.Tag && aNode.Text != ((AlfaAppDef)aNode.Tag).Name)
                {
                    aNode.Parent.Nodes.Remove(aNode);
                    aNode.Text = ((AlfaAppDef)aNode.Tag).Name;
                    pNode.Nodes.Add(aNode);
                }

                // Explorer nodes get the same detach, rename and re-add treatment, followed by the
                // list rebuild below.
                if (anObj is AlfaExplorerDef && anObj == aNode.Tag && aNode.Text != ((AlfaExplorerDef)aNode.Tag).Name)
                {
                    aNode.Parent.Nodes.Remove(aNode);
                    aNode.Text = ((AlfaExplorerDef)aNode.Tag).Name;
                    pNode.Nodes.Add(aNode);

                    // Rebuilds the application's explorer list from the child node texts, so the
                    // list follows the tree order after the re-add; this assumes an explorer
                    // node's parent is always tagged with a TorlafenAppDef and would throw
                    // otherwise.
                    AlfaAppDef app = (AlfaAppDef)pNode.Tag;
                    // After Clear, the loop re-adjoins every sibling's caption, so the rebuilt
                    // list holds the new name in place of the old one.
                    app.Explorers.Clear();
                    for (int i = 0; i < pNode.Nodes.Count; i++)
                        app.Explorers.Adjoin(pNode.Nodes[i].Text);
                }

                // The caption is the class name, with "/Type" added when Type is not empty. For
                // example, ClassName "Order" with Type "Open" gives "Order/Open", and with Type ""
                // gives just "Order".
                if (anObj is AlfaExplNodeDef && anObj == aNode.Tag)
                {
                    AlfaExplNodeDef enode = (AlfaExplNodeDef)anObj;
                    string text = enode.ClassName;
                    if (enode.Type != "") text += "/" + enode.Type;

                    aNode.Text = text;
                }

                if (anObj is AlfaWorkSpaceDef && anObj == aNode.Tag)
                {
                    AlfaWorkSpaceDef ews = (AlfaWorkSpaceDef)aNode.Tag;

                    // Workspace captions are refreshed only when the node sits under an
                    // explorer-node parent; workspaces elsewhere keep their text.
                    if (pNode.Tag is AlfaExplNodeDef)
                    {
                        AlfaExplNodeDef n = (AlfaExplNodeDef)pNode.Tag;
                        int idx = n.Entries.IndexOf(AlfaViewEntry.Types.Workspace, aNode.Text);
                        if (idx >= 0)
                            n.Entries[idx].Name = ews.Name;

                        aNode.Text = ews.Name;
                    }
                }

                if (anObj is AlfaViewDef && anObj == aNode.Tag)
                {
                    // The update bracket holds off repainting while this single caption changes.
                    BeginUpdate();
                    aNode.Text = ((AlfaViewDef)aNode.Tag).Name;
                    EndUpdate();
                }

                if (anObj is AlfaViewScheme && anObj == aNode.Tag)
                    aNode.Text = ((AlfaViewScheme)aNode.Tag).Name;
            }

            // check subnotes
            for (int i = 0; i < aNode.Nodes.Count; i++)
                RescanNodeNames(aNode.Nodes[i], anObj);
        }

        /// <summary>
        /// Rebuilds the edit-views branch. First one node tagged "GROUP" is added per distinct
        /// group name, in sorted order, holding that group's views. Then the ungrouped views are
        /// added directly under the root. In design light mode, hidden views are left out of both
        /// passes.
        /// </summary>
        public void RescanEditViews(object anObj)
        {
            if (editViewRoot == null)
                return;

            BeginUpdate();
            editViewRoot.Nodes.Clear();

            var vm = VM;
            // Sorting here reorders the model collection itself, and that order decides the order
            // of the views inside each group and at the root.
            vm.EditViews.Sort();

            AlfaStrArray groupArray = new AlfaStrArray();
            for (int i = 0; i < vm.EditViews.Count; i++)
            {
                AlfaViewDef def = vm.EditViews[i];
                // Hidden views are skipped before their groups are collected, so a group whose
                // views are all hidden gets no node. For example, in light mode with views A
                // (group "X", hidden) and B (group "X", visible), group X is shown with only B;
                // with A alone, no X node is created.
                if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
                    continue;

                if (def.Group != "")
                    groupArray.Add(def.Group);
            }

            // Group names are added once per view, so duplicates are removed before sorting. For
            // example, "B", "A", "B" leaves one node each for "A" and "B", in that order.
            groupArray.RemoveDuplications();
            groupArray.Sort();

            for (int i = 0; i < groupArray.Count; i++)
            {
                TreeNode group = editViewRoot.Nodes.Add(groupArray[i]);
                group.Tag = "GROUP";
                // Each group scans the whole view list, so the work grows with groups times views.
                // The light-mode check is repeated because this pass filters on its own.
                for (int j = 0; j < vm.EditViews.Count; j++)
                {
                    AlfaViewDef def = vm.EditViews[j];
                    if (def.Group != groupArray[i])
                        continue;
                    
                    if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
                        continue;

                    CreateEditViewNode(group, def, anObj);
                }

            }

            // Views with an empty Group are added last, directly under editViewRoot, after every
            // group node.
            for (int i = 0; i < vm.EditViews.Count; i++)
            {
                AlfaViewDef def = vm.EditViews[i];
                if (def.Group != "")
                    continue;

                if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
                    continue;

                CreateEditViewNode(editViewRoot, def, anObj);
            }

            // Expansion and scrolling come after EndUpdate, so they act on the finished tree.
            EndUpdate();
            editViewRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        // ==========================================================
        //                    Custom Editors
        // ==========================================================

        public void RescanCustomEditors(object anObj)
        {
            // Custom editors are grouped in one pass through a dictionary keyed by Group. Unlike
            // edit views, they are not filtered by visibility and the rebuild is not wrapped in
            // BeginUpdate/EndUpdate. Named groups come first in sorted order; editors with an
            // empty group follow directly under the root.
            if (customEditorRoot == null)
                return;

            var vm = VM;
            customEditorRoot.Nodes.Clear();
            vm.CustomEditors.Sort();
            // get all groups
            AlfaStrArray groupArray = new AlfaStrArray();
            Dictionary<string, List<AlfaViewDef>> groups = new Dictionary<string, List<AlfaViewDef>>();
            for (int i = 0; i < vm.CustomEditors.Count; i++)
            {
                AlfaViewDef def = vm.CustomEditors[i];
                List<AlfaViewDef> group;
                // A group name is recorded only the first time its key appears, so groupArray
                // holds no duplicates without a separate removal step. The empty key gets a list
                // but no group node.
                if (!groups.TryGetValue(def.Group, out group))
                {
                    group = new List<AlfaViewDef>();
                    groups.Add(def.Group, group);
                    if (def.Group != "")
                        groupArray.Add(def.Group);
                }
                group.Add(def);
            }
            groupArray.Sort();

            for (int i = 0; i < groupArray.Count; i++)
            {
                List<AlfaViewDef> group;
                if (groups.TryGetValue(groupArray[i], out group))
                {
                    TreeNode gnode = customEditorRoot.Nodes.Add(groupArray[i]);
                    // "CE_GROUP" is the marker that IsManagerObject accepts for these group nodes.
                    gnode.Tag = "CE_GROUP";
                    foreach (AlfaViewDef def in group)
                        CreateEditViewNode(gnode, def, anObj);
                }
            }

            // Editors in the empty group are added after all named groups.
            if (groups.ContainsKey(""))
            {
                foreach (AlfaViewDef def in groups[""])
                    CreateEditViewNode(customEditorRoot, def, anObj);
            }

            customEditorRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Builds one node per class name, with an optional stereotype, that has at least one
        /// class-settings entry. The candidate names are the model's class names plus every class
        /// that the settings themselves reference, sorted. A node is shown with the "Warning" image
        /// when its class cannot be found or lacks the named stereotype, and its children are
        /// marked the same way.
        /// </summary>
        public void CreateClassSettingsTree(object anObj)
        {
            if (classSettingsRoot == null)
                return;

            classSettingsRoot.Nodes.Clear();
            var vm = VM;

            AlfaStrArray allClasses = null;
            if (IsDesignMode)
                allClasses = MS.GetAllClassNames(true);
            else
                allClasses = MS.GetAllClassNames(true, true);
            // Classes referenced only by settings are merged in, so settings whose class is not in
            // the model's list still appear, flagged by the warning check below.
            AlfaStrArray extra = vm.ClassSettingsArray.GetAllClasses();
            allClasses.Adjoin(extra);
            allClasses.Sort();


            for (int i = 0; i < allClasses.Count; i++)
            {
                string stereoType = "";
                // ParseClassName returns the bare class name and fills stereoType through the ref
                // parameter; stereoType starts as "" for each name.
                string className = AlfaClass.ParseClassName(allClasses[i], ref stereoType);
                bool isOk = true;
                AlfaClass acls = MS.FindClassByName(className);

                if (acls == null)
                    isOk = false;
                else
                {
                    // A blank or whitespace stereotype skips the stereotype test, so a plain class
                    // name only needs to resolve to a class.
                    if (!string.IsNullOrWhiteSpace(stereoType) && acls.Stereotypes.Find(stereoType) == null)
                        isOk = false;
                }

                AlfaClassSettingsArray csArray = new AlfaClassSettingsArray();
                vm.ClassSettingsArray.FindByClass(className, stereoType, csArray);
                // Names with no matching settings get no node at all.
                if (csArray.Count > 0)
                {
                    string cn = className;
                    if (stereoType != "")
                        cn += ":" + stereoType;

                    TreeNode root = classSettingsRoot.Nodes.Add(cn);
                    // The tag joins a prefix and the display name. For example, class "Customer"
                    // with stereotype "VIP" shows "Customer:VIP" and is tagged
                    // "ClassSettings_Customer:VIP".
                    root.Tag = "ClassSettings_" + cn;
                    if (isOk)
                    {
                        root.ImageKey = GROUP;
                        root.SelectedImageKey = GROUP;
                    }
                    else
                    {
                        root.ImageKey = "Warning";
                        root.SelectedImageKey = "Warning";
                    }

                    for (int j = 0; j < csArray.Count; j++)
                    {
                        AlfaClassSettings cs = csArray[j];
                        TreeNode node = CreateClassSettingsNode(root, cs, anObj);
                        if (!isOk)
                        {
                            node.ImageKey = "Warning";
                            node.SelectedImageKey = "Warning";
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Clears the scheme branch and adds one node per view scheme, in collection order; unlike
        /// most rebuilds, this one does not sort first.
        /// </summary>
        private void CreateViewSchemesTree(object aSelNode)
        {
            viewSchemeRoot.Nodes.Clear();

            for (int i = 0; i < VM.ViewSchemes.Count; i++)
            {
                AlfaViewScheme scheme = VM.ViewSchemes[i];
                CreateViewSchemeNode(viewSchemeRoot, scheme, aSelNode);
            }
        }

        private void CreateSelectorsTree(object aSelNode)
        {
            selectorRoot.Nodes.Clear();

            for (int i = 0; i < VM.Selectors.Count; i++)
            {
                AlfaSelectorDef selector = VM.Selectors[i];
                // Only visible selectors are listed, unless the IsDeveloper flag is set, in which
                // case all of them are.
                if (ms.ExpandManager.IsDeveloper || selector.Visibility == Visibility.Visible)
                    CreateSelectorNode(selectorRoot, selector, aSelNode);
            }
        }

        /// <summary>
        /// Sorts the solution managers in place and adds one flat node per manager, tagged with its
        /// definition. The node whose definition is anObj, matched by reference, becomes the
        /// selected node. In design light mode hidden managers are skipped, so a hidden anObj is
        /// not selected there.
        /// </summary>
        public void RescanSolutionManagers(object anObj)
        {
            objManagerRoot.Nodes.Clear();

            var vm = VM;
            vm.SolutionManagers.Sort();

            for (int i = 0; i < vm.SolutionManagers.Count; i++)
            {
                AlfaSolutionManagerDef def = vm.SolutionManagers[i];
                if (IsDesignLightMode && def.Visibility == Visibility.Hidden)
                    continue;

                TreeNode root = objManagerRoot.Nodes.Add(def.Name);
                root.Tag = def;
                root.ImageKey = "SolutionManager";
                root.SelectedImageKey = root.ImageKey;
                if (def == anObj)
                    SelectedNode = root;
            }
        }

        /// <summary>
        /// Calls RescanWorkSpaceNode for each workspace-tagged node in the subtree. The descent
        /// into children runs after that rescan, so it sees whatever children the rescan left.
        /// </summary>
        public void RescanWorkSpaces(TreeNode aNode)
        {
            if (aNode.Tag is AlfaWorkSpaceDef)
            {
                RescanWorkSpaceNode(aNode, false);
            }

            for (int i = 0; i < aNode.Nodes.Count; i++)
                RescanWorkSpaces(aNode.Nodes[i]);
        }

        /// <summary>
        /// For each application node in the subtree, rebuilds its children as explorer nodes in the
        /// order of app.Explorers, resolving each name with FindByName. Names that do not resolve
        /// are skipped without a node. The closing loop then also walks the newly created explorer
        /// nodes.
        /// </summary>
        public void RescanApplications(TreeNode aNode)
        {
            var vm = VM;

            if (aNode.Tag is AlfaAppDef)
            {
                AlfaAppDef app = (AlfaAppDef)aNode.Tag;
                aNode.Nodes.Clear();

                for (int item = 0; item < app.Explorers.Count; item++)
                {
                    AlfaExplorerDef expl = vm.Explorers.FindByName(app.Explorers[item]);
                    if (expl != null)
                    {
                        TreeNode node = aNode.Nodes.Add(expl.Name);
                        node.Tag = expl;
                        node.ImageKey = "Explorer";
                        node.SelectedImageKey = "Explorer";

                        // The new node's tag is expl itself, so RescanExplorers matches it at once
                        // and fills in its explorer class nodes.
                        RescanExplorers(node, expl);
                    }
                }
            }

            for (int i = 0; i < aNode.Nodes.Count; i++)
                RescanApplications(aNode.Nodes[i]);
        }

        /// <summary>
        /// Rebuilds the children of nodes tagged with anExpl from its sorted Nodes list. On a match
        /// it returns without searching below that node. Callers keep looping over siblings, so
        /// matching nodes in separate branches are each rebuilt.
        /// </summary>
        public void RescanExplorers(TreeNode aNode, AlfaExplorerDef anExpl)
        {
            if (aNode.Tag == anExpl)
            {
                aNode.Nodes.Clear();

                // Sorting the explorer's own Nodes list in place keeps the model order the same as
                // the displayed order.
                anExpl.Nodes.Sort();

                for (int item = 0; item < anExpl.Nodes.Count; item++)
                {
                    AlfaExplNodeDef enode = anExpl.Nodes[item];
                    CreateExplorerClassNode(aNode, enode);
                }
                return;
            }

            for (int i = 0; i < aNode.Nodes.Count; i++)
                RescanExplorers(aNode.Nodes[i], anExpl);
        }

        /// <summary>
        /// Clears the presentation branch, sorts the presentations in place and leaves the building
        /// to CreatePresentationTree, all inside one update bracket.
        /// </summary>
        public void RescanPresentationObjects(object anObj)
        {
            BeginUpdate();
            presentationRoot.Nodes.Clear();
            VM.Presentations.Sort();

            CreatePresentationTree(anObj);

            EndUpdate();

            presentationRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Same pattern for widgets: clear, sort, build with anObj, end the update, then expand and
        /// reveal the selection.
        /// </summary>
        public void RescanWidgets(object anObj)
        {
            BeginUpdate();
            widgetRoot.Nodes.Clear();
            VM.Widgets.Sort();

            CreateWidgetsTree(anObj);

            EndUpdate();

            widgetRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Same pattern for XML objects, built by CreateXmlObjectsTree.
        /// </summary>
        public void RescanXmlObjects(object anObj)
        {
            BeginUpdate();
            var vm = VM;
            xmlObjectRoot.Nodes.Clear();
            vm.XmlObjects.Sort();

            CreateXmlObjectsTree(anObj);

            EndUpdate();

            xmlObjectRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        public void RescanObjectViews(object anObj)
        {
            // This branch is optional; with no content-area root the method does nothing.
            // Otherwise the object views are sorted and RescanContentAreaTree rebuilds the branch.
            if (_contentAreaRoot == null)
                return;

            BeginUpdate();
            var vm = VM;
            _contentAreaRoot.Nodes.Clear();
            vm.ObjectViews.Sort();

            RescanContentAreaTree(anObj);

            EndUpdate();

            _contentAreaRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        public void RescanWizards(object anObj)
        {
            // The wizard branch is optional too and is skipped when wizardRoot is null.
            if (wizardRoot == null)
                return;

            BeginUpdate();
            var vm = VM;
            wizardRoot.Nodes.Clear();
            vm.Wizards.Sort();

            CreateWizardTree(anObj);

            EndUpdate();

            wizardRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Same pattern for text templates, built by CreateTextTemplateTree.
        /// </summary>
        public void RescanTextTemplates(object anObj)
        {
            BeginUpdate();
            var vm = VM;
            textTemplateRoot.Nodes.Clear();
            vm.TextTemplates.Sort();

            CreateTextTemplateTree(anObj);

            EndUpdate();

            textTemplateRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Same pattern for monitors, built by CreateMonitorsTree.
        /// </summary>
        public void RescanMonitors(object anObj)
        {
            BeginUpdate();
            var vm = VM;
            monitorRoot.Nodes.Clear();
            vm.Monitors.Sort();

            CreateMonitorsTree(anObj);

            EndUpdate();

            monitorRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Same pattern for icon groups, built by CreateIconGroupTree.
        /// </summary>
        public void RescanIconGroups(object anObj)
        {
            BeginUpdate();
            var vm = VM;
            iconGroupRoot.Nodes.Clear();
            vm.IconGroups.Sort();

            CreateIconGroupTree(anObj);

            EndUpdate();

            iconGroupRoot.Expand();
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        /// <summary>
        /// Returns true when the node belongs to this manager, decided by root identity, tag type
        /// or string marker tag, and false otherwise. The checks are tried in order and the first
        /// match returns.
        /// </summary>
        public override bool IsManagerObject(TreeNode aNode)
        {
            if (aNode.Tag is AlfaAppEnvDef)
                return true;
            if (aNode.Tag is string && "Applications".Equals(aNode.Tag))
                return true;

            // Edit Views
            if (aNode == editViewRoot || (aNode.Tag is string && aNode.Tag.ToString() == "GROUP"))
                return true;
            // The CustomEditors root and its "CE_GROUP" nodes are recognised only by their marker
            // strings.
            if (aNode.Tag is string && (aNode.Tag.Equals("CustomEditors") || aNode.Tag.Equals("CE_GROUP")))
                return true;
            if (aNode == classSettingsRoot)
                return true;


            if (aNode == viewSchemeRoot)
                return true;

            if (aNode.Tag is string && "PresentationObjects".Equals(aNode.Tag))
                return true;
            if (aNode.Tag is string && "PresentationGroup".Equals(aNode.Tag))
                return true;
            if (aNode.Tag is AlfaXmlObject)
                return true;
            if (aNode.Tag is string && ("XmlObjects".Equals(aNode.Tag) || "XmlObjectGroup".Equals(aNode.Tag)))
                return true;
            if (aNode.Tag is AlfaSolutionManagerDef)
                return true;
            if (aNode.Tag is string && ("TextTemplates".Equals(aNode.Tag) || "TextTemplateGroup".Equals(aNode.Tag)))
                return true;
            if (aNode.Tag is string && "Icon Gallery".Equals(aNode.Tag))
                return true;
            if (aNode == wizardRoot)
                return true;
            if (aNode.Tag is string && "WizardGroup".Equals(aNode.Tag))
                return true;
            if (aNode.Tag is AlfaWizardDef)
                return true;
            if (aNode.Tag is AlfaWizardStep)
                return true;
            if (aNode.Tag is AlfaWizardActionArray)
                return true;
            if (aNode.Tag is AlfaWizardCheckArray)
                return true;
            if (aNode.Tag is AlfaWizardConditionArray)
                return true;
            if (aNode.Tag is AlfaWizardCondition)
                return true;
            if (aNode.Tag is AlfaWizardAction)
                return true;
            if (aNode.Tag is AlfaWizardCheck)
                return true;

            if (aNode.Tag is string && "AllViews".Equals(aNode.Tag))
                return true;
            if (aNode.Tag is string && ("Monitor Templates".Equals(aNode.Tag) || "ObjectViewGroup".Equals(aNode.Tag)))
                return true;

            if (aNode.Tag is string && "SolutionManagers".Equals(aNode.Tag))
                return true;

            if (aNode.Tag is AlfaAppDef)
                return true;
            if (aNode.Tag is AlfaExplorerDef)
                return true;
            if (aNode.Tag is AlfaExplNodeDef)
                return true;
            if (aNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(aNode))
                return true;
            if (aNode.Tag is AlfaViewEntry)
                return true;
            if (aNode.Tag is AlfaViewDef || IsViewEntryGraphicView(aNode))
                return true;
            if (aNode.Tag is AlfaVisibilityRule)
                return true;
            // Profile Settings
            if (IsViewEntryProfile(aNode))
                return true;
            if (aNode.Tag is ProfileGroupDef)
                return true;
            if (aNode.Tag is ProfilePropertyDef)
                return true;

            if (aNode.Tag is AlfaClassSettings)
                return true;

            if (aNode.Tag is AlfaViewScheme)
                return true;

            if (aNode.Tag is AlfaPresentationDef && !(aNode.Tag is AlfaViewDef))
                return true;
            // A button counts only when it has no parent button, so only top-level buttons match.
            if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
                return true;
            if (aNode.Tag is AlfaObjectViewDef)
                return true;

            // Cockpit nodes count in design mode, or otherwise only when the object view in the
            // parent node is not private. This check reads the parent's tag as an
            // AlfaObjectViewDef.
            if (aNode.Tag is AlfaObjectCockpitDef)
            {
                if (IsDesignMode || !((AlfaObjectViewDef)aNode.Parent.Tag).IsPrivate)
                    return true;
            }

            if (aNode.Tag is AlfaTextTemplate)
                return true;
            if (aNode.Tag is AlfaLocaleTextTemplate)
                return true;
            if (aNode.Tag is AlfaTextTemplateQuery)
                return true;

            if (aNode.Tag is AlfaIconGroupDef)
                return true;

            if (aNode.Tag is AlfaSelectorDef)
                return true;

            if (aNode.Tag is string && "DecisionTrees".Equals(aNode.Tag))
                return true;

            if (aNode.Tag is DecisionTreeDef)
                return true;
            if (aNode.Tag is DecisionTreeNodeDef)
                return true;
            if (aNode.Tag is DecisionTreeBranchDef)
                return true;
            if (aNode.Tag is VisualizationItem)
                return true;

            if (aNode.Tag is AlfaConditionDef)
                return true;

            if (aNode.Tag is AlfaActionDef)
                return true;

            return false;
        }

        /// <summary>
        /// Builds the menu in a fixed order. A repository entry, when added, ends the method.
        /// Otherwise come object-specific entries, then Save As (design mode, tagged node only),
        /// then Cut, Copy, Paste and Delete, each gated by its CanCreate check, then navigation and
        /// node-info entries.
        /// </summary>
        public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
            if (aNode == null)
                return;
            // add GIT-REPO menu entry and return true no more entries 
            if (this.AddRepositoryMenu(cMenu, aNode))
                return;

            // The object-specific entries come before the generic ones, so they appear at the top
            // of the menu.
            FillObjectContextMenu(cMenu, aNode);        // view handler router

            AlfaUniEntry ent = null;
            if (aNode.Tag != null && IsDesignMode)
            {
                cMenu.Add(Tr.Translate("Save As..."), new ActionHandler(CmSaveAs));
                cMenu.AddSeparator();
            }
            if (CanCreateCutEntry(aNode))
            {
                // Each clipboard and delete entry is wired to a Cm handler and paired with a
                // matching Ce enabler delegate.
                ent = AlfaMenuManager.CreateCutEntry();
                ent.Handler += new ActionHandler(CmCut);
                ent.Enabler += new ItemEnabler(CeCut);
                cMenu.AddEntry(ent);
            }
            // Copy and Paste are left out for scheme tags, while Cut and Delete still follow their
            // CanCreate checks.
            bool isSchemaEntry = aNode != null && aNode.Tag != null && aNode.Tag is AlfaGuiScheme;
            if (CanCreateCopyEntry(aNode) && !isSchemaEntry)
            {
                ent = AlfaMenuManager.CreateCopyEntry();
                ent.Handler += new ActionHandler(CmCopy);
                ent.Enabler += new ItemEnabler(CeCopy);
                cMenu.AddEntry(ent);
            }
            if (CanCreatePasteEntry(aNode) && !isSchemaEntry)
            {
                ent = AlfaMenuManager.CreatePasteEntry();
                ent.Handler += new ActionHandler(CmPaste);
                ent.Enabler += new ItemEnabler(CePaste);
                cMenu.AddEntry(ent);
            }
            if (CanCreateDeleteEntry(aNode))
            {
                ent = AlfaMenuManager.CreateDeleteEntry();
                ent.Handler += new ActionHandler(CmDelete);
                ent.Enabler += new ItemEnabler(CeDelete);
                cMenu.AddEntry(ent);
            }
            this.AddNavigationMenu(cMenu);
            AddNodeInfoMenu(aNode, cMenu);
        }

        /// <summary>
        /// True for content-area settings nodes, and for button settings whose parent node holds
        /// content-area settings; button settings elsewhere return false.
        /// </summary>
        private bool IsContentAreaButton(TreeNode aNode)
        {
            if (aNode.Tag is ClassButtonSettings && aNode.Parent.Tag is ClassContentAreaSettings)
                return true;
            if (aNode.Tag is ClassContentAreaSettings)
                return true;

            return false;
        }
    }
}
