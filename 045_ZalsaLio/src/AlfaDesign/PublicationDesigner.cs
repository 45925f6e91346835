/*
 * Builds and edits a designer tree of publication definitions: each definition holds nested
 * publication entries, a folder of document templates, and folders of mappings that link entries
 * to places in a template. RescanTree fills the tree from the publication manager, and the helpers
 * named Create… and Build… add child nodes under one root in a fixed order. Property-grid edits
 * come back through OnNodeChanged, which patches the affected nodes and marks the owning
 * publication as changed. Context-menu handlers add, paste, delete, reload, preview and test
 * objects, and change their state. Template files are written to temporary paths that Dispose
 * deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;
using ZendeLin;
using QuanoLix.Cryptography;
using AlfaCore.AlfaBinaryExport;
using PrideRen.PowerPoint;
using Gui = BellaTra.AlfaGui;

namespace AlfaDesign
{
    /// <summary>
    /// Each tree node carries its model object in Tag, or one of three tag strings for folder
    /// nodes, and most logic branches on that Tag. Handlers act on SelectedNode, so the menu
    /// builders and enablers assume a node is selected.
    /// </summary>
    public class PublicationDesigner : DesignTreeManager, IDisposable
    {
        /// <summary>
        /// Set once from IsDesignLightMode in the constructor.
        /// </summary>
        private bool bInExpand;
        private TreeNode publicationsRoot = null;
        /// <summary>
        /// Maps a template Guid, or a generated key for a test document, to a temporary file on
        /// disk. Dispose deletes every path recorded here.
        /// </summary>
        private AlfaNameValueCollection tmpWordFileNames = null;
        private IPublicationDesignManager publicationManager = null;
        /// <summary>
        /// The three tag strings mark folder nodes. The IsNode… checks compare them as strings by
        /// value, so a node is a folder only if its Tag is exactly one of these texts.
        /// </summary>
        private readonly string templateNodeTag = "TEMPLATES_NODE";
        private readonly string mappingsNodeTag = "MAPPINGS_NODE";
        private readonly string publicationGroupNodeTag = "PUBLICATION_GROUP_NODE";
        /// <summary>
        /// Read through the HtmlControl property, which creates it again if it is null or has been
        /// disposed. Its Tag holds the template it currently shows.
        /// </summary>
        private AlfaHtmlWordControl htmlControl;
        /// <summary>
        /// Created once per designer and handed to every mapping descriptor, so slide lookups and
        /// template saves share a single instance.
        /// </summary>
        private AsposeSlideManager slideManager = null;

        /// <summary>
        /// Takes the publication manager from the model source's expand manager. Every tree build,
        /// save and merge in this class goes through that manager.
        /// </summary>
        public PublicationDesigner(AlfaModelSource aMS, AlfaDesignExplorer aTree)
            : base(aMS, aTree)
        {
            bInExpand = IsDesignLightMode;
            publicationManager = aMS.ExpandManager.PublicationManager;
            tmpWordFileNames = new AlfaNameValueCollection();
            slideManager = new AsposeSlideManager();
        }

        /// <summary>
        /// An open in-memory transaction must be resolved first. Answering yes rolls it back and
        /// the save continues, while answering no leaves it open and skips the save entirely.
        /// </summary>
        public override void SaveMetaModel()
        {
            if (MS.GetActiveTransaction() != null)
            {
                if (Gui.ShowWarningYesNo("Transaction is open!\r\nRollback transaction?") == true)
                {
                    MS.EndInMemoryTransaction(false, false);
                }
                else
                {
                    return;
                }
            }

            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            if (publicationManager != null)
            {
                // The false argument is passed through to the manager's database save. The state
                // commands pass true in the same position.
                publicationManager.SaveIntoDatabase(false);
            }

            this.Cursor = oldCursor;
        }

        /// <summary>
        /// Both branches set Changed and refresh the object's tech info after the base bookkeeping.
        /// A report object returns early, so the publication check runs only for other objects.
        /// Passing null, as the merge commands do, only reaches the base call.
        /// </summary>
        public override void SetChanges(object anObj)
        {
            base.SetChanges(anObj);

            if (anObj is AlfaReportBase)
            {
                (anObj as AlfaReportBase).Changed = true;
                (anObj as AlfaReportBase).TechInfo.ChangeTechInfo();
                return;
            }

            if (anObj is AlfaPublicationDef)
            {
                (anObj as AlfaPublicationDef).Changed = true;
                (anObj as AlfaPublicationDef).TechInfo.ChangeTechInfo();
            }
        }

        /// <summary>
        /// Picks the object to reselect in this order: the argument, then storedSelObj (set by
        /// CmSetStateToActive), then the tag of the current selection. storedSelObj is cleared once
        /// it has been consulted, so it applies to a single rescan only.
        /// </summary>
        public override void RescanTree(object aSelObj)
        {
            try
            {
                if (aSelObj == null)
                {
                    if (storedSelObj != null)
                    {
                        aSelObj = storedSelObj;
                    }
                    else if (this.SelectedNode != null)
                    {
                        aSelObj = this.SelectedNode.Tag;
                    }

                    storedSelObj = null;
                }

                // Errors are collected rather than thrown. On failure the catch still calls
                // EndUpdate so the BeginUpdate above stays balanced, and finally resets the cursor
                // to the default.
                errors.Clear();

                Cursor oldCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;

                BeginUpdate();

                this.Nodes.Clear();
                // The four arguments are key, displayed text, image key and selected-image key, so
                // GROUP serves here as the selected-image key of the root.
                this.publicationsRoot = tree.Nodes.Add(
                    "Publications"
                    , Tr.Translate("Publications")
                    , "Publications"
                    , GROUP);

                CreatePublicationsTree(publicationManager.Publications, aSelObj);

                this.publicationsRoot.Expand();

                EndUpdate();

                Cursor = oldCursor;
            }
            catch (Exception ex)
            {
                EndUpdate();
                errors.Add(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds only the children of publicationsRoot: group folders first, then one node per
        /// publication placed under its group or directly under the root. Hidden publications are
        /// skipped unless the expand manager reports a developer user.
        /// </summary>
        private void CreatePublicationsTree(AlfaPublicationDefArray publications, object aSelObj)
        {
            publicationsRoot.Nodes.Clear();

            // Every caller passes publicationManager.Publications as the publications argument, so
            // this sort orders the very list the loop below walks.
            publicationManager.Publications.Sort();

            AlfaStrArray publicationGroups = publicationManager.GetPublicationGroups();
            publicationGroups.Sort();

            BuildPublicationGroupsNodes(publicationGroups);

            for (int i = 0; i < publications.Count; i++)
            {
                AlfaPublicationDef publication = publications[i];

                if (!ms.ExpandManager.IsDeveloper)
                {
                    if (publication.Visibility == Visibility.Hidden)
                    {
                        continue;
                    }
                }
                TreeNode parentNode = publicationsRoot;

                if (string.IsNullOrEmpty(publication.Group) == false)
                {
                    // If the group has no matching folder child, GetPublicationGroupNode returns
                    // null and the publication falls back to the root. An empty group name also
                    // lands directly under the root.
                    TreeNode groupNode = GetPublicationGroupNode(publication.Group);
                    if (groupNode != null)
                    {
                        parentNode = groupNode;
                    }
                }

                CreatePublicationNode(parentNode, publication, aSelObj);
            }
        }

        /// <summary>
        /// The folder is tagged with templateNodeTag, which is how IsNodeTemplatesFolder and
        /// PasteInTemplates locate it again under a publication node.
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
        /// Creates the publication's node, selecting it if it is aSelObj, and then fills in its
        /// entries and templates folder. Paste and tree build both use it.
        /// </summary>
        internal TreeNode CreatePublicationNode(TreeNode aParentNode, AlfaPublicationDef aPublication, object aSelObj)
        {
            TreeNode node = CreateTreeNode(aParentNode, aPublication, aSelObj);
            BuildPublicationNode(node, aPublication, aSelObj);

            return node;
        }

        /// <summary>
        /// Child order under a publication is fixed: entry nodes first, then a single templates
        /// folder holding one node per template. A publication with no templates still gets an
        /// empty folder.
        /// </summary>
        private void BuildPublicationNode(TreeNode aNode, AlfaPublicationDef aPublication, object aSelObj)
        {
            for (int i = 0; i < aPublication.Nodes.Count; i++)
            {
                AlfaPublicationEntry aPubEntry = aPublication.Nodes[i];
                CreatePublicationEntryNode(aNode, aPubEntry, aSelObj);
            }

            TreeNode templatesNode = CreateTemplatesNode(aNode);
            AlfaPublicationTemplateInfoArray templates = aPublication.Templates;
            for (int i = 0; i < templates.Count; i++)
            {
                CreateTreeNode(templatesNode, templates[i], aSelObj);
            }
        }

        /// <summary>
        /// Recursive with BuildPublicationEntryNode, so a whole entry subtree is created from one
        /// call.
        /// </summary>
        private TreeNode CreatePublicationEntryNode(TreeNode aParentNode, AlfaPublicationEntry aPubEntry, object aSelObj)
        {
            TreeNode entryNode = CreateTreeNode(aParentNode, aPubEntry, aSelObj);
            BuildPublicationEntryNode(entryNode, aPubEntry, aSelObj);


            return entryNode;
        }

        /// <summary>
        /// Clears the node first, so it can be called again on an existing entry node to rebuild
        /// it. CmAddSlideMapping and the "Nodes" edit rely on this.
        /// </summary>
        private void BuildPublicationEntryNode(TreeNode aNode, AlfaPublicationEntry aPubEntry, object aSelObj)
        {
            aNode.Nodes.Clear();

            for (int i = 0; i < aPubEntry.Nodes.Count; i++)
            {
                AlfaPublicationEntry child = aPubEntry.Nodes[i];
                CreatePublicationEntryNode(aNode, child, aSelObj);
            }

            // An entry of a PowerPoint-type publication always gets a mappings folder, even with
            // no template. Other entries get one only when HasTemplate is true.
            if (aPubEntry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
            {
                // Slide mappings
                CreateMappingsNode(aNode, aPubEntry, aSelObj);

                return;
            }

            if (aPubEntry.HasTemplate == true)
            {
                CreateMappingsNode(aNode, aPubEntry, aSelObj);
            }
        }

        /// <summary>
        /// Scans only direct children and returns the first mappings folder, or null when the entry
        /// has none, for example when it has no template.
        /// </summary>
        private TreeNode GetMappingsNode(TreeNode anEntryNode)
        {
            TreeNode mapingsNode = null;
            for (int i = 0; i < anEntryNode.Nodes.Count; i++)
            {
                TreeNode node = anEntryNode.Nodes[i];
                if (IsNodeMappingsFolder(node) == true)
                {
                    mapingsNode = node;
                    break;
                }
            }

            return mapingsNode;
        }

        /// <summary>
        /// The folder node is tagged with mappingsNodeTag, and its text is set after CreateTreeNode
        /// has set it from the tag. BuildMappingsNode then fills it from the entry's Mappings.
        /// </summary>
        private TreeNode CreateMappingsNode(TreeNode aParentNode, AlfaPublicationEntry anEntry, object aSelObj)
        {
            TreeNode mapNode = CreateTreeNode(aParentNode, mappingsNodeTag, aSelObj);
            mapNode.Text = Tr.Translate("Mappings");
            BuildMappingsNode(mapNode, anEntry.Mappings, aSelObj);

            return mapNode;
        }
        /// <summary>
        /// Rebuilds a level of mapping nodes recursively, going down into each mapping's own Nodes.
        /// A null array leaves the node with no children. Every child created here is tagged with
        /// an AlfaMappingInfo, which the bookmark lookups rely on when they cast node tags.
        /// </summary>
        private void BuildMappingsNode(TreeNode aNode, AlfaMappingInfoArray anArray, object aSelObj)
        {
            aNode.Nodes.Clear();
            if (anArray != null)
            {
                for (int i = 0; i < anArray.Count; i++)
                {
                    TreeNode mapNode = CreateTreeNode(aNode, anArray[i], aSelObj);
                    if (anArray[i].Nodes != null && anArray[i].Nodes.Count > 0)
                    {
                        BuildMappingsNode(mapNode, anArray[i].Nodes, aSelObj);
                    }
                }
            }
        }
        /// <summary>
        /// Picks the image from the tag's type, and for a publication from its state. A tag of any
        /// other type, such as a folder string, gets an empty image key before
        /// SetRepositoryNodeImage runs.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode)
        {
            string imgKey = string.Empty;

            if (aNode.Tag is AlfaPublicationDef)
            {
                imgKey = GetPublicationStateNodeImageKey((aNode.Tag as AlfaPublicationDef).State);
            }
            else if (aNode.Tag is AlfaPublicationEntry)
            {
                imgKey = "PublicationEntry";
            }
            else if (aNode.Tag is AlfaPublicationTemplateInfo)
            {
                imgKey = "WordTemplate";
            }
            else if (aNode.Tag is AlfaMappingInfo)
            {
                imgKey = "PublicationMapping";
            }

            // Node text always comes from the tag's ToString, so renames made through the grid
            // show up only when this runs again.
            aNode.Text = aNode.Tag.ToString();
            SetNodeImageKey(aNode, imgKey);

            SetRepositoryNodeImage(aNode);
        }

        /// <summary>
        /// Shared node factory: it adds the node, sets its text and images, and selects it when
        /// aSelObj is the very same object as the tag. The == on two object operands compares
        /// references, so an equal copy does not count as a match.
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
                this.SelectedNode = node;
            }

            return node;
        }

        private void SetNodeImageKey(TreeNode aNode, string imgKey)
        {
            aNode.ImageKey = imgKey;
            aNode.SelectedImageKey = imgKey;
        }

        /// <summary>
        /// The group name serves as both the key and the displayed text. The last two arguments are
        /// image keys, with publicationGroupNodeTag used as the image key.
        /// </summary>
        private void BuildPublicationGroupsNodes(AlfaStrArray aGroupsArray)
        {
            aGroupsArray.Sort();

            for (int i = 0; i < aGroupsArray.Count; i++)
            {
                string groupName = aGroupsArray[i];

                publicationsRoot.Nodes.Add(groupName, groupName, publicationGroupNodeTag, "Folder");
            }
        }

        /// <summary>
        /// Looks only at direct children of publicationsRoot that pass IsNodePublicationGroupFolder
        /// and whose text equals the name exactly. It returns null for an empty name or when
        /// nothing matches.
        /// </summary>
        private TreeNode GetPublicationGroupNode(string aGroupName)
        {
            TreeNode pubGroupNode = null;
            if (string.IsNullOrEmpty(aGroupName) == false)
            {
                TreeNode rootPubNode = publicationsRoot;
                for (int i = 0; i < rootPubNode.Nodes.Count; i++)
                {
                    TreeNode childNode = rootPubNode.Nodes[i];
                    if (IsNodePublicationGroupFolder(childNode) == true)
                    {
                        if (childNode.Text == aGroupName)
                        {
                            pubGroupNode = childNode;
                            break;
                        }
                    }
                }
            }

            return pubGroupNode;
        }

        /// <summary>
        /// A state outside Active, Plan and Retired falls through the switch and yields an empty
        /// key.
        /// </summary>
        private string GetPublicationStateNodeImageKey(AlfaReport.States aState)
        {
            string imgName = string.Empty;

            switch (aState)
            {
                case AlfaReport.States.Active:
                    imgName = "PublicationDefActive";
                    break;
                case AlfaReport.States.Plan:
                    imgName = "PublicationDefPlan";
                    break;
                case AlfaReport.States.Retired:
                    imgName = "PublicationDefRetired";
                    break;
            }

            return imgName;
        }

        /// <summary>
        /// Refreshes state images recursively. A publication node gets its own image. A group
        /// folder or the root walks down into its children, and any other node is left unchanged.
        /// </summary>
        private void SetPublicationImage(TreeNode aNode)
        {
            AlfaPublicationDef pubDef = null;
            string imgKey = string.Empty;

            if (aNode.Tag is AlfaPublicationDef)
            {
                pubDef = aNode.Tag as AlfaPublicationDef;
            }
            else
            {
                if (IsNodePublicationGroupFolder(aNode) == true)
                {
                    TreeNode pubGroupNode = GetPublicationGroupNode(aNode.Text);
                    if (pubGroupNode != null)
                    {
                        for (int i = 0; i < pubGroupNode.Nodes.Count; i++)
                        {
                            SetPublicationImage(aNode.Nodes[i]);
                        }
                    }

                    return;
                }
                else if (aNode == this.publicationsRoot)
                {
                    TreeNode node = this.publicationsRoot;
                    for (int i = 0; i < node.Nodes.Count; i++)
                    {
                        SetPublicationImage(node.Nodes[i]);
                    }

                    return;
                }
            }

            if (pubDef == null)
            {
                return;
            }
            imgKey = GetPublicationStateNodeImageKey(pubDef.State);

            SetNodeImageKey(aNode, imgKey);
        }

        /// <summary>
        /// Forwards straight to the base handler.
        /// </summary>
        public override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
        }

        /// <summary>
        /// The grid is cleared first, so a node with no matching branch leaves it empty. Templates
        /// receive their parent publication and mappings their parent entry, because the
        /// descriptors need that context.
        /// </summary>
        public override void SetPropertyGridObject(TreeNode aNode)
        {
            if (propGrid == null) return;
            if (aNode == null) return;

            propGrid.SelectedObject = null;

            AlfaObjDescriptor descriptor = null;

            if (aNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
                descriptor = new PublicationDefDescriptor(propGrid, pubDef);
            }
            else if (aNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationEntry entry = (AlfaPublicationEntry)aNode.Tag;
                descriptor = new PublicationEntryDescriptor(propGrid, entry);
            }
            else if (aNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)aNode.Tag;
                AlfaPublicationDef parentPub = GetParentPublication(aNode);
                descriptor = new TemplateInfoDescriptor(propGrid, tInfo, parentPub);
            }
            else if (aNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo map = (AlfaMappingInfo)aNode.Tag;
                AlfaPublicationEntry parentEntry = GetParentEntry(aNode);
                descriptor = new MappingInfoDescriptor(propGrid, map, parentEntry) { SlideManager = this.slideManager };
            }
            else if (IsNodeMappingsFolder(aNode) == true)
            {
                AlfaPublicationEntry parentEntry = GetParentEntry(aNode);
                if (parentEntry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    if (parentEntry.Mappings != null && parentEntry.Mappings.Count > 0)
                    {
                        descriptor = new MappingInfoArrayDescriptor(propGrid, parentEntry);
                    }
                }
            }

            if (descriptor != null)
            {
                propGrid.SelectedObject = descriptor;
                // A descriptor is created on every selection, and its member and method change
                // events both funnel into OnNodeChanged.
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        /// <summary>
        /// Reacts to a property-grid edit of the selected node: it refreshes tech info, applies a
        /// rename, then updates the tree for the node's kind and marks the owning publication as
        /// changed. Each kind branch returns, so at most one of them runs.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            TreeNode aNode = SelectedNode;
            if (aNode == null)
            {
                return;
            }
            object t = SelectedNode.Tag;
            if (t is IIxviDexInfo)
            {
                ((IIxviDexInfo)t).TechInfo.ChangeTechInfo();
            }
            IDefAttributes dfObj = aNode.Tag as IDefAttributes;
            if (dfObj != null)
            {
                // A repository object that is not editable stops processing here, before any tree
                // update or change marking.
                if (!IsRepositoryEditable(dfObj))
                {
                    return;
                }
                // The node text still shows the earlier name at this point, so a mismatch means
                // the name was just edited. The object and that text are handed to
                // tree.RenameObject.
                if (dfObj.Name.Equals(aNode.Text) == false)
                {
                    tree.RenameObject(dfObj, aNode.Text);
                }
            }

            if (aNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pub = (AlfaPublicationDef)aNode.Tag;
                // Tree changes run only for edits made by a publication-definition descriptor, but
                // SetChanges below runs for any sender.
                if (sender is PublicationDefDescriptor)
                {
                    BeginUpdate();

                    AlfaPublicationDef tmpPub = (AlfaPublicationDef)e.Descriptor.BaseObject;
                    // Report trees that list this publication get the new state image, and are
                    // told about a rename when the edited field is "Name".
                    UpdatePublicationTreeNodes(pub, e.Field.Name.Equals("Name"));
                    if (e.Field.Name == "Name")
                    {
                        SetNodeProperties(SelectedNode);
                    }

                    if (e.Field.Name == "Nodes")
                    {
                        SelectedNode.Nodes.Clear();
                        BuildPublicationNode(SelectedNode, pub, pub);
                    }
                    else if (e.Field.Name == GROUP)
                    {
                        publicationsRoot.Nodes.Clear();
                        CreatePublicationsTree(publicationManager.Publications, pub);
                    }

                    EndUpdate();
                }

                SetChanges(pub);
                return;
            }

            if (aNode.Tag is AlfaPublicationEntry)
            {
                BeginUpdate();

                AlfaPublicationEntry entry = (AlfaPublicationEntry)aNode.Tag;

                // Only a template change on a non-PowerPoint entry swaps its mappings folder. The
                // old folder is removed only if the old name was defined, and a new folder is
                // built only if the entry now has a template.
                if (e.Field.Name == "TemplateName")
                {
                    if (entry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                    {
                        // Mappings
                        string oldTmpName = (string)e.OldValue;
                        if (oldTmpName != entry.TemplateName)
                        {
                            if (QuanoLix.Utilities.StringExtensions.IsDefined(oldTmpName) == true)
                            {
                                TreeNode remNode = GetMappingsNode(this.SelectedNode);
                                if (remNode != null)
                                {
                                    SelectedNode.Nodes.Remove(remNode);
                                }
                            }

                            // Mappings
                            if (entry.HasTemplate == true)
                            {
                                AlfaPublicationTemplateInfo template = publicationManager.GetTemplateByGuid(entry.TemplateGuid);

                                // Passing the entry as aSelObj only matters if it matches a tag,
                                // so the selection normally stays on the entry while the new
                                // folder is expanded under it.
                                CreateMappingsNode(SelectedNode, entry, entry);
                                SelectedNode.Expand();
                            }
                        }
                    }
                }
                else if (e.Field.Name == "Nodes")
                {
                    SelectedNode.Nodes.Clear();
                    BuildPublicationEntryNode(SelectedNode, entry, entry);
                }

                SelectedNode.Text = entry.ToString();

                EndUpdate();

                AlfaPublicationDef parentPub = GetParentPublication(aNode);
                SetChanges(parentPub);

                return;
            }

            if (aNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)aNode.Tag;
                SelectedNode.Text = tInfo.Name;

                AlfaPublicationDef parentPub = GetParentPublication(aNode);
                SetChanges(parentPub);

                // Only when a preview control already exists and the publication is not
                // PowerPoint-type: the document caption follows the new template name and the
                // design manager rescans the control.
                if (this.htmlControl != null && parentPub.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    this.HtmlControl.Name = tInfo.Name;
                    designManager.RescanDocument(this.HtmlControl);
                }

                return;
            }

            if (aNode.Tag is AlfaMappingInfo)
            {
                aNode.Text = aNode.Tag.ToString();

                AlfaPublicationDef parentPub = GetParentPublication(aNode);
                SetChanges(parentPub);

                return;
            }

            // A mappings-folder edit can add or reorder mappings, so its children are rebuilt from
            // the entry's list. Passing null as aSelObj keeps the current selection.
            if (IsNodeMappingsFolder(aNode) == true)
            {
                AlfaPublicationEntry parentEntry = GetParentEntry(aNode);
                BuildMappingsNode(aNode, parentEntry.Mappings, null);
                SetChanges(parentEntry.TopParent);
                return;
            }
        }

        /// <summary>
        /// Propagates state and rename changes to the "Reports" explorer, if one exists, by passing
        /// the computed image key to its report tree manager. Without that explorer nothing
        /// happens.
        /// </summary>
        private void UpdatePublicationTreeNodes(AlfaPublicationDef aPubDef, bool bRenamed)
        {
            string imgKey = GetPublicationStateNodeImageKey(aPubDef.State);

            AlfaDesignExplorer tmpTree = FindDesignExplorer("Reports");
            if (tmpTree == null)
            {
                return;
            }
            ReportDesignTreeManager reportManager = tmpTree.TreeManager as ReportDesignTreeManager;
            reportManager.UpdatePublicationTreeNodes(aPubDef, bRenamed, imgKey);
        }

        /// <summary>
        /// Only publication nodes count as objects owned by this manager, not entries, templates,
        /// mappings or folders.
        /// </summary>
        public override bool IsManagerObject(TreeNode aNode)
        {
            if (aNode == null) return false;

            if (aNode.Tag is AlfaPublicationDef) 
                return true;

            return false;
        }

        /// <summary>
        /// Menu order is object commands, then Save As for the root, publications and entries, then
        /// clipboard entries filtered by the CanCreate… checks, then navigation and node info. When
        /// AddRepositoryMenu returns true, it alone fills the menu.
        /// </summary>
        public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
            if (aNode == null) return;

            if (AddRepositoryMenu(cMenu, aNode) == true) return;

            FillObjectContextMenu(cMenu, aNode);

            AlfaUniEntry entry = null;

            if (aNode == publicationsRoot ||
                aNode.Tag is AlfaPublicationDef ||
                aNode.Tag is AlfaPublicationEntry)
            {
                cMenu.Add(Tr.Translate("Save As..."), new ActionHandler(CmSavePublicationAs));
                cMenu.AddSeparator();
            }

            if (CanCreateCutEntry(aNode) == true)
            {
                entry = AlfaMenuManager.CreateCutEntry();
                entry.Handler += new ActionHandler(this.CmCut);
                entry.Enabler += new ItemEnabler(this.CeCut);
                cMenu.AddEntry(entry);
            }

            if (CanCreateCopyEntry(aNode) == true)
            {
                entry = AlfaMenuManager.CreateCopyEntry();
                entry.Handler += new ActionHandler(this.CmCopy);
                entry.Enabler += new ItemEnabler(this.CeCopy);
                cMenu.AddEntry(entry);
            }

            if (CanCreatePasteEntry(aNode) == true)
            {
                entry = AlfaMenuManager.CreatePasteEntry();
                entry.Handler += new ActionHandler(this.CmPaste);
                entry.Enabler += new ItemEnabler(this.CePaste);
                cMenu.AddEntry(entry);
            }

            if (CanCreateDeleteEntry(aNode) == true)
            {
                entry = AlfaMenuManager.CreateDeleteEntry();
                entry.Handler += new ActionHandler(this.CmDelete);
                entry.Enabler += new ItemEnabler(this.CeDelete);
                cMenu.AddEntry(entry);
            }

            AddNavigationMenu(cMenu);

            AddNodeInfoMenu(aNode, cMenu);
        }

        /// <summary>
        /// Branches on SelectedNode rather than on aNode, and each branch returns after adding its
        /// entries. Adding entries or mappings is disabled while the publication is Active, which
        /// keeps an active publication's structure fixed.
        /// </summary>
        public override void FillObjectContextMenu(AlfaContextMenu aMenu, TreeNode aNode)
        {
            AlfaUniEntry entry = null;

            if (SelectedNode == publicationsRoot)
            {
                entry = new AlfaUniEntry("addPublication", Tr.Translate("Add Publication"), null, false);
                entry.Handler += new ActionHandler(CmAddPublication);
                aMenu.AddEntry(entry);
                aMenu.Add(Tr.Translate("Merge from File..."), new ActionHandler(CmMergePublicationsFromFile));
                aMenu.Add(Tr.Translate("Replace from File..."), new ActionHandler(CmReplacePublicationsFromFile));
                aMenu.AddSeparator();

                AddStateManipulatinoEntries(aMenu);
                return;
            }

            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef publication = (AlfaPublicationDef)SelectedNode.Tag;

                aMenu.Add(Tr.Translate("Show Usage..."), new ActionHandler(tree.CmShowObjectUsage));
                aMenu.AddSeparator();

                if (CanChangeState() == true)
                {
                    AddStateManipulatinoEntries(aMenu);
                }

                entry = new AlfaUniEntry("testPublication", Tr.Translate("Test Publication"), null, false);
                entry.Handler += new ActionHandler(this.CmTestPublication);
                entry.Enabler += new ItemEnabler(this.CeTestPublication);
                aMenu.AddEntry(entry);
                aMenu.AddSeparator();

                entry = new AlfaUniEntry("addPublicationEntry", Tr.Translate("Add Publication Entry"), null, false);
                entry.Handler += new ActionHandler(CmAddPublicationEntry);
                entry.Enabled = publication.State != AlfaReport.States.Active;
                aMenu.AddEntry(entry);

                aMenu.AddSeparator();
                return;
            }

            if (SelectedNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);

                entry = new AlfaUniEntry("addPublicationEntry", Tr.Translate("Add Publication Entry"), null, false);
                entry.Handler += new ActionHandler(CmAddPublicationEntry);
                entry.Enabled = parentPub.State != AlfaReport.States.Active;
                aMenu.AddEntry(entry);

                // The two branches split by document type: PowerPoint entries can add slide
                // mappings, and other entries can open their assigned template.
                if (parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("addMapping", Tr.Translate("Add Slide Mapping"), null, false);
                    entry.Handler += new ActionHandler(CmAddSlideMapping);
                    entry.Enabled = parentPub.State != AlfaReport.States.Active;
                    aMenu.Entries.Add(entry);
                }

                if (parentPub.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("showAssignedTemplate", Tr.Translate("Show Assigned Publication Template"), null, false);
                    entry.Enabler += new ItemEnabler(this.CeShowAssignedTemplate);
                    entry.Handler += new ActionHandler(CmShowAssignedTemplate);
                    aMenu.AddEntry(entry);
                }

                return;
            }

            if (IsNodeTemplatesFolder(SelectedNode) == true)
            {
                entry = new AlfaUniEntry("addTemplate", Tr.Translate("Add Publication Template"), null, false);
                entry.Handler += new ActionHandler(CmAddTemplate);
                aMenu.Entries.Add(entry);
                return;
            }

            if (IsNodeMappingsFolder(SelectedNode) == true)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                if (parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("addMapping", Tr.Translate("Add Slide Mapping"), null, false);
                    entry.Handler += new ActionHandler(CmAddSlideMapping);
                    entry.Enabled = parentPub.State != AlfaReport.States.Active;
                    aMenu.Entries.Add(entry);
                    return;
                }
            }

            // For a non-PowerPoint mapping the only command is showing its bookmark. For a
            // PowerPoint mapping a new slide mapping can be added only under a top-level mapping,
            // one whose Parent is null.
            if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                if (parentPub.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("showBookmarkInTemplate", Tr.Translate("Show Bookmark in Publication Template"), null, false);
                    entry.Handler += new ActionHandler(CmShowBookmarkInTemplate);
                    aMenu.Entries.Add(entry);
                    return;
                }

                if ((SelectedNode.Tag as AlfaMappingInfo).Parent == null)
                {
                    entry = new AlfaUniEntry("addMapping", Tr.Translate("Add Slide Mapping"), null, false);
                    entry.Handler += new ActionHandler(CmAddSlideMapping);
                    entry.Enabled = parentPub.State != AlfaReport.States.Active;
                    aMenu.Entries.Add(entry);
                    return;
                }
            }

            if (SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                if (GetParentPublication(SelectedNode).DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    entry = new AlfaUniEntry("showTemplate", Tr.Translate("Show Publication Template"), null, false);
                    entry.Handler += new ActionHandler(CmShowTemplate);
                    aMenu.AddEntry(entry);
                    aMenu.AddSeparator();
                }

                entry = new AlfaUniEntry("reloadTemplate", Tr.Translate("Reload Publication Template..."), null, false);
                entry.Handler += new ActionHandler(CmReloadTemplate);
                aMenu.Entries.Add(entry);

               
                entry = new AlfaUniEntry("saveTemplateToDisk", Tr.Translate("Save Publication Template to Disk..."), null, false);
                entry.Handler += new ActionHandler(CmSaveTemplateToDisk);
                aMenu.Entries.Add(entry);
                
                aMenu.AddSeparator();
                return;
            }

            if (IsNodePublicationGroupFolder(SelectedNode) == true)
            {
                aMenu.AddSeparator();
                AddStateManipulatinoEntries(aMenu);
                return;
            }
        }

        /// <summary>
        /// The three state commands each have an enabler, so the entry matching a publication's
        /// current state is greyed out.
        /// </summary>
        private void AddStateManipulatinoEntries(AlfaContextMenu aMenu)
        {
            aMenu.AddSeparator();
            aMenu.Add(Tr.Translate("Set Publication State to 'Plan' "), new ActionHandler(CmSetStateToPlan), new ItemEnabler(CeSetToPlan));
            aMenu.Add(Tr.Translate("Set Publication State to 'Active'"), new ActionHandler(CmSetStateToActive), new ItemEnabler(CeSetToActive));
            aMenu.Add(Tr.Translate("Set Publication State to 'Retired'"), new ActionHandler(CmSetStateToRetired), new ItemEnabler(CeSetToRetired));
            aMenu.AddSeparator();
        }

        /// <summary>
        /// Publication and entry nodes can always be cut. The root and folder nodes cannot.
        /// Mappings can only within PowerPoint-type publications, and any other node, such as a
        /// template, can. The mapping check looks at SelectedNode.
        /// </summary>
        public override bool CanCreateCutEntry(TreeNode aNode)
        {
            bool bCan = false;

            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                bCan = true;
            }
            else if (aNode == publicationsRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
            {
                bCan = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                bCan = GetParentPublication(SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode) == true)
            {
                bCan = false;
            }
            else 
            {
                bCan = true;
            }

            return bCan;
        }

        /// <summary>
        /// Same rules as for cut, applied to the copy entry.
        /// </summary>
        public override bool CanCreateCopyEntry(TreeNode aNode)
        {
            bool bCan = false;

            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                bCan = true;
            }
            else if (aNode == publicationsRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
            {
                bCan = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                bCan = GetParentPublication(SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode) == true)
            {
                bCan = false;
            }
            else
            {
                bCan = true;
            }
            return bCan;
        }

        /// <summary>
        /// Same rules as for cut, applied to the delete entry.
        /// </summary>
        public override bool CanCreateDeleteEntry(TreeNode aNode)
        {
            bool bCan = false;

            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                bCan = true;
            }
            else if (aNode == publicationsRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
            {
                bCan = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                bCan = GetParentPublication(SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode) == true)
            {
                bCan = false;
            }
            else
            {
                bCan = true;
            }

            return bCan;
        }

        /// <summary>
        /// Unlike the other checks, the root and the templates folder reach the final branch and
        /// allow paste. A mapping accepts paste only at the top level of a PowerPoint-type
        /// publication, and a mappings folder only in a PowerPoint-type publication.
        /// </summary>
        public override bool CanCreatePasteEntry(TreeNode aNode)
        {
            bool bCan = false;

            if (aNode.Tag is AlfaPublicationDef || aNode.Tag is AlfaPublicationEntry)
            {
                bCan = true;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo tmp = SelectedNode.Tag as AlfaMappingInfo;
                bCan = (GetParentPublication(SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint) && tmp.Parent == null;
            }
            else if (IsNodeMappingsFolder(aNode) == true)
            {
                bCan = GetParentPublication(SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodePublicationGroupFolder(aNode) == true)
            {
                bCan = false;
            }
            else
            {
                bCan = true;
            }

            return bCan;
        }

        public bool IsNodeTemplatesFolder(TreeNode aNode)
        {
            return aNode.Tag is string && (string)aNode.Tag == templateNodeTag;
        }

        public bool IsNodeMappingsFolder(TreeNode aNode)
        {
            return aNode.Tag is string && (string)aNode.Tag == mappingsNodeTag;
        }

        public bool IsNodePublicationGroupFolder(TreeNode aNode)
        {
            return aNode.Tag is string && (string)aNode.Tag == publicationGroupNodeTag;
        }

        /// <summary>
        /// The new publication is marked changed and created before it is placed. The second
        /// argument to CreateTreeNode is a TreeNode, which never equals the publication, so
        /// selection happens explicitly at the end. Every new publication gets an empty templates
        /// folder.
        /// </summary>
        protected void CmAddPublication(AlfaUniEntry anEntry)
        {
            BeginUpdate();

            AlfaPublicationDef pub = publicationManager.AddPublication();
            pub.Changed = true;
            pub.TechInfo.ChangeTechInfoAsCreated(false);
            TreeNode parentNode = publicationsRoot;

            if (string.IsNullOrEmpty(pub.Group) == false)
            {
                TreeNode groupNode = GetPublicationGroupNode(pub.Group);
                if (groupNode != null)
                {
                    parentNode = groupNode;
                }
            }

            TreeNode pubNode = CreateTreeNode(parentNode, pub, parentNode);
            CreateTemplatesNode(pubNode);

            EndUpdate();

            SetPropertyGridObject(this.SelectedNode);
            SetChanges(pub);

            this.tree.SelectedNode = pubNode;
            pubNode.EnsureVisible();
        }

        /// <summary>
        /// Adds the entry under the selected publication or entry through the IAlfaPublicationNode
        /// cast. The name is made unique, then the parameter name starts from that name and is made
        /// unique within the top publication. CreateTreeNode selects the new node, so the grid then
        /// shows the new entry.
        /// </summary>
        protected void CmAddPublicationEntry(AlfaUniEntry anEntry)
        {
            BeginUpdate();

            TreeNode parentNode = SelectedNode;
            AlfaPublicationEntry entry = ((IAlfaPublicationNode)SelectedNode.Tag).Nodes.Add();
            entry.Name = AlfaRunTimeEnv.ModelSource.PublicationManager.GetUniquePublicationEntryName(entry);
            entry.ParameterName = entry.Name;
            entry.ParameterName = AlfaRunTimeEnv.ModelSource.PublicationManager.GetUniqueParameterName(entry.TopParent, entry, entry.ParameterName);
            CreateTreeNode(parentNode, entry, entry);

            EndUpdate();

            SetPropertyGridObject(this.SelectedNode);
            SetChanges(entry.TopParent);
        }

        /// <summary>
        /// Each chosen file becomes a template whose document type follows the parent publication.
        /// Cancelling the dialog yields an empty array, so nothing is added. An exception stops the
        /// loop but leaves templates already added in place.
        /// </summary>
        protected void CmAddTemplate(AlfaUniEntry anEntry)
        {
            string[] filePaths = null;
            AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
            if (parentPub == null)
            {
                return;
            }

            AlfaPublicationDef.DocumentType docType = AlfaPublicationDef.DocumentType.Word;
            if (parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
            { 
                docType = AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
            {
                docType = AlfaPublicationDef.DocumentType.Word;
            }

            filePaths = GetTemplatesFromOpenFileDialog(true, docType);
            BeginUpdate();
            TreeNode parentNode = SelectedNode;
            try
            {
                for (int i = 0; i < filePaths.Length; i++)
                {
                    AlfaPublicationTemplateInfo tInfo = AlfaPublicationTemplateInfo.FromFile(ms, filePaths[i]);
                    tInfo.DocType = docType;
                    tInfo.Name = publicationManager.GetUniqueTemplateName(parentPub, tInfo);
                    tInfo.TechInfo.ChangeTechInfo();

                    parentPub.Templates.Add(tInfo);
                    CreateTreeNode(parentNode, tInfo, tInfo);

                    SetChanges(parentPub);
                }
            }
            catch (Exception e)
            {
                Gui.ShowError(tree, e);
            }
            EndUpdate();
        }

        /// <summary>
        /// Only PowerPoint-type publications accept slide mappings. The new mapping is added either
        /// to the entry's list (from the entry or its mappings folder) or as a child of the
        /// selected mapping. The affected level is then rebuilt with the new mapping passed as
        /// aSelObj so it ends up selected.
        /// </summary>
        protected void CmAddSlideMapping(AlfaUniEntry anEntry)
        {
            AlfaPublicationEntry entry = GetParentEntry(SelectedNode);
            if (entry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
            {
                return;
            }

            AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);

            BeginUpdate();
            TreeNode selectedNode = SelectedNode;
            try
            {
                if (selectedNode.Tag is AlfaPublicationEntry)
                {
                    AlfaMappingInfo map = entry.CreateNewMapping();
                    BuildPublicationEntryNode(SelectedNode, entry, map);
                }
                else if (IsNodeMappingsFolder(selectedNode) == true)
                {
                    AlfaMappingInfo map = entry.CreateNewMapping();
                    BuildMappingsNode(selectedNode, entry.Mappings, map);
                }
                else if (selectedNode.Tag is AlfaMappingInfo)
                {
                    AlfaMappingInfo parentMap = selectedNode.Tag as AlfaMappingInfo;
                    AlfaMappingInfo map = parentMap.CreateNewMapping();
                    BuildMappingsNode(selectedNode, parentMap.Nodes, map);
                }
                
                SetChanges(parentPub);
            }
            catch (Exception e)
            {
                Gui.ShowError(tree, e);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Reads a whole metamodel from the chosen XML file and merges its publications, passing
        /// false where the replace command passes true. The root's children are rebuilt afterwards,
        /// and the root is selected and expanded.
        /// </summary>
        protected void CmMergePublicationsFromFile(AlfaUniEntry anEntry)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = Tr.Translate("XML Files") + "(*.xml)|*.xml";
                dlg.RestoreDirectory = true;
                dlg.Multiselect = false;
                DialogResult dlgRes = dlg.ShowDialog();
                dlg.Dispose();
                if (dlgRes != DialogResult.OK)
                {
                    return;
                }

                if (Gui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to merge the publications?")) == false)
                {
                    return;
                }

                AlfaMetaModel tmpModelSource = new AlfaMetaModel();
                // The DTD check runs on the file before ReadXml parses it. The replace command
                // does the same.
                AlfaMetaModel.CheckXmlDtdProcessing(dlg.FileName);
                tmpModelSource.ReadXml(dlg.FileName);

                publicationManager.MergeContent(tmpModelSource.PublicationManager, false, IsDesignMode);
                SetChanges(null);

                BeginUpdate();
                CreatePublicationsTree(publicationManager.Publications, null);
                EndUpdate();

                this.SelectedNode = this.publicationsRoot;
                this.SelectedNode.Expand();
                this.SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                Gui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the merge command, but it confirms replacing all publications and passes
        /// true to MergeContent.
        /// </summary>
        protected void CmReplacePublicationsFromFile(AlfaUniEntry anEntry)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = Tr.Translate("XML Files") + "(*.xml)|*.xml";
                dlg.RestoreDirectory = true;
                dlg.Multiselect = false;
                DialogResult dlgRes = dlg.ShowDialog();
                dlg.Dispose();
                if (dlgRes != DialogResult.OK)
                {
                    return;
                }

                if (Gui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace all publications?")) == false)
                {
                    return;
                }

                AlfaMetaModel.CheckXmlDtdProcessing(dlg.FileName);
                AlfaMetaModel tmpModelSource = new AlfaMetaModel();
                tmpModelSource.ReadXml(dlg.FileName);

                publicationManager.MergeContent(tmpModelSource.PublicationManager, true, IsDesignMode);
                SetChanges(null);

                BeginUpdate();
                CreatePublicationsTree(publicationManager.Publications, null);
                EndUpdate();

                this.SelectedNode = this.publicationsRoot;
                this.SelectedNode.Expand();
                this.SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                Gui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Enabled only for an entry that has a template and belongs to a non-PowerPoint
        /// publication, since only such templates can be previewed.
        /// </summary>
        protected void CeShowAssignedTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationEntry parent = (AlfaPublicationEntry)SelectedNode.Tag;
            anEntry.Enabled = parent.HasTemplate && parent.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint;
        }

        /// <summary>
        /// Finds the mapping's entry through the manager, opens that entry's template in the
        /// preview, and then selects the bookmark whose name equals the mapping name.
        /// </summary>
        protected void CmShowBookmarkInTemplate(AlfaUniEntry anEntry)
        {
            AlfaMappingInfo map = (AlfaMappingInfo)SelectedNode.Tag;
            AlfaPublicationEntry parent = publicationManager.GetParentEntry(map);
            AlfaPublicationTemplateInfo tInfo = publicationManager.GetTemplateByGuid(parent.TemplateGuid);
            VisualizeTemplate(tInfo);

            this.HtmlControl.SelectBookmark(map.Name);
        }

        protected void CmShowTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)SelectedNode.Tag;
            VisualizeTemplate(tInfo);
        }

        protected void CmShowAssignedTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationEntry parent = (AlfaPublicationEntry)SelectedNode.Tag;
            AlfaPublicationTemplateInfo tInfo = publicationManager.GetTemplateByGuid(parent.TemplateGuid);
            VisualizeTemplate(tInfo);
        }

        /// <summary>
        /// Loads the template into the preview unless the control's Tag already equals it. Errors
        /// are shown to the user rather than thrown.
        /// </summary>
        private void VisualizeTemplate(AlfaPublicationTemplateInfo tInfo)
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                bool bForceReload = false;

                // if the document is already visualized then it isn't loaded again
                if (this.HtmlControl.Tag != null && ((AlfaPublicationTemplateInfo)this.HtmlControl.Tag).Equals(tInfo) == true)
                {
                    bForceReload = true;
                }

                if (bForceReload == false)
                {
                    LoadTemplateToHtmlControl(tInfo, false);
                }
            }
            catch (Exception ex)
            {
                Gui.ShowError(tree, ex);
            }

            this.Cursor = oldCursor;
        }

        /// <summary>
        /// Lazily creates the preview control, and creates it again after it has been disposed. The
        /// bookmark handler is attached to each new instance only, so it is never subscribed twice
        /// to the same control.
        /// </summary>
        AlfaHtmlWordControl HtmlControl
        {
            get
            {
                if (this.htmlControl == null || htmlControl.IsDisposed)
                {
                    this.htmlControl = new AlfaHtmlWordControl();
                    this.htmlControl.BookmarkClicked += new BookmarkNavigationEventHandler(OnHtmlPrviewBookmarkClicked);
                }

                return htmlControl; 
            }
        }
        /// <summary>
        /// Finds the mapping node for a bookmark clicked in the preview, trying three places in
        /// order: siblings of a selected mapping from the same template, mappings folders under the
        /// selection, then the mappings folder of the first entry that uses the previewed template.
        /// A match is selected and the tree takes focus.
        /// </summary>
        private void OnHtmlPrviewBookmarkClicked(string aBookmarkName)
        {
            TreeNode newNode = null;
            AlfaPublicationTemplateInfo preview = (AlfaPublicationTemplateInfo)this.htmlControl.Tag;

            if (this.SelectedNode.Tag is AlfaMappingInfo &&
                (this.SelectedNode.Tag as AlfaMappingInfo).ParentGuid.Equals(preview.Guid) == true)
            {
                newNode = GetMappingNodeFromMappingsSubTree(this.SelectedNode.Parent, aBookmarkName);
            }

            if (newNode == null)
            {
                newNode = GetMappingNodeByClickedBookmark(SelectedNode, aBookmarkName);
            }
            
            if (newNode == null)
            {
                AlfaPublicationEntryArray entries = publicationManager.GetPublicationEntriesByTemplate(preview);
                if (entries.Count > 0)
                {
                    // Search in only one publication entry
                    AlfaPublicationEntry entry = entries[0];
                    // Only the first of the entries returned is searched.
                    TreeNode entryNode = GetTreeNodeByTag(entry);
                    TreeNode mappigsFolderNode = GetTreeNodeByTag(mappingsNodeTag, entryNode.Nodes);
                    
                    if (mappigsFolderNode != null)
                    {
                        for (int i = 0; i < mappigsFolderNode.Nodes.Count; i++)
                        {
                            TreeNode node = mappigsFolderNode.Nodes[i];
                            if ((node.Tag as AlfaMappingInfo).Name.Equals(aBookmarkName) == true)
                            {
                                newNode = node;
                                break;
                            }
                        }
                    }
                }
            }

            if (newNode != null)
            {
                SelectedNode = newNode;
                newNode.EnsureVisible();
                this.tree.Focus();
            }
        }

        /// <summary>
        /// Opens the file through the shell, so the program registered for its extension shows it.
        /// </summary>
        private void VisualizeTestDocument(string aFilePath, string aWinWordControlCaption)
        {
            Process.Start(new ProcessStartInfo(aFilePath) { UseShellExecute = true });
        }

        /// <summary>
        /// Converts the template to HTML with a Word exporter and shows that file in the preview,
        /// recording the template in Tag. The control is added as a new design document only when
        /// no AlfaHtmlWordControl is open yet. Otherwise the design manager is told the document
        /// changed.
        /// </summary>
        private void LoadTemplateToHtmlControl(AlfaPublicationTemplateInfo tInfo, bool bForceReload)
        {
            bool bVisualized = false;
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control control = designManager.Documents[i] as Control;
                if (control is AlfaHtmlWordControl)
                {
                    bVisualized = true;
                    break;
                }
            }

            string pathToControl = GetTemplateFileDiskPath(tInfo, bForceReload, true);
            using (IWordExporter exporter = AlfaWordExportFactory.GetExporter(ms))
            {
                exporter.OpenDocument(pathToControl);
                string pathToHtml = exporter.SaveFormattedHtml(htmlControl.TempDirPath);
                this.HtmlControl.Navigate(pathToHtml);
                this.HtmlControl.Name = tInfo.Name;
                this.HtmlControl.Tag = tInfo;
            }

            if (bVisualized == false)
            {
                designManager.AddDocument(this.HtmlControl);
            }
            else
            {
                designManager.DocumentChanged(this.HtmlControl);
            }
        }

        /// <summary>
        /// Gets the template's file from the cache. The bytes are written to a new temporary file
        /// when no path is cached or a reload is forced. With bMarkFinal, a read-only-protected
        /// copy is saved under yet another name and the unprotected file is deleted. The cache then
        /// points at the protected copy, so a later call starts from that copy.
        /// </summary>
        private string GetTemplateFileDiskPath(AlfaPublicationTemplateInfo tInfo, bool bForceReload, bool bMarkFinal)
        {
            string filePath = tmpWordFileNames[tInfo.Guid];

            if (string.IsNullOrEmpty(filePath) | bForceReload)
            {
                filePath = CreateTempWordFileName(tInfo.Guid);

                File.WriteAllBytes(filePath, tInfo.Content);
            }

            if (bMarkFinal)
            {


                IWordExporter exporter = AlfaWordExportFactory.GetExporter(ms);

                // opening a word document
                exporter.OpenDocument(filePath);
                

                // set a document protection
                exporter.SetDocumentProtection(AlfaCore.AlfaBinaryExport.ProtectionType.ReadOnly);

                // saving a word document to *.docx
                string tmpFileName = CreateTempWordFileName(tInfo.Guid);
                exporter.Save(tmpFileName, AlfaCore.AlfaBinaryExport.WordFormatType.Word2007);
                exporter.Dispose();
                File.Delete(filePath);

                filePath = tmpFileName;
            }

            return filePath;
        }

        /// <summary>
        /// Builds the name from the temporary path, the Guid, a timestamp made of day, month, year,
        /// hours, minutes, seconds and four fractional digits, and ".docx". It records the name in
        /// the cache at once, so the cache entry changes even before any file exists.
        /// </summary>
        private string CreateTempWordFileName(string aTemplateGuid)
        {
            string fileName = AlfaRunTimeEnv.TmpPhysicalPath + aTemplateGuid + DateTime.Now.ToString("_ddMMyyyy_HHmmssffff") + ".docx";
            tmpWordFileNames[aTemplateGuid] = fileName;
            return fileName;
        }

        /// <summary>
        /// Testing is allowed only while the expand manager reports no unsaved changes.
        /// </summary>
        private void CeTestPublication(AlfaUniEntry anEntry)
        {
            anEntry.Enabled = ms.ExpandManager.Changed == false;
        }

        /// <summary>
        /// Generates the selected publication in test mode with a verbose log written to memory. A
        /// generation error selects the tree node it names. The log is shown only if it has text
        /// and no error occurred, and a successful run opens the generated document.
        /// </summary>
        protected void CmTestPublication(AlfaUniEntry anEntry)
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;

            AlfaLogWriter testPublicationLog = new AlfaLogWriter();
            testPublicationLog.IsVerboseMode = true;
            MemoryStream stream = new MemoryStream(1024);
            testPublicationLog.Open(stream);
            // The log writer is attached to the model context for the run and detached again in
            // finally, so later work does not write into this memory stream.
            ms.Context.LogWriter = testPublicationLog;

            bool bPublGenhasError = false;
            string testDocPath = string.Empty;
            try
            {
                using (AlfaPublicationGenerator pubGen = new AlfaPublicationGenerator(AlfaRunTimeEnv.ModelSource))
                {
                    pubGen.IsTestMode = true;
                    testDocPath = pubGen.GeneratePublication(pubDef, null, true)?.PhysicalFilePath;
                }
            }
            catch (AlfaPublicationGenerationException ex)
            {
                TreeNode errNode = GetTreeNodeByTag(ex.Node);
                errNode.Expand();
                errNode.EnsureVisible();
                this.tree.SelectedNode = errNode;
                Gui.ShowError(ex.Message);
                bPublGenhasError = true;
            }
            catch (Exception ex)
            {
                Gui.ShowError(ex.Message);
                bPublGenhasError = true;
            }
            finally
            {
                if (testPublicationLog != null)
                {
                    testPublicationLog.Flush();
                    stream.Position = 0;
                    string mess = new StreamReader(stream).ReadToEnd();
                    testPublicationLog.Close();
                    ms.Context.LogWriter = null;
                    if (mess != "" && !bPublGenhasError)
                    {
                        AlfaTextDlg textDlg = new AlfaTextDlg();
                        textDlg.Content = mess;
                        textDlg.ShowDialog();
                        textDlg.Dispose();
                    }
                }
            }
            this.Cursor = oldCursor;

            if (string.IsNullOrEmpty(testDocPath) == false)
            {
                this.VisualizeTestDocument(testDocPath, pubDef.Name);
                string tmpFileName = string.Format("TestPublication_{0}_{1}", AlfaGuid.New(), pubDef.Name);

                // The generated file goes into the cache under a fresh unique key, so Dispose
                // deletes it with the template files.
                this.tmpWordFileNames.Add(tmpFileName, testDocPath);
            }
        }

        /// <summary>
        /// A PowerPoint-type template is saved through the slide manager. Other templates are
        /// converted by a Word exporter, with the output format chosen from the extension the user
        /// typed.
        /// </summary>
        protected void CmSaveTemplateToDisk(AlfaUniEntry anEntry)
        {
            AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)SelectedNode.Tag;

            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                if (template.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    dlg.FileName = string.Format("{0}.pptx", template.Name);
                    dlg.Filter = "Microsoft PowerPoint files|*.pptx";
                    dlg.OverwritePrompt = true;
                    DialogResult result = dlg.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        using (MemoryStream stream = new MemoryStream(template.Content))
                        {
                            this.slideManager.SavePresentation(stream, dlg.FileName);
                        }
                    }
                }
                else
                {
                    dlg.FileName = string.Format("{0}.dot", template.Name);
                    dlg.Filter = "Microsoft Word files|*.dot;*.doc;*.dotx;*.docx";
                    dlg.OverwritePrompt = true;
                    WordFormatType type = WordFormatType.Dot;
                    DialogResult result = dlg.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        string gotFile = dlg.FileName;
                        string extension = System.IO.Path.GetExtension(gotFile);
                        // The comparison is exact, so for example ".DOCX" counts as unknown. An
                        // unknown extension gets ".dot" appended and keeps the Dot format, so
                        // "plan.txt" is saved as "plan.txt.dot".
                        if (extension == ".doc")
                            type = WordFormatType.Doc;
                        else if (extension == ".docx")
                            type = WordFormatType.Word2007;
                        else if (extension == ".dotx")
                            type = WordFormatType.Dotx;
                        else if (extension != ".dot")
                        {
                            gotFile += ".dot";
                        }
                        using (MemoryStream stream = new MemoryStream(template.Content))
                        {
                            using (IWordExporter exporter = AlfaWordExportFactory.GetExporter(ms))
                            {
                                // The stored content is always opened as the Doc format, whatever
                                // format it is then saved in.
                                exporter.OpenDocument(stream, WordFormatType.Doc);
                                exporter.Save(gotFile, type);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the template's content from a single chosen file, and does nothing on cancel.
        /// For Word-type publications each entry using the template reloads its mappings and gets a
        /// freshly built mappings folder. The preview is then refreshed, or the cached temporary
        /// file is dropped so the next preview writes it again.
        /// </summary>
        protected void CmReloadTemplate(AlfaUniEntry anEntry)
        {
            AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)SelectedNode.Tag;
            AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
            AlfaPublicationDef.DocumentType docType = tInfo.DocType;
            string[] filePaths = GetTemplatesFromOpenFileDialog(false, docType);

            if (filePaths.Length == 0)
            {
                return;
            }

            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // Reloading is not wrapped in a catch, so a failure propagates to the caller after
                // finally restores the cursor.
                tInfo.ReloadFromFile(ms, filePaths[0]);

                if (parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    this.slideManager.LoadTemplate(tInfo);
                    SetChanges(parentPub);
                }
                else
                {
                    AlfaPublicationEntryArray peArr = publicationManager.GetPublicationEntriesByTemplate(tInfo);
                    for (int i = 0; i < peArr.Count; i++)
                    {
                        bool bMappingsNodeExpanded = false;
                        AlfaPublicationEntry entry = peArr[i];
                        entry.ReloadMapping(ms, tInfo);
                        TreeNode entryNode = GetTreeNodeByTag(entry);
                        TreeNode mapNode = GetMappingsNode(entryNode);
                        if (mapNode != null)
                        {
                            mapNode.Remove();
                            bMappingsNodeExpanded = mapNode.IsExpanded;
                        }

                        TreeNode node = CreateMappingsNode(entryNode, entry, tInfo);
                        if (bMappingsNodeExpanded == true)
                        {
                            node.Expand();
                        }
                        SetChanges(entry.TopParent);
                    }
                    // The Tag is compared by reference, so only a preview showing this exact
                    // template object is reloaded, and a forced reload writes new bytes to disk.
                    if (htmlControl != null && htmlControl.IsDisposed == false && htmlControl.Tag == tInfo)
                    {
                        LoadTemplateToHtmlControl(tInfo, true);
                    }
                    else
                    {
                        string pathToFile = tmpWordFileNames[tInfo.Guid];
                        if (!string.IsNullOrEmpty(pathToFile) && File.Exists(pathToFile))
                        {
                            File.Delete(pathToFile);
                        }
                        tmpWordFileNames.Remove(tInfo.Guid);
                    }
                    tInfo.TechInfo.ChangeTechInfo();
                }
            }
            finally
            {
                this.Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Shortcut that uses the Word filter.
        /// </summary>
        private string[] GetTemplatesFromOpenFileDialog(bool bMultiSelect)
        {
            return GetTemplatesFromOpenFileDialog(bMultiSelect, AlfaPublicationDef.DocumentType.Word);
        }

        /// <summary>
        /// The filter follows the document type, and other types get no filter. The dialog is owned
        /// by the tree. Cancel returns an empty array, which is what lets CmAddTemplate add nothing
        /// and CmReloadTemplate return early.
        /// </summary>
        private string[] GetTemplatesFromOpenFileDialog(bool bMultiSelect, AlfaPublicationDef.DocumentType aDocType)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = bMultiSelect;
            switch (aDocType)
            {
                case AlfaPublicationDef.DocumentType.Word:
                    dlg.Filter = "Microsoft Word templates|*.dot;*.dotx";
                    break;
                case AlfaPublicationDef.DocumentType.PowerPoint:
                    dlg.Filter = "Microsoft PowerPoint|*.pptx";
                    break;
                default:
                    break;
            }
            DialogResult res = dlg.ShowDialog(tree);
            dlg.Dispose();

            if (res != DialogResult.OK)
            {
                return new string[0];
            }

            return dlg.FileNames;
        }

        /// <summary>
        /// Adds the four clipboard entries unconditionally, with an optional leading separator,
        /// unlike FillContextMenu, which filters them through the CanCreate… checks.
        /// </summary>
        private void AddStandardMenu(AlfaContextMenu aMenu, bool bSeparator)
        {
            if (bSeparator == true)
            {
                aMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }
            AlfaUniEntry entry;
            entry = AlfaMenuManager.CreateCutEntry();
            entry.Handler += new ActionHandler(this.CmCut);
            entry.Enabler += new ItemEnabler(this.CeCut);
            aMenu.AddEntry(entry);
            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += new ActionHandler(this.CmCopy);
            entry.Enabler += new ItemEnabler(this.CeCopy);
            aMenu.AddEntry(entry);
            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += new ActionHandler(this.CmPaste);
            entry.Enabler += new ItemEnabler(this.CePaste);
            aMenu.AddEntry(entry);
            entry = AlfaMenuManager.CreateDeleteEntry();
            entry.Handler += new ActionHandler(this.CmDelete);
            entry.Enabler += new ItemEnabler(this.CeDelete);
            aMenu.AddEntry(entry);
        }

        /// <summary>
        /// Copy runs before delete. Several delete paths ask for confirmation, so declining still
        /// leaves the object on the clipboard.
        /// </summary>
        internal void CmCut(AlfaUniEntry anEntry)
        {
            CmCopy(anEntry);
            CmDelete(anEntry);
        }

        /// <summary>
        /// Sets Enabled only in the listed cases and leaves it unchanged otherwise, for example for
        /// the root. Entries and templates can be cut only when their publication is not Active,
        /// and mappings only in PowerPoint-type publications.
        /// </summary>
        internal void CeCut(AlfaUniEntry entry)
        {
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                if (IsNodeMappingsFolder(SelectedNode.Parent) == false)
                {
                    entry.Enabled = CanChangePublication(SelectedNode);
                }
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry || SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                if (parentPub != null)
                {
                    entry.Enabled = parentPub.State != AlfaReport.States.Active;
                }
                else
                {
                    entry.Enabled = true;
                }
            }
            else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                entry.Enabled = parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
        }

        /// <summary>
        /// Serialises the selected object to a UTF-8 XML document and puts the text on the
        /// clipboard. The true argument keeps the data available after the application exits. A tag
        /// that is not IAlfaXmlSerializable copies nothing.
        /// </summary>
        internal void CmCopy(AlfaUniEntry anEntry)
        {
            TreeNode selectedNode = SelectedNode;
            if (selectedNode == null)
            {
                return;
            }
            if (selectedNode.Tag is IAlfaXmlSerializable)
            {
                MemoryStream stream = new MemoryStream(1024);
                AlfaXmlWriter writer = new AlfaXmlWriter(stream, Encoding.UTF8);
                writer.WriteStartDocument();
                ((IAlfaXmlSerializable)selectedNode.Tag).WriteXml(writer);
                writer.WriteEndDocument();
                writer.Flush();
                stream.Position = 0;
                string strGot = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                writer.Close();
                Clipboard.SetDataObject(strGot, true);
            }
        }


        /// <summary>
        /// Copy is enabled for most nodes. The folders are the exception, and mappings can be
        /// copied only in PowerPoint-type publications.
        /// </summary>
        internal void CeCopy(AlfaUniEntry entry)
        {
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                if (IsNodeMappingsFolder(SelectedNode.Parent) == false)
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
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                entry.Enabled = parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
            {
                entry.Enabled = true;
            }
        }

        /// <summary>
        /// Reads XML from the clipboard, preferring Unicode text and otherwise re-encoding plain
        /// text as UTF-8 bytes. It then hands the reader to the paste routine for the selected
        /// node's kind. Failures, including clipboard content that holds no matching element, are
        /// shown as warnings.
        /// </summary>
        internal void CmPaste(AlfaUniEntry anEntry)
        {
            TreeNode selNode = SelectedNode;

            if (selNode == null)
            {
                return;
            }

            XmlTextReader txtReader = null;
            try
            {
                IDataObject iData = Clipboard.GetDataObject();

                if (iData.GetDataPresent(DataFormats.UnicodeText) == true)
                {
                    txtReader = new XmlTextReader(new System.IO.StringReader((String)iData.GetData(DataFormats.UnicodeText)));
                }
                else if (iData.GetDataPresent(DataFormats.Text) == true)
                {
                    MemoryStream mem = new MemoryStream(1024);
                    string tmp = (String)iData.GetData(DataFormats.Text);
                    byte[] buff = Encoding.UTF8.GetBytes(tmp);
                    mem.Write(buff, 0, buff.Length);
                    mem.Seek(0, SeekOrigin.Begin);
                    txtReader = new XmlTextReader(mem);
                }
                else
                {
                    return;
                }
                // With no resolver, the reader does not fetch external entities or DTDs named in
                // the pasted text.
                txtReader.XmlResolver = null;

                // These checks are separate ifs, but a node matches at most one of them, so only
                // one paste routine consumes the reader.
                if (selNode == publicationsRoot)
                {
                    PasteInPublicationsRoot(txtReader, selNode);
                }

                if (selNode.Tag is AlfaPublicationDef)
                {
                    PasteInPublication(txtReader, selNode);
                }

                if (selNode.Tag is AlfaPublicationEntry)
                {
                    PasteInPublicationEntry(txtReader, selNode);
                }

                if (IsNodeTemplatesFolder(selNode) == true)
                {
                    PasteInTemplates(txtReader, selNode);
                }

                if (IsNodeMappingsFolder(selNode) == true)
                {
                    PasteInMappings(txtReader, selNode);
                }

                if (selNode.Tag is AlfaMappingInfo)
                {
                    PasteInMapInfo(txtReader, selNode);
                }
            }
            catch (Exception e)
            {
                Gui.ShowWarning(e.Message);
            }
            finally
            {
                if (txtReader != null)
                {
                    txtReader.Close();
                }
            }
        }

        /// <summary>
        /// Every "Template" element in the clipboard becomes a new template, so one paste can add
        /// several. The unique name is set before CreateCopy, and the copy is what gets added and
        /// shown. With no such element the method throws.
        /// </summary>
        private void PasteInTemplates(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool isOk = false;

            AlfaPublicationDef parentPub = GetParentPublication(aNode);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "Template")
                    {
                        AlfaPublicationTemplateInfo tInfo = new AlfaPublicationTemplateInfo();
                        tInfo.ReadXml(xmlReader);
                        tInfo.Name = publicationManager.GetUniqueTemplateName(parentPub, tInfo);
                        tInfo = tInfo.CreateCopy();
                        
                        parentPub.Templates.Add(tInfo);
                        SetChanges(parentPub);

                        BeginUpdate();

                        // The publication and its templates folder are found by searching the tree
                        // again, rather than through aNode, so the new node lands in the folder of
                        // the owning publication.
                        TreeNode pubNode = GetTreeNodeByTag(parentPub, publicationsRoot.Nodes);
                        TreeNode templatesFolderNode = GetTreeNodeByTag(templateNodeTag, pubNode.Nodes);
                        CreateTreeNode(templatesFolderNode, tInfo, tInfo);

                        EndUpdate();

                        isOk = true;
                    }
                }
            }

            if (isOk == false)
            {
                throw new Exception(Tr.Translate("The clipboard does not contain a template."));
            }
        }

        /// <summary>
        /// Each pasted mapping is bound to the entry's template Guid and renamed to be unique among
        /// the entry's mappings. The folder is then rebuilt with the new mapping selected.
        /// </summary>
        private void PasteInMappings(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool isOk = false;

            AlfaPublicationDef parentPub = GetParentPublication(aNode);
            AlfaPublicationEntry parentEntry = this.GetParentEntry(aNode);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "Mapping")
                    {
                        AlfaMappingInfo map = new AlfaMappingInfo(parentEntry.TemplateGuid);
                        map.ReadXml(xmlReader);
                        map.Name = parentEntry.Mappings.GetUniqueMappingName(map.Name);

                        parentEntry.Mappings.Add(map);
                        SetChanges(parentPub);

                        BeginUpdate();
                        BuildMappingsNode(aNode, parentEntry.Mappings, map);
                        EndUpdate();

                        isOk = true;
                    }
                }
            }

            if (isOk == false)
            {
                throw new Exception(Tr.Translate("The clipboard does not contain mapping information."));
            }
        }

        /// <summary>
        /// Pasted mappings become children of the selected mapping. Their own children are cleared,
        /// so a paste adds exactly one level below it.
        /// </summary>
        private void PasteInMapInfo(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool isOk = false;

            AlfaPublicationDef parentPub = GetParentPublication(aNode);
            AlfaPublicationEntry parentEntry = this.GetParentEntry(aNode);
            AlfaMappingInfo parentMap = aNode.Tag as AlfaMappingInfo;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "Mapping")
                    {
                        AlfaMappingInfo map = new AlfaMappingInfo(parentEntry.TemplateGuid);
                        map.ReadXml(xmlReader);
                        map.Nodes.Clear();
                        map.Name = parentMap.Nodes.GetUniqueMappingName(map.Name);

                        parentMap.AddMapInfo(map);
                        SetChanges(parentPub);

                        BeginUpdate();
                        BuildMappingsNode(aNode, parentMap.Nodes, map);
                        EndUpdate();

                        isOk = true;
                    }
                }
            }

            if (isOk == false)
            {
                throw new Exception(Tr.Translate("The clipboard does not contain mapping information."));
            }
        }

        /// <summary>
        /// Adds each pasted entry as a child of the selected entry. EnsureEntryNames is run against
        /// the top publication before the entry is attached.
        /// </summary>
        private void PasteInPublicationEntry(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool isOk = false;

            AlfaPublicationEntry parentEntry = (AlfaPublicationEntry)aNode.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "PublicationEntry")
                    {
                        AlfaPublicationEntry child = new AlfaPublicationEntry();
                        child.ReadXml(xmlReader);
                        publicationManager.EnsureEntryNames(parentEntry.TopParent, child);

                        parentEntry.Nodes.Add(child);
                        SetChanges(parentEntry.TopParent);

                        BeginUpdate();
                        CreatePublicationEntryNode(aNode, child, child);
                        EndUpdate();
                        isOk = true;
                    }
                }
            }

            if (isOk == false)
            {
                throw new Exception(Tr.Translate("The clipboard does not contain a publication entry."));
            }
        }

        /// <summary>
        /// Same as pasting into an entry, but the new entries become top-level children of the
        /// publication.
        /// </summary>
        private void PasteInPublication(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool isOk = false;

            AlfaPublicationDef parentPub = (AlfaPublicationDef)aNode.Tag;
           
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "PublicationEntry")
                    {
                        AlfaPublicationEntry child = new AlfaPublicationEntry();
                        child.ReadXml(xmlReader);
                        publicationManager.EnsureEntryNames(parentPub, child);

                        parentPub.Nodes.Add(child);
                        SetChanges(parentPub);

                        BeginUpdate();
                        CreatePublicationEntryNode(aNode, child, child);
                        EndUpdate();
                        
                        isOk = true;
                    }
                }
            }

            if (isOk == false)
            {
                throw new Exception(Tr.Translate("The clipboard does not contain a publication entry."));
            }
        }

        /// <summary>
        /// Each pasted publication gets a unique name, is marked as newly created, and is added
        /// under the root rather than under a group folder. CreatePublicationNode selects it.
        /// </summary>
        private void PasteInPublicationsRoot(XmlTextReader xmlReader, TreeNode aNode)
        {
            bool isOk = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "Publication")
                    {
                        AlfaPublicationDef aPubDef = new AlfaPublicationDef();
                        aPubDef.ReadXml(xmlReader);                        

                        aPubDef.Name = publicationManager.GetUniquePublicationName(aPubDef);
                        aPubDef.TechInfo.ChangeTechInfoAsCreated(false);

                        publicationManager.Publications.Add(aPubDef);
                        SetChanges(aPubDef);

                        BeginUpdate();

                        CreatePublicationNode(publicationsRoot, aPubDef, aPubDef);
                        EndUpdate();
                        isOk = true;
                    }
                }
            }

            if (isOk == false)
            {
                throw new Exception(Tr.Translate("The clipboard does not contain a publication definition."));
            }
        }

        /// <summary>
        /// Starts disabled and enables paste per node kind, following the same rules as
        /// CanCreatePasteEntry except that targets inside an Active publication stay disabled. The
        /// root is always enabled.
        /// </summary>
        private void CePaste(AlfaUniEntry entry)
        {
            entry.Enabled = false;
            
            if (SelectedNode == null)
            {
                return;
            }

            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                if (IsNodeMappingsFolder(SelectedNode.Parent) == false)
                {
                    entry.Enabled = CanChangePublication(SelectedNode);
                    return;
                }
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry || SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
                return;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo map = SelectedNode.Tag as AlfaMappingInfo;
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                entry.Enabled = (parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint) && (map.Parent == null);
                return;
            }
            else if (IsNodeMappingsFolder(SelectedNode) == true)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                entry.Enabled = (parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
                return;
            }
            else if (IsNodeTemplatesFolder(SelectedNode) == true)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
                return;
            }
            else if (SelectedNode == publicationsRoot)
            {
                entry.Enabled = true;
                return;
            }
        }

        /// <summary>
        /// Dispatches by tag type. Folder nodes and the root match no branch, so delete does
        /// nothing for them.
        /// </summary>
        internal void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode selNode = SelectedNode;
            if (selNode == null)
            {
                return;
            }

            if (selNode.Tag is AlfaPublicationDef)
            {
                DeletePublicationDef();
                return;
            }

            if (selNode.Tag is AlfaPublicationEntry)
            {
                DeletePublicationEntry();
                return;
            }

            if (selNode.Tag is AlfaPublicationTemplateInfo)
            {
                DeleteTemplate();
                return;
            }

            if (selNode.Tag is AlfaMappingInfo)
            {
                DeleteMappingInfo();
                return;
            }
        }

        /// <summary>
        /// Removes the mapping from its parent mapping's Nodes when it is nested, otherwise from
        /// the entry's Mappings, without asking for confirmation. The parent tree node is selected
        /// afterwards.
        /// </summary>
        private void DeleteMappingInfo()
        {
            TreeNode selNode = SelectedNode;
            AlfaMappingInfo map = selNode.Tag as AlfaMappingInfo;
            AlfaPublicationDef parentPub = GetParentPublication(selNode);
            AlfaMappingInfoArray mapList = GetParentEntry(selNode).Mappings;

            if (map.Parent != null)
            {
                mapList = map.Parent.Nodes;
            }

            mapList.Remove(map);

            SetChanges(parentPub);

            BeginUpdate();
            TreeNode newSelNode = selNode.Parent;
            selNode.Parent.Nodes.Remove(selNode);
            SelectedNode = newSelNode;
            EndUpdate();
        }

        /// <summary>
        /// After confirmation: any preview document is closed, mappings folders of entries using
        /// this template are removed from the tree, the manager drops the associations, and the
        /// template node is removed.
        /// </summary>
        private void DeleteTemplate()
        {
            if (Gui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected template?")) == false)
            {
                return;
            }

            AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
            AlfaPublicationTemplateInfo tInfo = (AlfaPublicationTemplateInfo)SelectedNode.Tag;
            BeginUpdate();

            // Visualized documents
            if (htmlControl != null)
            {
                // Compares each document with the cached control, so only that preview is removed
                // from the design manager.
                for (int i = 0; i < designManager.Documents.Count; i++)
                {
                    object document = designManager.Documents[i];
                    if (document == htmlControl)
                    {
                        designManager.RemoveDocument(document as Control);
                    }
                }
            }

            RemoveTemplateAssociationsFromNodes(tInfo, publicationsRoot);
            publicationManager.RemoveTemplateAssociations(tInfo, true);

            SelectedNode.Remove();

            SetChanges(parentPub);

            EndUpdate();
        }

        /// <summary>
        /// Walks the whole subtree. An entry whose template Guid matches loses its first mappings
        /// folder, and the walk then continues through the node's remaining children.
        /// </summary>
        private void RemoveTemplateAssociationsFromNodes(AlfaPublicationTemplateInfo aTemplate, TreeNode aPublicationNode)
        {
            if ((aPublicationNode.Tag is AlfaPublicationEntry) && ((AlfaPublicationEntry) aPublicationNode.Tag).TemplateGuid.Equals(aTemplate.Guid))
            {
                // find mappings folder node
                for (int i = 0; i < aPublicationNode.Nodes.Count; i++)
                {
                    TreeNode node = aPublicationNode.Nodes[i];
                    if (IsNodeMappingsFolder(node) == true)
                    {
                        aPublicationNode.Nodes.Remove(node);
                        break;
                    }
                }
            }

            for (int counter = 0; counter < aPublicationNode.Nodes.Count; counter++)
            {
                TreeNode child = aPublicationNode.Nodes[counter];
                RemoveTemplateAssociationsFromNodes(aTemplate, child);
            }
        }

        /// <summary>
        /// Walks up from the node itself, so a publication node returns its own tag. It returns
        /// null when no ancestor is a publication, for example for the root or a group folder.
        /// </summary>
        private AlfaPublicationDef GetParentPublication(TreeNode aNode)
        {
            for (TreeNode tmp = aNode; tmp != null; tmp = tmp.Parent)
            {
                if (tmp.Tag is AlfaPublicationDef)
                {
                    return (AlfaPublicationDef)tmp.Tag;
                }
            }

            return null;
        }

        /// <summary>
        /// Same upward walk for entries. Mapping and mappings-folder nodes always have an entry
        /// ancestor, because they are only built under entry nodes.
        /// </summary>
        private AlfaPublicationEntry GetParentEntry(TreeNode aNode)
        {
            for (TreeNode tmp = aNode; tmp != null; tmp = tmp.Parent)
            {
                if (tmp.Tag is AlfaPublicationEntry)
                {
                    return tmp.Tag as AlfaPublicationEntry;
                }
            }

            return null;
        }

        private List<TreeNode> GetAllTreeNodesByTag(object aTag)
        {
            return GetAllTreeNodesByTag(aTag, this.Nodes);
        }

        /// <summary>
        /// Collects every node whose Tag is the same object reference, in depth-first order,
        /// including nested matches below a match.
        /// </summary>
        private List<TreeNode> GetAllTreeNodesByTag(object aTag, TreeNodeCollection aNodeCollection)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                TreeNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    nodes.Add(node);
                }
                List<TreeNode> found = GetAllTreeNodesByTag(aTag, node.Nodes);
                if (found.Count > 0)
                {
                    nodes.AddRange(found);
                }
            }
            return nodes;
        }

        private TreeNode GetTreeNodeByTag(object aTag)
        {
            return GetTreeNodeByTag(aTag, this.Nodes);
        }

        /// <summary>
        /// Depth-first, pre-order, reference comparison. It returns the first match or null, and a
        /// match stops the search before its own children are examined.
        /// </summary>
        private TreeNode GetTreeNodeByTag(object aTag, TreeNodeCollection aNodeCollection)
        {
            TreeNode foundNode = null;
            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                TreeNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    foundNode = node;
                    break;
                }
                else
                {
                    foundNode = GetTreeNodeByTag(aTag, node.Nodes);
                    if (foundNode != null)
                    {
                        break;
                    }
                }
            }
            return foundNode;
        }

        /// <summary>
        /// Checks the start node if it is a mappings folder, then its direct children: a mappings
        /// folder child is searched by bookmark name, and any other child is searched recursively.
        /// The first hit wins.
        /// </summary>
        private TreeNode GetMappingNodeByClickedBookmark(TreeNode aStartingNode, string aBookmarkName)
        {
            TreeNode newNode = null;

            if (IsNodeMappingsFolder(aStartingNode) == true)
            {
                newNode = GetMappingNodeFromMappingsSubTree(aStartingNode, aBookmarkName);
            }

            if (newNode == null)
            {
                // note: only the direct child can be a mapping folder!
                for (int i = 0; i < aStartingNode.Nodes.Count; i++)
                {
                    TreeNode node = aStartingNode.Nodes[i];
                    if (IsNodeMappingsFolder(node) == true)
                    {
                        newNode = GetMappingNodeFromMappingsSubTree(node, aBookmarkName);
                        if (newNode != null)
                        {
                            break;
                        }
                        continue;
                    }

                    newNode = GetMappingNodeByClickedBookmark(node, aBookmarkName);
                    if (newNode != null)
                    {
                        break;
                    }
                }
            }

            return newNode;
        }


        /// <summary>
        /// Matches only direct children by mapping name. It casts each tag to AlfaMappingInfo,
        /// relying on mappings folders holding only mapping nodes.
        /// </summary>
        private TreeNode GetMappingNodeFromMappingsSubTree(TreeNode aMappingsParentNode, string aBookmark)
        {
            TreeNode newNode = null;
            for (int i = 0; i < aMappingsParentNode.Nodes.Count; i++)
            {
                TreeNode node = aMappingsParentNode.Nodes[i];
                if ((node.Tag as AlfaMappingInfo).Name.Equals(aBookmark) == true)
                {
                    newNode = node;
                    break;
                }
            }

            return newNode;
        }

        /// <summary>
        /// Only a publication sitting directly under the root or under a group folder is deleted,
        /// after confirmation. It is removed from the manager and the tree, marked changed, and
        /// then detached from every report.
        /// </summary>
        private void DeletePublicationDef()
        {
            TreeNode selNode = SelectedNode;

            if ((selNode.Parent != null && selNode.Parent == publicationsRoot) ||
                IsNodePublicationGroupFolder(selNode.Parent))
            {
                if (Gui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected publication?")) == false)
                {
                    return;
                }

                bool bDetachFromReport = true;

                AlfaPublicationDef pubDef = (AlfaPublicationDef)selNode.Tag;
                publicationManager.RemovePublication(pubDef);

                BeginUpdate();
                selNode.Remove();
                EndUpdate();

                SetChanges(pubDef);

                if (bDetachFromReport == true)
                {
                    DetachPublicationFromAnyReport(pubDef);
                }
            }
        }

        /// <summary>
        /// Reports reference publications by name. Every report listing the name has it removed,
        /// has the matching node removed from under the report's node in this tree if present, and
        /// is marked changed.
        /// </summary>
        private void DetachPublicationFromAnyReport(AlfaPublicationDef aPubDef)
        {
            AlfaReportManager reportManager = ms.ReportManager;
            for (int i = 0; i < reportManager.Reports.Count; i++)
            {
                AlfaReport report = reportManager.Reports[i];
                if (report.PublicationDefs.Contains(aPubDef.Name) == true)
                {
                    TreeNode repNode = GetTreeNodeByTag(report);
                    if (repNode != null)
                    {
                        TreeNode pubDefNode = GetTreeNodeByTag(aPubDef, repNode.Nodes);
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
        /// After confirmation, the entry is removed from its parent's Nodes, whether that parent is
        /// an entry or the publication, and its node from the tree. The owning publication is
        /// marked changed.
        /// </summary>
        private void DeletePublicationEntry()
        {
            if (Gui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected publication entry?")) == false)
            {
                return;
            }

            TreeNode selNode = SelectedNode;
            AlfaPublicationDef parentPub = GetParentPublication(selNode);
            AlfaPublicationEntry entry = (AlfaPublicationEntry)selNode.Tag;
            entry.Parent.Nodes.Remove(entry);
            selNode.Parent.Nodes.Remove(selNode);

            SetChanges(parentPub);
        }

        /// <summary>
        /// False when the node has no owning publication or that publication is Active.
        /// </summary>
        private bool CanChangePublication(TreeNode aNode)
        {
            bool bCan = false;

            AlfaPublicationDef parentPub = GetParentPublication(aNode);
            if (parentPub != null)
            {
                bCan = parentPub.State != AlfaReport.States.Active;
            }

            return bCan;
        }

        /// <summary>
        /// Enabled is left unchanged for nodes outside the listed kinds, such as the root and group
        /// folders.
        /// </summary>
        internal void CeDelete(AlfaUniEntry entry)
        {
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry || SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = CanChangePublication(SelectedNode);
            }
            else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef parentPub = GetParentPublication(SelectedNode);
                entry.Enabled = parentPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
        }

        /// <summary>
        /// Sets a single publication, a group, or every publication under the root to Active and
        /// saves each to the database. Pending model changes are checked and saved first, and a
        /// false result from that check cancels the command. The selection is stored so the next
        /// rescan can restore it.
        /// </summary>
        private void CmSetStateToActive(AlfaUniEntry entry)
        {
            try
            {
                storedSelObj = SelectedNode.Tag;

                if (!CheckAndSaveMMChanges()) return;

                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    pubDef.State = AlfaReport.States.Active;
                    SetPublicationImage(SelectedNode);
                    this.publicationManager.SaveIntoDatabase(pubDef, true);

                    UpdatePublicationTreeNodes(pubDef, false);
                }
                else if (IsNodePublicationGroupFolder(SelectedNode) == true)
                {
                    string groupName = SelectedNode.Text;
                    TreeNode groupNode = GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        // Groups are walked breadth-first: child folders append their children to
                        // the list while it is iterated, so nested groups are reached without
                        // recursion.
                        List<TreeNode> nodes = new List<TreeNode>();
                        for (int i = 0; i < groupNode.Nodes.Count; i++)
                        {
                            nodes.Add(groupNode.Nodes[i]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pub = (AlfaPublicationDef)nodes[i].Tag;
                                // In light design mode, private publications are skipped. Outside
                                // light mode, every publication is changed.
                                if (pub.IsPrivate() == false || !this.IsDesignLightMode)
                                {
                                    pub.State = AlfaReport.States.Active;
                                    pub.Changed = true;
                                    this.publicationManager.SaveIntoDatabase(pub, true);
                                }
                            }
                            else if (IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int n = 0; n < nodes[i].Nodes.Count; n++)
                                {
                                    nodes.Add(nodes[i].Nodes[n]);
                                }
                            }
                        }
                    }
                    // A final save of all publications follows the individual saves, and
                    // SetPublicationImage then refreshes the images of the whole group or root.
                    publicationManager.SaveIntoDatabase(true);
                    SetPublicationImage(SelectedNode);
                }
                else if (SelectedNode == this.publicationsRoot)
                {
                    TreeNode nodeRoot = this.publicationsRoot;
                    if (nodeRoot != null)
                    {
                        List<TreeNode> nodes = new List<TreeNode>();
                        for (int i = 0; i < nodeRoot.Nodes.Count; i++)
                        {
                            nodes.Add(nodeRoot.Nodes[i]);
                        }
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pub = (AlfaPublicationDef)nodes[i].Tag;
                                if (pub.IsPrivate() == false || !this.IsDesignLightMode)
                                {
                                    pub.State = AlfaReport.States.Active;
                                    pub.Changed = true;
                                    this.publicationManager.SaveIntoDatabase(pub, true);
                                }
                            }
                            else if(IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int n = 0; n < nodes[i].Nodes.Count; n++)
                                {
                                    nodes.Add(nodes[i].Nodes[n]);
                                }
                            }
                        }
                    }
                    publicationManager.SaveIntoDatabase(true);
                    SetPublicationImage(SelectedNode);
                }
                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                Gui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Same flow as the Active command, with state Plan. Here the single publication is also
        /// marked Changed before it is saved.
        /// </summary>
        private void CmSetStateToPlan(AlfaUniEntry entry)
        {
            try
            {
                if (!CheckAndSaveMMChanges()) return;

                this.Cursor = Cursors.WaitCursor;

                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    pubDef.State = AlfaReport.States.Plan;
                    SetPublicationImage(SelectedNode);
                    pubDef.Changed = true;
                    this.publicationManager.SaveIntoDatabase(pubDef, true);

                    UpdatePublicationTreeNodes(pubDef, false);
                }
                else if (IsNodePublicationGroupFolder(SelectedNode) == true)
                {
                    string groupName = SelectedNode.Text;
                    TreeNode groupNode = GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        List<TreeNode> nodes = new List<TreeNode>();
                        for (int i = 0; i < groupNode.Nodes.Count; i++)
                        {
                            nodes.Add(groupNode.Nodes[i]);
                        }
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pub = (AlfaPublicationDef)nodes[i].Tag;
                                if (pub.IsPrivate() == false || !this.IsDesignLightMode)
                                {
                                    pub.State = AlfaReport.States.Plan;
                                    pub.Changed = true;
                                    this.publicationManager.SaveIntoDatabase(pub, true);
                                }
                            }
                            else if (IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int n = 0; n < nodes[i].Nodes.Count; n++)
                                {
                                    nodes.Add(nodes[i].Nodes[n]);
                                }
                            }
                        }
                    }
                    this.publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }
                else if (SelectedNode == this.publicationsRoot)
                {
                    TreeNode nodeRoot = this.publicationsRoot;
                    if (nodeRoot != null)
                    {
                        List<TreeNode> nodes = new List<TreeNode>();
                        for (int i = 0; i < nodeRoot.Nodes.Count; i++)
                        {
                            nodes.Add(nodeRoot.Nodes[i]);
                        }
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pub = (AlfaPublicationDef)nodes[i].Tag;
                                if (pub.IsPrivate() == false || !this.IsDesignLightMode)
                                {
                                    pub.State = AlfaReport.States.Plan;
                                    pub.Changed = true;
                                    this.publicationManager.SaveIntoDatabase(pub, true);
                                }
                            }
                            else if(IsNodePublicationGroupFolder(nodes[i]) == true)
                            {
                                for (int n = 0; n < nodes[i].Nodes.Count; n++)
                                {
                                    nodes.Add(nodes[i].Nodes[n]);
                                }
                            }
                        }
                    }
                    this.publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }
                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                Gui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Same flow as the Plan command, with state Retired.
        /// </summary>
        private void CmSetStateToRetired(AlfaUniEntry entry)
        {
            try
            {
                if (!CheckAndSaveMMChanges()) return;

                if (SelectedNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)SelectedNode.Tag;
                    pubDef.State = AlfaReport.States.Retired;
                    SetPublicationImage(SelectedNode);
                    pubDef.Changed = true;
                    this.publicationManager.SaveIntoDatabase(pubDef, true);

                    UpdatePublicationTreeNodes(pubDef, false);
                }
                else if (IsNodePublicationGroupFolder(SelectedNode) == true)
                {
                    string groupName = SelectedNode.Text;
                    TreeNode groupNode = GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        List<TreeNode> nodes = new List<TreeNode>();
                        for (int i = 0; i < groupNode.Nodes.Count; i++)
                        {
                            nodes.Add(groupNode.Nodes[i]);
                        }
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pub = (AlfaPublicationDef)nodes[i].Tag;
                                if (pub.IsPrivate() == false || !this.IsDesignLightMode)
                                {
                                    pub.State = AlfaReport.States.Retired;
                                    pub.Changed = true;
                                    this.publicationManager.SaveIntoDatabase(pub, true);
                                }
                            }
                            else if (IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int n = 0; n < nodes[i].Nodes.Count; n++)
                                {
                                    nodes.Add(nodes[i].Nodes[n]);
                                }
                            }
                        }
                    }
                    this.publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }
                else if (SelectedNode == this.publicationsRoot)
                {
                    TreeNode nodeRoot = this.publicationsRoot;
                    if (nodeRoot != null)
                    {
                        List<TreeNode> nodes = new List<TreeNode>();
                        for (int i = 0; i < nodeRoot.Nodes.Count; i++)
                        {
                            nodes.Add(nodeRoot.Nodes[i]);
                        }
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pub = (AlfaPublicationDef)nodes[i].Tag;
                                if (pub.IsPrivate() == false || !this.IsDesignLightMode)
                                {
                                    pub.State = AlfaReport.States.Retired;
                                    pub.Changed = true;
                                    this.publicationManager.SaveIntoDatabase(pub, true);
                                }
                            }
                            else if(IsNodePublicationGroupFolder(nodes[i]) == true)
                            {
                                for (int n = 0; n < nodes[i].Nodes.Count; n++)
                                {
                                    nodes.Add(nodes[i].Nodes[n]);
                                }
                            }
                        }
                    }
                    this.publicationManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(SelectedNode);
                }
                SetPropertyGridObject(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                Gui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// Always enabled on the root and group folders. For other nodes the default state is
        /// Active, so a non-publication node leaves the entry disabled. A publication enables it
        /// unless it is already Active.
        /// </summary>
        private void CeSetToActive(AlfaUniEntry entry)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) == true || SelectedNode == this.publicationsRoot)
            {
                entry.Enabled = true;
                return;
            }

            AlfaReport.States state = AlfaReport.States.Active;

            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                state = ((AlfaPublicationDef)SelectedNode.Tag).State;
            }

            entry.Enabled = state != AlfaReport.States.Active;
        }

        /// <summary>
        /// In light design mode a publication's state may change only if it is not private and the
        /// license manager matches its design workspaces. Every other case returns true.
        /// </summary>
        internal bool CanChangeState()
        {
            if (this.IsDesignLightMode == true)
            {
                AlfaPublicationDef pub = SelectedNode.Tag as AlfaPublicationDef;
                if (pub != null)
                {
                    return !pub.IsPrivate() && ms.LicenseManager.IsMatchWorkspaces_Design(pub);
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as the Active enabler, with Plan.
        /// </summary>
        private void CeSetToPlan(AlfaUniEntry entry)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) == true || SelectedNode == this.publicationsRoot)
            {
                entry.Enabled = true;
                return;
            }

            AlfaReport.States state = AlfaReport.States.Plan;

            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                state = ((AlfaPublicationDef)SelectedNode.Tag).State;
            }

            entry.Enabled = state != AlfaReport.States.Plan;
        }

        /// <summary>
        /// Same rule as the Active enabler, with Retired.
        /// </summary>
        private void CeSetToRetired(AlfaUniEntry entry)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) == true || SelectedNode == this.publicationsRoot)
            {
                entry.Enabled = true;
                return;
            }

            AlfaReport.States state = AlfaReport.States.Retired;

            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                state = ((AlfaPublicationDef)SelectedNode.Tag).State;
            }

            entry.Enabled = state != AlfaReport.States.Retired;
        }

        /// <summary>
        /// Writes the root's publications, one publication, or one entry into a file with an
        /// "BriritorPublication" root element.
        /// </summary>
        private void CmSavePublicationAs(AlfaUniEntry anEntry)
        {
            // The default file name comes from Utils.CreateFileNameWithTime. From the root, every
            // publication in the manager is written, including hidden ones the tree does not show.
            // The writer is closed in finally even after an error.
            AlfaXmlWriter xmlWriter = null;
            try
            {
                TreeNode selNode = SelectedNode;

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "xml files (*.xml)|*.xml";
                dlg.RestoreDirectory = true;
                dlg.FileName = Utils.CreateFileNameWithTime("BriritorPublication", "xml");
                DialogResult dlgRes = dlg.ShowDialog();
                dlg.Dispose();
                if (dlgRes != DialogResult.OK)
                {
                    return;
                }
                xmlWriter = new AlfaXmlWriter(dlg.FileName, Encoding.UTF8);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("BriritorPublication");
                if (selNode == publicationsRoot)
                {
                    for (int i = 0; i < publicationManager.Publications.Count; i++)
                    {
                        publicationManager.Publications[i].WriteXml(xmlWriter);
                    }
                }
                else if (selNode.Tag is AlfaPublicationDef)
                {
                    ((AlfaPublicationDef)selNode.Tag).WriteXml(xmlWriter);
                }
                else if (selNode.Tag is AlfaPublicationEntry)
                {
                    ((AlfaPublicationEntry)selNode.Tag).WriteXml(xmlWriter);
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
            catch (Exception ex)
            {
                Gui.ShowError(ex.Message);
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }
        }
        /// <summary>
        /// Deletes each cached temporary file that still exists, logging a failure and moving on to
        /// the next file, before base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (tmpWordFileNames != null)
            {
                for (int i = 0; i < tmpWordFileNames.Count; i++)
                {
                    string filePath = tmpWordFileNames[i];
                    if (File.Exists(filePath) == true)
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                        }
                    }
                }
            }

            base.Dispose();
        }

    }
}
