/*
 * Shows a modal dialog for editing the query rule groups that a report's view keeps in its
 * ComboBox control definitions. On load it reads every ComboBox control definition into a
 * QueryGroupControl and fills a lookup of indicator types from the model. It then builds a
 * three-level tree: the report root, one node per group, and one node per rule. Selecting a node
 * puts a descriptor for its object into the property grid. The context menu, drag and drop, and
 * clipboard commands change a group's Rules list and the tree together. Closing with OK writes
 * each group back into its control definition as XML.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;

using QuanoLix;
using PrideRen;
using AlfaCore;
using BellaTra;

using ITPlanSolution;

namespace ITPlanDesign
{
	/// <summary>
	/// Summary description for ReportDesigner.
	/// </summary>
	public class BAM_PrimaryDiagramReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// Container created in InitializeComponent and disposed in Dispose; it owns the image
		/// list.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Locals

		/// <summary>
		/// Holds one QueryGroupControl for each ComboBox control definition read in OnLoad. The
		/// same list object is also the Tag of the root node, and SetNodeProperties recognises the
		/// root by comparing against this reference.
		/// </summary>
		private ArrayList queryGroups = new ArrayList();

		/// <summary>
		/// Maps an IndicatorType row reference to "EvaluationName/IndicatorName". For evaluation
		/// "A" and indicator "B" the entry is "A/B". The map is handed to each QueryRuleDescriptor.
		/// </summary>
		private Hashtable  indTypeHash = new Hashtable();
		/// <summary>
		/// Maps an evaluation type name to the list of indicator type names found under it.
		/// CreateIndicatorHash fills it.
		/// </summary>
		private Hashtable  evTypeHash  = new Hashtable();

		#endregion

		#region WinForms Controls

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView       treeView;
		private System.Windows.Forms.ImageList      imageList;
		private BellaTra.AlfaPropertyGrid        propGrid;
		private System.Windows.Forms.Panel          btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Label captionLabel;

		#endregion

		#region Constructor & Destructor

		/// <summary>
		/// Standard Konstruktor für den Formulardesigner.
		/// </summary>
		public BAM_PrimaryDiagramReportDesigner()
		{
			InitializeComponent();
			// Runs after InitializeComponent, because propGrid and captionLabel are only created
			// there.
			InitBase( propGrid, captionLabel );
		}

		/// <summary>
		/// Standard Konstruktor für den Formulardesigner.
		/// </summary>
		public BAM_PrimaryDiagramReportDesigner( AlfaModelSource aMS, AlfaReport aReport )
			: base( aMS, aReport )
		{
			InitializeComponent();
			// Same order as the parameterless constructor, so the base class receives the grid and
			// label after they exist.
			InitBase( propGrid, captionLabel );
		}

		/// <summary>
		/// Static method for easier use of the dialog.
		/// </summary>
		public static bool Start( System.Windows.Forms.Control aParent, AlfaModelSource ms, AlfaReport aReport )
		{
			// A report with an empty View string is rejected before any dialog is built.
			if ( aReport.View == "" ) 
				throw new AlfaSolutionException( ITPlanSolution.SolTr.Translate( "You must first create a view for the report." ) );

			BAM_PrimaryDiagramReportDesigner d = new BAM_PrimaryDiagramReportDesigner( ms, aReport );
			// Blocks until the dialog closes, so Dispose only runs after OnClosing has written the
			// changes back.
			DialogResult res = d.ShowDialog( aParent );
			d.Dispose();

			// Only Cancel counts as a refusal. Any other dialog result makes Start return true.
			if ( res == DialogResult.Cancel )
				return false;

			return true;
		}

		#endregion

		#region event handler

		private void OnLoad(object sender, System.EventArgs e)
		{
			// Built before the groups are read, so it is ready when a rule node first shows its
			// descriptor.
			CreateIndicatorHash();
			// Read the layout of the report and fill in the report objects.
			AlfaViewDef viewDef = alfaReport.ViewDef;
			// When the report has no view definition, a custom report view is created from the
			// model source. If that also yields null, no groups are read.
			if ( viewDef == null )
				viewDef = alfaReport.CreateCustomReportView( ms );
			if ( viewDef != null )
			{
				AlfaControlDefArray controlDefs = viewDef.GetAllControls();
				for ( int i = 0; i < controlDefs.Count; i++ )
				{
					AlfaControlDef controlDef = controlDefs[ i ];
					// Only ComboBox controls carry a query group. Controls of every other type are
					// skipped.
					if ( controlDef.Type.Equals( "ComboBox" ) )
					{
						QueryRuleGroup.QueryGroupControl queryGroup = new QueryRuleGroup.QueryGroupControl( controlDef );
						// Read loads the group's stored definition from the control definition
						// before the group is listed.
						queryGroup.Read();
						queryGroups.Add( queryGroup );
					}
				}
			}
		
			// With no ComboBox controls the tree is never built and stays empty.
			if ( queryGroups.Count > 0 ) 
				RescanTree( null );
		}

		private void CreateIndicatorHash()
		{
			// Queries IndicatorType joined to EvaluationType, returning both names for each
			// indicator.
			AlfaSql sql = new AlfaSql( "IndicatorType", "EvaluationType.Name,IndicatorType.Name" );
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet set = ms.GetDataSet( sql );
			int evIndex = set.GetColIndex( "EvaluationType.Name" );
			int indIndex = set.GetColIndex( "IndicatorType.Name" );
			for ( int i = 0; i < set.Count; i++ )
			{
				AlfaReference indRef = set[i].Reference;
				// The false argument is passed unchanged to GetString for both name columns.
				string evType = set[i].GetString( evIndex, false );
				string indType = set[i].GetString( indIndex, false );
				string indEvType = evType+"/"+indType;
				// Keyed by the row's reference, so a second row with the same reference overwrites
				// the first.
				indTypeHash[ indRef ] = indEvType;
				// The first row of an evaluation type creates its list. Later rows with that
				// evaluation type add to the same list through Adjoin.
				AlfaStrArray indList = (AlfaStrArray)evTypeHash[ evType ];
				if ( indList == null )
				{
					indList = new AlfaStrArray();
					evTypeHash[ evType ] = indList;
				}
				indList.Adjoin( indType );
			}
		}

		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Write-back happens only on OK. Cancelling leaves every control definition as it was.
			if ( this.DialogResult == DialogResult.OK )
			{
				// Save the report layout
				for ( int i = 0; i < queryGroups.Count; i++ )
				{
					QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )queryGroups[ i ];
					QueryRuleGroup queryRuleGroup = queryGroup.RuleGroup;
					AlfaControlDef controlDef = queryGroup.ControlDef;
					// Name and caption are copied back for every group, whether or not it has
					// rules.
					controlDef.Name = queryRuleGroup.Name;
					controlDef.Caption = queryRuleGroup.Caption;
					// A group with at least one rule stores its XML as a string value. It also
					// gets an OnGetQueryGroup method bound to the OnGetControlData event, unless
					// some method for that event already exists. Note that the existence check
					// looks up the event type, while removal below looks up the method name.
					if ( queryRuleGroup.Rules.Count > 0 )
					{
						string xmlString = queryRuleGroup.ToXmlString();
						controlDef.XmlDef = xmlString;
						controlDef.ValueType = AlfaValueType.String;
						if ( controlDef.Methods.FindByType( "OnGetControlData" ) == null )
						{
							AlfaMethod getColorMethod = new AlfaMethod( "OnGetQueryGroup", "OnGetControlData" );
							controlDef.Methods.Add( getColorMethod );
						}
					}
					else
					{
						// A group with no rules loses its XML and its OnGetQueryGroup method.
						controlDef.XmlDef = "";
						AlfaMethod method = controlDef.Methods.Find( "OnGetQueryGroup" );
						if ( method != null )
						{
							controlDef.Methods.Remove( method );
						}
					}
				}
			}
		}

		public TreeNodeCollection Nodes
		{
			get { return treeView.Nodes; }
		}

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

		protected TreeNode GetNodeAt( System.Drawing.Point aPoint )
		{
			return treeView.GetNodeAt( aPoint );
		}

		private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Both the grid and the caption follow the newly selected node.
			SetPropertyGridObject( SelectedNode );
			SetGridCaption( SelectedNode );
		}

		/// <summary>
		/// Rebuilds the whole tree from queryGroups. The node whose object is the same reference as
		/// aSelObj becomes selected; if nothing matches, the root is selected.
		/// </summary>
		public void RescanTree( object aSelObj )
		{
			try
			{
				// Errors collected during a rebuild replace those from the previous one.
				errors.Clear();

				Cursor oldCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				BeginUpdate();
				this.Nodes.Clear();

				// Create report root
				reportRoot = this.Nodes.Add( alfaReport.Name );
				// The Tag is set before BuildReportNode, which sets it again through
				// SetNodeProperties.
				reportRoot.Tag = queryGroups;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";
				BuildReportNode( reportRoot, queryGroups, aSelObj );

				EndUpdate();
				this.Cursor = oldCursor;
				reportRoot.Expand();
				if ( SelectedNode == null ) SelectedNode = reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch ( Exception exc )
			{
				// EndUpdate is repeated here because an exception skips the call in the try block.
				// Without it the tree would stay frozen.
				EndUpdate();
				errors.Add( exc.Message );
			}
			finally
			{
				// The cursor is reset to Default in every case, which also overrides the restored
				// oldCursor.
				Cursor = Cursors.Default;
			}
		}

		private void SetNodeProperties( TreeNode aNode, object aSemObj )
		{
			// The root branch has no return. That is harmless, because the ArrayList matches
			// neither of the type tests that follow.
			if ( aSemObj == queryGroups )
			{
				aNode.Tag = aSemObj;
				// Image keys must match the names registered on imageList in InitializeComponent.
				aNode.Text = alfaReport.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}
			if ( aSemObj is QueryRuleGroup.QueryGroupControl )
			{
				QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )aSemObj;
				aNode.Tag = queryGroup;
				// The node text comes from ToString, replacing the Name used when the node was
				// added.
				aNode.Text = queryGroup.ToString();
				aNode.ImageKey = "Cell";
				aNode.SelectedImageKey = "Cell";
				return;
			}
			if ( aSemObj is QueryRule )
			{
				QueryRule   queryRule = ( QueryRule )aSemObj;
				aNode.Tag = queryRule;
				aNode.Text = queryRule.ToString();
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}
		}

		private void BuildReportNode( TreeNode aNode, ArrayList anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );

			for ( int i = 0; i < anObj.Count; i++ )
			{
				// Every element is cast to QueryGroupControl. Any other object in queryGroups
				// would make the cast throw, and RescanTree would catch it.
				QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )anObj[ i ];
				CreateQueryGroupControlNode( aNode, queryGroup, aSelObj );
			}
		}

		private void CreateQueryGroupControlNode( TreeNode aParentNode, QueryRuleGroup.QueryGroupControl anObj, object aSelObj )
		{
			TreeNode node = aParentNode.Nodes.Add( anObj.Name );
			// Selection matches by reference, not by name.
			if ( anObj == aSelObj ) SelectedNode = node;
			BuildQueryGroupControlNode( node, anObj, aSelObj );
		}

		private void BuildQueryGroupControlNode( TreeNode aNode, QueryRuleGroup.QueryGroupControl anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );

			for ( int i = 0; i < anObj.Rules.Count; i++ )
			{
				QueryRule queryRule = anObj.Rules[ i ];
				CreateQueryRuleNode( aNode, queryRule, aSelObj );
			}
		}

		private void CreateQueryRuleNode( TreeNode aParentNode, QueryRule anObj, object aSelObj )
		{
			TreeNode node = aParentNode.Nodes.Add( anObj.Name );
			if ( anObj == aSelObj ) SelectedNode = node;
			BuildQueryRuleNode( node, anObj, aSelObj );
		}

		private void BuildQueryRuleNode( TreeNode aNode, QueryRule anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeProperties( aNode, anObj );
		}

		private bool HasParent( TreeNode aNode, TreeNode aParentNode )
		{
			// Walks up from aNode and returns true as soon as any ancestor is aParentNode. Because
			// a root's parent is null, passing null for aParentNode returns true for any non-null
			// node.
			bool retVal = false;
			while ( aNode != null )
			{
				if ( aNode.Parent == aParentNode )
				{
					retVal = true;
					break;
				}
				aNode = aNode.Parent;
			}
			return retVal;
		}

		private void SetPropertyGridObject( TreeNode aNode )
		{
			// aktuelle Anzeige löschen
			captionLabel.Text = "";
			if ( propGrid == null ) return;
			if ( aNode == null ) return;

			// aktuell angezeigtes Objekt löschen
			propGrid.SelectedObject = null;

			captionLabel.Text = aNode.Text;

			AlfaObjDescriptor od = null;
			if ( aNode.Tag is QueryRuleGroup.QueryGroupControl )
			{
				QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )aNode.Tag;
				// Each selection builds a fresh descriptor and subscribes OnNodeChanged, so
				// property edits flow back into the tree. The root node gets no descriptor and
				// leaves the grid empty.
				od = new QueryGroupControlDescriptor( propGrid, queryGroup );
				propGrid.SelectedObject = od;
				od.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
				return;
			}
			if ( aNode.Tag is QueryRule )
			{
				QueryRule queryRule = ( QueryRule )aNode.Tag;
				// Rule descriptors also receive the indicator type map.
				od = new QueryRuleDescriptor( propGrid, queryRule, indTypeHash );
				propGrid.SelectedObject = od;
				od.OnMemberChangeEvent += new AlfaObjDescrEventHandler( OnNodeChanged );
				return;
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode node = SelectedNode;
			if ( node == null ) return;
			object aSemObj = SelectedNode.Tag;
			// An object of type IIxviDexInfo has its TechInfo marked as changed on every edit.
			if ( aSemObj is IIxviDexInfo ) 
			{
				IIxviDexInfo techObj = ( IIxviDexInfo )aSemObj;
				techObj.TechInfo.ChangeTechInfo();
			}
			// Only a change to Name or ClassName can change the node text, so only those two
			// properties refresh the node.
			if ( e.Property.Name == "Name" || e.Property.Name == "ClassName" )
			{
				BeginUpdate();
				SetNodeProperties( SelectedNode, node.Tag );
				EndUpdate();
			}
			propGrid.Refresh();
		}
	
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only the right button opens a menu. Clicking empty space does nothing.
			if ( e.Button != MouseButtons.Right ) return;
			TreeNode node = GetNodeAt( new System.Drawing.Point( e.X, e.Y ) );
			if ( node == null ) return;
			
			// Immer zuerst ein Select simulieren
			SelectedNode = node;

			// A new menu is built on each click. On the root node it has no entries but is still
			// shown.
			currentContextMenu = new AlfaContextMenu();
			AlfaUniEntry entry = null;
			if ( node.Tag is QueryRuleGroup.QueryGroupControl )
			{
				// Group nodes offer only Add New Rule.
				entry = new AlfaUniEntry( "addNewRule", "Add New Rule", null, false );
				entry.Handler += new ActionHandler( CmAddNewQueryRule );
				currentContextMenu.Entries.Add( entry );
			}
			if ( node.Tag is QueryRule )
			{
				// Rule nodes get Cut, Copy, Paste and Delete. Each entry has an enabler that is
				// evaluated separately.
				entry = AlfaMenuManager.CreateCutEntry();
				entry.Handler += new ActionHandler( CmCut );
				entry.Enabler += new ItemEnabler( CeCut );
				currentContextMenu.AddEntry( entry );
				//
				entry = AlfaMenuManager.CreateCopyEntry();
				entry.Handler += new ActionHandler( CmCopy );
				entry.Enabler += new ItemEnabler( CeCopy );
				currentContextMenu.AddEntry( entry );
				//
				entry = AlfaMenuManager.CreatePasteEntry();
				entry.Handler += new ActionHandler( CmPaste );
				entry.Enabler += new ItemEnabler( CePaste );
				currentContextMenu.AddEntry( entry );
				//
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler( CmDelete );
				entry.Enabler += new ItemEnabler( CeDelete );
				currentContextMenu.AddEntry( entry );
			}
			currentContextMenu.Show( this, new System.Drawing.Point( e.X, e.Y ) );
		}

		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		}

		#region Drag Engine
		private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// Right-button drags are ignored, so right clicks reach the context menu instead.
			if ( e.Button == MouseButtons.Right ) return;
			TreeNode node = ( TreeNode )e.Item;
			if ( node.Tag == null || node.Tag is string ) return;
			// Only rule nodes can be dragged. Groups and the root stay fixed.
			if ( node.Tag is QueryRule )
			{
				SelectedNode = node;
				DoDragDrop( e.Item, DragDropEffects.Move|DragDropEffects.Copy );
			}
		}

		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Move is only a starting value; OnDragOver sets the real effect as the pointer moves.
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave(object sender, System.EventArgs e)
		{
		}
	
		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{	
			// Starts as None, so any target not matched below refuses the drop.
			e.Effect = System.Windows.Forms.DragDropEffects.None;
			System.Drawing.Point newPoint = PointToClient( new System.Drawing.Point( e.X, e.Y ) );
			TreeNode destinationNode = GetNodeAt( newPoint );
			if ( destinationNode == null ) return;
			// Distance from the form's bottom edge to the pointer, in client coordinates. With
			// Height 539, a pointer at Y=400 gives 139, below 269, so the next node is scrolled
			// into view. A pointer at Y=100 gives 439, so the previous node is revealed.
			int Disty = ( Height - newPoint.Y );
			if ( Disty < ( Height / 2 ) && Disty > 0 )
			{
				TreeNode destinationNode1 = GetNodeAt( newPoint );
				if ( destinationNode1.NextVisibleNode != null ) destinationNode1.NextVisibleNode.EnsureVisible();
			}
			if ( Disty > ( Height / 2 ) && Disty < Height )
			{
				TreeNode destinationNode2 = GetNodeAt( newPoint );
				if ( destinationNode2.PrevVisibleNode != null ) destinationNode2.PrevVisibleNode.EnsureVisible();
			}
			if ( e.Data.GetDataPresent( "System.Windows.Forms.TreeNode", false ) )
			{
				TreeNode sourceNode = ( TreeNode ) e.Data.GetData( "System.Windows.Forms.TreeNode" );
				try
				{
					if ( sourceNode.Tag == null || sourceNode.Tag is String ) return;
				}
				catch ( Exception exc )
				{
					Console.WriteLine( exc.Message );
					return;
				}
				if ( sourceNode.Tag is QueryRule )
				{
					if ( destinationNode.Tag is QueryRuleGroup.QueryGroupControl )
					{
						// A rule over a group copies when KeyState bit 8 (the CTRL key) is set,
						// and moves otherwise.
						e.Effect = ( e.KeyState & 8 )>0? DragDropEffects.Copy: DragDropEffects.Move;
						return;
					}
					// A rule over another rule may only move, and only within the same group; this
					// is how reordering works.
					if ( destinationNode.Tag is QueryRule && sourceNode.Parent == destinationNode.Parent )
					{
						e.Effect = DragDropEffects.Move;
						return;
					}
				}
			}
		}

		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if ( e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false) )
			{
				System.Drawing.Point point = PointToClient( new System.Drawing.Point( e.X, e.Y ) );
				TreeNode destinationNode = GetNodeAt( point );
				if ( destinationNode == null ) return;
				TreeNode sourceNode = ( TreeNode )e.Data.GetData( typeof( TreeNode ) );
				if ( sourceNode == null ) return;
				// The destination must carry an object. The root and group nodes always do after
				// SetNodeProperties.
				if ( destinationNode == null || destinationNode.Tag == null ) return;
				if ( sourceNode.Tag is QueryRule ) 
					DropQueryRuleNode( sourceNode, destinationNode, e );
			}
		}

		private void DropQueryRuleNode( TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e )
		{
			// Dropping a node onto itself changes nothing.
			if ( aSrcNode == aDestNode ) return;
			QueryRule srcRule = ( QueryRule )aSrcNode.Tag;
			QueryRule destRule = null;
			QueryRuleGroup.QueryGroupControl srcGroup = ( QueryRuleGroup.QueryGroupControl )aSrcNode.Parent.Tag;
			// Reorders within one group. For rules [A,B,C], dropping A onto C gives srcInd 0 and
			// destInd 2. Removing A leaves [B,C], and inserting at 2 gives [B,C,A]. The tree index
			// is taken before aSrcNode.Remove(), so the tree ends in the same order.
			if ( aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is QueryRule )
			{
				if ( e.Effect == DragDropEffects.Move )
				{
					// Gleicher Parent, Reihenfolge innerhalb des Parents ändern
					destRule = ( QueryRule )aDestNode.Tag;
					int srcInd = srcGroup.Rules.IndexOfObject( srcRule );
					int destInd = srcGroup.Rules.IndexOfObject( destRule );
					if ( srcInd != -1 && destInd != -1 )
					{
						srcGroup.Rules.RemoveAt( srcInd );
						srcGroup.Rules.Insert( destInd, srcRule );
						// Im Baum die Nodes umsortieren
						BeginUpdate();
						int insertInd = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert( insertInd, aSrcNode );
						SelectedNode = aSrcNode;
						EndUpdate();
						SetPropertyGridObject( SelectedNode );
					}
				}
				return;
			}
			// In every other case the destination is treated as the target group.
			QueryRuleGroup.QueryGroupControl destGroup = ( QueryRuleGroup.QueryGroupControl )aDestNode.Tag;
			if ( e.Effect == DragDropEffects.Move )
			{
				// Moving a rule onto the group that already holds it is ignored.
				if ( aSrcNode.Parent == aDestNode ) return;
				if ( !AlfaGui.ShowInfoYesNo( string.Format( "Are you sure to move Rule '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text ), "Designer" ) ) return;
				destRule = srcRule;
				// A move transfers the same rule object; its old group drops it before the new
				// group adds it.
				srcGroup.Rules.RemoveObject( srcRule );
			}
			else
			{
				// Es kopieren. Der Benutzer hat die CTRL-Taste gedrückt
				destRule = new QueryRule();
				// A copy is a deep copy made through the rule's XML form. It is renamed so its
				// name is unique within the destination group.
				XmlSerializableUtils.Copy( srcRule, "QueryRule", destRule );
				destRule.Name = destGroup.Rules.GetUniqueName( destRule.Name );
			}
			destGroup.Rules.Add( destRule );
			BeginUpdate();
			if ( e.Effect == DragDropEffects.Move )
			{
				// The existing node is moved, keeping its selection. A copy instead gets a new
				// node, which CreateQueryRuleNode selects.
				aSrcNode.Remove();
				aDestNode.Nodes.Add( aSrcNode );
			}
			else
			{
				CreateQueryRuleNode( aDestNode, destRule, destRule );
			}
			aDestNode.Expand();
			EndUpdate();
			// propGrid neu mit der (evtl. angeklickten) Node setzen
			SetPropertyGridObject( SelectedNode );
		}
		#endregion

		private void CmCut( AlfaUniEntry anEntry )
		{
			// Cut is a copy followed by a delete. If the delete confirmation is declined, the rule
			// stays but its XML is already on the clipboard.
			CmCopy( anEntry );
			CmDelete( anEntry );
		}

		private void CeCut( AlfaUniEntry entry )
		{
			// Cut is enabled under the same test as Delete, which is the Copy test.
			CeDelete( entry );
		}

		private void CmCopy( AlfaUniEntry anEntry )
		{
			string str = "";
			StreamReader reader	= null;
			AlfaXmlWriter writer = null;
			try
			{
				TreeNode node = SelectedNode;
				if ( node == null ) return;
				//
				MemoryStream stream = new MemoryStream();
				writer = new AlfaXmlWriter( stream, Encoding.UTF8 );
				writer.WriteStartDocument();
				// The object's XML is wrapped in a DefFragment element. The paste handlers scan
				// for a QueryRule element inside it.
				writer.WriteStartElement( "DefFragment" );
				//
				if ( node.Tag is IAlfaXmlSerializable ) 
					( ( IAlfaXmlSerializable ) node.Tag ).WriteXml( writer );
				//
				writer.WriteEndElement();
				writer.WriteEndDocument();
				//
				writer.Flush();
				// The stream is rewound after flushing so the reader sees the whole document.
				stream.Position = 0;
				reader = new StreamReader( stream, Encoding.UTF8 );
				str = reader.ReadToEnd();
			}
			catch ( Exception exc )
			{
				AlfaGui.ShowWarning( exc.Message );
				return;
			}
			finally
			{
				// Both writers are closed in finally, including when the node is null and the
				// method returns early.
				if ( writer != null ) writer.Close();
				if ( reader != null ) reader.Close();
			}
			try
			{
				// The true argument keeps the text on the clipboard after the application exits.
				Clipboard.SetDataObject( str, true );
			}
			catch ( Exception exc )
			{
				AlfaGui.ShowWarning( exc.Message );
			}
		}

		private void CeCopy( AlfaUniEntry entry )
		{
			bool enable = false;
			TreeNode node = SelectedNode;
			// Copy is enabled only for objects that can serialise themselves to XML, which
			// excludes the root node.
			if ( node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable )
				enable = true;
			entry.Enabled = enable;
		}

		private void CePaste( AlfaUniEntry entry )
		{
			bool enable = false;
			if ( SelectedNode != null )
			{
				try
				{
					// Any text on the clipboard enables Paste; whether it parses is only checked
					// in CmPaste. Clipboard exceptions leave the entry disabled.
					if ( Clipboard.GetDataObject().GetDataPresent( DataFormats.Text ) ) 
						enable = true;
				}
				catch
				{
				}
			}
			entry.Enabled = enable;
		}

		private void CmPaste(AlfaUniEntry anEntry)
		{
			XmlTextReader reader = null;
			try
			{
				TreeNode node = SelectedNode;
				if ( node == null ) return;
				IDataObject data = Clipboard.GetDataObject();
				// Unicode text is preferred, with plain text as a fallback. If neither format is
				// present, nothing happens.
				if ( data.GetDataPresent( DataFormats.UnicodeText ) ) 
					reader = new XmlTextReader( new StringReader( ( string )data.GetData( DataFormats.UnicodeText ) ) );
				else
				{
					if ( !data.GetDataPresent( DataFormats.Text ) ) return;
					reader = new XmlTextReader( new StringReader( ( string )data.GetData( DataFormats.Text ) ) );
				}
				// With no resolver, external references in the pasted XML are not fetched.
				reader.XmlResolver = null;
				// The selected node's type decides what pasting means: on a group it adds a rule,
				// on a rule it replaces that rule. The root node ignores the paste.
				if ( node.Tag is QueryRuleGroup.QueryGroupControl )
				{
					PasteInQueryGroupControl( reader, node );  
				}
				//
				if ( node.Tag is QueryRule )
				{
					PasteInQueryRule( reader, node );
				}
			}
			catch ( Exception e )
			{
				AlfaGui.ShowWarning( e.Message );
			}
			finally
			{
				if ( reader != null ) reader.Close();
			}
		}

		private void PasteInQueryGroupControl( XmlReader reader, TreeNode aNode )
		{
			QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )aNode.Tag;
			// Reads forward to the first QueryRule element at any depth. Only that one rule is
			// pasted, even if the clipboard holds several.
			while ( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "QueryRule" )
				{
					QueryRule aQueryRule = new QueryRule();
					aQueryRule.ReadXml( reader );
					// The pasted rule is renamed if its name is already taken in this group.
					aQueryRule.Name = queryGroup.Rules.GetUniqueName( aQueryRule.Name );
					queryGroup.Rules.Add( aQueryRule );
					BeginUpdate();
					CreateQueryRuleNode( aNode, aQueryRule, aQueryRule );
					EndUpdate();
					SetPropertyGridObject( SelectedNode );
					return;
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void PasteInQueryRule( XmlReader reader, TreeNode aNode )
		{
			QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )aNode.Parent.Tag;
			QueryRule aQueryRule = ( QueryRule )aNode.Tag;
			while ( reader.Read() )
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name == "QueryRule" )
				{
					// Replacing asks the user first. Declining leaves both the rule and the tree
					// unchanged.
					if ( AlfaGui.ShowWarningYesNo( "Would you like to replace the content of the color rule?" ) == false ) return;
					QueryRule replacementRule = new QueryRule();
					replacementRule.ReadXml( reader );
					// The replacement keeps the old rule's name and list position, so the node's
					// place in the tree stays correct.
					replacementRule.Name = aQueryRule.Name;
					int ind = queryGroup.Rules.IndexOfObject( aQueryRule );
					queryGroup.Rules.RemoveAt( ind );
					queryGroup.Rules.Insert( ind, replacementRule );
					BeginUpdate();
					// The existing node is re-tagged with the new rule rather than being
					// recreated.
					BuildQueryRuleNode( aNode, replacementRule, replacementRule );
					EndUpdate();
					SetPropertyGridObject( SelectedNode );
					return;
				}
			}
			AlfaGui.ShowWarning( Tr.Translate( "Clipboard does not contain a valid definition." ) );
		}

		private void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode node = SelectedNode;
			if ( node == null ) return;

			// Only rule nodes are confirmed and removed from their group's list. OnMouseDown
			// offers Delete only on rule nodes.
			if ( node.Tag is QueryRule )
			{
				if ( AlfaGui.ShowWarningYesNo( ITPlanSolution.SolTr.Translate( "Would you like to delete the rule?" ) ) == false ) return;
				QueryRule queryRule = ( QueryRule )node.Tag;
				if ( node.Parent.Tag is QueryRuleGroup.QueryGroupControl )
				{
					QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )node.Parent.Tag;
					queryGroup.Rules.RemoveObject( queryRule );
				}
			}
			DeleteOneNode( node );
		}

		private void CeDelete( AlfaUniEntry entry )
		{
			CeCopy( entry );
		}

		private void DeleteOneNode( TreeNode aNode )
		{
			BeginUpdate();
			// After deletion the next sibling is selected, or the parent when the node was the
			// last child.
			TreeNode selectNode = aNode.NextNode;
			if ( selectNode == null ) selectNode = aNode.Parent;
			aNode.Remove();
			if ( selectNode != null ) 
			{
				SelectedNode = selectNode;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}

		protected void CmAddNewQueryRule( AlfaUniEntry anEntry )
		{
			try
			{
				if ( SelectedNode == null ) return;
				// The selected node must be a group. If its Tag is another type, the cast throws
				// and ShowError reports it.
				QueryRuleGroup.QueryGroupControl queryGroup = ( QueryRuleGroup.QueryGroupControl )SelectedNode.Tag;
				if ( queryGroup == null ) return;
				QueryRule newQueryRule = new QueryRule();
				// New rules are named from "Rule", made unique within the group.
				newQueryRule.Name = queryGroup.Rules.GetUniqueName( "Rule" );
				queryGroup.Rules.Add( newQueryRule );
				BeginUpdate();
				// Passing the new rule as the selection target makes its node the selected one.
				CreateQueryRuleNode( SelectedNode, newQueryRule, newQueryRule );
				if ( SelectedNode != null ) SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject( SelectedNode );
			}
			catch ( Exception e )
			{
				AlfaGui.ShowError( e.Message );
			}
		}

		#endregion // End of event handler

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container is released only on an explicit dispose, before the base
			// class cleans up.
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BAM_PrimaryDiagramReportDesigner));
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
			this.imageList.Images.SetKeyName(5, "SizeRule");
			this.imageList.Images.SetKeyName(6, "Sql");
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
			// BAM_PrimaryDiagramReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "BAM_PrimaryDiagramReportDesigner";
			this.Text = "Primary Diagram Report Assistant";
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
