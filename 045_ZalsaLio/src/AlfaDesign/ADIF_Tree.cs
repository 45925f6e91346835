using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using ADIF_Debugger;
using QuanoLix;
using AlfaCore;
using AlfaCore.ADIF.ADIF_SchemeAnalysis;
using BellaTra;

namespace AlfaDesign
{
   public partial class ADIF_Tree : AlfaDesignExplorer
	{
		/// <summary>
		/// Holds designer components; Dispose releases it only when it has been assigned.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Root of the scheme branch; RescanTree replaces it on every rebuild, and CreateSchemeNode
		/// and RemoveEmptyGroups search its children for group nodes.
		/// </summary>
		private TreeNode adifRoot;
		private TreeNode mmRoot;
      
		/// <summary>
		/// Tag marking a group folder, so group folders can be told apart from scheme nodes whose
		/// text might be the same.
		/// </summary>
		private const string GROUP = "Group";
      
      /// <summary>
      /// Cached scheme list from the ADIF manager; CmRereadFromDb sets it to null so the next
      /// RescanTree fetches the list again after the database read.
      /// </summary>
      private ADIF_SchemeArray schemes;

		private ADIF_Scheme_TableUsageAnalyzer _tableUsageAnalyzer;
        private DatabaseTableUsageModel.DatabaseTableUsageOrderingProvider _tableUsageOrderingProvider;

		/// <summary>
		/// Created on first access with the current ModelSource and reused afterwards, so it picks
		/// up the ModelSource current at that first access.
		/// </summary>
		private ADIF_Scheme_TableUsageAnalyzer TableUsageAnalyzer
	       => _tableUsageAnalyzer ??= new ADIF_Scheme_TableUsageAnalyzer(this.ModelSource);

		/// <summary>
		/// Lazily created like the analyzer above; BuildTableUsageNode asks it for the display
		/// order of table usage entries.
		/// </summary>
		private DatabaseTableUsageModel.DatabaseTableUsageOrderingProvider TableUsageOrderingProvider
			=> _tableUsageOrderingProvider ??= new DatabaseTableUsageModel.DatabaseTableUsageOrderingProvider(this.ModelSource);

      private string importSchemeXSD = "";
      private string exportSchemeXSD = "";
      /// <summary>
      /// A single instance shared as the Tag of every "Parameters" folder, so all such folders
      /// carry the same Tag object.
      /// </summary>
      private NamedTObject<string> _paramsNode = new NamedTObject<string>("Parameters", "Parameters");

		public ADIF_Tree(BellaTra.AlfaDesignManager aMngr) 
         : base( aMngr )
		{
         // Runs the designer setup first, so the property assignments below take precedence over
         // anything it sets on the same properties.
         InitializeComponent();
                                 
			this.Cursor	= Cursors.Default;
			this.Dock	= DockStyle.Fill;
			this.Font	= new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.FullRowSelect  = true;
         this.HideSelection = false;
			this.Size			= new System.Drawing.Size(192, 309);
			this.ImageList		= fullImageList;
			this.BackColor		= ColorTranslator.FromHtml("#FFFFF5");
			
			this.AllowDrop		= true;
                  
         this.AllowRereadFromDb = true;
         
         // The design tree manager is bound to the runtime model source and to this tree;
         // SetNodeImage delegates icon choice to it.
         dtm = new ADIF_DesignTreeManager(AlfaCore.AlfaRunTimeEnv.ModelSource, this);
		}

		private void InitializeComponent()
		{
			// 
			// ADIF_Tree
			// 
			this.LineColor = System.Drawing.Color.Black;
			this.ResumeLayout(false);

		}
        
		/// <summary>
		/// The standard dispose pattern: managed components are released only on an explicit
		/// Dispose, never from the finalizer path.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

      protected override void CmRescanTree(AlfaUniEntry anEntry)
      {
         // Passing null makes RescanTree fall back to the Tag of the currently selected node, so
         // the selection survives the rescan.
         RescanTree( null );
      }

      protected override void CmRereadFromDb(AlfaUniEntry anEntry)
      {
         // The schemes are re-read from the database first, then the cache is dropped; the rescan
         // must come last so it builds from the fresh list.
         ms.ExpandManager.ADIFManager.ReadFromDatabase();
         schemes = null;
         RescanTree( null );
      }

