/*
 * Builds and maintains the WinForms tree for the data workbench model. It has one top node with
 * two branches: a "Data Workbenches" branch, where workbenches are grouped by their Group text and
 * carry nested sub-entry nodes, and a report-group branch. Every node keeps its model object (or a
 * marker string) in Tag, and most commands read Tag to decide what to do. Property-grid edits come
 * back through OnNodeChanged, which updates node text, images and child nodes and marks the change
 * with SetChanges. Context-menu commands copy, paste, save, merge, create and delete objects,
 * changing both the manager's collections and the matching nodes. RescanTree creates the branch
 * nodes that almost every other member dereferences, so it has to run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using BellaTra;

using PrideRen;
using ZendeLin;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;


namespace AlfaDesign
{
  public class DataWorkbench_DesignTreeManager : DesignTreeManager
  {
    #region Members

    /// <summary>
    /// Node for the "Data Workbenches" branch. Its children are group nodes, whose Tag is the GROUP
    /// marker, and ungrouped workbench nodes.
    /// </summary>
    private TreeNode root = null;
    /// <summary>
    /// Node for the report-group branch. RescanTree resets it to null after clearing the tree, so
    /// that CreateReportGroupTree creates a fresh branch under the new top node.
    /// </summary>
    private TreeNode repGrRoot = null;
    /// <summary>
    /// The single top-level node, tagged with the string "DataWorkbenchModel"; the context-menu and
    /// Save As code compare against it by reference.
    /// </summary>
    private TreeNode treeRoot = null;
    /// <summary>
    /// Taken once in the constructor. Some methods still read ms.DataWorkbenchManager or
    /// MS.DataWorkbenchManager directly instead of using this field.
    /// </summary>
    private DataWorkbenchManager manager = null;
    
    #endregion Members

    #region Init/Clean

    public DataWorkbench_DesignTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree)
      : base(aMS, aTree)
    {
      // Captured here, so code that uses the field works with the manager that was current when
      // this tree manager was built.
      manager = ms.DataWorkbenchManager;
    }
    #endregion Init/Clean

    #region Model
    /// <summary>
    /// Saving refuses to run past an open transaction. If the user agrees, the transaction is ended
    /// with both flags false and the save continues; if the user declines, nothing is saved.
    /// </summary>
    public override void SaveMetaModel()
    {
      if (ms.GetActiveTransaction() != null)
      {
        if (AlfaGui.ShowWarningYesNo("Transaction is open!\r\nRollback transaction?"))
          ms.EndInMemoryTransaction(false, false);
        else
          return;
      }
      ms.DataWorkbenchManager.SaveIntoDatabase();
    }
    #endregion Model

    #region Design
    /// <summary>
    /// Rebuilds the whole tree from the manager. The object to select comes from the argument, else
    /// the stored selection, else the current node's Tag. The stored selection is cleared after
    /// use, so it applies to one rescan only.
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

        // Failures are collected into errors instead of being shown. The list is cleared first so
        // that only this rescan's messages remain.
        errors.Clear();
        // The cursor is saved and restored on success, but the finally block then sets it to
        // Default in every case.
        Cursor cur = this.Cursor;
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        this.BeginUpdate();
        this.Nodes.Clear();
        treeRoot = this.Nodes.Add(Tr.Translate("DataWorkbench Model"));
        treeRoot.Tag = "DataWorkbenchModel";
        treeRoot.ImageKey = "Folder_Closed";
        treeRoot.SelectedImageKey = "Folder_Open";

        root = treeRoot.Nodes.Add(Tr.Translate("Data Workbenches"));
        root.ImageKey = GROUP;
        root.SelectedImageKey = GROUP;

        CreateTreeNodes(aSelObj);
        // The old report branch was removed by Nodes.Clear above. Nulling the reference makes
        // CreateReportGroupTree add a new branch instead of clearing children of a detached node.
        repGrRoot = null;
        CreateReportGroupTree(null);
        treeRoot.Expand();
        this.EndUpdate();
        this.Cursor = cur;
      }
      catch (Exception e)
      {
        // Drawing was suspended by BeginUpdate. It is resumed here so the control does not stay
        // frozen after a failure part-way through the build.
        this.EndUpdate();
        errors.Add(e.Message);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Rebuilds the report-group branch. The branch node is selected only when the caller passes
    /// the root node object itself as the selection.
    /// </summary>
    private void CreateTreeDataWorkbenchReportGroupNodes(object aSelObj)
    {
      CreateReportGroupTree(aSelObj);
      if (aSelObj == root)
      {
        SelectedNode = root;
        SelectedNode.EnsureVisible();
      }
    }

    /// <summary>
    /// Rebuilds the workbench branch. The branch node is selected only when the caller passes the
    /// root node object itself as the selection.
    /// </summary>
    private void CreateTreeNodes(object aSelObj)
    {
      CreateDataWorkbenchTree(aSelObj);
      if (aSelObj == root)
      {
        SelectedNode = root;
        SelectedNode.EnsureVisible();
      }
    }
    
    /// <summary>
    /// Creates the report branch on first use and otherwise only empties it. In design mode every
    /// report group is listed; in other modes only groups whose Visibility is Visible are listed.
    /// </summary>
    private void CreateReportGroupTree(object aSelObj)
    {
      if (repGrRoot == null)
      {
        repGrRoot = treeRoot.Nodes.Add(Tr.Translate(AlfaUIControlTexts.PropertyGroups.GetDescription()));
        repGrRoot.Tag = "DataWorkbenchReportGroupDef";
        repGrRoot.ImageKey = "";
        repGrRoot.SelectedImageKey = "";
      }
      else
        repGrRoot.Nodes.Clear();

      foreach (DataWorkbenchReportGroupDef reportGr in MS.DataWorkbenchManager.ReportGroups)
      {
        if (IsDesignMode ||
            reportGr.Visibility == Visibility.Visible)
          CreateReportGroupNode(repGrRoot, reportGr, aSelObj);
      }
    }

    private TreeNode CreateReportGroupNode(TreeNode aParent, DataWorkbenchReportGroupDef aGroup, object aSelObj)
    {
      TreeNode repGrNode = aParent.Nodes.Add(aGroup.Name);
      repGrNode.Tag = aGroup;
      SetNodeImage(repGrNode);
      if (aSelObj == aGroup)
        SelectedNode = repGrNode;

      return repGrNode;
    }

    /// <summary>
    /// Sorts the workbench collection in place and lists grouped workbenches first, in the order
    /// GetAllGroups returns the groups. Ungrouped ones follow. For example, A (group X), B (no
    /// group) and C (group X) give a node X holding A and C, followed by B directly under the
    /// branch.
    /// </summary>
    private void CreateDataWorkbenchTree(object aSelObj)
    {
      root.Nodes.Clear();
      ms.DataWorkbenchManager.DataWorkbenches.Sort();

      foreach (string grp in ms.DataWorkbenchManager.DataWorkbenches.GetAllGroups())
      {
        foreach (DataWorkbenchDef reportGr in ms.DataWorkbenchManager.DataWorkbenches)
        {
          if (reportGr.Group == grp)
            CreateObjectNode(root, reportGr, aSelObj);
        }
      }

      // no group ...
      foreach (DataWorkbenchDef reportGr in ms.DataWorkbenchManager.DataWorkbenches)
      {
        if (String.IsNullOrEmpty(reportGr.Group))
          CreateObjectNode(root, reportGr, aSelObj);
      }
    }

    /// <summary>
    /// In design-light mode, hidden workbenches get no node. Otherwise the node goes under the
    /// matching group node, which is created on first need, or directly under rootNode when Group
    /// is empty. The node is selected when the object is aSelObj.
    /// </summary>
    private void CreateObjectNode(System.Windows.Forms.TreeNode rootNode, DataWorkbenchDef anObj, object aSelObj)
    {
      if (IsDesignLightMode &&
        anObj.Visibility == Visibility.Hidden)
        return;

      TreeNode grpRoot = null;

      // Find the right group in the tree
      if (anObj.Group != "")
      {
        // Linear search over rootNode's children. A group is matched by the GROUP marker in Tag
        // together with the exact group text, so a workbench node whose name equals a group name
        // is not mistaken for that group.
        for (int i = 0; i < rootNode.Nodes.Count; i++)
        {
          if (GROUP.Equals(rootNode.Nodes[i].Tag) &&
            anObj.Group.Equals(rootNode.Nodes[i].Text))
          {
            grpRoot = rootNode.Nodes[i];
            break;
          }
        }

        // new group needed
        if (grpRoot == null)
        {
          grpRoot = rootNode.Nodes.Add(anObj.Group);
          // The GROUP marker string in Tag is how the rest of this class recognizes group nodes,
          // for example in paste, Save As and RemoveEmptyGroups.
          grpRoot.Tag = GROUP;
          grpRoot.ImageKey = GROUP;
          grpRoot.SelectedImageKey = grpRoot.ImageKey;
        }
      }
      else
        grpRoot = rootNode;

      TreeNode node = grpRoot.Nodes.Add(anObj.Name);
      node.Tag = anObj;
      SetNodeImage(node);
      BuildObjectNode(node, anObj, anObj);
      if (anObj == aSelObj)
        SelectedNode = node;
    }

    /// <summary>
    /// Replaces a workbench node's children with one subtree per entry in SubEntries, built
    /// recursively by CreateDataWorkbenchSubEntryNode.
    /// </summary>
    internal void BuildObjectNode(TreeNode aNode, DataWorkbenchDef anObj, object aSelObj)
    {
      aNode.Nodes?.Clear();
      anObj.SubEntries.DoForEach(s => CreateDataWorkbenchSubEntryNode(aNode, s, aSelObj));
    }

    /// <summary>
    /// Image keys come from the Tag type. A report's key joins its State and lowercased
    /// Accessibility; for example, State S and Accessibility A give "ReportS_a". Other nodes get no
    /// image of their own, but their children are refreshed recursively.
    /// </summary>
    private void SetNodeImage(TreeNode aNode)
    {
      if (aNode.Tag is DataWorkbenchDef)
      {
        aNode.ImageKey = "DataWorkbench";
        aNode.SelectedImageKey = aNode.ImageKey;
        SetRepositoryNodeImage(aNode);
      }
      else if (aNode.Tag is AlfaReport rep)
      {
        aNode.ImageKey = "Report" + rep.State.ToString() + "_" + (rep as AlfaReportBase).Accessibility.ToString().ToLower();
        aNode.SelectedImageKey = aNode.ImageKey;
        SetRepositoryNodeImage(aNode);
      }
      else
      {
        foreach (TreeNode n in aNode.Nodes)
          SetNodeImage(n);
      }
    }

    /// <summary>
    /// Assumes the selected node shows anObj. A changed workbench has its sub-entry nodes rebuilt;
    /// an unchanged one only gets its image refreshed. The property grid is refreshed in both
    /// cases, and errors are shown rather than thrown.
    /// </summary>
    public override void UpateFromRepository(IDefAttributes anObj)
    {
      try
      {
        TreeNode currentNode = this.SelectedNode;
        if (anObj is DataWorkbenchDef updateObj)
        {
          if (updateObj.Changed)
            BuildObjectNode(currentNode, updateObj, updateObj);
          else
            SetNodeImage(currentNode);
        }
        SetPropertyGridObject(this.SelectedNode);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(tree, ex);
      }
    }

    /// <summary>
    /// Depth-first search by reference for the node whose Tag is aDef, starting at aParentNode. The
    /// first match is selected and scrolled into view; null is returned when there is none.
    /// </summary>
    private TreeNode SelectObject(TreeNode aParentNode, DataWorkbenchDef aDef)
    {

      TreeNode selectedNode = null;
      if (aParentNode.Tag == aDef)
        selectedNode = aParentNode;
      else
      {
        for (int i = 0; i < aParentNode.Nodes.Count; i++)
        {
          TreeNode node = aParentNode.Nodes[i];
          if (node.Tag == aDef)
            selectedNode = node;
          else
            selectedNode = SelectObject(node, aDef);
          if (selectedNode != null)
            break;
        }
      }
      if (selectedNode != null)
      {
        this.SelectedNode = selectedNode;
        this.SelectedNode.EnsureVisible();
      }

      return selectedNode;
    }
    #endregion Design

    #region AlfaPropertyGrid
    /// <summary>
    /// Clears the grid, then wraps the node's Tag in the matching descriptor. Nodes that are not
    /// workbench, sub-entry or report-group nodes (the top, branch and group nodes) leave the grid
    /// empty.
    /// </summary>
    public override void SetPropertyGridObject(TreeNode aNode)
    {
      if (propGrid == null)
        return;
      if (aNode == null)
        return;

      propGrid.SelectedObject = null;
      AlfaObjDescriptor anObjDescr = null;

      if (aNode.Tag is DataWorkbenchDef dWork)
        anObjDescr = new DataWorkbenchDefDescriptor(propGrid, dWork);
      else if (aNode.Tag is DataWorkbenchSubEntryDef subEntry)
      {
        // A sub-entry's descriptor needs its parent's class context: the workbench's ClassName or
        // the parent sub-entry's ClassStereotypeName, with "" otherwise.
        // GetParentClassStereotypeName uses the same rule.
        string parentClassStereotype = "";
        if (aNode.Parent.Tag is DataWorkbenchDef dWorkParent)
          parentClassStereotype = dWorkParent.ClassName;
        else if (aNode.Parent.Tag is DataWorkbenchSubEntryDef subParent)
          parentClassStereotype = subParent.ClassStereotypeName;

        anObjDescr = new DataWorkbenchSubEntryDefDescriptor(propGrid, subEntry,  parentClassStereotype);
      }
      else if (aNode.Tag is DataWorkbenchReportGroupDef dWorkRepGroup)
        anObjDescr = new DataWorkbenchReportGroupDefDescriptor(propGrid, dWorkRepGroup);

      if (anObjDescr != null)
      {
        propGrid.SelectedObject = anObjDescr;
        // Each new descriptor is wired to OnNodeChanged, so property edits flow back into the tree
        // and into the change tracking.
        anObjDescr.OnMemberChangeEvent += OnNodeChanged;
        anObjDescr.OnMethodChangeEvent += OnNodeChanged;
      }
    }

    /// <summary>
    /// Handles a property-grid edit on the selected node's object. It first updates tech info, then
    /// stops if IsRepositoryEditable rejects the object. Otherwise it updates the tree according to
    /// which property changed, then calls SetChanges with the owning workbench or report group.
    /// </summary>
    public void OnNodeChanged(Object sender, AlfaDEventArgs e)
    {
      TreeNode currentNode = this.SelectedNode;
      if (currentNode == null)
        return;

      object anObj = SelectedNode.Tag;

      // This runs before the IsRepositoryEditable check, so tech info is updated even when that
      // check stops further handling.
      if (anObj is IIxviDexInfo aTechSupport)
        aTechSupport.TechInfo.ChangeTechInfo();

      if (!IsRepositoryEditable(anObj as IDefAttributes))
        return;

      if (anObj is DataWorkbenchDef anDWork)
      {
        if (e.Property.Name == "Name")
        {
          if (this.SelectedNode.Text != anDWork.Name)
          {
            this.SelectedNode.Text = anDWork.Name;
            tree.RenameObject(anDWork, currentNode.Text);
          }
        }
        else if (e.Property.Name == GROUP)
        {
          // A group change needs the whole workbench branch rebuilt, with this workbench selected,
          // because the node must move to another group node. RemoveEmptyGroups then drops any
          // group this change left without members.
          BeginUpdate();
          CreateTreeNodes(anDWork);
          RemoveEmptyGroups();
          EndUpdate();
          this.SelectedNode.EnsureVisible();
        }
        else if (e.Property.Name == "State" || e.Property.Name == "Accessibility")
          SetNodeImage(currentNode);
        else if (e.Property.Name.Equals("SubEntries"))
        {
          currentNode.Nodes.Clear();
          BuildObjectNode(currentNode, anDWork, anDWork);
        }
        SetChanges(anDWork);
      }
      else if (anObj is DataWorkbenchSubEntryDef subEntry)
      {
        string str;
        if (e.Property.Name == "ClassStereotypeName" ||
            e.Property.Name == "Property" ||
            e.Property.Name == "Visualize" ||
            e.Property.Name == "RelationalConnectionType")
        {
          // Only these four properties affect a sub-entry's displayed text. The text is rebuilt
          // from PrintDetails with the parent's class context and assigned only when it differs.
          string stereotype = SelectedNode.Text;
          str = subEntry.PrintDetails(GetParentClassStereotypeName(currentNode.Parent));
          if (stereotype != str)
            SelectedNode.Text = str;
        }

        if (e.Property.Name.Equals("SubEntries"))
        {
          // RescanDataWorkbenchSubEntryNode only appends children, so the old children must be
          // cleared first or they would be duplicated.
          currentNode.Nodes.Clear();
          RescanDataWorkbenchSubEntryNode(currentNode, subEntry, subEntry);
        }
        // Sub-entries are not tracked on their own; the change is marked on the workbench found by
        // walking up the tree.
        SetChanges(GetParentDataWorkbenchDef(currentNode));
      }
      else if (anObj is DataWorkbenchReportGroupDef dWorkRepGroup)
      {
        if (e.Property.Name == "Name")
        {
          if (this.SelectedNode.Text != dWorkRepGroup.Name)
          {
            this.SelectedNode.Text = dWorkRepGroup.Name;
            tree.RenameObject(dWorkRepGroup, currentNode.Text);
          }
        }
        SetChanges(dWorkRepGroup);
      }
    }

    /// <summary>
    /// Walks backwards so that removing a node does not shift the indices still to be visited. Only
    /// direct children of the workbench branch that carry the GROUP marker and have no children are
    /// removed.
    /// </summary>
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

    /// <summary>
    /// True only for the workbench branch node and workbench nodes. The top node, group nodes,
    /// sub-entries and report groups all return false.
    /// </summary>
    public override bool IsManagerObject(TreeNode aNode)
    {
      if (aNode == null)
        return false;

      if (aNode == root)
        return true;

      if (aNode.Tag is DataWorkbenchDef)
        return true;

      return false;
    }
    #endregion AlfaPropertyGrid

    #region Context Menu

    /// <summary>
    /// When AddRepositoryMenu reports that it filled the menu, no other entries are added.
    /// Otherwise the object entries come first, then Save As for the top node, workbenches and
    /// report groups, then clipboard entries gated by the CanCreate checks, then navigation and
    /// node info.
    /// </summary>
    public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
      if (aNode == null)
        return;

      if (AddRepositoryMenu(cMenu, aNode))
        return;

      FillObjectContextMenu(cMenu, aNode);

      if (aNode == treeRoot ||
        aNode.Tag is DataWorkbenchDef ||
        aNode.Tag is DataWorkbenchReportGroupDef)
      {
        cMenu.Add(Tr.Translate("Save As..."), CmSaveAs);
        cMenu.AddSeparator();
      }


      if (CanCreateCutEntry(aNode))
        cMenu.CreateCutItem(CmCut, null);
      if (CanCreateCopyEntry(aNode))
        cMenu.CreateCopyItem(CmCopy, null);
      if (CanCreatePasteEntry(aNode))
        cMenu.CreatePasteItem(CmPaste, null);
      if (CanCreateDeleteEntry(aNode))
        cMenu.CreateDeleteItem(CmDelete, null);

      AddNavigationMenu(cMenu);

      AddNodeInfoMenu(aNode, cMenu);
    }

    /// <summary>
    /// Adds creation entries for the branch and group nodes, file merge and replace for the top
    /// node, and the sub-element and usage entries for model objects.
    /// </summary>
    public override void FillObjectContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
      #region Root or Group
      if (aNode == root || GROUP.Equals(aNode.Tag))
      {
        cMenu.Add(Tr.Translate("Create New Data Workbench"), CmNewDataWorkbench);
        cMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
      }
      else if (aNode == repGrRoot)
        cMenu.Add(Tr.Translate(AlfaUIControlTexts.NewReportFolder.GetDescription()), CmCreateNewReportGroup);
      #endregion

      if (aNode == treeRoot)
      {
        cMenu.Add(Tr.Translate("Merge from File..."), CmMergeFromFile);
        cMenu.Add(Tr.Translate("Replace from File..."), CmReplaceFromFile);
        cMenu.AddSeparator();
      }

      #region Hierarchical Sub-Element
      // && binds tighter than ||, so each type test is paired with its own accessibility check.
      // The whole condition additionally requires a node with no children, which keeps to one
      // child sub-entry per level.
      if ((aNode.Tag is DataWorkbenchDef dworkDef &&
          (dworkDef.Accessibility != AlfaAccessibility.ReadOnly || IsDesignMode) ||
          aNode.Tag is DataWorkbenchSubEntryDef subDef &&
          (subDef.Accessibility != AlfaAccessibility.ReadOnly || IsDesignMode)) &&
          aNode.Nodes.Count == 0)
      {
        cMenu.Add(Tr.Translate("Add Hierarchical Sub-Element"),
          CmAddHierarchicalSubElement);
        cMenu.AddSeparator();
      }
      #endregion Hierarchical Sub-Element

      #region Show Usage
      if (aNode.Tag is DataWorkbenchDef || aNode.Tag is DataWorkbenchReportGroupDef)
      {
        cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
      }
      #endregion
    }

    /// <summary>
    /// Reads SelectedNode rather than taking a node. Only in design-light mode can it return false,
    /// and then only for a workbench that AlfaDesignLightInfoUtiliies.IsPrivate reports as private.
    /// </summary>
    internal bool CanChangeState()
    {
      if (IsDesignLightMode)
      {
        if (SelectedNode.Tag is DataWorkbenchDef dWork)
          return !AlfaDesignLightInfoUtiliies.IsPrivate(dWork);
      }
      return true;
    }

    /// <summary>
    /// In design mode every node may be cut. Otherwise only workbenches, sub-entries and report
    /// groups whose Accessibility is Public may be cut; group and branch nodes may not.
    /// </summary>
    public override bool CanCreateCutEntry(TreeNode aNode)
    {
      if (IsDesignMode)
        return true;

      if (aNode.Tag is DataWorkbenchDef anObj)
        return anObj.Accessibility == AlfaAccessibility.Public;

      if (aNode.Tag is DataWorkbenchSubEntryDef anSubObject)
        return anSubObject.Accessibility == AlfaAccessibility.Public;

      if (aNode.Tag is DataWorkbenchReportGroupDef repGrDef)
        return repGrDef.Accessibility == AlfaAccessibility.Public;

      return false;
    }

    /// <summary>
    /// Copy is always offered. CmCopy simply does nothing for tags it cannot serialize.
    /// </summary>
    public override bool CanCreateCopyEntry(TreeNode aNode)
    {
      return true;
    }
    
    /// <summary>
    /// Same rule as cut: everything in design mode, otherwise only Public workbenches, sub-entries
    /// and report groups.
    /// </summary>
    public override bool CanCreateDeleteEntry(TreeNode aNode)
    {
      if (IsDesignMode)
        return true;

      if (aNode.Tag is DataWorkbenchDef anObj)
        return anObj.Accessibility == AlfaAccessibility.Public;

      if (aNode.Tag is DataWorkbenchSubEntryDef anSubObject)
        return anSubObject.Accessibility == AlfaAccessibility.Public;

      if (aNode.Tag is DataWorkbenchReportGroupDef repGrDef)
        return repGrDef.Accessibility == AlfaAccessibility.Public;

      return false;
    }

    /// <summary>
    /// Same rule as cut and delete. What actually gets pasted also depends on the target node, as
    /// decided in CmPaste.
    /// </summary>
    public override bool CanCreatePasteEntry(TreeNode aNode)
    {
      if (IsDesignMode)
        return true;

      if (aNode.Tag is DataWorkbenchDef anObj)
        return anObj.Accessibility == AlfaAccessibility.Public;

      if (aNode.Tag is DataWorkbenchSubEntryDef anSubObject)
        return anSubObject.Accessibility == AlfaAccessibility.Public;

      if (aNode.Tag is DataWorkbenchReportGroupDef repGrDef)
        return repGrDef.Accessibility == AlfaAccessibility.Public;

      return false;
    }

    /// <summary>
    /// Copy runs before delete. If the user declines the delete prompt, the object stays in place
    /// while its XML is already on the clipboard.
    /// </summary>
    internal void CmCut(AlfaUniEntry anEntry)
    {
      CmCopy(anEntry);
      CmDelete(anEntry);
    }

    /// <summary>
    /// Deletes the selected object after a confirmation whose wording depends on a usage analysis.
    /// Objects that are not IDefAttributes, and reports, get a generic prompt. The wait cursor
    /// covers only the analysis, which can take time.
    /// </summary>
    internal void CmDelete(AlfaUniEntry anEntry)
    {
      TreeNode aNode = this.SelectedNode;
      if (aNode == null)
        return;

      if (aNode.Tag is IDefAttributes && !(aNode.Tag is AlfaReport))
      {
        Cursor = Cursors.WaitCursor;
        AlfaDataSet objUsage = new AlfaMMAnalyzer(ms).GetObjectUsage(aNode.Tag as IDefAttributes);
        string message;
        if (objUsage != null && objUsage.Count > 0)
          message = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
        else
          message = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");

        Cursor = Cursors.Default;

        if (!AlfaGui.ShowWarningYesNo(message))
          return;
      }
      else if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the selected object?")))
        return;

      // The deleted workbench may have been the last member of its group, so empty groups are
      // pruned afterwards.
      if (aNode.Tag is DataWorkbenchDef)
        DeleteObject(aNode);
      else if (aNode.Tag is DataWorkbenchSubEntryDef)
        DeleteSubEntry(aNode);
      else if (aNode.Tag is DataWorkbenchReportGroupDef)
        DeleteReportGroup(aNode, SelectedNode);

      BeginUpdate();
      RemoveEmptyGroups();
      EndUpdate();
    }

    /// <summary>
    /// Serializes the selected workbench, sub-entry or report group as a one-object XML document
    /// and puts the text on the clipboard. The read-flag calls bracket the serialization.
    /// </summary>
    internal void CmCopy(AlfaUniEntry anEntry)
    {
      TreeNode aNode = this.SelectedNode;
      if (aNode == null)
        return;

      WorkspaceReadFlagSet(aNode.Tag);

      if (aNode.Tag is DataWorkbenchDef aDef)
      {
        MemoryStream anMs = new MemoryStream(1024);
        AlfaXmlWriter xw = new AlfaXmlWriter(anMs, System.Text.Encoding.UTF8);
        xw.WriteStartDocument();
        aDef.WriteXml(xw);
        xw.WriteEndDocument();
        // Flushing before rewinding makes sure the writer's buffered output is in the stream
        // before it is read back as UTF-8 text.
        xw.Flush();
        anMs.Position = 0;
        string s = new StreamReader(anMs, System.Text.Encoding.UTF8).ReadToEnd();
        xw.Close();
        // The second argument true asks Windows Forms to keep the data on the clipboard after the
        // application exits.
        System.Windows.Forms.Clipboard.SetDataObject(s, true);
      }
      else if (aNode.Tag is DataWorkbenchSubEntryDef aSubDef)
      {
        MemoryStream anMs = new MemoryStream(1024);
        AlfaXmlWriter xw = new AlfaXmlWriter(anMs, System.Text.Encoding.UTF8);
        xw.WriteStartDocument();
        aSubDef.WriteXml(xw);
        xw.WriteEndDocument();
        xw.Flush();
        anMs.Position = 0;
        string s = new StreamReader(anMs, System.Text.Encoding.UTF8).ReadToEnd();
        xw.Close();
        System.Windows.Forms.Clipboard.SetDataObject(s, true);
      }
      else if (aNode.Tag is DataWorkbenchReportGroupDef aDefGr)
      {
        MemoryStream anMs = new MemoryStream(1024);
        AlfaXmlWriter xw = new AlfaXmlWriter(anMs, System.Text.Encoding.UTF8);
        xw.WriteStartDocument();
        aDefGr.WriteXml(xw);
        xw.WriteEndDocument();
        xw.Flush();
        anMs.Position = 0;
        string s = new StreamReader(anMs, System.Text.Encoding.UTF8).ReadToEnd();
        xw.Close();
        System.Windows.Forms.Clipboard.SetDataObject(s, true);
      }
      WorkspaceReadFlagReSet(aNode.Tag);
    }

    /// <summary>
    /// Parses clipboard XML into workbenches, sub-entries and report groups, then inserts them
    /// according to the selected node. Any error, including finding nothing, is shown as a warning,
    /// and the reader is closed in finally.
    /// </summary>
    internal void CmPaste(AlfaUniEntry anEntry)
    {
      TreeNode aNode = this.SelectedNode;
      if (aNode == null)
        return;

      GetClipboardContent(out XmlTextReader xr);
      try
      {
        if (xr == null)
          return;

        List<DataWorkbenchDef> anoDef = new List<DataWorkbenchDef>();
        List<DataWorkbenchReportGroupDef> anoReportGroup = new List<DataWorkbenchReportGroupDef>();
        DataWorkbenchSubEntryDefArray subEntries = new DataWorkbenchSubEntryDefArray();
        while (xr.Read())
        {
          if (xr.NodeType == XmlNodeType.Element)
          {
            if (xr.Name == "AlfaDataWorkbench")
            {
              DataWorkbenchDef def = new DataWorkbenchDef();
              if (def != null)
              {
                def.ReadXml(xr);
                if (IsDesignLightMode)
                {
                  def.Accessibility = AlfaAccessibility.Public;
                  def.Visibility = Visibility.Visible;
                }
                // Sub-entries of a pasted workbench are made public and visible in every mode, not
                // only in design-light mode.
                def.SubEntries.SetToPublicVisible();
                anoDef.Add(def);
              }
            }
            else if (xr.Name == "DataWorkbenchSubEntry")
            {
              DataWorkbenchSubEntryDef subEntry = new DataWorkbenchSubEntryDef();
              if (subEntry != null)
              {
                subEntry.ReadXml(xr);
                if (IsDesignLightMode)
                {
                  subEntry.Accessibility = AlfaAccessibility.Public;
                  subEntry.Visibility = Visibility.Visible;
                }
                subEntries.Add(subEntry);

              }
            }
            else if (xr.Name == "DataWorkbenchReportGroup")
            {
              DataWorkbenchReportGroupDef repGroup = new DataWorkbenchReportGroupDef();
              if (repGroup != null)
              {
                repGroup.ReadXml(xr);
                if (IsDesignLightMode)
                {
                  repGroup.Accessibility = AlfaAccessibility.Public;
                  repGroup.Visibility = Visibility.Visible;
                }
                anoReportGroup.Add(repGroup);
              }
            }
          }
        }

        // Throwing here passes the "No objects found" text to the catch block, which shows it as a
        // warning.
        if (anoDef.Count == 0 && anoReportGroup.Count == 0 && subEntries.Count == 0)
          throw new AlfaSolutionException(Tr.Translate("No objects found"));

        // Pasting on the branch node adds every pasted workbench with a unique name and fresh
        // creation tech info. The branch is then rebuilt with the first one selected. Pasted
        // report groups or sub-entries are ignored here.
        if (aNode == root)
        {
          foreach (DataWorkbenchDef def in anoDef)
          {
            def.Name = manager.DataWorkbenches.GetUniqueName(def.Name);
            def.TechInfo.ChangeTechInfoAsCreated(false);
            manager.AddObject(def);
          }
          if (anoDef.Count > 0)
          {
            BeginUpdate();
            CreateTreeNodes(anoDef[0]);
            EndUpdate();
            SetChanges(anoDef[0]);
          }
        }
        else if (aNode == repGrRoot)
        {
          foreach (DataWorkbenchReportGroupDef def in anoReportGroup)
          {
            def.Name = manager.ReportGroups.GetUniqueName(def.Name);
            def.TechInfo.ChangeTechInfoAsCreated(false);
            manager.AddObject(def);
          }
          if (anoReportGroup.Count > 0)
          {
            BeginUpdate();
            CreateReportGroupTree(anoReportGroup[0]);
            EndUpdate();
            SetChanges(anoReportGroup[0]);
          }
        }
        else if (GROUP.Equals(aNode.Tag))
        {
          foreach (DataWorkbenchDef def in anoDef)
          {
            def.Name = manager.DataWorkbenches.GetUniqueName(def.Name);
            def.TechInfo.ChangeTechInfoAsCreated(false);
            def.Group = aNode.Text;
            manager.AddObject(def);
          }
          if (anoDef.Count > 0)
          {
            BeginUpdate();
            CreateTreeNodes(anoDef[0]);
            EndUpdate();
            SetChanges(anoDef[0]);
          }
        }
        else if (aNode.Tag is DataWorkbenchDef aObjDef)
        {
          // Pasting on a workbench replaces it with only the first pasted workbench. That one
          // keeps the old Name and Reference, and its node is recreated through CreateObjectNode
          // so it lands in its own group.
          if (anoDef.Count > 0)
          {
            DataWorkbenchDef tempObj = anoDef[0];
            DataWorkbenchDef oldObj = aNode.Tag as DataWorkbenchDef;
            tempObj.Name = oldObj.Name;
            tempObj.Reference = oldObj.Reference;
            manager.DataWorkbenches.Remove(oldObj);
            manager.DataWorkbenches.Add(tempObj);

            BeginUpdate();
            aNode.Remove();
            CreateObjectNode(root, tempObj, tempObj);
            EndUpdate();

            SetChanges(tempObj);
          }

          if (subEntries.Count > 0)
          {
            // Only a node without children accepts a pasted sub-entry, and only the first pasted
            // sub-entry is used.
            if (aNode.Nodes.Count > 0)
              throw new AlfaException(Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED_MULTICLASS_SUBENTRIES));

            DataWorkbenchSubEntryDef tempSub = subEntries[0];

            DataWorkbenchDef parent = aNode.Tag as DataWorkbenchDef;

            parent.SubEntries.Add(tempSub);
            // A workbench counts as hierarchical as soon as it has at least one sub-entry.
            parent.IsHierarchical = parent.SubEntries.Count > 0;

            BeginUpdate();
            CreateDataWorkbenchSubEntryNode(aNode, tempSub, tempSub);
            EndUpdate();
            SetChanges(parent);
          }
        }
        else if (aNode.Tag is DataWorkbenchSubEntryDef)
        {
          if (subEntries.Count > 0)
          {
            if (aNode.Nodes.Count > 0)
              throw new AlfaException(Tr.Translate(AlfaError.EXPAND_PASTE_NOT_SUPPORTED_MULTICLASS_SUBENTRIES));

            DataWorkbenchSubEntryDef tempSub = subEntries[0];

            DataWorkbenchSubEntryDef parent = aNode.Tag as DataWorkbenchSubEntryDef;
            parent.SubEntries.Add(tempSub);

            BeginUpdate();
            CreateDataWorkbenchSubEntryNode(aNode, tempSub, tempSub);
            EndUpdate();

            SetChanges(GetParentDataWorkbenchDef(aNode));
          }
        }
        else if (aNode.Tag is DataWorkbenchReportGroupDef && anoReportGroup.Count > 0)
        {
          DataWorkbenchReportGroupDef tempObj = anoReportGroup[0];
          DataWorkbenchReportGroupDef oldObj = aNode.Tag as DataWorkbenchReportGroupDef;
          tempObj.Name = oldObj.Name;
          tempObj.Reference = oldObj.Reference;
          manager.ReportGroups.Remove(oldObj);
          manager.ReportGroups.Add(tempObj);

          BeginUpdate();
          aNode.Remove();
          CreateReportGroupNode(repGrRoot, tempObj, tempObj);
          EndUpdate();

          SetChanges(tempObj);
        }
      }
      catch (Exception e)
      {
        AlfaGui.ShowWarning(e.Message);
      }
      finally
      {
        if (xr != null)
          xr.Close();
      }
    }
    
    /// <summary>
    /// Removes the workbench from the design tree and the manager before touching the node.
    /// Selection moves to the parent first so that it does not rest on the node being removed.
    /// </summary>
    internal void DeleteObject(TreeNode aNode)
    {
      if (aNode.Tag is DataWorkbenchDef aDef)
      {
        tree.DeleteObject(aDef);
        manager.RemoveObject(aDef);
        SetChanges(null);
      }

      BeginUpdate();
      this.SelectedNode = aNode.Parent;
      aNode.Remove();
      EndUpdate();
    }

    /// <summary>
    /// The sub-entry is removed from whichever collection owns it, the parent sub-entry's or the
    /// workbench's. The change is then marked on the workbench above it.
    /// </summary>
    internal void DeleteSubEntry(TreeNode aNode)
    {
      TreeNode anParent = aNode.Parent;
      if (aNode.Tag is DataWorkbenchSubEntryDef anObj)
      {
        if (anParent.Tag is DataWorkbenchSubEntryDef aParSub)
          aParSub.SubEntries.Remove(anObj);
        else if (anParent.Tag is DataWorkbenchDef aPar)
          aPar.SubEntries.Remove(anObj);
        SetChanges(GetParentDataWorkbenchDef(anParent));
      }
      BeginUpdate();
      this.SelectedNode = anParent;
      aNode.Remove();
      EndUpdate();
    }

    /// <summary>
    /// A new workbench gets a unique name based on "DataWorkbench" and, if any classes exist, the
    /// first class name. When created from a group node it joins that group. CreateObjectNode then
    /// places and selects its node.
    /// </summary>
    internal void CmNewDataWorkbench(AlfaUniEntry anEntry)
    {
      DataWorkbenchDef def = new DataWorkbenchDef();
      def.Name = manager.DataWorkbenches.GetUniqueName("DataWorkbench");

      AlfaStrArray classNames = ms.GetAllClassNames(true, ms.ExpandManager.IsExpand, true, false);
      if (classNames.Count > 0)
        def.ClassName = classNames[0];
      if(GROUP.Equals(this.SelectedNode.Tag))
        def.Group = this.SelectedNode.Text;
      if (IsDesignLightMode)
        def.Accessibility = AlfaAccessibility.Public;

      SetChanges(def);
      ms.DataWorkbenchManager.DataWorkbenches.Add(def);
      
      CreateObjectNode(root, def, def);
    }

    /// <summary>
    /// Walks up through sub-entry nodes to the owning workbench; for example, sub-entry, then
    /// sub-entry, then workbench returns that workbench. It returns null when it reaches a node of
    /// another kind or a node with no parent.
    /// </summary>
    private DataWorkbenchDef GetParentDataWorkbenchDef(TreeNode aNode)
    {
      if (aNode.Tag is DataWorkbenchDef aDef)
        return aDef;

      if (aNode.Parent == null)
        return null;

      if (aNode.Tag is DataWorkbenchSubEntryDef)
        return GetParentDataWorkbenchDef(aNode.Parent);
      else
        return null;
    }

    /// <summary>
    /// Appends an empty sub-entry to the selected workbench or sub-entry. Adding the first
    /// sub-entry to a workbench requires the user's confirmation. Changes are marked on the owning
    /// workbench both here and in ExpandManager.
    /// </summary>
    protected void CmAddHierarchicalSubElement(AlfaUniEntry entry)
    {
      try
      {
        TreeNode currentNode = this.SelectedNode;
        DataWorkbenchDef aDef = SelectedNode.Tag as DataWorkbenchDef;

        //if the aDef is not hierarchical the user must confirm transition
        if (aDef != null && aDef.SubEntries.Count == 0)
          if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.sbHierarchDataWorkbench)))
            return;

        DataWorkbenchSubEntryDef aSubDef = null;
        if (aDef == null)
          aSubDef = SelectedNode.Tag as DataWorkbenchSubEntryDef;

        if (aDef != null || aSubDef != null)
        {
          DataWorkbenchSubEntryDef subEntry = new DataWorkbenchSubEntryDef();

          if (aDef != null)
          {
            aDef.SubEntries.Add(subEntry);
            SetChanges(aDef);
            ms.ExpandManager.SetChanges(aDef);
          }
          else
          {
            aSubDef.SubEntries.Add(subEntry);
            SetChanges(GetParentDataWorkbenchDef(currentNode));
            ms.ExpandManager.SetChanges(GetParentDataWorkbenchDef(currentNode));
          }

          if (IsDesignLightMode)
          {
            subEntry.Accessibility = AlfaAccessibility.Public;
            subEntry.Visibility = Visibility.Visible;
          }
          BeginUpdate();
          TreeNode newNode = this.SelectedNode;
          // The new sub-entry is passed as its own selection, so its node is selected first.
          // Selection then returns to the expanded parent node.
          CreateDataWorkbenchSubEntryNode(newNode, subEntry, subEntry);
          EndUpdate();
          currentNode.Expand();
          SelectedNode = currentNode;
          SelectedNode.EnsureVisible();
        }
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(tree, e);
      }
    }

    /// <summary>
    /// Refreshes an existing sub-entry node's text and Tag, then appends its child subtrees.
    /// Callers must clear the node's children first. The node is selected when entry is aSelObj.
    /// </summary>
    private void RescanDataWorkbenchSubEntryNode(TreeNode aNode, DataWorkbenchSubEntryDef entry, object aSelObj)
    {

      if (entry == null)
        return;

      aNode.Text = entry.PrintDetails(GetParentClassStereotypeName(aNode.Parent)) ?? "";
      aNode.Tag = entry;
      foreach (DataWorkbenchSubEntryDef subEntry in entry.SubEntries)
      {
        CreateDataWorkbenchSubEntryNode(aNode, subEntry, aSelObj);
      }

      if (entry == aSelObj)
      {
        this.SelectedNode = aNode;
        aNode.EnsureVisible();
      }
    }

    /// <summary>
    /// Supplies the class context for PrintDetails: the workbench class for a top-level sub-entry,
    /// the parent's stereotype for a nested one, and "" otherwise.
    /// </summary>
    private string GetParentClassStereotypeName(TreeNode aParent)
    {
      if (aParent.Tag is DataWorkbenchDef aDef)
        return aDef.ClassName;
      else if (aParent.Tag is DataWorkbenchSubEntryDef aSub)
        return aSub.ClassStereotypeName;
      else
        return "";
    }

    /// <summary>
    /// Adds the node for entry under aParent and builds its descendants depth-first. The text comes
    /// from PrintDetails, with null shown as "". A null entry adds nothing and returns null.
    /// </summary>
    private TreeNode CreateDataWorkbenchSubEntryNode(TreeNode aParent, DataWorkbenchSubEntryDef entry, object aSelObj)
    {
      if (entry == null)
        return null;

      TreeNode node = aParent.Nodes.Add(entry.PrintDetails(GetParentClassStereotypeName(aParent)) ?? "");
      node.Tag = entry;
      foreach (DataWorkbenchSubEntryDef subEntry in entry.SubEntries)
      {
        CreateDataWorkbenchSubEntryNode(node, subEntry, aSelObj);
      }

      if (entry == aSelObj)
      {
        SelectedNode = node;
        node.EnsureVisible();
      }

      return node;
    }
    
    /// <summary>
    /// Wraps the selected workbench or report group in a one-element list for the usage view.
    /// Errors are shown, not thrown.
    /// </summary>
    protected void CmShowObjectUsage(AlfaUniEntry entry)
    {
      try
      {
        if (SelectedNode.Tag is DataWorkbenchDef aDef)
        {
          System.Collections.Generic.List<IDefAttributes> defs = new System.Collections.Generic.List<IDefAttributes>();
          defs.Add(aDef);
          tree.ShowObjectsUsage(defs);
        }
        else if (SelectedNode.Tag is DataWorkbenchReportGroupDef aReportGr)
        {
          System.Collections.Generic.List<IDefAttributes> defs = new System.Collections.Generic.List<IDefAttributes>();
          defs.Add(aReportGr);
          tree.ShowObjectsUsage(defs);
        }
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(tree, ex);
      }
    }

    /// <summary>
    /// Writes the objects under the selected node into one XML file with a "DataWorkbenches" root
    /// element. The suggested file name is built from the object's name, or "DataWorkbenches" for
    /// other nodes.
    /// </summary>
    private void CmSaveAs(AlfaUniEntry anEntry)
    {
      AlfaXmlWriter writer = null;
      try
      {
        TreeNode aNode = this.SelectedNode;
        string fileName = "";

        if (aNode.Tag is DataWorkbenchDef anObj)
          fileName = anObj.Name;
        else if (aNode.Tag is DataWorkbenchReportGroupDef anObjGr)
          fileName = anObjGr.Name;
        else
          fileName = "DataWorkbenches";

        SaveFileDialog aDlg = new SaveFileDialog();
        aDlg.Filter = "xml files (*.xml)|*.xml";
        aDlg.RestoreDirectory = true;
        aDlg.FileName = Utils.CreateFileNameWithTime(fileName, "xml");

        DialogResult result = aDlg.ShowDialog();
        aDlg.Dispose();
        if (result != DialogResult.OK)
          return;
        writer = new AlfaXmlWriter(aDlg.FileName, System.Text.Encoding.UTF8);
        writer.WriteStartDocument();
        writer.WriteStartElement("DataWorkbenches");

        // What is written depends on the node: the top node writes all workbenches and then all
        // report groups; the branches write their own collection; a group node writes its members;
        // an object node writes itself.
        if (aNode == treeRoot)
        {
          for (int i = 0; i < manager.DataWorkbenches.Count; i++)
            manager.DataWorkbenches[i].WriteXml(writer);

          for (int i = 0; i < manager.ReportGroups.Count; i++)
            manager.ReportGroups[i].WriteXml(writer);
        }
        else if (aNode == root)
        {
          for (int i = 0; i < manager.DataWorkbenches.Count; i++)
            manager.DataWorkbenches[i].WriteXml(writer);
        }
        else if (aNode == repGrRoot)
        {
          for (int i = 0; i < manager.ReportGroups.Count; i++)
            manager.ReportGroups[i].WriteXml(writer);
        }
        else if (GROUP.Equals(aNode.Tag))
        {
          for (int i = 0; i < aNode.Nodes.Count; i++)
            ((DataWorkbenchDef)aNode.Nodes[i].Tag).WriteXml(writer);
        }
        else if (aNode.Tag is DataWorkbenchDef)
          ((DataWorkbenchDef)aNode.Tag).WriteXml(writer);
        else if (aNode.Tag is DataWorkbenchReportGroupDef)
          ((DataWorkbenchReportGroupDef)aNode.Tag).WriteXml(writer);

        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
      finally
      {
        if (writer != null)
          writer.Close();
      }
    }
    /// <summary>
    /// Asks for confirmation, then merges without substituting the existing workbenches.
    /// </summary>
    private void CmMergeFromFile(AlfaUniEntry anEntry)
    {
      try
      {
        if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to merge the data workbenches?"),
          Tr.Translate("Date Workbench")))
          return;

        MergeFromFile(false);
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
    }

    /// <summary>
    /// Asks for confirmation, then merges with substitution enabled.
    /// </summary>
    private void CmReplaceFromFile(AlfaUniEntry anEntry)
    {
      try
      {
        if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace all data workbenches?")))
          return;

        MergeFromFile(true);
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
    }

    /// <summary>
    /// Loads workbenches and report groups from a user-chosen XML file into the manager, then
    /// rebuilds both branches. Cancelling the dialog returns without changes; a file holding
    /// neither element kind throws.
    /// </summary>
    private void MergeFromFile(bool bSubstitute)
    {
      OpenFileDialog openFileDialog = new OpenFileDialog();
      openFileDialog.Filter = Tr.Translate("XML file") + "(*.xml)|*.xml";
      openFileDialog.CheckFileExists = true;
      openFileDialog.RestoreDirectory = true;
      openFileDialog.Multiselect = false;
      if (openFileDialog.ShowDialog() != DialogResult.OK)
        return;

      DataWorkbenchDefArray aoDw = new DataWorkbenchDefArray();
      DataWorkbenchReportGroupDefArray repGroup = new DataWorkbenchReportGroupDefArray();
      XmlTextReader xr = null;
      try
      {
        xr = new XmlTextReader(new StreamReader(openFileDialog.FileName, System.Text.Encoding.UTF8));
        // A null XmlResolver stops the reader from resolving external resources while the file is
        // parsed.
        xr.XmlResolver = null;
        while (xr.Read())
        {
          if (xr.NodeType == XmlNodeType.Element)
          {
            if (xr.Name == "AlfaDataWorkbench")
            {
              DataWorkbenchDef aoDef = new DataWorkbenchDef();
              aoDef.ReadXml(xr);
              aoDw.Add(aoDef);
            }
            else if (xr.Name == "DataWorkbenchReportGroup")
            {
              DataWorkbenchReportGroupDef repGr = new DataWorkbenchReportGroupDef();
              repGr.ReadXml(xr);
              repGroup.Add(repGr);
            }
          }
        }
      }
      finally
      {
        if (xr != null)
          xr.Close();
      }

      if ((aoDw.Count == 0) && (repGroup.Count == 0))
        throw new Exception(Tr.Translate("No data workbenches have been found."));

      // The same bSubstitute flag applies to both collections, so replacing affects workbenches
      // and report groups alike.
      ms.DataWorkbenchManager.MergeContent(aoDw, bSubstitute, ms.ExpandManager.IsDeveloper, null);
      ms.DataWorkbenchManager.MergeContent(repGroup, bSubstitute, ms.ExpandManager.IsDeveloper, null);

      SetChanges(null);

      BeginUpdate();
      CreateTreeNodes(null);
      CreateTreeDataWorkbenchReportGroupNodes(null);
      EndUpdate();

      // The reported count is everything read from the file, workbenches plus report groups, not a
      // count returned by MergeContent.
      AlfaGui.ShowInfo(string.Format(Tr.Translate(AlfaInfo.sbNumberOfLoadedDefs.GetDescription()), aoDw.Count + repGroup.Count));
    }
    #endregion

    #region ReportGroups

    /// <summary>
    /// Adds a report group with a unique name based on "ReportGroup" and shows it selected under
    /// the report branch. Failures are shown as warnings.
    /// </summary>
    internal void CmCreateNewReportGroup(AlfaUniEntry entry)
    {
      try
      {
        string strGroup = MS.DataWorkbenchManager.ReportGroups.GetUniqueName("ReportGroup");
        DataWorkbenchReportGroupDef newGr = new DataWorkbenchReportGroupDef();
        newGr.Name = strGroup;
        MS.DataWorkbenchManager.ReportGroups.Add(newGr);
        SetChanges(newGr);

        if (IsDesignLightMode)
        {
          newGr.Accessibility = AlfaAccessibility.Public;
          newGr.Visibility = Visibility.Visible;
        }

        BeginUpdate();
        CreateReportGroupNode(repGrRoot, newGr, newGr);
        EndUpdate();
      }
      catch (Exception ex)
      {
        AlfaGui.ShowWarning(ex.Message);
      }
    }
    
    /// <summary>
    /// Ignores its argument and rebuilds the whole report branch.
    /// </summary>
    public void RescanReportGroupNode(TreeNode aNode)
    {
      CreateReportGroupTree(null);
    }

    /// <summary>
    /// Returns true after replacing one group's content, keeping its name, or after merging several
    /// groups into the report branch. Returns false when the user declines or the node and count do
    /// not fit either case.
    /// </summary>
    internal bool PasteInReportGroups(TreeNode aNode, DataWorkbenchReportGroupDefArray anPropGrps)
    {
      if (aNode.Tag is AlfaPropertyGroup && anPropGrps.Count == 1)
      {
        if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace the content of the group?")))
          return false;
        DataWorkbenchReportGroupDef grOld = (DataWorkbenchReportGroupDef)aNode.Tag;
        string strName = grOld.Name;
        grOld.Set(anPropGrps[0]);
        grOld.Name = strName;
        SetChanges(grOld);
        BeginUpdate();
        RescanReportGroupNode(aNode);
        EndUpdate();
        return true;
      }
      else if (aNode == repGrRoot && anPropGrps.Count > 0)
      {
        if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to update the groups?")))
          return false;

        MS.DataWorkbenchManager.MergeContent(anPropGrps, false, ms.ExpandManager.IsDeveloper, null);
        BeginUpdate();
        repGrRoot.Nodes.Clear();
        CreateReportGroupTree(null);
        EndUpdate();
        return true;
      }
      return false;
    }

    /// <summary>
    /// The parameter SelectedNode hides the property of the same name. The object that is removed
    /// is the one on that parameter's node; only the type check uses aNode. CmDelete passes the
    /// same node for both.
    /// </summary>
    internal bool DeleteReportGroup(TreeNode aNode, TreeNode SelectedNode)
    {
      if (!(aNode.Tag is DataWorkbenchReportGroupDef aDef))
        return false;

      DataWorkbenchReportGroupDef aObj = SelectedNode.Tag as DataWorkbenchReportGroupDef;
      tree.DeleteObject(aObj);
      MS.DataWorkbenchManager.RemoveObject(aObj);
      // The change is recorded through ExpandManager.Changed here instead of SetChanges.
      ms.ExpandManager.Changed = true;
      BeginUpdate();
      SelectedNode.Remove();
      EndUpdate();
      this.SelectedNode = repGrRoot;
      this.SelectedNode.EnsureVisible();

      return true;
    }
    #endregion ReportGroups

    #region DragAndDrop
    /// <summary>
    /// Only workbench nodes start a drag, and always as a move.
    /// </summary>
    public override bool OnItemDrag(System.Windows.Forms.TreeNode dragNode, object sender, System.Windows.Forms.ItemDragEventArgs e)
    {
      if (dragNode.Tag == null)
        return false;

      bool accept = dragNode.Tag is DataWorkbenchDef;
      if (accept)
        tree.DoDragDrop(e.Item, System.Windows.Forms.DragDropEffects.Move);

      return accept;
    }

    /// <summary>
    /// Every target is refused and the drop handler does nothing, so a drag started in this tree
    /// changes nothing here.
    /// </summary>
    public override bool OnDragOver(System.Windows.Forms.TreeNode destNode, object sender, System.Windows.Forms.DragEventArgs e)
    {
      e.Effect = DragDropEffects.None;
      return false;
    }

    public override bool OnDragDrop(System.Windows.Forms.TreeNode destNode, object sender, System.Windows.Forms.DragEventArgs e)
    {
      return false;
    }

    #endregion

  }
}
