/*
 * Drives a web designer for Gantt report definitions. On entering the view it finds the Gantt
 * diagram control in the report's view and parses its XML into the report field; on a confirmed
 * exit it writes that field back as XML and registers the change. In between, the explorer tree
 * mirrors the report: one root node holds items (with nested items and milestones), the optional
 * connection query, connections and color rules, each node tagged with its object. Selecting a
 * node puts a matching descriptor in the property grid, and menu commands add, paste over and
 * delete objects by changing the report's collections first and then the matching nodes.
 * UpdateReportCalendarStep is separate: it changes the zoom step stored in the data workbench
 * perspective and the live diagram's time unit.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Drawing;
using System.Resources;

using QuanoLix;
using PrideRen;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using PrideRen.Expand;
using ITPlanSolution;


namespace FenmeTo
{
    /// <summary>
    /// Registered as an "EditorHandler". Members used below but not declared here, such as
    /// alfaReport, controlDef, dTree, errors and reportDesigner, come from WebReportDesignerBase.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class CustomGanttReport_DesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Working copy of the Gantt report being edited. OnEnterView loads it, a whole-report
        /// paste replaces it, and OnExitView serializes it back into controlDef.
        /// </summary>
        protected GanttReportDef report;

        public CustomGanttReport_DesignerWeb() : base()
        {
        }

        /// <summary>
        /// Returns true only when the live diagram's time unit was changed and saved. The workbench
        /// perspective is handled first. If the mapped calendar step is None or equals the stored
        /// one, the method returns false before the diagram is touched. Any exception is logged and
        /// yields false.
        /// </summary>
        public bool UpdateReportCalendarStep(AlfaPresentationGanttDiagram po, string calendarUnit)
        {
            try
            {
                IAlfaContext context = po.View.ModelSource.Context;
                AlfaDataWorkbench wb = po.View.GetDataWorkbench();
                if(wb != null)
                {

                    // The perspective keeps the report definition as an XML string. It is parsed
                    // into a new workbench report, changed, and written back as XML.
                    DataWorkbenchGanttReportDef perspective = wb.CurrentPerspective as DataWorkbenchGanttReportDef;

                    GanttDataWorkbenchReportDef ganttReport = new GanttDataWorkbenchReportDef(context, wb, true);
                    // With no stored definition, the new report keeps its constructor values and
                    // is still compared and saved below.
                    if(!string.IsNullOrEmpty(perspective.ReportDef))
                    {
                        ganttReport.Items.Clear();
                        ganttReport.ReadXml(perspective.ReportDef);
                    }

                    // Zoom strings that map to no step give None, which ends the update with
                    // false.
                    TimePeriodicity calendarStep = SolutionCommonUtil.GanttCalendarStepZoomEventStringToCalendarStep(calendarUnit);
                    if(calendarStep == TimePeriodicity.None)
                        return false;

                    // Steps are compared by enum name. An unchanged step returns false without
                    // rewriting the perspective or changing the diagram.
                    if(ganttReport.CalendarStep == calendarStep.ToString())
                        return false;

                    ganttReport.CalendarStep = calendarStep.ToString();
                    // The perspective gets the re-serialized definition, so later reads of
                    // ReportDef see the new step.
                    perspective.ReportDef = XmlSerializableUtils.WriteXml(ganttReport);

                    // Usage is recorded only when serialization produced non-empty XML.
                    if(!string.IsNullOrEmpty(perspective.ReportDef))
                        po.View.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(wb.Def.Reference, wb.Def.Name, po.View.ModelSource.User?.Reference, wb.Cnfg, false, wb.Def.ConfigName, wb.PersistChanges);
                }

                // Reached directly when the view has no workbench. A mapped unit of Day returns
                // false and leaves the diagram as it is.
                AlfaGanttTimeUnit newGanttUnit = SolutionCommonUtil.GanttCalendarStepZoomEventStringToTimeUnit(calendarUnit);
                if(newGanttUnit == AlfaGanttTimeUnit.Day)
                    return false;

                // Units are compared by name; an equal unit means there is nothing to save.
                if(po.GanttDiagram.TimeUnit.ToString() == newGanttUnit.ToString())
                    return false;

                po.GanttDiagram.TimeUnit = newGanttUnit;

                // Runtime settings are saved after the assignment so that the stored settings
                // carry the new unit.
                po.SaveRunTimeSettings();
                return true;
            }
            catch(Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// Runs when the designer view opens. If the report has no view definition, a custom report
        /// view is created. The first control of type Presentation and subtype GanttDiagram becomes
        /// the edited control, and later matches are ignored. Failures go to the view's error state
        /// instead of being thrown.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);

                AlfaViewDef vDef = alfaReport.ViewDef;
                if(vDef == null)
                    vDef = alfaReport.CreateCustomReportView(ms);

                AlfaControlDefArray cDefs = vDef.GetAllControls();

                for(int i = 0; i < cDefs.Count; i++)
                {
                    AlfaControlDef cDef = cDefs[i];

                    if(cDef.Type.Equals("Presentation") && cDef.SubType.Equals("GanttDiagram"))
                    {
                        controlDef = cDef;
                        break;
                    }
                }

                // Without a Gantt diagram control, no report XML is parsed in this call.
                if(controlDef != null)
                {
                    report = new GanttReportDef(Cntx);
                    report.ReadXml(controlDef.XmlDef);
                    // The parsed report takes the owning report's name, whatever name its XML
                    // carried.
                    report.Name = alfaReport.Name;
                }

            }
            catch(Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Saves only on a confirmed exit (bRes true). The working report is serialized into the
        /// control's XmlDef, and the owning report is passed to the report designer as changed.
        /// Errors go to the view's error state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if(!bRes)
                return;

            try
            {
                if(controlDef != null && report != null)
                {
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch(Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the context menu for a tree node. The root offers new items, connections and
        /// color rules, plus a connection query only while none exists. An item node offers a child
        /// item or a milestone. Cut and Delete are left out for the root, so the report itself can
        /// be copied or pasted over but not removed from the tree.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            base.OnGetExplorerMenu(anObject, aNode, aMenu);
            WebDesignerMenuItem item = null;

            if(aNode.Tag is GanttReportDef)
            {
                aMenu.AddItem(SolTr.Translate("Add New Item"), "CmAddNewItem");
                aMenu.AddItem(SolTr.Translate("Add New Connection"), "CmAddNewConnection");
                aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
                // Reads the designer's report field rather than the node's tag. Both refer to the
                // same object after RescanTree or a whole-report paste.
                if(report.ConnectionQuery == null)
                    aMenu.AddItem(SolTr.Translate("Add Connection Query"), "CmAddConnectionQuery");

                aMenu.AddSeparator();
            }
            else if(aNode.Tag is GanttReportItem)
            {
                aMenu.AddItem(SolTr.Translate("Add New Item"), "CmAddNewItem");
                aMenu.AddItem(SolTr.Translate("Add New Milestone"), "CmAddNewMilestone");

                aMenu.AddSeparator();
            }
            
            if(!(aNode.Tag is GanttReportDef))
            {
                item = aMenu.CreateCutItem();
                CeCut(item);
            }

            item = aMenu.CreateCopyItem();
            CeCopy(item);

            item = aMenu.CreatePasteItem();
            CePaste(item);

            if(!(aNode.Tag is GanttReportDef))
            {
                item = aMenu.CreateDeleteItem();
                CeDelete(item);
            }
        }

        #region Node specific

        /// <summary>
        /// Rebuilds the whole tree from the report field. It clears the root's children, creates a
        /// single report node, fills it, then expands and selects it. aSelObj is passed down so
        /// that the node whose object matches it is selected while it is created; the root is
        /// selected after that. Exceptions are kept as messages in errors.
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;
                // Messages from an earlier rescan are dropped, so errors holds only this run's
                // failures.
                errors.Clear();

                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // The node starts with an empty label; SetNodeProperties inside BuildReportNode
                // gives it the report's design string.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;
                BuildReportNode(reportRoot, report, aSelObj);

                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);
            }

            catch(Exception ex)
            {
                errors.Add(ex.Message);
            }
        }

        /// <summary>
        /// Maps a definition object onto its node: the tag, a label from the object's design string
        /// (a color rule uses ToString), an icon name, and an enabled context menu. Checks run from
        /// the report down to color rules and stop at the first match. An object of any other type
        /// leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            GanttReportDef report = aSemObj as GanttReportDef;
            if(report != null)
            {
                aNode.Tag = report;
                aNode.Text = report.ToDesignString();
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
                return;
            }

            GanttReportItem item = aSemObj as GanttReportItem;
            if(item != null)
            {
                aNode.Tag = item;
                aNode.Text = item.ToDesignString();
                aNode.Picture = "RDItem";
                aNode.HasMenu = true;
                return;
            }

            GanttReportConnection conn = aSemObj as GanttReportConnection;
            if(conn != null)
            {
                aNode.Tag = conn;
                aNode.Text = conn.ToDesignString();
                aNode.Picture = "ConnectionQuery.png";
                aNode.HasMenu = true;
                return;
            }

            GanttReportConnectionQuery connQuery = aSemObj as GanttReportConnectionQuery;
            if(connQuery != null)
            {
                aNode.Tag = connQuery;
                aNode.Text = connQuery.ToDesignString();
                aNode.Picture = "Query.png";
                aNode.HasMenu = true;
                return;
            }

            GanttReportMilestone cell = aSemObj as GanttReportMilestone;
            if(cell != null)
            {
                aNode.Tag = cell;
                aNode.Text = cell.ToDesignString();
                aNode.Picture = "RDCell";
                aNode.HasMenu = true;
                return;
            }

            ReportColorRule rule = aSemObj as ReportColorRule;
            if(rule != null)
            {
                aNode.Tag = rule;
                aNode.Text = rule.ToString();
                aNode.Picture = "RDColorRule";
                aNode.HasMenu = true;
                return;
            }
        }

        /// <summary>
        /// Fills a report node by creating items, then the connection query, then connections, then
        /// color rules. The final sibling order comes from the GetInsertPosition overloads, not
        /// from this call order: each connection or rule is placed after the last item or last node
        /// of its own kind.
        /// </summary>
        private void BuildReportNode(AlfaExplNode aNode, GanttReportDef anObj, object aSelObj)
        {
            aNode.ClearNodes();

            SetNodeProperties(aNode, anObj);

            for(int i = 0; i < anObj.Items.Count; i++)
            {
                GanttReportItem item = (GanttReportItem)anObj.Items[i];
                CreateItemNode(aNode, item, aSelObj);
            }

            // Connection query
            if(anObj.ConnectionQuery != null)
                CreateConnectionQueryNode(aNode, anObj.ConnectionQuery, aSelObj);

            for(int i = 0; i < anObj.Connections.Count; i++)
            {
                GanttReportConnection conn = (GanttReportConnection)anObj.Connections[i];
                CreateConnectionNode(aNode, conn, aSelObj);
            }

            for(int i = 0; i < anObj.ColorRules.Count; i++)
            {
                ReportColorRule rule = (ReportColorRule)anObj.ColorRules[i];
                CreateColorRuleNode(aNode, rule, aSelObj);
            }
        }

        /// <summary>
        /// Scans the children backwards for the last item or color rule node and returns the index
        /// after it. With no match, or no children, the rule goes to index 0. Example: children
        /// [Item1, Item2, Conn1] give 2, so the first rule sits between Item2 and Conn1; a second
        /// rule then finds Rule1 at 2 and goes to 3.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportColorRule anObj)
        {
            int insertPos = 0;
            if(aParentNode.HasSubNodes)
            {
                // find last rule node
                for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];

                    if(node.Tag is GanttReportItem || node.Tag is ReportColorRule)
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }

            return insertPos;
        }

        /// <summary>
        /// Items go after the last item child, which keeps a parent's items together at the front;
        /// with none present the position is 0. Under an item node this keeps sub-items ahead of
        /// that item's milestones.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, GanttReportItem anObj)
        {
            int insertPos = 0;
            if(aParentNode.HasSubNodes)
            {
                for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    if(aParentNode.Nodes[i].Tag is GanttReportItem)
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }

            return insertPos;
        }

        /// <summary>
        /// Same backward scan for a connection: it goes after the last item or connection node.
        /// Example: children [Item1, Rule1] give 1, placing the new connection before Rule1.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, GanttReportConnection anObj)
        {
            int insertPos = 0;
            if(aParentNode.HasSubNodes)
            {
                for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];

                    if(node.Tag is GanttReportItem || node.Tag is GanttReportConnection)
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }

            return insertPos;
        }

        /// <summary>
        /// Milestones go after the last sub-item or milestone of the parent item, so they follow
        /// its child items. With neither present, they go to index 0.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, GanttReportMilestone anObj)
        {
            int insertPos = 0;
            if(aParentNode.HasSubNodes)
            {
                for(int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];

                    if(node.Tag is GanttReportItem || node.Tag is GanttReportMilestone)
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }

            return insertPos;
        }


        /// <summary>
        /// Creates the item node at its computed position and selects it when it is aSelObj. It
        /// then fills the node through BuildItemNode, which recurses into nested items and
        /// milestones.
        /// </summary>
        private void CreateItemNode(AlfaExplNode aParentNode, GanttReportItem anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.Name) as AlfaExplNode;
            if(anObj == aSelObj)
                SelectNode(node);

            BuildItemNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Clears and re-tags an existing node before adding its children again. The same call
        /// serves the first build and the in-place rebuild after an item is pasted over.
        /// </summary>
        private void BuildItemNode(AlfaExplNode aNode, GanttReportItem anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);

            for(int i = 0; i < anObj.Items.Count; i++)
            {
                GanttReportItem item = (GanttReportItem)anObj.Items[i];
                CreateItemNode(aNode, item, aSelObj);
            }

            for(int i = 0; i < anObj.Milestones.Count; i++)
            {
                GanttReportMilestone milestone = (GanttReportMilestone)anObj.Milestones[i];
                CreateMilestoneNode(aNode, milestone, aSelObj);
            }
        }

        /// <summary>
        /// The node starts with the fixed label "Connection"; BuildConnectionNode then sets the
        /// design string through SetNodeProperties.
        /// </summary>
        private void CreateConnectionNode(AlfaExplNode aParentNode, GanttReportConnection anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, "Connection") as AlfaExplNode;
            if(anObj == aSelObj)
                SelectNode(node);

            BuildConnectionNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// The query node is added with CreateNode rather than at a computed position, and it never
        /// gets children.
        /// </summary>
        private void CreateConnectionQueryNode(AlfaExplNode aParentNode, GanttReportConnectionQuery anObj, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode("Connection Query") as AlfaExplNode;
            if(anObj == aSelObj)
                SelectNode(node);

            ClearChildNodes(node);
            SetNodeProperties(node, anObj);
        }

        private void BuildConnectionNode(AlfaExplNode aNode, GanttReportConnection anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Follows the connection pattern: fixed initial label, computed position, selection when
        /// it is aSelObj, then properties.
        /// </summary>
        private void CreateMilestoneNode(AlfaExplNode aParentNode, GanttReportMilestone anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, "Milestone") as AlfaExplNode;
            if(anObj == aSelObj)
                SelectNode(node);

            BuildMilestoneNode(node, anObj, aSelObj);
        }

        private void BuildMilestoneNode(AlfaExplNode aNode, GanttReportMilestone anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        private void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.Name) as AlfaExplNode;
            if(anObj == aSelObj)
                SelectNode(node);

            BuildColorRuleNode(node, anObj, aSelObj);
        }

        private void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        private AlfaExplNode GetCurrentReportNode(AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(GanttReportDef));
        }

        /// <summary>
        /// Finds the report owning any node through GetCurrentTypeNode and returns that node's tag,
        /// or null when no report node is found.
        /// </summary>
        private GanttReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            AlfaExplNode node = GetCurrentTypeNode(aNode, typeof(GanttReportDef));
            if(node != null)
                return (GanttReportDef)node.Tag;

            return null;
        }

        /// <summary>
        /// Returns the live Items collection of a report node or an item node; callers add to it or
        /// remove from it directly. For any other tag it returns a new empty array that belongs to
        /// no report.
        /// </summary>
        private NameableObjectArray GetObjectItemsArray(AlfaExplNode aNode)
        {
            if(aNode.Tag is GanttReportDef)
                return (aNode.Tag as GanttReportDef).Items;

            if(aNode.Tag is GanttReportItem)
                return (aNode.Tag as GanttReportItem).Items;

            return new NameableObjectArray();
        }

        /// <summary>
        /// Puts a descriptor for the node's object into the property grid and subscribes
        /// OnNodeChanged to its member changes; color rules also report method changes. The grid is
        /// cleared first, so a tag of none of the listed types leaves it empty. Returns early when
        /// there is no grid or no node.
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if( dTree.Grid == null )
                return;

            if( aNode == null )
                return;

            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor descr = null;

            // Determine object having a node
            object item = aNode.Tag as object;

            GanttReportDef report = item as GanttReportDef;
            if(report != null)
            {
                descr = new GanttReportDescriptor(dTree.Grid, report);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
                return;
            }

            GanttReportItem anItem = item as GanttReportItem;
            if(anItem != null)
            {
                descr = new GanttReportItemDescriptor(dTree.Grid, anItem);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
                return;
            }

            GanttReportConnection conn = item as GanttReportConnection;
            if(conn != null)
            {
                descr = new GanttReportConnectionDescriptor(dTree.Grid, conn);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
                return;
            }

            GanttReportConnectionQuery connQuery = item as GanttReportConnectionQuery;
            if(connQuery != null)
            {
                descr = new GanttReportConnectionQueryDescriptor(dTree.Grid, connQuery);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
                return;
            }

            GanttReportMilestone milestone = item as GanttReportMilestone;
            if(milestone != null)
            {
                descr = new GanttReportMilestoneDescriptor(dTree.Grid, milestone);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
                return;
            }

            ReportColorRule rule = item as ReportColorRule;
            if(rule != null)
            {
                descr = new ReportColorRuleDescriptor(dTree.Grid, rule);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
                descr.OnMethodChangeEvent += OnNodeChanged;
                return;
            }
        }

        /// <summary>
        /// Runs after a property edit in the grid and acts on the currently selected node. An
        /// object that implements IIxviDexInfo gets its TechInfo refreshed.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode node = dTree.SelectedNode;
            if(node == null)
                return;

            object item = node.Tag as object;
            if(item is IIxviDexInfo)
                (item as IIxviDexInfo).TechInfo.ChangeTechInfo();

            GanttReportDef report = GetCurrentReport(node);

            // Only a change to Name or ClassName reapplies the node's properties and so its label;
            // other edits leave the node text as it was.
            if(e.Property.Name == "Name" || e.Property.Name == "ClassName")
                SetNodeProperties(node, node.Tag);
        }

        private void ClearChildNodes(AlfaExplNode aNode)
        {
            if(aNode.HasSubNodes)
                aNode.Nodes.Clear();
        }

        #endregion

        #region Cut/Copy/Paste/Delete

        /// <summary>
        /// Picks the paste handler by the type of the target node's object. A tag of none of these
        /// types ignores the paste.
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            object item = aNode.Tag as object;
            
            // GanttReportDef
            if(item is GanttReportDef)
                PasteInReport(reader, aNode);

            // GanttReportItem
            if(item is GanttReportItem)
                PasteInItem(reader, aNode);

            // GanttReportConnection
            if(item is GanttReportConnection)
                PasteInConnection(reader, aNode);

            // GanttReportConnectionQuery
            if(item is GanttReportConnectionQuery)
                PasteInConnectionQuery(reader, aNode);

            // GanttReportMilestone
            if(item is GanttReportMilestone)
                PasteInMilestone(reader, aNode);

            // ReportColorRule
            if(item is ReportColorRule)
                PasteInColorRule(reader, aNode);
        }

        /// <summary>
        /// Pasting on the root reads forward to the first recognized element and handles only that
        /// one. A whole report replaces the working report and rebuilds the tree under the same
        /// node. An item, connection or color rule is appended with a name made unique within its
        /// collection. A connection query is added if absent, or else replaces the existing one.
        /// XmlReader.Read descends into child elements, so an unrecognized wrapper element is read
        /// into rather than skipped.
        /// </summary>
        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            GanttReportDef anObj = (GanttReportDef)aNode.Tag;

            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
                {
                    if(reader.Name == "GanttReport")
                    {
                        GanttReportDef report = new GanttReportDef();
                        report.ReadXml(reader);
                        // Keeps the current report's name, as OnEnterView does for a loaded
                        // report.
                        report.Name = anObj.Name;

                        // The pasted report is used to rebuild the nodes. The tree's tag and the
                        // designer's report field both point at it.
                        this.report = report;
                        BuildReportNode(aNode, report, report);
                        PrepareTreeUpdate(aNode, report);
                        return;
                    }

                    if(reader.Name == "Item")
                    {
                        GanttReportItem item = new GanttReportItem();
                        item.ReadXml(reader);
                        // Only the name is made unique. The item's nested items and milestones are
                        // kept as pasted.
                        item.Name = anObj.Items.GetUniqueName(item.Name);

                        anObj.Items.Add(item);

                        CreateItemNode(aNode, item, item);
                        return;
                    }

                    if(reader.Name == "Connection")
                    {
                        GanttReportConnection conn = new GanttReportConnection();
                        conn.ReadXml(reader);
                        conn.Name = anObj.Connections.GetUniqueName(conn.Name);

                        anObj.Connections.Add(conn);

                        CreateConnectionNode(aNode, conn, conn);
                        return;
                    }

                    if(reader.Name == "GanttReportConnectionQuery")
                    {
                        if(anObj.ConnectionQuery == null)
                        {
                            GanttReportConnectionQuery connQuery = new GanttReportConnectionQuery();
                            connQuery.ReadXml(reader);
                            anObj.ConnectionQuery = connQuery;

                            CreateConnectionQueryNode(aNode, connQuery, connQuery);
                        }
                        else
                        {
                            // When a query already exists, its node is found among the root's
                            // children and the query is replaced there. If no such node is found,
                            // the paste has no effect.
                            AlfaExplNode nodeNode = aNode.Nodes.Cast<AlfaExplNode>().FirstOrDefault(nd => nd.Tag is GanttReportConnectionQuery);
                            if(nodeNode != null)
                                PasteInConnectionQueryImpl(reader, nodeNode);
                        }
                        return;
                    }

                    if(reader.Name == "ColorRule")
                    {
                        ReportColorRule rl = new ReportColorRule();
                        rl.ReadXml(reader);
                        rl.Name = anObj.ColorRules.GetUniqueName(rl.Name);

                        anObj.ColorRules.Add(rl);

                        CreateColorRuleNode(aNode, rl, rl);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// On an item node, a pasted item replaces the target in place, keeping the target's index
        /// and name, and the same node is rebuilt from the new object. A pasted milestone is
        /// instead added to the target item, with a fresh name built from "Milestone" rather than
        /// the pasted name.
        /// </summary>
        private void PasteInItem(XmlReader reader, AlfaExplNode aNode)
        {
            GanttReportDef report = GetCurrentReport(aNode);
            GanttReportItem item = (GanttReportItem)aNode.Tag;

            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
                {
                    if(reader.Name == "Item")
                    {
                        GanttReportItem itm = new GanttReportItem();
                        itm.ReadXml(reader);
                        itm.Name = item.Name;

                        // The parent node decides the collection: the report's Items for a
                        // top-level item, or the parent item's Items for a nested one. Example:
                        // replacing the second of three items removes index 1 and inserts the new
                        // item at 1, so the order is kept.
                        NameableObjectArray arr = GetObjectItemsArray(aNode.Parent as AlfaExplNode);
                        int position = arr.IndexOfObject(item);
                        arr.RemoveAt(position);
                        arr.Insert(position, itm);

                        BuildItemNode(aNode, itm, itm);
                        PrepareTreeUpdate(aNode, itm);
                        return;
                    }

                    if(reader.Name == "Milestone")
                    {
                        GanttReportMilestone milestone = new GanttReportMilestone();
                        milestone.ReadXml(reader);
                        milestone.Name = item.Milestones.GetUniqueName("Milestone");
                        item.Milestones.Add(milestone);

                        CreateMilestoneNode(aNode, milestone, milestone);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the target connection at the same index in the report's Connections, keeps the
        /// old name, and re-tags the same node.
        /// </summary>
        private void PasteInConnection(XmlReader reader, AlfaExplNode aNode)
        {
            GanttReportDef report = GetCurrentReport(aNode);
            GanttReportConnection conn = (GanttReportConnection)aNode.Tag;

            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
                {
                    if(reader.Name == "Connection")
                    {
                        GanttReportConnection connection = new GanttReportConnection();
                        connection.ReadXml(reader);
                        connection.Name = conn.Name;

                        int position = report.Connections.IndexOfObject(conn);
                        report.Connections.RemoveAt(position);
                        report.Connections.Insert(position, connection);

                        BuildConnectionNode(aNode, connection, connection);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only an element named "GanttReportConnectionQuery" is read as a query here.
        /// </summary>
        private void PasteInConnectionQuery(XmlReader reader, AlfaExplNode aNode)
        {
            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
                {
                    if(reader.Name == "GanttReportConnectionQuery")
                    {
                        PasteInConnectionQueryImpl(reader, aNode);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the query at the reader's current element, sets it as the owning report's
        /// ConnectionQuery in place of the old one, and re-tags the given node.
        /// </summary>
        private void PasteInConnectionQueryImpl(XmlReader reader, AlfaExplNode aNode)
        {
            GanttReportDef report = GetCurrentReport(aNode);

            GanttReportConnectionQuery connection = new GanttReportConnectionQuery();
            connection.ReadXml(reader);
            report.ConnectionQuery = connection;

            SetNodeProperties(aNode, connection);
        }

        /// <summary>
        /// The target node's parent holds the owning item. The pasted milestone takes the old
        /// milestone's index in that item's Milestones and keeps the old name.
        /// </summary>
        private void PasteInMilestone(XmlReader reader, AlfaExplNode aNode)
        {
            GanttReportDef report = GetCurrentReport(aNode);
            GanttReportItem parentItem = (GanttReportItem)aNode.Parent.Tag;
            GanttReportMilestone milestone = (GanttReportMilestone)aNode.Tag;

            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
                {
                    if(reader.Name == "Milestone")
                    {
                        GanttReportMilestone mlstn = new GanttReportMilestone();
                        mlstn.ReadXml(reader);
                        mlstn.Name = milestone.Name;

                        int position = parentItem.Milestones.IndexOfObject(milestone);
                        parentItem.Milestones.RemoveAt(position);
                        parentItem.Milestones.Insert(position, mlstn);

                        BuildMilestoneNode(aNode, mlstn, mlstn);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A pasted color rule replaces the target in place in the report's ColorRules, keeping its
        /// index and name, and the node is re-tagged.
        /// </summary>
        private void PasteInColorRule(XmlReader reader, AlfaExplNode aNode)
        {
            GanttReportDef report = GetCurrentReport(aNode);
            ReportColorRule rule = (ReportColorRule)aNode.Tag;

            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
                {
                    if(reader.Name == "ColorRule")
                    {
                        ReportColorRule rl = new ReportColorRule();
                        rl.ReadXml(reader);
                        rl.Name = rule.Name;

                        int position = report.ColorRules.IndexOfObject(rule);
                        report.ColorRules.RemoveAt(position);
                        report.ColorRules.Insert(position, rl);

                        BuildColorRuleNode(aNode, rl, rl);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected object from its owning collection, then removes its node. Deleting
        /// the connection query clears it from the report.
        /// </summary>
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode node = dTree.SelectedNode;
            if(node == null)
                return;

            GanttReportDef report = GetCurrentReport(node);
            if(report == null)
                return;

            if(node.Tag is GanttReportItem)
            {
                GanttReportItem item = (GanttReportItem)node.Tag;
                // An item is removed from whichever Items collection its parent node exposes, so a
                // nested item leaves its parent item.
                GetObjectItemsArray(node.Parent as AlfaExplNode).RemoveObject(item);
            }
            else if(node.Tag is GanttReportConnection)
            {
                GanttReportConnection conn = (GanttReportConnection)node.Tag;
                report.Connections.RemoveObject(conn);
            }
            else if(node.Tag is GanttReportMilestone)
            {
                // A milestone's owner is the item tagged on the parent node.
                GanttReportMilestone milestone = (GanttReportMilestone)node.Tag;
                ((GanttReportItem)node.Parent.Tag).Milestones.RemoveObject(milestone);
            }
            else if(node.Tag is GanttReportConnectionQuery)
            {
                report.ConnectionQuery = null;
            }
            else if(node.Tag is ReportColorRule)
            {
                ReportColorRule rule = (ReportColorRule)node.Tag;
                report.ColorRules.RemoveObject(rule);
            }

            // The node is removed only after its object has left the definition above.
            DeleteOneNode(node);
        }

        /// <summary>
        /// Disables deletion for the report root. Other nodes take whatever enabled state CeCopy
        /// gives the item.
        /// </summary>
        protected override void CeDelete(WebDesignerMenuItem anItem)
        {
            if(dTree.SelectedNode.Tag is GanttReportDef)
            {
                anItem.Enabled = false;
                return;
            }

            CeCopy(anItem);
        }

        /// <summary>
        /// Adds a child item under the selected node, named uniquely from "Item". At the root it
        /// goes into the report's Items, and below an item into that item's Items.
        /// </summary>
        protected void CmAddNewItem(PresentationEvent ev)
        {
            if(dTree.SelectedNode == null)
                return;

            AlfaExplNode selNode = dTree.SelectedNode;

            NameableObjectArray arr = GetObjectItemsArray(selNode);

            GanttReportItem item = new GanttReportItem();
            item.Name = arr.GetUniqueName("Item");
            arr.Add(item);

            CreateItemNode(selNode, item, item);

            PrepareTreeUpdate(selNode, item);
        }

        /// <summary>
        /// Valid only on an item node, where the menu offers it; the selected node's tag is cast
        /// directly to GanttReportItem.
        /// </summary>
        protected void CmAddNewMilestone(PresentationEvent ev)
        {
            if(dTree.SelectedNode == null)
                return;

            AlfaExplNode selNode = dTree.SelectedNode;

            GanttReportItem item = (GanttReportItem)selNode.Tag;

            GanttReportMilestone milestone = new GanttReportMilestone();
            milestone.Name = item.Milestones.GetUniqueName("Milestone");
            item.Milestones.Add(milestone);

            CreateMilestoneNode(selNode, milestone, milestone);

            PrepareTreeUpdate(selNode, milestone);
        }

        /// <summary>
        /// The connection is stored on the report that owns the selected node, while its tree node
        /// is created under the selected node itself. The menu offers this command only on the
        /// root, where the two are the same.
        /// </summary>
        protected void CmAddNewConnection(PresentationEvent ev)
        {
            if(dTree.SelectedNode == null)
                return;

            AlfaExplNode selNode = dTree.SelectedNode;

            GanttReportDef report = GetCurrentReport(selNode);
            if(report == null)
                return;

            GanttReportConnection conn = new GanttReportConnection();
            conn.Name = report.Connections.GetUniqueName("Connection");
            report.Connections.Add(conn);

            CreateConnectionNode(selNode, conn, conn);

            PrepareTreeUpdate(selNode, conn);
        }

        /// <summary>
        /// Returns without change if a query already exists; the menu also leaves out this entry
        /// once a query exists.
        /// </summary>
        protected void CmAddConnectionQuery(PresentationEvent ev)
        {
            if(dTree.SelectedNode == null)
                return;

            AlfaExplNode selNode = dTree.SelectedNode;

            GanttReportDef report = GetCurrentReport(selNode);
            if(report == null)
                return;

            if(report.ConnectionQuery != null)
                return;

            GanttReportConnectionQuery conn = new GanttReportConnectionQuery();
            report.ConnectionQuery = conn;

            CreateConnectionQueryNode(selNode, conn, conn);

            PrepareTreeUpdate(selNode, conn);
        }

        /// <summary>
        /// Expects the selected node to be the report root, as the menu arranges. The tag is cast
        /// directly, and only a null tag is screened out. New rules are named uniquely from "Color
        /// Rule".
        /// </summary>
        protected void CmAddNewColorRule(PresentationEvent ev)
        {
            if(dTree.SelectedNode == null)
                return;

            AlfaExplNode selNode = dTree.SelectedNode;

            GanttReportDef report = (GanttReportDef)selNode.Tag;
            if(report == null)
                return;

            ReportColorRule rule = new ReportColorRule();
            rule.Name = report.ColorRules.GetUniqueName("Color Rule");
            report.ColorRules.Add(rule);

            CreateColorRuleNode(selNode, rule, rule);

            PrepareTreeUpdate(selNode, rule);
        }

        #endregion
    }
}
