/*
 * Drives a web designer for percentage distribution reports: it loads the report definition from
 * the view's graphic control XML, shows a root node with title and subtitle query nodes, edits
 * them through a property grid, and writes the XML back. OnEnterView creates a custom view when
 * none exists and fills _reportDef. RescanTree and SetPropertyGridObject both read _reportDef.
 * OnExitView saves it only when the view closes with a positive result and both the control and
 * the definition exist.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;

using AlfaCore;

using PrideRen;
using PrideRen.Expand;

using ITPlanSolution;

namespace FenmeTo
{
  [AlfaClass("EditorHandler")]
  public class PercentageDistributionReportDesignerWeb: WebReportDesignerBase
  {
    /// <summary>
    /// The definition being edited; it stays null when the view has no graphic control.
    /// </summary>
    private PercentageDistributionReportDef _reportDef;

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        InitBase(aView);

        AlfaViewDef lViewDef = alfaReport.ViewDef;
        if (lViewDef == null)
          lViewDef = alfaReport.CreateCustomReportView(Cntx.ModelSource);

        controlDef = PercentageDistributionReportViewHandler.GetGraphicControlDef(lViewDef);
        if (controlDef != null)
        {
          _reportDef = new PercentageDistributionReportDef();
          // An empty XmlDef is not read, so the definition keeps its default values.
          if (controlDef.XmlDef.HasContent())
            XmlSerializableUtils.ReadXml(_reportDef, nameof(PercentageDistributionReportDef), controlDef.XmlDef);
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;

      if (controlDef == null || _reportDef == null)
        return;

      try
      {
        controlDef.XmlDef = XmlSerializableUtils.WriteXml(_reportDef);
        reportDesigner.SetChanges(alfaReport);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e);
      }
    }

    protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
    {
      try
      {
        dTree = aTree;

        errors.Clear();
        dTree.Explorer.RootNode.ClearNodes();

        reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
        reportRoot.Tag = _reportDef;
        BuildReportNode(reportRoot, aSelObj);

        reportRoot.IsExpanded = true;
        SelectNode(reportRoot);
      }
      catch (Exception e)
      {
        errors.Add(e.Message);
      }
    }

    private void BuildReportNode(AlfaExplNode aNode, object aSelObj)
    {
      aNode.ClearNodes();
      // SetNodeProperties sets the caption from the definition's name, and the next line then
      // replaces it with the report's own name.
      SetNodeProperties(aNode, _reportDef);
      aNode.Text = alfaReport.Name;
      CreateQueryNode(aNode, _reportDef.TitleQueryDef, aSelObj);
      CreateQueryNode(aNode, _reportDef.SubtitleQueryDef, aSelObj);
      if (aSelObj == _reportDef)
        SelectedNode = aNode;
    }

    private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
    {
      AlfaExplNode child = aParentNode.CreateNode(((AlfaSearchEntry)anObj).Name) as AlfaExplNode;
      if (anObj == aSelObj)
        SelectedNode = child;
      BuildQueryNode(child, anObj);
    }

    private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj)
    {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Unknown query names fall back to a generic caption rather than throwing.
    /// </summary>
    private string GetQueryNodeText(ReportQueryDef anObj)
    {
      switch (anObj.Name)
      {
        case "TitleQueryDef":
          return SolTr.Translate("Title Query");

        case "SubtitleQueryDef":
          return SolTr.Translate("Sub-Title Query");

        default:
          return SolTr.Translate("Report Query");
      }
    }

    private string GetQueryNodePictureName(ReportQueryDef aQueryDef)
    {
      string lQueryName = aQueryDef.Name;
      if (lQueryName == "TitleQueryDef" || lQueryName == "SubtitleQueryDef")
        return "ConnectionQuery.png";

      return "Query.png";
    }

    private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
    {
      if (aSemObj is PercentageDistributionReportDef lMeTreeObj)
      {
        aNode.Tag = lMeTreeObj;
        aNode.Text = lMeTreeObj.Name;
        aNode.Picture = "RDReport";
        // The menu flag is false for both node types, so these nodes get no context menu.
        aNode.HasMenu = false;
      }
      else if (aSemObj is ReportQueryDef lQueryObj)
      {
        aNode.Tag = lQueryObj;
        aNode.Text = GetQueryNodeText(lQueryObj);
        aNode.Picture = GetQueryNodePictureName(lQueryObj);
        aNode.HasMenu = false;
      }
    }

    protected override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      AlfaPresentationPropertyGrid lPropertyGrid = dTree.Grid;
      if (lPropertyGrid == null)
        return;

      if (aNode == null)
        return;

      lPropertyGrid.SelectedObject = null;

      AlfaObjDescriptor lDescr = null;

      switch (aNode.Tag)
      {
        case PercentageDistributionReportDef lReport:
          // The descriptor is built from the _reportDef field rather than from the node's tag.
          lDescr = new PercentageDistributionListReportDescriptor(lPropertyGrid, _reportDef);
          lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          break;

        case ReportQueryDef lQueryDef:
          lDescr = new ReportQueryBaseDescriptor(lPropertyGrid, lQueryDef)
          {
            NameVisible = false
          };
          lDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
          break;
      }

      // The grid is assigned after the switch; for an unknown tag lDescr stays null and the grid
      // stays empty.
      lPropertyGrid.SelectedObject = lDescr;
    }

    private void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
    }
  }
}
