/*
 * Builds an explorer tree of publication definitions, their nested entries, mapping folders and
 * template folders, and handles that tree's context menus, property grid, clipboard, state changes
 * and file import and export. RescanTree recreates the root and pubRoot, then
 * CreatePublicationsTree lays down the group folders before the publications, so that each grouped
 * publication can be hung under its group node. Each tree node carries either its model object or
 * a marker string for folder nodes in Tag, and most handlers dispatch on that Tag's type and walk
 * up Parent links to find the owning publication or entry. Most edits update the model through
 * pubManager or the model objects, rebuild or remove the affected tree nodes, and then call
 * SetChanges with the owning publication. The Ce* methods only set menu item enablement from the
 * selected node, while the Cm* methods carry out the commands.
 */
using System;

using System.IO;
using System.Text;
using System.ComponentModel;

using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen.Expand;
using AlfaCore.AlfaBinaryExport;
using PrideRen;
using PrideRen.PowerPoint;
using System.Collections.Generic;

namespace ZendeLin.Expand
{
    /// <summary>
    /// Holds the Publications node and the publication manager as shared state, so pubRoot must be
    /// rebuilt through RescanTree before the identity checks against it in the menu and command
    /// handlers can match.
    /// </summary>
    public class PublicationDesigner : ExpandDesigner
    {
        private const string ModuleName = "PublicationDesigner";
        /// <summary>
        /// Relative folder fragment that already ends in a backslash, so a file name can be
        /// appended to it directly.
        /// </summary>
        public const string PreviewPath = "Preview\\";

        #region local fields

        /// <summary>
        /// The Publications node directly under the explorer root. It is replaced on every
        /// RescanTree, and many handlers compare nodes to it by reference, so a node from an
        /// earlier tree never counts as the root.
        /// </summary>
        private AlfaExplNode pubRoot;
        /// <summary>
        /// Folder nodes store one of these three marker strings in Tag instead of a model object.
        /// The Is*Folder predicates compare against them with string equality. All group folders
        /// share the same marker, so a group's name is carried only in the node's Text.
        /// </summary>
        private readonly string templateNodeTag = "TEMPLATES_NODE";
        private readonly string mappingsNodeTag = "MAPPINGS_NODE";
        private readonly string publicationGroupNodeTag = "PUBLICATION_GROUP_NODE";

        private AlfaNameValueCollection tmpWordFileNames;
        /// <summary>
        /// Exposed through TemplatePathHash, which returns this same instance, so callers that
        /// change its contents change what this designer sees.
        /// </summary>
        private System.Collections.Hashtable templatePathHash = new System.Collections.Hashtable();
        /// <summary>
        /// Publication store taken from the model source's expand manager in the constructor.
        /// Sorting, lookups, unique-name generation, merging, removal and saving all go through it.
        /// </summary>
        private IPublicationDesignManager pubManager;
        /// <summary>
        /// A single instance created with the designer. It writes PowerPoint templates to disk and
        /// is handed to every MappingInfoDescriptor built for the property grid.
        /// </summary>
        private AsposeSlideManager slideManager;

        #endregion


        /// <summary>
        /// Takes its publication manager from the supplied model source, so the designer always
        /// works on that source's publications.
        /// </summary>
        public PublicationDesigner(AlfaModelSource ms, AlfaCore.Design.ExpandModule.Designers aDesignerType)
            : base(ms, aDesignerType)
        {
            this.pubManager = ms.ExpandManager.PublicationManager;
            this.tmpWordFileNames = new AlfaNameValueCollection();
            // The paste helpers throw this message when the clipboard XML contains no element of
            // the kind the target node accepts.
            this.pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");
            this.slideManager = new AsposeSlideManager();
        }

        public System.Collections.Hashtable TemplatePathHash
        {
            get { return this.templatePathHash; }
        }

        /// <summary>
        /// Forwards to the base implementation unchanged. Callers here pass the publication that
        /// owns an edit, a report after detaching, or null after a merge or replace.
        /// </summary>
        public override void SetChanges(object anObj)
        {
            base.SetChanges(anObj);
        }

        /// <summary>
        /// Runs before a command executes and stops it by throwing AlfaSolutionException. Help
        /// requests return at once, and only CmShowTemplate is handled. For that command it
        /// resolves the template, publication and entry from the selected node, points the event at
        /// the template editor view with a temporary instance, and stores the three objects in
        /// Globals for the editor.
        /// </summary>
        public void PreprocessEvent(PresentationEvent e)
        {

            if (e.Type == PresentationEventType.ShowHelp)
            {
                return;
            }

            //preprocess action that preceeds executing command.
            //Can prevent execution by throwing AlfaSolutionException



            if (e.ActionInfo.Name == "CmShowTemplate")
            {
                // These three stay null for any selected node type other than the three handled
                // below, which then leads to the exception further down.
                AlfaPublicationTemplateInfo template = null;
                AlfaPublicationDef publication = null;
                AlfaPublicationEntry entry = null;

                if (this.SelectedNode.Tag is AlfaPublicationTemplateInfo)
                {
                    template = this.SelectedNode.Tag as AlfaPublicationTemplateInfo;
                    publication = GetParentPublication(this.SelectedNode);

                    // A template node has no single entry of its own, so the first entry that uses
                    // the template is taken. If no entry uses it, entry stays null, and the editor
                    // still opens because only the publication and the template are required.
                    AlfaPublicationEntryArray entryArray = this.pubManager.GetPublicationEntriesByTemplate(template);
                    if (entryArray.Count > 0)
                    {
                        entry = entryArray[0];
                    }

                }
                else if (this.SelectedNode.Tag is AlfaPublicationEntry)
                {
                    entry = this.SelectedNode.Tag as AlfaPublicationEntry;
                    publication = GetParentPublication(this.SelectedNode);
                    template = this.pubManager.GetTemplateByGuid(entry.TemplateGuid);
                }
                else if (this.SelectedNode.Tag is AlfaMappingInfo)
                {
                    AlfaMappingInfo mapInfo = this.SelectedNode.Tag as AlfaMappingInfo;
                    publication = GetParentPublication(this.SelectedNode);
                    // This is pubManager's GetParentEntry, which looks up the entry from the
                    // mapping object, not the private tree-walking GetParentEntry of this class.
                    // The entry's TemplateGuid then selects the template.
                    entry = pubManager.GetParentEntry(mapInfo);
                    template = this.pubManager.GetTemplateByGuid(entry.TemplateGuid);
                }

                // An entry node can still fail here when GetTemplateByGuid finds no template for
                // the entry's TemplateGuid, so the check covers that case as well as a missing
                // publication.
                if (publication == null || template == null)
                {
                    throw new AlfaSolutionException(
                        String.Format(Tr.Translate("A publication template cannot be displayed for an unknown publication."))
                            );
                }



                // The view name is fixed. Whatever view the action carried before is overwritten.
                string instanceView = "PublicationTemplateEditor";
                e.ActionInfo.View = instanceView;
                AlfaViewDef classView = this.ModelSource.ViewManager.GetEditViewDef(e.ActionInfo.View);
                if (classView == null)
                {
                    throw new AlfaSolutionException(
                        String.Format(Tr.Translate("Publication template editor {0} has not been found."), e.ActionInfo.View)
                            );
                }
                // If the view's class cannot be found, no instance is created and Globals are left
                // untouched, but no exception is raised, so the command still proceeds.
                AlfaClass anObjClass = this.ms.FindClassByName(classView.ClassName);
                if (anObjClass != null)
                {
                    e.ActionInfo.Instance = this.ms.CreateTmpInstance(anObjClass);

                    // The editor reads these three keys. Entry may be null when a template node
                    // with no using entries is shown.
                    this.Globals["Template"] = template;
                    this.Globals["Publication"] = publication;
                    this.Globals["Entry"] = entry;
                }





            }
        }

        /// <summary>
        /// Rebuilds the whole designer tree and selects the node whose Tag is aSelObj, if one is
        /// created. Any exception is only written to the debug log, so a failure leaves a partly
        /// built tree and no message for the user.
        /// </summary>
        public override void RescanTree(object aSelObj)
        {
            try
            {
                // The old root's children are cleared before a new root object replaces it, which
                // detaches every node handed out earlier, including the previous pubRoot.
                this.Explorer.rootNode.ClearNodes();
                this.Explorer.rootNode = new AlfaExplNode(Tr.Translate("Publication Designer"));
                this.Explorer.rootNode.Tag = "Publication Designer";
                this.Explorer.rootNode.Picture = "folder_open";
                this.Explorer.rootNode.IsExpanded = true;
                this.Explorer.rootNode.HasMenu = false;

                //
                //  Publication root
                //
                this.pubRoot = this.Explorer.rootNode.CreateNode(Tr.Translate("Publications")) as AlfaExplNode;
                pubRoot.HasMenu = true;
                pubRoot.Tag = "Publications";
                pubRoot.Picture = "Group";
                pubRoot.IsExpanded = true;

                CreatePublicationsTree(aSelObj);
            }
            catch (System.Exception innerEx)
            {
                LogHelper.WriteDebug(LogSubjects.Error, innerEx.Message, innerEx);
            }
        }

        /// <summary>
        /// The type test guards the cast. Nodes that carry model objects, or null Tags, return
        /// false.
        /// </summary>
        public bool IsNodeTemplatesFolder(AlfaExplNode aNode)
        {
            return aNode.Tag is string && ((string)aNode.Tag == this.templateNodeTag);
        }

        public bool IsNodeMappingsFolder(AlfaExplNode aNode)
        {
            return aNode.Tag is string && ((string)aNode.Tag == this.mappingsNodeTag);
        }

        public bool IsNodePublicationGroupFolder(AlfaExplNode aNode)
        {
            return aNode.Tag is string && ((string)aNode.Tag == this.publicationGroupNodeTag);
        }

        /// <summary>
        /// Group folders must exist before publications are placed, because GetPublicationGroupNode
        /// searches pubRoot's direct children by text. Publications.Sort() reorders the manager's
        /// own list in place, so it also changes the order used by CmSavePublicationAs. Hidden
        /// publications get no node at all.
        /// </summary>
        private void CreatePublicationsTree(object aSelObj)
        {
            pubRoot.ClearNodes();
            //sort by name
            this.pubManager.Publications.Sort();

            //sort by name
            AlfaStrArray publicationGroups = this.pubManager.GetPublicationGroups();
            // Sorted here and again inside BuildPublicationGroupsNodes. The second sort works on
            // the same array in place.
            publicationGroups.Sort();
            this.BuildPublicationGroupsNodes(publicationGroups);

            for (int i = 0; i < this.pubManager.Publications.Count; i++)
            {
                AlfaPublicationDef pubDef = this.pubManager.Publications[i];
                //hidden definitions are not shown in tree
                if (pubDef.Visibility != Visibility.Hidden)
                {
                    // Publications with an empty Group are hung directly under pubRoot. Otherwise
                    // the group folder whose Text equals the Group value is used.
                    AlfaExplNode group = pubRoot;

                    if (pubDef.Group != "")
                    {
                        group = GetPublicationGroupNode(pubDef.Group);
                    }

                    this.CreatePublicationNode(group, pubDef, aSelObj);
                }

            }
        }

        /// <summary>
        /// Creates the single Publication Templates folder that BuildPublicationNode appends after
        /// a publication's entries. The marker Tag lets IsNodeTemplatesFolder recognize it.
        /// </summary>
        private AlfaExplNode CreateTemplatesNode(AlfaExplNode aParentNode)
        {
            AlfaExplNode node = aParentNode.CreateNode(Tr.Translate("Publication Templates")) as AlfaExplNode;
            node.HasMenu = true;
            node.Picture = "Group";
            node.Tag = this.templateNodeTag;

            return node;
        }

