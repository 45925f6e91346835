using System;
using System.Collections;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using System.Xml;
using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class TreeMapReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// The report being edited, shared by every handler below. OnEnterView sets it, and pasting
        /// a whole report replaces it. OnExitView serializes whichever object it holds at that
        /// moment. CmAddNewQuery and PasteInReportQuery read RootQueries straight from this field.
        /// </summary>
        TreeMapReportDef report = null;

        /// <summary>
        /// Maps each IndicatorType row reference to an "evaluation/indicator" caption.
        /// CreateIndicatorHash fills it.
        /// </summary>
        Hashtable indTypeHash = new Hashtable();
        /// <summary>
        /// Maps an evaluation type name to the AlfaStrArray of indicator type names joined to it.
        /// SetPropertyGridObject passes this table to every ReportIndicatorRuleDescriptor it
        /// builds.
        /// </summary>
        Hashtable evTypeHash = new Hashtable();

        /// <summary>
        /// Tag placed on the group node that holds the root queries. IsRootQueriesNode compares
        /// node tags with it by string value, which is how that group node is told apart from nodes
        /// tagged with model objects.
        /// </summary>
        string rootQueriesTag = "RootQueries";

        public TreeMapReportDesignerWeb()
        {
        }

        /// <summary>
        /// Prepares the designer when the view is entered. InitBase runs before anything reads
        /// alfaReport, ms or controlDef. Any exception is stored in the view's ErrorState instead
        /// of propagating, and the steps after the failing one are skipped.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);

                // get view
                AlfaViewDef aDef = alfaReport.ViewDef;
                // A view without a definition gets a custom report view created through ms, so the
                // control search below has a definition to scan.
                if (aDef == null)
                    aDef = alfaReport.CreateCustomReportView(ms);

                AlfaControlDefArray cArray = aDef.GetAllControls();
                // Takes the first control whose Type is Presentation and whose SubType is Diagram;
                // later matches are ignored.
                for (int i = 0; i < cArray.Count; i++)
                {
                    AlfaControlDef cDef = cArray[i];
                    if (cDef.Type.Equals("Presentation") && cDef.SubType.Equals("Diagram"))
                    {
                        controlDef = cDef;
                        break;
                    }
                }

                // When no such control exists, no report is loaded here and the indicator lookup
                // is not filled.
                if (controlDef != null)
                {
                    // Only the first presentation object is checked. It gets an OnBeforeNavigate
                    // method only when it has none, so entering the view again does not add a
                    // second one.
                    if (aDef.PresentationObjects.Count > 0)
                    {
                        AlfaPresentationDef pDef = aDef.PresentationObjects[0];
                        if (pDef.Methods.FindByType("OnBeforeNavigate") == null)
                            pDef.AddMethod(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
                    }

                    // The report is read from the control's stored XML and then given the view
                    // report's name, which SetNodeProperties later shows as the root node caption.
                    report = new TreeMapReportDef();
                    report.ReadXml(controlDef.XmlDef);
                    report.Name = alfaReport.Name;

                    CreateIndicatorHash();
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Saves only when bRes is true; with false, every edit made in the designer is left out of
        /// the control's XML.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                if ((controlDef != null) && (report != null))
                {
                    // The whole report is serialized into the control's XmlDef, replacing the XML
                    // that OnEnterView read. SetChanges is then called with alfaReport.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the context menu for a node in this order: base items, add commands chosen by the
        /// node's Tag, clipboard, then cut/copy/paste/delete. The command names given here match
        /// the Cm* methods below.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem it = null;

            if (aNode.Tag is ITPlanSolution.TreeMapReportDef)
            {
                // A Packaged layout offers only Add New Indicator Rule. Any other layout also
                // offers class entries, color rules and size rules. For example, a report with
                // Layout Packaged shows one add command and one separator.
                bool packaged = ((TreeMapReportDef)aNode.Tag).Layout == TreeMapLayout.Packaged;
                if (!packaged)
                {
                    it = aMenu.AddItem(SolTr.Translate("Add New Class Entry"), "CmAddNewEntry");
                    it = aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
                }

                it = aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");

                if (!packaged)
                    it = aMenu.AddItem(SolTr.Translate("Add New Size Rule"), "CmAddNewSizeRule");

                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ReportClassEntry)
            {
                it = aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
                aMenu.AddSeparator();
            }
            else if (IsRootQueriesNode(aNode))
            {
                it = aMenu.AddItem(SolTr.Translate("Add New Root Query"), "CmAddNewQuery");
                aMenu.AddSeparator();
            }

            it = aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
            aMenu.AddSeparator();

            // The report node gets copy and paste but no cut or delete, so the root of the model
            // cannot be removed from the menu.
            if (!(aNode.Tag is ITPlanSolution.TreeMapReportDef))
            {
                it = aMenu.CreateCutItem();
                CeCut(it);
            }

            it = aMenu.CreateCopyItem();
            CeCopy(it);

            it = aMenu.CreatePasteItem();
            CePaste(it);

            if (!(aNode.Tag is ITPlanSolution.TreeMapReportDef))
            {
                it = aMenu.CreateDeleteItem();
                CeDelete(it);
            }
        }

        /// <summary>
        /// Supplies the confirmation text for a command. Paste is passed to CmPaste with the same
        /// event. Cut and delete get a question chosen by the model type of the selected node.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
            try
            {
                switch (aCmd)
                {
                    case "CmPaste":
                        CmPaste(ev);
                        break;

                    case "CmCut":
                    case "CmDelete":
                        AlfaExplNode node = SelectedNode;
                        if (node == null)
                            break;

                        // Nodes tagged with anything else, such as the Root Queries group node,
                        // get no message.
                        if (node.Tag is ReportClassEntry)
                            ev.Message = SolTr.Translate("Would you like to delete the cell?");
                        else if (node.Tag is ReportQueryDef)
                            ev.Message = SolTr.Translate("Would you like to delete the query?");
                        else if (node.Tag is ReportColorRule)
                            ev.Message = SolTr.Translate("Would you like to delete the color rule?");
                        else if (node.Tag is ReportIndicatorRule)
                            ev.Message = SolTr.Translate("Would you like to delete the indicator rule?");
                        else if (node.Tag is ReportSizeRule)
                            ev.Message = Tr.Translate("Would you like to delete the size rule?");
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills indTypeHash and evTypeHash from the database through ms. It is called once per
        /// OnEnterView, after the report loads.
        /// </summary>
        private void CreateIndicatorHash()
        {
            // Reads every IndicatorType row together with its evaluation type name, joined on the
            // IndicatorType.EvaluationType reference.
            AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
            sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            AlfaDataSet ds = ms.GetDataSet(sql);
            int evColIndex = ds.GetColIndex("EvaluationType.Name");
            int indColIndex = ds.GetColIndex("IndicatorType.Name");
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference inTypeRef = ds[i].Reference;
                string ev = ds[i].GetString(evColIndex, false);
                string ind = ds[i].GetString(indColIndex, false);
                // For an evaluation named Risk and an indicator named Cost, indTypeHash gets
                // "Risk/Cost" under that row's reference, and Cost is adjoined to
                // evTypeHash["Risk"].
                string name = ev + "/" + ind;
                indTypeHash[inTypeRef] = name;

                // The array for an evaluation name is created the first time that name appears.
                // Later rows with the same name adjoin to the same array.
                AlfaStrArray arr = (AlfaStrArray)evTypeHash[ev];
                if (arr == null)
                {
                    arr = new AlfaStrArray();
                    evTypeHash[ev] = arr;
                }
                arr.Adjoin(ind);
            }
        }

        /// <summary>
        /// Rebuilds the whole explorer tree from the report field and selects the node whose Tag is
        /// aSelObj. Exceptions are not rethrown. Their messages go into errors, which is cleared at
        /// the start of each rescan.
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                // The tree is kept in dTree so that SetPropertyGridObject and the other handlers
                // work on the same tree.
                dTree = aTree;
                errors.Clear();

                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // The tree is fully rebuilt under a new report node each time. aSelObj chooses
                // which node ends up selected; the report node is selected only when none was.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;
                BuildReportNode(reportRoot, report, aSelObj);
                reportRoot.IsExpanded = true;

                // Tag is compared by reference, so a node holding an equal but distinct object
                // does not count as selected.
                if (SelectedNode == null || SelectedNode.Tag != aSelObj)
                    SelectNode(reportRoot);
            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
        }

        /// <summary>
        /// Copies a model object onto its node: Tag, caption, picture and HasMenu. Captions come
        /// from Name or ToString at call time, so OnNodeChanged calls this again after a rename. An
        /// object of any other type leaves the node untouched.
        /// </summary>
        void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is ITPlanSolution.TreeMapReportDef)
            {
                ITPlanSolution.TreeMapReportDef rep = (ITPlanSolution.TreeMapReportDef)aSemObj;
                aNode.Tag = rep;
                aNode.Text = rep.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ReportClassEntry)
            {
                ReportClassEntry clEntry = (ReportClassEntry)aSemObj;
                aNode.Tag = clEntry;
                string entryNodeName = clEntry.ToString();
                // An empty class entry caption is replaced by a translated placeholder so that the
                // node does not show blank text.
                if (entryNodeName == "")
                    entryNodeName = SolTr.Translate("The class is not defined.");
                aNode.Text = entryNodeName;
                aNode.Picture = "RDItem";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ReportColorRule)
            {
                ReportColorRule item = (ReportColorRule)aSemObj;
                aNode.Tag = item;
                aNode.Text = item.ToString();
                aNode.Picture = "RDColorRule";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ReportIndicatorRule)
            {
                ReportIndicatorRule item = (ReportIndicatorRule)aSemObj;
                aNode.Tag = item;
                aNode.Text = item.ToString();
                aNode.Picture = "RDIndicatorRule";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ReportSizeRule)
            {
                ReportSizeRule item = (ReportSizeRule)aSemObj;
                aNode.Tag = item;
                aNode.Text = item.ToString();
                aNode.Picture = "RDSizeRule";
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
            }
        }

        /// <summary>
        /// Fills a report node from scratch. It sets the node's own properties, adds the Root
        /// Queries group with its queries, then adds class entries, color rules, indicator rules
        /// and size rules as direct children. Any child whose object is aSelObj is selected as it
        /// is created.
        /// </summary>
        void BuildReportNode(AlfaExplNode aNode, TreeMapReportDef anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            // The group node carries the rootQueriesTag string instead of a model object. Because
            // of this, SetPropertyGridObject shows nothing for it, and its menu is chosen through
            // IsRootQueriesNode.
            AlfaExplNode queriesNode = aNode.CreateNode(SolTr.Translate("Root Queries")) as AlfaExplNode;
            queriesNode.Tag = rootQueriesTag;
            queriesNode.HasMenu = true;

            for (int i = 0; i < anObj.RootQueries.Count; i++ )
            {
                ReportQueryDef query = (ReportQueryDef)anObj.RootQueries[i];
                CreateQueryNode(queriesNode, query, aSelObj);
            }

            for (int i = 0; i < anObj.ClassEntries.Count; i++)
            {
                ReportClassEntry clEntry = (ReportClassEntry)anObj.ClassEntries[i];
                CreateClassEntryNode(aNode, clEntry, aSelObj);
            }

            for (int i = 0; i < anObj.ColorRules.Count; i++)
            {
                ReportColorRule item = (ReportColorRule)anObj.ColorRules[i];
                CreateColorRuleNode(aNode, item, aSelObj);
            }

            for (int i = 0; i < anObj.IndicatorRules.Count; i++)
            {
                ReportIndicatorRule item = (ReportIndicatorRule)anObj.IndicatorRules[i];
                CreateIndicatorRuleNode(aNode, item, aSelObj);
            }

            for (int i = 0; i < anObj.SizeRules.Count; i++)
            {
                ITPlanSolution.ReportSizeRule item = (ITPlanSolution.ReportSizeRule)anObj.SizeRules[i];
                CreateSizeRuleNode(aNode, item, aSelObj);
            }
        }

        /// <summary>
        /// Each GetInsertPosition overload keeps a report node's children in this order: Root
        /// Queries group, class entries, color rules, indicator rules, size rules. It scans from
        /// the last child toward the first and returns the index just after the last node from the
        /// new object's group or an earlier one. It returns 0 when no such node exists. For class
        /// entries, the groups counted are the Root Queries node and class entries.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportClassEntry anObj)
        {
            int insertPos = 0;
            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];
                    if (node.Tag is ReportClassEntry || IsRootQueriesNode(node))
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }
            return insertPos;
        }

        /// <summary>
        /// Example: children [Root Queries, Entry, Indicator] and a new color rule. Indicator at
        /// index 2 is skipped and Entry at index 1 matches, so the result is 2 and the color rule
        /// lands before the indicator rule.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ITPlanSolution.ReportColorRule anObj)
        {
            int insertPos = 0;
            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];
                    if (node.Tag is ReportClassEntry || node.Tag is ITPlanSolution.ReportColorRule || IsRootQueriesNode(node))
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }
            return insertPos;
        }

        /// <summary>
        /// Counts class entries, color rules, indicator rules and the group node, so a new
        /// indicator rule goes before any size rule.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj)
        {
            int insertPos = 0;
            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];
                    if (node.Tag is ReportClassEntry || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || IsRootQueriesNode(node))
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }
            return insertPos;
        }

        /// <summary>
        /// Every group comes before or equals size rules, so a new size rule goes after the last
        /// node of any group, which is normally the end.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportSizeRule anObj)
        {
            int insertPos = 0;
            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];
                    if (node.Tag is ReportClassEntry || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || node.Tag is ReportSizeRule || IsRootQueriesNode(node))
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }
            return insertPos;
        }

        /// <summary>
        /// Under the Root Queries group or a class entry node, the children are queries only. A new
        /// query goes after the last one, or at 0 when there is none.
        /// </summary>
        private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
        {
            int insertPos = 0;
            if (aParentNode.HasSubNodes)
            {
                for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    AlfaExplNode node = aParentNode.Nodes[i];
                    if (node.Tag is ReportQueryDef)
                    {
                        insertPos = i + 1;
                        break;
                    }
                }
            }
            return insertPos;
        }

        /// <summary>
        /// True only for a node whose Tag is a string equal to rootQueriesTag. Nodes tagged with
        /// model objects fail the type test.
        /// </summary>
        private bool IsRootQueriesNode(AlfaExplNode aNode)
        {
            if (aNode.Tag is string && (string)aNode.Tag == rootQueriesTag)
                return true;

            return false;
        }

        /// <summary>
        /// Each Create* method inserts a child at GetInsertPosition's index with a provisional
        /// caption and selects it when its object is aSelObj. It then hands the node to the
        /// matching Build* method, which sets the final caption and Tag and adds any children.
        /// </summary>
        void CreateClassEntryNode(AlfaExplNode aParentNode, ReportClassEntry anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.ClassName) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectNode(node);
            BuildClassEntryNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Clears the entry node's existing children, then adds one query node for each entry
        /// query, in list order.
        /// </summary>
        void BuildClassEntryNode(AlfaExplNode aNode, ReportClassEntry anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Queries.Count; i++)
            {
                ReportQueryDef query = (ReportQueryDef)anObj.Queries[i];
                CreateQueryNode(aNode, query, aSelObj);
            }
        }

        void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectNode(node);
            BuildQueryNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Query nodes have no children. Clearing removes anything left from an earlier build
        /// before SetNodeProperties sets the query's caption.
        /// </summary>
        void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectNode(node);
            BuildColorRuleNode(node, anObj, aSelObj);
        }

        void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectNode(node);
            BuildIndicatorRuleNode(node, anObj, aSelObj);
        }

        void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        void CreateSizeRuleNode(AlfaExplNode aParentNode, ReportSizeRule anObj, object aSelObj)
        {
            int insertPos = GetInsertPosition(aParentNode, anObj);
            AlfaExplNode node = aParentNode.CreateInsertNode(insertPos, anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectNode(node);
            BuildSizeRuleNode(node, anObj, aSelObj);
        }

        void BuildSizeRuleNode(AlfaExplNode aNode, ReportSizeRule anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Returns the Tag of the node that GetCurrentTypeNode finds for ReportClassEntry from
        /// aNode, or null when it finds none.
        /// </summary>
        ReportClassEntry GetCurrentClassEntry(AlfaExplNode aNode)
        {
            AlfaExplNode nd = GetCurrentTypeNode(aNode, typeof(ReportClassEntry));
            if (nd != null)
                return nd.Tag as ReportClassEntry;
            return null;
        }

        /// <summary>
        /// Returns the Tag of the node that GetCurrentTypeNode finds for TreeMapReportDef from
        /// aNode, or null. Paste and delete use it to reach the owning report.
        /// </summary>
        TreeMapReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            AlfaExplNode nd = GetCurrentTypeNode(aNode, typeof(TreeMapReportDef));
            if (nd != null)
                return nd.Tag as TreeMapReportDef;
            return null;
        }

        /// <summary>
        /// Shows a descriptor for the node's model object in the property grid and subscribes
        /// OnNodeChanged to its events. The grid is emptied first, so a node of no matching type,
        /// such as the Root Queries group, leaves it blank. Report, class entry and color rule
        /// descriptors also forward method changes. Indicator rule, size rule and query descriptors
        /// forward member changes only.
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null)
                return;

            if (aNode == null)
                return;

            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor desc = null;
            if (aNode.Tag is TreeMapReportDef)
            {
                TreeMapReportDef rep = (TreeMapReportDef)aNode.Tag;
                desc = new TreeMapReportDescriptor(dTree.Grid, rep);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
            
            if (aNode.Tag is ReportClassEntry)
            {
                ReportClassEntry clEnt = (ReportClassEntry)aNode.Tag;
                desc = new ReportClassEntryDescriptor(dTree.Grid, clEnt);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is ReportColorRule)
            {
                ReportColorRule item = (ReportColorRule)aNode.Tag;
                desc = new ReportColorRuleDescriptor(dTree.Grid, item);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is ReportIndicatorRule)
            {
                ReportIndicatorRule item = (ReportIndicatorRule)aNode.Tag;
                // The evaluation-to-indicator table from CreateIndicatorHash goes to this
                // descriptor alone.
                desc = new ReportIndicatorRuleDescriptor(dTree.Grid, item, evTypeHash);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is ReportSizeRule)
            {
                ReportSizeRule item = (ReportSizeRule)aNode.Tag;
                desc = new ReportSizeRuleDescriptor(dTree.Grid, item);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef item = (ReportQueryDef)aNode.Tag;
                desc = new ReportQueryDescriptor(dTree.Grid, item);
                dTree.Grid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
        }

        /// <summary>
        /// Runs after a property edit in the grid. It acts on the currently selected node rather
        /// than on sender; SetPropertyGridObject built the descriptor for that node.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            object anObj = node.Tag;

            // Every change to an object implementing IIxviDexInfo is recorded through its
            // TechInfo, whatever the property.
            if (anObj is IIxviDexInfo)
                ((IIxviDexInfo)anObj).TechInfo.ChangeTechInfo();

            TreeMapReportDef report = GetCurrentReport(node);

            // Only Name, ClassName and MapName trigger a caption refresh. PrepareTreeUpdate runs
            // first, then SetNodeProperties rewrites the node's text and picture from the edited
            // object.
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
            {
                PrepareTreeUpdate(node, node.Tag);
                SetNodeProperties(node, node.Tag);
            }
        }

        /// <summary>
        /// Routes pasted clipboard XML to the handler for the target node's Tag type. Each handler
        /// reads up to the first element it recognizes, acts on that element alone and returns. If
        /// it reaches the end of the XML without one, it throws AlfaSolutionException with
        /// pasteErrorMsg.
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            if (aNode.Tag is TreeMapReportDef)
                PasteInReport(ev, reader, aNode);

            if (aNode.Tag is ReportClassEntry)
                PasteInClassEntry(ev, reader, aNode);

            if (aNode.Tag is ReportColorRule)
                PasteInColorRule(ev, reader, aNode);

            if (aNode.Tag is ReportIndicatorRule)
                PasteInIndicatorRule(ev, reader, aNode);

            if (aNode.Tag is ReportSizeRule)
                PasteInSizeRule(ev, reader, aNode);

            if (aNode.Tag is ReportQueryDef)
                PasteInReportQuery(ev, reader, aNode);

            if (IsRootQueriesNode(aNode))
                PasteInRootQueriesGroup(ev, reader, aNode);
        }

        /// <summary>
        /// On the report node, a whole TreeMapReportDef replaces the report, while a ClassEntry,
        /// ColorRule, IndicatorRule or SizeRule is appended to the matching list. Elements with
        /// other names are passed over; Read moves into their children, so a recognized element
        /// nested inside one is still found.
        /// </summary>
        private void PasteInReport(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeMapReportDef report = (TreeMapReportDef)aNode.Tag;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "TreeMapReportDef")
                    {
                        TreeMapReportDef newReport = new TreeMapReportDef();
                        // While ev.Result is blank, only the confirmation question is set and the
                        // report is untouched. The content is replaced only on a call where
                        // ev.Result holds text.
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the content of the report?");
                            return;
                        }
                        // The replacement takes the current report's name, so the saved view name
                        // stays in step. The node is rebuilt from the new object, and the report
                        // field is set to it.
                        newReport.ReadXml(reader);
                        newReport.Name = report.Name;
                        this.report = newReport;
                        BuildReportNode(aNode, newReport, newReport);
                        PrepareTreeUpdate(aNode, newReport);
                        return;
                    }

                    if (reader.Name == "ClassEntry")
                    {
                        // Class entries are appended under their pasted content as is. Rules are
                        // renamed through their list's GetUniqueName before being added.
                        ReportClassEntry clEntry = new ReportClassEntry();
                        clEntry.ReadXml(reader);
                        report.ClassEntries.Add(clEntry);
                        // Passing the new entry as aSelObj selects its node, and its queries come
                        // from the pasted XML.
                        CreateClassEntryNode(aNode, clEntry, clEntry);
                        PrepareTreeUpdate(aNode, clEntry);
                        return;
                    }

                    if (reader.Name == "ColorRule")
                    {
                        ReportColorRule item = new ReportColorRule();
                        item.ReadXml(reader);
                        item.Name = report.ColorRules.GetUniqueName(item.Name);
                        report.ColorRules.Add(item);
                        CreateColorRuleNode(aNode, item, item);
                        PrepareTreeUpdate(aNode, item);
                        return;
                    }

                    if (reader.Name == "IndicatorRule")
                    {
                        ReportIndicatorRule item = new ReportIndicatorRule();
                        item.ReadXml(reader);
                        item.Name = report.IndicatorRules.GetUniqueName(item.Name);
                        report.IndicatorRules.Add(item);
                        CreateIndicatorRuleNode(aNode, item, item);
                        PrepareTreeUpdate(aNode, item);
                        return;
                    }

                    if (reader.Name == "SizeRule")
                    {
                        ReportSizeRule item = new ReportSizeRule();
                        item.ReadXml(reader);
                        item.Name = report.SizeRules.GetUniqueName(item.Name);
                        report.SizeRules.Add(item);
                        CreateSizeRuleNode(aNode, item, item);
                        PrepareTreeUpdate(aNode, item);
                        return;
                    }
                }
            }
            // No recognized element was found anywhere in the pasted XML.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Only a Query element is accepted here. It is renamed through RootQueries.GetUniqueName,
        /// appended to the report found above the group node, and shown after the last query under
        /// the group.
        /// </summary>
        private void PasteInRootQueriesGroup(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeMapReportDef report = GetCurrentReport(aNode);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Query")
                    {
                        ReportQueryDef query = new ReportQueryDef();
                        query.ReadXml(reader);
                        query.Name = report.RootQueries.GetUniqueName(query.Name);
                        report.RootQueries.Add(query);
                        CreateQueryNode(aNode, query, query);
                        PrepareTreeUpdate(aNode, query);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// A ClassEntry element replaces this entry after confirmation, and the node is rebuilt
        /// with the new entry's queries. A Query element is instead added to this entry's queries,
        /// renamed and without confirmation.
        /// </summary>
        private void PasteInClassEntry(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeMapReportDef report = GetCurrentReport(aNode);
            ReportClassEntry clEntry = (ReportClassEntry)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "ClassEntry")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the content of the entry?");
                            return;
                        }
                        ReportClassEntry newClEntry = new ReportClassEntry();
                        newClEntry.ReadXml(reader);
                        // Removing and inserting at one index keeps the entry's place. For
                        // example, entries [A, B, C] with a paste onto B give index 1 and the list
                        // [A, B', C], matching the node, which is rebuilt in place.
                        int index = report.ClassEntries.IndexOfObject(clEntry);
                        report.ClassEntries.RemoveAt(index);
                        report.ClassEntries.Insert(index, newClEntry);
                        BuildClassEntryNode(aNode, newClEntry, newClEntry);
                        PrepareTreeUpdate(aNode, newClEntry);
                        return;
                    }

                    if (reader.Name == "Query")
                    {
                        ReportQueryDef query = new ReportQueryDef();
                        query.ReadXml(reader);
                        query.Name = clEntry.Queries.GetUniqueName(query.Name);
                        clEntry.Queries.Add(query);
                        CreateQueryNode(aNode, query, query);
                        PrepareTreeUpdate(aNode, query);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Replaces this color rule with a pasted ColorRule after confirmation. The new rule keeps
        /// the old rule's name and list index, so the names in ColorRules do not change.
        /// </summary>
        private void PasteInColorRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeMapReportDef report = GetCurrentReport(aNode);
            ReportColorRule item = (ReportColorRule)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "ColorRule")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace Color Rule content?");
                            return;
                        }

                        ReportColorRule newItem = new ReportColorRule();
                        newItem.ReadXml(reader);
                        newItem.Name = item.Name;
                        int index = report.ColorRules.IndexOfObject(item);
                        report.ColorRules.RemoveAt(index);
                        report.ColorRules.Insert(index, newItem);
                        BuildColorRuleNode(aNode, newItem, newItem);
                        PrepareTreeUpdate(aNode, newItem);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Replaces this indicator rule with a pasted IndicatorRule after confirmation, keeping the
        /// old name and list index.
        /// </summary>
        private void PasteInIndicatorRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeMapReportDef report = GetCurrentReport(aNode);
            ReportIndicatorRule item = (ReportIndicatorRule)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "IndicatorRule")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the content of the indicator rule?");
                            return;
                        }

                        ReportIndicatorRule newItem = new ReportIndicatorRule();
                        newItem.ReadXml(reader);
                        newItem.Name = item.Name;
                        int index = report.IndicatorRules.IndexOfObject(item);
                        report.IndicatorRules.RemoveAt(index);
                        report.IndicatorRules.Insert(index, newItem);
                        BuildIndicatorRuleNode(aNode, newItem, newItem);
                        PrepareTreeUpdate(aNode, newItem);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Replaces this size rule with a pasted SizeRule after confirmation, keeping the old name
        /// and list index.
        /// </summary>
        private void PasteInSizeRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            TreeMapReportDef report = GetCurrentReport(aNode);
            ReportSizeRule item = (ReportSizeRule)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "SizeRule")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the content of the size rule?");
                            return;
                        }

                        ReportSizeRule newItem = new ReportSizeRule();
                        newItem.ReadXml(reader);
                        newItem.Name = item.Name;
                        int index = report.SizeRules.IndexOfObject(item);
                        report.SizeRules.RemoveAt(index);
                        report.SizeRules.Insert(index, newItem);
                        BuildSizeRuleNode(aNode, newItem, newItem);
                        PrepareTreeUpdate(aNode, newItem);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Replaces this query with a pasted Query after confirmation, keeping the old name and
        /// list index. The owning list comes from the parent node: the Root Queries group means the
        /// report field's RootQueries, and a class entry node means that entry's Queries.
        /// </summary>
        private void PasteInReportQuery(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            GetCurrentReport(aNode);
            ReportQueryDef query = (ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Query")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the content of the report query?");
                            return;
                        }

                        ReportQueryDef newQuery = new ReportQueryDef();
                        newQuery.ReadXml(reader);
                        newQuery.Name = query.Name;
                        AlfaExplNode parent = aNode.Parent as AlfaExplNode;

                        NameableObjectArray queries = null;

                        if (IsRootQueriesNode(parent))
                            queries = report.RootQueries;
                        else if (aNode.Parent.Tag is ReportClassEntry)
                            queries = ((ReportClassEntry)aNode.Parent.Tag).Queries;

                        // Under any other parent, nothing is replaced, even after confirmation,
                        // and no error is raised.
                        if (queries == null)
                            return;

                        int index = queries.IndexOfObject(query);
                        queries.RemoveAt(index);
                        queries.Insert(index, newQuery);
                        BuildQueryNode(aNode, newQuery, newQuery);
                        PrepareTreeUpdate(aNode, newQuery);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Adds a default color rule to the report on the selected node. The Tag is cast to
        /// TreeMapReportDef; the report node is the only node whose menu offers this command.
        /// </summary>
        protected void CmAddNewColorRule(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode node = SelectedNode;
            TreeMapReportDef report = (TreeMapReportDef)node.Tag;
            if (report == null)
                return;

            ReportColorRule item = new ReportColorRule();
            // The name is derived through GetUniqueName from "Color Rule". The new node is
            // selected because the rule is also passed as aSelObj.
            item.Name = report.ColorRules.GetUniqueName("Color Rule");
            report.ColorRules.Add(item);
            CreateColorRuleNode(node, item, item);
            PrepareTreeUpdate(node, item);
        }

        /// <summary>
        /// Same steps as CmAddNewColorRule for an indicator rule. The menu offers it on the report
        /// node in every layout.
        /// </summary>
        protected void CmAddNewIndicatorRule(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode node = SelectedNode;
            TreeMapReportDef report = (TreeMapReportDef)node.Tag;
            if (report == null)
                return;

            ReportIndicatorRule item = new ReportIndicatorRule();
            item.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");
            report.IndicatorRules.Add(item);
            CreateIndicatorRuleNode(node, item, item);
            PrepareTreeUpdate(node, item);
        }

        /// <summary>
        /// Same steps as CmAddNewColorRule for a size rule. The menu does not offer it for a
        /// Packaged layout.
        /// </summary>
        protected void CmAddNewSizeRule(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode node = SelectedNode;
            TreeMapReportDef report = (TreeMapReportDef)node.Tag;
            if (report == null)
                return;

            ReportSizeRule item = new ReportSizeRule();
            item.Name = report.SizeRules.GetUniqueName("Size Rule");
            report.SizeRules.Add(item);
            CreateSizeRuleNode(node, item, item);
            PrepareTreeUpdate(node, item);
        }

        /// <summary>
        /// The target list is chosen from the selected node. The Root Queries group adds to the
        /// report field's RootQueries, and a class entry node adds to that entry's Queries. Any
        /// other node gets nothing.
        /// </summary>
        protected void CmAddNewQuery(PresentationEvent ev)
        {
            if (SelectedNode == null || SelectedNode.Tag == null)
                return;

            AlfaExplNode node = SelectedNode;
            NameableObjectArray array = null;
            
            if (IsRootQueriesNode(node))
                array = report.RootQueries;
            else if (node.Tag is ReportClassEntry)
                array = ((ReportClassEntry)node.Tag).Queries;

            if (array == null)
                return;

            ReportQueryDef query = new ReportQueryDef();
            query.Name = array.GetUniqueName("Query");
            array.Add(query);
            CreateQueryNode(node, query, query);
            PrepareTreeUpdate(node, query);
        }

        /// <summary>
        /// Adds a class entry with an empty ClassName and selects its node. If its caption comes
        /// out empty, SetNodeProperties shows the placeholder until a class is set in the grid.
        /// </summary>
        protected void CmAddNewEntry(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode node = SelectedNode;
            TreeMapReportDef report = (TreeMapReportDef)node.Tag;
            if (report == null)
                return;

            ReportClassEntry entry = new ReportClassEntry();
            entry.ClassName = "";
            report.ClassEntries.Add(entry);
            CreateClassEntryNode(node, entry, entry);
            PrepareTreeUpdate(node, entry);
        }

        /// <summary>
        /// Removes the selected node's object from its list in the report found above the node,
        /// then deletes the node. Nothing happens when no node is selected or no report is found.
        /// </summary>
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            TreeMapReportDef report = GetCurrentReport(node);
            if (report == null)
                return;

            if (node.Tag is ReportClassEntry)
            {
                ReportClassEntry entry = (ReportClassEntry)node.Tag;
                report.ClassEntries.RemoveObject(entry);
            }

            if (node.Tag is ReportQueryDef)
            {
                ReportQueryDef query = (ReportQueryDef)node.Tag;
                // A query under a class entry node leaves that entry's Queries; any other query is
                // taken from the report's RootQueries.
                if (node.Parent.Tag is ReportClassEntry)
                    ((ReportClassEntry)node.Parent.Tag).Queries.RemoveObject(query);
                else
                    report.RootQueries.RemoveObject(query);
            }

            if (node.Tag is ReportColorRule)
            {
                ReportColorRule item = (ReportColorRule)node.Tag;
                report.ColorRules.RemoveObject(item);
            }

            if (node.Tag is ReportIndicatorRule)
            {
                ReportIndicatorRule item = (ReportIndicatorRule)node.Tag;
                report.IndicatorRules.RemoveObject(item);
            }

            if (node.Tag is ReportSizeRule)
            {
                ReportSizeRule item = (ReportSizeRule)node.Tag;
                report.SizeRules.RemoveObject(item);
            }

            // Runs for every node that gets this far. When the Tag matched none of the types
            // above, the model is left as it was and only the node is deleted.
            DeleteOneNode(node);
        }
    }
}
