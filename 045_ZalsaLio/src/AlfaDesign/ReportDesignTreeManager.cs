using System;
using System.Windows.Forms;

using BellaTra;

using PrideRen;
using ZendeLin;

using QuanoLix;
using AlfaCore;


namespace AlfaDesign
{
  /// <summary>
  /// Designer tree of the reports: the report folders and reports of the report manager in
  /// their hierarchy, each report with its view, its secondary views and, when the tree allows
  /// publications, a "Publications" folder with the publications it is attached to.
  /// </summary>
  public class ReportDesignTreeManager : DesignTreeManager
  {
    #region Members

    /// <summary>The "Reports" node; the root folders and reports hang below it.</summary>
    private TreeNode repRoot = null;
    private readonly bool bAllowPublications;
    /// <summary>Tag of the "Publications" folder under a report.</summary>
    private readonly string publicationFolderNodeTag = "PUBLICATION_FOLDER_NODE";
    private AlfaDbRestrictedUserArray dbUsers = new AlfaDbRestrictedUserArray();

    #endregion Members

    #region Init/Clean

    public ReportDesignTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree, bool bAllowPublications)
      : base(aMS, aTree)
    {
      this.bAllowPublications = bAllowPublications;
    }
    #endregion Init/Clean

    private AlfaReportManager ReportMan { get { return ms.ReportManager; } }

    #region Model
    public override void SaveMetaModel()
    {
      ReportMan.SaveIntoDatabase();
    }
    #endregion Model

    #region Design
    /// <summary>
    /// Rebuilds the whole tree from the report manager; folders before reports, each sorted, and
    /// only the visible ones. Without a selection given, the current node's Tag is selected again.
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
        // The report descriptor offers the database users, so they are read with the tree.
        dbUsers = AlfaDbExtManager.ReadDbUsersFromDatabase(ms);
        this.Nodes.Clear();
        repRoot = this.Nodes.Add(Tr.Translate("Reports"));
        repRoot.Tag = "Reports";
        repRoot.ImageKey = GROUP;
        repRoot.SelectedImageKey = GROUP;

        AlfaReportFolderArray folders = new AlfaReportFolderArray();
        ReportMan.GetRootFolders(folders);
        AlfaReportArray reports = new AlfaReportArray();
        ReportMan.GetRootReports(reports);
        folders.SortRecursive();
        reports.Sort();
        foreach (AlfaReportFolder folder in folders)
          if (folder.Visibility == Visibility.Visible)
            CreateReportFolderNode(repRoot, folder, aSelObj);
        foreach (AlfaReport report in reports)
          if (report.Visibility == Visibility.Visible)
            CreateReportNode(repRoot, report, aSelObj);
        repRoot.Expand();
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

    private TreeNode CreateReportFolderNode(TreeNode aParent, AlfaReportFolder aFolder, object aSelObj)
    {
      TreeNode node = aParent.Nodes.Add(aFolder.Name);
      node.Tag = aFolder;
      SetNodeImage(node);
      if (aFolder == aSelObj)
        SelectedNode = node;
      foreach (AlfaReportFolder folder in aFolder.Folders)
        if (folder.Visibility == Visibility.Visible)
          CreateReportFolderNode(node, folder, aSelObj);
      foreach (AlfaReport report in aFolder.Reports)
        if (report.Visibility == Visibility.Visible)
          CreateReportNode(node, report, aSelObj);
      return node;
    }

    /// <summary>The report's node with its view, secondary views and publications below it.</summary>
    public TreeNode CreateReportNode(TreeNode aParent, AlfaReport aReport, object aSelObj)
    {
      TreeNode node = aParent.Nodes.Add(aReport.Name);
      node.Tag = aReport;
      if (aReport == aSelObj)
        SelectedNode = node;
      BuildReportNode(node, aSelObj);
      return node;
    }

    private void BuildReportNode(TreeNode aNode, object aSelObj)
    {
      aNode.Nodes.Clear();
      AlfaReport report = (AlfaReport)aNode.Tag;
      SetNodeImage(aNode);
      if (report.ViewDef != null)
      {
        TreeNode viewNode = aNode.Nodes.Add(report.ViewDef.Name);
        viewNode.Tag = report.ViewDef;
        viewNode.ImageKey = "View";
        viewNode.SelectedImageKey = "View";
        if (report.ViewDef == aSelObj)
          SelectedNode = viewNode;
      }
      foreach (SecondaryViewDef def in report.SecondaryViews)
      {
        TreeNode secNode = aNode.Nodes.Add(def.Name);
        secNode.Tag = def;
        secNode.ImageKey = "SecondaryView";
        secNode.SelectedImageKey = "SecondaryView";
        if (def == aSelObj)
          SelectedNode = secNode;
      }
      BuildPublicationSubNodes(aNode);
    }

