/*
 * Builds an information-flow diagram for a presentation object: it picks the objects to draw from
 * the class of the base objects, places them as nodes on a circle and links them with information
 * flows, adding proposed flows when bProposedEnabled is set. GetDiagram resolves the base objects
 * through ReportUtility and calls CreateDiagram, which hands the work to one of three builders by
 * class name and then optionally adds link-count decorations, runs an auto-layouter for
 * non-default layouts, moves items and truncates the size. The builders share inherited state:
 * ifdContext loads objects and checks each node and link, maxNodeCount and maxLinkCount cap the
 * drawing and raise bShowThresholdWarning, itemSizeDef sets the node size, and sourceDict with
 * defConSource picks link shapes. OnGetData and OnExecuteAction show and toggle a ShowOnlyInternal
 * context value, which GetDiagramObjects reads for Project, Demand and EnterpriseRelease.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using MibeNor;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered as a "PresentationObjectHandler". Members such as Cntx, ifdContext, baseRef,
	/// bProposedEnabled, maxNodeCount and viewType are not declared in this class, so they come
	/// from InformationFlowDiagram.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class APP_InformationFlowDiagram : InformationFlowDiagram
  {
    /// <summary>
    /// Backing field for ComponentMngr; it stays null until that property is first read.
    /// </summary>
    protected ComponentManager _compMngr = null;
    public APP_InformationFlowDiagram()
    {
    }

    protected ComponentManager ComponentMngr
    {
      // Lazy creation: the manager is built once from the Cntx current at first access and then
      // reused, so a later change of Cntx does not reach this cached instance.
      get
      {
        if (_compMngr == null)
        {
          _compMngr = SolutionFactory.CreateComponentManager(Cntx);
        }
        return _compMngr;
      }
    }

	  /// <summary>
	  /// Runs after the base handler has loaded the data. Turns the layouter manager on and, for
	  /// Project, Demand and EnterpriseRelease diagrams, shows the view buttons and syncs the
	  /// ShowOnlyInternal check mark.
	  /// </summary>
	  [AlfaMethod("PresentationObjectHandler", "OnGetData")]
	  public override void OnGetData(AlfaPresentationDiagram anObject)
	  {
      base.OnGetData(anObject);
      // Set before the early return below, so it applies even when the view options menu is not
      // checked.
      anObject.LayouterManagerEnabled = true;

      // With bCheckViewOptionsMenu off, the buttons are left exactly as the base handler made
      // them.
      if (!bCheckViewOptionsMenu) return;

      try
      {
        bool bIsProjectType = false;
        // The class lookup is skipped when the object is already in error or has no diagram;
        // bIsProjectType then stays false and no button is touched.
        if (!anObject.ErrorState.IsError && anObject.Diagram != null)
        {
          // Uses the inherited baseRef field, not a parameter, to resolve the report's base
          // objects and their class.
          ReportBaseObjectsInfo repInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, baseRef);

          string className = repInfo.ClassName;
          // Only Project, Demand and EnterpriseRelease diagrams show the View and ShowOnlyInternal
          // buttons, because those classes read the ShowOnlyInternal context value in GetDiagramObjects.
          if (className == "Project" || className == "Demand" || className == "EnterpriseRelease")
          {
            bIsProjectType = true;
          }
        }

        if (bIsProjectType)
        {
          // Both buttons are looked up by name and may be missing, so each is null-checked before
          // use.
          AlfaButton btn = anObject.FindButtonByName("View");
          if(btn != null) btn.Visible = true;

          btn = anObject.FindButtonByName("ShowOnlyInternal");
          if (btn != null)
          {
            // The check mark mirrors the value stored in the context instance, so after a toggle
            // in OnExecuteAction the button shows the new state on the next data load.
            bool bShowOnlyInternal = Cntx.GetBoolValue(anObject.ContextInstance, "ShowOnlyInternal");
            btn.Checked = bShowOnlyInternal;
          }
        }
      }
      catch (System.Exception e)
      {
        // Any failure is recorded on the presentation object as AppError.Error instead of
        // propagating to the caller.
        anObject.ErrorState.Set(e, AppError.Error);
      }                  
	  }

	  /// <summary>
	  /// Lets the base handle the action first, then reacts only to the "ShowOnlyInternal" action
	  /// by flipping the stored flag.
	  /// </summary>
	  [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
	  public override void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
	  {
      base.OnExecuteAction(anObject, anInfo);
      try
      {
        if(anInfo.Name == "ShowOnlyInternal")
        {
          // Toggle example: a stored false is read, true is written back. UpdateContextInstance
          // then refreshes the context instance, which OnGetData reads for the check mark and
          // which feeds the next diagram build.
          bool bShowOnlyInternal = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyInternal");
           Cntx.PutValue(anObject.ContextReference, "ShowOnlyInternal", !bShowOnlyInternal);
           anObject.View.UpdateContextInstance();
        }
      }
      catch (System.Exception e)
      {
        // Errors from the toggle are stored on ErrorState like in OnGetData; the flag may be left
        // unchanged.
        anObject.ErrorState.Set(e, AppError.Error);
      }                  
	  }

    protected override void Init(AlfaPresentationDiagram anObject)
    {
      // Only forwards to the base; kept as an override point that GetDiagram calls before
      // building.
      base.Init(anObject);
    }

    /// <summary>
    /// Resolves the base objects through the report info, builds the diagram with CreateDiagram,
    /// names it "Report Objects" when report references are in use (otherwise an empty name), and
    /// then lets DiagramViewManager apply the saved view.
    /// </summary>
    protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
    {
      Init(anObject);

      // The report info supplies the base references, the reference that replaces aBaseRef and the
      // class name that drives the builder choice in CreateDiagram.
      ReportBaseObjectsInfo repInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, aBaseRef);
      AlfaRefArray baseRefs = repInfo.Refs;
      aBaseRef = repInfo.Reference;
      
      string baseClassName = repInfo.ClassName;
      string name = "";
      if(repInfo.UseReportRefs)
      {
        name = SolTr.Translate("Report Objects");
      }

      AlfaDiagram result = CreateDiagram(anObject, baseClassName, baseRefs);
      if (result != null)
      {
        result.Name = name;
        DiagramViewManager diagManager = new DiagramViewManager(Cntx);
        // The view manager gets the inherited ifdContext, diagramViewRef and bAggregate, so it
        // works on the same context the builders have just filled.
        diagManager.UpdateInformationFlowDiagram(anObject, result, ifdContext, diagramViewRef, bAggregate);
        // bAggregate is consumed by a single successful build; it is reset only when a diagram was
        // produced, so a null result leaves it set for the next call.
        bAggregate = false;
      }

      return result;
    }

    /// <summary>
    /// True only when the class name is one of the four names listed; the comma-separated string is
    /// split into an array, and the match is on the exact class name.
    /// </summary>
    protected override bool IsNavigatorObject(AlfaReference aRef)
    {
      string clsName = Cntx.GetClassName(aRef);

      AlfaStrArray objClasses = new AlfaStrArray("ApplicationGroup,Application,Component,LocalComponent", ',');
      return objClasses.Contains(clsName);
    }

    /// <summary>
    /// Always returns a new diagram with the landscape flag and the default format. With no base
    /// references it returns that empty diagram straight away, skipping decorations, layout,
    /// MoveItems and TruncateDiagramSize.
    /// </summary>
    protected AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, string aBaseClassName, 
      AlfaRefArray baseRefs)
    {
      AlfaDiagram result = anObject.CreateDiagram();
      result.Landscape = bLandscape;
      result.SetFormat(AlfaDiagramFormat.DefaultFormatName);
      if (baseRefs.Count == 0) return result;

      // Application, Component and LocalComponent draw the base objects with their direct
      // connections; InformationFlow, SolutionInformationFlow and BusinessService draw the flows
      // themselves; every other class name, such as Project, Demand or a group class, goes to the
      // group builder, which asks GetDiagramObjects for its nodes.
      switch (aBaseClassName)
      {
        case "Application":
        case "Component":
        case "LocalComponent":
          CreateObjectConnectionsDiagram(result, aBaseClassName, baseRefs);
          break;
        case "InformationFlow":
        case "SolutionInformationFlow":        
        case "BusinessService":
          CreateDiagramByInformationFlows(result, aBaseClassName, baseRefs);
          break;
        default:
          CreateGroupDiagram(result, aBaseClassName, baseRefs);
          break;
      }   
        
      // Link-count decorations are added only when the definition asks for them, the default
      // layout is active and no link properties are selected, because all three conditions must
      // hold.
      if(ifdContext.IFDef.LinkCountDecoration && 
        DiagramUtility.IsDefaultLayout(anObject.LayouterDefName) &&
        !ifdContext.LinkPropertiesSelected
        )
      {
        CreateLinkCountDecorations(result, ifdContext);
      }

      // Any layouter other than the default repositions the nodes that the builders placed on the
      // circle.
      if (!DiagramUtility.IsDefaultLayout(anObject.LayouterDefName))
      {
        DiagramLayouter diaLayouter = new ITPlanSolution.DiagramLayouter(Cntx);

        //For autolayout it is necessary to set diagram format for correct calculation of bounds
        Size initSize = result.GetLogInitSize();
        RectangleD bounds = new RectangleD(0, 0, initSize.Width, initSize.Height);
        // The inherited diagramFormat is applied only when it is non-empty and names a known
        // format; otherwise the bounds from the default format set above are used for the layout.
        if (diagramFormat != "" && AlfaDiagram.Formats.FindByName(diagramFormat) != null)
        {
          result.SetFormat(diagramFormat);
          initSize = result.GetLogInitSize();
          bounds = new RectangleD(0, 0, initSize.Width, initSize.Height);
        }

        diaLayouter.MakeLayout(result, anObject.LayouterDefName, bounds, anObject);
        // Text boxes are moved only after the layouter has placed the nodes.
        result.MoveAllTextBoxes();
      }
      
      // Both steps run for every non-empty build, whichever layout path was taken.
      MoveItems(result);
      TruncateDiagramSize(result);

      return result;
    }
    
    /// <summary>
    /// Draws the objects from GetDiagramObjects, capped at maxNodeCount, on one circle. It then
    /// finds the flows between the Applications and Peripherals beneath them and draws one
    /// condensed link for each ordered pair of drawn nodes that has flows.
    /// </summary>
    protected virtual void CreateGroupDiagram(AlfaDiagram aDiagram, string aBaseClassName,
      AlfaRefArray baseRefs)
    {      
      AlfaDiagramObject diaObj;
      
      // The drawing area is the whole diagram, starting at the origin.
      AlfaDRect insertRect = new AlfaDRect(new AlfaDPoint(0, 0), 
        new AlfaDSize(aDiagram.Width, aDiagram.Height));
      // Only a starting value; each node gets its own source from its class in the placement loop.
      string sourceId = "ApplicationItem:ApplicationGroup";

      AlfaRefArray diagramObjs = GetDiagramObjects(aBaseClassName, baseRefs, aDiagram.ContextReference);

      if (diagramObjs.Count == 0) return;

      // Cap example: with maxNodeCount 100 and 130 objects, RemoveRange(100, 30) keeps the first
      // 100 and sets the threshold warning.
      if (diagramObjs.Count > maxNodeCount)
      {
        diagramObjs.RemoveRange(maxNodeCount, diagramObjs.Count - maxNodeCount);
        bShowThresholdWarning = true;
      }

      // The tree lists the class entries that GetDataTree uses below to expand diagramObjs: groups
      // with "Applications", applications with "LocalComponents", and peripherals with no
      // attribute.
      AlfaDataTree navTree = new AlfaDataTree();
      navTree.AddClassEntry("ApplicationGroup", "Applications", "");
      navTree.AddClassEntry("Application", "LocalComponents", "");
      navTree.AddClassEntry("Peripheral", "", "");

      Cntx.GetDataTree(diagramObjs, navTree);
              
      // applGroups holds the tree's Application nodes; the Peripheral nodes are appended to it
      // below, so the link loops run over both kinds.
      AlfaDataTreeNodeArray applGroups = navTree.GetAllNodesIfClassEqual("Application");
      AlfaDataTreeNodeArray perifs = navTree.GetAllNodesIfClassEqual("Peripheral");
      
      AlfaRefArray appls = applGroups.GetReferences();
      AlfaRefArray perifos = perifs.GetReferences();
      // Applications and peripherals are loaded into ifdContext before any node or link is
      // checked.
      ifdContext.LoadClassObjects(appls);
      ifdContext.LoadClassObjects(perifos);

      applGroups.Add(perifs);

      // aps is the set of all application and peripheral references. It filters the flow queries
      // and checks each flow's ends in memory.
      RefHashArray aps = new RefHashArray();
      aps.Adjoin(appls);
      aps.Adjoin(perifos);

      // Without any Application or Peripheral beneath the diagram objects, nothing is drawn at
      // all, not even nodes for the groups themselves.
      if (aps.Count == 0) return;

      AlfaRefArray diagramConns = new AlfaRefArray();
      System.Collections.Hashtable appLinks = new System.Collections.Hashtable();
      System.Collections.Hashtable perifLinks = new System.Collections.Hashtable();
      
      AlfaSql sql = new AlfaSql("InformationFlow", "FromOwner,ToOwner", "");

      // Only flows whose FromOwner and ToOwner are both in aps are fetched; the same filter is
      // built for proposed flows below.
      sql.Where = "(AND FromOwner IN " + aps.RefArray.ToString_AQL() + " ToOwner IN " + aps.RefArray.ToString_AQL() + " )";

      AlfaDataSet ds = Cntx.GetDataSet(sql);

      if (bProposedEnabled)
      {
        sql = new AlfaSql("ProposedInformationFlow", "FromOwner,ToOwner", "");

        sql.Where = "(AND FromOwner IN " + aps.RefArray.ToString_AQL() + " ToOwner IN " + aps.RefArray.ToString_AQL() + " )";

        AlfaDataSet proposedds = Cntx.GetDataSet(sql);
        // Proposed flow rows are appended to the same data set, so the loop below handles both
        // kinds alike.
        ds.AddDataSet(proposedds, false);
      }

      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference conRef = ds[i].Reference;
        AlfaReference fromRef = ds.GetReference(i, "FromOwner");
        AlfaReference toRef = ds.GetReference(i, "ToOwner");

        if (!(aps.Contains(fromRef) && aps.Contains(toRef))) continue;

        // perifLinks maps each source owner to the flows that leave it, and appLinks maps each
        // target owner to the flows that reach it, for applications and peripherals alike.
        // Example: flow F from A to P adds F to perifLinks[A] and to appLinks[P].
        AlfaRefArray fromLinkArr = (AlfaRefArray)perifLinks[fromRef];
        if (fromLinkArr == null)
        {
          fromLinkArr = new AlfaRefArray();
          perifLinks[fromRef] = fromLinkArr;
        }
        fromLinkArr.Add(conRef);

        AlfaRefArray toLinkArr = (AlfaRefArray)appLinks[toRef];
        if (toLinkArr == null)
        {
          toLinkArr = new AlfaRefArray();
          appLinks[toRef] = toLinkArr;
        }
        toLinkArr.Add(conRef);
        
        diagramConns.Add(conRef);
      }
      if (diagramConns.Count > 0)
      {
        // Connection objects are loaded into ifdContext only when at least one flow passed the
        // filter.
        ifdContext.LoadObjects(diagramConns);
      }

      // Circle layout: with no itemSizeDef a node is 50 by 20. Example for an 800 by 600 diagram:
      // radius = min(600-10-20-4, 800-50-4)/2 = min(566, 746)/2 = 283, so the centre is at (308,
      // 293).
      double nodeMarg = 10;
      double itemMarg = 2;
      double marg = itemMarg;
      double width = 50;
      double height = 20;
      if(itemSizeDef != null)
      {
        width = itemSizeDef.Width;
        height = itemSizeDef.Height;
      }
      
      double radius = Math.Min(insertRect.Height - nodeMarg - height - 2 * marg,
          insertRect.Width - width - 2 * marg) / 2;

      double cx = radius + width / 2;
      double cy = radius + height / 2;

      ArrayList diaNodeCalBacks = new ArrayList(diagramObjs.Count);
      int nNodes = diagramObjs.Count;
      int nNode = 0;
      for (int i = 0; i < diagramObjs.Count; i++)
      {
        // Nodes are spread evenly by index; with 4 nodes the angles are 0, π/2, π and 3π/2.
        double angle = nNode * 2 * Math.PI / nNodes;
        AlfaDPoint pos = new AlfaDPoint(cx + radius * Math.Cos(angle), 
          cy + radius * Math.Sin(angle));
        nNode++;
        // A zero-size rectangle at the circle point is inflated by half the item width and height
        // to form the node's bounds.
        AlfaDRect rect = new AlfaDRect(pos, new AlfaDSize(0,0));
        rect.Inflate(width / 2, height / 2);
        string clsName = Cntx.GetClassName(diagramObjs[i].ClassId);
        // The item source follows each object's own class, so groups, applications and peripherals
        // can be drawn differently.
        sourceId = GetItemSource(clsName);   
        diaObj = CreateDiagramNode(aDiagram, diagramObjs[i], sourceId, rect);
        diaNodeCalBacks.Add(diaObj);
        // Every node is passed to ifdContext right after creation, before any link to it exists.
        ifdContext.CheckNode((AlfaDiagramNode)diaObj);
      }

      int nLinks = 0;

      // For each ordered pair of tree nodes, the flows that both leave the first and reach the
      // second are the flows from one to the other. Pairs include a node with itself, so a flow
      // between two members of one group is drawn as a link from that group's node to itself.
      for (int i = 0; i < applGroups.Count; i++)
      {
        // Links are counted with >, so one link more than maxLinkCount is created before stopping.
        // The inner break ends only the j loop, and this check then ends the outer loop.
        if (nLinks > maxLinkCount) break;
        AlfaDataTreeNode appFromGroup = applGroups[i];

        for (int j = 0; j < applGroups.Count; j++)
        {
          AlfaDataTreeNode appToGroup = applGroups[j];
          AlfaRefArray fromLinkArr = (AlfaRefArray)perifLinks[appFromGroup.Reference];
          AlfaRefArray toLinkArr = (AlfaRefArray)appLinks[appToGroup.Reference];
          if (fromLinkArr != null && toLinkArr != null)
          {
            AlfaRefArray sectArr = fromLinkArr.Intersection(toLinkArr);
            if (sectArr.Count > 0)
            {
              AlfaDiagramNode fromNode = null;
              AlfaDiagramNode toNode = null;

              // A tree node with a parent is drawn on its parent's node, so an application inside
              // a drawn group attaches its links to the group; a node without a parent uses its
              // own node.
              if (appFromGroup.Parent != null)
              {
                fromNode = FindItem(diaNodeCalBacks, appFromGroup.Parent);
              }
              else
              {
                fromNode = FindItem(diaNodeCalBacks, appFromGroup);
              }
              if (appToGroup.Parent != null)
              {
                toNode = FindItem(diaNodeCalBacks, appToGroup.Parent);
              }
              else
              {
                toNode = FindItem(diaNodeCalBacks, appToGroup);
              }

              // A pair is skipped when either end has no drawn node, which can happen after the
              // node cap removed it.
              if (fromNode != null && toNode != null)
              {
                if (bProposedEnabled)
                {
                  AlfaRefArray proposedConns = new AlfaRefArray();
                  // proposedConns is filled by SortReferencesByClass from sectArr. When it is not
                  // empty, it gets its own condensed link, drawn before the link for sectArr, so
                  // one pair can add two links to the count.
                  AlfaRefArray.SortReferencesByClass(sectArr, proposedConns);
                  if (proposedConns.Count > 0)
                  {                    
                    CreateCondensedConnection(aDiagram, fromNode,toNode, proposedConns);
                    nLinks++;
                    if (nLinks > maxLinkCount)
                    {
                      bShowThresholdWarning = true;
                      break;
                    }
                  }
                }
                // The second link for the pair is drawn and counted the same way; reaching the cap
                // here also skips the rest of the inner loop.
                if (sectArr.Count > 0)
                {        
                  CreateCondensedConnection(aDiagram, fromNode, toNode, sectArr);
                  nLinks++;
                  if (nLinks > maxLinkCount)
                  {
                    bShowThresholdWarning = true;
                    break;
                  }
                }
              }
            }
          }
        }
      }      
    }

    /// <summary>
    /// Draws the base objects and the objects connected to them. A single base object sits at the
    /// circle centre, several sit on an inner ring and the rest sit on the outer circle; links come
    /// from the connections ApplicationManager returns.
    /// </summary>
    private void CreateObjectConnectionsDiagram(AlfaDiagram aDiagram, string aBaseClassName, AlfaRefArray baseRefs)
    {
      AlfaDiagramObject diaObj;
      AlfaDRect insertRect = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(aDiagram.Width, aDiagram.Height));
      string sourceId = "ApplicationItem:Application";

      AlfaRefArray diagramObjs = GetDiagramObjects(aBaseClassName, baseRefs, aDiagram.ContextReference);
      // The base references are put in front of the connected objects before duplicates are
      // removed, so they come first when the node cap cuts the tail.
      diagramObjs.InsertRange(0, baseRefs);
      diagramObjs.RemoveDuplications();

      if (diagramObjs.Count > maxNodeCount)
      {
        diagramObjs.RemoveRange(maxNodeCount, diagramObjs.Count - maxNodeCount);
        bShowThresholdWarning = true;
      }

      // The caller's baseRefs array is trimmed in place to maxNodeCount, so the base ring never
      // has more members than the cap allows.
      if (baseRefs.Count > maxNodeCount)
      {
        baseRefs.RemoveRange(maxNodeCount, baseRefs.Count - maxNodeCount);
      }

      // This source is used for the single centred base node; the ring loops pick a source per
      // object class.
      sourceId = GetItemSource(aBaseClassName);

      ObjectConnectionArray con = null;
      // CreateDiagram routes only Application, Component and LocalComponent here, so con is always
      // assigned before the link loop reads con.Count. Local component connections are looked up
      // from the base references, the others from all drawn objects.
      switch (aBaseClassName)
      {
        case "Application":
        case "Component":
          con = ApplicationManager.GetConnectionsBetweenObjects(Cntx, diagramObjs, "InformationFlow");
          if (bProposedEnabled)
          {
            ObjectConnectionArray conProposed = ApplicationManager.GetConnectionsBetweenObjects(Cntx, diagramObjs, "ProposedInformationFlow");
            con.AddRange(conProposed);
          }
          break;
        case "LocalComponent":
          con = ApplicationManager.GetLocalComponentConnections(Cntx, baseRefs, "InformationFlow");
          if (bProposedEnabled)
          {
            ObjectConnectionArray conProposed = ApplicationManager.GetLocalComponentConnections(Cntx, baseRefs, "ProposedInformationFlow");
            con.AddRange(conProposed);
          }
          break;
      }

      diagramObjs.RemoveDuplications();
      
      ifdContext.LoadObjects(diagramObjs);
      if (con != null) ifdContext.LoadObjects(con.GetConnectionReferences());

      // baseObjs serves as a set of base references; the null check keeps Hashtable.Add from
      // throwing on a duplicate key.
      System.Collections.Hashtable baseObjs = new System.Collections.Hashtable();
      for(int i = 0; i < baseRefs.Count; i++)
      {
        AlfaReference aRef = baseRefs[i];
        if(baseObjs[aRef] == null)
          baseObjs.Add(aRef, aRef);
      }

      // Calculate positions on circle diagram    
      double nodeMarg = 10;
      double itemMarg = 2;
      double marg = itemMarg;
      double width = 50;
      double height = 20;
      if (itemSizeDef != null)
      {
        width = itemSizeDef.Width;
        height = itemSizeDef.Height;
      }

      // Same circle size as the group builder; with an 800 by 600 diagram and 50 by 20 nodes the
      // outer radius is 283.
      double radius = Math.Min(insertRect.Height - nodeMarg - height - 2 * marg,
        insertRect.Width - width - 2 * marg) / 2;

      double cx = radius + width / 2;
      double cy = radius + height / 2;
      int nNodesBase = baseRefs.Count;
      ArrayList nodeCbs = new ArrayList(diagramObjs.Count);
      int nBase = 0;
      // nodeCount is the number of outer-ring nodes, for example 12 drawn objects with 3 base
      // objects leave 9 on the outer circle.
      int nodeCount = diagramObjs.Count - nNodesBase;
      AlfaDRect insertRectBase = AlfaDRect.Empty;

      // With exactly one base object it is placed at the centre (cx, cy) of the circle.
      if (baseRefs.Count == 1)
      {
        insertRectBase = new AlfaDRect(new AlfaDPoint(cx, cy), new AlfaDSize(0, 0));
        insertRectBase.Inflate(width / 2, height / 2);
        AlfaDiagramNode diagBaseNode = null;
        diagBaseNode = CreateDiagramNode(aDiagram, baseRefs[0], sourceId, insertRectBase);
        nodeCbs.Add(diagBaseNode);
        ifdContext.CheckNode(diagBaseNode);
      }
      else
      {
        // Inner ring radius: with 50 by 20 nodes max(25+2, 10+2) = 27. It is kept at min(radius,
        // 27) when outer nodes exist; base objects alone use the full radius.
        double rBase = Math.Max(width / 2 + marg, height / 2 + itemMarg);
        if (nodeCount > 0)
        {
          rBase = Math.Min(radius, rBase);
        }
        else
        {
          rBase = radius;
        }


        nBase = 0;
        
        for (int i = 0; i < baseRefs.Count; i++)
        {
          AlfaReference aRef = baseRefs[i];
          string clsName = Cntx.GetClassName(aRef);
          sourceId = GetItemSource(clsName);
          // Base objects are spread evenly on the inner ring by their own index, for example 3
          // bases at 0, 2π/3 and 4π/3.
          double angle = nBase * 2 * Math.PI / nNodesBase;
          AlfaDPoint posBase = new AlfaDPoint(cx + rBase * Math.Cos(angle), cy + rBase * Math.Sin(angle));
          nBase++;
          insertRectBase = new AlfaDRect(posBase, new AlfaDSize(0, 0));
          insertRectBase.Inflate(width / 2, height / 2);
          diaObj = CreateDiagramNode(aDiagram, aRef, sourceId, insertRectBase);
          nodeCbs.Add(diaObj);
          ifdContext.CheckNode((AlfaDiagramNode)diaObj);
        }
      }

      // Only objects that are not base objects are placed on the outer circle, spread over
      // nodeCount positions.
      if (nodeCount > 0)
      {
        int nNodes = nodeCount;
        nBase = 0;
        
        for (int i = 0; i < diagramObjs.Count; i++)
        {
          AlfaReference aRef = diagramObjs[i];
          if (!baseObjs.ContainsKey(aRef))
          {
            string clsName = Cntx.GetClassName(aRef);
            sourceId = GetItemSource(clsName);
            double angle = nBase * 2 * Math.PI / nNodes;
            AlfaDPoint pos = new AlfaDPoint(cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle));
            nBase++;
            insertRectBase = new AlfaDRect(pos, new AlfaDSize(0, 0));
            insertRectBase.Inflate(width / 2, height / 2);
            diaObj = CreateDiagramNode(aDiagram, aRef, sourceId, insertRectBase);
            nodeCbs.Add(diaObj);
            ifdContext.CheckNode((AlfaDiagramNode)diaObj);
          }
        }
      }
      int nLinks = 0;
      // Each connection becomes a link only when both ends have drawn nodes; connections to
      // objects cut by the node cap are dropped.
      for (int i = 0; i < con.Count; i++)
      {
        AlfaReference fromRef = con[i].fromRef;
        AlfaReference toRef = con[i].toRef;
        AlfaDiagramNode fromNode = FindItem(nodeCbs, fromRef);
        AlfaDiagramNode toNode = FindItem(nodeCbs, toRef);
        if (fromNode != null && toNode != null)
        {
          // With viewType "All Applications" every connection between drawn nodes is shown;
          // otherwise only connections touching a base object are shown.
          if (viewType == "All Applications" || baseObjs.ContainsKey(fromRef) ||
            baseObjs.ContainsKey(toRef))
          {
            string conSourceId;
            // The link source is looked up by the connection's class id, with defConSource when
            // the class has no entry.
            if (!sourceDict.TryGetValue(con[i].conRef.ClassId, out conSourceId))
            {
              conSourceId = defConSource;
            }
            AlfaDiagramLink diagLink = aDiagram.CreateConnection(fromNode, toNode, con[i].conRef, conSourceId, false);
            ifdContext.CheckLinkAndDecoration(aDiagram, diagLink, false);
            nLinks++;
            // As in the group builder, the break fires on the link after maxLinkCount, so
            // maxLinkCount + 1 links remain.
            if (nLinks > maxLinkCount)
            {
              bShowThresholdWarning = true;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps a class name to a diagram item source through DiagramUtility.
    /// </summary>
    protected string GetItemSource(string aClassName)
    {
      string itemSource = DiagramUtility.GetItemSourceFromClassName(aClassName);
      return itemSource;
    }

    /// <summary>
    /// Returns the references to draw for the given base class. Empty base references and class
    /// names not listed below give an empty array.
    /// </summary>
    AlfaRefArray GetDiagramObjects(string aBaseClassName, AlfaRefArray baseRefs,
      AlfaReference aContextRef)
    {
      if (baseRefs.Count == 0) return new AlfaRefArray();
      AlfaDataSet dataSet = null;
     
      switch (aBaseClassName)
      {                
        // EnterpriseRelease: collects the application and peripheral objects of each release.
        // Unless ShowOnlyInternal is set in the diagram context, it adds the applications and
        // peripherals on either end of their information flows, and of proposed flows when
        // enabled.
        case "EnterpriseRelease":
          EnterpriseReleaseManager releaseMng = new EnterpriseReleaseManager(Cntx);
          RefHashArray releaseObjs = new RefHashArray();

          for (int i = 0; i < baseRefs.Count; i++)
          {
            AlfaReference projRef = baseRefs[i];
            AlfaRefArray appsArr = releaseMng.GetApplicationObjects(projRef, true);
            releaseObjs.Adjoin(appsArr);
            appsArr = releaseMng.GetPeripheralObjects(projRef, true);
            releaseObjs.Adjoin(appsArr);
          }
          bool bOnlyInternal = Cntx.GetBoolValue(aContextRef, "ShowOnlyInternal");

          RefHashArray actObjs = new RefHashArray();
          actObjs.Adjoin(releaseObjs.RefArray);
          if (!bOnlyInternal)
          {
            actObjs.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, releaseObjs.RefArray, IF_Type.Input, "InformationFlow"));
            actObjs.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, releaseObjs.RefArray, IF_Type.Output, "InformationFlow"));
            actObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, releaseObjs.RefArray, IF_Type.Input, "InformationFlow"));
            actObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, releaseObjs.RefArray, IF_Type.Output, "InformationFlow"));
            if (bProposedEnabled)
            {
              actObjs.Adjoin(ApplicationManager.GetConnectedApplications(
                Cntx, releaseObjs.RefArray, IF_Type.Input, "ProposedInformationFlow"));
              actObjs.Adjoin(ApplicationManager.GetConnectedApplications(
                Cntx, releaseObjs.RefArray, IF_Type.Output, "ProposedInformationFlow"));
              actObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
                Cntx, releaseObjs.RefArray, IF_Type.Input, "ProposedInformationFlow"));
              actObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
                Cntx, releaseObjs.RefArray, IF_Type.Output, "ProposedInformationFlow"));
            }
          }

          return actObjs.RefArray;
        // Project: applications and peripherals are linked to the projects through ProjectArch
        // rows of Type 'Input'. With none found the method returns before the ShowOnlyInternal
        // flag is read.
        case "Project":          
          AlfaRefArray projectApplications = new AlfaRefArray();
          RefHashArray proApps = new RefHashArray();

          AlfaSql sql0 = new AlfaSql("Application", "");
          sql0.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Application.REFSTR";
          sql0.Where = "(AND ProjectArch.Type = 'Input' ProjectArch.Project CONTAINSOR '" + baseRefs+ "')";
          dataSet = Cntx.GetDataSet(sql0);
          if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            proApps.Adjoin(dataSet.GetRowsReferences());

          sql0 = new AlfaSql("Peripheral", "");
          sql0.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Peripheral.REFSTR";
          sql0.Where = "(AND ProjectArch.Type = 'Input' ProjectArch.Project CONTAINSOR '" + baseRefs + "')";
          dataSet = Cntx.GetDataSet(sql0);
          if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            proApps.Adjoin(dataSet.GetRowsReferences());
          
          projectApplications = proApps.RefArray;
          if (projectApplications.Count == 0) return projectApplications;

          bool bShowOnlyInternal = Cntx.GetBoolValue(aContextRef, "ShowOnlyInternal");
          RefHashArray projectObjs = new RefHashArray();
          projectObjs.Adjoin(projectApplications);

          if (!bShowOnlyInternal)
          {
            projectObjs.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, projectApplications, IF_Type.Input, "InformationFlow"));
            projectObjs.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, projectApplications, IF_Type.Output, "InformationFlow"));
            projectObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, projectApplications, IF_Type.Input, "InformationFlow"));
            projectObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, projectApplications, IF_Type.Output, "InformationFlow"));         
            if (bProposedEnabled)
            {
              projectObjs.Adjoin(ApplicationManager.GetConnectedApplications(
                Cntx, projectApplications, IF_Type.Input, "ProposedInformationFlow"));
              projectObjs.Adjoin(ApplicationManager.GetConnectedApplications(
                Cntx, projectApplications, IF_Type.Output, "ProposedInformationFlow"));
              projectObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
                Cntx, projectApplications, IF_Type.Input, "ProposedInformationFlow"));
              projectObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
                Cntx, projectApplications, IF_Type.Output, "ProposedInformationFlow"));   
            }
          }
          return projectObjs.RefArray;
        // Demand: same pattern as Project, but through DemandArch and without a Type filter.
        case "Demand":      
          AlfaRefArray appRefs = new AlfaRefArray();
          RefHashArray demandApps = new RefHashArray();

          AlfaSql sql1 = new AlfaSql("Application", "");
          sql1.Join = "INNERJOIN DemandArch ON DemandArch.Object = Application.REFSTR";
          sql1.Where = "DemandArch.Demand CONTAINSOR '" + baseRefs + "'";
          dataSet = Cntx.GetDataSet(sql1);
          if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            demandApps.Adjoin(dataSet.GetRowsReferences());

          sql1 = new AlfaSql("Peripheral", "");
          sql1.Join = "INNERJOIN DemandArch ON DemandArch.Object = Peripheral.REFSTR";
          sql1.Where = "DemandArch.Demand CONTAINSOR '" + baseRefs + "'";
          dataSet = Cntx.GetDataSet(sql1);
          if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            demandApps.Adjoin(dataSet.GetRowsReferences());
          
          appRefs = demandApps.RefArray;
          if (appRefs.Count == 0) return appRefs;

          bool bShowOnlyInternalDemand = Cntx.GetBoolValue(aContextRef, "ShowOnlyInternal");
          RefHashArray demandObjs = new RefHashArray();
          demandObjs.Adjoin(appRefs);

          if (!bShowOnlyInternalDemand)
          {
            demandObjs.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, appRefs, IF_Type.Input, "InformationFlow"));
            demandObjs.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, appRefs, IF_Type.Output, "InformationFlow"));
            demandObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, appRefs, IF_Type.Input, "InformationFlow"));
            demandObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, appRefs, IF_Type.Output, "InformationFlow"));
            if (bProposedEnabled)
            {
              demandObjs.Adjoin(ApplicationManager.GetConnectedApplications(
                Cntx, appRefs, IF_Type.Input, "ProposedInformationFlow"));
              demandObjs.Adjoin(ApplicationManager.GetConnectedApplications(
                Cntx, appRefs, IF_Type.Output, "ProposedInformationFlow"));
              demandObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
                Cntx, appRefs, IF_Type.Input, "ProposedInformationFlow"));
              demandObjs.Adjoin(ApplicationManager.GetConnectedPeripherals(
                Cntx, appRefs, IF_Type.Output, "ProposedInformationFlow"));
            }
          }
          return demandObjs.RefArray;
        // ApplicationGroup: returns the groups' direct ConsistsOf members followed by their
        // Applications, one level deep.
        case "ApplicationGroup":          
          dataSet = Cntx.GetDataSet(baseRefs, "ConsistsOf,Applications", "");
          AlfaRefArray appGrConsOf = dataSet.GetColumnRefArray("ConsistsOf");
          AlfaRefArray appGrRelated = dataSet.GetColumnRefArray("Applications");
          appGrConsOf.Add(appGrRelated);
          return appGrConsOf;
        // Application: returns only the connected applications and peripherals;
        // CreateObjectConnectionsDiagram adds the base applications itself.
        case "Application":          
          AlfaRefArray makedSelectApplication = new AlfaRefArray(baseRefs);
          AlfaRefArray allAppComps = ApplicationManager.GetConnectedApplications(
            Cntx, makedSelectApplication, IF_Type.Input, "InformationFlow");
          allAppComps.Adjoin(ApplicationManager.GetConnectedApplications(
            Cntx, makedSelectApplication, IF_Type.Output, "InformationFlow"));
          allAppComps.Adjoin(ApplicationManager.GetConnectedPeripherals(
            Cntx, makedSelectApplication, IF_Type.Input, "InformationFlow"));
          allAppComps.Adjoin(ApplicationManager.GetConnectedPeripherals(
            Cntx, makedSelectApplication, IF_Type.Output, "InformationFlow"));
          if (bProposedEnabled)
          {
            allAppComps.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, makedSelectApplication, IF_Type.Input, "ProposedInformationFlow"));
            allAppComps.Adjoin(ApplicationManager.GetConnectedApplications(
              Cntx, makedSelectApplication, IF_Type.Output, "ProposedInformationFlow"));
            allAppComps.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, makedSelectApplication, IF_Type.Input, "ProposedInformationFlow"));
            allAppComps.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, makedSelectApplication, IF_Type.Output, "ProposedInformationFlow"));
          }
          allAppComps.RemoveDuplications();
          return allAppComps;
        
        // Component: connected components come from ComponentMngr, and peripherals from
        // ApplicationManager in both flow directions.
        case "Component":
          AlfaRefArray makedSelectComp = new AlfaRefArray(baseRefs);
          AlfaRefArray allOthers = ComponentMngr.GetConnectedComponents(makedSelectComp, "InformationFlow");
          allOthers.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, makedSelectComp, IF_Type.Input, "InformationFlow"));
          allOthers.Adjoin(ApplicationManager.GetConnectedPeripherals(
            Cntx, makedSelectComp, IF_Type.Output, "InformationFlow"));
          
          if (bProposedEnabled)
          {
            allOthers.Adjoin(ComponentMngr.GetConnectedComponents(
                    makedSelectComp, "ProposedInformationFlow"));
            allOthers.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, makedSelectComp, IF_Type.Input, "ProposedInformationFlow"));
            allOthers.Adjoin(ApplicationManager.GetConnectedPeripherals(
              Cntx, makedSelectComp, IF_Type.Output, "ProposedInformationFlow"));
          }
          allOthers.RemoveDuplications();
          return allOthers;
        // BusinessObject: finds the BusinessData whose Type is one of the base objects, then the
        // applications that use that data through BusinessDataUsage and the endpoints of
        // information flows that carry it.
        case "BusinessObject":
          AlfaSql sql2 = new AlfaSql("BusinessData", "");
          sql2.Where = "Type IN " + baseRefs.ToString_AQL();
          dataSet = Cntx.GetDataSet(sql2);
          AlfaRefArray businessDatas = dataSet.GetRowsReferences();

          // Without matching business data the later queries are skipped and an empty array is
          // returned.
          if (businessDatas.Count == 0) return new AlfaRefArray();
          AlfaSql sql3 = new AlfaSql("Application", "");

          sql3.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR";

          sql3.Where = "BDU.Data IN " + businessDatas.ToString_AQL();
          dataSet = Cntx.GetDataSet(sql3);
          AlfaRefArray dataApps = dataSet.GetRowsReferences();

          sql3 = new AlfaSql("InformationFlow", "From,To");
          sql3.Where = "Data ContainsOR '" + businessDatas.ToCommaString() + "'";
          dataSet = Cntx.GetDataSet(sql3);
          AlfaRefArray infoApps = dataSet.GetColumnRefArray("From");
          infoApps.Adjoin(dataSet.GetColumnRefArray("To"));
          // The flow endpoints are filtered with RemoveIfClass against the Application class id
          // before they join the usage results.
          infoApps.RemoveIfClass(Cntx.GetClassId("Application"), false);

          dataApps.Adjoin(infoApps);
          dataApps.RemoveDuplications();

          return dataApps;
        // BusinessData: like BusinessObject, but the base objects are used directly as the data;
        // proposed flows that carry the data are added when enabled.
        case "BusinessData":          
          AlfaSql sql4 = new AlfaSql("Application", "");
          sql4.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR";
          sql4.Where = "BDU.Data IN " + baseRefs.ToString_AQL();
          dataSet = Cntx.GetDataSet(sql4);
          AlfaRefArray busDataApps = dataSet.GetRowsReferences();

          sql4 = new AlfaSql("InformationFlow", "From,To");
          sql4.Where = "Data ContainsOR '" + baseRefs.ToCommaString() + "'";
          dataSet = Cntx.GetDataSet(sql4);
          busDataApps.Adjoin(dataSet.GetColumnRefArray("From"));
          busDataApps.Adjoin(dataSet.GetColumnRefArray("To"));

          if (bProposedEnabled)
          {
            sql4 = new AlfaSql("ProposedInformationFlow", "From,To");
            sql4.Where = "Data ContainsOR '" + baseRefs.ToCommaString() + "'";
            dataSet = Cntx.GetDataSet(sql4);
            busDataApps.Adjoin(dataSet.GetColumnRefArray("From"));
            busDataApps.Adjoin(dataSet.GetColumnRefArray("To"));
          }

          busDataApps.RemoveIfClass(Cntx.GetClassId("Application"), false);
          busDataApps.RemoveDuplications();

          return busDataApps;
        // LocalComponent: plain SQL against the information flow tables collects both ends of
        // every flow that starts or ends at a base object, so the base objects themselves appear
        // in the result when they have flows.
        case "LocalComponent":
          string locCompSql = string.Format("SELECT A_FROM,A_TO FROM "+
            "INFORMATIONFLOW WHERE A_FROM IN {0} " +
            "OR A_TO IN {0}", baseRefs.ToSqlArray());
          dataSet = Cntx.ModelSource.GetDataSetSql(locCompSql);
          AlfaRefArray locRefs = dataSet.GetColumnRefArray("A_FROM");
          locRefs.Adjoin(dataSet.GetColumnRefArray("A_TO"));

          if (bProposedEnabled)
          {
            locCompSql = string.Format("SELECT A_FROM,A_TO FROM " +
              "PROPOSEDINFORMATIONFLOW WHERE A_FROM IN {0} " +
              "OR A_TO IN {0}", baseRefs.ToSqlArray());
            dataSet = Cntx.ModelSource.GetDataSetSql(locCompSql);
            locRefs.Adjoin(dataSet.GetColumnRefArray("A_FROM"));
            locRefs.Adjoin(dataSet.GetColumnRefArray("A_TO"));
          }

          locRefs.RemoveDuplications();
          return locRefs;
        // A BusinessProcessGroup is first expanded recursively through ConsistsOf into its
        // business processes. The processes are then expanded again, and their Applications, their
        // BusinessSupport objects and the providers of their consumed services are gathered.
        case "BusinessProcessGroup":
        case "BusinessProcess":
          AlfaRefArray busRefs = new AlfaRefArray(baseRefs);
          if (aBaseClassName == "BusinessProcessGroup")
          {
            busRefs = Cntx.GetAllObjectsRecursive(busRefs, "ConsistsOf");            
            busRefs = Cntx.GetDataSet(busRefs, "BusinessProcesses", "").GetColumnRefArray("BusinessProcesses");
            busRefs.RemoveDuplications();
          }            
          
          AlfaRefArray allObjs = Cntx.GetAllObjectsRecursive(busRefs, "ConsistsOf");
          dataSet = Cntx.GetDataSet(allObjs, "Applications", "");
          AlfaRefArray busDiaObjs = dataSet.GetColumnRefArray("Applications");
          busDiaObjs.RemoveDuplications();
          busDiaObjs.RemoveIfClass(Cntx.GetClassId("Application"), false);
          AlfaSql sql5 = new AlfaSql("BusinessSupport", "Object");
          sql5.Where = "XObject ContainsOR '" + busRefs.ToCommaString() + "'";
          dataSet = Cntx.GetDataSet(sql5);
          busDiaObjs.Adjoin(dataSet.GetColumnRefArray("Object"));
          busDiaObjs.RemoveDuplications();

          sql5 = new AlfaSql("BusinessService", "ConsumedServices.Provider");
          sql5.Where = "(AND Object ContainsOR '" + busRefs.ToCommaString() +
            "' ConsumedServices IS NOT NULL)";
          dataSet = Cntx.GetDataSet(sql5);
          busDiaObjs.Adjoin(dataSet.GetColumnRefArray("ConsumedServices.Provider"));
          busDiaObjs.RemoveDuplications();

          busDiaObjs.RemoveIfClass(Cntx.GetClassId("Application"), false);

          return busDiaObjs;
        // OrgaUnit: returns the Object of every BusinessSupport whose YObject contains one of the
        // units.
        case "OrgaUnit":
          AlfaDataSet proSet = null;
          AlfaRefArray proArr = new AlfaRefArray();
          AlfaSql sql6 = new AlfaSql("BusinessSupport", "Object");
          sql6.Where = "YObject ContainsOR '" + baseRefs.ToCommaString() + "'";
          proSet = Cntx.GetDataSet(sql6);
          proArr.Adjoin(proSet.GetColumnRefArray("Object"));
          proArr.RemoveIfClass(Cntx.GetClassId("Application"), false);
          proArr.RemoveDuplications();
          return proArr;
        // MarketProductGroup: the result starts with the groups and all their recursive ConsistsOf
        // members; support objects, applications and service providers are added only when those
        // groups have Objects.
        case "MarketProductGroup":
          AlfaRefArray prgRefs = Cntx.GetAllObjectsRecursive(baseRefs, "ConsistsOf");          
          AlfaDataSet prgSet = Cntx.GetDataSet(prgRefs, "Objects", "");
          AlfaRefArray objsArr = prgSet.GetColumnRefArray("Objects");
          if(objsArr.Count > 0)
          { 
            AlfaSql sql = new AlfaSql("BusinessSupport", "Object");
            sql.Where = "YObject ContainsOR '" + objsArr.ToCommaString() + "'";
            prgSet = Cntx.GetDataSet(sql);
            prgRefs.Adjoin(prgSet.GetColumnRefArray("Object"));
            prgRefs.RemoveDuplications();

            // Applications are adjoined here, so the BusinessSupport objects adjoined just above
            // reach the result.
            prgSet = Cntx.GetDataSet(objsArr, "Applications", "");
            prgRefs.Adjoin(prgSet.GetColumnRefArray("Applications"));
            prgRefs.RemoveDuplications();

            sql = new AlfaSql("BusinessService", "ConsumedServices.Provider");
            sql.Where = "(AND Object ContainsOR '" + objsArr.ToCommaString() +
              "' ConsumedServices IS NOT NULL)";
            prgSet = Cntx.GetDataSet(sql);
            prgRefs.Adjoin(prgSet.GetColumnRefArray("ConsumedServices.Provider"));
            prgRefs.RemoveDuplications();
          }
          prgRefs.RemoveIfClass(Cntx.GetClassId("Application"), false);
          return prgRefs;
        // MarketProduct: applications come from the whole product tree, but the BusinessSupport
        // and BusinessService queries use only the base products.
        case "MarketProduct":  
          AlfaRefArray prRefs = Cntx.GetAllObjectsRecursive(baseRefs, "ConsistsOf");
          AlfaDataSet prSet = Cntx.GetDataSet(prRefs, "Applications", "");
          prRefs = prSet.GetColumnRefArray("Applications");
          prRefs.RemoveDuplications();
          prRefs.RemoveIfClass(Cntx.GetClassId("Application"), false);

          AlfaSql sql7 = new AlfaSql("BusinessSupport", "Object");
          sql7.Where = "YObject ContainsOR '" + baseRefs.ToCommaString() + "'";
          prSet = Cntx.GetDataSet(sql7);
          prRefs.Adjoin(prSet.GetColumnRefArray("Object"));
          prRefs.RemoveDuplications();
          
          sql7 = new AlfaSql("BusinessService", "ConsumedServices.Provider");
          sql7.Where = "(AND Object ContainsOR '" + baseRefs.ToCommaString() +
              "' ConsumedServices IS NOT NULL)";
          prSet = Cntx.GetDataSet(sql7);
          prRefs.Adjoin(prSet.GetColumnRefArray("ConsumedServices.Provider"));
          prRefs.RemoveDuplications();
        
          prRefs.RemoveIfClass(Cntx.GetClassId("Application"), false);
          return prRefs;
        // DeviceGroup: same one-level pattern as ApplicationGroup, with Devices in place of
        // Applications.
        case "DeviceGroup":
          dataSet = Cntx.GetDataSet(baseRefs, "ConsistsOf,Devices", "");
          AlfaRefArray devGrConsOf = dataSet.GetColumnRefArray("ConsistsOf");
          AlfaRefArray devGrRelated = dataSet.GetColumnRefArray("Devices");
          devGrConsOf.Add(devGrRelated);
          return devGrConsOf;
        // Device: collects both owners of every flow owned by a base device, proposed flows
        // included when enabled. The base devices are appended after duplicate removal, so they
        // are always part of the result.
        case "Device":
          AlfaSql devSql = new AlfaSql("InformationFlow", "FromOwner,ToOwner");
          devSql.Where = "(OR FromOwner ContainsOR '" + baseRefs +
            "' ToOwner ContainsOR '" + baseRefs + "')";
          AlfaDataSet devDs = Cntx.GetDataSet(devSql);
          AlfaRefArray devHostRefs = devDs.GetColumnRefArray("FromOwner");
          devHostRefs.Adjoin(devDs.GetColumnRefArray("ToOwner"));

          if(bProposedEnabled)
          {
            devSql = new AlfaSql("ProposedInformationFlow", "FromOwner,ToOwner");
            devSql.Where = "(OR FromOwner ContainsOR '" + baseRefs +
              "' ToOwner ContainsOR '" + baseRefs + "')";
            devDs = Cntx.GetDataSet(devSql);
            devHostRefs.Adjoin(devDs.GetColumnRefArray("FromOwner"));
            devHostRefs.Adjoin(devDs.GetColumnRefArray("ToOwner"));
          }

          devHostRefs.RemoveDuplications();          
          devHostRefs.Adjoin(baseRefs);


          return devHostRefs;
        // Domain and DomainGroup: groups are first expanded recursively into their Domains. Each
        // domain's Application objects are then fetched, including associated ones when the
        // IncludeAssociatedApplications context flag is set.
        case "Domain":
        case "DomainGroup":
          AlfaRefArray domRefs = new AlfaRefArray(baseRefs);
          if(aBaseClassName == "DomainGroup")
          {
            domRefs = Cntx.GetAllObjectsRecursive(domRefs, "ConsistsOf");
            domRefs = Cntx.GetDataSet(domRefs, "Domains", "").GetColumnRefArray("Domains");
            domRefs.RemoveDuplications();
          }
    
          DomainManager domMngr = new DomainManager(Cntx);
          bool bWithAssociated = Cntx.GetBoolValue(aContextRef,
            "IncludeAssociatedApplications");

          AlfaRefArray domArr = new AlfaRefArray();

          for (int i = 0; i < domRefs.Count; i++)
          {
            AlfaReference domRef = domRefs[i];
            AlfaDataSet diaDevs = domMngr.GetDomainObjectsDataSet(domRef,
              "Application", bWithAssociated, null, null);
            if (!AlfaDataSet.IsNullOrEmpty(diaDevs))
            {
              domArr.Adjoin(diaDevs.GetRowsReferences());
            }
          }
          
          return domArr;   
      }
      return new AlfaRefArray();
    }
    /// <summary>
    /// Draws the owners of the given information flows as nodes on one circle and each flow row as
    /// a link between them. This builder applies neither maxNodeCount nor maxLinkCount.
    /// </summary>
    protected void CreateDiagramByInformationFlows(AlfaDiagram aDiagram, string aBaseClassName,
      AlfaRefArray baseRefs)
    {
      AlfaDataSet infoFlows = GetInformationFlowObjects(aBaseClassName, baseRefs);
      // The caller ends up with an empty diagram when the flow lookup yields nothing, including
      // the null returned for unsupported class names.
      if (AlfaDataSet.IsNullOrEmpty(infoFlows)) return;
      AlfaRefArray infoFlowRefs = infoFlows.GetRowsReferences();
      infoFlowRefs.RemoveDuplications();
      AlfaRefArray appRefs = infoFlows.GetColumnRefArray("FROMOWNER");
      appRefs.RemoveDuplications();
      appRefs.Adjoin(infoFlows.GetColumnRefArray("TOOWNER"));

      if (appRefs.Count == 0) return;
      AlfaDiagramObject diaObj;

      AlfaDRect insertRect = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(aDiagram.Width, aDiagram.Height));

      // Owners are loaded into ifdContext before the nodes are created; the flows are loaded
      // later, just before the links.
      ifdContext.LoadObjects(appRefs);

      // Calculate positions on circle diagram
      double nodeMarg = 10;
      double itemMarg = 2;
      double marg = itemMarg;
      double width = 50;
      double height = 20;
      
      if (itemSizeDef != null)
      {
        width = itemSizeDef.Width;
        height = itemSizeDef.Height;
      }

      double radius = Math.Min(insertRect.Height - nodeMarg - height - 2 * marg,
        insertRect.Width - width - 2 * marg) / 2;

      double cx = radius + width / 2;
      double cy = radius + height / 2;

      System.Collections.ArrayList nodeCbs = new System.Collections.ArrayList(appRefs.Count);
            
      int nNodes = appRefs.Count;
      int nBase = 0;
      for (int i = 0; i < appRefs.Count; i++)
      {
        AlfaReference aRef = appRefs[i];
        // Same even spread as the other builders: node i of n sits at angle i·2π/n on the outer
        // circle.
        double angle = nBase * 2 * Math.PI / nNodes;
        AlfaDPoint pos = new AlfaDPoint(cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle));
        nBase++;
        AlfaDRect rect = new AlfaDRect(pos, new AlfaDSize(0, 0));
        rect.Inflate(width / 2, height / 2);
        string clsName = Cntx.GetClassName(appRefs[i].ClassId);
        string itemSource = GetItemSource(clsName);        
        diaObj = CreateDiagramNode(aDiagram, aRef, itemSource, rect);
        nodeCbs.Add(diaObj);
        ifdContext.CheckNode((AlfaDiagramNode)diaObj);
      }

      ifdContext.LoadObjects(infoFlowRefs);
      // Loops over the rows of infoFlows rather than the deduplicated reference list, creating a
      // link for each row whose two owners both have nodes.
      for (int i = 0; i < infoFlows.Count; i++)
      {
        AlfaReference linkRef = infoFlows[i].Reference;
        AlfaReference fromRef = infoFlows.GetReference(i, "FROMOWNER");
        AlfaReference toRef = infoFlows.GetReference(i, "TOOWNER");
        AlfaDiagramNode fromNode = FindItem(nodeCbs, fromRef);
        AlfaDiagramNode toNode = FindItem(nodeCbs, toRef);
        if (fromNode != null && toNode != null)
        {
          string conSourceId;
          if (!sourceDict.TryGetValue(linkRef.ClassId, out conSourceId))
          {
            conSourceId = defConSource;
          }
          AlfaDiagramLink diagLink = aDiagram.CreateConnection(fromNode, toNode, linkRef, conSourceId, false);
          ifdContext.CheckLinkAndDecoration(aDiagram, diagLink, false);
        }
      }
    }

    /// <summary>
    /// Returns a data set whose rows reference information flows and whose FROMOWNER and TOOWNER
    /// columns name the owners, or null for class names not handled here.
    /// </summary>
    protected AlfaDataSet GetInformationFlowObjects(string aBaseClassName, AlfaRefArray baseRefs)
    {
      AlfaDataSet dataSet = null;
      switch (aBaseClassName)
      {
        // BusinessService: for each service with a Provider it collects the service itself (unless
        // the provider is a BusinessProcess) plus its consumed services. It then fetches the flows
        // targeting any of them through IFTargetService.
        case "BusinessService":
          RefHashArray devObjs = new RefHashArray();
          int busProCls = Cntx.GetClassId("BusinessProcess");

          AlfaDataSet bsDs = Cntx.GetDataSet(baseRefs, "Provider,ConsumedServices", "");
          for (int t = 0; t < bsDs.Count; t++)
          {
            AlfaReference bsRef = bsDs.GetReference(t, "Provider");

            if (!bsRef.IsEmpty)
            {
              if (bsRef.ClassId != busProCls)
              {
                devObjs.Adjoin(bsDs[t].Reference);
              }
              AlfaRefArray consByRefs = bsDs.GetRefArray(t, "ConsumedServices");
              devObjs.Adjoin(consByRefs);
            }
          }

          // Without any collected service the switch is left with dataSet still null.
          if (devObjs.Count == 0) break;
          AlfaSql sql = new AlfaSql("InformationFlow", "InformationFlow.FromOwner,InformationFlow.ToOwner", "");
          sql.Join = "InnerJoin IFTargetService ON IFTargetService.InformationFlow = InformationFlow.RefStr";
          sql.Where = " IFTargetService.Service ContainsOR " + devObjs.RefArray.ToSqlString();
          dataSet = Cntx.GetDataSet(sql);
          // Renamed so this branch exposes the same FROMOWNER and TOOWNER column names as the SQL
          // branch, which CreateDiagramByInformationFlows reads.
          dataSet.RenameColumn("InformationFlow.FromOwner", "FROMOWNER");
          dataSet.RenameColumn("InformationFlow.ToOwner", "TOOWNER");

          if (bProposedEnabled)
          {
            sql = new AlfaSql("ProposedInformationFlow", "ProposedInformationFlow.FromOwner,ProposedInformationFlow.ToOwner", "");
            sql.Join = "InnerJoin IFTargetService ON IFTargetService.InformationFlow = ProposedInformationFlow.RefStr";
            sql.Where = " IFTargetService.Service ContainsOR " + devObjs.RefArray.ToSqlString();
            AlfaDataSet proposedds = Cntx.GetDataSet(sql);
            proposedds.RenameColumn("ProposedInformationFlow.FromOwner", "FROMOWNER");
            proposedds.RenameColumn("ProposedInformationFlow.ToOwner", "TOOWNER");
            dataSet.AddDataSet(proposedds, false);
          }          

          break;
        case "ProposedInformationFlow":
        case "InformationFlow":
        case "SolutionInformationFlow":
          // The table name comes from the class's DBTableName, with INFORMATIONFLOW used when the
          // class is not found in the model.
          string tableName = "INFORMATIONFLOW";
          AlfaClass cls = Cntx.ModelSource.FindClassByName(aBaseClassName);
          if (cls != null)
            tableName = cls.DBTableName;

          string aSql = string.Format("SELECT REFSTR, FROMOWNER, TOOWNER " +
            "FROM {0} WHERE REFSTR IN {1}", tableName, baseRefs.ToString_NativeSql());
          dataSet = Cntx.ModelSource.GetDataSetSql(aSql);
          // The row references are set from the REFSTR column, so infoFlows[i].Reference gives
          // each flow.
          dataSet.SetRowReferenceFromColumn("REFSTR");
          dataSet.RemoveColumn("REFTSTR");
          break;
      }
      return dataSet;
    }

    /// <summary>
    /// Linear search for the node whose ObjRef equals the tree node's reference; returns null when
    /// none matches. The group builder calls it inside its pair loops, so the cost grows with nodes
    /// times pairs.
    /// </summary>
    protected AlfaDiagramNode FindItem(ArrayList objItems, AlfaDataTreeNode node)
    {
      for (int i = 0; i < objItems.Count; i++)
      {
        AlfaDiagramObject diaObj = (AlfaDiagramObject)objItems[i];
        if (diaObj.ObjRef.Equals(node.Reference))
        {
          return (AlfaDiagramNode)diaObj;
        }
      }

      return null;
    }

    /// <summary>
    /// Same linear search keyed by a reference; it returns the first match and null when the object
    /// has no node.
    /// </summary>
    protected AlfaDiagramNode FindItem(ArrayList objItems, AlfaReference aRef)
    {
      for (int i = 0; i < objItems.Count; i++)
      {
        AlfaDiagramNode diaObj = (AlfaDiagramNode)objItems[i];
        if (diaObj.ObjRef.Equals(aRef))
        {
          return (AlfaDiagramNode)diaObj;
        }
      }

      return null;
    }

    /// <summary>
    /// Draws one link standing for all flows in cons. The link's object and shape come from
    /// cons[0], and Tag2 stores the count; for example, three flows give Tag2 = 3. cons must not be
    /// empty, which the callers ensure by testing Count &gt; 0.
    /// </summary>
    protected void CreateCondensedConnection(AlfaDiagram aDiagram, AlfaDiagramNode fromItem, AlfaDiagramNode toItem,
      AlfaRefArray cons)
    {
      string conSourceId;
      if (!sourceDict.TryGetValue(cons[0].ClassId, out conSourceId))
      {
        conSourceId = defConSource;
      }
      AlfaDiagramLink diagLink = aDiagram.CreateConnection(fromItem, toItem, cons[0], conSourceId, false);
      diagLink.Tag2 = cons.Count;
      ifdContext.CheckLinkAndDecoration(aDiagram, diagLink, false);
    }
  }  
}
