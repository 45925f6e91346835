using System;
using PrideRen;
using System.Xml;
using QuanoLix;
using PrideRen.Expand;
using ITPlanSolution;
using AlfaCore;
using System.Collections;

namespace FenmeTo
{
	/// <summary>
	/// Registered as an editor handler; the methods marked with AlfaMethod are the entry points,
	/// and the other members serve the tree, menu and property grid.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class CustomGridReportDesignerWeb : WebReportDesignerBase 
	{
		/// <summary>
		/// The definition being edited. OnEnterView builds it, pasting a whole GridReportDef onto
		/// the root replaces it, and OnExitView serializes it. The root node's Tag refers to it.
		/// </summary>
		private GridReportDef report;

		/// <summary>
		/// Built once per OnEnterView from ms and passed only to the indicator rule descriptor in
		/// SetPropertyGridObject.
		/// </summary>
		private Hashtable evTypeHash;

		/// <summary>
		/// The grouping node for default attribute items holds no model object, so this string is
		/// stored in its Tag. IsDefAttrNode and CmDelete recognize that node by comparing the Tag
		/// with this value.
		/// </summary>
		private string defAttrTag = "DefaultAttributeItems";
		
		public CustomGridReportDesignerWeb()
		{
			
		}

		/// <summary>
		/// InitBase runs first because the following steps read alfaReport and ms. Any exception is
		/// stored in the view's error state rather than thrown, and report then stays as it was.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView" ) ]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				InitBase( aView );

				CreateIndicatorHash();

				// When the report has no view definition yet, a custom report view is created from
				// ms so there is a control list to search.
				AlfaViewDef viewDef = alfaReport.ViewDef;
				if (viewDef == null)
					viewDef = alfaReport.CreateCustomReportView(ms);

				AlfaControlDefArray cdefArr = viewDef.GetAllControls();
				for (int i = 0; i < cdefArr.Count; i++)
				{
					AlfaControlDef cdef = cdefArr[i];
					// Only the first control that is both Presentation and Diagram is used,
					// because the loop breaks there.
					if (cdef.Type.Equals("Presentation") && cdef.SubType.Equals("Diagram"))
					{
						controlDef = cdef;
						break;
					}
				}

				if (controlDef != null)
				{
					report = new GridReportDef( );
					report.ReadXml(controlDef.XmlDef);

					// The name stored in the XML is replaced by the owning report's name, which
					// SetNodeProperties then shows on the root node.
					report.Name = alfaReport.Name;
				}

			}
			catch(Exception e)
			{
				aView.ErrorState.Set( e, AppError.Error );
				return;
			}

		}


		/// <summary>
		/// Saves only when bRes is true and both controlDef and report exist. The report is
		/// serialized back into the control's XmlDef before SetChanges hands alfaReport to the
		/// designer. Failures go to the view's error state.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView" ) ]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				if (controlDef != null && report != null)
				{
					controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);

					reportDesigner.SetChanges(alfaReport);
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set( e, AppError.Error );
				return;
			}

		}

		/// <summary>
		/// The base menu comes first, then add commands whose names match the Cm* methods of this
		/// class, chosen by the Tag of the clicked node. The default-attributes group and the
		/// report root both offer CmAddNewDefItem.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetExplorerMenu") ]
		public override void OnGetExplorerMenu( AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu )
		{
			base.OnGetExplorerMenu(anObject, aNode, aMenu);

			WebDesignerMenuItem item = null;

			if (aNode.Tag is GridReportDef)
			{
				aMenu.AddItem(SolTr.Translate("Add New Cell"), "CmAddNewCell");
				aMenu.AddItem(SolTr.Translate("Add New Default Attributes Item"), "CmAddNewDefItem");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is GridReportCellDef)
			{
				aMenu.AddItem(SolTr.Translate("Add New Item"), "CmAddNewItem");
				aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
				aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is GridReportItemDef && 
				!IsDefAttrNode((AlfaExplNode)aNode.Parent))
			{
				aMenu.AddItem(SolTr.Translate("Add New Item"), "CmAddNewItem");
				aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
				aMenu.AddSeparator();
			}
			else if (IsDefAttrNode(aNode))
			{
				aMenu.AddItem(SolTr.Translate("Add New Default Attributes Item"), "CmAddNewDefItem");
				aMenu.AddSeparator();
			}

			// not for connection query node
			if (!(aNode.Tag is GridReportConnectionsQueryDef))
			{
				// not for root node
				if (!(aNode.Tag is GridReportDef))
				{
					item = aMenu.CreateCutItem();
					CeCut(item);
				}
				item = aMenu.CreateCopyItem();
				CeCopy(item);
				item = aMenu.CreatePasteItem();
				CePaste(item);

				// not for root node
				if (!(aNode.Tag is GridReportDef))
				{
					item = aMenu.CreateDeleteItem();
					CeDelete(item);
				}
			}

		}

		/// <summary>
		/// Fills evTypeHash from ms.
		/// </summary>
		private void CreateIndicatorHash()
		{
			evTypeHash = ReportIndicatorRuleManager.CreateIndicatorHashByEvaluationType(ms);
		}

		/// <summary>
		/// Rebuilds the whole tree from report: errors are cleared, the explorer root is emptied
		/// and one child is created for the report. BuildReportNode may select the node matching
		/// aSelObj, but the root is selected last. Any exception only adds its message to errors.
		/// </summary>
		protected override void RescanTree(AlfaPresentationDesignTree aTree,  object aSelObj )
		{
			try
			{
				dTree = aTree;
				errors.Clear();

				(dTree.Explorer.RootNode as AlfaExplNode ).ClearNodes();

				// Created with empty text because SetNodeProperties inside BuildReportNode sets
				// the text to the report name.
				reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
				reportRoot.Tag = report;

				BuildReportNode(reportRoot, report, aSelObj);
								
				reportRoot.IsExpanded = true;

				SelectNode(reportRoot);

			}
			catch(Exception e)
			{
				errors.Add(e.Message);
			}

		}


		/// <summary>
		/// Sets Tag, text, picture and menu flag by testing the object's type in turn. The first
		/// match returns. An object of none of these types leaves the node unchanged. Query
		/// definitions are handled by the final AlfaSearchEntry branch.
		/// </summary>
		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj) 
		{
			GridReportDef reportDef = aSemObj as GridReportDef;
			if (reportDef != null)
			{
				aNode.Tag = reportDef;
				aNode.Text = reportDef.Name;
				aNode.Picture = "RDReport";
		 		aNode.HasMenu = true;
				return;
			}

			GridReportCellDef cellDef = aSemObj as GridReportCellDef;
			if (cellDef != null)
			{
				aNode.Tag = cellDef;
				// Cells, items and rules show ToString rather than Name.
				aNode.Text = cellDef.ToString();
				aNode.Picture = "RDCell";
				aNode.HasMenu = true;
				return;
			}

			GridReportItemDef itemDef = aSemObj as GridReportItemDef;
			if (itemDef != null)
			{
				aNode.Tag = itemDef;
				aNode.Text = itemDef.ToString();
				aNode.Picture = "RDItem";
		 		aNode.HasMenu = true;
				return;
			}

			ReportColorRule reportColorRule = aSemObj as ReportColorRule;
			if (reportColorRule != null)
			{
				aNode.Tag = reportColorRule;
				aNode.Text = reportColorRule.ToString();
				aNode.Picture = "RDColorRule";
		 		aNode.HasMenu = true;
				return;
			}

			ReportIndicatorRule reportIndicatorRule = aSemObj  as ReportIndicatorRule;
			if (reportIndicatorRule != null)
			{
				aNode.Tag = reportIndicatorRule;
				aNode.Text = reportIndicatorRule.ToString();
				aNode.Picture = "RDIndicatorRule";
		 		aNode.HasMenu = true;
			 return;
			}

			GridReportConnectionsQueryDef connQueryDef  = aSemObj  as GridReportConnectionsQueryDef;
			if (connQueryDef != null)
			{
				aNode.Tag = connQueryDef;
				aNode.Text = SolTr.Translate("Connection Query");
				aNode.Picture = "ConnectionQuery.png";
				aNode.HasMenu = true;
			 return;
			}

			AlfaSearchEntry entry = aSemObj  as AlfaSearchEntry;
			if (entry != null)
			{
				aNode.Tag = entry;
				aNode.Text = entry.ToString();
				aNode.Picture = "Query.png";
		 		aNode.HasMenu = true;
			 return;
			}


		}

		/// <summary>
		/// Children are added in a fixed order: cells, the report's connection query node, then the
		/// default-attributes group with one node per ItemInfos entry. Cell insert positions are
		/// computed after the last cell node, so later cells stay ahead of the connection query and
		/// group nodes.
		/// </summary>
		private void BuildReportNode(AlfaExplNode aNode ,GridReportDef anObj,
			object aSelObj)
		{
			aNode.ClearNodes();

			SetNodeProperties(aNode, anObj);

			// add report cells
			for (int i = 0; i < anObj.Cells.Count; i++)
			{
				GridReportCellDef cellDef = (GridReportCellDef)anObj.Cells[i];
				CreateCellNode(aNode, cellDef, aSelObj);
			}

			// default connection query node
			CreateConnectionQueryNode(aNode, anObj.RootConnectionsQueryDef, aSelObj);

			// add default attributes items
			AlfaExplNode defAttrNode = (AlfaExplNode)aNode.CreateNode(SolTr.Translate("Default Attribute Items"));
			// This Tag is what IsDefAttrNode, GetDefAttrNode, paste and delete look for.
			defAttrNode.Tag = defAttrTag;
			defAttrNode.Picture = "RDReport";
			defAttrNode.HasMenu = true;

			for (int i = 0; i < anObj.ItemInfos.Count; i++)
			{
				GridReportItemDef itemDef = (GridReportItemDef)anObj.ItemInfos[i];
				CreateItemNode(defAttrNode, itemDef, aSelObj);
			}

		}

		/// <summary>
		/// Always appended at the end with CreateNode rather than at a computed position. The
		/// creation text is replaced by SetNodeProperties with the translated "Connection Query".
		/// </summary>
		private void CreateConnectionQueryNode(AlfaExplNode aParentNode, GridReportConnectionsQueryDef anObj,
			object aSelObj)
		{
			AlfaExplNode queryNode = (AlfaExplNode)aParentNode.CreateNode(SolTr.Translate("Connections Query"));
			queryNode.Tag = anObj;

			// select node
			if (anObj == aSelObj)
				SelectNode(queryNode);

			SetNodeProperties(queryNode, anObj);
		}

		/// <summary>
		/// Inserts the cell node after the last existing cell sibling and selects it when it is the
		/// object to select, then fills its children.
		/// </summary>
		private void CreateCellNode(AlfaExplNode aParentNode, GridReportCellDef anObj, 
			object aSelObj)
		{
			int iInsPos = GetInsertPosition(aParentNode, anObj);

			AlfaExplNode cellNode = (AlfaExplNode)aParentNode.CreateInsertNode(iInsPos, anObj.Name);

			if (anObj == aSelObj)
				SelectNode(cellNode);

			BuildCellNode(cellNode, anObj, aSelObj);
		}

		/// <summary>
		/// A cell's children are its connection query node, then items, color rules and indicator
		/// rules, in that order. Any existing children are cleared first so the method can rebuild
		/// a node after paste.
		/// </summary>
		private void BuildCellNode(AlfaExplNode aNode, GridReportCellDef anObj,
			object aSelObj)
		{

			ClearChildNodes(aNode);

			SetNodeProperties(aNode, anObj);

			CreateConnectionQueryNode(aNode, anObj.CellItemsConnectionsQueryDef, aSelObj);

			for (int i = 0; i < anObj.Items.Count; i++)
			{
				GridReportItemDef itemDef = (GridReportItemDef)anObj.Items[i];
				CreateItemNode(aNode, itemDef, aSelObj);
			}

			for (int i = 0; i < anObj.ColorRules.Count; i++)
			{
				ReportColorRule cRule = (ReportColorRule)anObj.ColorRules[i];
				CreateColorRuleNode(aNode, cRule, aSelObj);
			}

			for (int i = 0; i < anObj.IndicatorRules.Count; i++)
			{
				ReportIndicatorRule indRule = (ReportIndicatorRule)anObj.IndicatorRules[i];
				CreateIndicatorRuleNode(aNode, indRule, aSelObj);
			}
		}


		/// <summary>
		/// Scans from the last child back and inserts after the last item or query node, or at 0
		/// when there is none. Example: for cell children [connection query, Item1, ColorRule1] the
		/// last item is at index 1, so the new item goes to 2, ahead of the color rule. In a cell
		/// whose only child is the connection query, the result is 0, so the item goes before it.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, GridReportItemDef anObj)
		{
			int ret = 0;
			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
					if (node.Tag is GridReportItemDef || node.Tag is ReportQueryDef)
					{
						ret = i + 1;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Places a new cell after the last cell child, or first. Example: root children [Cell1,
		/// Cell2, connection query, group] give 2.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, GridReportCellDef anObj)
		{
			int ret = 0;

			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >=0; i--)
				{
					if( aParentNode.Nodes[i].Tag is GridReportCellDef)
					{
						ret = i + 1;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// After the last item or color rule. Example: [connection query, Item1, Item2, ColorRule1,
		/// IndicatorRule1] gives 4, so color rules stay before indicator rules.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportColorRule anObj )
		{
			int ret = 0;
			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
					if (node.Tag is GridReportItemDef || node.Tag is ReportColorRule)
					{
						ret = i + 1;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// After the last item, color rule or indicator rule, so indicator rules end up last among
		/// those kinds.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj )
		{
			int ret = 0;
			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
					if (node.Tag is GridReportItemDef || 
						node.Tag is ReportColorRule ||
						node.Tag is ReportIndicatorRule)
					{
						ret = i + 1;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// After the last query, or at 0. Inside an item node, queries therefore stay ahead of
		/// nested items, whose position counts both queries and items.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
		{
			int ret = 0;
			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
					if (node.Tag is ReportQueryDef)
					{
						ret = i + 1;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Same pattern as CreateCellNode: insert at the computed position, select if it matches
		/// aSelObj, then build children.
		/// </summary>
		private void CreateItemNode(AlfaExplNode aParentNode, GridReportItemDef anObj, 
			object aSelObj)
		{
			int iInsPos = GetInsertPosition(aParentNode, anObj);

			AlfaExplNode newNode = (AlfaExplNode)aParentNode.CreateInsertNode(iInsPos, anObj.Name);

			if (anObj == aSelObj)
				SelectNode(newNode);

			BuildItemNode(newNode, anObj, aSelObj);
		}

		/// <summary>
		/// An item of design type Item is a default attribute item. Only its own properties are
		/// set, and any queries or nested items it holds get no nodes. Other items get query nodes
		/// first and then recursive nested item nodes.
		/// </summary>
		private void BuildItemNode(AlfaExplNode aNode, GridReportItemDef anObj,
			object aSelObj)
		{
			ClearChildNodes(aNode);

			SetNodeProperties(aNode, anObj);

			// default attribute items have no queries or nested items
			if (anObj.DesignType == GridReportItemDef.ItemDesignType.Item)
				return;

			// queries
			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				ReportQueryDef queDef = (ReportQueryDef)anObj.Queries[i];
				CreateQueryNode(aNode, queDef, aSelObj);

			}

			// nested items
			for (int i = 0; i < anObj.Items.Count; i++)
			{
				GridReportItemDef itemDef = (GridReportItemDef)anObj.Items[i];
				CreateItemNode(aNode, itemDef, aSelObj);
			}
		}


		/// <summary>
		/// Query nodes use the AlfaSearchEntry branch of SetNodeProperties through BuildQueryNode.
		/// </summary>
		private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, 
			object aSelObj)
		{
			int iInsPos = GetInsertPosition(aParentNode, anObj);

			AlfaExplNode queryNode = (AlfaExplNode)aParentNode.CreateInsertNode(iInsPos, anObj.Name);

			if (anObj == aSelObj)
				SelectNode(queryNode);

			BuildQueryNode(queryNode, anObj, aSelObj);
		}

		/// <summary>
		/// Query, color rule and indicator rule nodes are leaves. Clearing children keeps a rebuilt
		/// node from keeping stale nodes after paste.
		/// </summary>
		private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj,
			object aSelObj)
		{
			ClearChildNodes(aNode);

			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Inserts after the last item or color rule sibling, selects if it matches, then builds
		/// the leaf.
		/// </summary>
		private void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, 
			object aSelObj)
		{
			int iInsPos = GetInsertPosition(aParentNode, anObj);

			AlfaExplNode colorRuleNode = (AlfaExplNode)aParentNode.CreateInsertNode(iInsPos, anObj.Name);

			if (anObj == aSelObj)
				SelectNode(colorRuleNode);

			BuildColorRuleNode(colorRuleNode, anObj, aSelObj);
		}

		private void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj,
			object aSelObj)
		{
			ClearChildNodes(aNode);

			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Inserts after the last item, color rule or indicator rule sibling, selects if it
		/// matches, then builds the leaf.
		/// </summary>
		private void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, 
			object aSelObj)
		{
			int iInsPos = GetInsertPosition(aParentNode, anObj);

			AlfaExplNode indRuleNode = (AlfaExplNode)aParentNode.CreateInsertNode(iInsPos, anObj.Name);

			if (anObj == aSelObj)
				SelectNode(indRuleNode);

			BuildIndicatorRuleNode(indRuleNode, anObj, aSelObj);
		}

		private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj,
			object aSelObj)
		{
			ClearChildNodes(aNode);

			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Delegates to the base lookup with GridReportDef as the type.
		/// </summary>
		private AlfaExplNode GetCurrentReportNode(AlfaExplNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(GridReportDef));
		}

		/// <summary>
		/// Returns the GridReportDef Tag of the node found by the base type lookup from aNode, or
		/// null when none is found.
		/// </summary>
		private GridReportDef GetCurrentReport(AlfaExplNode aNode)
		{
			AlfaExplNode treeNode = GetCurrentTypeNode(aNode, typeof(GridReportDef));
			if (treeNode != null)
				return (GridReportDef)treeNode.Tag;
			return null;
		}

		/// <summary>
		/// Same lookup for the owning cell. Delete uses it to reach the collection that holds a
		/// color or indicator rule.
		/// </summary>
		private GridReportCellDef GetCurrentCell(AlfaExplNode aNode)
		{
			AlfaExplNode treeNode = GetCurrentTypeNode(aNode, typeof(GridReportCellDef));
			if (treeNode != null)
				return (GridReportCellDef)treeNode.Tag;
			return null;
		}

		/// <summary>
		/// The type check comes first, so nodes tagged with model objects are never compared as
		/// strings.
		/// </summary>
		private bool IsDefAttrNode(AlfaExplNode aNode)
		{
			return aNode.Tag is string && (string)aNode.Tag == defAttrTag;
		}

		/// <summary>
		/// Checks the start node itself, then only its direct children. Returns null when neither
		/// is the group, so callers must handle null.
		/// </summary>
		private AlfaExplNode GetDefAttrNode(AlfaExplNode aStartNode)
		{
			if (IsDefAttrNode(aStartNode))
				return aStartNode;

			AlfaExplNode ret = null;

			if (aStartNode.HasSubNodes)
			{
				for (int i = 0; i < aStartNode.Nodes.Count; i++)
				{
					AlfaExplNode node = (AlfaExplNode)aStartNode.Nodes[i];
					if (IsDefAttrNode(node))
					{
						ret = node;
						break;
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Same lookup for an item. CmDelete uses it to find the query list to remove from.
		/// </summary>
		private GridReportItemDef GetCurrentItem(AlfaExplNode aNode)
		{
			AlfaExplNode treeNode = GetCurrentTypeNode(aNode, typeof(GridReportItemDef));
			if (treeNode != null)
				return (GridReportItemDef)treeNode.Tag;
			return null;
		}


		/// <summary>
		/// Clears the grid, then wraps the selected node's Tag in the descriptor for its type and
		/// subscribes OnNodeChanged. Report, cell, item and color rule descriptors also report
		/// method changes. Indicator rule, query and connection query descriptors report only
		/// member changes. An unmatched Tag, such as the default-attributes string, leaves the grid
		/// empty.
		/// </summary>
		protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
				return;

			if (aNode == null)
				return;

			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor objDesc = null;

			object obj = aNode.Tag;
			GridReportDef gridReportDef = obj as GridReportDef;
			if (gridReportDef != null)
			{
				objDesc = new GridReportDescriptor(dTree.Grid, gridReportDef);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				objDesc.OnMethodChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}
			GridReportCellDef gridCell = obj as GridReportCellDef;
			if (gridCell != null)
			{
				objDesc = new GridReportCellDescriptor(dTree.Grid, gridCell);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				objDesc.OnMethodChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}
			GridReportItemDef gridItem = obj as GridReportItemDef;
			if (gridItem != null)
			{
				// if it's a default item - do not show query table
				if (gridItem.DesignType == GridReportItemDef.ItemDesignType.Item)
					objDesc = new GridReportDefaultItemDescriptor(dTree.Grid, gridItem);
				else
					objDesc = new GridReportItemDescriptor(dTree.Grid, gridItem);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				objDesc.OnMethodChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}
			ReportColorRule cRule =  obj as ReportColorRule;
			if (cRule != null)
			{
				objDesc = new ReportColorRuleDescriptor(dTree.Grid, cRule);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				objDesc.OnMethodChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}

			ReportIndicatorRule indRule =  obj as ReportIndicatorRule;
			if (indRule != null)
			{
				// The indicator descriptor is the only one given evTypeHash, which OnEnterView
				// built.
				objDesc = new ReportIndicatorRuleDescriptor(dTree.Grid, indRule, evTypeHash);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent   += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}

			ReportQueryDef queryDef = obj as ReportQueryDef;
			if (queryDef != null)
			{
				objDesc = new ReportQueryDescriptor(dTree.Grid, queryDef);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}

			GridReportConnectionsQueryDef connQueryDef = obj as GridReportConnectionsQueryDef;
			if (connQueryDef != null)
			{
				objDesc = new GridReportConnectionsQueryDescriptor(dTree.Grid, (IReportQuery)connQueryDef);
				dTree.Grid.SelectedObject = objDesc;
				objDesc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
		}


		/// <summary>
		/// Runs for the currently selected node. Objects implementing IIxviDexInfo have their tech
		/// info updated. Only a change to Name or ClassName refreshes the node's text and picture,
		/// since that text depends on those values.
		/// </summary>
		public void OnNodeChanged (object sender, AlfaDEventArgs e)
		{
			AlfaExplNode cNode = dTree.SelectedNode;
			if (cNode == null)
				return;

			object obj = cNode.Tag;

			if (obj is IIxviDexInfo)
				((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

			GridReportDef report = GetCurrentReport(cNode);

			if (e.Property.Name == "Name" ||	e.Property.Name == "ClassName" )
				SetNodeProperties(cNode, cNode.Tag);
		}


		/// <summary>
		/// Guarded by HasSubNodes before Nodes is cleared.
		/// </summary>
		private void ClearChildNodes(AlfaExplNode aNode)
		{
			if (aNode.HasSubNodes)
				aNode.Nodes.Clear();
		}


		/// <summary>
		/// Routes the clipboard XML by the target node's kind. Tagged nodes either add pasted
		/// content as children or replace the target object. The default-attributes group accepts
		/// only items. A connection query node matches no branch, so nothing is pasted there.
		/// </summary>
		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// can be pasted in GridReportDef
			if (aNode.Tag is GridReportDef)
				PasteInReport(reader, aNode);

			// can be pasted in GridReportCellDef
			if (aNode.Tag is GridReportCellDef)
				PasteInCell(reader, aNode);

			// can be pasted in GridReportItemDef
			if (aNode.Tag is GridReportItemDef)
				PasteInItem(reader, aNode);

			if (aNode.Tag is ReportColorRule)
				PasteInColorRule(reader, aNode);

			if (aNode.Tag is ReportIndicatorRule)
				PasteInIndicatorRule(reader, aNode);

			if (aNode.Tag is ReportQueryDef)
				PasteInReportQuery(reader, aNode);

			if (IsDefAttrNode(aNode))
				PasteInDefAttrGroup(reader, aNode);
		}

		/// <summary>
		/// Reads until the first element named GridReportDef, GridReportCellDef or
		/// GridReportItemDef and handles only that one. Other elements are skipped and the loop
		/// ends at the end of input.
		/// </summary>
		private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "GridReportDef")
					{
						// A whole pasted report replaces the field while keeping the current name,
						// and the root node is rebuilt so its Tag points at the new object.
						GridReportDef newReport = new GridReportDef();
						newReport.ReadXml(reader);
						newReport.Name = report.Name;
						this.report = newReport;

						BuildReportNode(aNode, newReport, newReport);

						PrepareTreeUpdate(aNode, newReport);
						break;
					}
					else if (reader.Name == "GridReportCellDef")
					{
						GridReportCellDef cellDef = new GridReportCellDef();
						cellDef.ReadXml(reader);

						// GetUniqueName keeps cell names distinct when the same cell is pasted
						// twice.
						cellDef.Name = report.Cells.GetUniqueName(cellDef.Name);
						report.Cells.Add(cellDef);

						CreateCellNode(aNode, cellDef, cellDef);
						break;
					}
					else if (reader.Name == "GridReportItemDef") //add to default item array
					{
						GridReportItemDef itemDef = new GridReportItemDef();
						itemDef.ReadXml(reader);

						// An item pasted on the root becomes a default item: empty name, design
						// type Item, no nested items or queries. It is then added to ItemInfos
						// under the group node if that node is found.
						itemDef.Name = "";
						itemDef.DesignType = GridReportItemDef.ItemDesignType.Item;
						itemDef.Items.Clear();
						itemDef.Queries.Clear();

						report.ItemInfos.Add(itemDef);

						AlfaExplNode defAttrNode = GetDefAttrNode(aNode);
						if (defAttrNode != null)
							CreateItemNode(defAttrNode, itemDef, itemDef);

						break;
					}
				}
			}
		}

		/// <summary>
		/// Accepts only GridReportItemDef and strips it into a default item the same way
		/// PasteInReport does, then adds it to ItemInfos and under this group node.
		/// </summary>
		private void PasteInDefAttrGroup(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)GetCurrentReport(aNode);

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "GridReportItemDef") //add to default item array
					{
						GridReportItemDef itemDef = new GridReportItemDef();
						itemDef.ReadXml(reader);

						itemDef.Name = "";
						itemDef.DesignType = GridReportItemDef.ItemDesignType.Item;
						itemDef.Items.Clear();
						itemDef.Queries.Clear();

						report.ItemInfos.Add(itemDef);

						CreateItemNode(aNode, itemDef, itemDef);
						break;
					}
				}
			}

		}

		/// <summary>
		/// A pasted cell replaces the target at the same index in report.Cells and keeps the
		/// target's name. Items, color rules and indicator rules are added to the target with
		/// unique names.
		/// </summary>
		private void PasteInCell(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)GetCurrentReport(aNode);

			GridReportCellDef anObj = (GridReportCellDef)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "GridReportCellDef")
					{
						GridReportCellDef cellDef = new GridReportCellDef();
						cellDef.ReadXml(reader);
						cellDef.Name = anObj.Name;

						int idx = report.Cells.IndexOfObject(anObj);
						report.Cells.RemoveAt(idx);
						report.Cells.Insert(idx, cellDef);

						BuildCellNode(aNode, cellDef, cellDef);
						break;
					}
					else if (reader.Name == "GridReportItemDef")
					{
						GridReportItemDef itemDef = new GridReportItemDef();
						itemDef.ReadXml(reader);

						itemDef.Name = anObj.Items.GetUniqueName(itemDef.Name);
						anObj.Items.Add(itemDef);

						CreateItemNode(aNode, itemDef, itemDef);
						break;

					}
					else if (reader.Name == "ColorRule")
					{
						ReportColorRule cRule = new ReportColorRule();
						cRule.ReadXml(reader);

						cRule.Name = anObj.ColorRules.GetUniqueName(cRule.Name);
						anObj.ColorRules.Add(cRule);

						CreateColorRuleNode(aNode, cRule, cRule);
						break;
					}
					else if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule indRule = new ReportIndicatorRule();
						indRule.ReadXml(reader);

						indRule.Name = anObj.IndicatorRules.GetUniqueName(indRule.Name);
						anObj.IndicatorRules.Add(indRule);

						CreateIndicatorRuleNode(aNode, indRule, indRule);
						break;
					}
				}
			}
		}

		/// <summary>
		/// A pasted item replaces the target and keeps its name and design type. A default item is
		/// swapped in report.ItemInfos with its children stripped. Otherwise it is swapped in the
		/// parent node's item list. Queries are added only to non-default items.
		/// </summary>
		private void PasteInItem(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)GetCurrentReport(aNode);

			GridReportItemDef anObj = (GridReportItemDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "GridReportItemDef")
					{
						GridReportItemDef itemDef = new GridReportItemDef();
						itemDef.ReadXml(reader);
						itemDef.Name = anObj.Name;
						itemDef.DesignType = anObj.DesignType;

						// If its a default item
						if (anObj.DesignType == GridReportItemDef.ItemDesignType.Item)
						{
							itemDef.Items.Clear();
							itemDef.Queries.Clear();

							int idx = report.ItemInfos.IndexOfObject(anObj);
							report.ItemInfos.RemoveAt(idx);
							report.ItemInfos.Insert(idx, itemDef);
						}
						else
						{
							// Assumes the parent node's Tag is a GridReportItemBaseDef, as for
							// cell and item nodes.
							GridReportItemBaseDef itemParDef = (GridReportItemBaseDef)aNode.Parent.Tag;
							int idx = itemParDef.Items.IndexOfObject(anObj);
							itemParDef.Items.RemoveAt(idx);
							itemParDef.Items.Insert(idx, itemDef);
						}

						BuildItemNode(aNode, itemDef, itemDef);
						break;
					}
					else if (reader.Name == "Query" && anObj.DesignType != GridReportItemDef.ItemDesignType.Item)	// not inserted in default objects
					{
						ReportQueryDef queryDef = new ReportQueryDef();
						queryDef.ReadXml(reader);

						queryDef.Name = anObj.Queries.GetUniqueName(queryDef.Name);
						anObj.Queries.Add(queryDef);

						CreateQueryNode(aNode, queryDef, queryDef);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the rule at the same index in the parent cell's ColorRules, keeping the old
		/// name, then rebuilds the node in place.
		/// </summary>
		private void PasteInColorRule(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)GetCurrentReport(aNode);

			ReportColorRule anObj = (ReportColorRule)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element  && reader.Name == "ColorRule")
				{
					ReportColorRule cRule = new ReportColorRule();
					cRule.ReadXml(reader);
					cRule.Name = anObj.Name;

					GridReportCellDef parObj = (GridReportCellDef)aNode.Parent.Tag;

					int idx = parObj.ColorRules.IndexOfObject(anObj);
					parObj.ColorRules.RemoveAt(idx);
					parObj.ColorRules.Insert(idx, cRule);

					BuildColorRuleNode(aNode, cRule, cRule);
					break;
				}
			}
		}

		/// <summary>
		/// Same replacement for indicator rules, in the parent cell's IndicatorRules.
		/// </summary>
		private void PasteInIndicatorRule(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)GetCurrentReport(aNode);

			ReportIndicatorRule anObj = (ReportIndicatorRule)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element  && reader.Name == "IndicatorRule")
				{
					ReportIndicatorRule indRule = new ReportIndicatorRule();
					indRule.ReadXml(reader);
					indRule.Name = anObj.Name;

					GridReportCellDef parObj = (GridReportCellDef)aNode.Parent.Tag;

					int idx = parObj.IndicatorRules.IndexOfObject(anObj);
					parObj.IndicatorRules.RemoveAt(idx);
					parObj.IndicatorRules.Insert(idx, indRule);

					BuildIndicatorRuleNode(aNode, indRule, indRule);
					break;
				}
			}
		}

		/// <summary>
		/// Replaces the query at the same index in the parent item's Queries, keeping the old name.
		/// </summary>
		private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
		{
			GridReportDef report = (GridReportDef)GetCurrentReport(aNode);

			ReportQueryDef anObj = (ReportQueryDef)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element  && reader.Name == "Query")
				{
					ReportQueryDef queryDef = new ReportQueryDef();
					queryDef.ReadXml(reader);
					queryDef.Name = anObj.Name;

					GridReportItemDef parObj = (GridReportItemDef)aNode.Parent.Tag;

					int idx = parObj.Queries.IndexOfObject(anObj);
					parObj.Queries.RemoveAt(idx);
					parObj.Queries.Insert(idx, queryDef);

					BuildQueryNode(aNode, queryDef, queryDef);
					break;
				}
			}
		}

		/// <summary>
		/// Removes the model object from the collection that owns it, then removes the node. Does
		/// nothing without a selection or an owning report. A Tag matching no branch still has its
		/// node deleted.
		/// </summary>
		protected override void CmDelete(PresentationEvent ev)
		{
			AlfaExplNode currentNode = dTree.SelectedNode;
			if (currentNode == null)
				return;

			GridReportDef report = GetCurrentReport(currentNode);
			if (report == null)
				return;

			if (currentNode.Tag is GridReportCellDef)
			{
				GridReportCellDef cellDef = (GridReportCellDef)currentNode.Tag;
				report.Cells.RemoveObject(cellDef);
			}

			if (currentNode.Tag is GridReportItemDef)
			{
				GridReportItemDef itemDef = (GridReportItemDef)currentNode.Tag;
				// The parent node decides the owner: a nested item's parent item, a cell, or
				// report.ItemInfos for the default-attributes group.
				if (currentNode.Parent.Tag is GridReportItemDef)
					((GridReportItemDef)currentNode.Parent.Tag).Items.RemoveObject(itemDef);
				else if (currentNode.Parent.Tag is GridReportCellDef)
					((GridReportCellDef)currentNode.Parent.Tag).Items.RemoveObject(itemDef);
				else if (currentNode.Parent.Tag is string && (string)currentNode.Parent.Tag == defAttrTag) //Default Item
					report.ItemInfos.RemoveObject(itemDef);
			}

			if (currentNode.Tag is ReportColorRule)
			{
				ReportColorRule cRule = (ReportColorRule)currentNode.Tag;
				GetCurrentCell(currentNode).ColorRules.RemoveObject(cRule);
			}

			if (currentNode.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule indRule = (ReportIndicatorRule)currentNode.Tag;
				GetCurrentCell(currentNode).IndicatorRules.RemoveObject(indRule);
			}

			if (currentNode.Tag is ReportQueryDef)
			{
				ReportQueryDef queryDef = (ReportQueryDef)currentNode.Tag;
				GetCurrentItem(currentNode).Queries.RemoveObject(queryDef);
			}

			DeleteOneNode(currentNode);

		}

		/// <summary>
		/// Deleting the root is disabled. Every other node follows the same enabling rule as copy.
		/// </summary>
		protected override void CeDelete(WebDesignerMenuItem anItem)
		{
			if  (dTree.SelectedNode.Tag is GridReportDef)
			{
				anItem.Enabled = false;
				return;
			}

			CeCopy(anItem);
		}


		/// <summary>
		/// Reached from the root menu, so the selected Tag is the report. New cells are named from
		/// "Cell" made unique within Cells. PrepareTreeUpdate is given the new object.
		/// </summary>
		protected void CmAddNewCell(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null)
				return;

			GridReportDef report = (GridReportDef)dTree.SelectedNode.Tag;
			if (report == null)
				return;

			AlfaExplNode node = dTree.SelectedNode;

			GridReportCellDef cellDef = new GridReportCellDef();
			cellDef.Name = report.Cells.GetUniqueName("Cell");

			report.Cells.Add(cellDef);

			CreateCellNode(node, cellDef, cellDef);

			PrepareTreeUpdate(node, cellDef);
		}

		/// <summary>
		/// Can start from the root or the group node. From the root, the group child is looked up
		/// so the new default item lands under it. The item gets design type Item and no name.
		/// </summary>
		protected void CmAddNewDefItem(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null)
				return;

			GridReportDef report = GetCurrentReport(dTree.SelectedNode);
			if (report == null)
				return;

			AlfaExplNode node = dTree.SelectedNode;

			GridReportItemDef itemDef = new GridReportItemDef();
			itemDef.DesignType = GridReportItemDef.ItemDesignType.Item;

			report.ItemInfos.Add(itemDef);

			AlfaExplNode intNode = dTree.SelectedNode;
			// if current node is report node - fined def attributes node
			if (dTree.SelectedNode.Tag is GridReportDef)
				intNode = GetDefAttrNode(dTree.SelectedNode);

			CreateItemNode(intNode, itemDef, itemDef);

			PrepareTreeUpdate(node, itemDef);
		}

		/// <summary>
		/// Reached from cell and item nodes, whose Tags are both treated as GridReportItemBaseDef.
		/// The new item is named from "Item" made unique among the target's items.
		/// </summary>
		protected void CmAddNewItem(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null)
				return;

			AlfaExplNode node = dTree.SelectedNode;
			GridReportItemBaseDef itembase = (GridReportItemBaseDef)dTree.SelectedNode.Tag;
			if (itembase == null)
				return;

			GridReportItemDef itemDef = new GridReportItemDef();
			itemDef.Name = itembase.Items.GetUniqueName("Item");

			itembase.Items.Add(itemDef);

			CreateItemNode(node, itemDef, itemDef);

			PrepareTreeUpdate(node, itemDef);
		}


		/// <summary>
		/// Reached from a cell node. The rule is named from "Color Rule" made unique among the
		/// cell's color rules.
		/// </summary>
		protected void CmAddNewColorRule(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null)
				return;

			AlfaExplNode node = dTree.SelectedNode;
			GridReportCellDef cellDef = (GridReportCellDef)node.Tag;
			if (cellDef == null)
				return;

			ReportColorRule cRule = new ReportColorRule();
			cRule.Name = cellDef.ColorRules.GetUniqueName("Color Rule");

			cellDef.ColorRules.Add(cRule);

			CreateColorRuleNode(node, cRule, cRule);

			PrepareTreeUpdate(node, cRule);
		}		

		/// <summary>
		/// Reached from a cell node. The rule is named from "Indicator Rule" made unique among the
		/// cell's indicator rules.
		/// </summary>
		protected void CmAddNewIndicatorRule(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null)
				return;

			AlfaExplNode node = dTree.SelectedNode;
			GridReportCellDef cellDef = (GridReportCellDef)node.Tag;
			if (cellDef == null)
				return;

			ReportIndicatorRule indRule = new ReportIndicatorRule();
			indRule.Name = cellDef.IndicatorRules.GetUniqueName("Indicator Rule");

			cellDef.IndicatorRules.Add(indRule);

			CreateIndicatorRuleNode(node, indRule, indRule);

			PrepareTreeUpdate(node, indRule);
		}		

		/// <summary>
		/// Reached from a non-default item node. The query is named from "Query" made unique within
		/// that item's queries.
		/// </summary>
		protected void CmAddNewQuery(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null)
				return;

			AlfaExplNode node = dTree.SelectedNode;
			GridReportItemDef itemDef = (GridReportItemDef)node.Tag;
			if (itemDef == null)
				return;

			ReportQueryDef queryDef = new ReportQueryDef();
			queryDef.Name = itemDef.Queries.GetUniqueName("Query");

			itemDef.Queries.Add(queryDef);

			CreateQueryNode(node, queryDef, queryDef);

			PrepareTreeUpdate(node, queryDef);
		}		


	}
}