      /// <summary>
      /// Base OnGotFocus is called first. The property grid is then synced with
      /// whatever node is currently selected.
      /// </summary>
      protected override void OnGotFocus(System.EventArgs e)	
      {
			base.OnGotFocus( e );
			TreeNode theNode = SelectedNode;
			SetPropertyGridObject( theNode );   
         // Focus is requested again after the grid update.
         Focus();
      }
      
      protected override void OnAfterSelect(TreeViewEventArgs e)
      {
			base.OnAfterSelect( e );
			SetPropertyGridObject( this.SelectedNode );
         // Sets the grid caption after the property grid object has been replaced.
         SetGridCaption();
         Focus();
      }
      
		public override void RescanTree( object aSelObj )
      {
			try
			{
            // Errors from a previous rebuild are discarded so the list only reflects this run.
            errors.Clear();
            if (aSelObj == null  &&  this.SelectedNode is not null)
               aSelObj = this.SelectedNode.Tag;
            // Clearing the selection before nodes are rebuilt lets the Create* methods set
            // SelectedNode for the node whose object matches aSelObj; if none matches, the code
            // further down falls back to adifRoot.
            this.SelectedNode = null;

            Cursor csr      = this.Cursor;
            this.Cursor     = Cursors.WaitCursor;

            // BeginUpdate pairs with EndUpdate further down. If an exception occurs in between,
            // EndUpdate is called in the catch block and the cursor is reset in finally.
            BeginUpdate();
            this.Nodes.Clear();
				
            adifRoot             = Nodes.Add( Tr.Translate("ADIF Schemes") );
            adifRoot.Tag         = "ADIF";
            adifRoot.ImageKey    = "Folder";
            adifRoot.SelectedImageKey = "Folder";
            // in ADIF subtree will be rebuild all ADIF schemes
            mmRoot               = Nodes.Add( Tr.Translate("Meta-Model") );
            mmRoot.Tag           = "METAMODEL";
            mmRoot.ImageKey      = "Folder";
            mmRoot.SelectedImageKey = "Folder";

            // The manager's scheme list is fetched only when nothing is cached; later rescans
            // reuse and re-sort the same list.
            if( schemes is null )
			      schemes = ms.ExpandManager.ADIFManager.Schemes;
            schemes.Sort();
            for( int i=0; i<schemes.Count; i++ )
            {
               ADIF_Scheme scheme = schemes[i];
               // Non-developers see only schemes whose Visibility is Visible; developers see every
               // scheme.
               if (!ms.ExpandManager.IsDeveloper && (scheme as ADIF_BaseObject).Visibility != Visibility.Visible)
                  continue;

               CreateSchemeNode( scheme, aSelObj );
			   }
			   
            // Both meta-model subtrees are rebuilt on every rescan, after all schemes, so they
            // appear below the scheme branch.
            CreateClassTree( mmRoot, aSelObj );
            CreateEnumTree( mmRoot, aSelObj );

			   EndUpdate();

            Cursor = csr;

			   // Expanding after EndUpdate lets the tree paint the scheme branch open once
			   // updating is done.
			   adifRoot.Expand();

			   if (SelectedNode is null)
				   SelectedNode = adifRoot;

			   SelectedNode.EnsureVisible();
         }
		   catch (Exception e)
		   {
            // A failed rebuild is not rethrown; its message is recorded and the tree keeps
            // whatever nodes were built before the exception.
            errors.Add(e.Message);
            EndUpdate();
			}
         finally
         {
            Cursor = Cursors.Default;
         }
      }

      private void CreateClassTree( TreeNode aParentNode, object aSelObj )
      {

         // The "Class Model" folder is added under mmRoot and filled with one subtree for each
         // root class.
         TreeNode subRoot         = mmRoot.Nodes.Add( Tr.Translate("Class Model") );
			subRoot.Tag              = "CLASSMODEL";
			subRoot.ImageKey         = "Folder";
			subRoot.SelectedImageKey = "Folder";

         foreach (AlfaClass cls in ModelSource.RootClasses)
         {
            CreateClassNode( subRoot, cls, aSelObj );
         }
      }
      
