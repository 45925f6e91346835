/*
 * Runs a web designer for an affected-architecture report definition, working on a single
 * in-memory copy held in the report field. OnEnterView loads lookups of indicator types and parses
 * that copy from the first presentation control whose subtype is AffinityMatrix or DataSet.
 * RescanTree then shows it as an explorer tree: a Rows query group, then color, connection and
 * indicator rules. Selecting a node binds a property-grid descriptor, and menu commands add, paste
 * into or delete tree items, changing the model and the tree together. OnExitView writes the copy
 * back into the same control only when the view closes with a positive result.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System.Text;

namespace FenmeTo
{
	/// <summary>
	/// Each public entry point carries an AlfaMethod attribute keyed "EditorHandler"; the class
	/// itself is tagged with the same key.
	/// </summary>
	[AlfaClass("EditorHandler")]
    public class AffectedArchReportDesignerWeb : WebReportDesignerBase
	{
		/// <summary>
		/// Working copy that every tree, grid and paste operation edits. It stays null when
		/// OnEnterView finds no matching control, and PasteInReport can replace it with a new
		/// object.
		/// </summary>
		private AffectedArchReportDef report = null;
		/// <summary>
		/// Maps each IndicatorType reference to the string "evaluation/indicator"; for example an
		/// evaluation named Risk with indicator Cost gives "Risk/Cost".
		/// </summary>
		private Hashtable indTypeHash = new Hashtable();
		/// <summary>
		/// Maps an evaluation type name to the list of indicator type names under it; it is handed
		/// to the indicator rule property descriptor.
		/// </summary>
		private Hashtable evTypeHash = new Hashtable();

        public AffectedArchReportDesignerWeb()
		{
		}
		
		/// <summary>
		/// Must run before the tree is built, because RescanTree reads the report field set here.
		/// Any exception is recorded on the view's ErrorState instead of propagating, so the view
		/// may still open with a null report.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			// InitBase comes first because alfaReport, ms and Cntx, all used below, are expected
			// to be available after it.
			try
			{
				//сцепление базового класса с объектами процедурного класса
				InitBase(aView);

				//построим хэши типов показателей для серверной обработки параметров
				CreateIndicatorHash();

				//определим дескриптор управляющего элемента (карта действий/отчет)
				AlfaViewDef viewDef = alfaReport.ViewDef;

                //карта действий/отчет могут быть созданы не только как создание нового объекта дизайнера, но и для отладки экземпляра отчета
                if (viewDef == null && alfaReport != null)
                    viewDef = alfaReport.CreateCustomReportView(ms);

                // Controls are scanned in order and the loop stops at the first match, so when
                // several presentation controls qualify only the first one is edited.
                AlfaControlDefArray controls = viewDef.GetAllControls();

				//из всех управляющих элементов необходимо выбрать микеты 
				for (int i = 0; i < controls.Count; i++)
				{
					AlfaControlDef def = controls[i];
					if (def.Type.Equals("Presentation"))
					{
						if (def.SubType.Equals("AffinityMatrix") || def.SubType.Equals("DataSet"))
						{
							// Remembering the control lets OnExitView write back into exactly the
							// control the report was read from.
							this.controlDef = def;
							break;
						}
					}
				}
				// With no matching control, report stays null and OnExitView later skips saving.
				if (controlDef != null)
				{
					report = new AffectedArchReportDef(Cntx.ModelSource);
					// The XML carries the rule and query content; the name is then overwritten
					// from alfaReport, so the tree root shows the report's own name.
					report.ReadXml(controlDef.XmlDef);
					report.Name = alfaReport.Name;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// bRes false means the edit is being discarded, so nothing is written back.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView,bool bRes)
		{
			if (!bRes)
				return;
			try
			{
				if ((controlDef != null) && (report != null))
				{	
					// The report is serialized into the control first and its RenderType becomes
					// the control's SubType. A change of render type therefore switches the
					// control between subtypes, and SetChanges runs only after both fields are
					// updated.
					controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
					controlDef.SubType = report.RenderType;

                    reportDesigner.SetChanges(alfaReport);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// The report root gets three add-rule commands and the query group gets Add New Query.
		/// Every node gets Clipboard, Copy and Paste, while Cut and Delete are added only for nodes
		/// that are neither the report root nor the query group.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
		{
			base.OnGetExplorerMenu(anObject, aNode, aMenu);

			WebDesignerMenuItem mi = null;
			if (aNode.Tag is AffectedArchReportDef)
			{
				mi = aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
				mi = aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
				mi = aMenu.AddItem(SolTr.Translate("Add New Connection Rule"), "CmAddNewConnectionRule");
				
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
			{
				aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
				aMenu.AddSeparator();
			}
			
			mi = aMenu.AddItem(SolTr.Translate("Clipboard")+"...", "CmClipboard");

			aMenu.AddSeparator();

			if (!(aNode.Tag is AffectedArchReportDef) && !(aNode.Tag is CustomMatrixReportDef.SqlGroup))
			{
				mi = aMenu.CreateCutItem();
                CeCut(mi);
			}

			mi = aMenu.CreateCopyItem();
            CeCopy(mi);

			mi = aMenu.CreatePasteItem();
            CePaste(mi);

			if (!(aNode.Tag is AffectedArchReportDef) && !(aNode.Tag is CustomMatrixReportDef.SqlGroup))
			{
				mi = aMenu.CreateDeleteItem();
                CeDelete(mi);
			}
		}

		/// <summary>
		/// Builds both lookups from one query of IndicatorType inner-joined to EvaluationType.
		/// Column indexes are resolved once before the loop, and each row feeds both hashes.
		/// </summary>
		private void CreateIndicatorHash()
		{
			AlfaSql sqlRef = new AlfaSql("IndicatorType","EvaluationType.Name,IndicatorType.Name");
			sqlRef.Join="INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet ds = ms.GetDataSet(sqlRef);
			int eColInd = ds.GetColIndex("EvaluationType.Name");
			int iColInd = ds.GetColIndex("IndicatorType.Name");
			for (int i=0;i<ds.Count;i++)
			{
				AlfaReference iRef = ds[i].Reference;
				string e = ds[i].GetString(eColInd, false);
				string ind = ds[i].GetString(iColInd, false);
				string val = e+"/"+ind;
				// The row's reference is the key, so a later row with the same reference
				// overwrites the earlier string.
				indTypeHash[iRef] = val;
				// The list for an evaluation name is created the first time that name appears;
				// later rows with the same name add to the same list.
				AlfaStrArray arr = (AlfaStrArray)evTypeHash[e];
			    if (arr == null)
				{
					arr = new AlfaStrArray();
					evTypeHash[e] = arr;
				}
				arr.Adjoin(ind);
			}
		}

		//================================================ IReportDesignerClient implementation =====================================
		protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			//перестроить дерево объектов дизайнера
            try
            {
				// The tree reference is stored before anything else, since SelectNode and the menu
				// and grid handlers all work through dTree.
				dTree = aTree;
                // Errors are cleared at the start of each rescan; a failure part-way keeps only
                // the exception message and leaves the tree as far as it was built.
                errors.Clear();
				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // The root node is created with empty text; SetNodeProperties, called from
                // BuildReportNode, sets its text and picture.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
				reportRoot.Tag = report;
				BuildReportNode(reportRoot, report, aSelObj);
                reportRoot.IsExpanded = true;
                // The root is selected last, so it ends up selected after any child selection made
                // during the build.
                SelectNode(reportRoot);
            }
			catch (Exception e)
            {
                errors.Add(e.Message);
            }
		}

		//построить видимый узел по объекту предметного уровня
		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			// Dispatches on the runtime type of the model object; each branch sets Tag, text,
			// picture and HasMenu. An object matching none of the types leaves the node unchanged.
			if (aSemObj is AffectedArchReportDef)
			{
				AffectedArchReportDef item = (aSemObj as AffectedArchReportDef);
				aNode.Tag = item;
				aNode.Text = item.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
			}
			else if (aSemObj is CustomMatrixReportDef.SqlGroup)
			{
				CustomMatrixReportDef.SqlGroup item = (aSemObj as CustomMatrixReportDef.SqlGroup);
				aNode.Tag = item;
				aNode.Text = item.Caption;
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportColorRule)
			{
				ReportColorRule item = (aSemObj as ReportColorRule);
				aNode.Tag = item;
				aNode.Text = item.ToString();
				aNode.Picture = "RDColorRule";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportIndicatorRule)
			{
				ReportIndicatorRule item = (aSemObj as ReportIndicatorRule);
				aNode.Tag = item;
				aNode.Text = item.ToString();
				aNode.Picture = "RDIndicatorRule";
				aNode.HasMenu = true;
			}
			else if (aSemObj is ReportSizeRule)
			{
				ReportSizeRule item = (aSemObj as ReportSizeRule);
				aNode.Tag = item;
				aNode.Text = item.ToString();
				aNode.Picture = "SizeRule";
				aNode.HasMenu = true;
			}
			else if ((aSemObj is ReportQueryDef))
			{
				ReportQueryDef query = (aSemObj as ReportQueryDef);
				aNode.Tag = query;
				aNode.Text = query.ToString();
				aNode.Picture = "Query.png";
				aNode.HasMenu = true;
			}
			else if ((aSemObj is ReportConnectionRule))
			{
				ReportConnectionRule rule = (aSemObj as ReportConnectionRule);
				aNode.Tag = rule;
				aNode.Text = rule.ToString();
				aNode.Picture = "ConnectionQuery.png";
				aNode.HasMenu = true;
			}
		}
		/// <summary>
		/// Rebuilds the report subtree in a fixed order: the Rows query group, then color,
		/// connection and indicator rules. The GetInsertPosition overloads rely on this order.
		/// </summary>
		private void BuildReportNode(AlfaExplNode aNode, AffectedArchReportDef anObj, object aSelObj)
		{
			//clear all child nodes
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);

			//create groups for report's queries and rules
			CustomMatrixReportDef.SqlGroup group = null;
			
			//rows vs owners
			string name = SolTr.Translate("Rows") + " (" + SolTr.Translate("Owners") + ")";
			// The group is created anew on each build and wraps the report's RowQueries, so the
			// queries shown come from the report itself.
			group = new CustomMatrixReportDef.SqlGroup("Rows", name, anObj.RowQueries);
			CreateSqlGroupNode(aNode, group, aSelObj);
			
			for (int i = 0; i < anObj.ColorRules.Count; ++i)
			{
				ReportColorRule item = (ReportColorRule)anObj.ColorRules[i];
				CreateColorRuleNode(aNode, item, aSelObj);
			}
			for (int i = 0; i < anObj.ConnectionRules.Count; ++i)
			{
				ReportConnectionRule item = (ReportConnectionRule)anObj.ConnectionRules[i];
				CreateConnectionRuleNode(aNode, item, aSelObj);
			}
			for (int i = 0; i < anObj.IndicatorRules.Count; ++i)
			{
				ReportIndicatorRule item = (ReportIndicatorRule)anObj.IndicatorRules[i];
				CreateIndicatorRuleNode(aNode, item, aSelObj);
			}
		}

		/// <summary>
		/// Searches backwards for the last query group or color rule and inserts just after it,
		/// keeping color rules ahead of connection and indicator rules. For example, with children
		/// [Rows, Color1, Conn1, Ind1] the match is at index 1, so the new color rule goes to
		/// position 2. With no match the result is 0.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportColorRule anObj)
		{
			//determine the node to put it in
			int position = 0;
			if (aParentNode.HasSubNodes)	//we'll try to determine where the new node to be inserted (otherwise it'll be added to the end of list)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = aParentNode.Nodes[i];
					if (node.Tag is CustomMatrixReportDef.SqlGroup || node.Tag is ReportColorRule)
					{
						position = i + 1;
						break;
					}
				}
			}
			return position;
		}
		/// <summary>
		/// Inserts after the last group, color or connection rule. With children [Rows, Color1,
		/// Ind1] the match is Color1 at index 1, so the result is 2 and the new rule lands before
		/// Ind1.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportConnectionRule anObj)
		{
			//determine the node to put it in
			int position = 0;
			if (aParentNode.HasSubNodes)	//we'll try to determine where the new node to be inserted (otherwise it'll be added to the end of list)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = aParentNode.Nodes[i];
					if (node.Tag is CustomMatrixReportDef.SqlGroup || node.Tag is ReportColorRule || node.Tag is ReportConnectionRule)
					{
						position = i + 1;
						break;
					}
				}
			}
			return position;
		}
		/// <summary>
		/// Every kind of child counts as a match here, so indicator rules go after the last group
		/// or rule node, at the end of that sequence.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj)
		{
			//determine the node to put it in
			int position = 0;
			if (aParentNode.HasSubNodes)	//we'll try to determine where the new node to be inserted (otherwise it'll be added to the end of list)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					AlfaExplNode node = aParentNode.Nodes[i];
					if (node.Tag is CustomMatrixReportDef.SqlGroup || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || node.Tag is ReportConnectionRule)
					{
						position = i + 1;
						break;
					}
				}
			}
			return position;
		}

		/// <summary>
		/// Only query siblings count, so a new query goes after the last existing query in its
		/// group, or at position 0 when the group has none.
		/// </summary>
		private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
		{
			//determine the node to put it in
			int position = 0;
			if (aParentNode.HasSubNodes)	//we'll try to determine where the new node to be inserted (otherwise it'll be added to the end of list)
			{
				for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
				{
					if (aParentNode.Nodes[i].Tag is ReportQueryDef)
					{
						position = i + 1;
						break;
					}
				}
			}
			return position;
		}

		/// <summary>
		/// Unlike the rule nodes, the group node is appended with CreateNode rather than inserted
		/// at a computed position. Selection compares by reference, so only the very object passed
		/// as aSelObj is selected.
		/// </summary>
		private void CreateSqlGroupNode(AlfaExplNode aParentNode, CustomMatrixReportDef.SqlGroup anObj, object aSelObj)
		{
			//create the node
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(node);
			//build branch
			BuildSqlGroupNode(node, anObj, aSelObj);
		}
		/// <summary>
		/// Existing children are cleared before the queries are added again, so calling this twice
		/// does not duplicate query nodes.
		/// </summary>
		private void BuildSqlGroupNode(AlfaExplNode aNode, CustomMatrixReportDef.SqlGroup anObj, object aSelObj)
		{
			//clear all child nodes
			ClearChildNodes(aNode);
			SetNodeProperties(aNode, anObj);

			//create nodes for group queries
			for (int i = 0; i < anObj.Queries.Count; ++i)
			{
				ReportQueryDef query = (ReportQueryDef)anObj.Queries[i];
				CreateQueryNode(aNode, query, aSelObj);
			}
		}

		/// <summary>
		/// The ReportQueryDef overload of GetInsertPosition is chosen at compile time from anObj's
		/// declared type.
		/// </summary>
		private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			int position = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(position, anObj.Name) as AlfaExplNode;
			if (anObj == aSelObj)
				SelectNode(node);
			
			//build branch
			BuildQueryNode(node, anObj, aSelObj);
		}
		
		/// <summary>
		/// The parameter type is broader, but SetNodeProperties dispatches on the runtime type, so
		/// only ReportQueryDef instances get query styling.
		/// </summary>
		private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			//clear all child nodes
			ClearChildNodes(aNode);
			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Same pattern as the other rule nodes: insert at the computed position, select the node
		/// when it is the requested object, then fill it.
		/// </summary>
		private void CreateConnectionRuleNode(AlfaExplNode aParentNode, ReportConnectionRule anObj, object aSelObj)
		{
			int i = GetInsertPosition(aParentNode, anObj);
			AlfaExplNode node = aParentNode.CreateInsertNode(i, anObj.Name) as AlfaExplNode;

			if (anObj == aSelObj)
				SelectNode(node);

			//build branch
			BuildConnectionRuleNode(node, anObj, aSelObj);
		}
		private void BuildConnectionRuleNode(AlfaExplNode aNode, ReportConnectionRule anObj, object aSelObj)
		{
			//clear all child nodes
			ClearChildNodes(aNode);
			SetNodeProperties(aNode, anObj);
		}

		private void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, object aSelObj)
		{
			int i = GetInsertPosition(aParentNode, anObj);
			AlfaExplNode node = aParentNode.CreateInsertNode(i, anObj.Name) as AlfaExplNode;

			if (anObj == aSelObj)
				SelectNode(node);

			//build branch
			BuildColorRuleNode(node, anObj, aSelObj);
		}
		private void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj, object aSelObj)
		{
			//clear all child nodes
			ClearChildNodes(aNode);
			SetNodeProperties(aNode, anObj);
		}

		private void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
		{
			int i = GetInsertPosition(aParentNode, anObj);
			AlfaExplNode node = aParentNode.CreateInsertNode(i, anObj.Name) as AlfaExplNode;

			if (anObj == aSelObj)
				SelectNode(node);

			//build branch
			BuildIndicatorRuleNode(node, anObj, aSelObj);
		}
		private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
		{
			//clear all child nodes
			ClearChildNodes(aNode);
			SetNodeProperties(aNode, anObj);
		}
		
		/// <summary>
		/// Returns the Tag of the node that GetCurrentTypeNode finds for AffectedArchReportDef, or
		/// null when none is found.
		/// </summary>
		private AffectedArchReportDef GetCurrentReport(AlfaExplNode aNode)
		{
			AlfaExplNode n = GetCurrentTypeNode(aNode,typeof(AffectedArchReportDef));
			if (n != null)
				return n.Tag as AffectedArchReportDef;
			return null;
		}

		//привязать объекты свойств узла дерева (IAlfaFormsPropertyGridCmds)
		// to bind Variety properties ( Drop,Create) to Variety reference property (propertygridcmds)
		protected override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			// The grid is cleared first, so a node whose tag matches no branch leaves the grid
			// empty rather than showing the previous object.
			if (dTree.Grid == null)
				return;

			if (aNode == null)
				return;
			
			dTree.Grid.SelectedObject = null;

			AlfaObjDescriptor objDescr = null;
			if (aNode.Tag is AffectedArchReportDef)
			{
				AffectedArchReportDef item = aNode.Tag as AffectedArchReportDef;
				objDescr = new AffectedArchReportDescriptor(dTree.Grid, item);
				dTree.Grid.SelectedObject = objDescr;
				// Report, color rule and connection rule descriptors subscribe to both member and
				// method changes; indicator rule and query descriptors subscribe to member changes
				// only.
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportColorRule)
			{
				ReportColorRule item = (ReportColorRule)aNode.Tag;
				objDescr = new ReportColorRuleDescriptor(dTree.Grid, item);
				dTree.Grid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportConnectionRule)
			{
				ReportConnectionRule item = (ReportConnectionRule)aNode.Tag;
				objDescr = new ReportConnectionRuleDescriptor(dTree.Grid, item);
				dTree.Grid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule item = (ReportIndicatorRule)aNode.Tag;
				// The indicator descriptor also receives evTypeHash, the evaluation-to-indicator
				// lookup built in OnEnterView.
				objDescr = new ReportIndicatorRuleDescriptor(dTree.Grid, item, evTypeHash);
				dTree.Grid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef item = (ReportQueryDef)aNode.Tag;
				objDescr = new ReportQueryBaseDescriptor(dTree.Grid, item);
				dTree.Grid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		//обработчик изменения свойства объекта предметного уровня
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			// Works on the currently selected node rather than on sender, since the grid always
			// shows the selected node's object.
			AlfaExplNode node = dTree.SelectedNode;
			if (node == null)
				return;
			object tag = node.Tag;

			// Objects that implement IIxviDexInfo have their TechInfo updated on every property
			// change, before any tree refresh.
			if (tag is IIxviDexInfo)
				(tag as IIxviDexInfo).TechInfo.ChangeTechInfo();

			AffectedArchReportDef report = GetCurrentReport(node);
            // A change of Type rebuilds the whole report subtree, asking for the report itself to
            // be selected. Name or ClassName changes refresh only the edited node's text, and
            // other properties leave the tree alone.
            if (e.Property.Name == "Type")
			{
				AlfaExplNode repNode = GetCurrentTypeNode(node, typeof(AffectedArchReportDef));
				BuildReportNode(repNode, report, report);
				PrepareTreeUpdate(repNode, report);
			}
			else if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				PrepareTreeUpdate(node, node.Tag);
				SetNodeProperties(node, node.Tag);
			}
		}

		/// <summary>
		/// Checking HasSubNodes first means leaf nodes are left untouched.
		/// </summary>
		private void ClearChildNodes(AlfaExplNode aNode)
		{
			if (aNode.HasSubNodes)
				aNode.Nodes.Clear();
		}

		protected override void CeDelete(WebDesignerMenuItem anItem)
		{
			// The delete item is disabled when the selected node's tag is a
			// MatrixDiagramReportDef.
			if (dTree.SelectedNode.Tag is MatrixDiagramReportDef)	//base class
				anItem.Enabled = false;
			else
				base.CeCopy(anItem);
		}

		/// <summary>
		/// Acts only when the selected node is the report root; for any other selection it returns
		/// without changes. The rule is added to the model before its node is created, and the new
		/// rule is passed as the selection so it becomes selected.
		/// </summary>
		protected void CmAddNewColorRule(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
				return;

			AlfaExplNode parentNode = dTree.SelectedNode as AlfaExplNode;
			AffectedArchReportDef report = dTree.SelectedNode.Tag as AffectedArchReportDef;
			if (report == null)
				return;

			ReportColorRule rule = new ReportColorRule();
			// GetUniqueName starts from the base text "Color Rule" so repeated adds do not produce
			// duplicate names.
			rule.Name = report.ColorRules.GetUniqueName("Color Rule");
			report.ColorRules.Add(rule);

			CreateColorRuleNode(parentNode, rule, rule);
			PrepareTreeUpdate(parentNode, rule);
		}

		protected void CmAddNewConnectionRule(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
				return;

			AlfaExplNode parentNode = dTree.SelectedNode as AlfaExplNode;
			AffectedArchReportDef report = dTree.SelectedNode.Tag as AffectedArchReportDef;
			if (report == null)
				return;

			ReportConnectionRule rule = new ReportConnectionRule();
			rule.Name = report.ConnectionRules.GetUniqueName("Connection Rule");
			report.ConnectionRules.Add(rule);

			CreateConnectionRuleNode(parentNode, rule, rule);
			PrepareTreeUpdate(parentNode, rule);
		}

		protected void CmAddNewIndicatorRule(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
				return;

			AlfaExplNode parentNode = dTree.SelectedNode as AlfaExplNode;
			AffectedArchReportDef report = dTree.SelectedNode.Tag as AffectedArchReportDef;
			if (report == null)
				return;

			ReportIndicatorRule rule = new ReportIndicatorRule();
			rule.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");
			report.IndicatorRules.Add(rule);

			CreateIndicatorRuleNode(parentNode, rule, rule);
			PrepareTreeUpdate(parentNode, rule);
		}

		/// <summary>
		/// The menu offers this command only on the query group node, so the selected tag is
		/// expected to be the SqlGroup.
		/// </summary>
		protected void CmAddNewQuery(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
				return;

			AlfaExplNode parentNode = dTree.SelectedNode as AlfaExplNode;
			CustomMatrixReportDef.SqlGroup group = dTree.SelectedNode.Tag as CustomMatrixReportDef.SqlGroup;
			ReportQueryDef query = new ReportQueryDef();
			query.Name = group.Queries.GetUniqueName("Query");
			group.Queries.Add(query);
			CreateQueryNode(parentNode, query, query);
			PrepareTreeUpdate(parentNode, query);
		}

		/// <summary>
		/// Routes the clipboard XML by the target node's tag. Pasting onto the report root adds or
		/// replaces content, while pasting onto a rule or query replaces that item in place.
		/// </summary>
		protected override void PasteReportObject(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			if (aNode.Tag is AffectedArchReportDef)
				PasteInReport(reader, aNode);
			if (aNode.Tag is ReportColorRule)
				PasteInColorRule(reader, aNode);
			if (aNode.Tag is ReportConnectionRule)
				PasteInConnectionRule(reader, aNode);
			if (aNode.Tag is ReportIndicatorRule)
				PasteInIndicatorRule(reader, aNode);
			if (aNode.Tag is ReportQueryDef)
				PasteInReportQuery(reader, aNode);
			if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
				PasteInQueriesGroup(reader, aNode);
		}
		
		/// <summary>
		/// Reads forward to the first element with a recognised name, handles only that one and
		/// stops. Elements with other names are skipped.
		/// </summary>
		private void PasteInReport(System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			AffectedArchReportDef r = aNode.Tag as AffectedArchReportDef;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "MatrixReportDef")
					{
						// A whole MatrixReportDef element replaces the working report but keeps
						// the current name. Assigning this.report means OnExitView saves the
						// pasted report, and BuildReportNode re-tags the root with it.
						AffectedArchReportDef report = new AffectedArchReportDef(Cntx.ModelSource);
						report.ReadXml(reader);
						report.Name = r.Name;
						this.report = report;
						
						//выполняем построение визуального дерева для режима DesignMode
						BuildReportNode(aNode, report, report);
						PrepareTreeUpdate(aNode, report);
						break;
					}
					if (reader.Name == "ColorRule")
					{
						ReportColorRule rule = new ReportColorRule();
						rule.ReadXml(reader);
						// A pasted rule keeps its own name when it is free; otherwise
						// GetUniqueName derives a new one from it, and the rule is appended after
						// the existing ones.
						rule.Name = r.ColorRules.GetUniqueName(rule.Name);
						r.ColorRules.Add(rule);
						CreateColorRuleNode(aNode, rule, rule);
						break;
					}
					if (reader.Name == "ConnectionRule")
					{
						ReportConnectionRule rule = new ReportConnectionRule();
						rule.ReadXml(reader);
						rule.Name = r.ConnectionRules.GetUniqueName(rule.Name);
						r.ConnectionRules.Add(rule);
						CreateConnectionRuleNode(aNode, rule, rule);
						break;
					}
					if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule rule = new ReportIndicatorRule();
						rule.ReadXml(reader);
						rule.Name = r.IndicatorRules.GetUniqueName(rule.Name);
						r.IndicatorRules.Add(rule);
						CreateIndicatorRuleNode(aNode, rule, rule);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Appends the first Query element found to the group under a unique name, placing its node
		/// after the last existing query.
		/// </summary>
		private void PasteInQueriesGroup(System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			AffectedArchReportDef r = GetCurrentReport(aNode);
			CustomMatrixReportDef.SqlGroup group = aNode.Tag as CustomMatrixReportDef.SqlGroup;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Query")
				{
					ReportQueryDef query = new ReportQueryDef();
					query.ReadXml(reader);
					query.Name = group.Queries.GetUniqueName(query.Name);
					group.Queries.Add(query);
					CreateQueryNode(aNode, query, query);
					break;
				}
			}
		}

		/// <summary>
		/// Replaces the target rule at the same list index and keeps its name, so the order of
		/// rules is preserved. For example, a rule at index 2 is removed and the pasted one is
		/// inserted at index 2. The node is rebuilt with the new object as its tag.
		/// </summary>
		private void PasteInConnectionRule(System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			AffectedArchReportDef r = GetCurrentReport(aNode);
			ReportConnectionRule node = aNode.Tag as ReportConnectionRule;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "ConnectionRule")
					{
						ReportConnectionRule lvi = new ReportConnectionRule();
						lvi.ReadXml(reader);
						lvi.Name = node.Name;

						int ind = r.ConnectionRules.IndexOfObject(node);
						r.ConnectionRules.RemoveAt(ind);
						r.ConnectionRules.Insert(ind, lvi);

						BuildConnectionRuleNode(aNode, lvi, lvi);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Same in-place replacement as for connection rules: the name and list position of the
		/// existing color rule carry over to the pasted one.
		/// </summary>
		private void PasteInColorRule(System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			AffectedArchReportDef r = GetCurrentReport(aNode);
			ReportColorRule rule = aNode.Tag as ReportColorRule;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "ColorRule")
					{
						ReportColorRule cl = new ReportColorRule();
						cl.ReadXml(reader);
						cl.Name = rule.Name;

						int ind = r.ColorRules.IndexOfObject(rule);
						r.ColorRules.RemoveAt(ind);
						r.ColorRules.Insert(ind, cl);

						BuildColorRuleNode(aNode, cl, cl);
						break;
					}
				}
			}
		}

		/// <summary>
		/// The pasted indicator rule takes over the existing rule's name and list index, and the
		/// node is retagged with the new object.
		/// </summary>
		private void PasteInIndicatorRule(System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			AffectedArchReportDef r = GetCurrentReport(aNode);
			ReportIndicatorRule rule = aNode.Tag as ReportIndicatorRule;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule ln = new ReportIndicatorRule();
						ln.ReadXml(reader);
						ln.Name = rule.Name;

						int ind = r.IndicatorRules.IndexOfObject(rule);
						r.IndicatorRules.RemoveAt(ind);
						r.IndicatorRules.Insert(ind, ln);

						BuildIndicatorRuleNode(aNode, ln, ln);
						break;
					}
				}
			}
		}

		/// <summary>
		/// The owning query list is read from the parent node's group. After the replacement the
		/// node is rebuilt and PrepareTreeUpdate is called, as in the other in-place query and
		/// report updates.
		/// </summary>
		private void PasteInReportQuery(System.Xml.XmlReader reader, AlfaExplNode aNode)
		{
			CustomMatrixReportDef.SqlGroup r = aNode.Parent.Tag as CustomMatrixReportDef.SqlGroup;
			ReportQueryDef query = aNode.Tag as ReportQueryDef;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "Query")
					{
						ReportQueryDef q = new ReportQueryDef();
						q.ReadXml(reader);
						q.Name = query.Name;
						int ind = r.Queries.IndexOfObject(query);
						r.Queries.RemoveAt(ind);
						r.Queries.Insert(ind, q);
						BuildQueryNode(aNode, q, q);
						PrepareTreeUpdate(aNode, q);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes the selected object from its owning collection first and then deletes its tree
		/// node. Nothing happens when no report is found above the node.
		/// </summary>
		protected override void CmDelete(PresentationEvent ev)
		{
			AlfaExplNode node = dTree.SelectedNode;
			if (node == null)
				return;
				
			AffectedArchReportDef report= GetCurrentReport(node);
			if (report == null)
				return;
				
			if (node.Tag is ReportQueryDef)
			{
				ReportQueryDef q = node.Tag as ReportQueryDef;
				// A query is removed only when its parent node is a query group, because that
				// group holds the query list.
				if (node.Parent.Tag is CustomMatrixReportDef.SqlGroup)
				{
					CustomMatrixReportDef.SqlGroup group = node.Parent.Tag as CustomMatrixReportDef.SqlGroup;
					group.Queries.RemoveObject(q);
				}
			}
			if (node.Tag is ReportColorRule)
			{
				ReportColorRule cl = node.Tag as ReportColorRule;
				report.ColorRules.RemoveObject(cl);
			}
			if (node.Tag is ReportConnectionRule)
			{
				ReportConnectionRule lvi = node.Tag as ReportConnectionRule;
				report.ConnectionRules.RemoveObject(lvi);
			}
			if (node.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule ln = node.Tag as ReportIndicatorRule;
				report.IndicatorRules.RemoveObject(ln);
			}

			DeleteOneNode(node);
		}
	}
}
