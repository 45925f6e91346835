namespace QuanoLix
{
	/// <summary>
	/// Selects objects of a diagram (puts them into the draw state's selection) or deselects them,
	/// as an undoable step. Undo takes back only the changes the step made: objects already
	/// selected (or already not selected) stay as they were.
	/// </summary>
	public class AlfaDiagramCommandSelect : AlfaDiagramCommand
	{
		private AlfaDiagramObjectArray objects = new AlfaDiagramObjectArray();
		private AlfaDiagramObjectArray changed = new AlfaDiagramObjectArray();
		private bool bSelect;

		public AlfaDiagramCommandSelect(AlfaDiagram aDiagram, AlfaDiagramObject anObject, bool aSelect) :
			base(aDiagram, AlfaDiagramCommandType.Select)
		{
			objects.Add(anObject);
			bSelect = aSelect;
		}

		/// <summary>
		/// The objects are copied, so the selection itself may be passed.
		/// </summary>
		public AlfaDiagramCommandSelect(AlfaDiagram aDiagram, AlfaDiagramObjectArray anObjects, bool aSelect) :
			base(aDiagram, AlfaDiagramCommandType.Select)
		{
			objects.AddRange(anObjects);
			bSelect = aSelect;
		}

		public override bool Redo()
		{
			changed.Clear();
			AlfaDiagramObjectArray selection = diagram.State.Selected;
			for (int i = 0; i < objects.Count; i++)
			{
				AlfaDiagramObject o = objects[i];
				bool isSelected = selection.IndexOf(o) != -1;
				if (bSelect && !isSelected)
					selection.Add(o);
				else if (!bSelect && isSelected)
					selection.Remove(o);
				else
					continue;
				changed.Add(o);
			}
			return FinishRedo();
		}

		public override bool Undo()
		{
			AlfaDiagramObjectArray selection = diagram.State.Selected;
			for (int i = 0; i < changed.Count; i++)
			{
				if (bSelect)
					selection.Remove(changed[i]);
				else
					selection.Add(changed[i]);
			}
			return FinishUndo();
		}
	}
}