      /// <summary>
      /// Builds one class node and then recurses into its Children, so the tree mirrors the whole
      /// class hierarchy. A class with a table gets the "DataEntry" icon and any other class gets
      /// "Folder". For example, a root class with two children yields three class nodes, each
      /// followed by its own Keys and Properties folders when those are non-empty.
      /// </summary>
      private void CreateClassNode( TreeNode aParentNode, AlfaClass aClass, object aSelObj )
		{
			TreeNode node	         = aParentNode.Nodes.Add( aClass.Name );
			node.Tag		            = aClass;
         if (aClass.HasTable)
         {
			   node.ImageKey         = "DataEntry";
			   node.SelectedImageKey = "DataEntry";
         }
         else
         {
            node.ImageKey         = "Folder";
            node.SelectedImageKey = "Folder";
         }

      // -- class keys --   
         if (aClass.Keys.Count > 0)
         {
            TreeNode keysNode    = node.Nodes.Add( Tr.Translate("Class Keys") );
            keysNode.Tag         = "KEYS";
			   keysNode.ImageKey    = "Folder";
			   keysNode.SelectedImageKey = "Folder";

            for (int i = 0; i < aClass.Keys.Count; i++)
            {
               AlfaClassKey key     = aClass.Keys[ i ];
               TreeNode subNode     = keysNode.Nodes.Add( key.Name );
               subNode.Tag          = key;
               subNode.ImageKey     = "Index";
               subNode.SelectedImageKey  = "Index";
			   }
			}

      // -- properties --	   
         if (aClass.GlobalProperties.Count > 0)
         {
            TreeNode propertiesNode    = node.Nodes.Add( Tr.Translate("Properties") );
            propertiesNode.Tag         = "PROPERTIES";
			   propertiesNode.ImageKey    = "Folder";
			   propertiesNode.SelectedImageKey = "Folder";

            for (int i = 0; i < aClass.GlobalProperties.Count; i++)
			   {
               AlfaProperty prop    = aClass.GlobalProperties[ i ];
               // Non-persistent and static properties are skipped after the folder is created, so
               // a class whose global properties are all skipped still shows an empty "Properties"
               // folder.
               if (!prop.IsPersistent || prop.IsStatic)
                  continue;

               TreeNode subNode     = propertiesNode.Nodes.Add( prop.Name );
               subNode.Tag          = prop;
               // Reference properties get the "Relation" icon and all other properties the
               // "Attribute" icon.
               if ( prop.IsReference() )
               {
                  subNode.ImageKey        = "Relation";
                  subNode.SelectedImageKey = "Relation";
               }
               else
               {
                  subNode.ImageKey        = "Attribute";
                  subNode.SelectedImageKey = "Attribute";
               }
               
               // Mandatory properties are drawn in red on yellow so they stand out in the list.
               if (prop.Mandatory)
               {
                  subNode.ForeColor       = Color.Red;
                  subNode.BackColor       = Color.Yellow;
               }
            }            
         }

         for (int i = 0; i < aClass.Children.Count; i++)
         {
            CreateClassNode( node, aClass.Children[i], aSelObj );
         }         				
		}

		private void CreateEnumTree( TreeNode aParentNode, object aSelObj )
		{
			TreeNode subRoot        = aParentNode.Nodes.Add( Tr.Translate("Enumerations") );
			subRoot.Tag             = "ENUMERATIONS";
			subRoot.ImageKey        = "Folder";
			subRoot.SelectedImageKey = "Folder";

         // Adds one flat node per enumeration, in the enum manager's order, all under a single
         // "Enumerations" folder.
         for (int i = 0; i < ModelSource.EnumManager.Enums.Count; i++)
         {
            AlfaEnum enu      = ModelSource.EnumManager.Enums[i];
            TreeNode node     = subRoot.Nodes.Add( enu.Name );
            node.Tag		      = enu;
            node.ImageKey		= "Attribute";
			   node.SelectedImageKey = "Attribute";
         }
      }
				
      private void RemoveEmptyGroups()
      {
         // Walks backwards so removing a node does not shift the indexes of nodes not yet visited.
         // Only direct children tagged as groups that have no children are removed.
         for (int i=adifRoot.Nodes.Count-1;  i >= 0;  i--)
         {
            TreeNode node  = adifRoot.Nodes[i];
            if (GROUP.Equals(node.Tag)  &&  node.Nodes.Count == 0)
            {
               node.Remove();
            }
         }
      }

