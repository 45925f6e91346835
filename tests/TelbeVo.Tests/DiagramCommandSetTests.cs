using System.Collections.Generic;
using QuanoLix;
using TelbeVo;
using Xunit;

namespace TelbeVo.Tests
{
	public class DiagramCommandSetTests
	{
		/// <summary>
		/// A node the browser moved is applied as 033's DiagramActionHelper applies it (old state from
		/// the converter, set command on the undo list, update); undo puts the old box back, and the
		/// command's record carries the old and new state the way the "set" command is read back.
		/// </summary>
		[Fact]
		public void UndoOfABrowserMoveRestoresTheNode()
		{
			RuntimePaths.Init();
			AlfaDiagram diagram = new AlfaDiagram();
			AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)diagram.CreateObjectByName("Rectangle", -1);
			node.Box = new AlfaDRect(10, 20, 40, 20);
			diagram.Objects.Add(node);
			diagram.RecreateIdHash();
			diagram.UndoManager.Activate();
			DiagramJSONConverter dc = new DiagramJSONConverter(diagram);

			DiagramNodeJS moved = (DiagramNodeJS)dc.CreateDiagramObjectJS(node);
			moved.box.x = 200;
			DiagramObjectJS oldObj = dc.CreateDiagramObjectJS(node);
			AlfaDiagramCommandSet cc = new AlfaDiagramCommandSet(diagram, node, oldObj, moved, dc);
			diagram.UndoManager.AddCommand(cc);
			dc.UpdateDiagramObject(moved, node);
			Assert.Equal(50, node.Box.X);

			DCommand record = cc.CreateDCommand();
			List<DiagramObjectJS> states = (List<DiagramObjectJS>)WebUtils.DeserializeJSObject(typeof(List<DiagramObjectJS>), record.nv, DiagramJSONConverter.GetDiagramKnownTypes());
			Assert.Equal("set", record.type);
			Assert.Equal(2, states.Count);

			Assert.True(diagram.UndoManager.CanUndo);
			diagram.UndoManager.Undo();
			Assert.Equal(10, node.Box.X);
		}
	}
}
