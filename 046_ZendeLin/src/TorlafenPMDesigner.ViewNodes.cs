/*
 * Builds and refreshes the designer's explorer tree for view definitions: workspaces, graphic and
 * edit views, selectors, profiles, presentation objects with their buttons, visualization items
 * and XML objects. Each Create method makes a node, stores the backing definition (or the view
 * entry that refers to it) in Tag, picks an icon and recurses into children. The matching Rescan
 * or Build method reads the definition back from Tag, clears the children and rebuilds them, so
 * the Tag type each node gets is a contract between these methods. A selection object is passed
 * down through most calls, and a node whose tag matches it is selected.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using MibeNor;
using PrideRen;
using QuanoLix;
using ZendeLin.ExpandWeb_Old;

namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {
        private void RescanWizardStepCheckEntries(AlfaExplNode aNode)
        {
            // Children are cleared before being rebuilt, so a rescan never duplicates check nodes.
            // The node's Tag must hold a TorlafenWizardCheckArray or the cast throws.
            aNode.ClearNodes();

            AlfaWizardCheckArray checks = (AlfaWizardCheckArray)aNode.Tag;
            for (int i = 0; i < checks.Count; i++)
                CreateWizardCheckNode(aNode, checks[i], null);
        }

        /// <summary>
        /// Adds a leaf node for a view scheme. The icon name is built from the scheme's
        /// accessibility value, so each accessibility level needs its own image. The scheme counts
        /// as selected when Equals reports a match.
        /// </summary>
        AlfaExplNode CreateViewSchemeNode(AlfaExplNode aParentNode, AlfaViewScheme aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "ViewScheme" + aDef.Accessibility.ToString() + ".png";
            node.Tag = aDef;
            node.HasMenu = true;

            if (aSelObj != null && (aDef.Equals(aSelObj)))
                this.SelectNode(node);

            return node;
        }

        /// <summary>
        /// The class entries are sorted in place before the children are built. This reorders the
        /// definition's own list, not just the tree, so the new order stays in effect after the
        /// tree is built.
        /// </summary>
        AlfaExplNode CreateSelectorNode(AlfaExplNode aParentNode, AlfaSelectorDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "Presentation";
            node.Tag = aDef;
            node.HasMenu = true;

            aDef.ClassEntries.Sort();

            BuildSelectorNode(node, aSelObj);

            return node;
        }

        /// <summary>
        /// Rebuilds the children of a selector node. Tag must hold an AlfaSelectorDef or the cast
        /// throws. The selector node is checked for selection before its class entries are rebuilt,
        /// so a class entry that also matches is passed to SelectNode afterwards.
        /// </summary>
        void BuildSelectorNode(AlfaExplNode aNode, object aSelObj)
        {
            AlfaSelectorDef selDefinition = (AlfaSelectorDef)aNode.Tag;

            aNode.ClearNodes();

            if (aSelObj != null && (selDefinition.Equals(aSelObj)))
                this.SelectNode(aNode);

            for (int i = 0; i < selDefinition.ClassEntries.Count; i++)
                CreateSelectorClassEntryNode(aNode, selDefinition.ClassEntries[i], aSelObj);

        }

        AlfaExplNode CreateSelectorClassEntryNode(AlfaExplNode aParentNode, AlfaSelectorClassEntry anEntry, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anEntry.ClassName) as AlfaExplNode;
            node.Picture = "Class";
            node.Tag = anEntry;
            node.HasMenu = true;

            BuildSelectorClassEntryNode(node, aSelObj);

            return node;
        }

        /// <summary>
        /// Rebuilds a class entry's single optional child, which is the view the entry points to.
        /// The entry and the view are matched against the selection by reference, not with Equals.
        /// </summary>
        void BuildSelectorClassEntryNode(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();
            AlfaSelectorClassEntry entry = ((AlfaSelectorClassEntry)aNode.Tag);
            if (aSelObj != null && entry == aSelObj)
                this.SelectNode(aNode);
            // An entry without a ViewDef keeps no children and is not expanded.
            if (entry.ViewDef != null)
            {
                AlfaExplNode viewNode = aNode.CreateNode(entry.ViewDef.Name) as AlfaExplNode;
                viewNode.HasMenu = true;
                viewNode.Tag = entry.ViewDef;
                viewNode.Picture = "View.png";
                aNode.IsExpanded = true;
                // A match on the view selects the class entry node, not the view node just
                // created. RescanViewNode can then select a child of the view whose tag matches.
                if (aSelObj != null && entry.ViewDef == aSelObj)
                    this.SelectNode(aNode);
                // The view node's Tag was set on the line before this call. RescanViewNode reads
                // its definition back from the node, so this order must stay.
                RescanViewNode(viewNode, aSelObj);
            }
        }

        /// <summary>
        /// Rebuilds the visualization items branch from scratch. Items come first under one node
        /// per named group, and ungrouped items come after at the root. The item list is scanned
        /// once per group, so the cost grows with groups times items.
        /// </summary>
        private void CreateVisualizationItemsTree(object aSelObj)
        {
            visualizationRoot.ClearNodes();
            visualizationRoot.Text = Tr.Translate("Visualization Items");

            AlfaViewManager vm = ms.ViewManager;

            AlfaStrArray vizItemGroups = vm.GetVisualizationItemGroups();
            for (int i = 0; i < vizItemGroups.Count; i++)
            {
                AlfaExplNode groupNode = visualizationRoot.CreateNode(vizItemGroups[i]) as AlfaExplNode;
                // Group nodes carry a fixed string as Tag instead of a definition. This lets them
                // be told apart from item nodes, whose Tag is a VisualizationItem.
                groupNode.Tag = "VisualizationItemGroup";
                groupNode.Picture = GROUP;
                groupNode.HasMenu = true;

                for (int j = 0; j < vm.VisualizationItems.Count; j++)
                {
                    VisualizationItem item = vm.VisualizationItems[j];
                    if (item.Group != vizItemGroups[i])
                        continue;
                    CreateVisualizationItemNode(groupNode, item, aSelObj);
                }
            }


            // Only items with an empty Group land at the root. An item whose Group is non-empty
            // but matches none of the returned group names gets no node at all.
            for (int i = 0; i < vm.VisualizationItems.Count; i++)
            {
                VisualizationItem item = vm.VisualizationItems[i];
                if (item.Group != "")
                    continue;
                CreateVisualizationItemNode(visualizationRoot, item, aSelObj);
            }

        }


        AlfaExplNode CreateVisualizationItemNode(AlfaExplNode aParentNode, VisualizationItem anItem, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anItem.Name) as AlfaExplNode;
            node.HasMenu = true;

            BuildVisualizationItemNode(node, anItem, aSelObj);

            return node;
        }


        /// <summary>
        /// Sets the text, icon and tag on an existing node and drops any children. It can refresh a
        /// node in place after the item is renamed or its accessibility changes. Items have no
        /// sub-nodes in this tree.
        /// </summary>
        void BuildVisualizationItemNode(AlfaExplNode aNode, VisualizationItem anItem, object aSelObj)
        {
            aNode.Text = anItem.Name;
            aNode.Picture = "XmlObject" + anItem.Accessibility.ToString();
            aNode.Tag = anItem;

            aNode.ClearNodes();

            if (aSelObj != null && (anItem.Equals(aSelObj)))
                this.SelectNode(aNode);
        }

        /// <summary>
        /// Tag holds the view entry when the workspace is reached through one, and the definition
        /// otherwise. Children come from CreateViewEntryNode, which calls back here for nested
        /// workspace entries, so nesting is expanded to any depth.
        /// </summary>
        AlfaExplNode CreateWorkSpaceNode(AlfaExplNode aParentNode, AlfaWorkSpaceDef aDef, AlfaViewEntry anEntry, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.HasMenu = true;
            if (anEntry != null)
                node.Tag = anEntry;
            else
                node.Tag = aDef;

            for (int j = 0; j < aDef.Entries.Count; j++)
                CreateViewEntryNode(node, aDef.Entries[j], aSelObj);

            if (aDef.TechInfo.Warning)
                node.Picture = "Warning";
            else
                node.Picture = "Workspace.png";

            // Selection is tested by reference against both the definition and the entry. Either
            // one being the selected object selects this node.
            if (aSelObj == aDef || aSelObj == anEntry)
                this.SelectNode(node);

            return node;
        }

        /// <summary>
        /// Builds the node for one entry of a workspace and dispatches on the entry type. When the
        /// referenced definition cannot be found, checkTag marks the node. A marked node gets a
        /// plain node with a "Warning" icon and skips the entry's visibility rule nodes.
        /// </summary>
        AlfaExplNode CreateViewEntryNode(AlfaExplNode aParentNode, AlfaViewEntry aViewEntry, object aSelObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            AlfaExplNode explNode = null;
            bool checkTag = false;
            switch (aViewEntry.Type)
            {
                case AlfaViewEntry.Types.Workspace:
                    AlfaWorkSpaceDef spaceDef = vm.GetWorkSpaceDef(aViewEntry.Name);
                    if (spaceDef != null)
                        explNode = CreateWorkSpaceNode(aParentNode, spaceDef, aViewEntry, aSelObj);
                    else
                    {
                        checkTag = true;
                        explNode = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                        explNode.HasMenu = true;
                    }
                    // The entry replaces the tag CreateWorkSpaceNode set, so a resolved workspace
                    // node always carries the TorlafenViewEntry here, never the
                    // TorlafenWorkSpaceDef.
                    explNode.Tag = aViewEntry;
                    break;
                case AlfaViewEntry.Types.GraphicView:
                    AlfaViewDef viewDef = vm.GetGraphicViewDef(aViewEntry.Name);
                    if (viewDef != null)
                        explNode = CreateGraphicViewNode(aParentNode, viewDef, aViewEntry, aSelObj);
                    else
                    {
                        checkTag = true;
                        explNode = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                        explNode.HasMenu = true;
                    }
                    // As with workspaces, the entry overwrites the tag, so a view node under a
                    // workspace is tagged with the entry rather than the TorlafenViewDef.
                    explNode.Tag = aViewEntry;
                    break;
                // Report lookup failures are logged and not rethrown. A report that throws is
                // handled like one that does not exist: the node stays, with a warning icon.
                case AlfaViewEntry.Types.Report:
                    AlfaReport report = null;
                    try
                    {
                        report = ms.ReportManager.GetReport(aViewEntry.Name);
                    }
                    catch (Exception ex)
                    { LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false); }
                    if (report == null)
                        checkTag = true;

                    explNode = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                    explNode.HasMenu = true;
                    explNode.Tag = aViewEntry;
                    if (report != null)
                    {
                        // The icon depends on both the report state and its accessibility. The key
                        // comes from GetReportStateNodeImageKey.
                        explNode.Picture = GetReportStateNodeImageKey(report.State, report.Accessibility);

                    }
                    else
                        explNode.Picture = "Warning";
                    if (aViewEntry == aSelObj)
                        this.SelectNode(explNode);
                    break;
                case AlfaViewEntry.Types.Profile:
                    if (aViewEntry.Profile != null)
                        explNode = CreateProfileNode(aParentNode, aViewEntry);
                    else
                    {
                        checkTag = true;
                        explNode = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                        explNode.HasMenu = true;
                    }

                    explNode.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                        this.SelectNode(explNode);

                    break;

            }
            // Visibility rule nodes are added only for entries that resolved. An unresolved entry
            // shows just the warning node and nothing under it.
            if (aParentNode != null && !checkTag)
                CreateVisibilityRuleNodes(explNode, aViewEntry.VisibilityRules);
            if (checkTag)
                explNode.Picture = "Warning";


            return explNode;
        }

        /// <summary>
        /// Where the profile node goes depends on the parent's Tag. Under a button container it is
        /// appended in creation order. Under any other parent it is moved to index 0, so the
        /// profile comes before sibling entries.
        /// </summary>
        AlfaExplNode CreateProfileNode(AlfaExplNode aParentNode, AlfaViewEntry anEntry)
        {
            ObjectProfileDef profileDef = anEntry.Profile;

            AlfaExplNode explNode = null;
            if (aParentNode.Tag is IButtonContainer)
            {
                explNode = aParentNode.CreateNode(anEntry.Name) as AlfaExplNode;
            }
            else
            {
                explNode = aParentNode.CreateNode(anEntry.Name) as AlfaExplNode;
                aParentNode.Nodes.Remove(explNode);
                aParentNode.Nodes.Insert(0, explNode);
            }
            explNode.Tag = anEntry;
            explNode.Picture = "Action";
            explNode.HasMenu = true;

            // A null selection is passed, so nothing inside the profile is selected while it is
            // first built.
            RescanProfileNode(explNode, null);
            return explNode;
        }

        void RescanProfileNode(AlfaExplNode aParentNode, object aSelObj)
        {
            // The parent's Tag must be a TorlafenViewEntry. A null Profile leaves the node with no
            // children.
            ObjectProfileDef profileDef = ((AlfaViewEntry)aParentNode.Tag).Profile;
            aParentNode.ClearNodes();

            if (profileDef == null)
            {
                return;
            }

            // Only groups and properties are shown. Entries of any other ProfileEntryDef subtype
            // are skipped without a node.
            for (int i = 0; i < profileDef.Entries.Count; i++)
            {
                ProfileEntryDef entry = profileDef.Entries[i];
                if (entry is ProfileGroupDef)
                    CreateProfileGroupNode(aParentNode, (ProfileGroupDef)entry, aSelObj);
                else if (entry is ProfilePropertyDef)
                    CreateProfilePropertyNode(aParentNode, (ProfilePropertyDef)entry, aSelObj);
            }
        }

        void CreateProfileGroupNode(AlfaExplNode aParentNode, ProfileGroupDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "Presentation";
            node.Tag = aDef;
            node.HasMenu = true;

            RescanProfileGroupNode(node, aDef, aSelObj);
        }

        /// <summary>
        /// Every entry of a group is cast to ProfilePropertyDef. A group that holds a nested group
        /// or another entry type throws here. The group node is checked for selection after its
        /// properties, so its own match is the last SelectNode call.
        /// </summary>
        void RescanProfileGroupNode(AlfaExplNode aNode, ProfileGroupDef aDef, object aSelObj)
        {
            aNode.ClearNodes();
            ProfileGroupDef def = aDef;
            for (int i = 0; i < def.Entries.Count; i++)
            {
                ProfileEntryDef entry = def.Entries[i];
                CreateProfilePropertyNode(aNode, (ProfilePropertyDef)entry, aSelObj);

            }
            if (aSelObj == aDef)
                this.SelectNode(aNode);
        }

        void CreateProfilePropertyNode(AlfaExplNode aParentNode, ProfilePropertyDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "MenuItem";
            node.Tag = aDef;
            node.HasMenu = true;

            if (aSelObj == aDef)
                this.SelectNode(node);
        }

        /// <summary>
        /// Rebuilds a view node in a fixed order: presentation objects, then the view's control
        /// visibility rules, then secondary views. The node is then expanded. GetViewDefFromNode
        /// must return a definition; a null result throws on the first loop.
        /// </summary>
        void RescanViewNode(AlfaExplNode aNode, object aSelTag)
        {
            AlfaViewDef def = GetViewDefFromNode(aNode);

            aNode.ClearNodes();

            for (int i = 0; i < def.PresentationObjects.Count; i++)
                CreatePresentationObjectNode(aNode, def.PresentationObjects[i], aSelTag);

            CreateVisibilityRuleNodes(aNode, def.ControlVisibilityRules);

            for (int i = 0; i < def.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(aNode, def.SecondaryViews[i], aSelTag);

            aNode.IsExpanded = true;
            // Only direct children are compared with the selection, by reference, and the search
            // stops at the first match. Deeper matches, such as buttons or items, were already
            // selected while the presentation nodes were built.
            if (aNode.HasSubNodes)
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    AlfaExplNode secNode = aNode.Nodes[i];
                    if (secNode.Tag == aSelTag)
                    {
                        SelectNode(secNode);
                        return;
                    }
                }


        }

        /// <summary>
        /// Refreshes a workspace node in place, including its text. When GetWorkspace finds no
        /// definition, the method returns before ClearNodes, so the old children and text stay as
        /// they were.
        /// </summary>
        public void RescanWorkSpaceNode(AlfaExplNode aNode, object aSelObj)
        {
            AlfaViewManager vm = ms.ViewManager;
            AlfaWorkSpaceDef spaceDef = GetWorkspace(aNode);

            if (spaceDef == null)
                return;
            aNode.Text = spaceDef.Name;
            aNode.ClearNodes();
            for (int i = 0; i < spaceDef.Entries.Count; i++)
                CreateViewEntryNode(aNode, spaceDef.Entries[i], aSelObj);
            if (spaceDef.TechInfo.Warning)
                aNode.Picture = "Warning";
            else
                aNode.Picture = "Workspace.png";
            // The node is expanded only when the workspace itself is the selection, not when one
            // of its entries is.
            if (spaceDef == aSelObj)
            {
                this.SelectNode(aNode);
                aNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Unlike RescanViewNode and CreateEditViewNode, this adds no control visibility rule
        /// nodes. When it is called from CreateViewEntryNode, the entry's own visibility rules are
        /// added by the caller instead.
        /// </summary>
        AlfaExplNode CreateGraphicViewNode(AlfaExplNode aParentNode, AlfaViewDef aDef, AlfaViewEntry anEntry, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.HasMenu = true;
            if (anEntry != null)
                node.Tag = anEntry;
            else
                node.Tag = aDef;

            if (aDef.TechInfo.Warning)
                node.Picture = "Warning";
            else
                node.Picture = "View.png";

            for (int j = 0; j < aDef.PresentationObjects.Count; j++)
                CreatePresentationObjectNode(node, aDef.PresentationObjects[j], aSelObj);

            for (int j = 0; j < aDef.SecondaryViews.Count; j++)
                CreateSecondaryViewNode(node, aDef.SecondaryViews[j], aSelObj);

            if (aSelObj == aDef || aSelObj == anEntry)
                this.SelectNode(node);

            return node;
        }

        /// <summary>
        /// Edit views always take the definition as Tag. The icon name includes the accessibility
        /// value unless a warning replaces it.
        /// </summary>
        public AlfaExplNode CreateEditViewNode(AlfaExplNode aParentNode, AlfaViewDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.HasMenu = true;

            if (aDef.TechInfo.Warning)
                node.Picture = "Warning";
            else
                node.Picture = "CustomEditor" + aDef.Accessibility.ToString() + ".png";

            if (aSelObj == aDef)
                this.SelectNode(node);


            for (int j = 0; j < aDef.PresentationObjects.Count; j++)
                CreatePresentationObjectNode(node, aDef.PresentationObjects[j], aSelObj);

            // Here the control visibility rules come after the presentation objects and there are
            // no secondary views. This differs from the graphic view layout.
            CreateVisibilityRuleNodes(node, aDef.ControlVisibilityRules);

            return node;
        }

        private void CreateAllViewsTree()
        {
        }

        private void CreateAllExplorersTree()
        {
        }


        /// <summary>
        /// The warning check runs after the default icon is set, so a warning always replaces
        /// "Explorer". This node takes no selection argument and adds no children.
        /// </summary>
        AlfaExplNode CreateExplorerNode(AlfaExplNode aParentNode, AlfaExplorerDef aDef)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "Explorer";
            node.Tag = aDef;
            node.HasMenu = true;

            if (aDef.TechInfo.Warning)
                node.Picture = "Warning";

            return node;
        }

        /// <summary>
        /// The root caption shows the total number of presentations, for example "Presentation
        /// Objects - 12" with the label translated. This count includes ungrouped presentations.
        /// Unlike the visualization branch, presentationRoot is not cleared here.
        /// </summary>
        private void CreatePresentationTree(object aSelObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            presentationRoot.Text = Tr.Translate("Presentation Objects") + " - " + vm.Presentations.Count.ToString();

            AlfaStrArray presGroups = vm.GetPresentationGroups();
            for (int i = 0; i < presGroups.Count; i++)
            {
                AlfaExplNode groupNode = presentationRoot.CreateNode(presGroups[i]) as AlfaExplNode;
                groupNode.Tag = "PresentationGroup";
                groupNode.Picture = GROUP;
                groupNode.HasMenu = true;

                for (int j = 0; j < vm.Presentations.Count; j++)
                {
                    AlfaPresentationDef ppdef = vm.Presentations[j];
                    if (ppdef.Group != presGroups[i])
                        continue;
                    CreatePresentationObjectNode(groupNode, ppdef, aSelObj);
                }
            }


            for (int j = 0; j < vm.Presentations.Count; j++)
            {
                AlfaPresentationDef ppdef = vm.Presentations[j];
                // Presentations with an empty Group are added at the root, after all group nodes.
                if (ppdef.Group != "")
                    continue;
                CreatePresentationObjectNode(presentationRoot, ppdef, aSelObj);
            }



        }

        /// <summary>
        /// Builds a presentation node with its buttons and items. Buttons recurse into their menu
        /// items, while items stay leaves named by their class name.
        /// </summary>
        void CreatePresentationObjectNode(AlfaExplNode aParentNode, AlfaPresentationDef aPresDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aPresDef.Name) as AlfaExplNode;
            node.Tag = aPresDef;
            node.HasMenu = true;
            // The && binds tighter than ||. The test reads as: Parameters starts with '<', or
            // XmlDef is non-empty. For example, Parameters "<x/>" or any XmlDef gives the param
            // icon, while Parameters "abc" with an empty XmlDef does not.
            if (aPresDef.Parameters != "" && aPresDef.Parameters[0] == '<' || aPresDef.XmlDef != "")
                node.Picture = "PresentationParam";
            else
                node.Picture = "Presentation";

            // A warning overrides both presentation icons.
            if (aPresDef.TechInfo.Warning)
                node.Picture = "Warning";

            if (aPresDef == aSelObj)
                this.SelectNode(node);

            for (int i = 0; i < aPresDef.Buttons.Count; i++)
            {
                AlfaButton button = aPresDef.Buttons[i];
                CreateButtonNode(node, button, aSelObj);
            }

            for (int i = 0; i < aPresDef.Items.Count; i++)
            {
                AlfaPresentationItemDef item = aPresDef.Items[i];
                AlfaExplNode textNode = node.CreateNode(item.ClassName) as AlfaExplNode;
                textNode.Tag = item;
                textNode.Picture = "PresentationItem";
                textNode.HasMenu = true;
                if (item == aSelObj)
                    this.SelectNode(textNode);
            }

        }
        /// <summary>
        /// Refreshes an existing presentation node from the AlfaPresentationDef in its Tag; any
        /// other Tag type throws. The text and children are rebuilt but the icon is not recomputed.
        /// The node's own selection check comes after its children's.
        /// </summary>
        void RescanPresentationObjectNode(AlfaExplNode aNode, object aSelObject)
        {
            AlfaPresentationDef presDef = (AlfaPresentationDef)aNode.Tag;
            aNode.Text = presDef.Name;
            aNode.ClearNodes();

            for (int i = 0; i < presDef.Buttons.Count; i++)
            {
                AlfaButton button = presDef.Buttons[i];
                CreateButtonNode(aNode, button, aSelObject);
            }

            for (int i = 0; i < presDef.Items.Count; i++)
            {
                AlfaPresentationItemDef item = presDef.Items[i];
                AlfaExplNode textNode = aNode.CreateNode(item.ClassName) as AlfaExplNode;
                textNode.Tag = item;
                textNode.Picture = "PresentationItem";
                textNode.HasMenu = true;
                if (item == aSelObject)
                    this.SelectNode(textNode);
            }

            if (aSelObject == presDef)
                this.SelectNode(aNode);
        }

        void CreateSecondaryViewNode(AlfaExplNode aParentNode, SecondaryViewDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.HasMenu = true;
            node.Picture = "SecondaryView.png";
            node.PictureType = AlfaIconType.IT_CLASS;

            // Selection is made by assigning SelectedNode rather than by calling SelectNode as the
            // other builders do.
            if (aDef == aSelObj)
                this.SelectedNode = node;
        }


        /// <summary>
        /// The node label comes from GetDesignName, not from Caption. Both branches of the
        /// container test create the node the same way.
        /// </summary>
        void CreateButtonNode(AlfaExplNode aParentNode, AlfaButton aButtonDef, object aSelObj)
        {
            string name = "";
            name = aButtonDef.GetDesignName();

            AlfaExplNode buttonNode = null;
            if (aParentNode.Tag is IButtonContainer)
            {
                IButtonContainer ibtncon = (IButtonContainer)aParentNode.Tag;
                buttonNode = aParentNode.CreateNode(name) as AlfaExplNode;
            }
            else
            {
                buttonNode = aParentNode.CreateNode(name) as AlfaExplNode;
            }
            buttonNode.HasMenu = true;
            buttonNode.Tag = aButtonDef;
            // A caption of exactly "-" marks a separator and wins over everything else. Otherwise
            // the icon is "Menu" when there are sub-items and "MenuItem" when there are none.
            // Caption must not be null, or Equals throws.
            if (!aButtonDef.Caption.Equals("-"))
                if (aButtonDef.MenuItems.Count != 0)
                    buttonNode.Picture = "Menu";
                else
                    buttonNode.Picture = "MenuItem";
            else
                buttonNode.Picture = "MenuSeparator";

            if (aButtonDef == aSelObj)
                this.SelectNode(buttonNode);

            // Sub-items are built recursively under this node, so menus of any depth are shown.
            // Each level is checked against the same selection.
            for (int i = 0; i < aButtonDef.MenuItems.Count; i++)
            {
                AlfaButton item1 = aButtonDef.MenuItems[i];
                CreateButtonNode(buttonNode, item1, aSelObj);
            }

        }

        /// <summary>
        /// Builds the XML object branch with group nodes first and ungrouped objects at the root.
        /// It does not clear xmlObjectRoot.
        /// </summary>
        void CreateXmlObjectsTree(object aSelObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            AlfaStrArray xmlGroups = vm.GetXmlObjectsGroups();
            for (int i = 0; i < xmlGroups.Count; i++)
            {
                AlfaExplNode groupNode = xmlObjectRoot.CreateNode(xmlGroups[i]) as AlfaExplNode;
                groupNode.Tag = "XmlObjectGroup";
                groupNode.Picture = GROUP;
                groupNode.HasMenu = true;

                for (int j = 0; j < vm.XmlObjects.Count; j++)
                {
                    AlfaXmlObject obj = vm.XmlObjects[j];
                    if (obj.Group != xmlGroups[i])
                        continue;
                    CreateXmlObjectNode(groupNode, obj, aSelObj);
                }

                // In light design mode, CreateXmlObjectNode skips hidden objects, which can leave
                // a group with no children. Such an empty group is removed again, so only groups
                // with at least one visible object stay.
                if ((this.IsDesignLightMode) && (xmlObjectRoot.HasSubNodes) && (!groupNode.HasSubNodes))
                {
                    xmlObjectRoot.Nodes.Remove(groupNode);
                }
            }


            for (int i = 0; i < vm.XmlObjects.Count; i++)
            {
                AlfaXmlObject obj = vm.XmlObjects[i];
                if (obj.Group != "")
                    continue;
                CreateXmlObjectNode(xmlObjectRoot, obj, aSelObj);
            }



        }

        /// <summary>
        /// In light design mode, objects whose Visibility is anything other than Visible get no
        /// node, and so cannot be selected either. The icon name depends on the object's
        /// accessibility.
        /// </summary>
        void CreateXmlObjectNode(AlfaExplNode aParentNode, AlfaXmlObject anObj, Object aSelObj)
        {
            if ((this.IsDesignLightMode) && (anObj.Visibility != QuanoLix.Visibility.Visible))
            {
                return;
            }

            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.Tag = anObj;
            node.Picture = "XmlObject" + anObj.Accessibility.ToString();
            node.HasMenu = true;

            if (anObj == aSelObj)
                this.SelectNode(node);
        }

    }


}
