/*
 * Runs a modal dialog that edits an affected-architecture report definition stored as XML inside
 * one presentation control of the report's view. On load it finds that control, reads its XML into
 * an AffectedArchReportDef and mirrors the definition as a tree: a "Rows" query group, then color,
 * indicator and connection rules. Selecting a node shows a matching descriptor in the property
 * grid, and edits there feed back into node captions or a rebuild. A right-click menu adds,
 * copies, pastes and deletes items by changing the model collection first and the tree second.
 * Closing with OK serializes the edited definition back into the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using QuanoLix;
using AlfaCore;
using AlfaDesign;
using PrideRen;
using BellaTra;

using ITPlanSolution;

namespace ITPlanDesign
{
  /// <summary>
  /// Dialog form; the report model lives in the report field, and each tree node's Tag holds the
  /// model object that node shows.
  /// </summary>
  public class AffectedArchReportDesigner : ReportDesignerBase
  {
    /// <summary>
    /// Working copy of the definition read from the control's XML; stays null if no suitable
    /// control exists, in which case the tree is never built and nothing is written back.
    /// </summary>
    private AffectedArchReportDef report;
    /// <summary>
    /// Maps an indicator type reference to "EvaluationName/IndicatorName", filled by
    /// CreateIndicatorHash.
    /// </summary>
    Hashtable indTypeHash = new Hashtable();
    /// <summary>
    /// Maps an evaluation type name to the AlfaStrArray of indicator type names under it; handed to
    /// the indicator rule descriptor.
    /// </summary>
    Hashtable evTypeHash = new Hashtable();

    /// <summary>
    /// Container that owns designer-created components such as the image list, disposed in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.TreeView treeView;
    private System.Windows.Forms.ImageList imageList;
    private AlfaPropertyGrid propGrid;
    private Panel btnPanel;
    private AlfaButtonControl btnCancel;
    private AlfaButtonControl btnOk;
    private Panel rightPanel;
    private Panel objectCaptionPanel;
    private Label captionLabel;
    
    /// <summary>
    /// Parameterless constructor for the forms designer; it builds the controls but has no model
    /// source or report.
    /// </summary>
    public AffectedArchReportDesigner()
    {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    /// <summary>
    /// Constructor used by Start; the base receives the model source and report, and InitBase is
    /// called after InitializeComponent so the grid and caption label already exist.
    /// </summary>
    public AffectedArchReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
      :base(aMS, aReport)
    {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    /// <summary>
    /// Opens the designer for a report and returns false only when the dialog ends with Cancel; any
    /// other result, including OK, returns true.
    /// </summary>
    static public bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
    {
      // Only an exactly empty View string is rejected here.
      if (aReport.View == "")
      {
        throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
      }
      AffectedArchReportDesigner dlg = new AffectedArchReportDesigner(ms, aReport);
      DialogResult res = dlg.ShowDialog(aParent);
      // The form is disposed as soon as the modal loop ends, so OnClosing must already have copied
      // the edited XML back into the control.
      dlg.Dispose();
      if (res == DialogResult.Cancel)
      {
        return false;
      }
      return true;
    }

    #region Event Handling
    /// <summary>
    /// Load handler: builds the indicator lookup tables, makes sure a view exists, then picks the
    /// first "Presentation" control whose SubType is "AffinityMatrix" or "DataSet" as the one to
    /// edit.
    /// </summary>
    void OnLoad(object sender, System.EventArgs e)
    {
      CreateIndicatorHash();
      AlfaViewDef viewDef = alfaReport.ViewDef;
      if (viewDef == null)
      {
				// If the report has no view definition yet, a custom report view is created for it
				// so there are controls to search.
				viewDef = alfaReport.CreateCustomReportView(ms);
      }

      AlfaControlDefArray allCtrl = viewDef.GetAllControls();
      // Controls are searched in GetAllControls order and the loop breaks on the first match, so
      // with several matching controls only the first one is edited.
      for (int i = 0; i < allCtrl.Count; i++)
      {
        AlfaControlDef ctrl = allCtrl[i];
        if (ctrl.Type.Equals("Presentation"))
        {
          if (ctrl.SubType.Equals("AffinityMatrix") ||
            ctrl.SubType.Equals("DataSet"))
          {
            controlDef = ctrl;
            break;
          }
        }
      }
      if (controlDef != null)
      {
        report = new AffectedArchReportDef(ms);
        // The report name is copied from the report after reading, so the root caption follows the
        // report rather than the stored XML.
        report.ReadXml(controlDef.XmlDef);
        report.Name = alfaReport.Name;
        RescanTree(null);
      }
    }


    /// <summary>
    /// Reads every indicator type joined to its evaluation type and fills both lookup tables in one
    /// pass; for evaluation "Risk" and indicator "Cost" the indicator reference maps to "Risk/Cost"
    /// and "Cost" is added through Adjoin to the list under "Risk".
    /// </summary>
    void CreateIndicatorHash()
    {
      AlfaSql sql =
        new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
      sql.Join =
        "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
      AlfaDataSet set = ms.GetDataSet(sql);
      int iEv = set.GetColIndex("EvaluationType.Name");
      int iInd = set.GetColIndex("IndicatorType.Name");
      for (int i = 0; i < set.Count; i++)
      {
         AlfaReference rInd = set[i].Reference;
         string sEv = set[i].GetString(iEv, false);
         string sInd = set[i].GetString(iInd, false);
         string ev_ind = sEv + "/" + sInd;
         indTypeHash[rInd] = ev_ind;
         // The per-evaluation list is created lazily the first time an evaluation name is seen,
         // then reused for later rows with the same name.
         AlfaStrArray names = (AlfaStrArray)evTypeHash[sEv];
         if(names == null)
         {
           names = new AlfaStrArray();
           evTypeHash[sEv] = names;
         }
         names.Adjoin(sInd);
      }

    }
    
    /// <summary>
    /// Writes the definition back only when the dialog closed with OK and both the control and
    /// report exist; the control's SubType is replaced with the report's RenderType.
    /// </summary>
    void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      if (DialogResult == DialogResult.OK &&
        controlDef != null && report != null)
      {
        controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
        controlDef.SubType = report.RenderType;
     }
    }
    #endregion
    
    #region TreeView

    /// <summary>
    /// A collection of all nodes in the TreeView.
    /// </summary>
    public TreeNodeCollection Nodes
    {
      get
      {
        return treeView.Nodes;
      }
    }

    /// <summary>
    /// Selected tree node; assigning it selects the node in the TreeView.
    /// </summary>
    protected TreeNode SelectedNode
    {
      get
      {
        return treeView.SelectedNode;
      }
      set
      {
        treeView.SelectedNode = value;
      }
    }

    /// <summary>
    /// BeginUpdate and EndUpdate bracket batches of node changes so the tree does not repaint after
    /// every insert.
    /// </summary>
    protected void BeginUpdate()
    {
      treeView.BeginUpdate();
    }

    protected void EndUpdate()
    {
      treeView.EndUpdate();
    }

    protected TreeNode GetNodeAt(Point aPoint)
    {
      return treeView.GetNodeAt(aPoint);
    }

    /// <summary>
    /// Keeps the property grid and caption in step with the node the user selects.
    /// </summary>
    private void OnAfterSelect(object sender, TreeViewEventArgs e)
    {
      SetPropertyGridObject(this.SelectedNode);
      SetGridCaption(this.SelectedNode);
    }

    
    /// <summary>
    /// Clears and rebuilds the whole tree from the report field; a node whose model object equals
    /// aSelObj becomes selected, otherwise the root is selected.
    /// </summary>
    public void RescanTree(object aSelObj)
    {
      try
      {
        // Any exception during the rebuild only adds its message to errors, so a failed build
        // leaves a partial tree without a message box.
        errors.Clear();
        Cursor oldCur = this.Cursor;
        this.Cursor = Cursors.WaitCursor;
        BeginUpdate();
        Nodes.Clear();
        reportRoot = Nodes.Add(alfaReport.Name);
        reportRoot.Tag = report;
        reportRoot.ImageKey = "Report";
        reportRoot.SelectedImageKey = "Report";
        BuildReportNode(reportRoot, report, aSelObj);
        EndUpdate();
        // The old cursor is restored on success, but the finally block sets the default cursor on
        // every path, so the final cursor is always Cursors.Default.
        this.Cursor = oldCur;
        reportRoot.Expand();
        if (SelectedNode == null)
        {
          SelectedNode = reportRoot;
        }
        SelectedNode.EnsureVisible();
      }
      catch (Exception exc)
      {
        errors.Add(exc.Message);
      }
      finally
      {
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Sets Tag, text and image keys of a node from the model object it shows; the image keys match
    /// names registered in the image list. An object of none of these types leaves the node
    /// unchanged.
    /// </summary>
    private void SetNodeProperties(TreeNode aNode, Object aSemObj)
    {
      if (aSemObj is AffectedArchReportDef)
      {
        AffectedArchReportDef r = aSemObj as AffectedArchReportDef;
        aNode.Tag = r;
        aNode.Text = r.Name;
        aNode.ImageKey = "Report";
        aNode.SelectedImageKey = "Report";
        return;
      }

      if (aSemObj is CustomMatrixReportDef.SqlGroup)
      {
        CustomMatrixReportDef.SqlGroup  q = aSemObj as CustomMatrixReportDef.SqlGroup;
        aNode.Tag = q;
        aNode.Text = q.Caption;
        aNode.ImageKey = "Item";
        aNode.SelectedImageKey = "Item";
        return;
      }

      if (aSemObj is ReportColorRule)
      {
        ReportColorRule r = aSemObj as ReportColorRule;
        aNode.Tag = r;
        aNode.Text = r.ToString();
        aNode.ImageKey = "ColorRule";
        aNode.SelectedImageKey = "ColorRule";
        return;
      }

      if (aSemObj is ReportConnectionRule)
      {
        ReportConnectionRule r = aSemObj as ReportConnectionRule;
        aNode.Tag = r;
        aNode.Text = r.ToString();
        aNode.ImageKey = "ConnectionRule";
        aNode.SelectedImageKey = "ConnectionRule";
        return;
      }

      if (aSemObj is ReportIndicatorRule)
      {
        ReportIndicatorRule r = aSemObj as ReportIndicatorRule;
        aNode.Tag = r;
        aNode.Text = r.ToString();
        aNode.ImageKey = "IndicatorRule";
        aNode.SelectedImageKey = "IndicatorRule";
        return;
      }

      if (aSemObj is ReportQueryDef)
      {
        ReportQueryDef r = aSemObj as ReportQueryDef;
        aNode.Tag = r;
        aNode.Text = r.ToString();
        aNode.ImageKey = "Sql";
        aNode.SelectedImageKey = "Sql";
        return;
      }
    }

    /// <summary>
    /// Rebuilds the report node's children: one "Rows" group wrapping RowQueries, then each color,
    /// indicator and connection rule in collection order. Each Create call places its node with
    /// GetInsertPosition, so node order depends on those rules and not only on call order.
    /// </summary>
    void BuildReportNode(TreeNode aNode, AffectedArchReportDef anObj,
      object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);

      String sRowCaption = SolTr.Translate("Rows") + " (" + SolTr.Translate("Owners") + ")";
      // The group object is created fresh on every build and wraps the report's RowQueries
      // collection, so queries added through the group land in the report itself.
      CustomMatrixReportDef.SqlGroup rowGr = new CustomMatrixReportDef.SqlGroup("Rows", sRowCaption, anObj.RowQueries);
      CreateSqlGroupNode(aNode, rowGr, aSelObj);
      for (int i = 0; i < anObj.ColorRules.Count; i++)
      {
        ReportColorRule colorRule = (ReportColorRule)(anObj.ColorRules[i]);
        CreateColorRuleNode(aNode, colorRule, aSelObj);
      }
      for (int i = 0; i < anObj.IndicatorRules.Count; i++)
      {
        ReportIndicatorRule indRule = (ReportIndicatorRule)(anObj.IndicatorRules[i]);
        CreateIndicatorRuleNode(aNode, indRule, aSelObj);
      }
      for (int i = 0; i < anObj.ConnectionRules.Count; i++)
      {
        ReportConnectionRule r = (ReportConnectionRule)(anObj.ConnectionRules[i]);
        CreateConnectionRuleNode(aNode, r, aSelObj);
      }
    }

    /// <summary>
    /// Index just after the last group or color rule node, searching backwards; with children
    /// [Rows, C1, I1] the search stops at C1 (index 1) and returns 2, placing a new color rule
    /// after C1 and before indicator rules.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportColorRule anObj)
    {
      int result = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is CustomMatrixReportDef.SqlGroup ||
          node.Tag is ReportColorRule)
        {
          result = i + 1;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Index just after the last group or connection rule node; with children [Rows, C1, I1] and no
    /// connection rules the search reaches Rows at 0 and returns 1, so connection rule nodes sit
    /// directly after the group, ahead of color rules.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportConnectionRule anObj)
    {
      int result = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is CustomMatrixReportDef.SqlGroup ||
          node.Tag is ReportConnectionRule)
        {
          result = i + 1;
          break;
        }
      }
      return result;
    }
    
    /// <summary>
    /// Index just after the last group, color rule or indicator rule node; with [Rows, K1, C1] it
    /// returns 3, after C1.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportIndicatorRule anObj)
    {
      int result = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is CustomMatrixReportDef.SqlGroup ||
          node.Tag is ReportColorRule ||
          node.Tag is ReportIndicatorRule)
        {
          result = i + 1;
          break;
        }
      }
      return result;
    }
    
    /// <summary>
    /// Index just after the last query node among the siblings, or 0 when the group has no queries
    /// yet.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
    {
      int result = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is ReportQueryDef)
        {
          result = i + 1;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Group nodes are appended with Add rather than inserted, so the group is the first child only
    /// because BuildReportNode creates it before any rule.
    /// </summary>
    private void CreateSqlGroupNode(TreeNode aParentNode, CustomMatrixReportDef.SqlGroup anObj,
      object aSelObj)
    {
      TreeNode node = aParentNode.Nodes.Add(anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
      }
      BuildSqlGroupNode(node, anObj, aSelObj);
    }

    /// <summary>
    /// Rebuilds a group's children from its Queries collection in order.
    /// </summary>
    void BuildSqlGroupNode(TreeNode aNode, CustomMatrixReportDef.SqlGroup anObj,
      object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
 
      for (int i = 0; i < anObj.Queries.Count; i++)
      {
        ReportQueryDef reportQuery = (ReportQueryDef)(anObj.Queries[i]);
        CreateQueryNode(aNode, reportQuery, aSelObj);
      }
    }

    /// <summary>
    /// Inserts a query node at its computed position, selects it if it is the object the caller
    /// wants selected, then fills in its properties.
    /// </summary>
    private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj,
      object aSelObj)
    {
      int index = GetInsertPosition(aParentNode, anObj);
      TreeNode node = aParentNode.Nodes.Insert(index, anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
      }
      BuildQueryNode(node, anObj, aSelObj);
    }

    /// <summary>
    /// Query nodes carry no children; clearing and resetting properties refreshes the caption after
    /// the query changes.
    /// </summary>
    void BuildQueryNode(TreeNode aNode, ReportQueryDef anObj,
      object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Same pattern as the other Create methods: position, optional selection, then node properties
    /// from the rule.
    /// </summary>
    private void CreateConnectionRuleNode(TreeNode aParentNode, ReportConnectionRule anObj,
      object aSelObj)
    {
      int index = GetInsertPosition(aParentNode, anObj);
      TreeNode node = aParentNode.Nodes.Insert(index, anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
      }
      BuildConnectionRuleNode(node, anObj, aSelObj);
    }

    /// <summary>
    /// Inserts a color rule node; passing the new rule as aSelObj is how callers make the new node
    /// selected.
    /// </summary>
    private void CreateColorRuleNode(TreeNode aParentNode, ReportColorRule anObj,
      object aSelObj)
    {
      int index = GetInsertPosition(aParentNode, anObj);
      TreeNode node = aParentNode.Nodes.Insert(index, anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
      }
      BuildColorRuleNode(node, anObj, aSelObj);
    }

    void BuildColorRuleNode(TreeNode aNode, ReportColorRule anObj,
      object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Inserts an indicator rule node at the position after existing groups, color and indicator
    /// rules.
    /// </summary>
    private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj,
      object aSelObj)
    {
      int index = GetInsertPosition(aParentNode, anObj);
      TreeNode node = aParentNode.Nodes.Insert(index, anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
      }
      BuildIndicatorRuleNode(node, anObj, aSelObj);
    }

    void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj,
      object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    void BuildConnectionRuleNode(TreeNode aNode, ReportConnectionRule anObj,
      object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Goes up the tree from the given node and returns the first node whose tag
    /// is of the given type or derived from it; null if there is none.
    /// </summary>
    TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
    {
      // The start node itself is tested first, so a node whose own Tag matches is returned.
      while (true)
      {
        if (aNode.Tag != null)
        {
          Type t = aNode.Tag.GetType();
          if (t.Equals(aType) || t.IsSubclassOf(aType))
          {
            return aNode;
          }
        }
        if (aNode.Parent == null)
        {
          return null;
        }
        aNode = aNode.Parent;
      }
    }

    /// <summary>
    /// Gets the report node that holds the given node.
    /// </summary>
    TreeNode GetCurrentReportNode(TreeNode aNode)
    {
      return GetCurrentTypeNode(aNode, typeof(AffectedArchReportDef));
    }

    /// <summary>
    /// Returns the report object of the nearest report node at or above aNode, or null when no
    /// ancestor holds one.
    /// </summary>
    AffectedArchReportDef GetCurrentReport(TreeNode aNode)
    {
      TreeNode n = GetCurrentTypeNode(aNode, typeof(AffectedArchReportDef));
      if (n != null)
      {
        return n.Tag as AffectedArchReportDef;
      }
      return null;
    }

    /// <summary>
    /// True when aParentNode is a proper ancestor of aNode; because the root's Parent is null,
    /// passing null for aParentNode returns true for any non-null node.
    /// </summary>
    bool HasParent(TreeNode aNode, TreeNode aParentNode)
    {
      bool result = false;
      for (; aNode != null; aNode = aNode.Parent)
      {
        if (aNode.Parent == aParentNode)
        {
          result = true;
          break;
        }
      }
      return result;
    }

    #endregion


    #region PropertyGrid

    /// <summary>
    /// Picks a grid descriptor by the node's Tag type and hooks its change events to OnNodeChanged.
    /// A group node shows its caption with an empty grid, since no descriptor branch matches it.
    /// </summary>
    private void SetPropertyGridObject(TreeNode aNode)
    {
      captionLabel.Text = "";
      if (propGrid == null)
      {
        return;
      }

      if (aNode == null)
      {
        return;
      }
      // The previous object is cleared first so a stale descriptor is not left in the grid when no
      // branch matches.
      propGrid.SelectedObject = null;
      captionLabel.Text = aNode.Text;
      AlfaObjDescriptor obj = null;

      if (aNode.Tag is AffectedArchReportDef)
      {
        AffectedArchReportDef r = aNode.Tag as AffectedArchReportDef;
        // Report and color rule descriptors also raise OnMethodChangeEvent into OnNodeChanged; the
        // other descriptors only subscribe member changes.
        obj = new AffectedArchReportDescriptor(propGrid, r);
        propGrid.SelectedObject = obj;
        obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        return;
      }

      if (aNode.Tag is ReportColorRule)
      {
        ReportColorRule r = aNode.Tag as ReportColorRule;
        obj = new ReportColorRuleDescriptor(propGrid, r);
        propGrid.SelectedObject = obj;
        obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        return;
      }

      if (aNode.Tag is ReportIndicatorRule)
      {
        ReportIndicatorRule r = aNode.Tag as ReportIndicatorRule;
        // The indicator descriptor receives evTypeHash, filled once in OnLoad, so it can work with
        // evaluation and indicator type names.
        obj = new ReportIndicatorRuleDescriptor(propGrid, r, evTypeHash);
        propGrid.SelectedObject = obj;
        obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        return;
      }

      if (aNode.Tag is ReportConnectionRule)
      {
        ReportConnectionRule r = aNode.Tag as ReportConnectionRule;
        obj = new ReportConnectionRuleDescriptor(propGrid, r);
        propGrid.SelectedObject = obj;
        obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        return;
      }

      if (aNode.Tag is ReportQueryDef)
      {
        ReportQueryDef r = aNode.Tag as ReportQueryDef;
        obj = new ReportQueryBaseDescriptor(propGrid, r);
        propGrid.SelectedObject = obj;
        obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        return;
      }

    }

    /// <summary>
    /// Reacts to a grid edit on the selected node: marks its tech info changed, rebuilds the
    /// subtree when "Type" changed, refreshes the caption when "Name" or "ClassName" changed, and
    /// always redraws the grid.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      TreeNode node = this.SelectedNode;
      if (node == null)
      {
        return;
      }
      Object o = SelectedNode.Tag;
      // Objects implementing IIxviDexInfo have their tech info updated on every property change,
      // before the tree reacts.
      if (o is IIxviDexInfo)
      {
        (o as IIxviDexInfo).TechInfo.ChangeTechInfo();
      }

      AffectedArchReportDef report = GetCurrentReport(node);

      if (e.Property.Name == "Type")
      {
        BeginUpdate();
        // The selected node is rebuilt as a report node using the enclosing report, with the
        // report passed as the object to select.
        BuildReportNode(SelectedNode, report, report);
        EndUpdate();
      }

      if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
      {
        BeginUpdate();
        SetNodeProperties(SelectedNode, node.Tag);
        EndUpdate();
      }

      propGrid.Refresh();
    }
    #endregion

    #region Context Menu

    /// <summary>
    /// Right-click only: the clicked node is selected first so every menu handler and enabler works
    /// on SelectedNode, then a menu is built from the node's Tag type.
    /// </summary>
    void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right)
      {
        return;
      }
      TreeNode node = this.GetNodeAt(new Point(e.X, e.Y));
      if (node == null)
      {
        return;
      }
      this.SelectedNode = node;
      currentContextMenu = new AlfaContextMenu();

      AlfaUniEntry ent = null;
      // Report nodes offer adding color, indicator and connection rules; the add handlers cast
      // SelectedNode.Tag to the report and rely on this.
      if (node.Tag is AffectedArchReportDef)
      {
        AffectedArchReportDef r = node.Tag as AffectedArchReportDef;
        
        ent = new AlfaUniEntry(
          "addNewColorRule", SolTr.Translate("Add New Color Rule"), null, false);
        ent.Handler += new ActionHandler(CmAddNewColorRule);
        currentContextMenu.Entries.Add(ent);

        ent = new AlfaUniEntry(
          "addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
        ent.Handler += new ActionHandler(CmAddNewIndicatorRule);
        currentContextMenu.Entries.Add(ent);

        ent = new AlfaUniEntry(
          "addNewConnectionRule", SolTr.Translate("Add New Connection Rule"), null, false);
        ent.Handler += new ActionHandler(CmAddNewConnectionRule);
        currentContextMenu.Entries.Add(ent);

        currentContextMenu.Entries.Add(
          AlfaMenuManager.CreateSeparatorEntry());
      }

      // Group nodes offer adding a query; CmAddNewQuery casts the Tag to the group type.
      if (node.Tag is CustomMatrixReportDef.SqlGroup)
      {
        ent = new AlfaUniEntry(
          "addNewQuery", SolTr.Translate("Add New Query"), null, false);
        ent.Handler += new ActionHandler(CmAddNewQuery);
        currentContextMenu.Entries.Add(ent);

        currentContextMenu.Entries.Add(
          AlfaMenuManager.CreateSeparatorEntry());
      }
      // Cut is left out for report and group nodes, and so is Delete further down; Copy and Paste
      // are offered on every node.
      if (node.Tag is AffectedArchReportDef || node.Tag is CustomMatrixReportDef.SqlGroup)
      {
      }
      else
      {
        ent = AlfaMenuManager.CreateCutEntry();
        ent.Handler += new ActionHandler(CmCut);
        ent.Enabler += new ItemEnabler(CeCut);
        currentContextMenu.AddEntry(ent);
      }

      ent = AlfaMenuManager.CreateCopyEntry();
      ent.Handler += new ActionHandler(CmCopy);
      ent.Enabler += new ItemEnabler(CeCopy);
      currentContextMenu.AddEntry(ent);

      ent = AlfaMenuManager.CreatePasteEntry();
      ent.Handler += new ActionHandler(CmPaste);
      ent.Enabler += new ItemEnabler(CePaste);
      currentContextMenu.AddEntry(ent);

      if (node.Tag is AffectedArchReportDef || node.Tag is CustomMatrixReportDef.SqlGroup)
      {
      }
      else
      {

        ent = AlfaMenuManager.CreateDeleteEntry();
        ent.Handler += new ActionHandler(CmDelete);
        ent.Enabler += new ItemEnabler(CeDelete);
        currentContextMenu.AddEntry(ent);
      }

      currentContextMenu.Show(this, new Point(e.X, e.Y));

    }

    /// <summary>
    /// Cut is copy then delete; if the user declines the delete prompt, the item stays in place but
    /// is still on the clipboard.
    /// </summary>
    void CmCut(AlfaUniEntry anEntry)
    {
      CmCopy(anEntry);
      CmDelete(anEntry);
    }

    /// <summary>
    /// Cut is enabled under the same condition as delete, which in turn uses the copy condition.
    /// </summary>
    void CeCut(AlfaUniEntry entry)
    {
      CeDelete(entry);
    }

    /// <summary>
    /// Serializes the selected object inside a "DefFragment" root element to a UTF-8 string and
    /// puts it on the clipboard; the paste methods scan for the inner element by name, so the
    /// wrapper is skipped.
    /// </summary>
    void CmCopy(AlfaUniEntry anEntry)
    {
      string strComponent = "";
      AlfaXmlWriter w = null;
      StreamReader sr = null;
      try
      {
        TreeNode node = this.SelectedNode;
        if (node == null)
        {
          return;
        }
        MemoryStream mem = new MemoryStream();
        w = new AlfaXmlWriter(mem, Encoding.UTF8);
        w.WriteStartDocument();
        w.WriteStartElement("DefFragment");
        // A Tag that is not IAlfaXmlSerializable produces an empty DefFragment document.
        if (node.Tag is IAlfaXmlSerializable)
        {
          IAlfaXmlSerializable x = node.Tag as IAlfaXmlSerializable;
          x.WriteXml(w);

        }
        w.WriteEndElement();
        w.WriteEndDocument();
        w.Flush();
        // The stream is rewound after flushing; without this the reader would start at the end and
        // return an empty string.
        mem.Position = 0;
        sr = new StreamReader(mem, Encoding.UTF8);
        strComponent = sr.ReadToEnd();
      }
      catch (Exception exc)
      {
        AlfaGui.ShowWarning(exc.Message);
      }
      finally
      {
        if (w != null)
        {
          w.Close();
        }
        if (sr != null)
        {
          sr.Close();
        }
      }

      // Clipboard access is in its own try block, so a serialization failure still runs it, with
      // strComponent left as the empty string.
      try
      {
        Clipboard.SetDataObject(strComponent, true);
      }
      catch (Exception exc)
      {
        AlfaGui.ShowWarning(exc.Message);
      }
    }

    /// <summary>
    /// Copy, and through it Cut and Delete, is enabled only for nodes whose Tag can write itself as
    /// XML.
    /// </summary>
    void CeCopy(AlfaUniEntry entry)
    {
      bool ena = false;
      TreeNode node = this.SelectedNode;
      if (node != null && 
        node.Tag != null && 
        node.Tag is IAlfaXmlSerializable)
      {
        ena = true;
      }
      entry.Enabled = ena;
    }

    /// <summary>
    /// Paste is enabled whenever the clipboard holds any text and a node is selected; clipboard
    /// errors are swallowed and leave it disabled, and whether the text is a valid definition is
    /// checked only when pasting.
    /// </summary>
    void CePaste(AlfaUniEntry entry)
    {
      bool ena = false;
      if (SelectedNode != null)
      {
        try
        {
          IDataObject iData = Clipboard.GetDataObject();
          if (iData.GetDataPresent(DataFormats.Text))
          {
            ena = true;
          }
        }
        catch
        {
        }
      }
      entry.Enabled = ena;
    }

    /// <summary>
    /// Reads clipboard text, preferring Unicode text over plain text, into an XML reader and
    /// dispatches by the selected node's Tag type; any exception becomes a warning and the reader
    /// is closed in every case.
    /// </summary>
    void CmPaste(AlfaUniEntry anEntry)
    {
      XmlTextReader reader = null;
      try
      {
        TreeNode node = this.SelectedNode;
        if (node == null)
        {
          return;
        }
        IDataObject iData = Clipboard.GetDataObject();
        if (iData.GetDataPresent(DataFormats.UnicodeText))
        {
          reader = new XmlTextReader(new StringReader((String)iData.GetData(DataFormats.UnicodeText)));
        }
        else if (iData.GetDataPresent(DataFormats.Text))
        {
          reader = new XmlTextReader(new StringReader((String)iData.GetData(DataFormats.Text)));
        }
        else
        {
          return;
        }

        if (node.Tag is AffectedArchReportDef)
        {
          PasteInReport(reader, node);
        }
        if (node.Tag is ReportColorRule)
        {
          PasteInColorRule(reader, node);
        }
        if (node.Tag is ReportIndicatorRule)
        {
          PasteInIndicatorRule(reader, node);
        }
        if (node.Tag is ReportConnectionRule)
        {
          PasteInConnectionRule(reader, node);
        }
        if (node.Tag is ReportQueryDef)
        {
          PasteInReportQuery(reader, node);
        }
        if (node.Tag is CustomMatrixReportDef.SqlGroup)
        {
          PasteInQueriesGroup(reader, node);
        }
      }
      catch (Exception exc)
      {
        AlfaGui.ShowWarning(exc.Message);
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }

    }

    /// <summary>
    /// On a report node, the first element named AffectedArchReportDef, ColorRule, IndicatorRule or
    /// ConnectionRule decides the action; reaching the end without one shows the invalid-definition
    /// warning.
    /// </summary>
    void PasteInReport(XmlReader reader, TreeNode aNode)
    {
      AffectedArchReportDef report = aNode.Tag as AffectedArchReportDef;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          // Replacing the whole report keeps the current name, swaps the report field and rebuilds
          // the tree under the same root node with the new report selected.
          if (reader.Name.Equals("AffectedArchReportDef"))
          {
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report?")))
            {
              return;
            }
            AffectedArchReportDef newObj = new AffectedArchReportDef(ms);
            newObj.ReadXml(reader);
            newObj.Name = report.Name;
            this.report = newObj;
            BeginUpdate();
            BuildReportNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
          if (reader.Name.Equals("ColorRule"))
          {
            ReportColorRule newObj = new ReportColorRule();
            newObj.ReadXml(reader);
            // A pasted rule gets a unique name within its collection, so pasting "Color Rule"
            // beside an existing one does not duplicate the name.
            newObj.Name = report.ColorRules.GetUniqueName(newObj.Name);
            report.ColorRules.Add(newObj);
            BeginUpdate();
            CreateColorRuleNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
          if (reader.Name.Equals("IndicatorRule"))
          {
            ReportIndicatorRule newObj = new ReportIndicatorRule();
            newObj.ReadXml(reader);
            newObj.Name = report.IndicatorRules.GetUniqueName(newObj.Name);
            report.IndicatorRules.Add(newObj);
            BeginUpdate();
            CreateIndicatorRuleNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
          if (reader.Name.Equals("ConnectionRule"))
          {
            ReportConnectionRule newObj = new ReportConnectionRule();
            newObj.ReadXml(reader);
            newObj.Name = report.ConnectionRules.GetUniqueName(newObj.Name);
            report.ConnectionRules.Add(newObj);
            BeginUpdate();
            CreateConnectionRuleNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Adds the first Query element found as a new query of the group, with a name made unique
    /// within that group.
    /// </summary>
    void PasteInQueriesGroup(XmlReader reader, TreeNode aNode)
    {
      AffectedArchReportDef report = GetCurrentReport(aNode);
      CustomMatrixReportDef.SqlGroup queriesGr = (CustomMatrixReportDef.SqlGroup)aNode.Tag ;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          
          if (reader.Name.Equals("Query"))
          {
            ReportQueryDef newObj = new ReportQueryDef();
            newObj.ReadXml(reader);
            newObj.Name = queriesGr.Queries.GetUniqueName(newObj.Name);
            queriesGr.Queries.Add(newObj);
            BeginUpdate();
            CreateQueryNode(aNode, newObj, newObj);
            EndUpdate();    
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected color rule in place: same name, same index in the report's collection,
    /// same tree node rebuilt from the new object.
    /// </summary>
    void PasteInColorRule(XmlReader reader, TreeNode aNode)
    {
      AffectedArchReportDef report = GetCurrentReport(aNode);
      ReportColorRule oldRule = (ReportColorRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name.Equals("ColorRule"))
          {
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace Color Rule content?")))
            {
              return;
            }
            ReportColorRule newObj = new ReportColorRule();
            newObj.ReadXml(reader);
            newObj.Name = oldRule.Name;
            // Removing then inserting at the found index keeps the rule's place in the collection
            // and hence its evaluation order among siblings.
            int index = report.ColorRules.IndexOfObject(oldRule);
            report.ColorRules.RemoveAt(index);
            report.ColorRules.Insert(index, newObj);
            BeginUpdate();
            BuildColorRuleNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Same in-place replacement for an indicator rule, keeping name and collection position.
    /// </summary>
    void PasteInIndicatorRule(XmlReader reader, TreeNode aNode)
    {
      AffectedArchReportDef report = GetCurrentReport(aNode);
      ReportIndicatorRule oldRule = (ReportIndicatorRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name.Equals("IndicatorRule"))
          {
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the indicator rule?")))
            {
              return;
            }
            ReportIndicatorRule newObj = new ReportIndicatorRule();
            newObj.ReadXml(reader);
            newObj.Name = oldRule.Name;
            int index = report.IndicatorRules.IndexOfObject(oldRule);
            report.IndicatorRules.RemoveAt(index);
            report.IndicatorRules.Insert(index, newObj);
            BeginUpdate();
            BuildIndicatorRuleNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Same in-place replacement for a connection rule, keeping name and collection position.
    /// </summary>
    void PasteInConnectionRule(XmlReader reader, TreeNode aNode)
    {
      AffectedArchReportDef report = GetCurrentReport(aNode);
      ReportConnectionRule oldRule = (ReportConnectionRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name.Equals("ConnectionRule"))
          {
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the connection rule?")))
            {
              return;
            }
            ReportConnectionRule newObj = new ReportConnectionRule();
            newObj.ReadXml(reader);
            newObj.Name = oldRule.Name;
            int index = report.ConnectionRules.IndexOfObject(oldRule);
            report.ConnectionRules.RemoveAt(index);
            report.ConnectionRules.Insert(index, newObj);
            BeginUpdate();
            BuildConnectionRuleNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }
    
    /// <summary>
    /// Replaces a query in place inside its group, which is taken from the parent node's Tag; the
    /// cast requires query nodes to sit directly under a group node.
    /// </summary>
    void PasteInReportQuery(XmlReader reader, TreeNode aNode)
    {
      AffectedArchReportDef report = GetCurrentReport(aNode);
      CustomMatrixReportDef.SqlGroup parent = (CustomMatrixReportDef.SqlGroup)(aNode.Parent.Tag);
      ReportQueryDef oldObj = (ReportQueryDef)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name.Equals("Query"))
          {
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report query?")))
            {
              return;
            }
            ReportQueryDef newObj = new ReportQueryDef();
            newObj.ReadXml(reader);
            newObj.Name = oldObj.Name;
            int index = parent.Queries.IndexOfObject(oldObj);
            parent.Queries.RemoveAt(index);
            parent.Queries.Insert(index, newObj);
            BeginUpdate();
            BuildQueryNode(aNode, newObj, newObj);
            EndUpdate();
            SetPropertyGridObject(this.SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Asks for confirmation, removes the object from its owning collection, then removes the node;
    /// declining any prompt returns before both steps, so model and tree stay in step.
    /// </summary>
    void CmDelete(AlfaUniEntry anEntry)
    {
      TreeNode node = this.SelectedNode;
      if (node == null)
      {
        return;
      }
      AffectedArchReportDef report = GetCurrentReport(node);
      if (report == null)
      {
        return;
      }
      if (node.Tag is ReportQueryDef)
      {
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
        {
          return;
        }
        ReportQueryDef rule = (ReportQueryDef)node.Tag;
        // A query's owning collection is found through the parent node, since queries belong to a
        // group rather than directly to the report.
        if (node.Parent.Tag is CustomMatrixReportDef.SqlGroup)
        {
          ((CustomMatrixReportDef.SqlGroup)node.Parent.Tag).Queries.RemoveObject(rule);
        }
      }
      if (node.Tag is ReportColorRule)
      {
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the color rule?")))
        {
          return;
        }
        ReportColorRule rule = (ReportColorRule)node.Tag;
        report.ColorRules.RemoveObject(rule);
      }
      if (node.Tag is ReportIndicatorRule)
      {
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the indicator rule?")))
        {
          return;
        }
        ReportIndicatorRule rule = (ReportIndicatorRule)node.Tag;
        report.IndicatorRules.RemoveObject(rule);
      }
      if (node.Tag is ReportConnectionRule)
      {
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the connection rule?")))
        {
          return;
        }
        ReportConnectionRule rule = (ReportConnectionRule)node.Tag;
        report.ConnectionRules.RemoveObject(rule);
      }
      // Runs for every node that reached this point, so the tree node is removed after whichever
      // collection removal applied.
      DeleteOneNode(node);
    }

    void CeDelete(AlfaUniEntry entry)
    {
      CeCopy(entry);
    }

    /// <summary>
    /// The next selection is worked out before Remove: the following sibling if there is one,
    /// otherwise the parent; after removal NextNode would no longer be available.
    /// </summary>
    void DeleteOneNode(TreeNode aNode)
    {
      BeginUpdate();
      TreeNode node = aNode.NextNode;
      if (node == null)
      {
        node = aNode.Parent;
      }
      aNode.Remove();
      if (node != null)
      {
        SelectedNode = node;
        SelectedNode.EnsureVisible();
      }
      EndUpdate();

    }

    /// <summary>
    /// Adds a default color rule named uniquely from "Color Rule" (e.g. "Color Rule" taken leads
    /// GetUniqueName to pick another name) to the report on the selected node, inserts and selects
    /// its node, and shows it in the grid; errors are shown rather than thrown.
    /// </summary>
    protected void CmAddNewColorRule(AlfaUniEntry anEntry)
    {
      try
      {

        if (SelectedNode == null)
        {
          return;
        }

        // A direct cast, so this handler requires the selected node to be a report node, which the
        // context menu ensures.
        AffectedArchReportDef report = (AffectedArchReportDef)SelectedNode.Tag;
        if (report == null)
        {
          return;
        }

        ReportColorRule newRule = new ReportColorRule();
        newRule.Name = report.ColorRules.GetUniqueName("Color Rule");
        report.ColorRules.Add(newRule);
        BeginUpdate();
        CreateColorRuleNode(SelectedNode, newRule, newRule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(this.SelectedNode);
      }
      catch (Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    /// <summary>
    /// Same steps as adding a color rule, for a connection rule named from "Connection Rule".
    /// </summary>
    protected void CmAddNewConnectionRule(AlfaUniEntry anEntry)
    {
      try
      {

        if (SelectedNode == null)
        {
          return;
        }

        AffectedArchReportDef report = (AffectedArchReportDef)SelectedNode.Tag;
        if (report == null)
        {
          return;
        }

        ReportConnectionRule newRule = new ReportConnectionRule();
        newRule.Name = report.ConnectionRules.GetUniqueName("Connection Rule");
        report.ConnectionRules.Add(newRule);
        BeginUpdate();
        CreateConnectionRuleNode(SelectedNode, newRule, newRule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(this.SelectedNode);
      }
      catch (Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    /// <summary>
    /// Adds an indicator rule whose IndicatorIndex follows the highest existing one; with existing
    /// indexes 0, 3 and 1 the sorted copy ends at 3 and the new rule gets 4.
    /// </summary>
    protected void CmAddNewIndicatorRule(AlfaUniEntry anEntry)
    {
      try
      {

        if (SelectedNode == null)
        {
          return;
        }

        AffectedArchReportDef report = (AffectedArchReportDef)SelectedNode.Tag;
        if (report == null)
        {
          return;
        }

        ReportIndicatorRule newRule = new ReportIndicatorRule();
        newRule.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");
        // With no indicator rules yet the new rule keeps the IndicatorIndex it was constructed
        // with.
        if (report.IndicatorRules.Count > 0)
        {
          // Sorting a copied list leaves the report's collection, and so the tree order,
          // untouched.
          List<ReportIndicatorRule> indicatorRules = new List<ReportIndicatorRule>(report.IndicatorRules.Cast<ReportIndicatorRule>());
          indicatorRules.Sort(delegate(ReportIndicatorRule x, ReportIndicatorRule y)
                {
                  return x.IndicatorIndex.CompareTo(y.IndicatorIndex);
                }
               );
          newRule.IndicatorIndex = indicatorRules[indicatorRules.Count - 1].IndicatorIndex + 1;
        }

        report.IndicatorRules.Add(newRule);
        BeginUpdate();
        CreateIndicatorRuleNode(SelectedNode, newRule, newRule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(this.SelectedNode);
      }
      catch (Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    /// <summary>
    /// Adds a query named uniquely from "Query" to the group on the selected node and selects its
    /// new tree node.
    /// </summary>
    protected void CmAddNewQuery(AlfaUniEntry anEntry)
    {
      try
      {

        if (SelectedNode == null || SelectedNode.Tag == null)
        {
          return;
        }

        CustomMatrixReportDef.SqlGroup queriesGr = (CustomMatrixReportDef.SqlGroup)SelectedNode.Tag;
        ReportQueryDef newRule = new ReportQueryDef();
        newRule.Name = queriesGr.Queries.GetUniqueName("Query");

        queriesGr.Queries.Add(newRule);
        BeginUpdate();
        CreateQueryNode(SelectedNode, newRule, newRule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(this.SelectedNode);
      }
      catch (Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Managed components are released only on explicit disposal, not from a finalizer.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      // The base class disposes the form and its controls after the component container.
      base.Dispose(disposing);
    }
    #endregion
    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KanbanReportDesigner));
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.treeView = new System.Windows.Forms.TreeView();
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.rightPanel = new System.Windows.Forms.Panel();
      this.propGrid = new BellaTra.AlfaPropertyGrid();
      this.objectCaptionPanel = new System.Windows.Forms.Panel();
      this.captionLabel = new System.Windows.Forms.Label();
      this.btnPanel = new System.Windows.Forms.Panel();
      this.btnCancel = new BellaTra.AlfaButtonControl();
      this.btnOk = new BellaTra.AlfaButtonControl();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.rightPanel.SuspendLayout();
      this.objectCaptionPanel.SuspendLayout();
      this.btnPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.treeView);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
      this.splitContainer1.Size = new System.Drawing.Size(834, 482);
      this.splitContainer1.SplitterDistance = 312;
      this.splitContainer1.TabIndex = 0;
      // 
      // treeView
      // 
      this.treeView.AllowDrop = true;
      this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeView.HideSelection = false;
      this.treeView.ImageIndex = 0;
      this.treeView.ImageList = this.imageList;
      this.treeView.Location = new System.Drawing.Point(0, 0);
      this.treeView.Name = "treeView";
      this.treeView.SelectedImageIndex = 0;
      this.treeView.Size = new System.Drawing.Size(312, 482);
      this.treeView.TabIndex = 0;
      this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
      this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
      // 
      // imageList
      // 
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList.Images.SetKeyName(0, "Report");
      this.imageList.Images.SetKeyName(1, "Cell");
      this.imageList.Images.SetKeyName(2, "ColorRule");
      this.imageList.Images.SetKeyName(3, "IndicatorRule");
      this.imageList.Images.SetKeyName(4, "Item");
      this.imageList.Images.SetKeyName(5, "Sql_v10_1");
      this.imageList.Images.SetKeyName(6, "SizeRule");
      this.imageList.Images.SetKeyName(7, "ConnectionRule");
      this.imageList.Images.SetKeyName(8, "Sql");
      // 
      // rightPanel
      // 
      this.rightPanel.Controls.Add(this.propGrid);
      this.rightPanel.Controls.Add(this.objectCaptionPanel);
      this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rightPanel.Location = new System.Drawing.Point(0, 0);
      this.rightPanel.Name = "rightPanel";
      this.rightPanel.Size = new System.Drawing.Size(518, 482);
      this.rightPanel.TabIndex = 1;
      // 
      // propGrid
      // 
      this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.propGrid.Location = new System.Drawing.Point(0,29);
      this.propGrid.ModelSource = null;
      this.propGrid.Name = "propGrid";
      this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
      this.propGrid.Size = new System.Drawing.Size(518,453);
      this.propGrid.TabIndex = 0;
      this.propGrid.ToolbarVisible = false;
      // 
      // objectCaptionPanel
      // 
      this.objectCaptionPanel.Controls.Add(this.captionLabel);
      this.objectCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.objectCaptionPanel.Location = new System.Drawing.Point(0, 0);
      this.objectCaptionPanel.Name = "objectCaptionPanel";
      this.objectCaptionPanel.Size = new System.Drawing.Size(518, 29);
      this.objectCaptionPanel.TabIndex = 0;
      // 
      // captionLabel
      // 
      this.captionLabel.AutoSize = true;
      this.captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.captionLabel.Location = new System.Drawing.Point(7, 6);
      this.captionLabel.Name = "captionLabel";
      this.captionLabel.Size = new System.Drawing.Size(0, 13);
      this.captionLabel.TabIndex = 0;
      // 
      // btnPanel
      // 
      this.btnPanel.Controls.Add(this.btnCancel);
      this.btnPanel.Controls.Add(this.btnOk);
      this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.btnPanel.Location = new System.Drawing.Point(0, 482);
      this.btnPanel.Name = "btnPanel";
      this.btnPanel.Size = new System.Drawing.Size(834, 57);
      this.btnPanel.TabIndex = 4;
      // 
      // btnCancel
      // 
      this.btnCancel.Active = false;
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
      this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.DrawPictureFrame = true;
      this.btnCancel.DropDownList = null;
      this.btnCancel.FlatAppearance.BorderSize = 0;
      this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
      this.btnCancel.Location = new System.Drawing.Point(742, 20);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Picture = null;
      this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
      this.btnCancel.PushButton = false;
      this.btnCancel.Size = new System.Drawing.Size(80, 25);
      this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
      this.btnCancel.TabIndex = 10;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
      this.btnCancel.UserData = null;
      this.btnCancel.UseVisualStyleBackColor = false;
      // 
      // btnOk
      // 
      this.btnOk.Active = false;
      this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
      this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.DrawPictureFrame = true;
      this.btnOk.DropDownList = null;
      this.btnOk.FlatAppearance.BorderSize = 0;
      this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
      this.btnOk.Location = new System.Drawing.Point(657, 20);
      this.btnOk.Name = "btnOk";
      this.btnOk.Picture = null;
      this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
      this.btnOk.PushButton = false;
      this.btnOk.Size = new System.Drawing.Size(80, 25);
      this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
      this.btnOk.TabIndex = 9;
      this.btnOk.Text = "OK";
      this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
      this.btnOk.UserData = null;
      this.btnOk.UseVisualStyleBackColor = false;
      // 
      // AffectedArchReportDesigner
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(834, 539);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.btnPanel);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "AffectedArchReportDesigner";
      this.Text = "Affected Architecture Report Assistant";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
      this.Load += new System.EventHandler(this.OnLoad);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.rightPanel.ResumeLayout(false);
      this.objectCaptionPanel.ResumeLayout(false);
      this.objectCaptionPanel.PerformLayout();
      this.btnPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