      // SCHEMES

      private void CreateSchemeNode( ADIF_Scheme anObj, object aSelObj )
		{
         TreeNode node;
         TreeNode grNode      = null; //group node
         // A scheme with an empty Group goes directly under adifRoot. Otherwise it goes under the
         // group folder whose text equals the group name, and that folder is created on first use.
         // For example, two schemes in group "Sales" share one "Sales" folder: the first creates
         // it and the second finds it by text.
         if (anObj.Group != "")
         {
            for (int j = 0; j < adifRoot.Nodes.Count; j++)
            {
               if ((GROUP.Equals( adifRoot.Nodes[j].Tag ) && anObj.Group.Equals( adifRoot.Nodes[j].Text ) ))
               {
                  grNode   = adifRoot.Nodes[j];
			         break;
               }
            }
            
            if (grNode is null)
            {
               grNode               = adifRoot.Nodes.Add( anObj.Group );
               grNode.Tag           = GROUP;
               grNode.ImageKey      = "Folder";
               grNode.SelectedImageKey = "Folder";
            }
         }
         else
         {
            grNode    = adifRoot;
         }
			
         node         = grNode.Nodes.Add( anObj.Name );
         // Reference comparison against the remembered selection; when it matches, this scheme
         // node becomes the selected node.
         if (anObj == aSelObj)
            SelectedNode      = node;

         // The node is already attached under its parent before it is filled, which
         // BuildImportEntryNode relies on when it walks up through Parent.
         BuildSchemeNode( node, anObj, aSelObj );
		}
        
      /// <summary>
      /// Dispatches on the runtime scheme type. A scheme that is neither an import nor an export
      /// scheme keeps only the name text set by CreateSchemeNode, with no Tag or icon.
      /// </summary>
      internal void BuildSchemeNode( TreeNode aNode, ADIF_Scheme aScheme, object aSelObj )
      {
         if (aScheme is ADIF_ImportScheme)	
         {
            BuildImportSchemeNode( aNode, (ADIF_ImportScheme) aScheme, aSelObj ); 
            return;
         }
         
         if (aScheme is ADIF_ExportScheme)	
         {
            BuildExportSchemeNode( aNode, (ADIF_ExportScheme) aScheme, aSelObj );
            return;
         }
      }

      /// <summary>
      /// The Tag is set before the icon is chosen, because the design tree manager receives only
      /// the node. The text comes from the object's ToString, which replaces any text given when
      /// the node was added.
      /// </summary>
      private void SetNodeImage(TreeNode aNode, object aSemObj)
      {
         aNode.Tag		= aSemObj;
         aNode.Text       = aSemObj.ToString();
         dtm.SetNodeImage( aNode );
      }
      
      private void BuildImportSchemeNode( TreeNode aNode, ADIF_ImportScheme aScheme, object aSelObj )
      {
			// Clearing first lets this method rebuild an existing scheme node in place as well as
			// fill a new one.
			aNode.Nodes.Clear();
			SetNodeImage( aNode, aScheme );

            // The Table Usage node is created first, so it sits at the top of the scheme's
            // children.
            CreateTablesUsageNode( aNode, aScheme.TablesUsage, aSelObj );

			// The Parameters folder is built only when the scheme is not in parameter
			// backward-compatibility mode; otherwise no parameter nodes appear.
			if (!aScheme.ParamBackwardCompatibilityMode)
			{
				TreeNode paramsNode;
				paramsNode				= aNode.Nodes.Add( Tr.Translate("Parameters") );
				paramsNode.Tag			= this._paramsNode;
				paramsNode.ImageKey		= "Folder";
				paramsNode.SelectedImageKey	= "Folder";

            for (int i=0;  i < aScheme.Parameters.Count;  i++)
            {
					AlfaParameterDef prmDef	= aScheme.Parameters[i];
					CreateParameterNode( paramsNode, prmDef, aSelObj );
            }
			}
                        
            // Items are sorted by runtime type into import sets and direct import entries; items
            // of any other type are not shown.
            for (int i=0;  i < aScheme.Items.Count;  i++)
            {
               if (aScheme.Items[i] is ADIF_ImportSet)
               {
                  ADIF_ImportSet imSet    = (ADIF_ImportSet)aScheme.Items[i];
                  CreateImportSetNode( aNode, imSet, aSelObj );
               }
               else if (aScheme.Items[i] is ADIF_ImportEntry)
               {
                  ADIF_ImportEntry imEntry   = (ADIF_ImportEntry)aScheme.Items[i];
                  CreateImportEntryNode( aNode, imEntry, aSelObj );
               }
            }
            
        // Workflow entries are added after all items, so they always follow sets and entries in
        // the scheme node.
        for (int i=0;  i < aScheme.Workflows.Count;  i++)
        {
            ADIF_WorkflowEntry wEntry   = aScheme.Workflows[i];
            CreateWorkflowEntryNode( aNode, wEntry, aSelObj );
        }
      }
             
