/*
 * Provides a modal editor for a lane report definition. A tree on the left mirrors a LaneReportDef
 * (lanes, each with a node and a link sub-lane holding queries, then color rules and indicator
 * rules), and a property grid on the right edits whichever tree node is selected. On load it finds
 * the first Presentation/Diagram control of the report's view, reads that control's XML into the
 * report field and builds the tree; closing with OK writes the report back into the same control's
 * XML. Each tree node's Tag holds the model object it shows, and every add, delete, cut, copy,
 * paste or drag-and-drop changes the model collection first and then patches only the affected
 * tree nodes. Selection feeds the grid through AfterSelect, and grid edits come back through
 * OnNodeChanged, which relabels or rebuilds nodes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;

using AlfaCore;
using PrideRen;
using QuanoLix;
using BellaTra;
using ITPlanSolution;


namespace ITPlanDesign
{
	public partial class CustomLaneReport_Designer : ReportDesignerBase
	{
		/// <summary>
		/// The model being edited. It stays null when the view has no Presentation/Diagram control,
		/// and in that case OnClosing writes nothing back. PasteInReport can swap in a whole new
		/// instance, and whichever instance is held at close time is the one serialized.
		/// </summary>
		LaneReportDef		report;
		/// <summary>
		/// Maps each IndicatorType row's reference to the text "EvaluationType/IndicatorType".
		/// CreateIndicatorHash fills it once per load; nothing in this class reads it back.
		/// </summary>
		Hashtable			indTypeHash = new Hashtable();
		/// <summary>
		/// Maps an evaluation type name to the AlfaStrArray of indicator type names joined to it.
		/// It is handed to ReportIndicatorRuleDescriptor so the grid can offer those names for an
		/// indicator rule.
		/// </summary>
		Hashtable			evTypeHash = new Hashtable();

		/// <summary>
		/// Owns the image list (created with this container in InitializeComponent) and is disposed
		/// in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private BellaTra.AlfaPropertyGrid propGrid;
		private System.Windows.Forms.Panel btnPanel;
		private BellaTra.AlfaButtonControl btnCancel;
		private BellaTra.AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Label captionLabel;

		/// <summary>
		/// Parameterless form, as used by the forms designer; it has no model source or report, so
		/// OnLoad would have nothing to read.
		/// </summary>
		public CustomLaneReport_Designer()
		{
			InitializeComponent();
			// InitBase must run after InitializeComponent because propGrid and captionLabel only
			// exist once that method has created them.
			InitBase(propGrid, captionLabel);

		}

		/// <summary>
		/// Runtime constructor: the base receives the model source and report that OnLoad later
		/// reads through ms and alfaReport.
		/// </summary>
		public CustomLaneReport_Designer(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport)
		{
			InitializeComponent();
			InitBase(propGrid, captionLabel);
		}

		#region alfa
		/// <summary>
		/// Opens the designer modally over aParent and reports whether the user left with something
		/// other than Cancel. The form is disposed right after ShowDialog returns, and OnClosing
		/// has already copied the edited XML into the control definition by then. Because only
		/// Cancel maps to false, any other dialog result counts as accepted.
		/// </summary>
		static public bool Start(System.Windows.Forms.Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			// A report without a view has nowhere to keep the diagram control, so the designer
			// refuses to open at all rather than showing an empty tree.
			if(aReport.View == "")
			{
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
			}
 
			CustomLaneReport_Designer lv = new CustomLaneReport_Designer(ms, aReport);
			DialogResult res = lv.ShowDialog(aParent);
			lv.Dispose();
			if(res == System.Windows.Forms.DialogResult.Cancel)
				return false;
			return true;
		}
		
		/// <summary>
		/// Runs once when the form loads. It builds the indicator lookups first, so the indicator
		/// rule descriptor has evTypeHash ready, then locates the diagram control and parses the
		/// report from it.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			CreateIndicatorHash();

			AlfaViewDef viewDef = alfaReport.ViewDef;
			// If the report has no view definition yet, one is created through
			// CreateCustomReportView so that the control search below has something to scan.
			if(viewDef == null)
				viewDef = alfaReport.CreateCustomReportView(ms);
			    
			AlfaControlDefArray arr = viewDef.GetAllControls();
			
			// Only the first control with Type "Presentation" and SubType "Diagram" is used. If
			// none matches, controlDef keeps whatever value it had, and when that is null the tree
			// stays empty.
			for(int i = 0; i < arr.Count; i++)
			{
				AlfaControlDef contDef = arr[i];
				
				if( contDef.Type.Equals("Presentation") && contDef.SubType.Equals("Diagram"))
				{
					controlDef = contDef;
					break;
				}
			}
				
			if(controlDef != null)
			{
				report = new LaneReportDef();
				report.ReadXml(controlDef.XmlDef);
				// The report takes the AlfaReport's name, so the XML content read from the control
				// never decides the name shown on the root node.
				report.Name = alfaReport.Name;
				RescanTree(null);			
			}			
		}

		/// <summary>
		/// Loads every IndicatorType row joined to its EvaluationType and fills both lookups. For
		/// example, rows (Quality, Speed) and (Quality, Cost) give indTypeHash entries
		/// "Quality/Speed" and "Quality/Cost", and one evTypeHash entry "Quality" whose array has
		/// Speed and Cost adjoined to it.
		/// </summary>
		private void CreateIndicatorHash()
		{
			// Indicator types
			AlfaSql asql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			// With an inner join, indicator types with no matching EvaluationType row do not come
			// back, so they never reach either hash.
			asql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet indTypes = ms.GetDataSet(asql);
			int typeIndex = indTypes.GetColIndex("EvaluationType.Name");
			int indTypeIndex = indTypes.GetColIndex("IndicatorType.Name");
			for(int i = 0; i < indTypes.Count; i++)
			{
				AlfaReference refStr = indTypes[i].Reference;
				string evType	= indTypes[i].GetString(typeIndex, false);
				string indType	= indTypes[i].GetString(indTypeIndex, false);
				string indTypeName = evType + "/" + indType;
				indTypeHash[refStr] = indTypeName;

				// The array for an evaluation type is created lazily the first time that type is
				// seen; later rows for the same type add to the same array.
				AlfaStrArray strArr = (AlfaStrArray)evTypeHash[evType];
				if(strArr == null)
				{
					strArr = new AlfaStrArray();
					evTypeHash[evType] = strArr;
				}
				strArr.Adjoin(indType);
			}
		}

		/// <summary>
		/// Serializes the report back into the control definition only when the dialog closes with
		/// OK and both objects exist; Cancel or the window close box leaves the stored XML
		/// untouched.
		/// </summary>
		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if(DialogResult == DialogResult.OK && controlDef != null && report != null)
				controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Thin wrappers over the tree view, so the rest of the class reaches the tree through
		/// these members instead of the control itself.
		/// </summary>
		public TreeNodeCollection Nodes
		{
			get { return treeView.Nodes; }
		}

		protected TreeNode SelectedNode
		{
			get { return treeView.SelectedNode; }
			// Setting the tree's SelectedNode raises AfterSelect, so every assignment here also
			// refreshes the property grid and caption through OnAfterSelect.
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
		/// Keeps the right-hand panel in step with the tree: every selection change shows the
		/// selected node's object in the grid and its text in the caption.
		/// </summary>
		private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}
	
		/// <summary>
		/// Rebuilds the whole tree from the report field and selects the node whose Tag is aSelObj;
		/// with null it falls back to the root. Any exception is stored in errors instead of being
		/// thrown. The finally block always sets the cursor to Default, even if the wait cursor was
		/// replaced by a saved one earlier.
		/// </summary>
		public void RescanTree(object aSelObj)
		{
			try
			{
				errors.Clear();
				
				Cursor currentCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				BeginUpdate();
				// Clearing the nodes also drops the current selection, which is why the
				// SelectedNode null check further down can fall back to the root.
				Nodes.Clear();

				reportRoot = Nodes.Add(alfaReport.Name);
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

				// BuildReportNode selects a node only when one of its objects is the same instance
				// as aSelObj; otherwise SelectedNode is still null at this point.
				BuildReportNode(reportRoot, report, aSelObj);
				EndUpdate();
				this.Cursor = currentCursor;

				reportRoot.Expand();
				if(SelectedNode == null)
					SelectedNode = reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch(System.Exception ex)
			{
				errors.Add(ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Sets a node's Tag, text and icon from the model object. The checks are separate ifs, not
		/// an else chain, so an object that passes more than one type test gets the settings of the
		/// last matching block. The icon keys are the names given to the image list entries in
		/// InitializeComponent.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			if(aSemObj is LaneReportDef)
			{
				LaneReportDef obj = (LaneReportDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}

			if(aSemObj is LaneDef)
			{
				LaneDef obj = (LaneDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}

			if(aSemObj is SubLaneNodeDef)
			{
				SubLaneNodeDef obj = (SubLaneNodeDef)aSemObj;
				aNode.Tag = obj;
				string name = (SolTr.Translate("Node"));
				// A sub-lane with an empty caption is labelled with the translated word alone;
				// with caption "Tasks" the text becomes that word followed by "(Tasks)".
				if(obj.Caption != "")
					name += "(" + obj.Caption + ")";
				aNode.Text = name;
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}

		
			if(aSemObj is SubLaneLinkDef)
			{
				SubLaneLinkDef obj = (SubLaneLinkDef)aSemObj;
				aNode.Tag = obj;
				string name = (SolTr.Translate("Link"));
				if(obj.Caption != "")
					name += "(" + obj.Caption + ")";
				aNode.Text = name;
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}
	
			if(aSemObj is ReportColorRule)
			{
				ReportColorRule obj = (ReportColorRule)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "ColorRule";
				aNode.SelectedImageKey = "ColorRule";
			}

			if(aSemObj is ReportIndicatorRule)
			{
				ReportIndicatorRule obj = (ReportIndicatorRule)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "IndicatorRule";
				aNode.SelectedImageKey = "IndicatorRule";
			}

			if(aSemObj is ReportSizeRule)
			{
				ReportSizeRule obj = (ReportSizeRule)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "SizeRule";
				aNode.SelectedImageKey = "SizeRule";
			}

			if( aSemObj is ReportQueryDef )
			{
				ReportQueryDef obj = (ReportQueryDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
			}
		}

		/// <summary>
		/// Rebuilds a report node's children in three passes: lanes, then color rules, then
		/// indicator rules. Together with the GetInsertPosition overloads this keeps that grouping
		/// whenever a child is added later.
		/// </summary>
		private void BuildReportNode(TreeNode aNode, LaneReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
			
			for(int i = 0; i < anObj.Lanes.Count; i++)
			{
				LaneDef item = (LaneDef)anObj.Lanes[i];
				CreateLaneNode(aNode, item, aSelObj);
			}

			for(int i = 0; i < anObj.ColorRules.Count; i++)
			{
				ReportColorRule item = (ReportColorRule)anObj.ColorRules[i];
				CreateColorRuleNode(aNode, item, aSelObj);
			}

			for(int i = 0; i < anObj.IndicatorRules.Count; i++)
			{
				ReportIndicatorRule item = (ReportIndicatorRule)anObj.IndicatorRules[i];
				CreateIndicatorRuleNode(aNode, item, aSelObj);
			}
		}

		/// <summary>
		/// Scans the children from the end and returns the slot right after the last lane or color
		/// rule, or 0 if there is none. For children [Lane A, Lane B, Color X, Indicator Y] the
		/// last match is at index 2, so a new color rule goes to 3, ahead of the indicator rules.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportColorRule anObj)
		{
			int position = 0;
			for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
			{
				TreeNode lv = aParentNode.Nodes[i];
				 if(lv.Tag is LaneDef || lv.Tag is ReportColorRule)
				 {
					position = i + 1;
					break;
				 }
			}
			return position;
		}

		/// <summary>
		/// The same backward scan, but an indicator rule also counts as a match, so a new indicator
		/// rule lands after all three groups. For [Lane A, Color X, Indicator Y] it returns 3.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportIndicatorRule anObj)
		{
			int position = 0;
			for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
			{
				TreeNode lv = aParentNode.Nodes[i];
				 if(lv.Tag is LaneDef || lv.Tag is ReportColorRule || lv.Tag is ReportIndicatorRule)
				 {
					 position = i + 1;
					 break;
				 }
			}
			return position;
		}



		/// <summary>
		/// Queries are the only children of a sub-lane node, so this returns the position after the
		/// last query, which is the end of the list when the parent holds only queries.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
		{
			int position = 0;
			for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
			{
				TreeNode lv = aParentNode.Nodes[i];
				if(lv.Tag is ReportQueryDef)
				{
					position = i + 1;
					break;
				}
			}
			return position;
		}

		/// <summary>
		/// A lane goes after the last lane child, ahead of any rules.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, LaneDef anObj)
		{
			// For [Lane A, Color X, Indicator Y] the scan stops at Lane A, so the new lane goes to
			// index 1.
			int position = 0;
			for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
			{
				if(aParentNode.Nodes[i].Tag is LaneDef)
				{
					position = i + 1;
					break;
				}
			}
			return position;
		}

		/// <summary>
		/// Inserts the lane node in its group, selects it when it is the requested object, then
		/// fills in its children. A selection made deeper down, by a sub-lane or query, replaces
		/// this one because it happens later.
		/// </summary>
		private void CreateLaneNode(TreeNode aParentNode, LaneDef anObj, object aSelObj)
		{
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			if(anObj == aSelObj)
				SelectedNode = node;
			BuildLaneNode(node, anObj, aSelObj);	
		}


		/// <summary>
		/// Each lane node gets exactly two children in fixed order, the Node sub-lane and then the
		/// Link sub-lane. The paste handlers depend on this, because they read the owning LaneDef
		/// from a sub-lane node's parent.
		/// </summary>
		private void BuildLaneNode(TreeNode aNode, LaneDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
			CreateSubLaneNode(aNode, anObj.Node, aSelObj);
			CreateSubLaneNode(aNode, anObj.Link, aSelObj);
		}
		
		private void CreateSubLaneNode(TreeNode aParentNode, SubLaneDef anObj, object aSelObj)
		{
			// The "SubLane" text is a placeholder that BuildSubLaneNode replaces straight away
			// through SetNodeProperties.
			TreeNode node = aParentNode.Nodes.Add("SubLane");
			if(anObj == aSelObj)
				SelectedNode = node;
			BuildSubLaneNode(node, anObj, aSelObj);	
		}

		private void BuildSubLaneNode(TreeNode aNode, SubLaneDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
			
			for(int i = 0; i < anObj.Queries.Count; i++)
			{
				ReportQueryDef query = anObj.Queries[i];
				CreateQueryNode(aNode, query, aSelObj);
			}
		}

		private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			if(anObj == aSelObj)
				SelectedNode = node;
			BuildQueryNode(node, anObj, aSelObj);	
		}

		/// <summary>
		/// The parameter is typed AlfaSearchEntry but receives ReportQueryDef objects;
		/// SetNodeProperties picks the label and icon from the runtime type.
		/// </summary>
		private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

		private void CreateColorRuleNode(TreeNode aParentNode, ReportColorRule anObj, object aSelObj)
		{
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			if (anObj == aSelObj)
				SelectedNode = node;
			BuildColorRuleNode(node, anObj, aSelObj);
		}

		private void BuildColorRuleNode(TreeNode aNode, ReportColorRule anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

		private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
		{
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			if (anObj == aSelObj)
				SelectedNode = node;
			BuildIndicatorRuleNode(node, anObj, aSelObj);
		}

		private void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}
 
		/// <summary>
		/// Walks from aNode up through its ancestors and returns the first node whose Tag is of
		/// aType or a subclass of it, or null when the root is passed without a match. aNode itself
		/// is tested first and must not be null.
		/// </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (true)
			{
				if (aNode.Tag != null)
				{
					Type tmp = aNode.Tag.GetType();
					if (tmp.Equals(aType) || tmp.IsSubclassOf(aType))
						return aNode;
				}

				if (aNode.Parent == null)
					return null;

				aNode = aNode.Parent;
			}
		}

		private TreeNode GetCurrentReportNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(LaneReportDef));
		}

		/// <summary>
		/// Returns the LaneReportDef owning a node, found through the ancestor walk, or null when
		/// the node is not under a report.
		/// </summary>
		private LaneReportDef GetCurrentReport(TreeNode aNode)
		{
			TreeNode node = GetCurrentTypeNode(aNode, typeof(LaneReportDef));
			if (node != null)
				return (LaneReportDef)node.Tag;
			return null;
		}

		/// <summary>
		/// Returns true when aParentNode is any ancestor of aNode, not only its direct parent. If
		/// aParentNode is null, any non-null node matches, because the root's Parent is null.
		/// </summary>
		private bool HasParent(TreeNode aNode, TreeNode aParentNode)
		{
			bool result = false;
			while (aNode != null)
			{
				if (aNode.Parent == aParentNode)
				{
					result = true;
					break;
				}

				aNode = aNode.Parent;
			}

			return result;
		}
		
		/// <summary>
		/// Swaps the grid to a descriptor for the node's model object and subscribes OnNodeChanged
		/// to it. The caption is cleared first, so a null node leaves an empty caption but keeps
		/// whatever object the grid was showing. The indicator rule and query descriptors subscribe
		/// only to member changes, not method changes.
		/// </summary>
		private void SetPropertyGridObject(TreeNode aNode)
		{
			captionLabel.Text = "";

			if (propGrid == null)
				return;

			if (aNode == null)
				return;
			propGrid.SelectedObject = null;

			captionLabel.Text = aNode.Text;

			AlfaObjDescriptor ao = null;
			if(aNode.Tag is LaneReportDef)
			{
				LaneReportDef lv = (LaneReportDef)aNode.Tag;
				ao = new CustomLaneReportDescriptor(propGrid,lv);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				ao.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if(aNode.Tag is LaneDef)
			{
				LaneDef lv = (LaneDef)aNode.Tag;
				ao = new LaneDefDescriptor(propGrid,lv);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				ao.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if(aNode.Tag is SubLaneNodeDef)
			{
				SubLaneNodeDef lv = (SubLaneNodeDef)aNode.Tag;
				ao = new SubLaneNodeDefDescriptor(propGrid,lv);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				ao.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			
			else if(aNode.Tag is SubLaneLinkDef)
			{
				SubLaneLinkDef lv = (SubLaneLinkDef)aNode.Tag;
				ao = new SubLaneLinkDefDescriptor(propGrid,lv);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				ao.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			
			else if(aNode.Tag is ReportColorRule)
			{
				ReportColorRule lv = (ReportColorRule)aNode.Tag;
				ao = new ReportColorRuleDescriptor(propGrid,lv);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				ao.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if(aNode.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule lv = (ReportIndicatorRule)aNode.Tag;
				// The indicator rule descriptor is the only one that also gets evTypeHash, the
				// evaluation-to-indicator-type lists built at load.
				ao = new ReportIndicatorRuleDescriptor(propGrid, lv, evTypeHash);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if( aNode.Tag is ReportQueryDef)
			{	
				ReportQueryDef lv1 = (ReportQueryDef)aNode.Tag;
				ao = new ReportQueryBaseDescriptor(propGrid,lv1);
				propGrid.SelectedObject = ao;
				ao.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		/// <summary>
		/// Called back by the grid descriptors after an edit. Objects with tech info get their
		/// stamp updated; a Name or ClassName change relabels only the selected node; a Lanes
		/// change rebuilds the whole report subtree under reportRoot. The grid is refreshed every
		/// time so that derived values are shown again.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode aNode = SelectedNode;
			if(aNode == null)
				return;
			object obj = SelectedNode.Tag;
			if(obj is IIxviDexInfo)
				((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
			LaneReportDef rep = GetCurrentReport(aNode);
			if(e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				BeginUpdate();
				SetNodeProperties(SelectedNode, aNode.Tag);
				EndUpdate();
			}

			if(e.Property.Name == "Lanes")
			{
				BeginUpdate();
				reportRoot.Nodes.Clear();
				BuildReportNode(reportRoot,report,reportRoot);
				EndUpdate();
			}
			propGrid.Refresh();
		}

		/// <summary>
		/// Builds the context menu on right-click. The clicked node is selected first, so every
		/// menu handler can work on SelectedNode. A report node gets the three add entries, and a
		/// sub-lane node gets Add New Query. Cut and Delete are left out for report and sub-lane
		/// nodes, while Copy and Paste are always added, each with an enabler that decides its
		/// state.
		/// </summary>
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;
			TreeNode aNode = GetNodeAt(new Point(e.X, e.Y));
			if (aNode == null)
				return;

			SelectedNode = aNode;

			currentContextMenu = new AlfaContextMenu();
			AlfaUniEntry entry = null;
			
			if( aNode.Tag is LaneReportDef )
			{
				entry = new AlfaUniEntry("addNewLane", SolTr.Translate("Add New Lane"), null, false);
				entry.Handler += new ActionHandler(CmAddNewLane);
				currentContextMenu.Entries.Add(entry);

				entry = new AlfaUniEntry("addNewColorRule", SolTr.Translate("Add New Color Rule"), null, false);
				entry.Handler += new ActionHandler(CmAddNewColorRule);
				currentContextMenu.Entries.Add(entry);

				entry = new AlfaUniEntry("addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
				entry.Handler += new ActionHandler(CmAddNewIndicatorRule);
				currentContextMenu.Entries.Add(entry);

				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}

			if( aNode.Tag is SubLaneDef )
			{
				entry = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
				entry.Handler += new ActionHandler(CmAddNewQuery);
				currentContextMenu.Entries.Add(entry);
				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}

			if( !(aNode.Tag is LaneReportDef) && !(aNode.Tag is SubLaneDef))
			{
				entry = AlfaMenuManager.CreateCutEntry();
				entry.Handler += new ActionHandler(CmCut);
				entry.Enabler += new ItemEnabler(CeCut);
				currentContextMenu.AddEntry(entry);
			}
			
			entry = AlfaMenuManager.CreateCopyEntry();
			entry.Handler += new ActionHandler(CmCopy);
			entry.Enabler += new ItemEnabler(CeCopy);
			currentContextMenu.AddEntry(entry);

			entry = AlfaMenuManager.CreatePasteEntry();
			entry.Handler += new ActionHandler(CmPaste);
			entry.Enabler += new ItemEnabler(CePaste);
			currentContextMenu.AddEntry(entry);
			
			if( !(aNode.Tag is LaneReportDef) && !(aNode.Tag is SubLaneDef))
			{
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler(CmDelete);
				entry.Enabler += new ItemEnabler(CeDelete);
				currentContextMenu.AddEntry(entry);
			}

			currentContextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
		}

		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Starts a drag for a left-button drag only. Lanes and queries may be copied or moved,
		/// while rules may only be moved, which means reordering. Other tags, such as the report or
		/// a sub-lane, never start a drag. The node is selected first so that the grid follows the
		/// item being dragged.
		/// </summary>
		private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				return;

			TreeNode aNode = (TreeNode)e.Item;
			if (aNode.Tag == null || aNode.Tag is string)
				return;
			
			// LaneDef
			if(aNode.Tag is LaneDef)
			{
				SelectedNode = aNode;
				DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);			
			}
			else if(aNode.Tag is ReportQueryDef)
			{
				SelectedNode = aNode;
				DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);			
			}

			else if(aNode.Tag is ReportColorRule || aNode.Tag is ReportIndicatorRule)
			{
				SelectedNode = aNode;
				DoDragDrop(e.Item, DragDropEffects.Move);			
			}
		}
		
		/// <summary>
		/// The effect set here is only a starting value; OnDragOver recomputes it on every move.
		/// </summary>
		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}
		
		protected void OnDragLeave(object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Decides the allowed effect for the node under the pointer, starting from None. The tree
		/// sits at the form's client origin, so form client coordinates can be passed to GetNodeAt
		/// unchanged. It also scrolls: b is the distance from the pointer to the form's bottom
		/// edge, so with Height 578 and p.Y 500, b is 78, which is under half the height, and the
		/// next visible node is revealed (scrolling down); nearer the top the previous node is
		/// revealed instead.
		/// </summary>
		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			Point p = PointToClient(new Point(e.X, e.Y));
			TreeNode targetNode = GetNodeAt(p);
			if (targetNode == null)
				return;

			int b = this.Height - p.Y;

			if(b < Height/2 && b > 0)
			{
				TreeNode tn = GetNodeAt(p);
				if(tn.NextVisibleNode != null)
					tn.NextVisibleNode.EnsureVisible();
			}
			if(b > Height/2 && b < this.Height)
			{
				TreeNode tn = GetNodeAt(p);
				if(tn.PrevVisibleNode != null)
					tn.PrevVisibleNode.EnsureVisible();
			}

			// In DragEventArgs.KeyState the value 8 is the Ctrl key, so a held Ctrl turns an
			// allowed move into a copy. A lane may go onto a report other than its own, or onto a
			// sibling lane, which is a reorder. A query may go onto any sub-lane or a sibling
			// query. A rule may only go onto a rule of the same kind.
			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				TreeNode sourceNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
				
				// just in case
				try
				{
					if(sourceNode.Tag == null || sourceNode.Tag is string)
						return;
				}
				catch(System.Exception ex)
				{
					Console.WriteLine(ex.Message);
					return;
				}

				if( sourceNode.Tag is LaneDef )
				{
					// Move
					if(targetNode.Tag is LaneReportDef && targetNode != sourceNode.Parent)
						e.Effect = ((e.KeyState & 8) > 0) ? DragDropEffects.Copy : DragDropEffects.Move;
					// Swap
					else if(targetNode.Tag is LaneDef && sourceNode.Parent == targetNode.Parent)
						e.Effect = DragDropEffects.Move;
				}
				if( sourceNode.Tag is ReportQueryDef )
				{
					// Move
					if(targetNode.Tag is SubLaneDef)
					{
						e.Effect = ((e.KeyState & 8) > 0) ? DragDropEffects.Copy : DragDropEffects.Move;
					}
					// Swap
					else if(targetNode.Tag is ReportQueryDef && sourceNode.Parent == targetNode.Parent)
						e.Effect = DragDropEffects.Move;
				}
				else if(sourceNode.Tag is ReportColorRule)
				{
					if (targetNode.Tag is ReportColorRule)
						e.Effect = DragDropEffects.Move;
				}
				else if (sourceNode.Tag is ReportIndicatorRule)
				{
					if (targetNode.Tag is ReportIndicatorRule)
						e.Effect = DragDropEffects.Move;
				}
 
			}
		}
		
		/// <summary>
		/// Resolves the source and target nodes again from the drop data and pointer position, then
		/// hands off by the source's model type. The helpers recheck the geometry and act on the
		/// effect OnDragOver left in e.Effect.
		/// </summary>
		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
				return;

			Point targetLocation = this.PointToClient(new Point(e.X, e.Y));
			TreeNode targetNode = GetNodeAt(targetLocation);

			if (targetNode == null)
				return;

			// Get the Source Node
			TreeNode sourceNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
			if (sourceNode == null)
				return;
				
			if (targetNode == null || targetNode.Tag == null)
				return;
	
			// If I'm dragging a LaneDef
			if(sourceNode.Tag is LaneDef)
				DropLaneNode(sourceNode, targetNode, e);
			if(sourceNode.Tag is ReportQueryDef)
				DropQueryNode(sourceNode, targetNode, e);
			else if(sourceNode.Tag is ReportColorRule)
				DropColorRuleNode(sourceNode, targetNode, e);
			else if (sourceNode.Tag is ReportIndicatorRule)
				DropIndicatorRuleNode(sourceNode, targetNode, e);
		}

		/// <summary>
		/// Reorders color rules within one report when the move effect is set. The model list and
		/// the tree are changed the same way: with rules [R0,R1,R2], dropping R0 on R2 removes
		/// index 0 and inserts at index 2, giving [R1,R2,R0]. The destination's tree index is read
		/// before the source node is removed, so the node lands just after the target when moving
		/// down and on the target's slot when moving up, matching the list.
		/// </summary>
		private void DropColorRuleNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
		{
			if (aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent)
				return;

			ReportColorRule srcRCR = (ReportColorRule)aSrcNode.Tag;
			ReportColorRule destRCR = (ReportColorRule)aDestNode.Tag;

			LaneReportDef rep = GetCurrentReport(aDestNode);
			if (e.Effect == DragDropEffects.Move)
			{
				int i1, i2;
				i1 = rep.ColorRules.IndexOfObject(srcRCR);
				i2 = rep.ColorRules.IndexOfObject(destRCR);
				// If either rule is missing from the report's list, both the model and the tree
				// are left untouched, so the two cannot drift apart.
				if (i1 != -1 && i2 != -1)
				{
					rep.ColorRules.RemoveAt(i1);
					rep.ColorRules.Insert(i2, srcRCR);
					BeginUpdate();
					int index = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(index, aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
				}
			}
		}

		/// <summary>
		/// Same reorder as DropColorRuleNode, applied to the report's IndicatorRules list and the
		/// sibling indicator rule nodes.
		/// </summary>
		private void DropIndicatorRuleNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
		{
			if (aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent)
				return;

			ReportIndicatorRule srcRCR = (ReportIndicatorRule)aSrcNode.Tag;
			ReportIndicatorRule destRCR = (ReportIndicatorRule)aDestNode.Tag;

			LaneReportDef rep = GetCurrentReport(aDestNode);
			if (e.Effect == DragDropEffects.Move)
			{
				int i1, i2;
				i1 = rep.IndicatorRules.IndexOfObject(srcRCR);
				i2 = rep.IndicatorRules.IndexOfObject(destRCR);
				if (i1 != -1 && i2 != -1)
				{
					rep.IndicatorRules.RemoveAt(i1);
					rep.IndicatorRules.Insert(i2, srcRCR);
					BeginUpdate();
					int index = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(index, aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
				}
			}
		}


		/// <summary>
		/// Handles three cases. Onto a sibling query it reorders inside the owning sub-lane's
		/// Queries, in the same way as the rule handlers. With Move onto another node it asks for
		/// confirmation, takes the query out of its old sub-lane and re-parents the existing tree
		/// node. Otherwise it copies: the query is cloned through its XML and gets a name unique in
		/// the target sub-lane, and a new selected node is built for it.
		/// </summary>
		private void DropQueryNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
		{
			
			if (aSrcNode == aDestNode)
				return;

			ReportQueryDef srcQuery = (ReportQueryDef)aSrcNode.Tag;
			ReportQueryDef dstQuery = null;

			if(aSrcNode.Parent == aDestNode.Parent && (aDestNode.Tag is ReportQueryDef && aSrcNode.Parent.Tag is SubLaneDef) )
			{
				// Change order
				if(e.Effect == DragDropEffects.Move)
				{
					SubLaneDef rep = (SubLaneDef )aSrcNode.Parent.Tag;
					dstQuery = (ReportQueryDef)aDestNode.Tag;
					int i1, i2;
					i1 = rep.Queries.IndexOfObject(srcQuery);
					i2 = rep.Queries.IndexOfObject(dstQuery);
					if(i1 != -1 && i2 != -1)
					{
						rep.Queries.RemoveAt(i1);
						rep.Queries.Insert(i2, srcQuery);
						BeginUpdate();
						int index = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert(index, aSrcNode);
						SelectedNode = aSrcNode;
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
					}
				}
				return;
			}
			if(e.Effect == DragDropEffects.Move)
			{
				if(aDestNode.Tag is SubLaneDef)
				{
					// Move
					if(aDestNode == aSrcNode.Parent)
						return;
				}
			
				if(!AlfaGui.ShowInfoYesNo((string.Format(SolTr.Translate("Are you sure that you want to move query '{0}' to '{1}'?"), aSrcNode.Text, aDestNode.Text)), "Designer"))
					return;
				// Move
				dstQuery = srcQuery;
				if(aSrcNode.Parent.Tag is SubLaneDef)
					((SubLaneDef)aSrcNode.Parent.Tag).Queries.Remove(srcQuery);
			}
			else
			{
				dstQuery = new ReportQueryDef();
				// The copy is a deep clone made through XML serialization under the element name
				// "Query", so later edits to either query never affect the other.
				XmlSerializableUtils.Copy(srcQuery, "Query", dstQuery);
				if(aDestNode.Tag is SubLaneDef)
					dstQuery.Name = ((SubLaneDef)aDestNode.Tag).Queries.GetUniqueName(dstQuery.Name);
			}
			
			if(aDestNode.Tag is SubLaneDef)
				((SubLaneDef)aDestNode.Tag).Queries.Add(dstQuery);

			BeginUpdate();
			if(e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				// The moved tree node is appended with Add, without GetInsertPosition; under a
				// sub-lane this matches the model, where Queries.Add also appends.
				aDestNode.Nodes.Add(aSrcNode);
			}
			else
				CreateQueryNode(aDestNode, dstQuery, dstQuery);
			
			aDestNode.Expand();
			EndUpdate();
			SetPropertyGridObject(SelectedNode);
		}

		/// <summary>
		/// Mirrors DropQueryNode for lanes: it reorders among sibling lanes, moves a lane between
		/// report nodes after confirmation, or clones it through XML under "LaneDef" with a name
		/// unique in the target report's Lanes, then builds and selects the new node.
		/// </summary>
		private void DropLaneNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
		{
			
			if (aSrcNode == aDestNode)
				return;

			LaneDef srcLane = (LaneDef)aSrcNode.Tag;
			LaneDef dstLane = null;

			if(aSrcNode.Parent == aDestNode.Parent && (aDestNode.Tag is LaneDef && aSrcNode.Parent.Tag is LaneReportDef) )
			{
				// Change order
				if(e.Effect == DragDropEffects.Move)
				{
					LaneReportDef rep = (LaneReportDef )aSrcNode.Parent.Tag;
					dstLane = (LaneDef)aDestNode.Tag;
					int i1, i2;
					i1 = rep.Lanes.IndexOfObject(srcLane);
					i2 = rep.Lanes.IndexOfObject(dstLane);
					if(i1 != -1 && i2 != -1)
					{
						rep.Lanes.RemoveAt(i1);
						rep.Lanes.Insert(i2, srcLane);
						BeginUpdate();
						int index = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert(index, aSrcNode);
						SelectedNode = aSrcNode;
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
					}
				}
				return;
			}
			if(e.Effect == DragDropEffects.Move)
			{
				if(aDestNode.Tag is LaneReportDef)
				{
					// Move
					if(aDestNode == aSrcNode.Parent)
						return;
				}
			
				if(!AlfaGui.ShowInfoYesNo((string.Format(SolTr.Translate("Are you sure that you want to move lane '{0}' to '{1}'?"), aSrcNode.Text, aDestNode.Text)), "Designer"))
					return;
				// Move
				dstLane = srcLane;
				if(aSrcNode.Parent.Tag is LaneReportDef)
					((LaneReportDef)aSrcNode.Parent.Tag).Lanes.Remove(srcLane);
			}
			else
			{
				dstLane = new LaneDef();
				XmlSerializableUtils.Copy(srcLane, "LaneDef", dstLane);
				if(aDestNode.Tag is LaneReportDef)
					dstLane.Name = ((LaneReportDef)aDestNode.Tag).Lanes.GetUniqueName(dstLane.Name);
			}
			
			if(aDestNode.Tag is LaneReportDef)
				((LaneReportDef)aDestNode.Tag).Lanes.Add(dstLane);

			BeginUpdate();
			if(e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				// The moved lane node is appended at the end of the target's children, while a
				// copy goes through CreateLaneNode and so lands in the lane group ahead of any
				// rules.
				aDestNode.Nodes.Add(aSrcNode);
			}
			else
				CreateLaneNode(aDestNode, dstLane, dstLane);
			
			aDestNode.Expand();
			EndUpdate();
			SetPropertyGridObject(SelectedNode);
		}
		#endregion

		#region Edit Panel Handlers
		/// <summary>
		/// Cut is a copy followed by a delete. The delete still asks for confirmation, so declining
		/// it leaves the item in place but already on the clipboard.
		/// </summary>
		private void CmCut(AlfaUniEntry anEntry)
		{
			CmCopy(anEntry);
			CmDelete(anEntry);
		}

		/// <summary>
		/// Cut is enabled on the same condition as Delete, which in turn reuses the Copy check.
		/// </summary>
		private void CeCut(AlfaUniEntry entry)
		{
			CeDelete(entry);
		}

		/// <summary>
		/// Serializes the selected object inside a "DefFragment" wrapper element into a UTF-8
		/// memory stream, reads it back as a string and puts that text on the clipboard. Passing
		/// true to SetDataObject keeps the data there after the application exits. If the tag
		/// cannot serialize itself, an empty fragment is copied.
		/// </summary>
		private void CmCopy(AlfaUniEntry anEntry)
		{
			string str = "";
			AlfaXmlWriter w = null;
			StreamReader reader = null;
			try
			{
				TreeNode node = SelectedNode;
				if(node == null)
					return;

				MemoryStream stream = new MemoryStream();
				w = new AlfaXmlWriter(stream, System.Text.Encoding.UTF8);
				w.WriteStartDocument();
				w.WriteStartElement("DefFragment");

				if(node.Tag is IAlfaXmlSerializable)
					((IAlfaXmlSerializable)node.Tag).WriteXml(w);
			
				w.WriteEndElement();
				w.WriteEndDocument();
				w.Flush();
				// The stream has to be rewound after Flush, or the reader would start at the end
				// and return an empty string.
				stream.Position = 0;
				reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);
				str = reader.ReadToEnd();

			}
			catch(System.Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
				return;
			}
			finally
			{
				if(w != null)
					w.Close();
				if(reader != null)
					reader.Close();
			}

			try
			{
				System.Windows.Forms.Clipboard.SetDataObject(str, true);
			}
			catch(System.Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
		}

		/// <summary>
		/// Copy is enabled only when the selected node's object can write itself as XML.
		/// </summary>
		private void CeCopy(AlfaUniEntry entry)
		{
			bool flag = false;
			TreeNode node = SelectedNode;
			if(node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
				flag = true;
			entry.Enabled = flag;
		}



		/// <summary>
		/// Paste is enabled whenever there is a selection and the clipboard holds any text; whether
		/// that text is a valid definition is only found out when pasting. Clipboard errors, such
		/// as another process holding it, leave the entry disabled.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
		{
			bool flag = false;

			if(SelectedNode != null)
			{
				try
				{
					if(System.Windows.Forms.Clipboard.GetDataObject().GetDataPresent(System.Windows.Forms.DataFormats.Text))
						flag = true;
				}
				catch
				{
				}
			}

			entry.Enabled = flag;
		}

		/// <summary>
		/// Reads the clipboard text, preferring Unicode text over plain text, into an XML reader
		/// and passes it to the paste handler for the selected node's model type. Any exception,
		/// including malformed XML, is shown as a warning, and the reader is closed in every case.
		/// </summary>
		private void CmPaste(AlfaUniEntry anEntry)
		{
			XmlTextReader reader = null;
			try
			{
				TreeNode node = SelectedNode;
				if(node == null)
					return;
        
				IDataObject o = System.Windows.Forms.Clipboard.GetDataObject();
				if(o.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText))
					reader = new XmlTextReader(new StringReader((string)o.GetData(System.Windows.Forms.DataFormats.UnicodeText)));
				else if(o.GetDataPresent(System.Windows.Forms.DataFormats.Text))
					reader = new XmlTextReader(new StringReader((string)o.GetData(System.Windows.Forms.DataFormats.Text)));
				else
					return;
				// With no resolver the reader does not fetch external resources such as DTDs
				// referenced by the pasted text.
				reader.XmlResolver = null;

				if(node.Tag is LaneReportDef)
					PasteInReport(reader, node);

				else if(node.Tag is LaneDef)
					PasteInLane(reader, node);
        
				else if(node.Tag is ReportColorRule)
					PasteInColorRule(reader, node);
			
				else if(node.Tag is ReportIndicatorRule)
					PasteInIndicatorRule(reader, node);
				
				else if(node.Tag is ReportQueryDef)
					PasteInReportQuery(reader, node);

				else if(node.Tag is SubLaneNodeDef)
					PasteInSubLaneNode(reader, node);
			
				else if(node.Tag is SubLaneLinkDef)
					PasteInSubLaneLink(reader, node);
			}
			catch(System.Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
				return;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Reads forward to the first element it recognizes, so the DefFragment wrapper is skipped
		/// and nested elements are reached too. A whole LaneReportDef replaces the report after
		/// confirmation, keeping the current name, and becomes the report field that OnClosing
		/// saves. A lane, color rule or indicator rule is appended under a name unique in its list.
		/// If no recognized element is found, a warning is shown.
		/// </summary>
		private void PasteInReport(System.Xml.XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = (LaneReportDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "LaneReportDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report?")))
							return;

						LaneReportDef temp = new LaneReportDef();
						temp.ReadXml(reader);
						temp.Name = rep.Name;

						BeginUpdate();
						// Because temp is passed as the selected object, the root node is
						// reselected after its children are rebuilt from the pasted report.
						BuildReportNode(aNode, temp, temp);
						EndUpdate();
						report = temp;
						SetPropertyGridObject(SelectedNode);
						return;
					}

					else if(reader.Name == "LaneDef")
					{
						LaneDef temp = new LaneDef();
						temp.ReadXml(reader);
						temp.Name = rep.Lanes.GetUniqueName(temp.Name);
						rep.Lanes.Add(temp);
						BeginUpdate();
						CreateLaneNode(aNode, temp, temp);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					
					else if(reader.Name == "ColorRule")
					{
						ReportColorRule temp = new ReportColorRule();
						temp.ReadXml(reader);
						temp.Name = rep.ColorRules.GetUniqueName(temp.Name);
						rep.ColorRules.Add(temp);
						BeginUpdate();
						CreateColorRuleNode(aNode, temp, temp);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}

					else if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule temp = new ReportIndicatorRule();
						temp.ReadXml(reader);
						temp.Name = rep.IndicatorRules.GetUniqueName(temp.Name);
						rep.IndicatorRules.Add(temp);
						BeginUpdate();
						CreateIndicatorRuleNode(aNode, temp, temp);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Only a LaneDef element is accepted. The selected lane is replaced at the same index in
		/// the report's Lanes, keeping its name, and the existing tree node is rebuilt in place.
		/// Since Read walks into nested elements, a lane inside a pasted report also matches.
		/// </summary>
		private void PasteInLane(System.Xml.XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			LaneDef obj = (LaneDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "LaneDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the lane?")))
							return;

						LaneDef lane = new LaneDef();
						lane.ReadXml(reader);
						lane.Name = obj.Name;
						int i = rep.Lanes.IndexOfObject(obj);
						rep.Lanes.RemoveAt(i);
						rep.Lanes.Insert(i, lane);
						BeginUpdate();
						BuildLaneNode(aNode, lane, lane);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}


		/// <summary>
		/// A pasted sub-lane is copied into the lane's existing Node through Set, and the tree
		/// node is rebuilt from that Node. A pasted query is appended to this sub-lane.
		/// </summary>
		private void PasteInSubLaneNode(System.Xml.XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			SubLaneDef obj = (SubLaneDef)aNode.Tag;
			// Sub-lane nodes are always direct children of a lane node, as built by BuildLaneNode,
			// so the parent's Tag is the owning LaneDef.
			LaneDef lane = (LaneDef)aNode.Parent.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "SubLaneNodeDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the lane node?")))
							return;

						SubLaneNodeDef subLane = new SubLaneNodeDef();
						subLane.ReadXml(reader);
						// The pasted data goes into the existing Node object through Set, so the
						// lane keeps the same instance that the tree Tag and other references
						// point to.
						lane.Node.Set(subLane);
						BeginUpdate();
						BuildSubLaneNode(aNode, lane.Node, lane.Node);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					
					else if(reader.Name == "Query")
					{
						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						query.Name = obj.Queries.GetUniqueName(query.Name);
						obj.Queries.Add(query);
						BeginUpdate();
						CreateQueryNode(aNode, query, query);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}


		/// <summary>
		/// Same as PasteInSubLaneNode, but for the lane's Link: a SubLaneLinkDef element is copied
		/// into lane.Link through Set, and a Query element is appended to this sub-lane.
		/// </summary>
		private void PasteInSubLaneLink(System.Xml.XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			SubLaneDef obj = (SubLaneDef)aNode.Tag;
			LaneDef lane = (LaneDef)aNode.Parent.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "SubLaneLinkDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the lane link?")))
							return;

						SubLaneLinkDef subLane = new SubLaneLinkDef();
						subLane.ReadXml(reader);
						lane.Link.Set(subLane);
						BeginUpdate();
						BuildSubLaneNode(aNode, lane.Link, lane.Link);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					
					else if(reader.Name == "Query")
					{
						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						query.Name = obj.Queries.GetUniqueName(query.Name);
						obj.Queries.Add(query);
						BeginUpdate();
						CreateQueryNode(aNode, query, query);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}
		/// <summary>
		/// Replaces the selected color rule with the pasted one at the same list index, keeping the
		/// current name, and rebuilds its node in place.
		/// </summary>
		private void PasteInColorRule(System.Xml.XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			ReportColorRule obj = (ReportColorRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "ColorRule")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace Color Rule content?")))
							return;

						ReportColorRule temp = new ReportColorRule();
						temp.ReadXml(reader);
						temp.Name = obj.Name;
						int i = rep.ColorRules.IndexOfObject(obj);
						rep.ColorRules.RemoveAt(i);
						rep.ColorRules.Insert(i, temp);
						BeginUpdate();
						BuildColorRuleNode(aNode, temp, temp);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Replaces the selected indicator rule at its list index, keeping the current name; other
		/// elements in the fragment are skipped until an IndicatorRule element appears.
		/// </summary>
		private void PasteInIndicatorRule(XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			ReportIndicatorRule obj = (ReportIndicatorRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "IndicatorRule")
				{
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the indicator rule?")))
						return;

					ReportIndicatorRule temp = new ReportIndicatorRule();
					temp.ReadXml(reader);
					temp.Name = obj.Name;
					int i = rep.IndicatorRules.IndexOfObject(obj);
					rep.IndicatorRules.RemoveAt(i);
					rep.IndicatorRules.Insert(i, temp);
					BeginUpdate();
					BuildIndicatorRuleNode(aNode, temp, temp);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;

				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}


		/// <summary>
		/// A query node's parent is always a sub-lane node, so the query is replaced inside that
		/// sub-lane's Queries at the same index and under the same name.
		/// </summary>
		private void PasteInReportQuery(System.Xml.XmlReader reader, TreeNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			SubLaneDef lane = (SubLaneDef)aNode.Parent.Tag;

			ReportQueryDef obj = (ReportQueryDef)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report query?")))
						return;

					ReportQueryDef temp = new ReportQueryDef();
					temp.ReadXml(reader);
					temp.Name = obj.Name;
					int i = lane.Queries.IndexOfObject(obj);
					lane.Queries.RemoveAt(i);
					lane.Queries.Insert(i, temp);
					BeginUpdate();
					BuildQueryNode(aNode, temp, temp);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;

				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}
		/// <summary>
		/// Removes the selected object from its owning collection after a confirmation, then
		/// removes its tree node. Lanes and rules belong to the report found by walking up the
		/// tree, while a query belongs to its parent sub-lane. Declining the prompt returns before
		/// the tree is touched.
		/// </summary>
		private void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;
			LaneReportDef rep = GetCurrentReport(aNode);
			if (rep == null)
				return;

			if (aNode.Tag is LaneDef)
			{
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the lane?")))
					return;

				LaneDef obj = (LaneDef)aNode.Tag;
				rep.Lanes.RemoveObject(obj);
			}

			if (aNode.Tag is ReportQueryDef)
			{
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
					return;

				ReportQueryDef obj = (ReportQueryDef)aNode.Tag;
				if(aNode.Parent.Tag is SubLaneDef)
					((SubLaneDef)aNode.Parent.Tag).Queries.RemoveObject(obj);
			}

			if (aNode.Tag is ReportColorRule)
			{
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the color rule?")))
					return;

				ReportColorRule obj = (ReportColorRule)aNode.Tag;
				rep.ColorRules.RemoveObject(obj);
			}

			
			if (aNode.Tag is ReportIndicatorRule)
			{
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the indicator rule?")))
					return;

				ReportIndicatorRule obj = (ReportIndicatorRule)aNode.Tag;
				rep.IndicatorRules.RemoveObject(obj);
			}

			DeleteOneNode(aNode);
		}


		private void CeDelete(AlfaUniEntry entry)
		{
			CeCopy(entry);
		}

		/// <summary>
		/// After removal the selection moves to the next sibling, or to the parent when the node
		/// was the last child, so the grid always has something to show.
		/// </summary>
		private void DeleteOneNode(TreeNode aNode)
		{
			BeginUpdate();
			TreeNode selNode = aNode.NextNode;
			if (selNode == null)
				selNode = aNode.Parent;
			aNode.Remove();
			if (selNode != null)
			{
				SelectedNode = selNode;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}
		#endregion
 
		/// <summary>
		/// Reached only from the report node's menu, so SelectedNode.Tag is the report. The new
		/// lane is added to the model first, and then CreateLaneNode selects its node because the
		/// item is also passed as the selected object. That makes SelectedNode the new lane node
		/// for the EnsureVisible and grid calls below.
		/// </summary>
		protected void CmAddNewLane(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				LaneReportDef obj = (LaneReportDef)SelectedNode.Tag;
				if(obj == null)
					return;

				LaneDef item = new LaneDef();
				item.Name = obj.Lanes.GetUniqueName("Lane");
				obj.Lanes.Add(item);
				BeginUpdate();
				CreateLaneNode(SelectedNode, item, item);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch(System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Same flow as CmAddNewLane for a color rule: a unique name based on "Color Rule", an
		/// append to ColorRules, and a node inserted after the last lane or color rule and then
		/// selected.
		/// </summary>
		protected void CmAddNewColorRule(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				LaneReportDef obj = (LaneReportDef)SelectedNode.Tag;
				if (obj == null)
					return;

				ReportColorRule item = new ReportColorRule();
				item.Name = obj.ColorRules.GetUniqueName("Color Rule");
				obj.ColorRules.Add(item);
				BeginUpdate();
				CreateColorRuleNode(SelectedNode, item, item);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Same flow for an indicator rule, whose node is placed after every lane, color rule and
		/// indicator rule already under the report.
		/// </summary>
		protected void CmAddNewIndicatorRule(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				LaneReportDef obj = (LaneReportDef)SelectedNode.Tag;
				if (obj == null)
					return;

				ReportIndicatorRule item = new ReportIndicatorRule();
				item.Name = obj.IndicatorRules.GetUniqueName("Indicator Rule");
				obj.IndicatorRules.Add(item);
				BeginUpdate();
				CreateIndicatorRuleNode(SelectedNode, item, item);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Reached from a sub-lane node's menu. The new query is appended to that sub-lane's
		/// Queries under a name unique there, and its node is inserted after the last query and
		/// selected.
		/// </summary>
		protected void CmAddNewQuery(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null || SelectedNode.Tag == null)
					return;

				SubLaneDef obj = (SubLaneDef)SelectedNode.Tag;
				ReportQueryDef item = new ReportQueryDef();
				item.Name = obj.Queries.GetUniqueName("Query");
				obj.Queries.Add(item);
				BeginUpdate();
				CreateQueryNode(SelectedNode, item, item);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch(System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
	}
}