    /// <summary>
    /// The "Publications" folder of a report, with a node for each attached publication the
    /// publication manager knows; no folder for a report without publications.
    /// </summary>
    private void BuildPublicationSubNodes(TreeNode aReportNode)
    {
      if (!bAllowPublications)
        return;
      AlfaReport report = (AlfaReport)aReportNode.Tag;
      TreeNode folderNode = null;
      foreach (TreeNode n in aReportNode.Nodes)
      {
        if (publicationFolderNodeTag.Equals(n.Tag))
        {
          folderNode = n;
          break;
        }
      }
      if (report.PublicationDefs.Count == 0)
      {
        folderNode?.Remove();
        return;
      }
      if (folderNode == null)
      {
        folderNode = aReportNode.Nodes.Add(Tr.Translate("Publications"));
        folderNode.Tag = publicationFolderNodeTag;
        folderNode.ImageKey = "Folder_Closed";
        folderNode.SelectedImageKey = "Folder_Open";
      }
      folderNode.Nodes.Clear();
      foreach (string pubName in report.PublicationDefs)
      {
        AlfaPublicationDef pd = ms.PublicationManager.Publications.FindByName(pubName);
        if (pd == null)
          continue;
        TreeNode node = folderNode.Nodes.Add(pubName);
        node.Tag = pd;
        node.ImageKey = GetPublicationStateNodeImageKey(pd.State);
        node.SelectedImageKey = node.ImageKey;
      }
    }

    private static string GetPublicationStateNodeImageKey(AlfaReport.States aState)
    {
      return "PublicationDef" + GetStateImageName(aState);
    }

    /// <summary>
    /// The state as the image list names it ("Plan", "Active", "Retired"); named by a switch, as
    /// the states' ToString() may give another name of the same value.
    /// </summary>
    private static string GetStateImageName(AlfaReport.States aState)
    {
      switch (aState)
      {
        case AlfaReport.States.Active:
          return "Active";
        case AlfaReport.States.Retired:
          return "Retired";
        default:
          return "Plan";
      }
    }

    /// <summary>
    /// A report's icon tells its state and accessibility ("ReportPlan_private"), a folder's its
    /// accessibility ("ReportFolder_protected"; "ReportFolder" when public).
    /// </summary>
    private void SetNodeImage(TreeNode aNode)
    {
      if (aNode.Tag is AlfaReport rep)
        aNode.ImageKey = "Report" + GetStateImageName(rep.State) + "_" + rep.Accessibility.ToString().ToLower();
      else if (aNode.Tag is AlfaReportFolder folder)
        aNode.ImageKey = folder.Accessibility == AlfaAccessibility.Public ? "ReportFolder" : "ReportFolder_" + folder.Accessibility.ToString().ToLower();
      else
        return;
      aNode.SelectedImageKey = aNode.ImageKey;
      SetRepositoryNodeImage(aNode);
    }

    /// <summary>
    /// After a publication was renamed or changed its state: the nodes that show it take its
    /// name (when renamed) and the image of its state.
    /// </summary>
    public void UpdatePublicationTreeNodes(AlfaPublicationDef aPubDef, bool bRenamed, string anImageKey)
    {
      UpdatePublicationTreeNodes(this.Nodes, aPubDef, bRenamed, anImageKey);
    }

    private void UpdatePublicationTreeNodes(TreeNodeCollection aNodes, AlfaPublicationDef aPubDef, bool bRenamed, string anImageKey)
    {
      foreach (TreeNode n in aNodes)
      {
        if (n.Tag == aPubDef)
        {
          if (bRenamed)
            n.Text = aPubDef.Name;
          n.ImageKey = anImageKey;
          n.SelectedImageKey = anImageKey;
        }
        UpdatePublicationTreeNodes(n.Nodes, aPubDef, bRenamed, anImageKey);
      }
    }

    /// <summary>The report a node belongs to (the node's own or that of an ancestor), or null.</summary>
    private static AlfaReport GetReportFromNode(TreeNode aNode)
    {
      for (TreeNode n = aNode; n != null; n = n.Parent)
        if (n.Tag is AlfaReport rep)
          return rep;
      return null;
    }

    /// <summary>Views are owned by the report of the selected node; other definitions by none.</summary>
    public object GetEmbeddedObjectOwner(IDefAttributes aDef)
    {
      return aDef is AlfaViewDef ? GetReportFromNode(SelectedNode) : null;
    }
    #endregion Design

    #region AlfaPropertyGrid
    public override void SetPropertyGridObject(TreeNode aNode)
    {
      if (propGrid == null || aNode == null)
        return;

      propGrid.SelectedObject = null;
      AlfaObjDescriptor descr = null;
      if (aNode.Tag is AlfaReportFolder folder)
        descr = new AlfaReportFolderDesignDescriptor(propGrid, folder, ReportMan);
      else if (aNode.Tag is AlfaReport report)
        descr = new AlfaReportDesignDescriptor(propGrid, report, ReportMan, dbUsers);
      else if (aNode.Tag is SecondaryViewDef secDef)
      {
        AlfaReport owner = GetReportFromNode(aNode);
        descr = new SecondaryViewDefDescriptor(propGrid, secDef, owner, owner.State == AlfaReport.States.Plan);
      }

      if (descr != null)
      {
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
        descr.OnMethodChangeEvent += OnNodeChanged;
      }
    }

