/*
 * Edits a matrix-based diagram report inside the web report designer. OnEnterView finds the first
 * Presentation control of subtype Diagram or AffinityMatrix, reads its XML into the report field,
 * and loads indicator-type lookups from the model. OnExitView writes the report back to that
 * control when the view closes with a positive result. In between, RescanTree and the Create/Build
 * node methods mirror the report as an explorer tree whose node Tags are the report objects
 * themselves. Menu commands, property-grid edits, paste and delete all find their target through
 * the selected node's Tag and change the report model directly.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using static ITPlanSolution.CustomMatrixReportDef;

namespace FenmeTo
{
  /// <summary>
  /// Designer for map report based on matrix report
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class MatrixMapReportDesignerWeb : WebReportDesignerBase
  {
    #region Report
    /// <summary>
    /// Null until OnEnterView finds a matching control. PasteInReport can replace it with a new
    /// instance. OnExitView saves nothing while it is null.
    /// </summary>
    private MatrixDiagramReportDef report;
    #endregion 

    #region Indicators
    /// <summary>
    /// CreateIndicatorHash keys this by each IndicatorType row's reference. The value is the
    /// evaluation-type name, a slash, and the indicator-type name, for example "Risk/High".
    /// </summary>
    Hashtable indTypeHash = new Hashtable(); //hash of Indicator.Type to EvaluationType.Name
    /// <summary>
    /// Maps an evaluation-type name to the AlfaStrArray of indicator-type names under it. It is
    /// handed to ReportIndicatorRuleDescriptor so the property grid can offer those names.
    /// </summary>
    Hashtable evTypeHash  = new Hashtable(); //hash of EvaluationType.Name to list of indicator types
    #endregion

    public MatrixMapReportDesignerWeb()
    {
    }

    #region EditorHandler
    #region Service operations
    [AlfaMethod("EditorHandler", "OnEnterView")] 
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // Base initialization comes first; the lines below read inherited members such as ms,
        // alfaReport and Cntx.
        InitBase(aView); //init operation 
        CreateIndicatorHash();
        //
        AlfaViewDef vDef = alfaReport.ViewDef;
        // A report without a view definition gets a custom report view created from ms, so there
        // are always controls to scan.
        if (vDef == null)
          vDef = alfaReport.CreateCustomReportView(ms);
        AlfaControlDefArray controls = vDef.GetAllControls();
        // The scan stops at the first control with Type Presentation and SubType Diagram or
        // AffinityMatrix; later matches are ignored. If nothing matches, this loop leaves
        // controlDef untouched.
        for (int i = 0; i < controls.Count; i++)
        {
          AlfaControlDef cd = controls[i];
          if (cd.Type.Equals("Presentation"))
            if (cd.SubType.Equals("Diagram") || cd.SubType.Equals("AffinityMatrix"))
            {
              controlDef = cd;
              break;
            }
        }
        //initialize report from controlDef
        if (controlDef != null)
        {
          //create custom report object matrix rows and columns and cells
          report = new MatrixDiagramReportDef(Cntx.ModelSource);
          // After the XML is read, the report's Name and RenderType are taken from the alfa report
          // and the control subtype. Values stored in the XML for these two do not survive.
          report.ReadXml(controlDef.XmlDef);
          report.Name = alfaReport.Name;
          report.RenderType = controlDef.SubType;
        }
      }
      catch (Exception ex)
      {
        // Any failure during setup is recorded on the view instead of propagating. The report may
        // then be null or only partly read.
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
    
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A false result means the view closed without accepting, so nothing is written back.
      if (!bRes)
        return;
      try
      {
        //save current values for map report from render type and queries lists
        if (controlDef != null && report != null)
        {
          // The whole report is serialized back into the control. SubType is then set from
          // RenderType, so the control's subtype follows whatever RenderType holds. SetChanges
          // runs only after both are updated.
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
    #endregion

    #region ExplorerMenu
    /// <summary>
    /// The report node gets the three add-rule commands and a query group gets Add New Query. These
    /// command names match the Cm* handlers below. Every node gets Clipboard, Copy and Paste. Cut
    /// and Delete are offered only for nodes that are neither the report nor a query group, because
    /// those two kinds are not individual list entries.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
    public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
    {
      base.OnGetExplorerMenu(anObject, aNode, aMenu);
      WebDesignerMenuItem item = null;
      if (aNode.Tag is MatrixDiagramReportDef)
      {
        aMenu.AddItem(SolTr.Translate("Add New Color Rule"), "CmAddNewColorRule");
        aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
        aMenu.AddItem(SolTr.Translate("Add New Connection Rule"), "CmAddNewConnectionRule");
        aMenu.AddSeparator();
      }
      else if (aNode.Tag is SqlGroup)
      {
        aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
        aMenu.AddSeparator();
      }
      aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
      aMenu.AddSeparator();
      if (!(aNode.Tag is MatrixDiagramReportDef) && !(aNode.Tag is SqlGroup))
      {
        item = aMenu.CreateCutItem();
        CeCut(item);
      }
      item = aMenu.CreateCopyItem();
      CeCopy(item);

      item = aMenu.CreatePasteItem();
      CePaste(item);
      if (!(aNode.Tag is MatrixDiagramReportDef) && !(aNode.Tag is SqlGroup))
      {
        item = aMenu.CreateDeleteItem();
        CeDelete(item);
      }
    }
    #endregion 
    #endregion
    
    /// <summary>
    /// One query reads every IndicatorType joined to its EvaluationType and fills both tables. For
    /// example, evaluation type "Risk" with types "High" and "Low" gives evTypeHash["Risk"] =
    /// {High, Low} and two indTypeHash entries. A Hashtable indexer returns null for a missing key,
    /// which is how a new list is started.
    /// </summary>
    private void CreateIndicatorHash()
    {
      AlfaSql aSql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
      aSql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
      AlfaDataSet res = ms.GetDataSet(aSql);
      int EvTypeIndex = res.GetColIndex("EvaluationType.Name");
      int TypeIndex = res.GetColIndex("IndicatorType.Name");
      for (int i = 0; i < res.Count; i++)
      {
        AlfaReference itRef = res[i].Reference;
        String evTypeName = res[i].GetString(EvTypeIndex, false);
        String typeName = res[i].GetString(TypeIndex, false);
        String combName = evTypeName + "/" + typeName;
        indTypeHash[itRef] = combName;
        //
        AlfaStrArray types = (AlfaStrArray)evTypeHash[evTypeName];
        if (types == null)
        {
          types = new AlfaStrArray();
          evTypeHash[evTypeName] = types;
        }
        // Each indicator type name is added to its evaluation type's list, which the indicator
        // rule descriptor receives.
        types.Adjoin(typeName);
      }
    }

    #region Tree
    /// <summary>
    /// Discards the whole explorer tree and rebuilds it from the report field, with the root node's
    /// Tag being the report. aSelObj is passed down so the node holding that object is selected
    /// during the build. The root is selected afterwards. Exceptions are collected into errors as
    /// messages instead of being thrown.
    /// </summary>
    protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
    {
      try
      {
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
        errors.Add(ex.Message);
      }
    }

    /// <summary>
    /// Sets tree node properties according to the report object
    /// </summary>
    /// <param name="aNode"></param>
    /// <param name="aSemObj"></param>
    private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
    {
      // Binds a node to its model object, setting Tag, text, icon and menu flag by runtime type.
      // The report and groups show their Name; rules and queries show ToString(). An object of any
      // other type leaves the node unchanged. OnNodeChanged calls this again to refresh a label
      // after a rename.
      if (aSemObj is MatrixDiagramReportDef)
      {
        MatrixDiagramReportDef mReport = (MatrixDiagramReportDef)aSemObj;
        aNode.Tag = mReport;
        aNode.Text = mReport.Name;
        aNode.Picture = "RDReport";
        aNode.HasMenu = true;
      }
      else if (aSemObj is SqlGroup)
      {
        SqlGroup qGrp = (SqlGroup)aSemObj;
        aNode.Tag = qGrp;
        aNode.Text = qGrp.Name;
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
        ReportIndicatorRule indRule = (ReportIndicatorRule)aSemObj;
        aNode.Tag = indRule;
        aNode.Text = indRule.ToString();
        aNode.Picture = "RDIndicatorRule";
        aNode.HasMenu = true;
      }
      else if (aSemObj is ReportSizeRule)
      {
        ReportSizeRule sizeRule = (ReportSizeRule)aSemObj;
        aNode.Tag = sizeRule;
        aNode.Text = sizeRule.ToString();
        aNode.Picture = "SizeRule";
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
      else if (aSemObj is ReportConnectionRule)
      {
        ReportConnectionRule connRule = (ReportConnectionRule)aSemObj;
        aNode.Tag = connRule;
        aNode.Text = connRule.ToString();
        aNode.Picture = "ConnectionQuery.png";
        aNode.HasMenu = true;
      }
    }
    #endregion

    #region Report
    /// <summary>
    /// Build report to Explorer tree
    /// </summary>
    /// <param name="aNode"></param>
    /// <param name="anObj"></param>
    /// <param name="aSelObj"></param>
    private void BuildReportNode(AlfaExplNode aNode, MatrixDiagramReportDef anObj, object aSelObj)
    {
      // Fresh SqlGroup wrappers named Rows, Columns and Cells are made on every build over the
      // report's three query lists, and added before any rule nodes. Rules then follow in list
      // order, as color, connection and indicator rules.
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);
      // matrix query groups
      SqlGroup qGrp = null;
      qGrp = new SqlGroup("Rows", SolTr.Translate("Rows"), anObj.RowQueries);
      CreateSqlGroupNode(aNode, qGrp, aSelObj);
      qGrp = new SqlGroup("Columns", SolTr.Translate("Columns"), anObj.ColumnQueries);
      CreateSqlGroupNode(aNode, qGrp, aSelObj);
      qGrp = new SqlGroup("Cells", SolTr.Translate("Cells"), anObj.CellQueries);
      CreateSqlGroupNode(aNode, qGrp, aSelObj);
      // color rules list
      for (int i = 0; i < anObj.ColorRules.Count; i++)
      {
        ReportColorRule rule = (ReportColorRule)anObj.ColorRules[i];
        CreateColorRuleNode(aNode, rule, aSelObj);
      }
      // connection rules list
      for (int i = 0; i < anObj.ConnectionRules.Count; i++)
      {
        ReportConnectionRule rule = (ReportConnectionRule)anObj.ConnectionRules[i];
        CreateConnectionRuleNode(aNode, rule, aSelObj);
      } 
      // indicator rules list
      for (int i = 0; i < anObj.IndicatorRules.Count; i++)
      {
        ReportIndicatorRule rule = (ReportIndicatorRule)anObj.IndicatorRules[i];
        CreateIndicatorRuleNode(aNode, rule, aSelObj);
      }
    }
    #endregion

    #region Logic methods (inserts)
    /// <summary>
    /// Returns the index just after the last query-group or color-rule child, searching from the
    /// end; it returns 0 when there is none. For children [Rows, Columns, Cells, Color1, Conn1,
    /// Ind1], Color1 at index 3 gives 4, so a new color rule lands before Conn1.
    /// </summary>
    private int GetInsertPosition(AlfaExplNode aParentNode, ReportColorRule anObj)
    {
      int pos = 0;
      if (aParentNode.HasSubNodes)
      {
        for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
        {
          AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
          if (node.Tag is SqlGroup || node.Tag is ReportColorRule)
          {
            pos = i + 1;
            break;
          }
        }
      }
      return pos;
    }

    /// <summary>
    /// Same search, also counting connection rules. For [Rows, Columns, Cells, Color1, Conn1,
    /// Ind1], Conn1 at index 4 gives 5, which places the new rule ahead of the indicator rules.
    /// </summary>
    private int GetInsertPosition(AlfaExplNode aParentNode, ReportConnectionRule anObj)
    {
      int pos = 0;
      if (aParentNode.HasSubNodes)
      {
        for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
        {
          AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
          if (node.Tag is SqlGroup || node.Tag is ReportColorRule || node.Tag is ReportConnectionRule)
          {
            pos = i + 1;
            break;
          }
        }
      }
      return pos;
    }
    
    /// <summary>
    /// Counts all four kinds, so an indicator rule goes after the last group or rule node. This
    /// keeps indicator rules last among them.
    /// </summary>
    private int GetInsertPosition(AlfaExplNode aParentNode, ReportIndicatorRule anObj)
    {
      int pos = 0;
      if (aParentNode.HasSubNodes)
      {
        for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
        {
          AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
          if (node.Tag is SqlGroup || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || node.Tag is ReportConnectionRule)
          {
            pos = i + 1;
            break;
          }
        }
      }
      return pos;
    }
    
    /// <summary>
    /// Within a group node, it places a query after the last existing query child. An empty group
    /// gives 0.
    /// </summary>
    private int GetInsertPosition(AlfaExplNode aParentNode, ReportQueryDef anObj)
    {
      int pos = 0;
      if (aParentNode.HasSubNodes)
      {
        for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
        {
          AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
          if (node.Tag is ReportQueryDef)
          {
            pos = i + 1;
            break;
          }
        }
      }
      return pos;
    }
    #endregion 

    #region Crosstab query
    /// <summary>
    /// Groups are appended with CreateNode rather than positioned, because they are built before
    /// any rule. The comparison with aSelObj is by reference, since aSelObj is typed object.
    /// </summary>
    private void CreateSqlGroupNode(AlfaExplNode aParentNode, SqlGroup anObj, object aSelObj)
    {
      AlfaExplNode anode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
      if (anObj == aSelObj)
        SelectNode(anode);
      BuildSqlGroupNode(anode, anObj, aSelObj);
    }

    /// <summary>
    /// Drops existing children, refreshes the group's own node, then adds one node per query in
    /// list order.
    /// </summary>
    private void BuildSqlGroupNode(AlfaExplNode aNode, SqlGroup anObj, object aSelObj)
    {
      ClearChildNodes(aNode);
      SetNodeProperties(aNode, anObj);
      // child querys
      for (int i = 0; i < anObj.Queries.Count; i++)
      {
        ReportQueryDef qry = (ReportQueryDef)anObj.Queries[i];
        CreateQueryNode(aNode, qry, aSelObj);
      }
    }
    #endregion

    #region QueryDef
    /// <summary>
    /// Inserts the query at GetInsertPosition and selects it when it is the same object as aSelObj.
    /// </summary>
    private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
    {
      int pos = GetInsertPosition(aParentNode, anObj);
      AlfaExplNode anode = (AlfaExplNode)aParentNode.CreateInsertNode(pos, anObj.Name);
      if (anObj == aSelObj)
        SelectNode(anode);
      BuildQueryNode(anode, anObj, aSelObj);
    }

    /// <summary>
    /// Queries have no child nodes. SetNodeProperties still dispatches on the runtime type, so a
    /// ReportQueryDef gets the query icon.
    /// </summary>
    private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
    {
      ClearChildNodes(aNode);
      SetNodeProperties(aNode, anObj);
    }
    #endregion

    #region ConnectionRule
    /// <summary>
    /// Connection, color and indicator rule nodes follow the same pattern. Each is inserted at its
    /// type's position, selected when it is the aSelObj instance, and then labelled.
    /// </summary>
    private void CreateConnectionRuleNode(AlfaExplNode aParentNode, ReportConnectionRule anObj, object aSelObj)
    {
      int pos = GetInsertPosition(aParentNode, anObj);
      AlfaExplNode anode = (AlfaExplNode)aParentNode.CreateInsertNode(pos, anObj.Name);
      if (anObj == aSelObj)
        SelectNode(anode);
      BuildConnectionRuleNode(anode, anObj, aSelObj);
    }
   
    private void BuildConnectionRuleNode(AlfaExplNode aNode, ReportConnectionRule anObj, object aSelObj)
    {
      ClearChildNodes(aNode);
      SetNodeProperties(aNode, anObj);
      // no subnodes
    } 
    #endregion
    
    #region ColorRule
    private void CreateColorRuleNode(AlfaExplNode aParentNode, ReportColorRule anObj, object aSelObj)
    {
      int pos = GetInsertPosition(aParentNode, anObj);
      AlfaExplNode anode = (AlfaExplNode)aParentNode.CreateInsertNode(pos, anObj.Name);
      if (anObj == aSelObj)
        SelectNode(anode);
      BuildColorRuleNode(anode, anObj, aSelObj);
    }
    
    private void BuildColorRuleNode(AlfaExplNode aNode, ReportColorRule anObj, object aSelObj)
    {
      ClearChildNodes(aNode);
      SetNodeProperties(aNode, anObj);
      // no subnodes
    } 
    #endregion 

    #region IndicatorRule
    private void CreateIndicatorRuleNode(AlfaExplNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
    {
      int pos = GetInsertPosition(aParentNode, anObj);
      AlfaExplNode anode = (AlfaExplNode)aParentNode.CreateInsertNode(pos, anObj.Name);
      if (anObj == aSelObj)
        SelectNode(anode);
      BuildIndicatorRuleNode(anode, anObj, aSelObj);
    }

    private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj, object aSelObj)
    {
      ClearChildNodes(aNode);
      SetNodeProperties(aNode, anObj);
      // no subnodes
    }  
    #endregion

    /// <summary>
    /// Returns the Tag of the node GetCurrentTypeNode finds for the report type, or null when none
    /// is found.
    /// </summary>
    private MatrixDiagramReportDef GetCurrentReport(AlfaExplNode aNode)
    {
      AlfaExplNode reportNode = GetCurrentTypeNode(aNode, typeof(MatrixDiagramReportDef));
      if (reportNode != null)
        return (MatrixDiagramReportDef)reportNode.Tag;
      return null;
    }
    
    #region PropertyGridassigning
    /// <summary>
    /// The grid is cleared before the type switch, so a node of an unhandled type, such as a query
    /// group, leaves the grid empty. Report, color and connection descriptors route both member and
    /// method changes to OnNodeChanged. Indicator-rule and query descriptors route only member
    /// changes. The indicator descriptor also receives evTypeHash.
    /// </summary>
    protected override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      if (dTree.Grid == null)
        return;
      if (aNode == null)
        return;
      dTree.Grid.SelectedObject = null;
      AlfaObjDescriptor descriptor = null;
      //
      if (aNode.Tag is MatrixDiagramReportDef)
      {
        MatrixDiagramReportDef mReport = (MatrixDiagramReportDef)aNode.Tag;
        descriptor = new MatrixDiagramReportDescriptor(dTree.Grid, mReport);
        dTree.Grid.SelectedObject = descriptor;
        descriptor.OnMemberChangeEvent += OnNodeChanged;
        descriptor.OnMethodChangeEvent += OnNodeChanged;
      }
      else if (aNode.Tag is ReportColorRule)
      {
        ReportColorRule rule = (ReportColorRule)aNode.Tag;
        descriptor = new ReportColorRuleDescriptor(dTree.Grid, rule);
        dTree.Grid.SelectedObject = descriptor;
        descriptor.OnMemberChangeEvent += OnNodeChanged;
        descriptor.OnMethodChangeEvent += OnNodeChanged;
      }
      else if (aNode.Tag is ReportConnectionRule)
      {
        ReportConnectionRule rule = (ReportConnectionRule)aNode.Tag;
        descriptor = new ReportConnectionRuleDescriptor(dTree.Grid, rule);
        dTree.Grid.SelectedObject = descriptor;
        descriptor.OnMemberChangeEvent += OnNodeChanged;
        descriptor.OnMethodChangeEvent += OnNodeChanged;
      }
      else if (aNode.Tag is ReportIndicatorRule)
      {
        ReportIndicatorRule rule = (ReportIndicatorRule)aNode.Tag;
        descriptor = new ReportIndicatorRuleDescriptor(dTree.Grid, rule, evTypeHash);
        dTree.Grid.SelectedObject = descriptor;
        descriptor.OnMemberChangeEvent += OnNodeChanged;
      }
      else if (aNode.Tag is ReportQueryDef)
      {
        ReportQueryDef rule = (ReportQueryDef)aNode.Tag;
        descriptor = new ReportQueryBaseDescriptor(dTree.Grid, rule);
        dTree.Grid.SelectedObject = descriptor;
        descriptor.OnMemberChangeEvent += OnNodeChanged;
      }
    }
    #endregion

    #region TreeNodeChange
    /// <summary>
    /// Works on the currently selected node, not on the sender. Objects implementing IIxviDexInfo
    /// have their tech info updated on every change. Only a change to Name or ClassName relabels
    /// the node.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      AlfaExplNode aNode = dTree.SelectedNode;
      if (aNode == null)
        return;
      object data = aNode.Tag;
      if (data is IIxviDexInfo)
        ((IIxviDexInfo)data).TechInfo.ChangeTechInfo();


      MatrixDiagramReportDef rDef = GetCurrentReport(aNode);
      if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
        SetNodeProperties(aNode, aNode.Tag);
    }
    #endregion
    
    private void ClearChildNodes(AlfaExplNode aNode)
    {
      if (aNode.HasSubNodes)
        aNode.Nodes.Clear();
    }

    /// <summary>
    /// Delete is disabled on the report node. Any other node gets its Delete state from CeCopy, the
    /// same routine that sets up the Copy item. dTree.SelectedNode must be set when this runs.
    /// </summary>
    protected override void CeDelete(WebDesignerMenuItem anItem)
    {
      if (dTree.SelectedNode.Tag is MatrixDiagramReportDef)
      {
        anItem.Enabled = false;
        return;
      }
      CeCopy(anItem);
    }
    
    #region EvenHandlers
    /// <summary>
    /// The Tag is cast directly to the report type; this command is offered only on the report
    /// node. The new rule gets a name unique among the color rules, is added to the model, and is
    /// both inserted and selected in the tree before PrepareTreeUpdate.
    /// </summary>
    protected void CmAddNewColorRule(PresentationEvent ev)
    {
      //find report object
      if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
        return;
      AlfaExplNode node = dTree.SelectedNode;
      MatrixDiagramReportDef mReport = (MatrixDiagramReportDef)dTree.SelectedNode.Tag;
      if (mReport == null)
        return;
      ReportColorRule colorRule = new ReportColorRule();
      colorRule.Name = mReport.ColorRules.GetUniqueName("Color Rule");
      mReport.ColorRules.Add(colorRule);
      CreateColorRuleNode(node, colorRule, colorRule);
      PrepareTreeUpdate(node, colorRule);
    }
    
    /// <summary>
    /// Same steps as for color rules, using the report's ConnectionRules list and its unique
    /// naming.
    /// </summary>
    protected void CmAddNewConnectionRule(PresentationEvent ev)
    {
      //find report object
      if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
        return;
      AlfaExplNode node = dTree.SelectedNode;
      MatrixDiagramReportDef mReport = (MatrixDiagramReportDef)dTree.SelectedNode.Tag;
      if (mReport == null)
        return;
      ReportConnectionRule rule = new ReportConnectionRule();
      rule.Name = mReport.ConnectionRules.GetUniqueName("Connection Rule");
      mReport.ConnectionRules.Add(rule);
      CreateConnectionRuleNode(node, rule, rule);
      PrepareTreeUpdate(node, rule);
    }
    
    /// <summary>
    /// Same steps, using IndicatorRules. The new node goes after all group and rule nodes.
    /// </summary>
    protected void CmAddNewIndicatorRule(PresentationEvent ev)
    {
      //find report object
      if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
        return;
      AlfaExplNode node = dTree.SelectedNode;
      MatrixDiagramReportDef mReport = (MatrixDiagramReportDef)dTree.SelectedNode.Tag;
      if (mReport == null)
        return;
      ReportIndicatorRule indRule = new ReportIndicatorRule();
      indRule.Name = mReport.IndicatorRules.GetUniqueName("Indicator Rule");
      mReport.IndicatorRules.Add(indRule);
      CreateIndicatorRuleNode(node, indRule, indRule);
      PrepareTreeUpdate(node, indRule);
    }

    /// <summary>
    /// Offered only on query-group nodes. The query is added to that group's Queries list under a
    /// unique name, so it belongs to Rows, Columns or Cells according to the selected group.
    /// </summary>
    protected void CmAddNewQuery(PresentationEvent ev)
    {
      //find current tag corsstab query
      if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
        return;
      AlfaExplNode node = dTree.SelectedNode;
      SqlGroup qGrp = dTree.SelectedNode.Tag as SqlGroup;
      ReportQueryDef qry = new ReportQueryDef();
      qry.Name = qGrp.Queries.GetUniqueName("Query");
      qGrp.Queries.Add(qry);
      CreateQueryNode(node, qry, qry);
      PrepareTreeUpdate(node, qry);
    }
    #endregion 
    
    #region Paste Support
    /// <summary>
    /// Dispatches the clipboard XML by the Tag type of the paste target.
    /// </summary>
    protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
    {
      if (aNode.Tag is MatrixDiagramReportDef)
        PasteInReport(reader, aNode);
      if (aNode.Tag is ReportColorRule)
        PasteInColorRule(reader, aNode);
      if (aNode.Tag is ReportConnectionRule)
        PasteInConnectionRule(reader, aNode);
      if (aNode.Tag is ReportIndicatorRule)
        PasteInIndicatorRule(reader, aNode);
      if (aNode.Tag is ReportQueryDef)
        PasteInReportQuery(reader, aNode);
      if (aNode.Tag is SqlGroup)
        PasteInQueriesGroup(reader, aNode);
    }

    /// <summary>
    /// Pasting onto the report reads forward, skipping unrecognized elements, and stops after the
    /// first recognized one. A MatrixReportDef replaces the whole report but keeps the current
    /// name. A single rule is appended under a name made unique within its list, so pasting a copy
    /// next to its original does not duplicate the name.
    /// </summary>
    private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
    {
      MatrixDiagramReportDef rep = (MatrixDiagramReportDef)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "MatrixReportDef")
          {
            MatrixDiagramReportDef pasteRep = new MatrixDiagramReportDef(Cntx.ModelSource);
            pasteRep.ReadXml(reader);
            pasteRep.Name = rep.Name;
            // A pasted whole report replaces the edited one: the report field and the node's Tag
            // are set to pasteRep, and the tree is rebuilt from it.
            report = pasteRep;
            BuildReportNode(aNode, pasteRep, pasteRep);
            PrepareTreeUpdate(aNode, pasteRep);
            break;
          }
          else if (reader.Name == "ColorRule")
          {
            ReportColorRule colorRule = new ReportColorRule();
            colorRule.ReadXml(reader);
            colorRule.Name = rep.ColorRules.GetUniqueName(colorRule.Name);
            rep.ColorRules.Add(colorRule);
            CreateColorRuleNode(aNode, colorRule, colorRule);
            break;
          }
          else if (reader.Name == "ConnectionRule")
          {
            ReportConnectionRule rule = new ReportConnectionRule();
            rule.ReadXml(reader);
            rule.Name = rep.ConnectionRules.GetUniqueName(rule.Name);
            rep.ConnectionRules.Add(rule);
            CreateConnectionRuleNode(aNode, rule, rule);
            break;
          }
          else if (reader.Name == "IndicatorRule")
          {
            ReportIndicatorRule rule = new ReportIndicatorRule();
            rule.ReadXml(reader);
            rule.Name = rep.IndicatorRules.GetUniqueName(rule.Name);
            rep.IndicatorRules.Add(rule);
            CreateIndicatorRuleNode(aNode, rule, rule);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Appends the first Query element found to this group under a name unique within the group.
    /// Unrecognized elements before it are skipped.
    /// </summary>
    private void PasteInQueriesGroup(XmlReader reader, AlfaExplNode aNode)
    {
      GetCurrentReport(aNode);
      SqlGroup qGroup = (SqlGroup)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "Query")
          {
            ReportQueryDef newQ = new ReportQueryDef();
            newQ.ReadXml(reader);
            newQ.Name = qGroup.Queries.GetUniqueName(newQ.Name);
            qGroup.Queries.Add(newQ);
            CreateQueryNode(aNode, newQ, newQ);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Pasting onto a connection rule replaces that rule in place, keeping its list index and its
    /// name. For rules [A, B, C] pasted onto B, index 1 is removed, the new rule goes in at 1 named
    /// B, and the node is rebuilt so its Tag becomes the new rule.
    /// </summary>
    private void PasteInConnectionRule(XmlReader reader, AlfaExplNode aNode)
    {
      MatrixDiagramReportDef rep = GetCurrentReport(aNode);
      ReportConnectionRule rule = (ReportConnectionRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "ConnectionRule")
          {
            ReportConnectionRule newRule = new ReportConnectionRule();
            newRule.ReadXml(reader);
            newRule.Name = rule.Name;
            int index = rep.ConnectionRules.IndexOfObject(rule);
            rep.ConnectionRules.RemoveAt(index);
            rep.ConnectionRules.Insert(index, newRule);
            BuildConnectionRuleNode(aNode, newRule, newRule);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Same in-place replacement for color rules: same index, same name, and the node rebound to
    /// the new rule.
    /// </summary>
    private void PasteInColorRule(XmlReader reader, AlfaExplNode aNode)
    {
      MatrixDiagramReportDef rep = GetCurrentReport(aNode);
      ReportColorRule rule = (ReportColorRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "ColorRule")
          {
            ReportColorRule newRule = new ReportColorRule();
            newRule.ReadXml(reader);
            newRule.Name = rule.Name;
            int index = rep.ColorRules.IndexOfObject(rule);
            rep.ColorRules.RemoveAt(index);
            rep.ColorRules.Insert(index, newRule);
            BuildColorRuleNode(aNode, newRule, newRule);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Same in-place replacement for indicator rules.
    /// </summary>
    private void PasteInIndicatorRule(XmlReader reader, AlfaExplNode aNode)
    {
      MatrixDiagramReportDef rep = GetCurrentReport(aNode);
      ReportIndicatorRule rule = (ReportIndicatorRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "IndicatorRule")
          {
            ReportIndicatorRule newRule = new ReportIndicatorRule();
            newRule.ReadXml(reader);
            newRule.Name = rule.Name;
            int index = rep.IndicatorRules.IndexOfObject(rule);
            rep.IndicatorRules.RemoveAt(index);
            rep.IndicatorRules.Insert(index, newRule);
            BuildIndicatorRuleNode(aNode, newRule, newRule);
            break;
          }
        }
      }
    }

    /// <summary>
    /// The owning group comes from the parent node's Tag. The pasted query takes the old one's
    /// index and name. Unlike the rule replacements, this one also calls PrepareTreeUpdate.
    /// </summary>
    private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
    {
      SqlGroup qGroup = (SqlGroup)aNode.Parent.Tag;
      ReportQueryDef query = (ReportQueryDef)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "Query")
          {
            ReportQueryDef newQ = new ReportQueryDef();
            newQ.ReadXml(reader);
            newQ.Name = query.Name;
            int index = qGroup.Queries.IndexOfObject(query);
            qGroup.Queries.RemoveAt(index);
            qGroup.Queries.Insert(index, newQ);
            BuildQueryNode(aNode, newQ, newQ);
            PrepareTreeUpdate(aNode, newQ);
            break;
          }
        }
      }
    }
    #endregion 

    #region Delete
    /// <summary>
    /// Deletion needs a report ancestor; without one, nothing happens. The selected object is
    /// removed from whichever list holds it: a query from its parent group, and a rule from the
    /// report's matching list. DeleteOneNode then removes the tree node.
    /// </summary>
    protected override void CmDelete(PresentationEvent ev)
    {
      AlfaExplNode node = dTree.SelectedNode;
      if (node == null)
        return;
      MatrixDiagramReportDef rDef = GetCurrentReport(node);
      if (rDef == null)
        return;
      if (node.Tag is ReportQueryDef)
      {
        ReportQueryDef query = (ReportQueryDef)node.Tag;
        if (node.Parent.Tag is SqlGroup)
        {
          ((SqlGroup)node.Parent.Tag).Queries.RemoveObject(query);
        }
      }
      if (node.Tag is ReportColorRule)
      {
        ReportColorRule rule = (ReportColorRule)node.Tag;
        rDef.ColorRules.RemoveObject(rule);
      }
      if (node.Tag is ReportConnectionRule)
      {
        ReportConnectionRule rule = (ReportConnectionRule)node.Tag;
        rDef.ConnectionRules.RemoveObject(rule);
      }
      if (node.Tag is ReportIndicatorRule)
      {
        ReportIndicatorRule rule = (ReportIndicatorRule)node.Tag;
        rDef.IndicatorRules.RemoveObject(rule);
      }
      DeleteOneNode(node);
    }
    #endregion
  }
}
