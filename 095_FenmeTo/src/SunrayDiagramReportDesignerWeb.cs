/*
 * Edits a sunray diagram report inside a web designer view. On entering the view it parses the
 * report from the XML of the view's graphic control into the report field. It shows that report as
 * a tree: one root node with six query children. The selected node's definition goes into a
 * property grid, whose change events refresh the tree. Pasting can replace the whole report or one
 * query. The report field is the shared working copy, and it is serialized back into the control
 * only when the view is exited with a positive result.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Expand;
using System;
using System.CodeDom.Compiler;
using System.Text.Json.Nodes;
using System.Xml;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass("EditorHandler")]
	public class SunrayDiagramReportDesignerWeb : WebReportDesignerBase
	{
		#region Constructors
		public SunrayDiagramReportDesignerWeb()
		{
		}
		#endregion //Constructors

		#region Override Methods

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				InitBase(aView);

                AlfaViewDef viewDef = alfaReport.ViewDef;
                if (viewDef == null)
				{				 
					// A report without a view definition gets a custom view created, so that a
					// graphic control definition can still be looked up.
					viewDef = alfaReport.CreateCustomReportView(ms);
				}

				controlDef = ITPlanSolution.SunrayDiagramReportHandler.GetGraphicControlDef(viewDef);
                // When no control definition is found, report stays null and OnExitView has
                // nothing to save.
                if (controlDef != null)
                {
                    report = new ITPlanSolution.SunrayDiagramReportDef();
                    report.ReadXml(controlDef.XmlDef);
                    report.Name = alfaReport.Name;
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
			// A false result discards all edits, because the working copy is never written back to
			// the control XML.
			if (!bRes)
			{
				return;
			}
			try
			{
				if (controlDef != null && report != null)
				{
					// Serialize the edited copy before passing the report to SetChanges, so the
					// designer receives the updated XML.
					controlDef.XmlDef = QuanoLix.XmlSerializableUtils.WriteXml(report);

					reportDesigner.SetChanges(alfaReport);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]

        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, PrideRen.Expand.WebDesignerMenu aMenu)
		{		   
			base.OnGetExplorerMenu(anObject, aNode, aMenu);

			WebDesignerMenuItem item = null;

			aMenu.AddItem(ITPlanSolution.SolTr.Translate("Clipboard") + "...", "CmClipboard");
			aMenu.AddSeparator();			

			item = aMenu.CreateCopyItem();
			CeCopy(item);
			item = aMenu.CreatePasteItem();
			CePaste(item);			
		}
		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			try
			{
				dTree = aTree;
				// Failures while rebuilding are collected in errors instead of thrown; clearing
				// first keeps only this rebuild's messages.
				errors.Clear();

				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

				// The root is created with empty text; SetNodeProperties then sets its text to the
				// report name.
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
			// Report nodes and query nodes get different text and icons; any other object leaves
			// the node unchanged.
			SunrayDiagramReportDef r = aSemObj as SunrayDiagramReportDef;
            if (r == null)
			{
				ReportQueryDef qd = aSemObj as ReportQueryDef;
				if (qd == null)
				{
					return;
				}
				aNode.Tag = qd;
				aNode.Text = SunrayDiagramReportDef.GetQueryNodeText(qd);
				// Only the query named "ConnectionsQuery" gets the connection icon; every other
				// query uses the generic one.
				aNode.Picture = qd.Name == "ConnectionsQuery" ? "ConnectionQuery.png" : "Query.png";
				aNode.HasMenu = true;
				return;
			}

			aNode.Tag = r;
			aNode.Text = r.Name;
			aNode.Picture = "RDReport";
			aNode.HasMenu = true;
		}

		private void BuildReportNode(AlfaExplNode aNode, SunrayDiagramReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			// Children are added in this fixed order, so the tree always lists items, sectors,
			// shells, end point, start point, then connections.
			CreateQueryNode(aNode, anObj.ItemsQuery, aSelObj);
			CreateQueryNode(aNode, anObj.SectorsQuery, aSelObj);
			CreateQueryNode(aNode, anObj.ShellsQuery, aSelObj);
			CreateQueryNode(aNode, anObj.EndPointQuery, aSelObj);	
			CreateQueryNode(aNode, anObj.StartPointQuery, aSelObj);
			CreateQueryNode(aNode, anObj.ConnectionsQuery, aSelObj);
		}

		private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			// Selection uses reference equality, so after a query paste the node holding the new
			// query object is selected.
			if (anObj == aSelObj)
			{
				SelectNode(node);
			}
			BuildQueryNode(node, anObj, aSelObj);
		}

		private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}
		private SunrayDiagramReportDef GetCurrentReport(AlfaExplNode aNode)
		{
			AlfaExplNode typeNode = GetCurrentTypeNode(aNode, typeof(SunrayDiagramReportDef));
			if (typeNode == null)
			{
				return null;
			}
			return typeNode.Tag as SunrayDiagramReportDef;
		}

        protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
			{
				return;
			}
			if (aNode == null)
			{ 
				return;
			}

			// Clearing first means a node tagged with anything else leaves the grid empty.
			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor desc = null;

			if (aNode.Tag is SunrayDiagramReportDef r)
			{
				desc = new SunrayDiagramReportDescriptor(dTree.Grid, r);

				dTree.Grid.SelectedObject = desc;

				// The report descriptor forwards both member and method changes, while a query
				// descriptor forwards only member changes.
				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportQueryDef qd)
			{
				// The query name is hidden in the grid; paste also keeps the slot's existing name.
				desc = new ReportQueryBaseDescriptor(dTree.Grid, qd) {NameVisible = false };

				dTree.Grid.SelectedObject = desc;

				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			AlfaExplNode node = SelectedNode;
			if (node == null)
			{
				return;
			}

			object tag = node.Tag;

			if (tag is IIxviDexInfo info)
			{
				info.TechInfo.ChangeTechInfo();
			}

			AlfaExplNode rnode = node;
			SunrayDiagramReportDef r = GetCurrentReport(rnode);

			// Only renames change what a node displays, so other property edits skip the tree
			// refresh.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				SetNodeProperties(node, node.Tag);
				PrepareTreeUpdate(node, node.Tag);
			}
		}

        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            if (aNode.Tag is SunrayDiagramReportDef r)
            {
                PasteInReport(reader, aNode);
            }

			if (aNode.Tag is ReportQueryDef q)
			{
				PasteInReportQuery(reader, aNode);
			}
        }
        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
			SunrayDiagramReportDef r0 = aNode.Tag as SunrayDiagramReportDef;

			// The reader is scanned forward to the first report element; when none exists, the
			// report and tree stay unchanged.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "SunrayDiagramReportDef")
				{
					SunrayDiagramReportDef r = new SunrayDiagramReportDef();

					r.ReadXml(reader);
					// The pasted report keeps the current report's name, and replacing report
					// makes OnExitView save the pasted content.
					r.Name = r0.Name;
					report = r;

					BuildReportNode(aNode, r, r);
					PrepareTreeUpdate(aNode, r);
					break;
				}
			}
		}
        private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
        {
			SunrayDiagramReportDef r = GetCurrentReport(aNode);
			ReportQueryDef q0 = (ReportQueryDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					ReportQueryDef q = new ReportQueryDef();

					q.ReadXml(reader);
					// The pasted query takes the name of the node it lands on; for example,
					// pasting onto ShellsQuery keeps the name ShellsQuery before SetQueryDef
					// stores it.
					q.Name = q0.Name;

					r.SetQueryDef(q);

					BuildQueryNode(aNode, q, q);
					PrepareTreeUpdate(aNode, q);
					break;
				}
			}

		}
        #endregion //Override Methods

        #region Data Members

        /// <summary>
        /// Working copy of the report definition, shared by tree building, paste and saving; null
        /// until OnEnterView finds a control definition.
        /// </summary>
        private SunrayDiagramReportDef report;
        #endregion // Data Members
    }
}
