namespace QuanoLix
{
	public partial class AlfaDiagram
	{
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives a new toolbox item template its default values: it is marked as a toolbox item,
		/// takes the diagram options anOptions (the defaults when none are given) and items drawn
		/// from it may be resized.
		/// </summary>
		public void SetToolboxDefaultValues (AlfaDiagramOptions anOptions = null)
		{
			SetStateFlags (AlfaDiagramState.Toolbox, true);
			SetDefaultValues (anOptions ?? new AlfaDiagramOptions ());
			ResizableItem = true;
		}
	}
}
