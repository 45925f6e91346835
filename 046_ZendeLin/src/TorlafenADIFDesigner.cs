/*
 * Builds and queries the designer's explorer tree, and decides which context-menu commands a node
 * gets. The creation methods add a folder node for each SQL command type, one entry node per model
 * object, and child nodes for nested SQL commands and XML attributes. Each node's Tag holds the
 * object it stands for. The lookup methods climb the Parent chain to the nearest node whose Tag
 * has a requested type. The menu checks use those lookups to find the entry or scheme whose
 * Accessibility governs cut, paste and delete, and in expand mode they also read the designer's
 * SelectedNode.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Reflection;
using System.ComponentModel.Design;
using AlfaCore;
using QuanoLix;
using PrideRen;
using FlexCel.XlsAdapter;

namespace ZendeLin
{
	public partial class AlfaADIFDesigner : ExpandDesignerBase
	{
		/// <summary>
		/// Adds one folder node under aParentNode for a single sqlType and fills it with only the
		/// commands of that type. The folder's Tag pairs the nearest command container above
		/// aParentNode with the type. That container is null when no ancestor, or the node itself,
		/// holds an ADIF_ICommandContainer.
		/// </summary>
		void CreateSqlNodes(AlfaExplNode aParentNode, ADIF_SqlCommandArray sqlCommands, string sqlType)
		{
			ADIF_ICommandContainer container = GetCurrentCommandContainer(aParentNode);
			AlfaExplNode cmdGroupNode = aParentNode.CreateNode(Tr.Translate("SQL Commands") + " - " + sqlType) as AlfaExplNode;
			cmdGroupNode.Picture = "Folder";
			cmdGroupNode.Tag = new ADIF_CommandGroup(container, sqlType);
			cmdGroupNode.HasMenu = true;

			// Filters by type first, so a folder can end up empty. It still gets its menu, so
			// commands can be added to it.
			ADIF_SqlCommandArray cmdArr = sqlCommands.GetByType(sqlType);
			for (int i = 0; i < cmdArr.Count; i++)
			{
				ADIF_SqlCommand cmd = cmdArr[i] as ADIF_SqlCommand;
				CreateEntryGroupItemNode(cmdGroupNode, cmd);
			}
		}


		/// <summary>
		/// Recurses once per nesting level of SqlCommands. For command A holding B and C, where B
		/// holds D, the result is A with children B and C, and D under B.
		/// </summary>
		AlfaExplNode CreateSqlCommandNode(AlfaExplNode aParentNode, ADIF_SqlCommand aCmd)
		{
			AlfaExplNode cmdNode = aParentNode.CreateNode(aCmd.Name) as AlfaExplNode;
			cmdNode.HasMenu = true;
			SetNodeImage(cmdNode, aCmd);

			for (int i = 0; i < aCmd.SqlCommands.Count; i++)
			{
				ADIF_SqlCommand cmdNext = aCmd.SqlCommands[i] as ADIF_SqlCommand;
				CreateSqlCommandNode(cmdNode, cmdNext);				
			}

			return cmdNode;
		}

		/// <summary>
		/// Makes the same recursive shape as CreateSqlCommandNode, indexing the child list directly
		/// instead of casting each item.
		/// </summary>
		AlfaExplNode CreateSqlSubCommandNode(AlfaExplNode aCmdNode, ADIF_SqlCommand aSubCmd)
		{
			AlfaExplNode cmdNode = aCmdNode.CreateNode(aSubCmd.Name) as AlfaExplNode;
			cmdNode.HasMenu = true;
			SetNodeImage(cmdNode, aSubCmd);

			for (int i = 0; i < aSubCmd.SqlCommands.Count; i++)
				CreateSqlSubCommandNode(cmdNode, aSubCmd.SqlCommands[i]);
			
			return cmdNode;
		}

		/// <summary>
		/// The node is created with empty text; its look comes from SetNodeImage in
		/// BuildEntryGroupItemNode. Only SQL commands and attributes get child nodes. Any other
		/// object stays a leaf.
		/// </summary>
		AlfaExplNode CreateEntryGroupItemNode(AlfaExplNode aGroupNode, object anObj)
		{
			AlfaExplNode entryNode = aGroupNode.CreateNode("") as AlfaExplNode;
			entryNode.HasMenu = true;
			BuildEntryGroupItemNode(entryNode, anObj);
			
			// A SQL command's sub-commands are rebuilt as a subtree, one level per nesting depth.
			if (anObj is ADIF_SqlCommand)
			{
				ADIF_SqlCommand parentCmd = (ADIF_SqlCommand)anObj;
				for (int cmdIndex = 0; cmdIndex < parentCmd.SqlCommands.Count; cmdIndex++)
					CreateSqlSubCommandNode(entryNode, parentCmd.SqlCommands[cmdIndex]);
			}

			if (anObj is ADIF_Attribute)
			{
				ADIF_Attribute attr = anObj as ADIF_Attribute;
				// Each XML attribute of an attribute object gets its own child node, also with
				// empty text, imaged from the XML attribute itself.
				for (int cmdIndex = 0; cmdIndex < attr.XmlAttributes.Count; cmdIndex++)
				{
					ADIF_XmlAttribute xAttr = attr.XmlAttributes[cmdIndex];
					AlfaExplNode uiAttrNode = entryNode.CreateNode("") as AlfaExplNode;
					uiAttrNode.HasMenu = true;
					SetNodeImage(uiAttrNode, xAttr);
				}
			}

			return entryNode;
		}

		/// <summary>
		/// Clears existing children first, so calling it on a node that is already filled leaves no
		/// stale subnodes before the caller rebuilds them.
		/// </summary>
		void BuildEntryGroupItemNode(AlfaExplNode aNode, object anObj)
		{
			aNode.ClearNodes();

			SetNodeImage(aNode, anObj);

		}

		/// <summary>
		/// Does nothing when anEntryNode has no direct child tagged with aGroupTag.
		/// </summary>
		void CreateEntryItemNode(AlfaExplNode anEntryNode, object aGroupTag, object anObj)
		{
			AlfaExplNode groupNode = GetEntryGroupNode(anEntryNode, aGroupTag);
			if (groupNode != null)
			{
				CreateEntryGroupItemNode(groupNode, anObj);
			}
		}

		/// <summary>
		/// Checks only direct children and compares Tag by reference, so aGroupTag must be the very
		/// instance stored on the group node. Returns the first match, or null when there is no
		/// match or Nodes is null.
		/// </summary>
		AlfaExplNode GetEntryGroupNode(AlfaExplNode anEntryNode, object aGroupTag)
		{
			AlfaExplNode groupNode = null;

			if (anEntryNode.Nodes != null)
				for (int i = 0; i < anEntryNode.Nodes.Count; i++)
				{
					AlfaExplNode node = anEntryNode.Nodes[i] as AlfaExplNode;
					if (node.Tag == aGroupTag)
					{
						groupNode = node;
						break;
					}
				}
			return groupNode;
		}

		/// <summary>
		/// Tests the starting node itself before its ancestors, so a node whose Tag already matches
		/// is returned unchanged. IsInstanceOfType is false for a null Tag, so untagged nodes are
		/// passed over. Returns null once the root is passed without a match.
		/// </summary>
		AlfaExplNode GetCurrentTypeNode(AlfaExplNode aNode, Type aType)
		{
			while (true)
			{
				if (aType.IsInstanceOfType(aNode.Tag))
					return aNode;
				else if (aNode.Parent == null)
					return null;
				else
					aNode = aNode.Parent as AlfaExplNode;
			}
		}

		AlfaExplNode GetCurrentSchemeNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_Scheme));
		}

		ADIF_Scheme GetCurrentScheme(AlfaExplNode aNode)
		{
			AlfaExplNode schemeNode = GetCurrentTypeNode(aNode, typeof(ADIF_Scheme));
			if (schemeNode != null)
				return schemeNode.Tag as ADIF_Scheme;
			else
				return null;
		}

		AlfaExplNode GetCurrentImportSchemeNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ImportScheme));
		}

		ADIF_ImportScheme GetCurrentImportScheme(AlfaExplNode aNode)
		{
			if (aNode == null)
				return null;
			AlfaExplNode schemeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ImportScheme));
			if (schemeNode != null)
				return schemeNode.Tag as ADIF_ImportScheme;
			else
				return null;
		}

		AlfaExplNode GetCurrentExportSchemeNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ExportScheme));
		}

		ADIF_ExportScheme GetCurrentExportScheme(AlfaExplNode aNode)
		{
			AlfaExplNode schemeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ExportScheme));
			if (schemeNode != null)
				return schemeNode.Tag as ADIF_ExportScheme;
			else
				return null;
		}

		AlfaExplNode GetCurrentEntryNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_Entry));
		}

		ADIF_Entry GetCurrentEntry(AlfaExplNode aNode)
		{
			AlfaExplNode entryNode = GetCurrentTypeNode(aNode, typeof(ADIF_Entry));
			if (entryNode != null)
				return entryNode.Tag as ADIF_Entry;
			else
				return null;
		}

		/// <summary>
		/// aType may be an interface, so any tagged object that implements ADIF_ICommandContainer
		/// counts, whatever its class.
		/// </summary>
		ADIF_ICommandContainer GetCurrentCommandContainer(AlfaExplNode aNode)
		{
			AlfaExplNode entryNode = GetCurrentTypeNode(aNode, typeof(ADIF_ICommandContainer));
			if (entryNode != null)
				return entryNode.Tag as ADIF_ICommandContainer;
			else
				return null;
		}

		AlfaExplNode GetCurrentCommandContainerNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ICommandContainer));
		}

		AlfaExplNode GetCurrentImportEntryNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ImportEntry));
		}

		ADIF_ImportEntry GetCurrentImportEntry(AlfaExplNode aNode)
		{
			AlfaExplNode iEntryNode = GetCurrentTypeNode(aNode, typeof(ADIF_ImportEntry));
			if (iEntryNode != null)
				return iEntryNode.Tag as ADIF_ImportEntry;
			else
				return null;
		}

		AlfaExplNode GetCurrentImportSetNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ImportSet));
		}

		ADIF_ImportSet GetCurrentImportSource(AlfaExplNode aNode)
		{
			AlfaExplNode iSourceNode = GetCurrentTypeNode(aNode, typeof(ADIF_ImportSet));
			if (iSourceNode != null)
				return iSourceNode.Tag as ADIF_ImportSet;
			else
				return null;
		}

		AlfaExplNode GetCurrentExportSetNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ExportSet));
		}

		ADIF_ExportSet GetCurrentExportSource(AlfaExplNode aNode)
		{
			AlfaExplNode iSourceNode = GetCurrentTypeNode(aNode, typeof(ADIF_ExportSet));
			if (iSourceNode != null)
				return iSourceNode.Tag as ADIF_ExportSet;
			else
				return null;
		}

		AlfaExplNode GetCurrentExportEntryNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ExportEntry));
		}

		ADIF_ExportEntry GetCurrentExportEntry(AlfaExplNode aNode)
		{
			AlfaExplNode iEntryNode = GetCurrentTypeNode(aNode, typeof(ADIF_ExportEntry));
			if (iEntryNode != null)
				return iEntryNode.Tag as ADIF_ExportEntry;
			else
				return null;
		}

		/// <summary>
		/// Returns the same as GetCurrentScheme, written as recursion up the Parent chain instead
		/// of through GetCurrentTypeNode.
		/// </summary>
		ADIF_Scheme GetScheme(AlfaExplNode aNode)
		{
			if (aNode.Tag is ADIF_Scheme)
				return aNode.Tag as ADIF_Scheme;
			else if (aNode.Parent != null)
				return GetScheme(aNode.Parent as AlfaExplNode);
			else
				return null;
		}
		/// <summary>
		/// The new menu is also stored on state.Menu, so later code reaches the menu that was last
		/// built.
		/// </summary>
		protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
		{
			WebDesignerMenu menu = new WebDesignerMenu();
			FillContextMenu(menu, aNode);
			state.Menu = menu;


			return menu;
		}
		/// <summary>
		/// The order of steps fixes the menu's order: object items, then Save As, then cut, copy,
		/// paste and delete, with navigation always last.
		/// </summary>
		public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
		{
			if (aNode == null)
				return;
			
			if (AddRepositoryMenu(aMenu, aNode))
				return; //поставить return чтобы не было додавания меню ввода для репозитора и избежания большой перерисовки панели


			FillObjectContextMenu(aMenu, aNode);

			// Reduces to: aNode is adifRoot, or its Tag equals GROUP, or its Tag is a scheme. Only
			// these nodes get Save As.
			if (!(aNode != adifRoot && !GROUP.Equals(aNode.Tag)) || aNode.Tag is ADIF_Scheme)
			{
				aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
				aMenu.AddSeparator();
			}
			
			if (CanCreateCutEntry(aNode))
				aMenu.CreateCutItem();

			if (CanCreateCopyEntry(aNode))
				aMenu.CreateCopyItem();

			if (CanCreatePasteEntry(aNode))
				aMenu.CreatePasteItem();

			if (CanCreateDeleteEntry(aNode))
				aMenu.CreateDeleteItem();

			aMenu.CreateNavigationMenu();
		}

		/// <summary>
		/// Database table usage nodes and tags that are not IAlfaXmlSerializable are never
		/// deletable. The answer is written to the shared bEnabled field and then returned. Outside
		/// expand mode, every other node is deletable.
		/// </summary>
		bool CanCreateDeleteEntry(AlfaExplNode aNode)
		{
			if (aNode == null || aNode.Tag == null || !(aNode.Tag is IAlfaXmlSerializable) || aNode.Tag is DatabaseTableUsageModel.DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageModel.DatabaseTableUsageEntry)
				return false;
			
			bEnabled = true;
			if (ms.ExpandManager.IsExpand)
			{
				// The selected node's own Tag is checked before aNode's ancestors. So when the
				// selection is a base object, its Accessibility decides, even if aNode is a
				// different node.
				ADIF_BaseObject obj = SelectedNode.Tag as ADIF_BaseObject;
				if (obj != null)
					bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
				else
				{
					obj = GetCurrentEntry(aNode);
					if (obj != null)
					{
						bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
					}
					else
					{
						obj = GetScheme(aNode);
						if (obj != null)
							bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
						
						// Parameter definitions, and the parameters node itself, also need the
						// scheme's Assistant to be blank. Otherwise a scheme driven by an
						// assistant keeps its parameters.
						if (bEnabled && (aNode.Tag is AlfaParameterDef || aNode.Tag == _paramsNode))
							bEnabled = String.IsNullOrWhiteSpace(((ADIF_Scheme)obj).Assistant);
					}
				}
			}
			return bEnabled;
		}

		/// <summary>
		/// Uses the same rules as CanCreateDeleteEntry, including the parameter and Assistant rule,
		/// so cut and delete are offered together.
		/// </summary>
		bool CanCreateCutEntry(AlfaExplNode aNode)
		{
			if (aNode == null || aNode.Tag == null || !(aNode.Tag is IAlfaXmlSerializable) || aNode.Tag is DatabaseTableUsageModel.DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageModel.DatabaseTableUsageEntry)
				return false;
			
			bEnabled = true;
			if (ms.ExpandManager.IsExpand)
			{
				ADIF_BaseObject obj = SelectedNode.Tag as ADIF_BaseObject;
				if (obj != null)
					bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
				else
				{
					obj = GetCurrentEntry(aNode);
					if (obj != null)
					{
						bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
					}
					else
					{
						obj = GetScheme(aNode);
						if (obj != null)
							bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
						
						if (bEnabled && (aNode.Tag is AlfaParameterDef || aNode.Tag == _paramsNode))
							bEnabled = String.IsNullOrWhiteSpace(((ADIF_Scheme)obj).Assistant);
					}
				}
			}
			return bEnabled;
		}
					
		/// <summary>
		/// Needs no permission check: copying is allowed on any serializable node except database
		/// table usage nodes.
		/// </summary>
		bool CanCreateCopyEntry(AlfaExplNode aNode)
		{
			bool bEnabled = false;
			if (aNode != null && aNode.Tag != null && aNode.Tag is IAlfaXmlSerializable && !(aNode.Tag is DatabaseTableUsageModel.DatabaseTablesUsage) && !(aNode.Tag is DatabaseTableUsageModel.DatabaseTableUsageEntry))
				bEnabled = true;
			return bEnabled;
		}

		/// <summary>
		/// Offers paste only when the expand manager's clipboard holds non-blank text. In expand
		/// mode the entry lookup starts from SelectedNode, and the scheme lookup starts from aNode.
		/// </summary>
		bool CanCreatePasteEntry(AlfaExplNode aNode)
		{
			if (aNode.Tag is DatabaseTableUsageModel.DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageModel.DatabaseTableUsageEntry)
				return false;
			
			if (String.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
				return false;
			
			bEnabled = true;
			if (ms.ExpandManager.IsExpand)
			{
				ADIF_BaseObject obj = SelectedNode.Tag as ADIF_BaseObject;
				if (obj != null)
					bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
				else
				{
					obj = GetCurrentEntry(SelectedNode);
					if (obj != null)
					{
						bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
					}
					else
					{
						obj = GetScheme(aNode);
						if (obj != null)
							bEnabled = obj.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
					}
				}
			}
			return bEnabled;
		}

		/// <summary>
		/// Outside expand mode, or when no scheme lies above aNode, the answer stays true.
		/// </summary>
		bool CanChangeScheme(AlfaExplNode aNode)
		{
			if (aNode == null)
				return false;

			bool canChange = true;
			if (ms.ExpandManager.IsExpand)
			{
				ADIF_Scheme scheme = GetScheme(aNode);
				if (scheme != null)
					if (scheme.Accessibility == QuanoLix.AlfaAccessibility.None)
						canChange = false;
					else
					{
						// The selected node's Tag is checked first, then its parent's Tag,
						// skipping the scheme object itself. When neither is another base object,
						// the last branch returns true, because None was already ruled out just
						// above.
						if (SelectedNode.Tag is ADIF_BaseObject && SelectedNode.Tag != scheme)
							canChange = (SelectedNode.Tag as ADIF_BaseObject).Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
						else if (SelectedNode.Parent.Tag is ADIF_BaseObject && SelectedNode.Parent.Tag != scheme)
							canChange = (SelectedNode.Parent.Tag as ADIF_BaseObject).Accessibility == QuanoLix.AlfaAccessibility.ReadWrite;
						else
							canChange = scheme.Accessibility != QuanoLix.AlfaAccessibility.None;
					}
			}
			return canChange;
		}
	}
}
