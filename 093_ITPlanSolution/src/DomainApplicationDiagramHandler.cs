/*
 * Supplies the node selector for application diagrams by passing the diagram's base reference and
 * the action info to a shared helper, and reports any exception through the diagram's error state
 * instead of letting it escape.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution {
	[AlfaClass("DiagramHandler")]
	public class DomainApplicationDiagramHandler : ApplicationDiagramHandler{
		
		public DomainApplicationDiagramHandler()
		{
		}
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public override void OnGetApplicationSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode,AlfaActionInfo anInfo){
			try{
				AlfaReference refBase = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnGetApplicationSelector(Cntx,refBase,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		
	}
}
