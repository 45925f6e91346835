/*
 * Shows publication definitions in a designer tree and turns tree, property-grid and context-menu
 * actions into changes on the publication manager's model. Each publication node holds its nested
 * entries, per-entry mapping folders and one templates folder, while group folders sit directly
 * under a single root. Helper folders carry fixed string tags instead of model objects, so node
 * kinds are told apart by tag type or by comparing tag strings. Grid edits come back through
 * OnNodeChanged, which patches only the affected nodes and marks the owning publication changed.
 * Clipboard operations move XML text, and template previews use temporary document files tracked
 * by template guid and deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using QuanoLix;
using AlfaCore.AlfaBinaryExport;
using AlfaCore;
using BellaTra;
using PrideRen;
using PrideRen.PowerPoint;
using ZendeLin;

namespace AlfaDesign
{
    /// <summary>
    /// Manages the events of the dev. layout pubs included inside the Alfa
    /// control.
    /// </summary>
    public class PublicationDesignTreeManager : DesignTreeManager
    {
        bool bInExpand = false;
        /// <summary>
        /// The one top node created by RescanTree. Group folders and ungrouped publications are its
        /// direct children, and many handlers find out whether the selection is the root by
        /// comparing the node against this reference, because its string tag matches none of the
        /// folder tags.
        /// </summary>
        TreeNode publicationsRoot = null;
        // stores pair names - physical file names
        AlfaNameValueCollection tmpWordFileNames = null;
        /// <summary>
        /// Taken from the model source once in the constructor. Adding, removing, merging, naming
        /// and saving publications all go through this manager, so the tree is only a view over its
        /// Publications list.
        /// </summary>
        AlfaPublicationManager publicationManager = null;

        /// <summary>
        /// These three readonly strings are used as Tag values of synthetic folder nodes. Tag
        /// lookups compare references, so a folder is only found by GetTreeNodeByTag when its Tag
        /// holds this same field value, which every folder created here does.
        /// </summary>
        readonly string templateNodeTag = "TEMPLATES_NODE";
        readonly string mappingsNodeTag = "MAPPINGS_NODE";
        readonly string publicationGroupNodeTag = "PUBLICATION_GROUP_NODE";
        /// <summary>
        /// Created on demand through the HtmlControl property, which recreates it after disposal.
        /// Its Tag holds the template info currently shown, which lets VisualizeTemplate skip a
        /// reload and lets CmReloadTemplate tell whether the shown template has changed.
        /// </summary>
        AlfaHtmlWordControl htmlControl = null;
        /// <summary>
        /// One instance per manager. It is handed to every mapping descriptor and is used to save
        /// presentation templates to disk and to reload them, so all of these share its state.
        /// </summary>
        AsposeSlideManager slideManager = null;


        /// <summary>
        /// The publication manager, the temp-file map and the slide manager are created or captured
        /// once here and survive every RescanTree, so temp files tracked before a rebuild are still
        /// deleted on Dispose.
        /// </summary>
        public PublicationDesignTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree) : base(aMS, aTree)
        {
            bInExpand       = IsDesignLightMode;
            publicationManager = aMS.PublicationManager;
            tmpWordFileNames= new AlfaNameValueCollection();
            slideManager    = new AsposeSlideManager();
        }

        /// <summary>
        /// Writes all publications to the database, unless a guard below skips the save. Nothing in
        /// the tree is rebuilt afterwards.
        /// </summary>
        public override void SaveMetaModel()
        {
            // With a remote design, an open Surveys explorer and pending class-view changes, the
            // method returns silently and nothing is saved.
            if (IsRemoteDesign && FindDesignExplorer("Surveys") != null && IsClassViewChanged())
                return;

            // An open in-memory transaction must be ended first. Answering yes rolls it back
            // (false is passed to EndInMemoryTransaction) and the save continues; answering no
            // aborts the save.
            if (MS.GetActiveTransaction() != null)
            {
                if (AlfaGui.ShowWarningYesNo("Transaction is open!\r\nRollback transaction?"))
                    MS.EndInMemoryTransaction(false);
                else
                    return;
            }
            // The current cursor is kept and put back after the database write, with a wait cursor
            // shown meanwhile.
            Cursor c = Cursor;
            Cursor = Cursors.WaitCursor;
            if (publicationManager != null)
                publicationManager.SaveIntoDatabase(false);
            Cursor = c;
        }
        #region MarkChangedObject
        /// <summary>
        /// After the base bookkeeping, reports and publication definitions get their Changed flag
        /// set and their tech info stamped. Any other object, including the null passed by the
        /// merge handlers, only reaches the base call.
        /// </summary>
        public override void SetChanges(object anObj)
        {
            base.SetChanges(anObj);
            if (anObj is AlfaReportBase)
            {
                ((AlfaReportBase)anObj).Changed = true;
                ((AlfaReportBase)anObj).TechInfo.ChangeTechInfo();
            }
            else if (anObj is AlfaPublicationDef)
            {
                ((AlfaPublicationDef)anObj).Changed = true;
                ((AlfaPublicationDef)anObj).TechInfo.ChangeTechInfo();
            }
        }
        #endregion
        #region TreeManipulation
        /// <summary>
        /// Rebuilds the whole tree and reselects aSelObj by reference. With no object given, a
        /// stored selection (set by CmSetStateToActive) wins over the current node's tag, and the
        /// stored value is cleared so it is used only once.
        /// </summary>
        public override void RescanTree(object aSelObj)
        {
            try
            {
                if (aSelObj == null)
                {
                    if (storedSelObj != null)
                        aSelObj = storedSelObj;
                    else if (SelectedNode != null)
                        aSelObj = SelectedNode.Tag;
                    storedSelObj = null;
                }

                // Errors from this rebuild are collected in the errors list instead of being
                // shown, so a failed rebuild leaves a partial tree and a message in errors.
                errors.Clear();
                Cursor c = Cursor;
                Cursor = Cursors.WaitCursor;
                // BeginUpdate is matched by EndUpdate in the finally block, so tree painting
                // resumes even when building throws.
                BeginUpdate();
                Nodes.Clear();
                // The root's tag is the plain string "Publications". It matches none of the three
                // folder tags, so IsNodeTemplatesFolder, IsNodeMappingsFolder and
                // IsNodePublicationGroupFolder all return false for it.
                publicationsRoot = Nodes.Add(Tr.Translate("Publications"));
                publicationsRoot.Tag = "Publications";
                publicationsRoot.ImageKey = GROUP;
                CreatePublicationsTree(publicationManager.Publications, aSelObj);
                publicationsRoot.Expand();
                Cursor = c;
            }
            catch(Exception e)
            {
                errors.Add(e.Message);
            }
            finally
            {
                EndUpdate();
                // The finally block ends with the default cursor in every case, after the saved
                // cursor may already have been put back on success.
                Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Sorts the publication list in place, adds sorted group folders, then places each
        /// publication under the folder whose text equals its Group, or under the root when the
        /// group is empty or has no folder. Every caller passes publicationManager.Publications,
        /// the same list that is sorted here.
        /// </summary>
        private void CreatePublicationsTree(AlfaPublicationDefArray publications, object aSelObj)
        {
            // The root may already hold nodes, because OnNodeChanged and the merge handlers call
            // this on an existing tree, so its children are cleared before rebuilding.
            if (publicationsRoot.Nodes != null)
                publicationsRoot.Nodes.Clear();

            publicationManager.Publications.Sort();

            AlfaStrArray groups = publicationManager.GetPublicationGroups();
            groups.Sort();
            BuildPublicationGroupsNodes(groups);

            for (int i = 0; i < publications.Count; i++)
            {
                AlfaPublicationDef pubDef = publications[i];
                // Non-developers never see hidden publications. They are skipped entirely, so no
                // node exists for them and tag lookups for them return null.
                if (!ms.ExpandManager.IsDeveloper && pubDef.Visibility == Visibility.Hidden)
                    continue;

                // get groups' node
                TreeNode pubNode = publicationsRoot;
                // GetPublicationGroupNode matches on folder text, so a publication whose Group
                // names no existing folder falls back to the root.
                TreeNode groupNode = GetPublicationGroupNode(pubDef.Group);
                if (groupNode != null)
                    pubNode = groupNode;

                TreeNode node = CreatePublicationNode(pubNode, pubDef, aSelObj);
            }
            
        }

        /// <summary>
        /// Appends a templates folder as the last child of the given node. Its text is set directly
        /// and its tag is templateNodeTag, which is what IsNodeTemplatesFolder checks.
        /// </summary>
        private TreeNode CreateTemplatesNode(TreeNode aParentNode)
        {
            TreeNode node = new TreeNode(Tr.Translate("Publication Templates"));
            node.ImageKey = "Folder_Closed";
            node.SelectedImageKey = "Folder_Open";
            node.Tag = templateNodeTag;
            aParentNode.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Creates the node for one publication and fills its whole subtree, selecting whichever
        /// node's tag is aSelObj.
        /// </summary>
        internal TreeNode CreatePublicationNode(TreeNode aParentNode, AlfaPublicationDef aPublication, object aSelObj)
        {
            TreeNode node = CreateTreeNode(aParentNode, aPublication, aSelObj);
            BuildPublicationNode(node, aPublication, aSelObj);
            return node;
        }

        /// <summary>
        /// Children are added in a fixed order: every top-level entry with its own subtree, then
        /// one templates folder listing the publication's templates. It does not clear aNode, so
        /// callers rebuilding an existing node clear it first.
        /// </summary>
        private void BuildPublicationNode(TreeNode aNode, AlfaPublicationDef aPublication, object aSelObj)
        {
            for (int i = 0; i < aPublication.Nodes.Count; i++)
            {
                AlfaPublicationEntry pubEntry = aPublication.Nodes[i];
                CreatePublicationEntryNode(aNode, pubEntry, aSelObj);
            }

            TreeNode tplNode = CreateTemplatesNode(aNode);
            AlfaPublicationTemplateInfoArray tmpltInfoArray = aPublication.Templates;
            for (int i = 0; i < tmpltInfoArray.Count; i++)
            {
                AlfaPublicationTemplateInfo tmpltInfo = tmpltInfoArray[i];
                CreateTreeNode(tplNode, tmpltInfo, aSelObj);
            }
        }
        private TreeNode CreatePublicationEntryNode(TreeNode aParentNode, AlfaPublicationEntry aPubEntry, object aSelObj)
        {
            TreeNode node = CreateTreeNode(aParentNode, aPubEntry, aSelObj);
            BuildPublicationEntryNode(node, aPubEntry, aSelObj);
            return node;
        }
        /// <summary>
        /// Clears the node before rebuilding so it can refresh an existing entry node. Child
        /// entries are added recursively, then one mappings folder when the publication's document
        /// type is PowerPoint (even with no mappings) or when the entry has a template.
        /// </summary>
        private void BuildPublicationEntryNode(TreeNode aNode, AlfaPublicationEntry aPubEntry, object aSelObj)
        {
            aNode.Nodes.Clear();
            for (int i = 0; i < aPubEntry.Nodes.Count; i++)
            {
                AlfaPublicationEntry pubEntry = aPubEntry.Nodes[i];
                CreatePublicationEntryNode(aNode, pubEntry, aSelObj);
            }

            // Both branches build the same folder. For example, a PowerPoint entry without a
            // template still gets an empty mappings folder, while an entry of any other type
            // without a template gets none.
            if (aPubEntry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
            {
                TreeNode mapNode = CreateMappingsNode(aNode, aPubEntry, aSelObj);
            }
            else if (aPubEntry.HasTemplate)
            {
                TreeNode mapNode = CreateMappingsNode(aNode, aPubEntry, aSelObj);
            }
           
        }

        /// <summary>
        /// Looks only at direct children and returns the first mappings folder, or null when the
        /// entry has none.
        /// </summary>
        private TreeNode GetMappingsNode(TreeNode anEntryNode)
        {
            TreeNode res = null;
            for (int a = 0; a < anEntryNode.Nodes.Count; a++)
            {
                TreeNode anode = anEntryNode.Nodes[a];
                if (IsNodeMappingsFolder(anode))
                {
                    res = anode;
                    break;
                }

                
            }
            return res;
        }
        /// <summary>
        /// The folder is created through CreateTreeNode with the string tag, so SetNodeProperties
        /// first sets its text to the tag string. The text is then replaced with the translated
        /// caption.
        /// </summary>
        private TreeNode CreateMappingsNode(TreeNode aParentNode, AlfaPublicationEntry anEntry, object aSelObj)
        {
            TreeNode parentNode = CreateTreeNode(aParentNode, mappingsNodeTag, aSelObj);
            parentNode.Text = Tr.Translate("Mappings");

            BuildMappingsNode(parentNode, anEntry.Mappings, aSelObj);
            return parentNode;
        }

        /// <summary>
        /// Clears the node and adds one node per mapping, recursing into each mapping's own Nodes,
        /// so nested mappings appear under their parent mapping. A null array leaves an empty
        /// folder. The node whose tag is aSelObj gets selected, which add and paste use to select
        /// the new mapping.
        /// </summary>
        private void BuildMappingsNode(TreeNode aNode, AlfaMappingInfoArray anArray, object aSelObj)
        {
            aNode.Nodes.Clear();
            if(anArray != null)
            {
                for(int a=0; a<anArray.Count; a++)
                {
                    var childNode = CreateTreeNode(aNode, anArray[a], aSelObj);
                    if (anArray[a].Nodes != null && anArray[a].Nodes.Count > 0)
                        BuildMappingsNode(childNode, anArray[a].Nodes, aSelObj);
                }
            }
        }

        /// <summary>
        /// Picks the image key by tag type: a publication's image depends on its state, and the
        /// other model types have fixed keys. Folder nodes with string tags get an empty key. The
        /// text always becomes Tag.ToString(), so folder captions must be set after this call.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode)
        {
            string imgKey = string.Empty;
            switch (aNode.Tag)
            {
                case AlfaPublicationDef pubdef:
                    imgKey = GetPublicationStateNodeImageKey(pubdef.State);
                    break;
                case AlfaPublicationEntry pubEntry:
                    imgKey = "PublicationEntry";
                    break;
                case AlfaPublicationTemplateInfo templInfo:
                    imgKey = "WordTemplate";
                    break;
                case AlfaMappingInfo mInfo:
                    imgKey = "PublicationMapping";
                    break;

            }
            aNode.Text = aNode.Tag.ToString();
            SetNodeImageKey(aNode, imgKey);
            SetRepositoryNodeImage(aNode);
        }

        /// <summary>
        /// Every model node in this tree is created here. aSelObj is compared with the tag using
        /// object ==, which is reference equality, so an equal but distinct object does not select
        /// the node. For example, CmAddPublicationEntry passes the new entry as both tag and
        /// aSelObj, so the new node is selected and scrolled into view.
        /// </summary>
        private TreeNode CreateTreeNode(TreeNode aParentNode, object aNodeTag, object aSelObj)
        {
            TreeNode node = new TreeNode(aNodeTag.ToString());
            node.Tag = aNodeTag;
            aParentNode.Nodes.Add(node);

            SetNodeProperties(node);

            if (aSelObj == aNodeTag)
            {
                node.EnsureVisible();
                SelectedNode = node;
            }
            return node;
        }

        /// <summary>
        /// Normal and selected images use the same key, so a node looks the same whether or not it
        /// is selected.
        /// </summary>
        private void SetNodeImageKey(TreeNode aNode, string imgKey)
        {
            aNode.ImageKey = imgKey;
            aNode.SelectedImageKey = imgKey;
        }
        /// <summary>
        /// The array is sorted again here, and each name becomes one flat folder directly under the
        /// root, tagged publicationGroupNodeTag. If a name appeared twice, two folders would be
        /// added and GetPublicationGroupNode would only ever return the first.
        /// </summary>
        private void BuildPublicationGroupsNodes(AlfaStrArray aGroupsArray)
        {
            aGroupsArray.Sort();
            for (int i = 0; i < aGroupsArray.Count; i++)
            {
                string name = aGroupsArray[i];
                TreeNode node = publicationsRoot.Nodes.Add(name);
                node.Tag = publicationGroupNodeTag;
                node.ImageKey = "Folder";
                node.SelectedImageKey = "Folder";
            }            
        }

        /// <summary>
        /// Scans only the root's direct children and returns the first group folder whose text
        /// equals the name, using a case-sensitive comparison. A null or empty name returns null at
        /// once, so callers fall back to the root.
        /// </summary>
        private TreeNode GetPublicationGroupNode(string aGroupName)
        {
            TreeNode ret = null;
            if (!string.IsNullOrEmpty(aGroupName))
            {
                for (int i = 0; i < publicationsRoot.Nodes.Count; i++)
                {
                    TreeNode node = publicationsRoot.Nodes[i];
                    if (IsNodePublicationGroupFolder(node))
                    {
                        string tg = (string)node.Tag;
                        if (node.Text == aGroupName)
                        {
                            ret = node;
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps the three publication states to image keys. Any other state value yields an empty
        /// key.
        /// </summary>
        private string GetPublicationStateNodeImageKey(AlfaReport.States aState)
        {
            string imgKey = string.Empty;
            switch (aState)
            {
                case AlfaReport.States.Active:
                    imgKey = "PublicationDefActive";
                    break;
                case AlfaReport.States.Plan:
                    imgKey = "PublicationDefPlan";
                    break;
                case AlfaReport.States.Retired:
                    imgKey = "PublicationDefRetired";
                    break;
            }
            return imgKey;
        }

        /// <summary>
        /// Refreshes state images after a state change. A publication node gets the key for its
        /// state. For the root it recurses into every direct child, so group folders and the
        /// publications under them are reached. Nodes of other kinds are ignored.
        /// </summary>
        private void SetPublicationImage(TreeNode aNode)
        {
            AlfaPublicationDef pd = null;
            if (aNode.Tag is AlfaPublicationDef)
            {
                pd = aNode.Tag as AlfaPublicationDef;
            }
            else if(IsNodePublicationGroupFolder(aNode))
            {

                TreeNode gNode = GetPublicationGroupNode(aNode.Text);
                if(gNode != null)
                {
                    for (int i = 0; i < gNode.Nodes.Count; i++)
                        SetPublicationImage(aNode.Nodes[i]);
                }
                return;
            }
            else if(aNode == publicationsRoot)
            {
                for (int i = 0; i < publicationsRoot.Nodes.Count; i++)
                    SetPublicationImage(publicationsRoot.Nodes[i]);

                return;
            }

            if (pd == null)
                return;

            string imgKey = GetPublicationStateNodeImageKey(pd.State);
            SetNodeImageKey(aNode, imgKey);
        }
        #endregion
        #region Events
        public override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            if (SelectedNode == null || SelectedNode.Tag == null)
                return;
        }

        /// <summary>
        /// Shows a descriptor for the node's model object in the property grid. Template
        /// descriptors also get the owning publication, and mapping descriptors get the owning
        /// entry plus the shared slide manager; both are found by walking up the tree. Edits made
        /// through any descriptor come back via OnNodeChanged.
        /// </summary>
        public override void SetPropertyGridObject(TreeNode aNode)
        {
            if (this.propGrid == null)
                return;
            if (aNode == null)
                return;
            // The grid is cleared first, so the root, group folders, templates folders and
            // non-qualifying mappings folders show an empty grid instead of the previous object.
            propGrid.SelectedObject = null;
            AlfaObjDescriptor descr = null;
            if (aNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
                descr = new PublicationDefDescriptor(propGrid, pubDef);
            }
            else if (aNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)aNode.Tag;
                descr = new PublicationEntryDescriptor(propGrid, pubEntry);
            }
            else if(aNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo templInfo = (AlfaPublicationTemplateInfo)aNode.Tag;
                AlfaPublicationDef parentPubDef = GetParentPublication(aNode);
                descr = new TemplateInfoDescriptor(this.propGrid, templInfo, parentPubDef);
            }
            else if(aNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo mapInfo = (AlfaMappingInfo)aNode.Tag;
                AlfaPublicationEntry pubEntry = GetParentEntry(aNode);
                MappingInfoDescriptor moDescr = new MappingInfoDescriptor(propGrid, mapInfo, pubEntry);
                moDescr.SlideManager = slideManager;
                descr = moDescr;
            }
            else if(IsNodeMappingsFolder(aNode))
            {
                AlfaPublicationEntry entry = GetParentEntry(aNode);
                // A mappings folder only gets an array descriptor in a PowerPoint publication that
                // already has at least one mapping. GetParentEntry finds an entry here because
                // mappings folders are only ever created under entry nodes.
                if (entry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint && entry.Mappings != null && entry.Mappings.Count > 0)
                {
                    descr = new MappingInfoArrayDescriptor(propGrid, entry);
                }    
            }

            if (descr != null)
            {
                propGrid.SelectedObject = descr;
                // A fresh descriptor is created and subscribed on each call, so every grid edit of
                // the shown object reaches OnNodeChanged.
                descr.OnMemberChangeEvent += OnNodeChanged;
                descr.OnMethodChangeEvent += OnNodeChanged;
            }
        }

        /// <summary>
        /// Reacts to a grid edit by working on the selected node, which is assumed to be the node
        /// the grid shows. It stamps tech info, handles renames, patches only the nodes the changed
        /// field affects, and marks the owning publication changed.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            TreeNode node = SelectedNode;
            if (node == null)
                return;
            object tag = SelectedNode.Tag;
            if (tag is IIxviDexInfo)
                ((IIxviDexInfo)tag).TechInfo.ChangeTechInfo();
            IDefAttributes defObj = node.Tag as IDefAttributes;
            if (defObj != null)
            {
                // When the repository does not allow editing this object, the handler stops here:
                // no rename, no node refresh and no change mark happen.
                if (!IsRepositoryEditable(defObj))
                    return;

                // While the object's Name no longer equals the node text, the rename goes through
                // tree.RenameObject, called with the object and the node's current text.
                if (!defObj.Name.Equals(node.Text))
                    tree.RenameObject(defObj, node.Text);
            }

            if (node.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pubDef = (AlfaPublicationDef)node.Tag;

                // Nodes are only rebuilt when the edit came from the publication descriptor. Other
                // senders just mark the publication changed.
                if (sender is PublicationDefDescriptor)
                {
                    BeginUpdate();

                    AlfaPublicationDef pd = (AlfaPublicationDef)e.Descriptor.BaseObject;
                    // The reports explorer is told about the publication on every descriptor edit,
                    // with the rename flag set only when the Name field changed.
                    UpdatePublicationTreeNodes(pubDef, e.Field.Name.Equals("Name"));
                    if(e.Field.Name == "Name")
                        SetNodeProperties(SelectedNode);
                    // A change to Nodes rebuilds the publication's subtree and reselects the
                    // publication. A change to the field named GROUP rebuilds the whole
                    // publications tree so the node moves to its new group folder, with the
                    // publication reselected.
                    if (e.Field.Name == nameof(AlfaPublicationDef.Nodes))
                    {
                        SelectedNode.Nodes.Clear();
                        BuildPublicationNode(SelectedNode, pubDef, pubDef);
                    }
                    else if(e.Field.Name == GROUP)
                    {
                        publicationsRoot.Nodes.Clear();
                        CreatePublicationsTree(publicationManager.Publications, pubDef);
                    }
                    EndUpdate();

                }                
                SetChanges(pubDef);   
            }
            else if(node.Tag is AlfaPublicationEntry)
            {
                BeginUpdate();
                AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)node.Tag;
                // For non-PowerPoint entries, the mappings folder follows the template. The old
                // folder is removed only if there was an old template name, and a new one is added
                // if the entry now has a template. For example, going from "A" to empty only
                // removes the folder, and going from empty to "B" only adds one.
                if (e.Field.Name == nameof(AlfaPublicationEntry.TemplateName))
                {
                    if (pubEntry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                    {
                        string oldVal = (string)e.OldValue;
                        if (oldVal != pubEntry.TemplateName)
                        {
                            if (!string.IsNullOrEmpty(oldVal))
                            {
                                TreeNode tNode = GetMappingsNode(SelectedNode);
                                if (tNode != null)
                                    SelectedNode.Nodes.Remove(tNode);
                            }
                            if (pubEntry.HasTemplate)
                            {
                                AlfaPublicationTemplateInfo tInfo = publicationManager.GetTemplateByGuid(pubEntry.TemplateGuid);
                                // The entry is passed as aSelObj, but the new folder's tag is a
                                // string, so the selection stays on the entry. Expanding it shows
                                // the new mappings.
                                TreeNode mapNode = CreateMappingsNode(SelectedNode, pubEntry, pubEntry);
                                SelectedNode.Expand();
                            }
                        }
                    }         
                }
                else if (e.Field.Name == nameof(AlfaPublicationEntry.Nodes))
                {
                    // A change to the entry's Nodes rebuilds its whole subtree, including its
                    // mappings folder, and reselects the entry.
                    SelectedNode.Nodes.Clear();
                    BuildPublicationEntryNode(SelectedNode, pubEntry, pubEntry);
                }
                SelectedNode.Text = pubEntry.ToString();
                EndUpdate();
                // Changes are recorded on the owning publication, not on the entry, because
                // SetChanges only sets Changed on reports and publication definitions.
                AlfaPublicationDef pd = GetParentPublication(node);
                SetChanges(pd);
            }
            else if(node.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo templInfo = (AlfaPublicationTemplateInfo)node.Tag;
                SelectedNode.Text = templInfo.Name;
                AlfaPublicationDef pd = GetParentPublication(node);
                SetChanges(pd);
                // The preview is renamed and rescanned only when a preview control exists and the
                // publication is not a PowerPoint one.
                if (this.htmlControl != null && pd.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    HtmlControl.Name = templInfo.Name;
                    designManager.RescanDocument(HtmlControl);
                }    
            }
            else if(node.Tag is AlfaMappingInfo)
            {
                node.Text = node.Tag.ToString();
                AlfaPublicationDef pi = GetParentPublication(node);
                SetChanges(pi);
            }
            else if(IsNodeMappingsFolder(node))
            {
                // Any edit on a mappings folder rebuilds it from the entry's mappings with no
                // selection and marks the entry's top-level publication changed.
                var entry = GetParentEntry(node);
                BuildMappingsNode(node, entry.Mappings, null);
                SetChanges(entry.TopParent);
            }

        }

        /// <summary>
        /// Pushes the publication's state image, and the rename flag, to the manager of the Reports
        /// explorer. It returns silently when no Reports explorer is open.
        /// </summary>
        private void UpdatePublicationTreeNodes(AlfaPublicationDef aPubDef, bool bRenamed)
        {
            string pubDefImageKey = GetPublicationStateNodeImageKey(aPubDef.State);

            AlfaDesignExplorer aExplorer = FindDesignExplorer("Reports");
            if (aExplorer == null)
                return;
            ReportDesignTreeManager rManager = aExplorer.TreeManager as ReportDesignTreeManager;
            rManager.UpdatePublicationTreeNodes(aPubDef, bRenamed, pubDefImageKey);
        }
        #endregion

        #region ContextMenu
        /// <summary>
        /// Only publication definition nodes count as objects of this manager. The root, folders,
        /// entries, templates and mappings all return false.
        /// </summary>
        public override bool IsManagerObject(TreeNode aNode)
        {
            if (aNode == null)
                return false;

            if (aNode.Tag is AlfaPublicationDef)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Builds the menu in a fixed order. A repository menu, when added, replaces everything
        /// else. Otherwise the object-specific entries come first, then Save As for the root,
        /// publications and entries, then the clipboard entries allowed by the CanCreate checks,
        /// and finally navigation and node info. Each clipboard entry also gets an enabler that
        /// decides later whether it is active.
        /// </summary>
        public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
            if (aNode == null)
                return;

            if (AddRepositoryMenu(cMenu, aNode))
                return;

            FillObjectContextMenu(cMenu, aNode);

            AlfaUniEntry entry = null;

            if (aNode == publicationsRoot || aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                cMenu.Add(Tr.Translate("Save As..."), CmSavePublicationAs);
                cMenu.AddSeparator();
            }

            if (CanCreateCutEntry(aNode))
            {
                entry = AlfaMenuManager.CreateCutEntry();
                entry.Handler += CmCut;
                entry.Enabler += CeCut;
                cMenu.AddEntry(entry);
            }
            if (CanCreateCopyEntry(aNode))
            {
                entry = AlfaMenuManager.CreateCopyEntry();
                entry.Handler += CmCopy;
                entry.Enabler += CeCopy;
                cMenu.AddEntry(entry);
            }
            if (CanCreatePasteEntry(aNode))
            {
                entry = AlfaMenuManager.CreatePasteEntry();
                entry.Handler += CmPaste;
                entry.Enabler += CePaste;
                cMenu.AddEntry(entry);
            }

            if (CanCreateDeleteEntry(aNode))
            {
                entry = AlfaMenuManager.CreateDeleteEntry();
                entry.Handler += CmDelete;
                entry.Enabler += CeDelete;
                cMenu.AddEntry(entry);
            }
            AddNavigationMenu(cMenu);
            AddNodeInfoMenu(aNode, cMenu);
        }

        /// <summary>
        /// The entries depend on the kind of the selected node. Entries that would change an Active
        /// publication are still shown, but disabled through their Enabled flag.
        /// </summary>
        public override void FillObjectContextMenu(AlfaContextMenu aMenu, TreeNode aNode)
        {
            AlfaUniEntry entry = null;
            if (SelectedNode == publicationsRoot)
            {
                entry = new AlfaUniEntry("addPublication", Tr.Translate("Add Publication"), null, false);
                entry.Handler += CmAddPublication;
                aMenu.AddEntry(entry);
                aMenu.Add(Tr.Translate("Merge from File..."), CmMergePublicationsFromFile);
                aMenu.Add(Tr.Translate("Replace from File..."), CmReplacePublicationsFromFile);
                aMenu.AddSeparator();

                // The root offers the three state changes, which then apply to every publication
                // under it.
                AddStateManipulatinoEntries(aMenu);
            }
            else if (SelectedNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                aMenu.Add(Tr.Translate("Show Usage..."), tree.CmShowObjectUsage);
                aMenu.AddSeparator();

                // In design light mode, private publications get no state entries.
                if (CanChangeState())
                {
                    AddStateManipulatinoEntries(aMenu);
                }

                entry = new AlfaUniEntry("testPublication", Tr.Translate("Test Publication"), null, false);
                entry.Handler += CmTestPublication;
                entry.Enabler += CeTestPublication;
                aMenu.AddEntry(entry);

                aMenu.AddSeparator();
                entry = new AlfaUniEntry("addPublicationEntry", Tr.Translate("Add Publication Entry"), null, false);
                entry.Handler += CmAddPublicationEntry;
                // New entries cannot be added to an Active publication; the item stays visible but
                // disabled.
                entry.Enabled = pubDef.State != AlfaReport.States.Active;
                aMenu.AddEntry(entry);
                aMenu.AddSeparator();
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                entry = new AlfaUniEntry("addPublicationEntry", Tr.Translate("Add Publication Entry"), null, false);
                entry.Handler += CmAddPublicationEntry;
                entry.Enabled = def.State != AlfaReport.States.Active;
                aMenu.AddEntry(entry);

                // PowerPoint publications map slides to entries, while other types show the
                // entry's assigned template. The two checks are complementary, so each entry node
                // gets exactly one of these items.
                if (def.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("addMapping", Tr.Translate("Add Slide Mapping"), null, false);
                    entry.Handler += CmAddSlideMapping;
                    entry.Enabled = def.State != AlfaReport.States.Active;
                    aMenu.Entries.Add(entry);
                }

                if (def.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("showAssignedTemplate", Tr.Translate("Show Assigned Publication Template"), null, false);
                    entry.Enabler += CeShowAssignedTemplate;
                    entry.Handler += CmShowAssignedTemplate;
                    aMenu.AddEntry(entry);
                }
            }
            else if (IsNodeTemplatesFolder(SelectedNode))
            {
                entry = new AlfaUniEntry("addTemplate", Tr.Translate("Add Publication Template"), null, false);
                entry.Handler += CmAddTemplate;
                aMenu.Entries.Add(entry);
            }
            else if (IsNodeMappingsFolder(SelectedNode))
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                if (def.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("addMapping", Tr.Translate("Add Slide Mapping"), null, false);
                    entry.Handler += CmAddSlideMapping;
                    entry.Enabled = def.State != AlfaReport.States.Active;
                    aMenu.Entries.Add(entry);
                }
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                if (def.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("showBookmarkInTemplate", Tr.Translate("Show Bookmark in Publication Template"), null, false);
                    entry.Handler += CmShowBookmarkInTemplate;
                    aMenu.Entries.Add(entry);
                }
                else
                {
                    AlfaMappingInfo mInfo = SelectedNode.Tag as AlfaMappingInfo;
                    // Only top-level mappings (Parent null) offer Add Slide Mapping, which creates
                    // a child under them. Nested mappings get no such item, so through this menu
                    // mappings nest at most two levels.
                    if (mInfo.Parent == null)
                    {
                        entry = new AlfaUniEntry("addMapping", Tr.Translate("Add Slide Mapping"), null, false);
                        entry.Handler += CmAddSlideMapping;
                        entry.Enabled = def.State != AlfaReport.States.Active;
                        aMenu.Entries.Add(entry);
                    }
                }
            }
            else if (SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                // Showing a preview is offered only for non-PowerPoint templates. Reload and Save
                // to Disk are offered for every template type.
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                if (def.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("showTemplate", Tr.Translate("Show Publication Template"), null, false);
                    entry.Handler += CmShowTemplate;
                    aMenu.AddEntry(entry);
                    aMenu.AddSeparator();
                }
                entry = new AlfaUniEntry("reloadTemplate", Tr.Translate("Reload Publication Template..."), null, false);
                entry.Handler += CmReloadTemplate;
                aMenu.Entries.Add(entry);

                entry = new AlfaUniEntry("saveTemplateToDisk", Tr.Translate("Save Publication Template to Disk..."), null, false);
                entry.Handler += CmSaveTemplateToDisk;
                aMenu.Entries.Add(entry);
                aMenu.AddSeparator();
            }
            else if(IsNodePublicationGroupFolder(SelectedNode))
            {
                // Group folders only offer the state changes, which apply to every publication in
                // the group and in any group folder below it.
                aMenu.AddSeparator();
                AddStateManipulatinoEntries(aMenu);
            }
        }

        /// <summary>
        /// Each state entry is paired with an enabler that disables it when the selected
        /// publication is already in that state.
        /// </summary>
        private void AddStateManipulatinoEntries(AlfaContextMenu aMenu)
        {
            aMenu.AddSeparator();
            aMenu.Add(Tr.Translate("Set Publication State to 'Plan' "), CmSetStateToPlan, CeSetToPlan);
            aMenu.Add(Tr.Translate("Set Publication State to 'Active'"), CmSetStateToActive, CeSetToActive);
            aMenu.Add(Tr.Translate("Set Publication State to 'Retired'"), CmSetStateToRetired, CeSetToRetired);
            aMenu.AddSeparator();
        }

        /// <summary>
        /// Decides whether a Cut item appears at all; CeCut decides later whether it is enabled.
        /// Publications and entries always get one. The root, mappings folders and templates
        /// folders never do. A selected mapping gets one only in a PowerPoint publication, group
        /// folders never do, and any other node, such as a template, does.
        /// </summary>
        public override bool CanCreateCutEntry(TreeNode aNode)
        {
            bool res = false;
            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                res = true;
            }
            else if (aNode == publicationsRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
                res = false;
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                res = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }else if (aNode.Tag is string && ((string)aNode.Tag) == publicationGroupNodeTag)
                res = false;
            else
                res = true;

            return res;
        }

        /// <summary>
        /// Uses the same rules as CanCreateCutEntry to decide whether a Copy item appears.
        /// </summary>
        public override bool CanCreateCopyEntry(TreeNode aNode)
        {
            bool res = false;
            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                res = true;
            }
            else if (aNode == publicationsRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
                res = false;
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                res = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode))
                res = false;
            else
                res = true;

            return res;
        }

        /// <summary>
        /// Uses the same rules as CanCreateCutEntry to decide whether a Delete item appears;
        /// CeDelete enables it later.
        /// </summary>
        public override bool CanCreateDeleteEntry(TreeNode aNode)
        {
            bool res = false;
            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                res = true;
            }
            else if (aNode == publicationsRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
                res = false;
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                res = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode))
                res = false;
            else
                res = true;

            return res;
        }

        /// <summary>
        /// Differs from the cut rules: the root and templates folders do get a Paste item. A
        /// selected mapping gets one only when it is top-level in a PowerPoint publication, and a
        /// mappings folder only in a PowerPoint publication.
        /// </summary>
        public override bool CanCreatePasteEntry(TreeNode aNode)
        {
            bool res = false;
            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                res = true;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo mapInfo = SelectedNode.Tag as AlfaMappingInfo;
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                res = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint && mapInfo.Parent == null;
            }
            else if (IsNodeMappingsFolder(aNode))
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                res = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode))
                res = false;
            else
                res = true;

            return res;
        }

        /// <summary>
        /// True only for the templates folder. Model-object tags fail the string test, and the
        /// root's "Publications" tag fails the comparison.
        /// </summary>
        public bool IsNodeTemplatesFolder(TreeNode aNode)
        {
            return aNode.Tag is string && ((string)aNode.Tag) == templateNodeTag;
        }

        public bool IsNodeMappingsFolder(TreeNode aNode)
        {
            return aNode.Tag is string && ((string)aNode.Tag) == mappingsNodeTag;
        }

        public bool IsNodePublicationGroupFolder(TreeNode aNode)
        {
            return aNode.Tag is string && ((string)aNode.Tag) == publicationGroupNodeTag;
        }

        #region ContextMenuAction
        /// <summary>
        /// Creates the publication through the manager, marks it created, and places it under its
        /// group folder when the manager gave it a group that already has a folder. A new
        /// publication has no entries, so only an empty templates folder is added beneath it. The
        /// new node is then selected and scrolled into view.
        /// </summary>
        protected void CmAddPublication(AlfaUniEntry anEntry)
        {
            BeginUpdate();
            AlfaPublicationDef pubDef = publicationManager.AddPublication();
            
            pubDef.Changed = true;
            pubDef.TechInfo.ChangeTechInfoAsCreated();
            // add to correct locations
            TreeNode parentNode = publicationsRoot;
            TreeNode groupNode = GetPublicationGroupNode(pubDef.Group);
            if (groupNode != null)
                parentNode = groupNode;

            TreeNode aNode = CreateTreeNode(parentNode, pubDef, parentNode);
            TreeNode tplNode = CreateTemplatesNode(aNode);
            EndUpdate();

            SetPropertyGridObject(SelectedNode);
            SetChanges(pubDef);
            tree.SelectedNode = aNode;
            aNode.EnsureVisible();
        }

        /// <summary>
        /// Adds a child entry to the selected publication or entry; both expose Nodes through
        /// IAlfaPublicationNode. The name is made unique, and the parameter name starts as the name
        /// and is then made unique within the top-level publication. Only the bare node is
        /// appended, after any existing children, so for a publication it appears after the
        /// templates folder until the next rebuild.
        /// </summary>
        protected void CmAddPublicationEntry(AlfaUniEntry anEntry)
        {
            BeginUpdate();
            TreeNode publicationNode = SelectedNode;
            IAlfaPublicationNode parentNode = (IAlfaPublicationNode)SelectedNode.Tag;
            AlfaPublicationEntry pubEntry = parentNode.Nodes.Add();
            pubEntry.Name = AlfaRunTimeEnv.ModelSource.PublicationManager.GetUniquePublicationEntryName(pubEntry);
            pubEntry.ParameterName = pubEntry.Name;
            pubEntry.ParameterName = AlfaRunTimeEnv.ModelSource.PublicationManager.GetUniqueParameterName(pubEntry.TopParent  , pubEntry, pubEntry.ParameterName);
            TreeNode node = CreateTreeNode(publicationNode, pubEntry, pubEntry);
            EndUpdate();

            SetPropertyGridObject(SelectedNode);
            SetChanges(pubEntry.TopParent);
        }

        /// <summary>
        /// Loads one or more template files chosen in a multi-select dialog into the owning
        /// publication, using its document type. Each file becomes a template with a unique name
        /// and its own tree node. If one file fails, the error is shown and later files are
        /// skipped, but templates already added stay. A cancelled dialog returns an empty array, so
        /// nothing happens.
        /// </summary>
        protected void CmAddTemplate(AlfaUniEntry anEntry)
        {
            string[] templates = null;
            AlfaPublicationDef parentPubDef = GetParentPublication(SelectedNode);
            if (parentPubDef == null)
                return;

            // Word is the default and is kept for any document type other than the two listed.
            AlfaPublicationDef.DocumentType docType = AlfaPublicationDef.DocumentType.Word;
            switch (parentPubDef.DocType)
            {
                case AlfaPublicationDef.DocumentType.Word:
                {
                    docType = AlfaPublicationDef.DocumentType.Word;
                    break; 
                }
                case AlfaPublicationDef.DocumentType.PowerPoint:
                {
                    docType = AlfaPublicationDef.DocumentType.PowerPoint;
                    break;
                }
            }
            templates = GetTemplatesFromOpenFileDialog(true, docType);

            BeginUpdate();
            // The menu offers this command only on a templates folder, so the selected node is the
            // folder that receives the new nodes.
            TreeNode tplFolder = SelectedNode;
            try
            {
                for (int a = 0; a < templates.Length; a++)
                {
                    AlfaPublicationTemplateInfo tplInfo = AlfaPublicationTemplateInfo.FromFile(ms, templates[a]);
                    tplInfo.DocType = docType;
                    tplInfo.Name = publicationManager.GetUniqueTemplateName(parentPubDef, tplInfo);
                    tplInfo.TechInfo.ChangeTechInfo();
                    parentPubDef.Templates.Add(tplInfo);
                    TreeNode node = CreateTreeNode(tplFolder, tplInfo, tplInfo);
                    SetChanges(parentPubDef);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
            EndUpdate();
        }

        /// <summary>
        /// Adds a slide mapping for PowerPoint publications only. On an entry node, the mapping is
        /// created on the entry and the whole entry node is rebuilt. On a mappings folder, the
        /// folder is rebuilt. On a mapping, a child mapping is created under it. In every case the
        /// new mapping is passed as aSelObj, so its node ends up selected.
        /// </summary>
        protected void CmAddSlideMapping(AlfaUniEntry anEntry)
        {
            AlfaPublicationEntry parentPubEntry = GetParentEntry(SelectedNode);
            if (parentPubEntry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                return;
            AlfaPublicationDef topParent = GetParentPublication(SelectedNode);
            BeginUpdate();
            TreeNode mapNode = SelectedNode;
            try
            {
                if (mapNode.Tag is AlfaPublicationEntry)
                {
                    var newMapInfo = parentPubEntry.CreateNewMapping();
                    BuildPublicationEntryNode(SelectedNode, parentPubEntry, newMapInfo);
                }
                else if (IsNodeMappingsFolder(mapNode))
                {
                    var newMapInfo = parentPubEntry.CreateNewMapping();
                    BuildMappingsNode(mapNode, parentPubEntry.Mappings, newMapInfo);
                }
                else if (mapNode.Tag is AlfaMappingInfo)
                {
                    var map = mapNode.Tag as AlfaMappingInfo;
                    var newMapInfo = map.CreateNewMapping();
                    BuildMappingsNode(mapNode, map.Nodes, newMapInfo);
                }
                SetChanges(topParent);
            }
            catch (Exception wex)
            {
                AlfaGui.ShowError(tree, wex);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Reads an XML file chosen by the user into a fresh meta model and merges its publications
        /// into the current ones, passing false so existing publications are kept. The tree is
        /// rebuilt and the root is selected. Cancelling either the dialog or the confirmation
        /// leaves everything unchanged, and any error is shown as a message.
        /// </summary>
        protected void CmMergePublicationsFromFile(AlfaUniEntry anEntry)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = Tr.Translate("XML Files") + "(*.xml)|*.xml";
                ofd.RestoreDirectory = true;
                ofd.Multiselect = false;

                DialogResult res = ofd.ShowDialog();
                ofd.Dispose();

                if (res != DialogResult.OK)
                    return;
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to merge the publications?")))
                    return;

                AlfaMetaModel txrmm = new AlfaMetaModel();
                // The DTD check runs on the file before it is parsed.
                AlfaMetaModel.CheckXmlDtdProcessing(ofd.FileName);
                txrmm.ReadXml(ofd.FileName);
                publicationManager.MergeContent(txrmm.PublicationManager, false, IsDesignMode);
                // SetChanges receives null, so only the base bookkeeping runs and no single
                // publication is flagged.
                SetChanges(null);
                BeginUpdate();
                CreatePublicationsTree(publicationManager.Publications, null);
                EndUpdate();
                SelectedNode = publicationsRoot;
                SelectedNode.Expand();
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the merge, but passes true to MergeContent after a confirmation that speaks
        /// of replacing all publications. The tree is then rebuilt from the resulting list.
        /// </summary>
        protected void CmReplacePublicationsFromFile(AlfaUniEntry anEntry)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = Tr.Translate("XML Files") + "(*.xml)|*.xml";
                ofd.RestoreDirectory = true;
                ofd.Multiselect = false;

                DialogResult res = ofd.ShowDialog();
                ofd.Dispose();

                if (res != DialogResult.OK)
                    return;
                if(!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace all publications?")))
                    return;

                AlfaMetaModel.CheckXmlDtdProcessing(ofd.FileName);
                AlfaMetaModel txrmm = new AlfaMetaModel();
                txrmm.ReadXml(ofd.FileName);
                publicationManager.MergeContent(txrmm.PublicationManager, true, IsDesignMode);
                SetChanges(null);
                BeginUpdate();
                CreatePublicationsTree(publicationManager.Publications, null);
                EndUpdate();
                SelectedNode = publicationsRoot;
                SelectedNode.Expand();
                SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Showing the assigned template requires an entry with a template in a non-PowerPoint
        /// publication.
        /// </summary>
        protected void CeShowAssignedTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationEntry tInfo = (AlfaPublicationEntry)SelectedNode.Tag;
            anEntry.Enabled = tInfo.HasTemplate && tInfo.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint;
        }

        /// <summary>
        /// Finds the entry that owns the mapping, the template that entry points to by guid, and
        /// shows that template. It then highlights the bookmark whose name equals the mapping's
        /// name, so mapping names are used as bookmark names here.
        /// </summary>
        protected void CmShowBookmarkInTemplate(AlfaUniEntry anEntry)
        {
            AlfaMappingInfo mInf = (AlfaMappingInfo)SelectedNode.Tag;
            AlfaPublicationEntry parentEntry = publicationManager.GetParentEntry(mInf);
            AlfaPublicationTemplateInfo templInfo = publicationManager.GetTemplateByGuid(parentEntry.TemplateGuid);
            VisualizeTemplate(templInfo);
            HtmlControl.SelectBookmark(mInf.Name);
        }

        protected void CmShowTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)SelectedNode.Tag;
            VisualizeTemplate(tInfo);
        }

        protected void CmShowAssignedTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)SelectedNode.Tag;
            AlfaPublicationTemplateInfo tInfo = publicationManager.GetTemplateByGuid(pubEntry.TemplateGuid);
            VisualizeTemplate(tInfo);
        }

        /// <summary>
        /// Shows the template in the preview, loading it only when the preview's Tag is not already
        /// equal to it. A newly created preview has a null Tag and always loads. Errors are shown
        /// rather than thrown, so the cursor is always put back.
        /// </summary>
        private void VisualizeTemplate(AlfaPublicationTemplateInfo tInfo)
        {
            Cursor c = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                bool bLoaded = false;
                if (HtmlControl.Tag != null)
                {
                    var oldTInfo = (AlfaPublicationTemplateInfo)HtmlControl.Tag;
                    if (((object)oldTInfo).Equals(tInfo))
                    {
                        bLoaded = true;
                    }
                }
                if (!bLoaded)
                    LoadTemplateToHtmlControl(tInfo, false);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
            Cursor = c;
        }

        /// <summary>
        /// Creates the preview when it does not exist yet or was disposed. The bookmark-click
        /// handler is attached once per instance, so a recreated control gets exactly one
        /// subscription.
        /// </summary>
        private AlfaHtmlWordControl HtmlControl
        {
            get
            {
                if (htmlControl == null || htmlControl.IsDisposed)
                {
                    htmlControl = new AlfaHtmlWordControl();
                    htmlControl.BookmarkClicked += OnHtmlPrviewBookmarkClicked;
                }
                return htmlControl;
            }
        }

        /// <summary>
        /// Finds the mapping node for a bookmark clicked in the preview, in three stages. First, if
        /// the selected node is a mapping of the previewed template, its siblings are searched.
        /// Next, mappings folders in the selected node's subtree are searched. Last, the mappings
        /// folder of the first entry that uses the template is searched. A match is selected,
        /// scrolled into view and the tree gets focus; with no match nothing changes.
        /// </summary>
        private void OnHtmlPrviewBookmarkClicked(string aBookmarkName)
        {
            TreeNode mapNode = null;

            AlfaPublicationTemplateInfo ptInfo = (AlfaPublicationTemplateInfo)htmlControl.Tag;
            if (SelectedNode.Tag is AlfaMappingInfo)
            {
                var mInfo = (AlfaMappingInfo)SelectedNode.Tag;
                // The mapping's ParentGuid is compared with the previewed template's Guid;
                // PasteInMappings builds mappings from the entry's TemplateGuid.
                if (mInfo.ParentGuid.Equals(ptInfo.Guid))
                {
                    mapNode = GetMappingNodeFromMappingsSubTree(SelectedNode.Parent, aBookmarkName);
                }
            }
            if (mapNode == null)
            {
                mapNode = GetMappingNodeByClickedBookmark(SelectedNode, aBookmarkName);
            }

            if (mapNode == null)
            {
                AlfaPublicationEntryArray entries = publicationManager.GetPublicationEntriesByTemplate(ptInfo);
                if (entries.Count > 0)
                {
                    AlfaPublicationEntry publicationEntry = entries[0];
                    // Only the first entry using the template is searched, even when several
                    // entries share it. The folder is found by reference, because its Tag is the
                    // same mappingsNodeTag field value.
                    TreeNode pubDefNode = GetTreeNodeByTag(publicationEntry);
                    TreeNode mapFolderNode = GetTreeNodeByTag(mappingsNodeTag, pubDefNode.Nodes);
                    if(mapFolderNode != null)
                    {
                        for (int i = 0; i < mapFolderNode.Nodes.Count; i++)
                        {
                            TreeNode aNode = mapFolderNode.Nodes[i];
                            AlfaMappingInfo mInfo = (AlfaMappingInfo)aNode.Tag;
                            if (mInfo.Name.Equals(aBookmarkName))
                            {
                                mapNode = aNode;
                                break;
                            }
                        }
                    }
                }
            }

            if (mapNode != null)
            {
                SelectedNode = mapNode;
                mapNode.EnsureVisible();
                tree.Focus();
            }
        }

        /// <summary>
        /// The path is passed to Process.Start, which opens the file with the handler registered
        /// for its extension.
        /// </summary>
        private void VisualizeTestDocument(string aFilePath, string aWinWordControlCaption)
        {
            System.Diagnostics.Process.Start(aFilePath);
        }

        /// <summary>
        /// Writes a protected copy of the template to a temp file, renders it to HTML in the
        /// preview's temp directory and points the preview at it, recording the template in the
        /// preview's Tag. The preview is added as a new design document unless some preview
        /// document already exists, in which case the design manager is told it changed.
        /// </summary>
        private void LoadTemplateToHtmlControl(AlfaPublicationTemplateInfo tInfo, bool bForceReload)
        {
            bool docFound = false;

            // Any preview control among the open documents counts, not only this manager's
            // instance.
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                if (designManager.Documents[i] is AlfaHtmlWordControl)
                {
                    docFound = true;
                    break;
                }
            }
            // create temp word file
            string filePath = GetTemplateFileDiskPath(tInfo, bForceReload, true);

            using (IWordExporter wordExporter = AlfaWordExportFactory.GetExporter(ms))
            {
                wordExporter.OpenDocument(filePath);
                string tmpHtmlFile = wordExporter.SaveFormattedHtml(htmlControl.TempDirPath);
                HtmlControl.Navigate(tmpHtmlFile);
                HtmlControl.Name = tInfo.Name;
                HtmlControl.Tag = tInfo;
            }

            if (!docFound)
            {
                designManager.AddDocument(HtmlControl);
            }
            else
            {
                designManager.DocumentChanged(HtmlControl);
            }
        }

        /// <summary>
        /// Returns the temp file for a template. It reuses the cached path unless none exists or
        /// bForceReload is set, in which case the bytes are written to a new file. With bMarkFinal,
        /// the file gets read-only protection and is saved under another new name, and the previous
        /// file is deleted. For example, a first call writes T1, saves a protected T2, deletes T1
        /// and leaves T2 in the map; a later call without force reopens T2, saves T3 and deletes
        /// T2.
        /// </summary>
        private string GetTemplateFileDiskPath(AlfaPublicationTemplateInfo tInfo, bool bForceReload, bool bMarkFinal)
        {
            string fPath = tmpWordFileNames[tInfo.Guid];
            if (string.IsNullOrEmpty(fPath) | bForceReload)
            {
                fPath = CreateTempWordFileName(tInfo.Guid);
                File.WriteAllBytes(fPath, tInfo.Content);
            }

            if (bMarkFinal)
            {
                IWordExporter exporter = AlfaWordExportFactory.GetExporter(ms);
                exporter.OpenDocument(fPath);
                // After this, the map entry for the guid points at the protected file, because
                // CreateTempWordFileName records every new name.
                exporter.SetDocumentProtection(ProtectionType.ReadOnly);
                string tmpProtectedFile = CreateTempWordFileName(tInfo.Guid);
                exporter.Save(tmpProtectedFile, WordFormatType.Word2007);
                exporter.Dispose();
                File.Delete(fPath);
                fPath = tmpProtectedFile;
            }

            return fPath;
        }

        /// <summary>
        /// The path is the temp directory, the guid, a timestamp down to ten-thousandths of a
        /// second, and ".docx", joined by plain concatenation, so TmpPhysicalPath must end with a
        /// directory separator. The map entry for the guid is overwritten with the new path each
        /// time.
        /// </summary>
        private string CreateTempWordFileName(string aTemplateGuid)
        {
            string newFilePath = AlfaRunTimeEnv.TmpPhysicalPath + aTemplateGuid + DateTime.Now.ToString("_ddMMyyyy_HHmmssffff") + ".docx";
            tmpWordFileNames[aTemplateGuid] = newFilePath;
            return newFilePath;
        }

        /// <summary>
        /// Testing is disabled while ExpandManager reports changes.
        /// </summary>
        private void CeTestPublication(AlfaUniEntry anEntry)
        {
            anEntry.Enabled = !ms.ExpandManager.Changed;
        }
        /// <summary>
        /// Generates the selected publication in test mode while a verbose log writer on
        /// this.ms.Context captures output into memory. A generation error naming a model object
        /// selects that object's node. The log is shown only when generation succeeded and the log
        /// is not empty. The generated file is then opened and its path recorded, so Dispose
        /// deletes it.
        /// </summary>
        protected void CmTestPublication(AlfaUniEntry anEntry)
        {
            Cursor c = Cursor;
            Cursor = Cursors.WaitCursor;
            AlfaPublicationDef pDef = (AlfaPublicationDef)SelectedNode.Tag;

            AlfaLogWriter lw = new AlfaLogWriter();
            lw.IsVerboseMode = true;
            // This local MemoryStream named ms hides the inherited ms field, so the field is
            // reached as this.ms in this method.
            MemoryStream ms = new MemoryStream(1024);
            lw.Open(ms);
            this.ms.Context.LogWriter = lw;
            bool genEx = false;
            string srcFilePath = string.Empty;
            AlfaPublicationGenerator generator = null;
            try
            {
                generator = new AlfaPublicationGenerator(AlfaRunTimeEnv.ModelSource);
                generator.IsTestMode = true;
                // A null result leaves the path empty, so nothing is opened or recorded
                // afterwards.
                srcFilePath = generator.GeneratePublication(pDef, null, true)?.PhysicalFilePath;
            }
            catch (AlfaPublicationGenerationException ex)
            {
                TreeNode node = GetTreeNodeByTag(ex.Node);
                node.Expand();
                node.EnsureVisible();
                tree.SelectedNode = node;
                AlfaGui.ShowError(ex.Message);
                genEx = true;
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
                genEx = true;
            }
            finally
            {
                generator?.Dispose();
                if (lw != null)
                {
                    // The writer is flushed before the stream is rewound, so all buffered text is
                    // read from position 0. The writer is removed from the context in every case,
                    // error or not.
                    lw.Flush();
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms);
                    string content = sr.ReadToEnd();
                    lw.Close();
                    this.ms.Context.LogWriter = null;
                    if (content != "" && !genEx)
                    {
                        AlfaTextDlg dlg = new AlfaTextDlg();
                        dlg.Content = content;
                        dlg.ShowDialog();
                        dlg.Dispose();
                    }
                }
            }

            Cursor = c;
            if (!string.IsNullOrEmpty(srcFilePath))
            {
                VisualizeTestDocument(srcFilePath, pDef.Name);
                // Each run gets a key with a fresh guid, so test outputs never overwrite the
                // template-guid entries and can all be deleted on Dispose.
                string name = $"TestPublication_{AlfaGuid.New()}_{pDef.Name}";
                tmpWordFileNames.Add(name, srcFilePath);
            }
        }

        /// <summary>
        /// Saves a template's stored bytes to a file the user chooses. PowerPoint templates go
        /// through the slide manager. For other templates the format follows the extension: .doc,
        /// .docx and .dotx choose their formats, .dot stays Dot, and anything else gets ".dot"
        /// appended and is saved as Dot. The comparison is case-sensitive, so "A.DOCX" becomes
        /// "A.DOCX.dot".
        /// </summary>
        protected void CmSaveTemplateToDisk(AlfaUniEntry anEntry)
        {
            AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)SelectedNode.Tag;
            using (SaveFileDialog sf = new SaveFileDialog())
            {
                if(tInfo.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    sf.FileName = string.Format("{0}.pptx", tInfo.Name);
                    sf.Filter = "Microsoft PowerPoint files|*.pptx";
                    sf.OverwritePrompt = true;
                    if(sf.ShowDialog() == DialogResult.OK)
                    {
                        // This local MemoryStream named ms hides the inherited field, which is why
                        // the exporter below is created with this.ms.
                        using (MemoryStream ms = new MemoryStream(tInfo.Content))
                        {
                            slideManager.SavePresentation(ms, sf.FileName);
                        }
                    }
                }
                else
                {
                    sf.FileName = string.Format("{0}.dot", tInfo.Name);
                    sf.Filter = "Microsoft Word files|*.dot;*.doc;*.dotx;*.docx";
                    sf.OverwritePrompt = true;

                    WordFormatType destType = WordFormatType.Dot;
                    if (sf.ShowDialog() == DialogResult.OK)
                    {
                        string filePath = sf.FileName;
                        string ext = System.IO.Path.GetExtension(filePath);
                        if (ext == ".doc")
                        {
                            destType = WordFormatType.Doc;
                        }
                        else if (ext == ".docx")
                        {
                            destType = WordFormatType.Word2007;
                        }
                        else if (ext == ".dotx")
                        {
                            destType = WordFormatType.Dotx;
                        }
                        else if (ext != ".dot")
                        {
                            // try to save like a dot file
                            filePath += ".dot";
                        }

                        using (MemoryStream ms = new MemoryStream(tInfo.Content))
                        {
                            using (IWordExporter exporter = AlfaWordExportFactory.GetExporter(this.ms))
                            {
                                // The stored bytes are always opened as the Doc format, whatever
                                // format is chosen for the output.
                                exporter.OpenDocument(ms, WordFormatType.Doc);
                                exporter.Save(filePath, destType);
                            }
                        }
                    }
                }
                
            }          
            
        }

        /// <summary>
        /// Replaces a template's content from one chosen file of the same document type; cancelling
        /// does nothing. A PowerPoint template is handed to the slide manager and the method
        /// returns early. For other types, each entry using the template reloads its mappings and
        /// gets a rebuilt mappings folder. The preview is refreshed if it shows this template;
        /// otherwise the cached temp file is deleted.
        /// </summary>
        protected void CmReloadTemplate(AlfaUniEntry anEntry)
        {
            TreeNode tmpltNode = SelectedNode;
            AlfaPublicationTemplateInfo tmpltInfo = (AlfaPublicationTemplateInfo)tmpltNode.Tag;
            AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
            AlfaPublicationDef.DocumentType t = tmpltInfo.DocType;
            string[] tmpltPath = GetTemplatesFromOpenFileDialog(false, t);
            if (tmpltPath.Length == 0)
                return;

            Cursor c = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                tmpltInfo.ReloadFromFile(ms, tmpltPath[0]);
                if(parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    slideManager.LoadTemplate(tmpltInfo);
                    SetChanges(parentPub);
                    return;
                }

                // reload entries' mapping
                AlfaPublicationEntryArray pubEntriesArray = publicationManager.GetPublicationEntriesByTemplate(tmpltInfo);
                for(int i=0; i<pubEntriesArray.Count; i++)
                {
                    bool expand = false;
                    AlfaPublicationEntry pubEntry = pubEntriesArray[i];
                    pubEntry.ReloadMapping(ms, tmpltInfo);
                    TreeNode pubEntryNode = GetTreeNodeByTag(pubEntry);
                    TreeNode emptyMapNode = GetMappingsNode(pubEntryNode);
                    if (emptyMapNode != null)
                    {
                        emptyMapNode.Remove();
                        // The old folder is removed and its expansion state is carried over to the
                        // replacement, which is appended as the entry node's last child.
                        expand = emptyMapNode.IsExpanded;
                    }

                    TreeNode mapNode = CreateMappingsNode(pubEntryNode, pubEntry, tmpltInfo);
                    if(expand)
                        mapNode.Expand();
                    SetChanges(pubEntry.TopParent);
                }

                // The preview's Tag is compared by reference with this template object.
                if (htmlControl != null && !htmlControl.IsDisposed && htmlControl.Tag == tmpltInfo)
                {
                    LoadTemplateToHtmlControl(tmpltInfo, true);
                }
                else
                {
                    // free the tmp storage
                    string oldFilePath = tmpWordFileNames[tmpltInfo.Guid];
                    if (!string.IsNullOrEmpty(oldFilePath))
                    {
                        if (File.Exists(oldFilePath))
                            File.Delete(oldFilePath);
                    }

                    tmpWordFileNames.Remove(tmpltInfo.Guid);
                }

                tmpltInfo.TechInfo.ChangeTechInfo();
            }
            finally
            {
                Cursor = c;
            }


        }

        private string[] GetTemplatesFromOpenFileDialog(bool bMultiSelect)
        {
            return GetTemplatesFromOpenFileDialog(bMultiSelect, AlfaPublicationDef.DocumentType.Word);
        }

        /// <summary>
        /// Sets the filter by document type; any other type gets no filter. A cancelled dialog
        /// returns an empty array, so callers can test Length without a null check.
        /// </summary>
        private string[] GetTemplatesFromOpenFileDialog(bool bMultiSelect, AlfaPublicationDef.DocumentType aDocType)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = bMultiSelect;
            switch (aDocType)
            {
                case AlfaPublicationDef.DocumentType.Word:
                {
                    dlg.Filter = "Microsoft Word templates|*.dot;*.dotx";
                    break;
                }
                case AlfaPublicationDef.DocumentType.PowerPoint:
                {
                    dlg.Filter = "Microsoft PowerPoint|*.pptx";
                    break;
                }
            }
            DialogResult res = dlg.ShowDialog(tree);
            dlg.Dispose();
            if (res != DialogResult.OK)
                return new string[] { };
            return dlg.FileNames;
        }

        private void AddStandardMenu(AlfaContextMenu aMenu, bool bSeparator)
        {
            if (bSeparator)
            {
                aMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }

            AlfaUniEntry entry = AlfaMenuManager.CreateCutEntry();
            entry.Handler += CmCut;
            entry.Enabler += CeCut;
            aMenu.AddEntry(entry);

            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += CmCopy;
            entry.Enabler += CeCopy;
            aMenu.AddEntry(entry);

            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += CmPaste;
            entry.Enabler += CePaste;
            aMenu.AddEntry(entry);

            entry = AlfaMenuManager.CreateDeleteEntry();
            entry.Handler += CmDelete;
            entry.Enabler += CeDelete;
            aMenu.AddEntry(entry);
        }

        /// <summary>
        /// Copy runs first, so the clipboard holds the object even when the delete step then asks
        /// for confirmation and the user declines. Deleting a mapping asks no question.
        /// </summary>
        internal void CmCut(AlfaUniEntry anEntry)
        {
            CmCopy(anEntry);
            CmDelete(anEntry);
        }

        /// <summary>
        /// Publications can be cut only when not Active, and a publication node under a mappings
        /// folder leaves Enabled unchanged. Entries and templates are blocked only when their
        /// publication is Active, and are enabled when they have none. Both folder kinds are
        /// disabled, mappings are enabled only in PowerPoint publications, and any other node keeps
        /// its previous Enabled value.
        /// </summary>
        internal void CeCut(AlfaUniEntry entry)
        {
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                if (!IsNodeMappingsFolder(SelectedNode.Parent))
                {
                    entry.Enabled = CanChangePublication(SelectedNode);
                }

            }
            else if (SelectedNode.Tag is AlfaPublicationEntry ||
                SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                if (parentPub != null)
                    entry.Enabled = parentPub.State != AlfaReport.States.Active;
                else
                    entry.Enabled = true;
            }
            else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                entry.Enabled = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
        }


        /// <summary>
        /// Serializes the selected model object into UTF-8 XML in memory, reads it back as a string
        /// and places it on the clipboard; the true argument keeps the data available after the
        /// application exits. Tags that do not implement IAlfaXmlSerializable, such as folder
        /// strings, copy nothing.
        /// </summary>
        internal void CmCopy(AlfaUniEntry anEntry)
        {
            TreeNode copyNode = SelectedNode;
            if (copyNode == null)
                return;
            if (copyNode.Tag is IAlfaXmlSerializable)
            {
                MemoryStream ms = new MemoryStream(1024);
                AlfaXmlWriter xmlw = new AlfaXmlWriter(ms, Encoding.UTF8);
                xmlw.WriteStartDocument();
                ((IAlfaXmlSerializable)copyNode.Tag).WriteXml(xmlw);
                xmlw.WriteEndDocument();
                // The writer must be flushed before the stream is rewound, or the read would miss
                // buffered XML.
                xmlw.Flush();
                ms.Position = 0;
                StreamReader sr = new StreamReader(ms, Encoding.UTF8);
                string content = sr.ReadToEnd();
                xmlw.Close();
                Clipboard.SetDataObject(content, true);
            }
        }

        /// <summary>
        /// Copy does not depend on publication state: entries, templates, the root and group
        /// folders are all enabled. Folders holding mappings or templates are disabled, and
        /// mappings can be copied only in PowerPoint publications.
        /// </summary>
        internal void CeCopy(AlfaUniEntry entry)
        {
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                if (!IsNodeMappingsFolder(SelectedNode.Parent))
                {
                    entry.Enabled = true;
                }
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry || SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = true;
            }
            else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                entry.Enabled = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
                entry.Enabled = true;
        }

        /// <summary>
        /// Reads clipboard text as XML and hands it to the paste helper for the target's kind. Node
        /// kinds are mutually exclusive, so at most one helper runs, and targets such as group
        /// folders or template nodes do nothing. Helpers throw when no fitting element is found,
        /// and that error is shown as a warning.
        /// </summary>
        internal void CmPaste(AlfaUniEntry anEntry)
        {
            TreeNode targetNode = SelectedNode;
            if (targetNode == null)
                return;
            XmlTextReader xmlReader = null;
            try
            {
                IDataObject dao = Clipboard.GetDataObject();
                if (dao.GetDataPresent(DataFormats.UnicodeText))
                {
                    string data = (string)dao.GetData(DataFormats.UnicodeText);
                    StringReader sr = new StringReader(data);
                    xmlReader = new XmlTextReader(sr);
                }
                else if (dao.GetDataPresent(DataFormats.Text))
                {
                    // Text that is only available as plain text is encoded to UTF-8 bytes and read
                    // through a stream.
                    string data = (string)dao.GetData(DataFormats.Text);
                    MemoryStream ms = new MemoryStream(1024);
                    byte[] b = (new UTF8Encoding()).GetBytes(data);
                    ms.Write(b, 0, b.Length);
                    ms.Seek(0, SeekOrigin.Begin);
                    xmlReader = new XmlTextReader(ms);
                }
                else
                    return;
                // DTD processing is prohibited, so clipboard XML with a DTD fails while being read
                // and ends up as a warning.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;

                if (targetNode == publicationsRoot)
                {
                    PasteInPublicationsRoot(xmlReader, targetNode);
                }
                if (targetNode.Tag is AlfaPublicationDef)
                {
                    PasteInPublication(xmlReader, targetNode);
                }
                if (targetNode.Tag is AlfaPublicationEntry)
                {
                    PasteInPublicationEntry(xmlReader, targetNode);
                }
                if (IsNodeTemplatesFolder(targetNode))
                {
                    PasteInTemplates(xmlReader, targetNode);
                }
                if (IsNodeMappingsFolder(targetNode))
                {
                    PasteInMappings(xmlReader, targetNode);
                }
                if(targetNode.Tag is AlfaMappingInfo)
                {
                    PasteInMapInfo(xmlReader, targetNode);
                }
            }
            catch (Exception wex)
            {
                AlfaGui.ShowWarning(wex.Message);
            }
            finally
            {
                xmlReader?.Close();
            }
        }


        /// <summary>
        /// Every Template element in the clipboard XML becomes a new template of the owning
        /// publication, so several pasted templates are all added. The name is made unique before
        /// CreateCopy, and the copy is what gets stored. The node is placed by finding the
        /// publication node under the root and then its templates folder by tag.
        /// </summary>
        private void PasteInTemplates(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool bPasted = false;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                    {
                        if (xmlReader.Name == "Template")
                        {
                            AlfaPublicationTemplateInfo tInfo = new AlfaPublicationTemplateInfo();
                            tInfo.ReadXml(xmlReader);
                            tInfo.Name = publicationManager.GetUniqueTemplateName(pubDef, tInfo);

                            tInfo = tInfo.CreateCopy();
                            pubDef.Templates.Add(tInfo);

                            SetChanges(pubDef);
                            BeginUpdate();
                            TreeNode pubDefNode = GetTreeNodeByTag(pubDef, publicationsRoot.Nodes);
                            TreeNode tmpltFolderNode = GetTreeNodeByTag(templateNodeTag, pubDefNode.Nodes);
                            TreeNode newNode = CreateTreeNode(tmpltFolderNode, tInfo, tInfo);
                            EndUpdate();
                            bPasted = true;
                        }
                        break;
                    }
                }
            }
            if (!bPasted)
                throw new Exception(Tr.Translate("The clipboard does not contain a template."));
        }

        /// <summary>
        /// Every Mapping element becomes a top-level mapping of the owning entry, built with the
        /// entry's TemplateGuid before reading. Its name is made unique within the entry's
        /// mappings, and the folder is rebuilt with the new mapping selected.
        /// </summary>
        private void PasteInMappings(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool bPasted = false;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);
            AlfaPublicationEntry pubEntry = GetParentEntry(aNode);

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                    {
                        if (xmlReader.Name == "Mapping")
                        {
                            AlfaMappingInfo aMapInfo = new AlfaMappingInfo(pubEntry.TemplateGuid);
                            aMapInfo.ReadXml(xmlReader);
                            aMapInfo.Name = pubEntry.Mappings.GetUniqueMappingName(aMapInfo.Name);
                            pubEntry.Mappings.Add(aMapInfo);

                            SetChanges(pubDef);
                            BeginUpdate();
                            BuildMappingsNode(aNode, pubEntry.Mappings, aMapInfo);
                            EndUpdate();
                            bPasted = true;
                        }
                        break;
                    }
                }
            }
            if (!bPasted)
                throw new Exception(Tr.Translate("The clipboard does not contain mapping information."));
        }

        /// <summary>
        /// Pasted mappings become children of the target mapping. Their own children are cleared
        /// first, so pasting never adds a third level. Names are made unique among the target's
        /// existing children.
        /// </summary>
        private void PasteInMapInfo(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool bPasted = false;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);
            AlfaPublicationEntry pubEntry = GetParentEntry(aNode);
            AlfaMappingInfo mapInfo = aNode.Tag as AlfaMappingInfo;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (xmlReader.Name == "Mapping")
                            {
                                AlfaMappingInfo aMapInfo = new AlfaMappingInfo(pubEntry.TemplateGuid);
                                aMapInfo.ReadXml(xmlReader);
                                aMapInfo.Nodes.Clear();
                                aMapInfo.Name = mapInfo.Nodes.GetUniqueMappingName(aMapInfo.Name);
                                mapInfo.AddMapInfo(aMapInfo);

                                SetChanges(pubDef);
                                BeginUpdate();
                                BuildMappingsNode(aNode, mapInfo.Nodes , aMapInfo);
                                EndUpdate();
                                bPasted = true;
                            }
                            break;
                        }
                }
            }
            if (!bPasted)
                throw new Exception(Tr.Translate("The clipboard does not contain mapping information."));
        }
        /// <summary>
        /// Every PublicationEntry element becomes a child of the target entry, with names made
        /// unique against the top-level publication. The full subtree is built and appended after
        /// the node's existing children, after its mappings folder when there is one.
        /// </summary>
        private void PasteInPublicationEntry(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool bPasted = false;
            AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)aNode.Tag;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (xmlReader.Name == "PublicationEntry")
                            {
                                AlfaPublicationEntry newPubEntry = new AlfaPublicationEntry();
                                newPubEntry.ReadXml(xmlReader);
                                publicationManager.EnsureEntryNames(pubEntry.TopParent, newPubEntry);
                                pubEntry.Nodes.Add(newPubEntry);

                                SetChanges(pubEntry.TopParent);
                                BeginUpdate();
                                TreeNode pubEntryNode = CreatePublicationEntryNode(aNode, newPubEntry, newPubEntry);
                                EndUpdate();
                                bPasted = true;
                            }
                            break;
                        }
                }
            }
            if (!bPasted)
                throw new Exception(Tr.Translate("The clipboard does not contain a publication entry."));            
        }

        /// <summary>
        /// Every PublicationEntry element becomes a top-level entry of the target publication. Its
        /// node is appended after the templates folder until the next rebuild.
        /// </summary>
        private void PasteInPublication(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool bPasted = false;
            AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (xmlReader.Name == "PublicationEntry")
                            {
                                AlfaPublicationEntry pubEntry = new AlfaPublicationEntry();
                                pubEntry.ReadXml(xmlReader);
                                publicationManager.EnsureEntryNames(pubDef, pubEntry);
                                pubDef.Nodes.Add(pubEntry);

                                SetChanges(pubDef);
                                BeginUpdate();
                                TreeNode pubEntryNode = CreatePublicationEntryNode(aNode, pubEntry, pubEntry);
                                EndUpdate();
                                bPasted = true;
                            }
                            break;
                        }
                }
            }
            if (!bPasted)
                throw new Exception(Tr.Translate("The clipboard does not contain a publication entry."));
        }

        /// <summary>
        /// Every Publication element becomes a new publication with a unique name, marked as
        /// created. The node is always placed directly under the root, even when the publication
        /// names a group, until the next rebuild moves it.
        /// </summary>
        private void PasteInPublicationsRoot(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool bPasted = false;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (xmlReader.Name == "Publication")
                            {
                                AlfaPublicationDef pubDef = new AlfaPublicationDef();
                                pubDef.ReadXml(xmlReader);
                                pubDef.Name = publicationManager.GetUniquePublicationName(pubDef);
                                pubDef.TechInfo.ChangeTechInfoAsCreated();
                                publicationManager.Publications.Add(pubDef);

                                SetChanges(pubDef);
                                BeginUpdate();
                                TreeNode newNode = CreatePublicationNode(publicationsRoot, pubDef, pubDef);
                                EndUpdate();
                                bPasted = true;
                            }
                            break;
                        }
                }
            }
            if (!bPasted)
                throw new Exception(Tr.Translate("The clipboard does not contain a publication definition."));
        }

        /// <summary>
        /// Starts disabled, so any node kind not listed, such as a group folder, cannot receive a
        /// paste. Publications, entries, templates and templates folders require a publication that
        /// is not Active. Mappings require a top-level mapping in a PowerPoint publication, and
        /// mappings folders a PowerPoint publication. The root is always enabled.
        /// </summary>
        private void CePaste(AlfaUniEntry entry)
        {
            entry.Enabled = false;

            TreeNode aNode = SelectedNode;
            if (aNode == null)
                return;
            
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                if (!IsNodeMappingsFolder(SelectedNode.Parent))
                {
                    entry.Enabled = CanChangePublication(SelectedNode);
                }
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry ||
                SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo mapInfo = SelectedNode.Tag as AlfaMappingInfo;
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                entry.Enabled = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint && mapInfo.Parent == null;
            }
            else if (IsNodeMappingsFolder(SelectedNode))
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                entry.Enabled = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodeTemplatesFolder(SelectedNode))
            {
                entry.Enabled = CanChangePublication(SelectedNode);
            }
            else if (SelectedNode == publicationsRoot)
                entry.Enabled = true;
        }

        /// <summary>
        /// Dispatches on the tag type; the root and every folder kind are ignored.
        /// </summary>
        internal void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode publicationNode = SelectedNode;
            if (publicationNode == null)
                return;
            if (publicationNode.Tag is AlfaPublicationDef)
                DeletePublicationDef();
            else if (publicationNode.Tag is AlfaPublicationEntry)
                DeletePublicationEntry();
            else if (publicationNode.Tag is AlfaPublicationTemplateInfo)
                DeleteTemplate();
            else if (publicationNode.Tag is AlfaMappingInfo)
            {
                DeleteMappingInfo();
            }  
        }

        /// <summary>
        /// Removes the mapping from its parent mapping's Nodes when it is nested, otherwise from
        /// the entry's top-level mappings. No confirmation is asked. The parent node, a mapping or
        /// the mappings folder, becomes the selection.
        /// </summary>
        private void DeleteMappingInfo()
        {
            TreeNode aNode = SelectedNode;
            AlfaMappingInfo delMap = aNode.Tag as AlfaMappingInfo;
            AlfaPublicationDef publicationDef = GetParentPublication(aNode);
            AlfaPublicationEntry parentEntry = GetParentEntry(aNode);

            AlfaMappingInfoArray parentArray = parentEntry.Mappings;
            if (delMap.Parent != null)
                parentArray = delMap.Parent.Nodes;

            parentArray.Remove(delMap);

            SetChanges(publicationDef);
            BeginUpdate();
            TreeNode parentNode = aNode.Parent;
            parentNode.Nodes.Remove(aNode);
            this.SelectedNode = parentNode;
            EndUpdate();
        }

        /// <summary>
        /// After confirmation, closes any preview document owned by this manager, whichever
        /// template it shows. It then removes the mappings folders of every entry bound to the
        /// template across the whole tree, lets the manager drop the model associations, and
        /// removes the template node.
        /// </summary>
        private void DeleteTemplate()
        {
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected template?")))
                return;

            AlfaPublicationDef publicationDef = GetParentPublication(SelectedNode);
            AlfaPublicationTemplateInfo tmpltDef = (AlfaPublicationTemplateInfo)SelectedNode.Tag;

            BeginUpdate();

            if (htmlControl != null)
            {
                for (int a = 0; a < designManager.Documents.Count; a++)
                {
                    var temp = designManager.Documents[a];
                    if (temp == this.htmlControl)
                    {
                        designManager.RemoveDocument((Control)temp);
                    }
                }
            }

            RemoveTemplateAssociationsFromNodes(tmpltDef, publicationsRoot);
            publicationManager.RemoveTemplateAssociations(tmpltDef, true);
            this.SelectedNode.Remove();
            this.SetChanges(publicationDef);
            EndUpdate();
        }

        /// <summary>
        /// Walks the subtree depth-first. For an entry bound to the template, its first mappings
        /// folder is removed before the children are visited, so the removed folder is never
        /// descended into.
        /// </summary>
        private void RemoveTemplateAssociationsFromNodes(AlfaPublicationTemplateInfo aTemplate, TreeNode aPublicationNode)
        {
            if (aPublicationNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationEntry entry = (AlfaPublicationEntry)aPublicationNode.Tag;
                if (entry.TemplateGuid.Equals(aTemplate.Guid))
                {
                    for (int a = 0; a < aPublicationNode.Nodes.Count; a++)
                    {
                        TreeNode cNode = aPublicationNode.Nodes[a];
                        if (IsNodeMappingsFolder(cNode))
                        {
                            aPublicationNode.Nodes.Remove(cNode);
                            break;
                        }
                    }
                }
            }

            for (int a = 0; a < aPublicationNode.Nodes.Count; a++)
            {
                TreeNode cNode = aPublicationNode.Nodes[a];
                RemoveTemplateAssociationsFromNodes(aTemplate, cNode);
            }
        }

        /// <summary>
        /// Walks up from the node itself and returns the nearest publication. It returns null for
        /// the root and group folders, which have no publication above them.
        /// </summary>
        private AlfaPublicationDef GetParentPublication(TreeNode aNode)
        {
            TreeNode pNode;
            for (pNode = aNode; pNode != null; pNode = pNode.Parent)
            {
                if (pNode.Tag is AlfaPublicationDef)
                    return (AlfaPublicationDef)pNode.Tag;
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest entry, the node itself included. For nested entries that is the
        /// innermost one, and it is null above entry level.
        /// </summary>
        private AlfaPublicationEntry GetParentEntry(TreeNode aNode)
        {
            TreeNode pNode;
            for (pNode = aNode; pNode != null; pNode = pNode.Parent)
            {
                if (pNode.Tag is AlfaPublicationEntry)
                    return pNode.Tag as AlfaPublicationEntry;
            }
            return null;
        }

        private List<TreeNode> GetAllTreeNodesByTag(object aTag)
        {
            return GetAllTreeNodesByTag(aTag, this.Nodes);
        }

        private List<TreeNode> GetAllTreeNodesByTag(object aTag, TreeNodeCollection aNodeCollection)
        {
            List<TreeNode> treeNodes = new List<TreeNode>();
            for (int a = 0; a < aNodeCollection.Count; a++)
            {
                TreeNode bNode = aNodeCollection[a];
                if (bNode.Tag == aTag)
                {
                    treeNodes.Add(bNode);
                }
                List<TreeNode> childNodes = GetAllTreeNodesByTag(aTag, bNode.Nodes);
                if (childNodes.Count > 0)
                {
                    treeNodes.AddRange(childNodes);
                }
            }
            return treeNodes;
        }


        /// <summary>
        /// Searches the whole tree depth-first in pre-order and returns the first node whose tag is
        /// the same reference, or null.
        /// </summary>
        private TreeNode GetTreeNodeByTag(object aTag)
        {
            TreeNode res = null;
            res = GetTreeNodeByTag(aTag, this.Nodes);
            return res;
        }
        private TreeNode GetTreeNodeByTag(object aTag, TreeNodeCollection aNodeCollection)
        {
            TreeNode res = null;
            for (int a = 0; a < aNodeCollection.Count; a++)
            {
                TreeNode bNode = aNodeCollection[a];
                if (bNode.Tag == aTag)
                {
                    res = bNode;
                    break;
                }
                res = GetTreeNodeByTag(aTag, bNode.Nodes);
                if (res != null)
                {
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the first mapping node named after the bookmark, in tree order. A mappings
        /// folder is searched through its direct children, and any other node is searched
        /// recursively through its children.
        /// </summary>
        private TreeNode GetMappingNodeByClickedBookmark(TreeNode aStartingNode, string aBookmarkName)
        {
            TreeNode res = null;
            // check node at start node level
            if (IsNodeMappingsFolder(aStartingNode))
                res = GetMappingNodeFromMappingsSubTree(aStartingNode, aBookmarkName);

            // do the same for all child nodes
            if (res == null)
            {
                for (int a = 0; a < aStartingNode.Nodes.Count; a++)
                {
                    TreeNode bNode = aStartingNode.Nodes[a];
                    if (IsNodeMappingsFolder(bNode))
                    {
                        res = GetMappingNodeFromMappingsSubTree(bNode, aBookmarkName);
                        if (res != null)
                        {
                            break;
                        }
                    }
                    else
                    {
                        res = GetMappingNodeByClickedBookmark(bNode, aBookmarkName);
                        if (res != null)
                        {
                            break;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Checks only direct children with a case-sensitive name match. Every child is cast to a
        /// mapping, which holds because BuildMappingsNode puts only mappings under mappings folders
        /// and mapping nodes.
        /// </summary>
        private TreeNode GetMappingNodeFromMappingsSubTree(TreeNode aMappingsParentNode, string aBookmark)
        {
            TreeNode res = null;
            for (int a = 0; a < aMappingsParentNode.Nodes.Count; a++)
            {
                TreeNode mapNode = aMappingsParentNode.Nodes[a];
                AlfaMappingInfo mInfo = (AlfaMappingInfo)mapNode.Tag;
                if (mInfo.Name.Equals(aBookmark))
                {
                    res = mapNode;
                    break;
                }
            }
            return res;
        }


        /// <summary>
        /// Acts only on a publication directly under the root or a group folder. After
        /// confirmation, the publication is removed from the manager and its node from the tree,
        /// the change is recorded, and the publication is detached from every report that lists it.
        /// </summary>
        private void DeletePublicationDef()
        {
            TreeNode publNode = SelectedNode;
            if (publNode.Parent == publicationsRoot || this.IsNodePublicationGroupFolder(publNode.Parent))
            {
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected publication?")))
                    return;
                bool bDetachPubFromReports = true;
                AlfaPublicationDef pubDef = (AlfaPublicationDef)publNode.Tag;
                publicationManager.RemovePublication(pubDef);
                BeginUpdate();
                publNode.Remove();
                EndUpdate();

                SetChanges(pubDef);
                if (bDetachPubFromReports)
                    DetachPublicationFromAnyReport(pubDef);
            }
        }

        /// <summary>
        /// Detaches the publication from any report they are belonged.
        /// </summary>
        private void DetachPublicationFromAnyReport(AlfaPublicationDef aPubDef)
        {
            // Reports refer to publications by name, so matching and removal use the current name.
            // When this tree holds a node for the report, the publication's node beneath it is
            // removed too. Each affected report is marked changed.
            AlfaReportManager reportManager = this.ms.ReportManager;
            for (int a = 0; a < reportManager.Reports.Count; a++)
            {
                AlfaReport report = reportManager.Reports[a];
                if (report.PublicationDefs.Contains(aPubDef.Name))
                {
                    TreeNode reportNode = GetTreeNodeByTag(report);
                    if (reportNode != null)
                    {
                        TreeNode pubDefNode = GetTreeNodeByTag(aPubDef, reportNode.Nodes);
                        if (pubDefNode != null)
                        {
                            pubDefNode.Remove();
                        }
                    }
                    report.PublicationDefs.RemoveItem(aPubDef.Name);
                    SetChanges(report);
                }
            }
        }

        /// <summary>
        /// After confirmation, removes the entry from whichever publication or entry holds it,
        /// removes its node, and marks the owning publication changed.
        /// </summary>
        private void DeletePublicationEntry()
        {
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected publication entry?")))
                return;
            TreeNode aNode = SelectedNode;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);
            AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)aNode.Tag;
            IAlfaPublicationNode parent = pubEntry.Parent;
            parent.Nodes.Remove(pubEntry);
            TreeNode parentNode = aNode.Parent;
            parentNode.Nodes.Remove(aNode);
            SetChanges(pubDef);
        }

        /// <summary>
        /// True only when the node belongs to a publication that is not Active. For example, a
        /// templates folder of a Plan publication gives true, while the root or a group folder
        /// gives false.
        /// </summary>
        private bool CanChangePublication(TreeNode aNode)
        {
            bool res = false;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);
            if (pubDef != null)
            {
                res = pubDef.State != AlfaReport.States.Active;
            }
            return res;
        }


        /// <summary>
        /// Publications, entries and templates can be deleted only when their publication is not
        /// Active. Both folder kinds are disabled, and mappings only in PowerPoint publications.
        /// Other nodes keep their previous Enabled value.
        /// </summary>
        internal void CeDelete(AlfaUniEntry entry)
        {
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry ||
                    SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
            }
            else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef def = GetParentPublication(SelectedNode);
                entry.Enabled = def.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
        }

        /// <summary>
        /// Applies Active to one publication, a group, or everything under the root, saving each
        /// changed publication. The selection is stored first so a later RescanTree can restore it.
        /// If CheckAndSaveMMChanges returns false, nothing changes. Any error resets the cursor and
        /// is shown.
        /// </summary>
        private void CmSetStateToActive(AlfaUniEntry entry)
        {
            try
            {
                this.storedSelObj = SelectedNode.Tag;
                if (!CheckAndSaveMMChanges())
                {
                    return;
                }
                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    pubDef.State = AlfaReport.States.Active;
                    SetPublicationImage(SelectedNode);
                    // A single publication is saved on its own and its new image is pushed to the
                    // reports explorer.
                    publicationManager.SaveIntoDatabase(pubDef, true);

                    UpdatePublicationTreeNodes(pubDef, false);
                }
                else if (IsNodePublicationGroupFolder(SelectedNode))
                {
                    string groupName = SelectedNode.Text;
                    TreeNode groupNode = this.GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        // The list serves as a growing work list: children of group folders are
                        // appended while it is being iterated, so group folders at any depth are
                        // visited breadth-first.
                        List<TreeNode> temp = new List<TreeNode>();
                        for (int a = 0; a < groupNode.Nodes.Count; a++)
                        {
                            temp.Add(groupNode.Nodes[a]);
                        }
                        for (int i = 0; i < temp.Count; i++)
                        {

                            if (temp[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pd = (AlfaPublicationDef)temp[i].Tag;
                                // In design light mode, private publications keep their state
                                // during bulk changes.
                                if (pd.IsPrivate() && IsDesignLightMode)
                                    continue;

                                pd.State = AlfaReport.States.Active;
                                pd.Changed = true;
                                publicationManager.SaveIntoDatabase(pd, true);
                            }
                            else if (IsNodePublicationGroupFolder(temp[i]))
                            {
                                for(int g=0; g<temp[i].Nodes.Count; g++)
                                {
                                    temp.Add(temp[i].Nodes[g]);
                                }
                            }
                        }
                    }
                    // After the per-publication saves, the whole manager is saved once more and
                    // the group's images are refreshed.
                    publicationManager.SaveIntoDatabase(true);
                    SetPublicationImage(SelectedNode);
                }
                else if(SelectedNode == publicationsRoot)
                {
                    TreeNode groupNode = this.publicationsRoot;
                    if (groupNode != null)
                    {
                        List<TreeNode> temp = new List<TreeNode>();
                        for (int a = 0; a < groupNode.Nodes.Count; a++)
                        {
                            temp.Add(groupNode.Nodes[a]);
                        }
                        for (int i = 0; i < temp.Count; i++)
                        {

                            if (temp[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pd = (AlfaPublicationDef)temp[i].Tag;
                                if (pd.IsPrivate() && IsDesignLightMode)
                                    continue;

                                pd.State = AlfaReport.States.Active;
                                pd.Changed = true;
                                publicationManager.SaveIntoDatabase(pd, true);
                            }
                            else if (IsNodePublicationGroupFolder(temp[i]))
                            {
                                for (int g = 0; g < temp[i].Nodes.Count; g++)
                                {
                                    temp.Add(temp[i].Nodes[g]);
                                }
                            }
                        }
                    }
                    publicationManager.SaveIntoDatabase(true);
                    SetPublicationImage(SelectedNode);
                }

                // The grid is refreshed to show the new state, and change tracking is written out.
                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();

                Cursor = Cursors.Default;

            }
            catch (Exception wEx)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(tree, wEx);
            }

        }

        /// <summary>
        /// Same scopes and work-list walk as CmSetStateToActive, setting Plan. The selection is not
        /// stored for a rescan.
        /// </summary>
        private void CmSetStateToPlan(AlfaUniEntry entry)
        {
            try
            {
                if (!CheckAndSaveMMChanges())
                {
                    return;
                }

                this.Cursor = Cursors.WaitCursor;

                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    pubDef.State = AlfaReport.States.Plan;
                    SetPublicationImage(SelectedNode);
                    pubDef.Changed = true;
                    publicationManager.SaveIntoDatabase(pubDef, true);
                    UpdatePublicationTreeNodes(pubDef, false);
                }
                else if (IsNodePublicationGroupFolder(SelectedNode))
                {
                    string groupName = SelectedNode.Text;
                    TreeNode groupNode = this.GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        List<TreeNode> temp = new List<TreeNode>();
                        for (int a = 0; a < groupNode.Nodes.Count; a++)
                        {
                            temp.Add(groupNode.Nodes[a]);
                        }
                        for (int i = 0; i < temp.Count; i++)
                        {

                            if (temp[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pd = (AlfaPublicationDef)temp[i].Tag;
                                if (pd.IsPrivate() && IsDesignLightMode)
                                    continue;

                                pd.State = AlfaReport.States.Plan;
                                pd.Changed = true;
                                publicationManager.SaveIntoDatabase(pd, true);
                            }
                            else if (IsNodePublicationGroupFolder(temp[i]))
                            {
                                for (int g = 0; g < temp[i].Nodes.Count; g++)
                                {
                                    temp.Add(temp[i].Nodes[g]);
                                }
                            }
                        }
                    }
                    publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }
                else if(SelectedNode == publicationsRoot)
                {
                    TreeNode groupNode = this.publicationsRoot;

                    if (groupNode != null)
                    {
                        List<TreeNode> temp = new List<TreeNode>();
                        for (int a = 0; a < groupNode.Nodes.Count; a++)
                        {
                            temp.Add(groupNode.Nodes[a]);
                        }
                        for (int i = 0; i < temp.Count; i++)
                        {

                        if (temp[i].Tag is AlfaPublicationDef)
                        {
                            AlfaPublicationDef pd = (AlfaPublicationDef)temp[i].Tag;
                            if (pd.IsPrivate() && IsDesignLightMode)
                                continue;

                            pd.State = AlfaReport.States.Plan;
                            pd.Changed = true;
                            publicationManager.SaveIntoDatabase(pd, true);
                        }
                        else if (IsNodePublicationGroupFolder(temp[i]))
                        {
                            for (int g = 0; g < temp[i].Nodes.Count; g++)
                            {
                                temp.Add(temp[i].Nodes[g]);
                            }
                        }
                        }
                    }
                    publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }

                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();

                this.Cursor = Cursors.Default;
            }
            catch (Exception wEx)
            {
                this.Cursor = Cursors.Default;
                AlfaGui.ShowError(tree, wEx);
            }
        }
        /// <summary>
        /// Same scopes and work-list walk as CmSetStateToActive, setting Retired.
        /// </summary>
        private void CmSetStateToRetired(AlfaUniEntry entry)
        {
            try
            {
                if (!CheckAndSaveMMChanges())
                {
                    return;
                }

                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    pubDef.State = AlfaReport.States.Retired;
                    SetPublicationImage(SelectedNode);
                    pubDef.Changed = true;
                    publicationManager.SaveIntoDatabase(pubDef, true);
                    UpdatePublicationTreeNodes(pubDef, false);
                }
                else if (IsNodePublicationGroupFolder(SelectedNode))
                {
                    string groupName = SelectedNode.Text;
                    TreeNode groupNode = this.GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        List<TreeNode> allNodes = new List<TreeNode>();
                        for (int z = 0; z < groupNode.Nodes.Count; z++)
                        {
                            allNodes.Add(groupNode.Nodes[z]);
                        }
                        for (int i = 0; i < allNodes.Count; i++)
                        {

                            if (allNodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pd = (AlfaPublicationDef)allNodes[i].Tag;
                                if (pd.IsPrivate() && IsDesignLightMode)
                                    continue;

                                pd.State = AlfaReport.States.Retired;
                                pd.Changed = true;
                                publicationManager.SaveIntoDatabase(pd, true);
                            }
                            else if (IsNodePublicationGroupFolder(allNodes[i]))
                            {
                                for (int g = 0; g < allNodes[i].Nodes.Count; g++)
                                {
                                    allNodes.Add(allNodes[i].Nodes[g]);
                                }
                            }
                        }
                    }
                    publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }
                else if(SelectedNode == publicationsRoot)
                {
                    TreeNode groupNode = this.publicationsRoot;

                    if (groupNode != null)
                    {
                        List<TreeNode> allNodes = new List<TreeNode>();
                        for (int z = 0; z < groupNode.Nodes.Count; z++)
                        {
                            allNodes.Add(groupNode.Nodes[z]);
                        }
                        for (int i = 0; i < allNodes.Count; i++)
                        {

                            if (allNodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pd = (AlfaPublicationDef)allNodes[i].Tag;
                                if (pd.IsPrivate() && IsDesignLightMode)
                                    continue;

                                pd.State = AlfaReport.States.Retired;
                                pd.Changed = true;
                                publicationManager.SaveIntoDatabase(pd, true);
                            }
                            else if (IsNodePublicationGroupFolder(allNodes[i]))
                            {
                                for (int g = 0; g < allNodes[i].Nodes.Count; g++)
                                {
                                    allNodes.Add(allNodes[i].Nodes[g]);
                                }
                            }
                        }
                    }
                    publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }

                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();

                Cursor = Cursors.Default;
            }
            catch (Exception wEx)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(tree, wEx);
            }
        }

        /// <summary>
        /// Always enabled on the root and group folders. For a publication, enabled unless it is
        /// already Active. Other nodes start from Active as the assumed state and so are disabled.
        /// </summary>
        private void CeSetToActive(AlfaUniEntry entry)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) || SelectedNode == publicationsRoot)
            {
                entry.Enabled = true;
            }
            else
            {
                AlfaReport.States state = AlfaReport.States.Active;
                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    state = pubDef.State;
                }
                entry.Enabled = state != AlfaReport.States.Active;
            }
        }

        /// <summary>
        /// In design light mode a private publication cannot change state. Every other case,
        /// including nodes that are not publications, returns true.
        /// </summary>
        internal bool CanChangeState()
        {
            if(IsDesignLightMode)
            {
                AlfaPublicationDef pd = SelectedNode.Tag as AlfaPublicationDef;
                if (pd != null)
                    return !pd.IsPrivate();
            }
            return true;
        }

        /// <summary>
        /// Same rule as CeSetToActive, with Plan as the target state.
        /// </summary>
        private void CeSetToPlan(AlfaUniEntry entry)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) || SelectedNode == publicationsRoot)
            {
                entry.Enabled = true;
            }
            else
            {
                AlfaReport.States state = AlfaReport.States.Plan;
                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    state = pubDef.State;
                }
                entry.Enabled = state != AlfaReport.States.Plan;
            }
        }

        /// <summary>
        /// Same rule as CeSetToActive, with Retired as the target state.
        /// </summary>
        private void CeSetToRetired(AlfaUniEntry entry)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) || SelectedNode == publicationsRoot)
            {
                entry.Enabled = true;
            }
            else
            {
                AlfaReport.States state = AlfaReport.States.Retired;
                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    state = pubDef.State;
                }
                entry.Enabled = state != AlfaReport.States.Retired;
            }
        }

        /// <summary>
        /// Writes a UTF-8 XML file whose BriritorPublication element holds every publication (for
        /// the root), one publication, or one entry. Any other node kind gives an empty element.
        /// The default file name comes from Utils.CreateFileNameWithTime, and the writer is closed
        /// in the finally block even on error.
        /// </summary>
        private void CmSavePublicationAs(AlfaUniEntry anEntry)
        {
            AlfaXmlWriter aw = null;
            try
            {
                TreeNode publication = SelectedNode;
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "xml files (*.xml)|*.xml";
                dlg.RestoreDirectory = true;
                dlg.FileName = Utils.CreateFileNameWithTime("BriritorPublication", "xml");
                DialogResult res = dlg.ShowDialog();
                dlg.Dispose();
                if (res != DialogResult.OK)
                    return;
                aw = new AlfaXmlWriter(dlg.FileName, Encoding.UTF8);

                aw.WriteStartDocument();
                aw.WriteStartElement("BriritorPublication");
                if (publication == publicationsRoot)
                {
                    for (int a = 0; a < publicationManager.Publications.Count; a++)
                    {
                        publicationManager.Publications[a].WriteXml(aw);
                    }
                }
                else if (publication.Tag is AlfaPublicationDef)
                {
                    ((AlfaPublicationDef)publication.Tag).WriteXml(aw);
                }
                else if (publication.Tag is AlfaPublicationEntry)
                {
                    ((AlfaPublicationEntry)publication.Tag).WriteXml(aw);
                }

                aw.WriteEndElement();
                aw.WriteEndDocument();
            }
            catch (Exception wEx)
            {
                AlfaGui.ShowError(wEx.Message);
            }
            finally
            {
                if (aw != null)
                    aw.Close();
            }
        }
        #endregion

        /// <summary>
        /// Deletes every file tracked in the temp map, including test outputs. Each failed delete
        /// is logged and skipped, so one locked file does not stop the rest or the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (tmpWordFileNames != null)
            {
                for (int a = 0; a < tmpWordFileNames.Count; a++)
                {
                    string filePath = tmpWordFileNames[a];
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception wex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, wex.Message, wex, false);
                        }
                    }
                }
            }
            base.Dispose();
        }
        #endregion
    }
}
