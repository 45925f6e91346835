namespace QuanoLix
{
	public partial class AlfaDiagramNodeBase
	{
		/// <summary>
		/// The node's box moves by offset as an undoable step (the resize command, with the box
		/// moved), then the attached boxes and the links follow.
		/// </summary>
		public override void EndMove(ref AlfaDSize offset)
		{
			if (!actionComplete && Owner != null)
			{
				AlfaDiagramNodeResizeInfo before = new AlfaDiagramNodeResizeInfo(this);
				AlfaDiagramNodeResizeInfo after = new AlfaDiagramNodeResizeInfo(this);
				after.Box = NodeShape.Box + offset;
				AlfaDiagramCommandNodeResize command = new AlfaDiagramCommandNodeResize(Owner, this, before, after);
				Owner.UndoManager.AddCommand(command);
				command.Execute();
			}
			base.EndMove(ref offset);
			CheckLinks();
		}
	}
}
