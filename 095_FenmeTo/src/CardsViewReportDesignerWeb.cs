/*
 * Edits a cards-view report definition stored as XML inside one control of a report view, and
 * shows it as an explorer tree with a property grid. OnEnterView parses the control's XmlDef into
 * `report`. RescanTree and the other handlers then work on that object. Each tree node's Tag holds
 * the object it stands for, and the menu, property grid, change and paste handlers branch on the
 * Tag's type. When the view closes with bRes true, OnExitView serializes `report` back into the
 * control and passes the changed report to the designer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass("EditorHandler")]
	public class CardsViewReportDesignerWeb : WebReportDesignerBase
	{
		/// <summary>
		/// Working copy parsed in OnEnterView; stays null when no CardsView control is found, and
		/// then OnExitView writes nothing back.
		/// </summary>
		private CardsViewReportDef report = null;

		/// <summary>
		/// The picture container node has no definition object to carry, so its Tag is this string
		/// and IsPictContNode compares against it.
		/// </summary>
		private string pictContTag = "PictCont";
		private string rootQueriesTag = "RootQueries";

		public CardsViewReportDesignerWeb()
		{}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				InitBase(aView);
				AlfaViewDef lViewDef = alfaReport.ViewDef;
				// A report without a view definition gets one created here, so the control search
				// below has something to scan.
				if (lViewDef == null)
					lViewDef = alfaReport.CreateCustomReportView(ms);
				AlfaControlDefArray lControls = lViewDef.GetAllControls();
				for (int i = 0; i < lControls.Count; i++)
				{
					AlfaControlDef lCtrlDef = lControls[i];
					// Only the first control matching both type and subtype is used; the break
					// stops the scan there.
					if (lCtrlDef.Type.Equals("Presentation") && lCtrlDef.SubType == "CardsView")
					{
						controlDef = lCtrlDef;
						break;
					}
				}
				if (controlDef != null)
				{
					report = new CardsViewReportDef();
					report.ReadXml(controlDef.XmlDef);
                    // The report node shows lDef.Name, so copying the host report's name makes the
                    // tree label match it.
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
			// bRes false leaves without saving, so edits made to `report` are dropped.
			if (!bRes)
				return;

			try
			{
				if (controlDef != null && report != null)
				{
					// The whole definition is written back, replacing the control's previous
					// XmlDef.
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

			// The clipboard item is added for every node, ahead of the node-specific items below.
			aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
			aMenu.AddSeparator();

			AlfaExplNode lNode = aNode as AlfaExplNode;
			if (lNode != null)
			{
				// The container node is recognised by its string tag; query nodes get copy and
				// paste, and picture definitions get delete.
				if (IsPictContNode(aNode))
				{
					mi = aMenu.AddItem(Tr.Translate("Add Picture Definition"), "CmAddNewPictDef");
					mi.PictureType = AlfaIconType.System;
				}
				else
				if (lNode.Tag is ReportQueryDef)
				{
					mi = aMenu.CreateCopyItem();
					CeCopy(mi);

					mi = aMenu.CreatePasteItem();
					CePaste(mi);
				}
				else
				if (lNode.Tag is CardsViewReportDef.CardViewPictureDef)
				{
					mi = aMenu.CreateDeleteItem();
					CeDelete(mi);
				}
			}
		}

		[AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
		public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
		{
			try
			{
				// For cut or delete of a query node, ev.Message is set to a confirmation prompt;
				// other nodes leave it unchanged.
				switch (aCmd)
				{
					case "CmPaste":
						CmPaste(ev);
						break;

					case "CmCut":
					case "CmDelete":
						AlfaExplNode node = SelectedNode;
						if (node == null)
							return;

						if (node.Tag is ReportQueryDef)
							ev.Message = SolTr.Translate("Would you like to delete the query?");
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private bool IsPictContNode(AlfaExplNode aNode)
		{
			return aNode.Tag is string &&
				   (string)aNode.Tag == pictContTag;
		}

		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			try
			{
				// The tree is rebuilt from scratch: errors and the root's children are cleared,
				// then a single report node is built under the root and selected.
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
				// A failure while building becomes an entry in errors instead of propagating.
				errors.Add(ex.Message);
			}
		}

		/// <summary>
		/// Sets Tag, text, icon and menu flag from the object's type; any other type leaves the
		/// node unchanged. The report node has no menu.
		/// </summary>
		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			if (aSemObj is CardsViewReportDef)
			{
				CardsViewReportDef lDef = (CardsViewReportDef)aSemObj;
				aNode.Tag = lDef;
				aNode.Text = lDef.Name;
                aNode.Picture = "RDReport";
				aNode.HasMenu = false;
			}
			else
			if (aSemObj is ReportQueryDef)
			{
				ReportQueryDef lDef = (ReportQueryDef)aSemObj;
				aNode.Tag = lDef;
                aNode.Text = Tr.Translate("Root Query");
				aNode.Picture = "Query.png";
				aNode.HasMenu = true;
			}
			else
			if (aSemObj is CardsViewReportDef.CardViewPictureDef)
			{
				CardsViewReportDef.CardViewPictureDef lDef = (CardsViewReportDef.CardViewPictureDef)aSemObj;
				aNode.Tag = lDef;
				aNode.Text = lDef.ColName;
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
			}
		}

		/// <summary>
		/// Children are added in order: root query node, picture container, then one node per
		/// picture definition in list order. The container starts expanded only when nothing is to
		/// be selected.
		/// </summary>
		private void BuildReportNode(AlfaExplNode aNode, CardsViewReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			AlfaExplNode lRootNode = aNode.CreateNode(SolTr.Translate("")) as AlfaExplNode;
			SetNodeProperties(lRootNode, anObj.RootQuery);

			AlfaExplNode lPictContNode = aNode.CreateNode(SolTr.Translate("Picture rendering definitions")) as AlfaExplNode;
			lPictContNode.Tag = pictContTag;
			lPictContNode.HasMenu = true;

			for (int i = 0; i < report.PictureDefs.Count; i++)
			{
				CardsViewReportDef.CardViewPictureDef lPictDef = report.PictureDefs[i];
				CreatePictDefNode(lPictContNode, lPictDef, lPictDef);
			}

			if (aSelObj == null)
				lPictContNode.IsExpanded = true;
		}

		private void CreatePictDefNode(AlfaExplNode aParentNode, CardsViewReportDef.CardViewPictureDef anObj, object aSelObj)
		{
			// The node becomes SelectedNode when the definition is the object passed as the
			// selection.
			AlfaExplNode lNode = aParentNode.CreateNode(anObj.ColName) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectedNode = lNode;

			BuildPictDefNode(lNode, anObj, aSelObj);
		}

		private void BuildPictDefNode(AlfaExplNode aNode, CardsViewReportDef.CardViewPictureDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}

		private bool IsRootQueriesNode(AlfaExplNode aNode)
		{
			return aNode.Tag is string &&
				   (string)aNode.Tag == rootQueriesTag;
		}

		/// <summary>
		/// Returns the index just after the last child tagged with a ReportQueryDef, or 0 if there
		/// is none. For children [query, query, picture], the backward scan hits a query at index 1
		/// and returns 2.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
		{
			int i, n = 0;
			if (aParentNode.HasSubNodes)
			{
				for (i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					if (aParentNode.Nodes[i].Tag is ReportQueryDef)
					{
						n = i + 1;
						break;
					}
				}
			}
			return n;
		}

		private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			int ind = GetInsertPosition(aParentNode, anObj);
			// Inserting at that index keeps query nodes grouped ahead of the other children.
			AlfaExplNode lNode = aParentNode.CreateInsertNode(ind, anObj.Name) as AlfaExplNode;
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

			// Cleared first so that a node with an unmatched tag, such as the picture container,
			// shows an empty grid.
			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor lDescr = null;

			if (aNode.Tag is CardsViewReportDef)
			{
				CardsViewReportDef lDef = (CardsViewReportDef)aNode.Tag;
				lDescr = new CardsViewReportDescriptor(dTree.Grid, lDef);
				dTree.Grid.SelectedObject = lDescr;
				lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				// Only the report descriptor also reports method changes; the other two report
				// member changes only.
				lDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else
			if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef lDef = (ReportQueryDef)aNode.Tag;
				lDescr = new ReportQueryDescriptor(dTree.Grid, lDef);
				dTree.Grid.SelectedObject = lDescr;
				lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else
			if (aNode.Tag is CardsViewReportDef.CardViewPictureDef)
			{
				CardsViewReportDef.CardViewPictureDef lDef = (CardsViewReportDef.CardViewPictureDef)aNode.Tag;
				lDescr = new CardViewPictureDescriptor(dTree.Grid, lDef);
				dTree.Grid.SelectedObject = lDescr;
				lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			AlfaExplNode lNode = SelectedNode;
			if (lNode == null) return;

			object lObj = lNode.Tag;
			// Objects carrying tech info have it updated on every property change.
			if (lObj is IIxviDexInfo)
				((IIxviDexInfo)lObj).TechInfo.ChangeTechInfo();

			// перезаполняем информацию в дереве вызывая заново SetNodeProperties

			if (e.Property.Name == "Name" ||
				e.Property.Name == "ColName")
			{
				PrepareTreeUpdate(lNode, lNode.Tag);
				SetNodeProperties(lNode, lNode.Tag);
			}
		}

		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// Paste is handled only on a query node; other targets ignore it.
			if (aNode.Tag is ReportQueryDef)
				PasteInRootQuery(ev, reader, aNode);
		}

		private void PasteInRootQuery(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// The first Query element is read into the existing RootQuery, so the node's Tag keeps
			// the same object. If the reader ends with no such element, pasteErrorMsg is thrown.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element &&
					reader.Name == "Query")
				{
					report.RootQuery.ReadXml(reader);
					PrepareTreeUpdate(aNode, report.RootQuery);
					SetNodeProperties(aNode, aNode.Tag);
					return;
				}
			}

			throw new AlfaSolutionException(pasteErrorMsg);
		}

		protected override void CmDelete(PresentationEvent ev)
		{
			// The base deletion runs first; a picture definition is then removed from both the
			// report's list and the tree.
			base.CmDelete(ev);

			AlfaExplNode lNode = SelectedNode;

			if (lNode != null && lNode.Tag is CardsViewReportDef.CardViewPictureDef)
			{
				CardsViewReportDef.CardViewPictureDef lDef =
					(CardsViewReportDef.CardViewPictureDef)lNode.Tag;
				report.PictureDefs.Remove(lDef);
				DeleteOneNode(lNode);
			}
		}

		/// <summary>
		/// The new definition is appended to the report and added as a child of the selected node.
		/// The menu offers this command on the picture container node.
		/// </summary>
		private void CmAddNewPictDef(PresentationEvent ev)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null) return;

				AlfaExplNode lNode = SelectedNode;

				CardsViewReportDef.CardViewPictureDef lPictDef =
					CardsViewReportDef.CardViewPictureDef.CreatePictDef(report);

				report.PictureDefs.Add(lPictDef);
				CreatePictDefNode(SelectedNode, lPictDef, lPictDef);

				PrepareTreeUpdate(lNode, lPictDef);
			}
			catch (Exception ex)
			{
				// Errors are collected rather than thrown, as in RescanTree.
				errors.Add(ex.Message);
			}
		}
	}
}
