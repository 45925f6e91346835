/*
 * Shows a modal designer for a kanban report definition that is kept as XML inside a presentation
 * control of the report's view. On load, the first Presentation control with subtype Diagram or
 * AffinityMatrix is parsed into a KanbanReportDef. That definition is shown as a tree: the report
 * root, then class entries, the Rows, Columns and Cells query groups, and color, indicator and
 * connection rules. Selecting a node puts a descriptor for its object into the property grid, and
 * edits come back through OnNodeChanged. Context-menu commands add, cut, copy, paste and delete
 * items, changing the model and the tree together, and copied items travel through the clipboard
 * as XML text. Closing with OK writes the definition back into the control's XmlDef and SubType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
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
  /// Dialog form built on ReportDesignerBase. The members ms, alfaReport, controlDef, errors,
  /// reportRoot and currentContextMenu are not declared in this class, so they come from the base.
  /// Every tree node keeps its model object in Tag, and the selection, menu, paste and delete code
  /// chooses what to do by testing that Tag's type.
  /// </summary>
  public class KanbanReportDesigner : ReportDesignerBase
  {
    /// <summary>
    /// Working copy of the report definition that the tree and property grid edit. It stays null
    /// when no suitable control is found, and it is replaced as a whole when a complete report is
    /// pasted.
    /// </summary>
    private KanbanReportDef report;
    /// <summary>
    /// Maps each IndicatorType row reference to an "evaluation/indicator" name pair. For example,
    /// evaluation "Risk" and indicator "High" give "Risk/High".
    /// </summary>
    private Hashtable indTypeHash = new Hashtable();
    /// <summary>
    /// Maps each evaluation type name to an AlfaStrArray of its indicator type names. It is filled
    /// by CreateIndicatorHash and handed to every ReportIndicatorRuleDescriptor.
    /// </summary>
    private Hashtable evTypeHash = new Hashtable();

    /// <summary>
    /// Builds the controls and hands the property grid and caption label to the base class; no
    /// model source or report is given to the base here.
    /// </summary>
    public KanbanReportDesigner()
      : base()
		{
      InitializeComponent();
      InitBase(propGrid, captionLabel);
		}

    /// <summary>
    /// Builds the controls for a given model source and report, and registers the property grid and
    /// caption label with the base class so that it can drive them.
    /// </summary>
    public KanbanReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
      : base(aMS, aReport)
    {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    /// <summary>
    /// Opens the designer modally over aParent. Any result other than Cancel counts as success, so
    /// closing with OK returns true. Throws a translated AlfaSolutionException before any form is
    /// created when the report's View string is empty.
    /// </summary>
    public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
    {
      if (aReport.View == "")
      {
        throw new AlfaSolutionException(
          SolTr.Translate("You must first create a view for the report."));
      }
      KanbanReportDesigner dlg = new KanbanReportDesigner(ms, aReport);
      DialogResult result = dlg.ShowDialog(aParent);
      // A form shown with ShowDialog is only hidden when it closes, not disposed, so it is
      // disposed here once the result has been read.
      dlg.Dispose();
      return (result != DialogResult.Cancel);
    }

    /// <summary>
    /// Load handler. The indicator hashes are filled first, so that descriptors created later for
    /// indicator rules already have the evaluation type lists.
    /// </summary>
    private void OnLoad(object sender, System.EventArgs e)
    {
      CreateIndicatorHash();
      

      AlfaViewDef viewDef = alfaReport.ViewDef;
      if (viewDef == null)
      {
        // When the report has no view definition yet, a custom report view is created through the
        // model source and used instead.
        viewDef = alfaReport.CreateCustomReportView(ms);
      }

      AlfaControlDefArray controls = viewDef.GetAllControls();
      // Picks the first control of type Presentation whose subtype is Diagram or AffinityMatrix,
      // and stops at that match. Later matching controls are ignored.
      for (int i = 0; i < controls.Count; i++)
      {
        AlfaControlDef ctrlDef = controls[i];
        if (ctrlDef.Type.Equals("Presentation"))
        {
          if (ctrlDef.SubType.Equals("Diagram") || ctrlDef.SubType.Equals("AffinityMatrix"))
          {
            controlDef = ctrlDef;
            break;
          }
        }
      }
      // With no matching control, report stays null and no tree is built. OnClosing then has
      // nothing to write back.
      if (controlDef != null)
      {
        report = new KanbanReportDef(ms);
        report.ReadXml(controlDef.XmlDef);
        report.Name = alfaReport.Name;
        // The control's subtype is copied into RenderType so that it can be written back to the
        // control on OK.
        report.RenderType = controlDef.SubType;
        // A null selection object matches no node, so RescanTree falls back to selecting the
        // report root.
        RescanTree(null);
      }

    }

    /// <summary>
    /// Reads every indicator type together with the name of its evaluation type, one row per
    /// indicator type, through an inner join on the EvaluationType reference.
    /// </summary>
    private void CreateIndicatorHash()
    {
      AlfaSql evSql = new AlfaSql("IndicatorType",
                                  "EvaluationType.Name,IndicatorType.Name");
      evSql.Join = "INNERJOIN EvaluationType ON " +
                   "IndicatorType.EvaluationType = EvaluationType.REFSTR";

      AlfaDataSet dset = ms.GetDataSet(evSql);
      int evIndex = dset.GetColIndex("EvaluationType.Name");
      int indIndex = dset.GetColIndex("IndicatorType.Name");
      for (int i = 0; i < dset.Count; i++)
      {
        AlfaReference indRef = dset[i].Reference;
        string evName = dset[i].GetString(evIndex, false);
        string indName = dset[i].GetString(indIndex, false);
        // For example, evName "Risk" and indName "High" give the pair "Risk/High".
        string pair = evName + "/" + indName;
        
        // Keyed by the row reference, so a repeated reference overwrites the earlier pair.
        indTypeHash[indRef] = pair;

        // Groups indicator names under their evaluation name. The list is created the first time
        // that name is seen, and each later row adds to it through Adjoin.
        AlfaStrArray evValues = (AlfaStrArray)evTypeHash[evName];
        if (evValues == null)
        {
          evValues = new AlfaStrArray();
          evTypeHash[evName] = evValues;
        }
        evValues.Adjoin(indName);
      }
    }

    /// <summary>
    /// Write-back happens only when the dialog result is OK and both the control and the report
    /// exist. In every other case the control definition is left as it was loaded, and the edits
    /// made on report are dropped.
    /// </summary>
    private void OnClosing(object sender, FormClosingEventArgs e)
    {
      if (DialogResult == DialogResult.OK)
      {
        if (controlDef != null && report != null)
        {
          // The whole definition is serialized again. A report replaced by paste is saved because
          // report then refers to the new object.
          controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
          controlDef.SubType = report.RenderType;
        }
      }
    }
		
		#region Wrapped treeView functions
		/// <summary>
		/// Thin wrappers over the tree view, so that the rest of the class can work with nodes and
		/// the selection directly.
		/// </summary>
		public TreeNodeCollection Nodes { get { return treeView.Nodes; } }

		protected TreeNode SelectedNode
		{
			get { return treeView.SelectedNode; }
			set { treeView.SelectedNode = value; }
		}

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
		/// Each new selection rebuilds the property grid descriptor and the caption for the
		/// selected node's object.
		/// </summary>
		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}
    #endregion

    /// <summary>
    /// Rebuilds the whole tree from report. The node whose object is the same instance as aSelObj
    /// becomes selected while the nodes are created. An exception is caught, and its message is
    /// added to the errors list instead of being thrown.
    /// </summary>
    public void RescanTree(Object aSelObj)
    {
      try
      {
        errors.Clear();
        Cursor oldCursor = Cursor;
        Cursor = Cursors.WaitCursor;
        BeginUpdate();
        Nodes.Clear();
        // The root starts with the report name from alfaReport. SetNodeProperties, called from
        // BuildReportNode, then replaces that text with the definition's own Name, which OnLoad
        // set to the same value.
        reportRoot = Nodes.Add(alfaReport.Name);
        reportRoot.Tag = report;
        reportRoot.ImageKey = "Report";
        reportRoot.SelectedImageKey = "Report";
        BuildReportNode(reportRoot, report, aSelObj);
        EndUpdate();
        Cursor = oldCursor;
        reportRoot.Expand();
        // Nodes.Clear leaves no selection, so when aSelObj matched no node the root becomes
        // selected. This also keeps the EnsureVisible call below from running on null.
        if (SelectedNode == null)
        {
          SelectedNode = reportRoot;
        }
        SelectedNode.EnsureVisible();
      }
      catch (Exception ex)
      {
        // Balances the BeginUpdate above, so that a failure during the build does not leave the
        // tree with painting suspended.
        EndUpdate();
        errors.Add(ex.Message);
      }
      finally
      {
        // Always sets the default cursor at the end, whether or not the build succeeded.
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Sets Tag, Text and both image keys for a node from its model object. The image keys must
    /// match the names given to the image list in InitializeComponent. The checks are independent
    /// ifs, so an object of a type not listed leaves the node unchanged.
    /// </summary>
    private void SetNodeProperties(TreeNode aNode, Object aSemObj)
		{
			if (aSemObj is KanbanReportDef)
			{
        #region type KanbanReportDef
        KanbanReportDef obj = aSemObj as KanbanReportDef;
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
        #endregion
			}
      
      if(aSemObj is KanbanReportDef.ClassEntry)
      {
        #region type KanbanReportDef.ClassEntry
        KanbanReportDef.ClassEntry obj = aSemObj as KanbanReportDef.ClassEntry;
        aNode.Tag = obj;
        // Class entry nodes show ClassNameDesign rather than a Name. This is why OnNodeChanged
        // also refreshes the node when ClassName changes.
        aNode.Text = obj.ClassNameDesign;
        aNode.ImageKey = "Cell";
        aNode.SelectedImageKey = "Cell";
        #endregion        
      }

			// Query groups are wrapper objects made while the tree is built; they show the
			// translated group name.
			if (aSemObj is CustomMatrixReportDef.SqlGroup)
			{
				#region type SqlGroup
				CustomMatrixReportDef.SqlGroup obj = (CustomMatrixReportDef.SqlGroup)aSemObj;
				aNode.Tag = obj;
        aNode.Text = obj.Name;
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
				#endregion
			}

      if (aSemObj is ReportColorRule)
			{
				#region type ReportColorRule
				ReportColorRule obj = (ReportColorRule)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "ColorRule";
				aNode.SelectedImageKey = "ColorRule";
				#endregion
			}
			if (aSemObj is ReportConnectionRule)
			{
        #region type ReportConnectionRule
        ReportConnectionRule obj = (ReportConnectionRule)aSemObj;
        aNode.Tag = obj;
        aNode.Text = obj.ToString();
        aNode.ImageKey = "ConnectionRule";
        aNode.SelectedImageKey = "ConnectionRule";
        #endregion
      }
      if (aSemObj is ReportIndicatorRule)
			{
				#region type ReportIndicatorRule
				ReportIndicatorRule obj = (ReportIndicatorRule)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "IndicatorRule";
				aNode.SelectedImageKey = "IndicatorRule";
				#endregion
      }
      if (aSemObj is ReportSizeRule)
      {
        #region type ReportSizeRule
        ReportSizeRule obj = (ReportSizeRule)aSemObj;
        aNode.Tag = obj;
        aNode.Text = obj.ToString();
        aNode.ImageKey = "SizeRule";
        aNode.SelectedImageKey = "SizeRule";
        #endregion
      }
      if (aSemObj is ReportQueryDef)
			{
				#region type ReportQueryDef
				ReportQueryDef obj = (ReportQueryDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
				#endregion
			}
    }

    /// <summary>
    /// Clears and refills a report node in a fixed order: class entries (skipped for the Simple
    /// type), then the Rows, Columns and Cells groups, then color, indicator and connection rules.
    /// A report switched to Simple still keeps its Entries; only their nodes are left out.
    /// </summary>
    private void BuildReportNode(TreeNode aNode, KanbanReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

      if (anObj.Type != KanbanReportDef.ReportType.Simple)
      {
        foreach (KanbanReportDef.ClassEntry ce in anObj.Entries)
        {
          CreateClassEntryNode(aNode, ce, aSelObj);
        }
      }

			// A new SqlGroup is built on each call, so no caller can pass one of them as aSelObj,
			// and group nodes are never selected by a rebuild.
			CustomMatrixReportDef.SqlGroup group = null;
      group = new CustomMatrixReportDef.SqlGroup("Rows", SolTr.Translate("Rows"), anObj.RowQueries);
      CreateSqlGroupNode(aNode, group, aSelObj);

			group = new CustomMatrixReportDef.SqlGroup("Columns", SolTr.Translate("Columns"), anObj.ColumnQueries);
			CreateSqlGroupNode(aNode, group, aSelObj);

			group = new CustomMatrixReportDef.SqlGroup("Cells", SolTr.Translate("Cells"), anObj.CellQueries);
			CreateSqlGroupNode(aNode, group, aSelObj);

      for (int i = 0; i < anObj.ColorRules.Count; i++)
			{
				ReportColorRule obj = (ReportColorRule)anObj.ColorRules[i];
				CreateColorRuleNode(aNode, obj, aSelObj);
			}

      for (int i = 0; i < anObj.IndicatorRules.Count; i++)
      {
        ReportIndicatorRule obj = (ReportIndicatorRule)anObj.IndicatorRules[i];
        CreateIndicatorRuleNode(aNode, obj, aSelObj);
      }

      for (int i = 0; i < anObj.ConnectionRules.Count; i++)
      {
        ReportConnectionRule obj = (ReportConnectionRule)anObj.ConnectionRules[i];
        CreateConnectionRuleNode(aNode, obj, aSelObj);
      }

    }

    /// <summary>
    /// Class entries go right after the last class entry child, or at position 0 when there is
    /// none, so they stay at the top. For example, children [E1, Rows, Columns, Cells] give 1.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, KanbanReportDef.ClassEntry anObj)
    {
      int insertPos = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        if (aParentNode.Nodes[i].Tag is KanbanReportDef.ClassEntry)
        {
          insertPos = i + 1;
          break;
        }
      }
      return insertPos;
    }

    /// <summary>
    /// Color rules go after the last group, class entry or color rule. For example, children [Rows,
    /// Columns, Cells, I1] give 3, which places the new rule before the indicator rule I1.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportColorRule anObj)
    {
      int insertPos = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is CustomMatrixReportDef.SqlGroup ||
            node.Tag is KanbanReportDef.ClassEntry ||
            node.Tag is ReportColorRule)
        {
          insertPos = i + 1;
          break;
        }
      }
      return insertPos;
    }
    /// <summary>
    /// Color and indicator rule nodes do not stop this backward scan. A connection rule therefore
    /// lands right after the last group or last connection rule, ahead of any color or indicator
    /// rules. For example, [Rows, Columns, Cells, C1, I1] gives 3.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportConnectionRule anObj)
    {
      int insertPos = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is CustomMatrixReportDef.SqlGroup ||
            node.Tag is KanbanReportDef.ClassEntry ||
            node.Tag is ReportConnectionRule)
        {
          insertPos = i + 1;
          break;
        }
      }
      return insertPos;
    }
    /// <summary>
    /// Indicator rules go after the last group, class entry, color rule or indicator rule, and so
    /// come before any connection rules found later in the list.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportIndicatorRule anObj)
    {
      int insertPos = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        TreeNode node = aParentNode.Nodes[i];
        if (node.Tag is CustomMatrixReportDef.SqlGroup ||
            node.Tag is KanbanReportDef.ClassEntry ||
            node.Tag is ReportColorRule ||
            node.Tag is ReportIndicatorRule)
        {
          insertPos = i + 1;
          break;
        }
      }
      return insertPos;
    }

    /// <summary>
    /// Within a query group, a query goes after the last query child, or at position 0 when the
    /// group is empty.
    /// </summary>
    private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
    {
      int insertPos = 0;
      for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
      {
        if (aParentNode.Nodes[i].Tag is ReportQueryDef)
        {
          insertPos = i + 1;
          break;
        }
      }
      return insertPos;
    }

    /// <summary>
    /// Group nodes are appended rather than inserted, so their order is the order in which
    /// BuildReportNode creates them.
    /// </summary>
    private void CreateSqlGroupNode(TreeNode aParentNode, CustomMatrixReportDef.SqlGroup anObj, Object aSelObj)
		{
			TreeNode anode = aParentNode.Nodes.Add(anObj.Name);
			if (anObj == aSelObj)
			{
				SelectedNode = anode;
			}
			BuildSqlGroupNode(anode, anObj, aSelObj);
		}

		/// <summary>
		/// Adds one child node per entry in the group's Queries list; each entry is cast to
		/// ReportQueryDef.
		/// </summary>
		private void BuildSqlGroupNode(TreeNode aNode, CustomMatrixReportDef.SqlGroup anObj, Object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				ReportQueryDef obj = (ReportQueryDef)anObj.Queries[i];
				CreateQueryNode(aNode, obj, aSelObj);
			}
		}

		/// <summary>
		/// The query node is placed by GetInsertPosition and becomes selected when the query is the
		/// same instance as aSelObj.
		/// </summary>
		private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, Object aSelObj)
		{
      int insertPos = GetInsertPosition(aParentNode, anObj);
      TreeNode anode = aParentNode.Nodes.Insert(insertPos, anObj.Name);
			if (anObj == aSelObj)
			{
				SelectedNode = anode;
			}
			BuildQueryNode(anode, anObj, aSelObj);
		}

		/// <summary>
		/// Takes an AlfaSearchEntry, and query definitions are passed here. A query node has no
		/// children, so rebuilding it only resets its tag, text and image.
		/// </summary>
		private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, Object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

    #region Entries
    /// <summary>
    /// Inserts the entry node at the top group of the report's children and selects it when it is
    /// the same instance as aSelObj.
    /// </summary>
    private void CreateClassEntryNode(TreeNode aParentNode, KanbanReportDef.ClassEntry anObj, Object aSelObj)
    {
      int insertPos = GetInsertPosition(aParentNode, anObj);
      TreeNode anode = aParentNode.Nodes.Insert(insertPos, anObj.ClassNameDesign);
      if (anObj == aSelObj)
      {
        SelectedNode = anode;
      }
      BuildClassEntryNode(anode, anObj, aSelObj);
    }

    /// <summary>
    /// Class entry nodes have no children; a rebuild refreshes only the node itself, for example
    /// after a paste replaces the entry.
    /// </summary>
    private void BuildClassEntryNode(TreeNode aNode, KanbanReportDef.ClassEntry anObj, Object aSelObj)
    {
      aNode.Nodes.Clear();

      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Same create-then-build pattern as the other rule kinds: insert at the computed position,
    /// select on an instance match, then set the node properties.
    /// </summary>
    private void CreateConnectionRuleNode(TreeNode aParentNode, ReportConnectionRule anObj, Object aSelObj)
    {
      int insertPos = GetInsertPosition(aParentNode, anObj);
      TreeNode anode = aParentNode.Nodes.Insert(insertPos, anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = anode;
      }
      BuildConnectionRuleNode(anode, anObj, aSelObj);
    }
    /// <summary>
    /// Creates a color rule node at its computed position and selects it when the rule is the same
    /// instance as aSelObj.
    /// </summary>
    private void CreateColorRuleNode(TreeNode aParentNode, ReportColorRule anObj, Object aSelObj )
		{
      int insertPos = GetInsertPosition(aParentNode, anObj);
      TreeNode anode = aParentNode.Nodes.Insert(insertPos, anObj.Name);
			if (anObj == aSelObj)
			{
				SelectedNode = anode;
			}
			BuildColorRuleNode(anode, anObj, aSelObj);
		}

    /// <summary>
    /// Color rule nodes are leaves. A rebuild re-reads the tag, text and icon from the rule object
    /// that is passed in.
    /// </summary>
    private void BuildColorRuleNode(TreeNode aNode, ReportColorRule anObj, Object aSelObj)
		{
			aNode.Nodes.Clear();

			SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Creates an indicator rule node at its computed position and selects it when the rule is the
    /// same instance as aSelObj.
    /// </summary>
    private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj, Object aSelObj)
    {
      int insertPos = GetInsertPosition(aParentNode, anObj);
      TreeNode anode = aParentNode.Nodes.Insert(insertPos, anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = anode;
      }
      BuildIndicatorRuleNode(anode, anObj, aSelObj);
    }

    /// <summary>
    /// Indicator rule nodes are leaves. Paste calls this to point the existing node at the
    /// replacement rule.
    /// </summary>
    private void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj, Object aSelObj)
    {
      aNode.Nodes.Clear();

      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Connection rule nodes are leaves. Paste calls this to point the existing node at the
    /// replacement rule.
    /// </summary>
    private void BuildConnectionRuleNode(TreeNode aNode, ReportConnectionRule anObj, Object aSelObj)
    {
      aNode.Nodes.Clear();

      SetNodeProperties(aNode, anObj);
    }
    #endregion

    /// <summary>
    /// Walks from aNode up to the root and returns the first node whose Tag is exactly aType or a
    /// subclass of it. Returns null when the root is passed without a match. aNode must not be
    /// null.
    /// </summary>
    private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
    {
      while (true)
      {
        if (aNode.Tag != null)
        {
          Type objType = aNode.Tag.GetType();
          if (objType.Equals(aType) || objType.IsSubclassOf(aType))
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

    private TreeNode GetCurrentReportNode(TreeNode aNode)
    {
      // Finds the nearest ancestor, or the node itself, that holds a MatrixDiagramReportDef.
      return GetCurrentTypeNode(aNode, typeof(MatrixDiagramReportDef));
    }

    private KanbanReportDef GetCurrentReport(TreeNode aNode)
    {
      // The Tag is returned only when its runtime type is MatrixDiagramReportDef or derives from
      // it, and is also a KanbanReportDef; in every other case the result is null.
      TreeNode reportNode = GetCurrentTypeNode(aNode, typeof(MatrixDiagramReportDef));
      if (reportNode != null)
      {
        return reportNode.Tag as KanbanReportDef;
      }
      return null;
    }

		/// <summary>
		/// Tests whether aParentNode is the parent of aNode or of any of its ancestors; aNode
		/// itself is never compared. When aParentNode is null, any non-null node matches, because
		/// the root's Parent is null.
		/// </summary>
		private bool HasParent(TreeNode aNode, TreeNode aParentNode)
		{
			bool hasParentNode = false;
			for (; aNode != null; aNode = aNode.Parent)
			{
				if (aNode.Parent == aParentNode)
				{
					hasParentNode = true;
					break;
				}
			}
			return hasParentNode;
		}

		/// <summary>
		/// Shows the selected node's object in the property grid through a new descriptor for its
		/// type, and subscribes OnNodeChanged so that edits update the tree. The caption is cleared
		/// first, so it stays empty when there is no grid or no node.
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
			// The previous object is cleared first, so a node whose Tag matches no type below
			// leaves the grid empty.
			propGrid.SelectedObject = null;
      captionLabel.Text = aNode.Text;
      AlfaObjDescriptor descr = null;

      if (aNode.Tag is KanbanReportDef)
			{
				KanbanReportDef obj = (KanbanReportDef)aNode.Tag;
				descr = new KanbanReportDescriptor(propGrid, obj);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
      if (aNode.Tag is KanbanReportDef.ClassEntry)
      {
        KanbanReportDef.ClassEntry obj = (KanbanReportDef.ClassEntry)aNode.Tag;
        descr = new KanbanReportClassEntryDescriptor(propGrid, obj);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
			if (aNode.Tag is ReportColorRule)
			{
				ReportColorRule obj = (ReportColorRule)aNode.Tag;
				descr = new ReportColorRuleDescriptor(propGrid, obj);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
      if (aNode.Tag is ReportIndicatorRule)
      {
        ReportIndicatorRule obj = (ReportIndicatorRule)aNode.Tag;
        // The indicator rule descriptor also receives the evaluation-to-indicator name map built
        // at load.
        descr = new ReportIndicatorRuleDescriptor(propGrid, obj, evTypeHash);
        propGrid.SelectedObject = descr;
        // Method changes are subscribed only for report and class entry descriptors; rule and
        // query descriptors report member changes only.
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
      if (aNode.Tag is ReportConnectionRule)
      {
        ReportConnectionRule obj = (ReportConnectionRule)aNode.Tag;
        descr = new ReportConnectionRuleDescriptor(propGrid, obj);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
      if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef obj = (ReportQueryDef)aNode.Tag;
				descr = new ReportQueryBaseDescriptor(propGrid, obj);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		/// <summary>
		/// Runs after each property edit in the grid. It updates tech info where the object
		/// supports it, rebuilds the report subtree when the report Type changes, and refreshes
		/// node text after a rename.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
			{
				return;
			}
			object anObj = SelectedNode.Tag;
			if (anObj is IIxviDexInfo)
			{
				((IIxviDexInfo)anObj).TechInfo.ChangeTechInfo();
			}
			KanbanReportDef rdef = GetCurrentReport(aNode);

      // Changing the report Type can add or remove the class entry nodes, so the selected node is
      // rebuilt as a report. This assumes the selected node is the report root, which it is when
      // the report descriptor raised the change.
      if (e.Property.Name == "Type" && e.NewValue is KanbanReportDef.ReportType)
      {
        BeginUpdate();
        BuildReportNode(SelectedNode, rdef, rdef);
        EndUpdate();
      }

			// Only Name and ClassName affect node text, so only those edits refresh the node
			// itself.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				BeginUpdate();
				SetNodeProperties(SelectedNode, aNode.Tag);
				EndUpdate();
			}
			// Re-reads all grid values, since one change may alter other values shown by the
			// descriptor.
			propGrid.Refresh();
		}

		#region ContextMenu
		/// <summary>
		/// Right-click handler. It first selects the node under the pointer, because every command
		/// then works on SelectedNode, and then builds a menu that depends on the node's Tag type.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			TreeNode aNode = GetNodeAt(new Point(e.X, e.Y));
			if (aNode == null)
			{
				return;
			}
			SelectedNode = aNode;
			currentContextMenu = new AlfaContextMenu();
			AlfaUniEntry miNew = null;
			if (aNode.Tag is KanbanReportDef)
			{
        // Class entries can be added only when the report type is not Simple, which matches
        // BuildReportNode hiding entries for that type.
        if ((aNode.Tag as KanbanReportDef).Type != KanbanReportDef.ReportType.Simple)
        {
          #region Add New Class Entry
          miNew = new AlfaUniEntry("addNewClassEntry", SolTr.Translate("Add New Class Entry"), null, false);
          miNew.Handler = miNew.Handler + new ActionHandler(CmAddNewClassEntry);
          currentContextMenu.Entries.Add(miNew);
          #endregion
        }

				#region Add New Color Rule
				miNew = new AlfaUniEntry("addNewColorRule",SolTr.Translate("Add New Color Rule"), null, false);
				miNew.Handler = miNew.Handler + new ActionHandler(CmAddNewColorRule);
				currentContextMenu.Entries.Add(miNew);
				#endregion

				#region Add New Indicator Rule
				miNew = new AlfaUniEntry("addNewIndicatorRule",SolTr.Translate("Add New Indicator Rule"), null, false);
				miNew.Handler = miNew.Handler + new ActionHandler(CmAddNewIndicatorRule);
				currentContextMenu.Entries.Add(miNew);
				#endregion

				#region Add New Connection Rule
				miNew = new AlfaUniEntry("addNewConnectionRule",SolTr.Translate("Add New Connection Rule"), null, false);
				miNew.Handler = miNew.Handler + new ActionHandler(CmAddNewConnectionRule);
				currentContextMenu.Entries.Add(miNew);
				#endregion

        currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());

			}
			else if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
			{
				#region Add New Query
				miNew = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
				miNew.Handler = miNew.Handler + new ActionHandler(CmAddNewQuery);
				currentContextMenu.Entries.Add(miNew);
				#endregion
        currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
      }

			// Cut and Delete are left off the report root and the query groups; every other node
			// gets them, subject to their enablers.
			if (!(aNode.Tag is KanbanReportDef)
        && !(aNode.Tag is CustomMatrixReportDef.SqlGroup))
			{
				#region Cut Item
				miNew = AlfaMenuManager.CreateCutEntry();
				miNew.Handler = miNew.Handler + new ActionHandler(CmCut);
				miNew.Enabler = miNew.Enabler + new ItemEnabler(CeCut);
				currentContextMenu.AddEntry(miNew);
				#endregion
      }

			#region Copy Item
			miNew = AlfaMenuManager.CreateCopyEntry();
			miNew.Handler = miNew.Handler + new ActionHandler(CmCopy);
			miNew.Enabler = miNew.Enabler + new ItemEnabler(CeCopy);
			currentContextMenu.AddEntry(miNew);
			#endregion

			#region Paste Item
			miNew = AlfaMenuManager.CreatePasteEntry();
			miNew.Handler = miNew.Handler + new ActionHandler(CmPaste);
			miNew.Enabler = miNew.Enabler + new ItemEnabler(CePaste);
			currentContextMenu.AddEntry(miNew);
			#endregion

      if (!(aNode.Tag is KanbanReportDef)
        && !(aNode.Tag is CustomMatrixReportDef.SqlGroup))
      {
        #region Delete Item
        miNew = AlfaMenuManager.CreateDeleteEntry();
        miNew.Handler = miNew.Handler + new ActionHandler(CmDelete);
        miNew.Enabler = miNew.Enabler + new ItemEnabler(CeDelete);
        currentContextMenu.AddEntry(miNew);
        #endregion
      }
			currentContextMenu.Show(this, new Point(e.X, e.Y));
		}
    #endregion

    #region Copy - Paste param ReportItemsNode

    /// <summary>
    /// Cut is a copy followed by a delete. When the delete confirmation is declined, the item stays
    /// in place but the clipboard already holds its copy.
    /// </summary>
    private void CmCut(AlfaUniEntry anEntry)
		{
			CmCopy(anEntry);
			CmDelete(anEntry);
		}

		/// <summary>
		/// Cut is enabled exactly when Delete is, which in turn follows Copy.
		/// </summary>
		private void CeCut(AlfaUniEntry entry)
		{
			CeDelete(entry);
		}

		/// <summary>
		/// Serializes the selected node's object inside a DefFragment root element into a UTF-8
		/// memory stream, reads it back as a string and places that string on the clipboard. A Tag
		/// that is not IAlfaXmlSerializable produces an empty DefFragment.
		/// </summary>
		private void CmCopy(AlfaUniEntry anEntry)
		{
			string docStr = "";
			AlfaXmlWriter writer = null;
			StreamReader reader = null;
			try
			{
				TreeNode aNode = SelectedNode;
				if (aNode == null)
				{
					return;
				}
				MemoryStream memStr = new MemoryStream();
				writer = new AlfaXmlWriter(memStr, Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("DefFragment");
				IAlfaXmlSerializable serObj = aNode.Tag as IAlfaXmlSerializable;
				if (serObj != null)
				{
					serObj.WriteXml(writer);
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();

				// The writer leaves the stream positioned at its end, so it is rewound before the
				// text is read back.
				memStr.Position = 0;
				reader = new StreamReader(memStr, Encoding.UTF8);
				docStr = reader.ReadToEnd();
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
				return;
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
				if (reader != null)
				{
					reader.Close();
				}
			}
			try
			{
				// Passing true keeps the copied text on the clipboard after the application exits.
				Clipboard.SetDataObject(docStr, true);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
		}

		/// <summary>
		/// Copy, and through it Cut and Delete, is enabled only for nodes whose Tag can write
		/// itself as XML.
		/// </summary>
		private void CeCopy(AlfaUniEntry entry)
		{
			bool isEnabled = false;
			TreeNode aNode = SelectedNode;
			if (aNode != null)
			{
				if (aNode.Tag != null && aNode.Tag is IAlfaXmlSerializable)
				{
					isEnabled = true;
				}
			}
			entry.Enabled = isEnabled;
		}

		/// <summary>
		/// Paste is enabled whenever the clipboard holds any text; whether that text is a valid
		/// definition is checked only when pasting. A clipboard exception leaves Paste disabled.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
		{
			bool isEnabled = false;
			if (SelectedNode != null)
			{
				try
				{
					IDataObject dataObj = Clipboard.GetDataObject();
					if (dataObj.GetDataPresent(DataFormats.Text))
					{
						isEnabled = true;
					}
				}
				catch
				{
				}
			}
			entry.Enabled = isEnabled;
		}

		/// <summary>
		/// Reads clipboard text, preferring Unicode text over plain text, and passes an XML reader
		/// to the paste routine for the selected node's type. Any exception is shown as a warning,
		/// and the reader is always closed.
		/// </summary>
		private void CmPaste(AlfaUniEntry anEntry)
		{
			XmlTextReader reader = null;
			try
			{
				TreeNode aNode = SelectedNode;
				if (aNode == null)
				{
					return;
				}
				IDataObject dataObj = Clipboard.GetDataObject();

				if (dataObj.GetDataPresent(DataFormats.UnicodeText))
				{
					reader = new XmlTextReader(new StringReader((string)dataObj.GetData(DataFormats.UnicodeText)));
				}
				else if (dataObj.GetDataPresent(DataFormats.Text))
				{
					reader = new XmlTextReader(new StringReader((string)dataObj.GetData(DataFormats.Text)));
				}
				else
				{
					return;
				}
        if (aNode.Tag is KanbanReportDef)
        {
          PasteInReport(reader, aNode);
        }
        if (aNode.Tag is KanbanReportDef.ClassEntry)
        {
          PasteInClassEntry(reader, aNode);
        }
        if (aNode.Tag is ReportColorRule)
        {
          PasteInColorRule(reader, aNode);
        }
        if (aNode.Tag is ReportIndicatorRule)
        {
          PasteInIndicatorRule(reader, aNode);
        }
        if (aNode.Tag is ReportConnectionRule)
        {
          PasteInConnectionRule(reader, aNode);
        }
        if (aNode.Tag is ReportQueryDef)
        {
          PasteInReportQuery(reader, aNode);
        }
        if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
        {
          PasteInQueriesGroup(reader, aNode);
        }
      }
			catch (Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
				return;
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
    /// Scans forward to the first element whose name is one the report accepts; the DefFragment
    /// wrapper and other element names are skipped. A full report replaces the current one, while
    /// class entries and rules are added to it. The warning is shown when no accepted element is
    /// found.
    /// </summary>
    private void PasteInReport(XmlReader reader, TreeNode aNode)
		{
      KanbanReportDef rdef = aNode.Tag as KanbanReportDef;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
          if (reader.Name == "KanbanReportDef")
					{
						#region type KanbanReportDef
						// Declining the confirmation ends the paste silently, without the warning.
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report?")))
						{
							return;
						}
            KanbanReportDef newRport = new KanbanReportDef(ms);
            newRport.ReadXml(reader);
            // The pasted report keeps the current report's name and becomes the field that
            // OnClosing saves. The same root node is then rebuilt over it.
            newRport.Name = rdef.Name;
            report = newRport;
            BeginUpdate();
            BuildReportNode(aNode, newRport, newRport);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            #endregion
            return;
					}
          if (reader.Name == "ClassEntry")
          {
            #region type ClassEntry
            KanbanReportDef.ClassEntry defClEntry = new KanbanReportDef.ClassEntry();
            defClEntry.ReadXml(reader);
            // A pasted class entry is added under its own name, without the unique-name step that
            // rules get.
            rdef.Entries.Add(defClEntry);
            BeginUpdate();
            CreateClassEntryNode(aNode, defClEntry, defClEntry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            #endregion
            return;
          }
          if (reader.Name == "ColorRule")
					{
						#region type ColorRule
						ReportColorRule defColRule = new ReportColorRule();
						defColRule.ReadXml(reader);
            // The pasted name is replaced by what GetUniqueName returns for it among the existing
            // color rules before the rule is added.
            defColRule.Name = rdef.ColorRules.GetUniqueName(defColRule.Name);
            rdef.ColorRules.Add(defColRule);
						BeginUpdate();
						CreateColorRuleNode(aNode, defColRule, defColRule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						#endregion
						return;
					}
					if (reader.Name == "IndicatorRule")
					{
						#region type IndicatorRule
						ReportIndicatorRule defIndRule = new ReportIndicatorRule();
						defIndRule.ReadXml(reader);
						defIndRule.Name = rdef.IndicatorRules.GetUniqueName(defIndRule.Name);
        		rdef.IndicatorRules.Add(defIndRule);
						BeginUpdate();
						CreateIndicatorRuleNode(aNode, defIndRule, defIndRule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						#endregion
						return;
          }
          if (reader.Name == "ConnectionRule")
          {
            #region type ConnectionRule
            ReportConnectionRule defConRule = new ReportConnectionRule();
            defConRule.ReadXml(reader);
            defConRule.Name = rdef.ConnectionRules.GetUniqueName(defConRule.Name);
            rdef.ConnectionRules.Add(defConRule);
            BeginUpdate();
            CreateConnectionRuleNode(aNode, defConRule, defConRule);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            #endregion
            return;
          }
        }
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

    /// <summary>
    /// Adds the first Query element found to the selected group, under the name GetUniqueName
    /// returns for it, and selects the new node.
    /// </summary>
    private void PasteInQueriesGroup(XmlReader reader, TreeNode aNode)
		{
			KanbanReportDef report = GetCurrentReport(aNode);
			CustomMatrixReportDef.SqlGroup group = (CustomMatrixReportDef.SqlGroup)aNode.Tag;
			while (reader.Read())
			{
				#region Paste  reportQuery
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					ReportQueryDef qdef = new ReportQueryDef();
					qdef.ReadXml(reader);
					qdef.Name = group.Queries.GetUniqueName(qdef.Name);
					group.Queries.Add(qdef);
					BeginUpdate();
					CreateQueryNode(aNode, qdef, qdef);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
				#endregion
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected class entry with the pasted one at the same index in Entries, so its
    /// order is kept. The pasted entry keeps its own class name.
    /// </summary>
    private void PasteInClassEntry(XmlReader reader, TreeNode aNode)
    {
      KanbanReportDef rdef = GetCurrentReport(aNode);
      KanbanReportDef.ClassEntry cldef = aNode.Tag as KanbanReportDef.ClassEntry;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "ClassEntry")
          {
            #region type ClassEntry
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the class entry?")))
            {
              return;
            }
            KanbanReportDef.ClassEntry defClEntry = new KanbanReportDef.ClassEntry();
            defClEntry.ReadXml(reader);
            int index = rdef.Entries.IndexOfObject(cldef);
            rdef.Entries.RemoveAt(index);
            rdef.Entries.Insert(index, defClEntry);
            BeginUpdate();
            BuildClassEntryNode(aNode, defClEntry, defClEntry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            #endregion
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected color rule with the pasted one at the same index, keeping the old
    /// rule's name. The existing node is rebuilt over the new object.
    /// </summary>
    private void PasteInColorRule(XmlReader reader, TreeNode aNode)
		{
			MatrixDiagramReportDef rdef = GetCurrentReport(aNode);
			ReportColorRule rule = (ReportColorRule)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "ColorRule")
					{
						#region type ColorRule
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace Color Rule content?")))
						{
							return;
						}
						ReportColorRule defColRule = new ReportColorRule();
						defColRule.ReadXml(reader);
            defColRule.Name = rule.Name;
            int index = rdef.ColorRules.IndexOfObject(rule);
            rdef.ColorRules.RemoveAt(index);
            rdef.ColorRules.Insert(index, defColRule);
            BeginUpdate();
						BuildColorRuleNode(aNode, defColRule, defColRule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						#endregion
						return;
					}
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Replaces the selected indicator rule in place, with the same index and name, after
		/// confirmation.
		/// </summary>
		private void PasteInIndicatorRule(XmlReader reader, TreeNode aNode)
		{
			MatrixDiagramReportDef rdef = GetCurrentReport(aNode);
			ReportIndicatorRule rule = (ReportIndicatorRule)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "IndicatorRule")
					{
						#region type IndicatorRule
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the indicator rule?")))
						{
							return;
						}
            ReportIndicatorRule defIndicRule = new ReportIndicatorRule();
            defIndicRule.ReadXml(reader);
						defIndicRule.Name = rule.Name;
        		int index = rdef.IndicatorRules.IndexOfObject(rule);
        		rdef.IndicatorRules.RemoveAt(index);
        		rdef.IndicatorRules.Insert(index, defIndicRule);
            BeginUpdate();
						BuildIndicatorRuleNode(aNode, defIndicRule, defIndicRule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						#endregion
						return;
					}
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

     /// <summary>
     /// Replaces the selected connection rule in place, with the same index and name, after
     /// confirmation.
     /// </summary>
     private void PasteInConnectionRule(XmlReader reader, TreeNode aNode)
    {
      MatrixDiagramReportDef rdef = GetCurrentReport(aNode);
      ReportConnectionRule rule = (ReportConnectionRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "ConnectionRule")
          {
            #region type connectionRule
            if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the connection rule?")))
            {
              return;
            }
            ReportConnectionRule defConnRule = new ReportConnectionRule();
            defConnRule.ReadXml(reader);
            defConnRule.Name = rule.Name;
            int index = rdef.ConnectionRules.IndexOfObject(rule);
            rdef.ConnectionRules.RemoveAt(index);
            rdef.ConnectionRules.Insert(index, defConnRule);
            BeginUpdate();
            BuildConnectionRuleNode(aNode, defConnRule, defConnRule);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            #endregion
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// The owning group is taken from the parent node's Tag, so the query node must sit directly
    /// under a group node. The replacement keeps the old query's name and position.
    /// </summary>
    private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
		{
		  KanbanReportDef report = GetCurrentReport(aNode);
		  CustomMatrixReportDef.SqlGroup group = (CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag;
      ReportQueryDef queryDef = (ReportQueryDef)aNode.Tag;
      while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element )
				{
					if (reader.Name == "Query")
					{
						#region type ReportQueryDef
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report query?")))
						{
							return;
						}
              	ReportQueryDef newQueryDef = new ReportQueryDef();
          	  	newQueryDef.ReadXml(reader);
          	  	newQueryDef.Name = queryDef.Name;
        	  	int index = group.Queries.IndexOfObject(queryDef);
        	  	group.Queries.RemoveAt(index);
        	 	group.Queries.Insert(index, newQueryDef);
						BeginUpdate();
            BuildQueryNode(aNode, newQueryDef, newQueryDef);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						#endregion
						return;
					}
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

		/// <summary>
		/// Removes the selected item from the model, after a confirmation for its type, and then
		/// removes its node. Does nothing unless an ancestor node holds the report.
		/// </summary>
		private void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
			{
				return;
			}
			KanbanReportDef report = GetCurrentReport(aNode);
			if (report == null)
			{
				return;
			}

      if (aNode.Tag is ReportQueryDef)
      {
        #region Query
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
        {
          return;
        }
        ReportQueryDef queryDef = (ReportQueryDef)aNode.Tag;
        // A query is removed from the Queries list of its parent group node, not from a list on
        // the report itself.
        if (aNode.Parent.Tag is CustomMatrixReportDef.SqlGroup)
        {
          ((CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag).Queries.RemoveObject(queryDef);
        }
        #endregion
      }

      if (aNode.Tag is KanbanReportDef.ClassEntry)
      {
        #region Class Entry
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the class entry?")))
        {
          return;
        }
        KanbanReportDef.ClassEntry entryDef = aNode.Tag as KanbanReportDef.ClassEntry;
        report.Entries.RemoveObject(entryDef);
        #endregion
      }

			if (aNode.Tag is ReportColorRule)
			{
				#region ColorRule
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the color rule?")))
				{
					return;
				}
				ReportColorRule rule = (ReportColorRule)aNode.Tag;
				report.ColorRules.RemoveObject(rule);
				#endregion
			}

			if (aNode.Tag is ReportIndicatorRule)
			{
				#region IndicatorRule
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the indicator rule?")))
				{
					return;
				}
				ReportIndicatorRule rule = (ReportIndicatorRule)aNode.Tag;
				report.IndicatorRules.RemoveObject(rule);
        #endregion
			}

      if (aNode.Tag is ReportConnectionRule)
      {
        #region ConnectionRule
        if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the connection rule?")))
        {
          return;
        }
        ReportConnectionRule rule = (ReportConnectionRule)aNode.Tag;
        report.ConnectionRules.RemoveObject(rule);
        #endregion
      }

      // Every branch whose confirmation is declined has already returned, so the node is removed
      // only after its object has left the model.
      DeleteOneNode(aNode);
		}

		/// <summary>
		/// Delete uses the same rule as Copy: enabled when the Tag is XML-serializable.
		/// </summary>
		private void CeDelete(AlfaUniEntry entry)
		{
			CeCopy(entry);
		}

		/// <summary>
		/// After the removal, the next sibling becomes selected, or the parent when there is no
		/// next sibling. For example, deleting the last child under the root selects the root.
		/// </summary>
		private void DeleteOneNode(TreeNode aNode)
		{
			BeginUpdate();
			TreeNode aPrevSelected = aNode.NextNode;
			if (aPrevSelected == null)
			{
				aPrevSelected = aNode.Parent;
			}
			aNode.Remove();
			if (aPrevSelected != null)
			{
				SelectedNode = aPrevSelected;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}
		#endregion

    #region Context Menu Commands
    /// <summary>
    /// Adds a default class entry to the selected report and creates its node. Because the entry is
    /// passed as the selection object, the new node becomes selected and the grid shows it.
    /// </summary>
    protected void CmAddNewClassEntry(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null)
        {
          return;
        }
        KanbanReportDef report = SelectedNode.Tag as KanbanReportDef;
        if (report == null)
        {
          return;
        }
        KanbanReportDef.ClassEntry entry = new KanbanReportDef.ClassEntry();
        report.Entries.Add(entry);

        BeginUpdate();
        CreateClassEntryNode(SelectedNode, entry, entry);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(SelectedNode);
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
    }

    protected void CmAddNewColorRule(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
				{
					return;
				}
        // A direct cast is used, so a Tag of another type throws; the exception is caught and
        // shown as an error. The null check covers only a null Tag.
        MatrixDiagramReportDef report = (MatrixDiagramReportDef)SelectedNode.Tag;
				if (report == null)
				{
					return;
				}
				ReportColorRule rule = new ReportColorRule();
        // The default name "Color Rule" is passed through GetUniqueName against the existing color
        // rules.
        rule.Name = report.ColorRules.GetUniqueName("Color Rule");
				report.ColorRules.Add(rule);

				BeginUpdate();
				CreateColorRuleNode(SelectedNode, rule, rule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(SelectedNode);
			}
			catch (Exception e)
			{
        AlfaGui.ShowError(e.Message);
      }
		}

    protected void CmAddNewConnectionRule(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null)
        {
          return;
        }
        MatrixDiagramReportDef report = (MatrixDiagramReportDef)SelectedNode.Tag;
        if (report == null)
        {
          return;
        }
        ReportConnectionRule rule = new ReportConnectionRule();
        rule.Name = report.ConnectionRules.GetUniqueName("Connection Rule");
        report.ConnectionRules.Add(rule);

        BeginUpdate();
        CreateConnectionRuleNode(SelectedNode, rule, rule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(SelectedNode);
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
    }

    protected void CmAddNewIndicatorRule(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null)
        {
          return;
        }
        MatrixDiagramReportDef report = (MatrixDiagramReportDef)SelectedNode.Tag;
        if (report == null)
        {
          return;
        }
        ReportIndicatorRule rule = new ReportIndicatorRule();
        rule.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");

        // Gives the new rule the highest existing IndicatorIndex plus one. For example, indices 0,
        // 3 and 1 sort to 0, 1, 3, so the new rule gets 4. With no rules, the index keeps the
        // value set by the constructor.
        if (report.IndicatorRules.Count > 0)
        {
          List<ReportIndicatorRule> list = new List<ReportIndicatorRule>(report.IndicatorRules.Cast<ReportIndicatorRule>());
          list.Sort((ReportIndicatorRule x, ReportIndicatorRule y) => { return x.IndicatorIndex.CompareTo(y.IndicatorIndex); });
          rule.IndicatorIndex = list[list.Count - 1].IndicatorIndex + 1;
        }
        report.IndicatorRules.Add(rule);

        BeginUpdate();
        CreateIndicatorRuleNode(SelectedNode, rule, rule);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();
        SetPropertyGridObject(SelectedNode);
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
    }

    /// <summary>
    /// Adds a query named from "Query" through GetUniqueName to the selected group, then creates
    /// and selects its node.
    /// </summary>
    protected void CmAddNewQuery(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
				{
					return;
				}
				CustomMatrixReportDef.SqlGroup group = (CustomMatrixReportDef.SqlGroup)SelectedNode.Tag;
				ReportQueryDef query = new ReportQueryDef();
				query.Name = group.Queries.GetUniqueName("Query");
				group.Queries.Add(query);
				BeginUpdate();
				CreateQueryNode(SelectedNode, query, query);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }
        EndUpdate();

				SetPropertyGridObject(SelectedNode);
			}
			catch (Exception e)
			{
        AlfaGui.ShowError(e.Message);
      }
		}
    #endregion

    #region Windows Form Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
		{
			// The image list was created with components as its container, so disposing components
			// also disposes the image list.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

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
      this.propGrid.Location = new System.Drawing.Point(0, 29);
      this.propGrid.ModelSource = null;
      this.propGrid.Name = "propGrid";
      this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
      this.propGrid.Size = new System.Drawing.Size(518, 453);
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
      // KanbanReportDesigner
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(834, 539);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.btnPanel);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "KanbanReportDesigner";
      this.Text = "Kanban Report Assistant";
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

		private System.Windows.Forms.Label captionLabel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Panel rightPanel;
		/// <summary>
		/// Its DialogResult is OK, and it is the form's AcceptButton; OnClosing saves the
		/// definition only for that result.
		/// </summary>
		private AlfaButtonControl btnOk;
		/// <summary>
		/// Its DialogResult is Cancel, and it is the form's CancelButton, so closing through it
		/// returns false from Start and leaves the control's XML unchanged.
		/// </summary>
		private AlfaButtonControl btnCancel;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.SplitContainer splitContainer1;
    /// <summary>
    /// Its AfterSelect and MouseDown events drive the property grid and the context menu; the node
    /// wrappers above all go through it.
    /// </summary>
    private System.Windows.Forms.TreeView treeView;
    /// <summary>
    /// Image key names set in InitializeComponent must match the ImageKey strings used by
    /// SetNodeProperties and RescanTree.
    /// </summary>
    private System.Windows.Forms.ImageList imageList;
    private System.Windows.Forms.Panel btnPanel;
    /// <summary>
    /// Registered with the base class through InitBase, and given to every descriptor created in
    /// SetPropertyGridObject.
    /// </summary>
    private AlfaPropertyGrid propGrid;
    #endregion
  }
}
