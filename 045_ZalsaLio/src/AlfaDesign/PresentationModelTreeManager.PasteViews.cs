/*
 * Handles pasting clipboard definitions into the presentation model design tree. Each method takes
 * the node under the cursor and either a parsed AlfaViewEntry or an XmlReader over the clipboard
 * XML. The XML-based methods scan forward to the first element they recognise and build or refill
 * a definition with ReadXml. PasteInExplorerNode passes a pasted view entry to PasteViewEntry,
 * which either replaces a same-type entry or appends to the container behind the node. Successful
 * pastes edit the model lists, call SetChanges on the owning definition and mostly rebuild the
 * affected tree branch; refused pastes show a translated message and leave the model as it was.
 */
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Replaces or appends srcEntry depending on what aNode holds. When aNode carries a view
        /// entry of the same Type, the pasted entry takes that entry's slot in the container shown
        /// by the parent node. Otherwise aNode itself is treated as the container, and srcEntry is
        /// appended after type checks. Example: pasting a Cell onto a Cell under a workspace
        /// replaces it, while pasting a Cell onto the workspace node appends it.
        /// </summary>
        private void PasteViewEntry(AlfaViewEntry srcEntry, TreeNode aNode)
        {
            AlfaViewEntry alfaViewEntry = null;
            if (aNode.Tag is AlfaViewEntry)
            {
                alfaViewEntry = (AlfaViewEntry)aNode.Tag;
            }
            // The parent node is the container in the replace path; the cockpit and content-page
            // branches of the append path also use it.
            TreeNode parent = aNode.Parent;
            // A same-type match means replace. A different type, or a node that is not a view
            // entry at all, falls through to the append path below.
            if (alfaViewEntry != null && alfaViewEntry.Type == srcEntry.Type)
            {
                // The user must confirm the overwrite before any model list is touched; answering
                // no leaves everything unchanged.
                if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate(AlfaInfo.MsgExpressionExist.GetDescription())))
                {
                    return;
                }
                if (IsViewEntryWorkspace(parent))
                {
                    AlfaWorkSpaceDef workspace = GetWorkspace(aNode.Parent);
                    // If the target entry is no longer in the workspace list, the paste is dropped
                    // silently, even after the user confirmed.
                    int num = workspace.Entries.IndexOf(alfaViewEntry);
                    if (num == -1)
                    {
                        return;
                    }
                    // Unlike the object view and guided data view branches, the workspace
                    // replacement keeps the pasted entry's own Name.
                    workspace.Entries[num] = srcEntry;
                    SetChanges(workspace);
                    // The tree is rebuilt between BeginUpdate and EndUpdate, so the control
                    // repaints once after the rescan instead of for every node change.
                    BeginUpdate();
                    RescanWorkSpaceNode(parent, srcEntry);
                    EndUpdate();
                }
                else if (parent.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef alfaObjectViewDef = (AlfaObjectViewDef)parent.Tag;
                    int num2 = alfaObjectViewDef.Entries.IndexOf(alfaViewEntry);
                    if (num2 == -1)
                    {
                        return;
                    }
                    // The pasted entry inherits the replaced entry's Name, so the slot keeps its
                    // name after the replacement.
                    srcEntry.Name = alfaObjectViewDef.Entries[num2].Name;
                    alfaObjectViewDef.Entries[num2] = srcEntry;
                    SetChanges(alfaObjectViewDef);
                    BeginUpdate();
                    RescanContentAreaNode(parent, srcEntry);
                    EndUpdate();
                }
                else if (parent.Tag is GuidedDataViewDef)
                {
                    GuidedDataViewDef guidedDataViewDef = (GuidedDataViewDef)parent.Tag;
                    int num3 = guidedDataViewDef.Entries.IndexOf(alfaViewEntry);
                    if (num3 == -1)
                    {
                        return;
                    }
                    srcEntry.Name = guidedDataViewDef.Entries[num3].Name;
                    guidedDataViewDef.Entries[num3] = srcEntry;
                    SetChanges(guidedDataViewDef);
                    BeginUpdate();
                    RescanGuidedDataViewNode(parent, srcEntry);
                    EndUpdate();
                }
                else if (parent.Tag is AlfaObjectCockpitDef)
                {
                    // Cockpit lists hold AlfaObjectCockpitViewEntry items, so the pasted entry is
                    // wrapped and its Profile is copied across before it is stored.
                    AlfaObjectCockpitViewEntry aEntry = new AlfaObjectCockpitViewEntry(srcEntry) { Profile = srcEntry.Profile };
                    AlfaObjectCockpitDef alfaObjectCockpitDef = (AlfaObjectCockpitDef)parent.Tag;
                    int num4 = alfaObjectCockpitDef.Entries.IndexOf(alfaViewEntry);
                    if (num4 == -1)
                    {
                        return;
                    }
                    alfaObjectCockpitDef.Entries[num4] = aEntry;
                    // The cockpit definition itself is not marked as changed. The change is
                    // recorded on the object view definition held by the cockpit node's parent,
                    // and this cast requires that definition to be an AlfaObjectViewDef.
                    SetChanges((AlfaObjectViewDef)parent.Parent.Tag);
                    BeginUpdate();
                    RescanObjectCockpitNode(parent, aEntry);
                    EndUpdate();
                }
                else if (parent.Tag is AlfaExplNodeDef)
                {
                    AlfaExplNodeDef alfaExplNodeDef = (AlfaExplNodeDef)parent.Tag;
                    int num5 = alfaExplNodeDef.Entries.IndexOf(alfaViewEntry);
                    if (num5 == -1)
                    {
                        return;
                    }
                    alfaExplNodeDef.Entries[num5] = srcEntry;
                    // Explorer node edits are recorded on the owning explorer, and the whole
                    // explorer class node is rescanned rather than a single entry.
                    SetChanges(alfaExplNodeDef.Explorer);
                    BeginUpdate();
                    RescanExplorerClassNode(parent);
                    EndUpdate();
                }
            }
            else
            {
                // Append path. The checks below run in order, so a workspace node is handled here
                // even if its Tag would match a later branch.
                if (IsViewEntryWorkspace(aNode))
                {
                    // Workspaces accept only Cell and Group entries. Any other type reports the
                    // element type as not pasteable.
                    if (srcEntry.Type != AlfaViewEntry.Types.Cell && srcEntry.Type != AlfaViewEntry.Types.Group)
                    {
                        AlfaGui.ShowError(string.Format(AlfaCore.Tr.Translate(AlfaError.MsgElement), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " + AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                        return;
                    }
                    AlfaWorkSpaceDef workspace2 = GetWorkspace(aNode);
                    workspace2.Entries.Add(srcEntry);
                    SetChanges(workspace2);
                    BeginUpdate();
                    RescanWorkSpaceNode(aNode, srcEntry);
                    EndUpdate();
                    return;
                }
                if (aNode.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef def = (AlfaObjectViewDef)aNode.Tag;
                    // An object view allows one profile definition, so a second Profile paste is
                    // refused.
                    if (srcEntry.Type == AlfaViewEntry.Types.Profile && def.GetProfileDef() is not null)
                    {
                        AlfaGui.ShowError(
                            string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS),
                                AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                            AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                        return;
                    }

                    // Apart from ColDefaultValues, an entry may be added to an object view only
                    // when aNode is also a content page.
                    if (srcEntry.Type != AlfaViewEntry.Types.ColDefaultValues && !IsViewEntryContentPage(aNode))
                    {
                        AlfaGui.ShowError(
                            string.Format(AlfaCore.Tr.Translate(AlfaError.MsgElement),
                                AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                            AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                        return;
                    }
                    if (srcEntry.Type == AlfaViewEntry.Types.ColDefaultValues)
                    {
                        // Duplicates are found with Equals against the existing entries, so
                        // AlfaViewEntry.Equals decides what counts as the same column-defaults
                        // entry.
                        if (def.Entries.Find(e => e.Equals(srcEntry)) is not null)
                        {
                            AlfaGui.ShowError(
                                string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS),
                                    AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                            return;
                        }

                        // A column-defaults entry that contains a Page is refused when the object
                        // view has no ClassName. PasteContentPageItems applies the same rule when
                        // a Page is pasted.
                        if (string.IsNullOrEmpty(def.ClassName) &&
                            srcEntry.SubEntries.Find(e => e.Type == AlfaViewEntry.Types.Page) is not null)
                        {
                            AlfaGui.ShowError(AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_PROPERTYGROUP_NOTALLOWED) + " " +
                                              AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                            return;
                        }

                    }
                    def.Entries.Add(srcEntry);
                    SetChanges(def);
                    BeginUpdate();
                    RescanContentAreaNode(aNode, srcEntry);
                    EndUpdate();
                }
                else if (aNode.Tag is AlfaObjectCockpitDef)
                {
                    // A cockpit node is expected to sit under its object view node, and that
                    // definition receives the change mark.
                    AlfaObjectViewDef alfaObjectViewDef = (AlfaObjectViewDef)parent.Tag;
                    AlfaObjectCockpitDef alfaObjectCockpitDef = (AlfaObjectCockpitDef)aNode.Tag;
                    // Folders cannot go into a cockpit. A second Profile is refused, in the same
                    // way as for object views.
                    if (srcEntry.Type == AlfaViewEntry.Types.Folder)
                    {
                        AlfaGui.ShowError(string.Format(AlfaCore.Tr.Translate(AlfaError.MsgElement),
                            AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                          AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                        return;
                    }

                    if (srcEntry.Type == AlfaViewEntry.Types.Profile && alfaObjectCockpitDef.GetProfileDef() is not null)
                    {
                        AlfaGui.ShowError(
                            string.Format(AlfaCore.Tr.Translate("{0} has already been defined"), srcEntry.Type));
                        return;
                    }

                    AlfaObjectCockpitViewEntry alfaObjectCockpitViewEntry =
                        new AlfaObjectCockpitViewEntry(srcEntry)
                        { Profile = srcEntry.Profile };
                    alfaObjectCockpitDef.Entries.Add(alfaObjectCockpitViewEntry);
                    SetChanges(alfaObjectViewDef);
                    BeginUpdate();
                    RescanObjectCockpitNode(aNode, alfaObjectCockpitViewEntry);
                    EndUpdate();
                }
                else if (aNode.Tag is AlfaExplNodeDef)
                {
                    // Explorer nodes accept only Folder entries.
                    if (srcEntry.Type != AlfaViewEntry.Types.Folder)
                    {
                        AlfaGui.ShowError(
                            string.Format(AlfaCore.Tr.Translate(AlfaError.MsgElement),
                                AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                            AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                        return;
                    }

                    AlfaExplNodeDef alfaExplNodeDef2 = (AlfaExplNodeDef)aNode.Tag;
                    alfaExplNodeDef2.Entries.Add(srcEntry);
                    SetChanges(alfaExplNodeDef2.Explorer);
                    BeginUpdate();
                    RescanExplorerClassNode(aNode);
                    EndUpdate();
                }
                else if (aNode.Tag is GuidedDataViewDef)
                {
                    // Guided data views accept an entry of any type without checks.
                    GuidedDataViewDef guidedDataViewDef2 = (GuidedDataViewDef)aNode.Tag;
                    guidedDataViewDef2.Entries.Add(srcEntry);
                    SetChanges(guidedDataViewDef2);
                    BeginUpdate();
                    RescanGuidedDataViewNode(aNode, srcEntry);
                    EndUpdate();
                }
                else if (IsViewEntryContentPage(aNode) && aNode.Parent is not null &&
                         aNode.Parent.Tag is AlfaObjectViewDef alfaObjectViewDef3)
                {
                    var result = PasteContentPageItems(srcEntry, aNode);
                    if (!result.Item1)
                    {
                        AlfaGui.ShowError(result.Item2);
                        return;
                    }

                    BeginUpdate();
                    RescanContentAreaPageSubEntries(aNode, srcEntry);
                    SetChanges(alfaObjectViewDef3);
                    EndUpdate();
                }
                else if (srcEntry is not null && alfaViewEntry is not null && IsViewEntryContentPage(parent))
                {
                    AlfaGui.ShowWarning(AlfaCore.Tr.Translate(AlfaError.CONTENTREPOSITORY_PASTE_INVALID_CONTENT));
                }
                else
                {
                    // Anything else is reported as not being a view entry definition.
                    AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a view entry definition."));
                }
            }
        }

        /// <summary>
        /// Adds srcEntry as a sub-entry of the content page entry held by aNode. Returns (true,
        /// empty) on success or (false, message) when the paste is refused. Only Group, Page,
        /// Expression, Cell, Grid, Map, Button and DevPivotGrid are accepted; any other type
        /// returns (false, empty). Each accepted type is refused if a sub-entry with the same type
        /// and name already exists. Example: Grid G1 onto a page holding Grid G1 fails, but onto a
        /// page holding only Map G1 it succeeds.
        /// </summary>
        private (bool, string) PasteContentPageItems(AlfaViewEntry srcEntry, TreeNode aNode)
        {
            AlfaObjectViewDef caParent = null;
            // The content area node's object view definition is needed at the end, to adapt the
            // layout after the sub-entry is added.
            var CaNode = GetContentAreaNode(aNode);
            if (aNode is not null)
            {
                caParent = (AlfaObjectViewDef)CaNode.Tag;
            }
            bool result = false;
            if (srcEntry.Type != AlfaViewEntry.Types.Group &&
                srcEntry.Type != AlfaViewEntry.Types.Page &&
                srcEntry.Type != AlfaViewEntry.Types.Expression &&
                srcEntry.Type != AlfaViewEntry.Types.Cell &&
                srcEntry.Type != AlfaViewEntry.Types.Grid &&
                srcEntry.Type != AlfaViewEntry.Types.Map &&
                srcEntry.Type != AlfaViewEntry.Types.Button &&
               srcEntry.Type != AlfaViewEntry.Types.DevPivotGrid)
                return (result, string.Empty);

            // aNode's Tag is the page entry whose SubEntries receive the pasted entry.
            AlfaViewEntry caEntry = aNode.Tag as AlfaViewEntry;

            switch (srcEntry.Type)
            {

                case AlfaViewEntry.Types.Group:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Group, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;
                    break;
                case AlfaViewEntry.Types.Page:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Page, srcEntry.Name) is not null)
                    {
                        return (result, AlfaCore.Tr.Translate(AlfaError.EXPAND_ITEM_ALREADY_EXISTS));
                    }
                    // A Page is also refused when the page node's parent is an object view without
                    // a ClassName.
                    AlfaObjectViewDef parentviewDef = aNode.Parent.Tag as AlfaObjectViewDef;
                    if (parentviewDef is not null && string.IsNullOrEmpty(parentviewDef.ClassName))
                    {
                        return (result, AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_PROPERTYGROUP_NOTALLOWED) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;

                    break;
                case AlfaViewEntry.Types.Expression:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Expression, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;
                    break;
                case AlfaViewEntry.Types.Cell:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Cell, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;
                    break;

                case AlfaViewEntry.Types.Grid:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Grid, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;
                    break;
                case AlfaViewEntry.Types.Map:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Map, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;
                    break;
                case AlfaViewEntry.Types.Button:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.Button, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }
                    caEntry.SubEntries.Add(srcEntry);
                    result = true;
                    break;
                case AlfaViewEntry.Types.DevPivotGrid:
                    if (caEntry.SubEntries.Find(AlfaViewEntry.Types.DevPivotGrid, srcEntry.Name) is not null)
                    {
                        return (result, string.Format(AlfaCore.Tr.Translate(AlfaError.EXPAND_OBJECT_EXISTS), AlfaCore.Tr.TranslateMM(srcEntry.Type.GetDescription())) + " " +
                                        AlfaCore.Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED));
                    }

                    caEntry.SubEntries.Add(srcEntry);
                    result = true;

                    break;
            }


            // Every refusal returns earlier, so this runs after each successful add for which a
            // content area definition was found. It passes the object view, the page entry, the
            // pasted entry and true.
            if (result && caParent is not null)
            {
                AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(caParent, caEntry, srcEntry,true);
            }
            return (result, string.Empty);
        }


        /// <summary>
        /// Scans the clipboard XML for the first ProfileGroupDef or ProfilePropDef element and
        /// skips any other element. A group definition overwrites the group held by aNode in place,
        /// after confirmation. A property definition is read into a new ProfilePropertyDef and
        /// appended to that group. If the reader runs out without finding either element, an error
        /// is shown.
        /// </summary>
        private void PasteInProfileGroup(XmlReader xmlReader, TreeNode aNode)
        {
            var CaNode = GetContentAreaNode(aNode);
            if (aNode is not null)
            {
                // The object view definition of the enclosing content area is the one marked as
                // changed, for both kinds of paste.
                AlfaObjectViewDef aoDef = (AlfaObjectViewDef)CaNode.Tag;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "ProfileGroupDef")
                        {
                            if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Are you sure that you want to replace the property group definition?")))
                            {
                                return;
                            }
                            ProfileGroupDef profileGroupDef = (ProfileGroupDef)aNode.Tag;
                            // ReadXml refills the existing group object, so the tree node and the
                            // model keep the same instance. RescanProfileGroupNode then rebuilds
                            // the group's display.
                            profileGroupDef.ReadXml(xmlReader);
                            SetChanges(aoDef);
                            RescanProfileGroupNode(aNode, profileGroupDef, profileGroupDef);
                            return;
                        }
                        else if (xmlReader.Name == "ProfilePropDef")
                        {
                            ProfilePropertyDef profilePropertyDef = new ProfilePropertyDef();
                            profilePropertyDef.ReadXml(xmlReader);
                            ((ProfileGroupDef)aNode.Tag).Entries.Add(profilePropertyDef);
                            SetChanges(aoDef);
                            // The new property is rescanned through the group's parent node.
                            RescanProfileNode(aNode.Parent, profilePropertyDef);
                            return;
                        }
                    }
                }
            }
            AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a definition."));
        }

        /// <summary>
        /// Overwrites the profile property held by aNode with the first ProfilePropDef element in
        /// the clipboard XML. The same instance is refilled, so only the node text needs updating,
        /// in case the pasted name differs. If there is no such element, an error is shown.
        /// </summary>
        private void PasteInProfileProperty(XmlReader xmlReader, TreeNode aNode)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ProfilePropDef")
                {
                    ProfilePropertyDef profilePropertyDef = (ProfilePropertyDef)aNode.Tag;
                    profilePropertyDef.ReadXml(xmlReader);
                    AlfaObjectViewDef aoDef = (AlfaObjectViewDef)GetContentAreaNode(aNode).Tag;
                    SetChanges(aoDef);
                    aNode.Text = profilePropertyDef.Name;
                    return;
                }
            }
            AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a definition."));
        }

        /// <summary>
        /// Handles a paste onto an explorer node. An AlfaExplorerNode element replaces the node
        /// after confirmation. An AlfaWorkSpace element creates a new workspace and links it to the
        /// node by name. An AlfaViewEntry element is passed to PasteViewEntry. The first recognised
        /// element decides the action, and if none is found an error is shown.
        /// </summary>
        private void PasteInExplorerNode(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaExplNodeDef alfaExplNodeDef = (AlfaExplNodeDef)aNode.Tag;
            AlfaExplorerDef explorer = alfaExplNodeDef.Explorer;
            TreeNode parent = aNode.Parent;
            // The class name, explorer and parent node are captured before the reader loop,
            // because the replace branch swaps out the node's definition.
            string className = alfaExplNodeDef.ClassName;
            AlfaViewManager vm = VM;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (xmlReader.Name == "AlfaExplorerNode")
                {
                    if (!AlfaGui.ShowWarningYesNo(
                            AlfaCore.Tr.Translate("Would you like to replace the explorer node definition?")))
                    {
                        return;
                    }

                    AlfaExplNodeDef alfaExplNodeDef2 = new AlfaExplNodeDef();
                    alfaExplNodeDef2.ReadXml(xmlReader);
                    // The replacement keeps the old node's class and explorer, whatever the
                    // clipboard XML contained.
                    alfaExplNodeDef2.ClassName = className;
                    alfaExplNodeDef2.Explorer = explorer;
                    // The new definition takes the old one's position, the old one is detached
                    // from the explorer, and the tree node's Tag is pointed at the new one.
                    int index = explorer.Nodes.IndexOf(alfaExplNodeDef);
                    explorer.Nodes.RemoveAt(index);
                    alfaExplNodeDef.Explorer = null;
                    explorer.Nodes.Insert(index, alfaExplNodeDef2);
                    aNode.Tag = alfaExplNodeDef2;
                    BeginUpdate();
                    // The explorer branch is rebuilt from the root, which recreates tree nodes.
                    // The new node is therefore looked up again under the saved parent to restore
                    // the selection.
                    RescanExplorers(Nodes[0], explorer);
                    SelectedNode = null;
                    TreeNode treeNode = FindNode(parent, alfaExplNodeDef2);
                    if (treeNode is not null)
                    {
                        SelectedNode = treeNode;
                        treeNode.EnsureVisible();
                    }

                    EndUpdate();
                    SetChanges(explorer);
                    return;
                }

                if (xmlReader.Name == "AlfaWorkSpace")
                {
                    AlfaWorkSpaceDef ws = new AlfaWorkSpaceDef();
                    ws.ReadXml(xmlReader);

                    // The workspace name is made unique before anything refers to it, because the
                    // explorer node links to the workspace by name.
                    ws.Name = vm.GetWorkSpaceUniqueName(ws.Name);

                    // The copy is treated as a new object, with fresh creation info and a new
                    // Guid, so it does not share identity with the source workspace.
                    ws.TechInfo.ChangeTechInfoAsCreated(false);
                    ws.Guid = AlfaGuid.New();

                    vm.WorkSpaces.Add(ws);
                    // The view manager's workspace list is re-sorted after the add.
                    vm.WorkSpaces.Sort();

                    alfaExplNodeDef.Entries.AddWorkspace(ws.Name);
                    BeginUpdate();
                    RescanExplorers(Nodes[0], explorer);
                    SelectedNode = null;
                    TreeNode treeNode4 = FindNode(parent, alfaExplNodeDef);
                    if (treeNode4 is not null)
                    {
                        SelectedNode = treeNode4;
                        treeNode4.Expand();
                        treeNode4.EnsureVisible();
                    }

                    EndUpdate();
                    // Both the explorer and the new workspace are marked as changed.
                    SetChanges(alfaExplNodeDef.Explorer);
                    SetChanges(ws);
                    return;
                }

                if (xmlReader.Name == "AlfaViewEntry")
                {
                    AlfaViewEntry alfaViewEntry = new AlfaViewEntry();
                    alfaViewEntry.ReadXml(xmlReader);
                    PasteViewEntry(alfaViewEntry, aNode);
                    return;
                }
            }
            AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain an explorer node/workspace definition."));
        }

        /// <summary>
        /// Handles a paste onto an explorer. An AlfaExplorer element replaces the whole explorer
        /// definition after confirmation. An AlfaExplorerNode element is added to the explorer, or
        /// substituted for an existing node with the same class and type. If neither element is
        /// found, an error is shown.
        /// </summary>
        private void PasteInExplorer(XmlReader xmlReader, TreeNode aNode)
        {
            AlfaExplorerDef alfaExplorerDef = (AlfaExplorerDef)aNode.Tag;
            TreeNode parent = aNode.Parent;
            AlfaViewManager vm = VM;
            // Name, Guid, Reference and TechInfo are taken from the existing explorer, so the
            // replacement keeps its identity and only its contents come from the clipboard.
            string name = alfaExplorerDef.Name;
            string guid = alfaExplorerDef.Guid;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (xmlReader.Name == "AlfaExplorer")
                {
                    if (!AlfaGui.ShowWarningYesNo(
                            AlfaCore.Tr.Translate("Would you like to replace the explorer definition?")))
                    {
                        return;
                    }
                    AlfaExplorerDef alfaExplorerDef2 = new AlfaExplorerDef();
                    alfaExplorerDef2.ReadXml(xmlReader);
                    alfaExplorerDef2.Name = name;
                    alfaExplorerDef2.Guid = guid;
                    alfaExplorerDef2.Reference = alfaExplorerDef.Reference;
                    alfaExplorerDef2.TechInfo = alfaExplorerDef.TechInfo;
                    // The carried-over TechInfo is marked as changed.
                    alfaExplorerDef2.TechInfo.ChangeTechInfo();
                    int index = vm.Explorers.IndexOf(alfaExplorerDef);
                    vm.Explorers.RemoveAt(index);
                    vm.Explorers.Insert(index, alfaExplorerDef2);
                    aNode.Tag = alfaExplorerDef2;
                    BeginUpdate();
                    // Replacing an explorer rebuilds the applications branch from the root. The
                    // new explorer's node is then found, selected, expanded and scrolled into
                    // view.
                    RescanApplications(Nodes[0]);
                    SelectedNode = null;
                    TreeNode treeNode = FindNode(parent, alfaExplorerDef2);
                    if (treeNode is not null)
                    {
                        SelectedNode = treeNode;
                        treeNode.Expand();
                        treeNode.EnsureVisible();
                    }

                    EndUpdate();
                    SetChanges(alfaExplorerDef2);
                    return;
                }
                if (xmlReader.Name == "AlfaExplorerNode")
                {
                    AlfaExplNodeDef alfaExplNodeDef = new AlfaExplNodeDef();
                    alfaExplNodeDef.ReadXml(xmlReader);
                    // An existing node with the same ClassName and Type is a clash. The user may
                    // substitute it at the same index or cancel; when there is no clash, the node
                    // is appended.
                    AlfaExplNodeDef alfaExplNodeDef2 =
                        alfaExplorerDef.Nodes.FindByClassAndType(alfaExplNodeDef.ClassName, alfaExplNodeDef.Type);
                    if (alfaExplNodeDef2 is not null)
                    {
                        if (!AlfaGui.ShowWarningYesNo(string.Format(
                                AlfaCore.Tr.Translate("Would you like to substitute the explorer node for '{0}'?"),
                                alfaExplNodeDef.ClassName)))
                        {
                            return;
                        }

                        int index2 = alfaExplorerDef.Nodes.IndexOf(alfaExplNodeDef2);
                        alfaExplorerDef.Nodes.RemoveAt(index2);
                        // On substitution the pasted node takes over the explorer, as in the
                        // append path.
                        alfaExplNodeDef2.Explorer = null;
                        alfaExplorerDef.Nodes.Insert(index2, alfaExplNodeDef);
                        alfaExplNodeDef.Explorer = alfaExplorerDef;
                    }
                    else
                    {
                        alfaExplorerDef.Nodes.Add(alfaExplNodeDef);
                        alfaExplNodeDef.Explorer = alfaExplorerDef;
                    }
                    BeginUpdate();
                    RescanExplorers(Nodes[0], alfaExplorerDef);
                    SelectedNode = null;
                    TreeNode treeNode2 = FindNode(parent, alfaExplNodeDef);
                    if (treeNode2 is not null)
                    {
                        SelectedNode = treeNode2;
                        treeNode2.EnsureVisible();
                    }

                    EndUpdate();
                    SetChanges(alfaExplorerDef);
                    return;
                }
            }

            AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain an explorer/explorer node definition."));
        }
    }
}
