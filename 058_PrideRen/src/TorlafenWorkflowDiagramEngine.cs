/*
 * Keeps a workflow diagram matched to the workflow template stored in the diagram's SystemTag, and
 * shows the runtime state of each step. The constructor makes sure the workflow toolbox items are
 * present, loading them from an embedded XML resource if needed. Rescan pairs step nodes with step
 * templates by design name, creates and lays out nodes for templates that have none, and rebuilds
 * the sequence, refuse and expire links from each template's step names. Links that no template
 * relation accounts for are deleted, and so are unmatched step nodes. Before the links are
 * rebuilt, step nodes are filled with WorkflowStep rows read for the diagram's base reference and
 * colored by their state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
namespace PrideRen;

public class AlfaWorkflowDiagramEngine : DiagramBaseEngine {
  /// <summary>
  /// These group and item names identify the workflow toolbox items;
  /// AlfaDiagramSource.GetSourceString combines the group with an item name into the source string
  /// that nodes and links carry.
  /// </summary>
  public const string WorkflowItemsGroup = "WorkflowItems";
  public const string WorkflowStep = "Step";
  public const string WorkflowRuntimeStep = "RuntimeStep";
  public const string WorkflowSequenceFlow = "SequenceFlow";
  public const string WorkflowToRefuseStep = "ToRefuseStep";
  public const string WorkflowToExpireStep = "ToExpireStep";
  /// <summary>
  /// Cast from diagram.SystemTag in the constructor; Rescan reads its StepTemplates, so a diagram
  /// whose SystemTag is not a workflow template fails at construction.
  /// </summary>
  protected AlfaWorkflowTemplate wfTemplate;
  public AlfaWorkflowDiagramEngine(AlfaDiagram aDiagram) : base(aDiagram) {
    // ms must be set before InitResources runs, because CheckUserItems reads ms.DiagramManager.
    ms = (AlfaModelSource)diagram.ModelSource;
    wfTemplate = (AlfaWorkflowTemplate)diagram.SystemTag;
    InitResources();
  }
  protected override void Dispose(bool disposing) {
    if (disposing) {
      DisposeResources();
    }
    base.Dispose(disposing);
  }
  protected virtual void DisposeResources() {
  }
  /// <summary>
  /// Derived engines that override this should still call CheckUserItems, since RescanStepNodes
  /// returns early when the RuntimeStep toolbox item cannot be found.
  /// </summary>
  protected virtual void InitResources() {
    CheckUserItems();
  }
  protected void CheckUserItems() {
    AlfaDiagramGroup aWFItem = null;
    // If the shared diagram manager already has the RuntimeStep item, the resource is not read
    // again.
    if (ms.DiagramManager.GetToolboxItem(WorkflowItemsGroup, WorkflowRuntimeStep) != null) {
      return;
    }
    Assembly myAssembly = typeof(AlfaWorkflowDiagramEngine).Assembly;
    string assemblyName = myAssembly.GetName().Name;
    string wfItemFile = "";
    // The resource name is the assembly name followed by ".Resources.WFItems.xml"; if no such
    // resource exists, the method does nothing.
    wfItemFile = assemblyName + ".Resources.WFItems.xml";
    Stream resourseStream = myAssembly.GetManifestResourceStream(wfItemFile);
    if (resourseStream != null) {
      XmlTextReader rReader = null;
      AlfaDiagramManager tmpManager = new AlfaDiagramManager(ms.DiagramManager);
      try {
        rReader = new XmlTextReader(new StreamReader(resourseStream, System.Text.Encoding.UTF8));
        // A read failure is only logged, so the group lookup below still runs on whatever the
        // temporary manager managed to load.
        tmpManager.ReadXml(rReader);
      } catch (Exception e) {
        LogHelper.WriteDebug(LogSubjects.All, e.Message, e);
      } finally {
        if (rReader != null) {
          rReader.Close();
        }
      }
      // The group is moved out of the temporary manager: it is added to the diagram's internal
      // toolbox, pointed at the shared manager and removed from the temporary groups, so that
      // DisposeContent does not dispose it along with the rest.
      aWFItem = tmpManager.Groups.FindByName(WorkflowItemsGroup);
      if (aWFItem != null) {
        aWFItem.SetConsistentShapes();
        diagram.InternalToolboxItems.Add(aWFItem);
        aWFItem.DiagramManager = (IAlfaDiagramManager)ms.DiagramManager;
        tmpManager.Groups.Remove(aWFItem);
        tmpManager.DisposeContent();
      }
    }
  }
  /// <summary>
  /// True only for a user item whose SystemTag is a step template, which is the case once Rescan or
  /// CreateStepNodes has paired it with a template.
  /// </summary>
  protected bool IsExistingStepNode(AlfaDiagramObject anObj) {
    if (!(anObj is AlfaDiagramUserItem)) {
      return false;
    }
    if ((object)anObj.SystemTag == null) {
      return false;
    }
    if (!(anObj.SystemTag is AlfaWorkflowStepTemplate)) {
      return false;
    }
    return true;
  }
  /// <summary>
  /// Decides by toolbox identity alone, either a Step or a RuntimeStep item of the workflow group,
  /// whatever its SystemTag holds.
  /// </summary>
  protected bool IsStepDiagramNode(AlfaDiagramObject anObj) {
    if (!(anObj is AlfaDiagramUserItem)) {
      return false;
    }
    AlfaDiagramUserItem item = (AlfaDiagramUserItem)anObj;
    if (item.GroupName == WorkflowItemsGroup) {
      if (item.ItemName == WorkflowStep || item.ItemName == WorkflowRuntimeStep) {
        return true;
      }
    }
    return false;
  }
  /// <summary>
  /// Returns the step template in the object's SystemTag, or null when there is none; anObj itself
  /// must not be null.
  /// </summary>
  protected AlfaWorkflowStepTemplate GetWorkflowStep(AlfaDiagramObject anObj) {
    if ((object)anObj.SystemTag == null) {
      return null;
    }
    if (!(anObj.SystemTag is AlfaWorkflowStepTemplate)) {
      return null;
    }
    return (AlfaWorkflowStepTemplate)anObj.SystemTag;
  }
  public override void Rescan() {
    // Maps each step template to its single node, so that no template is drawn by more than one
    // node.
    var templateNodes = new Hashtable();
    AlfaDiagramObjectArray strangeItems = new AlfaDiagramObjectArray();
    for (int ii = 0; ii < diagram.Objects.Count; ii++) {
      AlfaDiagramObject itemWk = diagram.Objects[ii];
      if (itemWk is AlfaDiagramUserItem) {
        ((AlfaDiagramUserItem)itemWk).VisibleBackgroundShape = true;
      }
      itemWk.Rescan();
      if (IsStepDiagramNode(itemWk)) {
        // Nodes are matched to templates by DesignName.
        AlfaWorkflowStepTemplate wkStep = (AlfaWorkflowStepTemplate)wfTemplate.StepTemplates.FindByName(itemWk.DesignName);
        // A node whose name has no template, or whose template already has a node, loses its name
        // and tag and is queued for removal; for example, with two nodes named "Approve", the
        // first one found keeps the template and the second is deleted.
        if (wkStep != null && templateNodes[wkStep] == null) {
          itemWk.SystemTag = wkStep;
          templateNodes.Add(wkStep, itemWk);
        } else {
          itemWk.DesignName = "";
          itemWk.SystemTag = null;
          strangeItems.Add(itemWk);
        }
      }
    }
    AlfaWorkflowStepTemplateArray newTemplates = new AlfaWorkflowStepTemplateArray();
    for (int t1 = 0; t1 < wfTemplate.StepTemplates.Count; t1++) {
      AlfaWorkflowStepTemplate wkStep = (AlfaWorkflowStepTemplate)wfTemplate.StepTemplates[t1];
      if (templateNodes[wkStep] == null) {
        newTemplates.Add(wkStep);
      }
    }
    if (newTemplates.Count > 0) {
      // Templates with no node get new nodes, laid out from the origin; each new node's SystemTag
      // is its template, which is why it serves as the key here.
      AlfaDiagramObjectArray newNodes = CreateStepNodes(newTemplates, new AlfaDPoint(0, 0));
      for (int t2 = 0; t2 < newNodes.Count; t2++) {
        AlfaDiagramObject newNode = newNodes[t2];
        templateNodes.Add(newNode.SystemTag, newNode);
      }
    }
    AlfaDiagramObjectArray stepNodes = new AlfaDiagramObjectArray();
    // Design names must be unique among step nodes, since Hashtable.Add throws on a repeated key.
    Hashtable nodeByName = new Hashtable();
    IDictionaryEnumerator enum1 = templateNodes.GetEnumerator();
    while (enum1.MoveNext()) {
      var itemWk = (AlfaDiagramObject)enum1.Value;
      stepNodes.Add(itemWk);
      nodeByName.Add(itemWk.DesignName, itemWk);
    }
    // Runtime data is filled in before any links are touched.
    RescanStepNodes(stepNodes);
    // Starts as every link in the diagram; each link that matches a template relation is taken out
    // of this list, and whatever remains at the end is deleted.
    AlfaDiagramObjectArray existingLinks = GetAllDiagramLinks();
    // The three link kinds differ only by source string, so a sequence link and a refuse link
    // between the same two nodes are handled as separate links.
    string srcFlow = AlfaDiagramSource.GetSourceString(WorkflowItemsGroup, WorkflowSequenceFlow);
    string srcRefuse = AlfaDiagramSource.GetSourceString(WorkflowItemsGroup, WorkflowToRefuseStep);
    string srcExpire = AlfaDiagramSource.GetSourceString(WorkflowItemsGroup, WorkflowToExpireStep);
    for (int ii = 0; ii < stepNodes.Count; ii++) {
      var sNode = (AlfaDiagramNode)stepNodes[ii];
      var sourceStep = (AlfaWorkflowStepTemplate)sNode.SystemTag;
      AlfaDiagramLink foundLink;
      AlfaDiagramNode destNode;
      for (int t1 = 0; t1 < sourceStep.NextStepNames.Count; t1++) {
        string stepName = (string)sourceStep.NextStepNames[t1];
        destNode = (AlfaDiagramNode)nodeByName[stepName];
        // A next step name with no node is skipped and no link is made for it.
        if (destNode != null) {
          foundLink = FindExistingLink(sNode, destNode, srcFlow);
          if (foundLink != null) {
            existingLinks.Remove(foundLink);
          } else {
            CreateConnection(sNode, destNode, srcFlow);
          }
        }
      }
      // An empty name means the step has no refuse target; the expire target below follows the
      // same rule.
      if (sourceStep.RefuseStepName != "") {
        destNode = (AlfaDiagramNode)nodeByName[sourceStep.RefuseStepName];
        if (destNode != null) {
          foundLink = FindExistingLink(sNode, destNode, srcRefuse);
          if (foundLink != null) {
            existingLinks.Remove(foundLink);
          } else {
            CreateConnection(sNode, destNode, srcRefuse);
          }
        }
      }
      if (sourceStep.ExpireStepName != "") {
        destNode = (AlfaDiagramNode)nodeByName[sourceStep.ExpireStepName];
        if (destNode != null) {
          foundLink = FindExistingLink(sNode, destNode, srcExpire);
          if (foundLink != null) {
            existingLinks.Remove(foundLink);
          } else {
            CreateConnection(sNode, destNode, srcExpire);
          }
        }
      }
    }
    diagram.RemoveItemsCascade(existingLinks);
    diagram.RemoveItemsCascade(strangeItems);
    // Every link ends up read-only, both the links that were kept and the ones just created.
    for (int ii = 0; ii < diagram.Objects.Count; ii++) {
      AlfaDiagramObject obj = diagram.Objects[ii];
      if (obj.IsLink) {
        obj.CanEdit = false;
      }
    }
  }
  /// <summary>
  /// Creates a user link and one new port on each end node, and records the creation in the undo
  /// manager in a fixed order: ports, link, the node relations, then the port relations. Only the
  /// two port-relation commands are executed here; the others are only added to the undo manager.
  /// Port locations are updated once both ends are attached.
  /// </summary>
  private AlfaDiagramLink CreateConnection(AlfaDiagramNode aFrom, AlfaDiagramNode aTo, string aLinkSource) {
    AlfaDiagramLink link = diagram.CreateUserLink(aFrom, aTo, AlfaReference.Empty, aLinkSource, -1);
    link.SetInitialConfiguration();
    AlfaDiagramCommand command;
    var fromPort = aFrom.CreatePort();
    var toPort = aTo.CreatePort();
    command = new AlfaDiagramCommandCreatePort(diagram, aFrom, fromPort);
    diagram.UndoManager.AddCommand(command);
    command = new AlfaDiagramCommandCreatePort(diagram, aTo, toPort);
    diagram.UndoManager.AddCommand(command);
    command = new AlfaDiagramCommandCreate(diagram, link);
    diagram.UndoManager.AddCommand(command);
    command = new AlfaDiagramCommandLinkRelation(diagram, aFrom, link, true, true);
    diagram.UndoManager.AddCommand(command);
    command = new AlfaDiagramCommandLinkRelation(diagram, aTo, link, false, true);
    diagram.UndoManager.AddCommand(command);
    command = new AlfaDiagramCommandLinkPortRelation(diagram, link, fromPort, true, true);
    diagram.UndoManager.AddCommand(command);
    command.Execute();
    command = new AlfaDiagramCommandLinkPortRelation(diagram, link, toPort, false, true);
    diagram.UndoManager.AddCommand(command);
    command.Execute();
    link.UpdatePortLocations();
    return link;
  }
  /// <summary>
  /// Returns the first output of aFrom that ends at aTo and is a user link with the given source,
  /// or null; links of other kinds are never matched.
  /// </summary>
  private AlfaDiagramLink FindExistingLink(AlfaDiagramNode aFrom, AlfaDiagramNode aTo, string aLinkSource) {
    for (int ii = 0; ii < aFrom.Outputs.Count; ii++) {
      AlfaDiagramLink link = aFrom.Outputs[ii];
      if (link.To == aTo) {
        if (link is AlfaDiagramUserLink && (((AlfaDiagramUserLink)link).LinkSource == aLinkSource)) {
          return link;
        }
      }
    }
    return null;
  }
  /// <summary>
  /// Does nothing when there are no nodes, the base reference is empty, the WorkflowStep class is
  /// unknown, the RuntimeStep toolbox item is missing, or no property node names a property to
  /// show.
  /// </summary>
  protected virtual void RescanStepNodes(AlfaDiagramObjectArray stepNodes) {
    if (stepNodes.Count == 0) {
      return;
    }
    AlfaReference baseReference = diagram.BaseReference;
    if (baseReference.IsEmpty) {
      return;
    }
    AlfaClass stepClass = ms.FindClassByName("WorkflowStep");
    if (stepClass == null) {
      return;
    }
    AlfaDiagram aFld = diagram.FindToolboxItem(WorkflowItemsGroup, WorkflowRuntimeStep);
    if (aFld == null) {
      return;
    }
    string itemSource = AlfaDiagramSource.GetSourceString(WorkflowItemsGroup, WorkflowRuntimeStep);
    // The property nodes of the RuntimeStep toolbox item act as the template, and each node's
    // ContentControlInfo names the WorkflowStep property it shows.
    AlfaDiagramObjectArray propertyNodes = aFld.GetPropertyValueNodes();
    UserItemPropDefArray itemProps = new UserItemPropDefArray(propertyNodes.Count);
    for (int ii = 0; ii < propertyNodes.Count; ii++) {
      AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)propertyNodes[ii];
      if (node.ContentControlInfo != "") {
        UserItemPropDef itemProp = new UserItemPropDef(stepClass, node, node.ContentControlInfo);
        itemProp.ShortDateTimeFormat = true;
        itemProps.Add(itemProp);
      }
    }
    if (itemProps.Count == 0) {
      return;
    }
    diagram.ObjectRescanProperties = false;
    var wfStepSql = new AlfaSql("WorkflowStep", "", "");
    // The first query only collects references to the WorkflowStep rows whose Workflow contains
    // the base reference; the second loads the needed columns for those rows, ordered by Start.
    wfStepSql.Where = "Workflow Contains " + baseReference.ToSqlString();
    AlfaDataSet aSet = ms.GetDataSet(wfStepSql);
    AlfaRefArray stepRefs = aSet.GetRowsReferences();
    AlfaStrArray baseProps = new AlfaStrArray();
    itemProps.GetShowProperties(baseProps);
    baseProps.Adjoin("Name");
    baseProps.Adjoin("Caption");
    baseProps.Adjoin("State");
    baseProps.Adjoin("Start");
    aSet = ms.GetDataSet(stepRefs, baseProps.ToCommaString(), "Start");
    // Maps each Name to the list of row indexes with that name; the second pass uses the last
    // index in the list.
    Hashtable hashStepTime = aSet.CreateHashTableForColumn("Name");
    for (int ii = 0; ii < stepNodes.Count; ii++) {
      AlfaDiagramObject stepNode = stepNodes[ii];
      if (IsExistingStepNode(stepNode)) {
        var nodeRt = (AlfaDiagramUserItem)stepNode;
        var stepRt= GetWorkflowStep(stepNode);
        // A template node with no row gets a placeholder row with reference (0,0), its translated
        // caption (the name if the caption is empty) and its name. For example, with five rows
        // loaded, the new row has index 5.
        AlfaIntArray codes = (AlfaIntArray)hashStepTime[nodeRt.DesignName];
        if (codes == null) {
          //no step row in DB
          AlfaDataSetRow newRow = aSet.AddEmptyRow();
          newRow.Reference = new AlfaReference(0, 0);
          string caption = stepRt.Caption;
          if (caption == "") {
            caption = stepRt.Name;
          }
          caption = Tr.TranslateMM(caption);
          aSet.SetValue(newRow, "Caption", caption);
          aSet.SetValue(newRow, "Name", nodeRt.DesignName);
          codes = new AlfaIntArray();
          codes.Add(aSet.Count - 1);
          hashStepTime.Add(nodeRt.DesignName, codes);
        }
      }
    }
    // By this point every template node has at least one row index, either real or a placeholder.
    for (int ii = 0; ii < stepNodes.Count; ii++) {
      AlfaDiagramObject stepNode = stepNodes[ii];
      if (IsExistingStepNode(stepNode)) {
        var nodeRt = (AlfaDiagramUserItem)stepNode;
        var stepRt = GetWorkflowStep(stepNode);
        AlfaIntArray codes = (AlfaIntArray)hashStepTime[nodeRt.DesignName];
        if (codes != null && codes.Count > 0) {
          // The node is switched to the RuntimeStep item and bound to the row's reference.
          nodeRt.ItemSource = itemSource;
          nodeRt.VisibleBackgroundShape = true;
          nodeRt.Rescan();
          int rt = codes[codes.Count - 1];
          nodeRt.ObjRef = aSet[rt].Reference;
          string state = aSet.GetString(rt, "State", false);
          // State is parsed by enum member name; a value that fails to parse is logged and the
          // color stays as it was.
          if (state != "") {
            try {
              AlfaWorkflowStep.States st = (AlfaWorkflowStep.States)Enum.Parse(typeof(AlfaWorkflowStep.States), state);
              SetBackColor(nodeRt, st);
            } catch (Exception ex) {
              LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
            }
          }
          string stepCaption = aSet.GetString(rt, "Caption");
          if (stepCaption == "") {
            stepCaption = aSet.GetString(rt, "Name");
          }
          // The tooltip is the row's caption, or the row's name when the caption is empty.
          nodeRt.ToolTip = stepCaption;
          for (int ii1 = 0; ii1 < itemProps.Count; ii1++) {
            UserItemPropDef itemProp = (UserItemPropDef)itemProps[ii1];
            AlfaDiagramNodeBase node = itemProp.Item;
            object[] imageVals = itemProp.GetImageValues(aSet, rt);
            // A PlainText node shows its translated original text only when the property's image
            // value is defined and is blank otherwise; a PropertyValue node shows the image file
            // name. Other content types are left unchanged.
            switch (node.ContentType) {
              case AlfaDiagramObjectContentType.PlainText:
                string theVal = "";
                if (itemProp.IsImageDefined(imageVals)) {
                  theVal = Tr.TranslateMM(node.OriginalContent);
                }
                nodeRt.SetText(node.DesignName, theVal);
                break;
              case AlfaDiagramObjectContentType.PropertyValue:
                string fileName = itemProp.GetImage(imageVals);
                nodeRt.SetText(node.DesignName, fileName);
                break;
            }
          }
        }
      }
    }
  }
  /// <summary>
  /// Starts from the current back color, so a state with no case here keeps it. Confirmed turns
  /// light green, Refused light red, Pending lemon chiffon, and Error, Started, Stopped and
  /// Canceled light gray.
  /// </summary>
  protected void SetBackColor(AlfaDiagramObject anObj, AlfaWorkflowStep.States aState) {
    var aBrush = (System.Drawing.Color)anObj.BackColor;
    switch (aState) {
      case AlfaWorkflowStep.States.Confirmed:
        aBrush = System.Drawing.Color.FromArgb(183, 242, 168);
        break;
      case AlfaWorkflowStep.States.Refused:
        aBrush = System.Drawing.Color.FromArgb(244, 191, 176);
        break;
      case AlfaWorkflowStep.States.Error:
      case AlfaWorkflowStep.States.Started:
      case AlfaWorkflowStep.States.Stopped:
      case AlfaWorkflowStep.States.Canceled:
        aBrush = System.Drawing.Color.LightGray;
        break;
      case AlfaWorkflowStep.States.Pending:
        aBrush = System.Drawing.Color.LemonChiffon;
        break;
    }
    anObj.BackColor = aBrush;
  }
  /// <summary>
  /// Shows values read from the step templates themselves, fetched by reflection, instead of
  /// database rows.
  /// </summary>
  protected void RescanStepTemplateNodes(AlfaDiagramObjectArray stepNodes) {
    if (stepNodes.Count == 0) {
      return;
    }
    AlfaDiagram aFld = diagram.FindToolboxItem(WorkflowItemsGroup, WorkflowStep);
    if (aFld == null) {
      return;
    }
    Type typeObj = typeof(AlfaWorkflowStepTemplate);
    AlfaDiagramObjectArray propertyNodes = aFld.GetPropertyValueNodes();
    Hashtable getters = new Hashtable();
    // Runs backwards so that RemoveAt does not skip an entry; a node is dropped unless its
    // ContentControlInfo names a public property of AlfaWorkflowStepTemplate that has a getter.
    for (int ii = propertyNodes.Count - 1; ii >= 0; ii--) {
      AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)propertyNodes[ii];
      if (node.ContentControlInfo != "") {
        PropertyInfo prop = typeObj.GetProperty(node.ContentControlInfo);
        if (prop != null) {
          MethodInfo getter = prop.GetGetMethod();
          if (getter != null) {
            getters.Add(node, getter);
            continue;
          }
        }
      }
      propertyNodes.RemoveAt(ii);
    }
    if (propertyNodes.Count == 0) {
      return;
    }
    for (int ii = 0; ii < stepNodes.Count; ii++) {
      AlfaDiagramObject stepNode = stepNodes[ii];
      if (IsExistingStepNode(stepNode)) {
        var nodeRt = (AlfaDiagramUserItem)stepNode;
        var stepRt = GetWorkflowStep(stepNode);
        for (int ii1 = 0; ii1 < propertyNodes.Count; ii1++) {
          AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)propertyNodes[ii1];
          MethodInfo getter = (MethodInfo)getters[node];
          if (getter != null) {
            object val = getter.Invoke(stepRt, null);
            // A null value leaves the node's text as it was.
            if (val != null) {
              switch (node.ContentType) {
                case AlfaDiagramObjectContentType.PlainText:
                  string theVal = "";
                  // For PlainText, the translated text is shown when a bool is true or when any
                  // other value has a non-empty string form; otherwise the text is blank.
                  if (val is bool) {
                    if ((bool)val) {
                      theVal = Tr.TranslateMM(node.OriginalContent);
                    }
                  } else {
                    if (val.ToString() != "") {
                      theVal = Tr.TranslateMM(node.OriginalContent);
                    }
                  }
                  nodeRt.SetText(node.DesignName, theVal);
                  break;
                case AlfaDiagramObjectContentType.PropertyValue:
                  string fileName = val.ToString();
                  nodeRt.SetText(node.DesignName, fileName);
                  break;
              }
            }
          }
        }
      }
    }
  }
  protected AlfaDiagramObjectArray GetAllDiagramLinks() {
    // The capacity is set to the object count, the most the result can hold.
    AlfaDiagramObjectArray result = new AlfaDiagramObjectArray(diagram.Objects.Count);
    for (int ii = 0; ii < diagram.Objects.Count; ii++) {
      AlfaDiagramObject obj = diagram.Objects[ii];
      if (obj.IsLink) {
        result.Add(obj);
      }
    }
    return result;
  }
  /// <summary>
  /// Creates a node for each template at the origin and records an undo command for each one. It
  /// tracks the largest node width and height, then shifts the nodes into cells of that size with
  /// 10-unit gaps, starting at startPoint. Templates for which CreateUserItem returns null get no
  /// node.
  /// </summary>
  public AlfaDiagramObjectArray CreateStepNodes(AlfaWorkflowStepTemplateArray toCreate, AlfaDPoint startPoint) {
    AlfaDSize maxSize = AlfaDSize.Empty;
    AlfaDPoint orgPoint = new AlfaDPoint(0, 0);
    AlfaDiagramObjectArray newNodes = new AlfaDiagramObjectArray(toCreate.Count);
    string stepSource = AlfaDiagramSource.GetSourceString(WorkflowItemsGroup, WorkflowStep);
    for (int ii = 0; ii < toCreate.Count; ii++) {
      AlfaWorkflowStepTemplate t = toCreate[ii];
      AlfaDiagramNode node = diagram.CreateUserItem(stepSource, orgPoint);
      if (node != null) {
        node.DesignName = t.Name;
        node.SystemTag = t;
        AlfaDiagramCommand aCommand = new AlfaDiagramCommandCreate(diagram, node);
        diagram.UndoManager.AddCommand(aCommand);
        AlfaDSize nodeSize = node.Box.Size;
        if (maxSize.Width < nodeSize.Width) {
          maxSize.Width = nodeSize.Width;
        }
        if (maxSize.Height < nodeSize.Height) {
          maxSize.Height = nodeSize.Height;
        }
        newNodes.Add(node);
      }
    }
    if (newNodes.Count == 0) {
      return newNodes;
    }
    double xGap = 10.0;
    double yGap = 10.0;
    // Aims for a near-square grid: countX is the ceiling of the square root of n and countY is n
    // divided by countX, rounded up. For example, n = 5 gives countX = 3 and countY = 2.
    int countX = (int)Math.Ceiling(Math.Sqrt(newNodes.Count));
    int countY = 1;
    if (countX > 0) {
      countY = newNodes.Count / countX;
      if (newNodes.Count % countX != 0) {
        countY++;
      }
    }
    int maxX = 0;
    int maxY = 0;
    // When that grid would extend past the diagram's width or height, countX = -1 switches to wrap
    // mode, which fills each row until the next cell would cross the diagram's width.
    if ((startPoint.X + countX * maxSize.Width + (countX - 1) * xGap > diagram.Width) || (startPoint.Y + countY * maxSize.Height + (countY - 1) * yGap > diagram.Height)) {
      countX = -1;
    }
    for (int ii = 0; ii < newNodes.Count; ii++) {
      AlfaDiagramObject p = newNodes[ii];
      // maxY counts the cells in the current row and maxX the rows. When the rows run past the
      // diagram's height, layout restarts at the first row with the start point moved by one unit
      // on each axis.
      if (countX == -1 && maxY > 0 && ((startPoint.X + maxY * (maxSize.Width + xGap) + maxSize.Width > diagram.Width))) {
        maxY = 0;
        maxX++;
        if ((startPoint.Y + maxX * (maxSize.Height + yGap) + maxSize.Height > diagram.Height)) {
          maxX = 0;
          startPoint.X = startPoint.X + 1;
          startPoint.Y = startPoint.Y + 1;
        }
      }
      // The shift is measured from the origin, where every new node was created.
      AlfaDSize shft = new AlfaDSize(startPoint.X, startPoint.Y);
      shft.Width = shft.Width + maxY * (maxSize.Width + xGap);
      shft.Height = shft.Height + maxX * (maxSize.Height + yGap);
      p.Shift(ref shft);
      maxY++;
      // In grid mode a new row starts after countX nodes.
      if (countX != -1 && maxY >= countX) {
        maxY = 0;
        maxX++;
      }
    }
    return newNodes;
  }
  /// <summary>
  /// Looks through the objects from last to first and returns the first completed aggregate object,
  /// other than obj, whose occupied rectangle contains objRect. Links and attached objects never
  /// get an owner, and null is returned when nothing qualifies.
  /// </summary>
  public override AlfaDiagramObject FindGroupOwner(AlfaDiagramObject obj, AlfaDRect objRect) {
    for (int ii = diagram.Objects.Count - 1; ii >= 0; ii--) {
      AlfaDiagramObject anObj = diagram.Objects[ii];
      if (anObj.ActionComplete && obj != anObj) {
        if (anObj.IsAggregate) {
          if (!obj.IsLink && !obj.IsAttached) {
            if (anObj.OccupiedRectangle().Contains(objRect)) {
              return anObj;
            }
          }
        }
      }
    }
    return null;
  }}
