/*
 * Handles the diagram events for business-process service diagrams. The framework calls the
 * handler methods through their AlfaMethod tags. OnRescan loads into validCons the references of
 * the sequence flows, message flows and associations whose OwnerDiagram contains this diagram.
 * OnPostRescan then uses that list to hide visible connections that belong elsewhere and
 * connections whose endpoint is hidden, and it refreshes event and gateway icons from their stored
 * Trigger and Type values. validCons is the state shared between the two rescan passes, so the
 * hiding reflects the current diagram only when OnRescan has filled it first. The create,
 * duplicate, selector and after-create hooks pass the context and diagram references on to
 * DiagramHandlerHelper or BusinessServiceManager.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class BusinessProcessServiceDiagramHandler : DiagramHandler
	{
      /// <summary>
      /// validCons 直接通过OwnerDiagram获得与当前BFDiagram相关的连接
      /// </summary>
      private AlfaRefArray validCons = new AlfaRefArray();

      public BusinessProcessServiceDiagramHandler()
		{
		}

      /// <summary>
      /// Runs the base Init, then rebuilds validCons. Like every handler here, it records an
      /// exception on aDiagram.ErrorState and does not rethrow it, so a failure leaves validCons as
      /// it was before the call.
      /// </summary>
      [AlfaMethod("DiagramHandler", "OnRescan")]
      public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
      {
         try
         {
             this.Init(aDiagram);
             AlfaReference baseRef = GetBaseRef(aDiagram);
             // The diagram's own Reference, not the base reference, is the filter value, so only
             // connections owned by this diagram count as valid.
             this.GetConnectionsByOwnerDiagram(this.Cntx, aDiagram.Reference);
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
             AlfaDiagramLink link = null;
             // Each link gets one of three checks in order. A visible link missing from validCons
             // is hidden. Otherwise it is hidden when a non-null From or To node is hidden. For
             // example, a sequence flow in validCons whose source event is hidden ends up hidden
             // too. A null endpoint never hides a link, and no link is made visible here.
             for (int i = 0; i < links.Count; i++)
             {
                 link = links[i];
                 // 只有在当前BFDiagram内部的连接才视为有效连接
                 if (link.Visible && validCons.IndexOf(link.ObjRef) == -1)
                 {
                     link.Visible = false;
                 }
                 else if (link.From != null && !link.From.Visible)
                 {
                     link.Visible = false;
                 }
                 else if (link.To != null && !link.To.Visible)
                 {
                     link.Visible = false;
                 }

             }
             // Icon refresh runs after the link pass and works only on semantic nodes.
             this.RescanEvents(nodes);
             this.RescanGateways(nodes);
             // CheckNodes and CheckLinks run only when ifdContext is set.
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

      [AlfaMethod("DiagramHandler", "OnRescanLink")]
      public void OnRescanLink(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
      {
      }

      /// <summary>
      /// A node inside a group owner that is not an aggregate is locked into that group. Nodes with
      /// no owner, or inside an aggregate, keep whatever CanLeaveGroup they already had.
      /// </summary>
      [AlfaMethod("DiagramHandler", "OnRescanNode")]
      public void OnRescanGroupItem(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
      {
         try
         {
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

      [AlfaMethod("DiagramHandler", "OnCreateLink")]
      public void OnCreateLink(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
      {
         try
         {
             // Unlike the node hooks, this one passes aDiagram.BaseReference directly rather than
             // the result of GetBaseRef.
             DiagramHandlerHelper.OnCreateServiceDiagramFlow(this.Cntx, aLink, aDiagram.BaseReference, aDiagram.Reference);
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      [AlfaMethod("DiagramHandler", "OnCreateNode")]
      public void OnCreateEvent(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
      {
         try
         {
             AlfaReference baseRef = this.GetBaseRef(aDiagram);
             DiagramHandlerHelper.OnCreateServiceDiagramEvent(this.Cntx, aNode, baseRef, aDiagram.Reference);
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      [AlfaMethod("DiagramHandler", "OnCreateNode")]
      public void OnCreateNode(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
      {
         try
         {
             AlfaReference baseRef = this.GetBaseRef(aDiagram);
             DiagramHandlerHelper.OnCreateServiceDiagramNode(this.Cntx, aNode, baseRef, aDiagram.Reference);
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      [AlfaMethod("DiagramHandler", "OnDuplicateNode")]
      public void OnDuplicateServiceNode(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaReference aSrcRef, AlfaReference aNewRef)
      {
         try
         {
             AlfaReference baseRef = this.GetBaseRef(aDiagram);
             // The helper gets the source object reference, so the duplicate can be set up from
             // the original.
             DiagramHandlerHelper.OnDuplicateServiceDiagramService(this.Cntx, aNode, aSrcRef, baseRef, aDiagram.Reference);
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
      public void OnGetServiceSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
      {
         try
         {
             AlfaReference BaseRef = this.GetBaseRef(aDiagram);
             // The selector lists the business services provided by the diagram's base object.
             AlfaDataSet ds = BusinessServiceManager.GetObjectProvidedServices(this.Cntx, BaseRef);
             ds.Info = new AlfaDataSetInfo();
             // Shows a single translated "Business Service" column, bound to the Name column, with
             // width 50.
             ds.Info.CreateColInfo(SolTr.Translate("Business Service"), ds.Columns.IndexOf("Name"), 50);
             // The selectable classes are cleared first so that only BusinessService can be
             // picked.
             anInfo.SelectorInfo.SelectableClasses.Clear();
             anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
             anInfo.SelectorInfo.DataSet = ds;
             anInfo.SelectorInfo.Caption = "Select Service";
             anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      [AlfaMethod("DiagramHandler", "OnAfterCreate")]
      public void OnAfterCreateSemanticObject(IAlfaDiagram aDiagram, AlfaDiagramObject aSemObj)
      {
         try
         {
             // An object whose class cannot be resolved is left untouched.
             AlfaClass objClass = this.Cntx.FindClassById(aSemObj.ObjRef.ClassId);
             if (objClass == null)
             {
                 return;
             }

             // The two class checks are independent, so each object gets at most the helper that
             // matches its class name.
             if (objClass.Name == "BFEvent")
             {
                 DiagramHandlerHelper.OnAfterCreateBFEvent(this.Cntx, aSemObj);
             }
             // 创建/粘贴网关时，设置相应的默认图标
             if (objClass.Name == "BFGateway")
             {
                 DiagramHandlerHelper.OnAfterCreateBFGateway(this.Cntx, aSemObj);
             }
         }
         catch (Exception e)
         {
             aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }

      private void GetConnectionsByOwner(IAlfaContext aCntx, AlfaReference aBaseRef)
      {
         // Same three queries as GetConnectionsByOwnerDiagram, but filtered on Owner instead of
         // OwnerDiagram.
         string filter = "Owner Contains " + aBaseRef.ToSqlString();

         AlfaSql sql = new AlfaSql("BFSequenceFlow", "", "");
         sql.Where = filter;
         AlfaDataSet ds = aCntx.GetDataSet(sql);
         this.validCons = ds.GetRowsReferences();

         sql = new AlfaSql("BFMessageFlow", "", "");
         sql.Where = filter;
         ds = aCntx.GetDataSet(sql);
         this.validCons.Add(ds.GetRowsReferences());

         sql = new AlfaSql("BFAssociation", "", "");
         sql.Where = filter;
         ds = aCntx.GetDataSet(sql);
         this.validCons.Add(ds.GetRowsReferences());
      }

      private void GetConnectionsByOwnerDiagram(IAlfaContext aCntx, AlfaReference aBaseRef)
      {
         string filter = "OwnerDiagram Contains " + aBaseRef.ToSqlString();

         AlfaSql sql = new AlfaSql("BFSequenceFlow", "", "");
         sql.Where = filter;
         AlfaDataSet ds = aCntx.GetDataSet(sql);
         // The first result replaces validCons, which drops references from any earlier rescan.
         // The next two queries append to it.
         this.validCons = ds.GetRowsReferences();

         sql = new AlfaSql("BFMessageFlow", "", "");
         sql.Where = filter;
         ds = aCntx.GetDataSet(sql);
         this.validCons.Add(ds.GetRowsReferences());

         sql = new AlfaSql("BFAssociation", "", "");
         sql.Where = filter;
         ds = aCntx.GetDataSet(sql);
         this.validCons.Add(ds.GetRowsReferences());
      }

      private void SetComplexLinkName(IAlfaDiagramLink aLink)
      {
         // Names the link "<from> -> <to>", for example "Order -> Invoice", from the names of its
         // two endpoint objects. It needs both From and To to be set.
         AlfaRefArray refs = new AlfaRefArray(2);
         refs.Add(aLink.From.ObjRef);
         refs.Add(aLink.To.ObjRef);
         AlfaDataSet ds = Cntx.GetDataSet(refs, "Name", "");
         // The name is written only when both rows come back.
         if (ds.Count == 2)
         {
            AlfaDataSetRow r1 = ds[0];
            AlfaDataSetRow r2 = ds[1];
            string name = GetName(ds, 0) + " -> " + GetName(ds, 1);
            Cntx.PutValue(aLink.ObjRef, "Name", name);
         }
      }

      /// <summary>
      /// Returns the Name value of the row. When that is empty, it falls back to the translated
      /// caption of the row's class.
      /// </summary>
      private string GetName(AlfaDataSet ds, int iRow)
      {
         string name = ds.GetString(iRow, "Name");
         if (name == "")
         {
            string className = Cntx.GetClassName(ds[iRow].Reference);
            name = CommonUtil.GetClassTrCaption(Cntx, className);
         }
         return name;
      }
      /// <summary>
      /// Collects the BFEvent user items, grouped by object reference. One query then fetches the
      /// Trigger of each distinct event once, and every view of that event gets the matching icon.
      /// For example, an event drawn twice adds one reference to refArray and two nodes to its map
      /// entry.
      /// </summary>
      protected void RescanEvents(AlfaDiagramObjectArray allNodes)
      {
         int classId = Cntx.GetClassId("BFEvent");

         AlfaRefArray refArray = new AlfaRefArray(allNodes.Count);

         // 根据对象引用，存储相应的界面节点集合
         Dictionary<AlfaReference, AlfaDiagramUserItemArray> refNodesMap = new Dictionary<AlfaReference, AlfaDiagramUserItemArray>();

         for (int iRow = 0; iRow < allNodes.Count; iRow++)
         {
            AlfaDiagramObject node = allNodes[iRow];
            AlfaReference refr = node.ObjRef;
            if (refr.ClassId == classId && node is AlfaDiagramUserItem)
            {
               AlfaDiagramUserItemArray nodes;
               // The first view of a reference adds it to the query list. Later views only join
               // its node list, so the query has no duplicate references.
               if (!refNodesMap.TryGetValue(refr, out nodes))
               {
                  refArray.Add(refr);
                  nodes = new AlfaDiagramUserItemArray();
                  refNodesMap.Add(refr, nodes);
               }
               nodes.Add(node as AlfaDiagramUserItem);
            }
         }

         // Skips the query when the diagram has no event views.
         if (refArray.Count == 0) return;

         AlfaSelectSql sql = new AlfaSelectSql("BFEvent", refArray, "Trigger");

         AlfaDataSet ds = this.Cntx.GetDataSet(sql);

         for (int indexRow = 0; indexRow < ds.Count; indexRow++)
         {
            AlfaDiagramUserItemArray nodes;
            // Rows whose reference has no views in the map are ignored.
            if (refNodesMap.TryGetValue(ds[indexRow].Reference, out nodes))
            {
               string triggerName = ds.GetString(indexRow, "Trigger");
               DiagramHandlerHelper.SetBFEventIcon(nodes, triggerName);
            }
         }
      }

      /// <summary>
      /// Same grouping as RescanEvents, but for BFGateway views, reading the gateway Type to choose
      /// the icon.
      /// </summary>
      protected void RescanGateways(AlfaDiagramObjectArray allNodes)
      {
         int classId = this.Cntx.GetClassId("BFGateway");

         AlfaRefArray refArray = new AlfaRefArray(allNodes.Count);

         // 根据对象引用，存储相应的界面节点集合
         Dictionary<AlfaReference, AlfaDiagramUserItemArray> refNodesMap = new Dictionary<AlfaReference, AlfaDiagramUserItemArray>();

         for (int iRow = 0; iRow < allNodes.Count; iRow++)
         {
             AlfaDiagramObject node = allNodes[iRow];
             AlfaReference refr = node.ObjRef;
             if (refr.ClassId == classId && node is AlfaDiagramUserItem)
             {
                 AlfaDiagramUserItemArray nodes;
                 if (!refNodesMap.TryGetValue(refr, out nodes))
                 {
                     refArray.Add(refr);
                     nodes = new AlfaDiagramUserItemArray();
                     refNodesMap.Add(refr, nodes);
                 }
                 nodes.Add(node as AlfaDiagramUserItem);
             }
         }

         // Skips the query when the diagram has no gateway views.
         if (refArray.Count == 0) return;

         AlfaSelectSql sql = new AlfaSelectSql("BFGateway", refArray, "Type");

         AlfaDataSet ds = this.Cntx.GetDataSet(sql);

         for (int indexRow = 0; indexRow < ds.Count; indexRow++)
         {
             AlfaDiagramUserItemArray nodes;
             if (refNodesMap.TryGetValue(ds[indexRow].Reference, out nodes))
             {
                 string GatewayiType = ds.GetString(indexRow, "Type");
                 DiagramHandlerHelper.SetBFGatewayIcon(nodes, GatewayiType);
             }
         }
      }
   }


}
