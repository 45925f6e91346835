namespace QuanoLix
{
	/// <summary>
	/// The interactive editing state of a diagram shown in a diagram control: which action the
	/// toolbox enabled, which one the mouse is executing and on which object.
	/// </summary>
	public partial class AlfaDiagramDrawState
	{
		/// <summary>
		/// The object being created, moved or resized by the executed action.
		/// </summary>
		public AlfaDiagramObject Dragged { get; set; }

		/// <summary>
		/// The object the user is working on (under the mouse, or activated); null for none.
		/// </summary>
		public AlfaDiagramObject Current { get; set; }

		/// <summary>
		/// The action the mouse is executing now.
		/// </summary>
		public AlfaDiagramObjectAction ExecutedAction { get; set; }

		/// <summary>
		/// The action the toolbox (or a menu command) enabled; the next mouse press executes it.
		/// </summary>
		public AlfaDiagramObjectAction EnabledAction { get; set; }

		/// <summary>
		/// What kind of action is going on (creating, moving, resizing, selecting, tool ...).
		/// </summary>
		public AlfaDiagramActionType ActionType { get; set; } = AlfaDiagramActionType.NoAction;

		/// <summary>
		/// Set while an action is held back by a restriction (a move the objects limit).
		/// </summary>
		public bool RestrictedAction { get; set; }

		/// <summary>
		/// Hands the background rectangles collected so far (BackRectangles) on to rects, to be
		/// redrawn with them, and starts a new collection.
		/// </summary>
		public void MoveBackRectangles(AlfaDRectArray rects)
		{
			if (rects != null)
			{
				rects.AddRange(BackRectangles);
			}
			BackRectangles.Clear();
		}
	}
}
