/*
 * Handles a static information-flow diagram. On rescan it runs Init. After the rescan it collects
 * the semantic nodes and connections and validates them. When the user draws a link, creating the
 * flow is delegated to a shared helper. Exceptions are stored on the diagram's error state rather
 * than thrown.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class InformationFlowStaticDiagramHandler : DiagramHandler{

		public InformationFlowStaticDiagramHandler()
		{
		}
		
		[AlfaMethod("DiagramHandler","OnRescan")]
		public void OnRescan(AlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager)
		{
			try{
				Init(aDiagram);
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
				
				// Both lists are fetched either way, but they are checked only when ifdContext is
				// set. Without it the rescan result is left as is.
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
		public void OnCreateInformationFlow(IAlfaDiagram aDiagram,IAlfaDiagramLink aLink){
			try{
				// Any failure while creating the flow is written to the diagram
				// error state.
				DiagramHandlerHelper.OnCreateInformationFlow(Cntx,aLink);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
	}
}
