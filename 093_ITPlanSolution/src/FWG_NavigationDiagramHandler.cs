/*
 * Reacts to rescan and node events for a navigation diagram. OnRescan passes the diagram's context
 * reference to Init. For group items, OnRescanGroupItem locks every rescanned node inside its
 * group. Exceptions from these two handlers are caught and stored on the diagram's error state, so
 * the diagram engine never sees them thrown.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution {
	[AlfaClass("DiagramHandler")]
	public class FWG_NavigationDiagramHandler : AlfaExecutable
	{
		public FWG_NavigationDiagramHandler()
		{
		}
		
		private void Init(AlfaReference contextRef){
			if (contextRef.IsEmpty){
			}
		}
		[AlfaMethod("DiagramHandler","OnRescan")]
		public void OnRescan(IAlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager)
		{
			try{
				Init(aDiagram.ContextReference);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnRescanNode")]
		public void OnRescanNodeApplication(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode){
			if (aDiagram.ContextReference.IsEmpty){
			}
		}
		
		
		
		[AlfaMethod("DiagramHandler","OnRescanNode")]
		public void OnRescanGroupItem(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode){
			try{
				// This is set without checking GroupOwner, so it applies whether or not the node
				// is currently grouped.
				aNode.CanLeaveGroup = false;
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetGroupSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){

		}


		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetArtifactSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
		}
	}
}
