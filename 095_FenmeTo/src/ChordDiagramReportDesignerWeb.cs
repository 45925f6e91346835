/*
 * Edits a chord diagram report definition held in a graphic control of the report view, using the
 * same enter, tree, property grid and exit cycle as the cards-view designer. The tree has a report
 * node with two query children, the nodes query and then the links query. Paste either replaces
 * the whole report or replaces one query in its slot, and the query's Name decides which slot it
 * fills. OnExitView with bRes true writes `report` back as the control's XmlDef.
 */
using System;
using System.Xml;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass("EditorHandler")]
	public class ChordDiagramReportDesignerWeb : WebReportDesignerBase
	{
		/// <summary>
		/// Stays null when GetGraphicControlDef finds no control, and OnExitView then saves
		/// nothing.
		/// </summary>
		private ChordDiagramReportDef report = null;

		public ChordDiagramReportDesignerWeb()
		{}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				InitBase(aView);
				ms = Cntx.ModelSource;

				controlDef = ChordDiagramReport_ViewHandler.GetGraphicControlDef(alfaReport.ViewDef);
				if (controlDef != null)
				{
					report = new ChordDiagramReportDef();
					report.ReadXml(controlDef.XmlDef);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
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
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
		{
			base.OnGetExplorerMenu(anObject, aNode, aMenu);

			WebDesignerMenuItem mi = null;

			// Copy and paste are offered on every node, including the report node, because a whole
			// report can be pasted.
			mi = aMenu.CreateCopyItem();
			CeCopy(mi);

			mi = aMenu.CreatePasteItem();
			CePaste(mi);
		}

		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			try
			{
				dTree = aTree;
				errors.Clear();
				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

				reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
				reportRoot.Tag = report;

				BuildReportNode(reportRoot, report, aSelObj);

				reportRoot.IsExpanded = true;
				SelectNode(reportRoot);
			}
			catch (Exception ex)
			{
				errors.Add(ex.Message);
			}
		}

		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			ChordDiagramReportDef lDef = aSemObj as ChordDiagramReportDef;
			if (lDef != null)
			{
				aNode.Tag = lDef;
				// The report node is labelled with the host report's name, not a name stored in
				// the definition.
				aNode.Text = alfaReport.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
				return;
			}

			ReportQueryDef lQuery = aSemObj as ReportQueryDef;
			if (lQuery != null)
			{
				aNode.Tag = lQuery;
				aNode.Text = GetQueryNodeText(lQuery);
				aNode.Picture = GetQueryNodePictureName(lQuery);
				aNode.HasMenu = true;
			}
		}

		private string GetQueryNodeText(ReportQueryDef anObj)
		{
			// Only the two known query names have labels; any other name throws, and RescanTree
			// turns that into an entry in errors.
			switch (anObj.Name)
			{
				case "ConnectionsQuery":
					return SolTr.Translate("Query for Links");

				case "NodesQuery":
					return SolTr.Translate("Nodes Query");

				default:
					throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + anObj.Name + "'"));
			}
		}

		private string GetQueryNodePictureName(ReportQueryDef aQueryDef)
		{
			// Uses the same two names as GetQueryNodeText, so an unknown name fails the same way.
			switch (aQueryDef.Name)
			{
				case "ConnectionsQuery":
					return "ConnectionQuery.png";

				case "NodesQuery":
					return "Query.png";

				default:
					throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + aQueryDef.Name + "'"));
			}
		}

		private void BuildReportNode(AlfaExplNode aNode, ChordDiagramReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			// The nodes query is added before the links query, which fixes their order in the
			// tree.
			CreateQueryNode(aNode, anObj.NodesQuery, aSelObj);
			CreateQueryNode(aNode, anObj.ConnectionsQuery, aSelObj);
		}

		private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			AlfaExplNode lNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(lNode);

			BuildQueryNode(lNode, anObj, aSelObj);
		}

		private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}

		protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null) return;
			if (aNode == null) return;

			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor lDescr = null;

			ChordDiagramReportDef lReport = aNode.Tag as ChordDiagramReportDef;
			if (lReport != null)
			{ 
				lDescr = new ChordDiagramReportDescriptor(dTree.Grid, lReport);
				dTree.Grid.SelectedObject = lDescr;
				lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				lDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}

			ReportQueryDef lQueryDef = aNode.Tag as ReportQueryDef;
			if (lQueryDef != null)
			{
				// The name is hidden because it picks the query's label, icon and paste slot, and
				// any other name makes GetQueryNodeText throw.
				lDescr = new ReportQueryBaseDescriptor(dTree.Grid, lQueryDef) { NameVisible = false };
				dTree.Grid.SelectedObject = lDescr;
				lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			AlfaExplNode lNode = SelectedNode;
			if (lNode == null) return;

			object lObj = lNode.Tag;
			if (lObj is IIxviDexInfo)
				((IIxviDexInfo)lObj).TechInfo.ChangeTechInfo();

			// перезаполняем информацию в дереве вызывая заново SetNodeProperties

			if (e.Property.Name == "Name" || 
				e.Property.Name == "ClassName")
			{
				SetNodeProperties(lNode, lNode.Tag);
				PrepareTreeUpdate(lNode, lNode.Tag);
			}
		}

		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// The target node's type chooses between replacing the whole report and replacing one
			// query.
			if (aNode.Tag is ChordDiagramReportDef)
			{
				PasteInReport(reader, aNode);
			}
			else
			if (aNode.Tag is ReportQueryDef)
			{
				PasteInReportQuery(reader, aNode);
			}
		}

		private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
		{
			// The first ChordDiagramReportDef element becomes a new `report`, and the node's
			// subtree is rebuilt from it. If no such element is found, nothing changes.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element &&
					reader.Name == "ChordDiagramReportDef")
				{
					ChordDiagramReportDef lDef = new ChordDiagramReportDef();
					lDef.ReadXml(reader);
					report = lDef;
					BuildReportNode(aNode, lDef, lDef);
					PrepareTreeUpdate(aNode, lDef);
					return;
				}
			}
		}

		private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
		{
			ReportQueryDef lQueryDef = aNode.Tag as ReportQueryDef;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element &&
					reader.Name == "Query")
				{
					ReportQueryDef lDef = new ReportQueryDef();
					lDef.ReadXml(reader);

					// The pasted query takes the target's name, so a copied links query pasted
					// onto the nodes query node is stored as NodesQuery.
					lDef.Name = lQueryDef.Name;

					// set pasted query definition to root query

					switch (lDef.Name)
					{
						case "ConnectionsQuery":
							report.ConnectionsQuery = lDef;
							break;

						case "NodesQuery":
							report.NodesQuery = lDef;
							break;
					}

					BuildQueryNode(aNode, lDef, lDef);
					PrepareTreeUpdate(aNode, lDef);
					return;
				}
			}
		}
	}
}
