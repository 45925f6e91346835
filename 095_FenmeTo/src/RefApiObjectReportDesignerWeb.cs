/*
 * Edits a report definition stored as XML inside a report view's Presentation/DataSet control,
 * shown in a web designer tree. OnEnterView parses that control's XML into the report field.
 * RescanTree then builds a report node with one query node beneath it. Selecting a node puts a
 * descriptor in the property grid, and pasting replaces the whole report or only its query.
 * OnExitView writes the report field back to the control's XML, and only when the view closes with
 * a true result.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass("EditorHandler")]
	public class RefApiObjectReportDesignerWeb : WebReportDesignerBase
	{
		/// <summary>
		/// Report being edited. It is set by OnEnterView, replaced by a report paste, and read by
		/// RescanTree and OnExitView.
		/// </summary>
		RefApiObjectReportDef report;

		public RefApiObjectReportDesignerWeb()
		{}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				InitBase(aView);
				AlfaViewDef viewDef = alfaReport.ViewDef;
				if (viewDef == null)
					viewDef = alfaReport.CreateCustomReportView(ms);

				AlfaControlDefArray aControls = viewDef.GetAllControls();
				// The first control with Type "Presentation" and SubType "DataSet" is used and
				// later matches are ignored; if none matches, no report is parsed here.
				for (int i = 0; i < aControls.Count; ++i)
				{
					AlfaControlDef ctrDef = aControls[i];
					if (ctrDef.Type.Equals("Presentation") && ctrDef.SubType.Equals("DataSet"))
					{
						controlDef = ctrDef;
						break;
					}
				}
				if (controlDef != null)
				{
					report = new RefApiObjectReportDef();
					report.ReadXml(controlDef.XmlDef);
					// The report's own name overrides whatever name the XML carried.
					report.Name = alfaReport.Name;
				}
			}
			catch (Exception e)
			{
				// Errors are recorded on the view at Info level instead of propagating.
				aView.ErrorState.Set(e, AppError.Info);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false result discards edits: nothing is written back to the control.
			if (!bRes)
				return;

			try
			{
				if (controlDef != null && report != null)
				{
					// The whole report is serialized back into the control before the designer is
					// told about the change.
					controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
					reportDesigner.SetChanges(alfaReport);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Info);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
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
				// Errors from a previous rescan are dropped; any exception during this rebuild is
				// added to the list instead of thrown.
				errors.Clear();
				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

				// The root is created with empty text; SetNodeProperties then sets its text to the
				// report name.
				reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
				reportRoot.Tag = report;
				BuildReportNode(reportRoot, report, aSelObj);
				reportRoot.IsExpanded = true;
				// The report root is selected unless the matching query node was already selected
				// inside BuildReportNode.
				if (aSelObj == null || aSelObj != report.Query)
					SelectNode(reportRoot);
			}
			catch (Exception e)
			{
				errors.Add(e.Message);
			}
		}

		void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			if (aSemObj is RefApiObjectReportDef)
			{
				RefApiObjectReportDef anObj = aSemObj as RefApiObjectReportDef;
				aNode.Tag = anObj;
				aNode.Text = anObj.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
			}
			if (aSemObj is ReportQueryDef)
			{
				ReportQueryDef anObj = (ReportQueryDef)aSemObj;
				aNode.Tag = anObj;
				aNode.Text = GetQueryNodeText(anObj);
				aNode.Picture = "Query.png";
				aNode.HasMenu = true;
			}
		}

		string GetQueryNodeText(ReportQueryDef anObj)
		{
			return ITPlanSolution.SolTr.Translate("Report Query");
		}

		private void BuildReportNode(AlfaExplNode aNode, RefApiObjectReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
			CreateQueryNode(aNode, anObj.Query, aSelObj);
		}

		private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			// The query name given here is replaced by SetNodeProperties with the translated
			// "Report Query" label.
			AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			// Reference comparison: the query node is selected only when the query object itself
			// was passed in as the selection.
			if (anObj == aSelObj)
				SelectNode(node);

			BuildQueryNode(node, anObj, aSelObj);
		}

		/// <summary>
		/// Only ReportQueryDef objects get a picture and menu from SetNodeProperties; aSelObj is
		/// not used here.
		/// </summary>
		private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}

		RefApiObjectReportDef GetCurrentReport(AlfaExplNode aNode)
		{
			// Returns null when no node tagged with a RefApiObjectReportDef is found for aNode.
			AlfaExplNode tNode = GetCurrentTypeNode(aNode, typeof(RefApiObjectReportDef));
			if (tNode != null)
				return tNode.Tag as RefApiObjectReportDef;
			return null;
		}

		protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
				return;

			if (aNode == null)
				return;

			// Cleared first, so a node whose tag matches neither type leaves the grid empty.
			dTree.Grid.SelectedObject = null;
			AlfaObjDescriptor desc = null;

			if (aNode.Tag is RefApiObjectReportDef)
			{
				RefApiObjectReportDef repDef = aNode.Tag as RefApiObjectReportDef;
				desc = new RefApiObjectReportDescriptor(dTree.Grid, repDef);
				dTree.Grid.SelectedObject = desc;
				desc.OnMemberChangeEvent += OnNodeChanged;
				// The report descriptor reports both member and method changes, while the query
				// descriptor only reports member changes.
				desc.OnMethodChangeEvent += OnNodeChanged;
			}
			else if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef anObj = (ReportQueryDef)aNode.Tag;
				desc = new ReportQueryBaseDescriptor(dTree.Grid, anObj);
				((ReportQueryBaseDescriptor)desc).NameVisible = false;
				dTree.Grid.SelectedObject = desc;
				desc.OnMemberChangeEvent += OnNodeChanged;
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			AlfaExplNode selNode = SelectedNode;
			if (selNode == null)
				return;
			object aSemObj = selNode.Tag;
			// Objects carrying tech info are marked changed on every property edit.
			if (aSemObj is IIxviDexInfo)
				(aSemObj as IIxviDexInfo).TechInfo.ChangeTechInfo();

			RefApiObjectReportDef repDef = GetCurrentReport(selNode);

			// Only Name and ClassName affect node display, so only these edits refresh the node.
			if (e.Property.Name == "Name" ||
				 e.Property.Name == "ClassName")
			{
				SetNodeProperties(selNode, selNode.Tag);
				PrepareTreeUpdate(selNode, selNode.Tag);
			}
		}

		#region Copy & paste

		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			if (aNode.Tag is RefApiObjectReportDef)
				PasteInReport(reader, aNode);
			if (aNode.Tag is ReportQueryDef)
				PasteInReportQuery(reader, aNode);
		}

		private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
		{
			RefApiObjectReportDef repDef = aNode.Tag as RefApiObjectReportDef;
			// Reads forward to the first RefApiObjectReportDef element; if there is none, the
			// report is left unchanged.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "RefApiObjectReportDef")
				{
					RefApiObjectReportDef newRepDef = new RefApiObjectReportDef();
					newRepDef.ReadXml(reader);
					// The pasted definition keeps the current report's name. The node tag and text
					// point to the new object, and the report field used on exit is replaced too.
					newRepDef.Name = repDef.Name;
					report = newRepDef;

					// Passing the report as the selection means the query node is not selected and
					// the report node keeps focus.
					BuildReportNode(aNode, newRepDef, newRepDef);
					PrepareTreeUpdate(aNode, newRepDef);
					return;
				}
			}
		}

		private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
		{
			RefApiObjectReportDef repDef = GetCurrentReport(aNode);
			ReportQueryDef namedObj = (ReportQueryDef)aNode.Tag;
			while (reader.Read())
			{
				// Only the first Query element is used; other content in the clipboard XML is
				// skipped.
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					ReportQueryDef anObj = new ReportQueryDef();
					anObj.ReadXml(reader);
					// The pasted query takes over the name of the query it replaces.
					anObj.Name = namedObj.Name;

					// The new query replaces the report's query, and the same node is rebuilt to
					// show it.
					repDef.Query = anObj;
					BuildQueryNode(aNode, anObj, anObj);
					PrepareTreeUpdate(aNode, anObj);
					return;
				}
			}
		}

		#endregion
	}
}
