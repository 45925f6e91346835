/*
 * Keeps the design tree and the saved definitions in step after a property-grid edit.
 * OnNodeChanged reads the selected node once and takes the edited object from the event's
 * descriptor. It swaps a tech-info object for the node's Tag, so the owning definition is what
 * gets checked and renamed. A long chain of type tests on that Tag, or on the edited object, then
 * picks one branch. That branch finds the saved unit by walking Parent links or through helpers
 * such as GetClassSettings, GetWizardNode and GetViewNode, and passes it to SetChanges. Node
 * rebuilds run between BeginUpdate and EndUpdate, and list-backed definitions re-sort their
 * view-manager list and rebuild their subtree when CompareTag reports a change.
 */
namespace AlfaDesign
{
    using QuanoLix;
    using QuanoLix.Widgets;
    using AlfaCore;
    using AlfaCore.Widget;
    using ZendeLin;
    using PrideRen;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using static QuanoLix.StringExtensions;

    public partial class PresentationModelTreeManager : DesignTreeManager
    {        
        /// <summary>
        /// Keeps the tree in step with a property edit made in the property grid. The branch is
        /// picked by the type of the selected node's Tag, or of the edited object, and earlier
        /// branches win. Most branches mark the owning definition as modified through SetChanges
        /// and then rebuild or relabel the affected subtree. Rebuilds sit between BeginUpdate and
        /// EndUpdate so the tree redraws once.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // Takes a local copy of the selection first, because several rescans below replace or
            // reselect nodes and SelectedNode may no longer point at the node that was edited.
            TreeNode selectedNode = SelectedNode;
            // Nodes whose Tag is a string are grouping folders with no definition behind them, so
            // there is nothing to sync. With no selection the event is ignored.
            if ((selectedNode != null) && (selectedNode.Tag is not string))
            {
                // The view manager is read once into a local. The explorer branch uses it to check
                // that each listed explorer still exists. The view, presentation, monitor, XML
                // object, object view, text template, icon group, widget and wizard branches use
                // it to re-sort their lists.
                AlfaViewManager viewManager = VM;
                // The descriptor's BaseObject is the object the property grid is actually editing,
                // and it can differ from the node's Tag. That is why some branches below test
                // baseObject and others test the Tag, and why the first matching test decides the
                // branch.
                object baseObject = e.Descriptor.BaseObject;
                // When the grid shows an IxviDexInfo, the definition that owns it is the node's
                // Tag. The rename and modification logic below must work on that owner and not on
                // the tech-info object.
                if (baseObject is IxviDexInfo)
                {
                    // After this swap the tech-info object is no longer seen by the type tests
                    // below. An edit to tech info is therefore handled exactly as an edit to the
                    // owning definition, including the repository check and the rename test.
                    baseObject = selectedNode.Tag;
                }
                // Only objects that implement IDefAttributes go through the repository check and
                // the rename test. For anything else o is null, both steps are skipped, and the
                // code goes straight to the tech-info refresh and the type branches.
                IDefAttributes o = baseObject as IDefAttributes;
                if (o != null)
                {
                    // Definitions in a repository that cannot be edited are left untouched. This
                    // return also skips every rebuild below, so the tree keeps its current state.
                    if (!IsRepositoryEditable(o))
                    {
                        return;
                    }
                    // Node text may end in " *", which marks unsaved changes, so the marker is
                    // trimmed before comparing names. For example, "Orders *" compares as
                    // "Orders".
                    string text = selectedNode.Text.TrimEnd(" *");
                    // string.Equals with one argument is an ordinal, case-sensitive comparison, so
                    // a change in letter case alone counts as a rename. For example, renaming
                    // "Orders" to "orders" calls RenameObject with the old text "Orders".
                    if (!o.Name.Equals(text))
                    {
                        // The node text still holds the old name while o.Name holds the new one.
                        // Passing the old text lets the tree locate and rename the entry.
                        tree.RenameObject(o, text);
                    }
                }
                // Tech info is refreshed for any edited object that carries it, whichever
                // type-specific branch runs next.
                if (baseObject is IIxviDexInfo)
                {
                    ((IIxviDexInfo)baseObject).TechInfo.ChangeTechInfo();
                }
                // From here the type tests form one if/else chain, so exactly one branch runs for
                // each event. An application environment is only flagged; none of its nodes are
                // relabelled or rebuilt.
                if (selectedNode.Tag is AlfaAppEnvDef)
                {
                    SetChanges((AlfaObjectDef)selectedNode.Tag);
                }
                else if (selectedNode.Tag is AlfaAppDef)
                {
                    // Redraw is suspended for the rescan and the reselect. SetChanges is called
                    // only after EndUpdate, once the tree is consistent again.
                    BeginUpdate();
                    // A rename of an application can appear in more than one place, so node names
                    // are rescanned from the root, Nodes[0]. The rescan can move the selection,
                    // which is why the original node is selected again afterwards.
                    RescanNodeNames(Nodes[0], selectedNode.Tag);
                    SelectedNode = selectedNode;
                    EndUpdate();
                    SetChanges((AlfaObjectDef)selectedNode.Tag);
                }
                else if (selectedNode.Tag is AlfaExplorerDef)
                {
                    BeginUpdate();
                    // The explorer definition is kept in a local because the rescan further down
                    // replaces the nodes under the application. This reference is what the loop
                    // after the rescan compares each new node's Tag against.
                    AlfaExplorerDef tag = (AlfaExplorerDef)selectedNode.Tag;
                    // An explorer node is assumed to sit directly under its application node. If
                    // it does not, this cast throws.
                    AlfaAppDef parent = (AlfaAppDef)selectedNode.Parent.Tag;
                    // Runs backwards so that RemoveAt does not shift entries that have not been
                    // checked yet. Names of explorers that no longer exist in the view manager are
                    // dropped from the list.
                    for (int i = parent.Explorers.Count-1; i >= 0; i--)
                    {
                        // For example, say Explorers holds "A", "B" and "C" and only "B" is
                        // missing from the view manager. Then i = 2 keeps "C", i = 1 removes "B"
                        // and i = 0 keeps "A", leaving "A" and "C".
                        if (viewManager.Explorers.FindByName(parent.Explorers[i]) == null)
                        {
                            // SetChanges runs once for every removed name, so several stale names
                            // flag the same application several times; the result is still one
                            // parent marked as changed.
                            parent.Explorers.RemoveAt(i);
                            SetChanges(parent);
                        }
                    }
                    // Adds the explorer's current name if the application does not list it yet,
                    // for instance after a rename. The list is kept sorted, and the application is
                    // flagged only when its list actually changed.
                    if (parent.Explorers.IndexOf(tag.Name) == -1)
                    {
                        // After a rename from "Main" to "Main2", the loop above drops "Main" when
                        // no explorer still has that name, and this step adds "Main2" to the list
                        // before it is sorted.
                        parent.Explorers.Add(tag.Name);
                        parent.Explorers.Sort();
                        SetChanges(parent);
                    }
                    // The application node is saved in a local before the rescan. The loop below
                    // walks its children, which are the nodes the rescan has just created.
                    TreeNode treeNode = selectedNode.Parent;
                    // Rebuilding the application subtree creates new nodes. The old selected node
                    // is then detached, so the new node holding the same explorer Tag is found and
                    // selected by reference.
                    RescanApplications(treeNode);
                    for (int j = 0; j < treeNode.Nodes.Count; j++)
                    {
                        if (treeNode.Nodes[j].Tag == tag)
                        {
                            // The match is by reference on the Tag, not by text, so it still finds
                            // the explorer after a rename. When no child holds it, the selection
                            // stays wherever the rescan left it.
                            SelectedNode = treeNode.Nodes[j];
                            break;
                        }
                    }
                    // The explorer itself is flagged after EndUpdate. This is in addition to any
                    // flag the list updates above have already set on its application.
                    EndUpdate();
                    SetChanges(tag);
                }
                else if (selectedNode.Tag is AlfaExplNodeDef)
                {
                    // As in the application branch, the saved selectedNode is selected again after
                    // the rescan. It is not searched for by Tag among new children, as the
                    // explorer branch does.
                    BeginUpdate();
                    // Explorer node names can appear anywhere under the root, so a full rescan is
                    // done. The change is recorded on the parent definition, because the explorer
                    // node itself is not the saved unit.
                    RescanNodeNames(Nodes[0], selectedNode.Tag);
                    SelectedNode = selectedNode;
                    EndUpdate();
                    // The parent's Tag is cast to AlfaObjectDef, so an explorer node is expected
                    // to sit directly under a node that holds a definition. A grouping folder with
                    // a string Tag would make this cast throw.
                    SetChanges((AlfaObjectDef)selectedNode.Parent.Tag);
                }
                else if (selectedNode.Tag is GuidedDataViewDef)
                {
                    GuidedDataViewDef tag = (GuidedDataViewDef)selectedNode.Tag;
                    string text = selectedNode.Text;
                    string str3 = tag.Name;
                    // The label is set from Name on every edit, before the rebuild, so a rename
                    // shows even when only this one node is refreshed. The locals text and str3
                    // hold the label before and after.
                    selectedNode.Text = str3;
                    // Flagging comes before the rebuild, so the definition is already marked as
                    // changed by the time the tree is redrawn.
                    SetChanges(tag);
                    BeginUpdate();
                    // A change to GROUP moves the view into another group folder, so the whole
                    // guided-data-view tree is rebuilt. Any other property only needs its own node
                    // refreshed.
                    if (e.Property.Name == GROUP)
                    {
                        // Only the definition is passed to the rebuild. The old node is not
                        // refreshed in place, since it still sits in the folder of the previous
                        // group.
                        this.CreateGuidedDataViewTree(tag);
                    }
                    else
                    {
                        // For any other property the existing node is refreshed in place, with its
                        // Tag passed as the object to show.
                        this.RescanGuidedDataViewNode(selectedNode, selectedNode.Tag);
                    }
                    EndUpdate();
                }
                else if (selectedNode.Tag is CategorizedVisualItem)
                {
                    // Categorized visual items follow the same steps as guided data views. They
                    // have no group folders, so every edit ends in a refresh of this one node.
                    CategorizedVisualItem tag = (CategorizedVisualItem)selectedNode.Tag;
                    string text = selectedNode.Text;
                    string str3 = tag.Name;
                    selectedNode.Text = str3;
                    SetChanges(tag);
                    BeginUpdate();
                    RescanCategorizedVisualItemNode(selectedNode, selectedNode.Tag);
                    EndUpdate();
                }
                else if (baseObject is AlfaWorkSpaceDef)
                {
                    // This branch tests baseObject rather than the node's Tag because the grid can
                    // show a workspace while the node holds an AlfaViewEntry. In that case the
                    // entry's name is kept equal to the workspace name.
                    AlfaWorkSpaceDef tag = (AlfaWorkSpaceDef)baseObject;
                    string text = selectedNode.Text;
                    string str3 = tag.Name;
                    // The label is replaced on every edit, even when the name is unchanged. The
                    // visualization-item branch below checks for a difference first.
                    selectedNode.Text = str3;
                    if (selectedNode.Tag is AlfaViewEntry)
                    {
                        ((AlfaViewEntry)selectedNode.Tag).Name = str3;
                    }
                    SetChanges(tag);
                    this.BeginUpdate();
                    // The workspace node is refreshed after the workspace has been flagged.
                    // SetChanges receives the workspace from the grid even when the node's Tag is
                    // a view entry.
                    RescanWorkSpaceNode(selectedNode, false);
                    this.EndUpdate();
                }
                else if (baseObject is VisualizationItem)
                {
                    // Matching on the edited object means the node's Tag may be of another type;
                    // the label still comes from the item's Name.
                    VisualizationItem tag = (VisualizationItem)baseObject;
                    string text = selectedNode.Text;
                    string str3 = tag.Name;
                    // Only relabels when the name really changed, which avoids a redraw cycle on
                    // every edit.
                    if (text != str3)
                    {
                        BeginUpdate();
                        selectedNode.Text = str3;
                        EndUpdate();
                    }

                    // A GROUP change re-parents the item under a different folder, so the items
                    // tree is rebuilt.
                    if (e.Property.Name == GROUP)
                    {
                        BeginUpdate();
                        CreateVisualizationItemsTree(tag);
                        EndUpdate();
                    }

                    // The item is flagged last, after the optional relabel and group rebuild, and
                    // on every edit whatever property changed.
                    SetChanges(tag);
                }
                else if (baseObject is AlfaViewDef)
                {
                    AlfaViewDef tag = (AlfaViewDef)baseObject;
                    // A view that sits under a selector belongs to that selector. Only the
                    // selector is flagged, and the return skips the rename, list sort and rescan,
                    // since those apply only to top-level views.
                    TreeNode parentNode2 = FindParentNodeByType(selectedNode, typeof(AlfaSelectorDef));
                    if (parentNode2 != null)
                    {
                        SetChanges((AlfaSelectorDef)parentNode2.Tag);
                        return;
                    }
                    else
                    {
                        // A top-level view is its own saved unit and is flagged directly, before
                        // its label and list are updated.
                        SetChanges(tag);
                    }
                    string text = selectedNode.Text;
                    string str3 = tag.Name;
                    this.BeginUpdate();
                    // The label is set to the current Name on every edit. The type switch below
                    // then re-sorts the list that holds the view.
                    selectedNode.Text = str3;
                    this.EndUpdate();
                    // The view's Type picks which view-manager list is re-sorted. Each list is
                    // cast to List<AlfaViewDef> so that List.Sort, which uses the default comparer
                    // of the element type, can be called on it.
                    switch (tag.Type)
                    {
                        // For example, an edit view directly under the root whose Group is now
                        // "Sales" is rebuilt into a folder. One already in a "Sales" folder with
                        // Group "Sales" is left where it is.
                        case AlfaViewDef.Types.InstanceEditor:
                            ((List<AlfaViewDef>)viewManager.EditViews).Sort();
                            // The subtree is rebuilt when the view has been given a group but
                            // still sits directly under the root, or when it sits in a folder
                            // whose name no longer matches its group. Otherwise the node is
                            // already in the right place.
                            if (selectedNode.Parent == editViewRoot && tag.Group != "")
                            {
                                this.RescanEditViews(tag);
                            }
                            else if ((selectedNode.Parent.Tag is string) && (selectedNode.Parent.Tag.ToString() != tag.Group))
                            {
                                // Folder nodes carry their group name as a string Tag, and that
                                // string is compared with the view's Group. A mismatch means the
                                // view must move to another folder.
                                this.RescanEditViews(tag);
                            }
                            break;

                        case AlfaViewDef.Types.CustomEditor:
                            ((List<AlfaViewDef>)viewManager.CustomEditors).Sort();
                            // Custom editors use the same placement rule as edit views, and the
                            // check is against editViewRoot here as well.
                            if (selectedNode.Parent == editViewRoot && tag.Group != "")
                            {
                                RescanCustomEditors(tag);
                            }
                            else if (selectedNode.Parent.Tag is string && ((string)selectedNode.Parent.Tag != tag.Group))
                            {
                                this.RescanCustomEditors(tag);
                            }
                            break;

                        // Views of any other type only have their list re-sorted; no subtree is
                        // rebuilt for them, whatever their group.
                        default:
                            ((List<AlfaViewDef>)viewManager.Views).Sort();
                            break;
                    }
                    // The design surface is refreshed as well, because view definitions feed it.
                    designManager.Rescan();
                }
                else if (baseObject is ObjectProfileDef)
                {
                    // A profile is saved as part of its object view. The view is either the direct
                    // parent, or the grandparent when a cockpit sits in between.
                    TreeNode node = selectedNode.Parent;
                    // If the parent holds neither an object view nor a cockpit, the profile edit
                    // is neither flagged nor shown in a rebuilt node.
                    if (node.Tag is AlfaObjectViewDef)
                    {
                        AlfaObjectViewDef tag = (AlfaObjectViewDef)node.Tag;
                        this.SetChanges(tag);
                        this.BeginUpdate();
                        this.RescanProfileNode(selectedNode, tag);
                        this.EndUpdate();
                    }
                    else if (node.Tag is AlfaObjectCockpitDef)
                    {
                        // Under a cockpit, the owning object view is one level above the cockpit
                        // node, so the cast reads the grandparent of the profile.
                        AlfaObjectViewDef tag = (AlfaObjectViewDef)node.Parent.Tag;
                        SetChanges(tag);
                        BeginUpdate();
                        // Under a cockpit, the cockpit node is rescanned instead of the profile
                        // node.
                        RescanProfileNode(node, tag);
                        EndUpdate();
                    }
                }
                else if (baseObject is ProfileGroupDef)
                {
                    // Profile groups are labelled by Caption, not by a name, and the label is set
                    // before the owner is looked up.
                    selectedNode.Text = ((ProfileGroupDef)baseObject).Caption;
                    // A group normally sits two levels below its object view or cockpit. An
                    // AlfaViewEntry in between adds one more level, so the walk goes up three.
                    TreeNode node2 = selectedNode.Parent.Parent;
                    if (node2.Tag is AlfaViewEntry)
                    {
                        node2 = selectedNode.Parent.Parent.Parent;
                    }
                    // When the walk ends on neither an object view nor a cockpit, the new caption
                    // stays on the node but nothing is flagged or rebuilt.
                    if (node2.Tag is AlfaObjectViewDef)
                    {
                        AlfaObjectViewDef tag = (AlfaObjectViewDef)node2.Tag;
                        SetChanges(tag);
                        BeginUpdate();
                        // The group node is rebuilt with the group passed twice: once as its typed
                        // definition and once as the plain edited object.
                        RescanProfileGroupNode(selectedNode, (ProfileGroupDef)baseObject, baseObject);
                        EndUpdate();
                    }
                    else if (node2.Tag is AlfaObjectCockpitDef)
                    {
                        // For a cockpit, the object view is read from the cockpit node's parent.
                        // The group node is then rebuilt as in the branch above.
                        AlfaObjectViewDef tag = (AlfaObjectViewDef)node2.Parent.Tag;
                        SetChanges(tag);
                        BeginUpdate();
                        RescanProfileGroupNode(selectedNode, (ProfileGroupDef)baseObject, baseObject);
                        EndUpdate();
                    }
                }
                else if (baseObject is ProfilePropertyDef)
                {
                    // Profile properties are labelled by Caption as well. No rebuild follows in
                    // this branch, so an edit changes only the label and the owner's flag.
                    selectedNode.Text = ((ProfilePropertyDef)baseObject).Caption;
                    TreeNode node3 = selectedNode.Parent.Parent;
                    // One extra level is skipped when the property sits inside a profile group or
                    // a view entry. A node that matches neither type is skipped silently.
                    if ((node3.Tag is ProfileGroupDef) || (node3.Tag is AlfaViewEntry))
                    {
                        node3 = node3.Parent;
                    }
                    // The owner rules match the profile-group branch: an object view is flagged
                    // directly, and a cockpit is flagged through the node above it.
                    if (node3.Tag is AlfaObjectViewDef)
                    {
                        AlfaObjectViewDef tag = (AlfaObjectViewDef)node3.Tag;
                        SetChanges(tag);
                    }
                    else if (node3.Tag is AlfaObjectCockpitDef)
                    {
                        AlfaObjectViewDef tag = (AlfaObjectViewDef)node3.Parent.Tag;
                        SetChanges(tag);
                    }
                }
                else
                {
                    // A view entry Tag takes this branch. The same Tag is cast again into tag
                    // below, so both locals refer to one object and either may be passed to
                    // SetChanges.
                    AlfaViewEntry listplusplusWrapperParentList = selectedNode.Tag as AlfaViewEntry;
                    if (listplusplusWrapperParentList != null)
                    {
                        AlfaViewEntry tag = (AlfaViewEntry)selectedNode.Tag;
                        // Entries with a configuration are labelled "Name_Caption", falling back
                        // to "Name_ConfigName". For example, Name "Grid" with ConfigName "Std" and
                        // no caption gives "Grid_Std".
                        if (!string.IsNullOrEmpty(tag.ConfigName))
                        {
                            string str4 = !string.IsNullOrEmpty(tag.Caption) ? tag.Caption : tag.ConfigName;
                            // An entry without a ConfigName keeps its current label, since only
                            // the configuration case rewrites the text here.
                            selectedNode.Text = tag.Name + "_" + str4;
                        }


                        // These entry types belong to a content area. Their owner is searched for
                        // in a fixed order, and the method then returns without reaching the
                        // parent-based flagging further down.
                        if((tag.Type == AlfaViewEntry.Types.ObjectView)
                         || (tag.Type == AlfaViewEntry.Types.Button)
                         || (tag.Type == AlfaViewEntry.Types.Commands)
                         || (tag.Type == AlfaViewEntry.Types.Image)
                         || (tag.Type == AlfaViewEntry.Types.Label)
                         || (tag.Type == AlfaViewEntry.Types.Property)
                         || (tag.Type == AlfaViewEntry.Types.Side)
                         || (tag.Type == AlfaViewEntry.Types.Widget)
                         || (tag.Type == AlfaViewEntry.Types.Toolbar)
                         || (tag.Type == AlfaViewEntry.Types.NavigationBarCommands))
                        {
                            // An object view on the grandparent means the entry is nested inside
                            // an area node, and only a flag is needed. A direct object-view parent
                            // also triggers a rescan of the area.
                            AlfaObjectViewDef parentNode4 = selectedNode.Parent.Parent.Tag as AlfaObjectViewDef;
                            // With an object view on the grandparent the entry is only flagged;
                            // its nodes are left as they are.
                            if (parentNode4 != null)
                            {
                                SetChanges(parentNode4);
                            }
                            else
                            {
                                AlfaObjectViewDef tag2 = selectedNode.Parent.Tag as AlfaObjectViewDef;
                                if (tag2 != null)
                                {
                                    // The expansion state is read before the rescan because the
                                    // rescan replaces the node. It is applied afterwards to
                                    // whatever node ends up selected.
                                    bool expanded = selectedNode.IsExpanded;
                                    // The object view is flagged before its area nodes are
                                    // replaced by the rescan.
                                    SetChanges(tag2);
                                    BeginUpdate();
                                    // The parent node is rescanned with the entry passed along.
                                    // After this call SelectedNode is read afresh, because the
                                    // local still points at the node the rescan replaced.
                                    RescanContentAreaNode(selectedNode.Parent, selectedNode.Tag);
                                    if (expanded && (SelectedNode != null))
                                    {
                                        SelectedNode.Expand();
                                        SelectedNode.EnsureVisible();
                                    }
                                    
                                    EndUpdate();
                                }
                                else
                                {
                                    // When neither the grandparent nor the parent is an object
                                    // view, class settings on the grandparent are tried next as
                                    // the owner.
                                    AlfaClassSettings parentNode2 = selectedNode.Parent.Parent.Tag as AlfaClassSettings;
                                    if (parentNode2 != null)
                                    {
                                        SetChanges(parentNode2);
                                    }
                                    else
                                    {
                                        // Next, a guided data view directly above the entry is
                                        // tried. The order of these tests decides the owner when
                                        // more than one could match.
                                        GuidedDataViewDef parentNode3 = selectedNode.Parent.Tag as GuidedDataViewDef;
                                        if (parentNode3 != null)
                                        {
                                            SetChanges(parentNode3);
                                        }
                                        else
                                        {
                                            // With no owner found, SetChanges is still called with
                                            // null.
                                            SetChanges(null);
                                        }
                                    }
                                }
                            }
                            return;
                        }
                        else if (IsViewEntryWorkspace(selectedNode))
                        {
                            // GetWorkspace resolves the workspace from the entry's node. If it
                            // returns null nothing is flagged here, though the parent-based step
                            // below still runs.
                            AlfaWorkSpaceDef workspace = GetWorkspace(selectedNode);
                            if (workspace != null)
                            {
                                SetChanges(workspace);
                            }
                        }
                        else if (this.IsViewEntryGraphicView(selectedNode))
                        {
                            // A graphic view entry is flagged on its graphic view when one is
                            // found, and otherwise on an object view two levels up.
                            AlfaViewDef graphicView = GetGraphicView(selectedNode);
                            if (graphicView != null)
                            {
                                SetChanges(graphicView);
                            }
                            else
                            {
                                AlfaObjectViewDef node = selectedNode.Parent.Parent.Tag as AlfaObjectViewDef;
                                if (node != null)
                                {
                                    SetChanges(node);
                                }
                            }
                        }
                        else if (IsViewEntryContentPage(selectedNode))
                        {
                            // A content page change rebuilds the object views of its parent. The
                            // parent is null when it is not an object view.
                            BeginUpdate();
                            var areaParent = selectedNode.Parent.Tag as AlfaObjectViewDef;
                            // RescanObjectViews is called even when areaParent is null. No owner
                            // is flagged in this branch, so only the parent-based step below can
                            // mark the entry's owner.
                            RescanObjectViews(areaParent);
                            EndUpdate();
                        }
                        else if (IsViewEntryContentPropGroup(selectedNode))
                        {
                            // A property-group entry is flagged on the object view two levels up
                            // when there is one.
                            AlfaObjectViewDef node = selectedNode.Parent.Parent.Tag as AlfaObjectViewDef;
                            if (node != null)
                            {
                                SetChanges(node);
                            }
                            // The entry itself is flagged as well as its object view.
                            SetChanges(listplusplusWrapperParentList);
                        }

                        // This parent-based flagging runs for every view entry that reached this
                        // point, so an entry may be flagged through an earlier branch and again
                        // here.
                        TreeNode parent = selectedNode.Parent;
                        // For example, an entry directly under an object view node is flagged on
                        // that view. One under a cockpit is flagged on the object view above the
                        // cockpit.
                        if (parent.Tag is AlfaObjectViewDef)
                        {
                            AlfaObjectViewDef objectViewDef = (AlfaObjectViewDef)parent.Tag;
                            this.SetChanges(objectViewDef);
                        }
                        else if (parent.Tag is AlfaObjectCockpitDef)
                        {
                            AlfaObjectViewDef objectViewDef = (AlfaObjectViewDef)parent.Parent.Tag;
                            SetChanges(objectViewDef);
                        }
                        else if (parent.Tag is AlfaExplNodeDef)
                        {
                            // An entry under an explorer node is saved with the definition one
                            // level above that node.
                            SetChanges((AlfaObjectDef)parent.Parent.Tag);
                        }
                        else
                        {
                            // With none of those parents, a workspace is looked for from the
                            // parent node first. If none is found there, it is taken from the
                            // entry itself when the entry reports IsWorkspace.
                            if (IsViewEntryWorkspace(parent))
                            {
                                AlfaWorkSpaceDef workspace = GetWorkspace(parent);
                                SetChanges(workspace);
                            }
                            else if (tag.IsWorkspace)
                            {
                                AlfaWorkSpaceDef workspace = GetWorkspace(selectedNode);
                                SetChanges(workspace);
                            }
                        }
                    }
                    else if (selectedNode.Tag is AlfaVisibilityRule)
                    {
                        AlfaVisibilityRule tag = (AlfaVisibilityRule)selectedNode.Tag;
                        // A visibility rule always sits directly under its view. The cast throws
                        // on any other parent.
                        AlfaViewDef parent = (AlfaViewDef)selectedNode.Parent.Tag;
                        // The owning view is flagged before the node text is set to the rule's
                        // Name.
                        SetChanges(parent);
                        BeginUpdate();
                        selectedNode.Text = tag.Name;
                        EndUpdate();
                    }
                    else
                    {
                        // Class settings and the setting types nested under them are handled from
                        // here. Most of them flag the owning class settings, refresh their node
                        // and then bring the current selection into view.
                        AlfaClassSettings classSettings = selectedNode.Tag as AlfaClassSettings;
                        if (classSettings != null)
                        {
                            // The label is set from Name before the rebuild.
                            // CreateClassSettingsTree is given the settings object, not the node.
                            selectedNode.Text = classSettings.Name;
                            // Class settings are flagged directly. Changing IsDefault can affect
                            // sibling settings, so the whole class-settings tree is rebuilt. Any
                            // other property rebuilds only this node.
                            SetChanges((AlfaObjectDef)selectedNode.Tag);
                            BeginUpdate();
                            if (e.Property.Name == "IsDefault")
                            {
                                CreateClassSettingsTree(classSettings);
                            }
                            else
                            {
                                BuildClassSettingsNode(selectedNode, classSettings);
                            }
                            EndUpdate();
                            // Reads SelectedNode and not the local copy, because the rebuild may
                            // have replaced the node that was selected.
                            SelectedNode.EnsureVisible();
                        }
                        else if (IsContentRepositoryEntry(selectedNode))
                        {
                            // The entry is passed to the repository-item rescan together with its
                            // node.
                            AlfaViewEntry tag1 = selectedNode.Tag as AlfaViewEntry;
                            // Repository items, report, property, group and operation settings all
                            // sit two levels below their class settings.
                            AlfaClassSettings param = selectedNode.Parent.Parent.Tag as AlfaClassSettings;
                            SetChanges(param);
                            this.BeginUpdate();
                            this.RescanClassSettingsRepoItemsNode(selectedNode, tag1);
                            this.EndUpdate();
                            // TreeNode.EnsureVisible expands collapsed ancestors and scrolls as
                            // needed, so the refreshed node is on screen. It acts on SelectedNode,
                            // which the rescan may have changed.
                            SelectedNode.EnsureVisible();
                        }
                        else
                        {
                            // Report, property, property-group and operation settings share one
                            // pattern. Each flags the class settings two levels up, rescans this
                            // node with its settings object, then brings the current selection
                            // into view.
                            AlfaClassExtReportSettings reportSettings = selectedNode.Tag as AlfaClassExtReportSettings;
                            if (reportSettings != null)
                            {
                                AlfaClassSettings parentNode = selectedNode.Parent.Parent.Tag as AlfaClassSettings;
                                SetChanges(parentNode);
                                BeginUpdate();
                                RescanClassSettingsExtReportsNode(selectedNode, reportSettings);
                                EndUpdate();
                                SelectedNode.EnsureVisible();
                            }
                            else
                            {
                                AlfaClassPropSettings propSettings = selectedNode.Tag as AlfaClassPropSettings;
                                if (propSettings != null)
                                {
                                    AlfaClassSettings parentNode = selectedNode.Parent.Parent.Tag as AlfaClassSettings;
                                    SetChanges(parentNode);
                                    BeginUpdate();
                                    RescanClassSettingsPropsNode(selectedNode, propSettings);
                                    EndUpdate();
                                    SelectedNode.EnsureVisible();
                                }
                                else
                                {
                                    // Property groups take the same steps, with their own rescan
                                    // method.
                                    AlfaClassPropGroups propGroups = selectedNode.Tag as AlfaClassPropGroups;
                                    if (propGroups != null)
                                    {
                                        AlfaClassSettings parentNode = selectedNode.Parent.Parent.Tag as AlfaClassSettings;
                                        SetChanges(parentNode);
                                        BeginUpdate();
                                        RescanPropsGroupNode(selectedNode, propGroups);
                                        EndUpdate();
                                        SelectedNode.EnsureVisible();
                                    }
                                    else
                                    {
                                        ClassOperSettings operSettings = selectedNode.Tag as ClassOperSettings;
                                        if (operSettings != null)
                                        {
                                            AlfaClassSettings parentNode = selectedNode.Parent.Parent.Tag as AlfaClassSettings;
                                            SetChanges(parentNode);
                                            BeginUpdate();
                                            RescanClassSettingsOperNode(selectedNode, operSettings);
                                            EndUpdate();
                                            SelectedNode.EnsureVisible();
                                        }
                                        else
                                        {
                                            ClassButtonSettings buttonSettings = selectedNode.Tag as ClassButtonSettings;
                                            if (buttonSettings != null)
                                            {
                                                // Button and view settings can be nested at varying
                                                // depth, so the owning class settings are found by
                                                // searching upward.
                                                AlfaClassSettings settings = GetClassSettings(selectedNode);
                                                // The class settings found by the upward search are
                                                // flagged before the button node is rescanned.
                                                SetChanges(settings);
                                                BeginUpdate();
                                                RescanClassButtonSettingsNode(selectedNode, buttonSettings);
                                                EndUpdate();
                                                SelectedNode.EnsureVisible();
                                            }
                                            else if (selectedNode.Tag is ClassViewSettings)
                                            {
                                                // View settings are flagged on their class settings,
                                                // but their node is neither relabelled nor
                                                // rescanned.
                                                AlfaClassSettings settings = GetClassSettings(selectedNode);
                                                SetChanges(settings);
                                                SelectedNode.EnsureVisible();
                                            }
                                            else
                                            {
                                                ClassViewControlSettings controlSettings = selectedNode.Tag as ClassViewControlSettings;
                                                if (controlSettings != null)
                                                {
                                                    AlfaClassSettings settings = GetClassSettings(selectedNode);
                                                    SetChanges(settings);
                                                    BeginUpdate();
                                                    // Only an AccessRight change alters the label, which
                                                    // has the form "Name [Right]".
                                                    if (e.Property.Name == "AccessRight")
                                                    {
                                                        selectedNode.Text = controlSettings.Name + " [" + controlSettings.AccessRight.ToString() + "]";
                                                    }
                                                    // EndUpdate and EnsureVisible run whether or not the
                                                    // label changed, so an edit of any other property
                                                    // only flags the class settings.
                                                    EndUpdate();
                                                    SelectedNode.EnsureVisible();
                                                }
                                                else
                                                {
                                                    DefConfig defConfig = selectedNode.Tag as DefConfig;
                                                    if (defConfig != null)
                                                    {
                                                        // A configuration belongs to the nearest ancestor
                                                        // that supports multiple configurations. Nothing is
                                                        // flagged if none is found.
                                                        TreeNode parentNode = this.GetDefConfigParentNode(selectedNode);
                                                        if (parentNode != null)
                                                        {
                                                            // The ancestor is flagged through the
                                                            // IDefMultipleConfigurable interface, so any type
                                                            // that implements it can own a configuration.
                                                            IDefMultipleConfigurable idefMultipleConfigurable = parentNode.Tag as IDefMultipleConfigurable;
                                                            if (idefMultipleConfigurable != null)
                                                            {
                                                                this.SetChanges(idefMultipleConfigurable);
                                                            }
                                                        }
                                                    }
                                                    else if (selectedNode.Tag is AlfaViewScheme)
                                                    {
                                                        BeginUpdate();
                                                        AlfaViewScheme tag = (AlfaViewScheme)selectedNode.Tag;
                                                        // The label changes only for a Name edit, while the
                                                        // icon key below is rebuilt on every edit. For
                                                        // example, Accessibility Private gives the key
                                                        // "ViewSchemePrivate".
                                                        if (e.Property.Name == "Name")
                                                        {
                                                            string str3 = tag.Name;
                                                            string text = selectedNode.Text;
                                                            selectedNode.Text = tag.Name;
                                                        }
                                                        // The icon key follows the accessibility value, so
                                                        // it is updated on every edit and not only after a
                                                        // rename.
                                                        selectedNode.ImageKey = "ViewScheme" + tag.Accessibility.ToString();
                                                        SetChanges(tag);
                                                        EndUpdate();
                                                    }
                                                    else if (selectedNode.Tag is AlfaPresentationDef)
                                                    {
                                                        AlfaPresentationDef tag = (AlfaPresentationDef)selectedNode.Tag;
                                                        // A presentation inside a view is saved with that
                                                        // view. A standalone presentation is flagged itself
                                                        // and re-sorted and rescanned only when CompareTag
                                                        // reports a change.
                                                        TreeNode viewNode = GetViewNode(selectedNode);
                                                        if (viewNode == null)
                                                        {
                                                            SetChanges(tag);
                                                            // CompareTag is tested after SetChanges, so the
                                                            // presentation is flagged whether or not a re-sort
                                                            // and rescan follow.
                                                            if (!tag.CompareTag())
                                                            {
                                                                viewManager.Presentations.Sort();
                                                                RescanPresentationObjects(tag);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Inside a view, the view definition is flagged and
                                                            // only this presentation's node is rescanned; the
                                                            // presentation list is not re-sorted.
                                                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                                                            SetChanges(viewDef);
                                                            RescanPresentationObjectNode(selectedNode, tag);
                                                        }
                                                    }
                                                    else if (selectedNode.Tag is AlfaPresentationItemDef)
                                                    {
                                                        // Items are assumed to always have a
                                                        // presentation-object ancestor. The cast on its Tag
                                                        // throws otherwise.
                                                        TreeNode presentationObjectNode = GetPresentationObjectNode(selectedNode);
                                                        // The presentation is looked up from the item's
                                                        // ancestor node, while the item itself comes from
                                                        // the selected node.
                                                        AlfaPresentationDef tag = (AlfaPresentationDef)presentationObjectNode.Tag;
                                                        AlfaPresentationItemDef itemDef = (AlfaPresentationItemDef)selectedNode.Tag;
                                                        TreeNode viewNode = GetViewNode(selectedNode);
                                                        if (viewNode == null)
                                                        {
                                                            SetChanges(tag);
                                                        }
                                                        else
                                                        {
                                                            AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                                                            SetChanges(viewDef);
                                                        }
                                                        // The rescan starts from the presentation node, not
                                                        // from the item node, with the item passed as the
                                                        // object being refreshed. It runs in both the
                                                        // standalone and the in-view case.
                                                        RescanPresentationObjectNode(presentationObjectNode, itemDef);
                                                    }
                                                    else if (selectedNode.Tag is AlfaButton)
                                                    {
                                                        // A button is first looked for under a presentation
                                                        // object. The content-area lookup in the else branch
                                                        // is used only when none is found.
                                                        TreeNode presentationObjectNode = GetPresentationObjectNode(selectedNode);
                                                        if (presentationObjectNode != null)
                                                        {
                                                            // The presentation is resolved from the button's own
                                                            // node by GetPresentationObjectFromNode. That method
                                                            // handles a button directly under a presentation, or
                                                            // one nested inside another button.
                                                            AlfaPresentationDef tag = GetPresentationObjectFromNode(selectedNode);
                                                            AlfaButton itemDef = (AlfaButton)selectedNode.Tag;
                                                            TreeNode viewNode = GetViewNode(selectedNode);
                                                            if (viewNode == null)
                                                            {
                                                                SetChanges(tag);
                                                            }
                                                            else
                                                            {
                                                                AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
                                                                SetChanges(viewDef);
                                                            }
                                                            RescanPresentationObjectNode(presentationObjectNode, itemDef);
                                                        }
                                                        else
                                                        {
                                                            // A button outside any presentation is looked for
                                                            // inside a content area instead. Nothing is done
                                                            // when it is found in neither.
                                                            presentationObjectNode = GetContentAreaNode(selectedNode);
                                                            if (presentationObjectNode != null)
                                                            {
                                                                // The content area node's Tag is read as an object
                                                                // view. That view is flagged, and the area is then
                                                                // rescanned with the button passed along.
                                                                AlfaObjectViewDef tag = (AlfaObjectViewDef)presentationObjectNode.Tag;
                                                                AlfaButton ab = (AlfaButton)selectedNode.Tag;
                                                                SetChanges(tag);
                                                                RescanContentAreaNode(presentationObjectNode, ab);
                                                            }
                                                        }
                                                    }
                                                    else if (selectedNode.Tag is AlfaStateMonitorDef)
                                                    {
                                                        AlfaStateMonitorDef tag = (AlfaStateMonitorDef)selectedNode.Tag;
                                                        // The monitor is relabelled from Name on every edit,
                                                        // before the CompareTag test.
                                                        selectedNode.Text = tag.Name;
                                                        SetChanges(tag);
                                                        // CompareTag false means a key value such as the
                                                        // name changed since the node was built, so the list
                                                        // is re-sorted and the subtree rebuilt to move the
                                                        // node.
                                                        if (!tag.CompareTag())
                                                        {
                                                            viewManager.Monitors.Sort();
                                                            RescanMonitors(tag);
                                                        }
                                                    }
                                                    else if (selectedNode.Tag is AlfaStateMonitorItemDef)
                                                    {
                                                        AlfaStateMonitorItemDef itemDef = (AlfaStateMonitorItemDef)selectedNode.Tag;
                                                        selectedNode.Text = itemDef.Name;
                                                        // An item belongs to the monitor directly above it.
                                                        // That monitor is flagged and, when its CompareTag
                                                        // reports a change, the monitor list is re-sorted
                                                        // and rebuilt.
                                                        AlfaStateMonitorDef parent = (AlfaStateMonitorDef)selectedNode.Parent.Tag;
                                                        SetChanges(parent);
                                                        if (!parent.CompareTag())
                                                        {
                                                            viewManager.Monitors.Sort();
                                                            RescanMonitors(parent);
                                                        }
                                                    }
                                                    else if (selectedNode.Tag is AlfaSolutionManagerDef)
                                                    {
                                                        BeginUpdate();
                                                        selectedNode.Text = ((AlfaSolutionManagerDef)selectedNode.Tag).Name;
                                                        // Selecting the same node again makes the tree show
                                                        // the updated label.
                                                        TreeNode selectedNode2 = selectedNode;
                                                        SelectedNode = selectedNode2;
                                                        EndUpdate();
                                                        // The solution manager is flagged after EndUpdate,
                                                        // and its list is not re-sorted here.
                                                        SetChanges((AlfaSolutionManagerDef)selectedNode.Tag);
                                                    }
                                                    else if (selectedNode.Tag is AlfaGuiScheme)
                                                    {
                                                        AlfaGuiScheme tag = (AlfaGuiScheme)selectedNode.Tag;
                                                        BeginUpdate();
                                                        selectedNode.Text = tag.Name;
                                                        // The image key suffix is lower-case, unlike the
                                                        // ViewScheme keys. Both the normal and the selected
                                                        // image are set.
                                                        selectedNode.ImageKey = "GuiScheme_" + tag.Accessibility.ToString().ToLower();
                                                        // For example, Accessibility Private gives
                                                        // "GuiScheme_private" for both the normal and the
                                                        // selected image key.
                                                        selectedNode.SelectedImageKey = "GuiScheme_" + tag.Accessibility.ToString().ToLower();
                                                        EndUpdate();
                                                        SetChanges(tag);
                                                    }
                                                    else
                                                    {
                                                        // This check is not part of the else-if chain, so an
                                                        // AlfaXmlObject Tag still falls through to the type
                                                        // tests after it.
                                                        if (selectedNode.Tag is AlfaXmlObject)
                                                        {
                                                            AlfaXmlObject tag = (AlfaXmlObject)selectedNode.Tag;
                                                            SetChanges(tag);
                                                            // As with the other list-backed types, the XML
                                                            // object list is re-sorted and rebuilt only when
                                                            // CompareTag returns false.
                                                            if (!tag.CompareTag())
                                                            {
                                                                viewManager.XmlObjects.Sort();
                                                                RescanXmlObjects(tag);
                                                            }
                                                        }
                                                        if (selectedNode.Tag is AlfaObjectViewDef)
                                                        {
                                                            AlfaObjectViewDef tag = (AlfaObjectViewDef)selectedNode.Tag;
                                                            string name = tag.Name;
                                                            // When the name changed, only the label is updated.
                                                            // When it did not, the change is in the content, so
                                                            // the area node is rebuilt instead.
                                                            if (selectedNode.Text != name)
                                                            {
                                                                BeginUpdate();
                                                                selectedNode.Text = name;
                                                                EndUpdate();
                                                            }
                                                            else
                                                            {
                                                                BeginUpdate();
                                                                RescanContentAreaNode(selectedNode, null);
                                                                EndUpdate();
                                                            }
                                                            // Flagging and the CompareTag test run after either
                                                            // path. A renamed object view can therefore be
                                                            // relabelled here and then moved by
                                                            // RescanObjectViews.
                                                            SetChanges(tag);
                                                            if (!tag.CompareTag())
                                                            {
                                                                viewManager.ObjectViews.Sort();
                                                                RescanObjectViews(tag);
                                                            }
                                                        }
                                                        else if (selectedNode.Tag is AlfaObjectCockpitDef)
                                                        {
                                                            AlfaObjectCockpitDef cockpitTag = (AlfaObjectCockpitDef)selectedNode.Tag;
                                                            string name = cockpitTag.Name;
                                                            if (selectedNode.Text != name)
                                                            {
                                                                BeginUpdate();
                                                                selectedNode.Text = name;
                                                                EndUpdate();
                                                            }
                                                            else
                                                            {
                                                                BeginUpdate();
                                                                // A content change rebuilds the cockpit node from
                                                                // its definition; a rename only relabels it.
                                                                RescanObjectCockpitNode(selectedNode, cockpitTag);
                                                                EndUpdate();
                                                            }
                                                            // A cockpit is saved as part of its parent object
                                                            // view.
                                                            AlfaObjectViewDef tag = (AlfaObjectViewDef)selectedNode.Parent.Tag;
                                                            SetChanges(tag);
                                                            // The design surface is rescanned after every
                                                            // cockpit edit, whichever path ran above.
                                                            designManager.Rescan();
                                                        }
                                                        else if (selectedNode.Tag is AlfaObjectCockpitViewEntry)
                                                        {
                                                            // A cockpit view entry sits under its cockpit, so
                                                            // the owning object view is two levels up.
                                                            AlfaObjectViewDef tag = (AlfaObjectViewDef)selectedNode.Parent.Parent.Tag;
                                                            SetChanges(tag);
                                                        }
                                                        else if (selectedNode.Tag is AlfaTextTemplate)
                                                        {
                                                            AlfaTextTemplate tag = (AlfaTextTemplate)selectedNode.Tag;
                                                            // Text templates follow the list-backed pattern:
                                                            // flag, then re-sort and rebuild only when
                                                            // CompareTag reports a change.
                                                            SetChanges(tag);
                                                            if (!tag.CompareTag())
                                                            {
                                                                viewManager.TextTemplates.Sort();
                                                                RescanTextTemplates(tag);
                                                            }
                                                        }
                                                        else if (selectedNode.Tag is AlfaLocaleTextTemplate tag1)
                                                        {
                                                            // A locale template is shown by its DisplayName and
                                                            // saved with the text template directly above it.
                                                            AlfaTextTemplate parent = (AlfaTextTemplate)selectedNode.Parent.Tag;
                                                            selectedNode.Text = tag1.DisplayName;
                                                            SetChanges(parent);
                                                        }
                                                        else if (selectedNode.Tag is AlfaTextTemplateQuery)
                                                        {
                                                            AlfaTextTemplate parent = (AlfaTextTemplate)selectedNode.Parent.Tag;
                                                            // A query is relabelled from Name and saved with its
                                                            // parent text template.
                                                            selectedNode.Text = ((AlfaTextTemplateQuery)selectedNode.Tag).Name;
                                                            SetChanges(parent);
                                                            // The grid is refreshed, presumably because other
                                                            // displayed values depend on the query.
                                                            propGrid.Refresh();
                                                        }
                                                        else if (selectedNode.Tag is AlfaIconGroupDef)
                                                        {
                                                            AlfaIconGroupDef tag = (AlfaIconGroupDef)selectedNode.Tag;
                                                            SetChanges(tag);
                                                            if (!tag.CompareTag())
                                                            {
                                                                viewManager.IconGroups.Sort();
                                                                RescanIconGroups(tag);
                                                            }
                                                        }
                                                        else if (selectedNode.Tag is AlfaIconDef)
                                                        {
                                                            // Icons are relabelled from Name and saved with the
                                                            // icon group directly above them.
                                                            AlfaIconGroupDef parent = (AlfaIconGroupDef)selectedNode.Parent.Tag;
                                                            selectedNode.Text = ((AlfaIconDef)selectedNode.Tag).Name;
                                                            SetChanges(parent);
                                                        }
                                                        else
                                                        {
                                                            // The remaining branches are tested in turn: widgets
                                                            // and their items, wizards and their parts,
                                                            // selectors, conditions, actions, secondary views
                                                            // and class content settings.
                                                            AlfaWidget parentNode1 = selectedNode.Tag as AlfaWidget;
                                                            if (parentNode1 != null)
                                                            {
                                                                SetChanges(parentNode1);

                                                                // The item nodes of a tree widget are rebuilt only
                                                                // when the content actually changed. Card variables
                                                                // are rescanned first so the new nodes see current
                                                                // data.
                                                                if (parentNode1.Type == AlfaWidget.Types.TreeWidget && parentNode1.CheckIfContentChanged())
                                                                {
                                                                    AlfaWidgetManager.RescanCardVariables(parentNode1);
                                                                    BeginUpdate();
                                                                    // The old child nodes are cleared first. Then one
                                                                    // node is created for each element of the widget's
                                                                    // Items, in collection order.
                                                                    selectedNode.Nodes.Clear();
                                                                    
                                                                   foreach (var wi in parentNode1.Items)
                                                                    {
                                                                        CreateWidgetItemNode(selectedNode, wi, selectedNode);
                                                                    }
                                                                    EndUpdate();
                                                                }

                                                                // This re-sort is independent of the item rebuild
                                                                // above, so a rename can move the widget even when
                                                                // its content did not change.
                                                                if (!parentNode1.CompareTag())
                                                                {
                                                                    viewManager.Widgets.Sort();
                                                                    RescanWidgets(parentNode1);
                                                                }
                                                            }
                                                            else if (selectedNode.Tag is AlfaWidgetItem)
                                                            {
                                                                AlfaWidget parent = selectedNode.Parent.Tag as AlfaWidget;
                                                                // A widget item is saved with the widget directly
                                                                // above it and gets no relabel or rebuild.
                                                                SetChanges(parent);
                                                            }
                                                            else if (selectedNode.Tag is AlfaWidgetItemMappedProperty)
                                                            {
                                                                // A mapped property sits two levels below its
                                                                // widget.
                                                                AlfaWidget parent = selectedNode.Parent.Parent.Tag as AlfaWidget;
                                                                SetChanges(parent);
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardDef)
                                                            {
                                                                AlfaWizardDef wizardDef2 = (AlfaWizardDef)selectedNode.Tag;
                                                                SetChanges(wizardDef2);
                                                                // Wizards use the list-backed pattern: flag, then
                                                                // re-sort and rebuild only when CompareTag returns
                                                                // false.
                                                                if (!wizardDef2.CompareTag())
                                                                {
                                                                    viewManager.Wizards.Sort();
                                                                    RescanWizards(wizardDef2);
                                                                }
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardStep)
                                                            {
                                                                AlfaWizardStep tag = (AlfaWizardStep)selectedNode.Tag;
                                                                // GetWizardNode finds the wizard's node from the
                                                                // step. Its Tag is cast to the wizard definition,
                                                                // which is the unit that is flagged.
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                // The step is relabelled from Name on every edit,
                                                                // inside the suspended redraw.
                                                                selectedNode.Text = tag.Name;
                                                                // Only a change to Steps alters the child structure,
                                                                // and the children are cleared before they are
                                                                // rebuilt.
                                                                if (e.Property.Name.Equals("Steps"))
                                                                {
                                                                    selectedNode.Nodes.Clear();
                                                                    RescanWizardStepNode(selectedNode, tag, tag);
                                                                }
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardCheck)
                                                            {
                                                                // Checks, conditions and actions are labelled with
                                                                // their ToString text and flag their wizard. None of
                                                                // them rebuilds child nodes.
                                                                TreeNode parent = selectedNode.Parent;
                                                                AlfaWizardCheck tag = (AlfaWizardCheck)selectedNode.Tag;
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                selectedNode.Text = tag.ToString();
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardCondition)
                                                            {
                                                                TreeNode parent = selectedNode.Parent;
                                                                AlfaWizardCondition tag = (AlfaWizardCondition)selectedNode.Tag;
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                selectedNode.Text = tag.ToString();
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardAction)
                                                            {
                                                                TreeNode parent = selectedNode.Parent;
                                                                AlfaWizardAction tag = (AlfaWizardAction)selectedNode.Tag;
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                selectedNode.Text = tag.ToString();
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardActionArray)
                                                            {
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                AlfaWizardStep step = (AlfaWizardStep)selectedNode.Parent.Tag;
                                                                // Array nodes hold a snapshot of the collection. The
                                                                // Tag is pointed again at the step's live collection
                                                                // for the event type before the rescan, because the
                                                                // grid edit may have replaced the collection. Any
                                                                // type other than Pre or Post is treated as Cancel.
                                                                if (((AlfaWizardActionArray)selectedNode.Tag).EventType == WizardActionEventType.StepEntered)
                                                                {
                                                                    selectedNode.Tag = step.PreActions;
                                                                }
                                                                else if (((AlfaWizardActionArray)selectedNode.Tag).EventType == WizardActionEventType.StepExited)
                                                                {
                                                                    selectedNode.Tag = step.PostActions;
                                                                }
                                                                else
                                                                {
                                                                    selectedNode.Tag = step.CancelActions;
                                                                }
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                // The action nodes are rebuilt from the Tag just
                                                                // rebound above, so the rebind has to come before
                                                                // this rescan.
                                                                RescanWizardStepActions(selectedNode);
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardConditionArray)
                                                            {
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                AlfaWizardStep step = (AlfaWizardStep)selectedNode.Parent.Tag;
                                                                // Condition arrays are always rebound to
                                                                // PreConditions, with no event-type test, before
                                                                // their nodes are rebuilt.
                                                                selectedNode.Tag = step.PreConditions;
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                RescanWizardStepConditions(selectedNode, null);
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaWizardCheckArray)
                                                            {
                                                                TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                                                                AlfaWizardStep step = (AlfaWizardStep)selectedNode.Parent.Tag;
                                                                // Check arrays are rebound to CheckEntries in the
                                                                // same way before their nodes are rebuilt.
                                                                selectedNode.Tag = step.CheckEntries;
                                                                SetChanges(wizardDef);
                                                                BeginUpdate();
                                                                RescanWizardStepCheckEntries(selectedNode);
                                                                EndUpdate();
                                                            }
                                                            else if (selectedNode.Tag is AlfaSelectorDef)
                                                            {
                                                                AlfaSelectorDef tag = (AlfaSelectorDef)selectedNode.Tag;
                                                                // A selector is relabelled from Name and flagged
                                                                // itself. Views under a selector are handled
                                                                // earlier, by the AlfaViewDef branch.
                                                                selectedNode.Text = tag.Name;
                                                                SetChanges(tag);
                                                            }
                                                            else if (selectedNode.Tag is AlfaSelectorClassEntry)
                                                            {
                                                                // A class entry is shown by its ClassName and saved
                                                                // with the selector directly above it.
                                                                AlfaSelectorDef parent = (AlfaSelectorDef)selectedNode.Parent.Tag;
                                                                selectedNode.Text = ((AlfaSelectorClassEntry)selectedNode.Tag).ClassName;
                                                                SetChanges(parent);
                                                            }
                                                            else if (selectedNode.Tag is AlfaConditionDef)
                                                            {
                                                                AlfaConditionDef tag = (AlfaConditionDef)selectedNode.Tag;
                                                                // The condition is flagged first. The edited
                                                                // property then picks a relabel for Name, a tree
                                                                // rebuild for GROUP, or an icon refresh for
                                                                // Accessibility. Any other property changes nothing
                                                                // in the tree.
                                                                SetChanges(tag);
                                                                if (e.Property.Name == "Name")
                                                                {
                                                                    selectedNode.Text = tag.Name;
                                                                }
                                                                else if (e.Property.Name == GROUP)
                                                                {
                                                                    BeginUpdate();
                                                                    CreateConditionTree(tag);
                                                                    EndUpdate();
                                                                }
                                                                else if (e.Property.Name == "Accessibility")
                                                                {
                                                                    SetNodeImage(selectedNode);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                AlfaActionDef actionDef = selectedNode.Tag as AlfaActionDef;
                                                                if (actionDef != null)
                                                                {
                                                                    // Actions split on the property as conditions do.
                                                                    // For a GROUP change, however, CreateActionNode is
                                                                    // called with the action instead of a whole-tree
                                                                    // rebuild.
                                                                    SetChanges(actionDef);
                                                                    if (e.Property.Name == "Name")
                                                                    {
                                                                        selectedNode.Text = actionDef.Name;
                                                                    }
                                                                    else if (e.Property.Name == GROUP)
                                                                    {
                                                                        BeginUpdate();
                                                                        CreateActionNode(actionDef, actionDef);
                                                                        EndUpdate();
                                                                    }
                                                                    else if (e.Property.Name == "Accessibility")
                                                                    {
                                                                        SetNodeImage(selectedNode);
                                                                    }
                                                                }
                                                                else if (selectedNode.Tag is SecondaryViewDef)
                                                                {
                                                                    SecondaryViewDef tag = (SecondaryViewDef)selectedNode.Tag;
                                                                    // A secondary view is flagged through its primary
                                                                    // definition. It is also flagged on its containing
                                                                    // object view, or on its wizard when there is no
                                                                    // object view.
                                                                    SetChanges(tag.PrimaryDef);

                                                                    // The label is replaced only when it differs from
                                                                    // Name.
                                                                    if (selectedNode.Text != tag.Name)
                                                                    {
                                                                        BeginUpdate();
                                                                        selectedNode.Text = tag.Name;
                                                                        EndUpdate();
                                                                    }

                                                                    // GetParentObjectView starts at the parent node, so
                                                                    // the secondary view node itself never counts as its
                                                                    // object view.
                                                                    AlfaObjectViewDef objectView = GetParentObjectView(selectedNode);
                                                                    if (objectView != null)
                                                                    {
                                                                        SetChanges(objectView);
                                                                    }
                                                                    else
                                                                    {
                                                                        TreeNode wizardNode = GetWizardNode(selectedNode);
                                                                        if (wizardNode != null)
                                                                        {
                                                                            var wizard = wizardNode.Tag as AlfaWizardDef;
                                                                            if (wizard != null)
                                                                            {
                                                                                SetChanges(wizard);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (selectedNode.Tag is ClassContentAreaSettings)
                                                                {
                                                                    // Area settings are found through GetClassSettings
                                                                    // at any depth and are relabelled only on a Name
                                                                    // edit.
                                                                    ClassContentAreaSettings areaSettings = (ClassContentAreaSettings)selectedNode.Tag;
                                                                    AlfaClassSettings parentNode = GetClassSettings(selectedNode);
                                                                    SetChanges(parentNode);
                                                                    BeginUpdate();
                                                                    if (e.Property.Name == "Name")
                                                                    {
                                                                        selectedNode.Text = areaSettings.Name;
                                                                    }
                                                                    EndUpdate();
                                                                    SelectedNode.EnsureVisible();
                                                                }
                                                                else if (selectedNode.Tag is ClassContentPageSettings)
                                                                {
                                                                    ClassContentPageSettings pageSettings = (ClassContentPageSettings)selectedNode.Tag;
                                                                    AlfaClassSettings parentNode = GetClassSettings(selectedNode);
                                                                    SetChanges(parentNode);
                                                                    BeginUpdate();
                                                                    // The label combines name and access right, for
                                                                    // example "Main [ReadOnly]", so either change
                                                                    // relabels it.
                                                                    if (e.Property.Name == "Name" || e.Property.Name == "AccessRight")
                                                                    {
                                                                        selectedNode.Text = $"{pageSettings.Name} [{pageSettings.AccessRight}]";
                                                                    }
                                                                    EndUpdate();
                                                                    SelectedNode.EnsureVisible();
                                                                }
                                                                else if (selectedNode.Tag is ClassContentItemSettings)
                                                                {
                                                                    // Item settings use the same owner lookup and label
                                                                    // rule as page settings.
                                                                    ClassContentItemSettings itemSettings = (ClassContentItemSettings)selectedNode.Tag;
                                                                    AlfaClassSettings parentNode = GetClassSettings(selectedNode);
                                                                    SetChanges(parentNode);
                                                                    BeginUpdate();
                                                                    if (e.Property.Name == "Name" || e.Property.Name == "AccessRight")
                                                                    {
                                                                        selectedNode.Text = $"{itemSettings.Name} [{itemSettings.AccessRight}]";
                                                                    }
                                                                    EndUpdate();
                                                                    SelectedNode.EnsureVisible();
                                                                }
                                                                else if (selectedNode.Tag is ClassOperSettingsArray)
                                                                {
                                                                    // Unlike the rest of the method, this branch reads
                                                                    // the SelectedNode property rather than the local
                                                                    // copy. It also expects the class settings on the
                                                                    // direct parent.
                                                                    AlfaClassSettings parentNode = SelectedNode.Parent.Tag as AlfaClassSettings;
                                                                    SetChanges(parentNode);
                                                                    // The expand manager is notified as well, separately
                                                                    // from the tree.
                                                                    ms.ExpandManager.SetChanges(parentNode);
                                                                    BeginUpdate();
                                                                    // The node is rebound to the live Operations
                                                                    // collection and its children are rebuilt from it.
                                                                    // This assumes the parent node holds class settings;
                                                                    // otherwise parentNode is null and the lines that
                                                                    // use it throw.
                                                                    SelectedNode.Tag = parentNode.Operations;
                                                                    // Clearing first means the rebuild starts from an
                                                                    // empty node, so no old operation node is left next
                                                                    // to the new ones.
                                                                    SelectedNode.Nodes.Clear();
                                                                    // Each operation is handed to
                                                                    // CreateClassOperSettingsNode under the rebound
                                                                    // node.
                                                                    parentNode.Operations.DoForEach(s => CreateClassOperSettingsNode(SelectedNode, s, SelectedNode));
                                                                    EndUpdate();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
