/*
 * Handles the diagram events for deployment diagrams. After a rescan, OnPostRescan sets the name
 * and icon of each DeploymentElement view from its Component object, or sets the element's own
 * Name when it has no Component. It then hides every visible link that has a hidden endpoint.
 * OnGetEngineActionExecutor returns DPL_EngineActionExecutor for copy, document generation and
 * print, DiagramSubstituteExecutor for node substitution, and null for any other action.
 * DPL_EngineActionExecutor, after building the rescan data tree, adds a DeploymentElement child
 * under each Deployment node found in the tree.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class DeploymentDiagramHandler : DiagramHandler
	{
      protected bool bShowOtherDeploymentCons = true;
      private AlfaRefArray validCons = new AlfaRefArray();

      private AlfaRefArray otherDeploymentCons = new AlfaRefArray();

      public DeploymentDiagramHandler()
		{
		}

      [AlfaMethod("DiagramHandler", "OnRescan")]
      public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
      {
         try
         {
             // OnRescan only runs the base Init. Errors go to ErrorState.
             this.Init(aDiagram);
         }
         catch (Exception e)
         {
             aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }
      [AlfaMethod("DiagramHandler", "OnPostRescan")]
      public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
      {
         try
         {
             AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
             AlfaDiagramLinkArray links = aManager.GetConnections();
             // Element names and icons are refreshed before the link pass.
             this.RescanDeploymentElements(nodes);
             // Only visible links are checked. One is hidden when its non-null From node is
             // hidden, or else when its non-null To node is hidden. No ownership filter applies
             // here.
             for (int i = 0; i < links.Count; i++)
             {
                 AlfaDiagramLink link = links[i];
                 if (link.Visible)
                 {
                     if (link.From != null && !link.From.Visible)
                     {
                         link.Visible = false;
                     }
                     else if (link.To != null && !link.To.Visible)
                     {
                         link.Visible = false;
                     }
                 }
             }
            if (ifdContext != null)
            {
            CheckNodes(nodes);
            CheckLinks(links);
          }
         }
         catch (Exception e)
         {
             aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      [AlfaMethod("DiagramHandler", "OnRescanNode")]
      public void OnRescanGroupItem(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
      {
        try
        {
            // Locks a node into a group owner that is not an aggregate, as in the business-process
            // handler.
            if (aNode.GroupOwner != null && !aNode.GroupOwner.IsAggregate)
            {
                aNode.CanLeaveGroup = false;
            }
        }
        catch (Exception e)
        {
            aDiagram.ErrorState.Set(e, AppError.Exception);
        }
      }

      /// <summary>
      /// Works in two passes. The first groups DeploymentElement views by reference and reads each
      /// element's Component and Name. The second groups views by their Component reference and
      /// reads Name, Version and Icon once for each distinct component.
      /// </summary>
      private void RescanDeploymentElements(AlfaDiagramObjectArray nodes)
      {
         // 获取    DeploymentElement所属，要显示的Deployment, 类图，Service,FunctionalProcess,以及一般开发模型，的引用
      
         AlfaDiagramUserItemArray deploymentElements = new AlfaDiagramUserItemArray();
         RefHashArray DeploymentElementKeys = new RefHashArray();
         Dictionary<AlfaReference, AlfaDiagramUserItemArray> dicDeploymentElements = new Dictionary<AlfaReference,AlfaDiagramUserItemArray>();

         int classId = Cntx.GetClassId("DeploymentElement");
         for (int iRow = 0; iRow < nodes.Count; iRow++)
         {
            AlfaReference refr = nodes[iRow].ObjRef;
            if (refr.ClassId == classId)
            {
               deploymentElements.Add(nodes[iRow] as AlfaDiagramUserItem);
               // DeploymentElementKeys gathers the references for the query, and the dictionary
               // keeps every view of each element.
               DeploymentElementKeys.Adjoin(refr);
               AlfaDiagramUserItemArray items;
               if (!dicDeploymentElements.TryGetValue(refr, out items))
               {
                  dicDeploymentElements.Add(refr, items = new AlfaDiagramUserItemArray());
               }
               items.Add(nodes[iRow] as AlfaDiagramUserItem);
            }
         }
         if (deploymentElements.Count == 0)
         {
            return;
         }
         AlfaSql sql = new AlfaSelectSql("DeploymentElement", DeploymentElementKeys.RefArray, "Component,Name");
         AlfaDataSet ds = this.Cntx.GetDataSet(sql);

         // Stops when the element query returns nothing.
         if(AlfaDataSet.IsNullOrEmpty(ds))
         {
            return;
         }

         RefHashArray relatedObjects = new RefHashArray();
         Dictionary<AlfaReference, AlfaDiagramUserItemArray> dicRelatedObjects = new Dictionary<AlfaReference,AlfaDiagramUserItemArray>();

         for (int indexRow = 0; indexRow < ds.Count; indexRow++)
         {
            AlfaReference refKeyElement = ds[indexRow].Reference;
            AlfaReference refRelatedObj = ds.GetReference(indexRow, "Component");

            AlfaDiagramUserItemArray elements;
            if (dicDeploymentElements.TryGetValue(refKeyElement, out elements))
            {
               // An element without a Component shows its own Name. Otherwise its views are merged
               // into the list of its component, so several elements that point to one component
               // share a single entry.
               if (refRelatedObj.IsEmpty)
               {
                  string strName = ds.GetString(indexRow, "Name");
                  foreach (AlfaDiagramUserItem item in elements)
                  {
                     item.SetText("Name", strName);
                  }
               }
               else
               {
                  relatedObjects.Adjoin(refRelatedObj);
                  AlfaDiagramUserItemArray views;
                  if (!dicRelatedObjects.TryGetValue(refRelatedObj, out views))
                  {
                     dicRelatedObjects.Add(refRelatedObj, views = new AlfaDiagramUserItemArray());
                  }
                  foreach (AlfaDiagramUserItem item in elements)
                  {
                     views.Add(item);
                  }
               }
            }
         }
         AlfaModelSource ms =  Cntx.ModelSource;
         //关系对象：当前视图关联的相应模型的名称
         ds = this.Cntx.GetDataSet(relatedObjects.RefArray, "Name,Version,Icon", "");
         // JoinColumns is called with Name and Version, target Name and separator " v.", before
         // the Name column is read below.
         ds.JoinColumns("Name,Version", "Name", " v.");
         for (int indexRow = 0; indexRow < ds.Count; indexRow++)
         {
            AlfaReference refr = ds[indexRow].Reference;
            AlfaDiagramUserItemArray items;

            if (dicRelatedObjects.TryGetValue(refr, out items))
            {
               string strName = ds.GetString(indexRow, "Name");
               string strClassName = ms.GetClassAndStereotypeName(refr, ds[indexRow].Stereotype);
               string iconName = ds.GetString(indexRow, "Icon", false);
               // When the object has no Icon of its own, the icon comes from the diagram settings
               // for its class and stereotype name. The name is always set, but the icon is set
               // only when one was found.
               if(iconName == "")
               {
                  iconName = ms.DiagramManager.GetSettingsIconName(strClassName, ms);
               }
               foreach (AlfaDiagramUserItem item in items)
               {
                  if (iconName != "")
                  {
                     item.SetIcon("Icon", iconName, false);
                  }
                  item.SetText("Name", strName);
               }
            }
         }
      }

      [AlfaMethod("DiagramHandler", "OnGetEngineActionExecutor")]
      public DiagramEngineActionExecutor OnGetEngineActionExecutor(DiagramBaseEngine anEngine, DiagramEngineActionType aType)
      {
         DiagramEngineActionExecutor executor = null;
         // Copy, document generation and print share DPL_EngineActionExecutor, so each of them
         // gets the added DeploymentElement nodes.
         switch (aType)
         {
            case DiagramEngineActionType.DACCopyToClipboard:
               executor = new DPL_EngineActionExecutor(anEngine);

               break;
            case DiagramEngineActionType.DACGenerateModelDocument:
               executor = new DPL_EngineActionExecutor(anEngine);
               break;
            case DiagramEngineActionType.DACPrint:
               executor = new DPL_EngineActionExecutor(anEngine);
               break;
            case DiagramEngineActionType.SubstituteNode:
               executor = new DiagramSubstituteExecutor(anEngine);
               break;
         }
         return executor;
      }
   }

   public class DPL_EngineActionExecutor : DiagramEngineActionExecutor
   {
      public DPL_EngineActionExecutor(DiagramBaseEngine anEngine)
         : base(anEngine)
      {
      }

      /// <summary>
      /// Builds the data tree from the group nodes, then adds the DeploymentElement nodes to it.
      /// </summary>
      protected override void GetDataTreeForRescan(AlfaRefArray groupRefs, AlfaAggregateNodeDefArray entries)
      {
         this.rescanNodeData.GetDataTreeByNodes(this.groupNodes, entries);
         AddDeploymentElements();
      }

      /// <summary>
      /// Finds Deployment references in the tree and queries the DeploymentElements that belong to
      /// them. For each element not yet in the tree, it creates a child under the deployment's node
      /// and under each of that deployment's shadow nodes. Each child is one level deeper and holds
      /// a copy of UsedDeployment, or an empty string value when that is null.
      /// </summary>
      protected void AddDeploymentElements()
      {
         // 为Deployment元素添加DeploymentElement虚拟数据结点
         int classId = ms.Context.GetClassId("Deployment");
         AlfaRefArray refs = new AlfaRefArray();

         foreach (AlfaReference refr in rescanNodeData.Nodes.Keys)
         {
            if (refr.ClassId == classId)
            {
               refs.Add(refr);
            }
         }
         // Skips the query when the tree has no Deployment node.
         if (refs.Count == 0) return;
         AlfaSql sql = new AlfaSql("DeploymentElement", "Deployment,UsedDeployment", "");
         sql.Where = "Deployment CONTAINSOR " + refs.ToSqlString();

         AlfaDataSet ds = this.ms.GetDataSet(sql);
         if (AlfaDataSet.IsNullOrEmpty(ds)) return;

         AlfaDataTree firstTree = rescanNodeData.FirstTree;

         const string PropertyNameForDeploymentBack = "BackPropertyBased Deployment";
         // 根据DeploymentElements添加相应的DataTreeNode
         for (int iRow = 0; iRow < ds.Count; iRow++)
         {
            AlfaReference refDeployment = ds.GetReference(iRow, "Deployment");
            AlfaReference refElement = ds[iRow].Reference;
            AlfaDataTreeNode dtnRelated;
            // Elements already in the tree are skipped, so a rescan adds no second node for them.
            if (rescanNodeData.Nodes.TryGetValue(refElement, out dtnRelated) == false)
            {
               if (rescanNodeData.Nodes.TryGetValue(refDeployment, out dtnRelated) == true)
               {
                  AlfaValue usedValue = ds.GetValue(iRow, "UsedDeployment");
                  AlfaDataTreeNodeArray nodes = new AlfaDataTreeNodeArray();
                  nodes.Add(dtnRelated);
                  AlfaDataTreeNodeArray shadowNodes;
                  // 这个后台节点的字节点（在1级深度）有可能会被列在专门处理后台节点的方法之列
                  if (rescanNodeData.ShadowNodes.TryGetValue(refDeployment, out shadowNodes))
                  {
                     nodes.Add(shadowNodes);
                  }
                  foreach (AlfaDataTreeNode node in nodes)
                  {
                     AlfaDataTreeNode child = node.CreateEmptyNode(refElement);
                     child.PropertyName = PropertyNameForDeploymentBack;
                     child.ClassName = "DeploymentElement";
                     child.Level = node.Level + 1;
                     if (usedValue != null)
                     {
                        // Each child gets its own copy, so the children do not share one value
                        // object.
                        child.Values.Add(usedValue.GetCopy());
                     }
                     else
                     {
                        child.Values.Add(new AlfaStrValue());
                     }
                     // dtnRelated is added first, so the main-tree child is registered in Nodes.
                     // Children under shadow parents are kept in the element's ShadowNodes list.
                     if (node == dtnRelated)
                     {
                        rescanNodeData.Nodes[refElement] = child;
                     }
                     else
                     {
                        if (!rescanNodeData.ShadowNodes.TryGetValue(refElement, out shadowNodes))
                        {
                           shadowNodes = new AlfaDataTreeNodeArray();
                           rescanNodeData.ShadowNodes.Add(refElement, shadowNodes);
                        }
                        shadowNodes.Add(child);
                     }
                  }
               }
            }
         }
      }
   }

}
