using QuanoLix;

namespace AlfaDesign
{
	public partial class AlfaWorkflowDesignDiagramEngine
	{
		/// <summary>
		/// Subscribes the engine to the diagram's designer events: creation and deletion keep the
		/// workflow template in step, moves keep steps in their pools, the context menu offers the
		/// step commands, and a modified diagram is saved into the template.
		/// </summary>
		private void InitEvents()
		{
			diagram.Creating += OnCreating;
			diagram.Created += OnCreated;
			diagram.Deleting += OnDeleting;
			diagram.Deleted += OnDeleted;
			diagram.ValidatingMove += OnValidatingMove;
			diagram.EndMove += OnEndMove;
			diagram.GroupItemChanged += OnGroupItemChanged;
			diagram.Activated += OnActivated;
			diagram.ActivatingObject += OnActivatingObject;
			diagram.FillingPopupMenu += OnFillingPopupMenu;
			diagram.ModifiedEvent += OnDiagramChanged;
		}
	}
}