        private void CreateParameterNode( TreeNode aParentNode, AlfaParameterDef aDef, object aSelObj )
		{
			TreeNode node	       = aParentNode.Nodes.Add( aDef.Name );
			node.Tag		      = aDef;
			// Empty image keys give parameter nodes no icon from the image list.
			node.ImageKey		= "";
			node.SelectedImageKey	= "";
			
			if (aDef == aSelObj)
				SelectedNode   = node;
		}

      private void CreateTablesUsageNode(TreeNode aParentNode, DatabaseTableUsageModel.DatabaseTablesUsage aUsage, object aSelObj)
		{
			// Inserting at index 0 places the usage node first among the parent's children
			// regardless of what was added before.
			TreeNode usageNode = aParentNode.Nodes.Insert(0, Tr.Translate("Table Usage"));
			usageNode.Tag = aUsage;
			usageNode.ImageKey = usageNode.SelectedImageKey = "TableUsage";
            BuildTableUsageNode(usageNode, aUsage, aSelObj);

			if (aUsage == aSelObj)
				SelectedNode = usageNode;
		}

		private void BuildTableUsageNode(TreeNode aUsageNode, DatabaseTableUsageModel.DatabaseTablesUsage aUsage, object aSelObj)
		{
			aUsageNode.Nodes.Clear();

			// Entries appear in the order produced by the ordering provider, not in the raw order
			// stored on the usage object.
			foreach (var tableUsageEntry in TableUsageOrderingProvider.GetOrderedTableUsageEntries(aUsage))
			{
				CreateTableUsageEntryNode(aUsageNode, tableUsageEntry, aSelObj);
			}
		}

		private void CreateTableUsageEntryNode(TreeNode aParentNode, DatabaseTableUsageModel.DatabaseTableUsageEntry anEntry, object aSelObj)
		{
			// Added with empty text because SetTableUsageEntryNodeProperties sets the real text
			// straight after.
			TreeNode node = aParentNode.Nodes.Add(string.Empty);
			SetTableUsageEntryNodeProperties(node, anEntry);
			
			if (anEntry == aSelObj)
				SelectedNode = node;
		}

		private void SetTableUsageEntryNodeProperties(TreeNode aUsageEntryNode, DatabaseTableUsageModel.DatabaseTableUsageEntry anEntry)
		{
			// Any mode other than Write is labelled Read, so a write entry for table "Orders"
			// shows as "Orders (Write)".
			string modeText = $" ({(anEntry.UsageMode == DatabaseTableUsageModel.DatabaseTableUsageEntry.TableUsageMode.Write ? Tr.Translate("Write") : Tr.Translate("Read"))})";

			aUsageEntryNode.Text = anEntry.TableName + modeText;
			aUsageEntryNode.Tag = anEntry;
			// Read entries get "TableReadUsage". Every other entry gets "TableUsage" when indices
			// are rebuilt after use, and "TableWriteUsage" otherwise.
			aUsageEntryNode.ImageKey = aUsageEntryNode.SelectedImageKey 
				= anEntry.UsageMode == DatabaseTableUsageModel.DatabaseTableUsageEntry.TableUsageMode.Read
					? "TableReadUsage"
					: anEntry.RebuildIndicesAfterUsage ? "TableUsage" : "TableWriteUsage";
		}
        
