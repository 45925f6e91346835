/*
 * Hosts a modal dialog that edits a report's diagram definition as a tree beside a property grid.
 * On load, the first Presentation/Diagram control of the report's view is found and its XmlDef is
 * read into the DiagramViewReportDef held in report. RescanTree then mirrors that object as nodes
 * whose Tag holds either the edited object or a group name. Selecting a node wraps its Tag in a
 * descriptor for the grid, and grid edits come back through OnNodeChanged. Context-menu commands
 * add, delete, copy and paste by changing the object model first and then rebuilding only the
 * affected subtree. Closing with OK serializes report back into the control's XmlDef.
 */
using QuanoLix;
using AlfaCore;
using AlfaDesign;
using PrideRen;
using BellaTra;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ITPlanSolution;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Collections.Generic;
using ZendeLin;

namespace ITPlanDesign
{
	public class DiagramViewReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// The model being edited. It stays null when the view has no diagram control; then no tree
		/// is built and nothing is written back on close.
		/// </summary>
		private DiagramViewReportDef report;
        
		/// <summary>
		/// Maps each IndicatorType row reference to an "evaluation/indicator" text, filled by
		/// CreateIndicatorHash.
		/// </summary>
		private Hashtable indTypeHash = new Hashtable();
		/// <summary>
		/// Maps an evaluation type name to the AlfaStrArray of indicator type names under it. It is
		/// handed to the indicator rule descriptor when such a rule is selected.
		/// </summary>
		private Hashtable evTypeHash = new Hashtable();
		/// <summary>
		/// Group names serve as node Tags and as keys in the SetNodeProperties, OnMouseDown and
		/// paste comparisons, so the untranslated text must stay unchanged; only the node Text is
		/// translated.
		/// </summary>
		private const string QueriesNode = "Queries";
		private const string RulesNode = "Indicator Rules";
		private const string FiltersNode = "Diagram Filters";
		private const string ItemsNode = "Custom Diagram View Items";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Label captionLabel;
		/// <summary>
		/// Names of all controls in the report view, gathered on load and passed to the filter rule
		/// descriptor.
		/// </summary>
		private AlfaStrArray viewControls = new AlfaStrArray();

		public DiagramViewReportDesigner()
		{
			this.InitializeComponent();
			this.InitBase(this.propGrid, this.captionLabel);

			// The results are not kept. Group tags use these untranslated constants, and display
			// text is translated again in SetNodeProperties.
			SolTr.Translate(QueriesNode);
			SolTr.Translate(RulesNode);
			SolTr.Translate(FiltersNode);
			SolTr.Translate(ItemsNode);

		}

		/// <summary>
		/// Constructor used by Start. The base receives the model source and report that OnLoad
		/// later reads through ms and alfaReport.
		/// </summary>
		public DiagramViewReportDesigner(AlfaModelSource aMS,AlfaReport aReport) : base(aMS,aReport)
		{
			this.InitializeComponent();
			this.InitBase(this.propGrid,this.captionLabel);
		}
		
		public static bool Start(System.Windows.Forms.Control aParent, AlfaModelSource ms,  AlfaReport aReport)
		{
			// A report without a view cannot hold the diagram control this dialog edits, so the
			// dialog is refused before it is created.
			if (aReport.View == "")
			{
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
			}

			DiagramViewReportDesigner designer = new DiagramViewReportDesigner(ms,aReport);
			DialogResult ret = designer.ShowDialog(aParent);
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// after the result is taken.
			designer.Dispose();
			// Any result other than Cancel counts as accepted. The OK button gives OK, and by then
			// OnClosing has already saved the definition.
			return ret != DialogResult.Cancel ? true : false;
		}

		private void OnLoad(object sender, System.EventArgs e)
		{
			// The evaluation hash must exist before any indicator rule node is selected, since
			// SetPropertyGridObject passes it to the descriptor.
			CreateIndicatorHash();
			AlfaViewDef viewDef = alfaReport.ViewDef;

			if (viewDef == null)
			{
				// When the report has no view definition yet, a custom one is created so the
				// control search below has something to scan.
				viewDef = alfaReport.CreateCustomReportView(ms);
			}

			AlfaControlDefArray controls = viewDef.GetAllControls();
			viewControls = controls.GetControlNames();
			for (int i = 0; i < controls.Count; i++)
			{
				AlfaControlDef control = controls[i];
				
				// Only the first control whose type is Presentation and subtype Diagram is edited;
				// the break skips any later matches.
				if (control.Type.Equals("Presentation") && control.SubType.Equals("Diagram"))
				{
					this.controlDef = control;
					break;
				}
			}

			if (this.controlDef != null)
			{
				this.report = new DiagramViewReportDef();
				// The edited object is a fresh copy parsed from the control's XML, so nothing
				// reaches the control until OnClosing writes it back.
				this.report.ReadXml(controlDef.XmlDef);
				// The root always shows the report's name, whatever name the XML carried.
				this.report.Name = this.alfaReport.Name;
                
				// With a null selection object no node matches, so RescanTree falls back to
				// selecting the root.
				this.RescanTree(null);
			}
		}

		private void CreateIndicatorHash()
		{
			// Reads one row per indicator type joined to its evaluation type, matching
			// IndicatorType.EvaluationType against EvaluationType.REFSTR.
			AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet ds = ms.GetDataSet(sql);
			int colEv = ds.GetColIndex("EvaluationType.Name");
			int colName = ds.GetColIndex("IndicatorType.Name");

			for (int i=0; i < ds.Count; i++)
			{
				AlfaReference aRef = ds[i].Reference;
				string ev = ds[i].GetString(colEv,false);
				string name = ds[i].GetString(colName,false);
				// For evaluation Risk and indicator High the stored text is "Risk/High".
				string t = ev+"/"+name;
				indTypeHash[aRef] = t;

				// skapa eva hash
				AlfaStrArray inds = (AlfaStrArray)evTypeHash[ev];

				// The first indicator seen for an evaluation creates its list. Later rows for the
				// same evaluation find that list in the hash and reuse it.
				if (inds == null)
				{
					inds = new AlfaStrArray();
					evTypeHash[ev] = inds;
				}

				// The name goes into the shared list of its evaluation through Adjoin.
				inds.Adjoin(name);
			}
		}

