/*
 * Builds and maintains the resource-bundle branch of a designer's explorer tree, keeping it in
 * step with the model's ResourceBundleManager. RescanTreeResBundle creates the branch root and
 * fetches the assistant manager, so it must run before the members that read _ResourceBundleRoot
 * or _astManager. It then rebuilds the nodes, putting grouped bundles under group nodes and
 * ungrouped ones directly under the root. Selecting a node puts a descriptor on the property grid,
 * and that descriptor's change events come back to OnNodeChanged, which saves the bundle and
 * rebuilds the tree after a Group edit. The menu, copy, paste, delete and new-bundle commands act
 * on the designer's selected node, whose Tag holds the bundle object.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using PrideRen;
using PrideRen.Expand;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;

namespace ZendeLin
{
    public class ResourceBundleDesigner
    {
        public const string ModuleName = "ResourceBundleDesigner";
        /// <summary>
        /// Base name passed to GetUniqueName when CmNewBundleGroup creates a bundle.
        /// </summary>
        private string BundleItem = "Bundle";
        /// <summary>
        /// Its Datum becomes the Tag of the branch root, and FillContextMenu compares against it to
        /// recognise the root node.
        /// </summary>
        private AlfaStrValue ResourceBundles = new AlfaStrValue("ResourceBundles", Tr.Translate("Resource Bundles"));

        /// <summary>
        /// Null until RescanTreeResBundle runs; each rescan replaces it with a newly created node.
        /// </summary>
        private AlfaExplNode _ResourceBundleRoot = null;
        /// <summary>
        /// Set by FindPreviousNode during a delete, to the node that should take focus once the
        /// selected bundle is gone.
        /// </summary>
        public AlfaExplNode PreviousNode { get; set; }

        private AlfaAEMFDesigner _baseDesigner;

        /// <summary>
        /// Fetched lazily on the first rescan and reused afterwards; it supplies the assistant
        /// display names shown in the context menu.
        /// </summary>
        private AlfaAssistantManager _astManager;

        public ResourceBundleDesigner(AlfaView aView, AlfaAEMFDesigner anObjAEMFDesigner, AlfaControl aControl)           
        {
            _baseDesigner = anObjAEMFDesigner;
        }

        public void RescanTreeResBundle(object aSelObj)
        {
            // Any exception is logged and not rethrown, so a failure can leave the branch partly
            // built.
            try
            {
                _ResourceBundleRoot = _baseDesigner.Explorer.rootNode.CreateNode(Tr.Translate("Resource Bundles")) as AlfaExplNode;
                _ResourceBundleRoot.HasMenu = true;
                _ResourceBundleRoot.Tag = ResourceBundles.Datum;
                _ResourceBundleRoot.Picture = "ResourceBundles.png";
                _ResourceBundleRoot.IsExpanded = true;

                if (_astManager == null)
                {
                    _astManager = _baseDesigner.ModelSource.ExpandManager.AssistantManager;
                }

                // aSelObj is passed down unchanged; when it is null, every bundle gets a new node.
                CreateResourceBundleTreeNodes(aSelObj);
            }
            catch (Exception E)
            {
                LogHelper.WriteDebug(LogSubjects.Internal, E.Message, E);
            }
        }

        public void SetPropertyGridObject(AlfaExplNode aNode)
        {
            AlfaObjDescriptor oAlfaObjDescriptor = null;
            // Get the propertygrid object we use to show the descriptor in:
            if ((_baseDesigner.Grid == null) || (aNode == null))
            {
                return;
            }

            // The checks are not chained with else, so when a Tag matches several types the last
            // matching check decides the descriptor. Sets share ResourceBundles_Descriptor, and
            // single bundle items get their own descriptor without the assistant manager.
            if (aNode.Tag is ResourceBundleSetGrid)
            {
               
                oAlfaObjDescriptor = new ResourceBundles_Descriptor(_baseDesigner.Grid, aNode.Tag as ResourceBundleSetGrid, _astManager);
            }

            if (aNode.Tag is OASResourceBundleSet)
            {
                oAlfaObjDescriptor = new ResourceBundles_Descriptor(_baseDesigner.Grid, aNode.Tag as OASResourceBundleSet, _astManager);
            }

            if (aNode.Tag is OASResourceBundle)
            {
                oAlfaObjDescriptor = new ResourceBundlesOAS_Descriptor(_baseDesigner.Grid, aNode.Tag as OASResourceBundle);
            }

            // Root and group nodes match none of the checks, so the grid keeps its previous
            // object. Each selection subscribes a new descriptor to OnNodeChanged.
            if (oAlfaObjDescriptor != null)
            {
                _baseDesigner.Grid.SelectedObject = oAlfaObjDescriptor;
                oAlfaObjDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                oAlfaObjDescriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // The edited object is read from the designer's current selection, not from the
            // sender, so the node being edited must still be selected when the event fires.
            object currentResourceBundles = _baseDesigner.SelectedNode.Tag;
            AlfaExplNode selectedNode = _baseDesigner.SelectedNode;
            bool layoutChanged = false;

            ResourceBundleSet resourceBundles = null;

            if (currentResourceBundles is OASResourceBundleSet)
            {
                resourceBundles = currentResourceBundles as OASResourceBundleSet;
                layoutChanged = true;
            }

            if (currentResourceBundles is OASResourceBundle)
            {
                // A single bundle item has no set of its own, so the set is taken from the Tag of
                // its parent tree node.
                resourceBundles = _baseDesigner.SelectedNode.Parent.Tag as OASResourceBundleSet;
                layoutChanged = true;
            }

            if (currentResourceBundles is ResourceBundleSetGrid)
            {
                resourceBundles = currentResourceBundles as ResourceBundleSetGrid;
                layoutChanged = true;
            }

            // Only a Name edit updates the node text. The comparison is case-sensitive, so a
            // rename that changes only letter case still refreshes the text.
            if (resourceBundles != null
               && string.Equals(e.Property.Name, "Name", StringComparison.OrdinalIgnoreCase)
               && !string.Equals(_baseDesigner.SelectedNode.Text, resourceBundles.Name))
                _baseDesigner.SelectedNode.Text = resourceBundles.Name;

            // For any of the three bundle tag types, the set is flagged Changed and its tech info
            // is updated before it is written to the database.
            if (layoutChanged)
            {
                if (resourceBundles != null)
                {
                    resourceBundles.Changed = true;
                }


                resourceBundles?.TechInfo.ChangeTechInfo();
                SaveResourceBundle(resourceBundles);

                // After a Group edit, the tree is rebuilt so that the bundle moves under its new
                // group node.
                if (string.Equals(e.Property.Name, "Group", StringComparison.OrdinalIgnoreCase))
                    GroupCreated(selectedNode, resourceBundles);
            }
        }

        /// <summary>
        /// Returns true when the menu has entries for the node. The root gets only "Create New
        /// Bundle". Sets and bundle items also get the edit entries, and every other node, such as
        /// a group, returns false.
        /// </summary>
        public bool FillContextMenu(WebDesignerMenu cMenu, AlfaExplNode aNode)
        {
            bool CanAddObject = false;

            string mnuItemTxt = "CmStartAssistant";

            if (aNode.Tag.Equals(ResourceBundles.Datum))
            {
                cMenu.AddItem(Tr.Translate("Create New Bundle"), "CmNewBundleGroup");
                cMenu.AddSeparator();

                return true;
            }

            ResourceBundleSet bundle = aNode.Tag as ResourceBundleSet;

            // The first branch handles a set that is not yet an OAS set (for example a grid set);
            // it offers "Create using", while the next branch offers "Update using" for an
            // existing OAS set. Both entries send the same command, and both appear only when an
            // assistant is set and the type is OpenAPISpecification.
            if ((bundle != null) && !(aNode.Tag is OASResourceBundleSet))
            {
                if (!string.IsNullOrWhiteSpace(bundle.Assistant)
                   && bundle.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
                {
                    string txtToDisplay = _astManager.GetDisplayName(bundle.Assistant);
                    cMenu.AddItem(string.Format(Tr.Translate("Create using {0}"), txtToDisplay), mnuItemTxt);
                }
                    
                cMenu.AddSeparator();
                CanAddObject = true;
            }

            OASResourceBundleSet set = aNode.Tag as OASResourceBundleSet;
            if (set != null)
            {
                if (!string.IsNullOrWhiteSpace(set.Assistant)
                   && set.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
                {
                    string txtToDisplay = _astManager.GetDisplayName(set.Assistant);
                    cMenu.AddItem(string.Format(Tr.Translate("Update using {0}"), txtToDisplay), mnuItemTxt);
                }

                cMenu.AddSeparator();
                CanAddObject = true;
            }

            if (aNode.Tag is OASResourceBundle)
            {
                CanAddObject = true;
            }

            if (CanAddObject) AddEditContextMenus(cMenu, aNode);

            return CanAddObject;
        }

        /// <summary>
        /// Serialises the selected OAS set to an XML string for the clipboard. The result is an
        /// empty string when nothing is selected or when the selection is not an OAS set.
        /// </summary>
        public string CmCopyResBundle()
        {
            string strResBundle = string.Empty;

            AlfaExplNode oAlfaExplNode = _baseDesigner.SelectedNode;
            if ((oAlfaExplNode == null) || !CanCreateCopyEntry(oAlfaExplNode))
            {
                return strResBundle;
            }

            ResourceBundleSet selBundle = oAlfaExplNode.Tag as OASResourceBundleSet;

            if (selBundle == null)
            {
                return strResBundle;
            }

            MemoryStream stremMemory = new MemoryStream(1024);
            AlfaXmlWriter axmlWriter = null;
            try
            {
                axmlWriter = new AlfaXmlWriter(stremMemory, Encoding.UTF8);
                axmlWriter.WriteStartDocument();

                selBundle.WriteXml(axmlWriter);

                axmlWriter.WriteEndDocument();
                axmlWriter.Flush();

                // Rewinds the stream so that the reader starts at the beginning of the XML the
                // writer just flushed.
                stremMemory.Position = 0;
                strResBundle = new StreamReader(stremMemory, Encoding.UTF8).ReadToEnd();
            }
            finally
            {
                // The writer and the stream are closed even when WriteXml throws.
                if (axmlWriter != null) axmlWriter.Close();
                if (stremMemory != null) stremMemory.Close();
            }
            return strResBundle;
        }

        public bool CmDeleteResBundle()
        {
            AlfaExplNode selNode = _baseDesigner.SelectedNode;

            // Deletion is allowed for OAS sets and grid sets; bundle items and group nodes return
            // false.
            if (selNode == null || !CanCreateDeleteEntry(selNode))
                return false;

            // Must run before selNode.Remove, because it finds the node and its parent by
            // searching the tree for the selected node's text.
            FindPreviousNode();
            ResourceBundleSet selBundle = _baseDesigner.SelectedNode.Tag as ResourceBundleSet;

            _baseDesigner.ModelSource.ResourceBundleManager.RemoveObject(selBundle);

            selNode.Remove();
            _baseDesigner.SetChanges(null);
            // A group left with no children is removed here. For example, deleting the only bundle
            // in a group makes FindPreviousNode choose the root and then drops the group node.
            RemoveEmptyGroups();
            return true;
        }

        /// <summary>
        /// Returns false only for a null reader or an unsuitable selection. Failures after those
        /// checks are logged, and the method still returns true.
        /// </summary>
        public bool CmPasteResBundle(XmlTextReader reader)
        {
            string strErrorMessage = Tr.Translate("No objects found");
            try
            {
                if (reader == null)
                {
                    return false;
                }
                AlfaExplNode oAlfaExplNode = _baseDesigner.SelectedNode;
                if ((oAlfaExplNode == null) || !CanCreatePasteEntry(oAlfaExplNode))
                {
                    return false;
                }

                // With no resolver set, the reader does not fetch external resources such as DTDs
                // while it parses the pasted XML.
                reader.XmlResolver = null;

                ResourceBundleSet newBundle = null;

                // Each "OpenAPISpecification" element starts a fresh OASResourceBundleSet, and
                // from then on every reader position is passed to ReadXml. If there are several
                // such elements, only the last one is kept.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element
                        && reader.Name == "OpenAPISpecification")
                    {
                        newBundle = new OASResourceBundleSet();
                    }

                    newBundle?.ReadXml(reader);
                }
            
                if (newBundle == null)
                    throw new AlfaSolutionException(strErrorMessage);
              
                ResourceBundleSet selBundle =null;

                OASResourceBundleSet OasSet = _baseDesigner.SelectedNode.Tag as OASResourceBundleSet;
                if (OasSet != null)
                {
                    selBundle = OasSet;
                }
                else 
                {
                    ResourceBundleSetGrid ResGridSet = _baseDesigner.SelectedNode.Tag as ResourceBundleSetGrid;
                    if (ResGridSet != null)
                        selBundle = ResGridSet;
                }

                if (selBundle == null)
                    throw new AlfaSolutionException(strErrorMessage);

                // The pasted content takes over the target's Reference and Name, so UpdateObject
                // replaces the selected bundle instead of adding a new one.
                newBundle.Reference = selBundle.Reference;
                newBundle.Name = selBundle.Name;
                newBundle.Changed = true;
                _baseDesigner.ModelSource.ResourceBundleManager.UpdateObject(newBundle);
                
                AlfaExplNode newParentNode = (AlfaExplNode)oAlfaExplNode.Parent;

                // The selected node is passed as aSelObj, so CreateResBundleGrid reuses and retags
                // that node instead of creating one, and the item children under it are rebuilt.
                CreateBunldeSetNode(newParentNode, oAlfaExplNode, newBundle);

                _baseDesigner.SetChanges(newBundle);
            }
            catch (Exception E)
            {
                LogHelper.WriteDebug(LogSubjects.Internal, E.Message, E);
            }
            return true;
        }
     
        public void CmNewBundleGroup(PresentationEvent ev)
        {
            // Gets a name not yet used by any set, built from the base name in BundleItem.
            string strNodeNewName = _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.GetUniqueName(BundleItem);

            // The node text is the translated name, while the set's Name keeps the untranslated
            // one.
            AlfaExplNode oChildNode = _baseDesigner.SelectedNode.CreateNode(Tr.Translate(strNodeNewName)) as AlfaExplNode;
            ResourceBundleSetGrid oResBundleSet = new ResourceBundleSetGrid { Name = strNodeNewName, Changed = true };

            if (_baseDesigner.IsDesignLightMode)
            {
                oResBundleSet.Accessibility = AlfaAccessibility.ReadOnly;
            }
            oChildNode.Tag = oResBundleSet;
            oChildNode.Picture = "ResourceBundle.png";
            oResBundleSet.TechInfo.ChangeTechInfoAsCreated(false);

            // The set is registered with the manager before it is saved, and the new node then
            // becomes the selection.
            _baseDesigner.ModelSource.ResourceBundleManager.AddObject(oResBundleSet);

            SaveResourceBundle(oResBundleSet);
            
            _baseDesigner.SelectedNode = oChildNode;
            oChildNode.IsExpanded = true;
            oChildNode.HasMenu = true;
        }

        /// <summary>
        /// Before an assistant runs on a grid set of type OpenAPISpecification, replaces it with a
        /// new OAS set from the manager. The new set copies Name, Assistant and Reference, and the
        /// node is retagged so that later commands see the OAS set.
        /// </summary>
        public void UpdateBeforeAssistantLaunch()
        {
            AlfaExplNode selNode = _baseDesigner.SelectedNode;
            if (selNode == null) return;
           
            ResourceBundleSet selBundle = selNode.Tag as ResourceBundleSet;

            if ((selBundle != null)
                && _baseDesigner.SelectedNode.Tag is ResourceBundleSetGrid
                && selBundle.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
            {
                OASResourceBundleSet newOasSet = (OASResourceBundleSet)_baseDesigner.ModelSource.ResourceBundleManager.CreateBundleSet("OpenAPISpecification");

                newOasSet.Name = selBundle.Name;
                newOasSet.ResBundleType = ResourceBundleTypes.OpenAPISpecification;
                newOasSet.Assistant = selBundle.Assistant;
                newOasSet.Reference = selBundle.Reference;
                newOasSet.Changed = true;
                if (_baseDesigner.IsDesignLightMode)
                {
                    newOasSet.Accessibility = AlfaAccessibility.ReadOnly;
                }
                _baseDesigner.SelectedNode.Tag = newOasSet;
                _baseDesigner.ModelSource.ResourceBundleManager.UpdateObject(newOasSet);
            }
        }

        public void UpdateAfterAssistantLaunch(PresentationEvent ev)
        {
            // The assistant writes to the database, so the manager reloads from it before the set
            // is looked up.
            _baseDesigner.ModelSource.ResourceBundleManager.ReadFromDatabase();

            // Looks the set up by the selected node's text, so that text has to match the bundle's
            // name.
            OASResourceBundleSet oasSet = _baseDesigner.ModelSource.ResourceBundleManager.GetResourceBundleInfo(_baseDesigner.SelectedNode.Text) as OASResourceBundleSet;
            // Rebuilds the item nodes under the selected node. If the set has no items, the
            // existing children are left in place.
            CreateOASDetailNode(_baseDesigner.SelectedNode, null, oasSet.ResBundleItems);
        }

        private void GroupCreated(AlfaExplNode aNode, ResourceBundleSet anParentSet)
        {
            // Rebuilds the whole branch without a selection object, so every node is new and the
            // old node reference is stale. The bundle is then found again by its text.
            CreateResourceBundleTreeNodes(null);
            
            AlfaExplNode foundNode = _ResourceBundleRoot.FindNode(aNode.Text);
            if (foundNode != null)
                _baseDesigner.SelectedNode = foundNode;
            
            _baseDesigner.State.TreeChanged = true;
            _baseDesigner.State.Node = _ResourceBundleRoot;

            if (_baseDesigner.SelectedNode != null)
                _baseDesigner.SelectedNode.EnsureVisible();
          
            _baseDesigner.SetChanges(anParentSet);
        }

        /// <summary>
        /// Cut and copy are offered only for OAS sets. Paste and delete are offered for OAS sets
        /// and grid sets, and bundle items get none of these entries.
        /// </summary>
        private void AddEditContextMenus(WebDesignerMenu cMenu, AlfaExplNode aNode)
        {
            if (CanCreateCutEntry(aNode))
                cMenu.CreateCutItem();

            if (CanCreateCopyEntry(aNode))
                cMenu.CreateCopyItem();

            if (CanCreatePasteEntry(aNode))
                cMenu.CreatePasteItem();

            if (CanCreateDeleteEntry(aNode))
                cMenu.CreateDeleteItem();
        }

        private bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet)
            {
                return true;
            }

            return false;
        }

        private bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet)
            {
                return true;
            }

            return false;
        }

        private bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet 
                || aNode.Tag is ResourceBundleSetGrid)
            {
                return true;
            }

            return false;
        }

        private bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet
                || aNode.Tag is ResourceBundleSetGrid)
            {
                return true;
            }
          
            return false;
        }
              

        private void RemoveEmptyGroups()
        {
            bool layoutChanged = false;

            if (_ResourceBundleRoot == null) return;

            // Iterates backwards so that removing a node does not shift the indexes still to be
            // visited.
            for (var nodeCounter = _ResourceBundleRoot.Nodes.Count-1; nodeCounter >= 0; nodeCounter--)
            {
                AlfaExplNode node = _ResourceBundleRoot.Nodes[nodeCounter];
                // Group nodes are recognised by the string Tag "Group" that
                // CreateResourceBundleTreeNodes assigns.
                if ("Group".Equals(node.Tag))
                {
                    if (node.Nodes == null || node.Nodes.Count == 0)
                    {
                        node.Remove();
                        layoutChanged = true;
                    }
                }
            }

            // If any group was removed, the root becomes the selection and the tree is marked for
            // refresh.
            if (layoutChanged)
            {
                _baseDesigner.State.TreeChanged = layoutChanged;
                _baseDesigner.State.Node = _ResourceBundleRoot;
                _baseDesigner.SelectedNode = _ResourceBundleRoot;

                if (_baseDesigner.SelectedNode != null)
                    _baseDesigner.SelectedNode.EnsureVisible();
            }
        }

        private void FindPreviousNode()
        {
            AlfaExplNode foundNode = _ResourceBundleRoot.FindNode(_baseDesigner.SelectedNode.Text);
            AlfaExplNode parentNode = _ResourceBundleRoot.FindNode(foundNode.Parent.Text);

            // A group whose only child is the bundle being deleted will be removed by
            // RemoveEmptyGroups, so focus moves to the root instead. Otherwise focus moves to the
            // bundle's parent.
            if ("Group".Equals(parentNode.Tag))
            {
                if (parentNode.Nodes == null || parentNode.Nodes.Count == 1)
                {
                    PreviousNode = _ResourceBundleRoot;
                    return;
                }
            }

            PreviousNode = parentNode;
        }

        private void SaveResourceBundle(ResourceBundleSet anResBundleSet)
        {
            _baseDesigner.ModelSource.ResourceBundleManager.SaveIntoDatabase(anResBundleSet);
        }

        /// <summary>
        /// Build the tree with the resource bundles.
        /// </summary>
        private void CreateResourceBundleTreeNodes(object aSelObj)
        {
            // The existing children are cleared first, so nodes are never duplicated across
            // rebuilds.
            _ResourceBundleRoot.ClearNodes();

            // Sorting the manager's list fixes the order in which bundles appear under each
            // parent.
            _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.Sort();

            //go thru all the Groups
            // One dictionary, ignoring case, serves all groups, so each group gets one node no
            // matter how many bundles it has; case-only differences in group names share one node.
            Dictionary<string, AlfaExplNode> dtGroupNodes = new Dictionary<string, AlfaExplNode>(StringComparer.OrdinalIgnoreCase);
            _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.GetAllGroups().ForEach( strGrp=> 
           {
                // A group name seen earlier in a different letter case is skipped here. For
                // example, with groups "Sales" and "sales", the first pass builds one node holding
                // bundles in either case, and the second pass finds the key and returns.
                if (dtGroupNodes.ContainsKey(strGrp))
                    return;

                _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.ForEach(itmResBundle =>
               {

                   if (string.IsNullOrWhiteSpace(itmResBundle.Group) || !string.Equals(itmResBundle.Group, strGrp, StringComparison.OrdinalIgnoreCase))
                       return;

                   AlfaExplNode tnParent = null;
                   if (!dtGroupNodes.ContainsKey(itmResBundle.Group))
                   {
                       // The group node is created by the first matching bundle and takes that
                       // bundle's spelling of the group name as its text.
                       tnParent = _ResourceBundleRoot.CreateNode(itmResBundle.Group) as AlfaExplNode;
                       tnParent.Tag = "Group";
                       tnParent.Picture = "Group";
                       dtGroupNodes.Add(itmResBundle.Group, tnParent);
                   }
                   else
                       tnParent = dtGroupNodes[itmResBundle.Group];

                   CreateBunldeSetNode(tnParent, aSelObj, itmResBundle);
               });
           });

          
            //now query all the Resource Bundles that have no Group (they will be the parent nodes)
            _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.ForEach(itmResBundle =>
            {
                // Ungrouped bundles are added directly under the root, after all the group nodes.
                if (!string.IsNullOrWhiteSpace(itmResBundle.Group))
                   return;

                CreateBunldeSetNode(_ResourceBundleRoot, aSelObj, itmResBundle);
            });
        }

        /// <summary>
        /// In light design mode, hidden bundles get no node. An OpenAPISpecification bundle that is
        /// an OASResourceBundleSet gets a node with item children, a grid set gets a plain node,
        /// and any other set gets no node.
        /// </summary>
        private void CreateBunldeSetNode(AlfaExplNode tnParent, object aSelObj, ResourceBundleSet itmResBundle)
        {
            if (_baseDesigner.IsDesignLightMode && itmResBundle.Visibility == Visibility.Hidden)
            {
                return;
            }
            if (itmResBundle.ResBundleType == ResourceBundleTypes.OpenAPISpecification)
            {
                OASResourceBundleSet oasSet = itmResBundle as OASResourceBundleSet;
                if (oasSet != null)
                {
                   CreateOASResBundleNode(tnParent, aSelObj, oasSet);
                   return;
                }
            }

            ResourceBundleSetGrid oGridSet = itmResBundle as ResourceBundleSetGrid;
            if (oGridSet != null)
            {
                CreateResBundleGrid(tnParent, aSelObj, oGridSet);
            }
        }
        /// <summary>
        /// With no selection object, creates a child named after the bundle. Otherwise the given
        /// node is reused, retagged and selected, and anParentTreeNode is not used.
        /// </summary>
        private AlfaExplNode CreateResBundleGrid(AlfaExplNode anParentTreeNode, object sSelObj, ResourceBundleSet aBundleSet)
        {
            AlfaExplNode oNode = null;
            if (sSelObj == null)
            {
                oNode = anParentTreeNode.CreateNode(aBundleSet.Name) as AlfaExplNode;
            }
            else
            {
                oNode = sSelObj as AlfaExplNode;
            }

            oNode.Tag = aBundleSet;
            oNode.HasMenu = true;
            oNode.Picture = "ResourceBundle.png";            

            if (sSelObj != null)
                _baseDesigner.SelectedNode = oNode;

            return oNode;
        }

        private void CreateOASResBundleNode(AlfaExplNode anParentTreeNode, object aSelObj, OASResourceBundleSet aBundleSet)
        {
            AlfaExplNode oNode = CreateResBundleGrid(anParentTreeNode, aSelObj, aBundleSet);

            CreateOASDetailNode(oNode, aSelObj, aBundleSet.ResBundleItems);

        }

        /// <summary>
        /// A null or empty list returns before clearing, so the existing children stay. Otherwise
        /// the children are replaced with one node per item, each tagged with its OASResourceBundle
        /// so that SetPropertyGridObject and OnNodeChanged recognise it.
        /// </summary>
        private void CreateOASDetailNode(AlfaExplNode anParenTreeNode, object aSelObj, List<OASResourceBundle> alstBundleSet)
        {
            if (alstBundleSet == null || alstBundleSet.Count <= 0)
                return;

            anParenTreeNode.ClearNodes();

            alstBundleSet.ForEach(itm =>
            {
                AlfaExplNode oNode = anParenTreeNode.CreateNode(itm.Name) as AlfaExplNode;
                oNode.Tag = itm;
                oNode.Picture = "BundleItem.png";
            });
        }
    }
}
