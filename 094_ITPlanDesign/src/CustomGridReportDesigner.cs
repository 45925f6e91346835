/*
 * Edits a grid report definition in a modal dialog. Start opens the form, and OnLoad finds the
 * first "Presentation"/"Diagram" control of the report's view, parses its XmlDef into a
 * GridReportDef and mirrors it as a tree whose node Tags are the model objects themselves.
 * Selecting a node wraps its Tag in a descriptor shown in the property grid, and descriptor change
 * events come back through OnNodeChanged. Menu commands, drag and drop and paste change the model
 * collections first, then patch the matching nodes inside BeginUpdate/EndUpdate. OnClosing writes
 * the report back to the control's XmlDef only when the dialog closes with OK.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using ITPlanSolution;

namespace ITPlanDesign
{

/// <summary>
/// Keeps the tree and the model in step. Each node's Tag is the model object it shows, except the
/// default-attribute group node, whose Tag is the defAttrTag string. Sibling nodes appear in the
/// same order as the collections they come from. The edit paths below rely on this: they read
/// owners from node.Parent.Tag and cast Tags without further checks.
/// </summary>
public class CustomGridReportDesigner : ReportDesignerBase
{
	private SplitContainer splitContainer1;
	private System.Windows.Forms.TreeView treeView;
	private ImageList imageList;

	/// <summary>
	/// Root definition being edited. PasteInReport can replace it with a new instance, and
	/// OnClosing serializes whichever instance this field holds when the dialog closes.
	/// </summary>
	private GridReportDef report;
	private AlfaPropertyGrid propGrid;
	private System.ComponentModel.IContainer components;
	/// <summary>
	/// Built once in OnLoad and handed to each indicator-rule descriptor that SetPropertyGridObject
	/// creates.
	/// </summary>
	private System.Collections.Hashtable evTypeHash;
	/// <summary>
	/// Tag of the "Default Attribute Items" group node. IsDefAttrNode and CmDelete match it by
	/// string value, so no model object can be taken for it.
	/// </summary>
	private string defAttrTag = "DefaultAttributeItems";
    /// <summary>
    /// Shared by the image list setup in InitializeComponent and by SetNodeProperties, so both
    /// refer to the same image key.
    /// </summary>
    private const string ConnectionQueryImageName = "ConnectionSql";
    private Panel btnPanel;
	private AlfaButtonControl btnCancel;
	private AlfaButtonControl btnOk;
	private Panel rightPanel;
	private Panel objectCaptionPanel;
	private Label captionLabel;

	/// <summary>
	/// InitializeComponent must run before InitBase, because it creates the propGrid and
	/// captionLabel instances passed on.
	/// </summary>
	public CustomGridReportDesigner()
	{
		InitializeComponent();

		InitBase(propGrid, captionLabel);
	}

	/// <summary>
	/// Same setup as the parameterless constructor, after the base class has received the model
	/// source and report.
	/// </summary>
	public CustomGridReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
		: base(aMS, aReport)
	{
		InitializeComponent();

		InitBase(propGrid, captionLabel);
	}

	/// <summary>
	/// Opens the designer modally and reports whether the user did not cancel: only
	/// DialogResult.Cancel yields false, and any other result yields true. A report whose View is
	/// the empty string is rejected with an exception before any form is built.
	/// </summary>
	public static new bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
	{
		if(aReport.View == "")
		{
			throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
		}

		CustomGridReportDesigner f = new CustomGridReportDesigner(ms, aReport);

		DialogResult res = f.ShowDialog(aParent);
		// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is disposed
		// here once its result has been read.
		f.Dispose();

		if(res == DialogResult.Cancel)
		{
			return false;
		}

		return true;
	}

	#region Event Handlers

	/// <summary>
	/// Runs when the form loads. It builds the indicator hash, makes sure a view exists and picks
	/// the first control of the view whose Type is "Presentation" and SubType "Diagram". When no
	/// such control exists, report stays null, the tree stays empty and OnClosing has nothing to
	/// write back.
	/// </summary>
	private void OnLoad(object sender, EventArgs e)
	{
		CreateIndicatorHash();

		AlfaViewDef viewDef = alfaReport.ViewDef;
		if(viewDef == null)
		{
			// With no view definition yet, one is created through the report, so the control
			// search below has something to scan.
			viewDef = alfaReport.CreateCustomReportView(ms);
		}

		AlfaControlDefArray allControls = viewDef.GetAllControls();
		for(int i = 0; i < allControls.Count; ++i)
		{
			AlfaControlDef ctrlDef = allControls[i];
			if(ctrlDef.Type.Equals("Presentation")  && ctrlDef.SubType.Equals("Diagram"))
			{
				controlDef = ctrlDef;
				break;
			}
		}

		if(controlDef != null)
		{
			report = new GridReportDef();
			report.ReadXml(controlDef.XmlDef);

			// The root node text comes from alfaReport.Name, so the model name is set to match it
			// and agrees with the text SetNodeProperties writes later.
			report.Name = alfaReport.Name;
			RescanTree(null);
		}
	}

	private void CreateIndicatorHash()
	{
		evTypeHash = ReportIndicatorRuleManager.CreateIndicatorHashByEvaluationType(ms);
	}

	/// <summary>
	/// Commits the edited model only when the dialog closes with OK and both the control and the
	/// report exist. On Cancel the control's XmlDef keeps its previous content and the in-memory
	/// edits are dropped.
	/// </summary>
	private void OnClosing(object sender, FormClosingEventArgs e)
	{
		if((DialogResult == DialogResult.OK) &&
			(controlDef != null) && (report != null))
		{
			controlDef.XmlDef = report.WriteXml();
		}
	}

	#endregion


	public TreeNodeCollection Nodes
	{
		get
		{
			return treeView.Nodes;
		}
	}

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
	/// Paired with EndUpdate around the batches of tree changes below, so the tree repaints once
	/// after each batch instead of after every node.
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


	#region TreeView Event Handling

	/// <summary>
	/// Each selection change, whether from a click, the keyboard or code setting SelectedNode,
	/// rebinds the property grid and caption to the new node.
	/// </summary>
	void OnAfterSelect(object sender, TreeViewEventArgs e)
	{
		SetPropertyGridObject(SelectedNode);
		SetGridCaption(SelectedNode);
	}

	#endregion


	/// <summary>
	/// Rebuilds the whole tree from the report field. aSelObj is compared by reference with each
	/// model object as its node is created, and the matching node becomes the selection. Exceptions
	/// do not propagate: their messages go into the errors list.
	/// </summary>
	public void RescanTree(object aSelObj)
	{
		try
		{
			errors.Clear();

			Cursor c = Cursor;
			Cursor = Cursors.WaitCursor;
			BeginUpdate();

			Nodes.Clear();

			reportRoot = Nodes.Add(alfaReport.Name);
			reportRoot.Tag = report;
			reportRoot.ImageKey = "Report";
			reportRoot.SelectedImageKey = "Report";
			BuildReportNode(reportRoot, report, aSelObj);
			
			EndUpdate();
			Cursor = c;

			reportRoot.Expand();

			// When nothing matched aSelObj, as with RescanTree(null) from OnLoad, the root node is
			// selected so the property grid shows something.
			if(SelectedNode == null)
			{
				SelectedNode = reportRoot;
			}

			SelectedNode.EnsureVisible();
		}
		catch(Exception e)
		{
			errors.Add(e.Message);
		}
		finally
		{
			// Runs after success or failure, so the cursor ends as the default arrow either way.
			Cursor = Cursors.Default;
		}
	}


	/// <summary>
	/// Gives a node its Tag, text and image for one model object by trying the known types in turn;
	/// the first match wins and returns. Query nodes reach the last branch because BuildQueryNode
	/// passes them as AlfaSearchEntry. An object of none of these types, null included, leaves the
	/// node unchanged.
	/// </summary>
	private void SetNodeProperties(TreeNode aNode, Object aSemObj)
	{
		GridReportDef 			report = aSemObj as GridReportDef;
		GridReportCellDef 		cellInfo = aSemObj as GridReportCellDef;
		GridReportItemDef 		itemInfo = aSemObj as GridReportItemDef;
		ReportColorRule 		colorRuleInfo = aSemObj as ReportColorRule;
		ReportIndicatorRule 	indicatorInfo = aSemObj as ReportIndicatorRule;
		GridReportConnectionsQueryDef rcInfo = aSemObj as GridReportConnectionsQueryDef;
		AlfaSearchEntry         searchInfo = aSemObj as AlfaSearchEntry;

		if(report != null)
		{
			aNode.Tag = report;
			aNode.Text = report.Name;
            aNode.ImageKey = "Report";
            aNode.SelectedImageKey = "Report";
			return;
		}

		if(cellInfo != null)
		{
			aNode.Tag = cellInfo;
			aNode.Text = cellInfo.ToString();
            aNode.ImageKey = "Cell";
            aNode.SelectedImageKey = "Cell";
			return;
		}

		if(itemInfo != null)
		{
			aNode.Tag = itemInfo;
			aNode.Text = itemInfo.ToString();
            aNode.ImageKey = "Item";
            aNode.SelectedImageKey = "Item";
			return;
		}

		if(colorRuleInfo != null)
		{
			aNode.Tag = colorRuleInfo;
			aNode.Text = colorRuleInfo.ToString();
            aNode.ImageKey = "ColorRule";
            aNode.SelectedImageKey = "ColorRule";
			return;
		}

		if(indicatorInfo != null)
		{
			aNode.Tag = indicatorInfo;
			aNode.Text = indicatorInfo.ToString();
            aNode.ImageKey = "IndicatorRule";
            aNode.SelectedImageKey = "IndicatorRule";
			return;
		}

		if(rcInfo != null)
		{
			aNode.Tag = rcInfo;
			// Connection query nodes show this fixed translated caption, independent of the
			// object's own data.
			aNode.Text = SolTr.Translate("Connection Query");
			aNode.ImageKey = ConnectionQueryImageName;
			aNode.SelectedImageKey = ConnectionQueryImageName;
			return;
		}

		if(searchInfo != null)
		{
			aNode.Tag = searchInfo;
			aNode.Text = searchInfo.ToString();
            aNode.ImageKey = "Sql";
            aNode.SelectedImageKey = "Sql";
		}
	}

	/// <summary>
	/// Rebuilds a report node's children in a fixed order: cell nodes, then one connection query
	/// node, then the default attribute group holding report.ItemInfos. Cells added later are
	/// inserted after the last cell node, so they stay ahead of the other two. Example: with
	/// children [Cell1, Cell2, Connections, Defaults], GetInsertPosition finds Cell2 at index 1, so
	/// Cell3 goes to index 2, before Connections.
	/// </summary>
	private void BuildReportNode(TreeNode aNode, GridReportDef anObj, Object aSelObj)
	{
		aNode.Nodes.Clear();
		SetNodeProperties(aNode, anObj);

		for(int i = 0; i < anObj.Cells.Count; ++i)
		{
			// cells
			GridReportCellDef cell = anObj.Cells[i];
			CreateCellNode(aNode, cell, aSelObj);
		}

		CreateConnectionQueryNode(aNode, anObj.RootConnectionsQueryDef, aSelObj);

		// The group node gets no ImageKey, so it shows the tree's default image index 0.
		TreeNode defNode = aNode.Nodes.Add(SolTr.Translate("Default Attribute Items"));
		defNode.Tag = defAttrTag;
		
		// default attribute item infos
		for(int i = 0; i < anObj.ItemInfos.Count; ++i)
		{
			GridReportItemDef item = anObj.ItemInfos[i];
			CreateItemNode(defNode, item, aSelObj);
		}
	}

	/// <summary>
	/// Inserts a cell node at its sorted place, selects it if it is aSelObj, then fills in its
	/// subtree.
	/// </summary>
	private void CreateCellNode(TreeNode aParentNode, GridReportCellDef anObj, Object aSelObj)
	{
		int pos = GetInsertPosition(aParentNode, anObj);

		TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
		if(anObj == aSelObj)
		{
			SelectedNode = node;
		}
		BuildCellNode(node, anObj, aSelObj);
	}

    /// <summary>
    /// Always appends, unlike the other Create methods. SetNodeProperties replaces the initial text
    /// when anObj is a connections query; with a null anObj the node keeps this text and a null
    /// Tag.
    /// </summary>
    private void CreateConnectionQueryNode(TreeNode aParentNode, GridReportConnectionsQueryDef anObj, Object aSelObj)
    {
	    TreeNode node = aParentNode.Nodes.Add(SolTr.Translate("Connections Query"));
	    node.Tag = anObj;
	    if(anObj == aSelObj)
	    {
		    SelectedNode = node;
	    }

        SetNodeProperties(node, anObj);
    }

	/// <summary>
	/// Children of a cell come in the order connection query, items, color rules, indicator rules.
	/// The GetInsertPosition overloads keep nodes added later inside their own group.
	/// </summary>
	private void BuildCellNode(TreeNode aNode, GridReportCellDef anObj, Object aSelObj)
	{
		aNode.Nodes.Clear();
		SetNodeProperties(aNode, anObj);

        CreateConnectionQueryNode(aNode, anObj.CellItemsConnectionsQueryDef, aSelObj);

		// cell items
		for(int j = 0; j < anObj.Items.Count; ++j)
		{
			GridReportItemDef item = anObj.Items[j];
			CreateItemNode(aNode, item, aSelObj);
		}
		
		// cell color rules
		for(int j = 0; j < anObj.ColorRules.Count; ++j)
		{
			ReportColorRule rule = (ReportColorRule)anObj.ColorRules[j];
			CreateColorRuleNode(aNode, rule, aSelObj);
		}
		
		// cell indicator rules
		for(int j = 0; j < anObj.IndicatorRules.Count; ++j)
		{
			ReportIndicatorRule rule = (ReportIndicatorRule)anObj.IndicatorRules[j];
			CreateIndicatorRuleNode(aNode, rule, aSelObj);
		}
	}

	/// <summary>
	/// Finds where a new item node goes: just after the last sibling tagged as an item or a query,
	/// or at index 0 if there is none. Under an item node this keeps queries ahead of sub-items.
	/// Example: with children [Q1, I1], the last match is I1 at index 1, so a new item lands at
	/// index 2.
	/// </summary>
	private int GetInsertPosition(TreeNode aParentNode, GridReportItemDef anObj)
	{
		int pos = 0;
		for(int i = aParentNode.Nodes.Count - 1; i >= 0; --i)
		{
			TreeNode node = aParentNode.Nodes[i];
			if(node.Tag is GridReportItemDef ||
				node.Tag is ReportQueryDef)
			{
				pos = i + 1;
				break;
			}
		}
		
		return pos;
	}

	/// <summary>
	/// Cells go right after the last existing cell node, or first when there is none.
	/// </summary>
	private int GetInsertPosition(TreeNode aParentNode, GridReportCellDef anObj)
	{
		int pos = 0;
		for(int i = aParentNode.Nodes.Count - 1; i >= 0; --i)
		{
			TreeNode node = aParentNode.Nodes[i];
			if(node.Tag is GridReportCellDef)
			{
				pos = i + 1;
				break;
			}
		}
		
		return pos;
	}

	/// <summary>
	/// Color rules follow the last item or color rule. Example: with cell children [Item1, Color1,
	/// Indicator1], the last match is Color1 at index 1, so a new color rule is inserted at 2,
	/// ahead of Indicator1.
	/// </summary>
	private int GetInsertPosition(TreeNode aParentNode, ReportColorRule anObj)
	{
		int pos = 0;
		for(int i = aParentNode.Nodes.Count - 1; i >= 0; --i)
		{
			TreeNode node = aParentNode.Nodes[i];
			if(node.Tag is GridReportItemDef ||
				node.Tag is ReportColorRule)
			{
				pos = i + 1;
				break;
			}
		}
		
		return pos;
	}

	/// <summary>
	/// Indicator rules follow the last item, color rule or indicator rule, which keeps them after
	/// those groups.
	/// </summary>
	private int GetInsertPosition(TreeNode aParentNode, ReportIndicatorRule anObj)
	{
		int pos = 0;
		for(int i = aParentNode.Nodes.Count - 1; i >= 0; --i)
		{
			TreeNode node = aParentNode.Nodes[i];
			if(node.Tag is GridReportItemDef ||
				node.Tag is ReportColorRule ||
				node.Tag is ReportIndicatorRule)
			{
				pos = i + 1;
				break;
			}
		}
		
		return pos;
	}

	/// <summary>
	/// Queries follow only the last query. With none present they go to index 0, ahead of any
	/// sub-items of the item.
	/// </summary>
	private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
	{
		int pos = 0;
		for(int i = aParentNode.Nodes.Count - 1; i >= 0; --i)
		{
			TreeNode node = aParentNode.Nodes[i];

			if(node.Tag is ReportQueryDef)
			{
				pos = i + 1;
				break;
			}
		}
		
		return pos;
	}

	/// <summary>
	/// Builds the node's subtree through BuildItemNode, which calls back here for sub-items, so
	/// nested items are built recursively to any depth.
	/// </summary>
	private void CreateItemNode(TreeNode aParentNode, GridReportItemDef anObj, Object aSelObj)
	{
		int pos = GetInsertPosition(aParentNode, anObj);
		TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);

		if(anObj == aSelObj)
		{
			SelectedNode = node;
		}

		BuildItemNode(node, anObj, aSelObj);
	}

	/// <summary>
	/// Default attribute items are shown as leaves: their Queries and Items get no nodes even when
	/// those collections hold entries.
	/// </summary>
	private void BuildItemNode(TreeNode aNode, GridReportItemDef anObj, Object aSelObj)
	{
		aNode.Nodes.Clear();
		SetNodeProperties(aNode, anObj);
		if(anObj.DesignType == GridReportItemDef.ItemDesignType.DefAttributes)
		{
			return;
		}

		// queries
		for(int j = 0; j < anObj.Queries.Count; ++j)
		{
			// Queries are added before sub-items. GetInsertPosition(ReportQueryDef) would still
			// place a query ahead of items if this order were reversed, since a query with no
			// query sibling goes to index 0.
			ReportQueryDef query = (ReportQueryDef)anObj.Queries[j];
			CreateQueryNode(aNode, query, aSelObj);
		}

		for(int j = 0; j < anObj.Items.Count; ++j)
		{
			GridReportItemDef subItem = anObj.Items[j];
			CreateItemNode(aNode, subItem, aSelObj);
		}
	}

	private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, Object aSelObj)
	{
		int pos = GetInsertPosition(aParentNode, anObj);
		TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);

		if(anObj == aSelObj)
		{
			SelectedNode = node;
		}

		BuildQueryNode(node, anObj, aSelObj);
	}

	/// <summary>
	/// Takes the AlfaSearchEntry form of the query, so SetNodeProperties lands in its search-entry
	/// branch.
	/// </summary>
	private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, Object aSelObj)
	{
		aNode.Nodes.Clear();
		SetNodeProperties(aNode, anObj);
	}

	private void CreateColorRuleNode(TreeNode aParentNode, ReportColorRule anObj, Object aSelObj)
	{
		int pos = GetInsertPosition(aParentNode, anObj);
		TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);

		if(anObj == aSelObj)
		{
			SelectedNode = node;
		}

		BuildColorRuleNode(node, anObj, aSelObj);
	}

	private void BuildColorRuleNode(TreeNode aNode, ReportColorRule anObj, Object aSelObj)
	{
		aNode.Nodes.Clear();
		SetNodeProperties(aNode, anObj);
	}

	private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj, Object aSelObj)
	{
		int pos = GetInsertPosition(aParentNode, anObj);

		TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
		if(anObj == aSelObj)
		{
			SelectedNode = node;
		}
		BuildIndicatorRuleNode(node, anObj, aSelObj);
	}

	private void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj, Object aSelObj)
	{
		aNode.Nodes.Clear();
		SetNodeProperties(aNode, anObj);
	}

	/// <summary>
	/// Walks from aNode itself up through its parents. It returns the first node whose Tag's
	/// runtime type is aType or derives from it, or null once the root has been passed without a
	/// match. Nodes with a null Tag are skipped. Example: for a query under an item under a cell,
	/// asking for GridReportCellDef climbs two levels and returns the cell node.
	/// </summary>
	private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
	{
		TreeNode node = aNode;
		
		while(true)
		{
			if(node.Tag != null)
			{
				Type t = node.Tag.GetType();
				if(t.Equals(aType) || t.IsSubclassOf(aType))
				{
					break;
				}
			}

			if(node.Parent == null)
			{
				return null;
			}
			node = node.Parent;
		}

		return node;
	}

	private TreeNode GetCurrentReportNode(TreeNode aNode)
	{
		return GetCurrentTypeNode(aNode, typeof(GridReportDef));
	}

	private GridReportDef GetCurrentReport(TreeNode aNode)
	{
		TreeNode node = GetCurrentTypeNode(aNode, typeof(GridReportDef));
		if(node != null)
		{
			return (GridReportDef)node.Tag;
		}

		return null;
	}

	private GridReportCellDef GetCurrentCell(TreeNode aNode)
	{
		TreeNode node = GetCurrentTypeNode(aNode, typeof(GridReportCellDef));
		if(node != null)
		{
			return (GridReportCellDef)node.Tag;
		}

		return null;
	}
	
	/// <summary>
	/// Needs a non-null node; a null or non-string Tag gives false.
	/// </summary>
	private bool IsDefAttrNode(TreeNode aNode)
	{
		return aNode.Tag is string && ((string)(aNode.Tag)) == defAttrTag;
	}

	/// <summary>
	/// Looks only at the node itself and its direct children. It finds the group when started from
	/// the group or from the report root, and returns null from any other node.
	/// </summary>
	private TreeNode GetDefAttrNode(TreeNode aStartNode)
	{
		// aStartNode == GridReportDef
		if(IsDefAttrNode(aStartNode))
		{
			return aStartNode;
		}

		TreeNode node = null;
		for(int i = 0; i < aStartNode.Nodes.Count; ++i)
		{
			TreeNode n = aStartNode.Nodes[i];

			if(IsDefAttrNode(n))
			{
				node = n;
				break;
			}
		}

		return node;
	}

	private GridReportItemDef GetCurrentItem(TreeNode aNode)
	{
		TreeNode node = GetCurrentTypeNode(aNode, typeof(GridReportItemDef));
		if(node != null)
		{
			return (GridReportItemDef)node.Tag;
		}

		return null;
	}

	/// <summary>
	/// True when aParentNode is a strict ancestor of aNode, found by comparing each successive
	/// Parent. DropItemNode uses it to refuse moving an item into one of its own descendants.
	/// Example: with A &gt; B &gt; C, HasParent(C, A) sees C.Parent is B, then B.Parent is A, and
	/// returns true.
	/// </summary>
	private bool HasParent(TreeNode aNode, TreeNode aParentNode)
	{
		bool ret = false;
		while(aNode != null)
		{
			if(aNode.Parent == aParentNode)
			{
				ret = true;
				break;
			}

			aNode = aNode.Parent;
		}

		return ret;
	}

	/// <summary>
	/// Shows the node's model object in the property grid through a type-specific descriptor and
	/// subscribes OnNodeChanged to its change events. The caption is cleared first, so a null node
	/// or a null grid leaves it empty. The grid's object is cleared before a new descriptor is set,
	/// so a Tag of any other kind, such as the group string, leaves the grid empty while the
	/// caption shows the node text.
	/// </summary>
	private void SetPropertyGridObject(TreeNode aNode)
	{
		captionLabel.Text = "";

		if(propGrid == null)
		{
			return;
		}

		if(aNode == null)
		{
			return;
		}

		propGrid.SelectedObject = null;
		captionLabel.Text = aNode.Text;

        AlfaObjDescriptor               ad = null;
        GridReportDef                   repDef;
        GridReportCellDef               cellInfo;
        GridReportItemDef               itemInfo;
        ReportColorRule 				colorInfo;
        ReportIndicatorRule 			indicatorInfo;
        ReportQueryDef                  queryDef;
        GridReportConnectionsQueryDef   rcInfo;

        object o = aNode.Tag;
				if( (repDef = (o as GridReportDef)) != null)
				{
					ad = new GridReportDescriptor(propGrid, repDef);
					propGrid.SelectedObject = ad;
					((GridReportDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
					((GridReportDescriptor)ad).OnMethodChangeEvent += OnNodeChanged;
					return;
				}

				if( (cellInfo = (o as GridReportCellDef)) != null)
				{
					ad = new GridReportCellDescriptor(propGrid, cellInfo);
					propGrid.SelectedObject = ad;
					((GridReportCellDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
					((GridReportCellDescriptor)ad).OnMethodChangeEvent += OnNodeChanged;
					return;
				}

				if( (itemInfo = (o as GridReportItemDef)) != null)
				{
                    // Default attribute items and ordinary items share one model type but get
                    // different descriptors, chosen by DesignType.
                    if(itemInfo.DesignType == GridReportItemDef.ItemDesignType.DefAttributes)
                    {
                        ad = new GridReportDefaultItemDescriptor(propGrid, itemInfo);
                        propGrid.SelectedObject = ad;
                        ((GridReportDefaultItemDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
                        ((GridReportDefaultItemDescriptor)ad).OnMethodChangeEvent += OnNodeChanged;
                    }
                    else
                    {
                        ad = new GridReportItemDescriptor(propGrid, itemInfo);
                        propGrid.SelectedObject = ad;
                        ((GridReportItemDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
                        ((GridReportItemDescriptor)ad).OnMethodChangeEvent += OnNodeChanged;
                    }
					return;
				}

				if( (colorInfo = (o as ReportColorRule)) != null)
				{
					ad = new ReportColorRuleDescriptor(propGrid, colorInfo);
					propGrid.SelectedObject = ad;
					((ReportColorRuleDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
					((ReportColorRuleDescriptor)ad).OnMethodChangeEvent += OnNodeChanged;
					return;
				}

				if( (indicatorInfo = (o as ReportIndicatorRule)) != null)
				{
					// Indicator descriptors also receive evTypeHash, which OnLoad fills before the
					// tree exists. Indicator, query and connections query descriptors subscribe
					// only to member changes.
					ad = new ReportIndicatorRuleDescriptor(propGrid, indicatorInfo, evTypeHash);
					propGrid.SelectedObject = ad;
					((ReportIndicatorRuleDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
					return;
				}

				if( (queryDef = (o as ReportQueryDef)) != null)
				{
					ad = new ReportQueryDescriptor(propGrid, queryDef);
					propGrid.SelectedObject = ad;
					((ReportQueryDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
					return;
				}

                if( (rcInfo = (o as GridReportConnectionsQueryDef)) != null)
                {
                    ad = new GridReportConnectionsQueryDescriptor(propGrid, rcInfo);
                    propGrid.SelectedObject = ad;
	                ((GridReportConnectionsQueryDescriptor)ad).OnMemberChangeEvent += OnNodeChanged;
	                return;
                }
	}

	/// <summary>
	/// Handles a property edit from the current descriptor. Objects implementing IIxviDexInfo get
	/// ChangeTechInfo called on their TechInfo. Only a change to a property named "Name" or
	/// "ClassName" rewrites the node through SetNodeProperties; the grid is refreshed after any
	/// change.
	/// </summary>
	public void OnNodeChanged(object sender, AlfaDEventArgs e)
	{
		TreeNode node = SelectedNode;
		if(node == null)
		{
			return;
		}

		Object o = SelectedNode.Tag;
		if(o is IIxviDexInfo)
		{
			((IIxviDexInfo)o).TechInfo.ChangeTechInfo();
		}

		GridReportDef rep = GetCurrentReport(node);
		if(e.Property.Name == "Name" ||
			e.Property.Name == "ClassName")
		{
			BeginUpdate();
			SetNodeProperties(SelectedNode, node.Tag);
			EndUpdate();
		}

		propGrid.Refresh();
	}

	/// <summary>
	/// Builds the right-click menu for the node under the pointer. The node is selected first,
	/// because the command handlers read SelectedNode rather than the click position. The "Add"
	/// entries depend on the Tag. Cut, copy, paste and delete are added for all nodes except
	/// connection query nodes, and the report root gets no cut or delete. The enablers decide later
	/// whether each entry is active.
	/// </summary>
	private void OnMouseDown(object sender, MouseEventArgs e)
	{
		if(e.Button != MouseButtons.Right)
		{
			return;
		}

		// insure selection of the node under the mouse pointer
		TreeNode node = GetNodeAt(new Point(e.X, e.Y));
		if(node == null)
		{
			return;
		}
		SelectedNode = node;

		currentContextMenu = new AlfaContextMenu();

		AlfaUniEntry tsi = null;

		if(node.Tag is GridReportDef)
		{
			tsi = new AlfaUniEntry ("addNewCell", SolTr.Translate("Add New Cell"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewCell);
			currentContextMenu.Entries.Add(tsi);

			tsi = new AlfaUniEntry ("addNewDefItem", SolTr.Translate("Add New Default Attributes Item"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewDefItem);
			currentContextMenu.Entries.Add(tsi);

			currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
		}
		else if(node.Tag is GridReportCellDef)
		{
			tsi = new AlfaUniEntry ("addNewItem", SolTr.Translate("Add New Item"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewItem);
			currentContextMenu.Entries.Add(tsi);

			tsi = new AlfaUniEntry ("addNewColorRule", SolTr.Translate("Add New Color Rule"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewColorRule);
			currentContextMenu.Entries.Add(tsi);

			tsi = new AlfaUniEntry ("addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewIndicatorRule);
			currentContextMenu.Entries.Add(tsi);

			currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
		}
		else if(node.Tag is GridReportItemDef && !IsDefAttrNode(node.Parent))
		{
			// Items under the default attribute group fail this branch's parent test and are not
			// the group node either, so they get only the edit entries.
			tsi = new AlfaUniEntry ("addNewItem", SolTr.Translate("Add New Item"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewItem);
			currentContextMenu.Entries.Add(tsi);

			tsi = new AlfaUniEntry ("addNewQuery", SolTr.Translate("Add New Query"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewQuery);
			currentContextMenu.Entries.Add(tsi);

			currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
		}
		else if(IsDefAttrNode(node))
		{
			tsi = new AlfaUniEntry ("addNewDefItem", SolTr.Translate("Add New Default Attributes Item"), null, false);
			tsi.Handler = tsi.Handler + new ActionHandler(CmAddNewDefItem);
			currentContextMenu.Entries.Add(tsi);

			currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
		}

		if(!(node.Tag is GridReportConnectionsQueryDef))
		{
			if(!(node.Tag is GridReportDef))
			{
				tsi = AlfaMenuManager.CreateCutEntry();
				tsi.Handler = tsi.Handler + new ActionHandler(CmCut);
				tsi.Enabler = tsi.Enabler + new ItemEnabler(CeCut);
				currentContextMenu.AddEntry(tsi);
			}

			tsi = AlfaMenuManager.CreateCopyEntry();
			tsi.Handler = tsi.Handler + new ActionHandler(CmCopy);
			tsi.Enabler = tsi.Enabler + new ItemEnabler(CeCopy);
			currentContextMenu.AddEntry(tsi);

			tsi = AlfaMenuManager.CreatePasteEntry();
			tsi.Handler = tsi.Handler + new ActionHandler(CmPaste);
			tsi.Enabler = tsi.Enabler + new ItemEnabler(CePaste);
			currentContextMenu.AddEntry(tsi);

			if(!(node.Tag is GridReportDef))
			{
				tsi = AlfaMenuManager.CreateDeleteEntry();
				tsi.Handler = tsi.Handler + new ActionHandler(CmDelete);
				tsi.Enabler = tsi.Enabler + new ItemEnabler(CeDelete);
				currentContextMenu.AddEntry(tsi);
			}
		}

		currentContextMenu.Show(this, new Point(e.X, e.Y));
	}

	protected void OnDoubleClick(object sender, EventArgs e)
	{
		if(SelectedNode == null)
		{
			return;
		}
		
		Object obj = SelectedNode.Tag;
		
		if(obj == null)
		{
			return;
		}
	}

	#region Drag&Drop

	/// <summary>
	/// Starts a drag only with a non-right button, and only for items, cells, color rules,
	/// indicator rules and queries. The report root, the group node and connection query nodes
	/// cannot be dragged. The dragged node is selected so the property grid follows it.
	/// </summary>
	void OnItemDrag(object sender, ItemDragEventArgs e)
	{
		if(e.Button == MouseButtons.Right)
		{
			return;
		}

		TreeNode node = (TreeNode)e.Item;
		if(node.Tag == null || node.Tag is string)
		{
			return;
		}

		if(node.Tag is GridReportItemDef ||
			node.Tag is GridReportCellDef ||
			node.Tag is ReportColorRule ||
			node.Tag is ReportIndicatorRule ||
			node.Tag is ReportQueryDef)
		{
			SelectedNode = node;
			DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
		}
	}
	
	/// <summary>
	/// Initial effect only; OnDragOver resets it as the pointer moves.
	/// </summary>
	protected void OnDragEnter(object sender, DragEventArgs e)
	{
		e.Effect = DragDropEffects.Move;
	}

	protected void OnDragLeave(object sender, System.EventArgs e)
	{
	}

	/// <summary>
	/// Decides the allowed effect for the node under the pointer, starting from None so that any
	/// combination not listed below rejects the drop. OnDragDrop later acts on the effect chosen
	/// here. Form client coordinates serve for the tree lookup; this works because the tree fills
	/// the left split panel, which starts at the form's top-left corner.
	/// </summary>
	void OnDragOver(object sender, DragEventArgs e)
	{
		e.Effect = DragDropEffects.None;

		Point ppt = PointToClient(new Point(e.X, e.Y));
		TreeNode node = GetNodeAt(ppt);
		if(node == null)
		{
			return;
		}

		// drag to position high in list, scroll up
		Int32 ptY = this.Height - ppt.Y;
		if(ptY < this.Height / 2 && ptY > 0)
		{
			TreeNode n = GetNodeAt(ppt);
			if(n.NextVisibleNode != null)
			{
				n.NextVisibleNode.EnsureVisible();
			}
		}

		// drag to position low in list, scroll down
		if(ptY > this.Height / 2 && ptY < this.Height)
		{
			TreeNode n = GetNodeAt(ppt);
			if(n.PrevVisibleNode != null)
			{
				n.PrevVisibleNode.EnsureVisible();
			}
		}

		// Only a TreeNode payload is handled; other data leaves the effect at None.
		if(!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
		{
			return;
		}

		TreeNode srcNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");

		try
		{
			if(srcNode.Tag == null || srcNode.Tag is string)
			{
				return;
			}
		}
		catch(Exception ex)
		{
			Console.WriteLine(ex.Message);
			return;
		}
		
		if(srcNode.Tag is GridReportItemDef)
		{
            GridReportItemDef item = (GridReportItemDef)srcNode.Tag;
            if(item.DesignType == GridReportItemDef.ItemDesignType.DefAttributes)
            {
                if(IsDefAttrNode(node) ||
                    node.Tag is GridReportDef)
                {
                    // Bit 8 of KeyState is the Ctrl key: held means copy, released means move.
                    // Default attribute items may only target the group node or the report root,
                    // and the drop handler finds the group from either.
                    e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                }
            }
            else
            {
                // Ordinary items may target a cell or another ordinary item, never a default
                // attribute item.
                if(node.Tag is GridReportCellDef ||
                    (node.Tag is GridReportItemDef && ((GridReportItemDef)node.Tag).DesignType != GridReportItemDef.ItemDesignType.DefAttributes))
                {
				    e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                }
            }

			return;
		}

		if(srcNode.Tag is GridReportCellDef)
		{
			// Cells dropped on the report root are copies whether or not Ctrl is held; dropped on
			// another cell they reorder.
			if(node.Tag is GridReportDef)
			{
				e.Effect = DragDropEffects.Copy;
			}
			else if(node.Tag is GridReportCellDef)
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		// Color rules, indicator rules and queries share one pattern. Onto their owner kind (a
		// cell for rules, an item for queries) Ctrl chooses copy or move; onto a same-kind sibling
		// under the same parent they reorder.
		if(srcNode.Tag is ReportColorRule)
		{
			if(node.Tag is GridReportCellDef)
			{
				e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if(srcNode.Parent == node.Parent && node.Tag is ReportColorRule)
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		if(srcNode.Tag is ReportIndicatorRule)
		{
			if(node.Tag is GridReportCellDef)
			{
				e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if(srcNode.Parent == node.Parent && node.Tag is ReportIndicatorRule)
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		if(srcNode.Tag is ReportQueryDef)
		{
			if(node.Tag is GridReportItemDef)
			{
				e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
			}
			else if(srcNode.Parent == node.Parent && node.Tag is ReportQueryDef)
			{
				e.Effect = DragDropEffects.Move;
			}
		}
	}

	/// <summary>
	/// Dispatches the drop by the dragged node's Tag type. Each Drop method relies on OnDragOver
	/// having allowed only the matching target kinds, and casts the target's Tag accordingly.
	/// </summary>
	void OnDragDrop(object sender, DragEventArgs e)
	{
		if(!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
		{
			return;
		}

		// get the node under the mouse pointer
		Point ppt = PointToClient(new Point(e.X, e.Y));
		TreeNode node = GetNodeAt(ppt);

		if(node == null)
		{
			return;
		}

		// retrieve the dragged node
		TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
		if(srcNode == null)
		{
			return;
		}

		if(node == null || node.Tag == null)
		{
			return;
		}

		if(srcNode.Tag is GridReportItemDef)
		{
			DropItemNode(srcNode, node, e);
			return;
		}

		if(srcNode.Tag is GridReportCellDef)
		{
			DropCellNode(srcNode, node, e);
			return;
		}

		if(srcNode.Tag is ReportColorRule)
		{
			DropColorRuleNode(srcNode, node, e);
			return;
		}

		if(srcNode.Tag is ReportIndicatorRule)
		{
			DropIndicatorRuleNode(srcNode, node, e);
			return;
		}

		if(srcNode.Tag is ReportQueryDef)
		{
			DropQueryNode(srcNode, node, e);
			return;
		}
	}

	/// <summary>
	/// Applies a query drop. Onto a sibling query with Move, it reorders, reading both positions
	/// before removal. Example: with Queries [A, B, C], dropping A onto C removes index 0 and
	/// inserts at 2, giving [B, C, A], and the tree node moves the same way using C's index read
	/// first. Otherwise the target is an item: Move reparents the existing object after a
	/// confirmation, and Copy inserts a deep copy.
	/// </summary>
	private void DropQueryNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
	{
		if(aSrcNode == aDestNode)
		{
			return;
		}

		ReportQueryDef srcNode = (ReportQueryDef)aSrcNode.Tag;
		ReportQueryDef destNode = null;

		// The source node's parent holds the owning item, since query nodes are only created under
		// item nodes.
		GridReportItemDef report = (GridReportItemDef)aSrcNode.Parent.Tag;
		
		if((aSrcNode.Parent == aDestNode.Parent) &&
		    aDestNode.Tag is ReportQueryDef               )
		{
			if(e.Effect == DragDropEffects.Move)
			{
				destNode = (ReportQueryDef)aDestNode.Tag;

				int pos = report.Queries.IndexOfObject(srcNode);
				int destPos = report.Queries.IndexOfObject(destNode);
				if(pos != -1 && destPos != -1)
				{
					report.Queries.RemoveAt(pos);
					report.Queries.Insert(destPos, srcNode);

					BeginUpdate();
					int nodePos = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(nodePos,aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			return;
		}
		
		GridReportItemDef destTreeReport = (GridReportItemDef)aDestNode.Tag;
		if(e.Effect == DragDropEffects.Move)
		{
			// Declining the confirmation leaves both the model and the tree untouched.
			if(!AlfaGui.ShowInfoYesNo(String.Format("Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text), "Designer"))
			{
				return;
			}

			destNode = srcNode;
			report.Queries.RemoveObject(srcNode);
		}
		else
		{
			destNode = new ReportQueryDef();
			// The copy is made by serializing the source under the element name "Query" and
			// reading it back. It is then renamed to be unique within the destination's queries.
			XmlSerializableUtils.Copy(srcNode, "Query", destNode);

			destNode.Name = destTreeReport.Queries.GetUniqueName(destNode.Name);
		}
		destTreeReport.Queries.Add(destNode);

		BeginUpdate();
		if(e.Effect == DragDropEffects.Move)
		{
			aSrcNode.Remove();
			// A moved node is appended after the target's existing children rather than placed
			// through GetInsertPosition, and it keeps its subtree and its object.
			aDestNode.Nodes.Add(aSrcNode);
		}
		else
		{
			CreateQueryNode(aDestNode, destNode, destNode);
		}

		aDestNode.Expand();
		EndUpdate();

		SetPropertyGridObject(SelectedNode);
	}

	/// <summary>
	/// Same scheme as DropQueryNode for color rules, with the owning cell taken from the source
	/// node's parent. A Move onto the rule's own cell returns at once.
	/// </summary>
	private void DropColorRuleNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
	{
		if(aSrcNode == aDestNode)
		{
			return;
		}

		GridReportDef report = GetCurrentReport(aSrcNode);
		ReportColorRule srcNode = (ReportColorRule)aSrcNode.Tag;
		ReportColorRule destNode = null;

		GridReportCellDef cell = (GridReportCellDef)aSrcNode.Parent.Tag;
		
		if((aSrcNode.Parent == aDestNode.Parent) &&
		    aDestNode.Tag is ReportColorRule               )
		{
			if(e.Effect == DragDropEffects.Move)
			{
				destNode = (ReportColorRule)aDestNode.Tag;

				int pos = cell.ColorRules.IndexOfObject(srcNode);
				int destPos = cell.ColorRules.IndexOfObject(destNode);
				if(pos != -1 && destPos != -1)
				{
					cell.ColorRules.RemoveAt(pos);
					cell.ColorRules.Insert(destPos, srcNode);

					BeginUpdate();
					int nodePos = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(nodePos,aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			return;
		}
		
		GridReportCellDef destTreeRule = (GridReportCellDef)aDestNode.Tag;
		if(e.Effect == DragDropEffects.Move)
		{
			if(aSrcNode.Parent == aDestNode)
			{
				return;
			}
			if(!AlfaGui.ShowInfoYesNo(String.Format("Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text), "Designer"))
			{
				return;
			}

			destNode = srcNode;
			cell.ColorRules.RemoveObject(srcNode);
		}
		else
		{
			destNode = new ReportColorRule();
			XmlSerializableUtils.Copy(srcNode, "ColorRule", destNode);

			destNode.Name = destTreeRule.ColorRules.GetUniqueName(destNode.Name);
		}
		destTreeRule.ColorRules.Add(destNode);

		BeginUpdate();
		if(e.Effect == DragDropEffects.Move)
		{
			aSrcNode.Remove();
			aDestNode.Nodes.Add(aSrcNode);
		}
		else
		{
			CreateColorRuleNode(aDestNode, destNode, destNode);
		}

		aDestNode.Expand();
		EndUpdate();

		SetPropertyGridObject(SelectedNode);
	}

	/// <summary>
	/// Same scheme as DropColorRuleNode, applied to indicator rules and the cell's IndicatorRules.
	/// </summary>
	private void DropIndicatorRuleNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
	{
		if(aSrcNode == aDestNode)
		{
			return;
		}

		GridReportDef report = GetCurrentReport(aSrcNode);
		ReportIndicatorRule srcNode = (ReportIndicatorRule)aSrcNode.Tag;
		ReportIndicatorRule destNode = null;

		GridReportCellDef cell = (GridReportCellDef)aSrcNode.Parent.Tag;
		
		if((aSrcNode.Parent == aDestNode.Parent) &&
		    aDestNode.Tag is ReportIndicatorRule               )
		{
			if(e.Effect == DragDropEffects.Move)
			{
				destNode = (ReportIndicatorRule)aDestNode.Tag;

				int pos = cell.IndicatorRules.IndexOfObject(srcNode);
				int destPos = cell.IndicatorRules.IndexOfObject(destNode);
				if(pos != -1 && destPos != -1)
				{
					cell.IndicatorRules.RemoveAt(pos);
					cell.IndicatorRules.Insert(destPos, srcNode);

					BeginUpdate();
					int nodePos = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(nodePos,aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			return;
		}
		
		GridReportCellDef destTreeRule = (GridReportCellDef)aDestNode.Tag;
		if(e.Effect == DragDropEffects.Move)
		{
			if(aSrcNode.Parent == aDestNode)
			{
				return;
			}
			if(!AlfaGui.ShowInfoYesNo(String.Format("Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text), "Designer"))
			{
				return;
			}

			destNode = srcNode;
			cell.IndicatorRules.RemoveObject(srcNode);
		}
		else
		{
			destNode = new ReportIndicatorRule();
			XmlSerializableUtils.Copy(srcNode, "IndicatorRule", destNode);

			destNode.Name = destTreeRule.IndicatorRules.GetUniqueName(destNode.Name);
		}
		destTreeRule.IndicatorRules.Add(destNode);

		BeginUpdate();
		if(e.Effect == DragDropEffects.Move)
		{
			aSrcNode.Remove();
			aDestNode.Nodes.Add(aSrcNode);
		}
		else
		{
			CreateIndicatorRuleNode(aDestNode, destNode, destNode);
		}

		aDestNode.Expand();
		EndUpdate();

		SetPropertyGridObject(SelectedNode);
	}

	/// <summary>
	/// Cells exist only under the report root, so a same-parent Move onto another cell reorders
	/// report.Cells and the tree in step. The other accepted drop, a Copy onto the root, appends a
	/// deep copy with a unique name and selects its new node.
	/// </summary>
	private void DropCellNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
	{
		if(aSrcNode == aDestNode)
		{
			return;
		}

		GridReportDef report = GetCurrentReport(aSrcNode);
		GridReportCellDef srcNode = (GridReportCellDef)aSrcNode.Tag;
		GridReportCellDef destNode = null;
		
		if((aSrcNode.Parent == aDestNode.Parent) &&
		    aDestNode.Tag is GridReportCellDef               )
		{
			if(e.Effect == DragDropEffects.Move)
			{
				destNode = (GridReportCellDef)aDestNode.Tag;

				int pos = report.Cells.IndexOfObject(srcNode);
				int destPos = report.Cells.IndexOfObject(destNode);
				if(pos != -1 && destPos != -1)
				{
					report.Cells.RemoveAt(pos);
					report.Cells.Insert(destPos, srcNode);

					BeginUpdate();
					int nodePos = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(nodePos,aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			return;
		}

		// create new cell
		destNode = new GridReportCellDef();
		XmlSerializableUtils.Copy(srcNode, "GridReportCellDef", destNode);
		destNode.Name = report.Cells.GetUniqueName(destNode.Name);

		report.Cells.Add(destNode);

		BeginUpdate();
		CreateCellNode(aDestNode, destNode, destNode);
		aDestNode.Expand();
		EndUpdate();

		SetPropertyGridObject(SelectedNode);
	}

	/// <summary>
	/// Default attribute items can only be copied. The copy keeps DefAttributes, joins
	/// report.ItemInfos and gets a node under the group found from the target; a Move of one
	/// changes nothing. Ordinary items follow the query scheme, with two checks before a move: onto
	/// their own parent nothing happens, and onto one of their own descendants an error is shown.
	/// </summary>
	private void DropItemNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
	{
		if(aSrcNode == aDestNode)
		{
			return;
		}

		GridReportDef report = GetCurrentReport(aSrcNode);
		GridReportItemDef srcNode = (GridReportItemDef)aSrcNode.Tag;
		GridReportItemDef destNode = null;

        if(srcNode.DesignType == GridReportItemDef.ItemDesignType.DefAttributes)
        {
            if(e.Effect == DragDropEffects.Move)
            {
                report.ItemInfos.IndexOfObject(srcNode);
				return;
            }
            
            destNode = new GridReportItemDef();
            XmlSerializableUtils.Copy(srcNode, "GridReportItemDef", destNode);
            // DesignType is set again after the XML copy, so the copy is a default item whatever
            // the copied XML holds.
            destNode.DesignType = GridReportItemDef.ItemDesignType.DefAttributes;

            report.ItemInfos.Add(destNode);

            // The target is either the group node or the report root, and GetDefAttrNode resolves
            // both to the group. For any other node it gives null, and the model change gets no
            // node.
            aDestNode = GetDefAttrNode(aDestNode);

            if(aDestNode != null)
            {
                BeginUpdate();
                CreateItemNode(aDestNode, destNode, destNode);
                EndUpdate();

                SetPropertyGridObject(SelectedNode);
            }
            return;
        }

		// Cells and items both own an Items collection through GridReportItemBaseDef, so the
		// source's owner can be either.
		GridReportItemBaseDef curNode = (GridReportItemBaseDef)aSrcNode.Parent.Tag;
		GridReportItemBaseDef parent = null;
		
		if((aSrcNode.Parent == aDestNode.Parent) &&
		    aDestNode.Tag is GridReportItemDef               )
		{
			if(e.Effect == DragDropEffects.Move)
			{
				destNode = (GridReportItemDef)aDestNode.Tag;

				int pos = curNode.Items.IndexOfObject(srcNode);
				int destPos = curNode.Items.IndexOfObject(destNode);
				if(pos != -1 && destPos != -1)
				{
					curNode.Items.RemoveAt(pos);
					curNode.Items.Insert(destPos, srcNode);

					BeginUpdate();
					int nodePos = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(nodePos,aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			return;
		}
		
		parent = (GridReportItemBaseDef)aDestNode.Tag;
		if(e.Effect == DragDropEffects.Move)
		{
			if(aSrcNode.Parent == aDestNode)
			{
				return;
			}
			if(HasParent(aDestNode, aSrcNode))
			{
				AlfaGui.ShowError(SolTr.Translate("The action is invalid. The target node is a child of the selected node."));
				return;
			}
			if(!AlfaGui.ShowInfoYesNo(String.Format("Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text), "Designer"))
			{
				return;
			}

			destNode = srcNode;
			curNode.Items.RemoveObject(srcNode);
		}
		else
		{
			destNode = new GridReportItemDef();
			XmlSerializableUtils.Copy(srcNode, "GridReportItemDef", destNode);

			destNode.Name = parent.Items.GetUniqueName(destNode.Name);
		}
		parent.Items.Add(destNode);

		BeginUpdate();
		if(e.Effect == DragDropEffects.Move)
		{
			aSrcNode.Remove();
			aDestNode.Nodes.Add(aSrcNode);
		}
		else
		{
			CreateItemNode(aDestNode, destNode, destNode);
		}

		aDestNode.Expand();
		EndUpdate();

		SetPropertyGridObject(SelectedNode);
	}

	#endregion


	/// <summary>
	/// Copy runs before delete. If the user declines the delete confirmation, the object stays in
	/// place but is still on the clipboard.
	/// </summary>
	void CmCut(AlfaUniEntry anEntry)
	{
		CmCopy(anEntry);
		CmDelete(anEntry);
	}

	void CeCut(AlfaUniEntry entry)
	{
		CeDelete(entry);
	}

	/// <summary>
	/// Serializes the selected node's object as XML wrapped in a "DefFragment" element and places
	/// the text on the clipboard, keeping the data after the application exits. Serialization and
	/// clipboard errors are shown as warnings.
	/// </summary>
	void CmCopy(AlfaUniEntry anEntry)
	{
		String clipText = "";
		AlfaXmlWriter writer = null;
		StreamReader r = null;
		try
		{
			TreeNode node = SelectedNode;
			if(node == null)
			{
				return;
			}

			MemoryStream s = new MemoryStream();
			writer = new AlfaXmlWriter(s, System.Text.Encoding.UTF8);
			writer.WriteStartDocument();
			writer.WriteStartElement("DefFragment");
			if(node.Tag is IAlfaXmlSerializable)
			{
				((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			
			// The writer left the stream at its end, so it is flushed and rewound; without this,
			// ReadToEnd would return nothing.
			s.Position = 0;
			r = new StreamReader(s, System.Text.Encoding.UTF8);
			clipText = r.ReadToEnd();
		}
		catch(Exception e)
		{
			AlfaGui.ShowWarning(e.Message);
		}
		finally
		{
			if(writer != null)
			{
				writer.Close();
			}
			if(r != null)
			{
				r.Close();
			}
		}
		
		try
		{
			Clipboard.SetDataObject(clipText, true);
		}
		catch(Exception e)
		{
			AlfaGui.ShowWarning(e.Message);
		}
	}

	/// <summary>
	/// Copy is offered only for objects that can write themselves as XML, which excludes the group
	/// node with its string Tag.
	/// </summary>
	void CeCopy(AlfaUniEntry entry)
	{
		bool bEnabled = false;
		TreeNode node = SelectedNode;
		if(node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
		{
			bEnabled = true;
		}
		entry.Enabled = bEnabled;
	}


	/// <summary>
	/// Enabled as soon as the clipboard holds any text; whether that text is a usable definition is
	/// decided only when pasting. Clipboard access errors leave the entry disabled.
	/// </summary>
	void CePaste(AlfaUniEntry entry)
	{
		bool bEnabled = false;
		if(SelectedNode != null)
		{
			try
			{
				IDataObject dataObj = Clipboard.GetDataObject();

				if(dataObj.GetDataPresent(DataFormats.Text))
				{
					bEnabled = true;
				}
			}
			catch
			{
			}
		}
		entry.Enabled = bEnabled;
	}

	/// <summary>
	/// Reads the clipboard text, Unicode first, and hands it to the paste routine for the selected
	/// node's kind. Each routine scans for the first element name it accepts, which skips the
	/// "DefFragment" wrapper that CmCopy writes. Connection query nodes match no branch and paste
	/// nothing. The reader is closed in every case.
	/// </summary>
	void CmPaste(AlfaUniEntry anEntry)
	{
		XmlTextReader reader = null;
		try
		{
			TreeNode node = SelectedNode;
			if(node == null)
			{
				return;
			}

			IDataObject dataObj = Clipboard.GetDataObject();

			if(dataObj.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText))
			{
				reader = new XmlTextReader(new StringReader((string)dataObj.GetData(DataFormats.UnicodeText)));
			}
			else if(dataObj.GetDataPresent(System.Windows.Forms.DataFormats.Text))
			{
				reader = new XmlTextReader(new StringReader((string)dataObj.GetData(DataFormats.Text)));
			}
			else
			{
				return;
			}
			// With no resolver, the reader fetches no external resources referenced by the pasted
			// text.
			reader.XmlResolver = null;

			if(node.Tag is GridReportDef)
			{
				PasteInReport(reader, node);
			}

			if(node.Tag is GridReportCellDef)
			{
				PasteInCell(reader, node);
			}

			if(node.Tag is GridReportItemDef)
			{
				PasteInItem(reader, node);
			}

			if(node.Tag is ReportColorRule)
			{
				PasteInColorRule(reader, node);
			}

			if(node.Tag is ReportIndicatorRule)
			{
				PasteInIndicatorRule(reader, node);
			}

			if(node.Tag is ReportQueryDef)
			{
				PasteInReportQuery(reader, node);
			}

			if(IsDefAttrNode(node))
			{
				PasteInDefAttrGroup(reader, node);
			}
			return;
		}
		catch(Exception e)
		{
			AlfaGui.ShowWarning(e.Message);
		}
		finally
		{
			if(reader != null)
			{
				reader.Close();
			}
		}
	}

	/// <summary>
	/// Accepts a whole report, a cell or an item. A report replaces this.report after confirmation
	/// and keeps the old name, so OnClosing writes the new one. A cell is appended with a unique
	/// name, so pasting a copied cell on the root yields a second cell under a new name. An item
	/// becomes a default attribute item with an empty name and no queries or sub-items. Without an
	/// accepted element a warning is shown.
	/// </summary>
	private void PasteInReport(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = (GridReportDef)aNode.Tag;

		while(reader.Read())
		{
			if(reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if(reader.Name == "GridReportDef")
			{
				if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
				{
					return;
				}

				GridReportDef newReport = new GridReportDef();
				newReport.ReadXml(reader);
				newReport.Name = report.Name;
				this.report = newReport;
				BeginUpdate();
				BuildReportNode(aNode, newReport, newReport);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}

			if(reader.Name == "GridReportCellDef")
			{
				GridReportCellDef cell = new GridReportCellDef();
				cell.ReadXml(reader);
				cell.Name = report.Cells.GetUniqueName(cell.Name);

				report.Cells.Add(cell);

				BeginUpdate();
				CreateCellNode(aNode, cell, cell);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}

			if(reader.Name == "GridReportItemDef")
			{
				GridReportItemDef item = new GridReportItemDef();
				item.ReadXml(reader);
				item.Name = "";

				item.DesignType = GridReportItemDef.ItemDesignType.DefAttributes;
				item.Items.Clear();
				item.Queries.Clear();
				report.ItemInfos.Add(item);

				BeginUpdate();

                TreeNode defAttrNode = GetDefAttrNode(aNode);
                if(defAttrNode != null)
                {
				    CreateItemNode(defAttrNode, item, item);
                }

				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}
		}

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// On the group node only items are accepted. They become default attribute items as in
	/// PasteInReport and are added under this node.
	/// </summary>
	private void PasteInDefAttrGroup(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = GetCurrentReport(aNode);

        while(reader.Read())
        {
            if(reader.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if(reader.Name == "GridReportItemDef")
            {
                GridReportItemDef item = new GridReportItemDef();
                item.ReadXml(reader);
                item.Name = "";

                item.DesignType = GridReportItemDef.ItemDesignType.DefAttributes;
                item.Items.Clear();
                item.Queries.Clear();
                report.ItemInfos.Add(item);

                BeginUpdate();

                CreateItemNode(aNode, item, item);

                EndUpdate();

                SetPropertyGridObject(SelectedNode);
                return;
            }
        }

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// Accepts a cell, an item, a color rule or an indicator rule. A cell replaces the selected one
	/// at the same index in report.Cells and keeps its name; the others are appended to the cell's
	/// collections under unique names. Example: pasting over the second of three cells removes
	/// index 1, inserts the new cell at index 1 and rebuilds the node's subtree in place.
	/// </summary>
	private void PasteInCell(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = GetCurrentReport(aNode);
		GridReportCellDef cell = (GridReportCellDef)aNode.Tag;

		while(reader.Read())
		{
			if(reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if(reader.Name == "GridReportCellDef")
			{
				if(!AlfaGui.ShowWarningYesNo("Would you like to replace Cell content?"))
				{
					return;
				}

				GridReportCellDef newCell = new GridReportCellDef();
				newCell.ReadXml(reader);
				newCell.Name = cell.Name;
				int pos = report.Cells.IndexOfObject(cell);
				report.Cells.RemoveAt(pos);
				report.Cells.Insert(pos, newCell);

				BeginUpdate();
				BuildCellNode(aNode, newCell, newCell);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}

			if(reader.Name == "GridReportItemDef")
			{
				GridReportItemDef item = new GridReportItemDef();
				item.ReadXml(reader);
				item.Name = cell.Items.GetUniqueName(item.Name);

				cell.Items.Add(item);

				BeginUpdate();
				CreateItemNode(aNode, item, item);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}

			if(reader.Name == "ColorRule")
			{
				ReportColorRule rule = new ReportColorRule();
				rule.ReadXml(reader);
				rule.Name = cell.ColorRules.GetUniqueName(rule.Name);

				cell.ColorRules.Add(rule);

				BeginUpdate();
				CreateColorRuleNode(aNode, rule, rule);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}

			if(reader.Name == "IndicatorRule")
			{
				ReportIndicatorRule rule = new ReportIndicatorRule();
				rule.ReadXml(reader);
				rule.Name = cell.IndicatorRules.GetUniqueName(rule.Name);

				cell.IndicatorRules.Add(rule);

				BeginUpdate();
				CreateIndicatorRuleNode(aNode, rule, rule);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}
		}

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// A pasted item replaces the selected one in its owning collection, keeping the old name and
	/// design type. For a default attribute item that owner is report.ItemInfos, and the pasted
	/// children are discarded. A pasted query is appended only to ordinary items.
	/// </summary>
	private void PasteInItem(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = GetCurrentReport(aNode);
		GridReportItemDef item = (GridReportItemDef)aNode.Tag;

		while(reader.Read())
		{
			if(reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if(reader.Name == "GridReportItemDef")
			{
				if(!AlfaGui.ShowWarningYesNo("Would you like to replace Item content?"))
				{
					return;
				}

				GridReportItemDef newItem = new GridReportItemDef();
				newItem.ReadXml(reader);
				newItem.Name = item.Name;

                newItem.DesignType = item.DesignType;
                if(item.DesignType == GridReportItemDef.ItemDesignType.DefAttributes)
                {
                    newItem.Items.Clear();
                    newItem.Queries.Clear();

                    int index = report.ItemInfos.IndexOfObject(item);
                    report.ItemInfos.RemoveAt(index);
                    report.ItemInfos.Insert(index, newItem);
                }
                else
                {
				    GridReportItemBaseDef parent = (GridReportItemBaseDef)aNode.Parent.Tag;

				    int pos = parent.Items.IndexOfObject(item);
				    parent.Items.RemoveAt(pos);
				    parent.Items.Insert(pos, newItem);
				}
				
				BeginUpdate();
				BuildItemNode(aNode, newItem, newItem);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}

			if(reader.Name == "Query" && item.DesignType != GridReportItemDef.ItemDesignType.DefAttributes)
			{
				ReportQueryDef query = new ReportQueryDef();
				query.ReadXml(reader);
				query.Name = item.Queries.GetUniqueName(query.Name);

				item.Queries.Add(query);

				BeginUpdate();
				CreateQueryNode(aNode, query, query);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}
		}

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// Replaces the selected color rule in place within its parent cell, keeping the old name; no
	/// other content is accepted here.
	/// </summary>
	private void PasteInColorRule(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = GetCurrentReport(aNode);
		ReportColorRule rule = (ReportColorRule)aNode.Tag;

		while(reader.Read())
		{
			if(reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if(reader.Name == "ColorRule")
			{
				if(!AlfaGui.ShowWarningYesNo("Would you like to replace Color Rule content?"))
				{
					return;
				}

				ReportColorRule newRule = new ReportColorRule();
				newRule.ReadXml(reader);
				newRule.Name = rule.Name;

				GridReportCellDef parent = (GridReportCellDef)aNode.Parent.Tag;

				int pos = parent.ColorRules.IndexOfObject(rule);
				parent.ColorRules.RemoveAt(pos);
				parent.ColorRules.Insert(pos, newRule);
				
				BeginUpdate();
				BuildColorRuleNode(aNode, newRule, newRule);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}
		}

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// Same as PasteInColorRule, for indicator rules.
	/// </summary>
	private void PasteInIndicatorRule(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = GetCurrentReport(aNode);
		ReportIndicatorRule rule = (ReportIndicatorRule)aNode.Tag;

		while(reader.Read())
		{
			if(reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if(reader.Name == "IndicatorRule")
			{
				if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the indicator rule?"))
				{
					return;
				}

				ReportIndicatorRule newRule = new ReportIndicatorRule();
				newRule.ReadXml(reader);
				newRule.Name = rule.Name;

				GridReportCellDef parent = (GridReportCellDef)aNode.Parent.Tag;

				int pos = parent.IndicatorRules.IndexOfObject(rule);
				parent.IndicatorRules.RemoveAt(pos);
				parent.IndicatorRules.Insert(pos, newRule);
				
				BeginUpdate();
				BuildIndicatorRuleNode(aNode, newRule, newRule);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}
		}

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// Same in-place replacement for a query inside its parent item's Queries.
	/// </summary>
	private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
	{
		GridReportDef report = GetCurrentReport(aNode);
		ReportQueryDef query = (ReportQueryDef)aNode.Tag;

		while(reader.Read())
		{
			if(reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if(reader.Name == "Query")
			{
				if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?"))
				{
					return;
				}

				ReportQueryDef newQuery = new ReportQueryDef();
				newQuery.ReadXml(reader);
				newQuery.Name = query.Name;

				GridReportItemDef parent = (GridReportItemDef)aNode.Parent.Tag;

				int pos = parent.Queries.IndexOfObject(query);
				parent.Queries.RemoveAt(pos);
				parent.Queries.Insert(pos, newQuery);
				
				BeginUpdate();
				BuildQueryNode(aNode, newQuery, newQuery);
				EndUpdate();

				SetPropertyGridObject(SelectedNode);
				return;
			}
		}

		AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
	}

	/// <summary>
	/// Deletes the selected object from the collection that owns it, then removes its node. Each
	/// kind asks for confirmation first, and declining returns before anything changes. Items are
	/// removed from the parent cell's or item's Items, or from report.ItemInfos when they sit under
	/// the group node. Rules and queries find their owner through the nearest cell or item
	/// ancestor.
	/// </summary>
	void CmDelete(AlfaUniEntry anEntry)
	{
		TreeNode node = SelectedNode;
		if(node == null)
		{
			return;
		}

		GridReportDef report = GetCurrentReport(node);
		if(report == null)
		{
			return;
		}

		if(node.Tag is GridReportCellDef)
		{
			if(!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the cell?")))
			{
				return;
			}

			GridReportCellDef cell = (GridReportCellDef)node.Tag;
			report.Cells.RemoveObject(cell);
		}

		if(node.Tag is GridReportItemDef)
		{
			if(!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the item?")))
			{
				return;
			}

			GridReportItemDef item = (GridReportItemDef)node.Tag;
			if(node.Parent.Tag is GridReportItemDef)
			{
				GridReportItemDef parent = (GridReportItemDef)node.Parent.Tag;
				parent.Items.RemoveObject(item);
			}
			else if(node.Parent.Tag is GridReportCellDef)
			{
				GridReportCellDef parent = (GridReportCellDef)node.Parent.Tag;
				parent.Items.RemoveObject(item);
			}
			else if(node.Parent.Tag is string && ((string)(node.Parent.Tag)) == defAttrTag)
			{
				report.ItemInfos.RemoveObject(item);
			}
		}

		if(node.Tag is ReportColorRule)
		{
			if(!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the color rule?")))
			{
				return;
			}

			ReportColorRule rule = (ReportColorRule)node.Tag;
			GridReportCellDef parent = GetCurrentCell(node);
			parent.ColorRules.RemoveObject(rule);
		}

		if(node.Tag is ReportIndicatorRule)
		{
			if(!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the indicator rule?")))
			{
				return;
			}

			ReportIndicatorRule rule = (ReportIndicatorRule)node.Tag;
			GridReportCellDef parent = GetCurrentCell(node);
			parent.IndicatorRules.RemoveObject(rule);
		}

		if(node.Tag is ReportQueryDef)
		{
			if(!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
			{
				return;
			}

			ReportQueryDef query = (ReportQueryDef)node.Tag;
			GridReportItemDef parent = GetCurrentItem(node);
			parent.Queries.RemoveObject(query);
		}

		DeleteOneNode(node);
	}

	/// <summary>
	/// Delete uses the copy test, so it is disabled for the group node, whose string Tag cannot be
	/// serialized. CeCut inherits the same rule.
	/// </summary>
	void CeDelete(AlfaUniEntry entry)
	{
		CeCopy(entry);
	}

	/// <summary>
	/// Picks the next sibling, or the parent when the node is the last child, before removing the
	/// node, so the selection lands next to the deleted entry. Setting it raises AfterSelect, which
	/// rebinds the property grid.
	/// </summary>
	private void DeleteOneNode(TreeNode aNode)
	{
		BeginUpdate();
		
		TreeNode nextNode = aNode.NextNode;

		if(nextNode == null)
		{
			nextNode = aNode.Parent;
		}

		aNode.Remove();
		
		if(nextNode != null)
		{
			SelectedNode = nextNode;
			SelectedNode.EnsureVisible();
		}
		
		EndUpdate();
	}

	#region New Content

	/// <summary>
	/// Adds a cell named uniquely from "Cell" under the selected report root. Passing the cell as
	/// aSelObj selects the new node, so EnsureVisible and SetPropertyGridObject act on it. The menu
	/// offers this only on the report root, and failures are shown as errors.
	/// </summary>
	protected void CmAddNewCell(AlfaUniEntry anEntry)
	{
		try
		{
			if(SelectedNode == null)
			{
				return;
			}

			GridReportDef report = (GridReportDef)SelectedNode.Tag;
			if(report == null)
			{
				return;
			}

			GridReportCellDef cell = new GridReportCellDef();
			cell.Name = report.Cells.GetUniqueName("Cell");

			report.Cells.Add(cell);

			BeginUpdate();
			CreateCellNode(SelectedNode, cell, cell);

			if(SelectedNode != null)
			{
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
			
			SetPropertyGridObject(SelectedNode);
		}
		catch(Exception e)
		{
			AlfaGui.ShowError(e.Message);
		}
	}

    /// <summary>
    /// Adds an unnamed default attribute item to report.ItemInfos. From the report root the node
    /// goes under the group node; from the group node it goes under that node.
    /// </summary>
    protected void CmAddNewDefItem(AlfaUniEntry anEntry)
	{
		try
		{
			if(SelectedNode == null)
			{
				return;
			}

			GridReportDef report = GetCurrentReport(SelectedNode);
			if(report == null)
			{
				return;
			}

			GridReportItemDef item = new GridReportItemDef();
            item.DesignType = GridReportItemDef.ItemDesignType.DefAttributes;

			report.ItemInfos.Add(item);

			BeginUpdate();

            TreeNode node = SelectedNode;
            if(SelectedNode.Tag is GridReportDef)
            {
                node = GetDefAttrNode(SelectedNode);
            }

			CreateItemNode(node, item, item);

			if(SelectedNode != null)
			{
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
			
			SetPropertyGridObject(SelectedNode);
		}
		catch(Exception e)
		{
			AlfaGui.ShowError(e.Message);
		}
	}

	/// <summary>
	/// Works from both cells and ordinary items, because both are GridReportItemBaseDef with an
	/// Items collection.
	/// </summary>
	protected void CmAddNewItem(AlfaUniEntry anEntry)
	{
		try
		{
			if(SelectedNode == null)
			{
				return;
			}

			GridReportItemBaseDef parent = (GridReportItemBaseDef)SelectedNode.Tag;
			if(parent == null)
			{
				return;
			}

			GridReportItemDef item = new GridReportItemDef();
			item.Name = parent.Items.GetUniqueName("Item");

			parent.Items.Add(item);

			BeginUpdate();

			CreateItemNode(SelectedNode, item, item);

			if(SelectedNode != null)
			{
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
			
			SetPropertyGridObject(SelectedNode);
		}
		catch(Exception e)
		{
			AlfaGui.ShowError(e.Message);
		}
	}

	/// <summary>
	/// Adds a uniquely named color rule to the selected cell. The new node lands after the cell's
	/// items and color rules.
	/// </summary>
	protected void CmAddNewColorRule(AlfaUniEntry anEntry)
	{
		try
		{
			if(SelectedNode == null)
			{
				return;
			}

			GridReportCellDef cell = (GridReportCellDef)SelectedNode.Tag;
			if(cell == null)
			{
				return;
			}

			ReportColorRule rule = new ReportColorRule();
			rule.Name = cell.ColorRules.GetUniqueName("Color Rule");

			cell.ColorRules.Add(rule);

			BeginUpdate();
			CreateColorRuleNode(SelectedNode, rule, rule);

			if(SelectedNode != null)
			{
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
			
			SetPropertyGridObject(SelectedNode);
		}
		catch(Exception e)
		{
			AlfaGui.ShowError(e.Message);
		}
	}

	/// <summary>
	/// Adds a uniquely named indicator rule to the selected cell, placed after its items and rules.
	/// </summary>
	protected void CmAddNewIndicatorRule(AlfaUniEntry anEntry)
	{
		try
		{
			if(SelectedNode == null)
			{
				return;
			}

			GridReportCellDef cell = (GridReportCellDef)SelectedNode.Tag;
			if(cell == null)
			{
				return;
			}

			ReportIndicatorRule rule = new ReportIndicatorRule();
			rule.Name = cell.IndicatorRules.GetUniqueName("Indicator Rule");

			cell.IndicatorRules.Add(rule);

			BeginUpdate();
			CreateIndicatorRuleNode(SelectedNode, rule, rule);

			if(SelectedNode != null)
			{
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
			
			SetPropertyGridObject(SelectedNode);
		}
		catch(Exception e)
		{
			AlfaGui.ShowError(e.Message);
		}
	}

	/// <summary>
	/// Adds a uniquely named query to the selected item. The node goes after the existing queries
	/// and ahead of the sub-items.
	/// </summary>
	protected void CmAddNewQuery(AlfaUniEntry anEntry)
	{
		try
		{
			if(SelectedNode == null)
			{
				return;
			}

			GridReportItemDef itemInfo = (GridReportItemDef)SelectedNode.Tag;
			if(itemInfo == null)
			{
				return;
			}

			ReportQueryDef query = new ReportQueryDef();
			query.Name = itemInfo.Queries.GetUniqueName("Query");

			itemInfo.Queries.Add(query);

			BeginUpdate();
			CreateQueryNode(SelectedNode, query, query);

			if(SelectedNode != null)
			{
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
			
			SetPropertyGridObject(SelectedNode);
		}
		catch(Exception e)
		{
			AlfaGui.ShowError(e.Message);
		}
	}
	#endregion

	#region Component Designer generated code
	
	/// <summary>
	/// Disposes the components created in InitializeComponent, such as the image list, before the
	/// base class cleanup.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	/// <summary>
	/// Builds the layout: the tree on the left of a split container, the property grid under a
	/// caption on the right, and OK and Cancel at the bottom. The image keys registered here must
	/// match the keys SetNodeProperties assigns. OK and Cancel carry DialogResult values and are
	/// the form's accept and cancel buttons, so Enter or Esc closes the dialog with the result that
	/// OnClosing checks.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomGridReportDesigner));
		splitContainer1 = new SplitContainer();
		this.treeView = new System.Windows.Forms.TreeView();
		this.imageList = new System.Windows.Forms.ImageList(components);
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
		this.splitContainer1.Location = new System.Drawing.Point(0,0);
		this.splitContainer1.Name = "splitContainer1";
		// 
		// splitContainer1.Panel1
		// 
		this.splitContainer1.Panel1.Controls.Add(this.treeView);
		// 
		// splitContainer1.Panel2
		// 
		this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
		this.splitContainer1.Size = new System.Drawing.Size(834,482);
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
		this.treeView.Location = new System.Drawing.Point(0,0);
		this.treeView.Name = "treeView";
		this.treeView.SelectedImageIndex = 0;
		this.treeView.Size = new System.Drawing.Size(312,482);
		this.treeView.TabIndex = 0;
		this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
		this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
		this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
		this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
		this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
		this.treeView.DragLeave += new System.EventHandler(this.OnDragLeave);
		this.treeView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
		this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
		// 
		// imageList
		// 
		this.imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream"));
		this.imageList.TransparentColor = System.Drawing.Color.Transparent;
		this.imageList.Images.SetKeyName(0,"Report");
		this.imageList.Images.SetKeyName(1,"Cell");
		this.imageList.Images.SetKeyName(2,"ColorRule");
		this.imageList.Images.SetKeyName(3,"IndicatorRule");
		this.imageList.Images.SetKeyName(4,"Item");
		this.imageList.Images.SetKeyName(5,"Sql_v10_1");
		this.imageList.Images.SetKeyName(6,"Sql");
		this.imageList.Images.SetKeyName(7,ConnectionQueryImageName);
		// 
		// rightPanel
		// 
		this.rightPanel.Controls.Add(this.propGrid);
		this.rightPanel.Controls.Add(this.objectCaptionPanel);
		this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.rightPanel.Location = new System.Drawing.Point(0,0);
		this.rightPanel.Name = "rightPanel";
		this.rightPanel.Size = new System.Drawing.Size(518,482);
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
		this.objectCaptionPanel.Location = new System.Drawing.Point(0,0);
		this.objectCaptionPanel.Name = "objectCaptionPanel";
		this.objectCaptionPanel.Size = new System.Drawing.Size(518,29);
		this.objectCaptionPanel.TabIndex = 0;
		// 
		// captionLabel
		// 
		this.captionLabel.AutoSize = true;
		this.captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif",8.25F,System.Drawing.FontStyle.Bold,System.Drawing.GraphicsUnit.Point,((byte)(0)));
		this.captionLabel.Location = new System.Drawing.Point(7,6);
		this.captionLabel.Name = "captionLabel";
		this.captionLabel.Size = new System.Drawing.Size(0,13);
		this.captionLabel.TabIndex = 0;
		// 
		// btnPanel
		// 
		this.btnPanel.Controls.Add(this.btnCancel);
		this.btnPanel.Controls.Add(this.btnOk);
		this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.btnPanel.Location = new System.Drawing.Point(0,482);
		this.btnPanel.Name = "btnPanel";
		this.btnPanel.Size = new System.Drawing.Size(834,57);
		this.btnPanel.TabIndex = 4;
		// 
		// btnCancel
		// 
		this.btnCancel.Active = false;
		this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))),((int)(((byte)(222)))),((int)(((byte)(222)))));
		this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.DrawPictureFrame = true;
		this.btnCancel.DropDownList = null;
		this.btnCancel.FlatAppearance.BorderSize = 0;
		this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.btnCancel.Font = new System.Drawing.Font("Arial",8.25F);
		this.btnCancel.Location = new System.Drawing.Point(742,20);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Picture = null;
		this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
		this.btnCancel.PushButton = false;
		this.btnCancel.Size = new System.Drawing.Size(80,25);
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
		this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))),((int)(((byte)(222)))),((int)(((byte)(222)))));
		this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
		this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.btnOk.DrawPictureFrame = true;
		this.btnOk.DropDownList = null;
		this.btnOk.FlatAppearance.BorderSize = 0;
		this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.btnOk.Font = new System.Drawing.Font("Arial",8.25F);
		this.btnOk.Location = new System.Drawing.Point(657,20);
		this.btnOk.Name = "btnOk";
		this.btnOk.Picture = null;
		this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
		this.btnOk.PushButton = false;
		this.btnOk.Size = new System.Drawing.Size(80,25);
		this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
		this.btnOk.TabIndex = 9;
		this.btnOk.Text = "OK";
		this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
		this.btnOk.UserData = null;
		this.btnOk.UseVisualStyleBackColor = false;
		// 
		// CustomGridReportDesigner
		// 
		this.AcceptButton = this.btnOk;
		this.CancelButton = this.btnCancel;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F,13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(834,539);
		this.Controls.Add(this.splitContainer1);
		this.Controls.Add(this.btnPanel);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "CustomGridReportDesigner";
		this.Text = "Grid Report Assistant";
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
