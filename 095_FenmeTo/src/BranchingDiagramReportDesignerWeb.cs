/*
 * Edits a tree diagram report's list of root queries inside a web report designer, with an
 * explorer tree and a property grid. OnEnterView finds the TreeDiagram presentation control in the
 * report view and reads its XML into the report field. RescanTree builds the tree from that
 * object: a report node, then a group node marked by rootQueriesTag, then one node per query. The
 * menu, paste, add and delete handlers change the RootQueries collection and the tree nodes
 * together. OnExitView, when given a positive result, writes the object back to the control XML
 * and tells the designer about the change.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClassAttribute("EditorHandler")]
    public class BranchingDiagramReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Definition edited in memory; it stays null until OnEnterView finds a matching control,
        /// and it is written back only in OnExitView.
        /// </summary>
        TreeDiagramReportDef report;

        /// <summary>
        /// Stored as the Tag of the group node so that IsRootQueriesNode can tell this node apart
        /// from report and query nodes by comparing string values.
        /// </summary>
        string rootQueriesTag = "RootQueries";
        public BranchingDiagramReportDesignerWeb() { }

        //selecting the TreeDiagram from the Report
        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);

                AlfaViewDef wview = alfaReport.ViewDef;
                // A missing view definition is created here so that there is a view to scan for
                // controls.
                if (wview == null)
                    wview = alfaReport.CreateCustomReportView(ms);

                AlfaControlDefArray tempControlDefs = wview.GetAllControls();
                for (int i = 0; i < tempControlDefs.Count; i++)
                {
                    AlfaControlDef tempControl = tempControlDefs[i];
                    // Only the first control that matches both type and subtype is used, and later
                    // matches are ignored. If nothing matches, this loop does not assign
                    // controlDef.
                    if (tempControl.Type.Equals("Presentation") && tempControl.SubType.Equals("TreeDiagram"))
                    {
                        controlDef = tempControl; //initializes the control
                        break;
                    }
                }
                //reads the XML TreeDiagramReportDef
                if (controlDef != null)
                {
                    report = new TreeDiagramReportDef();
                    report.ReadXml(controlDef.XmlDef);
                    // The report name is copied in so that the root node text set by
                    // SetNodeProperties shows it.
                    report.Name = alfaReport.Name;
                }
            }
            catch (Exception ex)
            {
                // Failures are recorded on the view's error state and are not rethrown.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When the view closes without a positive result, nothing is serialized, so edits made
            // to report are dropped.
            if (!bRes) return;

            try
            {
                if (controlDef != null && report != null)
                {
                    // The whole definition is serialized again and replaces the control's previous
                    // XML.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            base.OnGetExplorerMenu(anObject, aNode, aMenu);
            WebDesignerMenuItem menuItem = null;

            //Add query button for root queries
            if (IsRootQueriesNode(aNode))
            {
                // The command name matches the CmAddNewQuery method below, and the item appears
                // only on the group node.
                menuItem = aMenu.AddItem(SolTr.Translate("Add New Root Query"), "CmAddNewQuery");
                aMenu.AddSeparator();
            }

            aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
            aMenu.AddSeparator();

            // Copy and delete are offered only for nodes whose Tag is a query definition.
            if (aNode.Tag is ReportQueryDef)
            {
                menuItem = aMenu.CreateCopyItem();
                CeCopy(menuItem);
                
                menuItem = aMenu.CreateDeleteItem();
                CeDelete(menuItem);
            }

            // Paste is offered only on the group node, which is the only target PasteReportObject
            // acts on.
            if (IsRootQueriesNode(aNode))
            {
                menuItem = aMenu.CreatePasteItem();
                CePaste(menuItem);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
            try
            {
                // The handler answers by setting ev.Message. Cut and delete on a query node ask
                // for confirmation, while other nodes and other commands set no message.
                switch (aCmd)
                {
                    case "CmPaste":
                        CmPaste(ev);
                        break;
                    case "CmCut":
                    case "CmDelete":
                        AlfaExplNode aNode = SelectedNode;
                        if (aNode == null)
                            return;
                        if (aNode.Tag is ReportQueryDef)
                            ev.Message = SolTr.Translate("Would you like to delete the query?");
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;
                // Errors from earlier scans are cleared. Any exception during the rebuild is added
                // to errors and does not propagate.
                errors.Clear();
                
                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // The whole tree is emptied and a single report node is created with empty text,
                // which SetNodeProperties then replaces with the report name.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;
                
                BuildReportNode(reportRoot, report, aSelObj);
                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
                return;
            }
        }

        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            // Objects of any other type leave the node unchanged. The report node gets no menu and
            // query nodes do.
            if (aSemObj is TreeDiagramReportDef)
            {
                TreeDiagramReportDef tempQuery = (TreeDiagramReportDef)aSemObj;
                aNode.Tag = tempQuery;
                aNode.Text = tempQuery.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = false;
            }
            else if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef tempQuery = (ReportQueryDef)aSemObj;
                aNode.Tag = tempQuery;
                aNode.Text = tempQuery.ToString();
                aNode.Picture = "Query.png";
                aNode.HasMenu = true;
            }
        }

        private void BuildReportNode(AlfaExplNode aNode, TreeDiagramReportDef anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
            
            //root queries           
            AlfaExplNode queriesNode = aNode.CreateNode(SolTr.Translate("Root Queries")) as AlfaExplNode;
            queriesNode.Tag = rootQueriesTag;
            queriesNode.HasMenu = true;

            // Each element is cast to ReportQueryDef, so an element of another type would throw
            // InvalidCastException.
            for (int i = 0; i < anObj.RootQueries.Count; i++)
            {
                ReportQueryDef tempQuery = (ReportQueryDef)anObj.RootQueries[i];
                CreateQueryNode(queriesNode, tempQuery, aSelObj);
            }
        }

        private bool IsRootQueriesNode(AlfaExplNode aNode)
        {
            return (aNode.Tag is string && (string)aNode.Tag == rootQueriesTag);
        }

        /// <summary>
        /// Scans the children from the end and returns the index just after the last query child.
        /// For example, children [query, query, group] give 2, and no query children give 0.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
        {
            int pos = 0;

            if (aParentNode.HasSubNodes)
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                    if (aParentNode.Nodes[i].Tag is ReportQueryDef)
                    {
                        pos = i + 1;
                        break;
                    }

            return pos;
        }

        private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            int pos = GetInsertPosition(aParentNode, anObj);
            // The node is created with the query name, but SetNodeProperties later replaces that
            // text with the query's ToString().
            AlfaExplNode tempNode = aParentNode.CreateInsertNode(pos, anObj.Name) as AlfaExplNode;
            // Reference comparison: the node is selected only if this exact query object was
            // passed as the selection.
            if (anObj == aSelObj)
                SelectNode(tempNode);
            BuildQueryNode(tempNode, anObj, aSelObj);
        }

        private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            // Query nodes have no children, so building one only clears old subnodes and sets its
            // text, picture and menu.
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        private TreeDiagramReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            // Returns null when the node has no ancestor, or itself, that holds a report
            // definition.
            AlfaExplNode reportRoot = GetCurrentTypeNode(aNode, typeof(TreeDiagramReportDef));
            if (reportRoot != null)
                return reportRoot.Tag as TreeDiagramReportDef;
            else
                return null;
        }

        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null)
                return;

            if (aNode == null)
                return;

            // The grid is cleared first so that a node of neither type, such as the group node,
            // shows an empty grid.
            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor obj = null;

            if (aNode.Tag is TreeDiagramReportDef)
            {
                TreeDiagramReportDef tempObj = (TreeDiagramReportDef)aNode.Tag;
                obj = new BranchingDiagramReportDescriptor(dTree.Grid, tempObj);
                dTree.Grid.SelectedObject = obj;
                // The report descriptor raises changes for both members and methods, while the
                // query descriptor below subscribes to member changes only.
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }

            if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef tempObj = (ReportQueryDef)aNode.Tag;
                obj = new ReportQueryDescriptor(dTree.Grid, tempObj);
                dTree.Grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // The changed object is taken from the selected node rather than from the sender.
            AlfaExplNode aNode = SelectedNode;
            if (aNode == null)
                return;

            object obj = aNode.Tag;

            if (obj is IIxviDexInfo)
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

            TreeDiagramReportDef rdef = GetCurrentReport(aNode);

            // Only name-like properties refresh the node. Other property edits change the object
            // without touching the tree text.
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
            {
                PrepareTreeUpdate(aNode, aNode.Tag);
                SetNodeProperties(aNode, aNode.Tag);
            }
        }

        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            // A paste onto any node other than the group node does nothing.
            if (IsRootQueriesNode(aNode))
                PasteInRootQueriesGroup(ev, reader, aNode);
        }

        private void PasteInRootQueriesGroup(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeDiagramReportDef rdef = GetCurrentReport(aNode);
            // The reader is read forward to the first Query element only, so one query is pasted
            // per call. If the stream ends without one, the exception below is thrown.
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Query"))
                {
                    ReportQueryDef qdef = new ReportQueryDef();

                    // A unique name is assigned before ReadXml reads the rest of the element.
                    qdef.Name = rdef.RootQueries.GetUniqueName(qdef.Name);
                    qdef.ReadXml(reader);
                    rdef.RootQueries.Add(qdef);

                    // Passing the new query as the selection object makes its new node selected.
                    CreateQueryNode(aNode, qdef, qdef);
                    PrepareTreeUpdate(aNode, qdef);

                    return;
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        protected void CmAddNewQuery(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode parentNode = SelectedNode;

            // The query is added to the report field itself, and the new node is placed under the
            // selected node, which the menu offers only on the group node.
            NameableObjectArray colQDef = report.RootQueries;
            ReportQueryDef qdef = new ReportQueryDef();
            
            // Builds a name from the base "Query" that does not clash with existing root queries.
            qdef.Name = colQDef.GetUniqueName("Query");
            colQDef.Add(qdef);

            CreateQueryNode(parentNode, qdef, qdef);
            PrepareTreeUpdate(parentNode, qdef);
        }

        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            TreeDiagramReportDef rdef = GetCurrentReport(node);
            // Nothing is deleted when the selected node is not under a report node.
            if (rdef == null)
                return;

            //para borrar una query específica del Arraylist donde está guardada
            if (node.Tag is ReportQueryDef)
            {
                ReportQueryDef tempObj = (ReportQueryDef)node.Tag;
                // The query is removed from the collection before its node is deleted, so the
                // definition and the tree stay in step. For non-query nodes only the node is
                // removed.
                rdef.RootQueries.RemoveObject(tempObj);
            }

            DeleteOneNode(node);
        }
    }
}
