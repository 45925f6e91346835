/*
 * Runs a check over the model's queries and shows the results as a tree of groups and queries,
 * which the user can filter by status and group. StartQueryAnalyzer builds a new QueryInfoCheck
 * and refills the group combo box. Refilling the combo changes its selection, which calls
 * RescanTree; RescanTree rebuilds the nodes and keeps expanded paths open. Until the first run,
 * queryInfoCheck is null, RescanTree does nothing and the save and export buttons stay disabled.
 * Selecting a node fills the design manager's property grid, double-clicking navigates to the
 * owning tree node or report, and the toolbar saves or exports the last results.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BellaTra;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace AlfaDesign {
  /// <summary>
  /// Defines a class to display the query analyzer within the design environment.
  /// </summary>
  public class QueryAnalyzerView : UserControl, IDesignWindow, ISite, IServiceProvider {

    #region Components

    private ImageList imageList;
    private Panel workPanel;
    private AlfaDesignManager designManager;
    private AlfaObjectArray items = new AlfaObjectArray();
    private QueryInfoCheck queryInfoCheck;
    private Label label2;
    private Label label1;
    private ComboBox filter_Status;
    private ComboBox filter_Group;
    private Panel panel1;
    private Button button1;
    private Label lblTip;
    private ToolStrip toolStrip1;
    private ToolStripButton miSaveIntoDB;
    private ToolStripButton miExportToExcel;
    private Panel panel2;
    private TreeView checkTreeView;
    private CheckBox cbxIncludeRetired;
    private CheckBox cbxIncludeSql;
    private CheckBox cbxIncludeAql;
    private AlfaModelSource ms;
    private AlfaViewManager vm;
    private AlfaDesignTreeContainer treeContainer;
    protected DesignObjectInfo baseObject;
    private System.ComponentModel.IContainer components;    

    #endregion

    #region Constructors and Destructor

    /// <summary>
    /// Constructs an instance of the query analyzer view.
    /// </summary>
    public QueryAnalyzerView() {
      // This constructor leaves designManager, treeContainer, ms and vm null, so selection,
      // double-click navigation and export need the two-argument constructor.
      Init();
            FormsTr.TranslateControl(this);
        }

    /// <summary>
    /// Constructs an instance of the query analyzer view.
    /// </summary>
    /// <param name="aManager">The design manager which controls the query analyzer view</param>
    /// <param name="aTreeContainer">The tree container</param>
    public QueryAnalyzerView(AlfaDesignManager aManager, AlfaDesignTreeContainer aTreeContainer) {
      Init();
      designManager = aManager;
      treeContainer = aTreeContainer;
      // The model source and its view manager are read once, when the view is built.
      ms = AlfaRunTimeEnv.ModelSource;
      vm = AlfaRunTimeEnv.ModelSource.ViewManager;
      FormsTr.TranslateControl(this);
    }

    /// <summary>
    /// Releases all resources used by this TorlafenQueryAnalyzerView.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Properties

    public DesignObjectInfo BaseObject {
      get { return baseObject; }
      set { baseObject = value; }
    }
    #endregion

    #region UI methods
    /// <summary>
    /// Initializes the query analyzer view.
    /// </summary>
    private void Init() {
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      InitializeComponent();
      // The translated texts replace the items set by the designer, and their order must stay All,
      // Errors, Passed because CanCreateNode, CanCreateRootNode and GetRootImageIndex switch on
      // the index 0, 1 or 2.
      filter_Status.Sorted = false;
      filter_Status.Items.Clear();
      filter_Status.Items.Add(Tr.Translate("Show All"));
      filter_Status.Items.Add(Tr.Translate("Show Errors"));
      filter_Status.Items.Add(Tr.Translate("Show Passed"));
      // Selecting index 0 raises SelectedIndexChanged, so RescanTree runs here, but it returns at
      // once because no check has run yet.
      filter_Status.SelectedIndex = 0;
      lblTip.Text = Tr.Translate("Double-click to open the object associated with the query or search for it in the relevant explorer tree.");
      // Both buttons work on queryInfoCheck, so they stay disabled until StartQueryAnalyzer has
      // created it.
      miSaveIntoDB.Enabled = false;
      miExportToExcel.Enabled = false;
    }

    protected override void OnEnter(EventArgs e) {
      base.OnEnter(e);
      // The menu hooks come in pairs: SetMenu on enter, and RemoveMenu on leave or Deactivate.
      SetMenu();
      Focus();
    }

    protected override void OnLeave(EventArgs e) {
      base.OnLeave(e);
      RemoveMenu();
      return;
    }
    #endregion

    #region IDesignWindow Members

    /// <summary>
    /// Activates the design window.
    /// </summary>
    public void Activate() {
      this.Focus();
    }

    /// <summary>
    /// Deactivates this window in design.
    /// </summary>
    public void Deactivate() {
      RemoveMenu();
    }

    /// <summary>
    /// Rescans this window for changes.
    /// </summary>
    ///<param name="anObj">The object to be rescanned</param>
    public void Rescan(object anObj) {
    }

    /// <summary>
    /// Gets the caption of the view.
    /// </summary>
    /// <returns>The caption</returns>
    public string GetDocumentCaption() {
      return Tr.Translate("Query View");
    }

    /// <summary>
    /// Closes the design window.
    /// </summary>
    public void Close() {
    }

    public bool IsPageSelected(Control aCtrl) {
      // This is true only when aCtrl is a direct child of workPanel; nested controls do not count.
      if (workPanel.Controls.IndexOf(aCtrl) != -1) {
        return true;
      }
      return false;
    }
    #endregion

    #region Internal methods

    private Control FindControlByName(string aName) {
      // Controls are matched by exact, case-sensitive Name, and the first match wins; null means
      // there was no match.
      for (int i = 0; i < items.Count; i++) {
        Control ctrl = (Control)items[i];
        if (ctrl.Name == aName) {
          return ctrl;
        }
      }
      return null;
    }

    private void OnPaintLabel(object sender, PaintEventArgs e) {
      base.OnPaint(e);
      Control control = (Control)sender;
      // The rectangle is drawn at Width - 1 and Height - 1 so that its right and bottom edges fall
      // inside the control; the pen is disposed right after use.
      Pen pen = new Pen(Color.Gray);
      e.Graphics.DrawRectangle(pen, 0, 0, control.Width - 1, control.Height - 1);
      pen.Dispose();
    }

    static public Type ResourceType {
      get {
        return null;
      }
    }

    /// <summary>
    /// Gets this control as an IComponent.
    /// </summary>
    IComponent ISite.Component {
      get { return this; }
    }

    /// <summary>
    /// Gets or sets the name for this component.
    /// </summary>
    string ISite.Name {
      get {
        return Name;
      }
      set {
        Name = value;
      }
    }

    /// <summary>
    /// Gets the container for this site.
    /// </summary>
    IContainer ISite.Container {
      get { return this.Container; }
    }

    /// <summary>
    /// Gets a value indicating whether or not this component is in design mode.
    /// </summary>
    bool ISite.DesignMode {
      get { return this.DesignMode; }
    }

    /// <summary>
    /// Gets the requested service.
    /// </summary>
    /// <param name="serviceType">The type of service to get.</param>
    /// <returns>An object that implements the requested service or null if the
    /// service could not be found.</returns>
    object IServiceProvider.GetService(Type serviceType) {
      // The call is forwarded to the inherited Component.GetService.
      return this.GetService(serviceType);
    }
    #endregion

    #region Design Menu & Menu Manipulation

    /// <summary>
    /// Gets an image for a given key.
    /// </summary>
    private Image GetImage(string aKey) {
      // When the key is unknown, the first image is used instead; the result is null only when the
      // image list is empty.
      Image img = imageList.Images[aKey];
      if (img == null && imageList.Images.Count > 0) {
        img = imageList.Images[0];
      }
      return img;
    }

    /// <summary>
    /// Set menu for query analyzer view.
    /// </summary>
    private void SetMenu() {
    }

    /// <summary>
    /// Removes the menu from the menu bar.
    /// </summary>
    private void RemoveMenu() {
    }

    /// <summary>
    /// Method which enables a menu item.
    /// </summary>
    /// <param name="anItem">The menu item</param>
    private void MenuItemEnabler(ToolStripItem anItem) {
      anItem.Enabled = true;
    }

    /// <summary>
    /// Method to check and execute menu functions of the query analyzer view.
    /// </summary>
    /// <param name="sender">The sender(mrnu item)</param>
    /// <param name="arg">The event arguments</param>
    private void MenuItemExecutor(object sender, EventArgs arg) {
      // Commands are dispatched by the item's Name, and only "Refresh" triggers an action.
      string cmd = ((ToolStripItem)sender).Name;
      if (cmd == "Refresh") StartQueryAnalyzer();
    }
    #endregion

    /// <summary>
    /// Starts the query analyzer.
    /// </summary>
    public void StartQueryAnalyzer() {
      // Each run replaces the previous results with a new check object.
      queryInfoCheck = new QueryInfoCheck();
      Cursor prevCur = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      try {
        queryInfoCheck.IncludeAQL = cbxIncludeAql.Checked;
        queryInfoCheck.IncludeNative = cbxIncludeSql.Checked;
        queryInfoCheck.IncludeRetiredObjects = cbxIncludeRetired.Checked;
        queryInfoCheck.FindAllQueries();
        queryInfoCheck.Check();
      }
      finally {
        // The cursor is restored in the finally block, so it comes back even when FindAllQueries
        // or Check throws.
        Cursor.Current = prevCur;
      }
      // The selected group's text is saved before the combo is refilled, so that the same group
      // can be selected again once the new groups are listed.
      string sFilter = "";
      int iFilter = filter_Group.SelectedIndex;
      if (iFilter != -1) {
        sFilter = (string)filter_Group.SelectedItem;
      }
      filter_Group.Items.Clear();
      filter_Group.Sorted = false;
      filter_Group.Items.Add(Tr.Translate("Show All"));
      // Item i + 1 of the combo corresponds to Groups[i], with item 0 being "Show All"; RescanTree
      // relies on this offset.
      for (int i = 0; i < queryInfoCheck.Groups.Count; i++) {
        QueryInfoObject obj = queryInfoCheck.Groups[i];
        string s = obj.Caption;
        if (obj.Caption == "") {
          s = obj.Name;
        }
        filter_Group.Items.Add(s);
      }
      // Clearing the items reset the selection to -1, so both branches below change the index;
      // that raises SelectedIndexChanged, which rebuilds the tree from the new results.
      if (iFilter == -1) {
        filter_Group.SelectedIndex = 0;
      }
      else {
        // The text is matched against the new items; if that group is gone, the index stays -1 and
        // falls back to "Show All".
        filter_Group.SelectedItem = sFilter;
        if (filter_Group.SelectedIndex == -1) {
          filter_Group.SelectedIndex = 0;
        }
      }
      miSaveIntoDB.Enabled = true;
      miExportToExcel.Enabled = true;
    }

    private void RescanTree() {
      if (queryInfoCheck == null) {
        return;
      }
      checkTreeView.BeginUpdate();
      // The paths of expanded nodes are captured before the nodes are cleared and reapplied after
      // the rebuild, so the user's open branches survive a change of filter.
      AlfaStrArray expanded = GetExpandedNodes(checkTreeView);
      checkTreeView.Nodes.Clear();
      int statusIndex = filter_Status.SelectedIndex;
      int groupIndex = filter_Group.SelectedIndex;
      for (int i = 0; i < queryInfoCheck.Groups.Count; i++) {
        QueryInfoObject obj = queryInfoCheck.Groups[i];
        bool createNode = false;
        // Group index 0 shows every group; any other index shows only Groups[groupIndex - 1]. For
        // example, index 3 selects Groups[2].
        if (groupIndex == 0 || (i == groupIndex - 1)) {
          createNode = CanCreateRootNode(obj, statusIndex);
        }
        if (createNode) {
          int imageIndex = GetRootImageIndex(obj, statusIndex);
          TreeNode groupNode = new TreeNode();
          groupNode.Tag = obj;
          groupNode.Text = obj.Name;
          if (obj.Caption != "") {
            groupNode.Text = obj.Caption;
          }
          // The node's Name is set to its displayed text because ExpandPathNode finds nodes by
          // key.
          groupNode.Name = groupNode.Text;
          groupNode.SelectedImageIndex = imageIndex;
          groupNode.ImageIndex = imageIndex;
          CreateNodes(obj.QueryInfos, groupNode, statusIndex);
          checkTreeView.Nodes.Add(groupNode);
        }
      }
      ExpandNodes(checkTreeView, expanded);
      checkTreeView.EndUpdate();
    }

    private bool CanCreateRootNode(QueryInfoObject anObject, int aStatusIndex) {
      // Only the direct QueryInfos of the group are examined here, not nested ones. Any status
      // index other than 0, 1 or 2, such as -1, hides the group.
      bool retVal = false;
      switch (aStatusIndex) {
        case 0:  // Show all
          retVal = true;
          break;
        case 1:  // Show errors
          for (int i = 0; i < anObject.QueryInfos.Count; i++) {
            QueryInfo info = anObject.QueryInfos[i];
            int imageIndex = GetImageIndex(info);
            if (imageIndex == 1) {
              retVal = true;
              break;
            }
          }
          break;
        case 2:  // Show passed
          // Under "Show Passed", a group with no queries is still shown.
          if (anObject.QueryInfos.Count == 0) {
            retVal = true;
          }
          else {
            for (int i = 0; i < anObject.QueryInfos.Count; i++) {
              QueryInfo info = anObject.QueryInfos[i];
              int imageIndex = GetImageIndex(info);
              if (imageIndex == 2) {
                retVal = true;
                break;
              }
            }
          }
          break;
      }
      return retVal;
    }

    private bool CanCreateNode(int aStatusIndex, int anImageIndex) {
      // The image index from GetImageIndex decides visibility: under Errors only index 1 passes,
      // and under Passed only index 2. For example, a QueryInfo in state Error maps to 3 and
      // appears only under "Show All".
      bool retVal = false;
      switch (aStatusIndex) {
        case 0:  // Show all
          retVal = true;
          break;
        case 1:  // Show errors
          if (anImageIndex == 1) {
            retVal = true;
          }
          break;
        case 2:  // Show passed
          if (anImageIndex == 2) {
            retVal = true;
          }
          break;
      }
      return retVal;
    }

    private void CreateNodes(QueryInfoArray queryInfoArray, TreeNode aGroupNode, int aStatusIndex) {
      for (int i = 0; i < queryInfoArray.Count; i++) {
        QueryInfo info = queryInfoArray[i];
        // Deprecated entries are skipped together with all their children.
        if (info.ErrCode == QueryInfo.ErrorCodes.scDeprecated) {
          continue;
        }
        int imageIndex = GetImageIndex(info);
        bool createNode = CanCreateNode(aStatusIndex, imageIndex);
        if (createNode) {
          TreeNode tn = new TreeNode();
          tn.Tag = info;
          tn.Text = info.Name;
          if (info.Caption != "") {
            tn.Text = info.Caption;
          }
          tn.Name = tn.Text;
          tn.SelectedImageIndex = imageIndex;
          tn.ImageIndex = imageIndex;
          aGroupNode.Nodes.Add(tn);

          // Children are added only below a node that passed the filter. Under a status filter, an
          // object that does not match hides its whole subtree, even matching entries in it.
          if (info is QueryInfoObject) {
            CreateNodes(((QueryInfoObject)info).QueryInfos, tn, aStatusIndex);
          }
        }
      }
    }

    private void AddFilterToFilterGroup(string aFilter) {
      // The item is added only when that exact value is not in the list yet, so duplicates are
      // ignored.
      if (!filter_Group.Items.Contains(aFilter)) {
        filter_Group.Items.Add(aFilter);
      }
    }

    private int GetImageIndex(QueryInfo aQueryInfo) {
      // State None maps to image 2, Error maps to 3, and every other state maps to 1. These are
      // positions in imageList.
      int iconIndex = 0;
      switch (aQueryInfo.State) {
        case QueryInfo.ErrorCodes.None:
          iconIndex = 2;
          break;
        case QueryInfo.ErrorCodes.Error:
          iconIndex = 3;
          break;
        default:
          iconIndex = 1;
          break;
      }
      return iconIndex;
    }

    private int GetRootImageIndex(QueryInfo aQueryInfo, int aStatusIndex) {
      // Under a status filter, a group shows the filter's own icon (1 or 2); only "Show All" uses
      // the group's own state.
      int iconIndex = GetImageIndex(aQueryInfo);
      switch (aStatusIndex) {
        case 1:  // Show errors
          iconIndex = 1;
          break;
        case 2:  // Show passed
          iconIndex = 2;
          break;
      }
      return iconIndex;
    }

    private void checkTreeView_AfterSelect(object sender, TreeViewEventArgs e) {
      // When no node is selected, the property grid is cleared.
      if (checkTreeView.SelectedNode != null) {
        SetPropertyGridObject(checkTreeView.SelectedNode.Tag);
      }
      else {
        SetPropertyGridObject(null);
      }
    }

    private void checkTreeView_GotFocus(object sender, EventArgs e) {
      if (checkTreeView.SelectedNode != null) {
        SetPropertyGridObject(checkTreeView.SelectedNode.Tag);
      }
      else {
        SetPropertyGridObject(null);
      }
    }

    private void SetPropertyGridObject(object anObj) {
      // The grid and its caption are cleared first, so the previous selection never lingers when
      // the new object is skipped or is not a QueryInfo.
      designManager.SetGridCaption("");
      designManager.PropertyGrid.SelectedObject = null;
      designManager.PropertyGrid.Refresh();

      // A container object with an empty Query leaves the grid blank.
      if ((anObj is QueryInfoObject) && ((QueryInfoObject)anObj).Query == "") {
        return;
      }

      if (anObj is QueryInfo) {
        QueryInfo info = (QueryInfo)anObj;
        designManager.SetGridCaption(info.Caption);

        // The QueryInfo is wrapped in a descriptor bound to the grid rather than being shown
        // directly.
        QueryInfoDescriptor qiDescriptor = new QueryInfoDescriptor(designManager.PropertyGrid, info);
        designManager.PropertyGrid.SelectedObject = qiDescriptor;
      }
    }

    private void filter_Status_SelectedIndexChanged(object sender, EventArgs e) {
      RescanTree();
    }

    private void filter_Group_SelectedIndexChanged(object sender, EventArgs e) {
      RescanTree();
    }

    private void OnMoseDoubleClick(object sender, EventArgs e) {
      bool isTreeObject = false;
      bool isReportObject = false;
      AlfaReference report = AlfaReference.Empty;
      string treeName = "";
      AlfaStrArray nodePath = null;

      TreeNode node = this.checkTreeView.SelectedNode;
      if (node != null) {
        if (node.Tag != null) {
          // QueryInfoObject is tested before QueryInfo, so the container case takes precedence.
          if (node.Tag is QueryInfoObject) {
            QueryInfoObject obj = (QueryInfoObject)node.Tag;
            if (obj.Owner == null) {
              return;
            }
            // An owner that is an AlfaReference is treated as a report; any other owner leads to
            // navigation in the explorer tree.
            if (obj.Owner is AlfaReference) {
              report = (AlfaReference)obj.Owner;
              isReportObject = true;
            }
            else {
              treeName = GetTreeName(obj);
              isTreeObject = true;
              nodePath = GetNodePath(obj);
            }
          }
          else if (node.Tag is QueryInfo) {
            QueryInfo obj = (QueryInfo)node.Tag;
            if (obj.Owner != null && obj.Owner is AlfaReference) {
              report = (AlfaReference)obj.Owner;
              isReportObject = true;
            }
            else {
              // A plain query without a report owner navigates by way of its parent object, which
              // must have an Owner.
              QueryInfoObject parentObj = obj.Parent;
              if (parentObj.Owner == null) {
                return;
              }
              treeName = GetTreeName(parentObj);
              isTreeObject = true;
              nodePath = GetNodePath(parentObj);
            }
          }
        }
      }

      if (isTreeObject) {
        // Navigation needs both a tree name and a non-empty path; otherwise the double-click does
        // nothing.
        if (treeName != "" && nodePath != null && nodePath.Count > 0) {
          treeContainer.NavigateTreeNode(treeName, nodePath);
        }
      }
      else if (isReportObject) {
        if (!report.IsEmpty) {
          // The report's class decides which content area to open, and an empty area is reported
          // to the user as an error.
          string className = ms.Context.GetClassName(report);
          string area =ms.Solution.GetClassContentArea(className);
          if (area == "") {
            AlfaGui.ShowError(Tr.Translate("No object views have been defined for this object."));
            return;
          }
          AlfaGui.ShowInfo("ObjectView:" + area);
        }
      }
    }

    private string GetTreeName(QueryInfoObject anObject) {
      string retVal = "";
      QueryInfoTreeObject tn = GetTreeObject(anObject);
      if (tn != null) {
        retVal = tn.TreeName;
      }
      return retVal;
    }

    private QueryInfoTreeObject GetTreeObject(QueryInfoObject anObject) {
      QueryInfoTreeObject retVal = null;
      // This walks up the Parent chain to the nearest QueryInfoTreeObject, including anObject
      // itself, and returns null if there is none.
      while (anObject != null) {
        if (anObject is QueryInfoTreeObject) {
          retVal = (QueryInfoTreeObject)anObject;
          break;
        }
        anObject = (QueryInfoObject)anObject.Parent;
      }
      return retVal;
    }

    private AlfaStrArray GetNodePath(QueryInfoObject anObject) {
      AlfaStrArray arr = new AlfaStrArray();
      QueryInfoTreeObject tn = GetTreeObject(anObject);
      if (tn != null) {
        // A stored NodePath on the tree object takes precedence and is copied into the result.
        if (tn.NodePath.Count > 0) {
          arr.Set(tn.NodePath);
          return arr;
        }
      }
      // Otherwise, names are collected from anObject upward, keeping only objects with
      // IncludeInPath, so the list runs from leaf to root. For example, C (included) under B
      // (excluded) under A (included) gives [C, A].
      while (anObject != null) {
        if (anObject.IncludeInPath) {
          arr.Add(anObject.Name);
        }
        anObject = (QueryInfoObject)anObject.Parent;
      }
      return arr;
    }

    private void OnRefreshClick(object sender, EventArgs e) {
      StartQueryAnalyzer();
    }

    private AlfaStrArray GetExpandedNodes(TreeView aTree) {
      // The separator is set on the tree itself, so FullPath joins node texts with it and
      // ExpandNodes can split on the same string. The 1000 is only an initial capacity.
      AlfaStrArray expanded = new AlfaStrArray(1000);
      aTree.PathSeparator = "{||}";
      TreeNodeCollection Nodes = aTree.Nodes;
      for (int i = 0; i < Nodes.Count; i++) {
        TreeNode node = Nodes[i];
        GetExpandedNodes(node, expanded);
      }
      // Sorting puts a parent's path before its children's paths, because a prefix sorts first.
      expanded.Sort();
      return expanded;
    }

    private void GetExpandedNodes(TreeNode aNode, AlfaStrArray expanded) {
      // Every expanded node is recorded, even one under a collapsed parent, and the recursion
      // visits all descendants.
      if (aNode.IsExpanded) {
        expanded.Add(aNode.FullPath);
      }
      TreeNodeCollection Nodes = aNode.Nodes;
      for (int i = 0; i < Nodes.Count; i++) {
        TreeNode node = Nodes[i];
        GetExpandedNodes(node, expanded);
      }
    }

    private void ExpandNodes(TreeView aTree, AlfaStrArray expanded) {
      for (int i = 0; i < expanded.Count; i++) {
        string s = expanded[i];
        AlfaStrArray path = new AlfaStrArray();
        // Each stored path is split back into node texts. For example, "G{||}Q" becomes [G, Q].
        path.Set(s, "{||}");
        if (path.Count > 0) {
          TreeNodeCollection rootTreeNodeCollection = aTree.Nodes;
          ExpandPathNode(rootTreeNodeCollection, path, 0);
        }
      }
    }

    private void ExpandPathNode(TreeNodeCollection nodes, AlfaStrArray path, int aLevel) {
      if (aLevel >= path.Count) {
        return;
      }
      string nodeName = (string)path[aLevel];
      // IndexOfKey looks up the node's Name, which RescanTree set to the text; the lookup ignores
      // case. If a node was filtered out, the walk simply stops.
      int idx = nodes.IndexOfKey(nodeName);
      if (idx == -1) {
        return;
      }
      TreeNode node = nodes[idx];
      // Only the last node in the path is expanded; its ancestors are just walked through. For [G,
      // Q], level 0 finds G and level 1 expands Q.
      if (aLevel == (path.Count - 1)) {
        node.Expand();
      }
      if (aLevel < (path.Count - 1)) {
        ExpandPathNode(node.Nodes, path, ++aLevel);
      }
    }

    private void OnSaveToDatabase(object sender, EventArgs e) {
      try {
        // This handler assumes a finished run, which the disabled button enforces until
        // StartQueryAnalyzer has run.
        this.Cursor = Cursors.WaitCursor;
        queryInfoCheck.SaveIntoDatabase();
        this.Cursor = Cursors.Default;
        AlfaGui.ShowInfo(string.Format(Tr.Translate("The query table {0} has been successfully created"), "ALFA_QUERY_CHECK"));
      }
      catch (Exception ex) {
        // The cursor is reset on failure as well, and the exception is shown instead of being
        // rethrown.
        this.Cursor = Cursors.Default;
        AlfaGui.ShowError(this, ex);
      }
    }

    private void OnExportToExcel(object sender, EventArgs e) {
      try {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.Filter = Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx|" + Tr.Translate("Excel files") + " (*.xls)|*.xls";
        dlg.RestoreDirectory = true;
        // The default file name combines the model alias with a fixed suffix, and the filter
        // offers .xlsx first.
        dlg.FileName = ms.Alias.Name + "_AllQueries.xlsx";

        DialogResult res = dlg.ShowDialog();
        dlg.Dispose();
        // Cancelling the dialog returns without exporting and without changing the cursor.
        if (res != DialogResult.OK) {
          return;
        }
        this.Cursor = Cursors.WaitCursor;
        queryInfoCheck.ExportToExcel(dlg.FileName);
        this.Cursor = Cursors.Default;
        AlfaGui.ShowInfo(string.Format(Tr.Translate("The query table has been exported into the file {0}"), dlg.FileName));
      }
      catch (Exception ex) {
        this.Cursor = Cursors.Default;
        AlfaGui.ShowError(this, ex);
      }
    }    

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryAnalyzerView));
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.workPanel = new System.Windows.Forms.Panel();
      this.panel2 = new System.Windows.Forms.Panel();
      this.checkTreeView = new System.Windows.Forms.TreeView();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.miSaveIntoDB = new System.Windows.Forms.ToolStripButton();
      this.miExportToExcel = new System.Windows.Forms.ToolStripButton();
      this.panel1 = new System.Windows.Forms.Panel();
      this.cbxIncludeRetired = new System.Windows.Forms.CheckBox();
      this.cbxIncludeSql = new System.Windows.Forms.CheckBox();
      this.cbxIncludeAql = new System.Windows.Forms.CheckBox();
      this.lblTip = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.filter_Group = new System.Windows.Forms.ComboBox();
      this.filter_Status = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.workPanel.SuspendLayout();
      this.panel2.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // imageList
      // 
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Magenta;
      this.imageList.Images.SetKeyName(0, "Refesh");
      this.imageList.Images.SetKeyName(1, "red3.gif");
      this.imageList.Images.SetKeyName(2, "checkmark-green5.gif");
      this.imageList.Images.SetKeyName(3, "unknown.gif");
      // 
      // workPanel
      // 
      this.workPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
      this.workPanel.Controls.Add(this.panel2);
      this.workPanel.Controls.Add(this.toolStrip1);
      this.workPanel.Controls.Add(this.panel1);
      this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.workPanel.Location = new System.Drawing.Point(0, 0);
      this.workPanel.Name = "workPanel";
      this.workPanel.Size = new System.Drawing.Size(758, 600);
      this.workPanel.TabIndex = 7;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.checkTreeView);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel2.Location = new System.Drawing.Point(0, 115);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(758, 485);
      this.panel2.TabIndex = 5;
      // 
      // checkTreeView
      // 
      this.checkTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.checkTreeView.HideSelection = false;
      this.checkTreeView.ImageIndex = 0;
      this.checkTreeView.ImageList = this.imageList;
      this.checkTreeView.Location = new System.Drawing.Point(0, 0);
      this.checkTreeView.Name = "checkTreeView";
      this.checkTreeView.SelectedImageIndex = 0;
      this.checkTreeView.Size = new System.Drawing.Size(758, 485);
      this.checkTreeView.TabIndex = 0;
      this.checkTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.checkTreeView_AfterSelect);
      this.checkTreeView.DoubleClick += new System.EventHandler(this.OnMoseDoubleClick);
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSaveIntoDB,
            this.miExportToExcel});
      this.toolStrip1.Location = new System.Drawing.Point(0, 90);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(758, 25);
      this.toolStrip1.TabIndex = 4;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // miSaveIntoDB
      // 
      this.miSaveIntoDB.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.miSaveIntoDB.Image = ((System.Drawing.Image)(resources.GetObject("miSaveIntoDB.Image")));
      this.miSaveIntoDB.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.miSaveIntoDB.Name = "miSaveIntoDB";
      this.miSaveIntoDB.Size = new System.Drawing.Size(23, 22);
      this.miSaveIntoDB.Text = "Save to Database";
      this.miSaveIntoDB.Click += new System.EventHandler(this.OnSaveToDatabase);
      // 
      // miExportToExcel
      // 
      this.miExportToExcel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.miExportToExcel.Image = ((System.Drawing.Image)(resources.GetObject("miExportToExcel.Image")));
      this.miExportToExcel.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.miExportToExcel.Name = "miExportToExcel";
      this.miExportToExcel.Size = new System.Drawing.Size(23, 22);
      this.miExportToExcel.Text = "Export as Excel...";
      this.miExportToExcel.Click += new System.EventHandler(this.OnExportToExcel);
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.SystemColors.Window;
      this.panel1.Controls.Add(this.cbxIncludeRetired);
      this.panel1.Controls.Add(this.cbxIncludeSql);
      this.panel1.Controls.Add(this.cbxIncludeAql);
      this.panel1.Controls.Add(this.lblTip);
      this.panel1.Controls.Add(this.button1);
      this.panel1.Controls.Add(this.filter_Group);
      this.panel1.Controls.Add(this.filter_Status);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(758, 90);
      this.panel1.TabIndex = 3;
      // 
      // cbxIncludeRetired
      // 
      this.cbxIncludeRetired.AutoSize = true;
      this.cbxIncludeRetired.Location = new System.Drawing.Point(571, 12);
      this.cbxIncludeRetired.Name = "cbxIncludeRetired";
      this.cbxIncludeRetired.Size = new System.Drawing.Size(138, 17);
      this.cbxIncludeRetired.TabIndex = 8;
      this.cbxIncludeRetired.Text = "Include Retired Reports";
      this.cbxIncludeRetired.UseVisualStyleBackColor = true;
      // 
      // cbxIncludeSql
      // 
      this.cbxIncludeSql.AutoSize = true;
      this.cbxIncludeSql.Checked = true;
      this.cbxIncludeSql.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbxIncludeSql.Location = new System.Drawing.Point(326, 37);
      this.cbxIncludeSql.Name = "cbxIncludeSql";
      this.cbxIncludeSql.Size = new System.Drawing.Size(152, 17);
      this.cbxIncludeSql.TabIndex = 7;
      this.cbxIncludeSql.Text = "Include Native SQL Queries";
      this.cbxIncludeSql.UseVisualStyleBackColor = true;
      // 
      // cbxIncludeAql
      // 
      this.cbxIncludeAql.AutoSize = true;
      this.cbxIncludeAql.Checked = true;
      this.cbxIncludeAql.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbxIncludeAql.Location = new System.Drawing.Point(326, 10);
      this.cbxIncludeAql.Name = "cbxIncludeAql";
      this.cbxIncludeAql.Size = new System.Drawing.Size(136, 17);
      this.cbxIncludeAql.TabIndex = 6;
      this.cbxIncludeAql.Text = "Include Briritor Queries";
      this.cbxIncludeAql.UseVisualStyleBackColor = true;
      // 
      // lblTip
      // 
      this.lblTip.AutoSize = true;
      this.lblTip.Location = new System.Drawing.Point(13, 65);
      this.lblTip.Name = "lblTip";
      this.lblTip.Size = new System.Drawing.Size(502, 13);
      this.lblTip.TabIndex = 5;
      this.lblTip.Text = "Use double-click to open the object associated with the query or search for it in" +
    " the relevant explorer tree.";
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(571, 38);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(119, 23);
      this.button1.TabIndex = 4;
      this.button1.Text = "Refresh";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.OnRefreshClick);
      // 
      // filter_Group
      // 
      this.filter_Group.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.filter_Group.FormattingEnabled = true;
      this.filter_Group.Location = new System.Drawing.Point(86, 35);
      this.filter_Group.Name = "filter_Group";
      this.filter_Group.Size = new System.Drawing.Size(221, 21);
      this.filter_Group.TabIndex = 1;
      this.filter_Group.SelectedIndexChanged += new System.EventHandler(this.filter_Group_SelectedIndexChanged);
      // 
      // filter_Status
      // 
      this.filter_Status.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.filter_Status.FormattingEnabled = true;
      this.filter_Status.Items.AddRange(new object[] {
            "Show All",
            "Show Errors",
            "Show Passed"});
      this.filter_Status.Location = new System.Drawing.Point(86, 8);
      this.filter_Status.Name = "filter_Status";
      this.filter_Status.Size = new System.Drawing.Size(221, 21);
      this.filter_Status.TabIndex = 0;
      this.filter_Status.SelectedIndexChanged += new System.EventHandler(this.filter_Status_SelectedIndexChanged);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(5, 38);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(36, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Group";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(4, 11);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(37, 13);
      this.label1.TabIndex = 2;
      this.label1.Text = "Status";
      // 
      // QueryAnalyzerView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.workPanel);
      this.MinimumSize = new System.Drawing.Size(10, 10);
      this.Name = "QueryAnalyzerView";
      this.Size = new System.Drawing.Size(758, 600);
      this.workPanel.ResumeLayout(false);
      this.workPanel.PerformLayout();
      this.panel2.ResumeLayout(false);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
