/*
 * Edits an affinity-matrix report in a web designer. On entering the view it finds the first
 * Presentation control with subtype AffinityMatrix, parses that control's XML into a
 * CustomMatrixReportDef and fills the indicator lookup tables. RescanTree shows the report as a
 * tree: one root, four query groups (rows, columns, cells, connections) and one node per SQL
 * statement. The selected node's object is shown in the property grid, and menu commands add,
 * paste, cut and delete queries by changing both a group's query list and the tree. On exit with a
 * positive result, the statements are collected back from the tree in tree order, stored as the
 * report's commands and written into the control's XML.
 */
using System;
using System.Collections;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass("EditorHandler")]
	public class CustomMatrixReport_DesignerWeb : WebReportDesignerBase
	{
		/// <summary>
		/// Parsed definition of the matrix control; it stays null when the view has no
		/// AffinityMatrix control, and then OnExitView saves nothing.
		/// </summary>
		private CustomMatrixReportDef report = null;

		/// <summary>
		/// Filled by CreateIndicatorHash: maps each IndicatorType row reference to the text
		/// "evaluation name/indicator name".
		/// </summary>
		private Hashtable indTypeHash = new Hashtable();
		/// <summary>
		/// Filled by CreateIndicatorHash: maps each evaluation type name to an AlfaStrArray of its
		/// indicator type names.
		/// </summary>
		private Hashtable evTypeHash = new Hashtable();

		public CustomMatrixReport_DesignerWeb()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Called before any base member such as alfaReport or ms is read below.
				InitBase(aView);

				AlfaViewDef viewDef = alfaReport.ViewDef;

				// A report without a view definition gets a new custom report view created with
				// ms.
				if (viewDef == null)
					viewDef = alfaReport.CreateCustomReportView(ms);

				AlfaControlDefArray all = viewDef.GetAllControls();
				// Only the first control with type Presentation and subtype AffinityMatrix is
				// taken; if none matches, controlDef is not assigned here.
				for (int index = 0; index < all.Count; index++)
				{
					AlfaControlDef asdf = all[index];
					if (asdf.Type.Equals("Presentation") && asdf.SubType.Equals("AffinityMatrix"))
					{
						controlDef = asdf;
						break;
					}
				}

				//Check if any object in the view supports BeforeNavigate.
				//If not create object and support for it, because we except that event to happen.
				if (controlDef != null)
				{
					// Only the first presentation object is checked and given OnBeforeNavigate;
					// with no presentation objects nothing is added.
					if (viewDef.PresentationObjects.Count > 0)
					{
						AlfaPresentationDef obj = viewDef.PresentationObjects[0];

						//Check if object support before navigate event
						if (obj.Methods.FindByType("OnBeforeNavigate") == null)
							obj.AddMethod(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
					}

					report = new CustomMatrixReportDef();
					// The whole report, including its query commands, is parsed from the control's
					// stored XML.
					report.ReadXml(controlDef.XmlDef);

					//Create Indicator Hash
					CreateIndicatorHash();
				}
			}
			catch (Exception ex)
			{
				// Any failure is recorded on the view's error state instead of being thrown,
				// leaving whatever was set up before the failure in place.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false result means the edit was not accepted, so nothing is written back.
			if (!bRes)
				return;

			try
			{
				if ((controlDef != null) && (report != null))
				{
					AlfaSqlStatementArray cmds = new AlfaSqlStatementArray();
					// Commands are rebuilt from the tree rather than taken from the group lists,
					// so the saved order is tree order: rows, columns, cells, then connections,
					// each group in node order.
					GetSqlCommands(reportRoot, cmds);
					report.Commands = cmds;

					// The serialized definition replaces the control's XML, and SetChanges passes
					// the modified report to the designer.
					controlDef.XmlDef = report.GetDefAsString();
					reportDesigner.SetChanges(alfaReport);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/*
		 * Hämta SQL statements i trädet (från rotnoden)
		 */
		void GetSqlCommands(AlfaExplNode aNode, AlfaSqlStatementArray tmp)
		{
			// Depth-first pre-order walk: a node's own statement is added before those of its
			// children. For example, root, Rows, Query1, Query2, Columns gives Query1 then Query2
			// before any column query.
			if (aNode.Tag is AlfaSqlStatement)
				tmp.Add((AlfaSqlStatement)aNode.Tag);

			if (aNode.Nodes != null)
			{
				for (int i = 0; i < aNode.Nodes.Count; i++)
					GetSqlCommands(aNode.Nodes[i], tmp);
			}
		}

		/// <summary>
		/// OnGetExplorerMenu
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
		{
			base.OnGetExplorerMenu(anObject, aNode, aMenu);

			WebDesignerMenuItem it = null;
			// Add New Query is offered only on group nodes, because CmAddNewQuery casts the
			// selected node's tag to SqlGroup.
			if (aNode.Tag is CustomMatrixReportDef == false && aNode.Tag is SqlGroup)
			{
				it = aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
				aMenu.AddSeparator();
			}
			aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
			aMenu.AddSeparator();

			// Cut is offered only on query nodes; the report root and the four groups cannot be
			// cut from the menu.
			if (aNode.Tag is CustomMatrixReportDef == false && aNode.Tag is SqlGroup == false)
			{
				it = aMenu.CreateCutItem();
				CeCut(it);
			}

			// Copy and Paste are offered on every node; PasteReportObject decides what a paste
			// does from the target node's tag.
			it = aMenu.CreateCopyItem();
			CeCopy(it);

			it = aMenu.CreatePasteItem();
			CePaste(it);

			if (aNode.Tag is CustomMatrixReportDef == false && aNode.Tag is SqlGroup == false)
			{
				it = aMenu.CreateDeleteItem();
				CeDelete(it);
			}
		}

		/// <summary>
		/// OnGetCommandPrompt
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
		public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
		{
			try
			{
				switch (aCmd)
				{
					case "CmPaste":
						CmPaste(ev);
						break;
					case "CmCut":
					case "CmDelete":
						// With no selection nothing happens; Cut and Delete ask for confirmation
						// only on query nodes.
						AlfaExplNode node = SelectedNode;
						if (node == null) { return; }

						if (node.Tag is AlfaSqlStatement)
							ev.Message = SolTr.Translate("Would you like to delete the query");
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Reads every IndicatorType with its evaluation type name through an inner join and fills
		/// both lookup tables in one pass. For example, a row with evaluation name A and indicator
		/// name B stores "A/B" under the row's reference and adjoins B to the list kept under A.
		/// </summary>
		private void CreateIndicatorHash()
		{
			AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet ds = ms.GetDataSet(sql);

			int etyp = ds.GetColIndex("EvaluationType.Name");
			int ietyp = ds.GetColIndex("IndicatorType.Name");

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference rf = ds[i].Reference;
				String evName = ds[i].GetString(etyp);
				String indName = ds[i].GetString(ietyp);
				String str = "";
				str = evName + "/" + indName;

				indTypeHash[rf] = str;

				// The list for an evaluation name is created the first time that name appears and
				// is reused for later rows.
				AlfaStrArray arr = (AlfaStrArray)evTypeHash[evName];
				if (arr == null)
				{
					arr = new AlfaStrArray();
					evTypeHash[evName] = arr;
				}

				arr.Adjoin(indName);
			}
		}

		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			try
			{
				dTree = aTree;

            // Errors from the previous scan and all old nodes are dropped, so the tree is built
            // from scratch each time.
            errors.Clear();
            dTree.Explorer.RootNode.ClearNodes();

			// The root is created with empty text; BuildReportNode then sets its text to the
			// report name through SetNodeProperties.
			reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
			reportRoot.Tag = report;
			BuildReportNode(reportRoot, report, aSelObj);
			reportRoot.IsExpanded = true;
			SelectNode(reportRoot);
			}
			catch (Exception ex)
			{
				// A failure while building is kept in errors instead of being thrown.
				errors.Add(ex.Message);
			}
		}

		/*
		 * Setta properties för noder
		 */
		void SetNodeProperties(AlfaExplNode aNode, Object aSemObj)
		{
			// Each branch checks a separate type, so an object of any other type leaves the node
			// unchanged.
			if (aSemObj is CustomMatrixReportDef)
			{
				CustomMatrixReportDef report = (CustomMatrixReportDef)aSemObj;
				aNode.Tag = report;
				aNode.Text = alfaReport.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
			}

			if (aSemObj is SqlGroup)
			{
				SqlGroup grp = (SqlGroup)aSemObj;
				aNode.Tag = grp;
				aNode.Text = grp.Caption;
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
			}

			if (aSemObj is AlfaSqlStatement)
			{
				AlfaSqlStatement qry = (AlfaSqlStatement)aSemObj;
				aNode.Tag = qry;
				aNode.Text = qry.ToString();
				aNode.Picture = "Query.png";
				aNode.HasMenu = true;
			}
		}

		void BuildReportNode(AlfaExplNode aNode, CustomMatrixReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();

			SetNodeProperties(aNode, anObj);

			SqlGroup grp = null;

			//Query-noder
			grp = new SqlGroup("RowQuery", SolTr.Translate("Rows"), anObj.Commands.GetByType("RowQuery"));
			CreateSqlGroupNode(aNode, grp, aSelObj);

			grp = new SqlGroup("ColumnQuery", SolTr.Translate("Columns"), anObj.Commands.GetByType("ColumnQuery"));
			CreateSqlGroupNode(aNode, grp, aSelObj);

			grp = new SqlGroup("CellQuery", SolTr.Translate("Cells"), anObj.Commands.GetByType("CellQuery"));
			CreateSqlGroupNode(aNode, grp, aSelObj);

			grp = new SqlGroup("ConnectionQuery", SolTr.Translate("Connections"), anObj.Commands.GetByType("ConnectionQuery"));
			CreateSqlGroupNode(aNode, grp, aSelObj);
		}

		/*
		 * Get end of queries in group node
		 */
		int GetInsertPosition(AlfaExplNode aParentNode, AlfaSqlStatement anObj)
		{
			// Returns the index just after the last child whose tag is a SQL statement, or 0 if
			// there is none. For example, a group with two query nodes yields 2, so the next query
			// is appended after them.
			int pos = 0;

			if (aParentNode.HasSubNodes)
			{
				// Find type in parent
				for (int n = aParentNode.Nodes.Count - 1; n >= 0; n--)
				{
					if (aParentNode.Nodes[n].Tag is AlfaSqlStatement)
					{
						pos = (n + 1);
						break;
					}
				}
			}

			return pos;
		}

		void CreateSqlGroupNode(AlfaExplNode aParentNode, SqlGroup anObj, object aSelObj)
		{

			AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			// The group node is selected only when this group object is the one passed as aSelObj.
			if (anObj == aSelObj) SelectedNode = node;

			BuildSqlGroupNode(node, anObj, aSelObj);
		}

		void BuildSqlGroupNode(AlfaExplNode aNode, SqlGroup anObj, object aSelObj)
		{
			aNode.ClearNodes();

			SetNodeProperties(aNode, anObj);

			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				AlfaSqlStatement query = anObj.Queries[i];
				CreateQueryNode(aNode, query, aSelObj);
			}
		}

		void CreateQueryNode(AlfaExplNode aParentNode, AlfaSqlStatement anObj, object aSelObj)
		{
			int newpos = GetInsertPosition(aParentNode, anObj);

			// The new node goes after the existing query nodes, so queries appear in list or
			// creation order.
			AlfaExplNode node = aParentNode.CreateInsertNode(newpos, anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(node);

			BuildQueryNode(node, anObj, aSelObj);
		}

		void BuildQueryNode(AlfaExplNode aNode, AlfaSqlStatement anObj, object aSelObj)
		{
			aNode.ClearNodes();

			SetNodeProperties(aNode, anObj);
		}

		//Returnera aktuell rapport.
		CustomMatrixReportDef GetCurrentReport(AlfaExplNode aNode)
		{
			// Uses the base GetCurrentTypeNode to find the node whose tag is a
			// CustomMatrixReportDef; returns null if none is found.
			AlfaExplNode repNode = GetCurrentTypeNode(aNode, typeof(CustomMatrixReportDef));
			if (repNode != null) return repNode.Tag as CustomMatrixReportDef;
			return null;
		}

		//Sätt objekt i property grid
		protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			// Without a property grid nothing is shown; a null node leaves the current grid object
			// as it was.
			if (dTree.Grid == null) return;

			if (aNode == null)
			{
				return;
			}

			// The grid is cleared first, so group nodes, which match neither branch below, show an
			// empty grid.
			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor descr = null;

			if (aNode.Tag is CustomMatrixReportDef)
			{
				CustomMatrixReportDef rd = (CustomMatrixReportDef)aNode.Tag;
				descr = new CustomMatrixReportDescriptor(dTree.Grid, rd);
				dTree.Grid.SelectedObject = descr;
				// Changes to report members and methods both go to OnNodeChanged.
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}

			if (aNode.Tag is AlfaSqlStatement)
			{
				AlfaSqlStatement qry = (AlfaSqlStatement)aNode.Tag;
				descr = new AlfaSqlStatementDescriptor(dTree.Grid, qry);
				dTree.Grid.SelectedObject = descr;
				// For queries, only member changes go to OnNodeChanged.
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
		}

		public void OnNodeChanged(Object sender, AlfaDEventArgs e)
		{
			AlfaExplNode node = SelectedNode;
			if (node == null) { return; }

			Object selObj = node.Tag;

			// Objects carrying technical info have it marked as changed on every property edit.
			if (selObj is IIxviDexInfo)
			{
				((IIxviDexInfo)selObj).TechInfo.ChangeTechInfo();
			}

			CustomMatrixReportDef trdr = GetCurrentReport(node);

			//Name has been changed, reset name
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
			{
				// Only edits to Name, ClassName or MapName prepare a tree update and reapply the
				// node's text, picture and menu.
				PrepareTreeUpdate(node, node.Tag);
				SetNodeProperties(node, node.Tag);
			}
		}

		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// The paste is routed by the target node's tag: report, single query or group.
			if (aNode.Tag is CustomMatrixReportDef)
				PasteInReport(ev, reader, aNode);

			if (aNode.Tag is AlfaSqlStatement)
				PasteInReportQuery(ev, reader, aNode);

			if (aNode.Tag is SqlGroup)
				PasteInQueriesGroup(ev, reader, aNode);
		}

		void PasteInReport(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			CustomMatrixReportDef rpt = (CustomMatrixReportDef)aNode.Tag;

			// Reads forward to the first CustomMatrixReportDef element; if the stream ends without
			// one, the paste fails with pasteErrorMsg.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "CustomMatrixReportDef")
					{
						CustomMatrixReportDef newrpt = new CustomMatrixReportDef();

						// With an empty or whitespace result, only a replace question is set and
						// nothing is read; the content is pasted only when ev.Result holds an
						// answer.
						if (string.IsNullOrWhiteSpace(ev.Result)) { ev.Message = Tr.Translate("Would you like to replace the content of the report?"); return; }

						newrpt.ReadXml(reader);
						// Rebuilds the root and its four groups from the pasted definition, with
						// the new report as the node's tag.
						BuildReportNode(aNode, newrpt, newrpt);
						PrepareTreeUpdate(aNode, newrpt);
						return;
					}
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);

		}

		private void PasteInQueriesGroup(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			CustomMatrixReportDef rpt = GetCurrentReport(aNode);
			SqlGroup grp = (SqlGroup)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// Only the first SqlCommand element is pasted, and adding into a group asks no
					// confirmation.
					if (reader.Name == "SqlCommand")
					{
						AlfaSqlStatement newqry = new AlfaSqlStatement();

						newqry.ReadXml(reader);

						//Create a new name
						newqry.Name = grp.Queries.GetUniqueName(newqry.Name);

						// The name was made unique within this group, so pasting the same query
						// twice adds a second query under a different name.
						grp.Queries.Add(newqry);
						CreateQueryNode(aNode, newqry, newqry);
						PrepareTreeUpdate(aNode, newqry);
						return;
					}
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		private void PasteInReportQuery(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			CustomMatrixReportDef rpt = GetCurrentReport(aNode);
			// A query node's parent is its group, whose list holds the query being replaced.
			SqlGroup grp = (SqlGroup)aNode.Parent.Tag;
			AlfaSqlStatement qry = (AlfaSqlStatement)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "SqlCommand")
					{
						if (string.IsNullOrWhiteSpace(ev.Result)) { ev.Message = Tr.Translate("Would you like to replace the content of the report query?"); return; }

						AlfaSqlStatement newqry = new AlfaSqlStatement();
						newqry.ReadXml(reader);
						// The pasted query keeps the replaced query's name, so the node and the
						// list keep the same name.
						newqry.Name = qry.Name;

						AlfaExplNode nodeFrom = aNode.Parent as AlfaExplNode;

						//Replace the current query with the pasted
						int index = grp.Queries.IndexOfObject(qry);
						// Removing and inserting at the same index keeps the query's position in
						// the group and so in the saved command order.
						grp.Queries.RemoveAt(index);
						grp.Queries.Insert(index, newqry);

						//Rebuild subnodes
						BuildQueryNode(aNode, newqry, newqry);

						PrepareTreeUpdate(aNode, newqry);
						return;
					}
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		protected void CmAddNewQuery(PresentationEvent ev)
		{
			// The selected node must be a group node; the menu offers this command only there.
			if (SelectedNode == null) { return; }

			AlfaExplNode node = SelectedNode;

			if (SelectedNode.Tag == null) { return; }
			SqlGroup grp = (SqlGroup)SelectedNode.Tag;

			AlfaSqlStatement qry = new AlfaSqlStatement();
			qry.Name = grp.Queries.GetUniqueName("Query");
			// Type is set to the group key, such as RowQuery, so the query belongs to the matching
			// GetByType set.
			qry.Type = grp.Name;

			grp.Queries.Add(qry);

			CreateQueryNode(node, qry, qry);
			PrepareTreeUpdate(node, qry);
		}

		protected override void CmDelete(PresentationEvent ev)
		{
			AlfaExplNode node = SelectedNode;
			if (node == null) { return; }

			CustomMatrixReportDef rpt = GetCurrentReport(node);
			// Deletion is ignored outside a report tree.
			if (rpt == null) { return; }

			if (node.Tag is AlfaSqlStatement)
			{
				AlfaSqlStatement qry = (AlfaSqlStatement)node.Tag;
				// A query is removed from its group list as well as from the tree, keeping the two
				// in step.
				if (node.Parent.Tag is SqlGroup)
				{
					((SqlGroup)node.Parent.Tag).Queries.RemoveObject(qry);
				}
			}

			DeleteOneNode(node);
		}

		/// <summary>
		/// Holds the queries of one command type: Name is the type key such as RowQuery, Caption is
		/// the translated label shown on the node, and Queries is the list that the menu commands
		/// add to and remove from.
		/// </summary>
		private class SqlGroup
		{
			public AlfaSqlStatementArray Queries;
			public string Name = "";
			public string Caption = "";

			public SqlGroup(string aName, string aCaption, AlfaSqlStatementArray aQueries)
			{
				Name = aName; Caption = aCaption; Queries = aQueries;
			}
		}
	}
}