        /// <summary>
        /// Creates the publication's own node and then fills in its children, passing aSelObj down
        /// so that any descendant whose Tag is that object becomes selected.
        /// </summary>
        internal AlfaExplNode CreatePublicationNode(AlfaExplNode aParentNode, AlfaPublicationDef aPublication, Object aSelObj)
        {
            AlfaExplNode node = CreateTreeNode(aParentNode, aPublication, aSelObj);
            BuildPublicationNode(node, aPublication, aSelObj);
            return node;
        }

        /// <summary>
        /// Clears the node, then adds every top-level entry, each with its own subtree, and finally
        /// one templates folder holding every template. Entries therefore always come before the
        /// templates folder among a publication's children.
        /// </summary>
        private void BuildPublicationNode(AlfaExplNode aNode, AlfaPublicationDef aPublication, Object aSelObj)
        {
            aNode.ClearNodes();

            for (int i = 0; i < aPublication.Nodes.Count; i++)
            {
                AlfaPublicationEntry pnode = aPublication.Nodes[i];
                CreatePublicationEntryNode(aNode, pnode, aSelObj);
            }

            AlfaExplNode templateNode = this.CreateTemplatesNode(aNode);
            AlfaPublicationTemplateInfoArray templates = aPublication.Templates;
            for (int i = 0; i < templates.Count; i++)
            {
                this.CreateTreeNode(templateNode, templates[i], aSelObj);
            }
        }

        /// <summary>
        /// Creates the entry node first, so the recursive build below has a parent to attach its
        /// child entries and mappings folder to.
        /// </summary>
        private AlfaExplNode CreatePublicationEntryNode(AlfaExplNode aParentNode, AlfaPublicationEntry aPubEntry, Object aSelObj)
        {
            AlfaExplNode entryNode = CreateTreeNode(aParentNode, aPubEntry, aSelObj);

            BuildPublicationEntryNode(entryNode, aPubEntry, aSelObj);


            return entryNode;
        }

        /// <summary>
        /// Recurses through child entries before adding the mappings folder, so the folder is
        /// always the entry's last child. PowerPoint publications get a mappings folder on every
        /// entry. Other document types get one only when the entry HasTemplate. For example, a Word
        /// entry without a template ends up with only its child entries.
        /// </summary>
        private void BuildPublicationEntryNode(AlfaExplNode aNode, AlfaPublicationEntry aPubEntry, object aSelObj)
        {
            aNode.ClearNodes();
            for (int i = 0; i < aPubEntry.Nodes.Count; i++)
            {
                AlfaPublicationEntry anEntry = aPubEntry.Nodes[i];

                CreatePublicationEntryNode(aNode, anEntry, aSelObj);
            }

            // The document type is taken from TopParent, the publication at the top of the entry
            // chain, so nested entries follow their publication's type.
            if (aPubEntry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
            {
                CreateMappingsNode(aNode, aPubEntry, aSelObj);
            }
            else
            {
                if (aPubEntry.HasTemplate)
                {
                    CreateMappingsNode(aNode, aPubEntry, aSelObj);
                }
            }
        }

        /// <summary>
        /// CreateTreeNode uses the marker string as both Tag and initial Text and finds no image
        /// for it. The Text is then replaced with the visible folder name while the Tag keeps the
        /// marker.
        /// </summary>
        private AlfaExplNode CreateMappingsNode(AlfaExplNode aParentNode, AlfaPublicationEntry anEntry, object aSelObj)
        {
            AlfaExplNode mappingsNode = CreateTreeNode(aParentNode, this.mappingsNodeTag, aSelObj);
            mappingsNode.Text = Tr.Translate("Mappings");
            BuildMappingsNode(mappingsNode, anEntry.Mappings, aSelObj);
            return mappingsNode;
        }

        /// <summary>
        /// Clears the folder and recreates one node per mapping, recursing into each mapping's
        /// Nodes. A null array leaves the folder empty. The same method is reused to rebuild the
        /// children of a mapping node, for nested mappings.
        /// </summary>
        private void BuildMappingsNode(AlfaExplNode aNode, AlfaMappingInfoArray anArray, object aSelObj)
        {
            aNode.ClearNodes();
            if (anArray != null)
            {
                for (int i = 0; i < anArray.Count; i++)
                {
                    AlfaExplNode mapNode = this.CreateTreeNode(aNode, anArray[i], aSelObj);
                    if (anArray[i].Nodes != null && anArray[i].Nodes.Count > 0)
                    {
                        BuildMappingsNode(mapNode, anArray[i].Nodes, aSelObj);
                    }
                }
            }
        }

        /// <summary>
        /// Only the node's direct children are searched, and the first mappings folder found is
        /// returned. Null means the entry currently has no such folder.
        /// </summary>
        private AlfaExplNode GetMappingsNode(AlfaExplNode anEntryNode)
        {
            AlfaExplNode mappingsNode = null;
            if (anEntryNode.HasSubNodes)
            {
                for (int i = 0; i < anEntryNode.Nodes.Count; i++)
                {
                    AlfaExplNode node = anEntryNode.Nodes[i];
                    if (this.IsNodeMappingsFolder(node))
                    {
                        mappingsNode = node;
                        break;
                    }
                }
            }
            return mappingsNode;
        }

        /// <summary>
        /// Chooses the image key from the Tag's type, uses the Tag's ToString() as the text, and
        /// selects the new node when aSelObj is the very same object. The == test on object is
        /// reference equality, so an equal but distinct object, or a boxed value, never triggers
        /// selection.
        /// </summary>
        private AlfaExplNode CreateTreeNode(AlfaExplNode aParentNode, object aNodeTag, Object aSelObj)
        {
            String imageKey = String.Empty;
            if (aNodeTag is AlfaPublicationDef)
            {
                AlfaPublicationDef plan = (AlfaPublicationDef)aNodeTag;
                imageKey = this.GetPublicationStateNodeImageKey(plan.State);
            }
            if (aNodeTag is AlfaPublicationEntry)
            {
                imageKey = "PublicationEntry";
            }
            if (aNodeTag is AlfaPublicationTemplateInfo)
            {
                imageKey = "WordTemplate";
            }
            if (aNodeTag is AlfaMappingInfo)
            {
                imageKey = "PublicationMapping";
            }

            // Marker strings and unknown types keep an empty image key. Each of the four type
            // tests is checked independently, and a later match would overwrite an earlier key.
            AlfaExplNode node = aParentNode.CreateNode(aNodeTag.ToString()) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aNodeTag;
            node.Picture = imageKey;
            if (aNodeTag == aSelObj)
            {
                this.SelectNode(node);
            }
            return node;
        }

        /// <summary>
        /// Each group becomes a folder directly under pubRoot, with the group name as Text and the
        /// shared group marker as Tag. Groups are not nested here, and two equal names would
        /// produce two folders, of which the lookup only ever finds the first.
        /// </summary>
        private void BuildPublicationGroupsNodes(AlfaStrArray aGroupsArray)
        {
            aGroupsArray.Sort();
            for (int i = 0; i < aGroupsArray.Count; i++)
            {
                String pubGroup = aGroupsArray[i];

                AlfaExplNode node = pubRoot.CreateNode(pubGroup) as AlfaExplNode;
                node.HasMenu = true;
                node.Tag = this.publicationGroupNodeTag;
                node.Picture = "Folder";
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, or when no direct child of pubRoot is a group
        /// folder whose Text matches exactly. Matching uses ordinal string equality, so a differing
        /// letter case does not match.
        /// </summary>
        private AlfaExplNode GetPublicationGroupNode(String aGroupName)
        {
            AlfaExplNode groupNode = null;
            if (!String.IsNullOrEmpty(aGroupName))
            {
                if (this.pubRoot.HasSubNodes)
                {
                    for (int i = 0; i < this.pubRoot.Nodes.Count; i++)
                    {
                        AlfaExplNode node = this.pubRoot.Nodes[i];
                        if (IsNodePublicationGroupFolder(node))
                        {
                            if (node.Text == aGroupName)
                            {
                                groupNode = node;
                                break;
                            }
                        }
                    }
                }
            }
            return groupNode;
        }


        /// <summary>
        /// States other than Active, Plan and Retired yield an empty key, which leaves the node
        /// without an image.
        /// </summary>
        private String GetPublicationStateNodeImageKey(AlfaReport.States aState)
        {
            String imageKey = String.Empty;
            switch (aState)
            {
                case AlfaReport.States.Active:
                    imageKey = "PublicationDefActive";
                    break;
                case AlfaReport.States.Plan:
                    imageKey = "PublicationDefPlan";
                    break;
                case AlfaReport.States.Retired:
                    imageKey = "PublicationDefRetired";
                    break;
            }
            return imageKey;
        }

        /// <summary>
        /// Refreshes the state image of a publication node. For a group folder, it looks up the
        /// folder again by its Text and recurses over that folder's children. For pubRoot, it
        /// recurses over all of pubRoot's children. Any other node is left unchanged. This lets the
        /// state commands call it once on whichever node was selected.
        /// </summary>
        private void SetPublicationImage(AlfaExplNode aNode)
        {
            AlfaPublicationDef def = null;
            if (aNode.Tag is AlfaPublicationDef)
            {
                def = aNode.Tag as AlfaPublicationDef;
            }
            else
            {
                if (IsNodePublicationGroupFolder(aNode))
                {
                    // The lookup by name returns the first group folder with this Text, which is
                    // the same node unless two groups share a name.
                    AlfaExplNode gn = this.GetPublicationGroupNode(aNode.Text);
                    if (gn != null)
                    {
                        for (int i = 0; i < gn.Nodes.Count; i++)
                        {
                            this.SetPublicationImage(gn.Nodes[i]);
                        }
                    }
                    return;
                }

                if (aNode == this.pubRoot)
                {
                    for (int i = 0; i < this.pubRoot.Nodes.Count; i++)
                    {
                        this.SetPublicationImage(this.pubRoot.Nodes[i]);
                    }

                    return;
                }
            }

            if (def == null)
                return;

            aNode.Picture = this.GetPublicationStateNodeImageKey(def.State);
        }

        /// <summary>
        /// Walks upward starting at the node itself, so a publication node returns its own
        /// definition. A node outside any publication, such as pubRoot or a group folder, yields
        /// null.
        /// </summary>
        public AlfaPublicationDef GetParentPublication(AlfaExplNode aNode)
        {
            AlfaExplNode parentPubNode = GetParentPublicationNode(aNode);
            if (parentPubNode != null)
                return parentPubNode.Tag as AlfaPublicationDef;
            else
                return null;
        }

        /// <summary>
        /// Starts at the node itself and returns the nearest entry. For a mapping inside nested
        /// entries, the innermost entry wins. Nodes above every entry yield null.
        /// </summary>
        private AlfaPublicationEntry GetParentEntry(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaPublicationEntry)
                {
                    return aNode.Tag as AlfaPublicationEntry;
                }
                else
                    aNode = aNode.Parent as AlfaExplNode;
            }

            return null;
        }

        /// <summary>
        /// Same upward walk as GetParentEntry, but it returns the node rather than its Tag, which
        /// CmReloadTemplate needs in order to refresh the publication's subtree.
        /// </summary>
        private AlfaExplNode GetParentPublicationNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaPublicationDef)
                {
                    return aNode;
                }
                else
                    aNode = aNode.Parent as AlfaExplNode;
            }

