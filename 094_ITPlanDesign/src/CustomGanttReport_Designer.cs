/*
 * Edits the Gantt definition stored as XML in a presentation control of a report view, using a
 * modal dialog with a tree on the left and a property grid on the right. OnLoad takes the first
 * "Presentation"/"GanttDiagram" control, reads its XmlDef into a GanttReportDef and mirrors that
 * model into the TreeView, where each node's Tag is the model object it shows. Context menu
 * commands, drag and drop, and clipboard copy and paste change the model collections and the
 * matching tree nodes together, so a node's Tag and parent always point to where its object lives.
 * Selecting a node wraps its Tag in a descriptor for the property grid, and edits come back
 * through OnNodeChanged. The model is written back to the control's XmlDef only when the dialog
 * closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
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
	/// Designer dialog for custom Gantt reports.
	/// </summary>
	public class CustomGanttReport_Designer : ReportDesignerBase
	{
		/// <summary>
		/// The model being edited. It stays null until OnLoad finds a Gantt control, and
		/// PasteInReport can swap it for a new instance. OnClosing serializes whatever this field
		/// holds at that moment.
		/// </summary>
		private GanttReportDef report = null ;
		/// <summary>
		/// Owns imageList, which is created with this container, and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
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
		/// Constructor for the designer
		/// </summary>
		public CustomGanttReport_Designer()
			: base()
		{
			InitializeComponent();
			// InitBase receives the grid and caption label built just above, so it has to run
			// after InitializeComponent.
			InitBase( propGrid, captionLabel );
		}

		/// <summary>
		/// Constructor for the designer
		/// </summary>
		public CustomGanttReport_Designer( AlfaModelSource aMS, AlfaReport aReport )
			: base( aMS, aReport  )
		{
			InitializeComponent();
			// Same order as the default constructor: the base constructor stores the model source
			// and report first, then the controls are created and handed to InitBase.
			InitBase( propGrid, captionLabel );
		}

		/// <summary>
		/// Start method for the report designer
		/// </summary>
		/// <param name="aParent">Parent window</param>
		/// <param name="aReport">Report definition</param>
		/// <returns>True for success, else false</returns>
		public static bool Start( Control aParent, AlfaModelSource ms, AlfaReport aReport  )
		{
			// A report whose view name is empty is refused with a translated exception before any
			// dialog is built.
			if( aReport.View == "" )
			{
				throw new QuanoLix.AlfaSolutionException( SolTr.Translate( "You must first create a view for the report." ) );
			}

			CustomGanttReport_Designer designer = new CustomGanttReport_Designer( ms, aReport );
			// OnClosing has already written the edited XML back into the control definition by the
			// time ShowDialog returns, so the form can be disposed right away.
			DialogResult dlgresult = designer.ShowDialog( aParent );
			designer.Dispose();
			// Only Cancel maps to false. Every other dialog result, OK included, is reported as
			// success.
			if( dlgresult == DialogResult.Cancel )
				return false;
			else
				return true;
		}



		/// <summary>
		/// On load event handler for the designer
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnLoad(object sender, System.EventArgs e)
		{
			// alfaReport, ms and controlDef are not declared in this class and come from
			// ReportDesignerBase.
			AlfaViewDef viewDef = alfaReport.ViewDef;

			if( viewDef == null )
			{
				// A report with no view definition gets one created here, so the control scan
				// below always has a view to search.
				viewDef =  alfaReport.CreateCustomReportView( ms );
			}

			// A linear scan that stops at the first Presentation control with subtype
			// GanttDiagram. Any later Gantt controls in the same view are never edited.
			AlfaControlDefArray ctrlArr = viewDef.GetAllControls();


			for( int i = 0; i < ctrlArr.Count; i++ )
			{
				AlfaControlDef ctrl = ctrlArr[i] as AlfaControlDef;
				if( ctrl.Type.Equals( "Presentation" ) &&
					ctrl.SubType.Equals( "GanttDiagram" ) )
				{
					controlDef = ctrl;
					break;
				}
			}

			// If no control matched, controlDef keeps whatever value the base gave it. When that
			// is null, report stays null and no tree is built.
			if( controlDef != null )
			{
				// The model is built with the model source context and then filled from the
				// control's XML.
				report = new GanttReportDef( ms.Context );
				report.ReadXml(controlDef.XmlDef);
				// The stored name is overwritten with the report's own name, so the designer
				// always shows and saves the report name.
				report.Name = this.alfaReport.Name;
				// Passing null selects no object during the build, so RescanTree falls back to
				// selecting the root.
				RescanTree( null );
			}

		}

		/// <summary>
		/// On closing event handler for the designer
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// On Cancel the edits made to report are simply dropped, because controlDef.XmlDef
			// keeps its earlier text.
			if( DialogResult == DialogResult.OK )
			{ 
				if( controlDef != null && report != null )
				{
					// The whole model is serialized again and replaces the previous XML, so any
					// reordering done in the tree is saved too.
					controlDef.XmlDef = XmlSerializableUtils.WriteXml( report );
				}
			}
		}
		#region Tree management

		/// <summary>
		/// Gets the TreeView Nodes collection
		/// </summary>
		public TreeNodeCollection Nodes { get{ return treeView.Nodes; }}
		/// <summary>
		/// Gets/Sets the seleted TreeView node
		/// </summary>
		protected TreeNode SelectedNode { get { return treeView.SelectedNode; } set { treeView.SelectedNode = value; } }
		/// <summary>
		/// Starts a TreeView update process
		/// </summary>
		protected void BeginUpdate()
		{
			treeView.BeginUpdate();
		}
		/// <summary>
		/// Stops a TreeView update process
		/// </summary>
		protected void EndUpdate()
		{
			treeView.EndUpdate();
		}
		/// <summary>
		/// Gets the node specified by the point parameter
		/// </summary>
		/// <param name="aPoint">The point</param>
		/// <returns>The node</returns>
		protected TreeNode GetNodeAt( Point aPoint )
		{
			return treeView.GetNodeAt( aPoint );
		}

		/// <summary>
		/// After selection event handler for the TreeView
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Keeps the property grid and the caption in step with the tree selection.
			// SetGridCaption is not declared in this class.
			SetPropertyGridObject( SelectedNode );
			SetGridCaption( SelectedNode );
		}

		/// <summary>
		/// Rescans the tree and rebuilds it
		/// </summary>
		public void RescanTree( object aSelObj )
		{
			try
			{
				// Errors raised while building are collected in the errors list instead of being
				// thrown to the caller. The list is emptied first, so it only holds this rebuild's
				// errors.
				errors.Clear();
				// The current cursor is saved and restored after the build. The finally block then
				// sets the Default cursor whether or not the build failed.
				Cursor cursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				BeginUpdate();
				// A full rebuild: every existing node is discarded and recreated from the model.
				Nodes.Clear();

				// The root node is tagged with the report field. BuildReportNode then replaces
				// this text with the report's design string through SetNodeProperties.
				reportRoot = Nodes.Add( alfaReport.Name );
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

				// aSelObj is compared by reference inside each Create*Node method, and the node
				// whose object matches becomes the selected node.
				BuildReportNode( reportRoot, report, aSelObj );
				EndUpdate();
				this.Cursor = cursor;

				reportRoot.Expand();
				// If the build selected nothing, the root is selected so that the property grid
				// always has an object after a rescan.
				if( SelectedNode == null )
					SelectedNode = reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch( Exception ex )
			{
				errors.Add( ex.Message );
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Sets the TreeView node icon and tag property
		/// </summary>
		/// <param name="aNode">The TreeView node</param>
		/// <param name="aSemObj">The semantic object</param>
		private void SetNodeProperties( TreeNode aNode, Object aSemObj )
		{
			// Dispatches on the runtime type of the object. Each branch stores the object in Tag,
			// sets the display text and uses an image key registered in InitializeComponent. An
			// object of any other type leaves the node unchanged.
			if( aSemObj is GanttReportDef )
			{
				GanttReportDef obj = aSemObj as GanttReportDef;
				aNode.Tag = obj;
				aNode.Text = obj.ToDesignString();
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}
			else if( aSemObj is GanttReportItem )
			{
				GanttReportItem obj = aSemObj as GanttReportItem;
				aNode.Tag = obj;
				aNode.Text = obj.ToDesignString();
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}
			else if( aSemObj is GanttReportConnection )
			{
				GanttReportConnection obj = aSemObj as GanttReportConnection;
				aNode.Tag = obj;
				aNode.Text = obj.ToDesignString();
				aNode.ImageKey = "Connection";
				aNode.SelectedImageKey = "Connection";
			}
			else if( aSemObj is GanttReportConnectionQuery )
			{
				var obj = aSemObj as GanttReportConnectionQuery;
				aNode.Tag = obj;
				aNode.Text = obj.ToDesignString();
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
			}
			else if( aSemObj is GanttReportMilestone )
			{
				GanttReportMilestone obj = aSemObj as GanttReportMilestone;
				aNode.Tag = obj;
				aNode.Text = obj.ToDesignString();
				// Milestones use the "Cell" image.
				aNode.ImageKey = "Cell";
				aNode.SelectedImageKey = "Cell";
			}
			else if( aSemObj is ReportColorRule )
			{
				ReportColorRule obj = aSemObj as ReportColorRule;
				aNode.Tag = obj;
				// Color rules are labelled with ToString, not ToDesignString as the other types
				// are.
				aNode.Text = obj.ToString();
				aNode.ImageKey = "ColorRule";
				aNode.SelectedImageKey = "ColorRule";
			}
		}

		/// <summary>
		/// Builds nodes for a Gantt report object
		/// </summary>
		/// <param name="aNode">A TreeView node</param>
		/// <param name="anObj">A Gantt report object</param>
		private void BuildReportNode( TreeNode aNode, GanttReportDef anObj, object aSelObj )
		{
			// Builders are also used to rebuild an existing node after a paste, so old children
			// are cleared first. The child order is items, the optional connections query,
			// connections, and then color rules.
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );

			for( int i = 0; i < anObj.Items.Count; i++ )
			{
				GanttReportItem item = anObj.Items[i] as GanttReportItem;
				CreateItemNode( aNode, item, aSelObj );
			}

			// The query is read from the report field rather than from anObj. In both callers,
			// RescanTree and PasteInReport, they are the same object when this runs.
			if( report.ConnectionQuery != null )
				CreateConnectionQueryNode( aNode, report.ConnectionQuery, aSelObj );

			for( int i = 0; i < anObj.Connections.Count; i++ )
			{
				GanttReportConnection conn = anObj.Connections[i] as GanttReportConnection;
				CreateConnectionNode( aNode, conn, aSelObj );
			}

			for( int i = 0; i < anObj.ColorRules.Count; i++ )
			{
				ReportColorRule rule = anObj.ColorRules[i] as ReportColorRule;
				CreateColorRuleNode( aNode, rule, aSelObj );
			}
		}

		private void CreateItemNode( TreeNode aParentNode, GanttReportItem anObj, object aSelObj )
		{
			// Inserting after the last item sibling keeps items grouped before the other kinds of
			// children. The "Item" text is only temporary, because BuildItemNode replaces it with
			// the design string.
			int items = GetInsertPosition( aParentNode, anObj );
			TreeNode node = aParentNode.Nodes.Insert( items, "Item" );
			// Reference equality: only the exact object passed as aSelObj gets its node selected.
			if( anObj == aSelObj )
				SelectedNode = node;
			BuildItemNode( node, anObj, aSelObj );
		}

		/// <summary>
		/// Builds nodes for an Item
		/// </summary>
		/// <param name="aNode">A TreeView node</param>
		/// <param name="anObj">An Item object</param>
		/// <param name="aSelObj">A semantic object to select</param>
		private void BuildItemNode( TreeNode aNode, GanttReportItem anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );

			// Recursive: nested items are built, each with its own subtree, before this item's
			// milestones. GetInsertPosition keeps that order when nodes are added later.
			for( int i = 0; i < anObj.Items.Count; i++ )
			{
				GanttReportItem item = anObj.Items[i] as GanttReportItem;
				CreateItemNode( aNode, item, aSelObj );
			}

			for( int i = 0; i < anObj.Milestones.Count; i++ )
			{
				GanttReportMilestone milestone = anObj.Milestones[i] as GanttReportMilestone;
				CreateMilestoneNode( aNode, milestone, aSelObj );
			}
		}

		/// <summary>
		/// Creates a connection node
		/// </summary>
		/// <param name="aParentNode">The parent node</param>
		/// <param name="anObj">The connection object</param>
		/// <param name="aSelObj">A semantic object to select</param>
		private void CreateConnectionNode( TreeNode aParentNode, GanttReportConnection anObj, object aSelObj )
		{
			// Places the connection after the last item or connection sibling. See
			// GetInsertPosition for a worked example.
			int indx = GetInsertPosition( aParentNode, anObj );
			TreeNode node = aParentNode.Nodes.Insert( indx, "Connection" );
			if( anObj == aSelObj )
				SelectedNode = node;
			BuildConnectionNode( node, anObj, aSelObj );
		}

		private void CreateConnectionQueryNode( TreeNode aParentNode, GanttReportConnectionQuery anObj, object aSelObj )
		{
			// The query node is appended at the end of the parent's children rather than
			// positioned. During BuildReportNode it therefore falls between the items and the
			// connections, because no connections have been added yet at that point.
			TreeNode node = aParentNode.Nodes.Add( "Connections Query" );
			if( anObj == aSelObj )
				SelectedNode = node;
			// The query node has no children. Clear only matters if the node is ever reused.
			node.Nodes.Clear();
			SetNodeProperties( node, anObj );
		}

		/// <summary>
		/// Builds nodes for a Connection
		/// </summary>
		/// <param name="aNode">A TreeView node</param>
		/// <param name="anObj">An object</param>
		/// <param name="aSelObj">A semantic object to select</param>
		private void BuildConnectionNode( TreeNode aNode, GanttReportConnection anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
		}

		/// <summary>
		/// Creates a Milestone node
		/// </summary>
		/// <param name="aParentNode">The parent node</param>
		/// <param name="anObj">The Milestone object</param>
		/// <param name="aSelObj">A semantic object to select</param>
		private void CreateMilestoneNode( TreeNode aParentNode, GanttReportMilestone anObj, object aSelObj )
		{
			// Milestones go after the last nested item or milestone of their item node, so nested
			// items stay in front of them.
			int indx = GetInsertPosition( aParentNode, anObj );
			TreeNode node = aParentNode.Nodes.Insert( indx, "Milestone" );
			if( anObj == aSelObj )
				SelectedNode = node;
			BuildMilestoneNode( node, anObj, aSelObj );
		}

		/// <summary>
		/// Builds a Milestone node
		/// </summary>
		/// <param name="aNode">A TreeView node</param>
		/// <param name="anObj">A semantic object</param>
		/// <param name="aSelObj">A semantic object to select</param>
		private void BuildMilestoneNode( TreeNode aNode, GanttReportMilestone anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
		}

		private void CreateColorRuleNode( TreeNode aParentNode, ReportColorRule anObj, object aSelObj )
		{
			int indx = GetInsertPosition( aParentNode, anObj );
			// Unlike the other creators, the node text starts as the rule name, and
			// BuildColorRuleNode then replaces it with the rule's ToString.
			TreeNode node = aParentNode.Nodes.Insert( indx, anObj.Name );
			if( anObj == aSelObj )
				SelectedNode = node;
			BuildColorRuleNode( node, anObj, aSelObj );
		}

		private void BuildColorRuleNode( TreeNode aNode, ReportColorRule anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
		}

		/// <summary>
		/// Scans the children backwards for the last node tagged with an item or a color rule, and
		/// returns the position after it, or 0 when none matches. Example: with children [Item A,
		/// Item B, Rule R], the last match is R at 2, so a new rule goes to 3. Connections and the
		/// query node are not matched by this overload.
		/// </summary>
		private int GetInsertPosition( TreeNode aParentNode, ReportColorRule anObj )
		{
			int index = 0;
			for( int i = aParentNode.Nodes.Count - 1; i >= 0; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				Object obj = node.Tag;
				if( obj is GanttReportItem ||
					obj is ReportColorRule )
				{
					index =  i + 1;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Returns the position after the last item child, or 0 when there is none. Example: with
		/// root children [Item A, Item B, Query, Conn C], the last item is B at 1, so a new item is
		/// inserted at 2, ahead of the query node.
		/// </summary>
		private int GetInsertPosition( TreeNode aParentNode, GanttReportItem anObj )
		{
			int index = 0;
			for( int i = aParentNode.Nodes.Count - 1; i >= 0; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				Object obj = node.Tag;
				if( obj is GanttReportItem )
				{
					index =  i + 1;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Matches items and connections only. Example: with [Item A, Query, Conn C, Rule R], C at
		/// 2 is the last match, so a new connection goes to 3, just before R. With no connections
		/// yet, the new one lands right after the last item, which puts it ahead of the query node.
		/// </summary>
		private int GetInsertPosition( TreeNode aParentNode, GanttReportConnection anObj )
		{
			int index = 0;
			for( int i = aParentNode.Nodes.Count - 1; i >= 0; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				Object obj = node.Tag;
				if( obj is GanttReportItem || obj is GanttReportConnection )
				{
					index =  i + 1;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Runs over an item node's children. Example: with [Item sub, Milestone m1], m1 at 1 is
		/// the last match, so a new milestone is inserted at 2.
		/// </summary>
		private int GetInsertPosition( TreeNode aParentNode, GanttReportMilestone anObj )
		{
			int index = 0;
			for( int i = aParentNode.Nodes.Count - 1; i >= 0; i-- )
			{
				TreeNode node = aParentNode.Nodes[i];
				Object obj = node.Tag;
				if( obj is GanttReportItem || obj is GanttReportMilestone)
				{
					index =  i + 1;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Gets the parent node of the requested type
		/// </summary>
		/// <param name="aNode">A node</param>
		/// <param name="aType">A type</param>
		/// <returns>A node</returns>
		private TreeNode GetCurrentTypeNode( TreeNode aNode, Type aType )
		{
			// Walks from aNode up through its parents and returns the first node whose Tag is
			// aType or a subclass of it. It returns null once the root has been checked without a
			// match. aNode itself must not be null.
			while( true )
			{
				if( aNode.Tag != null )
				{
					Type t = aNode.Tag.GetType();
					if( t.Equals( aType ) || t.IsSubclassOf( aType ) )
						return aNode;
				}

				if( aNode.Parent == null )
					return null;

				aNode = aNode.Parent;
			}
		}

		/// <summary>
		/// Gets a report node from the TreeView
		/// </summary>
		/// <param name="aNode">A tree node</param>
		/// <returns>A node</returns>
		private GanttReportDef GetCurrentReport( TreeNode aNode )
		{
			// In this tree only the root carries a GanttReportDef, so any node in the tree
			// resolves to the root's model.
			TreeNode node = GetCurrentTypeNode( aNode, typeof( GanttReportDef ) );
			if( node != null )
				return (GanttReportDef)node.Tag;
			else
				return null;
		}

		/// <summary>
		/// Checks if the node has a parent node
		/// </summary>
		/// <param name="aNode">The tree node</param>
		/// <param name="aParentNode">The parent node to look for</param>
		/// <returns>True if the parent node is found, else false</returns>
		private bool HasParent( TreeNode aNode, TreeNode aParentNode )
		{
			// Returns true when aParentNode is a proper ancestor of aNode, not aNode itself.
			// Example: in A > B > C, HasParent(C, A) looks at C.Parent = B, moves to B, then finds
			// B.Parent = A and returns true. A null aParentNode returns true for any non-null
			// node, because the walk always reaches the root, whose Parent is null.
			bool res = false;
			while( aNode != null )
			{
				if( aNode.Parent == aParentNode )
				{
					res = true;
					break;
				}
				else
				aNode = aNode.Parent;
			}
			return res;
		}

		private NameableObjectArray GetObjectItemsArray( TreeNode aNode )
		{
			// Returns the live Items collection of a report or an item, so callers can change it
			// in place. For any other tag a new empty array is returned, and that array is not
			// part of the model.
			if( aNode.Tag is GanttReportDef ) {
								return ((GanttReportDef)aNode.Tag).Items; }
			if( aNode.Tag is GanttReportItem )
				return ((GanttReportItem)aNode.Tag).Items;
			return new NameableObjectArray();
		}

		#endregion Tree management

		#region Property grid management

		/// <summary>
		/// Sets the semantic object to the property grid
		/// </summary>
		/// <param name="aNode">A tree node</param>
		private void SetPropertyGridObject( TreeNode aNode )
		{
			// The caption is cleared first, so a missing grid or a null node leaves it blank.
			captionLabel.Text = "";

			if( this.propGrid == null )
				return;

			if( aNode == null )
				return;

			// The old descriptor is cleared before the new one is built, so the grid never keeps
			// showing the previous object once a new node is handled.
			propGrid.SelectedObject = null;

			captionLabel.Text = aNode.Text;

			// A new descriptor is created on every call, wrapping the tagged object for the grid.
			// Its OnMemberChangeEvent, raised when a property is edited, is routed to
			// OnNodeChanged.
			AlfaObjDescriptor obj = null;

			var tag = aNode.Tag;
			if( tag is GanttReportDef aRep )
			{
				obj = new GanttReportDescriptor( propGrid, aRep );
				propGrid.SelectedObject = obj;
				obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
			}
			else if( tag is GanttReportItem item )
			{
				obj = new GanttReportItemDescriptor( propGrid, item );
				propGrid.SelectedObject = obj;
				obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
			}
			else if( tag is GanttReportConnection conn )
			{
				obj = new GanttReportConnectionDescriptor( propGrid, conn );
				propGrid.SelectedObject = obj;
				obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
			}
			else if( tag is GanttReportConnectionQuery query )
			{
				obj = new GanttReportConnectionQueryDescriptor( propGrid, query );
				propGrid.SelectedObject = obj;
				obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
			}
			else if( tag is GanttReportMilestone m )
			{
				obj = new GanttReportMilestoneDescriptor( propGrid, m );
				propGrid.SelectedObject = obj;
				obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
			}
			else if( tag is ReportColorRule cr )
			{
				obj = new ReportColorRuleDescriptor( propGrid, cr );
				propGrid.SelectedObject = obj;
				obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
				// Color rules also forward OnMethodChangeEvent, so both kinds of rule changes
				// refresh the node.
				obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
			}
		}

		/// <summary>
		/// Refreshes the tree node.
		/// </summary>
		/// <param name="sender">The parameters holder</param>
		/// <param name="e">The Alfa designer event arguments</param>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			// Acts on the current tree selection, not on the sender. This relies on the selected
			// node being the one whose descriptor is shown in the grid, which
			// SetPropertyGridObject ensures.
			TreeNode changedNode = SelectedNode;
			if( changedNode == null )
				return;

			object changedObject = SelectedNode.Tag;

			// Objects that implement IIxviDexInfo get ChangeTechInfo called on every property
			// edit.
			if( changedObject is IIxviDexInfo )
				((IIxviDexInfo)changedObject).TechInfo.ChangeTechInfo();

			// Only a change to Name or ClassName redraws the node text and icon. Other edits leave
			// the tree label as it is.
			if( e.Property.Name == "Name" || e.Property.Name == "ClassName" )
			{
				BeginUpdate();
				SetNodeProperties( SelectedNode, changedNode.Tag );
				EndUpdate();
			}
    
			// The grid is redrawn after each change so that values depending on the edited member
			// are shown again.
			propGrid.Refresh();
		}

		#endregion

		#region Mouse events handlers

		/// <summary>
		/// On mouse down handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{ 
			// if it is not the right mouse button then return
			if( e.Button != System.Windows.Forms.MouseButtons.Right )
				return;

			// get node at mouse position
			TreeNode node = GetNodeAt( new Point( e.X, e.Y ) );

			// if node is null then return
			if( node == null )
				return;

			// select the clicked node
			SelectedNode = node;

			// create context menu and entry
			currentContextMenu = new AlfaContextMenu();
			// The root offers adding an item, a connection and a color rule, plus a connections
			// query when the report has none. An item node offers adding a nested item or a
			// milestone. Other node types get only the clipboard and delete entries added below.
			AlfaUniEntry entry = null;

			if( node.Tag is GanttReportDef )
			{
				// menu process entry
				entry = new AlfaUniEntry( "addNewtem",   SolTr.Translate( "Add New Item" ), null, false ); 
				entry.Handler += new ActionHandler( CmAddNewItem );
				currentContextMenu.Entries.Add( entry );
				// menu process entry
				entry = new AlfaUniEntry( "addNewConnection",   SolTr.Translate( "Add New Connection" ), null, false ); 
				entry.Handler += new ActionHandler( CmAddNewConnection );
				currentContextMenu.Entries.Add( entry );
				// menu process entry
				entry = new AlfaUniEntry( "addNewColorRule",   SolTr.Translate( "Add New Color Rule" ), null, false ); 
				entry.Handler += new ActionHandler( CmAddNewColorRule );
				currentContextMenu.Entries.Add( entry );

				if( report.ConnectionQuery == null )
				{
					entry = new AlfaUniEntry( "addConnectionQuery",   SolTr.Translate( "Add Connections Query" ), null, false ); 
					entry.Handler += new ActionHandler( CmAddConnectionsQuery );
					currentContextMenu.Entries.Add( entry );
				}

				currentContextMenu.Entries.Add( AlfaMenuManager.CreateSeparatorEntry() );
			}
			else if( node.Tag is GanttReportItem )
			{
				// menu process entry
				entry = new AlfaUniEntry( "addNewItem",   SolTr.Translate( "Add New Item" ), null, false ); 
				entry.Handler += new ActionHandler( CmAddNewItem );
				currentContextMenu.Entries.Add( entry );
				// menu process entry
				entry = new AlfaUniEntry( "addNewMilestone",   SolTr.Translate( "Add New Milestone" ), null, false ); 
				entry.Handler += new ActionHandler( CmAddNewMilestone );
				currentContextMenu.Entries.Add( entry );
				currentContextMenu.Entries.Add( AlfaMenuManager.CreateSeparatorEntry() );
			}

			// The root can be neither cut nor deleted. Copy and paste are offered on every node,
			// and their enablers decide if they are active.
			if( !(node.Tag is GanttReportDef ) )
			{
				// menu process entry
				entry = AlfaMenuManager.CreateCutEntry();
				entry.Handler += new ActionHandler( CmCut );
				entry.Enabler += new ItemEnabler( CeCut );
				currentContextMenu.AddEntry( entry );
			}

			// menu process entry
			entry = AlfaMenuManager.CreateCopyEntry();
			entry.Handler += new ActionHandler( CmCopy );
			entry.Enabler += new ItemEnabler( CeCopy );
			currentContextMenu.AddEntry( entry );
			// menu process entry
			entry = AlfaMenuManager.CreatePasteEntry();
			entry.Handler += new ActionHandler( CmPaste );
			entry.Enabler += new ItemEnabler( CePaste );
			currentContextMenu.AddEntry( entry );

			if( !( node.Tag is GanttReportDef ) )
			{
				// menu process entry
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler( CmDelete );
				entry.Enabler += new ItemEnabler( CeDelete );
				currentContextMenu.AddEntry( entry );
			}
			// The click position is in tree coordinates. The tree is docked at the top left of the
			// split container, which itself starts at 0,0 on the form.
			currentContextMenu.Show( this, new Point( e.X, e.Y ) );
		}

		/// <summary>
		/// On double click mouse down event handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		protected void OnDoubleClick(object sender, System.EventArgs e)
		{ 
			if ( SelectedNode == null)
				return;
		}
		#endregion

		#region Drag and Drop event handlers
 
		/// <summary>
		/// On item drag handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			//Get item dragged
			if( e.Button == System.Windows.Forms.MouseButtons.Right )
				return;
			
			// Right-button drags are ignored, which leaves the right button to the context menu.
			// Untagged nodes, nodes tagged with a string, the root and the query node never start
			// a drag.
			TreeNode node = (TreeNode) e.Item;
			if( node.Tag == null || node.Tag is String )
				return;
            
			// begin the drag&drop
			if( node.Tag is GanttReportItem || node.Tag is GanttReportConnection ||
				node.Tag is GanttReportMilestone )
			{
				SelectedNode = node;
				this.DoDragDrop( e.Item, DragDropEffects.Copy | DragDropEffects.Move );
			}
			else if (node.Tag is ReportColorRule)
			{
				SelectedNode = node;
				// Color rules can only be reordered, so they are offered as move only, while
				// items, connections and milestones may also be copied.
				this.DoDragDrop(e.Item, DragDropEffects.Move );
			}
		}

		/// <summary>
		/// Drag enter event handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// A starting value only. OnDragOver works the effect out again on every pointer move.
			e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// Drag leave event handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		protected void OnDragLeave(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Drag over event handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The effect is reset to None first, so a drop is refused unless one of the rules
			// below allows it.
			e.Effect = DragDropEffects.None;

			// The drop point is converted from screen coordinates to client coordinates before the
			// node under it is looked up.
			Point point = PointToClient( new Point( e.X, e.Y ) );
			TreeNode node = GetNodeAt( point );
			if ( node == null)
				return;

			// y is the distance from the pointer to the bottom of the form. Example: with a height
			// of 539 and point.Y = 400, y = 139, which is below half the height, so the next
			// visible node is scrolled into view. Near the top, the previous node is scrolled into
			// view instead.
			int y = this.Height - point.Y;
			if ( y < this.Height / 2 && y > 0 )
			{
				TreeNode nodeToShow = GetNodeAt(point);
				if( nodeToShow.NextVisibleNode != null )
					nodeToShow.NextVisibleNode.EnsureVisible();
			}

			if ( y > this.Height / 2 && y < this.Height )
			{
				TreeNode nodeToShow = GetNodeAt( point );
				if( nodeToShow.PrevVisibleNode != null )
					nodeToShow.PrevVisibleNode.EnsureVisible();
			}

			// Only a dragged TreeNode is handled, so data from other sources keeps the None
			// effect.
			if ( e.Data.GetDataPresent( "System.Windows.Forms.TreeNode", false ) == true)
			{
				TreeNode treenode = (TreeNode) e.Data.GetData( "System.Windows.Forms.TreeNode" );
				try
				{ 
					if ( treenode.Tag == null || treenode.Tag is String)
						return;
				}
				catch( Exception ex)
				{ 
					Console.WriteLine( ex.Message );
					return;
				}

				// if drag item
				if ( treenode.Tag is GanttReportItem )
				{
					// Items can be dropped on the root or on an item, connections on the root or
					// on a connection, and milestones on an item or a milestone. Bit 8 of KeyState
					// is the Ctrl key, which turns a move into a copy.
					if ( node.Tag is GanttReportDef || node.Tag is GanttReportItem )
						e.Effect = ( e.KeyState & 8 ) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
				}
				// if drag connection
				else if ( treenode.Tag is GanttReportConnection )
				{
					if ( node.Tag is GanttReportDef || node.Tag is GanttReportConnection )
						e.Effect = ( e.KeyState & 8 ) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
				}
				else if ( treenode.Tag is GanttReportMilestone )
				{
					if ( node.Tag is GanttReportMilestone || node.Tag is GanttReportItem )
						e.Effect = ( e.KeyState & 8 ) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
				}
				else if( treenode.Tag is ReportColorRule && node.Tag is ReportColorRule )
				{
					// A color rule may only be moved onto another color rule, so holding Ctrl
					// gives no copy.
					e.Effect = DragDropEffects.Move;
				}
			} 
		}

		/// <summary>
		/// Drag drop event handler
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event info</param>
		private void OnDragDrop( object sender, System.Windows.Forms.DragEventArgs e)
		{
			// e.Effect still holds the value OnDragOver last set, and each Drop method uses it to
			// choose between moving and copying.
			if ( e.Data.GetDataPresent( "System.Windows.Forms.TreeNode", false ) == true )
			{
				Point point = PointToClient( new Point( e.X, e.Y ) );
				TreeNode node = GetNodeAt( point );
				if ( node == null)
					return;

				TreeNode nodeMoving = (TreeNode) e.Data.GetData( typeof( TreeNode ) );
				if ( nodeMoving == null )
					return;
				if ( node == null || node.Tag == null )
					return;
 
				// The dragged node's type decides the handler. Other tags, such as the query node,
				// are ignored.
				if( nodeMoving.Tag is GanttReportItem )
					DropItemNode( nodeMoving, node, e );
				else if ( nodeMoving.Tag is GanttReportConnection )
					DropConnectionNode( nodeMoving, node, e);
				else if ( nodeMoving.Tag is GanttReportMilestone )
					DropMilestoneNode( nodeMoving, node, e);
				else if ( nodeMoving.Tag is ReportColorRule )
					DropColorRuleNode( nodeMoving, node, e );
			}
		}

		/// <summary>
		/// Drops a color rule from source node to destination node
		/// </summary>
		/// <param name="aSrcNode">The source node (parameter color rule)</param>
		/// <param name="aDestNode">The destination node (parameter color rule)</param>
		/// <param name="e">The drag event arguments</param>
		private void DropColorRuleNode( TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			// Color rules are only reordered among siblings. Dropping a rule on itself, or on a
			// node under a different parent, does nothing.
			if( aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent )
				return;

			ReportColorRule srcRule = (ReportColorRule)aSrcNode.Tag;
			ReportColorRule dstRule = (ReportColorRule)aDestNode.Tag;

			GanttReportDef anObj = GetCurrentReport( aDestNode );

			if( e.Effect == DragDropEffects.Move )
			{
				// Reorders the model first. Example: with rules [R0, R1, R2], dragging R0 onto R2
				// gives srcInd 0 and dstInd 2. Removing R0 leaves [R1, R2], and inserting at 2
				// gives [R1, R2, R0].
				int srcInd = anObj.ColorRules.IndexOfObject( srcRule );
				int dstInd = anObj.ColorRules.IndexOfObject( dstRule );

				if( srcInd != -1 && dstInd != -1 )
				{
					anObj.ColorRules.RemoveAt( srcInd );
					anObj.ColorRules.Insert( dstInd, srcRule );

					BeginUpdate();

					// The target index is read before the source is removed. This makes the tree
					// move match the model: dragging down places the node after the target, and
					// dragging up places it before.
					int dstIndex = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert( dstIndex, aSrcNode );
					SelectedNode = aSrcNode;

					EndUpdate();

					SetPropertyGridObject( SelectedNode );
				}
			}
		}

		/// <summary>
		/// Drops an item node into a node
		/// </summary>
		/// <param name="aSrcNode">The dragged item node</param>
		/// <param name="aDestNode">The destination node</param>
		/// <param name="e">Event info</param>
		private void DropItemNode( TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if( aSrcNode == aDestNode )
				return;

			GetCurrentReport( aSrcNode );
			GanttReportItem srcItem = (GanttReportItem)aSrcNode.Tag;
			GanttReportItem dstItem = null;
			NameableObjectArray srcArray = GetObjectItemsArray( aSrcNode.Parent );
 
			// Dropping an item on a sibling item reorders it inside the parent's Items collection,
			// the same way color rules are reordered. Every other valid target moves the item
			// under a new parent or copies it there.
			if( aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is GanttReportItem )
			{
				if( e.Effect == DragDropEffects.Move )
				{
					dstItem = aDestNode.Tag as GanttReportItem;
					int srcInd = srcArray.IndexOfObject( srcItem );
					int dstInd = srcArray.IndexOfObject( dstItem );

					if( srcInd != -1 && dstInd != -1 )
					{
						srcArray.RemoveAt( srcInd );
						srcArray.Insert( dstInd, srcItem );

						BeginUpdate();

						int dstIndex = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert( dstIndex, aSrcNode );
						SelectedNode = aSrcNode;

						EndUpdate();

						SetPropertyGridObject( SelectedNode );
					}
				}
			}
			else
			{
				// OnDragOver only allows the root or an item as a target here, so this is a live
				// Items collection.
				NameableObjectArray dstArray = GetObjectItemsArray( aDestNode );

				if( e.Effect == DragDropEffects.Move )
				{
					// Moving an item onto its own parent would change nothing, so the drop is
					// ignored.
					if( aSrcNode.Parent == aDestNode )
					{
						// Invalid move
						return;
					}

					// Dropping an item into its own subtree would detach that subtree from the
					// tree, so the drop is refused with an error.
					if( HasParent( aDestNode, aSrcNode ) )
					{
						AlfaGui.ShowError( SolTr.Translate( "The action is invalid. The target node is a child of the selected node." ) );
						return;
					}

					if( AlfaGui.ShowInfoYesNo( string.Format( "Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text ), "Designer" ) )
					{
						// Node is moved in the array
						dstItem = srcItem;
						// The item is removed from its old collection before it is added to the
						// new one, so it is never owned by two collections.
						srcArray.RemoveObject( srcItem );
					}
					else
						return;
				}
				else
				{
					// A copy is made by an XML round trip under the "Item" element name and is
					// then given a name that is unique in the target collection.
					dstItem = new GanttReportItem();
					XmlSerializableUtils.Copy( srcItem, "Item", dstItem );
					dstItem.Name = dstArray.GetUniqueName( dstItem.Name );
				}
				dstArray.Add( dstItem );

				BeginUpdate();
				// A move reuses the existing node together with its whole subtree and appends it
				// as the last child. A copy builds a fresh node, which becomes selected because
				// dstItem is passed as the object to select.
				if( e.Effect == DragDropEffects.Move )
				{
					aSrcNode.Remove();
					aDestNode.Nodes.Add( aSrcNode );
				}
				else
				{
					CreateItemNode( aDestNode, dstItem, dstItem );
				}
				aDestNode.Expand();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
		}

		/// <summary>
		/// Drops a connection node into a node
		/// </summary>
		/// <param name="aSrcNode">The dragged connection node</param>
		/// <param name="aDestNode">The destination node</param>
		/// <param name="e">Event info</param>
		private void DropConnectionNode( TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if( aSrcNode == aDestNode )
				return;

			// This local shadows the report field. Connections only live in the root's Connections
			// collection, whichever node the drop lands on.
			GanttReportDef report = GetCurrentReport( aSrcNode );
			GanttReportConnection srcConn = (GanttReportConnection)aSrcNode.Tag;
			GanttReportConnection newMeas = null;

			// Dropping on a sibling connection reorders the Connections collection using the same
			// remove-then-insert step as for color rules.
			if( aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is GanttReportConnection )
			{
				if( e.Effect == DragDropEffects.Move )
				{
					newMeas = aDestNode.Tag as GanttReportConnection;
					int srcInd = report.Connections.IndexOfObject( srcConn );
					int dstInd = report.Connections.IndexOfObject( newMeas );

					if( srcInd != -1 && dstInd != -1 )
					{
						report.Connections.RemoveAt( srcInd );
						report.Connections.Insert( dstInd, srcConn );

						BeginUpdate();

						int dstIndex = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert( dstIndex, aSrcNode );
						SelectedNode = aSrcNode;

						EndUpdate();

						SetPropertyGridObject( SelectedNode );
					}
				}
			}
			else
			{
				if( e.Effect == DragDropEffects.Move )
				{
					// Node is moved in the array
					newMeas = srcConn;
					// Because the root is the only other valid target, a move removes the
					// connection and adds it back at the end of the same collection. Its node is
					// appended as the root's last child.
					report.Connections.RemoveObject( srcConn );
				}
				else
				{
					newMeas = new GanttReportConnection();
					XmlSerializableUtils.Copy( srcConn, "Connection", newMeas );
					// The copy gets a name that is unique among the report's connections.
					newMeas.Name = report.Connections.GetUniqueName( newMeas.Name );
				}
				report.Connections.Add( newMeas );

				BeginUpdate();
				if( e.Effect == DragDropEffects.Move )
				{
					aSrcNode.Remove();
					aDestNode.Nodes.Add( aSrcNode );
				}
				else
				{
					CreateConnectionNode( aDestNode, newMeas, newMeas );
				}
				aDestNode.Expand();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
		}

		/// <summary>
		/// Drops a Milestone node into a node
		/// </summary>
		/// <param name="aSrcNode">The dragged Milestone node</param>
		/// <param name="aDestNode">The destination node</param>
		/// <param name="e">Event info</param>
		private void DropMilestoneNode( TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			if( aSrcNode == aDestNode )
				return;

			GetCurrentReport( aSrcNode );
			GanttReportMilestone srcCell = (GanttReportMilestone)aSrcNode.Tag;;
			GanttReportMilestone newCell = null;
			// The dragged milestone belongs to the item that its parent node is tagged with.
			GanttReportItem item = (GanttReportItem)aSrcNode.Parent.Tag;

			if( aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is GanttReportMilestone )
			{
				if( e.Effect == DragDropEffects.Move )
				{
					newCell = aDestNode.Tag as GanttReportMilestone;
					int srcInd = item.Milestones.IndexOfObject( srcCell );
					int dstInd = item.Milestones.IndexOfObject( newCell );

					if( srcInd != -1 && dstInd != -1 )
					{
						item.Milestones.RemoveAt( srcInd );
						item.Milestones.Insert( dstInd, srcCell );

						BeginUpdate();

						int dstIndex = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert( dstIndex, aSrcNode );
						SelectedNode = aSrcNode;

						EndUpdate();

						SetPropertyGridObject( SelectedNode );
					}
				}
			}
			else
			{
				// When the drop target is a milestone of another item, the milestone goes to that
				// milestone's item.
				TreeNode destItemNode = aDestNode.Tag is GanttReportItem ? aDestNode : aDestNode.Parent;
				GanttReportItem destItem = (GanttReportItem)destItemNode.Tag;

				if( e.Effect == DragDropEffects.Move )
				{
					// Dropping a milestone on its own item changes nothing, so the drop is
					// ignored.
					if( aSrcNode.Parent == aDestNode )
					{
						// Invalid move
						return;
					}

					if( HasParent( aDestNode, aSrcNode ) )
					{
						AlfaGui.ShowError( SolTr.Translate( "The action is invalid. The target node is a child of the selected node." ) );
						return;
					}

					// A move to another item asks for confirmation. It then leaves the source
					// item's collection and is added to the target item's collection below.
					if( AlfaGui.ShowInfoYesNo( string.Format( "Are you sure to move Milestone '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text ), "Designer" ) )
					{
						// Node is moved in the array
						newCell = srcCell;
						item.Milestones.RemoveObject( srcCell );
					}
					else
						return;
				}
				else
				{
					newCell = new GanttReportMilestone();
					XmlSerializableUtils.Copy( srcCell, "Milestone", newCell );
					newCell.Name = destItem.Milestones.GetUniqueName( newCell.Name );
				}
				destItem.Milestones.Add( newCell );

				BeginUpdate();
				// A moved node is appended as the target item's last child. A copied milestone
				// gets a new node placed by GetInsertPosition, and that node becomes selected.
				if( e.Effect == DragDropEffects.Move )
				{
					aSrcNode.Remove();
					destItemNode.Nodes.Add( aSrcNode );
				}
				else
				{
					CreateMilestoneNode( destItemNode, newCell, newCell );
				}
				destItemNode.Expand();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
		}

		#endregion


		
		#region Context Menu Handling
		/// <summary>
		/// Cut is copy followed by delete. Delete asks for confirmation, so declining it leaves the
		/// text on the clipboard and the object in place.
		/// </summary>
		private void CmCut( AlfaUniEntry anEntry )
		{
			// cut the text to the clipboard first
			CmCopy( anEntry );
			// and then delete the related object
			CmDelete( anEntry );
		}

		/// <summary>
		/// Cut is enabled under the same condition as delete, which in turn is the same as copy.
		/// </summary>
		private void CeCut( AlfaUniEntry entry )
		{
			// copy entry enabler rules
			CeDelete( entry );
		}

		private void CmCopy( AlfaUniEntry anEntry )
		{
			// initialize the output string
			string str = "";
			// create the objects needed for copy operation
			AlfaXmlWriter writer = null;
			// Serializes the selected object inside a DefFragment root element. The paste methods
			// then search that text for the first element name they recognise.
			StreamReader reader = null;

			try
			{
				// retrieve the active node
				TreeNode node = SelectedNode;
				// returns if no one node is active
				if( node == null )
					return;

				// Returning here leaves the whole method after the finally block, so the clipboard
				// is not touched.
				MemoryStream memStream = new MemoryStream();

				// create an xml writer
				writer = new AlfaXmlWriter( memStream, System.Text.Encoding.UTF8 );
				// start an xml document
				writer.WriteStartDocument();
				// write a fragment
				writer.WriteStartElement( "DefFragment" );
				// if the selected node has a semantical object
				if( node.Tag is IAlfaXmlSerializable )
					((IAlfaXmlSerializable)node.Tag).WriteXml( writer );
				// end fragment
				writer.WriteEndElement();
				// end xml document
				writer.WriteEndDocument();
				// flush the contents of writer
				writer.Flush();
				// The stream is rewound after flushing so that the reader sees the whole document
				// from its start.
				memStream.Position = 0;
				// create an XML reader
				reader = new StreamReader( memStream, System.Text.Encoding.UTF8 );
				// create the contents of the read from the buffer
				str = reader.ReadToEnd();
			}
			catch( System.Exception exc )
			{
				AlfaGui.ShowWarning( exc.Message );
			}
			finally
			{
				if( writer != null )
				// close xml writer
				writer.Close();
				// close buffer reader
				if( reader != null )
				   reader.Close();
			}
			// insert the string content to the clipboard
			try
			{
				// Passing true asks Windows Forms to keep the data on the clipboard after the
				// application exits.
				Clipboard.SetDataObject( str, true );
			}
			catch( System.Exception exc )
			{
				AlfaGui.ShowWarning( exc.Message );
			}
		}

		private void CeCopy( AlfaUniEntry entry )
		{
			// variable used to denote if the copy operation is supported
			bool bEnabled = false;
			// Copy is enabled only when a node is selected and its Tag can write itself as XML.
			TreeNode node = SelectedNode;
			// returns if no one node is selected
			if( node != null )
				// copy operation is supported if and only if the
			// selected node has a semantical object
			if( node.Tag != null && node.Tag is IAlfaXmlSerializable )
				bEnabled = true;
			// sets the result in the menu item
			entry.Enabled = bEnabled;
		}

		private void CePaste( AlfaUniEntry entry )
		{
			// variable used to denote if the paste operation is supported
			bool bEnabled = false;
			// if selected node has semantical object try to paste
			if( SelectedNode != null )
			{
				// Paste is enabled whenever the clipboard holds any text. Whether that text is a
				// valid definition is only checked when pasting, and an exception from the
				// clipboard simply leaves the entry disabled.
				try
				{
					// retrieve the clipboard contents
					IDataObject obj = Clipboard.GetDataObject();
					// if the clipboard objects denotes text
					if( obj.GetDataPresent( DataFormats.Text ) )
						bEnabled = true;
				}
				catch
				{
				}
			}
			// sets the result in the menu item
			entry.Enabled = bEnabled;
		}

		private void CmPaste( AlfaUniEntry anEntry )
		{
			// create an xml reader
			XmlTextReader reader = null;
			// Unicode text is preferred, and plain text is used as a fallback.
			try
			{
				// retrieve selected node
				TreeNode node = SelectedNode;
				// returns if no one node is selected
				if( node == null )
					return;

				// retrieve the clipboard contents
				IDataObject obj = Clipboard.GetDataObject();
				// if the clipboard objects denotes unicode text
				if( obj.GetDataPresent( DataFormats.UnicodeText ) )
					// create the xml reader from the clipboard text
					reader = new XmlTextReader( new StringReader( (string)obj.GetData( DataFormats.UnicodeText ) ) );
					// if the clipboard objects denotes text
				else if( obj.GetDataPresent( DataFormats.Text ) )
					// create the xml reader from the clipboard text
					reader = new XmlTextReader( new StringReader( (string)obj.GetData( DataFormats.Text ) ) );
				else
					// just return if no text is available
					return;

				// DTDs are not allowed in pasted text. A document that declares one throws when it
				// is read, and the catch below shows that as a warning.
				reader.DtdProcessing = DtdProcessing.Prohibit;

				// retrieve the semantical object of the selected node
				object selObj = node.Tag;

				// The selected node's type decides what the pasted XML may do. Each handler reads
				// forward to the first element it accepts and warns if there is none.
				if( selObj is GanttReportDef )
					PasteInReport( reader, node );
				else if( selObj is GanttReportItem )
					PasteInItem( reader, node );
				else if( selObj is GanttReportConnection )
					PasteInConnection( reader, node );
				else if( selObj is GanttReportConnectionQuery )
					PasteInConnectionQuery( reader, node );
				else if( selObj is GanttReportMilestone )
					PasteInMilestone( reader, node );
				else if( selObj is ReportColorRule )
					PasteInColorRule( reader, node );
			}
			catch( System.Exception exc )
			{
				AlfaGui.ShowWarning( exc.Message );
			}
			finally
			{
				// close xml reader
				if( reader != null )
					reader.Close();
			}
		}

		private void PasteInReport( XmlReader reader, TreeNode aNode )
		{
			// XmlReader.Read also steps into child elements, so the first element with a known
			// name at any depth is used. The DefFragment wrapper and any other names are passed
			// over.
			GanttReportDef report = (GanttReportDef)aNode.Tag;
			while( reader.Read() )
			{
				// just replace the root element
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name == "GanttReport" )
					{
						if( !AlfaGui.ShowWarningYesNo( "Would you like to replace the content of the report?" ) )
							return;

						// Replaces the whole report but keeps its name. The field is reassigned so
						// that OnClosing saves the new object, and the root is rebuilt in place
						// with the new report selected.
						GanttReportDef newReport = new GanttReportDef();
						newReport.ReadXml( reader );
						newReport.Name = report.Name;
						this.report = newReport;

						BeginUpdate();

						BuildReportNode( aNode, newReport, newReport );
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
					else if( reader.Name == "Item" )
					{
						// A pasted item is appended to the report's top-level items and renamed if
						// its name is already taken there.
						GanttReportItem row = new GanttReportItem();
						row.ReadXml( reader );
						row.Name = report.Items.GetUniqueName( row.Name );
						report.Items.Add( row );

						BeginUpdate();

						CreateItemNode( aNode, row, row );
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
					else if( reader.Name == "Connection" )
					{
						GanttReportConnection conn = new GanttReportConnection();
						conn.ReadXml( reader );
						conn.Name = report.Connections.GetUniqueName( conn.Name );
						report.Connections.Add( conn );

						BeginUpdate();

						CreateConnectionNode( aNode, conn, conn );
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
					else if( reader.Name == "GanttReportConnectionQuery" )
					{
						// A report holds at most one connections query. It is added if missing,
						// and otherwise the existing query node has its content replaced after
						// confirmation.
						if( report.ConnectionQuery == null )
						{
							var query = new GanttReportConnectionQuery();
							query.ReadXml( reader );
							report.ConnectionQuery = query;

							BeginUpdate();

							CreateConnectionQueryNode( aNode, query, query );
							EndUpdate();
							SetPropertyGridObject( SelectedNode );
						}
						else
						{
							var node = aNode.Nodes.Cast<TreeNode>().FirstOrDefault( n => n.Tag is GanttReportConnectionQuery );
							if( node != null )
								PasteInConnectionQueryImpl( reader, node );
						}
						return;
					}
					else if( reader.Name == "ColorRule" )
					{
						ReportColorRule rule = new ReportColorRule();
						rule.ReadXml( reader );
						rule.Name = report.ColorRules.GetUniqueName( rule.Name );
						report.ColorRules.Add( rule );
						BeginUpdate();

						CreateColorRuleNode( aNode, rule, rule );
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
				}
			}
			// Reached only when the whole clipboard text contained no element this handler
			// accepts.
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInItem( XmlReader reader, TreeNode aNode )
		{
			GetCurrentReport( aNode );
			GanttReportItem item = (GanttReportItem)aNode.Tag;
			while( reader.Read() )
			{
				// just replace the root element
				if( reader.NodeType == XmlNodeType.Element )
				{
					// Replaces the item with the pasted one, keeping the old name and the old
					// position in its parent's collection. BuildItemNode then rebuilds the node's
					// children from the new item.
					if( reader.Name == "Item" )
					{
						if( !AlfaGui.ShowWarningYesNo( "Would you like to replace Item content?" ) )
							return;

						GanttReportItem newItem = new GanttReportItem();
						newItem.ReadXml( reader );
						newItem.Name = item.Name;

						// replace in the array
						NameableObjectArray itemArray = GetObjectItemsArray( aNode.Parent );
						int ind = itemArray.IndexOfObject( item );
						itemArray.RemoveAt( ind );
						itemArray.Insert( ind, newItem );

						BeginUpdate();

						BuildItemNode( aNode, newItem, newItem );

						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
					else if( reader.Name == "Milestone" )
					{
						GanttReportMilestone cell = new GanttReportMilestone();
						cell.ReadXml( reader );
						// The pasted milestone's own name is discarded, and it is named from the
						// base "Milestone" so that it is unique within the item.
						cell.Name = item.Milestones.GetUniqueName( "Milestone" );
						item.Milestones.Add( cell );

						BeginUpdate();

						CreateMilestoneNode( aNode, cell, cell );

						EndUpdate();
						SetPropertyGridObject( SelectedNode );
						return;
					}
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInConnection( XmlReader reader, TreeNode aNode )
		{
			GanttReportDef report = GetCurrentReport( aNode );
			GanttReportConnection conn = (GanttReportConnection)aNode.Tag;
			while( reader.Read() )
			{
				// just replace the root element
				if( reader.NodeType == XmlNodeType.Element && reader.Name == "Connection" )
				{
					if( !AlfaGui.ShowWarningYesNo( "Would you like to replace Connection content?" ) )
						return;

					GanttReportConnection newConn = new GanttReportConnection();
					newConn.ReadXml( reader );
					// Keeps the old name and index, so a replacement leaves the position and label
					// of the connection unchanged.
					newConn.Name = conn.Name;

					// replace in the array
					int ind = report.Connections.IndexOfObject( conn );
					report.Connections.RemoveAt( ind );
					report.Connections.Insert( ind, newConn );

					BeginUpdate();

					BuildConnectionNode( aNode, newConn, newConn );

					EndUpdate();
					SetPropertyGridObject( SelectedNode );
					return;
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInConnectionQuery( XmlReader reader, TreeNode aNode )
		{
			while( reader.Read() )
			{
				// just replace the root element
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name == "GanttReportConnectionQuery" )
					{
						PasteInConnectionQueryImpl( reader, aNode );
						return;
					}
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		/// <summary>
		/// Shared by a paste onto the query node and by a paste of a query onto the report when a
		/// query already exists. aNode must be the query node.
		/// </summary>
		private void PasteInConnectionQueryImpl( XmlReader reader, TreeNode aNode )
		{
			var report = GetCurrentReport( aNode );
			var query = (GanttReportConnectionQuery)aNode.Tag;

			if( !AlfaGui.ShowWarningYesNo( "Would you like to replace Connection Query content?" ) )
				return;

			var newQuery = new GanttReportConnectionQuery();
			newQuery.ReadXml( reader );

			// The pasted query replaces the report's query outright. Unlike the other paste
			// methods, there is no name to carry over.
			report.ConnectionQuery = newQuery;

			BeginUpdate();

			SetNodeProperties( aNode, newQuery );

			EndUpdate();
			SetPropertyGridObject( SelectedNode );
		}

		private void PasteInMilestone( XmlReader reader, TreeNode aNode )
		{
			GetCurrentReport( aNode );
			GanttReportMilestone cell = (GanttReportMilestone)aNode.Tag;
			// A milestone node's parent is always its owning item, and that item's Milestones
			// collection is updated here.
			GanttReportItem item = (GanttReportItem)aNode.Parent.Tag;
			while( reader.Read() )
			{
				// just replace the root element
				if( reader.NodeType == XmlNodeType.Element && reader.Name == "Milestone" )
				{
					if( !AlfaGui.ShowWarningYesNo( "Would you like to replace Milestone content?" ) )
						return;

					GanttReportMilestone newCell = new GanttReportMilestone();
					newCell.ReadXml( reader );
					newCell.Name = cell.Name;

					// replace in the array
					int ind = item.Milestones.IndexOfObject( cell );
					item.Milestones.RemoveAt( ind );
					item.Milestones.Insert( ind, newCell );

					BeginUpdate();

					BuildMilestoneNode( aNode, newCell, newCell );

					EndUpdate();
					SetPropertyGridObject( SelectedNode );
					return;
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInColorRule( XmlReader reader, TreeNode aNode )
		{
			GanttReportDef report = GetCurrentReport( aNode );
			ReportColorRule item = (ReportColorRule)aNode.Tag;
			while( reader.Read() )
			{
				// just replace the root element
				if( reader.NodeType == XmlNodeType.Element && reader.Name == "ColorRule" )
				{
					if( !AlfaGui.ShowWarningYesNo( "Would you like to replace Color Rule content?" ) )
						return;

					ReportColorRule newRule = new ReportColorRule();
					newRule.ReadXml( reader );
					// Keeps the rule's name and its index among the report's color rules.
					newRule.Name = item.Name;

					// replace in the array
					int ind = report.ColorRules.IndexOfObject( item );
					report.ColorRules.RemoveAt( ind );
					report.ColorRules.Insert( ind, newRule );

					BeginUpdate();

					BuildColorRuleNode( aNode, newRule, newRule );

					EndUpdate();
					SetPropertyGridObject( SelectedNode );
					return;
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void CmDelete( AlfaUniEntry anEntry )
		{
			TreeNode node = SelectedNode;
			if( node == null )
				return;

			// The report is found through the root. The menu never offers delete on the root
			// itself, so one of the branches below applies.
			GanttReportDef report = GetCurrentReport( node );
			if( report == null )
				return;

			if( node.Tag is GanttReportItem )
			{
				if( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the item?" ) ) )
					return;

				GanttReportItem item = (GanttReportItem)node.Tag;
				// Items can be nested, so the item is removed from the collection of its parent
				// node, which is either the report or another item.
				GetObjectItemsArray( node.Parent ).RemoveObject( item );
			}
			else if( node.Tag is GanttReportConnection )
			{
				if( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the connection?" ) ) )
					return;

				GanttReportConnection conn = (GanttReportConnection)node.Tag;
				report.Connections.RemoveObject( conn );
			}
			else if( node.Tag is GanttReportMilestone )
			{
				if( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the milestone?" ) ) )
					return;

				GanttReportMilestone cell = (GanttReportMilestone)node.Tag;
				GanttReportItem item = (GanttReportItem)node.Parent.Tag;
				item.Milestones.RemoveObject( cell );
			}
			else if( node.Tag is ReportColorRule )
			{
				if( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the color rule?" ) ) )
					return;
				ReportColorRule rule = (ReportColorRule)node.Tag;
				report.ColorRules.RemoveObject( rule );
			}
			else if( node.Tag is GanttReportConnectionQuery )
			{
				if( !AlfaGui.ShowWarningYesNo( SolTr.Translate( "Would you like to delete the connections query?" ) ) )
					return;

				// The report has a single query and no collection for it, so deleting clears the
				// property. The Add Connections Query menu entry then becomes available again.
				report.ConnectionQuery = null;
			}

			DeleteOneNode( node );
		}

		/// <summary>
		/// Delete is enabled under the same condition as copy: a selected node whose object can be
		/// serialized.
		/// </summary>
		private void CeDelete( AlfaUniEntry entry )
		{
			CeCopy( entry );
		}

		private void DeleteOneNode( TreeNode aNode )
		{
			BeginUpdate();
			// The node to select next, its next sibling or else its parent, is taken before
			// Remove, because a removed node no longer has a parent. Example: deleting the last
			// color rule selects the root.
			TreeNode node = aNode.NextNode;
			if( node == null )
				node = aNode.Parent;
			aNode.Remove();
			if( node != null )
			{
				SelectedNode = node;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}

		/// <summary>
		/// Adds a new item object to the Item list
		/// </summary>
		/// <param name="anEntry">Menu entry</param>
		protected void CmAddNewItem( AlfaUniEntry anEntry )
		{
			try
			{
				if( SelectedNode == null )
					return;

				// On the root this adds a top-level item, and on an item it adds a nested one.
				NameableObjectArray arr = GetObjectItemsArray( SelectedNode );

				GanttReportItem item = new GanttReportItem();
				item.Name = arr.GetUniqueName( "Item" );

				arr.Add( item );

				BeginUpdate();
				// Passing the new item as the object to select moves the selection to its node, so
				// the grid below shows the new item.
				CreateItemNode( SelectedNode, item, item );
				if( SelectedNode != null )
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch( Exception exc )
			{
				AlfaGui.ShowError( exc.Message );
			}
		}

		/// <summary>
		/// Adds a new Milestone objet to the Milestone list
		/// </summary>
		/// <param name="anEntry">Menu entry</param>
		protected void CmAddNewMilestone( AlfaUniEntry anEntry )
		{
			try
			{
				if( SelectedNode == null )
					return;

				// The menu offers this command only on item nodes. On any other node the cast
				// throws, and the catch shows the message as an error.
				GanttReportItem item = (GanttReportItem)SelectedNode.Tag;

				GanttReportMilestone cell = new GanttReportMilestone();
				cell.Name = item.Milestones.GetUniqueName( "Milestone" );

				item.Milestones.Add( cell );

				BeginUpdate();
				CreateMilestoneNode( SelectedNode, cell, cell );
				if( SelectedNode != null )
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch( Exception exc )
			{
				AlfaGui.ShowError( exc.Message );
			}
		}
		/// <summary>
		/// Adds a new connection object to the Connections list
		/// </summary>
		/// <param name="anEntry">Menu entry</param>
		protected void CmAddNewConnection( AlfaUniEntry anEntry )
		{
			try
			{
				if( SelectedNode == null )
					return;

				GanttReportDef report = GetCurrentReport( SelectedNode );
				if( report == null )
					return;

				GanttReportConnection meas = new GanttReportConnection();
				meas.Name = report.Connections.GetUniqueName( "Connection" );

				report.Connections.Add( meas );

				BeginUpdate();
				// From the menu the selected node is the root, and the new connection node is
				// placed there by GetInsertPosition.
				CreateConnectionNode( SelectedNode, meas, meas );
				if( SelectedNode != null )
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch( Exception exc )
			{
				AlfaGui.ShowError( exc.Message );
			}
		}

		/// <summary>
		/// Adds a new color rule objet to the ColorRules list
		/// </summary>
		/// <param name="anEntry">Menu entry</param>
		protected void CmAddNewColorRule( AlfaUniEntry anEntry )
		{
			try
			{
				if( SelectedNode == null )
					return;

				// This is reached only from the root's menu, so the tag is the report itself.
				GanttReportDef anObj = (GanttReportDef)SelectedNode.Tag;
				if( anObj == null )
					return;

				ReportColorRule aRule = new ReportColorRule();
				aRule.Name = anObj.ColorRules.GetUniqueName( "Color Rule" );

				anObj.ColorRules.Add( aRule );

				BeginUpdate();
				CreateColorRuleNode( SelectedNode, aRule, aRule );
				if( SelectedNode != null )
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch( Exception exc )
			{
				AlfaGui.ShowError( exc.Message );
			}
		}

		/// <summary>
		/// Adds a connections query to the report
		/// </summary>
		/// <param name="anEntry">Menu entry</param>
		protected void CmAddConnectionsQuery( AlfaUniEntry anEntry )
		{
			try
			{
				// Does nothing unless the selected node is the report, and refuses to add a second
				// query.
				var report = SelectedNode?.Tag as GanttReportDef;
				if( report == null || report.ConnectionQuery != null )
					return;

				GanttReportConnectionQuery cset = report.ConnectionQuery = new GanttReportConnectionQuery();

				BeginUpdate();
				// The query node is appended to the root's children after any existing connections
				// and color rules. reportRoot is the root node kept by the base class.
				CreateConnectionQueryNode( reportRoot, cset, cset );
				if( SelectedNode != null )
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch( Exception exc )
			{
				AlfaGui.ShowError( exc.Message );
			}
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns imageList, so disposing it releases the image resources as well.
				if(components != null)
					components.Dispose();
			}
			base.Dispose(  disposing  );
		}


		/// <summary>
		/// Initializes the components of the designer
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomGanttReport_Designer));
			splitContainer1 = new SplitContainer();
			treeView = new TreeView();
			imageList = new ImageList( components );
			rightPanel = new System.Windows.Forms.Panel();
			propGrid = new AlfaPropertyGrid();
			objectCaptionPanel = new System.Windows.Forms.Panel();
			captionLabel = new System.Windows.Forms.Label();
			btnPanel = new System.Windows.Forms.Panel();
			btnCancel = new AlfaButtonControl();
			btnOk = new AlfaButtonControl();
			((System.ComponentModel.ISupportInitialize)(splitContainer1)).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			rightPanel.SuspendLayout();
			objectCaptionPanel.SuspendLayout();
			btnPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainer1.Location = new System.Drawing.Point( 0, 0 );
			splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			splitContainer1.Panel1.Controls.Add(this.treeView);
			// 
			// splitContainer1.Panel2
			// 
			splitContainer1.Panel2.Controls.Add(this.rightPanel);
			splitContainer1.Size = new System.Drawing.Size(834, 482);
			splitContainer1.SplitterDistance = 312;
			splitContainer1.TabIndex = 0;
			// 
			// treeView
			// 
			treeView.AllowDrop = true;
			treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			treeView.HideSelection = false;
			treeView.ImageIndex = 0;
			treeView.ImageList = this.imageList;
			treeView.Location = new System.Drawing.Point(0, 0);
			treeView.Name = "treeView";
			treeView.SelectedImageIndex = 0;
			treeView.Size = new System.Drawing.Size(312, 482);
			treeView.TabIndex = 0;
			treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
			treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
			treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
			treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			treeView.DragLeave += new System.EventHandler(this.OnDragLeave);
			treeView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			// 
			// imageList
			// 
			imageList.ImageStream = ( (ImageListStreamer)( resources.GetObject( "imageList.ImageStream" ) ) );
			imageList.TransparentColor = System.Drawing.Color.Transparent;
			imageList.Images.SetKeyName(0, "Report");
			imageList.Images.SetKeyName(1, "Cell");
			imageList.Images.SetKeyName(2, "ColorRule");
			imageList.Images.SetKeyName(3, "IndicatorRule");
			imageList.Images.SetKeyName(4, "Item");
			imageList.Images.SetKeyName(5, "Connection");
			imageList.Images.SetKeyName(6, "Sql");
			// 
			// rightPanel
			// 
			rightPanel.Controls.Add(this.propGrid);
			rightPanel.Controls.Add(this.objectCaptionPanel);
			rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			rightPanel.Location = new System.Drawing.Point(0, 0);
			rightPanel.Name = "rightPanel";
			rightPanel.Size = new System.Drawing.Size(518, 482);
			rightPanel.TabIndex = 1;
			// 
			// propGrid
			// 
			propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			propGrid.Location = new System.Drawing.Point(0, 29);
			propGrid.ModelSource = null;
			propGrid.Name = "propGrid";
			propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			propGrid.Size = new System.Drawing.Size(518, 453);
			propGrid.TabIndex = 0;
			propGrid.ToolbarVisible = false;
			// 
			// objectCaptionPanel
			// 
			objectCaptionPanel.Controls.Add(this.captionLabel);
			objectCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
			objectCaptionPanel.Location = new System.Drawing.Point(0, 0);
			objectCaptionPanel.Name = "objectCaptionPanel";
			objectCaptionPanel.Size = new System.Drawing.Size(518, 29);
			objectCaptionPanel.TabIndex = 0;
			// 
			// captionLabel
			// 
			captionLabel.AutoSize = true;
			captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			captionLabel.Location = new System.Drawing.Point(7, 6);
			captionLabel.Name = "captionLabel";
			captionLabel.Size = new System.Drawing.Size(0, 13);
			captionLabel.TabIndex = 0;
			// 
			// btnPanel
			// 
			btnPanel.Controls.Add(this.btnCancel);
			btnPanel.Controls.Add(this.btnOk);
			btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			btnPanel.Location = new System.Drawing.Point(0, 482);
			btnPanel.Name = "btnPanel";
			btnPanel.Size = new System.Drawing.Size(834, 57);
			btnPanel.TabIndex = 4;
			// 
			// btnCancel
			// 
			btnCancel.Active = false;
			btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.DrawPictureFrame = true;
			btnCancel.DropDownList = null;
			btnCancel.FlatAppearance.BorderSize = 0;
			btnCancel.FlatStyle = FlatStyle.Flat;
			btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
			btnCancel.Location = new System.Drawing.Point(742, 20);
			btnCancel.Name = "btnCancel";
			btnCancel.Picture = null;
			btnCancel.PopupAlignment = DockStyle.Left;
			btnCancel.PushButton = false;
			btnCancel.Size = new System.Drawing.Size(80, 25);
			btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
			btnCancel.TabIndex = 10;
			btnCancel.Text = "Cancel";
			btnCancel.Type = AlfaButtonControlType.Simple;
			btnCancel.UserData = null;
			btnCancel.UseVisualStyleBackColor = false;
			// 
			// btnOk
			// 
			btnOk.Active = false;
			btnOk.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
			btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
			btnOk.DialogResult = DialogResult.OK;
			btnOk.DrawPictureFrame = true;
			btnOk.DropDownList = null;
			btnOk.FlatAppearance.BorderSize = 0;
			btnOk.FlatStyle = FlatStyle.Flat;
			btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
			btnOk.Location = new System.Drawing.Point(657, 20);
			btnOk.Name = "btnOk";
			btnOk.Picture = null;
			btnOk.PopupAlignment = DockStyle.Left;
			btnOk.PushButton = false;
			btnOk.Size = new System.Drawing.Size(80, 25);
			btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			btnOk.TabIndex = 9;
			btnOk.Text = "OK";
			btnOk.Type = AlfaButtonControlType.Simple;
			btnOk.UserData = null;
			btnOk.UseVisualStyleBackColor = false;
			// 
			// CustomGanttReport_Designer
			// 
			this.AcceptButton = btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CustomGanttReport_Designer";
			this.Text = "Gantt Report Assistant";
			this.FormClosing += new FormClosingEventHandler( this.OnClosing );
			this.Load += new System.EventHandler(this.OnLoad);
			splitContainer1.Panel1.ResumeLayout( false );
			splitContainer1.Panel2.ResumeLayout( false );
			((System.ComponentModel.ISupportInitialize)(splitContainer1)).EndInit();
			splitContainer1.ResumeLayout( false );
			rightPanel.ResumeLayout( false );
			objectCaptionPanel.ResumeLayout( false );
			objectCaptionPanel.PerformLayout();
			btnPanel.ResumeLayout( false );
			this.ResumeLayout( false );
		}
		#endregion
	}
}
