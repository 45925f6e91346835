/*
 * Handles pasting clipboard XML into the designer's tree. Each PasteIn method takes the target
 * tree node and an XmlReader, scans forward for the first element name it recognizes, and rebuilds
 * a model object from it through ReadXml. That object then either replaces the node's model object
 * in its owning list or is added as a new child. Most replacements keep the target's identity,
 * such as its name, guid, reference and tech info or its class name, and take only the pasted
 * content. Replacements that ask for confirmation only set ev.Message and return when ev.Result is
 * blank. View entries from several targets are routed through PasteViewEntry, and changes are
 * recorded with SetChanges before the tree is rescanned or selected.
 */
using System;
using PrideRen;
using QuanoLix;
using AlfaCore;
using ZendeLin.ExpandWeb_Old;

namespace ZendeLin
{
    public partial class AlfaPMDesigner: ExpandDesignerBase_OLD
    {
        /// <summary>
        /// Pastes into a view node. A view entry is passed to PasteViewEntry, and a whole view
        /// replaces the node's view after confirmation. A visibility rule or presentation object is
        /// appended to the current view. Only the view-entry branch returns at once; the other
        /// branches let the loop go on, so later matching elements in the same XML are pasted too.
        /// </summary>
        private void PasteInView(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            // Any branch that changed the model sets this flag; if the reader ends while it is
            // still false, the paste fails with pasteErrorMsg.
            bool nodeAdded = false;
            AlfaViewManager viewManager = ModelSource.ViewManager;
            // If GetGraphicView finds no view for the node, the method returns without changes and
            // without an error.
            AlfaViewDef viewDef = GetGraphicView(aNode);
            if (viewDef == null)
                return;

            // Name and guid are captured before the loop so that a pasted view can take over the
            // target's identity.
            string name = viewDef.Name;
            string guid = viewDef.Guid;

            // Locate and import the first entry, and return.
            while (xmlReader.Read())
            {
                // Only element nodes are examined; text, whitespace and end tags are passed over
                // by the loop.
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        AlfaViewEntry newViewEntryDef = new AlfaViewEntry();
                        newViewEntryDef.ReadXml(xmlReader);
                        PasteViewEntry(ev, newViewEntryDef, aNode);
                        return;      // terminate function after adding first version
                    }else if (xmlReader.Name == "AlfaView")
                    {
                        //  Clipboard contains an AlfaView definition:

                        // Let user decide whether to replace the view.
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            // With no answer in ev.Result, the question is stored in ev.Message
                            // and nothing is changed; only a call whose ev.Result holds
                            // non-whitespace text goes on to replace.
                            ev.Message = "Would you like to replace the view definition?".Translate();
                            return;
                        }

                        AlfaViewDef newViewDef = new AlfaViewDef();
                        newViewDef.ReadXml(xmlReader);

                        // A pasted view whose controls share names is rejected before it touches
                        // the model, and the thrown exception stops the paste.
                        CheckViewControlNames(newViewDef);

                        // Convert node type if necessary.
                        newViewDef.Type = viewDef.Type;

                        // The new definition takes over the target's name, guid, reference and
                        // tech info, so it stands in the same place under the same identity;
                        // ChangeTechInfo is then called on the inherited tech info.
                        newViewDef.Name = name;
                        newViewDef.Guid = guid;
                        newViewDef.Reference = viewDef.Reference;
                        newViewDef.TechInfo = viewDef.TechInfo;
                        newViewDef.TechInfo.ChangeTechInfo();

                        // The switch picks the list that owns the target view: edit views, custom
                        // editors, or the general views. The type was copied from the target
                        // above.
                        switch (newViewDef.Type)
                        {
                            case AlfaViewDef.Types.InstanceEditor:
                                if (viewDef.Type != AlfaViewDef.Types.InstanceEditor)
                                    throw new AlfaSolutionException("Cannot paste into instance editor".Translate());

                                // Removing and inserting at the same index keeps the view's
                                // position; for example, a target at index 3 is replaced at index
                                // 3 and the other views stay in order.
                                int index1 = viewManager.EditViews.IndexOf(viewDef);
                                viewManager.EditViews.RemoveAt(index1);
                                viewManager.EditViews.Insert(index1, newViewDef);

                                // The tree node's Tag must point at the new definition so that
                                // later actions on the node work on the replacement.
                                aNode.Tag = newViewDef;
                                break;

                            case AlfaViewDef.Types.CustomEditor:
                                if (viewDef.Type != AlfaViewDef.Types.CustomEditor)
                                    throw new AlfaSolutionException("Cannot paste into custom editor".Translate());

                                int index2 = viewManager.CustomEditors.IndexOf(viewDef);
                                viewManager.CustomEditors.RemoveAt(index2);
                                viewManager.CustomEditors.Insert(index2, newViewDef);

                                aNode.Tag = newViewDef;
                                break;

                            default:
                                // When the parent node holds a selector class entry, the view
                                // lives on that entry rather than in the view manager's list. It
                                // is swapped there and given the grandparent node's object as its
                                // owner.
                                if (aNode.Parent.Tag is AlfaSelectorClassEntry)
                                {
                                    ((AlfaSelectorClassEntry)aNode.Parent.Tag).ViewDef = newViewDef;
                                    newViewDef.OwnerTag = aNode.Parent.Parent.Tag;
                                    aNode.Tag = newViewDef;
                                }
                                else
                                {
                                    // Here the target is looked up in the general view list; if it
                                    // is not there (index -1), the list is left alone and only the
                                    // node's Tag changes.
                                    int index3 = viewManager.Views.IndexOf(viewDef);
                                    if (index3 != -1)
                                    {
                                        viewManager.Views.RemoveAt(index3);
                                        viewManager.Views.Insert(index3, newViewDef);
                                    }
                                    aNode.Tag = newViewDef;
                                }
                                break;
                        }
                        // After the model swap, the node's children are rebuilt from the new view,
                        // the node is selected, and the change is recorded against the new
                        // definition.
                        RescanViewNode(aNode, null);
                        SelectNode(aNode);
                        nodeAdded = true;
                        SetChanges(newViewDef);
                    }
                    else if (xmlReader.Name == "VisibilityRule")
                    {
                        // Clipboard contains a VisibilityRule definition:

                        AlfaVisibilityRule newRule = new AlfaVisibilityRule();
                        newRule.ReadXml(xmlReader);
                        // The rule is appended to the target view's visibility rules. A child node
                        // tagged with the rule is then created under the view node, scrolled into
                        // view and selected.
                        viewDef.ControlVisibilityRules.Add(newRule);
                        SetChanges(viewDef);
                        nodeAdded = true;

                        AlfaExplNode childNode = aNode.CreateNode(newRule.Name) as AlfaExplNode;
                        childNode.Tag = newRule;
                        childNode.Picture = "VisibilityRule";
                        childNode.HasMenu = true;
                        childNode.EnsureVisible();
                        SelectNode(childNode);
                        state.Node = aNode;
                    }
                    else if (xmlReader.Name == "AlfaPresentationObject")
                    {
                        // Clipboard contains a presentation object
                        AlfaPresentationDef pres = new AlfaPresentationDef();
                        // The pasted name is discarded after reading and replaced by one from
                        // GetPOUniqueName with the prefix PO.
                        pres.ReadXml(xmlReader);
                        // Unique name
                        pres.Name = viewDef.GetPOUniqueName("PO");

                        viewDef.PresentationObjects.Add(pres);
                        SetChanges(viewDef);
                        nodeAdded = true;
                        // The presentation object is passed twice to CreatePresentationObjectNode,
                        // and PrepareTreeUpdate is then called with it for the view node.
                        CreatePresentationObjectNode(aNode, pres, pres);
                        PrepareTreeUpdate(aNode, pres);
                    }
                }
            }
            // Reached when the reader ends; the flag is still false only if no recognized element
            // appeared in the XML.
            if (!nodeAdded)
                throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Validates a view before it enters the model. The string from FindDuplicatedNames is
        /// empty when there is nothing to report. Otherwise it is split on commas; for
        /// "btnOk,txtName", both names are appended to the message through ToText.
        /// </summary>
        void CheckViewControlNames(AlfaViewDef aViewDef)
        {

            string str = aViewDef.FindDuplicatedNames();
            if (str == "")
                return;

            AlfaStrArray sa = new AlfaStrArray(str, ',');
            throw new AlfaSolutionException("View contains duplicate interface control names. ".Translate() + sa.ToText());
        }

        /// <summary>
        /// Handles a pasted view entry. If the node already holds an entry of the same type, that
        /// entry is replaced in its parent's container after confirmation. Otherwise the node
        /// itself is treated as the container and the entry is appended, following type rules that
        /// depend on the kind of container.
        /// </summary>
        void PasteViewEntry(PresentationEvent ev, AlfaViewEntry srcEntry, AlfaExplNode aNode)
        {
            AlfaViewEntry curEntry = null;
            if (aNode.Tag is AlfaViewEntry)
                curEntry = (AlfaViewEntry)aNode.Tag;

            AlfaExplNode workSpaceNode = aNode.Parent as AlfaExplNode;
            // Replacement needs both a current entry and a matching Type; an entry of another type
            // falls through to the append logic below, with aNode as the container.
            if (curEntry != null && curEntry.Type == srcEntry.Type)
            {
                // Let user decide whether to replace the workspace.
                if (string.IsNullOrWhiteSpace(ev.Result))
                {
                    ev.Message = "Are you sure that you want to replace the object?".Translate();
                    return;
                }
                // The parent may be a workspace, an object view definition or an explorer node
                // definition. Each keeps its entries in its own Entries list, and the matching
                // branch swaps the entry at its index so that order is kept.
                if (IsViewEntryWorkspace(workSpaceNode))
                {
                    AlfaWorkSpaceDef workSpace = GetWorkspace(workSpaceNode);
                    int index = workSpace.Entries.IndexOf(curEntry);
                    // If the current entry is not found in the container, the method returns
                    // without changes and without an error.
                    if (index == -1)
                        return;

                    workSpace.Entries[index] = srcEntry;
                    SetChanges(workSpace);
                    RescanWorkSpaceNode(workSpaceNode, srcEntry);
                    PrepareTreeUpdate(workSpaceNode, srcEntry);
                }
                else if (workSpaceNode.Tag is AlfaObjectViewDef)
                {
                    // The parent node is an object view def node.
                    AlfaObjectViewDef workSpace = (AlfaObjectViewDef)workSpaceNode.Tag;
                    int index = workSpace.Entries.IndexOf(curEntry);
                    if (index == -1)
                        return;

                    workSpace.Entries[index] = srcEntry;
                    SetChanges(workSpace);
                    RescanObjectViewNode(workSpaceNode, srcEntry);
                    PrepareTreeUpdate(workSpaceNode, srcEntry);
                }
                else if (workSpaceNode.Tag is AlfaExplNodeDef)
                {
                    AlfaExplNodeDef explNode = (AlfaExplNodeDef)workSpaceNode.Tag;
                    int index = explNode.Entries.IndexOf(curEntry);
                    if (index == -1)
                        return;

                    explNode.Entries[index] = srcEntry;
                    // For explorer node definitions, the change is recorded against the owning
                    // explorer rather than the node definition itself.
                    SetChanges(explNode.Explorer);
                    RescanExplorerClassNode(workSpaceNode);
                    PrepareTreeUpdate(workSpaceNode, srcEntry);
                }
                // Every replacement path ends here; a parent of a type not handled above also
                // returns without an error.
                return;
            }

            // Check the object and types
            if (IsViewEntryWorkspace(aNode))
            {
                // A workspace container accepts only Workspace or GraphicView entries; any other
                // type, such as Class, is rejected with its type named in the message.
                if (srcEntry.Type != AlfaViewEntry.Types.Workspace && srcEntry.Type != AlfaViewEntry.Types.GraphicView)
                    throw new AlfaSolutionException(string.Format("Cannot paste {0} here.".Translate(), srcEntry.Type)); ;

                AlfaWorkSpaceDef workSpace = GetWorkspace(aNode);
                workSpace.Entries.Add(srcEntry);
                SetChanges(workSpace);
                RescanWorkSpaceNode(aNode, srcEntry);
                PrepareTreeUpdate(aNode, srcEntry);
            }
            else if (aNode.Tag is AlfaObjectViewDef)
            {
                // The current element is an object view def node.
                AlfaObjectViewDef workSpace = (AlfaObjectViewDef)aNode.Tag;

                // An object view may hold only one Profile entry: a second one is refused when
                // GetProfileDef already returns a profile. Other entry types are appended without
                // this check.
                if (srcEntry.Type == AlfaViewEntry.Types.Profile && workSpace.GetProfileDef() != null)
                    throw new AlfaSolutionException(string.Format("{0} has already been defined".Translate(), srcEntry.Type)); ;

                workSpace.Entries.Add(srcEntry);
                SetChanges(workSpace);
                RescanObjectViewNode(aNode, srcEntry);
                PrepareTreeUpdate(aNode, srcEntry);
            }
            else if (aNode.Tag is AlfaExplNodeDef)
            {
                // Explorer node definitions take only Class entries.
                if (srcEntry.Type != AlfaViewEntry.Types.Class)
                    throw new AlfaSolutionException(string.Format("Cannot paste {0} here.".Translate(), srcEntry.Type)); ;

                AlfaExplNodeDef explNode = (AlfaExplNodeDef)aNode.Tag;
                explNode.Entries.Add(srcEntry);
                SetChanges(explNode.Explorer);
                RescanExplorerClassNode(aNode);
                PrepareTreeUpdate(aNode, srcEntry);
            }
            else
                throw new AlfaSolutionException(pasteErrorMsg);
        }



        /// <summary>
        /// Pastes onto an existing visibility rule by copying the pasted rule's properties into it,
        /// so the node and its Tag keep the same object. The rule's original name is restored after
        /// the copy. Each VisibilityRule element in the XML is applied in turn, so the last one
        /// wins; if none is found, the method returns without an error.
        /// </summary>
        private void PasteInVisibilityRules(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            // aXmlReader contains a visibility rule definition.
            // Only import properties.
            AlfaVisibilityRule curRule = (AlfaVisibilityRule)aNode.Tag;
            string name = curRule.Name;
            // The parent node's Tag is cast to the view that owns the rule, and that view is what
            // gets marked as changed.
            AlfaViewDef viewDef = (AlfaViewDef)aNode.Parent.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element &&
                    xmlReader.Name == "VisibilityRule")
                {
                    AlfaVisibilityRule newRule = new AlfaVisibilityRule();
                    newRule.ReadXml(xmlReader);
                    // XmlSerializableUtils.Copy copies newRule into curRule, with "VisibilityRule"
                    // passed as the element name.
                    XmlSerializableUtils.Copy(newRule, "VisibilityRule", curRule);
                    curRule.Name = name;
                    SetChanges(viewDef);
                    SelectNode(aNode);
                }
            }
        }

        /// <summary>
        /// Pastes into a workspace node. View entries go to PasteViewEntry. A workspace replaces
        /// the target after confirmation, keeping its name, guid, reference and tech info. A
        /// graphic view is added to the model as a new view, together with a graphic-view entry in
        /// this workspace. Anything else fails with pasteErrorMsg.
        /// </summary>
        private void PasteInWorkSpace(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {       
            AlfaWorkSpaceDef workSpace = GetWorkspace((AlfaExplNode)aNode);
            AlfaViewManager viewManager = ModelSource.ViewManager;
            // Cache old workspace name.
            string name = workSpace.Name;
            string guid = workSpace.Guid;

            // Locate and import the first entry, and return.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // ******   WorkSpaces   ******
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        // Clipboard contains a view entry definition:
                        AlfaViewEntry newViewEntryDef = new AlfaViewEntry();
                        newViewEntryDef.ReadXml(xmlReader);
                        PasteViewEntry(ev, newViewEntryDef, aNode);
                        return; // terminate function after adding first version
                    }
                    if (xmlReader.Name == "AlfaWorkSpace")
                    {
                        // Clipboard contains a workspace definition:

                        // Let user decide whether to replace the workspace.
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = "Would you like to replace the workspace definition?".Translate();
                            return;
                        }

                        AlfaWorkSpaceDef newWorkSpace = new AlfaWorkSpaceDef();
                        newWorkSpace.ReadXml(xmlReader);
                        newWorkSpace.Name = name;
                        newWorkSpace.Guid = guid;
                        newWorkSpace.Reference = workSpace.Reference;
                        newWorkSpace.TechInfo = workSpace.TechInfo;
                        newWorkSpace.TechInfo.ChangeTechInfo();

                        // The replacement takes the target's slot: a workspace at index 2 of
                        // WorkSpaces is removed, and the new one is inserted at index 2.
                        int index = viewManager.WorkSpaces.IndexOf(workSpace);
                        viewManager.WorkSpaces.RemoveAt(index);
                        viewManager.WorkSpaces.Insert(index, newWorkSpace);
                        SetChanges(newWorkSpace);
                        // The node is rescanned, selected and expanded so that the new workspace
                        // content is shown.
                        RescanWorkSpaceNode(aNode, true);
                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        return;
                    }
                    else if(xmlReader.Name == "AlfaView")
                    {
                        // A view is dragged into a workspace. 
                        // Make a new view and add it to the workspace.
                        AlfaViewDef newViewDef = new AlfaViewDef();
                        newViewDef.ReadXml(xmlReader);
                        
                        CheckViewControlNames(newViewDef);

                        // Only graphic views can be dropped into a workspace; other view types are
                        // refused, with the type named in the message.
                        if (newViewDef.Type != AlfaViewDef.Types.GraphicView)
                            throw new AlfaSolutionException(string.Format("Cannot paste a view of type {0}".Translate(), newViewDef.Type)); ;

                        // Assign unique name
                        newViewDef.Name = viewManager.GetViewUniqueName(newViewDef.Name);
                        // A fresh guid and a unique name are given so the pasted copy is a
                        // separate view from the one it came from; the view list is sorted again
                        // after adding.
                        newViewDef.Guid = AlfaGuid.New();

                        viewManager.Views.Add(newViewDef);
                        viewManager.Views.Sort();
                        // Add a view entry for the new view.
                        AlfaViewEntry viewEntry = workSpace.Entries.AddGraphicView(newViewDef.Name);
                        CreateViewEntryNode(aNode, viewEntry, viewEntry);
                        SetChanges(workSpace);
                        SetChanges(newViewDef);
                        PrepareTreeUpdate(aNode, newViewDef);
                        return; // terminate
                    }
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pastes onto a view entry node. View entries and object profiles both go through
        /// PasteViewEntry; a profile is first wrapped in a new Profile entry named "Attribute
        /// Section". Profile groups and properties are appended to the entry's profile, which
        /// requires a Profile-type entry with a profile set. If no element matches, the method
        /// returns without an error.
        /// </summary>
        private void PasteInViewEntry(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            // Context: Paste into view entry node.
            // Check types:

            AlfaViewManager viewManager = ModelSource.ViewManager;
            AlfaViewEntry viewEntry = (AlfaViewEntry)aNode.Tag;

            // Locate and import the first entry, and return.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaViewEntry")
                    {
                        // Clipboard contains a view entry definition:
                        AlfaViewEntry newViewEntryDef = new AlfaViewEntry();
                        newViewEntryDef.ReadXml(xmlReader);
                        PasteViewEntry(ev, newViewEntryDef, aNode);
                        return; // terminate function after adding first version
                    }
                    else if (xmlReader.Name == "ObjectProfileDef")
                    {
                        QuanoLix.ObjectProfileDef newProfile = new QuanoLix.ObjectProfileDef();
                        newProfile.ReadXml(xmlReader);
                        // Wrapping the profile in a Profile-typed entry lets PasteViewEntry apply
                        // its usual rules: replace when this node holds a Profile entry, otherwise
                        // append.
                        var newViewEntryDef = new AlfaViewEntry("Attribute Section",
                            AlfaViewEntry.Types.Profile);
                        newViewEntryDef.Profile = newProfile;
                        PasteViewEntry(ev, newViewEntryDef, aNode);
                        return;
                    }
                    else if (xmlReader.Name == "ProfileGroupDef")
                    {
                        // Groups can be added only below a Profile entry, and only when that
                        // entry's profile exists.
                        if (viewEntry.Type != AlfaViewEntry.Types.Profile)
                            throw new AlfaSolutionException(string.Format("Cannot paste {0} here.".Translate(), "Profile Group"));

                        if (viewEntry.Profile == null)
                            throw new AlfaSolutionException("The user profile has not been defined.".Translate());

                        QuanoLix.ProfileGroupDef newGroup = new QuanoLix.ProfileGroupDef();
                        newGroup.ReadXml(xmlReader);
                        viewEntry.Profile.Entries.Add(newGroup);
                        // Changes are recorded against the object view that GetObjectViewNode
                        // finds above this node, since the profile belongs to it.
                        SetChanges((AlfaObjectViewDef)GetObjectViewNode(aNode).Tag);
                        RescanProfileNode(aNode, newGroup);
                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        return;
                    }
                    else if (xmlReader.Name == "ProfilePropDef")
                    {
                        if (viewEntry.Type != AlfaViewEntry.Types.Profile)
                            throw new AlfaSolutionException(string.Format("Cannot paste {0} here.".Translate(), "Profile Property"));

                        if (viewEntry.Profile == null)
                            throw new AlfaSolutionException("The user profile has not been defined.".Translate());

                        QuanoLix.ProfilePropertyDef newProperty = new QuanoLix.ProfilePropertyDef();
                        newProperty.ReadXml(xmlReader);
                        viewEntry.Profile.Entries.Add(newProperty);
                        SetChanges((AlfaObjectViewDef)GetObjectViewNode(aNode).Tag);
                        RescanProfileNode(aNode, newProperty);
                        SelectNode(aNode);
                        aNode.IsExpanded = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Pastes onto a profile group node. A pasted group is read into the existing group object
        /// after confirmation, so its identity and position are kept. A pasted property is appended
        /// to this group. If GetObjectViewNode finds no enclosing object view, or no element
        /// matches, the paste fails with pasteErrorMsg.
        /// </summary>
        private void PasteInProfileGroup(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNode viewNode = GetObjectViewNode(aNode);

            if (viewNode != null)
            {
                // The parent node is used to rescan and refresh the tree after a property is
                // added.
                AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
                AlfaObjectViewDef viewDef = (AlfaObjectViewDef)viewNode.Tag;

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "ProfileGroupDef")
                        {
                            // Clipboard contains a profile group definition:

                            // Let user decide whether to replace the property group.
                            if (String.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = "Are you sure that you want to replace the property group definition?".Translate();
                                return;
                            }

                            // Replace
                            QuanoLix.ProfileGroupDef newGroup = (QuanoLix.ProfileGroupDef)aNode.Tag;
                            newGroup.ReadXml(xmlReader);
                            SetChanges(viewDef);
                            RescanProfileGroupNode(aNode, newGroup, newGroup);
                            SelectNode(aNode);
                            return;
                        }
                        else if (xmlReader.Name == "ProfilePropDef")
                        {
                            QuanoLix.ProfilePropertyDef newProperty = new QuanoLix.ProfilePropertyDef();
                            newProperty.ReadXml(xmlReader);

                            // Add property to the group
                            ((QuanoLix.ProfileGroupDef)aNode.Tag).Entries.Add(newProperty);
                            SetChanges(viewDef);

                            RescanProfileNode(parentNode, newProperty);
                            PrepareTreeUpdate(parentNode, newProperty);
                            return;
                        }
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Overwrites the profile property on this node with the first pasted ProfilePropDef by
        /// reading into the same object. It then updates the node text to the property's name and
        /// records the change on the enclosing object view. Anything else fails with pasteErrorMsg.
        /// </summary>
        private void PasteInProfileProperty(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element &&
                    xmlReader.Name == "ProfilePropDef")
                {
                    QuanoLix.ProfilePropertyDef newItem = (QuanoLix.ProfilePropertyDef)aNode.Tag;
                    newItem.ReadXml(xmlReader);
                    AlfaExplNode viewNode = GetObjectViewNode(aNode);
                    AlfaObjectViewDef viewDef = (AlfaObjectViewDef)viewNode.Tag;

                    SetChanges(viewDef);
                    aNode.Text = newItem.Name;
                    SelectNode(aNode);
                    aNode.EnsureVisible();
                    // The shared state field is set to the object view node, not to the property
                    // node.
                    state.Node = viewNode;
                    return;
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }
        
        /// <summary>
        /// Pastes onto an explorer node definition. A pasted node definition replaces it after
        /// confirmation but keeps its class name. A pasted workspace is added to the model under a
        /// unique name and linked to this node as a workspace entry. View entries go to
        /// PasteViewEntry.
        /// </summary>
        private void PasteInExplorerNode(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            // aNode.Tag must be an AlfaExplNodeDef obj.
            AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef)aNode.Tag;
            AlfaExplorerDef explorer = explNodeDef.Explorer;

            AlfaExplNode explorerNode = aNode.Parent as AlfaExplNode;

            // Cache old class name.
            string className = explNodeDef.ClassName;
            AlfaViewManager viewManager = ModelSource.ViewManager;
            // Locate and import the first entry, and return.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaExplorerNode")
                    {
                        // Clipboard contains an explorer node definition:

                        // Let user decide whether to replace the node.
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = "Would you like to replace the explorer node definition?".Translate();
                            return;
                        }

                        AlfaExplNodeDef newExplNodeDef = new AlfaExplNodeDef();
                        newExplNodeDef.ReadXml(xmlReader);
                        // The class name and the owning explorer are carried over so that the
                        // replacement describes the same class within the same explorer.
                        newExplNodeDef.ClassName = className;
                        newExplNodeDef.Explorer = explorer;

                        // The new definition takes the old one's index. The old definition is
                        // detached by clearing its Explorer before the new one is inserted, and
                        // the tree node is then retagged.
                        int index = explorer.Nodes.IndexOf(explNodeDef);
                        explorer.Nodes.RemoveAt(index);
                        explNodeDef.Explorer = null;
                        explorer.Nodes.Insert(index, newExplNodeDef);
                        aNode.Tag = newExplNodeDef;
                        
                        // The explorers under applRoot are rescanned so that the tree nodes match
                        // the new definition.
                        RescanExplorers(applRoot, explorer);
                        PrepareTreeUpdate(applRoot, newExplNodeDef);
                        SetChanges(explorer);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaWorkSpace")
                    {
                        // Clipboard contains an workspace definition:
                        AlfaWorkSpaceDef newWorkSpace = new AlfaWorkSpaceDef();
                        newWorkSpace.ReadXml(xmlReader);

                        // The pasted workspace gets a unique name and a new guid, and
                        // ChangeTechInfoAsCreated(false) is called on its tech info. The workspace
                        // list is sorted again after adding, and the node's entry is added by the
                        // new unique name.
                        newWorkSpace.Name = viewManager.GetWorkSpaceUniqueName(newWorkSpace.Name);

                        newWorkSpace.TechInfo.ChangeTechInfoAsCreated(false);
                        newWorkSpace.Guid = AlfaGuid.New();
                        viewManager.WorkSpaces.Add(newWorkSpace);
                        viewManager.WorkSpaces.Sort();
                        explNodeDef.Entries.AddWorkspace(newWorkSpace.Name);
                        
                        RescanExplorers(applRoot, explorer);
                        PrepareTreeUpdate(applRoot, explNodeDef);
                        SetChanges(explNodeDef.Explorer);
                        SetChanges(newWorkSpace);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaViewEntry")
                    {
                        // Clipboard contains a view entry definition:
                        AlfaViewEntry newViewEntryDef = new AlfaViewEntry();
                        newViewEntryDef.ReadXml(xmlReader);
                        PasteViewEntry(ev, newViewEntryDef, aNode);
                        return; // terminate function after adding first version
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Pastes onto an explorer node. A pasted explorer replaces the target after confirmation,
        /// keeping its name, guid, reference and tech info. A pasted explorer node definition is
        /// matched by class and type: a match is replaced at its index after confirmation,
        /// otherwise the definition is appended. In both cases the new definition's Explorer is set
        /// to this explorer.
        /// </summary>
        private void PasteInExplorer(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplorerDef explorer = (AlfaExplorerDef)aNode.Tag;
            AlfaViewManager viewManager = ModelSource.ViewManager;
            // Cache old name.
            string name = explorer.Name;
            string guid = explorer.Guid;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaExplorer")
                    {
                        // Clipboard contains an explorer definition:

                        // Let user decide whether to replace the explorer.
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = "Would you like to replace the explorer definition?".Translate();
                            return;
                        }

                        AlfaExplorerDef newExpl = new AlfaExplorerDef();
                        newExpl.ReadXml(xmlReader);
                        newExpl.Name = name;
                        newExpl.Guid = guid;
                        newExpl.Reference = explorer.Reference;
                        newExpl.TechInfo = explorer.TechInfo;
                        newExpl.TechInfo.ChangeTechInfo();

                        int index = viewManager.Explorers.IndexOf(explorer);
                        viewManager.Explorers.RemoveAt(index);
                        viewManager.Explorers.Insert(index, newExpl);
                        aNode.Tag = newExpl;
                        // The applications tree is rescanned from applRoot so that it reflects the
                        // new explorer object now held in the node's Tag.
                        RescanApplications(applRoot);
                        PrepareTreeUpdate(applRoot, newExpl);

                        SetChanges(newExpl);
                        return;
                    }
                    else if (xmlReader.Name == "AlfaExplorerNode")
                    {
                        // Clipboard contains an explorer node definition:

                        AlfaExplNodeDef newExplNodeDef = new AlfaExplNodeDef();
                        newExplNodeDef.ReadXml(xmlReader);

                        // Matching uses both ClassName and Type, so a definition for the same
                        // class with a different type is added rather than substituted.
                        AlfaExplNodeDef existingNode = explorer.Nodes.FindByClassAndType(newExplNodeDef.ClassName, newExplNodeDef.Type);
                        if (existingNode != null)
                        {
                            if (String.IsNullOrWhiteSpace(ev.Result))
                            {
                                ev.Message = string.Format("Would you like to substitute the explorer node {0}?".Translate(), newExplNodeDef.ClassName);
                                return;
                            }
                            
                            int index = explorer.Nodes.IndexOf(existingNode);
                            explorer.Nodes.RemoveAt(index);
                            // The replaced definition is detached from the explorer before the new
                            // one takes its index.
                            existingNode.Explorer = null;
                            explorer.Nodes.Insert(index, newExplNodeDef);
                            newExplNodeDef.Explorer = explorer;
                        }
                        else
                        {
                            explorer.Nodes.Add(newExplNodeDef);
                            newExplNodeDef.Explorer = explorer;
                        }
                        RescanExplorers(applRoot, explorer);
                        PrepareTreeUpdate(applRoot, newExplNodeDef);
                        SetChanges(explorer);
                        return; // terminate function after adding
                    }
                }
            }
            // Reached when the XML ends without an AlfaExplorer or AlfaExplorerNode element.
            throw new AlfaSolutionException(pasteErrorMsg);
        }
    }
}
