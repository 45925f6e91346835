/*
 * Edits a lane-style diagram report inside the web report designer. On entering the view it finds
 * the first Presentation/Diagram control, parses its XML into a LaneReportDef and loads indicator
 * type names from the database. On leaving with a positive result it writes the definition back as
 * XML. In between, RescanTree and the Build/Create methods mirror the definition as an explorer
 * tree (report, lanes, their Node and Link sub-lanes, queries, colour and indicator rules). Menu
 * commands, paste handlers and the property grid change the model first and then patch the
 * matching tree nodes.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System.Xml;
using System;
using System.Collections;

namespace FenmeTo
{
	[AlfaClass("EditorHandler")]
	public class CustomLaneReport_DesignerWeb : WebReportDesignerBase
	{
		/// <summary>
		/// Definition being edited. OnEnterView creates it and OnExitView serialises it back into
		/// controlDef. PasteInReport can replace it with a pasted report.
		/// </summary>
		LaneReportDef report;
		/// <summary>
		/// Maps each IndicatorType row reference to the text "evaluation name/indicator type name",
		/// filled by CreateIndicatorHash.
		/// </summary>
		readonly Hashtable indTypeHash = new();
		/// <summary>
		/// Maps an evaluation type name to an AlfaStrArray of its indicator type names.
		/// SetPropertyGridObject hands it to the indicator rule descriptor.
		/// </summary>
		readonly Hashtable evTypeHash = new();

		public CustomLaneReport_DesignerWeb()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			// Any failure during setup goes to the view's error state instead of propagating.
			try
			{
				// InitBase must run first, because alfaReport and ms are read right after it.
				InitBase(aView);
				AlfaViewDef view = alfaReport.ViewDef;
				// A report with no view definition gets a custom report view built through ms, so
				// the control search below always has a view to scan.
				if (view == null)
					view = alfaReport.CreateCustomReportView(ms);

				AlfaControlDefArray ctrls = view.GetAllControls();
				// Only the first control with Type "Presentation" and SubType "Diagram" is edited.
				// Any later ones are left alone.
				for (int i = 0; i < ctrls.Count; i++)
				{
					AlfaControlDef iCtrl = ctrls[i];
					if (iCtrl.Type.Equals("Presentation") && iCtrl.SubType.Equals("Diagram"))
					{
						controlDef = iCtrl;
						break;
					}
				}

				// With no diagram control, report stays unset, and OnExitView then writes nothing
				// back.
				if (controlDef != null)
				{
					report = new LaneReportDef();
					report.ReadXml(controlDef.XmlDef);
					// The tree label for the report comes from the host report's name, not from
					// the name stored in the XML.
					report.Name = alfaReport.Name;
					CreateIndicatorHash();
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false bRes means the edit was cancelled, so the control XML is left unchanged.
			if (!bRes)
				return;

			try
			{
				// Both must exist. If OnEnterView found no diagram control, there is nothing to
				// serialise.
				if (controlDef != null && report != null)
				{
					controlDef.XmlDef = report.WriteXml();
					// Registers the modified report with the designer after its control XML is
					// replaced.
					reportDesigner.SetChanges(alfaReport);
				}
			}

			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject,
			AlfaExplNode aNode, WebDesignerMenu aMenu)
		{
			// The base menu items come first. The items below are appended after them.
			base.OnGetExplorerMenu(anObject, aNode, aMenu);

			WebDesignerMenuItem mi = null;

			// The "Add New …" command names match the Cm methods further down, and those methods
			// cast the selected node's tag to the type tested here.
			if (aNode.Tag is LaneReportDef)
			{
				mi = aMenu.AddItem(SolTr.Translate("Add New Lane"), "CmAddNewLane");
				mi = aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
				mi = aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is SubLaneDef)
			{
				// Sub-lane nodes (a lane's Node and Link) can only receive queries.
				mi = aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
				aMenu.AddSeparator();
			}

			aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
			aMenu.AddSeparator();

			// The report root and the sub-lanes get no Cut item. Every lane has exactly one Node
			// and one Link sub-lane, built by BuildLaneNode.
			if (!(aNode.Tag is LaneReportDef) && !(aNode.Tag is SubLaneDef))
			{
				mi = aMenu.CreateCutItem();
				CeCut(mi);
			}

			// Copy and Paste are offered on every node, including the root and the sub-lanes.
			// PasteReportObject handles each of those tag types.
			mi = aMenu.CreateCopyItem();
			CeCopy(mi);

			mi = aMenu.CreatePasteItem();
			CePaste(mi);

			// Delete is withheld from the same node types as Cut.
			if (!(aNode.Tag is LaneReportDef) && !(aNode.Tag is SubLaneDef))
			{
				mi = aMenu.CreateDeleteItem();
				CeDelete(mi);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
		public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
		{
			try
			{
				switch (aCmd)
				{
					// Cut and Delete share one confirmation prompt. A node whose tag matches none
					// of the four types gets no message.
					case "CmCut":
					case "CmDelete":
						AlfaExplNode node = SelectedNode;
						if (node == null)
							return;

						if (node.Tag is LaneDef)
							ev.Message = SolTr.Translate("Would you like to delete the lane?");
						else if (node.Tag is ReportQueryDef)
							ev.Message = SolTr.Translate("Would you like to delete the query?");
						else if (node.Tag is ReportColorRule)
							ev.Message = SolTr.Translate("Would you like to delete the color rule?");
						else if (node.Tag is ReportIndicatorRule)
							ev.Message = SolTr.Translate("Would you like to delete the indicator rule?");

						break;
					case "CmPaste":
						// Paste is passed on. The PasteIn methods set ev.Message themselves when
						// they need a confirmation.
						CmPaste(ev);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		void CreateIndicatorHash()
		{
			// Reads every indicator type together with the name of its evaluation type through an
			// inner join.
			AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";

			AlfaDataSet ds = ms.GetDataSet(sql);
			// Column positions are looked up once, outside the row loop.
			int evIndex = ds.GetColIndex("EvaluationType.Name");
			int ctIndex = ds.GetColIndex("IndicatorType.Name");
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference indRef = ds[i].Reference;
				string evName = ds[i].GetString(evIndex);
				string ctName = ds[i].GetString(ctIndex);

				// For example, evaluation "A" with indicator type "X" is stored as "A/X" under
				// that row's reference.
				string val = evName + "/" + ctName;
				indTypeHash[indRef] = val;

				// Groups indicator types by evaluation name. Rows (A,X), (A,Y), (B,X) produce A →
				// [X, Y] and B → [X], with the list created on the first row of each name.
				AlfaStrArray ctNames = evTypeHash[evName] as AlfaStrArray;
				if (ctNames == null)
				{
					ctNames = new AlfaStrArray();
					evTypeHash[evName] = ctNames;
				}

				ctNames.Adjoin(ctName);
			}
		}

		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			// Exceptions are collected in errors rather than thrown, so a failed rebuild leaves a
			// partly built tree.
			try
			{
				dTree = aTree;
				errors.Clear();
				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
				reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
				reportRoot.Tag = report;

				// aSelObj picks the node to select while the tree is built. SelectNode(reportRoot)
				// then runs after the build.
				BuildReportNode(reportRoot, report, aSelObj);

				reportRoot.IsExpanded = true;
				SelectNode(reportRoot);
			}
			catch (Exception e)
			{
				errors.Add(e.Message);
			}
		}

		/// <summary>
		/// Sets tag, label, icon and context menu for a node from its model object. The Tag
		/// assignment is what later handlers use to find the model object behind a node.
		/// </summary>
		void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			if (aSemObj is LaneReportDef)
			{
				LaneReportDef d = (LaneReportDef)aSemObj;
				aNode.Tag = d;
				aNode.Text = d.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
			}
			// This chain is separate from the LaneReportDef check above, so a report object falls
			// through all branches below without further changes.
			if (aSemObj is LaneDef)
			{
				LaneDef d = (LaneDef)aSemObj;
				aNode.Tag = d;
				aNode.Text = d.ToString();
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
			}
			else if (aSemObj is SubLaneNodeDef)
			{
				SubLaneNodeDef d = (SubLaneNodeDef)aSemObj;
				aNode.Tag = d;

				// Sub-lane labels read "Node" or "Node(caption)". An empty caption leaves the
				// plain translated word.
				string nodeText = SolTr.Translate("Node");
				if (d.Caption != "")
					nodeText += "(" + d.Caption + ")";

				aNode.Text = nodeText;
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
			}
			else if (aSemObj is SubLaneLinkDef)
			{
				SubLaneLinkDef d = (SubLaneLinkDef)aSemObj;
				aNode.Tag = d;

				string nodeText = SolTr.Translate("Link");
				if (d.Caption != "")
					nodeText += "(" + d.Caption + ")";

				aNode.Text = nodeText;
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportColorRule)
			{
				ReportColorRule d = (ReportColorRule)aSemObj;
				aNode.Tag = d;
				aNode.Text = d.ToString();
				aNode.Picture = "RDColorRule";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportIndicatorRule)
			{
				ReportIndicatorRule d = (ReportIndicatorRule)aSemObj;
				aNode.Tag = d;
				aNode.Text = d.ToString();
				aNode.Picture = "RDIndicatorRule";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportSizeRule)
			{
				ReportSizeRule d = (ReportSizeRule)aSemObj;
				aNode.Tag = d;
				aNode.Text = d.ToString();
				aNode.Picture = "RDSizeRule";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportQueryDef)
			{
				ReportQueryDef d = (ReportQueryDef)aSemObj;
				aNode.Tag = d;
				aNode.Text = d.ToString();
				aNode.Picture = "Query.png";
				aNode.HasMenu = true;
			}
		}

		/// <summary>
		/// Rebuilds a report node from scratch. Children come in a fixed order: lanes, then colour
		/// rules, then indicator rules. GetInsertPosition relies on that order when new rules are
		/// added later.
		/// </summary>
		void BuildReportNode(AlfaExplNode aNode, LaneReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			// lanes
			for (int i = 0; i < anObj.Lanes.Count; i++)
			{
				LaneDef lane = (LaneDef)anObj.Lanes[i];
				CreateLaneNode(aNode, lane, aSelObj);
			}

			// color rules
			for (int i = 0; i < anObj.ColorRules.Count; i++)
			{
				ReportColorRule rule = (ReportColorRule)anObj.ColorRules[i];
				CreateColorRuleNode(aNode, rule, aSelObj);
			}

			// indicators
			for (int i = 0; i < anObj.IndicatorRules.Count; i++)
			{
				ReportIndicatorRule rule = (ReportIndicatorRule)anObj.IndicatorRules[i];
				CreateIndicatorRuleNode(aNode, rule, aSelObj);
			}
		}

		/// <summary>
		/// Returns the child index just after the last lane or colour rule, so new colour rules
		/// stay ahead of indicator rules. Children [Lane1, Lane2, Color1, Ind1] give 3, placing the
		/// new rule before Ind1. A node with no children gives 0.
		/// </summary>
		int GetInsertPosition(AlfaExplNode aParentNode, ReportColorRule anObj)
		{
			int index = 0;

			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode eItem = aParentNode.Nodes[i];
					if ((eItem.Tag is LaneDef) || (eItem.Tag is ReportColorRule))
					{
						index = i + 1;
						break;
					}
				}
			}

			return index;
		}

		/// <summary>
		/// Returns the index after the last lane, colour rule or indicator rule. Children [Lane1,
		/// Color1, Ind1] give 3, which appends.
		/// </summary>
		int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj)
		{
			int index = 0;

			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode eItem = aParentNode.Nodes[i];
					if ((eItem.Tag is LaneDef) ||
						(eItem.Tag is ReportColorRule) ||
						(eItem.Tag is ReportIndicatorRule))
					{
						index = i + 1;
						break;
					}
				}
			}

			return index;
		}

		/// <summary>
		/// Returns the index after the last query, or 0 if there is none. Sub-lane nodes hold only
		/// queries, so this normally appends.
		/// </summary>
		int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
		{
			int index = 0;

			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					object itemTag = aParentNode.Nodes[i].Tag;
					if (itemTag is ReportQueryDef)
					{
						index = i + 1;
						break;
					}
				}
			}

			return index;
		}

		void CreateLaneNode(AlfaExplNode aParentNode, LaneDef anObj, object aSelObj)
		{
			// Lane nodes are appended with CreateNode rather than inserted at a computed position.
			AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			// Selection compares references, so only the exact object passed as aSelObj is
			// selected.
			if (anObj == aSelObj)
				SelectedNode = node;

			BuildLaneNode(node, anObj, aSelObj);
		}

		/// <summary>
		/// Each lane node has two children, in this order: its Node sub-lane, then its Link
		/// sub-lane.
		/// </summary>
		void BuildLaneNode(AlfaExplNode aNode, LaneDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			// sub lanes
			CreateSubLaneNode(aNode, anObj.Node, aSelObj);
			CreateSubLaneNode(aNode, anObj.Link, aSelObj);
		}

		void CreateSubLaneNode(AlfaExplNode aParentNode, SubLaneDef anObj, object aSelObj)
		{
			// The temporary "SubLane" text is replaced by SetNodeProperties inside
			// BuildSubLaneNode.
			AlfaExplNode node = aParentNode.CreateNode("SubLane") as AlfaExplNode;
			if (anObj == aSelObj)
				SelectedNode = node;

			BuildSubLaneNode(node, anObj, aSelObj);
		}

		void BuildSubLaneNode(AlfaExplNode aNode, SubLaneDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			//queries
			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				ReportQueryDef query = (ReportQueryDef)anObj.Queries[i];
				CreateQueryNode(aNode, query, aSelObj);
			}
		}

		void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			// Keeps queries grouped at the end of the sub-lane's children.
			int index = GetInsertPosition(aParentNode, anObj);
			AlfaExplNode node = aParentNode.CreateInsertNode(index, anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(node);

			BuildQueryNode(node, anObj, aSelObj);
		}

		void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}

		void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, object aSelObj)
		{
			int index = GetInsertPosition(aParentNode, anObj);
			AlfaExplNode node = aParentNode.CreateInsertNode(index, anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(node);

			BuildColorRuleNode(node, anObj, aSelObj);
		}

		void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}

		void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
		{
			int index = GetInsertPosition(aParentNode, anObj);
			AlfaExplNode node = aParentNode.CreateInsertNode(index, anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(node);

			BuildIndicatorRuleNode(node, anObj, aSelObj);
		}

		void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Walks from aNode to the node tagged with a LaneReportDef through GetCurrentTypeNode.
		/// Returns null if none is found.
		/// </summary>
		LaneReportDef GetCurrentReport(AlfaExplNode aNode)
		{
			AlfaExplNode node = GetCurrentTypeNode(aNode, typeof(LaneReportDef));
			if (node != null)
				return (node.Tag as LaneReportDef);

			return null;
		}

		protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
				return;

			if (aNode == null)
				return;

			// Clears the grid first, so an unmatched tag type leaves it empty.
			dTree.Grid.SelectedObject = null;
			AlfaObjDescriptor descr = null;
			if (aNode.Tag is LaneReportDef)
			{
				LaneReportDef d = (LaneReportDef)aNode.Tag;
				descr = new CustomLaneReportDescriptor(dTree.Grid, d);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is LaneDef)
			{
				LaneDef d = (LaneDef)aNode.Tag;
				descr = new LaneDefDescriptor(dTree.Grid, d);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is SubLaneNodeDef)
			{
				SubLaneNodeDef d = (SubLaneNodeDef)aNode.Tag;
				descr = new SubLaneNodeDefDescriptor(dTree.Grid, d);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is SubLaneLinkDef)
			{
				SubLaneLinkDef d = (SubLaneLinkDef)aNode.Tag;
				descr = new SubLaneLinkDefDescriptor(dTree.Grid, d);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is ReportColorRule)
			{
				ReportColorRule d = (ReportColorRule)aNode.Tag;
				descr = new ReportColorRuleDescriptor(dTree.Grid, d);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule d = (ReportIndicatorRule)aNode.Tag;
				// The indicator rule descriptor also receives the evaluation-to-indicator-type
				// map, and it is wired to member changes only, like the query descriptor below.
				descr = new ReportIndicatorRuleDescriptor(dTree.Grid, d, evTypeHash);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef d = (ReportQueryDef)aNode.Tag;
				descr = new ReportQueryDescriptor(dTree.Grid, d);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
			}
		}

		/// <summary>
		/// Works on the currently selected node rather than on the sender. The descriptor being
		/// edited belongs to that node, as set by SetPropertyGridObject.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			AlfaExplNode node = SelectedNode;
			if (node == null)
				return;

			object oTag = node.Tag;
			// Objects carrying technical info are flagged as changed on every edit.
			if (oTag is IIxviDexInfo)
				((IIxviDexInfo)oTag).TechInfo.ChangeTechInfo();

			LaneReportDef d = GetCurrentReport(node);
			// Only these properties affect a node's label, so only they trigger a relabel of that
			// single node.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
			{
				PrepareTreeUpdate(node, node.Tag);
				SetNodeProperties(node, node.Tag);
			}

			// A change to the lane list can add or remove lane nodes, so the whole report subtree
			// is rebuilt from the report field.
			if (e.Property.Name == "Lanes")
			{
				reportRoot.ClearNodes();
				BuildReportNode(reportRoot, report, reportRoot);
				PrepareTreeUpdate(reportRoot, report);
			}
		}

		/// <summary>
		/// Dispatches on the type of the target node. Each handler reads forward to the first
		/// element it recognises and throws pasteErrorMsg if the XML ends without one.
		/// </summary>
		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader,
			AlfaExplNode aNode)
		{
			if (aNode.Tag is LaneReportDef)
				PasteInReport(ev, reader, aNode);
			else if (aNode.Tag is LaneDef)
				PasteInLane(ev, reader, aNode);
			else if (aNode.Tag is ReportColorRule)
				PasteInColorRule(ev, reader, aNode);
			else if (aNode.Tag is ReportIndicatorRule)
				PasteInIndicatorRule(ev, reader, aNode);
			else if (aNode.Tag is ReportQueryDef)
				PasteInReportQuery(ev, reader, aNode);
			else if (aNode.Tag is SubLaneNodeDef)
				PasteInSubLaneNode(ev, reader, aNode);
			else if (aNode.Tag is SubLaneLinkDef)
				PasteInSubLaneLink(ev, reader, aNode);
		}

		void PasteInReport(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			LaneReportDef rep = (LaneReportDef)aNode.Tag;
			// Elements with other names are skipped, so the first recognised element decides the
			// action.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "LaneReportDef")
					{
						// Replacing the whole report needs confirmation. A blank ev.Result only
						// sets the question and returns with nothing changed, and the replacement
						// happens on a call where Result is filled.
						if (string.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = Tr.Translate("Would you like to replace the content of the report?");
							return;
						}

						LaneReportDef o = new LaneReportDef();
						o.ReadXml(reader);
						// The pasted definition keeps the current report name. The new object is
						// assigned to the report field and passed to the tree.
						o.Name = rep.Name;
						report = o;
						// Passing o as the selection object and rebuilding into the same node also
						// resets the node's Tag to the new report.
						BuildReportNode(aNode, o, o);
						PrepareTreeUpdate(aNode, o);
						return;
					}
					else if (reader.Name == "LaneDef")
					{
						// Lanes, colour rules and indicator rules pasted onto the report are added
						// without confirmation, under a name made unique within their list.
						LaneDef d = new LaneDef();
						d.ReadXml(reader);
						d.Name = rep.Lanes.GetUniqueName(d.Name);
						rep.Lanes.Add(d);

						// The new object is passed as aSelObj, so its node becomes selected.
						CreateLaneNode(aNode, d, d);
						PrepareTreeUpdate(aNode, d);
						return;
					}
					else if (reader.Name == "ColorRule")
					{
						ReportColorRule d = new ReportColorRule();
						d.ReadXml(reader);
						d.Name = rep.ColorRules.GetUniqueName(d.Name);
						rep.ColorRules.Add(d);

						CreateColorRuleNode(aNode, d, d);
						PrepareTreeUpdate(aNode, d);
						return;
					}
					else if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule d = new ReportIndicatorRule();
						d.ReadXml(reader);
						d.Name = rep.IndicatorRules.GetUniqueName(d.Name);
						rep.IndicatorRules.Add(d);

						CreateIndicatorRuleNode(aNode, d, d);
						PrepareTreeUpdate(aNode, d);
						return;
					}
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		void PasteInLane(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// Replaces the lane in place. It keeps the old lane's name and list position. For
			// Lanes [A, B, C], pasting onto B removes index 1 and inserts the new lane there,
			// named B.
			LaneReportDef rep = GetCurrentReport(aNode);
			LaneDef lane = (LaneDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "LaneDef")
				{
					if (string.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = Tr.Translate("Would you like to replace the content of the lane?");
						return;
					}

					LaneDef d = new LaneDef();
					d.ReadXml(reader);
					d.Name = lane.Name;

					int index = rep.Lanes.IndexOfObject(lane);
					rep.Lanes.RemoveAt(index);
					rep.Lanes.Insert(index, d);

					// Rebuilding into the existing node re-tags it with the new lane and recreates
					// its sub-lane children.
					BuildLaneNode(aNode, d, d);
					PrepareTreeUpdate(aNode, d);
					return;
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		void PasteInSubLaneNode(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			SubLaneDef queryHost = (SubLaneDef)aNode.Tag;
			// Sub-lane nodes are always children of a lane node, so the parent's tag is the owning
			// lane.
			LaneDef lane = (LaneDef)aNode.Parent.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "SubLaneNodeDef")
					{
						if (string.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = Tr.Translate("Would you like to replace the content of the lane node?");
							return;
						}

						SubLaneNodeDef d = new SubLaneNodeDef();
						d.ReadXml(reader);
						// Set copies the pasted definition into the lane's existing Node sub-lane.
						// The tree is rebuilt from the lane's Node sub-lane.
						lane.Node.Set(d);

						// The tree is rebuilt from lane.Node, not from d, so the node stays tagged
						// with the lane's existing object.
						BuildSubLaneNode(aNode, lane.Node, lane.Node);
						PrepareTreeUpdate(aNode, lane.Node);
						return;
					}
					else if (reader.Name == "Query")
					{
						// A pasted query is appended to this sub-lane's queries without
						// confirmation.
						ReportQueryDef d = new ReportQueryDef();
						// The unique name is worked out after ReadXml runs, so it replaces the
						// name read from the XML.
						d.ReadXml(reader);
						d.Name = queryHost.Queries.GetUniqueName(d.Name);
						queryHost.Queries.Add(d);

						CreateQueryNode(aNode, d, d);
						PrepareTreeUpdate(aNode, d);
						return;
					}
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Mirrors PasteInSubLaneNode for the lane's Link sub-lane.
		/// </summary>
		void PasteInSubLaneLink(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			SubLaneDef queryHost = (SubLaneDef)aNode.Tag;
			LaneDef lane = (LaneDef)aNode.Parent.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "SubLaneLinkDef")
					{
						if (string.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = Tr.Translate("Would you like to replace the content of the lane link?");
							return;
						}

						SubLaneLinkDef d = new SubLaneLinkDef();
						d.ReadXml(reader);
						lane.Link.Set(d);

						BuildSubLaneNode(aNode, lane.Link, lane.Link);
						PrepareTreeUpdate(aNode, lane.Link);
						return;
					}
					else if (reader.Name == "Query")
					{
						ReportQueryDef d = new ReportQueryDef();
						d.ReadXml(reader);
						d.Name = queryHost.Queries.GetUniqueName(d.Name);
						queryHost.Queries.Add(d);

						CreateQueryNode(aNode, d, d);
						// Refreshes the property grid for whatever node is selected after the new
						// query node is created.
						SetPropertyGridObject(SelectedNode);
						PrepareTreeUpdate(aNode, d);
						return;
					}
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Replaces the colour rule at its current index while keeping its name, in the same way as
		/// PasteInLane.
		/// </summary>
		void PasteInColorRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			ReportColorRule color = (ReportColorRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ColorRule")
				{
					if (string.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = Tr.Translate("Would you like to replace Color Rule content?");
						return;
					}

					ReportColorRule d = new ReportColorRule();
					d.ReadXml(reader);
					d.Name = color.Name;

					int index = rep.ColorRules.IndexOfObject(color);
					rep.ColorRules.RemoveAt(index);
					rep.ColorRules.Insert(index, d);

					BuildColorRuleNode(aNode, d, d);
					PrepareTreeUpdate(aNode, d);
					return;
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Replaces the indicator rule at its current index while keeping its name.
		/// </summary>
		void PasteInIndicatorRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			ReportIndicatorRule ind = (ReportIndicatorRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "IndicatorRule")
				{
					if (string.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = Tr.Translate("Would you like to replace the content of the indicator rule?");
						return;
					}

					ReportIndicatorRule d = new ReportIndicatorRule();
					d.ReadXml(reader);
					d.Name = ind.Name;

					int index = rep.IndicatorRules.IndexOfObject(ind);
					rep.IndicatorRules.RemoveAt(index);
					rep.IndicatorRules.Insert(index, d);

					BuildIndicatorRuleNode(aNode, d, d);
					PrepareTreeUpdate(aNode, d);
					return;
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		void PasteInReportQuery(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			LaneReportDef rep = GetCurrentReport(aNode);
			// Query nodes sit under a sub-lane node, and that sub-lane's Queries list is the one
			// updated here.
			SubLaneDef parentQuery = (SubLaneDef)aNode.Parent.Tag;
			ReportQueryDef query = (ReportQueryDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					if (string.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = Tr.Translate("Would you like to replace the content of the report query?");
						return;
					}

					ReportQueryDef d = new ReportQueryDef();
					d.ReadXml(reader);
					d.Name = query.Name;

					int index = parentQuery.Queries.IndexOfObject(query);
					parentQuery.Queries.RemoveAt(index);
					parentQuery.Queries.Insert(index, d);

					BuildQueryNode(aNode, d, d);
					PrepareTreeUpdate(aNode, d);
					return;
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		protected void CmAddNewColorRule(PresentationEvent ev)
		{
			if (SelectedNode == null)
				return;

			AlfaExplNode repNode = SelectedNode;
			// Only the report node offers this command, so the selected tag is cast straight to
			// the report type.
			LaneReportDef rep = (LaneReportDef)repNode.Tag;
			if (rep == null)
				return;

			ReportColorRule color = new ReportColorRule();
			// Picks a name not yet used among the colour rules, using "Color Rule" as the base.
			color.Name = rep.ColorRules.GetUniqueName("Color Rule");

			// The model is updated before the tree node is created. CreateColorRuleNode then
			// selects the new node, because the rule is also passed as the selection object.
			rep.ColorRules.Add(color);
			CreateColorRuleNode(repNode, color, color);
			PrepareTreeUpdate(repNode, color);
		}

		protected void CmAddNewIndicatorRule(PresentationEvent ev)
		{
			if (SelectedNode == null)
				return;

			AlfaExplNode repNode = SelectedNode;
			LaneReportDef rep = (LaneReportDef)repNode.Tag;
			if (rep == null)
				return;

			// Same flow as adding a colour rule, with the name unique among indicator rules.
			ReportIndicatorRule rule = new ReportIndicatorRule();
			rule.Name = rep.IndicatorRules.GetUniqueName("Indicator Rule");

			rep.IndicatorRules.Add(rule);
			CreateIndicatorRuleNode(repNode, rule, rule);
			PrepareTreeUpdate(repNode, rule);
		}

		protected void CmAddNewQuery(PresentationEvent ev)
		{
			if (SelectedNode == null)
				return;

			AlfaExplNode repNode = SelectedNode;
			// The menu offers this command only on sub-lane nodes, whose tags are SubLaneDef
			// objects.
			SubLaneDef repSubLane = (SubLaneDef)repNode.Tag;

			ReportQueryDef query = new ReportQueryDef();
			query.Name = repSubLane.Queries.GetUniqueName("Query");

			repSubLane.Queries.Add(query);
			CreateQueryNode(repNode, query, query);
			PrepareTreeUpdate(repNode, query);
		}

		protected void CmAddNewLane(PresentationEvent ev)
		{
			if (SelectedNode == null)
				return;

			AlfaExplNode repNode = SelectedNode;
			LaneReportDef rep = (LaneReportDef)SelectedNode.Tag;
			if (rep == null)
				return;

			LaneDef lane = new LaneDef();
			// The new lane is added to the end of the lane list. Its node is built with its Node
			// and Link sub-lanes.
			lane.Name = rep.Lanes.GetUniqueName("Lane");

			rep.Lanes.Add(lane);
			CreateLaneNode(repNode, lane, lane);
			PrepareTreeUpdate(repNode, lane);
		}

		protected override void CmDelete(PresentationEvent ev)
		{
			AlfaExplNode node = SelectedNode;
			if (node == null)
				return;

			// This local report is the one above the selected node and shadows the field of the
			// same name.
			LaneReportDef report = GetCurrentReport(node);
			if (report == null)
				return;

			if (node.Tag is LaneDef)
			{
				LaneDef lane = (LaneDef)node.Tag;
				report.Lanes.RemoveObject(lane);
			}

			// Queries belong to the sub-lane of the parent node, not to the report, so they are
			// removed from that list.
			if (node.Tag is ReportQueryDef)
			{
				ReportQueryDef query = (ReportQueryDef)node.Tag;
				AlfaExplNode parentNode = node.Parent as AlfaExplNode;
				if (parentNode.Tag is SubLaneDef)
				{
					SubLaneDef queryHost = (SubLaneDef)parentNode.Tag;
					queryHost.Queries.RemoveObject(query);
				}
			}

			if (node.Tag is ReportColorRule)
			{
				ReportColorRule color = (ReportColorRule)node.Tag;
				report.ColorRules.RemoveObject(color);
			}

			if (node.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule indicator = (ReportIndicatorRule)node.Tag;
				report.IndicatorRules.RemoveObject(indicator);
			}

			// The tree node is removed after the model list is updated. Tags that match none of
			// the branches above change no list before this runs.
			DeleteOneNode(node);
		}
	}
}