    /// <summary>
    /// Brings the tree in line with a property edit: a renamed report or folder is renamed where it
    /// is used (the node text still holds the old name), a report's sub-nodes and images follow.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      TreeNode node = SelectedNode;
      if (node == null)
        return;

      if (node.Tag is IIxviDexInfo techSupport)
        techSupport.TechInfo.ChangeTechInfo();

      if (node.Tag is AlfaReportBase def && !def.Name.Equals(node.Text))
      {
        string oldName = node.Text;
        if (def is AlfaReport)
          ReportMan.RenameReportUsedInOtherReports(oldName, def.Name);
        tree.RenameObject(def, oldName);
        node.Text = def.Name;
        // Folders are linked to their children by name.
        if (def is AlfaReportFolder)
          ReportMan.RescanParentNamesByHierarchy();
      }

      if (node.Tag is AlfaReportFolder folder)
      {
        SetNodeImage(node);
        SetChanges(folder);
      }
      else if (node.Tag is AlfaReport report)
      {
        BuildReportNode(node, report);
        SetChanges(report);
      }
      else if (node.Tag is SecondaryViewDef secDef)
      {
        node.Text = secDef.Name;
        SetChanges(GetReportFromNode(node));
      }
    }

    public override bool IsManagerObject(TreeNode aNode)
    {
      if (aNode == null)
        return false;
      return aNode == repRoot || aNode.Tag is AlfaReportFolder || GetReportFromNode(aNode) != null;
    }
    #endregion AlfaPropertyGrid

    #region Context Menu
    public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
      if (aNode == null)
        return;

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
      if (aNode == repRoot || aNode.Tag is AlfaReportFolder)
      {
        cMenu.Add(Tr.Translate("New Report Folder"), CmNewReportFolder);
        cMenu.Add(Tr.Translate("New Report"), CmNewReport);
        cMenu.AddSeparator();
      }
    }

    /// <summary>
    /// Reports and folders: always in design mode, otherwise when public; a report only while it
    /// is not active.
    /// </summary>
    public override bool CanCreateDeleteEntry(TreeNode aNode)
    {
      if (aNode.Tag is AlfaReport report)
        return IsDesignMode || (report.Accessibility == AlfaAccessibility.Public && report.State != AlfaReport.States.Active);
      if (aNode.Tag is AlfaReportFolder folder)
        return IsDesignMode || folder.Accessibility == AlfaAccessibility.Public;
      return false;
    }

    /// <summary>A new report under a unique name, public in design light mode.</summary>
    public AlfaReport CreateReport(string aNamePrefix)
    {
      AlfaReport report = new AlfaReport(ReportMan.GetUniqueReportName(aNamePrefix));
      if (IsDesignLightMode)
        report.Accessibility = AlfaAccessibility.Public;
      ReportMan.AddReport(report);
      SetChanges(report);
      return report;
    }

    private void CmNewReport(AlfaUniEntry anEntry)
    {
      TreeNode parent = SelectedNode ?? repRoot;
      AlfaReport report = CreateReport("Report");
      ReportMan.ChangeParent(report, parent.Tag as AlfaReportFolder);
      CreateReportNode(parent, report, report);
    }

    private void CmNewReportFolder(AlfaUniEntry anEntry)
    {
      TreeNode parent = SelectedNode ?? repRoot;
      AlfaReportFolder folder = new AlfaReportFolder(ReportMan.GetUniqueFolderName("ReportFolder"));
      if (IsDesignLightMode)
        folder.Accessibility = AlfaAccessibility.Public;
      ReportMan.AddFolder(folder);
      ReportMan.ChangeParent(folder, parent.Tag as AlfaReportFolder);
      SetChanges(folder);
      CreateReportFolderNode(parent, folder, folder);
    }

    /// <summary>
    /// Removes the selected report, or the folder with everything in it; the stored rows go with
    /// the next save.
    /// </summary>
    internal void CmDelete(AlfaUniEntry anEntry)
    {
      TreeNode aNode = SelectedNode;
      if (aNode == null || !tree.OnDeleteObjectConfirmation(aNode.Tag as IDefAttributes))
        return;

      if (aNode.Tag is AlfaReport report)
        ReportMan.RemoveReport(report);
      else if (aNode.Tag is AlfaReportFolder folder)
      {
        AlfaReportArray reports = new AlfaReportArray();
        folder.GetAllReports(reports);
        foreach (AlfaReport r in reports)
          ReportMan.RemoveReport(r);
        // The folder itself is among its folders.
        AlfaReportFolderArray folders = new AlfaReportFolderArray();
        folder.GetAllFolders(folders);
        foreach (AlfaReportFolder f in folders)
          ReportMan.RemoveFolder(f);
      }
      else
        return;

      SelectedNode = aNode.Parent;
      aNode.Remove();
      SetChanges(aNode.Tag);
    }
    #endregion Context Menu
  }
}
