/*
 * Builds and manages the resource-bundle branch of a design explorer tree, where each node's Tag
 * holds the model object it shows. RescanTree adds a root node and fills it with group nodes, grid
 * bundle sets, and OpenAPI specification sets with their item children. Node Tags then decide
 * which entries FillContextMenu offers and which descriptor SetPropertyGridObject shows. Edits
 * reported by a descriptor reach OnNodeChanged, which marks the owning set changed and saves it
 * through the model source's ResourceBundleManager. Copy and paste move a specification set
 * through the clipboard as XML text, and RescanTree must run first because it fills
 * _ResourceBundleRoot and _astManager, which the menu handlers rely on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using ADIF_Debugger;
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using ZendeLin;
using PrideRen;
using BellaTra;
using System.IO;

namespace AlfaDesign;
public class ResourceBundles_TreeManager : DesignTreeManager, ISubTree
{
    /// <summary>
    /// Reports the sub-tree kind this manager handles, which is always ResourceBundle.
    /// </summary>
    public SubTreeType SubTreeType
    {
        get { return SubTreeType.ResourceBundle; }
    }

    /// <summary>
    /// The inherited node collection, captured in the constructor; RescanTree adds the root node to
    /// it.
    /// </summary>
    TreeNodeCollection _Nodes;
    /// <summary>
    /// Set by RescanTree; CmNewBundleGroup and CreateResourceBundleTreeNodes add children under it,
    /// so they need RescanTree to have run.
    /// </summary>
    TreeNode _ResourceBundleRoot;
    private TreeNode _SelectedNode;                 // Used for dealing with context menus

    /// <summary>
    /// Datum becomes the root node's Tag, and FillContextMenu compares Tags against it to recognise
    /// the root; TranslatedDatum supplies the visible text.
    /// </summary>
    AlfaStrValue ResourceBundles = new AlfaStrValue("ResourceBundles", Tr.Translate("Resource Bundles"));
    /// <summary>
    /// Base name handed to GetUniqueName when a new bundle group is created.
    /// </summary>
    String BundleItem = "Bundle";

    /// <summary>
    /// Filled on the first RescanTree; menu and descriptor code use it to turn an Assistant value
    /// into a display name.
    /// </summary>
    private AlfaAssistantManager _astManager;
    private readonly AlfaModelSource _aMS;

    #region ISubTree Members

    public ResourceBundles_TreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree) : base(aMS, aTree)
    {
        _Nodes = this.Nodes;
        _aMS = aMS;
    }

    /// <summary>
    /// Intentionally empty; sets are saved one at a time in OnNodeChanged and the menu handlers
    /// instead.
    /// </summary>
    public void SaveMetaModelChange()
    {
    }

    public override void RescanTree(object aSelObj)
    {
        // Each call adds a new root node to _Nodes and does not remove an earlier one; only the
        // root's children are cleared later.
        _ResourceBundleRoot = _Nodes.Add(ResourceBundles.TranslatedDatum.ToString());
        _ResourceBundleRoot.Tag = ResourceBundles.Datum;
        _ResourceBundleRoot.ImageKey = "ResourceBundles";
        _ResourceBundleRoot.SelectedImageKey = "ResourceBundles";
        _ResourceBundleRoot.StateImageKey = SubTreeType.ResourceBundle.GetEnumName();

        // The ??= assignment fetches the assistant manager only while the field is still null, so
        // later rescans keep the first one.
        _astManager ??= _aMS.ExpandManager.AssistantManager;
        CreateResourceBundleTreeNodes(aSelObj);
    }

    //  Fill the context menu of the tree node(ResourceBundle) at the specific  level
    public bool FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
        // Becomes true for any bundle set or specification item node; the root returns early and
        // never gets edit entries.
        bool success = false;

        // Remembered because CmDelete, CmNewBundleSpec and CmUpdateBundleSpec run later from the
        // menu and read this field.
        _SelectedNode = aNode;

        // Root Node
        if (aNode.Tag != null && aNode.Tag.Equals(ResourceBundles.Datum))
        {
            cMenu.Add(Tr.Translate("Create New Bundle"), CmNewBundleGroup);
            cMenu.AddSeparator();
            return true;
        }

        // Only plain sets match here; specification sets fall to the next block, so a set node
        // gets entries from just one of the two.
        if (aNode.Tag is ResourceBundleSet aBundleSet && aNode.Tag is not OASResourceBundleSet)
        {
            // Generated resource bundles have an Assistant property, which is normally only set during the save operation.
            // However, in TORLAFEN-15952 we observed a case where some properties, like the Assistant property, were not
            // getting updated correctly according to the different states the resource bundle transitioned through during
            // its use. To support a fallback scenario to recover from detection of an invalid state for Generated resource
            // bundles (i.e. having a resource bundle which has no Assistant property which is required for those resource
            // bundles) we support the discovery of that state and allows the user to brute force recreate the resource
            // bundle using the proper Assistant, updating the resource's description and switching it back to
            // LibraryBundle (so that it can be again used as a 'manual' resource bundle - so that new content can then
            // be added). (See TorlafenAssistantManager:IsBundleSetValidForUpdate for validation verbiage).
            if (!string.IsNullOrWhiteSpace(aBundleSet.Assistant) && aBundleSet.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
            {
                string displayName = _astManager.GetDisplayName(aBundleSet.Assistant);
                cMenu.Add(string.Format(Tr.Translate("Create using {0}"), displayName), CmNewBundleSpec);
            }

            cMenu.AddSeparator();
            success = true;
        }

        // Resource Bundle Specification
        if (aNode.Tag is OASResourceBundleSet aBundleSetOAS)
        {
            // The following logic allows an 'update' to been done on a GenResourceBundles (see explanation above).
            if (!string.IsNullOrWhiteSpace(aBundleSetOAS.Assistant) && aBundleSetOAS.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
            {
                string displayName = _astManager.GetDisplayName(aBundleSetOAS.Assistant);
                cMenu.Add(string.Format(Tr.Translate("Update using {0}"), displayName), CmUpdateBundleSpec);
            }
            cMenu.AddSeparator();
            success = true;
        }
        // Item nodes report success, but AddEditContextMenus then adds nothing for them, because
        // every CanCreate check rejects OASResourceBundle.
        if (aNode.Tag is OASResourceBundle)
        {
            success = true;
        }
        if (success)
        {
            AddEditContextMenus(cMenu, aNode);
        }
        return success;
    }

    /// <summary>
    /// Cut, like copy, is offered only for specification sets, the one type CmCopy serialises.
    /// </summary>
    public override bool CanCreateCutEntry(TreeNode aNode)
    {
        if (aNode.Tag is OASResourceBundleSet)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool CanCreateCopyEntry(TreeNode aNode)
    {
        if (aNode.Tag is OASResourceBundleSet)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Paste also accepts grid sets; CmPaste replaces the selected set node with the pasted one in
    /// either case.
    /// </summary>
    public override bool CanCreatePasteEntry(TreeNode aNode)
    {
        if (aNode.Tag is OASResourceBundleSet || aNode.Tag is ResourceBundleSetGrid)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Delete is offered for the same two set types as paste.
    /// </summary>
    public override bool CanCreateDeleteEntry(TreeNode aNode)
    {
        if (aNode.Tag is OASResourceBundleSet || aNode.Tag is ResourceBundleSetGrid)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Picks a descriptor by the runtime type of the node's Tag; the root, group nodes and other
    /// Tags leave the grid empty.
    /// </summary>
    public override void SetPropertyGridObject(TreeNode aNode)
    {
        AlfaObjDescriptor descriptor                                      = null;
        if (propGrid == null)
        {
            return;
        }
        // This runs before the null check on aNode.
        propGrid.SelectedObject                                           = null;

        if (aNode == null)
        {
            return;
        }

        switch (aNode.Tag)
        {
            case ResourceBundleSetGrid _:
                descriptor = new ResourceBundles_Descriptor(propGrid, aNode.Tag as ResourceBundleSetGrid, _astManager);
                break;
            case OASResourceBundleSet _:
                descriptor = new ResourceBundles_Descriptor(propGrid, aNode.Tag as OASResourceBundleSet, _astManager);
                break;
            case OASResourceBundle _:
                descriptor = new ResourceBundlesOAS_Descriptor(propGrid, (aNode.Tag as OASResourceBundle)!);
                break;
        }

        if (descriptor == null)
        {
            return;
        }

        propGrid.SelectedObject = descriptor;
        // Subscribes on each new descriptor, so edits to both members and methods reach
        // OnNodeChanged and are saved.
        descriptor.OnMemberChangeEvent += OnNodeChanged;
        descriptor.OnMethodChangeEvent += OnNodeChanged;
    }

    // Event is end of editing
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
        // Reads the currently selected node rather than the sender, relying on that node still
        // being the one the descriptor was built for.
        Object tag = SelectedNode.Tag;
        Boolean change = false;
        ResourceBundleSet rbSet = null;

        switch (tag)
        {
            case OASResourceBundleSet aRBSet:
                rbSet = aRBSet;
                change = true;

                break;
            case OASResourceBundle:
                // An edited item is saved through its parent specification set, so the parent
                // node's Tag is used.
                rbSet = SelectedNode.Parent.Tag as OASResourceBundleSet;
                change = true;

                break;
        }

        // Grid sets are handled after the switch and likewise become the set that is saved.
        if (tag is ResourceBundleSetGrid aRBSetGrid)
        {
            rbSet = aRBSetGrid;
            change = true;
        }

        // Items show their own name, while sets show the set name; for example, changing an item's
        // Name to "Pets" relabels only that item's node to "Pets".
        string newNodeText = tag is OASResourceBundle aRBItem ? aRBItem.Name : rbSet?.Name;
        if (rbSet != null && string.Equals(e.Property.Name, "Name", System.StringComparison.OrdinalIgnoreCase) && !string.Equals(SelectedNode.Text, newNodeText))
        {
            SelectedNode.Text = newNodeText;
        }

        if (change)
        {
            // Marks the set dirty and updates its technical info before it is written to the
            // database.
            rbSet!.Changed = true;
            rbSet.TechInfo.ChangeTechInfo();
            SaveResourceBundle(rbSet);
        }
    }

    #endregion

    #region contextmenu functions

    /// <summary>
    /// Cut copies the selected set to the clipboard and then deletes it.
    /// </summary>
    internal void CmCut(AlfaUniEntry anEntry)
    {
        CmCopy(anEntry);
        CmDelete(anEntry);
    }

    internal void CmDelete(AlfaUniEntry anEntry)
    {
        // The as-cast yields null when the Tag is not a ResourceBundleSet.
        ResourceBundleSet aBundleSet                    = _SelectedNode.Tag as ResourceBundleSet;
        _aMS.ResourceBundleManager.RemoveObject(aBundleSet);

        SetChanges(null);

        BeginUpdate();
        // Selection moves to the parent before the node is removed; BeginUpdate and EndUpdate hold
        // back repainting around both steps.
        SelectedNode                                    = _SelectedNode.Parent;
        _SelectedNode.Remove();
        EndUpdate();
    }


    internal void CmCopy(AlfaUniEntry anEntry)
    {
        TreeNode SelectedNode = this.SelectedNode;
        if (SelectedNode == null)
        {
            return;
        }

        // Paired with WorkspaceReadFlagReSet at the end, and both run for every Tag, even when
        // nothing gets copied.
        WorkspaceReadFlagSet(SelectedNode.Tag);

        // Only specification sets are written, so for other Tags the clipboard is left unchanged.
        if (SelectedNode.Tag is OASResourceBundleSet aBundleSet)
        {
            MemoryStream mesMemStream                    = new MemoryStream(1024);
            AlfaXmlWriter aWriter                        = new AlfaXmlWriter(mesMemStream, System.Text.Encoding.UTF8);

            aWriter.WriteStartDocument();
            aBundleSet.WriteXml(aWriter);
            aWriter.WriteEndDocument();
            // Flushing and then rewinding the stream to position 0 lets the reader see every
            // written byte from the start.
            aWriter.Flush();

            mesMemStream.Position = 0;
            StreamReader aReader = new StreamReader(mesMemStream, System.Text.Encoding.UTF8);
            string aData = aReader.ReadToEnd();

            aWriter.Close();

            // Passing true asks Windows Forms to keep the data on the clipboard after the
            // application exits.
            Clipboard.SetDataObject(aData, true);
        }

        WorkspaceReadFlagReSet(SelectedNode.Tag);
    }

    internal void CmPaste(AlfaUniEntry anEntry)
    {
        string noObjectMsg = Tr.Translate("No objects found");

        XmlTextReader reader = null;
        // When the clipboard holds nothing usable, reader stays null and the method returns
        // quietly.
        GetClipboardContent(out reader);
        try
        {
            if (reader == null)
            {
                return;
            }

            TreeNode aNode = SelectedNode;

            ResourceBundleSet aBundleSet = null;
            // A set is created at the first OpenAPISpecification element, and from then on every
            // read position is passed to ReadXml; a later element of that name starts a fresh set.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "OpenAPISpecification")
                    {
                        aBundleSet = new OASResourceBundleSet();
                    }
                }
                aBundleSet?.ReadXml(reader);
            }

            // Clipboard XML without an OpenAPISpecification element produces no set and raises the
            // "No objects found" error.
            if (aBundleSet == null)
            {
                throw new AlfaSolutionException(noObjectMsg);
            }

            ResourceBundleSet aParent = null;

            // The paste target must be a specification set or a grid set node; any other selection
            // raises the same error.
            if (SelectedNode.Tag is OASResourceBundleSet aSet)
            {
                aParent = aSet;
            }
            else
            {
                if (SelectedNode.Tag is ResourceBundleSetGrid aNodeGrid)
                {
                    aParent = aNodeGrid;
                }
            }

            if (aParent == null)
            {
                throw new AlfaSolutionException(noObjectMsg);
            }

            // Taking the target's Reference and Name makes the pasted set replace the target
            // instead of adding a new entry.
            aBundleSet.Reference = aParent.Reference;
            aBundleSet.Name = aParent.Name;
            aBundleSet.Changed = true;
            _aMS.ResourceBundleManager.UpdateObject(aBundleSet);

            BeginUpdate();
            // The old node is removed and a new one is built at the end of the parent's children;
            // passing the set as the selection object makes the new node selected.
            TreeNode aParentNode = aNode.Parent;
            aNode.Remove();
            CreateBunldeSetNode(aParentNode, aBundleSet, aBundleSet);
            EndUpdate();

            SetChanges(aBundleSet);
        }
        finally
        {
            // Runs on every path, including both thrown errors.
            reader?.Close();
        }
    }

    /// <summary>
    /// Each edit entry is added only when its CanCreate check accepts this node.
    /// </summary>
    private void AddEditContextMenus(AlfaContextMenu cMenu, TreeNode aNode)
    {
        if (CanCreateCutEntry(aNode)) cMenu.CreateCutItem(CmCut, null);
        if (CanCreateCopyEntry(aNode)) cMenu.CreateCopyItem(CmCopy, null);
        if (CanCreatePasteEntry(aNode)) cMenu.CreatePasteItem(CmPaste, null);
        if (CanCreateDeleteEntry(aNode)) cMenu.CreateDeleteItem(CmDelete, null);
    }

    #endregion

    private void SaveResourceBundle(ResourceBundleSet anResBundleSet)
    {
        _aMS.ResourceBundleManager.SaveIntoDatabase(anResBundleSet);
    }

    /// <summary>
    /// Creates an empty grid set under the root with a unique name built from "Bundle", then
    /// registers it with the manager and saves it at once. The node text is the translated name,
    /// while the set's Name keeps the untranslated one.
    /// </summary>
    void CmNewBundleGroup(AlfaUniEntry anEntry)
    {
        String anewName                                = _aMS.ResourceBundleManager.ResourceBundleSets.GetUniqueName(BundleItem);
        TreeNode tnNewNode                             = _ResourceBundleRoot.Nodes.Add(Tr.Translate(anewName));
        ResourceBundleSetGrid aBundleSet               = new ResourceBundleSetGrid { Name = anewName, Changed = true };
        tnNewNode.Tag                                  = aBundleSet;
        tnNewNode.Name                                 = anewName;
        tnNewNode.ImageKey                             = "ResourceBundle";
        tnNewNode.SelectedImageKey                     = "ResourceBundle";
        tnNewNode.StateImageKey                        = SubTreeType.ResourceBundle.GetEnumName();
        
        if (_aMS.ExpandManager.IsExpand)
        {                                         // When Expansion editing new Nodes will be read&won't saved
            aBundleSet.Accessibility = AlfaAccessibility.ReadWrite;
        }
        
        aBundleSet.TechInfo.ChangeTechInfoAsCreated(false);
        _aMS.ResourceBundleManager.AddObject(aBundleSet);
        SaveResourceBundle(aBundleSet);
    }

    /// <summary>
    /// Swaps the selected specification-type set for a fresh OAS set that copies its name,
    /// assistant, reference, accessibility and comment. It then starts the assistant from the
    /// "Reusable Elements" explorer, which happens even when the Tag does not qualify.
    /// </summary>
    private void CmNewBundleSpec(AlfaUniEntry anEntry)
    {
        if (_SelectedNode == null)
        {
            return;
        }

        if (_SelectedNode.Tag is ResourceBundleSet aBundleSet && aBundleSet.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
        {
            OASResourceBundleSet aOASResSetNew = (OASResourceBundleSet)_aMS.ResourceBundleManager.CreateBundleSet("OpenAPISpecification");
            aOASResSetNew.Name = aBundleSet.Name;
            aOASResSetNew.ResBundleType = ResourceBundleTypes.OpenAPISpecification;
            aOASResSetNew.Assistant = aBundleSet.Assistant;
            aOASResSetNew.Reference = aBundleSet.Reference;
            aOASResSetNew.Changed = true;
            aOASResSetNew.Accessibility = aBundleSet.Accessibility;
            aOASResSetNew.Comment = aBundleSet.Comment;

            // Only the Tag is replaced; the node's text and children stay as they were until the
            // next rescan.
            _SelectedNode.Tag = aOASResSetNew;

            _aMS.ResourceBundleManager.UpdateObject(aOASResSetNew);
        }
        FindDesignExplorer("Reusable Elements").CmStartAssistant(null);
    }

    /// <summary>
    /// Starts the assistant only for specification-type sets and leaves the set itself untouched.
    /// </summary>
    private void CmUpdateBundleSpec(AlfaUniEntry anEntry)
    {
        if (_SelectedNode == null)
        {
            return;
        }

        if (_SelectedNode.Tag is ResourceBundleSet aBundleSet && aBundleSet.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
        {
            FindDesignExplorer("Reusable Elements").CmStartAssistant(null);
        }
    }

    //  Fill tree structure for resource bundle sets
    private void CreateResourceBundleTreeNodes(object aSelObj)
    {
        // Clears the children and sorts the set list so nodes are added in sorted order.
        _ResourceBundleRoot.Nodes.Clear();
        _aMS.ResourceBundleManager.ResourceBundleSets.Sort();

        // For grouped bundles
        // One dictionary, ignoring case, serves all groups. Each group gets one node, created the
        // first time a bundle of that group is met; a group name that differs only in case from
        // one already filled is skipped, as its bundles are already under that node.
        Dictionary<string, TreeNode> dtGroupNodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
        // For each group, every set is scanned, and sets whose Group matches it while ignoring
        // case are placed under that group's node.
        ms.ResourceBundleManager.ResourceBundleSets.GetAllGroups().ForEach(strGrp =>
        {
            if (dtGroupNodes.ContainsKey(strGrp))
            {
                return;
            }

            _aMS.ResourceBundleManager.ResourceBundleSets.ForEach(itmResBundle =>
            {
                // Sets with a blank Group are skipped here and placed later, directly under the
                // root.
                if (string.IsNullOrWhiteSpace(itmResBundle.Group) || !string.Equals(itmResBundle.Group, strGrp, System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                TreeNode tnParentNode;
                // The dictionary ignores case, so "Api" and "API" share one node, which is
                // labelled with whichever spelling is met first.
                if (!dtGroupNodes.ContainsKey(itmResBundle.Group))
                {
                    tnParentNode = _ResourceBundleRoot.Nodes.Add(itmResBundle.Group);
                    tnParentNode.StateImageKey = SubTreeType.ResourceBundle.GetEnumName();
                    dtGroupNodes.Add(itmResBundle.Group, tnParentNode);
                }
                else
                {
                    tnParentNode = dtGroupNodes[itmResBundle.Group];
                    tnParentNode.StateImageKey = SubTreeType.ResourceBundle.GetEnumName();
                }

                CreateBunldeSetNode(tnParentNode, aSelObj, itmResBundle);
            });
        });

        // For ungrouped bundles
        _aMS.ResourceBundleManager.ResourceBundleSets.ForEach(itmResBundle =>
        {
            // Second pass: only sets with no group, added at root level after all the group nodes.
            if (!string.IsNullOrWhiteSpace(itmResBundle.Group))
            {
                return;
            }
            CreateBunldeSetNode(_ResourceBundleRoot, aSelObj, itmResBundle);
        });
    }

    /// <summary>
    /// In light mode, hidden sets get no node. An OAS set of specification type gets a set node
    /// plus item children, a grid set gets a single node, and any other set gets none.
    /// </summary>
    private void CreateBunldeSetNode(TreeNode tnParent, object aSelObj, ResourceBundleSet itmResBundle)
    {
        //  Check here IsDesignLightMode, don't show invisible packages the user has no access to
        if (IsDesignLightMode && itmResBundle.Visibility == QuanoLix.Visibility.Hidden)
        {
            return;
        }

        if (itmResBundle.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
        {
            if (itmResBundle is OASResourceBundleSet aSet)
            { 
                CreateOASResBundleNode(tnParent, aSelObj, aSet );
                return;
            }
        }

        if (itmResBundle is ResourceBundleSetGrid aSetGrid)
        {
            CreateResBundleGrid(tnParent, aSelObj, aSetGrid );
        }
    }

    private TreeNode CreateResBundleGrid(TreeNode anParentTreeNode, object sSelObj, ResourceBundleSet aBundleSet)
    {
        TreeNode tnEntry                               = anParentTreeNode.Nodes.Add(aBundleSet.Name);
        tnEntry.Tag                                    = aBundleSet;
        tnEntry.ImageKey                               = "ResourceBundle";
        tnEntry.SelectedImageKey                       = "ResourceBundle";
        tnEntry.StateImageKey                          = SubTreeType.ResourceBundle.GetEnumName();

        // Any non-null selection object selects each node as it is created, so the last node built
        // ends up selected.
        if (sSelObj != null)
        {
            SelectedNode = tnEntry;
        }

        return tnEntry;
    }

    private void CreateOASResBundleNode(TreeNode anParentTreeNode, object aSelObj, OASResourceBundleSet aBundleSet)
    {
        TreeNode tnEntry = CreateResBundleGrid(anParentTreeNode, aSelObj, aBundleSet);
        // Items become child nodes in list order; a null or empty list adds none.
        CreateOASDetailNode(tnEntry, aSelObj, aBundleSet.ResBundleItems);
    }

    private void CreateOASDetailNode(TreeNode anParenTreeNode, object aSelObj, List<OASResourceBundle> alstBundleSet)
    {
        if (alstBundleSet == null || alstBundleSet.Count <= 0)
        {
            return;
        }

        alstBundleSet.ForEach(itm =>
        {
            TreeNode tnDetailEntry       = anParenTreeNode.Nodes.Add(itm.Name);
            tnDetailEntry.Tag            = itm;
            tnDetailEntry.ImageKey       = "BundleItem";
            tnDetailEntry.SelectedImageKey = "BundleItem";
            tnDetailEntry.StateImageKey  = SubTreeType.ResourceBundle.GetEnumName();
        });
    }
}
