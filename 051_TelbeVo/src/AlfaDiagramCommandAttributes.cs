using System.Collections.Generic;
using QuanoLix;

namespace TelbeVo
{
	/// <summary>
	/// Swaps the diagram attributes of the settings dialog (grid, connections, format, size) between
	/// the old and new script models through the diagram's JSON converter ("attr"). Its record
	/// carries both states, as the browser sends them.
	/// </summary>
	public class AlfaDiagramCommandAttributes : AlfaDiagramCommandDiagram
	{
		private readonly DiagramAttributesJS ov;
		private readonly DiagramAttributesJS nv;
		private readonly DiagramJSONConverter dc;

		public AlfaDiagramCommandAttributes(AlfaDiagram aDiagram, DiagramAttributesJS anOldVal, DiagramAttributesJS aNewVal, DiagramJSONConverter aDC)
			: base(aDiagram, AlfaDiagramCommandType.Diagram)
		{
			ov = anOldVal;
			nv = aNewVal;
			dc = aDC;
		}

		public override bool Undo()
		{
			dc.UpdateDiagramAttributes(ov, diagram);
			return FinishUndo();
		}

		public override bool Redo()
		{
			dc.UpdateDiagramAttributes(nv, diagram);
			return FinishRedo();
		}

		public override DCommand CreateDCommand()
		{
			return new DCommand
			{
				nv = WebUtils.SerializeJSObject(new List<DiagramAttributesJS> { ov, nv }, DiagramJSONConverter.GetDiagramKnownTypes()),
				type = "attr"
			};
		}
	}
}
