/*
 * Picks the diagram to show for a business-service diagram object. GetDiagramRef maps a base
 * object to a diagram by its class, and the navigation overrides use that mapping. GetDiagram
 * reads DiagramView from the context before loading an information-flow diagram.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  // Business service diagram
  [AlfaClass("PresentationObjectHandler")]
	public class PROC_ServiceStaticDiagram : ObjectNavigationDiagram
	{
		private AlfaReference diagramViewRef = AlfaReference.Empty;

		public PROC_ServiceStaticDiagram()
		{
		}

		private void Init(AlfaPresentationDiagram anObject)
		{
			diagramViewRef = Cntx.GetRefValue(((AlfaPresentationObject)anObject).ContextReference, "DiagramView");
		}

		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{        
			Init(anObject);
			AlfaReference diagramRef = GetDiagramRef(aBaseRef);
			if (diagramRef.IsEmpty)
				return null;

      DiagramViewManager manager = new DiagramViewManager(Cntx);
			AlfaDiagram diagram = manager.LoadInformationFlowDiagram(anObject, diagramRef, ((AlfaPresentationObject)anObject).ContextReference, diagramViewRef, bAggregate);
			// The aggregate flag is reset after each load, so the next load is not aggregated
			// unless the flag is set again.
			this.bAggregate = false;
			return diagram;	
		}

		protected override bool IsNavigatorObject(AlfaReference aRef)
		{
			return !this.GetDiagramRef(aRef).IsEmpty;
		}

		protected override AlfaReference GetNavigationReference(AlfaReference aRef, ref string aViewName)
		{
			AlfaReference diagramRef = GetDiagramRef(aRef);
			// Objects with no diagram navigate to themselves.
			if (diagramRef.IsEmpty)
				diagramRef = aRef;
			return diagramRef;
		}

		protected AlfaReference GetDiagramRef(AlfaReference aBaseRef)
		{
			AlfaReference diagramRef = AlfaReference.Empty;
			
			// A service diagram is its own diagram. Activities and events point to one through
			// NavigationDiagram. Any other class gives an empty reference.
			switch (Cntx.GetClassName(aBaseRef))
			{
				case "BusinessProcessServiceDiagram":
					diagramRef = aBaseRef;
					break;
				case "BFActivity":
				case "BFServiceActivity":
				case "BFEvent":
					diagramRef = Cntx.GetRefValue(aBaseRef, "NavigationDiagram");
					break;
			}

			return diagramRef;
		}
	}
}
