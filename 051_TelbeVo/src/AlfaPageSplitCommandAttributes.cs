using QuanoLix;

namespace TelbeVo
{
	/// <summary>
	/// Swaps the page split attributes of the page split dialog (print layout, page format, margins)
	/// between the old and new script models through the diagram's JSON converter.
	/// </summary>
	public class AlfaPageSplitCommandAttributes : AlfaDiagramCommandDiagram
	{
		private readonly PageSplitAttributesJS ov;
		private readonly PageSplitAttributesJS nv;
		private readonly DiagramJSONConverter dc;

		public AlfaPageSplitCommandAttributes(AlfaDiagram aDiagram, PageSplitAttributesJS anOldVal, PageSplitAttributesJS aNewVal, DiagramJSONConverter aDC)
			: base(aDiagram, AlfaDiagramCommandType.Diagram)
		{
			ov = anOldVal;
			nv = aNewVal;
			dc = aDC;
		}

		public override bool Undo()
		{
			dc.UpdatePageSplitAttributes(ov, diagram);
			return FinishUndo();
		}

		public override bool Redo()
		{
			dc.UpdatePageSplitAttributes(nv, diagram);
			return FinishRedo();
		}
	}
}
