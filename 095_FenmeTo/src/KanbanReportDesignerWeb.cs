/*
 * Lets a user edit a Kanban-style presentation report as an explorer tree with a property grid
 * beside it, inside a web report designer. When the view opens, the class finds the first
 * "Presentation"/"AffinityMatrix" control, reads its XML into a KanbanReportDef, and loads
 * indicator and evaluation type names from the database. RescanTree mirrors that definition as
 * nodes: the report root, class entries, three query groups, and color, connection and indicator
 * rules. Menu commands, paste handlers and property-grid edits change the model and the matching
 * nodes together. When the view closes with a positive result, the definition is written back to
 * the control's XML.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System;
using System.Collections;
using System.Drawing;
using System.Xml;

namespace FenmeTo
{
    /// <summary>
    /// Designer handler for the Kanban report. The report field is the model that the tree shows
    /// and OnExitView saves. Each explorer node points at its model object through Tag, and every
    /// command reads that Tag to decide what to change.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class KanbanReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Definition being edited. It is built in OnEnterView and replaced when a whole report is
        /// pasted, so OnExitView serializes whichever object is current at that moment.
        /// </summary>
        protected KanbanReportDef report;
        /// <summary>
        /// Maps each indicator type's reference to "Evaluation/Indicator", so evaluation "Risk"
        /// with indicator "Level" gives "Risk/Level". It is filled in CreateIndicatorHash.
        /// </summary>
        private Hashtable indTypeHash = new Hashtable();
        /// <summary>
        /// Maps each evaluation type name to an AlfaStrArray of its indicator type names. It is
        /// passed to the indicator rule descriptor so the grid can offer those names.
        /// </summary>
        private Hashtable evTypeHash = new Hashtable();

        public KanbanReportDesignerWeb()
        {
        }

        /// <summary>
        /// Entry point when the editor view opens. It prepares the base, loads the indicator
        /// lookups, picks the report control and parses its XML. Any exception is stored on the
        /// view's ErrorState instead of being thrown to the caller.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Runs before the steps below, which read the base fields ms and alfaReport.
                InitBase(aView);

                // Filled here, before any tree node exists, because SetPropertyGridObject hands
                // evTypeHash to indicator rule descriptors.
                CreateIndicatorHash();

                // Reports without a stored view definition get a custom report view created from
                // ms, so the control search below always has a definition to scan.
                QuanoLix.AlfaViewDef aViewDef = alfaReport.ViewDef ?? alfaReport.CreateCustomReportView(ms);

                AlfaControlDefArray controlDefs = aViewDef.GetAllControls();
                // Only the first control whose Type is "Presentation" and whose SubType is
                // "AffinityMatrix" is edited. The loop stops there, and later matches are ignored.
                for (int i = 0; i < controlDefs.Count; i++)
                {
                    AlfaControlDef defTemp = controlDefs[i];
                    if (defTemp.Type.Equals("Presentation") && defTemp.SubType.Equals("AffinityMatrix"))
                    {
                        controlDef = defTemp;
                        break;
                    }
                }

                // If no control matched, controlDef keeps whatever value it already had. When that
                // is null, no report is built and the tree has nothing to show.
                if (controlDef != null)
                {
                    // Report name and render type come from the host report and control, not from
                    // the XML. RenderType starts as the control's SubType, so saving without
                    // changes writes the same SubType back.
                    report = new KanbanReportDef(Cntx.ModelSource);
                    report.ReadXml(controlDef.XmlDef);
                    report.Name = alfaReport.Name;
                    report.RenderType = controlDef.SubType;

                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Writes the edited definition back into the control, but only when bRes is true. Any
        /// other result leaves the stored XML untouched.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                // Both must exist, which means OnEnterView found a matching control and parsed it.
                if (controlDef != null && report != null)
                {
                    // Serializes the current report object, which may be a replacement created by
                    // PasteInReport. SubType then follows RenderType, and SetChanges hands the
                    // modified report to the designer.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    controlDef.SubType = report.RenderType;
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the context menu for a tree node from the base items plus type-specific commands.
        /// The command strings name the Cm* methods of this class.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem cmItem = null;

            if (aNode.Tag is KanbanReportDef)
            {
                // Class entries are offered only for non-Simple reports, the same condition
                // BuildReportNode uses to decide whether entry nodes are shown.
                if ((aNode.Tag as KanbanReportDef).Type != KanbanReportDef.ReportType.Simple)
                {
                    aMenu.AddItem(SolTr.Translate("Add New Class Entry"), "CmAddNewClassEntry");
                }
                aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
                aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
                aMenu.AddItem(SolTr.Translate("Add New Connection Rule"), "CmAddNewConnectionRule");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
            {
                aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
                aMenu.AddSeparator();
            }

            aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
            aMenu.AddSeparator();

            // The report root and the Rows/Columns/Cells groups form the fixed frame of the tree,
            // so Cut and Delete are not offered for them. Copy and Paste are offered for every
            // node.
            if (!(aNode.Tag is KanbanReportDef) && !(aNode.Tag is CustomMatrixReportDef.SqlGroup))
            {
                cmItem = aMenu.CreateCutItem();
                // The Ce* handlers decide the state of each item. CeDelete is overridden below.
                CeCut(cmItem);
            }

            cmItem = aMenu.CreateCopyItem();
            CeCopy(cmItem);
            cmItem = aMenu.CreatePasteItem();
            CePaste(cmItem);

            if (!(aNode.Tag is KanbanReportDef) && !(aNode.Tag is CustomMatrixReportDef.SqlGroup))
            {
                cmItem = aMenu.CreateDeleteItem();
                CeDelete(cmItem);
            }
        }

        /// <summary>
        /// Runs one joined query over IndicatorType and EvaluationType and fills both lookup tables
        /// from each result row. Repeated calls overwrite existing keys in indTypeHash, and Adjoin
        /// is applied to the existing arrays in evTypeHash.
        /// </summary>
        protected void CreateIndicatorHash()
        {
            AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
            // Joins each indicator type to its evaluation type through the REFSTR column, so each
            // row carries both names.
            sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = "
                        + "EvaluationType.REFSTR";
            AlfaDataSet ds = this.ms.GetDataSet(sql);

            int evColNdx = ds.GetColIndex("EvaluationType.Name");
            int indColNdx = ds.GetColIndex("IndicatorType.Name");
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference aRef = ds[i].Reference;
                // Column indexes are looked up by name once, before the loop, and then reused for
                // every row.
                string evTypeName = ds[i].GetString(evColNdx, false);
                string indTypeName = ds[i].GetString(indColNdx, false);
                string fullName = evTypeName + "/" + indTypeName;
                this.indTypeHash[aRef] = fullName;

                // Groups indicator names by evaluation name. The first row for an evaluation
                // creates its array, and later rows add to the same array.
                AlfaStrArray aStrArr = (AlfaStrArray)evTypeHash[evTypeName];
                if (aStrArr == null)
                {
                    aStrArr = new AlfaStrArray();
                    evTypeHash[evTypeName] = aStrArr;
                }
                aStrArr.Adjoin(indTypeName);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the report field, then expands and selects the root. Any
        /// exception is recorded as a message in errors instead of being thrown.
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;
                errors.Clear();

                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

                // The root has exactly one child, the report node. Its Tag is set here and again
                // by SetNodeProperties inside BuildReportNode.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;

                BuildReportNode(reportRoot, report, aSelObj);

                reportRoot.IsExpanded = true;
                // Runs after BuildReportNode, which may already have called SelectNode for the
                // node that matches aSelObj.
                SelectNode(reportRoot);
            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
        }

        /// <summary>
        /// Sets a node's Tag, caption, picture and menu flag according to the model object's
        /// runtime type. Tag is what every other method reads to find the object behind a node. An
        /// object of any type not listed leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is KanbanReportDef)
            {
                KanbanReportDef aRep = (KanbanReportDef)aSemObj;
                aNode.Tag = aRep;
                aNode.Text = aRep.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }
            else if (aSemObj is KanbanReportDef.ClassEntry)
            {
                KanbanReportDef.ClassEntry classEntry = aSemObj as KanbanReportDef.ClassEntry;
                aNode.Tag = classEntry;
                // Class entries show ClassNameDesign, so OnNodeChanged refreshes this caption when
                // ClassName changes.
                aNode.Text = classEntry.ClassNameDesign;
                aNode.Picture = "RDCell";
                aNode.HasMenu = true;
            }
            else if (aSemObj is CustomMatrixReportDef.SqlGroup)
            {
                CustomMatrixReportDef.SqlGroup sqlGroupDef = (CustomMatrixReportDef.SqlGroup)aSemObj;
                aNode.Tag = sqlGroupDef;
                aNode.Text = sqlGroupDef.Name;
                aNode.Picture = "RDItem";
                aNode.HasMenu = true;
            }
            else if (aSemObj is ReportColorRule)
            {
                ReportColorRule colorRule = (ReportColorRule)aSemObj;
                aNode.Tag = colorRule;
                aNode.Text = colorRule.ToString();
                aNode.Picture = "RDColorRule";
                aNode.HasMenu = true;
            }
            else if (aSemObj is ReportIndicatorRule)
            {
                ReportIndicatorRule rule = (ReportIndicatorRule)aSemObj;
                aNode.Tag = rule;
                aNode.Text = rule.ToString();
                aNode.Picture = "RDIndicatorRule";
                aNode.HasMenu = true;
            }
            else if (aSemObj is ReportSizeRule)
            {
                ReportSizeRule rule = (ReportSizeRule)aSemObj;
                aNode.Tag = rule;
                aNode.Text = rule.ToString();
                aNode.Picture = "SizeRule";
                aNode.HasMenu = true;
            }
            else if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef queryDef = (ReportQueryDef)aSemObj;
                aNode.Tag = queryDef;
                aNode.Text = queryDef.ToString();
                aNode.Picture = "Query.png";
                aNode.HasMenu = true;
            }
            else if (aSemObj is ReportConnectionRule)
            {
                ReportConnectionRule rule = (ReportConnectionRule)aSemObj;
                aNode.Tag = rule;
                aNode.Text = rule.ToString();
                aNode.Picture = "ConnectionQuery.png";
                aNode.HasMenu = true;
            }
        }

        /// <summary>
        /// Clears and refills a report node in a fixed order: class entries (non-Simple only), the
        /// Rows, Columns and Cells groups, then color, connection and indicator rules. The
        /// GetInsertPosition overloads depend on this order.
        /// </summary>
        private void BuildReportNode(AlfaExplNode aNode, KanbanReportDef anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            if (anObj.Type != KanbanReportDef.ReportType.Simple)
            {
                foreach (KanbanReportDef.ClassEntry classEntry in anObj.Entries)
                {
                    CreateClassEntryNode(aNode, classEntry, aSelObj);
                }
            }

            // The groups are new wrapper objects on every build, built around the report's query
            // lists. Because of that, aSelObj can never equal one of them, so a group node is
            // never selected from here.
            CustomMatrixReportDef.SqlGroup sqlGroup = null;
            sqlGroup = new CustomMatrixReportDef.SqlGroup("Rows", SolTr.Translate("Rows"), anObj.RowQueries);
            CreateSqlGroupNode(aNode, sqlGroup, aSelObj);
            sqlGroup = new CustomMatrixReportDef.SqlGroup("Columns", SolTr.Translate("Columns"), anObj.ColumnQueries);
            CreateSqlGroupNode(aNode, sqlGroup, aSelObj);
            sqlGroup = new CustomMatrixReportDef.SqlGroup("Cells", SolTr.Translate("Cells"), anObj.CellQueries);
            CreateSqlGroupNode(aNode, sqlGroup, aSelObj);

            for (int i = 0; i < anObj.ColorRules.Count; i++)
            {
                ReportColorRule rule = (ReportColorRule)anObj.ColorRules[i];
                CreateColorRuleNode(aNode, rule, aSelObj);
            }

            for (int i = 0; i < anObj.ConnectionRules.Count; i++)
            {
                ReportConnectionRule rule = (ReportConnectionRule)anObj.ConnectionRules[i];
                CreateConnectionRuleNode(aNode, rule, aSelObj);
            }

            for (int i = 0; i < anObj.IndicatorRules.Count; i++)
            {
                ReportIndicatorRule rule = (ReportIndicatorRule)anObj.IndicatorRules[i];
                CreateIndicatorRuleNode(aNode, rule, aSelObj);
            }
        }

        /// <summary>
        /// Returns the child index just after the last class entry node, or 0 if there is none.
        /// With children [Entry, Entry, Rows, Columns, Cells], a new entry goes to index 2, ahead
        /// of the groups.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, KanbanReportDef.ClassEntry anObj)
        {
            int nInsertPosition = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode aNode = aParentNode.Nodes[i];
                    if (aNode.Tag is KanbanReportDef.ClassEntry)
                    {
                        nInsertPosition = i + 1;
                        break;
                    }
                }
            }

            return nInsertPosition;
        }
        /// <summary>
        /// Returns the index after the last group or color rule node, counting from the end. With
        /// children [Rows, Columns, Cells, Color1, Conn1], Color1 is at index 3, so the new color
        /// rule goes to 4, before the connection rules.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportColorRule anObj)
        {
            int nInsertPosition = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode aNode = aParentNode.Nodes[i];
                    if (aNode.Tag is CustomMatrixReportDef.SqlGroup || aNode.Tag is ReportColorRule)
                    {
                        nInsertPosition = i + 1;
                        break;
                    }
                }
            }

            return nInsertPosition;
        }

        /// <summary>
        /// Same search as for color rules, but connection rules also count as anchors. A new
        /// connection rule therefore goes after existing connection rules and before indicator
        /// rules.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportConnectionRule anObj)
        {
            int nInsertPosition = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode aNode = aParentNode.Nodes[i];
                    if (aNode.Tag is CustomMatrixReportDef.SqlGroup || aNode.Tag is ReportColorRule || aNode.Tag is ReportConnectionRule)
                    {
                        nInsertPosition = i + 1;
                        break;
                    }
                }
            }

            return nInsertPosition;
        }

        /// <summary>
        /// Every group and rule kind counts as an anchor here, so a new indicator rule goes after
        /// the last of them. An empty parent gives 0.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj)
        {
            int nInsertPosition = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode aNode = aParentNode.Nodes[i];
                    if (aNode.Tag is CustomMatrixReportDef.SqlGroup || aNode.Tag is ReportColorRule || aNode.Tag is ReportIndicatorRule || aNode.Tag is ReportConnectionRule)
                    {
                        nInsertPosition = i + 1;
                        break;
                    }
                }
            }

            return nInsertPosition;
        }
        /// <summary>
        /// Used on group nodes, where the only children are queries. The result is the count
        /// position after the last query, or 0 for an empty group.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
        {
            int nInsertPosition = 0;

            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode aNode = aParentNode.Nodes[i];
                    if (aNode.Tag is ReportQueryDef)
                    {
                        nInsertPosition = i + 1;
                        break;
                    }
                }
            }
            return nInsertPosition;
        }

        /// <summary>
        /// Group nodes are appended with CreateNode rather than inserted by position, so they
        /// follow any class entry nodes already added by BuildReportNode.
        /// </summary>
        private void CreateSqlGroupNode(AlfaExplNode aParentNode, CustomMatrixReportDef.SqlGroup anObj, object aSelObj)
        {
            AlfaExplNode aNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(aNode);

            BuildSqlGroupNode(aNode, anObj, aSelObj);
        }

        /// <summary>
        /// Builds one child node for each query in the group. Each insert lands after the previous
        /// query, so the list order is kept.
        /// </summary>
        private void BuildSqlGroupNode(AlfaExplNode aNode, CustomMatrixReportDef.SqlGroup anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Queries.Count; i++)
            {
                ReportQueryDef qdef = (ReportQueryDef)anObj.Queries[i];
                CreateQueryNode(aNode, qdef, aSelObj);
            }
        }

        private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            int nInsertPosition = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode aNode = aParentNode.CreateInsertNode(nInsertPosition, anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(aNode);

            BuildQueryNode(aNode, anObj, aSelObj);
        }

        /// <summary>
        /// Query nodes have no children. Clearing and resetting the properties refreshes the
        /// caption and Tag after a paste replaces the query.
        /// </summary>
        private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Unlike the other Create* methods, this one marks the match by assigning SelectedNode
        /// directly rather than calling SelectNode.
        /// </summary>
        private void CreateClassEntryNode(AlfaExplNode aParentNode, KanbanReportDef.ClassEntry anObj, object aSelObj)
        {
            int nInsertPosition = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode aNode = aParentNode.CreateInsertNode(nInsertPosition, anObj.ClassNameDesign) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectedNode = aNode;

            BuildClassEntryNode(aNode, anObj, aSelObj);
        }

        /// <summary>
        /// Rebinds an existing class entry node to anObj. PasteInClassEntry uses this after
        /// swapping the entry in the model.
        /// </summary>
        private void BuildClassEntryNode(AlfaExplNode aNode, KanbanReportDef.ClassEntry anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }
        /// <summary>
        /// Connection rule nodes go after any existing groups, color rules and connection rules. A
        /// matching aSelObj selects the new node.
        /// </summary>
        private void CreateConnectionRuleNode(AlfaExplNode aParentNode, ReportConnectionRule anObj, object aSelObj)
        {
            int nInsertPosition = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode aNode = aParentNode.CreateInsertNode(nInsertPosition, anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(aNode);

            BuildConnectionRuleNode(aNode, anObj, aSelObj);
        }

        /// <summary>
        /// Rebinds the node to anObj. PasteInConnectionRule uses this after swapping the rule in
        /// the model.
        /// </summary>
        private void BuildConnectionRuleNode(AlfaExplNode aNode, ReportConnectionRule anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Color rule nodes go after any existing groups and color rules, so they stay ahead of
        /// connection and indicator rules.
        /// </summary>
        private void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, object aSelObj)
        {
            int nInsertPosition = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode aNode = aParentNode.CreateInsertNode(nInsertPosition, anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(aNode);

            BuildColorRuleNode(aNode, anObj, aSelObj);
        }

        /// <summary>
        /// Rebinds the node to anObj. PasteInColorRule uses this after swapping the rule in the
        /// model.
        /// </summary>
        private void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Indicator rule nodes go after every existing group and rule node, so they close the
        /// report's child list.
        /// </summary>
        private void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
        {
            int nInsertPosition = GetInsertPosition(aParentNode, anObj);

            AlfaExplNode aNode = aParentNode.CreateInsertNode(nInsertPosition, anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(aNode);

            BuildIndicatorRuleNode(aNode, anObj, aSelObj);
        }

        /// <summary>
        /// Rebinds the node to anObj. PasteInIndicatorRule uses this after swapping the rule in the
        /// model.
        /// </summary>
        private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
        {
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Finds the report that owns aNode by asking GetCurrentTypeNode for the node whose type is
        /// KanbanReportDef. Returns null when no such node is found, and callers such as CmDelete
        /// then stop.
        /// </summary>
        private KanbanReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            AlfaExplNode aRepNode = GetCurrentTypeNode(aNode, typeof(KanbanReportDef));
            if (aRepNode != null)
                return (KanbanReportDef)aRepNode.Tag;
            else
                return null;
        }

        /// <summary>
        /// Shows an editable descriptor for the selected node's object in the grid and hooks its
        /// change events to OnNodeChanged. The grid is cleared first, so a node whose Tag has no
        /// descriptor leaves the grid empty.
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (this.dTree.Grid == null)
                return;

            if (aNode == null)
                return;

            this.dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor aDescr = null;
            if (aNode.Tag is KanbanReportDef)
            {
                KanbanReportDef aObj = (KanbanReportDef)aNode.Tag;
                aDescr = new KanbanReportDescriptor(dTree.Grid, aObj);
                dTree.Grid.SelectedObject = aDescr;
                aDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                aDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is KanbanReportDef.ClassEntry)
            {
                KanbanReportDef.ClassEntry aObj = (KanbanReportDef.ClassEntry)aNode.Tag;
                aDescr = new KanbanReportClassEntryDescriptor(dTree.Grid, aObj);
                dTree.Grid.SelectedObject = aDescr;
                aDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                aDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ReportColorRule)
            {
                ReportColorRule aObj = (ReportColorRule)aNode.Tag;
                aDescr = new ReportColorRuleDescriptor(dTree.Grid, aObj);
                dTree.Grid.SelectedObject = aDescr;
                aDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                aDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ReportConnectionRule)
            {
                ReportConnectionRule aObj = (ReportConnectionRule)aNode.Tag;
                aDescr = new ReportConnectionRuleDescriptor(dTree.Grid, aObj);
                dTree.Grid.SelectedObject = aDescr;
                aDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                aDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ReportIndicatorRule)
            {
                ReportIndicatorRule aObj = (ReportIndicatorRule)aNode.Tag;
                // Gets evTypeHash, so it needs CreateIndicatorHash to have run in OnEnterView.
                aDescr = new ReportIndicatorRuleDescriptor(dTree.Grid, aObj, evTypeHash);
                dTree.Grid.SelectedObject = aDescr;
                // Indicator rules and queries subscribe only to member changes. Report, class
                // entry, color rule and connection rule descriptors also subscribe to method
                // changes.
                aDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef aObj = (ReportQueryDef)aNode.Tag;
                aDescr = new ReportQueryBaseDescriptor(dTree.Grid, aObj);
                dTree.Grid.SelectedObject = aDescr;
                aDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        /// <summary>
        /// Handles grid edits on the selected node. It first records the technical change, then
        /// rebuilds or relabels nodes, depending on which property changed.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode aNode = dTree.SelectedNode;
            if (aNode == null)
                return;

            object aObj = aNode.Tag;
            // Objects that carry technical info are flagged as changed on every edit, whatever the
            // property.
            if (aObj is IIxviDexInfo)
                ((IIxviDexInfo)aObj).TechInfo.ChangeTechInfo();
            KanbanReportDef anObj = GetCurrentReport(aNode);
            // Changing the report Type adds or removes the class entry nodes, so the report's
            // subtree is rebuilt, passing the base SelectedNode with the report as the object to
            // select.
            if (e.Property.Name == "Type" && e.NewValue is KanbanReportDef.ReportType)
            {
                this.BuildReportNode(SelectedNode, anObj, anObj);
                this.PrepareTreeUpdate(aNode, anObj);
            }
            else if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
            {
                PrepareTreeUpdate(aNode, aNode.Tag);
                SetNodeProperties(aNode, aNode.Tag);
            }
        }

        /// <summary>
        /// Guarded so that nodes without children are left alone.
        /// </summary>
        private void ClearChildNodes(AlfaExplNode aNode)
        {
            if (aNode.HasSubNodes)
            {
                aNode.Nodes.Clear();
            }
        }

        /// <summary>
        /// Disables Delete for nodes tagged with MatrixDiagramReportDef. For every other node, the
        /// Delete item takes whatever state CeCopy gives it.
        /// </summary>
        protected override void CeDelete(WebDesignerMenuItem anItem)
        {
            if (dTree.SelectedNode.Tag is MatrixDiagramReportDef)
            {
                anItem.Enabled = false;
            }
            else
            {
                CeCopy(anItem);
            }
        }

        /// <summary>
        /// The menu offers this command only on report nodes, so the cast from Tag is expected to
        /// succeed. The entry is appended to the model first, then a node is inserted and selected.
        /// </summary>
        protected void CmAddNewClassEntry(PresentationEvent ev)
        {
            if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
            {
                return;
            }
            AlfaExplNode selNode = dTree.SelectedNode;
            KanbanReportDef report = (KanbanReportDef)dTree.SelectedNode.Tag;
            if (report == null)
            {
                return;
            }

            // Class entries get no generated name. Their caption comes from ClassNameDesign.
            KanbanReportDef.ClassEntry classEntry = new KanbanReportDef.ClassEntry();

            report.Entries.Add(classEntry);

            CreateClassEntryNode(selNode, classEntry, classEntry);

            PrepareTreeUpdate(selNode, classEntry);
        }

        protected void CmAddNewColorRule(PresentationEvent ev)
        {
            if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
            {
                return;
            }
            AlfaExplNode selNode = dTree.SelectedNode;
            KanbanReportDef report = (KanbanReportDef)dTree.SelectedNode.Tag;
            if (report == null)
            {
                return;
            }

            ReportColorRule rule = new ReportColorRule();
            // The name is made unique within the report's color rules before the rule is added, so
            // the name check does not see the rule itself.
            rule.Name = report.ColorRules.GetUniqueName("Color Rule");
            report.ColorRules.Add(rule);

            // Passing the new rule as aSelObj makes the new node the selected one.
            CreateColorRuleNode(selNode, rule, rule);

            PrepareTreeUpdate(selNode, rule);
        }

        protected void CmAddNewConnectionRule(PresentationEvent ev)
        {
            if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
            {
                return;
            }
            AlfaExplNode selNode = dTree.SelectedNode;
            KanbanReportDef report = (KanbanReportDef)dTree.SelectedNode.Tag;
            if (report == null)
            {
                return;
            }

            ReportConnectionRule rule = new ReportConnectionRule();
            // Same sequence as for color rules: a unique name, adding to the model, then inserting
            // and selecting the node.
            rule.Name = report.ConnectionRules.GetUniqueName("Connection Rule");
            report.ConnectionRules.Add(rule);

            CreateConnectionRuleNode(selNode, rule, rule);

            PrepareTreeUpdate(selNode, rule);
        }

        protected void CmAddNewIndicatorRule(PresentationEvent ev)
        {
            if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
            {
                return;
            }
            AlfaExplNode selNode = dTree.SelectedNode;
            KanbanReportDef report = (KanbanReportDef)dTree.SelectedNode.Tag;
            if (report == null)
            {
                return;
            }

            ReportIndicatorRule rule = new ReportIndicatorRule();
            // Same sequence, which places the new node after every existing group and rule node.
            rule.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");
            report.IndicatorRules.Add(rule);

            CreateIndicatorRuleNode(selNode, rule, rule);

            PrepareTreeUpdate(selNode, rule);
        }

        /// <summary>
        /// Offered only on group nodes, whose Tag is a SqlGroup. The new query gets a name that is
        /// unique within that group and is appended both to the model and to the tree.
        /// </summary>
        protected void CmAddNewQuery(PresentationEvent ev)
        {
            if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
            {
                return;
            }
            AlfaExplNode selNode = dTree.SelectedNode;
            CustomMatrixReportDef.SqlGroup sqlGroup = dTree.SelectedNode.Tag as CustomMatrixReportDef.SqlGroup;

            ReportQueryDef queryDef = new ReportQueryDef();
            queryDef.Name = sqlGroup.Queries.GetUniqueName("Query");
            sqlGroup.Queries.Add(queryDef);

            CreateQueryNode(selNode, queryDef, queryDef);

            PrepareTreeUpdate(selNode, queryDef);
        }

        /// <summary>
        /// Routes a clipboard paste to the handler for the target node's Tag type. Each handler
        /// reads the XML until its first recognized element, applies it, and returns. If nothing
        /// matches, the model is left unchanged.
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            if (aNode.Tag is KanbanReportDef)
                PasteInReport(reader, aNode);
            if (aNode.Tag is KanbanReportDef.ClassEntry)
                PasteInClassEntry(reader, aNode);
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
        /// On a report node, a pasted "MatrixReportDef" element replaces the whole report. A pasted
        /// ClassEntry, ColorRule, ConnectionRule or IndicatorRule element is appended to the
        /// current report instead. Only the first recognized element is used.
        /// </summary>
        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            KanbanReportDef curRep = (KanbanReportDef)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "MatrixReportDef")
                    {
                        KanbanReportDef aReport = new KanbanReportDef(Cntx.ModelSource);
                        aReport.ReadXml(reader);
                        // The replacement keeps the current report's name. It is assigned to the
                        // report field so that OnExitView saves it, and the existing node is
                        // rebuilt around it.
                        aReport.Name = curRep.Name;
                        report = aReport;
                        BuildReportNode(aNode, aReport, aReport);
                        PrepareTreeUpdate(aNode, aReport);
                        return;
                    }
                    else if (reader.Name == "ClassEntry")
                    {
                        KanbanReportDef.ClassEntry cEntry = new KanbanReportDef.ClassEntry();
                        // Pasted class entries are appended without renaming, because entries have
                        // no generated names.
                        cEntry.ReadXml(reader);
                        curRep.Entries.Add(cEntry);
                        CreateClassEntryNode(aNode, cEntry, cEntry);
                        return;
                    }
                    else if (reader.Name == "ColorRule")
                    {
                        ReportColorRule cRule = new ReportColorRule();
                        cRule.ReadXml(reader);
                        // A pasted rule's name is made unique among the existing rules of its kind
                        // before the rule is added.
                        cRule.Name = curRep.ColorRules.GetUniqueName(cRule.Name);
                        curRep.ColorRules.Add(cRule);
                        CreateColorRuleNode(aNode, cRule, cRule);
                        return;
                    }
                    else if (reader.Name == "ConnectionRule")
                    {
                        ReportConnectionRule conRule = new ReportConnectionRule();
                        conRule.ReadXml(reader);
                        conRule.Name = curRep.ConnectionRules.GetUniqueName(conRule.Name);
                        curRep.ConnectionRules.Add(conRule);
                        CreateConnectionRuleNode(aNode, conRule, conRule);
                        return;
                    }
                    else if (reader.Name == "IndicatorRule")
                    {
                        ReportIndicatorRule iRule = new ReportIndicatorRule();
                        iRule.ReadXml(reader);
                        iRule.Name = curRep.IndicatorRules.GetUniqueName(iRule.Name);
                        curRep.IndicatorRules.Add(iRule);
                        CreateIndicatorRuleNode(aNode, iRule, iRule);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the first pasted "Query" element to the target group, with a name made unique
        /// within that group.
        /// </summary>
        private void PasteInQueriesGroup(XmlReader reader, AlfaExplNode aNode)
        {
            KanbanReportDef curRep = GetCurrentReport(aNode);
            CustomMatrixReportDef.SqlGroup sqlGroup = (CustomMatrixReportDef.SqlGroup)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Query"))
                {
                    ReportQueryDef queryDef = new ReportQueryDef();
                    queryDef.ReadXml(reader);
                    queryDef.Name = sqlGroup.Queries.GetUniqueName(queryDef.Name);
                    sqlGroup.Queries.Add(queryDef);
                    CreateQueryNode(aNode, queryDef, queryDef);
                    return;
                }
            }
        }

        /// <summary>
        /// Pasting onto a connection rule replaces it at the same list index and keeps the old
        /// name. The node is then rebound to the new object.
        /// </summary>
        private void PasteInConnectionRule(XmlReader reader, AlfaExplNode aNode)
        {
            KanbanReportDef curRep = GetCurrentReport(aNode);
            ReportConnectionRule selObj = (ReportConnectionRule)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "ConnectionRule"))
                {
                    ReportConnectionRule cRule = new ReportConnectionRule();
                    cRule.ReadXml(reader);
                    cRule.Name = selObj.Name;
                    // The swap keeps the rule's position, so the model order and the tree order
                    // still match.
                    int nPos = curRep.ConnectionRules.IndexOfObject(selObj);
                    curRep.ConnectionRules.RemoveAt(nPos);
                    curRep.ConnectionRules.Insert(nPos, cRule);
                    BuildConnectionRuleNode(aNode, cRule, cRule);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the selected class entry at its index. Unlike the rule handlers, it keeps the
        /// pasted entry's own name fields.
        /// </summary>
        private void PasteInClassEntry(XmlReader reader, AlfaExplNode aNode)
        {
            KanbanReportDef curRep = GetCurrentReport(aNode);
            KanbanReportDef.ClassEntry selObj = aNode.Tag as KanbanReportDef.ClassEntry;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "ClassEntry"))
                {
                    KanbanReportDef.ClassEntry cEntry = new KanbanReportDef.ClassEntry();
                    cEntry.ReadXml(reader);
                    int nPos = curRep.Entries.IndexOfObject(selObj);
                    curRep.Entries.RemoveAt(nPos);
                    curRep.Entries.Insert(nPos, cEntry);
                    BuildClassEntryNode(aNode, cEntry, cEntry);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the selected color rule at the same index, keeps the old name, and rebinds the
        /// node.
        /// </summary>
        private void PasteInColorRule(XmlReader reader, AlfaExplNode aNode)
        {
            KanbanReportDef curRep = GetCurrentReport(aNode);
            ReportColorRule selObj = (ReportColorRule)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "ColorRule"))
                {
                    ReportColorRule cRule = new ReportColorRule();
                    cRule.ReadXml(reader);
                    cRule.Name = selObj.Name;
                    int nPos = curRep.ColorRules.IndexOfObject(selObj);
                    curRep.ColorRules.RemoveAt(nPos);
                    curRep.ColorRules.Insert(nPos, cRule);
                    BuildColorRuleNode(aNode, cRule, cRule);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the selected indicator rule at the same index, keeps the old name, and rebinds
        /// the node.
        /// </summary>
        private void PasteInIndicatorRule(XmlReader reader, AlfaExplNode aNode)
        {
            KanbanReportDef curRep = GetCurrentReport(aNode);
            ReportIndicatorRule selObj = (ReportIndicatorRule)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "IndicatorRule"))
                {
                    ReportIndicatorRule iRule = new ReportIndicatorRule();
                    iRule.ReadXml(reader);
                    iRule.Name = selObj.Name;
                    int nPos = curRep.IndicatorRules.IndexOfObject(selObj);
                    curRep.IndicatorRules.RemoveAt(nPos);
                    curRep.IndicatorRules.Insert(nPos, iRule);
                    BuildIndicatorRuleNode(aNode, iRule, iRule);
                    return;
                }
            }
        }

        /// <summary>
        /// The owning group is read from the parent node's Tag, because query nodes are children of
        /// group nodes. The query is replaced at its index, keeps its name, and the tree is then
        /// asked to refresh it.
        /// </summary>
        private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
        {
            CustomMatrixReportDef.SqlGroup sqlGroup = (CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag;
            ReportQueryDef selObj = (ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Query"))
                {
                    ReportQueryDef queryDef = new ReportQueryDef();
                    queryDef.ReadXml(reader);
                    queryDef.Name = selObj.Name;
                    int nPos = sqlGroup.Queries.IndexOfObject(selObj);
                    sqlGroup.Queries.RemoveAt(nPos);
                    sqlGroup.Queries.Insert(nPos, queryDef);
                    BuildQueryNode(aNode, queryDef, queryDef);
                    PrepareTreeUpdate(aNode, queryDef);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the selected node's object from the list that owns it, then deletes the node.
        /// Deletion stops when no node is selected or no owning report is found.
        /// </summary>
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode aNode = dTree.SelectedNode;
            if (aNode == null)
                return;
            KanbanReportDef curRep = GetCurrentReport(aNode);
            if (curRep == null)
                return;

            if (aNode.Tag is KanbanReportDef.ClassEntry)
            {
                KanbanReportDef.ClassEntry cEntry = aNode.Tag as KanbanReportDef.ClassEntry;
                curRep.Entries.RemoveObject(cEntry);
            }
            // Queries belong to their parent group's list, not to the report. They are removed
            // only when the parent node's Tag is a SqlGroup.
            if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef aDef = (ReportQueryDef)aNode.Tag;
                if (aNode.Parent.Tag is CustomMatrixReportDef.SqlGroup)
                {
                    ((CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag).Queries.RemoveObject(aDef);
                }
            }
            if (aNode.Tag is ReportColorRule)
            {
                ReportColorRule aDef = (ReportColorRule)aNode.Tag;
                curRep.ColorRules.RemoveObject(aDef);
            }
            if (aNode.Tag is ReportConnectionRule)
            {
                ReportConnectionRule aDef = (ReportConnectionRule)aNode.Tag;
                curRep.ConnectionRules.RemoveObject(aDef);
            }
            if (aNode.Tag is ReportIndicatorRule)
            {
                ReportIndicatorRule aDef = (ReportIndicatorRule)aNode.Tag;
                curRep.IndicatorRules.RemoveObject(aDef);
            }
            // Tags of other types remove nothing from the model before the node itself is deleted.
            DeleteOneNode(aNode);
        }
    }
}