      /// <summary>
      /// Mirrors the import scheme build: table usage first, then parameters unless in
      /// backward-compatibility mode, then export sets and direct export entries. Export schemes
      /// get no workflow nodes.
      /// </summary>
      private void BuildExportSchemeNode( TreeNode aNode, ADIF_ExportScheme aScheme, object aSelObj )
      {
			aNode.Nodes.Clear();
			SetNodeImage( aNode, aScheme );

            CreateTablesUsageNode( aNode, aScheme.TablesUsage, aSelObj );

			if (!aScheme.ParamBackwardCompatibilityMode)
			{
				TreeNode paramsNode;
				paramsNode				= aNode.Nodes.Add( Tr.Translate("Parameters") );
				paramsNode.Tag			= this._paramsNode;
				paramsNode.ImageKey		= "Folder";
				paramsNode.SelectedImageKey	= "Folder";

				for ( int i=0;  i < aScheme.Parameters.Count;  i++ )
				{
					AlfaParameterDef prmDef	= aScheme.Parameters[i];
					CreateParameterNode( paramsNode, prmDef, aSelObj );
				}
			}

         // Only export sets and export entries are shown; any other item type is skipped.
         for (int i=0;  i < aScheme.Items.Count;  i++)
         {
            if (aScheme.Items[i] is ADIF_ExportSet)
            {
               ADIF_ExportSet exSet    = (ADIF_ExportSet)aScheme.Items[i];
               CreateExportSetNode( aNode, exSet, aSelObj );
            }
            else if (aScheme.Items[i] is ADIF_ExportEntry)
            {
               ADIF_ExportEntry exEntry   = (ADIF_ExportEntry)aScheme.Items[i];
               CreateExportEntryNode( aNode, exEntry, aSelObj );
            }
         }
      }

      private void CreateExportSetNode( TreeNode aParentNode, ADIF_ExportSet anObj, object aSelObj )
		{
         TreeNode node	      = aParentNode.Nodes.Add( anObj.Name );
         if (anObj == aSelObj)
            SelectedNode      = node;

			BuildExportSetNode( node, anObj, aSelObj );
		}
      
      /// <summary>
      /// A set's own Tag and icon are set before its entries are created, so each entry node's
      /// grandparent already carries the set object.
      /// </summary>
      private void BuildExportSetNode( TreeNode aNode, ADIF_ExportSet anObj, object aSelObj )
      {
			aNode.Nodes.Clear();
			SetNodeImage( aNode, anObj );

         // Sets show only their "OnActivate" SQL command group, ahead of their entries.
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnActivate" );

         for (int j=0;  j < anObj.Entries.Count;  j++)
         {
            ADIF_ExportEntry enEntry	= anObj.Entries[j];
            CreateExportEntryNode( aNode, enEntry, aSelObj );
         }
		}
      
      private void CreateImportSetNode( TreeNode aParentNode, ADIF_ImportSet anObj, object aSelObj )
		{
         TreeNode node	      = aParentNode.Nodes.Add( anObj.Name );
         if (anObj == aSelObj)
            SelectedNode      = node;

			BuildImportSetNode( node, anObj, aSelObj );
		}
      
      /// <summary>
      /// Import sets are built like export sets: the OnActivate command group first, then one node
      /// for each import entry.
      /// </summary>
      private void BuildImportSetNode( TreeNode aNode, ADIF_ImportSet anObj, object aSelObj )
      {
			aNode.Nodes.Clear();
			SetNodeImage( aNode, anObj );

         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnActivate" );
        
         for (int j=0;  j < anObj.Entries.Count;  j++)
         {
            ADIF_ImportEntry enEntry	= anObj.Entries[j];
            CreateImportEntryNode( aNode, enEntry, aSelObj );
         }
		}

      private void CreateImportEntryNode( TreeNode aParentNode, ADIF_ImportEntry anObj, object aSelObj )
		{
         TreeNode node	      = aParentNode.Nodes.Add( anObj.Name );
         if (anObj == aSelObj)
            SelectedNode      = node;
            
			BuildImportEntryNode( node, anObj, aSelObj );
		}