            return null;
        }

        /// <summary>
        /// Starts below the explorer root, so the root node itself is never matched. An empty tree
        /// returns an empty array.
        /// </summary>
        private AlfaExplNodeArray GetAllTreeNodesByTag(object aTag)
        {
            if (base.Explorer.rootNode.HasSubNodes)
            {
                return GetAllTreeNodesByTag(aTag, base.Explorer.rootNode.Nodes);
            }
            else
                return new AlfaExplNodeArray();
        }

        /// <summary>
        /// Depth-first preorder collection. A node is added before its descendants, and Tag
        /// equality here is reference equality on object, so one model object shown under several
        /// parents yields every one of those nodes.
        /// </summary>
        private AlfaExplNodeArray GetAllTreeNodesByTag(object aTag, AlfaExplNodeArray aNodeCollection)
        {
            AlfaExplNodeArray result = new AlfaExplNodeArray();
            if (aNodeCollection == null)
                return result;

            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                AlfaExplNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    result.Add(node);
                }
                AlfaExplNodeArray subNodes = GetAllTreeNodesByTag(aTag, node.Nodes);
                if (subNodes.Count > 0)
                {
                    result.AddRange(subNodes);
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the whole tree below the explorer root and returns the first match in preorder,
        /// or null.
        /// </summary>
        private AlfaExplNode GetTreeNodeByTag(object aTag)
        {
            AlfaExplNode result = null;
            if (base.Explorer.rootNode.HasSubNodes)
            {
                result = GetTreeNodeByTag(aTag, base.Explorer.rootNode.Nodes);
            }
            return result;

        }

        /// <summary>
        /// Also used with a report node's children to search a single subtree, as
        /// DetachPublicationFromAnyReport does.
        /// </summary>
        private AlfaExplNode GetTreeNodeByTag(object aTag, AlfaExplNodeArray aNodeCollection)
        {
            AlfaExplNode result = null;

            if (aNodeCollection == null)
                return result;

            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                AlfaExplNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    return node;
                }
                // The recursive result is kept only if found. Otherwise the loop moves to the next
                // sibling, and a miss in the last sibling leaves result null.
                result = GetTreeNodeByTag(aTag, node.Nodes);
                if (result != null)
                    break;
            }


            return result;
        }

        /// <summary>
        /// Builds the grid descriptor that matches the node's Tag type, shows it in the grid, and
        /// subscribes the base OnNodeChanged handler to its member and method change events. Nodes
        /// without a matching descriptor, including group and templates folders, return null and
        /// leave the grid as it was.
        /// </summary>
        public override AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode)
        {

            AlfaObjDescriptor descr = null;

            if (aNode.Tag is AlfaPublicationDef)
            {

                AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
                descr = new PublicationDefDescriptor(base.Grid, pubDef);
            }
            else if (aNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationEntry pubEntryDef = (AlfaPublicationEntry)aNode.Tag;
                descr = new PublicationEntryDescriptor(base.Grid, pubEntryDef);
            }
            else if (aNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo templateInfo = (AlfaPublicationTemplateInfo)aNode.Tag;
                // The template descriptor receives the owning publication, found by walking up
                // through the templates folder.
                AlfaPublicationDef parentDef = GetParentPublication(aNode);

                descr = new TemplateInfoDescriptor(base.Grid, templateInfo, parentDef);
            }
            else if (aNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo mapInfo = (AlfaMappingInfo)aNode.Tag;
                // A mapping's descriptor needs its entry, found by the tree walk, which returns
                // the innermost entry above the mapping.
                AlfaPublicationEntry parentEntry = GetParentEntry(aNode);
                descr = new MappingInfoDescriptor(base.Grid, mapInfo, parentEntry);

                (descr as MappingInfoDescriptor).SlideManager = this.slideManager;
            }

            else if (IsNodeMappingsFolder(aNode))
            {
                // A mappings folder gets an array descriptor only for PowerPoint publications
                // whose entry already has at least one mapping. An empty or non-PowerPoint folder
                // gets none.
                AlfaPublicationEntry parentEntry = GetParentEntry(aNode);
                if (parentEntry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint &&
                    parentEntry.Mappings != null && parentEntry.Mappings.Count > 0)
                {
                    descr = new MappingInfoArrayDescriptor(base.Grid, parentEntry);
                }
            }

            if (descr != null)
            {
                base.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(base.OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(base.OnNodeChanged);
            }
            return descr;


        }

        /// <summary>
        /// Applies a grid edit back to the tree in a fixed order: update the tech info, rename the
        /// model object if the node text no longer matches its name, refresh the node for the
        /// edited type, and finally call SetChanges with the owning publication. The order matters
        /// because the type branches re-read names and rebuild children only after the rename.
        /// </summary>
        public override void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd)
        {
            object nodeTag = aNode.Tag;

            if (nodeTag is IIxviDexInfo)
            {
                ((IIxviDexInfo)nodeTag).TechInfo.ChangeTechInfo();
            }

            // The node's Text is compared with the object's Name. When they differ, the rename
            // runs through AlfaMMDesignManager so the name change is applied to the model rather
            // than only to the tree label.
            if (nodeTag is IDefAttributes &&
          !(((IDefAttributes)nodeTag).Name.Equals(aNode.Text)))
            {
                AlfaMMDesignManager.RenameObject(this.ms, (IDefAttributes)nodeTag, aNode.Text, null);
            }

            if (aNode.Tag is AlfaPublicationDef)
            {

                AlfaPublicationDef pd1 = (AlfaPublicationDef)aNode.Tag;
                // After any rename, the label is taken from the model again, so tree and model
                // names agree.
                aNode.Text = pd1.Name;
                PublicationDefDescriptor descr = pd.Owner as PublicationDefDescriptor;
                if (descr != null)
                {
                    AlfaPublicationDef baseObject = (AlfaPublicationDef)descr.BaseObject;
                    // When pd.Name is "Nodes", the entry list changed, so the publication's
                    // subtree is rebuilt with the publication itself selected.
                    if (pd.Name == "Nodes")
                    {
                        this.BuildPublicationNode(aNode, baseObject, baseObject);
                    }
                    else
                        if (pd.Name == "Group")
                    {

                        // When pd.Name is "Group", the publication has to move to another group
                        // folder, so the whole publications tree is rebuilt. The old aNode is
                        // detached by that rebuild, so the new node is looked up by its Tag and
                        // selected.
                        this.pubRoot.ClearNodes();
                        this.CreatePublicationsTree(pd1);
                        AlfaExplNode newNode = this.GetTreeNodeByTag(baseObject);
                        if (newNode != null)
                            this.SelectNode(newNode);
                    }
                }

                this.SetChanges(pd1);
            }
            else if (aNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationEntry entry = (AlfaPublicationEntry)aNode.Tag;


                // For non-PowerPoint entries, this branch drops the entry's current mappings
                // folder and, when the entry has a template, appends a freshly built folder and
                // expands the entry. PowerPoint entries keep their folder untouched.
                if (pd.Name == "TemplateName")
                {
                    if (entry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                    {
                        var tempName = pd.Name;
                        if (tempName != entry.TemplateName)
                        {
                            if (!String.IsNullOrEmpty(tempName))
                            {
                                AlfaExplNode mapNode = GetMappingsNode(aNode);
                                if (mapNode != null && aNode.HasSubNodes)
                                {
                                    aNode.Nodes.Remove(mapNode);
                                }
                            }
                            if (entry.HasTemplate)
                            {
                                this.pubManager.GetTemplateByGuid(entry.TemplateGuid);
                                // Passing the entry as aSelObj selects no node inside the new
                                // folder, because no mapping node carries the entry as its Tag.
                                CreateMappingsNode(aNode, entry, entry);
                                aNode.IsExpanded = true;
                            }
                        }
                    }
                }
                else if (pd.Name == "Nodes")
                {
                    // Rebuilds the entry's children with the entry itself passed as the selection
                    // target.
                    aNode.ClearNodes();
                    BuildPublicationEntryNode(aNode, entry, entry);
                }


                // The label comes from ToString() rather than Name, matching how CreateTreeNode
                // labelled the node originally.
                aNode.Text = entry.ToString();

                AlfaPublicationDef parentPubDef = this.GetParentPublication(aNode);
                SetChanges(parentPubDef);
            }

            else if (aNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo pubTempInfo = (AlfaPublicationTemplateInfo)aNode.Tag;

                aNode.Text = pubTempInfo.Name;
                AlfaPublicationDef parentPubDef = this.GetParentPublication(aNode);
                SetChanges(parentPubDef);
            }

            else if (aNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef pubDef = this.GetParentPublication(aNode);

                this.SetChanges(pubDef);
            }

            else if (this.IsNodeMappingsFolder(aNode))
            {
                // A mappings folder edit can reorder or replace the whole array, so the folder is
                // rebuilt from entry.Mappings with nothing selected, and the top publication is
                // marked changed.
                AlfaPublicationEntry entry = this.GetParentEntry(aNode);
                this.BuildMappingsNode(aNode, entry.Mappings, null);
                this.SetChanges(entry.TopParent);
            }
        }



        /// <summary>
        /// Builds the menu in a fixed order: object-specific items, Save As for the root,
        /// publications and entries, then cut, copy, paste and delete, each added only if its
        /// CanCreate* check allows it and, except for copy, enabled through the matching Ce*
        /// method, and navigation last. The Ce* methods read base.SelectedNode rather than aNode,
        /// so they assume the menu is for the selected node.
        /// </summary>
        public override void FillContextMenu(PrideRen.Expand.WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode == null) return;


            FillObjectContextMenu(aMenu, aNode);

            if (aNode == this.pubRoot ||
                aNode.Tag is AlfaPublicationDef ||
                aNode.Tag is AlfaPublicationEntry)
            {
                aMenu.AddItem(Tr.Translate("Save As..."), "CmSavePublicationAs");
                aMenu.AddSeparator();
            }


            if (CanCreateCutEntry(aNode))
            {
                WebDesignerMenuItem cutItem = aMenu.CreateCutItem();
                this.CeCut(cutItem);
            }

            if (CanCreateCopyEntry(aNode))
            {
                aMenu.CreateCopyItem();
            }

            if (CanCreatePasteEntry(aNode))
            {
                WebDesignerMenuItem cutItem = aMenu.CreatePasteItem();
                this.CePaste(cutItem);
            }

            if (CanCreateDeleteEntry(aNode))
            {
                WebDesignerMenuItem deleteItem = aMenu.CreateDeleteItem();
                this.CeDelete(deleteItem);
            }



            aMenu.CreateNavigationMenu();

        }

        /// <summary>
        /// Adds the items specific to each node kind. Publications get usage, optional state items,
        /// Test and Add Entry. Entries get Add Entry and a slide-mapping or show-template item
        /// depending on the document type. Folders and mappings get the commands for their level,
        /// and templates get show, reload and save-as items for their format.
        /// </summary>
        public void FillObjectContextMenu(PrideRen.Expand.WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            WebDesignerMenuItem item = null;
            if (aNode == this.pubRoot)
            {
                aMenu.AddItem(Tr.Translate("Add Publication"), "CmAddPublication");
                aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergePublicationsFromFile");
                aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReplacePublicationsFromFile");
                aMenu.AddSeparator();
                // The root offers state changes that CmSetStateTo* applies to every publication
                // below it.
                AddStateManipulatinoEntries(aMenu);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pubDef = (AlfaPublicationDef)(aNode.Tag);

                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                // State items for a single publication are offered only when CanChangeState allows
                // them, which only restricts anything in design-light mode.
                if (this.CanChangeState())
                {
                    this.AddStateManipulatinoEntries(aMenu);
                    aMenu.AddSeparator();
                }

                item = aMenu.AddItem(Tr.Translate("Test Publication"), "CmTestPublication");
                // Testing is disabled while the expand manager holds unsaved changes.
                item.Enabled = !ms.ExpandManager.Changed;
                aMenu.AddSeparator();

                item = aMenu.AddItem(Tr.Translate("Add Publication Entry"), "CmAddPublicationEntry");
                // New entries cannot be added to an Active publication. Plan and Retired
                // publications accept them.
                item.Enabled = !(pubDef.State == AlfaReport.States.Active);
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationDef pubDef = GetParentPublication(aNode);

                item = aMenu.AddItem(Tr.Translate("Add Publication Entry"), "CmAddPublicationEntry");
                item.Enabled = !(pubDef.State == AlfaReport.States.Active);

                // PowerPoint publications map slides directly on entries, while other types show
                // the template assigned to the entry instead.
                if (pubDef.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    item = aMenu.AddItem(Tr.Translate("Add Slide Mapping"), "CmAddSlideMapping");
                    item.Enabled = !(pubDef.State == AlfaReport.States.Active);
                }
                if (pubDef.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    item = aMenu.AddItem(Tr.Translate("Show Assigned Publication Template"), "CmShowTemplate");
                    // CeShowAssignedTemplate casts the selected node's Tag to an entry, which
                    // holds here because this branch is only reached for entry nodes when the menu
                    // is built for the selected node.
                    CeShowAssignedTemplate(item);
                }

                aMenu.AddSeparator();
            }
            else if (this.IsNodeMappingsFolder(aNode))
            {
                // GetParentPublication walks up from the folder through its entry to the
                // publication, so the result is the publication owning this entry.
                AlfaPublicationDef pubDef = GetParentPublication(aNode);
                if (pubDef.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    item = aMenu.AddItem(Tr.Translate("Add Slide Mapping"), "CmAddSlideMapping");
                    item.Enabled = !(pubDef.State == AlfaReport.States.Active);
                }

            }
            else if (this.IsNodeTemplatesFolder(aNode))
            {
                aMenu.AddItem(Tr.Translate("Add Publication Template") + "...", "CmAddTemplate");
                aMenu.AddSeparator();
                AddStateManipulatinoEntries(aMenu);
            }
            else if (aNode.Tag is AlfaMappingInfo)
            {
                // Unlike the other branches, the publication is found from base.SelectedNode
                // instead of aNode.
                AlfaPublicationDef pubDef = this.GetParentPublication(base.SelectedNode);

                if (pubDef.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    if (pubDef.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                    {
                        aMenu.AddItem(Tr.Translate("Show Bookmark in Publication Template"), "CmShowTemplate");
                        aMenu.AddSeparator();
                    }
                }
                else
                {
                    // Only top-level slide mappings, those whose Parent is null, offer Add Slide
                    // Mapping, so the menu allows nesting only one level below an entry's
                    // mappings.
                    if ((base.SelectedNode.Tag as AlfaMappingInfo).Parent == null)
                    {
                        item = aMenu.AddItem(Tr.Translate("Add Slide Mapping"), "CmAddSlideMapping");
                        item.Enabled = !(pubDef.State == AlfaReport.States.Active);
                        aMenu.AddSeparator();
                    }
                }

            }
            else if (aNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationTemplateInfo pubTempInfo = aNode.Tag as AlfaPublicationTemplateInfo;
                // The template's own DocType, set when it was added, decides which viewing and
                // saving commands apply.
                if (pubTempInfo.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    aMenu.AddItem(Tr.Translate("Show Publication Template") + "...", "CmShowTemplate");
                    aMenu.AddSeparator();
                }

                aMenu.AddItem(Tr.Translate("Reload Publication Template..."), "CmReloadTemplate");
                if (pubTempInfo.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                {
                    aMenu.AddItem(Tr.Translate("Save as Word Document") + "...", "CmSaveTemplateToDiskAsDoc");
                    aMenu.AddItem(Tr.Translate("Save as Word Template") + "...", "CmSaveTemplateToDiskAsTemplate");
                }
                else
                {
                    aMenu.AddItem(Tr.Translate("Save as PPTX") + "...", "CmSaveTemplateToDiskAsPowerPoint");
                }

                aMenu.AddSeparator();

            }
            else if (this.IsNodePublicationGroupFolder(aNode))
            {

                // Group folders offer only the state commands, which act on every publication
                // inside the group.
                aMenu.AddSeparator();
                AddStateManipulatinoEntries(aMenu);
            }



        }

        /// <summary>
        /// Returns true outside design-light mode and for any selected node that is not a
        /// publication. In design-light mode a publication may change state only if it is not
        /// private and matches the license's design workspaces.
        /// </summary>
        internal bool CanChangeState()
        {
            if (base.IsDesignLightMode)
            {
                AlfaPublicationDef pubDef = base.SelectedNode.Tag as AlfaPublicationDef;
                if (pubDef != null)
                {
                    return !AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) && this.ms.LicenseManager.IsMatchWorkspaces_Design(pubDef);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the three state commands, each enabled by its Ce* method according to the selected
        /// node.
        /// </summary>
        private void AddStateManipulatinoEntries(PrideRen.Expand.WebDesignerMenu aMenu)
        {
            WebDesignerMenuItem item = null;
            item = aMenu.AddItem(Tr.Translate("Set Publication State to 'Plan'"), "CmSetStateToPlan");
            CeSetToPlan(item);

            item = aMenu.AddItem(Tr.Translate("Set Publication State to 'Active'"), "CmSetStateToActive");
            CeSetToActive(item);

            item = aMenu.AddItem(Tr.Translate("Set Publication State to 'Retired'"), "CmSetStateToRetired");
            CeSetToRetired(item);
        }


        /// <summary>
        /// Group folders and pubRoot always enable the item because they act on many publications.
        /// Otherwise the state defaults to Active, so any node that is neither a report nor a
        /// publication disables it. For example, on the templates folder the default Active state
        /// disables this item, and the same default logic in CeSetToPlan and CeSetToRetired
        /// disables those items too.
        /// </summary>
        private void CeSetToActive(WebDesignerMenuItem anItem)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) || SelectedNode == pubRoot)
            {
                anItem.Enabled = true;
                return;
            }

            AlfaReport.States state = AlfaReport.States.Active;
            // AlfaReport is tested before AlfaPublicationDef, so a Tag that is both would take the
            // report's state.
            if (base.SelectedNode.Tag is AlfaReport)
            {
                state = ((AlfaReport)(base.SelectedNode.Tag)).State;
            }
            else if (base.SelectedNode.Tag is AlfaPublicationDef)
            {
                state = ((AlfaPublicationDef)(base.SelectedNode.Tag)).State;
            }

            anItem.Enabled = !(state == AlfaReport.States.Active);
        }


        /// <summary>
        /// Same logic as CeSetToActive with Plan as the default, so a publication already in Plan
        /// gets the item disabled.
        /// </summary>
        private void CeSetToPlan(WebDesignerMenuItem anItem)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) || SelectedNode == pubRoot)
            {
                anItem.Enabled = true;
                return;
            }

            AlfaReport.States state = AlfaReport.States.Plan;
            if (base.SelectedNode.Tag is AlfaReport)
            {
                state = ((AlfaReport)(base.SelectedNode.Tag)).State;
            }
            else if (base.SelectedNode.Tag is AlfaPublicationDef)
            {
                state = ((AlfaPublicationDef)(base.SelectedNode.Tag)).State;
            }

            anItem.Enabled = (!(state == AlfaReport.States.Plan));
        }


        /// <summary>
        /// Same logic as CeSetToActive with Retired as the default and the comparison value.
        /// </summary>
        private void CeSetToRetired(WebDesignerMenuItem anItem)
        {
            if (IsNodePublicationGroupFolder(SelectedNode) || SelectedNode == pubRoot)
            {
                anItem.Enabled = true;
                return;
            }

            AlfaReport.States state = AlfaReport.States.Retired;
            if (base.SelectedNode.Tag is AlfaReport)
            {
                state = ((AlfaReport)(base.SelectedNode.Tag)).State;
            }
            else if (base.SelectedNode.Tag is AlfaPublicationDef)
            {
                state = ((AlfaPublicationDef)(base.SelectedNode.Tag)).State;
            }

            anItem.Enabled = !(state == AlfaReport.States.Retired);
        }

        /// <summary>
        /// Sets Cut's enablement per node kind. A publication follows CanChangePublication unless
        /// its parent is a mappings folder, in which case Enabled is left as it was. Entries and
        /// templates are disabled only when their publication is Active, and enabled if no
        /// publication is found. Folders are disabled. Mappings are enabled only for PowerPoint
        /// publications.
        /// </summary>
        public void CeCut(WebDesignerMenuItem entry)
        {
            if (entry == null)
                return;

            if (base.SelectedNode.Tag is AlfaPublicationDef)
            {
                if (!IsNodeMappingsFolder((AlfaExplNode)base.SelectedNode.Parent))
                {
                    entry.Enabled = CanChangePublication(base.SelectedNode);
                }
            }
            else if (base.SelectedNode.Tag is AlfaPublicationEntry ||
                 base.SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                AlfaPublicationDef defPub = GetParentPublication(base.SelectedNode);
                if (defPub != null)
                {
                    entry.Enabled = !(defPub.State == AlfaReport.States.Active);
                }
                else
                    entry.Enabled = true;
            }
            else if (IsNodeMappingsFolder(base.SelectedNode) ||
                     IsNodeTemplatesFolder(base.SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (base.SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef defPub = GetParentPublication(base.SelectedNode);
                entry.Enabled = defPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
        }

        /// <summary>
        /// Like CeCut, except that publications, entries and templates all go through
        /// CanChangePublication, which returns false when no owning publication is found. For
        /// example, an entry of a Plan publication can be deleted, while one of an Active
        /// publication cannot.
        /// </summary>
        public void CeDelete(WebDesignerMenuItem entry)
        {
            if (entry == null)
                return;
            if (base.SelectedNode.Tag is AlfaPublicationDef)
            {
                entry.Enabled = CanChangePublication(base.SelectedNode);
            }
            else if (base.SelectedNode.Tag is AlfaPublicationEntry ||
                 base.SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = CanChangePublication(base.SelectedNode);
            }
            else if (IsNodeMappingsFolder(base.SelectedNode) ||
                     IsNodeTemplatesFolder(base.SelectedNode))
            {
                entry.Enabled = false;
            }
            else if (base.SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaPublicationDef defPub = GetParentPublication(base.SelectedNode);
                entry.Enabled = defPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
        }

        /// <summary>
        /// Starts disabled, so any node kind that no branch below handles, such as a group folder,
        /// stays disabled. A mapping accepts a paste only if it is top-level in a PowerPoint
        /// publication. A mappings folder accepts one for PowerPoint publications, the templates
        /// folder when the publication is not Active, and pubRoot always.
        /// </summary>
        public void CePaste(WebDesignerMenuItem entry)
        {
            if (entry == null)
                return;

            entry.Enabled = false;

            if (base.SelectedNode == null)
                return;


            if (base.SelectedNode.Tag is AlfaPublicationDef)
            {
                if (!IsNodeMappingsFolder((AlfaExplNode)base.SelectedNode.Parent))
                {
                    entry.Enabled = CanChangePublication(base.SelectedNode);
                }
            }
            else if (base.SelectedNode.Tag is AlfaPublicationEntry ||
                 base.SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
                entry.Enabled = CanChangePublication(base.SelectedNode);
            }
            else if (base.SelectedNode.Tag is AlfaMappingInfo)
            {
                AlfaMappingInfo mapInfo = base.SelectedNode.Tag as AlfaMappingInfo;
                AlfaPublicationDef defPub = GetParentPublication(base.SelectedNode);
                entry.Enabled = defPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint &&
                                mapInfo.Parent == null;
            }
            else if (IsNodeMappingsFolder(base.SelectedNode))
            {
                AlfaPublicationDef defPub = GetParentPublication(base.SelectedNode);
                entry.Enabled = defPub.DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else if (IsNodeTemplatesFolder(base.SelectedNode))
            {
                entry.Enabled = CanChangePublication(base.SelectedNode);
            }
            else if (base.SelectedNode == this.pubRoot)
            {
                entry.Enabled = true;
            }
        }



        /// <summary>
        /// Enabled only when the selected entry has a template assigned. The cast requires the
        /// selected node to hold an entry.
        /// </summary>
        protected void CeShowAssignedTemplate(WebDesignerMenuItem anEntry)
        {
            AlfaPublicationEntry entry = (AlfaPublicationEntry)base.SelectedNode.Tag;
            anEntry.Enabled = entry.HasTemplate;
        }

        /// <summary>
        /// The checks run in order, and the first one that applies decides. Publications and
        /// entries are always cuttable. pubRoot and the mappings and templates folders never are. A
        /// mapping is cuttable only in a PowerPoint publication, and group folders are excluded.
        /// Anything left, such as a template node, falls through to true.
        /// </summary>
        public bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            bool result = false;

            if (aNode.Tag is AlfaPublicationDef ||
                aNode.Tag is AlfaPublicationEntry)
            {
                result = true;
            }
            else
                if (aNode == this.pubRoot ||
                    IsNodeMappingsFolder(aNode) ||
                    IsNodeTemplatesFolder((AlfaExplNode)aNode))
            {
                result = false;
            }
            else
                if (base.SelectedNode.Tag is AlfaMappingInfo)
            {
                // The mapping test reads base.SelectedNode, not aNode, so it relies on the menu
                // being built for the selected node.
                result = GetParentPublication(base.SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
                    if (IsNodePublicationGroupFolder(aNode))
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same decision chain as CanCreateCutEntry, so Copy and Cut appear on exactly the same
        /// node kinds.
        /// </summary>
        public bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            bool result = false;

            if (aNode.Tag is AlfaPublicationDef ||
                aNode.Tag is AlfaPublicationEntry)
            {
                result = true;
            }
            else
                if (aNode == this.pubRoot ||
                    IsNodeMappingsFolder(aNode) ||
                    IsNodeTemplatesFolder((AlfaExplNode)aNode))
            {
                result = false;
            }
            else
                if (base.SelectedNode.Tag is AlfaMappingInfo)
            {
                result = GetParentPublication(base.SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
                    if (IsNodePublicationGroupFolder(aNode))
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same decision chain as CanCreateCutEntry. For example, a template node reaches the final
        /// else and gets a Delete item.
        /// </summary>
        public bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            bool result = false;

            if (aNode.Tag is AlfaPublicationDef ||
                aNode.Tag is AlfaPublicationEntry)
            {
                result = true;
            }
            else
                if (aNode == this.pubRoot ||
                    IsNodeMappingsFolder(aNode) ||
                    IsNodeTemplatesFolder((AlfaExplNode)aNode))
            {
                result = false;
            }
            else
                if (base.SelectedNode.Tag is AlfaMappingInfo)
            {
                result = GetParentPublication(base.SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
                    if (IsNodePublicationGroupFolder(aNode))
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Differs from the other CanCreate* checks by having no early exclusion for pubRoot or the
        /// templates folder, so both fall through to true. A mapping qualifies only when it is
        /// top-level in a PowerPoint publication, and a mappings folder only in a PowerPoint
        /// publication.
        /// </summary>
        public bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            bool result = false;

            if (aNode.Tag is AlfaPublicationDef ||
                aNode.Tag is AlfaPublicationEntry)
            {
                result = true;
            }
            else
                    if (base.SelectedNode.Tag is AlfaMappingInfo)
            {

                AlfaMappingInfo mapInfo = base.SelectedNode.Tag as AlfaMappingInfo;

                result = GetParentPublication(base.SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint &&
                         mapInfo.Parent == null;
            }
            else
                if (IsNodeMappingsFolder(aNode))
            {
                result = GetParentPublication(base.SelectedNode).DocType == AlfaPublicationDef.DocumentType.PowerPoint;
            }
            else
                        if (IsNodePublicationGroupFolder(aNode))
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// False when the node has no owning publication or the publication is Active. Plan and
        /// Retired publications can be changed.
        /// </summary>
        private bool CanChangePublication(AlfaExplNode aNode)
        {
            bool result = false;
            AlfaPublicationDef defPub = GetParentPublication(aNode);
            if (defPub != null)
            {
                result = !(defPub.State == AlfaReport.States.Active);
            }

            return result;
        }

        /// <summary>
        /// Returns the confirmation text for a command, or an empty string when none applies,
        /// including when nothing is selected. Cut uses the same wording as Delete because it
        /// removes the node. The state commands get a text only while the expand manager has
        /// unsaved changes.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            if (this.SelectedNode == null || this.SelectedNode.Tag == null) return "";

            AlfaExplNode aNode = base.SelectedNode;

            if (aCmd == "CmMergePublicationsFromFile")
            {
                return Tr.Translate("Are you sure that you want to merge the publications?");
            }
            else
            if (aCmd == "CmReplacePublicationsFromFile")
            {
                return Tr.Translate("Are you sure that you want to replace all publications?");
            }
            else
            if (aCmd == "CmPaste")
            {

            }
            else
            if (aCmd == "CmDelete" ||
                aCmd == "CmCut")
            {
                if (aNode.Tag is AlfaPublicationDef)
                {
                    return Tr.Translate("Are you sure that you want to delete the selected publication?");
                }
                else if (aNode.Tag is AlfaPublicationEntry)
                {
                    return Tr.Translate("Are you sure that you want to delete the selected publication entry?");
                }
                else
                    if (aNode.Tag is AlfaPublicationTemplateInfo)
                {
                    return Tr.Translate("Are you sure that you want to delete the selected template?");
                }
                else
                {
                    if (aNode.Tag is AlfaMappingInfo)
                    {
                        return Tr.Translate("Are you sure that you want to delete the selected mapping?");
                    }
                }

            }
            else
            {
                // Commands other than the ones tested above reach this branch, and only the three
                // state commands produce a text here.
                if (this.ms.ExpandManager.Changed)
                {
                    if (aCmd == "CmSetStateToPlan" ||
                        aCmd == "CmSetStateToActive" ||
                        aCmd == "CmSetStateToRetired")
                    {
                        return Tr.Translate("The operation cannot be executed because changes to the meta-model have not been saved.  Save changes and continue with the execution of the operation?");

                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Dispatches on the selected node's Tag type. Folder nodes and the root match no branch,
        /// so nothing happens for them. Errors from any delete helper are reported through
        /// ShowErrorMessage instead of being thrown.
        /// </summary>
        public void CmDelete(PresentationEvent ev)
        {
            if (SelectedNode == null || SelectedNode.Tag == null) return;

            try
            {
                AlfaExplNode aNode = base.SelectedNode;
                if (aNode.Tag is AlfaPublicationDef)
                {

                    this.DeletePublicationDef();
                }
                else
                    if (aNode.Tag is AlfaPublicationEntry)
                {
                    this.DeletePublicationEntry();
                }
                else
                    if (aNode.Tag is AlfaPublicationTemplateInfo)
                {
                    this.DeleteTemplate();
                }
                else
                        if (aNode.Tag is AlfaMappingInfo)
                {
                    this.DeleteMappingInfo();
                }
            }
            catch (System.Exception exc)
            {
                base.ShowErrorMessage(ev, exc);
            }
        }

        /// <summary>
        /// A nested mapping is removed from its parent mapping's Nodes, and a top-level one from
        /// the entry's Mappings. The parent tree node is captured before the node is removed, so
        /// selection can move to it afterwards.
        /// </summary>
        private void DeleteMappingInfo()
        {
            AlfaExplNode aNode = base.SelectedNode;
            AlfaMappingInfo mapInfo = aNode.Tag as AlfaMappingInfo;
            AlfaPublicationDef parentPub = GetParentPublication(aNode);
            AlfaMappingInfoArray parentMapInfoArray = GetParentEntry(aNode).Mappings;
            if (mapInfo.Parent != null)
            {
                parentMapInfoArray = mapInfo.Parent.Nodes;
            }
            parentMapInfoArray.Remove(mapInfo);

            this.SetChanges(parentPub);
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            aNode.Remove();
            this.SelectNode(parentNode);
        }


        /// <summary>
        /// The parent node is read before the node is removed, because Remove detaches it. The
        /// definition leaves the manager and the tree, is marked changed, and is then detached from
        /// every report that references it.
        /// </summary>
        private void DeletePublicationDef()
        {
            AlfaExplNode aNode = base.SelectedNode;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;

            bool res = true;

            AlfaPublicationDef def = (AlfaPublicationDef)aNode.Tag;

            this.pubManager.RemovePublication(def);
            aNode.Remove();
            this.SetChanges(def);

            if (res)
                this.DetachPublicationFromAnyReport(def);

            this.SelectNode(parentNode);


        }


        /// <summary>
        /// Reports refer to publications by Name, so this must run while the definition still
        /// carries the name the reports use. For each referencing report, any node tagged with the
        /// definition under that report's tree node is removed too, the name is removed from the
        /// report's list, and the report is marked changed.
        /// </summary>
        private void DetachPublicationFromAnyReport(AlfaPublicationDef aPubDef)
        {
            AlfaReportManager reportManager = ms.ReportManager;
            for (var j = 0; j < reportManager.Reports.Count; j++)
            {
                AlfaReport report = reportManager.Reports[j];
                if (report.PublicationDefs.Contains(aPubDef.Name))
                {
                    AlfaExplNode repNode = GetTreeNodeByTag(report);
                    if (repNode != null)
                    {
                        AlfaExplNode publicationNode = GetTreeNodeByTag(aPubDef, repNode.Nodes);
                        if (publicationNode != null)
                        {
                            publicationNode.Remove();
                        }
                    }
                    report.PublicationDefs.RemoveItem(aPubDef.Name);
                    this.SetChanges(report);
                }
            }
        }

        /// <summary>
        /// The owning publication is resolved through the tree before the node is removed, since
        /// the upward walk needs the node still attached. The entry is removed from its Parent's
        /// Nodes, which covers entries directly under a publication as well as nested entries.
        /// </summary>
        private void DeletePublicationEntry()
        {
            AlfaExplNode aNode = base.SelectedNode;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);

            AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)aNode.Tag;
            pubEntry.Parent.Nodes.Remove(pubEntry);

            this.SetChanges(pubDef);
            aNode.Remove();

            this.SelectNode(parentNode);


        }

        /// <summary>
        /// First strips the mappings folders of every entry that uses this template anywhere below
        /// pubRoot, then asks the manager to remove the template's associations from the model,
        /// marks the publication changed, and moves the selection to the parent before removing the
        /// template node.
        /// </summary>
        private void DeleteTemplate()
        {
            AlfaExplNode aNode = base.SelectedNode;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            AlfaPublicationDef pubDef = GetParentPublication(aNode);

            AlfaPublicationTemplateInfo tempInfo = (AlfaPublicationTemplateInfo)aNode.Tag;
            this.RemoveTemplateAssociationsFromNodes(tempInfo, this.pubRoot);
            this.pubManager.RemoveTemplateAssociations(tempInfo, true);
            this.SetChanges(pubDef);

            this.SelectNode(parentNode);
            aNode.Remove();


        }

        /// <summary>
        /// Walks the subtree depth-first. For each entry whose TemplateGuid equals the template's
        /// Guid, the first mappings folder among its direct children is removed, and the walk then
        /// continues into the node's remaining children, so nested entries using the same template
        /// are handled as well.
        /// </summary>
        private void RemoveTemplateAssociationsFromNodes(AlfaPublicationTemplateInfo aTemplate, AlfaExplNode aPublicationNode)
        {
            if (aPublicationNode.Tag is AlfaPublicationEntry)
            {
                AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)aPublicationNode.Tag;
                if (pubEntry.TemplateGuid.Equals(aTemplate.Guid))
                {
                    if (aPublicationNode.HasSubNodes)
                    {
                        for (int j = 0; j < aPublicationNode.Nodes.Count; j++)
                        {
                            AlfaExplNode mapNode = aPublicationNode.Nodes[j];
                            if (this.IsNodeMappingsFolder(mapNode))
                            {
                                mapNode.Remove();
                                break;
                            }
                        }
                    }
                }
            }

            if (aPublicationNode.HasSubNodes)
            {
                for (int i = 0; i < aPublicationNode.Nodes.Count; i++)
                {
                    AlfaExplNode node = aPublicationNode.Nodes[i];
                    RemoveTemplateAssociationsFromNodes(aTemplate, node);
                }
            }


        }

        /// <summary>
        /// Handles three targets. A single publication is set Active and saved. For a group folder
        /// or pubRoot, every publication below is set Active, saved one by one, and then saved
        /// again in one batch. Change tracking is saved at the end in every case, even when the
        /// selected node matched no branch.
        /// </summary>
        private void CmSetStateToActive(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = base.SelectedNode;

                if (aNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
                    pubDef.State = AlfaReport.States.Active;
                    this.pubManager.SaveIntoDatabase(pubDef, true);

                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);

                }
                else
                    if (this.IsNodePublicationGroupFolder(this.SelectedNode))
                {
                    // The group node is looked up again by its Text, which yields this folder
                    // unless another group has the same name.
                    var groupName = this.SelectedNode.Text;
                    AlfaExplNode groupNode = GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        // The list works as a breadth-first queue that grows while it is iterated:
                        // group folders append their children at the end. For example, starting
                        // with [G, P3], where G holds P1 and P2, the loop visits G, P3, P1, P2 and
                        // updates all three publications.
                        List<AlfaExplNode> nodes = new List<AlfaExplNode>();
                        for (int j = 0; j < groupNode.Nodes.Count; j++)
                        {
                            nodes.Add(groupNode.Nodes[j]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pubDef = (AlfaPublicationDef)nodes[i].Tag;
                                // Private publications are skipped only in design-light mode.
                                // Outside it, every publication is updated.
                                if (!AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) || !base.IsDesignLightMode)
                                {
                                    pubDef.State = AlfaReport.States.Active;
                                    pubDef.Changed = true;
                                    this.pubManager.SaveIntoDatabase(pubDef, true);
                                    nodes[i].Tag = pubDef;

                                    this.SetPublicationImage(nodes[i]);
                                }
                            }
                            else if (this.IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                                {
                                    nodes.Add(nodes[i].Nodes[j]);
                                }
                            }
                        }
                    }
                    // The batch save runs even when the group node was not found and nothing was
                    // changed.
                    this.pubManager.SaveIntoDatabase(true);
                    // Called on the group folder itself, which makes SetPublicationImage look up
                    // the group again and refresh each child's image.
                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }
                else
                        if (this.SelectedNode == this.pubRoot)
                {
                    // Root case: the same queue walk starts from pubRoot's children, which mix
                    // group folders and ungrouped publications.
                    var pubRootNode = this.pubRoot;
                    if (pubRootNode != null)
                    {
                        List<AlfaExplNode> nodes = new List<AlfaExplNode>();
                        for (int j = 0; j < pubRootNode.Nodes.Count; j++)
                        {
                            nodes.Add(pubRootNode.Nodes[j]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pubDef = (AlfaPublicationDef)nodes[i].Tag;
                                if (!AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) || !base.IsDesignLightMode)
                                {
                                    pubDef.State = AlfaReport.States.Active;
                                    pubDef.Changed = true;
                                    nodes[i].Tag = pubDef;
                                    this.pubManager.SaveIntoDatabase(pubDef, true);
                                    nodes[i].Tag = pubDef;
                                    this.SetPublicationImage(nodes[i]);
                                }

                            }
                            else if (this.IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                                {
                                    nodes.Add(nodes[i].Nodes[j]);
                                }
                            }
                        }
                    }
                    this.pubManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }

                // Runs after every branch, so change tracking is saved even when the selected node
                // was neither a publication, a group nor the root.
                AlfaMMChangesTracker.SaveMMChangesTracking();

            }
            catch (Exception exc)
            {
                base.ShowErrorMessage(ev, exc);
            }
        }


        /// <summary>
        /// Mirrors CmSetStateToActive with Plan as the target state, including the queue walk over
        /// nested group folders and the design-light skip of private publications.
        /// </summary>
        private void CmSetStateToPlan(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = base.SelectedNode;

                if (aNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
                    pubDef.State = AlfaReport.States.Plan;
                    pubDef.Changed = true;
                    this.pubManager.SaveIntoDatabase(pubDef, true);

                    SetPublicationImage(aNode);
                    base.SelectNode(aNode);

                }
                else
                    if (this.IsNodePublicationGroupFolder(this.SelectedNode))
                {
                    var groupName = this.SelectedNode.Text;
                    AlfaExplNode groupNode = GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        List<AlfaExplNode> nodes = new List<AlfaExplNode>();
                        for (int j = 0; j < groupNode.Nodes.Count; j++)
                        {
                            nodes.Add(groupNode.Nodes[j]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pubDef = (AlfaPublicationDef)nodes[i].Tag;
                                if (!AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) || !base.IsDesignLightMode)
                                {
                                    pubDef.State = AlfaReport.States.Plan;
                                    pubDef.Changed = true;
                                    this.pubManager.SaveIntoDatabase(pubDef, true);
                                    nodes[i].Tag = pubDef;

                                    this.SetPublicationImage(nodes[i]);
                                }
                            }
                            else if (this.IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                                {
                                    nodes.Add(nodes[i].Nodes[j]);
                                }
                            }
                        }


                    }

                    this.pubManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }
                else
                        if (this.SelectedNode == this.pubRoot)
                {
                    var pubRootNode = this.pubRoot;
                    if (pubRootNode != null)
                    {
                        List<AlfaExplNode> nodes = new List<AlfaExplNode>();
                        for (int j = 0; j < pubRootNode.Nodes.Count; j++)
                        {
                            nodes.Add(pubRootNode.Nodes[j]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pubDef = (AlfaPublicationDef)nodes[i].Tag;
                                if (!AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) || !base.IsDesignLightMode)
                                {
                                    pubDef.State = AlfaReport.States.Plan;
                                    pubDef.Changed = true;
                                    this.pubManager.SaveIntoDatabase(pubDef, true);
                                    nodes[i].Tag = pubDef;

                                    this.SetPublicationImage(nodes[i]);
                                }

                            }
                            else if (this.IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                                {
                                    nodes.Add(nodes[i].Nodes[j]);
                                }
                            }
                        }
                    }
                    this.pubManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }

                AlfaMMChangesTracker.SaveMMChangesTracking();

            }
            catch (Exception exc)
            {
                base.ShowErrorMessage(ev, exc);
            }
        }

        /// <summary>
        /// Mirrors CmSetStateToActive with Retired as the target state. The single-publication,
        /// group and root branches follow the same save order: per publication, then the batch
        /// save, then the tracking save.
        /// </summary>
        private void CmSetStateToRetired(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = base.SelectedNode;

                if (aNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
                    pubDef.State = AlfaReport.States.Retired;
                    pubDef.Changed = true;
                    this.pubManager.SaveIntoDatabase(pubDef, true);

                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }
                else
                    if (this.IsNodePublicationGroupFolder(this.SelectedNode))
                {
                    var groupName = this.SelectedNode.Text;
                    AlfaExplNode groupNode = GetPublicationGroupNode(groupName);
                    if (groupNode != null)
                    {
                        List<AlfaExplNode> nodes = new List<AlfaExplNode>();
                        for (int j = 0; j < groupNode.Nodes.Count; j++)
                        {
                            nodes.Add(groupNode.Nodes[j]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pubDef = (AlfaPublicationDef)nodes[i].Tag;
                                if (!AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) || !base.IsDesignLightMode)
                                {
                                    pubDef.State = AlfaReport.States.Retired;
                                    pubDef.Changed = true;
                                    this.pubManager.SaveIntoDatabase(pubDef, true);
                                    nodes[i].Tag = pubDef;

                                    this.SetPublicationImage(nodes[i]);
                                }
                            }
                            else if (this.IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                                {
                                    nodes.Add(nodes[i].Nodes[j]);
                                }
                            }
                        }

                    }
                    this.pubManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }
                else
                        if (this.SelectedNode == this.pubRoot)
                {
                    var pubRootNode = this.pubRoot;
                    if (pubRootNode != null)
                    {
                        List<AlfaExplNode> nodes = new List<AlfaExplNode>();
                        for (int j = 0; j < pubRootNode.Nodes.Count; j++)
                        {
                            nodes.Add(pubRootNode.Nodes[j]);
                        }

                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Tag is AlfaPublicationDef)
                            {
                                AlfaPublicationDef pubDef = (AlfaPublicationDef)nodes[i].Tag;
                                if (!AlfaDesignLightInfoUtiliies.IsPrivate(pubDef) || !base.IsDesignLightMode)
                                {
                                    pubDef.State = AlfaReport.States.Retired;
                                    pubDef.Changed = true;
                                    this.pubManager.SaveIntoDatabase(pubDef, true);
                                    nodes[i].Tag = pubDef;
                                    this.SetPublicationImage(nodes[i]);
                                }

                            }
                            else if (this.IsNodePublicationGroupFolder(nodes[i]))
                            {
                                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                                {
                                    nodes.Add(nodes[i].Nodes[j]);
                                }
                            }
                        }

                    }
                    this.pubManager.SaveIntoDatabase(true);
                    this.SetPublicationImage(aNode);
                    base.SelectNode(aNode);
                }

                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception exc)
            {
                base.ShowErrorMessage(ev, exc);
            }

        }

        /// <summary>
        /// Copy runs before delete so the clipboard is filled while the node still exists. CmCopy
        /// handles its own exceptions, so the delete step runs whatever the outcome of the copy.
        /// </summary>
        public void CmCut(PresentationEvent ev)
        {
            this.CmCopy(ev);
            this.CmDelete(ev);
        }

        /// <summary>
        /// Serializes the selected node's Tag as a UTF-8 XML document into the expand manager's
        /// Clipboard string. Tags that are not IAlfaXmlSerializable, such as the folder marker
        /// strings, leave the clipboard unchanged.
        /// </summary>
        internal void CmCopy(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = base.SelectedNode;
                if (node.Tag is IAlfaXmlSerializable)
                {
                    Stream stream = new System.IO.MemoryStream(1024);
                    AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8);

                    xmlWriter.WriteStartDocument();

                    ((IAlfaXmlSerializable)node.Tag).WriteXml(xmlWriter);

                    xmlWriter.WriteEndDocument();
                    // The writer is flushed and the stream rewound so that the reader sees the
                    // complete document from its first byte. Reading before the flush could miss
                    // buffered output.
                    xmlWriter.Flush();
                    stream.Position = 0;

                    StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                    String str = sr.ReadToEnd();

                    xmlWriter.Close();
                    this.ms.ExpandManager.Clipboard = str;

                }
            }
            catch (Exception exc)
            {
                base.ShowErrorMessage(ev, exc);
            }

        }


        /// <summary>
        /// Turns the clipboard string back into a UTF-8 stream and parses it with an XmlTextReader,
        /// then hands the reader to the paste helper for the selected node kind. The tests are
        /// separate ifs, but each node kind matches only one of them. Non-solution exceptions are
        /// wrapped before being shown, and the stream is closed in the finally block.
        /// </summary>
        internal void CmPaste(PresentationEvent ev)
        {

            AlfaExplNode aNode = base.SelectedNode;

            String stringArrayDefinition = this.ms.ExpandManager.Clipboard;

            // A null, empty or whitespace-only clipboard gets an informational message instead of
            // an error.
            if (String.IsNullOrWhiteSpace(stringArrayDefinition))
            {
                base.ShowInfoMessage(ev, Tr.Translate("Clipboard is empty"));
                return;
            }

            MemoryStream outputStream = null;
            try
            {
                outputStream = new MemoryStream(1024);
                // The writer is only flushed, not disposed, because disposing a StreamWriter would
                // also close outputStream, which the reader still needs.
                StreamWriter writer = new StreamWriter(outputStream, System.Text.Encoding.UTF8);
                writer.Write(stringArrayDefinition);
                writer.Flush();

                outputStream.Position = 0;
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(outputStream);
                // With a null resolver, the reader does not fetch external DTDs or entities
                // referenced by the clipboard XML.
                xmlReader.XmlResolver = null;

                if (aNode == this.pubRoot)
                {
                    this.PasteInPublicationsRoot(xmlReader, aNode);
                }

                if (aNode.Tag is AlfaPublicationDef)
                {
                    this.PasteInPublication(xmlReader, aNode);
                }

                if (aNode.Tag is AlfaPublicationEntry)
                {
                    this.PasteInPublicationEntry(xmlReader, aNode);
                }

                if (this.IsNodeMappingsFolder(aNode))
                {
                    this.PasteInMappings(xmlReader, aNode);
                }

                if (aNode.Tag is AlfaMappingInfo)
                {
                    this.PasteInMapInfo(xmlReader, aNode);
                }
            }
            catch (System.Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                {
                    exc = new AlfaSolutionException(exc);
                }

                base.ShowErrorMessage(ev, exc);
            }
            finally
            {
                if (outputStream != null)
                    outputStream.Close();
            }

        }

        /// <summary>
        /// Reads every Publication element in the clipboard XML, so one paste can add several
        /// publications. Each gets a name made unique by the manager and fresh creation tech info,
        /// is added to the manager, and gets a selected node directly under pubRoot regardless of
        /// its Group value. If no Publication element is found, the paste fails with pasteErrorMsg.
        /// </summary>
        private void PasteInPublicationsRoot(XmlTextReader xmlReader, AlfaExplNode aNode)
        {
            bool nodeProcessed = false;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "Publication")
                {
                    AlfaPublicationDef pubDef = new AlfaPublicationDef();
                    pubDef.ReadXml(xmlReader);
                    pubDef.Name = this.pubManager.GetUniquePublicationName(pubDef);
                    pubDef.TechInfo.ChangeTechInfoAsCreated(false);
                    this.pubManager.Publications.Add(pubDef);
                    this.SetChanges(pubDef);


                    this.CreatePublicationNode(pubRoot, pubDef, pubDef);
                    base.PrepareTreeUpdate(aNode, pubDef);
                    nodeProcessed = true;
                }
            }


            if (!nodeProcessed)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }

        /// <summary>
        /// Each PublicationEntry element found becomes a new top-level entry of the target
        /// publication. EnsureEntryNames is called with the target publication before the entry is
        /// added, so names are adjusted against the entries already in that publication.
        /// </summary>
        private void PasteInPublication(XmlTextReader xmlReader, AlfaExplNode aNode)
        {
            bool nodeProcessed = false;
            AlfaPublicationDef pubDef = (AlfaPublicationDef)aNode.Tag;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "PublicationEntry")
                {
                    AlfaPublicationEntry pubEntry = new AlfaPublicationEntry();
                    pubEntry.ReadXml(xmlReader);
                    this.pubManager.EnsureEntryNames(pubDef, pubEntry);
                    pubDef.Nodes.Add(pubEntry);
                    this.SetChanges(pubDef);

                    // The publication node's children are rebuilt from the model, with the pasted
                    // entry selected.
                    this.BuildPublicationNode(aNode, pubDef, pubEntry);
                    base.PrepareTreeUpdate(aNode, pubEntry);
                    nodeProcessed = true;
                }
            }

            if (!nodeProcessed)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }

        }

        /// <summary>
        /// Same as PasteInPublication, but each pasted entry becomes a child of the selected entry,
        /// with names made unique across the whole publication given by TopParent.
        /// </summary>
        private void PasteInPublicationEntry(XmlTextReader xmlReader, AlfaExplNode aNode)
        {
            bool nodeProcessed = false;
            AlfaPublicationEntry parentEntry = (AlfaPublicationEntry)aNode.Tag;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "PublicationEntry")
                {
                    AlfaPublicationEntry pubEntry = new AlfaPublicationEntry();
                    pubEntry.ReadXml(xmlReader);
                    this.pubManager.EnsureEntryNames(parentEntry.TopParent, pubEntry);
                    parentEntry.Nodes.Add(pubEntry);
                    this.SetChanges(parentEntry.TopParent);

                    // As in PasteInPublication, the parent's children are rebuilt from the model,
                    // with the pasted entry selected.
                    this.BuildPublicationEntryNode(aNode, parentEntry, pubEntry);
                    base.PrepareTreeUpdate(aNode, pubEntry);
                    nodeProcessed = true;
                }
            }

            if (!nodeProcessed)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }

        /// <summary>
        /// Each Mapping element becomes a new top-level mapping of the folder's entry. It is
        /// created with the entry's TemplateGuid before ReadXml runs, and its name is made unique
        /// among the entry's existing mappings before it is added.
        /// </summary>
        private void PasteInMappings(XmlTextReader xmlReader, AlfaExplNode aNode)
        {
            bool nodeProcessed = false;

            AlfaPublicationDef pubDef = this.GetParentPublication(aNode);
            AlfaPublicationEntry pubEntry = this.GetParentEntry(aNode);
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "Mapping")
                {
                    AlfaMappingInfo mapInfo = new AlfaMappingInfo(pubEntry.TemplateGuid);
                    mapInfo.ReadXml(xmlReader);
                    mapInfo.Name = pubEntry.Mappings.GetUniqueMappingName(mapInfo.Name);
                    pubEntry.Mappings.Add(mapInfo);
                    this.SetChanges(pubDef);

                    this.BuildMappingsNode(aNode, pubEntry.Mappings, mapInfo);
                    base.PrepareTreeUpdate(aNode, mapInfo);
                    nodeProcessed = true;
                }
            }

            if (!nodeProcessed)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }

        /// <summary>
        /// Pasted mappings become children of the selected mapping. Their own child mappings are
        /// cleared after reading, so a paste adds exactly one level. Names are made unique among
        /// the target's existing children.
        /// </summary>
        private void PasteInMapInfo(XmlTextReader xmlReader, AlfaExplNode aNode)
        {
            bool nodeProcessed = false;

            AlfaPublicationDef pubDef = this.GetParentPublication(aNode);
            AlfaPublicationEntry pubEntry = this.GetParentEntry(aNode);
            AlfaMappingInfo parentInfo = aNode.Tag as AlfaMappingInfo;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "Mapping")
                {
                    AlfaMappingInfo mapInfo = new AlfaMappingInfo(pubEntry.TemplateGuid);
                    mapInfo.ReadXml(xmlReader);
                    mapInfo.Nodes.Clear();
                    mapInfo.Name = parentInfo.Nodes.GetUniqueMappingName(mapInfo.Name);
                    parentInfo.AddMapInfo(mapInfo);
                    this.SetChanges(pubDef);

                    // Rebuilds the selected mapping node's children from parentInfo.Nodes and
                    // selects the new mapping.
                    this.BuildMappingsNode(aNode, parentInfo.Nodes, mapInfo);
                    base.PrepareTreeUpdate(aNode, mapInfo);
                    nodeProcessed = true;
                }
            }

            if (!nodeProcessed)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }




        /// <summary>
        /// The manager creates and registers the new publication. The whole publications tree is
        /// then rebuilt so that the new node lands in the correct sorted and grouped position, with
        /// the new publication selected.
        /// </summary>
        private void CmAddPublication(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode parentNode = pubRoot;

                AlfaPublicationDef anObj = this.pubManager.AddPublication();
                anObj.Changed = true;
                anObj.TechInfo.ChangeTechInfoAsCreated(false);
                this.SetChanges(anObj);


                this.CreatePublicationsTree(anObj);
                base.PrepareTreeUpdate(parentNode, anObj);

            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// The selected node must hold an IAlfaPublicationNode, meaning a publication or an entry.
        /// Any other Tag fails the cast, and the error is wrapped and shown. The new entry gets a
        /// unique name, and its ParameterName is seeded from that name and then made unique within
        /// the top publication.
        /// </summary>
        private void CmAddPublicationEntry(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode aNode = base.SelectedNode;
                IAlfaPublicationNode pubParent = (IAlfaPublicationNode)aNode.Tag;

                AlfaPublicationEntry newEntry = pubParent.Nodes.Add();

                newEntry.Name =
                    this.ms.PublicationManager.GetUniquePublicationEntryName(newEntry);

                newEntry.ParameterName = newEntry.Name;
                newEntry.ParameterName =
                    this.ms.PublicationManager.GetUniqueParameterName(newEntry.TopParent, newEntry, newEntry.ParameterName);

                this.SetChanges(newEntry.TopParent);

                // The selected node's children are rebuilt with the method that fits the parent
                // type, and the new entry is passed as the selection target.
                aNode.ClearNodes();
                if (pubParent is AlfaPublicationDef)
                {
                    this.BuildPublicationNode(aNode, (pubParent as AlfaPublicationDef), newEntry);
                }
                else
                {
                    this.BuildPublicationEntryNode(aNode, pubParent as AlfaPublicationEntry, newEntry);
                }

                base.PrepareTreeUpdate(aNode, newEntry);

            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);

            }

        }

        /// <summary>
        /// Works only for PowerPoint publications and returns silently otherwise. The new mapping
        /// is created on the selected entry, on the entry owning a selected mappings folder, or as
        /// a child of a selected mapping. The matching subtree is then rebuilt with the new mapping
        /// selected. Other node kinds leave mapInfo null.
        /// </summary>
        protected void CmAddSlideMapping(PresentationEvent ev)
        {
            AlfaPublicationEntry parentEntry = GetParentEntry(base.SelectedNode);
            if (parentEntry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
                return;

            AlfaPublicationDef pubDef = GetParentPublication(base.SelectedNode);
            AlfaExplNode aNode = base.SelectedNode;

            try
            {

                AlfaMappingInfo mapInfo = null;
                if (aNode.Tag is AlfaPublicationEntry)
                {
                    mapInfo = parentEntry.CreateNewMapping();
                    // For an entry node the whole entry subtree is rebuilt, because the mappings
                    // folder lives inside it.
                    this.BuildPublicationEntryNode(base.SelectedNode, parentEntry, mapInfo);
                }
                else if (IsNodeMappingsFolder(aNode))
                {
                    mapInfo = parentEntry.CreateNewMapping();
                    this.BuildMappingsNode(aNode, parentEntry.Mappings, mapInfo);
                }
                else if (aNode.Tag is AlfaMappingInfo)
                {
                    AlfaMappingInfo parentMapInfo = aNode.Tag as AlfaMappingInfo;
                    mapInfo = parentMapInfo.CreateNewMapping();
                    this.BuildMappingsNode(aNode, parentMapInfo.Nodes, mapInfo);
                }
                base.PrepareTreeUpdate(aNode, mapInfo);
                this.SetChanges(pubDef);

            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// Each stream is passed through CheckXmlDtdProcessing and the result is stored back into
        /// the list. The stream is then read into a temporary meta-model, and its publications are
        /// merged into this manager without replacing existing content. The tree is rebuilt only if
        /// at least one stream was read, and pubRoot is then selected, expanded and scrolled into
        /// view.
        /// </summary>
        public void CmMergePublicationsFromFile(PresentationEvent ev, List<Stream> streams)
        {
            try
            {
                int result = 0;

                for (int i = 0; i < streams.Count; i++)
                {
                    streams[i] = AlfaMetaModel.CheckXmlDtdProcessing(streams[i]);

                    AlfaMetaModel pubMetaModel = new AlfaMetaModel();

                    pubMetaModel.ReadXml(streams[i]);

                    this.pubManager.MergeContent(pubMetaModel.PublicationManager, false, base.IsDesignMode);
                    result++;
                }

                if (result > 0)
                {
                    this.RescanTree(null);
                    AlfaExplNode node = this.pubRoot;
                    base.SelectNode(node);
                    node.IsExpanded = true;
                    node.EnsureVisible();
                    this.SetChanges(null);
                }
            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }
        /// <summary>
        /// Same flow as the merge command, but with the replace flag set to true. The loop breaks
        /// after the first stream has been read, so only streams[0] is applied even when more are
        /// supplied.
        /// </summary>
        public void CmReplacePublicationsFromFile(PresentationEvent ev, List<Stream> streams)
        {
            try
            {
                int result = 0;

                for (int i = 0; i < streams.Count; i++)
                {
                    AlfaMetaModel pubMetaModel = new AlfaMetaModel();

                    streams[i] = AlfaMetaModel.CheckXmlDtdProcessing(streams[i]);
                    pubMetaModel.ReadXml(streams[i]);
                    this.pubManager.MergeContent(pubMetaModel.PublicationManager, true, base.IsDesignMode);
                    result++;

                    if (result > 0)
                    {
                        break;
                    }
                }

                if (result > 0)
                {
                    this.RescanTree(null);
                    AlfaExplNode node = this.pubRoot;
                    base.SelectNode(node);
                    node.IsExpanded = true;
                    node.EnsureVisible();
                    this.SetChanges(null);
                }
            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// The file name is the node text plus a time-based suffix with the pptx extension, placed
        /// in the runtime temp folder. ev.Result is set before the file is written, so it holds the
        /// path even if saving fails.
        /// </summary>
        private void CmSaveTemplateToDiskAsPowerPoint(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = base.SelectedNode;

                AlfaPublicationTemplateInfo tinfo = node.Tag as AlfaPublicationTemplateInfo;
                string filename = node.Text;

                filename = Utils.CreateFileNameWithTime(filename, "pptx");
                filename = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, filename);
                ev.Result = filename;

                using (MemoryStream anInputStream = new MemoryStream(tinfo.Content))
                {
                    this.slideManager.SavePresentation(anInputStream, filename);
                }
            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// Stored non-PowerPoint template content is always in Doc format, so it is opened as Doc
        /// and written back out as a .doc file in the temp folder.
        /// </summary>
        private void CmSaveTemplateToDiskAsDoc(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = base.SelectedNode;

                AlfaPublicationTemplateInfo tinfo = node.Tag as AlfaPublicationTemplateInfo;
                string filename = node.Text;

                filename = Utils.CreateFileNameWithTime(filename, "doc");
                filename = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, filename);
                ev.Result = filename;

                using (MemoryStream anInputStream = new MemoryStream(tinfo.Content))
                {
                    using (WordExporter exp = new WordExporter(ms))
                    {
                        exp.OpenDocument(anInputStream, WordFormatType.Doc);

                        exp.Save(filename, WordFormatType.Doc);

                    }
                }

            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// Opens the stored Doc content and saves it in Dot format, so the file on disk is a Word
        /// template rather than a document.
        /// </summary>
        private void CmSaveTemplateToDiskAsTemplate(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = base.SelectedNode;

                AlfaPublicationTemplateInfo tinfo = node.Tag as AlfaPublicationTemplateInfo;
                string filename = node.Text;

                filename = Utils.CreateFileNameWithTime(filename, "dot");
                filename = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, filename);
                ev.Result = filename;

                using (MemoryStream anInputStream = new MemoryStream(tinfo.Content))
                {
                    using (WordExporter exp = new WordExporter(ms))
                    {
                        exp.OpenDocument(anInputStream, WordFormatType.Doc);

                        exp.Save(filename, WordFormatType.Dot);

                    }
                }
            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// Writes the selected scope into a timestamped XML file in the temp folder, wrapped in one
        /// outer element. For pubRoot it writes every publication in the manager, including hidden
        /// ones that have no tree node. For a publication or an entry it writes only that object.
        /// The writer is closed in the finally block even if writing fails.
        /// </summary>
        private void CmSavePublicationAs(PresentationEvent ev)
        {
            AlfaXmlWriter aWriter = null;

            try
            {
                AlfaExplNode aNode = base.SelectedNode;
                // This default also serves as the file name for the root. Entries get an _ENTRY
                // suffix after the node text.
                string txt = "BriritorPublication";

                if (aNode == this.pubRoot)
                {
                    txt = "BriritorPublication";
                }
                else if (aNode.Tag is AlfaPublicationDef)
                {
                    txt = aNode.Text;
                }
                else
                        if (aNode.Tag is AlfaPublicationEntry)
                {
                    txt = aNode.Text + "_ENTRY";
                }

                txt = Utils.CreateFileNameWithTime(txt, "xml");
                txt = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, txt);

                ev.Result = txt;

                aWriter = new AlfaXmlWriter(txt, System.Text.Encoding.UTF8);
                aWriter.WriteStartDocument();
                aWriter.WriteStartElement("BriritorPublication");
                if (aNode == this.pubRoot)
                {
                    for (int i = 0; i < this.pubManager.Publications.Count; i++)
                    {
                        this.pubManager.Publications[i].WriteXml(aWriter);
                    }
                }
                else if (aNode.Tag is AlfaPublicationDef)
                {
                    AlfaPublicationDef pubDef = (AlfaPublicationDef)(aNode.Tag);
                    pubDef.WriteXml(aWriter);
                }
                else if (aNode.Tag is AlfaPublicationEntry)
                {
                    AlfaPublicationEntry pubEntry = (AlfaPublicationEntry)(aNode.Tag);
                    pubEntry.WriteXml(aWriter);
                }
                aWriter.WriteEndElement();
                aWriter.WriteEndDocument();
            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
            finally
            {
                if (aWriter != null)
                    aWriter.Close();
            }
        }

        /// <summary>
        /// Adds a template to the publication that owns the selected node, normally its templates
        /// folder. The document type follows the publication, so a PowerPoint publication gets a
        /// PowerPoint template and every other type gets Word. Nothing happens when no owning
        /// publication is found.
        /// </summary>
        public void CmAddTemplate(PresentationEvent ev, string aFileName, Stream anInputStream)
        {
            try
            {
                AlfaExplNode aNode = base.SelectedNode;

                AlfaPublicationDef pubDef = GetParentPublication(aNode);
                if (pubDef != null)
                {
                    AlfaPublicationDef.DocumentType docType = AlfaPublicationDef.DocumentType.Word;
                    if (pubDef.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
                    {
                        docType = AlfaPublicationDef.DocumentType.PowerPoint;
                    }
                    else
                        docType = AlfaPublicationDef.DocumentType.Word;

                    AlfaPublicationTemplateInfo tempInfo = CreateTemplateFromFileStream(aFileName, anInputStream);
                    tempInfo.DocType = docType;
                    tempInfo.Name = pubManager.GetUniqueTemplateName(pubDef, tempInfo);
                    tempInfo.TechInfo.ChangeTechInfo();
                    pubDef.Templates.Add(tempInfo);
                    this.SetChanges(pubDef);


                    // Passing false as the selection target means the new node is never selected
                    // inside CreateTreeNode, since a boxed bool is never the same object as the
                    // template. The node's text is set to the unique name.
                    CreateTreeNode(aNode, tempInfo, false).Text = tempInfo.Name;

                    base.PrepareTreeUpdate(aNode, tempInfo);

                }

            }
            catch (System.Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }

                base.ShowErrorMessage(ev, e);
            }
        }

        /// <summary>
        /// Replaces the content of the existing template object instead of creating a new one, so
        /// entries keep pointing to the same template. Every entry using the template then reloads
        /// its mappings and marks its publication changed. The publication node is resolved before
        /// the try block and is used only for the tree update.
        /// </summary>
        public void CmReloadTemplate(PresentationEvent ev, string aFileName, Stream anInputStream)
        {
            AlfaExplNode aNode = GetParentPublicationNode(base.SelectedNode);
            AlfaPublicationTemplateInfo tempInfoOld = base.SelectedNode.Tag as AlfaPublicationTemplateInfo;

            try
            {

                AlfaPublicationTemplateInfo tempInfoNew = CreateTemplateFromFileStream(aFileName, anInputStream);

                tempInfoOld.Content = tempInfoNew.Content;


                AlfaPublicationEntryArray entryArray = this.pubManager.GetPublicationEntriesByTemplate(tempInfoOld);

                for (int i = 0; i < entryArray.Count; i++)
                {
                    AlfaPublicationEntry entry = entryArray[i];
                    entry.ReloadMapping(this.ms, tempInfoOld);
                    this.SetChanges(entry.TopParent);
                }

                tempInfoOld.TechInfo.ChangeTechInfo();

                base.PrepareTreeUpdate(aNode, tempInfoOld);


            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                {
                    exc = new AlfaSolutionException(exc);
                }

                base.ShowErrorMessage(ev, exc);
            }
        }

        /// <summary>
        /// Chooses the format from the file extension, compared in lower case, so "Report.DOTX"
        /// maps to Dotx, while ".doc", any other extension or none falls back to Doc. PPTX files
        /// are stored as their raw bytes. Any other format is opened, validated and saved again as
        /// Doc before being stored.
        /// </summary>
        private AlfaPublicationTemplateInfo CreateTemplateFromFileStream(string aFileName, Stream anInputStream)
        {
            string fileName = aFileName;

            string ext = Path.GetExtension(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            WordFormatType wordFormatType = WordFormatType.Doc;

            switch (ext.ToLowerInvariant())
            {
                case ".dot":
                    {
                        wordFormatType = WordFormatType.Dot;
                        break;
                    }
                case ".dotx":
                    {
                        wordFormatType = WordFormatType.Dotx;
                        break;
                    }
                case ".docx":
                    {
                        wordFormatType = WordFormatType.Docx;
                        break;
                    }
                case ".pptx":
                    {
                        wordFormatType = WordFormatType.PresentationPpX;
                        break;
                    }
                default:
                    {
                        wordFormatType = WordFormatType.Doc;
                        break;
                    }
            }

            if (wordFormatType == WordFormatType.PresentationPpX)
            {
                // The buffer is sized from the stream's Length, so the stream must report its
                // length. Read may return fewer bytes than requested, hence the loop. If the
                // stream ends early, the rest of the buffer stays zero-filled.
                byte[] bufferToStore = new byte[(int)anInputStream.Length];
                int totalRead = 0;
                while (totalRead < bufferToStore.Length)
                {
                    int bytesRead = anInputStream.Read(bufferToStore, totalRead, bufferToStore.Length - totalRead);
                    if (bytesRead <= 0)
                        break;
                    totalRead += bytesRead;
                }
                AlfaPublicationTemplateInfo ppTI = new AlfaPublicationTemplateInfo(name, bufferToStore);

                return ppTI;
            }
            else
            {
                using (WordExporter tempExp = new WordExporter(ms))
                {
                    // The input length is only an initial capacity. The converted Doc output may
                    // be larger or smaller.
                    using (MemoryStream tempStream = new MemoryStream((int)anInputStream.Length))
                    {
                        tempExp.OpenDocument(anInputStream, wordFormatType);

                        // Validation runs on the opened document before it is converted and
                        // stored.
                        WordExporter.ValidateTemplate(tempExp);

                        // All Word-style templates are stored as Doc whatever their source format,
                        // which is why the save-as commands always open template content as Doc.
                        tempExp.Save(tempStream, WordFormatType.Doc);
                        tempStream.Position = 0;
                        byte[] tempContent = tempStream.ToArray();
                        AlfaPublicationTemplateInfo tempInfo = new AlfaPublicationTemplateInfo(name, tempContent);

                        return tempInfo;
                    }
                }
            }
        }
    }

}
