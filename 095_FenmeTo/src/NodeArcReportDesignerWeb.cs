/*
 * Drives a web designer for node-and-arc diagram reports: it loads the report definition from its
 * control's XML, shows it as an explorer tree, edits the selected node through a property grid,
 * and writes the XML back. OnEnterView must run first, because it fills the report field and the
 * grouping and routing flags that the later handlers read. RescanTree builds a root node holding
 * the report, with a node-query node, an arc-query node and one node per indicator rule. Paste,
 * delete and add-rule commands change the report's model and the tree together. OnExitView saves
 * the report field only when the view closes with a positive result.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;

using AlfaCore;

using PrideRen;
using PrideRen.Expand;

using ITPlanSolution;

namespace FenmeTo
{
  [AlfaClass("EditorHandler")]
  public class NodeArcReportDesignerWeb: WebReportDesignerBase
  {
    /// <summary>
    /// The report model being edited; it stays null when no diagram control is found. A root paste
    /// may swap it for a new instance, and OnExitView saves whichever instance it holds then.
    /// </summary>
    private NodeArcReportDef report;
    /// <summary>
    /// Evaluators grouped by evaluation type, built once on entry and given to every indicator rule
    /// descriptor.
    /// </summary>
    private Hashtable evaluatorsHash;

    /// <summary>
    /// The two flags are always set as opposites in OnEnterView and are passed to the report
    /// descriptor in SetPropertyGridObject.
    /// </summary>
    bool _reportSupportsNodesGrouping;
    bool _reportSupportsBusRouting;

    public NodeArcReportDesignerWeb()
    { }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // InitBase runs first so that Cntx and alfaReport are ready for the lines below.
        InitBase(aView);

        ms = Cntx.ModelSource;
        evaluatorsHash = ReportIndicatorRuleManager.CreateIndicatorHashByEvaluationType(ms);

        controlDef = NodeArcReport.GetDiagramControl(alfaReport, ms);
        if (controlDef != null)
        {
          report = new NodeArcReportDef();
          report.ReadXml(controlDef.XmlDef);
          report.Name = alfaReport.Name;
        }
        // An exact, culture-invariant compare of the view's assembly class with the full name of
        // NodeArcReportWithBundling; a match allows node grouping, and any other class allows bus
        // routing.
        if (string.Equals(alfaReport.ViewDef.AssemblyClass, typeof(NodeArcReportWithBundling).FullName, StringComparison.InvariantCulture))
        {
          _reportSupportsNodesGrouping = true;
          _reportSupportsBusRouting = false;
        }
        else
        {
          _reportSupportsNodesGrouping = false;
          _reportSupportsBusRouting = true;
        }
      }
      catch (Exception e)
      {
        // Errors go to the view's error state rather than being thrown, which can leave report
        // null.
        aView.ErrorState.Set(e);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A false result means the user cancelled, so nothing is written back.
      if (!bRes)
        return;

      try
      {
        if ((controlDef != null) && (report != null))
        {
          // The report is serialized back into the control definition, and then the designer is
          // told the report has changed.
          controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
          reportDesigner.SetChanges(alfaReport);
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set (e);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
    public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
    {
      base.OnGetExplorerMenu(anObject, aNode, aMenu);

      WebDesignerMenuItem lItem = null;

      // Indicator rule nodes get the add, cut and delete items; copy and paste are added for every
      // node. The "CmAddNewIndicatorRule" string matches the method of that name below.
      if (aNode.Tag is ReportIndicatorRule)
      {
        aMenu.AddItem(SolTr.Translate("Add New Indicator Rule"), "CmAddNewIndicatorRule");
        aMenu.AddSeparator();
      }

      if (aNode.Tag is ReportIndicatorRule)
      {
        lItem = aMenu.CreateCutItem();
        CeCut(lItem);
      }

      lItem = aMenu.CreateCopyItem();
      CeCopy(lItem);
      lItem = aMenu.CreatePasteItem();
      CePaste(lItem);

      if (aNode.Tag is ReportIndicatorRule)
      {
        lItem = aMenu.CreateDeleteItem();
        CeDelete(lItem);
      }
    }

    protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
    {
      try
      {
        dTree = aTree;

        // Errors are cleared before each rebuild, and an exception during the build is recorded in
        // this list rather than thrown.
        errors.Clear();
        dTree.Explorer.RootNode.ClearNodes();

        reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
        reportRoot.Tag = report;
        BuildReportNode(reportRoot, report, aSelObj);

        reportRoot.IsExpanded = true;
        SelectNode(reportRoot);
      }
      catch (Exception e)
      {
        errors.Add(e.Message);
      }
    }

    /// <summary>
    /// Sets the tag, caption, icon and menu flag for the three model types; a node with any other
    /// object is left unchanged.
    /// </summary>
    private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
    {
      if (aSemObj is NodeArcReportDef)
      {
        NodeArcReportDef lMeTreeObj = aSemObj as NodeArcReportDef;
        aNode.Tag = lMeTreeObj;
        aNode.Text = lMeTreeObj.Name;
        aNode.Picture = "RDReport";
        aNode.HasMenu = true;
        return;
      }

      if (aSemObj is ReportQueryDef)
      {
        var lMeTreeObj = (ReportQueryDef)aSemObj;
        aNode.Tag = lMeTreeObj;
        aNode.Text = GetQueryNodeText(lMeTreeObj);
        aNode.Picture = GetQueryNodePictureName(lMeTreeObj);
        aNode.HasMenu = true;
        return;
      }

      if (aSemObj is ReportIndicatorRule)
      {
        ReportIndicatorRule lMeTreeObj = (ReportIndicatorRule)aSemObj;
        aNode.Tag = lMeTreeObj;
        // A rule node's caption comes from the rule's ToString.
        aNode.Text = lMeTreeObj.ToString();
        aNode.Picture = "RDIndicatorRule";
        aNode.HasMenu = true;
      }
    }

    /// <summary>
    /// Only the query names "AQ" and "NQ" are known; any other name throws, and RescanTree catches
    /// that as a tree error.
    /// </summary>
    private string GetQueryNodeText(ReportQueryDef anObj)
    {
      switch (anObj.Name)
      {
        case "AQ":
          return SolTr.Translate("Arc Query");

        case "NQ":
          return SolTr.Translate("Node Query");

        default:
          throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + anObj.Name + "'"));
      }
    }

    private string GetQueryNodePictureName(ReportQueryDef aQueryDef)
    {
      switch (aQueryDef.Name)
      {
        case "AQ":
          return "ConnectionQuery.png";


        case "NQ":
          return "Query.png";

        default:
          throw new AlfaSolutionException(SolTr.Translate("Unexpected query name: '" + aQueryDef.Name + "'"));
      }
    }

    /// <summary>
    /// Children are added in a fixed order: node query, arc query, then the indicator rules in
    /// collection order.
    /// </summary>
    private void BuildReportNode(AlfaExplNode aNode, NodeArcReportDef anObj, object aSelObj)
    {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);

      CreateQueryNode(aNode, anObj.NodeQuery, aSelObj);
      CreateQueryNode(aNode, anObj.ArcQuery, aSelObj);

      foreach (ReportIndicatorRule lRule in anObj.IndicatorRules.Cast<ReportIndicatorRule>())
        CreateIndicatorRuleNode(aNode, lRule, aSelObj);
    }

    /// <summary>
    /// Each rule node goes after the last query or rule node already present, so rules keep their
    /// order below the two query nodes.
    /// </summary>
    private void CreateIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anIndicatorRule, object aSelObj)
    {
      int lInsertPosition = GetIndicatorNodeInsertPosition(aNode);
      AlfaExplNode lNode = (AlfaExplNode)aNode.CreateInsertNode(lInsertPosition, anIndicatorRule.Name);
      if (anIndicatorRule == aSelObj)
        SelectNode(lNode);

      BuildIndicatorRuleNode(lNode, anIndicatorRule);
    }

    private void BuildIndicatorRuleNode(AlfaExplNode aNode, ReportIndicatorRule anObj)
    {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Scans the children from last to first and returns the index just after the last node tagged
    /// with a query or a rule. For example, with children NQ, AQ, Rule1 it stops at index 2 and
    /// returns 3; with no children, or none of those types, it returns 0.
    /// </summary>
    private int GetIndicatorNodeInsertPosition(AlfaExplNode aParentNode)
    {
      int lInsertPosition = 0;
      AlfaExplNodeArray lNodes = aParentNode.Nodes;
      for (int lPosition = lNodes.Count - 1; lPosition >= 0; lPosition--)
      {
        AlfaExplNode lNode = lNodes[lPosition];
        if (lNode.Tag is ReportQueryDef || lNode.Tag is ReportIndicatorRule)
        {
          lInsertPosition = lPosition + 1;
          break;
        }
      }

      return lInsertPosition;
    }

    /// <summary>
    /// The child is selected only when it is the very object passed in as the selection (a
    /// reference compare).
    /// </summary>
    private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
    {
      AlfaExplNode child = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
      if (anObj == aSelObj)
        SelectNode(child);
      BuildQueryNode(child, anObj, aSelObj);
    }

    private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
    {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);
    }

    protected override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      if (dTree.Grid == null)
        return;

      if (aNode == null)
        return;

      dTree.Grid.SelectedObject = null;

      AlfaObjDescriptor lDescr = null;

      // The grid is cleared first, so a node with an unknown tag leaves it empty. Every descriptor
      // created here reports member changes to OnNodeChanged, and the report descriptor also
      // reports method changes.
      switch (aNode.Tag)
      {
        case NodeArcReportDef lReport:
          lDescr = new NodeArcReportDescriptor(dTree.Grid, lReport, _reportSupportsNodesGrouping, _reportSupportsBusRouting);
          dTree.Grid.SelectedObject = lDescr;
          lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          lDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          break;

        case ReportQueryDef lQueryDef:
          lDescr = new ReportQueryBaseDescriptor(dTree.Grid, lQueryDef)
          {
            NameVisible = false
          };
          dTree.Grid.SelectedObject = lDescr;
          lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          break;

        case ReportIndicatorRule lIndicatorRule:
          var lRuleDescr = new ReportIndicatorRuleDescriptor(dTree.Grid, lIndicatorRule, evaluatorsHash);
          lDescr = lRuleDescr;
          dTree.Grid.SelectedObject = lDescr;
          lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          break;

        default:
          return;
      }
    }

    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      AlfaExplNode lNode = SelectedNode;
      if (lNode == null)
        return;

      object lObj = lNode.Tag;

      // установка технической информации
      if (lObj is IIxviDexInfo)
        ((IIxviDexInfo)lObj).TechInfo.ChangeTechInfo();

      // Only a Name or ClassName change can alter the node's caption or icon, so only those two
      // trigger a refresh of the node and the tree.
      if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
      {
        SetNodeProperties(lNode, lNode.Tag);
        PrepareTreeUpdate(lNode, lNode.Tag);
      }

    }

    /// <summary>
    /// The target node's type decides how the pasted XML is used; other node types ignore the
    /// paste.
    /// </summary>
    protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
    {
      if (aNode.Tag is NodeArcReportDef)
      {
        PasteInReport(reader, aNode);
      }
      else if (aNode.Tag is ReportQueryDef)
      {
        PasteInReportQuery(reader, aNode);
      }
      else if (aNode.Tag is ReportIndicatorRule)
      {
        PasteInIndicatorRule(reader, aNode);
      }
    }

    /// <summary>
    /// Reads up to the first IndicatorRule element and replaces the target rule at the same index
    /// in the collection. The new rule keeps the old name, so the tree position and caption stay
    /// the same.
    /// </summary>
    private void PasteInIndicatorRule(XmlReader reader, AlfaExplNode aNode)
    {
      ReportIndicatorRule lIndicatorRule = (ReportIndicatorRule)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "IndicatorRule")
          {

            ReportIndicatorRule lNewIndicatorRule = new ReportIndicatorRule();
            lNewIndicatorRule.ReadXml(reader);
            lNewIndicatorRule.Name = lIndicatorRule.Name;

            int lPos = report.IndicatorRules.IndexOfObject(lIndicatorRule);
            report.IndicatorRules.RemoveAt(lPos);
            report.IndicatorRules.Insert(lPos, lNewIndicatorRule);

            BuildIndicatorRuleNode(aNode, lNewIndicatorRule);

            break;
          }
        }
      }
    }

    /// <summary>
    /// On the root, a pasted NodeArcReportDef replaces the whole report but keeps the current name.
    /// A pasted IndicatorRule is appended under a name made unique within the collection, and its
    /// node is selected and shown in the grid.
    /// </summary>
    private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
    {
      NodeArcReportDef lReport = aNode.Tag as NodeArcReportDef;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "NodeArcReportDef")
          {
            NodeArcReportDef lNewReport = new NodeArcReportDef();
            lNewReport.ReadXml(reader);
            // The pasted report is built into the tree and assigned to the report field.
            // OnExitView saves that field.
            lNewReport.Name = lReport.Name;
            report = lNewReport;
            BuildReportNode(aNode, lNewReport, lNewReport);
            PrepareTreeUpdate(aNode, lNewReport);
            break;
          }
          else if (reader.Name == "IndicatorRule")
          {

            ReportIndicatorRule lIndicatorRule = new ReportIndicatorRule();
            lIndicatorRule.ReadXml(reader);

            NameableObjectArray lIndicatorRules = report.IndicatorRules;
            lIndicatorRule.Name = lIndicatorRules.GetUniqueName(lIndicatorRule.Name);

            lIndicatorRules.Add(lIndicatorRule);
            CreateIndicatorRuleNode(aNode, lIndicatorRule, lIndicatorRule);
            SetPropertyGridObject(SelectedNode);
            break;
          }

        }
      }

    }

    /// <summary>
    /// A pasted query keeps the target's name, and that name decides whether it replaces the arc
    /// query or the node query.
    /// </summary>
    private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
    {
      ReportQueryDef lQueryDef = (ReportQueryDef)aNode.Tag;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "Query")
          {
            ReportQueryDef lNewQueryDef = new ReportQueryDef();
            lNewQueryDef.ReadXml(reader);
            lNewQueryDef.Name = lQueryDef.Name;

            switch (lNewQueryDef.Name)
            {
              case "AQ":
                report.ArcQuery = lNewQueryDef;
                break;

              case "NQ":
                report.NodeQuery = lNewQueryDef;
                break;
            }

            BuildQueryNode(aNode, lNewQueryDef, lNewQueryDef);
            PrepareTreeUpdate(aNode, lNewQueryDef);
            break;
          }
        }
      }
    }

    protected override void CmDelete(PresentationEvent ev)
    {
      AlfaExplNode lNode = dTree.SelectedNode;
      if (lNode == null)
        return;

      // Only indicator rules are removed from the model; the tree node is deleted for any selected
      // node.
      if (lNode.Tag is ReportIndicatorRule)
      {
        var lRule = (ReportIndicatorRule)lNode.Tag;
        report.IndicatorRules.RemoveObject(lRule);
      }

      DeleteOneNode(lNode);
    }

    /// <summary>
    /// Deleting the report root is never allowed; for other nodes the item is enabled or disabled
    /// the same way as Copy.
    /// </summary>
    protected override void CeDelete(WebDesignerMenuItem anItem)
    {
      if (dTree.SelectedNode.Tag is NodeArcReportDef)
        anItem.Enabled = false;
      else
        CeCopy(anItem);
    }

    protected void CmAddNewIndicatorRule(PresentationEvent ev)
    {
      if (dTree.SelectedNode == null)
        return;

      // The report root is always the parent, whichever node is selected.
      AlfaExplNode lParentNode = reportRoot;
      ReportIndicatorRule lIndicatorRule = new ReportIndicatorRule();
      // The new rule's name is taken from the collection's GetUniqueName, based on "Indicator
      // Rule".
      lIndicatorRule.Name = report.IndicatorRules.GetUniqueName("Indicator Rule");
      report.IndicatorRules.Add(lIndicatorRule);

      CreateIndicatorRuleNode(lParentNode, lIndicatorRule, lIndicatorRule);
      PrepareTreeUpdate(lParentNode, lIndicatorRule);
    }
  }
}