      private void BuildImportEntryNode( TreeNode aNode, ADIF_ImportEntry anObj, object aSelObj )
		{
			// Fixed child order: Attributes, Relations, Indexes, Indicators, Roles, Events, then
			// the SQL command groups.
			aNode.Nodes.Clear();
			SetNodeImage( aNode, anObj );

         TreeNode tmpNode  = null;        
         tmpNode		= aNode.Nodes.Add( Tr.Translate("Attributes") );
         tmpNode.ImageKey	= "Folder";
         tmpNode.SelectedImageKey = "Folder";
         tmpNode.Tag        = anObj.Attributes;
         // The Attributes and Events folders can themselves be restored as the selection, because
         // their Tags are the collections compared with aSelObj.
         if (tmpNode.Tag == aSelObj)
            SelectedNode   = tmpNode;            
         BuildEntryAttributes( tmpNode, anObj, aSelObj );

			tmpNode		= aNode.Nodes.Add( Tr.Translate("Relations") );
         tmpNode.ImageKey = "Folder";
         tmpNode.SelectedImageKey = "Folder";
         tmpNode.Tag        = anObj.Relations;
         for (int j=0;  j < anObj.Relations.Count;  j++)
         {
            ADIF_Relation rel = anObj.Relations[j];
            CreateEntryGroupItemNode( tmpNode, rel, aSelObj );
         }

			tmpNode		= aNode.Nodes.Add( Tr.Translate("Indexes") );
         tmpNode.ImageKey = "Folder";
         tmpNode.SelectedImageKey = "Folder";
         tmpNode.Tag        = anObj.Indexes;
         for (int j=0;  j < anObj.Indexes.Count;  j++)
         {
            ADIF_Index ind	= anObj.Indexes[j];
            CreateEntryGroupItemNode( tmpNode, ind, aSelObj );
         }

			tmpNode		= aNode.Nodes.Add( Tr.Translate("Indicators") );
         tmpNode.ImageKey = "Folder";
         tmpNode.SelectedImageKey = "Folder";
         tmpNode.Tag        = anObj.Indicators;
         for (int j=0;  j < anObj.Indicators.Count;  j++)
         {
            ADIF_Indicator igr   = anObj.Indicators[j];
            CreateEntryGroupItemNode( tmpNode, igr, aSelObj );
         }
         
			tmpNode		= aNode.Nodes.Add( Tr.Translate("Roles") );
         tmpNode.ImageKey = "Folder";
         tmpNode.SelectedImageKey = "Folder";
         tmpNode.Tag        = anObj.Roles;
         for (int j=0;  j < anObj.Roles.Count;  j++)
         {
            ADIF_Role igr     = anObj.Roles[j];
            CreateEntryGroupItemNode( tmpNode, igr, aSelObj );
         }
         
         TreeNode evtNode	= aNode.Nodes.Add( Tr.Translate("Events") );
         evtNode.ImageKey  = "Folder";
         evtNode.SelectedImageKey = "Folder";
         evtNode.Tag        = anObj.Events;
         if (evtNode.Tag == aSelObj)
            SelectedNode   = evtNode;
         for (int j=0;  j < anObj.Events.Count;  j++)
         {
            ADIF_EventEntry evt     = anObj.Events[j];
            CreateEventEntryNode( evtNode, evt, aSelObj );
         }

         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnActivate" );
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnStart" );
         // evtNode.Parent is the entry node and its parent is the set or scheme node, whose Tag
         // was set by SetNodeImage before this call. A "DataUpload" command group is therefore
         // added only for entries inside a set of one of the two database import set types. This
         // requires the entry node to be attached two levels below another node.
         if (evtNode.Parent.Parent.Tag is ADIF_DatabaseImportSet)
            CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "DataUpload" );
         if (evtNode.Parent.Parent.Tag is ADIF_ADImportSet)
            CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "DataUpload" );
         // "DataBind" and "OnComplete" groups follow the optional "DataUpload" group, keeping the
         // phase order of the folders fixed.
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "DataBind" );
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnComplete" );
		}

      /// <summary>
      /// Clears and refills the node so an existing Attributes folder can be rebuilt on its own;
      /// one child is added for each attribute, in collection order.
      /// </summary>
      private void BuildEntryAttributes( TreeNode aNode, ADIF_Entry anEntry, object aSelObj )
      {
			aNode.Nodes.Clear();
			
         ADIF_Attributes	attrs	= anEntry.Attributes;

         for (int i=0;  i < attrs.Count;  i++)
         {
            ADIF_Attribute attr	   = attrs[i];
            CreateEntryGroupItemNode( aNode, attr, aSelObj );
         }
      }

      private void CreateEventEntryNode( TreeNode aParentNode, ADIF_EventEntry anObj, object aSelObj )
		{
         TreeNode node	      = aParentNode.Nodes.Add( anObj.Name );
         if (anObj == aSelObj)
            SelectedNode      = node;
            
			BuildEventEntryNode( node, anObj, aSelObj );
		}

      private void CreateWorkflowEntryNode( TreeNode aParentNode, ADIF_WorkflowEntry anObj, object aSelObj )
		{
         TreeNode node	      = aParentNode.Nodes.Add( anObj.Name );
         if (anObj == aSelObj)
            SelectedNode      = node;
            
			BuildWorkflowEntryNode( node, anObj, aSelObj );
		}

      /// <summary>
      /// Workflow entries show only an "OnActivate" SQL command group.
      /// </summary>
      private void BuildWorkflowEntryNode( TreeNode aNode, ADIF_WorkflowEntry anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeImage( aNode, anObj );

         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnActivate" );
		}
        
      /// <summary>
      /// Event entries get text, Tag and icon but no children.
      /// </summary>
      private void BuildEventEntryNode( TreeNode aNode, ADIF_EventEntry anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
			SetNodeImage( aNode, anObj );
		}

      private void CreateExportEntryNode( TreeNode aParentNode, ADIF_ExportEntry anObj, object aSelObj )
		{
         TreeNode node	      = aParentNode.Nodes.Add( anObj.Name );
         if (anObj == aSelObj)
            SelectedNode      = node;
            
			BuildExportEntryNode( node, anObj, aSelObj );
		}

      /// <summary>
      /// Export entries show an Attributes folder and then four SQL command groups in fixed order;
      /// there is no DataUpload or DataBind group here.
      /// </summary>
      private void BuildExportEntryNode( TreeNode aNode, ADIF_ExportEntry anObj, object aSelObj )
		{
			aNode.Nodes.Clear();
         SetNodeImage( aNode, anObj );
			
         TreeNode tmpNode		= aNode.Nodes.Add( Tr.Translate("Attributes") );
         tmpNode.ImageKey  = "Folder";
         tmpNode.SelectedImageKey = "Folder";
         tmpNode.Tag        = anObj.Attributes;
         if (tmpNode.Tag == aSelObj)
            SelectedNode   = tmpNode;
			
         BuildEntryAttributes( tmpNode, anObj, aSelObj );

         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnActivate" );
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnStart" );
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "DataExport" );
         CreateSqlNodes( aNode, anObj.SqlCommands, aSelObj, "OnComplete" );
		}
        
      /// <summary>
      /// Every call adds a folder, even when no command of that type exists, so each command phase
      /// is always visible. The folder's Tag is a command group built from the container found for
      /// the parent node and the type string. Only the commands returned by GetByType for that type
      /// are listed.
      /// </summary>
      private void CreateSqlNodes( TreeNode aParentNode, ADIF_SqlCommandArray sqlCommands, object aSelObj, string sqlType )
      {
         ADIF_ICommandContainer cov    = GetCurrentCommandContainer(aParentNode);
         TreeNode node           = aParentNode.Nodes.Add( Tr.Translate("SQL Commands") + " - " + sqlType );
         node.ImageKey           = "Folder";
         node.SelectedImageKey     = "Folder";
         // The group object pairs the owning container with the command type.
         node.Tag						   = new ADIF_CommandGroup(cov, sqlType);

        ADIF_SqlCommandArray cmdGroup	= sqlCommands.GetByType( sqlType );
        for (int i=0;  i < cmdGroup.Count;  i++)
        {
           ADIF_SqlCommand cmd	         = cmdGroup[i];
           CreateEntryGroupItemNode( node, cmd, aSelObj );
        }      
      }
  
      /// <summary>
      /// Builds a command node and then recurses into its nested SqlCommands, so nested commands
      /// appear to any depth; the new node is returned to the caller.
      /// </summary>
      private TreeNode CreateSqlCommandNode(TreeNode aParentNode, ADIF_SqlCommand aCmd)
      {
         TreeNode node   = aParentNode.Nodes.Add( aCmd.Name );
         SetNodeImage( node, aCmd );

        for (int i = 0; i < aCmd.SqlCommands.Count; i++)
        {
            ADIF_SqlCommand cmd = aCmd.SqlCommands[i];
            CreateSqlCommandNode(node, cmd);
        }

        return node;
      }
   }
}
