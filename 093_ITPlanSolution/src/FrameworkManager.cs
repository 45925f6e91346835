/*
 * Creates a navigation diagram for a framework group: it builds a runtime diagram from its
 * definition and user options, places the group node at point (5,5), saves the diagram, and
 * relates it to the group through Diagrams.
 */
using QuanoLix;

namespace ITPlanSolution
{
	public class FrameworkManager
	{
		const string DiagramClassName	= "FWG_NavigationDiagram";
		public FrameworkManager()
		{
		}

		public static void CreateFrameworkGroup(AlfaCore.IAlfaContext aCntx,AlfaReference aGroupRef)
		{
			AlfaCore.AlfaModelSource model		= aCntx.ModelSource;

			AlfaDiagram diagram					= new AlfaDiagram(DiagramClassName,model.DiagramManager,model);
			diagram.DiagramDefName				= DiagramClassName;
			diagram.InitDiagramDefinition(model.AssemblyManager);

			AlfaDiagramOptions options			= AlfaCore.AlfaDiagramManager.GetUserDiagramOptions(model);
			diagram.SetDefaultValues(options);

			AlfaCore.AlfaRefArray nodes			= new AlfaCore.AlfaRefArray(aGroupRef);
			diagram.AddNodes(nodes,new AlfaDPoint(5,5),false);
			diagram.Modified					= true;

			// Saves before the reference is read, so the reference relates the stored diagram.
			model.DiagramManager.SaveRuntimeDiagram(diagram,model);

			// The reference is kept before Dispose, because the relation is added after the
			// diagram object is released.
			AlfaReference aDiagramRef			= diagram.Reference;
			diagram.Dispose();

			aCntx.AddRelation(aGroupRef,"Diagrams",aDiagramRef);
		}
		
	}
}
