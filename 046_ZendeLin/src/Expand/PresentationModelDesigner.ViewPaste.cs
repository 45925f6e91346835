/*
 * Handles pasting XML fragments onto nodes of the presentation model tree, with one method per
 * kind of target node. Each PasteIn method walks the reader until it meets an element name it
 * accepts and builds a definition from it with ReadXml. It then either replaces the target's
 * definition in place or appends a new child, marks the owning definition changed with SetChanges
 * and refreshes the tree. Replacements keep the target's name, Guid, reference and tech info.
 * Replacements are split over two calls: a blank ev.Result only sets ev.Message to a question and
 * returns, and a call with a non-blank Result does the work. View entries from every target go
 * through PasteViewEntry, and when no accepted element is found most methods throw
 * AlfaSolutionException with pasteErrorMsg.
 */
using System;
using System.Xml;

using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
	public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner {
        
        /// <summary>
        /// Pastes view-level content onto a node whose graphic view is found by GetGraphicView, and
        /// returns doing nothing when there is none. The loop keeps reading after a VisibilityRule,
        /// AlfaPresentationObject or AlfaView element, so one payload holding, say, two rules and
        /// one presentation object adds all three. Only an AlfaViewEntry ends the walk early, by
        /// handing off to PasteViewEntry.
        /// </summary>
        private void PasteInView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // Set by every branch that changes the model; if it stays false because the payload
            // holds no accepted element, the method throws at the end. The confirmation return
            // leaves before that check, so asking the question is not treated as an error.
            bool treeNodeChanged = false;
            AlfaViewManager viewmgr = ModelSource.ViewManager;
            AlfaViewDef graphicView = GetGraphicView(aNode);

            if (graphicView == null)
                return;

            // Captured before any replacement so the pasted definition can take over the target's
            // identity even after the target is removed from its list.
            string graphicViewName = graphicView.Name;
            string graphicViewGuid = graphicView.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        AlfaViewEntry viewEntry = new AlfaViewEntry();
                        viewEntry.ReadXml(xmlReader);
                        PasteViewEntry(ev, viewEntry, aNode);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaView")
                    {
                        // Replacing a whole view needs confirmation: with a blank Result the
                        // method only sets the question in Message and returns, leaving model and
                        // tree untouched.
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the view definition?");
                            return;
                        }
                        AlfaViewDef viewDef = new AlfaViewDef();
                        viewDef.ReadXml(xmlReader);
                        // Rejects the pasted view before anything is modified if its control names
                        // repeat, so a failing paste leaves the model as it was.
                        CheckViewControlNames(viewDef);
                        // The pasted definition takes over the target's type, name, Guid,
                        // reference and tech info, so anything that refers to the old view by name
                        // or Guid now finds the replacement; only its content comes from the
                        // clipboard.
                        viewDef.Type = graphicView.Type;
                        viewDef.Name = graphicViewName;
                        viewDef.Guid = graphicViewGuid;
                        viewDef.Reference = graphicView.Reference;
                        viewDef.TechInfo = graphicView.TechInfo;
                        viewDef.TechInfo.ChangeTechInfo();
                        // Because the type was just copied from the target, the target's own type
                        // decides which container gets the replacement: edit views, custom
                        // editors, a selector class entry, or the general view list.
                        switch (viewDef.Type)
                        {
                            case AlfaViewDef.Types.InstanceEditor:
                                if (graphicView.Type != AlfaViewDef.Types.InstanceEditor)
                                    throw new AlfaSolutionException(Tr.Translate(
                                        "Cannot paste into instance editor"));

                                // Removing and inserting at the same index keeps the view at its
                                // position in the list; aNode.Tag is pointed at the new definition
                                // so later actions on the node use it.
                                int index1 = viewmgr.EditViews.IndexOf(graphicView);
                                viewmgr.EditViews.RemoveAt(index1);
                                viewmgr.EditViews.Insert(index1, viewDef);
                                aNode.Tag = viewDef;
                                break;

                            case AlfaViewDef.Types.CustomEditor:
                                if (graphicView.Type != AlfaViewDef.Types.CustomEditor)
                                    throw new AlfaSolutionException(Tr.Translate(
                                        "Cannot paste into custom editor"));

                                int index2 = viewmgr.CustomEditors.IndexOf(graphicView);
                                viewmgr.CustomEditors.RemoveAt(index2);
                                viewmgr.CustomEditors.Insert(index2, viewDef);
                                aNode.Tag = viewDef;
                                break;
                            default:
                                // A view owned by a selector class entry is stored on that entry
                                // rather than in a view manager list, and the replacement's
                                // OwnerTag is set to the tag of the node two levels up.
                                if (aNode.Parent.Tag is AlfaSelectorClassEntry)
                                {
                                    AlfaSelectorClassEntry entry = (AlfaSelectorClassEntry)aNode.Parent.Tag;
                                    entry.ViewDef = viewDef;
                                    viewDef.OwnerTag = aNode.Parent.Parent.Tag;
                                    aNode.Tag = viewDef;
                                }
                                else
                                {
                                    //view manager view editor
                                    int index3 = viewmgr.Views.IndexOf(graphicView);
                                    // Here the list is changed only when the target is found in
                                    // Views; aNode.Tag is updated in either case.
                                    if (index3 != -1)
                                    {
                                        viewmgr.Views.RemoveAt(index3);
                                        viewmgr.Views.Insert(index3, viewDef);
                                    }
                                    aNode.Tag = viewDef;
                                }
                                break;
                        }

                        // Refreshes the view node's children from the new definition before
                        // selecting it.
                        RescanViewNode(aNode, null);
                        SelectNode(aNode);
                        treeNodeChanged = true;
                        SetChanges(viewDef);

                    }
                    else if (xmlReader.Name == "VisibilityRule") 
                    {
                        // A pasted visibility rule is appended to the view's rules and gets a new
                        // child node with the VisibilityRule picture and a menu; state.Node is set
                        // to the view node, not to the new rule node.
                        AlfaVisibilityRule visibilityRule = new AlfaVisibilityRule();
                        visibilityRule.ReadXml(xmlReader);
                        graphicView.ControlVisibilityRules.Add(visibilityRule);
                        SetChanges(graphicView);
                        treeNodeChanged = true;
                        AlfaExplNode explNode = aNode.CreateNode(visibilityRule.Name) as AlfaExplNode;
                        explNode.Tag = visibilityRule;
                        explNode.Picture = "VisibilityRule";
                        explNode.HasMenu = true;
                        explNode.EnsureVisible();
                        SelectNode(explNode);
                        state.Node = aNode;
                    }
                    else if (xmlReader.Name == "AlfaPresentationObject")
                    {
                        // The pasted presentation object is renamed through GetPOUniqueName with
                        // the base "PO", so its clipboard name cannot clash with the names that
                        // method checks in this view.
                        AlfaPresentationDef poDef = new AlfaPresentationDef();
                        poDef.ReadXml(xmlReader);
                        poDef.Name = graphicView.GetPOUniqueName("PO");
                        graphicView.PresentationObjects.Add(poDef);
                        SetChanges(graphicView);
                        treeNodeChanged = true;
                        CreatePresentationObjectNode(aNode, poDef, poDef);
                        PrepareTreeUpdate(aNode, poDef);
                    }
                }
            }
            if (!treeNodeChanged)
                throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// FindDuplicatedNames gives a comma-separated list, empty when every name is unique. For a
        /// result of "Button1,Button2" the string is split on commas into two items, whose text is
        /// appended to the translated message of the thrown exception.
        /// </summary>
        private void CheckViewControlNames(AlfaViewDef aViewDef)
        {
            string duplicateNames = aViewDef.FindDuplicatedNames();
            if (duplicateNames == "")
                return;

            AlfaStrArray duplicateControls = new AlfaStrArray(duplicateNames, ',');

            throw new AlfaSolutionException(
                Tr.Translate("View contains duplicate interface control names. ")
                        + duplicateControls.ToText());
        }

        /// <summary>
        /// Works in one of two modes. When aNode holds an entry of the same type as the pasted one,
        /// that entry is replaced at its index inside the parent's container (workspace, content
        /// area or explorer node), after confirmation. Otherwise aNode is treated as the container
        /// and the entry is appended under per-container type rules. A node holding an entry of a
        /// different type reaches that second mode and is rejected unless IsViewEntryWorkspace
        /// accepts it.
        /// </summary>
        private void PasteViewEntry(PresentationEvent ev, AlfaViewEntry srcEntry, AlfaExplNode aNode)
        {
            AlfaViewEntry targetEntry = null;
            if (aNode.Tag is AlfaViewEntry)
                targetEntry = aNode.Tag as AlfaViewEntry;

            AlfaExplNode parent = aNode.Parent as AlfaExplNode;

            if (targetEntry != null && targetEntry.Type == srcEntry.Type)
            {
                if (string.IsNullOrWhiteSpace(ev.Result))
                {
                    ev.Message = Tr.Translate("Are you sure that you want to replace the object?");
                    return;
                }
                
                // Paste into WorkSpace
                if (IsViewEntryWorkspace(parent))
                {
                    AlfaWorkSpaceDef workspace = GetWorkspace(parent);
                    int index = workspace.Entries.IndexOf(targetEntry);
                    // In replace mode, a target missing from the container's list, or a parent
                    // that is none of the three containers, ends the method with nothing changed
                    // and no exception.
                    if (index == -1)
                        return;

                    // Assigning by index keeps the entry's position among its siblings.
                    workspace.Entries[index] = srcEntry;
                    SetChanges(workspace);
                    RescanWorkSpaceNode(parent, srcEntry);

                    PrepareTreeUpdate(parent, srcEntry);
                }    
                // Paste into ContentArea
                else if (parent.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef objView = (AlfaObjectViewDef) parent.Tag;
                    int index = objView.Entries.IndexOf(targetEntry);
                    if (index == -1)
                        return;

                    objView.Entries[index] = srcEntry;
                    SetChanges(objView);
                    PresentationModelDesignerHelpers.RescanContentAreaNode(this, parent, srcEntry);

                    PrepareTreeUpdate(parent, srcEntry);
                }
                // Paste into Explorer
                else if (parent.Tag is AlfaExplNodeDef)
                {
                    AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef) parent.Tag;
                    int index = explNodeDef.Entries.IndexOf(targetEntry);
                    if (index == -1)
                        return;

                    explNodeDef.Entries[index] = srcEntry;

                    // A change to an explorer node's entries is recorded on the explorer that owns
                    // the node, not on the node definition.
                    SetChanges(explNodeDef.Explorer); 

                    RescanExplorerClassNode(parent);
                    PrepareTreeUpdate(parent, srcEntry);
                }
                return;
            }

            // Paste into WorkSpace
            if (IsViewEntryWorkspace(aNode))
            {
                // Workspaces accept only graphic and custom view entries; any other type, such as
                // Operation, is refused with its type named in the message.
                if (srcEntry.Type != AlfaViewEntry.Types.GraphicView && srcEntry.Type != AlfaViewEntry.Types.CustomView)
                    throw new AlfaSolutionException(string.Format(
                        Tr.Translate("Cannot paste {0} here."), srcEntry.Type));

                AlfaWorkSpaceDef workspace = GetWorkspace(aNode);
                workspace.Entries.Add(srcEntry);
                SetChanges(workspace);
                RescanWorkSpaceNode(aNode, srcEntry);

                PrepareTreeUpdate(aNode, srcEntry);
            }
            // Paste into ContentArea
            else if (aNode.Tag is AlfaObjectViewDef)
            {
                AlfaObjectViewDef objView = (AlfaObjectViewDef) aNode.Tag;
                // A content area may hold a single profile: a Profile entry is refused when
                // GetProfileDef already returns one, while other entry types are appended freely.
                if (srcEntry.Type == AlfaViewEntry.Types.Profile
                    && objView.GetProfileDef() != null)
                    throw new AlfaSolutionException(string.Format(
                        Tr.Translate("{0} has already been defined"), srcEntry.Type));

                objView.Entries.Add(srcEntry);
                SetChanges(objView);

                PresentationModelDesignerHelpers.RescanContentAreaNode(this, aNode, srcEntry);

                PrepareTreeUpdate(aNode, srcEntry);

            }
            // Paste into Explorer
            else if (aNode.Tag is AlfaExplNodeDef)
            {
                // Explorer nodes accept only Operation entries.
                if (srcEntry.Type != AlfaViewEntry.Types.Operation)
                    throw new AlfaSolutionException(string.Format(
                        Tr.Translate("Cannot paste {0} here."), srcEntry.Type));

                AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef) aNode.Tag;
                explNodeDef.Entries.Add(srcEntry);
                SetChanges(explNodeDef.Explorer);

                RescanExplorerClassNode(aNode);
                PrepareTreeUpdate(aNode, srcEntry);
            }
            else
            {
                // Reached when aNode is neither a workspace nor a content area nor an explorer
                // node.
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }

        /// <summary>
        /// Copies each VisibilityRule element in turn onto the rule held by aNode; the parent node
        /// holds the owning view. The existing rule object is overwritten in place through
        /// XmlSerializableUtils.Copy rather than swapped out, so the node's tag keeps pointing at
        /// the same object. With several rules in the payload the last one wins, and a payload
        /// without a rule changes nothing and throws nothing.
        /// </summary>
        private void PasteInVisibilityRules(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaVisibilityRule visibilityRule = (AlfaVisibilityRule)aNode.Tag;
            string ruleName = visibilityRule.Name;
            AlfaViewDef graphicView = (AlfaViewDef)aNode.Parent.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element
                    && xmlReader.Name == "VisibilityRule")
                {
                    AlfaVisibilityRule newRule = new AlfaVisibilityRule();
                    newRule.ReadXml(xmlReader);
                    XmlSerializableUtils.Copy(newRule, "VisibilityRule", visibilityRule);
                    // The rule keeps its own name; only its other content comes from the
                    // clipboard.
                    visibilityRule.Name = ruleName;
                    SetChanges(graphicView);
                    SelectNode(aNode);
                }
            }
        }

        /// <summary>
        /// Handles the first accepted element and returns. A view entry goes to PasteViewEntry, and
        /// a workspace replaces the target workspace after confirmation. A graphic view is added as
        /// a new view, with an entry for it in the workspace.
        /// </summary>
        private void PasteInWorkSpace(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaWorkSpaceDef workspace = GetWorkspace(aNode);
            AlfaViewManager viewmgr = ModelSource.ViewManager;

            string workspaceName = workspace.Name;
            string workspaceGuid = workspace.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        AlfaViewEntry viewEntry = new AlfaViewEntry();
                        viewEntry.ReadXml(xmlReader);
                        PasteViewEntry(ev, viewEntry, aNode);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaWorkSpace")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the workspace definition?");
                            return;
                        }
                        AlfaWorkSpaceDef wkspaceDef = new AlfaWorkSpaceDef();
                        wkspaceDef.ReadXml(xmlReader);
                        // As with views, the replacement keeps the target's name, Guid, reference
                        // and tech info and takes the target's slot in WorkSpaces.
                        wkspaceDef.Name = workspaceName;
                        wkspaceDef.Guid = workspaceGuid;
                        wkspaceDef.Reference = workspace.Reference;
                        wkspaceDef.TechInfo = workspace.TechInfo;
                        wkspaceDef.TechInfo.ChangeTechInfo();

                        int index = viewmgr.WorkSpaces.IndexOf(workspace);
                        viewmgr.WorkSpaces.RemoveAt(index);
                        viewmgr.WorkSpaces.Insert(index, wkspaceDef);
                        SetChanges(wkspaceDef);

                        RescanWorkSpaceNode(aNode, true);
                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        return;
                    }
                    else if (xmlReader.Name == "AlfaView")
                    {
                        AlfaViewDef viewDef = new AlfaViewDef();
                        viewDef.ReadXml(xmlReader);
                        CheckViewControlNames(viewDef);
                        // Only graphic views can be pasted into a workspace; other view types are
                        // rejected, after the duplicate-name check.
                        if (viewDef.Type != AlfaViewDef.Types.GraphicView)
                            throw new AlfaSolutionException(
                                string.Format(Tr.Translate("Cannot paste a view of type {0}"),
                                viewDef.Type));

                        // The name is made unique and a new Guid is assigned, so the pasted view
                        // is separate from the one it was copied from. The workspace entry is
                        // added by name afterwards, so it refers to the final, possibly changed
                        // name. Views is sorted after the add, so the new view's position follows
                        // the list's sort order.
                        viewDef.Name = viewmgr.GetViewUniqueName(viewDef.Name);
                        viewDef.Guid = AlfaGuid.New();
                        viewmgr.Views.Add(viewDef);
                        viewmgr.Views.Sort();
                        AlfaViewEntry entry = workspace.Entries.AddGraphicView(viewDef.Name);
                        CreateViewEntryNode(aNode, entry, entry);
                        SetChanges(workspace);
                        SetChanges(viewDef);
                        PrepareTreeUpdate(aNode, viewDef);
                        return;
                    }

                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// aNode holds a content area entry. A bare ObjectProfileDef is wrapped in a new Profile
        /// entry named "Attribute Section" and passed to PasteViewEntry, so it replaces the entry
        /// when aNode holds a Profile entry. Profile groups and properties are appended to the
        /// entry's profile, which must exist and belong to a Profile entry. A payload with no
        /// accepted element returns without an exception.
        /// </summary>
        private void PasteInViewEntry(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaViewEntry contentAreaEntry = (AlfaViewEntry)aNode.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        AlfaViewEntry viewEntry = new AlfaViewEntry();
                        viewEntry.ReadXml(xmlReader);
                        PasteViewEntry(ev, viewEntry, aNode);
                        return;
                    }
                    else if (xmlReader.Name == "ObjectProfileDef")
                    {
                        ObjectProfileDef profile = new ObjectProfileDef();
                        profile.ReadXml(xmlReader);
                        
                        AlfaViewEntry viewEntry = new AlfaViewEntry("Attribute Section", AlfaViewEntry.Types.Profile);
                        viewEntry.Profile = profile;
                        PasteViewEntry(ev, viewEntry, aNode);
                        return;
                    }
                    else if (xmlReader.Name == "ProfileGroupDef")
                    {
                        if (contentAreaEntry.Type != AlfaViewEntry.Types.Profile)
                            throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot paste {0} here."), "Profile Group"));

                        if (contentAreaEntry.Profile == null)
                            throw new AlfaSolutionException(Tr.Translate("The user profile has not been defined."));

                        ProfileGroupDef profileGroup = new ProfileGroupDef();
                        ((ProfileEntryDef)profileGroup).ReadXml(xmlReader);
                        contentAreaEntry.Profile.Entries.Add(profileGroup);
                        // The change is recorded on the content area that contains the entry,
                        // found through GetContentArea.
                        SetChanges(GetContentArea(aNode));

                        RescanProfileNode(aNode, profileGroup);

                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        return;
                    }
                    else if (xmlReader.Name == "ProfilePropDef")
                    {
                        if (contentAreaEntry.Type != AlfaViewEntry.Types.Profile)
                            throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot paste {0} here."), "Profile Property"));

                        if (contentAreaEntry.Profile == null)
                            throw new AlfaSolutionException(Tr.Translate("The user profile has not been defined."));

                        ProfilePropertyDef profileProperty = new ProfilePropertyDef();
                        ((ProfileEntryDef)profileProperty).ReadXml(xmlReader);
                        contentAreaEntry.Profile.Entries.Add(profileProperty);
                        SetChanges(GetContentArea(aNode));

                        RescanProfileNode(aNode, profileProperty);

                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Works only below a content area node; without one, or without an accepted element, it
        /// throws pasteErrorMsg. After confirmation, a pasted group is read into the existing group
        /// object in place, so the group's object stays the one the node holds. A pasted property
        /// is appended to the group, and the tree is refreshed from aNode's parent.
        /// </summary>
        private void PasteInProfileGroup(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNode contentAreaNode = GetContentAreaNode(aNode);

            if (contentAreaNode != null)
            {
                AlfaExplNode parent = aNode.Parent as AlfaExplNode;
                AlfaObjectViewDef contentArea = (AlfaObjectViewDef)contentAreaNode.Tag;

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "ProfileGroupDef")
                        {
                            if (string.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = Tr.Translate("Are you sure that you want to replace the property group definition?");
                                return;
                            }
                            ProfileGroupDef profGroup = (ProfileGroupDef)aNode.Tag;
                            ((ProfileEntryDef)profGroup).ReadXml(xmlReader);

                            SetChanges(contentArea);
                            RescanProfileGroupNode(aNode, profGroup, profGroup);
                            SelectNode(aNode);
                            return;
                        }
                        else if (xmlReader.Name == "ProfilePropDef")
                        {
                            ProfilePropertyDef profProp = new ProfilePropertyDef();
                            ((ProfileEntryDef)profProp).ReadXml(xmlReader);

                            ProfileGroupDef profGroup = (ProfileGroupDef)aNode.Tag;
                            profGroup.Entries.Add(profProp);

                            SetChanges(contentArea);

                            RescanProfileNode(parent, profProp);
                            PrepareTreeUpdate(parent, profProp);
                            return;
                        }
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Reads the first ProfilePropDef element into the property object held by aNode,
        /// overwriting it in place. It then marks the enclosing content area changed and updates
        /// the node text, since the pasted name may differ; no confirmation is asked here.
        /// </summary>
        private void PasteInProfileProperty(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ProfilePropDef")
                {
                    ProfilePropertyDef profPropDef = (ProfilePropertyDef)aNode.Tag;
                    ((ProfileEntryDef)profPropDef).ReadXml(xmlReader);
                    AlfaExplNode contentAreaNode = GetContentAreaNode(aNode);

                    AlfaObjectViewDef contentArea = (AlfaObjectViewDef)contentAreaNode.Tag;
                    SetChanges(contentArea);
                    aNode.Text = profPropDef.Name;
                    SelectNode(aNode);
                    aNode.EnsureVisible();
                    // state.Node is set to the content area node rather than to the property node.
                    state.Node = contentAreaNode;
                    return;
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// aNode holds an explorer node definition. A pasted explorer node replaces it after
        /// confirmation, and a pasted workspace becomes a new workspace linked from the node. A
        /// view entry goes to PasteViewEntry.
        /// </summary>
        private void PasteInExplorerNode(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef)aNode.Tag;
            AlfaExplorerDef explorer = explNodeDef.Explorer;

            string className = explNodeDef.ClassName;

            AlfaViewManager viewmgr = ModelSource.ViewManager;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaExplorerNode")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the explorer node definition?");
                            return;
                        }
                        AlfaExplNodeDef explorerNode = new AlfaExplNodeDef();
                        explorerNode.ReadXml(xmlReader);
                        // The replacement keeps the class name and explorer of the node it
                        // replaces and takes that node's index in explorer.Nodes. The old
                        // definition's Explorer is cleared so it no longer points at the explorer.
                        explorerNode.ClassName = className;
                        explorerNode.Explorer = explorer;
                        int index = explorer.Nodes.IndexOf(explNodeDef);
                        explorer.Nodes.RemoveAt(index);
                        explNodeDef.Explorer = null;
                        explorer.Nodes.Insert(index, explorerNode);
                        aNode.Tag = explorerNode;

                        // Explorer refreshes start at applRoot rather than at aNode.
                        RescanExplorers(applRoot, explorer);
                        PrepareTreeUpdate(applRoot, explorerNode);
                        SetChanges(explorer);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaWorkSpace")
                    {
                        AlfaWorkSpaceDef wkspace = new AlfaWorkSpaceDef();
                        wkspace.ReadXml(xmlReader);
                        // The new workspace gets a unique name and a new Guid, and
                        // ChangeTechInfoAsCreated is called on its tech info. The node's workspace
                        // entry is added by that final name after WorkSpaces is sorted.
                        wkspace.Name = viewmgr.GetWorkSpaceUniqueName(wkspace.Name);
                        wkspace.TechInfo.ChangeTechInfoAsCreated(false);
                        wkspace.Guid = AlfaGuid.New();
                        viewmgr.WorkSpaces.Add(wkspace);
                        viewmgr.WorkSpaces.Sort();

                        explNodeDef.Entries.AddWorkspace(wkspace.Name);

                        RescanExplorers(applRoot, explorer);
                        PrepareTreeUpdate(applRoot, explNodeDef);
                        SetChanges(explNodeDef.Explorer);
                        SetChanges(wkspace);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaViewEntry")
                    {
                        AlfaViewEntry viewEntry = new AlfaViewEntry();
                        viewEntry.ReadXml(xmlReader);
                        PasteViewEntry(ev, viewEntry, aNode);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// aNode holds an explorer. After confirmation, a pasted explorer replaces it whole,
        /// keeping name, Guid, reference and tech info. A pasted explorer node is matched against
        /// existing nodes by class name and type. A match is substituted at its index after
        /// confirmation and the old node's Explorer is cleared; otherwise the node is appended, and
        /// either way its Explorer is set to this explorer.
        /// </summary>
        private void PasteInExplorer(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplorerDef explorer = (AlfaExplorerDef)aNode.Tag;
            AlfaViewManager viewmgr = ModelSource.ViewManager;
            string explorerName = explorer.Name;
            string explorerGuid = explorer.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaExplorer")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the explorer definition?");
                            return;
                        }
                        AlfaExplorerDef expl = new AlfaExplorerDef();
                        expl.ReadXml(xmlReader);
                        expl.Name = explorerName;
                        expl.Guid = explorerGuid;
                        expl.Reference = explorer.Reference;
                        expl.TechInfo = explorer.TechInfo;
                        expl.TechInfo.ChangeTechInfo();

                        int index = viewmgr.Explorers.IndexOf(explorer);
                        viewmgr.Explorers.RemoveAt(index);
                        viewmgr.Explorers.Insert(index, expl);
                        aNode.Tag = expl;
                        // Replacing the explorer refreshes the whole application tree under
                        // applRoot.
                        RescanApplications(applRoot);
                        PrepareTreeUpdate(applRoot, expl);
                        SetChanges(expl);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaExplorerNode")
                    {
                        AlfaExplNodeDef node = new AlfaExplNodeDef();
                        node.ReadXml(xmlReader);
                        AlfaExplNodeDef existing = explorer.Nodes.FindByClassAndType(node.ClassName, node.Type);
                        if (existing != null)
                        {
                            if (string.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = string.Format(
                                    Tr.Translate("Would you like to substitute the explorer node {0}?"),
                                    node.ClassName);
                                return;
                            }
                            int index = explorer.Nodes.IndexOf(existing);
                            explorer.Nodes.RemoveAt(index);
                            existing.Explorer = null;
                            explorer.Nodes.Insert(index, node);
                            node.Explorer = explorer;
                        }
                        else
                        {
                            explorer.Nodes.Add(node);
                            // The owner is set after the append, as for a substituted node.
                            node.Explorer = explorer;
                        }
                        RescanExplorers(applRoot, explorer);
                        PrepareTreeUpdate(applRoot, node);
                        SetChanges(explorer);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }
    }

}
