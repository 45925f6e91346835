using System.Collections.Generic;
using QuanoLix;

namespace TelbeVo
{
	/// <summary>
	/// Swaps one object's state between the old and new script models (DiagramObjectJS) through the
	/// diagram's JSON converter; the web diagram designer records it for every object the browser
	/// changed ("set"). Its record carries both states, as the browser sends them.
	/// </summary>
	public class AlfaDiagramCommandSet : AlfaDiagramCommandObjectModify
	{
		private readonly DiagramObjectJS ov;
		private readonly DiagramObjectJS nv;
		private readonly DiagramJSONConverter dc;

		public AlfaDiagramCommandSet(AlfaDiagram aDiagram, AlfaDiagramObject anObject, DiagramObjectJS anOldVal, DiagramObjectJS aNewVal, DiagramJSONConverter aDC)
			: base(aDiagram, anObject, AlfaDiagramCommandType.Modify)
		{
			ov = anOldVal;
			nv = aNewVal;
			dc = aDC;
		}

		public override bool Undo()
		{
			dc.UpdateDiagramObject(ov, commandObject);
			return FinishUndo();
		}

		public override bool Redo()
		{
			dc.UpdateDiagramObject(nv, commandObject);
			return FinishRedo();
		}

		public override DCommand CreateDCommand()
		{
			return new DCommand
			{
				pObj = commandObject,
				obj = commandObject.UniqueIdStr,
				nv = WebUtils.SerializeJSObject(new List<DiagramObjectJS> { ov, nv }, DiagramJSONConverter.GetDiagramKnownTypes()),
				type = "set"
			};
		}
	}
}
