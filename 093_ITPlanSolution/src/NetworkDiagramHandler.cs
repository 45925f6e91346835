/*
 * Adjusts the nodes of a network diagram. On rescan, device nodes whose device record has
 * InternalType "Router" are switched to a router item. After the rescan the nodes and connections
 * are validated when ifdContext is set. New links are turned into network routes through one
 * NetworkManager, which is created lazily and then reused. Exceptions are recorded on the
 * diagram's error state.
 */
using System;
using System.Collections.Generic;
using System.Text;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution {
	[AlfaClass("DiagramHandler")]
	public class NetworkDiagramHandler : DiagramHandler{
		NetworkManager nwm ;
		
		public NetworkDiagramHandler()
		{
		}
		
		[AlfaMethod("DiagramHandler","OnRescan")]
		public void OnRescan(AlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager)
		{
			try{
				Init(aDiagram);
				
				AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
				RescanDevices(nodes);	
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		[AlfaMethod("DiagramHandler","OnPostRescan")]
		public void OnPostRescan(IAlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager){
			try{
				AlfaDiagramObjectArray aNodes = aManager.GetSemanticNodes();
				AlfaDiagramLinkArray aLinks  = aManager.GetConnections();
				
				if (ifdContext != null){
					CheckNodes(aNodes);
					CheckLinks(aLinks);
				}
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnCreateLink")]
		public void OnCreateNetworkRoute(IAlfaDiagram aDiagram,IAlfaDiagramLink aLink){
			try{
				// The manager is built on the first link creation only. Later links reuse the same
				// instance.
				if (nwm == null){
					nwm = new NetworkManager (Cntx);
				}
				DiagramHandlerHelper.OnCreateNetworkRoute(Cntx,aLink,nwm);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		/// <summary>
		/// Collects nodes of class Device whose item source is "DeviceItem:Device" and groups them
		/// by reference, because several nodes can show the same device. It then reads InternalType
		/// for all of them in one query. If no such node exists, or the query returns nothing, the
		/// method returns without changing any node.
		/// </summary>
		void RescanDevices(AlfaDiagramObjectArray nodes){
			AlfaDiagramUserItemArray userItems = new AlfaDiagramUserItemArray();
			RefHashArray ra = new RefHashArray();
			
			Dictionary<AlfaReference, AlfaDiagramUserItemArray> refUserItems = 
				new Dictionary<AlfaReference, AlfaDiagramUserItemArray>();
			int deviceClassId = Cntx.GetClassId("Device");
			for (int i= 0;i < nodes.Count ; i++){
				AlfaReference nref = nodes[i].ObjRef;
				
				if (nref.ClassId == deviceClassId){
					AlfaDiagramUserItem userItem = nodes[i] as AlfaDiagramUserItem;
					if (userItem == null || userItem.Source != "DeviceItem:Device")
						continue;
					userItems.Add(userItem);
					ra.Adjoin (nref);
					AlfaDiagramUserItemArray array1;
					if (refUserItems.TryGetValue(nref, out array1) == false){
						refUserItems.Add(nref, array1 = new AlfaDiagramUserItemArray());						
					}
					array1.Add(userItem);
				}
			}
			if (userItems.Count == 0){
				return;
			}
			AlfaSql sql = new AlfaSelectSql("Device",ra.RefArray,"InternalType");
			AlfaDataSet dataSet =Cntx.GetDataSet( sql);
			if (AlfaDataSet.IsNullOrEmpty(dataSet))
				return;

			for (int i= 0;i < dataSet.Count ; i++){
				AlfaReference r = dataSet[i].Reference ;
				AlfaDiagramUserItemArray array1;
				// Rows are matched back to their nodes by reference. For example, if two nodes
				// show device D1 and D1's InternalType is "Router", both nodes get the router
				// source. Rows with any other type leave their nodes unchanged.
				if (refUserItems.TryGetValue(r, out array1) && dataSet.GetString(i,"InternalType") == "Router" ){
					foreach(AlfaDiagramUserItem ui in array1){
						ui.Source = "NetworkItems:Router";
					}
				}
			}
		}
	}
}
