/*
 * Edits the configuration of a diagram-view report control in a web designer tree. On entering a
 * view, it finds the first Presentation/Diagram control, reads that control's XML into a
 * DiagramViewReportDef held in the report field, and loads indicator type names from the database.
 * On exit with a positive result, it writes that object back into the control. RescanTree rebuilds
 * an explorer tree whose node Tags are the report, its views, four group-name strings per view,
 * and the items, queries, indicator rules and filter rules inside them. Menu commands change the
 * report collections first and then rebuild or delete the affected nodes; property grid edits come
 * back through OnNodeChanged.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlanSolution;
using PrideRen.Expand;

namespace FenmeTo
{
   /// <summary>
   /// Every handler in this class decides what to do by a node's Tag. That Tag is either a report
   /// object or one of the four group constants, so a node and the object it stands for must always
   /// be set together through SetNodeProperties.
   /// </summary>
   [AlfaClassAttribute("EditorHandler")]
   public class DiagramViewReportDesignerWeb : WebReportDesignerBase
   {
      /// <summary>
      /// Working copy of the report configuration. It is created from the control XML in
      /// OnEnterView, replaced as a whole when a full report is pasted, and written back to
      /// controlDef.XmlDef in OnExitView. It stays null when the view has no diagram control, and
      /// OnExitView then writes nothing.
      /// </summary>
      private DiagramViewReportDef report;
      /// <summary>
      /// Each group constant is both the Tag that identifies a group node and, through
      /// SolTr.Translate, the source of its label. Changing a value changes both the lookup key
      /// used by GetGroupNode and the menus, and the untranslated text.
      /// </summary>
      private const string QueriesNode = "Queries";
      private const string RulesNode = "Indicator Rules";
      private const string FiltersNode = "Diagram Filters";
      private const string ItemsNode = "Custom Diagram View Items";

      /// <summary>
      /// Maps each IndicatorType row reference to "EvaluationName/IndicatorName". For example,
      /// evaluation "Risk" with indicator "Cost" is stored as "Risk/Cost". It is filled by
      /// CreateIndicatorHash.
      /// </summary>
      private System.Collections.Hashtable indTypeHash = new System.Collections.Hashtable();
      /// <summary>
      /// Maps an evaluation type name to an AlfaStrArray of the indicator type names under it. It
      /// is handed to ReportIndicatorRuleDescriptor so the indicator rule grid can offer them.
      /// </summary>
      private System.Collections.Hashtable evTypeHash = new System.Collections.Hashtable();
      /// <summary>
      /// Names of all controls in the view definition, captured in OnEnterView and passed to the
      /// filter rule descriptor. It is an empty array until OnEnterView has run.
      /// </summary>
      private AlfaStrArray viewControls = new AlfaStrArray();

      public DiagramViewReportDesignerWeb()
      {
      }

      /// <summary>
      /// Entry hook of the editor. The control scan stops at the first control whose Type is
      /// "Presentation" and whose SubType is "Diagram". When no such control exists, report is not
      /// created and the indicator hashes stay unfilled. Any exception, from the XML read as well
      /// as from the database query, is recorded on the view's ErrorState instead of propagating to
      /// the caller.
      /// </summary>
      [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         // View has to have a diagram control in order for this editor to be used (standard edit = Presentation)
         try
         {
            InitBase(aView);
            AlfaViewDef viewDef = alfaReport.ViewDef;
            // A report without a view definition gets a custom report view created through ms, so
            // the control scan below has a definition to read.
            if (viewDef == null)
               viewDef = alfaReport.CreateCustomReportView(ms);

            AlfaControlDefArray cntrlAry = viewDef.GetAllControls();
            // The names are taken from the full control list before the search, so they cover
            // every control and not just the diagram.
            viewControls = cntrlAry.GetControlNames();

            for (int i = 0; i < cntrlAry.Count; i++)
            {
               AlfaControlDef def = cntrlAry[i];
               if (def.Type.Equals("Presentation") && def.SubType.Equals("Diagram"))
               {
                  controlDef = def;
                  break;
               }
            }

            if (controlDef != null)
            {
               report = new DiagramViewReportDef();
               // Read the xml and create the object containing all report configuration
               report.ReadXml(controlDef.XmlDef);
               // The name comes from the report being edited, not from the stored XML, so the root
               // node shows the report's current name.
               report.Name = alfaReport.Name;

               // Only runs when a diagram control was found. It fills evTypeHash and indTypeHash,
               // which the indicator rule property grid reads.
               CreateIndicatorHash();
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// When bRes is false the edit was not accepted, so nothing is serialized and the control
      /// keeps its earlier XML. Otherwise the whole report object, including anything added,
      /// deleted or pasted during the session, replaces XmlDef and the changed report is handed to
      /// reportDesigner.
      /// </summary>
      [AlfaMethodAttribute("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
         if (!bRes)
            return;

         try
         {
            if (controlDef != null && report != null)
            {
               // Serialize the report configutation object to xml and store it
               controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
#pragma warning disable CS0618
               reportDesigner.SetChanges(alfaReport);
#pragma warning restore CS0618
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// Builds the context menu for the clicked node by its Tag. The report root offers a new
      /// diagram view. A view offers all four child kinds. A group string offers only the kind it
      /// holds, and leaf objects get no add entries. Every node then gets the clipboard entry plus
      /// cut, copy, paste and delete items, whose state the Ce* methods set. The command strings
      /// match the names of the Cm methods in the MenuEvents region.
      /// </summary>
      [AlfaMethodAttribute("EditorHandler", "OnGetExplorerMenu")]
      public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
      {
         base.OnGetExplorerMenu(anObject, aNode, aMenu);

         WebDesignerMenuItem item = null;

         if (aNode.Tag is DiagramViewReportDef) // The report
         {
            item = aMenu.AddItem(SolTr.Translate("Add New Diagram View"), "CmAddNewDiagramView");
            aMenu.AddSeparator();
         }
         else if (aNode.Tag is CustomDiagramViewDef)
         {
            item = aMenu.AddItem(SolTr.Translate("Add New Diagram View Item"), "CmAddNewDiagramViewItem");
            item = aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
            item = aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
            item = aMenu.AddItem(SolTr.Translate("Add New Filter Rule"), "CmAddNewFilterRule");
            aMenu.AddSeparator();
         }
         else if (aNode.Tag is CustomDiagramViewItem || aNode.Tag is ReportIndicatorRule || aNode.Tag is ReportQueryDef)
         {
            // An item under the view
         }
         else if (aNode.Tag is string) // A group
         {
            string group = aNode.Tag as string;
            if (group == ItemsNode)
            {
               item = aMenu.AddItem(SolTr.Translate("Add New Diagram View Item"), "CmAddNewDiagramViewItem");
               aMenu.AddSeparator();
            }
            else if (group == QueriesNode)
            {
               item = aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
               aMenu.AddSeparator();
            }
            else if (group == RulesNode)
            {
               item = aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
               aMenu.AddSeparator();
            }
            else if (group == FiltersNode)
            {
               item = aMenu.AddItem(SolTr.Translate("Add New Filter Rule"), "CmAddNewFilterRule");
               aMenu.AddSeparator();
            }
         }

         // This part runs for every Tag, including the leaf branch that adds nothing above.
         aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
         aMenu.AddSeparator();
         item = aMenu.CreateCutItem();
         CeCut(item);
         item = aMenu.CreateCopyItem();
         CeCopy(item);
         item = aMenu.CreatePasteItem();
         CePaste(item);
         item = aMenu.CreateDeleteItem();
         CeDelete(item);
      }

      /// <summary>
      /// Supplies the confirmation text for a command before it runs. A paste is run directly here,
      /// so its question comes from the PasteIn methods, which set ev.Message while ev.Result is
      /// still blank. For cut and delete, the message is chosen by the selected node's Tag; the
      /// report root and group nodes match no branch and leave ev.Message unset. Errors go to the
      /// tree's ErrorState.
      /// </summary>
      [AlfaMethodAttribute("EditorHandler", "OnGetCommandPrompt")]
      public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
      {
         try
         {
            if (aCmd == "CmPaste")
               CmPaste(ev);
            else if (aCmd == "CmCut" || aCmd == "CmDelete")
            {
               AlfaExplNode node = SelectedNode;

               if (node == null)
                  return;

               if (node.Tag is CustomDiagramViewDef)
                  ev.Message = SolTr.Translate("Would you like to delete the diagram view?");
               else if (node.Tag is CustomDiagramViewItem)
                  ev.Message = SolTr.Translate("Would you like to delete the diagram view item?");
               else if (node.Tag is CustomDiagramViewFilterRule)
                  ev.Message = SolTr.Translate("Would you like to delete the diagram view filter rule?");
               else if (node.Tag is ReportIndicatorRule)
                  ev.Message = SolTr.Translate("Would you like to delete the indicator rule?");
               else if (node.Tag is ReportQueryDef)
                  ev.Message = SolTr.Translate("Would you like to delete the query?");
            }
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }

      // This function reads the indicator table and adds the evaluation type and indicator type to the hash.
      // The reference of the indicator type is used as key. It also creates a hash collection of indicator type name and
      // measurement type name that are used for sorting.
      // This function is used for creating the property grid in the diagram view indicator rule node.
      private void CreateIndicatorHash()
      {
         // Read the evaluation type and indicator type name from the indicator table
         AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
         // The inner join drops indicator types that have no matching evaluation type, so such
         // types never reach either hash.
         sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";

         AlfaDataSet ds = ms.GetDataSet(sql);

         // Get the column index for each field.
         int evIdx = ds.GetColIndex("EvaluationType.Name");
         int indIdx = ds.GetColIndex("IndicatorType.Name");

         for (int i = 0; i < ds.Count; i++)
         {
            AlfaReference refStr = ds[i].Reference;
            string evName = ds[i].GetString(evIdx, false);
            string indName = ds[i].GetString(indIdx, false);
            // For example, evaluation "Risk" with indicator "Cost" gives "Risk/Cost", so
            // indicators sort grouped by evaluation name.
            string hashStr = evName + "/" + indName; // The string is used for sorting

            // The full indicator string is stored in the type hash. Use the reference as key
            indTypeHash[refStr] = hashStr;

            // A Hashtable returns null for a missing key, so the first row of a new evaluation
            // name creates and stores a new array. For example, rows (A,x), (A,y), (B,z) leave A
            // mapped to [x,y] and B mapped to [z].
            AlfaStrArray allInd = (AlfaStrArray)evTypeHash[evName];

            if (allInd == null)
            {
               allInd = new AlfaStrArray();
               evTypeHash[evName] = allInd;
            }

            // The indicator type string is stored in the string array. 
            allInd.Adjoin(indName);
         }
      }

      /// <summary>
      /// Rebuilds the whole tree from the report field and tries to keep aSelObj selected. The
      /// Create* helpers set SelectedNode when the object they build is the same reference as
      /// aSelObj. After the build, SelectedNode's Tag therefore equals aSelObj only if that object
      /// is still in the report; otherwise the root is selected. Errors are collected in errors
      /// rather than thrown.
      /// </summary>
      protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
      {
         try
         {
            dTree = aTree;

            // The tree root is cleared
            errors.Clear();
            (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

            // Create the tree node at the root
            reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
            // Store the report configuration object in the tag field.
            reportRoot.Tag = report;
            // Create and populate the whole diagrma view report node structure
            BuildReportNode(reportRoot, report, aSelObj);
            // Set the on demand node icon to expanded
            reportRoot.IsExpanded = true;
            // The root is selected after BuildReportNode unless a node for aSelObj was selected
            // during the build.
            if (SelectedNode == null || SelectedNode.Tag != aSelObj)
               SelectNode(reportRoot);
         }
         catch (Exception e)
         {
            errors.Add(e.Message);
         }
      }

      /// <summary>
      /// Pairs a tree node with its object by setting Tag, label, icon and HasMenu according to the
      /// object's type. The report, views and filter rules show their Name, while items, indicator
      /// rules and queries show ToString(). A string that is none of the four group constants, or
      /// an object of any other type, leaves the node as it was.
      /// </summary>
      private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
      {
         if (aSemObj is DiagramViewReportDef) // The report
         {
            DiagramViewReportDef def = (DiagramViewReportDef)aSemObj;
            // Store the object in the tag field
            aNode.Tag = def;
            aNode.Text = def.Name;
            aNode.Picture = "RDReport"; // The icon to show in the tree
            aNode.HasMenu = true;
         }
         else if (aSemObj is CustomDiagramViewDef)
         {
            CustomDiagramViewDef def = (CustomDiagramViewDef)aSemObj;
            aNode.Tag = def;
            aNode.Text = def.Name;
            aNode.Picture = "RDCell";
            aNode.HasMenu = true;
         }
         else if (aSemObj is CustomDiagramViewItem)
         {
            CustomDiagramViewItem def = (CustomDiagramViewItem)aSemObj;
            aNode.Tag = def;
            aNode.Text = def.ToString();
            aNode.Picture = "RDItem";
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
         else if (aSemObj is CustomDiagramViewFilterRule)
         {
            CustomDiagramViewFilterRule rule = (CustomDiagramViewFilterRule)aSemObj;
            aNode.Tag = rule;
            aNode.Text = rule.Name;
            aNode.Picture = "RDItem";
            aNode.HasMenu = true;
         }
         else if (aSemObj is ReportQueryDef)
         {
            ReportQueryDef query = (ReportQueryDef)aSemObj;
            aNode.Tag = query;
            aNode.Text = query.ToString();
            aNode.Picture = "Query.png";
            aNode.HasMenu = true;
         }
         else if (aSemObj is string)
         {
            // For a group
            if ((string)aSemObj == ItemsNode)
            {
               aNode.Tag = aSemObj;
               aNode.Text = SolTr.Translate(((string)aSemObj));
               aNode.Picture = "Folder.png";
               aNode.HasMenu = true;
            }
            else if ((string)aSemObj == QueriesNode)
            {
               aNode.Tag = aSemObj;
               aNode.Text = SolTr.Translate(((string)aSemObj));
               aNode.Picture = "Folder.png";
               aNode.HasMenu = true;
            }
            else if ((string)aSemObj == RulesNode)
            {
               aNode.Tag = aSemObj;
               aNode.Text = SolTr.Translate(((string)aSemObj));
               aNode.Picture = "Folder.png";
               aNode.HasMenu = true;
            }
            else if ((string)aSemObj == FiltersNode)
            {
               aNode.Tag = aSemObj;
               aNode.Text = SolTr.Translate(((string)aSemObj));
               aNode.Picture = "Folder.png";
               aNode.HasMenu = true;
            }
         }
      }

      #region FillTree

      /// <summary>
      /// Clears and refills a report node, adding one child per view in the order of anObj.Views
      /// and building each down to its leaves. aSelObj is only passed down for the selection match;
      /// no branch here selects the report node itself.
      /// </summary>
      private void BuildReportNode(AlfaExplNode aNode, DiagramViewReportDef anObj, object aSelObj)
      {
         aNode.ClearNodes();
         SetNodeProperties(aNode, anObj);

         foreach (CustomDiagramViewDef view in anObj.Views)
         {
            CreateCustomDiagramViewNode(aNode, view, aSelObj);
         }
      }

      /// <summary>
      /// Creates the child node, marks it selected when anObj is aSelObj by reference, and then
      /// fills it. The items, queries, indicator rules and filter rules below follow the same
      /// create-select-build steps.
      /// </summary>
      private void CreateCustomDiagramViewNode(AlfaExplNode aParentNode, CustomDiagramViewDef anObj, object aSelObj)
      {
         AlfaExplNode curNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
         if (anObj == aSelObj)
            SelectedNode = curNode;
         BuildCustomDiagramViewNode(curNode, anObj, aSelObj);
      }

      /// <summary>
      /// Rebuilds a view node from scratch with four group children in a fixed order: items,
      /// queries, indicator rules, filter rules. The groups are created even when their collections
      /// are empty, which lets the add commands find them with GetGroupNode. Paste methods call
      /// this on an existing view node so a newly added child appears and is selected.
      /// </summary>
      private void BuildCustomDiagramViewNode(AlfaExplNode aNode, CustomDiagramViewDef anObj, object aSelObj)
      {
         aNode.ClearNodes();
         SetNodeProperties(aNode, anObj);

         // Create a group that contains all the items created under the diagram view
         AlfaExplNode groupNode = null;

         groupNode = CreateGroupNode(aNode, ItemsNode);
         foreach (CustomDiagramViewItem item in anObj.Items)
         {
            CreateCustomDiagramViewItemNode(groupNode, item, aSelObj);
         }

         groupNode = CreateGroupNode(aNode, QueriesNode);
         foreach (ReportQueryDef query in anObj.Queries)
         {
            CreateQueryNode(groupNode, query, aSelObj);
         }

         groupNode = CreateGroupNode(aNode, RulesNode);
         foreach (ReportIndicatorRule rule in anObj.IndicatorRules)
         {
            CreateIndicatorRuleNode(groupNode, rule, aSelObj);
         }

         groupNode = CreateGroupNode(aNode, FiltersNode);
         foreach (CustomDiagramViewFilterRule rule in anObj.FilterRules)
         {
            CreateCustomDiagramViewFilterRuleNode(groupNode, rule, aSelObj);
         }
      }

      /// <summary>
      /// The label given to CreateNode is replaced at once by SetNodeProperties with the translated
      /// group text.
      /// </summary>
      private AlfaExplNode CreateGroupNode(AlfaExplNode aParentNode, string aGroup)
      {
         AlfaExplNode node = aParentNode.CreateNode(aGroup) as AlfaExplNode;
         SetNodeProperties(node, aGroup);
         return node;
      }

      private void CreateCustomDiagramViewItemNode(AlfaExplNode aParentNode, CustomDiagramViewItem anObj, object aSelObj)
      {
         AlfaExplNode curNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
         if (anObj == aSelObj)
            SelectedNode = curNode;
         BuildCustomDiagramViewItemNode(curNode, anObj, aSelObj);
      }

      /// <summary>
      /// An item node has no children. Clearing first means rebuilding an existing node, as
      /// PasteInDiagramViewItem does, drops any old subnodes before the properties are set again.
      /// </summary>
      private void BuildCustomDiagramViewItemNode(AlfaExplNode aNode, CustomDiagramViewItem anObj, object aSelObj)
      {
         aNode.ClearNodes();
         SetNodeProperties(aNode, anObj);
      }

      private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
      {
         AlfaExplNode curNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
         if (anObj == aSelObj)
            SelectedNode = curNode;
         BuildQueryNode(curNode, anObj, aSelObj);
      }

      /// <summary>
      /// Declared with AlfaSearchEntry, which the ReportQueryDef arguments from CreateQueryNode and
      /// PasteInReportQuery are passed as. SetNodeProperties still dispatches on the runtime type.
      /// </summary>
      private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
      {
         aNode.ClearNodes();
         SetNodeProperties(aNode, anObj);
      }

      private void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
      {
         AlfaExplNode curNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
         if (anObj == aSelObj)
            SelectedNode = curNode;
         BuildIndicatorRuleNode(curNode, anObj, aSelObj);
      }

      private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
      {
         aNode.ClearNodes();
         SetNodeProperties(aNode, anObj);
      }

      private void CreateCustomDiagramViewFilterRuleNode(AlfaExplNode aParentNode, CustomDiagramViewFilterRule anObj, object aSelObj)
      {
         AlfaExplNode curNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
         if (anObj == aSelObj)
            SelectedNode = curNode;
         BuildCustomDiagramViewFilterRuleNode(curNode, anObj, aSelObj);
      }

      private void BuildCustomDiagramViewFilterRuleNode(AlfaExplNode aNode, CustomDiagramViewFilterRule anObj, object aSelObj)
      {
         aNode.ClearNodes();
         SetNodeProperties(aNode, anObj);
      }

      // Go up in the tree to find the report config object
      private DiagramViewReportDef GetCurrentReport(AlfaExplNode aNode)
      {
         // When no node of that type is found the result is null, and callers such as CmDelete use
         // that to do nothing.
         AlfaExplNode curNode = GetCurrentTypeNode(aNode, typeof(DiagramViewReportDef));

         if (curNode != null)
            return curNode.Tag as DiagramViewReportDef;
         else
            return null;
      }

      // Go up in the tree to find the diagram view object
      private CustomDiagramViewDef GetCurrentDiagramView(AlfaExplNode aNode)
      {
         // Null for the report root, because no view lies above it. The add commands then return
         // without creating anything.
         AlfaExplNode curNode = GetCurrentTypeNode(aNode, typeof(CustomDiagramViewDef));

         if (curNode != null)
            return curNode.Tag as CustomDiagramViewDef;
         else
            return null;
      }

      // Get the group node (with matching name)
      private AlfaExplNode GetGroupNode(AlfaExplNode aNode, string aGroup)
      {
         // Check if the selected node is the group
         if (aNode.Tag is string && (string)aNode.Tag == aGroup)
            return aNode;

         // Check if the selected node has the group as a child
         foreach (AlfaExplNode node in aNode.Nodes)
         {
            // Only direct children are searched. From a leaf item, rule or query, nothing is found
            // and null is returned, so the add commands work only on a view node or on the
            // matching group node itself.
            if (node.Tag is string)
            {
               if ((string)node.Tag == aGroup)
                  return node;
            }
         }

         return null;
      }

      #endregion

      #region PropertyGrid

      /// <summary>
      /// Shows the selected node's object in the property grid, picking the descriptor class by
      /// Tag. The grid is cleared first, so group nodes and other tags leave it empty. Each
      /// descriptor's OnMemberChangeEvent is wired to OnNodeChanged, which is how grid edits reach
      /// the tree. The indicator rule descriptor gets evTypeHash and the filter rule descriptor
      /// gets viewControls, so both come from whatever OnEnterView loaded.
      /// </summary>
      protected override void SetPropertyGridObject(AlfaExplNode aNode)
      {
         // Returns before clearing anything when there is no grid or no node, so the previous
         // SelectedObject stays in place in those cases.
         if (dTree.Grid == null)
            return;
         if (aNode == null)
            return;

         dTree.Grid.SelectedObject = null;
         AlfaObjDescriptor objDescr = null;
         if (aNode.Tag is DiagramViewReportDef)
         {
            DiagramViewReportDef def = (DiagramViewReportDef)aNode.Tag;
            objDescr = new DiagramViewReportDescriptor(dTree.Grid, def);

            dTree.Grid.SelectedObject = objDescr;
            objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
         }
         else if (aNode.Tag is CustomDiagramViewDef)
         {
            CustomDiagramViewDef def = (CustomDiagramViewDef)aNode.Tag as CustomDiagramViewDef;
            objDescr = new CustomDiagramViewDefDescriptor(dTree.Grid, def);
            dTree.Grid.SelectedObject = objDescr;
            objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
         }
         else if (aNode.Tag is CustomDiagramViewItem)
         {
            CustomDiagramViewItem def = aNode.Tag as CustomDiagramViewItem;
            objDescr = new CustomDiagramViewItemDescriptor(dTree.Grid, def);
            dTree.Grid.SelectedObject = objDescr;
            objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
         }
         else if (aNode.Tag is ReportIndicatorRule)
         {
            ReportIndicatorRule def = (ReportIndicatorRule)aNode.Tag;
            // We need the hash that contans all indicator type as the evaluation method category is created in the property grid
            objDescr = new ReportIndicatorRuleDescriptor(dTree.Grid, def, evTypeHash);

            dTree.Grid.SelectedObject = objDescr;
            objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
         }
         else if (aNode.Tag is CustomDiagramViewFilterRule)
         {
            CustomDiagramViewFilterRule rule = aNode.Tag as CustomDiagramViewFilterRule;
            objDescr = new CustomDiagramViewFilterRuleDescriptor(dTree.Grid, rule, viewControls);
            dTree.Grid.SelectedObject = objDescr;
            objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
         }
         else if (aNode.Tag is ReportQueryDef)
         {
            ReportQueryDef def = (ReportQueryDef)aNode.Tag;
            objDescr = new ReportQueryBaseDescriptor(dTree.Grid, def);
            dTree.Grid.SelectedObject = objDescr;
            objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
         }
      }

      // This event handler is called when one of the properties in the diagram view report is changed
      public void OnNodeChanged(object sender, AlfaDEventArgs e)
      {
         // The changed object is taken from SelectedNode, not from sender; with nothing selected
         // the change is not reflected in the tree.
         AlfaExplNode node = SelectedNode;
         if (node == null)
            return;

         object semObj = node.Tag;

         // ChangeTechInfo is called on every property change of such an object, before the rename
         // check below.
         if (semObj is IIxviDexInfo)
            ((IIxviDexInfo)semObj).TechInfo.ChangeTechInfo();

         DiagramViewReportDef anObj = GetCurrentReport(node);

         // Only Name, ClassName and MapName refresh the node. For example, editing a view's Name
         // relabels its node through SetNodeProperties, while other properties change just the
         // object.
         if (e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
         {
            PrepareTreeUpdate(node, node.Tag);

            // Show the new name and image in the tree
            SetNodeProperties(node, node.Tag);
         }
      }

      #endregion

      private void ClearChildNodes(AlfaExplNode aNode)
      {
         if (aNode.HasSubNodes)
            aNode.Nodes.Clear();
      }

      #region CommandMenu edit commands

      /// <summary>
      /// Delete is disabled for the report root and for group nodes, since CmDelete has no
      /// collection to remove them from. For any other node, the item gets whatever state CeCopy
      /// gives it.
      /// </summary>
      protected override void CeDelete(WebDesignerMenuItem anItem)
      {
         if (dTree.SelectedNode.Tag is DiagramViewReportDef || dTree.SelectedNode.Tag is string)
         {
            anItem.Enabled = false;
            return;
         }
         CeCopy(anItem);
      }

      /// <summary>
      /// Removes the selected object from the collection that owns it and then deletes its node, so
      /// the model and the tree change together without a rescan. Views belong to report.Views;
      /// every other kind belongs to the enclosing view found through GetCurrentDiagramView. The
      /// local report is found from the node's ancestors.
      /// </summary>
      protected override void CmDelete(PresentationEvent ev)
      {
         AlfaExplNode selNode = SelectedNode;
         if (selNode == null)
            return;

         DiagramViewReportDef report = GetCurrentReport(selNode);
         if (report == null)
            return;

         CustomDiagramViewDef diagramView = GetCurrentDiagramView(selNode);

         object selObj = selNode.Tag;
         if (selObj is CustomDiagramViewDef)
            report.Views.RemoveObject((CustomDiagramViewDef)selObj);
         else if (selObj is CustomDiagramViewItem)
            diagramView.Items.RemoveObject((CustomDiagramViewItem)selObj);
         else if (selObj is CustomDiagramViewFilterRule)
            diagramView.FilterRules.RemoveObject((CustomDiagramViewFilterRule)selObj);
         else if (selObj is ReportIndicatorRule)
            diagramView.IndicatorRules.RemoveObject((ReportIndicatorRule)selObj);
         else if (selObj is ReportQueryDef)
            diagramView.Queries.RemoveObject((ReportQueryDef)selObj);

         DeleteOneNode(selNode);
      }

      /// <summary>
      /// Dispatches a paste by the target node's Tag. A group string also needs a parent, because
      /// the group paste rebuilds that parent view node. Each target either replaces itself with a
      /// pasted element of its own kind or, for the report, views and groups, adds a pasted child.
      /// </summary>
      protected override void PasteReportObject(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         object semObj = aNode.Tag;

         if (semObj is DiagramViewReportDef)
            PasteInReport(ev, reader, aNode);
         else if (semObj is CustomDiagramViewDef)
            PasteInDiagramView(ev, reader, aNode);
         else if (semObj is string && aNode.Parent != null)
            PasteInDiagramViewGroup(ev, reader, aNode);
         else if (semObj is CustomDiagramViewItem)
            PasteInDiagramViewItem(ev, reader, aNode);
         else if (semObj is CustomDiagramViewFilterRule)
            PasteInDiagramViewFilterRule(ev, reader, aNode);
         else if (semObj is ReportIndicatorRule)
            PasteInIndicatorRule(ev, reader, aNode);
         else if (semObj is ReportQueryDef)
            PasteInReportQuery(ev, reader, aNode);
      }

      /// <summary>
      /// Reads forward to the first element the report accepts. A whole DiagramViewReportDef
      /// replaces the report after confirmation, and a CustomDiagramViewDef is appended under a
      /// unique name. Other elements are skipped, and reaching the end of the reader without a
      /// match throws pasteErrorMsg.
      /// </summary>
      private void PasteInReport(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         DiagramViewReportDef curReport = aNode.Tag as DiagramViewReportDef;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
               if (reader.Name == "DiagramViewReportDef")
               {
                  // Replace the whole content of the report
                  if (string.IsNullOrWhiteSpace(ev.Result))
                  {
                     ev.Message = Tr.Translate("Would you like to replace the content of the report?");
                     return;
                  }

                  DiagramViewReportDef newReport = new DiagramViewReportDef();
                  newReport.ReadXml(reader);
                  // Only the name is kept from the current report; all other content comes from
                  // the pasted XML.
                  newReport.Name = curReport.Name; // It does not make sense that a report will get a new name

                  // The field is reassigned so OnExitView serializes the pasted report, and the
                  // root node is rebuilt from it.
                  report = newReport;
                  BuildReportNode(aNode, newReport, newReport);
                  PrepareTreeUpdate(aNode, newReport);
                  return;
               }
               else if (reader.Name == "CustomDiagramViewDef")
               {
                  // Adding a new diagram view in the report
                  CustomDiagramViewDef newDiagramView = new CustomDiagramViewDef();
                  newDiagramView.ReadXml(reader);
                  // GetUniqueName is asked against the existing views, so a pasted view does not
                  // take a name a sibling already uses.
                  newDiagramView.Name = curReport.Views.GetUniqueName(newDiagramView.Name);
                  curReport.Views.Add(newDiagramView);

                  // The whole report node is rebuilt so the new view node appears, and passing the
                  // new view as aSelObj selects it.
                  BuildReportNode(aNode, curReport, newDiagramView);
                  PrepareTreeUpdate(aNode, newDiagramView);
                  return;
               }
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }

      /// <summary>
      /// On a view node, a CustomDiagramViewDef element replaces the view in place after
      /// confirmation. A ViewItem, FilterRule, IndicatorRule or Query element is instead added to
      /// the matching collection under a unique name, and the whole view node is rebuilt with the
      /// new child selected. The first matching element decides which branch runs.
      /// </summary>
      private void PasteInDiagramView(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         DiagramViewReportDef report = GetCurrentReport(aNode);
         CustomDiagramViewDef curView = aNode.Tag as CustomDiagramViewDef;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
               if (reader.Name == "CustomDiagramViewDef")
               {
                  // Replace the whole content of the diagram view
                  if (string.IsNullOrWhiteSpace(ev.Result))
                  {
                     ev.Message = SolTr.Translate("Would you like to replace the content of the view?");
                     return;
                  }

                  CustomDiagramViewDef newView = new CustomDiagramViewDef();
                  newView.ReadXml(reader);
                  newView.Name = curView.Name;

                  // Removing and inserting at the same index keeps the view's position. For
                  // example, replacing the second of three views leaves the new one second in
                  // report.Views.
                  int indx = report.Views.IndexOfObject(curView);
                  report.Views.RemoveAt(indx);
                  report.Views.Insert(indx, newView);

                  BuildCustomDiagramViewNode(aNode, newView, newView);
                  PrepareTreeUpdate(aNode, newView);
                  return;
               }
               else if (reader.Name == "ViewItem")
               {
                  // Adding a new item in the diagram view
                  CustomDiagramViewItem newItem = new CustomDiagramViewItem();
                  newItem.ReadXml(reader);
                  newItem.Name = curView.Items.GetUniqueName(newItem.Name);
                  curView.Items.Add(newItem);

                  BuildCustomDiagramViewNode(aNode, curView, newItem);
                  PrepareTreeUpdate(aNode, newItem);
                  return;
               }
               else if (reader.Name == "FilterRule")
               {
                  // Adding a new filter rule in the diagram view
                  CustomDiagramViewFilterRule newRule = new CustomDiagramViewFilterRule();
                  newRule.ReadXml(reader);
                  newRule.Name = curView.FilterRules.GetUniqueName(newRule.Name);
                  curView.FilterRules.Add(newRule);

                  BuildCustomDiagramViewNode(aNode, curView, newRule);
                  PrepareTreeUpdate(aNode, newRule);
                  return;
               }
               else if (reader.Name == "IndicatorRule")
               {
                  // Adding a new indicator rule in the diagram view
                  ReportIndicatorRule newRule = new ReportIndicatorRule();
                  newRule.ReadXml(reader);
                  newRule.Name = curView.IndicatorRules.GetUniqueName(newRule.Name);
                  curView.IndicatorRules.Add(newRule);

                  BuildCustomDiagramViewNode(aNode, curView, newRule);
                  PrepareTreeUpdate(aNode, newRule);
                  return;
               }
               else if (reader.Name == "Query")
               {
                  // Adding a new report query in the diagram view
                  ReportQueryDef newQuery = new ReportQueryDef();
                  newQuery.ReadXml(reader);
                  newQuery.Name = curView.Queries.GetUniqueName(newQuery.Name);
                  curView.Queries.Add(newQuery);

                  BuildCustomDiagramViewNode(aNode, curView, newQuery);
                  PrepareTreeUpdate(aNode, newQuery);
                  return;
               }
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }

      /// <summary>
      /// Accepts only the element kind that belongs to the clicked group, for example a Query
      /// element on the Queries group. A mismatched element is skipped like any other and leads to
      /// the paste error if nothing later matches.
      /// </summary>
      private void PasteInDiagramViewGroup(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         CustomDiagramViewDef curView = GetCurrentDiagramView(aNode);

         string group = aNode.Tag as string;
         AlfaExplNode parent = aNode.Parent as AlfaExplNode;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
               if (reader.Name == "ViewItem" && group == ItemsNode)
               {
                  // Adding a new item in the diagram view
                  CustomDiagramViewItem newItem = new CustomDiagramViewItem();
                  newItem.ReadXml(reader);
                  newItem.Name = curView.Items.GetUniqueName(newItem.Name);
                  curView.Items.Add(newItem);

                  // The rebuild targets the parent view node, because BuildCustomDiagramViewNode
                  // recreates all four group nodes, including the one that was clicked.
                  BuildCustomDiagramViewNode(parent, curView, newItem);
                  PrepareTreeUpdate(aNode, newItem);
                  return;
               }
               else if (reader.Name == "FilterRule" && group == FiltersNode)
               {
                  // Adding a new filter rule in the diagram view
                  CustomDiagramViewFilterRule newRule = new CustomDiagramViewFilterRule();
                  newRule.ReadXml(reader);
                  newRule.Name = curView.FilterRules.GetUniqueName(newRule.Name);
                  curView.FilterRules.Add(newRule);

                  BuildCustomDiagramViewNode(parent, curView, newRule);
                  PrepareTreeUpdate(aNode, newRule);
                  return;
               }
               else if (reader.Name == "IndicatorRule" && group == RulesNode)
               {
                  // Adding a new indicator rule in the diagram view
                  ReportIndicatorRule newRule = new ReportIndicatorRule();
                  newRule.ReadXml(reader);
                  newRule.Name = curView.IndicatorRules.GetUniqueName(newRule.Name);
                  curView.IndicatorRules.Add(newRule);

                  BuildCustomDiagramViewNode(parent, curView, newRule);
                  PrepareTreeUpdate(aNode, newRule);
                  return;
               }
               else if (reader.Name == "Query" && group == QueriesNode)
               {
                  // Adding a new report query in the diagram view
                  ReportQueryDef newQuery = new ReportQueryDef();
                  newQuery.ReadXml(reader);
                  newQuery.Name = curView.Queries.GetUniqueName(newQuery.Name);
                  curView.Queries.Add(newQuery);

                  BuildCustomDiagramViewNode(parent, curView, newQuery);
                  PrepareTreeUpdate(aNode, newQuery);
                  return;
               }
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }

      /// <summary>
      /// Replaces an item in place: the pasted content takes the old item's name and its position
      /// in curView.Items, and only this leaf node is rebuilt. No child can be added under an item,
      /// so any element other than ViewItem is skipped.
      /// </summary>
      private void PasteInDiagramViewItem(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         CustomDiagramViewDef curView = GetCurrentDiagramView(aNode);
         CustomDiagramViewItem curItem = aNode.Tag as CustomDiagramViewItem;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "ViewItem")
            {
               // Replace the whole content of the diagram view item
               if (string.IsNullOrWhiteSpace(ev.Result))
               {
                  ev.Message = SolTr.Translate("Would you like to replace the content of the diagram view item?");
                  return;
               }

               CustomDiagramViewItem newItem = new CustomDiagramViewItem();
               newItem.ReadXml(reader);
               newItem.Name = curItem.Name;

               // The index comes from the current item object. For example, replacing the first of
               // two items keeps the new one first.
               int indx = curView.Items.IndexOfObject(curItem);
               curView.Items.RemoveAt(indx);
               curView.Items.Insert(indx, newItem);

               BuildCustomDiagramViewItemNode(aNode, newItem, newItem);
               PrepareTreeUpdate(aNode, newItem);
               return;
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }

      /// <summary>
      /// Same replace-in-place steps as for an item, applied to curView.FilterRules and only for a
      /// FilterRule element.
      /// </summary>
      private void PasteInDiagramViewFilterRule(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         CustomDiagramViewDef curView = GetCurrentDiagramView(aNode);
         CustomDiagramViewFilterRule curRule = aNode.Tag as CustomDiagramViewFilterRule;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "FilterRule")
            {
               // Replace the whole content of the diagram view filter rule
               if (string.IsNullOrWhiteSpace(ev.Result))
               {
                  ev.Message = SolTr.Translate("Would you like to replace the content of the diagram view filter rule?");
                  return;
               }

               CustomDiagramViewFilterRule newRule = new CustomDiagramViewFilterRule();
               newRule.ReadXml(reader);
               newRule.Name = curRule.Name;

               int indx = curView.FilterRules.IndexOfObject(curRule);
               curView.FilterRules.RemoveAt(indx);
               curView.FilterRules.Insert(indx, newRule);

               BuildCustomDiagramViewFilterRuleNode(aNode, newRule, newRule);
               PrepareTreeUpdate(aNode, newRule);
               return;
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }


      /// <summary>
      /// Same replace-in-place steps, applied to curView.IndicatorRules and only for an
      /// IndicatorRule element. The confirmation text here is translated through Tr.
      /// </summary>
      private void PasteInIndicatorRule(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         CustomDiagramViewDef curView = GetCurrentDiagramView(aNode);
         ReportIndicatorRule curRule = aNode.Tag as ReportIndicatorRule;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "IndicatorRule")
            {
               // Replace the whole content of the indicator rule
               if (string.IsNullOrWhiteSpace(ev.Result))
               {
                  ev.Message = Tr.Translate("Would you like to replace the content of the indicator rule?");
                  return;
               }

               ReportIndicatorRule newRule = new ReportIndicatorRule();
               newRule.ReadXml(reader);
               newRule.Name = curRule.Name;

               int indx = curView.IndicatorRules.IndexOfObject(curRule);
               curView.IndicatorRules.RemoveAt(indx);
               curView.IndicatorRules.Insert(indx, newRule);

               BuildIndicatorRuleNode(aNode, newRule, newRule);
               PrepareTreeUpdate(aNode, newRule);
               return;
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }

      /// <summary>
      /// Same replace-in-place steps, applied to curView.Queries and only for a Query element.
      /// </summary>
      private void PasteInReportQuery(PresentationEvent ev, System.Xml.XmlReader reader, AlfaExplNode aNode)
      {
         CustomDiagramViewDef curView = GetCurrentDiagramView(aNode);
         ReportQueryDef curQuery = aNode.Tag as ReportQueryDef;

         while (reader.Read())
         {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Query")
            {
               // Replace the whole content of the report query
               if (string.IsNullOrWhiteSpace(ev.Result))
               {
                  ev.Message = Tr.Translate("Would you like to replace the content of the report query?");
                  return;
               }

               ReportQueryDef newQuery = new ReportQueryDef();
               newQuery.ReadXml(reader);
               newQuery.Name = curQuery.Name;

               int indx = curView.Queries.IndexOfObject(curQuery);
               curView.Queries.RemoveAt(indx);
               curView.Queries.Insert(indx, newQuery);

               BuildQueryNode(aNode, newQuery, newQuery);
               PrepareTreeUpdate(aNode, newQuery);
               return;
            }
         }

         throw new AlfaSolutionException(pasteErrorMsg);
      }

      #endregion

      #region MenuEvents

      /// <summary>
      /// Works from a view node or from the items group node, because both resolve the view upward
      /// and the group through GetGroupNode. The new item gets a unique name based on "Item" and is
      /// added to the model first. Its node is then created under the group and selected, because
      /// it is passed as aSelObj.
      /// </summary>
      protected void CmAddNewDiagramViewItem(PresentationEvent ev)
      {
         if (SelectedNode == null || SelectedNode.Tag == null)
            return;

         AlfaExplNode selNode = SelectedNode;

         CustomDiagramViewDef currentDiagramView = GetCurrentDiagramView(SelectedNode);
         if (currentDiagramView == null)
            return;

         AlfaExplNode parent = GetGroupNode(SelectedNode, ItemsNode);
         if (parent == null)
            return;

         // Create new view item object
         CustomDiagramViewItem item = new CustomDiagramViewItem();
         item.Name = currentDiagramView.Items.GetUniqueName("Item");
         currentDiagramView.Items.Add(item);

         CreateCustomDiagramViewItemNode(parent, item, item);
         PrepareTreeUpdate(selNode, item);
      }

      /// <summary>
      /// Same steps as adding an item, using FilterRules, the filters group and the base name
      /// "Filter Rule".
      /// </summary>
      protected void CmAddNewFilterRule(PresentationEvent ev)
      {
         if (SelectedNode == null || SelectedNode.Tag == null)
            return;

         AlfaExplNode selNode = SelectedNode;

         CustomDiagramViewDef currentDiagramView = GetCurrentDiagramView(SelectedNode);
         if (currentDiagramView == null)
            return;

         AlfaExplNode parent = GetGroupNode(SelectedNode, FiltersNode);
         if (parent == null)
            return;

         // Create new view filter rule object
         CustomDiagramViewFilterRule rule = new CustomDiagramViewFilterRule();
         rule.Name = currentDiagramView.FilterRules.GetUniqueName("Filter Rule");
         currentDiagramView.FilterRules.Add(rule);

         CreateCustomDiagramViewFilterRuleNode(parent, rule, rule);
         PrepareTreeUpdate(selNode, rule);
      }

      /// <summary>
      /// Same steps as adding an item, using IndicatorRules, the rules group and the base name
      /// "Indicator Rule".
      /// </summary>
      protected void CmAddNewIndicatorRule(PresentationEvent ev)
      {
         if (SelectedNode == null)
            return;

         AlfaExplNode selNode = SelectedNode;

         CustomDiagramViewDef currentDiagramView = GetCurrentDiagramView(SelectedNode);
         if (currentDiagramView == null)
            return;

         AlfaExplNode parent = GetGroupNode(SelectedNode, RulesNode);
         if (parent == null)
            return;

         ReportIndicatorRule ind = new ReportIndicatorRule();
         ind.Name = currentDiagramView.IndicatorRules.GetUniqueName("Indicator Rule");
         currentDiagramView.IndicatorRules.Add(ind);

         CreateIndicatorRuleNode(parent, ind, ind);
         PrepareTreeUpdate(selNode, ind);
      }

      /// <summary>
      /// Same steps as adding an item, using Queries, the queries group and the base name "Query".
      /// </summary>
      protected void CmAddNewQuery(PresentationEvent ev)
      {
         if (SelectedNode == null)
            return;

         AlfaExplNode selNode = SelectedNode;

         CustomDiagramViewDef currentDiagramView = GetCurrentDiagramView(SelectedNode);
         if (currentDiagramView == null)
            return;

         AlfaExplNode parent = GetGroupNode(SelectedNode, QueriesNode);
         if (parent == null)
            return;

         ReportQueryDef query = new ReportQueryDef();
         query.Name = currentDiagramView.Queries.GetUniqueName("Query");
         currentDiagramView.Queries.Add(query);

         CreateQueryNode(parent, query, query);
         PrepareTreeUpdate(selNode, query);
      }

      /// <summary>
      /// The menu offers this command only on the report root, whose Tag is the report, which is
      /// what the direct cast reads. The new view node is created under the root and built with its
      /// four empty groups, and it is selected because it is passed as aSelObj.
      /// </summary>
      protected void CmAddNewDiagramView(PresentationEvent ev)
      {
         if (SelectedNode == null)
            return;

         AlfaExplNode selNode = SelectedNode;

         DiagramViewReportDef report = (DiagramViewReportDef)SelectedNode.Tag;
         // Create new diagram view object
         CustomDiagramViewDef def = new CustomDiagramViewDef();
         def.Name = report.Views.GetUniqueName("Diagram View");
         report.Views.Add(def);

         // Create the tree node for the new diagram view
         CreateCustomDiagramViewNode(SelectedNode, def, def);
         PrepareTreeUpdate(selNode, def);
      }

      #endregion

   }
}
