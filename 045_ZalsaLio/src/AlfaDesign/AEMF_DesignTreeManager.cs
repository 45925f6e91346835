using System;
using System.Windows.Forms;

using BellaTra;

using PrideRen;
using ZendeLin;

using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;


namespace AlfaDesign
{
  /// <summary>
  /// Designer tree of the reusable elements (AEMF): the event templates of the event manager,
  /// sorted into group nodes, each with its table usage and parameters, and the resource bundle
  /// and global filter parameter sub-trees, which handle the nodes marked with their sub-tree
  /// type.
  /// </summary>
  public class AEMF_DesignTreeManager : DesignTreeManager
  {
    #region Members

    /// <summary>
    /// The "Event Templates" node; its Tag is the event manager. Group nodes below it carry the
    /// GROUP string as Tag.
    /// </summary>
    private TreeNode root = null;
    private readonly EventManager eventMan;
    private readonly SubTreeManager subTrees = new SubTreeManager();
    /// <summary>One tag object shared by all "Parameters" folder nodes.</summary>
    private readonly string paramsNode = "Parameters";

    #endregion Members

    #region Init/Clean

    public AEMF_DesignTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree)
      : base(aMS, aTree)
    {
      eventMan = ms.EventManager;
      subTrees.RegisterSubTree(new ResourceBundles_TreeManager(aMS, aTree));
      subTrees.RegisterSubTree(new GlobalFilterParameters_TreeManager(aMS, aTree));
    }
    #endregion Init/Clean

    #region Model
    public override void SaveMetaModel()
    {
      eventMan.SaveIntoDatabase();
      subTrees.SaveMetaModelChange();
    }

    /// <summary>
    /// A template that was never stored gets creation info, any other change info; both are
    /// flagged for the next save.
    /// </summary>
    public override void SetChanges(object anObj)
    {
      base.SetChanges(anObj);
      if (anObj is AEMF_EventTemplate at)
      {
        if (at.Reference.IsEmpty)
          at.TechInfo.ChangeTechInfoAsCreated();
        else
          at.TechInfo.ChangeTechInfo();
        at.Changed = true;
      }
    }
    #endregion Model

    #region Design
    /// <summary>
    /// Rebuilds the whole tree: the event templates first, then the sub-trees. Without a
    /// selection given, the current node's Tag is selected again.
    /// </summary>
    public override void RescanTree(object aSelObj)
    {
      if (aSelObj == null && SelectedNode != null)
        aSelObj = SelectedNode.Tag;

      errors.Clear();
      this.Cursor = Cursors.WaitCursor;
      this.BeginUpdate();
      try
      {
        this.Nodes.Clear();
        root = this.Nodes.Add(Tr.Translate("Event Templates"));
        root.Tag = eventMan;
        root.ImageKey = "EventTemplates2";
        root.SelectedImageKey = root.ImageKey;

        CreateTreeNodes(aSelObj);
        root.Expand();

        subTrees.RescanTree(aSelObj);
      }
      catch (Exception e)
      {
        errors.Add(e.Message);
      }
      finally
      {
        this.EndUpdate();
        this.Cursor = Cursors.Default;
      }
    }

    private void CreateTreeNodes(object aSelObj)
    {
      root.Nodes.Clear();
      eventMan.EventTemplates.Sort();
      // Groups first, in sorted order; templates without a group follow directly under the root.
      foreach (string group in eventMan.EventTemplates.GetAllGroups())
      {
        foreach (AEMF_EventTemplate t in eventMan.EventTemplates.GetByGroup(group))
          CreateEventNode(t, aSelObj);
      }
      foreach (AEMF_EventTemplate t in eventMan.EventTemplates.GetByGroup(""))
        CreateEventNode(t, aSelObj);

      if (aSelObj == eventMan)
        SelectedNode = root;
    }

