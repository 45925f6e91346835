/*
 * An editor that loads a diagram-list report definition from the view's first Presentation/DataSet
 * control and shows it as an explorer tree. The tree has a report root with a Definitions group
 * and a Queries group. Selecting a node binds a property-grid descriptor to it, and a confirmed
 * exit writes the definition back to the control as XML. OnEnterView must run first to fill the
 * report field and controlDef; RescanTree then rebuilds the tree from that report. Menu commands
 * add, paste and delete items, changing the report's lists and the tree nodes together.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using static ITPlanSolution.DiagramListReportDef;

#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CS0168 // don't warn about exceptions not being used

namespace FenmeTo;

//***********************************************
[AlfaClass("EditorHandler")]
public class DiagramListReportDesignerWeb : WebReportDesignerBase
{
  /// <summary>
  /// The definition being edited. It stays null until OnEnterView finds a matching control, and a
  /// paste of a whole report replaces it with a new object.
  /// </summary>
  DiagramListReportDef report;

  //proj *******************************************************************
  /// <summary>
  /// CONSTRUCTOR: DiagramListReportDesignerWeb
  /// </summary>
  public DiagramListReportDesignerWeb()
  {
  } //end DiagramListReportDesignerWeb

  //proj *******************************************************************
  /// <summary>
  /// Loads the report definition from the view
  /// </summary>
  [AlfaMethod("EditorHandler", "OnEnterView")]
  public void OnEnterView(IAlfaView aView)
  {
    // Any failure is recorded on the view's error state instead of being thrown to the caller.
    try
    {
      InitBase(aView);

      AlfaViewDef view = alfaReport.ViewDef;
      // A report without a view definition gets a custom report view created for it, so the
      // control scan below always has a view to search.
      if (view is null)
        view = alfaReport.CreateCustomReportView(ms);

      AlfaControlDefArray controls = view.GetAllControls();
      // Only the first control with Type "Presentation" and SubType "DataSet" is used; the break
      // skips later matches. If none is found, report is not created and OnExitView writes
      // nothing.
      for (int i = 0; i < controls.Count; i++)
      {
        AlfaControlDef control = controls[i];
        if ((control.Type.Equals("Presentation")
              && control.SubType.Equals("DataSet")))
        {
          controlDef = control;
          break;
        }
      }

      if (controlDef is not null)
      {
        report = new DiagramListReportDef();
        report.ReadXml(controlDef.XmlDef);
        // The name comes from the hosting report rather than the stored XML, so the root node's
        // label matches the report's name.
        report.Name = alfaReport.Name;
      }
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex, AppError.Error);
    }
  } //end OnEnterView

  //proj *******************************************************************
  [AlfaMethod("EditorHandler", "OnExitView")]
  public void OnExitView(IAlfaView aView, bool bRes)
  {
    // A false bRes means the view was left without accepting changes, so nothing is written back.
    if (!bRes) { return; }

    try
    {
      if ((controlDef is not null) && (report is not null))
      {
        // The whole definition is reserialized into the control's XML, and SetChanges then
        // registers the modified report with the designer.
        controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
        reportDesigner.SetChanges(alfaReport);
      }
    }
    catch (Exception ex)
    {
      aView.ErrorState.Set(ex, AppError.Error);
    }
  } //end OnExitView

  //proj *******************************************************************
  [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
  public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject,
                                         AlfaExplNode aNode, WebDesignerMenu aMenu)
  {
    // Base menu items come first; the group-specific add commands and the edit commands follow.
    base.OnGetExplorerMenu(anObject, aNode, aMenu);

    DiagramListReportDef repObj = aNode.Tag as DiagramListReportDef;

    // Group nodes get an add command whose id names the handler for that group: CmAddNewDef for
    // definitions, CmAddNewQuery for queries.
    if (aNode.Tag is List<DiagramDefInfo>)
    {
      aMenu.AddItem(SolTr.Translate("Add New Definition"), "CmAddNewDef");
      aMenu.AddSeparator();
    }
    if (aNode.Tag is ReportQueryDefArray)
    {
      aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
      aMenu.AddSeparator();
    }

    aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
    aMenu.AddSeparator();

    //cut
    if (!(aNode.Tag is DiagramListReportDef) && !(aNode.Tag is ReportQueryDefArray) &&
        !(aNode.Tag is List<DiagramDefInfo>))
    {
      // Cut, like delete below, is offered only for single definition or query nodes, never for
      // the report root or the two group nodes. Copy and paste are added for every node.
      WebDesignerMenuItem miCutItem = aMenu.CreateCutItem();
      CeCut(miCutItem);
    }

    //copy
    WebDesignerMenuItem miCopyItem = aMenu.CreateCopyItem();
    CeCopy(miCopyItem);

    //paste as
    WebDesignerMenuItem miPasteItem = aMenu.CreatePasteItem();
    CePaste(miPasteItem);

    //delete
    if (!(aNode.Tag is DiagramListReportDef) && !(aNode.Tag is ReportQueryDefArray) &&
        !(aNode.Tag is List<DiagramDefInfo>))
    {
      WebDesignerMenuItem miDeleteItem = aMenu.CreateDeleteItem();
      CeDelete(miDeleteItem);
    }
  } //end OnGetExplorerMenu

  //protected
  //proj *******************************************************************
  protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
  {
    try
    {
      // Errors are cleared, every node is dropped and a single root tagged with the current report
      // is rebuilt. Exceptions go into the errors list rather than the view's error state.
      dTree = aTree;
      errors.Clear();
      (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
      reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
      reportRoot.Tag = report;
      BuildReportNode(reportRoot, report, aSelObj);
      reportRoot.IsExpanded = true;
      // The root is selected once the whole tree has been built.
      SelectNode(reportRoot);
    }
    catch (Exception ex)
    {
      errors.Add(ex.Message);
    }
  } //end RescanTree

  //proj *******************************************************************
  //BuildNodes
  //proj *******************************************************************
  void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
  {
    // Sets Tag, label and icon by the object's runtime type; the first matching branch returns. An
    // object of any other type leaves the node unchanged. The report node does not get HasMenu set
    // here, while the groups and items do.
    if (aSemObj is DiagramListReportDef)
    {
      DiagramListReportDef repObj = (DiagramListReportDef)aSemObj;
      aNode.Tag = repObj;
      aNode.Text = repObj.Name;
      aNode.Picture = "RDReport";
      return;
    }
    if (aSemObj is ReportQueryDefArray)
    {
      ReportQueryDefArray rqa = (ReportQueryDefArray)aSemObj;
      aNode.Tag = rqa;
      aNode.Text = Tr.Translate("Queries");
      aNode.Picture = "RDItem";
      aNode.HasMenu = true;
      return;
    }
    if (aSemObj is List<DiagramDefInfo>)
    {
      List<DiagramDefInfo> defs = aSemObj as List<DiagramDefInfo>;
      aNode.Tag = defs;
      aNode.Text = Tr.Translate("Definitions");
      aNode.Picture = "RDItem";
      aNode.HasMenu = true;
      return;
    }
    if (aSemObj is ReportQueryDef)
    {
      ReportQueryDef rqd = (ReportQueryDef)aSemObj;
      aNode.Tag = rqd;
      aNode.Text = rqd.ToString();
      aNode.Picture = "RDItem";
      aNode.HasMenu = true;
      return;
    }

    if (aSemObj is DiagramDefInfo)
    {
      DiagramDefInfo def = aSemObj as DiagramDefInfo;
      aNode.Tag = def;
      aNode.Text = def.ShowName;
      aNode.Picture = "RDItem";
      aNode.HasMenu = true;
    }
  } //end SetNodeProperties

  //proj *******************************************************************
  void BuildReportNode(AlfaExplNode aNode, DiagramListReportDef anObj, object aSelObj)
  {
    // Children are cleared first, so a rebuild never duplicates groups. Definitions is always
    // added before Queries.
    aNode.ClearNodes();
    SetNodeProperties(aNode, anObj);
    CreateDefGroupNode(aNode, anObj.Defs, aSelObj);
    CreateSqlGroupNode(aNode, anObj.Queries, aSelObj);
  } //end BuildReportNode

  //proj *******************************************************************
  void CreateDefGroupNode(AlfaExplNode aParentNode, List<DiagramDefInfo> anObj, object aSelObj)
  {
    // The translated caption is replaced by SetNodeProperties in BuildDefGroupNode, which also
    // attaches the list as the node's Tag.
    AlfaExplNode node = aParentNode.CreateNode(SolTr.Translate("Definitions")) as AlfaExplNode;
    // Selection is by reference equality, so only the exact list instance passed as aSelObj marks
    // this node.
    if (anObj == aSelObj)
      SelectedNode = node;
    BuildDefGroupNode(node, anObj, aSelObj);
  }//end CreateDefGroupNode

  //proj *******************************************************************
  void BuildDefGroupNode(AlfaExplNode aNode, List<DiagramDefInfo> anObj, object aSelObj)
  {
    aNode.ClearNodes();
    SetNodeProperties(aNode, anObj);
    // One child node is created per definition, in list order, so tree order mirrors root.Defs.
    for (int i = 0; i < anObj.Count; i++)
    {
      DiagramDefInfo d = anObj[i];
      CreateDefNode(aNode, d, aSelObj);
    }
  } //end BuildDefGroupNode

  //proj *******************************************************************
  void CreateDefNode(AlfaExplNode aParentNode, DiagramDefInfo anObj, object aSelObj)
  {
    // The node is created with the definition's Name, but SetNodeProperties then relabels it with
    // ShowName.
    AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
    if (anObj == aSelObj)
      SelectedNode = node;
    BuildDefNode(node, anObj, aSelObj);
  } //end CreateDefNode

  //proj *******************************************************************
  void BuildDefNode(AlfaExplNode aNode, DiagramDefInfo anObj, object aSelObj)
  {
    aNode.ClearNodes();
    SetNodeProperties(aNode, anObj);
  } //end BuildDefNode

  //proj *******************************************************************
  void CreateSqlGroupNode(AlfaExplNode aParentNode, ReportQueryDefArray anObj, object aSelObj)
  {
    // The query group selects its node through SelectNode, whereas the definition group assigns
    // SelectedNode.
    AlfaExplNode node = aParentNode.CreateNode(SolTr.Translate("Queries")) as AlfaExplNode;
    if (anObj == aSelObj)
      SelectNode(node);
    BuildSqlGroupNode(node, anObj, aSelObj);
  }//end CreateSqlGroupNode

  //proj *******************************************************************
  void BuildSqlGroupNode(AlfaExplNode aNode, ReportQueryDefArray anObj, object aSelObj)
  {
    // ClearChildNodes touches the node list only when the node already has sub-nodes.
    ClearChildNodes(aNode);
    SetNodeProperties(aNode, anObj);
    for (int i = 0; i < anObj.Count; i++)
    {
      ReportQueryDef sd = anObj[i];
      CreateQueryNode(aNode, sd, aSelObj);
    }
  } //end BuildSqlGroupNode

  //proj *******************************************************************
  void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
  {
    AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
    if (anObj == aSelObj)
      SelectNode(node);
    BuildQueryNode(node, anObj, aSelObj);
  } //end CreateQueryNode

  //proj *******************************************************************
  void BuildQueryNode(AlfaExplNode aNode, ReportQueryDef anObj, object aSelObj)
  {
    ClearChildNodes(aNode);
    SetNodeProperties(aNode, anObj);
  } //end BuildQueryNode

  //proj *******************************************************************
  DiagramListReportDef GetCurrentReport(AlfaExplNode aNode)
  {
    // Returns the report tagged on the node that GetCurrentTypeNode finds for the report type, or
    // null when none is found.
    AlfaExplNode node = GetCurrentTypeNode(aNode, typeof(DiagramListReportDef));
    if (node is not null)
      return node.Tag as DiagramListReportDef;
    return null;
  } //end GetCurrentReport

  //proj *******************************************************************
  protected override void SetPropertyGridObject(AlfaExplNode aNode)
  {
    if (dTree.Grid is null)
      return;

    if (aNode is null)
      return;

    // The grid is emptied first, so nodes with no matching descriptor, such as the two groups,
    // show nothing.
    dTree.Grid.SelectedObject = null;
    AlfaObjDescriptor ao = null;

    if (aNode.Tag is DiagramListReportDef)
    {
      DiagramListReportDef repObj = (DiagramListReportDef)aNode.Tag;
      // Only the report descriptor also listens for method changes; query and definition
      // descriptors react to member changes alone.
      ao = new DiagramListReportDescriptor(dTree.Grid, repObj);
      dTree.Grid.SelectedObject = ao;
      ao.OnMemberChangeEvent += OnNodeChanged;
      ao.OnMethodChangeEvent += OnNodeChanged;
      return;
    }

    if (aNode.Tag is ReportQueryDef)
    {
      ReportQueryDef qObj = (ReportQueryDef)aNode.Tag;
      ao = new ReportQueryBaseDescriptor(dTree.Grid, qObj);
      dTree.Grid.SelectedObject = ao;
      ao.OnMemberChangeEvent += OnNodeChanged;
      return;
    }
    if (aNode.Tag is DiagramDefInfo)
    {
      DiagramDefInfo def = (DiagramDefInfo)aNode.Tag;
      ao = new DiagramDefInfoDescriptor(dTree.Grid, def);
      dTree.Grid.SelectedObject = ao;
      ao.OnMemberChangeEvent += OnNodeChanged;
      return;
    }
  } //end SetPropertyGridObject

  //proj *******************************************************************
  /// <summary>
  /// Event Handler, react of node changes
  /// </summary>
  public void OnNodeChanged(object sender, AlfaDEventArgs e)
  {
    // Acts on the tree's currently selected node, not on the sender, so edits are applied to
    // whatever node is selected when the event fires.
    AlfaExplNode node = dTree.SelectedNode;
    if (node is null)
      return;

    object toUpd = node.Tag;
    // Every edit to an object implementing IIxviDexInfo updates its technical info before labels
    // are refreshed.
    if (toUpd is IIxviDexInfo)
      (toUpd as IIxviDexInfo).TechInfo.ChangeTechInfo();

    DiagramListReportDef root = GetCurrentReport(node);

    // For queries and the report, only Name or ClassName edits refresh the label. Definitions are
    // refreshed after any property change below, because their label comes from ShowName.
    if ((e.Property.Name == "Name") || (e.Property.Name == "ClassName"))
      SetNodeProperties(node, node.Tag);

    if (toUpd is DiagramDefInfo)
    {
      PrepareTreeUpdate(node, node.Tag);
      SetNodeProperties(node, node.Tag);
    }
  } //end OnNodeChanged

  //proj *******************************************************************
  void ClearChildNodes(AlfaExplNode aNode)
  {
    if (aNode.HasSubNodes)
    {
      // Clears the node's own child list in place rather than replacing it.
      List<AlfaExplNode> reps = aNode.Nodes;
      reps.Clear();
    }
  } //end ClearChildNodes

  //edit commands -------------------
  //proj *******************************************************************
  protected override void CeDelete(WebDesignerMenuItem anItem)
  {
    // The report root can never be deleted; for other nodes the delete item is enabled under the
    // same rules as copy.
    if (dTree.SelectedNode.Tag is DiagramListReportDef)
    {
      anItem.Enabled = false;
      return;
    }
    CeCopy(anItem);
  } //end CeDelete

  //cm
  //proj *******************************************************************
  protected void CmAddNewQuery(PresentationEvent ev)
  {
    // The cast below requires the selected node to be the Queries group, the only node whose menu
    // offers this command.
    if ((dTree.SelectedNode is null) || (dTree.SelectedNode.Tag is null))
      return;

    AlfaExplNode node = dTree.SelectedNode;
    DiagramListReportDef root = GetCurrentReport(node);
    if (root is null)
      return;

    ReportQueryDefArray groupObj = (ReportQueryDefArray)node.Tag;

    ReportQueryDef newObj = new ReportQueryDef();
    // GetUniqueName yields a name based on "Query" that is not already used in the array.
    newObj.Name = root.Queries.GetUniqueName("Query");
    root.Queries.Add(newObj);
    // Passing the new query as aSelObj selects its freshly created node.
    CreateQueryNode(node, newObj, newObj);
    PrepareTreeUpdate(node, newObj);
  } //end CmAddNewQuery

  //proj *******************************************************************
  /// <summary>
  /// Adds a new diagram definition
  /// </summary>
  protected void CmAddNewDef(PresentationEvent ev)
  {
    if ((SelectedNode is null) || (SelectedNode.Tag is null))
      return;

    AlfaExplNode node = dTree.SelectedNode;
    DiagramListReportDef root = GetCurrentReport(node);
    if (root is null)
      return;

    // A definition with default values is appended to the end of root.Defs, and its node is added
    // under the selected group.
    DiagramDefInfo def = new DiagramDefInfo();
    root.Defs.Add(def);
    CreateDefNode(SelectedNode, def, def);
    PrepareTreeUpdate(node, def);
  } //end CmAddNewDef

  //proj *******************************************************************
  protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
  {
    // Dispatches on the target node's tag type. The types are distinct, so at most one paste
    // handler runs.
    if (aNode.Tag is DiagramListReportDef)
      PasteInReport(reader, aNode);

    if (aNode.Tag is ReportQueryDef)
      PasteInReportQuery(reader, aNode);

    if (aNode.Tag is DiagramDefInfo)
      PasteInDef(reader, aNode);

    if (aNode.Tag is ReportQueryDefArray)
      PasteInQueriesGroup(reader, aNode);

    if (aNode.Tag is List<DiagramDefInfo>)
      PasteInDefGroup(reader, aNode);
  } //end PasteReportObject

  //proj *******************************************************************
  void PasteInReport(XmlReader reader, AlfaExplNode aNode)
  {
    DiagramListReportDef root = aNode.Tag as DiagramListReportDef;

    // The reader is advanced to the first element with a recognised name; that element alone is
    // pasted and the method returns. If no such element exists, nothing changes.
    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.Element)
      {
        // Pasting a whole report replaces the edited definition but keeps the current report name.
        // The tree is rebuilt under the same root node.
        if (reader.Name == "DiagramListReportDef")
        {
          DiagramListReportDef newObj = new DiagramListReportDef();
          newObj.ReadXml(reader);
          newObj.Name = root.Name;
          report = newObj;

          BuildReportNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
        if (reader.Name == "Query")
        {
          ReportQueryDef newObj = new ReportQueryDef();
          // A unique name is assigned before ReadXml, so a name read from the XML can replace it.
          newObj.Name = root.Queries.GetUniqueName(newObj.Name);
          newObj.ReadXml(reader);

          root.Queries.Add(newObj);
          CreateQueryNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
        if (reader.Name == "DiagramDefInfo")
        {
          DiagramListReportDef.DiagramDefInfo newObj = new DiagramListReportDef.DiagramDefInfo();
          newObj.ReadXml(reader);

          root.Defs.Add(newObj);
          CreateDefNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }
  } //end PasteInReport

  //proj *******************************************************************
  void PasteInQueriesGroup(XmlReader reader, AlfaExplNode aNode)
  {
    DiagramListReportDef root = GetCurrentReport(aNode);

    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.Element)
      {
        if (reader.Name == "Query")
        {
          ReportQueryDef newObj = new ReportQueryDef();
          newObj.Name = root.Queries.GetUniqueName(newObj.Name);
          newObj.ReadXml(reader);

          root.Queries.Add(newObj);
          CreateQueryNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }
  } //end PasteInQueriesGroup

  //proj *******************************************************************
  void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
  {
    // The query on the target node is replaced at its own position. For example, with queries [A,
    // B, C], pasting onto B removes index 1 and inserts the new object at 1, still named B.
    DiagramListReportDef root = GetCurrentReport(aNode);
    ReportQueryDef oldObj = (ReportQueryDef)aNode.Tag;
    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.Element)
      {
        if (reader.Name == "Query")
        {
          ReportQueryDef newObj = new ReportQueryDef();
          newObj.ReadXml(reader);
          newObj.Name = oldObj.Name;

          int idx = root.Queries.IndexOfObject(oldObj);
          root.Queries.RemoveAt(idx);
          root.Queries.Insert(idx, newObj);

          // The existing node is rebuilt in place, keeping its position in the tree while its Tag
          // now points at the new object.
          BuildQueryNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }
  } //end PasteInReportQuery

  //proj *******************************************************************
  void PasteInDefGroup(XmlReader reader, AlfaExplNode aNode)
  {
    DiagramListReportDef root = GetCurrentReport(aNode);

    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.Element)
      {
        if (reader.Name == "DiagramDefInfo")
        {
          DiagramListReportDef.DiagramDefInfo newObj = new DiagramListReportDef.DiagramDefInfo();
          newObj.ReadXml(reader);

          root.Defs.Add(newObj);
          CreateDefNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }
  } //end PasteInDefGroup

  //proj *******************************************************************
  void PasteInDef(XmlReader reader, AlfaExplNode aNode)
  {
    DiagramListReportDef root = GetCurrentReport(aNode);
    DiagramListReportDef.DiagramDefInfo ls = aNode.Tag as DiagramListReportDef.DiagramDefInfo;

    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.Element)
      {
        if (reader.Name == "DiagramDefInfo")
        {
          DiagramListReportDef.DiagramDefInfo newObj = new DiagramListReportDef.DiagramDefInfo();
          newObj.ReadXml(reader);

          // As with queries, the definition is swapped at the same index, so the order of
          // root.Defs is preserved. Unlike queries, the pasted definition keeps the values read
          // from the XML.
          int idx = root.Defs.IndexOf(ls);
          root.Defs.RemoveAt(idx);
          root.Defs.Insert(idx, newObj);

          BuildDefNode(aNode, newObj, newObj);
          PrepareTreeUpdate(aNode, newObj);
          return;
        }
      }
    }
  } //end PasteInDef

  //edit commands -------------------
  //proj *******************************************************************
  protected override void CmDelete(PresentationEvent ev)
  {
    // The model lists are updated before the tree node is removed. For tags that are neither a
    // definition nor a query, only the node is deleted.
    AlfaExplNode node = dTree.SelectedNode;
    if (node is null)
      return;

    DiagramListReportDef root = GetCurrentReport(node);
    if (root is null)
      return;

    if (node.Tag is DiagramDefInfo)
    {
      DiagramDefInfo df = node.Tag as DiagramDefInfo;
      root.Defs.Remove(df);
    }
    if (node.Tag is ReportQueryDef)
    {
      ReportQueryDef sd = node.Tag as ReportQueryDef;
      root.Queries.RemoveObject(sd);
    }
    DeleteOneNode(node);
  } //end CmDelete
} //end DiagramListReportDesignerWeb
