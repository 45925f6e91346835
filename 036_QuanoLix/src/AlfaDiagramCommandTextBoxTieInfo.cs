namespace QuanoLix
{
	/// <summary>
	/// Ties an attached text box to a new place on the object it is attached to. The current tie
	/// position is copied here, so the command must be built before the box's tie info changes.
	/// </summary>
	public class AlfaDiagramCommandTextBoxTieInfo : AlfaDiagramCommandObjectModify
	{
		#region Data members
		private AlfaDiagramTextBox textBox;
		protected AlfaDiagramTiePosition sourceTieInfo;
		protected AlfaDiagramTiePosition targetTieInfo;
		#endregion

		//--------------------------------------------------------------------
		public AlfaDiagramCommandTextBoxTieInfo (AlfaDiagram aDiagram, AlfaDiagramTextBox aTextBox, AlfaDiagramTiePosition aTargetTieInfo) : base (aDiagram, aTextBox)
		{
			textBox = aTextBox;
			sourceTieInfo = new AlfaDiagramTiePosition (aTextBox.TieInfo);
			targetTieInfo = new AlfaDiagramTiePosition (aTargetTieInfo);
		}
		//--------------------------------------------------------------------
		public AlfaDiagramTextBox TextBox
		{
			get
			{
				return textBox;
			}
		}
		//--------------------------------------------------------------------
		public override bool Undo ()
		{
			textBox.TieInfo = new AlfaDiagramTiePosition (sourceTieInfo);

			return FinishUndo ();
		}
		//--------------------------------------------------------------------
		public override bool Redo ()
		{
			textBox.TieInfo = new AlfaDiagramTiePosition (targetTieInfo);

			return FinishRedo ();
		}
		//--------------------------------------------------------------------
		public override DCommand CreateDCommand ()
		{
			DCommand command = new DCommand ();
			command.pObj = commandObject;
			command.obj = commandObject.UniqueIdStr;
			command.ov = sourceTieInfo.Position.ToString (System.Globalization.CultureInfo.InvariantCulture);
			command.nv = targetTieInfo.Position.ToString (System.Globalization.CultureInfo.InvariantCulture);
			command.type = "set";

			return command;
		}
		//--------------------------------------------------------------------
	}
}
