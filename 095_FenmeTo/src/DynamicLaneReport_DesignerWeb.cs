/*
 * Edits a dynamic lane report definition in a web designer tree and saves it back into the report
 * view. OnEnterView locates the diagram control, reads its XML into the `report` field and loads
 * indicator-type lookups from the database. RescanTree then shows the report as a root node, with
 * indicator-rule children followed by query children. Menu, paste, add and delete handlers change
 * the report's collections and the matching tree nodes together, and the property grid edits the
 * selected object through a descriptor. OnExitView serialises `report` back into the control only
 * when the view closes with a positive result and a diagram control was found.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class DynamicLaneReport_DesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Working copy of the report being edited; it stays null until OnEnterView finds a diagram
        /// control, and pasting a whole report replaces it with a new instance.
        /// </summary>
        private DynamicLaneReportDef report;
        /// <summary>
        /// Maps each indicator type reference to "EvaluationType/IndicatorType", e.g. evaluation
        /// "Quality" with type "Score" gives "Quality/Score".
        /// </summary>
        private Hashtable indTypeHash = new Hashtable();
        /// <summary>
        /// Maps an evaluation type name to the list of its indicator type names, and is handed to
        /// the indicator rule descriptor in the property grid.
        /// </summary>
        private Hashtable evTypeHash = new Hashtable();

        #region [PUBLIC METHODS]
        public DynamicLaneReport_DesignerWeb()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);

                AlfaViewDef viewDef = alfaReport.ViewDef;
                // A report without a view definition gets a custom report view, so the control
                // search below always has a view to scan.
                if (viewDef == null)
                    viewDef = alfaReport.CreateCustomReportView(ms);
                AlfaControlDefArray controls = viewDef.GetAllControls();

                // Only the first control with Type "Presentation" and SubType "Diagram" is used.
                // If none matches, controlDef keeps its earlier value, and when that is null no
                // report is loaded.
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef cd = controls[i];

                    if (cd.Type.Equals("Presentation") && cd.SubType.Equals("Diagram"))
                    {
                        controlDef = cd;
                        break;
                    }
                }

                if (controlDef != null)
                {
                    report = new DynamicLaneReportDef();
                    report.ReadXml(controlDef.XmlDef);
                    // The report name always comes from the hosting report, overriding any name
                    // stored in the XML.
                    report.Name = alfaReport.Name;

                    // The indicator lookups are loaded only when a diagram control was found,
                    // alongside the report.
                    CreateIndicatorHash();
                }
            }
            catch (Exception ex)
            {
                // Failures are recorded on the view's error state instead of propagating to the
                // host.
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
                if ((controlDef != null) && (report != null))
                {
                    // The whole report is serialised again and replaces the control's XML, and
                    // SetChanges then marks the hosting report as modified.
                    controlDef.XmlDef = report.WriteXml();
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

            WebDesignerMenuItem item = null;

            // The add commands are offered only on nodes tagged with a LaneReportDef. The command
            // strings match the names of CmAddNewIndicatorRule and CmAddNewQuery.
            if (aNode.Tag is LaneReportDef)
            {
                item = aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
                item = aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
                aMenu.AddSeparator();
            }

            aMenu.AddItem(ITPlanSolution.SolTr.Translate("Clipboard") + "...", "CmClipboard");

            aMenu.AddSeparator();

            // The root report node can be copied and pasted into, but it gets no cut or delete
            // item.
            if (!(aNode.Tag is DynamicLaneReportDef))
            {
                item = aMenu.CreateCutItem();
                CeCut(item);
            }

            item = aMenu.CreateCopyItem();
            CeCopy(item);

            item = aMenu.CreatePasteItem();
            CePaste(item);

            if (!(aNode.Tag is DynamicLaneReportDef))
            {
                item = aMenu.CreateDeleteItem();
                CeDelete(item);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
            try
            {
                switch (aCmd)
                {
                    case "CmPaste":
                        // Paste is handed to CmPaste. The paste methods below set their own
                        // confirmation message while `ev.Result` is still empty.
                        CmPaste(ev);
                        break;

                    case "CmCut":
                    case "CmDelete":
                        AlfaExplNode node = SelectedNode;
                        if (node == null)
                            return;

                        if (node.Tag is ReportQueryDef)
                        {
                            ev.Message = SolTr.Translate("Would you like to delete the query?");
                        }
                        else if (node.Tag is ReportIndicatorRule)
                        {
                            ev.Message = SolTr.Translate("Would you like to delete the indicator rule?");
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region [NODES HANDLING]
        private void CreateIndicatorHash()
        {
            AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
            sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";

            AlfaDataSet ds = ms.GetDataSet(sql);

            int EvTypeIx = ds.GetColIndex("EvaluationType.Name");
            int TypeNameIx = ds.GetColIndex("IndicatorType.Name");

            for (int i = 0; i < ds.Count; i++)
            {
                // The row's reference identifies the indicator type and is the key of indTypeHash.
                AlfaReference ref1 = ds[i].Reference;

                string EvTypeName = ds[i].GetString(EvTypeIx, false);
                string TypeName = ds[i].GetString(TypeNameIx, false);
                string FullName = EvTypeName + "/" + TypeName;

                indTypeHash[ref1] = FullName;

                // The name list for an evaluation type is created the first time that name
                // appears, and later rows add to the same list.
                AlfaStrArray a = evTypeHash[EvTypeName] as AlfaStrArray;
                if (a == null)
                {
                    a = new AlfaStrArray();
                    evTypeHash[EvTypeName] = a;
                }

                a.Adjoin(TypeName);
            }
        }

        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;
                errors.Clear();

                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // The root is created with empty text, and BuildReportNode then sets its text to
                // the report name through SetNodeProperties.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;

                BuildReportNode(reportRoot, report, aSelObj);

                reportRoot.IsExpanded = true;

                // The root is selected last, unless BuildReportNode has already selected the node
                // for aSelObj.
                if (SelectedNode == null || SelectedNode.Tag != aSelObj)
                    SelectNode(reportRoot);
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
            }
        }

        #region [REPORT NODES]
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is DynamicLaneReportDef)
            {
                DynamicLaneReportDef rep = (DynamicLaneReportDef)aSemObj;
                aNode.Tag = rep;
                aNode.Text = rep.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ReportIndicatorRule)
            {
                ReportIndicatorRule indRule = (ReportIndicatorRule)aSemObj;
                aNode.Tag = indRule;
                aNode.Text = indRule.ToString();
                aNode.Picture = "RDIndicatorRule";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef query = (ReportQueryDef)aSemObj;
                aNode.Tag = query;
                aNode.Text = query.ToString();
                aNode.Picture = "Query.png";
                aNode.HasMenu = true;
                return;
            }
        }

        private void BuildReportNode(AlfaExplNode aNode, DynamicLaneReportDef anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.IndicatorRules.Count; i++)
            {
                ReportIndicatorRule indRule = (ReportIndicatorRule)anObj.IndicatorRules[i];
                CreateIndicatorRuleNode(aNode, indRule, aSelObj);
            }

            for (int i = 0; i < anObj.Queries.Count; i++)
            {
                ReportQueryDef query = anObj.Queries[i];
                CreateQueryNode(aNode, query, aSelObj);
            }
        }

        private int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj)
        {
            int position = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode sub = aParentNode.Nodes[i];

                    if (!(sub.Tag is ReportIndicatorRule))
                        continue;

                    position = i + 1;
                    break;
                }
            }

            return position;
        }

        private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
        {
            int position = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode sub = aParentNode.Nodes[i];

                    if (!(sub.Tag is ReportIndicatorRule || sub.Tag is ReportQueryDef))
                        continue;

                    position = i + 1;
                    break;
                }
            }

            return position;
        }

        private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            int position = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(position, anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(node);
            BuildQueryNode(node, anObj, aSelObj);
        }

        private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        private void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
        {
            int position = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(position, anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(node);
            BuildIndicatorRuleNode(node, anObj, aSelObj);
        }

        private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }
        #endregion
        #endregion

        private DynamicLaneReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            AlfaExplNode n = GetCurrentTypeNode(aNode, typeof(DynamicLaneReportDef));
            if (n != null)
            {
                return n.Tag as DynamicLaneReportDef;
            }

            return null;
        }

        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null)
                return;

            if (aNode == null)
                return;

            dTree.Grid.SelectedObject = null;
            AlfaObjDescriptor desc = null;

            if (aNode.Tag is DynamicLaneReportDef)
            {
                DynamicLaneReportDef dlrd = (DynamicLaneReportDef)aNode.Tag;
                desc = new CustomDynamicLaneReportDescriptor(dTree.Grid, dlrd);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                // Only the report descriptor also forwards method changes.
                desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is ReportIndicatorRule)
            {
                ReportIndicatorRule eqd = (ReportIndicatorRule)aNode.Tag;
                desc = new ReportIndicatorRuleDescriptor(dTree.Grid, eqd, evTypeHash);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef drd = (ReportQueryDef)aNode.Tag;
                desc = new ReportQueryDescriptor(dTree.Grid, drd);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
        }

        #region [NODE HANDLERS]
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            object obj = node.Tag;
            if (obj is IIxviDexInfo)
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

            DynamicLaneReportDef dr = GetCurrentReport(node);
            // Only Name, ClassName and MapName affect what the tree shows, so only those edits
            // refresh the node.
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
            {
                PrepareTreeUpdate(node, node.Tag);
                SetNodeProperties(node, node.Tag);
                return;
            }
        }
        #endregion

        #region [AE COMMANDS]
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            if (aNode.Tag is DynamicLaneReportDef)
            {
                PasteInReport(ev, reader, aNode);
                return;
            }

            if (aNode.Tag is ReportIndicatorRule)
            {
                PasteInIndicatorRule(ev, reader, aNode);
                return;
            }

            if (aNode.Tag is ReportQueryDef)
            {
                PasteInReportQuery(ev, reader, aNode);
                return;
            }
        }

        private void PasteInReport(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            DynamicLaneReportDef rd = (DynamicLaneReportDef)aNode.Tag;
            while (reader.Read())
            {
                if ((reader.NodeType != XmlNodeType.Element))
                    continue;

                if (reader.Name == "DynamicLaneReportDef")
                {
                    // The first pass, with no answer yet, only sets the question and returns. The
                    // paste runs again once `ev.Result` holds the user's reply.
                    if (string.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the content of the report?");
                        return;
                    }

                    DynamicLaneReportDef nd = new DynamicLaneReportDef();
                    nd.ReadXml(reader);
                    // The pasted report keeps the current name, and `report` is repointed so
                    // OnExitView saves the new one.
                    nd.Name = rd.Name;
                    report = nd;
                    BuildReportNode(aNode, nd, nd);
                    PrepareTreeUpdate(aNode, nd);
                    return;
                }

                if (reader.Name == "IndicatorRule")
                {
                    ReportIndicatorRule indRule = new ReportIndicatorRule();
                    indRule.ReadXml(reader);
                    indRule.Name = rd.IndicatorRules.GetUniqueName(indRule.Name);

                    rd.IndicatorRules.Add(indRule);
                    CreateIndicatorRuleNode(aNode, indRule, indRule);

                    PrepareTreeUpdate(aNode, indRule);
                    return;
                }

                if (reader.Name == "Query")
                {
                    ReportQueryDef query = new ReportQueryDef();
                    query.ReadXml(reader);
                    query.Name = rd.Queries.GetUniqueName(query.Name);
                    rd.Queries.Add(query);
                    CreateQueryNode(aNode, query, query);

                    // CreateQueryNode has just selected the new query, so the grid is pointed at
                    // it.
                    SetPropertyGridObject(SelectedNode);

                    PrepareTreeUpdate(aNode, query);
                    return;
                }
            }

            // Reached when the clipboard holds no element this node accepts.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInIndicatorRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            DynamicLaneReportDef rd = GetCurrentReport(aNode);
            ReportIndicatorRule ir = (ReportIndicatorRule)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType != XmlNodeType.Element) || (reader.Name != "IndicatorRule"))
                    continue;

                if (string.IsNullOrWhiteSpace(ev.Result))
                {
                    ev.Message = Tr.Translate("Would you like to replace the content of the indicator rule?");
                    return;
                }

                ReportIndicatorRule newIr = new ReportIndicatorRule();
                newIr.ReadXml(reader);
                newIr.Name = ir.Name;
                int ix = rd.IndicatorRules.IndexOfObject(ir);
                rd.IndicatorRules.RemoveAt(ix);
                rd.IndicatorRules.Insert(ix, newIr);

                BuildIndicatorRuleNode(aNode, newIr, newIr);

                PrepareTreeUpdate(aNode, newIr);
                return;
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInReportQuery(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            DynamicLaneReportDef rd = GetCurrentReport(aNode);
            ReportQueryDef qd = (ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType != XmlNodeType.Element) || (reader.Name != "Query"))
                    continue;

                if (string.IsNullOrWhiteSpace(ev.Result))
                {
                    ev.Message = Tr.Translate("Would you like to replace the content of the report query?");
                    return;
                }

                ReportQueryDef newQd = new ReportQueryDef();
                newQd.ReadXml(reader);
                newQd.Name = qd.Name;

                int ix = rd.Queries.IndexOfObject(qd);
                rd.Queries.RemoveAt(ix);
                rd.Queries.Insert(ix, newQd);

                BuildQueryNode(aNode, newQd, newQd);

                PrepareTreeUpdate(aNode, newQd);
                return;
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }
        #endregion

        #region NODE ACTIONS
        protected void CmAddNewIndicatorRule(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode aeItem = SelectedNode;
            DynamicLaneReportDef rep = (DynamicLaneReportDef)aeItem.Tag;

            if (rep == null)
                return;

            ReportIndicatorRule bpi = new ReportIndicatorRule();
            bpi.Name = rep.IndicatorRules.GetUniqueName("Indicator Rule");
            rep.IndicatorRules.Add(bpi);
            CreateIndicatorRuleNode(aeItem, bpi, bpi);

            PrepareTreeUpdate(aeItem, bpi);
        }

        protected void CmAddNewQuery(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode aeItem = SelectedNode;
            DynamicLaneReportDef rep = (DynamicLaneReportDef)aeItem.Tag;

            if (rep == null)
                return;

            ReportQueryDef query = new ReportQueryDef();
            query.Name = rep.Queries.GetUniqueName("Query");
            rep.Queries.Add(query);

            CreateQueryNode(aeItem, query, query);

            PrepareTreeUpdate(aeItem, query);
        }
        #endregion

        #region [CLIPBOARD ROUTINES]
        #region DELETE
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            DynamicLaneReportDef rd = GetCurrentReport(node);
            if (rd == null)
                return;

            if (node.Tag is ReportQueryDef)
            {
                ReportQueryDef qd = (ReportQueryDef)node.Tag;
                // A query is removed from the collection only when its direct parent node is the
                // report.
                if (node.Parent.Tag is DynamicLaneReportDef)
                {
                    DynamicLaneReportDef rep = (DynamicLaneReportDef)node.Parent.Tag;
                    rep.Queries.RemoveObject(qd);
                }
            }

            if (node.Tag is ReportIndicatorRule)
            {
                ReportIndicatorRule ir = (ReportIndicatorRule)node.Tag;
                rd.IndicatorRules.RemoveObject(ir);
            }

            DeleteOneNode(node);
        }
        #endregion
        #endregion
    }
}
