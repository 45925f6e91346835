/*
 * Drives a tree-based designer for publications. It mirrors the publication manager's groups,
 * publications, nested entries, templates and mappings as explorer nodes, whose Tag holds either
 * the model object or a folder marker string. Selecting a node gives the property grid a matching
 * descriptor, and grid edits come back through OnNodeChanged, which rebuilds the affected subtree
 * and marks the owning publication as changed. Context menus are built per node kind, and the Ce*
 * helpers enable items from the selected node and the publication state. Commands change the model
 * first, then rebuild or prune the tree, and report failures through the shared state object.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.PowerPoint;

namespace ZendeLin
{
  /// <summary>
  /// The explorer, grid, state, ms, id, globals and SelectedNode used throughout are not declared
  /// in this class and come from ExpandDesignerBase or above. Most methods act on SelectedNode
  /// rather than on a passed node, so they assume the tree's current selection is the node the
  /// command or menu refers to.
  /// </summary>
  public class AlfaPublicationDesigner : ExpandDesignerBase
  {
    /// <summary>
    /// Returned by GetExpandModuleName as the module identifier of this designer.
    /// </summary>
    private const string ModuleName = "PublicationDesigner";
    public const string PreviewPath = @"Preview\";

    /// <summary>
    /// The "Publications" node under the explorer root; all group folders and ungrouped
    /// publications hang directly below it. RescanTree creates a new one each time, so node
    /// references taken before a rescan no longer belong to the displayed tree.
    /// </summary>
    private AlfaExplNode pubRoot = null;
    private AlfaNameValueCollection tmpWordFileNames = null;
    private AlfaPublicationManager pubManager = null;
    /// <summary>
    /// Folder nodes carry one of these three strings as their Tag instead of a model object. The
    /// IsNode*Folder helpers compare by string value. Every group folder shares the same marker, so
    /// group folders are told apart only by their Text.
    /// </summary>
    private readonly string templateNodeTag = "TEMPLATES_NODE";
    private readonly string mappingsNodeTag = "MAPPINGS_NODE";
    private readonly string publicationGroupNodeTag = "PUBLICATION_GROUP_NODE";
    /// <summary>
    /// Translated once in the constructor and thrown by each PasteIn* method when the clipboard XML
    /// held no element of the kind that the paste target accepts.
    /// </summary>
    private string pasteErrorMsg = "";
    /// <summary>
    /// Exposed read-only through TemplatePathHash. Callers get this same Hashtable instance, so
    /// anything they add is visible to this designer.
    /// </summary>
    private Hashtable templatePathHash = new Hashtable();
    /// <summary>
    /// One slide manager per designer, shared by every MappingInfoDescriptor created for the grid
    /// and used to write PPTX exports of PowerPoint templates.
    /// </summary>
    private AsposeSlideManager slideManager = null;    

    /// <summary>
    /// Only sets up fields: the settings key, the publication manager taken from the model source,
    /// the translated paste error text and the slide manager. The tree itself is built later by
    /// Init.
    /// </summary>
    public AlfaPublicationDesigner(AlfaView aView, AlfaControl aControl)
        : base(aView, aControl)
    {
      settingsKey = "ReportDesigner";
      pubManager = ms.PublicationManager;
      tmpWordFileNames = new AlfaNameValueCollection();
      pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");
      slideManager = new AsposeSlideManager();
    }

    public override string GetExpandModuleName()
    {
      return ModuleName;
    }

    public override string GetExpandCaption()
    {
      return Tr.Translate("Publication Designer");
    }

    public Hashtable TemplatePathHash { get { return templatePathHash; } }

    public override void SetChanges(object anObj)
    {
      base.SetChanges(anObj);
    }

    /// <summary>
    /// Menu-command events that carry a non-empty "cmd" attribute and those without one both end
    /// here without further handling, and they are not passed to the base class. For other events,
    /// a missing ActionInfo goes to the base, and an ActionInfo whose name is not "CmShowTemplate"
    /// is not handled and is not forwarded either.
    /// </summary>
    public override void PreprocessEvent(PresentationEvent e)
    {
      if (e.Type == PresentationEventType.Explorer_MenuCmd)
      {
        String cmdName = e.XmlAttributes["cmd"];
        if (string.IsNullOrEmpty(cmdName)) return;
      }
      else
      {
        if (e.ActionInfo == null)
        {
          base.PreprocessEvent(e);
        }
        else
        switch (e.ActionInfo.Name)
        {
          // Resolves the template, the publication and, where possible, an entry from whichever
          // node kind is selected: a template, an entry, or a mapping. The resolved objects are
          // then handed to the "PublicationTemplateEditor" view through globals.
          case "CmShowTemplate":
            AlfaPublicationTemplateInfo template = null;
            AlfaPublicationDef publication = null;
            AlfaPublicationEntry entry = null;

            if (SelectedNode.Tag is AlfaPublicationTemplateInfo)
            {
              template = SelectedNode.Tag as AlfaPublicationTemplateInfo;
              publication = GetParentPublication(SelectedNode);
              // When a template node is selected, the entry is the first one the manager reports
              // as using this template. If no entry uses it, entry stays null and the editor
              // receives a null "Entry".
              AlfaPublicationEntryArray entries = pubManager.GetPublicationEntriesByTemplate(template);
              if (entries.Count > 0)
              {
                entry = entries[0];
              }
            }
            else if (SelectedNode.Tag is AlfaPublicationEntry)
            {
              entry = SelectedNode.Tag as AlfaPublicationEntry;
              publication = GetParentPublication(SelectedNode);
              template = pubManager.GetTemplateByGuid(entry.TemplateGuid);
            }
            else if (SelectedNode.Tag is AlfaMappingInfo)
            {
              AlfaMappingInfo mapInfo = SelectedNode.Tag as AlfaMappingInfo;
              publication = GetParentPublication(SelectedNode);
              // For a mapping node, the owning entry comes from the publication manager rather
              // than from a tree walk, and its TemplateGuid then finds the template.
              entry = pubManager.GetParentEntry(mapInfo);
              template = pubManager.GetTemplateByGuid(entry.TemplateGuid);
            }
            // Any other selection, such as a folder node, leaves template null and ends up here
            // with an exception instead of opening the editor.
            if (publication == null || template == null) throw new AlfaSolutionException(String.Format(Tr.Translate("A publication template cannot be displayed for an unknown publication.")));
            string publicationTemplateEditorView = "PublicationTemplateEditor";
            e.ActionInfo.View = publicationTemplateEditorView;
            // The view name is written into ActionInfo first, because the edit view definition is
            // looked up by that name. A missing definition is reported with the view name inserted
            // into the message.
            AlfaViewDef vd = ModelSource.ViewManager.GetEditViewDef(e.ActionInfo.View);
            if (vd == null) throw new AlfaSolutionException(String.Format(Tr.Translate("Publication template editor {0} has not been found."), e.ActionInfo.View));
            AlfaClass cls = ms.FindClassByName(vd.ClassName);
            // The temporary instance and the three globals are set only when the view's class
            // exists in the model. Otherwise ActionInfo.View is changed but no instance is
            // attached.
            if (cls != null)
            {
              e.ActionInfo.Instance = ms.CreateTmpInstance(cls);
              this.globals["Template"] = template;
              this.globals["Publication"] = publication;
              this.globals["Entry"] = entry;
            }
            break;
        }
      }
    }

    public override void ExecuteEvent(PresentationEvent ev)
    {
      base.ExecuteEvent(ev);
    }

    /// <summary>
    /// Builds a fresh menu on each call and also stores it in state.Menu, so the state always
    /// refers to the last menu produced.
    /// </summary>
    protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
    {
      WebDesignerMenu menu = new WebDesignerMenu();
      FillContextMenu(menu, aNode);
      state.Menu = menu;
      return menu;
    }

    /// <summary>
    /// The order matters: base.Init runs before the explorer and grid exist, RescanTree needs the
    /// new explorer, and saved run-time settings are restored only once the tree is in place. For
    /// example, a designer with id "pd1" gets a grid id of "pd1_grid".
    /// </summary>
    public override void Init()
    {

      base.Init();

      explorer = new AlfaExplorer(ms);
      grid = new AlfaPresentationPropertyGrid(ms, this);
      grid.Id = id + "_grid";

      RescanTree(null);

      RestoreRunTimeSettings();
    }

    /// <summary>
    /// Rebuilds the whole tree from the publication manager. aSelObj is the model object whose node
    /// should end up selected, or null for no selection.
    /// </summary>
    public void RescanTree(object aSelObj)
    {
      try
      {
        // The old root's children are cleared before a new root replaces it, so nothing still
        // reachable from the old root keeps the previous subtree.
        explorer.rootNode.ClearNodes();
        explorer.rootNode = new AlfaExplNode(Tr.Translate("Publication Designer"));
        explorer.rootNode.Tag = "Publication Designer";
        explorer.rootNode.Picture = "folder_open";
        explorer.rootNode.IsExpanded = true;
        explorer.rootNode.HasMenu = false;

        // pubRoot is recreated here and is the only node of the new tree with a context menu at
        // this level, because the designer root sets HasMenu to false.
        pubRoot = explorer.rootNode.CreateNode(Tr.Translate("Publications")) as AlfaExplNode;
        pubRoot.HasMenu = true;
        pubRoot.Tag = "Publications";
        pubRoot.Picture = GROUP;
        pubRoot.IsExpanded = true;

        CreatePublicationsTree(aSelObj);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex, false);
      }
    }

    /// <summary>
    /// True only for the templates folder created by CreateTemplatesNode. A model object Tag fails
    /// the string test, so the check is safe for any node.
    /// </summary>
    public bool IsNodeTemplatesFolder(AlfaExplNode aNode)
    {
      return ((aNode.Tag is String) && ((string)aNode.Tag == templateNodeTag));
    }

    /// <summary>
    /// True only for the "Mappings" folder nodes created by CreateMappingsNode.
    /// </summary>
    public bool IsNodeMappingsFolder(AlfaExplNode aNode)
    {
      return ((aNode.Tag is String) && ((string)aNode.Tag == mappingsNodeTag));
    }

    /// <summary>
    /// True for any publication group folder. Because all groups share one marker, callers that
    /// need a specific group must also compare Text.
    /// </summary>
    public bool IsNodePublicationGroupFolder(AlfaExplNode aNode)
    {
      return ((aNode.Tag is String) && ((string)aNode.Tag == publicationGroupNodeTag));
    }
    #region tree methods

    /// <summary>
    /// Creates all Publication node trees
    /// </summary>
    /// <param name="aSelObj">Object tha was originally selected before rebuilding nodes. The node associated with this object is always resurrected</param>
    private void CreatePublicationsTree(object aSelObj)
    {
      // Both the publication list and the group names are sorted in place, so tree order follows
      // their sort order and the manager's list keeps the new order afterwards.
      pubRoot.ClearNodes();
      pubManager.Publications.Sort();
      AlfaStrArray groupsArray = pubManager.GetPublicationGroups();
      groupsArray.Sort();
      // Group folders must exist before the loop, because GetPublicationGroupNode finds a
      // publication's parent by the folder Text. For example, a publication with Group "Sales" is
      // placed under the folder whose Text is "Sales".
      BuildPublicationGroupsNodes(groupsArray);
      for (int i = 0; i < pubManager.Publications.Count; i++)
      {
        AlfaPublicationDef publication = pubManager.Publications[i];
        // Hidden publications get no node at all, so they cannot be selected, edited or reached by
        // tag searches in this tree.
        if (publication.Visibility == Visibility.Hidden) continue;
        AlfaExplNode group = pubRoot;
        // An empty group name places the publication directly under pubRoot.
        if (publication.Group != "")
          group = GetPublicationGroupNode(publication.Group);
        CreatePublicationNode(group, publication, aSelObj);
      }
    }

    /// <summary>
    /// Templates folders always get the translated caption and the marker tag. They are never
    /// created by CreateTreeNode, so their selection is never restored from aSelObj.
    /// </summary>
    private AlfaExplNode CreateTemplatesNode(AlfaExplNode aParentNode)
    {
      AlfaExplNode templateNode = aParentNode.CreateNode(Tr.Translate("Publication Templates")) as AlfaExplNode;
      templateNode.HasMenu = true;
      templateNode.Picture = GROUP;
      templateNode.Tag = templateNodeTag;
      return templateNode;
    }

    /// <summary>
    /// Creates the publication node and then fills it with entries and templates. aSelObj is passed
    /// down, so whichever descendant carries that object becomes selected.
    /// </summary>
    internal AlfaExplNode CreatePublicationNode(AlfaExplNode aParentNode, AlfaPublicationDef aPublication, object aSelObj)
    {
      AlfaExplNode publicationNode = CreateTreeNode(aParentNode, aPublication, aSelObj);
      BuildPublicationNode(publicationNode, aPublication, aSelObj);
      return publicationNode;
    }

    /// <summary>
    /// Entries are added first and the templates folder last, so the folder always sits below the
    /// entry nodes. The folder is created even when the publication has no templates.
    /// </summary>
    private void BuildPublicationNode(AlfaExplNode aNode, AlfaPublicationDef aPublication, object aSelObj)
    {
      aNode.ClearNodes();
      for (int i = 0; i< aPublication.Nodes.Count; i++)
      {
        AlfaPublicationEntry entry = aPublication.Nodes[i];
        CreatePublicationEntryNode(aNode, entry, aSelObj);
      }
      AlfaExplNode templatesNode = CreateTemplatesNode(aNode);
      AlfaPublicationTemplateInfoArray templates = aPublication.Templates;
      for (int i = 0; i < templates.Count; i++)
      {
        CreateTreeNode(templatesNode, templates[i], aSelObj);
      }
    }

    private AlfaExplNode CreatePublicationEntryNode(AlfaExplNode aParentNode, AlfaPublicationEntry aPubEntry, object aSelObj)
    {
      AlfaExplNode pubEntryNode = CreateTreeNode(aParentNode, aPubEntry, aSelObj);
      BuildPublicationEntryNode(pubEntryNode, aPubEntry, aSelObj);
      return pubEntryNode;
    }

    /// <summary>
    /// Sub-entries are built first, recursively, so the mappings folder ends up after them. The
    /// document type is taken from TopParent, the owning publication, because nested entries share
    /// their publication's type.
    /// </summary>
    private void BuildPublicationEntryNode(AlfaExplNode aNode, AlfaPublicationEntry aPubEntry, object aSelObj)
    {
      aNode.ClearNodes();
      for (int i = 0; i < aPubEntry.Nodes.Count; i++)
      {
        AlfaPublicationEntry subPubEntry = aPubEntry.Nodes[i];
        CreatePublicationEntryNode(aNode, subPubEntry, aSelObj);
      }
      // PowerPoint entries always get a mappings folder, even an empty one. Other entries get one
      // only when HasTemplate is true, because their mappings depend on an assigned template.
      if (aPubEntry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
      {
        this.CreateMappingsNode(aNode, aPubEntry, aSelObj);
      }
      else
      {
        if (aPubEntry.HasTemplate)
        {
          this.CreateMappingsNode(aNode, aPubEntry, aSelObj);
        }
      }
    }

    /// <summary>
    /// CreateTreeNode uses the marker string itself as the node text, so the caption is replaced
    /// with the translated "Mappings" afterwards. The marker is also compared against aSelObj, so
    /// passing the marker string as aSelObj would select this folder.
    /// </summary>
    private AlfaExplNode CreateMappingsNode(AlfaExplNode aParentNode, AlfaPublicationEntry anEntry, object aSelObj)
    {
      AlfaExplNode mapNode = CreateTreeNode(aParentNode, this.mappingsNodeTag, aSelObj);
      mapNode.Text = Tr.Translate("Mappings");
      this.BuildMappingsNode(mapNode, anEntry.Mappings, aSelObj);
      return mapNode;
    }

    /// <summary>
    /// Recursive: each mapping node gets child nodes for its own nested mappings. A null array
    /// leaves the folder empty rather than failing.
    /// </summary>
    private void BuildMappingsNode(AlfaExplNode aNode, AlfaMappingInfoArray anArray, object aSelObj)
    {
      aNode.ClearNodes();
      if (anArray != null)
      {
        for (int i = 0; i < anArray.Count; i++)
        {
          AlfaExplNode mapInfoNode = CreateTreeNode(aNode, anArray[i], aSelObj);
          if (anArray[i].Nodes != null && anArray[i].Nodes.Count > 0)
            this.BuildMappingsNode(mapInfoNode, anArray[i].Nodes, aSelObj);
        }
      }
    }

    /// <summary>
    /// Searches only the direct children of an entry node and returns the first mappings folder, or
    /// null when the entry has none.
    /// </summary>
    private AlfaExplNode GetMappingsNode(AlfaExplNode anEntryNode)
    {
      AlfaExplNode mapNode = null;
      if (anEntryNode.HasSubNodes)
      {
        for (int i = 0; i < anEntryNode.Nodes.Count; i++)
        {
          AlfaExplNode currNode = anEntryNode.Nodes[i];
          if (IsNodeMappingsFolder(currNode))
          { 
            mapNode = currNode;
            break;
          }
        }
      }
      return mapNode;

    }

    /// <summary>
    /// The picture key depends on the Tag's type: a publication's key reflects its state, other
    /// known types have a fixed key, and anything else, such as a marker string, gets an empty key.
    /// Node text comes from the Tag's ToString.
    /// </summary>
    private AlfaExplNode CreateTreeNode(AlfaExplNode aParentNode, object aNodeTag, object aSelObj)
    {
      string node_image_key = string.Empty;
      if (aNodeTag is AlfaPublicationDef)
      {
        AlfaPublicationDef publication = (AlfaPublicationDef)aNodeTag;
        node_image_key = GetPublicationStateNodeImageKey(publication.State);
      }
      else if (aNodeTag is AlfaPublicationEntry)
      {
        node_image_key = "PublicationEntry";
      }
      else if (aNodeTag is AlfaPublicationTemplateInfo)
      {
        node_image_key = "WordTemplate";
      }
      else if (aNodeTag is AlfaMappingInfo)
      {
        node_image_key = "PublicationMapping";
      }
      AlfaExplNode node = aParentNode.CreateNode(aNodeTag.ToString()) as AlfaExplNode;
      node.HasMenu = true;
      node.Tag = aNodeTag;
      node.Picture = node_image_key;
      // Selection is decided by reference equality between the Tag and aSelObj, so only the exact
      // object instance is selected, not an equal copy.
      if (aNodeTag == aSelObj)
      {
        base.SelectNode(node);
      }
      return node;
    }


    /// <summary>
    /// Group folders are created as direct children of pubRoot, with the shared group marker as Tag
    /// and the group name as Text.
    /// </summary>
    private void BuildPublicationGroupsNodes(AlfaStrArray aGroupsArray)
    {
      aGroupsArray.Sort();
      for (int i = 0; i < aGroupsArray.Count; i++)
      {
        string publicationGroupName = aGroupsArray[i];
        AlfaExplNode node = pubRoot.CreateNode(publicationGroupName) as AlfaExplNode;
        node.HasMenu = true;
        node.Tag = publicationGroupNodeTag;
        node.Picture = "Folder";
      }
    }

    /// <summary>
    /// Looks only at pubRoot's direct children and returns the first group folder whose Text equals
    /// the name. It returns null for a null or empty name, or when no folder matches.
    /// </summary>
    private AlfaExplNode GetPublicationGroupNode(string aGroupName)
    {
      AlfaExplNode groupNode = null;
      if (!String.IsNullOrEmpty(aGroupName))
      {
        if (pubRoot.HasSubNodes)
        {
          for (int i = 0; i < pubRoot.Nodes.Count; i++)
          {
            AlfaExplNode currNode = pubRoot.Nodes[i];
            if (IsNodePublicationGroupFolder(currNode))
            {
              if (currNode.Text == aGroupName)
              {
                groupNode = currNode;
                break;
              }
            }
          }
        }
      }
      return groupNode;
    }

    /// <summary>
    /// Returns an empty key for any state other than Active, Plan or Retired.
    /// </summary>
    private string GetPublicationStateNodeImageKey(AlfaReport.States aState)
    {
      string img_key = string.Empty;
      switch (aState)
      {
        case AlfaReport.States.Active:
          img_key = "PublicationDefActive";
          break;
        case AlfaReport.States.Plan:
          img_key = "PublicationDefPlan";
          break;
        case AlfaReport.States.Retired:
          img_key = "PublicationDefRetired";
          break;
      }
      return img_key;
    }

    /// <summary>
    /// For a publication node, the picture is reset from its current state. For a group folder or
    /// pubRoot, the method recurses into the children, so one call refreshes every publication
    /// below. Other nodes are left unchanged.
    /// </summary>
    private void SetPublicationImage(AlfaExplNode aNode)
    {
      AlfaPublicationDef publication = null;
      if (aNode.Tag is AlfaPublicationDef)
      {
        publication = aNode.Tag as AlfaPublicationDef;
      }
      else
      {
        if (IsNodePublicationGroupFolder(aNode))
        {
          // The group lookup returns the first group folder with this Text, which is aNode itself
          // whenever group names are unique.
          AlfaExplNode groupNode = GetPublicationGroupNode(aNode.Text);
          if (groupNode != null)
          {
            for (int i = 0; i < groupNode.Nodes.Count; i++)
              this.SetPublicationImage(groupNode.Nodes[i]);
          }
          return;
        }
        else
        if (aNode == pubRoot)
        {
          for (int i = 0; i < pubRoot.Nodes.Count; i++)
            this.SetPublicationImage(pubRoot.Nodes[i]);
          return;
        }
      }
      if (publication == null) return;
      aNode.Picture = GetPublicationStateNodeImageKey(publication.State);
      // The repository-specific adjustment runs after the state picture is set, so the repository
      // image is applied on top of the state image.
      SetRepositoryNodeImage(aNode);
    }

    /// <summary>
    /// Walks up from aNode, including aNode itself, and returns the Tag of the first publication
    /// node found. It returns null for nodes outside any publication, such as pubRoot or a group
    /// folder.
    /// </summary>
    public AlfaPublicationDef GetParentPublication(AlfaExplNode aNode)
    {
      AlfaExplNode curNode = GetParentPublicationNode(aNode);
      if (curNode != null)
        return curNode.Tag as AlfaPublicationDef;
      return null;
    }

    /// <summary>
    /// Walks up from aNode, including aNode itself, to the nearest entry node. For a mapping or a
    /// mappings folder this is the entry that owns it, and for a nested entry it is that entry, not
    /// its parent.
    /// </summary>
    private AlfaPublicationEntry GetParentEntry(AlfaExplNode aNode)
    {
      AlfaExplNode curNode = aNode;
      while (curNode != null)
      {
        if (curNode.Tag is AlfaPublicationEntry) 
          return curNode.Tag as AlfaPublicationEntry;       
        curNode = curNode.Parent as AlfaExplNode;
      }
      return null;
    }
    private AlfaExplNode GetParentPublicationNode(AlfaExplNode aNode)
    {
      AlfaExplNode curNode = aNode;
      while (curNode != null)
      {
        if (curNode.Tag is AlfaPublicationDef) return curNode;
        curNode = curNode.Parent as AlfaExplNode;
      }
      return null;
    }

    /// <summary>
    /// Collects every node in the whole tree whose Tag is the given object. An empty root yields an
    /// empty array rather than null.
    /// </summary>
    private AlfaExplNodeArray GetAllTreeNodesByTag(object aTag)
    {
      if (explorer.rootNode.HasSubNodes)
        return this.GetAllTreeNodesByTag(aTag, explorer.rootNode.Nodes);
      else
        return new AlfaExplNodeArray();
    }

    private AlfaExplNodeArray GetAllTreeNodesByTag(object aTag, AlfaExplNodeArray aNodeCollection)
    {
      AlfaExplNodeArray nodesAggregator = new AlfaExplNodeArray();
      if (aNodeCollection == null) return nodesAggregator;
      for (int i = 0; i < aNodeCollection.Count; i++)
      {
        AlfaExplNode currNode = aNodeCollection[i];
        // Tags are compared as object references, so model objects match only by instance and the
        // marker strings match because every folder uses the same field value.
        if (currNode.Tag == aTag)
        {
          nodesAggregator.Add(currNode);
        }
        // Depth-first: a node's matches come before those of its later siblings, and the recursion
        // returns an empty array for null child collections.
        AlfaExplNodeArray subNodes = this.GetAllTreeNodesByTag(aTag, currNode.Nodes);
        if (subNodes.Count > 0)
        {
          nodesAggregator.AddRange(subNodes);
        }
      }
      return nodesAggregator;
    }

    /// <summary>
    /// Returns the first node in depth-first, pre-order order whose Tag is the same instance as
    /// aTag, or null when the tree is empty or nothing matches.
    /// </summary>
    private AlfaExplNode GetTreeNodeByTag(object aTag)
    {
      AlfaExplNode node = null;
      if (explorer.rootNode.HasSubNodes)
        node = this.GetTreeNodeByTag(aTag, explorer.rootNode.Nodes);
      return node;
    }

    private AlfaExplNode GetTreeNodeByTag(object aTag, AlfaExplNodeArray aNodeCollection)
    {
      AlfaExplNode node = null;
      if (aNodeCollection == null) return node;
      for (int i = 0; i < aNodeCollection.Count; i++)
      {
        AlfaExplNode currNode = aNodeCollection[i];
        if (currNode.Tag == aTag)
        {
          node = currNode;
          break;
        }
        node = this.GetTreeNodeByTag(aTag, currNode.Nodes);
        if (node != null)
        {
          break;
        }
      }
      return node;
    }
    #endregion

    #region property grid methods

    /// <summary>
    /// Picks a descriptor by the node's Tag type and places it in the grid. Nodes of any other kind
    /// leave the grid empty, because SelectedObject is cleared before the choice is made.
    /// </summary>
    public override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      // GridChanged is set even when the method returns early, so the client refreshes the grid
      // for a null node too.
      state.GridChanged = true;
      if (aNode == null || grid == null) return;
      grid.SelectedObject = null;

      AlfaObjDescriptor descr = null;
      if (aNode.Tag is AlfaPublicationDef)
      {
        AlfaPublicationDef publication = (AlfaPublicationDef)aNode.Tag;
        descr = new PublicationDefDescriptor(grid, publication);
      }
      else if (aNode.Tag is AlfaPublicationEntry)
      {
        AlfaPublicationEntry entry = (AlfaPublicationEntry)aNode.Tag;
        descr = new PublicationEntryDescriptor(grid, entry);
      }
      else if (aNode.Tag is AlfaPublicationTemplateInfo)
      {
        AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)aNode.Tag;
        // A template descriptor also gets its owning publication, found by walking up the tree.
        AlfaPublicationDef publication = this.GetParentPublication(aNode);
        descr = new TemplateInfoDescriptor(grid, template, publication);
      }
      else if (aNode.Tag is AlfaMappingInfo)
      {
        AlfaMappingInfo mapInfo = (AlfaMappingInfo)aNode.Tag;
        AlfaPublicationEntry entry = this.GetParentEntry(aNode);
        MappingInfoDescriptor mapInfoDescr = new MappingInfoDescriptor(grid, mapInfo, entry);
        // Mapping descriptors share the designer's single slide manager and get the owning entry
        // from a tree walk.
        mapInfoDescr.SlideManager = this.slideManager;          
        descr = mapInfoDescr;                    
      }
      else if (IsNodeMappingsFolder(aNode))
      {
        AlfaPublicationEntry entry = this.GetParentEntry(aNode);
        // A mappings folder shows a descriptor only for PowerPoint entries that already have at
        // least one mapping. Otherwise the grid stays empty for the folder.
        if (entry.TopParent.DocType == AlfaPublicationDef.DocumentType.PowerPoint &&
          entry.Mappings != null && entry.Mappings.Count > 0)
        {          
          descr = new MappingInfoArrayDescriptor(grid, entry);  
        }
      }
      if (descr != null)
      {
        grid.SelectedObject = descr;
        // Both member and method changes route to OnNodeChanged, which relies on SelectedNode
        // still being the node this descriptor was made for.
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
        
    }
    #endregion

    /// <summary>
    /// Handles every grid edit. It works on SelectedNode, not on the sender, renames the model
    /// object when its name and the node text differ, then updates the tree for the edited kind and
    /// marks the owning publication, or the entry's top publication, as changed.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      state.Clear();
      state.GridChanged = true;
      AlfaExplNode node = SelectedNode;
      state.Node = node;
      state.GridChanged = true;

      object obj = node.Tag;
      // Objects that carry technical info have it updated on every edit, before any other
      // handling.
      if (obj is IIxviDexInfo)
        ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

      IDefAttributes def = node.Tag as IDefAttributes;
      if (def != null)
      {
        // When IsRepositoryEditable returns true, the method stops here, so neither renaming nor
        // any tree update below takes place.
        if (IsRepositoryEditable(def)) return;
        // The rename uses the node's current text, so it runs only while the model name and the
        // displayed text disagree.
        if (!def.Name.Equals(node.Text))
          RenameObject(def, node.Text);
      }

      if (node.Tag is AlfaPublicationDef)
      {
        AlfaPublicationDef publication = (AlfaPublicationDef)node.Tag;
        node.Text = publication.Name;
        if (sender is PublicationDefDescriptor)
        {
          // The descriptor's BaseObject is used for rebuilding and reselection, which may be a
          // different instance from the one stored in the node's Tag.
          AlfaPublicationDef oldPublication = (AlfaPublicationDef)e.Descriptor.BaseObject;
          if (e.Field.Name == "Nodes")
          {
            this.BuildPublicationNode(node, oldPublication, oldPublication);
          }
          else if (e.Field.Name == GROUP)
          {
            pubRoot.ClearNodes();
            this.CreatePublicationsTree(publication);
            AlfaExplNode selNode = this.GetTreeNodeByTag(oldPublication);
            if (selNode != null)
            {
              this.SelectNode(selNode);
            }
          }
          state.TreeChanged = true;
        }
        SetChanges(publication);
      }
      else if (node.Tag is AlfaPublicationEntry)
      {
        AlfaPublicationEntry entry = (AlfaPublicationEntry)node.Tag;
        // Only non-PowerPoint entries react to a template change. For example, switching
        // TemplateName from "A" to "B" removes the old mappings folder and, if the entry now
        // HasTemplate, adds a new one and expands the entry.
        if (e.Field.Name == "TemplateName")
        {
          if (entry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
          {            
            string oldValue = (string)e.OldValue;
            if (oldValue != entry.TemplateName)
            {
              // When the old value was empty, no mappings folder was present to remove, so only
              // the creation step can apply.
              if (!String.IsNullOrEmpty(oldValue))
              {
                AlfaExplNode mapNode = GetMappingsNode(node);
                if (mapNode != null && node.HasSubNodes)
                  node.Nodes.Remove(mapNode);
              }
              if (entry.HasTemplate)
              {
                this.CreateMappingsNode(node, entry, entry);
                node.IsExpanded = true;
              }
              state.TreeChanged = true;
            }
          }
        }
        else if (e.Field.Name == "Nodes")
        {
          node.ClearNodes();
          BuildPublicationEntryNode(node, entry, entry);
          state.TreeChanged = true;
        }
        // Node text is refreshed after any entry edit, because the text comes from the entry's
        // ToString.
        node.Text = entry.ToString();
        AlfaPublicationDef publication0 = this.GetParentPublication(node);
        SetChanges(publication0);
      }
      else if (node.Tag is AlfaPublicationTemplateInfo)
      {
        AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)node.Tag;
        node.Text = template.Name;
        AlfaPublicationDef publication0 = this.GetParentPublication(node);
        SetChanges(publication0);
      }
      else if (node.Tag is AlfaMappingInfo)
      {
        AlfaPublicationDef publication0 = this.GetParentPublication(node);
        SetChanges(publication0);
      }
      else if (IsNodeMappingsFolder(node))
      {
        AlfaPublicationEntry entry = this.GetParentEntry(node);
        this.BuildMappingsNode(node, entry.Mappings, null);
        SetChanges(entry.TopParent);
      }
    }

    #region context menus methods


    /// <summary>
    /// The order of items is fixed: the kind-specific items first, then Save As, Cut, Copy, Paste
    /// and Delete when allowed, and the navigation items last.
    /// </summary>
    public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
      if (aNode == null) return;
      // When the repository menu applies to this node, it replaces the whole menu and nothing
      // below is added.
      if (AddRepositoryMenu(aMenu, aNode)) return;
      FillObjectContextMenu(aMenu, aNode);

      // Save As is offered only for pubRoot, a publication or an entry, the three node kinds that
      // CmSavePublicationAs can write.
      if (aNode == pubRoot || (aNode.Tag is AlfaPublicationDef) || (aNode.Tag is AlfaPublicationEntry))
      {
        aMenu.AddItem(Tr.Translate("Save As..."), "CmSavePublicationAs");
        aMenu.AddSeparator();
      }

      if (this.CanCreateCutEntry(aNode))
      {
        // Each Can* check decides whether an item exists, and the Ce* call then decides whether it
        // is enabled. The copy item is created without a Ce* call.
        WebDesignerMenuItem mi = aMenu.CreateCutItem();
        this.CeCut(mi);
      }

      if (this.CanCreateCopyEntry(aNode))
      {
        WebDesignerMenuItem mi = aMenu.CreateCopyItem();
      }

      if (this.CanCreatePasteEntry(aNode))
      {
        WebDesignerMenuItem mi = aMenu.CreatePasteItem();
        this.CePaste(mi);
      }

      if (this.CanCreateDeleteEntry(aNode))
      {
        WebDesignerMenuItem mi = aMenu.CreateDeleteItem();
        this.CeDelete(mi);
      }

      aMenu.CreateNavigationMenu();
    }

    /// <summary>
    /// Adds the commands specific to the node kind, mostly gated by the publication state: adding
    /// entries or slide mappings is disabled while the owning publication is Active.
    /// </summary>
    public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
      WebDesignerMenuItem mi = null;
      if (aNode == pubRoot)
      {
        aMenu.AddItem(Tr.Translate("Add Publication"), "CmAddPublication");
        aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergePublicationsFromFile");
        aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReplacePublicationsFromFile");
        aMenu.AddSeparator();
        AddStateManipulatinoEntries(aMenu);
      }
      else if (aNode.Tag is AlfaPublicationDef)
      {
        AlfaPublicationDef publication = (AlfaPublicationDef)aNode.Tag;
        aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
        aMenu.AddSeparator();
        if (this.CanChangeState())
        {
          AddStateManipulatinoEntries(aMenu);
          aMenu.AddSeparator();
        }
        mi = aMenu.AddItem(Tr.Translate("Test Publication"), "CmTestPublication");
        // Testing is disabled while the expand manager reports unsaved model changes.
        mi.Enabled = !ms.ExpandManager.Changed;
        aMenu.AddSeparator();
        mi = aMenu.AddItem(Tr.Translate("Add Publication Entry"), "CmAddPublicationEntry");
        mi.Enabled = (publication.State != AlfaReport.States.Active);
        aMenu.AddSeparator();
      }
      else if (aNode.Tag is AlfaPublicationEntry)
      {
        AlfaPublicationDef publication = GetParentPublication(aNode);
        mi = aMenu.AddItem(Tr.Translate("Add Publication Entry"), "CmAddPublicationEntry");
        mi.Enabled = (publication.State != AlfaReport.States.Active);
        // PowerPoint publications get slide mappings. Other document types get the template
        // viewer, enabled only when the entry has a template.
        if (publication.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
        {
          mi = aMenu.AddItem(Tr.Translate("Add Slide Mapping"), "CmAddSlideMapping");
          mi.Enabled = (publication.State != AlfaReport.States.Active);
        }
        if (publication.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
        {
          mi = aMenu.AddItem(Tr.Translate("Show Assigned Publication Template"), "CmShowTemplate");
          this.CeShowAssignedTemplate(mi);
        }
        aMenu.AddSeparator();
      }
      else if (IsNodeMappingsFolder(aNode))
      {
        AlfaPublicationDef publication = GetParentPublication(aNode);
        if (publication.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
        {
          mi = aMenu.AddItem(Tr.Translate("Add Slide Mapping"), "CmAddSlideMapping");
          mi.Enabled = (publication.State != AlfaReport.States.Active);
        }
      }
      else if (IsNodeTemplatesFolder(aNode))
      {
        aMenu.AddItem(Tr.Translate("Add Publication Template") + "...", "CmAddTemplate");
        aMenu.AddSeparator();
        AddStateManipulatinoEntries(aMenu);
      }
      else if (aNode.Tag is AlfaMappingInfo)
      {
        // This branch reads the publication and mapping from SelectedNode rather than aNode, so it
        // expects the menu to be requested for the selected node.
        AlfaPublicationDef publication = GetParentPublication(this.SelectedNode);
        if (publication.DocType == AlfaPublicationDef.DocumentType.PowerPoint)
        {
          AlfaMappingInfo mapInfo = this.SelectedNode.Tag as AlfaMappingInfo;
          // Only top-level mappings, those with no Parent, can receive slide mappings, which keeps
          // mappings at most two levels deep.
          if (mapInfo.Parent == null)
          {
            mi = aMenu.AddItem(Tr.Translate("Add Slide Mapping"), "CmAddSlideMapping");
            mi.Enabled = (publication.State != AlfaReport.States.Active);
            aMenu.AddSeparator();
          }
        }
        else
        {
          if (publication.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
          {
            aMenu.AddItem(Tr.Translate("Show Bookmark in Publication Template"), "CmShowTemplate");
            aMenu.AddSeparator();
          }
        }
      }
      else if (aNode.Tag is AlfaPublicationTemplateInfo)
      {
        AlfaPublicationTemplateInfo template = aNode.Tag as AlfaPublicationTemplateInfo;
        // Word-style templates can be shown and saved as DOC or DOT. PowerPoint templates offer
        // only a PPTX save, and both kinds can be reloaded.
        if (template.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
        {
          aMenu.AddItem(Tr.Translate("Show Publication Template") + "...", "CmShowTemplate");
          aMenu.AddSeparator();
        }
        aMenu.AddItem(Tr.Translate("Reload Publication Template..."), "CmReloadTemplate");
        
        if (template.DocType != AlfaPublicationDef.DocumentType.PowerPoint)
        {
          aMenu.AddItem(Tr.Translate("Save as Word Document") + "...", "CmSaveTemplateToDiskAsDoc");
          aMenu.AddItem(Tr.Translate("Save as Word Template") + "...", "CmSaveTemplateToDiskAsTemplate");
        }
        else
          aMenu.AddItem(Tr.Translate("Save as PPTX") + "...", "CmSaveTemplateToDiskAsPowerPoint");
        aMenu.AddSeparator();
      }
      else if (IsNodePublicationGroupFolder(aNode))
      {
        aMenu.AddSeparator();
        AddStateManipulatinoEntries(aMenu);
      }
    }

    /// <summary>
    /// Outside design-light mode, state changes are always allowed. In that mode, a selected
    /// publication blocks them when it is private, while any other selection allows them.
    /// </summary>
    internal bool CanChangeState()
    {
      if (IsDesignLightMode)
      {
        AlfaPublicationDef publication = SelectedNode.Tag as AlfaPublicationDef;
        if (publication != null)
          return !AlfaDesignLightInfoUtiliies.IsPrivate(publication);
      }
      return true;
    }

    /// <summary>
    /// Adds the three state items in the order Plan, Active, Retired, each enabled by its own Ce*
    /// check against the selected node.
    /// </summary>
    private void AddStateManipulatinoEntries(WebDesignerMenu aMenu)
    {
      WebDesignerMenuItem mi = null;
      mi = aMenu.AddItem(Tr.Translate("Set Publication State to 'Plan'"), "CmSetStateToPlan");
      CeSetToPlan(mi);

      mi = aMenu.AddItem(Tr.Translate("Set Publication State to 'Active'"), "CmSetStateToActive");
      CeSetToActive(mi);

      mi = aMenu.AddItem(Tr.Translate("Set Publication State to 'Retired'"), "CmSetStateToRetired");
      CeSetToRetired(mi);
    }

    /// <summary>
    /// Group folders and pubRoot always enable the item, because they act on many publications.
    /// Otherwise the default state equals the target, so any other node kind disables it. For
    /// example, for a template node the state stays Active and the item is disabled.
    /// </summary>
    private void CeSetToActive(WebDesignerMenuItem anItem)
    {
      if (IsNodePublicationGroupFolder(SelectedNode) || (SelectedNode == pubRoot)) anItem.Enabled = true;
      else
      {
        AlfaReport.States state = AlfaReport.States.Active;
        if (SelectedNode.Tag is AlfaReport)
        {
          AlfaReport publication = (AlfaReport)SelectedNode.Tag;
          state = publication.State;
        }
        else if (SelectedNode.Tag is AlfaPublicationDef)
        {
          AlfaPublicationDef publ = (AlfaPublicationDef)SelectedNode.Tag;
          state = publ.State;
        }
        anItem.Enabled = state != AlfaReport.States.Active;
      }
    }

    /// <summary>
    /// Same scheme as CeSetToActive with Plan as the target: the item is disabled when the selected
    /// publication is already in Plan or the node is not a report or publication.
    /// </summary>
    private void CeSetToPlan(WebDesignerMenuItem anItem)
    {
      if (IsNodePublicationGroupFolder(SelectedNode) || (SelectedNode == pubRoot)) anItem.Enabled = true;
      else
      {
        AlfaReport.States state = AlfaReport.States.Plan;
        if (SelectedNode.Tag is AlfaReport)
        {
          AlfaReport publication = (AlfaReport)SelectedNode.Tag;
          state = publication.State;
        }
        else if (SelectedNode.Tag is AlfaPublicationDef)
        {
          AlfaPublicationDef publ = (AlfaPublicationDef)SelectedNode.Tag;
          state = publ.State;
        }
        anItem.Enabled = state != AlfaReport.States.Plan;
      }
    }

    /// <summary>
    /// Same scheme with Retired as the target.
    /// </summary>
    private void CeSetToRetired(WebDesignerMenuItem anItem)
    {
      if (IsNodePublicationGroupFolder(SelectedNode) || (SelectedNode == pubRoot)) anItem.Enabled = true;
      else
      {
        AlfaReport.States state = AlfaReport.States.Retired;
        if (SelectedNode.Tag is AlfaReport)
        {
          AlfaReport publication = (AlfaReport)SelectedNode.Tag;
          state = publication.State;
        }
        else if (SelectedNode.Tag is AlfaPublicationDef)
        {
          AlfaPublicationDef publ = (AlfaPublicationDef)SelectedNode.Tag;
          state = publ.State;
        }
        anItem.Enabled = state != AlfaReport.States.Retired;
      }
    }

    /// <summary>
    /// Leaves the item untouched for node kinds not listed. Entries and templates can be cut unless
    /// their publication is Active, and those outside a publication are always allowed.
    /// </summary>
    public void CeCut(WebDesignerMenuItem entry)
    {
      if (entry == null) return;

      if (SelectedNode.Tag is AlfaPublicationDef)
      {
        // A publication node directly under a mappings folder leaves the item as it is. Otherwise
        // the item follows CanChangePublication.
        if (!IsNodeMappingsFolder((AlfaExplNode)SelectedNode.Parent))
          entry.Enabled = CanChangePublication(SelectedNode);
      }
      else if ((SelectedNode.Tag is AlfaPublicationEntry) ||
               (SelectedNode.Tag is AlfaPublicationTemplateInfo))
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        if (publ != null)
          entry.Enabled = publ.State != AlfaReport.States.Active;
        else
          entry.Enabled = true;
      }
      else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode)) entry.Enabled = false;
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        // Mappings can be cut only in PowerPoint publications.
        entry.Enabled = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
    }

    /// <summary>
    /// Publications, entries and templates can be deleted only when their publication is not
    /// Active. Folders are never deletable, and mappings only in PowerPoint publications.
    /// </summary>
    public void CeDelete(WebDesignerMenuItem entry)
    {
      if (entry == null) return;

      if (SelectedNode.Tag is AlfaPublicationDef)
      {
        entry.Enabled = CanChangePublication(SelectedNode);
      }
      else if ((SelectedNode.Tag is AlfaPublicationEntry) ||
               (SelectedNode.Tag is AlfaPublicationTemplateInfo))
      {
        entry.Enabled = CanChangePublication(SelectedNode);
      }
      else if (IsNodeMappingsFolder(SelectedNode) || IsNodeTemplatesFolder(SelectedNode)) entry.Enabled = false;
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        entry.Enabled = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
    }

    /// <summary>
    /// Starts disabled, so any node kind not matched below, such as a group folder, keeps paste
    /// off. A mapping accepts a paste only when it is top-level in a PowerPoint publication, and
    /// pubRoot always accepts one.
    /// </summary>
    public void CePaste(WebDesignerMenuItem entry)
    {
      if (entry == null) return;
      entry.Enabled = false;
      if (SelectedNode == null) return;
      if (SelectedNode.Tag is AlfaPublicationDef)
      {
        if (!IsNodeMappingsFolder((AlfaExplNode)SelectedNode.Parent))
          entry.Enabled = CanChangePublication(SelectedNode);
      }
      else if ((SelectedNode.Tag is AlfaPublicationEntry) ||
               (SelectedNode.Tag is AlfaPublicationTemplateInfo))
      {
        entry.Enabled = CanChangePublication(SelectedNode);
      }
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaMappingInfo selMapInfo = SelectedNode.Tag as AlfaMappingInfo;
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        entry.Enabled = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint && selMapInfo.Parent == null);
      }
      else if (IsNodeMappingsFolder(SelectedNode))
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        entry.Enabled = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
      else if (IsNodeTemplatesFolder(SelectedNode))
      {
        entry.Enabled = CanChangePublication(SelectedNode);
      }
      else if (SelectedNode == pubRoot) entry.Enabled = true;
    }

    /// <summary>
    /// Casts SelectedNode.Tag to an entry, so it is only valid while an entry node is selected,
    /// which is how FillObjectContextMenu calls it.
    /// </summary>
    protected void CeShowAssignedTemplate(WebDesignerMenuItem anEntry)
    {
      AlfaPublicationEntry entry = (AlfaPublicationEntry)SelectedNode.Tag;
      anEntry.Enabled = entry.HasTemplate;
    }

    /// <summary>
    /// Publications and entries always get a Cut item, pubRoot and the two folder kinds never do,
    /// mappings only in PowerPoint publications, and any other node, such as a template, does.
    /// </summary>
    public bool CanCreateCutEntry(AlfaExplNode aNode)
    {
      bool canCreate = false;
      if (aNode.Tag is AlfaPublicationDef ||
          aNode.Tag is AlfaPublicationEntry)
      {
        canCreate = true;
      }
      else if (aNode == pubRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
        canCreate = false;
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        canCreate = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
      else if (IsNodePublicationGroupFolder(aNode)) canCreate = false;
      else canCreate = true;
      return canCreate;
    }

    /// <summary>
    /// Same rules as CanCreateCutEntry, applied to the Copy item.
    /// </summary>
    public bool CanCreateCopyEntry(AlfaExplNode aNode)
    {
      bool canCreate = false;
      if (aNode.Tag is AlfaPublicationDef ||
          aNode.Tag is AlfaPublicationEntry)
      {
        canCreate = true;
      }
      else if (aNode == pubRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
        canCreate = false;
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        canCreate = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
      else if (IsNodePublicationGroupFolder(aNode)) canCreate = false;
      else canCreate = true;
      return canCreate;
    }

    /// <summary>
    /// Same rules as CanCreateCutEntry, applied to the Delete item.
    /// </summary>
    public bool CanCreateDeleteEntry(AlfaExplNode aNode)
    {
      bool canCreate = false;

      if (aNode.Tag is AlfaPublicationDef ||
          aNode.Tag is AlfaPublicationEntry)
      {
        canCreate = true;
      }
      else if (aNode == pubRoot || IsNodeMappingsFolder(aNode) || IsNodeTemplatesFolder(aNode))
        canCreate = false;
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        canCreate = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
      else if (IsNodePublicationGroupFolder(aNode)) canCreate = false;
      else canCreate = true;
      return canCreate;
    }

    /// <summary>
    /// Unlike cut, copy and delete, pubRoot and the templates folder are not excluded here and fall
    /// through to true. A mapping qualifies only when it is top-level and in a PowerPoint
    /// publication.
    /// </summary>
    public bool CanCreatePasteEntry(AlfaExplNode aNode)
    {
      bool canCreate = false;

      if (aNode.Tag is AlfaPublicationDef ||
          aNode.Tag is AlfaPublicationEntry)
      {
        canCreate = true;
      }
      else if (SelectedNode.Tag is AlfaMappingInfo)
      {
        AlfaMappingInfo selMapInfo = SelectedNode.Tag as AlfaMappingInfo;
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        canCreate = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint && selMapInfo.Parent == null);
      }
      else if (IsNodeMappingsFolder(aNode))
      {
        AlfaPublicationDef publ = GetParentPublication(SelectedNode);
        canCreate = (publ.DocType == AlfaPublicationDef.DocumentType.PowerPoint);
      }
      else if (IsNodePublicationGroupFolder(aNode)) canCreate = false;
      else canCreate = true;
      return canCreate;
    }

    /// <summary>
    /// False when the node has no owning publication or that publication is Active, and true
    /// otherwise.
    /// </summary>
    private bool CanChangePublication(AlfaExplNode aNode)
    {
      bool result = false;
      AlfaPublicationDef publ = GetParentPublication(aNode);
      if (publ != null)
      {
        result = (publ.State != AlfaReport.States.Active);
      }
      return result;
    }

    /// <summary>
    /// Returns the confirmation text for a command, or an empty string when there is none. Because
    /// the null checks come first, even the merge and replace prompts appear only when a node with
    /// a Tag is selected.
    /// </summary>
    public override string GetCommandPrompt(string aCmd)
    {
      if (SelectedNode == null || SelectedNode.Tag == null)
        return "";
      AlfaExplNode node = SelectedNode;

      if (aCmd == "CmMergePublicationsFromFile")
      {
        String msg = Tr.Translate("Are you sure that you want to merge the publications?");
        return msg;
      }
      else if (aCmd == "CmReplacePublicationsFromFile")
      {
        String msg = Tr.Translate("Are you sure that you want to replace all publications?");
        return msg;
      }

      // Paste has no prompt, and it skips the checks below, including the unsaved-changes check.
      if (aCmd == "CmPaste")
      {
      }
      else if (aCmd == "CmDelete" || aCmd == "CmCut")
      {
        if (node.Tag is AlfaPublicationDef)
        {
          String msg = Tr.Translate("Are you sure that you want to delete the selected publication?");
          return msg;
        }
        else if (node.Tag is AlfaPublicationEntry)
        {
          String msg = Tr.Translate("Are you sure that you want to delete the selected publication entry?");
          return msg;
        }
        else if (node.Tag is AlfaPublicationTemplateInfo)
        {
          String msg = Tr.Translate("Are you sure that you want to delete the selected template?");
          return msg;
        }
        else if (node.Tag is AlfaMappingInfo)
        {
          String msg = Tr.Translate("Are you sure that you want to delete the selected mapping?");
          return msg;
        }
      }
      else if (ms.ExpandManager.Changed && (aCmd == "CmSetStateToPlan" || aCmd == "CmSetStateToActive" || aCmd == "CmSetStateToRetired"))
      {
        String msg = Tr.Translate("The operation cannot be executed because changes to the meta-model have not been saved.  Save changes and continue with the execution of the operation?");
        return msg;
      }
      return "";
    }

    /// <summary>
    /// Dispatches on the selected node's Tag type. Folders and other kinds do nothing, and any
    /// exception is stored in state rather than rethrown.
    /// </summary>
    public void CmDelete(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null || SelectedNode.Tag == null) return;
      try
      {
        AlfaExplNode node = SelectedNode;

        if (node.Tag is AlfaPublicationDef)
          DeletePublicationDef();
        else if (node.Tag is AlfaPublicationEntry)
          DeletePublicationEntry();
        else if (node.Tag is AlfaPublicationTemplateInfo)
          DeleteTemplate();
        else if (node.Tag is AlfaMappingInfo)
        {
          this.DeleteMappingInfo();
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Removes the mapping from its owning collection, marks the publication changed, then removes
    /// the node and selects its former parent.
    /// </summary>
    private void DeleteMappingInfo()
    {
      AlfaExplNode node = this.SelectedNode;
      AlfaMappingInfo map = node.Tag as AlfaMappingInfo;
      AlfaPublicationDef publ = this.GetParentPublication(node);
      AlfaPublicationEntry entry = this.GetParentEntry(node);
      AlfaMappingInfoArray maps = entry.Mappings;
      // A nested mapping lives in its parent mapping's Nodes, not in the entry's Mappings, so the
      // collection to remove from depends on Parent.
      if (map.Parent != null)
        maps = map.Parent.Nodes;
      maps.Remove(map);
      SetChanges(publ);
      AlfaExplNode parent = node.Parent as AlfaExplNode;
      node.Remove();
      this.SelectNode(parent);
    }

    /// <summary>
    /// The publication is removed from the manager and from the tree before report links are
    /// detached. The parent is captured first, because it is needed for selection after
    /// node.Remove.
    /// </summary>
    private void DeletePublicationDef()
    {
      AlfaExplNode node = SelectedNode;
      AlfaExplNode parent = node.Parent as AlfaExplNode;
      bool detachFromReports = true;
      AlfaPublicationDef publication = (AlfaPublicationDef)node.Tag;
      pubManager.RemovePublication(publication);
      node.Remove();
      SetChanges(publication);
      if (detachFromReports)
        DetachPublicationFromAnyReport(publication);
      SelectNode(parent);
    }

    /// <summary>
    /// Reports reference publications by name, so every report whose PublicationDefs contains the
    /// name loses that reference and is marked changed. A matching node below a report node is also
    /// removed when this tree holds one.
    /// </summary>
    private void DetachPublicationFromAnyReport(AlfaPublicationDef aPubDef)
    {
      AlfaReportManager reportManager = ms.ReportManager;
      for (int i = 0; i < reportManager.Reports.Count; i++)
      {
        AlfaReport currRep = reportManager.Reports[i];
        if (currRep.PublicationDefs.Contains(aPubDef.Name))
        {
          AlfaExplNode repNode = this.GetTreeNodeByTag(currRep);
          if (repNode != null)
          {
            AlfaExplNode pubNode = this.GetTreeNodeByTag(aPubDef, repNode.Nodes);
            if (pubNode != null)
            {
              pubNode.Remove();
            }
          }
          currRep.PublicationDefs.RemoveItem(aPubDef.Name);
          SetChanges(currRep);
        }
      }
    }

    /// <summary>
    /// The entry's Parent is either the publication or an enclosing entry, and both expose Nodes
    /// through IAlfaPublicationNode, so one removal path serves both levels.
    /// </summary>
    private void DeletePublicationEntry()
    {
      AlfaExplNode node = SelectedNode;
      AlfaExplNode parent = node.Parent as AlfaExplNode;
      AlfaPublicationDef publ = GetParentPublication(node);
      AlfaPublicationEntry entry = (AlfaPublicationEntry)node.Tag;

      IAlfaPublicationNode collection = entry.Parent as IAlfaPublicationNode;
      collection.Nodes.Remove(entry);
      SetChanges(publ);

      node.Remove();
      SelectNode(parent);
    }

    /// <summary>
    /// Mappings folders tied to this template are pruned from the tree before the manager drops the
    /// associations. Here the parent is selected before the node is removed.
    /// </summary>
    private void DeleteTemplate()
    {
      AlfaExplNode node = SelectedNode;
      AlfaExplNode parent = node.Parent as AlfaExplNode;
      AlfaPublicationDef publ = GetParentPublication(node);
      AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)node.Tag;
      this.RemoveTemplateAssociationsFromNodes(template, this.pubRoot);      
      pubManager.RemoveTemplateAssociations(template, true);
      SetChanges(publ);
      SelectNode(parent);
      node.Remove();
    }

    /// <summary>
    /// Recursive over the whole subtree from aPublicationNode. An entry node whose TemplateGuid
    /// equals the template's Guid loses its first mappings folder, and then every remaining child
    /// is visited.
    /// </summary>
    private void RemoveTemplateAssociationsFromNodes(AlfaPublicationTemplateInfo aTemplate, AlfaExplNode aPublicationNode)
    {      
      if (aPublicationNode.Tag is AlfaPublicationEntry)
      {
        AlfaPublicationEntry entry = (AlfaPublicationEntry)aPublicationNode.Tag;
        if (entry.TemplateGuid.Equals(aTemplate.Guid))
        {
          if (aPublicationNode.HasSubNodes)
          {
            for (int i = 0; i < aPublicationNode.Nodes.Count; i++)
            {
              AlfaExplNode subNode = aPublicationNode.Nodes[i];
              if (this.IsNodeMappingsFolder(subNode))
              {
                subNode.Remove();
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
          AlfaExplNode subNode = aPublicationNode.Nodes[i];          
          this.RemoveTemplateAssociationsFromNodes(aTemplate, subNode);
        }
      }
    }

    /// <summary>
    /// Sets one publication, or every publication under a group folder or pubRoot, to Active,
    /// saving each one and refreshing icons. Private publications are skipped in design-light mode,
    /// and change tracking is saved at the end.
    /// </summary>
    private void CmSetStateToActive(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is AlfaPublicationDef)
        {
          AlfaPublicationDef publication = (AlfaPublicationDef)node.Tag;
          publication.State = AlfaReport.States.Active;
          // A single publication is saved straight away without Changed being set.
          pubManager.SaveIntoDatabase(publication, true);
          SetPublicationImage(node);
          SelectNode(node);
        }
        else if (this.IsNodePublicationGroupFolder(SelectedNode))
        {
          string nodeText = SelectedNode.Text;
          AlfaExplNode groupNode = GetPublicationGroupNode(nodeText);
          if (groupNode != null)
          {
            // Children are copied into a work list first, and nested group folders append their
            // children to the same list, so the loop walks all levels breadth-first without
            // recursion.
            List<AlfaExplNode> nodes = new List<AlfaExplNode>();
            for (int i = 0; i < groupNode.Nodes.Count; i++)
            {
              nodes.Add(groupNode.Nodes[i]);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
              if (nodes[i].Tag is AlfaPublicationDef)
              {
                AlfaPublicationDef publication = (AlfaPublicationDef)nodes[i].Tag;
                if (AlfaDesignLightInfoUtiliies.IsPrivate(publication) && IsDesignLightMode)
                  continue;
                publication.State = AlfaReport.States.Active;
                publication.Changed = true;
                pubManager.SaveIntoDatabase(publication, true);
                nodes[i].Tag = publication;
                this.SetPublicationImage(nodes[i]);
              }
              else if (this.IsNodePublicationGroupFolder(nodes[i]))
              {
                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                  nodes.Add(nodes[i].Nodes[j]);
              }
            }
          }
          // After the per-publication saves, the manager saves again as a whole, and the selected
          // folder's icons are refreshed recursively.
          pubManager.SaveIntoDatabase(true);
          this.SetPublicationImage(node);
          SelectNode(node);
        }
        else if (this.SelectedNode == pubRoot)
        {
          // The pubRoot branch repeats the group logic starting from all of pubRoot's children, so
          // groups and ungrouped publications are both covered.
          AlfaExplNode mainPubNode = pubRoot;
          if (mainPubNode != null)
          {
            List<AlfaExplNode> nodes = new List<AlfaExplNode>();
            for (int i = 0; i < mainPubNode.Nodes.Count; i++)
            {
              nodes.Add(mainPubNode.Nodes[i]);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
              if (nodes[i].Tag is AlfaPublicationDef)
              {
                AlfaPublicationDef publication = (AlfaPublicationDef)nodes[i].Tag;
                if (AlfaDesignLightInfoUtiliies.IsPrivate(publication) && IsDesignLightMode)
                  continue;
                publication.State = AlfaReport.States.Active;
                publication.Changed = true;
                nodes[i].Tag = publication;
                pubManager.SaveIntoDatabase(publication, true);
                nodes[i].Tag = publication;
                this.SetPublicationImage(nodes[i]);
              }
              else if (this.IsNodePublicationGroupFolder(nodes[i]))
              {
                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                  nodes.Add(nodes[i].Nodes[j]);
              }
            }
          }
          pubManager.SaveIntoDatabase(true);
          this.SetPublicationImage(node);
          SelectNode(node);
        }
        // Change tracking is saved after any branch, including when the selected node matched none
        // of them.
        AlfaMMChangesTracker.SaveMMChangesTracking();
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Same structure as CmSetStateToActive with Plan as the target state. Here the
    /// single-publication branch also sets Changed before saving.
    /// </summary>
    private void CmSetStateToPlan(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is AlfaPublicationDef)
        {
          AlfaPublicationDef publication = (AlfaPublicationDef)node.Tag;
          publication.State = AlfaReport.States.Plan;
          publication.Changed = true;
          this.pubManager.SaveIntoDatabase(publication, true);
          SetPublicationImage(node);
          SelectNode(node);
        }
        else if (this.IsNodePublicationGroupFolder(SelectedNode))
        {
          string nodeText = SelectedNode.Text;
          AlfaExplNode groupNode = GetPublicationGroupNode(nodeText);
          if (groupNode != null)
          {
            List<AlfaExplNode> nodes = new List<AlfaExplNode>();
            for (int i = 0; i < groupNode.Nodes.Count; i++)
            {
              nodes.Add(groupNode.Nodes[i]);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
              if (nodes[i].Tag is AlfaPublicationDef)
              {
                AlfaPublicationDef publication = (AlfaPublicationDef)nodes[i].Tag;
                if (AlfaDesignLightInfoUtiliies.IsPrivate(publication) && IsDesignLightMode)
                  continue;
                publication.State = AlfaReport.States.Plan;
                publication.Changed = true;
                pubManager.SaveIntoDatabase(publication, true);
                nodes[i].Tag = publication;
                this.SetPublicationImage(nodes[i]);
              }
              else if (this.IsNodePublicationGroupFolder(nodes[i]))
              {
                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                  nodes.Add(nodes[i].Nodes[j]);
              }
            }
          }
          pubManager.SaveIntoDatabase(true);
          this.SetPublicationImage(node);
          SelectNode(node);
        }
        else if (this.SelectedNode == pubRoot)
        {
          AlfaExplNode mainPubNode = pubRoot;
          if (mainPubNode != null)
          {
            List<AlfaExplNode> nodes = new List<AlfaExplNode>();
            for (int i = 0; i < mainPubNode.Nodes.Count; i++)
            {
              nodes.Add(mainPubNode.Nodes[i]);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
              if (nodes[i].Tag is AlfaPublicationDef)
              {
                AlfaPublicationDef publication = (AlfaPublicationDef)nodes[i].Tag;
                if (AlfaDesignLightInfoUtiliies.IsPrivate(publication) && IsDesignLightMode)
                  continue;
                publication.State = AlfaReport.States.Plan;
                publication.Changed = true;
                pubManager.SaveIntoDatabase(publication, true);
                nodes[i].Tag = publication;
                this.SetPublicationImage(nodes[i]);
              }
              else if (this.IsNodePublicationGroupFolder(nodes[i]))
              {
                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                  nodes.Add(nodes[i].Nodes[j]);
              }
            }
          }
          pubManager.SaveIntoDatabase(true);
          this.SetPublicationImage(node);
          SelectNode(node);
        }
        AlfaMMChangesTracker.SaveMMChangesTracking();
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Same structure as CmSetStateToPlan with Retired as the target state.
    /// </summary>
    private void CmSetStateToRetired(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is AlfaPublicationDef)
        {
          AlfaPublicationDef publication = (AlfaPublicationDef)node.Tag;

          publication.State = AlfaReport.States.Retired;
          publication.Changed = true;
          pubManager.SaveIntoDatabase(publication, true);
          SetPublicationImage(node);
          SelectNode(node);
        }
        else if (this.IsNodePublicationGroupFolder(SelectedNode))
        {
          string nodeText = SelectedNode.Text;
          AlfaExplNode groupNode = GetPublicationGroupNode(nodeText);
          if (groupNode != null)
          {
            List<AlfaExplNode> nodes = new List<AlfaExplNode>();
            for (int i = 0; i < groupNode.Nodes.Count; i++)
            {
              nodes.Add(groupNode.Nodes[i]);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
              if (nodes[i].Tag is AlfaPublicationDef)
              {
                AlfaPublicationDef publication = (AlfaPublicationDef)nodes[i].Tag;
                if (AlfaDesignLightInfoUtiliies.IsPrivate(publication) && IsDesignLightMode)
                  continue;
                publication.State = AlfaReport.States.Retired;
                publication.Changed = true;
                pubManager.SaveIntoDatabase(publication, true);
                nodes[i].Tag = publication;
                this.SetPublicationImage(nodes[i]);
              }
              else if (this.IsNodePublicationGroupFolder(nodes[i]))
              {
                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                  nodes.Add(nodes[i].Nodes[j]);
              }
            }
          }
          pubManager.SaveIntoDatabase(true);
          this.SetPublicationImage(node);
          SelectNode(node);
        }
        else if (this.SelectedNode == pubRoot)
        {
          AlfaExplNode mainPubNode = pubRoot;
          if (mainPubNode != null)
          {
            List<AlfaExplNode> nodes = new List<AlfaExplNode>();
            for (int i = 0; i < mainPubNode.Nodes.Count; i++)
            {
              nodes.Add(mainPubNode.Nodes[i]);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
              if (nodes[i].Tag is AlfaPublicationDef)
              {
                AlfaPublicationDef publication = (AlfaPublicationDef)nodes[i].Tag;
                if (AlfaDesignLightInfoUtiliies.IsPrivate(publication) && IsDesignLightMode)
                  continue;
                publication.State = AlfaReport.States.Retired;
                publication.Changed = true;
                pubManager.SaveIntoDatabase(publication, true);
                nodes[i].Tag = publication;
                this.SetPublicationImage(nodes[i]);
              }
              else if (this.IsNodePublicationGroupFolder(nodes[i]))
              {
                for (int j = 0; j < nodes[i].Nodes.Count; j++)
                  nodes.Add(nodes[i].Nodes[j]);
              }
            }
          }
          pubManager.SaveIntoDatabase(true);
          this.SetPublicationImage(node);
          SelectNode(node);
        }
        AlfaMMChangesTracker.SaveMMChangesTracking();
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Copies the node's XML to the clipboard, then deletes it through the normal delete path, so a
    /// cut follows the same rules as a delete.
    /// </summary>
    public void CmCut(PresentationEvent ev)
    {
      CmCopy(ev);
      CmDelete(ev);
    }

    /// <summary>
    /// Serializes the selected Tag to a UTF-8 XML string held in the expand manager's clipboard.
    /// Tags that are not IAlfaXmlSerializable leave the clipboard unchanged.
    /// </summary>
    internal void CmCopy(PresentationEvent ev)
    {
      state.Clear();

      try
      {
        AlfaExplNode selNode = SelectedNode;
        if (selNode.Tag is IAlfaXmlSerializable)
        {
          System.IO.MemoryStream stream = new System.IO.MemoryStream(1024);
          AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8);
          xmlWriter.WriteStartDocument();
          ((IAlfaXmlSerializable)selNode.Tag).WriteXml(xmlWriter);
          xmlWriter.WriteEndDocument();
          xmlWriter.Flush();
          // The writer is flushed and the stream rewound before reading, otherwise ReadToEnd would
          // return nothing.
          stream.Position = 0;
          System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.UTF8);
          string fStr = reader.ReadToEnd();
          xmlWriter.Close();
          ms.ExpandManager.Clipboard = fStr;
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Parses the clipboard XML and hands the reader to the paste routine for the selected node's
    /// kind. A node matching none of the kinds pastes nothing and reports nothing.
    /// </summary>
    internal void CmPaste(PresentationEvent ev)
    {
      state.Clear();

      AlfaExplNode testEntryNode = SelectedNode;
      string str = ms.ExpandManager.Clipboard;
      // An empty clipboard only sets an info message; nothing is parsed.
      if (String.IsNullOrWhiteSpace(str))
      {
        state.InfoMessage = Tr.Translate("Clipboard is empty");
        return;
      }

      System.IO.MemoryStream memoryStream = null;
      try
      {
        memoryStream = new System.IO.MemoryStream(1024);
        // The clipboard string is written back to UTF-8 bytes, because XmlTextReader reads from a
        // stream.
        System.IO.StreamWriter writer = new System.IO.StreamWriter(memoryStream, Encoding.UTF8);
        writer.Write(str);
        writer.Flush();
        memoryStream.Position = 0;

        XmlTextReader xmlReader = new XmlTextReader(memoryStream);
        // DTD processing is prohibited, so clipboard XML containing a DTD fails to parse and is
        // reported through state.
        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
        // The checks are separate ifs, but the node kinds are exclusive, so at most one paste
        // routine runs and consumes the reader.
        if (testEntryNode == pubRoot)
        {
          this.PasteInPublicationsRoot(xmlReader, testEntryNode);
        }
        if (testEntryNode.Tag is AlfaPublicationDef)
        {
          this.PasteInPublication(xmlReader, testEntryNode);
        }
        if (testEntryNode.Tag is AlfaPublicationEntry)
        {
          this.PasteInPublicationEntry(xmlReader, testEntryNode);
        }
        if (this.IsNodeMappingsFolder(testEntryNode))
        {
          this.PasteInMappings(xmlReader, testEntryNode);
        }
        if (testEntryNode.Tag is AlfaMappingInfo)
        {
          this.PasteInMapInfo(xmlReader, testEntryNode);
        }
      }
      catch (Exception ex)
      {
        // Exceptions are wrapped as AlfaSolutionException before being stored, so state always
        // receives that type.
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
      finally
      {
        if (memoryStream != null)
          memoryStream.Close();
      }
    }


    /// <summary>
    /// Every "Publication" element in the clipboard becomes a new publication, so one clipboard
    /// string can paste several. If none is found, pasteErrorMsg is thrown.
    /// </summary>
    private void PasteInPublicationsRoot(XmlTextReader xmlReader, AlfaExplNode aNode)
    {
      bool pasted = false;
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            if (xmlReader.Name == "Publication")
            {
              AlfaPublicationDef newPublication = new AlfaPublicationDef();
              newPublication.ReadXml(xmlReader);
              // The pasted copy gets a unique name and fresh creation tech info, so it does not
              // clash with the publication it was copied from.
              newPublication.Name = this.pubManager.GetUniquePublicationName(newPublication);
              newPublication.TechInfo.ChangeTechInfoAsCreated();
              this.pubManager.Publications.Add(newPublication);
              SetChanges(newPublication);
              // The node is placed directly under pubRoot even when the pasted publication has a
              // group. It moves under its group folder only on the next full rebuild.
              CreatePublicationNode(this.pubRoot, newPublication, newPublication);
              PrepareTreeUpdate(aNode, newPublication);
              pasted = true;
            }
            break;
        }
      }
      if (!pasted)
        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Each "PublicationEntry" element is appended to the publication's top-level entries.
    /// </summary>
    private void PasteInPublication(XmlTextReader xmlReader, AlfaExplNode aNode)
    {
      bool pasted = false;
      AlfaPublicationDef publ = (AlfaPublicationDef)aNode.Tag;
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            if (xmlReader.Name == "PublicationEntry")
            {
              AlfaPublicationEntry pubEntry = new AlfaPublicationEntry();
              pubEntry.ReadXml(xmlReader);
              // Entry names are made unique across the target publication before the entry is
              // added.
              pubManager.EnsureEntryNames(publ, pubEntry);
              publ.Nodes.Add(pubEntry);
              SetChanges(publ);
              // The publication node's children are rebuilt from the model, with the pasted entry
              // selected.
              this.BuildPublicationNode(aNode, publ, pubEntry);
              PrepareTreeUpdate(aNode, pubEntry);
              pasted = true;
            }
            break;
        }
      }
      if (!pasted)
        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Each "PublicationEntry" element is appended as a child of the selected entry.
    /// </summary>
    private void PasteInPublicationEntry(XmlTextReader xmlReader, AlfaExplNode aNode)
    {
      bool pasted = false;
      AlfaPublicationEntry pubEntry0 = (AlfaPublicationEntry)aNode.Tag;
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            if (xmlReader.Name == "PublicationEntry")
            {
              AlfaPublicationEntry pubEntry = new AlfaPublicationEntry();
              pubEntry.ReadXml(xmlReader);
              // Name uniqueness is checked against the whole top publication, not just this
              // entry's children.
              pubManager.EnsureEntryNames(pubEntry0.TopParent, pubEntry);
              pubEntry0.Nodes.Add(pubEntry);
              SetChanges(pubEntry0.TopParent);
              // As in PasteInPublication, the target's children are rebuilt from the model, with
              // the pasted entry selected.
              this.BuildPublicationEntryNode(aNode, pubEntry0, pubEntry);
              PrepareTreeUpdate(aNode, pubEntry);
              pasted = true;
            }
            break;
        }
      }
      if (!pasted)
        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Each "Mapping" element becomes a new top-level mapping of the owning entry, with a name made
    /// unique within entry.Mappings, and the folder's mapping nodes are rebuilt with the new
    /// mapping selected.
    /// </summary>
    private void PasteInMappings(XmlTextReader xmlReader, AlfaExplNode aNode)
    {
      bool pasted = false;
      AlfaPublicationDef publ = this.GetParentPublication(aNode);
      AlfaPublicationEntry entry = this.GetParentEntry(aNode);
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            if (xmlReader.Name == "Mapping")
            {
              // The new mapping is bound to the owning entry's template before its XML is read.
              AlfaMappingInfo newMapInfo = new AlfaMappingInfo(entry.TemplateGuid);
              newMapInfo.ReadXml(xmlReader);
              newMapInfo.Name = entry.Mappings.GetUniqueMappingName(newMapInfo.Name);
              entry.Mappings.Add(newMapInfo);
              SetChanges(publ);
              BuildMappingsNode(aNode, entry.Mappings, newMapInfo);              
              PrepareTreeUpdate(aNode, newMapInfo);
              pasted = true;
            }
            break;
        }
      }
      if (!pasted)
        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Each "Mapping" element is added as a child of the selected mapping and named uniquely among
    /// its siblings.
    /// </summary>
    private void PasteInMapInfo(XmlTextReader xmlReader, AlfaExplNode aNode)
    {
      bool pasted = false;
      AlfaPublicationDef publ = this.GetParentPublication(aNode);
      AlfaPublicationEntry entry = this.GetParentEntry(aNode);
      AlfaMappingInfo anInfo = aNode.Tag as AlfaMappingInfo;
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            if (xmlReader.Name == "Mapping")
            {
              AlfaMappingInfo newMapInfo = new AlfaMappingInfo(entry.TemplateGuid);
              newMapInfo.ReadXml(xmlReader);
              // Nested mappings from the clipboard are discarded, so a pasted child never has
              // children of its own.
              newMapInfo.Nodes.Clear();
              newMapInfo.Name = anInfo.Nodes.GetUniqueMappingName(newMapInfo.Name);
              anInfo.AddMapInfo(newMapInfo);
              SetChanges(publ);
              BuildMappingsNode(aNode, anInfo.Nodes, newMapInfo);
              PrepareTreeUpdate(aNode, newMapInfo);
              pasted = true;
            }
            break;
        }
      }
      if (!pasted)
        throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Usage search applies only to publications. A non-empty result is passed to state as a data
    /// set, otherwise an info message is shown.
    /// </summary>
    protected override void CmShowObjectUsage(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null) return;
      try
      {
        AlfaExplNode selNode = SelectedNode;
        IDefAttributes def = null;
        if (selNode.Tag is AlfaPublicationDef) def = (IDefAttributes)selNode.Tag;

        if (def != null)
        {
          List<IDefAttributes> defs = new List<IDefAttributes>();
          defs.Add(def);
          AlfaMMAnalyzer analyzer = new AlfaMMAnalyzer(ms);
          analyzer.GetObjectsUsage("", defs);
          if (!AlfaDataSet.IsNullOrEmpty(analyzer.UsageDataSet))
            state.ReportDataSet = analyzer.UsageDataSet;
          else state.InfoMessage = Tr.Translate("No usage has been found");
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
    #endregion

    #region command methods

    /// <summary>
    /// Adds a new publication through the manager, marks it changed and created, then rebuilds the
    /// whole publication tree with the new publication selected.
    /// </summary>
    private void CmAddPublication(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode pNode = pubRoot;

        AlfaPublicationDef pubDef = pubManager.AddPublication();
        pubDef.Changed = true;
        pubDef.TechInfo.ChangeTechInfoAsCreated();
        SetChanges(pubDef);

        // A full rebuild is used rather than inserting one node, so the new publication lands in
        // its sorted position and group.
        CreatePublicationsTree(pubDef);
        PrepareTreeUpdate(pNode, pubDef);
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// The selected Tag must be a publication or an entry, since both expose Nodes. The new child
    /// entry gets a unique name, and its parameter name starts as that name and is then made unique
    /// within the top publication.
    /// </summary>
    private void CmAddPublicationEntry(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node0 = SelectedNode;
        IAlfaPublicationNode node = (IAlfaPublicationNode)node0.Tag;
        AlfaPublicationEntry entry = node.Nodes.Add();
        entry.Name = ms.PublicationManager.GetUniquePublicationEntryName(entry);
        entry.ParameterName = entry.Name;
        entry.ParameterName = ms.PublicationManager.GetUniqueParameterName(entry.TopParent, entry, entry.ParameterName);
        SetChanges(entry.TopParent);
        // The node's children are cleared and rebuilt from the model so the new entry appears in
        // place and is selected.
        node0.ClearNodes();
        if (node is AlfaPublicationDef)
          this.BuildPublicationNode(node0, node as AlfaPublicationDef, entry);
        else
          this.BuildPublicationEntryNode(node0, node as AlfaPublicationEntry, entry);
        this.PrepareTreeUpdate(node0, entry);
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Only PowerPoint publications get slide mappings. The type check runs before the try block,
    /// so a failure there is not caught into state.
    /// </summary>
    protected void CmAddSlideMapping(PresentationEvent ev)
    {
      state.Clear();
      AlfaPublicationEntry entry = GetParentEntry(SelectedNode);
      if (entry.TopParent.DocType != AlfaPublicationDef.DocumentType.PowerPoint) return;
      AlfaPublicationDef publ = GetParentPublication(SelectedNode);
      AlfaExplNode node0 = SelectedNode;
      try
      {
        AlfaMappingInfo map = null;
        // On an entry node or a mappings folder, the new mapping is created at the entry's top
        // level. On a mapping node it becomes a child of that mapping, and only that part of the
        // tree is rebuilt.
        if (node0.Tag is AlfaPublicationEntry)
        {            
          map = entry.CreateNewMapping();
          BuildPublicationEntryNode(SelectedNode, entry, map);          
        }
        else if (IsNodeMappingsFolder(node0))
        {
          map = entry.CreateNewMapping();
          BuildMappingsNode(node0, entry.Mappings, map);            
        }
        else if (node0.Tag is AlfaMappingInfo)
        {
          AlfaMappingInfo selMap = node0.Tag as AlfaMappingInfo;
          map = selMap.CreateNewMapping();          
          BuildMappingsNode(node0, selMap.Nodes, map);
        }
        this.PrepareTreeUpdate(node0, map);
        SetChanges(publ);
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Imports a template file into the publication that owns the selected node. A selection
    /// outside any publication does nothing.
    /// </summary>
    public void CmAddTemplate(PresentationEvent ev, string aFileName, System.IO.Stream anInputStream)
    {
      state.Clear();
      
      try
      {
        AlfaExplNode node = SelectedNode;
        AlfaPublicationDef publication = GetParentPublication(node);
        if (publication != null)
        {
          // Any document type other than PowerPoint is stored as a Word template.
          AlfaPublicationDef.DocumentType docType = AlfaPublicationDef.DocumentType.Word;
          switch (publication.DocType)
          {
            case AlfaPublicationDef.DocumentType.PowerPoint:
              docType = AlfaPublicationDef.DocumentType.PowerPoint;
              break;
            default: docType = AlfaPublicationDef.DocumentType.Word;
              break;
          }
          AlfaPublicationTemplateInfo newTemplateInfo = this.CreateTemplateFromFileStream(aFileName, anInputStream);
          newTemplateInfo.DocType = docType;
          
          newTemplateInfo.Name = this.pubManager.GetUniqueTemplateName(publication, newTemplateInfo);
          newTemplateInfo.TechInfo.ChangeTechInfo();
          publication.Templates.Add(newTemplateInfo);
          SetChanges(publication);
          // Passing false as the object to select never matches the template by reference, so the
          // new node is not selected here.
          AlfaExplNode newTemplateNode = CreateTreeNode(node, newTemplateInfo, false);
          newTemplateNode.Text = newTemplateInfo.Name;
          state.TreeChanged = true;
          PrepareTreeUpdate(node, newTemplateInfo);
        }
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Replaces the selected template's content with the uploaded file while keeping its identity.
    /// Every entry that uses it then reloads its mappings, and each such entry's publication is
    /// marked changed.
    /// </summary>
    public void CmReloadTemplate(PresentationEvent ev, string aFileName, System.IO.Stream anInputStream)
    {
      state.Clear();
      AlfaExplNode pubNode = this.GetParentPublicationNode(this.SelectedNode);
      AlfaPublicationTemplateInfo templateInfo = SelectedNode.Tag as AlfaPublicationTemplateInfo;
      try
      {
        AlfaPublicationTemplateInfo newInfo = this.CreateTemplateFromFileStream(aFileName, anInputStream);
        templateInfo.Content = newInfo.Content;
        AlfaPublicationEntryArray entries = this.pubManager.GetPublicationEntriesByTemplate(templateInfo);
        for (int i = 0; i < entries.Count; i++)
        {
          AlfaPublicationEntry currEntry = entries[i];
          currEntry.ReloadMapping(this.ms, templateInfo);
          SetChanges(currEntry.TopParent);
        }
        templateInfo.TechInfo.ChangeTechInfo();
        state.TreeChanged = true;
        PrepareTreeUpdate(pubNode, templateInfo);
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Word formats are opened, validated and re-saved as DOC, so stored Word templates are always
    /// in DOC format. PPTX bytes are stored unchanged. For example, "Report.DOCX" gives the name
    /// "Report" and the lowercased extension ".docx", so it is read as Docx and stored as Doc.
    /// </summary>
    private AlfaPublicationTemplateInfo CreateTemplateFromFileStream(string aFileName, System.IO.Stream anInputStream)
    {
      string extension = Path.GetExtension(aFileName);
      string fileName = Path.GetFileNameWithoutExtension(aFileName);

      // Any unlisted extension keeps the Doc default and goes through the Word path.
      AlfaBinaryExport.WordFormatType type = AlfaBinaryExport.WordFormatType.Doc;
      switch (extension.ToLowerInvariant())
      {
        case ".dot": type = AlfaBinaryExport.WordFormatType.Dot; break;
        case ".dotx": type = AlfaBinaryExport.WordFormatType.Dotx; break;
        case ".docx": type = AlfaBinaryExport.WordFormatType.Docx; break;
        case ".pptx": type = AlfaBinaryExport.WordFormatType.Unknown; break;
        case ".doc": type = AlfaBinaryExport.WordFormatType.Doc; break;
      }
      // Only ".pptx" maps to Unknown, so this branch is the PowerPoint path: the stream is read
      // whole, without conversion.
      if (type == AlfaBinaryExport.WordFormatType.Unknown)
      {
        byte[] readContent = new byte[anInputStream.Length];
        anInputStream.Read(readContent, 0, (int)(anInputStream.Length));
        AlfaPublicationTemplateInfo info0 = new AlfaPublicationTemplateInfo(fileName, readContent);
        return info0;
      }
      else
      {
        using (AlfaBinaryExport.WordExporter wExporter = new AlfaBinaryExport.WordExporter(ms))
        {
          using (MemoryStream mStream = new MemoryStream((int)(anInputStream.Length)))
          {
            wExporter.OpenDocument(anInputStream, type);
            // Validation runs before saving, so an invalid Word template throws and no template
            // info is returned.
            AlfaBinaryExport.WordExporter.ValidateTemplate(wExporter);
            wExporter.Save(mStream, AlfaBinaryExport.WordFormatType.Doc);
            mStream.Position = 0;
            byte[] readContent = mStream.ToArray();
            AlfaPublicationTemplateInfo info0 = new AlfaPublicationTemplateInfo(fileName, readContent);
            return info0;
          }

        }
      }
    }

    /// <summary>
    /// Writes the PowerPoint template to a temporary PPTX file through the slide manager. The file
    /// is registered in TmpFiles, and its path is returned in ev.Result.
    /// </summary>
    private void CmSaveTemplateToDiskAsPowerPoint(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node = SelectedNode;
        AlfaPublicationTemplateInfo templateInfo = node.Tag as AlfaPublicationTemplateInfo;
        string tName = node.Text;
        // The file name is built from the node text plus a time component and the extension, then
        // placed in the run-time temp folder.
        tName = Utils.CreateFileNameWithTime(tName, "pptx");
        tName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, tName);
        TmpFiles.Add(tName);
        // ev.Result is set before the file is written, so after a failure the caller still
        // receives the path, and state holds the error.
        ev.Result = tName;
        using (MemoryStream stream = new MemoryStream(templateInfo.Content))
        {
          this.slideManager.SavePresentation(stream, tName);
        }
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// The stored content is opened as DOC, the format CreateTemplateFromFileStream normalizes Word
    /// templates to, and saved as a temporary DOC file.
    /// </summary>
    private void CmSaveTemplateToDiskAsDoc(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node = SelectedNode;
        AlfaPublicationTemplateInfo templateInfo = node.Tag as AlfaPublicationTemplateInfo;
        string tName = node.Text;
        tName = Utils.CreateFileNameWithTime(tName, "doc");
        tName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, tName);
        TmpFiles.Add(tName);
        ev.Result = tName;
        using (MemoryStream stream = new MemoryStream(templateInfo.Content))
        {
          using (AlfaBinaryExport.WordExporter wExporter = new AlfaBinaryExport.WordExporter(ms))
          {
            wExporter.OpenDocument(stream, AlfaBinaryExport.WordFormatType.Doc);
            wExporter.Save(tName, AlfaBinaryExport.WordFormatType.Doc);
          }
        }
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Same as the DOC export, but the file is saved in DOT format with a "dot" extension.
    /// </summary>
    private void CmSaveTemplateToDiskAsTemplate(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExplNode node = SelectedNode;
        AlfaPublicationTemplateInfo templateInfo = node.Tag as AlfaPublicationTemplateInfo;
        string tName = node.Text;
        tName = Utils.CreateFileNameWithTime(tName, "dot");
        tName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, tName);
        TmpFiles.Add(tName);
        ev.Result = tName;
        using (MemoryStream stream = new MemoryStream(templateInfo.Content))
        {
          using (AlfaBinaryExport.WordExporter wExporter = new AlfaBinaryExport.WordExporter(ms))
          {
            wExporter.OpenDocument(stream, AlfaBinaryExport.WordFormatType.Doc);
            wExporter.Save(tName, AlfaBinaryExport.WordFormatType.Dot);
          }
        }
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Writes pubRoot's full publication list, one publication, or one entry into a temporary XML
    /// file wrapped in a single root element. The writer is closed in finally, even after a
    /// failure.
    /// </summary>
    private void CmSavePublicationAs(PresentationEvent ev)
    {
      state.Clear();
      AlfaXmlWriter xmlWriter = null;
      try
      {
        AlfaExplNode selNode = SelectedNode;
        // The default base name is used for pubRoot. A publication uses its node text, and an
        // entry adds an "_ENTRY" suffix to it.
        string fName = "BriritorPublication";
        if (selNode == pubRoot) { fName = "BriritorPublication"; }
        else if (selNode.Tag is AlfaPublicationDef) { fName = selNode.Text; }
        else if (selNode.Tag is AlfaPublicationEntry) { fName = selNode.Text + "_ENTRY";}
        fName = Utils.CreateFileNameWithTime(fName, "xml");
        fName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fName);
        TmpFiles.Add(fName);
        ev.Result = fName;

        xmlWriter = new AlfaXmlWriter(fName, Encoding.UTF8);

        xmlWriter.WriteStartDocument();
        xmlWriter.WriteStartElement("BriritorPublication");
        if (selNode == pubRoot)
        {
          // For pubRoot the manager's list is written, including hidden publications that have no
          // tree node.
          for (int i = 0; i < pubManager.Publications.Count; i++)
          {
            ((IAlfaXmlSerializable)pubManager.Publications[i]).WriteXml(xmlWriter);
          }
        }
        else if (selNode.Tag is AlfaPublicationDef)
          ((IAlfaXmlSerializable)selNode.Tag).WriteXml(xmlWriter);
        else if (selNode.Tag is AlfaPublicationEntry)
          ((IAlfaXmlSerializable)selNode.Tag).WriteXml(xmlWriter);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
      finally
      {
        if (xmlWriter != null)
          xmlWriter.Close();
      }
    }

    /// <summary>
    /// Each uploaded stream is checked for DTD content, read as a temporary model, and its
    /// publications are merged with replacement turned off. A failure stops the loop, and streams
    /// merged before it stay merged.
    /// </summary>
    public void CmMergePublicationsFromFile(PresentationEvent ev, List<System.IO.Stream> streams)
    {
      state.Clear();
      try
      {
        int success = 0;
        for (int i = 0; i < streams.Count; i++)
        {
          streams[i] = AlfaMetaModel.CheckXmlDtdProcessing(streams[i]);

          AlfaMetaModel tMM = new AlfaMetaModel();
          tMM.ReadXml(streams[i]);
          this.pubManager.MergeContent(tMM.PublicationManager, false, IsDesignMode);          
          success++;
        }

        // The tree is rebuilt once, after all streams, with pubRoot selected, expanded and
        // visible, and SetChanges is called without a specific object.
        if (success > 0)
        {
          RescanTree(null);
          AlfaExplNode mainPubNode = pubRoot;
          SelectNode(mainPubNode);
          mainPubNode.IsExpanded = true;
          mainPubNode.EnsureVisible();
          SetChanges(null);
        }
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Reads the first stream and merges it with replacement turned on. The loop breaks right after
    /// the first success, so any further streams are ignored.
    /// </summary>
    public void CmReplacePublicationsFromFile(PresentationEvent ev, List<System.IO.Stream> streams)
    {
      state.Clear();
      try
      {
        int success = 0;
        for (int i = 0; i < streams.Count; i++)
        {
          AlfaMetaModel tMM = new AlfaMetaModel();
          streams[i] = AlfaMetaModel.CheckXmlDtdProcessing(streams[i]);
          tMM.ReadXml(streams[i]);
          this.pubManager.MergeContent(tMM.PublicationManager, true, IsDesignMode);
          success++;
          if (success > 0)
            break;
        }

        if (success > 0)
        {
          RescanTree(null);
          AlfaExplNode mainPubNode = pubRoot;
          SelectNode(mainPubNode);
          mainPubNode.IsExpanded = true;
          mainPubNode.EnsureVisible();
          SetChanges(null);
        }
      }
      catch (Exception ex)
      {
        if (!(ex is AlfaSolutionException))
        {
          ex = new AlfaSolutionException(ex);
        }
        state.SetError(ex);
      }

    }

    #endregion

  }
}
