using QuanoLix;
using TorlafenCore;
using TorlafenCore.ResourceBundles;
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
    /// <summary>
    /// Designer part for the resource bundle branch of the explorer tree; it builds the nodes,
    /// fills the context menu and property grid, and handles copy, paste, delete and assistant runs
    /// on the model source of the owning designer.
    /// </summary>
    public class ResourceBundleDesigner
    {
        public const string ModuleName = "ResourceBundleDesigner";
        private string BundleItem = "Bundle";
        /// <summary>
        /// Its Datum is the tag of the root node, so FillContextMenu recognises the root by
        /// comparing a node's tag with it.
        /// </summary>
        private TorlafenStrValue ResourceBundles = new TorlafenStrValue("ResourceBundles", Tr.Translate("Resource Bundles"));

        private TorlafenExplNode _ResourceBundleRoot = null;
        public TorlafenExplNode PreviousNode { get; set; }

        private TorlafenAEMFDesigner _baseDesigner;

        private TorlafenAssistantManager _astManager;

        public ResourceBundleDesigner(TorlafenView aView, TorlafenAEMFDesigner anObjAEMFDesigner, TorlafenControl aControl)           
        {
            _baseDesigner = anObjAEMFDesigner;
        }

        public void RescanTreeResBundle(object aSelObj)
        {
            try
            {
                // The root node is created anew on every rescan; all later lookups by node text
                // search below this node.
                _ResourceBundleRoot = _baseDesigner.Explorer.rootNode.CreateNode(Tr.Translate("Resource Bundles")) as TorlafenExplNode;
                _ResourceBundleRoot.HasMenu = true;
                _ResourceBundleRoot.Tag = ResourceBundles.Datum;
                _ResourceBundleRoot.Picture = "ResourceBundles.png";
                _ResourceBundleRoot.IsExpanded = true;

                // The assistant manager is taken once on the first rescan; menus and descriptors
                // built before a rescan get null.
                if (_astManager == null)
                {
                    _astManager = _baseDesigner.ModelSource.ExpandManager.AssistantManager;
                }

                CreateResourceBundleTreeNodes(aSelObj);
            }
            catch (Exception E)
            {
                LogHelper.WriteDebug(LogSubjects.Technical, E.Message, E);
            }
        }

        public void SetPropertyGridObject(TorlafenExplNode aNode)
        {
            TorlafenObjDescriptor oTorlafenObjDescriptor = null;
            // Get the propertygrid object we use to show the descriptor in:
            if ((_baseDesigner.Grid == null) || (aNode == null))
            {
                return;
            }

            // The checks are not exclusive; when a tag matches more than one, the last matching
            // descriptor is the one shown.
            if (aNode.Tag is ResourceBundleSetGrid)
            {
               
                oTorlafenObjDescriptor = new ResourceBundles_Descriptor(_baseDesigner.Grid, aNode.Tag as ResourceBundleSetGrid, _astManager);
            }

            if (aNode.Tag is OASResourceBundleSet)
            {
                oTorlafenObjDescriptor = new ResourceBundles_Descriptor(_baseDesigner.Grid, aNode.Tag as OASResourceBundleSet, _astManager);
            }

            if (aNode.Tag is OASResourceBundle)
            {
                oTorlafenObjDescriptor = new ResourceBundlesOAS_Descriptor(_baseDesigner.Grid, aNode.Tag as OASResourceBundle);
            }

            if (oTorlafenObjDescriptor != null)
            {
                _baseDesigner.Grid.SelectedObject = oTorlafenObjDescriptor;
                oTorlafenObjDescriptor.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
                oTorlafenObjDescriptor.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            }
        }

        public void OnNodeChanged(object sender, TorlafenDEventArgs e)
        {
            // Works on the currently selected node, not the sender, so the grid must still show
            // the selected node's object.
            object currentResourceBundles = _baseDesigner.SelectedNode.Tag;
            TorlafenExplNode selectedNode = _baseDesigner.SelectedNode;
            bool layoutChanged = false;

            ResourceBundleSet resourceBundles = null;

            if (currentResourceBundles is OASResourceBundleSet)
            {
                resourceBundles = currentResourceBundles as OASResourceBundleSet;
                layoutChanged = true;
            }

            if (currentResourceBundles is OASResourceBundle)
            {
                // A single OAS item has no set of its own; the change marks and saves the parent
                // set held by the parent node.
                resourceBundles = _baseDesigner.SelectedNode.Parent.Tag as OASResourceBundleSet;
                layoutChanged = true;
            }

            if (currentResourceBundles is ResourceBundleSetGrid)
            {
                resourceBundles = currentResourceBundles as ResourceBundleSetGrid;
                layoutChanged = true;
            }

            // The node text follows a Name change only when it differs, so the tree is not touched
            // when the name is unchanged.
            if (resourceBundles != null
               && string.Equals(e.Property.Name, "Name", StringComparison.OrdinalIgnoreCase)
               && !string.Equals(_baseDesigner.SelectedNode.Text, resourceBundles.Name))
                _baseDesigner.SelectedNode.Text = resourceBundles.Name;

            if (layoutChanged)
            {
                if (resourceBundles != null)
                {
                    resourceBundles.Changed = true;
                }


                // Runs only when one of the three known tag types matched; for other tags nothing
                // is marked, saved or regrouped.
                resourceBundles?.TechInfo.ChangeTechInfo();
                SaveResourceBundle(resourceBundles);

                // A Group change moves the bundle under another group node, so the whole tree is
                // rebuilt instead of editing the node in place.
                if (string.Equals(e.Property.Name, "Group", StringComparison.OrdinalIgnoreCase))
                    GroupCreated(selectedNode, resourceBundles);
            }
        }

        public bool FillContextMenu(WebDesignerMenu cMenu, TorlafenExplNode aNode)
        {
            bool CanAddObject = false;

            string mnuItemTxt = "CmStartAssistant";

            // The root carries the shared Datum string as its tag, so it only offers to create a
            // new bundle and has no edit entries.
            if (aNode.Tag.Equals(ResourceBundles.Datum))
            {
                cMenu.AddItem(Tr.Translate("Create New Bundle"), "CmNewBundleGroup");
                cMenu.AddSeparator();

                return true;
            }

            ResourceBundleSet bundle = aNode.Tag as ResourceBundleSet;

            // Plain bundle sets that are not yet OAS sets offer "Create", while OAS sets below
            // offer "Update"; both start the same assistant command.
            if ((bundle != null) && !(aNode.Tag is OASResourceBundleSet))
            {
                if (!string.IsNullOrWhiteSpace(bundle.Assistant)
                   && bundle.ResBundleType == ResourceBundleTypes.OAS)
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
                   && set.ResBundleType == ResourceBundleTypes.OAS)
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

            // Cut, copy, paste and delete entries are added only for node types handled by this
            // designer.
            if (CanAddObject) AddEditContextMenus(cMenu, aNode);

            return CanAddObject;
        }

        public string CmCopyResBundle()
        {
            string strResBundle = string.Empty;

            TorlafenExplNode oTorlafenExplNode = _baseDesigner.SelectedNode;
            if ((oTorlafenExplNode == null) || !CanCreateCopyEntry(oTorlafenExplNode))
            {
                return strResBundle;
            }

            // Only OAS sets can be copied; a grid set gives an empty string, the same as when
            // there is no selection.
            ResourceBundleSet selBundle = oTorlafenExplNode.Tag as OASResourceBundleSet;

            if (selBundle == null)
            {
                return strResBundle;
            }

            MemoryStream stremMemory = new MemoryStream(1024);
            TorlafenXmlWriter axmlWriter = null;
            try
            {
                axmlWriter = new TorlafenXmlWriter(stremMemory, Encoding.UTF8);
                axmlWriter.WriteStartDocument();

                selBundle.WriteXml(axmlWriter);

                axmlWriter.WriteEndDocument();
                axmlWriter.Flush();

                // The writer is flushed before rewinding so the whole document is in the stream
                // when it is read back as UTF-8 text.
                stremMemory.Position = 0;
                strResBundle = new StreamReader(stremMemory, Encoding.UTF8).ReadToEnd();
            }
            finally
            {
                if (axmlWriter != null) axmlWriter.Close();
                if (stremMemory != null) stremMemory.Close();
            }
            return strResBundle;
        }

        public bool CmDeleteResBundle()
        {
            TorlafenExplNode selNode = _baseDesigner.SelectedNode;

            if (selNode == null || !CanCreateDeleteEntry(selNode))
                return false;

            // The fallback node must be found while the selected node is still in the tree,
            // because FindPreviousNode searches by its text.
            FindPreviousNode();
            ResourceBundleSet selBundle = _baseDesigner.SelectedNode.Tag as ResourceBundleSet;

            _baseDesigner.ModelSource.ResourceBundleManager.RemoveObject(selBundle);

            selNode.Remove();
            _baseDesigner.SetChanges(null);
            // Deleting the last bundle of a group leaves an empty group node, which is removed
            // here.
            RemoveEmptyGroups();
            return true;
        }

        public bool CmPasteResBundle(XmlTextReader reader)
        {
            string strErrorMessage = Tr.Translate("No objects found");
            try
            {
                if (reader == null)
                {
                    return false;
                }
                TorlafenExplNode oTorlafenExplNode = _baseDesigner.SelectedNode;
                if ((oTorlafenExplNode == null) || !CanCreatePasteEntry(oTorlafenExplNode))
                {
                    return false;
                }

                // External entities and DTDs in pasted XML are not resolved.
                reader.XmlResolver = null;

                ResourceBundleSet newBundle = null;

                // Reading goes on to the end; a later OpenAPISpecification element starts a new
                // set, so only the last one is kept.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element
                        && reader.Name == "OpenAPISpecification")
                    {
                        newBundle = new OASResourceBundleSet();
                    }

                    newBundle?.ReadXml(reader);
                }
            
                // Both errors are thrown inside the try and only logged, so the method still
                // returns true.
                if (newBundle == null)
                    throw new TorlafenSolutionException(strErrorMessage);
              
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
                    throw new TorlafenSolutionException(strErrorMessage);

                // The pasted set replaces the selected one: it takes that set's reference and
                // name, so the update hits the same stored entry.
                newBundle.Reference = selBundle.Reference;
                newBundle.Name = selBundle.Name;
                newBundle.Changed = true;
                _baseDesigner.ModelSource.ResourceBundleManager.UpdateObject(newBundle);
                
                TorlafenExplNode newParentNode = (TorlafenExplNode)oTorlafenExplNode.Parent;

                // A node for the pasted set is added under the parent, with the selected node
                // passed as the one to reuse, so the set is not shown twice.
                CreateBunldeSetNode(newParentNode, oTorlafenExplNode, newBundle);

                _baseDesigner.SetChanges(newBundle);
            }
            catch (Exception E)
            {
                LogHelper.WriteDebug(LogSubjects.Technical, E.Message, E);
            }
            return true;
        }
     
        public void CmNewBundleGroup(PresentationEvent ev)
        {
            // A unique name based on "Bundle" keeps the node text distinct, which the text-based
            // node lookups rely on.
            string strNodeNewName = _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.GetUniqueName(BundleItem);

            TorlafenExplNode oChildNode = _baseDesigner.SelectedNode.CreateNode(Tr.Translate(strNodeNewName)) as TorlafenExplNode;
            ResourceBundleSetGrid oResBundleSet = new ResourceBundleSetGrid { Name = strNodeNewName, Changed = true };

            // In light design mode new bundles are created read-only.
            if (_baseDesigner.IsDesignLightMode)
            {
                oResBundleSet.Accessibility = TorlafenAccessibility.ReadOnly;
            }
            oChildNode.Tag = oResBundleSet;
            oChildNode.Picture = "ResourceBundle.png";
            // The set is given creation info, added to the manager and saved at once, so it exists
            // in the database before any edit.
            oResBundleSet.TechInfo.ChangeTechInfoAsCreated(false);

            _baseDesigner.ModelSource.ResourceBundleManager.AddObject(oResBundleSet);

            SaveResourceBundle(oResBundleSet);
            
            _baseDesigner.SelectedNode = oChildNode;
            oChildNode.IsExpanded = true;
            oChildNode.HasMenu = true;
        }

        public void UpdateBeforeAssistantLaunch()
        {
            TorlafenExplNode selNode = _baseDesigner.SelectedNode;
            if (selNode == null) return;
           
            ResourceBundleSet selBundle = selNode.Tag as ResourceBundleSet;

            // A grid set with OAS type is turned into a real OAS set before the assistant runs,
            // keeping name, assistant and reference, so the assistant fills an object of the right
            // class.
            if ((selBundle != null)
                && _baseDesigner.SelectedNode.Tag is ResourceBundleSetGrid
                && selBundle.ResBundleType == ResourceBundleTypes.OAS)
            {
                OASResourceBundleSet newOasSet = (OASResourceBundleSet)_baseDesigner.ModelSource.ResourceBundleManager.CreateBundleSet("OpenAPISpecification");

                newOasSet.Name = selBundle.Name;
                newOasSet.ResBundleType = ResourceBundleTypes.OAS;
                newOasSet.Assistant = selBundle.Assistant;
                newOasSet.Reference = selBundle.Reference;
                newOasSet.Changed = true;
                if (_baseDesigner.IsDesignLightMode)
                {
                    newOasSet.Accessibility = TorlafenAccessibility.ReadOnly;
                }
                _baseDesigner.SelectedNode.Tag = newOasSet;
                _baseDesigner.ModelSource.ResourceBundleManager.UpdateObject(newOasSet);
            }
        }

        public void UpdateAfterAssistantLaunch(PresentationEvent ev)
        {
            // The assistant writes to the database, so the manager reloads before the set is
            // looked up by the selected node's text.
            _baseDesigner.ModelSource.ResourceBundleManager.ReadFromDatabase();

            OASResourceBundleSet oasSet = _baseDesigner.ModelSource.ResourceBundleManager.GetResourceBundleInfo(_baseDesigner.SelectedNode.Text) as OASResourceBundleSet;
            // The lookup is by name; if no OAS set has that name, oasSet is null and this line
            // throws.
            CreateOASDetailNode(_baseDesigner.SelectedNode, null, oasSet.ResBundleItems);
        }

        private void GroupCreated(TorlafenExplNode aNode, ResourceBundleSet anParentSet)
        {
            // Rebuilds every node, so earlier node references are stale; the moved node is found
            // again by its text.
            CreateResourceBundleTreeNodes(null);
            
            TorlafenExplNode foundNode = _ResourceBundleRoot.FindNode(aNode.Text);
            if (foundNode != null)
                _baseDesigner.SelectedNode = foundNode;
            
            _baseDesigner.State.TreeChanged = true;
            _baseDesigner.State.Node = _ResourceBundleRoot;

            if (_baseDesigner.SelectedNode != null)
                _baseDesigner.SelectedNode.EnsureVisible();
          
            _baseDesigner.SetChanges(anParentSet);
        }

        private void AddEditContextMenus(WebDesignerMenu cMenu, TorlafenExplNode aNode)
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

        private bool CanCreateCutEntry(TorlafenExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet)
            {
                return true;
            }

            return false;
        }

        private bool CanCreateCopyEntry(TorlafenExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet)
            {
                return true;
            }

            return false;
        }

        private bool CanCreatePasteEntry(TorlafenExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet 
                || aNode.Tag is ResourceBundleSetGrid)
            {
                return true;
            }

            return false;
        }

        private bool CanCreateDeleteEntry(TorlafenExplNode aNode)
        {
            if (aNode.Tag is OASResourceBundleSet
                || aNode.Tag is ResourceBundleSetGrid)
            {
                return true;
            }
          
            return false;
        }
              

        /// <summary>
        /// Walks backwards because removing a node shifts the indexes of the nodes after it.
        /// </summary>
        private void RemoveEmptyGroups()
        {
            bool layoutChanged = false;

            if (_ResourceBundleRoot == null) return;

            for (var nodeCounter = _ResourceBundleRoot.Nodes.Count-1; nodeCounter >= 0; nodeCounter--)
            {
                TorlafenExplNode node = _ResourceBundleRoot.Nodes[nodeCounter];
                // Group nodes are the only ones tagged with the plain string "Group".
                if ("Group".Equals(node.Tag))
                {
                    if (node.Nodes == null || node.Nodes.Count == 0)
                    {
                        node.Remove();
                        layoutChanged = true;
                    }
                }
            }

            if (layoutChanged)
            {
                _baseDesigner.State.TreeChanged = layoutChanged;
                _baseDesigner.State.Node = _ResourceBundleRoot;
                _baseDesigner.SelectedNode = _ResourceBundleRoot;

                if (_baseDesigner.SelectedNode != null)
                    _baseDesigner.SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Picks the node to select after a delete: the parent, or the root when the parent is a
        /// group whose only child is being deleted.
        /// </summary>
        private void FindPreviousNode()
        {
            // Looks up by text and throws when no node has that text; with equal names the first
            // match is used.
            TorlafenExplNode foundNode = _ResourceBundleRoot.FindNode(_baseDesigner.SelectedNode.Text);
            TorlafenExplNode parentNode = _ResourceBundleRoot.FindNode(foundNode.Parent.Text);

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
            // Clears and rebuilds all nodes from the sorted bundle list: grouped bundles first,
            // each under its group node, then ungrouped ones under the root.
            _ResourceBundleRoot.ClearNodes();

            _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.Sort();

            //go thru all the Groups
            _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.GetAllGroups().ForEach( strGrp=> 
           {

                // The dictionary is made per group, so each group gets one node no matter how many
                // bundles it has; case-only differences in group names share one node.
                Dictionary<string, TorlafenExplNode> dtGroupNodes = new Dictionary<string, TorlafenExplNode>();
                _baseDesigner.ModelSource.ResourceBundleManager.ResourceBundleSets.ForEach(itmResBundle =>
               {

                   if (string.IsNullOrWhiteSpace(itmResBundle.Group) || !string.Equals(itmResBundle.Group, strGrp, StringComparison.OrdinalIgnoreCase))
                       return;

                   TorlafenExplNode tnParent = null;
                   if (!dtGroupNodes.ContainsKey(itmResBundle.Group))
                   {
                       tnParent = _ResourceBundleRoot.CreateNode(itmResBundle.Group) as TorlafenExplNode;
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
                if (!string.IsNullOrWhiteSpace(itmResBundle.Group))
                   return;

                CreateBunldeSetNode(_ResourceBundleRoot, aSelObj, itmResBundle);
            });
        }

        private void CreateBunldeSetNode(TorlafenExplNode tnParent, object aSelObj, ResourceBundleSet itmResBundle)
        {
            // Advanced bundles are hidden in light design mode, so they get no node and cannot be
            // selected there.
            if (_baseDesigner.IsDesignLightMode && itmResBundle.Visibility == Visibility.Advanced)
            {
                return;
            }
            // An OAS-typed bundle that is not an OAS set instance falls through and is shown as a
            // grid set.
            if (itmResBundle.ResBundleType == ResourceBundleTypes.OAS)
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
        private TorlafenExplNode CreateResBundleGrid(TorlafenExplNode anParentTreeNode, object sSelObj, ResourceBundleSet aBundleSet)
        {
            TorlafenExplNode oNode = null;
            // With no selection object a new child is created; otherwise the given node is reused,
            // retagged and selected.
            if (sSelObj == null)
            {
                oNode = anParentTreeNode.CreateNode(aBundleSet.Name) as TorlafenExplNode;
            }
            else
            {
                oNode = sSelObj as TorlafenExplNode;
            }

            oNode.Tag = aBundleSet;
            oNode.HasMenu = true;
            oNode.Picture = "ResourceBundle.png";            

            if (sSelObj != null)
                _baseDesigner.SelectedNode = oNode;

            return oNode;
        }

        private void CreateOASResBundleNode(TorlafenExplNode anParentTreeNode, object aSelObj, OASResourceBundleSet aBundleSet)
        {
            TorlafenExplNode oNode = CreateResBundleGrid(anParentTreeNode, aSelObj, aBundleSet);

            CreateOASDetailNode(oNode, aSelObj, aBundleSet.ResBundleItems);

        }

        private void CreateOASDetailNode(TorlafenExplNode anParenTreeNode, object aSelObj, List<OASResourceBundle> alstBundleSet)
        {
            // An empty or null item list leaves the node's children untouched instead of clearing
            // them.
            if (alstBundleSet == null || alstBundleSet.Count <= 0)
                return;

            anParenTreeNode.ClearNodes();

            alstBundleSet.ForEach(itm =>
            {
                TorlafenExplNode oNode = anParenTreeNode.CreateNode(itm.Name) as TorlafenExplNode;
                oNode.Tag = itm;
                oNode.Picture = "BundleItem.png";
            });
        }
    }
}
