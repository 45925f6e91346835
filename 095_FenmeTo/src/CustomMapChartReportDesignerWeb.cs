/*
 * Edits a map chart report in the web report designer: entering the view picks the first
 * Presentation/BusinessGraphics control of the report's view definition, reads its XML into a
 * MapChartReportDef and loads the map names from ALFA_FUSIONMAPINFO. The explorer tree shows the
 * report as the root with three query children, and selecting a node puts a descriptor in the
 * property grid whose change events refresh that node. Paste replaces the whole report or one
 * query from clipboard XML. Exiting with a positive result serializes the report back into the
 * control's XML and hands the changes to the designer.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Xml;

namespace FenmeTo
{
  [AlfaClass("EditorHandler")]
  public class CustomMapChartReportDesignerWeb : WebReportDesignerBase
  {
    /* Private data */
    private MapChartReportDef report;
    /// <summary>
    /// Starts empty, so while no map names are loaded the View Map Entities item is disabled and
    /// its handler throws.
    /// </summary>
    private AlfaStrArray maps = new AlfaStrArray();

    /* Public */

    public CustomMapChartReportDesignerWeb()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // InitBase runs before anything reads alfaReport or ms below.
        InitBase(aView);

        AlfaViewDef viewDef = alfaReport.ViewDef;
        // A report without a view definition gets a custom report view created from ms.
        if (viewDef == null)
          viewDef = alfaReport.CreateCustomReportView(ms);

        AlfaControlDefArray controls = viewDef.GetAllControls();
        // Only the first matching control is taken; if none matches, controlDef is not assigned
        // here and report is not built, so OnExitView writes nothing back.
        for (int i = 0; i < (int)controls.Count; i++)
        {
          AlfaControlDef ctrlDef = (AlfaControlDef)controls[i];
          if (ctrlDef.Type.Equals("Presentation") &&
            ctrlDef.SubType.Equals("BusinessGraphics"))
          {
            controlDef = ctrlDef;
            break;
          }
        }

        if (controlDef != null)
        {
          GetMaps();
          report = new MapChartReportDef();
          // The serialized name is overwritten with the report's own name, which becomes the root
          // node text.
          report.ReadXml(controlDef.XmlDef);
          report.Name = alfaReport.Name;
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A false result discards the edits; the control XML is left untouched.
      if (!bRes)
        return;

      try
      {
        if (controlDef != null && report != null)
        {
          controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
          // The control XML is replaced first, so SetChanges sees the edited definition.
          reportDesigner.SetChanges(alfaReport);
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
    public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
    {
      base.OnGetExplorerMenu(anObject, aNode, aMenu);
      WebDesignerMenuItem item = null;

      // View Map Entities is offered only on the report node, with its enabled state set by
      // CeViewMapEntities.
      if (aNode.Tag is MapChartReportDef)
      {
        item = aMenu.AddItem(SolTr.Translate("View Map Entities"), "CmViewMapEntities");
        CeViewMapEntities(item);
        aMenu.AddSeparator();
      }

      aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
      aMenu.AddSeparator();
      item = aMenu.CreateCopyItem();
      CeCopy(item);
      item = aMenu.CreatePasteItem();
      CePaste(item);
    }

    private void GetMaps()
    {
      // Without that class, maps keeps its previous value, which starts empty.
      if (ms.FindClassByName("ALFA_FUSIONMAPINFO") == null)
        return;
      AlfaSql sql = new AlfaSql("ALFA_FUSIONMAPINFO", "MAPNAME", "MAPNAME");
      sql.Distinct = true;
      AlfaDataSet ds = ms.GetDataSet(sql);
      // Distinct MAPNAME values are requested, and RemoveDuplications removes any repeats left in
      // the column array.
      maps = ds.GetColumnStrArray("MAPNAME", false);
      maps.RemoveDuplications();
    }

    protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
    {
      try
      {
        dTree = aTree;

        // Errors from a previous rebuild are dropped; a failure during this rebuild is added to
        // errors instead of propagating.
        errors.Clear();
        ((AlfaExplNode)dTree.Explorer.RootNode).ClearNodes();

        // The root is created with empty text; BuildReportNode fills in its text, picture and menu
        // flag.
        reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
        reportRoot.Tag = report;

        BuildReportNode(reportRoot, report, aSelObj);

        reportRoot.IsExpanded = true;
        // The root is selected after the children are built.
        SelectNode(reportRoot);
      }
      catch (Exception exc)
      {
        errors.Add(exc.Message);
      }
    }

    private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
    {
      // Two separate checks; an object of neither type leaves the node unchanged.
      if (aSemObj is MapChartReportDef)
      {
        MapChartReportDef obj = (MapChartReportDef)aSemObj;
        aNode.Tag = obj;
        aNode.Text = obj.Name;
        aNode.Picture = "RDReport";
        aNode.HasMenu = true;
      }

      if (aSemObj is ReportQueryDef)
      {
        ReportQueryDef obj = (ReportQueryDef)aSemObj;
        aNode.Tag = obj;
        aNode.Text = GetQueryNodeText(obj);
        aNode.Picture = "Query.png";
        aNode.HasMenu = true;
      }
    }

    private string GetQueryNodeText(ReportQueryDef anObj)
    {
      string nm = anObj.Name;

      string name = SolTr.Translate("Map Element Query");
      // For example "MQ" gives Marker Query, "CQ" gives Marker Connection Query, and any other
      // name, such as the main query's, gives Map Element Query. PasteInReportQuery uses the same
      // names to pick a slot.
      switch (nm)
      {
        case "MQ":
          name = SolTr.Translate("Marker Query");
          break;
        case "CQ":
          name = SolTr.Translate("Marker Connection Query");
          break;
      }
      return name;
    }

    private void BuildReportNode(AlfaExplNode aNode, MapChartReportDef anObj, object aSelObj)
    {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);

      // Always three children, in the order Query, MarkerQuery, ConQuery.
      CreateQueryNode(aNode, anObj.Query, aSelObj);
      CreateQueryNode(aNode, anObj.MarkerQuery, aSelObj);
      CreateQueryNode(aNode, anObj.ConQuery, aSelObj);
    }

    private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
    {
      AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;

      // Reference comparison: only the node holding the selected object itself is selected.
      if (anObj == aSelObj)
        SelectNode(node);
      BuildQueryNode(node, anObj, aSelObj);
    }

    private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
    {
      aNode.ClearNodes();
      // SetNodeProperties fills the node only when the entry is a ReportQueryDef.
      SetNodeProperties(aNode, anObj);
    }

    private MapChartReportDef GetCurrentReport(AlfaExplNode aNode)
    {
      // Returns the Tag of the node that GetCurrentTypeNode finds for MapChartReportDef, or null
      // when none is found.
      AlfaExplNode node = GetCurrentTypeNode(aNode, typeof(MapChartReportDef));
      if (node != null)
        return (MapChartReportDef)node.Tag;
      return null;
    }

    protected override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      if (dTree.Grid == null)
        return;
      if (aNode == null)
        return;

      // The grid is cleared first, so a node whose Tag is neither type leaves it empty.
      dTree.Grid.SelectedObject = null;
      AlfaObjDescriptor descr = null;

      if (aNode.Tag is MapChartReportDef)
      {
        MapChartReportDef rep = (MapChartReportDef)aNode.Tag;
        // The collected map names are passed to the descriptor.
        descr = new MapChartReportDescriptor(dTree.Grid, rep, maps);
        dTree.Grid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
        // The report descriptor also reports method changes; the query descriptor only subscribes
        // to member changes.
        descr.OnMethodChangeEvent += OnNodeChanged;
        return;
      }

      if (aNode.Tag is ReportQueryDef)
      {
        ReportQueryDef obj = (ReportQueryDef)aNode.Tag;
        descr = new ReportQueryBaseDescriptor(dTree.Grid, obj);
        ((ReportQueryBaseDescriptor)descr).NameVisible = false;
        dTree.Grid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
        return;
      }
    }

    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      AlfaExplNode node = SelectedNode;

      if (node == null)
        return;

      object obj = node.Tag;
      // Any change to an object implementing IIxviDexInfo updates its TechInfo.
      if (obj is IIxviDexInfo)
        ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
      MapChartReportDef rep = GetCurrentReport(node);

      // Only these three properties refresh the node's text and the tree.
      if (e.Property.Name == "Name" || e.Property.Name == "ClassName" ||
        e.Property.Name == "MapName")
      {
        SetNodeProperties(node, node.Tag);
        PrepareTreeUpdate(node, node.Tag);
      }
    }

    private void CeViewMapEntities(WebDesignerMenuItem anItem)
    {
      bool bEnabled = true;
      // Enabled only when a report exists, maps is not empty, and MapName is set and listed. For
      // example, with maps {"World"}, MapName "World" enables the item, while "" or "Asia"
      // disables it.
      if (report == null || maps.Count == 0)
        bEnabled = false;
      if (bEnabled && report.MapName == "")
        bEnabled = false;
      if (bEnabled && !maps.Contains(report.MapName))
        bEnabled = false;

      anItem.Enabled = bEnabled;
    }

    protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
    {
      // The node's Tag type picks the paste target.
      if (aNode.Tag is MapChartReportDef)
        PasteInReport(reader, aNode);
      if (aNode.Tag is ReportQueryDef)
        PasteInReportQuery(reader, aNode);
    }

    private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
    {
      MapChartReportDef obj = (MapChartReportDef)aNode.Tag;

      // The reader is scanned up to the first MapChartReportDef element; if there is none, nothing
      // changes.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element &&
        reader.Name == "MapChartReportDef")
        {
          MapChartReportDef newObj = new MapChartReportDef();
          newObj.ReadXml(reader);
          // The pasted report keeps the old name and replaces the report field, so OnExitView
          // serializes the pasted object. The tree is rebuilt with it selected.
          newObj.Name = obj.Name;
          report = newObj;
          BuildReportNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }

    private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
    {
      // The parent report is looked up because the pasted query is stored into one of its slots.
      MapChartReportDef rep = GetCurrentReport(aNode);
      ReportQueryDef oldObj = (ReportQueryDef)aNode.Tag;

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element &&
        reader.Name == "Query")
        {
          ReportQueryDef newObj = new ReportQueryDef();
          newObj.ReadXml(reader);
          // Taking the old node's name keeps the query in the same slot.
          newObj.Name = oldObj.Name;

          string nm = newObj.Name;
          // For example, pasting onto the "CQ" node sets rep.ConQuery, and any name other than
          // "MQ" or "CQ" goes to rep.Query.
          switch (nm)
          {
            case "MQ":
              rep.MarkerQuery = newObj;
              break;
            case "CQ":
              rep.ConQuery = newObj;
              break;
            default:
              rep.Query = newObj;
              break;
          }

          // Only this query node is rebuilt; its siblings are untouched.
          BuildQueryNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }

    /* Menu handlers */

    private void CmViewMapEntities(PresentationEvent ev)
    {
      try
      {
        // Failures throw here and are passed to State_OLD.SetError by the catch below.
        if (controlDef == null || maps.Count == 0)
          throw new AlfaSolutionException(SolTr.Translate("Report is not valid to view the map elements."));
        if (Cntx.ModelSource.FindClassByName("ALFA_FUSIONMAPINFO") == null)
          return;
        AlfaSql sql = new AlfaSql("ALFA_FUSIONMAPINFO",
          "MAPNAME,ID,SHORTLABEL,LABEL", "LABEL");
        // A null MapName becomes an empty string, and single quotes are doubled so the name stays
        // inside the SQL string literal.
        sql.Where = "MAPNAME = '" + (report.MapName ?? "").Replace("'", "''") + "'";
        sql.AutoDSInfo = true;
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        if (AlfaDataSet.IsNullOrEmpty(ds))
          throw new AlfaSolutionException(SolTr.Translate("List of map elements is empty."));
        // A non-empty result is placed in the tree state as the report data set.
        dTree.State_OLD.ReportDataSet = ds;
      }
      catch (Exception exc)
      {
        dTree.State_OLD.SetError(exc);
      }
    }
  }
}
