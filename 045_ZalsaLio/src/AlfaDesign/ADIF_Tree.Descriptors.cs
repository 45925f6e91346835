/*
 * Builds tree nodes for entry group items and, when a node is selected, wraps the node's Tag in a
 * matching descriptor shown in the property grid. CreateEntryItemNode finds the group child of an
 * entry node whose Tag is the same object and adds the item under it. CreateEntryGroupItemNode
 * then adds nested SQL sub-commands recursively through CreateSqlSubCommandNode, or one level of
 * XML attribute children. SetPropertyGridObject clears the grid and resolves the node's scheme. It
 * then tests the Tag against a chain of types where the first match wins, and most descriptors get
 * OnNodeChanged wired to their change events.
 */
using System.Windows.Forms;
using AlfaCore;
using PrideRen;
using ZendeLin;
using AlfaDesign;
using QuanoLix;

namespace AlfaDesign
{
	/// <summary>
	/// Summary description for ADIF_Tree.
	/// </summary>
	public partial class ADIF_Tree : AlfaDesignExplorer
	{
		/// <summary>
		/// Depth-first recursion that mirrors the SqlCommands nesting in the tree: command A
		/// holding B, which holds C, yields nodes A/B/C. Recursion stops at any command whose
		/// SqlCommands count is zero.
		/// </summary>
		private TreeNode CreateSqlSubCommandNode(TreeNode aCmdNode, ADIF_SqlCommand aSubCmd)
		{
			// Nodes.Add(string) creates the child with the command name as its text and returns
			// it, so the recursion can attach grandchildren to it.
			TreeNode res = aCmdNode.Nodes.Add(aSubCmd.Name);
			SetNodeImage(res, aSubCmd);
			for( int i = 0; i < aSubCmd.SqlCommands.Count; i++ )
				this.CreateSqlSubCommandNode(res, aSubCmd.SqlCommands[i]);

			return res;
		}
		private TreeNode CreateEntryGroupItemNode(TreeNode aGroupNode, object anObj, object aSelObj)
		{
			// The node starts with empty text; the object itself is only handed to SetNodeImage
			// through BuildEntryGroupItemNode, not stored on the node here.
			TreeNode n = aGroupNode.Nodes.Add("");
			// This is a reference comparison on object, so a different instance that merely holds
			// equal data is not selected.
			if( anObj == aSelObj )
				this.SelectedNode =  n;
			// This must run before children are added below, because BuildEntryGroupItemNode
			// clears the node's Nodes collection and would remove them.
			BuildEntryGroupItemNode(n, anObj, aSelObj);

			if( anObj is ADIF_SqlCommand )
			{
				ADIF_SqlCommand cmd = (ADIF_SqlCommand)anObj;
				// Only the direct sub-commands are looped here; CreateSqlSubCommandNode handles
				// every deeper level.
				for( int j =0; j < cmd.SqlCommands.Count; j++ )
					this.CreateSqlSubCommandNode(n, cmd.SqlCommands[j]);
			}

			if( anObj is ADIF_Attribute )
			{
				ADIF_Attribute backgr = (ADIF_Attribute)anObj;
				// Attribute children go just one level deep, with one empty-text node per
				// XmlAttribute. SetPropertyGridObject relies on this layout when it casts the
				// parent's Tag for an XmlAttribute node.
				for( int i=0; i < backgr.XmlAttributes.Count; i++ )
				{
					ADIF_XmlAttribute subAppl = backgr.XmlAttributes[i];
					TreeNode	bn = n.Nodes.Add("");
					SetNodeImage(bn, subAppl);
				}
			}
			return n;
		}
		private void BuildEntryGroupItemNode(TreeNode aNode, object anObj, object aSelObj)
		{
			// Clearing first lets the node be rebuilt in place; any existing child nodes are
			// discarded.
			aNode.Nodes.Clear();
			SetNodeImage(aNode, anObj);
		}
		private void CreateEntryItemNode(TreeNode anEntryNode, object aGroupTag, object anObj, object aSelObj)
		{
			// If no child of the entry node carries aGroupTag, nothing is added and neither node
			// is expanded.
			TreeNode n = this.GetEntryGroupNode(anEntryNode, aGroupTag);
			if( n != null )
			{
				this.CreateEntryGroupItemNode(n, anObj, aSelObj);
				// The entry is expanded before the group so the newly added item becomes visible.
				anEntryNode.Expand();
				n.Expand();
			}
		}
		private TreeNode GetEntryGroupNode(TreeNode anEntryNode, object aGroupTag)
		{
			TreeNode res = null;
			// Linear scan of direct children only, matching Tag by reference; the first match is
			// returned, or null when the entry has no such group.
			for( int i = 0; i < anEntryNode.Nodes.Count; i++ )
			{
				TreeNode n = anEntryNode.Nodes[i];
				if( n.Tag == aGroupTag )
				{
					res = n;
					break;
				}
			}
			return res;
		}
		private void SetPropertyGridObject(TreeNode aNode)
		{
			if( propGrid == null )
				return;
			if( aNode == null )
				return;

			// Cleared up front so that a Tag matching none of the branches below leaves the grid
			// empty rather than showing the previous node's descriptor.
			propGrid.SelectedObject = null;
			// The scheme is resolved once for every branch, although only some descriptors use it.
			ADIF_Scheme currScheme = this.GetScheme(aNode);

			AlfaObjDescriptor objDescr = null;
			// The branches are order-sensitive: `is` also matches subclasses, so if one tested
			// type derives from another, the earlier branch wins. Reordering could change which
			// descriptor is chosen.
			if( aNode.Tag is ADIF_ImportScheme )
			{
				ADIF_ImportScheme  obj = (ADIF_ImportScheme)aNode.Tag;
				// Scheme-level descriptors receive the whole schemes collection and the assistant
				// manager from ms.ExpandManager, while set descriptors below receive only
				// currScheme.
				objDescr = new ADIF_ImportSchemeDescriptor(propGrid as IAlfaPropertyGrid, obj, this.schemes, ms.ExpandManager.AssistantManager);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_XmlImportSet )
			{
				ADIF_XmlImportSet  obj = (ADIF_XmlImportSet)aNode.Tag;
				objDescr = new ADIF_XMLImportSetDescriptor(propGrid as IAlfaPropertyGrid, obj, currScheme);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_DatabaseImportSet )
			{
				ADIF_DatabaseImportSet  obj = (ADIF_DatabaseImportSet)aNode.Tag;
				objDescr = new ADIF_DBImportSetDescriptor(propGrid as IAlfaPropertyGrid, obj, currScheme);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_ADImportSet )
			{
				ADIF_ADImportSet  obj = (ADIF_ADImportSet)aNode.Tag;
				objDescr = new ADIF_ADImportSetDescriptor(propGrid as IAlfaPropertyGrid, obj, currScheme);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_FileImportSet)
			{
				ADIF_FileImportSet  obj = (ADIF_FileImportSet)aNode.Tag;
				objDescr = new ADIF_FileImportSetDescriptor(propGrid as IAlfaPropertyGrid, obj, currScheme);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}

			if( aNode.Tag is ADIF_ImportEntry)
			{
				ADIF_ImportEntry  obj = (ADIF_ImportEntry)aNode.Tag;
				objDescr = new ADIF_ImportEntryDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_WorkflowEntry)
			{
				ADIF_WorkflowEntry  obj = (ADIF_WorkflowEntry)aNode.Tag;
				objDescr = new ADIF_WorkflowEntryDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_EventEntry)
			{
				ADIF_EventEntry  obj = (ADIF_EventEntry)aNode.Tag;
				objDescr = new ADIF_EventEntryDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_Attribute)
			{
				// The descriptor depends on the owning entry: an ADIF_ImportEntry gets
				// ADIF_AttributeDescriptor, and any other result, null included, gets the export
				// variant. Only member changes are wired for this branch.
				ADIF_Entry entry = this.GetCurrentEntry(aNode);
				ADIF_Attribute  attribute = (ADIF_Attribute)aNode.Tag;
				if ( entry is ADIF_ImportEntry)
					objDescr = new ADIF_AttributeDescriptor(propGrid as IAlfaPropertyGrid, attribute, entry);
				else
					objDescr = new ADIF_ExportAttributeDescriptor(propGrid as IAlfaPropertyGrid, attribute, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_XmlAttribute)
			{
				ADIF_Entry entry = this.GetCurrentEntry(aNode);
				// This assumes the node sits directly under an attribute node, as
				// CreateEntryGroupItemNode builds it. A parent without an ADIF_Attribute Tag
				// throws InvalidCastException, and a missing parent throws NullReferenceException.
				ADIF_Attribute attribute = (ADIF_Attribute)aNode.Parent.Tag;
				ADIF_XmlAttribute xmlAttribute = (ADIF_XmlAttribute)aNode.Tag;
				objDescr = new ADIF_XmlAttributeDescriptor(propGrid as IAlfaPropertyGrid, xmlAttribute, attribute, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_SqlCommand)
			{
				// The container is passed through an `as` cast, so the descriptor receives null if
				// the container does not implement IAlfaDesignLightInfo.
				ADIF_ICommandContainer commandContainer = this.GetCurrentCommandContainer(aNode);
				ADIF_SqlCommand  command = (ADIF_SqlCommand)aNode.Tag;
				objDescr = new ADIF_SqlCommandDescriptor(propGrid as IAlfaPropertyGrid, command, commandContainer as IAlfaDesignLightInfo);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_Relation)
			{
				// Relations, indexes, indicators and roles are all resolved against the enclosing
				// import entry rather than a general entry.
				ADIF_ImportEntry entry = this.GetCurrentImportEntry(aNode);
				ADIF_Relation  relation = (ADIF_Relation)aNode.Tag;
				objDescr = new ADIF_RelationDescriptor(propGrid as IAlfaPropertyGrid, relation, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_Index)
			{
				ADIF_ImportEntry entry = this.GetCurrentImportEntry(aNode);
				ADIF_Index  index = (ADIF_Index)aNode.Tag;
				objDescr = new ADIF_IndexDescriptor(propGrid as IAlfaPropertyGrid, index, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_Indicator)
			{
				ADIF_ImportEntry entry = this.GetCurrentImportEntry(aNode);
				ADIF_Indicator  idicatr = (ADIF_Indicator)aNode.Tag;
				objDescr = new ADIF_IndicatorDescriptor(propGrid as IAlfaPropertyGrid, idicatr, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_Role)
			{
				ADIF_ImportEntry entry = this.GetCurrentImportEntry(aNode);
				ADIF_Role  role = (ADIF_Role)aNode.Tag;
				objDescr = new ADIF_RoleDescriptor(propGrid as IAlfaPropertyGrid, role, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_CommandGroup)
			{
				ADIF_ICommandContainer commandContainer = this.GetCurrentCommandContainer(aNode);
				ADIF_CommandGroup  command = (ADIF_CommandGroup)aNode.Tag;
				objDescr = new ADIF_CommandGroupDescriptor(propGrid as IAlfaPropertyGrid, command, commandContainer as IAlfaDesignLightInfo);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_AttributeArray)
			{
				ADIF_Entry entry = this.GetCurrentEntry(aNode);
				ADIF_AttributeArray  obj = (ADIF_AttributeArray)aNode.Tag;
				objDescr = new ADIF_AttributeArrayDescriptor(propGrid as IAlfaPropertyGrid, obj, entry);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}

			if( aNode.Tag is ADIF_ExportScheme )
			{
				ADIF_ExportScheme  obj = (ADIF_ExportScheme)aNode.Tag;
				objDescr = new ADIF_ExportSchemeDescriptor(propGrid as IAlfaPropertyGrid, obj, this.schemes, ms.ExpandManager.AssistantManager);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_XmlExportSet )
			{
				ADIF_XmlExportSet  obj = (ADIF_XmlExportSet)aNode.Tag;
				objDescr = new ADIF_XMLExportSetDescriptor(propGrid as IAlfaPropertyGrid, obj, currScheme);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_DatabaseExportSet )
			{
				ADIF_DatabaseExportSet  obj = (ADIF_DatabaseExportSet)aNode.Tag;
				objDescr = new ADIF_DBExportSetDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_FileExportSet)
			{
				ADIF_FileExportSet  obj = (ADIF_FileExportSet)aNode.Tag;
				objDescr = new ADIF_FileExportSetDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if( aNode.Tag is ADIF_ExportEntry)
			{
				ADIF_ExportEntry  obj = (ADIF_ExportEntry)aNode.Tag;
				objDescr = new ADIF_ExportEntryDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}


			// No handlers are attached here, so edits made through this descriptor do not reach
			// OnNodeChanged.
			if( aNode.Tag is AlfaClass )
			{
				AlfaClass  obj = (AlfaClass)aNode.Tag;
				objDescr = new ADIF_ClassDescriptor(propGrid as IAlfaPropertyGrid, obj);
				propGrid.SelectedObject = objDescr;
				return;
			}
			// For these Torlafen types, handlers are attached before the object goes into the
			// grid, which is the reverse of the ADIF branches above.
			if( aNode.Tag is AlfaProperty )
			{
				AlfaProperty  obj = (AlfaProperty)aNode.Tag;
				objDescr = new ADIF_PropertyDescriptor(propGrid as IAlfaPropertyGrid, obj);
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				propGrid.SelectedObject = objDescr;
				return;
			}
			if( aNode.Tag is AlfaClassKey )
			{
				AlfaClassKey  obj = (AlfaClassKey)aNode.Tag;
				objDescr = new ADIF_ClassKeyDescriptor(propGrid as IAlfaPropertyGrid, obj);
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				propGrid.SelectedObject = objDescr;
				return;
			}
			if( aNode.Tag is AlfaEnum )
			{
				AlfaEnum  obj = (AlfaEnum)aNode.Tag;
				objDescr = new ADIF_EnumDescriptor(propGrid as IAlfaPropertyGrid, obj);
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				propGrid.SelectedObject = objDescr;
				return;
			}
			if (aNode.Tag is AlfaParameterDef oParameter)
			{
				// This requires GetScheme to have found a scheme; a null currScheme throws
				// NullReferenceException on the Parameters access.
				objDescr = new AlfaParameterDefDescriptor(propGrid as IAlfaPropertyGrid, oParameter, currScheme.Parameters, false, false);
				// Method-group subscription is equivalent to the explicit new
				// AlfaObjDescrEventHandler(OnNodeChanged) form used above.
				objDescr.OnMemberChangeEvent += OnNodeChanged;
				objDescr.OnMethodChangeEvent += OnNodeChanged;
				propGrid.SelectedObject = objDescr;
				return;
			}
			if (aNode.Tag is DatabaseTableUsageModel.DatabaseTableUsageEntry usageEntry)
			{
				// A usage entry must sit two levels below a scheme node; otherwise the method
				// returns with the grid still empty.
				if (aNode.Parent?.Parent?.Tag is not ADIF_Scheme scheme)
				{
					objDescr = null;
					return;
				}

				var isFromExpand = ms.ExpandManager.IsExpand;
				// If the parent's Tag is not a DatabaseTablesUsage, no branch applies and the grid
				// stays cleared.
				if (aNode.Parent.Tag is DatabaseTableUsageModel.DatabaseTablesUsage tablesUsage)
				{
					// External dependencies are flagged only in expand mode for a non-private
					// scheme. For example, IsExpand true with Private yields false, and IsExpand
					// true with any other accessibility yields true.
					var hasExternalDependencies = isFromExpand && (scheme.Accessibility != AlfaAccessibility.Private);
					objDescr = new TableUsageDesignDescriptor(propGrid as IAlfaPropertyGrid, usageEntry, tablesUsage,
						hasExternalDependencies, isFromExpand, lookupAssistantEnabled: true);
					objDescr.OnMemberChangeEvent += OnNodeChanged;
					objDescr.OnMethodChangeEvent += OnNodeChanged;
					propGrid.SelectedObject = objDescr;
					return;
				}
			}
		}
	}
}
