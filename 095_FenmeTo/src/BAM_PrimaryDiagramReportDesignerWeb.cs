/*
 * Lets a web designer edit query rule groups stored in the ComboBox controls of a report view. On
 * entering the view, each ComboBox definition is read into a QueryGroupControl in queryGroups, and
 * an indicator lookup is loaded from the database. The explorer tree mirrors that list as report
 * root, groups and rules, so menus, the property grid, paste, add and delete all edit the same
 * group objects. Nothing is written back until the view exits with a positive result. Then each
 * group is serialized into its control definition and the report changes are handed to the
 * designer.
 */
using System;
using System.Collections;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
    /// <summary>
    /// Registered as an editor handler, so the framework calls the methods marked with AlfaMethod
    /// by their message names.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class BAM_PrimaryDiagramReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Maps each indicator type's reference to the text "evaluation type name/indicator name";
        /// it is handed to every QueryRuleDescriptor the property grid shows.
        /// </summary>
        private Hashtable indTypeHash = new Hashtable();
        /// <summary>
        /// Maps an evaluation type name to the AlfaStrArray of indicator names found under it.
        /// </summary>
        private Hashtable evTypeHash = new Hashtable();
        /// <summary>
        /// Holds one QueryGroupControl per ComboBox control, in the order GetAllControls returns
        /// them; the same list object tags the tree's root node.
        /// </summary>
        private ArrayList queryGroups = new ArrayList();

        public BAM_PrimaryDiagramReportDesignerWeb() : base()
        {
        }

        #region Message handlers

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Must run first: it sets up the report, the data source and the other base-class
                // state used below.
                InitBase(aView);            

                AlfaViewDef viewDef = alfaReport.ViewDef;
                // A report with no view definition gets a custom view created, so its controls can
                // still be scanned.
                if (viewDef == null)
                    viewDef = alfaReport.CreateCustomReportView(this.ms);

                if (viewDef != null)
                {
                    AlfaControlDefArray dfArray = viewDef.GetAllControls();
                    for (int i = 0; i < dfArray.Count; i++)
                    {
                        AlfaControlDef controlDef = dfArray[i];
                        // Only ComboBox controls are turned into query groups; controls of any
                        // other type are left alone.
                        if(controlDef.Type.Equals("ComboBox"))
                        {
                            QueryRuleGroup.QueryGroupControl group = new QueryRuleGroup.QueryGroupControl(controlDef);
                            // Read fills the group from its control definition before the group
                            // joins the list the tree and OnExitView work on.
                            group.Read();

                            queryGroups.Add(group);
                        }
                    }
                }
                
                // The lookup is loaded even when no view definition exists, since the Hashtable
                // indexer overwrites entries with the same key.
                CreateIndicatorHash();
            }
            catch (Exception e)
            {
                // Errors are stored on the view's ErrorState rather than thrown back to the
                // caller.
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false result leaves every control definition untouched, so edits made in the tree
            // are dropped.
            if (!bRes)
                return;

            try
            {
                if (alfaReport != null)
                {
                    for (int i = 0; i < queryGroups.Count; i++)
                    {
                        QueryRuleGroup.QueryGroupControl group = (QueryRuleGroup.QueryGroupControl)queryGroups[i];
                        QueryRuleGroup ruleGroup = group.RuleGroup;
                        AlfaControlDef controlDef = group.ControlDef;
                        // The control's name and caption always follow the rule group, even when
                        // the group has no rules.
                        controlDef.Name = ruleGroup.Name;
                        controlDef.Caption = ruleGroup.Caption;

                        // A group with rules is stored as XML and gets a data handler; an empty
                        // group has its XML cleared and its handler removed.
                        if (ruleGroup.Rules.Count > 0)
                        {
                            string strWrite = ruleGroup.ToXmlString();
                            controlDef.XmlDef = strWrite;
                            controlDef.ValueType = AlfaValueType.Unknown;
                            // The lookup is by method type, so any existing OnGetControlData
                            // method, whatever its name, stops OnGetQueryGroup from being added a
                            // second time.
                            if (controlDef.Methods.FindByType("OnGetControlData") == null)
                            {
                                AlfaMethod m = new AlfaMethod("OnGetQueryGroup", "OnGetControlData");
                                controlDef.Methods.Add(m);
                            }
                        }
                        else
                        {
                            controlDef.XmlDef = "";
                            // Removal looks up the method by name, so only a method called
                            // OnGetQueryGroup is taken out.
                            AlfaMethod m = controlDef.Methods.Find("OnGetQueryGroup");
                            if (m != null)
                            {
                                controlDef.Methods.Remove(m);
                            }
                        }
                    }

                    ((ExpandDesigner)this.reportDesigner).SetChanges(alfaReport);
                }

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            // The base class adds its own items first; the items below are added after them.
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem item = null;
            // A group node offers only the command that adds a new rule.
            if (aNode.Tag is QueryRuleGroup.QueryGroupControl)
            {
                item = aMenu.AddItem(SolTr.Translate("Add New Rule"), "CmAddNewQueryRule");

                aMenu.AddSeparator();
            }

            if (aNode.Tag is QueryRule)
            {
                aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
                aMenu.AddSeparator();

                // Each standard clipboard and delete item is passed to its matching Ce method
                // after it is created.
                item = aMenu.CreateCutItem();
                CeCut(item);
                item = aMenu.CreateCopyItem();
                CeCopy(item);
                item = aMenu.CreatePasteItem();
                CePaste(item);


                item = aMenu.CreateDeleteItem();
                CeDelete(item);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, String aCmd, PresentationEvent ev)
        {
            try
            {
                // Only paste, cut and delete have handling here; any other command passes through
                // with no prompt.
                switch (aCmd)
                {
                    case "CmPaste":
                        CmPaste(ev);
                        break;

                    case "CmCut":
                    case "CmDelete":
                        AlfaExplNode node = SelectedNode;
                        // With no selected node, the handler returns without setting a message.
                        if (node == null)
                            return;
                        // A confirmation question is set only when the selected node holds a rule;
                        // other nodes get no prompt.
                        if (node.Tag is QueryRule)
                        {
                            ev.Message = SolTr.Translate("Would you like to delete the rule?");
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        #endregion

        /// <summary>
        /// Loads every indicator type joined to its evaluation type. A row with evaluation type
        /// Cost and indicator Budget, for example, puts "Cost/Budget" under that row's reference
        /// and adds Budget to the array kept under Cost.
        /// </summary>
        private void CreateIndicatorHash()
        {
            AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
            sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            AlfaDataSet ds = ms.GetDataSet(sql);
            int ind_evtype = ds.GetColIndex("EvaluationType.Name");
            int ind_indicator = ds.GetColIndex("IndicatorType.Name");
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference indRef = ds[i].Reference;
                string evtypeName = ds[i].GetString(ind_evtype);
                string indName = ds[i].GetString(ind_indicator);
                string hashValue = evtypeName + "/" + indName;

                // The indexer overwrites any earlier entry, so loading again does not add
                // duplicate keys.
                indTypeHash[indRef] = hashValue;

                AlfaStrArray indArray = (AlfaStrArray)evTypeHash[evtypeName];
                // The first indicator met for an evaluation type creates that type's array; the
                // rows after it add to the same array.
                if (indArray == null)
                {
                    indArray = new AlfaStrArray();
                    evTypeHash[evtypeName] = indArray;
                }
                indArray.Adjoin(indName);
            }
        }



        #region Tree building

        /// <summary>
        /// Rebuilds the whole tree from queryGroups. Any exception is collected in errors instead
        /// of being thrown.
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, Object aSelObj)
        {
            try
            {
                dTree = aTree;
                errors.Clear();
                dTree.Explorer.RootNode.ClearNodes();
                reportRoot = dTree.Explorer.RootNode.CreateNode(alfaReport.Name) as AlfaExplNode;
                // The root is tagged with the queryGroups list itself, which SetNodeProperties
                // recognises by reference.
                reportRoot.Tag = queryGroups;
                BuildReportNode(reportRoot, queryGroups, aSelObj);
                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);
            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
        }

        /// <summary>
        /// Sets tag, text, picture and menu flag from the object's kind. The checks use identity or
        /// type, and an object matching none of them leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, Object aSemObj)
        {
            if (aSemObj == queryGroups)
            {
                aNode.Tag = aSemObj;
                aNode.Text = alfaReport.Name;                
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }

            if(aSemObj is QueryRuleGroup.QueryGroupControl )
            {
                QueryRuleGroup.QueryGroupControl group = aSemObj as QueryRuleGroup.QueryGroupControl;
                aNode.Tag = group;
                aNode.Text = group.ToString();
                aNode.Picture = "RDCell";
                aNode.HasMenu = true;
                return;
            }

            if (aSemObj is ITPlanSolution.QueryRule)
            {
                ITPlanSolution.QueryRule sch = (ITPlanSolution.QueryRule)aSemObj;
                aNode.Tag = sch;
                aNode.Text = sch.ToString();
                aNode.Picture = "RDItem";
                aNode.HasMenu = true;
                return;
            }
        }

        private void BuildReportNode(AlfaExplNode aNode, ArrayList anObj, Object aSelObj)
        {
            aNode.ClearNodes();
            // The root is set up from the list before its group children are added.
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Count; i++)
            {
                QueryRuleGroup.QueryGroupControl group = (QueryRuleGroup.QueryGroupControl)anObj[i];
                CreateQueryGroupControlNode(aNode, group, aSelObj);
            }
        }

        /// <summary>
        /// The child node is named after the group. It becomes the selected node only when it is
        /// the very object passed as aSelObj, since the test compares references.
        /// </summary>
        private void CreateQueryGroupControlNode(AlfaExplNode aParentNode, QueryRuleGroup.QueryGroupControl anObj, Object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectedNode = node;

            BuildQueryGroupControlNode(node, anObj, aSelObj);
        }
        
        /// <summary>
        /// Clearing first lets the same method refresh a node that already exists, without leaving
        /// duplicate rule children.
        /// </summary>
        private void BuildQueryGroupControlNode(AlfaExplNode aNode, QueryRuleGroup.QueryGroupControl anObj, Object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Rules.Count; i++)
            {
                ITPlanSolution.QueryRule ind = (ITPlanSolution.QueryRule)anObj.Rules[i];
                CreateQueryRuleNode(aNode, ind, aSelObj);
            }
        }

        private void CreateQueryRuleNode(AlfaExplNode aParentNode, ITPlanSolution.QueryRule anObj, Object aSelObj)
        {
            // Selection works as it does for groups: only a reference-equal rule is selected.
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
                SelectedNode = node;

            BuildQueryRuleNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Rules are leaves, so rebuilding a rule node only clears it and sets its properties.
        /// </summary>
        private void BuildQueryRuleNode(AlfaExplNode aNode, ITPlanSolution.QueryRule anObj, Object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }
        #endregion Tree building

        /// <summary>
        /// Walks up from the node through GetCurrentTypeNode and returns its tag as a
        /// TreeMapReportDef, or null when no node of that type is found.
        /// </summary>
        private TreeMapReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            AlfaExplNode node = GetCurrentTypeNode(aNode, typeof(TreeMapReportDef));
            if (node != null)
                return node.Tag as TreeMapReportDef;
            else
                return null;
        }

        #region Property grid

        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null)
                return;

            if (aNode == null)
                return;

            // Clearing the grid first means a node holding neither a group nor a rule, such as the
            // root, shows an empty grid.
            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor descriptor = null;
            if (aNode.Tag is QueryRuleGroup.QueryGroupControl)
            {
                QueryRuleGroup.QueryGroupControl grp = (QueryRuleGroup.QueryGroupControl)aNode.Tag;
                descriptor = new QueryGroupControlDescriptor(dTree.Grid, grp);
                dTree.Grid.SelectedObject = descriptor;

                // Subscribing after the descriptor is put in the grid sends every member edit to
                // OnNodeChanged.
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }

            if (aNode.Tag is QueryRule)
            {
                ITPlanSolution.QueryRule rule = (ITPlanSolution.QueryRule)aNode.Tag;
                // A rule's descriptor also gets the indicator lookup.
                descriptor = new QueryRuleDescriptor(dTree.Grid, rule, indTypeHash);
                dTree.Grid.SelectedObject = descriptor;

                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
        }

        public void OnNodeChanged(Object sender, AlfaDEventArgs e)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            Object obj = node.Tag;
            // A tag that implements IIxviDexInfo has its tech info refreshed on every property
            // change.
            if (obj is IIxviDexInfo) // refresh caption!
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

            TreeMapReportDef rep = GetCurrentReport(node);
            // Only changes to Name, ClassName or MapName refresh the node; other properties leave
            // the tree as it is.
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
            {
                PrepareTreeUpdate(node, node.Tag);
                SetNodeProperties(node, node.Tag);
                return;
            }
        }
        #endregion


        #region Cut-Copy-Paste

        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            // The paste target is picked by the selected node's tag: a group appends the rule, a
            // rule replaces itself.
            if(aNode.Tag is QueryRuleGroup.QueryGroupControl)
            {
                PasteInQueryGroupControl(ev, reader, aNode);
            }
            if (aNode.Tag is ITPlanSolution.QueryRule)
            {
                PasteInQueryRule(ev, reader, aNode);
            }
        }

        private void PasteInQueryGroupControl(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            ITPlanSolution.QueryRuleGroup.QueryGroupControl parent = (ITPlanSolution.QueryRuleGroup.QueryGroupControl)
                     aNode.Tag;
            // Reads forward to the first QueryRule element. Only that one rule is pasted, and any
            // after it are ignored.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "QueryRule")
                {
                    ITPlanSolution.QueryRule rule = new ITPlanSolution.QueryRule();
                    rule.ReadXml(reader);

                    // The pasted rule is renamed if needed, so names stay unique within the group.
                    rule.Name = parent.Rules.GetUniqueName(rule.Name);
                    parent.Rules.Add(rule);

                    // Passing the rule as the selection object selects its new node.
                    CreateQueryRuleNode(aNode, rule, rule);
                    PrepareTreeUpdate(aNode, rule);
                    return;
                }
            }

            // Reaching the end of the input without a QueryRule element counts as a failed paste.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInQueryRule(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            // The target rule's parent node holds the group that owns the rule being replaced.
            ITPlanSolution.QueryRuleGroup.QueryGroupControl parent = (ITPlanSolution.QueryRuleGroup.QueryGroupControl)
                                 aNode.Parent.Tag;
            ITPlanSolution.QueryRule current = (ITPlanSolution.QueryRule)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "QueryRule")
                {
                    // A blank result means the user has not answered yet: the first call only sets
                    // the question and returns with nothing changed, and a call with a non-blank
                    // result does the replace.
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        // Repleace
                        ev.Message = Tr.Translate("Would you like to replace the content of the color rule?");
                        return;
                    }
                    ITPlanSolution.QueryRule rule = new ITPlanSolution.QueryRule();
                    rule.ReadXml(reader);
                    // The replacement keeps the current rule's name, so the name stays unique and
                    // other references to that name are unchanged.
                    rule.Name = current.Name;

                    int ind = parent.Rules.IndexOfObject(current);
                    // Removing and inserting at the same index keeps the rule's position in the
                    // group.
                    parent.Rules.RemoveAt(ind);
                    parent.Rules.Insert(ind, rule);

                    // The existing node is rebuilt in place for the new rule instead of a new node
                    // being created.
                    BuildQueryRuleNode(aNode, rule, rule);
                    PrepareTreeUpdate(aNode, rule);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }
        #endregion


        #region Commands

        #region CmAddNew
        protected void CmAddNewQueryRule(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            AlfaExplNode node = SelectedNode;
            // The selected node is expected to be a group, since this command is only offered on
            // group menus.
            ITPlanSolution.QueryRuleGroup.QueryGroupControl parent = (ITPlanSolution.QueryRuleGroup.QueryGroupControl)node.Tag;
            if (parent == null)
                return;

            ITPlanSolution.QueryRule rule = new ITPlanSolution.QueryRule();
            // New rules are named from the base "Rule" through GetUniqueName, so names stay
            // distinct within the group.
            rule.Name = parent.Rules.GetUniqueName("Rule");
            parent.Rules.Add(rule);

            CreateQueryRuleNode(node, rule, rule);
            PrepareTreeUpdate(node, rule);
        }
        #endregion

        #region CmDelete
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            if (node == null)
                return;

            // The rule is removed from its group's Rules list only when the parent node holds a
            // group.
            if (node.Tag is ITPlanSolution.QueryRule)
            {
                ITPlanSolution.QueryRule current = (ITPlanSolution.QueryRule)node.Tag;
                if (node.Parent.Tag is ITPlanSolution.QueryRuleGroup.QueryGroupControl)
                    ((ITPlanSolution.QueryRuleGroup.QueryGroupControl)node.Parent.Tag).Rules.RemoveObject(current);
            }

            // The tree node is deleted for any selected node, whether or not a rule was removed
            // above.
            DeleteOneNode(node);
        }
        #endregion
        #endregion
    }


}
