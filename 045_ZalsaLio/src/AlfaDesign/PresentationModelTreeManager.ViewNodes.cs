/*
 * Builds and refreshes the nodes of a designer tree that shows view-manager definitions:
 * categorized visual items, workspaces and their view entries, graphic and edit views, profiles,
 * presentation objects with their buttons and items, XML objects and monitor templates. Create
 * methods add a new node under a parent, set its label, Tag and image key, then recurse into child
 * definitions. Rescan methods clear an existing node's children and rebuild them from the
 * definition held in its Tag. Every method gets the object to select, and when a node's definition
 * matches it that node becomes SelectedNode, usually scrolled into view. Definitions flagged by
 * TechInfo.Warning mostly get the "Warning" image instead of their usual one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ZendeLin.PropGridDescriptors;
namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region CARICAMENTO ALBERO

        /// <summary>
        /// Resets an existing node to show a visualization item: label, image and Tag are rewritten
        /// and all children are dropped, so the node ends up as a leaf.
        /// </summary>
        private void BuildVisualizationItemNode(TreeNode aNode, VisualizationItem anItem, Object aSelObj)
        {
            aNode.Text = anItem.Name;
            // The image key is "VisualizationItem" followed by the item's Accessibility value as
            // text, so each accessibility level needs a matching image in the tree's image list.
            aNode.ImageKey = "VisualizationItem" + anItem.Accessibility;
            aNode.SelectedImageKey = aNode.ImageKey;
            aNode.Tag = anItem;
            aNode.Nodes.Clear();
            // Equals is used here rather than reference comparison, so whatever equality the item
            // type defines decides the match.
            if (aSelObj != null && anItem.Equals(aSelObj))
            {
                SelectedNode = aNode;
                SelectedNode.EnsureVisible();
            }
        }
        /// <summary>
        /// BeginUpdate and EndUpdate bracket the rebuild so the control does not repaint once for
        /// each node added. Expanding and scrolling happen after EndUpdate, when the new children
        /// exist.
        /// </summary>
        private void RescanCategorizedVisualItems(Object anObj)
        {
            BeginUpdate(); 
            this.categorizedVisualItemRoot.Nodes.Clear();
            CreateCategorizedVisualItemsTree(anObj);
            EndUpdate();
            this.categorizedVisualItemRoot.Expand();
            // SelectedNode may have been set during the rebuild by
            // CreateCategorizedVisualItemNode; scrolling again here keeps it visible after the
            // root has been expanded.
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }

        private void CreateCategorizedVisualItemsTree(Object aSelObj)
        { 
            // Clearing here as well lets this method be called on its own, without
            // RescanCategorizedVisualItems, and still start from an empty root.
            categorizedVisualItemRoot.Nodes.Clear();
            // Only design mode shows the item count in the root label; for example, 7 items gives
            // "Categorized Visual Items - 7" after translation of the fixed part.
            if (IsDesignMode)
                categorizedVisualItemRoot.Text = Tr.Translate("Categorized Visual Items") + " - " + VM.CategorizedVisualItems.Count.ToString();
            else 
                categorizedVisualItemRoot.Text = Tr.Translate("Categorized Visual Items");
            for (int i = 0; i < VM.CategorizedVisualItems.Count; i++)
            {
                CreateCategorizedVisualItemNode(categorizedVisualItemRoot, VM.CategorizedVisualItems[i], aSelObj);
            } 
        }


        /// <summary>
        /// Adds one leaf node for a categorized visual item and returns it. A warning on the item
        /// takes the place of the accessibility-based image.
        /// </summary>
        private TreeNode CreateCategorizedVisualItemNode(TreeNode aParentNode, CategorizedVisualItem anItem, Object aSelObj)
        {
            TreeNode nodeA;                     

            // The node is created with the name and the text is then set from anItem.Name again,
            // so the cast to TorlafenObjectDef only decides the initial label before it is
            // overwritten.
            nodeA = aParentNode.Nodes.Add(((AlfaObjectDef)anItem).Name); 

            nodeA.Text = anItem.Name;
            nodeA.Tag = anItem;
            if (anItem.TechInfo.Warning)
                nodeA.ImageKey = "Warning";
            else
                nodeA.ImageKey = "CategorizedVisualItem" + anItem.Accessibility;
            nodeA.SelectedImageKey = nodeA.ImageKey;
            if (aSelObj != null && anItem.Equals(aSelObj))
            {
                SelectedNode = nodeA;
                SelectedNode.EnsureVisible();
            }

            return nodeA;
        }

        /// <summary>
        /// Refreshes an existing categorized item node in place: children are removed and the image
        /// is re-chosen from the item's current warning and accessibility. The label is left as it
        /// was. The node's Tag must hold a CategorizedVisualItem, otherwise the cast throws.
        /// </summary>
        public void RescanCategorizedVisualItemNode(TreeNode aNode, Object aSelObj)
        { 
            aNode.Nodes.Clear();

            CategorizedVisualItem anItem = (CategorizedVisualItem)aNode.Tag;
            if (anItem.TechInfo.Warning)
                aNode.ImageKey = "Warning";
            else
                aNode.ImageKey = "CategorizedVisualItem" + anItem.Accessibility;
            aNode.SelectedImageKey = aNode.ImageKey;
        }

        /// <summary>
        /// Creates a workspace node and fills it with one child per entry through
        /// CreateViewEntryNode. That method can call back here for nested workspace entries, so
        /// nesting follows the workspace definitions.
        /// </summary>
        private TreeNode CreateWorkSpaceNode(TreeNode aParentNode, AlfaWorkSpaceDef aDef, AlfaViewEntry aViewEntry, Object aSelObj)
        {
            AlfaCore.AlfaViewManager theVM = VM;
            int i; 
             
            TreeNode node = aParentNode.Nodes.Add(aDef.Name); 
            // When the workspace is reached through a view entry, the entry is the Tag, so the
            // node can be handled as that entry. A top-level workspace keeps its definition as
            // Tag.
            if (aViewEntry != null)
                node.Tag = aViewEntry;
            else
                node.Tag = aDef;

            for (i = 0; i < aDef.Entries.Count; i++)
                CreateViewEntryNode(node, aDef.Entries[i], aSelObj);

            if (aDef.TechInfo.Warning)
                node.ImageKey = "Warning";
            else
                node.ImageKey = "Workspace";
            node.SelectedImageKey = node.ImageKey;

            // Selection matches either the workspace definition or the entry that refers to it,
            // covering both Tag choices made above.
            if ((aSelObj == aDef) || (aSelObj == aViewEntry))
            {
                SelectedNode = node;
                SelectedNode.EnsureVisible();
            }
            return node; 
        }

        /// <summary>
        /// Creates the node for one view entry and returns it, or returns null for hidden entries.
        /// The entry Type picks how the node is built. Kinds whose target definition can't be found
        /// still get a node labelled with the entry name, marked with the warning image further
        /// down.
        /// </summary>
        private TreeNode CreateViewEntryNode(TreeNode aParentNode, AlfaViewEntry aViewEntry, Object aSelObj)
        {
            AlfaCore.AlfaViewManager theVM = VM;
            TreeNode node = null;
            bool isWarning = false;

            // Hidden entries get no node at all. Callers that keep the return value must allow for
            // null.
            if (aViewEntry.Visibility == QuanoLix.Visibility.Hidden)
                return null;

            switch (aViewEntry.Type)
            { 
                case AlfaViewEntry.Types.Workspace:
                    // The workspace is looked up by the entry's name. If it exists,
                    // CreateWorkSpaceNode builds the whole subtree and handles selection and the
                    // image. If not, only a bare node is added.
                    AlfaWorkSpaceDef wsdef = theVM.GetWorkSpaceDef(aViewEntry.Name);
                    if (wsdef != null) 
                    {
                        node = CreateWorkSpaceNode(aParentNode, wsdef, aViewEntry, aSelObj);
                    }
                    else
                    {
                        isWarning = true;
                        node = aParentNode.Nodes.Add(aViewEntry.Name);
                    }
                    // Set in both branches so the Tag is always the entry, even though
                    // CreateWorkSpaceNode already stores it when given a non-null entry.
                    node.Tag = aViewEntry;
                    break;

                case AlfaViewEntry.Types.GraphicView:
                    node = aParentNode.Nodes.Add(aViewEntry.Name);
                    AlfaViewDef aView = theVM.GetGraphicViewDef(aViewEntry.Name);
                    if (aView == null)
                        isWarning = true;
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    break;

                case AlfaViewEntry.Types.ObjectView:
                    node = aParentNode.Nodes.Add(aViewEntry.Name);
                    AlfaViewDef oView = theVM.GetObjectViewDef(aViewEntry.Name);
                    if (oView == null)
                        isWarning = true;
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    break;

                case AlfaViewEntry.Types.BusinessFunction:
                    node = aParentNode.Nodes.Add(aViewEntry.Name);
                    AlfaBusinessFunctionDef bfDef = theVM.GetBusinessFunctionDef(aViewEntry.Name);
                    if (bfDef == null)
                        isWarning = true;
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    break;

                case AlfaViewEntry.Types.Report:
                    node = aParentNode.Nodes.Add(aViewEntry.Name);
                    AlfaReport report = null;
                    // Any exception from the report lookup is logged and the report is then
                    // treated as missing, so one broken report marks this node as a warning and
                    // does not stop the tree from being built.
                    try
                    {
                        report = ms.ReportManager.GetReport(aViewEntry.Name);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    if (report == null)
                        isWarning = true;
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    break;

                case AlfaViewEntry.Types.Profile:
                    // An entry with a Profile gets a full profile subtree from CreateProfileNode.
                    // Without a profile it becomes a bare node under the entry name, flagged as a
                    // warning.
                    if (aViewEntry.Profile != null)
                        node = CreateProfileNode(aParentNode, aViewEntry);
                    else
                    {
                        isWarning = true;
                        node = aParentNode.Nodes.Add(aViewEntry.Name);
                    }
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    break; 
                // Object entries nest: their buttons are added first, then each sub-entry
                // recursively, so one entry can produce a whole subtree.
                case AlfaViewEntry.Types.Object:
                    node = aParentNode.Nodes.Add(aViewEntry.Name);
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    foreach(AlfaButton btn in aViewEntry.Buttons)                     
                       CreateButtonNode(node, btn, aSelObj);                    
                    foreach (AlfaViewEntry sub in aViewEntry.SubEntries)
                        CreateViewEntryNode(node, sub, aSelObj);

                    break;

                default: 
                    node = aParentNode.Nodes.Add(aViewEntry.Name);
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectedNode = node;
                        SelectedNode.EnsureVisible();
                    }
                    break;
            }


            // A configuration name appends a suffix to the label, using the Caption when one is
            // set. For example, entry "Orders" with ConfigName "Cfg" shows "Orders_Cfg", and with
            // Caption "Main" it shows "Orders_Main".
            if (!string.IsNullOrEmpty(aViewEntry.ConfigName))
            {
                string cName = (!string.IsNullOrEmpty(aViewEntry.Caption))? aViewEntry.Caption :  aViewEntry.ConfigName;
                node.Text = node.Text + "_" + cName;
            }

            // Visibility-rule children are added only for entries that resolved without a warning.
            if (aParentNode != null && !isWarning)
            {
                CreateVisibilityRuleNodes(node, aViewEntry.VisibilityRules);
            }
            // A warning overrides whatever image was set earlier. Otherwise the image set by
            // CreateWorkSpaceNode or CreateProfileNode is kept, and the other kinds keep the
            // node's default image key.
            if (isWarning)
                node.ImageKey = "Warning";

            node.SelectedImageKey = node.ImageKey; 
             
            return node;
        }

        /// <summary>
        /// Builds the node for a profile entry. It is inserted rather than appended: under a parent
        /// whose Tag is an IButtonContainer it goes at the index equal to that container's button
        /// count, otherwise at position 0.
        /// </summary>
        TreeNode CreateProfileNode(TreeNode aParentNode, AlfaViewEntry anEntry)
        { 
            ObjectProfileDef def = anEntry.Profile;
            TreeNode node = null;
            string name = anEntry.Name;
            // Only the fixed "Attribute Section" name is translated; any other entry name is shown
            // as it is.
            if (anEntry.Name == "Attribute Section")
                name = Tr.Translate("Attribute Section");
            if (aParentNode.Tag is IButtonContainer)
            {
                node = aParentNode.Nodes.Insert(((IButtonContainer)aParentNode.Tag).Buttons.Count, name);
            } else
                node = aParentNode.Nodes.Insert(0, name);
            node.Tag = anEntry;
            // The profile's contents are filled with a null selection, so none of the profile's
            // group or property nodes is selected while the node is being created.
            RescanProfileNode(node, null);
            return node;
        }

        /// <summary>
        /// Rebuilds a profile node's children from the Profile of the AlfaViewEntry held in its
        /// Tag. With no profile the node is simply left empty.
        /// </summary>
        void RescanProfileNode(TreeNode aParentNode, Object aSelObj)
        {
            AlfaViewEntry anEntry = (AlfaViewEntry)aParentNode.Tag;
            ObjectProfileDef def = anEntry.Profile;

            aParentNode.Nodes.Clear();
            if (def == null)
                return;
            for (int i = 0; i < def.Entries.Count; i++)
            {
                ProfileEntryDef entry = def.Entries[i];
                // Groups are tested before properties. An entry that is neither a ProfileGroupDef
                // nor a ProfilePropertyDef gets no node.
                if (entry is ProfileGroupDef)
                    CreateProfileGroupNode(aParentNode, (ProfileGroupDef)entry, aSelObj);
                else
                    if (entry is ProfilePropertyDef)
                        CreateProfilePropertyNode(aParentNode, (ProfilePropertyDef)entry, aSelObj);
            }
        }

        /// <summary>
        /// Adds a group node using the "Presentation" image and fills it through
        /// RescanProfileGroupNode, which also handles selecting the group.
        /// </summary>
        private void CreateProfileGroupNode(TreeNode aParentNode, ProfileGroupDef aDef, Object aSelObj)
        {
            TreeNode node = aParentNode.Nodes.Add(aDef.Name);
            node.ImageKey = "Presentation";
            node.SelectedImageKey = "Presentation";
            node.Tag = aDef;
            RescanProfileGroupNode(node, aDef, aSelObj);
        }
        /// <summary>
        /// Rebuilds a profile group's children. Each entry is cast straight to ProfilePropertyDef,
        /// so the group must contain only properties: any other entry type makes the cast throw.
        /// </summary>
        private void RescanProfileGroupNode(TreeNode aNode, ProfileGroupDef aDef,  Object aSelObj)
        {
            aNode.Nodes.Clear();            
            ProfileGroupDef group = aDef;

            for (int i = 0; i < group.Entries.Count; i++)
            {
                ProfileEntryDef entry = group.Entries[i];
                CreateProfilePropertyNode(aNode, (ProfilePropertyDef)entry, aSelObj); 
            }
            // The group itself is checked after its properties. If the group is the selected
            // object, it wins over a property selected in the loop above.
            if (aSelObj == aDef)
            {
                SelectedNode = aNode;
                SelectedNode.EnsureVisible();
            }

        }
        private void CreateProfilePropertyNode(TreeNode aParentNode, ProfilePropertyDef aDef, Object aSelObj)
        {
            TreeNode node = aParentNode.Nodes.Add(aDef.Name);
            node.ImageKey = "MenuItem";
            node.SelectedImageKey = "MenuItem";
            node.Tag = aDef;
            if (aSelObj == aDef)
            {
                SelectedNode = node;
                SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Rebuilds a view node: presentation objects first, then the view's control visibility
        /// rules, then secondary views. It then expands the node and selects the first direct child
        /// whose Tag is the given object.
        /// </summary>
        void RescanViewNode(TreeNode aNode, Object aSelTag)
        {
            TreeNode node;
            AlfaViewDef def = GetViewDefFromNode(aNode);
            int i;
            int n;

            aNode.Nodes.Clear();
            for (i = 0; i < def.PresentationObjects.Count; i++)
                CreatePresentationObjectNode(aNode, def.PresentationObjects[i], aSelTag);

            CreateVisibilityRuleNodes(aNode, def.ControlVisibilityRules);

            for (i = 0; i < def.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(aNode, def.SecondaryViews[i], aSelTag);

            aNode.Expand();

            n = aNode.Nodes.Count;

            // Only direct children are searched. Deeper nodes such as buttons may already have
            // been selected by the create methods during the rebuild, and a matching direct child
            // found here replaces that selection.
            for (i = 0; i < n; i++)
            {
                node = aNode.Nodes[i];
                if (node.Tag == aSelTag)
                {
                    SelectedNode = node;
                    node.EnsureVisible();
                    return;
                }
            }
        }

        /// <summary>
        /// Refreshes a workspace node in place: label, children and image are redone from the
        /// definition found for the node. If no definition is found the node is left untouched.
        /// </summary>
        void RescanWorkSpaceNode(TreeNode aNode, Object aSelObj)
        {
            int i;
            AlfaCore.AlfaViewManager theVM = VM;
            QuanoLix.AlfaWorkSpaceDef def = GetWorkspace(aNode);
            if (def == null)
                return;
            aNode.Text = def.Name;
            aNode.Nodes.Clear();
            for (i = 0; i < def.Entries.Count; i++)
                CreateViewEntryNode(aNode, def.Entries[i], aSelObj);
            if (def.TechInfo.Warning)
                aNode.ImageKey = "Warning";
            else
                aNode.ImageKey = "Workspace";
            aNode.SelectedImageKey = aNode.ImageKey;
            // A selected workspace is also expanded, so its rebuilt entries are visible as well as
            // the node itself.
            if (def == aSelObj)
            {
                SelectedNode = aNode;
                aNode.Expand();
                aNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Creates a graphic view node with its presentation objects and secondary views. Unlike
        /// CreateEditViewNode, it adds no visibility-rule nodes.
        /// </summary>
        private TreeNode CreateGraphicViewNode(TreeNode aParentNode, AlfaViewDef aDef, Object aSelObj)
        {
            TreeNode result = aParentNode.Nodes.Add(aDef.Name);
            result.Tag = aDef;

            if (aDef.TechInfo.Warning)
                result.ImageKey = "Warning";
            else
                result.ImageKey = "View";
            result.SelectedImageKey = result.ImageKey;

            for (int i = 0; i < aDef.PresentationObjects.Count; i++)
                CreatePresentationObjectNode(result, aDef.PresentationObjects[i], aSelObj);

            for (int i = 0; i < aDef.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(result, aDef.SecondaryViews[i], aSelObj);

            if (aSelObj == aDef)
            {
                SelectedNode = result;
                SelectedNode.EnsureVisible();
            }
            return result;
        }

        /// <summary>
        /// Creates a node for an edit view, using an image chosen by accessibility. Selection goes
        /// through tree.SelectedNode directly and is not followed by EnsureVisible.
        /// </summary>
        public TreeNode CreateEditViewNode(TreeNode aParentNode, AlfaViewDef aDef, Object aSelObj)
        { 
            TreeNode result = aParentNode.Nodes.Add(aDef.Name);
            result.Tag = aDef;
            if (aDef.TechInfo.Warning)
                result.ImageKey = "Warning";
            else 
                result.ImageKey = "CustomEditor" + aDef.Accessibility;

            result.SelectedImageKey = result.ImageKey;
            if (aSelObj == aDef)
                tree.SelectedNode = result;
            for (int i = 0; i < aDef.PresentationObjects.Count; i++)
                CreatePresentationObjectNode(result, aDef.PresentationObjects[i], aSelObj);
            CreateVisibilityRuleNodes(result, aDef.ControlVisibilityRules);
            return result;
        }

        /// <summary>
        /// Rebuilds the "All Graphic Views" branch. Views.Sort reorders the view manager's own
        /// list, so the tree and any other users of that list see the sorted order.
        /// </summary>
        void CreateAllViewsTree()
        {
            int i;

            this.viewsRoot.Nodes?.Clear();

            AlfaCore.AlfaViewManager theVM = VM;

            theVM.Views.Sort();
            // This label is not passed through Tr.Translate, unlike the other root labels.
            this.viewsRoot.Text = "All Graphic Views" + " - " + theVM.Views.Count.ToString();
            for (i = 0; i < theVM.Views.Count; i++)
            {
                AlfaViewDef g = theVM.Views[i];
                // A null selection is passed, so no node in this branch is selected when it is
                // built.
                CreateGraphicViewNode(viewsRoot, g, null);
            } 
        }
        /// <summary>
        /// Returns the group node for a name under viewsRoot, creating it on first request. The
        /// viewsByLetter dictionary caches it, so asking for the same name again returns the same
        /// node instead of adding a duplicate.
        /// </summary>
        TreeNode GetCreateViewGroupNode(String aName)
        {
            TreeNode resultNode;
            if (viewsByLetter.TryGetValue(aName, out resultNode))
                return resultNode;
            resultNode = viewsRoot.Nodes.Add(aName);
            viewsByLetter.Add(aName, resultNode);
            return resultNode;
        }

        void CreateAllExplorersTree()
        { 

        }

        /// <summary>
        /// Creates a leaf explorer node. The warning image replaces the explorer image when the
        /// definition is flagged.
        /// </summary>
        TreeNode CreateExplorerNode(TreeNode aParentNode, AlfaExplorerDef aDef)
        { 
            TreeNode node;
            node = aParentNode.Nodes.Add(aDef.Name);
            node.ImageKey = "Explorer";
            node.SelectedImageKey = "Explorer";
            node.Tag = aDef;
            if (aDef.TechInfo.Warning)
            {
                node.SelectedImageKey = "Warning";
                node.ImageKey = "Warning";
            }
            return node;
        }
        /// <summary>
        /// Fills the presentation branch: one group node per name returned by
        /// GetPresentationGroups, holding the matching presentations, followed by the ungrouped
        /// ones directly under the root. In design mode every presentation is listed; otherwise
        /// only Visible ones.
        /// </summary>
        void CreatePresentationTree(Object aSelObj)
        {
            int t;
            int i;
            AlfaCore.AlfaViewManager theVM = VM;
            presentationRoot.Text = Tr.Translate("Presentation Objects") + " - " + theVM.Presentations.Count.ToString();
            AlfaStrArray names = theVM.GetPresentationGroups();
            for (t = 0; t < names.Count; t++)
            {
                TreeNode node = presentationRoot.Nodes.Add(names[t]);
                // Group nodes carry the string "PresentationGroup" as Tag rather than a
                // definition, so code reading Tags must expect a string here.
                node.Tag = "PresentationGroup";
                node.ImageKey = GROUP;
                node.SelectedImageKey = GROUP;
                // Every presentation is scanned once per group, so the cost grows with groups
                // times presentations. A presentation whose Group is neither empty nor in the
                // returned names gets no node.
                for (i = 0; i < theVM.Presentations.Count; i++)
                {
                    AlfaPresentationDef pres = theVM.Presentations[i];
                    if (IsDesignMode || pres.Visibility == QuanoLix.Visibility.Visible)
                        if (pres.Group == names[t])
                            CreatePresentationObjectNode(node, pres, aSelObj);
                }
            }
            for (i = 0; i < theVM.Presentations.Count; i++)
            {
                AlfaPresentationDef pres = theVM.Presentations[i];
                if (IsDesignMode || pres.Visibility == QuanoLix.Visibility.Visible)
                    if (pres.Group == "")
                        CreatePresentationObjectNode(presentationRoot, pres, aSelObj);
            }
        }

        /// <summary>
        /// Adds a presentation node followed by its buttons and then one child per item, labelled
        /// with the item's ClassName.
        /// </summary>
        void CreatePresentationObjectNode(TreeNode aParentNode, AlfaPresentationDef aPresDef, Object aSelObj)
        {
            int j;
            int i;
            TreeNode node = aParentNode.Nodes.Add(aPresDef.Name);
            node.Tag = aPresDef;
            // Parameters[0] is read only when Parameters is non-empty, thanks to short-circuit
            // evaluation. For example, Parameters "<p/>" or a non-empty XmlDef gives
            // "PresentationParam", while Parameters "abc" with an empty XmlDef gives
            // "Presentation".
            if ((aPresDef.Parameters != "" && aPresDef.Parameters[0] == '<') || aPresDef.XmlDef != "")
            { 
                node.ImageKey = "PresentationParam";
                node.SelectedImageKey = "PresentationParam";
            }
            else
            {
                node.ImageKey = "Presentation";
                node.SelectedImageKey = "Presentation";
            }
            if (aPresDef.TechInfo.Warning)
            {
                node.SelectedImageKey = "Warning";
                node.ImageKey = "Warning";
            }
            if (aPresDef == aSelObj)
                SelectedNode = node;
            for (j = 0; j < aPresDef.Buttons.Count; j++)
            {
                AlfaButton bDef = aPresDef.Buttons[j];
                CreateButtonNode(node, bDef, aSelObj);
            }
            for (i = 0; i < aPresDef.Items.Count; i++)
            {
                AlfaPresentationItemDef t = aPresDef.Items[i];
                TreeNode nodeP = node.Nodes.Add(t.ClassName);
                nodeP.Tag = t;
                nodeP.ImageKey = "PresentationItem";
                nodeP.SelectedImageKey = "PresentationItem";
                if (t == aSelObj)
                    SelectedNode = nodeP;
            }

        }

        void CreateSecondaryViewNode(TreeNode aParentNode, SecondaryViewDef aDef, Object aSelObj)
        {
            TreeNode node;
            node = aParentNode.Nodes.Add(aDef.Name);
            node.ImageKey = "SecondaryView";
            node.SelectedImageKey = "SecondaryView";
            node.Tag = aDef;
            if (aDef == aSelObj)
                SelectedNode = node;
        }

        /// <summary>
        /// Rebuilds an existing presentation node from the AlfaPresentationDef in its Tag,
        /// refreshing its label and recreating buttons and item nodes. Unlike creation, the image
        /// is not re-chosen here.
        /// </summary>
        void RescanPresentationObjectNode(TreeNode aNode, Object aSelObject)
        {
            AlfaPresentationDef PresDef = (AlfaPresentationDef)aNode.Tag;
            aNode.Text = PresDef.Name;
            int j;
            int i;

            aNode.Nodes.Clear();
            for (j = 0; j < PresDef.Buttons.Count; j++)
            {
                AlfaButton bDef = PresDef.Buttons[j];
                CreateButtonNode(aNode, bDef, aSelObject);
            }
            for (i = 0; i < PresDef.Items.Count; i++)
            {
                AlfaPresentationItemDef t = PresDef.Items[i];
                TreeNode node = aNode.Nodes.Add(t.ClassName);
                node.Tag = t;
                node.ImageKey = "PresentationItem";
                node.SelectedImageKey = "PresentationItem";
                if (t == aSelObject)
                    SelectedNode = node;
            }
            // Checked last, so when the presentation itself is the selected object it replaces any
            // button or item selected during the rebuild.
            if (aSelObject == PresDef)
                SelectedNode = aNode;
        }

        /// <summary>
        /// Adds a node for a button and, recursively, for each of its menu items, so nested menus
        /// become nested nodes.
        /// </summary>
        void CreateButtonNode(TreeNode aParentNode, AlfaButton aButtonDef, Object aSelObj)
        {
            string title = aButtonDef.GetDesignName();
            TreeNode node = null;
            // When the parent's Tag is an IButtonContainer, the button is inserted at the index
            // given by that container's button count rather than appended at the end.
            if (aParentNode.Tag is IButtonContainer)
            {
                IButtonContainer ic = (IButtonContainer)aParentNode.Tag;
                node = aParentNode.Nodes.Insert(ic.Buttons.Count,title);

            } else                
                node = aParentNode.Nodes.Add(title);
            node.Tag = aButtonDef;

            // A caption of exactly "-" marks a separator. Otherwise a button with menu items shows
            // as a menu and one without as a plain item; for example, 2 menu items gives "Menu".
            if (!aButtonDef.Caption.Equals("-"))
            {
                if (aButtonDef.MenuItems.Count > 0)
                {
                    node.ImageKey = "Menu";
                    node.SelectedImageKey = "Menu";
                }
                else
                {
                    node.ImageKey = "MenuItem";
                    node.SelectedImageKey = "MenuItem";
                }
            }
            else
            {
                node.ImageKey = "MenuSeparator";
                node.SelectedImageKey = "MenuSeparator";
            }

            if (aButtonDef == aSelObj)
                SelectedNode = node;
            for (int j = 0; j < aButtonDef.MenuItems.Count; j++)
            {
                AlfaButton mDef = aButtonDef.MenuItems[j];
                CreateButtonNode(node, mDef, aSelObj);
            }
        }

        /// <summary>
        /// Fills the XML objects branch: one group node per name from GetXmlObjectsGroups, then
        /// ungrouped objects directly under the root. The root's label is not set here.
        /// </summary>
        void CreateXmlObjectsTree(Object aSelObj)
        {
            AlfaCore.AlfaViewManager theVM = VM;
            AlfaStrArray names = theVM.GetXmlObjectsGroups();
            int i;
            for (int j = 0; j < names.Count; j++)
            {
                TreeNode node = xmlObjectRoot.Nodes.Add(names[j]);
                node.Tag = "XmlObjectGroup";
                node.ImageKey = GROUP;
                node.SelectedImageKey = GROUP;

                for (i = 0; i < theVM.XmlObjects.Count; i++)
                {
                    AlfaXmlObject aXmlObj = theVM.XmlObjects[i];
                    if (aXmlObj.Group == names[j])
                    {
                        CreateXmlObjectNode(node, aXmlObj, aSelObj);
                    }
                }
                // In light mode, hidden objects are skipped by CreateXmlObjectNode, so a group can
                // end up empty; such a group node is removed again.
                if (IsDesignLightMode && node.Nodes.Count == 0)
                    xmlObjectRoot.Nodes.Remove(node);
            }

            for (i = 0; i < theVM.XmlObjects.Count; i++)
            {
                AlfaXmlObject aXmlObj = theVM.XmlObjects[i];
                if (aXmlObj.Group == "")
                {
                    CreateXmlObjectNode(xmlObjectRoot, aXmlObj, aSelObj);
                }
            }
        }

        void CreateXmlObjectNode(TreeNode aParentNode, AlfaXmlObject anObj, Object aSelObj)
        {
            // Light mode shows only Visible XML objects. Other modes list them all, whatever their
            // visibility.
            if (IsDesignLightMode && anObj.Visibility != QuanoLix.Visibility.Visible)
                return;
            TreeNode node = aParentNode.Nodes.Add(anObj.Name);
            node.Tag = anObj;
            node.ImageKey = "XmlObject" + anObj.Accessibility;
            node.SelectedImageKey = node.ImageKey;
            // Configuration child nodes are added before the selection check, so they always sit
            // under the new node.
            CreateDefConfigNodes(node);
            if (anObj == aSelObj)
                SelectedNode = node;
        }

        /// <summary>
        /// Fills the monitor-template branch the same way as the XML objects: grouped monitors
        /// under one node per group name, then the ungrouped ones under the root. No visibility
        /// filtering or empty-group removal is done here.
        /// </summary>
        void CreateMonitorsTree(Object aSelObj)
        {
            monitorRoot.Text = Tr.Translate("Monitor Templates");
            AlfaCore.AlfaViewManager theVM = VM;
            QuanoLix.AlfaStrArray names = theVM.GetMonitorGroups();
            for (int j = 0; j < names.Count; j++)
            {
                TreeNode node = monitorRoot.Nodes.Add(names[j]);
                node.Tag = "MonitorGroup";
                node.ImageKey = GROUP;
                node.SelectedImageKey = GROUP;
                for (int i = 0; i < theVM.Monitors.Count; i++)
                {
                    QuanoLix.AlfaStateMonitorDef stm = theVM.Monitors[i];
                    if (stm.Group == names[j])
                    {
                        CreateMonitorNode(node, stm, aSelObj);
                    }
                }
            }
             
            for (int i = 0; i < theVM.Monitors.Count; i++)
            {
                QuanoLix.AlfaStateMonitorDef stm = theVM.Monitors[i];
                if (stm.Group == "")
                {
                    CreateMonitorNode(monitorRoot, stm, aSelObj);
                }
            }
        }
        #endregion
    }  
}
