/*
 * Provides a modal dialog for editing a matrix diagram report definition. A tree on the left
 * mirrors the definition's Rows, Columns and Cells query groups and its color, indicator and
 * connection rules, and a property grid on the right edits the selected node. Start opens the
 * dialog, and OnLoad reads the first suitable presentation control's XML into the report field and
 * builds the tree. Each node's Tag holds the live definition object, so edits, drags, pastes and
 * deletes change the model and the tree together. Only closing with OK writes the report back into
 * that control definition.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using BellaTra;
using PrideRen;

namespace ITPlanDesign
{
	/// <summary>
	/// The tree and the report share the same objects, so when a node is moved, replaced or
	/// removed, the matching entry in the report's lists must be changed the same way.
	/// </summary>
	public class MatrixMapReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// Maps each IndicatorType row reference to a name made of the evaluation type name, a
		/// slash and the indicator type name, for example "Risk/High".
		/// </summary>
		Hashtable indTypeHash = new Hashtable();
		/// <summary>
		/// Maps each evaluation type name to an AlfaStrArray of its indicator type names. It is
		/// handed to ReportIndicatorRuleDescriptor whenever an indicator rule is shown in the grid.
		/// </summary>
		Hashtable evTypeHash = new Hashtable();
		/// <summary>
		/// Working definition read from the control's XML in OnLoad and serialized back in
		/// OnClosing. Pasting a whole report replaces it. It stays null when the view has no
		/// matching control.
		/// </summary>
		ITPlanSolution.MatrixDiagramReportDef report;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Label captionLabel;

		public MatrixMapReportDesigner()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// InitBase must follow InitializeComponent because it receives propGrid and
			// captionLabel, which exist only after that call.
			InitBase(propGrid,captionLabel);
		}

		/// <summary>
		/// Constructor used by Start; the model source and the report being designed go to the base
		/// constructor.
		/// </summary>
		public MatrixMapReportDesigner( AlfaModelSource aMS, AlfaReport aReport ) : base(aMS,aReport)
		{
			InitializeComponent();

			InitBase(propGrid,captionLabel);
		}

		#region Static Functions

		/// <summary>
		/// Shows the designer modally and returns false only when the result is Cancel. The form is
		/// disposed as soon as ShowDialog returns, so any changes must already have been written
		/// back in OnClosing by then.
		/// </summary>
		public static bool Start( System.Windows.Forms.Control aParent, AlfaModelSource ms, AlfaReport aReport )
		{
			// A report whose View is an empty string cannot be designed, so this throws before any
			// form is created.
			if ( aReport.View == "" )
			{
				throw new QuanoLix.AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));
			}
			MatrixMapReportDesigner designer = new MatrixMapReportDesigner( ms, aReport );
			DialogResult dr = designer.ShowDialog(aParent);
			designer.Dispose();
			if ( dr == DialogResult.Cancel ) return false;
			return true;
		}

		#endregion
		
		#region Event Handlers

		/// <summary>
		/// Runs when the form loads. The indicator tables are filled first so they are ready before
		/// any indicator rule can be selected in the tree.
		/// </summary>
		void OnLoad(object sender, System.EventArgs e)
		{
			CreateIndicatorHash();
			
			QuanoLix.AlfaViewDef viewDef = alfaReport.ViewDef;
			// When the report has no view definition, a custom report view is created from ms and
			// used instead.
			if ( viewDef == null ) viewDef = alfaReport.CreateCustomReportView(ms);

			AlfaControlDefArray list = viewDef.GetAllControls();
			for( int i = 0; i < list.Count; i++ )
			{
				QuanoLix.AlfaControlDef controlDef = list[i];
				// Takes the first control of type Presentation whose subtype is Diagram or
				// AffinityMatrix; the break ignores any later matches.
				if ( controlDef.Type.Equals("Presentation") )
				{
					if ( controlDef.SubType.Equals("Diagram") || controlDef.SubType.Equals("AffinityMatrix") )
					{
						this.controlDef = controlDef; 
						break;
					}
				}
			}

			// If no control matched, report stays null and no tree is built.
			if ( this.controlDef != null )
			{
				report = new ITPlanSolution.MatrixDiagramReportDef(ms);
				report.ReadXml( controlDef.XmlDef );
				report.Name = alfaReport.Name;
				// OnClosing writes RenderType back as the control's SubType.
				report.RenderType = controlDef.SubType;;
				
				// A null selection target matches no node, so RescanTree falls back to selecting
				// the root.
				RescanTree( null );
			}
		}
		
		/// <summary>
		/// Fills both lookup tables in one pass over every IndicatorType joined to its
		/// EvaluationType. For rows (Risk, High) and (Risk, Low), indTypeHash gets "Risk/High" and
		/// "Risk/Low" under their row references, and High and Low are adjoined to the single list
		/// stored under evTypeHash["Risk"].
		/// </summary>
		void CreateIndicatorHash()
		{
			AlfaSql sql = new AlfaSql("IndicatorType","EvaluationType.Name,IndicatorType.Name");
			// This is an inner join, so indicator types without a matching EvaluationType row are
			// left out of both tables.
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";

			AlfaDataSet ds = ms.GetDataSet(sql);
			int evColIndex = ds.GetColIndex("EvaluationType.Name");
			int indColIndex = ds.GetColIndex("IndicatorType.Name");

			for( int i = 0; i < ds.Count; i++ )
			{
				Object reference = ds[i].Reference;
				string evType = ds[i].GetString(evColIndex,false);
				string indType = ds[i].GetString(indColIndex,false);
				string indName = evType+"/"+indType;
				indTypeHash[reference] = indName;

				// A Hashtable returns null for a missing key, so the first row of each evaluation
				// type creates that type's list.
				AlfaStrArray list = (AlfaStrArray)evTypeHash[evType];
				if ( list == null )
				{
					list = new AlfaStrArray();
					evTypeHash[evType] = list;
				}
				list.Adjoin(indType);
			}
		}
		
		/// <summary>
		/// Saves only on OK. With Cancel the control keeps its original XML and subtype, because
		/// all editing happened on the separate report object.
		/// </summary>
		void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if ( DialogResult == DialogResult.OK )
			{
				if ( this.controlDef != null && report != null )
				{
					controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
					controlDef.SubType = report.RenderType;
				}
			}
		}
		#endregion

		#region NodeTree Helper Functions
		/// <summary>
		/// Thin wrappers over treeView so the tree code below can work with nodes directly.
		/// </summary>
		public System.Windows.Forms.TreeNodeCollection Nodes
		{
			get { return treeView.Nodes; }
		}

		/// <summary>
		/// Assigning a node here makes the TreeView raise AfterSelect, which sends it through
		/// OnAfterSelect to the property grid.
		/// </summary>
		protected System.Windows.Forms.TreeNode SelectedNode
		{
			get { return treeView.SelectedNode; }
			set { 
				treeView.SelectedNode = value; 
			}
		}

		/// <summary>
		/// BeginUpdate and EndUpdate must be paired; the batch edits below wrap their node changes
		/// between them to hold off repainting.
		/// </summary>
		protected void BeginUpdate()
		{
			treeView.BeginUpdate();
		}
		protected void EndUpdate()
		{
			treeView.EndUpdate();
		}

		/// <summary>
		/// The point is taken in the tree view's client coordinates.
		/// </summary>
		protected System.Windows.Forms.TreeNode GetNodeAt( System.Drawing.Point aPoint )
		{
			return treeView.GetNodeAt( aPoint );
		}

		#endregion

		#region User Interface
		
		/// <summary>
		/// Each selection change rebuilds the property grid for the node's Tag, then SetGridCaption
		/// receives the same node.
		/// </summary>
		void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			SetPropertyGridObject( SelectedNode );
			SetGridCaption( SelectedNode );
		}

		#endregion

		#region NodeTree Functions

		/// <summary>
		/// Rebuilds the whole tree from report and selects the node whose Tag is the same object as
		/// aSelObj. Any exception is caught and its message added to errors, so a failed rebuild is
		/// recorded rather than thrown.
		/// </summary>
		public void RescanTree( object aSelObj )
		{
			try
			{
				errors.Clear();
				Cursor wc = this.Cursor;
				this.Cursor = Cursors.WaitCursor; 
				BeginUpdate();
				Nodes.Clear();
				// The root starts out showing alfaReport.Name, and BuildReportNode then sets its
				// text from report.Name, which OnLoad set to the same value.
				reportRoot = Nodes.Add( this.alfaReport.Name );
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";
				BuildReportNode( reportRoot, report, aSelObj );
				EndUpdate();
				this.Cursor = wc;
				reportRoot.Expand();
				// When no node matched aSelObj, the root is selected so the grid shows the report.
				if ( SelectedNode == null ) SelectedNode = reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch( Exception e )
			{
				errors.Add( e.Message );
			}
			finally
			{
				// The finally block resets the cursor to Default, not to the cursor saved in wc.
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Sets a node's Tag, text and image key from the definition object it stands for. The
		/// report and the groups use Name as the text, while rules and queries use ToString. An
		/// object of none of the listed types leaves the node unchanged. The image keys must match
		/// the names given in InitializeComponent.
		/// </summary>
		void SetNodeProperties( TreeNode aNode, object aSemObj )
		{
			if ( aSemObj is ITPlanSolution.MatrixDiagramReportDef )
			{
				ITPlanSolution.MatrixDiagramReportDef matrixReport = (ITPlanSolution.MatrixDiagramReportDef)aSemObj;
				aNode.Tag = matrixReport;
				aNode.Text = matrixReport.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}
			else if ( aSemObj is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
			{
				ITPlanSolution.CustomMatrixReportDef.SqlGroup sqlGroup = (ITPlanSolution.CustomMatrixReportDef.SqlGroup)aSemObj;
				aNode.Tag = sqlGroup;
				aNode.Text = sqlGroup.Name;
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}
			else if ( aSemObj is ITPlanSolution.ReportColorRule )
			{
				ITPlanSolution.ReportColorRule colorRule = (ITPlanSolution.ReportColorRule)aSemObj;
				aNode.Tag = colorRule;
				aNode.Text = colorRule.ToString();
				aNode.ImageKey = "ColorRule";
				aNode.SelectedImageKey = "ColorRule";
			}
			else if ( aSemObj is ITPlanSolution.ReportConnectionRule )
			{
				ITPlanSolution.ReportConnectionRule connectionRule = (ITPlanSolution.ReportConnectionRule)aSemObj;
				aNode.Tag = connectionRule;
				aNode.Text = connectionRule.ToString();
				aNode.ImageKey = "ConnectionRule";
				aNode.SelectedImageKey = "ConnectionRule";
			}
			else if ( aSemObj is ITPlanSolution.ReportIndicatorRule )
			{
				ITPlanSolution.ReportIndicatorRule reportInd = (ITPlanSolution.ReportIndicatorRule)aSemObj;
				aNode.Tag = reportInd;
				aNode.Text = reportInd.ToString();
				aNode.ImageKey = "IndicatorRule";
				aNode.SelectedImageKey = "IndicatorRule";
			}
			else if ( aSemObj is ITPlanSolution.ReportSizeRule )
			{
				ITPlanSolution.ReportSizeRule reportSize = (ITPlanSolution.ReportSizeRule)aSemObj;
				aNode.Tag = reportSize;
				aNode.Text = reportSize.ToString();
				aNode.ImageKey = "SizeRule";
				aNode.SelectedImageKey = "SizeRule";
			}
			else if ( aSemObj is ReportQueryDef )
			{
				ReportQueryDef reportQuery = (ReportQueryDef)aSemObj;
				aNode.Tag = reportQuery;
				aNode.Text = reportQuery.ToString();
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
			}
		}

		/// <summary>
		/// Clears the node and adds its children in a fixed order: the Rows, Columns and Cells
		/// groups, then the color, indicator and connection rules. Each group is a new SqlGroup
		/// built around the report's matching query list on every rebuild.
		/// </summary>
		private void BuildReportNode( TreeNode aNode, ITPlanSolution.MatrixDiagramReportDef anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode,anObj);

			ITPlanSolution.CustomMatrixReportDef.SqlGroup customGroup = null;

			customGroup = new ITPlanSolution.CustomMatrixReportDef.SqlGroup( "Rows", ITPlanSolution.SolTr.Translate("Rows"), anObj.RowQueries );
			CreateSqlGroupNode( aNode, customGroup, aSelObj );

			customGroup = new ITPlanSolution.CustomMatrixReportDef.SqlGroup( "Columns", ITPlanSolution.SolTr.Translate("Columns"), anObj.ColumnQueries ); 
			CreateSqlGroupNode( aNode, customGroup, aSelObj );

			customGroup = new ITPlanSolution.CustomMatrixReportDef.SqlGroup( "Cells", ITPlanSolution.SolTr.Translate("Cells"), anObj.CellQueries );
			CreateSqlGroupNode( aNode, customGroup, aSelObj );

			// Rule nodes are placed by GetInsertPosition, which keeps the groups first and each
			// kind of rule together in its own block.
			for ( int i = 0 ; i < anObj.ColorRules.Count ; i++ )
			{
				ITPlanSolution.ReportColorRule colorRule = (ITPlanSolution.ReportColorRule)anObj.ColorRules[i];
				CreateColorRuleNode( aNode, colorRule, aSelObj );
			}

			for ( int i = 0 ; i < anObj.IndicatorRules.Count ; i++ )
			{
				ITPlanSolution.ReportIndicatorRule indRule = (ITPlanSolution.ReportIndicatorRule)anObj.IndicatorRules[i];
				CreateIndicatorRuleNode( aNode, indRule, aSelObj );
			}

			for ( int i = 0 ; i < anObj.ConnectionRules.Count ; i++ )
			{
				ITPlanSolution.ReportConnectionRule connectionRule = (ITPlanSolution.ReportConnectionRule)anObj.ConnectionRules[i];
				CreateConnectionRuleNode( aNode, connectionRule, aSelObj );
			}
		}

		/// <summary>
		/// Scans from the last child and returns the index just after the last group or color rule,
		/// or 0 when there is none. With children Rows, Columns, Cells, C1, I1, N1, C1 is found at
		/// index 3, so this returns 4 and a new color rule goes before I1.
		/// </summary>
		int GetInsertPosition( TreeNode aParentNode, ITPlanSolution.ReportColorRule anObj )
		{
			int result = 0;
			for ( int i = aParentNode.Nodes.Count-1 ; i >= 0 ; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				if ( node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup || 
					 node.Tag is ITPlanSolution.ReportColorRule )
				{
					result = i + 1;
					break;
				}
			}
			return result; 
		}

		/// <summary>
		/// Group and all rule nodes count here. With children Rows,Columns,Cells,C1,I1
		/// and no connection rule yet, this returns 5, so the node lands after I1.
		/// </summary>
		int GetInsertPosition( TreeNode aParentNode, ITPlanSolution.ReportConnectionRule anObj )
		{
			int result = 0;
			for ( int i = aParentNode.Nodes.Count-1 ; i >= 0 ; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				if ( node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup || 
					 node.Tag is ITPlanSolution.ReportColorRule ||
					 node.Tag is ITPlanSolution.ReportIndicatorRule ||
					 node.Tag is ITPlanSolution.ReportConnectionRule )
				{
					result = i + 1;
					break;
				}
			}
			return result; 
		}

		/// <summary>
		/// Groups, color rules and indicator rules count, but connection rules do not. With
		/// children Rows, Columns, Cells, C1, N1 this returns 4, so the new indicator rule lands
		/// before N1.
		/// </summary>
		int GetInsertPosition( TreeNode aParentNode, ITPlanSolution.ReportIndicatorRule anObj )
		{
			int result = 0;
			for ( int i = aParentNode.Nodes.Count-1 ; i >= 0 ; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				if ( node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup || 
					 node.Tag is ITPlanSolution.ReportColorRule ||
					 node.Tag is ITPlanSolution.ReportIndicatorRule)
				{
					result = i + 1;
					break;
				}
			}
			return result; 
		}

		/// <summary>
		/// Inside a group only query children count. With no queries it returns 0, and with three
		/// it returns 3, so the new query is appended at the end.
		/// </summary>
		int GetInsertPosition( TreeNode aParentNode, ReportQueryDef anObj )
		{
			int result = 0;
			for ( int i = aParentNode.Nodes.Count-1 ; i >= 0 ; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				if ( node.Tag is ReportQueryDef )
				{
					result = i + 1;
					break;
				}
			}
			return result; 
		}

		/// <summary>
		/// Groups are appended with Add rather than placed by GetInsertPosition. They come first
		/// only because BuildReportNode adds them before any rule. Because each group object is
		/// new, an aSelObj supplied by the caller cannot match it.
		/// </summary>
		private void CreateSqlGroupNode( TreeNode aParentNode, ITPlanSolution.CustomMatrixReportDef.SqlGroup anObj, object aSelObj )
		{
			TreeNode queriesNode = aParentNode.Nodes.Add( anObj.Name );
			if ( anObj == aSelObj ) SelectedNode = queriesNode;
			BuildSqlGroupNode( queriesNode, anObj, aSelObj );
		}

		void BuildSqlGroupNode( TreeNode aNode, ITPlanSolution.CustomMatrixReportDef.SqlGroup anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode,anObj);

			for ( int i = 0 ; i < anObj.Queries.Count ; i++ )
			{
				ReportQueryDef reportQuery = (ReportQueryDef)anObj.Queries[i];
				CreateQueryNode( aNode, reportQuery, aSelObj );
			}
		}

		/// <summary>
		/// Inserts the query after the group's last query and selects it when it is the same object
		/// as aSelObj. Callers that add a new query pass it twice so that the new node becomes
		/// selected.
		/// </summary>
		private void CreateQueryNode( TreeNode aParentNode, ReportQueryDef anObj, object aSelObj )
		{
			int insertAt = GetInsertPosition( aParentNode, anObj );
			TreeNode reportQueryNode = aParentNode.Nodes.Insert( insertAt, anObj.Name );
			if ( anObj == aSelObj ) SelectedNode = reportQueryNode;
			
			BuildQueryNode( reportQueryNode, anObj, aSelObj );
		}

		/// <summary>
		/// The parameter is an AlfaSearchEntry, and SetNodeProperties styles it only when it is a
		/// ReportQueryDef. Query nodes have no children.
		/// </summary>
		void BuildQueryNode( TreeNode aNode, AlfaSearchEntry anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode,anObj);
		}
		
		/// <summary>
		/// Same pattern as the color and indicator rules: the node is placed by GetInsertPosition
		/// and selected when it is aSelObj.
		/// </summary>
		private void CreateConnectionRuleNode( TreeNode aParentNode, ITPlanSolution.ReportConnectionRule anObj, object aSelObj )
		{
			int insertAt = GetInsertPosition( aParentNode, anObj );
			TreeNode colorNode = aParentNode.Nodes.Insert( insertAt, anObj.Name );
			if ( anObj == aSelObj ) SelectedNode = colorNode;
			
			BuildConnectionRuleNode( colorNode, anObj, aSelObj );
		}

		private void CreateColorRuleNode( TreeNode aParentNode, ITPlanSolution.ReportColorRule anObj, object aSelObj )
		{
			int insertAt = GetInsertPosition( aParentNode, anObj );
			TreeNode colorNode = aParentNode.Nodes.Insert( insertAt, anObj.Name );
			if ( anObj == aSelObj ) SelectedNode = colorNode;
			
			BuildColorRuleNode( colorNode, anObj, aSelObj );
		}

		void BuildColorRuleNode( TreeNode aNode, ITPlanSolution.ReportColorRule anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode,anObj);
		}

		private void CreateIndicatorRuleNode( TreeNode aParentNode, ITPlanSolution.ReportIndicatorRule anObj, object aSelObj )
		{
			int insertAt = GetInsertPosition( aParentNode, anObj );
			TreeNode indNode = aParentNode.Nodes.Insert( insertAt, anObj.Name );
			if ( anObj == aSelObj ) SelectedNode = indNode;
			
			BuildIndicatorRuleNode( indNode, anObj, aSelObj );
		}
		
		void BuildIndicatorRuleNode( TreeNode aNode, ITPlanSolution.ReportIndicatorRule anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode,anObj);
		}

		void BuildConnectionRuleNode( TreeNode aNode, ITPlanSolution.ReportConnectionRule anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode,anObj);
		}

		/// <summary>
		/// Walks from aNode up to the root and returns the first node whose Tag is of aType or a
		/// subclass of it, or null if none is found. Starting at a query under Rows, it checks the
		/// query, then the Rows group, then the root that holds the report.
		/// </summary>
		TreeNode GetCurrentTypeNode( TreeNode aNode, Type aType )
		{
			while ( aNode != null )
			{
				if ( aNode.Tag != null )
				{
					Type tagType = aNode.Tag.GetType();
					if ( tagType.Equals(aType) || tagType.IsSubclassOf(aType) ) return aNode;
				}
				if ( aNode.Parent == null ) return null;
				aNode = aNode.Parent;
			}
			return null;
		}

		TreeNode GetCurrentReportNode( TreeNode aNode )
		{
			return GetCurrentTypeNode( aNode, typeof(ITPlanSolution.MatrixDiagramReportDef) );
		}

		ITPlanSolution.MatrixDiagramReportDef GetCurrentReport( TreeNode aNode )
		{
			TreeNode refNode = GetCurrentTypeNode( aNode, typeof(ITPlanSolution.MatrixDiagramReportDef) );
			if ( refNode != null ) return (ITPlanSolution.MatrixDiagramReportDef)refNode.Tag;
			return null;
		}

		/// <summary>
		/// Returns true when aParentNode is any ancestor of aNode. If aParentNode is null, any
		/// non-null aNode also gives true, because the walk reaches the root, whose Parent is null.
		/// </summary>
		bool HasParent( TreeNode aNode, TreeNode aParentNode )
		{
			bool result = false;
			while ( aNode != null )
			{
				if ( aNode.Parent == aParentNode ) 
				{ 
					result = true; 
					break; 
				}
				aNode = aNode.Parent;
			}
			return result;
		}
		#endregion

		#region Handling Property Grid

		/// <summary>
		/// For a report, rule or query Tag, wraps the object in its matching descriptor and shows
		/// it in the grid. Groups and any other tags leave the grid empty. The report and color
		/// rule descriptors send both member and method changes to OnNodeChanged, the others only
		/// member changes. The indicator rule descriptor also receives evTypeHash.
		/// </summary>
		private void SetPropertyGridObject( TreeNode aNode )
		{
			captionLabel.Text = "";
			if ( propGrid == null ) return;
			if ( aNode == null ) return;

			// Clearing the grid first means a node with no matching descriptor shows an empty
			// grid, not the previously selected object.
			propGrid.SelectedObject = null;
			captionLabel.Text = aNode.Text;

			AlfaObjDescriptor aoDescriptor = null;
			if ( aNode.Tag is ITPlanSolution.MatrixDiagramReportDef )
			{
				ITPlanSolution.MatrixDiagramReportDef matrixReport = (ITPlanSolution.MatrixDiagramReportDef)aNode.Tag;
				aoDescriptor = new ITPlanSolution.MatrixDiagramReportDescriptor(propGrid,matrixReport);
				propGrid.SelectedObject = aoDescriptor;
				aoDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				aoDescriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if ( aNode.Tag is ITPlanSolution.ReportColorRule )
			{
				ITPlanSolution.ReportColorRule colorRule = (ITPlanSolution.ReportColorRule)aNode.Tag;
				aoDescriptor = new ITPlanSolution.ReportColorRuleDescriptor(propGrid,colorRule);
				propGrid.SelectedObject = aoDescriptor;
				aoDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				aoDescriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if ( aNode.Tag is ITPlanSolution.ReportIndicatorRule )
			{
				ITPlanSolution.ReportIndicatorRule reportInd = (ITPlanSolution.ReportIndicatorRule)aNode.Tag;
				aoDescriptor = new ITPlanSolution.ReportIndicatorRuleDescriptor(propGrid,reportInd,evTypeHash);
				propGrid.SelectedObject = aoDescriptor;
				aoDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if ( aNode.Tag is ITPlanSolution.ReportConnectionRule )
			{
				ITPlanSolution.ReportConnectionRule reportConnection = (ITPlanSolution.ReportConnectionRule)aNode.Tag;
				aoDescriptor = new ITPlanSolution.ReportConnectionRuleDescriptor(propGrid,reportConnection);
				propGrid.SelectedObject = aoDescriptor;
				aoDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if ( aNode.Tag is ReportQueryDef )
			{
				ReportQueryDef reportQuery = (ReportQueryDef)aNode.Tag;
				aoDescriptor = new ITPlanSolution.ReportQueryBaseDescriptor(propGrid,reportQuery);
				propGrid.SelectedObject = aoDescriptor;
				aoDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		/// <summary>
		/// Runs after the grid changes a property of the selected object. It calls ChangeTechInfo
		/// on objects that implement IIxviDexInfo. The node's text and icon are reset only when the
		/// changed property is named Name or ClassName, and the grid is then refreshed.
		/// </summary>
		public void OnNodeChanged( object sender, AlfaDEventArgs e )
		{
			System.Windows.Forms.TreeNode node = SelectedNode;
			if ( node == null ) return;
			object description = SelectedNode.Tag;
			if ( description is QuanoLix.IIxviDexInfo ) ((QuanoLix.IIxviDexInfo)description).TechInfo.ChangeTechInfo();
			ITPlanSolution.MatrixDiagramReportDef aReport = GetCurrentReport( node );

			if ( e.Property.Name == "Name" || e.Property.Name == "ClassName" )
			{
				BeginUpdate();
				SetNodeProperties( SelectedNode, node.Tag );
				EndUpdate();
			}
			propGrid.Refresh();
		}

		#endregion
		
		#region Mouse Events

		/// <summary>
		/// On a right-click, selects the node under the pointer and builds a new context menu for
		/// it. The report node gets the three add-rule entries, and a group gets Add New Query.
		/// Every node gets Copy and Paste. Cut and Delete are added only for nodes that are neither
		/// the report nor a group.
		/// </summary>
		void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( e.Button != System.Windows.Forms.MouseButtons.Right ) return;
			System.Windows.Forms.TreeNode node = GetNodeAt( new Point(e.X,e.Y) );
			if ( node == null ) return;

			// The node has to be selected first, because the menu handlers act on SelectedNode and
			// not on the clicked point.
			this.SelectedNode = node;
			currentContextMenu = new AlfaContextMenu();

			AlfaUniEntry uniEntry = null;
			if ( node.Tag is ITPlanSolution.MatrixDiagramReportDef )
			{
				uniEntry = new AlfaUniEntry( "addNewColorRule", ITPlanSolution.SolTr.Translate("Add New Color Rule"), null, false );
				uniEntry.Handler += new ActionHandler( CmAddNewColorRule );
				currentContextMenu.Entries.Add(uniEntry);
				uniEntry = new AlfaUniEntry( "addNewIndicatorRule", ITPlanSolution.SolTr.Translate("Add New Indicator Rule"), null, false );
				uniEntry.Handler += new ActionHandler( CmAddNewIndicatorRule );
				currentContextMenu.Entries.Add(uniEntry);
				uniEntry = new AlfaUniEntry( "addNewConnectionRule", ITPlanSolution.SolTr.Translate("Add New Connection Rule"), null, false );
				uniEntry.Handler += new ActionHandler( CmAddNewConnectionRule );
				currentContextMenu.Entries.Add(uniEntry);
				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}
			else if ( node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
			{
				uniEntry = new AlfaUniEntry( "addNewQuery", ITPlanSolution.SolTr.Translate("Add New Query"), null, false );
				uniEntry.Handler += new ActionHandler( CmAddNewQuery );
				currentContextMenu.Entries.Add(uniEntry);
				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}

			if ( !(node.Tag is ITPlanSolution.MatrixDiagramReportDef) && !(node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup)  )
			{
				uniEntry = AlfaMenuManager.CreateCutEntry();
				uniEntry.Handler += new ActionHandler( CmCut );
				uniEntry.Enabler += new ItemEnabler(CeCut);
				currentContextMenu.AddEntry(uniEntry);
			}

			uniEntry = AlfaMenuManager.CreateCopyEntry();
			uniEntry.Handler += new ActionHandler( CmCopy );
			uniEntry.Enabler += new ItemEnabler( CeCopy );
			currentContextMenu.AddEntry(uniEntry);

			uniEntry = AlfaMenuManager.CreatePasteEntry();
			uniEntry.Handler += new ActionHandler( CmPaste );
			uniEntry.Enabler += new ItemEnabler( CePaste );
			currentContextMenu.AddEntry(uniEntry);

			if ( !(node.Tag is ITPlanSolution.MatrixDiagramReportDef) && !(node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup)  )
			{
				uniEntry = AlfaMenuManager.CreateDeleteEntry();
				uniEntry.Handler += new ActionHandler( CmDelete );
				uniEntry.Enabler += new ItemEnabler( CeDelete );
				currentContextMenu.AddEntry(uniEntry);
			}

			currentContextMenu.Show( this, new System.Drawing.Point( e.X, e.Y ) );
		}
		#endregion

		#region Drag and Drop
		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Queries may be dragged as a copy or a move, while color and indicator rules can only be
		/// moved. Other tags, including the report, the groups and connection rules, start no drag.
		/// </summary>
		void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if ( e.Button == System.Windows.Forms.MouseButtons.Right ) return;
			System.Windows.Forms.TreeNode item = (System.Windows.Forms.TreeNode)e.Item;
			if ( item.Tag == null | item.Tag is string ) return;
			
			if ( item.Tag is ReportQueryDef )
			{
				SelectedNode = item;
				DoDragDrop(e.Item,DragDropEffects.Copy | DragDropEffects.Move );
			}
			else if ( item.Tag is ITPlanSolution.ReportColorRule  || item.Tag is ITPlanSolution.ReportIndicatorRule )
			{
				SelectedNode = item;
				DoDragDrop(e.Item,DragDropEffects.Move );
			}
		}

		/// <summary>
		/// Any drag entering the tree starts with Move; OnDragOver then narrows this down for each
		/// node.
		/// </summary>
		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = System.Windows.Forms.DragDropEffects.Move;
		}

		protected void OnDragLeave(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Works out the allowed effect again on every pointer move, starting from None. A query
		/// may be dropped on a group, or moved onto a sibling query in the same group. A color or
		/// indicator rule may only be moved onto a rule of the same kind.
		/// </summary>
		void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = System.Windows.Forms.DragDropEffects.None;
			Point pt = this.PointToClient(new Point(e.X,e.Y));
			System.Windows.Forms.TreeNode node = GetNodeAt( pt );
			if ( node == null ) return;

			// heightPos is the pointer's distance from the form's bottom edge. Below the middle,
			// the next visible node is scrolled into view, and above it the previous one, so the
			// tree scrolls while dragging.
			int heightPos = this.Height - pt.Y;
			if ( heightPos < this.Height/2 && heightPos > 0)
			{
				System.Windows.Forms.TreeNode treeNode = GetNodeAt( pt );
				if ( treeNode.NextVisibleNode != null ) treeNode.NextVisibleNode.EnsureVisible();
			}
			if ( heightPos > this.Height/2 && heightPos < this.Height )
			{
				System.Windows.Forms.TreeNode treeNode = GetNodeAt( pt );
				if ( treeNode.PrevVisibleNode != null ) treeNode.PrevVisibleNode.EnsureVisible();
			}

			if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				System.Windows.Forms.TreeNode draggedNode = (System.Windows.Forms.TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
				try
				{
					if ( draggedNode.Tag == null || draggedNode.Tag is string ) return; 
				}
				catch( Exception ex )
				{
					System.Console.WriteLine( ex.Message );
					return;
				}
				if ( draggedNode.Tag is ReportQueryDef )
				{
					if ( node.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
					{
						// Bit 8 of KeyState is the Ctrl key: holding it copies the query into the
						// group, otherwise the query is moved.
						e.Effect = (((e.KeyState & 8) > 0)?DragDropEffects.Copy:DragDropEffects.Move);
					}
					else if ( node.Tag is ReportQueryDef && draggedNode.Parent == node.Parent )
					{
						e.Effect = DragDropEffects.Move;
					}
				}
				else if ( draggedNode.Tag is ITPlanSolution.ReportColorRule )
				{
					if ( node.Tag is ITPlanSolution.ReportColorRule )
					{
						e.Effect = DragDropEffects.Move;
					}
				}
				else if ( draggedNode.Tag is ITPlanSolution.ReportIndicatorRule )
				{
					if ( node.Tag is ITPlanSolution.ReportIndicatorRule )
					{
						e.Effect = DragDropEffects.Move;
					}
				}
			}
		}

		/// <summary>
		/// Sends the drop to the routine for the dragged node's Tag type. Those routines test the
		/// effect that OnDragOver chose.
		/// </summary>
		void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				Point pt = this.PointToClient(new Point(e.X,e.Y));
				System.Windows.Forms.TreeNode node = GetNodeAt( pt );
				if ( node == null ) return; 

				System.Windows.Forms.TreeNode draggedNode = (System.Windows.Forms.TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
				if ( draggedNode == null ) return; // Shouldn't happen but is a necessary check.
				if ( node == null || node.Tag == null ) return;

				if ( draggedNode.Tag is ReportQueryDef )
				{
					DropQueryNode( draggedNode, node, e );
				}
				else if ( draggedNode.Tag is ITPlanSolution.ReportColorRule )
				{
					DropColorRuleNode( draggedNode, node, e );
				}
				else if ( draggedNode.Tag is ITPlanSolution.ReportIndicatorRule )
				{
					DropIndicatorRuleNode( draggedNode, node, e );
				}
				if ( draggedNode.Tag is ITPlanSolution.ReportConnectionRule )
				{
					DropConnectionRuleNode( draggedNode, node, e );
				}
			}
		}

		/// <summary>
		/// Moves a color rule to the place of the sibling it was dropped on, in both the report's
		/// ColorRules and the tree. Dropping C of A, B, C onto A removes index 2 and inserts at 0,
		/// giving C, A, B. Dropping A onto C gives B, C, A. The target's tree index is read before
		/// the source is removed, so in a downward drag the rule lands after the target, matching
		/// the list.
		/// </summary>
		void DropColorRuleNode( System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if ( aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent ) return;

			ITPlanSolution.ReportColorRule reportSrcColor = (ITPlanSolution.ReportColorRule)aSrcNode.Tag;
			ITPlanSolution.ReportColorRule reportDestColor = (ITPlanSolution.ReportColorRule)aDestNode.Tag;
			ITPlanSolution.MatrixDiagramReportDef aReport = GetCurrentReport(aDestNode);

			if ( e.Effect == System.Windows.Forms.DragDropEffects.Move )
			{
				int srcIndex = aReport.ColorRules.IndexOfObject(reportSrcColor);
				int destIndex = aReport.ColorRules.IndexOfObject(reportDestColor);
				if ( srcIndex != -1 && destIndex != -1 )
				{
					aReport.ColorRules.RemoveAt(srcIndex);
					aReport.ColorRules.Insert( destIndex, reportSrcColor );

					BeginUpdate();
					System.Windows.Forms.TreeNode colorRuleNode = aDestNode;
					int colorRuleIndex = colorRuleNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(colorRuleIndex, aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
				}
			}
		}

		/// <summary>
		/// Reorders indicator rules in the same way as DropColorRuleNode, using IndicatorRules.
		/// </summary>
		void DropIndicatorRuleNode( System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if ( aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent ) return;

			ITPlanSolution.ReportIndicatorRule reportSrcInd = (ITPlanSolution.ReportIndicatorRule)aSrcNode.Tag;
			ITPlanSolution.ReportIndicatorRule reportDestInd = (ITPlanSolution.ReportIndicatorRule)aDestNode.Tag;
			ITPlanSolution.MatrixDiagramReportDef aReport = GetCurrentReport(aDestNode);

			if ( e.Effect == System.Windows.Forms.DragDropEffects.Move )
			{
				int srcIndex = aReport.IndicatorRules.IndexOfObject(reportSrcInd);
				int destIndex = aReport.IndicatorRules.IndexOfObject(reportDestInd);
				if ( srcIndex != -1 && destIndex != -1 )
				{
					aReport.IndicatorRules.RemoveAt(srcIndex);
					aReport.IndicatorRules.Insert( destIndex, reportSrcInd );

					BeginUpdate();
					System.Windows.Forms.TreeNode indRuleNode = aDestNode;
					int indRuleIndex = indRuleNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(indRuleIndex, aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
				}
			}
		}

		/// <summary>
		/// Reorders connection rules in the same way as DropColorRuleNode, using ConnectionRules.
		/// </summary>
		void DropConnectionRuleNode( System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if ( aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent ) return;

			ITPlanSolution.ReportConnectionRule reportSrcConn = (ITPlanSolution.ReportConnectionRule)aSrcNode.Tag;
			ITPlanSolution.ReportConnectionRule reportDestConn = (ITPlanSolution.ReportConnectionRule)aDestNode.Tag;
			ITPlanSolution.MatrixDiagramReportDef aReport = GetCurrentReport(aDestNode);

			if ( e.Effect == System.Windows.Forms.DragDropEffects.Move )
			{
				int srcIndex = aReport.ConnectionRules.IndexOfObject(reportSrcConn);
				int destIndex = aReport.ConnectionRules.IndexOfObject(reportDestConn);
				if ( srcIndex != -1 && destIndex != -1 )
				{
					aReport.ConnectionRules.RemoveAt(srcIndex);
					aReport.ConnectionRules.Insert( destIndex, reportSrcConn );

					BeginUpdate();
					System.Windows.Forms.TreeNode indRuleNode = aDestNode;
					int indRuleIndex = indRuleNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(indRuleIndex, aSrcNode);
					SelectedNode = aSrcNode;
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
				}
			}
		}

		/// <summary>
		/// A Move onto a sibling query in the same group reorders it, in the same way as the rule
		/// drops. When the target is a group, a Move asks for confirmation, removes the query from
		/// its source group and adds it to the target. A Copy adds an XML clone under a name
		/// returned by the target group's GetUniqueName.
		/// </summary>
		void DropQueryNode( System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if ( aSrcNode == aDestNode ) return;
		
			ReportQueryDef reportSrcQuery = (ReportQueryDef)aSrcNode.Tag;
			ReportQueryDef reportDestQuery = null;
			// This branch returns in every case, so any effect other than Move onto a sibling
			// query does nothing.
			if ( aSrcNode.Parent == aDestNode.Parent && (aDestNode.Tag is ReportQueryDef) && (aSrcNode.Parent.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup) )
			{
				if ( e.Effect == System.Windows.Forms.DragDropEffects.Move )
				{
					ITPlanSolution.CustomMatrixReportDef.SqlGroup destGroup = (ITPlanSolution.CustomMatrixReportDef.SqlGroup)aSrcNode.Parent.Tag;
					reportDestQuery = (ReportQueryDef)aDestNode.Tag;
					int srcIndex = destGroup.Queries.IndexOfObject(reportSrcQuery);
					int destIndex = destGroup.Queries.IndexOfObject(reportDestQuery);
					if ( srcIndex != -1 && destIndex != -1 )
					{
						destGroup.Queries.RemoveAt(srcIndex);
						destGroup.Queries.Insert( destIndex, reportSrcQuery );

						BeginUpdate();
						System.Windows.Forms.TreeNode queryNode = aDestNode;
						int queryIndex = queryNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert(queryIndex, aSrcNode);
						SelectedNode = aSrcNode;
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
					}
				}
				return;
			}

			if ( e.Effect == System.Windows.Forms.DragDropEffects.Move )
			{
				// Dropping a query back onto its own group does nothing.
				if ( (aDestNode.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup) && aDestNode == aSrcNode.Parent ) return; 
				if ( !AlfaGui.ShowInfoYesNo( String.Format(ITPlanSolution.SolTr.Translate("Are you sure that you want to move query '{0}' to '{1}'?"),aSrcNode.Text, aDestNode.Text),"Designer") ) return;
				reportDestQuery = reportSrcQuery;
				if ( aSrcNode.Parent.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
				{
					((ITPlanSolution.CustomMatrixReportDef.SqlGroup)aSrcNode.Parent.Tag).Queries.Remove( reportSrcQuery );
				}
			}
			else
			{
				reportDestQuery = new ReportQueryDef();
				// Copying through XML under the element name Query creates a separate object, so
				// later edits to the copy do not reach the source.
				XmlSerializableUtils.Copy( reportSrcQuery, "Query", reportDestQuery );
				if ( aDestNode.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
				{
					reportDestQuery.Name = ((ITPlanSolution.CustomMatrixReportDef.SqlGroup)aDestNode.Tag).Queries.GetUniqueName(reportDestQuery.Name);
				}
			}

			if ( aDestNode.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
			{
				((ITPlanSolution.CustomMatrixReportDef.SqlGroup)aDestNode.Tag).Queries.Add( reportDestQuery ); 
			}

			BeginUpdate();
			if ( e.Effect == System.Windows.Forms.DragDropEffects.Move )
			{
				aSrcNode.Remove();
				// The moved node keeps its Tag and is appended last, matching where Queries.Add
				// placed the object.
				aDestNode.Nodes.Add(aSrcNode);
			}
			else
			{
				// The clone is also passed as aSelObj, so its new node becomes selected.
				CreateQueryNode( aDestNode, reportDestQuery, reportDestQuery );
			}
			aDestNode.Expand();
			EndUpdate();
			SetPropertyGridObject(SelectedNode);
		}

		#endregion
		
		#region Popup
		
		/// <summary>
		/// The delete step still asks for confirmation, so declining leaves the copied text on the
		/// clipboard and the item in the tree.
		/// </summary>
		void CmCut( AlfaUniEntry anEntry )
		{
			CmCopy( anEntry );
			CmDelete( anEntry );
		}

		/// <summary>
		/// Cut is enabled under the same rule as Delete, which in turn uses Copy's rule.
		/// </summary>
		void CeCut( AlfaUniEntry entry )
		{
			CeDelete( entry );
		}

		/// <summary>
		/// Serializes the selected node's Tag into a UTF-8 XML document with a DefFragment root and
		/// puts the text on the clipboard. A Tag that is not IAlfaXmlSerializable gives an empty
		/// DefFragment. Errors while writing show a warning.
		/// </summary>
		void CmCopy( AlfaUniEntry anEntry )
		{
			string text = "";
			AlfaXmlWriter writer = null;
			StreamReader reader = null;

			try
			{
				TreeNode currNode = SelectedNode;
				if ( currNode == null ) return;

				MemoryStream docStream = new MemoryStream();
				writer = new AlfaXmlWriter( docStream, System.Text.Encoding.UTF8 );

				writer.WriteStartDocument();
				writer.WriteStartElement("DefFragment");

				if ( currNode.Tag is IAlfaXmlSerializable ) ((IAlfaXmlSerializable)currNode.Tag).WriteXml(writer);
				
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
				// The stream is rewound after flushing so the reader starts at the first written
				// byte.
				docStream.Position = 0;
				
				reader = new StreamReader(docStream, System.Text.Encoding.UTF8);
				text = reader.ReadToEnd();
			}
			catch( Exception ex )
			{
				AlfaGui.ShowWarning( ex.Message );
			}
			finally
			{
				if ( writer != null ) writer.Close();
				if ( reader != null ) reader.Close();
			}

			try
			{
				// With true as the second argument, the data stays on the clipboard after the
				// application exits.
				System.Windows.Forms.Clipboard.SetDataObject( text, true );
			}
			catch( Exception e )
			{
				AlfaGui.ShowWarning( e.Message );
			}
		}

		/// <summary>
		/// Copy is enabled only when the selected node's Tag implements IAlfaXmlSerializable.
		/// </summary>
		void CeCopy( AlfaUniEntry entry )
		{
			bool enabled = false;
			TreeNode currNode = SelectedNode;
			if ( currNode != null && currNode.Tag != null && currNode.Tag is IAlfaXmlSerializable ) 
			{
				enabled = true;
			}
			entry.Enabled = enabled;
		}

		/// <summary>
		/// Paste is enabled when a node is selected and the clipboard holds text; whether that text
		/// can be parsed is checked only when pasting. Clipboard errors leave the entry disabled.
		/// </summary>
		void CePaste( AlfaUniEntry entry )
		{
			bool enabled = false;
			if ( SelectedNode != null )
			{
				try
				{
					if ( System.Windows.Forms.Clipboard.GetDataObject().GetDataPresent(System.Windows.Forms.DataFormats.Text) )
					{
						enabled = true;
					}
				}
				catch
				{
				}
			}
			entry.Enabled = enabled;
		}

		/// <summary>
		/// Reads the clipboard as XML, trying Unicode text before plain text, and passes the reader
		/// to the paste routine for the selected node's kind. Each routine takes the first element
		/// it accepts and returns after one insertion or replacement.
		/// </summary>
		void CmPaste( AlfaUniEntry anEntry )
		{
			XmlTextReader reader = null;
			try
			{
				TreeNode currNode = SelectedNode;
				if ( currNode == null ) return;

				System.Windows.Forms.IDataObject dataObj = System.Windows.Forms.Clipboard.GetDataObject();
				if ( dataObj.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText) )
				{
					reader = new XmlTextReader( new StringReader((String)dataObj.GetData(System.Windows.Forms.DataFormats.UnicodeText)));
				}
				else if ( dataObj.GetDataPresent(System.Windows.Forms.DataFormats.Text) )
				{
					reader = new XmlTextReader( new StringReader((String)dataObj.GetData(System.Windows.Forms.DataFormats.Text)));
				}
				else
				{
					return;
				}
				// A null XmlResolver keeps the reader from resolving external resources referenced
				// in the clipboard text.
				reader.XmlResolver = null;

				if ( currNode.Tag is ITPlanSolution.MatrixDiagramReportDef )
				{
					PasteInReport( reader, currNode );
				}
				if ( currNode.Tag is ITPlanSolution.ReportColorRule )
				{
					PasteInColorRule( reader, currNode );
				}
				if ( currNode.Tag is ITPlanSolution.ReportIndicatorRule )
				{
					PasteInIndicatorRule( reader, currNode );
				}
				if ( currNode.Tag is ITPlanSolution.ReportConnectionRule )
				{
					PasteInConnectionRule( reader, currNode );
				}
				if ( currNode.Tag is ReportQueryDef )
				{
					PasteInReportQuery( reader, currNode );
				}
				if ( currNode.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
				{
					PasteInQueriesGroup( reader, currNode );
				}
			}
			catch( Exception ex )
			{
				AlfaGui.ShowWarning( ex.Message );
			}
			finally
			{
				if ( reader != null ) reader.Close();
			}

		}
		
		/// <summary>
		/// On the report node, the first element the reader recognises decides what happens.
		/// MatrixReportDef replaces the whole report after confirmation and keeps the old name.
		/// ColorRule, IndicatorRule or ConnectionRule adds a new rule to its list. Other elements
		/// are skipped, and a warning is shown if none is found.
		/// </summary>
		void PasteInReport( XmlReader reader, TreeNode aNode )
		{
			ITPlanSolution.MatrixDiagramReportDef report = (ITPlanSolution.MatrixDiagramReportDef)aNode.Tag;
			while( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element )
				{
					if ( reader.Name == "MatrixReportDef" )
					{
						// Declining returns without showing the warning.
						if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the report?")) ) return;
						ITPlanSolution.MatrixDiagramReportDef newReport = new ITPlanSolution.MatrixDiagramReportDef(ms);
						newReport.ReadXml( reader );
						newReport.Name = report.Name;
						// A local variable named report hides the field, so this. is needed;
						// OnClosing then saves the pasted report. The existing root node is
						// rebuilt in place on the new object.
						this.report = newReport;
						BeginUpdate();
						BuildReportNode( aNode, newReport, newReport );
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if ( reader.Name == "ColorRule" )
					{
						ITPlanSolution.ReportColorRule newColorRule = new ITPlanSolution.ReportColorRule();
						newColorRule.ReadXml( reader );
						newColorRule.Name = report.ColorRules.GetUniqueName(newColorRule.Name);
						report.ColorRules.Add( newColorRule );
						BeginUpdate();
						// CreateColorRuleNode selects the new node, so the grid then shows the
						// pasted rule.
						CreateColorRuleNode( aNode, newColorRule, newColorRule );
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if ( reader.Name == "IndicatorRule" )
					{
						ITPlanSolution.ReportIndicatorRule newIndRule = new ITPlanSolution.ReportIndicatorRule();
						newIndRule.ReadXml( reader );
						newIndRule.Name = report.IndicatorRules.GetUniqueName(newIndRule.Name);
						report.IndicatorRules.Add( newIndRule );
						BeginUpdate();
						CreateIndicatorRuleNode( aNode, newIndRule, newIndRule );
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if ( reader.Name == "ConnectionRule" )
					{
						ITPlanSolution.ReportConnectionRule newConnRule = new ITPlanSolution.ReportConnectionRule();
						newConnRule.ReadXml( reader );
						newConnRule.Name = report.ConnectionRules.GetUniqueName(newConnRule.Name);
						report.ConnectionRules.Add( newConnRule );
						BeginUpdate();
						CreateConnectionRuleNode( aNode, newConnRule, newConnRule );
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}
			AlfaGui.ShowWarning(Tr.Translate( "Clipboard does not contain a valid definition." ));
		}

		/// <summary>
		/// Adds the first Query element found as a new query at the end of the group. No
		/// confirmation is asked, since nothing is replaced.
		/// </summary>
		void PasteInQueriesGroup( XmlReader reader, TreeNode aNode )
		{
			ITPlanSolution.MatrixDiagramReportDef report = GetCurrentReport(aNode);
			ITPlanSolution.CustomMatrixReportDef.SqlGroup queryGroup = (ITPlanSolution.CustomMatrixReportDef.SqlGroup)aNode.Tag;
			while( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					ReportQueryDef newReportQuery = new ReportQueryDef();
					newReportQuery.ReadXml( reader );
					newReportQuery.Name = queryGroup.Queries.GetUniqueName(newReportQuery.Name);

					queryGroup.Queries.Add( newReportQuery );
					BeginUpdate();
					CreateQueryNode( aNode, newReportQuery, newReportQuery );
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate( "Clipboard does not contain a valid definition." ));
		}

		/// <summary>
		/// Replaces the selected rule in place. The pasted rule takes the old rule's name and list
		/// index, and the node is rebuilt on the new object so that its Tag points to it.
		/// </summary>
		void PasteInColorRule( XmlReader reader, TreeNode aNode )
		{
			ITPlanSolution.MatrixDiagramReportDef report = GetCurrentReport(aNode);
			ITPlanSolution.ReportColorRule colorRule = (ITPlanSolution.ReportColorRule)aNode.Tag;
			while( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "ColorRule" )
				{
					if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace Color Rule content?")) ) return;
					ITPlanSolution.ReportColorRule newColorRule = new ITPlanSolution.ReportColorRule();
					newColorRule.ReadXml( reader );
					newColorRule.Name = colorRule.Name;

					int index = report.ColorRules.IndexOfObject(colorRule);
					report.ColorRules.RemoveAt(index);
					report.ColorRules.Insert(index,newColorRule);
					BeginUpdate();
					BuildColorRuleNode( aNode, newColorRule, newColorRule );
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate( "Clipboard does not contain a valid definition." ));
		}

		/// <summary>
		/// Replaces the selected indicator rule in place, in the same way as PasteInColorRule.
		/// </summary>
		void PasteInIndicatorRule( XmlReader reader, TreeNode aNode )
		{
			ITPlanSolution.MatrixDiagramReportDef report = GetCurrentReport(aNode);
			ITPlanSolution.ReportIndicatorRule indRule = (ITPlanSolution.ReportIndicatorRule)aNode.Tag;
			while( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "IndicatorRule" )
				{
					if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the indicator rule?")) ) return;
					ITPlanSolution.ReportIndicatorRule newIndRule = new ITPlanSolution.ReportIndicatorRule();
					newIndRule.ReadXml( reader );
					newIndRule.Name = indRule.Name;

					int index = report.IndicatorRules.IndexOfObject(indRule);
					report.IndicatorRules.RemoveAt(index);
					report.IndicatorRules.Insert(index,newIndRule);
					BeginUpdate();
					BuildIndicatorRuleNode( aNode, newIndRule, newIndRule );
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate( "Clipboard does not contain a valid definition." ));
		}

		/// <summary>
		/// Replaces the selected connection rule in place, in the same way as PasteInColorRule.
		/// </summary>
		void PasteInConnectionRule( XmlReader reader, TreeNode aNode )
		{
			ITPlanSolution.MatrixDiagramReportDef report = GetCurrentReport(aNode);
			ITPlanSolution.ReportConnectionRule connRule = (ITPlanSolution.ReportConnectionRule)aNode.Tag;
			while( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "ConnectionRule" )
				{
					if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the connection rule?")) ) return;
					ITPlanSolution.ReportConnectionRule newConnRule = new ITPlanSolution.ReportConnectionRule();
					newConnRule.ReadXml( reader );
					newConnRule.Name = connRule.Name;

					int index = report.ConnectionRules.IndexOfObject(connRule);
					report.ConnectionRules.RemoveAt(index);
					report.ConnectionRules.Insert(index,newConnRule);
					BeginUpdate();
					BuildConnectionRuleNode( aNode, newConnRule, newConnRule );
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate( "Clipboard does not contain a valid definition." ));
		}

		/// <summary>
		/// The owning group is the parent node's Tag, since query nodes built here sit directly
		/// under a group.
		/// </summary>
		void PasteInReportQuery( XmlReader reader, TreeNode aNode )
		{
			ITPlanSolution.MatrixDiagramReportDef report = GetCurrentReport(aNode);
			ITPlanSolution.CustomMatrixReportDef.SqlGroup querieGroup = (ITPlanSolution.CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag;
			ReportQueryDef reportQuery = (ReportQueryDef)aNode.Tag;
			while( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "Query" )
				{
					if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the report query?")) ) return;
					ReportQueryDef newReportQuery = new ReportQueryDef();
					newReportQuery.ReadXml( reader );
					newReportQuery.Name = reportQuery.Name;

					int index = querieGroup.Queries.IndexOfObject(reportQuery);
					querieGroup.Queries.RemoveAt(index);
					querieGroup.Queries.Insert(index,newReportQuery);
					BeginUpdate();
					BuildQueryNode( aNode, newReportQuery, newReportQuery );
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate( "Clipboard does not contain a valid definition." ));
		}

		/// <summary>
		/// Removes the selected query or rule from its list after confirmation, then removes its
		/// node. Declining returns before DeleteOneNode, so the model and the tree stay in step.
		/// Report and group nodes match no branch, and the menu offers Delete only for other nodes.
		/// </summary>
		void CmDelete( AlfaUniEntry anEntry )
		{
			TreeNode currNode = SelectedNode;
			if ( currNode == null ) return;
			ITPlanSolution.MatrixDiagramReportDef report = GetCurrentReport(currNode);
			// A report node is needed above the selected node to reach the rule lists.
			if ( report == null ) return;
			if ( currNode.Tag is ReportQueryDef )
			{
				if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the query?")) ) return;
				ReportQueryDef reportQuery = (ReportQueryDef)currNode.Tag;

				if ( currNode.Parent.Tag is ITPlanSolution.CustomMatrixReportDef.SqlGroup )
				{
					((ITPlanSolution.CustomMatrixReportDef.SqlGroup)currNode.Parent.Tag).Queries.RemoveObject(reportQuery);
				}
			}
			if ( currNode.Tag is ITPlanSolution.ReportColorRule )
			{
				if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the color rule?")) ) return;
				ITPlanSolution.ReportColorRule colorRule = (ITPlanSolution.ReportColorRule)currNode.Tag;
				report.ColorRules.RemoveObject(colorRule);
			}
			if ( currNode.Tag is ITPlanSolution.ReportIndicatorRule )
			{
				if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the indicator rule?")) ) return;
				ITPlanSolution.ReportIndicatorRule indRule = (ITPlanSolution.ReportIndicatorRule)currNode.Tag;
				report.IndicatorRules.RemoveObject(indRule);
			}
			if ( currNode.Tag is ITPlanSolution.ReportConnectionRule )
			{
				if ( !AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the connection rule?")) ) return;
				ITPlanSolution.ReportConnectionRule connRule = (ITPlanSolution.ReportConnectionRule)currNode.Tag;
				report.ConnectionRules.RemoveObject(connRule);
			}
			DeleteOneNode(currNode);
		}
		
		void CeDelete( AlfaUniEntry entry )
		{
			CeCopy( entry );
		}

		/// <summary>
		/// Picks the next sibling, or the parent when the node is the last child, before calling
		/// Remove, because once removed the node no longer has a parent.
		/// </summary>
		void DeleteOneNode( TreeNode aNode )
		{
			BeginUpdate();
			System.Windows.Forms.TreeNode toSelectNode = aNode.NextNode;
			if ( toSelectNode == null ) toSelectNode = aNode.Parent;
			aNode.Remove();
			if ( toSelectNode != null ) 
			{
				SelectedNode = toSelectNode;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}

		/// <summary>
		/// Expects the report node to be selected, as the context menu ensures. For any other Tag
		/// the cast throws and the catch shows the error. The new rule is named through
		/// GetUniqueName from "Color Rule", and its node becomes selected.
		/// </summary>
		protected void CmAddNewColorRule( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null ) return;
				ITPlanSolution.MatrixDiagramReportDef report = (ITPlanSolution.MatrixDiagramReportDef)SelectedNode.Tag;
				if ( report == null ) return;
				ITPlanSolution.ReportColorRule newColorRule = new ITPlanSolution.ReportColorRule();
				newColorRule.Name = report.ColorRules.GetUniqueName("Color Rule");
				report.ColorRules.Add( newColorRule );
				BeginUpdate();
				CreateColorRuleNode( SelectedNode, newColorRule, newColorRule );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch( Exception e )
			{
				AlfaGui.ShowError(e.Message); 
			}
		}

		/// <summary>
		/// Same pattern as CmAddNewColorRule, for connection rules.
		/// </summary>
		protected void CmAddNewConnectionRule( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null ) return;
				ITPlanSolution.MatrixDiagramReportDef report = (ITPlanSolution.MatrixDiagramReportDef)SelectedNode.Tag;
				if ( report == null ) return;
				ITPlanSolution.ReportConnectionRule newConnRule = new ITPlanSolution.ReportConnectionRule();
				newConnRule.Name = report.ConnectionRules.GetUniqueName("Connection Rule");
				report.ConnectionRules.Add( newConnRule );
				BeginUpdate();
				CreateConnectionRuleNode( SelectedNode, newConnRule, newConnRule );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch( Exception e )
			{
				AlfaGui.ShowError(e.Message); 
			}
		}

		/// <summary>
		/// Gives the new rule an IndicatorIndex one above the highest existing index. Existing
		/// indexes 0, 3 and 1 sort to 0, 1, 3, so the new rule gets 4. When there are no rules, the
		/// new rule keeps the index it was constructed with.
		/// </summary>
		protected void CmAddNewIndicatorRule( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null ) return;
				ITPlanSolution.MatrixDiagramReportDef report = (ITPlanSolution.MatrixDiagramReportDef)SelectedNode.Tag;
				if ( report == null ) return;
				ITPlanSolution.ReportIndicatorRule newIndRule = new ITPlanSolution.ReportIndicatorRule();
				newIndRule.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");
				if ( report.IndicatorRules.Count > 0 )
				{
					List<ITPlanSolution.ReportIndicatorRule> indList = new List<ITPlanSolution.ReportIndicatorRule>();
					indList.AddRange(report.IndicatorRules.Cast<ITPlanSolution.ReportIndicatorRule>());
					indList.Sort((x,y)=>{return x.IndicatorIndex.CompareTo(y.IndicatorIndex);});
					newIndRule.IndicatorIndex = indList[indList.Count-1].IndicatorIndex + 1;
				}
				report.IndicatorRules.Add( newIndRule );
				BeginUpdate();
				CreateIndicatorRuleNode( SelectedNode, newIndRule, newIndRule );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch( Exception e )
			{
				AlfaGui.ShowError(e.Message); 
			}
		}

		/// <summary>
		/// Expects a group node to be selected; the new query is appended to that group and
		/// selected.
		/// </summary>
		protected void CmAddNewQuery( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null || SelectedNode.Tag == null ) return;
				ITPlanSolution.CustomMatrixReportDef.SqlGroup queriesGroup = (ITPlanSolution.CustomMatrixReportDef.SqlGroup)SelectedNode.Tag;
				ReportQueryDef reportQuery = new ReportQueryDef();
				reportQuery.Name = queriesGroup.Queries.GetUniqueName("Query");
				queriesGroup.Queries.Add( reportQuery );
				BeginUpdate();
				CreateQueryNode( SelectedNode, reportQuery, reportQuery );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch( Exception e )
			{
				AlfaGui.ShowError(e.Message); 
			}
		}
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container owns imageList, so disposing it frees the images as well.
			if( disposing && components != null )
				components.Dispose();
			
			base.Dispose( disposing );
		}		
		
		/// <summary>
		/// Lays out the tree on the left of a split container, the caption and property grid on the
		/// right, and the OK and Cancel buttons at the bottom. The buttons' DialogResult values
		/// close the form and are what OnClosing and Start test. The image key names set here are
		/// the ones SetNodeProperties uses.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixMapReportDesigner));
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
			// MatrixMapReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MatrixMapReportDesigner";
			this.Text = "Matrix Map Report Assistant";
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