    /// <summary>The template's node, under its group node (made when missing) or the root.</summary>
    private TreeNode CreateEventNode(AEMF_EventTemplate anObj, object aSelObj)
    {
      TreeNode parent = root;
      if (!string.IsNullOrEmpty(anObj.Group))
      {
        parent = null;
        foreach (TreeNode n in root.Nodes)
        {
          if (GROUP.Equals(n.Tag) && anObj.Group.Equals(n.Text))
          {
            parent = n;
            break;
          }
        }
        if (parent == null)
        {
          parent = root.Nodes.Add(anObj.Group);
          parent.Tag = GROUP;
          parent.ImageKey = "EventTemplates";
          parent.SelectedImageKey = parent.ImageKey;
        }
      }

      TreeNode node = parent.Nodes.Add(anObj.Name);
      node.Tag = anObj;
      SetNodeImage(node);
      BuildEventNode(node, anObj, aSelObj);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
        node.Expand();
      }
      return node;
    }

    /// <summary>The template's "Table Usage" group and, when it supports them, its parameters.</summary>
    private void BuildEventNode(TreeNode aNode, AEMF_EventTemplate anObj, object aSelObj)
    {
      aNode.Nodes.Clear();

      TreeNode usageNode = aNode.Nodes.Add(Tr.Translate("Table Usage"));
      usageNode.Tag = anObj.TablesUsage;
      usageNode.ImageKey = DatabaseTableUsageIconNames.TableUsage;
      usageNode.SelectedImageKey = usageNode.ImageKey;
      foreach (DatabaseTableUsageEntry entry in new DatabaseTableUsageOrderingProvider(ms).GetOrderedTableUsageEntries(anObj.TablesUsage))
      {
        TreeNode entryNode = usageNode.Nodes.Add(entry.TableName + " (" +
          (entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write ? Tr.Translate("Write") : Tr.Translate("Read")) + ")");
        entryNode.Tag = entry;
        // Read entries get the read icon; write entries the plain usage icon when indices are
        // rebuilt after use, else the write icon.
        entryNode.ImageKey = entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Read
          ? DatabaseTableUsageIconNames.TableReadUsage
          : entry.RebuildIndicesAfterUsage ? DatabaseTableUsageIconNames.TableUsage : DatabaseTableUsageIconNames.TableWriteUsage;
        entryNode.SelectedImageKey = entryNode.ImageKey;
        if (entry == aSelObj)
          SelectedNode = entryNode;
      }

      if (!anObj.SupportParameters)
        return;
      TreeNode paramNode = aNode.Nodes.Add(Tr.Translate("Parameters"));
      paramNode.Tag = paramsNode;
      paramNode.ImageKey = "Folder_Closed";
      paramNode.SelectedImageKey = "Folder_Open";
      foreach (AlfaParameterDef p in anObj.Parameters)
      {
        TreeNode pNode = paramNode.Nodes.Add(p.Name);
        pNode.Tag = p;
        pNode.ImageKey = "PresentationParam";
        pNode.SelectedImageKey = pNode.ImageKey;
        if (p == aSelObj)
          SelectedNode = pNode;
      }
    }

    /// <summary>
    /// A template's icon tells its kind, state and accessibility ("Event_Adif_plan_private"); the
    /// icons of any other node's children are refreshed.
    /// </summary>
    private void SetNodeImage(TreeNode aNode)
    {
      if (aNode.Tag is AEMF_EventTemplate t)
      {
        string kind;
        if (t is AEMF_AdifEventTemplate)
          kind = "Adif";
        else if (t is AEMF_RESTCallEventTemplate)
          kind = "Api";
        else if (t is AEMF_WorkflowEventTemplate)
          kind = "Workflow";
        else if (t is AEMF_TaskEventTemplate)
          kind = "Task";
        else if (t is AEMF_PublicationEventTemplate)
          kind = "Publication";
        else
          kind = "External";
        // The list holds pictures for the plan, active and retired states (named here, as the
        // states' ToString() may give another name of the same value); a template in any other
        // state shows its kind only.
        string key = "Event_" + kind;
        string state = t.State == DefStates.Plan ? "plan" : t.State == DefStates.Active ? "active" : t.State == DefStates.Retired ? "retired" : null;
        if (state != null)
        {
          key += "_" + state;
          if (t.Accessibility == AlfaAccessibility.Private || t.Accessibility == AlfaAccessibility.Protected)
            key += "_" + t.Accessibility.ToString().ToLower();
        }
        aNode.ImageKey = key;
        aNode.SelectedImageKey = key;
        SetRepositoryNodeImage(aNode);
      }
      else
      {
        foreach (TreeNode n in aNode.Nodes)
          SetNodeImage(n);
      }
    }

    private void RemoveEmptyGroups()
    {
      if (root == null)
        return;
      for (int i = root.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode grp = root.Nodes[i];
        if (GROUP.Equals(grp.Tag) && grp.Nodes.Count == 0)
          grp.Remove();
      }
    }

    /// <summary>True for a node of a sub-tree (marked with its sub-tree type).</summary>
    private static bool IsSubTreeNode(TreeNode aNode)
    {
      SubTreeType t;
      return !string.IsNullOrEmpty(aNode.StateImageKey) && Enum.TryParse(aNode.StateImageKey, out t) && t != SubTreeType.None;
    }

    /// <summary>The template a table usage or parameter node belongs to (two levels up), or null.</summary>
    private static AEMF_EventTemplate GetOwnerTemplate(TreeNode aNode)
    {
      return aNode?.Parent?.Parent?.Tag as AEMF_EventTemplate;
    }
    #endregion Design

    #region AlfaPropertyGrid
    public override void SetPropertyGridObject(TreeNode aNode)
    {
      if (propGrid == null || aNode == null)
        return;

      if (IsSubTreeNode(aNode))
      {
        subTrees.SetPropertyGridObject(aNode);
        return;
      }

      propGrid.SelectedObject = null;
      AlfaObjDescriptor descr = null;
      if (aNode.Tag is AEMF_WorkflowEventTemplate wf)
        descr = new AEMF_WorkflowEventDescriptor(propGrid, wf);
      else if (aNode.Tag is AEMF_AdifImportEventTemplate imp)
        descr = new AEMF_AdifImportEventDescriptor(propGrid, imp, ADIF_SchemeManager.ReadFromDatabase(ms.Context));
      else if (aNode.Tag is AEMF_AdifExportEventTemplate exp)
        descr = new AEMF_AdifExportEventDescriptor(propGrid, exp, ADIF_SchemeManager.ReadFromDatabase(ms.Context));
      else if (aNode.Tag is AEMF_RESTCallEventTemplate rest)
        descr = new AEMF_RESTCallEventDescriptor(propGrid, rest);
      else if (aNode.Tag is AEMF_TaskEventTemplate task)
        descr = new AEMF_TaskEventDescriptor(propGrid, task);
      else if (aNode.Tag is AEMF_PublicationEventTemplate pub)
        descr = new AEMF_PublicationEventDescriptor(propGrid, pub);
      else if (aNode.Tag is AlfaParameterDef def)
      {
        AEMF_EventTemplate owner = GetOwnerTemplate(aNode);
        // Only ADIF import task events keep their parameters read-only.
        if (owner != null)
          descr = new AlfaParameterDefDescriptor(propGrid, def, owner.Parameters, true, owner.EventType != EventTypes.Briritor_StartAdifImport);
      }
      else if (aNode.Tag is DatabaseTableUsageEntry entry)
      {
        AEMF_EventTemplate owner = GetOwnerTemplate(aNode);
        if (owner != null)
        {
          bool isExpand = ms.ExpandManager.IsExpand;
          descr = new TableUsageDesignDescriptor(propGrid, entry, aNode.Parent.Tag as DatabaseTablesUsage,
            isExpand && owner.Accessibility != AlfaAccessibility.Public, isExpand, owner is AEMF_AdifEventTemplate);
        }
      }

      if (descr != null)
      {
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
        descr.OnMethodChangeEvent += OnNodeChanged;
      }
    }

    /// <summary>Brings the tree in line with a property edit and flags the template changed.</summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      TreeNode node = SelectedNode;
      if (node == null)
        return;

      if (node.Tag is AEMF_EventTemplate anObj)
      {
        SetChanges(anObj);
        if (e.Property.Name == "Name" || e.Property.Name == GROUP)
        {
          // Name and group decide where the template stands: the templates are laid out again.
          BeginUpdate();
          CreateTreeNodes(anObj);
          RemoveEmptyGroups();
          EndUpdate();
          SelectedNode?.EnsureVisible();
        }
        else if (e.Property.Name == "Scheme" || e.Property.Name == "SupportParameters")
        {
          // The scheme and the parameter support decide the template's sub-nodes.
          BuildEventNode(node, anObj, anObj);
        }
        else if (e.Property.Name == "State" || e.Property.Name == "Accessibility")
          SetNodeImage(node);
      }
      else if (node.Tag is AlfaParameterDef parameter)
      {
        SetChanges(GetOwnerTemplate(node));
        if (e.Property.Name == "Name")
          node.Text = parameter.Name;
      }
      else if (node.Tag is DatabaseTableUsageEntry)
      {
        AEMF_EventTemplate owner = GetOwnerTemplate(node);
        SetChanges(owner);
        BuildEventNode(node.Parent.Parent, owner, node.Tag);
      }
    }

    public override bool IsManagerObject(TreeNode aNode)
    {
      if (aNode == null || IsSubTreeNode(aNode))
        return false;
      return aNode == root || GROUP.Equals(aNode.Tag) || aNode.Tag is AEMF_EventTemplate
        || aNode.Tag is AlfaParameterDef || aNode.Tag is DatabaseTableUsageEntry;
    }
    #endregion AlfaPropertyGrid

    #region Context Menu
    /// <summary>A sub-tree node gets its sub-tree's menu; any other node the template menu.</summary>
    public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
      if (aNode == null)
        return;

      if (IsSubTreeNode(aNode))
      {
        foreach (SubTreeType t in new[] { SubTreeType.ResourceBundle, SubTreeType.GlobalFilter })
        {
          if (t.ToString() != aNode.StateImageKey)
            continue;
          ISubTree sub = subTrees.GetTreeManager(t == SubTreeType.ResourceBundle ? typeof(ResourceBundles_TreeManager) : typeof(GlobalFilterParameters_TreeManager));
          sub?.FillContextMenu(cMenu, aNode);
        }
        AddNavigationMenu(cMenu);
        return;
      }

      if (AddRepositoryMenu(cMenu, aNode))
        return;

      FillObjectContextMenu(cMenu, aNode);

      if (CanCreateDeleteEntry(aNode))
        cMenu.CreateDeleteItem(CmDelete, null);

      AddNavigationMenu(cMenu);
      AddNodeInfoMenu(aNode, cMenu);
    }

    public override void FillObjectContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
      // Creation and the state of all templates below: on the root and on group nodes.
      if (aNode == root || GROUP.Equals(aNode.Tag))
      {
        cMenu.Add(Tr.Translate("Create New ADIF Import Event Template"), CmCreateAdifImportEventTemplate);
        cMenu.Add(Tr.Translate("Create New ADIF Export Event Template"), CmCreateAdifExportEventTemplate);
        cMenu.Add(Tr.Translate("Create New Workflow Event Template"), CmCreateWorkflowEventTemplate);
        cMenu.Add(Tr.Translate("Create New REST API Call Event Template"), CmCreateRestEventTemplate);
        cMenu.Add(Tr.Translate("Create New Task Event Template"), CmCreateTaskEventTemplate);
        cMenu.AddSeparator();
        cMenu.Add(Tr.Translate("Set Event State to 'Plan'"), CmSetStateToPlan);
        cMenu.Add(Tr.Translate("Set Event State to 'Active'"), CmSetStateToActive);
        cMenu.Add(Tr.Translate("Set Event State to 'Retired'"), CmSetStateToRetired);
        cMenu.AddSeparator();
      }

      if (aNode.Tag is AEMF_EventTemplate t && CanChangeState())
      {
        // On one template, only the states it is not in.
        if (t.State != DefStates.Plan)
          cMenu.Add(Tr.Translate("Set Event State to 'Plan'"), CmSetStateToPlan);
        if (t.State != DefStates.Active)
          cMenu.Add(Tr.Translate("Set Event State to 'Active'"), CmSetStateToActive);
        if (t.State != DefStates.Retired)
          cMenu.Add(Tr.Translate("Set Event State to 'Retired'"), CmSetStateToRetired);
        cMenu.AddSeparator();
      }
    }

    internal bool CanChangeState()
    {
      if (IsDesignLightMode && SelectedNode?.Tag is AEMF_EventTemplate t)
        return !AlfaDesignLightInfoUtiliies.IsPrivate(t);
      return true;
    }

    /// <summary>
    /// In design mode anything but the root and the folders; otherwise public templates that are
    /// not active, and manually added table usage of a public template.
    /// </summary>
    public override bool CanCreateDeleteEntry(TreeNode aNode)
    {
      if (aNode.Tag is DatabaseTableUsageEntry entry)
        return entry.IsManualEntry && (IsDesignMode || GetOwnerTemplate(aNode)?.Accessibility == AlfaAccessibility.Public);
      if (aNode.Tag is AEMF_EventTemplate anObj)
        return IsDesignMode || (anObj.Accessibility == AlfaAccessibility.Public && anObj.State != DefStates.Active);
      return false;
    }

    private void CmCreateAdifImportEventTemplate(AlfaUniEntry anEntry) { CreateEventTemplate(new AEMF_AdifImportEventTemplate(), "AdifImportEvent"); }
    private void CmCreateAdifExportEventTemplate(AlfaUniEntry anEntry) { CreateEventTemplate(new AEMF_AdifExportEventTemplate(), "AdifExportEvent"); }
    private void CmCreateWorkflowEventTemplate(AlfaUniEntry anEntry) { CreateEventTemplate(new AEMF_WorkflowEventTemplate(), "WorkflowEvent"); }
    private void CmCreateRestEventTemplate(AlfaUniEntry anEntry) { CreateEventTemplate(new AEMF_RESTCallEventTemplate(), "RestCallEvent"); }
    private void CmCreateTaskEventTemplate(AlfaUniEntry anEntry) { CreateEventTemplate(new AEMF_TaskEventTemplate(), "TaskEvent"); }

    /// <summary>
    /// Adds a new template under a unique name, in the group of the selected group node; in
    /// design light mode it is public, so it stays editable there.
    /// </summary>
    internal AEMF_EventTemplate CreateEventTemplate(AEMF_EventTemplate anObj, string aNamePrefix)
    {
      anObj.Name = eventMan.EventTemplates.GetUniqueName(aNamePrefix);
      TreeNode aNode = SelectedNode;
      if (aNode != null && GROUP.Equals(aNode.Tag))
        anObj.Group = aNode.Text;
      if (IsDesignLightMode)
        anObj.Accessibility = AlfaAccessibility.Public;

      SetChanges(anObj);
      eventMan.AddObject(anObj);
      CreateEventNode(anObj, anObj);
      return anObj;
    }

    private void CmSetStateToPlan(AlfaUniEntry anEntry) { SetState(DefStates.Plan); }
    private void CmSetStateToActive(AlfaUniEntry anEntry) { SetState(DefStates.Active); }
    private void CmSetStateToRetired(AlfaUniEntry anEntry) { SetState(DefStates.Retired); }

    /// <summary>Sets the state of the selected template, or of all templates below the selected folder.</summary>
    private void SetState(DefStates aState)
    {
      TreeNode aNode = SelectedNode;
      if (aNode == null)
        return;
      foreach (AEMF_EventTemplate t in aNode.Tag is AEMF_EventTemplate one ? new AEMF_EventTemplateArray { one }
        : aNode == root ? eventMan.EventTemplates : eventMan.EventTemplates.GetByGroup(aNode.Text))
      {
        if (t.State == aState)
          continue;
        t.State = aState;
        SetChanges(t);
      }
      SetNodeImage(aNode);
      SetPropertyGridObject(aNode);
    }

    internal void CmDelete(AlfaUniEntry anEntry)
    {
      TreeNode aNode = SelectedNode;
      if (aNode == null)
        return;
      if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the selected object?")))
        return;

      if (aNode.Tag is AEMF_EventTemplate obj)
      {
        eventMan.RemoveObject(obj);
        SelectedNode = aNode.Parent;
        aNode.Remove();
        SetChanges(obj);
        BeginUpdate();
        RemoveEmptyGroups();
        EndUpdate();
      }
      else if (aNode.Tag is DatabaseTableUsageEntry entry)
      {
        AEMF_EventTemplate owner = GetOwnerTemplate(aNode);
        (aNode.Parent.Tag as DatabaseTablesUsage)?.RemoveEntry(entry);
        SetChanges(owner);
        BuildEventNode(aNode.Parent.Parent, owner, owner.TablesUsage);
      }
    }
    #endregion Context Menu
  }
}
