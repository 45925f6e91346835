/*
 * Runs a modal dialog that edits a dynamic lane report definition, with a tree on the left and a
 * property grid on the right. Start opens the dialog for a report that has a view. On load, the
 * form finds the first Presentation/Diagram control in that view, parses its XML into the report
 * field, and builds a tree whose root is the report and whose children are its indicator rules
 * followed by its queries. Selecting a node puts a descriptor for that node's type into the grid,
 * and the descriptor's change events update the node text. Context menu commands add, cut, copy,
 * paste and delete rules and queries, using XML text on the clipboard, while drag and drop
 * reorders sibling nodes. The edited definition is written back to the control's XML only when the
 * dialog closes with OK.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using PrideRen;
using QuanoLix;
using AlfaCore;
using BellaTra;
using ITPlanSolution;
using System.IO;
using System.Xml;

namespace ITPlanDesign
{
	/// <summary>
	/// Summary description for DynamicLaneReport_Designer.
	/// </summary>
	public class DynamicLaneReport_Designer : ReportDesignerBase
	{
		/// <summary>
		/// The definition being edited. OnLoad creates it from the diagram control's XML, pasting a
		/// whole report replaces it, and OnClosing serializes it on OK. It stays null when no
		/// diagram control is found.
		/// </summary>
		private ITPlanSolution.DynamicLaneReportDef report;

		/// <summary>
		/// Maps each IndicatorType row reference to an "EvaluationType/IndicatorType" key string.
		/// CreateIndicatorHash fills it.
		/// </summary>
		private Hashtable indTypeHash = new Hashtable();

		/// <summary>
		/// Maps each evaluation type name to an AlfaStrArray of the indicator type names under it.
		/// It is handed to ReportIndicatorRuleDescriptor whenever a rule node is selected.
		/// </summary>
		private Hashtable evTypeHash = new Hashtable();

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private System.Windows.Forms.Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private Panel rightPanel;
		private Panel objectCaptionPanel;
		private Label captionLabel;

		public DynamicLaneReport_Designer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// InitBase must come after InitializeComponent, because before that call propGrid and
			// captionLabel are still null.
			InitBase( propGrid, captionLabel );
		}

		/// <summary>
		/// Constructor used by Start; the base receives the model source and report that OnLoad and
		/// the commands read later.
		/// </summary>
		public DynamicLaneReport_Designer( AlfaModelSource aMS, AlfaReport aReport )
			: base( aMS, aReport )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitBase( propGrid, captionLabel );
		}

		/// <summary>
		/// Shows the designer modally and returns false only for a Cancel result. Closing the
		/// window with its close box also yields Cancel, while OK yields true.
		/// </summary>
		public static bool Start( Control aParent, AlfaModelSource ms, AlfaReport aReport )
		{
			// Only an empty View string stops the dialog here; a null View does not equal "" and
			// passes this check.
			if ( aReport.View == "" )
			{
				throw new AlfaSolutionException( SolTr.Translate( "You must first create a view for the report." ) ); 
			}
			DynamicLaneReport_Designer d = new DynamicLaneReport_Designer( ms, aReport );
			DialogResult r = d.ShowDialog( aParent );
			// The result is captured first, and the form is then disposed explicitly, because a
			// form shown with ShowDialog is not disposed when it closes.
			d.Dispose();
			if ( r == DialogResult.Cancel ) return false;
			return true;
		}

		private void OnLoad( object sender, System.EventArgs e )
		{
			// The hashes are filled before any node can be selected, since a rule node's
			// descriptor is built with evTypeHash.
			CreateIndicatorHash();
			AlfaViewDef viewDef = alfaReport.ViewDef;
			if ( viewDef == null )
			{
				// If the report has no view definition yet, a custom report view is created from
				// the model source.
				viewDef = alfaReport.CreateCustomReportView( ms );
			}
			AlfaControlDefArray allControls = viewDef.GetAllControls();
			// Only the first control with Type "Presentation" and SubType "Diagram" is used; any
			// later match is ignored.
			for ( int i = 0; i < allControls.Count; i++ )
			{
				AlfaControlDef ctrlDef = allControls[i];
				if ( ctrlDef.Type.Equals( "Presentation" ) && ctrlDef.SubType.Equals( "Diagram" ) )
				{
					controlDef = ctrlDef;
					break;
				}
			}
			// Without a diagram control the tree stays empty and OnClosing writes nothing back.
			if ( controlDef != null )
			{
				report = new DynamicLaneReportDef();
				report.ReadXml( controlDef.XmlDef );
				// The AlfaReport's name overrides any name read from the XML, so the root node
				// shows the report's own name.
				report.Name = alfaReport.Name;
				RescanTree( null );
			}
		}

		private void CreateIndicatorHash()
		{
			// The inner join returns only indicator types that have a matching evaluation type,
			// together with both names.
			AlfaSql sql = new AlfaSql( "IndicatorType", "EvaluationType.Name,IndicatorType.Name" );
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet ds = ms.GetDataSet( sql );
			int i1 = ds.GetColIndex( "EvaluationType.Name" );
			int i2 = ds.GetColIndex( "IndicatorType.Name" );
			for ( int i = 0; i < ds.Count; i++ )
			{
				AlfaReference refer = ds[i].Reference;
				string evName = ds[i].GetString( i1, false );
				string indName = ds[i].GetString( i2, false );
				// Example: evaluation "Risk" with indicator "High" gives the key "Risk/High" in
				// indTypeHash and adds "High" to the list in evTypeHash["Risk"].
				string key = evName + "/" + indName;
				indTypeHash[refer] = key;
				AlfaStrArray evStrArray = (AlfaStrArray)evTypeHash[evName];
				// The first row for an evaluation name creates and stores its list; later rows
				// with the same name append to that same list.
				if ( evStrArray == null )
				{
					evStrArray = new AlfaStrArray();
					evTypeHash[evName] = evStrArray;
				}
				evStrArray.Adjoin( indName );
			}
		}

		private void OnClosing( object sender, System.Windows.Forms.FormClosingEventArgs e )
		{
			// Edits are made on a DynamicLaneReportDef parsed from the XML, so a Cancel close
			// discards them by leaving controlDef.XmlDef unchanged.
			if ( DialogResult == DialogResult.OK && controlDef != null && report != null )
			{
				controlDef.XmlDef = QuanoLix.XmlSerializableUtils.WriteXml( report );
			}
		}

		#region Methods

		/// <summary>
		/// The members from here to GetNodeAt wrap the tree view, so the rest of the class reaches
		/// the tree only through them.
		/// </summary>
		public TreeNodeCollection Nodes
		{
			get { return treeView.Nodes; }
		}

		protected TreeNode SelectedNode
		{
			get { return treeView.SelectedNode; }
			set { treeView.SelectedNode = value; }
		}

		/// <summary>
		/// Suspends tree repainting; callers pair it with EndUpdate around batches of node changes.
		/// </summary>
		protected void BeginUpdate()
		{
			treeView.BeginUpdate();
		}

		protected void EndUpdate()
		{
			treeView.EndUpdate();
		}

		protected TreeNode GetNodeAt( System.Drawing.Point aPoint )
		{
			return treeView.GetNodeAt( aPoint );
		}

		private void OnAfterSelect( object sender, System.Windows.Forms.TreeViewEventArgs e )
		{
			// Each selection change, whether made by the user or by code, refreshes the grid
			// object and the caption for the new node.
			SetPropertyGridObject( SelectedNode );
			SetGridCaption( SelectedNode );
		}
	
		/// <summary>
		/// Rebuilds the whole tree from report. aSelObj is the model object whose new node should
		/// be selected, and null leaves the root selected. An exception is added to errors instead
		/// of being thrown.
		/// </summary>
		public void RescanTree( object aSelObj )
		{
			try
			{
				errors.Clear();
				Cursor Old = Cursor;
				Cursor = Cursors.WaitCursor;
				BeginUpdate();
				// Clearing the nodes drops the current selection, so SelectedNode afterwards is
				// either the node built for aSelObj or null.
				Nodes.Clear();

				reportRoot = Nodes.Add( alfaReport.Name );
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

				// BuildReportNode reapplies the root's tag, text and image through
				// SetNodeProperties, so the root text becomes report.Name.
				BuildReportNode( reportRoot, report, aSelObj );

				EndUpdate();
				Cursor = Old;

				reportRoot.Expand();
				// When no node matched aSelObj during the build, the root becomes the selection,
				// which also fills the grid through AfterSelect.
				if ( SelectedNode == null )
					SelectedNode = reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch ( Exception e )
			{
				errors.Add( e.Message );
			}
			finally
			{
				// This line also runs after the restore above, so the cursor always ends as
				// Default, including after an exception.
				Cursor = Cursors.Default;
			}
		}

		private void SetNodeProperties( TreeNode aNode, object aSemObj )
		{
			// Tag, text and image key are set for the three model types; an object of any other
			// type leaves the node unchanged. The image keys match the names given to imageList in
			// InitializeComponent.
			if ( aSemObj is DynamicLaneReportDef )
			{
				DynamicLaneReportDef obj = (DynamicLaneReportDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}
			else if ( aSemObj is ReportIndicatorRule )
			{
				ReportIndicatorRule obj = (ReportIndicatorRule)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "IndicatorRule";
				aNode.SelectedImageKey = "IndicatorRule";
			}
			else if ( aSemObj is ReportQueryDef )
			{
				ReportQueryDef obj = (ReportQueryDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
			}
		}

		private void BuildReportNode( TreeNode aNode, DynamicLaneReportDef anObj, object aSelObj )
		{
			// The children are rebuilt from the model lists: every indicator rule first, then
			// every query. The insert positions keep rules ahead of queries.
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
			for ( int i = 0; i < anObj.IndicatorRules.Count; i++ )
			{
				ReportIndicatorRule rule = (ReportIndicatorRule)anObj.IndicatorRules[i];
				CreateIndicatorRuleNode( aNode, rule, aSelObj );
			}
			for ( int i = 0; i < anObj.Queries.Count; i++ )
			{
				ReportQueryDef query = anObj.Queries[i];
				CreateQueryNode( aNode, query, aSelObj );
			}
		}

		/// <summary>
		/// Insert before queries or after the last indicator rule
		/// </summary>
		private int GetInsertPosition( TreeNode aParentNode, ReportIndicatorRule anObj )
		{
			// The scan runs from the last child back to the first rule node and returns the
			// position just after it, or 0 when there is no rule. Example: children [R1, R2, Q1]
			// give position 2, producing [R1, R2, Rnew, Q1].
			int pos = 0;
			for ( int i = aParentNode.Nodes.Count - 1; i >= 0; i-- )
			{
				TreeNode n = aParentNode.Nodes[i];
				if ( n.Tag is ReportIndicatorRule )
				{
					pos = i + 1;
					break;
				}
			}
			return pos;
		}
		
		/// <summary>
		/// Insert after rules or queries
		/// </summary>
		private int GetInsertPosition( TreeNode aParentNode, ReportQueryDef anObj )
		{
			// Returns the position after the last rule or query child, or 0 when there is neither.
			// Example: [R1, Q1] gives position 2, so the new query goes last.
			int pos = 0;
			for ( int i = aParentNode.Nodes.Count - 1; i >= 0; i-- )
			{
				TreeNode n = aParentNode.Nodes[i];
				if ( n.Tag is ReportIndicatorRule || n.Tag is ReportQueryDef )
				{
					pos = i + 1;
					break;
				}
			}
			return pos;
		}

		private void CreateQueryNode( TreeNode aParentNode, ReportQueryDef anObj, object aSelObj )
		{
			int pos = GetInsertPosition( aParentNode, anObj );
			TreeNode newNode = aParentNode.Nodes.Insert( pos, anObj.Name );
			// This is a reference comparison, since aSelObj is typed object. Only the very
			// instance passed in gets selected, so callers pass the new query itself to select it.
			if ( anObj == aSelObj )
			{
				SelectedNode = newNode;
			}
			BuildQueryNode( newNode, anObj, aSelObj );
		}

		private void BuildQueryNode( TreeNode aNode, AlfaSearchEntry anObj, object aSelObj )
		{
			// Query and rule nodes have no children, so rebuilding one only clears it and
			// reapplies its tag, ToString text and image.
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
		}

		private void CreateIndicatorRuleNode( TreeNode aParentNode, ReportIndicatorRule anObj, object aSelObj )
		{
			// Same placement and selection rule as CreateQueryNode, but the rule goes after the
			// last existing rule.
			int pos = GetInsertPosition( aParentNode, anObj );
			TreeNode newNode = aParentNode.Nodes.Insert( pos, anObj.Name );
			if ( anObj == aSelObj )
			{
				SelectedNode = newNode;
			}
			BuildIndicatorRuleNode( newNode, anObj, aSelObj );
		}

		private void BuildIndicatorRuleNode( TreeNode aNode, ReportIndicatorRule anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
		}

		private TreeNode GetCurrentTypeNode( TreeNode aNode, System.Type aType )
		{
			// Walks from aNode up through its parents and returns the first node whose tag is
			// aType or a subclass of it, or null past the root. Example: a query node's tag does
			// not match DynamicLaneReportDef, so its parent, the root, is returned.
			while ( true )
			{
				if ( aNode.Tag != null )
				{
					System.Type t = aNode.Tag.GetType();
					if ( t.Equals( aType ) || t.IsSubclassOf( aType ) )
					{
						return aNode;
					}
				}
				if ( aNode.Parent == null )
				{
					return null;
				}
				aNode = aNode.Parent;
			}
		}

		private TreeNode GetCurrentReportNode( TreeNode aNode )
		{
			return GetCurrentTypeNode( aNode, typeof( DynamicLaneReportDef ) );
		}

		private DynamicLaneReportDef GetCurrentReport( TreeNode aNode )
		{
			TreeNode n = GetCurrentTypeNode( aNode, typeof( DynamicLaneReportDef ) );
			if ( n != null ) return (DynamicLaneReportDef)n.Tag;
			return null;
		}

		private bool HasParent( TreeNode aNode, TreeNode aParentNode )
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

		private void SetPropertyGridObject( TreeNode aNode )
		{
			// The caption is cleared first, so it stays empty when there is no grid or no node.
			captionLabel.Text = "";
			if ( propGrid == null )
				return;
			if ( aNode == null )
				return;
			// The previous grid object is detached before a new descriptor is created; a tag of
			// any other type leaves the grid empty, with only the caption set.
			propGrid.SelectedObject = null;
			captionLabel.Text = aNode.Text;
			AlfaObjDescriptor objDescr = null;
			if ( aNode.Tag is DynamicLaneReportDef )
			{
				DynamicLaneReportDef obj = (DynamicLaneReportDef)aNode.Tag;
				objDescr = new CustomDynamicLaneReportDescriptor( propGrid, obj );
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent +=new PrideRen.AlfaObjDescrEventHandler( OnNodeChanged );
				// Only the report descriptor also forwards method changes to OnNodeChanged; the
				// rule and query descriptors forward member changes only.
				objDescr.OnMethodChangeEvent +=new PrideRen.AlfaObjDescrEventHandler( OnNodeChanged );
				return;
			}
			else if ( aNode.Tag is ReportIndicatorRule )
			{
				ReportIndicatorRule obj = (ReportIndicatorRule)aNode.Tag;
				objDescr = new ReportIndicatorRuleDescriptor( propGrid, obj, evTypeHash );
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent +=new PrideRen.AlfaObjDescrEventHandler( OnNodeChanged );
				return;
			}
			else if ( aNode.Tag is ReportQueryDef )
			{
				ReportQueryDef obj = (ReportQueryDef)aNode.Tag;
				objDescr = new ReportQueryBaseDescriptor( propGrid, obj );
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent +=new PrideRen.AlfaObjDescrEventHandler( OnNodeChanged );
			}
		}

		public void OnNodeChanged( object sender, AlfaDEventArgs e )
		{
			// Handles every change made through the grid. A tag implementing IIxviDexInfo gets
			// ChangeTechInfo on its TechInfo for each change.
			TreeNode activeNode = SelectedNode;

			if ( activeNode == null ) return;

			object obj = SelectedNode.Tag;
			if ( obj is IIxviDexInfo )
			{
				((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
			}

			DynamicLaneReportDef currReport = GetCurrentReport( activeNode );
			// Node text is derived from Name or ToString, so only changes to "Name" or "ClassName"
			// redraw the node. The grid is refreshed after every change.
			if ( e.Property.Name == "Name" || e.Property.Name == "ClassName" )
			{
				BeginUpdate();
				SetNodeProperties( SelectedNode, activeNode.Tag );
				EndUpdate();
			}
			propGrid.Refresh();
		}

		private void OnMouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Only a right click on a node opens the menu. That node is selected first, so every
			// handler and enabler below acts on it through SelectedNode.
			if ( e.Button != System.Windows.Forms.MouseButtons.Right )
			{
				return;
			}
			TreeNode n = GetNodeAt( new System.Drawing.Point( e.X, e.Y ) );
			if ( n == null )
			{
				return;
			}

			SelectedNode = n;

			currentContextMenu = new AlfaContextMenu();

			AlfaUniEntry entry;

			// The report root alone offers the two add commands and a separator, and it never
			// offers Cut or Delete. Copy and Paste appear on every node, and their enablers decide
			// when they are active.
			if ( n.Tag is DynamicLaneReportDef )
			{
				entry = new AlfaUniEntry( "addNewIndicatorRule", SolTr.Translate( "Add New Indicator Rule" ), null, false );
				entry.Handler += new ActionHandler( CmAddNewIndicatorRule );
				currentContextMenu.Entries.Add( entry );

				entry = new AlfaUniEntry( "addNewQuery", SolTr.Translate( "Add New Query" ), null, false );
				entry.Handler += new ActionHandler( CmAddNewQuery );
				currentContextMenu.Entries.Add( entry );

				currentContextMenu.Entries.Add( AlfaMenuManager.CreateSeparatorEntry() );

			}

			if ( !(n.Tag is DynamicLaneReportDef) )
			{
				entry = AlfaMenuManager.CreateCutEntry();
				entry.Handler += new ActionHandler( CmCut );
				entry.Enabler += new ItemEnabler( CeCut );
				currentContextMenu.AddEntry( entry );
			}

			entry = AlfaMenuManager.CreateCopyEntry();
			entry.Handler += new ActionHandler( CmCopy );
			entry.Enabler += new ItemEnabler( CeCopy );
			currentContextMenu.AddEntry( entry );

			entry = AlfaMenuManager.CreatePasteEntry();
			entry.Handler += new ActionHandler( CmPaste );
			entry.Enabler += new ItemEnabler( CePaste );
			currentContextMenu.AddEntry( entry );

			if ( !(n.Tag is DynamicLaneReportDef) )
			{
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler( CmDelete );
				entry.Enabler += new ItemEnabler( CeDelete );
				currentContextMenu.AddEntry( entry );
			}
			currentContextMenu.Show( this, new System.Drawing.Point( e.X,e.Y ) );
		}

		protected void OnDoubleClick( object sender, System.EventArgs e )
		{
		}

		private void OnItemDrag( object sender, System.Windows.Forms.ItemDragEventArgs e )
		{
		}

		protected void OnDragEnter( object sender, System.Windows.Forms.DragEventArgs e )
		{
			// Any drag entering the tree starts out as Move; OnDragOver then narrows the effect to
			// the permitted cases.
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave( object sender, System.EventArgs e )
		{
		}

		private void OnDragOver( object sender, System.Windows.Forms.DragEventArgs e )
		{
			// The effect starts as None and becomes Move only when a query is over a query with
			// the same parent, or a rule is over any rule.
			e.Effect = DragDropEffects.None;
			System.Drawing.Point pt = PointToClient( new Point( e.X, e.Y ) );
			TreeNode destNode = GetNodeAt( pt );
			if ( destNode == null ) return;
			// spaceBelow is measured against the form's height. With Height 539, half is 269 in
			// integer division: Y 400 gives 139 and brings the next visible node into view, while
			// Y 100 gives 439 and brings the previous one into view.
			int spaceBelow = this.Height - pt.Y;
			if ( spaceBelow < this.Height/2 && spaceBelow > 0 )
			{
				TreeNode tn = GetNodeAt( pt );
				if ( tn.NextVisibleNode != null ) tn.NextVisibleNode.EnsureVisible();
			}
			if ( spaceBelow > this.Height/2 && spaceBelow < this.Height )
			{
				TreeNode tn = GetNodeAt( pt );
				if ( tn.PrevVisibleNode != null ) tn.PrevVisibleNode.EnsureVisible();
			}
			if ( e.Data.GetDataPresent( "System.Windows.Forms.TreeNode" ) )
			{
				TreeNode src;
				src = (TreeNode)e.Data.GetData( "System.Windows.Forms.TreeNode" );
				try
				{
					// A source node with a null or string tag cannot be dropped.
					if ( src.Tag == null || src.Tag is string ) return;
				}
				catch ( Exception ex )
				{
					Console.WriteLine( ex.Message );
					return;
				}

				if ( src.Tag is ReportQueryDef )
				{
					if ( !(destNode.Tag is ReportQueryDef) || src.Parent != destNode.Parent )
					{
						return;
					}
					e.Effect = DragDropEffects.Move;
				}
				else if ( src.Tag is ReportIndicatorRule )
				{
					if ( !(destNode.Tag is ReportIndicatorRule) )
					{
						return;
					}
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		private void OnDragDrop( object sender, System.Windows.Forms.DragEventArgs e )
		{
			// Dispatches on the source node's tag type; both drop helpers act only when e.Effect
			// is Move.
			if ( e.Data.GetDataPresent( "System.Windows.Forms.TreeNode" ) )
			{
				System.Drawing.Point pt = PointToClient( new Point( e.X, e.Y ) );
				TreeNode destNode = GetNodeAt( pt );
				if ( destNode == null ) return;
				TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
				if ( srcNode == null ) return;
				if ( destNode == null || destNode.Tag == null )
				{
					return;
				}

				if ( srcNode.Tag is ReportQueryDef )
				{
					DropQueryNode( srcNode, destNode, e );
				}
				else if ( srcNode.Tag is ReportIndicatorRule )
				{
					DropIndicatorRuleNode( srcNode, destNode, e );
				}
			}
		}

		private void DropIndicatorRuleNode( TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e )
		{
			// A rule moves only among its own siblings and never onto itself.
			if ( aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent )
			{
				return;
			}
			ReportIndicatorRule srcObj = (ReportIndicatorRule)aSrcNode.Tag;
			ReportIndicatorRule destObj = (ReportIndicatorRule)aDestNode.Tag;
			DynamicLaneReportDef report = GetCurrentReport( aDestNode );
			if ( e.Effect == DragDropEffects.Move )
			{
				// The source is removed and then inserted at the destination's old index, first in
				// the model list and then in the tree. Example: with [A, B, C], dragging A onto C
				// gives indices 0 and 2, so [B, C] becomes [B, C, A]. Dragging C onto A instead
				// gives [C, A, B].
				int srcIndex = report.IndicatorRules.IndexOfObject( srcObj );
				int destIndex = report.IndicatorRules.IndexOfObject( destObj );
				if ( srcIndex != -1 && destIndex != -1 )
				{
					report.IndicatorRules.RemoveAt( srcIndex );
					report.IndicatorRules.Insert( destIndex, srcObj );
					BeginUpdate();
					int destNodeIndex = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert( destNodeIndex, aSrcNode );
					SelectedNode = aSrcNode;
					EndUpdate();
					// After the move the dropped node is selected and shown in the grid.
					SetPropertyGridObject( SelectedNode );
				}
				else
				{
					return;
				}
			}
		}

		private void DropQueryNode( TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e )
		{
			// Uses the same remove-then-insert reordering as rules, for a query dropped on a
			// sibling query. The list reordered is the Queries of the parent node's tag, cast as
			// SubLaneDef.
			if ( aSrcNode == aDestNode )
			{
				return;
			}

			ReportQueryDef srcObj = (ReportQueryDef)aSrcNode.Tag;
			ReportQueryDef destObj = null;
			if ( aSrcNode.Parent == aDestNode.Parent )
			{
				if ( aDestNode.Tag is ReportQueryDef )
				{
					if ( e.Effect == DragDropEffects.Move )
					{
						SubLaneDef subLane = (SubLaneDef)aSrcNode.Parent.Tag;
						destObj = (ReportQueryDef)aDestNode.Tag;
						int srcIndex = subLane.Queries.IndexOfObject( srcObj );
						int destIndex = subLane.Queries.IndexOfObject( destObj );
						if ( srcIndex != -1 && destIndex != -1 )
						{
							subLane.Queries.RemoveAt( srcIndex );
							subLane.Queries.Insert( destIndex, srcObj );
							BeginUpdate();
							int destNodeIndex = aDestNode.Index;
							aSrcNode.Remove();
							aDestNode.Parent.Nodes.Insert( destNodeIndex, aSrcNode );
							SelectedNode = aSrcNode;
							EndUpdate();
							SetPropertyGridObject( SelectedNode );
						}
						else
						{
							return;
						}
					}
				}
				else
				{
					return;
				}
			}
		}

		private void CmCut( AlfaUniEntry anEntry )
		{
			// Copy runs before Delete, and Delete asks for confirmation, so declining keeps the
			// node while its XML is already on the clipboard.
			CmCopy( anEntry );
			CmDelete( anEntry );
		}

		private void CeCut( AlfaUniEntry entry )
		{
			// Cut is enabled exactly when Delete is, and CeDelete defers to CeCopy.
			CeDelete( entry );
		}

		private void CmCopy( AlfaUniEntry anEntry )
		{
			// The selected object's XML is wrapped in a DefFragment element and placed on the
			// clipboard as text. The paste methods then read forward past that wrapper to the
			// first element they recognise.
			string subXml = "";
			AlfaXmlWriter writer = null;
			StreamReader rd = null;
			try 
			{
				TreeNode n = SelectedNode;
				if ( n == null ) return;
				MemoryStream str = new MemoryStream();
				writer = new AlfaXmlWriter( str, System.Text.Encoding.UTF8 );
				writer.WriteStartDocument();
				writer.WriteStartElement( "DefFragment" );
				if ( n.Tag is IAlfaXmlSerializable )
				{
					((IAlfaXmlSerializable)n.Tag).WriteXml( writer );
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				// The flush pushes buffered output into the stream, and resetting Position to 0
				// lets ReadToEnd return everything written rather than nothing.
				writer.Flush();
				str.Position = 0;
				rd = new StreamReader( str, System.Text.Encoding.UTF8 );
				subXml = rd.ReadToEnd();
			}
			catch ( Exception eee ) 
			{
				AlfaGui.ShowWarning( eee.Message );
			}
			finally
			{
				if ( writer != null ) 
				{
					writer.Close();
				}
				if ( rd != null ) 
				{
					rd.Close();
				}
			}
			
			try
			{
				// Passing true keeps the text on the clipboard after the application exits; a
				// clipboard failure is shown as a warning.
				Clipboard.SetDataObject( subXml, true );
			}
			catch ( Exception ex )
			{
				AlfaGui.ShowWarning( ex.Message );
			}
		}

		private void CeCopy( AlfaUniEntry entry )
		{
			// Copy, and through it Cut and Delete, is enabled only when the selected node's tag is
			// IAlfaXmlSerializable.
			bool result = false;
			TreeNode n = SelectedNode;
			if ( n != null && n.Tag != null )
			{
				if ( n.Tag is IAlfaXmlSerializable )
				{
					result = true;
				}
			}
			entry.Enabled = result;
		}

		private void CePaste( AlfaUniEntry entry )
		{
			bool result = false;
			// Paste is enabled when a node is selected and the clipboard holds text; whether that
			// text is a valid definition is checked only when pasting. Clipboard errors leave the
			// entry disabled.
			if ( SelectedNode != null )
			{
				try 
				{
					if ( Clipboard.GetDataObject().GetDataPresent( DataFormats.Text ) )
					{
						result = true;
					}
				}
				catch {}
			}
			entry.Enabled = result;
		}

		private void CmPaste( AlfaUniEntry anEntry )
		{
			XmlTextReader xmlReader = null;
			try
			{
				TreeNode n = SelectedNode;
				if ( n == null ) return;				
				IDataObject iData = Clipboard.GetDataObject();
				// Unicode text is preferred over plain text; with neither on the clipboard nothing
				// happens.
				if ( iData.GetDataPresent( DataFormats.UnicodeText ) )
				{
					xmlReader = new XmlTextReader( new StringReader( (string)iData.GetData( DataFormats.UnicodeText ) ) );
				}
				else if ( iData.GetDataPresent( DataFormats.Text ) )
				{
					xmlReader = new XmlTextReader( new StringReader( (string)iData.GetData( DataFormats.Text ) ) );
				}
				else
				{
					return;
				}
				// With DTDs prohibited, a DTD in the clipboard text makes the reader throw, and
				// that error ends in the warning below.
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				if ( n.Tag is DynamicLaneReportDef )
				{
					PasteInReport( xmlReader, n );
				}
				else if ( n.Tag is ReportIndicatorRule )
				{
					PasteInIndicatorRule( xmlReader, n );
				}
				else if ( n.Tag is ReportQueryDef )
				{
					PasteInReportQuery( xmlReader, n );
				}
			}
			catch ( Exception eee ) 
			{
				AlfaGui.ShowWarning( eee.Message );
			}
			finally
			{
				if ( xmlReader != null ) 
				{
					xmlReader.Close();
				}
			}
		}

		private void PasteInReport( XmlReader reader, TreeNode aNode )
		{
			// Handles only the first recognised element and then returns. A DynamicLaneReportDef
			// element replaces the whole report after confirmation, while IndicatorRule and Query
			// elements are appended. When no recognised element appears, a warning is shown
			// instead.
			DynamicLaneReportDef obj = (DynamicLaneReportDef)aNode.Tag;
			while ( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element )
				{
					if ( reader.Name == "DynamicLaneReportDef" )
					{
						if ( AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to replace the content of the report?" ) ) )
						{
							DynamicLaneReportDef n = new DynamicLaneReportDef();
							n.ReadXml( reader );
							// The replacement keeps the current name and becomes the report field,
							// so OnClosing serializes it instead of the old definition.
							n.Name = obj.Name;
							report = n;
							BeginUpdate();
							BuildReportNode( aNode, n, n );
							EndUpdate();
							SetPropertyGridObject( SelectedNode );
						}
						return;
					}
					else if ( reader.Name == "IndicatorRule" )
					{
						ReportIndicatorRule n = new ReportIndicatorRule();
						n.ReadXml( reader );
						// The pasted name passes through GetUniqueName of the target list before
						// the object is added, and the new node is then inserted and selected.
						n.Name = obj.IndicatorRules.GetUniqueName( n.Name );
						obj.IndicatorRules.Add( n );
						BeginUpdate();
						CreateIndicatorRuleNode( aNode, n, n );
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
					else if ( reader.Name == "Query" )
					{
						ReportQueryDef n = new ReportQueryDef();
						n.ReadXml( reader );
						n.Name = obj.Queries.GetUniqueName( n.Name );
						obj.Queries.Add( n );
						BeginUpdate();
						CreateQueryNode( aNode, n, n );
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInIndicatorRule( XmlReader reader, TreeNode aNode )
		{
			// Accepts only an IndicatorRule element. After confirmation the rule is replaced at
			// its own index and keeps its old name, so the order of the other rules is unchanged.
			DynamicLaneReportDef report = GetCurrentReport( aNode );
			ReportIndicatorRule obj = (ReportIndicatorRule)aNode.Tag;
			while ( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element )
				{
					if ( reader.Name == "IndicatorRule" )
					{
						if ( AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to replace the content of the indicator rule?" ) ) )
						{
							ReportIndicatorRule n = new ReportIndicatorRule();
							n.ReadXml( reader );
							n.Name = obj.Name;
							int pos = report.IndicatorRules.IndexOfObject( obj );
							report.IndicatorRules.RemoveAt( pos );
							report.IndicatorRules.Insert( pos, n );
							BeginUpdate();
							BuildIndicatorRuleNode( aNode, n, n );
							EndUpdate();
							SetPropertyGridObject( SelectedNode );
						}
						return;
					}
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInReportQuery( XmlReader reader, TreeNode aNode )
		{
			// Accepts only a Query element, and replaces the query in the report's Queries at the
			// same index while keeping its name.
			DynamicLaneReportDef report = GetCurrentReport( aNode );
			ReportQueryDef obj = (ReportQueryDef)aNode.Tag;
			while ( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element )
				{
					if ( reader.Name == "Query" )
					{
						if ( AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to replace the content of the report query?" ) ) )
						{
							ReportQueryDef n = new ReportQueryDef();
							n.ReadXml( reader );
							n.Name = obj.Name;
							int pos = report.Queries.IndexOfObject( obj );
							report.Queries.RemoveAt( pos );
							report.Queries.Insert( pos, n );
							BeginUpdate();
							BuildQueryNode( aNode, n, n );
							EndUpdate();
							SetPropertyGridObject( SelectedNode );
						}
						return;
					}
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void CmDelete( AlfaUniEntry anEntry )
		{
			// Delete is not offered on the report root, so the node here is a rule or a query.
			// Each type needs its own confirmation before it is removed from the model, and the
			// tree node is removed afterwards.
			TreeNode n = SelectedNode;
			if ( n == null ) return;
			DynamicLaneReportDef report = GetCurrentReport( n );
			if ( report == null ) return;
			if ( n.Tag is ReportQueryDef )
			{
				if ( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the query?" ) ) )
				{
					return;
				}
				ReportQueryDef obj = (ReportQueryDef)n.Tag;
				// A query is removed from the Queries of its parent node's tag, which is checked
				// to be the report.
				if ( n.Parent.Tag is DynamicLaneReportDef )
				{
					((DynamicLaneReportDef)n.Parent.Tag).Queries.RemoveObject( obj );
				}
			}
			if ( n.Tag is ReportIndicatorRule )
			{
				if ( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the indicator rule?" ) ) )
				{
					return;
				}
				ReportIndicatorRule obj = (ReportIndicatorRule)n.Tag;
				report.IndicatorRules.RemoveObject( obj );
			}

			DeleteOneNode( n );
		}

		private void CeDelete( AlfaUniEntry entry )
		{
			CeCopy( entry );
		}

		private void DeleteOneNode( TreeNode aNode )
		{
			BeginUpdate();
			// The focus target is chosen before Remove detaches the node: the next sibling, or
			// otherwise the parent. Example: deleting Q1 from [R1, R2, Q1] moves the selection to
			// the root.
			TreeNode focus = aNode.NextNode;
			if ( focus == null ) focus = aNode.Parent;
			aNode.Remove();
			if ( focus != null )
			{
				SelectedNode = focus;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}

		protected void CmAddNewIndicatorRule( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null ) return;
				// This command is offered only on the report root, so the selected tag is cast to
				// the report directly.
				DynamicLaneReportDef lane = (DynamicLaneReportDef)SelectedNode.Tag;
				if ( lane == null ) return;
				ReportIndicatorRule rule = new ReportIndicatorRule();
				// The new rule is named from "Indicator Rule" through GetUniqueName, added to the
				// model, inserted after the last rule and selected. Any exception is shown as an
				// error instead of being thrown.
				rule.Name = lane.IndicatorRules.GetUniqueName( "Indicator Rule" );
				lane.IndicatorRules.Add( rule );
				BeginUpdate();
				CreateIndicatorRuleNode( SelectedNode, rule, rule );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch ( Exception eee ) 
			{
				AlfaGui.ShowError( eee.Message );
			}
		}

		protected void CmAddNewQuery( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null || SelectedNode.Tag == null ) return;
				DynamicLaneReportDef lane = (DynamicLaneReportDef)SelectedNode.Tag;
				ReportQueryDef query = new ReportQueryDef();
				// Like adding a rule, but the new query is named from "Query" and placed after
				// every rule and query.
				query.Name = lane.Queries.GetUniqueName( "Query" );
				lane.Queries.Add( query );
				BeginUpdate();
				CreateQueryNode( SelectedNode, query, query );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch ( Exception eee ) 
			{
				AlfaGui.ShowError( eee.Message );
			}
		}

		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the image list created in InitializeComponent, so it is disposed
			// together with the form.
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// Builds the layout: the tree view fills the left side of the split container, and the
		/// property grid sits under a caption strip on the right. The OK and Cancel buttons at the
		/// bottom carry the DialogResult values that Start returns on and that OnClosing checks.
		/// This method also wires the tree events and the form's Load and FormClosing events to the
		/// handlers above.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DynamicLaneReport_Designer));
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
            this.imageList.Images.SetKeyName(7, "Sql");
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
            // DynamicLaneReport_Designer
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DynamicLaneReport_Designer";
            this.Text = "Dynamic Lane Report Assistant";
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
	}
}
