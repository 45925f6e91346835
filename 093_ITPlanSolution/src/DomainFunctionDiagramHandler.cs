/*
 * Handles diagram events for a domain/function diagram. On rescan it runs Init and then GetBaseRef
 * for the diagram. Each node gets its grouping rights during node rescan. Both selector handlers
 * are bound to the same OnGetNodeSelector event and pass the base reference to different helpers.
 * Every handler catches its exceptions and records them on the diagram's error state.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class DomainFunctionDiagramHandler : DiagramHandler{

		public DomainFunctionDiagramHandler()
		{
		}
		
		[AlfaMethod("DiagramHandler","OnRescan")]
		public void OnRescan(AlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager)
		{
			try{
				Init(aDiagram);
				GetBaseRef(aDiagram);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnPostRescan")]
		public void OnPostRescan(IAlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager){
		}

				
		[AlfaMethod("DiagramHandler","OnRescanNode")]
		public void OnRescanNode(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode){
			try{
				// A grouped node cannot leave a group that is not an aggregate. A node in an
				// aggregate group keeps its current setting.
				if (aNode.GroupOwner != null){
						if(! aNode.GroupOwner.IsAggregate ){
							aNode.CanLeaveGroup = false;
						}
				}
				// This runs for every node, grouped or not, so no node can be dropped into a
				// group.
				aNode.CanComeInGroup = false;
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetDomainSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
			try{
				AlfaReference refBase = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnGetDomainSelector(Cntx,refBase,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetBusinessFunctionSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
			try{
				AlfaReference refBase = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnGetBusinessFunctionSelector(Cntx,refBase,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}

	}
}
