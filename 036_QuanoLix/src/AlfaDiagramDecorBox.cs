namespace QuanoLix
{
	/// <summary>
	/// A decoration box: a text box that shows a decoration text of a diagram object (a link or a
	/// node) in a decoration box shape. It behaves like a text box and differs only in its object
	/// name ("Decoration Box", short "DB"), so templates and converters can tell it apart.
	/// </summary>
	public class AlfaDiagramDecorBox : AlfaDiagramTextBox
	{
		public AlfaDiagramDecorBox() : base()
		{
		}

		public override string ObjectName { get { return StandardDiagramObjects.DecorBox; } }
		public override string ObjectNameShort { get { return DiagramObjectShortName.DecorBox; } }
		public override string GetDesignNamePrefix() { return "DecorBox"; }
	}
}
