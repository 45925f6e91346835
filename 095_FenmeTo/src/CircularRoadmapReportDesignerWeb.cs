using System;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

using ITPlanSolution;

namespace FenmeTo {
  /// <summary>
  /// Editor handler for the circular roadmap report: loads the definition from the first
  /// Presentation/BusinessGraphics control of the report view, shows it as a tree with a property
  /// grid, and writes it back on exit.
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class CircularRoadmapReportDesignerWeb : WebReportDesignerBase {
    ///<summary> Circular Roadmap Report definition </summary>
    CircularRoadmapReportDef report;

    public CircularRoadmapReportDesignerWeb() {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView) {
      try {
        InitBase(aView);
        // Create report from control definition
        AlfaViewDef viewDef = alfaReport.ViewDef;
        if (viewDef == null) {
          // A report without a stored view gets a custom view built here, so the control search
          // below always has a view to scan.
          viewDef = alfaReport.CreateCustomReportView(ms);
        }
        // Find base chart control
        AlfaControlDefArray defArray = viewDef.GetAllControls();
        for (int i = 0; i < defArray.Count; i++) {
          AlfaControlDef def = defArray[i];
          // Only the first matching control is used; if none matches, controlDef stays null and
          // the report is neither loaded nor saved.
          if (def.Type.Equals("Presentation") && def.SubType.Equals("BusinessGraphics")) {
            controlDef = def;
            break;
          }
        }
        if (controlDef != null) {
          report = new CircularRoadmapReportDef();
          report.ReadXml(controlDef.XmlDef);
          // The report name always comes from the owning report, not from the stored XML, so the
          // root tree node shows the current report name.
          report.Name = alfaReport.Name;
        }
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes) {
      // bRes is false when the user cancels, and then nothing is written back.
      if (!bRes) return;

      try {
        if (controlDef != null && report != null) {
          // Validate must run before serialization, otherwise the current column info from the
          // source query would not be in the saved filters.
          report.ShapeSourceDef.Validate(); // transfers current ColumnInfoDef from SourceQuery to Filters list
          // The whole definition is written back as XML, replacing the previous control XML.
          controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
          ((ExpandDesigner)reportDesigner).SetChanges(alfaReport); // this will trigger refreshing of view
        }
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary> Populates the tree contextual menu </summary>
    [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
    public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu) {
      base.OnGetExplorerMenu(anObject, aNode, aMenu);

      // Clipboard
      aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
      aMenu.AddSeparator();

      // Copy/Paste
      WebDesignerMenuItem item = aMenu.CreateCopyItem();
      // The copy and paste items are created in this order so the menu shows copy before paste.
      CeCopy(item);
      item = aMenu.CreatePasteItem();
      CePaste(item);
    }

    /// <summary> Rebuilds (refresh) tree with new node objects </summary>
    /// <param name="aTree"> design tree </param>
    /// <param name="aSelObj"> selected tree object </param>
    protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj) {
      try {
        dTree = aTree;
        // Errors from the previous scan are cleared so only failures of this rebuild are reported;
        // an exception here adds its message instead of being thrown.
        errors.Clear();
        (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

        reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
        // The root node is tagged with the report so GetCurrentReport can find it from any child
        // node.
        reportRoot.Tag = report;
        BuildReportNode(reportRoot, report, aSelObj);

        reportRoot.IsExpanded = true;
        // The root is selected last; a query node chosen while building is then replaced by the
        // root selection.
        SelectNode(reportRoot);

      } catch (Exception exc) {
        errors.Add(exc.Message);
      }
    }

    /// <summary> Sets tree node text and other properties </summary>
    private void SetNodeProperties(AlfaExplNode aNode, object aSemObj) {
      if (aSemObj is CircularRoadmapReportDef) {
        CircularRoadmapReportDef crDef = aSemObj as CircularRoadmapReportDef;
        aNode.Tag = crDef;
        aNode.Text = crDef.Name;
        aNode.Picture = "RDReport";
        aNode.HasMenu = true;

      } else if (aSemObj is ReportQueryDef) {
        ReportQueryDef queryDef = aSemObj as ReportQueryDef;
        aNode.Tag = queryDef;
        aNode.Text = GetQueryNodeText(queryDef);
        aNode.Picture = "Query.png";
        aNode.HasMenu = true;

      } else if (aSemObj is PortfolioConnectionsQueryDef) {
        PortfolioConnectionsQueryDef queryDef = aSemObj as PortfolioConnectionsQueryDef;
        aNode.Tag = queryDef;
        // The connections query node keeps the text given when it was created and has no context
        // menu.
        aNode.Picture = "ConnectionQuery.png";
      }
    }

    string GetQueryNodeText(ReportQueryDef anObj) {
      string txt = SolTr.Translate("Item Query");
      // The query kind is known only from its name: "SQ" and "SHQ" are special, and any other name
      // counts as an item query.
      switch (anObj.Name) {
        case "SQ": // Sector query
          txt = SolTr.Translate("Sector Query");
          break;
        case "SHQ": // Shell query
          txt = SolTr.Translate("Shell Query");
          break;
      }
      return txt;
    }

    /// <summary> Rescans the report and rebuilds its tree nodes </summary>
    /// <param name="anObj"> report object to build the node for </param>
    private void BuildReportNode(AlfaExplNode aNode, CircularRoadmapReportDef anObj, object aSelObj) {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);
      // Child order is fixed: connections query, item query, sector query, shell query.
      CreateConnectionQueryNode(aNode, anObj.ConnectionQuery, aSelObj);
      CreateQueryNode(aNode, anObj.Query, aSelObj);
      CreateQueryNode(aNode, anObj.SectorQuery, aSelObj);
      CreateQueryNode(aNode, anObj.ShellQuery, aSelObj);
    }

    private void CreateConnectionQueryNode(AlfaExplNode aParentNode, PortfolioConnectionsQueryDef aConnectionQuery, object aSelObj) {
      AlfaExplNode newNode = aParentNode.CreateNode(SolTr.Translate("Connections Query")) as AlfaExplNode;
      // Reference comparison: the node is selected only when it holds the same object that was
      // passed as the selection.
      if (aConnectionQuery == aSelObj) {
        SelectedNode = newNode;
      }
      this.SetNodeProperties(newNode, aConnectionQuery);
    }

    /// <summary> Rescans the report query and creates a node </summary>
    /// <param name="aParentNode"> node used to create a child one </param>
    /// <param name="anObj"> query object to build the node for </param>
    private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj) {
      AlfaExplNode newNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
      if (anObj == aSelObj) {
        SelectNode(newNode);
      }
      BuildQueryNode(newNode, anObj, aSelObj);
    }

    /// <summary> Rescans the report chart query and defines its node </summary>
    /// <param name="anObj"> query object to build the node for </param>
    private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj) {
      aNode.ClearNodes();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary> Gets the current report </summary>
    /// <param name="aNode"> the current or child node </param>
    private CircularRoadmapReportDef GetCurrentReport(AlfaExplNode aNode) {
      AlfaExplNode curNode = GetCurrentTypeNode(aNode, typeof(CircularRoadmapReportDef));
      if (curNode != null) {
        return curNode.Tag as CircularRoadmapReportDef;
      }
      return null;
    }


    /// <summary> Sets program elements values for the property grid </summary>
    /// <param name="aNode"> tree node </param>
    protected override void SetPropertyGridObject(AlfaExplNode aNode) {
      if (dTree.Grid == null) return;
      if (aNode == null) return;
      // The grid is cleared first so a node of an unknown type leaves it empty.
      dTree.Grid.SelectedObject = null;

      AlfaObjDescriptor def = null;
      if (aNode.Tag is CircularRoadmapReportDef) { // Circular Roadmap Report
        CircularRoadmapReportDef report = aNode.Tag as CircularRoadmapReportDef;
        def = new CircularRoadmapReportDescriptor(dTree.Grid, report);
        dTree.Grid.SelectedObject = def;
        def.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        def.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);

      } else if (aNode.Tag is ReportQueryDef) { // Chart query
        ReportQueryDef reportQuery = (ReportQueryDef)aNode.Tag;
        def = new ReportQueryBaseDescriptor(dTree.Grid, reportQuery);
        (def as ReportQueryBaseDescriptor).NameVisible = false;
        dTree.Grid.SelectedObject = def;
        def.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);

      } else if(aNode.Tag is PortfolioConnectionsQueryDef) { // Connections query
        PortfolioConnectionsQueryDef reportQuery = aNode.Tag as PortfolioConnectionsQueryDef;
        def = new PortfolioConnectionsQueryDescriptor(dTree.Grid, reportQuery);
        dTree.Grid.SelectedObject = def;
        def.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
    }

    /// <summary> Responds to the tree node changes by rebuilding chart query tree if its attributes have changed </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e) {
      AlfaExplNode node = SelectedNode;
      if (node == null) return;
      object tag = node.Tag;
      if (tag is IIxviDexInfo) {
        (tag as IIxviDexInfo).TechInfo.ChangeTechInfo();
      }

      // The result is not used.
      GetCurrentReport(node);

      // Only a name or class name change alters the node display, so other edits skip the tree
      // refresh.
      if (e.Property.Name == "Name" || e.Property.Name == "ClassName") {
        SetNodeProperties(node, node.Tag);
        // Update user interface
        PrepareTreeUpdate(node, node.Tag);
      }
    }

    protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode) {
      // A pasted report replaces the whole report node; its name is still taken from the old
      // report.
      if (aNode.Tag is CircularRoadmapReportDef) { // the report:  full replacement
        this.PasteInReport(reader, aNode);
      }
      if (aNode.Tag is ReportQueryDef) { // paste to queries
        this.PasteInReportQuery(reader, aNode);
      }
    }

    private void PasteInReport(XmlReader reader, AlfaExplNode aNode) {
      CircularRoadmapReportDef oldReport = aNode.Tag as CircularRoadmapReportDef;
      // The reader is scanned to the first matching element; if none is found nothing changes.
      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "CircularRoadmapReportDef") {
          CircularRoadmapReportDef report = new CircularRoadmapReportDef();
          report.ReadXml(reader);
          report.Name = oldReport.Name;
          this.report = report;
          BuildReportNode(aNode, report, report);
          PrepareTreeUpdate(aNode, report);
          return;
        }
      }
    }

    private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode) {
      CircularRoadmapReportDef report = GetCurrentReport(aNode);
      ReportQueryDef oldQuery = (ReportQueryDef)aNode.Tag;
      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query") {
          ReportQueryDef query = new ReportQueryDef();
          query.ReadXml(reader);
          // The pasted query keeps the name of the query it replaces, so the switch below puts it
          // back into the same slot.
          query.Name = oldQuery.Name;
          switch (query.Name) {
            case "SQ":
              report.SectorQuery = query;
              break;
            case "SHQ":
              report.ShellQuery = query;
              break;
            default:
              report.Query = query;
              break;
          }
          BuildQueryNode(aNode, query, query);
          PrepareTreeUpdate(aNode, query);
          return;
        }
      }
    }

  }  // CircularRoadmapReportDesignerWeb
} // FenmeTo