		/// <summary>
		/// Event
		/// </summary>
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			// Only an OK close writes back; Cancel or closing the window leaves the control's
			// XmlDef as it was. The null checks cover a view with no diagram control.
			if (this.DialogResult == DialogResult.OK && this.controlDef != null && this.report != null)
			{
				this.controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
			}
		}

		/// <summary>
		/// Exposes the tree's root collection, which RescanTree clears and refills.
		/// </summary>
		public TreeNodeCollection Nodes
		{
			get
			{
				return this.treeView.Nodes;
			}
		}

		/// <summary>
		/// Setting this moves the tree selection, which fires OnAfterSelect and so refreshes the
		/// property grid and caption.
		/// </summary>
		protected TreeNode SelectedNode
		{
			get
			{
				return this.treeView.SelectedNode;
			}
			set
			{
				this.treeView.SelectedNode = value;
			}
		}

		/// <summary>
		/// Paired with EndUpdate around each tree rebuild so the control repaints once at the end.
		/// </summary>
		protected void BeginUpdate()
		{
			this.treeView.BeginUpdate();
		}

		protected void EndUpdate()
		{
			this.treeView.EndUpdate();
		}

		protected TreeNode GetNodeAt(System.Drawing.Point aPoint)
		{
			return this.treeView.GetNodeAt(aPoint);
		}

		/// <summary>
		/// Event
		/// </summary>
		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			// The grid and caption follow the tree selection, whether the user chose the node or
			// code set it.
			this.SetPropertyGridObject(this.SelectedNode);
			this.SetGridCaption(this.SelectedNode);
		}
        
		/// <summary>
		/// Rebuilds the whole tree from report and selects the node whose Tag is aSelObj by
		/// reference. When no node matches, the root is selected.
		/// </summary>
		public void RescanTree(object aSelObj)
		{
			try
			{
				// errors is inherited from the base. A failed rebuild records its message there
				// instead of throwing.
				this.errors.Clear();

				Cursor currentCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;

				this.BeginUpdate();
				// Every node is dropped, so node references kept from before the rescan no longer
				// belong to the tree.
				Nodes.Clear();

				this.reportRoot = this.Nodes.Add(this.alfaReport.Name);
				// The root carries the report itself, which GetCurrentReport finds by walking up
				// from any node.
				this.reportRoot.Tag = this.report;
				this.reportRoot.ImageKey = "Report";
				this.reportRoot.SelectedImageKey = "Report";

				// The nested Create calls set SelectedNode when they meet aSelObj, so selection
				// happens during the build.
				BuildReportNode(this.reportRoot, this.report, aSelObj);

				this.EndUpdate();
				this.Cursor = currentCursor;
				reportRoot.Expand();

				// Reached when no node matched aSelObj, or when aSelObj was null.
				if (this.SelectedNode == null)
				{
					this.SelectedNode = this.reportRoot;
				}

				this.SelectedNode.EnsureVisible();
			}
			catch(Exception ex)
			{
				this.errors.Add(ex.Message);
			}
			finally
			{
				// Runs on both the normal and the failing path and sets the default cursor.
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Walks from aNode up through its parents and returns the first node whose Tag is of aType
		/// or a subclass; group nodes have string Tags and are passed over. From a query node with
		/// aType CustomDiagramViewDef, the walk visits the query, the Queries group, then the view
		/// node, and stops there. Returns null once the root is passed without a match.
		/// </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (true)
			{

				Type t = null;

				if (aNode.Tag != null)
				{
					t = aNode.Tag.GetType();

					// An exact type match and a derived type both count.
					if (t.Equals(aType) || t.IsSubclassOf(aType) == true)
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
			return this.GetCurrentTypeNode(aNode, typeof(DiagramViewReportDef));
		}

		private DiagramViewReportDef GetCurrentReport(TreeNode aNode)
		{
			TreeNode node  = this.GetCurrentTypeNode(aNode, typeof(DiagramViewReportDef));

			if (node != null)
				return node.Tag as DiagramViewReportDef;

			return null;
		}

		/// <summary>
		/// Null when aNode sits above every view, such as the report root.
		/// </summary>
		private CustomDiagramViewDef GetCurrentDiagramView(TreeNode aNode)
		{
			TreeNode node = GetCurrentTypeNode(aNode,typeof(CustomDiagramViewDef));

			if (node != null)
				return node.Tag as CustomDiagramViewDef;

			return null;
		}
        
		/// <summary>
		/// Finds the group node whose Tag is aGroup, checking aNode itself and then only its direct
		/// children. From a view node it finds the child group, and from a matching group node it
		/// returns that node. From a leaf such as an item it returns null.
		/// </summary>
		private TreeNode GetGroupNode(TreeNode aNode, string aGroup)
		{
			if ((aNode.Tag is String) && ((string)aNode.Tag == aGroup))
			{
				return aNode;
			}

			foreach (TreeNode child in aNode.Nodes)
			{
				if ((child.Tag is String) && ((string)child.Tag == aGroup))
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets Tag, display text and image key from the object's runtime type. Every other method
		/// reads Tag back, so it must be the model object itself or a group constant.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			// Cases are tried in order with type patterns. A type matching none, or a string other
			// than the four group constants, leaves the node untouched.
			switch (aSemObj)
			{
				case DiagramViewReportDef report:
					aNode.Tag = report;
					aNode.Text = report.Name;
					aNode.ImageKey = "Report";
					aNode.SelectedImageKey = "Report";
					break;
				case CustomDiagramViewDef view:
					aNode.Tag = view;
					aNode.Text = view.Name;
					aNode.ImageKey = "Cell";
					aNode.SelectedImageKey = "Cell";
					break;
				case CustomDiagramViewItem viewitem:
					aNode.Tag = viewitem;
					// Items, indicator rules and queries show ToString, whereas reports, views and
					// filter rules show Name.
					aNode.Text = viewitem.ToString();
					aNode.ImageKey = "Item";
					aNode.SelectedImageKey = "Item";
					break;
				case ReportIndicatorRule indrule:
					aNode.Tag = indrule;
					aNode.Text = indrule.ToString();
					aNode.ImageKey = "IndicatorRule";
					aNode.SelectedImageKey = "IndicatorRule";
					break;
				case CustomDiagramViewFilterRule filterrule:
					aNode.Tag = filterrule;
					aNode.Text = filterrule.Name;
					aNode.ImageKey = "Item";
					aNode.SelectedImageKey = "Item";
					break;
				case ReportQueryDef query:
					aNode.Tag = query;
					aNode.Text = query.ToString();
					aNode.ImageKey = "Sql";
					aNode.SelectedImageKey = "Sql";
					break;
				case string group:
					// The four group branches differ only in the name they test. Each keeps the
					// untranslated constant as Tag so later string comparisons still match.
					if (group == ItemsNode)
					{
						aNode.Tag = group;
						aNode.Text = SolTr.Translate(group);
						aNode.ImageKey = "Group";
						aNode.SelectedImageKey = "Group";
					} else if (group == QueriesNode) 
					{
						aNode.Tag = group;
						aNode.Text = SolTr.Translate(group);
						aNode.ImageKey = "Group";
						aNode.SelectedImageKey = "Group";
					} else if (group == RulesNode)
					{
						aNode.Tag = group;
						aNode.Text = SolTr.Translate(group);
						aNode.ImageKey = "Group";
						aNode.SelectedImageKey = "Group";
					} else if (group == FiltersNode) 
					{
						aNode.Tag = group;
						aNode.Text = SolTr.Translate(group);
						aNode.ImageKey = "Group";
						aNode.SelectedImageKey = "Group";
					}
					break;
			}
		}

		/// <summary>
		/// Clears aNode and refills it for anObj. PasteInReport also uses it to rebuild the root
		/// after replacing the report or adding a view.
		/// </summary>
		private void BuildReportNode(TreeNode aNode, DiagramViewReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			this.SetNodeProperties(aNode, anObj);

			foreach (CustomDiagramViewDef view in (ArrayList)anObj.Views)
			{
				this.CreateCustomDiagramViewNode(aNode, view, aSelObj);
			}
		}

		/// <summary>
		/// Adds a child under aParentNode, selects it when it is aSelObj by reference, then fills
		/// its subtree.
		/// </summary>
		private void CreateCustomDiagramViewNode(TreeNode aParentNode, CustomDiagramViewDef anObj, object aSelObj)
		{
			TreeNode childNode = aParentNode.Nodes.Add(anObj.Name);

			if (anObj == aSelObj)
			{
				this.SelectedNode = childNode;
			}
            
			this.BuildCustomDiagramViewNode(childNode, anObj, aSelObj);
		}

		/// <summary>
		/// Rebuilds a view node with its four groups in a fixed order: items, queries, indicator
		/// rules, filter rules. Groups are created even when empty so the add and paste commands
		/// can find them through GetGroupNode.
		/// </summary>
		private void BuildCustomDiagramViewNode(TreeNode aNode, CustomDiagramViewDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			this.SetNodeProperties(aNode, anObj);

			TreeNode groupNode = null;

			groupNode = this.CreateGroupNode(aNode, ItemsNode);
            
			foreach (CustomDiagramViewItem item in (ArrayList)anObj.Items)
			{
				this.CreateCustomDiagramViewItemNode(groupNode, item, aSelObj);
			}

			groupNode = this.CreateGroupNode(aNode, QueriesNode);
			
			foreach (ReportQueryDef query in (ArrayList)anObj.Queries)
			{
				this.CreateQueryNode(groupNode, query, aSelObj);
			}

			groupNode = this.CreateGroupNode(aNode, RulesNode);

			foreach (ReportIndicatorRule rule in (ArrayList)anObj.IndicatorRules)
			{
				this.CreateIndicatorRuleNode(groupNode, rule, aSelObj);
			}

			groupNode = this.CreateGroupNode(aNode, FiltersNode);

			foreach (CustomDiagramViewFilterRule fr in (ArrayList)anObj.FilterRules)
			{
				this.CreateCustomDiagramViewFilterRuleNode(groupNode, fr, aSelObj);
			}
		}

		/// <summary>
		/// The node is added with the raw group name, and SetNodeProperties then swaps in the
		/// translated text.
		/// </summary>
		private TreeNode CreateGroupNode(TreeNode aParentNode, string aGroup)
		{
			TreeNode childNode = aParentNode.Nodes.Add(aGroup);
			SetNodeProperties(childNode, aGroup);
			return childNode;
		}

		private void CreateCustomDiagramViewItemNode(TreeNode aParentNode, CustomDiagramViewItem anObj, object aSelObj)
		{
			TreeNode childNode = aParentNode.Nodes.Add(anObj.Name);

			if (anObj == aSelObj)
			{
				this.SelectedNode = childNode;
			}

			this.BuildCustomDiagramViewItemNode(childNode, anObj, aSelObj);
		}

		/// <summary>
		/// Items are leaves, so a rebuild only clears any children and refreshes Tag, text and
		/// image.
		/// </summary>
		private void BuildCustomDiagramViewItemNode(TreeNode aNode, CustomDiagramViewItem anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			this.SetNodeProperties(aNode, anObj);
		}

		private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			TreeNode childNode = aParentNode.Nodes.Add(anObj.Name);

			if (anObj == aSelObj)
			{
				this.SelectedNode = childNode;
			}

			this.BuildQueryNode(childNode, anObj, aSelObj);
		}

		/// <summary>
		/// Takes the AlfaSearchEntry base type, but SetNodeProperties dispatches on the runtime
		/// type, so a ReportQueryDef still gets the query image.
		/// </summary>
		private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			this.SetNodeProperties(aNode, anObj);
		}

		private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
		{
			TreeNode childNode = aParentNode.Nodes.Add(anObj.Name);

			if (anObj == aSelObj)
			{
				this.SelectedNode = childNode;
			}

			this.BuildIndicatorRuleNode(childNode, anObj, aSelObj);
		}

		private void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			this.SetNodeProperties(aNode, anObj);
		}

		private void CreateCustomDiagramViewFilterRuleNode(TreeNode aParentNode, CustomDiagramViewFilterRule anObj, object aSelObj)
		{
			TreeNode childNode = aParentNode.Nodes.Add(anObj.Name);

			if (anObj == aSelObj)
			{
				this.SelectedNode = childNode;
			}

			this.BuildCustomDiagramViewFilterRuleNode(childNode, anObj, aSelObj);
		}

		private void BuildCustomDiagramViewFilterRuleNode(TreeNode aNode, CustomDiagramViewFilterRule anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			this.SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Wraps the selected node's Tag in a matching descriptor and shows it in the grid. A group
		/// node ends with an empty grid and only the caption set; a null node returns after the
		/// caption is cleared.
		/// </summary>
		private void SetPropertyGridObject(TreeNode aNode)
		{
			this.captionLabel.Text = "";

			if (this.propGrid == null)
				return;

			if (aNode == null)
				return;

			// Cleared before the type checks, so a Tag matching none of them leaves the grid
			// empty.
			this.propGrid.SelectedObject = null;


			this.captionLabel.Text = aNode.Text;
			AlfaObjDescriptor desc = null;

			if (aNode.Tag is DiagramViewReportDef)
			{
				DiagramViewReportDef obj = aNode.Tag as DiagramViewReportDef;
				desc = new DiagramViewReportDescriptor(this.propGrid, obj);
				this.propGrid.SelectedObject = desc;
				// Each selection builds a new descriptor. Its change events route grid edits back
				// to OnNodeChanged.
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is CustomDiagramViewDef)
			{
				CustomDiagramViewDef obj = aNode.Tag as CustomDiagramViewDef;
				desc = new CustomDiagramViewDefDescriptor(this.propGrid, obj);
				this.propGrid.SelectedObject = desc;
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is CustomDiagramViewItem)
			{
				CustomDiagramViewItem obj = aNode.Tag as CustomDiagramViewItem;
				desc = new CustomDiagramViewItemDescriptor(this.propGrid, obj);
				this.propGrid.SelectedObject = desc;
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule rule = (ReportIndicatorRule)aNode.Tag;
				// Indicator rules also receive the evaluation-to-indicator hash. This branch and
				// the query branch hook only member changes.
				desc = new ReportIndicatorRuleDescriptor(this.propGrid,rule,evTypeHash);
				this.propGrid.SelectedObject = desc;
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is CustomDiagramViewFilterRule)
			{
				CustomDiagramViewFilterRule obj = aNode.Tag as CustomDiagramViewFilterRule;
				// Filter rules receive the view control names gathered in OnLoad.
				desc = new CustomDiagramViewFilterRuleDescriptor(this.propGrid, obj,viewControls);
				this.propGrid.SelectedObject = desc;
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef rule = (ReportQueryDef)aNode.Tag;
				desc = new ReportQueryBaseDescriptor(this.propGrid, rule);
				this.propGrid.SelectedObject = desc;
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		/// <summary>
		/// Runs after a grid edit on the selected node's object. A change to Name or ClassName
		/// refreshes the node's text, and every change refreshes the grid.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode node = this.SelectedNode;

			if (node == null)
				return;

			object obj = this.SelectedNode.Tag;

			// Objects that carry tech info have it updated on each change.
			if (obj is IIxviDexInfo)
			{
				((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
			}

			// Only these two property names affect node text; other edits leave the tree alone.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				this.BeginUpdate();
				SetNodeProperties(this.SelectedNode,node.Tag);
				this.EndUpdate();
			}

			this.propGrid.Refresh();
		}

		/// <summary>
		/// Right-click handler. It selects the node under the pointer, builds a context menu for
		/// that node's Tag, and shows it at the click point.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) //if right mouse button
				return;
			TreeNode parentNode = GetNodeAt(new System.Drawing.Point(e.X,e.Y));
            
			if (parentNode == null)
				return;

			// The menu handlers run later and read SelectedNode, so the node must be selected
			// before the menu shows.
			SelectedNode = parentNode;
            
			this.currentContextMenu = new AlfaContextMenu();
			AlfaUniEntry entry = null;

			// Add entries depend on the node. The report root offers new views, a view offers all
			// four child kinds, and a group offers its own kind; leaves get no add entry.
			switch(parentNode.Tag)
			{
				case DiagramViewReportDef dvrep:
					entry = new AlfaUniEntry("addNewView", SolTr.Translate("Add New Diagram View"), null, false);
					entry.Handler += new ActionHandler(this.CmAddNewDiagramView);
					this.currentContextMenu.Entries.Add(entry);
					this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					break;
				case CustomDiagramViewDef cdvdef:
					entry = new AlfaUniEntry("addNewDiagramViewItem", SolTr.Translate("Add New Diagram View Item"), null, false);
					entry.Handler += new ActionHandler(this.CmAddNewDiagramViewItem);
					this.currentContextMenu.Entries.Add(entry);
					entry = new AlfaUniEntry("addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
					entry.Handler += new ActionHandler(this.CmAddNewIndicatorRule);
					this.currentContextMenu.Entries.Add(entry);
					entry = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
					entry.Handler += new ActionHandler(this.CmAddNewQuery);
					this.currentContextMenu.Entries.Add(entry);
					entry = new AlfaUniEntry("addNewFilter", SolTr.Translate("Add New Filter Rule"), null, false);
					entry.Handler += new ActionHandler(this.CmAddNewFilterRule);
					this.currentContextMenu.Entries.Add(entry);
					this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					break;
				case string group:
					if (group == ItemsNode) {
						entry = new AlfaUniEntry("addNewDiagramViewItem", SolTr.Translate("Add New Diagram View Item"), null, false);
						entry.Handler += new ActionHandler(this.CmAddNewDiagramViewItem);
						this.currentContextMenu.Entries.Add(entry);
						this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					} else if (group == QueriesNode) {
						entry = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
						entry.Handler += new ActionHandler(this.CmAddNewQuery);
						this.currentContextMenu.Entries.Add(entry);
						this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					} else if (group == RulesNode) {
						entry = new AlfaUniEntry("addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
						entry.Handler += new ActionHandler(this.CmAddNewIndicatorRule);
						this.currentContextMenu.Entries.Add(entry);
						this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					} else if (group == FiltersNode) {
						entry = new AlfaUniEntry("addNewFilter", SolTr.Translate("Add New Filter Rule"), null, false);
						entry.Handler += new ActionHandler(this.CmAddNewFilterRule);
						this.currentContextMenu.Entries.Add(entry);
						this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					}
					break;
			}

			// Cut, copy, paste and delete are added for every node, and their enablers decide at
			// menu time which are active.
			entry = AlfaMenuManager.CreateCutEntry();
			entry.Handler += new ActionHandler(this.CmCut);
			entry.Enabler += new ItemEnabler(this.CeCut);
			this.currentContextMenu.AddEntry(entry);

			entry = AlfaMenuManager.CreateCopyEntry();
			entry.Handler += new ActionHandler(this.CmCopy);
			entry.Enabler += new ItemEnabler(this.CeCopy);
			this.currentContextMenu.AddEntry(entry);

			entry = AlfaMenuManager.CreatePasteEntry();
			entry.Handler += new ActionHandler(this.CmPaste);
			entry.Enabler += new ItemEnabler(this.CePaste);
			this.currentContextMenu.AddEntry(entry);

			entry = AlfaMenuManager.CreateDeleteEntry();
			entry.Handler += new ActionHandler(this.CmDelete);
			entry.Enabler += new ItemEnabler(this.CeDelete);            
			this.currentContextMenu.AddEntry(entry);
			this.currentContextMenu.Show(this,new System.Drawing.Point(e.X,e.Y));
		}

		/// <summary>
		/// Copies to the clipboard first and then deletes. If the delete confirmation is declined,
		/// the copy stays on the clipboard and the node remains.
		/// </summary>
		private void CmCut(AlfaUniEntry anEntry)
		{
			this.CmCopy(anEntry);
			this.CmDelete(anEntry);
		}

		/// <summary>
		/// Cut is enabled by the same rule as delete, which in turn follows copy.
		/// </summary>
		private void CeCut(AlfaUniEntry entry)
		{
			this.CeDelete(entry);
		}

		/// <summary>
		/// Serializes the selected Tag inside a DefFragment element as UTF-8 XML text and puts it
		/// on the clipboard. A Tag that is not IAlfaXmlSerializable yields an empty fragment.
		/// </summary>
		private void CmCopy(AlfaUniEntry anEntry)
		{
			string contents = "";
			AlfaXmlWriter writer = null;
			StreamReader reader = null;

			try
			{
				TreeNode node = this.SelectedNode;

				if (node == null)
				{
					// Returning inside the try still runs the finally block, and the clipboard is
					// left unchanged.
					return;
				}

				System.IO.MemoryStream stream = new System.IO.MemoryStream();
				writer = new AlfaXmlWriter(stream,System.Text.Encoding.UTF8);

				writer.WriteStartDocument();
				writer.WriteStartElement("DefFragment");

				if (node.Tag is IAlfaXmlSerializable)
				{
					((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();

				// The writer has filled the stream, so rewinding lets the reader take the whole
				// document as one string.
				stream.Position = 0;
				reader = new StreamReader(stream,System.Text.Encoding.UTF8);
				contents = reader.ReadToEnd();
			}
			catch(Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
			{
				if (writer != null)
					writer.Close();

				if (reader != null)
					reader.Close();
			}

			try
			{
				// Passing true keeps the text on the clipboard after the application exits. If
				// serialization failed, contents is still the empty string, and that is what gets
				// placed.
				System.Windows.Forms.Clipboard.SetDataObject(contents,true);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
		}

		/// <summary>
		/// Enabled only when the selected node's Tag implements IAlfaXmlSerializable.
		/// </summary>
		private void CeCopy(AlfaUniEntry entry)
		{
			bool enabled = false;
			TreeNode selNode = this.SelectedNode;

			if (selNode != null)
			{
				if (selNode.Tag != null)
				{
					if (selNode.Tag is IAlfaXmlSerializable)
					{
						enabled = true;
					}
				}
			}
			
			entry.Enabled = enabled;
		}

		/// <summary>
		/// Removes the selected object from its owning collection after confirmation, then removes
		/// its node. Views belong to the report; items, filter rules, indicator rules and queries
		/// belong to the nearest view above the node.
		/// </summary>
		private void CmDelete(AlfaUniEntry anEntry)
		{			
			TreeNode node = this.SelectedNode;

			if (node == null)
				return;

			DiagramViewReportDef report = GetCurrentReport(node);

			// Stops when no report node lies above the selected node.
			if (report == null)
				return;

			CustomDiagramViewDef view = this.GetCurrentDiagramView(node);

			switch(node.Tag)
			{
				case CustomDiagramViewDef vs:
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the diagram view?")))
					{
						return;
					}
					report.Views.RemoveObject(vs);
					break;
				case CustomDiagramViewItem item:
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the diagram view item?")))
					{
						return;
					}
					view.Items.RemoveObject(item);
					break;
				case CustomDiagramViewFilterRule filterrule:
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the diagram view filter rule?")))
					{
						return;
					}
					view.FilterRules.RemoveObject(filterrule);
					break;
				case ReportIndicatorRule indrule:
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the indicator rule?")))
					{
						return;
					}
					view.IndicatorRules.RemoveObject(indrule);
					break;
				case ReportQueryDef query:
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
					{
						return;
					}
					view.Queries.RemoveObject(query);
					break;
				// The report root and group nodes fall here and are not deleted.
				default:
					return;
			}

			// The node is removed only after the model change, so a declined confirmation leaves
			// both intact.
			this.DeleteOneNode(node);
		}

		private void CeDelete(AlfaUniEntry entry)
		{
			this.CeCopy(entry);
		}
		
		/// <summary>
		/// Removes a node and moves the selection to its next sibling, or to its parent when it was
		/// the last child. The new selection refreshes the grid through OnAfterSelect.
		/// </summary>
		private void DeleteOneNode(TreeNode aNode)
		{
			this.BeginUpdate();

			TreeNode parentNode = aNode.NextNode;
			
			if (parentNode == null)
			{
				parentNode = aNode.Parent;
			}

			aNode.Remove();

			if (parentNode != null)
			{
				this.SelectedNode = parentNode;
				this.SelectedNode.EnsureVisible();
			}

			this.EndUpdate();
		}

		/// <summary>
		/// Paste is offered whenever the clipboard holds text; whether it is a usable definition is
		/// checked only when pasting. Clipboard errors leave the entry disabled.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
		{
			bool enabled = false;

			if (this.SelectedNode != null)
			{
				try
				{
					IDataObject iData = Clipboard.GetDataObject();

					if (iData.GetDataPresent(System.Windows.Forms.DataFormats.Text))
					{
						enabled = true;
					}
				}
				catch{}
			}

			entry.Enabled = enabled;
		}

		/// <summary>
		/// Reads clipboard text as XML and hands it to the paste routine for the selected node's
		/// kind.
		/// </summary>
		private void CmPaste(AlfaUniEntry anEntry)
		{
			XmlTextReader reader = null;
			
			try
			{
				TreeNode node = this.SelectedNode;

				if (node == null)
					return;

				IDataObject iData = Clipboard.GetDataObject();

				// Unicode text is preferred and plain text is the fallback. Any other clipboard
				// content ends the paste without a message.
				if (iData.GetDataPresent(DataFormats.UnicodeText))
				{
					reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.UnicodeText)));
				}
				else if(iData.GetDataPresent(DataFormats.Text))
				{
					reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.Text)));
				}
				else {
					return;
				}

				// With no resolver, external resources referenced by the clipboard XML are not
				// fetched.
				reader.XmlResolver = null;
				
				switch(node.Tag)
				{
					case DiagramViewReportDef vs:
						PasteInReport(reader, node);
						break;
					case CustomDiagramViewDef view:
						PasteInDiagramView(reader, node);
						break;
					case CustomDiagramViewItem item:
						PasteInDiagramViewItem(reader, node);
						break;
					case CustomDiagramViewFilterRule filterrule:
						PasteInDiagramViewFilterRule(reader, node);
						break;
					case ReportIndicatorRule indrule:
						PasteInIndicatorRule(reader, node);
						break;
					case ReportQueryDef query:
						PasteInReportQuery(reader, node);
						break;
					// A group node pastes only when it has a parent, since PasteInDiagramViewGroup
					// rebuilds that parent view node.
					case String group:
						if (node.Parent != null)
						{
							PasteInDiagramViewGroup(reader,node);
						}
						break;
				}
			}
			catch(Exception ex)
			{
				// Parsing errors raised by any paste routine end here as a warning.
				AlfaGui.ShowWarning(ex.Message);
				return;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Scans forward to the first DiagramViewReportDef or CustomDiagramViewDef element,
		/// skipping the DefFragment wrapper, and stops after handling it. Clipboard text with
		/// neither element leads to the warning at the end.
		/// </summary>
		private void PasteInReport(System.Xml.XmlReader reader, TreeNode aNode)
		{
			DiagramViewReportDef report = aNode.Tag as DiagramViewReportDef;

			while(reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					// After confirmation, a whole pasted report replaces the edited one but keeps
					// the current name. report is reassigned so OnClosing saves the pasted model.
					if (reader.Name == "DiagramViewReportDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report?")))
						{
							return;
						}

						DiagramViewReportDef pasteReport = new DiagramViewReportDef();
						pasteReport.ReadXml(reader);
						pasteReport.Name = report.Name;
						this.report = pasteReport;
						this.BeginUpdate();
						// The new report as selection object matches no child node, so the root
						// stays selected.
						BuildReportNode(aNode,pasteReport,pasteReport);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
					if (reader.Name == "CustomDiagramViewDef")
					{
						CustomDiagramViewDef view = new CustomDiagramViewDef();
						view.ReadXml(reader);
						// A pasted view is appended under a name made unique through the report's
						// views; the root is then rebuilt with the new view selected.
						view.Name = report.Views.GetUniqueName(view.Name);
						report.Views.Add(view);
						this.BeginUpdate();
						BuildReportNode(aNode,report,view);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// On a view node, a pasted view replaces this view in place, while an item, filter rule,
		/// indicator rule or query is appended to it. The first matching element decides.
		/// </summary>
		private void PasteInDiagramView(System.Xml.XmlReader reader, TreeNode aNode)
		{
			DiagramViewReportDef report = this.GetCurrentReport(aNode);
			CustomDiagramViewDef oldView = aNode.Tag as CustomDiagramViewDef;
			
			while(reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "CustomDiagramViewDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the view?")))
						{
							return;
						}

						CustomDiagramViewDef view = new CustomDiagramViewDef();
						view.ReadXml(reader);
						// The replacement keeps the old view's name and list position: the old
						// view is removed at the found index and the new one inserted at that same
						// index.
						view.Name = oldView.Name;
						int index = report.Views.IndexOfObject(oldView);
						report.Views.RemoveAt(index);
						report.Views.Insert(index,view);
						this.BeginUpdate();
						// The same node is rebuilt for the new view, and SetNodeProperties puts
						// the new object into its Tag.
						BuildCustomDiagramViewNode(aNode,view,view);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
					if (reader.Name == "ViewItem")
					{
						CustomDiagramViewItem item = new CustomDiagramViewItem();
						item.ReadXml(reader);
						item.Name = oldView.Items.GetUniqueName(item.Name);
						oldView.Items.Add(item);
						this.BeginUpdate();
						// Rebuilding the view node with the pasted item as selection object
						// selects the item's new node.
						BuildCustomDiagramViewNode(aNode,oldView,item);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
					if (reader.Name == "FilterRule")
					{
						CustomDiagramViewFilterRule rule = new CustomDiagramViewFilterRule();
						rule.ReadXml(reader);
						rule.Name = oldView.FilterRules.GetUniqueName(rule.Name);
						oldView.FilterRules.Add(rule);
						this.BeginUpdate();
						BuildCustomDiagramViewNode(aNode,oldView,rule);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
					if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule rule = new ReportIndicatorRule();
						rule.ReadXml(reader);
						rule.Name = oldView.IndicatorRules.GetUniqueName(rule.Name);
						oldView.IndicatorRules.Add(rule);
						this.BeginUpdate();
						BuildCustomDiagramViewNode(aNode,oldView,rule);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}

					if (reader.Name == "Query")
					{
						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						query.Name = oldView.Queries.GetUniqueName(query.Name);
						oldView.Queries.Add(query);
						this.BeginUpdate();
						this.BuildCustomDiagramViewNode(aNode,oldView,query);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// On a group node, only the element kind belonging to that group is accepted. A Query
		/// pasted on the Indicator Rules group, for example, is skipped, and the scan ends with the
		/// warning. The whole parent view node is rebuilt so the new child appears and is selected.
		/// </summary>
		private void PasteInDiagramViewGroup(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomDiagramViewDef view = this.GetCurrentDiagramView(aNode);
			string group = aNode.Tag as string;
			TreeNode viewnode = aNode.Parent;

			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "ViewItem" && group == ItemsNode)
					{
						CustomDiagramViewItem item = new CustomDiagramViewItem();
						item.ReadXml(reader);
						item.Name = view.Items.GetUniqueName(item.Name);
						view.Items.Add(item);
						this.BeginUpdate();
						// Rebuilding the view replaces the group node where the paste started, so
						// the selection moves to the new item's node.
						BuildCustomDiagramViewNode(viewnode,view,item);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
					else if (reader.Name == "FilterRule" && group == FiltersNode)
					{
						CustomDiagramViewFilterRule rule = new CustomDiagramViewFilterRule();
						rule.ReadXml(reader);
						rule.Name = view.FilterRules.GetUniqueName(rule.Name);
						view.FilterRules.Add(rule);
						this.BeginUpdate();
						BuildCustomDiagramViewNode(viewnode,view,rule);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					} 
					else if (reader.Name == "IndicatorRule" && group == RulesNode)
					{
						ReportIndicatorRule rule = new ReportIndicatorRule();
						rule.ReadXml(reader);
						rule.Name = view.IndicatorRules.GetUniqueName(rule.Name);
						view.IndicatorRules.Add(rule);
						this.BeginUpdate();
						BuildCustomDiagramViewNode(viewnode,view,rule);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
					else if (reader.Name == "Query" && group == QueriesNode)
					{
						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						query.Name = view.Queries.GetUniqueName(query.Name);
						view.Queries.Add(query);
						this.BeginUpdate();
						BuildCustomDiagramViewNode(viewnode,view,query);
						this.EndUpdate();
						SetPropertyGridObject(this.SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// After confirmation, replaces the selected item with the pasted one at the same position
		/// and under the same name. Other element kinds are skipped.
		/// </summary>
		private void PasteInDiagramViewItem(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomDiagramViewDef view = this.GetCurrentDiagramView(aNode);
			CustomDiagramViewItem item = aNode.Tag as CustomDiagramViewItem;

			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ViewItem")
				{
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the diagram view item?")))
					{
						return;
					}

					CustomDiagramViewItem newItem = new CustomDiagramViewItem();
					newItem.ReadXml(reader);
					newItem.Name = item.Name;
					int index = view.Items.IndexOfObject(item);
					view.Items.RemoveAt(index);
					view.Items.Insert(index,newItem);
					this.BeginUpdate();
					// The existing node is reused, so only its Tag, text and image change.
					BuildCustomDiagramViewItemNode(aNode,newItem,newItem);
					this.EndUpdate();
					SetPropertyGridObject(this.SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Applies the same in-place replacement to the view's filter rules, keeping name and
		/// index.
		/// </summary>
		private void PasteInDiagramViewFilterRule(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomDiagramViewDef view = this.GetCurrentDiagramView(aNode);
			CustomDiagramViewFilterRule oldRule = aNode.Tag as CustomDiagramViewFilterRule;

			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "FilterRule")
				{
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the diagram view filter rule?")))
					{
						return;
					}

					CustomDiagramViewFilterRule newRule = new CustomDiagramViewFilterRule();
					newRule.ReadXml(reader);
					newRule.Name = oldRule.Name;
					int index = view.FilterRules.IndexOfObject(oldRule);
					view.FilterRules.RemoveAt(index);
					view.FilterRules.Insert(index,newRule);
					this.BeginUpdate();
					BuildCustomDiagramViewFilterRuleNode(aNode,newRule,newRule);
					this.EndUpdate();
					SetPropertyGridObject(this.SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// In-place replacement within the view's indicator rules, keeping name and index.
		/// </summary>
		private void PasteInIndicatorRule(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomDiagramViewDef view = this.GetCurrentDiagramView(aNode);
			ReportIndicatorRule oldRule = aNode.Tag as ReportIndicatorRule;

			while(reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "IndicatorRule")
				{
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the indicator rule?")))
					{
						return;
					}

					ReportIndicatorRule newRule = new ReportIndicatorRule();
					newRule.ReadXml(reader);
					newRule.Name = oldRule.Name;
					int index = view.IndicatorRules.IndexOfObject(oldRule);
					view.IndicatorRules.RemoveAt(index);
					view.IndicatorRules.Insert(index,newRule);
					this.BeginUpdate();
					BuildIndicatorRuleNode(aNode,newRule,newRule);
					this.EndUpdate();
					SetPropertyGridObject(this.SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// In-place replacement within the view's queries, keeping name and index.
		/// </summary>
		private void PasteInReportQuery(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomDiagramViewDef view = this.GetCurrentDiagramView(aNode);
			ReportQueryDef oldQuery = aNode.Tag as ReportQueryDef;

			while(reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Query")
				{
					if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report query?")))
					{
						return;
					}

					ReportQueryDef newRule = new ReportQueryDef();
					newRule.ReadXml(reader);
					newRule.Name = oldQuery.Name;
					int index = view.Queries.IndexOfObject(oldQuery);
					view.Queries.RemoveAt(index);
					view.Queries.Insert(index,newRule);
					this.BeginUpdate();
					BuildQueryNode(aNode,newRule,newRule);
					this.EndUpdate();
					SetPropertyGridObject(this.SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Adds an empty item to the nearest view and selects its new node. It works from a view
		/// node or from the Items group, because GetGroupNode looks only at the node and its direct
		/// children.
		/// </summary>
		protected void CmAddNewDiagramViewItem(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
					return;

				CustomDiagramViewDef view = this.GetCurrentDiagramView(SelectedNode);

				if (view == null)
					return;

				TreeNode groupNode = this.GetGroupNode(SelectedNode,ItemsNode);

				if (groupNode == null)
					return;

				CustomDiagramViewItem obj = new CustomDiagramViewItem();
				// The base name Item goes through GetUniqueName on the view's items before the new
				// object is added.
				obj.Name = view.Items.GetUniqueName("Item");
				view.Items.Add(obj);
				this.BeginUpdate();
				// Passing the new object as selection object selects the new node, which the grid
				// then shows.
				CreateCustomDiagramViewItemNode(groupNode,obj,obj);
				
				if (this.SelectedNode != null)
				{
					this.SelectedNode.EnsureVisible();
				}

				this.EndUpdate();
				this.SetPropertyGridObject(this.SelectedNode);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Same flow as adding an item, for indicator rules; it works from a view node or the
		/// Indicator Rules group.
		/// </summary>
		protected void CmAddNewIndicatorRule(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;

				CustomDiagramViewDef view = this.GetCurrentDiagramView(SelectedNode);

				if (view == null)
					return;

				TreeNode groupNode = this.GetGroupNode(SelectedNode,RulesNode);

				if (groupNode == null)
					return;

				ReportIndicatorRule obj = new ReportIndicatorRule();
				obj.Name = view.IndicatorRules.GetUniqueName("Indicator Rule");
				view.IndicatorRules.Add(obj);
				this.BeginUpdate();
				CreateIndicatorRuleNode(groupNode,obj,obj);

				if (this.SelectedNode != null)
				{
					this.SelectedNode.EnsureVisible();
				}

				this.EndUpdate();
				this.SetPropertyGridObject(this.SelectedNode);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Same flow for filter rules, from a view node or the Diagram Filters group.
		/// </summary>
		protected void CmAddNewFilterRule(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;

				CustomDiagramViewDef view = this.GetCurrentDiagramView(SelectedNode);

				if (view == null)
					return;

				TreeNode groupNode = this.GetGroupNode(SelectedNode,FiltersNode);

				if (groupNode == null)
					return;

				CustomDiagramViewFilterRule obj = new CustomDiagramViewFilterRule();
				obj.Name = view.FilterRules.GetUniqueName("Filter Rule");
				view.FilterRules.Add(obj);
				this.BeginUpdate();
				CreateCustomDiagramViewFilterRuleNode(groupNode,obj,obj);

				if (this.SelectedNode != null)
				{
					this.SelectedNode.EnsureVisible();
				}

				this.EndUpdate();
				this.SetPropertyGridObject(this.SelectedNode);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Same flow for queries, from a view node or the Queries group.
		/// </summary>
		protected void CmAddNewQuery(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
					return;

				CustomDiagramViewDef view = this.GetCurrentDiagramView(SelectedNode);

				if (view == null)
					return;

				TreeNode groupNode = this.GetGroupNode(SelectedNode,QueriesNode);

				if (groupNode == null)
					return;
			
				ReportQueryDef obj = new ReportQueryDef();
				obj.Name = view.Queries.GetUniqueName("Query");
				view.Queries.Add(obj);
				this.BeginUpdate();
				CreateQueryNode(groupNode,obj,obj);

				if (this.SelectedNode != null)
				{
					this.SelectedNode.EnsureVisible();
				}

				this.EndUpdate();
				this.SetPropertyGridObject(this.SelectedNode);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// The menu offers this only on the report root, so the selected Tag is cast straight to
		/// the report. Any other Tag throws, and the catch shows the message as an error.
		/// </summary>
		protected void CmAddNewDiagramView(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
					return;

				DiagramViewReportDef report = (DiagramViewReportDef)SelectedNode.Tag;
				CustomDiagramViewDef obj = new CustomDiagramViewDef();
				obj.Name = report.Views.GetUniqueName("Diagram View");
				report.Views.Add(obj);
				this.BeginUpdate();
				// The new view node gets its four empty groups and becomes the selection.
				CreateCustomDiagramViewNode(SelectedNode,obj,obj);

				if (this.SelectedNode != null)
				{
					this.SelectedNode.EnsureVisible();
				}

				this.EndUpdate();
				this.SetPropertyGridObject(this.SelectedNode);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The form's components are released only on explicit disposal; otherwise the call
			// goes straight to the base.
			if( disposing )
			{
				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagramViewReportDesigner));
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
			this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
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
			this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Left;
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
			this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Left;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new System.Drawing.Size(80, 25);
			this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnOk.UserData = null;
			this.btnOk.UseVisualStyleBackColor = false;
			// 
			// DiagramViewReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DiagramViewReportDesigner";
			this.Text = "Diagram View Report Assistant";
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
