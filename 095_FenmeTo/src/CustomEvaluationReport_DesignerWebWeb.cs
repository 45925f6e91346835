/*
 * Edits an evaluation report stored as XML inside the Presentation/DataSet control of a custom
 * report view, using an explorer tree and a property grid. OnEnterView loads the evaluation type
 * names and parses the XML into the report field. RescanTree and the Build/Create node methods
 * mirror the report and its nested items as tree nodes whose Tag holds the model object. Menu
 * commands and paste change the model and the tree together, grid edits refresh node captions, and
 * OnExitView serializes the report back into the control when the view closes with a positive
 * result.
 */
using System;
using System.Text;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo {
	[AlfaClassAttribute("EditorHandler")]
	public class CustomEvaluationReport_DesignerWebWeb : WebReportDesignerBase {
		/// <summary>
		/// Model being edited; it stays null when the view has no matching control, and
		/// PasteInReport can replace it with a pasted report.
		/// </summary>
		private EvaluationReportDef report;
		/// <summary>
		/// Names read from the EvaluationType table in OnEnterView, handed to each item descriptor
		/// shown in the property grid.
		/// </summary>
		private AlfaStrArray evTypeList = new AlfaStrArray();

		public CustomEvaluationReport_DesignerWebWeb() { }

		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView) {
			try {
				InitBase(aView);
				// Filled before any tree is built, so item descriptors get the current type names.
				CreateEvaluationTypeList();

				AlfaViewDef viewDef = alfaReport.ViewDef;
				// A report without a view gets a custom report view created through ms.
				if (viewDef == null) {
					viewDef = alfaReport.CreateCustomReportView(ms);
				}

				AlfaControlDefArray controls = viewDef.GetAllControls();
				for (int i = 0; i < controls.Count; i++) {
					AlfaControlDef control = controls[i];
					// Only the first Presentation control of subtype DataSet is used; later
					// matches are ignored.
					if (control.Type.Equals("Presentation") && control.SubType.Equals("DataSet")) {
						controlDef = control;
						break;
					}
				}

				if (controlDef != null) {
					report = new EvaluationReportDef();
					report.ReadXml(controlDef.XmlDef);
					// The root takes the report's own name, not whatever name the stored XML
					// holds.
					report.Name = alfaReport.Name;
				}
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes) {
			// A false bRes leaves the control XML untouched, so the edits are dropped.
			if (!bRes) {
				return;
			}

			try {
				if (controlDef != null && report != null) {
					// update xml
					controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
					// The designer is told about the change only after the XML has been written
					// into the control.
					reportDesigner.SetChanges(alfaReport);
				}
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethodAttribute("EditorHandler", "OnGetExplorerMenu")]
		public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu) {
			base.OnGetExplorerMenu(anObject, aNode, aMenu);
			WebDesignerMenuItem mi = null;

			// Report and item nodes both accept new child items; CmAddNewItem adds to whichever
			// Items array the selected node owns.
			if (aNode.Tag is EvaluationReportDef) {
				aMenu.AddItem(SolTr.Translate("Add New Item"), "CmAddNewItem");
				aMenu.AddSeparator();
			} else if (aNode.Tag is EvaluationReportItem) {
				aMenu.AddItem(Tr.Translate("Add New Item"), "CmAddNewItem");
				aMenu.AddSeparator();
			}

			// The root report node can be copied or pasted onto but never cut or deleted, so the
			// tree keeps its root.
			if (!(aNode.Tag is EvaluationReportDef)) {
				mi = aMenu.CreateCutItem(); CeCut(mi);
			}
			mi = aMenu.CreateCopyItem(); CeCopy(mi);
			mi = aMenu.CreatePasteItem(); CePaste(mi);
			if (!(aNode.Tag is EvaluationReportDef)) {
				mi = aMenu.CreateDeleteItem(); CeDelete(mi);
			}
		}

		private void CreateEvaluationTypeList() {
			// Cleared first so that entering the view again does not duplicate names; each row's
			// Name is then added in dataset order.
			evTypeList.Clear();
			AlfaSql sql = new AlfaSql("EvaluationType", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			int colIndName = ds.GetColIndex("Name");
			for (int i = 0; i < ds.Count; i++) {
				string name = ds[i].GetString(colIndName, false);
				evTypeList.Add(name);
			}
		}

		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj) {
			try {
				dTree = aTree;
				// Errors from the rebuild are collected in errors instead of propagating.
				errors.Clear();
				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
				// The root node is created with an empty caption; BuildReportNode sets its text to
				// the report name through SetNodeProperties.
				reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;

				reportRoot.Tag = report;

				BuildReportNode(reportRoot, report, aSelObj);

				reportRoot.IsExpanded = true;

				SelectNode(reportRoot);
			}
			catch (Exception e) {
				errors.Add(e.Message);
			}
		}

		/// <summary>
		/// Sets the tag, caption and icon from the model object; any other object type leaves the
		/// node unchanged.
		/// </summary>
		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj) {
			if (aSemObj is EvaluationReportDef) {
				EvaluationReportDef obj = (EvaluationReportDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
				return;
			}

			if (aSemObj is EvaluationReportItem) {
				EvaluationReportItem obj = (EvaluationReportItem)aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
				return;
			}
		}

		private void BuildReportNode(AlfaExplNode aNode, EvaluationReportDef anObj, object aSelObj) {
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
			// build recursively
			for (int i = 0; i < anObj.Items.Count; i++) {
				EvaluationReportItem item = (EvaluationReportItem)anObj.Items[i];
				CreateItemNode(aNode, item, aSelObj);
			}
		}

		// Creates node for item (recursively)
		private void CreateItemNode(AlfaExplNode aParentNode, EvaluationReportItem anObj, object aSelObj) {
			AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			// Reference comparison: the node for the object passed as aSelObj is selected, so a
			// newly pasted or added object ends up highlighted.
			if (anObj == aSelObj) {
				SelectNode(node);
			}
			BuildItemNode(node, anObj, aSelObj);
		}

		private void BuildItemNode(AlfaExplNode aNode, EvaluationReportItem anObj, object aSelObj) {
			// Children are cleared before rebuilding, so calling this on an existing node replaces
			// its whole subtree.
			ClearChildNodes(aNode);
			SetNodeProperties(aNode, anObj);
			// build recursively
			for (int i = 0; i < anObj.Items.Count; i++) {
				EvaluationReportItem item = (EvaluationReportItem)anObj.Items[i];
				CreateItemNode(aNode, item, aSelObj);
			}
		}

		/// <summary>
		/// Returns the report tagged on the node that GetCurrentTypeNode finds for the report type,
		/// or null when there is none.
		/// </summary>
		private EvaluationReportDef GetCurrentReport(AlfaExplNode aNode) {
			AlfaExplNode cn = GetCurrentTypeNode(aNode, typeof(EvaluationReportDef));
			if (cn != null) {
				return (EvaluationReportDef)cn.Tag;
			}
			return null;
		}

		private NameableObjectArray GetObjectItemsArray(AlfaExplNode aNode) {
			if (aNode.Tag is EvaluationReportDef) {
				return ((EvaluationReportDef)aNode.Tag).Items;
			}
			if (aNode.Tag is EvaluationReportItem) {
				return ((EvaluationReportItem)aNode.Tag).Items;
			}
			// Nodes with any other tag get a fresh empty array, so additions to it are not kept in
			// any report.
			return new NameableObjectArray();
		}

		protected override void SetPropertyGridObject(AlfaExplNode aNode) {
			if (dTree.Grid == null) {
				return;
			}

			if (aNode == null) {
				return;
			}

			// Cleared first so that a node with an unmatched tag leaves the grid empty.
			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor descriptor = null;
			if (aNode.Tag is EvaluationReportDef) {
				EvaluationReportDef tag = (EvaluationReportDef)aNode.Tag;
				descriptor = new EvaluationReportDescriptor(dTree.Grid, tag);
				dTree.Grid.SelectedObject = descriptor;
				// Member and method edits both route to OnNodeChanged.
				descriptor.OnMemberChangeEvent += this.OnNodeChanged;
				descriptor.OnMethodChangeEvent += this.OnNodeChanged;
				return;
			}

			if (aNode.Tag is EvaluationReportItem) {
				EvaluationReportItem tag = (EvaluationReportItem)aNode.Tag;
				// Items also get evTypeList, the type names loaded in OnEnterView.
				descriptor = new EvaluationReportItemDescriptor(dTree.Grid, tag, evTypeList);
				dTree.Grid.SelectedObject = descriptor;
				descriptor.OnMemberChangeEvent += this.OnNodeChanged;
				descriptor.OnMethodChangeEvent += this.OnNodeChanged;
				return;
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e) {
			AlfaExplNode node = dTree.SelectedNode;
			if (node == null) {
				return;
			}
			object preObj = node.Tag;
			// Objects carrying tech info have it updated on every grid edit.
			if (preObj is IIxviDexInfo) {
				((IIxviDexInfo)preObj).TechInfo.ChangeTechInfo();
			}

			GetCurrentReport(node);
			// Only Name and ClassName edits affect the caption, so only they re-run
			// SetNodeProperties.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName") {
				SetNodeProperties(node, node.Tag);
			}
		}

		private void ClearChildNodes(AlfaExplNode aNode) {
			if (aNode.HasSubNodes) { aNode.Nodes.Clear(); }
		}

		/// <summary>
		/// The paste target is chosen by the node's tag; nodes with other tags ignore the
		/// clipboard.
		/// </summary>
		protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode) {
			if (aNode.Tag is EvaluationReportDef) {
				PasteInReport(reader, aNode);
			}
			if (aNode.Tag is EvaluationReportItem) {
				PasteInItem(reader, aNode);
			}
		}

		private void PasteInReport(XmlReader reader, AlfaExplNode aNode) {
			EvaluationReportDef curReport = (EvaluationReportDef)aNode.Tag;

			// Reads forward to the first EvaluationReport or Item element; other elements are
			// skipped, and a stream without either pastes nothing.
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name == "EvaluationReport") {
						EvaluationReportDef newReport = new EvaluationReportDef();
						newReport.ReadXml(reader);
						// A pasted whole report keeps the current report's name, replaces the
						// report field, and the root subtree is rebuilt from it.
						newReport.Name = curReport.Name;

						// The pasted report becomes the edited report, and the tree shows it.
						report = newReport;
						BuildReportNode(aNode, newReport, newReport);
						PrepareTreeUpdate(aNode, newReport);
						return;
					}
					if (reader.Name == "Item") {
						EvaluationReportItem newItem = new EvaluationReportItem();
						newItem.ReadXml(reader);
						// A pasted item is appended under a name that is unique among the report's
						// top-level items.
						newItem.Name = curReport.Items.GetUniqueName(newItem.Name);
						curReport.Items.Add(newItem);
						CreateItemNode(aNode, newItem, newItem);
						return;
					}
				}
			}
		}

		private void PasteInItem(XmlReader reader, AlfaExplNode aNode) {
			GetCurrentReport(aNode);
			EvaluationReportItem curItem = (EvaluationReportItem)aNode.Tag;

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Item") {
					EvaluationReportItem item = new EvaluationReportItem();
					item.ReadXml(reader);
					// The pasted item takes the replaced item's name and its position in the
					// parent's Items; for example, pasting onto the second of three items puts the
					// new item at index 1.
					item.Name = curItem.Name;

					NameableObjectArray a = GetObjectItemsArray((AlfaExplNode)aNode.Parent);
					int i = a.IndexOfObject(curItem);
					a.RemoveAt(i);
					a.Insert(i, item);

					BuildItemNode(aNode, item, item);
					PrepareTreeUpdate(aNode, item);
					return;
				}
			}
		}

		/// <summary>
		/// Only item nodes are removed, both from the parent's array and from the tree; report
		/// nodes and nodes outside a report are left alone.
		/// </summary>
		protected override void CmDelete(PresentationEvent ev) {
			AlfaExplNode aNode = dTree.SelectedNode;

			if (aNode == null) {
				return;
			}
			if (GetCurrentReport(aNode) == null) {
				return;
			}

			if (aNode.Tag is EvaluationReportItem) {
				EvaluationReportItem curObject = (EvaluationReportItem)aNode.Tag;
				GetObjectItemsArray((AlfaExplNode)aNode.Parent).RemoveObject(curObject);
				DeleteOneNode(aNode);
			}
		}

		protected void CmAddNewItem(PresentationEvent ev) {
			if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null) {
				return;
			}
			AlfaExplNode aNode = dTree.SelectedNode;

			NameableObjectArray itemsArray = GetObjectItemsArray(aNode);

			EvaluationReportItem newItem = new EvaluationReportItem();
			// The base name Item is made unique within the target array before the item is added.
			newItem.Name = itemsArray.GetUniqueName("Item");
			itemsArray.Add(newItem);

			// Creates and selects the new node, then calls PrepareTreeUpdate for the parent node.
			CreateItemNode(aNode, newItem, newItem);
			PrepareTreeUpdate(aNode, newItem);
		}
	}
}
